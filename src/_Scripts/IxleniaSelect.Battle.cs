using UnityEngine;
using System.Collections;


public partial class IxleniaSelect : MonoBehaviour {


    public void battleChoose()
    {
        if( inBattleZone )
        {
            bz.currentFight++;
            bz.currentRound = 0;
            bz.nextRoundTimer = 0.0f;
            bz.incBattleCount = false;
            inBattleZone = false;
        }
        
        Application.LoadLevel("battleChoose");
    }
    
    // each round of a battle zone: the zone's spawner brings the opponent chosen in battleChoose, the round lasts while it stands
    void OnLevelWasLoaded(int level)
    {
        // kept through the load: the new level's camera and inventory replace those init() found
        GameObject g = GameObject.Find("Player_Camera");
        if( g )
        {
            mo = (MouseOver3D)g.GetComponent(typeof(MouseOver3D));
            Slots = (slots)g.GetComponent(typeof(slots));
            inv = (Inventory)GameObject.Find("InventoryCam").GetComponent(typeof(Inventory));
        }
        GameObject aSpawner = GameObject.Find("battleZoneSpawner");
        if( !inBattleZone || !aSpawner || opponent == null )
            return;
        AISpawner aIS = (AISpawner)aSpawner.GetComponent(typeof(AISpawner));
        aIS.spawnerTypes = opponent;
        aIS.spawnerQty = new int[opponent.Length];
        for( int i = 0; i < opponent.Length; i++ )
            aIS.spawnerQty[i] = 1;
        bz.battleZoneSpawner = aSpawner;
        // the round count goes up once the new round's zone is here, its spawner known
        if( bz.incBattleCount )
        {
            bz.battleCount++;
            bz.incBattleCount = false;
        }
    }
    
    public void nextBattleRound()
    {
        bz.nextRoundTimer = 0.0f;
        bz.timer = Time.time + bz.maxTimer + 5.0f;
        
        LoadLevel(Application.loadedLevelName, null);
    }
    
    public bool isBoss(string name)
    {
        if( name.IndexOf("Boss") > -1 )
            return true;
        return false;
    }
    
    IEnumerator BattleTheatreTransitionScreen(GameObject mobSpawner)
    {
        while( ne.grainIntensityMax < 1.0f )
        {
            ne.grainIntensityMin += .05f;
            ne.grainIntensityMax += .05f;
            yield return new WaitForSeconds(0.001f);
        }
        
        yield return new WaitForSeconds(0.1f);
        setBattleTheatre(mobSpawner);
        
        while( ne.grainIntensityMin > 0.1f )
        {
            ne.grainIntensityMin -= .05f;
            ne.grainIntensityMax -= .05f;
            yield return new WaitForSeconds(0.001f);
        }
    }
    
    IEnumerator adobeKaRaInit()
    {
        yield return new WaitForSeconds(0.5f);
        
        GameObject aBook = GameObject.Find("KaRa");
        if( aBook )
        {
            kaRaRealmGrp kRRG;
            
            kRRG = (kaRaRealmGrp)aBook.GetComponent(typeof(kaRaRealmGrp));
            if( kRRG.realmObjs != null )
            {
                for( int i = 0; i < kRRG.realmObjs.Length; i++ )
                {
                    kRRG.realmObjs[i].SetActiveRecursively(
                                        ss_hasRealm(kRRG.realmObjs[i].name) );
                }
            }
        }
    }
}
