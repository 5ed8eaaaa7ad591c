// The fights of the game: the spells' prefabs the characters hold, the fight chooser's opponents, and the story's
// enemies in its first level (a mob spawner with its battle theatre, a band that roams a path, a breakable hive that is the
// boss's key, the boss, a fire, the resurrection shrine); the inn's arena; the developers' showcase fights.
using System.Linq;
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>The spells' prefabs ("magic/name"), in spells.KE_SPELLS order. A spell's action bar icon is its prefab's name with
		/// one letter added, which slots drops to load it ("arrowF", "airealstrikeF", "sonicblastF", "sonicboomF", "magic/rez").</summary>
		public static readonly string[] SpellNames = { "arrow", "dragon", "heal", "hold", "pbomb", "sbomb", "shield", "hammer", "dazzle", "lightning", "posion", "rainlightening", "airealstrike", "rez", "walloffire", "holyspear", "axe", "yorg", "valkyrie", "vampheal", "sonicboom", "sonicblast", "sonicshield" };
		static readonly System.Type[] SpellEffects = { typeof(projectile), typeof(projectile), typeof(healSpell), typeof(hold), typeof(projectile), typeof(projectile), typeof(shieldSpell), typeof(projectile), typeof(dazzleSpell), typeof(projectile), typeof(posionSpell), typeof(rainLightning), typeof(airealstrike), typeof(rezSpell), typeof(wallOfFire), typeof(projectile), typeof(projectile), typeof(yorg), typeof(valkyrie), typeof(vampheal), typeof(sonicboom), typeof(projectile), typeof(shieldSpell) };

		/// <summary>A spell's prefab: a shot flies by its projectile; a cast's effect is on a child (hold times out its parent).</summary>
		static void SpellFX(GameObject go)
		{
			int i = System.Array.IndexOf(SpellNames, go.name);
			if (i < 0) return;
			if (SpellEffects[i] == typeof(projectile)) { ((projectile)go.AddComponent(typeof(projectile))).isLightning = go.name == "lightning"; return; }
			GameObject fx = Obj("fx", go.transform, Vector3.zero, false);
			Component c = fx.AddComponent(SpellEffects[i]);
			if (c is rainLightning || c is wallOfFire || c is yorg) { var area = (BoxCollider)fx.AddComponent(typeof(BoxCollider)); area.isTrigger = true; area.size = new Vector3(8, 2, 8); }	// the area it strikes, the caster too
			if (c is rainLightning) ((rainLightning)c).lightningPreFab = EngineHost.Prefab("bolt", null);
			if (c is yorg) ((yorg)c).Yorger = Obj("Yorger", fx.transform, Vector3.zero, false);
			if (c is airealstrike) ((airealstrike)c).strikeFX = FxSpline(fx, "strike");
			if (c is valkyrie) { ((valkyrie)c).valkyrie_float = FxSpline(fx, "float"); ((valkyrie)c).valkyrie_strike = Obj("strike", fx.transform, Vector3.zero, false); }
			if (c is vampheal) { ((vampheal)c).vamp1 = FxSpline(fx, "vamp1"); ((vampheal)c).vamp3 = Obj("vamp3", fx.transform, Vector3.zero, false); }
			if (c is rezSpell || c is healSpell) ((TimedDelete)go.AddComponent(typeof(TimedDelete))).timeOut = c is rezSpell ? 2 : 5;	// gone when done: the raised one moves again, a new heal can be cast
		}

		/// <summary>A strike that comes down along a spline (one point: it is at its stop at once).</summary>
		static GameObject FxSpline(GameObject fx, string name)
		{
			var fs = (FollowSpline)Obj(name, fx.transform, Vector3.zero, false).AddComponent(typeof(FollowSpline));
			fs.Points = new[] { Vector3.zero }; fs.Rotations = new[] { Quaternion.identity }; fs.Speeds = new[] { 1f };
			fs.useLocalSpace = fs.stopAtPoint = true;
			return fs.gameObject;
		}

		/// <summary>A character's spells: the prefabs its spells component casts (the powers window lists the ones it has).</summary>
		static void CharacterSpells(GameObject character)
		{
			((spells)character.GetComponent(typeof(spells))).spellObjs = System.Array.ConvertAll(SpellNames, n => (GameObject)Resources.Load("magic/" + n, typeof(GameObject)));
		}

		/// <summary>battleChoose's opponents: Arcade picks among the first 28 below level 10, then one of the six bosses
		/// (index 28 to 33, named "…Boss", battleChoose.randomChoice).</summary>
		static GameObject[] Opponents()
		{
			string[] names = { "Imp_Scout", "Imp_Mage", "Imp_Shaman", "Imp_King", "Skeleton", "SkeletonLord", "SkeletonBoneWarrior", "Champion", "Dorbera", "Teella", "Krei", "Ogre", "Cleria", "Imp_Warrior",
				"Imp_Archer", "Imp_Brute", "Skeleton_Archer", "Skeleton_Mage", "Wolf", "Bear", "Spider", "Bat", "Shade", "Ghost", "Golem", "Troll", "Goblin", "Wraith",
				"StoneBoss", "ShadowBoss", "ShadeBoss", "SkeletonBoss", "ImpBoss", "OgreBoss" };
			return System.Array.ConvertAll(names, n => EngineHost.Prefab(n, Character));
		}

		/// <summary>Where the story's first fights stand, away from the room's spawn point; "fightSpawn" is the spawn point there.</summary>
		public static readonly Vector3 FightsAt = new Vector3(100, 0, 0);
		/// <summary>Where the spells' foe, a skeleton that never strikes, stands out from the start, ahead of the spawn point.</summary>
		public static readonly Vector3 FoesAt = FightsAt + new Vector3(0, 0, 5);
		/// <summary>Where the band's spawner stands, out of the fights' reach (its ogre strikes at 17 m, it roams 14 m about; the ring of the path, 11 m about it).</summary>
		public static readonly Vector3 BandAt = FightsAt + new Vector3(40, 0, 0);

		/// <summary>The fights of a story level ("adobe_inside"): its mob group with the ogres' spawner, whose battle theatre the level
		/// loads beside it, and a band east of them whose ogre is out from the start and roams the path about it; a hive 1.5 m ahead
		/// of "fightSpawn" to strike down, the key of the boss beside it; a skeleton that never strikes 5 m ahead, the spells' foe; a fire 4 m behind it; the shrine that raises the dead. The
		/// inn's arena and the developers' showcase fights.</summary>
		static void Fights(string level, GameObject spawn)
		{
			if (level == "inn_inside") Arena();
			if (level == "tnv_past") { Stage(typeof(Epicbattle), new Vector3(-20, 0, 20)); Stage(typeof(Epicbattle2), new Vector3(20, 0, 20)); }
			if (level != "adobe_inside") return;
			if (spawn.name == "fightSpawn") spawn.transform.position = FightsAt;
			var mb = (mobs)GameObject.Find("mobs").GetComponent(typeof(mobs));
			mb.battleTheatreName = "BattleTheatre_adobe";
			mb.levelGroups = new[] { new GameObject("mobGroup") };	// the spawners mobs chooses from, by the player's level
			mb.levelRange = new[] { 0 };
			AISpawner ais = Spawner("ogreSpawner", mb.levelGroups[0].transform, FightsAt + new Vector3(0, 0, 14), (GameObject)Resources.Load("_netplayers/Ogre", typeof(GameObject)), "Ogres", false);
			// a band out from the start (no body of its own), whose mob roams the path: four nodes, a ring about its spawner
			var band = (AISpawner)Obj("bandSpawner", null, BandAt, false).AddComponent(typeof(AISpawner));
			band.spawnerTypes = ais.spawnerTypes;
			band.spawnerQty = new[] { 1 };
			band.preSpawn = band.useAIPaths = band.hasNoBody = band.destroyWhenMT = true;
			Obj("startPos", band.transform, Vector3.zero, false);
			((MouseOverObj)Obj("name", band.transform, Vector3.zero, false, typeof(MouseOverObj)).GetComponent(typeof(MouseOverObj))).mouseOverText[0] = "Band";
			var path = new GameObject("PathControl", typeof(AIPathControl));
			var ring = new AIPathNode[4];
			for (int i = 0; i < 4; i++) ring[i] = (AIPathNode)Obj("pathNode" + i, path.transform, band.transform.position + Quaternion.Euler(0, 45 + 90 * i, 0) * new Vector3(0, 0, 11), false, typeof(AIPathNode)).GetComponent(typeof(AIPathNode));
			for (int i = 0; i < 4; i++) ring[i].nodes = new[] { ring[(i + 1) % 4].gameObject, ring[(i + 3) % 4].gameObject };
			mb.levelGroups[0].SetActive(false);	// mobs turns it on once it has chosen its spawners and their numbers
			// a skeleton out from the start 5 m ahead of the spawn point, facing it, that comes up to whoever is near but never strikes
			var foes = (AISpawner)Obj("skeletonSpawner", null, FoesAt, false).AddComponent(typeof(AISpawner));
			foes.spawnerTypes = new[] { EngineHost.Prefab("Skeleton", g =>
			{
				Character(g);
				((IxleniaAttack)g.GetComponent(typeof(IxleniaAttack))).Con = 200;	// a mob's health is (Con + Str / 2) times its level's (IxleniaAttack.cs:2599)
				((AIIxleniaShade)g.AddComponent(typeof(AIIxleniaShade))).dontAttack = true;
				g.AddComponent(typeof(AIPaths));
				((MouseOverObj)g.AddComponent(typeof(MouseOverObj))).mouseOverText[0] = "Skeleton";
			}) };
			foes.spawnerQty = new[] { 1 };
			foes.preSpawn = foes.hasNoBody = foes.destroyWhenMT = true;
			Obj("startPos", foes.transform, Vector3.zero, false);
			foes.transform.rotation = Quaternion.Euler(0, 180, 0);	// its mob turned with it
			var hive = (AISpawner)new GameObject("hive").AddComponent(typeof(AISpawner));
			hive.transform.position = FightsAt + new Vector3(0, 0, 1.5f);
			hive.destroyOnly = hive.destroyWhenMT = true;	// a target only, gone once broken
			hive.healthPoints = 10;	// times its level
			hive.destroyables = new[] { Obj("whole", hive.transform, Vector3.zero, false), Obj("cracked", hive.transform, Vector3.zero, false), Obj("broken", hive.transform, Vector3.zero, false) };
			GameObject boss = Obj("boss", typeof(AudioSource));	// it falls once its key, the hive, is broken
			boss.transform.position = FightsAt + new Vector3(-8, 0, 6);
			var kb = (KaBoss)boss.AddComponent(typeof(KaBoss));
			kb.theKeys = new[] { hive.gameObject };
			kb.eyes = Obj("eyes", boss.transform, Vector3.up, false, typeof(MeshRenderer), typeof(Rigidbody));
			kb.eyes.renderer.material = new Material(Shader.Find("Diffuse"));
			(kb.deadVersion = Obj("deadBoss", boss.transform.parent, boss.transform.position, false)).SetActive(false);
			(kb.DeathCam = Obj("DeathCam", null, boss.transform.position + new Vector3(0, 3, -6), false, typeof(Camera))).SetActive(false);
			Trig<damageTrig>("fire", FightsAt + new Vector3(0, 1, -4), new Vector3(2, 2, 2)).damagePercent = 0.4f;	// behind the spawn point: it burns whoever steps in
			var shrine = (rezShrine)new GameObject("rezShrine").AddComponent(typeof(rezShrine));
			shrine.transform.position = FightsAt + new Vector3(-8, 0, -6);
			shrine.castor = Actor("priestess", shrine.transform, Vector3.zero, "priestess", Animations).gameObject;
			shrine.spawner = Obj("altar", shrine.transform, new Vector3(0, 0, 2), false);
			shrine.rezSpell = (GameObject)Resources.Load("magic/rez", typeof(GameObject));
		}

		/// <summary>A mob spawner under its parent at a place there, facing -z, that sends out one mob of that kind with its
		/// spawn animation, has no body of its own (gone with its mob), its start place and the name it shows (its art filled in if art).</summary>
		static AISpawner Spawner(string name, Transform parent, Vector3 local, GameObject mob, string text, bool art)
		{
			var ais = (AISpawner)Obj(name, parent, local, art, typeof(SpawnerAnimation), typeof(AISpawner)).GetComponent(typeof(AISpawner));
			ais.transform.rotation = Quaternion.Euler(0, 180, 0);
			ais.spawnerTypes = new[] { mob };
			ais.spawnerQty = new[] { 1 };
			ais.hasNoBody = ais.destroyWhenMT = true;	// no body of its own: gone with its mobs
			var sa = (SpawnerAnimation)ais.GetComponent(typeof(SpawnerAnimation));
			sa.aniIndex = new[] { KWASEngine.KE_ANIMATIONINDEX.KE_attack01 }; sa.aniDurationTime = new[] { 1f };
			Obj("startPos", ais.transform, Vector3.zero, false);
			((MouseOverObj)Obj("name", ais.transform, Vector3.zero, false, typeof(MouseOverObj)).GetComponent(typeof(MouseOverObj))).mouseOverText[0] = text;
			return ais;
		}

		/// <summary>The inn's brawl: the scene's battle theatre trigger (AISpawner.cs:438 leaves a theatre to one in the scene), 10 m
		/// ahead of the spawn point, which from the start hides the inn's scenery beyond its 6 m and keeps the cellar's spawner off;
		/// the player who walks in and out again ends it.</summary>
		static void Arena()
		{
			GameObject arena = Obj("arena", 0, 10, false), scenery = new GameObject("innScenery"), cellar = new GameObject("cellar");
			var trig = (CapsuleCollider)Under(Obj("arenaTrig", 0, 10, false, typeof(CapsuleCollider)), arena).collider;
			trig.radius = 6;
			trig.isTrigger = true;
			var bt = (battleTheatreTrig)trig.gameObject.AddComponent(typeof(battleTheatreTrig));
			Under(Obj("table", 0, 12, false, typeof(MeshRenderer)), scenery);
			Under(Obj("bar", 0, 30, false, typeof(MeshRenderer)), scenery);
			Under(Obj("ratSpawner", 0, 40, false, typeof(AISpawner)), cellar);
			bt.OnOffGroups = new[] { scenery }; bt.spawnerGroups = new[] { cellar };
		}

		/// <summary>A showcase fight of "tnv_past", the developers' level (the title's list, loadingScreen.cs:105): Dorbera and Teella on
		/// their stage, her 10 m ahead, with their marks, shields and sparks, her bomb (from its hand mount, bursting); the show's camera
		/// and its free camera; in the second show the cameras Return goes through, his sword (it drops to where the bouncer lies),
		/// her weapon, his bad spell and his arrows (from their hand mount, bursting), and their head's five turns.</summary>
		static void Stage(System.Type t, Vector3 at)
		{
			string[] anis = t == typeof(Epicbattle2) ? Enumerable.Range(0, 16).Select(i => (i == 0 || i == 6 ? "rootShow" : "show") + i).ToArray() : Animations;	// the second show's own sixteen, its idles loop (Dorbera's step 6 waits for it to come round)
			GameObject stage = new GameObject("stage" + t.Name), dorbera = Actor("dorbera", stage.transform, Vector3.zero, "dorbera", anis).gameObject, teella = Actor("teella", stage.transform, new Vector3(0, 0, 10), "teella", anis).gameObject;
			stage.transform.position = at;
			System.Func<float, GameObject> mark = z => Obj("dest", stage.transform, new Vector3(0, 0, z), false);
			GameObject sparks = Obj("sparks", stage.transform, Vector3.up, false);
			sparks.SetActive(false);
			Component f = stage.AddComponent(t);
			GameObject show = Obj("showCamera", stage.transform, Vector3.zero, false, typeof(Camera), typeof(FPSCam));
			((Behaviour)show.GetComponent(typeof(FPSCam))).enabled = false;
			var values = new System.Collections.Generic.Dictionary<string, object> { { "dorbera", dorbera }, { "teella", teella }, { "dorberaDest", new[] { mark(0), mark(2), mark(3), mark(4), mark(2), mark(1) } }, { "teellaDest", new[] { mark(10), mark(6), mark(12), mark(8) } },
				{ "dorberaShield", Obj("shield", dorbera.transform, Vector3.zero, false, typeof(MeshRenderer)).renderer }, { "teellaShield", Obj("shield", teella.transform, Vector3.zero, false, typeof(MeshRenderer)).renderer }, { "sparks", sparks },
				{ "mainCamera", show }, { "fpsCam", show.GetComponent(typeof(FPSCam)) }, { "teellaHeadStart", new Vector3[5] }, { "teellaHeadDest", new Vector3[5] }, { "teellaHeadLerpSpeed", new[] { 0.5f, 0.5f, 0.5f, 0.5f, 0.5f } },
				{ "PBombMnt", EngineHost.Prefab("PBombMnt", null) }, { "PBomb", EngineHost.Prefab("pbomb", go => ((projectile)go.AddComponent(typeof(projectile))).explodeFX = EngineHost.Prefab("PBombExplosion", null)) } };
			foreach (var v in values) if (t.GetField(v.Key) != null) t.GetField(v.Key).SetValue(f, v.Value);
			if (t != typeof(Epicbattle2)) return;
			Obj("Camera0", stage.transform, new Vector3(5, 2, 5), false);
			Obj("Camera1", stage.transform, new Vector3(-5, 2, 5), false);
			var e = (Epicbattle2)f;
			e.dorberaSword = Obj("sword", dorbera.transform, Vector3.up, false, typeof(MeshRenderer));
			e.teellaWeapon = Obj("weapon", teella.transform, Vector3.up, false, typeof(MeshRenderer));
			e.swordDropBouncer = Off(Obj("swordDropBouncer", stage.transform, new Vector3(0.5f, 0, 4), false));	// where the dropped sword comes to lie
			e.SpellBad = EngineHost.Prefab("SpellBad", null);
			e.ArrowMnt = EngineHost.Prefab("ArrowMnt", null);
			e.Arrow = EngineHost.Prefab("arrow", go => go.AddComponent(typeof(projectile)));
			e.ArrowExplosion = EngineHost.Prefab("ArrowExplosion", null);
		}

		/// <summary>Every animation of the engine by name (KE_ANIMATIONINDEX's, less the "KE_"): the first showcase's and the shrine's actors have them all.</summary>
		static readonly string[] Animations = System.Array.ConvertAll(System.Enum.GetNames(typeof(KWASEngine.KE_ANIMATIONINDEX)), n => n.Substring(3));

		/// <summary>A battle theatre, loaded beside its level: high above the world, its floor, where the player and the spawner are
		/// set, the way out, and its claws.</summary>
		static bool Theatre(string level)
		{
			if (!level.StartsWith("BattleTheatre")) return false;
			GameObject t = new GameObject("BattleTheatre");
			t.transform.position = new Vector3(0, 10000, 0);
			((BoxCollider)Obj("floor", t.transform, new Vector3(0, -1.5f, 0), false, typeof(BoxCollider)).collider).size = new Vector3(60, 1, 60);
			Obj("spawnPoint", t.transform, Vector3.zero, false);
			for (int i = 1; i <= 3; i++) Obj("spawnerPoint" + i, t.transform, new Vector3(0, 0, 8), false).transform.rotation = Quaternion.Euler(0, 180, 0);
			var flee = (BoxCollider)Obj("fleeTrigs", t.transform, new Vector3(0, 0, -10), false, typeof(BoxCollider), typeof(MeshRenderer), typeof(fleeTheatre)).collider;
			flee.isTrigger = true;
			flee.size = new Vector3(60, 4, 1);	// across the theatre behind the player
			Obj("clawsThingie", t.transform, Vector3.zero, false, typeof(MeshRenderer));
			return true;
		}
	}
}
