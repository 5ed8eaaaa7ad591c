/*
 * Turns off the ParticleEmitter's emission after stopEmitterTime and destroys the object after
 * timeOut.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class TimedDeleteParticle : MonoBehaviour
{

    public bool detachChildren;

    public float timeOut = 1;
    public float stopEmitterTime = .8f;
    // Use this for initialization
    void Start()
    {
        // When stopEmitterTime exceeds timeOut it becomes 80% of timeOut, so timeOut 0.5 gives
        // 0.4.
        if (stopEmitterTime > timeOut)
        {
            stopEmitterTime = timeOut * .8f;
        }

        StartCoroutine(StopEmitterNow());
        StartCoroutine(DestroyNow());


    }

    IEnumerator DestroyNow()
    {

        yield return new WaitForSeconds(timeOut);

        if (detachChildren)
        {
            gameObject.transform.DetachChildren();
        }

        UnityEngine.Object.Destroy(gameObject);


    }

    IEnumerator StopEmitterNow()
    {

        yield return new WaitForSeconds(stopEmitterTime);


        // A missing ParticleEmitter leaves pem null and throws.
        ParticleEmitter pem = (ParticleEmitter)GetComponent(typeof(ParticleEmitter));
        pem.emit = false;


    }




}
