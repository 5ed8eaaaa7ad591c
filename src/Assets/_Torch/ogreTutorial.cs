/*
 * Runs a scripted tutorial scene in three phases: an intro cutscene, a staged combat tutorial, and
 * an end scene that loads the next level. The playScene coroutine waits for copyTextures to set
 * done and for isLoading to clear, which happens only after the player presses the button on the
 * loading screen. FixedUpdate then checks the current stage, tutorialPicsPos, and fills the two
 * goal flags in smilieComplete; nothing is checked while showFullScreenTut is set. OnGUI draws
 * whatever these flags select. Each switchCamera call moves to the next numbered camera, so camera
 * cuts follow call order.
 */
using System.Collections;
using UnityEngine;

public partial class ogreTutorial : MonoBehaviour
{
	public Texture2D reTry;
	/// <summary>
	/// Set by doRetry for up to three seconds; while true, OnGUI draws reTry centred on screen.
	/// </summary>
	private bool showReTry;
	public Texture2D loadingPic;
	public Texture2D mainPagePic;
	public Texture2D blk;
	private Rect bgRect;
	public Texture2D buttons;
	private Vector2 buttonPos;
	private Vector2 buttonDim;
	/// <summary>
	/// Shrink factors for the large stage picture: BPicsSize scales its size and pushes it down,
	/// and BPicsWSize scales its x position; both reset to 1 when the shrink ends.
	/// </summary>
	private float BPicsSize;
	private float BPicsWSize;
	/// <summary>
	/// Time of the next shrink step; 0 means the 1.5 second hold before shrinking has not been
	/// scheduled yet.
	/// </summary>
	private float lastBPicsTime;
	/// <summary>
	/// Starts true so the loading screen shows first and playScene waits behind it.
	/// </summary>
	private bool isLoading = true;
	private bool mainScreenInited;
	public GameObject levelMusic;
	public Texture2D[] tutorialPics;
	public Texture2D[] tutorialPicsB;
	/// <summary>
	/// Trails tutorialPicsPos; while the two differ, OnGUI plays the shrink animation of the large
	/// picture and then copies the new stage into this field.
	/// </summary>
	private int lastTutorialPicsPos;
	private int tutorialPicsPos;
	private bool showTutorialPic;
	public Texture2D smilie;
	/// <summary>
	/// Index 0 and 1 are the two goals of the current stage; both are cleared whenever the stage or
	/// full-screen page changes.
	/// </summary>
	private bool[] smilieComplete = new bool[2];
	public Texture2D[] fullScreenTutorialPics;
	/// <summary>
	/// Each full-screen run shows the two pictures starting at this index, then moves it forward by
	/// 2.
	/// </summary>
	private int fullScrStart;
	private bool showFullScreenTut;
	private int fullScrPos;
	private Vector2 fullScrButtonPos;
	/// <summary>
	/// Button debounce: clicks on full-screen pages are ignored until Time.time passes this value.
	/// </summary>
	private float fullScreenButtonTimer;
	private bool rezInProgress;
	public GameObject henchie;
	public GameObject deathKnight;
	public GameObject[] rings;
	private AIIxleniaShade dk_ais;
	private IxleniaControls dk_kc;
	private IxleniaAttack dk_ka;
	private IxleniaAttack ka;
	public GameObject ogre;
	public GameObject dorbera;
	public GameObject teella;
	public GameObject teellaWeapon;
	public GameObject ivy;
	public GameObject talehma;
	private KWASAni oani;
	private KWASAni kani;
	private KWASAni tani;
	private KWASAni iani;
	public GameObject[] ogreDests;
	public GameObject[] talehmaDests;
	public GameObject[] teellaDests;
	public GameObject[] dorberaDests;
	public GameObject[] ivyDests;
	public GameObject mainCamera;
	private IxleniaCamera kcam;
	private IxleniaSelect ks;
	private MouseOver3D mo;
	public GameObject sparks;
	public GameObject sparks_claws;
	public GameObject sparks_claws_parts;
	public GameObject magicballFoe;
	public GameObject[] foeDests;
	public GameObject impackSnd;
	public GameObject staffSnd;
	public GameObject femaleSnd;
	public GameObject OgreSnd;
	public GameObject ClawSummonSnd;
	public GameObject mobs;
	private bool endSceneInProgress;
	private bool done;
	private float smilieTimer;
	/// <summary>
	/// One-element array because setDorberaNodeInfo takes an array of rotations.
	/// </summary>
	private Quaternion[] headNodeRot = new Quaternion[1];
	private int teellaHeadNodeIDX;
	public Vector3[] teellaHeadStart;
	public Vector3[] teellaHeadDest;
	public float[] teellaHeadLerpSpeed;
	private float teellaHeadLerp;
	/// <summary>
	/// Indexes teellaHeadStart, teellaHeadDest and teellaHeadLerpSpeed together; 0 means no head
	/// turn, and teellaHeadRot moves it forward.
	/// </summary>
	private int teellaHeadPos;
	/// <summary>
	/// Index of the camera the next switchCamera call will use, one past the camera now in use
	/// because switchCamera increments after a cut.
	/// </summary>
	private int currentCam;
	private string cameraName;
	/// <summary>
	/// Polls every 0.1 seconds, so the retry picture stays up for three seconds or until a
	/// full-screen page opens, whichever comes first, up to 0.1 seconds late.
	/// </summary>
	private IEnumerator doRetry()
	{
		showReTry = true;
		float endTimer = Time.time + 3f;
		while (!showFullScreenTut && !(endTimer <= Time.time))
		{
			yield return new WaitForSeconds(0.1f);
		}
		showReTry = false;
		yield break;
	}

