/*
 * Revives a target at a shrine: castRez plays the caster's attack animation, can attach a stripped
 * clone of castorMnt to a named node, moves the target to the spawner and attaches a rezSpell
 * prefab to it. monitorAniFire then watches the caster's animation to switch loops and later
 * detach the clone. castorMntNodeClone is shared between the two, so a second cast before the
 * coroutine ends replaces the clone it will unmount.
 */
using UnityEngine;
using System.Collections;

public class rezShrine : MonoBehaviour {

  public GameObject castor, castorMnt;
  public string castorMntNode;
  public GameObject spawner;
  public GameObject rezSpell;
  KWASAni kwas;

  GameObject castorMntNodeClone;

	// Use this for initialization
	void Start () {
    kwas = (KWASAni)castor.GetComponent(typeof(KWASAni));
	}
	
  public void castRez(GameObject target)
  {
    if (target == null) return; //nothing to rez

    kwas.setAnimation((int) KWASEngine.KE_ANIMATIONINDEX.KE_attack01,true);
    // The mount step runs only when a prefab and a non-empty node name are both set.
    if ((castorMnt != null) && (castorMntNode != null) && (castorMntNode.Length > 0))
    {
      castorMntNodeClone = (GameObject) Instantiate(castorMnt, castor.transform.position, castor.transform.rotation);
      // Rigidbody and projectile components are removed from the clone, so it stays fixed under
      // the caster instead of being moved by physics.
      Rigidbody r = (Rigidbody)castorMntNodeClone.GetComponent(typeof(Rigidbody));
      if (r) Destroy(r);
      projectile p = (projectile)castorMntNodeClone.GetComponent(typeof(projectile));
      if (p) Destroy(p);
      castorMntNodeClone.transform.parent = castor.transform;
      kwas.mount(castorMntNodeClone.transform, castorMntNode);
    }
    StartCoroutine(monitorAniFire());
    Vector3 pos = spawner.transform.position;
    Quaternion rot = spawner.transform.rotation;
    target.transform.position = pos;
    target.transform.rotation = rot;
    GameObject go = (GameObject)Instantiate(rezSpell, pos, rot);
    go.transform.parent = target.transform;
    rezSpell rs = (rezSpell)go.GetComponentInChildren(typeof(rezSpell));
    // target is assigned right after Instantiate and before the spawned rezSpell's Start runs, so
    // Start sees it.
    rs.target = target;
  }

  IEnumerator monitorAniFire()
  {
    bool dead = true;

    while (dead)
    {
      yield return new WaitForSeconds(0.1f);
      // Polls every 0.1 seconds until the frame one before the end is reached, then switches to
      // the charge loop and leaves the loop.
      if (kwas.getCurrentFrame() == (kwas.getEndFrame() - 1))
        dead = false;
      if (!dead)
        kwas.setAnimation((int)KWASEngine.KE_ANIMATIONINDEX.KE_attack_upChargeLoop, false);
    }
    yield return new WaitForSeconds(1f);
    kwas.setAnimation((int)KWASEngine.KE_ANIMATIONINDEX.KE_ItemPickUp, true);
    if (castorMntNodeClone)
      kwas.unmount(castorMntNodeClone.transform);
    castorMntNodeClone = null;
  }

}
