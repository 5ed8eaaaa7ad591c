/*
 * Runs an air strike that moves along a FollowSpline in a child object and, once that spline
 * reports its stop, deals one round of area damage around the strike point. Start finds the shared
 * PlayerTracker and BreakableTracker. FixedUpdate waits for the stop, then shows the explosion,
 * hides the carrier meshes and calls explosiveDamage. A coroutine destroys the object five seconds
 * later.
 */
using UnityEngine;
using System.Collections;

public class airealstrike : MonoBehaviour {

  public GameObject explosion;
  public GameObject strikeFX;
  public IxleniaAttack shooterKA;
  public int damage = 100;
  public float explosiveRange = 3f; //radius of explosive
  FollowSpline fs;
  PlayerTracker pt;
  BreakableTracker bt;
  Vector3 damagePos;

  /// <summary>
  /// Scans every GameObject for one named _KWAS_GameObj, ignoring case, and takes both trackers
  /// from the first match; if there is no match, pt and bt stay null.
  /// </summary>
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

  void Awake()
  {
    if (explosion != null)
      explosion.SetActiveRecursively(false);
  }

  // Use this for initialization
  void Start () {
    getPT();
    fs = (FollowSpline)gameObject.GetComponentInChildren(typeof(FollowSpline));
    damagePos = transform.position;
  }

  IEnumerator DestroyIn(float inTime)
  {
    yield return new WaitForSeconds(inTime);
    Destroy(gameObject);
  }

  void FixedUpdate () {
    // fs is cleared at the end of this block, so the landing runs once; explosion and strikeFX are
    // nulled for the same reason.
    if (fs != null && fs.isAtStop())
    {
      StartCoroutine(DestroyIn(5f));
      if (explosion != null)
      {
        explosion.SetActiveRecursively(true);
        explosion = null;
      }
      if (strikeFX != null)
      {
        // The hit point moves from the spawn position to wherever strikeFX is at landing.
        damagePos = strikeFX.transform.position;
        Component[] rends = fs.gameObject.GetComponentsInChildren(typeof(MeshRenderer));
        foreach (MeshRenderer r in rends)
          r.enabled = false;
        strikeFX = null;
      }
      explosiveDamage();
      fs = null;
    }
  }

  public void explosiveDamage()
  {
    Vector3 targetPos = damagePos;
    // The loop runs to the largest of the actor, breakable and spawner counts, so one index walks
    // every list, and each list is bounds-checked on its own.
    int iterations = pt.getActorCount();
    if (iterations < bt.getBreakableCount())
      iterations = bt.getBreakableCount();
    if (iterations < pt.getSpawnerCount())
      iterations = pt.getSpawnerCount();
    // Comparing squared distances avoids a square root: with range 3, hitRange is 9, so an actor
    // 2.5 away (6.25) is hit.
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
          pt.getActorKA(i).ApplySpellDamage(shooterKA.gameObject, shooterKA.IxleniaSelect_ID, shooterKA, (damage+shooterKA.attackSpellDmg), this.transform, true);
        }
      }
      // Breakables get only attackSpellDmg, and they receive the already squared range.
      if (i < bt.getBreakableCount()) bt.applyDamage(i, this.transform, shooterKA.attackSpellDmg, hitRange);
    }
  }
}