	/// <summary>
	/// Draw order matters: the retry picture, then the loading screen and the full-screen page over
	/// it, then the stage picture, which shows only outside loading and while showTutorialPic is
	/// set.
	/// </summary>
	private void OnGUI()
	{
		if (showReTry)
		{
			Rect position = new Rect((float)Screen.width * 0.5f - (float)((Texture)reTry).width * 0.5f, (float)Screen.height * 0.5f - (float)((Texture)reTry).height * 0.5f, (float)((Texture)reTry).width, (float)((Texture)reTry).height);
			GUI.DrawTexture(position, reTry);
		}
		DrawLoadingScreen();
		drawFullScreenPic();
		if (!isLoading && showTutorialPic)
		{
			// On a stage change the large tutorialPicsB picture holds for 1.5 seconds, then
			// shrinks every 0.05 seconds. BPicsWSize falls by 0.08 per step, so it reaches zero on
			// about the thirteenth step, roughly 0.65 seconds later, when BPicsSize is near 0.48.
			if (lastTutorialPicsPos != tutorialPicsPos)
			{
				Rect position2 = new Rect(((float)Screen.width * 0.5f - (float)((Texture)tutorialPicsB[tutorialPicsPos]).width * 0.5f) * BPicsWSize, (float)Screen.height * 0.5f - (float)((Texture)tutorialPicsB[tutorialPicsPos]).height * 0.5f + (1f - BPicsSize) * (float)Screen.height, (float)((Texture)tutorialPicsB[tutorialPicsPos]).width * BPicsSize, (float)((Texture)tutorialPicsB[tutorialPicsPos]).height * BPicsSize);
				GUI.DrawTexture(position2, tutorialPicsB[tutorialPicsPos]);
				if (lastBPicsTime == 0f)
				{
					lastBPicsTime = Time.time + 1.5f;
				}
				if (lastBPicsTime < Time.time)
				{
					lastBPicsTime = Time.time + 0.05f;
					BPicsSize -= 0.04f;
					BPicsWSize -= 0.08f;
					if (BPicsWSize <= 0f)
					{
						lastTutorialPicsPos = tutorialPicsPos;
						BPicsWSize = 1f;
						BPicsSize = 1f;
						lastBPicsTime = 0f;
					}
				}
			}
			else
			{
				// The small picture sits at the left edge with its bottom 64 pixels above the
				// screen bottom.
				Rect position3 = new Rect(0f, (float)(Screen.height - (((Texture)tutorialPics[tutorialPicsPos]).height + 64)), (float)((Texture)tutorialPics[tutorialPicsPos]).width, (float)((Texture)tutorialPics[tutorialPicsPos]).height);
				GUI.DrawTexture(position3, tutorialPics[tutorialPicsPos]);
			}
			if (smilieComplete[0])
			{
				// The two smilies share x = 15 and sit 17 and 54 pixels below the picture's top
				// edge, beside the two goals.
				Rect position4 = new Rect(15f, (float)(Screen.height - (((Texture)tutorialPics[tutorialPicsPos]).height + 47)), (float)((Texture)smilie).width, (float)((Texture)smilie).height);
				GUI.DrawTexture(position4, smilie);
			}
			if (smilieComplete[1])
			{
				Rect position5 = new Rect(15f, (float)(Screen.height - (((Texture)tutorialPics[tutorialPicsPos]).height + 10)), (float)((Texture)smilie).width, (float)((Texture)smilie).height);
				GUI.DrawTexture(position5, smilie);
			}
		}
	}

	/// <summary>
	/// Runs once per button release; clearing isLoading after the one second wait lets playScene
	/// leave its waiting loop.
	/// </summary>
	private IEnumerator noIsLoading()
	{
		if (!levelMusic.active)
		{
			levelMusic.active = true;
		}
		yield return new WaitForSeconds(1f);
		isLoading = false;
		yield break;
	}

