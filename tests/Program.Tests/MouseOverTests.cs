using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	// MouseOver3D on "Player_Camera": the windows, the tooltips, the HUD and the clicks on tagged objects of the world.
	public class MouseOverTests : GameTest
	{

		// Where the last frame drew the window whose box is at x, y (later is on top); -1 when it is not drawn.
		static int Layer(float x, float y) { return EngineHost.GUIRecord.ToList().FindLastIndex(e => e.Kind == "Box" && e.Rect.x == x && e.Rect.y == y); }

		[Fact]
		public void AWindowDrawsTakesFocusWhenClickedAndClosesWithItsCloseButton()
		{
			IntoStory(); Do("wait 1");
			Assert.True(Layer(10, 502) > -1);	// the quest dialog, opened at the start
			Do("press Escape", "frames 1");
			Assert.True(Layer(10, 150) > Layer(10, 502));	// the menu opens on top of it
			Do("click 200 700", "frames 1");
			Assert.True(Layer(10, 502) > Layer(10, 150));
			Do("click 392 521", "frames 1");	// the dialog's close button
			Assert.Equal(-1, Layer(10, 502));
			Assert.True(Layer(10, 150) > -1);
		}

		[Fact]
		public void AWindowIsDraggedByItsTitleBar()
		{
			IntoStory(); Do("wait 1");
			Do("move 100 510", "hold Mouse0", "move 200 410", "release Mouse0", "frames 1");
			Assert.True(Layer(110, 402) > -1);
			Assert.Equal(-1, Layer(10, 502));
		}

		[Fact]
		public void AHudButtonShowsItsTooltipWhileTheMouseIsOverIt()
		{
			IntoStory(); Do("wait 1");
			Do("move 143 120", "frames 1");
			Assert.True(Drawn("emote_over"));
			Assert.Equal("Label", EngineHost.FindControl("emote_tooltip0").Kind);
			Do("move 400 300", "frames 1");
			Assert.False(Drawn("emote_tooltip0"));
		}

		[Fact]
		public void ClickingADoorWithinReachLeadsThrough()
		{
			IntoStory(); Do("wait 1");
			GameObject door = GameObject.Find("door");	// the house's door to the forest
			Do("press R");
			WalkTo(0, -4);
			Click(door);	// out of reach: only looked at
			Do("wait 1");
			Assert.Equal("adobe_inside", Application.loadedLevelName);
			WalkTo(0, 4);
			Click(door);
			Do("wait 1");
			Assert.Equal("forest", Application.loadedLevelName);
		}

		// Clicks an object where it is seen on the screen.
		void Click(GameObject go)
		{
			Vector3 s = GameObject.Find("Player_Camera").camera.WorldToScreenPoint(go.transform.position);
			string at = (int)s.x + " " + (int)(UnityEngine.Screen.height - s.y);
			Do("move " + at, "wait 0.3", "click " + at, "wait 0.5");
		}
	}
}
