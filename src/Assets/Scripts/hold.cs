/*
 * Locks the target's controls and adds an unpaused TimedDelete set to spellTime on this object's
 * parent; OnDisable releases the controls.
 */
using UnityEngine;

public class hold : MonoBehaviour {

  public GameObject target;
  public float spellTime = 5f;
  IxleniaControls kc;

  void OnDisable()
  {
    if (kc)
      kc.setNoControl(false);
  }

  // Use this for initialization
  void Start () {
    if (target)
    {
      kc = (IxleniaControls)target.GetComponent(typeof(IxleniaControls));
      if (kc)
        kc.setNoControl(true);
    }
    // This requires a parent; the TimedDelete goes on the parent, not on this object.
    TimedDelete t = (TimedDelete) gameObject.transform.parent.gameObject.AddComponent(typeof(TimedDelete));
    t.timeOut = spellTime;
    t.paused = false;
  }
}
