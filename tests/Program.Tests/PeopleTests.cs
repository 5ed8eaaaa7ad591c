// The people and quests of the levels (shopkeeper, henchie for hire, quest givers, the character switch, Blazie and
// his tomes, the quest manager, quest log and quest gates, video triggers, the quest window with the quest server
// offline), the online parts that end in their offline answers, and the tools (screenshots, the leak overlay, the
// forest's camera intro). Each begins behind the key: in the first level as story mode brings a player there, or at the title.
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public class PeopleTests : GameTest
	{
		static Inventory Inv { get { return (Inventory)GameObject.Find("InventoryCam").GetComponent(typeof(Inventory)); } }

		/// <summary>Story mode from the start, behind the key (GameTest.IntoStory), in the first level.</summary>
		void InStory() { IntoStory(); Do("wait 1"); }

		[Fact]
		public void AShopkeeperTakesThePlayerIntoTheShopWhoseStandsSellWhatHisGoldPaysForAndTheShopsDoorBringsHimBack()
		{
			InStory();
			Visit("krajules(Clone)");	// the level's gold
			Do("press Tab", "wait 0.5");
			Vector3 keeper = GameObject.Find("shopkeeper").transform.position;	// behind the spawn, in his lane (example/Shops.cs)
			WalkTo(new Vector3(keeper.x, 0, -4), 0.3f);
			WalkTo(keeper, 1f);	// within his reach
			Vector3 outside = Player.transform.position;
			Do("press Tab", "wait 1");
			Assert.Equal("adobe_inside", Application.loadedLevelName);
			Assert.Equal(500, Player.transform.position.x);	// in the shop's scene, loaded into the level
			Assert.NotNull(GameObject.Find("_" + Scenes.ShopLevel));
			WalkTo(GameObject.Find("fizzStand").transform.position, 1.5f);	// a stand's ware, dearer than his 150 krajules
			Do("press Tab", "frames 2");
			Assert.True(Drawn("200"));
			Do("click Yes", "frames 2");
			Assert.True(Inv.getKrajules(0) == 150 && Inv.getSlotQty(0, "Ixlenia_Fizz", true) == 0);	// refused
			WalkTo(GameObject.Find("carrotStand").transform.position, 1.5f);	// the other stand's
			Do("press Tab", "frames 2", "click Yes", "frames 2");
			Assert.True(Inv.getKrajules(0) == 130 && Inv.getSlotQty(0, "Carrot", true) == 3);	// bought: 2 a level and one
			WalkTo(GameObject.Find("shopDoor").transform.position, 3f);	// out through its door
			Do("hold W");
			Assert.True(Until(() => Player.transform.position.x < 400, 3));
			Do("release W");
			Assert.True(Vector3.Distance(outside, Player.transform.position) < 1);
		}

		[Fact]
		public void AHenchieForHireIsNotHiredWithoutHisPriceNoKeepsTheKrajulesAndYesHiresHimToFollow()
		{
			InStory();
			Vector3 ogre = GameObject.Find("Ogre").transform.position;	// the level's henchie for hire
			WalkTo(ogre, 1f);
			Do("press Tab", "frames 2", "click Yes", "frames 2");
			Assert.True(Ks.henchMan == null && Inv.getKrajules(0) == 0);	// no krajules: not hired
			Do("click No", "frames 2");
			Visit("krajules(Clone)");	// the level's gold
			Do("press Tab", "wait 0.5");
			Assert.Equal(150, Inv.getKrajules(0));
			WalkTo(ogre, 1f);
			Do("press Tab", "frames 2");
			Assert.True(Drawn("100x"));	// level 1: 100 krajules
			Do("click No", "frames 2");
			Assert.False(Drawn("100x"));
			Assert.Null(Ks.henchMan);
			Do("press Tab", "frames 2", "click Yes", "wait 1");
			Assert.Equal(50, Inv.getKrajules(0));
			GameObject hench = GameObject.FindGameObjectsWithTag("aiPlayer").Single();
			Assert.Equal("Ogre(Clone)", hench.name);
			Assert.True(Vector3.Distance(hench.transform.position, Player.transform.position) < 3);	// beside the player
		}

		[Fact]
		public void AQuestGiverMarksHisActsAndTalkingToHimMovesTheQuestOnOnceAndHeIsThereAfterAContinue()
		{
			IntoStory();
			GameObject giver = GameObject.Find("Fivinus");
			Renderer talk = giver.transform.Find("talk").renderer;
			Do("wait 1.1");
			Assert.False(talk.enabled);	// a new game is at scene 0: not his yet
			WalkTo(giver.transform.position, 1.2f);	// on the way the act trigger starts scene 1
			Assert.Equal(1, Ks.gameScene);
			Assert.Equal(1, Ks.gameAct);
			Do("wait 1.1");
			Assert.True(talk.enabled);
			Do("press Tab", "frames 2");
			Assert.False(talk.enabled);
			Assert.Equal(2, Ks.gameAct);
			Assert.Equal(2, Ks.getLevel(0));	// the act's XP: a level up
			Do("wait 1.1", "press Tab", "frames 2");	// act 2 is none of his: refused
			Assert.False(talk.enabled);
			Assert.Equal(2, Ks.gameAct);
			Assert.Equal(2, Ks.getLevel(0));
			RunAgain();
			IntoStory();	// a continue: scene 1, act 2, and he is still there
			Do("wait 1.1");
			Assert.Equal(2, Ks.gameAct);
			Assert.NotNull(GameObject.Find("Fivinus").GetComponent(typeof(NPC_Quest)));
		}

		[Fact]
		public void TheSwitchNPCMakesTheTeellaKidTheCurrentCharacterAndLoadsHerLevel()
		{
			InStory();
			WalkTo(GameObject.Find("Teella").transform.position, 1.2f);
			Do("press Tab", "wait 1.5");
			Assert.Equal("cathedral_past_teella", Application.loadedLevelName);
			Assert.Equal("TeellaKid", Player.name);
			Assert.Contains("cur\t2\n", Saved);
			Assert.Contains("ixlenia\t2\tTeellaKid", Saved);
		}

		[Fact]
		public void BlazieSendsThePlayerForTheTomesAndWhenAllAreReadHeBecomesAHenchie()
		{
			InStory();
			var quest = (blazieQuest)GameObject.Find("blazieQuest").GetComponent(typeof(blazieQuest));
			GameObject blazie = quest.blazieQuestie, page1 = GameObject.Find("tome_page1"), page2 = ((bookGUI)page1.GetComponentInChildren(typeof(bookGUI))).nextTome;
			Renderer talk = blazie.transform.Find("talk").renderer;
			Assert.True(talk.enabled);
			Assert.False(page2.activeSelf);
			WalkTo(blazie.transform.position, 1.2f);
			Do("press Tab", "frames 2");
			Assert.False(talk.enabled);
			Assert.True(Ks.tomeHasBeenRead(0, -1));
			Assert.True(Drawn("There are 6 Tomes scattered throughout Kindarel. Find and collect all 6"));	// his quest window
			Do("click Yes", "frames 2");
			Assert.False(Drawn("Yes"));
			WalkTo(page1.transform.position, 3);	// the first tome
			Do("press Tab", "frames 2");
			Assert.True(Drawn("page"));
			Do("wait 0.5");
			Assert.True(quest.Tomes[0].activeSelf && !quest.Tomes[1].activeSelf);	// the read page is in Blazie's store
			Assert.True(page2.activeSelf);	// and the next tome is out
			Rect close = EngineHost.FindControl("page").Rect;
			Do("click " + (int)(close.xMax - 3) + " " + (int)(close.y + 4), "frames 1");
			WalkTo(page2.transform.position, 3);
			Do("press Tab", "wait 0.5");
			Assert.True(Ks.tomeHasBeenRead(0, 2));
			Assert.False(page1.activeSelf);	// put away
			Assert.True(quest.Tomes[1].activeSelf);
			Assert.False(blazie.activeSelf);	// all read: Blazie leaves the quest and is a henchie to hire
			Assert.True(quest.blazieHenchie.activeSelf);
		}

		/// <summary>Into the act trigger beside the spawn point: scene 1, act 1, Fivinus's.</summary>
		void ToSceneOne() { WalkTo(GameObject.Find("sceneAct1").transform.position, 0.3f); }

		[Fact]
		public void EatingWakesTheLevelsQuestSceneWhoseActsMoveTheQuestOnAndTheNextLevelGivesTheScenesXP()
		{
			IntoStory();
			Transform quests = GameObject.Find("Quests").transform;
			GameObject scene1 = quests.Find("1").gameObject, scene2 = quests.Find("2").gameObject;
			ToSceneOne();
			Do("wait 1");
			Assert.False(scene1.activeSelf || scene2.activeSelf);	// asleep until the player eats
			int level = Ks.getLevel(0);
			Pile();
			Eat();
			Do("wait 1.5");
			Assert.True(scene1.activeSelf && !scene2.activeSelf);
			Assert.True(((ActStatus)scene1.transform.Find("act1").GetComponent(typeof(ActStatus))).complete);	// its step: the quest window is open
			Assert.Equal(level + 1, Ks.getLevel(0));
			Assert.True(Until(() => Ks.gameAct == 2, 3));	// the manager looks once a second
			Assert.True(quests.audio.isPlaying);	// the chime
			WalkTo(GameObject.Find("act2").transform.position, 0.5f);	// into act 2's trigger, its step woken as its act came: held
			Vector3 at = Player.transform.position;
			Do("hold W", "wait 0.5", "release W");
			Assert.Equal(at, Player.transform.position);
			Do("press C", "frames 1", "hold W", "wait 0.5", "release W");	// his stats: free again
			Assert.True(Vector3.Distance(at, Player.transform.position) > 0.3f);
			int xp = Ks.getCurrentXP(0);
			Visit(GameObject.Find("door").transform.position);	// the scene's way out
			Do("press Tab", "wait 1.5");
			Assert.Equal("forest", Application.loadedLevelName);
			Assert.Equal(2, Ks.gameScene);
			Assert.True(Ks.getCurrentXP(0) > xp || Ks.getLevel(0) > level + 1);	// the scene's 180 XP
		}

		[Fact]
		public void TheWorldMapGivesTheCurrentActsTitleAndTaskInThePlayersLanguage()
		{
			IntoStory();
			ToSceneOne();
			Do("wait 1.1", "press M", "frames 1");
			Assert.True(Drawn("Fivinus") && Drawn("Talk to Fivinus."));
			Do("click close", "press Escape", "frames 1", "click option", "frames 1", "move language", "frames 1", "click language", "frames 2", "click Français", "frames 2");
			WalkTo(GameObject.Find("Fivinus").transform.position, 1.2f);
			Do("wait 1.1", "press Tab", "wait 1.1", "press M", "frames 1");	// his act done: act 2
			Assert.True(Drawn("La fresque") && Drawn("Regarde la fresque, puis ouvre tes stats."));
		}

		[Fact]
		public void WithTheQuestServerOfflineTheQuestWindowAndTheQuestLogOpenWithoutTalk()
		{
			IntoStory();
			ToSceneOne();	// scene 1, act 1 in the first level: the quest window opens by itself
			Do("wait 1");
			var mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
			Assert.True(mo.isQuestWindowOpen());
			Do("press J", "frames 2");	// the quest log
			Assert.True(Drawn("QuestBg"));
			Assert.DoesNotContain(EngineHost.GUIRecord, e => e.Kind == "Label" && e.Rect.x > 352 && e.Rect.x < 672 && e.Rect.y > 160 && e.Rect.y < 608);
			Do("move 583 195", "frames 1");	// its buttons: current, previous, next, close
			Assert.True(Drawn("Close"));
			Do("click 583 195", "frames 2");
			Assert.False(Drawn("QuestBg"));
		}

		[Fact]
		public void TheForestsCameraIntroRollsAfterItsDelayAndItsActorWalksToTheWell()
		{
			InStory();
			Visit(GameObject.Find("door").transform.position);
			Do("press Tab", "wait 1.5");	// the house's door: the forest
			Arrive();
			var intro = (CameraActorControl)GameObject.Find("introCam").GetComponent(typeof(CameraActorControl));
			GameObject actor = intro.actors[0];
			EngineHost.Send(actor, "loadMesh", null);	// its model, as the key would load it
			var path = (FollowSpline)intro.GetComponent(typeof(FollowSpline));
			var blur = (MotionBlur)intro.GetComponent(typeof(MotionBlur));
			Assert.False(path.enabled || path.audio.isPlaying);
			Assert.True(Until(() => path.enabled, 4));
			Assert.True(path.audio.isPlaying);
			Assert.True(Until(() => blur.enabled, 10));	// the second point
			Assert.Equal(5f, actor.transform.position.z);
			Assert.True(Until(() => actor.transform.position.z > 6, 10));	// from the third on to the well
		}

		[Fact]
		public void F8WritesNumberedScreenshotsAndTheFPSCounterShowsTheRealRateAndHidesMeanwhileAndTheLeakOverlayCounts()
		{
			ToDemoMenu();
			Do("move 150 590", "click 150 590", "wait 1", "press F8");	// a screenshot taken in an earlier run: the next one takes the next free number
			RunAgain();
			ToDemoMenu();	// the demo build, whose menu has the leak overlay
			Do("wait 1.1");
			Assert.True(Drawn("Mem ") && Drawn("GameObjects "));
			Do("move 150 590", "click 150 590", "frames 2");	// Play: the demo's level
			Assert.Equal("kreation", Application.loadedLevelName);
			Do("wait 2.1");
			Assert.True(Drawn(" FPS"));
			for (var real = System.Diagnostics.Stopwatch.StartNew(); real.ElapsedMilliseconds < 1500; System.Threading.Thread.Sleep(50)) Do("frames 1");	// frames 50 ms apart, as on a slow machine
			Assert.InRange(float.Parse(EngineHost.FindControl(" FPS").Text.Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture), 1, 20.5f);	// the real rate, not the game's 50 a second
			Assert.True(Drawn("Components "));	// the overlay stays from scene to scene
			Do("press F8");
			Assert.True(File.Exists("screenshot2.png"));
			Assert.False(Drawn(" FPS"));
			Do("wait 0.6");
			Assert.True(Drawn(" FPS"));
			Do("press F8");
			Assert.True(new FileInfo("screenshot3.png").Length > 0);
		}

		[Fact]
		public void TheTitlesUnityLobbyFindsNoOtherGameAndHostsALevelWhereItsCharacterSpawnsAndWalksAndThePresenceServiceIsUnavailable()
		{
			ToTitle(true);
			Do("click Unity MultiPlayer", "frames 2");	// its lobby
			Assert.Equal("127.0.0.1", MasterServer.ipAddress);
			Assert.Equal("127.0.0.1", Network.natFacilitatorIP);
			Assert.Contains("Error: GSI Back End Unavailable", EngineHost.LogLines(0));
			Do("press N", "frames 2");
			Assert.True(Drawn("Problem determining NAT capabilities"));	// Unity's connection tester is not reached
			Do("click Krei", "frames 2");
			Assert.True(Drawn("Selected: Krei"));
			Do("click Refresh available Servers", "frames 2");
			Assert.DoesNotContain(EngineHost.GUIRecord, e => e.Text == "Connect");	// the master server lists no game
			Do("click Start Server", "frames 2");
			Assert.True(Network.isServer);
			int seen = EngineHost.LogCount;
			Do("click adobe_inside", "wait 3");	// the title's level, loaded on the network
			Assert.Equal("adobe_inside", Application.loadedLevelName);
			GameObject krei = GameObject.Find("Krei");
			Assert.True(krei && krei.tag == "Player");	// the lobby's character, spawned as this machine's player
			Vector3 d = krei.transform.position - GameObject.Find("spawnPoint").transform.position;
			Assert.True(d.x == 0 && d.z == 0);	// at the level's spawn point
			Assert.False(Drawn("loadingPleaseWait") || Drawn("Current"));	// the title's loading screen and character select are gone
			foreach (GameObject p in GameObject.FindGameObjectsWithTag("Player")) EngineHost.Send(p, "loadMesh", null);	// its model and the selected one's loaded (behind the key)
			Do("click Yes", "frames 2", "hold W", "wait 1", "release W");	// the selected one's name answered; then ahead
			Assert.True((krei.transform.position - GameObject.Find("spawnPoint").transform.position).z > 1);	// it walks
			Assert.DoesNotContain(EngineHost.LogLines(seen), l => l.StartsWith("Exception"));
			Do("click Disconnect", "frames 2");
			Assert.True(Drawn("Start Server"));
		}
	}
}
