/*
 * Draws the start-screen menu and the loading screen with Unity's immediate-mode GUI, then hands
 * the chosen level off to be loaded. Start caches the camera's MouseOver3D helper, and Init sets
 * the screen up according to the state of the _PlayerSelect object. From then on OnGUI runs every
 * GUI event: it draws the background, the menu buttons or the loading icons, and the play-choices
 * windows, which set the game type on the shared IxleniaSelect. Picking a level sets levelName,
 * loadLevel and a timer, and loadingProgress animates until LoadTheLevel passes the level to
 * IxleniaSelect or, when the Unity multiplayer panel is active, sends a buffered LoadLevel RPC.
 * OnNetworkLoadedLevel and OnNetworkLevelDisconnect then switch the screen off or back on for the
 * loader that survives the load.
 */
using UnityEngine;
// This class handles the rolling loading animation
public class loadingScreen:MonoBehaviour
{
    /// <summary>
    /// Update-button animation frames; drawButtons uses the OSX set or the Windows set according to
    /// isOSX, cycling them with the same timer and index as playGlow.
    /// </summary>
    public Texture2D [] osxUpdate;
    public Texture2D[] winUpdate;
    public Texture2D title;
    public bool showTitle;
    public Texture2D play;
    public Texture2D play_over;
    /// <summary>
    /// Frames for the idle play button; drawButtons steps through them every half second while the
    /// mouse is not over the button.
    /// </summary>
    public Texture2D[] playGlow = null;
    /// <summary>
    /// Time.time at which playGlowPos next advances; playGlowPos is shared by the playGlow,
    /// osxUpdate and winUpdate animations.
    /// </summary>
    private float playGlowTimer = 0;
    private int playGlowPos = 0;
    public Texture2D quit;
    public Texture2D quit_over;
    public Texture2D newIxlenia;
    public Texture2D newIxlenia_over;
    public Texture2D logoTex;
    public Texture2D logoTex_s;
    public Texture2D blackTex;
    public Texture2D[] loadingTex;
    public Texture2D loadingPleaseWait;
    /// <summary>
    /// Chooses between the play button (true) and the platform update button (false) in
    /// drawButtons.
    /// </summary>
    private bool correctVersion = true;
    private MouseOver3D mo;
    public bool isNetworkLoader;
    /// <summary>
    /// Separate from MonoBehaviour.enabled: this flag only gates the drawing block in OnGUI, while
    /// setting enabled to false stops OnGUI from being called at all.
    /// </summary>
    public bool Enabled;	// enable the loading animation
    public bool noDraw = false;	//disable the player cams drawing
    public bool disableOnDone = false; // Script shuts off but the gameObject lives on, used for finite load screens (first level load) do not check with method OnLevelLoaded()
    /// <summary>
    /// True once a level has been picked; it switches OnGUI from the menu buttons to the loading
    /// animation and makes loadingProgress try to load each frame.
    /// </summary>
    public bool loadLevel = false;

    public string[] levelNames = null;// simple way to load levels

    public GameObject playerSelectCam;
    private IxleniaSelect ks;
    public GameObject HTTPPlayObj=null;
    public GameObject MultiPlayObj=null;
    public GameObject MultiPlayLoadLvlObj=null;
    private string levelName;
    /// <summary>
    /// Index of the chosen entry in levelNames; the multiplayer RPC sends it plus one as the level
    /// prefix.
    /// </summary>
    private int lastLevelPrefix;
    public GameObject GameStatsObj;

    /// <summary>
    /// Time.time after which LoadTheLevel may act; set to now plus startUpTime when a level is
    /// picked, so the animation plays for at least that long.
    /// </summary>
    private float loadLevelTimer = 0;
    public float startUpTime = 1f;
    /// <summary>
    /// Starts true, which leaves the debug column in drawButtons undrawn.
    /// </summary>
    private bool hideButtons = true;
    private bool showBackGround = true;

    /// <summary>
    /// While false, OnGUI returns at once and polls IxleniaSelect each GUI event until a language
    /// ID exists.
    /// </summary>
    private bool hasLanguage = true;

    private Rect logoRect;
    private Rect logoRect_s;
    private float maxHeight = 1000f; // there's a bug when unity build a window to a screen that was smaller but then made fullscreen
    // kind of fixed between tessts but we'll still hold to it in case the hodgepodge of pc's that kids have strikes again.
    private Rect sWindowRect;
    /// <summary>
    /// Team-choices window, 256 by 192 and centred on the screen.
    /// </summary>
    private Rect tWindowRect;
    /// <summary>
    /// Time.time at which loadingPos next grows by one icon.
    /// </summary>
    private float loadingTimer = 0;
    private int loadingPos = 0;
    private ConnectMasterServer cms;
    private httpMaster httpM;
    /// <summary>
    /// Set when the select object is in its new-Ixlenia sub-menu; OnGUI then draws no buttons.
    /// </summary>
    private bool inSubMenu;
    private bool isOSX;

    /// <summary>
    /// When true, OnGUI draws the team sub-window; PlayTeamChoicesWindow clears it on any choice.
    /// </summary>
    private bool displayPlayTeamChoices = false;
    private bool displayPlayChoices = false;

