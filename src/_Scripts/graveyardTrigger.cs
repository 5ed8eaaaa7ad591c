/*
 * Fades the scene between a day look and a darker night look when the player enters or leaves this
 * trigger; in the editor or sim editor, the fly-mode camera also counts. Start caches the original
 * ambient, light, skybox tint and camera values, turns off the terrain sun light and disables
 * GameTime. FadeUpdate then steps a shared fadeValue every 0.1 seconds between maxValue and
 * minValue, scaling the cached colours and blending the skybox and colour correction with it.
 * Leaving the trigger, clearTrigger, disabling or quitting fades back or restores the cached
 * originals through resetSettings, and each new fade first stops the running one.
 */
using UnityEngine;
using System.Collections;

public class graveyardTrigger : MonoBehaviour
{	
    public GameObject graveYardParent;
    /// <summary>
    /// Shared materials under graveYardParent that have an _Emission property, built once by
    /// gatherAllMaterials; graveYardColors holds their starting emission colours at the same
    /// indices.
    /// </summary>
    Material[] graveYardMats;
    Color[] graveYardColors;
	/// <summary>
	/// Materials listed here are never added to graveYardMats, so their emission is left alone by
	/// the fade.
	/// </summary>
	public Material[] excludeLightingMats;
    public float minValue=0.4f;
    public float maxValue=1.0f;
    /// <summary>
    /// Change of fadeValue per step; with the defaults, 1.0 down to 0.4 in 0.05 steps takes 12
    /// steps of 0.1 seconds, about 1.2 seconds.
    /// </summary>
    public float fadeSpeed=0.05f;
    public float skyBoxFadeDivider = 1.0f;
    public bool startUpAtNight;
    /// <summary>
    /// When set, leaving the trigger keeps the night look; clearTrigger still fades back.
    /// </summary>
    public bool ignoreExit;
    float skyBoxFadeSpeed;
    Color ambientClr;
    Light  terSunLite;
    Color  terSunClr;
    Light  sunLite;
    Color  sunClr;
    Light  backLite;
    Color  backClr;
    Material skyBox;
    Terrain terrain;
    float skyBoxFade;
    Color skyBoxTint;
    /// <summary>
    /// Start and FadeUpdate index entries 0 to 2 directly, so three moons must be assigned.
    /// </summary>
    public GameObject[] moons = new GameObject[3];
    GameObject mainCamera;
   ColorCorrectionEffect clrEffect;
    IxleniaCamera cam;
    IxleniaSelect ks;
    /// <summary>
    /// Set only once Start has run, so OnDisable and OnApplicationQuit restore values only after
    /// they have been cached.
    /// </summary>
    bool inited;
    /// <summary>
    /// Current brightness multiplier, shared between fades, so a reversed fade continues from where
    /// the interrupted one stopped.
    /// </summary>
    float fadeValue=1.0f;
   void Awake()
   {
       if (GameObject.Find("_PlayerSelect") != null)
       {
           IxleniaSelect selector = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
           if (selector.isInSelectMode)
           {
               // With the component disabled in select mode, Start never runs and inited stays
               // false, so the lighting is never touched.
               this.enabled = false;
               return;
           }
       }

   }

    void Start()
    {
        // Layer 2 is Unity's Ignore Raycast layer, so raycasts pass through the trigger volume.
        gameObject.layer = 2;
         if (GameObject.Find("_PlayerSelect") != null)
            ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
        inited = true;
        // Originals are cached before any fade: every step scales from them, and resetSettings
        // writes them back.
        ambientClr = RenderSettings.ambientLight;
        
        terSunLite = GameObject.Find("Terrain Sun Light").light;
        terSunClr = terSunLite.color;
        terSunLite.enabled = false;

        GameTime gt = (GameTime)GameObject.Find("Directional Sun Light").GetComponent(typeof(GameTime));
        gt.enabled = false;


        sunLite = GameObject.Find("Directional Sun Light").light;
        sunClr = sunLite.color;
        backLite = GameObject.Find("Directional Back Light").light;
        backClr = backLite.color;

        skyBox = RenderSettings.skybox;
        terrain = Terrain.activeTerrain;
        // Sets the skybox step so that _Blend reaches 1 in the same number of steps as the light
        // fade: the defaults give 1/((1.0-0.4)/0.05) = 1/12 ≈ 0.083. A skyBoxFadeDivider of 2
        // halves this to about 0.042, leaving the blend near 0.5 when the lights finish.
        skyBoxFadeSpeed =  1.0f/((maxValue - minValue)/fadeSpeed);
        skyBoxFadeSpeed /= skyBoxFadeDivider;
        
        skyBoxTint = skyBox.GetColor("_Tint"); 

    mainCamera = GameObject.Find("Player_Camera");
     cam = (IxleniaCamera)GameObject.FindWithTag("MainCamera").GetComponent(typeof(IxleniaCamera));
        clrEffect= (ColorCorrectionEffect)mainCamera.GetComponent(typeof(ColorCorrectionEffect));

  
        for (int i = 0; i < 3; i++)
           moons[i].active = false;



        // Night at startup runs the same stepped fade instead of switching at once.
        if (startUpAtNight)
            StartCoroutine(FadeUpdate(true));
   }


