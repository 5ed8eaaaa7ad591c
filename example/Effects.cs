// The looks of the story's levels: the first level's scenery that moves, flickers, sounds and breaks, what it hides far off,
// its toon-shaded barrel and a backstage behind, whose rocker twins share their packed textures and boom with their guitar,
// in a corner of their own ("lookSpawn", west of the other lanes, facing +z); the forest's night lights (its moon and a street
// lamp, lit at dusk by the sun's GameTime); the demo's scenery actor carrying a lantern.
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>Where the first level's looks stand; "lookSpawn" is the spawn point there.</summary>
		public static readonly Vector3 LooksAt = new Vector3(-100, 0, 0);

		static void Effects(string level)
		{
			if (level == "forest") Night();
			if (level == "kreation") LanternBearer();
			if (level != "adobe_inside") return;
			new GameObject("lookSpawn").transform.position = LooksAt;
			((RotateObject)Look("windmill", new Vector3(-4, 0, 6), typeof(RotateObject))).rot = new Vector3(0, 2, 0);	// degrees a physics step
			var bubble = (ScaleObject)Look("bubble", new Vector3(-3, 1, 6), typeof(ScaleObject));
			bubble.startScale = Vector3.one; bubble.endScale = 2 * Vector3.one; bubble.scaleSpeed = 0.1f;
			((UVAnimator)Look("water", new Vector3(-2, 0, 6), typeof(UVAnimator))).scrollSpeedY = 0;
			var torch = (TextureAnimator)Look("torch", new Vector3(-1, 1, 6), typeof(TextureAnimator));
			torch.textures = new[] { Tex("torch0", 4, 4), Tex("torch1", 4, 4), Tex("torch2", 4, 4) }; torch.delay = 0.25f; torch.loopIt = true;
			((ShieldUvAnimation)Look("shieldGlow", new Vector3(1, 1, 6), typeof(ShieldUvAnimation))).iSpeed = 0.4f;
			var wing = (flap)Look("wing", new Vector3(2, 1, 6), typeof(flap));
			wing.speed = 2; wing.minAngle = 30; wing.maxAngle = 330;
			Look("sign", new Vector3(3, 0, 5), typeof(billBoard));
			var neon = (TimedMeshRendererOnOff)Look("neon", new Vector3(4, 1, 6), typeof(TimedMeshRendererOnOff));
			neon.minTimeDelay = 0.3f; neon.maxTimeDelay = 0.2f;
			var wind = (RandomAmbientSound)Look("wind", new Vector3(-4, 0, -2), typeof(AudioSource), typeof(RandomAmbientSound));
			wind.audio.clip = new AudioClip { name = "windLoop" };
			wind.volume = 0.3f; wind.maxVolume = 0.4f;
			// a vase a metre ahead: struck, it breaks and its shards and rubble, hidden while it stands, lie there
			var vase = (BreakableFX)Look("vase", new Vector3(0, 0, 1), typeof(activateOnDisable), typeof(BreakableFX));
			vase.dropItem = false;
			vase.solid = Under(Look("vaseSolid", new Vector3(0, 0, 1)).gameObject, vase.gameObject);
			((activateOnDisable)vase.GetComponent(typeof(activateOnDisable))).objs = new[] { Look("shards", new Vector3(0, 0, 1)).gameObject, Look("rubble", new Vector3(0, 0, 1)).gameObject };
			// far ahead: a tower of the level (layer 11) and grass (a detail, layer 18) that the camera's drawDistance hides, and an
			// inn whose outside shows within 100 m of the player and its inside within 50
			Look("farTower", new Vector3(0, 0, 80)).gameObject.layer = 11;
			Look("grass", new Vector3(-2, 0, 40)).gameObject.layer = 18;
			GameObject inn = Look("inn", new Vector3(2, 0, 54), typeof(buildingPerformance)).gameObject;
			Under(Look("inside", new Vector3(2, 0, 54)).gameObject, inn);
			Under(Look("outside", new Vector3(2, 0, 54)).gameObject, inn);
			// a barrel the toon shaders take, in its own colour
			var barrel = (Renderer)Look("barrel", new Vector3(-5, 0, 2), typeof(IxleniaColour), typeof(Toonize)).renderer;
			barrel.sharedMaterials = System.Array.ConvertAll(new[] { "Diffuse", "Clothing/Cutout/Diffuse", "Clothing/SeeThough/Diffuse", "Bumped Specular" }, n => new Material(Shader.Find(n)));
			((IxleniaColour)barrel.GetComponent(typeof(IxleniaColour))).baseMainColor = new Color(0.8f, 0.1f, 0.1f, 0.5f);
			// behind the corner, the backstage: walked into, it shows its stage, which sends out its two rockers
			var backstage = Trig<areaTrigger>("backstage", LooksAt + new Vector3(0, 1, -12), new Vector3(8, 2, 12), true);	// room enough that the rockers' blows do not knock the player out
			var stage = (AISpawner)Look("stage", new Vector3(0, 0, -16), typeof(AISpawner));
			stage.preSpawn = stage.hasNoBody = true;
			stage.spawnerTypes = new[] { EngineHost.Prefab("Rocker", Rocker) };
			stage.spawnerQty = new[] { 2 };
			Obj("startPos", stage.transform, Vector3.zero, false);	// they come out facing the backstage
			backstage.areagroups = new[] { stage.gameObject };
			stage.gameObject.SetActive(false);
		}

		/// <summary>The demo's scenery actor, off the quest's ways: a figure the animation engine plays (the key is the demo's), a lantern
		/// carried in its hand.</summary>
		static void LanternBearer()
		{
			KWASAni ani = Actor("lanternBearer", null, new Vector3(6, 0, -6), "lanternBearer", new[] { "wave" });
			ani.mntObj = new[] { Obj("lantern", ani.transform, new Vector3(0.3f, 1.2f, 0.4f), false, typeof(MeshFilter), typeof(MeshRenderer)) };
			ani.mntName = new[] { "r_hand" };
		}

		/// <summary>A rocker: twins of one look (tagged "Player" in the prefab, so their spawn packs their two textures into one and
		/// they share it), whose strike now and then brings out its guitar (rangeWeapon, when rangeWeapon2 is the "sonicboom"): its
		/// sound wave goes out with a ring and dust that fade and go, then the boom.</summary>
		static void Rocker(GameObject go)
		{
			Character(go);
			go.tag = "Player";
			go.AddComponent(typeof(PackTexture));
			go.renderer.sharedMaterials = new[] { Skin("skin", Color.red), Skin("cloth", Color.blue) };
			var ka = (IxleniaAttack)go.GetComponent(typeof(IxleniaAttack));
			ka.Str = ka.Dex = 1;	// a band, not fighters: its strikes hurt little
			ka.rangeWeapon2 = EngineHost.Prefab("sonicboom", null);
			ka.rangeNode = "r_hand_mount";
			ka.rangeWeapon = EngineHost.Prefab("sonicGuitar", g =>
			{
				GameObject wave = Obj("soundWave", g.transform, Vector3.zero, false, typeof(AudioSource));
				wave.audio.clip = new AudioClip { name = "boom" };
				wave.audio.playOnAwake = false;
				((TimedDeleteParticle)Obj("ring", wave.transform, Vector3.zero, false, typeof(ParticleEmitter), typeof(TimedDeleteParticle)).GetComponent(typeof(TimedDeleteParticle))).stopEmitterTime = 0.5f;
				((TimedDeleteParticle)Obj("dust", wave.transform, Vector3.zero, false, typeof(ParticleEmitter), typeof(TimedDeleteParticle)).GetComponent(typeof(TimedDeleteParticle))).stopEmitterTime = 2;	// past its time out: 0.8 of it
				wave.SetActive(false);
				((sonicguitar)g.AddComponent(typeof(sonicguitar))).soundWaveFX = wave;
			});
		}
		static Material Skin(string name, Color c)
		{
			Texture2D t = Tex(name, 4, 4);
			t.SetPixels(System.Array.ConvertAll(new Color[16], x => c));
			return new Material(Shader.Find("Toon/Basic")) { name = name, mainTexture = t };
		}

		/// <summary>A thing of the looks' corner with its model (its material named after it) and components; the last one given back.</summary>
		static Component Look(string name, Vector3 at, params System.Type[] components)
		{
			GameObject go = Obj(name, typeof(MeshFilter), typeof(MeshRenderer));
			go.transform.position = LooksAt + at;
			go.renderer.sharedMaterial = new Material(Shader.Find("Diffuse")) { name = name };
			foreach (System.Type t in components) go.AddComponent(t);
			return components.Length > 0 ? go.GetComponent(components[components.Length - 1]) : go.transform;
		}

		/// <summary>The forest's night: its moon and a street lamp, which the sun's GameTime turns on at dusk, and the night's light.</summary>
		static void Night()
		{
			var day = (GameTime)GameObject.Find("Directional Sun Light").GetComponent(typeof(GameTime));
			day.Ambient_Night = new Color(0, 0, 0.5f, 1);
			day.moons = new[] { new GameObject("moon") };
			Under(Obj("lampLight", 48, 12, false, typeof(LensFlare)), Obj("streetLamp", 48, 12, false)).transform.localPosition = 3 * Vector3.up;	// its flare atop the post
		}
	}
}
