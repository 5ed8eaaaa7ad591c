// The start (with the argument "demo": the demo build; "developers": the developers' build, whose title has no Play art): does the engine's part. It lays out the first scene (the patcher), lays out each scene the game loads,
// runs the frames and reads commands, from standard input or from a test:
//   wait S | frames N | click X Y | click NAME | move X Y | press KEY | hold KEY | release KEY | type TEXT | scroll N | screen | quit
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Example
{
	public class Host
	{
		readonly TextWriter output;
		int logSeen;
		public bool Ended { get; private set; }

		public Host(TextWriter output) { this.output = output; }

		public static void Main(string[] args)
		{
			var host = new Host(Console.Out);
			host.Start(args.Length > 0 && args[0] == "demo", args.Length > 0 && args[0] == "developers");
			string line;
			while (!host.Ended && (line = Console.In.ReadLine()) != null) host.Execute(line);
			if (!host.Ended) host.Execute("quit");
		}

		/// <summary>Starts the game, or its demo build or the developers' build, at its first scene.</summary>
		public void Start(bool demo = false, bool developers = false)
		{
			EngineHost.Reset();
			Scenes.Demo = demo;
			Scenes.Developers = developers;
			EngineHost.SceneLoader = Scenes.Load;
			EngineHost.PrefabLoader = Scenes.Prefab;
			Application.LoadLevel("patcher");
			EngineHost.Frame();
		}

		/// <summary>Runs one command; false when it is not understood.</summary>
		public bool Execute(string line)
		{
			string[] w = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0 || Ended) return true;
			string arg = w.Length > 1 ? w[1].Trim() : "";
			switch (w[0].ToLowerInvariant())
			{
				case "wait": EngineHost.Run(Num(arg, 1)); break;
				case "frames": for (int i = 0, n = (int)Num(arg, 1); i < n; i++) EngineHost.Frame(); break;
				case "move": if (!MoveTo(arg)) return false; EngineHost.Frame(); break;
				case "click":
					if (!MoveTo(arg)) return false;
					EngineHost.SetMouseButton(0, true); EngineHost.Frame();
					EngineHost.SetMouseButton(0, false); EngineHost.Frame();
					break;
				case "press":
				case "hold":
				case "release":
					KeyCode key;
					if (!Enum.TryParse(arg, true, out key)) { output.WriteLine("no key " + arg); return false; }
					if (w[0] != "release") { EngineHost.SetKey(key, true); EngineHost.Frame(); }
					if (w[0] != "hold") { EngineHost.SetKey(key, false); EngineHost.Frame(); }
					break;
				case "type": EngineHost.TypeText(arg.Replace("\\n", "\n")); EngineHost.Frame(); break;
				case "scroll": EngineHost.ScrollMouse(Num(arg, 1)); EngineHost.Frame(); break;
				case "screen": PrintScreen(); break;
				case "quit": EngineHost.Quit(); Ended = true; output.WriteLine("quit"); return true;
				default: output.WriteLine("unknown command: " + w[0]); return false;
			}
			if (EngineHost.QuitRequested)
			{
				PrintLog();
				output.WriteLine("The game quit.");
				EngineHost.Quit();
				Ended = true;
			}
			return true;
		}

		bool MoveTo(string arg)
		{
			string[] xy = arg.Split(' ');
			float x, y;
			if (xy.Length == 2 && float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) && float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
			{
				EngineHost.SetMousePosition(x, y);
				return true;
			}
			var c = EngineHost.FindControl(arg);
			if (c == null) { output.WriteLine("no control " + arg); return false; }
			EngineHost.SetMousePosition(c.Rect.x + c.Rect.width / 2, c.Rect.y + c.Rect.height / 2);
			return true;
		}

		static float Num(string s, float dflt)
		{
			float v;
			return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : dflt;
		}

		/// <summary>Prints the screen: the level, what the GUI drew in the last frame, and the new log lines.</summary>
		public void PrintScreen()
		{
			output.WriteLine("== " + Application.loadedLevelName + " at " + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + "s ==");
			foreach (var e in EngineHost.GUIRecord) output.WriteLine(e.ToString());
			PrintLog();
		}

		void PrintLog()
		{
			foreach (string l in EngineHost.LogLines(logSeen)) output.WriteLine("log: " + l);
			logSeen = EngineHost.LogCount;
		}
	}
}
