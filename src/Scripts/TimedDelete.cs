/*
 * Destroys its game object timeOut seconds after Start, waiting first while paused is set. Before
 * that it optionally detaches children, unregisters the object from a BreakableTracker, and
 * destroys runtime materials and meshes, including any handed over through setDestroyMesh or
 * setDestroyMat. OnDisable repeats the cleanup across child renderers and also destroys the
 * object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class TimedDelete : MonoBehaviour
{

    public bool detachChildren;
    public float timeOut = 1;
    public bool paused = false;
    private IEnumerator DestroyNow()
    {
        // paused is checked once a second and the full timeOut starts only afterwards. With
        // timeOut 1 and paused cleared at 0.5 s, the object is destroyed at about 2 s.
        while (paused)
        {
            yield return new WaitForSeconds(1);
        }
        yield return new WaitForSeconds(timeOut);

        if (detachChildren)
        {
            gameObject.transform.DetachChildren();
        }
        if (bt)
        {
            bt.removeBreakable(gameObject);
        }

        MeshRenderer meshRenderer = (MeshRenderer)  gameObject.GetComponent(typeof(MeshRenderer));
        if (meshRenderer)
        {
            // Reading .material gives the renderer its own "(Instance)" copy if it has none, so
            // that copy is destroyed here too.
            if (meshRenderer.material.name.IndexOf("_RemoveMe") > -1 || meshRenderer.material.name.IndexOf("(Instance)") > -1)
            {

                UnityEngine.Object.Destroy(meshRenderer.material);
            }
        }
        MeshFilter meshFilter = (MeshFilter)gameObject.GetComponent(typeof(MeshFilter));
        if (meshFilter && meshFilter.sharedMesh && meshFilter.sharedMesh.name.IndexOf("_RemoveMe") > -1)
        {
            UnityEngine.Object.Destroy(meshFilter.sharedMesh);
        }
        if (destroyMesh != null)
        {

            UnityEngine.Object.Destroy(destroyMesh);
        }
        if (destroyMat != null)
        {
            UnityEngine.Object.Destroy(destroyMat);
        }
        UnityEngine.Object.Destroy(gameObject);
    }
    private BreakableTracker bt;
    void Start()
    {
        // When "_KWAS_GameObj" is missing, bt stays null and the unregister step is skipped.
        GameObject trackerObj = GameObject.Find("_KWAS_GameObj");
        if (trackerObj != null)
        {
            bt = (BreakableTracker)trackerObj.GetComponent(typeof(BreakableTracker));
        }
        StartCoroutine(DestroyNow());



    }

    void OnDisable()
    {
        if (gameObject != null)
        {
            // Unlike DestroyNow, this also cleans the materials of child renderers.
            foreach (MeshRenderer meshRenderer1 in gameObject.GetComponentsInChildren(typeof(MeshRenderer)))
            {
                if (meshRenderer1)
                {
                    if (meshRenderer1.material.name.IndexOf("_RemoveMe") > -1 || meshRenderer1.material.name.IndexOf("(Instance)") > -1)
                    {

                        UnityEngine.Object.Destroy(meshRenderer1.material);
                    }
                }
            }



            MeshFilter meshFilter = (MeshFilter)gameObject.GetComponent(typeof(MeshFilter));
            if (meshFilter)
            {
                if (meshFilter.sharedMesh && meshFilter.sharedMesh.name.IndexOf("_RemoveMe") > -1)
                {

                    UnityEngine.Object.Destroy(meshFilter.sharedMesh);
                }
            }
            if (destroyMesh != null)
            {

                UnityEngine.Object.Destroy(destroyMesh);
            }
            if (destroyMat != null)
            {
                UnityEngine.Object.Destroy(destroyMat);
            }
            UnityEngine.Object.Destroy(gameObject);

        }
    }
    private Mesh destroyMesh;

    public void setDestroyMesh(Mesh inMesh)
    {
        destroyMesh = inMesh;
    }
    private Material destroyMat;
    public void setDestroyMat(Material inMat)
    {
        destroyMat = inMat;
    }
}
