using UnityEngine;

// a fired spell or range weapon: once fired it flies along its forward (or homes on its target)
// and hits the first fighter it reaches, then explodes
public class projectile : MonoBehaviour
{
    public IxleniaAttack shooterKA;
    public spells.KE_SPELLS spell;
    public spells.KE_SPELLSTYPE spellType;   // PROJECTILE: damage; FOE/FRIEND/SELF: the shooter casts spell on what it hits
    public bool isLightning;                 // strikes its target at once
    public GameObject explodeFX;
    public bool isExplosive;                 // knocks back what it hits
    public int damage = 10;                  // added to the shooter's spell damage
    public float speed = 20f;
    public float hitRange = 0.75f;
    public float lifeTime = 5f;

    PlayerTracker pt;
    Transform shooter;
    Transform target;
    bool fired;
    int hitDamage;
    float endTime;

    public void setNetTarget(GameObject go)
    {
        target = go.transform;
    }

    public void fireAt()
    {
        fire(shooterKA.transform);
    }

    public void fireFrom(Transform from, Transform to)
    {
        target = to;
        transform.LookAt(aimPoint(to));
        fire(from);
    }

    void fire(Transform from)
    {
        pt = (PlayerTracker)GameObject.Find("_KWAS_GameObj").GetComponent(typeof(PlayerTracker));
        shooter = from;
        hitDamage = damage + shooterKA.tmpSpellDamage; // the shooter sets its damage for this shot before firing
        endTime = Time.time + lifeTime;
        fired = true;
    }

    Vector3 aimPoint(Transform t)
    {
        MeshFilter mf = (MeshFilter)t.GetComponent(typeof(MeshFilter));
        if (mf)
            return t.position + mf.mesh.bounds.center;
        return t.position + Vector3.up * 0.4f;
    }

    void Start()
    {
        endTime = Time.time + lifeTime; // one that is never fired (a lightning without a target) goes too
    }

    void Update()
    {
        if (endTime < Time.time || (fired && shooterKA == null))
        {
            Destroy(gameObject);
            return;
        }
        if (!fired)
            return;
        float step = speed * Time.deltaTime;
        if (target)
        {
            Vector3 aim = aimPoint(target);
            if (isLightning || (aim - transform.position).magnitude < step + hitRange)
            {
                transform.position = aim;
                hit(target.gameObject);
                return;
            }
            transform.LookAt(aim);
        }
        transform.position += transform.forward * step;
        if (!target)
        {
            GameObject go = findHit();
            if (go)
                hit(go);
        }
    }

    // the first fighter (foe, or friend for FRIEND/SELF spells) or foe spawner within hitRange
    GameObject findHit()
    {
        bool lookForFriend = (spellType == spells.KE_SPELLSTYPE.FRIEND || spellType == spells.KE_SPELLSTYPE.SELF);
        float range = hitRange * hitRange;
        for (int i = 0; i < pt.getActorCount(); ++i)
        {
            if (pt.getActorPos(shooterKA.getTeamID(), i, lookForFriend) == Vector3.zero || pt.getActor(i).transform == shooter)
                continue;
            if ((aimPoint(pt.getActor(i).transform) - transform.position).sqrMagnitude < range)
                return pt.getActor(i);
        }
        if (!lookForFriend)
        {
            for (int i = 0; i < pt.getSpawnerCount(); ++i)
            {
                if (pt.getSpawnerPos(i) != Vector3.zero && (aimPoint(pt.getSpawnerKA(i).transform) - transform.position).sqrMagnitude < range)
                    return pt.getSpawnerKA(i).gameObject;
            }
        }
        return null;
    }

    void hit(GameObject go)
    {
        fired = false;
        spells sp = (spells)shooterKA.GetComponent(typeof(spells));
        if (spellType != spells.KE_SPELLSTYPE.PROJECTILE && sp)
        {
            if (spellType == spells.KE_SPELLSTYPE.FOE)
                sp.castItFoe(spell, go);
            else
                sp.castItFriend(spell, spellType, go);
        }
        else
        {
            IxleniaAttack ka = (IxleniaAttack)go.GetComponent(typeof(IxleniaAttack));
            AISpawner ais = (AISpawner)go.GetComponent(typeof(AISpawner));
            if (ka)
                ka.ApplySpellDamage(shooterKA.gameObject, shooterKA.IxleniaSelect_ID, shooterKA, hitDamage, transform, isExplosive);
            else if (ais)
                ais.ApplySpellDamage(shooterKA.IxleniaSelect_ID, shooterKA, hitDamage, transform);
        }
        if (explodeFX)
            Instantiate(explodeFX, transform.position, transform.rotation);
        Destroy(gameObject);
    }
}
