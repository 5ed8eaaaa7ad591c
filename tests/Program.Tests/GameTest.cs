// Each test starts the game as the example does, in a fresh temporary working folder (saves and PlayerPrefs live
// there), and drives it through the host's commands.
using System;
using System.IO;
using System.Linq;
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
		protected readonly Host Game;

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

		/// <summary>From the start into story mode, behind the licence key: the title screen (English), the select model the
		/// key would show (spawnTemp), Play, Story Mode; the first level with the player, its name answered and its mesh
		/// loaded as KWASAnimate does once the key has come.</summary>
		protected GameObject IntoStory()
		{
			Do("wait 6", "click play", "wait 2", "press Space", "frames 2");
			if (Drawn("English")) Do("click English");
			Do("wait 1.5");
			var ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
			Transform s = GameObject.Find("_PlayerSelectSpawner").transform;
			ks.spawnTemp(0, s.position, s.rotation);
			Do("move 666 210", "click 666 210", "frames 2", "click Story Mode", "wait 1.1");
			GameObject player = null;
			for (int i = 0; i < 60 && !(player = GameObject.FindWithTag("Player")); i++) Do("frames 1");
			if (Drawn("Name:")) Do("click Yes");	// a new character is asked its name once
			EngineHost.Send(player, "loadMesh", null);
			Do("frames 2");
			return player;
		}

		protected static bool Drawn(string textOrTexture) { return EngineHost.FindControl(textOrTexture) != null; }

		public void Dispose()
		{
			if (!Game.Ended) Game.Execute("quit");
			EngineHost.Reset();
			Directory.SetCurrentDirectory(oldDir);
			try { Directory.Delete(Dir, true); } catch (IOException) { }
		}
	}
}
