/*
 * Drains a body of water once its blockers are gone. watchDrain checks the blockers every second,
 * and when none is left it starts drainIt. drainIt reshapes the particle emitters, runs a
 * FollowSpline on the active water object to pull the stream away, then removes the emitters.
 * OnTriggerExit empties each blocker slot as that blocker leaves the trigger. With deleteWhenDone
 * the trigger destroys itself; otherwise it activates turnOnObjs, and a matching quest scene and
 * act then grant XP once and save.
 */
using UnityEngine;
using System.Collections;

public class drainTrig : MonoBehaviour
{
    public GameObject[] blockers; // if these are dead, if blank ok too, then fire bubbles up
    public GameObject[] turnOnObjs; // when done
    public ParticleEmitter[] emitters;

    public bool deleteWhenDone;
    public int setNewStopIDX;

    public int scene = 0;
    public int act = 0;

    public int howManLeft = 4;

    
    void Start()
    {
        // If either array is missing, the component is disabled and no drain ever runs.
        if (blockers == null || emitters == null)
            enabled = false;
        else
            StartCoroutine(watchDrain());
        
    }

    
    IEnumerator watchDrain()
    {
        while(Application.isPlaying)
        {
            yield return new WaitForSeconds(1);
            // A slot counts as gone when OnTriggerExit cleared it or its object was destroyed,
            // since Unity's == treats destroyed objects as null; an empty array drains on the
            // first check.
            bool killem = true;
            int left = 0;
            for (int i = 0; i < blockers.Length; ++i)
            {
                if (blockers[i] != null)
                {
                    killem = false;
                    ++left;
                }
            }

            if (killem)
            {
                StartCoroutine(drainIt());
                
                // Leaving the loop ends the checks, so drainIt starts only once.
                break;
            }
        }
    }

    IEnumerator drainIt()
    {
        if (gameObject.audio)
            gameObject.audio.Play();
        // let the breach heal itself :O

        yield return new WaitForSeconds(1);

        // hide water current stream if we are crossing the water now!
        UnderwaterEffects ue = (UnderwaterEffects)GameObject.Find("Player_Camera").GetComponent(typeof(UnderwaterEffects));
        GameObject waterWithFollowSpline = null;
        // simpleWater is preferred when both are active; if neither is, the spline steps below are
        // skipped.
        if (ue)
        {
            if (ue.simpleWater && ue.simpleWater.active)
                waterWithFollowSpline = ue.simpleWater;
            else if (ue.complexWater && ue.complexWater.active)
                waterWithFollowSpline = ue.complexWater;
            
        }

        if (deleteWhenDone)
        {
            for (int i = 0; i < emitters.Length; ++i)
            {
                // Same emitter, animator and renderer settings as the other branch; only the
                // spline handling and the ending differ.
                emitters[i].minEnergy = 4;
                emitters[i].maxEnergy = 6;
                emitters[i].minEmission = 9;
                emitters[i].maxEmission = 12;

                ParticleAnimator pa = (ParticleAnimator)emitters[i].gameObject.GetComponent(typeof(ParticleAnimator));
                pa.sizeGrow = 1.2f;
                pa.rndForce = new Vector3(5.5f, 0.3f, 5.5f);

                ParticleRenderer pr = (ParticleRenderer)emitters[i].gameObject.GetComponent(typeof(ParticleRenderer));
                pr.maxParticleSize = 0.5f;
            }

            yield return new WaitForSeconds(1);

            if (waterWithFollowSpline != null)
            {
                Component[] fss = waterWithFollowSpline.GetComponents(typeof(FollowSpline));
                if (fss != null && fss.Length > 0)
                {
                    // get lowest stopIDX
                    int loIDX = 10;
                    int which = 0;
                    for (int i = 0; i < fss.Length; ++i)
                    {
                        FollowSpline fs = (FollowSpline)fss[i];
                        if (fs.stopIDX < loIDX)
                        {
                            loIDX = fs.stopIDX;
                            which = i;
                        }
                    }

                    FollowSpline fsf = (FollowSpline)fss[which];
                    if (setNewStopIDX != 0) fsf.stopIDX = setNewStopIDX; // destination when its taken down the pipe
                    fsf.enabled = true;

                    yield return new WaitForSeconds(5f); // wati for stream to be drawn to stopIDX
                    
                    // The spline component and the emitter objects are removed only after the 5
                    // second wait.
                    Destroy(fsf);
                    for (int i = 0; i < emitters.Length; ++i) Destroy(emitters[i].gameObject);
                    
                }
            }

            // Destroy takes effect at the end of the frame and no yield follows, so the XP step
            // below still runs.
            Destroy(gameObject);

        }
        else
        {
            for (int i = 0; i < emitters.Length; ++i)
            {
                emitters[i].minEnergy = 4;
                emitters[i].maxEnergy = 6;
                emitters[i].minEmission = 9;
                emitters[i].maxEmission = 12;

                ParticleAnimator pa = (ParticleAnimator)emitters[i].gameObject.GetComponent(typeof(ParticleAnimator));
                pa.sizeGrow = 1.2f;
                pa.rndForce = new Vector3(5.5f, 0.3f, 5.5f);

                ParticleRenderer pr = (ParticleRenderer)emitters[i].gameObject.GetComponent(typeof(ParticleRenderer));
                pr.maxParticleSize = 0.5f;
            }

            yield return new WaitForSeconds(1);
             // destroy current stream in water FX
            if (waterWithFollowSpline != null)
            {
                // Only the first FollowSpline on the water object is used here, with no stopIDX
                // comparison.
                FollowSpline fsf = (FollowSpline)waterWithFollowSpline.GetComponent(typeof(FollowSpline));
                if (fsf)
                {
                    if (setNewStopIDX != 0) fsf.stopIDX = setNewStopIDX; // destination when its taken down the pipe
                    fsf.enabled = true;

                    // Waits 8 seconds here, against 5 in the delete branch, before removing the
                    // spline and emitters.
                    yield return new WaitForSeconds(8f); // wati for stream to be drawn to stopIDX

                    Destroy(fsf);
                    for (int i = 0; i < emitters.Length; ++i) Destroy(emitters[i].gameObject);
                }
            }

            // turn-on - ripples, spillways and FX
            if (turnOnObjs != null && turnOnObjs.Length > 0)
            {
                for (int i = 0; i < turnOnObjs.Length; ++i)
                {
                    if (turnOnObjs[i] != null)
                        turnOnObjs[i].SetActiveRecursively(true);
                }
            }
            
        }

        // ADD XP if on quest
        if (scene != 0 && act != 0)
        {
            IxleniaSelect ks = null;
            ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
            // The act must match exactly, and since it is incremented next, a later drain with the
            // same scene and act grants nothing.
            if (ks.gameScene == scene && ks.gameAct == act) // only add XP once to a quest
            {
                ks.gameAct++; // so we don't repeatedly add XP

                int xpFullLVL = ks.getMaxXP(0) + 1; //one more than max to level up
                ks.addToXP(0, xpFullLVL); // everyone gets a level up

                ks.NPCQuest_SaveGame();
            }
        }
    }

    void OnTriggerExit(Collider c)
    {
        if (c.gameObject)
        {
            // Only the first matching slot is cleared; once every slot is null, watchDrain starts
            // the drain.
            for (int i = 0; i < blockers.Length; ++i)
            {
                if (c.gameObject == blockers[i])
                {
                    blockers[i] = null;
                    break;
                }
            }
        }
    }
}