    // DLL Import functions for Network Cache Feature.
    [System.Runtime.InteropServices.DllImport("UnityKWAS")]
    static extern void deleteNetworkCache();
    /// <summary>
    /// Start runs Init before it builds the logo rectangles because Init may swap logoTex and
    /// logoTex_s for the select object's loading image, and the rectangles take that texture's
    /// size. A scene without a Player_Camera object makes the first line throw.
    /// </summary>
    void Start()
    {
        mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
        if (MultiPlayObj)
        {
            cms = (ConnectMasterServer)MultiPlayObj.GetComponent(typeof(ConnectMasterServer));
        }
        if (HTTPPlayObj)
        {
            httpM = (httpMaster)HTTPPlayObj.GetComponent(typeof(httpMaster));
        }
        // Centres the window: on a 1024x768 screen x = 512 - 128 = 384 and y = 384 - 176 = 208.
        sWindowRect = new Rect(Screen.width * 0.5f - 128, Screen.height * 0.5f - 176, 256, 352);
        tWindowRect = new Rect(Screen.width * 0.5f - 128, Screen.height * 0.5f - 96, 256, 192);
        Init();
        // Centres the logo at its native size; the _s variant is used on smaller screens.
        logoRect = new Rect(Screen.width * 0.5f - logoTex.width * 0.5f, Screen.height * 0.5f - logoTex.height * 0.5f, logoTex.width, logoTex.height);
        logoRect_s = new Rect(Screen.width * 0.5f - logoTex_s.width * 0.5f, Screen.height * 0.5f - logoTex_s.height * 0.5f, logoTex_s.width, logoTex_s.height);
    }
    /// <summary>
    /// Picks one of three setups according to the state of the _PlayerSelect object; without that
    /// object only the OSX flag is set.
    /// </summary>
    private void Init()
    {

        // The OSX flag only decides which update animation and update page drawButtons uses.
        if (Application.platform == RuntimePlatform.OSXDashboardPlayer || Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.OSXPlayer)
        {
            isOSX = true;
        }

        if (GameObject.Find("_PlayerSelect"))//playership loader
        {
            IxleniaSelect krabSelectTemp = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
            hasLanguage = krabSelectTemp.hasLanguageID();
            // Title-screen mode: the three level names are fixed here, and later code reads [0] as
            // the default world, [1] for characters whose name contains "Kid", and [2] for the
            // debug button.
            if (krabSelectTemp.isInSelectMode && !krabSelectTemp.subMenuNewIxlenia)// for checking if loading KrabUn
            {
                showTitle = true;
                noDraw = false;
                disableOnDone = false;
                loadLevel = false;
                levelNames = new string[3];
                levelNames[0] = "adobe_inside";
                levelNames[1] = "tnv_past";
                levelNames[2] = "_AnimDev";
                // PerformanceTweak is turned off here, if this object has one.
                PerformanceTweak pt = (PerformanceTweak)GetComponent(typeof(PerformanceTweak));
                if (pt)
                {
                    pt.enabled = false;
                }

                // Adding new functionality to have persistent data between sessions.
                //This function will erase all network cache data. Called here as "dumpNetworkCache" passes no data.
                deleteNetworkCache();
            }
            else if (krabSelectTemp.isInSelectMode && krabSelectTemp.subMenuNewIxlenia)// for checking if loading KrabUn
            {
                showTitle = false;
                noDraw = false;
                disableOnDone = false;
                loadLevel = false;
                showBackGround = false;
                inSubMenu = true;

                PerformanceTweak pt = (PerformanceTweak)GetComponent(typeof(PerformanceTweak));
                if (pt)
                {
                    pt.enabled = false;
                }

                // Cuts terrain detail, LOD and basemap distance to 1 behind the sub-menu, when a
                // terrain is active.
                if (Terrain.activeTerrain != null)
                {

                    Terrain.activeTerrain.detailObjectDistance = 1;
                    Terrain.activeTerrain.heightmapMaximumLOD = 1;
                    Terrain.activeTerrain.basemapDistance = 1;

                }
            }
            else if (krabSelectTemp.LoadingScreenImage)
            {

                logoTex = krabSelectTemp.LoadingScreenImage;
                logoTex_s = krabSelectTemp.LoadingScreenImage;
                krabSelectTemp.LoadingScreenImage = null;
            }
        }
    }

    /// <summary>
    /// Lets other code place its GUI around the play-choices window; the rectangle is fixed in
    /// Start and does not follow later screen resizes.
    /// </summary>
    public Rect getChoicesRect()
    {



        return sWindowRect;
    }



    /// <summary>
    /// Starts a story-mode load of levelNames[0], or levelNames[1] for a character whose name
    /// contains "Kid". It does nothing while the character's ColourEngine reports it is working, or
    /// when canEnterIxleniaWorld passed only through the account check and no character exists. ks
    /// must already be set, which PlayChoicesWindow does before it calls this.
    /// </summary>
    private void enterIxleniaWorld()
    {
        if (canEnterIxleniaWorld())
        {
            GameObject krabObj = ks.getCurrentIxlenia(0);
            if (krabObj)
            {
                if (krabObj.name.IndexOf("Kid") > -1)
                {
                    levelName = levelNames[1];
                }
                else
                {
                    levelName = levelNames[0];
                }
                ColourEngine cengine = (ColourEngine)ks.getCurrentIxlenia(0).GetComponent(typeof(ColourEngine));
                if (cengine == null || (cengine != null && !cengine.IsWorking()))
                {
                    // start loading level animation
                    loadLevel = true;
                    // Loading begins only once startUpTime has passed; until then loadingProgress
                    // just animates.
                    loadLevelTimer = Time.time + startUpTime;
                    lastLevelPrefix = 0; //  animDev
                }
            }
        }
    }

