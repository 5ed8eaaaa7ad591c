// The tutorials (example/Tutorials.cs), each in the level the previous tutorial's exit loads. The job: the full-screen page
// and its button, the intro cut-scene, each lesson's hint pages and steps done as a player does them, the last fight and
// the exit to the next tutorial's level, the cathedral's intro where Krei's exit leads (Teella's two: TutorialTests.Teella.cs).
using System;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests
{
	public partial class TutorialTests : GameTest
	{

		/// <summary>From the title into the tutorial's level, loaded as the previous tutorial's exit loads it, behind the key:
		/// the actors and the player's mesh started as the key would let them.</summary>
		protected GameObject IntoTutorial(string level)
		{
			ToTitle();
			Object.Destroy(Ks.gameObject);	// as a tutorial's exit leaves the title's game manager
			Application.LoadLevel(level);
			Do("frames 1");
			foreach (KWASAni actor in Object.FindObjectsOfType(typeof(KWASAni))) actor.SendMessage("init");
			GameObject player = null;
			for (int i = 0; i < 60 && !(player = Player); i++) Do("frames 1");
			EngineHost.Send(player, "loadMesh", null);
			Do("frames 2");
			return player;
		}

		/// <summary>The page's button, then the intro cut-scene up to the first lesson's hint pages, turned with Next.</summary>
		void KreiOgrePageThenHints()
		{
			Assert.True(Drawn("mainPagePic"));
			Do("move 460 620", "click 460 620");	// the page's button; then the cut-scene
			for (int i = 0; i < 90 && !Drawn("fullScreenTutorialPics0"); i++) Do("wait 1");
			Assert.False(Drawn("mainPagePic"));
			Assert.True(Drawn("fullScreenTutorialPics0"));	// the first hint page
			Do("move 880 620", "click 880 620", "wait 1.1");
			Assert.True(Drawn("fullScreenTutorialPics1"));
			Do("click 880 620", "frames 2");
			Assert.True(Drawn("tutorialPics0"));	// the first step's picture
		}

		/// <summary>A lesson's two hint pages, turned with their button (the bottom right).</summary>
		void Hints() { Do("move 880 620", "click 880 620", "wait 1.1", "click 880 620", "frames 2"); }

		[Fact]
		public void TheTitlesTutorialIsPlayedThroughItsRingsAndTeellasFightToKreisTutorial()
		{
			ToTitle();
			Transform s = GameObject.Find("_PlayerSelectSpawner").transform;
			Ks.spawnTemp(0, s.position, s.rotation);	// the select model the key would show
			Do("click Tutorial");
			foreach (KWASAni actor in Object.FindObjectsOfType(typeof(KWASAni))) actor.SendMessage("init");
			Do("wait 1");
			EngineHost.Send(Player, "loadMesh", null);
			int seen = EngineHost.LogCount;
			Do("move 460 620", "click 460 620", "wait 10");	// the page's button; then the cut-scene
			Assert.DoesNotContain(EngineHost.LogLines(seen), l => l.StartsWith("Exception"));	// the player standing through it
			Hints();
			// lesson 1: a jump on the ledge, then forward into its trigger: Dorbera's cut-scene, the wall of fire goes
			Do("wait 1");
			Assert.False(Drawn("reTry"));	// standing on the ledge
			Do("hold Space", "frames 40", "release Space");
			Assert.True(Drawn("smilie"));	// the jump done
			Do("hold W");
			Assert.True(Until(() => EngineHost.GUIRecord.Count(e => e.Texture == "smilie") == 2, 5));
			Do("release W");
			Assert.True(Until(() => Drawn("fullScreenTutorialPics2"), 5));
			EngineHost.Send(GameObject.Find("teella"), "loadMesh", null);	// Teella, come down behind the wall of fire
			Hints();
			// ring 1: an arrow and the strike from the sky, from the powers window onto the bar
			ToBar(spells.KE_SPELLS.ARROW, spells.KE_SPELLS.HEAVENLYSTRIKE);
			Do("press F1", "wait 6", "press F2");
			Assert.True(Until(() => Drawn("fullScreenTutorialPics4"), 8));
			Hints();
			// ring 2: the weapon drawn, a strike that slides to Teella; then again with the mouse locked (the shield up)
			Do("press F", "wait 2", "press LeftControl");
			Assert.True(Until(() => Drawn("fullScreenTutorialPics6"), 5));
			Hints();
			Do("press L", "frames 2", "press LeftControl");
			Assert.True(Until(() => Drawn("fullScreenTutorialPics8"), 5));
			Hints();
			// ring 3: Teella's grab, broken with a jump; then her fight, to her fall, her run and the next tutorial
			Assert.True(Until(() => Drawn("smilie"), 3));
			Do("press Space");
			Assert.True(Until(() => { if (Time.frameCount % 50 == 0) Do("press LeftControl"); return Application.loadedLevelName == "krystal_kavern"; }, 30));
			Assert.NotNull(GameObject.Find("tutorial").GetComponent(typeof(kreiTutorial)));
		}

		[Fact]
		public void TheKreiTutorialIsPlayedThroughItsLessonsAndLastFightToTheOgreTutorial()
		{
			IntoTutorial("krystal_kavern");
			KreiOgrePageThenHints();
			Assert.True(GameObject.Find("ring").activeSelf);
			GameObject skeleton = GameObject.Find("skeleton");
			Assert.True(skeleton.activeSelf);	// the bones thrown have become a skeleton
			// lesson 1: a damage skribe from the action bar, the weapon drawn (on a step towards the skeleton: drawn after a
			// long stand it is put away at once), a strike that hurts it
			Vector3 at = skeleton.transform.position; at.y = Player.transform.position.y;
			Face(at);
			Do("press F3", "hold W", "frames 5", "release W", "press F");
			Assert.True(Until(() => ((IxleniaControls)Player.GetComponent(typeof(IxleniaControls))).IsWeaponMounted(), 8));
			Assert.True(Until(() => { if (Time.frameCount % 50 == 0) Do("press Alpha1"); return Drawn("smilie"); }, 10));
			Assert.True(Until(() => Drawn("fullScreenTutorialPics2"), 5));
			Hints();
			// lesson 2: the life popup (the mouse on the HUD's portrait) and the sonic blast, from the powers window onto F1
			ToBar(spells.KE_SPELLS.SONICBLAST);
			Do("move 40 120", "press F1");
			Assert.True(Until(() => Drawn("fullScreenTutorialPics4"), 8));
			Hints();
			// lesson 3: the mana skribe (Shine, the inventory's second row's second cell) onto the bar's key 5 and used
			Do("press I", "frames 2", "move 480 288", "hold Mouse0", "frames 1", "move 106 706", "frames 1", "release Mouse0", "frames 1", "move 800 400", "press I", "press Alpha5", "move 40 120");
			Assert.True(Until(() => Drawn("fullScreenTutorialPics6"), 8));
			Hints();
			// lesson 4: mana and the blast again; then the last fight: the skeletons' spawner sends one out, slain with strikes
			Do("press Alpha5", "frames 2", "press F1");
			GameObject foe = null;
			Assert.True(Until(() => (foe = GameObject.Find("Teella(Clone)")) != null, 15));
			EngineHost.Send(foe, "loadMesh", null);	// its model, as the key would load it
			WalkTo(foe.transform.position, 2);
			Assert.True(Until(() => { if (Time.frameCount % 50 == 0) Do("press LeftControl"); return Application.loadedLevelName == "cathedral_LOD"; }, 40));
			Assert.NotNull(GameObject.Find("tutorial").GetComponent(typeof(ogreTutorial)));	// the end scene, then the next tutorial
			// the cathedral's intro (its game manager the level's own): no AI health bars while its story text shows; then the
			// breached text
			Do("wait 2");
			Assert.True(Ks.noShowAIGui);
			Do("wait 20");
			GUIRecordEntry breached = EngineHost.FindControl("breachedText");
			Assert.True(breached != null && breached.Rect.width > 0);
		}

		[Fact]
		public void TheOgreTutorialIsPlayedThroughItsLessonsAndLastFightToTeellasTutorial()
		{
			IntoTutorial("cathedral_LOD");
			KreiOgrePageThenHints();
			Assert.True(GameObject.Find("ring0").activeSelf);
			GameObject knight = GameObject.Find("deathKnight");
			Assert.True(knight.activeSelf);	// the knight in the ring
			Assert.True(((IxleniaControls)Player.GetComponent(typeof(IxleniaControls))).IsWeaponMounted());	// the weapon drawn for the lesson
			// lesson 1: combos 1 and 2, each strike keyed again once the strike meter shows its second fill
			bool smiled = false;
			Assert.True(Until(() =>
			{
				if (!Drawn("meleeBG") || (Drawn("meleeFills1") && !Drawn("meleeFills2"))) Do("press Alpha1");
				smiled |= Drawn("smilie");	// a part of the step done
				return Drawn("fullScreenTutorialPics2");	// the next lesson's hint page
			}, 15));
			Assert.True(smiled);
			Hints();
			// lesson 2: a strike keyed again at the meter's full glow
			Assert.True(Until(() => { if (!Drawn("meleeBG") || Drawn("meleeFills3")) Do("press Alpha1"); return Drawn("fullScreenTutorialPics4"); }, 20));
			Hints();
			// lesson 3: turned to face the knight (come to the player's side), then the block; lesson 4: blocking on the move
			Do("hold E");
			Assert.True(Until(() => Drawn("smilie"), 5));
			Do("release E", "hold LeftShift", "frames 5", "release LeftShift");
			Assert.True(Until(() => Drawn("fullScreenTutorialPics6"), 5));
			Hints();
			Do("hold LeftShift", "hold S", "frames 5", "release S", "release LeftShift", "wait 3");	// back from the knight, not into it
			// the last fight: the knight and an ogre from the spawner, slain with strikes (walked to within reach and faced, the
			// weapon drawn again after a fall: one who walks under a foe has it on his head, out of reach); then the end scene
			// and the next tutorial
			GameObject foe = null;
			EngineHost.Send(knight, "loadMesh", null);	// the fighters' models, as the key would load them
			Assert.True(Until(() => (foe = GameObject.Find("Teella(Clone)")) != null, 15));
			EngineHost.Send(foe, "loadMesh", null);
			for (int i = 0; i < 60 && Application.loadedLevelName == "cathedral_LOD"; i++)
			{
				GameObject target = knight && !((IxleniaAttack)knight.GetComponent(typeof(IxleniaAttack))).IsDead() ? knight : foe;
				if (target)
				{
					WalkTo(target.transform.position, 1.5f);	// a strike lands 1 m ahead, 1.5 m around
					Face(target.transform.position);
					if (!((IxleniaControls)Player.GetComponent(typeof(IxleniaControls))).IsWeaponMounted()) Do("press F", "wait 1");
				}
				Do("press LeftControl", "wait 1");
			}
			Assert.Equal("acadamy", Application.loadedLevelName);
			Assert.NotNull(GameObject.Find("tutorial").GetComponent(typeof(teellaTutorial)));
		}
	}
}
