/*
 * Sets up a battle area around a capsule trigger. Start saves the camera draw distance and
 * shortens it, hides scenery and spawners outside the trigger, and swaps in the theatre skybox.
 * When the player leaves, deactivateThreatre puts the draw distance back and calls turnOnOff(true)
 * to undo the hiding. It then destroys the trigger, or the trigger's parent if it has one.
 * turnOnOff caches the spawners it finds on its first call, so the later call reverses that same
 * set.
 */
using UnityEngine;

public class battleTheatreTrig : MonoBehaviour
{
    public GameObject[] OnOffGroups;

    public GameObject[] spawnerGroups;
    public AISpawner ais;
    public GameObject parentSpawner;
    struct ais_s
    {
        public AISpawner[] effected;
    }
    /// <summary>
    /// One entry per spawnerGroups element, filled on the first turnOnOff call; the slot for
    /// parentSpawner stays null.
    /// </summary>
    ais_s[] trackedAIS;

    public Material theatreSkyBox;
    Material currentSkyBox;

    drawDistance dd;
    /// <summary>
    /// Holds the draw distance read in Start, so deactivateThreatre can hand it back to setDist
    /// when the theatre ends.
    /// </summary>
    float dist = 80;
    
    void Start()
    {
        dd = (drawDistance)GameObject.Find("Player_Camera").GetComponent(typeof(drawDistance));
        dd.enabled = true;
        dist = dd.getDist();
        dd.setDist(60);
        currentSkyBox = RenderSettings.skybox;

        // Layer 2 is Unity's Ignore Raycast layer, so raycasts pass through this trigger.
        gameObject.layer = 2;

        if (OnOffGroups != null)
            this.turnOnOff(false);
    }

    void turnOnOff(bool On)
    {
        // Off shows the theatre skybox and On puts back the one saved in Start; nothing changes
        // unless both are set.
        if (currentSkyBox && theatreSkyBox)
        {
            if (On) RenderSettings.skybox = currentSkyBox;
            else RenderSettings.skybox = theatreSkyBox;
        }

        // mesh enable/disable
        Vector3 trigCenter = gameObject.transform.parent ? gameObject.transform.parent.position : gameObject.transform.position;
        CapsuleCollider c = (CapsuleCollider)gameObject.GetComponent(typeof(CapsuleCollider));
        // World-space radius is the capsule radius times the mean of the x and z scale; for
        // example, radius 10 with scale x 2 and z 4 gives 10 * 3 = 30.
        float rad = c.radius * ((gameObject.transform.lossyScale.x + gameObject.transform.lossyScale.z) / 2);
        for (int i = 0; i < OnOffGroups.Length; ++i)
        {
            foreach (MeshRenderer mr in OnOffGroups[i].GetComponentsInChildren(typeof(MeshRenderer)))
            {
                // Distance is measured from the parent's position when there is a parent, so
                // renderers within the radius keep their current state.
                Vector3 pos = trigCenter - mr.gameObject.transform.position;
                if (pos.magnitude > rad) // only turn off thigs not inside the trig radius
                    mr.enabled = On;
            }
        }

        // spawner turn on/off
        if (trackedAIS == null)
        {
            // first
            trackedAIS = new ais_s[spawnerGroups.Length];
            for (int i = 0; i < spawnerGroups.Length; ++i) // recurse through spawner groups
            {
                Component[] mySpawners = spawnerGroups[i].GetComponentsInChildren(typeof(AISpawner));
                trackedAIS[i].effected = new AISpawner[mySpawners.Length];
                for (int s = 0; s < mySpawners.Length; ++s) // get all spawners except the one i'm on
                {
                    AISpawner sp = (AISpawner)mySpawners[s];
                    // The spawner that owns this theatre is skipped and stays active, which is why
                    // its slot is left null.
                    if (sp.gameObject == parentSpawner)
                        continue;
                    trackedAIS[i].effected[s] = sp;
                    sp.gameObject.SetActiveRecursively(On);
                }
            }
        }
        else // recurse the trackedAIS and enable/disable the ones od 
        {
            for (int gr = 0; gr < trackedAIS.Length; ++gr)
            {
                for (int s = 0; s < trackedAIS[gr].effected.Length; ++s)
                {
                    if (trackedAIS[gr].effected[s] == null)
                        continue;
                    trackedAIS[gr].effected[s].gameObject.SetActiveRecursively(On);
                }
            }
        }

        // terrain light-map 
        GameObject _stuff = GameObject.Find("_stuff");
        if (_stuff)
        {
            PerformanceTweak pt = (PerformanceTweak)_stuff.GetComponent(typeof(PerformanceTweak));
            if (pt)
            {
                pt.terrainSettings(!On); // takes opposite On value becasue 'On' means the terrain common is seen and visible
            }
        }
        
    }

    public void deactivateThreatre()
    {
        dd.setDist(dist);
        dd.enabled = false;
        this.turnOnOff(true);

        // Clears the spawner's link back to this theatre before the theatre object is destroyed.
        if (ais) ais.setMyThreatre(null);

        if (gameObject.transform.parent)
        {
            Destroy(gameObject.transform.parent.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }


    void OnTriggerExit(Collider c)
    {
        if (c.CompareTag("Player"))
        {
            this.deactivateThreatre();
        }
            
    }
}