    /// <summary>
    /// Outside the StartScreen level it always allows entry. On StartScreen it needs a current
    /// character, at least two level names and an idle or missing ColourEngine, or else an
    /// _AccountRegister whose Sake reports all done. It also sets levelName as a side effect, by
    /// the same Kid rule as enterIxleniaWorld.
    /// </summary>
    private bool canEnterIxleniaWorld()
    {
        if (Application.loadedLevelName.Equals("StartScreen"))
        {
            GameObject krabObj = ks.getCurrentIxlenia(0);
            if (krabObj && levelNames != null && levelNames.Length > 1)
            {
                if (krabObj.name.IndexOf("Kid") > -1)
                {
                    levelName = levelNames[1];
                }
                else
                {
                    levelName = levelNames[0];
                }
                ColourEngine cengine = (ColourEngine)ks.getCurrentIxlenia(0).GetComponent(typeof(ColourEngine));
                if (cengine == null || (cengine != null && !cengine.IsWorking()))
                {
                    return true;
                }
            }
            if (GameObject.Find("_AccountRegister"))// new account incomplete
            {
                Sake sake = (Sake)GameObject.Find("_AccountRegister").GetComponent(typeof(Sake));
                if (sake && sake.getAllDone())
                {
                    return true;
                }
            }
            return false;
        }
        return true;
    }
    /// <summary>
    /// Returns true when the select object holds a non-empty unique nick. Otherwise, if an
    /// _AccountRegister exists, it switches that object from Sake to its account component, asks
    /// for a nick and closes the play-choices window. It finds _PlayerSelect itself when ks is
    /// unset.
    /// </summary>
    private bool checkUniqueNick()
    {
        bool hasUniqueNick = false;
        if (ks == null)
        {
            ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
        }
        if (ks.getGSUniqueNick().Length > 0)
        {
            hasUniqueNick = true;
        }
        else if (GameObject.Find("_AccountRegister"))
        {
            Sake sake = (Sake)GameObject.Find("_AccountRegister").GetComponent(typeof(Sake));
            sake.enabled = false;
            GameSpyAccount gsa = (GameSpyAccount)GameObject.Find("_AccountRegister").GetComponent(typeof(GameSpyAccount));
            gsa.enabled = true;
            gsa.promptForUniqueNick();

            displayPlayChoices = false;
        }
        return hasUniqueNick;
    }
    /// <summary>
    /// Runs for every GUI event, so each draw and button check below happens several times a frame,
    /// and the timers, not the call count, set the animation speed.
    /// </summary>
    void OnGUI()
    {

        if (ks && !hasLanguage)
        {
            hasLanguage = ks.hasLanguageID();
            return;
        }
        if (Enabled)
        {
            // Tells the camera helper to stop drawing while this screen covers it; LoadTheLevel
            // turns that back on.
            if (mo && noDraw)
            {
                mo.setNoDraw(true);
            }
            Rect bgWindow = new Rect(0, 0, Screen.width, Screen.height);
            if (!showTitle && showBackGround)
            {
                GUI.DrawTexture(bgWindow, blackTex, ScaleMode.StretchToFill);
                // The large logo needs width over 1022 and height over maxHeight (1000); anything
                // smaller gets logoTex_s.
                if (Screen.width > 1022 && Screen.height > maxHeight)
                {
                    GUI.DrawTexture(logoRect, logoTex);
                }
                else
                {
                    GUI.DrawTexture(logoRect_s, logoTex_s);
                }
            }

            if (loadLevel) //  button dislocation fix
            {

                // Pins the wait image to the bottom-right corner, 32 pixels above the bottom edge
                // where the loading icons sit.
                if (loadingPleaseWait)
                {
                    Rect pleaseWaitRect = new Rect(Screen.width - loadingPleaseWait.width, Screen.height - (loadingPleaseWait.height + 32), loadingPleaseWait.width, loadingPleaseWait.height);
                    GUI.DrawTexture(pleaseWaitRect, loadingPleaseWait);
                }
                loadingProgress();
            }
            else
            {
                if (!inSubMenu)
                {
                    drawButtons();
                }
            }

            // The select camera renders by hand inside OnGUI, so its view is drawn over the
            // background; ks is taken from this camera when it is still unset.
            if (playerSelectCam)
            {
                if (ks == null)
                {
                    ks = (IxleniaSelect)playerSelectCam.GetComponent(typeof(IxleniaSelect));
                }
                playerSelectCam.camera.Render();
                if (ks)
                {
                    // drawGui here and drawGUI further down are two different IxleniaSelect
                    // methods, and both run when playerSelectCam is set.
                    ks.drawGui();
                }
            }
        }//  Enabled
        // The title overlay is skipped while the select object is registering an account.
        if (showTitle && ks && !ks.isRegistering())
        {


            Rect titleRect;
            Rect playRect;
            // On screens over 1024x1000 the title is drawn at full size; otherwise it is half size
            // and centred with x = width/2 - title.width/4, with a smaller tutorial button.
            if (Screen.width > 1024 && Screen.height > maxHeight)
            {
                titleRect = new Rect(Screen.width * 0.5f - title.width * 0.5f, -128, title.width, title.height);
                playRect = new Rect(Screen.width * 0.5f - 60, 390, 120, 40);
            }
            else
            {
                titleRect = new Rect(Screen.width * 0.5f - title.width * 0.5f * .5f, -60, title.width * 0.5f, title.height * 0.5f);
                playRect = new Rect(Screen.width * 0.5f - 40, 192, 80, 30);
            }

            GUI.DrawTexture(titleRect, title);
            if (GUI.Button(playRect, getTutorial()))
            {

                // The tutorial loads only when a character exists; the select object is destroyed
                // first so it does not carry into the tutorial level.
                GameObject krabObj = ks.getCurrentIxlenia(0);
                if (krabObj)
                {
                    Destroy(ks.gameObject);
                    Application.LoadLevel("forest_tutorial");
                }
            }



        }
        // The multiplayer panels draw only while their GameObjects are active, and the debug
        // buttons in drawButtons toggle that.
        if (MultiPlayObj && MultiPlayObj.active)
        {
            cms.drawGUI();
        }
        if (HTTPPlayObj && HTTPPlayObj.active)
        {
            httpM.drawGUI();
        }
        if (ks)
        {
            ks.drawGUI();
        }

        // ks is used here without a null check, so this window can only be opened once the select
        // object exists.
        if (displayPlayChoices)
        {
            if (!ks.getCurrentIxlenia(0))
            {
                displayPlayChoices = false;
            }
            else if (ks.getCurrentIxlenia(0))
            {
                ColourEngine cengine = (ColourEngine)ks.getCurrentIxlenia(0).GetComponent(typeof(ColourEngine));
                if (cengine != null && !cengine.IsWorking())
                {
                    displayPlayChoices = false;
                }
            }

            // The flag is passed as out, so drawWindowEX always assigns it, and its value after
            // this call is whatever that method sets.
            mo.drawWindowEX(0, out displayPlayChoices, sWindowRect, new MouseOver3D.FooCallbackType(this.PlayChoicesWindow), null, true, false);
        }


        if (displayPlayTeamChoices)
        {

            mo.drawWindowEX(0, out displayPlayTeamChoices, tWindowRect, new MouseOver3D.FooCallbackType(this.PlayTeamChoicesWindow), null, true, false);

        }
        // Mouse handling runs last, after every window above has been drawn for this event.
        if (mo)
        {
            mo.handleMouse();
        }

    }

