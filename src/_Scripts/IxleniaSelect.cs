/*
 * Runs the battle-theatre sequence and the per-character stat, experience and realm bookkeeping of
 * the player manager. setupBattleTheatre switches on the camera's noise and sepia effects and
 * starts a transition coroutine, and setBattleTheatre moves the character and one mob spawner into
 * the theatre. It saves their original placement in playerPos, playerRot, spawnerPos, spawnerRot
 * and spawnDistance. resetPlayerInBattleTheatre and resetBattleTheatre put them back from those
 * fields, with a zero playerPos and a null spawnerInTheatre marking that nothing is saved. The
 * stat methods add up base, C-prefixed, P-prefixed and modifier values for an entry of mainPlayer,
 * and addToXP drives level-ups through them. The realm methods keep spellForge as an array
 * parallel to realmNames, loaded by KaRaInit before any lookup.
 */
using UnityEngine;


public partial class IxleniaSelect : MonoBehaviour {


    /// <summary>
    /// The sepia effect fetched by setupBattleTheatre doubles as the "theatre running" flag; before
    /// setup has assigned ste, this returns false.
    /// </summary>
    public bool IsTheatreInProgress()
    {
        if( ste && ste.enabled )
            return true;
        return false;
    }

    /// <summary>
    /// True from the moment setBattleTheatre records a spawner until resetBattleTheatre clears it
    /// again.
    /// </summary>
    public bool IsSpawnerInTheatre()
    {
        if( spawnerInTheatre != null )
            return true;
        return false;
    }
    
    /// <summary>
    /// Whether the player is inside is decided only by height, so this test works only while the
    /// theatre's spawn point lies above y 9000.
    /// </summary>
    public bool PlayerStillInTheatre()
    {
        if( getCurrentIxlenia(0) )
            if( getCurrentIxlenia(0).transform.position.y > 9000.0f )
                return true;
        return false;
    }

/// <summary>
/// Undoes what setBattleTheatre did to a spawner: restores its saved transform and spawn distance,
/// restarts spawning, unlinks the theatre and swaps the danger textures back to safe ones. It does
/// nothing inside battle grounds or a battle zone, or unless the given spawner is the one recorded
/// in spawnerInTheatre.
/// </summary>
public void resetBattleTheatre(GameObject mobSpawner)
    {
        
        if( inBattleGrounds || inBattleZone )
            return;
        if( mobSpawner == null || spawnerInTheatre == null )
            return;
        // Only the recorded spawner may be restored, because spawnerPos and spawnerRot hold that
        // spawner's original placement and would misplace any other.
        if( mobSpawner != spawnerInTheatre )
            return;
        
        AISpawner aIS = (AISpawner)mobSpawner.GetComponent(typeof(AISpawner));
        // Mobs are removed before the spawner is moved back, so none are left behind in the
        // theatre.
        aIS.unspawnAll();
        
        mobSpawner.transform.position = spawnerPos;
        mobSpawner.transform.rotation = spawnerRot;
        // Puts back the distance saved by setBattleTheatre before it overrode it with 200.
        aIS.spawnDistance = spawnDistance;
        aIS.startSpawn();
        aIS.setMyThreatre(null);
        // Clearing the record makes later resets for this spawner stop at the guard above and
        // makes IsSpawnerInTheatre return false.
        spawnerInTheatre = null;
        
        mobs aMobs;
        
        if( GameObject.Find("mobs") )
        {
            aMobs = (mobs)GameObject.Find("mobs").GetComponent(typeof(mobs));
            aMobs.restoreClip();
        }
        
        GameObject aTheatre = GameObject.Find("BattleTheatre");
        // Without a BattleTheatre object the texture and exit steps are skipped; the spawner has
        // already been restored by this point.
        if( !aTheatre )
            return;
            
    GameObject aFleeObj;
    aFleeObj = aTheatre.transform.Find("fleeTrigs").gameObject;
    
    // Flee-trigger meshes get safeTex, reversing the dangerTex that setBattleTheatre applied.
    if( aFleeObj )
    {
        foreach( MeshRenderer mr in 
                    aFleeObj.GetComponentsInChildren(typeof(MeshRenderer)) )
        {
            mr.material.mainTexture = safeTex;
        }
    }
    
    aFleeObj = aTheatre.transform.Find("clawsThingie").gameObject;
    
    
    if( aFleeObj )
    {
        
        MeshRenderer aRenderer;
        aRenderer = (MeshRenderer)aFleeObj.GetComponent(typeof(MeshRenderer));
        
        // Only the first material whose name contains "battle_exit" is changed; the claw mesh's
        // other materials keep their textures.
        for( int x = 0; x < aRenderer.materials.Length; x++ )
        {
            if( aRenderer.materials[x].name.IndexOf("battle_exit") > -1 )
            {
                aRenderer.materials[x].mainTexture = safeExitTex;
                break;
            }
        }
    }
        
        // An exit is offered only when the restored spawner reports all its mobs dead;
        // spawnTheatreExit then also requires the player to still be in the theatre.
        if( aIS.IsAllDead() )
        {
            spawnTheatreExit();
        }
    }
    
