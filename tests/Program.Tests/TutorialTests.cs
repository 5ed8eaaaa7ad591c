// The tutorial scenes that no code loads by name (level content): each is laid out in the story's first level with the
// game manager in tutorial mode, as its scene would hold it. The job: the full-screen page and its button, the intro
// cut-scene, the first lesson's hint pages and step, and the step done as a player does it.
using System;
using Example;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests
{
	public partial class TutorialTests : GameTest
	{

		/// <summary>Story mode with the tutorial laid out in its level, the game manager in tutorial mode with its "step done"
		/// sound; the actors started as the key would let them.</summary>
		void KreiOgreInStory(Func<KWASAni[]> layout)
		{
			Action<string> load = EngineHost.SceneLoader;
			EngineHost.SceneLoader = level =>
			{
				load(level);
				if (level != "adobe_inside") return;
				GameObject ks = GameObject.Find("_PlayerSelect");
				((IxleniaSelect)ks.GetComponent(typeof(IxleniaSelect))).isTutorial = true;
				ks.AddComponent(typeof(AudioSource));
				foreach (KWASAni actor in layout()) actor.SendMessage("init");
			};
			IntoStory();
		}

		/// <summary>An actor of the cut-scene with that many animations.</summary>
		static KWASAni KreiOgreActor(string name, Vector3 at, int animations)
		{
			GameObject go = Scenes.Obj(name, typeof(MeshFilter), typeof(MeshRenderer), typeof(KWASAni));
			go.transform.position = at;
			var ani = (KWASAni)go.GetComponent(typeof(KWASAni));
			ani.kmfPath = ani.kafPath = name + "/";
			ani.kmfFile = name;
			ani.kafFiles = new string[animations];
			for (int i = 0; i < animations; i++) ani.kafFiles[i] = "ani" + i;
			return ani;
		}

		/// <summary>A fighter of the scene (a character with its AI), not attacking until the tutorial lets it.</summary>
		static GameObject KreiOgreFoe(string name, Vector3 at)
		{
			var go = (GameObject)Object.Instantiate(Scenes.Prefab("_netplayers/Teella"), at, Quaternion.identity);
			go.name = name;
			go.tag = "Enemy";
			((AIIxleniaShade)go.AddComponent(typeof(AIIxleniaShade))).dontAttack = true;
			return go;
		}

		/// <summary>The cut-scene's shots "Camera0".."CameraN"; those named fly a path (here standing still at its stop).</summary>
		static void KreiOgreCameras(int count, params int[] paths)
		{
			for (int i = 0; i < count; i++)
			{
				var cam = new GameObject("Camera" + i);
				cam.transform.position = new Vector3(0, 3, -6);
				if (Array.IndexOf(paths, i) < 0) continue;
				var fs = (FollowSpline)cam.AddComponent(typeof(FollowSpline));
				fs.Points = new Vector3[6];
				fs.Rotations = new Quaternion[6];
				for (int p = 0; p < 6; p++) { fs.Points[p] = cam.transform.position; fs.Rotations[p] = Quaternion.identity; }
				fs.enabled = false;
			}
		}

		static GameObject[] KreiOgreObjs(string name, int count, bool active = true)
		{
			var a = new GameObject[count];
			for (int i = 0; i < count; i++) { a[i] = new GameObject(name + i); a[i].transform.position = new Vector3(i, 0, 4); a[i].SetActive(active); }
			return a;
		}

		static GameObject KreiOgreInactive(string name, params Type[] components)
		{
			GameObject go = Scenes.Obj(name, components);
			go.SetActive(false);
			return go;
		}

		/// <summary>The page's button, then the intro cut-scene up to the first lesson's hint pages, turned with Next.</summary>
		void KreiOgrePageThenHints()
		{
			Assert.True(Drawn("mainPagePic"));
			Do("move 460 620", "click 460 620");	// the page's button; then the cut-scene
			for (int i = 0; i < 90 && !Drawn("fullScreenTutorialPics0"); i++) Do("wait 1");
			Assert.False(Drawn("mainPagePic"));
			Assert.True(Drawn("fullScreenTutorialPics0"));	// the first hint page
			Do("move 880 620", "click 880 620", "wait 1.1");
			Assert.True(Drawn("fullScreenTutorialPics1"));
			Do("click 880 620", "frames 2");
			Assert.True(Drawn("tutorialPics0"));	// the first step's picture
		}

		/// <summary>The Krei tutorial: Teella meets Krei, they duel, her bones become skeletons; then the ring.</summary>
		KWASAni[] KreiTutorialLayout()
		{
			KWASAni krei = KreiOgreActor("krei", Vector3.zero, 11), teella = KreiOgreActor("teella", new Vector3(0, 0, 8), 12);
			KWASAni[] actors = { krei, teella, KreiOgreActor("ogre", new Vector3(-4, 0, -8), 3), KreiOgreActor("dorbera", new Vector3(-2, 0, -8), 3),
				KreiOgreActor("blazie", new Vector3(0, 0, -8), 2), KreiOgreActor("ivy", new Vector3(2, 0, -8), 3),
				KreiOgreActor("drake", new Vector3(4, 0, -8), 3), KreiOgreActor("cleria", new Vector3(6, 0, -8), 11) };
			KreiOgreCameras(13, 0, 3, 12);
			GameObject bone = Scenes.Obj("bone", typeof(MeshFilter), typeof(MeshRenderer), typeof(RotateObject));
			((Behaviour)bone.GetComponent(typeof(RotateObject))).enabled = false;
			GameObject cam = GameObject.Find("Player_Camera");
			var t = (kreiTutorial)new GameObject("tutorial").AddComponent(typeof(kreiTutorial));
			Scenes.Art(t);
			t.mainCamera = cam;
			t.Slots = (slots)cam.GetComponent(typeof(slots));
			t.levelMusic = KreiOgreInactive("levelMusic", typeof(AudioSource));
			t.krei = krei.gameObject; t.teella = teella.gameObject;
			t.ogre = actors[2].gameObject; t.dorbera = actors[3].gameObject; t.blazie = actors[4].gameObject; t.ivy = actors[5].gameObject; t.drake = actors[6].gameObject; t.cleria = actors[7].gameObject;
			t.talehma = new GameObject("talehma");
			t.kreiDest = new GameObject("kreiDest");
			t.teellaDests = new[] { new GameObject("teellaDest0"), new GameObject("teellaDest1") };
			t.teellaDests[0].transform.position = new Vector3(0, 0, 3);
			t.teellaDests[1].transform.position = new Vector3(0, 0, 6);
			t.groupDest = new GameObject("groupDest");
			t.groupDest.transform.position = new Vector3(0, 0, -4);
			t.sparks = KreiOgreInactive("sparks");
			t.foodPuff = KreiOgreInactive("foodPuff");
			t.summonBones = new GameObject("summonBones");
			t.summonFire = new GameObject("summonFire");
			bone.transform.parent = t.summonBones.transform;
			t.themBones = new[] { bone };
			t.skeletons = new[] { KreiOgreFoe("skeleton", new Vector3(1, 0, 2.5f)) };
			t.skeletonFires = new[] { KreiOgreInactive("skeletonFire") };
			t.snds = KreiOgreObjs("snd", 18, false);
			t.ring = KreiOgreInactive("ring");
			return actors;
		}

		[Fact]
		public void TheKreiTutorialShowsItsPageThenItsFirstLessonWhoseStepAdvances()
		{
			KreiOgreInStory(KreiTutorialLayout);
			KreiOgrePageThenHints();
			Assert.True(GameObject.Find("ring").activeSelf);
			GameObject skeleton = GameObject.Find("skeleton");
			Assert.True(skeleton.activeSelf);	// the bones thrown have become a skeleton
			// the step: a damage skribe from the action bar, the weapon drawn (on a step towards the skeleton: drawn after a
			// long stand it is put away at once), a strike that hurts it
			Vector3 at = skeleton.transform.position; at.y = Player.transform.position.y;
			Player.transform.LookAt(at);
			Do("press F3", "hold W", "frames 5", "release W", "press F");
			Assert.True(Until(() => ((IxleniaControls)Player.GetComponent(typeof(IxleniaControls))).IsWeaponMounted(), 8));
			Assert.True(Until(() => { if (Time.frameCount % 50 == 0) Do("press Alpha1"); return Drawn("smilie"); }, 10));
			Assert.True(Until(() => Drawn("fullScreenTutorialPics2"), 5));	// the next lesson's hint page
		}

		/// <summary>The Ogre tutorial: Teella strikes the ogre's staff, Dorbera and Ivy come, Teella summons claws and a
		/// magic ball and leaves; then the ring with the death knight.</summary>
		KWASAni[] OgreTutorialLayout()
		{
			KWASAni ogre = KreiOgreActor("ogre", new Vector3(0, 0, 5), 5), teella = KreiOgreActor("teella", new Vector3(0, 0, 9), 8);
			KWASAni[] actors = { ogre, teella, KreiOgreActor("dorbera", new Vector3(-3, 0, 8), 2), KreiOgreActor("ivy", new Vector3(3, 0, 8), 2) };
			KreiOgreCameras(11);
			GameObject cam = GameObject.Find("Player_Camera");
			var t = (ogreTutorial)new GameObject("tutorial").AddComponent(typeof(ogreTutorial));
			Scenes.Art(t);
			t.mainCamera = cam;
			t.levelMusic = KreiOgreInactive("levelMusic", typeof(AudioSource));
			t.ogre = ogre.gameObject; t.teella = teella.gameObject; t.dorbera = actors[2].gameObject; t.ivy = actors[3].gameObject;
			t.talehma = new GameObject("talehma");
			t.teellaWeapon = Scenes.Obj("teellaWeapon", typeof(MeshRenderer));
			t.teellaWeapon.transform.parent = teella.transform;
			t.teellaDests = KreiOgreObjs("teellaDest", 7);
			t.dorberaDests = KreiOgreObjs("dorberaDest", 2);
			t.ivyDests = KreiOgreObjs("ivyDest", 2);
			t.foeDests = KreiOgreObjs("foeDest", 2);
			t.teellaHeadStart = new Vector3[3];	// her head turns to the ogre, then to Dorbera
			t.teellaHeadDest = new[] { Vector3.zero, new Vector3(0, 30, 0), new Vector3(0, -30, 0) };
			t.teellaHeadLerpSpeed = new[] { 0.05f, 0.05f, 0.05f };
			t.rings = new[] { KreiOgreInactive("ring0") };
			t.deathKnight = KreiOgreFoe("deathKnight", new Vector3(0, 0, 1.5f));
			t.deathKnight.SetActive(false);
			t.sparks = KreiOgreInactive("sparks");
			t.sparks_claws = KreiOgreInactive("sparks_claws");
			t.sparks_claws_parts = KreiOgreInactive("sparks_claws_parts");
			t.magicballFoe = KreiOgreInactive("magicballFoe");
			t.impackSnd = KreiOgreInactive("impackSnd");
			t.staffSnd = KreiOgreInactive("staffSnd");
			t.femaleSnd = KreiOgreInactive("femaleSnd");
			t.OgreSnd = KreiOgreInactive("OgreSnd");
			t.ClawSummonSnd = KreiOgreInactive("ClawSummonSnd");
			t.mobs = KreiOgreInactive("mobs", typeof(AISpawner));	// its spawns are let loose after the lesson
			return actors;
		}

		[Fact]
		public void TheOgreTutorialShowsItsPageThenItsFirstLessonWhoseStepAdvances()
		{
			KreiOgreInStory(OgreTutorialLayout);
			KreiOgrePageThenHints();
			Assert.True(GameObject.Find("ring0").activeSelf);
			Assert.True(GameObject.Find("deathKnight").activeSelf);	// the knight in the ring
			Assert.True(((IxleniaControls)Player.GetComponent(typeof(IxleniaControls))).IsWeaponMounted());	// the weapon drawn for the lesson
			// the step: combos 1 and 2, each strike keyed again once the strike meter shows its second fill
			bool smiled = false;
			Assert.True(Until(() =>
			{
				if (!Drawn("meleeBG") || (Drawn("meleeFills1") && !Drawn("meleeFills2"))) Do("press Alpha1");
				smiled |= Drawn("smilie");	// a part of the step done
				return Drawn("fullScreenTutorialPics2");	// the next lesson's hint page
			}, 15));
			Assert.True(smiled);
		}
	}
}
