/*
 * Turns a spawned, networked player object into the locally controlled player. It tags and layers
 * the object and enables its control, audio listener and main-player flags. Then it destroys every
 * NetworkView under it, plus its interpolation and state-sync components.
 */
using UnityEngine;
using System;

public class testPlayerChange : MonoBehaviour
{
	public void	setUpPlayer(GameObject playerObj)
	{
		// Keeps only the text before the first '(', so "Hero(Clone)" becomes "Hero". A name with
		// no '(' is left unchanged.
		string[]	split_name = playerObj.name.Split('(');
		playerObj.name = split_name[0];

		NetworkInterpolatedTransform nit =
			(NetworkInterpolatedTransform)playerObj.GetComponent(typeof(NetworkInterpolatedTransform));
		IxleniaControls kc =
			(IxleniaControls)playerObj.GetComponent(typeof(IxleniaControls));
		AudioListener al = (AudioListener)playerObj.GetComponent(typeof(AudioListener));
		KWASAnimate ka =
			(KWASAnimate)playerObj.GetComponent(typeof(KWASAnimate));
		IxleniaAttack kattack =
			(IxleniaAttack)playerObj.GetComponent(typeof(IxleniaAttack));
		NetworkSyncStates nss =
			(NetworkSyncStates)playerObj.GetComponent(typeof(NetworkSyncStates));

		playerObj.tag = "Player";
		playerObj.layer = 8;	// set to Player layer

		kc.setControllable(true);
		al.enabled = true;
		ka.setMainPlayer(true);
		kattack.setIsMainPlayer(true);

		foreach (NetworkView nv in playerObj.GetComponentsInChildren(typeof(NetworkView))) {
			Destroy(nv);
		}

		Destroy(nit);
		Destroy(nss);
	}
}
