/*
 * Maps named game actions to rebindable Unity key codes saved in PlayerPrefs, and answers key
 * queries for the rest of the game through a static instance set in Awake. Awake loads each
 * action's key under its display label, or saves the default when none is stored, and Start reads
 * the two mouse sensitivities. Each query checks the ignore flag, then a one-shot clicked flag set
 * by setClicked, and only then Unity Input. showKeys draws the rebinding list and sliders. A
 * clicked row opens a MouseOver3D popup that calls rebindKey until a free key is released, while
 * FixedUpdate toggles full screen and mouse lock.
 */
using UnityEngine;
using System.Collections;

public class IxleniaInput : MonoBehaviour {
	
	
	/// <summary>
	/// Each value is an index into Key_Strings, defaultKeys, assignedKeys and clicked, so these
	/// lists must keep the same order and length. MAXKEYS is the count, 47 here, and a new action
	/// needs an entry in both arrays at the same position.
	/// </summary>
	public enum KI_Keys : int
	{
		Forward = 0,
		Backward,
		MoveLeft,
		MoveRight,
		TurnLeft,
		TurnRight,
		CloseChat,
		Jump,
		MouseX,
		MouseY,
		MouseScrollWheel,
		MouseTurn,
		FreeLook,
		toggleRunWalk,
		toggleWeapon,
		actionButton,
		screenShot,
		Inventory,

		strikeLevel1,
		strikeLevel2,
		strikeLevel3,
		strikeLevel4,
		block,
		characterSheet,
		paperDoll,
		navMapOnOff,
		worldMapOnOff,
		slot1,
		slot2,
		slot3,
		slot4,
		slot5,
		slot6,
		slot7,
		slot8,
		slot9,
		slot10,
		slot11,
		slot12,
		videoLog,
		spellForge,
		dive,
		henchieToggle,
		henchieFlag,
		attackCycle,
		mouseLock,
		autoActionKey,
		
		MAXKEYS
	}
	
	private MouseOver3D mo;
	private bool ignore = false;
	
	private static IxleniaInput kinput;
	
	private bool mouseLocked = false;
    
	/// <summary>
	/// These labels are shown in showKeys and are also the PlayerPrefs keys for saved bindings, so
	/// renaming one drops that saved binding back to its default.
	/// </summary>
	string[] Key_Strings = { "Move Forward", "Move Backward", "Move Left", "Move Right",
							"Turn Left", "Turn Right", "Menu / Close Chat Window", "Jump", 
							"Mouse X", "Mouse Y", "Mouse ScrollWheel", "Mouse Turn Button", 
							"Free Look Button",  "Toggle Run / Walk", "Toggle Weapon", "Action Button", 
							"Screen Shot", "Toggle Inventory", 
							
							"Attack Strike 1", "Attack Strike 2", "Attack Strike 3", "Attack Strike 4", 
							"Block", "Toggle Character Sheet", "Toggle Paper Doll", "Toggle Navigation Map On/Off",
							"Toggle World Map On/Off", "Slot 1", "Slot 2", "Slot 3", "Slot 4", "Slot 5",
							"Slot 6", "Slot 7", "Slot 8", "Slot 9", "Slot 10", "Slot 11", "Slot 12",
						   	"Video Log", "Spell Forge", "Dive (When Swiming)", "Henchie Control Toggle", "Toggle Henchie Flag",
						   	"Attack Cycle", "Mouse Lock", "Action Key"
							};
	
	/// <summary>
	/// Joystick3Button0 marks the mouse axes and the four strike levels, and showKeys hides those
	/// rows from rebinding.
	/// </summary>
	KeyCode[] defaultKeys = { KeyCode.W, KeyCode.S, KeyCode.A, KeyCode.D, KeyCode.Q, KeyCode.E, KeyCode.Escape,
							  KeyCode.Space, KeyCode.Joystick3Button0, KeyCode.Joystick3Button0, KeyCode.Joystick3Button0, KeyCode.Mouse1,
							  KeyCode.LeftAlt, KeyCode.R, KeyCode.F, KeyCode.Mouse0, KeyCode.F8,
							  KeyCode.I,
							
							  KeyCode.Joystick3Button0, KeyCode.Joystick3Button0, KeyCode.Joystick3Button0, KeyCode.Joystick3Button0,
							  KeyCode.LeftShift, KeyCode.C, KeyCode.P, KeyCode.N, KeyCode.M, KeyCode.Alpha1,
							  KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4, KeyCode.F1, KeyCode.F2,
							  KeyCode.F3, KeyCode.F4, KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.F5,
							  KeyCode.F6, KeyCode.J, KeyCode.K, KeyCode.V, KeyCode.Backspace, KeyCode.Z,
							  KeyCode.LeftControl, KeyCode.L, KeyCode.Tab
							};

	
	KeyCode[] assignedKeys = new KeyCode[(int)KI_Keys.MAXKEYS];
	
