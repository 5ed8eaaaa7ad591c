/*
 * Sells a helper character. doNPC opens a price window drawn through the MouseOver3D component. It
 * shows a small camera render of the NPC, the price and the player's krajules, with Yes and No
 * buttons. The price is 100 per level of the first character, or zero when the object's name
 * contains "Kid". Yes charges the inventory, assigns hencie as the henchman and can destroy the
 * NPC.
 */
using UnityEngine;
using System;

public class NPC_Henchie : MonoBehaviour 
{	
	public GameObject  hencie;
	public bool   deleteAfterHencied = false;
	
	
	bool showPrice = false;
	Camera henchCam;
	MouseOver3D mo;
	Rect henchieRect;
	IxleniaSelect ks;
	Inventory inv;
	
    void Start () 
    {
    	henchCam = (Camera) gameObject.GetComponentInChildren(typeof(Camera));
    	mo = (MouseOver3D) GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		ks = (IxleniaSelect ) GameObject.Find ("_PlayerSelect").GetComponent (typeof(IxleniaSelect));
		inv = (Inventory ) GameObject.Find ("InventoryCam").GetComponent (typeof(Inventory));
		henchieRect.x = Screen.width * 0.5f - 80;
		// Centers a 160 × 128 window on the screen at start.
		henchieRect.y = Screen.height * 0.5f - 64; henchieRect.width = 160; henchieRect.height = 128;
    }


    void OnGUI () {
    	
    	if (showPrice) {
    		// The out value is never read, so only the Yes or No button closes the window by
    		// clearing showPrice.
    		bool mup = true;
    		henchieRect = mo.drawWindowEX (1, out mup, henchieRect, new MouseOver3D.FooCallbackType (henchieWindow), null, true, false);
    		mo.handleMouse ();
    	}
    }
    
    void henchieWindow (Rect rPos, bool hasFocus) {
    
    	GUIStyle guiStyle = new GUIStyle (mo.getGUISkinBox());
    	guiStyle.alignment = TextAnchor.MiddleCenter;
		guiStyle.font = mo.getFont(0);
		guiStyle.normal.textColor = Color.white;
     	guiStyle.wordWrap = true;	
     	
    	int level = ks.getLevel (0);
    	// Example: level 3 gives a price of 300.
    	int krajules = level * 100;
  		if (gameObject.name.IndexOf ("Kid") > -1) krajules = 0;
 
    	//draw Model
   		if (henchCam) {
			Rect cRect;
			//draw small Ixlenia and Krajules in a Box
			cRect = rPos;
			cRect.x += 18;
			// Camera pixel rects count from the bottom, so the GUI y is flipped to place the 60 ×
			// 60 preview inside the window.
			cRect.y = Screen.height - rPos.y - 72;
			cRect.width = 60;
			cRect.height = 60;
			henchCam.pixelRect = cRect;
			// Clearing only depth draws the model over what is already on screen instead of
			// filling the rect with the camera background.
			henchCam.clearFlags = CameraClearFlags.Depth;
			henchCam.Render ();
				
		//draw Krajules and Cost
			GUIStyle textStyle = new GUIStyle ();
			textStyle.alignment = TextAnchor.LowerLeft;
			textStyle.font = mo.getFont(0);  
			textStyle.normal.textColor = Color.white;
			cRect.y = 40;
			cRect.x = 68;
		
			string aString = krajules + "x";
			cRect.height = 32;
			cRect.width = 48;
			GUI.Box (cRect, aString, textStyle);
			cRect.x += 48;
			cRect.width = 32;
			GUI.Box (cRect, ks.krajules, textStyle);
			
		}    	
 
		guiStyle.font = mo.getCurrentFont();
		
		Rect rYesText = new Rect (10, 86, 118, 32);
		GUILayout.BeginArea (rYesText);
		GUILayout.BeginHorizontal ();
			GUILayout.Space ( 15);
			
			// The button is always drawn; the purchase happens only if the inventory holds at
			// least the price.
			if (GUILayout.Button (ks.getYes(), guiStyle) && inv.getKrajules(0) >= krajules) {

				// The old henchman is cleared before the new one is assigned.
				ks.clearHenchMan ();
				ks.henchMan  = hencie;
				showPrice = false;
				mo.guiWindowPopup (false);
				inv.setKrajules(0, inv.getKrajules(0) - krajules);
				mo.winFuncCloseWindow (new MouseOver3D.FooCallbackType (henchieWindow));
				if (deleteAfterHencied) Destroy (gameObject);
			}
			GUILayout.Space ( 20);
			
			if (GUILayout.Button (ks.getNo(), guiStyle)) {
				showPrice = false;
				mo.guiWindowPopup (false);
			}	
			GUILayout.Space ( 15);
			
		GUILayout.EndHorizontal ();
		GUILayout.EndArea ();

    	mo.handleMouse ();
    }
    
    
    void doNPC () {
    
    	showPrice = true;
    	mo.guiWindowPopup (true);
    }
     
}