    /// <summary>
    /// Each label getter switches on the helper's current language ID and returns the label for IDs
    /// 0 through 11; any other ID gives an empty string, so the button shows no text.
    /// </summary>
    public string getTutorial()
    {
        string tut = "";

        switch (mo.getCurLangID())
        {

            case 0:
                tut = "Tutorial";
                break;
            case 1:
                tut = "讲解";
                break;
            case 2:
                tut = "Leerprogramma";
                break;
            case 3:
                tut = "D'instruction";
                break;
            case 4:
                tut = "Tutor";
                break;
            case 5:
                tut = "Σεμινάριο";
                break;
            case 6:
                tut = "D'istruzione";
                break;
            case 7:
                tut = "個人指導";
                break;
            case 8:
                tut = "개인 지도";
                break;
            case 9:
                tut = "Tutorial";
                break;
            case 10:
                tut = "Консультационо";
                break;
            case 11:
                tut = "Preceptoral";
                break;
        }

        return tut;
    }

    /// <summary>
    /// Label for the story-mode button in PlayChoicesWindow.
    /// </summary>
    public string getStoryPlay()
    {
        string sp = "";

        switch (mo.getCurLangID())
        {

            case 0:
                sp = "Story Mode";
                break;
            case 1:
                sp = "故事 方式";
                break;
            case 2:
                sp = "Verhaal Wijze";
                break;
            case 3:
                sp = "Histoire Mode";
                break;
            case 4:
                sp = "Geschichte Modus";
                break;
            case 5:
                sp = "Ιστορία Τρόπος";
                break;
            case 6:
                sp = "Storia Modo";
                break;
            case 7:
                sp = "物語 モード";
                break;
            case 8:
                sp = "이야기 형태";
                break;
            case 9:
                sp = "História Modalidade";
                break;
            case 10:
                sp = "Рассказ Режим";
                break;
            case 11:
                sp = "Historia Modo";
                break;
        }

        return sp;


    }

    /// <summary>
    /// Internet-play label; none of the methods here calls it.
    /// </summary>
    public string getInternetPlay()
    {


        string ip = "";

        switch (mo.getCurLangID())
        {

            case 0:
                ip = "Internet Play";
                break;
            case 1:
                ip = "互联网戏剧";
                break;
            case 2:
                ip = "Het Spel van Internet";
                break;
            case 3:
                ip = "Jeu d'Internet";
                break;
            case 4:
                ip = "Internet-Spiel";
                break;
            case 5:
                ip = "Παιχνίδι Διαδικτύου";
                break;
            case 6:
                ip = "Gioco del Internet";
                break;
            case 7:
                ip = "インターネットの演劇";
                break;
            case 8:
                ip = "인터넷 놀이";
                break;
            case 9:
                ip = "Jogo do Internet";
                break;
            case 10:
                ip = "Игра интернета";
                break;
            case 11:
                ip = "Juego del Internet";
                break;
        }

        return ip;





    }
    /// <summary>
    /// Cancel label, shared by both choice windows.
    /// </summary>
    public string getCancel()
    {
        string cc = "";
        switch (mo.getCurLangID())
        {

            case 0:
                cc = "Cancel";
                break;
            case 1:
                cc = "取消";
                break;
            case 2:
                cc = "Annuleer";
                break;
            case 3:
                cc = "Annulation";
                break;
            case 4:
                cc = "Löschen";
                break;
            case 5:
                cc = "Ακυρώστε";
                break;
            case 6:
                cc = "Annullamento";
                break;
            case 7:
                cc = "取り消し";
                break;
            case 8:
                cc = "취소";
                break;
            case 9:
                cc = "Cancelamento";
                break;
            case 10:
                cc = "Прекращени прекращение";
                break;
            case 11:
                cc = "Cancelación";
                break;
        }


        return cc;

    }

    /// <summary>
    /// Arcade label, shared by both choice windows.
    /// </summary>
    public string getArcade()
    {
        string ar = "";
        switch (mo.getCurLangID())
        {
            case 0:
                ar = "Arcade Mode";
                break;
            case 1:
                ar = "拱廊 方式";
                break;
            case 2:
                ar = "Arcade Wijze";
                break;
            case 3:
                ar = "Arcade Mode";
                break;
            case 4:
                ar = "Säulengang Modus";
                break;
            case 5:
                ar = "ουσ.  στοά Τρόπος";
                break;
            case 6:
                ar = "Galleria Modo";
                break;
            case 7:
                ar = "アーケード モード";
                break;
            case 8:
                ar = "아케이드 형태";
                break;
            case 9:
                ar = "Arcada Modalidade";
                break;
            case 10:
                ar = "Аркада Режим";
                break;
            case 11:
                ar = "Arcada Modo";
                break;
        }
        return ar;
    }

    /// <summary>
    /// Versus label, shared by both choice windows.
    /// </summary>
    public string getVerses()
    {
        string ve = "";

        switch (mo.getCurLangID())
        {


            case 0:
                ve = "Versus Mode";
                break;
            case 1:
                ve = "对 方式";
                break;
            case 2:
                ve = "Tegenover Wijze";
                break;
            case 3:
                ve = "Contre Mode";
                break;
            case 4:
                ve = "Gegen Modus";
                break;
            case 5:
                ve = "Εναντίον Τρόπος";
                break;
            case 6:
                ve = "Contro Modo";
                break;
            case 7:
                ve = "対 モード";
                break;
            case 8:
                ve = "대 형태";
                break;
            case 9:
                ve = "Contra Modalidade";
                break;
            case 10:
                ve = "Против Режим";
                break;
            case 11:
                ve = "Contra Modo";
                break;
        }
        return ve;
    }

    /// <summary>
    /// Team label, used on the team button and as the team window's heading.
    /// </summary>
    public string getTeam()
    {
        string te = "";

        switch (mo.getCurLangID())
        {

            case 0:
                te = "Team Mode";
                break;
            case 1:
                te = "队 方式";
                break;
            case 2:
                te = "Team Wijze";
                break;
            case 3:
                te = "Équipe Mode";
                break;
            case 4:
                te = "Mannschaft Modus";
                break;
            case 5:
                te = "Ομάδα Τρόπος";
                break;
            case 6:
                te = "Squadra Modo";
                break;
            case 7:
                te = "チーム モード";
                break;
            case 8:
                te = "팀 형태";
                break;
            case 9:
                te = "Equipe Modalidade";
                break;
            case 10:
                te = "Команда Режим";
                break;
            case 11:
                te = "Equipo Modo";
                break;
        }
        return te;
    }

