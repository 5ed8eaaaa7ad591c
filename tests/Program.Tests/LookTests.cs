// The look and sound of the world: a level's effect scripts, music and sounds, the day's light, what is hidden far from
// the player, and the models and textures other scripts set up; each put into a level as its scene would hold it and
// reached as the game reaches it. The renderer is not rebuilt: a test sees the state it keeps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Example;
using UnityEngine;
using Xunit;
using Ani = KWASEngine.KE_ANIMATIONINDEX;
using Object = UnityEngine.Object;

namespace Program.Tests
{
	public class LookTests : GameTest
	{
		static object F(object o, string field) { return o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o); }

		// An object of the level with a model (a material of that shader) and the component, set as the scene holds it.
		static T Put<T>(string name, Vector3 at, Action<T> set = null, string shader = "Diffuse") where T : Component
		{
			var go = new GameObject(name);
			go.transform.position = at;
			go.AddComponent(typeof(MeshFilter));
			((Renderer)go.AddComponent(typeof(MeshRenderer))).sharedMaterial = new Material(Shader.Find(shader)) { name = name };
			var c = (T)go.AddComponent(typeof(T));
			if (set != null) set(c);
			return c;
		}
		static Texture2D[] Textures(string name, int n) { var t = new Texture2D[n]; for (int i = 0; i < n; i++) t[i] = new Texture2D(4, 4) { name = name + i }; return t; }

		[Fact]
		public void TheAnimatorsMoveWhatTheirNamesSayOverTime()
		{
			IntoStory();
			RotateObject spin = null, late = null;
			ScaleObject grow = null, hidden = null;
			UVAnimator water = null, off = null;
			TextureAnimator flip = null;
			ShieldUvAnimation shield = null;
			flap wing = null;
			billBoard sign = null, tree = null;
			TimedMeshRendererOnOff flicker = null;
			Vector3 me = Player.transform.position;
			EngineHost.Layout(() =>
			{
				spin = Put<RotateObject>("windmill", Vector3.zero, r => r.rot = new Vector3(0, 2, 0));	// degrees a physics step
				late = Put<RotateObject>("gate", Vector3.zero, r => { r.rot = new Vector3(0, 2, 0); r.startDelay = 5; });
				grow = Put<ScaleObject>("bubble", Vector3.zero, s => { s.startScale = Vector3.one; s.endScale = 2 * Vector3.one; s.scaleSpeed = 0.1f; });
				hidden = Put<ScaleObject>("hiddenBubble", Vector3.zero, s => { s.startScale = Vector3.one; s.endScale = 2 * Vector3.one; s.scaleSpeed = 0.1f; s.renderer.enabled = false; });
				water = Put<UVAnimator>("water", Vector3.zero, u => u.scrollSpeedY = 0);
				off = Put<UVAnimator>("offWater", Vector3.zero, u => u.renderer.enabled = false);
				flip = Put<TextureAnimator>("torch", Vector3.zero, t => { t.textures = Textures("torch", 3); t.delay = 0.25f; t.loopIt = true; });
				shield = Put<ShieldUvAnimation>("shield", Vector3.zero, s => s.iSpeed = 0.4f);
				wing = Put<flap>("wing", Vector3.zero, f => { f.speed = 2; f.minAngle = 30; f.maxAngle = 330; });
				sign = Put<billBoard>("sign", new Vector3(3, 0, 5));
				tree = Put<billBoard>("tree", new Vector3(-3, -4, 5), b => b.faceYonly = true);
				flicker = Put<TimedMeshRendererOnOff>("neon", Vector3.zero, t => { t.minTimeDelay = 0.3f; t.maxTimeDelay = 0.2f; });
			});
			float wingMin = 0, wingMax = 0;
			int toggles = 0;
			string frames = "";
			for (int f = 1; f <= 100; f++)
			{
				bool shown = flicker.renderer.enabled;
				Do("frames 1");
				if (flicker.renderer.enabled != shown) toggles++;
				float z = wing.transform.localEulerAngles.z;
				z = z > 180 ? z - 360 : z;
				wingMin = Math.Min(wingMin, z); wingMax = Math.Max(wingMax, z);
				if (f % 13 == 7 && f > 7) frames += flip.renderer.material.mainTexture.name + " ";	// mid-way between changes
				if (f == 10) Assert.Equal(2f, grow.transform.localScale.x, 2);	// grown to its end scale,
				if (f == 15) Assert.Equal(1.5f, grow.transform.localScale.y, 2);	// and on its way back
			}
			Assert.Equal(200f, spin.transform.eulerAngles.y, 1);	// 100 steps of 2 degrees
			Assert.Equal(0f, late.transform.eulerAngles.y);	// not yet: it starts after 5 s
			Assert.Equal(Vector3.one, hidden.transform.localScale);	// not while unseen
			Assert.Equal(Time.time * 0.25f, water.renderer.material.mainTextureOffset.x, 3);
			Assert.Equal(Vector2.zero, off.renderer.material.mainTextureOffset);
			Assert.Equal("torch1 torch2 torch0 torch1 torch2 torch0 torch1 ", frames);
			Assert.Equal(0.8f, ((Dictionary<string, float>)F(shield.renderer.material, "floats"))["_Offset"], 2);	// 2 s at 0.4 a second, from 0 to 1 again
			Assert.InRange(wingMax, 30f, 34f);	// between its angles, both ways
			Assert.InRange(wingMin, -34f, -30f);
			Transform cam = GameObject.Find("Player_Camera").transform;
			Assert.Equal(-1f, Vector3.Dot(sign.transform.forward, cam.forward), 3);	// facing the camera
			Vector3 toCam = cam.position - tree.transform.position;
			toCam.y = 0;
			Assert.Equal(1f, Vector3.Dot(tree.transform.forward, toCam.normalized), 3);	// upright, turned to the camera
			Assert.InRange(toggles, 3, 7);	// on and off every 0.3 to 0.5 s

			// a spawner's sequence: the actor plays each animation for its time
			var kc = (IxleniaControls)Player.GetComponent(typeof(IxleniaControls));
			SpawnerAnimation seq = null, broken = null;
			EngineHost.Layout(() =>
			{
				seq = Put<SpawnerAnimation>("spawnPoint", me, a => { a.aniIndex = new[] { Ani.KE_magicroot, Ani.KE_magiccast }; a.aniDurationTime = new[] { 0.5f, 0.5f }; });
				broken = Put<SpawnerAnimation>("brokenSpawnPoint", me, a => { a.aniIndex = new[] { Ani.KE_root5 }; a.aniDurationTime = new[] { 0.5f, 0.5f }; });
			});
			broken.playSequence(Player);	// a time for each animation, or nothing
			Assert.Equal(Ani.KE_NONE, kc.overRideAni);
			seq.playSequence(Player);
			Do("wait 0.3");
			Assert.Equal(Ani.KE_magicroot, kc.overRideAni);
			Do("wait 0.5");
			Assert.Equal(Ani.KE_magiccast, kc.overRideAni);
		}

