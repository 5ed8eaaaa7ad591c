/*
 * Runs a scripted arena tutorial and ending sequence: Start caches animators and components, then
 * starts copyTextures and playScene side by side, with playScene waiting on the done flag that
 * copyTextures sets last. Flow is driven by coroutines that move actors with Vector3.Lerp in fixed
 * steps separated by short WaitForSeconds yields, while OnGUI redraws overlays every frame from
 * shared state such as isLoading, showFullScreenTut, tutorialPicsPos, smilieComplete, namePos and
 * creditPos. After the intro cutscene FixedUpdate checks the current step's two tasks and calls
 * nextTutorial, and drawFullScreenPic pages through two full-screen pictures per step. The last
 * step runs brutalMove, breakBrutalMove and startEpicFight. Once the ring is inactive and mobs
 * compares equal to null, playEndScene leads to fadeToWhite, the credits and loading "mainmenu".
 */
using UnityEngine;
using System.Collections;

public partial class teellaTutorial : MonoBehaviour {
	/// <summary>
	/// Drawn centred on screen by OnGUI while showReTry is set.
	/// </summary>
	public Texture2D reTry;
	private bool showReTry;
	/// <summary>
	/// Shows the retry picture for up to 3 seconds, checking every 0.1 s, and stops early once the
	/// full-screen tutorial opens. An earlier run ending clears the flag even if a later run is
	/// still counting.
	/// </summary>
	IEnumerator doRetry() {
		showReTry=true;
		float tt = Time.time+3;
		
		while (!showFullScreenTut && tt>Time.time) {
			yield return new WaitForSeconds(0.1f);
		}
		showReTry=false;
	}
	
	public Texture2D loadingPic;
	public Texture2D mainPagePic;
	public Texture2D blk;
	// fullscreen bg rect
	private Rect bgRect;
	
	/// <summary>
	/// Highlight texture; it is drawn over a button rect only while the mouse is over that rect.
	/// </summary>
	public Texture2D buttons;
	/// <summary>
	/// Top-left corner of the loading screen's OK button; buttonDim also sizes the full-screen
	/// tutorial button.
	/// </summary>
	private Vector2 buttonPos;
	private Vector2 buttonDim;
	
	/// <summary>
	/// Height scale of the big step picture; it shrinks by 0.04 per animation step and is reset to
	/// 1 when the animation ends.
	/// </summary>
	private float BPicsSize;
	/// <summary>
	/// Width and horizontal-offset factor of the big step picture; it shrinks twice as fast (0.08
	/// per step), and its reaching 0 ends the animation.
	/// </summary>
	private float BPicsWSize;
	/// <summary>
	/// Next time the shrink animation may step; 0 means the timer is not armed.
	/// </summary>
	private float lastBPicsTime;
	/// <summary>
	/// True at start so DrawLoadingScreen covers the scene. noIsLoading clears it one second after
	/// OK, and fadeToWhite sets it again for the closing screen.
	/// </summary>
	private bool isLoading = true;
	private bool noShowButton;
	bool mainScreenInited = false;
	public GameObject levelMusic;
	
	
	/// <summary>
	/// Small step pictures, indexed by tutorialPicsPos and drawn near the bottom-left corner.
	/// </summary>
	public Texture2D[] tutorialPics;
	/// <summary>
	/// Large version of each step picture, shown centred and then shrunk whenever the step changes.
	/// </summary>
	public Texture2D[] tutorialPicsB;
	/// <summary>
	/// Step whose small picture is on screen; while it differs from tutorialPicsPos, the large
	/// picture animation runs.
	/// </summary>
	private int lastTutorialPicsPos;
	private int tutorialPicsPos;
	private bool showTutorialPic = true;
	public Texture2D smilie;
	/// <summary>
	/// Done flags for the two tasks of the current step; each set flag draws a smiley, and both are
	/// cleared whenever the step changes.
	/// </summary>
	private bool[] smilieComplete = new bool[2];
	
	
	public Texture2D[] fullScreenTutorialPics;
	/// <summary>
	/// Index of the first full-screen picture of the current pair; it grows by 2 each time a pair
	/// is closed.
	/// </summary>
	private int fullScrStart;
	private bool showFullScreenTut = false;
	/// <summary>
	/// Full-screen picture being shown; it runs from fullScrStart up to fullScrStart+1.
	/// </summary>
	private int fullScrPos;
	private Vector2 fullScrButtonPos;
	
	/// <summary>
	/// Earliest time a click may page the full-screen tutorial. It is set 1 s ahead after each page
	/// and after the loading OK, so one button release cannot trigger both.
	/// </summary>
	private float fullScreenButtonTimer;
	
	
	/// <summary>
	/// Draw order sets what covers what: name banner, retry, loading screen, full-screen tutorial,
	/// step picture with smileys, then credits. Credits are drawn last, so they appear on top of
	/// the closing loading screen.
	/// </summary>
	private void OnGUI() {
		// namePos -1 hides the banner; the range check lets coroutines write any index without
		// overrunning names.
		if (namePos > -1 && namePos < names.Length) {
			Rect pos = new Rect(0,
					Screen.height -names[namePos].height,
					names[namePos].width,names[namePos].height);
			GUI.DrawTexture(pos, names[namePos]);
		}	
		
		if (showReTry) {
			Rect pos = new Rect(
					Screen.width*0.5f-reTry.width*0.5f,
					Screen.height*0.5f-reTry.height*0.5f,
					reTry.width,reTry.height);
			GUI.DrawTexture(pos, reTry);
		}
		DrawLoadingScreen();
		drawFullScreenPic();
		
		// Step pictures stay hidden behind the loading screen and while showTutorialPic is off
		// during cutscenes and full-screen pages.
		if (!isLoading && showTutorialPic) {
			// draw
			if (lastTutorialPicsPos != tutorialPicsPos) {
				// As BPicsWSize falls, the x offset is scaled down so the picture slides to the
				// left edge, and (1-BPicsSize)*Screen.height pushes it down. At BPicsSize 0.48 it
				// sits 52% of the screen height lower.
				Rect pos = new Rect(
						(Screen.width*0.5f-tutorialPicsB[tutorialPicsPos].width*0.5f)*BPicsWSize,
						Screen.height*0.5f-tutorialPicsB[tutorialPicsPos].height*0.5f+(1-BPicsSize)*Screen.height,
						tutorialPicsB[tutorialPicsPos].width*BPicsSize,
						tutorialPicsB[tutorialPicsPos].height*BPicsSize);
				GUI.DrawTexture(pos, tutorialPicsB[tutorialPicsPos],ScaleMode.StretchToFill);
				// On the first frame of a change, the picture holds at full size for 1.5 s before
				// shrinking starts.
				if (lastBPicsTime == 0) {
					lastBPicsTime = Time.time+1.5f;	
				}
				// Steps every 0.05 s. From 1, the width factor reaches 0.04 after 12 steps and
				// -0.04 after 13, so the shrink takes about 0.65 s. The small picture then
				// replaces it, and the factors reset for the next change.
				if (lastBPicsTime < Time.time) {
					lastBPicsTime = Time.time+0.05f;
					BPicsSize -= 0.04f;
					BPicsWSize -= 0.08f;
					if (BPicsWSize <= 0) {
						lastTutorialPicsPos = tutorialPicsPos;
						BPicsWSize = 1;
						BPicsSize = 1;
						lastBPicsTime = 0;
					}
				}
			}
			else {
				// The small picture sits 64 px above the bottom edge.
				Rect pos = new Rect(0,Screen.height -(tutorialPics[tutorialPicsPos].height+64),
					tutorialPics[tutorialPicsPos].width,tutorialPics[tutorialPicsPos].height);
				GUI.DrawTexture(pos, tutorialPics[tutorialPicsPos]);
			}
			
			
			// Smileys are placed at x 15, 17 px and 54 px below the small picture's top edge, one
			// per task flag.
			if (smilieComplete[0]) {
				Rect pos = new Rect(15,Screen.height -(tutorialPics[tutorialPicsPos].height+47),
					smilie.width,smilie.height);
				GUI.DrawTexture(pos, smilie);
			}
			if (smilieComplete[1]) {
				Rect pos = new Rect(15,Screen.height -(tutorialPics[tutorialPicsPos].height+10),
					smilie.width,smilie.height);
				GUI.DrawTexture(pos, smilie);
			}
		}
		
		// creditPos -1 hides credits; fadeToWhite steps it through the array.
		if (creditPos > -1 && creditPos < credits.Length) {
			Rect pos = new Rect(
					Screen.width*0.5f-credits[creditPos].width*0.5f,
					Screen.height*0.5f-credits[creditPos].height*0.5f,
					credits[creditPos].width,credits[creditPos].height);
			GUI.DrawTexture(pos, credits[creditPos]);
		}
	}
	
	
	/// <summary>
	/// Switches the level music on if needed, then waits 1 s before clearing isLoading, which
	/// releases playScene's wait on the loading screen.
	/// </summary>
	IEnumerator noIsLoading() {
		if (!levelMusic.active) {
			levelMusic.active=true;	
		}
		
		yield return new WaitForSeconds(1);
		isLoading = false;
	}
	
