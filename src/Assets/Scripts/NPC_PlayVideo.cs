/*
 * Plays this object's video when the NPC is activated and hands the playVideoTexture component to
 * the MouseOver3D component on Player_Camera. A coroutine then checks theVideo once a second and
 * destroys the listed objects after it stops.
 */
using UnityEngine;
using System.Collections;

public class NPC_PlayVideo : MonoBehaviour {

	public MovieTexture theVideo;
	public GameObject[] DestroyObjects;
	
	void doNPC () {

		playVideoTexture vT = (playVideoTexture) GetComponent(typeof(playVideoTexture));
		// Nothing happens when playVideoTexture holds no movie.
		if (vT.getMovieTexture() != null) {
			
			vT.Playvideo ();
			GameObject gO = GameObject.Find ("Player_Camera");
			if (gO) {
				MouseOver3D mO = (MouseOver3D) gO.GetComponent (typeof(MouseOver3D));
				if (mO) {
					mO.setMoveTexture (vT);
				}
			}
			StartCoroutine (watchVideo());
		}
	}
	
	IEnumerator watchVideo () {

		//wait for the video to start
		yield return new WaitForSeconds (2);
	
		//wait for the video to stop
		while (Application.isPlaying) {

			yield return new WaitForSeconds (1);
			if (!theVideo.isPlaying) break;
		}
		

		//destroy objects
		if (DestroyObjects != null) {
			for (int i=0; i<DestroyObjects.Length; i++) {
				if (DestroyObjects[i] != null) Destroy (DestroyObjects[i]);
			}		
			// Clearing the array makes any later run skip the destruction.
			DestroyObjects = null;
		}
	}
}
