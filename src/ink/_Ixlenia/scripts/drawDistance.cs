/*
 * Waits six seconds, then collects enabled MeshRenderers on layers 11 and 14 as level objects and
 * on layers 18 and 19 as detail objects, skipping objects tagged Player or aiPlayer. The coroutine
 * trackPlayer then checks once per second: it hides each tracked object at or beyond its cutoff
 * distance from this object and shows the nearer ones. A pass runs only after this object has
 * moved more than 2 units or a cutoff has changed. OnDisable stops the coroutine and re-enables
 * the tracked renderers. OnEnable after that reruns init, which keeps the built arrays and only
 * restarts tracking.
 */
using UnityEngine;
using System.Collections;

public class drawDistance : MonoBehaviour {

    /// <summary>
    /// dist is the cutoff for level objects, detailDist for detail objects, and closeDist for
    /// entries whose setActive is set.
    /// </summary>
    public float dist = 80.0f;
    private float closeDist = 50.0f;
    public float detailDist = 40.0f;

    struct obj_s
    {
        public MeshRenderer mr;
        public Vector3 pos;
        /// <summary>
        /// When set, the whole GameObject is toggled with SetActiveRecursively instead of just the
        /// renderer, and closeDist is used as the cutoff.
        /// </summary>
        public bool setActive;
    }

    private obj_s[] levelObjs;
    private obj_s[] detailObjs;

    public float getDist()
    {
        return dist;
    }

    public void setDist(float inFloat)
    {
        dist = inFloat;
    }

    /// <summary>
    /// Set once the arrays are built; until then OnEnable and OnDisable do nothing.
    /// </summary>
    private bool inited;

    IEnumerator Start()
    {
        yield return new WaitForSeconds(6);
        // init runs only if the component is still enabled when the delay ends.
        if (enabled)
        {
            init();
        }
    }

    void init()
    {
        if (levelObjs == null)
        {
            // The first pass only counts matches to size the arrays, and the second fills them.
            // Both passes must use the same tests, or the fill would overrun or leave empty
            // entries.
            Object[] objs = FindObjectsOfType(typeof(MeshRenderer));
            int idx = 0;
            int idxd = 0;
            for (int i = 0; i < objs.Length; ++i)
            {
                MeshRenderer mrtmp = (MeshRenderer)objs[i];
                if (mrtmp.gameObject.CompareTag("Player") || mrtmp.gameObject.CompareTag("aiPlayer"))
                {
                    continue;
                }
                if (mrtmp.enabled)
                {
                    if (mrtmp.gameObject.layer == 11 || mrtmp.gameObject.layer == 14)
                    {
                        ++idx;
                    }
                }
                if (mrtmp.enabled)
                {
                    if (mrtmp.gameObject.layer == 18 || mrtmp.gameObject.layer == 19)
                    {
                        ++idxd;
                    }
                }
            }
            levelObjs = new obj_s[idx];
            detailObjs = new obj_s[idxd];
            idx = 0;
            idxd = 0;
            for (int i = 0; i < objs.Length; ++i)
            {
                MeshRenderer mrtmp = (MeshRenderer)objs[i];
                if (mrtmp.gameObject.CompareTag("Player") || mrtmp.gameObject.CompareTag("aiPlayer"))
                {
                    continue;
                }
                if (mrtmp.enabled)
                {
                    if (mrtmp.gameObject.layer == 11 || mrtmp.gameObject.layer == 14)
                    {
                        levelObjs[idx].mr = mrtmp;
                        levelObjs[idx].pos = levelObjs[idx].mr.gameObject.transform.position;
                        // Only level objects whose name contains "roamingMob" get setActive;
                        // detail entries keep it false.
                        if (levelObjs[idx].mr.gameObject.name.IndexOf("roamingMob") > -1)
                        {
                            levelObjs[idx].setActive = true;
                        }
                        ++idx;
                        continue;
                    }
                }

                //These are the main level details (grass, bushes, trees, rocks, water)
                if (mrtmp.enabled)
                {
                    if (mrtmp.gameObject.layer == 18 || mrtmp.gameObject.layer == 19)
                    {
                        detailObjs[idxd].mr = mrtmp;
                        detailObjs[idxd].pos = detailObjs[idxd].mr.gameObject.transform.position;
                        ++idxd;
                    }
                }
            }
            inited = true;
        }
        StartCoroutine(trackPlayer());
    }

