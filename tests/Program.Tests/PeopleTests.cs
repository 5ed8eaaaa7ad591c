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

		/// <summary>Story mode from the start, behind the key (GameTest.IntoStory); the first level's layout gets what the test adds.</summary>
		void InStory(System.Action addToLevel = null)
		{
			System.Action<string> load = EngineHost.SceneLoader;
			EngineHost.SceneLoader = level => { load(level); if (level == "adobe_inside" && addToLevel != null) addToLevel(); };
			IntoStory();
			Do("wait 1");
		}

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

		/// <summary>The child "talk" mark over a quest giver's head.</summary>
		static MeshRenderer Talk(GameObject npc)
		{
			var talk = new GameObject("talk");
			talk.transform.parent = npc.transform;
			talk.AddComponent(typeof(MeshFilter));
			var mr = (MeshRenderer)talk.AddComponent(typeof(MeshRenderer));
			mr.enabled = false;
			return mr;
		}

		static string Saved { get { return File.ReadAllText("ixlenias.kdf"); } }

		[Fact]
		public void AShopkeeperTakesThePlayerIntoTheShopAndTheShopsDoorBringsHimBack()
		{
			InStory();
			System.Action<string> load = EngineHost.SceneLoader;
			EngineHost.SceneLoader = level =>	// the shop's scene, loaded into the level: its root, spawn point and door
			{
				if (level != "potionShop") { load(level); return; }
				var root = new GameObject("_potionShop");
				var spawn = new GameObject("potionShop_spawnPoint");
				spawn.transform.position = new Vector3(500, 1, 500);
				spawn.transform.parent = root.transform;
				var door = new GameObject("shopDoor");
				door.transform.parent = root.transform;
				door.AddComponent(typeof(BoxCollider));
				door.AddComponent(typeof(shopTrig));
			};
			GameObject passer = Npc("passer", typeof(NPC));	// not a shopkeeper: talking does nothing
			Do("press Tab", "wait 1");
			Assert.Null(GameObject.Find("_potionShop"));
			Object.Destroy(passer);
			var keeper = (NPC)Npc("keeper", typeof(NPC)).GetComponent(typeof(NPC));
			keeper.isShopKeeper = true;
			keeper.shopLevelName = "potionShop";
			Vector3 outside = Player.transform.position;
			Do("press Tab", "wait 1");
			Assert.Equal("adobe_inside", Application.loadedLevelName);
			Assert.Equal(500, Player.transform.position.x);
			EngineHost.Send(GameObject.Find("shopDoor"), "OnTriggerEnter", Player.collider);
			Do("wait 0.5");
			Assert.Equal(outside, Player.transform.position);
		}

		[Fact]
		public void AHenchieForHireShowsHisPriceNoKeepsTheKrajulesAndYesHiresHimToFollow()
		{
			InStory();
			EngineHost.Layout(() => ((pickup)((GameObject)Object.Instantiate(Resources.Load("worldinventory/krajules", typeof(GameObject)), Player.transform.position + Player.transform.forward * 2, Quaternion.identity)).GetComponent(typeof(pickup))).qty = 250);
			Do("press Tab", "wait 0.5");	// krajules picked up
			Assert.Equal(250, Inv.getKrajules(0));
			GameObject ogre = Npc("Ogre", typeof(NPC_Henchie));
			new GameObject("henchieCam").AddComponent(typeof(Camera)).transform.parent = ogre.transform;
			((NPC_Henchie)ogre.GetComponent(typeof(NPC_Henchie))).hencie = (GameObject)Resources.Load("_henchies/Ogre", typeof(GameObject));
			Do("frames 1", "press Tab", "frames 2");
			Assert.True(Drawn("100x"));	// level 1: 100 krajules
			Do("click No", "frames 2");
			Assert.False(Drawn("100x"));
			Assert.Null(Ks.henchMan);
			Do("press Tab", "frames 2", "click Yes", "wait 1");
			Assert.Equal(150, Inv.getKrajules(0));
			GameObject hench = GameObject.FindGameObjectsWithTag("aiPlayer").Single();
			Assert.Equal("Ogre(Clone)", hench.name);
			Assert.True(Vector3.Distance(hench.transform.position, Player.transform.position) < 3);	// beside the player
		}

		[Fact]
		public void AQuestGiverMarksHisActsAndTalkingToHimMovesTheQuestOnOnce()
		{
			InStory();
			GameObject giver = Npc("Fivinus", typeof(NPC_Quest));
			MeshRenderer talk = Talk(giver);
			var q = (NPC_Quest)giver.GetComponent(typeof(NPC_Quest));
			q.scene = 0;
			q.acts = new[] { 0, 2 };	// a new game is at scene 0, act 0
			Do("wait 1.1");
			Assert.True(talk.enabled);
			Do("press Tab", "frames 2");
			Assert.False(talk.enabled);
			Assert.Equal(1, Ks.gameAct);
			Assert.Equal(2, Ks.getLevel(0));	// the act's XP: a level up
			Assert.Contains("game\t1\tadobe_inside", Saved);
			Do("wait 1.1", "press Tab", "frames 2");	// act 1 is none of his
			Assert.False(talk.enabled);
			Assert.Equal(1, Ks.gameAct);
			Ks.gameScene = 1;	// past his scene: he has no more to say
			Do("wait 1.1");
			Assert.True(q == null);
		}

		[Fact]
		public void TheSwitchNPCMakesTheTeellaKidTheCurrentCharacterAndLoadsHerLevel()
		{
			InStory();
			Npc("Teella", typeof(NPC_Switch));
			Do("frames 1", "press Tab", "wait 1.5");
			Assert.Equal("cathedral_past_teella", Application.loadedLevelName);
			Assert.Equal("TeellaKid", Player.name);
			Assert.Contains("cur\t2\n", Saved);
			Assert.Contains("ixlenia\t2\tTeellaKid", Saved);
			EngineHost.Send(Player, "loadMesh", null);
			Do("wait 1");
			Npc("Teella", typeof(NPC_Switch));
			Do("frames 1", "press Tab", "wait 1.5");	// she is there already: no second record
			Assert.Equal("cathedral_past_teella", Application.loadedLevelName);
			Assert.DoesNotContain("ixlenia\t3", Saved);
		}

		/// <summary>A tome on its pedestal ("tome_pageN" with its book), inactive until something shows it.</summary>
		static bookGUI Tome(int page, Vector3 at)
		{
			GameObject pedestal = Place("tome_page" + page, at, typeof(BoxCollider), typeof(bookGUIPedastal));
			pedestal.tag = "tome";
			var book = (bookGUI)new GameObject("book").AddComponent(typeof(bookGUI));
			book.transform.parent = pedestal.transform;
			pedestal.SetActive(false);
			return book;
		}

		[Fact]
		public void BlazieSendsThePlayerForTheTomesAndWhenAllAreReadHeBecomesAHenchie()
		{
			InStory();
			Transform p = Player.transform;
			bookGUI page1 = Tome(1, p.position + p.forward * 3), page2 = Tome(2, p.position + p.forward * 4 + p.right * 2);
			page1.nextTome = page2.transform.parent.gameObject;
			page2.deActivateObjs = new[] { page1.transform.parent.gameObject };	// the old tome is put away
			GameObject blazie = Npc("Blazie", typeof(blazieNPC));
			MeshRenderer talk = Talk(blazie);
			((blazieNPC)blazie.GetComponent(typeof(blazieNPC))).firstTome = page1.transform.parent.gameObject;
			GameObject henchie = new GameObject("BlazieHenchie"), store1 = new GameObject("storetome_page1"), store2 = new GameObject("storetome_page2");
			foreach (GameObject go in new[] { henchie, store1, store2 }) go.SetActive(false);
			var quest = (blazieQuest)Place("blazieQuest", Vector3.zero, typeof(blazieQuest)).GetComponent(typeof(blazieQuest));
			quest.blazieQuestie = blazie;
			quest.blazieHenchie = henchie;
			quest.Tomes = new[] { store1, store2 };
			Do("wait 0.5");
			Assert.True(talk.enabled);
			Do("press Tab", "frames 2");
			Assert.False(talk.enabled);
			Assert.True(Ks.tomeHasBeenRead(0, -1));
			Assert.True(Drawn("There are 6 Tomes scattered throughout Kindarel. Find and collect all 6"));	// his quest window
			Do("click Yes", "frames 2");
			Assert.False(Drawn("Yes"));
			Do("hold S", "wait 0.5", "release S");	// a step back from him
			Assert.True(page1.gameObject.activeInHierarchy);	// the first tome, behind him
			Assert.False(page2.gameObject.activeInHierarchy);
			Do("press Tab", "frames 2");
			Assert.True(Drawn("page"));
			Do("wait 0.5");
			Assert.True(store1.activeSelf && !store2.activeSelf);	// the read page is in Blazie's store
			Assert.True(page2.gameObject.activeInHierarchy);	// and the next tome is out
			Rect close = EngineHost.FindControl("page").Rect;
			Do("click " + (int)(close.xMax - 3) + " " + (int)(close.y + 4), "frames 1");
			Vector3 s = GameObject.Find("Player_Camera").camera.WorldToScreenPoint(page2.transform.parent.position);
			string at = (int)s.x + " " + (int)(UnityEngine.Screen.height - s.y);
			Do("move " + at, "wait 0.3", "click " + at, "wait 0.5");
			Assert.True(Ks.tomeHasBeenRead(0, 2));
			Assert.False(page1.transform.parent.gameObject.activeSelf);
			Assert.True(store2.activeSelf);
			Assert.False(blazie.activeSelf);	// all read: Blazie leaves the quest and is a henchie to hire
			Assert.True(henchie.activeSelf);
		}

		[Fact]
		public void EatingWakesTheLevelsQuestSceneWhoseActsMoveTheQuestOnAndTheNextLevelGivesTheScenesXP()
		{
			GameObject scene1 = null, scene2 = null, gem = null, sparkle = null;
			ActStatus act1 = null;
			InStory(() =>	// the level's quest scenes under "Quests", and a quest gem shown only in act 2
			{
				var quests = (QuestManager)GameObject.Find("Quests").GetComponent(typeof(QuestManager));
				Scenes.Art(quests.gameObject.AddComponent(typeof(AudioSource)));	// its chime
				scene1 = new GameObject("1");
				scene2 = new GameObject("2");
				scene1.transform.parent = scene2.transform.parent = quests.transform;
				quests.scenes = new[] { scene1, scene2 };
				act1 = (ActStatus)new GameObject("act1").AddComponent(typeof(ActStatus));
				act1.act = 1;
				act1.transform.parent = scene1.transform;
				var step = new GameObject("openTheQuestWindow");
				step.transform.parent = act1.transform;
				((act9)step.AddComponent(typeof(act9))).XP = 3;
				var act2 = (ActStatus)new GameObject("act2").AddComponent(typeof(ActStatus));
				act2.act = 2;
				act2.transform.parent = scene1.transform;
				gem = Scenes.Obj("gem", typeof(MeshFilter), typeof(MeshRenderer), typeof(QuestComplete));
				var qc = (QuestComplete)gem.GetComponent(typeof(QuestComplete));
				qc.scene = 1;
				qc.act = 2;
				qc.destroyIfNotEquals = true;
				qc.activateObjs = new[] { sparkle = new GameObject("sparkle") };
			});
			Ks.gameScene = 1;	// a continued game: scene 1, act 1
			Ks.gameAct = 1;
			Do("wait 1");
			Assert.False(scene1.activeSelf || scene2.activeSelf);	// asleep until the player eats
			Assert.False(gem.renderer.enabled || sparkle.activeSelf);
			Assert.True(((MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D))).isQuestWindowOpen());
			int level = Ks.getLevel(0);
			Ks.eat("AppleF");	// as the action bar's apple does
			Do("wait 1.5");
			Assert.True(scene1.activeSelf && !scene2.activeSelf);
			Assert.True(act1.complete);	// its step: the quest window is open
			Assert.Equal(level + 1, Ks.getLevel(0));
			for (int i = 0; i < 150 && Ks.gameAct == 1; i++) Do("frames 1");	// the manager looks once a second
			Assert.Equal(2, Ks.gameAct);
			Assert.True(GameObject.Find("Quests").audio.isPlaying);	// the chime
			Do("wait 1.5");
			Assert.True(gem.renderer.enabled && sparkle.activeSelf);
			Ks.gameAct = 3;
			Do("wait 1.5");
			Assert.True(gem == null);	// its act is past
			int xp = Ks.getCurrentXP(0);
			Ks.LoadLevel("forest", null);	// the scene's way out (a door, a trigger)
			Do("wait 1");
			Assert.Equal("forest", Application.loadedLevelName);
			Assert.Equal(2, Ks.gameScene);
			Assert.True(Ks.getCurrentXP(0) > xp || Ks.getLevel(0) > level + 1);	// the scene's 180 XP
		}

		[Fact]
		public void TheWorldMapGivesTheCurrentActsTitleAndTaskInThePlayersLanguage()
		{
			InStory(() =>
			{
				var log = (QuestLog)GameObject.Find("_QuestLog").GetComponent(typeof(QuestLog));
				log.questAreas = new[] { worldMapGUI.KE_AREA.ADOBE, worldMapGUI.KE_AREA.COVE };
				log.questTitles = new[] { "Home", "The cove" };
				log.questDetails = new[] { "Talk to Kara.", "Find the cove." };
				log.questTitles_french = new[] { "Maison", "La crique" };
				log.questDetails_french = new[] { "Parle a Kara.", "Trouve la crique." };
			});
			Ks.gameScene = 1;
			Ks.gameAct = 1;
			Do("wait 1.1", "press M", "frames 1");
			Assert.True(Drawn("Home") && Drawn("Talk to Kara."));
			Do("click close", "press Escape", "frames 1", "click option", "frames 1", "move language", "frames 1", "click language", "frames 2", "click Français", "frames 2");
			Ks.gameAct = 2;
			Do("wait 1.1", "press M", "frames 1");
			Assert.True(Drawn("La crique") && Drawn("Trouve la crique."));
			Do("press M");
			Ks.gameAct = 3;	// no entry for act 3: no title
			Do("wait 1.1", "press M", "frames 1");
			Assert.False(Drawn("La crique"));
			Assert.True(Drawn("mapImage"));
		}

		[Fact]
		public void AnActsVideoWaitsForItsActAndAPastActsObjectsAreOutFromTheStart()
		{
			GameObject next = null, bridge = null, ladder = null;
			var movie = new MovieTexture();
			InStory(() =>
			{
				Ks.gameAct = 2;	// a continued game at act 2
				foreach (int act in new[] { 1, 3 })
				{
					GameObject t = Scenes.Obj("videoAct" + act, typeof(BoxCollider), typeof(ActStatus), typeof(videoTrigger));
					((ActStatus)t.GetComponent(typeof(ActStatus))).act = act;
					var vt = (videoTrigger)t.GetComponent(typeof(videoTrigger));
					vt.actNum = act;
					GameObject screen = Scenes.Obj("mural" + act, typeof(playVideoTexture));
					((playVideoTexture)screen.GetComponent(typeof(playVideoTexture))).movTex = act == 3 ? movie : new MovieTexture();
					vt.videoGUITextureObjects = new[] { screen };
					vt.activateObjects = new[] { act == 1 ? (ladder = new GameObject("ladder")) : (bridge = new GameObject("bridge")) };
					if (act == 3) next = t;
				}
			});
			Assert.True(ladder.activeSelf);	// act 1 is past: its objects are out at once
			Assert.False(bridge.activeSelf);	// act 3's wait for its video
			EngineHost.Send(next, "OnTriggerEnter", Player.collider);
			Do("frames 2");
			Assert.False(movie.isPlaying || bridge.activeSelf);	// not yet its act
			Ks.gameAct = 3;
			EngineHost.Send(next, "OnTriggerEnter", Player.collider);
			Do("frames 2");
			Assert.True(movie.isPlaying && Drawn("movTexGfx"));
			Assert.True(bridge.activeSelf);
			Vector3 at = Player.transform.position;
			Do("hold W", "wait 0.5", "release W");
			Assert.True(Player.transform.position.z > at.z + 0.3f);	// this one does not hold the player
		}

		[Fact]
		public void WithTheQuestServerOfflineTheQuestWindowAndTheQuestLogOpenWithoutTalk()
		{
			InStory();
			Ks.gameScene = 1;	// scene 1, act 1 in the first level: the quest window opens by itself
			Ks.gameAct = 1;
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
			InStory();
			Place("FPS", Vector3.zero, typeof(FPSCounter));
			Place("tools", Vector3.zero, typeof(TakeScreenshot), typeof(DetectLeaks));
			File.WriteAllText("screenshot1.png", "");	// taken before: the next free number is used
			Do("wait 2.1");
			Assert.True(Drawn(" FPS"));
			Assert.True(Drawn("GameObjects " + Object.FindObjectsOfType(typeof(GameObject)).Length));
			Do("press F8");
			Assert.True(File.Exists("screenshot2.png"));
			Assert.False(Drawn(" FPS"));
			Do("wait 0.6");
			Assert.True(Drawn(" FPS"));
			Do("press F8");
			Assert.True(new FileInfo("screenshot3.png").Length > 0);
			Ks.LoadLevel("forest", null);
			Do("wait 3");
			Assert.True(Drawn("Components "));	// the overlay stays from level to level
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
