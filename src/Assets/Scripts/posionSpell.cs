/*
 * Deals totalHeal as damage over time in five ticks two seconds apart; the default 35 gives ticks
 * of 7, credited to the caster IxleniaSelect_ID.
 */
using UnityEngine;
using System.Collections;


public class posionSpell : MonoBehaviour {

  public int IxleniaSelect_ID = -1; //caster of spell
  public GameObject target;
  public float totalHeal = 35f;
  IxleniaAttack ka;
	// Use this for initialization
	void Start () {
    if (target)
    {
      ka = (IxleniaAttack) target.GetComponent(typeof(IxleniaAttack));
      StartCoroutine(posion());
    }
	}

  IEnumerator posion()
  {
    float x;
    x = totalHeal / 5f;
    while (totalHeal > 0f)
    {
      totalHeal -= x;
      if (!ka)
        break;
      // The int cast truncates any fractional tick, and playDamage follows each hit.
      ka.setDamage(null,(int) x,IxleniaSelect_ID,0,transform.position,false);
      ka.playDamage();
      yield return new WaitForSeconds(2f);
    }
  }
}