    /// <summary>
    /// Places at most one exit object, 3 units ahead of the current character, and only while
    /// PlayerStillInTheatre is true; an existing object named "theatreExit" blocks a second one.
    /// </summary>
    public void spawnTheatreExit()
    {
        if(GameObject.Find("theatreExit") == null && PlayerStillInTheatre())
        {
            GameObject aPrefab = (GameObject)Instantiate(
                        LoadResource("FX","theatreExit",typeof(GameObject)));
            
            if( aPrefab )
            {
                // This name is what the duplicate check above and the cleanup in setBattleTheatre
                // look up, so both depend on it staying the same.
                aPrefab.name = "theatreExit";
                Vector3 aPos = getCurrentIxlenia(0).transform.TransformPoint(
                                                        Vector3.forward*3.0f);


                // The ground probe hits only layers 0, 1, 9, 10, 11, 13, 14, 18 and 19; the
                // finished mask is 814595, for example 1<<0 | 1<<1 = 3 after the first two steps.
                int layerMask = 1 << 0;

                layerMask |= 1 << 1;
                layerMask |= 1 << 9;
                layerMask |= 1 << 10;
                layerMask |= 1 << 11;
                layerMask |= 1 << 13;
                layerMask |= 1 << 14;
                layerMask |= 1 << 18;
                layerMask |= 1 << 19;

                RaycastHit aHit;

                aHit = new RaycastHit();

                Vector3 aptC, aptN;

                // Casts from 20 above the target down to 20 below; a hit sets the exit's height to
                // the surface plus 0.01, otherwise the unadjusted point 3 units ahead is kept.
                aptN = aPos - Vector3.up*20.0f;
                aptC = aPos + Vector3.up*20.0f;

                if ( Physics.Linecast( aptC, aptN, out aHit, layerMask) )
                {
                    aPos.y = aHit.point.y;
                    aPos.y += 0.01f;
                }

                aPrefab.transform.position = aPos;
                // The exit faces the same way as the character.
                aPrefab.transform.rotation = getCurrentIxlenia(0).transform.rotation;
            }
        }
    }
    
    /// <summary>
    /// Returns the character to the position and rotation saved by setBattleTheatre; a zero
    /// playerPos means nothing was saved, so the method returns at once. It relies on ne and ste
    /// having been assigned by setupBattleTheatre.
    /// </summary>
    public void resetPlayerInBattleTheatre()
    {
        if( playerPos == Vector3.zero )
            return;
            
        
        GameObject aK;
        
        aK = getCurrentIxlenia(0);
        // If the henchman was being controlled on entry, playerPos holds the henchman clone's
        // position, so the character lands there but with its own saved rotation.
        aK.transform.position = playerPos;
        aK.transform.rotation = playerRot;
        
        placeHenchie();
        
        GameObject aCam;
        
        aCam = GameObject.Find("Player_Camera");
        // Restores the 200 far clip; setBattleTheatre raises it to 300 while in the theatre.
        aCam.camera.farClipPlane = 200.0f;
        
        ne.enabled = false;
        // Disabling the sepia effect is what makes IsTheatreInProgress report false again.
        ste.enabled = false;
        // Zeroing playerPos re-arms the save in setBattleTheatre for the next entry.
        playerPos = Vector3.zero;
        
        if( GameObject.Find("mobs") )
        {
            mobs aMobs = (mobs)GameObject.Find("mobs").GetComponent(typeof(mobs));
            aMobs.restoreClip();
        }
    }
    
    /// <summary>
    /// The player is moved out before the spawner is reset. So when the saved position is at or
    /// below y 9000, the PlayerStillInTheatre check reached through resetBattleTheatre fails and no
    /// exit object is spawned.
    /// </summary>
    public void resetAllInTheatre(bool setFleeTimer)
    {
        resetPlayerInBattleTheatre();
        
        if( setFleeTimer && spawnerInTheatre )
        {
            AISpawner tAIS = (AISpawner)spawnerInTheatre.GetComponent(
                                                        typeof(AISpawner) );
            // The optional 5-second flee delay is set on the spawner before it is reset and
            // restarted.
            tAIS.setFleeDelay( 5.0f );
        }
        
        // Passing the recorded spawner satisfies the identity guard in resetBattleTheatre; if none
        // is recorded, that method returns immediately.
        resetBattleTheatre( spawnerInTheatre );
    }
    
