/*
 * Runs the character-pick screen. Start caches components from named scene objects and lays out
 * every rectangle once, from texture sizes and the screen size. OnGUI draws the background, the
 * colour camera's view and a row of six portrait buttons. Picking a portrait opens its book, and
 * the start button spawns that character and hands it to IxleniaSelect. Once a character is
 * spawned and no book is open, two hold-to-rotate buttons turn it. The Home key switches to a
 * wallpaper view that shows only the backdrop, the camera view, a logo and the last picked name.
 */
using UnityEngine;

public class newIxlenia : MonoBehaviour {
	
	public Texture2D kw_map_bg;
	public Texture2D toons_select;
	private Rect bgRect;
	private Rect selectRect;
	private Rect buttonRect;
	/// <summary>
	/// The button loop reads ixleniaImages[i] for i below this count, so ixleniaImages needs at
	/// least six entries; it also matches the six IxleniaNames.
	/// </summary>
	private int maxIxlenias = 6;
	
	private MouseOver3D mo;
	private IxleniaSelect ks;
	private TextureTracker tt;
	
	public Texture2D[] ixleniaImages;
	public Texture2D[] ixleniaBooks;
	private Rect bookRect;
	private Rect startRect;
	private Rect backRect;
	
	/// <summary>
	/// -1 means no book is open; any other value indexes IxleniaNames and ixleniaBooks.
	/// </summary>
	private int currentIxlenia = -1;
	private GUIStyle gs = new GUIStyle();
	
	private string[] IxleniaNames = {"Dorbera","Krei","Cleria","Teella","Ogre","TeellaLive"};
	
	private GameObject ixlenia;
	private GameObject parentObj;
	/// <summary>
	/// Grows or shrinks with the rotate buttons and is set back to 180 whenever a new character is
	/// spawned.
	/// </summary>
	private float yRot = 180;
	
	private Rect lrect;
	private Rect rrect;
	
	// new for colorful ixlenias
	private Camera clrCam;
	private ColourEngineGUI ceGUI;
	private int lastFrameCount = -1;
	
	// for bravovia wallpaper
	private bool wallpaperIt = false;
	public Texture2D bravovia;
	public Texture2D[] ixleniaNameImages;
	/// <summary>
	/// Index of the last portrait picked. Unlike currentIxlenia it is not reset on start, so
	/// wallpaper mode can still show that name; it is 0 until the first pick.
	/// </summary>
	private int figgypudding;
	
	void Start() {
		GameObject go = GameObject.Find("_PlayerSelect");
		ks = (IxleniaSelect)go.GetComponent(typeof(IxleniaSelect));
		tt = (TextureTracker)go.GetComponent(typeof(TextureTracker));
		mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		go = GameObject.Find("ColorIxleniaCamera");
		clrCam = go.camera;
		ceGUI = (ColourEngineGUI)go.GetComponent(typeof(ColourEngineGUI));
		
		// Centred horizontally: with a 1024-wide screen and an 800-wide background, x = 512 - 400
		// = 112. The layout is not recomputed if the screen size changes later.
		bgRect = new Rect(Screen.width * 0.5f - kw_map_bg.width * 0.5f, 0, kw_map_bg.width, kw_map_bg.height);
		selectRect = new Rect(Screen.width * 0.5f - toons_select.width * 0.5f, Screen.height - toons_select.height, toons_select.width, toons_select.height);
		buttonRect = new Rect(0, selectRect.y, ixleniaImages[0].width, ixleniaImages[0].height);
		bookRect = new Rect(Screen.width * 0.5f - ixleniaBooks[0].width * 0.5f, selectRect.y - ixleniaBooks[0].height, ixleniaBooks[0].width, ixleniaBooks[0].height);
		startRect = new Rect(bookRect.x + bookRect.width - ks.start.width, bookRect.y + bookRect.height - ks.start.height, ks.start.width, ks.start.height);
		backRect = new Rect(0, Screen.height - ks.back.height, ks.back.width, ks.back.height);
		lrect = new Rect(Screen.width * 0.5f - ks.lrot.width * 2, Screen.height * 0.5f, ks.lrot.width, ks.lrot.height);
		rrect = new Rect(Screen.width * 0.5f + ks.rrot.width, Screen.height * 0.5f, ks.rrot.width, ks.rrot.height);
	}
	
