// The scenes of the start flow, laid out as the game's scene files would: the fewest objects and inspector values
// that the code reads. Art that the scenes would hold is a blank, named placeholder.
using System.Reflection;
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>The demo build (the example's "demo" start): its "_logo" is the demo's intro.</summary>
		public static bool Demo;
		/// <summary>The developers' build (the example's "developers" start): its title has no Play art.</summary>
		public static bool Developers;

		/// <summary>The first scene: the patcher, with GameSpy beside it.</summary>
		public static void Patcher()
		{
			var go = new GameObject("patcher");
			go.AddComponent(typeof(GameSpy));
			var p = (patcher)go.AddComponent(typeof(patcher));
			p.patcherBanner = Tex("patcherBanner", 512, 128);
			p.DefaultGuiSkin = new GUISkin();
			p.loading_bars = new[] { Tex("loading_bar", 256, 16) };
			p.bLogos = new Texture2D[0];
			p.play = Tex("play", 128, 128);
			p.play_over = Tex("play_over", 128, 128);
			p.playGlow = new Texture2D[0];
			p.quit = Tex("quit", 128, 128);
			p.quit_over = Tex("quit_over", 128, 128);
		}

		/// <summary>Lays out the scene that Application.LoadLevel asked for; any other level gets the standard objects
		/// that every level's code finds by name.</summary>
		public static void Load(string level)
		{
			switch (level)
			{
				case "patcher":
					Patcher();
					break;
				case "_aInit":
					new GameObject("_aInit").AddComponent(typeof(_aInit));
					break;
				case "_logo":
					if (Demo) { DemoIntro(); break; }
					PlayerSelect().isIntro = true;
					PlayerCamera(false);
					ForestIntro();
					break;
				case "StartScreen":
					StartScreen();
					break;
				default:
					if (!Menus(level)) Level(level);
					break;
			}
		}

		/// <summary>The start screen: the title screen (loadingScreen on "_stuff") and the character select ("_PlayerSelect").</summary>
		public static void StartScreen()
		{
			IxleniaSelect ks = PlayerSelect();
			ks.isInSelectMode = true;
			ks.subMenuNewIxlenia = false;
			new GameObject("_PlayerSelectSpawner");
			Obj("_KWAS_GameObj", typeof(KWASEngine), typeof(PlayerTracker), typeof(BreakableTracker));	// the select models' animation engine
			GameObject http = Obj("_httpObject", typeof(httpMaster));
			http.SetActive(false);
			GameObject account = Obj("_AccountRegister", typeof(Sake), typeof(GameSpyAccount));
			var sake = (Sake)account.GetComponent(typeof(Sake));
			sake.enabled = false;	// the account window turns the cloud save on after a login
			((GameSpyAccount)account.GetComponent(typeof(GameSpyAccount))).sakeScript = sake;
			var ls = (loadingScreen)Obj("_stuff", typeof(loadingScreen), typeof(PerformanceTweak), typeof(NetworkView), typeof(testPlayerChange)).GetComponent(typeof(loadingScreen));	// a level's _stuff, as the title's lives on into the Unity lobby's level (IxleniaCamera finds it)
			ls.Enabled = true;
			ls.isNetworkLoader = true;	// the title loads the Unity lobby's level on the network and lives on through it (its loading screen ends when the level is loaded)
			if (Developers) ls.play = null;	// the title's code answers with the level list and the multiplayer buttons
			ls.playerSelectCam = ks.gameObject;
			ls.HTTPPlayObj = http;
			ls.MultiPlayObj = Lobby();
			PlayerCamera(true);
		}

		static readonly string[] Realms = { "beastrealm", "contrivance", "darkness", "dreams", "light", "solar", "ixleniaworld", "landofdead" };

		/// <summary>Where the paper doll stands (the _selectIxlenia prefabs' place), apart from the levels, which put the player at
		/// their origin: the doll's camera sees the doll only.</summary>
		static readonly Vector3 DollStage = new Vector3(0, -1000, 0);

		/// <summary>"_PlayerSelect": the game's manager, with the components the code finds beside it.</summary>
		static IxleniaSelect PlayerSelect()
		{
			GameObject go = Obj("_PlayerSelect", typeof(Camera), typeof(GameSpy), typeof(TextureTracker), typeof(httpQuest), typeof(webQuest), typeof(IxleniaDialogWindow), typeof(comrade), typeof(IxleniaSelect));
			go.transform.position = DollStage + new Vector3(0, 1, -3);	// its camera is the paper doll's, on the doll's stage
			var ks = (IxleniaSelect)go.GetComponent(typeof(IxleniaSelect));
			ks.timeOfDay = 170;	// the story's day begins late in the afternoon: dusk (180) comes ten seconds into an outdoor level
			var tt = (TextureTracker)go.GetComponent(typeof(TextureTracker));	// the toon shaders (Toonize) and the shaders they replace
			tt.replaceShaders = new[] { "Diffuse", "Clothing/Cutout/Diffuse", "Clothing/SeeThough/Diffuse" };
			tt.toonShader = Shader.Find("Toon/Basic"); tt.toonTransparentCutOutShader = Shader.Find("Toon/Cutout"); tt.toonTransparentShader = Shader.Find("Toon/Transparent"); tt.toonCube = new Cubemap();
			ks.col_img = Tex("col_img", 32, 32);	// the colour swatch's mask: a swatch is 32x32
			ks.realm_skins = new Texture2D[Realms.Length];	// a palette per realm: its colours in 32 px cells, 7 across and 10 down as the colour window lays them out
			for (int r = 0; r < Realms.Length; r++)
			{
				Color[] skin = new Color[256 * 352];
				for (int i = 0; i < skin.Length; i++) skin[i] = new Color(0.6f - 0.05f * (i / 256 / 32), 0.4f + 0.08f * (i % 256 / 32), 0.3f + 0.07f * r, 1f);
				(ks.realm_skins[r] = Tex(Realms[r] + "_skins", 256, 352)).SetPixels(skin);
			}
			ks.realms = new Texture2D[Realms.Length];	// a picture per realm
			for (int i = 0; i < ks.realms.Length; i++) ks.realms[i] = Tex(Realms[i], 128, 128);
			ks.KaRa = EngineHost.Prefab("KaRa", k =>	// the wizard's book: a marker per realm, the spell groups (a page of spell icons a realm) and its camera
			{
				var grp = (kaRaRealmGrp)k.AddComponent(typeof(kaRaRealmGrp));
				grp.realmObjs = new GameObject[Realms.Length];
				for (int i = 0; i < grp.realmObjs.Length; i++) (grp.realmObjs[i] = new GameObject(Realms[i])).transform.parent = k.transform;
				var pages = (kaRaSpellGrps)k.AddComponent(typeof(kaRaSpellGrps));
				pages.spellGroups = new GameObject[Realms.Length];
				for (int i = 0; i < Realms.Length; i++) (pages.spellGroups[i] = new GameObject("page" + i)).transform.parent = k.transform;
				for (int i = 0; i < SpellNames.Length; i++) new GameObject(SpellNames[i], typeof(MouseOverObj)).transform.parent = pages.spellGroups[i % Realms.Length].transform;
				var c = new GameObject("KaRaCamera", typeof(Camera), typeof(FollowSpline));
				c.transform.parent = k.transform;
			});
			return ks;
		}

		/// <summary>The player's camera with the HUD (and the action bar; in a level, first the camera script that spawns
		/// the player the HUD is set up for), and the inventory cameras.</summary>
		static GameObject PlayerCamera(bool actionBar, bool level = false)
		{
			GameObject cam = Obj("Player_Camera", typeof(Camera), typeof(AudioListener), typeof(IxleniaInput));
			if (level) Art(cam.AddComponent(typeof(IxleniaCamera)));
			foreach (System.Type t in new[] { typeof(MouseOver3D), typeof(worldMapGUI) }) Art(cam.AddComponent(t));
			var mo = (MouseOver3D)cam.GetComponent(typeof(MouseOver3D));
			mo.close = Tex("close", 32, 32);	// the windows' close button
			mo.player_gui = Tex("player_gui", 1024, 128);	// the action bar: its area is the texture's (MouseOver3D.Windows.cs:72)
			if (actionBar) Art(cam.AddComponent(typeof(slots)));
			cam.tag = "MainCamera";
			GameObject inv = Obj("InventoryCam", typeof(Camera), typeof(AudioSource), typeof(Inventory));
			inv.camera.orthographic = true;
			inv.camera.orthographicSize = 0.875f;
			var loot = (Inventory)inv.GetComponent(typeof(Inventory));	// what monsters, bosses and battle zones drop
			loot.AdultStuff = new[] { "earCuffL1" }; loot.KidStuff = new[] { "krabbios" }; loot.SkribeDrops = new[] { "Angry" }; loot.FoodDrops = new[] { "apple" };
			GameObject drag = Obj("InventoryDragCam", typeof(Camera), typeof(invDragNdrop));
			drag.camera.orthographic = true;
			drag.transform.position = new Vector3(0, -2000, 0);
			return cam;
		}

		/// <summary>An object with its components, their art filled in with blank placeholders.</summary>
		public static GameObject Obj(string name, params System.Type[] components) { return Obj(name, null, Vector3.zero, true, components); }
		/// <summary>An object standing on the ground at x, z, with its components (their art filled in if art).</summary>
		public static GameObject Obj(string name, float x, float z, bool art, params System.Type[] components) { return Obj(name, null, new Vector3(x, 0, z), art, components); }
		/// <summary>An object at a place under its parent (null: none), with its components (their art filled in if art).</summary>
		public static GameObject Obj(string name, Transform parent, Vector3 local, bool art, params System.Type[] components)
		{
			var go = new GameObject(name);
			go.transform.parent = parent;
			go.transform.localPosition = local;
			foreach (System.Type t in components) { Component c = go.AddComponent(t); if (art) Art(c); }
			return go;
		}

		/// <summary>The art a scene would give a component: every unset public texture, font, skin, sound, material or text
		/// becomes a blank placeholder named after its field; an empty array of them gets one per language.</summary>
		public static void Art(Component c)
		{
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				if (f.Name == "LoadingScreenImage") continue;	// IxleniaSelect's: set by LoadLevel, not by the scene
				System.Type t = f.FieldType, e = t.IsArray ? t.GetElementType() : t;
				if (!IsArt(e)) continue;
				if (!t.IsArray) { if ((Object)f.GetValue(c) == null) f.SetValue(c, Placeholder(e, f.Name)); continue; }
				var a = (System.Array)f.GetValue(c);
				if (a != null && a.Length > 0) continue;
				a = System.Array.CreateInstance(e, Languages);
				for (int i = 0; i < a.Length; i++) a.SetValue(Placeholder(e, f.Name + i), i);
				f.SetValue(c, a);
			}
		}

		static readonly int Languages = System.Enum.GetValues(typeof(MouseOver3D.KE_LANG)).Length;
		static bool IsArt(System.Type t) { return t == typeof(Texture2D) || t == typeof(Texture) || t == typeof(Font) || t == typeof(GUISkin) || t == typeof(AudioClip) || t == typeof(Material) || t == typeof(TextAsset); }
		static Object Placeholder(System.Type t, string name)
		{
			Object o = t == typeof(Texture2D) || t == typeof(Texture) ? Tex(name, 128, 128) : t == typeof(Material) ? new Material(Shader.Find("Diffuse")) : t == typeof(TextAsset) ? new TextAsset(name) : (Object)System.Activator.CreateInstance(t);
			o.name = name;
			return o;
		}

		/// <summary>A model's material: its texture, blank, is what the colour engine colours.</summary>
		public static Material Body()
		{
			var m = new Material(Shader.Find("Diffuse"));
			m.name = "body";
			m.mainTexture = Tex("body", 64, 64);
			return m;
		}

		public static Texture2D Tex(string name, int width, int height)
		{
			var t = new Texture2D(width, height);
			t.name = name;
			return t;
		}
	}
}