    /// <summary>
    /// Moves the character and the given spawner into the theatre, saving their original placement
    /// first. It does nothing inside battle grounds or a battle zone, with a null spawner, or
    /// without a BattleTheatre object.
    /// </summary>
    void setBattleTheatre(GameObject mobSpawner)
    {
        if( inBattleGrounds || inBattleZone || !mobSpawner  )
            return;
            
        GameObject aTheatre = GameObject.Find("BattleTheatre");
        
        if( !aTheatre )
            return;

        GameObject aStart = aTheatre.transform.Find("spawnPoint").gameObject;

        // Saves and moves the player only when nothing is saved yet, so a repeated call inside the
        // theatre cannot overwrite the real return point with theatre coordinates.
        if( playerPos == Vector3.zero )
        {
            GameObject aK;
        
            aK = getCurrentIxlenia(0);
            // With a controlled henchman clone the return point is the clone's position, while the
            // rotation always comes from the character.
            if(henchieIsControlled && henchManClone)
                playerPos = henchManClone.transform.position;
            else 
                playerPos = aK.transform.position;
            playerRot = aK.transform.rotation;

            aK.transform.position = aStart.transform.position;
            aK.transform.rotation = aStart.transform.rotation;
            placeHenchie();
        }
        
        if( GameObject.Find("theatreExit") )
        {
            // Removes an exit left over from an earlier round, so spawnTheatreExit can create a
            // fresh one later.
            Destroy(GameObject.Find("theatreExit"));
        }


        GameObject aCam;
        
        aCam = GameObject.Find("Player_Camera");
        aCam.camera.farClipPlane = 300.0f;
        
        
        // Random.value lies in [0,1]: below 0.35 gives spawnerPoint1 (35%), 0.35 up to 0.7 gives
        // spawnerPoint2 (35%), the rest gives spawnerPoint3 (30%); for example r = 0.5 picks
        // spawnerPoint2.
        float r = Random.value;
        string aSpawnName = null;
        
        if( r < 0.35f )
            aSpawnName = "spawnerPoint1";
        else if( r < 0.7f )
            aSpawnName = "spawnerPoint2";
        else
            aSpawnName = "spawnerPoint3";
            
        aStart = aTheatre.transform.Find(aSpawnName).gameObject;
        GameObject aFleeObj;
        aFleeObj = aTheatre.transform.Find("fleeTrigs").gameObject;
        
        if( aFleeObj )
        {
            foreach( MeshRenderer mr in 
                        aFleeObj.GetComponentsInChildren(
                                typeof(MeshRenderer)) )
            {
                // Flee triggers show dangerTex for the length of the fight; resetBattleTheatre
                // switches them back to safeTex.
                mr.material.mainTexture = dangerTex;
            }
        }
        
        aFleeObj = aTheatre.transform.Find("clawsThingie").gameObject;
        
        
        if( aFleeObj )
        {
            
            MeshRenderer aRenderer;
            aRenderer = (MeshRenderer)aFleeObj.GetComponent(
                                            typeof(MeshRenderer));
            
            for( int x = 0; x < aRenderer.materials.Length; x++ )
            {
                if( aRenderer.materials[x].name.IndexOf("battle_exit") > -1 )
                {
                    aRenderer.materials[x].mainTexture = dangerExitTex;
                    break;
                }
            }
        }
        
        if( mobSpawner )
        {
            AISpawner aIS = (AISpawner)mobSpawner.GetComponent(
                                            typeof(AISpawner));
            
            // The spawner's own distance is saved before it is overridden with 200, and mobs are
            // unspawned before the spawner is moved.
            spawnDistance = aIS.spawnDistance;
            aIS.spawnDistance = 200.0f;
            aIS.unspawnAll();
                                            
            // These values are what resetBattleTheatre later writes back to the spawner.
            spawnerPos = mobSpawner.transform.position;
            spawnerRot = mobSpawner.transform.rotation;
            mobSpawner.transform.position = aStart.transform.position;
            mobSpawner.transform.rotation = aStart.transform.rotation;
            aIS.startSpawn();
            
            aIS.setMyThreatre( aTheatre );
            // Recording the spawner is what lets IsSpawnerInTheatre, getSpawnerInTheatre and the
            // reset methods find it later.
            spawnerInTheatre = mobSpawner;
        }
    }
    
    public GameObject getSpawnerInTheatre()
    {
        return spawnerInTheatre;
    }
    
    /// <summary>
    /// Starts a theatre for the given spawner and returns the BattleTheatre object, or null inside
    /// battle grounds or a battle zone, without a theatre object, or while the sepia effect is
    /// already on. Music is picked before the sepia check, so pickMusic runs even on that last null
    /// return.
    /// </summary>
    public GameObject setupBattleTheatre(GameObject mobSpawner)
    {
        if( inBattleGrounds || inBattleZone )
            return null;
        
        GameObject aTheatre = GameObject.Find("BattleTheatre");
        
        if( !aTheatre )
            return null;
        
        if( GameObject.Find("mobs") )
        {
            mobs aMobs = (mobs)GameObject.Find("mobs").GetComponent(
                                                            typeof(mobs));
            aMobs.pickMusic();
        }

        GameObject aCam;
        aCam = GameObject.Find("Player_Camera");
        
        ne = (NoiseEffect)aCam.GetComponent(typeof(NoiseEffect));
        ste = (SepiaToneEffect)aCam.GetComponent(typeof(SepiaToneEffect));
        
        // A second call while a theatre is running returns here, before any effect is changed or
        // another transition coroutine is started.
        if( ste.enabled )
            return null;
        
        ne.enabled = true;
        ne.grainIntensityMin = 0.1f;
        ne.grainIntensityMax = 0.2f;
        ste.enabled = true;

        StartCoroutine(BattleTheatreTransitionScreen(mobSpawner));
        
        return aTheatre;
    }
    
    
    
    
    /// <summary>
    /// Draws three rows (health, stamina, mana), each a 32-wide icon followed by a 200-wide text
    /// box at x+32, with rows 36 apart at y 24, 60 and 96. Text turns green when the C-prefixed
    /// maximum or the modifier for that stat is non-zero. Values are cast to int, so 57.9 shows as
    /// 57.
    /// </summary>
    public void showLife (int id, Rect rpos, bool hasFocus)
    {
        Rect r = new Rect(16,24,32,32);

        GUIStyle mGUIStyle = new GUIStyle();
        mGUIStyle.normal.textColor = Color.white;
        mGUIStyle.alignment = TextAnchor.MiddleLeft;
        mGUIStyle.font = mo.getFont(0);

        r.width = 32;
        GUI.Box (r,statsImages[0],mGUIStyle);
        
        if( getCFullHealth(mainPlayer[id].idx) != 0.0f ||
            getModHealth(id) != 0.0f )
        {
            mGUIStyle.normal.textColor = Color.green;
        }
        else {
            mGUIStyle.normal.textColor = Color.white;
        }
        r.x+= 32; r.width = 200;
        GUI.Box (r," " + (int)getCurrentHealth(id) + " / " + 
                                (int)getFullHeal(id),mGUIStyle);
                                
        r.x -= 32;
        r.y += 36; r.width = 32;
        GUI.Box (r,statsImages[10],mGUIStyle);
        
        if( getCMaxStam(mainPlayer[id].idx) != 0.0f ||
            getModStam(id) != 0.0f )
        {
            mGUIStyle.normal.textColor = Color.green;
        }
        else {
            mGUIStyle.normal.textColor= Color.white;
        }
        r.x+= 32; r.width = 200;
        GUI.Box (r," " + (int)getCurrentStam(id) + " / " + 
                                    (int)getFullStam(id),mGUIStyle);
                                    
        r.x -= 32;
        r.y += 36; r.width = 32;
        GUI.Box (r,statsImages[11],mGUIStyle);
        
        if( getCMaxMana(mainPlayer[id].idx) != 0.0f ||
            getModMana(id) != 0.0f )
        {
            mGUIStyle.normal.textColor = Color.green;
        }
        else {
            mGUIStyle.normal.textColor = Color.white;
        }
        r.x+= 32; r.width = 200;
        GUI.Box (r," " + (int)getCurrentMana(id) + " / " + 
                                    (int)getFullMana(id),mGUIStyle);
        
    }


    
    /// <summary>
    /// Calls init first, then returns 0 for an id past the end of mainPlayer or an entry without a
    /// character object.
    /// </summary>
    public int getLevel(int id)
    {
        init();
        
        if( id < mainPlayer.Length )
        if( mainPlayer[id].ixlenia != null )
            return getLvl(mainPlayer[id].idx);
            
        return 0;
    }
    
