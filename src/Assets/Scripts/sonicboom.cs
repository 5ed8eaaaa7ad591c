/*
 * Makes a sound burst that damages everything around its spawn point in three growing pulses.
 * Start finds the trackers and starts sonicBOOM, which plays the AudioSource and fires
 * explosiveDamage at radius 3, 6 and 9 one second apart. The object is destroyed 3.2 seconds after
 * Start.
 */
using UnityEngine;
using System.Collections;

public class sonicboom : MonoBehaviour {
  public IxleniaAttack shooterKA;
  PlayerTracker pt;
  BreakableTracker bt;
  public int damage = 100;
  Vector3 damagePos;
  public float explosiveRange = 3f; //radius of explosive, DO NOT SET HERE!!!! this is set by scripts


  void getPT()
  {
    string s = "_KWAS_GameObj";
    
    Object[] goArray = Object.FindObjectsOfType(typeof(GameObject));
    GameObject go = null;
    foreach (GameObject g in goArray)
    {
      if (g.name.ToLower().Equals(s.ToLower()))
      {
        go = g;
        break;
      }
    }
    if (go != null)
    {
      pt = (PlayerTracker)go.GetComponent(typeof(PlayerTracker));
      bt = (BreakableTracker)go.GetComponent(typeof(BreakableTracker));
    }
  }


  void Start()
  {
    getPT();
    // The centre is fixed at the spawn position for all three pulses.
    damagePos = transform.position;
    StartCoroutine(sonicBOOM());
  }

  IEnumerator DestroyIn(float inTime)
  {
    yield return new WaitForSeconds(inTime);
    Destroy(gameObject);
  }





  IEnumerator sonicBOOM()
  {
    //sound explosion here
    AudioSource aud = (AudioSource) gameObject.GetComponent(typeof(AudioSource));
    if (aud) aud.Play();
    
    yield return new WaitForSeconds(0.2f);
    // The destroy timer starts here, so it fires at 3.2 seconds, after the last pulse at 2.2
    // seconds.
    StartCoroutine(DestroyIn(3f));
    // The radius resets to 3 here, whatever value was set before.
    explosiveRange = 3f;
    explosiveDamage();
    yield return new WaitForSeconds(1f);
    // Each pulse hits everything in range again, so an actor within 3 units takes damage three
    // times; squared ranges are 9, 36 and 81.
    explosiveRange += 3f;
    explosiveDamage();
    yield return new WaitForSeconds(1f);
    explosiveRange += 3f;
    explosiveDamage();
  }
  public void explosiveDamage()
  {
    Vector3 targetPos = damagePos;
    // The loop covers the largest of the three tracker counts, with separate bounds checks per
    // list.
    int iterations = pt.getActorCount();
    if (iterations < bt.getBreakableCount())
      iterations = bt.getBreakableCount();
    if (iterations < pt.getSpawnerCount())
      iterations = pt.getSpawnerCount();
    float hitRange = explosiveRange * explosiveRange;
    for (int i = 0; i < iterations; i++)
    {
      // no Shooter, we're done damaging
      if ( shooterKA == null ) break;
      // is Actor at or near target?
      if ( pt.getActorPos(shooterKA.getTeamID(), i, false) != Vector3.zero )
      {
        Vector3 delta = targetPos - pt.getActorPos(shooterKA.getTeamID(), i, false);
        if (i < pt.getActorCount() && delta.sqrMagnitude < hitRange)
        {
          //adding onto the damage based on the missiles strength that the shooter just fired
          pt.getActorKA(i).ApplySpellDamage(shooterKA.gameObject, shooterKA.IxleniaSelect_ID, shooterKA, (damage + shooterKA.attackSpellDmg), transform, true);
        }
      }
      if (i < bt.getBreakableCount())
        bt.applyDamage(i, transform, shooterKA.attackSpellDmg, hitRange);
    }
  }



}