    /// <summary>
    /// Survival label for PlayChoicesWindow.
    /// </summary>
    public string getSurvival()
    {

        string su = "";
        switch (mo.getCurLangID())
        {

            case 0:
                su = "Survival Mode";
                break;
            case 1:
                su = "生存 方式";
                break;
            case 2:
                su = "Overleving Wijze";
                break;
            case 3:
                su = "Survie Mode";
                break;
            case 4:
                su = "Überleben Modus";
                break;
            case 5:
                su = "Επιβίωση Τρόπος";
                break;
            case 6:
                su = "Sopravvivenza Modo";
                break;
            case 7:
                su = "存続 モード";
                break;
            case 8:
                su = "생존 형태";
                break;
            case 9:
                su = "Sobrevivência Modalidade";
                break;
            case 10:
                su = "Выживание Режим";
                break;
            case 11:
                su = "Supervivencia Modo";
                break;
        }

        return su;
    }

    /// <summary>
    /// Battle-grounds label; none of the methods here calls it.
    /// </summary>
    public string getBattleGrounds()
    {
        string ba = "";
        switch (mo.getCurLangID())
        {


            case 0:
                ba = "Battle Grounds";
                break;
            case 1:
                ba = "战地";
                break;
            case 2:
                ba = "Slagveld";
                break;
            case 3:
                ba = "Au sol de bataille";
                break;
            case 4:
                ba = "Kampf-Boden";
                break;
            case 5:
                ba = "Λόγοι μάχης";
                break;
            case 6:
                ba = "Motivi di battaglia";
                break;
            case 7:
                ba = "戦い地面";
                break;
            case 8:
                ba = "전투 지상";
                break;
            case 9:
                ba = "Terras de batalha";
                break;
            case 10:
                ba = "Земли сражения";
                break;
            case 11:
                ba = "Argumentos de batalla";
                break;
        }
        return ba;
    }
    /// <summary>
    /// Window callback for drawWindowEX. The buttons stack down from y = 22 in 40-pixel steps:
    /// story at 22, arcade 62, versus 102, team 142 and survival 182, and cancel ends at 302,
    /// inside the 352-pixel window. Each choice clears displayPlayChoices and the select object's
    /// single-player flag so that both menus close.
    /// </summary>
    public void PlayChoicesWindow(Rect rpos, bool hasFocus)
    {


        if (ks == null)
        {
            ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
        }
        Rect buttonSize = new Rect(26, 22, rpos.width - 52, 30);
        GUIStyle style = new GUIStyle(mo.DefaultGuiSkin.button);
        style.font = mo.getCurrentFont();

        // The story button is hidden while the select object shows its own single-player choices,
        // but its row is still reserved.
        if (!ks.displaySinglePlayerChoices)
        {
            if (GUI.Button(buttonSize, getStoryPlay(), style))
            {

                // show loading animation and load story mode
                ks.inBattleGrounds = false;
                ks.internetPlay = false;
                displayPlayChoices = false;
                ks.displaySinglePlayerChoices = false;
                ks.gametype = IxleniaSelect.KE_GAMES.SINGLE_STORY;
                enterIxleniaWorld();
            }
        }


        // Rect Arcade



        buttonSize.x = 46f;
        buttonSize.width = rpos.width - 92f;
        buttonSize.y += 40f;
        // Because of &&, the entry check runs only after a click. Setting gametype and clearing
        // the flags must come before initBattleZoneStruct and battleChoose, which pick up that
        // state.
        if (GUI.Button(buttonSize, getArcade(), style) && canEnterIxleniaWorld())
        {

            ks.gametype = IxleniaSelect.KE_GAMES.ARCADE;

            ks.internetPlay = false;
            ks.inBattleGrounds = false;
            ks.initBattleZoneStruct();
            ks.battleChoose();


            displayPlayChoices = false;
            ks.displaySinglePlayerChoices = false;
        }
        // Rect Versus

        buttonSize.y += 40;
        // In demo mode the short-circuit skips GUI.Button, so versus, team and survival are not
        // drawn at all and their rows stay empty.
        if (!ks.isDemoMode && GUI.Button(buttonSize, getVerses(), style) && canEnterIxleniaWorld())
        {


            ks.gametype = IxleniaSelect.KE_GAMES.VS;
            ks.internetPlay = false;
            ks.inBattleGrounds = false;
            ks.initBattleZoneStruct();
            ks.battleChoose();
            displayPlayChoices = false;
            ks.displaySinglePlayerChoices = false;
        }

        // Rect Team

        buttonSize.y += 40;
        // Team does not start a game; it sets TEAMVS as a default and opens the team window to
        // choose arcade or versus.
        if (!ks.isDemoMode && GUI.Button(buttonSize, getTeam(), style) && canEnterIxleniaWorld())
        {



            displayPlayTeamChoices = true;
            ks.internetPlay = false;
            ks.inBattleGrounds = false;
            ks.gametype = IxleniaSelect.KE_GAMES.TEAMVS;
            displayPlayChoices = false;
            ks.displaySinglePlayerChoices = false;
        }
        //  Rect Survival

        buttonSize.y += 40;
        if (!ks.isDemoMode && GUI.Button(buttonSize, getSurvival(), style) && canEnterIxleniaWorld())
        {

            ks.gametype = IxleniaSelect.KE_GAMES.SURVIVAL;
            ks.internetPlay = false;
            ks.inBattleGrounds = false;
            ks.initBattleZoneStruct();
            ks.battleChoose();
            displayPlayChoices = false;
            ks.displaySinglePlayerChoices = false;
        }

        // These three steps move cancel down by 120 pixels in all, from survival's 182 to 302, and
        // restore the full-width layout.
        buttonSize.y += 40f;
        buttonSize.x = 26f;
        buttonSize.width = rpos.width - 52f;
        // Rect NEW IXLENIA
        buttonSize.y += 40f;
        buttonSize.x = 26f;
        buttonSize.width = rpos.width - 52f;
        buttonSize.y += 40f;

        if (GUI.Button(buttonSize, getCancel(), style))
        {

            ks.internetPlay = false;
            ks.inBattleGrounds = false;
            displayPlayChoices = false;
            ks.displaySinglePlayerChoices = false;
        }

    }

