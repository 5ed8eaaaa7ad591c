// The Teella tutorials (teellaTutorial, the ending level's ring lessons; teellaliveTutorial, Teella Live's): level scripts
// of scenes that no code loads by name, so each test lays its scene out in the story, behind the key, with the game
// manager in tutorial mode. Each: the main page and its button, the intro cut-scene, the hint pages, the first lesson.
using System;
using System.Linq;
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests
{
	public partial class TutorialTests : GameTest
	{

		/// <summary>Story mode with the game manager in tutorial mode and its "step done" sound; the player fed (a hungry
		/// player loses health through the long cut-scenes).</summary>
		GameObject TeellaStory()
		{
			Action<string> load = EngineHost.SceneLoader;
			EngineHost.SceneLoader = level =>
			{
				load(level);
				if (level != "adobe_inside") return;
				Ks.isTutorial = true;
				Ks.gameObject.AddComponent(typeof(AudioSource));
			};
			GameObject player = IntoStory();
			((MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D))).setHungerLevel(0, 1);
			return player;
		}

		/// <summary>The scene: its cut-scene actors (KWASAni models with these animations, started as the key would let
		/// them), the shots "Camera0".."Camera{cameras-1}" (still camera paths with a stop at point 2), then the level script.</summary>
		static T TeellaScene<T>(string[] actors, string[] anis, int cameras, Action<T, GameObject[]> build) where T : MonoBehaviour
		{
			GameObject[] a = null;
			T t = null;
			EngineHost.Layout(() =>
			{
				a = actors.Select(n => Scenes.Obj(n, typeof(MeshFilter), typeof(MeshRenderer), typeof(KWASAni))).ToArray();
				foreach (GameObject go in a)
				{
					var ani = (KWASAni)go.GetComponent(typeof(KWASAni));
					ani.kmfPath = ani.kafPath = go.name + "/";
					ani.kmfFile = go.name;
					ani.kafFiles = anis;
					go.SendMessage("init");
				}
			});
			EngineHost.Layout(() =>
			{
				for (int i = 0; i < cameras; i++)
				{
					var fs = (FollowSpline)new GameObject("Camera" + i).AddComponent(typeof(FollowSpline));
					fs.Points = new Vector3[11];
					fs.Rotations = Enumerable.Repeat(Quaternion.identity, 11).ToArray();
					fs.Speeds = new float[0];
					fs.Speed = 4;
					fs.stopIDX = 2;
					fs.enabled = false;
				}
				t = (T)new GameObject("tutorial").AddComponent(typeof(T));
				Scenes.Art(t);
				build(t, a);
			});
			return t;
		}

		static GameObject[] TeellaObjs(string name, int count, bool active = true)
		{
			return Enumerable.Range(0, count).Select(i => { var go = new GameObject(name + i); go.SetActive(active); return go; }).ToArray();
		}

		static GameObject TeellaInactive(string name, params Type[] components)
		{
			GameObject go = Scenes.Obj(name, components);
			go.SetActive(false);
			return go;
		}

		/// <summary>The main page and its button (the middle bottom), the intro cut-scene, the lesson's two hint pages and
		/// their button (the bottom right), then the lesson's picture.</summary>
		void TeellaPageCutSceneAndHints(float cutScene)
		{
			Do("wait 2");
			Assert.True(Drawn("mainPagePic"));
			Do("move 512 670", "click 512 670", "wait 1.1");
			Assert.False(Drawn("mainPagePic"));
			Assert.True(Until(() => Drawn("fullScreenTutorialPics0"), cutScene, 5));
			Do("move 928 670", "click 928 670", "wait 1.1");
			Assert.True(Drawn("fullScreenTutorialPics1"));
			Do("click 928 670", "frames 2");
			Assert.False(Drawn("fullScreenTutorialPics1"));
			Assert.True(Drawn("tutorialPics0"));
		}

		static int TeellaSmilies { get { return EngineHost.GUIRecord.Count(e => e.Texture == "smilie"); } }

		[Fact]
		public void TheTeellaTutorialsFirstRingLessonIsDoneWithManaAndTheVampireDrain()
		{
			GameObject player = TeellaStory();
			Transform p = player.transform;
			GameObject cam = GameObject.Find("Player_Camera"), kombat = null;
			var sp = (spells)player.GetComponent(typeof(spells));	// the character's spells: the vampire drain
			sp.spellObjs = new GameObject[(int)spells.KE_SPELLS.MAXSPELLS];
			sp.spellObjs[(int)spells.KE_SPELLS.VAMPHEAL] = EngineHost.Prefab("VAMPHEAL", g =>
			{
				var v = (vampheal)Scenes.Obj("fx", typeof(vampheal)).GetComponent(typeof(vampheal));
				v.transform.parent = g.transform;
				var fs = (FollowSpline)(v.vamp1 = Scenes.Obj("vamp1", typeof(FollowSpline))).GetComponent(typeof(FollowSpline));
				fs.Points = new[] { Vector3.zero }; fs.Rotations = new[] { Quaternion.identity }; fs.Speeds = new[] { 1f };
				fs.useLocalSpace = fs.stopAtPoint = true;
				(v.vamp3 = new GameObject("vamp3")).transform.parent = v.vamp1.transform.parent = v.transform;
			});
			string[] actors = { "krei", "blazie", "cleria", "ogre", "dorbera", "teella", "ivy", "talehma", "drake", "teellaGhost", "guard0", "guard1", "guard2" };
			teellaTutorial tut = TeellaScene<teellaTutorial>(actors, new[] { "wait", "walk", "pose", "cast" }, 5, (t, a) =>
			{
				t.krei = a[0]; t.blazie = a[1]; t.cleria = a[2]; t.ogre = a[3]; t.dorbera = a[4]; t.teella = a[5];
				t.ivy = a[6]; t.talehma = a[7]; t.drake = a[8]; t.teellaGhost = a[9]; t.teellaGuards = new[] { a[10], a[11], a[12] };
				Scenes.Obj("weapon", typeof(MeshFilter), typeof(MeshRenderer)).transform.parent = t.teella.transform;
				t.mainCamera = cam;
				t.Slots = (slots)cam.GetComponent(typeof(slots));
				t.levelMusic = TeellaInactive("levelMusic", typeof(AudioSource));
				t.teellaDests = TeellaObjs("teellaDest", 3);
				t.shots = TeellaObjs("shot", 6);	// the six heroes' spells at Teella and her guards
				t.weaponMounts = TeellaObjs("weaponMount", 4);
				t.explosions = TeellaObjs("explosion", 6, false);
				t.ring = TeellaInactive("ring");
				t.ring.transform.position = p.position;
				t.ring.transform.rotation = p.rotation;
				kombat = (GameObject)Object.Instantiate(Scenes.Prefab("_netplayers/Dorbera"), p.position + p.forward * 3, p.rotation * Quaternion.Euler(0, 180, 0));
				kombat.tag = "Enemy";
				kombat.AddComponent(typeof(AIIxleniaShade));
				kombat.SetActive(false);
				t.dorberaKombat = kombat;
				t.mobs = TeellaInactive("mobs");
			});
			TeellaPageCutSceneAndHints(40);
			Assert.True(kombat.activeSelf);	// Dorbera in the ring, facing the player
			Assert.Equal(tut.ring.transform.position, p.position);
			EngineHost.Send(kombat, "loadMesh", null);
			// the mana skribe (Shine, in the second row's second cell) dragged from the inventory onto the bar's key 5 and used
			Do("press I", "frames 2", "move 480 288", "hold Mouse0", "frames 1", "move 106 706", "frames 1", "release Mouse0", "frames 1", "move 800 400", "press I", "press Alpha5", "frames 2");
			Assert.Equal(1, TeellaSmilies);
			// the vampire drain, dragged from the powers window onto the bar's F1 (the window's drop), cast at Dorbera
			ToBar(spells.KE_SPELLS.VAMPHEAL);
			Do("press F1");
			Until(() => TeellaSmilies >= 2, 5);
			Assert.Equal(2, TeellaSmilies);
			Assert.True(Until(() => Drawn("fullScreenTutorialPics2"), 10, 5));	// the next lesson's hint
		}

		[Fact]
		public void TheTeellaLiveTutorialsFirstLessonIsDoneByMovingAndDodgingTheLightning()
		{
			GameObject player = TeellaStory();
			GameObject cam = GameObject.Find("Player_Camera");
			cam.AddComponent(typeof(GlowEffectIsland));	// the fade to white
			// the actors' animations are the engine's list, which the script's KE_ANIMATIONINDEX values index
			object kw = GameObject.Find("_KWAS_GameObj").GetComponent(typeof(KWASEngine));
			string[] anis = ((string[])typeof(KWASEngine).GetField("AniNames", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(kw)).Select(n => n.Replace(".kaf", "")).ToArray();
			var strike = new Vector3(0, 84, 0);	// the lightning's last strike, on a ledge
			TeellaScene<teellaliveTutorial>(new[] { "dorbera", "teella", "teellaTrans", "teellaDead" }, anis, 7, (t, a) =>
			{
				t.dorbera = a[0]; t.teella = a[1]; t.teellaTrans = a[2]; t.teellaDead = a[3];
				t.mainCamera = cam;
				t.levelMusic = TeellaInactive("levelMusic", typeof(AudioSource));
				t.seekerMats = new[] { Scenes.Obj("seekerMat0", typeof(MeshRenderer)), Scenes.Obj("seekerMat1", typeof(MeshRenderer)), new GameObject("seekerMat2") };
				t.seekerrot = new RotateObject[0];
				t.seekerAS = (AudioSource)Scenes.Obj("seeker", typeof(AudioSource)).GetComponent(typeof(AudioSource));
				t.karas = TeellaObjs("kara", 2);
				t.karaDest = new GameObject("karaDest");
				t.acadamy = new GameObject("acadamy");
				t.snds = TeellaObjs("snd", 15, false);
				t.dlite = new[] { (Light)Scenes.Obj("dlite0", typeof(Light)).GetComponent(typeof(Light)), (Light)Scenes.Obj("dlite1", typeof(Light)).GetComponent(typeof(Light)) };
				t.krystals = new FollowSpline[0];
				t.rotates = new RotateObject[0];
				t.KaRaEyes = TeellaObjs("KaRaEye", 1, false);
				t.lightening = TeellaObjs("lightning", 10, false);	// five strikes, in pairs
				foreach (GameObject l in t.lightening) l.transform.position = strike;
				var ledge = (BoxCollider)new GameObject("ledge").AddComponent(typeof(BoxCollider));
				ledge.transform.position = strike - Vector3.up * 0.5f;
				ledge.size = new Vector3(40, 1, 40);
				new GameObject("spawnPoint").transform.position = strike;
				t.teellaDests = TeellaObjs("teellaDest", 3);
				t.dorberaDests = TeellaObjs("dorberaDest", 3);
			});
			TeellaPageCutSceneAndHints(60);
			Assert.Equal(strike + Vector3.up, player.transform.position);	// at the lightning's last strike
			Do("hold W", "wait 2", "release W", "frames 2");	// forward, out of the strike's reach
			Assert.Equal(1, TeellaSmilies);
			Until(() => TeellaSmilies >= 2, 4);
			Assert.Equal(2, TeellaSmilies);	// the strike missed
			Assert.True(Until(() => Drawn("fullScreenTutorialPics2"), 20, 5));	// Teella falls; the next lesson's hint
		}
	}
}
