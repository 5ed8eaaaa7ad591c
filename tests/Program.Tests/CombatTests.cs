// Player and combat, and the enemies: spells cast from the action bar and what each does, strikes and blocks, death and
// the rez shrine, the keys, the camera and the weapon; mob spawners and the battle theatre, AI paths, arenas, bosses,
// breakables and the showcase fights. Each in the first level (story mode, behind the key), as its scene would hold it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests
{
	public class CombatTests : GameTest
	{
		static T Of<T>(Component c) where T : Component { return (T)c.GetComponent(typeof(T)); }
		static T Of<T>(GameObject g) where T : Component { return (T)g.GetComponent(typeof(T)); }
		const spells.KE_SPELLS HOLD = spells.KE_SPELLS.HOLD, POSION = spells.KE_SPELLS.POSION, DAZZLE = spells.KE_SPELLS.DAZZLE, HEAL = spells.KE_SPELLS.HEAL;

		// Story mode (GameTest.IntoStory), at the level's spawn point given, with the player's character as a test needs it: the
		// option "Easy monsters" on (they don't block at random), fed with an apple of the pile (a hungry player loses health), back
		// at the spawn point facing ahead. The fights' spawn point is far from the pile: a first run there runs to the pile, and the
		// test plays the continue there (the game keeps the apples and the spawn point), its quest window closed.
		spells InStory(string spawn = null, Action<GameObject> player = null)
		{
			if (spawn != null)
			{
				IntoStory(spawn);	// a new game, saved at that spawn point
				Do("press R");	// running
				Pile();
				RunAgain();
			}
			Func<string, GameObject> prefab = EngineHost.PrefabLoader;
			EngineHost.PrefabLoader = p =>
			{
				GameObject g = prefab(p);
				if (player != null && p == "_netplayers/Dorbera") player(g);	// the player's character
				return g;
			};
			IntoStory(spawn);
			Vector3 at = Player.transform.position;
			if (spawn == null) Pile();
			Eat();
			if (spawn != null) Do("click 654 179", "frames 2");	// the quest window's close (a continue is at scene 1, act 1)
			Do("press Escape", "frames 1", "click option", "frames 1", "click graphics", "frames 1", "click on", "frames 1", "click 694 179", "frames 1", "press Escape", "frames 1");	// the options window's close, then the menu's
			WalkTo(at, 0.3f);
			Face(at + 100 * Vector3.forward);
			return Of<spells>(Player);
		}

		// the skeleton out from the start ahead of the fights' spawn point (example/Fights.cs), its model loaded (behind the key)
		IxleniaAttack Skeleton()
		{
			GameObject foe = null;
			Assert.True(Until(() => foe = GameObject.Find("Skeleton(Clone)"), 15));	// out some seconds after the level starts
			EngineHost.Send(foe, "loadMesh", null);
			WalkTo(foe.transform.position.x, foe.transform.position.z - 3);	// up to it, facing it as at the spawn point
			return Of<IxleniaAttack>(foe);
		}

		// casts the spell on the slot key (its mana back first, standing) and waits for its effect
		GameObject Cast(string key, spells.KE_SPELLS spell)
		{
			Rested();
			Do("press " + key);
			GameObject fx = null;
			Assert.True(Until(() => (fx = GameObject.Find(Example.Scenes.SpellNames[(int)spell] + "(Clone)")) != null, 8), spell.ToString());
			return fx;
		}

		// backwards into the fire behind the fights' spawn point (example/Fights.cs) and ahead out of it, that many times
		void Burn(int times)
		{
			Transform p = Player.transform;
			for (int i = 0; i < times && !Ks.IsDead(0); i++)
			{
				Do("hold S");
				Until(() => p.position.z < Example.Scenes.FightsAt.z - 4.5f || Ks.IsDead(0), 10);
				Do("release S", "hold W");
				Until(() => p.position.z > Example.Scenes.FightsAt.z - 1 || Ks.IsDead(0), 10);
				Do("release W");
			}
		}

		// standing until the mana is full again
		void Rested() { Assert.True(Until(() => Ks.getCurrentMana(0) >= Ks.getFullMana(0), 120, 5)); }

		[Fact]
		public void SpellsOnTheActionBarHoldPoisonAndDazzleTheFoeAheadWhileTheManaLasts()
		{
			InStory("fightSpawn");
			ToBar(HOLD, POSION, DAZZLE);
			Assert.True(Drawn("holdF") && Drawn("posionF") && Drawn("dazzleF"));	// on the bar
			WalkTo(Example.Scenes.FightsAt.x + 4, Example.Scenes.FightsAt.z);	// aside, nobody ahead
			Rested();
			float mana = Ks.getCurrentMana(0);
			Do("press F1", "wait 4");	// no foe ahead: the spell's ball flies off and holds nobody
			Assert.Null(GameObject.Find("hold(Clone)"));
			Assert.True(Ks.getCurrentMana(0) >= mana);
			IxleniaAttack foe = Skeleton();
			Func<string, bool> on = spell => { GameObject s = GameObject.Find(spell + "(Clone)"); return s && s.transform.parent == foe.transform; };
			Rested();
			Do("press F1");
			Assert.True(Until(() => on("hold"), 8));	// the cast, then the spell flies to the foe and holds it
			mana = Ks.getCurrentMana(0);
			int hp = foe.healthPoints;
			Do("press F2", "wait 0.5");	// not mana enough for the poison yet
			Assert.True(Ks.getCurrentMana(0) >= mana);
			Assert.True(Until(() => !on("hold"), 4));	// the hold is over
			Assert.Equal(hp, foe.healthPoints);
			var cries = new HashSet<AudioSource>();
			Func<bool> hear = () => { foreach (AudioSource a in Object.FindObjectsOfType(typeof(AudioSource))) if (a.isPlaying && a.clip && a.clip.name == "damageSnd") cries.Add(a); return false; };
			Cast("F2", POSION);
			Assert.True(Until(() => hear() || foe.healthPoints < hp, 8));	// poisoned
			hp = foe.healthPoints;
			Until(hear, 2.1f);
			Assert.True(foe.healthPoints < hp);	// and again
			Until(hear, 7);
			Assert.Equal(2, cries.Count);	// five strikes 2 s apart, a cry at the first and the fourth: at most one every 5 s
			Rested();
			Do("press F3");
			Assert.True(Until(() => on("dazzle"), 8));	// dazzled
		}

		[Fact]
		public void AreaSpellsHurtTheFoesStandingInThemButNotTheCaster()
		{
			InStory("fightSpawn");
			IxleniaAttack foe = Skeleton(), me = Of<IxleniaAttack>(Player);
			ToBar(spells.KE_SPELLS.RAINLIGHTENING, spells.KE_SPELLS.WALLOFFIRE, spells.KE_SPELLS.YORG, spells.KE_SPELLS.SONICBOOM);
			Do("wait 6");	// fighters take no hits in their first seconds
			for (int i = 0; i < 3; i++)
			{
				Rested();
				int hp = foe.healthPoints, mine = me.healthPoints;
				GameObject fx = Cast("F" + (i + 1), spells.KE_SPELLS.RAINLIGHTENING + i * 3);	// 11, 14, 17
				Assert.True(Until(() => foe.healthPoints < hp, 1), fx.name);
				Assert.True(me.healthPoints >= mine);	// not the caster
				hp = foe.healthPoints;
				Do("wait 1");
				Assert.Equal(hp, foe.healthPoints);	// not again at once
				Assert.True(Until(() => foe.healthPoints < hp, 2));
				Object.Destroy(fx);
			}
			int before = foe.healthPoints, myHp = me.healthPoints;
			Cast("F4", spells.KE_SPELLS.SONICBOOM);	// around the caster
			Do("wait 2.5");
			Assert.True(foe.healthPoints < before && me.healthPoints >= myHp);
		}

		[Fact]
		public void StrikesFromTheSkyHurtTheFoeAndTheVampireDrainHealsTheCaster()
		{
			InStory("fightSpawn");
			IxleniaAttack foe = Skeleton(), me = Of<IxleniaAttack>(Player);
			ToBar(spells.KE_SPELLS.HEAVENLYSTRIKE, spells.KE_SPELLS.VALKYRIE, spells.KE_SPELLS.VAMPHEAL);
			Do("wait 6");
			Rested();
			int hp = foe.healthPoints;
			Cast("F1", spells.KE_SPELLS.HEAVENLYSTRIKE);
			Assert.True(Until(() => foe.healthPoints < hp, 1));
			Rested();
			hp = foe.healthPoints;
			Cast("F2", spells.KE_SPELLS.VALKYRIE);
			Assert.True(Until(() => foe.healthPoints < hp, 1));
			Rested();
			Burn(1);
			int mine = me.healthPoints;
			hp = foe.healthPoints;
			Cast("F3", spells.KE_SPELLS.VAMPHEAL);
			Assert.True(Until(() => foe.healthPoints < hp && me.healthPoints > mine, 2));
		}

		[Fact]
		public void FriendlySpellsHealShieldAndRaiseTheCaster()
		{
			InStory("fightSpawn");
			IxleniaAttack me = Of<IxleniaAttack>(Player), foe = Skeleton();	// facing the player
			ToBar(HEAL, spells.KE_SPELLS.SHIELD, spells.KE_SPELLS.REZ);
			Do("wait 6");
			Rested();
			Burn(1);
			int hp = me.healthPoints;
			Cast("F1", HEAL);
			Do("wait 2");
			Assert.True(me.healthPoints > hp + 10);	// healed over time
			Rested();
			var shield = (shieldSpell)Cast("F2", spells.KE_SPELLS.SHIELD).GetComponentInChildren(typeof(shieldSpell));
			float strength = shield.hitPoints;
			hp = me.healthPoints;
			Of<spells>(foe).shootIt(spells.KE_SPELLS.ARROW, false, spells.KE_SPELLSTYPE.PROJECTILE);	// the shot a foe's spells fire only for a network player (httpMaster, offline): the AI shoots through IxleniaAttack.Fire
			Vector3 shot = GameObject.Find("arrow(Clone)").transform.position - foe.transform.position;
			Assert.True(shot.z < -0.5f && shot.y > 0.5f);	// loosed in front of the archer, not from its feet
			Do("wait 1");
			Assert.True(GameObject.Find("arrow(Clone)") == null);	// it hit
			Assert.True(me.healthPoints >= hp && shield.hitPoints < strength);	// the shield took it
			Burn(3);
			Assert.True(me.IsDead());
			Do("press F3");	// the one spell a dead player casts
			Assert.True(Until(() => GameObject.Find("rez(Clone)"), 8));
			Do("frames 2");
			Assert.False(me.IsDead());
			Assert.Equal(me.getFullHealthPoints(), me.healthPoints);
		}

		[Fact]
		public void TheSpellBookOpensAtItsFirstPageShowingTheSpellsThePlayerHas()
		{
			InStory();
			Do("press K", "frames 2");
			Assert.True(Drawn("kara_tooltip0"));
			Transform book = GameObject.Find("KaRa(Clone)").transform;
			Assert.True(book.Find("page0").gameObject.activeSelf && !book.Find("page1").gameObject.activeSelf);
			Assert.True(book.Find("page0/arrow").gameObject.activeSelf);	// the first realm's first spell (example/Scenes.cs)
		}

		[Fact]
		public void ADeadPlayerPressesJumpAndIsRaisedAtTheShrine()
		{
			InStory("fightSpawn");
			EngineHost.Send(GameObject.Find("priestess"), "init", null);	// the shrine's priestess, her model loaded (behind the key)
			Vector3 altar = GameObject.Find("altar").transform.position;
			IxleniaAttack me = Of<IxleniaAttack>(Player);
			Burn(4);	// the apple heals for its first seconds
			Assert.True(me.IsDead());
			Do("wait 1", "press Space", "frames 2");
			Assert.True(Drawn("Rez at Shrine?"));
			Do("click Yes", "frames 2");
			Assert.False(me.IsDead());
			Vector3 at = Player.transform.position;
			Assert.True(at.x == altar.x && at.z == altar.z);	// at the shrine
			Do("wait 2.5", "hold W", "wait 1", "release W");
			Assert.True(Player.transform.position.z > at.z + 1);	// and free to walk once the spell is over
		}

		// from story mode through the house's door into the forest (example/World.cs), running
		void ToForest()
		{
			InStory();
			ThroughTheDoor();
		}

		[Fact]
		public void StrikesBringTheForestsRuinedWallDownButNotWhileBlockingNorOutOfReach()
		{
			ToForest();
			Transform stone = GameObject.Find("ruinWall").transform.Find("stone");
			WalkTo(-40, 5.1f);	// along the spawn's line, then up to the wall
			Do("press R");	// walking again
			Do("press F");
			Assert.True(Until(() => Of<IxleniaControls>(Player).overRideAni == KWASEngine.KE_ANIMATIONINDEX.KE_NONE, 8));	// drawn
			Do("hold LeftShift");
			for (int i = 0; i < 5; i++) Do("press Alpha1", "wait 1.5");
			Do("release LeftShift");
			Assert.True(stone.parent && stone.rigidbody.isKinematic);	// blocking: no strike
			for (int i = 0; i < 20 && stone.parent; i++) Do("press Alpha1", "wait 1.5");	// the action bar's first strike
			Assert.True(stone.parent == null && !stone.rigidbody.isKinematic);	// the wall fell apart
			Assert.NotNull(GameObject.Find("boulder1"));	// the pool's boulders, out of reach, stand
		}

		[Fact]
		public void StrikesOnASpawnerGiveXPUntilItBreaksAndTheBossItKeepsFalls()
		{
			InStory("fightSpawn");
			var sp = Of<AISpawner>(GameObject.Find("hive"));	// 1.5 m ahead
			var boss = Of<KaBoss>(GameObject.Find("boss"));
			GameObject dead = boss.deadVersion, deathCam = boss.DeathCam;
			Vector3 eyes = boss.eyes.transform.position;
			Do("wait 1.5");
			Assert.True(sp.transform.Find("whole").gameObject.activeSelf && !sp.transform.Find("cracked").gameObject.activeSelf);	// whole
			Assert.False(dead.activeSelf || deathCam.activeSelf);
			int xp = Ks.getCurrentXP(0), hp = sp.healthPoints;
			Do("press F");
			Assert.True(Until(() => Of<IxleniaControls>(Player).overRideAni == KWASEngine.KE_ANIMATIONINDEX.KE_NONE, 8));	// drawn
			Do("press Alpha4");	// the hardest strike (67 to a first strike's 37): the hive takes a level at random up to 4 above the player's (10 each), and a second strike would slide to the skeleton ahead once it is out
			Assert.True(Until(() => sp.healthPoints < hp, 8));
			Assert.True(Ks.getCurrentXP(0) > xp);
			Assert.True(Until(() => !sp, 3));	// broken: gone
			Assert.True(Until(() => deathCam.activeSelf, 3));	// the boss it kept falls
			Assert.True(Until(() => dead.activeSelf, 30));
			string[] loot = Lying(o => (o.transform.position - eyes).magnitude < 3);
			Assert.Contains("krajules", loot);	// its loot: gold, and two or more of the tables' armour (InventoryCam's AdultStuff)
			Assert.True(loot.Count(n => n == "earCuffL1") >= 2);
			Do("wait 0.5", "press F");	// the weapon put away, mid-way through the 2 s idle: at its last frame, the frame the worker read last would end the sheth at once (updateWeaponMount)
			Assert.True(Until(() => !Of<IxleniaControls>(Player).IsWeaponMounted(), 8));
		}

		[Fact]
		public void TheWeaponKeyDrawsALeftHandersSummonedWeaponAndRunWalkTogglesTheSpeed()
		{
			GameObject blade = null;
			InStory(null, p =>	// the character prefab: a left hander, whose weapon is summoned
			{
				var kw = Of<KWASAnimate>(p);
				kw.isRightHanded = false;
				GameObject summon = EngineHost.Prefab("summon", g => Of<WeaponSummon>(g.AddComponent(typeof(WeaponSummon))).summonerWeapon = Example.Scenes.Obj("blade", g.transform, Vector3.zero, false, typeof(MeshFilter), typeof(MeshRenderer), typeof(ScaleObject), typeof(UVAnimator)));
				summon.transform.parent = p.transform;
				kw.mntObj = new[] { summon }; kw.mntNames = new[] { "l_hand_mount" };
			});
			blade = GameObject.Find("blade");
			blade.renderer.enabled = false;
			Do("press F", "frames 2");
			Assert.True(blade.renderer.enabled);	// the summoning
			Do("wait 0.5");
			Assert.False(blade.renderer.enabled);
			Assert.True(Until(() => Of<IxleniaControls>(Player).IsWeaponMounted(), 8));
			Vector3 at = Player.transform.position;
			Do("hold W", "wait 1", "release W", "wait 0.5");
			float walk = Player.transform.position.z - at.z;
			at = Player.transform.position;
			Do("press R", "hold W", "wait 1", "release W", "wait 0.5");
			Assert.True(Player.transform.position.z - at.z > walk * 1.5f);	// running
		}

		[Fact]
		public void AKeyIsReboundInTheOptionsButNotToAKeyInUse()
		{
			InStory();
			Do("press Escape", "frames 1", "click option", "frames 1", "click 512 500", "click controls", "frames 1");
			Assert.True(Drawn("Click to rebind") && Drawn("Space"));
			Do("move Jump", "click Jump", "frames 2");	// the Jump row; a new window shows a frame later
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
		public void TheWheelZoomsTheCameraTheRightButtonOrTheMouseLockTurnsThePlayerAndAltLooksAround()
		{
			InStory();
			Transform cam = GameObject.Find("Player_Camera").transform;
			Func<float> dist = () => Vector3.Distance(cam.position, Player.transform.position);
			Do("move 500 400", "frames 2");
			float far = dist();
			Do("scroll 2");
			Assert.True(dist() < far - 1.5f);	// closer
			Do("scroll 20");
			float near = dist();
			Do("scroll 1");
			Assert.Equal(near, dist(), 2);	// no closer than the nearest zoom
			float turn = Player.transform.eulerAngles.y;
			Do("move 560 400", "move 620 400");
			Assert.Equal(turn, Player.transform.eulerAngles.y, 1);	// the mouse alone does not turn it
			Do("hold Mouse1", "move 560 400", "move 500 400", "release Mouse1");
			Assert.NotEqual(turn, Player.transform.eulerAngles.y, 0);	// the right button does
			turn = Player.transform.eulerAngles.y;
			Quaternion look = cam.rotation;
			Do("hold LeftAlt", "move 560 400", "move 620 400", "release LeftAlt");
			Assert.Equal(turn, Player.transform.eulerAngles.y, 1);	// free look: only the camera turns
			Assert.NotEqual(look, cam.rotation);
			Do("press L", "move 680 400", "move 740 400");
			Assert.NotEqual(turn, Player.transform.eulerAngles.y, 0);	// locked, the mouse turns it
			Assert.Equal(1, PlayerPrefs.GetInt("MouseLocked"));
		}

		// a walk towards the spawner ahead, then the wait to be taken into its theatre; where the player left from
		Vector3 IntoTheatre(float seconds)
		{
			Vector3 left = Player.transform.position;
			Func<bool> inTheatre = () => { if (Player.transform.position.y > 9000) return true; left = Player.transform.position; return false; };
			Do("wait 3", "hold W");
			Until(inTheatre, 3);
			Do("release W");
			Assert.True(Until(inTheatre, seconds));
			return left;
		}

		// the mobs in the battle theatre, high above the level (the band roams the level)
		static GameObject[] TheatreMobs() { return Array.FindAll(GameObject.FindGameObjectsWithTag("Enemy"), e => e.transform.position.y > 9000); }

		// mobs behind the key: their models loaded once they have started
		readonly HashSet<GameObject> seen = new HashSet<GameObject>(), loaded = new HashSet<GameObject>();
		bool Fight(Func<bool> done, float seconds)
		{
			return Until(() =>
			{
				foreach (GameObject e in GameObject.FindGameObjectsWithTag("Enemy"))
					if (!seen.Add(e) && loaded.Add(e)) EngineHost.Send(e, "loadMesh", null);
				return done();
			}, seconds);
		}

		[Fact]
		public void AMobSpawnerTakesThePlayerIntoTheBattleTheatreWhereItsMobsAttackUntilThePlayerFlees()
		{
			InStory("fightSpawn");
			IxleniaAttack me = Of<IxleniaAttack>(Player);
			Assert.True(Until(() => GameObject.Find("ogreSpawner"), 3));	// its group, once the level's mobs have chosen
			Transform spawner = GameObject.Find("ogreSpawner").transform;
			Vector3 home = spawner.position;
			AudioSource music = GameObject.Find("levelMusic").audio;
			string tune = music.clip.name;
			Vector3 left = IntoTheatre(8);
			Assert.True(spawner.position.y > 9000);
			Assert.StartsWith("battleTheatreMusics", music.clip.name);	// the level's music switched to a fight's
			int hp = me.healthPoints;
			Assert.True(Fight(() => TheatreMobs().Length > 0 && me.healthPoints < hp, 25));	// its mobs come and strike
			Assert.True(Vector3.Distance(TheatreMobs()[0].transform.position, Player.transform.position) < 3);
			Do("hold S");	// back out of the theatre
			Assert.True(Until(() => Player.transform.position.y < 9000, 10));
			Do("release S");
			Assert.True(Vector3.Distance(left, Player.transform.position) < 0.5f);	// back where it left
			Assert.Equal(home, spawner.position);
			Assert.Empty(TheatreMobs());
			Assert.Equal(tune, music.clip.name);	// and back
		}

		[Fact]
		public void WhenTheTheatresLastMobFallsItsLootLiesAndAnExitAppearsThatTakesThePlayerBack()
		{
			Vector3 left = Vector3.zero;
			string[] loot = { };
			// A mob's drop is empty 1 time in 17 by the game's odds (no gold, potion, skribe or armour: Inventory.DropRandomItem) and
			// mobs sends one ogre half the time, so the ogres leave nothing 1 fight in 32: then the next run's fight, at most four.
			for (int run = 0; run < 4 && loot.Length == 0; run++)
			{
				if (run > 0) RunAgain();
				InStory("fightSpawn");
				ToBar(spells.KE_SPELLS.HEAVENLYSTRIKE);	// the strike from the sky on F1
				IxleniaAttack me = Of<IxleniaAttack>(Player);
				left = IntoTheatre(12);
				int hp = me.healthPoints;
				Assert.True(Fight(() => TheatreMobs().Length > 0 && me.healthPoints < hp, 25));	// its mobs have come
				Assert.Null(GameObject.Find("theatreExit"));
				Assert.True(Fight(() =>	// struck down, each in turn, faced
				{
					GameObject ogre = Array.Find(TheatreMobs(), e => !Of<IxleniaAttack>(e).IsDead());
					if (!ogre) return GameObject.Find("theatreExit");
					Vector3 at = ogre.transform.position; at.y = Player.transform.position.y;
					Face(at);
					if (Ks.getCurrentMana(0) >= Ks.getFullMana(0)) Do("press F1");
					return false;
				}, 60));
				Assert.True(Player.transform.position.y > 9000);
				loot = Lying(o => o.transform.position.y > 9000);
			}
			Assert.NotEmpty(loot);	// what the ogres left: the loot tables' gold, potions, skribe and armour
			Assert.All(loot, n => Assert.Contains(n, new[] { "krajules", "hpotion", "spotion", "mpotion", "Angry", "earCuffL1" }));
			Assert.Null(GameObject.Find("ogreSpawner"));
			Vector3 exit = GameObject.Find("theatreExit").transform.position;
			exit.y = Player.transform.position.y;
			Face(exit);
			Do("hold W");	// into it
			Assert.True(Until(() => Player.transform.position.y < 9000, 5));
			Do("release W");
			Assert.True(Vector3.Distance(left, Player.transform.position) < 0.5f);	// back where it left
			Assert.Null(GameObject.Find("theatreExit"));
		}

		[Fact]
		public void TheBandsMobRoamsByThePathsNodes()
		{
			InStory("fightSpawn");
			Transform path = GameObject.Find("PathControl").transform;
			Func<GameObject, bool> atNode = e => { foreach (Transform n in path) if (Vector3.Distance(n.position, e.transform.position) < 3) return true; return false; };
			Assert.True(Fight(() => Array.Exists(GameObject.FindGameObjectsWithTag("Enemy"), e => atNode(e)), 60));	// out from its spawner, to a node of the ring
		}

		[Fact]
		public void TheInnsArenaHidesTheFarSceneryAndTheCellarsSpawnerUntilThePlayerLeavesIt()
		{
			ToForest();
			WalkTo(8, 5);	// into the inn
			Arrive();
			Assert.Equal("inn_inside", Application.loadedLevelName);
			Renderer table = GameObject.Find("table").renderer, bar = GameObject.Find("bar").renderer;
			GameObject rats = GameObject.Find("cellar").transform.Find("ratSpawner").gameObject;
			Assert.True(table.enabled && !bar.enabled && !rats.activeSelf);	// within the arena's reach only
			WalkTo(0, 6);
			WalkTo(0, -1);	// into the arena and out again
			Assert.True(bar.enabled && rats.activeSelf && !GameObject.Find("arena"));
		}

		[Fact]
		public void TheShowcaseFightsRunToTheirLastStepAndSpaceStartsThemOver()
		{
			ToTitle(true);
			Do("click tnv_past", "wait 2");
			foreach (Type t in new[] { typeof(Epicbattle), typeof(Epicbattle2) })
			{
				Transform stage = GameObject.Find("stage" + t.Name).transform, dorbera = stage.Find("dorbera");
				EngineHost.Send(dorbera.gameObject, "init", null);	// their models loaded (behind the key)
				EngineHost.Send(stage.Find("teella").gameObject, "init", null);
			}
			int seen = EngineHost.LogCount;
			Transform[] dorberas = Array.ConvertAll(new[] { "stageEpicbattle", "stageEpicbattle2" }, n => GameObject.Find(n).transform.Find("dorbera"));
			Func<Transform, string, int> step = (d, who) => ((KWASAni)d.parent.Find(who).GetComponent(typeof(KWASAni))).getAniIdx();
			Assert.True(Until(() => step(dorberas[0], "dorbera") == 11 && step(dorberas[0], "teella") == 12 && step(dorberas[1], "dorbera") == 13 && step(dorberas[1], "teella") == 15
				&& Array.FindAll(Object.FindObjectsOfType(typeof(GameObject)), o => o.name == "PBombExplosion(Clone)").Length == 2, 40, 10));	// each fight at its last step, Teella's bomb burst on each stage
			Do("press Space", "frames 1");
			Assert.DoesNotContain(EngineHost.LogLines(seen), l => l.StartsWith("Exception"));
			Assert.True(dorberas[0].localPosition == Vector3.zero && dorberas[1].localPosition == Vector3.zero);	// from the start again
			Transform show = GameObject.Find("stageEpicbattle2").transform.Find("showCamera");
			Do("press Return");
			Assert.Contains(show.position, new[] { GameObject.Find("Camera0").transform.position, GameObject.Find("Camera1").transform.position });	// at one of its cameras
			Vector3 was = show.position;
			Do("wait 0.6", "press M", "hold W", "wait 0.5", "release W");	// M once the keys' half-second pause is over
			Assert.True(Vector3.Distance(was, show.position) > 2);	// the free camera flies
		}
	}
}
