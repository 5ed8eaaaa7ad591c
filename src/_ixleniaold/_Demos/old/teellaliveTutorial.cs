/*
 * Runs a scripted tutorial level: a title screen, two tutorial stages with picture prompts and two
 * smiley ticks each, and cutscenes played by coroutines. Start finds the shared components and
 * starts copyTextures and playScene together; playScene waits for the done flag from copyTextures
 * and for isLoading to clear, which happens after the title button is pressed. While no cutscene
 * double is active, FixedUpdate checks the player's position and input for the current
 * tutorialPicsPos stage and sets ticks. Stage 0 leads into playFall, and stage 1 into chaseTeella
 * and then playEndScene. OnGUI draws overlays from flags these coroutines share, and switchCamera
 * steps the main camera through objects named "Camera" plus a number.
 */
using UnityEngine;
using System.Collections;

public partial class teellaliveTutorial : MonoBehaviour {

	// textures
	public Texture2D		reTry;
	/// <summary>
	/// Set by doRetry for at most about three seconds.
	/// </summary>
	private bool			showReTry;
	public Texture2D		loadingPic;
	public Texture2D		mainPagePic;
	public Texture2D		blk;
	/// <summary>
	/// Rectangle that the title picture and the full-screen tutorial pictures are stretched into.
	/// </summary>
	private Rect			bgRect;
				
	public Texture2D 		buttons;
	private Vector2 		buttonPos;
	private Vector2 		buttonDim;
	/// <summary>
	/// Shrink factors for the large prompt animation in OnGUI; BPicsSize scales size and the
	/// vertical drop, and BPicsWSize scales the horizontal position.
	/// </summary>
	private float			BPicsSize;
	private float			BPicsWSize;
	/// <summary>
	/// Time of the next shrink step; 0 means the animation has not started its 1.5 second hold.
	/// </summary>
	private float			lastBPicsTime = 0.0f;

	/// <summary>
	/// True while the title screen covers everything; cleared one second after the title button is
	/// clicked.
	/// </summary>
	private bool			isLoading = true;
	private bool			noShowButton;
	private bool			mainScreenInited = false;
	
	
	// sounds
	public GameObject 		levelMusic;
	
	
	public Texture2D[]		tutorialPics;
	public Texture2D[]		tutorialPicsB;
	/// <summary>
	/// When this differs from tutorialPicsPos, OnGUI plays the large shrinking prompt, then sets
	/// this equal so the small prompt is drawn from then on.
	/// </summary>
	private int				lastTutorialPicsPos = -1;
	private int 			tutorialPicsPos = 0;
	private bool			showTutorialPic = true;
	public Texture2D		smilie;
	/// <summary>
	/// One flag per objective of the current stage; index 0 is the upper tick and index 1 the lower
	/// tick.
	/// </summary>
	private bool[]			smilieComplete = new bool[2];
	public Texture2D[]		fullScreenTutorialPics;
	/// <summary>
	/// Index of the first full-screen picture in the current pair; each closed pair moves it on by
	/// 2.
	/// </summary>
	private int				fullScrStart = 0;
	private bool			showFullScreenTut = false;
	private int				fullScrPos = 0;
	private Vector2 		fullScrButtonPos;
	/// <summary>
	/// Earliest time a click may advance the full-screen pictures, so the click that closes one
	/// screen is not reused by the next.
	/// </summary>
	private float			fullScreenButtonTimer;

	// tutorial objects
	public GameObject 		portalGate;
	public FollowSpline[] 	krystals;
	public RotateObject[] 	rotates;
	public GameObject[]		KaRaEyes;
	public GameObject 		seeker;
	public GameObject 		seekerLaser;
	public GameObject[]		seekerMats;
	/// <summary>
	/// Full seeker material colours saved in Start so the cutscenes can fade back up to them.
	/// </summary>
	private Color[]			clrMats;
	public RotateObject[] 	seekerrot;
	public AudioSource 		seekerAS;
	public GameObject[]		lightening;
	
	private IxleniaControls	kc;	
	
	public GameObject 		mainCamera;
	private IxleniaCamera 	kcam;
	private IxleniaSelect 	ks;
	private MouseOver3D 	mo;
	
	// cutscene objects
	public GameObject 		dorbera;
	public GameObject 		teella;
	public GameObject 		teellaTrans;
	public GameObject 		teellaDead;
	private KWASAni			kani;
	private KWASAni			tani;
	private KWASAni			ttani;
	private KWASAni			tdani;
	public GameObject 		karaDest;
	public GameObject[]		karas;
	public GameObject 		acadamy;
	public GameObject 		firstRepeller;
	
	// scene names
	public Texture2D[]		nameImages;
	/// <summary>
	/// Index into nameImages; -1 hides the caption.
	/// </summary>
	private int				namePos = -1;
	
	// sounds
	public GameObject 		transformMusic;
	public GameObject[]		snds;
	
	// levels
	private float			smilieTimer;
	
	// seeker
	private bool			seekerChase;
	
	// menu/game
	private bool			completed;
	private bool			showHint = false;
	
	// seeker
	public GameObject 		seekerDest;
	
	// cutscene
	public GameObject[] 	dorberaDests;
	public GameObject[] 	teellaDests;

	// play
	private bool			playFreeFallstarted = false;
	/// <summary>
	/// Set when copyTextures finishes; playScene waits on it.
	/// </summary>
	private bool			done = false;
	/// <summary>
	/// Lets ActivateLightning open the full-screen tutorial only on its first run.
	/// </summary>
	private bool			firstTimeThrough = true;
	private bool			lightningDone = false;
	/// <summary>
	/// True while HitByLightning runs, so FixedUpdate does not start it again.
	/// </summary>
	private bool			hitByStart = false;
	private Color			aclr;
	private Color[]			dclr = new Color[2];
	public Light[]			dlite;
	/// <summary>
	/// True while fadeToWhite runs; playScene waits on it.
	/// </summary>
	private bool			fadeStarted = false;

	// camera
	private int				currentCam = 0;
	/// <summary>
	/// Name of the camera object chosen last; LateUpdate and the spline cutscenes look it up again
	/// by this name.
	/// </summary>
	private string			cameraName;
	
	// slide mesh
	private bool			InSlideAttack = false;
	private float 			slideMeshTimer = 0.0f;

