using System;
using System.IO;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests
{
	// The world's triggers and objects: each put into the first level as the level's scene would hold it (a trigger box
	// with its inspector values) and reached as the game reaches it: the player entering, the action key (Tab), time passing.
	public class WorldTests : GameTest, IDisposable
	{
		public new void Dispose() { File.WriteAllLines("/tmp/world-log-" + Guid.NewGuid().ToString("N").Substring(0, 6) + ".txt", EngineHost.LogLines(0)); base.Dispose(); }	// DEBUG
		static GameObject Player { get { return GameObject.FindWithTag("Player"); } }
		static IxleniaSelect Ks { get { return (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect)); } }
		static Inventory Inv { get { return (Inventory)GameObject.Find("InventoryCam").GetComponent(typeof(Inventory)); } }
		static Vector3 Ahead(float metres) { return Player.transform.position + Player.transform.forward * metres; }

		// Story mode from the start, behind the key: the first level with the player at its spawn point.
		void InLevel(Action<string> scene = null)
		{
			Action<string> load = EngineHost.SceneLoader;
			if (scene != null) EngineHost.SceneLoader = level => { load(level); scene(level); };
			Do("wait 6", "click play", "wait 2", "press Space", "frames 2", "click English", "wait 1.5");
			Transform s = GameObject.Find("_PlayerSelectSpawner").transform;
			Ks.spawnTemp(0, s.position, s.rotation);
			Do("move 666 210", "click 666 210", "frames 2", "click Story Mode", "wait 1.1");
			for (int i = 0; i < 60 && !Player; i++) Do("frames 1");
			EngineHost.Send(Ks.gameObject, "OnLevelWasLoaded", 0);	// TODO lead: the engine's message after a load (the stand-in does not send it)
			EngineHost.Send(Player, "loadMesh", null);
			EngineHost.Send(Player, "OnBecameVisible", null);
			if (!Inv.audio) Inv.gameObject.AddComponent(typeof(AudioSource));	// TODO lead: the pick-up sound on "InventoryCam"
			Do("wait 1");
			if (Drawn("Name:")) Do("click Yes", "frames 1");	// the character without a name is asked for one
		}

		static void At(Vector3 p) { Vector3 d = Player.transform.position - p; Assert.True(Mathf.Abs(d.x) < 0.01f && Mathf.Abs(d.z) < 0.01f, "player at " + Player.transform.position); }

		// An object of the level built as its scene file would hold it: Awake/OnEnable run after the values are set, Start
		// in the next frame.
		static T Put<T>(string name, Vector3 at, Action<T> set = null, string tag = null) where T : Component
		{
			T c = null;
			EngineHost.Layout(() =>
			{
				GameObject go = Obj(name, at, tag);
				((Collider)go.AddComponent(typeof(BoxCollider))).isTrigger = true;
				c = (T)go.AddComponent(typeof(T));
				if (set != null) set(c);
			});
			EngineHost.Frame();	// Start runs before the first physics step
			return c;
		}

		static GameObject Obj(string name, Vector3 at = default(Vector3), string tag = null, bool active = true, params Type[] components)
		{
			var go = new GameObject(name);
			go.transform.position = at;
			if (tag != null) go.tag = tag;
			foreach (Type t in components) go.AddComponent(t);
			go.SetActive(active);
			return go;
		}

		static GameObject Rock() { GameObject r = null; EngineHost.Layout(() => r = Obj("rock", Vector3.zero, null, true, typeof(BoxCollider))); return r; }
		static void Enter(Component trigger, GameObject who) { EngineHost.Send(trigger.gameObject, "OnTriggerEnter", who.collider); }
		static void Exit(Component trigger, GameObject who) { EngineHost.Send(trigger.gameObject, "OnTriggerExit", who.collider); }

		// The items Resources.Load finds under worldinventory/, as the project's prefabs hold them: a pick-up with a body.
		static void Items()
		{
			Func<string, GameObject> scene = EngineHost.PrefabLoader;
			EngineHost.PrefabLoader = path => !path.StartsWith("worldinventory/") ? scene(path) : Item(path.Substring(15));
		}
		static GameObject Item(string name) { return EngineHost.Prefab(name, go => { go.tag = "item"; foreach (Type t in new[] { typeof(BoxCollider), typeof(Rigidbody), typeof(pickup) }) go.AddComponent(t); }); }
		static int Has(string item) { return Inv.getSlotQty(0, item, true); }
		void Earn(int krajules)	// krajules picked up ahead
		{
			EngineHost.Layout(() => { GameObject k = (GameObject)Object.Instantiate(Item("krajules")); k.transform.position = Ahead(1.5f); ((pickup)k.GetComponent(typeof(pickup))).qty = krajules; });
			Do("press Tab", "frames 2");
		}

		[Fact]
		public void AKillPlaneAHealerAndAPropellerActOnThePlayerButNotOnARock()
		{
			InLevel();
			GameObject rock = Rock(), back = null;
			EngineHost.Layout(() => back = Obj("respawnHere", new Vector3(5, 0, 5)));
			var plane = Put<respawnTrig>("killPlane", new Vector3(0, -20, 0), t => t.respawnAt = back);
			Player.transform.position = rock.transform.position = new Vector3(0, -20, 0);
			Enter(plane, Player);
			Enter(plane, rock);
			Assert.Equal(new Vector3(5, 0, 5), Player.transform.position);
			Assert.Equal(-20f, rock.transform.position.y);

			var fire = Put<damageTrig>("fire", Vector3.zero, t => t.damagePercent = 0.4f);
			var spring = Put<damageTrig>("spring", Vector3.zero, t => { t.damagePercent = 0.2f; t.isHealer = true; });
			Enter(fire, Player);
			Do("frames 1");
			Enter(spring, Player);
			Do("move 40 120", "frames 1");
			Assert.True(Drawn(" 60 / 75"));	// 75 - 30 + 15

			var pad = Put<propellerTrig>("propeller", Player.transform.position, t => t.power = 3);
			float y = Player.transform.position.y;
			Enter(pad, rock);
			Do("frames 10");
			Assert.Equal(y, Player.transform.position.y, 2);
			Enter(pad, Player);
			Do("frames 10");
			Assert.True(Player.transform.position.y > y + 0.5f);
		}

		[Fact]
		public void ASavePointSavesItsSpawnPointWhenThePlayerEnters()
		{
			InLevel();
			GameObject spawn = null;
			EngineHost.Layout(() => spawn = Obj("spawnPointShrine", Ahead(2)));
			var save = Put<saveTrig>("saveShrine", Ahead(2), t => t.spawnPoint = spawn);
			Enter(save, Rock());
			Do("frames 1");
			Assert.DoesNotContain("spawnPointShrine", File.ReadAllText("ixlenias.kdf"));
			Enter(save, Player);
			Do("frames 1");
			Assert.Contains("spawnPointShrine", File.ReadAllText("ixlenias.kdf"));
		}

		[Fact]
		public void ADoorWarpAndAShopExitMoveThePlayerWithinTheLevel()
		{
			InLevel();
			GameObject dest = null, dest2 = null;
			EngineHost.Layout(() => { dest = Obj("upstairs", new Vector3(10, 0, 10)); dest2 = Obj("cellar", new Vector3(-10, 0, 10)); });
			Put<doorWarpTrig>("stairDoor", Ahead(3), t => t.destDoorSpawner = dest, "doorSpawn");
			Do("press Tab", "frames 1");	// the action key on the door ahead
			At(dest.transform.position);
			var hatch = Put<doorWarpTrig>("hatch", Vector3.zero, t => { t.destDoorSpawner = dest2; t.useShopFX = true; t.loadingScreen = Example.Scenes.Tex("cellarImage", 256, 256); });
			Enter(hatch, Rock());
			Enter(hatch, Player);
			Do("wait 0.3");
			At(dest.transform.position);	// the fade first
			Assert.NotNull(GameObject.Find("shopFX"));
			Do("wait 0.3");
			At(dest2.transform.position);
			var shopDoor = Put<shopTrig>("shopExit", Vector3.zero, t => t.playerPos = new Vector3(3, 0, 3));
			GameObject rock = Rock();
			Enter(shopDoor, rock);
			Enter(shopDoor, Player);
			Do("wait 0.5");
			At(new Vector3(3, 0, 3));
			Assert.Equal(Vector3.zero, rock.transform.position);
		}

		[Fact]
		public void TheKeyBreaksTheChainsThePlayerOpensTheKeyDoorAndCarriesTheKey()
		{
			InLevel();
			GameObject chains = null, chains2 = null, sparks = null, sparks2 = null, key = null, door = null, bars = null, bars2 = null;
			EngineHost.Layout(() =>
			{
				chains = Obj("chains"); chains2 = Obj("chains2", Vector3.zero, null, false); sparks = Obj("sparks"); sparks2 = Obj("sparks2");
				key = Obj("crystalKey", Vector3.zero, null, true, typeof(BoxCollider)); door = Obj("keyDoor", Vector3.zero, null, false); bars = Obj("bars"); bars2 = Obj("bars2");
			});
			var lockTrig = Put<breakTrig>("chainLock", Vector3.zero, t => { t.theKey = key; t.offObjs = new[] { chains, chains2 }; t.particleFXs = new[] { sparks, sparks2 }; });
			Assert.True(chains2.activeSelf && !sparks.activeSelf && !sparks2.activeSelf);	// chained, no sparks
			Enter(lockTrig, Player);
			Assert.True(chains.activeSelf);
			Enter(lockTrig, key);
			Assert.False(chains.activeSelf || chains2.activeSelf);
			Assert.True(sparks.activeSelf && sparks2.activeSelf);

			var gate = Put<keyTrigger>("keyGate", Vector3.zero, t => { t.theKey = key; t.theDoor = door; t.offObject = new[] { bars, bars2 }; });
			Enter(gate, Rock());
			Enter(gate, key);
			Assert.False(door.activeSelf);
			Enter(gate, Player);	// with the key
			Assert.True(door.activeSelf);
			Assert.False(bars.activeSelf || bars2.activeSelf || key.activeSelf);

			var carried = Put<isKeyTrigger>("goldKey", Ahead(1), t => t.mountName = "r_hand_mount");
			Enter(carried, Rock());
			Assert.Null(carried.transform.parent);
			Enter(carried, Player);
			Assert.Same(Player.transform, carried.transform.parent);
			Do("hold W", "wait 0.5", "release W");
			Assert.True(Vector3.Distance(carried.transform.position, Player.transform.position) < 0.01f);
		}

		// The realms book: the KaRa prefab that KaRa_hasRealm and checkRealms read, as the start screen's scene holds it on
		// "_PlayerSelect", and the level's book the player opens (a questObject named KaRa); each shows the realms owned.
		static GameObject KaRa(string name = "KaRa", string tag = null)
		{
			Action<GameObject> book = k =>
			{
				if (tag != null) k.tag = tag;
				GameObject light = Obj("light", Vector3.zero, null, false);
				light.transform.parent = k.transform;
				((kaRaRealmGrp)k.AddComponent(typeof(kaRaRealmGrp))).realmObjs = new[] { light };
				k.AddComponent(typeof(kaRaSpellGrps));
				GameObject c = Obj("KaRaCamera", Vector3.zero, null, true, typeof(Camera), typeof(FollowSpline));
				c.transform.parent = k.transform;
			};
			if (tag == null) return Ks.KaRa = EngineHost.Prefab(name, book);
			GameObject go = null;
			EngineHost.Layout(() => book(go = new GameObject(name)));
			return go;
		}

		[Fact]
		public void AStoryTriggerSetsTheQuestStepThatDrainingThePoolAndOpeningTheKeyGateComplete()
		{
			InLevel();
			KaRa();
			Items();
			int scene = Ks.gameScene + 1, level = Ks.getLevel(0);
			Do("frames 1");
			Assert.False(Drawn("hud_quest_flashers"));
			MeshRenderer mark = null;
			EngineHost.Layout(() => { mark = (MeshRenderer)Obj("questMark", Vector3.zero, null, true, typeof(MeshRenderer)).GetComponent(typeof(MeshRenderer)); mark.enabled = false; });
			var step = Put<sceneActTrig>("toThePool", Vector3.zero, t => { t.scene = scene; t.act = 3; t.watchMR = mark; });
			var past = Put<sceneActTrig>("pastStep", Vector3.zero, t => { t.scene = scene; t.act = 2; });
			Enter(step, Player);
			Do("frames 1");
			Assert.True(Ks.gameScene == scene && Ks.gameAct == 3 && mark.enabled && !step.gameObject.activeSelf);
			Assert.True(Drawn("hud_quest_flashers"));	// the quest icon flashes: a new step
			Enter(past, Player);
			Assert.True(Ks.gameAct == 3 && past.gameObject.activeSelf);	// the story does not go back

			GameObject b1 = null, b2 = null, spill = null, ripples = null, bridge = null, torch = null, glow = null;
			ParticleEmitter[] bubbles = new ParticleEmitter[2];
			EngineHost.Layout(() =>
			{
				b1 = Obj("boulder1", Vector3.zero, null, true, typeof(BoxCollider)); b2 = Obj("boulder2", Vector3.zero, null, true, typeof(BoxCollider));
				spill = Obj("spillway", Vector3.zero, null, false); ripples = Obj("ripples", Vector3.zero, null, false);
				bridge = Obj("bridge", Vector3.zero, null, false); torch = Obj("torch", Vector3.zero, null, false); glow = Obj("glow");
				for (int i = 0; i < 2; i++) bubbles[i] = (ParticleEmitter)Obj("bubbles" + i, Vector3.zero, null, true, typeof(ParticleEmitter), typeof(ParticleAnimator), typeof(ParticleRenderer)).GetComponent(typeof(ParticleEmitter));
			});
			var drain = Put<drainTrig>("drain", Vector3.zero, t => { t.blockers = new[] { b1, b2 }; t.emitters = bubbles; t.turnOnObjs = new[] { spill, ripples }; t.scene = scene; t.act = 3; });
			Exit(drain, Rock());
			Exit(drain, b1);
			Do("wait 2.5");
			Assert.False(spill.activeSelf);	// one boulder still blocks it
			Exit(drain, b2);
			Do("wait 3.5");
			Assert.True(spill.activeSelf && ripples.activeSelf);
			Assert.Equal(9f, bubbles[1].minEmission);	// the bubbles rise
			Assert.True(Ks.gameAct == 4 && Ks.getLevel(0) == level + 1);

			GameObject k1 = null, k2 = null;
			EngineHost.Layout(() => { (k1 = (GameObject)Object.Instantiate(Item("bone"))).transform.position = Ahead(2); (k2 = (GameObject)Object.Instantiate(Item("bone"))).transform.position = Ahead(3); });
			var gate = Put<keyDropObj>("keyGate", Ahead(5), t => { t.theKeys = new[] { k1, k2 }; t.destroyObject = true; t.activateObjs = new[] { bridge, torch }; t.particleFXs = new[] { glow }; var q = (QuestComplete)t.gameObject.AddComponent(typeof(QuestComplete)); q.scene = scene; q.act = 4; });
			Do("wait 2.5");
			Assert.False(glow.activeSelf || bridge.activeSelf);
			Do("press Tab", "frames 1");	// the player collects both key stones
			Assert.Equal(2, Has("bone"));
			Do("wait 2.5");
			Assert.True(glow.activeSelf && bridge.activeSelf && torch.activeSelf);
			Do("wait 2.5");
			Assert.True(gate == null);
			Assert.True(Ks.gameAct == 5 && Ks.getLevel(0) == level + 2);
		}

		[Fact]
		public void AKaRaJewelPickedUpMovesTheQuestOnAndOnceItsRealmIsOwnedItsMarkersGo()
		{
			InLevel();
			KaRa();
			int act = Ks.gameAct;
			var jewel = Put<KaRaJules>("light", Ahead(2), t => { t.scene = Ks.gameScene; t.act = act; t.gameObject.AddComponent(typeof(pickup)); }, "karajule");
			var marker = Put<KaRaJules>("light", new Vector3(20, 0, 20));
			Do("press Tab", "frames 1");
			Assert.True(jewel == null);
			Assert.Equal(act + 1, Ks.gameAct);
			Do("wait 2");
			Assert.False(marker == null);	// the realm is not yet the player's
			KaRa("KaRa", "questObject").transform.position = Ahead(2);
			Do("press Tab", "wait 2");
			Assert.True(marker == null);
			var gate = Put<keyDropObj>("lightGate", new Vector3(20, 0, 20), t => t.theKeys = new[] { Obj("light") });
			Do("wait 1");
			Assert.True(gate == null);
		}

		static Material Mat(Color c) { var m = new Material(Shader.Find("Diffuse")); m.color = c; return m; }
		static GameObject Body(string name, string tag, Color c)
		{
			GameObject go = Obj(name, Vector3.zero, tag, true, typeof(BoxCollider), typeof(MeshFilter), typeof(MeshRenderer));
			go.renderer.material = Mat(c);
			return go;
		}

		[Fact]
		public void TheGraveyardFallsToNightAndAShadowDarkensWhoeverStandsInItUntilTheyLeave()
		{
			InLevel();
			Color day = RenderSettings.ambientLight;
			GameObject[] moons = new GameObject[3];
			GameObject lamp = null, statue = null, troll = null, npc = null;
			EngineHost.Layout(() =>
			{
				Obj("Terrain Sun Light", Vector3.zero, null, true, typeof(Light));
				for (int i = 0; i < 3; i++) moons[i] = Obj("moon" + i, Vector3.zero, null, false);
				lamp = Body("lampPost", null, Color.white);
				statue = Body("statue", null, Color.white);
				troll = Body("troll", "Enemy", new Color(0.8f, 0.7f, 0.6f, 1));
				npc = Body("villager", "NPC", Color.white);
			});
			RenderSettings.skybox = Mat(Color.white);
			var grave = Put<graveyardTrigger>("graveyard", Vector3.zero, t => { t.moons = moons; t.fadeSpeed = 0.2f; });
			Enter(grave, Rock());
			Do("wait 1");
			Assert.Equal(day, RenderSettings.ambientLight);
			Enter(grave, Player);
			Do("wait 1");
			Assert.True(moons[2].activeSelf);
			Assert.Equal(day.r * 0.4f, RenderSettings.ambientLight.r, 2);
			Assert.Equal(350f, GameObject.Find("Player_Camera").camera.farClipPlane);
			Exit(grave, Player);
			Do("wait 1");
			Assert.False(moons[2].activeSelf);
			Assert.Equal(day, RenderSettings.ambientLight);
			RenderSettings.skybox = null;

			var shade = Put<shadowTrigger>("shade", Vector3.zero, t => t.darkObjects = new[] { lamp, statue });	// indoors ("_inside"): always dark
			Assert.Equal(0.5f, lamp.renderer.material.color.r, 2);
			Assert.Equal(0.5f, statue.renderer.material.color.r, 2);
			Enter(shade, troll);
			Enter(shade, npc);
			Assert.Equal(0.5f, troll.renderer.material.color.g, 2);
			Assert.Equal(0.5f, npc.renderer.material.color.g, 2);
			Exit(shade, troll);
			Exit(shade, npc);
			Assert.Equal(0.7f, troll.renderer.material.color.g, 2);	// its own colour back
			Assert.Equal(0.6f, npc.renderer.material.color.g, 2);	// a character's lit colour
			GameObject ghost = null;
			EngineHost.Layout(() => ghost = Body("shadowGhost", "NPC", Color.white));
			Enter(shade, ghost);
			Assert.Equal(1f, ghost.renderer.material.color.g, 2);
		}

		[Fact]
		public void AnAreaShowsItsRoomsWhileThePlayerIsInsideAndClosesItsDoorsWhenHeLeaves()
		{
			InLevel();
			GameObject room = null, hall = null, roof = null, eaves = null, door = null;
			EngineHost.Layout(() =>
			{
				room = Obj("room"); hall = Obj("hall"); roof = Obj("roof", Vector3.zero, null, false); eaves = Obj("eaves", Vector3.zero, null, false);
				door = Obj("door", Ahead(3), "door", true, typeof(BoxCollider), typeof(doorObject));
			});
			var area = Put<areaTrigger>("house", Vector3.zero, t => { t.areagroups = new[] { room, hall }; t.offAreaGroups = new[] { roof, eaves }; t.doors = new[] { door }; t.maxTime = 0.2f; });
			Do("wait 1.5");
			Assert.False(room.activeSelf || hall.activeSelf);	// hidden while the player is outside
			Assert.True(roof.activeSelf && eaves.activeSelf);
			Enter(area, Rock());
			Do("wait 0.5");
			Assert.False(room.activeSelf);
			Enter(area, Player);
			Do("press Tab", "wait 1");	// and opens the door ahead
			Assert.True(room.activeSelf && hall.activeSelf);
			Assert.False(roof.activeSelf || eaves.activeSelf);
			Assert.Equal(90f, door.transform.localEulerAngles.y, 1);
			Exit(area, Player);
			Do("wait 1");
			Assert.False(room.activeSelf || hall.activeSelf);
			Assert.True(roof.activeSelf && eaves.activeSelf);
			Assert.Equal(0f, door.transform.localEulerAngles.y, 1);
		}

		[Fact]
		public void ACutSceneHidesThePlayerWhileTheActorPlaysThenGivesThePlayerBackOnce()
		{
			InLevel();
			GameObject cam = GameObject.Find("Player_Camera"), shot = null, hide = null, actor = null, stone = null;
			EngineHost.Layout(() =>
			{
				shot = Obj("cutCam", new Vector3(4, 3, -4)); hide = Obj("hideHere", new Vector3(50, 0, 50)); stone = Obj("altarStone");
				actor = Obj("dorberaActor", new Vector3(30, 0, 30), null, true, typeof(MeshFilter), typeof(MeshRenderer), typeof(KWASAni));
				var a = (KWASAni)actor.GetComponent(typeof(KWASAni));
				a.kmfPath = "kmf/"; a.kmfFile = "dorbera"; a.kafPath = "kaf/"; a.kafFiles = new[] { "idle", "bow", "pray" };
			});
			EngineHost.Send(actor, "init", null);	// what the key lets run
			Vector3 start = Player.transform.position;
			var scene = Put<animSeqTrig>("altar", Vector3.zero, t => { t.mainCamera = cam; t.trigCam = shot; t.hiddingPos = hide; t.sceneActor = actor; t.offObj = stone; t.animNum = new[] { 1, 2 }; t.animMix = new bool[2]; t.yieldDuration = new[] { 1f, 1f }; });
			Enter(scene, Rock());
			Assert.False(scene.getHasTrigger());
			Enter(scene, Player);
			Do("wait 0.5");
			At(hide.transform.position);
			Assert.Equal(start, actor.transform.position);
			Assert.Equal(shot.transform.position, cam.transform.position);
			Assert.Equal(1, ((KWASAni)actor.GetComponent(typeof(KWASAni))).getAniIdx());
			Do("wait 1");
			Assert.Equal(2, ((KWASAni)actor.GetComponent(typeof(KWASAni))).getAniIdx());
			Do("wait 1");
			At(start);
			Assert.False(actor.activeSelf);
			Assert.True(stone == null);
			Enter(scene, Player);
			Do("frames 2");
			At(start);	// once only
		}

		[Fact]
		public void WithABoneTheDeadAreSummonedAndTheirGatewayLeadsToTheGraveyard()
		{
			InLevel();
			Items();
			GameObject music = null;
			EngineHost.Layout(() => music = Obj("levelMusic"));
			GameObject gateway = EngineHost.Prefab("LOD_gateway", g => { GameObject t = Obj("gate", Vector3.zero, null, true, typeof(BoxCollider), typeof(LoadLevelTrig)); t.transform.parent = g.transform; });
			GameObject summoner = EngineHost.Prefab("LOD_Summoner", g =>
			{
				g.AddComponent(typeof(AudioSource));
				GameObject b = Obj("builder", Vector3.zero, null, true, typeof(AudioSource), typeof(LOD_GatewayActivate));
				b.transform.parent = g.transform;
				var lga = (LOD_GatewayActivate)b.GetComponent(typeof(LOD_GatewayActivate));
				lga.gateway = gateway; lga.flames = EngineHost.Prefab("flames", null); lga.startDelay = 1; lga.timeToBuild = 0.5f;
			});
			int act = Ks.gameAct;
			var summon = Put<LOD_SummonTrig>("summonCircle", Ahead(6), t => { t.levelName = "graveyard"; t.spawnerName = "graveSpawn"; t.LOD_Summoner = summoner; t.levelMusic = music; t.scene = Ks.gameScene; t.act = act; t.restartMusicIn = 3; });
			Enter(summon, Player);
			Do("frames 1");
			Assert.Null(GameObject.Find("LOD_Summoner(Clone)"));	// no bone
			EngineHost.Layout(() => ((GameObject)Object.Instantiate(Item("bone"))).transform.position = Ahead(2));
			Do("press Tab", "frames 1");
			Assert.Equal(1, Has("bone"));
			Enter(summon, Player);
			Do("frames 1");
			Assert.NotNull(GameObject.Find("LOD_Summoner(Clone)"));
			Assert.False(music.activeSelf);
			Assert.Equal(act + 1, Ks.gameAct);
			Do("wait 7");
			Assert.True(music.activeSelf);
			var gate = (LoadLevelTrig)GameObject.Find("LOD_gateway(Clone)").GetComponentInChildren(typeof(LoadLevelTrig));
			Assert.Null(GameObject.Find("builder"));
			Do("frames 1");
			Enter(gate, Player);
			Do("wait 1");
			Assert.Equal("graveyard", Application.loadedLevelName);
			At(GameObject.Find("graveSpawn").transform.position);
		}

		// A gate: the portal with its on and off looks, and the level trigger inside it.
		static LoadLevelTrig Gate(string name, Vector3 at, Action<portal> set, Action<LoadLevelTrig> trig)
		{
			portal p = null;
			EngineHost.Layout(() =>
			{
				p = (portal)Obj(name, at, null, true, typeof(portal)).GetComponent(typeof(portal));
				p.portal_On = Obj(name + "On", at, null, true, typeof(MeshFilter));
				p.portal_Off = Obj(name + "Off", at);
				set(p);
			});
			var t = Put<LoadLevelTrig>(name + "Trig", at, trig);
			t.transform.parent = p.transform;
			return t;
		}

		[Fact]
		public void AGateOpensWhenUsedAndTheBasePortalLeadsBackToTheLastGateOpened()
		{
			InLevel();
			GameObject back = null;
			EngineHost.Layout(() => back = Obj("gateSpawn", new Vector3(7, 0, 7)));
			var trig = Gate("forestGate", Ahead(4), p => { p.id = 3; p.LevelName = "adobe_inside"; p.spawnPoint = back; }, t => { t.levelName = "forest"; t.spawnerName = "forestSpawn"; });
			var gate = (portal)trig.transform.parent.GetComponent(typeof(portal));
			Gate("arena", Ahead(8), p => p.isNetDoor = true, t => t.netZone = 2);
			Do("wait 1.5");
			Assert.True(gate.portal_Off.activeSelf && !gate.portal_On.activeSelf);
			Assert.True(Drawn("Zone 2"));
			Player.renderer.enabled = false;	// an invisible character does not go through
			Enter(trig, Player);
			Do("wait 1");
			Assert.Equal("adobe_inside", Application.loadedLevelName);
			Player.renderer.enabled = true;
			Enter(trig, Player);
			Assert.True(gate.portal_On.activeSelf);
			Do("wait 1");
			Assert.Equal("forest", Application.loadedLevelName);
			At(GameObject.Find("forestSpawn").transform.position);

			var home = Gate("basePortal", Ahead(3), p => p.isBasePortal = true, t => { });
			Do("wait 1.5");
			Assert.True(((portal)home.transform.parent.GetComponent(typeof(portal))).portal_On.activeSelf);
			Enter(home, Player);
			Do("wait 1");
			Assert.Equal("adobe_inside", Application.loadedLevelName);
			At(GameObject.Find("gateSpawn").transform.position);
		}

		static int Count(string name) { int n = 0; foreach (GameObject g in EngineHost.AllObjects) if (g.name == name) n++; return n; }

		static float Lid(chestObject c) { return (float)(Math.Acos(Mathf.Clamp((c.lid.transform.localRotation * Vector3.forward).z, -1, 1)) * 180 / Math.PI); }

		static chestObject Chest(string[] items, int[] qty)
		{
			chestObject c = null;
			EngineHost.Layout(() =>
			{
				GameObject go = Obj("chest", Ahead(2), "chest", true, typeof(BoxCollider));
				GameObject lid = Obj("lid", Ahead(2));
				lid.transform.parent = go.transform;
				c = (chestObject)go.AddComponent(typeof(chestObject));
				c.lid = lid; c.prefabName = items; c.qty = qty;
			});
			return c;
		}

		[Fact]
		public void AChestSpillsItsItemsOnceAndAPaidChestOpensOnlyForItsPrice()
		{
			InLevel();
			Items();
			chestObject chest = Chest(new[] { "hpotion", "apple" }, new[] { 2, 1 });
			Do("press Tab", "wait 1");
			Assert.Equal(120f, Lid(chest), 1);
			Assert.True(Count("hpotion(Clone)") == 2 && Count("apple(Clone)") == 1);
			Do("press Tab", "wait 1");	// closes it, and picks up what it spilled
			Assert.Equal(0f, Lid(chest), 1);
			Assert.True(Has("hpotion") == 2 && Has("apple") == 1);
			Do("press Tab", "wait 1");
			Assert.Equal(120f, Lid(chest), 1);
			Assert.Equal(0, Count("hpotion(Clone)"));	// spilled once only
			Object.Destroy(chest.gameObject);
			Earn(60);

			chestObject paid = Chest(null, null);
			EngineHost.Layout(() => ((ayasChests)paid.gameObject.AddComponent(typeof(ayasChests))).items = new[] { Item("mpotion"), Item("spotion") });
			Do("frames 1", "press Tab", "frames 2");
			Assert.True(Drawn("100"));	// its price at level 1
			Do("click Yes", "wait 1");
			Assert.Equal(0f, Lid(paid), 1);	// too poor
			Assert.Equal(60, Inv.getKrajules(0));
			Earn(100);	// and the action key asks again
			Do("click Yes", "wait 1");
			Assert.Equal(120f, Lid(paid), 1);
			Assert.Equal(60, Inv.getKrajules(0));
		}

		[Fact]
		public void ThePlayerSitsOnAChairInReachPullsALeverAndOffersKrajulesInTheBowl()
		{
			InLevel();
			Items();
			var ctl = (IxleniaControls)Player.GetComponent(typeof(IxleniaControls));
			var far = Put<furnObject>("bench", Ahead(3), t => t.furnAnim = KWASEngine.KE_ANIMATIONINDEX.KE_sit_bench, "furn");
			Do("press Tab", "frames 1");
			Assert.Equal(KWASEngine.KE_ANIMATIONINDEX.KE_NONE, ctl.overRideAni);	// out of reach
			Object.Destroy(far.gameObject);
			var chair = Put<furnObject>("chair", Ahead(1), t => t.furnAnim = KWASEngine.KE_ANIMATIONINDEX.KE_sit_chair, "furn");
			chair.transform.rotation = Quaternion.Euler(0, 180, 0);
			Do("press Tab", "frames 1");
			Assert.NotEqual(KWASEngine.KE_ANIMATIONINDEX.KE_NONE, ctl.overRideAni);
			At(chair.transform.position);
			Assert.Equal(180f, Player.transform.eulerAngles.y, 1);	// facing as the chair does
			Object.Destroy(chair.gameObject);
			ctl.clearOverRideAni();

			GameObject handle = null, gateDoor = null;
			EngineHost.Layout(() =>
			{
				GameObject lever = Obj("lever", Ahead(2), "leaver", true, typeof(BoxCollider), typeof(leaver));
				handle = Obj("handle", Ahead(2), null, true, typeof(RotateObject));
				handle.transform.parent = lever.transform;
				((Behaviour)handle.GetComponent(typeof(RotateObject))).enabled = false;
				gateDoor = Obj("portcullis", new Vector3(0, 0, 20), null, true, typeof(AudioSource), typeof(TimedDelete));
				var td = (TimedDelete)gateDoor.GetComponent(typeof(TimedDelete));
				td.enabled = false; td.paused = true; td.timeOut = 0.5f;
				((leaver)lever.GetComponent(typeof(leaver))).Door = gateDoor;
			});
			Do("wait 1");
			Assert.False(gateDoor == null);
			Do("press Tab", "wait 1");
			Assert.True(((Behaviour)handle.GetComponent(typeof(RotateObject))).enabled);
			Assert.True(gateDoor == null);
			Object.Destroy(handle.transform.parent.gameObject);

			Earn(5);
			Put<offeringBowl>("bowl", Ahead(2), t =>
			{
				t.prefab = new[] { Item("krajules"), Item("apple") }; t.qty = new[] { 1, 2 };
				t.krajules = Example.Scenes.Tex("krajulesTex", 64, 64);
				t.plusMinus = new[] { Example.Scenes.Tex("minus", 32, 32), Example.Scenes.Tex("minusOver", 32, 32), Example.Scenes.Tex("plus", 32, 32), Example.Scenes.Tex("plusOver", 32, 32) };
			}, "offeringBowl");
			Action closeBowl = () =>
			{
				foreach (GUIRecordEntry e in EngineHost.GUIRecord) if (e.Texture == "close" && e.Rect.y < 300) { Do("click " + (int)(e.Rect.x + 8) + " " + (int)(e.Rect.y + 8), "wait 0.5"); return; }
			};
			Do("press Tab", "frames 2");
			Assert.True(Drawn("x 5"));
			closeBowl();	// nothing offered
			Assert.False(Drawn("x 5"));
			Assert.Null(GameObject.Find("apple(Clone)"));
			Do("press Tab", "frames 2", "move plus", "click plusOver", "move plus", "click plusOver", "frames 1");
			Assert.True(Drawn("x 3"));
			Assert.Equal(3, Inv.getKrajules(0));
			closeBowl();
			Assert.True(Count("krajules(Clone)") == 1 && Count("apple(Clone)") == 2);
			Assert.Equal(2, ((pickup)GameObject.Find("apple(Clone)").GetComponent(typeof(pickup))).qty);	// each worth the krajules offered
		}

		[Fact]
		public void AStandSellsItsWareForItsPriceAndTheBinBuysWhatIsDroppedIn()
		{
			InLevel();
			Items();
			Earn(10);
			GameObject stand = null, stand2 = null;
			EngineHost.Layout(() =>
			{
				GameObject shop = Obj("shop", Ahead(2), null, true, typeof(displaySetupShop));
				(stand = Obj("stand", Ahead(2), null, true, typeof(displayShop))).transform.parent = shop.transform;
				(stand2 = Obj("stand2", new Vector3(-20, 0, 0), null, true, typeof(displayShop))).transform.parent = shop.transform;
				var set = (displaySetupShop)shop.GetComponent(typeof(displaySetupShop));
				set.stock = new[] { Item("mpotion"), Item("spotion") }; set.krajulesPerLevel = new[] { 30, 30 }; set.qtyPerLevel = new[] { 2, 2 };
				set.zrot = new[] { 0f, 0f }; set.offSet = new[] { Vector3.up, Vector3.up };
			});
			Do("wait 1.5");
			Assert.True(stand.transform.childCount == 1 && stand2.transform.childCount == 1);	// each stand shows a ware
			string ware = stand.transform.GetChild(0).name.Replace("(Clone)", "");
			Do("press Tab", "frames 2");
			Assert.True(Drawn("30"));	// its price at level 1
			Do("click Yes", "frames 2");
			Assert.Equal(0, Has(ware));	// too poor
			Earn(50);	// and the action key asks again
			Do("click Yes", "frames 2");
			Assert.Equal(3, Has(ware));	// 2 a level, and one
			Assert.Equal(30, Inv.getKrajules(0));

			var bin = Put<sellTrigger>("sellBin", Ahead(4), t => { t.stock = new[] { Item("juice"), Item("apple") }; t.sellPricePerLevel = new[] { 9, 5 }; t.numberFont = new Font(); });
			GameObject apple = null;
			EngineHost.Layout(() => { apple = (GameObject)Object.Instantiate(Item("apple")); ((pickup)apple.GetComponent(typeof(pickup))).qty = 2; });
			Enter(bin, Rock());
			Enter(bin, apple);
			Do("frames 2");
			Assert.Equal(40, Inv.getKrajules(0));
			Assert.True(Drawn("10"));	// the price rises over the bin
		}

		[Fact]
		public void TheSharedChestKeepsWhatIsDroppedInForTheNextVisit()
		{
			InLevel();
			Items();
			var share = Put<shareTrigger>("sharedChest", Ahead(3));
			GameObject potion = null;
			EngineHost.Layout(() => { potion = (GameObject)Object.Instantiate(Item("hpotion")); ((pickup)potion.GetComponent(typeof(pickup))).qty = 2; });
			Do("wait 1.5");
			Enter(share, Rock());
			Enter(share, potion);
			Object.Destroy(share.gameObject);	// the player leaves
			Object.Destroy(potion);
			Do("frames 1");
			share = Put<shareTrigger>("sharedChest", Ahead(3));
			Do("wait 1.5");
			GameObject kept = GameObject.Find("hpotion(Clone)");
			Assert.Equal(2, ((pickup)kept.GetComponent(typeof(pickup))).qty);
			Do("press Tab", "frames 2");
			Assert.Equal(2, Has("hpotion"));
			Object.Destroy(share.gameObject);
			Do("frames 1");
			Put<shareTrigger>("sharedChest", Ahead(3));
			Do("wait 1.5");
			Assert.Null(GameObject.Find("hpotion(Clone)"));	// taken out for good
		}

		[Fact]
		public void APortKeyFreezesThePlayerAndTakesHimToItsLevel()
		{
			InLevel();
			var key = Put<portkey>("portKey", Ahead(1), t => { t.levelName = "forest"; t.spawnerName = "forestSpawn"; t.keyImage = EngineHost.Prefab("keyGlow", null); });
			key.useKey();	// nothing in the game calls it
			Assert.NotNull(GameObject.Find("keyGlow(Clone)"));
			Assert.True(((IxleniaControls)Player.GetComponent(typeof(IxleniaControls))).getNoControl());
			Do("wait 1.5");
			Assert.Equal("forest", Application.loadedLevelName);
			At(GameObject.Find("forestSpawn").transform.position);
		}

		[Fact]
		public void TheCompassNeedleFollowsThePlayersHeadingAndTheMinimapShowsUntilTurnedOff()
		{
			InLevel(level =>	// the level's minimap: its camera and the frame on the player's camera
			{
				if (level != "adobe_inside") return;
				((mapTexture)GameObject.Find("Player_Camera").AddComponent(typeof(mapTexture))).mapTex = Example.Scenes.Tex("mapTex", 256, 256);
				Obj("MapCamera", Vector3.zero, null, true, typeof(Camera));
			});
			var needle = Put<compass>("needle", Vector3.zero);
			Do("hold E", "wait 0.5", "release E", "frames 2");
			Assert.True(Player.transform.eulerAngles.y > 10);
			Assert.Equal(Player.transform.eulerAngles.y, needle.transform.eulerAngles.y, 1);
			Assert.True(Drawn("mapTex") && Drawn("mapHUD"));
			Do("press N", "frames 1");
			Assert.False(Drawn("mapTex"));
		}
	}
}