    /// <summary>
    /// Same range and character checks as getLevel, but without calling init.
    /// </summary>
    public int setLevel(int id, int lvl)
    {
        if( id < mainPlayer.Length )
        if( mainPlayer[id].ixlenia != null )
            return setLvl(mainPlayer[id].idx,lvl);
            
        return 0;
    }
    
    public float getXPPercent(int id)
    {
        // The cached ratio that setXP last computed, not a fresh calculation.
        return mainPlayer[id].XP_percent;
    }
    
    public int getCurrentXP(int id)
    {
        return getXP(mainPlayer[id].idx);
    }
    
    public int getMaxXP(int id)
    {
        return getXPtoLvl(mainPlayer[id].idx);
    }
    
    /// <summary>
    /// Adds XP and then levels up for as long as the cached ratio is at least 1. Each pass carries
    /// over the excess, grants 3 BP and 1 SP, plays the level-up effect and sends a packet when
    /// httpM exists. Demo mode returns 0 and changes nothing; otherwise the return value comes from
    /// the last addXP call.
    /// </summary>
    public int addToXP(int id, int inXP)
    {
    if( isDemoMode  )
        return 0;

        int toReturn = addXP(mainPlayer[id].idx,inXP);

        setXP(id);
        
        while( getXPPercent(id) >= 1.0f )
        {
            int curLvl = getLevel(id);
            
            curLvl++;
            // Levels are capped at 99.
            if( curLvl > 99 ) curLvl = 99;
            setLevel(id,curLvl);
            
            // Worked example: with a threshold of 100 and XP at 250, newAmt is 150. All 250 is
            // subtracted, 150 is added back, 100 goes into total XP, and the threshold becomes
            // curLvl*XP_PER_LEVEL; if that is 150 or less, the loop runs again.
            int newAmt = getCurrentXP(id) - getMaxXP(id);
            int subAmt = getCurrentXP(id);
            subFromXP(id,subAmt);
            
            toReturn = addXP(mainPlayer[id].idx,newAmt);
            // This must come before setXPtoLvl: getMaxXP still returns the threshold of the level
            // just completed.
            addToTotalXP(mainPlayer[id].idx,getMaxXP(id));
            setXPtoLvl(mainPlayer[id].idx,curLvl * XP_PER_LEVEL);
            setXP(id);
            
            reFreshStats(mainPlayer[id].idx);

            addBP(mainPlayer[id].idx,3);
            addSP(mainPlayer[id].idx,1);
            
            levelUpFX(mainPlayer[id].ixlenia);
            
            if( httpM )
            {
                httpM.sendGamePack(13,httpM.getMyUID(),"");
            }
        }
        
        return toReturn;
            
    }
    

    /// <summary>
    /// Spawns the level-up effect at the object's position and parents it there so it follows the
    /// character; a null object is ignored.
    /// </summary>
    public void levelUpFX(GameObject go)
    {
        if( go )
        {
            GameObject aFX;
            aFX = (GameObject)Instantiate(
                        LoadResource("magic","LevelUpFX",typeof(GameObject))
                                            ,go.transform.position,
                                                go.transform.rotation);
            aFX.transform.parent = go.transform;
        }
    }
    
    /// <summary>
    /// Subtracts XP, then refreshes the cached ratio so getXPPercent stays in step.
    /// </summary>
    public int subFromXP(int id, int inXP)
    {
        

        int toReturn = subXP(mainPlayer[id].idx,inXP);
        setXP(id);
        return toReturn;
    }
    




    void setXP(int id)
    {
        // Multiplying by 1.0f makes this a float division: 50 XP of a 200 threshold gives 0.25
        // instead of integer 0.
        mainPlayer[id].XP_percent =  getXP(mainPlayer[id].idx)*1.0f /
                                    getXPtoLvl(mainPlayer[id].idx)*1.0f;
    }
    
