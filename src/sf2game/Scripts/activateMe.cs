/*
 * Turns on this object and all of its children when fireItUp runs as a coroutine.
 */
using UnityEngine;
using System.Collections;

public class activateMe : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	}

	IEnumerator fireItUp(){
		this.gameObject.SetActiveRecursively(true);
		yield return new WaitForSeconds(0.01f);
	}
}
