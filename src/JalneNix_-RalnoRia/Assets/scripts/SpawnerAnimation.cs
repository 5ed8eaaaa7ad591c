/*
 * Plays a timed sequence of animation overrides on an actor's IxleniaControls, holding the i-th
 * index for the i-th duration.
 */
using UnityEngine;
using System.Collections;
using static KWASEngine;

public class SpawnerAnimation : MonoBehaviour {
    public bool spawnHere = false;

    public KE_ANIMATIONINDEX[]  aniIndex;
    public float[]              aniDurationTime;

    public void playSequence(GameObject actor)
    {
        if(aniIndex != null &&
            aniDurationTime != null)
        {
            // check if lengths are the same
            if(aniIndex.Length == aniDurationTime.Length)
            {
                StartCoroutine(doSequence(actor));
            }
        }
    }

    IEnumerator doSequence(GameObject actor)
    {
        IxleniaControls	kc = (IxleniaControls)actor.GetComponent(typeof(IxleniaControls));
        if(kc != null)
        {
            Debug.Log("poot");
            // The last override stays set after the loop ends. The loop also stops once the
            // application is no longer playing.
            for(int i = 0; Application.isPlaying && i < aniIndex.Length; i++)
            {
                // set ani
                kc.overRideAni = aniIndex[i];

                // wait
                yield return new WaitForSeconds(aniDurationTime[i]);
            }
        }
    }
}