    /// <summary>
    /// Heading label at y = 22, then arcade at 62, versus at 102 and cancel at 142, in the
    /// 192-pixel team window. ks is used without a lookup here, so this window relies on
    /// PlayChoicesWindow having set it first.
    /// </summary>
    private void PlayTeamChoicesWindow(Rect rpos, bool hasFocus)
    {
        Rect buttonSize = new Rect(26, 22, rpos.width - 52, 30);
        GUIStyle style = new GUIStyle(mo.DefaultGuiSkin.button);
        style.font = mo.getCurrentFont();
        GUIStyle style2 = new GUIStyle(mo.DefaultGuiSkin.label);
        style2.font = mo.getCurrentFont();
        style2.alignment = TextAnchor.MiddleCenter;

        GUI.Label(buttonSize, getTeam(), style2);
        buttonSize.y += 40f;
        if (GUI.Button(buttonSize, getArcade(), style))
        {
            ks.gametype = IxleniaSelect.KE_GAMES.TEAMARCADE;
            ks.initBattleZoneStruct();
            ks.battleChoose();
            displayPlayTeamChoices = false;
        }

        buttonSize.y += 40f;

        if (GUI.Button(buttonSize, getVerses(), style))
        {
            ks.gametype = IxleniaSelect.KE_GAMES.TEAMVS;
            ks.initBattleZoneStruct();
            ks.battleChoose();
            displayPlayTeamChoices = false;
        }

        buttonSize.y += 40f;
        if (GUI.Button(buttonSize, getCancel(), style))
        {
            displayPlayTeamChoices = false;
        }
    }
    /// <summary>
    /// Draws the play, quit and new-Ixlenia image buttons when a play texture is assigned, plus an
    /// optional debug column. Without one it draws a plain debug menu with a button for each level
    /// name. Nothing is drawn while levelNames is null.
    /// </summary>
    private void drawButtons()
    {
        if (levelNames != null)
        {
            // Centres the column of 36-pixel rows vertically: three names give y = height/2 - 54.
            float utilLength = levelNames.Length * 0.5f;
            Rect button1Rect = new Rect(Screen.width * 0.5f - 64, Screen.height * 0.5f - 36 * utilLength, 128, 32);
            if (play)
            {
                Vector3 mp = Input.mousePosition;
                // GUI coordinates count y down from the top, so the mouse y is flipped before the
                // hover test.
                mp.y = Screen.height - mp.y;

                GUIStyle playStyle = new GUIStyle();


                // The play button is 128 square at width/2 + 244, y = 344. On smaller screens it
                // moves 122 pixels left, to y = 178, and shrinks to 64.
                Rect playRect = new Rect(Screen.width * 0.5f + 244f, 344, 128, 128);
                if (Screen.width < 1025 || Screen.height < maxHeight)
                {
                    playRect.x -= 122;
                    playRect.y = 178;
                    playRect.width *= 0.5f;
                    playRect.height *= 0.5f;
                }

                // The hover zone is the middle half of the button's width: for a 128 button it is
                // 64 wide, starting 32 pixels in.
                Rect playRectTrig = playRect;
                playRectTrig.width = playRect.width * 0.5f;
                playRectTrig.x += playRectTrig.width * 0.5f;

                if (correctVersion)
                {
                    if (mo.isMouseOverButton(mp, playRectTrig))
                    {
                        if (GUI.Button(playRect, play_over, playStyle))
                        {
                            displayPlayChoices = true;
                        }
                    }
                    else
                    {
                        // With four glow frames, positions 0 to 3 show frames, position 4 shows
                        // the plain play texture for one half-second step, and the next step goes
                        // to 5, which is above 4 and resets to 0.
                        Texture2D pTemp = play;
                        if (playGlow != null)
                        {
                            if (playGlowPos < playGlow.Length)
                            {
                                pTemp = playGlow[playGlowPos];
                            }

                            if (playGlowTimer < Time.time)
                            {
                                playGlowTimer = Time.time + 0.5f;
                                playGlowPos++;
                                if (playGlowPos > playGlow.Length)
                                {
                                    playGlowPos = 0;
                                }
                            }
                        }
                        GUI.Box(playRect, pTemp, playStyle);

                    }
                }
                else
                {
                    // In place of play, a 128-square button cycles the platform's update frames. A
                    // click leaves fullscreen first, so the browser can show the update page that
                    // opens.
                    float lRect;
                    if (isOSX)
                    {
                        Rect playRectosx = playRect;
                        lRect = 128f;

                        playRectosx.height = lRect;
                        playRectosx.width = lRect;

                        if (osxUpdate != null)
                        {
                            Texture2D pTemp = osxUpdate[0];
                            if (playGlowPos < osxUpdate.Length)
                            {
                                pTemp = osxUpdate[playGlowPos];
                            }

                            if (playGlowTimer < Time.time)
                            {
                                playGlowTimer = Time.time + 0.5f;
                                playGlowPos++;
                                if (playGlowPos > osxUpdate.Length)
                                {
                                    playGlowPos = 0;
                                }
                            }
                            if (GUI.Button(playRectosx, pTemp, playStyle))
                            {

                                if (Screen.fullScreen)
                                {
                                    Screen.fullScreen = false;
                                }

                                Application.OpenURL("http://www.gameupdates.example/node/80?KWOType=OSX");
                            }
                        }
                    }
                    else
                    {

                        Rect playRectwin = playRect;
                        lRect = 128f;

                        playRectwin.height = lRect;
                        playRectwin.width = lRect;

                        if (winUpdate != null)
                        {
                            Texture2D pTemp = winUpdate[0];
                            if (playGlowPos < winUpdate.Length)
                            {
                                pTemp = winUpdate[playGlowPos];
                            }

                            if (playGlowTimer < Time.time)
                            {
                                playGlowTimer = Time.time + 0.5f;
                                playGlowPos++;
                                if (playGlowPos > winUpdate.Length)
                                {
                                    playGlowPos = 0;
                                }
                            }
                            if (GUI.Button(playRectwin, pTemp, playStyle))
                            {

                                if (Screen.fullScreen)
                                {
                                    Screen.fullScreen = false;
                                }

                                Application.OpenURL("http://www.gameupdates.example/node/80?KWOType=WIN");
                            }
                        }
                    }
                }
                // Quit sits at width/2 - 354, y = 376, or at width/2 - 177, y = 194 on small
                // screens. Its size is whatever the play rect ended up as, 128 or 64.
                playRect.x = Screen.width * 0.5f - 354f;
                playRect.y = 376;
                if (Screen.width < 1025 || Screen.height < maxHeight)
                {
                    playRect.x += 177f;
                    playRect.y = 194;
                }

                playRectTrig = playRect;
                playRectTrig.width = playRect.width * 0.5f;
                playRectTrig.x += playRectTrig.width * 0.5f;

                if (mo.isMouseOverButton(mp, playRectTrig))
                {
                    if (GUI.Button(playRect, quit_over, playStyle))
                    {
                        // Quitting is blocked only while a current character's ColourEngine is
                        // working; with no character it quits at once. ks.Quit is used when
                        // available, otherwise the application quits directly.
                        GameObject krabobj = ks.getCurrentIxlenia(0);
                        if (krabobj)
                        {
                            ColourEngine cengine = (ColourEngine)ks.getCurrentIxlenia(0).GetComponent(typeof(ColourEngine));
                            if (cengine == null || (cengine != null && !cengine.IsWorking()))
                            {
                                if (ks)
                                {
                                    ks.Quit();
                                }
                                else
                                {
                                    Application.Quit();
                                }
                            }
                        }
                        else
                        {
                            if (ks)
                            {
                                ks.Quit();
                            }
                            else
                            {
                                Application.Quit();
                            }
                        }


                    }
                }
                else
                {
                    GUI.Box(playRect, quit, playStyle);
                }

                // new IxleniaButton
                playRect = new Rect(Screen.width * 0.5f - 128, 460, 256, 32);
                if (Screen.width < 1025 || Screen.height < maxHeight)
                {
                    playRect.y = 240;
                }

                playRectTrig = playRect;
                if (mo.isMouseOverButton(mp, playRectTrig))
                {
                    if (GUI.Button(playRect, newIxlenia_over, playStyle))
                    {// new ixlenia all possible destinations.
                        GameObject krabobj = ks.getCurrentIxlenia(0);
                        if (krabobj)
                        {
                            // newGame runs only when a character exists and its ColourEngine is
                            // idle or missing.
                            ColourEngine cengine = (ColourEngine)ks.getCurrentIxlenia(0).GetComponent(typeof(ColourEngine));
                            if (cengine == null || (cengine != null && !cengine.IsWorking()))
                            {
                                ks.newGame();
                            }
                        }
                    }
                }
                else
                {

                    GUI.Box(playRect, newIxlenia, playStyle);
                }

                // The debug column is drawn at the left edge, starting from the height that
                // centres the level rows.
                button1Rect.x = 0;
                if (hideButtons == false)
                {
                    if (GUI.Button(button1Rect, "Hide Buttons"))
                    {
                        hideButtons = !hideButtons;
                    }
                    button1Rect.y += 36;

                    if (levelNames.Length > 1)
                    {
                        // This button loads levelNames[2] with lastLevelPrefix 0.
                        if (GUI.Button(button1Rect, levelNames[2]))
                        {
                            levelName = levelNames[2];
                            // start loading level animation
                            loadLevel = true;
                            loadLevelTimer = Time.time + startUpTime;
                            lastLevelPrefix = 0;
                        }
                        button1Rect.y += 36; // level-padding
                    }

                    // GameStats, HTTP and Unity multiplayer buttons toggle whether their
                    // GameObjects are active, and OnGUI and LoadTheLevel read that state.
                    if (GameStatsObj != null)
                    {
                        if (GUI.Button(button1Rect, "Game Stats Debug"))
                        {
                            GameStatsObj.active = !GameStatsObj.active;
                        }
                        button1Rect.y += 36;
                    }

                    if (ks)
                    {
                        string ssenabled = "ScreenShot Tools: ";
                        if (ks.getSimEditor())
                        {
                            ssenabled += "Enabled";
                        }
                        else
                        {
                            ssenabled += "Disabled";
                        }
                        button1Rect.width = 168;// setting extra wide to see text
                        if (GUI.Button(button1Rect, ssenabled))
                        {
                            ks.setSimEditor(!ks.getSimEditor());
                        }
                        button1Rect.y += 36;
                        button1Rect.width = 128;// reset button size
                    }

                    button1Rect.y += 36;
                    if (HTTPPlayObj != null)
                    {
                        if (GUI.Button(button1Rect, "HTTP MultiPlayer"))
                        {
                            HTTPPlayObj.active = !HTTPPlayObj.active;
                        }
                        button1Rect.y += 36;
                    }

                    if (MultiPlayObj != null)
                    {
                        if (GUI.Button(button1Rect, "Unity MultiPlayer"))
                        {
                            MultiPlayObj.active = !MultiPlayObj.active;
                        }
                        button1Rect.y += 36;
                    }

                }
            }
            else
            {
                // Fallback menu when no play texture is set: fixed debug buttons at the top
                // centre, then a button for each level name.
                if (GameStatsObj != null)
                {

                    Rect gameStatsRect = new Rect(Screen.width * 0.5f - 64, 10, 128, 32);

                    if (GUI.Button(gameStatsRect, "Game Stats Debug"))
                    {
                        GameStatsObj.active = !GameStatsObj.active;
                    }
                }
                if (ks)
                {
                    string ssenabled = "ScreenShot Tools: ";
                    if (ks.getSimEditor())
                    {
                        ssenabled += "Enabled";
                    }
                    else
                    {
                        ssenabled += "Disabled";
                    }
                    Rect ssToolsRect = new Rect(Screen.width * 0.5f - 84, 48, 168, 32);
                    if (GUI.Button(ssToolsRect, ssenabled))
                    {
                        ks.setSimEditor(!ks.getSimEditor());
                    }
                }

                for (int ig = 0; ig < levelNames.Length; ig++)
                {
                    if (GUI.Button(button1Rect, levelNames[ig]))
                    {
                        levelName = levelNames[ig];
                        // start loading level animation
                        loadLevel = true;
                        loadLevelTimer = Time.time + startUpTime;
                        // The index of the button becomes the level prefix, and the return stops
                        // the rest of the menu from being drawn during this GUI event.
                        lastLevelPrefix = ig;
                        return;
                    }
                    button1Rect.y += 36;
                }
                if (HTTPPlayObj != null)
                {
                    if (GUI.Button(button1Rect, "HTTP MultiPlayer"))
                    {
                        HTTPPlayObj.active = !HTTPPlayObj.active;
                    }
                    button1Rect.y += 36;
                }
                if (MultiPlayObj != null)
                {
                    if (GUI.Button(button1Rect, "Unity MultiPlayer"))
                    {
                        MultiPlayObj.active = !MultiPlayObj.active;
                    }
                    button1Rect.y += 36;
                }





                // This quits at once, with none of the character checks that the image quit button
                // makes.
                if (GUI.Button(button1Rect, "Quit"))
                {
                    Application.Quit();
                }
            }
        }
    }
    /// <summary>
    /// loadingPos runs from 0 up to loadingTex.Length, inclusive, and that many icons are drawn
    /// right to left from width - 273, 42 pixels apart. With six textures it shows 0 through 6
    /// icons, one more every quarter second, and resets to 0 on the call after it reaches 7. It
    /// then tries to load on each call.
    /// </summary>
    private void loadingProgress()
    {


        if (loadingPos > loadingTex.Length)
        {
            loadingPos = 0;
        }

        Rect tr = new Rect(Screen.width - 273, Screen.height - 33, 32, 32);

        for (int i = 0; i < loadingPos; i++)
        {
            GUI.DrawTexture(tr, loadingTex[i]);
            tr.x += 42;
        }


        if (loadingTimer < Time.time)
        {
            loadingTimer = Time.time + 0.25f;
            loadingPos += 1;
        }

        LoadTheLevel();
        // crazy syncing was causing random crashes

    }

