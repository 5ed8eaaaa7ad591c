using UnityEngine;

public class rainLightning : MonoBehaviour {

  public GameObject lightningPreFab;
  public int damage = 10;
  public int IxleniaSelect_ID = -1, teamID = -1;
  struct target_s
  {
    public GameObject target;
    public float lastStrikeTime;
  };
  target_s[] targets = new target_s[10];

  float lastSoundTimer;

  void OnTriggerStay(Collider c)
  {
    if (c.CompareTag("Player") || c.CompareTag("NPC") || c.CompareTag("Enemy") || c.CompareTag("netPlayer") || c.CompareTag("aiPlayer"))
    {
      if ((lastSoundTimer < Time.time) && (strikeTarget(c.gameObject)))
      {
        lastSoundTimer = Time.time + 1f;
        Instantiate(lightningPreFab, c.gameObject.transform.position, c.gameObject.transform.rotation);

      }
    }
  }

  bool strikeTarget(GameObject target)
  {
    bool foundTarget = false;
    int availableSpot = -1; // no spot, use in case we don't find currently
    for (int i = 0; i < targets.Length; i++ )
    {
      if ((targets[i].target == null) && (availableSpot == -1))
        availableSpot = i;
      if (targets[i].target == target)
      {
        foundTarget = true;
        if ((targets[i].lastStrikeTime < Time.time))
        {
          targets[i].lastStrikeTime = Time.time + 2.5f;
          IxleniaAttack kc = (IxleniaAttack)target.GetComponent(typeof(IxleniaAttack));
          if (!kc) return false;
          if ((kc.getTeamID() == teamID) || kc.IsDead()) return false; //cannot lightning our own guys
          kc.setDamage(null, damage, IxleniaSelect_ID, 0, transform.position, false);
          return true;
        }
        break;
      }
    }
    if (!foundTarget && (availableSpot > -1))
    {
      targets[availableSpot].target = target;
      targets[availableSpot].lastStrikeTime = Time.time + 2f;
      IxleniaAttack kc = (IxleniaAttack)target.GetComponent(typeof(IxleniaAttack));
      if (!kc) return false;
      if ((kc.getTeamID() == teamID) || kc.IsDead()) return false; //cannot lightning our own guys
      kc.setDamage(null, damage, IxleniaSelect_ID, 0, transform.position, false);
      return true;
    }
    return false;
  }
}
