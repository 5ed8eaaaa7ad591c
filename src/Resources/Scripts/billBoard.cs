/*
 * Turns the object each physics step to face a camera: the override if set, otherwise the one
 * tagged MainCamera.
 */
using UnityEngine;

public class billBoard : MonoBehaviour {
	public bool faceYonly = false;
	public Camera overRideCam;
	
	private Camera cameraToLookAt;
	
	// Use this for initialization
	void Start () {
		if(overRideCam != null ){
			cameraToLookAt = overRideCam;
		}else{
			cameraToLookAt = GameObject.FindWithTag("MainCamera").camera;
		}
	}
	
	// Update is called once per frame
	void FixedUpdate () {
		if(!cameraToLookAt)
			return;
		if(faceYonly)
		{
			Vector3 v = cameraToLookAt.transform.position - transform.position;
			// Keeping only the height difference makes the target level with the object, so it
			// turns about y only.
			v.z = 0.0f; v.x = 0.0f;
			transform.LookAt(cameraToLookAt.transform.position - v);
		}else{
			transform.LookAt(transform.position + cameraToLookAt.transform.rotation * Vector3.back,
		    	             cameraToLookAt.transform.rotation * Vector3.up);
		}
	}
}
