// IxleniaSelect, the game's manager on "_PlayerSelect", on the start screen: the character select, character creation,
// the quit and registration windows, the language and level loading. Outside demo mode the licence server refuses the
// key request, so the registration window opens over the title and no model is shown; other tests begin behind that.
using Example;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public class SelectTests : GameTest
	{
		static readonly string[] ToStart = { "wait 6", "click play", "wait 2", "press Space", "frames 2" };

		static void Run(Host h, params string[] commands) { foreach (string c in commands) Assert.True(h.Execute(c), c); }

		void ToStartScreen() { Do(ToStart); Do("click English", "wait 1.5"); BehindTheLicence(Game); }

		// The game quits and starts again in the same working folder, up to the start screen.
		Host Restart()
		{
			Game.Execute("quit");
			var again = new Host(Output);
			again.Start();
			Run(again, ToStart);
			Run(again, "wait 1.5");
			BehindTheLicence(again);
			return again;
		}

		// New Ixlenia: Krei, the first skin colour, Save.
		void CreateKrei()
		{
			NewIxlenia();
			Do("move 320 730", "click 320 730", "click start", "wait 1.5", "click 725 180", "click save", "wait 1.5");
			BehindTheLicence(Game);
		}

		[Fact]
		public void ANewIxleniaIsColouredSavedAndKeptForTheNextRun()
		{
			ToStartScreen();
			Assert.True(Drawn("1 / 1"));
			NewIxlenia();
			Assert.Equal("newIxlenia", Application.loadedLevelName);
			Do("move 320 730", "click 320 730", "click start", "wait 1.5");
			Assert.True(Drawn("beastrealm") && Drawn("skin"));	// the colour window and the body parts
			GameObject model = Ks.getCurrentIxlenia(0);
			Color first = Ks.realm_skins[0].GetPixel(16, 16), second = Ks.realm_skins[0].GetPixel(48, 16);	// the palette's first two
			Do("click 725 180", "wait 0.5");	// the skin takes the first colour
			Texture firstTex = model.renderer.material.mainTexture;
			Assert.True(Shows(model, first));
			Do("click 757 180", "wait 0.5");	// then the second: a texture of its own
			Assert.True(Shows(model, second) && model.renderer.material.mainTexture != firstTex);
			Do("click save", "wait 1.5");
			Assert.Equal("StartScreen", Application.loadedLevelName);
			BehindTheLicence(Game);	// the start screen's manager asks for the key again
			Assert.True(Drawn("2 / 2"));

			Host again = Restart();
			Assert.True(Drawn("2 / 2"));
			GameObject krei = SelectModel();	// the model, as the key would show it
			Run(again, "wait 1");
			Assert.Equal("Krei(Clone)", krei.name);
			Assert.True(Shows(krei, second));	// the colour chosen, kept
		}

		static bool Shows(GameObject model, Color c)
		{
			Color t = ((Texture2D)model.renderer.material.mainTexture).GetPixel(0, 0);
			return Mathf.Abs(t.r - c.r) < 0.01f && Mathf.Abs(t.g - c.g) < 0.01f && Mathf.Abs(t.b - c.b) < 0.01f;
		}

		[Fact]
		public void TheSelectWindowChoosesAndDeletesAndTheDeletionIsKept()
		{
			ToStartScreen();
			CreateKrei();
			Do("click prev");
			Assert.True(Drawn("1 / 2"));
			Do("click prev");	// the first stays chosen
			Assert.True(Drawn("1 / 2"));
			Do("click next");
			Assert.True(Drawn("2 / 2"));
			Do("click prev");
			SelectModel();	// the model, as the key would show it
			Do("frames 1", "click delete", "frames 2");
			Assert.True(Drawn("Do you wish to delete this ixlenia?"));
			Do("click Yes", "frames 1");	// the first deleted: the next one is chosen
			Assert.True(Drawn("2 / 2"));

			Host again = Restart();
			Run(again, "click prev");
			Assert.True(Drawn("2 / 2"));
		}

		[Fact]
		public void QuitAsksAndNoStaysWhileYesQuits()
		{
			ToStartScreen();
			Do("click quit", "frames 2");
			Assert.True(Drawn("Do you wish to Quit?"));
			Do("click No", "frames 2");
			Assert.False(Drawn("Do you wish to Quit?"));
			Do("click quit", "frames 2", "click Yes", "wait 1.5");
			Assert.True(Game.Ended);
			Assert.Contains("The game quit.", Output.ToString());
		}

		[Fact]
		public void TheRefusedKeyOpensTheRegistrationWindowWhichChecksTheSerialAndIsRefused()
		{
			Do(ToStart);
			Assert.False(Drawn("Register"));	// the language first
			Do("click English", "wait 1.5");
			Assert.True(Drawn("Register") && !Drawn("title"));	// the licence server refused the key request
			Assert.True(Until(() => Drawn("Serial Number is invalid"), 3));	// the refusal's text, blinking
			Do("type player1", "click 400 296", "type secret", "click 680 296", "type secret", "click 570 364", "type player1@example.com",
				"click 280 496", "type ABCDEF", "type 1234567", "click 530 496", "type GHIJKL", "type 1234", "type MNOPQR", "click Yes");
			Do("type 8");	// the game's check kept the window and put the focus on the short group
			Assert.True(Drawn("12345678"));
			Do("click Yes", "wait 0.5");	// sent; the refusal opens the window again with its text
			Assert.True(Drawn("Register") && !Drawn("title"));
			Assert.True(Until(() => Drawn("Serial Number is invalid"), 3));
		}

		[Fact]
		public void TheChosenLanguageIsKeptForTheNextRun()
		{
			Do(ToStart);
			Do("click Deutsch", "wait 1.5");
			BehindTheLicence(Game);
			Do("click quit", "frames 2");
			Assert.True(Drawn("Möchten Sie beendigen?"));

			Host again = Restart();
			Assert.False(Drawn("Deutsch"));	// no language window
			Run(again, "click quit", "frames 2");
			Assert.True(Drawn("Möchten Sie beendigen?"));
		}

		[Fact]
		public void TheWorldAsksANewCharactersNameOnceAndKeepsIt()
		{
			IntoStory(named: false);
			Do("wait 1.5");
			Assert.True(Drawn("Name:"));
			Do("type Mira", "click Yes", "frames 2");
			Assert.False(Drawn("Name:"));

			RunAgain();
			IntoStory(named: false);
			Do("wait 1.5");
			Assert.False(Drawn("Name:"));
			Do("press C", "frames 2");
			Assert.True(Drawn("Name: DorberaMira"));
		}
	}
}
