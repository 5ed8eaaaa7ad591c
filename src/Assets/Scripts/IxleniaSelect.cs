/*
 * Draws the Ixlenia IMGUI windows (paper doll, camera tour, picker, closet, name prompt) and runs
 * level loading and shutdown. Each window function gets its rect rpos in screen space. Hit tests
 * add rpos to window-local rects, while drawing uses the local rects. The rotate buttons in
 * several windows share the yRot field, so the model keeps its angle from one window to the next.
 * LoadLevel and portKey only arm a load through levelToLoad, LoadingScreenImage and loadIt, and a
 * later OnGUI pass calls Application.LoadLevel. OnDisable and CloseDB save the game and close the
 * databases.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

public partial class IxleniaSelect : MonoBehaviour {
	void paperDollHighLite(int id, GameObject surfaceObj)
	{
	}

	/// <summary>
	/// Draws the equipment window for player slot id: ten item squares, the rendered doll, two
	/// hold-to-rotate buttons, and a popup for whatever slot or armour piece is under the mouse.
	/// </summary>
	public void IxleniaPaperDollWindow (int id, Rect rpos, bool inHasFocus)
	{
		bool doMouseOverTest = true;

		// Hover tests are switched off while the quantity window is open or an item is being
		// dragged, so no highlight or popup competes with those.
		if (mo.isWinFuncWindowOpen (inv.useQtyWin) || inv.hasDragNDropObj ()) {
			doMouseOverTest = false;
		}

		GUIStyle gstyle = new GUIStyle ();
		Rect rmyFrame = new Rect (8f, 10f, rpos.width - 18f, rpos.height - 22f);
		GUI.DrawTexture (rmyFrame, paperDoll_BG, ScaleMode.StretchToFill);

		Vector3 mMousePosition = Input.mousePosition;
		// Input.mousePosition has its origin at the bottom-left; flipping y moves it into the
		// top-left GUI space that the hit rects use.
		mMousePosition.y = Screen.height - mMousePosition.y;

		Rect ritemP = new Rect (15f, 28f, 64f, 64f);

		Rect theItem = ritemP;

		int count = 0;

		int found = -1;

		int found1 = -1;

		bool foundper = true;
		// Left column holds slots 0-4 at x 15 and y 28, 98, 168, 238, 308, 70 pixels apart.
		// theItem is the same square shifted by rpos for the screen-space hover test.
		for (int i = 0; i < 5; i++) {
			theItem = ritemP;
			theItem.x += rpos.x;
			theItem.y += rpos.y;
			if (doMouseOverTest && mo.isMouseOverButton (mMousePosition, theItem)) {
				paperDollHighLite (id, inv.getPDollItem (id, count));
				found = count;
				foundper = false;
			}
			count++;
			GUI.Box (ritemP, pdollSqr, gstyle);
			ritemP.y += 70f;
		}
		// Now do the Right side Items
		ritemP.y = 28f;
		// Right column sits 79 pixels in from the window's right edge. count continues from 5, so
		// slots 5-9 are this side, and a later hovered slot overwrites found.
		ritemP.x = rpos.width - 79f;
		for (int i = 0; i < 5; i++) {
			theItem = ritemP;
			theItem.x += rpos.x;
			theItem.y += rpos.y;
			if (doMouseOverTest && mo.isMouseOverButton (mMousePosition, theItem)) {
				paperDollHighLite (id, inv.getPDollItem (id, count));
				found = count;
				foundper = false;
			}
			count++;
			GUI.Box (ritemP, pdollSqr, gstyle);
			ritemP.y += 70f;
		}
		// foundper stays true only when no square in either column was hovered.
		if (foundper) {
			paperDollHighLite (id, null);
		}

		// Raycasts into the 3D doll to find the hovered armour piece. lastPDollHighLiteObj
		// remembers the hit, so the mouse-over highlight is reset and moved only when the hit
		// object changes.
		if (doMouseOverTest && mo.isOverPaperDoll()) {
			RaycastHit hit = new RaycastHit ();
			Vector3 scp = Input.mousePosition;
			Ray ray = camera.ScreenPointToRay (scp);
			float distance = 50f;
			int layerMask = camera.cullingMask;
			// -5 is ~4 in two's complement: every layer bit is set except bit 2, so the ray skips
			// that layer.
			layerMask = -5;
			if (Physics.Raycast (ray, out hit, distance, layerMask)) {
				//hit the paperDoll
				if (hit.transform && lastPDollHighLiteObj != hit.transform.gameObject) {
					lastPDollHighLiteObj = hit.transform.gameObject;
					mo.doMouseOverHighLite (false);
					mo.resetMouseOver ();
					mo.doMouseOverObj (lastPDollHighLiteObj.transform);
					mo.doMouseOverHighLite (true);
				}
			} else {//not over PaperDoll
				if (lastPDollHighLiteObj != null) {
					mo.doMouseOverHighLite (false);
					mo.resetMouseOver ();
					lastPDollHighLiteObj = null;
					found1 = -1;
				}
			}
		} else {//not over window
			if (lastPDollHighLiteObj != null) {
				mo.doMouseOverHighLite (false);
				mo.resetMouseOver ();
				lastPDollHighLiteObj = null;
				found1 = -1;
			}
		}
		// found1 is the armour index that matches the hit object's parent name; the -1 resets
		// above only matter when nothing stays highlighted.
		if (lastPDollHighLiteObj) {
			found1 = inv.findArmourMouseOver (id, lastPDollHighLiteObj.transform.parent.name);
		}
		Rect rectCamera_pos = rpos;
		rectCamera_pos.x += 10;
		rectCamera_pos.width -= 22;
		// pixelRect uses a bottom-left origin. Example: Screen.height 768, rpos.y 100 and
		// rpos.height 400 give y = 768 - 100 - 400 + 12 = 280.
		rectCamera_pos.y = Screen.height - rpos.y - rpos.height + 12;
		rectCamera_pos.height -= 22;
		// OnGUI calls this window more than once per frame. The first call only records the frame
		// number, and a second call in the same frame renders the doll camera into the window.
		if (lastDrawPaperDollFrame == Time.frameCount) {
			camera.pixelRect = rectCamera_pos;
			camera.Render ();
		} else {
			lastDrawPaperDollFrame = Time.frameCount;
		}
		Texture2D imgp;
		Rect rr = new Rect(96f,32f,32f,32f);
		imgp = prev;
		theItem = rr;
		theItem.x += rpos.x;
		theItem.y += rpos.y;
		bool rotFlag = false;
		// Left rotate button sits 48 pixels in from the left and 43 above the window's bottom.
		rr.x = 48;
		rr.y = rpos.height - 43;
		theItem = rr;
		theItem.x += rpos.x;
		theItem.y += rpos.y;
		imgp = lrot;
		if (mo.isMouseOverButton (mMousePosition, theItem)) {
			imgp = lrot_over;
			if (Input.GetMouseButton (0)) {
				rotFlag = true;
			}
		}
		GUI.Box(rr,imgp,gstyle);
		// While the button is held, yRot grows 90 degrees per second. Only the Y Euler angle is
		// replaced, so the doll's other rotation stays.
		if (rotFlag) {
			yRot += 90f * Time.deltaTime;
			Vector3 playerRot = mainPlayer [id].paperDoll.transform.rotation.eulerAngles;
			playerRot.y = yRot;
			mainPlayer [id].paperDoll.transform.rotation = Quaternion.Euler (playerRot);
		}
		rotFlag = false;
		rr.x = rpos.width - 96;
		theItem = rr;
		theItem.x += rpos.x;
		theItem.y += rpos.y;
		imgp = rrot;
		if (mo.isMouseOverButton (mMousePosition, theItem)) {
			imgp = rrot_over;
			if (Input.GetMouseButton (0)) {
				rotFlag = true;
			}
		}
		GUI.Box (rr, imgp, gstyle);
		if (rotFlag) {
			// Right button turns the other way at the same rate.
			yRot -= 90f * Time.deltaTime;
			Vector3 playerRot = mainPlayer[id].paperDoll.transform.rotation.eulerAngles;
			playerRot.y = yRot;
			mainPlayer[id].paperDoll.transform.rotation = Quaternion.Euler(playerRot);
		}
		// A hovered slot takes priority over a hovered armour piece. For armour, releasing the
		// action button unequips it; otherwise its popup shows.
		if (found > -1) {
			inv.doPDollMagicPopup (id, found, rpos);
		} else if (found1 > -1) {
			if (IxleniaInput.input.getButtonUp (IxleniaInput.KI_Keys.actionButton)) {
				inv.unEquipArmour (id, found1);
			} else {
				inv.doArmourPopup (id,found1, rpos);
			}
		}
	}

	/// <summary>
	/// While the NewIxleniaCamera camera is enabled, prev and next step a FollowSpline stop index.
	/// Otherwise, if ColorIxleniaCamera exists, the buttons rotate the model chosen by
	/// newIxleniaMenuCurrentID.
	/// </summary>
	void IxleniaNewWindow (Rect rpos, bool hasFocus)
	{
		GameObject key = GameObject.Find("NewIxleniaCamera");
		if (!key) {
			return;
		}
		if (key.camera.enabled) {
			FollowSpline fs = (FollowSpline)key.GetComponent (typeof(FollowSpline));
			if (!fs) {
				return;
			}
			Vector3 mMousePosition = Input.mousePosition;
			mMousePosition.y = Screen.height - mMousePosition.y;
			
			Rect r = new Rect (15f, 18f, 32f, 32f);
			Texture2D img;
			Rect rr;
			
			img = prev;
			rr = r;
			rr.x += rpos.x;
			rr.y += rpos.y;
			
			GUIStyle gstyle = new GUIStyle ();
			if (mo.isMouseOverButton (mMousePosition, rr)) {
				img = prev_over;
			}

			if (GUI.Button (r, img, gstyle)) {
				// Demo mode cycles backwards through fixed stops 0 to 9 to 6 to 0. Outside demo
				// mode the index steps down and checkForSkipIDX adjusts it with direction -1.
				if (isDemoMode) {
					fs.playerInReverse = true;
					if(fs.stopIDX == 0){
						fs.stopIDX = 9;
					}
					else if(fs.stopIDX == 9){
						fs.stopIDX = 6;
					}
					else if(fs.stopIDX == 6){
						fs.stopIDX = 0;
					}
				} else {
					fs.stopIDX--;
					fs.playerInReverse = true;
					fs.stopIDX = fs.checkForSkipIDX(fs.stopIDX,-1);
				}
			}
			r.x = rpos.width - 47f;
			
			rr = r;
			rr.x += rpos.x;
			rr.y += rpos.y;
			img = next;
			if (mo.isMouseOverButton (mMousePosition, rr)) {
				img = next_over;
			}
			if (GUI.Button (r, img, gstyle)) {
				// Next always steps up and passes 0 to checkForSkipIDX, in demo mode as well.
				fs.stopIDX++;
				fs.playerInReverse = false;
				fs.stopIDX = fs.checkForSkipIDX(fs.stopIDX,0);
			}
			// At stops 0 and 9 the big roof is hidden and the small one shown. At other stops the
			// pair is swapped back only when the big roof is hidden, so the lookup for the small
			// roof runs only on that change.
			if (fs.currentIDX == 0 || fs.currentIDX == 9) {
				GameObject big = GameObject.Find ("big_roof_bsp");
				if (big) {
					big.renderer.enabled = false;
				}
				GameObject small = GameObject.Find("tmp_roof_bsp");
				if(small){
					small.renderer.enabled = true;
				}
			} else {
				GameObject big = GameObject.Find ("big_roof_bsp");
				if (big) {
					if(!big.renderer.enabled){
						big.renderer.enabled = true;
						GameObject small = GameObject.Find("tmp_roof_bsp");
						if(small){
							small.renderer.enabled = false;
						}
					}
				}
			}
		} else {
			GameObject col = GameObject.Find ("ColorIxleniaCamera");
			if (col) {
				// Same hold-to-rotate buttons as the paper doll, applied to the model of
				// newIxleniaMenuCurrentID and sharing yRot.
				bool rotFlag = false;
				Vector3 mMousePosition = Input.mousePosition;
				mMousePosition.y = Screen.height - mMousePosition.y;
				
				Rect r = new Rect (15f, 18f, 32f, 32f);
				Texture2D imgrot;
				Rect rr;
				
				imgrot = lrot;
				rr = r;
				rr.x += rpos.x;
				rr.y += rpos.y;
				
				GUIStyle gstyle = new GUIStyle ();
				if (mo.isMouseOverButton (mMousePosition, rr)) {
					imgrot = lrot_over;
					if (Input.GetMouseButton (0)) {
						rotFlag = true;
					}
				}
				GUI.Box (r, imgrot, gstyle);
				if (rotFlag) {
					yRot += 90f * Time.deltaTime;
					Vector3 playerRot = mainPlayer [newIxleniaMenuCurrentID].ixlenia.transform.rotation.eulerAngles;
					playerRot.y = yRot;
					mainPlayer [newIxleniaMenuCurrentID].ixlenia.transform.rotation = Quaternion.Euler (playerRot);
				}
				rotFlag = false;
				r.x = rpos.width - 47f;
				rr = r;
				rr.x += rpos.x;
				rr.y += rpos.y;
				imgrot = rrot;
				if (mo.isMouseOverButton (mMousePosition, rr)) {
					imgrot = rrot_over;
					if (Input.GetMouseButton (0)) {
						rotFlag = true;
					}
				}
				GUI.Box (r, imgrot, gstyle);
				if (rotFlag) {
					yRot -= 90f * Time.deltaTime;
					Vector3 playerRot = mainPlayer[newIxleniaMenuCurrentID].ixlenia.transform.rotation.eulerAngles;
					playerRot.y = yRot;
					mainPlayer[newIxleniaMenuCurrentID].ixlenia.transform.rotation = Quaternion.Euler(playerRot);
				}
			}
		}
	}

	/// <summary>
	/// Picker window for saved entries. Prev and next change ID, the rotate buttons turn
	/// mainPlayer[0]'s model, and the Current and Delete buttons act on the shown entry.
	/// </summary>
	void IxleniaSelectWindow (Rect rpos, bool hasFocus)
	{
		Vector3 mMousePosition = Input.mousePosition;
		mMousePosition.y = Screen.height - mMousePosition.y;
		Rect r = new Rect (96f, 12f, 32f, 32f);
		Texture2D img;
		Rect rr;

		img = prev;
		rr = r;
		rr.x += rpos.x;
		rr.y += rpos.y;

		GUIStyle gstyle = new GUIStyle ();
		if (mo.isMouseOverButton (mMousePosition, rr)) {
			img = prev_over;
		}
		// Stepping is refused while the model's ColourEngine reports IsWorking. With no model or
		// no ColourEngine, stepping goes ahead.
		if (GUI.Button (r, img, gstyle)) {
			ColourEngine ce = null;
			if(mainPlayer[0].ixlenia){
				ce = (ColourEngine)mainPlayer[0].ixlenia.GetComponent(typeof(ColourEngine));
			}
			if(ce == null || (ce != null && !ce.IsWorking())){
				ID = getPrevID (ID);
				// A negative ID from getPrevID is replaced by getNextID(0).
				if(ID<0){
					ID = getNextID (0);
				}
				maxID = getMaxID ();
			}
		}
		r.x = rpos.width - 64f;

		rr = r;
		rr.x += rpos.x;
		rr.y += rpos.y;
		img = next;
		if (mo.isMouseOverButton (mMousePosition, rr)) {
			img = next_over;
		}
		if (GUI.Button (r, img, gstyle)) {
			ColourEngine ce = null;
			if(mainPlayer[0].ixlenia){
				ce = (ColourEngine)mainPlayer[0].ixlenia.GetComponent(typeof(ColourEngine));
			}
			if(ce== null || (ce != null && !ce.IsWorking())){
				ID = getNextID (ID);
				maxID = getMaxID ();
				// A result past maxID, or 0, is clamped to maxID. For example, with maxID 5, a
				// returned 0 or 6 both become 5.
				if (ID > maxID || ID == 0) {
					ID = maxID;
				}
			}
		}
		bool rotFlag = false;
		r.x = 112;
		r.y = rpos.height - 43;
		rr = r;
		rr.x += rpos.x;
		rr.y += rpos.y;
		img = lrot;
		if (mo.isMouseOverButton (mMousePosition, rr)) {
			img = lrot_over;
			if (Input.GetMouseButton (0)) {
				rotFlag = true;
			}
		}
		GUI.Box (r, img, gstyle);
		if (rotFlag) {
			yRot += 90f * Time.deltaTime;
			Vector3 playerRot = mainPlayer [0].ixlenia.transform.rotation.eulerAngles;
			playerRot.y = yRot;
			mainPlayer [0].ixlenia.transform.rotation = Quaternion.Euler (playerRot);
		}
		rotFlag = false;
		r.x = rpos.width - 96;
		rr = r;
		rr.x += rpos.x;
		rr.y += rpos.y;
		img = rrot;
		if (mo.isMouseOverButton (mMousePosition, rr)) {
			img = rrot_over;
			if (Input.GetMouseButton (0)) {
				rotFlag = true;
			}
		}
		GUI.Box (r, img, gstyle);
		if (rotFlag) {
			yRot -= 90f * Time.deltaTime;
			Vector3 playerRot = mainPlayer[0].ixlenia.transform.rotation.eulerAngles;
			playerRot.y = yRot;
			mainPlayer[0].ixlenia.transform.rotation = Quaternion.Euler(playerRot);
		}
		// A change of ID from either button reloads the entry once: colour groups are cleared
		// before getIxleniaInfo fills the data for the new ID.
		if (ID != lastID) {
			lastID = ID;
			newIxlenia = false;
			clearClrGroups ();
			getIxleniaInfo (ID);
		}
		{
			// Counter column between the arrows shows "ID / maxID", for example "3 / 7".
			Rect sqr = new Rect(122f, 20f, 76f, rpos.height - 32f);
			GUILayout.BeginArea (sqr);
			
			GUILayout.BeginVertical ();
			gstyle.normal.textColor = Color.white;
			gstyle.alignment = TextAnchor.MiddleCenter;
			GUILayout.Box(ID+" / " + maxID,gstyle);
			GUILayout.Space(48);
			// getMType writes the model type into a 256-capacity buffer, and modelType is set
			// before showIxlenia is called.
			if (GUILayout.Button ("Current")) {
				StringBuilder tmd = new StringBuilder (256);
				getMType (ID, tmd);
				modelType = tmd.ToString ();
				newIxlenia = false;
				clearClrGroups ();
				showIxlenia ();
			}
			GUILayout.EndVertical ();
			GUILayout.EndArea ();
			// Delete only toggles deleteIxleniaAsked, so a second click cancels. It is drawn only
			// for an existing entry and is ignored while colouring is working.
			if (!newIxlenia) {
				r = new Rect(5,rpos.height-48,64,32);
				rr = r;
				rr.x += rpos.x;
				rr.y += rpos.y;
				img = delete;
				if (mo.isMouseOverButton (mMousePosition, rr)) {
					img = delete_over;
				}
				if (GUI.Button (r, img, gstyle) && getCurrentIxlenia (0)) {
					ColourEngine ce = (ColourEngine)getCurrentIxlenia (0).GetComponent (typeof(ColourEngine));
					if(ce == null || (ce != null && !ce.IsWorking())){
						deleteIxleniaAsked = !deleteIxleniaAsked;
					}
				}
			}

		}

	}

	/// <summary>
	/// Closet window: draws the background frame and leaves the contents to inv.DrawCOH.
	/// </summary>
	public void IxleniaCOHWindow (int id, Rect rpos, bool hasFocus)
	{
		GUIStyle gstyle = new GUIStyle ();
		Rect rmyFrame = new Rect (8f, 10f, rpos.width - 18f, rpos.height - 22f);
		GUI.DrawTexture (rmyFrame, closet_BG, ScaleMode.StretchToFill);
		Vector3 mMousePosition = Input.mousePosition;
		mMousePosition.y = Screen.height - mMousePosition.y;

		inv.DrawCOH (id, rpos, hasFocus, gstyle); //only for showing
	}

	/// <summary>
	/// Save and close run only after init. Inited is cleared either way, so a second call does
	/// nothing.
	/// </summary>
	void CloseDB ()
	{
		if (Inited) {
			saveGame ();
			closeXP ();
			closeSaveDB ();
			closeCacheDB ();
		}
		Inited = false;
	}

	/// <summary>
	/// A tutorial entry is deleted first and the current ID moved to the previous one (0 if none)
	/// and saved, so the game save that follows no longer points at it. Then coroutines stop, the
	/// databases close, and mainPlayer is replaced by three empty entries.
	/// </summary>
	void OnDisable ()
	{
		playerPos = Vector3.zero;
		if (isTutorial && tutorialID > -1) {
			deleteIxlenia (tutorialID);
			ID = getPrevID (tutorialID);
			tutorialID = -1;
			if (ID < 0) {
				ID = 0;
			}
			saveCurrentID (ID);
		}
		saveGameTimer = 0f;
		saveCurrentGame (globalSpawnPoint, globalLevelToLoad);
		realmsInited = false;
		clearClrGroups ();
		StopAllCoroutines ();
		CloseDB ();
		mainPlayer = null;
		mainPlayer = new player_s[3];
		lastHenchieControlled = false;
    }

	/// <summary>
	/// Tells httpM the application is quitting; this is skipped when no httpM is set.
	/// </summary>
	void OnApplicationQuit ()
	{
		if (httpM) {
			httpM.Quitting ();
		}
	}
	/// <summary>
	/// On a camera, the scene renders under white ambient light. alight keeps the previous value,
	/// and OnPostRender restores it so other cameras see the scene's own ambient light.
	/// </summary>
	void OnPreRender ()
	{
		alight = RenderSettings.ambientLight;
		RenderSettings.ambientLight = Color.white;
	}
	
	void OnPostRender ()
	{
		RenderSettings.ambientLight = alight;
	}
	/// <summary>
	/// Name prompt for mainPlayer[0]; OnGUI draws it while getPlayersName is set.
	/// </summary>
	void IxleniaNameWindow (Rect rpos, bool hasFocus)
	{
		if(mo){
		GUIStyle gstyle = new GUIStyle();
		gstyle.alignment = TextAnchor.MiddleCenter;
		gstyle.font = mo.getCurrentFont();
		gstyle.normal.textColor = Color.white;
		gstyle.wordWrap = true;
		Rect r = new Rect(18,32,64,32);
		GUI.Label(r, getTxtName()+":",gstyle);
		r.x += 64;
		r.width = 150;
		r.height = 48;
		r.y -=8;
		gstyle = new GUIStyle(mo.getGUISkinBox());

		gstyle.alignment = TextAnchor.MiddleLeft;
		gstyle.font = mo.getCurrentFont();
		gstyle.normal.textColor = Color.white;
		gstyle.wordWrap = true;
		GUI.SetNextControlName("getIxleniaName");
		// The text field caps the name at 25 characters. '|' is removed on every call so the
		// stored name never holds it, and focus is reclaimed each call so typing always lands
		// here.
		mainPlayer[0].name = GUI.TextField(r, mainPlayer[0].name,25,gstyle);
			mainPlayer[0].name = mainPlayer[0].name.Replace("|","");
			GUI.FocusControl("getIxleniaName");
		r.width = 64;
		r.y += 56;
		r.x = 96;
		r.height = 32;
		Rect rb = r;
		rb.x += rpos.x;
		rb.y += rpos.y;
		Vector3 mMousePosition = Input.mousePosition;
		mMousePosition.y = Screen.height - mMousePosition.y;
		gstyle = new GUIStyle(mo.getGUISkinBox());
		gstyle.font = mo.getCurrentFont();
		gstyle.alignment = TextAnchor.MiddleCenter;
		if (mo.isMouseOverButton (mMousePosition, rb)) {
			gstyle.normal.textColor = Color.black;
		}
		else{

			gstyle.normal.textColor = Color.white;
		}
		gstyle.wordWrap = true;
		// Yes ends the prompt, re-enables game input and stores the name. Until then game input is
		// ignored, so typed keys do not trigger game actions.
		if(GUI.Button (r,getYes(),gstyle)){
			getPlayersName = false;
			IxleniaInput.input.setIgnore(false);
			setIxleniaName (mainPlayer[0].ID,mainPlayer[0].name);
		}
		else if(getPlayersName){
				IxleniaInput.input.setIgnore(true);
		}
		}
	}

	/// <summary>
	/// Returns false when no httpMaster is set.
	/// </summary>
	public bool IsChatWinOpen ()
	{
		if (!httpM) {
			return false;
		}
		return httpM.IsChatWinOpen ();
	}

	/// <summary>
	/// Draws the overlay windows, then runs any armed level load.
	/// </summary>
	void OnGUI ()

	{
		if (displaySinglePlayerChoices) {
			if(ls == null){
				ls = (loadingScreen)GameObject.Find("_stuff").GetComponent(typeof(loadingScreen));
			}
			mo.drawWindowEX(0, out displaySinglePlayerChoices, ls.getChoicesRect(), ls.PlayChoicesWindow, null, true, false);
		}
		if (registerIxlenia && hasDBLangID()) {
			bool openFoo = true;
			mo.drawWindowEX (0, out openFoo, new Rect (Screen.width * 0.5f - 320, Screen.height * 0.5f - 240, 640, 480), IxleniaRegWindow, null, true, false);
		}
		if (getPlayersName) {
			if (mo) {
				Rect pos = new Rect (Screen.width * 0.5f - 128, Screen.height * 0.5f - 64, 256, 128);
				bool open = true;
				// A null name defaults to the model GameObject's name before the text field uses
				// it.
				if (mainPlayer[0].name == null) {
					mainPlayer[0].name = mainPlayer[0].ixlenia.name;
				}
				mo.drawWindowEX (0, out open, pos,IxleniaNameWindow, null, true, false);
				mo.handleMouse ();
				
			}
		}
		// While a loading image exists, the screen is blacked out and the image centred. loadTimer
		// is also zeroed, so the armed load fires at once instead of waiting out the 0.5 s delay
		// that LoadLevel sets.
		if (LoadingScreenImage != null) {
			if(blackTex){
				Rect rs = new Rect(0, 0,Screen.width, Screen.height);
				GUI.DrawTexture (rs, blackTex);
			}
			Rect r = new Rect (Screen.width * 0.5f - LoadingScreenImage.width * 0.5f, Screen.height * 0.5f - LoadingScreenImage.height * 0.5f, LoadingScreenImage.width, LoadingScreenImage.height);
			GUI.DrawTexture (r, LoadingScreenImage);
			loadTimer = 0;
		}
		if (loadIt) {
		if (loadTimer < Time.time) {
				// When portKey has set loadTheLevel, slot 0's saved game is loaded. Its spawn and
				// level names replace the current ones only when the spawn name is non-empty, and
				// the game is then saved with those values.
				if (loadTheLevel) {
					loadCurrentGame (0);
					StringBuilder sb = new StringBuilder (1024);
					getSpawnName (sb);
					string s = sb.ToString ();
					if (s.Length > 0) {
						spawnPoint = s.Trim ();
						
						StringBuilder sb2 = new StringBuilder (1024);
						getLevelName (sb2);
						levelToLoad = sb2.ToString ();
						levelToLoad = levelToLoad.Trim ();
					}

					loadTheLevel = false;
					saveGameTimer = 0f;

					saveCurrentGame (spawnPoint, levelToLoad);
				}
				if (httpM) {
					httpM.httpSetLevelName (levelToLoad);
				}
				// After the load call, the global spawn and level are recorded and the world map
				// told the area. loadIt is cleared so the load runs only once.
				Application.LoadLevel (levelToLoad);
				globalSpawnPoint = spawnPoint;
				globalLevelToLoad = levelToLoad;
				worldMapGUI wmg = (worldMapGUI)GameObject.Find ("Player_Camera").GetComponent (typeof(worldMapGUI));
				wmg.setHasArea (globalLevelToLoad);
				loadIt = false;
			}
		}
	}

	/// <summary>
	/// Starts the load coroutine; nothing loads until a later OnGUI pass.
	/// </summary>
	public void portKey(String inLevelName,String inSpawner,Texture2D inImage){
                     StartCoroutine (portKeyLoadIt(inLevelName,inSpawner,inImage));
	}

	IEnumerator portKeyLoadIt(String inLevelName,String inSpawner,Texture2D inImage){
		LoadingScreenImage = inImage;
		levelToLoad = inLevelName;
		// The 0.25 s wait lets OnGUI show the loading image before the load is armed. The game is
		// saved with the new spawn and level before loadIt is set.
		yield return new WaitForSeconds (0.25f);
		loadTheLevel = true;

		globalSpawnPoint = inSpawner;
		globalLevelToLoad = inLevelName;
		saveGameTimer = 0f;
		saveCurrentGame (inSpawner, inLevelName);
		loadIt = true;

	}

	public void setGSUniqueNick(String unick){
		UniqueNick = unick;
	}
	public String getGSUniqueNick(){
		return UniqueNick;
	}
	public void setHTTPMaster(httpMaster inHTTPM){
		httpM = inHTTPM;
	}

	public httpMaster getHTTPMaster(){
		return httpM;
	}

	/// <summary>
	/// Activates the object, takes its httpMaster component, and calls resetPass if the component
	/// exists.
	/// </summary>
	public void activateHTTPM(){
		if (_httpObject) {
			_httpObject.active = true;
				
			setHTTPMaster((httpMaster)_httpObject.GetComponent(typeof(httpMaster)));
			if(httpM){
				httpM.resetPass();
			}
		}
	}

	public void showHTTPMchat(){
		if (httpM) {
			httpM.showChatWin ();
		}
	}

	/// <summary>
	/// Returns false when no httpMaster is set.
	/// </summary>
	public bool chatWinFocus(){
		if (httpM && httpM.chatWinFocus()) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Takes one of three routes. Demo, intro or tutorial loads at once. Battle areas close httpM
	/// and load at once. Every other case closes httpM and arms the OnGUI load with a 0.5 s delay.
	/// </summary>
	public void LoadLevel (String inLevelName, Texture2D inImage)

	{
		if (isDemoMode || isIntro || isTutorial) { //Tutorial
						Application.LoadLevel (inLevelName);
						if (isDemoMode) {
								// In demo mode, moving outside a battle zone to any level but the
								// three named ones destroys this object. Those three levels re-arm
								// a deferred load instead and keep the object across the load.
								if (!inBattleZone && !inLevelName.Equals ("adobe_inside") && !inLevelName.Equals ("forest") && !inLevelName.Equals ("inn_inside")) {
										Destroy (gameObject);
								} else { //go back to demo mode
										isInSelectMode = false;
										LoadingScreenImage = inImage;
										levelToLoad = inLevelName;
										loadTimer = Time.time + 0.5f;
										loadIt = true;
										webQuestIsDemoStoryMode = false;
										DontDestroyOnLoad (this);
								}
							
						} else {
								Destroy (gameObject);
						}
				} else {
						// Only battle grounds keep the loading image; a battle zone clears it.
						if (inBattleGrounds || inBattleZone) {
								if (httpM) {
										httpM.close ();
								}
								isInSelectMode = false;
								if (inBattleGrounds) {
										LoadingScreenImage = inImage;
								}
								else
								{
									LoadingScreenImage = null;
								}
								levelToLoad = inLevelName;
								
								Application.LoadLevel (inLevelName);
								
						} else {
								QuestManager qm;
								if (GameObject.Find ("Quests")) {
									qm = (QuestManager)GameObject.Find ("Quests").GetComponent (typeof(QuestManager));
									// A pending quest score gives 180 XP to slot 0 once and moves
									// gameScene past the quest's scene.
									if (qm && qm.showScore) {
										addToXP (0, 180);
										qm.showScore = false;
										gameScene = qm.getScene () + 1;
									}
								}
                                StopAllCoroutines();
								if (httpM) {
										httpM.close ();
								}
								string newLevel = inLevelName;
								isInSelectMode = false;
								
								LoadingScreenImage = inImage;
								levelToLoad = newLevel;
								loadTimer = Time.time + 0.5f;
								loadIt = true;
						}
			
		}
	}
	
	/// <summary>
	/// Loads the theatre scene additively unless a battle is on, a BattleTheatre object already
	/// exists, or the name is null or empty.
	/// </summary>
	public void loadBattleTheatre(String theatreName){
		if (inBattleGrounds || inBattleZone) {
			return;
		}

		GameObject o = GameObject.Find ("BattleTheatre");
		if (o == null) {
			if(theatreName != null && theatreName.Length >0){
				Application.LoadLevelAdditive(theatreName);
			}
		}
	}
}
