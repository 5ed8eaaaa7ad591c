// The tutorials, each in its level: the title's Tutorial loads "forest_tutorial" (Dorbera's), whose exit loads
// "krystal_kavern" (Krei's), whose exit loads "cathedral_LOD" (the Ogre's), whose exit loads "acadamy" (Teella's), whose
// exit loads "mainmenu" (Teella Live's). Each level holds its own game manager in tutorial mode with the tutorial's
// character (IxleniaSelect.demoIxlenia) and its "step done" sound, the level's standard objects, then the tutorial.
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>Lays out the tutorial level of that name; false for any other level.</summary>
		static bool Tutorial(string level)
		{
			switch (level)
			{
				case "forest_tutorial": ForestTutorial(); return true;
				case "krystal_kavern": KreiTutorial(); return true;
				case "cathedral_LOD": OgreTutorial(); CathedralIntro(); return true;
				case "acadamy": TeellaTutorial(); return true;
				case "mainmenu": TeellaLiveTutorial(); return true;
				default: return false;
			}
		}

		/// <summary>The game manager in tutorial mode with the tutorial's character, then the level's standard objects.</summary>
		static GameObject TutorialLevel(string level, string character)
		{
			IxleniaSelect ks = PlayerSelect();
			ks.isTutorial = true;
			ks.demoIxlenia = Prefab("_netplayers/" + character);
			ks.gameObject.AddComponent(typeof(AudioSource));	// the tutorial's "step done" sound
			Level(level);
			return GameObject.Find("Player_Camera");
		}

		/// <summary>The title's tutorial: the Dorbera tutorial with its actors, rings and cut-scene cameras. Lesson 1: the
		/// player, put where Dorbera stood (dorberaDests[1], on a ledge above the height 132: one who falls below it is put
		/// back there), jumps, then walks into the ledge's trigger, which plays Dorbera's cut-scene and then removes the wall
		/// of fire (animSeqTrig.offObj).</summary>
		static void ForestTutorial()
		{
			GameObject cam = TutorialLevel("forest_tutorial", "Dorbera");
			GameObject dorbera = Obj("dorbera", typeof(MeshFilter), typeof(MeshRenderer), typeof(KWASAni));
			GameObject teellaActor = Obj("teellaActor", typeof(MeshFilter), typeof(MeshRenderer), typeof(KWASAni));
			GameObject teella = Foe("teella", "Teella", new Vector3(0, 0, 30), Quaternion.Euler(0, 180, 0));	// the player's foe in the last rings
			teella.SetActive(false);
			GameObject wallOfFire = Inactive("wallOfFire");
			var ground = (BoxCollider)new GameObject("ledge").AddComponent(typeof(BoxCollider));	// where lesson 1 is done
			ground.transform.position = new Vector3(0, 132.5f, 4);
			ground.size = new Vector3(20, 1, 20);
			var aSeqTrig = Trig<animSeqTrig>("animSeqTrig", new Vector3(0, 134, 6), new Vector3(6, 2, 2), true);	// ahead on the ledge: Dorbera's cut-scene, then the wall of fire goes
			aSeqTrig.mainCamera = cam;
			aSeqTrig.trigCam = new GameObject("trigCam");
			aSeqTrig.hiddingPos = new GameObject("hiddingPos");	// the player waits out of sight while Dorbera plays
			aSeqTrig.hiddingPos.transform.position = new Vector3(0, 200, 0);
			aSeqTrig.sceneActor = dorbera;
			aSeqTrig.animNum = new[] { 1 };
			aSeqTrig.animMix = new[] { false };
			aSeqTrig.yieldDuration = new[] { 2f };
			aSeqTrig.offObj = wallOfFire;
			for (int i = 0; i < 9; i++) new GameObject("Camera" + i);	// the cut-scene's shots, in order
			// the tutorial comes last: its Start finds the actors started
			var t = (dorberaTutorial)new GameObject("tutorial").AddComponent(typeof(dorberaTutorial));
			Art(t);
			t.mainCamera = cam;
			t.Slots = (slots)cam.GetComponent(typeof(slots));
			t.Slots.flagSolid = EngineHost.Prefab("flagSolid", f => { });	// the flag that shows Ivy's place
			t.levelMusic = Inactive("levelMusic", typeof(AudioSource));
			t.dorbera = dorbera;
			t.dorberaDests = Objs("dorberaDest", 2);
			t.dorberaDests[0].transform.position = new Vector3(0, 134, -4);
			t.dorberaDests[1].transform.position = new Vector3(0, 134, 0);	// on the ledge (its top at 133: the player stands 1 m above it), where lesson 1 begins
			t.teellaActor = teellaActor;
			t.teella = teella;
			t.teellaShield = Obj("teellaShield", typeof(MeshRenderer));
			t.teellaDests = Objs("teellaDest", 8);
			t.rings = Objs("ring", 4);	// the lessons' places, nearer Teella each: the shots, the slide to her, her grab
			for (int i = 0; i < 4; i++) { t.rings[i].transform.position = new Vector3(0, 0, new[] { 0, 20, 25, 29 }[i]); t.rings[i].SetActive(false); }
			t.ivy = new GameObject("ivy");
			t.wallOfFire = wallOfFire;
			t.foeSpell = Inactive("foeSpell");
			t.henchie = Prefab("_henchies/Teella");
			t.brutalMoveSnd = new AudioSource[3];
			for (int i = 0; i < 3; i++) t.brutalMoveSnd[i] = (AudioSource)Inactive("brutalMove" + i, typeof(AudioSource)).GetComponent(typeof(AudioSource));
			t.aSeqTrig = aSeqTrig;
		}

		/// <summary>An actor of a scene, animated by KWASAni (loaded behind the key), under its parent at a place there: its model
		/// (kmfPath + model) and those animations (kafPath + each of anis).</summary>
		static KWASAni Actor(string name, Transform parent, Vector3 local, string model, string[] anis, string kmfPath = "kmf/", string kafPath = "kaf/")
		{
			GameObject go = Obj(name, parent, local, true, typeof(MeshFilter), typeof(MeshRenderer), typeof(KWASAni));
			var ani = (KWASAni)go.GetComponent(typeof(KWASAni));
			ani.kmfPath = kmfPath;
			ani.kmfFile = model;
			ani.kafPath = kafPath;
			ani.kafFiles = anis;
			return ani;
		}

		/// <summary>An actor of a cut-scene with that many animations, in its own folder.</summary>
		static KWASAni Actor(string name, Vector3 at, int animations)
		{
			return Actor(name, null, at, name, Enumerable.Range(0, animations).Select(i => "ani" + i).ToArray(), name + "/", name + "/");
		}

		/// <summary>A fighter of the scene (a character with its AI), not attacking until the tutorial lets it.</summary>
		static GameObject Foe(string name, string character, Vector3 at, Quaternion facing)
		{
			var go = (GameObject)Object.Instantiate(Prefab("_netplayers/" + character), at, facing);
			go.name = name;
			go.tag = "Enemy";
			((AIIxleniaShade)go.AddComponent(typeof(AIIxleniaShade))).dontAttack = true;
			return go;
		}

		/// <summary>The cut-scene's shots "Camera0".."CameraN"; those named fly a path (standing still at its stop).</summary>
		static void ShotCameras(int count, params int[] paths)
		{
			for (int i = 0; i < count; i++)
			{
				var cam = new GameObject("Camera" + i);
				cam.transform.position = new Vector3(0, 3, -6);
				if (System.Array.IndexOf(paths, i) < 0) continue;
				var fs = (FollowSpline)cam.AddComponent(typeof(FollowSpline));
				fs.Points = Enumerable.Repeat(cam.transform.position, 6).ToArray();
				fs.Rotations = Enumerable.Repeat(Quaternion.identity, 6).ToArray();
				fs.enabled = false;
			}
		}

		/// <summary>The shots "Camera0".."CameraN", each a still camera path with a stop at its third point.</summary>
		static void StopCameras(int count)
		{
			for (int i = 0; i < count; i++)
			{
				var fs = (FollowSpline)new GameObject("Camera" + i).AddComponent(typeof(FollowSpline));
				fs.Points = new Vector3[11];
				fs.Rotations = Enumerable.Repeat(Quaternion.identity, 11).ToArray();
				fs.Speeds = new float[0];
				fs.Speed = 4;
				fs.stopIDX = 2;
				fs.enabled = false;
			}
		}

		/// <summary>A tutorial's last fight (inactive until the lessons are done): a spawner that sends its one mob out at once
		/// (no battle theatre) and is gone with it.</summary>
		static GameObject LastFight(string name, string text, Vector3 at)
		{
			AISpawner mobs = Spawner(name, null, at, Prefab("_netplayers/Teella"), text, true);
			mobs.preSpawn = true;
			mobs.gameObject.SetActive(false);
			return mobs.gameObject;
		}

		/// <summary>That many objects in a row in front of the spawn point.</summary>
		static GameObject[] Row(string name, int count, bool active = true)
		{
			GameObject[] a = Objs(name, count);
			for (int i = 0; i < count; i++) { a[i].transform.position = new Vector3(i, 0, 4); a[i].SetActive(active); }
			return a;
		}

		/// <summary>The Krei tutorial: Teella meets Krei, they duel, her bones become skeletons; then the ring.</summary>
		static void KreiTutorial()
		{
			GameObject cam = TutorialLevel("krystal_kavern", "Teella");
			KWASAni krei = Actor("krei", Vector3.zero, 11), teella = Actor("teella", new Vector3(0, 0, 8), 12);
			KWASAni[] group = { Actor("ogre", new Vector3(-4, 0, -8), 3), Actor("dorbera", new Vector3(-2, 0, -8), 3), Actor("blazie", new Vector3(0, 0, -8), 2),
				Actor("ivy", new Vector3(2, 0, -8), 3), Actor("drake", new Vector3(4, 0, -8), 3), Actor("cleria", new Vector3(6, 0, -8), 11) };
			ShotCameras(13, 0, 3, 12);
			GameObject bone = Obj("bone", typeof(MeshFilter), typeof(MeshRenderer), typeof(RotateObject));
			((Behaviour)bone.GetComponent(typeof(RotateObject))).enabled = false;
			var t = (kreiTutorial)new GameObject("tutorial").AddComponent(typeof(kreiTutorial));
			Art(t);
			t.mainCamera = cam;
			t.Slots = (slots)cam.GetComponent(typeof(slots));
			t.levelMusic = Inactive("levelMusic", typeof(AudioSource));
			t.krei = krei.gameObject; t.teella = teella.gameObject;
			t.ogre = group[0].gameObject; t.dorbera = group[1].gameObject; t.blazie = group[2].gameObject; t.ivy = group[3].gameObject; t.drake = group[4].gameObject; t.cleria = group[5].gameObject;
			t.talehma = new GameObject("talehma");
			t.kreiDest = new GameObject("kreiDest");
			t.teellaDests = Objs("teellaDest", 2);
			t.teellaDests[0].transform.position = new Vector3(0, 0, 3);
			t.teellaDests[1].transform.position = new Vector3(0, 0, 6);
			t.groupDest = new GameObject("groupDest");
			t.groupDest.transform.position = new Vector3(0, 0, -4);
			t.sparks = Inactive("sparks");
			t.foodPuff = Inactive("foodPuff");
			t.summonBones = new GameObject("summonBones");
			t.summonFire = new GameObject("summonFire");
			bone.transform.parent = t.summonBones.transform;
			t.themBones = new[] { bone };
			t.skeletons = new[] { Foe("skeleton", "Teella", new Vector3(1, 0, 2.5f), Quaternion.identity) };
			t.skeletonFires = new[] { Inactive("skeletonFire") };
			t.snds = Row("snd", 18, false);
			t.ring = Inactive("ring");
			t.henchie = Prefab("_henchies/Dorbera");	// who joins the player for the last fight
			t.mobs = LastFight("skeletonSpawner", "Skeletons", new Vector3(0, 0, 8));	// beside the ring
			t.endSceneDests = Objs("endSceneDest", 4);	// the heroes gather at the last and go
		}

		/// <summary>The Ogre tutorial: Teella strikes the ogre's staff, Dorbera and Ivy come, Teella summons claws and a
		/// magic ball and leaves; then the ring with the death knight.</summary>
		static void OgreTutorial()
		{
			GameObject cam = TutorialLevel("cathedral_LOD", "Teella");
			KWASAni ogre = Actor("ogre", new Vector3(0, 0, 5), 5), teella = Actor("teella", new Vector3(0, 0, 9), 8);
			KWASAni dorbera = Actor("dorbera", new Vector3(-3, 0, 8), 2), ivy = Actor("ivy", new Vector3(3, 0, 8), 2);
			ShotCameras(11);
			var t = (ogreTutorial)new GameObject("tutorial").AddComponent(typeof(ogreTutorial));
			Art(t);
			t.mainCamera = cam;
			t.levelMusic = Inactive("levelMusic", typeof(AudioSource));
			t.ogre = ogre.gameObject; t.teella = teella.gameObject; t.dorbera = dorbera.gameObject; t.ivy = ivy.gameObject;
			t.talehma = new GameObject("talehma");
			t.teellaWeapon = Obj("teellaWeapon", typeof(MeshRenderer));
			t.teellaWeapon.transform.parent = teella.transform;
			t.teellaDests = Row("teellaDest", 7);
			t.dorberaDests = Row("dorberaDest", 4);	// the last two: the end scene's walk
			t.ivyDests = Row("ivyDest", 4);
			t.ogreDests = Row("ogreDest", 2);
			t.talehmaDests = Row("talehmaDest", 2);
			t.foeDests = Row("foeDest", 2);
			t.teellaHeadStart = new Vector3[3];	// her head turns to the ogre, then to Dorbera
			t.teellaHeadDest = new[] { Vector3.zero, new Vector3(0, 30, 0), new Vector3(0, -30, 0) };
			t.teellaHeadLerpSpeed = new[] { 0.05f, 0.05f, 0.05f };
			t.rings = new[] { Inactive("ring0") };
			t.deathKnight = Foe("deathKnight", "Teella", new Vector3(0, 0, 1.5f), Quaternion.identity);
			t.deathKnight.SetActive(false);
			t.sparks = Inactive("sparks");
			t.sparks_claws = Inactive("sparks_claws");
			t.sparks_claws_parts = Inactive("sparks_claws_parts");
			t.magicballFoe = Inactive("magicballFoe");
			t.impackSnd = Inactive("impackSnd");
			t.staffSnd = Inactive("staffSnd");
			t.femaleSnd = Inactive("femaleSnd");
			t.OgreSnd = Inactive("OgreSnd");
			t.ClawSummonSnd = Inactive("ClawSummonSnd");
			t.mobs = LastFight("ogreSpawner", "Ogres", new Vector3(0, 0, 8));	// about from the start: put away after the intro, let loose with the knight after the lessons
			t.mobs.SetActive(true);
			t.henchie = Prefab("_henchies/Dorbera");	// who joins the player for it
		}

		static KWASAni[] Actors(string[] names, string[] anis) { return names.Select(n => Actor(n, null, Vector3.zero, n, anis, n + "/", n + "/")).ToArray(); }

		/// <summary>Teella's tutorial, the ending: the heroes meet Teella and her guards; then the ring, facing Dorbera, whom
		/// the ring heals each step but whose health must outlast one beat of the level-92 player's vampire drain (about 400);
		/// then the last fight, the player, a henchie and an ally spawner's mob against the foes' spawner; then the end
		/// scene (Dorbera raised, Teella's ghost), the fade to white, the credits and Teella Live's level.</summary>
		static void TeellaTutorial()
		{
			GameObject cam = TutorialLevel("acadamy", "Teella");
			GameObject[] a = Actors(new[] { "krei", "blazie", "cleria", "ogre", "dorbera", "teella", "ivy", "talehma", "drake", "teellaGhost", "guard0", "guard1", "guard2" },
				new[] { "wait", "walk", "pose", "cast", "fall", "rez", "stand", "draw", "clash" }).Select(k => k.gameObject).ToArray();
			StopCameras(13);	// the intro's five shots, the end scene's eight (Camera5..12)
			var t = (teellaTutorial)new GameObject("tutorial").AddComponent(typeof(teellaTutorial));
			Art(t);
			t.krei = a[0]; t.blazie = a[1]; t.cleria = a[2]; t.ogre = a[3]; t.dorbera = a[4]; t.teella = a[5];
			t.ivy = a[6]; t.talehma = a[7]; t.drake = a[8]; t.teellaGhost = a[9]; t.teellaGuards = new[] { a[10], a[11], a[12] };
			Obj("weapon", typeof(MeshFilter), typeof(MeshRenderer)).transform.parent = t.teella.transform;
			Obj("weapon", typeof(MeshRenderer)).transform.parent = t.dorbera.transform;
			cam.AddComponent(typeof(GlowEffectIsland));	// the fade to white
			t.credits = new[] { Tex("credits0", 128, 128) };
			t.mainCamera = cam;
			t.Slots = (slots)cam.GetComponent(typeof(slots));
			t.levelMusic = Inactive("levelMusic", typeof(AudioSource));
			t.teellaDests = Objs("teellaDest", 3);
			t.shots = Objs("shot", 6);	// the six heroes' spells at Teella and her guards
			t.weaponMounts = Objs("weaponMount", 4);
			t.explosions = Objs("explosion", 6);
			foreach (GameObject e in t.explosions) e.SetActive(false);
			t.ring = Inactive("ring");	// at the spawn point
			t.dorberaKombat = Foe("dorberaKombat", "Dorbera", new Vector3(0, 0, 3), Quaternion.Euler(0, 180, 0));
			((IxleniaAttack)t.dorberaKombat.GetComponent(typeof(IxleniaAttack))).Con = 75;	// a hero's, as the tutorial's Teella has (IxleniaSelect.setDemoPlayer): a mob's health is (Con + Str / 2) times its level's
			t.dorberaKombat.SetActive(false);
			t.snds = Row("snd", 13, false);
			t.henchie = Prefab("_henchies/Dorbera");	// who joins the player for the last fight
			t.mobs = LastFight("foeSpawner", "Foes", new Vector3(0, 0, 8));
			t.mymob = LastFight("allySpawner", "Allies", new Vector3(4, 0, 8));	// the player's side (team 0)
			((AISpawner)t.mymob.GetComponent(typeof(AISpawner))).spawnerTypes = new[] { Prefab("_netplayers/Dorbera") };
			t.rezFX = Inactive("rezFX");	// where Dorbera is raised
			t.EndMusic = Inactive("EndMusic", typeof(AudioSource));
		}

		/// <summary>Teella Live's tutorial: Dorbera meets Teella by the academy, the seeker's lightning strikes five times
		/// (the last on a ledge, where the lesson puts the player), Teella falls to the level's spawn point.</summary>
		static void TeellaLiveTutorial()
		{
			GameObject cam = TutorialLevel("mainmenu", "Teella");
			cam.AddComponent(typeof(GlowEffectIsland));	// the fade to white
			// the actors' animations are the engine's list, which the script's KE_ANIMATIONINDEX values index
			object kw = GameObject.Find("_KWAS_GameObj").GetComponent(typeof(KWASEngine));
			string[] anis = ((string[])typeof(KWASEngine).GetField("AniNames", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(kw)).Select(n => n.Replace(".kaf", "")).ToArray();
			GameObject[] a = Actors(new[] { "dorbera", "teella", "teellaTrans", "teellaDead" }, anis).Select(k => k.gameObject).ToArray();
			StopCameras(7);
			var strike = new Vector3(0, 84, 0);	// the lightning's last strike, on a ledge
			new GameObject("spawnPoint");	// where Teella's fall puts the player (the script finds it by name)
			var ledge = (BoxCollider)new GameObject("ledge").AddComponent(typeof(BoxCollider));
			ledge.transform.position = strike - Vector3.up * 0.5f;
			ledge.size = new Vector3(40, 1, 40);
			var t = (teellaliveTutorial)new GameObject("tutorial").AddComponent(typeof(teellaliveTutorial));
			Art(t);
			t.dorbera = a[0]; t.teella = a[1]; t.teellaTrans = a[2]; t.teellaDead = a[3];
			t.mainCamera = cam;
			t.levelMusic = Inactive("levelMusic", typeof(AudioSource));
			t.seekerMats = new[] { Obj("seekerMat0", typeof(MeshRenderer)), Obj("seekerMat1", typeof(MeshRenderer)), new GameObject("seekerMat2") };
			t.seekerrot = new RotateObject[0];
			t.seekerAS = (AudioSource)Obj("seeker", typeof(AudioSource)).GetComponent(typeof(AudioSource));
			t.karas = Objs("kara", 2);
			t.karaDest = new GameObject("karaDest");
			t.acadamy = new GameObject("acadamy");
			t.snds = Objs("snd", 15);
			foreach (GameObject s in t.snds) s.SetActive(false);
			t.dlite = new[] { (Light)Obj("dlite0", typeof(Light)).GetComponent(typeof(Light)), (Light)Obj("dlite1", typeof(Light)).GetComponent(typeof(Light)) };
			t.krystals = new FollowSpline[0];
			t.rotates = new RotateObject[0];
			t.KaRaEyes = new[] { Inactive("KaRaEye0") };
			t.lightening = Objs("lightning", 10);	// five strikes, in pairs
			foreach (GameObject l in t.lightening) { l.transform.position = strike; l.SetActive(false); }
			t.teellaDests = Objs("teellaDest", 3);
			t.dorberaDests = Objs("dorberaDest", 3);
			SeekerChase(t);
		}

		/// <summary>Teella Live's last lesson (no level follows it): the portal gate the seeker comes through, the ledge at the
		/// repellers' foot where the lesson puts the player (facing the seeker; one below the height 30 starts again), the
		/// repeller ahead (jumped into: a propeller's thrust only lifts one off the ground) that throws the player past the
		/// heights 65, 85 and 100, where the lesson is done: Teella falls, the last pages.</summary>
		static void SeekerChase(teellaliveTutorial t)
		{
			var foot = new Vector3(100, 50, 0);	// away from the lightning's ledge
			t.portalGate = Inactive("portalGate");
			var ground = (BoxCollider)(t.firstRepeller = new GameObject("firstRepeller")).AddComponent(typeof(BoxCollider));
			t.firstRepeller.transform.position = foot;
			ground.center = -Vector3.up * 0.5f;
			ground.size = new Vector3(30, 1, 30);
			var repeller = Trig<propellerTrig>("repeller", foot + new Vector3(0, 2.6f, 4), new Vector3(2, 1, 2), true);	// above the ground: one jumps into it
			repeller.power = 60;
			t.seeker = new GameObject("seeker");
			t.seeker.transform.position = foot + new Vector3(0, 1, 40);
		}
	}
}
