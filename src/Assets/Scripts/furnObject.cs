/*
 * Seats the current player character on this furniture. doFurn finds the character through the
 * _PlayerSelect object and calls sit. sit picks an override animation and aligns the character
 * with the furniture. When the sitroot animation is used, it calls adjustIxlenia, which lowers the
 * pelvis onto the seat and bends the pelvis, knee and calf nodes.
 */
using UnityEngine;

public class furnObject : MonoBehaviour
{
	/// <summary>
	/// A point in furniture-local space, converted to world space as the place where the character
	/// stands up.
	/// </summary>
	public Vector3 standUpDir = Vector3.forward;
	public KWASEngine.KE_ANIMATIONINDEX furnAnim = KWASEngine.KE_ANIMATIONINDEX.KE_NONE;
	public KWASEngine.KE_ANIMATIONINDEX furnAnim2 = KWASEngine.KE_ANIMATIONINDEX.KE_NONE;
	
	public Vector3 posOffset  = Vector3.zero;
	public Vector3 posOffset2 = Vector3.zero;
	public Vector3 rotOffset = Vector3.zero;
	public float sitRootPelvis = -45;
	public float sitRootKnee = -10;
	public float sitRootCalf = 50;
	public Vector3 sitRootOffVector = Vector3.zero;
	public float sitRootOffVectorOffset;
	public Vector3 sitRootRotateOffset = Vector3.zero;
	private IxleniaSelect ks;
	
	void doFurn()
	{
		if(ks == null) {
			ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		}

		Transform 		ixlenia = ks.getCurrentIxlenia(0).transform;
		IxleniaControls kc = (IxleniaControls)ixlenia.GetComponent(typeof(IxleniaControls));
		sit(ixlenia, kc);
	}
	
	public void adjustIxlenia (Transform ixlenia, IxleniaControls kc)
	{
		if(ixlenia) {
			// adjust the ixlenias height
			KWASAnimate bod = (KWASAnimate)ixlenia.gameObject.GetComponent(typeof(KWASAnimate));
			int pelvisIdx = bod.getNodeIdx ("pelvis");
			if (pelvisIdx > -1) {
				Quaternion[] out_r = new Quaternion[1];
				Vector3[] 	 out_t = new Vector3[1];
				// The one-element arrays serve as output slots for the node's offset and rotation.
				bod.getDorberaNodeInfo (pelvisIdx, out_t, out_r);

				Vector3 pelvisPos = ixlenia.transform.position + out_t[0];
				RaycastHit hit;
				// Casts from the pelvis toward the furniture's origin. If nothing is hit, the
				// character stays where sit placed it.
				if (Physics.Linecast (pelvisPos, gameObject.transform.position, out hit)) {															
					
					// Moves the root by the gap between pelvis and hit point. A root at 0 with the
					// pelvis 1 above it and a hit at 0.5 gives diff 0.5 and a new root at -0.5, so
					// the pelvis rests on the hit point.
					Vector3 diff = pelvisPos - hit.point;	
					pelvisPos = ixlenia.transform.position;
					pelvisPos -= diff;
					
					if(sitRootOffVectorOffset != 0) {
						pelvisPos += gameObject.transform.TransformDirection(sitRootOffVector) * sitRootOffVectorOffset;
					}
					
					ixlenia.transform.position = pelvisPos;					
					// also... set the y
					kc.setSittingY(pelvisPos.y);
					
					kc.setStandUpAt (gameObject.transform.TransformPoint (standUpDir));
					
					if(sitRootRotateOffset != Vector3.zero) {
						out_r[0] = gameObject.transform.rotation;
						out_r[0].eulerAngles += sitRootRotateOffset;
						ixlenia.transform.rotation = out_r[0];
					}
											
					// The pelvis and calves turn about Z and the knees about X. A calf is set only
					// when its knee node exists.
					out_r[0] = Quaternion.Euler (0, 0, sitRootPelvis);
					bod.setDorberaNodeInfo (pelvisIdx, out_r);
					int kneeIdx = bod.getNodeIdx ("RightKnee");
					if (kneeIdx > -1) {
						out_r[0] = Quaternion.Euler (sitRootKnee, 0, 0);
						bod.setDorberaNodeInfo (kneeIdx, out_r);
						int calfIdx = bod.getNodeIdx ("RightCalf");
						if (calfIdx > -1) {
							out_r[0] = Quaternion.Euler (0, 0, sitRootCalf);
							bod.setDorberaNodeInfo (calfIdx, out_r);
						}
					}
					kneeIdx = bod.getNodeIdx ("LeftKnee");
					if (kneeIdx > -1) {
						out_r[0] = Quaternion.Euler (sitRootKnee, 0, 0);
						bod.setDorberaNodeInfo (kneeIdx, out_r);
						int calfIdx = bod.getNodeIdx ("LeftCalf");
						if (calfIdx > -1) {
							out_r[0] = Quaternion.Euler (0, 0, sitRootCalf);
							bod.setDorberaNodeInfo (calfIdx, out_r);
						}
					}					
				}				
			}
		}
	}
	
	void sit(Transform ixlenia, IxleniaControls kc)
	{
		// start to play sitting animation
		if(kc != null) {
			// Nothing happens unless at least one furniture animation is set.
			if(furnAnim != KWASEngine.KE_ANIMATIONINDEX.KE_NONE || furnAnim2 != KWASEngine.KE_ANIMATIONINDEX.KE_NONE) {
				kc.clearOverRideAni ();
				// Preference order is sitroot, then furnAnim, then furnAnim2 when neither of the
				// others is available. Only sitroot triggers adjustIxlenia.
				bool adjust = false;
				// play default seating animation
				if(kc.hasAnimation (KWASEngine.KE_ANIMATIONINDEX.KE_sitroot)) {
					kc.overRideAni = KWASEngine.KE_ANIMATIONINDEX.KE_sitroot;
					adjust = true;
				// play old seating animation
				} else if(kc.hasAnimation (furnAnim)) { 
					kc.overRideAni = furnAnim;
				// play new seating animation
				} else { 
					kc.overRideAni = furnAnim2;
				}
		
				// adjust position
				if(rotOffset != Vector3.zero) {
					Quaternion rot = gameObject.transform.rotation;
					rot.eulerAngles += rotOffset;
					ixlenia.transform.rotation = rot;
				} else {
					ixlenia.transform.rotation = gameObject.transform.rotation;
				}
				
				// Position comes from posOffset in furniture space. If that is zero, posOffset2 is
				// used only when the character lacks furnAnim but has furnAnim2; otherwise the
				// furniture's origin is used.
				if(posOffset != Vector3.zero) {
					Vector3 pos = gameObject.transform.position;
					pos = gameObject.transform.TransformPoint(posOffset);
					ixlenia.transform.position = pos;
				} else if(furnAnim2 != KWASEngine.KE_ANIMATIONINDEX.KE_NONE && !kc.hasAnimation (furnAnim) && kc.hasAnimation (furnAnim2) && posOffset2 != Vector3.zero) {
					Vector3 pos = gameObject.transform.position;
					pos = gameObject.transform.TransformPoint(posOffset2);
					ixlenia.transform.position = pos;
				} else {
					ixlenia.transform.position = gameObject.transform.position;
				}	
				
				if(adjust) {
					adjustIxlenia (ixlenia, kc);
				}
			}
		}
	}
}
