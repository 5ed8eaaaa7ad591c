using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Once visited, will destroy this realm
/// </summary>
public class KaRaJules : MonoBehaviour {
	public int scene = 0;
	public int act = 0;	

	void Start() {
		StartCoroutine(watchIt());
	}

	IEnumerator watchIt() {
		while (Application.isPlaying) {
			yield return new WaitForSeconds(1.0f);
			// Checked once a second; nothing happens until a "_PlayerSelect" object exists.
			if (!GameObject.Find("_PlayerSelect")) {
				continue;
			}
			IxleniaSelect s = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));

			// If a ixlenia was select for player 1
			if (s != null && s.getCurrentIxlenia(0) != null && s.KaRa_hasRealm(this.gameObject.name)) {
				// The realm is matched by this GameObject's name, so renaming it changes the
				// match.
				Destroy(this.gameObject);
				break;
			}
		}
	}
}
