// The scenes of the start flow, laid out as the game's scene files would: the fewest objects and inspector values
// that the code reads. Art that the scenes would hold is a blank, named placeholder.
using UnityEngine;

namespace Example
{
	public static class Scenes
	{
		/// <summary>The first scene: the patcher, with GameSpy beside it.</summary>
		public static void Patcher()
		{
			var go = new GameObject("patcher");
			go.AddComponent(typeof(GameSpy));
			var p = (patcher)go.AddComponent(typeof(patcher));
			p.patcherBanner = Tex("patcherBanner", 512, 128);
			p.DefaultGuiSkin = new GUISkin();
			p.loading_bars = new[] { Tex("loading_bar", 256, 16) };
			p.bLogos = new Texture2D[0];
			p.play = Tex("play", 128, 128);
			p.play_over = Tex("play_over", 128, 128);
			p.playGlow = new Texture2D[0];
			p.quit = Tex("quit", 128, 128);
			p.quit_over = Tex("quit_over", 128, 128);
		}

		/// <summary>Lays out the scene that Application.LoadLevel asked for.</summary>
		public static void Load(string level)
		{
			switch (level)
			{
				case "patcher":
					Patcher();
					break;
				case "_aInit":
					new GameObject("_aInit").AddComponent(typeof(_aInit));
					break;
				case "_logo":
					new GameObject("Main Camera").AddComponent(typeof(Camera));
					break;
			}
		}

		public static Texture2D Tex(string name, int width, int height)
		{
			var t = new Texture2D(width, height);
			t.name = name;
			return t;
		}
	}
}
