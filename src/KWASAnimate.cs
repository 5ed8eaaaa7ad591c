using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices;

public partial class KWASAnimate : MonoBehaviour
{
    /// <summary>
    /// Played by doTrigger on every KE_wsheth_r trigger; shethFX2 is added only while weaponMounted
    /// is still false, before mountWeapon toggles it.
    /// </summary>
    public AudioClip shethFX;
    public AudioClip shethFX2;
    /// <summary>
    /// Picks the _r or _l variant of weapon clips in getAnimIdx, DoHitAni and updateWeaponMount.
    /// </summary>
    public bool isRightHanded=true;
    /// <summary>
    /// When false, OnBecameInvisible never stops animation, so off-screen objects keep animating at
    /// any distance.
    /// </summary>
    public bool useDelay = true;
    public string kmfPath;
    public string kmfFile;

    public string kafPath;
    /// <summary>
    /// kombatKAFFiles and kombatKAFType are parallel arrays; setAnimation uses them only when both
    /// are non-empty and of equal length, loading each file as kafPath + name + ".kaf".
    /// </summary>
    public string[] kafFiles;
    public string[] kombatKAFFiles;
    public KWASEngine.KE_ANIMATIONINDEX[] kombatKAFType;
    /// <summary>
    /// Built lazily on the first setAnimation call that passes the length checks; aniIndex holds
    /// the kw.loadAni result, and only values above -1 are passed to kw.setAni.
    /// </summary>
    private kombatANI_s[] kombatANIIndex;
    /// <summary>
    /// Cleared on every setAnimation call and set only when a kombat clip matched; while set,
    /// FixedUpdate skips kw.setAnimation because kw.setAni has already been called for that clip.
    /// </summary>
    private bool kombatANIUsed=false;
    public KWASEngine.KE_ANIMATIONINDEX lowerAniIndex = KWASEngine.KE_ANIMATIONINDEX.KE_NONE;
    public KWASEngine.KE_ANIMATIONINDEX upperAniIndex = KWASEngine.KE_ANIMATIONINDEX.KE_NONE;

    public string weaponMountName=null;
    public GameObject[] mntObj;
    public string[] mntNames;

    /// <summary>
    /// The requested clip. FixedUpdate pushes it to kw only when it differs from lastAniIndex, so a
    /// change made here takes effect on the next animated step.
    /// </summary>
    public KWASEngine.KE_ANIMATIONINDEX aniIndex = KWASEngine.KE_ANIMATIONINDEX.KE_NONE;
    /// <summary>
    /// The clip last applied in FixedUpdate; setAnimation compares against this, not against
    /// aniIndex.
    /// </summary>
    KWASEngine.KE_ANIMATIONINDEX lastAniIndex = KWASEngine.KE_ANIMATIONINDEX.KE_NONE;
    /// <summary>
    /// mountArmour attaches new armour to its node only while this is true.
    /// </summary>
    bool inited = false;
    /// <summary>
    /// These stay -1 until assigned; FixedUpdate does nothing unless both meshIndex and kafIndex
    /// are above -1. initVerts asks kw.getMeshIndex(meshType) for a slot when meshIndex is -1, and
    /// OnDisable puts it back to -1.
    /// </summary>
    int meshType = -1;
    int kafIndex=-1;
    int meshIndex = -1;
    Mesh theMesh;

    KWASEngine kw;
    SOLTANIASound ksnd;
    IxleniaSelect ks;
    IxleniaAttack ka;    

    int currentFrame;
    int endFrame;

    float blendStr = 1.0f;//blend strength 0 is blended out, 1 is normal
    /// <summary>
    /// blendFrame -1 is the default passed to kw; the overload of setAnimation with a frame sets
    /// it, and FixedUpdate returns it to -1 after each applied change.
    /// </summary>
    bool blendIt=false;
    int blendFrame = -1;

    /// <summary>
    /// Time before which setAnimation refuses a new walk, stride, jog or run clip; zero means no
    /// lock.
    /// </summary>
    float lastAnimationChangedTime = 0.0f;

    /// <summary>
    /// Master gate for FixedUpdate. Set when any renderer becomes visible, and cleared only when
    /// the object goes invisible more than 50 units from the camera object.
    /// </summary>
    bool animateMesh = false;
    /// <summary>
    /// The main player animates on every FixedUpdate. Others are throttled by distance, and only
    /// the main player gets foot puffs and an active head-cam mount.
    /// </summary>
    bool isMainPlayer = false;
    bool isPlayingForward = true;
    /// <summary>
    /// Next Time.time at which a non-main mesh may animate again.
    /// </summary>
    float lastAnimationTime=0.0f;
    IxleniaControls kc;

    bool isNetPlayer;
    /// <summary>
    /// While false, FixedUpdate adds 0.1 seconds to the throttle delay of non-main meshes.
    /// </summary>
    bool isMeshVisible;

    struct kombatANI_s
    {
        public KWASEngine.KE_ANIMATIONINDEX ani;
        public int aniIndex;
    };

    /// <summary>
    /// One attachment that follows node nodeIDX; go and obj are the GameObject and Transform of the
    /// same object.
    /// </summary>
    struct mountInfo_s
    {
        public GameObject go;
        public Transform obj;
        public int nodeIDX;
    };
    /// <summary>
    /// Grown by one in addMount and shrunk by one in delMount. Removing an entry moves every later
    /// entry down a place, so an index held into this array then points one slot further on.
    /// </summary>
    mountInfo_s[] Mounts;

    GameObject magicShield;
    
    /// <summary>
    /// Toggled by mountWeapon and copied by mountWeapon2; while true, updateWeaponMount moves
    /// weapon and weapon2 to their nodes each step.
    /// </summary>
    bool weaponMounted = false;
    Transform weapon;
    Transform weapon2;
    /// <summary>
    /// weaponMountIDX and weaponMount2IDX are node indices passed to getDorberaNodeInfo, and -1
    /// disables mountWeapon or mountWeapon2. The four fields below are positions in Mounts.
    /// </summary>
    int weaponMountIDX = -1;
    int weaponMount2IDX = -1;
    int shethMountIDX = -1;
    int sheildMountIDX = -1;
    int summonMountIDX = -1;
    int headCamMountIDX = -1;
    bool underWater = false;
    /// <summary>
    /// lastFootTime limits foot puffs to one every 0.3 seconds; lastSparketteTime limits sparkettes
    /// to one every 2 seconds.
    /// </summary>
    float lastFootTime;
    float lastSparketteTime;

    /// <summary>
    /// Unity calls this when any renderer of the object becomes visible; animation resumes at once
    /// at any distance.
    /// </summary>
    void OnBecameVisible()
    {
        animateMesh = true;
        isMeshVisible = true;
    }

    /// <summary>
    /// Animation stops only when the object is also more than 50 units from the object named
    /// "Player_Camera". If that object is not found, animateMesh is left as it was, so closer
    /// objects keep animating while off-screen.
    /// </summary>
    void OnBecameInvisible()
    {
        if (useDelay)
        {
            GameObject camObj = GameObject.Find("Player_Camera");

            if (camObj)
            {
                float dist = (this.transform.position - camObj.transform.position).magnitude;

                if (dist > 50.0f)
                {
                    animateMesh = false;
                }
            }
        }
        isMeshVisible = false;
    }

    /// <summary>
    /// Reruns Start; the node accessors call this when kw is still null.
    /// </summary>
    void getKW()
    {
        Start();
    }

    /// <summary>
    /// The kw queue entry was registered with the pinned buffer addresses, so it is removed and the
    /// mesh slot cleared before the handles are unpinned. Nulling verts makes initVerts pin new
    /// buffers the next time the mesh animates.
    /// </summary>
    void OnDisable()
    {
        if (kw)
        {
            kw.removeFromKAFQue(meshIndex);
            kw.clearMeshIndex(meshIndex);
            meshIndex = -1;
        }
        if (vertHandle.IsAllocated)
        {
            vertHandle.Free();
        }
        if (normHandle.IsAllocated)
        {
            normHandle.Free();
        }
        verts = null;
        norms = null;
    }



