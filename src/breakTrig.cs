/*
 * Breaks a set of chains when a chosen key object enters the trigger. Start shows the chains and
 * hides the particle effects, and the first contact by the key hides the chains and shows the
 * effects.
 */
using UnityEngine;

public class breakTrig : MonoBehaviour
{
    public GameObject theKey;
    public GameObject[] offObjs;
    public GameObject[] particleFXs;

    void Start()
    {
        // init turn off particles FX
        if (particleFXs != null)
        {
            for (int i = 0; i < particleFXs.Length; ++i)
            {
                particleFXs[i].active = false;
            }
        }

        // turn on: Chains
        if (offObjs != null)
        {
            for (int i = 0; i < offObjs.Length; ++i)
            {
                if (offObjs[i] != null)
                {
                    offObjs[i].SetActiveRecursively(true);
                }
            }
        }
    }

    void OnTriggerEnter(Collider c)
    {
        // The key must be this exact GameObject; any other collider is ignored.
        if (theKey != null && c.gameObject == theKey && offObjs != null && particleFXs != null)   // if key touches the trigqqer
        {
            // turn off: chains
            for (int i = 0; i < offObjs.Length; ++i)
            {
                if (offObjs[i] != null)
                {
                    offObjs[i].SetActiveRecursively(false);
                }
            }

            // play theparticle FX
            for (int i = 0; i < particleFXs.Length; ++i)
            {
                particleFXs[i].active = true;
            }

            // Clearing the key makes the break happen only once, because the first check fails
            // from now on.
            theKey = null;
        }
    }
}
