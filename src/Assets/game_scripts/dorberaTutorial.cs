/*
 * Runs a scripted tutorial level: intro cutscenes, then staged lessons in rings, a final chase,
 * and a load of the next level. Start switches to the first camera and launches three coroutines.
 * copyTextures finds the player's character and sets done. playDorbera waits for done and the
 * start click, then moves currentCam to 3, which releases playTeella. playTeella hides dorbera,
 * which opens the lesson logic in FixedUpdate. Lessons advance through the active ring,
 * tutorialPicsPos and the two smilieComplete flags, while OnGUI draws screens from the same
 * fields.
 */
using UnityEngine;
using System.Collections;

public partial class dorberaTutorial : MonoBehaviour {
	// Retry Button
	public Texture2D reTry;
	/// <summary>
	/// Set and cleared only by doRetry; while true OnGUI centres the reTry texture on screen.
	/// </summary>
	private bool showReTry;
	
	public Texture2D loadingPic;
	
	// MainScreen Pic
	public Texture2D mainPagePic;
	public Texture2D blk;
	/// <summary>
	/// Shared by the loading screen and the full-screen hint pages as their picture area.
	/// </summary>
	private Rect bgRect;
	
	// Buttons
	public Texture2D buttons;
	private Vector2 buttonPos;
	private Vector2 buttonDim;
	
	// Buttons Pics
	private float BPicsSize;
	/// <summary>
	/// Scale factors for the tutorial picture's slide-out animation in OnGUI: BPicsSize scales size
	/// and pushes it down, BPicsWSize moves it left.
	/// </summary>
	private float BPicsWSize;
	private float lastBPicsTime;
	
	// Loading screen
	private bool isLoading = true;
	/// <summary>
	/// Start screen stays up while isLoading is true. TeellaRun sets it back to true before the
	/// next level loads.
	/// </summary>
	private bool mainScreenInited;
	public GameObject levelMusic;

	// Tutorial Pics
	public Texture2D[] tutorialPics;
	public Texture2D[] tutorialPicsB;
	/// <summary>
	/// When this differs from tutorialPicsPos, OnGUI animates the new picture out before showing it
	/// in its normal place.
	/// </summary>
	private int lastTutorialPicsPos;
	private int tutorialPicsPos;
	private bool showTutorialPic;
	public Texture2D smilie;
	/// <summary>
	/// Two check marks for the current lesson. Index 0 and 1 each mark one task, and both are
	/// cleared when a new lesson begins.
	/// </summary>
	private bool[] smilieComplete = new bool[2];

	// Hints
	public Texture2D[] fullScreenTutorialPics;
	/// <summary>
	/// First index of the current pair of full-screen hint pages. Each pass through the hints shows
	/// fullScrStart and fullScrStart + 1, then adds 2.
	/// </summary>
	private int fullScrStart;
	private bool showFullScreenTut;
	private int fullScrPos;
	private Vector2 fullScrButtonPos;
	/// <summary>
	/// Time before which the full-screen "next" button ignores clicks, so one click can't turn two
	/// pages.
	/// </summary>
	private float fullScreenButtonTimer;
	
	// Player Camera
	public GameObject mainCamera;
	IxleniaCamera kcam;
	
	// Slots
	public slots Slots;
	
	// Brutal Move
	public AudioSource[] brutalMoveSnd;
	
	// Rings
	public GameObject[] rings;
	
	// Dorbera 
	public GameObject dorbera;
	private KWASAni kani;
	public GameObject[] dorberaDests;
	
	// Teella
	public GameObject teella;
	public GameObject teellaShield;
	public GameObject teellaActor;
	private KWASAni tani;
	public GameObject[] teellaDests;
	
	public GameObject ivy;
	public GameObject wallOfFire;
	public GameObject foeSpell;
	
	AIIxleniaShade teella_ais;
	IxleniaControls teella_kc;
	IxleniaAttack teella_ka;
	
	// Spell
	spells Spells;

	// Main Player
	IxleniaAttack ka;
	IxleniaControls kc;
	IxleniaSelect ks;
	MouseOver3D mo;

	// Henchie
	public GameObject henchie;
	
	float lastKeyTimer;
	public animSeqTrig aSeqTrig; // Animation sequence Trigger
	
	/// <summary>
	/// Shows the retry picture for up to 3 s. It checks every 0.1 s and stops early if a
	/// full-screen hint page comes up, so the two never overlap for long.
	/// </summary>
	IEnumerator doRetry() { 
		
		showReTry = true;
		float retyTime=Time.time + 3.0f;
		while(retyTime > Time.time && !showFullScreenTut) {
			yield return new WaitForSeconds(0.1f);
		}
		showReTry = false;
	}
	
