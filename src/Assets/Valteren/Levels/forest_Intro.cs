/*
 * Runs a scripted forest intro as one coroutine chain. Start caches scene components and launches
 * playIntro, which fades screen overlays, lets the FollowSpline fs move along its path and, at
 * five spline indices, pauses it to show a book page. Each page runs fadeBookIn, waitForIDX and
 * fadeBookOut in that order, and all three read the shared avatarCam index to pick the page,
 * camera and NPC. waitForIDX disables fs and stamps stopStartTimed, and playIntro then adds the
 * paused seconds to fs's start time before re-enabling it. At the end it either loads StartScreen
 * or widens mainCam to full screen and deactivates its own GameObject.
 */
using UnityEngine;
using System.Collections;

public class forest_Intro : MonoBehaviour 
{
	public Camera mainCam;
	public Camera bookPageCam;
	
	public FollowSpline fs;
	public GUITexture blackFader;
	private MouseOver3D mo;
	
	private Rect avatarRect;
	 
	public GUITexture bookBase;
	public GUITexture[] bookPages;
	/// <summary>
	/// Spline index at which each page's waitForIDX pauses fs, indexed by avatarCam. playIntro uses
	/// indices 0 to 4, so this array, bookPages, bookCams and bookNPCs each need at least five
	/// entries.
	/// </summary>
	public int[] bookPagesStopIDX;
	
	public Camera[] bookCams;
	public KWASAni[] bookNPCs;
	/// <summary>
	/// On page 1 these objects are faded instead of the bookNPCs entry.
	/// </summary>
	public GameObject[] shadesShadows;
	
	public GUITexture storyText;
	public GUITexture gradientFill;
	public GameObject introMusic;
	private IxleniaSelect ks;
	
	private Rect burdenText_rect;
	public Texture2D burdenText;
	
	/// <summary>
	/// Current page index, set by playIntro and read by both fade coroutines.
	/// </summary>
	private int avatarCam=0;
	public Color blackFaderClr = Color.gray;
	public Color Cleria = Color.gray;

	/// <summary>
	/// Time.time when fs was last disabled. It is set after the first overlay fade and by
	/// waitForIDX, and used to compute how long the spline was paused.
	/// </summary>
	private float stopStartTimed=0.0f;
	private bool drawBurdenText=false;
	
	void Start()
	{
		mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		// Centres the texture once, using the screen size at Start. For example, a 1920x1080
		// screen and a 400x100 texture give (760, 490, 400, 100).
		burdenText_rect = new Rect(Screen.width*0.5f-burdenText.width*0.5f, Screen.height*0.5f-burdenText.height*0.5f, burdenText.width, burdenText.height);
		// Each book camera is later given this screen rect as its pixelRect, so the page's 3D
		// figure renders inside the book area.
		avatarRect = bookBase.GetScreenRect();
		StartCoroutine(playIntro());
	}
	