	/// <summary>
	/// Returns at once when not loading. Otherwise it paints a black full-screen layer, the loading
	/// picture and, unless noShowButton is set, the OK button that ends loading.
	/// </summary>
	void DrawLoadingScreen() {
		if (!isLoading) {
			return;	
		}
		initMainScreen();
		
		Vector3 mp = Input.mousePosition;
		// Input.mousePosition counts y from the bottom while GUI rects count from the top, so y is
		// flipped before the hover test.
		mp.y = Screen.height - mp.y;
		Rect blkp = new Rect(0,0,Screen.width, Screen.height);
		GUI.DrawTexture(blkp, blk, ScaleMode.StretchToFill);
		
		Texture2D tex = mainPagePic;
		// Past step 1 the closing loadingPic is used; fadeToWhite sets tutorialPicsPos to 2 for
		// this, so the opening screen shows mainPagePic.
		if (tutorialPicsPos>1) {
			tex = loadingPic;
		}
			
		// screenshot for loading
		GUI.DrawTexture(bgRect, tex, ScaleMode.StretchToFill);
		
			
		// Set by fadeToWhite so the final loading screen cannot be dismissed.
		if (noShowButton) {
			return;	
		}
		// OK
		Rect buttonLoc = new Rect(buttonPos.x,buttonPos.y,buttonDim.x,buttonDim.y);
		if (mo.isMouseOverButton(mp, buttonLoc,null)) {
			GUI.DrawTexture(buttonLoc, buttons, ScaleMode.StretchToFill);			
			// The action button only counts on release while hovering the button.
			if (IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.actionButton)) {
				StartCoroutine(noIsLoading());
				fullScreenButtonTimer= Time.time+1f;
			}
		}
		mo.handleMouse();
	}
	
	/// <summary>
	/// Accepts ids 0 and 1 only. It marks the task once and restarts the audio reached through ks,
	/// so the cue plays from the start a single time per task.
	/// </summary>
	private void setSmilieComplete(int id) {
		if (id < 2 && !smilieComplete[id]) {
			smilieComplete[id] = true;
			ks.audio.Stop();
			ks.audio.Play();
		}
	}
	
	/// <summary>
	/// The guard stops a second call from skipping a step while the pages are open. Incrementing
	/// tutorialPicsPos also queues the shrink animation, which shows once the full-screen pages
	/// close and showTutorialPic is set again.
	/// </summary>
	private void nextTutorial() {
		if (showFullScreenTut) {
			return;	
		}
		showFullScreenTut=true;
		showTutorialPic=false;
		tutorialPicsPos++;
		smilieComplete[1]=false;
		smilieComplete[0]=false;
		IxleniaInput.input.setMouseLocked(false);
		 mo.showMouse(true);
	}
	
	/// <summary>
	/// Each step shows two pages. With fullScrStart 0, the first click moves to page 1 and the
	/// second reaches 2 &gt;= 0+2, which closes the pages, restores the step picture and sets
	/// fullScrStart to 2 for the next pair.
	/// </summary>
	private void drawFullScreenPic() {
		if (showFullScreenTut) {
			Vector3 mp = Input.mousePosition;
			mp.y = Screen.height - mp.y;
			 
			mo.setNoDraw(true);
			ks.noShowAIGui = true;
			
        	// Black layer behind the page so areas outside bgRect stay dark.
        	Rect pos = new Rect(0,0,Screen.width, Screen.height);
        	GUI.DrawTexture(pos, blk, ScaleMode.StretchToFill);
        	
        	// screenshot for tutorial
			GUI.DrawTexture(bgRect,fullScreenTutorialPics[fullScrPos] , ScaleMode.StretchToFill);
			
			Rect buttonLoc = new Rect(fullScrButtonPos.x,fullScrButtonPos.y,buttonDim.x,buttonDim.y);
			if (mo.isMouseOverButton(mp, buttonLoc,null)) {
				GUI.DrawTexture(buttonLoc, buttons, ScaleMode.StretchToFill);
				
				// Pages advance only after fullScreenButtonTimer has passed, giving at least 1 s
				// between pages.
				if (fullScreenButtonTimer<Time.time && IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.actionButton)) {
					fullScreenButtonTimer = Time.time+1;
					fullScrPos++;
					if (fullScrPos >= fullScrStart+2) {
						showFullScreenTut = false;
						showTutorialPic=true;
						smilieComplete[1]=false;
						smilieComplete[0]=false;
						fullScrStart += 2;
						mo.setNoDraw(false);
						ks.noShowAIGui = false;
					}
				}
				
			}
			// Repeated every GUI call while pages are open so the pointer stays free and visible
			// for the button.
			IxleniaInput.input.setMouseLocked(false);
			 mo.showMouse(true);
			mo.handleMouse();
		}
	}
	
	
	
	public GameObject henchie;
	public GameObject mobs;
	public GameObject mymob;
	public GameObject dorberaKombat;
	
	IxleniaAttack ka;
	IxleniaControls kc;
	
	public GameObject krei;
	public GameObject blazie;
	public GameObject cleria;
	public GameObject ogre;
	public GameObject dorbera;
	public GameObject teella;
	public GameObject ivy;
	public GameObject talehma;
	public GameObject drake;
	
	/// <summary>
	/// Looks up the objects named "_PlayerSelect" and "Player_Camera" by name, so the scene must
	/// contain them. The first switchCamera call puts the main camera on "Camera0" and moves
	/// currentCam to 1.
	/// </summary>
	void Start () {
		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		mo=(MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		mo.setNoDraw(true);
		kcam=(IxleniaCamera)mainCamera.GetComponent(typeof(IxleniaCamera));				
		kcam.setNoUpdate(true);
		
		switchCamera();
		ks.noShowAIGui = false;
		
		oani=(KWASAni)ogre.GetComponent(typeof(KWASAni));
		oani.setAnimation(0,true);
		kani=(KWASAni)dorbera.GetComponent(typeof(KWASAni));
		kani.setAnimation(0,true);
		krani=(KWASAni)krei.GetComponent(typeof(KWASAni));
		krani.setAnimation(0,true);
		bani=(KWASAni)blazie.GetComponent(typeof(KWASAni));
		bani.setAnimation(0,true);
		tani=(KWASAni)teella.GetComponent(typeof(KWASAni));
		tani.setAnimation(0,true);
		iani=(KWASAni)ivy.GetComponent(typeof(KWASAni));
		iani.setAnimation(0,true);
		dani=(KWASAni)drake.GetComponent(typeof(KWASAni));
		dani.setAnimation(0,true);
		cani=(KWASAni)cleria.GetComponent(typeof(KWASAni));
		cani.setAnimation(0,true);
		tgani=(KWASAni)teellaGhost.GetComponent(typeof(KWASAni));
		tgani.setAnimation(1,true);
		thani=(KWASAni)talehma.GetComponent(typeof(KWASAni));
		thani.setAnimation(0,true);
		
		// guardsAni is parallel to teellaGuards, with index i animating guard i.
		guardsAni = new KWASAni[teellaGuards.Length];
		int i;
		for (i=0;i<teellaGuards.Length;i++) {
			guardsAni[i] = (KWASAni)teellaGuards[i].GetComponent(typeof(KWASAni));
			guardsAni[i].setAnimation(0,true);
		}
		
		// Both coroutines start together; playScene first waits on done, which copyTextures sets
		// last.
		StartCoroutine(copyTextures());
		StartCoroutine(playScene());
	}
	
	/// <summary>
	/// Slides the player into dorberaKombat, grabs it and holds it for 3 s. brutalInProgress keeps
	/// FixedUpdate from starting a second run meanwhile.
	/// </summary>
	IEnumerator brutalMove() {
		brutalInProgress=true;
		snds[2].active=true;
		
		KWASAnimate k = (KWASAnimate)ks.getCurrentIxlenia(0).GetComponent(typeof(KWASAnimate));
		k.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_grabtrans,true,1);
		k.setFrame(0);
		
		k = (KWASAnimate)dorberaKombat.GetComponent(typeof(KWASAnimate));
		
		// t goes 0, 0.15 … 0.9 and exits at 1.05, so the player is placed 7 times and stops at 90%
		// of the way to a point 0.52 units in front of the opponent.
		float t = 0;
		Vector3 sp = ks.getCurrentIxlenia(0).transform.position;
		Vector3 dp = dorberaKombat.transform.position + (dorberaKombat.transform.forward*0.52f);
		
		
		InSlideAttack = true;
		while (t<=1f) {
			// Resetting slideMeshTimer before each doSlideMesh call forces an afterimage on both
			// sides of the wait.
			slideMeshTimer=0;
			doSlideMesh(ks.getCurrentIxlenia(0));
			RotateTowardsTarget(dorberaKombat, ks.getCurrentIxlenia(0).transform.position);
			RotateTowardsTarget(ks.getCurrentIxlenia(0), dorberaKombat.transform.position);
			ks.getCurrentIxlenia(0).transform.position = Vector3.Lerp(sp,dp,t);
			yield return new WaitForSeconds(0.01f);
			slideMeshTimer=0;
			doSlideMesh(ks.getCurrentIxlenia(0));
			t += 0.15f;
			// The grabbed animation is set at most once, on the first pass after t exceeds 0.5 (t
			// = 0.6), provided IsGrabbed is not already true.
			if (t>0.5f && !k.IsGrabbed()) {
				k.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_grabbed,true,0.55f);
				k.setFrame(0);	
			}
			
			// snds[4] doubles as the already-played flag, so this group of sounds starts once,
			// when t passes 0.8.
			if (!snds[4].active && t>0.8f)	{
				snds[0].active=true;
				snds[1].active=true;
				snds[3].active=true;
				snds[4].active=true;
			}
				
		}
		// Snaps the opponent 0.52 units in front of the player and parents it, so it is carried
		// while player control is off.
		dorberaKombat.transform.position = ks.getCurrentIxlenia(0).transform.position+(ks.getCurrentIxlenia(0).transform.forward*0.52f);
		dorberaKombat.transform.LookAt(ks.getCurrentIxlenia(0).transform.position);
		
		kc.setNoControl(true);
		dorberaKombat.transform.parent = ks.getCurrentIxlenia(0).transform;
		
		// Keeps leaving afterimages every 0.1 s for 3 s before the slide mode ends.
		float sl = Time.time+3;
		while (sl>Time.time) {
			slideMeshTimer=0;
			doSlideMesh(ks.getCurrentIxlenia(0));
			yield return new WaitForSeconds(0.1f);	
		}
		InSlideAttack = false;
		brutalInProgress=false;
		
		StartCoroutine(breakBrutalMove());
	}
	
	/// <summary>
	/// Timeline after the hold: task 1 is marked at 1.25 s, the opponent is dropped 1.5 s later and
	/// pushed back, and after 2 more seconds the ring is removed and the step advances. Turning the
	/// ring off moves FixedUpdate onto its end-scene branch.
	/// </summary>
	IEnumerator breakBrutalMove() {
		yield return new WaitForSeconds(1.25f);
		setSmilieComplete(1);
		
		yield return new WaitForSeconds(1.5f);
		// drop dorbera
		KWASAnimate k = (KWASAnimate)ks.getCurrentIxlenia(0).GetComponent(typeof(KWASAnimate));
		k.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_root,true,1);
		k.setFrame(0);
		kc.setNoControl(false);
		dorberaKombat.transform.parent = null;
		
		k = (KWASAnimate)dorberaKombat.GetComponent(typeof(KWASAnimate));
		k.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_grabbreak,false,0);
		k.setFrame(0);
		
		IxleniaControls k2 = (IxleniaControls)dorberaKombat.GetComponent(typeof(IxleniaControls));
		// Drives the opponent backwards and waits until its controls report the override back at
		// 0.
		k2.setVertOverRideKey(-0.5f);
		yield return new WaitForSeconds(0.1f);
		while (k2.getVertOverRideKey() != 0) {
			yield return new WaitForSeconds(0.01f);	
		}
		
		snds[4].active=false;
		yield return new WaitForSeconds(2);
		
		dorberaKombat.SetActiveRecursively(false);
		ring.active=false;
		// The step changes here without full-screen pages, so only the shrink animation announces
		// it.
		tutorialPicsPos++;
		smilieComplete[1]=false;
		smilieComplete[0]=false;
		
		StartCoroutine(startEpicFight());
	}
	
	/// <summary>
	/// The intro cutscene. It waits for the copied textures and for OK, walks the actors in, plays
	/// the group spell attack, and then hands control to the player in the ring with the first
	/// full-screen pages open.
	/// </summary>
	IEnumerator playScene() {
		while (!done) {
			yield return new WaitForSeconds(0.1f);
		}
		// The main camera's listener is enabled and the player's disabled, so sound follows the
		// cutscene camera.
		AudioListener aa = (AudioListener)mainCamera.GetComponent(typeof(AudioListener));
		aa.enabled=true;
		aa = (AudioListener)ks.getCurrentIxlenia(0).GetComponent(typeof(AudioListener));
		aa.enabled=false;
		
		yield return new WaitForSeconds(1);
		
		mo.setNoDraw(true);
		kcam.setNoUpdate(true);
		ks.noShowAIGui = true;
		
		// The whole cast is hidden and revealed stage by stage below.
		ogre.SetActiveRecursively(false);
		cleria.SetActiveRecursively(false);
		dorbera.SetActiveRecursively(false);
		ivy.SetActiveRecursively(false);
		talehma.SetActiveRecursively(false);
		drake.SetActiveRecursively(false);
		blazie.SetActiveRecursively(false);
		krei.SetActiveRecursively(false);
		dorberaKombat.SetActiveRecursively(false);
		teellaGhost.SetActiveRecursively(false);
		
		teella.SetActiveRecursively(false);
		
		// Released by noIsLoading one second after OK on the loading screen.
		while (isLoading) {
			yield return new WaitForSeconds(0.01f);	
		}
		mo.showMouse(false);
		
		yield return new WaitForSeconds(1);
		// start scene
		teella.SetActiveRecursively(true);
		
		float t = 0;
		
		Vector3 sp = teella.transform.position;
		
		Vector3 dp = teellaDests[0].transform.position;
		teella.transform.LookAt(dp);
		// Steps of 0.05 every 0.01 s give about 20 moves, so the walk-in takes roughly a fifth of
		// a second plus frame time.
		while (t<=1f) {
				teella.transform.position = Vector3.Lerp(sp,dp,t);
				yield return new WaitForSeconds(0.01f);
				t+=0.05f;
		}
		namePos = 8;
		StartCoroutine(turnNameOffIn(2.5f));
		tani.setAnimation(1,true);
		
		// move teellaguards infront of teella
		Vector3[] guardSP = new Vector3[3];
		guardSP[0] = teellaGuards[0].transform.position;
		guardSP[1] = teellaGuards[1].transform.position;
		guardSP[2] = teellaGuards[2].transform.position;
		
		Vector3[] guardDP = new Vector3[3];
		guardDP[0] = teella.transform.position-teella.transform.right;
		guardDP[1] = teella.transform.position+teella.transform.right;
		
		yield return new WaitForSeconds(1);
		guardsAni[0].setAnimation(1,true);
		guardsAni[1].setAnimation(1,true);
		
		t=0;
		while (t<=1f) {
				teellaGuards[0].transform.position = Vector3.Lerp(guardSP[0],guardDP[0],t);
				teellaGuards[1].transform.position = Vector3.Lerp(guardSP[1],guardDP[1],t);
				yield return new WaitForSeconds(0.01f);
				t+=0.05f;
		}
		
		t=0;
		
		guardsAni[2].setAnimation(1,true);		
		
		sp = teella.transform.position;
		dp = teellaDests[1].transform.position;
		
		// recalc new guard pos against teella new position
		guardSP[0] = teellaGuards[0].transform.position;
		guardSP[1] = teellaGuards[1].transform.position;
		guardSP[2] = teellaGuards[2].transform.position;
		
		guardDP = new Vector3[3];
		guardDP[0] = teellaDests[1].transform.position-teella.transform.right;
		guardDP[1] = teellaDests[1].transform.position+teella.transform.right;
		// The third guard goes two units left of the second waypoint and one unit behind it.
		guardDP[2] = teellaDests[1].transform.position-(teella.transform.right*2)-teellaDests[1].transform.forward;

		tani.setAnimation(0,true);
		
		// Each switchCamera moves to the next numbered camera; cameraName then names the object
		// whose FollowSpline drives this shot.
		switchCamera();
		GameObject camp = GameObject.Find(cameraName);
		FollowSpline fs = (FollowSpline)camp.GetComponent(typeof(FollowSpline));
		
		while (t<=1f) {
			RotateTowardsTarget(teellaGuards[2],guardDP[2]);
				int i;
				for (i=0;i < teellaGuards.Length;i++) {
					teellaGuards[i].transform.position = Vector3.Lerp(guardSP[i],guardDP[i],t);
				}
				teella.transform.position = Vector3.Lerp(sp,dp,t);
				yield return new WaitForSeconds(0.01f);
				// With steps of 0.01 the walk takes about 100 iterations; the spline camera is
				// switched on halfway.
				t+=0.01f;
				if (t >= 0.5f && !fs.enabled) {
					fs.enabled=true;	
				}
		}
		
		// Waits until the spline reports stopIDX 2 before the head turn.
		while (fs.stopIDX<2) {
			yield return new WaitForSeconds(0.01f);	
		}
		
		
		
		// teellaTurnHead activates dorbera halfway through the turn, which is what ends the wait
		// just below.
		StartCoroutine(teellaTurnHead());
		tani.setAnimation(1,true);
		
		// reset guards
		guardsAni[0].setAnimation(0,true);
		guardsAni[1].setAnimation(0,true);
		guardsAni[2].setAnimation(0,true);
		
		
		while (!dorbera.active) {
			yield return new WaitForSeconds(0.01f);	
		}
		t=0;
		
		// dorbera
		kani.setAnimation(1,true);
		sp = dorbera.transform.position;
		// dorbera stops 1.8 units in front of the first waypoint.
		dp = teellaDests[0].transform.position+(teellaDests[0].transform.forward*1.8f);
		while (t<=1) {
			RotateTowardsTarget(dorbera,teella.transform.position);
			dorbera.transform.position = Vector3.Lerp(sp,dp,t);
			yield return new WaitForSeconds(0.01f);
			t+=0.05f;
		}
		kani.setAnimation(2,true);
		
		while (!fs.isAtStop()) {
			yield return new WaitForSeconds(0.01f);
		}
		
		yield return new WaitForSeconds(1);
		switchCamera();
		
		namePos = 7;
		StartCoroutine(turnNameOffIn(2));
		guardsAni[0].transform.LookAt(ogre.transform.position);
		guardsAni[1].transform.LookAt(krei.transform.position);
		guardsAni[2].transform.LookAt(cleria.transform.position);
		teella.transform.LookAt(dorbera.transform.position);
		
		yield return new WaitForSeconds(2);
		
		// Seven attackers are revealed and walked to a formation set relative to dorbera; for
		// example objsDP[5] is 2.25 units behind and 0.5 to the left of dorbera.
		GameObject[] objs = new GameObject[7];
		objs[0] = ivy;
		iani.setAnimation(1,true);
		ivy.SetActiveRecursively(true);
		Vector3[] objsSP = new Vector3[7];
		objsSP[0] = ivy.transform.position;
		objs[1] = cleria;
		cani.setAnimation(1,true);
		cleria.SetActiveRecursively(true);
		objsSP[1] = cleria.transform.position;
		objs[2] = drake;
		drake.SetActiveRecursively(true);
		objsSP[2] = drake.transform.position;
		dani.setAnimation(1,true);
		objs[3] = krei;
		krani.setAnimation(1,true);
		krei.SetActiveRecursively(true);
		objsSP[3] = krei.transform.position;
		objs[4] = blazie;
		blazie.SetActiveRecursively(true);
		objsSP[4] = blazie.transform.position;
		bani.setAnimation(1,true);
		objs[5] = ogre;
		oani.setAnimation(1,true);
		ogre.SetActiveRecursively(true);
		objsSP[5] = ogre.transform.position;
		objs[6] = talehma;
		talehma.SetActiveRecursively(true);
		objsSP[6] = talehma.transform.position;
		
		Vector3[] objsDP = new Vector3[7];
		objsDP[0] = dorbera.transform.position-dorbera.transform.forward+(dorbera.transform.right);
		objsDP[1] = dorbera.transform.position-(dorbera.transform.forward*0.5f)-(dorbera.transform.right*2.5f);
		objsDP[2] = dorbera.transform.position-(dorbera.transform.forward*1.5f)-(dorbera.transform.right*3.5f);
		objsDP[3] = dorbera.transform.position-(dorbera.transform.forward*0.5f)+(dorbera.transform.right*3.5f);
		objsDP[4] = dorbera.transform.position-(dorbera.transform.forward*1.5f)+(dorbera.transform.right*4.5f);
		objsDP[5] = dorbera.transform.position-(dorbera.transform.forward*2.25f)-(dorbera.transform.right*0.5f);
		objsDP[6] = dorbera.transform.position-(dorbera.transform.forward*1.5f)+(dorbera.transform.right*2.25f);
		
		
		
		t=0;
		switchCamera();
		teellaHeadReset();
		camp = GameObject.Find(cameraName);
		fs = (FollowSpline)camp.GetComponent(typeof(FollowSpline));

		while (t<=1f) {
			int i;
			for (i=0;i < objsDP.Length;i++) {
				objs[i].transform.position = Vector3.Lerp(objsSP[i],objsDP[i],t);				
			}
			yield return new WaitForSeconds(0.01f);
			t+=0.05f;
		}
		cani.setAnimation(2,true);
		iani.setAnimation(0,true);
		
		dani.setAnimation(0,true);
		krani.setAnimation(2,true);
		
		bani.setAnimation(0,true);
		oani.setAnimation(2,true);
		// Sets the level music's playback position to 53 seconds for the following sequence.
		levelMusic.audio.time = 53;
		// Runs alongside the spline pan, timing its own banners.
		StartCoroutine(panNames(fs));
		
		
		// Tightness is changed as the spline passes indices 2, 4, 6, 7 and 8; it then runs on to
		// stopIDX 10 before the spells start.
		if (fs) {
			fs.enabled = true;
			while (fs.currentIDX<2) {yield return new WaitForSeconds(0.01f);}
			fs.Tightness = 0.5f;
			
			while (fs.currentIDX<4) {yield return new WaitForSeconds(0.01f);}
			
			fs.Tightness=0.1f;
			
			while (fs.currentIDX<6) {yield return new WaitForSeconds(0.01f);}
			fs.Tightness=0.5f;		
			
			while (fs.currentIDX<7) {yield return new WaitForSeconds(0.01f);}
			
			fs.Tightness=0.1f;
			
			while (fs.currentIDX<8) {yield return new WaitForSeconds(0.01f);}
			fs.Tightness=0.01f;	
			fs.stopIDX = 10;
			
			while (!fs.isAtStop()) {yield return new WaitForSeconds(0.01f);}
		}
		
		
		yield return new WaitForSeconds(1);
		
		// cast spells
		KWASAni[] attackerAni = new KWASAni[7];
		KWASAni[] defenderAni = new KWASAni[7];
		GameObject[] attackerShots = new GameObject[7];
		GameObject[] attackerMount = new GameObject[7];
		GameObject[] defender = new GameObject[7];
		Transform[] attackerWeapon = new Transform[7];
		float[] shotHeight = new float[7];
		
		objs[0] = dorbera;
		attackerAni[0] = kani;
		defenderAni[0] = tani;
		defender[0] = teella;
		attackerShots[0] = (GameObject)Instantiate(shots[0]);
		attackerShots[0].SetActiveRecursively(false);
		attackerMount[0] = (GameObject)Instantiate(weaponMounts[0]);
		attackerMount[0].SetActiveRecursively(true);
		attackerMount[0].transform.parent = objs[0].transform;
		attackerAni[0].mount(attackerMount[0].transform,"l_hand_mount");
		attackerWeapon[0] = objs[0].transform.Find("weapon");
		shotHeight[0] = 2;
		
		
		
		
		
		objs[1] = ogre;
		attackerAni[1] = oani;
		defenderAni[1] = guardsAni[0];
		defender[1] = teellaGuards[0];
		attackerShots[1] = (GameObject)Instantiate(shots[1]);
		attackerShots[1].SetActiveRecursively(false);
		attackerMount[1] = (GameObject)Instantiate(weaponMounts[1]);
		attackerMount[1].SetActiveRecursively(true);
		attackerMount[1].transform.parent = objs[1].transform;
		attackerAni[1].mount(attackerMount[1].transform,"l_hand_mount");
		attackerWeapon[1] = objs[1].transform.Find("weapon");
		shotHeight[1] = 1;
		
		objs[2] = cleria;
		attackerAni[2] = cani;
		defenderAni[2] = guardsAni[2];
		defender[2] = teellaGuards[2];
		attackerShots[2] = (GameObject)Instantiate(shots[2]);
		attackerShots[2].SetActiveRecursively(false);
		attackerMount[2] = (GameObject)Instantiate(weaponMounts[2]);
		attackerMount[2].SetActiveRecursively(true);
		attackerMount[2].transform.parent = objs[2].transform;
		attackerAni[2].mount(attackerMount[2].transform,"r_hand_mount");
		attackerWeapon[2] = objs[2].transform.Find("weapon");
		shotHeight[2] = 2.3f;
		
		objs[3] = krei;
		attackerAni[3] = krani;
		defenderAni[3] = guardsAni[1];
		defender[3] = teellaGuards[1];
		attackerShots[3] = (GameObject)Instantiate(shots[3]);
		attackerShots[3].SetActiveRecursively(false);
		attackerMount[3] = (GameObject)Instantiate(weaponMounts[3]);
		attackerMount[3].SetActiveRecursively(true);
		attackerMount[3].transform.parent = objs[3].transform;
		attackerAni[3].mount(attackerMount[3].transform,"l_hand_mount");
		attackerWeapon[3] = objs[3].transform.Find("weapon");
		shotHeight[3] = 1;
		
		objs[4] = blazie;
		attackerAni[4] = bani;
		defenderAni[4] = guardsAni[1];
		defender[4] = teellaGuards[1];
		attackerShots[4] = (GameObject)Instantiate(shots[4]);
		attackerShots[4].SetActiveRecursively(false);
		// blazie and talehma have no mount or weapon; the null checks in the loop skip those steps
		// for them.
		attackerMount[4] = null;
		attackerWeapon[4] = null;
		shotHeight[4] = 1;
		
		objs[5] = talehma;
		attackerAni[5] = thani;
		defender[5] = teellaGuards[0];
		defenderAni[5] = guardsAni[0];
		attackerShots[5] = (GameObject)Instantiate(shots[5]);
		attackerShots[5].SetActiveRecursively(false);
		attackerMount[5] = null;
		attackerWeapon[5] = null;
		shotHeight[5] = 1;
		
		//boom!
		
		Vector3[] attackersCurPos = new Vector3[7];
		
		// Per attacker: start cast animation 3 and hide the weapon. On its last frame, launch the
		// shot from one unit forward and up, aim at the target's chest height, unmount, and return
		// to animation 2. Launched shots lerp on the shared t.
		t=0;
		while (t < 1) {
			int i;
			for (i=0;i<6;i++) {
				if (attackerShots[i] && !attackerShots[i].active) {
					if (attackerAni[i].getAniIdx() != 3) {
						attackerAni[i].setAnimation(3,true);
						attackerAni[i].setFrame(0);	
						if (attackerWeapon[i]) {
							attackerWeapon[i].renderer.enabled = false;	
						}
						yield return new WaitForSeconds(0.01f);
					}
					else if (attackerAni[i].getAniIdx() == 3 &&
						attackerAni[i].getCurrentFrame() == attackerAni[i].getEndFrame()-1) {
						attackerShots[i].SetActiveRecursively(true);
						if (attackerMount[i]) {
							attackerAni[i].unmount(attackerMount[i].transform);	
						}
						attackersCurPos[i] = objs[i].transform.position+objs[i].transform.forward+objs[i].transform.up;
						attackerShots[i].transform.position = attackersCurPos[i];
						attackerShots[i].transform.LookAt(defender[i].transform.position+
							(defender[i].transform.up*shotHeight[i]));
						attackerAni[i].setAnimation(2,true);
						if (attackerWeapon[i]) {
							attackerWeapon[i].renderer.enabled = true;	
						}
					}
				}
				else if (attackerShots[i] && attackerShots[i].active) {
						attackerShots[i].transform.position = Vector3.Lerp(
							attackersCurPos[i],
							defender[i].transform.position+(defender[i].transform.up*shotHeight[i]),
							t);
				}
			}
			yield return new WaitForSeconds(0.01f);
			// t advances only once dorbera's shot is active, so every shot reaches its target when
			// t reaches 1 (20 steps), however late it launched. One camera change happens past t
			// 0.5 if currentCam is 4.
			if (attackerShots[0].active) {
				t += 0.05f;
				if (t > 0.5f && currentCam == 4) {
					switchCamera();
					camp = GameObject.Find(cameraName);
					fs = (FollowSpline)camp.GetComponent(typeof(FollowSpline));
					if (fs)
						fs.enabled = true;
				}
			}
		}
		// Each explosion is paired with the defender of the same index; the shots are destroyed
		// and the defenders start their hit animation.
		for (int i=0;i < explosions.Length;i++) {
			explosions[i].transform.position = defender[i].transform.position;
			explosions[i].SetActiveRecursively(true);
			Destroy(attackerShots[i]);
			defenderAni[i].setAnimation(2,true);
			defenderAni[i].setFrame(0);
		}
	
		// teella is pushed 4 units back while her animation plays in reverse, then animation 3
		// starts from frame 0.
		tani.playAnimationForward(false);
		sp = tani.transform.position;
		dp = tani.transform.position-(tani.transform.forward*4);
		float ct = 0;
		while (ct <= 1) {
			teella.transform.position = Vector3.Lerp(sp,dp,ct);
			yield return new WaitForSeconds(0.01f);
			ct+=0.05f;
		}
		
		tani.playAnimationForward(true);
		tani.setAnimation(3,true);
		tani.setFrame(0);
		
		while (!fs.isAtStop()) {
			yield return new WaitForSeconds(0.01f);	
		}
		yield return new WaitForSeconds(1);
		
		// change screen
		showFullScreenTut = true;
		
		mo.setNoDraw(false);
		kcam.setNoUpdate(false);
		ks.noShowAIGui = false;
		mo.showMouse(true);
		ring.active=true;
		ks.getCurrentIxlenia(0).transform.position = ring.transform.position;
		ks.getCurrentIxlenia(0).transform.rotation = ring.transform.rotation;
		
		dorberaKombat.SetActiveRecursively(true);
		// ais is used by FixedUpdate to refill the opponent's health on every tick while the ring
		// is active.
		ais= (AIIxleniaShade)dorberaKombat.GetComponent(typeof(AIIxleniaShade));
		
		
		ogre.SetActiveRecursively(false);
		cleria.SetActiveRecursively(false);
		dorbera.SetActiveRecursively(false);
		ivy.SetActiveRecursively(false);
		talehma.SetActiveRecursively(false);
		drake.SetActiveRecursively(false);
		blazie.SetActiveRecursively(false);
		krei.SetActiveRecursively(false);
		teella.SetActiveRecursively(false);
		teellaGuards[0].SetActiveRecursively(false);
		teellaGuards[1].SetActiveRecursively(false);
		teellaGuards[2].SetActiveRecursively(false);
		// The value passed is minus 85% of the full heal; with a full heal of 200 that is -170.
		ks.setModHealth(0,0);
		ks.setCurrentHealth(0,-(ks.getFullHeal(0)*0.85f));
		
		ka.setHealth(0);
		
		
	}
	
	/// <summary>
	/// Assigns the henchman object and waits until getHenchman returns one, then frames it for 2.5
	/// s with its name banner before returning control and spawning the enemies.
	/// </summary>
	IEnumerator startEpicFight() {
		ks.henchMan = henchie;
		while (!ks.getHenchman()) {
			yield return new WaitForSeconds(0.01f);
		}
		
		mo.setNoDraw(true);
		kcam.setNoUpdate(true);
		ks.noShowAIGui = true;
		mo.showMouse(false);
		
		showTutorialPic=false;
		
		// position henchie
		ks.getHenchman().transform.position = ks.getCurrentIxlenia(0).transform.position+(ks.getCurrentIxlenia(0).transform.right*4);
		mainCamera.transform.position = ks.getHenchman().transform.position+(ks.getHenchman().transform.forward*2)+(ks.getHenchman().transform.up*2.2f);
		mainCamera.transform.LookAt(ks.getHenchman().transform.position+(ks.getHenchman().transform.up*1.5f));
		
		namePos = 9;
		StartCoroutine(turnNameOffIn(2.5f));
		yield return new WaitForSeconds(2.5f);
		
		mo.setNoDraw(false);
		kcam.setNoUpdate(false);
		ks.noShowAIGui = false;
		mo.showMouse(true);
		showTutorialPic=true;
		
		// spawn enemies
		mobs.SetActiveRecursively(true);
		mymob.SetActiveRecursively(true);
		
		AISpawner spawner =(AISpawner)mymob.GetComponent(typeof(AISpawner));
    	// The spawner is set to team 0.
    	spawner.setTeamID(0);
	}
	
	/// <summary>
	/// Shows banners 0 to 6 in turn, each after its own short delay and for tt seconds (1.8 for
	/// banner 5, otherwise 2). The whole run takes 3.35 s of delays plus 13.8 s of display, 17.15 s
	/// in all.
	/// </summary>
	IEnumerator panNames(FollowSpline fs) {
		int i;
		for (i=0;i < 7;i++) {
			float tt=2f;
			switch (i) {
			case 0:
				yield return new WaitForSeconds(1);
				break;
			case 1:
				yield return new WaitForSeconds(0.25f);
				break;
			case 2:
				yield return new WaitForSeconds(1.5f);
				break;
			case 3:
				yield return new WaitForSeconds(0.2f);
				break;
			case 4:
				yield return new WaitForSeconds(0.05f);
				break;
			case 5:
				yield return new WaitForSeconds(0.1f);
				tt=1.8f;
				break;
			default:
				yield return new WaitForSeconds(0.25f);
				break;
			}
			
			
			namePos = i;
			yield return new WaitForSeconds(tt);	
			namePos = -1;
		}
		
		namePos = -1;
	}
	
	/// <summary>
	/// Clears whichever banner is showing when the time runs out, not only the one that started it.
	/// </summary>
	IEnumerator turnNameOffIn(float inTime) {
		yield return new WaitForSeconds(inTime);
		namePos = -1;
	}
	
	/// <summary>
	/// Turns teella's head node from identity to -65 degrees around z in about 20 steps of 0.05.
	/// Past t 0.5 it activates dorbera, which playScene is waiting for.
	/// </summary>
	IEnumerator teellaTurnHead() {
		yield return new WaitForSeconds(0.2f);
		
		int nIdx = tani.getNodeIdx("head");
		Quaternion[] k = new Quaternion[1];
		Quaternion q2 = Quaternion.Euler(Vector3.zero);
		Quaternion q = Quaternion.Euler(new Vector3(0,0,-65));
		
		float t=0;
		while (t <= 1) {
			k[0] = Quaternion.Lerp(q2,q,t);
			t+=0.05f;
			tani.setDorberaNodeInfo(nIdx,k);
			
			yield return new WaitForSeconds(0.01f);	
			
			if (!dorbera.active && t > 0.5f)
				dorbera.SetActiveRecursively(true);
		}
	}
	
	/// <summary>
	/// Writes the identity rotation back to the head node, undoing teellaTurnHead.
	/// </summary>
	private void teellaHeadReset() {
		int nIdx = tani.getNodeIdx("head");
		Quaternion[] k = new Quaternion[1];
		
		k[0] = Quaternion.Euler(new Vector3(0,0,0));
		tani.setDorberaNodeInfo(nIdx,k);
	}
	
	
	
	/// <summary>
	/// gs runs 0, 0.15 … 0.9, giving 7 steps. Glow intensity ends 1.8 above its start and blur
	/// iterations end +2 ((int)(3*0.9)). The white tint starts once gs passes 0.1, and snds[12]
	/// plays once gs passes 0.5.
	/// </summary>
	IEnumerator fadeToWhite() {
		fadeStarted = true;
		GlowEffectIsland g = (GlowEffectIsland)mainCamera.GetComponent(typeof(GlowEffectIsland));
	
		float gs = 0;
		float glowIntense = g.glowIntensity;
		int blurrIter = g.blurIterations;
		while (gs <=1 ) {
			
			g.glowIntensity = glowIntense+(2*gs);
			g.blurIterations = blurrIter+(int)(3*gs);
			if (gs > 0.1f) {
				g.glowTint = Color.white*gs;	
			}
			yield return new WaitForSeconds(0.05f);	
				
			gs+=0.15f;
			if (!snds[12].active && gs >0.5f) {
				snds[12].active = true;	
			}
		}
		// goto next level
		yield return new WaitForSeconds(1);
		// tutorialPicsPos 2 selects loadingPic in DrawLoadingScreen, and noShowButton leaves no
		// way to dismiss it.
		tutorialPicsPos = 2;
		isLoading=true;
		noShowButton=true;
		
		yield return new WaitForSeconds(3);
		
		int i;
		// Each credit picture stays up for 8 s before the next replaces it.
		for (i=0;i < credits.Length;i++) {
			creditPos = i;
			yield return new WaitForSeconds(8);
		}
		
		
		ks.LoadLevel("mainmenu",loadingPic);
	}
	
	/// <summary>
	/// Runs the ending cutscene once, guarded by endSceneStarted, and finishes by starting
	/// fadeToWhite once teella's animation passes frame 20.
	/// </summary>
	IEnumerator playEndScene() {
		endSceneStarted = true;
		yield return new WaitForSeconds(4);
		
		showTutorialPic = false;
		levelMusic.audio.time = 0;
		teella.SetActiveRecursively(true);
		teellaGhost.SetActiveRecursively(true);
		dorbera.SetActiveRecursively(true);
		
		mo.setNoDraw(true);
		kcam.setNoUpdate(true);
		ks.noShowAIGui = true;
		mo.showMouse(false);
		
		// Setting currentCam to 5 makes this switchCamera use "Camera5"; each later call steps to
		// the next number and falls back to "Camera0" when a name is missing.
		currentCam = 5;
		switchCamera();
		
		teella.transform.position = teellaDests[2].transform.position;
		teella.transform.rotation = teellaDests[2].transform.rotation;
		dorbera.transform.position = rezFX.transform.position;
		dorbera.transform.rotation = rezFX.transform.rotation;
		
		Transform weapon = teella.transform.Find("weapon");
		weapon.renderer.enabled = false;
		weapon = dorbera.transform.Find("weapon");
		weapon.renderer.enabled = false;
		
		teellaGhost.transform.position = teellaDests[2].transform.position;
		teellaGhost.transform.rotation = teellaDests[2].transform.rotation;
		// The ghost is placed on teella but hidden for the first 3 s.
		MeshRenderer ghostRenderer = (MeshRenderer)teellaGhost.GetComponent(typeof(MeshRenderer));
		ghostRenderer.enabled = false;
		
		kani.setAnimation(4,true);
		tani.setAnimation(4,true);
		tgani.setAnimation(0,true);
		yield return new WaitForSeconds(3);
		
		ghostRenderer.enabled = true;
		snds[9].active = true;
		// The ghost takes teella's frame and, after forceAni, teella takes the ghost's frame back,
		// so both poses match when the ghost appears.
		tgani.setFrame(tani.getCurrentFrame());
		tgani.forceAni();
		tani.setFrame(tgani.getCurrentFrame());
		yield return new WaitForSeconds(2);
		
		tgani.setAnimation(1,true);
		switchCamera();
		yield return new WaitForSeconds(2);
		
		namePos = 10;
		StartCoroutine(turnNameOffIn(2.5f));
		tgani.setAnimation(2,true);
		
		float t = 0;
		Vector3 sp = teellaGhost.transform.position;
		Vector3 dp = teellaGhost.transform.position+(teellaGhost.transform.forward*4);
		while (t<=1f) {
			teellaGhost.transform.position = Vector3.Lerp(sp,dp,t);
			t+=0.04f;
			yield return new WaitForSeconds(0.02f);
		}
		tgani.setAnimation(3,true);
		tgani.setFrame(0);
		yield return new WaitForSeconds(0.1f);
		
		// snds[5] starts at ghost frame 30 and the resurrection effect at frame 50.
		while (tgani.getCurrentFrame() < 30) {
			yield return new WaitForSeconds(0.01f);
		}
		snds[5].active = true;
		
		while (tgani.getCurrentFrame() < 50) {
			yield return new WaitForSeconds(0.01f);
		}
		switchCamera();
		rezFX.SetActiveRecursively(true);
		snds[6].active = true;
		kani.setAnimation(5,true);
		kani.setFrame(0);
		tgani.setAnimation(4,true);
		yield return new WaitForSeconds(1.5f);
		
		switchCamera();
		weapon = teella.transform.Find("weapon");
		weapon.renderer.enabled = true;
		teella.transform.LookAt(dorbera.transform.position);
		// teella is turned toward dorbera and placed 6 units ahead.
		teella.transform.position = teella.transform.position+(teella.transform.forward*6);
		yield return new WaitForSeconds(1.5f);
		
		switchCamera();
		yield return new WaitForSeconds(1.5f);
		
		snds[6].active = false;
		kani.setAnimation(6,true);
		teellaGhost.transform.position = teella.transform.position-(teella.transform.right*4);
		teellaGhost.transform.LookAt(teella.transform.position);
		tgani.setAnimation(1,true);
		tani.setAnimation(5,true);
		yield return new WaitForSeconds(1.5f);
		
		switchCamera();
		dorbera.transform.LookAt(teella.transform.position);
		dorbera.transform.position = dorbera.transform.position-(dorbera.transform.forward*4);
		weapon = dorbera.transform.Find("weapon");
		weapon.renderer.enabled = true;
		kani.setAnimation(7,true);
		EndMusic.active = true;
		levelMusic.active = false;
		yield return new WaitForSeconds(2);
		
		switchCamera();
		yield return new WaitForSeconds(2);
		
		switchCamera();
		GameObject camp = GameObject.Find(cameraName);
		FollowSpline fs = (FollowSpline)camp.GetComponent(typeof(FollowSpline));
		kani.setAnimation(1,true);
		tani.setAnimation(6,true);
		
		t = 0;
		sp = teella.transform.position;
		// Both run 3.6 units forward while turning toward each other, in steps of 0.1, with the
		// spline camera enabled once t passes 0.4.
		dp = teella.transform.position+(teella.transform.forward*3.6f);
		Vector3 dorberaSP = dorbera.transform.position;
		Vector3 dorberaDP = dorbera.transform.position+(dorbera.transform.forward*3.6f);
		while (t<=1f) {
			RotateTowardsTarget(teella, dorbera.transform.position);
			RotateTowardsTarget(dorbera, teella.transform.position);
			teella.transform.position = Vector3.Lerp(sp,dp,t);
			dorbera.transform.position = Vector3.Lerp(dorberaSP,dorberaDP,t);
			t+=0.1f;
			yield return new WaitForSeconds(0.01f);
			
			if (!snds[7].active && t>0.8f) {
				snds[7].active = true;
			}
			if (!fs.enabled && t>0.4f) {
				fs.enabled = true;
			}
		}
		snds[8].active = true;
		snds[10].active = true;
		kani.setAnimation(8,false);
		kani.setFrame(0);
		// Both strike animations play at 2.1 times their current speed.
		kani.setAnimationSpeed(kani.getAnimationSpeed()*2.1f);
		tani.setAnimation(7,false);
		tani.setFrame(0);
		tani.setAnimationSpeed(tani.getAnimationSpeed()*2.1f);
		yield return new WaitForSeconds(0.1f);
		
		while (tani.getCurrentFrame() < 5) {
			yield return new WaitForSeconds(0.01f);
		}
		snds[11].active = true;
		
		while (tani.getCurrentFrame() < 20) {
			yield return new WaitForSeconds(0.01f);
		}
		// fadeStarted stops a second fade from starting.
		if (!fadeStarted) {
			StartCoroutine(fadeToWhite());
		}
	}
	
	/// <summary>
	/// Waits for the player, then for its ColourEngine to have run and finished. It then gives
	/// teella's child mesh and weapon the player's materials, sub-mesh triangles and UVs, and sets
	/// done last to release playScene.
	/// </summary>
	IEnumerator copyTextures() {
		while (!ks.getCurrentIxlenia(0)) {
			yield return new WaitForSeconds(0.1f);
		}
		
		ka = (IxleniaAttack)ks.getCurrentIxlenia(0).GetComponent(typeof(IxleniaAttack));
		kc = (IxleniaControls)ks.getCurrentIxlenia(0).GetComponent(typeof(IxleniaControls));
		// wait for texture to be created
		GameObject player = ks.getCurrentIxlenia(0);
		ColourEngine ce = (ColourEngine)player.GetComponent(typeof(ColourEngine));
		while (ce.IsWorking() || !ce.HasRun()) {
			yield return new WaitForSeconds(0.1f);
		}
		
		MeshRenderer mr = (MeshRenderer)teella.GetComponentInChildren(typeof(MeshRenderer));
		
		mr.materials = player.renderer.materials;
		
		// duplicate submesh
		MeshFilter kcMesh = (MeshFilter)player.GetComponent(typeof(MeshFilter));
		MeshFilter mesh = (MeshFilter)teella.GetComponentInChildren(typeof(MeshFilter));
		
		// subMeshCount is set before SetTriangles because each call needs its index below the
		// count. Vertices are not copied, so teella's mesh must have vertices that match the
		// copied indices and UV count.
		mesh.mesh.subMeshCount = kcMesh.mesh.subMeshCount;
			
		
		int i;
		for (i = 0; i < kcMesh.mesh.subMeshCount;i++) {
			mesh.mesh.SetTriangles(kcMesh.mesh.GetTriangles(i),i);
		}
		mesh.mesh.uv = kcMesh.mesh.uv;

		Transform wf = player.transform.Find("weapon");
		Transform tk = teella.transform.Find("weapon");
		mr = (MeshRenderer)tk.gameObject.GetComponentInChildren(typeof(MeshRenderer));
		mr.materials=wf.gameObject.renderer.materials;
		
		
		kcMesh = (MeshFilter)wf.gameObject.GetComponent(typeof(MeshFilter));
		mesh = (MeshFilter)tk.gameObject.GetComponentInChildren(typeof(MeshFilter));
		
		mesh.mesh.subMeshCount = kcMesh.mesh.subMeshCount;
			
		
		for (i = 0; i < kcMesh.mesh.subMeshCount;i++) {
			mesh.mesh.SetTriangles(kcMesh.mesh.GetTriangles(i),i);
		}
		mesh.mesh.uv = kcMesh.mesh.uv;
		
		done = true;
	}
	
	/// <summary>
	/// Animator caches filled in Start, one per cutscene actor.
	/// </summary>
	KWASAni oani;
	KWASAni kani;
	KWASAni krani;
	KWASAni bani;
	KWASAni tani;
	KWASAni iani;
	KWASAni cani;
	KWASAni dani;
	KWASAni thani;
	
	KWASAni tgani;
	
	KWASAni[] guardsAni;
	
	public GameObject mainCamera;
	/// <summary>
	/// Set to no-update during scripted sequences and back to updating when the player has control.
	/// </summary>
	IxleniaCamera kcam;
	IxleniaSelect ks;
	MouseOver3D mo;
	
	// gameplay
	public GameObject[] teellaDests;
	public GameObject[] teellaGuards;
	public GameObject[] weaponMounts;
	/// <summary>
	/// Shot prefabs at indices 0 to 5 are instantiated; weapon mounts at indices 0 to 3 are used.
	/// </summary>
	public GameObject[] shots;
	/// <summary>
	/// Each explosion is placed on the defender with the same index.
	/// </summary>
	public GameObject[] explosions;
	public GameObject teellaGhost;
	public GameObject ring;
	public slots Slots;
	
	/// <summary>
	/// Sound objects played by activating them; indices 0 to 12 are used, and the active state also
	/// records that a sound already fired.
	/// </summary>
	public GameObject[] snds;
	
	public Texture2D[] names;
	/// <summary>
	/// Index into names for the bottom-left banner; -1 hides it.
	/// </summary>
	private int namePos = -1;
	AIIxleniaShade ais;
	
	/// <summary>
	/// 0 means not armed. Once both tasks are done it holds the time the step advances: 8 s later
	/// for step 0, 2 s for steps 1 and 2.
	/// </summary>
	private float smilieTimer=0;
	
	private bool brutalInProgress=false;
	
	private bool done;
	public GameObject rezFX;
	public GameObject EndMusic;
	private bool endSceneStarted;
	private bool fadeStarted;
	public Texture2D[] credits;
	private int creditPos = -1;
	/// <summary>
	/// Number of the next camera switchCamera will use; cameraName holds the last camera it found.
	/// </summary>
	private int currentCam;
	private string cameraName;
	
	
	
	
	
	
	
	
	// slide attack
	private bool InSlideAttack = false;
	/// <summary>
	/// doSlideMesh spawns only while this is below Time.time, and then sets it to Time.time, so one
	/// frame yields one copy unless a caller resets it to 0.
	/// </summary>
	private float slideMeshTimer=0;

	/// <summary>
	/// For some camera shots the main camera copies the shot object's transform every frame so it
	/// follows a moving spline camera. Because currentCam is one past the camera in use, currentCam
	/// 2 means "Camera1".
	/// </summary>
	private void LateUpdate() {
		
		if (teella.active) {
			if (currentCam == 2 ||
				currentCam == 4 ||
				currentCam == 5 ||
				currentCam == 13) {
				GameObject p = GameObject.Find(cameraName);
				mainCamera.transform.position = p.transform.position;
				mainCamera.transform.rotation = p.transform.rotation;
			}
		}
		
	}
	
	/// <summary>
	/// Paused while the full-screen pages are open. With the ring active it checks the current
	/// step's two tasks. Once the ring is gone and mobs compares equal to null, it starts the end
	/// scene.
	/// </summary>
	private void FixedUpdate() {
		if (showFullScreenTut) {
			return;
		}
		
		if (ring.active) {
			// keep the player inside the ring
			if ((ks.getCurrentIxlenia(0).transform.position-ring.transform.position).magnitude > 3) {
				ks.getCurrentIxlenia(0).transform.position = ring.transform.position;
				StartCoroutine(doRetry());
			}
			
			if (tutorialPicsPos == 0) {
				// Step 0: a running MANA timer completes task 0, and a vampheal component under
				// dorberaKombat completes task 1.
				if (!smilieComplete[0] && Slots.isTimerOn(slots.KE_ITEMS.MANA)) {
					setSmilieComplete(0);
				}
				if (!smilieComplete[1]) {
					vampheal vh = (vampheal)dorberaKombat.GetComponentInChildren(typeof(vampheal));
					if (vh) {
						setSmilieComplete(1);
					}
				}
				if (smilieComplete[0] && smilieComplete[1]) {
					if (smilieTimer == 0) {
						smilieTimer = Time.time+8;
					}
					else if (smilieTimer < Time.time) {
						smilieTimer = 0;
						nextTutorial();
						// Leaving step 0 also starts a MANA timer through setTimerOn.
						Slots.setTimerOn(1, slots.KE_ITEMS.MANA);
					}
				}
			}
			else if (tutorialPicsPos == 1) {
				if (!smilieComplete[0] && Slots.isTimerOn(slots.KE_ITEMS.MANA)) {
					setSmilieComplete(0);
				}
				if (!smilieComplete[1]) {
					// Step 1: task 1 completes once a shieldSpell component exists under the
					// player.
					shieldSpell ss = (shieldSpell)ks.getCurrentIxlenia(0).GetComponentInChildren(typeof(shieldSpell));
					if (ss) {
						setSmilieComplete(1);
					}
				}
				if (smilieComplete[0] && smilieComplete[1]) {
					if (smilieTimer == 0) {
						smilieTimer = Time.time+2;
					}
					else if (smilieTimer < Time.time) {
						smilieTimer = 0;
						nextTutorial();
					}
				}
			}
			else if (tutorialPicsPos == 2) {
				// Step 2: the HPOTION and MPOTION timers complete the two tasks.
				if (!smilieComplete[0] && Slots.isTimerOn(slots.KE_ITEMS.HPOTION)) {
					setSmilieComplete(0);
				}
				if (!smilieComplete[1] && Slots.isTimerOn(slots.KE_ITEMS.MPOTION)) {
					setSmilieComplete(1);
				}
				if (smilieComplete[0] && smilieComplete[1]) {
					if (smilieTimer == 0) {
						smilieTimer = Time.time+2;
					}
					else if (smilieTimer < Time.time) {
						smilieTimer = 0;
						nextTutorial();
					}
				}
			}
			else if (tutorialPicsPos == 3 && !smilieComplete[0] && IxleniaInput.input.getKey(IxleniaInput.KI_Keys.block)) {
				if (IxleniaInput.input.getKey(IxleniaInput.KI_Keys.strikeLevel1) ||
					IxleniaInput.input.getKey(IxleniaInput.KI_Keys.strikeLevel2) ||
					IxleniaInput.input.getKey(IxleniaInput.KI_Keys.strikeLevel3) ||
					IxleniaInput.input.getKey(IxleniaInput.KI_Keys.strikeLevel4)) {
					setSmilieComplete(0);
					if (!brutalInProgress) {
						StartCoroutine(brutalMove());
					}
				}
			}
			// Refills the opponent on every tick while the ring is active.
			ais.setFullHealth();
		}
		else if (mobs == null) {
			setSmilieComplete(0);
			if (!endSceneStarted) {
				StartCoroutine(playEndScene());
			}
		}
	}
	
	/// <summary>
	/// Moves the main camera to "Camera"+currentCam and advances the counter. For example, if
	/// "Camera7" is missing it uses "Camera0" and currentCam becomes 1; if that is missing too,
	/// nothing moves and the counter stays.
	/// </summary>
	private void switchCamera() {
		cameraName = "Camera"+currentCam;
		GameObject cam = GameObject.Find(cameraName);
		if (!cam) {
			currentCam = 0;
			cameraName = "Camera"+currentCam;
			cam = GameObject.Find(cameraName);
		}
		if (cam) {
			mainCamera.transform.position = cam.transform.position;
			mainCamera.transform.rotation = cam.transform.rotation;
			currentCam++;
		}
	}
	
	/// <summary>
	/// Turns obj about its vertical axis only, toward the target. Atan2 of the target's local x and
	/// z gives the signed angle, capped at 800 degrees per second times deltaTime: at deltaTime
	/// 0.02 a target 90 degrees right turns the object 16 degrees this call.
	/// </summary>
	private void RotateTowardsTarget(GameObject obj, Vector3 rotTargetPos) {
		Vector3 localTarget = obj.transform.InverseTransformPoint(rotTargetPos);
 
		var targetAngle = Mathf.Atan2(localTarget.x, localTarget.z) * Mathf.Rad2Deg;
		var turnSpeed = 800 * Time.deltaTime;
		var currentTurnSpeed = Mathf.Clamp(targetAngle, -turnSpeed, turnSpeed);
		
		obj.transform.Rotate(0, currentTurnSpeed, 0);
	}
	
	private void doSlideMesh(GameObject go) {
		doSlideMesh(go,1);
	}
	/// <summary>
	/// Leaves a ghost copy of go while InSlideAttack is set: a new mesh copied from go's mesh,
	/// half-transparent grey materials that keep go's textures, removed after 0.6 s together with
	/// its mesh and faded by TintTextureFader.
	/// </summary>
	private void doSlideMesh(GameObject go, float scaleMulti) {
		if (!InSlideAttack) {
			return;	
		}
			
		if (mo == null) {
			mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));	
		}
		
		if (slideMeshTimer < Time.time) {
			slideMeshTimer = Time.time;
			MeshFilter mf = (MeshFilter)go.GetComponent(typeof(MeshFilter));
				
			Mesh m = new Mesh();
			
			m.name = "_RemoveMe";
            m.Clear();
            m.vertices = mf.mesh.vertices;
            m.normals = mf.mesh.normals;	
            m.uv = mf.mesh.uv;
			m.triangles = mf.mesh.triangles;
			m.subMeshCount = mf.mesh.subMeshCount;
			
			int i;
			for (i = 0; i < m.subMeshCount;i++) {
				m.SetTriangles(mf.mesh.GetTriangles(i),i);
			}
			m.RecalculateBounds();
			// create gameobject for mesh
			GameObject slideObj = new GameObject("_slideObj");
			slideObj.layer = 10;
			// slideObj has no parent, so its local scale, rotation and position here equal world
			// values taken from go.
			slideObj.transform.localScale = go.transform.localScale*scaleMulti;
			slideObj.transform.localRotation = go.transform.rotation;
			slideObj.transform.localPosition = go.transform.position;
		
			TimedDelete td =(TimedDelete)slideObj.AddComponent(typeof(TimedDelete));
			td.timeOut = 0.6f;
		
		
			MeshRenderer nmr = (MeshRenderer)slideObj.AddComponent(typeof(MeshRenderer));
		
			MeshRenderer mr = (MeshRenderer)go.GetComponent(typeof(MeshRenderer));
		
			// One new material per source material, so sub-mesh i keeps texture i.
			Material[] eMat = new Material[mr.materials.Length];
			Shader shad=Shader.Find("Mouseover/Transparent/VertexLit");
			for (i = 0; i < mr.materials.Length;i++) {
				eMat[i] = new Material(shad);
				Color eCol = Color.gray;
				eCol.a *= 0.5f;
				eMat[i].SetColor("_IlluminCol",eCol);
				eMat[i].SetColor("_Emission",eCol);
				eMat[i].SetColor("_Color",eCol);
				
				eMat[i].mainTexture = mr.materials[i].mainTexture;
		  	}
		  	nmr.materials = eMat;
		
			mf = (MeshFilter)slideObj.AddComponent(typeof(MeshFilter));
			mf.mesh = m;
			
			// Hands the runtime mesh to TimedDelete so it is removed along with the object.
			td.setDestroyMesh(m);
			
			TintTextureFader ttf = (TintTextureFader)slideObj.AddComponent(typeof(TintTextureFader));
			ttf.delay = 0.1f;
			ttf.factor = 0.8f;
		}
	}
}