    /// <summary>
    /// Acts only after loadLevelTimer. In multiplayer it sends the load to every peer. Otherwise it
    /// hands the level and the small logo to the select object and disables this component, which
    /// stops OnGUI and with it this method.
    /// </summary>
    private void LoadTheLevel()
    {
        if (loadLevelTimer < Time.time)
        {

            if (loadLevel == false)
            {
                Enabled = false;// turn off

            }
            // Turns the camera helper's drawing back on, undoing OnGUI's noDraw call.
            if (mo)
            {
                mo.setNoDraw(false);
            }

            if (loadLevel && levelName != null)
            {
                if (MultiPlayObj != null && MultiPlayObj.active)
                {
                    // Makes this peer the server when it is not one already, so the buffered RPC
                    // below comes from the host.
                    if (!cms.IsServer())
                    {
                        cms.InitServer();
                    }
                    // jump inside server
                    Network.RemoveRPCsInGroup(0);
                    // Clears buffered RPCs in groups 0 and 1 before the new load, so peers that
                    // join later get only the latest LoadLevel.
                    Network.RemoveRPCsInGroup(1);

                    // AllBuffered runs LoadLevel here too and replays it to clients that connect
                    // later.
                    networkView.RPC("LoadLevel", RPCMode.AllBuffered, levelName, lastLevelPrefix + 1);
                    //jump outside server
                    levelName = null;
                }
                else
                {
                    if (MultiPlayLoadLvlObj != null)
                    {
                        // Destroys the multiplayer level-load object, if one is assigned, before a
                        // single-player load.
                        Destroy(MultiPlayLoadLvlObj);
                    }
                    if (GameStatsObj && !GameStatsObj.active)
                    {// Unity editor related fix
                        Destroy(GameStatsObj);
                    }
                    if (HTTPPlayObj != null && HTTPPlayObj.active)
                    {
                        ks.setHTTPMaster(httpM);
                    }
                    // The flag is set before LoadLevel on the select object.
                    ks.setLoadTheLevel(true);
                    ks.LoadLevel(levelName, logoTex_s);
                    enabled = false;
                    // Gives this component 10 seconds before it may act again, should it be
                    // re-enabled.
                    loadLevelTimer = Time.time + 10f;// unity bug causes incorrect loading if no 10 seconds have passed, again only editor
                    // crazy syncing was causing random crashes
                }
            }

            // Switches the component off once the timer has passed, even on a frame that loaded
            // nothing.
            if (disableOnDone)
            {// destroy after
                enabled = false;
            }


        }
    }

