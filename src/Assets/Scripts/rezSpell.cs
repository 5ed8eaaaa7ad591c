/*
 * Puts the target into revive: Start calls rez(true), locks its controls, zeroes move speed and
 * forces the portalwarp animation through an override. OnDisable unlocks the controls and clears
 * the override to KE_NONE.
 */
using UnityEngine;

public class rezSpell : MonoBehaviour {

  public GameObject target;
  // Use this for initialization
  void Start () {
    if (target)
    {
      IxleniaAttack ka = (IxleniaAttack)target.GetComponent(typeof(IxleniaAttack));
      if (ka)
        ka.rez(true);
      IxleniaControls kc = (IxleniaControls)target.GetComponent(typeof(IxleniaControls));
      // This assumes the target has IxleniaControls and KWASAnimate; only IxleniaAttack is
      // null-checked.
      kc.setNoControl(true);
      KWASAnimate kwas = (KWASAnimate)target.GetComponent(typeof(KWASAnimate));
      kc.overRideAni = KWASEngine.KE_ANIMATIONINDEX.KE_portalwarp;
      kc.overRideMix = true;
      kc.overRideStr = 1f;
      kc.setMoveSpeed(0);
      kwas.setAnimation(kc.overRideAni, kc.overRideMix, kc.overRideStr);
    }
	}
	
  void OnDisable()
  {
    if (target)
    {
      IxleniaControls kc = (IxleniaControls)target.GetComponent(typeof(IxleniaControls));
      kc.setNoControl(false);
      kc.overRideAni = KWASEngine.KE_ANIMATIONINDEX.KE_NONE;
      kc.overRideMix = true;
      kc.overRideStr = 1f;
    }
  }
}
