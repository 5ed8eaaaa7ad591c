// The story's levels where the game's own moves lead (Story Mode enters adobe_inside; its doors, triggers and portals lead
// on): one of each move between levels and world trigger, with the inspector values their code reads, and the maps.
// A level's spawn point is its start, facing +z; each object stands in its own lane (x = 0, ±8, ±16 …) a few metres
// ahead, so a player who walks sideways along the spawn's line and then ahead meets that one only.
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>The world map's areas in worldMapGUI.KE_AREA's order: each area's level and the spawn point there.</summary>
		public static readonly string[] AreaLevels = { "forest", "graveyard", "cove", "adobe_inside", "inn_inside", "cathedral_inside", "acadamy", "krystal_kavern", "kreation" };
		public static readonly string[] AreaSpawns = { "forestSpawn", "graveSpawn", "spawnPointCove2", "adobeSpawn", "spawnPointInn2", "cathedralSpawn2", "acadamySpawn", "kavernSpawn", "kreationSpawn" };

		/// <summary>The world map's areas; the level's world objects and the nav map (its camera and frame).</summary>
		static void World(string level)
		{
			GameObject cam = GameObject.Find("Player_Camera");
			var map = (worldMapGUI)cam.GetComponent(typeof(worldMapGUI));
			int n = AreaLevels.Length;
			map.mapSegs = new Texture2D[n]; map.mapSegsRects = new Rect[n]; map.mapSegsLoadScreens = new Texture2D[n];
			map.mapSegsLevels = AreaLevels; map.mapSegsSpawnPoints = AreaSpawns;
			for (int i = 0; i < n; i++)
			{
				string area = ((worldMapGUI.KE_AREA)i).ToString();
				map.mapSegs[i] = Tex("seg_" + area, 64, 64);
				map.mapSegsRects[i] = new Rect(64 + 100 * i, 300, 64, 64);
				map.mapSegsLoadScreens[i] = Tex("load_" + area, 512, 256);
			}
			switch (level)
			{
				case "adobe_inside": Adobe(); break;
				case "forest": Forest(); break;
				case "graveyard": Graveyard(); break;
				case "inn_inside": ToLevel("toForest", 8, 5, "forest", "forestSpawn"); break;
				default: return;
			}
			((mapTexture)cam.AddComponent(typeof(mapTexture))).mapTex = Tex("mapTex", 256, 256);	// the nav map (N) of these levels
			Obj("MapCamera", typeof(Camera));
			Obj("CompassCamera", typeof(Camera)); Obj("compassNeedle", typeof(compass));	// the needle the compass camera shows under the map
		}

		/// <summary>The house Story Mode begins in.</summary>
		static void Adobe()
		{
			Obj("adobeSpawn", 0, -4, false);
			Door(0, 8);	// beyond the action key's reach (6.5 m) from the spawn point
			portal gate = Portal("forestGate", 48, 6, "forest", "forestSpawn");
			gate.id = 3; gate.LevelName = "adobe_inside"; gate.spawnPoint = Obj("gateSpawn", 48, 2, false);
			var key = (portkey)Obj("portKey", 8, 3, false, typeof(BoxCollider), typeof(portkey)).GetComponent(typeof(portkey));
			key.tag = "portkey"; key.levelName = "cove"; key.spawnerName = "spawnPointCove2"; key.keyImage = EngineHost.Prefab("keyGlow", null);
			Trig<saveTrig>("saveShrine", -16, 5).spawnPoint = Obj("spawnPointShrine", -16, 3, false);
			var warp = Trig<doorWarpTrig>("stairDoor", 24, 5, "doorSpawn");
			warp.destDoorSpawner = Obj("upstairs", 24, 20, false);
			GameObject lever = Obj("lever", -24, 4, false, typeof(BoxCollider), typeof(AudioSource), typeof(leaver));
			lever.tag = "leaver";
			((Behaviour)Under(Obj("handle", -24, 4, false, typeof(RotateObject)), lever).GetComponent(typeof(RotateObject))).enabled = false;
			GameObject portcullis = Obj("portcullis", -24, 10, false, typeof(AudioSource), typeof(TimedDelete));
			var td = (TimedDelete)portcullis.GetComponent(typeof(TimedDelete));
			td.enabled = false; td.paused = true; td.timeOut = 0.5f;
			((leaver)lever.GetComponent(typeof(leaver))).Door = portcullis;
			// the key and its locks: the gold key (a kinematic body) is carried off when walked into; the chains break when it
			// touches their lock; the key gate opens its door and takes the bars and the key away when the player walks in with it
			var goldKey = Trig<isKeyTrigger>("goldKey", 32, 4);
			goldKey.mountName = "r_hand_mount";
			((Rigidbody)goldKey.gameObject.AddComponent(typeof(Rigidbody))).isKinematic = true;
			var chain = Trig<breakTrig>("chainLock", 35, 8);
			chain.theKey = goldKey.gameObject; chain.offObjs = new[] { Obj("chains", 35, 9, false) }; chain.particleFXs = new[] { Obj("sparks", 35, 9, false) };
			var gate2 = Trig<keyTrigger>("keyGate", 32, 12);
			gate2.theKey = goldKey.gameObject; gate2.theDoor = Off(Obj("keyDoor", 32, 14, false)); gate2.offObject = new[] { Obj("bars", 32, 13, false) };
			// indoors it is always dark (shadowTrigger reads "_inside"): the lamp darkened, and whoever stands in the shade
			Trig<shadowTrigger>("shade", -32, 6, null, 4).darkObjects = new[] { Lit("lampPost", -30, 8) };
			// the rooms the area shows while the player is inside, the roof it hides, the door it closes when he leaves
			var area = Trig<areaTrigger>("house", 40, 8, null, 4);
			area.areagroups = new[] { Obj("room", 40, 8, false) }; area.offAreaGroups = new[] { Off(Obj("roof", 40, 8, false)) };
			area.doors = new[] { Obj("houseDoor", 40, 11, false, typeof(BoxCollider), typeof(doorObject)) };
			area.doors[0].tag = "door";
			area.maxTime = 0.2f;
			Trig<shareTrigger>("sharedChest", -40, 5);
			// a chair (sat on with the action key from within 1.5 m) facing the spawn point, and beyond it the offering bowl, which
			// gives for each krajule offered a krajule and two apples, each worth the krajules offered
			var chair = Trig<furnObject>("chair", 16, 4, "furn", 1);
			chair.furnAnim = KWASEngine.KE_ANIMATIONINDEX.KE_sit_chair; chair.transform.rotation = Quaternion.Euler(0, 180, 0);
			var bowl = Trig<offeringBowl>("bowl", 16, 12, "offeringBowl", 1);
			bowl.prefab = new[] { Prefab("worldinventory/krajules"), Prefab("worldinventory/apple") }; bowl.qty = new[] { 1, 2 };
			bowl.krajules = Tex("krajulesTex", 64, 64);
			bowl.plusMinus = new[] { Tex("minus", 32, 32), Tex("minusOver", 32, 32), Tex("plus", 32, 32), Tex("plusOver", 32, 32) };
		}

		/// <summary>The forest, behind the house's door and gate: the way back, on to the inn and the graveyard, the outdoor
		/// triggers, scene 2 of the story, a cut scene, a realm's jewel and the summoning circle.</summary>
		static void Forest()
		{
			Obj("forestSpawn", 0, 0, false);
			Door(0, 8);	// beyond the action key's reach (6.5 m) from the spawn point
			Portal("basePortal", -8, 6, "", "").isBasePortal = true;	// leads to the last gate used
			ToLevel("toInn", 8, 5, "inn_inside", "spawnPointInn2");
			ToLevel("toGraveyard", -16, 5, "graveyard", "graveSpawn");
			Trig<respawnTrig>("cliffEdge", 16, 6, null, 4).respawnAt = Obj("respawnHere", 16, 1, false);
			Trig<damageTrig>("fire", 24, 5);	// a tenth of the health, its code's own
			var spring = Trig<damageTrig>("spring", 32, 5);
			spring.damagePercent = 0.2f; spring.isHealer = true;
			Trig<propellerTrig>("propeller", -24, 5).power = 3;
			// the pool drains once the two boulders that block it are broken
			var drain = Trig<drainTrig>("pool", -32, 8, null, 4);
			drain.blockers = new[] { Boulder("boulder1", -33, 7), Boulder("boulder2", -31, 7) };
			drain.emitters = new ParticleEmitter[2];
			for (int i = 0; i < 2; i++) drain.emitters[i] = (ParticleEmitter)Obj("bubbles" + i, -32, 8, false, typeof(ParticleEmitter), typeof(ParticleAnimator), typeof(ParticleRenderer)).GetComponent(typeof(ParticleEmitter));
			drain.turnOnObjs = new[] { Off(Obj("spillway", -32, 12, false)) };
			// the bridge comes when the two bones lying before it are picked up
			var bridge = (keyDropObj)Obj("boneGate", 40, 10, false, typeof(keyDropObj)).GetComponent(typeof(keyDropObj));
			bridge.theKeys = new[] { Lying("bone", 40, 3, 1), Lying("bone", 40, 4, 1) };
			bridge.destroyObject = true; bridge.activateObjs = new[] { Off(Obj("bridge", 40, 12, false)) }; bridge.particleFXs = new[] { Obj("glow", 40, 10, false) };
			// scene 2 of the story: walking to the pool gives its first act (its mark shows over the pool), which draining the pool
			// completes; the bridge's gate completes the second
			var step = Trig<sceneActTrig>("toThePool", -32, 3);
			step.scene = drain.scene = 2; step.act = drain.act = 1;
			(step.watchMR = (MeshRenderer)Obj("questMark", -32, 8, false, typeof(MeshRenderer)).GetComponent(typeof(MeshRenderer))).enabled = false;
			var done = (QuestComplete)bridge.gameObject.AddComponent(typeof(QuestComplete));
			done.scene = 2; done.act = 2;
			var wall = (breakableWall)Obj("ruinWall", -40, 6, false, typeof(BoxCollider), typeof(breakableWall)).GetComponent(typeof(breakableWall));
			Art(wall);
			Under(Obj("stone", -40, 6, false, typeof(BoxCollider), typeof(Rigidbody)), wall.gameObject);
			// the altar's cut scene: the player hides while an actor in his place bows and prays, seen from the scene's camera
			var cut = Trig<animSeqTrig>("altar", -48, 5);
			cut.mainCamera = GameObject.Find("Player_Camera"); cut.trigCam = Obj("cutCam", -44, 1, false); cut.trigCam.transform.position += 3 * Vector3.up; cut.hiddingPos = Obj("hideHere", -48, 60, false); cut.offObj = Obj("altarStone", -48, 6, false);
			cut.sceneActor = Actor("dorberaActor", null, new Vector3(-48, 0, 40), "dorbera", new[] { "idle", "bow", "pray" }).gameObject;
			cut.animNum = new[] { 1, 2 }; cut.animMix = new bool[2]; cut.yieldDuration = new[] { 1f, 1f };
			// a jewel of the light realm to pick up, the wizard's book (KaRa) that takes the realm from the pack, and the realm's
			// marker, which goes once the realm is the player's, and the gate it keeps
			GameObject jewel = Obj("light", 56, 3, false, typeof(BoxCollider), typeof(pickup), typeof(KaRaJules));
			jewel.tag = "karajule"; jewel.transform.position += Vector3.up;
			var book = (GameObject)Object.Instantiate(((IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect))).KaRa);
			book.name = "KaRa"; book.tag = "questObject"; book.transform.position = new Vector3(56, 1, 9);
			var lightGate = (keyDropObj)Obj("lightGate", 56, 22, false, typeof(keyDropObj)).GetComponent(typeof(keyDropObj));
			lightGate.theKeys = new[] { Obj("light", 56, 20, false, typeof(KaRaJules)) }; lightGate.destroyObject = true;
			// the summoning circle: with a bone in the pack the dead come and build their gateway to the graveyard; scene 2's third
			// act, after the bridge's bones (it goes once the player is past it)
			var circle = Trig<LOD_SummonTrig>("summonCircle", 48, 6);
			circle.scene = 2; circle.act = 3;
			circle.levelName = "graveyard"; circle.spawnerName = "graveSpawn"; circle.levelMusic = GameObject.Find("levelMusic"); circle.restartMusicIn = 3;
			circle.LOD_Summoner = EngineHost.Prefab("LOD_Summoner", g =>
			{
				g.AddComponent(typeof(AudioSource));
				var lga = (LOD_GatewayActivate)Under(Obj("builder", 0, 0, false, typeof(AudioSource), typeof(LOD_GatewayActivate)), g).GetComponent(typeof(LOD_GatewayActivate));
				lga.gateway = EngineHost.Prefab("LOD_gateway", gw => Under(ToLevel("gate", 0, 0, "", "").gameObject, gw));
				lga.flames = EngineHost.Prefab("flames", null); lga.startDelay = 1; lga.timeToBuild = 0.5f;
			});
		}

		/// <summary>The graveyard: night falls inside it; the way back to the forest.</summary>
		static void Graveyard()
		{
			Obj("graveSpawn", 0, 0, false);
			Obj("Terrain Sun Light", typeof(Light));
			RenderSettings.skybox = new Material(Shader.Find("Skybox/Blended"));	// the graveyard's sky, which night blends
			var night = Trig<graveyardTrigger>("graves", 0, 8, null, 4);
			night.moons = new[] { Off(Obj("moon0", 0, 8, false)), Off(Obj("moon1", 0, 8, false)), Off(Obj("moon2", 0, 8, false)) };
			night.fadeSpeed = 0.2f;
			ToLevel("toForest", -8, 5, "forest", "forestSpawn");
		}

		/// <summary>A door of the house and the forest: the action key takes the player to the other level's spawn point.</summary>
		static void Door(float x, float z)
		{
			var d = (doorObject)Obj("door", x, z, false, typeof(BoxCollider), typeof(doorObject)).GetComponent(typeof(doorObject));
			d.tag = "door";
			d.levelNames = new[] { "adobe_inside", "forest" };
			d.spawnNames = new[] { "adobeSpawn", "forestSpawn" };
			d.loadingScreenImage = new[] { Tex("adobeDoorImage", 512, 256), Tex("forestDoorImage", 512, 256) };
			d.transform.position += Vector3.up;	// its middle at the player's height, where a click finds it
		}

		/// <summary>A portal with its on and off looks and the level trigger inside it.</summary>
		static portal Portal(string name, float x, float z, string level, string spawn)
		{
			GameObject go = Obj(name, x, z, false, typeof(portal));
			var p = (portal)go.GetComponent(typeof(portal));
			p.portal_On = Under(Obj(name + "On", x, z, false, typeof(MeshFilter)), go);
			p.portal_Off = Under(Obj(name + "Off", x, z, false), go);
			Under(ToLevel(name + "Trig", x, z, level, spawn).gameObject, go);
			return p;
		}

		/// <summary>A level trigger: walking in takes the player to the level's spawn point.</summary>
		static LoadLevelTrig ToLevel(string name, float x, float z, string level, string spawn)
		{
			var t = Trig<LoadLevelTrig>(name, x, z);
			t.levelName = level; t.spawnerName = spawn;
			return t;
		}

		/// <summary>A trigger box (2 m, or that wide) standing on the ground at x, z.</summary>
		static T Trig<T>(string name, float x, float z, string tag = null, float width = 2, bool art = false) where T : Component
		{
			T t = Trig<T>(name, new Vector3(x, 1, z), new Vector3(width, 2, width), art);
			if (tag != null) t.tag = tag;
			return t;
		}

		/// <summary>A trigger box of that size at a place, with its behaviour (their art filled in if art).</summary>
		static T Trig<T>(string name, Vector3 at, Vector3 size, bool art = false) where T : Component
		{
			GameObject go = Obj(name, null, at, art, typeof(BoxCollider), typeof(T));
			var box = (BoxCollider)go.collider;
			box.isTrigger = true;
			box.size = size;
			return (T)go.GetComponent(typeof(T));
		}

		/// <summary>The child, put under the parent where it stands.</summary>
		static GameObject Under(GameObject child, GameObject parent) { child.transform.parent = parent.transform; return child; }
		static GameObject Off(GameObject go) { go.SetActive(false); return go; }
		static GameObject Lit(string name, float x, float z)
		{
			GameObject go = Obj(name, x, z, false, typeof(MeshRenderer));
			go.renderer.material = new Material(Shader.Find("Diffuse"));
			return go;
		}
		static GameObject Boulder(string name, float x, float z)
		{
			GameObject go = Obj(name, x, z, false, typeof(BoxCollider), typeof(BreakableFX));
			((BreakableFX)go.GetComponent(typeof(BreakableFX))).solid = Under(Obj(name + "Solid", x, z, false, typeof(MeshFilter)), go);
			return go;
		}
	}
}
