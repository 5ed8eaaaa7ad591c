/*
 * Casts the character's spells: an icon name picked in the UI is matched to a spell index, and the
 * spell is sent down one of three paths (projectile fire, friendly cast, hostile cast). Each path
 * first checks the override animation and mana, then starts the same coroutine, which plays the
 * cast animation, optionally attaches a visual mount to a hand or range node, and releases the
 * spell at the animation trigger frame or once the animation ends. Released spells are either
 * projectiles aimed by a forward-cone search over tracked actors, or effect prefabs spawned on the
 * target, whose strength is scaled by level, intelligence and realm-item stock. Networked or AI
 * copies of a character skip mana, realm and server reporting, and take their target and value
 * from netSetTarget and netSetValue. That target is read and then cleared by each cast, so one net
 * assignment is meant to drive one cast.
 */
using UnityEngine;
using System.Collections;

public class spells : MonoBehaviour
{
    /// <summary>
    /// Set in Start for objects tagged netPlayer, aiPlayer or Enemy; when true the code skips mana
    /// checks and drain, realm stock changes and the http reports, and KaRa_Calc returns
    /// netSetValue instead of computing one.
    /// </summary>
    bool isNetPlayer;
    IxleniaControls kc;
    MouseOver3D mo;
    KWASAnimate kwas;
    IxleniaSelect ks;
    IxleniaAttack ka;
    PlayerTracker pt;
    Inventory inv;
    /// <summary>
    /// When set, a projectile cast with a mounted weapon first sheathes it and waits for the sheath
    /// animation before the spell mount is attached.
    /// </summary>
    public bool shethBeforeFire;
    /// <summary>
    /// Indexed by the KE_SPELLS value: entry i names the realm whose item stock boosts spell i. It
    /// has 23 entries to match MAXSPELLS, so adding a spell means adding an entry here and in both
    /// mana tables.
    /// </summary>
    string [] realmOrigins = {"ixleniaworld",
                              "beastrealm",
                              "light",
                              "dreams",
                              "landofdead",
                              "contrivance",
                              "ixleniaworld",
                              "light",
                              "dreams",
                              "beastrealm",
                              "solar",
                              "darkness",
                              "light",
                              "light",
                              "solar",
                              "light",
                              "beastrealm",
                              "beastrealm",
                              "dreams",
                              "landofdead",
                              "darkness",
                              "solar",
                              "ixleniaworld"};
    /// <summary>
    /// Base mana cost per spell, indexed by KE_SPELLS; manaDrainCalc adds manaDrainPerLevel times
    /// the caster level.
    /// </summary>
    float[] manaDrain = {5, 10, 8, 40, 5, 5, 40, 5, 5, 8, 30, 60, 60, 40, 60, 5, 5, 30, 60, 8, 60, 5, 40};                          
    float[] manaDrainPerLevel = {0.5f, 2, 2, 5, 0.5f, 0.5f, 4, 0.5f, 0.5f, 2, 3, 5, 5, 4, 5, 0.5f, 0.5f, 1.5f, 5, 2, 5, 0.5f, 4};   
    /// <summary>
    /// Name of the icon used for the most recent local cast; it is placed before the "!" in every
    /// http report string.
    /// </summary>
    string globalIconName = "";
    /// <summary>
    /// Holds the same name until getIconName reads it; that read empties it, so each cast name is
    /// handed out once.
    /// </summary>
    string getIconNameString = ""; 
                          

	/// <summary>
	/// The three found objects (Player_Camera, InventoryCam, _KWAS_GameObj) must exist when this
	/// runs, or their GetComponent calls fail; _PlayerSelect is optional and leaves ks null when
	/// absent.
	/// </summary>
	void Start ()
    {
        mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
        kwas = (KWASAnimate)GetComponent(typeof(KWASAnimate));
        if (GameObject.Find("_PlayerSelect")) 
        {
            ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
        }
        kc = (IxleniaControls)GetComponent(typeof(IxleniaControls));
        ka = (IxleniaAttack)GetComponent(typeof(IxleniaAttack));
        inv = (Inventory)GameObject.Find("InventoryCam").GetComponent(typeof(Inventory));
        pt = (PlayerTracker)GameObject.Find("_KWAS_GameObj").GetComponent(typeof(PlayerTracker));
        // Remote, AI and enemy copies run the same casting code but do not spend the local
        // player's mana or report to the server.
        if (gameObject.tag.Equals("netPlayer") || gameObject.tag.Equals("aiPlayer") || gameObject.tag.Equals("Enemy"))
        {
            isNetPlayer = true;
        }
	}
	
    /// <summary>
    /// The numeric values double as indices into realmOrigins, the mana tables, spellObjs,
    /// spellMounts and mo.spells, so order must stay in step with all of them. MAXSPELLS is the
    /// count and loop bound, not a spell.
    /// </summary>
    public enum KE_SPELLS
    {
        ARROW=0,    DRAGON=1,   HEAL=2,     HOLD=3,     PBOMB=4,    SBOMB=5,    SHIELD=6,   HAMMER=7,
        DAZZLE=8,   LIGHTNING=9,POSION=10,  RAINLIGHTENING=11,      HEAVENLYSTRIKE=12,      REZ=13,
        WALLOFFIRE=14,      HOLYSPEAR=15,   AXE=16,     YORG=17,    VALKYRIE=18,    VAMPHEAL=19,
        SONICBOOM=20,       SONICBLAST=21,  SONICSHIELD=22, MAXSPELLS=23
    } 
        
    /// <summary>
    /// PROJECTILE is 0; shootIt tests "(int)spellType == 0" to mean a plain projectile.
    /// </summary>
    public enum KE_SPELLSTYPE
    {
        PROJECTILE, FRIEND, SELF, FOE
    }
    
    /// <summary>
    /// Only six spells have an inventory magic attribute; every other spell maps to NONE, which is
    /// what totalMagicBonus receives for them.
    /// </summary>
    Inventory.KE_ITEM_ATTR_TYPE_ID spellsToAttr(KE_SPELLS inSpell)
    {
        switch (inSpell)
        {
            case KE_SPELLS.RAINLIGHTENING:
                return Inventory.KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_MAGIC_TEELLA_LIVE_RAIN_LIGHTENING;
            case KE_SPELLS.HEAVENLYSTRIKE:
                return Inventory.KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_MAGIC_DORBERA_AIREAL_STRIKE;
            case KE_SPELLS.WALLOFFIRE:
                return Inventory.KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_MAGIC_TEELLA_WALLOFFIRE;
            case KE_SPELLS.YORG:
                return Inventory.KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_MAGIC_OGRE_YORG;
            case KE_SPELLS.VALKYRIE:
                return Inventory.KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_MAGIC_CLERIA_VALKYRIE;
            case KE_SPELLS.SONICBOOM:
                return Inventory.KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_MAGIC_KRIE_SONICBOOM;
            default:
                break;
        }
        return Inventory.KE_ITEM_ATTR_TYPE_ID.NONE;
    }
    
