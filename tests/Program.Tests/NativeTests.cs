// The jobs that rest on the native plugins: the save databases (what a player keeps across runs), the online
// services that cannot be had (each ends in its offline answer), and the KWAS animation engine's worker thread.
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public class NativeTests : GameTest
	{
		[Fact]
		public void StoryPlayGoesOnNextRunFromTheLastSavePoint()
		{
			IntoStory();
			Do("press R");
			WalkTo(0, -4);	// behind the quest's trigger beside the spawn point
			WalkTo(-16, 4);	// into the save shrine
			RunAgain();
			IntoStory();
			Assert.Equal("adobe_inside", Application.loadedLevelName);
			Assert.Equal(GameObject.Find("spawnPointShrine").transform.position.x, Player.transform.position.x);	// placed at the saved spawn point
		}

		[Fact]
		public void ATomePageClickedIsShownGivesXPOnceForLevelsWhoseBuildPointsTheStatsWindowSpendsAndIsRememberedNextRun()
		{
			IntoStory();
			GameObject tome = GameObject.Find("tome_page1");	// a pedestal: its name gives the page
			WalkTo(tome.transform.position, 3);
			Assert.Equal(1, Ks.getLevel(0));
			Do("wait 1");	// the camera swings round behind him
			Vector3 s = GameObject.Find("Player_Camera").camera.WorldToScreenPoint(tome.transform.position);
			string at = (int)s.x + " " + (int)(UnityEngine.Screen.height - s.y);
			Do("move " + at, "wait 0.3", "click " + at, "frames 1");
			Assert.True(Drawn("page"));
			Assert.True(Ks.tomeHasBeenRead(0, 1));
			Assert.Equal(8, Ks.getLevel(0));	// 100 XP for a page read at level 1: 3, 6 … 21 to the levels, 16 of 24 toward the next
			Assert.True(Drawn("leaves4") && !Drawn("leaves5"));	// the HUD's level leaves: 5 of 8
			Rect page = EngineHost.FindControl("page").Rect;
			Do("click " + (int)(page.xMax - 3) + " " + (int)(page.y + 4), "frames 1");	// its close button, at the page's top right
			Assert.False(Drawn("page"));
			Do("press C", "frames 2");	// the stats window
			Assert.Equal("8", NextText("Level:"));
			Assert.Equal(" 21", NextText("Build Points:"));
			Do("click 436 428", "click save", "frames 1");	// + on strength, Save
			Assert.Equal(" 20", NextText("Build Points:"));
			Assert.Equal(" 11", NextText("statsImages4"));
			int seen = EngineHost.LogCount;
			RunAgain();
			IntoStory();
			Assert.Equal(8, Ks.getLevel(0));
			Assert.True(Drawn("leaves4") && !Drawn("leaves5"));
			Assert.DoesNotContain(EngineHost.LogLines(seen), l => l.StartsWith("Exception"));
			int xp = Ks.getCurrentXP(0);
			WalkTo(GameObject.Find("tome_page1").transform.position, 3);
			Do("press Tab", "frames 2");	// read again, with the action key
			Assert.Equal(xp, Ks.getCurrentXP(0));	// the page was read before: no XP again
			Assert.Equal(8, Ks.getLevel(0));
		}

		// the text drawn right after the control with that text (a label's value)
		static string NextText(string label)
		{
			var r = EngineHost.GUIRecord;
			for (int i = 0; i + 1 < r.Count; i++) if (r[i].Text == label || r[i].Texture == label) return r[i + 1].Text;
			return null;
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
			string pool = File.ReadAllText("/proc/thread-self/comm").Trim();
			File.WriteAllText("/proc/thread-self/comm", "game test");	// a name of its own while the game runs: the thread pool's new threads take the pool's
			string[] before = GameThreads();
			IntoStory();
			string[] worker = GameThreads().Except(before).ToArray();
			Assert.NotEmpty(worker);
			Do("quit");
			for (int i = 0; i < 40 && GameThreads().Intersect(worker).Any(); i++) Thread.Sleep(50);	// it ends within its next turns
			string[] left = GameThreads().Intersect(worker).ToArray();
			File.WriteAllText("/proc/thread-self/comm", pool);
			Assert.Empty(left);
		}
	}
}
