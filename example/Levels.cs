// The game's levels: no scene files exist, so each level gets the standard objects that every level's code finds by name.
using UnityEngine;

namespace Example
{
	public static partial class Scenes
	{
		/// <summary>The battle zones that battleChoose sends a fight to (the scene names are not in the code: this one is the example's).</summary>
		public static readonly string[] BattleZones = { "battleZone" };

		/// <summary>A level: the standard objects, the player's camera and the spawn point; "battleChoose", the chooser of a
		/// fight; a battle zone also has the spawner of the round's opponents, high above the world like a battle theatre.</summary>
		static void Level(string level)
		{
			if (level == "battleChoose")
			{
				BattleChoose();
				return;
			}
			if (Theatre(level)) return;
			var ls = (loadingScreen)Obj("_stuff", typeof(loadingScreen), typeof(PerformanceTweak), typeof(testPlayerChange)).GetComponent(typeof(loadingScreen));
			ls.Enabled = true;	// the level's loading image, shown until the level runs
			ls.loadLevel = true;
			ls.disableOnDone = true;
			Obj("_KWAS_GameObj", typeof(KWASEngine), typeof(PlayerTracker), typeof(BreakableTracker));
			GameObject cam = PlayerCamera(true, true);
			ActionBar((MouseOver3D)cam.GetComponent(typeof(MouseOver3D)));
			foreach (System.Type t in new[] { typeof(AudioSource), typeof(drawDistance), typeof(UnderwaterEffects), typeof(FadeoutLineOfSight), typeof(DepthOfField), typeof(BoostColors), typeof(NoiseEffect), typeof(SepiaToneEffect), typeof(ColorCorrectionEffect) })
				Art(cam.AddComponent(t));
			foreach (System.Type t in new[] { typeof(NoiseEffect), typeof(SepiaToneEffect) }) ((Behaviour)cam.GetComponent(t)).enabled = false;	// on in a battle theatre only (IxleniaSelect.setupBattleTheatre)
			GameObject sun = Obj("Directional Sun Light", typeof(Light), typeof(GameTime));
			var gt = (GameTime)sun.GetComponent(typeof(GameTime));
			gt.Sun = sun;
			gt.BackLight = Obj("Directional Back Light", typeof(Light));
			if (level.ToLower().IndexOf("_inside") < 0) Obj("Terrain", typeof(Terrain));	// outdoors: the ground GameTime's light maps light
			Obj("_QuestLog", typeof(QuestLog));
			Obj("Quests", typeof(QuestManager));
			Obj("mobs", typeof(mobs));
			Quests(level);
			World(level);
			Effects(level);
			GameObject ps = GameObject.Find("_PlayerSelect");
			string spawnName = ps ? ((IxleniaSelect)ps.GetComponent(typeof(IxleniaSelect))).spawnPoint : "spawnPoint";
			GameObject spawn = GameObject.Find(spawnName) ?? new GameObject(spawnName);	// the level's own, else one at its origin
			if (!GameObject.Find("spawnPoint")) new GameObject("spawnPoint");	// the level's default spawn, at its origin: where the Unity lobby's load spawns its players (ConnectMasterServer)
			Fights(level, spawn);
			if (level == "adobe_inside") Shops();
			if (System.Array.IndexOf(BattleZones, level) < 0) return;
			GameObject bzm = Obj("battleZoneMusic", typeof(AudioSource), typeof(battleZoneMusic));
			bzm.audio.clip = ((battleZoneMusic)bzm.GetComponent(typeof(battleZoneMusic))).battleMusics[0];	// the zone's music from the start, restarted when it ends
			spawn.transform.position = new Vector3(0, 10000, 0);
			var floor = (BoxCollider)new GameObject("floor").AddComponent(typeof(BoxCollider));
			floor.transform.position = spawn.transform.position + new Vector3(0, -1.5f, 0);
			floor.size = new Vector3(40, 1, 40);
			var ais = (AISpawner)new GameObject("battleZoneSpawner").AddComponent(typeof(AISpawner));
			ais.transform.position = spawn.transform.position + new Vector3(0, 0, 6);
			ais.transform.rotation = Quaternion.Euler(0, 180, 0);
			ais.destroyWhenMT = true;
			ais.preSpawn = true;	// a zone's spawner sends its opponents out at once (AISpawner.createAI)
			var start = new GameObject("startPos").transform;
			start.parent = ais.transform;
			start.localPosition = Vector3.zero;
			start.localRotation = Quaternion.identity;
		}