	/// <summary>
	/// Appends mat only if it has _Emission and is neither excluded nor already present. The array
	/// grows by copying into a new one whose length is start; with 3 materials, start is 4, indices
	/// 0 to 2 are copied and mat goes to 3.
	/// </summary>
	void addToGraveYardMats(Material mat)
	{
		
		int start = 1;
		if (excludeLightingMats != null) {
			for (int i =0; i< excludeLightingMats.Length; i++)
			{
				if (excludeLightingMats[i] == mat) return;
			}
		}
		
		if (graveYardMats != null) 
		{
			for (int i=0; i< graveYardMats.Length; i++)
			{
				if (graveYardMats[i] == mat) return;
			}
			start = graveYardMats.Length+1;
		}

		if (mat.HasProperty("_Emission"))
		{
			Material[] newMats = new Material[start];
			for (int i =0; i < start-1; i++)
			{
				newMats[i] = graveYardMats[i];
			}
			newMats[start-1] = mat;
			graveYardMats = newMats;
		}
	}

	void gatherAllMaterials()
	{
		
		// Gathers only once: later calls skip when graveYardMats is set, but if no material
		// qualified it stays null and the gather is retried on the next fade.
		if (graveYardParent != null && graveYardMats == null)
		{
			Material[] tempMats;
			int submesh;
			foreach (MeshRenderer sR in graveYardParent.GetComponentsInChildren(typeof(MeshRenderer)))
			{
				// Changes to sharedMaterials affect every renderer using those materials, which is
				// why resetSettings writes the original emission back.
				tempMats = sR.sharedMaterials;
				for (submesh = 0; submesh < tempMats.Length; submesh++)
				{
					addToGraveYardMats(tempMats[submesh]);
				}

			}

			if (graveYardMats == null)
				return;

			graveYardColors = new Color[graveYardMats.Length];
			for (int i = 0; i < graveYardMats.Length; i ++)
			{
				graveYardColors[i] = graveYardMats[i].GetColor("_Emission");
			}
		}
	}

    IEnumerator FadeUpdate(bool toNight)
    {
    	gatherAllMaterials();
        int i;
        for (i = 0; i < 3; i++)
        {
            // Moons are shown for night and hidden for day, at the start of the fade.
            moons[i].SetActiveRecursively(toNight);
        }

        // Night widens the far clip plane to 350 and enables colour correction; day sets 200 at
        // once, while colour correction is switched off only by resetSettings at the end.
        if (toNight && mainCamera != null)
        {
            mainCamera.camera.farClipPlane = 350;
            clrEffect.enabled = toNight;
        }
        else 
            mainCamera.camera.farClipPlane = 200;

        // The 0.01 margin keeps the loop running up to the limit; the clamp-and-break below ends
        // it in practice.
        while ((toNight && fadeValue > minValue - 0.01f) ||(!toNight && fadeValue < maxValue + 0.01f))
        {
            // Every step multiplies the cached originals, not the current values, so the scaling
            // never compounds.
            RenderSettings.ambientLight = ambientClr * fadeValue;
          

            terSunLite.color = terSunClr * fadeValue;
            
            sunLite.color = sunClr * fadeValue;
            backLite.color = backClr * fadeValue;


            if (toNight)
                skyBoxFade +=skyBoxFadeSpeed;
            else
                skyBoxFade -=skyBoxFadeSpeed;

            // _Blend is kept within 0 to 1.
            if (skyBoxFade > 1.0f)
                skyBoxFade = 1.0f;
            else
            if (skyBoxFade < 0.0f)
                skyBoxFade = 0.0f;

            // The ramp offsets track the skybox blend, reaching 0.25 and 0.04 at full blend.
            clrEffect.rampOffsetB = 0.25f * skyBoxFade;
            clrEffect.rampOffsetG = 0.04f * skyBoxFade;


            // The tint changes only while fadeValue is above 0.45, so it stops dimming near 0.45
            // of the original while the lights go on down to minValue.
            if (fadeValue > 0.45f)
                skyBox.SetColor("_Tint", skyBoxTint * fadeValue);
            skyBox.SetFloat("_Blend", skyBoxFade);
            RenderSettings.skybox = skyBox; 

            if (graveYardMats != null)
            {
                for (i = 0; i < graveYardMats.Length; i++)
                {
                    graveYardMats[i].SetColor("_Emission", graveYardColors[i] * fadeValue);
                }
            }

			
            if (toNight)
            {
                fadeValue -= fadeSpeed;
                if (fadeValue < minValue)
                {
                    fadeValue = minValue;
                    break;
                }
            }
            else
            {
                fadeValue += fadeSpeed;
                if (fadeValue > maxValue)
                {
                    fadeValue = maxValue;
                    break;
                }
            }
            

          
            // Fixed 0.1 second steps, independent of frame rate.
            yield return new WaitForSeconds(0.1f);
        }
        
        // A finished day fade restores every cached value exactly; a finished night fade sets the
        // ramp offsets to full even when the skybox blend is below 1.
        if (!toNight)
        {
            resetSettings();
        }
        else {
            clrEffect.rampOffsetB = 0.25f;
            clrEffect.rampOffsetG = 0.04f;
        }

    }