	IEnumerator playIntro()
	{
		float endFrame = 1.0f;
		// Twenty steps of 0.05 s take about one second, with brightness falling from 0.95 to about
		// 0.
		for (int i=0;i<20;i++)
		{
			endFrame -= .05f;
			gradientFill.color = Color.gray * endFrame;
			yield return new WaitForSeconds(.05f);
		}
		gradientFill.enabled = false;
		// Stops spline movement and stamps the pause time so the resume below can offset it.
		fs.enabled = false;
		stopStartTimed = Time.time;
		yield return new WaitForSeconds(.25f);
		introMusic.SetActiveRecursively(true);
		yield return new WaitForSeconds(2.25f);
		float startTime=0.0f;
		endFrame = 1.0f;
		for (int i=0;i<20;i++)
		{
			endFrame -= .05f;
			if (endFrame < 0.0f)
			endFrame = 0.0f;
			Color clr = blackFaderClr * endFrame;
			blackFader.color = clr;
			storyText.color = clr;
			// On the sixth step, about 0.25 s into the fade, the paused seconds are added to fs's
			// start time. For example, paused at 10.0, now 12.5, start 3.0 gives a new start of
			// 5.5.
			if (i == 5)
			{
				startTime = Time.time - stopStartTimed;
				startTime = startTime + fs.getStartTime();
				fs.setStartTime(startTime);
				fs.enabled = true;
			}
			yield return new WaitForSeconds(.05f);
		}
		storyText.enabled = false;
		blackFader.enabled = false;
		// Polls up to 200 times at 0.05 s, about 10 s, for fs to reach index 2, and moves on after
		// that even if it has not.
		for (int i=0;i<200;i++)
		{
			if (fs.currentIDX < 2)
				yield return new WaitForSeconds(.05f);
			else
				break;
		}
		yield return new WaitForSeconds(.5f);
		bookPageCam.enabled = true;
		blackFader.enabled = true;
		// fs keeps moving while the page fades in; waitForIDX is what stops it at the page's
		// index.
		fs.enabled = true;
		avatarCam = 0;
		bookPages[avatarCam].enabled = true;
		bookBase.enabled = true;
		yield return StartCoroutine(fadeBookIn(Cleria));
		yield return StartCoroutine(waitForIDX(bookPagesStopIDX[avatarCam]));
		yield return StartCoroutine(fadeBookOut(Cleria));
		// Shifts the spline's start time by the seconds spent paused during the page, using the
		// same arithmetic as the first resume.
		startTime = Time.time - stopStartTimed;
		startTime = startTime + fs.getStartTime();
		fs.setStartTime(startTime);
		fs.enabled = true;
		bookBase.enabled = false;
		blackFader.enabled = false;
		for (int i=0;i<20000;i++)
		{
			if (fs.currentIDX < 6)
				yield return new WaitForSeconds(.05f);
			else
				break;
		}
		yield return new WaitForSeconds(1.5f);
		bookPageCam.enabled = true;
		blackFader.enabled = true;
		fs.enabled = true;
		avatarCam = 1;
		bookPages[avatarCam].enabled = true;
		bookBase.enabled = true;
		yield return StartCoroutine(fadeBookIn(Cleria));
		yield return StartCoroutine(waitForIDX(bookPagesStopIDX[avatarCam]));
		yield return StartCoroutine(fadeBookOut(Cleria));
		startTime = Time.time - stopStartTimed;
		startTime = startTime + fs.getStartTime();
		fs.setStartTime(startTime);
		fs.enabled = true;
		bookBase.enabled = false;
		blackFader.enabled = false;
		for (int i=0;i<20000;i++)
		{
			if (fs.currentIDX < 9)
				yield return new WaitForSeconds(.05f);
			else
				break;
		}
		yield return new WaitForSeconds(.5f);
		bookPageCam.enabled = true;
		blackFader.enabled = true;
		fs.enabled = true;
		avatarCam = 2;
		bookPages[avatarCam].enabled = true;
		bookBase.enabled = true;
		yield return StartCoroutine(fadeBookIn(Cleria));
		yield return StartCoroutine(waitForIDX(bookPagesStopIDX[avatarCam]));
		yield return StartCoroutine(fadeBookOut(Cleria));
		startTime = Time.time - stopStartTimed;
		startTime = startTime + fs.getStartTime();
		fs.setStartTime(startTime);
		fs.enabled = true;
		bookBase.enabled = false;
		blackFader.enabled = false;
		for (int i=0;i<20000;i++)
		{
			if (fs.currentIDX < 11)
				yield return new WaitForSeconds(.05f);
			else
				break;
		}
		yield return new WaitForSeconds(.5f);
		bookPageCam.enabled = true;
		blackFader.enabled = true;
		fs.enabled = true;
		avatarCam = 3;
		bookPages[avatarCam].enabled = true;
		bookBase.enabled = true;
		yield return StartCoroutine(fadeBookIn(Cleria));
		yield return StartCoroutine(waitForIDX(bookPagesStopIDX[avatarCam]));
		yield return StartCoroutine(fadeBookOut(Cleria));
		startTime = Time.time - stopStartTimed;
		startTime = startTime + fs.getStartTime();
		fs.setStartTime(startTime);
		fs.enabled = true;
		bookBase.enabled = false;
		blackFader.enabled = false;
		// The burden text stays on screen from after page 4 until page 5's wait ends.
		drawBurdenText = true;
		for (int i=0;i<20000;i++)
		{
			if (fs.currentIDX < 13)
				yield return new WaitForSeconds(.05f);
			else
				break;
		}
		yield return new WaitForSeconds(1.5f);
		bookPageCam.enabled = true;
		blackFader.enabled = true;
		fs.enabled = true;
		avatarCam = 4;
		bookPages[avatarCam].enabled = true;
		bookBase.enabled = true;
		yield return StartCoroutine(fadeBookIn(Cleria));
		yield return StartCoroutine(waitForIDX(bookPagesStopIDX[avatarCam]));
		drawBurdenText = false;
		yield return StartCoroutine(fadeBookOut(Cleria));
		startTime = Time.time - stopStartTimed;
		startTime = startTime + fs.getStartTime();
		fs.setStartTime(startTime);
		fs.enabled = true;
		bookBase.enabled = false;
		blackFader.enabled = false;
		// In intro mode the scene switches to StartScreen instead of handing control to the player
		// camera.
		if (ks.isIntro == true)
		{
			Application.LoadLevel("StartScreen");
			yield return false;
		}

		Rect newRect = mainCam.rect;
		newRect.width = 1.0f;
		newRect.x = 0.0f;
		float startYPos = newRect.y;
		// hFactor is the missing height. Over ten steps y shrinks toward 0 and height grows toward
		// 1. For example, with y 0.1 and height 0.8, the first step gives y 0.08 and height 0.82,
		// and the view ends at or near full screen.
		float hFactor = 1.0f - newRect.height;
		float vFactor = 1.0f;
		float factor = .1f;
		for (int i=0;i<10;i++)
		{
			factor += .1f;
			if (factor > 1)
			{
				factor = 1f;
			}
			vFactor -= .1f;
			if (vFactor < 0)
			{
				vFactor = 0.0f;
			}
			newRect.y = startYPos - (startYPos*factor);
			newRect.height = 1.0f - (hFactor*vFactor);
			mainCam.rect = newRect;
			yield return new WaitForSeconds(.01f);
		}
		mo.setNoDraw(false);
		mo.enabled = true;
		bookPageCam.enabled = false;
		// Adds layer 17 to mainCam's culling mask, so objects on that layer start being rendered.
		mainCam.cullingMask |= 1<<17;//17 here is because 2 to the power of 17 is 131072
		yield return new WaitForSeconds(2);
		gameObject.SetActiveRecursively(false);
	}
	
