// The look and sound of the world: the levels' scenery scripts and actors, music and sounds, effects that come and go, the
// day's light, what is hidden far from the player, and the shaders, textures and lights other scripts set, in the example's levels (example/Effects.cs, Quests.cs) and
// reached as a player reaches them. The renderer is not rebuilt: a test sees the state it keeps.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests
{
	public class LookTests : GameTest
	{
		static GameObject Find(string name) { return GameObject.Find(name); }

		[Fact]
		public void TheSceneryMovesAsItsScriptsSay()
		{
			IntoStory("lookSpawn");
			Renderer bubble = Find("bubble").renderer, water = Find("water").renderer, torch = Find("torch").renderer, neon = Find("neon").renderer;
			Transform spin = Find("windmill").transform, wing = Find("wing").transform, sign = Find("sign").transform;
			float turned = spin.eulerAngles.y, wingMin = 0, wingMax = 0, small = 9, big = 0;
			int toggles = 0;
			string flames = "";
			for (int f = 1; f <= 100; f++)
			{
				bool shown = neon.enabled;
				Do("frames 1");
				if (neon.enabled != shown) toggles++;
				Texture tex = torch.material.mainTexture;
				if (tex && !flames.EndsWith(tex.name.Substring(5))) flames += tex.name.Substring(5);	// torch0, torch1 …
				float z = wing.localEulerAngles.z;
				z = z > 180 ? z - 360 : z;
				wingMin = Math.Min(wingMin, z); wingMax = Math.Max(wingMax, z);
				small = Math.Min(small, bubble.transform.localScale.x); big = Math.Max(big, bubble.transform.localScale.x);
			}
			Assert.Equal(200f, Mathf.Repeat(spin.eulerAngles.y - turned, 360), 1);	// 100 steps of 2 degrees
			Assert.True(small < 1.05f && big > 1.95f, small + " " + big);	// the bubble grows to its end scale and back
			Assert.Equal(Mathf.Repeat(Time.time * 0.25f, 1), Mathf.Repeat(water.material.mainTextureOffset.x, 1), 2);	// the water flows a quarter a second
			Assert.InRange(flames.Length, 7, 9);	// the torch's flames, a quarter of a second each, in turn
			Assert.Contains(flames, "0120120120120");
			Assert.InRange(wingMax, 30f, 34f);	// the wing beats between its angles, both ways
			Assert.InRange(wingMin, -34f, -30f);
			Assert.Equal(-1f, Vector3.Dot(sign.forward, Find("Player_Camera").transform.forward), 3);	// the sign faces the camera
			Assert.InRange(toggles, 3, 7);	// the neon flickers on and off every 0.3 to 0.5 s
		}

		[Fact]
		public void TheFirstLevelsLampAndBulbPulseBetweenTheirBounds()
		{
			IntoStory();
			Light lamp = Find("lamp").light;
			Renderer bulb = Find("bulb").renderer;
			float lampTop = 0, lampLow = 9, glowTop = 0, glowLow = 1;
			for (int f = 0; f < 450; f++)	// 9 s
			{
				Do("frames 1");
				lampTop = Math.Max(lampTop, lamp.intensity);
				if (lampTop > 1.9f) lampLow = Math.Min(lampLow, lamp.intensity);	// on its way down
				float g = bulb.material.GetColor("_TintColor").b;
				if (glowLow < 0.1f) glowTop = Math.Max(glowTop, g);	// on its way up
				glowLow = Math.Min(glowLow, g);
			}
			Assert.InRange(lampTop, 1.9f, 1.92f);	// the light up to its top and down to its bottom
			Assert.InRange(lampLow, 0.28f, 0.3f);
			Assert.InRange(glowTop, 0.3f, 0.35f);	// the bulb's glow from its material's down past its bottom, then up to its top
			Assert.True(glowLow < 0.1f, glowLow + "");
		}

		[Fact]
		public void AStruckVaseBreaksAndLeavesItsShardsAndRubble()
		{
			IntoStory("lookSpawn");
			GameObject vase = Find("vase");
			GameObject[] pieces = ((activateOnDisable)vase.GetComponent(typeof(activateOnDisable))).objs;	// its shards and rubble
			Do("wait 1");
			Assert.False(pieces[0].activeSelf || pieces[1].activeSelf);	// hidden while the vase stands
			Do("press F");
			Assert.True(Until(() => ((IxleniaControls)Player.GetComponent(typeof(IxleniaControls))).overRideAni == KWASEngine.KE_ANIMATIONINDEX.KE_NONE, 8));	// drawn
			Do("press Alpha1");	// the action bar's first strike
			Assert.True(Until(() => !vase, 8));
			Assert.True(pieces[0].activeSelf && pieces[1].activeSelf);
		}

		[Fact]
		public void TheLevelsMusicComesBackAfterItsPauseTheWindLoopsAndStepsAreHeard()
		{
			IntoStory();
			AudioSource music = Find("levelMusic").audio, wind = Find("wind").audio;	// the level's music (a second long)
			var starts = new List<float>();
			bool was = false;
			Func<bool> listen = () => { if (music.isPlaying && !was) starts.Add(Time.time); was = music.isPlaying; return starts.Count > 1; };
			bool stepped = false;
			Do("hold W");
			for (int f = 1; f <= 150; f++)
			{
				Do("frames 1");
				foreach (AudioSource a in Object.FindObjectsOfType(typeof(AudioSource))) stepped |= a.isPlaying && a.clip && a.clip.name == "footStepSound";
				listen();
			}
			Do("release W");
			Assert.True(Until(listen, 20));
			Assert.Equal(10f, starts[1] - starts[0], 1);	// it ended; found silent 5 s later, it plays again after its delay
			Assert.True(stepped);	// the stride's footfall
			Assert.True(wind.isPlaying && wind.loop);
			Assert.Equal(0.3f, wind.volume);
			Assert.Equal(0.4f, wind.maxVolume);
		}

		static bool On(string part) { return Find("inn").transform.Find(part).gameObject.activeSelf; }

		[Fact]
		public void WhatIsFarFromThePlayerIsHiddenAndShownAgainAsHeComesNear()
		{
			IntoStory("lookSpawn");
			Renderer tower = Find("farTower").renderer, grass = Find("grass").renderer;
			Do("wait 7");	// the camera takes stock 6 s after the level starts
			Assert.False(tower.enabled || grass.enabled);
			Assert.True(On("outside") && !On("inside"));
			Do("hold W", "wait 3", "release W", "wait 2");	// 6 m nearer
			Assert.True(tower.enabled && grass.enabled);
			Assert.True(On("inside"));
		}

		[Fact]
		public void IndoorsTheHourStaysAndOutdoorsTheSunTurnsWithItAndAtDuskGoesOutAsTheLampAndMoonComeOn()
		{
			IntoStory();
			var inside = (GameTime)Find("Directional Sun Light").GetComponent(typeof(GameTime));
			float hour = Ks.timeOfDay;
			Do("wait 2");
			Assert.False(inside.enabled);
			Assert.Equal(hour, Ks.timeOfDay);	// the hour does not pass indoors
			Assert.True(inside.light.enabled);	// it is eleven
			Assert.Same(inside.daySkyBox, RenderSettings.skybox);

			ThroughTheDoor();	// out of the house, running
			Do("press R");
			Assert.Equal("forest", Application.loadedLevelName);
			var day = (GameTime)Find("Directional Sun Light").GetComponent(typeof(GameTime));
			GameObject lamp = Find("streetLamp").transform.Find("lampLight").gameObject, moon = day.moons[0];
			Assert.True(Until(() => Ks.timeOfDay >= 179, 15));	// a degree a second
			Do("frames 1");
			Transform sun = day.transform;
			Assert.Equal(1f, Vector3.Dot(sun.forward, Quaternion.Euler(179, 0, 0) * Vector3.forward), 4);
			Assert.True(day.light.enabled && !moon.activeSelf);
			Assert.False(lamp.activeSelf && ((Behaviour)lamp.GetComponent(typeof(LensFlare))).enabled);
			Do("wait 2");
			Assert.Equal(181f, Ks.timeOfDay);
			Assert.Equal(1f, Vector3.Dot(sun.forward, Quaternion.Euler(181, 0, 0) * Vector3.forward), 4);
			Assert.False(day.light.enabled);
			Assert.True(lamp.activeSelf && ((Behaviour)lamp.GetComponent(typeof(LensFlare))).enabled && moon.activeSelf);
			Assert.Same(day.nightSkyBox, RenderSettings.skybox);
			Assert.Equal(new Color(0, 0, 0.2f, 0.4f), RenderSettings.ambientLight);
		}

		class AmbientSpy : MonoBehaviour { public Color seen = Color.clear; void OnPreRender() { seen = RenderSettings.ambientLight; } }

		[Fact]
		public void ADraggedItemIsShownInWhiteLightAndTheLevelsLightComesBack()
		{
			IntoStory();
			Pile();
			Do("press I", "frames 2");
			var spy = (AmbientSpy)Find("InventoryDragCam").AddComponent(typeof(AmbientSpy));
			Color dusk = new Color(0.2f, 0.2f, 0.3f, 1);
			RenderSettings.ambientLight = dusk;
			Do("move 416 224", "hold Mouse0", "frames 1", "move 600 400", "frames 2");	// an item taken from its cell
			Assert.Equal(Color.white, spy.seen);
			Assert.Equal(dusk, RenderSettings.ambientLight);	// the level's light after the drawing
		}

		[Fact]
		public void TheBarrelTakesTheToonShadersInItsOwnColour()
		{
			IntoStory();
			Material[] m = Find("barrel").renderer.sharedMaterials;
			Assert.Equal(new[] { "Toon/Basic", "Toon/Cutout", "Toon/Transparent", "Bumped Specular" }, Array.ConvertAll(m, x => x.shader.name));
			Assert.Equal(new Color(0.8f, 0.1f, 0.1f, 1), m[1].color);	// its own colour; the cut-out solid, the see-through faint
			Assert.Equal(new Color(0.8f, 0.1f, 0.1f, 0.6f), m[2].color);
			Assert.Same(((TextureTracker)Ks.GetComponent(typeof(TextureTracker))).toonCube, m[0].GetTexture("_ToonShade"));
			Assert.Equal(Color.white, m[3].color);	// a shader not replaced keeps its colour
		}

		// Into the backstage behind the looks' corner, where the stage sends out its two rockers once it has seen the player
		GameObject[] Rockers()
		{
			IntoStory("lookSpawn");
			WalkTo(Example.Scenes.LooksAt + new Vector3(0, 0, -12), 1);
			GameObject[] rockers = null;
			Assert.True(Until(() => (rockers = GameObject.FindGameObjectsWithTag("Enemy").Where(e => (e.transform.position - Example.Scenes.LooksAt).magnitude < 30).ToArray()).Length == 2, 20));
			Do("frames 1");	// their Start run
			foreach (GameObject r in rockers) EngineHost.Send(r, "loadMesh", null);	// their models, as the key would load them
			Do("frames 2");
			return rockers;
		}

		[Fact]
		public void SpawnedTwinsPackTheirTexturesOnceAndShareThem()
		{
			GameObject[] twins = Rockers();
			Material[] first = twins[0].renderer.sharedMaterials, second = twins[1].renderer.sharedMaterials;
			Assert.Single(first);	// the skin and the cloth, of one shader, in one material
			Assert.Same(first[0], second[0]);
			var atlas = (Texture2D)first[0].mainTexture;
			Assert.Equal(Color.red, atlas.GetPixel(0, 0));	// both textures in it, side by side
			Assert.Equal(Color.blue, atlas.GetPixel(atlas.width - 1, 0));
		}

		static bool Emits(GameObject go) { return ((ParticleEmitter)go.GetComponent(typeof(ParticleEmitter))).emit; }

		[Fact]
		public void ARockersGuitarSendsOutItsSoundWaveWhoseParticlesFadeAndGo()
		{
			Rockers();
			GameObject guitar = null;
			for (int i = 0; i < 12 && !guitar; i++)	// now and then, as he strikes; between tries the player steps back to where their blows pushed him from
			{
				WalkTo(Example.Scenes.LooksAt + new Vector3(0, 0, -12), 1);
				Until(() => { GameObject g = Find("sonicGuitar(Clone)"); if (g && !g.transform.Find("soundWave").gameObject.activeInHierarchy) guitar = g; return guitar; }, 30);
			}
			Assert.True(guitar);
			Renderer weapon = guitar.transform.parent.Find("weapon").renderer;
			GameObject wave = guitar.transform.Find("soundWave").gameObject, ring = wave.transform.Find("ring").gameObject, dust = wave.transform.Find("dust").gameObject;
			Assert.False(wave.activeInHierarchy);
			Assert.True(Until(() => wave.activeInHierarchy, 1));	// the wave goes out, its particles left where they are
			float went = Time.time;
			Assert.True(ring.transform.parent == null && dust.transform.parent == null);
			Assert.False(weapon.enabled);	// his own weapon put away while he plays
			Assert.False(wave.audio.isPlaying);
			Assert.True(Until(() => wave.audio.isPlaying, 0.5f));	// then the boom
			Until(() => Time.time > went + 0.65f, 1);
			Assert.False(Emits(ring));
			Assert.True(Emits(dust));
			Until(() => Time.time > went + 0.9f, 1);
			Assert.False(Emits(dust));	// at 0.8 of its time out at the latest
			Until(() => Time.time > went + 1.1f, 1);
			Assert.True(ring == null && dust == null);
			Assert.True(Until(() => guitar == null && weapon.enabled, 3));	// and the guitar gone, his weapon back
		}

		[Fact]
		public void InTheDemoASceneryActorPlaysItsAnimationAndCarriesItsLanternInItsHand()
		{
			ToDemoMenu();	// the demo, its menu, Play
			Do("move 150 590", "click 150 590", "frames 2");
			Assert.Equal("kreation", Application.loadedLevelName);
			var bearer = (KWASAni)Find("lanternBearer").GetComponent(typeof(KWASAni));
			Transform lantern = bearer.transform.Find("lantern");
			int frame = bearer.getCurrentFrame();
			Do("wait 0.5");
			Assert.Equal(0, bearer.getAniIdx());	// its animation, played on
			Assert.NotEqual(frame, bearer.getCurrentFrame());
			var at = new Vector3[1];
			bearer.getDorberaNodeInfo(bearer.getNodeIdx("r_hand"), at, new Quaternion[1]);
			Assert.Equal(at[0], lantern.localPosition);	// the lantern where the hand is, not where it was laid
			Assert.NotEqual(new Vector3(0.3f, 1.2f, 0.4f), lantern.localPosition);
		}

		[Fact]
		public void TheManagedReaderSkinsTeellasMeshWithItsRootAnimation()
		{
			// the model's files (the art is missing): one bone, one vertex on it a metre out, and a quarter turn of the bone
			Example.Scenes.Write("Assets/kmf/ixlenias/teella/teella.kmf", w =>
			{
				foreach (int i in new[] { 1, 1, 0, 1, 1, 1, 0, -1 }) w.Write(i);	// skin mesh, no material, a name, a node, a mesh; node 0
				foreach (float f in new[] { 0f, 0, 0, 1, 0, 0, 0 }) w.Write(f);
				Example.Scenes.Name(w, "bone");
				foreach (int i in new[] { 0, 1, 0, 1, 1, 1 }) w.Write(i);	// no primitives, 1 vertex, no indices, 1 node, 1 weight, 1 transform
				foreach (float f in new[] { 1f, 0, 0, 1, 0, 0, 0, 0 }) w.Write(f);	// vertex, normal, uv
				for (int i = 0; i < 16; i++) w.Write(i % 5 == 0 ? 1f : 0);
				w.Write(0); w.Write(0); w.Write(0); w.Write(1f);	// node 0; bone 0, vertex 0, weight 1
			});
			Example.Scenes.Write("Assets/kmf/ixlenias/animations/female/root.kaf", w =>
			{
				foreach (int i in new[] { 1, 1, 1, 2, 0, 0, 0, 0 }) w.Write(i);
				Example.Scenes.Name(w, "bone");
				foreach (short q in new short[] { 0, 0, 0, 32767, 0, 23170, 0, 23170 }) w.Write(q);	// still, then a quarter turn
				Example.Scenes.Name(w, "a"); w.Write(0u); w.Write(2); w.Write(0.1f); w.Write(0); w.Write(0); w.Write(0);
				w.Write(true); w.Write(false); w.Write(false);
			});
			int log = EngineHost.LogCount;
			ToAnimDev();
			MeshFilter teella = (MeshFilter)Find("teella").GetComponent(typeof(MeshFilter));
			Do("wait 0.5");
			Assert.Contains("LoadAnimation HURRA!!", EngineHost.LogLines(log));
			Vector3 v = teella.sharedMesh.vertices[0];
			Assert.True(Mathf.Abs(v.x) < 0.01f && Mathf.Abs(v.magnitude - 1) < 0.01f, v.ToString());	// turned a quarter about the model's up
		}
	}
}