		[Fact]
		public void TheFirstLevelsLampAndBulbPulseBetweenTheirBounds()
		{
			IntoStory();
			Light lamp = GameObject.Find("lamp").light;
			Renderer bulb = GameObject.Find("bulb").renderer;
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

		// A particle effect that stops emitting after its time and is gone after its time out.
		static GameObject Puff(string name, Transform parent, float stop)
		{
			var go = new GameObject(name, typeof(ParticleEmitter), typeof(TimedDeleteParticle));
			((TimedDeleteParticle)go.GetComponent(typeof(TimedDeleteParticle))).stopEmitterTime = stop;	// gone after 1 s
			go.transform.parent = parent;
			return go;
		}

		static bool Emits(GameObject go) { return ((ParticleEmitter)go.GetComponent(typeof(ParticleEmitter))).emit; }

		[Fact]
		public void TimedEffectsComeAndGoAndHiddenPartsShowWhenTheirHolderGoes()
		{
			IntoStory();
			GameObject boom = EngineHost.Prefab("sonicGuitar", go =>
			{
				var wave = new GameObject("soundWave", typeof(AudioSource));
				wave.audio.clip = new AudioClip { name = "boom" };
				wave.audio.playOnAwake = false;
				wave.transform.parent = go.transform;
				Puff("ring", wave.transform, 0.5f);
				Puff("dust", wave.transform, 2);	// stops at 0.8 of its time out at the latest
				wave.SetActive(false);
				((sonicguitar)go.AddComponent(typeof(sonicguitar))).soundWaveFX = wave;
			});
			var guitar = (GameObject)Object.Instantiate(boom);
			GameObject soundWave = guitar.transform.Find("soundWave").gameObject, ring = soundWave.transform.Find("ring").gameObject, dust = soundWave.transform.Find("dust").gameObject;
			Do("wait 0.1");
			Assert.False(soundWave.activeInHierarchy);
			Do("wait 0.15");
			Assert.True(soundWave.activeInHierarchy);	// the wave goes out, its particles left where they are
			Assert.True(ring.transform.parent == null && dust.transform.parent == null);
			Assert.False(soundWave.audio.isPlaying);
			Do("wait 0.2");
			Assert.True(soundWave.audio.isPlaying);	// then the boom
			Do("wait 0.3");
			Assert.False(Emits(ring));
			Assert.True(Emits(dust));
			Do("wait 0.3");
			Assert.False(Emits(dust));
			Do("wait 0.3");
			Assert.True(ring == null && dust == null);

			GameObject shards = null, rubble = null;
			activateOnDisable pot = null;
			destroyIfNotExists withFriend = null, alone = null;
			EngineHost.Layout(() =>
			{
				shards = new GameObject("shards");
				rubble = new GameObject("rubble");
				pot = Put<activateOnDisable>("pot", Vector3.zero, a => a.objs = new[] { shards, null, rubble });
				withFriend = Put<destroyIfNotExists>("friendsLight", Vector3.zero, d => d.myfriend = pot.gameObject);
				alone = Put<destroyIfNotExists>("lonelyLight", Vector3.zero);
			});
			Do("frames 2");
			Assert.False(shards.activeSelf || rubble.activeSelf);	// hidden while the pot stands
			Assert.True(withFriend && !alone);
			pot.gameObject.SetActive(false);
			Assert.True(shards.activeSelf && rubble.activeSelf);
		}

		static void Hear(HashSet<AudioSource> heard, string clip) { foreach (AudioSource a in Object.FindObjectsOfType(typeof(AudioSource))) if (a.clip && a.clip.name == clip) heard.Add(a); }

		[Fact]
		public void TheLevelsMusicComesBackAfterItsPauseTheAmbienceLoopsAndPoisonHurtsWithACryAtMostEvery5Seconds()
		{
			IntoStory();
			Do("wait 6");	// a character can be hurt 6 s after it came
			AudioSource music = GameObject.Find("levelMusic").audio, wind = null;	// the level's (a second long)
			var starts = new List<float>();
			bool was = false;
			Action listen = () => { if (music.isPlaying && !was) starts.Add(Time.time); was = music.isPlaying; };
			EngineHost.Layout(() =>
			{
				var ambient = Put<RandomAmbientSound>("wind", Vector3.zero, a => { a.volume = 0.3f; a.maxVolume = 0.4f; });
				wind = ambient.audio;
				wind.clip = new AudioClip { name = "windLoop" };
				((posionSpell)new GameObject("poison").AddComponent(typeof(posionSpell))).target = Player;	// 5 strikes, 2 s apart
			});
			var cries = new HashSet<AudioSource>();
			var ka = (IxleniaAttack)Player.GetComponent(typeof(IxleniaAttack));
			int health = ka.healthPoints;
			for (int f = 1; f <= 450; f++)
			{
				Do("frames 1");
				Hear(cries, "damageSnd");
				listen();
			}
			Assert.True(ka.healthPoints < health);
			Assert.Equal(2, cries.Count);	// at the first strike and at the fourth
			var steps = new HashSet<AudioSource>();
			Do("hold W");
			for (int f = 1; f <= 150; f++)
			{
				Do("frames 1");
				Hear(steps, "footStepSound");
				listen();
			}
			Do("release W");
			Until(() => { listen(); return starts.Count > 1; }, 12);
			Assert.Equal(10f, starts[1] - starts[0], 1);	// it ended; found silent 5 s later, it plays again after its delay
			Assert.NotEmpty(steps);	// the stride's footfall
			Assert.True(wind.isPlaying && wind.loop);
			Assert.Equal(0.3f, wind.volume);
			Assert.Equal(0.4f, wind.maxVolume);
		}

		// A model of the level on a layer: 11 and 14 the level's buildings, 18 and 19 its details.
		static Renderer Thing(string name, Vector3 at, int layer)
		{
			var go = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
			go.transform.position = at;
			go.layer = layer;
			return go.renderer;
		}
		static bool On(GameObject building, string part) { return building.transform.Find(part).gameObject.activeSelf; }

		[Fact]
		public void WhatIsFarFromThePlayerIsHiddenAndShownAgainAsHeComesNear()
		{
			IntoStory();
			Transform cam = GameObject.Find("Player_Camera").transform;
			Vector3 c = cam.position, p = Player.transform.position, ahead = Player.transform.forward;
			ahead.y = 0;
			Renderer castle = null, house = null, rock = null, grass = null, bush = null, statue = null, mob = null;
			GameObject inn = null, tower = null;
			EngineHost.Layout(() =>
			{
				castle = Thing("castle", c + ahead * 120, 11);
				house = Thing("house", c + ahead * 84, 11);
				rock = Thing("rock", c + ahead * 10, 11);
				grass = Thing("grass", c + ahead * 44, 18);
				bush = Thing("bush", c + ahead * 30, 19);
				statue = Thing("statue", c + ahead * 100, 0);	// not a layer drawDistance looks after
				mob = Thing("roamingMob", c + ahead * 54, 14);
				foreach (string b in new[] { "inn", "tower" })
				{
					GameObject go = Put<buildingPerformance>(b, p + ahead * (b == "inn" ? 54 : 120)).gameObject;
					new GameObject("inside").transform.parent = go.transform;
					new GameObject("outside").transform.parent = go.transform;
					if (b == "inn") inn = go; else tower = go;
				}
			});
			Do("wait 7");	// the camera takes stock 6 s after the level starts
			Assert.False(house.enabled || grass.enabled || mob.gameObject.activeSelf);
			Assert.True(rock.enabled && bush.enabled && statue.enabled);
			Assert.True(On(inn, "outside") && !On(inn, "inside"));
			Assert.False(On(tower, "outside") || On(tower, "inside"));
			Do("hold W", "wait 3", "release W", "wait 2");	// 6 m nearer
			Assert.True(house.enabled && grass.enabled && mob.gameObject.activeSelf);
			Assert.True(On(inn, "inside"));
			Assert.False(castle.enabled);
			((Behaviour)cam.GetComponent(typeof(drawDistance))).enabled = false;	// switched off, it shows everything
			Assert.True(castle.enabled);
		}

		[Fact]
		public void IndoorsItStaysElevenAndOutdoorsTheSunTurnsWithTheHourAndAtDuskGoesOutAsLampsAndMoonsComeOn()
		{
			GameTime day = null;
			GameObject moon = null;
			LensFlare lamp = null;
			Action<string> load = EngineHost.SceneLoader;
			EngineHost.SceneLoader = level =>
			{
				load(level);
				if (level != "forest") return;
				day = (GameTime)GameObject.Find("Directional Sun Light").GetComponent(typeof(GameTime));
				day.Ambient_Night = new Color(0, 0, 0.5f, 1);
				day.moons = new[] { moon = new GameObject("moon") };
				lamp = (LensFlare)new GameObject("streetLamp").AddComponent(typeof(LensFlare));
			};
			IntoStory();
			var inside = (GameTime)GameObject.Find("Directional Sun Light").GetComponent(typeof(GameTime));
			Ks.timeOfDay = 200;
			Do("wait 2");
			Assert.False(inside.enabled);
			Assert.Equal(200f, Ks.timeOfDay);	// the hour does not pass indoors
			Assert.True(inside.light.enabled);	// it is eleven
			Assert.Same(inside.daySkyBox, RenderSettings.skybox);

			Ks.timeOfDay = 178;	// a degree a second: dusk at 180
			Ks.spawnPoint = "forestSpawn";
			Ks.LoadLevel("forest", null);
			for (int i = 0; i < 200 && Ks.timeOfDay < 179; i++) Do("frames 1");
			Do("frames 1");
			Transform sun = day.transform;
			Assert.Equal(1f, Vector3.Dot(sun.forward, Quaternion.Euler(179, 0, 0) * Vector3.forward), 4);
			Assert.True(day.light.enabled && !lamp.enabled && !moon.activeSelf);
			Do("wait 2");
			Assert.Equal(181f, Ks.timeOfDay);
			Assert.Equal(1f, Vector3.Dot(sun.forward, Quaternion.Euler(181, 0, 0) * Vector3.forward), 4);
			Assert.False(day.light.enabled);
			Assert.True(lamp.enabled && lamp.gameObject.activeSelf && moon.activeSelf);
			Assert.Same(day.nightSkyBox, RenderSettings.skybox);
			Assert.Equal(new Color(0, 0, 0.2f, 0.4f), RenderSettings.ambientLight);
		}

		// A weapon with its trail markers (children "start" and "end", and "start2"/"end2" for a second trail).
		static MotionTrails Blade(string name, params string[] markers)
		{
			MotionTrails t = Put<MotionTrails>(name, new Vector3(0, 1, 0), m => m.mat = new Material(Shader.Find("Particles/Additive")));
			for (int i = 0; i < markers.Length; i++)
			{
				var m = new GameObject(markers[i]).transform;
				m.parent = t.transform;
				m.localPosition = new Vector3(0, i % 2, 0);
			}
			return t;
		}
		static int[] Sections(object trails) { return (int[])((int[])F(trails, "trailCount")).Clone(); }	// the trail sections kept, per trail

		[Fact]
		public void TrailsFollowWhatMovesFastAndFadeWhenItStops()
		{
			Func<string, GameObject> scene = EngineHost.PrefabLoader;
			EngineHost.PrefabLoader = path =>
			{
				GameObject go = scene(path);
				if (go && go.GetComponent(typeof(IxleniaControls)))	// a character: it has body trails, started once the model is loaded (below)
					EngineHost.Layout(() => ((Behaviour)go.AddComponent(typeof(BodyTrails))).enabled = false);
				return go;
			};
			IntoStory();
			var body = (BodyTrails)Player.GetComponent(typeof(BodyTrails));
			Scenes.Art(body);
			body.enabled = true;	// its markers are the model's nodes, there once the key has let the model load
			int log = EngineHost.LogCount;
			MotionTrails sword = null, axe = null, sheathed = null;
			VolumeLight shaft = null;
			EngineHost.Layout(() =>
			{
				sword = Blade("sword", "start", "end");
				axe = Blade("axe", "start", "end", "start2", "end2");
				sheathed = Blade("sheathedSword", "start", "end");
				sheathed.renderer.enabled = false;
				Blade("brokenSword", "start");
				shaft = Put<VolumeLight>("lightShaft", Vector3.zero, v => { v.SubdivideU = v.SubdivideV = 2; v.LightDimensions = Vector3.one; v.LPDistance = 1; v.mat = new Material(Shader.Find("Particles/Additive")); });
			});
			Do("frames 1");
			Assert.Contains(EngineHost.LogLines(log), l => l.Contains("Missing END marker"));
			for (int f = 0; f < 50; f++)	// a swing: 5 m/s for a second
			{
				foreach (MotionTrails t in new[] { sword, axe, sheathed }) t.transform.position += new Vector3(0.1f, 0, 0);
				Do("frames 1");
			}
			int[] sections = Sections(sword), axeSections = Sections(axe);
			Do("hold W", "wait 0.5", "hold Space", "frames 10");	// a jump: the ears trail
			int[] bodyTrails = Sections(body);
			Do("release Space", "release W");
			foreach (GameObject go in new[] { sword.gameObject, axe.gameObject, Player, shaft.gameObject }) EngineHost.Send(go, "OnRenderObject", null);
			Do("wait 1");
			Assert.InRange(sections[0], 4, 6);	// a section every 0.8 m for the last 0.9 s
			Assert.Equal(0, sections[1]);
			Assert.Equal(sections[0], axeSections[1]);
			Assert.Equal(0, Sections(sheathed)[0]);	// not while it is not seen
			Assert.True(bodyTrails[0] > 0 && bodyTrails[1] > 0);
			Assert.Equal(0, bodyTrails[2] + bodyTrails[3] + bodyTrails[4] + bodyTrails[5]);
			Assert.Equal(0, Sections(sword)[0] + Sections(body)[0]);	// faded
			Assert.DoesNotContain(EngineHost.LogLines(log), l => l.Contains("Exception"));
		}

		class AmbientSpy : MonoBehaviour { public Color seen = Color.clear; void OnPreRender() { seen = RenderSettings.ambientLight; } }

		[Fact]
		public void ADraggedItemIsShownInWhiteLightAndTheLevelsLightComesBack()
		{
			IntoStory();
			Transform p = Player.transform;
			GameObject potion = null;
			EngineHost.Layout(() => potion = (GameObject)Object.Instantiate(Resources.Load("worldinventory/hpotion", typeof(GameObject)), p.position + p.forward * 2 + Vector3.up, Quaternion.identity));
			Vector3 at = GameObject.Find("Player_Camera").camera.WorldToScreenPoint(potion.transform.position);
			string click = (int)at.x + " " + (int)(UnityEngine.Screen.height - at.y);
			Do("move " + click, "wait 0.3", "click " + click, "wait 0.5", "press I", "frames 2");
			var spy = (AmbientSpy)GameObject.Find("InventoryDragCam").AddComponent(typeof(AmbientSpy));
			Color dusk = new Color(0.2f, 0.2f, 0.3f, 1);
			RenderSettings.ambientLight = dusk;
			Do("move 416 224", "hold Mouse0", "frames 1", "move 600 400", "frames 2");	// the potion taken from its cell
			Assert.Equal(Color.white, spy.seen);
			Assert.Equal(dusk, RenderSettings.ambientLight);	// the level's light after the drawing
		}

		[Fact]
		public void ModelsTakeTheToonShadersWithTheirBaseColourAndATextureIsRescaled()
		{
			IntoStory();
			var tt = (TextureTracker)Ks.GetComponent(typeof(TextureTracker));	// the toon shaders and the shaders they replace, as the scene holds them
			tt.replaceShaders = new[] { "Diffuse", "Clothing/Cutout/Diffuse", "Clothing/SeeThough/Diffuse" };
			tt.toonShader = Shader.Find("Toon/Basic"); tt.toonTransparentCutOutShader = Shader.Find("Toon/Cutout"); tt.toonTransparentShader = Shader.Find("Toon/Transparent");
			tt.toonCube = new Cubemap();
			Renderer barrel = null, crate = null;
			EngineHost.Layout(() =>
			{
				barrel = Put<Toonize>("barrel", Vector3.zero).renderer;
				barrel.sharedMaterials = Array.ConvertAll(new[] { "Diffuse", "Clothing/Cutout/Diffuse", "Clothing/SeeThough/Diffuse", "Bumped Specular" }, n => new Material(Shader.Find(n)));
				((IxleniaColour)barrel.gameObject.AddComponent(typeof(IxleniaColour))).baseMainColor = new Color(0.8f, 0.1f, 0.1f, 0.5f);
				crate = Put<Toonize>("crate", Vector3.zero).renderer;
			});
			Do("frames 1");
			Material[] m = barrel.sharedMaterials;
			Assert.Equal(new[] { "Toon/Basic", "Toon/Cutout", "Toon/Transparent", "Bumped Specular" }, Array.ConvertAll(m, x => x.shader.name));
			Assert.Equal(new Color(0.8f, 0.1f, 0.1f, 1), m[1].color);	// its own colour; the cut-out solid, the see-through faint
			Assert.Equal(new Color(0.8f, 0.1f, 0.1f, 0.6f), m[2].color);
			Assert.Same(tt.toonCube, m[0].GetTexture("_ToonShade"));
			Assert.Equal(Color.white, m[3].color);	// a shader not replaced keeps its colour
			Assert.Equal(Color.white * 0.5f, crate.sharedMaterial.color);	// without a colour of its own: grey

			var small = new Texture2D(2, 2, TextureFormat.RGB24, false) { name = "sign" };
			small.SetPixels(new[] { Color.red, Color.green, Color.blue, Color.white });
			var resize = (TextureResize)barrel.gameObject.AddComponent(typeof(TextureResize));
			Texture2D big = resize.newSize(small, 4, 4, false);
			Assert.Equal(4, big.width);
			Assert.Equal(Color.red, big.GetPixel(0, 0));	// the corners keep their colours
			Assert.Equal(Color.white, big.GetPixel(3, 3));
			small.Compress(true);	// a compressed texture cannot be read
			int log = EngineHost.LogCount;
			Assert.Null(resize.newSize(small, 4, 4, false));
			Assert.Contains(EngineHost.LogLines(log), l => l.Contains("Source invalid format: sign"));
		}

		// Lets KWASEngine's worker thread, which animates in real time, catch up with the game's time.
		void Settle() { System.Threading.Thread.Sleep(40); Do("frames 1"); }

		[Fact]
		public void InTheDemoASceneryActorPlaysItsAnimationsCarriesWhatIsMountedAndWearsItsArmour()
		{
			Func<string, GameObject> scene = EngineHost.PrefabLoader;
			EngineHost.PrefabLoader = path => !path.StartsWith("armour/") ? scene(path) : EngineHost.Prefab(path.Substring(7), go =>
			{
				var a = (armour)go.AddComponent(typeof(armour));	// an armour piece: its mount and its textures
				a.mountName = path.Contains("R1") ? "r_ear" : "l_ear";
				a.textures = Textures("cuff", 3);
				new GameObject("mesh", typeof(MeshFilter), typeof(MeshRenderer)).transform.parent = go.transform;
			});
			Application.LoadLevel("StartScreen_demo");
			EngineHost.Frame();
			Do("frames 2", "click English", "wait 1", "move 150 590", "click 150 590", "frames 2");
			Assert.Equal("kreation", Application.loadedLevelName);
			KWASAni keeper = null;
			GameObject lantern = null;
			EngineHost.Layout(() => keeper = Put<KWASAni>("keeper", new Vector3(0, 0, 5), a =>
			{
				a.kmfPath = a.kafPath = "keeper/";
				a.kmfFile = "keeper";
				a.kafFiles = new[] { "wave", "sit" };
				(lantern = new GameObject("lantern")).transform.parent = a.transform;
				a.mntObj = new[] { lantern };
				a.mntName = new[] { "r_hand" };
			}));
			Do("frames 2");
			Settle();
			Do("wait 0.5");
			Settle();
			Assert.InRange(keeper.getCurrentFrame(), 15, 59);	// the wave plays on from its start frame (10)
			keeper.setAnimation(1, false);
			keeper.setAnimation(2, false);	// it has no third
			Do("frames 2");
			Settle();
			Assert.Equal(1, keeper.getAniIdx());
			Assert.InRange(keeper.getCurrentFrame(), 0, 10);	// the sit from its start
			keeper.setDorberaNodeInfo(keeper.getNodeIdx("r_hand"), new[] { Quaternion.Euler(0, 90, 0) });
			keeper.setupArmour(2, new[] { 18, 18 }, new[] { new Vector4(2, 0, 0, 0), new Vector4(9, 0, 0, 0) });	// ear cuffs: the second colour, and one past the last
			Do("frames 2");
			Assert.Equal(90f, lantern.transform.localEulerAngles.y, 2);	// the lantern turns with the hand
			Assert.Equal("cuff1", keeper.transform.Find("earCuffR1/mesh").renderer.material.mainTexture.name);
			Assert.Equal("cuff2", keeper.transform.Find("earCuffL1/mesh").renderer.material.mainTexture.name);
		}

		static Texture2D Plain(string name, Color c) { var t = new Texture2D(4, 4) { name = name }; t.SetPixels(new Color[16].Select(x => c).ToArray()); return t; }

		[Fact]
		public void SpawnedTwinsPackTheirTexturesOnceAndShareThem()
		{
			IntoStory();
			GameObject twin = EngineHost.Prefab("Teella", go =>	// a character whose two materials of one shader the spawn packs into one
			{
				Mesh mesh = ((MeshFilter)go.AddComponent(typeof(MeshFilter))).mesh;
				mesh.vertices = new Vector3[4];
				mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
				mesh.subMeshCount = 2;
				mesh.SetTriangles(new[] { 0, 1, 2 }, 0);
				mesh.SetTriangles(new[] { 1, 3, 2 }, 1);
				((Renderer)go.AddComponent(typeof(MeshRenderer))).sharedMaterials = new[] { new Material(Shader.Find("Toon/Basic")) { mainTexture = Plain("skin", Color.red) }, new Material(Shader.Find("Toon/Basic")) { mainTexture = Plain("cloth", Color.blue) } };
				go.AddComponent(typeof(PackTexture));
			});
			GameObject[] spawns = new GameObject[3];
			for (int i = 0; i < 3; i++)	// as a spawner does (AISpawner.createAI)
			{
				spawns[i] = (GameObject)Object.Instantiate(twin);
				if (i == 2) Object.DestroyImmediate(spawns[i].GetComponent(typeof(PackTexture)));
				spawns[i].AddComponent(typeof(PackTextureStarter));
			}
			spawns[2].name = "Teella2";	// not a twin, and nothing to pack with
			Do("frames 2");
			Material[] first = spawns[0].renderer.sharedMaterials, second = spawns[1].renderer.sharedMaterials;
			Assert.Single(first);
			Assert.Same(first[0], second[0]);
			var atlas = (Texture2D)first[0].mainTexture;
			Assert.Equal(Color.red, atlas.GetPixel(0, 0));
			Assert.Equal(Color.blue, atlas.GetPixel(atlas.width - 1, 0));
			foreach (GameObject s in new[] { spawns[0], spawns[1] })
			{
				Mesh m = ((MeshFilter)s.GetComponent(typeof(MeshFilter))).mesh;
				Assert.Equal(1, m.subMeshCount);
				Assert.Equal(new Vector2(0.5f, 0), m.uv[1]);	// the cloth's corner in the atlas's right half
				Assert.Equal(new Vector2(1, 1), m.uv[3]);
			}
			Assert.Equal(2, spawns[2].renderer.sharedMaterials.Length);
		}

		static void Write(string path, Action<BinaryWriter> w) { Directory.CreateDirectory(Path.GetDirectoryName(path)); using (var b = new BinaryWriter(File.Create(path))) w(b); }
		static void Name(BinaryWriter w, string s) { w.Write(s.Length); w.Write(s.ToCharArray()); }

		[Fact]
		public void TheManagedReaderSkinsTeellasMeshWithItsRootAnimation()
		{
			// the model's files (the art is missing): one bone, one vertex on it a metre out, and a quarter turn of the bone
			Write("Assets/kmf/ixlenias/teella/teella.kmf", w =>
			{
				foreach (int i in new[] { 1, 1, 0, 1, 1, 1, 0, -1 }) w.Write(i);	// skin mesh, no material, a name, a node, a mesh; node 0
				foreach (float f in new[] { 0f, 0, 0, 1, 0, 0, 0 }) w.Write(f);
				Name(w, "bone");
				foreach (int i in new[] { 0, 1, 0, 1, 1, 1 }) w.Write(i);	// no primitives, 1 vertex, no indices, 1 node, 1 weight, 1 transform
				foreach (float f in new[] { 1f, 0, 0, 1, 0, 0, 0, 0 }) w.Write(f);	// vertex, normal, uv
				for (int i = 0; i < 16; i++) w.Write(i % 5 == 0 ? 1f : 0);
				w.Write(0); w.Write(0); w.Write(0); w.Write(1f);	// node 0; bone 0, vertex 0, weight 1
			});
			Write("Assets/kmf/ixlenias/animations/female/root.kaf", w =>
			{
				foreach (int i in new[] { 1, 1, 1, 2, 0, 0, 0, 0 }) w.Write(i);
				Name(w, "bone");
				foreach (short q in new short[] { 0, 0, 0, 32767, 0, 23170, 0, 23170 }) w.Write(q);	// still, then a quarter turn
				Name(w, "a"); w.Write(0u); w.Write(2); w.Write(0.1f); w.Write(0); w.Write(0); w.Write(0);
				w.Write(true); w.Write(false); w.Write(false);
			});
			int log = EngineHost.LogCount;
			ToAnimDev();
			MeshFilter teella = (MeshFilter)GameObject.Find("teella").GetComponent(typeof(MeshFilter));
			Do("wait 0.5");
			Assert.Contains("LoadAnimation HURRA!!", EngineHost.LogLines(log));
			Vector3 v = teella.sharedMesh.vertices[0];
			Assert.True(Mathf.Abs(v.x) < 0.01f && Mathf.Abs(v.magnitude - 1) < 0.01f, v.ToString());	// turned a quarter about the model's up
		}
	}
}
