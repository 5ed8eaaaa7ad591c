using System.Linq;
using System.Reflection;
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
		public void TheHudShowsThePlayersHealth()
		{
			IntoStory(); Do("wait 1");
			Do("move 40 120", "frames 1");	// over the health orb
			Assert.True(Drawn("health"));
			Assert.True(Drawn(" 75 / 75"));
			GameObject fire = null;
			EngineHost.Layout(() => ((damageTrig)(fire = new GameObject("fire")).AddComponent(typeof(damageTrig))).damagePercent = 0.2f);
			EngineHost.Send(fire, "OnTriggerEnter", Player.collider);
			Do("frames 1");
			Assert.True(Drawn(" 60 / 75"));
		}

		// An object with the tag and the component, some metres in front of the player, clicked where it is seen on the screen.
		GameObject ClickOn(string tag, System.Type component, float distance = 3f)
		{
			GameObject go = null;
			Transform p = Player.transform;
			EngineHost.Layout(() =>
			{
				go = new GameObject("NPC_" + tag);
				go.tag = tag;
				go.transform.position = p.position + p.forward * distance + Vector3.up;
				go.AddComponent(typeof(BoxCollider));
				go.AddComponent(component);
			});
			Vector3 s = GameObject.Find("Player_Camera").camera.WorldToScreenPoint(go.transform.position);
			string at = (int)s.x + " " + (int)(UnityEngine.Screen.height - s.y);
			Do("move " + at, "wait 0.3", "click " + at, "wait 0.5");
			return go;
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

		// What the click on each tag sends, and the game's receivers of that message.
		public class Probe : MonoBehaviour
		{
			public static string Got;
			void doDoor() { Got = "doDoor"; }
			void doChest() { Got = "doChest"; }
			void doGameBoard() { Got = "doGameBoard"; }
			void doPickup() { Got = "doPickup"; }
			void doOffering() { Got = "doOffering"; }
			void doFurn() { Got = "doFurn"; }
			void doTome() { Got = "doTome"; }
			void doLeaver() { Got = "doLeaver"; }
			void doDoorWarp() { Got = "doDoorWarp"; }
			void doNPC() { Got = "doNPC"; }
		}

		[Fact]
		public void ClickingATaggedObjectSendsItsMessageToItsReceiver()
		{
			IntoStory(); Do("wait 1");
			var rows = new (string tag, string message, System.Type[] receivers)[]
			{
				("door", "doDoor", new[] { typeof(doorObject) }),
				("chest", "doChest", new[] { typeof(chestObject), typeof(ayasChests) }),
				("GameBoard", "doGameBoard", new[] { typeof(GameBoard) }),
				("pickable", "doPickup", new[] { typeof(pickup) }),
				("offeringBowl", "doOffering", new[] { typeof(offeringBowl) }),
				("furn", "doFurn", new[] { typeof(furnObject) }),
				("tome", "doTome", new[] { typeof(bookGUI), typeof(bookGUIPedastal) }),
				("leaver", "doLeaver", new[] { typeof(leaver) }),
				("doorSpawn", "doDoorWarp", new[] { typeof(doorWarpTrig) }),
				("NPC", "doNPC", new[] { typeof(NPC), typeof(NPC_Henchie), typeof(NPC_PlayVideo), typeof(NPC_Quest), typeof(NPC_Switch), typeof(blazieNPC) }),
				("item", "doPickup", new[] { typeof(pickup) }),
			};
			foreach (var row in rows)
			{
				Probe.Got = null;
				Object.Destroy(ClickOn(row.tag, typeof(Probe)));
				Assert.True(row.message == Probe.Got, row.tag + " sent " + Probe.Got);
				foreach (System.Type r in row.receivers)
					Assert.True(r.GetMethod(row.message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null, r.Name + " has no " + row.message);
			}
		}
	}
}
