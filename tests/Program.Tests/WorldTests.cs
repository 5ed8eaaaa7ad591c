using System;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Program.Tests
{
	// The world's triggers and objects, as the example's levels hold them (example/World.cs, Shops.cs), reached as the game
	// reaches them: the player walking in, the action key (Tab), time passing.
	public class WorldTests : GameTest
	{
		static Inventory Inv { get { return C<Inventory>(GameObject.Find("InventoryCam")); } }
		static T C<T>(GameObject go) where T : Component { return (T)go.GetComponent(typeof(T)); }

		// Story mode from the start, behind the key: the first level and the player at its spawn.
		void InLevel()
		{
			IntoStory();
			Do("wait 1");
		}

		static void At(Vector3 p) { Vector3 d = Player.transform.position - p; Assert.True(Mathf.Abs(d.x) < 0.01f && Mathf.Abs(d.z) < 0.01f, "player at " + Player.transform.position); }

		static int Has(string item) { return Inv.getSlotQty(0, item, true); }
		// the objects of that name about the player (not the first level's own things, further away)
		static int Count(string name) { int n = 0; foreach (GameObject g in EngineHost.AllObjects) if (g.name == name && Vector3.Distance(g.transform.position, Player.transform.position) < 5) n++; return n; }
		static GameObject Near(string name) { foreach (GameObject g in EngineHost.AllObjects) if (g.name == name && Vector3.Distance(g.transform.position, Player.transform.position) < 5) return g; return null; }

		static GameObject Find(string name) { return GameObject.Find(name); }
		static void Near(GameObject at) { Vector3 d = Player.transform.position - at.transform.position; Assert.True(Mathf.Abs(d.x) < 1 && Mathf.Abs(d.z) < 1, "player at " + Player.transform.position + ", not at " + at.name); }
		// The health the HUD shows over the health orb.
		int Health()
		{
			Do("move 40 120", "frames 1");
			foreach (GUIRecordEntry e in EngineHost.GUIRecord) if (e.Kind == "Box" && e.Rect.y == 144 && e.Text.EndsWith(" / 75")) return int.Parse(e.Text.Split('/')[0]);
			return -1;
		}

		// Walks into the trigger whose edge is ahead, once: until he is in, or thrown back.
		void Into(float x, float edge)
		{
			WalkTo(x, edge - 1);
			float z = Player.transform.position.z;
			Do("hold W");
			Until(() => Player.transform.position.z >= edge || Player.transform.position.z < z - 0.3f, 3);
			Do("release W", "frames 1");
		}
		// The change of the health the HUD shows in the frame the player walks into the area ahead (hunger and rest change it
		// every few seconds; rest may add under one in that frame).
		int Change(float x, float edge)
		{
			WalkTo(x, edge - 1);
			int before = Health(), now = before;
			Do("hold W");
			Until(() => { before = now; now = Health(); return Player.transform.position.z >= edge; }, 3);
			Do("release W", "frames 1");
			return now - before;
		}
		void ToForest() { ThroughTheDoor(); Do("press R"); Assert.Equal("forest", Application.loadedLevelName); }	// through the house's door, then running

		[Fact]
		public void InTheForestTheCliffEdgeFireSpringAndPropellerActOnThePlayerWhoWalksIn()
		{
			InLevel();
			ToForest();
			Into(16, 3.5f);	// over the cliff's edge
			Near(Find("respawnHere"));
			Assert.InRange(Change(24, 3.5f), -7, -6);	// the fire takes a tenth of the 75
			WalkTo(24, 2);
			Assert.InRange(Change(32, 3.5f), 15, 16);	// the spring gives a fifth
			WalkTo(32, 0);
			float y = Player.transform.position.y;
			Into(-24, 3.5f);	// onto the propeller
			Assert.True(Until(() => Player.transform.position.y > y + 3, 2));	// thrown up
		}

		[Fact]
		public void TheBonesBeforeTheForestsGateShowTheirNameAndPickedUpBringTheBridge()
		{
			InLevel();
			ToForest();
			var gate = (keyDropObj)Object.FindObjectOfType(typeof(keyDropObj));
			GameObject bridge = gate.activateObjs[0];
			WalkTo(40, -3);
			Vector3 s = GameObject.Find("Player_Camera").camera.WorldToScreenPoint(Find("bone(Clone)").transform.position);
			Do("move " + (int)s.x + " " + (int)(UnityEngine.Screen.height - s.y), "wait 1");
			Assert.True(Drawn("bone x1"));	// a bone's hover text
			WalkTo(40, 0);
			Do("press Tab", "wait 3");	// both picked up
			Assert.Equal(2, Has("bone"));
			Assert.True(bridge.activeSelf && gate.particleFXs[0].activeSelf);
			Do("wait 3");
			Assert.True(gate == null);
		}

		[Fact]
		public void WalkingIntoTheStairDoorTakesThePlayerUpstairs()
		{
			InLevel();
			Do("press R");
			WalkTo(24, 5);
			Near(Find("upstairs"));
		}

		[Fact]
		public void ThePlayerCarriesTheGoldKeyItBreaksTheChainsAndOnlyWithItTheKeyGateOpensItsDoor()
		{
			InLevel();
			Do("press R");
			var gate = (keyTrigger)Object.FindObjectOfType(typeof(keyTrigger));
			var chain = (breakTrig)Object.FindObjectOfType(typeof(breakTrig));
			GameObject key = Find("goldKey"), chains = chain.offObjs[0], sparks = chain.particleFXs[0];
			Assert.True(chains.activeSelf && !sparks.activeSelf && !gate.theDoor.activeSelf);	// chained, no sparks, shut
			WalkTo(29, 12);
			WalkTo(32, 12);	// into the key gate without the key
			Assert.False(gate.theDoor.activeSelf);
			WalkTo(32, 4);
			Assert.Same(Player.transform, key.transform.parent);	// carried
			WalkTo(35, 6.5f);	// the key in his hand touches the chains' lock
			Assert.True(!chains.activeSelf && sparks.activeSelf);
			WalkTo(32, 12);
			Assert.True(gate.theDoor.activeSelf && !gate.offObject[0].activeSelf && !key.activeSelf);
		}


		[Fact]
		public void AStoryTriggerSetsTheQuestStepThatDrainingThePoolOpeningTheBridgesGateAndTheSummoningComplete()
		{
			InLevel();
			ToForest();
			Do("press F", "wait 3");	// the weapon drawn
			int level = Ks.getLevel(0);
			var mark = C<MeshRenderer>(Find("questMark"));
			GameObject spill = ((drainTrig)Object.FindObjectOfType(typeof(drainTrig))).turnOnObjs[0];
			Assert.False(Drawn("hud_quest_flashers"));
			WalkTo(-32, 5);	// on the way to the pool
			Assert.True(Ks.gameScene == 2 && Ks.gameAct == 1 && mark.enabled && Drawn("hud_quest_flashers"));	// the quest icon flashes: a new step
			WalkTo(-32, 7);	// between the two boulders that block the pool
			Do("wait 2", "press Alpha1");	// with the stamina back, a strike breaks both
			Assert.True(Until(() => spill.activeSelf, 8));	// the water drains
			Assert.True(Ks.gameAct == 2 && Ks.getLevel(0) == level + 1);
			WalkTo(-32, 0);
			WalkTo(40, 0);
			Do("press Tab", "wait 5");	// the bones ahead picked up: the bridge's gate opens
			Assert.True(Ks.gameAct == 3 && Ks.getLevel(0) == level + 2);
			WalkTo(48, 0);
			WalkTo(48, 6);	// with a bone into the summoning circle
			Assert.True(Ks.gameAct == 4 && Ks.getLevel(0) == level + 3);
		}

		[Fact]
		public void AKaRaJewelPickedUpMovesTheQuestOnAndOnceItsRealmIsOwnedItsMarkerAndGateGoThenAndNextRun()
		{
			InLevel();
			ToForest();
			var gate = C<keyDropObj>(Find("lightGate"));
			GameObject marker = gate.theKeys[0];
			int act = Ks.gameAct;
			WalkTo(56, 1);
			Do("press Tab", "frames 1");	// the jewel ahead
			Assert.Equal(act + 1, Ks.gameAct);
			Do("wait 2");
			Assert.True(marker);	// the realm is not yet the player's
			WalkTo(56, 7);
			Do("press Tab", "wait 2");	// the book ahead takes the jewel's realm
			Assert.False(marker);
			Assert.True(Until(() => !gate, 6));
			RunAgain();	// the realm is the character's next run: the forest's marker and gate are gone again
			InLevel();
			if (Application.loadedLevelName != "forest") ToForest();
			Assert.True(Until(() => !Find("lightGate"), 6));
		}

		[Fact]
		public void TheGraveyardFallsToNightWhileThePlayerIsInItAndIndoorsTheShadeDarkensTheLamp()
		{
			InLevel();
			Do("press R");
			Assert.Equal(0.5f, Find("lampPost").renderer.material.color.g);	// indoors it is always dark
			ToForest();
			Into(-16, 3.5f);	// on to the graveyard
			Do("wait 1");
			Arrive();
			Assert.Equal("graveyard", Application.loadedLevelName);
			Color day = RenderSettings.ambientLight;
			var night = (graveyardTrigger)Object.FindObjectOfType(typeof(graveyardTrigger));
			Do("press R");
			WalkTo(0, 5.7f);
			Do("wait 1");
			Assert.Equal(day.r * 0.4f, RenderSettings.ambientLight.r, 2);
			Assert.True(night.moons[2].activeSelf && GameObject.Find("Player_Camera").camera.farClipPlane == 350);
			WalkTo(0, 0);
			Do("wait 1");
			Assert.True(!night.moons[2].activeSelf && RenderSettings.ambientLight == day);
		}

		[Fact]
		public void TheHouseShowsItsRoomWhileThePlayerIsInsideAndClosesItsDoorWhenHeLeaves()
		{
			InLevel();
			Do("press R");
			var area = (areaTrigger)Object.FindObjectOfType(typeof(areaTrigger));
			GameObject room = area.areagroups[0], roof = area.offAreaGroups[0], door = area.doors[0];
			Do("wait 1.5");
			Assert.True(!room.activeSelf && roof.activeSelf);	// hidden while the player is outside
			WalkTo(40, 6);
			Do("press Tab", "wait 1");	// and opens the door ahead
			Assert.True(room.activeSelf && !roof.activeSelf);
			Assert.Equal(90f, door.transform.localEulerAngles.y, 1);
			WalkTo(40, 0);
			Do("wait 1");
			Assert.True(!room.activeSelf && roof.activeSelf);
			Assert.Equal(0f, door.transform.localEulerAngles.y, 1);
		}

		[Fact]
		public void ACutSceneHidesThePlayerWhileTheActorPlaysThenGivesThePlayerBackOnce()
		{
			InLevel();
			ToForest();
			var scene = (animSeqTrig)Object.FindObjectOfType(typeof(animSeqTrig));
			GameObject cam = Find("Player_Camera"), actor = scene.sceneActor, stone = scene.offObj;
			EngineHost.Send(actor, "init", null);	// what the key lets run
			WalkTo(-48, 3.5f);	// into the altar's trigger
			Vector3 start = actor.transform.position;	// the actor stands where the player was
			Near(scene.hiddingPos);
			Assert.Equal(scene.trigCam.transform.position, cam.transform.position);
			Do("wait 0.5");
			Assert.Equal(1, C<KWASAni>(actor).getAniIdx());
			Do("wait 1");
			Assert.Equal(2, C<KWASAni>(actor).getAniIdx());
			Do("wait 1");
			At(start);
			Assert.True(!actor.activeSelf && stone == null);
			WalkTo(-48, 2);
			WalkTo(-48, 5);
			Near(scene.gameObject);	// once only
		}

		[Fact]
		public void WithABoneTheDeadAreSummonedAndTheirGatewayLeadsToTheGraveyard()
		{
			InLevel();
			ToForest();
			GameObject music = Find("levelMusic");
			WalkTo(-32, 5);	// an early quest step: scene 2's first act
			WalkTo(-32, 0);
			WalkTo(48, 6);	// into the summoning circle, still there
			Assert.Null(GameObject.Find("LOD_Summoner(Clone)"));	// no bone
			WalkTo(48, 0);
			WalkTo(40, 0);
			Do("press Tab", "wait 1");	// the bones ahead
			WalkTo(48, 0);
			WalkTo(48, 6);
			Assert.True(GameObject.Find("LOD_Summoner(Clone)") && !music.activeSelf && Ks.gameScene == 2 && Ks.gameAct == 1);	// not its act yet
			WalkTo(48, 2);
			Do("wait 4");
			Assert.True(music.activeSelf && GameObject.Find("LOD_gateway(Clone)"));
			WalkTo(48, 6);	// through the gateway
			Do("wait 1");
			Arrive();
			Assert.Equal("graveyard", Application.loadedLevelName);
			Near(Find("graveSpawn"));
		}

		[Fact]
		public void TheGateOpensWhenWalkedThroughIsKeptAndNextRunTheBasePortalLeadsBackToItAndThePortKeyTakesThePlayerToTheCove()
		{
			InLevel();
			Do("press R");
			var gate = (portal)Find("forestGate").GetComponent(typeof(portal));
			Assert.True(gate.portal_Off.activeSelf && !gate.portal_On.activeSelf);	// never used
			WalkTo(48, 6);
			Assert.True(gate.portal_On.activeSelf);
			Do("wait 1");
			Arrive();
			Assert.Equal("forest", Application.loadedLevelName);
			Near(Find("forestSpawn"));
			RunAgain();
			InLevel();	// on in the forest
			Assert.Equal("forest", Application.loadedLevelName);
			Do("press R", "wait 1");
			Assert.True(((portal)Find("basePortal").GetComponent(typeof(portal))).portal_On.activeSelf);	// the gate is kept: a gate to go back to
			WalkTo(-8, 6);
			Do("wait 1");
			Arrive();
			Assert.Equal("adobe_inside", Application.loadedLevelName);
			Near(Find("gateSpawn"));

			Do("press R");
			WalkTo(8, 1);
			Do("press Tab", "frames 1");	// the port key ahead
			Assert.True(Find("keyGlow(Clone)") && ((IxleniaControls)Player.GetComponent(typeof(IxleniaControls))).getNoControl());
			Do("wait 1.5");
			Assert.Equal("cove", Application.loadedLevelName);
			Near(Find("spawnPointCove2"));
		}

		static float Lid(chestObject c) { return (float)(Math.Acos(Mathf.Clamp((c.lid.transform.localRotation * Vector3.forward).z, -1, 1)) * 180 / Math.PI); }

		void Gold() { Visit("krajules(Clone)"); Do("press Tab", "frames 2"); }

		[Fact]
		public void AChestSpillsItsItemsOnceAndAPaidChestOpensOnlyForItsPrice()
		{
			InLevel();
			var chest = C<chestObject>(GameObject.Find("chest"));
			Visit("chest");
			Do("press Tab", "wait 1");
			Assert.Equal(120f, Lid(chest), 1);
			Assert.True(Count("hpotion(Clone)") == 2 && Count("apple(Clone)") == 1);
			Do("press Tab", "wait 1");	// closes it, and picks up what it spilled
			Assert.Equal(0f, Lid(chest), 1);
			Assert.True(Has("hpotion") == 2 && Has("apple") == 1);
			Do("press Tab", "wait 1");
			Assert.Equal(120f, Lid(chest), 1);
			Assert.Equal(0, Count("hpotion(Clone)"));	// spilled once only

			var paid = C<chestObject>(GameObject.Find("paidChest"));
			Visit("paidChest");
			Do("press Tab", "frames 2");
			Assert.True(Drawn("100"));	// its price at level 1
			Do("click Yes", "wait 1");
			Assert.True(Lid(paid) < 1 && Inv.getKrajules(0) == 0);	// too poor
			Gold();
			Visit("paidChest");
			Do("press Tab", "frames 2", "click Yes", "wait 1");
			Assert.True(Lid(paid) > 119 && Inv.getKrajules(0) == 50);
		}

		[Fact]
		public void ThePlayerSitsOnAChairInReachPullsALeverAndOffersKrajulesInTheBowl()
		{
			InLevel();
			Do("press R");
			Gold();
			var ctl = C<IxleniaControls>(Player);
			GameObject chair = Find("chair");
			WalkTo(new Vector3(16, 0, -4), 0.3f);
			WalkTo(new Vector3(16, 0, 0), 0.3f);
			Do("press Tab", "frames 1");
			Assert.Equal(KWASEngine.KE_ANIMATIONINDEX.KE_NONE, ctl.overRideAni);	// out of reach
			WalkTo(new Vector3(16, 0, 3), 0.3f);
			Do("press Tab", "frames 1");
			Assert.NotEqual(KWASEngine.KE_ANIMATIONINDEX.KE_NONE, ctl.overRideAni);	// seated
			At(chair.transform.position);
			Assert.Equal(180f, Player.transform.eulerAngles.y, 1);	// facing as the chair does
			Do("press Space", "frames 2");
			Assert.Equal(KWASEngine.KE_ANIMATIONINDEX.KE_NONE, ctl.overRideAni);	// up again

			WalkTo(new Vector3(16, 0, 9), 0.3f);
			Action close = () =>	// the window's close button
			{
				foreach (GUIRecordEntry e in EngineHost.GUIRecord) if (e.Texture == "close" && e.Rect.y < 300) { Do("click " + (int)(e.Rect.x + 8) + " " + (int)(e.Rect.y + 8), "wait 0.5"); return; }
			};
			Do("press Tab", "frames 2");
			Assert.True(Drawn("x 150"));
			close();	// nothing offered
			Assert.True(!Drawn("x 150") && !Near("apple(Clone)"));
			Do("press Tab", "frames 2", "move plus", "click plusOver", "move plus", "click plusOver", "frames 1");
			Assert.True(Drawn("x 148") && Inv.getKrajules(0) == 148);
			close();
			Assert.True(Count("krajules(Clone)") == 1 && Count("apple(Clone)") == 2);
			Assert.Equal(2, C<pickup>(Near("apple(Clone)")).qty);	// each worth the krajules offered

			GameObject handle = Find("handle"), portcullis = Find("portcullis");
			WalkTo(new Vector3(16, 0, -4), 0.3f);
			WalkTo(new Vector3(-24, 0, -4), 0.3f);
			WalkTo(new Vector3(-24, 0, 0), 0.3f);
			Assert.False(C<RotateObject>(handle).enabled);
			Do("press Tab", "wait 1");	// the lever ahead
			Assert.True(C<RotateObject>(handle).enabled && portcullis == null);
		}

		[Fact]
		public void AStandSellsItsWareForItsPriceAndTheBinBuysWhatIsDroppedIn()
		{
			InLevel();
			Pile();
			Visit("sellBin");
			Do("press I", "frames 2");
			Do("move 480 224", "hold Mouse0", "frames 1", "move 850 400", "frames 1", "release Mouse0", "frames 1", "click Yes", "frames 1", "press I", "frames 1");	// one apple dropped into the bin
			Do("frames 2");
			Assert.True(Inv.getKrajules(0) == 5 && Drawn("5"));	// paid, and the price rises over the bin, with no gold before

			GameObject stand = GameObject.Find("stand");
			Assert.Equal(1, stand.transform.childCount);	// the stand shows its ware
			string ware = stand.transform.GetChild(0).name.Replace("(Clone)", "");
			Visit("stand");
			Do("press Tab", "frames 2");
			Assert.True(Drawn("30"));	// its price at level 1
			Do("click Yes", "frames 2");
			Assert.Equal(0, Has(ware));	// too poor
			Gold();
			Visit("stand");
			Do("press Tab", "frames 2", "click Yes", "frames 2");
			Assert.True(Has(ware) == 3 && Inv.getKrajules(0) == 125);	// 2 a level and one, for 30
		}

		[Fact]
		public void TheSharedChestKeepsWhatIsDroppedInForTheNextVisit()
		{
			InLevel();
			Do("press R");
			Pile();
			Visit("sharedChest");
			Do("wait 1.5");	// it opens its store a second after it starts
			Do("press I", "frames 2", "move 416 288", "hold Mouse0", "frames 1", "move 850 400", "frames 1", "release Mouse0", "frames 1", "click Yes", "frames 1", "press I", "frames 1", "press Tab", "frames 2");	// the clothes dropped in and taken back at once
			Do("press I", "frames 2");
			Do("move 480 224", "hold Mouse0", "frames 1", "move 850 400", "frames 1", "release Mouse0", "frames 1", "click Yes", "frames 1", "press I", "frames 1");	// one apple dropped into the chest
			Assert.Equal(1, Has("apple"));
			Action away = () =>	// through the house's door to the forest and back
			{
				WalkTo(new Vector3(Player.transform.position.x, 0, -4), 0.3f);
				WalkTo(new Vector3(0, 0, -4), 0.3f);
				WalkTo(new Vector3(0, 0, 4), 0.3f);
				Do("press Tab", "wait 1"); Arrive();
				WalkTo(new Vector3(0, 0, 4), 0.3f);
				Do("press Tab", "wait 1"); Arrive();
				Assert.Equal("adobe_inside", Application.loadedLevelName);
				Visit("sharedChest");
				Do("wait 1.5");
			};
			away();
			Assert.Equal(1, C<pickup>(Near("apple(Clone)")).qty);	// kept
			Assert.True(Near("dorbera_a0(Clone)") == null && Has("dorbera_a0") == 1);	// not the clothes taken back
			Do("press Tab", "frames 2");
			Assert.Equal(2, Has("apple"));
			away();
			Assert.Null(Near("apple(Clone)"));	// taken out for good
		}

		[Fact]
		public void TheCompassNeedleFollowsThePlayersHeadingAndTheMinimapShowsUntilTurnedOff()
		{
			InLevel();
			GameObject needle = Find("compassNeedle");
			Do("hold E", "wait 0.5", "release E", "frames 2");
			Assert.True(Player.transform.eulerAngles.y > 10);
			Assert.Equal(Player.transform.eulerAngles.y, needle.transform.eulerAngles.y, 1);
			Assert.True(Drawn("mapTex") && Drawn("mapHUD"));
			Do("press N", "frames 1");
			Assert.False(Drawn("mapTex"));
		}
	}
}