	/// <summary>
	/// One-shot presses injected by setClicked; the first getKey, getButtonUp or getButtonDown call
	/// for that action consumes the flag.
	/// </summary>
	private bool[] clicked = new bool[(int)KI_Keys.MAXKEYS];
    
    private float mouseSense = 1.0f;
    private float mouseWheelSense = 1.0f;

    private string rebindString = "";

	private Vector2 scrollPos1 = Vector2.zero;
	private Vector2 scrollPos2 = Vector2.zero;
	
	private int rebindID;
	
	/// <summary>
	/// Records the frame of the previous showKeys call, so a row click is only taken on a later
	/// call within the same frame.
	/// </summary>
	private int lastFrameCount = 0;
	private int keybindLastFrameCount = 0;
    
	private float fullScreenTimer = 0.0f;

	public string getKeyString (KI_Keys key)
	{
		// Strips "Alpha" so number-row keys read as digits, e.g. Alpha1 becomes "1".
		string _key = assignedKeys[(int)key].ToString();
		
		_key = _key.Replace ("Alpha", "");
		return _key;
	}

    public void setIgnore(bool inBool)
    {
        ignore = inBool;
    }

	/// <summary>
	/// MouseOver3D must sit on the same GameObject, because fonts, the skin and the popup all come
	/// from it.
	/// </summary>
	void Start() {
		mo = (MouseOver3D)GetComponent(typeof(MouseOver3D));

		for(int i=0;i<(int)KI_Keys.MAXKEYS;i++) {
			clicked[i] = false;
		}

        // Saved mouse sensitivity
        if (PlayerPrefs.HasKey("mouseSensitivity"))
            mouseSense = PlayerPrefs.GetFloat("mouseSensitivity");
        else
            PlayerPrefs.SetFloat("mouseSensitivity", 1.0f);

        // A missing sensitivity value is stored as 1.0 and the field keeps its 1.0 initializer.
        if (PlayerPrefs.HasKey("mouseWheelSensitivity"))
            mouseWheelSense = PlayerPrefs.GetFloat("mouseWheelSensitivity");
        else
            PlayerPrefs.SetFloat("mouseWheelSensitivity", 1.0f);
	}
	
	public void Awake()
	{
		// Set in Awake rather than Start so the bindings and the static instance exist before
		// other scripts' Start methods query them.
		kinput = this;
		
		for(int i=0;i<(int)KI_Keys.MAXKEYS;i++) {
			if (PlayerPrefs.HasKey(Key_Strings[i]))
			{
				assignedKeys[i] = (KeyCode)PlayerPrefs.GetInt(Key_Strings[i]);
			}
			else
			{
				assignedKeys[i] = defaultKeys[i];
				PlayerPrefs.SetInt(Key_Strings[i], (int)defaultKeys[i]);
			}
		}
		
		// Mouse Locking
		if (PlayerPrefs.HasKey("MouseLocked"))
		{
			// With no saved "MouseLocked" entry, mouseLocked keeps its false initializer.
			if (PlayerPrefs.GetInt("MouseLocked") == 1)
			{
				mouseLocked = true;
			}
			else {
				mouseLocked = false;
			}
		}
	
	}
	
	public static IxleniaInput input
	{
		get {
   			// It logs but still returns null, so callers that run too early fail at their own call
   			// site.
   			if (kinput == null) {
      			Debug.LogError("Attempt to access MonoBehaviour singleton before Start or without singleton being attached.");
				Debug.LogError("Attach to Player_Camera");
   			}
   			return kinput;
  		}
	}
	
	public bool IsMouseLocked()
	{
		return mouseLocked;
	}
	
	public void setMouseLocked(bool inBool)
	{
		mouseLocked = inBool;
	}

