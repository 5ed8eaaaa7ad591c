// Player and combat, and the enemies: spells cast from the action bar and their effects, melee, death and the rez
// shrine, the keys and the camera; mob spawners, the battle theatre, AI paths, bosses and breakables.
using System;
using System.IO;
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests
{
	public class CombatTests : GameTest
	{
		static IxleniaSelect Ks { get { return (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect)); } }
		static GameObject Player { get { return GameObject.FindWithTag("Player"); } }
		static MouseOver3D Mo { get { return (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D)); } }
		static T Of<T>(Component c) where T : Component { return (T)c.GetComponent(typeof(T)); }
		static T Of<T>(GameObject g) where T : Component { return (T)g.GetComponent(typeof(T)); }
		static Vector3 Ahead(float m) { return Player.transform.position + Player.transform.forward * m; }
		static readonly string[] SpellNames = Enum.GetNames(typeof(spells.KE_SPELLS));

		// Story mode from the start, behind the key: the first level with the player, and what a level's scene and the
		// character prefab hold for a fight (the spell book's icons, the cast balls, the KaRa book, the player's spells).
		spells InStory(params GameObject[] spellObjs) { return InStory(null, null, spellObjs); }
		spells InStory(Action<string> scene, Action<GameObject> player = null, params GameObject[] spellObjs)
		{
			PlayerPrefs.SetInt("easyMobs", 1);	// the option "Easy monsters": they don't block
			Func<string, GameObject> prefab = EngineHost.PrefabLoader;
			EngineHost.PrefabLoader = p => p.StartsWith("magic/magicBall") ? EngineHost.Prefab(p.Substring(6), b => b.AddComponent(typeof(projectile))) : prefab(p);
			Action<string> load = EngineHost.SceneLoader;
			EngineHost.SceneLoader = level =>
			{
				if (scene != null && level.StartsWith("BattleTheatre")) { scene(level); return; }
				load(level);
				if (scene != null) scene(level);
				GameObject cam = GameObject.Find("Player_Camera");
				if (cam == null || !Of<IxleniaCamera>(cam)) return;
				// TODO lead: the camera starts first (it spawns the player the HUD's action bar is set up for)
				var cs = (System.Collections.IList)typeof(GameObject).GetField("components", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(cam);
				object c = Of<IxleniaCamera>(cam); cs.Remove(c); cs.Insert(1, c);
				MouseOver3D mo = Of<MouseOver3D>(cam);
				mo.spells = Icons(""); mo.spells_over = Icons("_over"); mo.spells_empty = Icons("_empty");
			};
			Do("wait 6", "click play", "wait 2", "press Space", "frames 2");
			if (Drawn("English")) Do("click English");
			Do("wait 1.5");
			Transform s = GameObject.Find("_PlayerSelectSpawner").transform;
			Ks.spawnTemp(0, s.position, s.rotation);
			Ks.KaRa = EngineHost.Prefab("KaRa", k =>
			{
				k.AddComponent(typeof(kaRaRealmGrp));
				k.AddComponent(typeof(kaRaSpellGrps));
				var c = new GameObject("KaRaCamera");
				c.transform.parent = k.transform;
				c.AddComponent(typeof(Camera));
				c.AddComponent(typeof(FollowSpline));
			});
			Do("move 666 210", "click 666 210", "frames 2", "click Story Mode", "wait 1.1");
			for (int i = 0; i < 60 && !Player; i++) Do("frames 1");
			if (player != null) player(Player);
			EngineHost.Send(Player, "loadMesh", null);
			EngineHost.Send(Player, "OnBecameVisible", null);
			var sp = Of<spells>(Player);
			sp.spellObjs = new GameObject[SpellNames.Length - 1];
			foreach (GameObject o in spellObjs) sp.spellObjs[Array.IndexOf(SpellNames, o.name)] = o;
			Mo.setHungerLevel(0, 1);	// fed: a hungry player loses health
			Do("frames 2");
			return sp;
		}
		static Texture2D[] Icons(string suffix) { return Array.ConvertAll(SpellNames, n => Scenes.Tex(n + "1" + suffix, 64, 64)); }

		// a spell's prefab: its effect on a child
		static GameObject Spell(spells.KE_SPELLS s, Type effect, Action<GameObject> build = null)
		{
			return EngineHost.Prefab(s.ToString(), g =>
			{
				var fx = new GameObject("fx");
				fx.transform.parent = g.transform;
				fx.AddComponent(effect);
				if (build != null) build(fx);
			});
		}

		// a monster (as a level's spawner makes them), ahead of the player
		static IxleniaAttack Foe(Vector3 at)
		{
			IxleniaAttack foe = null;
			EngineHost.Layout(() =>
			{
				var go = (GameObject)Object.Instantiate(Resources.Load("_netplayers/Teella", typeof(GameObject)), at, Quaternion.identity);
				go.tag = "Enemy";
				foe = Of<IxleniaAttack>(go);
			});
			EngineHost.Frame();
			EngineHost.Send(foe.gameObject, "loadMesh", null);
			return foe;
		}

		// the spell dragged from the powers window onto the action bar's slot i (the window's drop)
		static void ToSlot(int i, spells.KE_SPELLS spell)
		{
			var bar = (slots)GameObject.Find("Player_Camera").GetComponent(typeof(slots));
			typeof(slots).GetMethod("setSlot", BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { typeof(int), typeof(int), typeof(Texture2D), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(bool), typeof(IxleniaInput.KI_Keys) }, null)
				.Invoke(bar, new object[] { 0, i, Mo.spells[(int)spell], -1, -1, -1, (int)spell, -1, false, IxleniaInput.KI_Keys.MAXKEYS });
			bar.loadSlots(0);
		}

		bool Until(Func<bool> done, float seconds)
		{
			for (float end = Time.time + seconds; Time.time < end; Do("frames 1")) if (done()) return true;
			return false;
		}

		[Fact]
		public void SpellsOnTheActionBarHoldDazzleAndPoisonTheFoeAheadWhileTheManaLasts()
		{
			InStory(Spell(spells.KE_SPELLS.HOLD, typeof(hold)), Spell(spells.KE_SPELLS.DAZZLE, typeof(dazzleSpell)), Spell(spells.KE_SPELLS.POSION, typeof(posionSpell)));
			IxleniaAttack foe = Foe(Ahead(3));
			ToSlot(4, spells.KE_SPELLS.HOLD); ToSlot(5, spells.KE_SPELLS.POSION); ToSlot(6, spells.KE_SPELLS.DAZZLE);
			Do("wait 6", "frames 1");
			Assert.True(Drawn("HOLD1_empty") && Drawn("POSION1_empty"));	// on the bar (no KaRa charges)
			Of<IxleniaControls>(foe).setVertMove(1);	// it walks on, as its AI would have it
			Func<bool> held = () => { float z = foe.transform.position.z; Do("frames 5"); return z == foe.transform.position.z; };
			Do("press F1");
			Assert.True(Until(held, 4));	// the cast, then the spell flies to the foe and holds it
			float mana = Ks.getCurrentMana(0);
			int hp = foe.healthPoints;
			Do("press F2", "wait 0.5");	// not mana enough for the poison yet
			Assert.True(Ks.getCurrentMana(0) >= mana);
			Assert.True(Until(() => !held(), 4));	// the hold is over
			Assert.Equal(hp, foe.healthPoints);
			Do("press F2");
			Assert.True(Until(() => foe.healthPoints < hp, 5));	// poisoned
			hp = foe.healthPoints;
			Do("wait 2.1");
			Assert.True(foe.healthPoints < hp);	// and again
			Do("press F3");
			string tr = ""; var pkc = Of<IxleniaControls>(Player);
			bool ok = Until(() => { tr += " " + foe.transform.position.z + "/" + Ks.getCurrentMana(0) + "/" + pkc.overRideAni + "/" + (GameObject.Find("DAZZLE(Clone)") != null) + "/" + (GameObject.Find("magicBallFoe(Clone)") != null); return held(); }, 4);
			Assert.True(ok, tr);	// dazzled
		}

		// casts the spell on slot key (after a mana potion) and waits for its effect to appear
		GameObject Cast(string key, string spell)
		{
			Mo.setManaLevel(0, 100);
			Do("press " + key);
			GameObject fx = null;
			string tr = ""; var pkc = Of<IxleniaControls>(Player); var pkw = Of<KWASAnimate>(Player);
			Assert.True(Until(() => { tr += " " + Ks.getCurrentMana(0) + "/" + pkc.overRideAni + "/" + pkw.getCurrentFrame() + "/" + (GameObject.Find("magicBallFoe(Clone)") != null); return (fx = GameObject.Find(spell + "(Clone)")) != null; }, 5), spell + tr);
			return fx;
		}

		static IxleniaAttack StrongFoe()
		{
			IxleniaAttack foe = Foe(Ahead(3));
			foe.setFullHealthPoints(1000);
			foe.healthPoints = 1000;
			return foe;
		}

		[Fact]
		public void AreaSpellsHurtTheFoesStandingInThemButNotTheCaster()
		{
			InStory(Spell(spells.KE_SPELLS.RAINLIGHTENING, typeof(rainLightning), fx => ((rainLightning)fx.GetComponent(typeof(rainLightning))).lightningPreFab = EngineHost.Prefab("bolt", null)),
				Spell(spells.KE_SPELLS.WALLOFFIRE, typeof(wallOfFire)),
				Spell(spells.KE_SPELLS.YORG, typeof(yorg), fx => { var y = new GameObject("Yorger"); y.transform.parent = fx.transform; ((yorg)fx.GetComponent(typeof(yorg))).Yorger = y; }),
				Spell(spells.KE_SPELLS.SONICBOOM, typeof(sonicboom)));
			IxleniaAttack foe = StrongFoe(), me = Of<IxleniaAttack>(Player);
			ToSlot(4, spells.KE_SPELLS.RAINLIGHTENING); ToSlot(5, spells.KE_SPELLS.WALLOFFIRE); ToSlot(6, spells.KE_SPELLS.YORG); ToSlot(7, spells.KE_SPELLS.SONICBOOM);
			Do("wait 6");	// fighters take no hits in their first seconds
			foreach (string[] k in new[] { new[] { "F1", "RAINLIGHTENING" }, new[] { "F2", "WALLOFFIRE" }, new[] { "F3", "YORG" } })
			{
				GameObject fx = Cast(k[0], k[1]).transform.GetChild(0).gameObject;
				int hp = foe.healthPoints, mine = me.healthPoints;
				EngineHost.Send(fx, "OnTriggerStay", Player.collider);
				EngineHost.Send(fx, "OnTriggerStay", foe.collider);
				Assert.True(foe.healthPoints < hp, k[1]);
				Assert.Equal(mine, me.healthPoints);	// not the caster
				hp = foe.healthPoints;
				Do("wait 1");
				EngineHost.Send(fx, "OnTriggerStay", foe.collider);
				Assert.Equal(hp, foe.healthPoints);	// not again at once
				Do("wait 1.6");
				EngineHost.Send(fx, "OnTriggerStay", foe.collider);
				Assert.True(foe.healthPoints < hp, k[1] + " again");
				Object.Destroy(fx.transform.parent.gameObject);
			}
			int before = foe.healthPoints, myHp = me.healthPoints;
			Cast("F4", "SONICBOOM");
			Do("wait 2.5");
			Assert.True(foe.healthPoints < before);
			Assert.True(me.healthPoints >= myHp);
		}

		// a strike that comes down along a spline (a one-point spline here: it is at its stop at once)
		static void Spline(GameObject fx, string child, Action<GameObject> set)
		{
			var c = new GameObject(child);
			c.transform.parent = fx.transform;
			var fs = (FollowSpline)c.AddComponent(typeof(FollowSpline));
			fs.Points = new[] { Vector3.zero }; fs.Rotations = new[] { Quaternion.identity }; fs.Speeds = new[] { 1f };
			fs.useLocalSpace = fs.stopAtPoint = true;
			set(c);
		}

		[Fact]
		public void StrikesFromTheSkyHurtTheFoeAndTheVampireDrainHealsTheCaster()
		{
			InStory(Spell(spells.KE_SPELLS.HEAVENLYSTRIKE, typeof(airealstrike), fx => Spline(fx, "strike", c => ((airealstrike)fx.GetComponent(typeof(airealstrike))).strikeFX = c)),
				Spell(spells.KE_SPELLS.VALKYRIE, typeof(valkyrie), fx => { var v = (valkyrie)fx.GetComponent(typeof(valkyrie)); Spline(fx, "float", c => v.valkyrie_float = c); v.valkyrie_strike = new GameObject("strike"); v.valkyrie_strike.transform.parent = fx.transform; }),
				Spell(spells.KE_SPELLS.VAMPHEAL, typeof(vampheal), fx => { var v = (vampheal)fx.GetComponent(typeof(vampheal)); Spline(fx, "vamp1", c => v.vamp1 = c); v.vamp3 = new GameObject("vamp3"); v.vamp3.transform.parent = fx.transform; }));
			IxleniaAttack foe = StrongFoe(), me = Of<IxleniaAttack>(Player);
			ToSlot(4, spells.KE_SPELLS.HEAVENLYSTRIKE); ToSlot(5, spells.KE_SPELLS.VALKYRIE); ToSlot(6, spells.KE_SPELLS.VAMPHEAL);
			Do("wait 6");
			int hp = foe.healthPoints;
			Cast("F1", "HEAVENLYSTRIKE");
			Assert.True(Until(() => foe.healthPoints < hp, 1));
			hp = foe.healthPoints;
			Cast("F2", "VALKYRIE");
			Assert.True(Until(() => foe.healthPoints < hp, 1));
			me.setHealth(-30);
			hp = foe.healthPoints;
			int mine = me.healthPoints;
			Cast("F3", "VAMPHEAL");
			Assert.True(Until(() => foe.healthPoints < hp && me.healthPoints > mine, 2));
		}

		[Fact]
		public void FriendlySpellsHealShieldAndRaiseTheCaster()
		{
			InStory(Spell(spells.KE_SPELLS.HEAL, typeof(healSpell)), Spell(spells.KE_SPELLS.SHIELD, typeof(shieldSpell)), Spell(spells.KE_SPELLS.REZ, typeof(rezSpell)));
			IxleniaAttack me = Of<IxleniaAttack>(Player), foe = Foe(Ahead(4));
			foe.transform.rotation = Quaternion.Euler(0, 180, 0);	// facing the player, with a bow
			Of<spells>(foe).spellObjs = new GameObject[SpellNames.Length - 1];
			Of<spells>(foe).spellObjs[(int)spells.KE_SPELLS.ARROW] = EngineHost.Prefab("arrow", a => a.AddComponent(typeof(projectile)));
			ToSlot(4, spells.KE_SPELLS.HEAL); ToSlot(5, spells.KE_SPELLS.SHIELD); ToSlot(6, spells.KE_SPELLS.REZ);
			Do("wait 6");
			me.setHealth(-40);
			int hp = me.healthPoints;
			Cast("F1", "HEAL");
			Do("wait 2");
			Assert.True(me.healthPoints > hp + 10);	// healed over time
			var shield = (shieldSpell)Cast("F2", "SHIELD").GetComponentInChildren(typeof(shieldSpell));
			float strength = shield.hitPoints;
			hp = me.healthPoints;
			Of<spells>(foe).shootIt(spells.KE_SPELLS.ARROW, false, spells.KE_SPELLSTYPE.PROJECTILE);
			Do("wait 1");
			Assert.True(GameObject.Find("arrow(Clone)") == null);	// it hit
			Assert.True(me.healthPoints >= hp && shield.hitPoints < strength);	// the shield took it
			me.setHealth(-1000);
			Do("frames 2");
			Assert.True(me.IsDead());
			Cast("F3", "REZ");
			Do("frames 2");
			Assert.False(me.IsDead());
			Assert.Equal(me.getFullHealthPoints(), me.healthPoints);
		}

		// a character of the scene animated by KWASAni (its mesh and animations loaded, behind the key)
		static GameObject Actor(string name, Vector3 at)
		{
			var go = new GameObject(name);
			go.transform.position = at;
			go.AddComponent(typeof(MeshFilter)); go.AddComponent(typeof(MeshRenderer));
			var a = (KWASAni)go.AddComponent(typeof(KWASAni));
			a.kmfPath = "kmf/"; a.kmfFile = name; a.kafPath = "kaf/";
			a.kafFiles = Array.ConvertAll(Enum.GetNames(typeof(KWASEngine.KE_ANIMATIONINDEX)), n => n.Substring(3));
			return go;
		}

		[Fact]
		public void ADeadPlayerPressesJumpAndIsRaisedAtTheShrine()
		{
			InStory();
			GameObject castor = null, altar = null;
			EngineHost.Layout(() =>
			{
				var shrine = (rezShrine)new GameObject("rezShrine").AddComponent(typeof(rezShrine));
				shrine.castor = castor = Actor("priestess", new Vector3(20, 0, 20));
				shrine.spawner = altar = new GameObject("altar");
				altar.transform.position = new Vector3(20, 0, 22);
				shrine.rezSpell = EngineHost.Prefab("rezFX", g => { g.AddComponent(typeof(rezSpell)); ((TimedDelete)g.AddComponent(typeof(TimedDelete))).timeOut = 2; });
			});
			Do("frames 1");
			EngineHost.Send(castor, "init", null);
			IxleniaAttack me = Of<IxleniaAttack>(Player);
			Do("wait 6");
			me.setHealth(-1000);
			Do("wait 1");
			Assert.True(me.IsDead());
			Do("press Space", "frames 2");
			Assert.True(Drawn("Rez at Shrine?"));
			Do("click Yes", "frames 2");
			Assert.False(me.IsDead());
			Vector3 at = Player.transform.position;
			Assert.True(at.x == 20 && at.z == 22);	// at the shrine
			Do("wait 2.5", "hold W", "wait 1", "release W");
			Assert.True(Player.transform.position.z > at.z + 1);	// and free to walk once the spell is over
		}

		static GameObject Child(string name, Transform parent, Vector3 local, params Type[] components)
		{
			var go = new GameObject(name);
			go.transform.parent = parent;
			go.transform.localPosition = local;
			foreach (Type t in components) go.AddComponent(t);
			return go;
		}

		// the level's mob spawner 12 m ahead of the spawn point, and the battle theatre the level loads beside it
		static void MobLevel(string level)
		{
			if (level == "adobe_inside")
			{
				((mobs)GameObject.Find("mobs").GetComponent(typeof(mobs))).battleTheatreName = "BattleTheatre_adobe";
				Transform spawn = GameObject.Find(((IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect))).spawnPoint).transform;
				var ais = (AISpawner)new GameObject("ogreSpawner").AddComponent(typeof(AISpawner));
				ais.transform.position = spawn.position + new Vector3(0, 0, 12);
				ais.transform.rotation = Quaternion.Euler(0, 180, 0);
				ais.spawnerTypes = new[] { (GameObject)Resources.Load("_netplayers/Ogre", typeof(GameObject)) };
				ais.spawnerQty = new[] { 1 };
				Child("startPos", ais.transform, Vector3.zero);
				Child("name", ais.transform, Vector3.zero, typeof(MouseOverObj));
				foreach (Type e in new[] { typeof(NoiseEffect), typeof(SepiaToneEffect) }) ((Behaviour)GameObject.Find("Player_Camera").GetComponent(e)).enabled = false;	// TODO lead: on while in a theatre
				return;
			}
			if (!level.StartsWith("BattleTheatre")) return;
			GameObject t = new GameObject("BattleTheatre");
			t.transform.position = new Vector3(0, 10000, 0);
			((BoxCollider)Child("floor", t.transform, new Vector3(0, -1.5f, 0), typeof(BoxCollider)).collider).size = new Vector3(60, 1, 60);
			Child("spawnPoint", t.transform, Vector3.zero);
			for (int i = 1; i <= 3; i++) Child("spawnerPoint" + i, t.transform, new Vector3(0, 0, 8)).transform.rotation = Quaternion.Euler(0, 180, 0);
			GameObject flee = Child("fleeTrigs", t.transform, new Vector3(0, 0, -10), typeof(BoxCollider), typeof(MeshRenderer), typeof(fleeTheatre));
			flee.collider.isTrigger = true;
			Child("clawsThingie", t.transform, Vector3.zero, typeof(MeshRenderer));
		}

		// mobs behind the key: their models loaded as they come
		readonly System.Collections.Generic.HashSet<GameObject> seen = new System.Collections.Generic.HashSet<GameObject>(), loaded = new System.Collections.Generic.HashSet<GameObject>();
		bool Fight(Func<bool> done, float seconds)
		{
			return Until(() =>
			{
				foreach (GameObject e in GameObject.FindGameObjectsWithTag("Enemy"))
					if (!seen.Add(e) && loaded.Add(e)) { EngineHost.Send(e, "loadMesh", null); EngineHost.Send(e, "OnBecameVisible", null); }	// once started
				return done();
			}, seconds);
		}

		[Fact]
		public void AMobSpawnerTakesThePlayerIntoTheBattleTheatreWhereItsMobsAttackUntilThePlayerFlees()
		{
			InStory(MobLevel);
			IxleniaAttack me = Of<IxleniaAttack>(Player);
			Transform spawner = GameObject.Find("ogreSpawner").transform;
			Vector3 home = spawner.position;
			Do("wait 3", "hold W", "wait 1.5", "release W");	// near the spawner
			Vector3 left = Player.transform.position;
			Assert.True(Until(() => Player.transform.position.y > 9000, 8));	// in the theatre
			Assert.True(spawner.position.y > 9000);
			int hp = me.healthPoints;
			Assert.True(Fight(() => GameObject.FindGameObjectsWithTag("Enemy").Length == 1 && me.healthPoints < hp, 15));	// its mobs come and strike
			Assert.True(Vector3.Distance(GameObject.FindGameObjectsWithTag("Enemy")[0].transform.position, Player.transform.position) < 3);
			EngineHost.Send(GameObject.Find("fleeTrigs"), "OnTriggerEnter", Player.collider);
			Do("frames 1");
			Assert.True(Vector3.Distance(left, Player.transform.position) < 0.5f);	// back where it left
			Assert.Equal(home, spawner.position);
			Assert.Empty(GameObject.FindGameObjectsWithTag("Enemy"));
		}

		[Fact]
		public void AMobOutOfReachFollowsThePathNodesToThePlayer()
		{
			InStory();
			Vector3 p = Player.transform.position;
			GameObject mob = null;
			EngineHost.Layout(() =>
			{
				GameObject pc = new GameObject("PathControl");
				pc.AddComponent(typeof(AIPathControl));
				var far = (AIPathNode)Child("far", pc.transform, p + new Vector3(8, 0, 26), typeof(AIPathNode)).GetComponent(typeof(AIPathNode));
				var near = (AIPathNode)Child("near", pc.transform, p + new Vector3(8, 0, 4), typeof(AIPathNode)).GetComponent(typeof(AIPathNode));
				far.nodes = new[] { near.gameObject }; near.nodes = new[] { far.gameObject };
				mob = (GameObject)Object.Instantiate(Resources.Load("_netplayers/Ogre", typeof(GameObject)), p + new Vector3(0, 0, 30), Quaternion.Euler(0, 180, 0));
				mob.tag = "Enemy";
				mob.AddComponent(typeof(AIIxleniaShade)); mob.AddComponent(typeof(AIPaths));	// as a spawner makes its mobs
			});
			Do("frames 2");
			EngineHost.Send(mob, "loadMesh", null); EngineHost.Send(mob, "OnBecameVisible", null);
			Of<AIIxleniaShade>(mob).setTarget(Player.transform, true);
			float maxX = 0; string tr = "";
			for (int i = 0; i < 60; i++) { Do("wait 0.25"); maxX = Math.Max(maxX, mob.transform.position.x); tr += "\n" + Time.time + " " + mob.transform.position; }
			File.WriteAllText("/tmp/cx/t7.txt", tr + "\n" + string.Join("\n", EngineHost.LogLines(0).FindAll(l => !l.Contains("doSlideMesh") && !l.Contains("1466"))));
			Assert.True(maxX > 5, "x " + maxX);
		}

		[Fact]
		public void AKeyIsReboundInTheOptionsButNotToAKeyInUse()
		{
			InStory();
			Do("press Escape", "frames 1", "click option", "frames 1", "click 512 500", "click controls", "frames 1");
			Assert.True(Drawn("Click to rebind") && Drawn("Space"));
			Do("click 400 403", "frames 2");	// the Jump row (rows of 17 px under the heading); a new window shows a frame later
			Assert.True(Drawn("Press new key to rebind\nJump"));
			Do("press W", "frames 1");
			Assert.True(Drawn("Key already in use\nplease choose another."));
			Do("wait 2.1", "press G", "frames 1");
			Assert.False(Drawn("Press new key to rebind\nJump"));
			Assert.True(Drawn("G"));
			Assert.Equal((int)KeyCode.G, PlayerPrefs.GetInt("Jump"));	// kept for the next start
			Do("press Escape", "frames 1");
			float y = Player.transform.position.y;
			Do("hold G", "frames 10");
			Assert.True(Player.transform.position.y > y + 0.2f);	// G jumps now
		}

		[Fact]
		public void TheWheelZoomsTheCameraTheRightButtonTurnsThePlayerAndAltLooksAround()
		{
			InStory();
			Transform cam = GameObject.Find("Player_Camera").transform;
			Func<float> dist = () => Vector3.Distance(cam.position, Player.transform.position);
			Do("move 500 400", "frames 2");
			float far = dist();
			EngineHost.ScrollMouse(2);
			Do("frames 1");
			Assert.True(dist() < far - 1.5f);	// closer
			EngineHost.ScrollMouse(20);
			Do("frames 1");
			float near = dist();
			EngineHost.ScrollMouse(1);
			Do("frames 1");
			Assert.Equal(near, dist(), 2);	// no closer than the nearest zoom
			float turn = Player.transform.eulerAngles.y;
			Do("hold Mouse1", "move 560 400", "move 620 400", "release Mouse1");
			Assert.NotEqual(turn, Player.transform.eulerAngles.y, 0);	// the player turned
			turn = Player.transform.eulerAngles.y;
			Quaternion look = cam.rotation;
			Do("hold LeftAlt", "move 560 400", "move 500 400", "release LeftAlt");
			Assert.Equal(turn, Player.transform.eulerAngles.y, 1);	// free look: only the camera turns
			Assert.NotEqual(look, cam.rotation);
		}

		[Fact]
		public void TheWeaponKeyDrawsALeftHandersSummonedWeaponAndRunWalkTogglesTheSpeed()
		{
			GameObject blade = null;
			InStory(null, p =>
			{
				var kw = Of<KWASAnimate>(p);
				kw.isRightHanded = false;	// a left hander's weapon is summoned
				GameObject summon = Child("summon", p.transform, Vector3.zero, typeof(WeaponSummon));
				blade = Child("blade", summon.transform, Vector3.zero, typeof(MeshFilter), typeof(MeshRenderer), typeof(ScaleObject), typeof(UVAnimator));
				Of<WeaponSummon>(summon).summonerWeapon = blade;
				kw.mntObj = new[] { summon }; kw.mntNames = new[] { "l_hand_mount" };
			});
			var kc = Of<IxleniaControls>(Player);
			blade.renderer.enabled = false;
			Do("press F", "frames 2");
			Assert.True(blade.renderer.enabled);	// the summoning
			Do("wait 0.5");
			Assert.False(blade.renderer.enabled);
			Assert.True(Until(() => kc.IsWeaponMounted(), 3));
			Vector3 at = Player.transform.position;
			Do("hold W", "wait 1", "release W", "wait 0.5");
			float walk = Player.transform.position.z - at.z;
			at = Player.transform.position;
			Do("press R", "hold W", "wait 1", "release W", "wait 0.5");
			Assert.True(Player.transform.position.z - at.z > walk * 1.5f, walk + " " + (Player.transform.position.z - at.z));
		}

		static BreakableFX Pot(Vector3 at)
		{
			var fx = (BreakableFX)new GameObject("pot").AddComponent(typeof(BreakableFX));
			fx.transform.position = at;
			fx.dropItem = false;
			fx.solid = Child("solid", fx.transform, Vector3.zero, typeof(MeshFilter));
			return fx;
		}

		[Fact]
		public void AStrikeFromTheActionBarBreaksThePotAndTheWallInReachButNotWhileBlockingAndTheBossFallsWithItsKey()
		{
			InStory();
			BreakableFX near = null, far = null;
			GameObject brick = null, boss = null, dead = null, deathCam = null;
			EngineHost.Layout(() =>
			{
				near = Pot(Ahead(1)); far = Pot(Ahead(4));
				boss = new GameObject("boss");	// the boss falls once its keys are broken
				boss.transform.position = Ahead(10);
				boss.AddComponent(typeof(AudioSource));
				var kb = (KaBoss)boss.AddComponent(typeof(KaBoss));
				kb.theKeys = new[] { near.gameObject };
				kb.eyes = Child("eyes", boss.transform, Vector3.up, typeof(MeshRenderer), typeof(Rigidbody));
				kb.eyes.renderer.material = new Material(Shader.Find("Diffuse"));
				kb.deadVersion = dead = new GameObject("deadBoss"); dead.SetActive(false);
				kb.DeathCam = deathCam = new GameObject("DeathCam"); deathCam.SetActive(false);
				Of<Inventory>(GameObject.Find("InventoryCam")).AdultStuff = new[] { "bossArmour" };	// what bosses drop
				var wall = (breakableWall)new GameObject("wall").AddComponent(typeof(breakableWall));
				wall.transform.position = Ahead(1) + Player.transform.right;
				wall.baseHealth = 1;
				brick = Child("brick", wall.transform, Vector3.zero, typeof(BoxCollider), typeof(Rigidbody));
			});
			Do("press F");
			Assert.True(Until(() => Of<IxleniaControls>(Player).IsWeaponMounted(), 3));

			Do("hold LeftShift", "press Alpha1", "wait 2.5", "release LeftShift");
			Assert.True(near);	// blocking: no strike
			Do("press Alpha1");	// the action bar's first strike
			Assert.True(Until(() => !near, 3));
			Assert.True(brick.transform.parent == null && !brick.rigidbody.isKinematic);	// the wall fell apart
			Assert.True(far);	// out of reach
			Assert.True(Until(() => deathCam.activeSelf, 3));
			Assert.True(Until(() => !boss, 25));
			Assert.True(dead.activeSelf && GameObject.Find("bossArmour(Clone)"));	// and leaves its loot
		}

		[Fact]
		public void TheShowcaseFightsCloseInAndSpaceStartsThemOver()
		{
			InStory();
			foreach (Type t in new[] { typeof(Epicbattle), typeof(Epicbattle2) })
			{
				GameObject dorbera = null, stage = null, cam1 = null;
				Transform start = null;
				EngineHost.Layout(() =>
				{
					stage = new GameObject("stage");
					stage.transform.position = new Vector3(50, 0, 50);
					dorbera = Actor("dorbera", stage.transform.position); dorbera.transform.parent = stage.transform;
					GameObject teella = Actor("teella", stage.transform.position + new Vector3(0, 0, 10)); teella.transform.parent = stage.transform;
					Func<float, GameObject> at = z => Child("dest", stage.transform, new Vector3(0, 0, z));
					GameObject[] dd = { at(0), at(2), at(3), at(4) }, td = { at(10), at(6), at(12) };
					start = dd[0].transform;
					MeshRenderer shield = (MeshRenderer)Child("shield", dorbera.transform, Vector3.zero, typeof(MeshRenderer)).renderer;
					GameObject sparks = Child("sparks", stage.transform, new Vector3(0, 1, 5)); sparks.SetActive(false);
					Component f = stage.AddComponent(t);
					foreach (var kv in new System.Collections.Generic.Dictionary<string, object> { { "dorbera", dorbera }, { "teella", teella }, { "dorberaDest", dd }, { "teellaDest", td }, { "dorberaShield", shield }, { "sparks", sparks }, { "teellaShield", shield }, { "mainCamera", Child("showCamera", stage.transform, Vector3.zero, typeof(Camera)) },
						{ "teellaHeadStart", new Vector3[3] }, { "teellaHeadDest", new Vector3[3] }, { "teellaHeadLerpSpeed", new[] { 0.5f, 0.5f, 0.5f } } })
						if (t.GetField(kv.Key) != null) t.GetField(kv.Key).SetValue(f, kv.Value);
					Child("Camera0", stage.transform, new Vector3(5, 2, 5));
					cam1 = Child("Camera1", stage.transform, new Vector3(-5, 2, 5));
				});
				EngineHost.Send(dorbera, "init", null); EngineHost.Send(stage.transform.GetChild(1).gameObject, "init", null);
				Do("wait 3");
				Assert.True(dorbera.transform.position.z > start.position.z + 0.5f, t.Name);	// closing in
				Do("press Space", "frames 1");
				Assert.Equal(start.position, dorbera.transform.position);	// from the start again
				if (t == typeof(Epicbattle2))
				{
					Do("press Return");
					Assert.Equal(cam1.transform.position, GameObject.Find("showCamera").transform.position);	// the next camera
				}
				Object.Destroy(stage);
			}
		}
	}
}