    /// <summary>
    /// Does nothing if an object with this name is already in mntObj. Otherwise it reuses the first
    /// null slot, or grows mntNames and mntObj by one. For example, with three filled slots,
    /// newMount becomes 3, both arrays become length 4 with slots 0 to 2 copied, and mountArmour
    /// fills slot 3. The fields are replaced only when a slot index was found.
    /// </summary>
    void addArmour(string armourName, int texturePos)
    {
        if (mntObj != null)
        {
            for (int m = 0; m < mntObj.Length; m++)
            {
                // Unity's overloaded equality treats destroyed objects as null here, so their
                // slots count as free.
                if (mntObj[m] != null && mntObj[m].name.Equals(armourName))
                {
                    return;
                }
            }
        }
        string[] localMountNames = mntNames;
        GameObject[] localMountOBJ = mntObj;
        int newMount = -1;
        if (mntObj != null)
        {
            for (int x = 0; x < mntObj.Length; x++)
            {
                if (mntObj[x] == null)
                {
                    newMount = x;
                    break;
                }
            }
        }
        if (newMount == -1)
        {
            if (localMountNames == null)
            {
                localMountNames = new string[1];
                localMountOBJ = new GameObject[1];
            }
            else
            {
                newMount = localMountNames.Length;
                localMountNames = new string[newMount + 1];
                localMountOBJ = new GameObject[newMount + 1];
            }
            for (int x = 0; x < newMount; x++)
            {
                localMountNames[x] = mntNames[x];
                localMountOBJ[x] = mntObj[x];
            }
        }
        if (newMount > -1)
        {
            mntNames = localMountNames;
            mntObj = localMountOBJ;
            mountArmour(armourName, newMount, texturePos);
        }
    }