	/// <summary>
	/// Shows the retry picture for up to 3 seconds, ending early once a full-screen tutorial opens;
	/// it polls every 0.1 s, so it may run up to 0.1 s over.
	/// </summary>
	IEnumerator doRetry()
	{
		showReTry = true;
		float t = Time.time + 3;
		while (!showFullScreenTut && t > Time.time) yield return new WaitForSeconds(0.1f);
		showReTry = false;
	}
	
	void OnGUI()
	{
		if (showReTry)
		{
			// Centres the retry picture on the screen at its own pixel size.
			Rect p = new Rect(Screen.width*0.5f-reTry.width*0.5f, Screen.height*0.5f-reTry.height*0.5f, reTry.width, reTry.height);
			GUI.DrawTexture(p, reTry);
		}
		// The full-screen picture is drawn after the title screen so it appears on top.
		DrawLoadingScreen();
		drawFullScreenPic();
		
		if (!isLoading && showTutorialPic)
		{
			
			// A new stage's prompt first appears large and shrinks toward the bottom left. With
			// both factors at 1, each step 0.05 s apart takes 0.08 off BPicsWSize, so it reaches 0
			// or below on the 13th step, when BPicsSize is about 0.48; then both reset to 1 and
			// the small prompt takes over.
			if (lastTutorialPicsPos != tutorialPicsPos)
			{
	        	// Scaling the centred x by BPicsWSize slides the picture to the left edge, and the
	        	// (1-BPicsSize) term pushes it down as it shrinks.
	        	Rect R3 = new Rect((Screen.width*0.5f-tutorialPicsB[tutorialPicsPos].width*0.5f)*BPicsWSize, (Screen.height*0.5f-tutorialPicsB[tutorialPicsPos].height*0.5f)+(1.0f-BPicsSize)*Screen.height, tutorialPicsB[tutorialPicsPos].width * BPicsSize, tutorialPicsB[tutorialPicsPos].height * BPicsSize);
				GUI.DrawTexture(R3, tutorialPicsB[tutorialPicsPos], ScaleMode.StretchToFill);
				
				if (lastBPicsTime == 0.0f) lastBPicsTime = Time.time + 1.5f;
				
				if (lastBPicsTime < Time.time)
				{
					lastBPicsTime = Time.time + 0.05f;
					BPicsSize -= 0.04f;
					BPicsWSize -= 0.08f;
					if (BPicsWSize <= 0)
					{
						lastTutorialPicsPos = tutorialPicsPos;
						BPicsWSize = 1;
						BPicsSize = 1;
						lastBPicsTime = 0.0f;
					}
				}
			}
			else
			{
	        	// Small prompt at its pixel size, 64 px above the bottom of the screen.
	        	Rect R2 = new Rect(0,Screen.height-(tutorialPics[tutorialPicsPos].height+64), tutorialPics[tutorialPicsPos].width, tutorialPics[tutorialPicsPos].height);
				GUI.DrawTexture(R2, tutorialPics[tutorialPicsPos]);
			}
			
			if (smilieComplete[0])
			{
		       	// Offsets 47 and 10 put the ticks 17 px and 54 px below the top of the prompt at
		       	// 15 px from the left, one per objective row.
		       	Rect S = new Rect(15, Screen.height-(tutorialPics[tutorialPicsPos].height+47),  smilie.width, smilie.height);
				GUI.DrawTexture(S, smilie);
			}
			
			if (smilieComplete[1])
			{
		       	Rect S2 = new Rect(15, Screen.height-(tutorialPics[tutorialPicsPos].height+10),  smilie.width, smilie.height);
				GUI.DrawTexture(S2, smilie);
			}
		}
		
		// Both bounds are checked, so -1 or an index past the array hides the caption.
		if (namePos > -1 && namePos < nameImages.Length)
		{
        	Rect R = new Rect(0,Screen.height-(nameImages[namePos].height+64), nameImages[namePos].width, nameImages[namePos].height);
			GUI.DrawTexture(R, nameImages[namePos]);
		}

	}
	
	/// <summary>
	/// Starts the level music if it is off, and keeps the title up one more second before the
	/// coroutines waiting on isLoading carry on.
	/// </summary>
	IEnumerator noIsLoading()
	{
		if (!levelMusic.active) levelMusic.active = true;
		yield return new WaitForSeconds(1.0f);
		isLoading = false;
	}
	