    void OnTriggerEnter(Collider c)
    {
        bool simCamera = false;
        // In the editor or sim editor, the main camera in fly mode counts as the player, so the
        // effect can be previewed without a character.
        if (Application.isEditor || (ks != null && ks.getSimEditor())) {
            if (cam!=null && cam.cameraFlyMode && c.CompareTag("MainCamera"))
                simCamera = true;
        }

        if (c.CompareTag("Player") || simCamera)
        {
         

            // Stopping first keeps two fades from changing fadeValue at the same time.
            StopAllCoroutines();
         
                StartCoroutine(FadeUpdate(true));
           
        }
    }


    /// <summary>
    /// Writes back every cached original, turns the sun and back lights on, keeps the terrain sun
    /// light off and sets terrain lighting to Lightmap.
    /// </summary>
    void resetSettings()
    {
        RenderSettings.ambientLight = ambientClr;
        skyBox.SetColor("_Tint", skyBoxTint);
        skyBox.SetFloat("_Blend", 0.0f);
        RenderSettings.skybox = skyBox;
        if (terrain != null)
        {
            terrain.lighting = TerrainLighting.Lightmap;
        }
        if (terSunLite != null)
        {
            terSunLite.enabled = false;
            terSunLite.color = terSunClr;
        }
        if (sunLite != null)
        {
            sunLite.enabled = true;
            sunLite.color = sunClr;
        }
        if (backLite != null)
        { backLite.enabled = true; 
        backLite.color = backClr; }

        if (graveYardMats != null)
        {
            for (int i = 0; i < graveYardMats.Length;i++ )
            {
                if (graveYardMats[i] != null)
                    graveYardMats[i].SetColor("_Emission", graveYardColors[i]);
                    
            }
        }

        if (mainCamera != null)
            mainCamera.camera.farClipPlane = 200;

        if (clrEffect != null)
        {
            clrEffect.enabled = false;
            clrEffect.rampOffsetB = 0;
            clrEffect.rampOffsetG = 0; 
        }
     }
    void OnTriggerExit(Collider c)
    {
        bool simCamera = false;
        if (Application.isEditor || (ks != null && ks.getSimEditor())) {
            if (cam!=null && cam.cameraFlyMode && c.CompareTag("MainCamera"))
                simCamera = true;
        }

        if (c.CompareTag("Player") || simCamera)
        {
            if (!ignoreExit)
            {
                StopAllCoroutines();
                StartCoroutine(FadeUpdate(false));
            }
        }
    }

    /// <summary>
    /// Fades back to day even when ignoreExit is set.
    /// </summary>
    public void clearTrigger()
        {
            StopAllCoroutines();
            StartCoroutine(FadeUpdate(false));

          }
    void OnDisable()
    {
        
        // After the reset, the terrain sun light is switched back on, which resetSettings leaves
        // off.
        if (inited)
        {
            StopAllCoroutines();
             resetSettings();
            if (terSunLite!=null)
                terSunLite.enabled = true;
        }
    }

    void OnApplicationQuit()
    {
		if (inited)
        {
            StopAllCoroutines();
            resetSettings();
            terSunLite.enabled = true;
        }
    }
}
