/*
 * Animates a chest lid by stepping its local X angle in a coroutine, and spawns the listed pickups
 * once the lid is fully open. openIt clears isAyasChest and calls doChest. doChest picks opening
 * or closing from the lid's angle, plays the sounds and starts updateChest, which starts
 * spawnItems when the lid reaches the open angle.
 */
using UnityEngine;
using System.Collections;

public class chestObject : MonoBehaviour
{
	public GameObject lid;
	public AudioClip unlockChest;
	public AudioClip openChest;
	public AudioClip closeChest;	
	public AudioClip chestSqueek;
	public string[] prefabName;
	public int[] qty;
	/// <summary>
	/// Degrees added to curRot per step. Zero means the lid is at rest, which ends the updateChest
	/// loop and lets doChest start a new move.
	/// </summary>
	private float rotSpd = 0;
	public bool isAyasChest = false;
	public float rotateSpeed = 4.0f;
	private float curRot = 360;

	public void openIt()
	{
		isAyasChest = false;
		doChest();
	}

	private void doChest()
	{
		if(lid == null || isAyasChest) return;
		
		if(rotSpd == 0) {
			// A lid reading exactly 0 counts as closed, so it opens by counting down from 360. Any
			// other angle closes by counting up from 240.
			if(lid.transform.localEulerAngles.x == 0) {
				rotSpd = -rotateSpeed;
				curRot = 360;
				if(unlockChest) AudioSource.PlayClipAtPoint(unlockChest, lid.transform.position);
				if(openChest) AudioSource.PlayClipAtPoint(openChest, lid.transform.position);
			} else {
				rotSpd = rotateSpeed;
				curRot = 240;
			}
			if(chestSqueek) AudioSource.PlayClipAtPoint(chestSqueek, lid.transform.position);
			// start the update
			StartCoroutine(updateChest());
		}
	}

	IEnumerator updateChest()
	{		
		// update the lid
		while(rotSpd != 0) {
			// With rotateSpeed 4, opening goes 356, 352 and so on. The 31st step gives 236, below
			// 240, so the lid snaps to 240 and items spawn.
			curRot += rotSpd;
			Vector3 rot = Vector3.zero;			
			rot.x = curRot;
			lid.transform.localEulerAngles = rot;
					
			if(rotSpd > 0 && curRot > 360) {
				rotSpd = 0;
				rot = Vector3.zero;			
				lid.transform.localEulerAngles = rot;
							
				if(closeChest) AudioSource.PlayClipAtPoint(closeChest, lid.transform.position);				
			} else if(rotSpd < 0 && curRot < 240) {
				rotSpd = 0;
				rot.x = 240; rot.y = 0; rot.z = 0;			
				lid.transform.localEulerAngles = rot;
				StartCoroutine(spawnItems());
			}
			yield return new WaitForSeconds(0.01f);
		}		
	}

	IEnumerator spawnItems()
	{
		// Spawning runs only when both arrays are set and equally long. Afterwards both are set to
		// null, so a later opening spawns nothing.
		if(prefabName != null && qty != null) {
	
			if(qty.Length == prefabName.Length) {
				Vector3 curPos = lid.transform.parent.position;
				
				// offsets.
				Vector3 forward  = lid.transform.parent.TransformDirection (Vector3.forward);         
				      forward = forward * 0.2f;
				Vector3 randSide = lid.transform.parent.TransformDirection (Vector3.right);         
				      randSide = randSide * 0.3f;
				
				// a shortcut!
				IxleniaSelect ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
	
				// loop through the arrays!
				for(int i = 0; i < prefabName.Length; i++) {
					// spawn qty number of pickup.
					for(int j = 0; j < qty[i]; j++) {
						GameObject pickupPrefab = (GameObject)ks.LoadResource("worldinventory", prefabName[i], typeof(GameObject)); 
						GameObject pickup;
						pickup = (GameObject)Instantiate(pickupPrefab);
						
						if(pickup) {
							
							// add some random 'offset'.
							Vector3 pos = curPos + Vector3.up;
							pickup.transform.position = pos;
							
							// The second Random.value is a fresh draw, so about 45% of pickups go
							// left, about 41% go right and the rest go forward.
							if(Random.value < .45) {
								pos -= randSide;
							} else if(Random.value < .75) {
								pos += randSide;
							} else {
								pos += forward;				
							}
		
							// add some physics.
							Rigidbody pieceRB = (Rigidbody)pickup.GetComponent(typeof(Rigidbody));
							// pos is only the explosion origin, offset from the pickup's position,
							// so the push sends the pickup away from that side.
							pieceRB.AddExplosionForce(30, pos, 0, 1.0f);
							
							// wait a moment
							yield return new WaitForSeconds(0.01f);			
						}
					}
				}
				// thats all the spawning we have to do!
				prefabName = null;
				qty = null;
			} else {
				Debug.LogWarning("qty.Length != prefabName.Length");
			}
		}
	}
}
