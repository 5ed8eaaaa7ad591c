// Unity engine stand-in: Time, Application, Screen and Debug.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Time
	{
		static float now;
		static int frameThread;
		static long workerRead = long.MinValue / 2;
		/// <summary>The game time of this frame; a read from another thread (the game's animation worker) is noted, so the
		/// frames keep the engine's pace for it.</summary>
		public static float time
		{
			get { if (Environment.CurrentManagedThreadId != frameThread) workerRead = Environment.TickCount64; return now; }
			private set { now = value; }
		}
		/// <summary>Whether a worker thread has read the time in the last 100 ms.</summary>
		internal static bool WorkerRuns { get { return Environment.TickCount64 - workerRead < 100; } }
		public static float deltaTime { get; private set; }
		public static int frameCount { get; private set; }
		static readonly System.Diagnostics.Stopwatch sinceStartup = System.Diagnostics.Stopwatch.StartNew();
		/// <summary>Real seconds since the start, as in the engine (not the game's time).</summary>
		public static float realtimeSinceStartup { get { return (float)sinceStartup.Elapsed.TotalSeconds; } }
		public static float timeScale = 1f;

		internal static void Advance(float step)
		{
			frameThread = Environment.CurrentManagedThreadId;
			frameCount++;
			deltaTime = step * timeScale;
			time += deltaTime;
		}
		internal static void Reset() { workerRead = long.MinValue / 2; time = 0; deltaTime = 0; frameCount = 0; sinceStartup.Restart(); timeScale = 1f; }
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, OSXWebPlayer = 3, OSXDashboardPlayer = 4, LinuxPlayer = 13 }

	public static class Application
	{
		public static string loadedLevelName { get; internal set; } = "";
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		/// <summary>The game's data folder: the working folder.</summary>
		public static string dataPath { get { return Directory.GetCurrentDirectory(); } }

		public static void LoadLevel(string name) { EngineHost.RequestLoad(name, false); }
		public static void LoadLevelAdditive(string name) { EngineHost.RequestLoad(name, true); }
		/// <summary>Recorded, not performed.</summary>
		public static void OpenURL(string url) { EngineHost.OpenedURLs.Add(url); Debug.Log("OpenURL " + url); }
		/// <summary>Recorded: the host ends the run.</summary>
		public static void Quit() { EngineHost.QuitRequested = true; }
		/// <summary>Nothing is rendered: the screenshot is a blank 1x1 PNG placeholder.</summary>
		public static void CaptureScreenshot(string filename)
		{
			File.WriteAllBytes(filename, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
		}
	}

	public static class Screen
	{
		public static int width = 1024;
		public static int height = 768;
		public static bool fullScreen;
		public static bool lockCursor;
		public static bool showCursor = true;
	}

	public static class Debug
	{
		public static void Log(object message) { EngineHost.WriteLog(message == null ? "Null" : message.ToString()); }
		public static void LogWarning(object message) { EngineHost.WriteLog("Warning: " + message); }
		public static void LogError(object message) { EngineHost.WriteLog("Error: " + message); }
		public static void LogException(Exception e) { EngineHost.WriteLog("Exception: " + e.GetType().Name + ": " + e.Message + " " + FirstFrame(e)); }
		static string FirstFrame(Exception e)
		{
			string st = e.StackTrace ?? "";
			int nl = st.IndexOf('\n');
			return (nl < 0 ? st : st.Substring(0, nl)).Trim();
		}
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
	}
}
