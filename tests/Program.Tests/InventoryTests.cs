using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	// The inventory (Inventory on "InventoryCam", key I), the closet, the paper doll's armour, drops and the trash can,
	// and the action bar (slots on "Player_Camera"), used by a player in the first level, behind the key. The windows
	// open in the middle of the screen; the inventory's grid of 64-pixel cells starts at 384, 192.
	public class InventoryTests : GameTest
	{
		void Drag(string from, string to) { Do("move " + from, "hold Mouse0", "frames 1", "move " + to, "frames 1", "release Mouse0", "frames 1"); }

		// The top window in the middle, dragged by its title bar to the left side; a click in a window gives it the focus.
		void WindowAside() { Drag("400 165", "50 165"); }
		const string ClickLeft = "click 250 480", ClickMiddle = "click 600 560";

		// Where the inventory's camera shows the item's model within the grid, in pixels from its top-left corner, and in
		// which window: layer 10 is the inventory's, 11 the closet's; null when no window shows it.
		static Vector3? Seen(string item)
		{
			Camera cam = GameObject.Find("InventoryCam").camera;
			GameObject model = EngineHost.AllObjects.FirstOrDefault(g => g.name == item + "(Clone)" && g.layer >= 10 && ((Renderer)g.GetComponent(typeof(MeshRenderer))).enabled);
			if (!model) return null;
			Vector3 s = cam.WorldToScreenPoint(model.transform.position);
			return new Vector3(s.x - cam.pixelRect.x, cam.pixelRect.yMax - s.y, model.layer);
		}

		static Rect? At(string control) { GUIRecordEntry e = EngineHost.FindControl(control); return e == null ? (Rect?)null : e.Rect; }

		[Fact]
		public void TheInventoryOpensWithIAndShowsTheSavedItemsWhereTheyWereLeft()
		{
			IntoStory();
			Pile();	// two stacks of potions, 3 and 2, apples …
			Do("press I", "frames 2");
			Drag("480 224", "480 352");	// the apples from the second cell two rows down
			Do("press I", "frames 2");
			RunAgain();
			IntoStory();
			Assert.False(Drawn("x 5"));
			Do("press I", "frames 2");
			Assert.Equal(new Rect(384, 192, 64, 64), At("x 5"));	// one stack
			Assert.Equal(new Vector3(32, 32, 10), Seen("hpotion"));
			Assert.Equal(new Rect(448, 320, 64, 64), At("x 2"));
			Assert.Equal(new Vector3(96, 160, 10), Seen("apple"));
			Do("press I", "frames 2");
			Assert.False(Drawn("x 5"));
		}

		[Fact]
		public void ArmourPiecesDroppedOnThePaperDollAreMountedAndAClickOnOneTakesItOff()
		{
			IntoStory();	// the first character, which the game makes when there is none: its new record has the armour's colour rows
			int seen = EngineHost.LogCount;
			Do("press P", "frames 2", "move 512 380", "frames 2");	// the paper doll, at the spawn: its camera on its own stage
			Assert.True(Drawn("lrot") && Drawn("rrot") && Drawn("close"));	// the rotate and close buttons
			Assert.DoesNotContain(EngineHost.LogLines(seen), l => l.StartsWith("Exception"));
			Do("press P", "frames 2");
			Pile();	// with an ear cuff and a bracer, in the third and sixth cells
			Do("press I", "frames 2", "press P", "frames 2");
			WindowAside();	// the paper doll, from over the inventory
			Do(ClickMiddle, "frames 1");
			Drag("544 224", "160 300");
			Drag("480 288", "160 300");
			Assert.Contains("inv\t1\tearCuffL1\t1\t1\t", Saved);	// worn: its texture in the left ear's row, the bracer's in the left arm's
			Assert.Contains("surf\t1\t18\t1\t0\t0\t0\n", Saved);
			Assert.Contains("surf\t1\t19\t0\t1\t0\t0\n", Saved);
			Assert.Null(Seen("earCuffL1"));
			GameObject doll = Ks.getPaperDoll(0);
			Assert.True(Player.transform.Find("earCuffL1") && Player.transform.Find("armBracerL"));	// mounted on the player and on the doll
			Transform cuff = doll.transform.Find("earCuffL1/mesh");
			EngineHost.Send(doll, "init", null);	// the doll's mesh, as KWASAni loads it once the key has come
			Vector3 s = Ks.camera.WorldToScreenPoint(cuff.position);	// where the doll's camera shows it
			string at = (int)s.x + " " + (int)(UnityEngine.Screen.height - s.y);
			Do("move " + at, "frames 1", "click " + at, "frames 1");
			Assert.Contains("inv\t1\tearCuffL1\t1\t0\t", Saved);
			Assert.DoesNotContain("surf\t1\t18\t1\t", Saved);
			Assert.False(cuff || Player.transform.Find("earCuffL1"));
			Assert.NotNull(Seen("earCuffL1"));
		}

		[Fact]
		public void AStackMovesFromTheInventoryToTheClosetAndBack()
		{
			IntoStory();
			Pile();
			Visit("closet");
			Do("press Tab", "frames 2", "press I", "frames 2");
			WindowAside();	// the inventory, from over the closet
			Do(ClickLeft, "frames 1");
			Drag("66 224", "416 224");
			Assert.Equal(new Rect(384, 192, 64, 64), At("x 5"));	// in the closet
			Assert.Equal(new Vector3(32, 32, 11), Seen("hpotion"));
			Assert.Contains("coh\t1\thpotion\t5\t", Saved);
			Assert.DoesNotContain("inv\t1\thpotion", Saved);
			Do(ClickMiddle, "frames 1");
			Drag("416 224", "130 300");
			Assert.Equal(new Rect(34, 192, 64, 64), At("x 5"));	// back in the inventory
			Assert.Equal(new Vector3(32, 32, 10), Seen("hpotion"));
			Assert.Contains("inv\t1\thpotion\t5\t", Saved);
			Assert.DoesNotContain("coh\t1\thpotion", Saved);
		}

		[Fact]
		public void AStackDroppedOutsideTheWindowsLeavesTheChosenNumberInTheWorld()
		{
			IntoStory();
			Pile();
			Do("press I", "frames 2");
			Drag("416 224", "850 400");
			Assert.True(Drawn("x 1"));	// the quantity window: how many?
			Do("click 560 360", "click 560 360", "click 560 360", "move 800 400");	// +
			Assert.True(Drawn("x 4"));
			Do("click Yes", "frames 1");
			pickup dropped = (pickup)Object.FindObjectsOfType(typeof(pickup)).Single(o => o.name == "hpotion(Clone)");
			Assert.Equal(4, dropped.qty);
			Assert.True((dropped.transform.position - Player.transform.position).magnitude < 2);
			Assert.Equal(new Vector3(32, 32, 10), Seen("hpotion"));	// one left
			Assert.Contains("inv\t1\thpotion\t1\t", Saved);
		}

		[Fact]
		public void AnItemDroppedOnTheTrashCanIsThrownAway()
		{
			IntoStory();
			Pile();
			Do("press I", "frames 2");
			Drag("480 224", "512 532");	// the apples
			Do("click 560 360", "move 800 400", "click Yes", "frames 1");	// both (+)
			Assert.Null(Seen("apple"));
			Assert.DoesNotContain(Object.FindObjectsOfType(typeof(pickup)), o => o.name == "apple(Clone)");
			Assert.DoesNotContain("apple", Saved);
		}

		[Fact]
		public void AnItemPutOnTheActionBarIsUsedWithItsKeyAndIsOnItNextRun()
		{
			IntoStory();
			Pile();	// with a skribe, Angry: its buff raises the armour class; apples, and potions the bar takes
			Do("press I", "frames 2");
			Drag("608 224", "106 706");	// onto the bar's key 5
			Do("move 800 400", "frames 1");
			Assert.Equal(new Rect(74, 674, 64, 64), At("Angry"));
			Assert.Equal(new Rect(74, 674, 64, 64), At("x3"));
			Do("press Alpha5", "frames 1");
			Assert.Equal(new Rect(74, 674, 64, 64), At("x2"));
			Assert.Equal(new Rect(256, 70, 32, 32), At("Angry_over"));	// the buff's timer
			Assert.True(Ks.getModAC(0) > 0);
			Assert.Contains("inv\t1\tAngry\t2\t", Saved);
			Drag("480 224", "170 706");	// the apples onto key 6
			Drag("544 288", "920 706");	// the potions (Fizz, named as the bar's potion keys) onto F6
			Do("move 800 400", "frames 1");
			Assert.Equal(new Rect(138, 674, 64, 64), At("AppleF"));
			Assert.Equal(new Rect(888, 674, 64, 64), At("Fizz"));
			Assert.Equal(new Rect(888, 674, 64, 64), At("x6"));
			Do("press Alpha6", "press F6", "frames 1");	// eaten and drunk
			Assert.Equal(new Rect(138, 674, 64, 64), At("x1"));
			Assert.Equal(new Rect(888, 674, 64, 64), At("x5"));
			Assert.Contains("inv\t1\tapple\t1\t", Saved);
			Assert.Contains("inv\t1\tFizz\t5\t", Saved);
			Do("press I", "frames 2");	// the inventory closed: the bar is saved
			RunAgain();
			IntoStory();
			Assert.Equal(new Rect(74, 674, 64, 64), At("Angry"));	// still on key 5, with what is left
			Assert.Equal(new Rect(74, 674, 64, 64), At("x2"));
		}

		[Fact]
		public void MoreOfAStackThatWasMovedGoesOnTheMovedStack()
		{
			IntoStory();
			Pile();
			Do("press I", "frames 2");
			Drag("416 224", "608 288");	// a row down, to a free cell
			Do("press I", "frames 2");
			Visit("chest");
			Do("press Tab", "wait 1", "press Tab", "wait 1");	// opened, and what it spilled (two potions) picked up
			Do("press I", "frames 2");
			Assert.Equal(new Rect(576, 256, 64, 64), At("x 7"));
		}

		[Fact]
		public void ClothesDroppedOnAPaperDollWithoutTheirKindGoBackToTheirCell()
		{
			IntoStory();
			Pile();	// with clothes, in the fifth cell
			Do("press I", "frames 2", "press P", "frames 2");
			WindowAside();
			Do(ClickMiddle, "frames 1");
			Drag("416 288", "160 300");
			Assert.Equal(new Vector3(32, 96, 10), Seen("dorbera_a0"));
			Assert.Contains("inv\t1\tdorbera_a0\t1\t0\t4\t", Saved);
		}
	}
}