	IEnumerator waitForIDX(int IDX)
	{
		// The whole wait lasts at least 2.25 s from entry, even if the index is already reached.
		float stopTime = 2.25f;
		float curTimedStop = Time.time+stopTime;
		
		// Polls every 0.01 s, up to 2000 times. If the index is not reached within the polls, the
		// loop ends with fs still enabled and stopStartTimed unchanged.
		for (int i=0;i<2000;i++)
		{
			if (fs.currentIDX < IDX)
			{ 
				yield return new WaitForSeconds(.01f);
			}
			else
			{
				// Freezes the spline here so the page can be read, and records when so playIntro
				// can offset the pause.
				fs.enabled = false;
				stopStartTimed = Time.time;
				break;
			}
		}
		// Sleeps only for whatever remains of the 2.25 s minimum after the index was reached.
		float waitTime= curTimedStop-Time.time;
		if (waitTime>0.0f)
		{yield return new WaitForSeconds(waitTime);}
	}
	IEnumerator fadeBookIn(Color clr)
	{
		// Places this page's camera over the book area before it is enabled.
		bookCams[avatarCam].pixelRect = avatarRect;		
		MeshRenderer mr = (MeshRenderer)bookNPCs[avatarCam].gameObject.GetComponent(typeof(MeshRenderer));
		// Page 1 fades every shadesShadows renderer. Other pages fade their bookNPCs renderer.
		// Both switch to a transparent shader first so alpha changes are visible.
		if (avatarCam == 1)
		{
			for (int i=0;i<shadesShadows.Length;i++)
			{
				mr = (MeshRenderer)shadesShadows[i].gameObject.GetComponent(typeof(MeshRenderer));
				if (mr)
				{
					for (int j=0;j<mr.materials.Length;j++)
					{
						mr.materials[j].shader = Shader.Find("Transparent/Diffuse Depth");
					}
				}
			}
		}
		else
		{
			if (mr)
			{
				for (int j=0;j<mr.materials.Length;j++)
				{
					mr.materials[j].shader = Shader.Find("Transparent/Diffuse Depth");
				}
			}
		}
		float endFrame = 0;
		float endFrame2 = 0;
		float endFrame3 = 0;
		bookCams[avatarCam].enabled = true;
		// Ten steps of 0.01 s. The fader reaches full at step 4, the book and page at step 5, and
		// model alpha at step 9 (0.12 x 9 clamped to 1).
		for (int i=0;i<10;i++)
		{
			endFrame3 += .12f;
			endFrame += .2f;
			endFrame2 += .25f;
			if (endFrame > 1.0f)
				endFrame = 1.0f;
			if (endFrame2 > 1.0f)
				endFrame2 = 1.0f;
			if (endFrame3 > 1.0f)
				endFrame3 = 1.0f;
			Color newClr = clr * endFrame;
			bookBase.color = newClr;
			bookPages[avatarCam].color = newClr;
			blackFader.color = blackFaderClr * endFrame2;
		
			if (avatarCam == 1)
			{
				for (int j=0;j<shadesShadows.Length;j++)
				{
					mr = (MeshRenderer)shadesShadows[j].gameObject.GetComponent(typeof(MeshRenderer));
					if (mr)
					{
						for (int k=0;k<mr.materials.Length;k++)
						{
							Color newShadesClr = Color.white;
							newShadesClr.a = 1.0f * endFrame3;
							mr.materials[k].color = newShadesClr;
						}
					}
				}
			}
			else
			{
				// Non-shade NPCs keep their IxleniaColour base colour and only have alpha changed.
				IxleniaColour ncol = (IxleniaColour)bookNPCs[avatarCam].gameObject.GetComponent(typeof(IxleniaColour));
				if (mr)
				{
					for (int k=0;k<mr.materials.Length;k++)
					{
						Color newClrcol = ncol.baseMainColor;
						newClrcol.a = 1.0f * endFrame3;
						mr.materials[k].color = newClrcol;
					}
				}
			}
			yield return new WaitForSeconds(.01f);
		}
		// Only page 1's shades are set back to the opaque Diffuse shader. Other NPCs keep the
		// transparent shader.
		if (avatarCam == 1)
		{
			for (int j=0;j<shadesShadows.Length;j++)
			{
				mr = (MeshRenderer)shadesShadows[j].gameObject.GetComponent(typeof(MeshRenderer));
				if (mr)
				{
					for (int k=0;k<mr.materials.Length;k++)
					{
						mr.materials[k].shader = Shader.Find("Diffuse");
					}
				}
			}
		}
	}
	