    /// <summary>
    /// Adds inStam to the current value rather than replacing it, then clamps to [0, full]; for
    /// example 40 + 20 with a full value of 50 gives 50, and 40 - 60 gives 0.
    /// </summary>
    public void setCurrentStam(int id, float inStam)
    {
        mainPlayer[id].currentStam += inStam;
        
        if( mainPlayer[id].currentStam > getFullStam(id) )
        {
            mainPlayer[id].currentStam = getFullStam(id);
        }
        else if( mainPlayer[id].currentStam < 0.0f )
        {
            mainPlayer[id].currentStam = 0.0f;
        }
        
    }
    
    public float getCurrentStam(int id)
    {
        return mainPlayer[id].currentStam;
    }
    
    /// <summary>
    /// The full value is the sum of the base, C-prefixed and P-prefixed maximums plus the stamina
    /// modifier; the other set methods of this file clamp against it.
    /// </summary>
    public float getFullStam(int id)
    {
        return getMaxStam(mainPlayer[id].idx) + 
                getCMaxStam(mainPlayer[id].idx) +
                getPMaxStam(mainPlayer[id].idx) +
                mainPlayer[id].mods.Stam;
    }
    
    /// <summary>
    /// Same delta-and-clamp rule as setCurrentStam, against getFullMana.
    /// </summary>
    public void setCurrentMana(int id, float inMana)
    {
        mainPlayer[id].currentMana += inMana;
        
        if( mainPlayer[id].currentMana > getFullMana(id) )
        {
            mainPlayer[id].currentMana = getFullMana(id);
        }
        else if( mainPlayer[id].currentMana < 0.0f )
        {
            mainPlayer[id].currentMana = 0.0f;
        }
        
    }
    
    public float getCurrentMana(int id)
    {
        return mainPlayer[id].currentMana;
    }
    
    public float getFullMana(int id)
    {
        return getMaxMana(mainPlayer[id].idx) + 
                getCMaxMana(mainPlayer[id].idx) +
                getPMaxMana(mainPlayer[id].idx) +
                mainPlayer[id].mods.Mana;
    }
    
    /// <summary>
    /// Same delta-and-clamp rule as setCurrentStam, against getFullHeal.
    /// </summary>
    public void setCurrentHealth(int id, float inHealth)
    {
        mainPlayer[id].currentHealth += inHealth;
        
        if( mainPlayer[id].currentHealth > getFullHeal(id) )
        {
            mainPlayer[id].currentHealth = getFullHeal(id);
        }
        else if( mainPlayer[id].currentHealth < 0.0f )
        {
            mainPlayer[id].currentHealth = 0.0f;
        }
        
    }
    
    public float getCurrentHealth(int id)
    {
        return mainPlayer[id].currentHealth;
    }
    
    /// <summary>
    /// Besides the health sources, the Con modifier counts in full and the Str modifier at half, so
    /// a Str modifier of 4 adds 2.
    /// </summary>
    public float getFullHeal(int id)
    {
        return getFullHealth(mainPlayer[id].idx) + 
                getCFullHealth(mainPlayer[id].idx) + 
                getPFullHealth(mainPlayer[id].idx) +
                mainPlayer[id].mods.Health +
                mainPlayer[id].mods.Con +
                mainPlayer[id].mods.Str*0.5f;
    }
    
    /// <summary>
    /// The Str modifier counts 2.5 times and the Dex modifier once; Str 2 and Dex 1 add 6 to the
    /// summed sources.
    /// </summary>
    public float getAttackDamage(int id)
    {

        return  getAD(mainPlayer[id].idx) + 
                getCAD(mainPlayer[id].idx) + 
                getPAD(mainPlayer[id].idx) +
                mainPlayer[id].mods.AD +
                mainPlayer[id].mods.Str*2.5f + mainPlayer[id].mods.Dex;
    }
    
    /// <summary>
    /// Returns the ID of the entry whose character object is go, or 0 when no entry matches.
    /// </summary>
    public int getDBIDByGameObject(GameObject go)
    {
        for( int x = 0; x < mainPlayer.Length; x++ )
        {
            if( mainPlayer[x].ixlenia == go )
                return mainPlayer[x].ID;
        }
        
        return 0;
    }
    
    public int getDBIDB(int i)
    {
        return mainPlayer[i].ID;
    }
    
