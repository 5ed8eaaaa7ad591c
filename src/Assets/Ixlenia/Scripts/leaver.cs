/*
 * doLeaver enables the lever's child RotateObject. The first time it runs with a Door set, it also
 * enables the door's FollowSpline and TimedDelete (unpausing it) and plays both the door's and the
 * lever's audio.
 */
using UnityEngine;

public class leaver : MonoBehaviour {
	
	
	public GameObject Door;
	
	void doLeaver () {
		RotateObject ror = (RotateObject)GetComponentInChildren(typeof(RotateObject));
		if(ror)
			ror.enabled = true;
		
		if(Door != null) {
			FollowSpline fs = (FollowSpline)Door.GetComponent(typeof(FollowSpline));
			if(fs) {
				fs.enabled = true;
			}
			TimedDelete td = (TimedDelete)Door.GetComponent(typeof(TimedDelete));
			if(td) {
				td.enabled = true;
				td.paused = false;
			}
			AudioSource ad = (AudioSource)Door.GetComponent(typeof(AudioSource));
			if(ad) {
				ad.Play();
			}
			ad = (AudioSource)GetComponent(typeof(AudioSource));
			if(ad) {
				ad.Play();
			}
			Door = null;//so we don't keep resetting it
		}
	}
	
}