	public bool getKey(KI_Keys chkKey)
	{
		if (ignore)
			return false;
		
		// An injected click takes priority and ends the check even while the mouse is locked.
		if (clicked[(int)chkKey]) 
		{
			clicked[(int)chkKey] = false;
			return true;
		}
		
		// While locked, MouseTurn always reads as held, and attackCycle and block also read true
		// from the left and right mouse buttons, in addition to their bound keys.
		if (mouseLocked)
		{
			if (chkKey == KI_Keys.MouseTurn)
			{
				return true;
			}
			// Mouse locked, so we mock the Ctrl key.
			if (chkKey == KI_Keys.attackCycle)
			{
				if (Input.GetKey(KeyCode.Mouse0))
					return true;
			}
			if (chkKey == KI_Keys.block)
			{
				if (Input.GetKey (KeyCode.Mouse1))
					return true;
			}
		}
        
        return Input.GetKey(assignedKeys[(int)chkKey]);
    }
	
	public bool getButtonUp(KI_Keys chkKey)
	{
		if (ignore)
			return false;
		
		if (clicked[(int)chkKey]) 
		{
			clicked[(int)chkKey] = false;
			return true;
		}
		
        return Input.GetKeyUp(assignedKeys[(int)chkKey]);
    }
	
	public bool getButtonDown(KI_Keys chkKey)
	{
		if (ignore)
			return false;
	
		if (clicked[(int)chkKey]) 
		{
			clicked[(int)chkKey] = false;
			return true;
		}
		
        return Input.GetKeyDown(assignedKeys[(int)chkKey]);
    }

	public void setClicked(KI_Keys chkKey)
	{
		if (ignore)
			return;
		
        clicked[(int)chkKey] = true;
    }

    public float getAxisRaw(KI_Keys positive, KI_Keys negative)
    {
		if (ignore)
			return 0.0f;
		
        // The positive key wins when both are held, e.g. W and S together give 1; injected clicks
        // are not consulted here.
        if (Input.GetKey(assignedKeys[(int)positive]))
            return 1;
        else if (Input.GetKey(assignedKeys[(int)negative]))
            return -1;
        else
            return 0;
    }
	
    public float getStringAxis(KI_Keys maxis)
    {
        string str = "";
        float strength = 1.0f;
        switch (maxis)
        {
            case KI_Keys.MouseX: str = "Mouse X"; strength = mouseSense; break;
            case KI_Keys.MouseY: str = "Mouse Y"; strength = mouseSense; break;
            case KI_Keys.MouseScrollWheel: str = "Mouse ScrollWheel"; strength = mouseWheelSense; break;
        }

        // Scales the raw Unity axis by the stored sensitivity, e.g. a Mouse X delta of 2 at
        // sensitivity 0.5 returns 1.
        return Input.GetAxisRaw(str) * strength;
    }

