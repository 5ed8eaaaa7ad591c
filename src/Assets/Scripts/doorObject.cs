/*
 * Swings a door about the world up axis in a coroutine. When level pairs are configured, it also
 * asks the _PlayerSelect object to load the other level at the matching spawn point. doDoor starts
 * a swing only while rotSpd is zero, and resetDoor stops any swing and snaps the door shut.
 */
using UnityEngine;
using System.Collections;

public class doorObject : MonoBehaviour
{
	public Texture2D[] loadingScreenImage;
	public string[] levelNames;
	public string[] spawnNames;
	public AudioClip unlockDoor;
	public AudioClip openDoor;
	public AudioClip closeDoor;	
	public AudioClip doorSqueek;
	private float rotSpd = 0;
	public float rotateSpeed = 4.0f;

	private void doDoor()
	{
		// get the other level name so we can use it.
		if(levelNames != null && spawnNames != null && spawnNames.Length == levelNames.Length) {
			string otherLevel = "";
			int spawnIdx = 0;
			// Keeps the last entry that differs from the loaded level. Its index also picks the
			// spawn name and the loading image, so loadingScreenImage needs at least that many
			// entries.
			for(int i = 0; i < levelNames.Length; i++) {
				if(levelNames[i].Equals(Application.loadedLevelName) == false) {
					otherLevel 	= 	levelNames[i];
					spawnIdx 		= 	i;
				}
			}
	
			if(otherLevel.Length > 0) {
				// a shortcut!
				GameObject go = GameObject.Find("_PlayerSelect");
				if(go) {
					IxleniaSelect ks = (IxleniaSelect)go.GetComponent(typeof(IxleniaSelect));
					ks.spawnPoint  = spawnNames[spawnIdx];
					ks.LoadLevel(otherLevel, loadingScreenImage[spawnIdx]);
				}
			}		
		}		
		
		if(rotSpd == 0) {
			if(transform.localEulerAngles.y == 0) {
				rotSpd = rotateSpeed;
				if(unlockDoor) AudioSource.PlayClipAtPoint(unlockDoor, transform.position);
				if(openDoor) AudioSource.PlayClipAtPoint(openDoor, transform.position);
			} else {
				rotSpd = -rotateSpeed;
			}
			if(doorSqueek) AudioSource.PlayClipAtPoint(doorSqueek, transform.position);
			StartCoroutine(updateDoor());
		}
	}

	IEnumerator updateDoor()
	{
		// update the door
		while(rotSpd != 0) {
			transform.RotateAround (transform.position, Vector3.up, rotSpd);		
			Vector3 rot = transform.localEulerAngles;			
			if(rotSpd > 0) {
				if(transform.localEulerAngles.y > 89) {
					rotSpd = 0;
					rot.y = 90;
					transform.localEulerAngles = rot;				
				}
			} else if(rotSpd < 0) {
				// Closing passes below 0 and wraps around. From 90 with speed 4 the angle goes 86
				// down to 2, then reads 358, which is over 300, so the door snaps to 0.
				if(transform.localEulerAngles.y > 300) {
					rotSpd = 0;
					rot.y = 0;
					transform.localEulerAngles = rot;
					if(closeDoor) AudioSource.PlayClipAtPoint(closeDoor, transform.position);
				}
			}
			yield return new WaitForSeconds(0.01f);
		}		
	}
	
	public void resetDoor()
	{
		rotSpd = 0;
		Vector3 rot = transform.localEulerAngles;			
		rot.y = 0;
		transform.localEulerAngles = rot;
	}
}
