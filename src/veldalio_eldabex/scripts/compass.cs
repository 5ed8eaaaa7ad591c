/*
 * Each physics step copies the current character's heading, yaw only, onto this object, and
 * retries the lookup while no character is found.
 */
using UnityEngine;

public class compass : MonoBehaviour
{
	private IxleniaSelect ks;
	
	private void Start()
	{
		GameObject gos = GameObject.Find("_PlayerSelect");
		if(gos) {
			ks = (IxleniaSelect) gos.GetComponent(typeof(IxleniaSelect));
		}
	}
	
	private void FixedUpdate()
	{
		if(ks && ks.getCurrentIxlenia(0)) {
			Vector3 objRot = ks.getCurrentIxlenia(0).transform.rotation.eulerAngles;
			objRot.x = objRot.z = 0;
			gameObject.transform.rotation = Quaternion.Euler(objRot);
		} else {
			Start();		
		}
	}
}
