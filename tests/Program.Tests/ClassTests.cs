// The jobs of the classes that were missing: spells and ranged attacks that fly, an act's quest step, the world map,
// the graphics options, videos on NPCs and triggers, and the water effects while diving.
using Example;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public class ClassTests : GameTest
	{
		static Component Cam(System.Type t) { return GameObject.Find("Player_Camera").GetComponent(t); }

		[Fact]
		public void MOpensTheWorldMapWhereAnAreaBeenInTravelsToItsSpawnPoint()
		{
			IntoStory();
			Do("press M");
			Assert.True(Drawn("mapImage") && Drawn("seg_ADOBE"));
			Assert.False(Drawn("seg_FOREST"));	// not been there yet
			Do("click seg_ADOBE", "click travel", "frames 1");
			Assert.True(Drawn("load_ADOBE"));	// the area's loading screen
			Do("wait 1");
			Assert.Equal("adobe_inside", Application.loadedLevelName);
			Assert.Equal(GameObject.Find("adobeSpawn").transform.position.z, Player.transform.position.z);
		}

		[Fact]
		public void TheOptionsWindowsGraphicsPageSetsTheShaders()
		{
			IntoStory();
			Do("press Escape", "frames 1", "click option", "frames 1", "click graphics", "frames 1", "click low", "frames 1");
			Assert.True(Drawn("[low]"));
			Assert.Equal(PerformanceTweak.ShaderSettings.LOW, ((TextureTracker)Ks.GetComponent(typeof(TextureTracker))).getPrefs().othershaders);	// the last row: everything else
			Assert.True(PlayerPrefs.HasKey("othershaders") && PlayerPrefs.GetInt("othershaders") == 0);	// kept for the next start
		}

		[Fact]
		public void TalkingToAVideoNPCPlaysItsVideoInTheMovieWindow()
		{
			IntoStory();
			GameObject npc = GameObject.Find("videoNPC");
			WalkTo(npc.transform.position, 1.2f);
			Do("press Tab", "frames 1");
			Assert.True(((NPC_PlayVideo)npc.GetComponent(typeof(NPC_PlayVideo))).theVideo.isPlaying);
			Assert.True(Drawn("movTexGfx"));	// the movie window
		}

		[Fact]
		public void AnActsTriggerHoldsThePlayerUntilItsStepIsDoneThenGivesTheXPAndTheQuestGoesOn()
		{
			IntoStory();
			WalkTo(GameObject.Find("Fivinus").transform.position, 1.2f);	// scene 1: his act
			Do("wait 1.1", "press Tab", "frames 2");
			Assert.Equal(2, Ks.gameAct);
			Pile();
			Eat();	// the quest manager wakes the scene's acts
			Do("wait 1.5");
			GameObject act = GameObject.Find("act2");
			var movie = ((playVideoTexture)GameObject.Find("mural").GetComponent(typeof(playVideoTexture))).movTex;
			int xp = Ks.getCurrentXP(0), level = Ks.getLevel(0);
			WalkTo(act.transform.position, 0.5f);	// into its trigger: held there
			Assert.True(movie.isPlaying && Drawn("movTexGfx"));	// the act's video
			Vector3 at = Player.transform.position;
			Do("hold W", "wait 0.5", "release W");
			Assert.Equal(at, Player.transform.position);	// held
			Do("press C", "frames 1");
			Assert.Equal(4, xp);
			Assert.Equal(level + 1, Ks.getLevel(0));	// its 2 XP: 6 of 6, a level up
			Assert.False(movie.isPlaying);
			Do("hold W", "wait 0.5", "release W");
			Assert.True(Vector3.Distance(at, Player.transform.position) > 0.3f);	// free again
			Assert.True(Until(() => Ks.gameAct == 3, 3));	// the quest manager moves on
			Assert.True(GameObject.Find("Quests").audio.isPlaying);
		}

		[Fact]
		public void AnArrowFliesToTheFoeAheadAndHurtsIt()
		{
			IntoStory("fightSpawn");
			WalkTo(Example.Scenes.FightsAt.x, -6);	// back from the level's hive, still facing it
			var hive = (AISpawner)GameObject.Find("hive").GetComponent(typeof(AISpawner));
			ToBar(spells.KE_SPELLS.ARROW);
			Do("wait 1");
			int health = hive.healthPoints;
			Do("press F1");	// shot at the firing animation's trigger frame
			GameObject arrow = null;
			Assert.True(Until(() => arrow = GameObject.Find("arrow(Clone)"), 3));
			float z = arrow.transform.position.z;
			Do("frames 5");
			Assert.True(arrow.transform.position.z > z);	// it flies
			Do("wait 1");
			Assert.True(arrow == null);
			Assert.True(hive.healthPoints < health);
		}

		[Fact]
		public void ShotsThatFindNoFoeAreGoneAfterTheirTime()
		{
			IntoStory();
			ToBar(spells.KE_SPELLS.ARROW, spells.KE_SPELLS.LIGHTNING);
			string[] shots = { "arrow", "lightning" };	// into the empty room; the lightning strikes only a target: not fired
			for (int i = 0; i < shots.Length; i++)
			{
				Do("press F" + (i + 1));
				GameObject shot = null;
				Assert.True(Until(() => shot = GameObject.Find(shots[i] + "(Clone)"), 3), shots[i]);
				Do("wait 4.5");
				Assert.True(shot, shots[i]);
				Do("wait 1");
				Assert.True(shot == null, shots[i]);
			}
		}

		[Fact]
		public void WalkingOffTheCovesDockAndDivingSwitchesTheWaterEffects()
		{
			IntoStory();
			WalkTo(8, 1);
			Do("press Tab", "wait 1.5");	// the port key: to the cove, onto its dock
			Arrive();
			var ue = (UnderwaterEffects)Cam(typeof(UnderwaterEffects));
			Do("wait 0.5");
			Assert.True(ue.complexWater.activeSelf && !ue.simpleWater.activeSelf);
			Assert.NotEqual(ue.underWaterFog, RenderSettings.fogColor);
			Do("hold W", "wait 1.5", "release W", "hold V", "wait 1", "release V");	// off the dock, and dive
			Assert.True(ue.simpleWater.activeSelf && !ue.complexWater.activeSelf);
			Assert.Equal(ue.underWaterFog, RenderSettings.fogColor);	// the look under water
		}
	}
}
