/*
 * Restores totalHeal to the target over five one-second ticks; the default 50 gives five ticks of
 * 10, cast to int.
 */
using UnityEngine;
using System.Collections;

public class healSpell : MonoBehaviour {

  public GameObject target;
  public float totalHeal = 50f;
  IxleniaAttack ka;
	// Use this for initialization
	void Start () {
    if (target)
    {
      ka = (IxleniaAttack) target.GetComponent(typeof(IxleniaAttack));
      StartCoroutine(heal());
    }
	}

  IEnumerator heal()
  {
    float x;
    x = totalHeal / 5f;
    // The loop stops early if the target's IxleniaAttack is missing or gone.
    while (totalHeal > 0f)
    {
      totalHeal -= x;
      if (!ka)
        break;
      ka.setHealth((int) x);
      yield return new WaitForSeconds(1f);
    }
  }
}