    /// <summary>
    /// Walks clrsurfaces and colours as one flat index i, grouped in threes for up to 20 groups (60
    /// entries), and stops after maxSurface entries. Within a group, position 0 and position 1
    /// choose which pieces an earcuff or bracer entry adds, and position 2 adds nothing. Each
    /// positive x, y or z component adds one piece, with its value truncated to an int as the
    /// texture position. For example, maxSurface 5 visits groups (0,1,2) and (3,4), and a colour.x
    /// of 2.7 gives texture position 2.
    /// </summary>
    public void setupArmour(int maxSurface, int[] clrsurfaces, Vector4[] colours)
    {
        int i = 0;
        for (int j = 0; j < 20; j++)
        {
            for (int myX = 0; myX < 3; myX++)
            {
                if (clrsurfaces[i] == (int)kmfModel.KE_SURFACECOLOURS.KE_EARCUFF)
                {
                    string myStr = "earCuff";
                    if (myX == 0)
                    {
                        if (colours[i].x > 0.0f)
                        {
                            addArmour(myStr + "R1",(int) colours[i].x);
                        }
                        if (colours[i].y > 0.0f)
                        {
                            addArmour(myStr + "R2",(int) colours[i].y);
                        }
                        if (colours[i].z > 0.0f)
                        {
                            addArmour(myStr + "R3",(int) colours[i].z);
                        }
                    }
                    else if (myX == 1)
                    {
                        if (colours[i].x > 0.0f)
                        {
                            addArmour(myStr + "L1",(int) colours[i].x);
                        }
                        if (colours[i].y > 0.0f)
                        {
                            addArmour(myStr + "L2",(int) colours[i].y);
                        }
                        if (colours[i].z > 0.0f)
                        {
                            addArmour(myStr + "L3",(int) colours[i].z);
                        }
                    }
                }
                else if (clrsurfaces[i] == (int)kmfModel.KE_SURFACECOLOURS.KE_LEGBRACER)
                {
                    if (myX == 0)
                    {
                        if (colours[i].x > 0.0f)
                        {
                            addArmour("legBracerR",(int) colours[i].x);
                        }
                        if (colours[i].y > 0.0f)
                        {
                            addArmour("legBracerL",(int) colours[i].y);
                        }
                    }
                    else if (myX == 1)
                    {
                        if (colours[i].x > 0.0f)
                        {
                            addArmour("armBracerR",(int) colours[i].x);
                        }
                        if (colours[i].y > 0.0f)
                        {
                            addArmour("armBracerL",(int) colours[i].y);
                        }
                    }
                }

                i++;
                // Both breaks are needed: this one leaves the inner group and the check after the
                // loop ends the outer loop.
                if (i > maxSurface - 1)
                {
                    break;
                }

            }
            if (i > maxSurface - 1)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Refuses an empty name, an out-of-range slot or an occupied slot. It builds a resource folder
    /// from "armour", a bracer subfolder for texture positions 11 to 13, and an "/ogre" or "/krei"
    /// suffix taken case-insensitively from this GameObject's name. It then instantiates the prefab
    /// and stores it in mntObj[mntNum].
    /// </summary>
    void mountArmour(string armourName, int mntNum, int texturePos)
    {
        string path;
        GameObject preFAB;

        // ks is found lazily by the "_PlayerSelect" object name so this can run before the field
        // is set.
        if (ks == null)//prevents a halting null pointer exception in certain very special cases
        {
            ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
        }

        if (armourName == null || armourName.Length == 0)
        {
            return;
        }
        if (mntObj == null || mntNum > mntObj.Length - 1 || mntObj[mntNum] != null)
        {
            return;
        }


        path = "armour";
        if (armourName.IndexOf("Bracer") > -1)
        {
            switch(texturePos)
            {
                case 11://fire
                    path += "/bracers_elemental/fire";
                    break;
                case 12://ice
                    path += "/bracers_elemental/ice";
                    break;
                case 13:
                    path += "/bracers_elemental/poison";
                    break;
                default:
                    break;
            }
        }
        // name here is this component's GameObject name, not armourName.
        if (name.ToLower().IndexOf("ogre") > -1)
            path += "/ogre";
        else if (name.ToLower().IndexOf("krei") > -1)
            path += "/krei";
        preFAB = (GameObject)ks.LoadResource(path, armourName, typeof(GameObject));

        if (preFAB)
        {
            GameObject gb = (GameObject)Instantiate(preFAB);
            if (gb)
            {
                MeshRenderer mr = (MeshRenderer)gb.GetComponentInChildren(typeof(MeshRenderer));
                // GetComponentInChildren also searches the root, so when the renderer is on gb
                // itself, its prefab scale is saved here and restored after gb is reset to unit
                // scale.
                Vector3 scal = mr.gameObject.transform.localScale;

                armour a;
                a = (armour)gb.GetComponent(typeof(armour));
                // The slot's name becomes the armour component's mountName, which mount resolves
                // as a node name, not the armour's own name.
                mntNames[mntNum] = a.mountName;
                // Stored one lower than passed, so a colour value of 3 gives texturePos 2.
                a.texturePos = texturePos - 1;
                mntObj[mntNum] = gb;
                gb.transform.parent = gameObject.transform;
                gb.transform.localScale = Vector3.one;
                gb.transform.localPosition = Vector3.zero;
                mr.gameObject.transform.localScale = scal;
                // Stripping "(Clone)" makes the name equal armourName, which addArmour's duplicate
                // check and UnMount match on.
                gb.name = gb.name.Replace("(Clone)", "");
                if (inited)
                {
                    mount(mntObj[mntNum].transform, mntNames[mntNum]);
                }
            }
        }
    }

    /// <summary>
    /// Non-main meshes animate on a step only once Time.time passes lastAnimationTime, and then
    /// schedule their next step by distance. A non-net object 30 units away animates now and again
    /// after 0.05 s (0.15 s if not visible); one beyond 140 units skips this step and waits 6 s.
    /// When delta stays 0, lastAnimationTime is not moved, so the mesh animates every step. Net
    /// players have no bands under 50 units.
    /// </summary>
    void FixedUpdate()
    {
        if (animateMesh)
        {
            if (theMesh != null)
            {
                if (meshIndex > -1 && kafIndex > -1)
                {
                    bool doAnimation = true;
                    if (!isMainPlayer)
                    {
                        if (lastAnimationTime < Time.time)
                        {
                            // If no camera object is returned, doAnimation stays true and no delay
                            // is scheduled.
                            GameObject o=ks.getPlayerCamera();
                            if (o)
                            {
                                Vector3 playerCamPos = o.transform.position;
                                Vector3 myPos = gameObject.transform.position;
                                float dist = Vector3.Distance(playerCamPos, myPos);
                                float delta = 0.0f;
                                if (isNetPlayer)
                                {
                                    if (dist > 140.0f)
                                    {
                                        doAnimation = false;
                                        delta = 6.0f;
                                    }
                                    else if (dist > 100.0f)
                                    {
                                        delta = 4.0f;
                                    }
                                    else if (dist > 50.0f)
                                    {
                                        delta = 1.5f;
                                    }
								} else {
                                    if (dist > 140.0f)
                                    {
                                        doAnimation = false;
                                        delta = 6.0f;
                                    }
                                    else if (dist > 100.0f)
                                    {
                                        delta = 4.0f;
                                    }
                                    else if (dist > 50.0f)
                                    {
                                        delta = 1.5f;
                                    }
                                    else if (dist > 25.0f)
                                    {
                                        delta = 0.05f;
                                    }
                                    else if(dist > 15.0f)
                                    {
                                        delta = 0.02f;
                                    }
                                }
                                if (!isMeshVisible)
                                {
                                    delta += 0.1f;
                                }

                                if (delta > 0.0f)
                                {
                                    lastAnimationTime = Time.time + delta;
                                    kw.setLastAnimationTime(meshIndex, lastAnimationTime);
                                }
                            }
                        }
                        else
                        {
                            doAnimation = false;
                        }
                    }
                    if (doAnimation)
                    {
                        // Applying a change: kw.setAnimation is skipped for kombat clips, the
                        // trigger flags are rebuilt at the new clip's trigger count, and
                        // fireTriggers schedules them all before lastAniIndex catches up.
                        if (lastAniIndex != aniIndex)
                        {
                            if (!kombatANIUsed)
                            {
                                kw.setAnimation(meshIndex, kafIndex, aniIndex, blendStr, blendIt, blendFrame);
                            }
                            blendFrame = -1;
                            StartCoroutine(ksnd.aniSnd(aniIndex));
                            triggerFired = new bool[getTriggerCount()];
                            for (int i = 0; i < getTriggerCount(); i++)
                            {
                                triggerFired[i] = false;
                            }
                            fireTriggers();
                            lastAniIndex = aniIndex;
                        }

                        // Checked on every animated step, so control stays off for as long as the
                        // requested clip is the death clip.
                        if (IsDead())
                        {
                            kc.setNoControl(true);
                        }

                        // initVerts must run before AniMesh because it creates the pinned buffers
                        // whose addresses are passed here.
                        initVerts();
                        if (kw.AniMesh(meshType, meshIndex, vertHandle.AddrOfPinnedObject(), normHandle.AddrOfPinnedObject(), ref currentFrame, ref endFrame))
                        {
                            // Mesh.vertices and Mesh.normals copy the arrays into the mesh, so kw
                            // writes into verts and norms and the mesh sees them only on these
                            // assignments.
                            theMesh.vertices = verts;
                            theMesh.normals = norms;
                        }
                        // Mounts are moved after the mesh so they use this step's node poses.
                        // updateWeaponMount may also set aniIndex, which then applies on the next
                        // step.
                        updateWeaponMount();
                        updateMounts();
                        updateTriggers();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Queried by kafIndex, the animation set, rather than by this object's mesh slot.
    /// </summary>
    public bool hasAnimation(KWASEngine.KE_ANIMATIONINDEX aniIndex)
    {
        return(kw.hasAnimation(kafIndex, aniIndex));
    }

    /// <summary>
    /// blendFrame stays set until FixedUpdate next applies a change, even if setAnimation refuses
    /// this request.
    /// </summary>
    public void setAnimation(KWASEngine.KE_ANIMATIONINDEX newAniIndex, bool doBlend, float bstr,int inBlendFrame)
    {
        blendFrame = inBlendFrame;
        setAnimation(newAniIndex, doBlend, bstr);
    }
    /// <summary>
    /// Ignored when the clip equals the one last applied. A matching kombat clip is sent to
    /// kw.setAni at once, with blend values not stored. Otherwise a walk-type clip is accepted only
    /// when the one-second lock has expired, while any other clip clears the lock and is always
    /// accepted. For example: stride at t=10 locks until 11, jog at 10.5 is refused, root at 10.6
    /// is accepted and unlocks, and run at 10.7 is accepted.
    /// </summary>
    public void setAnimation(KWASEngine.KE_ANIMATIONINDEX newAniIndex, bool doBlend, float bstr)
    {
        kombatANIUsed = false;
        if (lastAniIndex != newAniIndex)
        {
            if (kombatKAFFiles != null && kombatKAFFiles.Length >0 && kombatKAFType != null && kombatKAFType.Length  == kombatKAFFiles.Length)
            {
                if (kombatANIIndex == null)
                {
                    kombatANIIndex = new kombatANI_s[kombatKAFFiles.Length];
                    for (int i = 0; i < kombatANIIndex.Length; i++)
                    {
                        string s = kafPath + kombatKAFFiles[i] + ".kaf";
                        kombatANIIndex[i].ani = kombatKAFType[i];
                        kombatANIIndex[i].aniIndex = kw.loadAni(s);
                    }
                }
                for (int i = 0; i < kombatANIIndex.Length; i++)
                {
                    if (kombatANIIndex[i].ani == newAniIndex)
                    {
                        // A clip that failed to load still becomes aniIndex, but nothing is sent
                        // to kw.
                        if (kombatANIIndex[i].aniIndex > -1)
                        {
                            kw.setAni(meshIndex, kombatANIIndex[i].aniIndex, bstr, doBlend, blendFrame);
                        }
                        kombatANIUsed = true;
                        aniIndex = newAniIndex;
                        return;
                    }
                }
            }

            bool doTimeDelay=false;
            if (newAniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_stride ||
                newAniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_jog ||
                newAniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_run ||
                newAniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wstride_l ||
                newAniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wjog_l ||
                newAniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wrun_l ||
                newAniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wstride_r ||
                newAniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wjog_r ||
                newAniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wrun_r)
            {
                doTimeDelay = true;
            }
            else
            {
                lastAnimationChangedTime = 0.0f;
            }

            if (lastAnimationChangedTime < Time.time)
            {
                aniIndex = newAniIndex;
                blendIt = doBlend;
                blendStr = bstr;
                if (doTimeDelay)
                {
                    lastAnimationChangedTime = Time.time + 1.0f;//1 sec limit on walk/run animations
                }
            }
        }
    }

    /// <summary>
    /// The direction is cached so IsAnimationPlayingForward, updateWeaponMount and updateTriggers
    /// can read it without calling kw.
    /// </summary>
    public void playAnimationForward(bool playForward)
    {
        isPlayingForward = playForward;
        kw.playAnimationForward(meshIndex, playForward);
    }

    public bool IsAnimationPlayingForward()
    {
        return (isPlayingForward);
    }

    public float getAnimationDuration()
    {                                                                                 
        return(kw.getAnimationDuration(meshIndex));
    }

    public float getAnimationSpeed()
    {
        return (kw.getAnimationSpeed(meshIndex));
    }

    /// <summary>
    /// Exact float comparison; kw is called only when the speed actually changes.
    /// </summary>
    public void setAnimationSpeed(float speed)
    {
        if (getAnimationSpeed() != speed)
        {
            kw.setAnimationSpeed(meshIndex, speed);
        }
    }

    /// <summary>
    /// Pinned so their addresses stay fixed while kw writes into them. They are created in
    /// initVerts and released in OnDisable.
    /// </summary>
    Vector3[] verts;
    Vector3[] norms;
    GCHandle vertHandle;
    GCHandle normHandle;

    /// <summary>
    /// Runs its body only while verts is null, so once per enable. Mesh.vertices and Mesh.normals
    /// return copies, so the buffers match the mesh's vertex count. The current clip is set on the
    /// slot before the buffers are registered with kw.addToKAFQue.
    /// </summary>
    void initVerts()
    {
        if (verts == null)
        {
            if (meshIndex == -1)
            {
                meshIndex = kw.getMeshIndex(meshType);
            }

            kw.setAnimation(meshIndex, kafIndex, aniIndex, blendStr, blendIt, blendFrame);

            verts = theMesh.vertices;
            norms = theMesh.normals;
            vertHandle = GCHandle.Alloc(verts, GCHandleType.Pinned);
            normHandle = GCHandle.Alloc(norms, GCHandleType.Pinned);

            kw.addToKAFQue(theMesh, meshIndex, meshType, vertHandle.AddrOfPinnedObject(), normHandle.AddrOfPinnedObject());
        }
    }

    /// <summary>
    /// Steps the mesh without the visibility, distance or animateMesh checks that FixedUpdate
    /// applies, calling kw.ForceAniMesh ten times with the loop counter as its last argument. It
    /// then copies the result into the mesh and moves the mounts.
    /// </summary>
    public void setUpSelectRootAni()
    {
        if (kw == null)
        {
            Start();
        }
        initVerts();

        for (int i = 0; i < 10; i++)
        {
            kw.ForceAniMesh(meshType, meshIndex, vertHandle.AddrOfPinnedObject(), normHandle.AddrOfPinnedObject(), ref currentFrame, ref endFrame, i);
        }
        theMesh.vertices = verts;
        theMesh.normals = norms;
        updateMounts();
        updateWeaponMount();
    }

    public int getCurrentFrame()
    {
        return (currentFrame);
    }

    public int getEndFrame()
    {
        return (endFrame);
    }

    /// <summary>
    /// Returns the henchman while one is controlled, otherwise ks.getCurrentIxlenia(0).
    /// </summary>
    public GameObject getMainPlayer()
    {
        if (ks == null)
        {
            ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
        }

        if (ks.henchieIsControlled)
        {
            return (ks.getHenchman());
        }
        else
        {
            return (ks.getCurrentIxlenia(0));
        }
    }

    /// <summary>
    /// The head-cam mount, when one is recorded, is active exactly while this object is the main
    /// player.
    /// </summary>
    public void setMainPlayer(bool inBool)
    {
        isMainPlayer = inBool;
        if (headCamMountIDX > -1)
        {
            if (isMainPlayer)
            {
                Mounts[headCamMountIDX].go.SetActiveRecursively(true);
            }
            else
            {
                Mounts[headCamMountIDX].go.SetActiveRecursively(false);
            }
        }
    }

    /// <summary>
    /// Restarts the animation sound coroutine for the current clip so it can reflect the new state.
    /// </summary>
    public void setUnderWater(bool inBool)
    {
        underWater = inBool;
        StartCoroutine(ksnd.aniSnd(aniIndex));
    }

    public bool IsUnderWater()
    {
        return (underWater);
    }

    /// <summary>
    /// Node names are looked up by meshType, shared by every instance of the model, while the pose
    /// accessors below use this object's meshIndex.
    /// </summary>
    public int getNodeIdx(string nodeName)
    {
        if (kw == null)
        {
            getKW();
        }
        return (kw.getNodeIdx(meshType, nodeName));
    }

    public void setDorberaNodeInfo(int nodeIdx, Quaternion[] rot)
    {
        if (kw == null)
        {
            getKW();
        }

        kw.setDorberaNodeInfo(meshIndex, nodeIdx, rot);
    }
    public void setDorberaNodeInfoScale(int nodeIdx, Vector3[] scale)
    {
        if (kw == null)
        {
            getKW();
        }

        kw.setDorberaNodeInfoScale(meshIndex, nodeIdx, scale);
    }
    /// <summary>
    /// Callers pass the arrays that receive the node pose; updateMounts and updateWeaponMount pass
    /// one-element arrays and read index 0.
    /// </summary>
    public void getDorberaNodeInfo(int nodeIdx, Vector3[] pos, Quaternion[] rot)
    {
        if (kw == null)
        {
            getKW();
        }
        kw.getDorberaNodeInfo(meshIndex, nodeIdx, pos, rot);
    }

    public void setDorberaNodeBasePos(Vector3[] pos)
    {
        if (kw == null)
        {
            getKW();
        }
        kw.setDorberaNodeBasePos(meshIndex,  pos);
    }

    public Vector3 getDorberaNodeBasePos()
    {
        if (kw == null)
        {
            getKW();
        }
        return (kw.getDorberaNodeBasePos(meshIndex));
    }

    /// <summary>
    /// Takes a node index directly; a negative index, like a null transform, returns -1. On success
    /// it returns the new slot in Mounts.
    /// </summary>
    public int mount(Transform mnt, int nodeIDX)
    {
        if (mnt == null) return (-1);

        mountInfo_s m;
        m = new mountInfo_s();
        m.nodeIDX = nodeIDX;
        if (m.nodeIDX >= 0)
        {
            m.obj = mnt;
            m.go = mnt.gameObject;
            return (addMount(m));
        }
        return (-1);
    }

    /// <summary>
    /// Resolves nodeName through getNodeIdx; an unknown name gives a negative index and the object
    /// is not mounted.
    /// </summary>
    public int mount(Transform mnt, string nodeName)
    {
        if (mnt == null) return (-1);

        mountInfo_s m;
        m = new mountInfo_s();
        m.nodeIDX = getNodeIdx(nodeName);
        if (m.nodeIDX >= 0)
        {
            m.obj = mnt;
            m.go = mnt.gameObject;
            return (addMount(m));
        }
        return (-1);
    }

    /// <summary>
    /// Copies Mounts into an array one longer, so every call returns the new last index. A
    /// zero-length array left by delMount takes the copy branch and returns 0.
    /// </summary>
    int addMount(mountInfo_s newMount)
    {
        int mntIdx=-1;

        if (Mounts == null)
        {
            Mounts = new mountInfo_s[1];
            mntIdx = 0;
        }
        else
        {
            mntIdx = Mounts.Length;
            mountInfo_s[] m = new mountInfo_s[Mounts.Length + 1];
            for (int i = 0; i < Mounts.Length; i++)
            {
                m[i] = Mounts[i];
            }
            Mounts = m;
        }
        if (mntIdx > -1)
        {
            Mounts[mntIdx] = newMount;
        }
        return (mntIdx);
    }

    /// <summary>
    /// Removes the first entry whose transform matches; when none matches, delMount(-1) returns
    /// without change. mntObj and mntNames are not touched.
    /// </summary>
    public void unmount(Transform mnt)
    {
        if (Mounts == null) return;

        int mntIDX = -1;
        for (int i = 0; i < Mounts.Length; i++)
        {
            if (Mounts[i].obj == mnt)
            {
                mntIDX = i;
                break;
            }
        }

        delMount(mntIDX);
    }

    /// <summary>
    /// Clears the first mntObj slot with this name and its mntNames entry, which leaves the slot
    /// free for addArmour. It then removes the Mounts entry of a child found by this name, and
    /// delMount destroys that object.
    /// </summary>
    public void UnMount(string inMntName)
    {
        if (inMntName == null || inMntName.Length < 1)
        {
            return;
        }
        Transform mnt = gameObject.transform.Find(inMntName);
        if (mntObj != null)
        {
            for (int x = 0; x < mntObj.Length; x++)
            {
                if (mntObj[x] != null && mntObj[x].name.Equals(inMntName))
                {
                    mntObj[x] = null;
                    mntNames[x] = "";
                    break;
                }
            }
        }

        if (mnt)
        {
            unmount(mnt);
        }
    }

    /// <summary>
    /// Matches on the mounted GameObject's current name; SpellBall relies on this after renaming
    /// its ball.
    /// </summary>
    void delMount(string mntName)
    {
        if (Mounts == null) return;

        int mntIDX = -1;
        for (int i = 0; i < Mounts.Length; i++)
        {
            if (Mounts[i].go.name.Equals(mntName))
            {
                mntIDX = i;
                break;
            }
        }

        delMount(mntIDX);
    }

    /// <summary>
    /// Rebuilds Mounts one shorter without mntIdx and destroys the removed entry's GameObject. For
    /// example, removing index 1 from three entries leaves the old entries 0 and 2 at indices 0 and
    /// 1. Removing the last entry leaves an empty array rather than null.
    /// </summary>
    void delMount(int mntIdx)
    {
        if (mntIdx < 0) return;

        mountInfo_s mnt;
        mnt.go = null;
        mnt.obj = null;
        mnt.nodeIDX = 0;
        mountInfo_s[] m = new mountInfo_s[Mounts.Length - 1];
        int j = 0;
        for (int i = 0; i < Mounts.Length; i++)
        {
            if (i == mntIdx)
            {
                mnt = Mounts[i];
            }
            else
            {
                m[j] = Mounts[i];
                j++;
            }

        }
        Mounts = m;
        if (mnt.go != null)
        {
            Destroy(mnt.go);
        }
    }

    /// <summary>
    /// Only entries whose GameObject is active are moved; the one-element arrays are reused for
    /// every entry.
    /// </summary>
    void updateMounts()
    {
        if (Mounts == null) return;

        Quaternion[] rot = new Quaternion[1];
        Vector3[] pos = new Vector3[1];

        for (int i = 0; i < Mounts.Length; i++)
        {
            if (Mounts[i].go != null && Mounts[i].go.active)
            {
                getDorberaNodeInfo(Mounts[i].nodeIDX, pos, rot);
                Mounts[i].obj.localPosition = pos[0];
                Mounts[i].obj.localRotation = rot[0];
            }
        }
    }

    /// <summary>
    /// Detects the end of a sheath clip: forward play counts any frame above endFrame-2 (frame 29
    /// and beyond for endFrame 30), and reverse play counts frames below 2. It then leaves the
    /// sheath, switches to the root clip for the hand, and resets play to forward. Because aniIndex
    /// is set directly, the setAnimation lock is bypassed and FixedUpdate applies the root clip
    /// next step.
    /// </summary>
    void updateWeaponMount()
    {
        if (aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wsheth_r || aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wsheth_l)
        {
            bool m = false;
            if (IsAnimationPlayingForward() && getCurrentFrame() > getEndFrame() - 2)
            {
                m = true;
            }
            else if (!IsAnimationPlayingForward() && getCurrentFrame() < 2)
            {
                m = true;
            }
            if (m)
            {
                kc.clearOverRideAni();
                kc.setInSheth(false);

                if (isRightHanded)
                {
                    aniIndex = KWASEngine.KE_ANIMATIONINDEX.KE_wroot_r;
                }
                else
                {
                    aniIndex = KWASEngine.KE_ANIMATIONINDEX.KE_wroot_l;
                    if (IsAnimationPlayingForward())
                    {
                        mountWeapon();
                    }
                }
                playAnimationForward(true);
            }
        }

        // Weapons follow their nodes only while weaponMounted is true; when it is false they keep
        // their last pose, hidden by mountWeapon.
        if (weapon != null)
        {
            if (weaponMounted)
            {
                Quaternion[] rot = new Quaternion[1];
                Vector3[] pos = new Vector3[1];

                getDorberaNodeInfo(weaponMountIDX, pos, rot);
                weapon.localPosition = pos[0];
                weapon.localRotation = rot[0];
            }
        }

        if (weapon2 != null)
        {
            if (weaponMounted)
            {
                Quaternion[] rot = new Quaternion[1];
                Vector3[] pos = new Vector3[1];

                getDorberaNodeInfo(weaponMount2IDX, pos, rot);
                weapon2.localPosition = pos[0];
                weapon2.localRotation = rot[0];
            }
        }



    }

    public void playWSummonFX()
    {
        if (summonMountIDX > -1)
        {
            // Passes the current play direction.
            WeaponSummon w = (WeaponSummon)Mounts[summonMountIDX].go.GetComponent(typeof(WeaponSummon));
            w.setupFX(isPlayingForward);
            w.summonFX();
        }
    }

    public void playSSummonFX(bool b)
    {
        if (sheildMountIDX > -1)
        {
            SheildSummon w = (SheildSummon)Mounts[sheildMountIDX].go.GetComponent(typeof(SheildSummon));
            w.setupFX(b);
            w.summonFX();
        }
    }

    /// <summary>
    /// Without a shield mount the coroutine ends at once without waiting.
    /// </summary>
    IEnumerator SummonSheild(bool inBool, float delay)
    {
        if (sheildMountIDX > -1)
        {
            yield return new WaitForSeconds(delay);
            playSSummonFX(inBool);
        }
    }

    /// <summary>
    /// After the delay, sets the forward speed and slams upward with strength 0.1.
    /// </summary>
    IEnumerator attackLeap(float forwardSpeed, float delay)
    {
        yield return new WaitForSeconds(delay);
        kc.setMoveSpeed(forwardSpeed);
        kc.Slam(new Vector3(0, 1, 0), 0.1f);
    }

    IEnumerator attackHit(float forwardSpeed, float delay)
    {
        yield return new WaitForSeconds(delay);
        kc.setMoveSpeed(forwardSpeed);
    }

    /// <summary>
    /// True creates a ball, mounts it on the handMount node and renames it mntName; a later false
    /// call finds it by that name and delMount destroys it.
    /// </summary>
    IEnumerator SpellBall(bool inBool, float delay, string handMount, string mntName)
    {
        yield return new WaitForSeconds(delay);
        if (inBool)
        {
            GameObject spellBall = (GameObject)Instantiate(ks.LoadResource("magic", "magicBall", typeof(GameObject)));
            spellBall.transform.parent = gameObject.transform;
            mount(spellBall.transform, handMount);
            spellBall.name = mntName;
        }
        else
        {
            delMount(mntName);
        }
    }

    /// <summary>
    /// Placed at a world position rather than mounted, and destroyed lifeTime seconds after it
    /// appears.
    /// </summary>
    IEnumerator SpellFX(string spellFXName, float startTime, float lifeTime, Vector3 pos)
    {
        yield return new WaitForSeconds(startTime);
        GameObject gb = (GameObject)Instantiate(ks.LoadResource("magic", spellFXName, typeof(GameObject)));
        gb.transform.position = pos;
        yield return new WaitForSeconds(lifeTime);
        Destroy(gb);
    }

    /// <summary>
    /// Each call flips weaponMounted and finds the child "weapon" if it is not yet cached. Showing
    /// moves the weapon to its node first, so it appears at the current pose; hiding disables every
    /// MeshRenderer under it. The sheath mount is shown exactly when the weapon root's renderer is
    /// off. mountWeapon2 runs on every call, even when weaponMountIDX is -1.
    /// </summary>
    public void mountWeapon()
    {
        if (weaponMountIDX > -1)
        {
            if (weapon == null)
            {
                weapon = gameObject.transform.Find("weapon");
            }
            if (weapon != null)
            {
                weaponMounted = !weaponMounted;
                if (weaponMounted)
                {
                    updateWeaponMount();
                    Component[] comps = weapon.gameObject.GetComponentsInChildren(typeof(MeshRenderer));
                    if (comps != null)
                    {
                        for (int i = 0; i < comps.Length; i++)
                        {
                            MeshRenderer m = (MeshRenderer)comps[i];
                            m.renderer.enabled = true;
                        }
                    }
                }
                else
                {
                    Component[] comps = weapon.gameObject.GetComponentsInChildren(typeof(MeshRenderer));
                    if (comps != null)
                    {
                        for (int i = 0; i < comps.Length; i++)
                        {
                            MeshRenderer m = (MeshRenderer)comps[i];
                            m.renderer.enabled = false;
                        }
                    }
                }
				if (shethMountIDX > -1) {
					Mounts [shethMountIDX].go.SetActiveRecursively (!weapon.renderer.enabled);
				}
            }
        }
        mountWeapon2();
    }

    /// <summary>
    /// Copies the current weaponMounted state to weapon2 without toggling it, so it must run after
    /// mountWeapon has flipped the flag.
    /// </summary>
    public void mountWeapon2()
    {
        if (weaponMount2IDX > -1)
        {
            if (weapon2 != null || gameObject.transform.Find("weapon2"))
            {
                if (weapon2 == null)
                {
                    weapon2 = gameObject.transform.Find("weapon2");
                }
                if (weapon2 != null)
                {
                    if (weaponMounted)
                    {
                        updateWeaponMount();
                        Component[] comps = weapon2.gameObject.GetComponentsInChildren(typeof(MeshRenderer));
                        if (comps != null)
                        {
                            for (int i = 0; i < comps.Length; i++)
                            {
                                MeshRenderer m = (MeshRenderer)comps[i];
                                m.renderer.enabled = true;
                            }
                        }
                    }
                    else
                    {
                        Component[] comps = weapon2.gameObject.GetComponentsInChildren(typeof(MeshRenderer));
                        if (comps != null)
                        {
                            for (int i = 0; i < comps.Length; i++)
                            {
                                MeshRenderer m = (MeshRenderer)comps[i];
                                m.renderer.enabled = false;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the flag alone; renderers and the sheath mount keep their state until mountWeapon next
    /// runs.
    /// </summary>
    public void http_setWeaponMounted(bool inBool)
    {
        weaponMounted = inBool;
    }

    public bool IsWeaponMounted()//can be the pig sword
    {
        return (weaponMounted);
    }

    public void setFrame(int frame)
    {
        kw.setFrame(meshIndex, frame);
    }

    public float getTriggerTime(int triggerNum)
    {
        return (kw.getTriggerTime(meshIndex, triggerNum));
    }

    public int getTriggerCount()
    {
        return (kw.getTriggerCount(meshIndex));
    }
    public float getTriggerKeyFrame(int triggerNum)
    {
        return (kw.getTriggerKeyFrame(meshIndex, triggerNum));
    }

    /// <summary>
    /// A snapshot taken when a trigger is scheduled: the clip it belongs to, its delay from kw, and
    /// its 1-based number.
    /// </summary>
    struct triggerInfo_s
    {
        public KWASEngine.KE_ANIMATIONINDEX aniFor;
        public float triggerTimeDelay;
        public int triggerNum;
    };

    /// <summary>
    /// One flag per trigger of the current clip; rebuilt by FixedUpdate on every clip change.
    /// </summary>
    bool[] triggerFired;

    /// <summary>
    /// Returns without scheduling while the flags are missing or sized for a different trigger
    /// count. Each unfired trigger i is scheduled with number i+1 and a delay of getTriggerTime(i),
    /// and then marked fired. Only numbers 1 to 4 get a coroutine, but triggers past the fourth are
    /// marked fired as well. For example, with two triggers it starts aniTrigger1 and aniTrigger2.
    /// </summary>
    private void fireTriggers()
    {
        if (triggerFired == null || getTriggerCount() != triggerFired.Length)
        {
            return;
        }
        for (int i = 0; i < getTriggerCount(); i++)
        {
            if (!triggerFired[i])
            {
                int tn = i + 1;
                triggerInfo_s t;
                t = new triggerInfo_s();
                t.triggerNum = tn;
                t.aniFor = aniIndex;
                t.triggerTimeDelay = getTriggerTime(i);
                if (tn==1)
                {
                    StartCoroutine(aniTrigger1(t));
                }
                else if (tn == 2)
                {
                    StartCoroutine(aniTrigger2(t));
                }
                else if (tn == 3)
                {
                    StartCoroutine(aniTrigger3(t));
                }
                else if (tn == 4)
                {
                    StartCoroutine(aniTrigger4(t));
                }
                triggerFired[i] = true;
            }
        }
    }

    /// <summary>
    /// Frame seen on the previous animated step, used to detect a loop wrap.
    /// </summary>
    int lastTriggerKeyFrame=0;
    /// <summary>
    /// A wrap is a frame lower than last step's when playing forward, or higher when playing in
    /// reverse; the two conditions are the same test. On a wrap, fireTriggers runs before the flags
    /// are cleared, so it schedules only triggers whose flags were already false, and the flags
    /// cleared here are picked up at the next wrap.
    /// </summary>
    private void updateTriggers()
    {
        if ((isPlayingForward && lastTriggerKeyFrame > currentFrame) ||
            (!isPlayingForward && lastTriggerKeyFrame < currentFrame))
        {
            fireTriggers();
        }

        if ((isPlayingForward && (currentFrame - lastTriggerKeyFrame) < 0.0f) ||
            (!isPlayingForward && (lastTriggerKeyFrame - currentFrame) < 0.0f))
        {
            for (int i = 0; i < getTriggerCount(); i++)
            {
                triggerFired[i] = false;
            }
        }

        lastTriggerKeyFrame = currentFrame;
    }

    /// <summary>
    /// Returns the requested clip, which may not have been applied yet.
    /// </summary>
    public KWASEngine.KE_ANIMATIONINDEX getCurAni()
    {
        return (aniIndex);
    }

    /// <summary>
    /// With a weapon mounted, maps each generic clip to the weapon variant for the hand; without
    /// one, the requested clip is returned unchanged. The attack cases expect the _r clip as input.
    /// They also start a swing sound for melee fighters as a side effect, so each call with a
    /// mounted weapon plays one.
    /// </summary>
    public KWASEngine.KE_ANIMATIONINDEX getAnimIdx(KWASEngine.KE_ANIMATIONINDEX requested)//dorbera animations
    {
        KWASEngine.KE_ANIMATIONINDEX a = requested;

        switch (requested)
        {
            case (KWASEngine.KE_ANIMATIONINDEX.KE_root):
                if (IsWeaponMounted())
                {
                    if (isRightHanded)
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wroot_r;
                    }
                    else
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wroot_l;
                    }
                }
                break;
            case (KWASEngine.KE_ANIMATIONINDEX.KE_root2):
                if (IsWeaponMounted())
                {
                    if (isRightHanded)
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wroot2_r;
                    }
                    else
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wroot2_l;
                    }
                }
                break;
            case KWASEngine.KE_ANIMATIONINDEX.KE_root3:
                if (IsWeaponMounted())
                {
                    if (isRightHanded)
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wroot3_r;
                    }
                    else
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wroot3_l;
                    }
                }
                break;
            case KWASEngine.KE_ANIMATIONINDEX.KE_root4:
                if (IsWeaponMounted())
                {
                    if (isRightHanded)
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wroot4_r;
                    }
                    else
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wroot4_l;
                    }
                }
                break;
            case KWASEngine.KE_ANIMATIONINDEX.KE_root5:
                if (IsWeaponMounted())
                {
                    if (isRightHanded)
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wroot5_r;
                    }
                    else
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wroot5_l;
                    }
                }
                break;

            case (KWASEngine.KE_ANIMATIONINDEX.KE_standjump):
                if (IsWeaponMounted())
                {
                    if (isRightHanded)
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wstandjump_r;
                    }
                    else
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wstandjump_l;
                    }
                }
                break;

            case (KWASEngine.KE_ANIMATIONINDEX.KE_longjump):
                if (IsWeaponMounted())
                {
                    if (isRightHanded)
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wjump_r;
                    }
                    else
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wjump_l;
                    }
                }
                break;

            case (KWASEngine.KE_ANIMATIONINDEX.KE_walk):
                if (IsWeaponMounted())
                {
                    if (isRightHanded)
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wwalk_r;
                    }
                    else
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wwalk_l;
                    }
                }
                break;

