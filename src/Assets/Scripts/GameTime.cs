using System.Runtime.InteropServices;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using static ColourEngine;

public partial class GameTime : MonoBehaviour
{	//THIS SCRIPT GUIDES A LIGHT THAT WILL CYCLE AROUND THE TIME OF DAY SITUATION
	public bool setToMidnight=false;
	public GameObject Sun=(GameObject)null;
	public GameObject BackLight=null;
	public Material daySkyBox=null;
	public Material nightSkyBox=null;
	public bool startCycle = true;
	public float waitTime = 1.0F;     
	public Color Ambient_Dawn = Color.white;
	public Color Ambient_Noon = Color.white;
	public Color Ambient_Dusk = Color.white;
	public Color Ambient_Night = Color.white;
	private IxleniaSelect  ks;
	private TextureTracker tt;
	private float blend;
	private Material  currentSkyBox;
	private Color boostBlackLevel=Color.black;
	public Texture2D originalLightMap = null;
	private Terrain terrain;
	private BoostColors bc;
	public Color graveYardColor = Color.blue;
	public Color grassTint=Color.white;
	private bool inited = false;
	private GameObject sunMoon=null;
	private GameObject guiMoon=null;
	private GameObject guiSun=null;
	private Color fogClr;
	private LensFlare[] nightLites;
	private LineRenderer[] liteRays;
	private applySoft_s aSoft;
	public GameObject[] moons = new GameObject[3];
	
	[DllImport ("UnityKWAS")]
	private static extern int getTextureCacheSize(string fname, int surface);
	
	[DllImport ("UnityKWAS")]
	private static extern void readTextureCache(string fname, int in_size, int surface, IntPtr tdata);
	
	
	private string currentLightMapName;
	private Texture2D currentLightMap=null;