	/// <summary>
	/// Drawn only while isLoading is set. It shows mainPagePic for stages 0 and 1 and loadingPic
	/// later, for example when the end scene sets isLoading again before loading the next level.
	/// </summary>
	private void DrawLoadingScreen()
	{
		if (!isLoading)
		{
			return;
		}
		initMainScreen();
		Vector3 position = Input.mousePosition;
		// Input.mousePosition counts y from the bottom, GUI rectangles from the top, so y is
		// flipped before the hit test.
		position.y = (float)Screen.height - position.y;
		Rect position2 = new Rect(0f, 0f, (float)Screen.width, (float)Screen.height);
		GUI.DrawTexture(position2, blk);
		Texture2D image = mainPagePic;
		if (tutorialPicsPos > 1)
		{
			image = loadingPic;
		}
		GUI.DrawTexture(bgRect, image);
		Rect rect = new Rect(buttonPos.x, buttonPos.y, buttonDim.x, buttonDim.y);
		if (mo.isMouseOverButton(position, rect, null))
		{
			GUI.DrawTexture(rect, buttons);
			if (IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.actionButton))
			{
				StartCoroutine(noIsLoading());
				// Blocks the full-screen button for one second so this same release does not also
				// turn a page.
				fullScreenButtonTimer = Time.time + 1f;
			}
		}
		mo.handleMouse();
	}

	/// <summary>
	/// Ids of 2 or more are ignored, and a goal already set does not replay the sound; the select
	/// object's audio restarts from the beginning on each new completion.
	/// </summary>
	private void setSmilieComplete(int id)
	{
		if (id < 2 && !smilieComplete[id])
		{
			smilieComplete[id] = true;
			ks.gameObject.audio.Stop();
			ks.gameObject.audio.Play();
		}
	}

	/// <summary>
	/// The guard keeps repeated calls from FixedUpdate from advancing the stage more than once
	/// while the page is open. It frees the mouse so the page button can be clicked.
	/// </summary>
	private void nextTutorial()
	{
		if (!showFullScreenTut)
		{
			showFullScreenTut = true;
			showTutorialPic = false;
			tutorialPicsPos++;
			smilieComplete[1] = false;
			smilieComplete[0] = false;
			IxleniaInput.input.setMouseLocked(false);
			mo.showMouse(true);
		}
	}

	/// <summary>
	/// Each accepted click turns one page; after the second page of a run the page closes. Example:
	/// with fullScrStart 0, clicks give fullScrPos 1 and then 2, which is at least 0 + 2, so the
	/// stage picture returns and fullScrStart becomes 2.
	/// </summary>
	private void drawFullScreenPic()
	{
		if (showFullScreenTut)
		{
			Vector3 position = Input.mousePosition;
			position.y = (float)Screen.height - position.y;
			mo.setNoDraw(true);
			ks.noShowAIGui = true;
			Rect position2 = new Rect(0f, 0f, (float)Screen.width, (float)Screen.height);
			GUI.DrawTexture(position2, blk);
			GUI.DrawTexture(bgRect, fullScreenTutorialPics[fullScrPos]);
			Rect rect = new Rect(fullScrButtonPos.x, fullScrButtonPos.y, buttonDim.x, buttonDim.y);
			if (mo.isMouseOverButton(position, rect, null))
			{
				GUI.DrawTexture(rect, buttons);
				if (fullScreenButtonTimer < Time.time && IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.actionButton))
				{
					fullScreenButtonTimer = Time.time + 1f;
					fullScrPos++;
					if (fullScrPos >= fullScrStart + 2)
					{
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
			// Repeated each frame while the page shows, so nothing else can relock or hide the
			// mouse during it.
			IxleniaInput.input.setMouseLocked(false);
			mo.showMouse(true);
			mo.handleMouse();
		}
	}

	/// <summary>
	/// rezInProgress stays true through the five second wait so FixedUpdate does not start a second
	/// rez while the player is still dead.
	/// </summary>
	private IEnumerator rez()
	{
		rezInProgress = true;
		yield return new WaitForSeconds(5f);
		StartCoroutine(doRetry());
		ka.rez(true);
		rezInProgress = false;
		yield break;
	}

	/// <summary>
	/// The death knight starts passive: no attacks, no control, and its start-up damage timer set
	/// 72000 seconds (20 hours) ahead. The camera controller is frozen and the first switchCamera
	/// call cuts to Camera0. copyTextures and playScene then run side by side; playScene polls done
	/// before it starts.
	/// </summary>
	private void Start()
	{
		dk_ais = (AIIxleniaShade)deathKnight.GetComponent(typeof(AIIxleniaShade));
		dk_ais.dontAttack = true;
		dk_kc = (IxleniaControls)deathKnight.GetComponent(typeof(IxleniaControls));
		dk_kc.setNoControl(true);
		dk_ka = (IxleniaAttack)deathKnight.GetComponent(typeof(IxleniaAttack));
		dk_ka.setStartUpDamageTimer(Time.time + 72000f);
		oani = (KWASAni)ogre.GetComponent(typeof(KWASAni));
		oani.setAnimation(0, true);
		kani = (KWASAni)dorbera.GetComponent(typeof(KWASAni));
		kani.setAnimation(0, true);
		tani = (KWASAni)teella.GetComponent(typeof(KWASAni));
		tani.setAnimation(0, true);
		teellaHeadNodeIDX = tani.getNodeIdx("head");
		iani = (KWASAni)ivy.GetComponent(typeof(KWASAni));
		iani.setAnimation(0, true);
		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		mo.setNoDraw(true);
		kcam = (IxleniaCamera)mainCamera.GetComponent(typeof(IxleniaCamera));
		kcam.setNoUpdate(true);
		switchCamera();
		ks.noShowAIGui = false;
		StartCoroutine(copyTextures());
		StartCoroutine(playScene());
	}

	/// <summary>
	/// FixedUpdate calls this on every step once both mobs and deathKnight are null, so
	/// endSceneInProgress makes only the first call run. After placing the cast, the group slides
	/// toward its next destinations with speed rising by 0.01 from 0 to 0.85, about 86 waits, and
	/// then the next level loads.
	/// </summary>
	private IEnumerator playEndScene()
	{
		if (!endSceneInProgress)
		{
			setSmilieComplete(1);
			endSceneInProgress = true;
			yield return new WaitForSeconds(1.5f);
			mo.setNoDraw(true);
			kcam.setNoUpdate(true);
			ks.noShowAIGui = true;
			mo.showMouse(false);
			switchCamera();
			ivy.SetActiveRecursively(true);
			dorbera.SetActiveRecursively(true);
			ogre.SetActiveRecursively(true);
			talehma.SetActiveRecursively(true);
			oani.setAnimation(4, true);
			dorbera.transform.position = dorberaDests[2].transform.position;
			dorbera.transform.rotation = dorberaDests[2].transform.rotation;
			ivy.transform.position = ivyDests[2].transform.position;
			ivy.transform.rotation = ivyDests[2].transform.rotation;
			ogre.transform.position = ogreDests[0].transform.position;
			ogre.transform.rotation = ogreDests[0].transform.rotation;
			talehma.transform.position = talehmaDests[0].transform.position;
			talehma.transform.rotation = talehmaDests[0].transform.rotation;
			// Keeps the player on the ring while the end scene plays.
			ks.getCurrentIxlenia(0).transform.position = rings[0].transform.position;
			yield return new WaitForSeconds(0.1f);
			float speed = 0f;
			while (speed <= 0.85f)
			{
				dorbera.transform.position = Vector3.Lerp(dorberaDests[2].transform.position, dorberaDests[3].transform.position, speed);
				ivy.transform.position = Vector3.Lerp(ivyDests[2].transform.position, ivyDests[3].transform.position, speed);
				ogre.transform.position = Vector3.Lerp(ogreDests[0].transform.position, ogreDests[1].transform.position, speed);
				talehma.transform.position = Vector3.Lerp(talehmaDests[0].transform.position, talehmaDests[1].transform.position, speed);
				yield return new WaitForSeconds(0.01f);
				speed += 0.01f;
			}
			mo.setNoDraw(true);
			kcam.setNoUpdate(true);
			ks.noShowAIGui = true;
			mo.showMouse(false);
			// Brings the loading screen back during the level load; with tutorialPicsPos past 1 it
			// shows loadingPic.
			isLoading = true;
			ks.LoadLevel("acadamy", loadingPic);
		}
		yield break;
	}

	/// <summary>
	/// While the ring is inactive, currentCam values 1, 5, 7 and 9 mean Camera0, Camera4, Camera6
	/// or Camera8 was chosen last. The main camera copies that camera every frame, so one that
	/// moves, such as one whose FollowSpline was enabled, is followed.
	/// </summary>
	private void LateUpdate()
	{
		if (!rings[0].active && (currentCam == 1 || currentCam == 5 || currentCam == 7 || currentCam == 9))
		{
			GameObject gameObject = GameObject.Find(cameraName);
			mainCamera.transform.position = gameObject.transform.position;
			mainCamera.transform.rotation = gameObject.transform.rotation;
		}
	}

	private void FixedUpdate()
	{
		// All tutorial checks pause while a full-screen page is open.
		if (showFullScreenTut)
		{
			return;
		}
		// ka stays null until copyTextures finds the player.
		if (!rezInProgress && ka != null && ka.IsDead())
		{
			StartCoroutine(rez());
		}
		// Unity's null comparison is also true for destroyed objects, so this fires once both the
		// mob group and the death knight are gone.
		if (mobs == null && deathKnight == null)
		{
			setSmilieComplete(0);
			StartCoroutine(playEndScene());
		}
		// An inactive ring means a cutscene phase: Teella and the ogre turn toward each other
		// while Teella's animation index is below 4, and the ring checks below are skipped.
		if (!rings[0].active)
		{
			if (tani.getAniIdx() < 4)
			{
				RotateTowardsTarget(ogre, teella.transform.position);
				RotateTowardsTarget(teella, ogre.transform.position);
			}
			// Head turn step 1 starts when playScene sets teellaHeadPos to 1; step 2 runs only
			// while currentCam is 7, and later steps never run from here.
			if (teellaHeadPos > 0 && teellaHeadPos < 2)
			{
				teellaHeadRot();
			}
			else if (teellaHeadPos == 2 && currentCam == 7)
			{
				teellaHeadRot();
			}
			// Switches the ogre from animation 1 to the non-looping animation 2 once it passes
			// frame 58.
			if (oani.getAniIdx() == 1 && oani.getCurrentFrame() > 58)
			{
				oani.setAnimation(2, false);
			}
			return;
		}
		// Leash: a player more than three units from the ring is put back on it and shown the
		// retry picture.
		if ((ks.getCurrentIxlenia(0).transform.position - rings[0].transform.position).magnitude > 3f)
		{
			ks.getCurrentIxlenia(0).transform.position = rings[0].transform.position;
			StartCoroutine(doRetry());
		}
		if (!(deathKnight != null) || !deathKnight.active)
		{
			return;
		}
		// Stage 0: a combo count of 1 or 2 marks the matching goal, and anything above 2 marks
		// both. Once both are set, smilieTimer schedules nextTutorial two seconds later; 0 means
		// not yet scheduled.
		if (tutorialPicsPos == 0)
		{
			if (ka.getComboCount() == 1)
			{
				setSmilieComplete(0);
			}
			if (ka.getComboCount() == 2)
			{
				setSmilieComplete(1);
			}
			if (ka.getComboCount() > 2)
			{
				setSmilieComplete(0);
				setSmilieComplete(1);
			}
			if (smilieComplete[0] && smilieComplete[1])
			{
				if (smilieTimer == 0f)
				{
					smilieTimer = Time.time + 2f;
				}
				else if (smilieTimer < Time.time)
				{
					smilieTimer = 0f;
					nextTutorial();
				}
			}
			return;
		}
		// Stage 1: any strike marks goal 0 and combo 3 marks goal 1. Before the next page the
		// death knight is moved two units to the player's right and turned to face the player,
		// ready for the facing goal of stage 2.
		if (tutorialPicsPos == 1)
		{
			if (ka.getStrike() > 0)
			{
				setSmilieComplete(0);
			}
			if (ka.getCombo() == 3)
			{
				setSmilieComplete(1);
			}
			if (smilieComplete[0] && smilieComplete[1])
			{
				if (smilieTimer == 0f)
				{
					smilieTimer = Time.time + 2f;
				}
				else if (smilieTimer < Time.time)
				{
					smilieTimer = 0f;
					deathKnight.transform.position = ks.getCurrentIxlenia(0).transform.position + ks.getCurrentIxlenia(0).transform.right * 2f;
					deathKnight.transform.LookAt(ks.getCurrentIxlenia(0).transform.position);
					nextTutorial();
				}
			}
			return;
		}
		if (tutorialPicsPos == 2)
		{
			if (!smilieComplete[0])
			{
				Vector3 vector = ks.getCurrentIxlenia(0).transform.TransformDirection(Vector3.forward);
				Vector3 vector2 = deathKnight.transform.position - ks.getCurrentIxlenia(0).transform.position;
				vector2 = vector2.normalized;
				// Both vectors are unit length, so a dot product above 0.95 means the player faces
				// within about 18 degrees of the death knight.
				float num = Vector3.Dot(vector, vector2);
				if (num > 0.95f)
				{
					setSmilieComplete(0);
				}
			}
			// Blocking counts only after the facing goal is done.
			if (smilieComplete[0] && IxleniaInput.input.getKey(IxleniaInput.KI_Keys.block))
			{
				setSmilieComplete(1);
			}
			if (smilieComplete[0] && smilieComplete[1])
			{
				if (smilieTimer == 0f)
				{
					smilieTimer = Time.time + 2f;
				}
				else if (smilieTimer < Time.time)
				{
					smilieTimer = 0f;
					nextTutorial();
				}
			}
			return;
		}
		// Stage 3 is the last tutorial stage; any later stage number returns here.
		if (tutorialPicsPos != 3)
		{
			return;
		}
		if (IxleniaInput.input.getKey(IxleniaInput.KI_Keys.block))
		{
			setSmilieComplete(0);
		}
		// Goal 1 needs block held together with any of the four movement keys.
		if (IxleniaInput.input.getKey(IxleniaInput.KI_Keys.block) && (IxleniaInput.input.getKey(IxleniaInput.KI_Keys.Forward) || IxleniaInput.input.getKey(IxleniaInput.KI_Keys.Backward) || IxleniaInput.input.getKey(IxleniaInput.KI_Keys.MoveLeft) || IxleniaInput.input.getKey(IxleniaInput.KI_Keys.MoveRight)))
		{
			setSmilieComplete(1);
		}
		if (!smilieComplete[0] || !smilieComplete[1])
		{
			return;
		}
		if (smilieTimer == 0f)
		{
			smilieTimer = Time.time + 2f;
			return;
		}
		if (smilieTimer >= Time.time)
		{
			return;
		}
		// Stage 3 ends without a full-screen page. It moves to stage 4, which no branch handles,
		// and starts the real fight: mobs active, death knight attacking the player, and the ring
		// switched off, which also ends the leash.
		smilieTimer = 0f;
		tutorialPicsPos++;
		smilieComplete[1] = false;
		smilieComplete[0] = false;
		ks.mobsIgnore(0, false);
		mobs.SetActiveRecursively(true);
		dk_ais.dontAttack = false;
		dk_kc.setNoControl(false);
		dk_ais.setAttackedBy(ks.getCurrentIxlenia(0));
		dk_ka.setStartUpDamageTimer(0f);
		rings[0].active = false;
		ks.henchMan = henchie;
	}

	/// <summary>
	/// Called once per FixedUpdate. It blends the head node from start to destination Euler angles
	/// by teellaHeadLerp, then adds the step's speed. Example: with speed 0.25 the blend values 0,
	/// 0.25, 0.5, 0.75 and 1 are applied; the next call sees 1.25, so it moves to the next step and
	/// resets the blend.
	/// </summary>
	private void teellaHeadRot()
	{
		if (teellaHeadLerp <= 1f)
		{
			Quaternion a = Quaternion.Euler(teellaHeadStart[teellaHeadPos]);
			Quaternion b = Quaternion.Euler(teellaHeadDest[teellaHeadPos]);
			headNodeRot[0] = Quaternion.Lerp(a, b, teellaHeadLerp);
			tani.setDorberaNodeInfo(teellaHeadNodeIDX, headNodeRot);
			teellaHeadLerp += teellaHeadLerpSpeed[teellaHeadPos];
		}
		else
		{
			teellaHeadPos++;
			teellaHeadLerp = 0f;
		}
	}

	/// <summary>
	/// Polls every 0.1 seconds until the player object exists, then waits for its ColourEngine to
	/// finish. It copies the player's materials, sub-mesh triangle lists and UVs onto the ogre's
	/// child mesh. Vertices are not copied, so the triangle indices must fit the ogre mesh's own
	/// vertex count. Setting done releases playScene.
	/// </summary>
	private IEnumerator copyTextures()
	{
		while (true)
		{
			if ((bool)ks.getCurrentIxlenia(0))
			{
				ka = (IxleniaAttack)ks.getCurrentIxlenia(0).GetComponent(typeof(IxleniaAttack));
				GameObject ixlenia = ks.getCurrentIxlenia(0);
				ColourEngine co = (ColourEngine)ixlenia.GetComponent(typeof(ColourEngine));
				while (co.IsWorking() || !co.HasRun())
				{
					yield return new WaitForSeconds(0.1f);
				}
				MeshRenderer r = (MeshRenderer)ogre.GetComponentInChildren(typeof(MeshRenderer));
				r.materials = ixlenia.renderer.materials;
				MeshFilter mff = (MeshFilter)ixlenia.GetComponent(typeof(MeshFilter));
				MeshFilter mft = (MeshFilter)ogre.GetComponentInChildren(typeof(MeshFilter));
				mft.mesh.subMeshCount = mff.mesh.subMeshCount;
				for (int i = 0; i < mff.mesh.subMeshCount; i++)
				{
					mft.mesh.SetTriangles(mff.mesh.GetTriangles(i), i);
				}
				mft.mesh.uv = mff.mesh.uv;
				done = true;
				break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		yield break;
	}

	/// <summary>
	/// Checks done every 0.1 seconds, waits out the loading screen, then plays the cutscene as a
	/// fixed chain of moves, animations, sounds and camera cuts. The order of the switchCamera
	/// calls decides which numbered camera each shot uses.
	/// </summary>
	private IEnumerator playScene()
	{
		while (true)
		{
			if (done)
			{
				while (isLoading)
				{
					yield return new WaitForSeconds(0.01f);
				}
				mo.showMouse(false);
				// The audio listener moves from the player to the main camera for the cutscene.
				AudioListener al = (AudioListener)mainCamera.GetComponent(typeof(AudioListener));
				al.enabled = true;
				al = (AudioListener)ks.getCurrentIxlenia(0).GetComponent(typeof(AudioListener));
				al.enabled = false;
				tani.setAnimation(1, true);
				float speed = 0f;
				Vector3 tStart = teellaDests[0].transform.position;
				Vector3 tEnd = teellaDests[1].transform.position;
				// One walk from teellaDests 0 to 1 is split at about 0.45, 0.8, 0.95 and 1, with a
				// camera cut at each split. Steps are 0.02, 0.01, 0.01 and 0.02, each followed by
				// a wait of at least one frame.
				while (speed <= 0.45f)
				{
					teella.transform.position = Vector3.Lerp(tStart, tEnd, speed);
					yield return new WaitForSeconds(0.01f);
					speed += 0.02f;
				}
				switchCamera();
				while (speed <= 0.8f)
				{
					teella.transform.position = Vector3.Lerp(tStart, tEnd, speed);
					yield return new WaitForSeconds(0.01f);
					speed += 0.01f;
				}
				switchCamera();
				yield return new WaitForSeconds(0.75f);
				femaleSnd.SetActiveRecursively(true);
				yield return new WaitForSeconds(0.25f);
				while (speed <= 0.95f)
				{
					teella.transform.position = Vector3.Lerp(tStart, tEnd, speed);
					yield return new WaitForSeconds(0.01f);
					speed += 0.01f;
				}
				switchCamera();
				staffSnd.SetActiveRecursively(true);
				tani.setAnimation(2, true);
				tani.setFrame(0);
				while (speed <= 1f)
				{
					teella.transform.position = Vector3.Lerp(tStart, tEnd, speed);
					yield return new WaitForSeconds(0.01f);
					speed += 0.02f;
				}
				yield return new WaitForSeconds(0.05f);
				oani.setFrame(0);
				oani.setAnimation(1, true);
				OgreSnd.SetActiveRecursively(true);
				// The cut waits on Teella's animation frame, not on a fixed time.
				while (tani.getCurrentFrame() < 30)
				{
					yield return new WaitForSeconds(0.01f);
				}
				switchCamera();
				GameObject gObj = GameObject.Find(cameraName);
				FollowSpline fl = (FollowSpline)gObj.GetComponent(typeof(FollowSpline));
				tani.setAnimation(3, true);
				yield return new WaitForSeconds(0.5f);
				sparks.SetActiveRecursively(true);
				yield return new WaitForSeconds(0.15f);
				impackSnd.SetActiveRecursively(true);
				// Only cameras that have a FollowSpline start moving; LateUpdate keeps the main
				// camera on them.
				if ((bool)fl)
				{
					fl.enabled = true;
				}
				yield return new WaitForSeconds(0.35f);
				sparks.SetActiveRecursively(false);
				yield return new WaitForSeconds(1.05f);
				switchCamera();
				// Starts head turn step 1 in FixedUpdate.
				teellaHeadPos = 1;
				kani.setAnimation(1, true);
				iani.setAnimation(1, true);
				yield return new WaitForSeconds(0.85f);
				switchCamera();
				gObj = GameObject.Find(cameraName);
				fl = (FollowSpline)gObj.GetComponent(typeof(FollowSpline));
				if ((bool)fl)
				{
					fl.enabled = true;
				}
				speed = 0f;
				tStart = dorberaDests[0].transform.position;
				tEnd = dorberaDests[1].transform.position;
				Vector3 iStart = ivyDests[0].transform.position;
				Vector3 iEnd = ivyDests[1].transform.position;
				while (speed <= 1f)
				{
					dorbera.transform.position = Vector3.Lerp(tStart, tEnd, speed);
					ivy.transform.position = Vector3.Lerp(iStart, iEnd, speed);
					yield return new WaitForSeconds(0.01f);
					speed += 0.01f;
				}
				switchCamera();
				teellaWeapon.renderer.enabled = false;
				speed = 0f;
				tStart = teellaDests[2].transform.position;
				tEnd = teellaDests[3].transform.position;
				tani.setAnimation(4, false);
				teella.transform.rotation = teellaDests[3].transform.rotation;
				// Speed rises by 0.01 until 0.3, then by 0.0135, so the second part of the move
				// runs faster.
				while (speed <= 1f)
				{
					teella.transform.position = Vector3.Lerp(tStart, tEnd, speed);
					teella.transform.rotation = Quaternion.Lerp(teellaDests[2].transform.rotation, teellaDests[3].transform.rotation, speed);
					yield return new WaitForSeconds(0.01f);
					if (speed < 0.3f)
					{
						speed += 0.01f;
					}
					else
					{
						speed += 0.0135f;
					}
				}
				oani.setAnimation(3, false);
				tani.setAnimation(5, false);
				tani.setFrame(0);
				switchCamera();
				yield return new WaitForSeconds(0.1f);
				while (tani.getCurrentFrame() < 8)
				{
					yield return new WaitForSeconds(0.01f);
				}
				ClawSummonSnd.SetActiveRecursively(true);
				while (tani.getCurrentFrame() < 40)
				{
					yield return new WaitForSeconds(0.01f);
				}
				speed = 0f;
				tStart = teellaDests[3].transform.position;
				tEnd = teellaDests[4].transform.position;
				// Fires the claw sparks once, when Teella passes frame 42, and turns off the main
				// spark object 0.35 seconds later. If frame 42 is never passed in this short loop,
				// timer stays 0 and the wait below is skipped.
				float timer = 0f;
				while (speed <= 1f)
				{
					if (timer == 0f && tani.getCurrentFrame() > 42)
					{
						timer = Time.time + 0.35f;
						sparks_claws.SetActiveRecursively(true);
						sparks_claws_parts.SetActiveRecursively(true);
					}
					else if (sparks_claws.active && timer > 0f && timer < Time.time)
					{
						sparks_claws.SetActiveRecursively(false);
					}
					teella.transform.position = Vector3.Lerp(tStart, tEnd, speed);
					teella.transform.rotation = Quaternion.Lerp(teellaDests[3].transform.rotation, teellaDests[4].transform.rotation, speed);
					yield return new WaitForSeconds(0.01f);
					speed += 0.1f;
				}
				gObj = GameObject.Find(cameraName);
				fl = (FollowSpline)gObj.GetComponent(typeof(FollowSpline));
				if ((bool)fl)
				{
					fl.enabled = true;
				}
				// Makes sure the spark shutoff time has passed before the scene moves on.
				while (timer > Time.time)
				{
					yield return new WaitForSeconds(0.01f);
				}
				if (sparks_claws.active)
				{
					sparks_claws.SetActiveRecursively(false);
				}
				// Gets the player ready for the tutorial: on the ring, facing the death knight,
				// weapon mounted; the ogre is hidden.
				ks.getCurrentIxlenia(0).transform.position = rings[0].transform.position;
				ks.getCurrentIxlenia(0).transform.LookAt(deathKnight.transform.position);
				KWASAnimate ksa = (KWASAnimate)ks.getCurrentIxlenia(0).GetComponent(typeof(KWASAnimate));
				ksa.mountWeapon();
				ogre.SetActiveRecursively(false);
				magicballFoe.SetActiveRecursively(true);
				magicballFoe.transform.LookAt(foeDests[1].transform.position);
				speed = 0f;
				tStart = foeDests[0].transform.position;
				tEnd = foeDests[1].transform.position;
				// The foe ball moves by 0.01 until 0.6 and by 0.04 after. Past 0.6 the mobs
				// appear. Past 0.4 a single cut happens if currentCam is 9; switchCamera then
				// makes it 10, so the cut does not repeat.
				while (speed <= 1f)
				{
					magicballFoe.transform.position = Vector3.Lerp(tStart, tEnd, speed);
					yield return new WaitForSeconds(0.01f);
					if (currentCam == 9 && speed > 0.4f)
					{
						switchCamera();
					}
					if (speed > 0.6f && !mobs.active)
					{
						mobs.SetActiveRecursively(true);
					}
					if (speed > 0.6f)
					{
						speed += 0.04f;
					}
					else
					{
						speed += 0.01f;
					}
				}
				magicballFoe.SetActiveRecursively(false);
				ivy.SetActiveRecursively(false);
				dorbera.SetActiveRecursively(false);
				yield return new WaitForSeconds(1.61f);
				ks.mobsIgnore(0, true);
				switchCamera();
				tani.setFrame(0);
				tani.setAnimation(6, true);
				speed = 0f;
				tStart = teellaDests[4].transform.position;
				tEnd = teellaDests[5].transform.position;
				while (speed <= 1f)
				{
					teella.transform.position = Vector3.Lerp(tStart, tEnd, speed);
					teella.transform.rotation = Quaternion.Lerp(teellaDests[4].transform.rotation, teellaDests[5].transform.rotation, speed);
					yield return new WaitForSeconds(0.01f);
					speed += 0.04f;
				}
				tani.setAnimation(7, true);
				speed = 0f;
				tStart = teellaDests[5].transform.position;
				tEnd = teellaDests[6].transform.position;
				while (speed <= 0.5f)
				{
					teella.transform.position = Vector3.Lerp(tStart, tEnd, speed);
					yield return new WaitForSeconds(0.01f);
					speed += 0.01f;
				}
				// Ends the cutscene: shows the first full-screen pages, removes the spawned mobs,
				// enables the death knight and turns the ring on, which sends FixedUpdate into the
				// stage checks.
				teella.SetActiveRecursively(false);
				showFullScreenTut = true;
				AISpawner asp = (AISpawner)mobs.GetComponent(typeof(AISpawner));
				asp.unspawnAll();
				mobs.SetActiveRecursively(false);
				deathKnight.SetActiveRecursively(true);
				rings[0].active = true;
				while (showFullScreenTut)
				{
					yield return new WaitForSeconds(0.01f);
				}
				mo.setNoDraw(false);
				kcam.setNoUpdate(false);
				ks.noShowAIGui = false;
				// The now active death knight is made passive again, with the same settings as in
				// Start.
				dk_ais.dontAttack = true;
				dk_kc.setNoControl(true);
				dk_ka.setStartUpDamageTimer(Time.time + 72000f);
				ksa = (KWASAnimate)deathKnight.GetComponent(typeof(KWASAnimate));
				ksa.mountWeapon();
				break;
			}
			yield return new WaitForSeconds(0.1f);
		}
		yield break;
	}

	/// <summary>
	/// Looks up "Camera" plus currentCam and wraps to Camera0 when that object does not exist.
	/// Example: currentCam 3 uses Camera3 and leaves 4. If Camera0 is also missing, neither the
	/// main camera nor currentCam changes.
	/// </summary>
	private void switchCamera()
	{
		cameraName = "Camera" + currentCam;
		GameObject gameObject = GameObject.Find(cameraName);
		if (!gameObject)
		{
			currentCam = 0;
			cameraName = "Camera" + currentCam;
			gameObject = GameObject.Find(cameraName);
		}
		if ((bool)gameObject)
		{
			mainCamera.transform.position = gameObject.transform.position;
			mainCamera.transform.rotation = gameObject.transform.rotation;
			currentCam++;
		}
	}

	/// <summary>
	/// Turns the object about its y axis toward the target. Atan2 of the target's local x and z
	/// gives the signed angle, converted to degrees by 57.29578 (180/π), and the turn is clamped to
	/// 200 degrees per second. Example: a target at local (1, 0, 1) is 45 degrees away; with a 0.02
	/// second fixed step the object turns only 4 degrees this call.
	/// </summary>
	private void RotateTowardsTarget(GameObject obj, Vector3 rotTargetPos)
	{
		Vector3 vector = obj.transform.InverseTransformPoint(rotTargetPos);
		float f = Mathf.Atan2(vector.x, vector.z) * 57.29578f;
		float num = 200f * Time.deltaTime;
		float num2 = Mathf.Clamp(f, 0f - num, num);
		obj.transform.Rotate(0f, num2, 0f);
	}
}
