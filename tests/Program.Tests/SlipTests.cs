// Plain slips in the rules the jobs rest on: each test fails while the slip is in the code.
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public class SlipTests : GameTest
	{
		const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;
		static object Get(object o, string f) { return o.GetType().GetField(f, Any).GetValue(o); }
		static void Set(object o, string f, object v) { o.GetType().GetField(f, Any).SetValue(o, v); }
		static object Call(object o, string m, params object[] a) { return o.GetType().GetMethod(m, Any).Invoke(o, a); }
		static T Make<T>(string name) where T : Component { return (T)new GameObject(name).AddComponent(typeof(T)); }

		void ToStartScreen() { Do("wait 6", "click play", "wait 2", "press Space", "frames 1", "click English", "wait 0.5"); BehindTheLicence(Game); }

		[Fact]
		public void EveryAnimationHasAFile()
		{
			KWASEngine kw = null;
			EngineHost.Layout(() => kw = Make<KWASEngine>("_KWAS_GameObj"));
			int kaf = kw.LoadAnimation(0, "kaf/", "root");
			Assert.True(kw.hasAnimation(kaf, KWASEngine.KE_ANIMATIONINDEX.KE_grabroll));
		}

		[Fact]
		public void AnItemPathKeepsEveryFolder()
		{
			ToStartScreen();
			object inv = GameObject.Find("InventoryCam").GetComponent(typeof(Inventory)), bar = GameObject.Find("Player_Camera").GetComponent(typeof(slots));
			Assert.Equal("heal", ((Object)Call(inv, "LoadResource", "inventory/potions/heal")).name);
			Set(bar, "ks", Get(inv, "ks"));
			Assert.Equal("heal", ((Object)Call(bar, "LoadResource", "worldinventory/potions/heal")).name);
		}

		class QtyWindow : MonoBehaviour { public Inventory inv; void OnGUI() { inv.useQtyWin(new Rect(0, 0, 256, 128), true); } }

		[Fact]
		public void PuttingBackPartOfAStackNeverGoesBelowNothing()
		{
			ToStartScreen();
			var inv = (Inventory)GameObject.Find("InventoryCam").GetComponent(typeof(Inventory));
			object stack = Get(inv, "dragNdropItem");
			Set(stack, "item", new GameObject("potion_heal"));
			Set(stack, "invName", "potion_heal");
			Set(stack, "qty", 20);
			Set(inv, "dragNdropItem", stack);
			Call(inv, "getUserQty", 0);	// a stack of 20 dropped: how many?
			EngineHost.Layout(() => Make<QtyWindow>("qty").inv = inv);
			Do("click 176 40", "click 176 40", "move 80 40", "hold Mouse0", "wait 2");	// take 3, then hold on "put back"
			Assert.True(Drawn("x 3"));
			Do("release Mouse0", "frames 1");
			Assert.True(Drawn("x 2"));
		}

		[Fact]
		public void TeamRevalidationKeepsEveryKnownMemberAndAShortMobPacketIsSkipped()
		{
			var go = new GameObject("_httpObject");
			go.SetActive(false);
			object http = go.AddComponent(typeof(httpMaster));
			Call(http, "DoTeamValidate", (object)new[] { "teamVal|", "5|6|7|", "" });
			Call(http, "DoTeamValidate", (object)new[] { "teamVal|", "5|7|", "" });
			var group = (System.Array)Get(http, "groupPlayers");
			Assert.Equal(new[] { 5, 7, -1 }, new[] { 0, 1, 2 }.Select(i => (int)Get(Get(group.GetValue(i), "actor"), "uid")));
			Call(http, "spawnNetPlayer", 3, "0|3|kim|Teella|0|0|0|0|0|0|1|0|0|0|0|0|0|0|0|0|0|0|none|0|1".Split('|'));
			Call(http, "DoClientPacket", (object)new[] { "cpack|", "3&1|mob|ogre|5|0|1|0|0|0|0|0|0|me|3|0" });
		}

		[Fact]
		public void ASpawnerRegistersOnce()
		{
			ToStartScreen();
			var pt = (PlayerTracker)GameObject.Find("_KWAS_GameObj").GetComponent(typeof(PlayerTracker));
			EngineHost.Layout(() =>
			{
				var sp = Make<AISpawner>("ogreSpawner");
				sp.spawnerTypes = new[] { EngineHost.Prefab("ogre", null) };
				sp.spawnerQty = new[] { 1 };
			});
			Do("wait 1");
			Assert.Equal(1, pt.getSpawnerCount());
		}

		[Fact]
		public void AOneShotAnimationHoldsItsLastFrame()
		{
			Directory.CreateDirectory("Assets/kmf/ixlenias/teella");
			Directory.CreateDirectory("Assets/kmf/ixlenias/animations/female");
			Write("Assets/kmf/ixlenias/teella/teella.kmf", w => { foreach (int i in new[] { 1, 1, 0, 1, 1, 1, 0, -1 }) w.Write(i); foreach (float f in new[] { 0f, 0, 0, 1, 0, 0, 0 }) w.Write(f); Name(w, "bone"); for (int i = 0; i < 6; i++) w.Write(0); });
			Write("Assets/kmf/ixlenias/animations/female/root.kaf", w =>
			{
				foreach (int i in new[] { 1, 1, 1, 2, 0, 0, 0, 0 }) w.Write(i);
				Name(w, "bone");
				foreach (short s in new short[] { 0, 0, 0, 32767, 0, 23170, 0, 23170 }) w.Write(s);	// still, then a quarter turn
				Name(w, "a"); w.Write(0u); w.Write(2); w.Write(0.1f); w.Write(0); w.Write(0); w.Write(0);	// not cyclic, 2 keys in 0.1 s
				w.Write(false); w.Write(true); w.Write(false);
			});
			int log = EngineHost.LogCount;
			ToAnimDev();
			GameObject teella = GameObject.Find("teellaCSharp");
			Do("wait 0.5");
			Assert.DoesNotContain(EngineHost.LogLines(log), l => l.Contains("Exception") && l.Contains("KWASCSharp"));	// (the file's node flags are in KWASCSharp's order)
			Assert.Equal(90, teella.transform.Find("bone").localRotation.eulerAngles.y, 0);
		}
		static void Write(string path, System.Action<BinaryWriter> w) { using (var b = new BinaryWriter(File.Create(path))) w(b); }
		static void Name(BinaryWriter w, string s) { w.Write(s.Length); w.Write(s.ToCharArray()); }

		[Fact]
		public void AStrikeBreaksOnlyWhatItReachesAndTheDebrisLeavesTheTracker()
		{
			BreakableTracker bt = null;
			GameObject near = null, far = null;
			EngineHost.Layout(() => { bt = Make<BreakableTracker>("_KWAS_GameObj"); near = Pot("near", 1); far = Pot("far", 3); });
			Transform hero = new GameObject("hero").transform;
			for (int i = 0; i < bt.getBreakableCount(); i++) bt.applyDamage(i, hero, 1, 2 * 2);	// reach 2
			Do("wait 1");
			Assert.True(!near && far);
			Assert.Equal(1, bt.getBreakableCount());
		}
		static GameObject Pot(string name, float x)
		{
			var fx = Make<BreakableFX>(name);
			fx.transform.position = new Vector3(x, 0, 0);
			fx.dropItem = false;
			fx.solid = new GameObject("solid", typeof(MeshFilter));
			fx.debris = new GameObject("debris", typeof(TimedDelete));
			((TimedDelete)fx.debris.GetComponent(typeof(TimedDelete))).timeOut = 0.2f;
			fx.solid.transform.parent = fx.debris.transform.parent = fx.transform;
			return fx.gameObject;
		}

		[Fact]
		public void ASplineRunInReverseKeepsItsPlaceWhenItsSpeedChanges()
		{
			FollowSpline s = null;
			EngineHost.Layout(() =>
			{
				s = Make<FollowSpline>("lift");
				s.Points = new[] { new Vector3(0, 0, 0), new Vector3(10, 0, 0), new Vector3(10, 0, 10), new Vector3(0, 0, 10) };
				s.Rotations = new[] { Quaternion.identity, Quaternion.identity, Quaternion.identity, Quaternion.identity };
				s.Speeds = new[] { 1f, 1, 2, 1 };
				s.playerInReverse = true;
			});
			float step = 0;
			for (int i = 0; i < 150; i++) { Vector3 p = s.transform.position; Do("frames 1"); step = System.Math.Max(step, (s.transform.position - p).magnitude); }
			Assert.True(step < 2, "jumped " + step);
		}

		[Fact]
		public void AMovingPlatformReachesBothEnds()
		{
			MoveObject m = null;
			EngineHost.Layout(() =>
			{
				m = Make<MoveObject>("platform");
				m.transform.position = new Vector3(0, -10, 0);
				m.endPosition = new Vector3(0, 5, 0);
				m.moveSpeed = new Vector3(0, 0.1f, 0);
				m.goUp = true;
			});
			float top = -10, low = 0;
			for (int i = 0; i < 200; i++)
			{
				Do("frames 1");
				top = System.Math.Max(top, m.transform.position.y);
				if (i > 80) low = System.Math.Min(low, m.transform.position.y);	// on its way back
			}
			Assert.True(top > -5 && low < -9.5f, top + " " + low);
		}
	}
}