		/// <summary>The icons of the HUD's action bar (MouseOver3D): slots knows an item by its icon's name (slots.KE_Item_Strings):
		/// a skribe's is the item's name, a potion's or a food's has an "F" added.</summary>
		static void ActionBar(MouseOver3D mo)
		{
			string[] skribes = { "Angry", "Carrot", "Fizz", "Ixlenia Hot", "Shine", "Sparkle", "Sweat", "Sweet", "Water", "Krike" }, potions = { "CarrotF", "FizzF", "Ixlenia_FizzF" }, foods = { "AppleF", "JuiceF", "KrabbiosF", "WineF" };
			mo.skribes = Icons(skribes, ""); mo.skribes_over = Icons(skribes, "_over"); mo.skribes_empty = Icons(skribes, "_empty");
			mo.potions = Icons(potions, ""); mo.potions_over = Icons(potions, "_over"); mo.potions_empty = Icons(potions, "_empty");
			mo.foods = Icons(foods, ""); mo.foods_over = Icons(foods, "_over"); mo.foods_empty = Icons(foods, "_empty");
			string[] spellIcons = System.Array.ConvertAll(SpellNames, n => n + "F");	// a spell's icon: its prefab's name and one letter (slots drops it)
			mo.spells = Icons(spellIcons, ""); mo.spells_over = Icons(spellIcons, "_over"); mo.spells_empty = Icons(spellIcons, "_empty");
			string[] strikes = { "strike0", "strike1", "strike2", "strike3" };	// the four strikes of the powers window
			mo.strikes = Icons(strikes, ""); mo.strikes_over = Icons(strikes, "_over");
		}
		static Texture2D[] Icons(string[] names, string suffix) { return System.Array.ConvertAll(names, n => Tex(n + suffix, 64, 64)); }

		/// <summary>"battleChoose": the opponents and comrades to choose from and the battle zones, with the player's camera for
		/// its windows.</summary>
		static void BattleChoose()
		{
			PlayerCamera(false);
			var bc = (battleChoose)Obj("battleChoose", typeof(battleChoose)).GetComponent(typeof(battleChoose));
			bc.opponent = Opponents();
			bc.comrade = new[] { Prefab("_henchies/Krei"), Prefab("_henchies/Ogre") };
			bc.battleZone = BattleZones;
			bc.battleZoneLoadingScreen = new[] { Tex("battleZoneLoadingScreen", 512, 256) };
			bc.play = new[] { Tex("play0", 128, 128), Tex("play1", 128, 128) };
		}

		/// <summary>The prefab that Resources.Load asks for, as the project's assets would hold it; null for a blank placeholder
		/// and for a path with nothing at it (an empty name).</summary>
		public static GameObject Prefab(string path)
		{
			string[] p = path.Split('/');
			if (p[p.Length - 1].Length == 0) return null;
			switch (p[0])
			{
				case "_selectIxlenia":
					return EngineHost.Prefab(p[p.Length - 1], Doll);
				case "_netplayers":
				case "_henchies":
					return EngineHost.Prefab(p[p.Length - 1], Character);
				case "_stuff":	// the team flags a battle mounts on its fighters: a flag mesh under a mount
					if (p[1].EndsWith("TeamFlag")) return EngineHost.Prefab(p[1], go => { var f = new GameObject("flag"); f.transform.parent = go.transform; f.AddComponent(typeof(MeshFilter)); f.AddComponent(typeof(MeshRenderer)); });
					return null;
				case "inventory":	// an item as the inventory window shows it: its model
					return EngineHost.Prefab(p[p.Length - 1], go => { go.AddComponent(typeof(MeshFilter)); go.AddComponent(typeof(MeshRenderer)); if (IsPiece(go.name)) Looks(go); Dyeable(go); });
				case "armour":	// a piece of armour as it mounts on a character
					return Armour(p[p.Length - 1]);
				case "worldinventory":	// an item lying in the world, picked up with a click or the action key
					return EngineHost.Prefab(p[p.Length - 1], go => { go.tag = "item"; foreach (System.Type t in new[] { typeof(MeshFilter), typeof(MeshRenderer), typeof(BoxCollider), typeof(Rigidbody), typeof(AudioSource), typeof(MouseOverObj), typeof(pickup) }) go.AddComponent(t); var moo = (MouseOverObj)go.GetComponent(typeof(MouseOverObj)); for (int i = 0; i < moo.mouseOverText.Length; i++) moo.mouseOverText[i] = go.name; Dyeable(go); });
				case "magic":	// a spell's effect; on the action bar its icon's mouse-over text (slots.setupMouseOvers); a cast's ball flies
					if (p[1].StartsWith("magicBall")) return EngineHost.Prefab(p[1], go => go.AddComponent(typeof(projectile)));
					return EngineHost.Prefab(p[p.Length - 1], go => { var moo = (MouseOverObj)go.AddComponent(typeof(MouseOverObj)); for (int i = 0; i < moo.mouseOverText.Length; i++) moo.mouseOverText[i] = go.name; SpellFX(go); });
				case "FX":
					if (p[1] == "theatreExit") return EngineHost.Prefab(p[1], go => { var b = (BoxCollider)go.AddComponent(typeof(BoxCollider)); b.isTrigger = true; b.size = new Vector3(1, 3, 1); go.AddComponent(typeof(fleeTheatre)); });	// a doorway, 3 m high
					return null;
				default:
					return MenuPrefab(path);
			}
		}

