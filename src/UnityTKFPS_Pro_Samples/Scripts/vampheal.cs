/*
 * Runs a life-drain spell. Start ends vamp1's spline at the target's pelvis height, or its Head
 * height, and turns off the target's controls. When vamp1 stops, FixedUpdate destroys it and the
 * light, raises vamp2 to that height and starts BitEm. BitEm shows the hit effect, replaces vamp2
 * with vamp3, then drains damage in ticks, feeding each tick to both the shooter and the target.
 * At the end it restores control and destroys itself.
 */
using UnityEngine;
using System.Collections;

public class vampheal : MonoBehaviour
{
	public GameObject target = null;
	public IxleniaAttack shooterKA = null;
	public GameObject vamp1 = null;
	public GameObject vampParticles = null;
	public GameObject vamp2 = null;
	public GameObject vamp3 = null;
	public GameObject hitFX = null;
	public GameObject lightFX = null;

	IxleniaControls kc = null;
	FollowSpline fs = null;

	public int damage = 10;
	public int IxleniaSelect_ID = -1;

	void OnDisable()
	{
		if (kc) {
			kc.setNoControl(false);
		}
	}

	// Use this for initialization
	void Start() {
		if (target) {
			// matchup vamp1 direction ending to target scale
			Vector3 spos = target.transform.localScale;

			// Only targets with a y scale below 1 shrink this effect to their own scale.
			if (spos.y < 1.0f) {
				gameObject.transform.localScale = target.transform.localScale;
			}

			kc = (IxleniaControls)target.GetComponent(typeof(IxleniaControls));
			if (kc) {
				kc.setNoControl(true);	// prevent animating
			}
		}

		if ((vamp1 != null) && target) {
			fs = (FollowSpline)vamp1.GetComponent(typeof(FollowSpline));
			Vector3[] newpos = new Vector3[1];
			Quaternion[] newrot = new Quaternion[1];
			KWASAnimate ka = (KWASAnimate)target.GetComponent(typeof(KWASAnimate));
			// The pelvis node is tried first, then Head. If both return -1, the spline end stays
			// as it is.
			int idx = ka.getNodeIdx("pelvis");
			if (idx == -1) {
				idx = ka.getNodeIdx("Head");
			}

			if (idx > -1) {
				ka.getDorberaNodeInfo(idx, newpos, newrot);
				Vector3 epos = fs.Points[fs.Points.Length - 1];
				// Height is the node's y times the target's y scale. A node at 1.0 on a target
				// scaled 0.5 gives 0.5.
				epos.y = newpos[0].y * target.transform.localScale.y;
				fs.Points[fs.Points.Length - 1] = epos;
			}
		}
			
		if (vamp2) {
			vamp2.SetActiveRecursively(false);
		}
		if (vamp3) {
			vamp3.SetActiveRecursively(false);
		}

		if (hitFX) {
			hitFX.SetActiveRecursively(false);
		}
	}

	IEnumerator BitEm()
	{
		yield return new WaitForSeconds(0.15f);

		if (hitFX) {
			hitFX.SetActiveRecursively(true);
		}

		yield return new WaitForSeconds(0.3f);

		Destroy(vamp2);

		if (vamp3) {
			Vector3[] newpos = new Vector3[1];
			Quaternion[] newrot = new Quaternion[1];
			KWASAnimate ka = (KWASAnimate)target.GetComponent(typeof(KWASAnimate));
			int idx = ka.getNodeIdx("pelvis");
			if (idx == -1) {
				idx = ka.getNodeIdx("Head");
			}
			if (idx > -1) {
				ka.getDorberaNodeInfo(idx, newpos, newrot);
				Vector3 lpos = vamp3.transform.localPosition;
				lpos.y = newpos[0].y * target.transform.localScale.y;
				vamp3.transform.localPosition = lpos;
			}
			vamp3.SetActiveRecursively(true);
		}

		// Ticks cost about a third of damage each, but never less than 1 and never more than what
		// is left. With damage 10, drain is 3.33, so the ticks are 3, 3, 3 and then 1 once the
		// clamp applies. With damage 2 the ticks are 1 and 1. The damage field itself is used up,
		// and the loop ends early if the target dies.
		for (float	drain = damage / 3f ; damage > 0 ; )
		{
			if ((int)drain < 1) drain = 1.0f;
			if ((int)drain > damage) drain = damage;

			damage -= (int)drain;

			if (shooterKA) {
				// The same amount given to the target is handed to the shooter's setHealth.
				shooterKA.setHealth((int)drain);
			}

			if (target) {
				IxleniaAttack ka = (IxleniaAttack)target.GetComponent(typeof(IxleniaAttack));
				if (ka && shooterKA) {
					ka.setDamage(shooterKA.gameObject,
							(int)drain, IxleniaSelect_ID, 0, vamp3.transform.position, true);

					if (ka.IsDead()) break;
				}
			}

			yield return new WaitForSeconds(1.0f);
		}

		if (kc) {
			kc.setNoControl(false);
		}
		// Destroying the object also runs OnDisable, which releases the target's controls a second
		// time.
		Destroy(gameObject);
	}

	void FixedUpdate()
	{
		if ((fs != null) && fs.isAtStop()) {
			if (vampParticles != null) {
				// The particles move to this object's parent so that destroying vamp1 does not
				// take them with it.
				vampParticles.transform.parent = gameObject.transform.parent;
			}
			Destroy(vamp1);
			Destroy(lightFX);

			if (vamp2) {
				Vector3[] newpos = new Vector3[1];
				Quaternion[] newrot = new Quaternion[1];
				KWASAnimate ka = (KWASAnimate)target.GetComponent(typeof(KWASAnimate));
				// If neither node is found, newpos[0] stays at its default zero, so vamp2's local
				// y becomes 0.
				int idx = ka.getNodeIdx("pelvis");
				if (idx == -1) {
					idx = ka.getNodeIdx("Head");
				}
				if (idx > -1) {
					ka.getDorberaNodeInfo(idx, newpos, newrot);
				}
				Vector3 lpos = vamp2.transform.localPosition;
				lpos.y = newpos[0].y * target.transform.localScale.y;
				vamp2.transform.localPosition = lpos;
				vamp2.SetActiveRecursively(true);
			}

			StartCoroutine(BitEm());

			// Clearing fs makes this stage run only once.
			fs = null;
		}
	}
}
