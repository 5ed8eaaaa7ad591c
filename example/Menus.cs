// The menu scenes beside the start screen: character creation, the tutorials (Tutorials.cs), the demo's menu, level and end screen, and
// the intro cut-scenes.
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>Lays out the menu scene of that name; false for any other level.</summary>
		static bool Menus(string level)
		{
			switch (level)
			{
				case "StartScreen_demo":
					DemoMenu();
					Obj("leaks", typeof(DetectLeaks));	// the demo's GUI: the leak overlay, kept from scene to scene
					return true;
				case "kreation":
					PlayerSelect().isDemoMode = true;
					Level(level);
					DemoEnding(DemoQuest());
					return true;
				case DemoFlyThroughLevel:
					DemoFlyThrough();
					return true;
				case ShopLevel:
					Shop();
					return true;
				case "_end":
					DemoSelect();
					Art(new GameObject("_end").AddComponent(typeof(Demo_EndScreen)));
					return true;
				case "newIxlenia":
				case "newIxlenia_demo":
					NewIxlenia(level.EndsWith("_demo"));
					return true;
				default:
					return Tutorial(level);
			}
		}

		/// <summary>The demo's quest (IxleniaDemoTutorial): the arrows that show the way, off; the brackets to take, the
		/// first in front of the spawn point, the last two before the second and third riders; three riders, the player's foes
		/// (their bodies the quest watches: a rider struck down falls as a rag doll and his own body is hidden), the first
		/// shown, the next two hidden; the skeleton beside the first, knocked off when it falls; Krei's quest, off until the
		/// dartboard is done.</summary>
		static GameObject DemoQuest()
		{
			GameObject[] arrows = Objs("arrow", 7), brackets = new GameObject[6];
			foreach (GameObject a in arrows) a.SetActive(false);
			arrows[6].transform.position = DemoEndAt;	// the last: to where the demo ends
			for (int i = 0; i < brackets.Length; i++) brackets[i] = (GameObject)Object.Instantiate(Prefab("worldinventory/bracket"), i < 4 ? new Vector3(0, 2, 2 + 10 * i) : new Vector3(20, 2, 10 * i - 31), Quaternion.identity);
			var riders = new IxleniaAttack[3];
			GameObject ragDoll = EngineHost.Prefab("ragDoll", r =>	// the body a knocked-off rider falls as
			{
				foreach (System.Type c in new[] { typeof(MeshFilter), typeof(MeshRenderer), typeof(Rigidbody) }) r.AddComponent(c);
				Obj("weapon", typeof(MeshFilter), typeof(MeshRenderer)).transform.parent = r.transform;
			});
			for (int i = 0; i < riders.Length; i++)
			{
				var go = new GameObject("rider" + i);
				Character(go);
				go.tag = "Enemy";	// the player's foes
				go.transform.position = new Vector3(20, 1, 10 * i);
				riders[i] = (IxleniaAttack)go.GetComponent(typeof(IxleniaAttack));
				riders[i].ragDoll = ragDoll;
				go.renderer.enabled = i == 0;	// the next two come when the quest calls them
			}
			var skeleton = new GameObject("skeleton");
			Character(skeleton);
			skeleton.tag = "Enemy";
			skeleton.transform.position = new Vector3(22, 1, 0);
			var krei = (NPC_Quest)Npc("krei", new Vector3(14, 0, 0), typeof(NPC_Quest)).GetComponent(typeof(NPC_Quest));	// talked to in scene 2, act 3
			krei.scene = 2;
			krei.acts = new[] { 3 };
			krei.enabled = false;
			var t = (IxleniaDemoTutorial)new GameObject("demoQuest").AddComponent(typeof(IxleniaDemoTutorial));	// last: the skeleton has started
			t.playerIndicatorObjs = arrows;
			t.watchObjs = brackets;
			t.skeletonIxleniaAttack = (IxleniaAttack)skeleton.GetComponent(typeof(IxleniaAttack));
			t.watchMRs = System.Array.ConvertAll(riders, r => (MeshRenderer)r.renderer);	// a rider knocked down (IxleniaAttack.doRagDoll) is hidden
			t.watchKAs = new[] { t.skeletonIxleniaAttack, riders[1] };
			t.kreiQuest = krei;
			return arrows[6];
		}

		static readonly Vector3 DemoEndAt = new Vector3(-10, 0, 0);

		/// <summary>The demo's ending cut-scene in its level, switched on by the trigger the quest's last arrow points to
		/// (a videoTrigger of the last act, with no video) when the player comes there: smoke,
		/// the end music, an eye camera, the player placed with the weapon drawn, this object's animation, a fade to black
		/// along a camera path, then the end screen.</summary>
		static void DemoEnding(GameObject indicator)
		{
			var trig = (videoTrigger)Trig<ActStatus>("demoEndTrigger", DemoEndAt, new Vector3(4, 4, 4), true).gameObject.AddComponent(typeof(videoTrigger));	// the quest's last act (scene 3 act 6): the player comes here and the end plays
			trig.actNum = 6;
			trig.videoGUITextureObjects = new GameObject[0];
			GameObject go = Actor("demoEnd", null, Vector3.zero, "demoEnd", new[] { "wait", "rise", "strike" }, "demoEnd/", "demoEnd/").gameObject;
			Art(go.AddComponent(typeof(DemoEnd)));
			go.SetActive(false);
			var end = (DemoEnd)go.GetComponent(typeof(DemoEnd));
			end.cam = Inactive("endCam", typeof(Camera));
			end.eyeCam = Inactive("eyeCam", typeof(Camera));
			end.fs = SplinePath("endCamPath", 1);
			end.ixleniaPos = new GameObject("ixleniaPos");
			end.henchiePos = new GameObject("henchiePos");
			end.levelMusic = Obj("levelMusic", typeof(AudioSource));
			end.levelAmbient = Obj("levelAmbient", typeof(AudioSource));
			end.endMusic = Inactive("endMusic", typeof(AudioSource));
			end.smoke = Inactive("smoke");
			end.smoke2 = Inactive("smoke2");
			end.eyeSmoke = Inactive("eyeSmoke");
			end.blackFader = Fader("blackFader");
			end.destroyIndicator = indicator;
			trig.activateObjects = new[] { go };
		}

		/// <summary>The forest's intro, the game's intro in "_logo" (IxleniaSelect.isIntro): the camera flies a path that
		/// stops at five storybook pages (a book camera and character on each), then the start screen.</summary>
		public static void ForestIntro()
		{
			var intro = (forest_Intro)Obj("forestIntro", typeof(forest_Intro)).GetComponent(typeof(forest_Intro));
			intro.mainCam = GameObject.Find("Player_Camera").camera;
			intro.bookPageCam = Obj("bookPageCam", typeof(Camera)).camera;
			intro.bookPageCam.enabled = false;
			intro.fs = SplinePath("introPath", 15);
			intro.blackFader = Fader("blackFader");
			intro.storyText = Fader("storyText");
			intro.gradientFill = Fader("gradientFill");
			intro.bookBase = Fader("bookBase");
			intro.bookBase.transform.position = new Vector3(0.5f, 0.5f, 0f);	// the open book, 512 by 384 in the screen's middle
			intro.bookBase.transform.localScale = Vector3.zero;
			intro.bookBase.pixelInset = new Rect(-256, -192, 512, 384);
			intro.bookPages = new GUITexture[5];
			intro.bookCams = new Camera[5];
			intro.bookNPCs = new KWASAni[5];
			for (int i = 0; i < 5; i++)
			{
				intro.bookPages[i] = Fader("bookPage" + i);
				intro.bookPages[i].enabled = false;
				intro.bookCams[i] = Obj("bookCam" + i, typeof(Camera)).camera;
				intro.bookCams[i].enabled = false;
				intro.bookNPCs[i] = (KWASAni)Obj("bookNPC" + i, typeof(MeshRenderer), typeof(IxleniaColour), typeof(KWASAni)).GetComponent(typeof(KWASAni));
			}
			intro.bookPagesStopIDX = new[] { 3, 7, 10, 12, 14 };
			intro.shadesShadows = new GameObject[0];
			intro.introMusic = Inactive("introMusic", typeof(AudioSource));
		}

		/// <summary>The cathedral's intro: story texts fade in over gradients, two camera paths run, a book is shown at
		/// the path's 7th point, and at the end the "breached" text.</summary>
		static void CathedralIntro()
		{
			var intro = (LODIntro)Obj("LODIntro", typeof(LODIntro)).GetComponent(typeof(LODIntro));
			intro.mainCam = GameObject.Find("Player_Camera").camera;
			intro.goodGuys = new IxleniaAttack[0];
			intro.blackFader = Fader("blackFader");
			intro.bookBase = Fader("bookBase");
			intro.bookBase.enabled = false;
			intro.fs = SplinePath("introPath", 10);
			intro.fs2 = SplinePath("introPath2", 10);
			intro.storyText = new[] { Fader("storyText0"), Fader("storyText1") };
			intro.gradientFill = new[] { Fader("gradientFill0"), Fader("gradientFill1") };
		}

		/// <summary>The demo's fly-through over its land; the scene's name is not in the code: this one is the example's.</summary>
		public const string DemoFlyThroughLevel = "kreation_flyThrough";

		/// <summary>The demo's intro, its "_logo": a camera flies a path, the title shows, the logo goes, then the fly-through.</summary>
		static void DemoIntro()
		{
			var intro = (DemoLoadLevel)Obj("introCam", typeof(Camera), typeof(DemoLoadLevel)).GetComponent(typeof(DemoLoadLevel));
			SplinePath(intro.gameObject, 4).stopIDX = 3;
			intro.levelName = DemoFlyThroughLevel;
			intro.activeAtIDX = 1;
			intro.activeObjs = new[] { Inactive("title") };
			intro.deActiveAtIDX = 2;
			intro.deActiveObjs = new[] { new GameObject("logo") };
		}

		/// <summary>The fly-through: the demo's land with its game manager (in select mode: no player, so the player's camera
		/// script stays off and is not handed back), the player's camera flying a path, then at its fourth point the demo's menu.</summary>
		static void DemoFlyThrough()
		{
			IxleniaSelect ks = PlayerSelect();
			ks.isDemoMode = ks.isInSelectMode = true;
			Level(DemoFlyThroughLevel);
			GameObject cam = GameObject.Find("Player_Camera");
			var fly = (DemoFlyTrough)new GameObject("flyThrough").AddComponent(typeof(DemoFlyTrough));
			fly.fs = SplinePath(cam, 4);
			fly.fadeCam = (FadeoutLineOfSight)cam.GetComponent(typeof(FadeoutLineOfSight));
			fly.triggerAtIndex = 3;
		}

		/// <summary>A full-screen GUITexture of the cut-scenes.</summary>
		static GUITexture Fader(string name)
		{
			return (GUITexture)new GameObject(name).AddComponent(typeof(GUITexture));
		}

		/// <summary>A camera path of that many points, one a second.</summary>
		static FollowSpline SplinePath(string name, int points) { return SplinePath(new GameObject(name), points); }

		static FollowSpline SplinePath(GameObject go, int points)
		{
			var fs = (FollowSpline)go.AddComponent(typeof(FollowSpline));
			fs.Points = new Vector3[points];
			fs.Rotations = new Quaternion[points];
			for (int i = 0; i < points; i++) { fs.Points[i] = new Vector3(i * 10f, 5f, 0f); fs.Rotations[i] = Quaternion.identity; }
			fs.Speeds = new float[0];
			return fs;
		}

		static GameObject[] Objs(string name, int count)
		{
			var a = new GameObject[count];
			for (int i = 0; i < count; i++) a[i] = new GameObject(name + i);
			return a;
		}

		static GameObject Inactive(string name, params System.Type[] components)
		{
			GameObject go = Obj(name, components);
			go.SetActive(false);
			return go;
		}

		/// <summary>The demo's own game manager (isDemoMode) and the player's camera, whose IxleniaCamera holds the demo's
		/// character number (SpawnPlayerNum); on a menu it follows no one.</summary>
		static void DemoSelect()
		{
			PlayerSelect().isDemoMode = true;
			((Behaviour)PlayerCamera(false).AddComponent(typeof(IxleniaCamera))).enabled = false;
		}

		/// <summary>The demo's main menu: the demo's own game manager, the graphics settings the options read, and the menu
		/// with its four buttons (play, quit, options, home page) over two camera views.</summary>
		static void DemoMenu()
		{
			DemoSelect();
			Obj("_stuff", typeof(PerformanceTweak));	// the options' graphics page
			var menu = (demoMainMenu)Obj("demoMenu", typeof(demoMainMenu)).GetComponent(typeof(demoMainMenu));
			menu.buttonPos = new[] { new Vector2(96, 560), new Vector2(96, 640), new Vector2(800, 560), new Vector2(800, 640) };
			menu.buttonDim = new[] { new Vector2(128, 64), new Vector2(128, 64), new Vector2(128, 64), new Vector2(128, 64) };
			menu.images = new[] { Tex("menuSky", 1024, 768), Tex("menuHills", 1024, 768), Tex("menuForest", 1024, 768), Tex("menuFrame", 1024, 768) };
			menu.buttons = new[] { Tex("playDemo", 128, 64), Tex("quitDemo", 128, 64), Tex("optionsDemo", 128, 64), Tex("homePage", 128, 64) };
			menu.cam = Obj("demoMenuCam", typeof(Camera)).camera;
			menu.cam2 = Obj("demoMenuCam2", typeof(Camera)).camera;
			menu.twinkle = new GameObject[3];
			for (int i = 0; i < 3; i++) { menu.twinkle[i] = new GameObject("twinkle" + i); menu.twinkle[i].SetActive(false); }
		}

		/// <summary>Character creation: the new-Ixlenia screen, "_PlayerSelect" in its sub menu, the spline camera that
		/// shows the characters and the colour camera with the colour picker.</summary>
		static void NewIxlenia(bool demo)
		{
			IxleniaSelect ks = PlayerSelect();
			ks.isInSelectMode = true;
			ks.isDemoMode = demo;
			GameObject cam = PlayerCamera(false);
			if (demo) ((Behaviour)cam.AddComponent(typeof(IxleniaCamera))).enabled = false;	// SpawnPlayerNum: the demo's character
			Obj("NewIxleniaCamera", typeof(Camera));
			Obj("ColorIxleniaCamera", typeof(Camera), typeof(ColourEngineGUI)).camera.enabled = false;
			var ni = (newIxlenia)new GameObject("newIxlenia").AddComponent(typeof(newIxlenia));	// the six character buttons on the screen-wide select bar
			ni.toons_select = Tex("toons_select", 1024, 128);
			ni.ixleniaImages = System.Array.ConvertAll(new[] { "Dorbera", "Krei", "Cleria", "Teella", "Ogre", "TeellaLive" }, n => Tex(n + "Image", 128, 128));
			Art(ni);
		}

		/// <summary>The prefabs of the menu scenes: "newIxlenia/NAME", a character to colour (child "Ixlenia"); null for others.</summary>
		public static GameObject MenuPrefab(string path)
		{
			if (!path.StartsWith("newIxlenia/")) return null;
			return EngineHost.Prefab(path.Substring(11), go =>
			{
				GameObject ix = Obj("Ixlenia", typeof(MeshRenderer), typeof(ColourEngine));
				ix.renderer.sharedMaterial = Body();
				Masks(ix);
				ix.transform.parent = go.transform;
			});
		}
	}
}