    /// <summary>
    /// An entry without a ka component counts as not dead.
    /// </summary>
    public bool IsDead(int id)
    {
        if( mainPlayer[id].ka != null)
        if( mainPlayer[id].ka.IsDead() )
        {
            return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// An entry without a kwas component counts as not grabbed.
    /// </summary>
    public bool IsGrabbed(int id)
    {
        if( mainPlayer[id].kwas != null )
        if( mainPlayer[id].kwas.IsGrabbed() )
        {
            return true;
        }

		return false;
	}
    
    public int getBuildPoints(int id)
    {
        return getBP(mainPlayer[id].idx);
    }
    
    
    
    /// <summary>
    /// Each total is base plus C-prefixed plus P-prefixed plus the modifier of the same name.
    /// </summary>
    public float getTotalStr(int id)
    {
        return getStr(mainPlayer[id].idx) + 
            getCStr(mainPlayer[id].idx) + 
            getPStr(mainPlayer[id].idx) +
            mainPlayer[id].mods.Str;
    }
    
    public float getTotalDex(int id)
    {
        return getDex(mainPlayer[id].idx) + 
                getCDex(mainPlayer[id].idx) +
                getPDex(mainPlayer[id].idx) +
                mainPlayer[id].mods.Dex;
    }
    
    public float getTotalInt(int id)
    {
        return getInt(mainPlayer[id].idx) +
                getCInt(mainPlayer[id].idx) +
                getPInt(mainPlayer[id].idx) +
                mainPlayer[id].mods.Int;
    }
    
    public float getTotalWis(int id)
    {
        return getWis(mainPlayer[id].idx) +
                getCWis(mainPlayer[id].idx) +
                getPWis(mainPlayer[id].idx) +
                mainPlayer[id].mods.Wis;
    }
    
    public float getTotalCon(int id)
    {
        return getCon(mainPlayer[id].idx) +
                getCCon(mainPlayer[id].idx) +
                getPCon(mainPlayer[id].idx) +
                mainPlayer[id].mods.Con;
    }
    
    public float getTotalLck(int id)
    {
        return getLck(mainPlayer[id].idx) +
                getCLck(mainPlayer[id].idx) +
                getPLck(mainPlayer[id].idx) +
                mainPlayer[id].mods.Lck;
    }
    
    /// <summary>
    /// On top of the AC sources, the Str modifier counts in full, Dex at half and Lck at a quarter;
    /// Str 2, Dex 2 and Lck 4 add 4.
    /// </summary>
    public float getTotalAC(int id)
    {
        return  getAC(mainPlayer[id].idx) +
                getCAC(mainPlayer[id].idx) +
                getPAC(mainPlayer[id].idx) +
                mainPlayer[id].mods.AC + mainPlayer[id].mods.Str +
                mainPlayer[id].mods.Dex*0.50f +
                mainPlayer[id].mods.Lck*0.25f;
                
    }
    
    /// <summary>
    /// Mirrors getTotalAC with Dex in full and Str at half: Dex 2, Str 2 and Lck 4 add 4.
    /// </summary>
    public float getTotalAR(int id)
    {
        return  getAR(mainPlayer[id].idx) +
                getCAR(mainPlayer[id].idx) +
                getPAR(mainPlayer[id].idx) +
                mainPlayer[id].mods.AR + mainPlayer[id].mods.Dex +
                mainPlayer[id].mods.Str*0.50f +
                mainPlayer[id].mods.Lck*0.25f;
                
    }

    public void setModStr(int id, float val)
    {
        mainPlayer[id].mods.Str = val;
    }
    
    /// <summary>
    /// Stores the modifier and adjusts jumping: any positive value sets the jump modifier to a
    /// fixed 1.5 and turns the buff on, while zero or a negative value is passed through as the
    /// jump modifier and turns the buff off.
    /// </summary>
    public void setModDex(int id, float val)
    {
        mainPlayer[id].mods.Dex = val;
        IxleniaControls tKC;
        
        tKC = (IxleniaControls)mainPlayer[id].ixlenia.GetComponent(typeof(IxleniaControls));
        if( tKC )
		{
            if( val > 0.0f )
            {	
				tKC.setJumpMod(1.5f);
                    
                tKC.jumpBuff(true);
            }
            else
            {
				tKC.setJumpMod(val);
                
                
                tKC.jumpBuff(false);
            }
        }
    }
    
    public void setModInt(int id, float val)
    {
        mainPlayer[id].mods.Int = val;
    }
    
    public void setModWis(int id, float val)
    {
        mainPlayer[id].mods.Wis = val;
    }
    
    public void setModCon(int id, float val)
    {
        mainPlayer[id].mods.Con = val;
    }
    
    public void setModLck(int id, float val)
    {
        mainPlayer[id].mods.Lck = val;
    }
    
    public void setModHealth(int id, float val)
    {
        mainPlayer[id].mods.Health = val;
    }
    
    public void setModStam(int id, float val)
    {
        mainPlayer[id].mods.Stam = val;
    }
    
    public void setModMana(int id, float val)
    {
        mainPlayer[id].mods.Mana = val;
    }
    
    public void setModAC(int id, float val)
    {
        mainPlayer[id].mods.AC = val;
    }
    
    public void setModAR(int id, float val)
    {
        mainPlayer[id].mods.AR = val;
    }
    
    /// <summary>
    /// Stores the attack-damage modifier and switches the weapon damage effect on for a positive
    /// value and off otherwise. It returns early without a mainPlayer array, character object or
    /// KWASAnimate component, and then the modifier is left unchanged.
    /// </summary>
    public void setModAD(int id, float val)
    {
        if( mainPlayer == null || mainPlayer[id].ixlenia == null )
            return;
            
        KWASAnimate kA;
        
        kA = (KWASAnimate)mainPlayer[id].ixlenia.GetComponent(typeof(KWASAnimate));
        
        if( kA == null )
            return;
            
        
        bool wasMounted = false;
        
        // When a weapon is mounted, mountWeapon is called once before the effect changes and once
        // after, so the effect change happens between the two calls.
        if( kA.IsWeaponMounted() )
        {
        kA.mountWeapon();
            wasMounted = true;
        }
        
        mainPlayer[id].mods.AD = val;
        
        IxleniaControls tKC;
        tKC = (IxleniaControls)mainPlayer[id].ixlenia.GetComponent(typeof(IxleniaControls));
        if( val > 0.0f )
        {	
            tKC.addWeaponDamageFX();
        }
        else
        {
            tKC.destroyWeaponDamageFX();
        }

        if( wasMounted )
            kA.mountWeapon();

        Transform weapon;
        weapon = mainPlayer[id].ixlenia.transform.Find("weapon");

        if( weapon )
        {
            Vector3 scalie;
            scalie = weapon.localScale;

            weapon.localScale = scalie;
        }
    }
    
    public float getModStr(int id)
    {
        return mainPlayer[id].mods.Str;
    }
    
    public float getModDex(int id)
    {
        return mainPlayer[id].mods.Dex;
    }
    
    public float getModInt(int id)
    {
        return mainPlayer[id].mods.Int;
    }
    
    public float getModWis(int id)
    {
        return mainPlayer[id].mods.Wis;
    }
    
    public float getModCon(int id)
    {
        return mainPlayer[id].mods.Con;
    }
    
    public float getModLck(int id)
    {
        return mainPlayer[id].mods.Lck;
    }
    
    public float getModHealth(int id)
    {
        return mainPlayer[id].mods.Health;
    }
    
    public float getModStam(int id)
    {
        return mainPlayer[id].mods.Stam;
    }
    
    public float getModMana(int id)
    {
        return mainPlayer[id].mods.Mana;
    }
    
    public float getModAC(int id)
    {
        return mainPlayer[id].mods.AC;
    }
    
    public float getModAR(int id)
    {
        return mainPlayer[id].mods.AR;
    }
    
    public float getModAD(int id)
    {
        return mainPlayer[id].mods.AD;
    }
    
    
    /// <summary>
    /// Stores the speed modifier and forwards it to the character's controls when they are present.
    /// </summary>
    public void setModSpeed(int id, float val)
    {
        mainPlayer[id].mods.Speed = val;
        
        
        
        IxleniaControls tKC;
        
        tKC = (IxleniaControls)mainPlayer[id].ixlenia.GetComponent(typeof(IxleniaControls));
        if( tKC ) tKC.setSpeedMod(val);
    }
    
    public float getModSpeed(int id)
    {
        return mainPlayer[id].mods.Speed;
    }
    
    public void setModHPotion(int id, float val)
    {
        mainPlayer[id].mods.hpotion = val;
    }
    
    public float getModHPotion(int id)
    {
        return mainPlayer[id].mods.hpotion;
    }
    
    public void setModSPotion(int id, float val)
    {
        mainPlayer[id].mods.spotion = val;
    }
    
    public float getModSPotion(int id)
    {
        return mainPlayer[id].mods.spotion;
    }
    
    public void setModMPotion(int id, float val)
    {
        mainPlayer[id].mods.mpotion = val;
    }
    
    public float getModMPotion(int id)
    {
        return mainPlayer[id].mods.mpotion;
    }
    
    /// <summary>
    /// Delegates to saveRealms.
    /// </summary>
    public void saveRealmsToDB(int id)
    { 
        saveRealms(id);
    }
    

    /// <summary>
    /// Pushes local realm data into the ss_ store: every realm's quantity is written, and a realm
    /// owned locally but unknown to the store is added. Realms the store has but the local data
    /// lacks are left as they are. It does nothing until KaRaInit has run.
    /// </summary>
    void saveRealms(int id)
    {
        if( spellForge == null || !realmsInited )
            return;
        
        for( int x = 0; x < realmNames.Length; x++ )
        {
            // spellForge is indexed by the position in realmNames, relying on KaRaInit sizing it
            // to realmNames.Length.
            ss_setRealmQty(realmNames[x],spellForge[x].qty);
            if( spellForge[x].hasRealm && !ss_hasRealm(realmNames[x]) )
            {
                ss_addRealm(realmNames[x]);
            }
        }
        
    }
    
    /// <summary>
    /// Updates the first entry whose name matches; an unknown name changes nothing.
    /// </summary>
    void setHasRealm(string inName, bool inBool)
    {
        for( int x = 0; x < realmNames.Length; x++ )
        {
            if( realmNames[x].Equals(inName) )
            {
                spellForge[x].hasRealm = inBool;
                break;
            }
        }
    }
    
    /// <summary>
    /// Same name lookup as setHasRealm, setting the quantity instead.
    /// </summary>
    void setQtyRealm( string inName, int qty)
    {
        for( int x = 0; x < realmNames.Length; x++ )
        {
            if( realmNames[x].Equals(inName) )
            {
                spellForge[x].qty = qty;
                break;
            }
        }
    }
    
    /// <summary>
    /// Finds the nearest owned realm from start, wrapping round the array, and returns 0 when none
    /// is owned. Example with 5 entries owning 1 and 3: upward from 4 checks 4 and then wraps from
    /// 0 to find 1; downward from 0 checks 0 and then 4 down to 1, finding 3.
    /// </summary>
    int FindNext(int start, bool Up)
    {
        int aToReturn;
        bool foundOne;


        if (Up)
        {
            aToReturn = 0;
            foundOne = false;
            for( int q = start; q < spellForge.Length; q++ )
            {
                if( spellForge[q].hasRealm )
                {
                    aToReturn = q;
                    foundOne = true;
                    break;
                }
            }

            if( !foundOne )
            {
                for( int q = 0; q < start; q++ )
                {
                    if( spellForge[q].hasRealm )
                    {
                        aToReturn = q;
                        break;
                    }
                }
            }
        }
	else
	{
		aToReturn = 0;
		foundOne = false;

		// The downward search includes start itself, just as the upward search does.
		for( int q=start; q>=0; q-- )
		{
			if( spellForge[ q ].hasRealm )
			{
				aToReturn = q;
				foundOne = true;
				break;
			}
		}

		if( !foundOne )
		{
			for( int q=spellForge.Length-1; q>start; q-- )
			{
				if( spellForge[ q ].hasRealm )
				{
					aToReturn = q;
					break;
				}
			}
		}
	}

	return( aToReturn );
}
    
    
    /// <summary>
    /// KaRaInit(0) runs first so the lookup sees player 0's loaded realms; an unknown name gives
    /// false.
    /// </summary>
    public bool KaRa_hasRealm(string realmName)
    {
        KaRaInit(0);
        
        for( int x = 0; x < realmNames.Length; x++ )
        {
            if( realmNames[x].Equals(realmName) )
            {
                return spellForge[x].hasRealm;
            }
        }
        
        return false;
    }
    
    public int KaRa_getRealmQty(string realmName)
    {
        KaRaInit(0);
        
        for( int x = 0; x < realmNames.Length; x++ )
        {
            if( realmNames[x].Equals(realmName) )
            {
                return spellForge[x].qty;
            }
        }
        
        return 0;
    }
    
    /// <summary>
    /// Records the realm in the ss_ store, then, in both the cloned book and any scene object named
    /// KaRa, activates the first realm object with that name and marks it owned.
    /// </summary>
    public void KaRa_addRealm(string realmName)
    {
        KaRaInit(0);
        
        ss_addRealm(realmName);

        if( KaRaClone )
        {
            kaRaRealmGrp kRRG;

            kRRG = (kaRaRealmGrp)KaRaClone.GetComponent(typeof(kaRaRealmGrp));
            for( int i = 0; i < kRRG.realmObjs.Length; i++ )
            {
                if( kRRG.realmObjs[i].name.Equals(realmName) )
                {
                    kRRG.realmObjs[i].SetActiveRecursively(true);
                    setHasRealm(kRRG.realmObjs[i].name,true);
                    break;
                }
            }
        }


        GameObject aBook = GameObject.Find("KaRa");
        if( aBook )
        {
            kaRaRealmGrp kRRG;

            kRRG = (kaRaRealmGrp)aBook.GetComponent(typeof(kaRaRealmGrp));
            for( int i = 0; i < kRRG.realmObjs.Length; i++ )
            {
                if( kRRG.realmObjs[i].name.Equals(realmName) )
                {
                    kRRG.realmObjs[i].SetActiveRecursively(true);
                    setHasRealm(kRRG.realmObjs[i].name,true);
                    break;
                }
            }
        }
    }
    
    /// <summary>
    /// Changes only the local quantity, which saveRealms later writes to the store; slot quantities
    /// are refreshed when Slots exists.
    /// </summary>
    public void KaRa_setQty(string realmName, int inQty)
    {
        KaRaInit(0);
        
        setQtyRealm(realmName,inQty);
        
        if( Slots )
            Slots.updateAllSlotQty(0);
    }
    
    /// <summary>
    /// Prepares the realm data for the player at index id (every call here passes 0). The book is
    /// cloned and its camera cached only once. The spell data is reloaded whenever that player's ID
    /// differs from the one loaded last.
    /// </summary>
    void KaRaInit(int id)
    {
        realmsInited = true;

        if( KaRaClone == null )
        {
            KaRaClone = (GameObject)Instantiate(KaRa);
            kaRaSplGrp = (kaRaSpellGrps)KaRaClone.GetComponentInChildren(
                                                    typeof(kaRaSpellGrps) );
            kaRaSplGrp.showSpellGroup(0);
            // -1 forces the reload block below on the first creation.
            lastDBID = -1;
        }
        
        if( kaRaCam == null )
        {
            kaRaCam = (Camera)KaRaClone.transform.Find("KaRaCamera").gameObject.GetComponent(
                                                                    typeof(Camera) );
            KaRaFS = (FollowSpline)kaRaCam.gameObject.GetComponent(
                                                typeof(FollowSpline) );
        }
        
        if( lastDBID != mainPlayer[id].ID )
        {
            destroy_SpellSystem();
            setSpell_DBID(mainPlayer[id].ID);
            // A fresh array sized to realmNames keeps the previous player's ownership and
            // quantities from carrying over.
            spellForge = new spellforge_s[realmNames.Length];
            lastDBID = mainPlayer[id].ID;

            kaRaRealmGrp kRRG;

            kRRG = (kaRaRealmGrp)KaRaClone.GetComponent(typeof(kaRaRealmGrp));
            if( kRRG.realmObjs != null )
            {
                for( int i = 0; i < kRRG.realmObjs.Length; i++ )
                {
                    // Each realm object's active state, ownership and quantity are taken from the
                    // store, so the book shows only the realms this player owns.
                    if( ss_hasRealm(kRRG.realmObjs[i].name) )
                    {
                        kRRG.realmObjs[i].SetActiveRecursively(true);
                        setHasRealm(kRRG.realmObjs[i].name,true);
                        setQtyRealm(kRRG.realmObjs[i].name,
                                    ss_getRealmQty(kRRG.realmObjs[i].name));
                    }
                    else 
                    {
                        kRRG.realmObjs[i].SetActiveRecursively(false);
                        setHasRealm(kRRG.realmObjs[i].name,false);
                    }
                }
            }

            StartCoroutine(adobeKaRaInit());
        }
        
        
        
    }
    
    /// <summary>
    /// Turns KaRa jewels in the inventory into realms. For each realm with at least one jewel, the
    /// realm is added if not yet owned, and trashKaRaJewel is called for it in either case; without
    /// an inventory nothing happens.
    /// </summary>
    public void checkRealms(int id)
    {
        if( inv )
        {
            for( int i = 0; i < realmNames.Length; i++ )
            {
                if( inv.getKaRaJewel(id,realmNames[i]) > 0 )
                {
                    if(!ss_hasRealm(realmNames[i]))
                    {
                        KaRa_addRealm(realmNames[i]);
                    }
                    
                    inv.trashKaRaJewel(id,realmNames[i]);
                    
                }
            }
        }
    }
}