    /// <summary>
    /// Finds the spell whose mo.spells icon name equals iconName and returns the stock of that
    /// spell's realm item; returns 0 when no icon matches. Re-fetches mo and ks if called before
    /// Start.
    /// </summary>
    public int getSpellQty(int id, string iconName)
    {
        if (mo == null)
        {
            mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
            if (GameObject.Find("_PlayerSelect")) 
            {
                ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
            }
        }

        int retVal = 0;
        // Scans by spell index and stops at the first match; the Length check keeps a shorter
        // mo.spells array from being overrun.
        for (int i=0; i< (int)KE_SPELLS.MAXSPELLS; ++i)
        {
            if (i < mo.spells.Length && mo.spells[i].name.Equals(iconName))
            {
                retVal = ks.KaRa_getRealmQty(realmOrigins[i]);
                return retVal;
            }
        }
        return retVal;
    }
        
    /// <summary>
    /// Answers whether spellObjs holds a prefab whose name equals iconName, again fetching mo and
    /// ks lazily if Start has not run.
    /// </summary>
    public bool ixleniaHasSpell(int id, string iconName)
    {
        if (mo == null)
        {
            mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
            if (GameObject.Find("_PlayerSelect"))
            {
                ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
            }
        }

        for (int i = 0; i < (int)KE_SPELLS.MAXSPELLS; ++i)
        {
            if (i < spellObjs.Length && spellObjs[i] && spellObjs[i].name.Equals(iconName))
            {
                if (spellObjs[i] != null) return true;
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Entry point for a cast chosen by icon name. Returns true whenever the name matches a spell
    /// icon, even if the caster is dead and nothing was cast; returns false for names that are not
    /// spells.
    /// </summary>
    public  bool IsSpell(string iconName)
    {
        for (int i = 0; i < (int)KE_SPELLS.MAXSPELLS; ++i)
        {
            if ( i<mo.spells.Length && mo.spells[i].name.Equals(iconName) ) 
            {
                // A dead caster may only use REZ; every other spell is ignored while dead.
                if (!ka.IsDead() || i == (int)KE_SPELLS.REZ)
                {
                    if (!isNetPlayer)
                    {
                        // Only local casts record the icon name, since the report strings and
                        // getIconName are driven by the local player.
                        string blar2 = getIconNameString = globalIconName = iconName;
                    }
                    // Dispatch by spell kind: Fire sends a projectile, FriendCast a self or ally
                    // spell, FoeCast a hostile spell. Spell values not listed here, such as
                    // MAXSPELLS, do nothing.
                    switch ((KE_SPELLS)i)
                    {
                        case KE_SPELLS.ARROW:
                            Fire((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.SONICBLAST:
                            Fire((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.DRAGON:
                            Fire((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.HEAL:
                            FriendCast((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.SONICBOOM:
                            FriendCast((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.HOLD:
                            FoeCast((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.PBOMB:
                            Fire((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.HOLYSPEAR:
                            Fire((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.AXE:
                            Fire((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.SBOMB:
                            Fire((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.SHIELD:
                            FriendCast((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.SONICSHIELD:
                            FriendCast((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.HAMMER:
                            Fire((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.DAZZLE:
                            FoeCast((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.LIGHTNING:
                            Fire((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.POSION:
                            FoeCast((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.RAINLIGHTENING:
                            FoeCast((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.WALLOFFIRE:
                            FoeCast((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.YORG:
                            FoeCast((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.VALKYRIE:
                            FoeCast((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.VAMPHEAL:
                            FoeCast((KE_SPELLS)i);
                            break;
                        case KE_SPELLS.HEAVENLYSTRIKE:
                            FoeCast((KE_SPELLS)i);
                            break;
                        // A dead caster resurrects itself at once, skipping the cast animation; a
                        // living caster starts a normal friendly cast aimed at someone else.
                        case KE_SPELLS.REZ:
                            if (ka.IsDead())
                                castItFriend((KE_SPELLS)i, KE_SPELLSTYPE.SELF, gameObject);
                            else
                                FriendCast((KE_SPELLS)i);
                            break;
                    }
                }
                // Reached for every matching icon name, whether or not a cast was started.
                return true;
            }
        }
        return false;
    }

	
    // ---------------- HAS SPELL ---------------
    public bool HasSpell(int i)
    {
        // A null prefab array or a null slot both count as not having spell i; an index past the
        // end also returns false.
        if (spellObjs == null)
        {
            return false;
        }
        if (i < spellObjs.Length && spellObjs[i] != null) return true;
        return false;
    }
    
    // ---------------- FRIEND CAST  ---------------
    void FriendCast(KE_SPELLS type)
    {
        // The animation and mana checks run only for locally started casts; when netSetTarget is
        // set the cast comes from the network and goes straight to the coroutine.
        if (netSetTarget == null)
        {
            // Any override animation still playing means another action is in progress, so the new
            // cast is dropped.
            if (kc.overRideAni != KWASEngine.KE_ANIMATIONINDEX.KE_NONE) return;
            if (!isNetPlayer && ks.getCurrentMana(0) < manaDrainCalc((int)type)) return;
            // A jumping caster skips the cast animation but still gets the coroutine, which waits
            // until the jump ends.
            if (!kc.IsJumping())
            {
                kc.overRideAni = KWASEngine.KE_ANIMATIONINDEX.KE_magiccast;
                kc.overRideMix = true; kc.overRideStr = 1.0f;
                kc.setMoveSpeed(0);
                // The last frame is end frame minus one; monitorAniFire compares against the same
                // value to decide the animation has finished.
                int endFrame = kwas.getEndFrame() - 1;
                kwas.setAnimation(kc.overRideAni, kc.overRideMix, kc.overRideStr, endFrame);
            }
        }
        // Friendly casts use the SELF type in the coroutine, which then decides between a direct
        // self-cast and a homing friend projectile.
        StartCoroutine(monitorAniFire(type, KE_SPELLSTYPE.SELF));
    }

    /// <summary>
    /// Scales a spell's base value by the caster. For a local caster at level 10 or below it
    /// returns Level*val + Int, e.g. Level 5, Int 3, val 4 gives 23. Above level 10 without a realm
    /// item, or with the realm but zero stock, it returns 10*val. Above level 10 with stock, one
    /// item is used and bonus = (int)(Level*0.2): Level 15, val 4, Int 3 gives bonus 3 and 18*4+3 =
    /// 75.
    /// </summary>
    float KaRa_Calc(KE_SPELLS type, float val, GameObject target)
    {
        float retVal = val;
        // With ks missing on a local caster the base value is returned unchanged and nothing is
        // reported.
        if (!isNetPlayer && ks)
        {
            int idx = ks.KaRa_getRealmQty(realmOrigins[(int)type]);
            bool hasRealm = ks.KaRa_hasRealm(realmOrigins[(int)type]);
            // Both halves of this test require level above 10; at or below it the formula in the
            // else branch always applies and no stock is used.
            if ((!hasRealm && ka.Level > 10)||(hasRealm && ka.Level > 10 && idx==0))
            {
                retVal = 10.0f*retVal;
            }
            else
            {
                int bonus = 0;
                if (hasRealm && ka.Level > 10)
                {
                    // Consumes one realm item per boosted cast; idx is at least 1 here because idx
                    // 0 was caught above.
                    ks.KaRa_setQty(realmOrigins[(int)type], idx - 1);
                    bonus = (int)((float)ka.Level * 0.2f);
                }
                retVal = ((int)ka.Level + bonus)*retVal + ka.Int;
            }
            // Reports the final value to the server as "iconName!value" along with the target.
            ks.httpGP_use(gameObject, ""+globalIconName+"!"+retVal, target);
        }
        else if (isNetPlayer)
        {
            // Remote copies use the value that arrived over the network rather than recomputing
            // it.
            return netSetValue;
        }
        return retVal;
    }

    /// <summary>
    /// Read-and-clear: a second call with no cast in between returns an empty string.
    /// </summary>
    public string getIconName()
    {
        string retVal = getIconNameString;
        getIconNameString = "";
        return retVal;
    }
    /// <summary>
    /// Value supplied by the network for a remote cast; KaRa_Calc returns it for net players.
    /// </summary>
    public int netSetValue;
    /// <summary>
    /// Target supplied by the network. While set, casts skip local animation and mana checks and
    /// aim at it; castItFriend, shootIt and castItFoe's callers clear it after use.
    /// </summary>
    public GameObject netSetTarget;

    /// <summary>
    /// Applies a friendly spell to inTarget, which must exist, have an IxleniaAttack and be on the
    /// caster's team; otherwise nothing happens. Only the SELF spell type has any effect.
    /// </summary>
    public void castItFriend(KE_SPELLS type, KE_SPELLSTYPE spellType, GameObject inTarget)
    {
        if (inTarget == null) return;
        IxleniaAttack kaT = (IxleniaAttack)inTarget.GetComponent(typeof(IxleniaAttack));
        if (kaT == null) return;
        // Team check runs on inTarget even when netSetTarget later replaces it as the real target.
        if (kaT.getTeamID() != ka.getTeamID()) return;
        GameObject target = inTarget;
        // The network target overrides the passed target and is cleared here, so it serves this
        // one cast only.
        if (netSetTarget != null) target = netSetTarget;
        netSetTarget = null;
        if (spellType == KE_SPELLSTYPE.SELF)
        {
            switch (type)
            {
                case KE_SPELLS.HEAL:
                    {
                        healSpell tmp = (healSpell)target.GetComponentInChildren(typeof(healSpell));
                        // A target that already has a heal effect child gets no second one and
                        // pays no mana.
                        if (!tmp)
                        {
                            GameObject go = (GameObject)Instantiate(spellObjs[(int)type], target.transform.position, target.transform.rotation);
                            go.transform.parent = target.transform;
                            // Mana is drained only once the effect is actually spawned.
                            float manaDrainNow = manaDrainCalc((int)type);
                            if (!isNetPlayer)
                            {
                                mo.setManaLevel(0, -manaDrainNow);
                            }
                            healSpell tmp2 = (healSpell)go.GetComponentInChildren(typeof(healSpell));
                            tmp2.target = target;
                            // The prefab's totalHeal is the base that KaRa_Calc scales.
                            tmp2.totalHeal = KaRa_Calc(type, tmp2.totalHeal, target);
                        }
                        break;
                    }
                case KE_SPELLS.SONICBOOM:
                    {
                        // The sonic boom spawns at the caster rather than on the target and is not
                        // parented, so it stays where it was cast.
                        GameObject go = (GameObject)Instantiate(spellObjs[(int)type], transform.position, transform.rotation);
                        float manaDrainNow = manaDrainCalc((int)type);
                        if (!isNetPlayer)
                        {
                            mo.setManaLevel(0, -manaDrainNow);
                        }
                        sonicboom tmp2 = (sonicboom)go.GetComponentInChildren(typeof(sonicboom));
                        tmp2.damage = (int)KaRa_Calc(type, tmp2.damage, gameObject);
                        if (!isNetPlayer)
                        {
                            // Local casters add the inventory magic bonus for this spell's
                            // attribute after scaling.
                            tmp2.damage += inv.totalMagicBonus(0, spellsToAttr(type));
                        }
                        tmp2.shooterKA = ka;
                    }
                    break;
                // SONICBLAST is a projectile spell and has no friendly effect here.
                case KE_SPELLS.SONICBLAST:
                    break;
                case KE_SPELLS.SONICSHIELD:
                    {
                        // A target with any existing shield effect, from either shield spell,
                        // blocks a new one.
                        shieldSpell tmp3 = (shieldSpell)target.GetComponentInChildren(typeof(shieldSpell));
                        if (!tmp3)
                        {
                            GameObject go = (GameObject)Instantiate(spellObjs[(int)type], target.transform.position, target.transform.rotation);
                            go.transform.parent = target.transform;
                            float manaDrainNow = manaDrainCalc((int)type);
                            if (!isNetPlayer)
                            {
                                mo.setManaLevel(0, -manaDrainNow);
                            }
                            shieldSpell tmp2 = (shieldSpell)go.GetComponentInChildren(typeof(shieldSpell));
                            tmp2.hitPoints = (int)KaRa_Calc(type, tmp2.hitPoints, target);
                        }
                        break;
                    }
                case KE_SPELLS.SHIELD:
                    {
                        shieldSpell tmp3 = (shieldSpell)target.GetComponentInChildren(typeof(shieldSpell));
                        if (!tmp3)
                        {
                            GameObject go = (GameObject)Instantiate(spellObjs[(int)type], target.transform.position, target.transform.rotation);
                            go.transform.parent = target.transform;
                            float manaDrainNow = manaDrainCalc((int)type);
                            if (!isNetPlayer)
                            {
                                mo.setManaLevel(0, -manaDrainNow);
                            }
                            shieldSpell tmp2 = (shieldSpell)go.GetComponentInChildren(typeof(shieldSpell));
                            tmp2.hitPoints = (int)KaRa_Calc(type, tmp2.hitPoints, target);
                        }
                        break;
                    }
                case KE_SPELLS.REZ:
                    {
                        rezSpell tmp4 = (rezSpell)target.GetComponentInChildren(typeof(rezSpell));
                        IxleniaAttack tmp5 = (IxleniaAttack)target.GetComponent(typeof(IxleniaAttack));
                        // Resurrection needs a dead target with no resurrection effect already
                        // attached.
                        if (!tmp4 && tmp5.IsDead())
                        {
                            GameObject go = (GameObject)Instantiate(spellObjs[(int)type], target.transform.position, target.transform.rotation);
                            go.transform.parent = target.transform;
                            float manaDrainNow = manaDrainCalc((int)type);
                            if (!isNetPlayer)
                            {
                                mo.setManaLevel(0, -manaDrainNow);
                            }
                            rezSpell tmp2 = (rezSpell)go.GetComponentInChildren(typeof(rezSpell));
                            tmp2.target = target;
                            if (!isNetPlayer)
                            {
                                // The resurrection report always carries the value 1.
                                ks.httpGP_use(gameObject, "" + globalIconName + "!" + 1, target);
                            }
                        }
                        break;
                    }
            }
        }
    }
    // ---------------- FOE CAST  ---------------
    void FoeCast(KE_SPELLS type)
    {
        // Same gating as FriendCast: local casts check override animation and mana and play the
        // cast animation; network casts go straight to the coroutine.
        if (netSetTarget == null)
        {
            if (kc.overRideAni != KWASEngine.KE_ANIMATIONINDEX.KE_NONE) return;
            if (!isNetPlayer && ks.getCurrentMana(0) < manaDrainCalc((int)type)) return;
            if (!kc.IsJumping())
            {
                kc.overRideAni = KWASEngine.KE_ANIMATIONINDEX.KE_magiccast;
                kc.overRideMix = true; kc.overRideStr = 1.0f;
                kc.setMoveSpeed(0);
                int endFrame = kwas.getEndFrame() - 1;
                kwas.setAnimation(kc.overRideAni, kc.overRideMix, kc.overRideStr, endFrame);
            }
        }
        StartCoroutine(monitorAniFire(type, KE_SPELLSTYPE.FOE));
    }

    /// <summary>
    /// Applies a hostile spell at inTheTarget, which must have an IxleniaAttack and belong to a
    /// different team. Mana is drained, the spell prefab is spawned at the target's position with
    /// the caster's rotation, and then set up per spell type.
    /// </summary>
    public void castItFoe(KE_SPELLS type, GameObject inTheTarget)
    {
        if (inTheTarget == null) return;
        IxleniaAttack kaT = (IxleniaAttack)inTheTarget.GetComponent(typeof(IxleniaAttack));
        if (kaT == null) return;
        // The team check uses inTheTarget, but the spell lands on netSetTarget when one is set.
        if (kaT.getTeamID() == ka.getTeamID()) return;
        GameObject target = null;
        if (netSetTarget != null)
        {
            target = netSetTarget;
        }
        else
        {
            target = inTheTarget;
        }
        if (target != null)
        {
            float manaDrainNow = manaDrainCalc((int)type);
            if (!isNetPlayer)
            {
                mo.setManaLevel(0, -manaDrainNow);
            }
            Vector3 rtn = target.transform.position;
            GameObject tmp = (GameObject)Instantiate(spellObjs[(int)type], rtn, gameObject.transform.rotation);
            switch (type)
            {
                // These three spells get a random yaw so repeated casts do not all face the same
                // way.
                case KE_SPELLS.HEAVENLYSTRIKE: case KE_SPELLS.VALKYRIE: case KE_SPELLS.VAMPHEAL:
                    {
                        Vector3 ang = new Vector3(0, 360.0f * Random.value, 0);
                        tmp.transform.rotation = Quaternion.Euler(ang);
                        break;
                    }
            }
            // Area spells stay in the world where they landed; all other hostile effects are
            // parented to the target so they follow it.
            switch (type)
            {
                case KE_SPELLS.RAINLIGHTENING: case KE_SPELLS.WALLOFFIRE: case KE_SPELLS.HEAVENLYSTRIKE: case KE_SPELLS.YORG:
                    break;
                default:
                    tmp.transform.parent = target.transform;
                    break;
            }
            switch (type)
            {
                // HOLD stops the target at once and gives the effect a duration built like
                // KaRa_Calc but in seconds.
                case KE_SPELLS.HOLD:
                    {
                        IxleniaControls tmp2 = (IxleniaControls)target.GetComponent(typeof(IxleniaControls));
                        tmp2.setMoveSpeed(0);
                        hold tmp3 = (hold)tmp.GetComponentInChildren(typeof(hold));
                        // Base duration: Level 4, Int 10 gives 4*0.5 + 10*0.08 = 2.8 seconds.
                        float spellTime = ka.Level * 0.5f + ka.Int * 0.08f;
                        if (!isNetPlayer && ks)
                        {
                            int idx = ks.KaRa_getRealmQty(realmOrigins[(int)type]);
                            bool hasRealm = ks.KaRa_hasRealm(realmOrigins[(int)type]);
                            // Same realm rule as KaRa_Calc: above level 10 with no realm stock the
                            // duration is a flat 5 seconds, otherwise one item is used and the
                            // level bonus is added.
                            if ((!hasRealm && ka.Level > 10) || (hasRealm && ka.Level > 10 && idx == 0))
                            {
                                spellTime = 5.0f;
                            }
                            else
                            {
                                int bonus = 0;
                                if (hasRealm && ka.Level > 10)
                                {
                                    ks.KaRa_setQty(realmOrigins[(int)type], idx - 1);
                                    bonus = (int)((float)ka.Level * 0.2f);
                                }
                                spellTime = ((int)ka.Level + bonus) * 0.5f + ka.Int * 0.08f;
                            }
                        }
                        // Whatever the formula gives, the duration is clamped to 2..20 seconds;
                        // e.g. Level 1, Int 0 gives 0.5, raised to 2.
                        if (spellTime < 2)
                        {
                            spellTime = 2;
                        }
                        else if (spellTime > 20)
                        {
                            spellTime = 20;
                        }
                        tmp3.spellTime = spellTime;
                        tmp3.target = target;
                        break;
                    }
                // DAZZLE uses exactly the HOLD duration rules, with its own effect component.
                case KE_SPELLS.DAZZLE:
                    {
                        IxleniaControls tmp2 = (IxleniaControls)target.GetComponent(typeof(IxleniaControls));
                        tmp2.setMoveSpeed(0);
                        dazzleSpell tmp3 = (dazzleSpell)tmp.GetComponentInChildren(typeof(dazzleSpell));
                        float spellTime = ka.Level * 0.5f + ka.Int * 0.08f;
                        if (!isNetPlayer && ks)
                        {
                            int idx = ks.KaRa_getRealmQty(realmOrigins[(int)type]);
                            bool hasRealm = ks.KaRa_hasRealm(realmOrigins[(int)type]);
                            if ((!hasRealm && ka.Level > 10) || (hasRealm && ka.Level > 10 && idx == 0))
                            {
                                spellTime = 5.0f;
                            }
                            else
                            {
                                int bonus = 0;
                                if (hasRealm && ka.Level > 10)
                                {
                                    ks.KaRa_setQty(realmOrigins[(int)type], idx - 1);
                                    bonus = (int)((float)ka.Level * 0.2f);
                                }
                                spellTime = ((int)ka.Level + bonus) * 0.5f + ka.Int * 0.08f;
                            }
                        }
                        if (spellTime < 2)
                        {
                            spellTime = 2;
                        }
                        else if (spellTime > 20)
                        {
                            spellTime = 20;
                        }
                        tmp3.spellTime = spellTime;
                        tmp3.target = target;
                        break;
                    }
                // The poison effect's totalHeal field holds its scaled amount; the caster's select
                // ID travels with it.
                case KE_SPELLS.POSION:
                    {
                        posionSpell tmp2 = (posionSpell)tmp.GetComponentInChildren(typeof(posionSpell));
                        tmp2.target = target;
                        tmp2.IxleniaSelect_ID = ka.IxleniaSelect_ID;
                        tmp2.totalHeal = (int)KaRa_Calc(type, tmp2.totalHeal, tmp2.target);
                        break;
                    }
                // Area damage spells carry the caster's team so they can tell friend from foe on
                // their own.
                case KE_SPELLS.RAINLIGHTENING:
                    {
                        rainLightning tmp2 = (rainLightning)tmp.GetComponentInChildren(typeof(rainLightning));
                        tmp2.damage = (int)KaRa_Calc(type, tmp2.damage, target);
                        if (!isNetPlayer)
                        {
                            tmp2.damage += inv.totalMagicBonus(0, spellsToAttr(type));
                        }
                        tmp2.IxleniaSelect_ID = ka.IxleniaSelect_ID;
                        tmp2.teamID = ka.getTeamID();
                        break;
                    }
                case KE_SPELLS.WALLOFFIRE:
                    {
                        wallOfFire tmp2 = (wallOfFire)tmp.GetComponentInChildren(typeof(wallOfFire));
                        tmp2.damage = (int)KaRa_Calc(type, tmp2.damage, target);
                        if (!isNetPlayer)
                        {
                            tmp2.damage += inv.totalMagicBonus(0, spellsToAttr(type));
                        }
                        tmp2.IxleniaSelect_ID = ka.IxleniaSelect_ID;
                        tmp2.teamID = ka.getTeamID();
                        break;
                    }
                case KE_SPELLS.HEAVENLYSTRIKE:
                    {
                        airealstrike tmp2 = (airealstrike)tmp.GetComponentInChildren(typeof(airealstrike));
                        tmp2.shooterKA = ka;
                        tmp2.damage = (int)KaRa_Calc(type, tmp2.damage, target);
                        if (!isNetPlayer)
                        {
                            tmp2.damage += inv.totalMagicBonus(0, spellsToAttr(type));
                        }
                        break;
                    }
                case KE_SPELLS.YORG:
                    {
                        yorg tmp2 = (yorg)tmp.GetComponentInChildren(typeof(yorg));
                        tmp2.damage = (int)KaRa_Calc(type, tmp2.damage, target);
                        if (!isNetPlayer)
                        {
                            tmp2.damage += inv.totalMagicBonus(0, spellsToAttr(type));
                        }
                        tmp2.IxleniaSelect_ID = ka.IxleniaSelect_ID;
                        tmp2.castorKA = ka;
                        tmp2.teamID = ka.getTeamID();
                        break;
                    }
                case KE_SPELLS.VALKYRIE:
                    {
                        valkyrie tmp2 = (valkyrie)tmp.GetComponentInChildren(typeof(valkyrie));
                        tmp2.damage = (int)KaRa_Calc(type, tmp2.damage, target);
                        if (!isNetPlayer)
                        {
                            tmp2.damage += inv.totalMagicBonus(0, spellsToAttr(type));
                        }
                        tmp2.IxleniaSelect_ID = ka.IxleniaSelect_ID;
                        tmp2.shooterKA = ka;
                        tmp2.target = target;
                        break;
                    }
                // VAMPHEAL gets scaled damage but no inventory magic bonus.
                case KE_SPELLS.VAMPHEAL:
                    {
                        vampheal tmp2 = (vampheal)tmp.GetComponentInChildren(typeof(vampheal));
                        tmp2.damage = (int)KaRa_Calc(type, tmp2.damage, target);
                        tmp2.IxleniaSelect_ID = ka.IxleniaSelect_ID;
                        tmp2.shooterKA = ka;
                        tmp2.target = target;
                        break;
                    }
            }
        }
    }
    // ---------------- CAST FIRE  ---------------
    float lastFireTime = 0;
    /// <summary>
    /// Starts a projectile cast. A 0.4 second gap is enforced between attempts, and the gap is set
    /// before the mana check, so a cast refused for lack of mana still starts the gap.
    /// </summary>
    void Fire(KE_SPELLS type)
    {
        // A busy override animation or an unexpired gap drops the request.
        if (kc.overRideAni != KWASEngine.KE_ANIMATIONINDEX.KE_NONE || lastFireTime > Time.time) return;
        lastFireTime = Time.time+0.4f;
        if (!isNetPlayer && ks.getCurrentMana(0) < manaDrainCalc((int)type)) return;
        if (!kc.IsJumping())
        {
            kc.overRideAni = KWASEngine.KE_ANIMATIONINDEX.KE_magicfire;
            kc.overRideMix = true; kc.overRideStr = 1.0f;
            kc.setMoveSpeed(0);
            int endFrame = kwas.getEndFrame() - 1;
            kwas.setAnimation(kc.overRideAni, kc.overRideMix, kc.overRideStr, endFrame);
        }
        // The projectile itself is released by the coroutine at the animation trigger frame.
        StartCoroutine(monitorAniFire(type, KE_SPELLSTYPE.PROJECTILE));
    }

    /// <summary>
    /// Returns the projectile spell matching iconName, or MAXSPELLS when the name is not a spell,
    /// is not a projectile spell, or the caster is dead. Local callers also have the icon name
    /// recorded, as in IsSpell.
    /// </summary>
    public KE_SPELLS IsNetCMSpell(string iconName)
    {
        KE_SPELLS retVal = KE_SPELLS.MAXSPELLS;
        for (int i = 0; i < (int)KE_SPELLS.MAXSPELLS; ++i)
        {
            if (i < mo.spells.Length && mo.spells[i].name.Equals(iconName))
            {
                if (!ka.IsDead())
                {
                    if (!isNetPlayer)
                    {
                        string blar2 = getIconNameString = globalIconName = iconName;
                    }
                    switch ((KE_SPELLS)i)
                    {
                        case KE_SPELLS.ARROW:
                            retVal = KE_SPELLS.ARROW;
                            break;
                        case KE_SPELLS.SONICBLAST:
                            retVal = KE_SPELLS.SONICBLAST;
                            break;
                        case KE_SPELLS.DRAGON:
                            retVal = KE_SPELLS.DRAGON;
                            break;
                        case KE_SPELLS.PBOMB:
                            retVal = KE_SPELLS.PBOMB;
                            break;
                        case KE_SPELLS.HOLYSPEAR:
                            retVal = KE_SPELLS.HOLYSPEAR;
                            break;
                        case KE_SPELLS.AXE:
                            retVal = KE_SPELLS.AXE;
                            break;
                        case KE_SPELLS.SBOMB:
                            retVal = KE_SPELLS.SBOMB;
                            break;
                        case KE_SPELLS.HAMMER:
                            retVal = KE_SPELLS.HAMMER;
                            break;
                        case KE_SPELLS.LIGHTNING:
                            retVal = KE_SPELLS.LIGHTNING;
                            break;
                    }
                }
                // Stops at the first matching icon whether or not it yielded a spell.
                break;
            }
        }
        return retVal;
    }       
        
    /// <summary>
    /// Spawns and aims a spell projectile. With useMnt false it uses the spell's own prefab and
    /// drains mana; with useMnt true it uses a generic friend or foe magic ball and drains nothing
    /// here. Returns the projectile component, or null when a friendly cast found no target and was
    /// applied to the caster instead.
    /// </summary>
    public projectile shootIt(KE_SPELLS type, bool useMnt, KE_SPELLSTYPE spellType)
    {
        // Cost is computed even when no mana is drained.
        float manaDrainNow = manaDrainCalc((int)type);
        if (!isNetPlayer && !useMnt)
        {
            mo.setManaLevel(0, -manaDrainNow);
        }

        bool lookForFriend = false;
        if (spellType == KE_SPELLSTYPE.FRIEND || spellType == KE_SPELLSTYPE.SELF)
        {
            lookForFriend = true;
        }
        Vector3 fireTarget = transform.position;
        // The range node index is looked up once and cached on ka; -1 means not yet resolved.
        if (ka.getRangeNodeIDX() == -1 && ka.rangeNode != null && ka.rangeNode.Length > 0)
        {
            ka.setRangeNodeIDX(kwas.getNodeIdx(ka.rangeNode));
        }
        if (ka.getRangeNodeIDX() > -1)
        {
            Vector3[] p; Quaternion[] r;
            p = new Vector3[1]; r = new Quaternion[1];
            kwas.getDorberaNodeInfo(ka.getRangeNodeIDX(), p, r);
            fireTarget = transform.TransformPoint(p[0]);
        }
        else
        {
            // Without a range node the spell starts one unit ahead and one unit above the caster.
            fireTarget = transform.TransformPoint(Vector3.forward + Vector3.up);
        }
        GameObject tmp = null;
        // Mount balls are loaded by name from the "magic" resources through ks.
        if (useMnt)
        {
            if (spellType == KE_SPELLSTYPE.FOE)
            {
                tmp = (GameObject)Instantiate((GameObject)ks.LoadResource("magic", "magicBallFoe", typeof(GameObject)), fireTarget, transform.rotation);
            }
            else
            {
                tmp = (GameObject)Instantiate((GameObject)ks.LoadResource("magic", "magicBallFriend", typeof(GameObject)), fireTarget, transform.rotation);
            }
        }
        else tmp = (GameObject)Instantiate(spellObjs[(int)type], fireTarget, transform.rotation);
        projectile proj = (projectile)tmp.GetComponent(typeof(projectile));
        
        // block collisions with any friends or enemys
        if (tmp.collider != null)        	
            Physics.IgnoreCollision(tmp.collider, gameObject.collider);
        // Friendly shots ignore collisions with foes and hostile shots with friends, by passing
        // the inverted flag to ignoreTeamCol.
        ignoreTeamCol(tmp, !lookForFriend);
        
        // Squared-distance cap of 10000, i.e. 100 world units; lastDot tracks the best alignment
        // found so far.
        float gotDist = 10000;
        float lastDot = 0;
        GameObject target = null;
		if (netSetTarget != null) 
        {
            target = netSetTarget;
        }
        else
        {
            for (int i = 0; i < pt.getActorCount(); ++i)
            {
                // Hostile shots pass through dead actors; other shots skip dead actors unless the
                // spell is REZ, which needs a dead target.
                if (!lookForFriend && pt.getActorKA(i).IsDead() && tmp.collider!=null) Physics.IgnoreCollision(tmp.collider, pt.getActor(i).collider);
                else if (type != KE_SPELLS.REZ && pt.getActorKA(i).IsDead()) continue;
                else if (pt.getActorPos(ka.getTeamID(), i, lookForFriend) != Vector3.zero) // zero if same team
                {
                    // Candidate offset from the fire point, compared by squared magnitude to avoid
                    // a square root.
                    Vector3 spellTarg = fireTarget - pt.getActorPos(ka.getTeamID(), i, lookForFriend);
                    if (spellTarg.sqrMagnitude < gotDist) // dist away
                    {
                        Vector3 forwardDir = transform.TransformDirection(Vector3.forward);
                        Vector3 targetDir = pt.getActorPos(ka.getTeamID(), i, lookForFriend) - transform.position;
                        targetDir = targetDir.normalized;
                        float angleToTarget = Vector3.Dot(forwardDir, targetDir);
                        float minAngle = 0.95f;
                        // Only actors inside a narrow cone ahead of the caster count (dot above
                        // 0.95). A candidate replaces the current one only if it is both closer to
                        // the fire point and better aligned than it.
                        if (lastDot < angleToTarget && angleToTarget > minAngle)
                        {
                            lastDot = angleToTarget;
                            target = pt.getActor(i);
                            gotDist = spellTarg.sqrMagnitude;
                        }
                    }
                }
            }
            if (!target) 
            {
                // When no actor qualifies, hostile and plain projectile shots try spawners with
                // the same cone and distance rules.
                if (spellType == KE_SPELLSTYPE.FOE || (int)spellType == 0)
                {
                    for (int i = 0; i < pt.getSpawnerCount(); ++i)
                    {
                        if (pt.getSpawnerPos(i) != Vector3.zero) // zero if same team
                        {
                            Vector3 spellTarg = fireTarget - pt.getSpawnerPos(i);
                            if (spellTarg.sqrMagnitude < gotDist) // dist away
                            {
                                Vector3 forwardDir = transform.TransformDirection(Vector3.forward);
                                Vector3 targetDir = pt.getSpawnerPos(i) - transform.position;
                                targetDir = targetDir.normalized;
                                float angleToTarget = Vector3.Dot(forwardDir, targetDir);
                                float minAngle = 0.95f;
                                if (lastDot < angleToTarget && angleToTarget > minAngle)
                                {
                                    lastDot = angleToTarget;
                                    target = pt.getSpawnerKA(i).gameObject;
                                    gotDist = spellTarg.sqrMagnitude;
                                }
                            }
                        }
                    }
                }
            }
        }

        // A network target overrides the search: the projectile faces it, is told about it, and is
        // parented to it.
        if (netSetTarget != null) 
        {   
            MeshFilter mf = (MeshFilter)netSetTarget.GetComponent(typeof(MeshFilter));
            if (mf)
            {
                // Aims at the centre of the target's mesh bounds when it has a mesh, else 0.4
                // units above its origin.
                tmp.transform.LookAt( netSetTarget.transform.position + mf.mesh.bounds.center );
            }
            else
            {
                tmp.transform.LookAt( netSetTarget.transform.position + Vector3.up*0.4f );
            }
            if (proj) proj.setNetTarget(netSetTarget); 
            tmp.transform.parent = netSetTarget.transform;
            // Cleared so the network target is used for this shot only.
            netSetTarget = null;
        }
        else
        {
            if (target == null)
            {
                // A friendly cast with no ally in the cone is applied to the caster instead, and
                // the spawned projectile is thrown away.
                if (lookForFriend)
                {
                    Destroy(tmp);
                    switch (spellType)
                    {
                        case KE_SPELLSTYPE.SELF:
                            castItFriend(type, spellType, gameObject);
                            break;
                        case KE_SPELLSTYPE.FRIEND:
                            castItFriend(type, spellType, gameObject);
                            break;
                    }
                    return null;
                }
            }
            if (target)
            {
                MeshFilter mf = (MeshFilter)target.GetComponent(typeof(MeshFilter));
                if (mf)
                {
                    tmp.transform.LookAt( target.transform.position + mf.mesh.bounds.center );
                }
                else
                {
                    tmp.transform.LookAt( target.transform.position + Vector3.up*0.4f );
                }
                
                // Only plain local projectile shots with a target report a fire event here.
                if ((int)spellType == 0 && !isNetPlayer && !useMnt)
                {
                    ks.httpCM_fire(gameObject, "" + globalIconName + "!" + ka.attackSpellDmg, target);
                }
            }
            else if (!isNetPlayer)
            {
                // A local shot with no target still reports, with a null target.
                ks.httpCM_fire(gameObject, "" + globalIconName + "!" + ka.attackSpellDmg, null);
            }
        }
        if (tmp.collider != null && Terrain.activeTerrain)
        {
            Physics.IgnoreCollision(tmp.collider, Terrain.activeTerrain.collider);
        }
        // Projectile damage stored on ka follows the realm rule of KaRa_Calc but adds instead of
        // multiplying: Level 15 with stock and attackSpellDmg 10, Int 3 gives 3 + 10 + 3 = 16;
        // with no stock it is 10*10 = 100.
        if (!isNetPlayer && ks)
        {
            int idx = ks.KaRa_getRealmQty(realmOrigins[(int)type]);
            bool hasRealm = ks.KaRa_hasRealm(realmOrigins[(int)type]);
            if ((!hasRealm && ka.Level > 10) || (hasRealm && ka.Level > 10 && idx == 0))
            {
                ka.tmpSpellDamage = 10*ka.attackSpellDmg;
            }
            else
            {
                int bonus = 0;
                if (hasRealm && ka.Level > 10)
                {
                    ks.KaRa_setQty(realmOrigins[(int)type], idx - 1);
                    bonus = (int)((float)ka.Level * 0.2f);
                }
                // At or below level 10 bonus stays 0, so the damage is attackSpellDmg plus Int.
                ka.tmpSpellDamage = bonus+ka.attackSpellDmg + (int)(ka.Int );
            }
        }
        else
        {
            // Remote shots carry no local damage value.
            ka.tmpSpellDamage = 0;
        }

        if (proj)
        {
            proj.shooterKA = ka;
            // LIGHTNING only fires when it has a target, travelling from caster to target; all
            // other spells fire forward along their facing.
            if (type == KE_SPELLS.LIGHTNING && target != null)
            {
                proj.fireFrom(transform, target.transform);
            }
            else if (type != KE_SPELLS.LIGHTNING)
            {
                proj.fireAt();
            }
            return proj;
        }
        return null;
    }
    
    /// <summary>
    /// Runs one cast from start to release. Network casts other than projectiles release at once.
    /// Local casts lock controls, optionally sheathe, attach a spell mount, poll every 0.1 s until
    /// the jump and override animation end, then release; projectiles instead release at the
    /// animation's first trigger frame.
    /// </summary>
    IEnumerator monitorAniFire(KE_SPELLS type, KE_SPELLSTYPE spellType)
    {
        // Network-driven friendly or hostile casts skip animation waiting and mounts entirely.
        if (netSetTarget != null && spellType != KE_SPELLSTYPE.PROJECTILE)
        {
            if (spellType == KE_SPELLSTYPE.FOE)
            {
                projectile proj = shootIt(type, true, KE_SPELLSTYPE.FOE);
                if (proj)
                {
                    ignoreTeamCol(proj.gameObject, true);
                    proj.spell = type;
                    proj.spellType = spellType;
                }
            }
            else if (spellType == KE_SPELLSTYPE.SELF)
            {
                // A network self-target or SONICBOOM is applied directly; other friendly spells
                // are sent as a homing friend ball.
                if (netSetTarget == transform.gameObject && type!=KE_SPELLS.SONICBOOM)
                {
                    castItFriend(type,spellType,transform.gameObject); // special cast here
                }
                else if (type == KE_SPELLS.SONICBOOM)
                {
                    castItFriend(type,spellType,transform.gameObject); // special cast here
                }
                else
                {
                    projectile proj = shootIt(type, true, KE_SPELLSTYPE.SELF);
                    if (proj)
                    {
                        ignoreTeamCol(proj.gameObject, false);
                        proj.spell = type;
                        proj.spellType = spellType;
                    }
                }
            }
        }
        else
        {
			// Ensures the projectile is released at most once per cast.
			bool mntWasCalled = false;
            // Controls are locked during the cast and unlocked at the end of this coroutine.
            if (!kc.IsJumping()) kc.setNoControl(true);
            GameObject mnt = null; 
            if (spellType != KE_SPELLSTYPE.PROJECTILE)
            {
                // Friendly and hostile casts set a use timer on the server; projectiles report
                // separately from shootIt.
                ks.httpSetUseTimer();
            }
            bool remountGun = false;
			// Only for projectile casts with a mounted weapon and the caster on the ground; the
			// fire animation is restarted afterwards because sheathing replaced it.
			if (shethBeforeFire && spellType == KE_SPELLSTYPE.PROJECTILE && kc.IsWeaponMounted()  && !kc.IsJumping())
			{
				kc.shethWeapon();
				yield return new WaitForSeconds(0.1f);
				while (kwas.InSheth())
				{
					yield return new WaitForSeconds(0.1f);
				}
                kc.overRideAni = KWASEngine.KE_ANIMATIONINDEX.KE_magicfire;
                kc.overRideMix = true; kc.overRideStr = 1.0f;
                kc.setMoveSpeed(0);
                int endFrame = kwas.getEndFrame() - 1;
                kwas.setAnimation(kc.overRideAni, kc.overRideMix, kc.overRideStr, endFrame);
			}
			// A spell mount is optional per spell; a missing or short spellMounts array just skips
			// it.
			if (spellMounts != null && (int)type < spellMounts.Length && spellMounts[(int)type] != null)
			{
			    mnt = (GameObject)Instantiate(spellMounts[(int)type], Vector3.zero, Quaternion.identity);
			    if (mnt != null)
			    {
			        mnt.transform.parent = transform;
					// Projectile mounts sit on the range node; other mounts go in the left hand
					// with their physics body and projectile component removed, so the hand mount
					// does not move or act on its own.
					if (spellType == KE_SPELLSTYPE.PROJECTILE)
					{
				        kwas.mount(mnt.transform , ka.rangeNode);
					}
					else
					{
				        Rigidbody body = (Rigidbody)mnt.GetComponent(typeof(Rigidbody));
				        if (body)
				        {
				            Destroy(body);
				        }
				        projectile hack = (projectile)mnt.GetComponent(typeof(projectile));
				        if (hack)
				        {
				            Destroy(hack);
				        }
						kwas.mount(mnt.transform , "l_hand_mount");
						// Remembers that the weapon was mounted so it can be restored at the end.
						remountGun = kc.IsWeaponMounted();
						if (remountGun)
						{
							kwas.mountWeapon();
							kwas.http_setWeaponMounted(true);
						}
					}
			    }
			}
            // Loops until the caster has landed and the override animation has been cleared, which
            // happens below once the animation reaches its end.
            while (kc.IsJumping() || kc.overRideAni != KWASEngine.KE_ANIMATIONINDEX.KE_NONE)
            {
                yield return new WaitForSeconds(0.1f);
                bool waitForAni = true;
                // For projectiles, passing the first trigger key frame removes the mount and fires
                // the real projectile with mana drain.
                if (!mntWasCalled && kc.getTriggerCount()>0)
                {
                    if (kwas.getCurrentFrame() > kwas.getTriggerKeyFrame(0))
                    {
                        if (spellType == KE_SPELLSTYPE.PROJECTILE)
                        {
                            if (mnt != null)
                            {
                                kwas.unmount(mnt.transform);
                            }
                            mnt = null;
                            shootIt(type, false, KE_SPELLSTYPE.PROJECTILE);
                        }
                        mntWasCalled = true;
                    }
                }
                // The animation is done at end frame minus one when playing forward, or at frame 0
                // when playing backward.
                if (kwas.IsAnimationPlayingForward() && kwas.getCurrentFrame() == kwas.getEndFrame()-1)
                {
                    waitForAni = false;
                }
                else if (!kwas.IsAnimationPlayingForward() && kwas.getCurrentFrame() == 0) 
                {
                    waitForAni = false;
                }
                // Clearing the override animation ends the loop on the next check unless the
                // caster is jumping.
                if (!waitForAni)
                {
                    kc.clearOverRideAni();
                    int endFrame = kwas.getEndFrame() - 1;
                    kwas.setAnimation(kwas.getAnimIdx(KWASEngine.KE_ANIMATIONINDEX.KE_root), true, 1.0f, endFrame);
                }
            }
            // Hostile spells release after the animation as a foe magic ball, which carries the
            // spell and type for its hit handling.
            if (spellType == KE_SPELLSTYPE.FOE)
            {
                projectile proj = shootIt(type, true, KE_SPELLSTYPE.FOE);
                if (proj)
                {
                    ignoreTeamCol(proj.gameObject, true);
                    proj.spell = type;
                    proj.spellType = spellType;
                }
            }
            else if (spellType == KE_SPELLSTYPE.SELF)
            {
                // && binds tighter than ||, so holding the block key self-casts any friendly
                // spell, and a network self-target self-casts any friendly spell except SONICBOOM.
                if (IxleniaInput.input.getKey(IxleniaInput.KI_Keys.block) || netSetTarget == transform.gameObject && type!=KE_SPELLS.SONICBOOM)
                {
                    castItFriend(type,spellType,transform.gameObject); // special cast here
                }
                else if (type == KE_SPELLS.SONICBOOM)
                {
                    castItFriend(type,spellType,transform.gameObject); // special cast here
                }
                else
                {
                    projectile proj = shootIt(type, true, KE_SPELLSTYPE.SELF);
                    if (proj)
                    {
                        ignoreTeamCol(proj.gameObject, false);
                        proj.spell = type;
                        proj.spellType = spellType;
                    }
                }
            }
            // Removes a mount still attached, i.e. for non-projectile casts or a projectile whose
            // trigger frame never came.
            if (mnt != null)
            {
                kwas.unmount(mnt.transform);
                mnt = null;
            }
            // Restores the weapon mounted before the cast.
            if (remountGun)
            {
				kwas.http_setWeaponMounted(false);
                kwas.mountWeapon();
            }
            kc.setNoControl(false);
        }
    }
    /// <summary>
    /// Spell prefabs indexed by KE_SPELLS; a null slot means the spell is not available.
    /// </summary>
    public GameObject[] spellObjs;
    /// <summary>
    /// Optional visual held during the cast, indexed by KE_SPELLS.
    /// </summary>
    public GameObject[] spellMounts;

    /// <summary>
    /// Cost = base + level * per-level rate, indexed by spell; HEAL (index 2) at level 10 costs 8 +
    /// 10*2 = 28.
    /// </summary>
    float manaDrainCalc(int type)
    {
        return manaDrain[type] + (int)ka.Level * manaDrainPerLevel[type];
    }

    /// <summary>
    /// Makes a spell object pass through dead actors, through actors with a nonzero position from
    /// getActorPos for the given flag, through the terrain, and through every collider under
    /// BattleTheatre. Does nothing when the object has no collider.
    /// </summary>
    void ignoreTeamCol(GameObject go, bool lookForFriend)
    {
        if (go.collider == null) return;
        for (int i = 0; i < pt.getActorCount(); ++i)
        {
            // Dead actors are always ignored, whichever side is being targeted.
            if (pt.getActorKA(i).IsDead()) Physics.IgnoreCollision(go.collider, pt.getActor(i).collider); 
            else if (pt.getActorPos(ka.getTeamID(), i, lookForFriend) != Vector3.zero) // zero if same team
            {
                Physics.IgnoreCollision(go.collider, pt.getActor(i).collider); 
            }
        }
        if (Terrain.activeTerrain)
        {
            Physics.IgnoreCollision(go.collider, Terrain.activeTerrain.collider);
        }
        // Looked up by name on each call; when absent, only actors and terrain are ignored.
        GameObject bt = GameObject.Find("BattleTheatre");
        if (bt)
        {
            Component [] obs = bt.GetComponentsInChildren(typeof(Collider));
            if (obs!=null && obs.Length > 0)
            {
                for (int i=0; i<obs.Length; ++i)
                {
                    Collider someCol = (Collider)obs[i];
                    Physics.IgnoreCollision(go.collider, someCol);
                }
            }
        }

    }
}