	void OnGUI() {
		
		if(showReTry) { 
			Rect rtRect = new Rect((Screen.width * 0.5f)-(reTry.width*0.5f),
				(Screen.height * 0.5f)-(reTry.height*0.5f),reTry.width,reTry.height);
			GUI.DrawTexture(rtRect, reTry);	
		}
		
		DrawLoadingScreen();
		drawFullScreenPic();
		
		if(!isLoading) { 

			if(showTutorialPic) { 

				// The new picture is drawn centred, waits 1.5 s, then shrinks every 0.05 s. From
				// 1.0, the width factor drops below zero on the 13th step (1.0 − 13 × 0.08), about
				// 0.65 s, when the height factor is 0.48. Both then reset and lastTutorialPicsPos
				// catches up.
				if(lastTutorialPicsPos != tutorialPicsPos) { 
					Rect tuteRect = new Rect(((Screen.width*0.5f)-(tutorialPicsB[tutorialPicsPos].width*0.5f))*BPicsWSize,
						(Screen.height*0.5f)-(tutorialPicsB[tutorialPicsPos].height*0.5f)+(1.0f-BPicsSize)*Screen.height,
					tutorialPicsB[tutorialPicsPos].width * BPicsSize,tutorialPicsB[tutorialPicsPos].height * BPicsSize);
					GUI.DrawTexture(tuteRect, tutorialPicsB[tutorialPicsPos], ScaleMode.StretchToFill);
					
					// Zero means no countdown is running yet, so this starts the 1.5 s hold.
					if(lastBPicsTime == 0) { 
						lastBPicsTime = Time.time + 1.5f;
					}
					
					if(lastBPicsTime < Time.time) { 
						lastBPicsTime = Time.time + 0.05f;
						BPicsSize -= 0.04f;
						BPicsWSize -= 0.08f;
						if(BPicsWSize <= 0.0f) {
							lastTutorialPicsPos = tutorialPicsPos;
							BPicsWSize = 1.0f;
							BPicsSize = 1.0f;
							lastBPicsTime = 0;
						}
					}
				}
				else { 
					// In steady state the picture sits at the left edge, 64 px above the bottom.
					Rect tuteRect = new Rect(0,Screen.height-(tutorialPics[tutorialPicsPos].height+64),
					tutorialPics[tutorialPicsPos].width,tutorialPics[tutorialPicsPos].height);
					GUI.DrawTexture(tuteRect, tutorialPics[tutorialPicsPos]);
				}
				
				// The check marks are placed by offsets from the picture's height so they line up
				// with its two task rows.
				if(smilieComplete[0]) { 
					Rect smileiRect = new Rect(15.0f,Screen.height-(tutorialPics[tutorialPicsPos].height+47),
						smilie.width,smilie.height);
					GUI.DrawTexture(smileiRect, smilie);
				}
				if(smilieComplete[1]) { 
					Rect smileiRect = new Rect(15.0f,Screen.height-(tutorialPics[tutorialPicsPos].height+10),
						smilie.width,smilie.height);
					GUI.DrawTexture(smileiRect, smilie);
				}
			}
			
		}
	}
	/// <summary>
	/// Start screen. It returns at once after the start click and comes back when TeellaRun sets
	/// isLoading again.
	/// </summary>
	void DrawLoadingScreen() { 
		
		if(!isLoading) { return; }
		
		initMainScreen();

		Vector3 mx = Input.mousePosition;
		// Input.mousePosition counts y from the bottom, while GUI rects count from the top, so y
		// is flipped before the hit test.
		mx.y = (Screen.height) - mx.y;
		
		// Main Page
		Rect mpRect = new Rect(0,0,Screen.width,Screen.height);
		GUI.DrawTexture(mpRect, blk, ScaleMode.StretchToFill);
		
		Texture2D bgPc = mainPagePic;
		// The title art shows only before the lessons advance. When TeellaRun ends and the screen
		// returns, the loading picture is used instead.
		if(tutorialPicsPos > 1) { bgPc = loadingPic; }
		GUI.DrawTexture(bgRect, bgPc, ScaleMode.StretchToFill);

		Rect buttonRect = new Rect(buttonPos.x,buttonPos.y,buttonDim.x,buttonDim.y);
		if(mo.isMouseOverButton(mx, buttonRect, null)) {
			GUI.DrawTexture(new Rect(buttonPos.x,buttonPos.y,buttonDim.x,buttonDim.y),buttons);
			if(IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.actionButton)) {
				isLoading = false;
				// Blocks the full-screen hint button for 1 s so the click that leaves the start
				// screen doesn't also turn a hint page.
				fullScreenButtonTimer = Time.time + 1.0f;
				if(!levelMusic.active) { levelMusic.active =  true;  }
			}
		}
		mo.handleMouse();
	}
	/// <summary>
	/// Marks a task done and restarts the selector's audio, only on the first completion. Ids of 2
	/// or more are ignored.
	/// </summary>
	void setSmilieComplete(int id) {
		if(id < 2) { if(!smilieComplete[id]) {
				smilieComplete[id] = true;
				ks.gameObject.audio.Stop();
				ks.gameObject.audio.Play();
			} 
		}
	}
	/// <summary>
	/// Advances to the next lesson picture and opens the next pair of hint pages. The
	/// showFullScreenTut check keeps a second call from skipping a lesson while hints are still up.
	/// Because tutorialPicsPos changes here, OnGUI runs the slide-out when the hints close.
	/// </summary>
	void nextTutorial() { 
		if(showFullScreenTut) { return; }
		showFullScreenTut = true;
		showTutorialPic = false;
		tutorialPicsPos++;
		IxleniaInput.input.setMouseLocked(false);
		mo.showMouse(true);
	}
	/// <summary>
	/// While hint pages are up, it hides the 3D mouse drawing and AI GUI and forces the mouse
	/// unlocked and visible every frame.
	/// </summary>
	void drawFullScreenPic() { 
		if(showFullScreenTut) { 

			Vector3 mx = Input.mousePosition;
			mx.y = (Screen.height) - mx.y;
			mo.setNoDraw(true);
			ks.noShowAIGui = true;
			
			// Main Page
			Rect mpRect = new Rect(0,0,Screen.width,Screen.height);
			GUI.DrawTexture(mpRect, blk, ScaleMode.StretchToFill);
			GUI.DrawTexture(bgRect, fullScreenTutorialPics[fullScrPos], ScaleMode.StretchToFill);

			Rect buttonRect = new Rect(fullScrButtonPos.x,fullScrButtonPos.y,buttonDim.x,buttonDim.y);
			if(mo.isMouseOverButton(mx, buttonRect, null)) {

				GUI.DrawTexture(buttonRect,buttons);
				
				if(fullScreenButtonTimer < Time.time && IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.actionButton)) {
					fullScreenButtonTimer = Time.time + 1.0f;
					fullScrPos++;
					// After the second page of the pair, hints close. Lesson pictures and fresh
					// check marks come back, and fullScrStart moves to the next pair.
					if(fullScrPos >= (fullScrStart + 2) ) { 
						showFullScreenTut = false;
						showTutorialPic = true;
						smilieComplete[1] = false;
						smilieComplete[0] = false;

						fullScrStart += 2;
						
						mo.setNoDraw(false);
						ks.noShowAIGui = false;
					}
				}
			}
			IxleniaInput.input.setMouseLocked(false);
			mo.showMouse(true);
			mo.handleMouse();
		}
	}
	private void FixedUpdate() {
		
		// In the editor only, Return steps to the next named camera, at most once per 0.5 s.
		if(Application.isEditor) { 
			if(lastKeyTimer < Time.time) { 
				if(Input.GetKeyDown(KeyCode.Return)) { 
					lastKeyTimer = Time.time + 0.5f;
					switchCamera();
				}
			}
		}
		
		// Head Look
		if(currentCam == 5) { 
			RotateTowardsTarget(teellaActor,ivy.transform.position);
		}

		// Outside the dorbera-hidden block, this second check mark comes from the animation
		// sequence trigger.
		if(wallOfFire && dorbera.active && !smilieComplete[1] && aSeqTrig.getHasTrigger() ) { 
			setSmilieComplete(1);
		}
		// dorbera is hidden at the end of playTeella, so the lesson logic below starts only after
		// the intro cutscene.
		if(!dorbera.active) {

			if(wallOfFire && ks && ks.getCurrentIxlenia(0)) { 
				
				Vector3 dorberaPos = ks.getCurrentIxlenia(0).transform.position;
				// During the wall-of-fire lesson, falling below y 122 always puts the player back
				// at dorberaDests[1]. Below y 132 does so only until the jump task is done.
				if(dorberaPos.y < 122.0f) {
					ks.getCurrentIxlenia(0).transform.position = dorberaDests[1].transform.position;
					ks.getCurrentIxlenia(0).transform.rotation = dorberaDests[1].transform.rotation;
					StartCoroutine(doRetry());
				}
				else if(!smilieComplete[0]){
					if(ks.getCurrentIxlenia(0).transform.position.y < 132.0f) { 
						ks.getCurrentIxlenia(0).transform.position = dorberaDests[1].transform.position;
						ks.getCurrentIxlenia(0).transform.rotation = dorberaDests[1].transform.rotation;
						StartCoroutine(doRetry());
					}
				}
				
				if(!smilieComplete[0] && IxleniaInput.input.getKey(IxleniaInput.KI_Keys.Jump)) { 
					
					KWASAnimate ani = (KWASAnimate)ks.getCurrentIxlenia(0).GetComponent(typeof(KWASAnimate));
					// Holding Jump counts only while the character is in the jumproot animation.
					if(ani.getCurAni()==KWASEngine.KE_ANIMATIONINDEX.KE_jumproot) { 
						
						setSmilieComplete(0);
					}
				}
			}
			else if(!wallOfFire && ks && ks.getCurrentIxlenia(0) && !ks.henchMan) { 
				
				ivy.SetActiveRecursively(false);
				ks.henchMan = henchie;
				Slots.placeFlag(ivy.transform.position);
				rings[1].SetActiveRecursively(true);
				nextTutorial();
			}
			
				
			
			if(rings[1].active && Spells) { 

				// The player is pinned to the ring. Leaving it by more than 2 units snaps them
				// back, resets tilt and turns them to face teella.
				Vector3 plrToRing = ks.getCurrentIxlenia(0).transform.position - rings[1].transform.position;
				if(plrToRing.magnitude > 2.0f) { 
					ks.getCurrentIxlenia(0).transform.position = rings[1].transform.position;
					kcam.setTilt(-20.0f);
					
					// Look at teella
					Vector3 targetPos = ks.getCurrentIxlenia(0).transform.InverseTransformPoint(teella.transform.position);
					// Atan2 of the target's local x and z gives the yaw in degrees needed to face
					// it. This same pattern recurs for every ring snap.
					float angle = Mathf.Atan2(targetPos.x, targetPos.z) * Mathf.Rad2Deg;
					ks.getCurrentIxlenia(0).transform.Rotate(0, angle, 0);
					
					
					
					StartCoroutine(doRetry());
				}
				
				string sNme = Spells.getIconName();
				// Move On
				if(sNme.Length>0) { 
					// With the camera sequence ending on currentCam 7, casting either named spell
					// cuts to Camera7 with the shield shown. input is ignored until switchBack
					// runs, and one check mark is set. switchInProgress blocks repeats during the
					// delay.
					if(currentCam == 7 && sNme.Equals("arrowF")) { 
						if(!switchInProgress) { 
							StartCoroutine(switchToCamera("Camera7",2.0f,true));
							IxleniaInput.input.setIgnore(true);
							arrowShot = true;
							setSmilieComplete(0);
						}
					}
					else if(currentCam == 7 && sNme.Equals("airealstrikeF")) {
						if(!switchInProgress) { 
							StartCoroutine(switchToCamera("Camera7",2.0f,true));
							IxleniaInput.input.setIgnore(true);
							strikeShot = true;
							setSmilieComplete(1);
						}
					}
				}
			}
			else if(rings[2].active) { 
				// Do Slide Attack
				if(ka.InSlideAttack()) { 
					slideDelayTimer = Time.time + 2.0f;
				}
				else if(!ka.InSlideAttack() && slideDelayTimer < Time.time) { 
					Vector3 plrToRing = ks.getCurrentIxlenia(0).transform.position - rings[2].transform.position;
					if(plrToRing.magnitude > 2.0f) { 
						ks.getCurrentIxlenia(0).transform.position = rings[2].transform.position;
						kcam.setTilt(-20.0f);
						
						Vector3 targetPos = ks.getCurrentIxlenia(0).transform.InverseTransformPoint(teella.transform.position);
						float angle = Mathf.Atan2(targetPos.x, targetPos.z) * Mathf.Rad2Deg;
						ks.getCurrentIxlenia(0).transform.Rotate(0, angle, 0);
						
						// A snap back into the ring also moves the lesson on if that lesson's hit
						// has already landed. This covers lessons 2 and 3.
						if(tutorialPicsPos == 2 && dashAttack) { 
							nextTutorial();
						}
						else if(tutorialPicsPos == 3 && dashAttackMouseLocked) { 
							nextTutorial();
						}
						
						StartCoroutine(doRetry());
					}
				}
				// Once both dash hits, plain and shield-locked, are done and the grace period is
				// over, ring 2 gives way to ring 3.
				if(dashAttack && dashAttackMouseLocked && !ka.InSlideAttack() && slideDelayTimer < Time.time) {
					rings[2].SetActiveRecursively(false);
					rings[3].SetActiveRecursively(true);
					ks.getCurrentIxlenia(0).transform.position = rings[3].transform.position;
					
					kcam.setTilt(-20.0f);
					
					Vector3 targetPos = ks.getCurrentIxlenia(0).transform.InverseTransformPoint(teella.transform.position);
					float angle = Mathf.Atan2(targetPos.x, targetPos.z) * Mathf.Rad2Deg;
					ks.getCurrentIxlenia(0).transform.Rotate(0, angle, 0);
					nextTutorial();
				}
				
				// Check if hit with weapon
				if(tutorialPicsPos == 2 && kc.IsWeaponMounted()) { 
					setSmilieComplete(0);
				}
				// Check if shield up
				else if(tutorialPicsPos == 3 && IxleniaInput.input.IsMouseLocked() ) {
					setSmilieComplete(0);
				}

				// Teella and the player should be in the same location for this ring
				RotateTowardsTarget(teella , ks.getCurrentIxlenia(0).transform.position);
				
				// A positive net strike during a slide counts as the dash hit. With the mouse
				// locked it counts for the shield lesson, otherwise for the plain one.
				int netStrike = ka.getNetStrike();
				if(netStrike > 0) { 
					if(IxleniaInput.input.IsMouseLocked() && ka.InSlideAttack()) { 
						dashAttackMouseLocked = true;
						setSmilieComplete(1);
					}
					else if(ka.InSlideAttack()) { 
						dashAttack = true;
						setSmilieComplete(1);
					}
				}
			}
			else if(rings[3].active  && !showFullScreenTut) { 
				// brutalMoveStarted is set inside the coroutine at once, so only one brutalMove
				// runs.
				if(!brutalMoveStarted) { 
					StartCoroutine(brutalMove());
				}
				
				// The lesson ends when teella is grabbing but the player is no longer held. The
				// sounds stop, ring 3 is hidden, and activateTeella follows after 2 s.
				if(teella_kc.IsGrabbing() && !kc.IsGrabbed()) { 
					brutalMoveSnd[0].gameObject.active = false;
					brutalMoveSnd[1].gameObject.active = false;
					brutalMoveSnd[2].gameObject.active = false;
					
					setSmilieComplete(1);
					rings[3].active = false;
					// When Grabbed
					KWASAnimate teellaAni = (KWASAnimate)teella.GetComponent(typeof(KWASAnimate));
					teellaAni.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_root,true,1.0f);

					teella_kc.toggle_Weapon();
					StartCoroutine(activateTeella());
				}
			}
			
			// rezInProgress keeps a single revive pending while the player stays dead.
			if(!rezInProgress && ka.IsDead() ) { 
				StartCoroutine(rez());
			}
		}
		
		// Ending: teella's death while the cutscene actor is hidden starts TeellaRun, locks the
		// cameras and input, and jumps to Camera8.
		if(!teellaActor.active && teella_ka.IsDead()) { 
			setSmilieComplete(0);
			teellaActor.SetActiveRecursively(true);
			StartCoroutine(TeellaRun());
			kcam.setNoUpdate(true);
			mo.showMouse(false);
			mo.setNoDraw(true);
			ks.noShowAIGui = true;
			IxleniaInput.input.setIgnore(true);
			
			currentCam = 8;
			switchCamera();
			
		}
	}
	
	/// <summary>
	/// Waits 1 s, puts the player in ring 3 facing teella, and starts the matching grab animations
	/// on both. The sounds are staggered by 0.25 s.
	/// </summary>
	IEnumerator brutalMove() { 
		brutalMoveStarted = true;
		yield return new WaitForSeconds(1.0f);
		ks.getCurrentIxlenia(0).transform.position = rings[3].transform.position;
		kcam.setTilt(-20.0f);
		
		Vector3 targetPos = ks.getCurrentIxlenia(0).transform.InverseTransformPoint(teella.transform.position);
		float angle = Mathf.Atan2(targetPos.x, targetPos.z) * Mathf.Rad2Deg;
		ks.getCurrentIxlenia(0).transform.Rotate(0, angle, 0);
		
		KWASAnimate ani = (KWASAnimate)teella.GetComponent(typeof(KWASAnimate));
		ani.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_grabtrans,true,1.0f);
		
		ani = (KWASAnimate)ks.getCurrentIxlenia(0).GetComponent(typeof(KWASAnimate));
		ani.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_grabbed,true,1.0f);
		
		brutalMoveSnd[0].gameObject.active = true;
		yield return new WaitForSeconds(0.25f);
		brutalMoveSnd[1].gameObject.active = true;
		brutalMoveSnd[2].gameObject.active = true;
		setSmilieComplete(0);
	}
	
	/// <summary>
	/// Each leg lerps teellaActor from teellaDests[destPos] to the next one. Five legs use
	/// destinations 2 to 7, so teellaDests needs at least 8 entries. The step size sets speed: 0.05
	/// per 10 ms step gives about 21 steps a leg.
	/// </summary>
	IEnumerator TeellaRun() { 
		float[] runSteps = { 0.05f, 0.05f, 0.04f, 0.04f, 0.04f };
		int destPos = 2;
		
		tani.setAnimation(6,true);
		teellaActor.transform.rotation = teellaDests[destPos].transform.rotation;
		
		for(int leg=0;leg<runSteps.Length;leg++) { 
			// The third leg changes to running animation 7 and cuts to the next camera.
			if(leg == 2) { 
				tani.setAnimation(7,true);
				switchCamera();
			}
			
			float runPos = 0.0f;
			while(runPos <= 1.0f) { 
				teellaActor.transform.position = Vector3.Lerp(teellaDests[destPos].transform.position,
					teellaDests[destPos+1].transform.position, runPos);
				yield return new WaitForSeconds(0.01f);
				runPos += runSteps[leg];
			}
			destPos++;
		}
		
		kcam.setNoUpdate(true);
		mo.showMouse(true);
		mo.setNoDraw(true);
		ks.noShowAIGui = true;
		IxleniaInput.input.setIgnore(false);
		
		// Setting isLoading brings the start screen back, now with loadingPic, while the next
		// level loads.
		isLoading = true;
		ks.LoadLevel("krystal_kavern",loadingPic);
	}
	
	/// <summary>
	/// Revives the player 5 s after death and shows the retry picture.
	/// </summary>
	IEnumerator rez() { 
		rezInProgress = true;
		yield return new WaitForSeconds(5.0f);
		StartCoroutine(doRetry());
		ka.rez(true);
		rezInProgress = false;
	}
	
	/// <summary>
	/// After the grab lesson, this moves to the next lesson picture, clears the check marks, and
	/// removes the flag. It lets teella fight by undoing what Start set.
	/// </summary>
	IEnumerator activateTeella() { 
		yield return new WaitForSeconds(2.0f);
		tutorialPicsPos++;
		smilieComplete[1] = false;
		smilieComplete[0] = false;

		
		Slots.destroyFlag();

		teella_ais.dontAttack = false;
		teella_kc.setNoControl(false);
		teella_ka.setStartUpDamageTimer(0);
	}
	
	
	/// <summary>
	/// Cuts to a fixed scene camera for a spell lesson. When the shield is wanted, teella's cast
	/// animation starts at once and the shield appears after the delay. switchInProgress is cleared
	/// even if the camera isn't found, but then switchBack never runs.
	/// </summary>
	IEnumerator switchToCamera(string camName,float delay,bool enabledShield) { 
		switchInProgress = true;
		
		if(enabledShield) { 
			teella_kc.overRideAni = KWASEngine.KE_ANIMATIONINDEX.KE_magiccastroot;
		}
		
		yield return new WaitForSeconds(delay);
		teellaShield.renderer.enabled = enabledShield;
		
		GameObject camerOne = GameObject.Find(camName);
		if(camerOne) { 
			kcam.setNoUpdate(true);
			mo.showMouse(false);
			mo.setNoDraw(true);
			mainCamera.transform.position = camerOne.transform.position;
			mainCamera.transform.rotation = camerOne.transform.rotation;
			StartCoroutine(switchBack());
		}
		switchInProgress = false;
	}
	
	/// <summary>
	/// Returns control 2.5 s after a cut. Once both arrowShot and strikeShot are set, ring 1 hands
	/// over to ring 2.
	/// </summary>
	IEnumerator switchBack() { 
		yield return new WaitForSeconds(2.5f);
		
		kcam.setNoUpdate(false);
		mo.showMouse(true);
		mo.setNoDraw(false);
		
		// set sheild off here
		teellaShield.renderer.enabled = false;
		
		IxleniaInput.input.setIgnore(false);
		
		if(arrowShot && strikeShot) { 
			rings[1].SetActiveRecursively(false);
			rings[2].SetActiveRecursively(true);
			nextTutorial();
		}
		
		teella_kc.overRideAni = KWASEngine.KE_ANIMATIONINDEX.KE_root;
	}
	
	float slideDelayTimer;
	bool switchInProgress;
	bool done;
	bool brutalMoveStarted;
	bool rezInProgress;
	bool dashAttack;
	bool dashAttackMouseLocked;
	bool arrowShot;
	bool strikeShot;
	int currentCam;
	string cameraName;
	/// <summary>
	/// Teella starts unable to attack or be controlled, with its startup damage timer pushed 72000
	/// s ahead. activateTeella sets it back to 0. The first switchCamera shows Camera0 and leaves
	/// currentCam at 1.
	/// </summary>
	void Start () {
		teella_ais = (AIIxleniaShade)teella.GetComponent(typeof(AIIxleniaShade));
		teella_ais.dontAttack = true;
		
		teella_kc = (IxleniaControls)teella.GetComponent(typeof(IxleniaControls));
		teella_kc.setNoControl(true);
		
		teella_ka = (IxleniaAttack)teella.GetComponent(typeof(IxleniaAttack));
		teella_ka.setStartUpDamageTimer(Time.time + 72000);
		
		
		tani = (KWASAni)teellaActor.GetComponent(typeof(KWASAni));
		tani.setAnimation(0,true);
		
		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		
		kani = (KWASAni)dorbera.GetComponent(typeof(KWASAni));
		mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		mo.setNoDraw(true);
		kcam = (IxleniaCamera)mainCamera.GetComponent(typeof(IxleniaCamera));
		kcam.setNoUpdate(true);
		switchCamera();
		
		ks.noShowAIGui = false;
		StartCoroutine(copyTextures());
		StartCoroutine(playDorbera());
		StartCoroutine(playTeella());
	}
	
	/// <summary>
	/// Polls every 0.1 s for the player's character and then caches its spell, attack and control
	/// parts for FixedUpdate. It waits for the colour engine to finish, then gives dorbera the
	/// player's materials, submesh triangles and UVs. Setting done releases playDorbera.
	/// </summary>
	IEnumerator copyTextures() { 

		while(!ks.getCurrentIxlenia(0)) { 
			yield return new WaitForSeconds(0.1f);
		}
		
		Spells = (spells)ks.getCurrentIxlenia(0).GetComponent(typeof(spells));
		
		ka = (IxleniaAttack)ks.getCurrentIxlenia(0).GetComponent(typeof(IxleniaAttack));
		
		kc = (IxleniaControls)ks.getCurrentIxlenia(0).GetComponent(typeof(IxleniaControls));
 
		
		GameObject camelPC = ks.getCurrentIxlenia(0);
		ColourEngine ce = (ColourEngine) camelPC.GetComponent(typeof(ColourEngine));
		
		while(ce.IsWorking() || !ce.HasRun()) { 
			yield return new WaitForSeconds(0.1f);
		}
		
		
		MeshRenderer henrMeshRend = (MeshRenderer)dorbera.GetComponentInChildren(typeof(MeshRenderer));
		henrMeshRend.materials = camelPC.renderer.materials;
		
		MeshFilter henrMeshFil = (MeshFilter)camelPC.GetComponent(typeof(MeshFilter));
		MeshFilter henrMeseFilter = (MeshFilter)dorbera.GetComponentInChildren(typeof(MeshFilter));
		henrMeseFilter.mesh.subMeshCount = henrMeshFil.mesh.subMeshCount;
		
		// subMeshCount is set first so each SetTriangles index exists on the target mesh.
		for(int i=0;i<henrMeshFil.mesh.subMeshCount;i++) { 
			henrMeseFilter.mesh.SetTriangles(henrMeshFil.mesh.GetTriangles(i), i);	
		}
		henrMeseFilter.mesh.uv = henrMeshFil.mesh.uv;
		
		done = true;
		
	}
	/// <summary>
	/// Intro cutscene for teella, started once currentCam reaches 3. It walks the actor in three
	/// stretches with camera cuts between them, casts at ivy, and waits for the spell to land. It
	/// then swaps in the playable teella and finally hands control to the player.
	/// </summary>
	IEnumerator playTeella() { 
		// wait
		while(currentCam != 3) { 
			yield return new WaitForSeconds(0.1f);
		}
		
		tani.setAnimation(1,true);
		
		Vector3 tellaStart = teellaDests[0].transform.position;
		Vector3 tellaEnd = teellaDests[1].transform.position;
		float tellaPos = 0.0f;
		for(;tellaPos<=0.45f;tellaPos+=0.01f) { 
			teellaActor.transform.position = Vector3.Lerp(tellaStart,tellaEnd,tellaPos);
			yield return new WaitForSeconds(0.01f);
		}

		switchCamera();
		GameObject camerInd = GameObject.Find(cameraName);
		
		// During the middle stretch the main camera copies the camera just switched to each step,
		// so it follows the moving scene.
		for(;tellaPos<=0.9f;tellaPos+=0.01f) { 
			teellaActor.transform.position = Vector3.Lerp(tellaStart,tellaEnd,tellaPos);
			mainCamera.transform.position = camerInd.transform.position;
			mainCamera.transform.rotation = camerInd.transform.rotation;
			yield return new WaitForSeconds(0.01f);
		}
		switchCamera();
		
		for(;tellaPos<=1.0f;tellaPos+=0.04f) { 
			teellaActor.transform.position = Vector3.Lerp(tellaStart,tellaEnd,tellaPos);
			yield return new WaitForSeconds(0.01f);
		}
		
		tani.setAnimation(2,true);
		yield return new WaitForSeconds(1.1f);
		switchCamera();
		tani.setAnimation(3,true);
		
		float castTimer = Time.time + 0.6f;
		
		camerInd = GameObject.Find(cameraName);
		
		FollowSpline fSpl = (FollowSpline)camerInd.GetComponent(typeof(FollowSpline));
		if(fSpl) { 
			fSpl.enabled = true;
			while(!fSpl.isAtStop() ) { 
				// Fires the spell once, 0.6 s after the cast animation starts, while the spline
				// camera is moving. Setting castTimer to 0 marks it as fired.
				if(castTimer > 0 && castTimer < Time.time) { 
					
					Vector3 foeStart = teellaActor.transform.position + (teellaActor.transform.up*1.6f);
					Vector3 foeAim = ivy.transform.position+ivy.transform.up;
					
					foeSpell.transform.position = foeStart;
					foeSpell.SetActiveRecursively(true);
					foeSpell.transform.LookAt(foeAim);
		
					castTimer = 0;
				}
				mainCamera.transform.position = camerInd.transform.position;
				mainCamera.transform.rotation = camerInd.transform.rotation;
				yield return new WaitForSeconds(0.01f);
			}
		}
		Vector3 foeStar = teellaActor.transform.position + (teellaActor.transform.up*1.6f);
		Vector3 foeEnd = ivy.transform.position+ivy.transform.up;
		
		// If the spline camera stopped before the 0.6 s ran out, the spell is fired here instead.
		if(castTimer > 0 && castTimer < Time.time) {
			foeSpell.transform.position = foeStar;
			foeSpell.SetActiveRecursively(true);
			foeSpell.transform.LookAt(foeEnd);
			
			castTimer = 0;
		}
		
		StartCoroutine(fireFoe(foeStar,foeEnd));
		
		
		
		tani.setFrame(0);
		tani.setAnimation(4,false);
		yield return new WaitForSeconds(1.0f);
		switchCamera();
		tani.setAnimation(5,true);
		
		// fireFoe hides the spell when it arrives, so the wall of fire appears only after the hit.
		while(foeSpell.active) { 
			yield return new WaitForSeconds(0.01f);
		}
		wallOfFire.SetActiveRecursively(true);
		teellaActor.SetActiveRecursively(false);
		teella.SetActiveRecursively(true);

		yield return new WaitForSeconds(1.0f);
		// Copy Texture back to teella
		MeshRenderer henrMeshRend = (MeshRenderer)teella.GetComponentInChildren(typeof(MeshRenderer));
		henrMeshRend.materials = teellaActor.renderer.materials;
		
		MeshFilter henrMeshFil = (MeshFilter)teellaActor.GetComponent(typeof(MeshFilter));
		MeshFilter henrMeseFilter = (MeshFilter)teella.GetComponentInChildren(typeof(MeshFilter));
		henrMeseFilter.mesh.subMeshCount = henrMeshFil.mesh.subMeshCount;
		for(int i=0;i<henrMeshFil.mesh.subMeshCount;i++) { 
			henrMeseFilter.mesh.SetTriangles(henrMeshFil.mesh.GetTriangles(i), i);	
		}
		henrMeseFilter.mesh.uv = henrMeshFil.mesh.uv;
		
		
		
		camerInd = GameObject.Find(cameraName);
		fSpl = (FollowSpline)camerInd.GetComponent(typeof(FollowSpline));
		if(fSpl) { 
			fSpl.enabled = true;
			while(!fSpl.isAtStop() ) { 
				mainCamera.transform.position = camerInd.transform.position;
				mainCamera.transform.rotation = camerInd.transform.rotation;
				yield return new WaitForSeconds(0.01f);
			}
		}
		
		yield return new WaitForSeconds(1.0f);
		// The player takes dorbera's place and dorbera is hidden, which opens the lesson logic in
		// FixedUpdate.
		ks.getCurrentIxlenia(0).transform.position = dorbera.transform.position;
		ks.getCurrentIxlenia(0).transform.rotation = dorbera.transform.rotation;
		dorbera.SetActiveRecursively(false);
		kcam.setNoUpdate(false);
		mo.setNoDraw(false);
		kani.setAnimation(2,false);
		mo.showMouse( true);


		teella_ais.dontAttack = true;
		teella_kc.setNoControl(true);
		teella_ka.setStartUpDamageTimer(Time.time + 72000);
		showFullScreenTut = true;
		IxleniaInput.input.setMouseLocked(false);
		mo.showMouse(true);

		rings[0].SetActiveRecursively(true);
	}
	/// <summary>
	/// Moves the spell from start to end, 0.02 per step while currentCam is 6, about 51 steps, and
	/// 0.03 otherwise, about 34 steps.
	/// </summary>
	IEnumerator fireFoe(Vector3 foeStart,Vector3 foeEnd) { 
		float fsl = 0;
		while(fsl<=1.0f) { 
			foeSpell.transform.position = Vector3.Lerp(foeStart, foeEnd, fsl);
			
			if(currentCam == 6) { 
				fsl += 0.02f;
			} else { 
				fsl += 0.03f;
			}
			
			yield return new WaitForSeconds(0.01f);
		}
		foeSpell.SetActiveRecursively(false);
	}
	/// <summary>
	/// Waits for the dorbera copy and the start click, then moves hearing to the main camera. It
	/// walks dorbera from dorberaDests[0] to [1] at 0.04 per step, about 25 steps. Its two camera
	/// cuts move currentCam from 1 to 3 and release playTeella.
	/// </summary>
	IEnumerator playDorbera() { 
		// wait
		while(!done) { 
			yield return new WaitForSeconds(0.1f);
		}
		
		while(isLoading) { 
			yield return new WaitForSeconds(0.01f);
		}
		
		mo.showMouse(false);
		
		AudioListener ali = (AudioListener)mainCamera.GetComponent(typeof(AudioListener));
		ali.enabled = true;
		ali = (AudioListener)ks.getCurrentIxlenia(0).GetComponent(typeof(AudioListener));
		ali.enabled = false;

		float cut = 0;
		Vector3 starPos = dorberaDests[0].transform.position;
		Vector3 endPos = dorberaDests[1].transform.position;
		
		while(cut <= 1.0f) { 
			dorbera.transform.position = Vector3.Lerp(starPos,endPos,cut);
			yield return new WaitForSeconds(0.01f);
			cut += 0.04f;
			if(cut > 1.0f) { switchCamera(); }
		}
		
		kani.setAnimation(1,true);
		yield return new WaitForSeconds(1.5f);
		
		switchCamera();
		

	}
		
	void addHenchie() { 
		ks.henchMan = henchie;
	}
	/// <summary>
	/// Moves the main camera to "Camera" + currentCam and then adds one. If that name isn't found,
	/// it wraps to Camera0. Example: with currentCam 4, Camera4 is shown and currentCam becomes 5.
	/// </summary>
	void switchCamera() {
		cameraName = "Camera"+currentCam;
		GameObject camerInd = GameObject.Find(cameraName);
		if(!camerInd) {
			currentCam = 0;
			cameraName = "Camera"+currentCam;
			camerInd = GameObject.Find(cameraName);	
		}
		
		if(camerInd) {
			mainCamera.transform.position = camerInd.transform.position;
			mainCamera.transform.rotation = camerInd.transform.rotation;
			currentCam++;
		}
	}
	
	/// <summary>
	/// Turns obj about its up axis toward a point by at most 200 degrees per second of deltaTime, 4
	/// degrees at a 0.02 s step. It reaches the heading over several calls.
	/// </summary>
	void RotateTowardsTarget(GameObject obj,Vector3 rotTargetPos) { 

			Vector3 targetPos = obj.transform.InverseTransformPoint(rotTargetPos);
			float angle = Mathf.Atan2(targetPos.x, targetPos.z) * Mathf.Rad2Deg;
			angle = Mathf.Clamp(angle, -200.0f*Time.deltaTime, 200.0f*Time.deltaTime);
			obj.transform.Rotate(0, angle, 0);
		
		


	}

}
