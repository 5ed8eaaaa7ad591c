// The Teella tutorials (teellaTutorial in "acadamy", the ending's ring lessons; teellaliveTutorial in "mainmenu", Teella
// Live's), each in the level the previous tutorial's exit loads, behind the key. Each: the main page and its button, the
// intro cut-scene, the hint pages; Teella's through her four ring lessons and last fight to Teella Live's level, Teella
// Live's to its end (no level follows).
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
	public partial class TutorialTests : GameTest
	{

		/// <summary>Into the tutorial's level, the player fed with the apple the tutorial puts on the action bar's F6 (a hungry player
		/// loses health through the long cut-scenes).</summary>
		GameObject TeellaLevel(string level)
		{
			GameObject player = IntoTutorial(level);
			Do("press F6", "frames 2");
			return player;
		}

		/// <summary>The main page and its button (the middle bottom), the intro cut-scene, the lesson's two hint pages and
		/// their button (the bottom right), then the lesson's picture.</summary>
		void TeellaPageCutSceneAndHints(float cutScene)
		{
			Do("wait 2");
			Assert.True(Drawn("mainPagePic"));
			Do("move 512 670", "click 512 670", "wait 1.1");
			Assert.False(Drawn("mainPagePic"));
			Assert.True(Until(() => Drawn("fullScreenTutorialPics0"), cutScene, 5));
			Do("move 928 670", "click 928 670", "wait 1.1");
			Assert.True(Drawn("fullScreenTutorialPics1"));
			Do("click 928 670", "frames 2");
			Assert.False(Drawn("fullScreenTutorialPics1"));
			Assert.True(Drawn("tutorialPics0"));
		}

		static int TeellaSmilies { get { return EngineHost.GUIRecord.Count(e => e.Texture == "smilie"); } }

		[Fact]
		public void TheTeellaTutorialIsPlayedThroughItsRingLessonsAndLastFightToTeellaLivesTutorial()
		{
			GameObject player = TeellaLevel("acadamy");
			Transform p = player.transform;
			var tut = (teellaTutorial)GameObject.Find("tutorial").GetComponent(typeof(teellaTutorial));
			GameObject kombat = tut.dorberaKombat;
			TeellaPageCutSceneAndHints(40);
			Assert.True(kombat.activeSelf);	// Dorbera in the ring, facing the player
			Vector3 off = p.position - tut.ring.transform.position;
			Assert.True(off.x == 0 && off.z == 0);	// in the ring
			EngineHost.Send(kombat, "loadMesh", null);
			// the mana skribe (Shine, in the second row's second cell) dragged from the inventory onto the bar's F5 (the stamina
			// potion's; keys 5 and 6 keep the health and mana potions for lesson 3) and used
			Do("press I", "frames 2", "move 480 288", "hold Mouse0", "frames 1", "move 856 706", "frames 1", "release Mouse0", "frames 1", "move 800 400", "press I", "press F5", "frames 2");
			Assert.Equal(1, TeellaSmilies);
			// the vampire drain, dragged from the powers window onto the bar's F1 (the window's drop), cast at Dorbera
			ToBar(spells.KE_SPELLS.VAMPHEAL);
			Do("press F1");
			Until(() => TeellaSmilies >= 2, 5);
			Assert.Equal(2, TeellaSmilies);
			Assert.True(Until(() => Drawn("fullScreenTutorialPics2"), 10, 5));	// the next lesson's hint
			// lesson 2: the shield, from the powers window onto F1, and mana again (F5, taken once the lesson's end has put out
			// the first one's timer)
			Do("move 928 670", "click 928 670", "wait 1.1", "click 928 670", "frames 2");
			ToBar(spells.KE_SPELLS.SHIELD);
			Do("press F1");
			Assert.True(Until(() => { if (Time.frameCount % 10 == 0) Do("press F5"); return Drawn("fullScreenTutorialPics4"); }, 10));
			// lesson 3: the health and mana potions, on keys 5 and 6
			Do("move 928 670", "click 928 670", "wait 1.1", "click 928 670", "frames 2", "press Alpha5", "frames 2", "press Alpha6", "frames 2");
			Assert.True(Until(() => Drawn("fullScreenTutorialPics6"), 10, 5));
			// lesson 4: the brutal move, the block held and a strike (key 1): Teella grabs Dorbera, lifts her, and drops her
			int seen = EngineHost.LogCount;
			Do("move 928 670", "click 928 670", "wait 1.1", "click 928 670", "frames 2", "hold LeftShift", "press Alpha1", "frames 3", "release LeftShift");
			Assert.Equal(1, TeellaSmilies);
			Assert.True(Until(() => kombat.transform.parent == p, 3));	// in her arms
			Assert.True(Until(() => TeellaSmilies == 2, 6));
			Assert.True(Until(() => !kombat.activeSelf, 10));	// dropped, gone with the ring
			Assert.False(tut.ring.activeSelf);
			// the last fight: a henchie joins (his name shown), the foes' spawner sends one out, slain with strikes
			Assert.True(Until(() => Drawn("names9"), 3));
			Assert.True((Ks.getHenchman().transform.position - (p.position + p.right * 4)).magnitude < 0.5f);	// at the player's right
			var started = new System.Collections.Generic.HashSet<GameObject>();
			var loaded = new System.Collections.Generic.HashSet<GameObject>();
			GameObject foe = null;
			Assert.True(Until(() =>
			{
				foreach (IxleniaAttack a in Object.FindObjectsOfType(typeof(IxleniaAttack)))	// the fighters' models (the henchie's, the ally's, the foe's), as the key would load them once started
					if (a.name.EndsWith("(Clone)") && !started.Add(a.gameObject) && loaded.Add(a.gameObject)) EngineHost.Send(a.gameObject, "loadMesh", null);
				return loaded.Count == 3 && (foe = GameObject.Find("Teella(Clone)"));
			}, 20));
			Assert.True(Drawn("tutorialPics4"));
			Assert.True(Until(() =>
			{
				if (foe && Time.frameCount % 50 == 0) { WalkTo(foe.transform.position, 0.3f); if (!((IxleniaControls)Player.GetComponent(typeof(IxleniaControls))).IsWeaponMounted()) Do("press F", "wait 1"); Do("press LeftControl"); }
				return !GameObject.Find("foeSpawner");
			}, 40));
			// the end scene: Dorbera raised, Teella's ghost (its name), the end music; the fade to white, the credits, Teella Live
			Assert.True(Until(() => Drawn("names10"), 20));
			Assert.True(Until(() => tut.rezFX.activeSelf, 20));	// on Teella's ghost's cast (its frames 30 and 50)
			Assert.True(Until(() => tut.EndMusic.activeSelf, 15));
			Assert.True(Until(() => Drawn("credits0"), 30));
			Assert.True(Drawn("loadingPic"));
			Assert.True(Until(() => Application.loadedLevelName == "mainmenu", 10));
			Assert.NotNull(GameObject.Find("tutorial").GetComponent(typeof(teellaliveTutorial)));
			Assert.DoesNotContain(EngineHost.LogLines(seen), l => l.StartsWith("Exception"));
		}

		[Fact]
		public void TheTeellaLiveTutorialIsPlayedToItsEndByDodgingTheLightningAndOutflyingTheSeeker()
		{
			GameObject player = TeellaLevel("mainmenu");
			var tut = (teellaliveTutorial)GameObject.Find("tutorial").GetComponent(typeof(teellaliveTutorial));
			Vector3 strike = tut.lightening[9].transform.position;	// the lightning's last strike, on a ledge
			// the cut-scene is 40 s of game time, but three of its waits are for an actor's animation frame (58 of 60, or a
			// wrap below 10: teellaliveTutorial.cs:718-746) as the engine's animation worker samples it every 10 ms of real
			// time; under load the worker is starved, the frames race ahead of it, and each window it misses costs the
			// actor's whole loop (2 s, 4 s at half speed): 80 s with a worker that gets to sample every 0.4 s
			TeellaPageCutSceneAndHints(150);
			Assert.Equal(strike + Vector3.up, player.transform.position);	// at the lightning's last strike
			Do("hold W", "wait 2", "release W", "frames 2");	// forward, out of the strike's reach
			Assert.Equal(1, TeellaSmilies);
			Until(() => TeellaSmilies >= 2, 4);
			Assert.Equal(2, TeellaSmilies);	// the strike missed
			Assert.True(Until(() => Drawn("fullScreenTutorialPics2"), 20, 5));	// Teella falls; the next lesson's hint
			Do("wait 1.1", "click 928 670", "wait 1.1");
			Assert.True(Drawn("fullScreenTutorialPics3"));
			Do("click 928 670", "frames 2");
			Assert.False(Drawn("fullScreenTutorialPics3"));
			// the seeker comes through the portal gate (the hint's shot); the player stands at the repellers' foot, facing it
			Vector3 foot = tut.firstRepeller.transform.position + Vector3.up;
			Assert.True(Until(() => (player.transform.position - foot).magnitude < 0.1f, 10, 5));
			Assert.True(tut.portalGate.activeSelf);
			Do("wait 1.5", "hold W", "wait 1", "hold Space", "frames 10", "release Space");	// into the repeller ahead, which throws the player up past the seeker
			Assert.True(Until(() => player.transform.position.y > 100, 6));
			Do("release W");
			Assert.Equal(2, TeellaSmilies);	// past the heights 65 and 85
			Assert.True(Until(() => Drawn("nameImages1"), 5));	// the end scene: Teella falls
			Assert.True(Until(() => Drawn("fullScreenTutorialPics4"), 10, 5));	// the last pages
			Assert.Equal(tut.teella.transform.position + Vector3.up, player.transform.position);	// where Teella fell, on the ground
			Do("wait 1.1", "click 928 670", "wait 1.1");
			Assert.True(Drawn("fullScreenTutorialPics5"));
			Do("click 928 670", "frames 2");
			Assert.True(Drawn("tutorialPicsB2"));	// the tutorial's end, its last picture (grown, then in its corner): no level follows
			Assert.True(Until(() => Drawn("tutorialPics2"), 5));
			Assert.Equal("mainmenu", Application.loadedLevelName);
		}
	}
}
