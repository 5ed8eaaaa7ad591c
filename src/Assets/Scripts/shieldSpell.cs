/*
 * Absorbs damage until hitPoints runs out or sixty seconds pass, whichever comes first.
 */
using UnityEngine;
using System.Collections;

public class shieldSpell : MonoBehaviour {


  public float hitPoints = 100f;
  float timeout = 60f; //1 minutes
  // Use this for initialization
  void Start () {
    StartCoroutine(DestroyNow());
  }
	
  IEnumerator DestroyNow()
  {
    yield return new WaitForSeconds(timeout);
    Destroy(gameObject);
  }

  /// <summary>
  /// Returns false once the shield is destroyed: from 100, a 60 hit leaves 40 (true), and another
  /// 60 leaves -20 (false).
  /// </summary>
  public bool applyDamage(float damage)
  {
    hitPoints -= damage;
    if (hitPoints <= 0f)
    {
      Destroy(gameObject);
      return false; //destroyed
    }
    return true; //still here
  }
}
