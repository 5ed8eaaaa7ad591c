// The people and quests of the levels (shopkeeper, henchie for hire, quest givers, the character switch, Blazie and
// his tomes, the quest manager, quest log and quest gates, video triggers, the quest window with the quest server
// offline), the online parts that end in their offline answers, and the tools (screenshots, the leak overlay, the
// camera intro). Each begins in the first level behind the key, as story mode brings a player there.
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

		/// <summary>Lays out an object with components (art filled in) at a place.</summary>
		static GameObject Place(string name, Vector3 at, params System.Type[] components)
		{
			GameObject go = null;
			EngineHost.Layout(() => { go = Scenes.Obj(name, components); go.transform.position = at; });
			return go;
		}

		/// <summary>An NPC one metre in front of the player, within reach of the action key (Tab).</summary>
		static GameObject Npc(string name, params System.Type[] components)
		{
			GameObject go = Place(name, Player.transform.position + Player.transform.forward, new[] { typeof(BoxCollider) }.Concat(components).ToArray());
			go.tag = "NPC";
			return go;
		}

		static string Saved { get { return File.ReadAllText("ixlenias.kdf"); } }

		[Fact]
		public void AShopkeeperTakesThePlayerIntoTheShopAndTheShopsDoorBringsHimBack()
		{
			InStory();
			Vector3 keeper = GameObject.Find("shopkeeper").transform.position;	// behind the spawn, in his lane (example/Shops.cs)
			WalkTo(new Vector3(keeper.x, 0, -4), 0.3f);
			WalkTo(keeper, 1f);	// within his reach
			Vector3 outside = Player.transform.position;
			Do("press Tab", "wait 1");
			Assert.Equal("adobe_inside", Application.loadedLevelName);
			Assert.Equal(500, Player.transform.position.x);	// in the shop's scene, loaded into the level
			Assert.NotNull(GameObject.Find("_" + Scenes.ShopLevel));
			WalkTo(GameObject.Find("shopDoor").transform.position, 3f);	// out through its door
			Do("hold W");
			Assert.True(Until(() => Player.transform.position.x < 400, 3));
			Do("release W");
			Assert.True(Vector3.Distance(outside, Player.transform.position) < 1);
		}

		[Fact]
		public void AHenchieForHireShowsHisPriceNoKeepsTheKrajulesAndYesHiresHimToFollow()
		{
			InStory();
			Visit("krajules(Clone)");	// the level's gold
			Do("press Tab", "wait 0.5");
			Assert.Equal(150, Inv.getKrajules(0));
			WalkTo(GameObject.Find("Ogre").transform.position, 1f);	// the level's henchie for hire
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
			Ks.eat("AppleF");	// as the action bar's apple does (the bar takes no "apple": slots.cs ~509-514 looks for "appleF" among "AppleF" …)
			Do("wait 1.5");
			Assert.True(scene1.activeSelf && !scene2.activeSelf);
			Assert.True(((ActStatus)scene1.transform.Find("act1").GetComponent(typeof(ActStatus))).complete);	// its step: the quest window is open
			Assert.Equal(level + 1, Ks.getLevel(0));
			Assert.True(Until(() => Ks.gameAct == 2, 3));	// the manager looks once a second
			Assert.True(quests.audio.isPlaying);	// the chime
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
		public void ACameraIntroRollsAfterItsDelayAndTheActorsWalkToTheirMark()
		{
			InStory();
			GameObject actor = null;
			FollowSpline path = null;
			MotionBlur blur = null;
			EngineHost.Layout(() =>
			{
				actor = (GameObject)Object.Instantiate(Resources.Load("_netplayers/Teella", typeof(GameObject)), new Vector3(5, 1, 5), Quaternion.identity);
				GameObject cam = Scenes.Obj("introCam", typeof(Camera), typeof(AudioSource), typeof(MotionBlur), typeof(FollowSpline), typeof(CameraActorControl));
				path = (FollowSpline)cam.GetComponent(typeof(FollowSpline));
				path.Points = new[] { new Vector3(0, 5, 0), new Vector3(0, 5, 10), new Vector3(10, 5, 10), new Vector3(10, 5, 0) };
				path.Rotations = new[] { Quaternion.identity, Quaternion.identity, Quaternion.identity, Quaternion.identity };
				blur = (MotionBlur)cam.GetComponent(typeof(MotionBlur));
				blur.enabled = false;
				var intro = (CameraActorControl)cam.GetComponent(typeof(CameraActorControl));
				intro.actors = new[] { actor };
				intro.moveToIDX = new[] { 2 };	// at the third point the actors walk to the well
				intro.moveToTargets = new[] { new GameObject("well").transform };
				intro.moveToTargets[0].position = new Vector3(5, 1, 15);
				intro.cameraFXIDX = new[] { 1 };	// at the second the blur comes on
				intro.cameraFXIDXType = new Component[] { blur };
				intro.cameraFXEnabled = new[] { true };
				intro.delayTime = 1;
			});
			Do("frames 1");
			EngineHost.Send(actor, "loadMesh", null);
			Do("wait 0.5");
			Assert.False(path.enabled || path.audio.isPlaying);
			Do("wait 0.7");
			Assert.True(path.enabled && path.audio.isPlaying);
			for (int i = 0; i < 200 && path.getCurrentIDX() < 1; i++) Do("frames 1");
			Do("frames 1");
			Assert.True(blur.enabled);
			Assert.Equal(5f, actor.transform.position.z);
			for (int i = 0; i < 200 && path.getCurrentIDX() < 3; i++) Do("frames 1");
			Assert.True(actor.transform.position.z > 6);
		}

		[Fact]
		public void F8WritesNumberedScreenshotsAndTheFPSCounterHidesMeanwhileAndTheLeakOverlayCounts()
		{
			Application.LoadLevel("StartScreen_demo");	// the demo's start, with its leak overlay
			EngineHost.Frame();
			Do("frames 2", "click English", "wait 2.1");
			Assert.True(Drawn("Mem ") && Drawn("GameObjects "));
			Do("move 150 590", "click 150 590", "frames 2");	// Play: the demo's level
			Assert.Equal("kreation", Application.loadedLevelName);
			File.WriteAllText("screenshot1.png", "");	// taken before: the next free number is used
			Do("wait 2.1");
			Assert.True(Drawn(" FPS"));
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
		public void TheUnityLobbyHostsAGameButFindsNoOtherAndThePresenceServiceIsUnavailable()
		{
			InStory();
			Assert.Null(Player.GetComponent(typeof(NetworkView)));	// the story's player is made local: its network parts are off
			Assert.Null(Player.GetComponent(typeof(NetworkSyncStates)));
			var lobby = (ConnectMasterServer)Place("MultiPlayObj", Vector3.zero, typeof(ConnectMasterServer)).GetComponent(typeof(ConnectMasterServer));
			lobby.masterServerIP = "127.0.0.1";	// the setting, as a layout points it at this machine
			lobby.playerPrefab = new[] { ((GameObject)Resources.Load("_netplayers/Teella", typeof(GameObject))).transform, ((GameObject)Resources.Load("_netplayers/Krei", typeof(GameObject))).transform };
			Do("frames 2");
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
			Assert.True(Drawn("Disconnect"));
			if (!GameObject.Find("spawnPoint")) Place("spawnPoint", new Vector3(3, 1, 0));
			EngineHost.Layout(() => lobby.playerPrefab[1].gameObject.AddComponent(typeof(PlayerNetworkInit)));
			lobby.OnNetworkLoadedLevel();	// as a level loaded over the network would (its sender, the "LoadLevel" RPC, is missing)
			Do("frames 2");
			GameObject mine = GameObject.Find("Krei");	// spawned on this machine: the local player
			Assert.Equal("Player", mine.tag);
			Assert.False(((Behaviour)mine.GetComponent(typeof(NetworkInterpolatedTransform))).enabled);
			Assert.False(((Behaviour)GameObject.Find("Player_Camera").GetComponent(typeof(AudioListener))).enabled);
			Do("click Disconnect", "frames 2");
			Assert.True(Drawn("Start Server"));
		}
	}
}