	void Start ()
	{
		ks = GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect)) as IxleniaSelect;
		tt = GameObject.Find("_PlayerSelect").GetComponent(typeof(TextureTracker)) as TextureTracker;
		bc = GameObject.Find("Player_Camera").GetComponent(typeof(BoostColors)) as BoostColors;
		if(bc) boostBlackLevel = bc.blackLevel;
		
		if(sunMoon==null) {
			GameObject tPCO = GameObject.Find("Player_Camera");
			if(tPCO!=null && tPCO.transform.Find("SunMoon")) {
				sunMoon = tPCO.transform.Find("SunMoon").gameObject;
				if(sunMoon) guiSun=sunMoon.transform.Find("guiSun").gameObject;
				if(guiSun) guiMoon=guiSun.transform.Find("guiMoon").gameObject;
				
				if(guiMoon) guiMoon.active=false;
				if(guiSun) guiSun.active=false;
			}
		}
			
		// Pushes the sun/moon widget back on tall screens. At 1080 pixels, hDel = 3.12, so z grows
		// by 6.24 and y drops by 3.12.
		if(sunMoon && Screen.height>768f) {
			float hDel=(Screen.height-768f)*0.01f;
			Vector3 tSPos=sunMoon.transform.localPosition;
			tSPos.x=0f; tSPos.z+=hDel*2; tSPos.y-=hDel;
			sunMoon.transform.localPosition=tSPos;
		}
		
		fogClr = RenderSettings.fogColor;
		
		//in select mode it stays in daytime
		if (ks.isInSelectMode) {
			setTimeOfDay(12);
			terrain=Terrain.activeTerrain;
			if (terrain != null && originalLightMap != null) {
				terrain.terrainData.lightmap = originalLightMap;
			}
			// Select and interior modes fix the time and disable the component without setting
			// inited, so OnDisable only releases textures.
			enabled=false;
			return;
		}
		if(Application.loadedLevelName.ToLower().IndexOf("_inside")>-1) {
			setTimeOfDay(11);
			enabled=false;
			return;
		}
		
		if (Application.loadedLevelName.ToLower().IndexOf("graveyard")>-1 || setToMidnight) {
			setTimeOfDay(0);
			// inited lets OnDisable restore the skyboxes and terrain. The cycle coroutine is not
			// started, so the scene stays at midnight.
			inited=true; //we have to enable this script to change the settings in case of swapping between to a night and back to noon.
			return;
		}
		
		inited=true;
		if (Sun != null && startCycle) {
			StartCoroutine(sunCycle());
		}
	}
	void OnDisable() {
		if(currentLightMap!=null) tt.removeTexture2D(currentLightMap);
		currentLightMap=null;
		
		if(aSoft.tex!=null) tt.removeTexture2D(aSoft.tex);
		aSoft.tex=null;
		
		if(inited) {
			if(daySkyBox) daySkyBox.SetFloat("_Blend", 0.0F);
			if(nightSkyBox) nightSkyBox.SetFloat("_Blend", 0.0F); 
			if (terrain != null) {
				terrain.terrainData.lightmap = originalLightMap;
				terrain.terrainData.wavingGrassTint = grassTint;
			}
		}
	}

	void Awake() {
		terrain=Terrain.activeTerrain;
		if (terrain != null && originalLightMap != null) {
			terrain.terrainData.lightmap = originalLightMap;
		}
		
		GameObject tPCO = GameObject.Find("Player_Camera");
		if(tPCO!=null && tPCO.transform.Find("SunMoon")) {
			sunMoon = tPCO.transform.Find("SunMoon").gameObject;
			if(sunMoon) guiSun=sunMoon.transform.Find("guiSun").gameObject;
			if(guiSun) guiMoon=guiSun.transform.Find("guiMoon").gameObject;

			if(guiMoon) guiMoon.active=false;
			if(guiSun) guiSun.active=false;
		}
	}
	
	void OnApplicationQuit() {
		terrain=Terrain.activeTerrain;
		if (terrain != null && originalLightMap != null) {
			terrain.terrainData.lightmap = originalLightMap;
		}
	}
	
	IEnumerator sunCycle() {
		Vector3 angles=Vector3.zero;
		Light tLight;
	    tLight=Sun.GetComponent(typeof(Light)) as Light;
	    setTimeOfDay((int)Deg2Time(ks.timeOfDay));
		
		while (enabled && UnityEngine.Application.isPlaying) {

			setupLightMap(ks.timeOfDay);
			setEnvLight(ks.timeOfDay, blend, tLight.enabled);
		    ks.timeOfDay += 1.0F;
			ks.timeOfDay = ClampAngle(ks.timeOfDay);
			angles.x = ks.timeOfDay;
			transform.rotation=Quaternion.Euler(angles);
			
			if(sunMoon!=null) {
				Vector3 tRot=Vector3.zero;
				tRot.z=-angles.x;
				sunMoon.transform.localRotation=Quaternion.Euler(tRot);
				
				if(ks.timeOfDay>180f) {
					if(!terrain.terrainData.lightmap.name.Equals("lmnight_RemoveMe")) loadLightMap("night");
					guiMoon.active=true;
					guiSun.active=false;
				} else {
					guiMoon.active=false;
					guiSun.active=true;
				}
			}
			
			if(currentLightMapName!=null &&terrain!=null && !terrain.terrainData.lightmap.name.Equals("lm"+currentLightMapName+"_RemoveMe")) {
				loadLightMap(currentLightMapName);
			}
			
			// Blend runs from 0 to 1 over 80 degrees. At 40 it is 40/80 = 0.5; at 220 it is
			// (220-180)/80 = 0.5. Between 80 and 100, and at exactly 180 and 270, blend keeps its
			// previous value.
			if (ks.timeOfDay < 80 || ks.timeOfDay > 180 && ks.timeOfDay < 270) {
				float x = ks.timeOfDay;
				if (ks.timeOfDay > 180) {
					x = ks.timeOfDay - 180.0f;
					setNightLights(true);
					tLight.enabled = false;
					
				} else {
					setNightLights(false);
					tLight.enabled = true;
					setLight(ref tLight, blend);
				}
				
				blend = x / 80.0F;
				
			}else if (ks.timeOfDay > 100 && ks.timeOfDay < 180) {
				float x = ks.timeOfDay;
				
				blend = (180.0F - x) / 80.0F;
				
				setLight(ref tLight, blend);
				
			}else if (ks.timeOfDay > 270) {
				float x = ks.timeOfDay - 180.0f;
				
				blend = (180.0F - x) / 90.0F;
	
							
			}
			
			if(bc) {
				if(ks.timeOfDay > 180) {
					// At night the camera's black level scales with blend from its starting value.
					bc.blackLevel=boostBlackLevel*blend;
					setMoons(true);
				} else {
					setMoons(false);
				}
			}
			
			//set for new day
			if (ks.timeOfDay > 355) {
				tLight.enabled = true;
			}
			
			
			//paint the light on at dawn and then off at dusk again
			if (ks.timeOfDay == 90 || ks.timeOfDay == 270) {
				setupLightMap(ks.timeOfDay);
				yield return new WaitForSeconds(waitTime * 10);
			}
			
			// Skyboxes swap only at exactly 180 and 0.
			if (ks.timeOfDay == 180) {
				RenderSettings.skybox = nightSkyBox;
				currentSkyBox = nightSkyBox;
				
			} else if (ks.timeOfDay == 0)
			{
				RenderSettings.skybox = daySkyBox;
				currentSkyBox = daySkyBox;
				
			}
			
			currentSkyBox.SetFloat("_Blend", blend);
			
			yield return new WaitForSeconds(waitTime);
				
		}
		
		// Once the loop ends, the terrain returns to the original lightmap.
		if(terrain != null) {
			terrain.terrainData.lightmap = originalLightMap;
		}
	}
	
	void setNightLights(bool inBool) {
		if(nightLites!=null) {
			for (int i=0; i<nightLites.Length;i++) {
				if(nightLites[i]!=null) {
					nightLites[i].gameObject.SetActiveRecursively(inBool);
					nightLites[i].enabled=inBool;	
				}
			}
		}
		if(liteRays!=null) {
			for (int i=0; i<liteRays.Length;i++) {
				if(liteRays[i]!=null) {
					// Volumetric rays are the inverse of the lens flares: shown by day, hidden at
					// night.
					liteRays[i].gameObject.SetActiveRecursively(!inBool);
				}
			}
		}
	}
	
	public void setTimeOfDay(int hour) {
		setTimeOfDay(Time2Deg(hour));
	}
	
	private void setTimeOfDay(float timeOfDay) {
		// skybox blend
		Light tLight=Sun.GetComponent(typeof(Light)) as Light;
			
		float x;
		
		// In this path blend spans 90 degrees instead of sunCycle's 80, so 45 gives 0.5.
		if (timeOfDay <= 90 || timeOfDay >= 180 && timeOfDay < 270) {
			float x1;
			x1 = timeOfDay;
			if (timeOfDay > 180) {//subtracting 180 from the timeofday if it is neccessary to place the value in a range between 0 and 180
				x1 = timeOfDay - 180.0F;
				tLight.enabled = false;
				
			}else
			{
				tLight.enabled = true;
			}
			blend = x1 / 90.0F;
			
		}else if (timeOfDay > 90 && timeOfDay < 180) {
			x = timeOfDay;
			blend = (180.0F - x) / 90.0F;
			
			tLight.enabled = true;
			
		}
		
		else if (timeOfDay >= 270) {
			float x4 = timeOfDay - 180.0F;
			
			blend = (180.0F - x4) / 90.0F;
			
			tLight.enabled = false;
			
		}
		
		setLight(ref tLight, blend);
						
		terrain=Terrain.activeTerrain;
		if(terrain!=null && originalLightMap!=null) {
			terrain.terrainData.lightmap=originalLightMap;
		}
		if(terrain!=null) terrain.terrainData.wavingGrassTint=grassTint;

		
		// The night lights are gathered from the scene here, so setNightLights does nothing until
		// setTimeOfDay has run.
		UnityEngine.Object[] objs = UnityEngine.Object.FindObjectsOfType(typeof(LensFlare));
		if(objs!=null) {
			nightLites=new LensFlare[objs.Length];
			
			for (int i=0; i<objs.Length;i++) {
				nightLites[i]=objs[i] as LensFlare;
				if(nightLites[i]!=null) {
				nightLites[i].gameObject.SetActiveRecursively(false);
				nightLites[i].enabled=false;
				
				}
			}
		}

		objs = UnityEngine.Object.FindObjectsOfType(typeof(LineRenderer));
		if(objs!=null) {
			// The array has one slot per LineRenderer, but only those named "LITEvolumetric" are
			// filled. The rest stay null, and setNightLights skips them.
			liteRays=new LineRenderer[objs.Length];
			
			for (int i=0; i<objs.Length;i++) {
					if (objs[i].name.Equals("LITEvolumetric")) {
					liteRays[i]=objs[i] as LineRenderer;
					if(liteRays[i]!=null) {
						liteRays[i].gameObject.SetActiveRecursively(false);
					}
				}				
			}
		}
		
		// This sets currentSkyBox, which the next line needs.
		initLightMap(timeOfDay);
		currentSkyBox.SetFloat("_Blend", blend);
	}
	
	void setMoons(bool On) {
		if(moons!=null) {
			for(int i=0;i<moons.Length;i++) {
				if(moons[i]!=null) {
					moons[i].active=On;
				}
			}
		}
	}
	
	/// <summary>
	/// This inverts Time2Deg: 90 degrees gives (180/360)*24 = 12.
	/// </summary>
	public float Deg2Time(float inDeg) {
		float x=inDeg+90.0f;

		x=ClampDegree(x);
		return ((x/360.0F)*24.0F);
	}
	
	/// <summary>
	/// Noon is 90 degrees and midnight 270. Hour 12 gives 180-90 = 90, hour 0 gives -90, which
	/// wraps to 270, and hour 11 gives 75.
	/// </summary>
	float Time2Deg(float hour) {
		float x=((hour/24.0F)*360.0F)-90.0F;
		
		return ClampDegree(x);
	}
	
	/// <summary>
	/// The result lies in 0..360 inclusive, so 360 stays 360 rather than becoming 0.
	/// </summary>
	float ClampDegree(float degree) {
		float x=degree;
		
		while(x>360) {
			x-=360;
		}
		while(x<0) {
			x+=360;
		}
		return x;
	}
	
	/// <summary>
	/// Bands by degree: above 314 lerp dawn to night, 179 to 314 night, 134 to 179 lerp night to
	/// dusk, 44 to 134 noon, 0 to 44 lerp dawn to noon. Negative input gets noon.
	/// </summary>
	Color getAmbient(float timeOfDay, float inFactor) {
		if (timeOfDay > 314) {
			return Color.Lerp(Ambient_Dawn, Ambient_Night, inFactor);
		} else if (timeOfDay > 179) {
			return Ambient_Night;
		} else if (timeOfDay > 134) {
			return Color.Lerp(Ambient_Night, Ambient_Dusk, inFactor);
		} else if (timeOfDay > 44) {
			return Ambient_Noon;
		} else if (timeOfDay > -0.1f) {
			return Color.Lerp(Ambient_Dawn, Ambient_Noon, inFactor);
		}
		return Ambient_Noon;
	}
	
	/// <summary>
	/// This picks the band at or below the given degree. setupLightMap reacts only at the exact
	/// band degrees.
	/// </summary>
	void initLightMap(float timeOfDay) {
		Color clr;
		if (timeOfDay > 180) {
			setNightLights(true);
			setEnvLight(timeOfDay, blend, false);
			if(terrain) {
				clr = grassTint * 0.1f;
				clr.a = 1;
				terrain.terrainData.wavingGrassTint = clr;
			}
			
			RenderSettings.ambientLight = getAmbient(timeOfDay, blend) * .4f;
			RenderSettings.skybox = nightSkyBox;
			currentSkyBox = nightSkyBox;
			setMoons(true);
		} else {
			setNightLights(false);
			setEnvLight(timeOfDay, blend, true);
	
			RenderSettings.skybox = daySkyBox;
			currentSkyBox = daySkyBox;
			setMoons(false);
		}
		
		currentSkyBox.SetFloat("_Blend", blend);
		
		if (originalLightMap == null) {
			return;
		}
		int iTimeOfDay = (int)timeOfDay;
		
		if (iTimeOfDay >= 184) //setup a night map of gravestones
		{
			loadLightMap("night");
			
		} else if (iTimeOfDay >= 180) // setup a gravestone night -> day map
		{
			loadLightMap("180");
			
		} else if (iTimeOfDay >= 160) // setup a sunset map
		{
			loadLightMap("160");
			
		} else if (iTimeOfDay >= 140) // setup a sunset map
		{
			loadLightMap("140");
			
		} else if (iTimeOfDay >= 130) // setup a sunset map
		{
			loadLightMap("130");
			
		} else if (iTimeOfDay >= 120) // setup a sunset map
		{
			loadLightMap("120");
			
		} else if (iTimeOfDay >= 100) // setup a dusk map
		{
			loadLightMap("100");
			
		} else if (iTimeOfDay >= 90) // no lightmap being used during noon
		{
			terrain.terrainData.lightmap = originalLightMap;
			
		} else if (iTimeOfDay >= 80) // setup a dawn map
		{
			loadLightMap("80");
			
		} else if (iTimeOfDay >= 60) // setup a sunrise map
		{
			loadLightMap("60");
			
		} else if (iTimeOfDay >= 50) // setup a sunrise map
		{
			loadLightMap("50");
			
		} else if (iTimeOfDay >= 40) // setup a sunrise map
		{
			loadLightMap("40");
			
		} else if (iTimeOfDay >= 20) // setup a night -> day map
		{
			loadLightMap("20");
			
		} else // setup a gravestone night -> day map
		{
			loadLightMap("0");
			
		}
	}
	
	
	void setupLightMap(float timeOfDay) {
		if (originalLightMap == null) {
			return;
		}
		
		int iTimeOfDay = (int)timeOfDay;
		
		switch(iTimeOfDay) {
		case 0:		// setup a gravestone night -> day map
			loadLightMap("" + 0);
			break;
		case 20: 	// setup a night -> day map
			loadLightMap("" + 20);
			break;
		case 40: 	// setup a sunrise map
			loadLightMap("" + 40);
			break;
		case 50:	// setup a sunrise map
			loadLightMap("" + 50);
			break;
		case 60:	// setup a sunrise map
			loadLightMap("" + 60);
			break;
		case 80:	// setup a dawn map
			loadLightMap("" + 80);
			break;
		case 90: 	// no lightmap being used during noon (just assign orig)
			if(terrain != null) terrain.terrainData.lightmap = originalLightMap;
			break;
		case 100:	// setup a dusk map
			loadLightMap("" + 100);
			break;
		case 120:	// setup a sunset map
			loadLightMap("" + 120);
			break;
		case 130:	// setup a sunset map
			loadLightMap("" + 130);
			break;
		case 140:	// setup a sunset map
			loadLightMap("" + 140);
			break;
		case 160: 	// setup a sunset map
			loadLightMap("" + 160);
			break;
		case 180: 	// setup a gravestone night -> day map
			loadLightMap("" + 180);
			break;
		case 184: 	// setup a night map of gravestones
			loadLightMap("" + "night");
			break;
		}
	}
	
	void setLight(ref Light lite, float inFactor) {
		float x=inFactor;
		// Brightness never drops below 0.1, so the light is never fully black while enabled.
		if (x < .1f) x = .1f;
		Color color0 = Color.white * x;
		color0.a = 1f;
		lite.color = color0;

	}
	
	void setEnvLight(float timeOfDay, float inFactor, bool liteEnabled) {
		if (liteEnabled) {
			float x=inFactor;
			if (x < .1f) x = .1f;
			if(terrain!=null) {
				Color color0 = grassTint * x;
				color0.a = 1f;
				terrain.terrainData.wavingGrassTint = color0;
			}
			// The floor of 0.1 applies to the grass tint, and the fog colour is also capped at
			// 0.75 of the scene's starting fog colour.
			if (x > .75f) x = .75f;
			RenderSettings.fogColor = fogClr*x;
			RenderSettings.ambientLight = getAmbient(timeOfDay, .5f) * .4f;
		} else {
			RenderSettings.fogColor = Color.black;
			RenderSettings.ambientLight = getAmbient(timeOfDay, .5f) * .4f;
		}
	}

	/// <summary>
	/// This wraps only a single step past either end, which is enough for the 1-degree steps in
	/// sunCycle: 361 becomes 0.
	/// </summary>
	float ClampAngle(float angle) {
		if (angle < (0f))
			angle = 360f;
		else if (angle > 360f)
			angle = 0f;
		return angle;
	}
	
	
	//light map "lm"+name of this level: from the texture cache, else through the colour queue (OnResponse), one at a time
	void loadLightMap(string name) {
		if(originalLightMap == null) return;
		currentLightMapName = name;
		// Only one threaded load runs at a time: while aSoft.tex is set, a request just records
		// currentLightMapName, and sunCycle retries it once the terrain lightmap name stops
		// matching "lm"+name+"_RemoveMe".
		if(aSoft.tex != null || checkTextureCache(Application.loadedLevelName + "_lm" + name, name)) return;
		aSoft.mtype = Application.loadedLevelName;
		aSoft.clrCnt = 0;
		aSoft.mask = new Texture2D[0];
		aSoft.clr = new Color[0];
		aSoft.mixIt = new int[0];
		aSoft.origTex = originalLightMap;
		aSoft.tex = tt.newTexture2D(gameObject, originalLightMap.width, originalLightMap.height, false);
		// sunCycle matches against this name to tell whether the wanted lightmap is already on the
		// terrain, so the "lm" prefix and "_RemoveMe" suffix must stay in step with the checks
		// there.
		aSoft.tex.name = "lm" + name + "_RemoveMe";
		aSoft.On_Response = OnResponse;
		tt.loadThreadedTexture(ref aSoft, "lm" + name);
	}
	
	/// <summary>
	/// This swaps in the finished texture and releases the previous one through the tracker; the
	/// terrain only gets it while this component is enabled.
	/// </summary>
	void OnResponse(int textureID) {
		if(currentLightMap!=null) tt.removeTexture2D(currentLightMap);
		currentLightMap=null;		
		
		currentLightMap=aSoft.tex;
		aSoft.tex=null;
		if(enabled) terrain.terrainData.lightmap = currentLightMap;
	}
	
	bool checkTextureCache(string LMName, string degree) {
		int size = getTextureCacheSize(LMName, 0);
		if (size > 0) {
			
			if(currentLightMap!=null) tt.removeTexture2D(currentLightMap);
			currentLightMap=null;
			
			byte[] data = new byte[size];
			// The array is pinned so the native reader can write straight into it; it is freed
			// right after the call, before LoadImage reads the bytes.
			GCHandle pinnedArray = GCHandle.Alloc(data, GCHandleType.Pinned);
			readTextureCache(LMName, size, 0, pinnedArray.AddrOfPinnedObject());
			pinnedArray.Free();
			
			currentLightMap = tt.newTexture2D(gameObject, originalLightMap.width, originalLightMap.height, false);
			// LoadImage replaces the texture's contents and size with the decoded image, so the
			// width and height given above only serve as a starting size.
			currentLightMap.LoadImage(data);
			currentLightMap.name="lm"+degree+"_RemoveMe";
			terrain.terrainData.lightmap = currentLightMap;
			// Clearing the name on a cache hit stops sunCycle from asking for the same map again.
			currentLightMapName=null;
			return true;
		}
		return false;
	}
}
