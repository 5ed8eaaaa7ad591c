// The people, quests, music, effects and tools of the levels: what the game's code offers a player in them, with the
// inspector values their code reads (art stays a blank named placeholder).
using System.IO;
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>Every level: its music (the level's mobs switch it to battle music in a fight) and the tools ("FPS", the
		/// frame counter F8's screenshot hides); the first level holds the people and quests, the cove its water, the forest
		/// a camera intro, "_AnimDev" the C# mesh loaders.</summary>
		static void Quests(string level)
		{
			GameObject music = Obj("levelMusic", typeof(AudioSource), typeof(LevelMusicController));
			((LevelMusicController)music.GetComponent(typeof(LevelMusicController))).restartDelay = 5;
			((mobs)GameObject.Find("mobs").GetComponent(typeof(mobs))).levelMusicObj = music;
			Obj("FPS", typeof(FPSCounter), typeof(TakeScreenshot));
			if (level == "_AnimDev") AnimDev();
			if (level == "cove") Cove();
			if (level == "forest") CameraIntro();
			if (level != "adobe_inside") return;
			People();
			Glow();
		}

		/// <summary>West of the spawn point (the player starts facing north, +z), each apart: the act trigger that starts
		/// scene 1 on the way to Fivinus, who gives its act 1 (a continued game is at scene 1 at least); Blazie, whose
		/// first tome is out and whose quest makes him a henchie when both tomes are read; Ogre, a henchie for hire; Teella, who
		/// switches the player to the Teella kid; a video
		/// NPC; the game board; "Quests", the quest manager's scenes (woken when the player eats): scene 1's act 1 (open
		/// the quest window) and act 2, the trigger whose video holds the player until he opens his stats; the quest log's
		/// titles and tasks of those acts (English, French; the other languages English).</summary>
		static void People()
		{
			var sat = Trig<sceneActTrig>("sceneAct1", new Vector3(-6, 1, 0), new Vector3(1, 4, 4));
			sat.scene = sat.act = 1;
			var fivinus = (NPC_Quest)Npc("Fivinus", new Vector3(-12, 0, 0), typeof(NPC_Quest)).GetComponent(typeof(NPC_Quest));
			fivinus.scene = 1;
			fivinus.acts = new[] { 1 };

			GameObject blazie = Npc("Blazie", new Vector3(-12, 0, 12), typeof(blazieNPC)), page1 = Tome(1, new Vector3(-20, 2, 12)), page2 = Tome(2, new Vector3(-28, 2, 12));
			((bookGUI)page1.GetComponentInChildren(typeof(bookGUI))).nextTome = page2;
			((bookGUI)page2.GetComponentInChildren(typeof(bookGUI))).deActivateObjs = new[] { page1 };	// the old tome is put away
			page2.SetActive(false);
			((blazieNPC)blazie.GetComponent(typeof(blazieNPC))).firstTome = page1;
			var bq = (blazieQuest)Obj("blazieQuest", typeof(blazieQuest)).GetComponent(typeof(blazieQuest));
			bq.blazieQuestie = blazie;
			bq.blazieHenchie = Henchie("BlazieHenchie", new Vector3(-12, 0, 12));
			bq.blazieHenchie.SetActive(false);
			bq.Tomes = new[] { new GameObject("storetome_page1"), new GameObject("storetome_page2") };	// Blazie's shelf: the pages read
			foreach (GameObject t in bq.Tomes) t.SetActive(false);
			Henchie("Ogre", new Vector3(-6, 0, 24));
			Npc("Teella", new Vector3(-20, 0, 24), typeof(NPC_Switch));	// she makes the Teella kid the player's character

			GameObject video = Npc("videoNPC", new Vector3(-4, 0, -14), typeof(playVideoTexture), typeof(NPC_PlayVideo));
			var movie = new MovieTexture { name = "videoNPCMovie" };
			((playVideoTexture)video.GetComponent(typeof(playVideoTexture))).movTex = movie;
			((NPC_PlayVideo)video.GetComponent(typeof(NPC_PlayVideo))).theVideo = movie;

			GameObject board = Obj("gameBoard", typeof(BoxCollider), typeof(GameBoard));
			board.tag = "GameBoard";
			board.transform.position = new Vector3(-20, 1, -20);

			GameObject quests = GameObject.Find("Quests");
			Art(quests.AddComponent(typeof(AudioSource)));	// the chime of an act done
			GameObject scene1 = new GameObject("1"), scene2 = new GameObject("2");
			scene1.transform.parent = scene2.transform.parent = quests.transform;
			((QuestManager)quests.GetComponent(typeof(QuestManager))).scenes = new[] { scene1, scene2 };
			var act1 = (ActStatus)new GameObject("act1").AddComponent(typeof(ActStatus));
			act1.act = 1;
			act1.transform.parent = scene1.transform;
			((act9)Step("openTheQuestWindow", act1, typeof(act9))).XP = 3;
			var act2 = Trig<ActStatus>("act2", new Vector3(-12, 1, -8), new Vector3(2, 4, 2));
			act2.transform.parent = scene1.transform;
			act2.act = 2;
			var vt = (videoTrigger)act2.gameObject.AddComponent(typeof(videoTrigger));
			vt.actNum = 2;
			vt.stopPlayer = true;
			GameObject mural = Obj("mural", typeof(playVideoTexture));
			mural.transform.position = new Vector3(-12, 2, -10);
			((playVideoTexture)mural.GetComponent(typeof(playVideoTexture))).movTex = new MovieTexture { name = "muralMovie" };
			vt.videoGUITextureObjects = new[] { mural };
			((act8)Step("openTheStats", act2, typeof(act8))).XP = 2;
			scene1.SetActive(false);	// asleep until the manager wakes the scene
			scene2.SetActive(false);
			var log = (QuestLog)GameObject.Find("_QuestLog").GetComponent(typeof(QuestLog));	// the world map's title and task of acts 1 and 2
			log.questAreas = new[] { worldMapGUI.KE_AREA.ADOBE, worldMapGUI.KE_AREA.ADOBE };
			foreach (System.Reflection.FieldInfo f in typeof(QuestLog).GetFields()) if (f.FieldType == typeof(string[])) f.SetValue(log, f.Name.StartsWith("questTitles") ? new[] { "Fivinus", "The mural" } : new[] { "Talk to Fivinus.", "Watch the mural, then open your stats." });
			log.questTitles_french = new[] { "Fivinus", "La fresque" };
			log.questDetails_french = new[] { "Parle a Fivinus.", "Regarde la fresque, puis ouvre tes stats." };
		}

		/// <summary>The cove, where the port key leads: its spawn point on a dock over the water (the player swims below its
		/// surface, IxleniaControls); the water's two looks, the still one while he is in it (UnderwaterEffects).</summary>
		static void Cove()
		{
			((BoxCollider)new GameObject("dock").AddComponent(typeof(BoxCollider))).size = new Vector3(4, 8, 4);	// its top at y = 4
			new GameObject("spawnPointCove2").transform.position = new Vector3(0, 5, 0);
			var ue = (UnderwaterEffects)GameObject.Find("Player_Camera").GetComponent(typeof(UnderwaterEffects));
			(ue.waterSurface = new GameObject("waterSurface").transform).position = new Vector3(0, 3.5f, 0);
			ue.simpleWater = new GameObject("simpleWater");
			ue.complexWater = new GameObject("complexWater");
		}

		/// <summary>The forest's camera intro (CameraActorControl), east of its lanes: after its delay the camera flies its path;
		/// at the second point the motion blur comes on, at the third the actor walks to the well.</summary>
		static void CameraIntro()
		{
			var actor = (GameObject)Object.Instantiate(Resources.Load("_netplayers/Teella", typeof(GameObject)), new Vector3(64, 1, 5), Quaternion.identity);
			GameObject cam = Obj("introCam", typeof(Camera), typeof(AudioSource), typeof(MotionBlur), typeof(FollowSpline), typeof(CameraActorControl));
			var path = (FollowSpline)cam.GetComponent(typeof(FollowSpline));
			path.Points = new[] { new Vector3(60, 5, 0), new Vector3(60, 5, 10), new Vector3(70, 5, 10), new Vector3(70, 5, 0) };
			path.Rotations = new[] { Quaternion.identity, Quaternion.identity, Quaternion.identity, Quaternion.identity };
			var blur = (MotionBlur)cam.GetComponent(typeof(MotionBlur));
			blur.enabled = false;
			var intro = (CameraActorControl)cam.GetComponent(typeof(CameraActorControl));
			intro.actors = new[] { actor };
			intro.moveToIDX = new[] { 2 };
			(intro.moveToTargets = new[] { new GameObject("well").transform })[0].position = new Vector3(64, 1, 15);
			intro.cameraFXIDX = new[] { 1 };
			intro.cameraFXIDXType = new Component[] { blur };
			intro.cameraFXEnabled = new[] { true };
		}

		/// <summary>The title's Unity lobby ("Unity MultiPlayer"), off until its button: the master server on this machine and
		/// the characters to play as, spawned on the network (PlayerNetworkInit), with their health.</summary>
		static GameObject Lobby()
		{
			GameObject go = Obj("MultiPlayObj", typeof(ConnectMasterServer));
			var cms = (ConnectMasterServer)go.GetComponent(typeof(ConnectMasterServer));
			cms.masterServerIP = "127.0.0.1";
			cms.playerPrefab = System.Array.ConvertAll(new[] { "Teella", "Krei" }, n => EngineHost.Prefab(n, c => { Character(c); c.AddComponent(typeof(PlayerNetworkInit)); ((IxleniaAttack)c.GetComponent(typeof(IxleniaAttack))).healthPoints = 75; }).transform);	// its inspector's health, a new character's (no save gives it: IxleniaSelect_ID -1)
			go.SetActive(false);
			return go;
		}

		/// <summary>A person the action key talks to (tag NPC, a collider), with the "talk" mark over the head, off.</summary>
		static GameObject Npc(string name, Vector3 at, params System.Type[] components)
		{
			GameObject go = Obj(name, components);
			go.AddComponent(typeof(BoxCollider));
			go.tag = "NPC";
			go.transform.position = at;
			GameObject talk = Obj("talk", typeof(MeshFilter), typeof(MeshRenderer));
			talk.renderer.enabled = false;
			talk.transform.parent = go.transform;
			talk.transform.localPosition = new Vector3(0, 2, 0);
			return go;
		}

		/// <summary>A henchie to hire: the character he becomes and his portrait camera.</summary>
		static GameObject Henchie(string name, Vector3 at)
		{
			GameObject go = Npc(name, at, typeof(NPC_Henchie));
			((NPC_Henchie)go.GetComponent(typeof(NPC_Henchie))).hencie = Prefab("_henchies/" + name.Replace("Henchie", ""));
			Obj("henchieCam", typeof(Camera)).transform.parent = go.transform;
			return go;
		}

		/// <summary>A tome on its pedestal: the pedestal's name gives the page, its child the book.</summary>
		static GameObject Tome(int page, Vector3 at)
		{
			GameObject go = Obj("tome_page" + page, typeof(BoxCollider), typeof(bookGUIPedastal));
			go.tag = "tome";
			go.transform.position = at;
			Obj("book", typeof(bookGUI)).transform.parent = go.transform;
			return go;
		}

		static Component Step(string name, ActStatus act, System.Type t)
		{
			var go = new GameObject(name);
			go.transform.parent = act.transform;
			return go.AddComponent(t);
		}

		/// <summary>The first level's lights: a lamp whose light pulses and a bulb whose glow colour pulses.</summary>
		static void Glow()
		{
			GameObject lamp = Obj("lamp", typeof(Light), typeof(LightGlowPulse));
			lamp.transform.position = new Vector3(-3, 3, -3);
			GameObject bulb = Obj("bulb", typeof(MeshFilter), typeof(MeshRenderer), typeof(VertexGlowPulse));
			bulb.transform.position = new Vector3(-3, 3, 3);
			bulb.renderer.sharedMaterial = new Material(Shader.Find("Particles/Additive")) { name = "bulbGlow" };
			((VertexGlowPulse)bulb.GetComponent(typeof(VertexGlowPulse))).incrementSpeed = 0.05f;
		}

		/// <summary>"_AnimDev", the developers' level of the title's list: Teella's model loaded and animated by the C# readers
		/// (IxleniaAnimate, KWASCSharp) from its files, blank ones written when the art is missing: a model of one bone and
		/// its root animation of one still key.</summary>
		static void AnimDev()
		{
			const string kmf = "Assets/kmf/ixlenias/teella/teella.kmf", kaf = "Assets/kmf/ixlenias/animations/female/root.kaf";
			if (!File.Exists(kmf)) Write(kmf, w => { foreach (int i in new[] { 1, 1, 0, 1, 1, 1, 0, -1 }) w.Write(i); foreach (float f in new[] { 0f, 0, 0, 1, 0, 0, 0 }) w.Write(f); Name(w, "root"); for (int i = 0; i < 6; i++) w.Write(0); });
			if (!File.Exists(kaf)) Write(kaf, w => { foreach (int i in new[] { 1, 1, 1, 1, 0, 0, 0, 0 }) w.Write(i); Name(w, "root"); foreach (short s in new short[] { 0, 0, 0, 32767 }) w.Write(s); Name(w, "root"); w.Write(0u); w.Write(1); w.Write(0.1f); w.Write(0); w.Write(0); w.Write(0); w.Write(false); w.Write(false); w.Write(false); });
			Obj("teella", typeof(MeshFilter), typeof(MeshRenderer), typeof(IxleniaAnimate)).transform.position = new Vector3(-2, 0, 4);
			Obj("teellaCSharp", typeof(MeshFilter), typeof(MeshRenderer), typeof(KWASCSharp)).transform.position = new Vector3(2, 0, 4);
		}
		/// <summary>Writes a model's or an animation's file (.kmf, .kaf), its folder made if missing.</summary>
		public static void Write(string path, System.Action<BinaryWriter> w) { Directory.CreateDirectory(Path.GetDirectoryName(path)); using (var b = new BinaryWriter(File.Create(path))) w(b); }
		/// <summary>A name as the .kmf and .kaf files hold it: its length, then its characters.</summary>
		public static void Name(BinaryWriter w, string s) { w.Write(s.Length); w.Write(s.ToCharArray()); }
	}
}
