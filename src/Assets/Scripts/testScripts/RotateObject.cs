/*
 * Rotates this object on each physics step, optionally after a start delay and for a limited time.
 * useLocalWorld spins about an axis through the object's own position at localRotSpeed per step.
 * Otherwise useLocalSpace adds rot times localRotSpeed to the local Euler angles. With neither
 * set, rot is applied as Euler degrees per step.
 */
using UnityEngine;

public class RotateObject : MonoBehaviour {
	
	public Vector3 rot = Vector3.zero;
	public float localRotSpeed = 0.1f;
	
	public bool useLocalWorld = false;
	
	
	public float stopAfter = 0;
	private float stopAfterTimer = 0;

	public bool useLocalSpace = false;
	
	
	public float startDelay = 0;
	private float startDelayTimer = 0;

	
	private void FixedUpdate () {
		// The deadline is set once, on the first step; for example, startDelay 2 first seen at
		// time 5 means rotation waits until 7.
		if(startDelayTimer == 0 && startDelay > 0) {
			startDelayTimer = Time.time+startDelay;
		}
		
		if(startDelayTimer > Time.time) {
			return;
		}
		
		// stopAfter counts from the end of the delay: in the example above, stopAfter 3 is set at
		// about 7 and stops rotation at about 10.
		if(stopAfterTimer == 0 && stopAfter > 0) {
			stopAfterTimer = Time.time+stopAfter;
		}
		
		if(stopAfterTimer > 0 && stopAfterTimer < Time.time) {
			return;
		}
		if(useLocalWorld) {
			transform.RotateAround(transform.position, rot, localRotSpeed);
		}
		else if(useLocalSpace) {
			transform.localRotation = Quaternion.Euler(transform.localEulerAngles + (rot * localRotSpeed));
		}
		else {
			transform.Rotate(rot);
			
		}
		
		
	}
	
	/// <summary>
	/// Shifts by at most one turn and then clamps, so -400 becomes -40 and 800 becomes 360.
	/// </summary>
	private float ClampAngle (float angle) {
	    
	    if (angle < -360)
	        angle += 360;
	    if (angle > 360)
	        angle -= 360;
	    return Mathf.Clamp (angle, -360F, 360F);
	}	
}
