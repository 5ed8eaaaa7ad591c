/*
 * Toggles a building's "inside" and "outside" children by their distance from the current player
 * character, rechecking on a coroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class buildingPerformance : MonoBehaviour
{
	public float outsideDistance=100.0f;
	public float insideDistance=50.0f;
	
	private Transform ixlenia;
	private GameObject insideGO;
	private GameObject outsideGO;
	private IxleniaSelect ks;
	
	private void Start()
	{
		GameObject gos = GameObject.Find("_PlayerSelect");
		if(gos) {
			ks = (IxleniaSelect) gos.GetComponent(typeof(IxleniaSelect));
		}
		if(ks && ks.getCurrentIxlenia(0)) {
			ixlenia = ks.getCurrentIxlenia(0).transform;
		}
		Transform tid = gameObject.transform.Find("inside");
		if(tid) {
			insideGO = tid.gameObject;
		}
		Transform tod = gameObject.transform.Find("outside");
		if(tod) {
			outsideGO = tod.gameObject;
		}
		StartCoroutine(watchBuilding());
	}
	
	IEnumerator watchBuilding() {
		while(true) {
			// The character is fetched again on each pass, so a switch of character is followed.
			if(ks.getCurrentIxlenia(0)) {
				ixlenia = ks.getCurrentIxlenia(0).transform;
			}
			// Waits one second and retries until a character exists.
			if(ixlenia==null) {
				yield return new WaitForSeconds(1.0f);
				continue;
			}
			float kDis = Vector3.Distance(ixlenia.position,gameObject.transform.position);
			if(outsideGO) {
				// A distance exactly equal to the threshold changes nothing, so the previous state
				// holds.
				if(kDis < outsideDistance && !outsideGO.active) {
					outsideGO.SetActiveRecursively(true);
				} else if(kDis > outsideDistance && outsideGO.active) {
					outsideGO.SetActiveRecursively(false);
				}
			}
			if(insideGO) {
				if(kDis < insideDistance && !insideGO.active) {
					insideGO.SetActiveRecursively(true);
				} else if(kDis > insideDistance && insideGO.active) {
					insideGO.SetActiveRecursively(false);
				}
			}
			// Sets the poll interval: 4 s with both children active, 1 s with only outside active,
			// otherwise 2 s. With the default distances, a player 70 units away has only outside
			// active, so the wait is 1 s.
			if(outsideGO && outsideGO.active && insideGO && insideGO.active) {
				yield return new WaitForSeconds(4.0f);
			} else if ( outsideGO && outsideGO.active ) {
				yield return new WaitForSeconds(1.0f);
			} else {
				yield return new WaitForSeconds(2.0f);
			}
		}
	}
}