	void Update() {
		
		// Entering wallpaper mode also closes the colour GUI so it does not draw over the
		// wallpaper.
		if (Input.GetKeyUp(KeyCode.Home)) {
			wallpaperIt = !wallpaperIt;
			if (wallpaperIt) {
				if (ceGUI) ceGUI.closeGui();
			}
		}// end of Home key
	}//end of Update
	
	void OnGUI () {
		if (wallpaperIt) {
			
			Rect fullSize = new Rect(Screen.width * 0.5f - kw_map_bg.width * 0.5f, 0, kw_map_bg.width, kw_map_bg.height);
			GUI.DrawTexture(fullSize, kw_map_bg);
			
			// OnGUI runs more than once per frame, so the camera renders only from the second call
			// in the same frame onward.
			if (lastFrameCount == Time.frameCount) clrCam.Render();
			lastFrameCount = Time.frameCount;
			
			Rect logoRect = new Rect(0, Screen.height-bravovia.height, bravovia.width, bravovia.height);
			GUI.DrawTexture(logoRect, bravovia);
			
			
			Rect kName = new Rect(Screen.width * 0.5f - ixleniaNameImages[figgypudding].width * 0.5f, 
				Screen.height-ixleniaNameImages[figgypudding].height, 
				ixleniaNameImages[figgypudding].width, ixleniaNameImages[figgypudding].height);
			
			GUI.DrawTexture(kName, ixleniaNameImages[figgypudding]);
			
			return;
		}// end of if wallpaperIt
		
		Vector3 mousePosition = Input.mousePosition;
		// Input.mousePosition counts y from the bottom and GUI rects count from the top, so y is
		// flipped before any hit test.
		mousePosition.y = Screen.height - mousePosition.y;
		
		// draw background image on lower level
		GUI.DrawTexture(bgRect, kw_map_bg);
		
		if (lastFrameCount == Time.frameCount) clrCam.Render();
		lastFrameCount = Time.frameCount;
		
		GUI.DrawTexture(selectRect, toons_select);
		// The first portrait starts one button width to the right of the selection bar's left
		// edge.
		buttonRect.x = selectRect.x + buttonRect.width;
		
		
			// draw toon buttons
			
		for(int i=0; i<maxIxlenias; i++) {
				// A portrait is drawn and clickable only while the mouse is over the lower part of
				// its slot, below the top 64 pixels. Clicking the open portrait again closes its
				// book.
				if (mousePosition.x > buttonRect.x && mousePosition.x < buttonRect.x + buttonRect.width 
					&& mousePosition.y > buttonRect.y + 64 && mousePosition.y < buttonRect.y + buttonRect.height)
				  if(GUI.Button(buttonRect, ixleniaImages[i], gs)) {
					
					if (currentIxlenia == i) currentIxlenia = -1;
					else {
						currentIxlenia = i;
						figgypudding = i;
						if (ceGUI) ceGUI.closeGui();
					} // end of else
					
				}// enf of guibutton
				// Neighbouring portraits overlap. With 100-wide images, slots start at +100, +200,
				// +295 and +392, because 5 is taken off after index 1 and 3 after each later one.
				buttonRect.x += ixleniaImages[i].width;
				if (i == 1) buttonRect.x -= 5;
				else if (i > 1) buttonRect.x -= 3;
					
			}// end of for loop
		
		if (currentIxlenia > -1) {
				
			// Guards against ixleniaBooks holding fewer entries than there are portraits.
			if (currentIxlenia < ixleniaBooks.Length) {
				GUI.DrawTexture(bookRect, ixleniaBooks[currentIxlenia]);
				Texture2D start = ks.start;
				if (mo.isMouseOverButton(mousePosition, startRect, null)) {
					start = ks.start_over;
				}
				
				if(GUI.Button(startRect, start, gs)) {
					// The old model is cleared first, so only one spawned character exists at a
					// time. Its child "Ixlenia" is renamed before IxleniaSelect gets it, and
					// MouseOver3D is disabled.
					clearIxlenia();
					parentObj=(GameObject)Instantiate(ks.LoadResource("newIxlenia", IxleniaNames[currentIxlenia], typeof(GameObject)));
					ixlenia = parentObj.transform.Find("Ixlenia").gameObject;
					ixlenia.name = IxleniaNames[currentIxlenia]+"(Clone)";
					ks.setNewIxlenia(true, ixlenia);
					currentIxlenia = -1;
					mo.enabled = false;
					yRot = 180;
				}
				
				

			}// end of ixleniaBooks[currentIxlenia]
			
		}// end of chosenIxlenia > -1
		
		
		Texture2D back = ks.back;
		if (mo.isMouseOverButton(mousePosition, backRect, null)) {
			back = ks.back_over;
		}
		
		// Leaves for the start scene only while NewIxleniaCamera is enabled; otherwise it drops
		// the model and the colour groups and stays here.
		if(GUI.Button(backRect, back, gs)) {
			// 10/26/2011
			// 1. check if it's newIxlenia or newColor camera, this check could be further enhanced by creating a UI manager object 
			// for different level of menu related gui interactions
			GameObject go = GameObject.Find("NewIxleniaCamera");
			if (go && go.camera.enabled) {
				if (ks.isDemoMode) {
					Application.LoadLevel("StartScreen_demo");
				} else {
					Application.LoadLevel("StartScreen");
				}
			} else {
				clearIxlenia();
				if (ceGUI) ceGUI.closeGui();
				ks.clearClrGroups();
			}
		}// end of back button
		
		if (ixlenia != null && currentIxlenia == -1) {
			
			bool isButtonPressed = false;
			Texture2D rotate = ks.lrot;
			if (mo.isMouseOverButton(mousePosition, lrect, null)) {
				rotate = ks.lrot_over;
				if (Input.GetMouseButton(0)) {
					isButtonPressed = true;
				}
				
			}
			GUI.Box(lrect, rotate, gs);
			if (isButtonPressed) {
				// Turns at 90 degrees per second, so holding for half a second adds 45.
				yRot += 90 * Time.deltaTime;
				Vector3 tmpRot = ixlenia.transform.rotation.eulerAngles;
				tmpRot.y = yRot;
				ixlenia.transform.rotation = Quaternion.Euler(tmpRot);
			}// end of isbuttonpressed
			
			isButtonPressed = false;
			rotate = ks.rrot;
			if (mo.isMouseOverButton(mousePosition, rrect, null)) {
				rotate = ks.rrot_over;
				if (Input.GetMouseButton(0)) {
					isButtonPressed = true;
				}				
			}
			GUI.Box(rrect, rotate, gs);
			if (isButtonPressed) {
				yRot -= 90 * Time.deltaTime;
				Vector3 tmpRot = ixlenia.transform.rotation.eulerAngles;
				tmpRot.y = yRot;
				ixlenia.transform.rotation = Quaternion.Euler(tmpRot);
			}// end of isbuttonpressed
			
			
			// Rotation mode hands the GUI pass to MouseOver3D.doGUI; otherwise it handles the
			// mouse.
			mo.doGUI();
		} else {
			mo.handleMouse();
		}
	}// end of OnGUI
	
	/// <summary>
	/// Textures and materials are released through TextureTracker before the parent is destroyed.
	/// Both fields are nulled even when nothing was spawned.
	/// </summary>
	void clearIxlenia() {
		if (parentObj != null) {
			tt.removeTexture(ixlenia, true);
			tt.removeMaterial(ixlenia);
			Destroy(parentObj);
			ks.setNewIxlenia(false, null);
		}
		parentObj = null;
		ixlenia = null;
	}
}
