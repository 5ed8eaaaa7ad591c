using System;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public class LevelTests : GameTest
	{

		// From the start to the title screen; then, behind the key, the chosen character as the select screen would show it,
		// and the Play button's choices.
		void PlayChoices()
		{
			ToTitle();
			SelectModel();
			Do("frames 2");
			if (Drawn("Name:")) Do("click Yes");	// a character without a name is asked for one
			Do("move 666 210", "click 666 210", "frames 2");
		}

		static void AtSpawnPoint(string level, string spawn)
		{
			Assert.Equal(level, Application.loadedLevelName);
			Vector3 d = GameObject.Find(spawn).transform.position - Player.transform.position;
			Assert.True(d.x == 0 && d.z == 0);
		}

		[Fact]
		public void StoryLoadsTheFirstLevelWhereThePlayerWalksAndJumpsAndTheCameraFollows()
		{
			PlayChoices();
			string spawn = Ks.spawnPoint;	// the start screen's: where a new game begins
			Do("click Story Mode");
			for (int i = 0; i < 100 && !Drawn("logoTex_s"); i++) Do("frames 1");
			Assert.True(Drawn("logoTex_s"));	// the loading image
			for (int i = 0; i < 60 && !Player; i++) Do("frames 1");
			AtSpawnPoint("adobe_inside", spawn);
			Do("frames 2");
			Assert.True(Drawn("player_gui"));	// the HUD
			EngineHost.Send(Player, "loadMesh", null);
			Transform cam = GameObject.Find("Player_Camera").transform;
			Vector3 start = Player.transform.position, camStart = cam.position;
			Do("hold W", "wait 1", "release W");
			Assert.True(Player.transform.position.z - start.z > 1);
			Assert.True(cam.position.z - camStart.z > 1);	// the camera follows
			Do("hold Space", "frames 10");
			Assert.True(Player.transform.position.y > start.y + 0.2f);
			Do("release Space", "wait 2");
			Assert.Equal(start.y, Player.transform.position.y, 2);
		}

		[Fact]
		public void ADoorAndALevelTriggerLeadToTheOtherLevelsSpawnPoint()
		{
			IntoStory();
			ThroughTheDoor("forestDoorImage");	// the door ahead, its loading image on the way
			AtSpawnPoint("forest", "forestSpawn");
			Do("press R");
			WalkTo(8, 5);	// into the level trigger
			Do("wait 1");
			Arrive();
			AtSpawnPoint("inn_inside", "spawnPointInn2");
			Do("press R");
			WalkTo(8, 5);	// and back
			Do("wait 1");
			Arrive();
			AtSpawnPoint("forest", "forestSpawn");
			ThroughTheDoor();
			AtSpawnPoint("adobe_inside", "adobeSpawn");
		}
	
		// battleChoose's Play, then the zone, the player's model loaded (what the key lets run), what the round's start
		// shows checked when asked, weapon drawn before the opponent comes.
		void ToBattleZone(Action roundStart = null)
		{
			Do("click 928 672");
			for (int i = 0; i < 200 && Application.loadedLevelName != "battleZone"; i++) Do("frames 1");
			Do("frames 2");
			EngineHost.Send(Player, "loadMesh", null);
			Live(0.1f);
			if (roundStart != null) roundStart();
			Do("press F");	// the weapon drawn
			Live(1.5f);
		}

		// Frames at the pace of real time: the animation engine advances the models' frames on its own thread (KWASEngine.KAFThread).
		void Live(float seconds) { Until(() => false, seconds); }

		static GameObject Opponent()
		{
			GameObject[] e = GameObject.FindGameObjectsWithTag("Enemy");
			return e.Length > 0 ? e[0] : null;
		}

		[Fact]
		public void ArcadeLeadsThroughBattleChooseToAZoneWhoseMusicAnnouncesTheRoundAndStartsAgainWhenItEndsWhereTheOpponentIsBeatenForXPAndTheLastRoundsLoot()
		{
			GameObject foe = null;
			Action strike = () =>
			{
				if (foe) Face(foe.transform.position);
				if (Ks.getCurrentMana(0) >= Ks.getFullMana(0)) Do("release LeftControl", "press F1", "hold LeftControl");	// with the mana back, the strike from the sky
			};
			// The first round is lost now and then by the fight's course (the player falls to the opponent's strikes: once in 70 runs,
			// on a busy machine): then the game again from the start, with a new character, at most four times.
			for (int run = 0; run < 4 && !Drawn("Victory!!"); run++)
			{
				if (run > 0) { Do("release LeftControl"); System.IO.File.Delete("ixlenias.kdf"); RunAgain(); }	// a new character (from the last one's save it came back with no health)
				PlayChoices();
				Do("click Arcade Mode", "frames 2");
				Assert.Equal("battleChoose", Application.loadedLevelName);
				Assert.True(Drawn("opponents"));
				AudioSource music = null;
				ToBattleZone(() =>
				{
					Live(0.4f);
					music = GameObject.Find("battleZoneMusic").audio;
					Assert.True(Drawn("rounds0"));
					Assert.Equal("round", EngineHost.FindControl("round").Texture);	// the banner (not only the number)
					Assert.StartsWith("battleMusics", music.clip.name);
					Assert.True(music.isPlaying);
				});
				Assert.True(Drawn("Fight: 1 of 34 Round: 1 of 3"));
				Live(1.5f);
				Assert.False(Drawn("rounds0"));
				Assert.False(music.isPlaying);	// the clip has ended
				Assert.True(Until(() => music.isPlaying, 16));	// and starts again
				ToBar(spells.KE_SPELLS.HEAVENLYSTRIKE);	// the strike from the sky on F1
				for (int i = 0; i < 20 && !Opponent(); i++) Do("wait 0.5");
				foe = Opponent();
				EngineHost.Send(foe, "loadMesh", null);
				for (int i = 0; i < 20 && Vector3.Distance(foe.transform.position, Player.transform.position) > 3; i++) Live(0.5f);
				Do("move 512 60", "hold LeftControl");	// the mouse over the sky (not over a name); the attack cycle
				for (int i = 0; i < 180 && !Drawn("Victory!!") && !Drawn("Defeated!"); i++) { strike(); Live(0.5f); }
			}
			Assert.False(foe && !((IxleniaAttack)foe.GetComponent(typeof(IxleniaAttack))).IsDead());	// beaten, and taken away
			Assert.True(Drawn("Victory!!"));
			Assert.True(Until(() => GameObject.Find("battleZoneMusic").audio.clip.name == "VictorMusic", 5));	// the zone's music for a round won
			Assert.True(Ks.getCurrentXP(0) > 0);

			// the next rounds, won or lost (the player's health goes on from round to round), until the last one's loot lies
			// where the player stands: gold and the loot tables' armour
			GameObject me = Player;
			Func<string[]> loot = () => Lying(o => Vector3.Distance(o.transform.position, Player.transform.position) < 3);
			Assert.True(Until(() =>
			{
				if (Player && Player != me) { me = Player; EngineHost.Send(me, "loadMesh", null); Do("frames 5", "press F"); }	// the zone again
				if (Opponent() != foe && (foe = Opponent())) EngineHost.Send(foe, "loadMesh", null);
				strike();
				return loot().Contains("earCuffL1");
			}, 400, 25));
			Do("release LeftControl");
			Assert.Contains("krajules", loot());
		}

		[Fact]
		public void APlayerBeatenInAZoneLosesTheRoundTheNextRoundBeginsAndBackToMainMenuLeadsToTheTitle()
		{
			PlayChoices();
			Do("click Arcade Mode", "frames 2");
			ToBattleZone();
			GameObject foe = null;
			for (int i = 0; i < 20 && !(foe = Opponent()); i++) Do("wait 0.5");
			EngineHost.Send(foe, "loadMesh", null);
			for (int i = 0; i < 20 && Vector3.Distance(foe.transform.position, Player.transform.position) > 3; i++) Live(0.5f);
			var me = (IxleniaAttack)Player.GetComponent(typeof(IxleniaAttack));
			Beaten();
			for (int i = 0; i < 20 && !Drawn("Defeated!"); i++) Live(0.5f);
			Assert.True(Drawn("Defeated!"));
			Assert.True(Drawn("Next Round in: 14"));
			int seen = EngineHost.LogCount;
			Do("wait 15.5");
			Assert.True(Player && Player != me.gameObject && !Ks.IsDead(0));	// the zone again, the player standing
			Assert.NotNull(GameObject.Find("battleZoneSpawner"));
			Assert.DoesNotContain(EngineHost.LogLines(seen), l => l.StartsWith("Exception"));
			Do("frames 2");
			Assert.True(Drawn("Fight: 1 of 34 Round: 2 of 3"));	// the second round goes on

			// beaten again: Space asks "Back to Main Menu?", Yes leads to the title, whose Play offers the game types
			for (int i = 0; i < 20 && !(foe = Opponent()); i++) Do("wait 0.5");
			EngineHost.Send(foe, "loadMesh", null);
			Beaten();
			Do("press Space", "frames 2");
			Assert.True(Drawn("Back to Main Menu?"));
			seen = EngineHost.LogCount;
			Do("click Yes", "wait 1.5");
			Assert.Equal("StartScreen", Application.loadedLevelName);
			Assert.DoesNotContain(EngineHost.LogLines(seen), l => l.StartsWith("Exception"));
			BehindTheLicence(Game);
			SelectModel();
			Do("move 666 210", "click 666 210", "frames 2");
			Assert.True(Drawn("Story Mode"));
		}

		// Beaten by play: a beginner takes a tenth of a strike (IxleniaAttack.adjustDamage), less than his health gives back
		// while he stands (IxleniaControls.updateLife), but that is a tenth while he walks: he walks a tight ring (W and E)
		// where the opponent's strikes reach him.
		void Beaten()
		{
			var me = (IxleniaAttack)Player.GetComponent(typeof(IxleniaAttack));
			Do("hold W", "hold E");
			Assert.True(Until(() => me.IsDead(), 90));
			Do("release W", "release E");
		}

		[Fact]
		public void VersusFightsTheChosenOpponent()
		{
			PlayChoices();
			Do("click Versus Mode", "frames 2", "click 928 672", "frames 2");
			Assert.False(Drawn("vsImg"));	// no opponent chosen yet
			Do("click Imp_Archer", "frames 1");	// one of those on the screen
			Assert.True(Drawn("selected"));
			ToBattleZone();
			Assert.Equal("Imp_Archer", Ks.opponent[0].name);
			Assert.True(Drawn("Fight: 1 of 1 Round: 1 of 3"));
		}

		[Fact]
		public void TeamBringsTheChosenComradeIntoTheZone()
		{
			PlayChoices();
			Do("click Team Mode", "frames 2", "click Arcade Mode", "frames 2");
			Assert.True(Drawn("comrades"));
			Do("click Krei", "frames 1", "click 928 672", "frames 2");
			Assert.True(Drawn("opponents"));
			ToBattleZone();
			Assert.Equal("Krei(Clone)", Ks.getHenchman().name);
			Live(1);
			Assert.Equal(Player.transform.position.y, Ks.getHenchman().transform.position.y, 1);	// on the floor beside the player
		}
	}
}
