// The look and sound of the world: the effect scripts a level's scene holds (spinning, scaling, scrolling, flickering,
// glowing, trails, timed effects), its music and sounds, the day's light, what is hidden far from the player, and the
// models and textures other scripts set up. Each is put into the first level as its scene would hold it and reached as
// the game reaches it (time passing, the player moving, the script that starts it). The renderer is not rebuilt: what
// a test sees is the state it keeps (transforms, materials, lights, sounds playing).
using System;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests
{
	public class LookTests : GameTest
	{
		static IxleniaSelect Ks { get { return (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect)); } }
		static GameObject Player { get { return GameObject.FindWithTag("Player"); } }
		static object F(object o, string field) { return o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o); }

		// Story mode from the start, behind the key: the first level with the player's model loaded at the spawn point.
		void InLevel()
		{
			Do("wait 6", "click play", "wait 2", "press Space", "frames 2", "click English", "wait 1.5");
			Transform s = GameObject.Find("_PlayerSelectSpawner").transform;
			Ks.spawnTemp(0, s.position, s.rotation);
			Do("frames 2");
			if (Drawn("Name:")) Do("click Yes");
			Do("move 666 210", "click 666 210", "frames 2", "click Story Mode", "wait 1.1");
			for (int i = 0; i < 60 && !Player; i++) Do("frames 1");
			EngineHost.Send(Player, "loadMesh", null);
			Do("frames 2");
		}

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
			InLevel();
			RotateObject spin = null, late = null;
			ScaleObject grow = null, hidden = null;
			UVAnimator water = null, off = null;
			TextureAnimator flip = null;
			ShieldUvAnimation shield = null;
			flap wing = null;
			billBoard sign = null, tree = null;
			LightGlowPulse lamp = null;
			TimedMeshRendererOnOff flicker = null;
			VertexGlowPulse bulb = null, farBulb = null, plainBulb = null;
			Vector3 me = Player.transform.position;
			Action<VertexGlowPulse> glow = v => { v.incrementSpeed = 0.1f; v.maxUp = 0.3f; v.maxDown = 0.1f; v.renderer.sharedMaterial.SetColor("_TintColor", Color.black); };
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
				lamp = Put<LightGlowPulse>("lamp", Vector3.zero, l => { l.gameObject.AddComponent(typeof(Light)); l.incrementSpeed = 0.25f; });
				flicker = Put<TimedMeshRendererOnOff>("neon", Vector3.zero, t => { t.minTimeDelay = 0.3f; t.maxTimeDelay = 0.2f; });
				bulb = Put("bulb", me + new Vector3(0, 0, 3), glow, "Particles/Additive");
				farBulb = Put("farBulb", me + new Vector3(0, 0, 70), glow, "Particles/Additive");	// beyond 60 m: every 2.1 s
				plainBulb = Put("plainBulb", me, glow);	// a material without a glow colour
			});
			float wingMin = 0, wingMax = 0, glowTop = 0, glowLow = 1;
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
				float g = bulb.renderer.material.GetColor("_TintColor").b;
				if (g >= glowTop) glowTop = g; else glowLow = Math.Min(glowLow, g);
				if (f % 13 == 7 && f > 7) frames += flip.renderer.material.mainTexture.name + " ";	// mid-way between changes
				if (f == 10) Assert.Equal(2f, grow.transform.localScale.x, 2);	// grown to its end scale,
				if (f == 15) Assert.Equal(1.5f, grow.transform.localScale.y, 2);	// and on its way back
				if (f == 8) Assert.Equal(2f, lamp.light.intensity, 2);	// the light up to its top,
				if (f == 12) Assert.Equal(1f, lamp.light.intensity, 2);	// and down again
			}
			Assert.Equal(200f, spin.transform.eulerAngles.y, 1);	// 100 steps of 2 degrees
			Assert.Equal(0f, late.transform.eulerAngles.y);	// not yet: it starts after 5 s
			Assert.Equal(Vector3.one, hidden.transform.localScale);	// not while unseen
			Assert.Equal(Time.time * 0.25f, water.renderer.material.mainTextureOffset.x, 3);
			Assert.Equal(Vector2.zero, off.renderer.material.mainTextureOffset);
			Assert.Equal("torch1 torch2 torch0 torch1 torch2 torch0 torch1 ", frames);
			Assert.Equal(0.8f, ((System.Collections.Generic.Dictionary<string, float>)F(shield.renderer.material, "floats"))["_Offset"], 2);	// 2 s at 0.4 a second, from 0 to 1 again
			Assert.InRange(wingMax, 30f, 34f);	// between its angles, both ways
			Assert.InRange(wingMin, -34f, -30f);
			Transform cam = GameObject.Find("Player_Camera").transform;
			Assert.Equal(-1f, Vector3.Dot(sign.transform.forward, cam.forward), 3);	// facing the camera
			Vector3 toCam = cam.position - tree.transform.position;
			toCam.y = 0;
			Assert.Equal(1f, Vector3.Dot(tree.transform.forward, toCam.normalized), 3);	// upright, turned to the camera
			Assert.InRange(toggles, 3, 7);
			Assert.Equal(0.3f, glowTop, 2);	// the bulb glows up to its top and back down
			Assert.True(glowLow < 0.05f, glowLow + " " + glowTop);
			Assert.Equal(Color.black, farBulb.renderer.material.GetColor("_TintColor"));
			Assert.False(plainBulb.enabled);	// on and off every 0.3 to 0.5 s
		}
	}
}