    /// <summary>
    /// Returns true, meaning hide, when the distance is at least the cutoff. With dist 80, an
    /// object 80 units away gives true and one 79.9 away gives false.
    /// </summary>
    bool checkDistance(Vector3 pos, Vector3 curPos, bool useCloseDist)
    {
        Vector3 dVec = curPos - pos;
        if (useCloseDist)
        {
            if (dVec.magnitude < closeDist)
            {
                return false;
            }
        }
        else
        {
            if (dVec.magnitude < dist)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Same test as checkDistance, except the non-close cutoff is detailDist.
    /// </summary>
    bool checkDetailDistance(Vector3 pos, Vector3 curPos, bool useCloseDist)
    {
        Vector3 dVec = curPos - pos;
        if (useCloseDist)
        {
            if (dVec.magnitude < closeDist)
            {
                return false;
            }
        }
        else
        {
            if (dVec.magnitude < detailDist)
            {
                return false;
            }
        }
        return true;
    }

    void OnEnable()
    {
        if (inited)
        {
            init();
        }
    }

    void OnDisable()
    {
        if (inited)
        {
            StopAllCoroutines();
            if (levelObjs != null)
            {
                for (int i = 0; i < levelObjs.Length; ++i)
                {
                    if (levelObjs[i].mr == null) { continue; }
                    levelObjs[i].mr.enabled = true;
                }
            }
            if (detailObjs != null)
            {
                for (int i = 0; i < detailObjs.Length; ++i)
                {
                    if (detailObjs[i].mr == null) { continue; }
                    detailObjs[i].mr.enabled = true;
                }
            }
        }
    }

    IEnumerator trackPlayer()
    {
        int objlength;
        Vector3 lastPosition = Vector3.zero;
        float fdist;
        float fDetailDist;

        // objlength is the longer of the two arrays, so one loop covers both, each with its own
        // bound check.
        objlength = levelObjs.Length;
        if (detailObjs != null && objlength < detailObjs.Length)
        {
            objlength = detailObjs.Length;
        }

        fdist = dist;
        fDetailDist = detailDist;
        while (Application.isPlaying)
        {
            // Resetting lastPosition to zero makes the movement test below pass at once unless
            // this object is within 2 units of the origin.
            if (fdist != dist || fDetailDist != detailDist)
            {
                lastPosition = Vector3.zero;
                fdist = dist;
                fDetailDist = detailDist;
            }
            Vector3 pdist = gameObject.transform.position - lastPosition;
            // Moving 2 units or less since the last pass, for example 1.5, keeps the previous
            // visibility.
            if (pdist.magnitude > 2)
            {
                lastPosition = gameObject.transform.position;
                for (int i = 0; i < objlength; ++i)
                {
                    if (i < levelObjs.Length)
                    {
                        if (levelObjs[i].mr != null)
                        {
                            if (checkDistance(levelObjs[i].pos, lastPosition, levelObjs[i].setActive))
                            {
                                if (levelObjs[i].setActive)
                                {
                                    levelObjs[i].mr.gameObject.SetActiveRecursively(false);
                                }
                                else
                                {
                                    levelObjs[i].mr.enabled = false;
                                }
                            }
                            else
                            {
                                if (levelObjs[i].setActive)
                                {
                                    levelObjs[i].mr.gameObject.SetActiveRecursively(true);
                                }
                                else
                                {
                                    levelObjs[i].mr.enabled = true;
                                }
                            }
                        }
                    }
                    if (detailObjs != null && i < detailObjs.Length && detailObjs[i].mr != null)
                    {
                        // Detail positions are re-read from the transform each pass, while level
                        // objects keep the position stored in init.
                        detailObjs[i].pos = detailObjs[i].mr.gameObject.transform.position;
                        if (checkDetailDistance(detailObjs[i].pos, lastPosition, detailObjs[i].setActive))
                        {
                            if (detailObjs[i].setActive)
                            {
                                detailObjs[i].mr.gameObject.SetActiveRecursively(false);
                            }
                            else
                            {
                                detailObjs[i].mr.enabled = false;
                            }
                        }
                        else
                        {
                            if (detailObjs[i].setActive)
                            {
                                detailObjs[i].mr.gameObject.SetActiveRecursively(true);
                            }
                            else
                            {
                                detailObjs[i].mr.enabled = true;
                            }
                        }
                    }
                }
            }
            // Checks run once per second for as long as the application is playing.
            yield return new WaitForSeconds(1);
        }
    }
	
}