            case (KWASEngine.KE_ANIMATIONINDEX.KE_stride):
                if (IsWeaponMounted())
                {
                    if (isRightHanded)
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wstride_r;
                    }
                    else
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wstride_l;
                    }
                }
                break;

            case (KWASEngine.KE_ANIMATIONINDEX.KE_jog):
                if (IsWeaponMounted())
                {
                    if (isRightHanded)
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wjog_r;
                    }
                    else
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wjog_l;
                    }
                }
                break;

            case (KWASEngine.KE_ANIMATIONINDEX.KE_run):
                if (IsWeaponMounted())
                {
                    if (isRightHanded)
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wrun_r;
                    }
                    else
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wrun_l;
                    }
                }
                break;
            case (KWASEngine.KE_ANIMATIONINDEX.KE_wattack1a_r):

                if (IsWeaponMounted())
                {
                    if (isRightHanded)
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wattack1a_r;
                    }
                    else
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wattack1a_l;
                    }
                    if (!ka.isRangeFighter)
                    {
                        StartCoroutine(ksnd.swingSnd(1));
                    }
                }
                break;
            case (KWASEngine.KE_ANIMATIONINDEX.KE_wattack2a_r):

                if (IsWeaponMounted())
                {
                    if (isRightHanded)
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wattack2a_r;
                    }
                    else
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wattack2a_l;
                    }
                    if (!ka.isRangeFighter)
                    {
                        StartCoroutine(ksnd.swingSnd(2));
                    }
                }
                break;
            case (KWASEngine.KE_ANIMATIONINDEX.KE_wattack3a_r):

                if (IsWeaponMounted())
                {
                    if (isRightHanded)
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wattack3a_r;
                    }
                    else
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wattack3a_l;
                    }
                    if (!ka.isRangeFighter)
                    {
                        StartCoroutine(ksnd.swingSnd(3));
                    }
                }
                break;
            case (KWASEngine.KE_ANIMATIONINDEX.KE_wattack4a_r):

                if (IsWeaponMounted())
                {
                    if (isRightHanded)
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wattack4a_r;
                    }
                    else
                    {
                        a = KWASEngine.KE_ANIMATIONINDEX.KE_wattack4a_l;
                    }
                    if (!ka.isRangeFighter)
                    {
                        StartCoroutine(ksnd.swingSnd(4));
                    }
                }
                break;
            default:
                break;
        }

        return (a);
    }

    /// <summary>
    /// Waits the trigger's delay, then fires only if the same clip is still requested; a clip
    /// change in between cancels it. aniTrigger2 to aniTrigger4 are identical.
    /// </summary>
    IEnumerator aniTrigger1(triggerInfo_s trigInfo)
    {
        yield return new WaitForSeconds(trigInfo.triggerTimeDelay);
        if (trigInfo.aniFor == aniIndex)
        {
            doTrigger(trigInfo.triggerNum);
        }
    }

    IEnumerator aniTrigger2(triggerInfo_s trigInfo)
    {
        yield return new WaitForSeconds(trigInfo.triggerTimeDelay);
        if (trigInfo.aniFor == aniIndex)
        {
            doTrigger(trigInfo.triggerNum);
        }
    }

    IEnumerator aniTrigger3(triggerInfo_s trigInfo)
    {
        yield return new WaitForSeconds(trigInfo.triggerTimeDelay);
        if (trigInfo.aniFor == aniIndex)
        {
            doTrigger(trigInfo.triggerNum);
        }
    }

    IEnumerator aniTrigger4(triggerInfo_s trigInfo)
    {
        yield return new WaitForSeconds(trigInfo.triggerTimeDelay);
        if (trigInfo.aniFor == aniIndex)
        {
            doTrigger(trigInfo.triggerNum);
        }
    }

    /// <summary>
    /// Chooses the effect for a trigger from the clip requested when the delay ends. The checks run
    /// in order and only the first matching branch acts.
    /// </summary>
    private void doTrigger(int triggerNum)
    {
        //subtle: these must be different here for each run/stride/walk so the trigger above will fire
        if (aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_stride ||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_jog ||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_run ||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wstride_l ||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wjog_l ||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wrun_l ||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wstride_r ||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wjog_r ||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wrun_r)
        {
            if (triggerNum == 1)
            {
                createFX(KE_ANIMATIONFX.footPuffLeft);
            }
            else if (triggerNum == 2)
            {
                createFX(KE_ANIMATIONFX.footPuffRight);
            }
        }
        else if (aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_standjump||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wstandjump_r||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wstandjump_l||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_longjump||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wjump_r||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wjump_l)
        {
            StartCoroutine(ksnd.jumpSnd());
        }
        else if (aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wsheth_r)
        {
            if (shethFX != null)
            {
                AudioSource.PlayClipAtPoint(shethFX, transform.position);
            }
            if (!IsWeaponMounted() && shethFX2 != null)//sheathing only
            {
                AudioSource.PlayClipAtPoint(shethFX2, transform.position);
            }
            // Flips weaponMounted, so one sheath trigger draws or stows the weapon depending on
            // its current state.
            mountWeapon();
        }
        else if (aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wattack1a_r ||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wattack1a_l)//swing snd
        {
            StartCoroutine(ka.DidSwing(1));
        }
        else if (aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wattack2a_r ||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wattack2a_l)//swing snd
        {
            StartCoroutine(ka.DidSwing(2));
        }
        else if (aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wattack3a_r ||
           aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wattack3a_l)//swing snd
        {
            StartCoroutine(ka.DidSwing(3));
        }
        else if (aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wattack4a_r ||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wattack4a_l)
        {
            if (triggerNum == 1)
            {
                StartCoroutine(ka.DidSwing(4));
            }
            else 
            {
                if (!ka.isRangeFighter)
                {
                    // Places the sparks two units in front of the object.
                    Vector3 pos = Vector3.forward;
                    pos += Vector3.forward;
                    createSparkettes("sparkettes", pos);
                    StartCoroutine(ksnd.swingSnd(5));
                }
            }
        }
        else if (aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wroot4_r ||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wroot4_l)
        {
            Vector3 pos = Vector3.right;
            if(triggerNum > 1)
            {
                pos = -Vector3.right;
            }
            // Zeroing before the call bypasses the two-second sparkette limit; zeroing after
            // leaves no limit for later calls.
            lastSparketteTime = 0.0f;
            createSparkettes("sparkettesOnly", pos);
            lastSparketteTime = 0.0f;

        }
        else if (aniIndex >= KWASEngine.KE_ANIMATIONINDEX.KE_walk && aniIndex <= KWASEngine.KE_ANIMATIONINDEX.KE_run)
        {
            if (kc)
            {
                if (kc.underWaterBubbles != null)
                {
                    if (kc.IsUnderWater())
                    {
                        GameObject bubbles = (GameObject)Instantiate(kc.underWaterBubbles, transform.position, transform.rotation);
                        bubbles.transform.parent = transform;
                        Vector3 p = kc.getHeadPos();
                        // Shifts the bubbles from the head position 0.2 forward and 0.1 down in
                        // local space.
                        p.z += 0.2f;
                        p.y -= 0.1f;
                        bubbles.transform.localPosition = p;
                    }
                }
            }
        }
    }
    

    public enum KE_ANIMATIONFX
    {
        footPuffLeft,
        footPuffRight
    }

    private void createFX(KE_ANIMATIONFX FXType)
    {
        switch (FXType)
        {
            case (KE_ANIMATIONFX.footPuffLeft):
                {
                    createPuff(KE_ANIMATIONFX.footPuffLeft);
                }
                break;
            case (KE_ANIMATIONFX.footPuffRight):
                {
                    createPuff(KE_ANIMATIONFX.footPuffRight);
                }
                break;
        }
    }

    /// <summary>
    /// Main player only, at most one every 0.3 seconds. The puff is placed one unit in front of the
    /// object along with a footstep sound. The timer advances even if the prefab did not load.
    /// </summary>
    void createPuff(KE_ANIMATIONFX FXType)
    {
        if (!isMainPlayer)
        {
            return;
        }
        if (lastFootTime < Time.time)
        {
            string s = "DirtFootPuffLeft";
            if (FXType == KE_ANIMATIONFX.footPuffRight)
            {
                s = "DirtFootPuffRight";
            }
            GameObject prefabFromAssetbundle = (GameObject)Instantiate(ks.LoadResource("FX", s, typeof(GameObject)));
            if (prefabFromAssetbundle)
            {
                Vector3 v = this.gameObject.transform.TransformPoint(Vector3.forward);
                prefabFromAssetbundle.transform.position = v;
                StartCoroutine(ksnd.footStepSnd(v));
            }
            lastFootTime = Time.time + 0.3f;
        }
    }

    /// <summary>
    /// At most one every two seconds; pos is an offset in this object's local space, turned into a
    /// world point.
    /// </summary>
    void createSparkettes(string prefabname, Vector3 pos)
    {
        if (lastSparketteTime <= Time.time && prefabname != null)
        {
            lastSparketteTime = Time.time + 2.0f;

            GameObject prefabFromAssetbundle = (GameObject)Instantiate(ks.LoadResource("FX", prefabname, typeof(GameObject)));
            if (prefabFromAssetbundle)
            {
                prefabFromAssetbundle.transform.position = this.transform.TransformPoint(pos);
            }
        }
    }

    /// <summary>
    /// The fspeed argument is replaced from strike. A striker behind the object (negative dot
    /// product with its forward) pushes it forward at strike+1 and returns true; otherwise it is
    /// pushed back at -(strike+4). For example, strike 2 gives 3 from behind and -6 from the front,
    /// and strike 3 doubles either value half the time. The speed is applied after 0.1 s.
    /// </summary>
    public bool doPush(float fspeed, int strike, Vector3 strikerPos)
    {
        bool p = false;
        Vector3 f;
        float dt;
        
        f = transform.TransformDirection(Vector3.forward);
        dt = Vector3.Dot(f, (strikerPos - transform.position));
        if (dt < 0)//player hit from behind?
        {
            fspeed = strike + 1;
            p = true;
        }
        else
        {
            fspeed = -((float)(strike + 4));
        }
        if (strike == 3)
        {
            float r = UnityEngine.Random.value;
            if (r < 0.5f)
            {
                fspeed *= 2;
            }
        }
        StartCoroutine(attackHit(fspeed, 0.1f));
        return (p);

    }

    /// <summary>
    /// Does nothing once the death clip is requested. A killing blow starts the ragdoll and an
    /// upward slam with no push. A mounted weapon switches to the hand's hit clip with speed -8.
    /// Strike 3 with knockback takes the knockback clip with no push. Any push that came from
    /// behind forces the back-hit clip.
    /// </summary>
    public IEnumerator DoHitAni(int healthRemaining, int strike, Vector3 strikerPos, bool doKnockBack)
    {
        KWASEngine.KE_ANIMATIONINDEX newAni;

        if (aniIndex != KWASEngine.KE_ANIMATIONINDEX.KE_death1)
        {
            newAni = KWASEngine.KE_ANIMATIONINDEX.KE_whit_b;
            float moveSpeed = 2;

            if (healthRemaining < 1)
            {
                //death
                newAni = KWASEngine.KE_ANIMATIONINDEX.KE_death1;
                ka.doRagDoll(strike, strikerPos);
                moveSpeed= 0.0f;

                IxleniaControls c = kc;
                Vector3 u = new Vector3(0, 1, 0);
                c.Slam(u, 0.4f);
            }
            else
            {
                //not stone dead
                if (IsWeaponMounted())
                {
                    if (isRightHanded)
                    {
                        newAni = KWASEngine.KE_ANIMATIONINDEX.KE_whit_r;
                    }
                    else
                    {
                        newAni = KWASEngine.KE_ANIMATIONINDEX.KE_whit_l;
                    }
                    moveSpeed = -8.0f;
                }
                if (strike == 3 && doKnockBack)
                {
                    if (isRightHanded)
                    {
                        newAni = KWASEngine.KE_ANIMATIONINDEX.KE_wknockb_r;
                    }
                    else
                    {
                        newAni = KWASEngine.KE_ANIMATIONINDEX.KE_wknockb_l;
                    }
                    moveSpeed = 0;
                }
            }

            if (moveSpeed != 0.0f && doPush(moveSpeed, strike, strikerPos))
            {
                newAni = KWASEngine.KE_ANIMATIONINDEX.KE_whit_b;
            }

            // Hit clips are not walk-type, so the lock never refuses them. setFrame acts on kw at
            // once, which restarts a hit clip that is already playing, while a non-kombat change
            // waits for the next FixedUpdate.
            setAnimation(newAni, true,1.0f);
            setFrame(0);

            yield return new WaitForSeconds(0.01f);
        }
    }

    public bool IsDead()
    {
        if (aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_death1)
        {
            return (true);
        }
        return (false);
    }

    public bool IsGrabbing()
    {
        if (aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_grab ||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_grabtrans)
        {
            return (true);
        }
        return (false);
    }

    public bool IsGrabbed()
    {
        if (aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_grabbed ||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_grabbreak||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_grabroll)
        {
            return (true);
        }
        return (false);
    }

    /// <summary>
    /// Death always counts as hit. The hit and knockback clips count until their last frame when
    /// played forward (frame 19 for endFrame 20), or until frame 0 in reverse.
    /// </summary>
    public bool IsHit()
    {
        if (aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_death1)
        {
            return(true);
        }
        if (
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_whit_b ||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_whit_l ||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_whit_r ||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wknockb_r ||
            aniIndex == KWASEngine.KE_ANIMATIONINDEX.KE_wknockb_l)
        {
            bool b = true;
            if(IsAnimationPlayingForward() && getCurrentFrame()==getEndFrame()-1)
            {
                b = false;
            }
            else if (!IsAnimationPlayingForward() && getCurrentFrame() == 0)
            {
                b = false;
            }
            return (b);
        }
        return (false);
    }

    public int getMeshType()
    {
        return (meshType);
    }
    /// <summary>
    /// Magic fire and cast count as attacks along with the eight weapon attacks.
    /// </summary>
    public bool InAttackAni()
    {
        bool b = false;

        switch(aniIndex)
        {
            case(KWASEngine.KE_ANIMATIONINDEX.KE_wattack1a_l):
                b=true;
                break;
            case(KWASEngine.KE_ANIMATIONINDEX.KE_wattack2a_l):
                b=true;
                break;
            case(KWASEngine.KE_ANIMATIONINDEX.KE_wattack3a_l):
                b=true;
                break;
            case(KWASEngine.KE_ANIMATIONINDEX.KE_wattack4a_l):
                b=true;
                break;
            case(KWASEngine.KE_ANIMATIONINDEX.KE_wattack1a_r):
                b=true;
                break;
            case(KWASEngine.KE_ANIMATIONINDEX.KE_wattack2a_r):
                b=true;
                break;
            case(KWASEngine.KE_ANIMATIONINDEX.KE_wattack3a_r):
                b=true;
                break;
            case(KWASEngine.KE_ANIMATIONINDEX.KE_wattack4a_r):
                b=true;
                break;
            case(KWASEngine.KE_ANIMATIONINDEX.KE_magicfire):
                b=true;
                break;
            case(KWASEngine.KE_ANIMATIONINDEX.KE_magiccast):
                b=true;
                break;
        }

        return (b);
    }

    public bool InSheth()
    {
        bool b = false;

        switch (aniIndex)
        {
            case (KWASEngine.KE_ANIMATIONINDEX.KE_wsheth_l):
                b = true;
                break;
            case (KWASEngine.KE_ANIMATIONINDEX.KE_wsheth_r):
                b = true;
                break;
        }

        return (b);
    }

    /// <summary>
    /// Roll and flip count as blocking, and IsDodge covers just those two.
    /// </summary>
    public bool IsBlocking()
    {
        bool b = false;

        switch (aniIndex)
        {
            case (KWASEngine.KE_ANIMATIONINDEX.KE_wblock_l):
                b = true;
                break;
            case (KWASEngine.KE_ANIMATIONINDEX.KE_wblock_l_l):
                b = true;
                break;
            case (KWASEngine.KE_ANIMATIONINDEX.KE_wblock_l_r):
                b = true;
                break;
            case (KWASEngine.KE_ANIMATIONINDEX.KE_wblock_l_u):
                b = true;
                break;
            case (KWASEngine.KE_ANIMATIONINDEX.KE_wblock_r):
                b = true;
                break;
            case (KWASEngine.KE_ANIMATIONINDEX.KE_wblock_r_l):
                b = true;
                break;
            case (KWASEngine.KE_ANIMATIONINDEX.KE_wblock_r_r):
                b = true;
                break;
            case (KWASEngine.KE_ANIMATIONINDEX.KE_wblock_r_u):
                b = true;
                break;
            case (KWASEngine.KE_ANIMATIONINDEX.KE_wroll):
                b = true;
                break;
            case (KWASEngine.KE_ANIMATIONINDEX.KE_wflip_l):
                b = true;
                break;
        }

        return (b);
    }

    public bool IsDodge()
    {
        bool b = false;

        switch (aniIndex)
        {
            case (KWASEngine.KE_ANIMATIONINDEX.KE_wflip_l):
                b = true;
                break;
            case (KWASEngine.KE_ANIMATIONINDEX.KE_wroll):
                b = true;
                break;
        }

        return (b);
    }

    /// <summary>
    /// Nothing happens until magicShield has been assigned.
    /// </summary>
    public void magicShieldFX(bool inBool)
    {
        if (magicShield != null)
        {
            magicShield.renderer.enabled = inBool;
        }
    }


    public bool IsAniMagic()
    {
        bool b = false;
        switch (aniIndex)
        {
            case (KWASEngine.KE_ANIMATIONINDEX.KE_magicroot):
                b = true;
                break;
            case (KWASEngine.KE_ANIMATIONINDEX.KE_magicfire):
                b = true;
                break;
            case (KWASEngine.KE_ANIMATIONINDEX.KE_magiccast):
                b = true;
                break;
            case (KWASEngine.KE_ANIMATIONINDEX.KE_magiccastroot):
                b = true;
                break;
        }
        return (b);
    }

    public bool IsSitting()
    {
        bool s = false;

        switch (aniIndex)
        {                    
            case KWASEngine.KE_ANIMATIONINDEX.KE_sit1:
                s = true;
                break;
            case KWASEngine.KE_ANIMATIONINDEX.KE_sit2:
                s = true;
                break;
            case KWASEngine.KE_ANIMATIONINDEX.KE_sit3:
                s = true;
                break;
            case KWASEngine.KE_ANIMATIONINDEX.KE_sit4:
                s = true;
                break;
            case KWASEngine.KE_ANIMATIONINDEX.KE_sit5:
                s = true;
                break;
            case KWASEngine.KE_ANIMATIONINDEX.KE_sit_bench:
                s = true;
                break;
            case KWASEngine.KE_ANIMATIONINDEX.KE_sit_chair:
                s = true;
                break;
            case KWASEngine.KE_ANIMATIONINDEX.KE_sit_hammock:
                s = true;
                break;
            case KWASEngine.KE_ANIMATIONINDEX.KE_sit_leafchair:
                s = true;
                break;
            case KWASEngine.KE_ANIMATIONINDEX.KE_sit_sofa1:
                s = true;
                break;
            case KWASEngine.KE_ANIMATIONINDEX.KE_sit_stool:
                s = true;
                break;
            case KWASEngine.KE_ANIMATIONINDEX.KE_sit_stool1:
                s = true;
                break;
            case KWASEngine.KE_ANIMATIONINDEX.KE_sit_pew:
                s = true;
                break;
            case KWASEngine.KE_ANIMATIONINDEX.KE_hammock1:
                s = true;
                break;
            case KWASEngine.KE_ANIMATIONINDEX.KE_hammockYawn:
                s = true;
                break;
            case KWASEngine.KE_ANIMATIONINDEX.KE_bed:
                s = true;
                break;
            case KWASEngine.KE_ANIMATIONINDEX.KE_sitroot:
                s = true;
                break;
        }
        return (s);
    }



    /// <summary>
    /// A rigidbody child and the kw node index parsed from the part of its name after '|'.
    /// </summary>
    struct ragdollnode_s
    {
        public Transform node;
        public int idx;
    }

    ragdollnode_s[] ragDollNodes;

    /// <summary>
    /// Copies each ragdoll body's local pose into its kw node, the opposite direction to
    /// updateMounts; it does nothing until getRagDoll has found nodes.
    /// </summary>
    void updateDoll()
    {
        if (ragDollNodes != null)
        {
            Vector3[] pos = new Vector3[1];
            Quaternion[] rot = new Quaternion[1];

            for (int i = 0; i < ragDollNodes.Length; i++)
            {

                pos[0] = ragDollNodes[i].node.localPosition;

                rot[0] = ragDollNodes[i].node.localRotation;
                kw.setCurrentNode(meshType, meshIndex, ragDollNodes[i].idx, pos, rot);
            }
        }
    }

    /// <summary>
    /// Builds the node list once in two passes: it counts rigidbody children whose names contain
    /// '|', then fills the array. Nothing is built when there is at most one rigidbody or no name
    /// matches, and the list stays null so a later call looks again. A name such as "arm|12" maps
    /// to node 12; text after the '|' that is not a number throws from int.Parse.
    /// </summary>
    void getRagDoll()
    {
        if (ragDollNodes == null)
        {
            Component[] comps = gameObject.GetComponentsInChildren(typeof(Rigidbody));
            int lCnt = 0;

            if (comps == null)
            {
                return;
            }
            if (comps != null && comps.Length > 1)
            {
                for (int i = 0; i < comps.Length; i++)
                {
                    Rigidbody r = (Rigidbody)comps[i];
                    string[] s = r.gameObject.name.Split('|');
                    if (s.Length > 1)
                    {
                        lCnt++;
                    }

                }
            }

            if (lCnt == 0)
            {
                return;
            }

            Debug.Log("rgCnt: " + lCnt);

            ragDollNodes = new ragdollnode_s[lCnt];
            lCnt = 0;
            if (comps != null && comps.Length > 1)
            {
                for (int i = 0; i < comps.Length; i++)
                {
                    Rigidbody r = (Rigidbody)comps[i];

                    string[] s = r.gameObject.name.Split('|');
                    if (s.Length > 1)
                    {
                        int idx = int.Parse(s[1]);
                        ragDollNodes[lCnt].node = r.transform;
                        ragDollNodes[lCnt].idx = idx;
                        lCnt++;
                    }
                }
            }
        }
    }



    /// <summary>
    /// The three sound calls below do nothing until ksnd is set.
    /// </summary>
    public void playDamage()
    {
        if (ksnd)
        {
            ksnd.playDamage();
        }
    }

    public void playHungry()
    {
        if (ksnd)
        {
            ksnd.playHungry();
        }
    }

    public void playSplash()
    {
        if (ksnd)
        {
            ksnd.playSplash();
        }
    }
}
