// The tutorials after the title's (example/Tutorials.cs), each in the level the previous tutorial's exit loads. The job:
// the full-screen page and its button, the intro cut-scene, the first lesson's hint pages and step, the step done as a
// player does it.
using System;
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
			Do("wait 6", "click play", "wait 2", "press Space", "frames 2", "click English", "wait 1.2");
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

		[Fact]
		public void TheKreiTutorialShowsItsPageThenItsFirstLessonWhoseStepAdvances()
		{
			IntoTutorial("krystal_kavern");
			KreiOgrePageThenHints();
			Assert.True(GameObject.Find("ring").activeSelf);
			GameObject skeleton = GameObject.Find("skeleton");
			Assert.True(skeleton.activeSelf);	// the bones thrown have become a skeleton
			// the step: a damage skribe from the action bar, the weapon drawn (on a step towards the skeleton: drawn after a
			// long stand it is put away at once), a strike that hurts it
			Vector3 at = skeleton.transform.position; at.y = Player.transform.position.y;
			Player.transform.LookAt(at);
			Do("press F3", "hold W", "frames 5", "release W", "press F");
			Assert.True(Until(() => ((IxleniaControls)Player.GetComponent(typeof(IxleniaControls))).IsWeaponMounted(), 8));
			Assert.True(Until(() => { if (Time.frameCount % 50 == 0) Do("press Alpha1"); return Drawn("smilie"); }, 10));
			Assert.True(Until(() => Drawn("fullScreenTutorialPics2"), 5));	// the next lesson's hint page
		}

		[Fact]
		public void TheOgreTutorialShowsItsPageThenItsFirstLessonWhoseStepAdvances()
		{
			IntoTutorial("cathedral_LOD");
			KreiOgrePageThenHints();
			Assert.True(GameObject.Find("ring0").activeSelf);
			Assert.True(GameObject.Find("deathKnight").activeSelf);	// the knight in the ring
			Assert.True(((IxleniaControls)Player.GetComponent(typeof(IxleniaControls))).IsWeaponMounted());	// the weapon drawn for the lesson
			// the step: combos 1 and 2, each strike keyed again once the strike meter shows its second fill
			bool smiled = false;
			Assert.True(Until(() =>
			{
				if (!Drawn("meleeBG") || (Drawn("meleeFills1") && !Drawn("meleeFills2"))) Do("press Alpha1");
				smiled |= Drawn("smilie");	// a part of the step done
				return Drawn("fullScreenTutorialPics2");	// the next lesson's hint page
			}, 15));
			Assert.True(smiled);
		}
	}
}
