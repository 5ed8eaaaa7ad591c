// The jobs that rest on the native plugins: the save databases (what a player keeps across runs), the online
// services that cannot be had (each ends in its offline answer) and the licence server that refuses, and the KWAS
// animation engine.
using System.IO;
using System.Linq;
using System.Threading;
using Example;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public class NativeTests : GameTest
	{
		/// <summary>The game from its start to the title screen, the language chosen on a first run.</summary>
		void ToTitle(Host host)
		{
			Run(host, "wait 6", "click play", "wait 2", "press Space", "frames 2");
			if (Drawn("English")) Run(host, "click English");
			Run(host, "wait 1.5");
			BehindTheLicence(host);
		}


		static void Run(Host host, params string[] commands) { foreach (string c in commands) Assert.True(host.Execute(c), c); }

		/// <summary>From the title screen into the story (Play, Story Mode), with the select model that the key would show.</summary>
		void ToStory(Host host)
		{
			ToTitle(host);
			Transform s = GameObject.Find("_PlayerSelectSpawner").transform;
			Ks.spawnTemp(0, s.position, s.rotation);
			Run(host, "move 666 210", "click 666 210", "frames 5", "click Story Mode", "wait 2");
			if (Drawn("Name:")) Run(host, "click Yes", "frames 2");	// a new character's name, asked once
		}

		/// <summary>Lays out one object with a component, set up as a scene would hold it.</summary>
		static T Place<T>(string name, System.Action<T> setUp) where T : Component
		{
			T c = null;
			EngineHost.Layout(() => { c = (T)new GameObject(name).AddComponent(typeof(T)); setUp(c); });
			return c;
		}

		/// <summary>Quits the game and starts it again in the same working folder.</summary>
		Host StartAgain()
		{
			if (!Game.Ended) Game.Execute("quit");
			var again = new Host(Output);
			again.Start();
			return again;
		}

		[Fact]
		public void StoryPlayGoesOnNextRunFromTheLastSavePoint()
		{
			ToStory(Game);
			Arrive();
			Do("press R");
			WalkTo(0, -4);	// behind the quest's trigger beside the spawn point
			WalkTo(-16, 4);	// into the save shrine
			Host next = StartAgain();
			ToStory(next);
			Assert.Equal("adobe_inside", Application.loadedLevelName);
			Assert.Equal(GameObject.Find("spawnPointShrine").transform.position.x, Player.transform.position.x);	// placed at the saved spawn point
			next.Execute("quit");
		}

		[Fact]
		public void AGateOnceWalkedThroughIsKeptAndNextRunTheBasePortalLeadsToIt()
		{
			ToStory(Game);
			Arrive();
			Do("press R", "wait 1");
			Assert.False(((portal)GameObject.Find("forestGate").GetComponent(typeof(portal))).portal_On.activeSelf);
			WalkTo(48, 6);
			Do("wait 1");
			Assert.Equal("forest", Application.loadedLevelName);
			Host next = StartAgain();
			ToStory(next);	// on in the forest
			Run(next, "wait 1.1");
			Assert.Equal("forest", Application.loadedLevelName);
			Assert.True(((portal)GameObject.Find("basePortal").GetComponent(typeof(portal))).portal_On.activeSelf);	// the gate is kept: the base portal leads to it
			next.Execute("quit");
		}

		[Fact]
		public void ReadingATomePageGivesXPOnceAndLevelsUpAndIsRememberedNextRun()
		{
			IntoStory();
			WalkTo(GameObject.Find("tome_page1").transform.position, 3);
			Assert.Equal(1, Ks.getLevel(0));
			Do("press Tab", "frames 2");
			Assert.Equal(2, Ks.getLevel(0));	// 100 XP for a page read at level 1
			RunAgain();
			IntoStory();
			Assert.Equal(2, Ks.getLevel(0));
			int xp = Ks.getCurrentXP(0);
			WalkTo(GameObject.Find("tome_page1").transform.position, 3);
			Do("press Tab", "frames 2");
			Assert.Equal(xp, Ks.getCurrentXP(0));	// the page was read before: no XP again
			Assert.Equal(2, Ks.getLevel(0));
		}

		[Fact]
		public void ItemsPickedUpAreInTheInventoryAndOnTheirSlotNextRun()
		{
			ToStory(Game);
			Transform p = Player.transform;
			Place<pickup>("Carrot", t => { t.tag = "potion"; t.qty = 3; t.transform.position = p.position + p.forward * 2; t.gameObject.AddComponent(typeof(AudioSource)); });
			Do("frames 2", "press Tab", "frames 2");
			Assert.Null(GameObject.Find("Carrot"));
			Assert.True(Drawn("x3"));	// the carrot potions' slot on the action bar
			Host next = StartAgain();
			ToStory(next);
			Run(next, "frames 2");
			Assert.True(Drawn("x3"));
			next.Execute("quit");
		}

		/// <summary>KaRa, the book of realms (the prefab on "_PlayerSelect", or one in the level with its tag), with the light realm.</summary>
		static GameObject KaRa(string tag)
		{
			System.Action<GameObject> book = k =>
			{
				GameObject light = new GameObject("light");
				light.transform.parent = k.transform;
				((kaRaRealmGrp)k.AddComponent(typeof(kaRaRealmGrp))).realmObjs = new[] { light };
				if (!k.GetComponent(typeof(kaRaSpellGrps))) k.AddComponent(typeof(kaRaSpellGrps));
				GameObject cam = new GameObject("KaRaCamera");
				cam.AddComponent(typeof(Camera)); cam.AddComponent(typeof(FollowSpline));
				cam.transform.parent = k.transform;
			};
			if (tag == null) return Ks.KaRa = EngineHost.Prefab("KaRa", book);
			Transform p = Player.transform;
			return Place<kaRaSpellGrps>("KaRa", k => { k.tag = tag; k.transform.position = p.position + p.forward * 2; book(k.gameObject); }).gameObject;
		}

		[Fact]
		public void ARealmGainedIsTheCharactersNextRun()
		{
			ToStory(Game);
			KaRa(null);
			Transform p = Player.transform;
			Place<KaRaJules>("light", j => { j.tag = "karajule"; j.transform.position = p.position + p.forward * 2; j.gameObject.AddComponent(typeof(pickup)); j.gameObject.AddComponent(typeof(AudioSource)); });
			Do("frames 2", "press Tab", "frames 2");	// the light realm's jewel
			KaRa("questObject");
			Do("frames 2", "press Tab", "wait 1");	// given to KaRa
			Host next = StartAgain();
			ToStory(next);
			KaRa(null);
			KaRaJules light = Place<KaRaJules>("light", j => j.transform.position = new Vector3(20, 0, 20));
			KaRaJules dark = Place<KaRaJules>("darkness", j => j.transform.position = new Vector3(-20, 0, 20));
			Run(next, "wait 1.5");
			Assert.True(light == null);	// the realm is the player's: its markers are gone
			Assert.False(dark == null);
			next.Execute("quit");
		}

		/// <summary>Lets KWASEngine's worker thread, which animates the meshes in real time, catch up with the game's time (the
		/// host runs frames far faster than real time); an animation's frames count from the worker's first look at it.</summary>
		static void Settle() { Thread.Sleep(40); EngineHost.Frame(); }

		/// <summary>The player in the story's level, a sword in its scabbard, its model loaded (what the key lets run).</summary>
		KWASAnimate Hero()
		{
			ToStory(Game);
			GameObject pl = Player;
			var kwas = (KWASAnimate)pl.GetComponent(typeof(KWASAnimate));
			EngineHost.Send(pl, "loadMesh", null);
			Do("frames 5");
			Settle();
			return kwas;
		}

		/// <summary>A foe of another team a step in front of the player, facing away, its model loaded.</summary>
		static IxleniaAttack Foe(GameObject ragDoll)
		{
			Transform p = Player.transform;
			var foe = (GameObject)Object.Instantiate(Ks.LoadResource("_henchies", "Krei", typeof(GameObject)), p.position + p.forward * 1.2f, p.rotation);
			foe.tag = "Enemy";
			var ka = (IxleniaAttack)foe.GetComponent(typeof(IxleniaAttack));
			ka.IxleniaSelect_ID = -1;	// a monster
			ka.ragDoll = ragDoll;
			EngineHost.Frame();
			ka.setTeamID(1);
			EngineHost.Send(foe, "loadMesh", null);
			return ka;
		}

		/// <summary>Draws the sword (F) and, once the foe can be hurt (6 s after it came), strikes (the attack cycle key).</summary>
		void Strike()
		{
			Do("press F", "wait 6.5", "hold LeftControl", "frames 2", "release LeftControl");
		}

		[Fact]
		public void ACharacterStandsWalksAndAttacksAndTheHitLandsOnTheTriggerFrame()
		{
			KWASAnimate kwas = Hero();
			Assert.Equal(KWASEngine.KE_ANIMATIONINDEX.KE_root, kwas.getCurAni());
			Do("hold W", "wait 1.2");
			Settle();
			Do("wait 0.3");
			Settle();
			Assert.Equal(KWASEngine.KE_ANIMATIONINDEX.KE_stride, kwas.getCurAni());
			Assert.InRange(kwas.getCurrentFrame(), 1, kwas.getEndFrame() - 1);
			Do("release W", "wait 1");
			IxleniaAttack foe = Foe(null);
			int health = foe.healthPoints;
			Strike();
			Assert.Equal(KWASEngine.KE_ANIMATIONINDEX.KE_wattack1a_r, kwas.getCurAni());
			Do("wait 0.9");
			Assert.Equal(health, foe.healthPoints);
			Do("wait 0.2");	// the attack's trigger frame, one second in
			Assert.True(foe.healthPoints < health);
		}

		[Fact]
		public void ASpellIsCastWhenItsCastAnimationEnds()
		{
			KWASAnimate kwas = Hero();
			var mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
			// the spell's slot on the action bar, as a click on it does (slots.useItem)
			((spells)Player.GetComponent(typeof(spells))).IsSpell(mo.spells[(int)spells.KE_SPELLS.HOLD].name);
			Do("frames 2");
			Settle();
			Assert.Equal(KWASEngine.KE_ANIMATIONINDEX.KE_magiccast, kwas.getCurAni());
			Do("wait 1.7");
			Settle();
			Assert.Null(GameObject.Find("magicBallFoe(Clone)"));
			Do("wait 0.5");
			Settle();
			Do("wait 0.2");
			Assert.NotNull(GameObject.Find("magicBallFoe(Clone)"));
			Assert.Equal(KWASEngine.KE_ANIMATIONINDEX.KE_root, kwas.getCurAni());
		}

		[Fact]
		public void AFoeKilledPlaysItsDeathAndItsRagdollSettles()
		{
			Hero();
			GameObject ragDoll = EngineHost.Prefab("kreiRagDoll", go =>
			{
				go.AddComponent(typeof(MeshFilter)); go.AddComponent(typeof(MeshRenderer));
				var ani = (KWASAni)go.AddComponent(typeof(KWASAni));
				ani.isRagDoll = true; ani.kmfFile = "krei"; ani.kafFiles = new[] { "death1" };
				GameObject pelvis = new GameObject("pelvis|0"), head = new GameObject("head|1");
				pelvis.AddComponent(typeof(Rigidbody)); head.AddComponent(typeof(Rigidbody));
				pelvis.transform.parent = go.transform; head.transform.parent = pelvis.transform;
				ani.ragDollRoot = pelvis;
			});
			IxleniaAttack foe = Foe(ragDoll);
			var foeAni = (KWASAnimate)foe.GetComponent(typeof(KWASAnimate));
			foe.healthPoints = 1;
			Strike();
			Do("wait 1.1");
			Settle();
			Assert.True(foeAni.IsDead());
			GameObject doll = GameObject.Find("kreiRagDoll(Clone)");
			Assert.NotNull(doll);
			Assert.False(foe.renderer.enabled);	// the ragdoll shows the body now
			GameObject ragRoot = doll.transform.Find("pelvis|0").gameObject;
			Do("wait 3.5");
			Settle();
			Assert.Equal(foeAni.getEndFrame() - 1, foeAni.getCurrentFrame());	// the death played to its end and holds
			Assert.True(ragRoot.activeSelf);
			Do("wait 5");	// a ragdoll falls for at most 8 seconds, then rests
			Assert.False(ragRoot.activeSelf);
			Assert.True(foeAni.IsDead());
		}

		[Fact]
		public void TheGameBoardOffersTheGamesToPlayAloneSinceNoServerAnswers()
		{
			IntoStory();
			WalkTo(GameObject.FindWithTag("GameBoard").transform.position, 3);
			Do("press Tab", "frames 2");
			Assert.True(Drawn("Arcade Mode") && Drawn("Versus Mode"));	// the games to play here, alone
			Do("click Cancel", "frames 2");
			Assert.False(Drawn("Arcade Mode"));
			Assert.True(Drawn("hud_offline"));
		}

		/// <summary>The threads this thread started (on Linux an unnamed thread carries the name of the thread that started it).</summary>
		static string[] GameThreads()
		{
			string me = File.ReadAllText("/proc/thread-self/comm").Trim();
			return Directory.GetDirectories("/proc/self/task").Where(d => { try { return File.ReadAllText(d + "/comm").Trim() == me; } catch (IOException) { return false; } }).Select(Path.GetFileName).ToArray();
		}

		[Fact]
		public void TheAnimationWorkerThreadEndsWhenTheGameQuits()
		{
			string[] before = GameThreads();
			ToStory(Game);
			string[] worker = GameThreads().Except(before).ToArray();
			Assert.NotEmpty(worker);
			Do("quit");
			for (int i = 0; i < 40 && GameThreads().Intersect(worker).Any(); i++) Thread.Sleep(50);	// it ends within its next turns
			Assert.Empty(GameThreads().Intersect(worker));
		}
	}
}