	IEnumerator fadeBookOut(Color clr)
	{
		MeshRenderer mr = (MeshRenderer)bookNPCs[avatarCam].gameObject.GetComponent(typeof(MeshRenderer));
		// Page 1's shades were reset to Diffuse at the end of fadeBookIn, so they need the
		// transparent shader again before fading out.
		if (avatarCam == 1)
		{
			for (int i=0;i<shadesShadows.Length;i++)
			{
				mr = (MeshRenderer)shadesShadows[i].gameObject.GetComponent(typeof(MeshRenderer));
				if (mr)
				{
					for (int j=0;j<mr.materials.Length;j++)
					{
						mr.materials[j].shader = Shader.Find("Transparent/Diffuse Depth");
					}
				}
			}
		}
		float endFrame = 1.0f;
		float endFrame2 = 1.0f;
		float endFrame3 = .9f;
		// The models vanish first, reaching 0 at step 5 (0.9 - 1.0 clamped). The book and page
		// reach 0 at step 9, and the fader reaches about 0 at step 10.
		for (int i=0;i<10;i++)
		{
			endFrame -= .12f;
			endFrame2 -= .1f;
			endFrame3 -= .2f;
			if (endFrame < 0.0f)
				endFrame = 0.0f;
			if (endFrame2 < 0.0f)
				endFrame2 = 0.0f;
			if (endFrame3 < 0.0f)
				endFrame3 = 0.0f;
			Color newClr = clr * endFrame;
			bookBase.color = newClr;
			bookPages[avatarCam].color = newClr;
			blackFader.color = blackFaderClr * endFrame2;
			if (avatarCam == 1)
			{
				for (int j=0;j<shadesShadows.Length;j++)
				{
					mr = (MeshRenderer)shadesShadows[j].gameObject.GetComponent(typeof(MeshRenderer));
					if (mr)
					{
						for (int k=0;k<mr.materials.Length;k++)
						{
							Color newShadesClr = Color.white;
							newShadesClr.a = 1.0f * endFrame3;
							mr.materials[k].color = newShadesClr;
						}
					}
				}
			}
			else
			{
				if (mr)
				{
					IxleniaColour ncol = (IxleniaColour)bookNPCs[avatarCam].gameObject.GetComponent(typeof(IxleniaColour));
					for (int j=0;j<mr.materials.Length;j++)
					{
						Color newClrcol = ncol.baseMainColor;
						newClrcol.a = 1.0f * endFrame3;
						mr.materials[j].color = newClrcol;
					}
				}
			}
			// The book camera is turned off only on the last step, after everything has faded.
			if (i == 9)
			{ 
				bookCams[avatarCam].enabled = false;
			}
			yield return new WaitForSeconds(.01f);
		}
	}
	
	void OnGUI()
	{
		// Draws the centred burden text each GUI pass while playIntro keeps the flag set.
		if (drawBurdenText == true)
		GUI.DrawTexture(burdenText_rect,burdenText);
	}
}
