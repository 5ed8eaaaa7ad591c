// The menus and screens around the game: the title screen's Play and Tutorial, the tutorial, the demo's menu and end
// screen, the intro cut-scenes, the dialog window and the online account screens.
// Outside demo mode the models wait for the KMF key (never granted): tests of what lies behind it begin behind it.
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public class MenuTests : GameTest
	{

		/// <summary>From the patcher to the title screen, English chosen.</summary>

		[Fact]
		public void PlayOffersTheGameTypesAndCancelClosesThem()
		{
			ToTitle();
			Do("move 666 210", "click play_over", "frames 1");
			foreach (string mode in new[] { "Story Mode", "Arcade Mode", "Versus Mode", "Team Mode", "Survival Mode" }) Assert.True(Drawn(mode), mode);
			Do("click Cancel", "frames 2");
			Assert.False(Drawn("Story Mode"));
		}

		[Fact]
		public void TheDemoMenuShowsItsOptions()
		{
			ToDemoMenu();
			Assert.False(Drawn("Easy monsters"));
			int seen = EngineHost.LogCount;
			Do("move 850 590", "click 850 590", "frames 5");	// options: the window at its graphics page
			Assert.True(Drawn("option_tooltip0") && Drawn("Your character") && Drawn("Easy monsters"));
			Assert.DoesNotContain(EngineHost.LogLines(seen), l => l.StartsWith("Exception"));
		}

		/// <summary>The quest's window, as webQuest sizes it (its page comes from the quest server, offline: it is empty).</summary>
		static bool QuestWindow() { return System.Linq.Enumerable.Any(EngineHost.GUIRecord, e => e.Kind == "Box" && e.Rect.width == 420); }

		/// <summary>Closes the quest's pages until none opens; takes a bracket (the action key) and reads on; strikes (the first
		/// strike) until done, at a foe walked up to from the riders' side (+z) or at what is ahead.</summary>
		void Read() { for (int i = 0; i < 8 && Until(QuestWindow, 1); i++) Do("click close", "wait 0.5"); }
		void Take() { WalkTo(GameObject.Find("bracket(Clone)").transform.position, 1.2f); Do("press Tab", "wait 0.5"); Read(); }
		void Strike(GameObject foe, System.Func<bool> done)
		{
			if (foe) { WalkTo(foe.transform.position + new Vector3(0, 0, 3), 0.5f); WalkTo(foe.transform.position, 1.8f); }
			for (int i = 0; i < 8 && !done(); i++) Do("press Alpha1", "wait 1");
		}

		[Fact]
		public void TheDemosQuestIsPlayedToItsEndWhoseScreenOffersTheShop()
		{
			ToDemoMenu();
			Do("move 150 590", "click 150 590", "wait 1");
			Assert.True(Player);	// Play on a fresh demo save: its first character
			Read();	// the talk, then the arrows to four brackets
			for (int i = 0; i < 4; i++) Take();
			ToBar();	// the powers window, opened and closed
			Read();
			Do("wait 2", "press F", "wait 2");	// on to the riders, the weapon drawn
			GameObject rider = GameObject.Find("rider0");
			Strike(rider, () => !rider.renderer.enabled);
			Assert.False(rider.renderer.enabled);	// the skeleton's rider down, a rag doll
			Assert.True(QuestWindow());	// and the quest goes on
			Read();
			for (int k = 1; k <= 4; k++) Do("press Alpha" + k, "wait 1.5");	// the four strikes
			Read();
			WalkTo(GameObject.Find("krei").transform.position, 1f);
			Do("press Tab", "wait 1");	// Krei talked to
			Read();
			var skeleton = (IxleniaAttack)GameObject.Find("skeleton").GetComponent(typeof(IxleniaAttack));
			Strike(skeleton.gameObject, skeleton.IsDead);
			Read();
			Take();	// before the second rider, who is fought there
			Strike(null, ((IxleniaAttack)GameObject.Find("rider1").GetComponent(typeof(IxleniaAttack))).IsDead);
			Read();
			rider = GameObject.Find("rider2");
			Take();	// before the last
			Strike(null, () => !rider.renderer.enabled);
			Read();
			WalkTo(GameObject.Find("arrow6").transform.position, 1f);	// where the last arrow points
			Assert.True(GameObject.Find("demoEnd"));	// the end plays
			Do("wait 25");
			Assert.Equal("_end", Application.loadedLevelName);
			Assert.True(Drawn("backGround"));
			Do("click close");
			Assert.True(Game.Ended);
			Assert.Contains("http://www.demo-shop.example/node/83", EngineHost.OpenedURLs);
		}

		[Fact]
		public void TheDemosStartShowsItsIntroThenFliesOverItsLandThenOpensTheDemoMenu()
		{
			Game.Start(true);
			Do("wait 6", "click play");
			for (int i = 0; i < 200 && Application.loadedLevelName != "_logo"; i++) Do("frames 1");
			GameObject logo = GameObject.Find("logo");
			Assert.False(GameObject.Find("title"));
			Do("wait 1.5");
			Assert.True(GameObject.Find("title") && logo.activeSelf);	// the title shows on the way
			Do("wait 1");
			Assert.False(logo.activeSelf);
			Assert.True(Until(() => Application.loadedLevelName == Example.Scenes.DemoFlyThroughLevel, 3));
			Do("wait 1.5");
			Transform cam = GameObject.Find("Player_Camera").transform;
			Assert.True(Mathf.Abs(cam.position.y - 5) < 0.01f && cam.position.x > 10 && cam.position.x < 20);	// on its path
			Do("wait 2");
			Assert.Equal("StartScreen_demo", Application.loadedLevelName);
			Assert.True(Drawn("menuFrame"));
		}

		[Fact]
		public void TheIntroShowsItsStorybookPagesThenTheStartScreen()
		{
			Do("wait 6", "click play", "wait 2");
			Assert.Equal("_logo", Application.loadedLevelName);
			var intro = (forest_Intro)GameObject.Find("forestIntro").GetComponent(typeof(forest_Intro));
			Assert.True(Until(() => intro.bookPages[0].enabled, 20));	// the first page
			Assert.True(intro.bookCams[0].enabled && intro.bookCams[0].pixelRect.width > 0);	// its character's camera shows on the book
			Until(() => Drawn("burdenText"), 20);
			Assert.True(EngineHost.FindControl("burdenText").Rect.width > 0);	// the fourth page's text
			Assert.True(Until(() => Application.loadedLevelName == "StartScreen", 10));
		}

		[Fact]
		public void TheGameSpyLoginAndTheCloudSyncAtQuitGetTheUnavailableAnswers()
		{
			ToTitle();
			GameObject.Find("_AccountRegister").SendMessage("init");	// what the key lets the account screen run
			Do("frames 2");
			Assert.True(Drawn("Email:") && Drawn("Login"));
			Assert.False(Drawn("newIxlenia"));	// the title waits behind it
			Do("click 540 327", "type player1@example.com", "click 540 372", "type player1", "click 540 417", "type secret", "click Login", "frames 2");
			Assert.Contains("Error: GSI Back End Unavailable", EngineHost.LogLines(0));
			Assert.True(Drawn("Email:"));
			Do("click Cancel", "frames 2");
			Assert.False(Drawn("Email:"));
			Assert.True(Drawn("newIxlenia"));
			Do("click quit", "frames 2", "click Yes", "wait 2.5");	// the account is kept: quitting syncs it first
			Assert.Contains("Error: Sake Server NOT AVAILABLE", EngineHost.LogLines(0));
			Assert.True(Game.Ended);
		}

		[Fact]
		public void TheHTTPMultiPlayerButtonTakesTheServerLinkIntoTheLevelWhichRunsOnWithoutTheServer()
		{
			ToTitle(true);	// the developers' title: its buttons
			SelectModel();
			Do("frames 2", "click Yes", "frames 2", "click HTTP MultiPlayer", "frames 1");
			int seen = EngineHost.LogCount;
			Do("click adobe_inside", "wait 3");
			Assert.Equal("adobe_inside", Application.loadedLevelName);
			httpMaster http = Ks.getHTTPMaster();
			Assert.True(http && http.gameObject.activeSelf);	// kept through the load, its level's objects found
			Assert.Equal(0, http.getMyUID());	// no login: no serial, since the licence server refuses registration
			Assert.DoesNotContain(EngineHost.LogLines(seen), l => l.StartsWith("Exception"));
			Do("press Return", "frames 2", "type hello", "press Return", "frames 1");	// the chat window, a line typed and sent
			Assert.Contains(EngineHost.GUIRecord, e => e.Kind == "Label" && e.Text != null && e.Text.EndsWith(": hello\n"));	// in its history
		}
	}
}
