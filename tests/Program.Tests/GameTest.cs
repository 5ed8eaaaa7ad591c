// Each test starts the game as the example does, in a fresh temporary working folder (saves and PlayerPrefs live
// there), and drives it through the host's commands.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
	public abstract class GameTest : IDisposable
	{
		readonly string oldDir = Directory.GetCurrentDirectory();
		protected readonly string Dir = Path.Combine(Path.GetTempPath(), "ixlenia-test-" + Guid.NewGuid().ToString("N"));
		protected readonly StringWriter Output = new StringWriter();
		protected Host Game;

		protected GameTest()
		{
			Directory.CreateDirectory(Dir);
			Directory.SetCurrentDirectory(Dir);
			Game = new Host(Output);
			Game.Start();
		}

		protected void Do(params string[] commands)
		{
			foreach (string c in commands) Assert.True(Game.Execute(c), "command failed: " + c + "\n" + Output);
		}

		protected string Screen()
		{
			Output.GetStringBuilder().Clear();
			Game.PrintScreen();
			return Output.ToString();
		}

		/// <summary>Behind the licence: once the licence server's refusal of the key request has opened the registration
		/// window, the state a successful registration leaves (the window closed, the title screen on).</summary>
		protected static void BehindTheLicence(Host game)
		{
			FieldInfo register = typeof(IxleniaSelect).GetField("registerIxlenia", BindingFlags.NonPublic | BindingFlags.Instance);
			for (int i = 0; i < 60 && !(bool)register.GetValue(Ks); i++) Assert.True(game.Execute("frames 1"));
			Assert.True((bool)register.GetValue(Ks), "no refusal of the key request");
			register.SetValue(Ks, false);
			((loadingScreen)GameObject.Find("_stuff").GetComponent(typeof(loadingScreen))).Enabled = true;
			Assert.True(game.Execute("frames 2"));	// the window's layer goes a frame later; the title is drawn
		}

		/// <summary>From the start to the title screen (English chosen on a first run), behind the licence; the developers'
		/// build's title (the example's "developers" start: no Play art), which lists the levels, when asked.</summary>
		protected void ToTitle(bool developers = false)
		{
			if (developers) Game.Start(false, true);
			Do("wait 6", "click play", "wait 2", "press Space", "frames 2");
			if (Drawn("English")) Do("click English");
			Do("wait 1.5");
			BehindTheLicence(Game);
		}

		/// <summary>From the start into story mode, behind the licence: the title screen (English), the select model the
		/// key would show (SelectModel), Play, Story Mode; the first level with the player, its name answered (unless left to
		/// the test: named false) and its mesh loaded as KWASAnimate does once the key has come; at the named spawn point of
		/// the level when one is given.</summary>
		protected GameObject IntoStory(string spawn = null, bool named = true)
		{
			ToTitle();
			SelectModel();
			if (spawn != null) Ks.spawnPoint = spawn;
			Do("move 666 210", "click 666 210", "frames 2", "click Story Mode", "wait 1.1");
			GameObject player = null;
			for (int i = 0; i < 60 && !(player = GameObject.FindWithTag("Player")); i++) Do("frames 1");
			if (named && Drawn("Name:")) Do("click Yes");	// a new character is asked its name once
			EngineHost.Send(player, "loadMesh", null);
			Do("frames 2");
			return player;
		}

		/// <summary>The chosen character's model, as the select screen shows it once the key is there (spawnTemp).</summary>
		protected static GameObject SelectModel()
		{
			Transform s = GameObject.Find("_PlayerSelectSpawner").transform;
			return Ks.spawnTemp(0, s.position, s.rotation);
		}

		/// <summary>The title's New Ixlenia, whose button waits for the select model the key would show: the character creation.</summary>
		protected void NewIxlenia()
		{
			SelectModel();
			Do("move newIxlenia", "frames 1", "click newIxlenia_over", "frames 2");
		}

		/// <summary>Behind the licence, the developers' title (without its Play art) lists the levels: "_AnimDev", where the C# readers load Teella.</summary>
		protected void ToAnimDev()
		{
			ToTitle(true);
			Do("click _AnimDev", "wait 2");
			Assert.Equal("_AnimDev", Application.loadedLevelName);
		}

		protected static bool Drawn(string textOrTexture) { return EngineHost.FindControl(textOrTexture) != null; }
		/// <summary>The pick-ups lying where asked, by name.</summary>
		protected static string[] Lying(Func<pickup, bool> where) { return UnityEngine.Object.FindObjectsOfType(typeof(pickup)).Cast<pickup>().Where(where).Select(o => o.name.Replace("(Clone)", "")).ToArray(); }

		protected static IxleniaSelect Ks { get { return (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect)); } }
		protected static GameObject Player { get { return GameObject.FindWithTag("Player"); } }
		/// <summary>What is saved: the save database (characters, stats, inventory, story progress).</summary>
		protected static string Saved { get { return File.ReadAllText("ixlenias.kdf"); } }

		/// <summary>The spells dragged from the powers window (opened from the HUD's icon) onto the action bar's F1, F2 …, as a player does.</summary>
		protected void ToBar(params spells.KE_SPELLS[] spells)
		{
			Rect hud = EngineHost.FindControl("player_gui").Rect;
			string powers = (hud.x + hud.width / 2 + 1) + " " + (hud.y + hud.height - 37);
			Do("move " + powers, "click " + powers, "frames 1");
			for (int i = 0; i < spells.Length; i++)
			{
				Rect from = EngineHost.FindControl(Example.Scenes.SpellNames[(int)spells[i]] + "F").Rect, to = EngineHost.FindControl("F" + (i + 1)).Rect;
				Do("move " + (from.x + 32) + " " + (from.y + 32), "hold Mouse0", "frames 1", "move " + (to.x + 29) + " " + (to.y + 32), "frames 1", "release Mouse0", "frames 1");
			}
			Do("move " + powers, "click " + powers, "move 512 300", "frames 1");
		}

		/// <summary>The demo build from its first scene (the example's "demo" start) to its menu, English chosen (on a first run).</summary>
		protected void ToDemoMenu()
		{
			Game.Start(true);
			Do("wait 6", "click play");
			Assert.True(Until(() => Application.loadedLevelName == "StartScreen_demo", 20));
			Do("frames 2");
			if (Drawn("English")) Do("click English");
			Do("wait 1");
		}

		/// <summary>Quits the game and starts it again in the same working folder (a player's next run).</summary>
		protected void RunAgain()
		{
			Game.Execute("quit");
			Game = new Host(Output);
			Game.Start();
		}

		/// <summary>Walks the player as a player does: turns (Q/E) until he faces the place, then walks (W) until he is that near
		/// (or is held where he is, or passes it); again from where he stopped, while he is not that near.</summary>
		protected void WalkTo(Vector3 to, float near)
		{
			Transform p = Player.transform;
			Func<Vector3> way = () => { Vector3 d = to - p.position; d.y = 0; return d; };
			for (int i = 0; i < 3 && way().magnitude >= near; i++)
			{
				Face(to);
				Do("hold W");
				Vector3 last = p.position;
				int still = 0;
				Until(() => { still = (p.position - last).sqrMagnitude < 1e-8f ? still + 1 : 0; last = p.position; return way().magnitude < near || still > 5 || Vector3.Dot(p.forward, way()) < 0; }, 30);
				Do("release W", "frames 5");
				if (still > 5) return;	// held
			}
		}

		/// <summary>Turns the player as a player does (Q/E) until he faces the place.</summary>
		protected void Face(Vector3 to)
		{
			Transform p = Player.transform;
			Func<Vector3> way = () => { Vector3 d = to - p.position; d.y = 0; return d; };
			if (way().sqrMagnitude < 0.01f) return;
			string turn = Vector3.Cross(p.forward, way()).y > 0 ? "E" : "Q";
			Do("hold " + turn);
			Until(() => Vector3.Dot(p.forward, way().normalized) > 0.998f, 3);
			Do("release " + turn);
		}

		/// <summary>In the level a move led to: its player, with the model loaded as KWASAnimate does once the key has come.</summary>
		protected GameObject Arrive()
		{
			for (int i = 0; i < 100 && !Player; i++) Do("frames 1");
			EngineHost.Send(Player, "loadMesh", null);
			Do("frames 2");
			return Player;
		}

		/// <summary>Through the door ahead of the spawn point (the house's and the forest's, example/World.cs), running: the other
		/// level, its loading image drawn on the way when one is named.</summary>
		protected void ThroughTheDoor(string loading = null)
		{
			Do("press R");
			WalkTo(0, 4);
			Do("press Tab");
			if (loading != null) Assert.True(Until(() => Drawn(loading), 1));
			Do("wait 1");
			Arrive();
		}

		/// <summary>Walks the player (facing +z, as at a spawn point) with the movement keys as a player does: sideways (D, A) to x,
		/// then ahead or back (W, S) to z; a move to another level ends the walk.</summary>
		protected void WalkTo(float x, float z)
		{
			Walk("D", "A", () => Player.transform.position.x, x);
			Walk("W", "S", () => Player.transform.position.z, z);
		}
		void Walk(string up, string down, Func<float> at, float to)
		{
			bool more = at() < to;
			string level = Application.loadedLevelName;
			Do("hold " + (more ? up : down));
			Until(() => level != Application.loadedLevelName || !Player || (more ? at() >= to : at() <= to), 60);
			Do("release " + (more ? up : down), "frames 1");
		}

		/// <summary>To a thing of the first level's shops (example/Shops.cs), as their lanes are walked: along the spawn's line to
		/// its x, then to it.</summary>
		protected void Visit(string name) { Visit(GameObject.Find(name).transform.position); }
		protected void Visit(Vector3 at)
		{
			WalkTo(new Vector3(at.x, 0, -4), 0.3f);
			WalkTo(at, 1.5f);
		}
		/// <summary>The pile of things to pick up there, picked up with the action key.</summary>
		protected void Pile() { Visit(new Vector3(4, 0, -9)); Do("press Tab", "frames 2"); }
		/// <summary>An apple eaten as a player eats: the pile's apples (Pile), in the bag's second cell, dragged onto the action
		/// bar's key 6, and the key pressed.</summary>
		protected void Eat() { Do("press I", "frames 2", "move 480 224", "hold Mouse0", "frames 1", "move 170 706", "frames 1", "release Mouse0", "frames 1", "move 800 400", "press I", "press Alpha6", "frames 2"); }

		/// <summary>Runs the game, that many frames a step, until done, at most that many seconds of game time.</summary>
		protected bool Until(Func<bool> done, float seconds, int frames = 1)
		{
			for (float end = Time.time + seconds; Time.time < end; Do("frames " + frames)) if (done()) return true;
			return false;
		}

		public void Dispose()
		{
			if (!Game.Ended) Game.Execute("quit");
			EngineHost.Reset();
			Directory.SetCurrentDirectory(oldDir);
			try { Directory.Delete(Dir, true); } catch (IOException) { }
		}
	}
}
