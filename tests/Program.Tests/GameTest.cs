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