		/// <summary>A character: the components the code reads from one, with its avatar camera, and the inspector values it
		/// moves and fights by.</summary>
		static void Character(GameObject go)
		{
			foreach (System.Type t in new[] { typeof(MeshFilter), typeof(MeshRenderer), typeof(CharacterController), typeof(NetworkView), typeof(NetworkInterpolatedTransform), typeof(NetworkSyncStates), typeof(AudioListener), typeof(KWASAnimate), typeof(SOLTANIASound), typeof(ColourEngine), typeof(PackTexture), typeof(IxleniaControls), typeof(IxleniaAttack), typeof(spells) })
				Art(go.AddComponent(t));
			go.renderer.sharedMaterial = Body();
			Masks(go);
			((Behaviour)go.GetComponent(typeof(NetworkInterpolatedTransform))).enabled = false;	// enabled on remote peers only
			var kc = (IxleniaControls)go.GetComponent(typeof(IxleniaControls));
			kc.overRideAni = KWASEngine.KE_ANIMATIONINDEX.KE_NONE;	// no animation forced (the field's 0 is KE_root)
			kc.walkSpeed = 2; kc.runSpeed = 5; kc.jumpHeight = 1; kc.gravity = 20; kc.JumpGravity = 20; kc.speedSmoothing = 10; kc.rotateSpeed = 250; kc.inAirControlAcceleration = 3;
			var ka = (IxleniaAttack)go.GetComponent(typeof(IxleniaAttack));
			ka.IxleniaSelect_ID = -1;
			ka.Str = ka.Dex = ka.Int = ka.Wis = ka.Con = ka.Lck = 5;
			ka.attackPosition = Vector3.forward;
			ka.attackRadius = 1.5f;
			ka.meleeFills = System.Array.ConvertAll(new[] { 0, 1, 2, 3 }, i => Tex("meleeFills" + i, 512, 64));	// the strike meter fills a quarter at a time (IxleniaAttack.cs:647)
			ka.attackDistance = 2;
			CharacterSpells(go);
			((KWASAnimate)go.GetComponent(typeof(KWASAnimate))).weaponMountName = "r_hand_mount";
			((KWASAnimate)go.GetComponent(typeof(KWASAnimate))).aniIndex = KWASEngine.KE_ANIMATIONINDEX.KE_root;	// the animation it starts in (the field's own is KE_NONE)
			var weapon = new GameObject("weapon");
			weapon.transform.parent = go.transform;
			weapon.AddComponent(typeof(MeshFilter));
			weapon.AddComponent(typeof(MeshRenderer));
			var cam = new GameObject("avatarCam");
			cam.transform.parent = go.transform;
			cam.AddComponent(typeof(Camera));
			cam.AddComponent(typeof(AvatarHudCam));
		}
	}
}
