/*
 * Tracks runtime-created textures and materials per game object so they can be destroyed later,
 * and hands colour and mask recolouring jobs to a native library. newTexture2D and addMaterial add
 * records to texToDel, the remove methods destroy and drop them, and clearIt runs on disable or
 * quit to destroy everything tracked plus any loaded texture or material whose name marks it as
 * runtime. Recolour jobs either run at once in applyMultiMask2 or are queued with a rising ID by
 * addToClrThread or loadThreadedTexture. The coroutine started in OnEnable polls the queued jobs
 * every 0.1 s and loads finished bytes into the target texture.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;
public class TextureTracker : MonoBehaviour
{
    public Shader toonShader;
    public Shader toonTransparentShader;
    public Shader toonTransparentCutOutShader;
    public Cubemap toonCube;
    public string[] replaceShaders;

    [DllImport("UnitySOLTANIA")]
    private static extern int queueClrDoImmediate(int textureID, string orgTexName, [In, Out]string[] masks, int width, int height, IntPtr clrs, int clrCnt, IntPtr mixIt);
    [DllImport("UnitySOLTANIA")]
    private static extern void queueClrImmediateData(IntPtr textureData);

    [DllImport("UnitySOLTANIA")]
    private static extern void queueClrInit();
    [DllImport("UnitySOLTANIA")]
    private static extern void queueClrSend(int textureID, string orgTexName, [In, Out]string[] masks, int width, int height, IntPtr clrs, int clrCnt, IntPtr mixIt);
    [DllImport("UnitySOLTANIA")]
    private static extern int queueClrCheck(int textureID);
    [DllImport("UnitySOLTANIA")]
    private static extern int queueClrDataSize(int textureID);
    [DllImport("UnitySOLTANIA")]
    private static extern int queueClrData(int textureID, IntPtr textureData);
    [DllImport("UnitySOLTANIA")]
    private static extern void queueClrStop();

    /// <summary>
    /// Holds boxed textureDel_s values, so each entry is a copy. Records from addTextureInternal
    /// have go null, so removeTexture(null) or removeMaterial(null) would match them.
    /// </summary>
    ArrayList texToDel = new ArrayList();
    /// <summary>
    /// Looks up the PerformanceTweak component on the object named "_stuff" once and caches it in
    /// prefs. If that object is absent, Find returns null and the GetComponent call throws.
    /// </summary>
    public PerformanceTweak.Settings_s getPrefs()
    {
        if (prefs == null)
        {
            prefs =  (PerformanceTweak)  GameObject.Find("_stuff").GetComponent(typeof(PerformanceTweak));
        }
        return prefs.getSettings();
        


    }

    private PerformanceTweak prefs;

    /// <summary>
    /// Returns true when either shaders or othershaders is MEDIUM or HIGH, and false for every
    /// other combination. It shares the cached prefs lookup with getPrefs.
    /// </summary>
    public bool useShaders()
    {
        if (prefs == null)
        {
            prefs = (PerformanceTweak)GameObject.Find("_stuff").GetComponent(typeof(PerformanceTweak));
        }


        if (prefs.getSettings().shaders == PerformanceTweak.ShaderSettings.MEDIUM || prefs.getSettings().shaders == PerformanceTweak.ShaderSettings.HIGH || prefs.getSettings().othershaders == PerformanceTweak.ShaderSettings.MEDIUM || prefs.getSettings().othershaders == PerformanceTweak.ShaderSettings.HIGH)
        {
            return true;
        }

        return false;
    }
    /// <summary>
    /// Only removeTextures calls this. The records it adds carry either a scanned material or a
    /// scanned texture in tex1, with no owning object.
    /// </summary>
    void addTextureInternal(Material mat, Texture tex1)
    {
        textureDel_s del = default(textureDel_s);


        del.go = null;
        del.tex = null;
        del.mat = mat;
        del.tex1 = tex1;
        texToDel.Add(del);
    }
    /// <summary>
    /// Null arguments are ignored. Because tex stays null, a later removeTexture for this object
    /// destroys only the material.
    /// </summary>
    public void addMaterial(GameObject go, Material mat)
    {
        if (go == null || mat == null)
        {
            return;
        }
        textureDel_s del = default(textureDel_s);


        del.go = go;
        del.mat = mat;
        del.tex = null;
        del.tex1 = null;
        texToDel.Add(del);
    }
    /// <summary>
    /// Drops every record for go. It destroys the texture only when its name contains "RemoveMe",
    /// which newTexture2D guarantees, and destroys any material without a name check.
    /// </summary>
    public void removeTexture(GameObject go, bool useDestroyImmediate)
    {

        for (int i = 0; i < texToDel.Count; i++)
        {
            textureDel_s del = (textureDel_s)texToDel[i];
            if (del.go == go)
            {

                if (del.tex != null && del.tex.name.IndexOf("RemoveMe") > -1)
                {
                    if (useDestroyImmediate)
                    {
                        UnityEngine.Object.Destroy(del.tex);
                    }else
                    {
                        UnityEngine.Object.Destroy(del.tex);
                    }
                    
                } 
            

                if (del.mat != null)

                {
                    UnityEngine.Object.Destroy(del.mat);
                }


                // Stepping i back rechecks the slot the next record shifted into. For example,
                // with [A, A, B] and go A, both A records are removed and B is kept.
                texToDel.RemoveAt(i);
                i--;
            }
        }
    }
    /// <summary>
    /// Drops every record for go but destroys the material only when its name contains
    /// "(Instance)", the suffix Unity gives cloned materials. Textures in the records are left
    /// alive.
    /// </summary>
    public void removeMaterial(GameObject go)
    {

        for (int i = 0; i < texToDel.Count; i++)
        {
            textureDel_s del = (textureDel_s)texToDel[i];
            if (del.go == go)
            {
                if (del.mat != null &&  del.mat.name.IndexOf("(Instance)") > -1)
                {
                    UnityEngine.Object.Destroy(del.mat);
                }

                texToDel.RemoveAt(i);
                i--;
            }
        }
    }
    /// <summary>
    /// Empties the list, then refills it by scanning every loaded Texture and Material, including
    /// assets and inactive objects. It keeps textures named with "RemoveMe" and materials named
    /// with "(Instance)" or "mouseOverBK".
    /// </summary>
    void removeTextures()
    {
        texToDel.Clear();
        

       

        foreach (Texture tex in UnityEngine.Object.FindObjectsOfTypeAll(typeof(Texture)))
        {
            // Unity's bool conversion skips objects that are already destroyed.
            if (tex)
            {
                if (tex.name.IndexOf("RemoveMe") > -1)
                {
                    addTextureInternal(null, tex);
                }
            }

        }
        foreach (Material mat1 in UnityEngine.Object.FindObjectsOfTypeAll(typeof(Material)))
        {
            if (mat1)
            {
                {
                    if (mat1.name.IndexOf("(Instance)") > -1 || mat1.name.IndexOf("mouseOverBK") > -1)
                    {
                        
                        addTextureInternal(mat1, null);
                    }
                }
            }


        }

    }
    /// <summary>
    /// Works from a scan of every loaded material rather than from texToDel, so it also reaches
    /// materials that were never registered.
    /// </summary>
    public void DestroyAllMouseOverBK()
    {
        foreach (Material mat1 in UnityEngine.Object.FindObjectsOfTypeAll(typeof(Material)))
        {
            if (mat1)
            {
                {
                    if (mat1.name.IndexOf("mouseOverBK") > -1)
                    {

                        UnityEngine.Object.Destroy(mat1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Coroutines are stopped first so colorQueWatcher cannot read texQue or call into the native
    /// queue while it is torn down. Tracked objects are destroyed before removeTextures replaces
    /// the list with the scan result, which is then destroyed in turn. Both lists end empty.
    /// </summary>
    void clearIt()
    {

        StopAllCoroutines();
        queueClrStop();
        for (int i = 0; i < texToDel.Count; i++)
        {
            textureDel_s del = (textureDel_s)texToDel[i];
            if (del.tex != null)
            {
                UnityEngine.Object.Destroy(del.tex);
            }
            if (del.mat != null)
            {
                UnityEngine.Object.Destroy(del.mat);
            }
        }

        removeTextures();

        for (int i = 0; i < texToDel.Count; i++)
        {
            textureDel_s del = (textureDel_s)texToDel[i];
            if (del.tex != null)
            {
                UnityEngine.Object.Destroy(del.tex);
            }
            if (del.mat != null)
            {
                UnityEngine.Object.Destroy(del.mat);
            }
            // Only records built from the scan set tex1, so the first loop has no tex1 to handle.
            if (del.tex1 != null)
            {
                UnityEngine.Object.Destroy(del.tex1);
            }
        }

        texToDel.Clear();
        texQue.Clear();
    }

    /// <summary>
    /// Each record links an optional owner object with a texture from newTexture2D, a material, or
    /// a scanned texture in tex1. Which fields are set depends on the method that added the record.
    /// </summary>
    private struct textureDel_s
    {
        internal GameObject go;
        internal Texture2D tex;
        internal int texSize;
        internal Material mat;
        internal Texture tex1;


    }


    /// <summary>
    /// Incremented before each queued job is assigned its ID, so the first ID is 1. OnDisable
    /// resets it to 0, so IDs restart after the component is re-enabled.
    /// </summary>
    private int textureIDCount = 0;
    ArrayList texQue = new ArrayList();
    /// <summary>
    /// Creates an ARGB32 texture and records it against go. The "_RemoveMe" name is what lets
    /// removeTexture, removeTexture2D and the clearIt scan destroy it.
    /// </summary>
    public Texture2D newTexture2D(GameObject go, int width, int height, bool useMipMaps)
    {

        Texture2D tex = new Texture2D(width, height, TextureFormat.ARGB32, useMipMaps);


        textureDel_s del = default(textureDel_s);
        del.go = go;
        del.tex = tex;

        del.tex.name = "_RemoveMe";
        del.texSize = 0;
        del.mat = null;
        del.tex1 = null;
        texToDel.Add(del);
        return tex;


    }
    /// <summary>
    /// Unlike removeTexture, this matches on the texture itself and stops after the first matching
    /// record.
    /// </summary>
    public void removeTexture2D(Texture2D tex)
    {
        for (int i = 0; i < texToDel.Count; i++)
        {
            textureDel_s del = (textureDel_s)texToDel[i];
            if (del.tex == tex)
            {
                if (del.tex != null && del.tex.name.IndexOf("RemoveMe") > -1)
                {

                    UnityEngine.Object.Destroy(del.tex);

                }
                texToDel.RemoveAt(i);

                break;
            }




        }
    }
    /// <summary>
    /// clearIt stops all coroutines, which is why OnEnable has to start the watcher again.
    /// </summary>
    void OnDisable()
    {
        clearIt();
        textureIDCount = 0;
    }
    void OnEnable()
    {

        // The watcher runs only while the component is enabled, so queued jobs complete only
        // during that time.
        StartCoroutine(colorQueWatcher());
    }

    void OnApplicationQuit()
    {
        clearIt();
    }

    /// <summary>
    /// Runs one recolour job synchronously, using the textureID already in aSoft. The image path is
    /// "textures/&lt;mtype lower-cased&gt;/&lt;origTex name&gt;.png" and mask paths use a "masks/"
    /// subfolder, with "_RemoveMe" stripped. For example, mtype "Wood" and origTex "plank_RemoveMe"
    /// give "textures/wood/plank.png".
    /// </summary>
    public void applyMultiMask2(ref ColourEngine.applySoft_s aSoft)
    {
        string filePath = "textures/" + aSoft.mtype.ToLower() + "/";
        string[] masks = new string[aSoft.clrCnt];
        for (int i = 0; i < aSoft.clrCnt; i++ )
        {
            masks[i] = "";
        }
        for (int i = 0; i < aSoft.clrCnt; i++)
        {
            masks[i] = "textures/" + aSoft.mtype.ToLower() + "/masks/" + aSoft.mask[i].name + ".png";
            masks[i] = masks[i].Replace("_RemoveMe", "");
        }
        filePath += aSoft.origTex.name + ".png";
        filePath = filePath.Replace("_RemoveMe", "");
        // Pinning keeps the GC from moving clr and mixIt while native code reads them through raw
        // pointers. The handles are freed right after the call returns.
        GCHandle pinnedArray = GCHandle.Alloc(aSoft.clr, GCHandleType.Pinned);
        GCHandle pinnedArray1 = GCHandle.Alloc(aSoft.mixIt, GCHandleType.Pinned);
        

        int len = queueClrDoImmediate(aSoft.textureID, filePath, masks, aSoft.origTex.width, aSoft.origTex.height, pinnedArray.AddrOfPinnedObject(), aSoft.clrCnt, pinnedArray1.AddrOfPinnedObject());
        pinnedArray.Free();
        pinnedArray1.Free();

        // A length of zero or less leaves aSoft.tex unchanged. Otherwise LoadImage decodes the
        // returned bytes and resizes the texture to fit.
        if (len > 0)
        {

            byte[] textureData = new byte[len];
            GCHandle pinnedArray2 = GCHandle.Alloc(textureData, GCHandleType.Pinned);


            queueClrImmediateData(pinnedArray2.AddrOfPinnedObject());
            pinnedArray2.Free();
            aSoft.tex.LoadImage(textureData);
        }


    }
    /// <summary>
    /// Queues a recolour job. The new ID is written back into the caller's aSoft through ref, and
    /// the ID is what colorQueWatcher later uses to query the native queue for the result.
    /// </summary>
    public void addToClrThread(ref ColourEngine.applySoft_s aSoft)
    {
        queueClrInit();

        string filePath = "textures/" + aSoft.mtype.ToLower() + "/";
        string[] masks = new string[aSoft.clrCnt];
        for (int i = 0; i < aSoft.clrCnt; i++)
        {
            masks[i] = "";
        }
        for (int i = 0; i < aSoft.clrCnt; i++)
        {
            masks[i] = "textures/" + aSoft.mtype.ToLower() + "/masks/" + aSoft.mask[i].name + ".png";
            masks[i] = masks[i].Replace("_RemoveMe", "");
        }
        filePath += aSoft.origTex.name + ".png";
        filePath = filePath.Replace("_RemoveMe", "");

        textureIDCount++;
        aSoft.textureID = textureIDCount;
        GCHandle pinnedArray = GCHandle.Alloc(aSoft.clr, GCHandleType.Pinned);
        GCHandle pinnedArray1 = GCHandle.Alloc(aSoft.mixIt, GCHandleType.Pinned);
        queueClrSend(aSoft.textureID, filePath, masks, aSoft.origTex.width, aSoft.origTex.height, pinnedArray.AddrOfPinnedObject(), aSoft.clrCnt,pinnedArray1.AddrOfPinnedObject());
        pinnedArray.Free();
        pinnedArray1.Free();

        // The watcher reads this entry back from texQue to find the target texture and callback.
        texQue.Add(aSoft);


    }
    /// <summary>
    /// Same as addToClrThread, except the file name comes from inLightMapName while the width and
    /// height still come from origTex.
    /// </summary>
    public void loadThreadedTexture(ref ColourEngine.applySoft_s aSoft,string inLightMapName)
    {
        queueClrInit();

        string filePath = "textures/" + aSoft.mtype.ToLower() + "/";
        string[] masks = new string[aSoft.clrCnt];
        for (int i = 0; i < aSoft.clrCnt; i++)
        {
            masks[i] = "";
        }
        for (int i = 0; i < aSoft.clrCnt; i++)
        {
            masks[i] = "textures/" + aSoft.mtype.ToLower() + "/masks/" + aSoft.mask[i].name + ".png";
            masks[i] = masks[i].Replace("_RemoveMe", "");
        }
        filePath += inLightMapName + ".png";
        filePath = filePath.Replace("_RemoveMe", "");

        textureIDCount++;
        aSoft.textureID = textureIDCount;
        GCHandle pinnedArray = GCHandle.Alloc(aSoft.clr, GCHandleType.Pinned);
        GCHandle pinnedArray1 = GCHandle.Alloc(aSoft.mixIt, GCHandleType.Pinned);
        queueClrSend(aSoft.textureID, filePath, masks, aSoft.origTex.width, aSoft.origTex.height, pinnedArray.AddrOfPinnedObject(), aSoft.clrCnt, pinnedArray1.AddrOfPinnedObject());
        pinnedArray.Free();
        pinnedArray1.Free();

        texQue.Add(aSoft);

    }
    /// <summary>
    /// Every 0.1 s this walks texQue. Entries whose target texture is gone are dropped. A job
    /// counts as finished when queueClrCheck returns at least 0 and the data size is positive, and
    /// unfinished jobs stay queued for the next tick.
    /// </summary>
    private IEnumerator colorQueWatcher()
    {
        
        while (Application.isPlaying)
        {
           
            yield return new WaitForSeconds(0.1f);
                if (texQue.Count > 0)
                {
                    for (int i = 0; i < texQue.Count; i++)
                    {
                        ColourEngine.applySoft_s aSoft = ( ColourEngine.applySoft_s ) texQue[  i   ];
                        if (aSoft.tex == null)
                        {
                            texQue.RemoveAt(i);
                            // Each break ends the pass after one removal, so at most one entry
                            // leaves texQue per tick. Three finished jobs take about 0.3 s to
                            // drain.
                            break;
                        }
                        
                        
                        int queCheck = queueClrCheck(aSoft.textureID);
                        if (queCheck > -1)
                        {                        
                            int cnt = queueClrDataSize(aSoft.textureID);
                            if (cnt > 0)
                            {
                                byte[] textureData = new byte[cnt];
                                GCHandle pinnedArray2 = GCHandle.Alloc(textureData, GCHandleType.Pinned);
                                queueClrData(aSoft.textureID, pinnedArray2.AddrOfPinnedObject());
                           
                                pinnedArray2.Free();
                                aSoft.tex.LoadImage(textureData);
                                aSoft.queComplete = true;

                                // The callback receives the job's ID after the texture already
                                // holds the new image.
                                if (aSoft.On_Response != null)
                                {
                                    aSoft.On_Response(aSoft.textureID);
                                }

                                texQue.RemoveAt(i);
                                break;
                            }
                         }

                    }

                }
                else
                {
                    queueClrDataSize(-1);
                }

        }

    }
}
