/*
 * Makes an object breakable: on enable it hides the particle, debris and wracked objects, then
 * registers itself with a BreakableTracker found on a scene object, retrying every second until
 * that object exists. Damage arrives through breakIt, usually routed by the tracker. When hit
 * points reach zero, Boom swaps the solid for the debris and wracked pieces, may drop an item,
 * plays a sound, and moves the tracker entry to the debris before destroying itself. Instances
 * with canBreak false are only pushed, never broken, and disabling the component unregisters it.
 */
using UnityEngine;
using System.Collections;

public class BreakableFX : MonoBehaviour
{
    public GameObject forceField;
    public bool canBreak = true;
    public int hitPoints = 1;
    public bool dropItem = true;

    public AudioClip soundFX;

    public bool useAttackPush = false;
    public GameObject solid;
    public GameObject debris;
    public GameObject wracked;
    public GameObject[] particleFXs;
	BreakableTracker bt;
	/// <summary>
	/// Gates damage: set true only once Init confirms a solid exists, and cleared when a break
	/// starts or the component is disabled.
	/// </summary>
	bool	Enabled;

    void OnEnable()	{
	        StartCoroutine(Init());
    }

    void OnDisable()	{
		Enabled = false;
		// Stopping coroutines here keeps a pending Init retry from registering after this
		// unregistration, and halts a Boom still in its delay.
		StopAllCoroutines();
        if (bt)
            bt.removeBreakable(gameObject);
    }


    IEnumerator Init()
    {
        if (canBreak)
        {
            // Loops only until the manager object is found; each miss yields one second, and a hit
            // registers once and breaks out.
            while (Application.isPlaying)
            {
                if (particleFXs != null)
                {
                    for (int i = 0; i < particleFXs.Length; i++)
                        particleFXs[i].active = false;
                }
                if (solid)
                {
                    Enabled = true;
                    if (debris != null)
                        debris.active = false;
                    if (wracked != null)
                        wracked.active = false;
                    // Scans every loaded GameObject and lowercases both names, so the match
                    // ignores case.
                    Object[] playobjs = Object.FindObjectsOfType(typeof(GameObject));
                    GameObject objman = null;
                    for (int i = 0, imax = playobjs.Length; i < imax; i++)
                    {
                        GameObject playobj = (GameObject)playobjs[i];

                        if (playobj.name.ToLower().Equals("_KWAS_GameObj".ToLower()))
                        {
                            objman = playobj;
                            break;
                        }
                    }
                    if (objman == null)
                    {
                        yield return new WaitForSeconds(1);
                    }
                    else
                    {
                        // bt is kept so OnDisable and Boom can remove this entry later.
                        bt = (BreakableTracker)objman.GetComponent(typeof(BreakableTracker));
                        bt.addBreakable(gameObject);
                        break;
                    }
                }
                else
                {
                    // Without a solid, Enabled stays false and nothing is registered, so breakIt
                    // never deals damage.
                    if (solid == null)
                        Debug.LogWarning("No solid found!");
                    break;
                }
            }
        }
        else
        {
            // Unbreakable objects still register, so the tracker can route hits here and they get
            // pushed.
            while (Application.isPlaying)
            {
                Object[] playobjs = Object.FindObjectsOfType(typeof(GameObject));
                GameObject objman = null;
                for (int i = 0, imax = playobjs.Length; i < imax; i++)
                {
                    GameObject playobj = (GameObject)playobjs[i];

                    if (playobj.name.ToLower().Equals("_KWAS_GameObj".ToLower()))
                    {
                        objman = playobj;
                        break;
                    }
                }
                if (objman == null)
                {
                    yield return new WaitForSeconds(1);
                }
                else
                {
                    bt = (BreakableTracker)objman.GetComponent(typeof(BreakableTracker));
                    bt.addBreakable(gameObject);
                    break;
                }
            }
        }
    }

    public void breakIt(Transform actor, int damage)
    {
        if (canBreak)
        {
            // A force field blocks all damage. Example: hitPoints 3, damage 2 leaves 1; the next
            // hit leaves -1 and starts Boom, and clearing Enabled stops later hits from starting
            // Boom twice.
            if (Enabled && forceField == null)
            {
                hitPoints -= damage;
				if (hitPoints <= 0)
				{
                	Enabled = false;
                	StartCoroutine(Boom(actor));
				}
            }
        }
        else
        {
            RigidBodyCollider rb = (RigidBodyCollider)gameObject.GetComponent(typeof(RigidBodyCollider));
            if (rb)
            {
                if (useAttackPush)
                    rb.push(actor.position, 350.0f);
                else
                    rb.push(actor.position, 50.0f);
            }

        }
    }

    IEnumerator Boom(Transform actor)
    {
        // The actor's position is taken before the 0.1 second wait, so the debris push uses where
        // the hit came from.
        Vector3 storePos = actor.position;
        yield return new WaitForSeconds(0.1f);

        // Children are detached so they are not destroyed along with this object.
        transform.DetachChildren();

        if (particleFXs != null)
        {
            for (int i = 0; i < particleFXs.Length; i++)
                particleFXs[i].active = true;

        }

        if (debris != null)
            debris.active = true;
        if (wracked != null)
            wracked.active = true;


        // parent the wracked pieces to the breakable's parent
        if (wracked != null)
        {
            // Keeps the wracked pieces inside the same hierarchy after this object is destroyed.
            wracked.transform.parent = transform.parent;
        }
        if (dropItem && GameObject.Find("InventoryCam"))
        {
            // Defaults to level 1 when no _PlayerSelect object exists.
            int levelForRandomItemDrop = 1;
            if (GameObject.Find("_PlayerSelect"))
            {
                IxleniaSelect kSel = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
                levelForRandomItemDrop = kSel.getLevel(0);
            }
            // ask inventoryCam for random item.  
            Inventory invDropItem = (Inventory)GameObject.Find("InventoryCam").GetComponent(typeof(Inventory));
            invDropItem.DropRandomItem(transform.position, levelForRandomItemDrop);
        }

        // make ka-boom noise
        if (soundFX)
            AudioSource.PlayClipAtPoint(soundFX, transform.position);

        if (debris != null)
        {
            RigidBodyCollider debrisRB = (RigidBodyCollider)(debris.gameObject.GetComponent(typeof(RigidBodyCollider)));
            if (debrisRB)
            {
                // give the hunk of debris a nice slap
                debrisRB.push(storePos, 50.0f);
            }
        }

        // tell the breakable tracker that this breakable is no more
        // and if there's are debris, replace with the debris so
        // it gets destroyed instead
        bt.removeBreakable(gameObject);
        // The debris takes over the tracker entry so it can still be found by later hits.
        if (debris != null)
            bt.addBreakable(debris);

        // remove this breakable
        Destroy(gameObject);

        // The solid is destroyed explicitly because, once detached, it no longer goes with this
        // object.
        Destroy(solid);
        solid = null;
    }
}
