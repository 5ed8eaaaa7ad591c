/*
 * Drives the pointer and the on-screen HUD for a Unity scene. Each Update raycasts from the mouse
 * at most every 0.2 s to find the object under the cursor, reshades that object as a highlight,
 * picks a cursor texture by tag and distance, and routes action-key presses to the object by tag
 * through SendMessage. OnGUI then draws, in order: the maps, the target name box, the play bar,
 * every open window in winFocus order, the transient layers, the HUD, and finally the software
 * cursor and tooltip in handleMouse. Window state is held in the parallel arrays drawWins,
 * winRects and winFuncs, indexed by KE_WINDS. The last entry of winFocus is the window with focus.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public partial class MouseOver3D : MonoBehaviour {

    /// <summary>
    /// The order of these values matters: curLang is an index into fonts, fonts_small, fontSizes
    /// and every *_tooltip array, getLangString maps 0 to 11 in this same order, and the localized
    /// getters compare against these values, so a new language must be added at the same position
    /// everywhere.
    /// </summary>
    public enum KE_LANG
    {
        ENGLISH,
        CHINESE,
        DUTCH,
        FRENCH,
        GERMAN,
        GREEK,
        ITALIAN,
        JAPANESE,
        KOREAN,
        PORTUGUESE,
        RUSSIAN,
        SPANISH,
    };
    /// <summary>
    /// Public so the inspector or langWindow can change it; Update compares it with curLang each
    /// frame and, when they differ, refreshes the GUI fonts and informs the select and quest-log
    /// components.
    /// </summary>
    public KE_LANG currentLanguage;

    /// <summary>
    /// Each value is an index into drawWins, winRects and winFuncs and an entry in the winFocus
    /// draw order; MAXWINDOWIDS is the count (13) and gives MaxWins its value, so new windows go
    /// before it.
    /// </summary>
    public enum KE_WINDS
    {
        OPTIONS,
        EMOTES,
        ICONBAR,
        INVENTORY,
        POPUP,
        STATS,
        PAPERDOLL,
        COH,
        SLOTABLES,
        MOVIE,
        QUEST,
        KARA,
        QUESTLOG,
        MAXWINDOWIDS,
    };

	
	/// <summary>
	/// Game act seen when the quest window was last opened; -1 means not yet recorded. drawHud
	/// flashes the quest icon while it differs from the current act.
	/// </summary>
	private int lastAct = -1;

    /// <summary>
    /// Strike effect animation state: setStrikeFX sets strikeFX to the strike number and
    /// strikeFXPos to 0, OnGUI shows frame strikeFX*3 + strikeFXPos and advances every 0.04 s, and
    /// strikeFXPos of -1 means idle, so strikeFXs is laid out in groups of three frames per strike.
    /// </summary>
    private float strikeFXTimer = 0f;
    private int strikeFX = 0;
    private int strikeFXPos = -1;
    public Texture2D[] strikeFXs = null;

    /// <summary>
    /// Set through setNoDraw; while true OnGUI draws only the window layers after a one-second
    /// delay, and isWindowOpen reports true, which stops world mouse-over in Update.
    /// </summary>
    private bool noDraw = false;

    public Texture2D mapHUD;
	
	public Texture2D tmpMouseOverTex = null;
	
	public Texture2D na_indemo = null;

    public AudioClip heartbeat = null;
	
	public Shader toonOutLine = null;
	public Shader toonDoorOutLine = null;
	public Shader toonTransparentCutOutShader = null;
	public Shader toonTransparentShader = null;
	public Cubemap toonOutLineCube = null;
	
	public Shader InvToonTransparentCutOutShader = null;
	public Shader InvToonTransparentShader = null;
	public Shader InvToonOutLine = null;
	
	/// <summary>
	/// Highlight colours picked by getColor and chooseMouseCursor; a colour with alpha 0 is treated
	/// like Color.clear and makes its tag group non-interactive for the cursor logic.
	/// </summary>
	public Color use = Color.green;
	public Color noUse = Color.red;
	public Color breakAble = Color.yellow;
	public Color NPC = Color.white;
	public Color danger = Color.red;
	public Color friendly = Color.blue;
	public Color tomeClr = Color.blue;
    public Color special = Color.yellow;
    public Color QuantityColour = Color.white;
    public Color KeyBindColour = Color.white;
	
	public GUISkin GuiSkin;
    public GUISkin DefaultGuiSkin;

    public Font KeyBindFont;
    public Font PlayGuiQTYBindFont;

    public Texture2D hudHelp;
    public Texture2D hudHelp_over;

    public Texture2D[] hudInfoOverlay = null;
    /// <summary>
    /// One toggle per hudInfoOverlay entry: index 0 is flipped by the help button on the player HUD
    /// and index 1 by the help button on the play bar; drawOverLay shows an overlay only while its
    /// toggle is true.
    /// </summary>
    bool[] hudInfoBool = null;
	
	/// <summary>
	/// Each bar array has three entries indexed by the character id passed to the setters; values
	/// are fractions in 0..1 used as fill percentages by drawHud.
	/// </summary>
	private float[] stamLevel = new float[3] {0f, 0, 0};
	private float[] manaLevel = new float[3] {0f, 0, 0};
	private float[] healthLevel = new float[3] {0f, 0, 0};

    private float[] hungerLevel = new float[3] { 0f, 0, 0 };

    public Texture2D player_gui;
    public Texture2D[] strikes = null, strikes_over = null, foods = null, foods_over = null, foods_empty = null, potions = null, potions_over = null, potions_empty = null, spells = null, spells_over = null, spells_empty = null, skribes = null, skribes_over = null, skribes_empty = null;
    public Texture2D powers_over;
    public Texture2D targetSelectBox = null;
    public TextAsset[] level_tooltip = null;

    /// <summary>
    /// State of one play-bar slot: qty 0 draws img_empty, any qty above -1 also prints an "xN"
    /// count, and isAKey chooses whether a click fires the bound key or uses the inventory item
    /// named after img.
    /// </summary>
    struct playguibuttons_s
    {
        public Texture2D img;
        public Texture2D img_over;
        public Texture2D img_empty;
        public int qty;
        public bool isAKey;
        public IxleniaInput.KI_Keys key;
        public bool mouseIsOver;
    };
    /// <summary>
    /// Created with twelve entries in loadPlayGUIConfig; slot i is triggered by key enum value 27 +
    /// i, so the twelve slot keys must be consecutive in IxleniaInput.KI_Keys.
    /// </summary>
    playguibuttons_s[] PlayGUIButtons = null;

    public Texture2D hud_white = null;
    public Texture2D hud_bg = null;
    public Texture2D health = null, mana = null, stam = null;
    public Texture2D hunger_fill = null, hunger_glow = null;
    public TextAsset[] hungry_tooltip = null;

    public Texture2D hungry = null;
    public Texture2D hungry_over = null;
    public TextAsset[] emote_tooltip = null;

    public Texture2D emote = null;
    public Texture2D emote_over = null;
    public TextAsset[] menu_tooltip = null;

    public Texture2D menu = null;
    public Texture2D menu_over = null;

    public Texture2D hud_offline = null;
    public Texture2D hud_online = null;
    public Texture2D hud_chat = null;
    public Texture2D hud_quest = null;
    public Texture2D hud_quest_over = null;
    public Texture2D[] hud_quest_flashers = null;

    public TextAsset[] peace_tooltip = null, combat_tooltip = null;
    public Texture2D peace = null, peace_over = null;
    public Texture2D combat = null, combat_over = null;

    public Texture2D footsteps_on, footsteps_off;

    public Texture2D hud_walk = null, hud_walk_over = null;
    public Texture2D hud_run = null, hud_run_over = null;

    public Texture2D[] deathGlow = null;
    public Texture2D[] leaves = null, leaves_glow = null;
    public Texture2D[] numbers = null;
    public Texture2D lvlUp = null, lvlUpOn = null;
    public Texture2D henchie_bar = null;
    public Texture2D crown_on = null, crown_off = null;

    public Texture2D hud_white_s = null;
    public Texture2D hud_bg_s = null, hud_team_s = null, hud_border_s = null;
    public Texture2D health_s = null, mana_s = null, stam_s = null;
    public Texture2D[] leaves_s = null, leaves_glow_s = null;
    public Texture2D[] numbers_s = null;
    public Texture2D hunger_fill_s = null, hunger_glow_s = null;

    public TextAsset[] close_tooltip = null;
    public Texture2D close = null;
    public Texture2D dialog_top = null;
    public Texture2D dialog_mid = null;
    public Texture2D dialog_btm = null;

    public Texture2D[] dlg_tops = null;
    public Texture2D[] dlg_mids = null;
    public Texture2D[] dlg_btms = null;
    public Texture2D[] dlg_dec = null;

    public TextAsset[] walk_tooltip = null;
    public Texture2D walk = null;
    public Texture2D walk_over = null;

    public TextAsset[] run_tooltip = null;
    public Texture2D run = null;
    public Texture2D run_over = null;

    public TextAsset[] tome_tooltip = null;
    public Texture2D tome = null;
    public Texture2D tome_over = null;

    public TextAsset[] charSheet_tooltip = null;
    public Texture2D charSheet = null;
    public Texture2D charSheet_over = null;

    public TextAsset[] kara_tooltip = null;
    public Texture2D kara = null;
    public Texture2D kara_over = null;

    public TextAsset[] inventory_tooltip = null;
    public Texture2D inventory = null;
    public Texture2D inventory_over = null;

    public TextAsset[] quest_tooltip = null;
    public Texture2D quest = null;
    public Texture2D quest_over = null;

    public TextAsset[] option_tooltip = null;
    public Texture2D option = null;
    public Texture2D option_over = null;

    public TextAsset[] help_tooltip = null;
    public Texture2D help = null;
    public Texture2D help_over = null;

    public TextAsset[] quit_tooltip = null;
    public Texture2D quit = null;
    public Texture2D quit_over = null;

    public TextAsset[] chairsit = null, floorsit = null, ledgesit = null, sofasit = null;


    /// <summary>
    /// Texture drawn by handleMouse as the software cursor; reset to defaultCursor by
    /// resetMouseOver and replaced by chooseMouseCursor, drawHud_group and setMouseCursor.
    /// </summary>
    Texture2D mouseCursor;
    public Texture2D defaultCursor = null;
    public Texture2D talkCursor = null;
    public Texture2D lookatCursor = null;
    public Texture2D pickupCursor = null;
    public Texture2D magicECursor = null;
    public Texture2D magicFCursor = null;
	
	public Texture2D combatmagicCursor = null;
	
    public Texture2D stylusCursor = null;
    /// <summary>
    /// Drawn cursor edge in pixels: 32 normally, raised to 64 only while the stylus cursor is shown
    /// over the quest log.
    /// </summary>
    int cursorSize = 32;

    /// <summary>
    /// World point the ray hit on the hovered object; Vector3.zero means unknown, and Update then
    /// falls back to the object's position when measuring distance.
    /// </summary>
    Vector3 mouseOverPoint = Vector3.zero;
    bool cursorIsVisible = true;

    /// <summary>
    /// Next time a mouse raycast is allowed; Update pushes it 0.2 s ahead after each cast, so the
    /// world is probed at most five times a second.
    /// </summary>
    float lastHitTime;

    /// <summary>
    /// Debounce for world actions: after one action-button dispatch, further presses are ignored
    /// for 0.5 s.
    /// </summary>
    float lastActionButtonTimer = 0f;

    IxleniaCamera cam = null;
    mapTexture map = null;
	
	Transform mouseOverObj = null;
	pickup mouseOverPickup = null;
    Transform ixlenia = null;
    IxleniaControls kc = null;
    IxleniaAttack ka = null;
    IxleniaSelect ks = null;
    TextureTracker tt = null;
    IxleniaDialogWindow kdw = null;
    httpQuest httpQ = null;

    string toolTipString,XPTipString;
    Rect toolTipRect;
    string targetSelectString = null, targetSelectENGString = null;
    GUIStyle targetSelectGUI;
    GUIStyle toolTipGUI;
    GUIStyle EmoteGS;
    /// <summary>
    /// Ping-pong frame index and direction for the death glow animation in drawDeath; deadGlowTimer
    /// of 0 marks the animation as stopped.
    /// </summary>
    int deadPos = 0;
    bool deadPosUp = true;
    float deadGlowTimer = 0f;
    Inventory inv = null;
    slots Slots = null;
    /// <summary>
    /// Choose what drawStats shows: isNetPlayer above -1 wins, then isHenchie, otherwise the stats
    /// for statsID.
    /// </summary>
    int statsID = 0;
    bool isHenchie = false;
    int isNetPlayer = -1;
    int inventoryID = 0;

    /// <summary>
    /// Count of window slots, 13; setWinFocus relies on winFocus having exactly this many entries.
    /// </summary>
    int MaxWins = (int)KE_WINDS.MAXWINDOWIDS;
    bool[] drawWins;
    Rect[] winRects;
    /// <summary>
    /// Draw order of all window ids, back to front; OnGUI draws them in this order so the last one
    /// is on top, and that last one is the only window drawn with focus.
    /// </summary>
    int[] winFocus;

    bool navMapOnOff = true;
    bool worldOnOff = false;
    worldMapGUI wMapGUI = null;
    /// <summary>
    /// Screen rectangle of the play bar; isOverPlayGUI tests the mouse against it and OnGUI uses it
    /// as the group origin for the play-bar buttons.
    /// </summary>
    Rect pgRect;
    /// <summary>
    /// OnGUI draws the dialog component only once Time.time is past this value.
    /// </summary>
    float drawKDW = 0f;
    /// <summary>
    /// While false, OnGUI draws only the options window, which OptionWindow turns into the language
    /// list, and window close buttons are hidden until a language is picked.
    /// </summary>
    bool hasLanguageID = true;
    bool footStepState = true;

    /// <summary>
    /// Frame stamps that make the avatar cameras render at most on later OnGUI passes of a frame:
    /// the first pass in a frame only records the frame number, and a later pass that finds the
    /// number equal renders.
    /// </summary>
    int lastDrawHudFrame = -1;
    int lastDrawHud_sFrame = -1;
    /// <summary>
    /// Stamped near the end of each full OnGUI pass; drawHud_group renders a head camera only when
    /// this equals the current frame, that is after one full pass has already run in it.
    /// </summary>
    int lastDrawHud_groupFrame = -1;

    /// <summary>
    /// Snapshot of one hovered renderer: mats holds fresh copies of its original materials so
    /// clearMouseOverInfo can copy the shader and properties back after the highlight shaders were
    /// swapped in.
    /// </summary>
    struct mouseInfo_s
    {
        public MeshRenderer mr;
        public Material[] mats;
    }
    mouseInfo_s[] MouseOverInfo = null;

    /// <summary>
    /// Set by doMouseOverHighLite; while true Update neither raycasts nor clears the hover when a
    /// window is open, so an externally forced highlight stays put.
    /// </summary>
    bool overRideHighLite = false;
    bool flasherGoDown = false;
    float flashItTimer = 0f;
    /// <summary>
    /// Ping-pong index into hud_quest_flashers, stepped every 0.25 s; flasherGoDown holds the
    /// direction and flashItTimer the next step time.
    /// </summary>
    int flasherPos = 0;
    float levelUpTimer = 0f;
    bool levelUpFlasher = false;

    /// <summary>
    /// Next time the hunger glow toggles; drawPlayerHunger is the current on/off phase.
    /// </summary>
    float hungerFlashTimer = 0f;
    bool drawPlayerHunger = false;
    float lastHeartBeatTime = 0f;

    bool showLifePopup = false;
	
	float lastStatTimer_s = 0f;

    /// <summary>
    /// Records that drawHud_group switched the cursor to the pickup hand, so its next call puts the
    /// default cursor back before testing the hover again.
    /// </summary>
    bool mousePickUpHand = false;

    /// <summary>
    /// Play-bar slot text under the mouse; OnGUI copies it into targetSelectString when nothing
    /// else has set a target name.
    /// </summary>
    string playGUIMouseOver = null;

    /// <summary>
    /// While the HUD is hidden, OnGUI waits until this time (one second after it was first set)
    /// before drawing window layers; 0 means not started.
    /// </summary>
    float mainMenuDelay = 0f;

    /// <summary>
    /// True while some popup reports itself open through guiWindowPopup; isWindowOpen treats it
    /// like an open window.
    /// </summary>
    bool guiWindowPopupInUse = false;

    bool showLang = false, showKeys = false;

    webQuest wq = null;
    public delegate void FooCallbackType(Rect rpos, bool hasFocus);
    /// <summary>
    /// Draw callback for each window slot; startPopup replaces the POPUP entry and stopPopup clears
    /// it.
    /// </summary>
    FooCallbackType[] winFuncs = null;

    bool showGraphics = true;

    /// <summary>
    /// Frame in which the quest log last acted on a click, so one press is handled once even though
    /// OnGUI runs several passes per frame.
    /// </summary>
    int lastDrawQuestFrame = -1;

    Vector2 dragPos = Vector2.zero;
    Vector2 dragMPos = Vector2.zero;
    /// <summary>
    /// -1 when no window is being dragged; OnGUI only changes focus on a click while this is -1.
    /// </summary>
    int winIDDragging = -1;
    bool winIsDragging = false;

    /// <summary>
    /// A transient window drawn by drawWindowLayers. register must be set again each frame or
    /// cleanUpLayers drops the layer in LateUpdate, and creationFrame holds off the first draw
    /// until a later frame.
    /// </summary>
    struct layer_s
    {
        public FooCallbackType func;
        public bool register;
        public int winID;
        public bool drawWin;
        public Rect winRect;
        public TextAsset title;
        public bool hasFocus;
        public bool drawClose;
        public int creationFrame;
    }
    layer_s[] layers = null;

    float focusTimer = 0f;
    /// <summary>
    /// Pending focus targets; addToFocus appends a callback only if it is not already listed.
    /// </summary>
    System.Collections.ArrayList newFocusTo = new System.Collections.ArrayList();

    /// <summary>
    /// Counter that addLayer hands out as the winID of each new layer and then increments, so every
    /// layer gets a different id.
    /// </summary>
    int winIDCount = 0;

    /// <summary>
    /// Shared debounce for all KOButton calls: after one returns true, every KOButton returns false
    /// for the next 0.1 s.
    /// </summary>
    float upButtonTimer = 0f;
    
    MovieTexture movTex = null;
    Texture2D movTexGfx = null;
    playVideoTexture playVidTex = null;
    public Texture play,play_down, quit_color,quit_color_down;

    /// <summary>
    /// Cached copy of currentLanguage used as the index for every localized lookup; Update re-syncs
    /// it when currentLanguage changes.
    /// </summary>
    int curLang = 0;

    /// <summary>
    /// Indexed by language id in KE_LANG order; fonts_small and fontSizes follow the same index.
    /// </summary>
    public Font[] fonts = null;
    public Vector2[] fontSizes = null;
    public Font[] fonts_small = null;
	
	public GUIStyle getToolTipStyle()
	{
		return toolTipGUI;
	}

    /// <summary>
    /// Closing the world map also tells the world map GUI to close; opening only sets the flag, and
    /// drawWorldMap does the drawing.
    /// </summary>
    public void setWorldMap(bool inBool)
    {
        worldOnOff = inBool;
        if ((!worldOnOff) && (wMapGUI))
            wMapGUI.closeIt();
    }

    public void setMap(bool On)
    {
        navMapOnOff = On;
    }
    public bool getMap()
    {
        return navMapOnOff;
    }
    /// <summary>
    /// Schedules a check ten seconds later that turns the navigation map back on if it is still
    /// off; if it was switched on meanwhile nothing changes.
    /// </summary>
    public void resetMap()
    {
        StartCoroutine(toggleMap());
    }
    IEnumerator toggleMap()
    {
        yield return new WaitForSeconds(10f);
        if (!getMap())
            setMap(true);
    }
    /// <summary>
    /// Moves id to the end of winFocus, giving it focus, while keeping every other id in its
    /// relative order. Example: [0,1,2,3,...,12] with id 3 becomes [0,1,2,4,...,12,3]. id should
    /// appear exactly once; if it is absent, all 13 old entries are copied back and the old last
    /// entry overwrites id at the end, so focus does not change.
    /// </summary>
    public void setWinFocus(int id)
    {
        int[] temp = new int[MaxWins];
        int i, c = 0;
        for (i = 0; i < MaxWins; i++)
            temp[i] = winFocus[i];

        // The focused id is written first and the copy loop skips it, so the remaining twelve ids
        // fill positions 0 to 11 without touching the last slot.
        winFocus[MaxWins-1] = id;
        for (i = 0; i < MaxWins; i++)
        {
            if (temp[i] == winFocus[MaxWins - 1])
                continue;

            winFocus[c] = temp[i];
            c++;
        }
        // While the popup is shown it must stay on top: any focus change to another window is
        // followed by a second call that moves POPUP back to the end, and that call ends the
        // recursion because POPUP is then last.
        if ((drawWins[(int)KE_WINDS.POPUP]) && (winFocus[MaxWins - 1] != (int)KE_WINDS.POPUP))
            setWinFocus((int)KE_WINDS.POPUP);
    }

    public void setDrawWin(int id, bool inBool)
    {
        drawWins[id]= inBool;
    }

    public bool getDrawWin(int id)
    {
        return drawWins[id];
    }

    /// <summary>
    /// Installs the popup callback before focusing and showing it, so the POPUP slot already has a
    /// draw function when OnGUI next reaches it.
    /// </summary>
    public void startPopup(FooCallbackType inFunc)
    {
        winFuncs[(int)KE_WINDS.POPUP] = inFunc;
        setWinFocus((int)KE_WINDS.POPUP);
        drawWins[(int)KE_WINDS.POPUP] = true;
    }
    public void stopPopup()
    {
        // The outgoing callback is handed to setDrawWins before the slot is cleared, matching what
        // OnGUI does with the callback of every hidden window.
        setDrawWins(winFuncs[(int)KE_WINDS.POPUP]);
        winFuncs[(int)KE_WINDS.POPUP] = null;
        drawWins[(int)KE_WINDS.POPUP] = false;
    }
    /// <summary>
    /// PlayerPrefs.GetInt returns 0 for a missing key, so an unset preference reads as false; only
    /// a stored 1 reads as true.
    /// </summary>
    private bool pref_GetBool(string inName)
    {
        int tmp = PlayerPrefs.GetInt(inName);
        bool outBool = (tmp == 1) ? true : false;
        return outBool;
    }

    /// <summary>
    /// Stores the flag as 1 or 0 so pref_GetBool can read it back.
    /// </summary>
    private void pref_Set(string inName,bool inBool)
    {
        PlayerPrefs.SetInt(inName, (inBool) ? 1 : 0);
    }

    public bool getFootStepState()
    {
        return footStepState;
    }
    /// <summary>
    /// Clears pending axis input and unlocks the hardware cursor when the component is disabled, so
    /// the cursor is not left locked.
    /// </summary>
    void OnDisable()
    {
        Input.ResetInputAxes();
        Screen.lockCursor = false;

    }
    /// <summary>
    /// Also makes the hardware cursor visible again, since handleMouse hides it while drawing its
    /// own.
    /// </summary>
    void OnApplicationQuit()
    {
        Screen.showCursor = true;
        Input.ResetInputAxes();
        Screen.lockCursor = false;
    }
    public bool isMouseOver()
    {
        if (mouseOverObj!=null)
            return true;
        return false;
    }
    /// <summary>
    /// Forces the hover highlight on or off using the use colour and sets overRideHighLite so
    /// Update stops replacing it; when turning it on, the materials of the first MeshRenderer found
    /// under the object are then tinted white, including the _IlluminCol property where the shader
    /// has one.
    /// </summary>
    public void doMouseOverHighLite(bool inBool)
    {
        if (mouseOverObj != null)
        {
            highLightMouseOver(inBool,use,false);
            overRideHighLite = inBool;

            if (inBool)
            {
                // Renderer.materials returns per-renderer material instances, so these colour
                // changes affect only this object and are undone when clearMouseOverInfo copies
                // the saved properties back.
                MeshRenderer mr = (MeshRenderer)mouseOverObj.GetComponentInChildren(typeof(MeshRenderer));
                for (int j = 0; j < mr.materials.Length; j++)
                {
                    mr.materials[j].color = Color.white;
                    if (mr.materials[j].HasProperty("_IlluminCol"))
                        mr.materials[j].SetColor("_IlluminCol", Color.white);
                }
            }
        }
    }

    /// <summary>
    /// Makes obj the hovered object unless it already is, and attaches a RotateObject so it spins
    /// while hovered; resetMouseOver later removes that component and restores the rotation when
    /// the inventory is showing.
    /// </summary>
    public void doMouseOverObj(Transform obj)
    {
        if (mouseOverObj != obj)
        {
            resetMouseOver();
            mouseOverObj = obj;
            mouseOverPickup = (pickup)mouseOverObj.GetComponentInChildren(typeof(pickup));
            // Objects not tagged item whose lowercase names contain "bracer" or "ear" become the
            // hovered object but are not spun.
            if (!mouseOverObj.gameObject.tag.Equals("item"))
            {
                if((mouseOverObj.gameObject.name.ToLower().IndexOf("bracer")>-1)||(mouseOverObj.gameObject.name.ToLower().IndexOf("ear")>-1))
                    return;
            }
            // karajule objects never spin; krajule objects spin about z and all others about y.
            if ((obj != null) && (!mouseOverObj.gameObject.tag.ToLower().Equals("karajule")))
            {
                RotateObject ro = (RotateObject)obj.gameObject.AddComponent(typeof(RotateObject));
                if (mouseOverObj.gameObject.tag.ToLower().Equals("krajule"))
                    ro.rot.z = 1.0f;
                else
                    ro.rot.y = 1.0f;
            }
        }
    }
    /// <summary>
    /// Swaps every material under obj to the inventory toon shader matching its current kind and
    /// shades it gray with the outline cube; does nothing when the texture tracker is missing or
    /// shaders are off, and skips objects whose name contains "krajules".
    /// </summary>
    public void replaceInvShader(GameObject obj)
    {
        if ((obj != null) && (tt != null) && (tt.useShaders()))
        {
            if (obj.name.IndexOf("krajules") > -1)
                return;
            foreach (MeshRenderer mr in obj.GetComponentsInChildren(typeof(MeshRenderer)))
            {
                for (int j = 0; j < mr.materials.Length; j++)
                {
                    // "cutout" is tested before "transparent", so a transparent cutout shader gets
                    // the cutout variant; any other shader gets the opaque outline variant.
                    if (mr.materials[j].shader.name.ToLower().IndexOf("cutout") > -1)
                        mr.materials[j].shader = InvToonTransparentCutOutShader;
                    else if (mr.materials[j].shader.name.ToLower().IndexOf("transparent") > -1)
                        mr.materials[j].shader = InvToonTransparentShader;
                    else
                        mr.materials[j].shader = InvToonOutLine;
                    mr.materials[j].SetTexture("_ToonShade", toonOutLineCube);
                    mr.materials[j].color = Color.gray;
                }
            }
        }

    }
    /// <summary>
    /// Undoes a highlight by copying the shader and all properties from each saved copy back onto
    /// the live material; pairs where either side is null are skipped.
    /// </summary>
    void clearMouseOverInfo()
    {
        if (MouseOverInfo != null)
        {
            for (int i = 0; i < MouseOverInfo.Length; i++)
            {
                if (MouseOverInfo[i].mr != null)
                {
                    for (int j = 0; j < MouseOverInfo[i].mr.materials.Length; j++)
                    {
                        if ((MouseOverInfo[i].mr.materials[j] == null) || (MouseOverInfo[i].mats[j] == null))
                            continue;

                        MouseOverInfo[i].mr.materials[j].shader = MouseOverInfo[i].mats[j].shader;
                        MouseOverInfo[i].mr.materials[j].CopyPropertiesFromMaterial(MouseOverInfo[i].mats[j]);
                    }
                }
            }
            // Asks the texture tracker to drop what was registered under this component's game
            // object, including the snapshot materials added in highLightMouseOver.
            if (tt)
                tt.removeTexture(gameObject, true);
            // Clearing the snapshot makes a second call a no-op, which matters because
            // highLightMouseOver calls this both when turning off and before every new snapshot.
            MouseOverInfo = null;
        }
    }
    /// <summary>
    /// Turns the highlight on (inBool true) or off for mouseOverObj. Turning on restores any
    /// earlier highlight, snapshots every child MeshRenderer's materials, then swaps each enabled
    /// renderer's materials to an outline or vertex-lit highlight shader tinted with clr; isKrajule
    /// also replaces the main texture with tmpMouseOverTex. Turning off only restores the snapshot.
    /// </summary>
    void highLightMouseOver(bool inBool, Color clr,bool isKrajule)
    {
        // Transform.Find looks at direct children by name, so an object with a child called
        // sparkle or sparkle(Clone) is never highlighted or restored here.
        if ((mouseOverObj.transform.Find("sparkle(Clone)"))||(mouseOverObj.transform.Find("sparkle")))
            return;
        ColourEngine bce;
        bce = (ColourEngine)mouseOverObj.GetComponent(typeof(ColourEngine));
        if (bce)
        {
            // A ColourEngine that is still working or has not yet run owns the materials, so the
            // highlight is left out entirely in that state.
            if ((bce.IsWorking()) || (!bce.HasRun()))
                return;
        }
		
        if (!inBool)
            clearMouseOverInfo();

        Component[] kidold = mouseOverObj.GetComponentsInChildren(typeof(MeshRenderer));
        if (kidold.Length > 0)
        {
            if (inBool)
            {
                // Restoring first keeps the snapshot an image of the original materials rather
                // than of an earlier highlight.
                clearMouseOverInfo();
                MouseOverInfo = new mouseInfo_s[kidold.Length];
                for (int i = 0; i < kidold.Length; i++)
                {
                    MouseOverInfo[i].mr = (MeshRenderer)kidold[i];
                    MouseOverInfo[i].mats = new Material[MouseOverInfo[i].mr.materials.Length];

                    for (int j = 0; j < MouseOverInfo[i].mr.materials.Length; j++)
                    {
                        // Each copy is built from the original shader plus copied properties and
                        // named mouseOverBK; the cleanUpMouseOverBK coroutine later asks the
                        // texture tracker to destroy these copies.
                        MouseOverInfo[i].mats[j] = new Material(MouseOverInfo[i].mr.materials[j].shader);
                        MouseOverInfo[i].mats[j].CopyPropertiesFromMaterial(MouseOverInfo[i].mr.materials[j]);
                        MouseOverInfo[i].mats[j].name = "mouseOverBK";
                        if (tt)
                            tt.addMaterial(gameObject, MouseOverInfo[i].mats[j]);

                    }
                    for (int k = 0; k < MouseOverInfo[i].mr.materials.Length; k++)
                    {
                        // Disabled renderers are snapshotted and restored but never reshaded.
                        if (!MouseOverInfo[i].mr.enabled)
                            continue;
                        // Toon outline path: taken only when the outline shader is assigned, the
                        // texture tracker allows shaders, and the material is not a particle
                        // shader. The replacement keeps the material's kind (cutout, transparent,
                        // door, opaque) and switches to the inventory variant when the current
                        // shader name contains "inventory".
                        if ((toonOutLine != null)&&(tt.useShaders())&&(MouseOverInfo[i].mr.materials[k].shader.name.ToLower().IndexOf("particles") == -1))
                        {
                            if (isKrajule)
                                MouseOverInfo[i].mr.materials[k].mainTexture = tmpMouseOverTex;


                            // Cutout is tested before transparent, so a transparent cutout
                            // material gets a cutout outline shader; the door tag only matters for
                            // opaque materials.
                            if (MouseOverInfo[i].mr.materials[k].shader.name.ToLower().IndexOf("cutout") > -1)
                            {
                                if (MouseOverInfo[i].mr.materials[k].shader.name.ToLower().IndexOf("inventory") > -1)
                                {
                                    MouseOverInfo[i].mr.materials[k].shader = InvToonTransparentCutOutShader;
                                }
                                else
                                {
                                    MouseOverInfo[i].mr.materials[k].shader = toonTransparentCutOutShader;
                                }
                            }
                            else if (MouseOverInfo[i].mr.materials[k].shader.name.ToLower().IndexOf("transparent") > -1)
                            {
                                if (MouseOverInfo[i].mr.materials[k].shader.name.ToLower().IndexOf("inventory") > -1)
                                    MouseOverInfo[i].mr.materials[k].shader = InvToonTransparentShader;
                                else
                                    MouseOverInfo[i].mr.materials[k].shader = toonTransparentShader;
                            }
                            else if (mouseOverObj.gameObject.tag.ToLower().Equals("door"))
                            {
                                MouseOverInfo[i].mr.materials[k].shader = toonDoorOutLine;
                            }
                            else
                            {
                                if (MouseOverInfo[i].mr.materials[k].shader.name.ToLower().IndexOf("inventory") > -1)
                                    MouseOverInfo[i].mr.materials[k].shader = InvToonOutLine;
                                else
                                    MouseOverInfo[i].mr.materials[k].shader = toonOutLine;
                            }
                            MouseOverInfo[i].mr.materials[k].SetTexture("_ToonShade", toonOutLineCube);
                            // This reads the name of the shader just assigned, so only the
                            // inventory variants get the 0.75 white at alpha 0.6; every other
                            // outlined material is tinted gray.
                            if (MouseOverInfo[i].mr.materials[k].shader.name.ToLower().IndexOf("inventory") > -1)
                            {
                                Color clrTmp = Color.white * 0.75f;
                                clrTmp.a = 0.6f;
                                MouseOverInfo[i].mr.materials[k].color = clrTmp;
                            }
                            else
                                MouseOverInfo[i].mr.materials[k].color = Color.gray;


                            // clr is a local copy, so the alpha of 0.5 set here carries over to
                            // later materials in this same call, including ones that take the
                            // vertex-lit path below.
                            clr.a = 0.5f;
                            MouseOverInfo[i].mr.materials[k].SetColor("_OutlineColor", clr);
                            MouseOverInfo[i].mr.materials[k].SetFloat("_Outline", 0.006f);

                            tt.addMaterial(MouseOverInfo[i].mr.gameObject, MouseOverInfo[i].mr.materials[k]);
                        }
                        else if (MouseOverInfo[i].mr.materials[k].shader.name.ToLower().IndexOf("particles") > -1)
                        {
                            Color clrTmp = Color.gray;
                            clrTmp.a = 0.3f;

                            MouseOverInfo[i].mr.materials[k].SetColor("_TintColor", clrTmp);
                        }
                        else
                        {
                            if (isKrajule)
                            {
                                MouseOverInfo[i].mr.materials[k].mainTexture = tmpMouseOverTex;
                                if (tt)
                                    tt.addMaterial(MouseOverInfo[i].mr.gameObject, MouseOverInfo[i].mr.materials[k]);
                            }

                            // Vertex-lit path, used when outlines are unavailable: the replacement
                            // shader is looked up by name and must be included in the build, or
                            // Shader.Find returns null. Transparent materials force clr to full
                            // alpha.
                            if (MouseOverInfo[i].mr.materials[k].shader.name.ToLower().IndexOf("transparent") > -1)
                            {
                                clr.a = 1f;
                                if (MouseOverInfo[i].mr.materials[k].shader.name.ToLower().IndexOf("cutout") > -1)
                                {
                                    if (MouseOverInfo[i].mr.materials[k].shader.name.ToLower().IndexOf("inventory") > -1)
                                        MouseOverInfo[i].mr.materials[k].shader =
                                            Shader.Find("Mouseover/Inventory/Transparent/Cutout/VertexLit");
                                    else
                                        MouseOverInfo[i].mr.materials[k].shader =
                                            Shader.Find("Mouseover/Transparent/Cutout/VertexLit");
                                }
                                else
                                {
                                    MouseOverInfo[i].mr.materials[k].shader =
                                            Shader.Find("Mouseover/Transparent/VertexLit");
                                }
                            }
                            else if (MouseOverInfo[i].mr.materials[k].shader.name.ToLower().IndexOf("inventory") > -1)
                            {
                                MouseOverInfo[i].mr.materials[k].shader =
                                        Shader.Find("Mouseover/Inventory/VertexLit");
                            }
                            else
                            {
                                MouseOverInfo[i].mr.materials[k].shader =
                                    Shader.Find("Mouseover/VertexLit");
                            }
                            // The same colour goes into illumination, emission and main colour so
                            // whichever the chosen shader reads shows the highlight.
                            MouseOverInfo[i].mr.materials[k].SetColor("_IlluminCol", clr);
                            MouseOverInfo[i].mr.materials[k].SetColor("_Emission", clr);
                            MouseOverInfo[i].mr.materials[k].SetColor("_Color", clr);
                        }

                    }
                }
            }
        }
    }
    /// <summary>
    /// Returns the hover state to nothing: default cursor at 32 px, dye vendor meshes hidden again,
    /// highlight removed, target name strings cleared.
    /// </summary>
    public void resetMouseOver()
    {
        cursorSize = 32;
        mouseCursor = defaultCursor;
        if (mouseOverObj)
        {
            if (mouseOverObj.gameObject.tag.ToLower().Equals("dye_vendor"))
                dyeVendor(mouseOverObj, false);

            highLightMouseOver(false,Color.white,false);
            // RotateObject is only removed, and the rotation snapped back, while the inventory is
            // showing: krajule objects to 90 degrees about x, items to 180 about y, others to
            // identity. Outside the inventory the spin component stays on the object.
            if ((inv)&&(inv.IsInvShowing()))
            {
                RotateObject ro = (RotateObject)mouseOverObj.gameObject.GetComponent(typeof(RotateObject));
                if ((ro != null)&& (!mouseOverObj.gameObject.tag.ToLower().Equals("karajule")))
                {
                    if (mouseOverObj.gameObject.tag.ToLower().Equals("krajule"))
                        mouseOverObj.transform.rotation = Quaternion.Euler(90f, 0f, 0f);
                    else if (mouseOverObj.gameObject.tag.ToLower().Equals("item"))
                        mouseOverObj.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
                    else
                        mouseOverObj.transform.rotation = Quaternion.identity;
                    Destroy(ro);
                }
            }
        }
        mouseOverObj = null;
        mouseOverPoint = Vector3.zero;
        mouseOverPickup = null;
        targetSelectString = null;
        targetSelectENGString = null;
    }

    public void setInventoryID(int id)
    {
        inventoryID = id;
    }
    /// <summary>
    /// Every ten seconds while playing and the texture tracker exists, destroys the stored
    /// highlight material copies if nothing is hovered at that moment; the loop ends once the
    /// tracker is gone.
    /// </summary>
    IEnumerator cleanUpMouseOverBK()
    {
        while ((Application.isPlaying)&&((bool)tt))
        {
            yield return new WaitForSeconds(10.0f);
            if (mouseOverObj == null)
                tt.DestroyAllMouseOverBK();
        }
    }

    /// <summary>
    /// Triggers obj for the auto-action key based on distance and facing: within 6.5 m and in front
    /// of the player it dispatches by tag, otherwise within 6.5 m it sends doPickup. Messages are
    /// sent with DontRequireReceiver, so objects without the handler ignore them.
    /// </summary>
    void doAutoActionKey(GameObject obj)
    {
        float MAX_DISTANCE = 6.5f;
        float MAX_DISTANCE2 = 1.5f;
        float MAX_DISTANCE3 = 1.6f;
        Vector3 eyeDirection = ixlenia.TransformDirection(Vector3.forward);
        Vector3 ixleniaPosition = ixlenia.position;
        // Player heights strictly between 6000 and 9999 disable the auto-action key entirely.
        if((ixleniaPosition.y>6000f)&& (ixleniaPosition.y < 9999f))
            return;

        Vector3 worldDir = obj.transform.position - ixleniaPosition;
        float hitDistance = Vector3.Distance(ixleniaPosition,obj.transform.position);
        worldDir = worldDir.normalized;
        // Dot of the facing direction with the normalized direction to obj; above 0.5 means within
        // about 60 degrees of straight ahead. Example: an object 3 m away at 45 degrees gives
        // about 0.707 and is dispatched by tag.
        float dot = Vector3.Dot(eyeDirection, worldDir);

        if (hitDistance > MAX_DISTANCE)
            return;
        // furn needs to be closer than 1.5 m and npc or netplayer closer than 1.6 m; when those
        // distance checks fail, or the tag matches no branch, control falls through to doPickup.
        if (dot > 0.5)
        {
            if (obj.tag.ToLower().Equals("door"))
            {
                obj.SendMessage("doDoor", SendMessageOptions.DontRequireReceiver);
            }
            else if (obj.tag.ToLower().Equals("chest"))
            {
                obj.SendMessage("doChest", SendMessageOptions.DontRequireReceiver);
            }
            else if (obj.tag.ToLower().Equals("gameboard"))
            {
                // Game boards and NPCs unlock the mouse after being triggered, as does the coh
                // branch below.
                obj.SendMessage("doGameBoard", SendMessageOptions.DontRequireReceiver);
                if (IxleniaInput.input.IsMouseLocked())
                {
                    IxleniaInput.input.setMouseLocked(false);
                }
            }
            else if (obj.tag.ToLower().Equals("pickable"))
            {
                obj.SendMessage("doPickup", SendMessageOptions.DontRequireReceiver);
            }
            else if (obj.tag.ToLower().Equals("offeringbowl"))
            {
                obj.SendMessage("doOffering", SendMessageOptions.DontRequireReceiver);
            }
            else if ((hitDistance < MAX_DISTANCE2) && (obj.tag.ToLower().Equals("furn")))
            {
                obj.SendMessage("doFurn", SendMessageOptions.DontRequireReceiver);
            }
            else if ((obj.tag.ToLower().Equals("tome")))
            {
                obj.SendMessage("doTome", SendMessageOptions.DontRequireReceiver);
            }
            else if ((obj.tag.ToLower().Equals("leaver")))
            {
                obj.SendMessage("doLeaver", SendMessageOptions.DontRequireReceiver);
            }
            else if ((obj.tag.ToLower().Equals("doorspawn")))
            {
                obj.SendMessage("doDoorWarp", SendMessageOptions.DontRequireReceiver);
            }
            else if ((hitDistance < MAX_DISTANCE3) && (obj.tag.ToLower().Equals("npc")))
            {
                obj.SendMessage("doNPC", SendMessageOptions.DontRequireReceiver);
                if (IxleniaInput.input.IsMouseLocked())
                {
                    IxleniaInput.input.setMouseLocked(false);
                }

            }else if ((hitDistance < MAX_DISTANCE3) && (obj.tag.ToLower().Equals("netplayer")))
                {
                     ks.httpInviteToGroup(obj);
                }
            else if (obj.tag.ToLower().Equals("coh"))
            {
                showCOH(inventoryID);
                if (IxleniaInput.input.IsMouseLocked())
                {
                    IxleniaInput.input.setMouseLocked(false);
                }
            }else if (obj.tag.ToLower().Equals("questobject"))
            {
                // Only a quest object named kara does anything: it refreshes realms and toggles
                // the KARA window, saving slot quantities and realms when that window closes.
                // Other quest objects are ignored.
                if(obj.name.ToLower().Equals("kara"))
                {
                    if (ks)
                    {
                        ks.checkRealms(inventoryID);
                        ks.loadNewIxlenia();
                    }
                    drawWins[(int)KE_WINDS.KARA]=!drawWins[(int)KE_WINDS.KARA];
                    if (drawWins[(int)KE_WINDS.KARA])
                        setWinFocus((int)KE_WINDS.KARA);
                    else
                    {
                        if(Slots)
                            Slots.updateAllSlotQty(inventoryID);
                        if (ks)
                            ks.saveRealmsToDB(inventoryID);
                    }
                }
            }
            else
            {
                obj.SendMessage("doPickup", SendMessageOptions.DontRequireReceiver);
            }
        }
        else
        {
            // Objects behind or beside the player still get doPickup when within 6.5 m.
            obj.SendMessage("doPickup", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Per-frame input and hover logic. Order matters: window layers are brought forward, the
    /// controlled character is re-resolved, hotbar, auto-action, toggles and window keys are
    /// handled, and only when no window is under the mouse does the world raycast and action
    /// dispatch run.
    /// </summary>
    void Update()
    {
        // Runs before the early returns, so layer ordering still updates during character select
        // and loading screens.
        bringToFrontLayer();
        if ((ks && ks.isInSelectMode)||(ks.LoadingScreenImage!=null))
            return;

        // When the current character changes, the controls and attack components are fetched again
        // from the new transform so later calls act on it.
        if ((ks.getCurrentIxlenia(0))
            && (ixlenia != ks.getCurrentIxlenia(0).transform))
        {
            ixlenia = ks.getCurrentIxlenia(0).transform;
            kc = (IxleniaControls)ixlenia.GetComponent(typeof(IxleniaControls));
            ka = (IxleniaAttack)ixlenia.GetComponent(typeof(IxleniaAttack));
        }
        if ((ixlenia == null) || (kc == null))
            return;
        // While the henchman is controlled, slot keys 27 to 30 fire its four strikes instead of
        // using play-bar slots.
        if (ks.henchieIsControlled)
        {
            for (int i = 0; i < 4; i++)
            {
                if (IxleniaInput.input.getButtonUp((IxleniaInput.KI_Keys)(27 + i)))
                {
                    ks.getHenchKA().setEnemyFire(true);
                    ks.getHenchKA().setEnemyStrike(i);
                }
            }
        }
        else
        {
            // Slots with no image are ignored; for the rest, slot i answers to key 27 + i.
            for (int i = 0; i < PlayGUIButtons.Length; i++)
            {
                if (PlayGUIButtons[i].img == null)
                    continue;
                if (IxleniaInput.input.getButtonUp((IxleniaInput.KI_Keys)(27 + i)))
                {
                    if (PlayGUIButtons[i].isAKey)
                        IxleniaInput.input.setClicked(PlayGUIButtons[i].key);
                    else
                        Slots.useItem(0, PlayGUIButtons[i].img.name, PlayGUIButtons[i].qty);
                }
            }
        }

        if (IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.autoActionKey))
        {

            // Tags are scanned in this fixed order and every object with each tag is checked, so
            // one press can trigger several objects. FindGameObjectsWithTag throws for a tag not
            // defined in the project, so each name here must exist in the tag list.
            for (int i = 0; i < 20; i++)
            {
                string lookStr = "";
                switch (i)
                {
                    case 0:
                        lookStr = "questObject";
                        break;
                    case 1:
                        lookStr = "scribes";
                        break;
                    case 2:
                        lookStr = "portkey";
                        break;
                    case 3:
                        lookStr = "food";
                        break;
                    case 4:
                        lookStr = "item";
                        break;
                    case 5:
                        lookStr = "karajule";
                        break;
                    case 6:
                        lookStr = "potion";
                        break;
                    case 7:
                        lookStr = "krajule";
                        break;
                    case 8:
                        lookStr = "door";
                        break;
                    case 9:
                        lookStr = "chest";
                        break;
                    case 10:
                        lookStr = "GameBoard";
                        break;
                    case 11:
                        lookStr = "pickable";
                        break;
                    case 12:
                        lookStr = "offeringBowl";
                        break;
                    case 13:
                        lookStr = "furn";
                        break;
                    case 14:
                        lookStr = "tome";
                        break;
                    case 15:
                        lookStr = "leaver";
                        break;
                    case 16:
                        lookStr = "doorSpawn";
                        break;
                    case 17:
                        lookStr = "NPC";
                        break;
                    case 18:
                        lookStr="netPlayer";
                        break;
                    case 19:
                        lookStr = "coh";
                        break;
                    default:
                        lookStr = "";
                        break;
                }
                if (lookStr.Length == 0)
                    continue;

                GameObject[] gos = GameObject.FindGameObjectsWithTag(lookStr);

                if ((gos != null) && (gos.Length > 0))
                {
                    for (int j = 0; j < gos.Length; j++)
                    {
                        doAutoActionKey(gos[j]);
                    }
                }
            }

        }
        if (IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.henchieToggle))
        {
            ks.henchieIsControlled = !ks.henchieIsControlled;
        }
        if (IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.navMapOnOff))
        {
            navMapOnOff = !navMapOnOff;
        }
        if (((!ks.isDemoMode) && (!ks.isTutorial)) && (IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.worldMapOnOff)))
        {
            setWorldMap(!worldOnOff);
            lastAct = ks.gameAct;
        }

        // currentLanguage changed since the last frame (inspector or language window): re-index
        // the fonts, pass the id on, and refresh the quest log map info if that object exists.
        if (curLang != (int)currentLanguage)
        {
            curLang = (int)this.currentLanguage;
            this.toolTipGUI.font = fonts[curLang];
            this.EmoteGS.font = fonts_small[curLang];
            this.targetSelectGUI.font = fonts[curLang];
            if (ks)
                ks.setLanguageID((int)this.currentLanguage);

            if (GameObject.Find("_QuestLog"))
            {
                QuestLog ql = (QuestLog)GameObject.Find("_QuestLog").GetComponent(typeof(QuestLog));

                if (ql)
                    ql.setMapInfo();
            }
		}

        // Inventory, icon bar, character sheet, quest, paper doll and portrait handling are
        // skipped in demo mode.
        if (!ks.isDemoMode) 
        {

            if ((inv) && (IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.Inventory)))
            {
                inv.toggleInventory(inventoryID);
                if (tt)
                    tt.removeTexture(gameObject, true);
            }
            // The close-chat key toggles the icon bar, but only while the chat window is closed.
            if ((IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.CloseChat)) && (!ks.IsChatWinOpen()))
            {
                drawWins[(int)KE_WINDS.ICONBAR] = !drawWins[(int)KE_WINDS.ICONBAR];
                if (drawWins[(int)KE_WINDS.ICONBAR])
                    setWinFocus((int)KE_WINDS.ICONBAR);
            }

            if (IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.characterSheet))
            {
                drawWins[(int)KE_WINDS.STATS] = !drawWins[(int)KE_WINDS.STATS];
                if (drawWins[(int)KE_WINDS.STATS])
                {
                    setWinFocus((int)KE_WINDS.STATS);
                    statsID = 0;
                    isHenchie = false;
                    isNetPlayer = -1;
                }
            }

            if (IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.videoLog))
            {
                lastAct = ks.gameAct;
                // Tutorial and demo-story mode use the QUEST window; otherwise the key toggles
                // QUESTLOG. Opening focuses the window and recalculates its layout; closing
                // removes its textures.
                if ((ks.isTutorial) || (ks.webQuestIsDemoStoryMode))
                    drawWins[(int)KE_WINDS.QUEST] = !drawWins[(int)KE_WINDS.QUEST];
                else
                    drawWins[(int)KE_WINDS.QUESTLOG] = !drawWins[(int)KE_WINDS.QUESTLOG];

                if ((drawWins[(int)KE_WINDS.QUEST]) || (drawWins[(int)KE_WINDS.QUESTLOG]))
                {
                    if (drawWins[(int)KE_WINDS.QUEST])
                        setWinFocus((int)KE_WINDS.QUEST);
                    else
                        setWinFocus((int)KE_WINDS.QUESTLOG);

                    if (wq)
                    {
                        wq.setGameSceneAct();
                        wq.calcRect();
                    }
                }
                else
                {
                    if (wq)
                    {
                        wq.removeTextures(ks.gameScene, ks.gameAct);

                        wq.close();
                    }
                }

            }

            if ((ks)&&(IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.paperDoll)))
            {
                drawWins[(int)KE_WINDS.PAPERDOLL] = !drawWins[(int)KE_WINDS.PAPERDOLL];
                if (drawWins[(int)KE_WINDS.PAPERDOLL])
                {
                    ks.setupDoll(inventoryID);
                    setWinFocus((int)KE_WINDS.PAPERDOLL);
                }
                else
                    ks.closeDoll(inventoryID);
            }

            // Portrait at (116, 32, 58, 58) in GUI coordinates: hover highlights the avatar
            // camera, and the action button either revives at a shrine when dead or toggles the
            // character sheet.
            if ((ks)&&(ks.getAHC(0)))
            {
                Vector3 newMpos = Input.mousePosition;
                newMpos.y = Screen.height - newMpos.y;
                ks.getAHC(0).setHighLight(false);
                Rect r = new Rect(116, 32, 58, 58);
                if (isMouseOverButton(newMpos, r, charSheet_tooltip[curLang]))
                {
                    ks.getAHC(0).setHighLight(true);
                    if (IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.actionButton))
                    {
                        if (ka.IsDead())
                        {
                            ka.rezAtShrine();
                        }
                        else
                        {
                            drawWins[(int)KE_WINDS.STATS] = !drawWins[(int)KE_WINDS.STATS];
                            if (drawWins[(int)KE_WINDS.STATS])
                            {
                                statsID = 0;
                                isHenchie = false;
                                isNetPlayer = -1;
                                setWinFocus((int)KE_WINDS.STATS);
                            }
                        }
                    }
                }
            }
        }

        // The spell forge key toggles KARA even in demo mode; closing it saves slot quantities and
        // realms.
        if (IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.spellForge))
        {
            drawWins[(int)KE_WINDS.KARA] = !drawWins[(int)KE_WINDS.KARA];
            if (drawWins[(int)KE_WINDS.KARA])
                setWinFocus((int)KE_WINDS.KARA);
            else
            {
                if (Slots)
                    Slots.updateAllSlotQty(inventoryID);
                if (ks)
                    ks.saveRealmsToDB(inventoryID);
            }
        }
        // With a window under the mouse (or a popup, world map or noDraw) the world is not probed;
        // the hover is dropped unless it is forced or the inventory is showing.
        if (isWindowOpen())
        {
            if ((!overRideHighLite) && (!inv.IsInvShowing()))
                resetMouseOver();
            return;
        }

        // The ray is cast only when no highlight is forced, the mouse is off the play bar, and the
        // camera reports a visible pointer.
        if ((!overRideHighLite) && (!isOverPlayGUI()) && (cam.pointerState == IxleniaCamera.PointerState.Visible))
        {
            if (lastHitTime < Time.time)
            {
                lastHitTime = Time.time + 0.2f;

                RaycastHit hit = new RaycastHit();
                Vector3 mousePos = Input.mousePosition;
                Ray ray = camera.ScreenPointToRay(mousePos);
                // Rays reach 50 units. The mask -5 has every bit set except bit 2, so every layer
                // but layer 2 can be hit; the culling mask read just before is replaced.
                float MAXDISTANCE = 50;
                int mask = camera.cullingMask;
                mask = -5;
                if (!Physics.Raycast(ray, out hit, MAXDISTANCE, mask))
                {
                    resetMouseOver();
                    return;
                }


                // A new object: reset the old hover and choose cursor and highlight from the
                // distance to the henchman when it is controlled, otherwise to the player.
                if (mouseOverObj != hit.transform)
                {

                    resetMouseOver();

                    mouseOverObj = hit.transform;
                    mouseOverPoint = hit.point;

                    mouseOverPickup = (pickup)mouseOverObj.gameObject.GetComponentInChildren(typeof(pickup));

                    if (ks.henchieIsControlled && ks.getHenchman())
                    {
                        chooseMouseCursor(Vector3.Distance(ks.getHenchman().transform.position, mouseOverPoint));
                    }
                    else
                    {
                        chooseMouseCursor(Vector3.Distance(ixlenia.position, mouseOverPoint));
                    }
                }
                else if (mouseOverObj)
                {
                    // Same object as before: only the cursor is chosen again from the current
                    // distance; hit.distance is reused as a scratch value here.
                    float MAX_DISTANCE = 6.5f;
                    Color clr = getColor();
                    if (mouseOverPoint == Vector3.zero)
                        mouseOverPoint = mouseOverObj.transform.position;
                    if (ks.henchieIsControlled && ks.getHenchman())
                        hit.distance = Vector3.Distance(ks.getHenchman().transform.position, mouseOverPoint);
                    else
                        hit.distance = Vector3.Distance(ixlenia.position, mouseOverPoint);

                    // Usable objects give the pickup hand within 6.5 m and the look cursor beyond;
                    // NPCs give the talk cursor within range; net players give talk only when on
                    // the same team.
                    if (clr.a != 0)
                    {
                        if (hit.distance < MAX_DISTANCE)
                            mouseCursor = pickupCursor;
                        else
                            mouseCursor = lookatCursor;
                    }
                    else if (mouseOverObj.gameObject.tag.ToLower().Equals("npc"))
                    {
                        if (hit.distance < MAX_DISTANCE)
                            mouseCursor = talkCursor;
                        else
                            mouseCursor = lookatCursor;
                    }
                    else if (mouseOverObj.gameObject.tag.ToLower().Equals("netplayer"))
                    {
                        IxleniaAttack ka1=(IxleniaAttack)mouseOverObj.gameObject.GetComponent(typeof(IxleniaAttack));
                        IxleniaAttack ka2= (IxleniaAttack)ks.getCurrentIxlenia(0).GetComponent(typeof(IxleniaAttack));
                        if (ka1.getTeamID() == ka2.getTeamID())
                            mouseCursor = talkCursor;
                        else
                            mouseCursor = lookatCursor;
                    }

                }
            }
        }
        // The action button acts on the hovered object only when the cursor is the pickup hand or
        // talk cursor, so out-of-range or hostile targets are ignored.
        if ((mouseOverObj) && (IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.actionButton)))
        {
            if ((mouseCursor == pickupCursor) || (mouseCursor == talkCursor))
            {
                if (lastActionButtonTimer < Time.time)
                {
                    lastActionButtonTimer = Time.time + 0.5f;
                    if (mouseOverObj.gameObject.tag.ToLower().Equals("door"))
                    {
                        // Unlike the auto-action path these messages require a receiver, so Unity
                        // logs an error when the tagged object has no handler; only the final
                        // doPickup branch allows none.
                        mouseOverObj.gameObject.SendMessage("doDoor");
                    }
                    else if (mouseOverObj.gameObject.tag.ToLower().Equals("chest"))
                    {
                        mouseOverObj.gameObject.SendMessage("doChest");
                    }
                    else if (mouseOverObj.gameObject.tag.ToLower().Equals("gameboard"))
                    {
                        mouseOverObj.gameObject.SendMessage("doGameBoard");
                    }
                    else if (mouseOverObj.gameObject.tag.ToLower().Equals("pickable"))
                    {
                        mouseOverObj.gameObject.SendMessage("doPickup");
                    }
                    else if (mouseOverObj.gameObject.tag.ToLower().Equals("offeringbowl"))
                    {
                        mouseOverObj.gameObject.SendMessage("doOffering");
                    }
                    else if (mouseOverObj.gameObject.tag.ToLower().Equals("furn"))
                    {
                        mouseOverObj.gameObject.SendMessage("doFurn");
                    }
                    else if ((mouseOverObj.gameObject.tag.ToLower().Equals("tome")))
                    {
                        mouseOverObj.gameObject.SendMessage("doTome");
                    }
                    else if ((mouseOverObj.gameObject.tag.ToLower().Equals("leaver")))
                    {
                        mouseOverObj.gameObject.SendMessage("doLeaver");
                    }
                    else if ((mouseOverObj.gameObject.tag.ToLower().Equals("doorspawn")))
                    {
                        mouseOverObj.gameObject.SendMessage("doDoorWarp");
                    }
                    else if ((mouseOverObj.gameObject.tag.ToLower().Equals("npc")))
                    {
                        mouseOverObj.gameObject.SendMessage("doNPC");
                    }
                    else if ((mouseOverObj.gameObject.tag.ToLower().Equals("netplayer")))
                    {
                        ks.httpInviteToGroup(mouseOverObj.gameObject);
                    }
                    else if (mouseOverObj.gameObject.tag.ToLower().Equals("coh"))
                    {
                        showCOH(inventoryID);
                    }
                    else if (mouseOverObj.gameObject.tag.ToLower().Equals("questobject"))
                    {
                        if(mouseOverObj.gameObject.name.ToLower().Equals("kara"))
                        {
                            if (ks)
                            {
                                ks.checkRealms(inventoryID);
                                ks.loadNewIxlenia();
                            }
                            drawWins[(int)KE_WINDS.KARA]=!drawWins[(int)KE_WINDS.KARA];
                            if (drawWins[(int)KE_WINDS.KARA])
                                setWinFocus((int)KE_WINDS.KARA);
                            else
                            {
                                if(Slots)
                                    Slots.updateAllSlotQty(inventoryID);
                                if (ks)
                                    ks.saveRealmsToDB(inventoryID);
                            }
                        }

                    }
                    else
                    {
                        mouseOverObj.gameObject.SendMessage("doPickup", SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }

	}

    /// <summary>
    /// Toggles the collection window through the inventory when one exists.
    /// </summary>
    public void showCOH(int id)
    {
        if(inv)
            inv.toggleCOH(id);
    }

    public bool isPaperDollOpen()
    {
        return drawWins[(int)KE_WINDS.PAPERDOLL];
    }

    /// <summary>
    /// Shows the paper doll for id without changing focus.
    /// </summary>
    public void showPaperDoll(int id)
    {
        drawWins[(int)KE_WINDS.PAPERDOLL] = true;
        ks.setupDoll(id);
    }

    /// <summary>
    /// Mouse test against the last drawn paper doll rectangle; returns false while the window is
    /// hidden. Edges are exclusive.
    /// </summary>
    public bool isOverPaperDoll()
    {
        if (!drawWins[(int)KE_WINDS.PAPERDOLL])
            return false;

        // Input.mousePosition counts y up from the bottom while GUI rectangles count down from the
        // top. Example: on a 768 px screen, mouse y 700 becomes GUI y 68.
        Vector3 newMpos = Input.mousePosition;
        newMpos.y = Screen.height - newMpos.y;

        if ((newMpos.x > winRects[(int)KE_WINDS.PAPERDOLL].x) && (newMpos.x < winRects[(int)KE_WINDS.PAPERDOLL].x + winRects[(int)KE_WINDS.PAPERDOLL].width) && (newMpos.y > winRects[(int)KE_WINDS.PAPERDOLL].y) && (newMpos.y < winRects[(int)KE_WINDS.PAPERDOLL].y + winRects[(int)KE_WINDS.PAPERDOLL].height))
            return true;
        return false;
    }

    public bool isOverInventory()
    {
        if (!drawWins[(int)KE_WINDS.INVENTORY])
            return false;

        Vector3 newMpos = Input.mousePosition;
        newMpos.y = Screen.height - newMpos.y;

        if ((newMpos.x > winRects[(int)KE_WINDS.INVENTORY].x) && (newMpos.x < winRects[(int)KE_WINDS.INVENTORY].x + winRects[(int)KE_WINDS.INVENTORY].width) && (newMpos.y > winRects[(int)KE_WINDS.INVENTORY].y) && (newMpos.y < winRects[(int)KE_WINDS.INVENTORY].y + winRects[(int)KE_WINDS.INVENTORY].height))
            return true;
        return false;
    }

    public bool isOverCOH()
    {
        if (!drawWins[(int)KE_WINDS.COH])
            return false;

        Vector3 newMpos = Input.mousePosition;
        newMpos.y = Screen.height - newMpos.y;
        if ((newMpos.x > winRects[(int)KE_WINDS.COH].x) && (newMpos.x < winRects[(int)KE_WINDS.COH].x + winRects[(int)KE_WINDS.COH].width) && (newMpos.y > winRects[(int)KE_WINDS.COH].y) && (newMpos.y < winRects[(int)KE_WINDS.COH].y + winRects[(int)KE_WINDS.COH].height))
            return true;
        return false;
    }
    /// <summary>
    /// Draws the first XPPercent leaf textures as full overlays at the same origin (-20, -20); each
    /// leaf image carries its own position. drawHud passes floor(xp fraction * 8), so 0.55 draws 4
    /// leaves and a full bar draws 8, which leaves must have.
    /// </summary>
    void drawLevel(int XPPercent)
    {
        if (leaves != null)
        {
            float width = leaves[0].width, height = leaves[0].height;
            for (int i = 0; i < XPPercent; i++)
            {
                Rect lRect = new Rect(-20, -20, width, height);
                GUI.DrawTexture(lRect, leaves[i]);
            }            
        }

    }
    /// <summary>
    /// Small-HUD version of drawLevel at origin (0, 0).
    /// </summary>
    void drawLevel_s(int XPPercent)
    {
        if (leaves_s != null)
        {
            float width = leaves_s[0].width, height = leaves_s[0].height;
            for (int i = 0; i < XPPercent; i++)
            {
                Rect lRect = new Rect(0, 0, width, height);
                GUI.DrawTexture(lRect, leaves_s[i]);
            }
        }

    }
    void drawLevelGlow(int XPPercent)
    {
        if (leaves_glow != null)
        {
            float width = leaves_glow[0].width, height = leaves_glow[0].height;
            for (int i = 0; i < XPPercent; i++)
            {
                Rect lRect = new Rect(-20, -20, width, height);
                GUI.DrawTexture(lRect, leaves_glow[i]);
            }
        }

    }
    /// <summary>
    /// Shows the top-cropped part of a bar texture: the group rectangle starts lower and shrinks by
    /// the unfilled height, while the inner rectangle moves up by the same amount, so the texture
    /// stays fixed on screen and the bar empties from the top.
    /// </summary>
    void drawVertFill(GUIStyle gs, Rect inRec1, Rect inRec2, float percent, Texture2D tex)
    {
        if (tex)
        {
            Rect rec1 = inRec1;
            Rect rec2 = inRec2;

            // Example: rec1 (27, 61, 85, 76) at 0.25 gives diff 57, so the group becomes y 118,
            // height 19 and the inner rectangle moves up 57.
            float diff = rec1.height - (rec1.height * percent);

            rec1.y += diff;
            rec1.height -= diff;

            rec2.y -= diff;

            GUI.BeginGroup(rec1);
            GUI.Box(rec2, tex, gs);
            GUI.EndGroup();
            
        }
    }
    /// <summary>
    /// Horizontal version: only the width shrinks, so the left edge is fixed and the bar empties
    /// from the right. Example: width 59 at 0.5 shows 29.5 px.
    /// </summary>
    void drawHorzFill(GUIStyle gs, Rect inRec1, Rect inRec2, float percent, Texture2D tex)
    {
        if (tex)
        {
            Rect rec1 = inRec1;
            Rect rec2 = inRec2;

            float diff = rec1.width - (rec1.width * percent);

            rec1.width -= diff;

            GUI.BeginGroup(rec1);
            GUI.Box(rec2, tex, gs);
            GUI.EndGroup();

        }
    }

    /// <summary>
    /// Each numbers texture is a strip for one tens value with 25 px cells for the units digit; the
    /// strip is shifted left inside inRec so only the wanted cell shows. Example: level 37 uses
    /// numbers[3] at x -175.
    /// </summary>
    public void printLevel(GUIStyle gs, Rect inRec, int inLevel)
    {
        // Levels of 10 * numbers.Length or more have no strip and draw nothing.
        int pos = Mathf.FloorToInt(inLevel * 0.1f);
        if ((numbers != null) && (pos<numbers.Length))
        {
            Texture2D tex = numbers[pos];
            if (tex)
            {
                Rect r = new Rect(0, 0, 256,16);
                // For levels under 10, pos is 0 and the units digit equals the level, so both
                // branches give the same offset.
                if (inLevel < 10)
                    r.x = -(25*inLevel);
                else
                {
                    int z = inLevel - (pos * 10);
                    r.x = -(25 * z);
                }
                GUI.BeginGroup(inRec);
                GUI.Box(r, tex, gs);
                GUI.EndGroup();
            }
        }
    }
    /// <summary>
    /// Small version with 12 px cells on a 128 px strip. Example: level 23 uses numbers_s[2] at x
    /// -36.
    /// </summary>
    public void printLevel_s(GUIStyle gs, Rect inRec, int inLevel)
    {
        int pos = Mathf.FloorToInt(inLevel * 0.1f);
        if ((numbers_s != null) && (pos<numbers_s.Length))
        {
            Texture2D tex = numbers_s[pos];
            if (tex)
            {
                Rect r = new Rect(0, 0, 128,16);
                if (inLevel < 10)
                    r.x = -(12 * inLevel);
                else
                {
                    int z = inLevel - (pos * 10);
                    r.x = -(12 * z);
                }
                GUI.BeginGroup(inRec);
                GUI.Box(r, tex, gs);
                GUI.EndGroup();
            }
        }
    }
    /// <summary>
    /// Pushes the value to the select component, then reads back current over full and clamps to
    /// 0..1. Example: 30 of 120 stores 0.25. A full value of 0 gives infinity, clamped to 1, or NaN
    /// when current is 0 too, which neither check catches.
    /// </summary>
    public void setStamLevel(int id,float inLvl)
    {
        if (!ks)
            return;
        ks.setCurrentStam(id, inLvl);
        stamLevel[id] = ks.getCurrentStam(id) / (float)ks.getFullStam(id);
        if (stamLevel[id] < 0)
            stamLevel[id] = 0f;
        else if (stamLevel[id] > 1)
            stamLevel[id] = 1f;
    }
    public float getStamLevel(int id)
    {
        return stamLevel[id];
    }
    public void setManaLevel(int id,float inLvl)
    {
        if (!ks)
            return;
        ks.setCurrentMana(id, inLvl);
        manaLevel[id] = ks.getCurrentMana(id) / (float)ks.getFullMana(id);
        if (manaLevel[id] < 0)
            manaLevel[id] = 0f;
        else if (manaLevel[id] > 1)
            manaLevel[id] = 1f;
    }
    public float getManaLevel(int id)
	{
        return manaLevel[id];
	}
    public void setHealthLevel(int id,float inLvl)
    {
        if (!ks)
            return;
        ks.setCurrentHealth(id, inLvl);
        healthLevel[id] = ks.getCurrentHealth(id) / (float)ks.getFullHeal(id);
        if (healthLevel[id] < 0)
            healthLevel[id] = 0f;
        else if (healthLevel[id] > 1)
            healthLevel[id] = 1f;
    }
    public float getHealthLevel(int id)
	{
        return healthLevel[id];
	}

    public float getHungerLevel(int id)
    {
        return hungerLevel[id];
    }
    /// <summary>
    /// Stored as given with no clamping; drawHud compares it with 0.31 and uses it as the hunger
    /// fill.
    /// </summary>
    public void setHungerLevel(int id, float inLvl)
    {
        hungerLevel[id] = inLvl;
    }
    /// <summary>
    /// Draws one character's main HUD: bars, avatar camera, level and XP leaves, level-up, quest
    /// and map buttons, and the row of small buttons, then the death glow, level number, life
    /// popup, hunger glow and help overlay. Most art sits at (-20, -20) so full-size overlays line
    /// up.
    /// </summary>
    private void drawHud(int id)
    {
        if (hud_white)
        {
            Rect r = new Rect(-20, -20, hud_white.width, hud_white.height);
            GUI.DrawTexture(r, hud_white);
        }

        GUIStyle gs = new GUIStyle();

        // Health, mana and stamina fill upward inside their rectangles; each inner rectangle is
        // offset by the negative of its outer origin so the 256 px art lines up with the overlay
        // at (-20, -20).
        drawVertFill(gs, new Rect(27, 61, 85, 76), new Rect(-20 - 27, -20 - 61, 256, 256), healthLevel[id], health);
        drawVertFill(gs, new Rect(50, 38, 78, 113), new Rect(-71, -59, 256, 256), manaLevel[id], mana);
        drawVertFill(gs, new Rect(11, 38, 78, 115), new Rect(-20 - 11, -20 - 38, 256, 256), stamLevel[id], stam);
        // Below 20 percent health and while alive, the heartbeat plays once per clip length.
        if ((!ks.IsDead(id)) && (healthLevel[id] < 0.2f)&&(heartbeat!=null)&&(lastHeartBeatTime<Time.time))
        {
            lastHeartBeatTime = Time.time + heartbeat.length;
            audio.PlayOneShot(heartbeat);
        }
        drawHorzFill(gs, new Rect(7, 156, 59, 9), new Rect(-27, -175, 256, 256), hungerLevel[id], hunger_fill);

        // OnGUI runs several passes per frame; the first pass only stamps the frame and a later
        // pass in the same frame renders the avatar camera, so it renders at most on later passes.
        if ((ks) && (ks.getAVCam(id)) && (lastDrawHudFrame == Time.frameCount))
        {
            ks.getAVCam(id).Render();
        }
        else
            lastDrawHudFrame = Time.frameCount;

        if (hud_bg)
        {
            Rect r = new Rect(-20, -20, hud_bg.width, hud_bg.height);

            GUI.DrawTexture(r, hud_bg);
        }

		// Below 0.31 hunger the glow blinks: off for 0.5 s, on for 1.5 + hunger * 3 s. Example:
		// hunger 0.2 gives 2.1 s on. At or above 0.31 the glow goes off at the next timer expiry.
		if((hungerLevel[id]<0.31f)&&(hungerFlashTimer<Time.time))
		{
            drawPlayerHunger = !drawPlayerHunger;
            if (!drawPlayerHunger)
                hungerFlashTimer = Time.time + 0.5f;
            else
                hungerFlashTimer = Time.time + (1.5f + (hungerLevel[id] * 3f));
		}
		else if(hungerFlashTimer<Time.time) 
			drawPlayerHunger = false;

        if (ks)
            drawLevel((int)Mathf.Floor(ks.getXPPercent(id) * 8));

        Vector3 newMpos = Input.mousePosition;
        newMpos.y = Screen.height - newMpos.y;

        bool levelUpAttrs = false;
        // Only character 0's build points are checked, whatever id is drawn.
        if ((ks) && (ks.getBuildPoints(0) > 0))
            levelUpAttrs = true;

        if (levelUpAttrs)
        {
            Rect r = new Rect(180, 20, 32, 32);
            
            if (isMouseOverButton(newMpos, r, charSheet_tooltip[curLang]))
            {
                if (lvlUpOn)
                {
                    Rect lrect = new Rect(-20, -20, lvlUpOn.width, lvlUpOn.height);
                    if(GUI.Button(lrect, lvlUpOn,new GUIStyle()))
                    {
                        drawWins[(int)KE_WINDS.STATS] = !drawWins[(int)KE_WINDS.STATS];
                        if (drawWins[(int)KE_WINDS.STATS])
                        {
                            setWinFocus((int)KE_WINDS.STATS);
                            statsID = 0;
                            isHenchie = false;
                            isNetPlayer = -1;
                        }
                    }
                }
            }
            else if (lvlUp)
            {
                Rect lrect = new Rect(-20, -20, lvlUp.width, lvlUp.height);
                GUI.DrawTexture(lrect, lvlUp);
                if (lvlUpOn)
                {
                    // Without hover, the level-up highlight toggles once a second over the plain
                    // icon; hovering shows it as a button that toggles the character sheet.
                    if (levelUpTimer < Time.time)
                    {
                        levelUpTimer = Time.time + 1f;
                        levelUpFlasher = !levelUpFlasher;
                    }
                    if (levelUpFlasher)
                    {
                        Rect lrect2 = new Rect(-20, -20, lvlUpOn.width, lvlUpOn.height);
                        GUI.DrawTexture(lrect2, lvlUpOn);
                    }
                }
            }
        }
        // Reset each pass; it is set only over the body area and any hovered small button clears
        // it again, so the popup shows only over bare HUD.
        showLifePopup = false;
		if((ks) && ks.getAHC(id))
		{
			Rect r = new Rect(116,32,58,58);
			if(isMouseOverButton(newMpos,r, charSheet_tooltip[curLang]))
			{
				ks.getAHC(id).setHighLight(true);
			}
			else if(ks!=null)
			{
                // Over the 94 px XP circle the current/max XP text is passed to the hover test;
                // only outside that circle does the 108 px body area turn the life popup on.
                string XPTipString = "   " + ks.getCurrentXP(id) + " / " + ks.getMaxXP(id);
				Rect r2 = new Rect(100,16,94,94);
				if(!isMouseOverButton3(newMpos,r2, XPTipString))
				{
					r2 = new Rect(16,38,108,108);
					if(isMouseOverButton3(newMpos,r2, ""))
					{
						showLifePopup = true;
					}
				}
			}
		}
        GUIContent gc = new GUIContent();

        if ((ks) && (!ks.isDemoMode))
        {
            if ((hud_quest) && (hud_quest_over))
            {
                Rect rec = new Rect(0, 0, 64, 64);
                rec.x = -1;
                rec.y = 12;
                float wh = 64.0f;
                rec.height = wh;
                rec.width = wh;
                Rect rPos = rec;
                rPos.x += 16;
                rPos.y += 16;
                wh = 32.0f;
                rPos.height = wh;
                rPos.width = wh;

                bool flashMail = false;
                if((ks)&&(hud_quest_flashers!=null))
                {
                    // First pass records the act, except in act 1, scene 1 of adobe_inside, where
                    // flashing starts and lastAct stays -1 so it keeps flashing until the quest
                    // window opens.
                    if (lastAct == -1)
                    {
                        lastAct = ks.gameAct;
                        if ((ks.gameAct == 1) && (ks.gameScene == 1) && (Application.loadedLevelName.Equals("adobe_inside")))
                        {
                            flashMail = true;
                            lastAct = -1;
                        }
                    }
                    else if (lastAct != ks.gameAct)
                    {
                        // Any act change flashes the icon, except for a character whose name
                        // contains "Kid", which accepts the new act without flashing.
                        flashMail = true;
                        if ((ks) && (ks.getCurrentIxlenia(0)) && (ks.getCurrentIxlenia(0).name.IndexOf("Kid") > -1))
                        {
                            lastAct = ks.gameAct;
                            flashMail = false;
                        }
                    }
                }

                if (flashMail)
                {
                    // Ping-pong every 0.25 s. With 4 frames the order is 0,1,2,3,3,2,1,0,0,1...
                    // because the frame at each end is shown twice.
                    if (flashItTimer < Time.time)
                    {
                        float speed = 0.25f;
                        flashItTimer = Time.time + speed;
                        if (flasherGoDown)
                            flasherPos--;
                        else
                            flasherPos++;

                        if (flasherPos == hud_quest_flashers.Length)
                        {
                            flasherPos = hud_quest_flashers.Length - 1;
                            flasherGoDown = true;
                        }
                        else if (flasherPos < 0)
                        {
                            flasherPos = 0;
                            flasherGoDown = false;
                        }
                    }

                    gc.image = hud_quest_flashers[flasherPos];

                    // Hover is tested on the inner 32 px square while the 64 px image is drawn;
                    // clicking opens or closes the quest window, and sets lastAct so the flashing
                    // stops.
                    if (isMouseOverButton(newMpos, rPos, quest_tooltip[curLang]))
                    {
                        if (GUI.Button(rec, gc, GuiSkin.button))
                        {
                            lastAct = ks.gameAct;
                            if ((ks.isTutorial) || (ks.webQuestIsDemoStoryMode))
                                drawWins[(int)KE_WINDS.QUEST] = !drawWins[(int)KE_WINDS.QUEST];
                            else
                                drawWins[(int)KE_WINDS.QUESTLOG] = !drawWins[(int)KE_WINDS.QUESTLOG];

                            if ((drawWins[(int)KE_WINDS.QUEST]) || (drawWins[(int)KE_WINDS.QUESTLOG]))
                            {
                                if (drawWins[(int)KE_WINDS.QUEST])
                                    setWinFocus((int)KE_WINDS.QUEST);
                                else
                                    setWinFocus((int)KE_WINDS.QUESTLOG);

                                if (wq)
                                {
                                    wq.setGameSceneAct();
                                    wq.calcRect();
                                }
                            }
                            else
                            {
                                if (wq)
                                {
                                    wq.removeTextures(ks.gameScene, ks.gameAct);

                                    wq.close();
                                }
                            }
                        }
                    }
                    else
                    {
                        GUI.Box(rec, gc, GuiSkin.button);
                    }

                }
                else
                {
                    gc.image = hud_quest;
                    if (isMouseOverButton(newMpos, rPos, quest_tooltip[curLang]))
                    {
                        gc.image = hud_quest_over;

                        if (GUI.Button(rec, gc, GuiSkin.button))
                        {
                            lastAct = ks.gameAct;
                            if ((ks.webQuestIsDemoStoryMode) || (ks.isTutorial))
                                drawWins[(int)KE_WINDS.QUEST] = !drawWins[(int)KE_WINDS.QUEST];
                            else
                                drawWins[(int)KE_WINDS.QUESTLOG] = !drawWins[(int)KE_WINDS.QUESTLOG];

                            if ((drawWins[(int)KE_WINDS.QUEST]) || (drawWins[(int)KE_WINDS.QUESTLOG]))
                            {
                                if (drawWins[(int)KE_WINDS.QUEST])
                                    setWinFocus((int)KE_WINDS.QUEST);
                                else
                                    setWinFocus((int)KE_WINDS.QUESTLOG);

                                if (wq)
                                {
                                    wq.setGameSceneAct();
                                    wq.calcRect();
                                }
                            }
                            else
                            {
                                if (wq)
                                {
                                    wq.removeTextures(ks.gameScene, ks.gameAct);

                                    wq.close();
                                }
                            }
                        }
                    }
                    else
                    {
                        GUI.Box(rec, gc, GuiSkin.button);
                    }
                }
            }
            

            // World map button: 241 px from the right edge and 20 px lower during internet play;
            // its image changes on hover.
            if ((ks) && (!ks.isDemoMode) && (!ks.isTutorial) && (wMapGUI.enabled) && (hud_offline) && (hud_online) && (hud_chat))
            {
                Rect rec = new Rect(0, 0, 64, 64);

                rec.x = Screen.width - 241f;
                rec.y = 7;
                if (ks.internetPlay)
                    rec.y += 20f;

                float wh = 32.0f;
                rec.height = wh;
                rec.width = wh;
                Texture2D r = hud_offline;

                if (isMouseOverButton(newMpos, rec, null))
                    r = hud_online;

                if (GUI.Button(rec, r, GuiSkin.button))
                    setWorldMap(!worldOnOff);

            }
        }
        // hungerRect is reused for all the small buttons: each sets its own position, and each
        // hover test uses the inner 32 px square offset by (12, 16) from the 64 px image.
        gc = new GUIContent();
        Rect hungerRect = new Rect(0, 0, 64, 64);
        float whH = 64.0f;
        hungerRect.height = whH;
        hungerRect.width = whH;
        if ((hungry) && (hungry_over))
        {
            hungerRect.x = -9f;
            hungerRect.y = 104f;

            Rect hungerRPos = hungerRect;
            hungerRPos.x += 12;
            hungerRPos.y += 16;
            hungerRPos.width -= 32;
            hungerRPos.height -= 32;

            if (isMouseOverButton(newMpos, hungerRPos, hungry_tooltip[curLang]))
            {
                gc.image = hungry_over;
                showLifePopup = false;
                if (GUI.Button(hungerRect, gc, GuiSkin.button))
                {
                    Debug.Log("Eat Hungry");
                }
            }
            else
            {
                GUI.DrawTexture(hungerRect, hungry);
            }
        }

        if ((emote) && (emote_over))
        {
            hungerRect.x = 115f;
            hungerRect.y = 88f;

            Rect hungerRPos = hungerRect;
            hungerRPos.x += 12;
            hungerRPos.y += 16;
            hungerRPos.width -= 32;
            hungerRPos.height -= 32;

            if (isMouseOverButton(newMpos, hungerRPos, emote_tooltip[curLang]))
            {
                gc.image = emote_over;
                showLifePopup = false;
                if (GUI.Button(hungerRect, gc, GuiSkin.button))
                {
                    drawWins[(int)KE_WINDS.EMOTES] = !drawWins[(int)KE_WINDS.EMOTES];
                    if (drawWins[(int)KE_WINDS.EMOTES])
                    {
                        setWinFocus((int)KE_WINDS.EMOTES);
                    }
                }
            }
            else
            {
                GUI.DrawTexture(hungerRect, emote);
            }
        }

        if ((menu) && (menu_over))
        {
            hungerRect.x = 67f;
            hungerRect.y = 7f;

            Rect hungerRPos = hungerRect;
            hungerRPos.x += 12;
            hungerRPos.y += 16;
            hungerRPos.width -= 32;
            hungerRPos.height -= 32;

            gc.tooltip = "Menu";
            if (isMouseOverButton(newMpos, hungerRPos, menu_tooltip[curLang]))
            {
                gc.image = menu_over;
                showLifePopup = false;
                if (GUI.Button(hungerRect, gc, GuiSkin.button))
                {
                    drawWins[(int)KE_WINDS.ICONBAR] = !drawWins[(int)KE_WINDS.ICONBAR];
                    if (drawWins[(int)KE_WINDS.ICONBAR])
                        setWinFocus((int)KE_WINDS.ICONBAR);
                }
            }
            else
            {
                GUI.DrawTexture(hungerRect, menu);
            }
        }
        // The footsteps toggle is a plain button with no hover test, and its state is saved to
        // PlayerPrefs under footSteps.
        if ((!ks.isDemoMode) && (footsteps_on) && (footsteps_off))
        {
            hungerRect.x = 17;
            hungerRect.y = 1.0f;

            Rect hungerRPos = hungerRect;
            hungerRPos.x += 12;
            hungerRPos.y += 16;
            hungerRPos.width -= 32;
            hungerRPos.height -= 32;

            Texture2D tmpImg = footsteps_on;
            if (!footStepState)
                tmpImg = footsteps_off;

            if (GUI.Button(hungerRect, tmpImg, GuiSkin.button))
            {
                footStepState = !footStepState;

                pref_Set("footSteps", footStepState);

            }
        }

        // Shows combat or peace art depending on whether a weapon is mounted; clicking toggles the
        // weapon.
        if ((kc) && (peace) && (peace_over) && (combat) && (combat_over))
        {
            hungerRect.x = 55;
            hungerRect.y = 126f;

            Rect hungerRPos = hungerRect;
            hungerRPos.x += 12;
            hungerRPos.y += 16;
            hungerRPos.width -= 32;
            hungerRPos.height -= 32;

            TextAsset ta = null;
            if (kc.IsWeaponMounted())
            {
                ta = combat_tooltip[curLang];
            }
            else
            {
                ta = peace_tooltip[curLang];
            }

            if (isMouseOverButton(newMpos, hungerRPos, ta))
            {
                if (kc.IsWeaponMounted())
                    gc.image = combat_over;
                else
                    gc.image = peace_over;
                showLifePopup = false;
                if (GUI.Button(hungerRect, gc, GuiSkin.button))
                {
                    kc.toggle_Weapon();
                }
            }
            else
            {
                if (kc.IsWeaponMounted())
                    GUI.DrawTexture(hungerRect, combat);
                else
                    GUI.DrawTexture(hungerRect, peace);
            }
        }


        if ((kc) && (hud_run) && (hud_run_over) && (hud_walk) && (hud_walk_over))
        {
            // Placed 32 px right of whichever button last set hungerRect.x, normally the combat
            // button at x 55; if that block is skipped the run button shifts to follow the
            // footsteps or menu button.
            hungerRect.x += 32f;
            
            Rect hungerRPos = hungerRect;
            hungerRPos.x += 12;
            hungerRPos.y += 16;
            hungerRPos.width -= 32;
            hungerRPos.height -= 32;

            TextAsset ta = null;
            if (kc.IsRunning())
            {
                ta = run_tooltip[curLang];
            }
            else
            {
                ta = walk_tooltip[curLang];
            }

            if (isMouseOverButton(newMpos, hungerRPos, ta))
            {
                if (kc.IsRunning())
                    gc.image = hud_run_over;
                else
                    gc.image = hud_walk_over;
                showLifePopup = false;
                if (GUI.Button(hungerRect, gc, GuiSkin.button))
                {
                    kc.toggle_RunWalk();

                }
            }
            else
            {
                if (kc.IsRunning())
                    GUI.DrawTexture(hungerRect, hud_run);
                else
                    GUI.DrawTexture(hungerRect, hud_walk);
            }
        }
        // Level number sits at (137, 4); the hover test over it gets the level tooltip and the
        // level value.
        drawDeath();

        int levelNum = 0;
        if(ks)
            levelNum = ks.getLevel(id);

        Rect lvlRect = new Rect(137, 4, 25, 16);
        printLevel(gs,lvlRect, levelNum);
        isMouseOverButton2(newMpos,lvlRect, level_tooltip[curLang], levelNum);

        // The life popup is a 192 x 160 box anchored 20 px left of the mouse, drawn through
        // showLife.
        if (showLifePopup)
        {
            bool tmpBoolFocus = true;
            Rect tmpRectFocus = new Rect(newMpos.x-20.0f, newMpos.y, 192, 160f);

            drawWindow(0, out tmpBoolFocus, tmpRectFocus, showLife, null, false, false);
        }
        if ((hunger_glow != null) && (drawPlayerHunger))
        {
            Rect gRect = new Rect(-20, -20, hunger_glow.width, hunger_glow.height);
            GUI.DrawTexture(gRect, hunger_glow);
        }
        Vector2 overLayPos = new Vector2(0, 0);
        drawOverLay(overLayPos, 0);
        // The help button at (10, 16) toggles overlay 0.
        if (hudHelp)
        {
            Texture2D tImg = hudHelp;
            Rect tRect = new Rect(10, 16, 16, 16);
            if (isMouseOverButton(newMpos, tRect, help_tooltip[curLang]))
                tImg = hudHelp_over;
            if (GUI.Button(tRect, tImg, gs))
            {
                hudInfoBool[0] = !hudInfoBool[0];
            }
        }

    }
    public bool isShowLifePopup()
    {
        return showLifePopup;
    }
    /// <summary>
    /// Draws overlay num at pos while its toggle is on; a missing array or out-of-range num draws
    /// nothing.
    /// </summary>
    void drawOverLay(Vector2 pos,int num)
    {
        if (((hudInfoBool!=null) && (hudInfoOverlay!=null)) && ((num<hudInfoBool.Length) && (num<hudInfoOverlay.Length))&&(hudInfoBool[num]))
        {
            Rect tRect = new Rect(pos.x, pos.y, hudInfoOverlay[num].width, hudInfoOverlay[num].height);
            GUI.DrawTexture(tRect, hudInfoOverlay[num]);
        }
    }

    /// <summary>
    /// Popup callback that forwards to the select component for character 0.
    /// </summary>
    void showLife(Rect rPos, bool hasFocus)
    {
        ks.showLife(0,rPos,hasFocus);
    }
    /// <summary>
    /// Draws the henchman HUD as small HUD 1, with the hunger value fixed at 1.
    /// </summary>
    public Rect drawHenchieHud(Camera headCam, AvatarHudCam ahc, float hLvl, float mLvl, float sLvl, int inLevel)
    {
        return drawHud_s(1, headCam, ahc, hLvl, mLvl, sLvl, 1f, inLevel);
    }
    /// <summary>
    /// Draws one group member's small HUD, stacked 75 px apart from y 255 (hudID 2 sits at 405),
    /// and returns that rectangle. Clicking the portrait toggles the stats window for groupID with
    /// a 0.5 s debounce; hovering the henchman rectangle shows the pickup hand.
    /// </summary>
    public Rect drawHud_group(int hudID, Camera headCam, AvatarHudCam ahc, float hLvl, float mLvl, float sLvl, float hngrLvl, int inLevel,int groupID)
    {
        Rect r = new Rect(10, 255+(75*hudID), 128, 64);
        Rect rOrig = r;
        GUI.BeginGroup(r);



        if (hud_white_s)
        {
            Rect r2 = new Rect(0, 0, hud_white_s.width, hud_white_s.height);
            GUI.DrawTexture(r2, hud_white_s);
        }

        GUIStyle gs = new GUIStyle();
        drawVertFill(gs, new Rect(0, 15, 64, 49), new Rect(0, -15, 64, 64), hLvl, health_s);
        drawVertFill(gs, new Rect(0, 0, 64, 64), new Rect(0, 0, 64, 64), mLvl, mana_s);
        drawVertFill(gs, new Rect(0, 0, 64, 64), new Rect(0, 0, 64, 64), sLvl, stam_s);


        if(hud_team_s)
        {
            Rect r2 = new Rect(0, 0, hud_team_s.width, hud_team_s.height);
            GUI.DrawTexture(r2, hud_team_s);
        }

        // Undoes the pickup cursor set by the previous call, so the hand shows only while the
        // hover still holds.
        if(mousePickUpHand)
            mouseCursor = defaultCursor;
        mousePickUpHand = false;

        r.x += 59;
        // Camera.pixelRect counts from the bottom, so the portrait rectangle is flipped. Example:
        // screen height 768 and hudID 0 gives y 463 for the 42 px view.
        r.y = Screen.height - r.y - 50;
        r.width = 42;
        r.height = 42;
        // Renders only after OnGUI has stamped the frame once; clearing depth only and culling all
        // but layer 15 draws the head over the already rendered frame.
        if ((headCam) && (lastDrawHud_groupFrame == Time.frameCount))
        {
            headCam.clearFlags = CameraClearFlags.Depth;
            headCam.cullingMask = 1 << 15;
            headCam.pixelRect = r;
            headCam.Render();
        }

        Vector3 newMpos = Input.mousePosition;
        newMpos.y = Screen.height - newMpos.y;

        if (ahc)
        {
            ahc.setHighLight(false);


            
            // y is switched back to top-down GUI coordinates 6 px below the HUD top so the hover
            // test matches the drawn portrait.
            r.y = 255 + (75 * hudID) + 6;
            
            Rect henchPosRect = ks.henchRect;
            henchPosRect.height = 64;
            henchPosRect.width = 64;

            if (isMouseOverButton(newMpos, r, charSheet_tooltip[curLang]))
            {
                ahc.setHighLight(true);
                if ((IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.actionButton))&&(lastStatTimer_s<Time.time))
                {
                    lastStatTimer_s = Time.time + 0.5f;
                    drawWins[(int)KE_WINDS.STATS] = !drawWins[(int)KE_WINDS.STATS];
                    if (drawWins[(int)KE_WINDS.STATS])
                    {
                        setWinFocus((int)KE_WINDS.STATS);
                        isHenchie = false;
                        isNetPlayer = groupID;
                    }
                }
            }
            else if (isMouseOverButton(newMpos, henchPosRect, null))
            {
                mousePickUpHand = true;
                mouseCursor = pickupCursor;
            }
        }
        if (hud_border_s)
        {
            Rect r2 = new Rect(48, 0, hud_border_s.width, hud_border_s.height);
            GUI.DrawTexture(r2, hud_border_s);
        }

        // Levels above 99 are shown as 99, the largest two-digit value printLevel_s can show.
        int lvlN = inLevel;
        if (lvlN > 99)
            lvlN = 99;

        Rect lvlRect = new Rect(103f, 23f, 12, 16);
        printLevel_s(gs, lvlRect, lvlN);

        GUI.EndGroup();

        return rOrig;
    }

    /// <summary>
    /// Ping-pongs through deathGlow every 0.16 s while character 0 is dead; once not dead it resets
    /// to frame 0 going up, ready for the next death.
    /// </summary>
    private void drawDeath()
    {
        bool draw = false;
        if ((ks)&&(deathGlow != null)&&(ks.IsDead(0)))
            draw = true;

        if ((draw) && (deathGlow!=null))
        {
            if (deadGlowTimer == 0)
                deadGlowTimer = Time.time + 0.16f;

            Rect gRect = new Rect(-20, -20, deathGlow[deadPos].width, deathGlow[deadPos].height);
            GUI.DrawTexture(gRect, deathGlow[deadPos]);
            if (deadGlowTimer < Time.time)
            {
                deadGlowTimer = Time.time + 0.16f;
                if (deadPosUp)
                    deadPos++;
                else
                    deadPos--;
                if (deadPos > deathGlow.Length - 1)
                {
                    deadPosUp = false;
                    deadPos = deathGlow.Length - 1;
                }
                else if (deadPos < 0)
                {
                    deadPosUp = true;
                    deadPos = 0;
                }
            }
        }
        else if ((!draw) && (deadGlowTimer != 0))
        {
            deadGlowTimer = 0;
            deadPos = 0;
            deadPosUp = true;
            
        }
    }
    /// <summary>
    /// Hides most of the GUI and blocks world mouse-over while true.
    /// </summary>
    public void setNoDraw(bool inBool)
    {
        noDraw = inBool;
    }
    /// <summary>
    /// Runs the same drawing as Unity's OnGUI, for callers that draw this GUI from their own GUI
    /// pass.
    /// </summary>
    public void doGUI()
    {
        OnGUI();
    }
    /// <summary>
    /// Fills play-bar slot i, which must be below the twelve entries created in loadPlayGUIConfig.
    /// </summary>
    public void setPlayGUIButton(int i, Texture2D inImg, Texture2D inImgOver, Texture2D inImgMT, bool inBool, int inQty, IxleniaInput.KI_Keys inKey)
    {
        PlayGUIButtons[i].img = inImg;
        PlayGUIButtons[i].img_over = inImgOver;
        PlayGUIButtons[i].img_empty = inImgMT;
        PlayGUIButtons[i].isAKey = inBool;
        PlayGUIButtons[i].qty = inQty;
        PlayGUIButtons[i].key = inKey;
    }
    public bool IsOverPlayGUIButton(int i)
    {
        return PlayGUIButtons[i].mouseIsOver;
    }
    /// <summary>
    /// Creates the twelve empty slots before asking the slots component to load, so loading can
    /// fill them through setPlayGUIButton.
    /// </summary>
    void loadPlayGUIConfig()
    {
        PlayGUIButtons = new playguibuttons_s[12];
        Slots.loadSlots(0);

    }
    /// <summary>
    /// Strict-edge test of the mouse, flipped to GUI coordinates, against pgRect.
    /// </summary>
    public bool isOverPlayGUI()
    {
        Vector3 newMpos = Input.mousePosition;
        newMpos.y = Screen.height - newMpos.y;

        if ((newMpos.x > pgRect.x) && (newMpos.x < pgRect.x + pgRect.width) && (newMpos.y > pgRect.y) && (newMpos.y < pgRect.y + pgRect.height))
            return true;
        return false;
    }
    /// <summary>
    /// Draws the twelve play-bar slots inside the play-bar group: rectangles are group-relative,
    /// while hover tests use screen rectangles offset by pgRect. Each slot shows its image, hover
    /// image or empty image, an optional count, and its key binding; the hovered slot's text goes
    /// to playGUIMouseOver.
    /// </summary>
    void DrawPlayGUIButtons(Vector3 mpos, Rect pgRect)
    {
        GUIStyle gs = new GUIStyle();
        gs.font = fonts[0];
        gs.normal.textColor = Color.white;

        Rect r = new Rect(211, 53, 64, 64);

        string key = null;
        for (int i = 0; i < PlayGUIButtons.Length; i++)
        {
            gs.normal.textColor = Color.white;
            // Layout in 64 px steps: slots 0 to 3 from x 211, 4 to 7 from x 560, both at y 53;
            // slots 8 and 9 from x 74 and 10 and 11 from x 824, both at y 34. Example: slot 5 sits
            // at x 624.
            if (i == 4)
            {
                r.x = 560;
                r.y = 53.0f;
            }
            else if (i == 8)
            {
                r.y = 34.0f;
                r.x = 74;
            }
            else if (i == 10)
            {
                r.y = 34.0f;
                r.x = 824;
            }
            if (PlayGUIButtons[i].img != null)
            {
                Texture2D img = PlayGUIButtons[i].img;
                Rect r2 = r;
                r2.x += pgRect.x;
                r2.y += pgRect.y;
                if (isMouseOverButton(mpos, r2, null))
                {
                    img = PlayGUIButtons[i].img_over;
                    PlayGUIButtons[i].mouseIsOver = true;
                    key = Slots.getSlotMouseOver(0, i);
                }
                else
                    PlayGUIButtons[i].mouseIsOver = false;

                // A zero count draws the empty image but still responds to clicks like a filled
                // slot.
                if (PlayGUIButtons[i].qty == 0)
                {
                    if (GUI.Button(r, PlayGUIButtons[i].img_empty, this.targetSelectGUI))
                    {
                        if (PlayGUIButtons[i].isAKey)
                            IxleniaInput.input.setClicked(PlayGUIButtons[i].key);
                        else
                            Slots.useItem(0, PlayGUIButtons[i].img.name, PlayGUIButtons[i].qty);
                    }
                }
                else if (GUI.Button(r, img, this.targetSelectGUI))
                {
                    if (PlayGUIButtons[i].isAKey)
                        IxleniaInput.input.setClicked(PlayGUIButtons[i].key);
                    else
                        Slots.useItem(0, PlayGUIButtons[i].img.name, PlayGUIButtons[i].qty);
                }
                
                // A count of -1 or less hides the "xN" label.
                if (PlayGUIButtons[i].qty>-1)
                {
                    gs.alignment = TextAnchor.LowerLeft;
                    gs.normal.textColor = QuantityColour;
                    gs.font = PlayGuiQTYBindFont;
                    GUI.Label(r, "x" + PlayGUIButtons[i].qty.ToString(), gs);
                    gs.font = fonts[0];
                }
            }
            else
            {
                Rect r2 = r;
                r2.x += pgRect.x;
                r2.y += pgRect.y;
                if (isMouseOverButton(mpos, r2, null))
                {
                    PlayGUIButtons[i].mouseIsOver = true;
                    key = Slots.getSlotMouseOver(0, i);
                }else
                    PlayGUIButtons[i].mouseIsOver = false;
            }

            gs.alignment = TextAnchor.LowerRight;
            gs.normal.textColor = KeyBindColour;
            // Narrowing to 58 px right-aligns the key label 6 px inside the slot; width and font
            // are restored for the next slot.
            r.width = 58;
            gs.font = KeyBindFont;

            GUI.Label(r, IxleniaInput.input.getKeyString((IxleniaInput.KI_Keys)(27 + i)), gs);
            r.width = 64;
            gs.font = fonts[0];
            r.x += 64;
        }
        
        // When the slot under the mouse changes or disappears, the target text that came from the
        // old slot is cleared, so OnGUI can show the new one.
        if (key != null)
        {
            if ((targetSelectString!=null)&&(targetSelectString.Equals(playGUIMouseOver)))
              targetSelectString = null;
            playGUIMouseOver = key;
        }else
        {
            if ((targetSelectString != null) && (targetSelectString.Equals(playGUIMouseOver)))
                targetSelectString = null;
            playGUIMouseOver = null;
        }
    }
    /// <summary>
    /// Four henchman strike buttons from x 129, labeled with the same keys 27 to 30 that Update
    /// maps to these strikes.
    /// </summary>
    void DrawHenchieGUIButtons(Vector3 mpos, Rect pgRect)
    {
        GUIStyle gs = new GUIStyle();
        gs.font = fonts[0];
        gs.normal.textColor = Color.white;

        Rect r = new Rect(129, 53, 64, 64);

        
        for (int i = 0; i < 4; i++)
        {
            gs.normal.textColor = Color.white;
            if (strikes[i] != null)
            {
                Texture2D img = strikes[i];
                Rect r2 = r;
                r2.x += pgRect.x;
                r2.y += pgRect.y;
                if (isMouseOverButton(mpos, r2, null))
                    img = strikes_over[i];

                if (GUI.Button(r, img, this.targetSelectGUI))
                {
                    ks.getHenchKA().setEnemyFire(true);
                    ks.getHenchKA().setEnemyStrike(i);
                }
            }

            gs.alignment = TextAnchor.LowerRight;
            gs.normal.textColor = KeyBindColour;
            r.width = 58;
            gs.font = KeyBindFont;

            GUI.Label(r, IxleniaInput.input.getKeyString((IxleniaInput.KI_Keys)(27 + i)), gs);
            r.width = 64;
            gs.font = fonts[0];
            r.x += 64;
        }
    }

    /// <summary>
    /// Only marks the options window visible; focus is left unchanged.
    /// </summary>
    public void setDrawOptions()
    {
         drawWins[(int)KE_WINDS.OPTIONS] = true;
    }

    /// <summary>
    /// Draws the options window with focus and returns whether it is still open, for callers that
    /// draw it outside the main window loop.
    /// </summary>
    public bool MenuDrawOptions()
    {
        winRects[(int)KE_WINDS.OPTIONS] = drawWindow((int)KE_WINDS.OPTIONS, option_tooltip[curLang], true); 
        return drawWins[(int)KE_WINDS.OPTIONS];
    }
    /// <summary>
    /// Per-pass drawing with early exits: no language chosen shows only the options window; an open
    /// world map shows only the map; a hidden HUD shows only the layers. Otherwise it draws the
    /// map, target box, play bar, windows, layers, dialog, HUD, strike effect and finally the
    /// cursor.
    /// </summary>
    void OnGUI()
    {
        // Until a language is picked, only the options window (which shows the language list) and
        // the cursor are drawn.
        if ((!hasLanguageID) && (this.ks))
        {
            winRects[(int)KE_WINDS.OPTIONS]
                        = drawWindow((int)KE_WINDS.OPTIONS, option_tooltip[curLang], true); 
            drawWindowLayers();
            handleMouse();
            return;
        }

        if ((!ks.isDemoMode)&&(drawWorldMap()))
        {
            handleMouse();
            return;
        }

        // While hidden, the window layers wait one second from the first hidden pass before they
        // are drawn.
        if ((noDraw) || (ixlenia == null) || (ks.LoadingScreenImage!=null))
        {
            if (mainMenuDelay == 0)
            {
                mainMenuDelay = Time.time + 1f;
            }
            else if (mainMenuDelay < Time.time)
            {
                drawWindowLayers();
                handleMouse();
            }
            return;
        }
        if (!ks.isDemoMode)
            drawMap();

        if (wq)
            wq.checkRecalc();

        // Tooltips are cleared at the start of each pass, so only hover tests in this pass can set
        // them.
        toolTipString=null;
        XPTipString = null;

        if (((targetSelectString == null)&&(playGUIMouseOver!=null)))
            targetSelectString = playGUIMouseOver;

        if (targetSelectBox)
        {


            // Battle zone display runs only when nothing usable is hovered. count is the whole
            // seconds left, for example ceil(12.3) = 13.
            if ((ks.inBattleZone) && (getColor() == Color.clear))
            {
                float count = Mathf.Ceil(ks.bz.timer - Time.time);

                int bc = ks.bz.battleCount;

                // The round ends when time is up or both the player and henchman are dead: the
                // spawner is destroyed and set to null.
                if ((!(count > 0)) || ((ks.IsDead(0)) && (ks.IsHenchieDead())))
                {
                    if (ks.bz.battleZoneSpawner != null)
                        Destroy(ks.bz.battleZoneSpawner);

                    ks.bz.battleZoneSpawner = null;
                }
                // On the final round the display shows the time recorded for the previous round.
                if (ks.bz.currentRound == ks.bz.maxRounds)
                {
                    bc--;
                    count = ks.bz.timeLeft[bc];
                }
                if (ks.bz.battleZoneSpawner == null)
                {
                    // A round is scored once: only when its timeLeft entry is still -1 and rounds
                    // remain is the time recorded and the round counter advanced.
                    if ((ks.bz.timeLeft[bc]==-1)&&(ks.bz.currentRound < ks.bz.maxRounds))
                    {                        
                        ks.bz.timeLeft[bc] = Mathf.Ceil(ks.bz.timer - Time.time);
                        ks.bz.currentRound++;
                        ks.bz.incBattleCount = true;
                        // Both dead: the round is lost, and on the last round the player is
                        // revived at a shrine; otherwise the next round starts 15 s later.
                        if ((ks.IsDead(0)) && (ks.IsHenchieDead()))
                        {
                            ks.bz.winRound[bc] = false;
                            if (ks.bz.currentRound >= ks.bz.maxRounds)
                            {
                                ka.rezAtShrine();
                                ks.bz.battleCount++;
                               
                            }
                            else
                            {
                                ks.bz.nextRoundTimer = Time.time + 15.0f;
                            }
                        }
                        else
                        {
                                // Survived: the round is won, the last round spawns the exit, and
                                // XP equals the seconds left. Example: 23 s left adds 23 XP.
                                ks.bz.winRound[bc] = true;
                                if (ks.bz.currentRound >= ks.bz.maxRounds)
                                {
                                    ks.spawnTheatreExit();
                                    ks.bz.battleCount++;
                                 
                                }
                                else
                                {
                                    ks.bz.nextRoundTimer = Time.time + 15.0f;
                                }
                                ks.addToXP(0, (int)ks.bz.timeLeft[bc]);
                        }
                        if (ks.bz.currentRound == ks.bz.maxRounds)
                        {
                            bc--;
                            if (bc < 0)
                                bc = 0;
                            ks.bz.incBattleCount =false;
                            count = ks.bz.timeLeft[bc];
                        }
                        // After the last round one random item drops above the player; on the last
                        // fight arcade modes add an uber item, while survival drops one more
                        // random and one uber item.
                        if (ks.bz.currentRound >= ks.bz.maxRounds)
                        {
                            inv.DropBattleZoneRandomItem(ks.getCurrentIxlenia(0).transform.position+Vector3.up);
                            if((ks.gametype == IxleniaSelect.KE_GAMES.ARCADE)||(ks.gametype == IxleniaSelect.KE_GAMES.TEAMARCADE))
                            {
                                if (ks.bz.currentFight + 1 >= ks.bz.maxFights)
                                {

                                    inv.DropBattleZoneUberRandomItem(ks.getCurrentIxlenia(0).transform.position + Vector3.up);
                                } 
                            }
                            else if (ks.gametype == IxleniaSelect.KE_GAMES.SURVIVAL)
                            {
                                if (ks.bz.currentFight + 1 >= ks.bz.maxFights)
                                {

                                    inv.DropBattleZoneRandomItem(ks.getCurrentIxlenia(0).transform.position + Vector3.up);
                                    inv.DropBattleZoneUberRandomItem(ks.getCurrentIxlenia(0).transform.position + Vector3.up);
                                } 
                            }
                        }
                    }
                   
                        count = ks.bz.timeLeft[bc];

                }

                // During the gap between rounds the countdown shows the time to the next round
                // instead.
                if (ks.bz.nextRoundTimer > 0f)
                    count = ks.bz.nextRoundTimer - Time.time;

                if (count < 0)
                    count = 0;

                // With no spawner the box shows victory or defeat for the round; otherwise it
                // shows fight and round numbers counted from 1.
                if (ks.bz.battleZoneSpawner == null)
                {

                    if (ks.bz.winRound[bc])
                        targetSelectString = getVictory()+"!!";
                    else
                        targetSelectString = getDefeated()+"!";

                }
                else
                    targetSelectString = getFight() + ": " + (ks.bz.currentFight + 1) + " " + getOf() + " " + ks.bz.maxFights + " " + getRound() + ": " + (ks.bz.currentRound + 1) + " " + getOf() + " " + ks.bz.maxRounds;

                // The English sub-line counts down to the next round and starts it when it reaches
                // 0.
                if (ks.bz.nextRoundTimer > 0f)
                {
                    targetSelectENGString = "Next Round in: " + (int)count;
                    if (count <= 0)
                    {
                        ks.nextBattleRound();
                    }
                }
                else
                    targetSelectENGString = "Time: " + (int)count;
            }




            // The box is centred horizontally at the top; with a sub-line the main text moves up
            // 10 px and the sub-line is drawn 15 px lower in font 0.
            float tW = targetSelectBox.width*0.5f;
            Rect iconLayoutRec = new Rect((int)(Screen.width/2) - tW, -2.0f, targetSelectBox.width, targetSelectBox.height);
            GUI.DrawTexture(iconLayoutRec, targetSelectBox);

            if (targetSelectENGString != null)
                iconLayoutRec.y -= 10.0f;
            if (targetSelectString != null)
                GUI.Label(iconLayoutRec, targetSelectString, this.targetSelectGUI);
            if (targetSelectENGString != null)
            {

                GUIStyle tmp = new GUIStyle(this.targetSelectGUI);
                tmp.font = fonts[0];
                iconLayoutRec.y += 15.0f;
                GUI.Label(iconLayoutRec, targetSelectENGString, tmp);
            }
        }

        // The play bar is shown only while the player, not the henchman, is controlled.
        if ((player_gui) && (!ks.henchieIsControlled))
        {
            Vector3 mpos = Input.mousePosition;
            mpos.y = Screen.height - mpos.y;

            GUI.BeginGroup(pgRect);
            {
                Rect r = pgRect; r.x = 0; r.y = 0;

                GUI.DrawTexture(r, player_gui);
                r.width = 64;
                r.height = 64;
                // The powers button is centred at the bottom of the bar and exists only while
                // hovered; clicking toggles the slotables window.
                r.x = (pgRect.width/2f)-32f+1f;
                r.y = pgRect.height - 69f;
                Rect r2 = r;
                r2.x += pgRect.x;
                r2.y += pgRect.y;
                if ((isMouseOverButton(mpos, r2, null)) && (GUI.Button(r, powers_over, new GUIStyle())))
                {
                    drawWins[(int)KE_WINDS.SLOTABLES] = !drawWins[(int)KE_WINDS.SLOTABLES];
                    if (drawWins[(int)KE_WINDS.SLOTABLES])
                    {
                        setWinFocus((int)KE_WINDS.SLOTABLES);
                        Slots.slotsWin(true);
                    }
                    else
                        Slots.slotsWin(false);
                }

                DrawPlayGUIButtons(mpos, pgRect);
            }

            GUI.EndGroup();

            // Overlay 1 is 128 px above the bottom and centred on a 1024 px wide area; its help
            // button sits 370 px right of centre.
            Vector2 overLayPos = new Vector2(Screen.width / 2f - 512f, Screen.height - 128);
            drawOverLay(overLayPos, 1);

            if (hudHelp)
            {
                Texture2D tImg = hudHelp;
                Rect tRect = new Rect(Screen.width / 2f + 370, Screen.height - 22, 16, 16);
                if (isMouseOverButton(mpos, tRect, help_tooltip[curLang]))
                    tImg = hudHelp_over;
                if (GUI.Button(tRect, tImg, new GUIStyle()))
                {
                    hudInfoBool[1] = !hudInfoBool[1];
                }
            }
        }
        else if ((henchie_bar) && (ks.henchieIsControlled))
        {

            Rect pgRect2 = new Rect((int)(Screen.width / 2) - (henchie_bar.width * 0.5f), Screen.height - henchie_bar.height+7, henchie_bar.width, henchie_bar.height);

            Vector3 mpos = Input.mousePosition;
            mpos.y = Screen.height - mpos.y;

            GUI.BeginGroup(pgRect2);
            {
                Rect r = pgRect2; r.x = 0; r.y = 0;

                GUI.DrawTexture(r, henchie_bar);

                DrawHenchieGUIButtons(mpos, pgRect2);
            }

            GUI.EndGroup();

        }

        if (ks)
            ks.drawMapInfoOnMouse();

        int i;
        TextAsset tooltipText = null;
        // Draws every window in winFocus order, so later entries are on top and the last has
        // focus.
        for (i = 0; i < winFocus.Length; i++)
        {
            // Hidden windows pass their callback to setDrawWins and are skipped.
            if (!drawWins[winFocus[i]])
            {
                setDrawWins(winFuncs[winFocus[i]]);
                continue;
            }
            tooltipText = null;
            switch ((KE_WINDS)winFocus[i])
            {
                case KE_WINDS.ICONBAR:
                    tooltipText = menu_tooltip[curLang];
                    break;
                case KE_WINDS.EMOTES:
                    tooltipText = emote_tooltip[curLang];
                    break;
                case KE_WINDS.OPTIONS: 
                    tooltipText = option_tooltip[curLang]; 
                    break;
                case KE_WINDS.INVENTORY:
                    tooltipText = inventory_tooltip[curLang];
                    break;
                case KE_WINDS.KARA:
                    tooltipText = kara_tooltip[curLang];
                    break;
            }
            bool focus = false;
            if (i == winFocus.Length - 1)
                focus = true;
            // In demo and tutorial modes a visible window with no callback is not drawn.
            if((ks.isDemoMode||ks.isTutorial)&&(winFuncs[winFocus[i]]==null))
                continue;
            winRects[winFocus[i]] = drawWindow(winFocus[i], tooltipText, focus);

            //this is to fix window offscreen
            if (winRects[winFocus[i]].y < 0)
                winRects[winFocus[i]].y = 0;
            // Example: a 400 px wide window at x 900 on a 1024 px screen is moved to x 624.
            if ((winRects[winFocus[i]].y + winRects[winFocus[i]].height) > Screen.height)
                winRects[winFocus[i]].y = Screen.height - winRects[winFocus[i]].height;
            if (winRects[winFocus[i]].x < 0)
                winRects[winFocus[i]].x = 0;
            if ((winRects[winFocus[i]].x + winRects[winFocus[i]].width) > Screen.width)
                winRects[winFocus[i]].x = Screen.width - winRects[winFocus[i]].width;

            // The stats help overlay is drawn at the stats window rectangle.
            if (winFocus[i] == (int)KE_WINDS.STATS)
            {
                ks.drawStatsHelpOverLay(winRects[winFocus[i]]);
            }
            // Close hooks run when drawWindow closed a window this pass. Inventory and collection
            // are set visible again and then toggled, leaving the toggle to close them; other
            // windows release textures, close the doll, or save.
            if ((winFocus[i] == (int)KE_WINDS.INVENTORY) && (!drawWins[winFocus[i]]))
            {

                drawWins[winFocus[i]] = true;
                inv.toggleInventory(inventoryID);
                if (tt)
                    tt.removeTexture(gameObject, true);
            }
            else if ((winFocus[i] == (int)KE_WINDS.PAPERDOLL) && (!drawWins[winFocus[i]]))
            {
                ks.closeDoll(inventoryID);
            }
            else if ((winFocus[i] == (int)KE_WINDS.COH) && (!drawWins[winFocus[i]]))
            {
                drawWins[winFocus[i]] = true;
                inv.toggleCOH(inventoryID);
                if (tt)
                    tt.removeTexture(gameObject, true);
            }
            else if ((winFocus[i] == (int)KE_WINDS.SLOTABLES) && (!drawWins[winFocus[i]]))
            {
                Slots.slotsWin(false);
            }
            else if ((winFocus[i] == (int)KE_WINDS.MOVIE) && (!drawWins[winFocus[i]]))
            {
                clearMoveTexture();
            }
            else if ((winFocus[i] == (int)KE_WINDS.QUEST) && (!drawWins[winFocus[i]]))
            {
                if (wq)
                {
                    wq.removeTextures(ks.gameScene, ks.gameAct);

                    wq.close();
                }
            }
            else if ((winFocus[i] == (int)KE_WINDS.QUESTLOG) && (!drawWins[winFocus[i]]))
            {
                if (httpQ)
                {
                    httpQ.removeTextures(ks.gameScene, ks.gameAct);
                }
            }
            else if ((winFocus[i] == (int)KE_WINDS.KARA) && (!drawWins[winFocus[i]]))
            {
                if (Slots)
                    Slots.updateAllSlotQty(inventoryID);
                if (ks)
                    ks.saveRealmsToDB(inventoryID);

            }


        }
        // On action release, not dragging a window or an item, focus moves to the topmost visible
        // window under the mouse.
        if ((IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.actionButton))
            && (winIDDragging==-1)&&(!inv.isDragNDrop()))
        {
            if ((!winIsDragging))
            {
                Vector3 tmpMP = Input.mousePosition;
                tmpMP.y = Screen.height - tmpMP.y;
                int overWinNum = -1;
                for (int j = winFocus.Length - 1; j >= 0; j--)
                {
                    if (!drawWins[winFocus[j]])
                        continue;
                    // If the focused window is visible and under the mouse the search stops, so a
                    // click on it changes nothing.
                    if (drawWins[winFocus[MaxWins - 1]])
                        if (isMouseOverButton(tmpMP, winRects[winFocus[MaxWins - 1]], null))
                            break;

                    if (isMouseOverButton(tmpMP, winRects[winFocus[j]], null))
                    {
                        overWinNum = winFocus[j];
                        break;
                    }

                }
                if (overWinNum > -1)
                {
                    // The paper doll takes focus only when the click is not over its avatar.
                    if (overWinNum == (int)KE_WINDS.PAPERDOLL)
                    {
                        if (inv.getOverAvatar()==-1)
                            setWinFocus(overWinNum);
                    }
                    else
                        setWinFocus(overWinNum);
                }
            }
        }

        // Layers are drawn after all windows, so they appear above them.
        drawWindowLayers();

        if ((kdw)&&((kdw.enabled)&&(drawKDW<Time.time)))
        {
            // In act 1, scene 1 of adobe_inside the quest dialog opens when the act changed since
            // it was last shown.
            if ((lastAct != ks.gameAct) && (ks.gameAct == 1) && (ks.gameScene == 1) && (Application.loadedLevelName.Equals("adobe_inside")))
            {
                showQuestDialog();
            }
            kdw.drawDialog();
        }
        if (ka)
            ka.doGUI();
        if (inv)
            inv.drawDragNDrop();
        Slots.drawGUI();
        drawHud(0);

        if ((strikeFXPos > -1) && (strikeFXs != null) && (strikeFX < strikeFXs.Length))
        {
            // Frame index computed before stepping. Example: strike 2 shows frames 6, 7, 8 at 0.04
            // s each, then stops.
            int pos = (strikeFX * 3) + strikeFXPos;

            if (strikeFXTimer < Time.time)
            {
                strikeFXTimer = Time.time + 0.04f;
                strikeFXPos++;
                if (strikeFXPos == 3)
                {
                    strikeFXPos = 2;

                    strikeFXPos = -1;
                }
            }

            if (pos < strikeFXs.Length)
            {
                Rect tRec = new Rect(Screen.width / 2f - 242f - strikeFXs[pos].width * 0.5f, 120.0f - strikeFXs[pos].height * 0.5f, strikeFXs[pos].width, strikeFXs[pos].height);
                GUI.DrawTexture(tRec, strikeFXs[pos]);
            }

        }

        if (ks)
            ks.drawGUI();
        // Marks that a full pass ran this frame, allowing group head cameras to render on the next
        // pass.
        lastDrawHud_groupFrame = Time.frameCount;
        if ((mouseOverPickup != null) && (inv != null) && (mouseOverPickup.invAttrs!=null) && (mouseOverPickup.invAttrs.Length>0))
            inv.do3DWorldMagicPopup(mouseOverPickup.invAttrs);
        // The cursor and tooltip are drawn last so they appear above everything.
        handleMouse();
        
    }
    /// <summary>
    /// Returns the word for the current language, or an empty string for an id outside KE_LANG.
    /// </summary>
    private string getFight()
	{
		string t = "";
		if(getCurLangID()==(int)KE_LANG.ENGLISH)
			t = "Fight";
		else if (getCurLangID()==(int)KE_LANG.CHINESE) 
			t= "战斗";//Battle
		else if (getCurLangID()==(int)KE_LANG.DUTCH) 
			t= "Strijd";//Battle
		else if (getCurLangID()==(int)KE_LANG.FRENCH) 
			t= "Combat";//Battle
		else if (getCurLangID()==(int)KE_LANG.GERMAN) 
			t= "Kampf";//Battle
		else if (getCurLangID()==(int)KE_LANG.GREEK) 
			t= "Πάλη";//Battle
		else if (getCurLangID()==(int)KE_LANG.ITALIAN) 
			t= "Lotta";//Battle
		else if (getCurLangID()==(int)KE_LANG.JAPANESE) 
			t= "戦い";//Battle
		else if (getCurLangID()==(int)KE_LANG.KOREAN) 
			t= "전투";//Battle
		else if (getCurLangID()==(int)KE_LANG.PORTUGUESE) 
			t= "Luta";//Battle
		else if (getCurLangID()==(int)KE_LANG.RUSSIAN) 
			t= "Драка";//Battle
		else if (getCurLangID()==(int)KE_LANG.SPANISH) 
			t= "Lucha";//Battle
		return t;
	}
	/// <summary>
	/// Localized label for the battle round; empty for an unknown language id.
	/// </summary>
	private string getRound()
	{
		string t = "";
		if(getCurLangID()==(int)KE_LANG.ENGLISH)
			t = "Round";
		else if (getCurLangID()==(int)KE_LANG.CHINESE) 
			t= "圆";
		else if (getCurLangID()==(int)KE_LANG.DUTCH) 
			t= "Ronde";
		else if (getCurLangID()==(int)KE_LANG.FRENCH) 
			t= "Rond";
		else if (getCurLangID()==(int)KE_LANG.GERMAN) 
			t= "Rund";
		else if (getCurLangID()==(int)KE_LANG.GREEK) 
			t= "Κύκλος";
		else if (getCurLangID()==(int)KE_LANG.ITALIAN) 
			t= "Rotondo";
		else if (getCurLangID()==(int)KE_LANG.JAPANESE) 
			t= "円形";
		else if (getCurLangID()==(int)KE_LANG.KOREAN) 
		{
			t= "둥근";
		}
		else if (getCurLangID()==(int)KE_LANG.PORTUGUESE) 
			t= "Redondo";
		else if (getCurLangID()==(int)KE_LANG.RUSSIAN) 
			t= "Кругло";
		else if (getCurLangID()==(int)KE_LANG.SPANISH) 
			t= "Redondo";

		return t;
	}
	/// <summary>
	/// Localized word placed between a number and its total; some languages use an empty string.
	/// </summary>
	private string getOf()
	{
		string t = "";
		if(getCurLangID()==(int)KE_LANG.ENGLISH)
			t = "of";
		else if (getCurLangID()==(int)KE_LANG.CHINESE) 
		{
			t= "";//no of
		}
		else if (getCurLangID()==(int)KE_LANG.DUTCH) 
			t= "van";
		else if (getCurLangID()==(int)KE_LANG.FRENCH) 
			t= "de";
		else if (getCurLangID()==(int)KE_LANG.GERMAN) 
			t= "von";
		else if (getCurLangID()==(int)KE_LANG.GREEK) 
			t= "";//no of
		else if (getCurLangID()==(int)KE_LANG.ITALIAN) 
			t= "di";
		else if (getCurLangID()==(int)KE_LANG.JAPANESE) 
			t= "の";
		else if (getCurLangID()==(int)KE_LANG.KOREAN) 
			t= "의";
		else if (getCurLangID()==(int)KE_LANG.PORTUGUESE) 
			t= "de";
		else if (getCurLangID()==(int)KE_LANG.RUSSIAN) 
			t= "0";//there is a zero!
		else if (getCurLangID()==(int)KE_LANG.SPANISH) 
			t= "de";
		
		return t;
	}

	
    /// <summary>
    /// Localized win label; OnGUI appends "!!" to it.
    /// </summary>
    private string getVictory()
	{
		string t = "";
		if(getCurLangID()==(int)KE_LANG.ENGLISH)
			t = "Victory";
		else if (getCurLangID()==(int)KE_LANG.CHINESE) 
			t= "胜利";
		else if (getCurLangID()==(int)KE_LANG.DUTCH) 
			t= "Overwinning";
		else if (getCurLangID()==(int)KE_LANG.FRENCH) 
			t= "Victoire";
		else if (getCurLangID()==(int)KE_LANG.GERMAN) 
			t= "Sieg";
		else if (getCurLangID()==(int)KE_LANG.GREEK) 
			t= "Νίκη";
		else if (getCurLangID()==(int)KE_LANG.ITALIAN) 
			t= "Vittoria";
		else if (getCurLangID()==(int)KE_LANG.JAPANESE) 
			t= "勝利";
		else if (getCurLangID()==(int)KE_LANG.KOREAN) 
			t= "승리";
		else if (getCurLangID()==(int)KE_LANG.PORTUGUESE) 
			t= "Vitória";
		else if (getCurLangID()==(int)KE_LANG.RUSSIAN) 
			t= "Победа";
		else if (getCurLangID()==(int)KE_LANG.SPANISH) 
			t= "Victoria";
		return t;
	}

	/// <summary>
	/// Localized loss label; OnGUI appends "!" to it.
	/// </summary>
	private string getDefeated()
	{
		string t = "";
		if(getCurLangID()==(int)KE_LANG.ENGLISH)
			t = "Defeated";
		else if (getCurLangID()==(int)KE_LANG.CHINESE) 
			t= "击败";
		else if (getCurLangID()==(int)KE_LANG.DUTCH) 
			t= "Verslagen";
		else if (getCurLangID()==(int)KE_LANG.FRENCH) 
			t= "Défait";
		else if (getCurLangID()==(int)KE_LANG.GERMAN) 
			t= "Besiegt";
		else if (getCurLangID()==(int)KE_LANG.GREEK) 
			t= "Νικημένος";
		else if (getCurLangID()==(int)KE_LANG.ITALIAN) 
			t= "Sconfigguto";
		else if (getCurLangID()==(int)KE_LANG.JAPANESE) 
			t= "敗北させる";
		else if (getCurLangID()==(int)KE_LANG.KOREAN) 
			t= "격파하는";
		else if (getCurLangID()==(int)KE_LANG.PORTUGUESE) 
			t= "Derrotado";
		else if (getCurLangID()==(int)KE_LANG.RUSSIAN) 
			t= "Нанесено поражение";
		else if (getCurLangID()==(int)KE_LANG.SPANISH) 
			t= "Derrotado";
		
		return t;
	}

    /// <summary>
    /// Compacts the layer list after every Update, so layers that did not register this frame are
    /// dropped before the next one.
    /// </summary>
    private void LateUpdate()
    {
        cleanUpLayers();
    }
    /// <summary>
    /// Starts the three-frame strike effect for strike.
    /// </summary>
    public void setStrikeFX(int strike)
    {
        strikeFXTimer = Time.time + 0.05f;
        strikeFXPos = 0;
        strikeFX = strike;
    }
	/// <summary>
	/// Draws the navigation map only while it is switched on and the map component exists.
	/// </summary>
	private void drawMap()
	{
		if((map)&&(navMapOnOff))
		{
			map.drawMap(mapHUD);
		}
	}

    /// <summary>
    /// Draws the world map when it is open and returns whether it is open, so OnGUI can skip the
    /// rest; demo and tutorial modes always return false.
    /// </summary>
    private bool drawWorldMap()
    {
        if (ks)
        {
            if ((ks.isDemoMode) || (ks.isTutorial))
                return false;
        }

        if ((wMapGUI) && (worldOnOff))
            wMapGUI.drawMap();

        return worldOnOff;
    }

    /// <summary>
    /// Clears the popup flag one second after it started.
    /// </summary>
    IEnumerator resetGuiWindowPopupInUse()
    {
        yield return new WaitForSeconds(1f);
        guiWindowPopupInUse = false;
    }

    /// <summary>
    /// Closing starts the delayed reset and opening stops it by name; StopCoroutine with a string
    /// only stops coroutines started with that same string, so both calls use it.
    /// </summary>
    public void guiWindowPopup(bool inBool)
    {
        if (!inBool)
        {
            StartCoroutine("resetGuiWindowPopupInUse");
        }
        else
        {
            StopCoroutine("resetGuiWindowPopupInUse");
            guiWindowPopupInUse = inBool;
        }
    }
    /// <summary>
    /// True when the HUD is hidden, a popup is active, the world map is open, or the mouse is
    /// inside any layer rectangle, including layers whose drawWin is false.
    /// </summary>
    private bool isWindowOpen()
    {
        if((noDraw)||(guiWindowPopupInUse)||(worldOnOff))
            return true;

        if (layers != null)
        {
            Vector3 tmpMP = Input.mousePosition;
            tmpMP.y = Screen.height - tmpMP.y;
            for (int i = 0; i < layers.Length;i++ )
            {
                if ((tmpMP.x > layers[i].winRect.x) && (tmpMP.x < layers[i].winRect.x + layers[i].winRect.width) && (tmpMP.y > layers[i].winRect.y) && (tmpMP.y < layers[i].winRect.y + layers[i].winRect.height))
                    return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Draws the software cursor at its hotspot offset and the current tooltip; the hardware cursor
    /// is hidden only while the drawn cursor's corner is on screen.
    /// </summary>
    public void handleMouse()
    {
        if (cursorIsVisible)
        {
            cursorSize = 32;
            // Over the quest log, the stylus cursor is drawn at 64 px.
            if (drawWins[(int)KE_WINDS.QUESTLOG])
            {
                Vector3 newMpos = Input.mousePosition;
                newMpos.y = Screen.height - newMpos.y;
                if (validateFocus(winFuncs[(int)MouseOver3D.KE_WINDS.QUESTLOG], newMpos))
                {
                    mouseCursor = stylusCursor;
                    cursorSize = 64;
                }
            }

            // Offsets place the hotspot: default at the top-left corner, pickup at the bottom-left
            // corner, combat magic at the bottom-right corner, stylus 48 px up, and other cursors
            // at the centre.
            Vector3 mOffSet = new Vector3(16, 16, 0);
            if (mouseCursor == defaultCursor)
            {
                mOffSet.x = 0;
                mOffSet.y = 0;
            }
            else if (mouseCursor == pickupCursor)
            {
                mOffSet.x = 0;
                mOffSet.y = 32;
            }
            else if (mouseCursor == combatmagicCursor)
            {
                mOffSet.x = 32;
                mOffSet.y = 32;
            }
            else if (mouseCursor == stylusCursor)
            {
                mOffSet.x = 0;
                mOffSet.y = 48;
            }
            
            Vector3 pos = Input.mousePosition;
            Rect r = new Rect((pos.x - mOffSet.x), (Screen.height - pos.y) - mOffSet.y, cursorSize, cursorSize);
            // Example: pickup cursor at mouse y 760 on a 768 px screen gives r.y 8 - 32 = -24, so
            // the hardware cursor is shown instead.
            if (r.x>-1&& r.x < Screen.width && r.y > -1 && r.y < Screen.height)
            {
                 GUI.DrawTexture(r, mouseCursor);          
            
                Screen.showCursor = false;
            }
            else
            {
                Screen.showCursor = true;
            }

            // A regular tooltip wins over the XP text; the XP text uses font 0.
            if (toolTipString != null)
            {
                GUI.Label(toolTipRect, toolTipString, toolTipGUI);
            }
            else if (XPTipString != null)
            {
                GUIStyle tmp = new GUIStyle(toolTipGUI);
                tmp.font = fonts[0];
                GUI.Label(toolTipRect, XPTipString, tmp);
            }
        }
    }

    /// <summary>
    /// Icon bar: left column run, tome, character sheet and forge from (32, 32); right column
    /// inventory, quest, options and help from x 144; quit below at x 96. Hover tests use screen
    /// rectangles offset by rPos, and the letter labels sit 55 px to the right.
    /// </summary>
    void iconBar(Rect rPos, bool hasFocus)
    {
        Vector2 iconLayout = new Vector2(32, 32);
        GUIContent gc = new GUIContent();
        Vector3 mpos = Input.mousePosition;
        mpos.y = Screen.height - mpos.y;
        int iconSize = 64;

        Color tmp = Color.white;
        if (!hasFocus)
            tmp = Color.gray;
        EmoteGS.normal.textColor = tmp;

        // iconLayoutRec is window-relative and is stepped down 64 px per icon; oR is the same
        // rectangle in screen space for hover tests.
        Rect iconLayoutRec = new Rect(iconLayout.x, iconLayout.y, iconSize, iconSize);
        Rect oR = iconLayoutRec;
        Rect lR = oR;
        lR.x += 55;
        lR.width = 18;
        lR.height = 18;

        if (run != null)
        {
            gc.text = "R";
            
            TextAsset t1 = run_tooltip[curLang];

            if (kc.IsRunning())
            {
                t1 = run_tooltip[curLang];
            }
            else
            {
                t1 = walk_tooltip[curLang];
            }
            bool mOver = false;

            oR = iconLayoutRec;
            oR.x += rPos.x;
            oR.y += rPos.y;
            if ((hasFocus)&&(isMouseOverButton(mpos, oR, t1))) mOver = true;

            if ((run != null) && (kc.IsRunning()))
            {
                if (mOver)
                    gc.image = run_over;
                else
                    gc.image = run; 
            }
            else if ((walk != null) && (!kc.IsRunning()))
            {
                gc.image = walk;
                if (mOver)
                    gc.image = walk_over;
                else
                    gc.image = walk;
            }

            // KOButton triggers only with focus, so an unfocused icon bar ignores clicks.
            if (KOButton(hasFocus, oR, iconLayoutRec, gc.image, GuiSkin.button))
            {
                kc.toggle_RunWalk();

            }
            lR.y = iconLayoutRec.y + 45;

            GUI.Label(lR, gc.text, EmoteGS);
        }
        if (tome != null)
        {
            iconLayoutRec.y += iconSize;
            gc.text = "T";
            oR = iconLayoutRec;
            oR.x += rPos.x;
            oR.y += rPos.y;

            if ((hasFocus) && (isMouseOverButton(mpos, oR, tome_tooltip[curLang])))
                gc.image = tome_over;
            else
                gc.image = tome;

            // In demo-story or tutorial mode the icon is drawn with the na_indemo image over it
            // and cannot be clicked.
            if ((ks)&&((ks.webQuestIsDemoStoryMode)||(ks.isTutorial)))
            {
                GUI.Box(iconLayoutRec, gc, GuiSkin.button);
                gc.image = na_indemo;
                GUI.Box(iconLayoutRec, gc, GuiSkin.button);
            }
            else if (!hasFocus)
                GUI.Box(iconLayoutRec, gc, GuiSkin.button);
            else
                GUI.Button(iconLayoutRec, gc, GuiSkin.button);
            lR.y = iconLayoutRec.y + 45;
            GUI.Label(lR, gc.text, EmoteGS);
        }
        if (charSheet != null)
        {
            iconLayoutRec.y += iconSize;
            gc.text = "C";
            oR = iconLayoutRec;
            oR.x += rPos.x;
            oR.y += rPos.y;
            if ((hasFocus) && (isMouseOverButton(mpos, oR, charSheet_tooltip[curLang])))
                gc.image = charSheet_over;
            else
                gc.image = charSheet;

            if (KOButton(hasFocus, oR, iconLayoutRec, gc.image, GuiSkin.button))
            {
                drawWins[(int)KE_WINDS.STATS] = !drawWins[(int)KE_WINDS.STATS];
                if (drawWins[(int)KE_WINDS.STATS])
                {
                    setWinFocus((int)KE_WINDS.STATS);
                    statsID = 0;
                    isHenchie = false;
                    isNetPlayer = -1;
                }
            }
            lR.y = iconLayoutRec.y + 45;
            GUI.Label(lR, gc.text, EmoteGS);
        }
        if (kara != null)
        {
            iconLayoutRec.y += iconSize;
            gc.text = "K";
            oR = iconLayoutRec;
            oR.x += rPos.x;
            oR.y += rPos.y;

            if ((hasFocus) && (isMouseOverButton(mpos, oR, kara_tooltip[curLang])))
                gc.image = kara_over;
            else
                gc.image = kara;

            if ((ks) && ((ks.webQuestIsDemoStoryMode) || (ks.isTutorial)))
            {
                GUI.Box(iconLayoutRec, gc, GuiSkin.button);
                gc.image = na_indemo;
                GUI.Box(iconLayoutRec, gc, GuiSkin.button);
            }
            else if (KOButton(hasFocus, oR, iconLayoutRec, gc.image, GuiSkin.button))
            {
                drawWins[(int)KE_WINDS.KARA] = !drawWins[(int)KE_WINDS.KARA];
                if (drawWins[(int)KE_WINDS.KARA])
                    setWinFocus((int)KE_WINDS.KARA);
                else
                {
                    if(Slots)
                        Slots.updateAllSlotQty(inventoryID);
                    if (ks)
                        ks.saveRealmsToDB(inventoryID);

                }
            }
            lR.y = iconLayoutRec.y + 45;
            GUI.Label(lR, gc.text, EmoteGS);
        }
        // y starts at -32 so the first += 64 puts the right column at y 32, level with the left
        // one.
        iconLayoutRec.x = 144;
        iconLayoutRec.y = -32f;
        lR.x = iconLayoutRec.x + 55;

        if (inventory != null)
        {
            iconLayoutRec.y += iconSize;
            gc.text = "I";
            oR = iconLayoutRec;
            oR.x += rPos.x;
            oR.y += rPos.y;

            if ((hasFocus) && (isMouseOverButton(mpos, oR, inventory_tooltip[curLang])))
                gc.image = inventory_over;
            else
                gc.image = inventory;

            if ((ks)&&((ks.webQuestIsDemoStoryMode)||(ks.isTutorial)))
            {
                GUI.Box(iconLayoutRec, gc, GuiSkin.button);
                
                gc.image = na_indemo;
                GUI.Box(iconLayoutRec, gc, GuiSkin.button);
            }
            else if (KOButton(hasFocus, oR, iconLayoutRec, gc.image, GuiSkin.button))
            {
                inv.toggleInventory(inventoryID);
            }
            lR.y = iconLayoutRec.y + 45;
            GUI.Label(lR, gc.text, EmoteGS);
        }
        if (quest != null)
        {
            iconLayoutRec.y += iconSize;
            gc.text = "J";
            oR = iconLayoutRec;
            oR.x += rPos.x;
            oR.y += rPos.y; 
            if ((hasFocus) && (isMouseOverButton(mpos, oR, quest_tooltip[curLang])))
                gc.image = quest_over;
            else
                gc.image = quest;

            if ((ks) && ((ks.webQuestIsDemoStoryMode) || (ks.isTutorial)))
            {
                GUI.Box(iconLayoutRec, gc, GuiSkin.button);
                gc.image = na_indemo;
                GUI.Box(iconLayoutRec, gc, GuiSkin.button);
            }
            else if (KOButton(hasFocus, oR, iconLayoutRec, gc.image, GuiSkin.button))
            {
                lastAct = ks.gameAct;
                if ((ks.webQuestIsDemoStoryMode) || (ks.isTutorial))
                    drawWins[(int)KE_WINDS.QUEST] = !drawWins[(int)KE_WINDS.QUEST];
                else
                    drawWins[(int)KE_WINDS.QUESTLOG] = !drawWins[(int)KE_WINDS.QUESTLOG];

                if ((drawWins[(int)KE_WINDS.QUEST]) || (drawWins[(int)KE_WINDS.QUESTLOG]))
                {
                    if (drawWins[(int)KE_WINDS.QUEST])
                        setWinFocus((int)KE_WINDS.QUEST);
                    else
                        setWinFocus((int)KE_WINDS.QUESTLOG);

                    if (wq)
                    {
                        wq.setGameSceneAct();
                        wq.calcRect();
                    }
                }
                else
                {
                    if (wq)
                    {
                        wq.removeTextures(ks.gameScene, ks.gameAct);

                        wq.close();
                    }
                }
            }
            lR.y = iconLayoutRec.y + 45;
            GUI.Label(lR, gc.text, EmoteGS);
            
        }
        if (option != null)
        {
            iconLayoutRec.y += iconSize;

            gc.text = "";
            oR = iconLayoutRec;
            oR.x += rPos.x;
            oR.y += rPos.y;
            if ((hasFocus) && (isMouseOverButton(mpos, oR, option_tooltip[curLang])))
                gc.image = option_over;
            else
                gc.image = option;

            if (KOButton(hasFocus, oR, iconLayoutRec, gc.image, GuiSkin.button))
            {
                drawWins[(int)KE_WINDS.OPTIONS] = !drawWins[(int)KE_WINDS.OPTIONS];
                if (drawWins[(int)KE_WINDS.OPTIONS])
                {
                    setWinFocus((int)KE_WINDS.OPTIONS);
                }

            }
        }
        if (help != null)
        {
            iconLayoutRec.y += iconSize;
            gc.text = "H";
            oR = iconLayoutRec;
            oR.x += rPos.x;
            oR.y += rPos.y;
            if ((hasFocus) && (isMouseOverButton(mpos, oR, help_tooltip[curLang])))
                gc.image = help_over;
            else
                gc.image = help;

            if (!hasFocus)
                GUI.Box(iconLayoutRec, gc, GuiSkin.button);
            else
                GUI.Button(iconLayoutRec, gc, GuiSkin.button);
            lR.y = iconLayoutRec.y + 45;
            GUI.Label(lR, gc.text, EmoteGS);
        }
        // Quit is placed 16 px lower and centred between the columns.
        iconLayoutRec.y += 16f;
        iconLayoutRec.x = 96.0f;
        lR.x = iconLayoutRec.x + 55;
        if (quit != null)
        {
            iconLayoutRec.y += iconSize;
            oR = iconLayoutRec;
            oR.x += rPos.x;
            oR.y += rPos.y;
            if ((hasFocus) && (isMouseOverButton(mpos, oR, quit_tooltip[curLang])))
                gc.image = quit_over;
            else
                gc.image = quit;

            if (KOButton(hasFocus, oR, iconLayoutRec, gc.image, GuiSkin.button))
            {
                ks.Quit();
            }
        }

    }
    public int getCurLangID()
	{
		return this.curLang;
	}
    /// <summary>
    /// Lowercase language name for curLang in KE_LANG order, or null for any other value.
    /// </summary>
    public string getLangString()
    {
        string str = null;
        switch (curLang)
        {
            case 0:
                str = "english";
                break;
            case 1:
                str = "chinese";
                break;
            case 2:
                str = "dutch";
                break;
            case 3:
                str = "french";
                break;
            case 4:
                str = "german";
                break;
            case 5:
                str = "greek";
                break;
            case 6:
                str = "italian";
                break;
            case 7:
                str = "japanese";
                break;
            case 8:
                str = "korean";
                break;
            case 9:
                str = "portuguese";
                break;
            case 10:
                str = "russian";
                break;
            case 11:
                str = "spanish";
                break;
        }
        return str;
    }
    /// <summary>
    /// Only Chinese, Greek, Japanese, Korean and Russian (ids 1, 5, 7, 8, 10) swap in the language
    /// font; all others keep the font passed in.
    /// </summary>
    public Font getLangFont(Font inFont)
    {
        Font tmp = inFont;
        switch (curLang)
        {
            case 1:
                tmp = fonts[curLang];
                break;
            case 5:
                tmp = fonts[curLang];
                break;
            case 7:
                tmp = fonts[curLang];
                break;
            case 8:
                tmp = fonts[curLang];
                break;
            case 10:
                tmp = fonts[curLang];
                break;

        }
        return tmp;
    }

    public Font getCurrentFont()
    {
        return fonts[curLang];
    }
    public GUIStyle getGUISkinBox()
    {
        return GuiSkin.box;
    }
    public Font getFont(int num)
    {
        return fonts[num];
    }
    public Font getFontSmall(int num)
    {
        return fonts_small[num];
    }
	public GUIStyle getToolTipGS()
	{
		return toolTipGUI;
	}
    /// <summary>
    /// Reads a localized text asset: English uses the asset text, and every other language decodes
    /// the raw bytes with UnicodeEncoding, which is UTF-16 little-endian, so those assets must be
    /// stored in that encoding. A null asset returns null.
    /// </summary>
    public string langauge(TextAsset ta)
    {
        if (ta == null)
            return null;
        if (curLang > 0)
        {
            UnicodeEncoding ue = new UnicodeEncoding();
            string msg = ue.GetString(ta.bytes);
            return msg;
        }
        return ta.text;
    }
    public Vector2 getCurrentFontSize()
    {
        return fontSizes[curLang];
    }

    /// <summary>
    /// Hiding clears the hover; a locked mouse always hides the drawn cursor, and the hardware
    /// cursor is hidden either way.
    /// </summary>
    public void showMouse(bool inBool)
    {
        if (!inBool)
            resetMouseOver();
        if (IxleniaInput.input.IsMouseLocked())
            cursorIsVisible = false;
        else
            cursorIsVisible = inBool;
        Screen.showCursor = false;
    }
    /// <summary>
    /// Maps the hovered object's tag, lowercased, to a highlight colour: use, tomeClr or breakAble.
    /// Untagged or unknown objects, and no object, give Color.clear, which callers treat as not
    /// usable.
    /// </summary>
    Color getColor()
    {
        if (mouseOverObj == null)
            return Color.clear;

        if ((mouseOverObj.gameObject.tag.ToLower().Equals("door")) || (mouseOverObj.gameObject.tag.ToLower().Equals("coh")) || (mouseOverObj.gameObject.tag.ToLower().Equals("chest")) || (mouseOverObj.gameObject.tag.ToLower().Equals("offeringbowl")) || (mouseOverObj.gameObject.tag.ToLower().Equals("krajule")) || (mouseOverObj.gameObject.tag.ToLower().Equals("potion")) || (mouseOverObj.gameObject.tag.ToLower().Equals("food")) || (mouseOverObj.gameObject.tag.ToLower().Equals("furn")) || (mouseOverObj.gameObject.tag.ToLower().Equals("item")) || (mouseOverObj.gameObject.tag.ToLower().Equals("pickable")) || (mouseOverObj.gameObject.tag.ToLower().Equals("dye_vendor")) || (mouseOverObj.gameObject.tag.ToLower().Equals("portkey")) || (mouseOverObj.gameObject.tag.ToLower().Equals("gameboard")))
            return use;
        if ((mouseOverObj.gameObject.tag.ToLower().Equals("tome")) || (mouseOverObj.gameObject.tag.ToLower().Equals("leaver")) || (mouseOverObj.gameObject.tag.ToLower().Equals("doorspawn")) || (mouseOverObj.gameObject.tag.ToLower().Equals("scribes")) || (mouseOverObj.gameObject.tag.ToLower().Equals("karajule")) || (mouseOverObj.gameObject.tag.ToLower().Equals("questobject")))
            return tomeClr;
        if (mouseOverObj.gameObject.tag.ToLower().Equals("breakable"))
            return breakAble;
        
        return Color.clear;
    }
    /// <summary>
    /// Chooses cursor, highlight and target name for a newly hovered object at distance dist.
    /// Usable objects get the pickup hand within 6.5 m; NPCs get talk within range; net players get
    /// talk and friendly or look and danger by team.
    /// </summary>
    public void chooseMouseCursor(float dist)
    {
        float MAX_DISTANCE = 6.5f;
        Color clr = getColor();
        targetSelectString = null;
        targetSelectENGString = null;
        if (clr.a != 0)
        {
            if (dist < MAX_DISTANCE)
            {
                mouseCursor = pickupCursor;
                // Dye vendors show their extra meshes only while hovered within range.
                if (mouseOverObj.gameObject.tag.ToLower().Equals("dye_vendor"))
                    dyeVendor(mouseOverObj, true);
            }
            else
                mouseCursor = lookatCursor;
            if (mouseOverObj.gameObject.tag.ToLower().Equals("krajule"))
                highLightMouseOver(true, clr, true);
            else
                highLightMouseOver(true, clr, false);
            setTargetSelectString();
        }
        else if (mouseOverObj.gameObject.tag.ToLower().Equals("npc"))
        {
            if (dist < MAX_DISTANCE)
                mouseCursor = talkCursor;
            else
                mouseCursor = lookatCursor;
            highLightMouseOver(true, NPC, false);

            // The NPC name is the second underscore-separated part of the object name with "Kid"
            // removed. Example: npc_GuardKid_01 shows Guard. Names without an underscore throw
            // here.
            string[] txt = mouseOverObj.gameObject.name.Split(new char[] { '_' });
            targetSelectString = txt[1].Replace("Kid", "");
           
        }
        else if (mouseOverObj.gameObject.tag.ToLower().Equals("netplayer"))
        {
            IxleniaAttack ka1 = (IxleniaAttack)mouseOverObj.gameObject.GetComponent(typeof(IxleniaAttack));
            IxleniaAttack ka2 = (IxleniaAttack)ks.getCurrentIxlenia(0).GetComponent(typeof(IxleniaAttack));
            if (ka1.getTeamID() == ka2.getTeamID())
            {
 
                highLightMouseOver(true, friendly, false);
                mouseCursor = talkCursor;
            }
            else
            {
            
                highLightMouseOver(true, danger, false);
                mouseCursor = lookatCursor;
            }

            IxleniaControls kc = (IxleniaControls)mouseOverObj.gameObject.GetComponent(typeof(IxleniaControls));
            targetSelectString = kc.getNetName();
        }
    }
    public void setTargetString(string inTxt)
    {
        targetSelectString = inTxt;
    }
    /// <summary>
    /// Reads the localized hover text from the MouseOverObj component and appends the pickup
    /// quantity when there is one.
    /// </summary>
    void setTargetSelectString()
    {
        if (mouseOverObj == null)
            return;

        MouseOverObj moo = (MouseOverObj)mouseOverObj.gameObject.GetComponent(typeof(MouseOverObj));
        if ((moo != null) && (moo.mouseOverText!=null))
        {
            pickup p1 = (pickup)mouseOverObj.gameObject.GetComponent(typeof(pickup));
            targetSelectString = moo.mouseOverText[curLang];
            // For Japanese the part from the first "(" moves into the sub-line with the quantity.
            // Example: "Name (Sword)" with quantity 3 gives the sub-line "(Sword) x3".
            if (curLang == 7)
            {
                string[] txt = targetSelectString.Split(new char[] { '(' });
                if (txt.Length > 1)
                    targetSelectENGString = "(" + txt[1];
                if (p1)
                    targetSelectENGString += " x" + p1.qty;
            }
            else if(p1)
                targetSelectString += " x" + p1.qty;
        }
    }
    public void setMouseCursor(Texture2D mc)
    {
        mouseCursor = mc;
    }
    /// <summary>
    /// Enables or hides the root mesh and then a chain of children: clouds_vlite, then glow_vlite
    /// under it, then glow_vlite under that; the walk stops at the first missing child.
    /// </summary>
    void dyeVendor(Transform obj, bool onOff)
    {
        MeshRenderer mr = (MeshRenderer)obj.gameObject.GetComponent(typeof(MeshRenderer));
        mr.enabled = onOff;
        Transform objTmp = obj;
        for (int e = 0; e < 3; e++)
        {
            if (e == 0)
                objTmp = objTmp.Find("clouds_vlite");
            else
                objTmp = objTmp.Find("glow_vlite");

            if (!objTmp)
                break;

            mr = (MeshRenderer)objTmp.gameObject.GetComponent(typeof(MeshRenderer));
            mr.enabled = onOff;

        }
    }
    /// <summary>
    /// Emote list with three text buttons 22 px apart from y 54: floor sit 1 plays KE_sit3, floor
    /// sit 2 plays KE_sit4, and ledge sit plays KE_sit5.
    /// </summary>
    void EmotePopup(Rect rpos, bool hasFocus)
    {
        Vector2 iconLayout = new Vector2(8, 32);
        Vector2 iconSize = new Vector2(110, 20);

        Vector3 mpos = Input.mousePosition;
        mpos.y = Screen.height - mpos.y;
        string tmp = null;
        string tmpEng = null;
        Color clr = Color.white;
        if (!hasFocus)
            clr = Color.gray;

        // Non-English labels are decoded from the raw bytes as UTF-16, the same way as langauge().
        if (curLang > 0)
        {
            UnicodeEncoding ue = new UnicodeEncoding();
            tmp = ue.GetString(chairsit[curLang].bytes);
        }
        else
            tmp = chairsit[curLang].text;//"Sit In Chair";
        tmpEng = tmp + " 1";

        Rect r = new Rect(iconLayout.x, iconLayout.y, iconSize.x, iconSize.y);
        Rect oR = r;
        oR.x += rpos.x;
        oR.y += rpos.y;
        if (curLang > 0)
        {
            UnicodeEncoding ue = new UnicodeEncoding();
            tmp = ue.GetString(floorsit[curLang].bytes);
        }
        else
            tmp = floorsit[curLang].text;//"Sit On Floor";
        tmpEng = tmp + " 1";

        iconLayout.y = iconLayout.y + (iconSize.y + 2);
        r = new Rect(iconLayout.x, iconLayout.y, iconSize.x, iconSize.y);
        oR = r;
        oR.x += rpos.x;
        oR.y += rpos.y;

        if ((hasFocus) && (isMouseOverButton(mpos, oR, null)))
            EmoteGS.normal.textColor = Color.black;
        else
            EmoteGS.normal.textColor = clr;
        if (KOButton(hasFocus, oR, r, tmpEng, EmoteGS))
        {
            EmoteAni(KWASEngine.KE_ANIMATIONINDEX.KE_sit3);
        }

        tmpEng = tmp + " 2";
        iconLayout.y = iconLayout.y + (iconSize.y + 2);

        r = new Rect(iconLayout.x, iconLayout.y, iconSize.x, iconSize.y);
        oR = r;
        oR.x += rpos.x;
        oR.y += rpos.y;

        if ((hasFocus) && (isMouseOverButton(mpos, oR, null)))
            EmoteGS.normal.textColor = Color.black;
        else
            EmoteGS.normal.textColor = clr;
        if (KOButton(hasFocus, oR, r, tmpEng, EmoteGS))
        {
            EmoteAni(KWASEngine.KE_ANIMATIONINDEX.KE_sit4);
        }

        if (curLang > 0)
        {
            UnicodeEncoding ue = new UnicodeEncoding();
            tmpEng = ue.GetString(ledgesit[curLang].bytes);
        }
        else
            tmpEng = ledgesit[curLang].text;//"Sit On Ledge";

        iconLayout.y = iconLayout.y + (iconSize.y + 2);

        r = new Rect(iconLayout.x, iconLayout.y, iconSize.x, iconSize.y);
        oR = r;
        oR.x += rpos.x;
        oR.y += rpos.y;

        if ((hasFocus) && (isMouseOverButton(mpos, oR, null)))
            EmoteGS.normal.textColor = Color.black;
        else
            EmoteGS.normal.textColor = clr;
        if (KOButton(hasFocus, oR, r, tmpEng, EmoteGS))
        {
            EmoteAni(KWASEngine.KE_ANIMATIONINDEX.KE_sit5);
        }
    }

    /// <summary>
    /// Sets the animation override; a character named with "kid" also gets its controller centre
    /// set to y 0.5 once, with a short upward nudge.
    /// </summary>
    void EmoteAni(KWASEngine.KE_ANIMATIONINDEX ani)
    {
        kc.overRideAni = ani;
        if (ixlenia.gameObject.name.ToLower().IndexOf("kid") > -1)
        {
            CharacterController cc = (CharacterController)ixlenia.gameObject.GetComponent(typeof(CharacterController));
            if (cc.center.y != 0.5f)
            {
                cc.center = new Vector3(0, 0.5f, 0);
                StartCoroutine(moveKidUp());
            }
        }
    }
    /// <summary>
    /// Raises the character 0.01 ten times at 0.05 s intervals, 0.1 units in total over about 0.55
    /// s.
    /// </summary>
    IEnumerator moveKidUp()
    {
        Vector3 pos = ixlenia.position;
        const float spd = 0.01f;
        yield return new WaitForSeconds(0.05f);
        for (int i = 0; i < 10; i++)
        {
            pos.y += spd;
            ixlenia.position = pos;
            yield return new WaitForSeconds(0.05f);
        }
    }
    /// <summary>
    /// Options window with three tabs, 80 px wide and 90 px apart: graphics, language and controls.
    /// The tab labels are indexed by curLang, so each array has twelve entries in KE_LANG order.
    /// </summary>
    void OptionWindow(Rect rpos, bool hasFocus)
    {
        if (!hasLanguageID)
        {
            langWindow(rpos, true);
            return;
        }
        string[] lang = { "language", "语言", "taal", "langue", "Sprache", "γλώσσα", "lingua", "言語", "언어", "língua", "язык", "lengua" };
        string[] keys = { "controls", "控制", "controles", "commandes", "Kontrollen", "έλεγχοι", "comandi", "制御", "통제", "controles", "управление", "controles" };
        string[] graph = { "graphics", "图表", "grafiek", "graphiques", "Grafiken", "γραφική παράσταση", "grafici", "グラフィック", "도표", "gráficos", "графики", "gráficos" };


        Vector3 mpos = Input.mousePosition;
        mpos.y = Screen.height - mpos.y;

        Rect r = new Rect(32, 48, rpos.width - 64, 32);
        GUI.BeginGroup(r);
        {

            GUIStyle tmp = new GUIStyle(GuiSkin.box);
            Color c = Color.white;
            if (!hasFocus)
                c = Color.gray;
            tmp.alignment = TextAnchor.MiddleCenter;
            tmp.font = fonts[curLang];

            // oR is group-relative for drawing; lR is the same tab in screen space, offset by the
            // window and group origin, for hover tests.
            Rect oR = new Rect(0, 0, 80, 32);
            Rect lR = oR;
            lR.x += rpos.x+32;
            lR.y += rpos.y+48;
            if ((hasFocus) && (isMouseOverButton(mpos, lR, null)))
                tmp.normal.textColor = Color.black;
            else
                tmp.normal.textColor = c;
            if (KOButton(hasFocus, lR, oR, graph[curLang], tmp))
            {
                showLang = false;
                showKeys = false;
                showGraphics = true;

            }

            oR.x += 90;
            lR.x += 90;
            if ((hasFocus) && (isMouseOverButton(mpos, lR, null)))
                tmp.normal.textColor = Color.black;
            else
                tmp.normal.textColor = c;
            if (KOButton(hasFocus, lR, oR, lang[curLang], tmp))
            {
                showLang = true;
                showKeys = false;
                showGraphics = false;
            }

            oR.x += 90;
            lR.x += 90;
            if ((hasFocus) && (isMouseOverButton(mpos, lR, null)))
                tmp.normal.textColor = Color.black;
            else
                tmp.normal.textColor = c;
            if (KOButton(hasFocus, lR, oR, keys[curLang], tmp))
            {

                showLang = false;
                showKeys = true;
                showGraphics = false;
            }
        }
        GUI.EndGroup();
        if (showGraphics)
            PerformanceTweak.stuff.showGraphics(rpos, hasFocus);
        else if (showLang)
            langWindow(rpos, hasFocus);
        else if (showKeys)
            IxleniaInput.input.showKeys(rpos, hasFocus);
    }
    /// <summary>
    /// Language list in two columns of six buttons, x 80 and x 210, 41 px apart from y 120; each
    /// name is drawn in its own language's font.
    /// </summary>
    void langWindow(Rect rpos, bool hasFocus)
    {
        Vector3 mpos = Input.mousePosition;
        mpos.y = Screen.height - mpos.y;


        Rect r = new Rect(231, 1, 32, 32);
        Rect lR = r;

        float iconSize = 41;

        bool tempB = false;
        r = new Rect(80, 120, 100, 30);

        lR = r;
        lR.x += rpos.x;
        lR.y += rpos.y;

        GUIStyle gS = new GUIStyle(GuiSkin.box);
        gS.alignment = TextAnchor.MiddleCenter;
        gS.font = fonts[0];
        Color c = Color.white;
        if (!hasFocus)
            c = Color.gray;
        if ((hasFocus) && (isMouseOverButton(mpos, lR, null)))
            gS.normal.textColor = Color.black;
        else
            gS.normal.textColor = c;
        // Without focus the entries are boxes; with focus they are buttons that set
        // currentLanguage, which Update picks up on the next frame.
        if (!hasFocus)
            GUI.Box(r, "English", gS);
        else if (GUI.Button(r, "English", gS))
        {
            if (hasFocus)
                tempB = true;
            currentLanguage = KE_LANG.ENGLISH;
        }

        r.y += iconSize;
        lR.y += iconSize;
        if ((hasFocus) && (isMouseOverButton(mpos, lR, null)))
            gS.normal.textColor = Color.black;
        else
            gS.normal.textColor = c;
        gS.font = fonts[1];
        if (!hasFocus)
            GUI.Box(r, "简体中文版", gS);
        else if (GUI.Button(r, "简体中文版", gS))
        {
            if (hasFocus)
                tempB = true;
            currentLanguage = KE_LANG.CHINESE;
        }

        r.y += iconSize;
        lR.y += iconSize;
        if ((hasFocus) && (isMouseOverButton(mpos, lR, null)))
            gS.normal.textColor = Color.black;
        else
            gS.normal.textColor = c;
        gS.font = fonts[2];
        if (!hasFocus)
            GUI.Box(r, "Nederlands", gS);
        else if (GUI.Button(r, "Nederlands", gS))
        {
            if (hasFocus)
                tempB = true;
            currentLanguage = KE_LANG.DUTCH;
        }

        r.y += iconSize;
        lR.y += iconSize;
        if ((hasFocus) && (isMouseOverButton(mpos, lR, null)))
            gS.normal.textColor = Color.black;
        else
            gS.normal.textColor = c;
        gS.font = fonts[3];
        if (!hasFocus)
            GUI.Box(r, "Français", gS);
        else if (GUI.Button(r, "Français", gS))
        {
            if (hasFocus)
                tempB = true;
            currentLanguage = KE_LANG.FRENCH;
        }

        r.y += iconSize;
        lR.y += iconSize;
        if ((hasFocus) && (isMouseOverButton(mpos, lR, null)))
            gS.normal.textColor = Color.black;
        else
            gS.normal.textColor = c;
        gS.font = fonts[4];
        if (!hasFocus)
            GUI.Box(r, "Deutsch", gS);
        else if (GUI.Button(r, "Deutsch", gS))
        {
            if (hasFocus)
                tempB = true;
            currentLanguage = KE_LANG.GERMAN;
        }

        r.y += iconSize;
        lR.y += iconSize;
        if ((hasFocus) && (isMouseOverButton(mpos, lR, null)))
            gS.normal.textColor = Color.black;
        else
            gS.normal.textColor = c;
        gS.font = fonts[5];
        if (!hasFocus)
            GUI.Box(r, "Ελληνικά", gS);
        else if (GUI.Button(r, "Ελληνικά", gS))
        {
            if (hasFocus)
                tempB = true;
            currentLanguage = KE_LANG.GREEK;
        }


        r.x = 130 + 80;
        r.y = 120;
        lR = r;
        lR.x += rpos.x;
        lR.y += rpos.y;
        if ((hasFocus) && (isMouseOverButton(mpos, lR, null)))
            gS.normal.textColor = Color.black;
        else
            gS.normal.textColor = c;
        gS.font = fonts[6];
        if (!hasFocus)
            GUI.Box(r, "Italiano", gS);
        else if (GUI.Button(r, "Italiano", gS))
        {
            if (hasFocus)
                tempB = true;
            currentLanguage = KE_LANG.ITALIAN;
        }


        r.y += iconSize;
        lR.y += iconSize;
        if ((hasFocus) && (isMouseOverButton(mpos, lR, null)))
            gS.normal.textColor = Color.black;
        else
            gS.normal.textColor = c;
        gS.font = fonts[7];
        if (!hasFocus)
            GUI.Box(r, "日本語", gS);
        else if (GUI.Button(r, "日本語", gS))
        {
            if (hasFocus)
                tempB = true;
            currentLanguage = KE_LANG.JAPANESE;
        }

        r.y += iconSize;
        lR.y += iconSize;
        if ((hasFocus) && (isMouseOverButton(mpos, lR, null)))
            gS.normal.textColor = Color.black;
        else
            gS.normal.textColor = c;
        gS.font = fonts[8];
        if (!hasFocus)
            GUI.Box(r, "한국어", gS);
        else if (GUI.Button(r, "한국어", gS))
        {
            if (hasFocus)
                tempB = true;
            currentLanguage = KE_LANG.KOREAN;
        }

        r.y += iconSize;
        lR.y += iconSize;
        if ((hasFocus) && (isMouseOverButton(mpos, lR, null)))
            gS.normal.textColor = Color.black;
        else
            gS.normal.textColor = c;
        gS.font = fonts[9];
        if (!hasFocus)
            GUI.Box(r, "Português", gS);
        else if (GUI.Button(r, "Português", gS))
        {
            if (hasFocus)
                tempB = true;
            currentLanguage = KE_LANG.PORTUGUESE;
        }

        r.y += iconSize;
        lR.y += iconSize;
        if ((hasFocus) && (isMouseOverButton(mpos, lR, null)))
            gS.normal.textColor = Color.black;
        else
            gS.normal.textColor = c;
        gS.font = fonts[10];
        if (!hasFocus)
            GUI.Box(r, "По-русски", gS);
        else if (GUI.Button(r, "По-русски", gS))
        {
            if (hasFocus)
                tempB = true;
            currentLanguage = KE_LANG.RUSSIAN;
        }


        r.y += iconSize;
        lR.y += iconSize;
        if ((hasFocus) && (isMouseOverButton(mpos, lR, null)))
            gS.normal.textColor = Color.black;
        else
            gS.normal.textColor = c;
        gS.font = fonts[11];
        if (!hasFocus)
            GUI.Box(r, "Español", gS);
        else if (GUI.Button(r, "Español", gS))
        {
            if (hasFocus)
                tempB = true;
            currentLanguage = KE_LANG.SPANISH;
        }


        // On the first pick the choice takes effect now: the options window closes and the fonts
        // and quest log are refreshed without waiting for Update.
        if (!hasLanguageID)
        {
            if (tempB)
            {
                if (ks)
                    ks.setLanguageID((int)currentLanguage);
                hasLanguageID = true;
                drawWins[(int)KE_WINDS.OPTIONS] = false;
                curLang = (int)currentLanguage;
                this.toolTipGUI.font = fonts[curLang];
                this.EmoteGS.font = fonts_small[curLang];
                this.targetSelectGUI.font = fonts[curLang];
                if (ks)
                    ks.setLanguageID((int)currentLanguage);

                if (GameObject.Find("_QuestLog"))
                {
                    QuestLog ql = (QuestLog)GameObject.Find("_QuestLog").GetComponent(typeof(QuestLog));

                    if (ql)
                        ql.setMapInfo();
                }
            }
        }

        return;
    }

    void drawInventory(Rect rPos, bool hasFocus)
    {
        if (inv)
            inv.DrawInv(inventoryID,rPos, hasFocus);

    }
    /// <summary>
    /// Chooses which stats window to draw: a group member when isNetPlayer is above -1, then the
    /// henchman, otherwise statsID.
    /// </summary>
    void drawStats(Rect rPos, bool hasFocus)
    {
        if (isNetPlayer > -1)
        {
            ks.IxleniaGroupStatsWindow(rPos, hasFocus, isNetPlayer);
        }
        else if (isHenchie)
            ks.IxleniaHenchieStatsWindow(rPos, hasFocus);
        else if (ks)
            ks.IxleniaStatsWindow(statsID, rPos, hasFocus);

    }

    void drawPaperDoll(Rect rPos, bool hasFocus)
    {
        if(ks)
            ks.IxleniaPaperDollWindow(inventoryID, rPos, hasFocus);
    }

    void drawCOH(Rect rPos, bool hasFocus)
    {
        if (ks)
            ks.IxleniaCOHWindow(inventoryID, rPos, hasFocus);
    }

    /// <summary>
    /// Stores the quest window rectangle; it is ignored before winRects exists.
    /// </summary>
    public void setQuestRect(Rect inRect)
    {
        if (winRects!=null)
            winRects[(int)KE_WINDS.QUEST]  = inRect;
    }
    /// <summary>
    /// Opens and focuses the quest window and recalculates its layout; recording the act stops the
    /// quest icon flashing.
    /// </summary>
    public void showQuestDialog()
    {
        if (wq != null)
        {
            if (drawWins==null)
                return;
            drawWins[(int)KE_WINDS.QUEST] = true;
            setWinFocus((int)KE_WINDS.QUEST);

            if (wq)
            {
                wq.setGameSceneAct();
                wq.calcRect();
            }
            lastAct = ks.gameAct;
        }
        if (httpQ)
            httpQ.setGameSceneAct();
    }
    /// <summary>
    /// Toggles rather than closes, so a call on a closed window opens it; the textures are released
    /// either way.
    /// </summary>
    public void closeQuestWindow()
    {
        drawWins[(int)KE_WINDS.QUEST] = !drawWins[(int)KE_WINDS.QUEST];
        if (wq)
        {
            wq.removeTextures(ks.gameScene, ks.gameAct);

            wq.close();
        }

    }
    /// <summary>
    /// False before the window arrays exist.
    /// </summary>
    public bool isQuestWindowOpen()
    {
        if (drawWins == null)
            return false;
        return drawWins[(int)KE_WINDS.QUEST];
    }
    /// <summary>
    /// In demo-story and tutorial mode the dialog window is drawn along with the quest window.
    /// </summary>
    void drawQuest(Rect rPos, bool hasFocus)
    {
        if (ks)
        {
            if ((ks.webQuestIsDemoStoryMode) || (ks.isTutorial))
            {
                if (wq != null)
                    wq.drawQuest(rPos, hasFocus);


                if ((kdw) && (drawWins[(int)KE_WINDS.QUEST]))
                {
                    kdw.drawDialogWindow(drawWins[(int)KE_WINDS.QUEST]);
                }
            }
            else if (wq != null)
                wq.drawQuest(rPos, hasFocus);
        }
    }
    /// <summary>
    /// Quest log window: background, four hover buttons (current, previous, next, close), then the
    /// log.
    /// </summary>
    void drawQuestLog(Rect rPos, bool hasFocus)
    {
        if (ks)
        {
            if (kdw)
            {
                kdw.drawDialogWindow(drawWins[(int)KE_WINDS.QUESTLOG]);
            }
            if (ks.QuestBg)
            {
                Rect r = new Rect(0f, 0f, (float)ks.QuestBg.width, (float)ks.QuestBg.height);
                GUI.DrawTexture(r, ks.QuestBg);
            }
            if (ks.QuestButton)
            {
                Vector3 newMpos = Input.mousePosition;
                newMpos.y = Screen.height - newMpos.y;
                Rect r = new Rect(64, 32, ks.QuestButton.width, ks.QuestButton.height);
                // Button positions are fixed per index; the hover rectangle is 42 px square,
                // offset by the window origin plus 8.
                for (int i = 0; i < 4; i++)
                {
                    switch (i)
                    {
                        case 0:
                            r.x = 48;
                            r.y = 26;
                            break;
                        case 1:
                            r.x = 90;
                            r.y = 2;
                            break;
                        case 2:
                            r.x = 160;
                            r.y = -6;
                            break;
                        case 3:
                            r.x = 202;
                            r.y = 6;
                            break;
                    }
                    Rect r2 = r;
                    r2.x += rPos.x + 8;
                    r2.y += rPos.y + 8;
                    float wh = 42.0f;
                    r2.height = wh;
                    r2.width = wh;
                    if (isMouseOverButton(newMpos, r2, null))
                    {
                        GUI.DrawTexture(r, ks.QuestButton);
                        string mouseOver = "";
                        switch (i)
                        {
                            case 0:
                                mouseOver = getCurrent();
                            break;
                            case 1:
                                mouseOver = getPrevious();
                            break;
                            case 2:
                                mouseOver = getNext();
                            break;
                            case 3:
                                mouseOver = getClose();
                                break;
                        }
                        // The hover label box is 64 px wider and shifted 32 px left so it is
                        // centred on the button.
                        r.y -= 4;
                        r.x -= 32;
                        r.width += 64;
                        GUI.Box(r, mouseOver, targetSelectGUI);
                        r.width -= 64;
                        // Acts once per frame, whatever the number of OnGUI passes.
                        if ((lastDrawQuestFrame!=Time.frameCount)&&(IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.actionButton)))
                        {
                            lastDrawQuestFrame = Time.frameCount;
                            switch (i)
                            {
                                case 0:
                                    httpQ.setGameSceneAct();
                                    break;
                                case 1:
                                    httpQ.doPrev();
                                    break;
                                case 2:
                                    httpQ.doNext();
                                    break;
                                case 3:
                                    drawWins[(int)KE_WINDS.QUESTLOG] = false;
                                    break;
                            }
                        }
                    }
                }
            }
            if ((httpQ) && (drawWins[(int)KE_WINDS.QUESTLOG]))
            {
                httpQ.drawQuest(rPos, hasFocus);
            }
        }

    }
    private string getClose()
	{
		string t="";
		if (getCurLangID()==(int)KE_LANG.ENGLISH) 
			t= "Close";
		else if (getCurLangID()==(int)KE_LANG.CHINESE) 
			t= "关闭";
		else if (getCurLangID()==(int)KE_LANG.DUTCH) 
			t= "Sluit";
		else if (getCurLangID()==(int)KE_LANG.FRENCH) 
			t= "Fin";
		else if (getCurLangID()==(int)KE_LANG.GERMAN) 
			t= "Abschluss";
		else if (getCurLangID()==(int)KE_LANG.GREEK) 
			t= "Κλείστε";
		else if (getCurLangID()==(int)KE_LANG.ITALIAN) 
			t= "Fine";
		else if (getCurLangID()==(int)KE_LANG.JAPANESE) 
			t= "終わり";
		else if (getCurLangID()==(int)KE_LANG.KOREAN) 
			t= "마지막";
		else if (getCurLangID()==(int)KE_LANG.PORTUGUESE) 
			t= "Fim";
		else if (getCurLangID()==(int)KE_LANG.RUSSIAN) 
			t= "Конец";
		else if (getCurLangID()==(int)KE_LANG.SPANISH) 
			t= "Cierre";
		return t;
	}
	
    private string getNext()
	{
		string t="";
		if(getCurLangID()==(int)KE_LANG.ENGLISH)
			t= "Next";
		else if (getCurLangID()==(int)KE_LANG.CHINESE) 
			t= "其次";
		else if (getCurLangID()==(int)KE_LANG.DUTCH) 
			t= "Daarna";
		else if (getCurLangID()==(int)KE_LANG.FRENCH) 
			t= "Après";
		else if (getCurLangID()==(int)KE_LANG.GERMAN) 
			t= "Zunächst";
		else if (getCurLangID()==(int)KE_LANG.GREEK) 
			t= "Έπειτα";
		else if (getCurLangID()==(int)KE_LANG.ITALIAN) 
			t= "Dopo";
		else if (getCurLangID()==(int)KE_LANG.JAPANESE) 
			t= "次に";
		else if (getCurLangID()==(int)KE_LANG.KOREAN) 
			t= "다음으로";
		else if (getCurLangID()==(int)KE_LANG.PORTUGUESE) 
			t= "Em seguida";
		else if (getCurLangID()==(int)KE_LANG.RUSSIAN) 
			t= "Затем";
		else if (getCurLangID()==(int)KE_LANG.SPANISH) 
			t= "Después";
		return t;
	}
	
    private string getPrevious()
	{
		string t="";
		if(getCurLangID()==(int)KE_LANG.ENGLISH)
			t= "Previous";
		else if (getCurLangID()==(int)KE_LANG.CHINESE) 
			t= "早先";
		else if (getCurLangID()==(int)KE_LANG.DUTCH) 
			t= "Vorig";
		else if (getCurLangID()==(int)KE_LANG.FRENCH) 
			t= "Précédent";
		else if (getCurLangID()==(int)KE_LANG.GERMAN) 
			t= "Vorhergehend";
		else if (getCurLangID()==(int)KE_LANG.GREEK) 
			t= "Προηγούμενος";
		else if (getCurLangID()==(int)KE_LANG.ITALIAN) 
			t= "Precedente";
		else if (getCurLangID()==(int)KE_LANG.JAPANESE) 
			t= "前";
		else if (getCurLangID()==(int)KE_LANG.KOREAN) 
			t= "이전";
		else if (getCurLangID()==(int)KE_LANG.PORTUGUESE) 
			t= "Precedente";
		else if (getCurLangID()==(int)KE_LANG.RUSSIAN) 
			t= "Предыдуще";
		else if (getCurLangID()==(int)KE_LANG.SPANISH) 
			t= "Anterior";
		return t;
	}
	
	private string getCurrent()
	{
		string t="";
		if(getCurLangID()==(int)KE_LANG.ENGLISH)
			t= "Current";
		else if (getCurLangID()==(int)KE_LANG.CHINESE) 
			t= "当前";
		else if (getCurLangID()==(int)KE_LANG.DUTCH) 
			t= "Huidig";
		else if (getCurLangID()==(int)KE_LANG.FRENCH) 
			t= "Courant";
		else if (getCurLangID()==(int)KE_LANG.GERMAN) 
			t= "Gegenwärtig";
		else if (getCurLangID()==(int)KE_LANG.GREEK) 
			t= "Τρέχων";
		else if (getCurLangID()==(int)KE_LANG.ITALIAN) 
			t= "Corrente";
		else if (getCurLangID()==(int)KE_LANG.JAPANESE) 
			t= "現在";
		else if (getCurLangID()==(int)KE_LANG.KOREAN) 
			t= "현재";
		else if (getCurLangID()==(int)KE_LANG.PORTUGUESE) 
			t= "Atual";
		else if (getCurLangID()==(int)KE_LANG.RUSSIAN) 
			t= "Настояще";
		else if (getCurLangID()==(int)KE_LANG.SPANISH) 
			t= "Actual";
		return t;
	}
    void drawKARA(Rect rPos, bool hasFocus)
    {
        if (ks)
            ks.showKaRa(inventoryID,rPos, hasFocus);
    }
    public int getInventoryID()
    {
        return inventoryID;
    }

    public bool IsWinDragging()
    {
        return winIsDragging;
    }
    /// <summary>
    /// Draws a window slot and writes its visibility back into drawWins; the close button is hidden
    /// until a language is picked.
    /// </summary>
    Rect drawWindow(int winID, TextAsset title, bool hasFocus)
    {
        bool drawClose = true;
        if (!hasLanguageID)
            drawClose = false;

        return drawWindowEX(winID, out drawWins[winID], winRects[winID], winFuncs[winID], title, hasFocus, drawClose);
    }
    /// <summary>
    /// Draws layers from last to first, skipping hidden layers and layers created this frame.
    /// </summary>
    void drawWindowLayers()
    {
        if (layers!=null)
        {
            int i = layers.Length - 1;
            for (int j = i; j > -1; j--)
            {
                if ((layers[j].drawWin) && (layers[j].creationFrame<Time.frameCount))
                {
                    layers[j].winRect = drawWindow(layers[j].winID, out layers[j].drawWin, layers[j].winRect, layers[j].func, layers[j].title, layers[j].hasFocus,layers[j].drawClose);
                }
            }
        }
    }
    void addToFocus(FooCallbackType func)
    {
        if (newFocusTo.IndexOf(func)==-1)
            newFocusTo.Add(func);
    }
    /// <summary>
    /// Keeps only layers registered since the last call and clears their flag. Example: three
    /// layers with one registered leaves an array of one; none registered sets layers to null.
    /// </summary>
    void cleanUpLayers()
    {
        if (layers == null)
            return;
        System.Collections.ArrayList tmpLayerList = new System.Collections.ArrayList();
        for (int i = 0; i < layers.Length; i++)
        {
            if (!layers[i].register)
                continue;
            layers[i].register = false;
            tmpLayerList.Add(layers[i]);
        }
        if ((tmpLayerList.Count > 0) && (tmpLayerList.Count != layers.Length))
        {
            layers = new layer_s[tmpLayerList.Count];
            for (int i = 0; i < layers.Length; i++)
                layers[i] = (layer_s)tmpLayerList[i];
        }
        else if (tmpLayerList.Count==0)
            layers = null;
        tmpLayerList.Clear();
    }
    /// <summary>
    /// Fills slot i, which must already exist in layers; the id comes from winIDCount.
    /// </summary>
    void addLayer(int i, int winID, bool drawWin, Rect winRect, FooCallbackType func, TextAsset title, bool inFocus, bool drawClose)
    {
        layers[i].func = func;
        layers[i].register = true;
        layers[i].winID = winIDCount;
        layers[i].drawWin = drawWin;
        layers[i].winRect = winRect;
        layers[i].title = title;
        layers[i].hasFocus = inFocus;
        layers[i].drawClose = drawClose;
        layers[i].creationFrame = Time.frameCount;

        winIDCount++;
    }
    private bool KOButton(bool hasFocus, Rect wrect, Rect lrect, string msg, GUIStyle gs)
    {
        GUI.Box(lrect, msg, gs);

        return KOButton(hasFocus, wrect, lrect, (Texture2D)null, gs);
    }
    private bool KOButton(bool hasFocus, Rect wrect, Rect lrect, Texture img, GUIStyle gs)
    {
        return KOButton(hasFocus, wrect, lrect, (Texture2D)img, gs);
    }
    /// <summary>
    /// Draws the image, then returns true only when focused, the mouse is in wrect (screen
    /// coordinates) and the action button was released outside the 0.1 s debounce.
    /// </summary>
    private bool KOButton(bool hasFocus, Rect wrect, Rect lrect, Texture2D img, GUIStyle gs)
    {
        if (img != null)
            GUI.Box(lrect, img, gs);

        if (hasFocus)
        {
            Vector3 moPos = Input.mousePosition;
            moPos.y = Screen.height - moPos.y;
            if ((isMouseOverButton(moPos, wrect, null)) && (IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.actionButton) )&& (upButtonTimer < Time.time))
            {
                upButtonTimer = Time.time + 0.1f;
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Draws a left cap, (int)end middle pieces and a right cap. Example: end 2.7 gives 2 middle
    /// pieces. boxes needs at least three entries.
    /// </summary>
    private void drawBoxes(Rect boxR, Texture2D[] boxes, float end, GUIStyle gs)
    {
        if ((boxes == null) || (gs == null))
            return;
        boxR.width = boxes[0].width;
        GUI.Box(boxR, boxes[0], gs);
        boxR.x += boxes[0].width;

        for (int i = 0; i < (int)end; i++)
        {

            boxR.width = boxes[1].width;

            GUI.Box(boxR, boxes[1], gs);
            boxR.x += boxes[1].width;
        }
        boxR.width = boxes[2].width;
        GUI.Box(boxR, boxes[2], gs);
        boxR.x += boxes[2].width;


    }

    /// <summary>
    /// amt = player level minus enemy level: below -6 white; -6 to -4 gray; -3 to -2 blue; -1 to 1
    /// green; 2 yellow; 3 gold; 4 magenta; 5 purple; above 5 red. Example: player 10, enemy 14
    /// gives gray.
    /// </summary>
    public Color getEnemyNameColour(int Level)
    {
        if (!ks)
            return Color.white;
        Color c = Color.white;
        int amt = ks.getLevel(0) - Level;
        if (amt < 0)
        {
            if (amt < -6)
                c = new Color(1, 1, 1, 1);
            else if (amt < -3)
                c = new Color(139f / 255f, 147f / 255f, 156f / 255f, 1);
            else if (amt < -1)
                c = new Color(108f / 255f, 157f / 255f, 248f / 255f, 1);
            else
                c = new Color(18f / 255f, 253f / 255f, 145f / 255f, 1);
        }
        else if (amt > 0)
        {
            if (amt > 5)
                c = new Color(254f / 255f, 5f / 255f, 44f / 255f, 1);
            else if (amt > 4)
                c = new Color(177f / 255f, 0f / 255f, 180f / 255f, 1);
            else if (amt > 3)
                c = new Color(228f / 255f, 5f / 255f, 253f / 255f, 1);
            else if (amt > 2)
                c = new Color(253f / 255f, 203f / 255f, 5f / 255f, 1);
            else if (amt > 1)
                c = new Color(0.98f, 0.99f, 0.04f, 1);
            else
                c = new Color(18f / 255f, 253f / 255f, 145f / 255f, 1);
        }
        else
            c = new Color(18f / 255f, 253f / 255f, 145f / 255f, 1);

        return c;
    }
    /// <summary>
    /// Shows the movie window even when pvt is null, in which case nothing is stored.
    /// </summary>
    public void setMoveTexture(playVideoTexture pvt)
    {
        drawWins[(int)KE_WINDS.MOVIE] = true;
        if (pvt == null)
            return;

        movTex = pvt.getMovieTexture();
        movTexGfx = pvt.getMovieTextureGraphic();
        playVidTex=pvt;
    }
    /// <summary>
    /// Hides the movie window and stops playback when a movie texture is present.
    /// </summary>
    public void clearMoveTexture()
    {
        drawWins[(int)KE_WINDS.MOVIE] = false;
        if (movTex != null)
        {
            movTex.Stop();
            playVidTex.Stopvideo();
        }


        movTex = null;
        playVidTex = null;
    }
    public MovieTexture getMovieTexture()
    {
        return movTex;
    }
    /// <summary>
    /// Draws the movie at a fixed place; with all four button textures set it shows quit and play
    /// buttons, otherwise an OK button that closes the window.
    /// </summary>
    void drawMovie(Rect rPos, bool hasFocus)
    {
        if (movTex != null)
        {
            Rect r = new Rect(43, 153, 320, 196);
            GUI.Box(r, movTex, new GUIStyle());
        }
        if (movTexGfx != null)
        {
            Rect r = new Rect((rPos.width / 2) - 64, 16, movTexGfx.width, movTexGfx.height);
            GUI.Box(r, movTexGfx, new GUIStyle());
        }

        Vector3 mpos = Input.mousePosition;
        mpos.y = Screen.height - mpos.y;

        if ((play) && (play_down) && (quit_color) && (quit_color_down))
        {
            Texture ImageTmp = quit_color;
            Rect r = new Rect(75, 361, 64, 64);
            Rect r2 = r;
            r2.x += rPos.x;
            r2.y += rPos.y;

            if (isMouseOverButton(mpos, r2, null))
                ImageTmp = quit_color_down;
            if (GUI.Button(r, ImageTmp, new GUIStyle()))
            {
                drawWins[(int)KE_WINDS.MOVIE] = false;
                clearMoveTexture();
            }

            ImageTmp = play;
            r.x = 210;

            r2 = r;
            r2.x += rPos.x;
            r2.y += rPos.y;
            if (isMouseOverButton(mpos, r2, null))
                ImageTmp = play_down;
            if (GUI.Button(r, ImageTmp, new GUIStyle()))
            {
                playVidTex.Playvideo();
            }
        }
        else
        {
            Rect r = new Rect(160, 265, 64, 32);
            if (GUI.Button(r, "OK"))
            {
                drawWins[(int)KE_WINDS.MOVIE] = false;
                clearMoveTexture();
            }
        }
    }
	
}
