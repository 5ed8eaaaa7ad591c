/*
 * Drives the player's selectable character, its companion clone (the henchman), intro input,
 * network reply polling, one-time setup of the save databases and scene references, and spawning
 * of the character model. FixedUpdate calls DealWithHenchman on every physics step. That method
 * spawns the clone behind the main character and hands control, camera and audio listener between
 * the two when one dies. Otherwise it steers the clone's AI to follow or attack. init runs once
 * behind the Inited flag; LoadResource and spawnTemp call it first. Per-slot state lives in the
 * mainPlayer array, and the selected character ID in ID feeds getMType, getMaxSurfaces and
 * getIxleniaName.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

public partial class IxleniaSelect : MonoBehaviour {

	/// <summary>
	/// Throttled to one pass per 0.4 seconds through lastHenchCommand. It decides who is controlled
	/// and applies a handover only when henchieIsControlled differs from lastHenchieControlled. It
	/// then either spawns the clone or steers its AI.
	/// </summary>
	private void DealWithHenchman()
	{
		// Example: a pass at t=10.0 sets the next allowed pass to t=10.4, and calls before then
		// return at once.
		if (lastHenchCommand > Time.time)
		{
			return;
		}

		lastHenchCommand = Time.time+ 0.4f;

		// In demo mode the clone, if it exists, is set to attack and is never player-controlled.
		if (isDemoMode)
		{
			if (henchManClone)
			{
				setHenchieAttack(true);
			}
			henchieIsControlled = false;
		}
		// A controlled clone that has died hands control back. Otherwise, in a battle area,
		// control moves to the clone only when the main character is dead and the clone is alive.
		if ( henchManClone && henchieIsControlled == true && henchmanKA.IsDead() )
		{
			henchieIsControlled = false;
		}
		else
		if ( inBattleGrounds == true 
		  || inBattleZone == true )
		{
			if ( mainPlayer[0].ka.IsDead() == true 
			  && henchieIsControlled == false 
			  && henchManClone 
			  && henchmanKA.IsDead() == false )
			{
				henchieIsControlled = true;
			}
		}

		// Handover to the clone runs once, on the false-to-true edge; setting
		// lastHenchieControlled stops it repeating on later passes.
		if ( henchManClone 
		  && henchieIsControlled == true
		  && lastHenchieControlled == false )
		{
			henchmanKC.setControllable(true);

			// Main character input is turned off, and the camera and its line-of-sight fade now
			// follow the clone.
			IxleniaControls tkc = (IxleniaControls) getCurrentIxlenia(0).GetComponent(typeof(IxleniaControls));
			tkc.setControllable(false);

			IxleniaCamera tKCam = (IxleniaCamera) GameObject.Find("Player_Camera").GetComponent(typeof(IxleniaCamera));
			tKCam.setTarget(henchManClone.transform);

			FadeoutLineOfSight tFOLOS = (FadeoutLineOfSight) tKCam.gameObject.GetComponent(typeof(FadeoutLineOfSight));
			tFOLOS.setTarget(henchManClone.transform);

			lastHenchieControlled = true;

			// The clone's AI is disabled so it does not steer the character the player now drives.
			AIIxleniaShade tkAI = (AIIxleniaShade) henchManClone.GetComponent(typeof(AIIxleniaShade));
			tkAI.enabled = false;

			henchmanKA.setIsControlledHenchie(true);

			KWASAnimate tkA = (KWASAnimate) getCurrentIxlenia(0).GetComponent(typeof(KWASAnimate));
			tkA.magicShieldFX(true);

			pt.setActorIgnore(getCurrentIxlenia(0), true);

			// The main listener is disabled before one is added to the clone, so a single
			// AudioListener stays active.
			AudioListener tAJ = (AudioListener) getCurrentIxlenia(0).GetComponent(typeof(AudioListener));
			tAJ.enabled = false;

			tAJ = (AudioListener) henchManClone.AddComponent(typeof(AudioListener));
			tAJ.enabled = true;

		}
		else
			if ( henchManClone 
			  && henchieIsControlled == false 
			  && lastHenchieControlled == true )
			{
				// Reverse handover on the true-to-false edge: restores input, camera, AI, shield
				// effect and tracker state on the main character, and releases the clone's block
				// key.
				henchmanKC.setControllable(false);

				IxleniaControls tkc = (IxleniaControls) getCurrentIxlenia(0).GetComponent(typeof(IxleniaControls));
				tkc.setControllable(true);

				IxleniaCamera tKCam = (IxleniaCamera) GameObject.Find("Player_Camera").GetComponent(typeof(IxleniaCamera));
				tKCam.setTarget(getCurrentIxlenia(0).transform);

				FadeoutLineOfSight tFOLOS = (FadeoutLineOfSight) tKCam.gameObject.GetComponent(typeof(FadeoutLineOfSight));
				tFOLOS.setTarget(getCurrentIxlenia(0).transform);

				lastHenchieControlled = false;

				AIIxleniaShade tkAI = (AIIxleniaShade) henchManClone.GetComponent(typeof(AIIxleniaShade));
				tkAI.enabled = true;

				henchmanKA.setIsControlledHenchie(false);

				KWASAnimate tkA = (KWASAnimate) getCurrentIxlenia(0).GetComponent(typeof(KWASAnimate));
				tkA.magicShieldFX(false);

				pt.setActorIgnore(getCurrentIxlenia(0), false);
		
				henchmanKC.setBlockKey(false);

				AudioListener tAJ = (AudioListener) getCurrentIxlenia(0).GetComponent(typeof(AudioListener));
				tAJ.enabled = true;

				// The listener added during the handover to the clone is disabled and destroyed
				// here, so each handover adds a fresh one.
				tAJ = (AudioListener) henchManClone.GetComponent(typeof(AudioListener));
				tAJ.enabled = false;
				Destroy(tAJ);

			}

		// A dead clone is left as is: no respawn and no steering while henchManClone still refers
		// to it.
		if (henchmanKA)
		{
			if (henchmanKA.IsDead())
			{
				return;
			}
		}

		// Spawns only when there is a main character, a prefab in henchMan and no existing clone.
		if ( getCurrentIxlenia(0) 
		  && henchMan != null 
		  && henchManClone == null )
		{
			if ( pt == null )
			{
				pt = (PlayerTracker) GameObject.Find("_KWAS_GameObj").GetComponent(typeof(PlayerTracker));
			}
			// Spawn point is two units behind the main character in its local space.
			Vector3 tpos = getCurrentIxlenia(0).transform.TransformPoint(Vector3.forward * -2 );

			// Bit mask of the layers the ground probe may hit; each |= adds one layer index.
			int groundLayer = 1 << 0;
            groundLayer |= 1 << 1;
            groundLayer |= 1 << 9;
            groundLayer |= 1 << 10;
            groundLayer |= 1 << 11;
            groundLayer |= 1 << 13;
            groundLayer |= 1 << 14;
            groundLayer |= 1 << 18;
            groundLayer |= 1 << 19;

			RaycastHit groundPoint = new RaycastHit();
			
			// The line cast runs from 4 units above the point to 10 below it. Example: tpos.y=5
			// casts from y=9 to y=-5, and a hit at 3.2 gives y=3.21. With no hit, the original
			// height is kept.
			Vector3 yOriginToCast = tpos - (Vector3.up * 10);
            Vector3 startYPos = tpos + (Vector3.up * 4);
			
			if ( Physics.Linecast(startYPos, yOriginToCast, out groundPoint, groundLayer) == true)
			{
				tpos.y = groundPoint.point.y;
				tpos.y += 0.01f;
			}

			henchManClone = (GameObject) Instantiate( henchMan, tpos, getCurrentIxlenia(0).transform.rotation);

			// If the prefab has no AI component, one is added with paths, health-bar assets and 12
			// mouse-over texts, all set to the prefab's name.
			AIIxleniaShade tai = (AIIxleniaShade) henchManClone.GetComponent(typeof(AIIxleniaShade));
			if ( tai == null)
			{
				tai = (AIIxleniaShade) henchManClone.AddComponent(typeof(AIIxleniaShade));
				henchManClone.AddComponent(typeof(AIPaths));

				tai.numberFont = numberFont;
				tai.healthBar = healthBar;
				tai.healthBarBG = healthBarBG;

				MouseOverObj tmo = (MouseOverObj) henchManClone.AddComponent(typeof(MouseOverObj));
				tmo.mouseOverText = new string[12];
				for ( int i=0; i<tmo.mouseOverText.Length; i++)
				{
					tmo.mouseOverText[i] = henchMan.name;
				}
			}

			// Any listener on the prefab is removed so the main character's stays the only active
			// one until a handover.
			AudioListener tAJ = (AudioListener) henchManClone.GetComponent(typeof(AudioListener));
			if (tAJ)
			{
				Destroy(tAJ);
			}

			// A prefab tagged Player loses its ColourEngine and gets a PackTextureStarter instead.
			if (henchManClone.tag.Equals("Player"))
			{
				ColourEngine tce = (ColourEngine) henchManClone.GetComponent(typeof(ColourEngine));
				if ( tce )
				{
					tce.enabled = false;
					Destroy(tce);
				}
				henchManClone.AddComponent(typeof(PackTextureStarter));
			}

			mountFlags(henchManClone);

			tai.useAIPaths = false;

			// The clone joins the main character's team. Its rangeAttackDist of 25 is also the
			// follow leash used below.
			henchmanKA = (IxleniaAttack) henchManClone.GetComponent(typeof(IxleniaAttack));
			henchmanKC = (IxleniaControls) henchManClone.GetComponent(typeof(IxleniaControls));
			henchmanKC.monsterMount = true;

			IxleniaAttack tka = (IxleniaAttack) getCurrentIxlenia(0).GetComponent(typeof(IxleniaAttack));
			henchmanKA.setTeamID( tka.getTeamID() );
			henchmanKA.IxleniaSelect_ID = -5;
			henchmanKA.setIsHenchie(true);
			henchmanKA.setIsMainPlayer(false);
			henchmanKA.rangeAttackDist = 25;

			tai.setHenchMan(true);
			tai.setOutOfRange();

			KWASAnimate hIdleCrouch = (KWASAnimate) henchManClone.GetComponent(typeof(KWASAnimate));
			hIdleCrouch.setUpSelectRootAni();

			// Retagged and moved to layer 15; the head camera's culling mask 1<<15 renders only
			// that layer, clearing depth alone.
			henchManClone.tag = "aiPlayer";
			henchManClone.layer = 15;

			if ( getHenchmanCam() == null )
			{
				spawnHeadCam(henchManClone.transform);
			}
			else
			{
				int tLayer = 1<<15;
				getHenchmanCam().cullingMask = tLayer;
				getHenchmanCam().clearFlags = CameraClearFlags.Depth;
			}

			// In a battle zone the clone starts attacking right away.
			if ( inBattleZone == true )
			{
				setHenchieAttack(true);
			}
		}
		else
			if ( henchManClone != null)
			{
				if (henchieIsControlled == true)
				{
					return;
				}
				AIIxleniaShade tai = (AIIxleniaShade) henchManClone.GetComponent(typeof(AIIxleniaShade));

				Vector3 tPos = getCurrentIxlenia(0).transform.position;
				Vector3 tDee = tPos - getCurrentIxlenia(0).transform.TransformDirection(Vector3.forward);

				// While the main character jumps, both targets use the clone's own height, so the
				// jump does not lift the clone.
				if (mainPlayer[0].kc.IsJumping())
				{
					float y = henchManClone.transform.position.y;
					tPos.y = y;
					tDee.y = y;
				}

				// A non-zero flag position overrides both targets. A flag more than 1000 units
				// away is destroyed instead, and normal following continues.
				if ( Slots && Slots.getFlagPos()!=Vector3.zero)
				{
					Vector3 allowedPos = Slots.getFlagPos();
					Vector3 distPFlag = allowedPos - tPos;
					float distShortest = distPFlag.magnitude;

					if (distShortest>1000)
					{
						Slots.destroyFlag();
					}
					else
					{
						tDee = allowedPos;
						tPos = allowedPos;
					}
				}

				// Out of range means beyond rangeAttackDist-1 (24 for 25). The first time starts a
				// 5-second timer and walks the AI to tDee. After that the clone is teleported to
				// tDee each pass. Example: out at t=20 gives timer 25, and at t>=25 it teleports.
				Vector3 dist = henchManClone.transform.position-tPos;
				float distFloat = dist.magnitude;
				if (distFloat> henchmanKA.rangeAttackDist-1)
				{
					if (outOfRangeTimer==0)
					{
						outOfRangeTimer = Time.time +5;
						tai.setOutOfRange();
						tai.setTarget(gameObject.transform, false);
						tai.setDest(tDee);
					}
					else
						if (outOfRangeTimer< Time.time)
						{
							tai.setOutOfRange();
							tai.setDest(Vector3.zero);
							henchManClone.transform.position = tDee;
						}
				}
				else
				{
					// Zero marks the timer as not started. Target choices are re-made only once
					// changeTargetsTimer has passed.
					outOfRangeTimer = 0;

					if (changeTargetsTimer< Time.time)
					{
						// In attack mode it looks for the closest actor of another team near the
						// clone first, then near tPos.
						if (henchieAttack == true && distFloat < henchmanKA.rangeAttackDist)
						{
							Transform t = pt.getClosetsActor(henchManClone.transform.position, henchmanKA.getTeamID(), false, 25);
							if (t==null)
							{
								t = pt.getClosetsActor(tPos, henchmanKA.getTeamID(), false, 25);
							}
							if ( t )
							{
								// A found target is attacked and kept for 6 seconds. If it can't
								// be seen, the clone falls back to following, and teleports to
								// tDee if it still can't see. If it is seen but out of range, the
								// clone walks to it, and a zero timer allows a new choice next
								// pass.
								tai.setTarget(t, true);
								tai.setDest(Vector3.zero);
								changeTargetsTimer = Time.time+ 6;

								if (tai.canSeeTarget()==false)
								{
									tai.setOutOfRange();
									tai.setTarget(gameObject.transform, false);
		                            tai.setDest(tDee);
		                            changeTargetsTimer = 0;
									if (tai.canSeeTarget()==false)
									{
										tai.setOutOfRange();
										tai.setDest(Vector3.zero);
		    		                    henchManClone.transform.position = tDee;
									}
								}
								else
									if ( tai.IsTargetInRange() == false)
									{
										tai.setOutOfRange();
										tai.setTarget(t, false);
										tai.setDest(t.position);
										changeTargetsTimer = 0;
									}
							}
							else
							{
								// With no target the clone follows only when more than 4 units
								// away, so it stays idle inside that radius.
								if (distFloat > 4)
								{
									tai.setOutOfRange();
									tai.setTarget(gameObject.transform, false);
			                        tai.setDest(tDee);

				                    if (tai.canSeeTarget()==false)
						            {
							            tai.setOutOfRange();
							            tai.setDest(Vector3.zero);
		    		                    henchManClone.transform.position = tDee;
				                    }
								}
							}
						}
						else
						{
							// When not attacking, the same 4-unit follow rule applies and the
							// retarget timer is cleared.
							if (distFloat > 4)
							{
								changeTargetsTimer = 0;
								tai.setOutOfRange();
								tai.setTarget(gameObject.transform, false);
		                        tai.setDest(tDee);

			                    if (tai.canSeeTarget()==false)
					            {
						            tai.setOutOfRange();
						            tai.setDest(Vector3.zero);
		    		                henchManClone.transform.position = tDee;
			                    }
							}
						}
					}

					
				}
			}
	}


	/// <summary>
	/// Fetches the PlayerTracker lazily, then sets the ignore state on the character in slot id.
	/// </summary>
	public void mobsIgnore(int id, bool inBool)
	{
		if ( pt == null )
		{
			pt = (PlayerTracker) GameObject.Find("_KWAS_GameObj").GetComponent(typeof(PlayerTracker));
		}
		pt.setActorIgnore(getCurrentIxlenia(id), inBool);
	}

	/// <summary>
	/// In intro scenes outside demo mode, any key loads StartScreen, but input is ignored for the
	/// first half second after the first Update.
	/// </summary>
	void Update () {
		if ( isDemoMode == false )
		{
			if (isIntro && lastCheck == 0 )
			{
				lastCheck = Time.time + 0.50f;
			}
			if ( isIntro && lastCheck < Time.time && Input.anyKey)
			{
				Application.LoadLevel("StartScreen");
			}
		}
	}

	/// <summary>
	/// Waits 0.25 seconds, then runs CreateWebpage as a nested coroutine and waits for it to
	/// finish.
	/// </summary>
	IEnumerator test()
	{
   		yield return new WaitForSeconds(0.25f); 
   		
    	yield return StartCoroutine(CreateWebpage());	
	}




	/// <summary>
	/// The theatre request repeats every step while both objects are set. Henchman logic runs even
	/// in demo mode, and reply polling does not.
	/// </summary>
	void FixedUpdate () {
		if ( httpM != null && spawnerInTheatre != null)
		{
			httpM.goToTheatre(spawnerInTheatre);
		}

		DealWithHenchman();

		if ( isDemoMode == true )
		{
			return;
		}

		// Polling happens only while a registration or key request is outstanding and no httpM
		// exists.
		if ( registerSent == true || keyRequestSent == true )
		{
			if ( httpM == null )
			{
				if ( khttpHasRecievedKMFKey() == true )
				{
					keyRequestSent = false;
				}

				// hasData returns -1 when nothing is waiting. Replies are matched by a marker
				// followed by '|'.
				int message = GameSpy.net.hasData();
				if ( message > -1 || ( keyRequestSent == false && registerSent == false))
				{
					string tStr = GameSpy.net.getData(message);
					
					// A None reply to registration closes the loading screen and reopens
					// registration.
					if ( registerSent == true && tStr.IndexOf("None") > -1 )
					{
						registerSent = false;
						
						loadingScreen tls = (loadingScreen) GameObject.Find("_stuff").GetComponent(typeof(loadingScreen));
						tls.Enabled = false;
						registerIxlenia = true;
						if ( httpM == null )
						{
							connected = false;
						}
					}
					
					tStr = tStr.Replace("\n", "");
					
					// A successful registration saves the serial, then chains straight into a key
					// request.
					if (tStr.IndexOf("regSuccess|") > -1 )
					{
						saveSerial(reg_serial);
						registerSent = false;
						sendKeyRequest();
					}
					else 
						if (tStr.IndexOf("regError|") > -1 )
						{
							// The field after '|' is turned into display text by getTxtRegError.
							// The marker match guarantees that field exists.
							string[] messageSplit = tStr.Split('|');
							reg_error = getTxtRegError(messageSplit[1]);
							registerSent = false;

							loadingScreen tls = (loadingScreen) GameObject.Find("_stuff").GetComponent(typeof(loadingScreen));
							tls.Enabled = false;
							registerIxlenia = true;
							if ( httpM == null )
							{
								connected = false;
							}
						}
						else 
							if (tStr.IndexOf("myUID|") > -1 )
							{
								hasUID = true;
								sendKeyRequest();
							}
							else 
								if (tStr.IndexOf("serverMsg|") > -1 )
								{
									// A server message is logged and clears every request flag.
									string[] messageSplit = tStr.Split('|');
									Debug.Log("serverMsg: " + messageSplit[1]);
									registerSent = false;
									connected = false;
									keyRequestSent = false;
								}
					
					// Once both requests have settled, the connection is reset on the first round
					// or when no httpM exists, and kmfFirstTime is cleared.
					if ( keyRequestSent == false && registerSent == false)
					{
						if ( kmfFirstTime == true  || httpM == null )
						{
							connected = false;
							lastID = -1;
						}
						kmfFirstTime = false;
					}
				}
			}
		}
	}


	/// <summary>
	/// Builds the path "folder/name"; for example ("_selectIxlenia","Teella") loads
	/// "_selectIxlenia/Teella". Resources.Load returns null when nothing matches.
	/// </summary>
	public UnityEngine.Object LoadResource(string inType, string inName, System.Type objType)
	{
		init();

		UnityEngine.Object tObj = Resources.Load(inType +"/" + inName, objType);
		return tObj;
	}

	/// <summary>
	/// One-time setup. Inited is set before the databases open, so any later call returns at once
	/// even if a following step throws.
	/// </summary>
	void init()
	{
		if (Inited == true)
		{
			return;
		}

		// Disables the _aInit component if that scene object exists.
		if (AInit == null)
		{
			if ( GameObject.Find("_aInit") )
			{
				AInit = (_aInit) GameObject.Find("_aInit").GetComponent(typeof(_aInit));
				AInit.tmpImage = null;
				AInit.isLoading = false;
				AInit.enabled = false;
			}
		}

		if ( _httpObject == null )
		{
			GameObject tstuff = GameObject.Find("_stuff");
			if ( tstuff ) 
			{
				loadingScreen tls = (loadingScreen) tstuff.GetComponent(typeof(loadingScreen));
				if ( tls )
				{
					_httpObject = tls.HTTPPlayObj;
				}
			}
		}
		
		httpQ = (httpQuest) this.gameObject.GetComponent(typeof(httpQuest));
		alight = RenderSettings.ambientLight;
		
		Inited = true;

		// Demo mode uses its own save and texture-cache files.
		if (isDemoMode == true)
		{
			openSaveDB("ixlenias_demo.kdf");
			openCacheDB("textureCache_demo.kdf");
		}
		else
		{
			openSaveDB("ixlenias.kdf");
			openCacheDB("textureCache.kdf");
		}
		
		// Demo ID comes from the camera's SpawnPlayerNum. Zero becomes 1, and a default character
		// is saved only when the database is empty.
		if ( isDemoMode == true )
		{
			registerIxlenia = false;
			getPlayersName = false;

			maxID = getMaxID();
			IxleniaCamera tKC = (IxleniaCamera ) GameObject.Find("Player_Camera").GetComponent(typeof(IxleniaCamera));
			ID = tKC.SpawnPlayerNum;
			if (ID == 0 )
			{
				ID = 1;
				if (maxID == 0 ) saveIxlenia(ID, "Dorbera");
				saveCurrentID(ID);
			}
		}
		else if ( isTutorial == true )
		{
			registerIxlenia = false;
			getPlayersName = false;

			if ( Application.loadedLevelName.Equals("StartScreen")==false && demoIxlenia != null )
			{
				if ( isTutorial == true )
				{
					// The tutorial appends a record: a maximum of 3 gives ID 4, while an empty
					// database gives ID 0. tutorialID keeps it.
					maxID = getMaxID();
					if (maxID > 0 )
					{
						maxID++;
					}
					
					ID = maxID;
					tutorialID = maxID;
					saveIxlenia(ID, demoIxlenia.name);
					saveCurrentID(ID);
				}
				else
				{
					maxID = getMaxID();
					if (maxID == 0 )
					{
						maxID++;
						ID = maxID;
						saveIxlenia(ID, demoIxlenia.name);
						saveCurrentID(ID);
					}
					else
					{
						ID = maxID;
					}
				}
			}
			else
			{
				// On StartScreen the tutorial instead removes two locked entries.
				RemoveLockedIxlenia("dorbera");
				RemoveLockedIxlenia("krei");
			}
		}
		else
		{
			// Normal play resumes the saved current ID. An empty database gets a default character
			// with ID 1.
			ID = getCurrentID();
			maxID = getMaxID();
			if (maxID == 0 )
			{
				maxID++;
				ID = maxID;
				saveIxlenia(ID, "Dorbera");
				saveCurrentID(ID);
			}
		}
		if (mainPlayer == null )
		{
			// Three slots start with ID -1, so setXPID never treats them as already loaded.
			mainPlayer = new player_s[3];
			for (int x = 0; x < mainPlayer.Length; x++)
			{
				mainPlayer[x].ID = -1;
			}
		}


		// Player_Camera and InventoryCam are used without a null check, so both must exist.
		GameObject g = GameObject.Find("Player_Camera");

		mo = (MouseOver3D) g.GetComponent(typeof(MouseOver3D));
		Slots = (slots) g.GetComponent(typeof(slots));

		GameObject gInv = GameObject.Find("InventoryCam");
		inv = (Inventory) gInv.GetComponent(typeof(Inventory));

		if ( inBattleZone == true )
		{
			g.camera.farClipPlane = 500;
		}

		GameObject playerSelectSpawner = GameObject.Find("_PlayerSelect");
		if (playerSelectSpawner)
		{
			tt = (TextureTracker) playerSelectSpawner.GetComponent(typeof(TextureTracker));

		}

		setXPID(0, true);

		// Only the normal flow keeps this component and the HTTP object across scene loads. Other
		// modes reset InventoryAVID to three -1 entries.
		if ( subMenuNewIxlenia == false && isDemoMode == false && isIntro == false && isTutorial == false && subMenuNewIxlenia == false )
		{
			DontDestroyOnLoad(this);
			if ( _httpObject != null )
			{
				DontDestroyOnLoad(_httpObject);
			}
		}
		else
		{
			InventoryAVID = new int[3];
			for ( int i=0; i<3; i++)
			{
				InventoryAVID[i] = -1; 
			}
		}
		
		// A stored serial longer than 10 characters counts as registered. A registered, non-demo
		// player then requests a key.
		StringBuilder output = new StringBuilder(1024);
		if (getSerial(output))
		{
			string tStr = output.ToString();
			if ( tStr.Length > 10 )
			{
				// got a regsiterd player
				registerIxlenia = false;
			}
		}


		if ( registerIxlenia == false && isDemoMode == false )
		{
			sendKeyRequest();
		}
	}


	/// <summary>
	/// Reads the model type of the current ID, then rebuilds the preview.
	/// </summary>
	private void getIxleniaInfo(int id)
	{
		StringBuilder tempStr = new StringBuilder(256);
		getMType(ID, tempStr);
		modelType = tempStr.ToString();

		showIxlenia();
	}


	/// <summary>
	/// Maps a model name to the numeric type passed to initXP, matching case-sensitively. For
	/// example "Krei" gives 3, and an unknown name gives 0.
	/// </summary>
	private int getMeshType(string tmpStr)
	{
		int returnInt = 0;
		if ( tmpStr.Equals("Dorbera") == true)
		{
			returnInt = 1;
		}
		else
			if ( tmpStr.Equals("Teella") == true)
			{
				returnInt = 2;
			}
			else
				if ( tmpStr.Equals("DorberaKid") == true)
				{
					returnInt = 9;
				}
				else
					if ( tmpStr.Equals("TeellaKid") == true)
					{
						returnInt = 10;
					}
					else
						if ( tmpStr.Equals("TeellaLive") == true)
						{
							returnInt = 11;
						}
						else
							if ( tmpStr.Equals("Cleria") == true)
							{
								returnInt = 12;
							}
							else
								if ( tmpStr.Equals("Ogre") == true)
								{
									returnInt = 4;
								}
								else
									if ( tmpStr.Equals("Krei") == true)
									{
										returnInt = 3;
									}

		return returnInt;
	}
	
	


	/// <summary>
	/// Returns early if the slot already holds ID. Otherwise it re-initialises XP, resets health,
	/// stamina and mana to full, and sets up the inventory index.
	/// </summary>
	private void setXPID(int id, bool clearXP)
	{
		if (mainPlayer[id].ID == ID)
		{
			return;
		}

		int inType = 1;

		StringBuilder tempStr = new StringBuilder(256);
		getMType(ID, tempStr);
		string tStr = tempStr.ToString();

		inType = getMeshType(tStr);

		if ( clearXP == true)
		{
			closeXP();
		}

		mainPlayer[id].idx = initXP(ID, inType);

		if (mainPlayer[id].ID != ID)
		{
			mainPlayer[id].ID = ID;
			mainPlayer[id].currentHealth = getFullHeal(id);
			mainPlayer[id].currentStam = getFullStam(id);
			mainPlayer[id].currentMana = getFullMana(id);
			setXP(id);
		}

		inv.setupIDX(id, mainPlayer[id].ID, tStr);
	}
	

	/// <summary>
	/// Runs only with a key and a non-empty model type. It releases the old preview's textures
	/// before destroying it.
	/// </summary>
	private void showIxlenia()
	{
		if ( hasKMFKey() == true && modelType.Length > 0 )
		{
		
			if (mainPlayer[0].ixlenia != null)
			{
				tt.removeTexture(mainPlayer[0].ixlenia, true);
				Destroy(mainPlayer[0].ixlenia);
				System.GC.Collect();
			}

			GameObject obj = GameObject.Find("_PlayerSelectSpawner");

			mainPlayer[0].ixlenia = null;
			if (obj)
			{
				// With a _PlayerSelectSpawner the preview sits at its pose; otherwise at the
				// prefab's default. The name comes from the database, falling back to the model
				// type.
				mainPlayer[0].ixlenia = (GameObject) Instantiate( LoadResource("_selectIxlenia", modelType, typeof(GameObject)), obj.transform.position ,obj.transform.rotation);
				StringBuilder tempStr = new StringBuilder(256);
				if (getIxleniaName(ID, tempStr) == true)
				{
					mainPlayer[0].name = tempStr.ToString();
				}
				else
				{
					mainPlayer[0].name = modelType;
				}
			}
			else
			{
				mainPlayer[0].ixlenia = (GameObject) Instantiate( LoadResource("_selectIxlenia", modelType, typeof(GameObject)));
				StringBuilder tempStr = new StringBuilder(256);
				if (getIxleniaName(ID, tempStr) == true)
				{
					mainPlayer[0].name = tempStr.ToString();
				}
				else
				{
					mainPlayer[0].name = modelType;
				}
			}
	

			// For an existing character, XP and current ID are saved and the stored colours and
			// sizes are applied.
			if (newIxlenia == false)
			{
				setXPID(0, true);
				saveCurrentID(ID);


				int tmpMaxColorie = getMaxSurfaces(ID);
				if (tmpMaxColorie > 0)
				{
					ColourEngine tmpce = (ColourEngine) mainPlayer[0].ixlenia.GetComponent(typeof(ColourEngine));
					int[] tmp2iarray = new int[tmpMaxColorie];
			
					Vector4[] liftVecQuat = new Vector4[tmpMaxColorie];
					// The arrays are pinned so the native call can write into them, sized from
					// getMaxSurfaces, and the handles are freed straight after.
					GCHandle b = GCHandle.Alloc(tmp2iarray, GCHandleType.Pinned);
					GCHandle c = GCHandle.Alloc(liftVecQuat, GCHandleType.Pinned);
					getSurfaces(ID, b.AddrOfPinnedObject(), c.AddrOfPinnedObject());
					c.Free();
					b.Free();
			
					tmpce.storeSurfaceColours(modelType, tmpMaxColorie, tmp2iarray,liftVecQuat);
			
					tmpce.setIsPlayer(true);
					tmpce.runColourCode(true);
					yRot = 180;
				}

				int tmpMaxSize = getMaxSizes(ID);
				if (tmpMaxSize > 0)
				{
					ColourEngine tmpce = (ColourEngine) mainPlayer[0].ixlenia.GetComponent(typeof(ColourEngine));
					Vector3[] liftVec = new Vector3[tmpMaxSize];
					int[] tmp2iarray = new int[tmpMaxSize];
					
					
					GCHandle b = GCHandle.Alloc(tmp2iarray, GCHandleType.Pinned);
					GCHandle c = GCHandle.Alloc(liftVec, GCHandleType.Pinned);
					getSizes(ID, b.AddrOfPinnedObject(), c.AddrOfPinnedObject());
					c.Free();
					b.Free();
					
					tmpce.storeSurfaceSizes(modelType, tmpMaxSize, tmp2iarray,liftVec);
					
					yRot = 180;
				}
			}
		}
	}
	
	/// <summary>
	/// The spawn point changes only for a non-empty name. The game is saved unless the level is one
	/// of the four start or creation scenes.
	/// </summary>
	public void savePoint(string spawnerName)
	{
		saveGameTimer = 0;
		if ( spawnerName != null && spawnerName.Length > 0)
		{
			globalSpawnPoint = spawnerName;
		}
		if ( globalLevelToLoad.Equals("StartScreen") == false 
		  && globalLevelToLoad.Equals("newIxlenia") == false
		  && globalLevelToLoad.Equals("StartScreen_demo") == false
		  && globalLevelToLoad.Equals("newIxlenia_demo") == false )
		{
			saveCurrentGame(globalSpawnPoint, globalLevelToLoad);
		}
	}

	/// <summary>
	/// Returns null for an index at or past the slot count.
	/// </summary>
	public Camera getAVCam(int i)
	{
		if ( i < mainPlayer.Length)
		{
			return mainPlayer[i].avatarCam;
		}
		return null;
	}

	public AvatarHudCam getAHC(int i)
	{
		if ( i < mainPlayer.Length)
		{
			return mainPlayer[i].ahc;
		}
		return null;
	}

	public void setLoadTheLevel(bool inBool)
	{
		loadTheLevel = inBool;
	}

	public bool getLoadTheLevel()
	{
		return loadTheLevel;
	}

	/// <summary>
	/// Drops the slot's references only; the GameObject itself is not destroyed here.
	/// </summary>
	public void clearTempSpawn(int id)
	{
		mainPlayer[id].ixlenia = null;
		mainPlayer[id].kwas = null;
		mainPlayer[id].ka = null;
		mainPlayer[id].kc = null;
		mainPlayer[id].avatarCam = null;
		mainPlayer[id].ahc = null;
		mainPlayer[id].name = "";
	}
	
	/// <summary>
	/// Replaces the slot's object with the _netplayers prefab for the current model type. It caches
	/// components from its children, disables the avatar camera and applies stored colours and
	/// sizes.
	/// </summary>
	public GameObject spawnTemp(int id, Vector3 inPos, Quaternion inRot)
	{
		init();

		if (mainPlayer[id].ixlenia != null)
		{
			Destroy(mainPlayer[id].ixlenia);
			mainPlayer[id].ixlenia = null;
		}
		
		Vector3 inPos2 = inPos;
		Quaternion quaternion = inRot;
		
		StringBuilder tempStr = new StringBuilder(256);
		getMType(ID, tempStr);
		string inType = tempStr.ToString();

		mainPlayer[id].ixlenia = (GameObject) Instantiate(LoadResource("_netplayers", inType, typeof(GameObject)), inPos2, quaternion);
		mainPlayer[id].kwas = (KWASAnimate) mainPlayer[id].ixlenia.gameObject.GetComponentInChildren(typeof(KWASAnimate));
		mainPlayer[id].ka = (IxleniaAttack) mainPlayer[id].ixlenia.gameObject.GetComponentInChildren(typeof(IxleniaAttack));
		mainPlayer[id].kc = (IxleniaControls) mainPlayer[id].ixlenia.gameObject.GetComponentInChildren(typeof(IxleniaControls));
		mainPlayer[id].ka.IxleniaSelect_ID = id;
		mainPlayer[id].avatarCam = (Camera) mainPlayer[id].ixlenia.gameObject.GetComponentInChildren(typeof(Camera));
		mainPlayer[id].avatarCam.enabled = false;
		mainPlayer[id].ahc = (AvatarHudCam) mainPlayer[id].avatarCam.gameObject.GetComponent(typeof(AvatarHudCam));
		
		
		int tmpMaxColorie = getMaxSurfaces(ID);
		if (tmpMaxColorie > 0)
		{
			int[] tmp2iarray = new int[tmpMaxColorie];
			
			ColourEngine tmpce = (ColourEngine) mainPlayer[id].ixlenia.GetComponent(typeof(ColourEngine));
			
			Vector4[] liftVecQuat = new Vector4[tmpMaxColorie];
			
			GCHandle b = GCHandle.Alloc(tmp2iarray, GCHandleType.Pinned);
			GCHandle c = GCHandle.Alloc(liftVecQuat, GCHandleType.Pinned);
			getSurfaces(ID, b.AddrOfPinnedObject(), c.AddrOfPinnedObject());
			c.Free();
			b.Free();
			
			tmpce.storeSurfaceColours(inType, tmpMaxColorie, tmp2iarray,liftVecQuat);
		}
		
		int tmpMaxSize = getMaxSizes(ID);

		if (tmpMaxSize > 0)
		{
			ColourEngine tmpce = (ColourEngine) mainPlayer[id].ixlenia.GetComponent(typeof(ColourEngine));
			Vector3[] liftVec = new Vector3[tmpMaxSize];
			int[] tmp2iarray = new int[tmpMaxSize];
			
			GCHandle b = GCHandle.Alloc(tmp2iarray, GCHandleType.Pinned);
			GCHandle c = GCHandle.Alloc(liftVec, GCHandleType.Pinned);
			getSizes(ID, b.AddrOfPinnedObject(), c.AddrOfPinnedObject());
			c.Free();
			b.Free();
			
			tmpce.storeSurfaceSizes(inType, tmpMaxSize, tmp2iarray, liftVec);
		}

		StringBuilder name = new StringBuilder(256);
		if (getIxleniaName(ID, name) == true)
		{
			mainPlayer[id].name = name.ToString();
		}
		else
		{
			// Without a stored name, demo and tutorial runs use the object name minus "(Clone)".
			// Other runs set a null name and raise getPlayersName.
			if ( isDemoMode == true || isTutorial == true)
			{
				mainPlayer[id].name = mainPlayer[id].ixlenia.name.Replace("(Clone)", "");

				// if demo or tutorial, give as spell for demo ;)
				for ( int i=0;i<realmNames.Length; i++)
				{
					// realmNames and spellForge are indexed together; each missing realm is added
					// with 999.
					if (KaRa_hasRealm(realmNames[i]) == false)
					{
						KaRa_addRealm(realmNames[i]);
						spellForge[i].qty = 999;
						ss_setRealmQty(realmNames[i], spellForge[i].qty);
					}
				}
			}
			else
			{
				mainPlayer[id].name = null;
				getPlayersName = true;
			}
		}
		return mainPlayer[id].ixlenia;
	}
}