    // receiver of networkView.RPC("LoadLevel", ...) in LoadTheLevel: Unity's network level loading; the loader lives on
    // through the load to end its loading screen in OnNetworkLoadedLevel
    [RPC]
    System.Collections.IEnumerator LoadLevel(string level, int levelPrefix)
    {
        lastLevelPrefix = levelPrefix;
        // Keeps this loader through the level change, so it can receive OnNetworkLoadedLevel in
        // the new scene.
        DontDestroyOnLoad(this);
        ks.isInSelectMode = false;
        Application.LoadLevel(level);
        // Two frames are yielded so the new level has finished loading before the notification
        // goes out.
        yield return null;
        yield return null;
        // Every GameObject in the new scene gets the message, and DontRequireReceiver lets objects
        // without a handler ignore it.
        foreach (GameObject go in FindObjectsOfType(typeof(GameObject)))
        {
            go.SendMessage("OnNetworkLoadedLevel", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// Only the loader flagged isNetworkLoader reacts. It looks up Player_Camera in the new scene,
    /// because the old helper went with the previous level, then hides itself and clears loadLevel.
    /// The new scene must contain Player_Camera.
    /// </summary>
    public void OnNetworkLoadedLevel()
    {

        if (isNetworkLoader == false)
        {
            return;
        }
        GameObject pcams = GameObject.Find("Player_Camera");
        mo = (MouseOver3D)pcams.GetComponent(typeof(MouseOver3D));
        Enabled = false;
        loadLevel = false;

    }

    /// <summary>
    /// Same camera lookup as OnNetworkLoadedLevel, but this turns the screen back on with loadLevel
    /// false, so OnGUI shows the menu path and not the loading icons.
    /// </summary>
    public void OnNetworkLevelDisconnect()
    {
        if (isNetworkLoader == false)
        {
            return;
        }
        GameObject pcams = GameObject.Find("Player_Camera");
        mo = (MouseOver3D)pcams.GetComponent(typeof(MouseOver3D));
        Enabled = true;// this way we can show if we disconnected
        loadLevel = false;
    }
}