	void DrawLoadingScreen()
	{
		// show any loading screens
		
		if (!isLoading) return;
		
		initMainScreen();
		
		Vector3 mp = Input.mousePosition;
		// GUI coordinates put y at the top, so the mouse y is flipped before the hit test.
		mp.y = Screen.height - mp.y;

        Rect br = new Rect(0,0, Screen.width, Screen.height);
		GUI.DrawTexture(br, blk, ScaleMode.StretchToFill);
		
		Texture2D pic = mainPagePic;
		// hack I know
		if (tutorialPicsPos > 1) pic = loadingPic;
		GUI.DrawTexture(bgRect, pic, ScaleMode.StretchToFill);
		
		if (noShowButton) return;
		
		Rect R = new Rect(buttonPos.x, buttonPos.y, buttonDim.x, buttonDim.y);
		
        // The button is only drawn while the mouse is over it, and it fires on button release.
        if (mo.isMouseOverButton(mp, R, null))
        {
			GUI.DrawTexture(R, buttons, ScaleMode.StretchToFill);
			if (IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.actionButton))
			{
				StartCoroutine(noIsLoading());
				// Pushes the full-screen button timer out by a second so this same click cannot
				// advance a tutorial picture.
				fullScreenButtonTimer = Time.time + 1;
			}
        }
		mo.handleMouse();
	}
	
	/// <summary>
	/// Ids of 2 or more and ticks already set are ignored, so the selector's sound plays once for
	/// each new tick and restarts if it was already playing.
	/// </summary>
	void setSmilieComplete(int id)
	{
		if (id >= 2) return;
		if (smilieComplete[id]) return;
		smilieComplete[id] = true;
		ks.gameObject.audio.Stop();
		ks.gameObject.audio.Play();
	}
	
	/// <summary>
	/// Returns early while full-screen pictures are open, so a second call cannot skip a stage.
	/// Raising tutorialPicsPos changes the stage FixedUpdate checks and makes it differ from
	/// lastTutorialPicsPos, so the large prompt plays again once the pictures close.
	/// </summary>
	void nextTutorial()
	{
		if (showFullScreenTut) return;
		showFullScreenTut = true;
		showTutorialPic = false;
		
		tutorialPicsPos++;
		smilieComplete[1] = false;
		smilieComplete[0] = false;
		IxleniaInput.input.setMouseLocked(false);
		mo.showMouse(true);
	}
	
	/// <summary>
	/// Each click shows the next picture. With fullScrStart at 0, the first click moves to picture
	/// 1 and the second reaches 2, which closes the pictures and moves fullScrStart to 2, so the
	/// next opening shows pictures 2 and 3.
	/// </summary>
	void drawFullScreenPic()
	{
		if (!showFullScreenTut) return;
		if (fullScrPos >= fullScreenTutorialPics.Length) return;
		
		Vector3 mp = Input.mousePosition;
		mp.y = Screen.height - mp.y;
		
		// Hides the 3D mouse-over drawing and the AI GUI while the picture covers the screen; both
		// come back when the pair closes.
		mo.setNoDraw(true);
		ks.noShowAIGui = true;
		
        Rect br = new Rect(0,0, Screen.width, Screen.height);
		GUI.DrawTexture(br, blk, ScaleMode.StretchToFill);

		GUI.DrawTexture(bgRect, fullScreenTutorialPics[fullScrPos], ScaleMode.StretchToFill);
		
		Rect R = new Rect(fullScrButtonPos.x, fullScrButtonPos.y, buttonDim.x, buttonDim.y);
		
        if (mo.isMouseOverButton(mp, R, null))
        {
			GUI.DrawTexture(R, buttons, ScaleMode.StretchToFill);
			if (fullScreenButtonTimer < Time.time)
			{
				if (IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.actionButton))
				{
					fullScreenButtonTimer = Time.time + 1;
					fullScrPos++;
					if (fullScrPos >= fullScrStart + 2)
					{
						showFullScreenTut = false;
						showTutorialPic = true;
						smilieComplete[1] = false;
						smilieComplete[0] = false;
						fullScrStart+=2;
						mo.setNoDraw(false);
						ks.noShowAIGui = false;
					}
				}
			}
        }
		// The mouse is unlocked and shown on every frame the picture is up, undoing any lock made
		// by gameplay.
		IxleniaInput.input.setMouseLocked(false);
		mo.showMouse(true);
		mo.handleMouse();
	}
	
	/// <summary>
	/// Finds the selector and mouse-over objects by name. The first switchCamera call snaps the
	/// main camera to Camera0 and leaves currentCam at 1.
	/// </summary>
	void Start() 
	{
		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent( typeof(IxleniaSelect) );
		mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent( typeof(MouseOver3D) );
		mo.setNoDraw(true);
		kcam = (IxleniaCamera)mainCamera.GetComponent( typeof(IxleniaCamera) );
		kcam.setNoUpdate(true);
		
		switchCamera();
		
		// turn off seeker colour
		clrMats = new Color[seekerMats.Length];
		clrMats[0] = seekerMats[0].renderer.material.GetColor("_TintColor");
		clrMats[1] = seekerMats[1].renderer.material.GetColor("_ReflectColor");
		seekerMats[2].active = false;
		seekerMats[0].renderer.material.SetColor("_TintColor", clrMats[0]*0.05f);
		seekerMats[1].renderer.material.SetColor("_ReflectColor", clrMats[1]*0.05f);
		ks.noShowAIGui = false;
		
		// All four cutscene characters start in the looping wait animation.
		kani = (KWASAni)dorbera.GetComponent( typeof(KWASAni) );	
		kani.setAnimation((int)KWASEngine.KE_ANIMATIONINDEX.KE_wait_b, true);	
		
		tani = (KWASAni)teella.GetComponent( typeof(KWASAni) );	
		tani.setAnimation((int)KWASEngine.KE_ANIMATIONINDEX.KE_wait_b, true);
		
		ttani = (KWASAni)teellaTrans.GetComponent( typeof(KWASAni) );	
		ttani.setAnimation((int)KWASEngine.KE_ANIMATIONINDEX.KE_wait_b, true);
		
		tdani = (KWASAni)teellaDead.GetComponent( typeof(KWASAni) );	
		tdani.setAnimation((int)KWASEngine.KE_ANIMATIONINDEX.KE_wait_b, true);

		// Both coroutines start at once; playScene polls for the done flag set by copyTextures.
		StartCoroutine(copyTextures());
		StartCoroutine(playScene());
	}
	
	void LateUpdate()
	{
		// While a cutscene double or the portal hint is shown, the main camera is copied from the
		// named camera object every frame, so a camera moved by a spline is followed.
		if (teella.active || showHint)
		{
			GameObject obj = (GameObject)GameObject.Find(cameraName);
			mainCamera.transform.position = obj.transform.position;
			mainCamera.transform.rotation = obj.transform.rotation;
		}
	}
	
	void FixedUpdate()
	{
		// Stage checks pause while full-screen pictures are open.
		if (showFullScreenTut) return;
		
		 
		if (!teella.active)
		{
			if (tutorialPicsPos == 0)
			{
				// Leaving the band from y 80 to 90, for example falling to 79.5, shows the retry
				// picture and puts the player 1 unit above the last lightning object.
				if (ks.getCurrentIxlenia(0).transform.position.y < 80 || ks.getCurrentIxlenia(0).transform.position.y > 90 )
				{
					StartCoroutine( doRetry());
					ks.getCurrentIxlenia(0).transform.position = lightening[lightening.Length-1].transform.position + Vector3.up;
				}
				
				if (!smilieComplete[0])
				{
					// Forward or backward gives the first tick and sideways movement the second.
					if (IxleniaInput.input.getKey(IxleniaInput.KI_Keys.Forward) || IxleniaInput.input.getKey(IxleniaInput.KI_Keys.Backward)) setSmilieComplete(0);
				}
				
				if (!smilieComplete[1])
				{
					if (IxleniaInput.input.getKey(IxleniaInput.KI_Keys.MoveLeft) || IxleniaInput.input.getKey(IxleniaInput.KI_Keys.MoveRight)) setSmilieComplete(1);
				}
				
				// After the whole lightning sequence, being within 3 units of the last lightning
				// object counts as a hit and clears both ticks. The respawn point is 1 unit above
				// that object, so a player who stays there is hit.
				if (lightningDone && !hitByStart)
				{
					// lightning hit
					Vector3 distToLight = ks.getCurrentIxlenia(0).transform.position - lightening[lightening.Length-1].transform.position;
					if (distToLight.magnitude < 3)
					{
						if (!hitByStart) StartCoroutine(HitByLightning());
						smilieComplete[1] = false;
						smilieComplete[0] = false;
					}
					else
					{
						setSmilieComplete(1);
					}
				}
				
				
				
				// Both ticks must hold for 2 seconds; a smilieTimer of 0 means the countdown has
				// not been armed.
				if (smilieComplete[0] && smilieComplete[1])
				{
					if (smilieTimer == 0.0f) smilieTimer = Time.time+2.0f;
					else if (smilieTimer < Time.time)
					{
						smilieTimer = 0.0f;
						
						// playFall starts only once, but the player is moved back to the lightning
						// point each time the countdown ends.
						if (!playFreeFallstarted) StartCoroutine(playFall());
						ks.getCurrentIxlenia(0).transform.position = lightening[lightening.Length-1].transform.position + Vector3.up;
					}
				}
			}
			else if (tutorialPicsPos == 1)
			{
				// The chase restarts whenever it is not running, since a failed chase clears
				// seekerChase.
				if (!seekerChase) StartCoroutine(chaseTeella());
				
				if (!smilieComplete[0])
				{
					// Stage 1 ticks are given for climbing above heights 65 and 85.
					if (ks.getCurrentIxlenia(0).transform.position.y > 65.0f)
					{
						setSmilieComplete(0);
					}
				}
				
				if (!smilieComplete[1])
				{
					if (ks.getCurrentIxlenia(0).transform.position.y > 85.0f)
					{
						setSmilieComplete(1);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// The first run shows the portal with a camera spline, because the portal gate is still
	/// inactive; later runs skip that. Each run then puts the player at the first repeller facing
	/// the seeker and moves the seeker toward the player until the player is caught, falls below 30
	/// or climbs above 100.
	/// </summary>
	IEnumerator chaseTeella()
	{
		seekerChase = true;
		Vector3 stp = firstRepeller.transform.position + Vector3.up;
		if (!portalGate.active) 
		{
			portalGate.SetActiveRecursively(true);
			switchCamera();
			showHint = true;
			mo.setNoDraw(true);
			kcam.setNoUpdate(true);
			ks.noShowAIGui = true;
			mo.showMouse(false);
			showTutorialPic = false;
			GameObject obj = (GameObject)GameObject.Find(cameraName);
			FollowSpline fs = (FollowSpline)obj.GetComponent( typeof(FollowSpline) );
			fs.enabled = true;
			while (!fs.isAtStop()) yield return new WaitForSeconds(0.01f);
			yield return new WaitForSeconds(2);
			mo.setNoDraw(false);
			kcam.setNoUpdate(false);
			ks.noShowAIGui = false;
			mo.showMouse(true);
			showHint = false;
			showTutorialPic = true;
		}
		
		ks.getCurrentIxlenia(0).transform.position = stp;
		ks.getCurrentIxlenia(0).transform.LookAt(seeker.transform.position);
		// Keeps only the yaw, so LookAt does not tilt the player.
		ks.getCurrentIxlenia(0).transform.rotation = Quaternion.Euler(new Vector3(0, ks.getCurrentIxlenia(0).transform.rotation.eulerAngles.y, 0));
		yield return new WaitForSeconds(1.5f);
		
		Vector3 spt = seeker.transform.position;
		Vector3 temp = ks.getCurrentIxlenia(0).transform.position - seeker.transform.position;
		
		while (temp.magnitude > 2 && !completed)
		{
			// LookAt gives the full facing. The old rotation is restored and then blended 8%
			// toward it, so the seeker turns gradually while moving 0.08 units forward each step.
			Quaternion prv = seeker.transform.rotation;
			seeker.transform.LookAt(ks.getCurrentIxlenia(0).transform.position);
			Quaternion nrt = seeker.transform.rotation;
			seeker.transform.rotation = prv;
			seeker.transform.rotation = Quaternion.Lerp(prv, nrt, 0.08f);
			seeker.transform.position += seeker.transform.forward * 0.08f;
			yield return new WaitForSeconds(0.01f);
			temp = ks.getCurrentIxlenia(0).transform.position - seeker.transform.position;
			if (ks.getCurrentIxlenia(0).transform.position.y < 30) break;
			if (ks.getCurrentIxlenia(0).transform.position.y > 100)
			{
				completed = true;
				break;
			}
		}
		
		
		// On a catch or a fall, the seeker and player are reset and seekerChase is cleared so
		// FixedUpdate starts a new chase; reaching above 100 plays the end scene instead.
		if (!completed)
		{
			seeker.transform.position = spt;
			ks.getCurrentIxlenia(0).transform.position = stp;
			ks.getCurrentIxlenia(0).transform.LookAt(seeker.transform.position);
			ks.getCurrentIxlenia(0).transform.rotation = Quaternion.Euler(new Vector3(0, ks.getCurrentIxlenia(0).transform.rotation.eulerAngles.y, 0));
			
			StartCoroutine( doRetry());
			seekerChase = false;
		}
		else StartCoroutine(playEndScene());
	}
	
	/// <summary>
	/// Shows the two characters in their one-shot animations, fades the seeker up, starts its
	/// rotators and sound, then hands control back at Teella's pose and calls nextTutorial to open
	/// the next pair of full-screen pictures.
	/// </summary>
	IEnumerator playEndScene()
	{
		yield return new WaitForSeconds(0.1f);
		while (isLoading) yield return new WaitForSeconds(0.01f);
		teella.SetActiveRecursively(true);
		tani.setAnimation((int)KWASEngine.KE_ANIMATIONINDEX.KE_HIT_dead, false);	
		tani.playAnimationForward(false);	
		tani.setFrame(0);
		dorbera.SetActiveRecursively(true);
		kani.setAnimation((int)KWASEngine.KE_ANIMATIONINDEX.KE_WAIT_lose, false);	
		kani.playAnimationForward(false);	
		kani.setFrame(0);
		
		switchCamera();
		yield return new WaitForSeconds(1f);
		namePos = 1;
		float s = 0.0f;
		
		yield return new WaitForSeconds(0.25f);

		// Steps of 0.05 every 0.01 s bring the seeker colours from nothing back to their saved
		// values in about 20 steps.
		while (s < 1.0f)
		{
			s+=0.05f;
			seekerMats[0].renderer.material.SetColor("_TintColor",clrMats[0]*s);
			seekerMats[1].renderer.material.SetColor("_ReflectColor",clrMats[1]*s);
			yield return new WaitForSeconds(0.01f);
		}
		
		seekerMats[2].active = true;

		yield return new WaitForSeconds(1.25f);

		ActivateSeeker();
		
		yield return new WaitForSeconds(2f);
		
		namePos = -1;
		ks.getCurrentIxlenia(0).transform.position = teella.transform.position;
		ks.getCurrentIxlenia(0).transform.rotation = teella.transform.rotation;
		portalGate.SetActiveRecursively(false);
		mo.setNoDraw(false);
		kcam.setNoUpdate(false);
		ks.noShowAIGui = false;
		showTutorialPic = true;
		nextTutorial();
		teella.SetActiveRecursively(false);
		dorbera.SetActiveRecursively(false);
		
	}
	
	/// <summary>
	/// Cutscene for the end of stage 0, started once. It moves the two characters through three
	/// destination points, fades the seeker in, then calls nextTutorial as the end scene does.
	/// </summary>
	IEnumerator playFall()
	{
		playFreeFallstarted = true;
		mo.setNoDraw(true);
		kcam.setNoUpdate(true);
		ks.noShowAIGui = true;
		mo.showMouse(false);
		showTutorialPic = false;
		switchCamera();
		GameObject obj = (GameObject)GameObject.Find(cameraName);
		FollowSpline fs = (FollowSpline)obj.GetComponent( typeof(FollowSpline) );
		fs.enabled = true;			
		teella.SetActiveRecursively(true);
		tani.setAnimation((int)KWASEngine.KE_ANIMATIONINDEX.KE_HIT_dead, false);	
		tani.playAnimationForward(false);	
		tani.setFrame(0);
		dorbera.SetActiveRecursively(true);
		kani.setAnimation((int)KWASEngine.KE_ANIMATIONINDEX.KE_HIT_dead, false);	
		kani.playAnimationForward(false);	
		kani.setFrame(0);	
		teella.transform.position = teellaDests[0].transform.position;
		teella.transform.rotation = teellaDests[0].transform.rotation;	
		dorbera.transform.position = dorberaDests[0].transform.position;
		dorbera.transform.rotation = dorberaDests[0].transform.rotation;
		
		obj = (GameObject)GameObject.Find("spawnPoint");

		ks.getCurrentIxlenia(0).transform.position = obj.transform.position;
		
		
		// Start time saved so the wait after both legs makes up whatever is left of 3 seconds.
		float t = Time.time + 3.0f;
		
		float s = 0;
		
		// Vector3.Lerp clamps its factor, so a final step where s passes 1 still lands exactly on
		// the end point.
		while (s <= 1.0f)
		{
			s += 0.04f;
			yield return new WaitForSeconds(0.01f);
			teella.transform.position = Vector3.Lerp(teellaDests[0].transform.position, teellaDests[1].transform.position, s);
			dorbera.transform.position = Vector3.Lerp(dorberaDests[0].transform.position, dorberaDests[1].transform.position, s);
		}
		
		s = 0;
		
		while (s <= 1.0f)
		{
			s += 0.05f;
			yield return new WaitForSeconds(0.01f);
			teella.transform.position = Vector3.Lerp(teellaDests[1].transform.position, teellaDests[2].transform.position, s);
			dorbera.transform.position = Vector3.Lerp(dorberaDests[1].transform.position, dorberaDests[2].transform.position, s);
		}
		yield return new WaitForSeconds(t - Time.time);
		kani.setAnimation((int)KWASEngine.KE_ANIMATIONINDEX.KE_wait_b, true);	
		kani.setFrame(0);
		kani.playAnimationForward(true);
		tani.setAnimation((int)KWASEngine.KE_ANIMATIONINDEX.KE_wait_b, true);	
		tani.setFrame(0);
		tani.playAnimationForward(true);
		
		switchCamera();
		yield return new WaitForSeconds(1.25f);
		namePos = 1;
		s = 0.0f;
		
		while (s < 1.0f)
		{
			s+=0.05f;
			seekerMats[0].renderer.material.SetColor("_TintColor",clrMats[0]*s);
			seekerMats[1].renderer.material.SetColor("_ReflectColor",clrMats[1]*s);
			yield return new WaitForSeconds(0.01f);
		}
		seekerMats[2].active = true;

		yield return new WaitForSeconds(1.25f);
		
		ActivateSeeker();
		
		yield return new WaitForSeconds(2f);
		
		namePos = -1;
		ks.getCurrentIxlenia(0).transform.position = teella.transform.position;
		ks.getCurrentIxlenia(0).transform.rotation = teella.transform.rotation;
		mo.setNoDraw(false);
		kcam.setNoUpdate(false);
		ks.noShowAIGui = false;
		showTutorialPic = true;
		nextTutorial();
		teella.SetActiveRecursively(false);
		dorbera.SetActiveRecursively(false);
	}
	/// <summary>
	/// Turns obj about its y axis toward the target by at most 100 degrees per second. For a target
	/// 30 degrees to the right and a frame time of 0.02 s, the turn is capped at 2 degrees.
	/// </summary>
	void RotateTowardsTarget(GameObject obj, Vector3 rotTargetPos)
	{
        Vector3 _toTarget = obj.transform.InverseTransformPoint(rotTargetPos);
    	float _Angle = Mathf.Atan2(_toTarget.x, _toTarget.z) * Mathf.Rad2Deg;
    	float _Speed = 100*Time.deltaTime;
    	float _RotAngle = Mathf.Clamp(_Angle , -_Speed, _Speed);
    	obj.transform.Rotate(0,_RotAngle,0);
	}
	/// <summary>
	/// Waits until the player exists and its ColourEngine has run and is idle, then gives the
	/// Teella and Teella transform doubles the player's materials, submesh triangles and UVs.
	/// Vertices are not copied, so the doubles' meshes must share the player mesh's vertex layout.
	/// </summary>
	IEnumerator copyTextures()
	{
		while (!ks.getCurrentIxlenia(0)) yield return new WaitForSeconds(0.1f);
		
		kc = (IxleniaControls)ks.getCurrentIxlenia(0).GetComponent(typeof(IxleniaControls));
		
		GameObject ixlenia = ks.getCurrentIxlenia(0);
		
		// do the peices
		ColourEngine ce = (ColourEngine)ixlenia.GetComponent(typeof(ColourEngine));

		while (ce.IsWorking() || !ce.HasRun()) yield return new WaitForSeconds(0.1f);
		
		MeshRenderer smr = (MeshRenderer)teella.GetComponentInChildren(typeof(MeshRenderer));

		smr.materials = ixlenia.renderer.materials;
		
		MeshFilter mf = (MeshFilter)ixlenia.GetComponent(typeof(MeshFilter));
		
		MeshFilter mf2 = (MeshFilter)teella.GetComponentInChildren(typeof(MeshFilter));
		
		// The submesh count is set first so every SetTriangles index that follows is in range.
		mf2.mesh.subMeshCount = mf.mesh.subMeshCount;
		
		for (int i = 0; i < mf.mesh.subMeshCount; i++)
		{
			mf2.mesh.SetTriangles(mf.mesh.GetTriangles(i), i);
		}
		mf2.mesh.uv = mf.mesh.uv;
		
		smr = (MeshRenderer)teellaTrans.GetComponentInChildren(typeof(MeshRenderer));

		smr.materials = ixlenia.renderer.materials;
		
		mf2 = (MeshFilter)teellaTrans.GetComponentInChildren(typeof(MeshFilter));
		
		mf2.mesh.subMeshCount = mf.mesh.subMeshCount;
		
		for (int i = 0; i < mf.mesh.subMeshCount; i++)
		{
			mf2.mesh.SetTriangles(mf.mesh.GetTriangles(i), i);
		}
		mf2.mesh.uv = mf.mesh.uv;
		
		done = true;
	}
	
	/// <summary>
	/// Intro cutscene. It moves audio to the main camera and waits for the title screen to close.
	/// It then plays a camera spline and the two characters' animations, moves the karas, fades to
	/// white and relights the level. Last it waits for the first full-screen tutorial to open and
	/// close before giving control to the player.
	/// </summary>
	IEnumerator playScene()
	{
		while (!done) yield return new WaitForSeconds(0.1f);
		
		AudioListener al = (AudioListener)mainCamera.GetComponent( typeof(AudioListener));
		
		al.enabled = true;
		
		al = (AudioListener)ks.getCurrentIxlenia(0).GetComponent( typeof(AudioListener));
		
		al.enabled = false;
		
		yield return new WaitForSeconds(1f);
		mo.setNoDraw(true);
		kcam.setNoUpdate(true);
		ks.noShowAIGui = true;
		while (isLoading) yield return new WaitForSeconds(0.01f);
		
		
		mo.showMouse(false);
		// The karas stay hidden until the animation that shows them starts.
		karas[0].active = false;
		karas[1].active = false;

		GameObject obj = (GameObject)GameObject.Find(cameraName);
		
		FollowSpline fs = (FollowSpline)obj.GetComponent( typeof(FollowSpline) );
		
		yield return new WaitForSeconds(1.5f);
		
		fs.enabled = true;
		while (!fs.isAtStop()) yield return new WaitForSeconds(0.01f);
		
		switchCamera();
		
		while (kani.getCurrentFrame() > 10) yield return new WaitForSeconds(0.01f);
		
		kani.setAnimation((int)KWASEngine.KE_ANIMATIONINDEX.KE_COM_b, true);
		
		kani.setAnimationSpeed(kani.getAnimationSpeed()*0.5f);
		
		yield return new WaitForSeconds(0.1f);

		switchCamera();
		
		karas[0].active = true;
		karas[1].active = true;
		
		while (kani.getCurrentFrame() < 58)
		{
			yield return new WaitForSeconds(0.01f);
			// Teella joins the same animation at half speed once Dorbera passes frame 40, and only
			// once because her animation index changes.
			if (kani.getCurrentFrame() > 40 && tani.getAniIdx() == (int)KWASEngine.KE_ANIMATIONINDEX.KE_wait_b)
			{
				tani.setAnimation((int)KWASEngine.KE_ANIMATIONINDEX.KE_COM_b, true);
				tani.setFrame(0);
				tani.setAnimationSpeed(tani.getAnimationSpeed()*0.5f);
			}
		}
		
		switchCamera();
		
		while (tani.getCurrentFrame() < 58)
		{
			yield return new WaitForSeconds(0.01f);
		}
		yield return new WaitForSeconds(0.1f);
		switchCamera();
		obj = (GameObject)GameObject.Find(cameraName);
		fs = (FollowSpline)obj.GetComponent( typeof(FollowSpline) );
		kani.setAnimation((int)KWASEngine.KE_ANIMATIONINDEX.KE_wait_b, true);
		tani.setAnimation((int)KWASEngine.KE_ANIMATIONINDEX.KE_wait_b, true);
		
		float s = 0.0f;
		
		// Unparenting stops the animated parents from moving the karas while they are blended in
		// world space.
		karas[0].transform.parent = null;
		karas[1].transform.parent = null;
		
		karas[1].transform.rotation = karas[0].transform.rotation;
		karas[1].transform.localScale = Vector3.one; 
		karas[0].transform.localScale = Vector3.one;
		
		Vector3 pk0 = karas[0].transform.position;
		Vector3 pk1 = karas[1].transform.position;
		
		namePos = 0;
		
		// Steps of 0.025 take about 40 iterations; the camera spline is started once the karas are
		// past 45% of the way.
		while (s <= 1.0f)
		{
			RotateTowardsTarget(dorbera, karaDest.transform.position);
			RotateTowardsTarget(teella, karaDest.transform.position);
			s += 0.025f;
			karas[0].transform.position = Vector3.Lerp(pk0,karaDest.transform.position,s);
			karas[1].transform.position = Vector3.Lerp(pk1,karaDest.transform.position,s);
			yield return new WaitForSeconds(0.01f);
			if (!fs.enabled && s > 0.45f) fs.enabled = true;
		}
		
		yield return new WaitForSeconds(0.5f);
		
		
		if (!fadeStarted) StartCoroutine(fadeToWhite());
		
		namePos = -1;
		snds[0].active = true;
		
		while (fadeStarted) yield return new WaitForSeconds(0.01f);
		
		acadamy.SetActiveRecursively(false);
		
		switchCamera();
		
		teella.transform.position = lightening[lightening.Length-1].transform.position;
		dorbera.transform.position = teella.transform.position + teella.transform.forward*3f;
		dorbera.transform.LookAt(teella.transform.position);
		
		// Ambient light and the first two directional lights are saved and dimmed to 5%;
		// ActivateLevel later ramps them from zero back to the saved values, so dlite needs at
		// least two entries.
		aclr = RenderSettings.ambientLight;
		
		RenderSettings.ambientLight = aclr*0.05f;
		
		dclr[0] = dlite[0].color;
		dclr[1] = dlite[1].color;
		
		dlite[0].color = dclr[0]*0.05f;
		dlite[1].color = dclr[1]*0.05f;
		
		yield return new WaitForSeconds(1.5f);
		
		obj = (GameObject)GameObject.Find(cameraName);		
		fs = (FollowSpline)obj.GetComponent( typeof(FollowSpline) );		
		fs.enabled = true;
		
		yield return new WaitForSeconds(2f);
		
		StartCoroutine(ActivateLevel());
		
		while (!fs.isAtStop())
		{
			// While the camera spline runs, sound 13 is started one second after the spline passes
			// index 3 if the eyes are not yet shown. Caption 2 shows while the spline is between
			// indices 5 and 6, and sound 14 starts once the eyes are active.
			if (!snds[13].active && !KaRaEyes[0].active && fs.currentIDX > 3)
			{
				yield return new WaitForSeconds(1);
				snds[13].active = true;
			}
			
			if (!KaRaEyes[0].active && fs.currentIDX > 4 && fs.currentIDX < 7)
			{
				namePos = 2;
			}
			else 
			{
				if (KaRaEyes[0].active && !snds[14].active)
				{
					snds[14].active = true;
				}
				namePos = -1;
			}
			yield return new WaitForSeconds(0.01f);
		}
		
		yield return new WaitForSeconds(1f);
		
		switchCamera();
		
		while (!showFullScreenTut) yield return new WaitForSeconds(0.01f);
		
		while (showFullScreenTut) yield return new WaitForSeconds(0.01f);
		
		ks.getCurrentIxlenia(0).transform.position = lightening[lightening.Length-1].transform.position + Vector3.up;
		ks.getCurrentIxlenia(0).transform.rotation = teella.transform.rotation;
		
		mo.setNoDraw(false);
		kcam.setNoUpdate(false);
		ks.noShowAIGui = false;
		mo.showMouse(true);
		
		dorbera.SetActiveRecursively(false);
		teella.SetActiveRecursively(false);
	}
	/// <summary>
	/// Turns the lightning objects on two at a time, so the array is walked in pairs. With 10
	/// objects, the pairs start at 0, 2, 4, 6 and 8; every pair but the last is followed by a 2
	/// second wait, and on the first run the pictures open 1.5 s after the pair at 6.
	/// </summary>
	IEnumerator ActivateLightning()
	{
		lightningDone = false;
		for (int i=0; i < lightening.Length; i+=2)
		{
			lightening[i].SetActiveRecursively(true);
			lightening[i+1].SetActiveRecursively(true);
			
			
			// True for every pair except the last, which sets lightningDone straight away.
			if (i+1 < lightening.Length-1)
			{
				if (firstTimeThrough && i == 6)
				{
					yield return new WaitForSeconds(1.5f);
					
					showFullScreenTut = true;
					firstTimeThrough = false;
				}
				
				while (showFullScreenTut) yield return new WaitForSeconds(1f);
				
				yield return new WaitForSeconds(2f);
			}
		}
		lightningDone = true;
	}
	
	/// <summary>
	/// Plays the hit animation on the player for one second, returns the player to the lightning
	/// point and restarts the lightning sequence.
	/// </summary>
	IEnumerator HitByLightning()
	{
		hitByStart = true;
		
		kc.overRideAni = KWASEngine.KE_ANIMATIONINDEX.KE_whit_b;
		yield return new WaitForSeconds(1.0f);
		ks.getCurrentIxlenia(0).transform.position = lightening[lightening.Length-1].transform.position + Vector3.up;
		kc.overRideAni = KWASEngine.KE_ANIMATIONINDEX.KE_NONE;

		ResetLightning();
		hitByStart = false;
	}
	
	/// <summary>
	/// Shows the retry picture, turns every lightning pair off and plays the sequence again from
	/// the first pair.
	/// </summary>
	void ResetLightning()
	{
		StartCoroutine(doRetry());
		
		for (int i=0; i < lightening.Length; i+=2)
		{
			lightening[i].SetActiveRecursively(false);
			lightening[i+1].SetActiveRecursively(false);
		}
		
		lightningDone = false;
		
		StartCoroutine(ActivateLightning());
	}
	
	/// <summary>
	/// Starts all seeker rotators and its audio source.
	/// </summary>
	void ActivateSeeker()
	{
		for (int i=0; i < seekerrot.Length; i++)
		{
			seekerrot[i].enabled = true;
		}
		
		seekerAS.enabled = true;
	}
	
	/// <summary>
	/// Ramps the ambient and directional lights from zero to the saved colours in about 100 steps
	/// of 0.01, then turns on the krystals, the rotators and the eyes 3 seconds apart, and starts
	/// the lightning 6 seconds after the eyes.
	/// </summary>
	IEnumerator ActivateLevel()
	{
		float s = 0;
		snds[1].active = true;
		
		while (s < 1.0f)
		{
			RenderSettings.ambientLight = aclr*s;
			
			dlite[0].color = dclr[0]*s;
			dlite[1].color = dclr[1]*s;
			yield return new WaitForSeconds(0.01f);
			s+=0.01f;
		}
		
		yield return new WaitForSeconds(3);
		
		for (int i=0; i < krystals.Length; i++) krystals[i].enabled = true;
		
		yield return new WaitForSeconds(3);
		
		
		for (int i=0; i < rotates.Length; i++)	rotates[i].enabled = true;
		
		yield return new WaitForSeconds(3);
			
		for (int i=0; i < KaRaEyes.Length; i++) KaRaEyes[i].SetActiveRecursively(true);
		
		yield return new WaitForSeconds(6);
		
		StartCoroutine(ActivateLightning());
		
	}
	
	/// <summary>
	/// Ramps the camera glow and restores it. t takes the values 0, 0.15 up to 0.9, seven steps, so
	/// intensity peaks at the original plus 1.8 and blur at the original plus 2, because 3*0.9 is
	/// truncated to 2. The tint goes toward white from t 0.15.
	/// </summary>
	IEnumerator fadeToWhite()
	{
		fadeStarted = true;
		
		GlowEffectIsland gei = (GlowEffectIsland)mainCamera.GetComponent(typeof(GlowEffectIsland));
				
		float t = 0.0f;
		
		float oi = gei.glowIntensity;
		
		int bi = gei.blurIterations;
		
		Color tce = gei.glowTint;
		
		while (t <= 1.0f)
		{
			gei.glowIntensity = oi + (2*t);
			gei.blurIterations = bi + (int)(3*t);
			if (t > 0.1f) gei.glowTint = Color.white * t;
			yield return new WaitForSeconds(0.05f);
			t+=0.15f;
		}
		yield return new WaitForSeconds(1);
		fadeStarted = false;
		
		// The original glow settings are put back only after fadeStarted is cleared and the
		// one-second hold.
		gei.glowIntensity = oi;
		gei.blurIterations = bi;
		gei.glowTint = tce;
	}
		
	/// <summary>
	/// Rolls the dead Teella's head node from 0 to 65 degrees about z in steps of 0.05, passing a
	/// one-element rotation array to the animator.
	/// </summary>
	IEnumerator teellaTurnHead()
	{
		int idx = tdani.getNodeIdx("head");
		
		Quaternion[] qts = new Quaternion[1];
		
		Quaternion sq = Quaternion.Euler(Vector3.zero);
		Quaternion eq = Quaternion.Euler(new Vector3(0,0, 65));
		
		float s = 0;
		
		while (s <= 1.0f)
		{
			qts[0] = Quaternion.Lerp(sq, eq, s);
			s += 0.05f;
			tdani.setDorberaNodeInfo(idx, qts);
			yield return new WaitForSeconds(0.01f);
		}
	}
	
	/// <summary>
	/// Sets the dead Teella's head node back to zero rotation.
	/// </summary>
	void teellaHeadReset()
	{
		int idx = tdani.getNodeIdx("head");
		
		Quaternion[] qts = new Quaternion[1];
		
		qts[0] = Quaternion.Euler(new Vector3(0,0, 0));
		
		tdani.setDorberaNodeInfo(idx, qts);
	}
	
	/// <summary>
	/// Snaps the main camera to the object named "Camera" plus currentCam and moves on to the next
	/// number. If that object is missing, it starts again at Camera0: with Camera0 to Camera3
	/// present and currentCam at 4, it uses Camera0 and leaves currentCam at 1.
	/// </summary>
	void switchCamera()
	{
		cameraName = "Camera" + currentCam;
		
		GameObject obj = (GameObject)GameObject.Find(cameraName);
		if (!obj)
		{
			currentCam = 0;
			cameraName = "Camera" + currentCam;
			obj = (GameObject)GameObject.Find(cameraName);
		}
		
		if (obj)
		{
			mainCamera.transform.position = obj.transform.position;
			mainCamera.transform.rotation = obj.transform.rotation;
			currentCam++;
		}
	}
	
	void doSlideMesh(GameObject go)
	{
		doSlideMesh(go, 1.0f);
	}
	
	/// <summary>
	/// Only works while InSlideAttack is set. Makes a short-lived translucent copy of go's mesh at
	/// go's world pose, at most once per frame because the timer is set to the current time.
	/// </summary>
	void doSlideMesh(GameObject go, float scaleMulti)
	{
		if (!InSlideAttack) return;
		if (!mo)
		{
			mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent( typeof(MouseOver3D) );
		}
		
		if (slideMeshTimer < Time.time)
		{
			slideMeshTimer = Time.time;
			MeshFilter		mf = (MeshFilter)go.GetComponent(typeof(MeshFilter));
			
			Mesh mesh = new Mesh();
			
			mesh.name = "_RemoveMe";
			
			mesh.Clear();
			
			mesh.vertices = mf.mesh.vertices;
			
			mesh.normals = mf.mesh.normals;
			
			mesh.uv = mf.mesh.uv;
			
			// The whole triangle list is assigned first; after the submesh count is set, each
			// submesh's own triangles are copied in.
			mesh.triangles = mf.mesh.triangles;
			
			mesh.subMeshCount = mf.mesh.subMeshCount;
			
			for (int i = 0; i < mesh.subMeshCount; i++)	mesh.SetTriangles(mf.mesh.GetTriangles(i), i);
			
			mesh.RecalculateBounds();
			
			GameObject slideObj = new GameObject("_slideObj");
			
			// The copy goes on layer 10, and since it has no parent its local pose equals go's
			// world pose.
			slideObj.layer = 10;
			
			slideObj.transform.localScale = go.transform.localScale * scaleMulti;
			
			slideObj.transform.localRotation = go.transform.rotation;
			
			slideObj.transform.localPosition = go.transform.position;
			
			// TimedDelete removes the object after 0.6 s and is also given the mesh built here to
			// destroy.
			TimedDelete del = (TimedDelete)slideObj.AddComponent(typeof(TimedDelete));
			
			del.timeOut = 0.6f;
			
			MeshRenderer mr = (MeshRenderer)slideObj.AddComponent(typeof(MeshRenderer));
			
			MeshRenderer emr = (MeshRenderer)go.GetComponent(typeof(MeshRenderer));
			
			Material[] mats = new Material[emr.materials.Length];
			
			Shader sh = Shader.Find("Mouseover/Transparent/VertexLit");
			
			// Each material is a gray colour at half alpha, 1 down to 0.5, with the original
			// material's main texture.
			for (int i = 0; i < emr.materials.Length; i++)
			{
				mats[i] = new Material(sh);
				
				Color tc = Color.gray;
				
				tc.a *= 0.5f;
				
				mats[i].SetColor("_IlluminCol", tc);
				
				mats[i].SetColor("_Emission", tc);
				
				mats[i].SetColor("_Color", tc);
				
				mats[i].mainTexture = emr.materials[i].mainTexture;
				
			}
			
			mr.materials = mats;
			
			mf = (MeshFilter)slideObj.AddComponent(typeof(MeshFilter));	
			
			mf.mesh = mesh;
			
			del.setDestroyMesh(mesh);
			
			TintTextureFader ttf = (TintTextureFader)slideObj.AddComponent(typeof(TintTextureFader));
			
			ttf.delay = 0.1f;
			
			ttf.factor = 0.8f;
		}
	}	
}
