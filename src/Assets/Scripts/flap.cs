/*
 * Swings the object about its local Z axis by speed degrees each physics step, reversing past
 * minAngle on the positive side and below maxAngle, given in 0–360, on the negative side.
 */
using UnityEngine;

public class flap : MonoBehaviour
{
	Vector3 rot = Vector3.forward;
	public float speed = 0;
	public float minAngle = 0;
	public float maxAngle = 0;
	
	void FixedUpdate () 
	{
		float ang = transform.localEulerAngles.z;
		if(minAngle < 180) {
			if (ang < 180 && ang > minAngle && speed > 0) { 
				speed *= -1;
			} else if (ang > 180 && ang < maxAngle && speed < 0) {
				speed *= -1;
			}			
		}
		transform.localRotation = Quaternion.Euler(transform.localEulerAngles + (rot*speed));
	}
	
	private float ClampAngle (float angle)
	{
		if (angle < -360) 
			angle += 360;
		if (angle > 360) 
			angle -= 360;
		return Mathf.Clamp (angle, -360, 360);
	}
}