	public void showKeys(Rect rpos, bool hasFocus)
	{
		GUIStyle style = new GUIStyle();
		if (hasFocus) {
			style.normal.textColor = Color.white;
		}
		else {
			style.normal.textColor = Color.gray;
		}
		style.font = mo.getFont(0);
		style.alignment = TextAnchor.MiddleCenter;

        GUIStyle rowStyle = new GUIStyle(mo.GuiSkin.box);
        GUIStyleState rstate = rowStyle.normal;        // normal state
        Color t0Color = new Color(0.5f, 0.5f, 0.8f, 1.0f);
        rstate.textColor = t0Color;       // this highlight's the text color
        rowStyle.font = mo.getFont(0);
        rowStyle.alignment = TextAnchor.MiddleLeft;
        rowStyle.margin = new RectOffset();
        rowStyle.padding = new RectOffset();
                
		int maxKeys = (int)KI_Keys.MAXKEYS;

		Rect centRect = new Rect(32.0f, 54.0f + 32.0f, 328.0f, 22.0f);
		GUI.Label(centRect, "Click to rebind", style);
		float startPos = 54.0f + 30.0f;	

		Rect totRect = new Rect(32.0f, startPos + 32.0f, 170.0f, (380.0f - startPos));
		
		Vector3 mpos = Input.mousePosition;
		// Input.mousePosition counts y from the bottom while GUI rectangles count from the top, so
		// y is flipped before the hit test.
		mpos.y = Screen.height - mpos.y;
		totRect.x += rpos.x;
		totRect.y += rpos.y;

        float autoControlID = 0.0f;
        if (rebindString.Length == 0)	// Don't do hover / click when rebinding
        {
            if (mpos.x > totRect.x && mpos.x < totRect.x + totRect.width &&
                mpos.y > totRect.y && mpos.y < totRect.y + totRect.height)
            {
                // The hover offset is measured from the list top plus the scroll, e.g. 40 px down
                // with 10 px scrolled gives 50, which falls in the third drawn row (34 to 51 at 17
                // px per row). Zero means nothing is hovered.
                autoControlID = mpos.y - totRect.y;
                autoControlID += scrollPos1.y;
            }
            else
            {
                totRect = new Rect(238.0f, startPos + 32.0f, 100.0f, (380.0f - startPos));
                totRect.x += rpos.x;
                totRect.y += rpos.y;
                if (mpos.x > totRect.x && mpos.x < totRect.x + totRect.width &&
                    mpos.y > totRect.y && mpos.y < totRect.y + totRect.height)
                {
                    autoControlID = mpos.y - totRect.y;
                    autoControlID += scrollPos1.y;
                }
            }
        }

        float curRow = 0.0f;
        float rowHeight = 17.0f;
        int controlID = -1;

		// Left Column
		style.alignment = TextAnchor.MiddleLeft;
		Rect labelRect = new Rect(32.0f, startPos + 32.0f, 190.0f, (380.0f - startPos));
				
		GUILayout.BeginArea(labelRect);
			scrollPos1 = GUILayout.BeginScrollView(scrollPos1, true, true);
			GUILayout.BeginVertical();
				for(int i=0; i<maxKeys; i++) 
				{
					// skip unassined keys
					if (defaultKeys[i] == KeyCode.Joystick3Button0)
						continue;

					if (i >= 8 && i <= 10)
						continue;

					// curRow advances only for drawn rows, so the hovered position maps to the
					// action of that visible row and not directly to its enum index.
					if (autoControlID > curRow && autoControlID < curRow + rowHeight)
					{
						// Selecting a row needs a release of actionButton, which also consumes any
						// injected click for it.
						if (lastFrameCount == Time.frameCount && input.getButtonUp(IxleniaInput.KI_Keys.actionButton))
						{
							controlID = i;
						}
						GUILayout.Label(Key_Strings[i], rowStyle);
					}
					else {
						GUILayout.Label(Key_Strings[i], style);
					}
					curRow += rowHeight;
				}
		        GUILayout.EndVertical();
		    GUILayout.EndScrollView();
		GUILayout.EndArea();
		
		// Copying the scroll offset both ways keeps the label and key columns scrolled together.
		scrollPos2.y = scrollPos1.y;
		lastFrameCount = Time.frameCount;
		
		curRow = 0.0f;
		// Right Column
		style.alignment = TextAnchor.MiddleLeft;
		Rect labelRect2 = new Rect(238.0f, startPos + 32.0f, 120.0f, (380.0f - startPos));
				
		GUILayout.BeginArea(labelRect2);
			scrollPos2 = GUILayout.BeginScrollView(scrollPos2, true, true);
				GUILayout.BeginVertical();
				for(int i=0; i<maxKeys; i++) 
				{
					// skip unassined keys
					if (defaultKeys[i] == KeyCode.Joystick3Button0)
						continue;

					if (i >= 8 && i <= 10)
						continue;
					
					if (autoControlID > curRow && autoControlID < curRow + rowHeight)
					{
						GUILayout.Label(assignedKeys[i].ToString(), rowStyle);
					}
					else {
						GUILayout.Label(assignedKeys[i].ToString(), style);
					}
					curRow += rowHeight;
				}
		        GUILayout.EndVertical();
		    GUILayout.EndScrollView();
		GUILayout.EndArea();
		scrollPos1.y = scrollPos2.y;
		
        // Mouse
        Rect valRect = new Rect(122.0f, 430.0f, 250.0f, 20.0f);
        valRect.y -= 20;
        GUI.Label(valRect, "Mouse Sensitivity", style);
        valRect.y += 24;
        valRect.x -= 20;
        GUI.Label(valRect, "Mouse Wheel Sensitivity", style);
        valRect.y -= 4;

        valRect.x = 60.0f;
        valRect.height = 10.0f;

        float oldSense = mouseSense;
        bool dirty = false;
        // Both sliders run from 0.1 to 1.0, and the dirty flag saves the values only when a slider
        // moved.
        mouseSense = GUI.HorizontalSlider(valRect, mouseSense, .1f, 1.0f);
        if (oldSense != mouseSense)
            dirty = true;

        valRect.y += 24;

        oldSense = mouseWheelSense;
        mouseWheelSense = GUI.HorizontalSlider(valRect, mouseWheelSense, .1f, 1.0f);
        if (oldSense != mouseWheelSense)
            dirty = true;

                
        // A rebind starts only when none is pending; rebindID records which action the popup will
        // change.
        if (rebindString.Length == 0 && controlID > -1)
        {
            rebindString = "Press new key to rebind\n" + Key_Strings[controlID];
            rebindID = controlID;
            mo.startPopup(new MouseOver3D.FooCallbackType(rebindKey));
        }

        if (dirty)
        {
            PlayerPrefs.SetFloat("mouseSensitivity", mouseSense);
            PlayerPrefs.SetFloat("mouseWheelSensitivity", mouseWheelSense);
        }
	}
	
	/// <summary>
	/// Runs as the popup callback. Its frame guard matches the one in showKeys, and a successful
	/// rebind empties rebindString, which lets showKeys respond to hover and clicks again.
	/// </summary>
	private void rebindKey(Rect rpos, bool hasFocus)
	{
		GUIStyle style = new GUIStyle();
		style.normal.textColor = Color.white;
		style.font = mo.getFont(0);
		style.alignment = TextAnchor.MiddleCenter;

		Rect centRect = new Rect(0.0f, 0.0f, rpos.width, rpos.height);
		GUI.Label(centRect, rebindString, style);
	
		if (keybindLastFrameCount == Time.frameCount)
		{
			Event cur_event = Event.current;
			switch(cur_event.type)
			{
				case EventType.KeyUp :
					Debug.Log(cur_event.keyCode);
					if (validateKey(cur_event.keyCode))
					{
						assignedKeys[rebindID] = cur_event.keyCode;
						PlayerPrefs.SetInt(Key_Strings[rebindID], (int)assignedKeys[rebindID]);
						mo.stopPopup();
						rebindString = "";
					}
					else {
						// The warning replaces the prompt, and the coroutine puts the prompt back
						// after two seconds.
						StartCoroutine(resetReBind(rebindString));
						rebindString = "Key already in use\nplease choose another.";
					}
					break;
			}
		}
		keybindLastFrameCount = Time.frameCount;
	}
		
	/// <summary>
	/// Rejects a key already bound to any action, including the action being rebound, so choosing
	/// its current key again is refused.
	/// </summary>
	private bool validateKey(KeyCode newkey)
	{
		bool keyIsGood = true;
		for( int i=0; i < assignedKeys.Length; i++ )
		{
			if ( assignedKeys[i] == newkey )
			{
				keyIsGood = false;
				break;
			}
		}
	
		return keyIsGood;
	}
	
	private IEnumerator resetReBind(string oldString) {
		yield return new WaitForSeconds(2);
		// Only restores the prompt if the rebind is still pending; after a successful rebind the
		// empty string is left alone.
		if (rebindString.Length > 0)
			rebindString = oldString;
	}
	
	/// <summary>
	/// Both toggles share fullScreenTimer, so one toggle also blocks the other for its cooldown: 2
	/// seconds after a full-screen switch and 0.5 seconds after a lock toggle. Holding the lock key
	/// toggles it again every half second, and ignore blocks it through getKey.
	/// </summary>
	void FixedUpdate ()
	{
		if (Input.GetKey(KeyCode.RightAlt) && Input.GetKey(KeyCode.M) && fullScreenTimer < Time.time)
		{
			fullScreenTimer = Time.time + 2.0f;
			Screen.fullScreen = !Screen.fullScreen;
		}
		else if (input.getKey(KI_Keys.mouseLock) && fullScreenTimer < Time.time)
		{
			fullScreenTimer = Time.time + 0.5f;
			mouseLocked = !mouseLocked;
			if (mouseLocked == false)
			{
				mo.showMouse(true);
			}
			else {
				mo.showMouse(false);
			}
			
			// Saved as 1 or 0 so that Awake restores the lock state on the next run.
			PlayerPrefs.SetInt("MouseLocked", (mouseLocked)?1:0);
		}
	}
}
