/*
 * Partial MonoBehaviour that holds the menu, battle, quest and network state for the selection and
 * game screens, and declares the P/Invoke entry points into the native UnityKWAS library. These
 * entry points cover save data, language, XP and stats, locks, credentials and spells. Saving
 * flows from NPCQuest_SaveGame, which filters out demo, intro, tutorial and start-screen cases,
 * into saveCurrentGame. saveCurrentGame is throttled to one run per 30 seconds, pushes each saved
 * field to the native side and then calls saveGame. loadCurrentGame reverses this for story games,
 * reading level, act and scene back and clamping act and scene to at least 1. The httpGP_use
 * overloads and other network helpers forward to httpMaster only when it exists, tagging each use
 * with a suffix that says who the target is.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Text;
/// <summary>
/// Ixlenia select.
/// </summary>
public partial class IxleniaSelect : MonoBehaviour {	//*****GO
	public GameObject demoIxlenia;//
	public bool noShowAIGui=false;
	public bool isDemoMode=false;
	public bool webQuestIsDemoStoryMode=false;
	public bool isIntro=false;
	public bool isTutorial=false;
	public bool internetPlay=false;
	public bool displaySinglePlayerChoices=false;//overide for choosing singleplayer or multiple player
	int tutorialID=0;
	public float timeOfDay;	//set the inital time of day
	//*****UI
	public Font numberFont;
	public Texture2D lockIcon;	//parent ixlenia lock button
	public GameObject KaRa;//the wizard
	//-------------
	public bool isInSelectMode=false;
	//*****LIST
	public bool subMenuNewIxlenia=true;
	//-----------

	//BattleZone
	public bool inBattleZone=false;
	public bool inBattleGrounds=false;
	//opponent
	public GameObject[] opponent;
	//friends
	public GameObject[] teamie;
	//AFTER COMBAT
		//player
		public Color paperDollColour;//for coin trig dummy object to use for colourpaperdoll
	//
	public string spawnPoint="NONE";
	//MOUSE HELPERS
	public Texture2D LoadingScreenImage;
	//
	public Texture2D blackTex;
	//====================
	//-------------World Vars
	//gametype
	private bool simEditor=false;
	public void setSimEditor(bool inBool){
		simEditor=inBool;
	}
	public bool getSimEditor(){return simEditor;}
	/// <summary>
	/// Goes straight to the native store without calling init(), unlike getLanguageID.
	/// </summary>
	public bool hasLanguageID(){
		return hasDBLangID();
	}
	/// <summary>
	/// Runs init() before asking the native side for the stored language id, so the language can be
	/// read before any other setup has happened; setLanguageID writes through without that step.
	/// </summary>
	public int getLanguageID(){
		init();
		return getDBLangID();
	}
	public void setLanguageID(int id){
		setDBLangID(id);
	}
	/// <summary>
	/// Starts as NULL; saveCurrentGame writes the full level, spawn and act data only when this
	/// equals SINGLE_STORY, and loadCurrentGame restores act and scene under the same condition.
	/// </summary>
	public KE_GAMES gametype = KE_GAMES.NULL;
	//
	//------------ battlezone
	public battlezone_s bz;
	//
	public void initBattleZoneStruct(){
		bz.battleCount=0;
		bz.currentFight=0;
		bz.maxFights=0;
		bz.nextRoundTimer=0;
		bz.currentRound=0;
		bz.incBattleCount=false;
		bz.maxRounds=3;
		bz.maxTimer=0;
		bz.timer=0;
		bz.winRound=null;
		bz.timeLeft=null;
		bz.battleZoneSpawner=null;
		
	}
	//-------------npcQuest;
	public int gameAct;
	public int gameScene;
	//
	public Texture2D QuestBg;
	public Texture2D QuestButton;
	//Media
	public Texture2D QuestToonBG;
	//globals are needed for serialization
	string globalSpawnPoint;
	string globalLevelToLoad;
	/// <summary>
	/// Earliest Time.time at which saveCurrentGame may write again. It starts at 0, so the first
	/// call always passes the throttle.
	/// </summary>
	float saveGameTimer;
	/// <summary>
	/// The demo skip needs both webQuestIsDemoStoryMode and isDemoMode, while isIntro or isTutorial
	/// alone is enough. The four start and creation scene names are then matched exactly. Past both
	/// filters the method always asks mo to show the quest dialog, even when saveCurrentGame skips
	/// the write because of its 30-second throttle.
	/// </summary>
	public void NPCQuest_SaveGame (){//for DB Actions
		if((webQuestIsDemoStoryMode && isDemoMode) || isIntro || isTutorial){//no saving for demo or the intro
			return;
		}
		if(globalLevelToLoad.Equals("StartScreen") || globalLevelToLoad.Equals("newIxlenia") ||
		   globalLevelToLoad.Equals("StartScreen_demo") || globalLevelToLoad.Equals("newIxlenia_demo")){
			return;
		}
		saveCurrentGame(globalSpawnPoint, globalLevelToLoad);
		mo.showQuestDialog();
	}
	/// <summary>
	/// The timer is pushed forward before any other check, so a call rejected for a null name, a
	/// StartScreen level or a missing player still blocks saving for 30 seconds. Example: a call at
	/// Time.time 10 sets the timer to 40; a call at 25 does nothing; a call at 41 runs again.
	/// </summary>
	void saveCurrentGame(string spawername, string levelname){
		if(saveGameTimer < Time.time){
			saveGameTimer = Time.time + 30f;
			// IndexOf catches any level whose name contains StartScreen, a wider net than the
			// exact matches in NPCQuest_SaveGame.
			if(levelname == null || spawername == null || levelname.IndexOf("StartScreen") > -1){
				return;
			}
			// Slot 0 of mainPlayer is the one checked; with no ixlenia there is nothing to save.
			if(mainPlayer[0].ixlenia == null){
				return;
			}
			// pos and rot are never changed from zero and identity, so the saved position is the
			// origin and the saved rotation is the identity quaternion.
			Vector3 pos = Vector3.zero;
			Quaternion rot = Quaternion.identity;
			// Full location saves happen only for single-player story games outside both battle
			// areas.
			if(gametype == KE_GAMES.SINGLE_STORY && !inBattleZone && !inBattleGrounds){
				// The separate fields are sent to the native side before saveGame is called, and
				// saveRealms runs after it.
				saveLevelName(levelname);
				saveSpawnName(spawername);
				savePos(pos.x, pos.y, pos.z);
				saveRot(rot.x, rot.y, rot.z, rot.w);
				saveAct(gameAct);
				saveScene(gameScene);
				saveGameType((int)gametype);
				saveGame();
				saveRealms(0);
				// Looks up the object named Player_Camera and its worldMapGUI so the saved level
				// is also marked as an area the player has; this depends on that object and
				// component being present in the scene.
				worldMapGUI wmGUI = (worldMapGUI)GameObject.Find("Player_Camera").GetComponent(typeof(worldMapGUI));
				wmGUI.setHasArea(levelname);
				// Time of day is kept in PlayerPrefs, not in the native save, and loadCurrentGame
				// reads it back from the same key.
				PlayerPrefs.SetFloat("timeOfDay", timeOfDay);
			}else{
				// Other game types, or any save made inside a battle zone or the battle grounds,
				// store only player data without level or spawn.
				savePlayerOnly();
			}
		}
	}
	/// <summary>
	/// id selects the mainPlayer slot whose idx is handed to the native loadGame before any field
	/// is read.
	/// </summary>
	void loadCurrentGame(int id){
		loadGame(mainPlayer[id].idx);
		// The native getLevelName writes into this caller-owned buffer, so its 1024-character
		// capacity bounds the name it can return.
		System.Text.StringBuilder levelStr = new System.Text.StringBuilder(1024);
		getLevelName(levelStr);
		string levelName = levelStr.ToString();
		// An empty level name means nothing story-related was saved, so act, scene and time of day
		// are left unchanged.
		if(gametype == KE_GAMES.SINGLE_STORY && levelName.Length > 0){
			gameAct = getAct();
			gameScene = getScene();
			// Values below 1 are raised to 1; for example, a save that stored scene 0 and act 0
			// loads as scene 1, act 1.
			if(gameScene < 1){
				gameScene = 1;
			}
			if(gameAct < 1){
				gameAct = 1;
			}
			// GetFloat returns 0 when the key was never written.
			timeOfDay = PlayerPrefs.GetFloat("timeOfDay");
			Debug.Log("loadCurrentGame Scene: " + gameScene + " act: " + gameAct);
		}
		// httpQ is tested with Unity's object truth check; it is only told to update after gameAct
		// and gameScene have been refreshed.
		if(httpQ){
			httpQ.setGameSceneAct();
		}
	}
	
	/// <summary>
	/// Four player slots; the save path looks only at slot 0, while loadCurrentGame takes any
	/// index.
	/// </summary>
	player_s[] mainPlayer = new player_s[4];
	Camera kaRaCam;
	GameObject KaRaClone;
	FollowSpline KaRaFS;
	kaRaSpellGrps kaRaSplGrp;
	//our inventory
	Inventory inv = null;
	slots Slots;
	//Public
	public GameObject[] ixlenias;
	public Texture2D grayTexture;
	public Texture2D InventoryAV;
	public Texture2D InventoryAVOver;
	int[] InventoryAVID;
	public Texture2D back;
	public Texture2D back_over;
	public Texture2D start;
	public Texture2D start_over;
	public Texture2D next;
	public Texture2D next_over;
	public Texture2D prev;
	public Texture2D prev_over;
	public Texture2D lrot;
	public Texture2D lrot_over;
	public Texture2D rrot;
	public Texture2D rrot_over;
	public Texture2D save;
	public Texture2D save_over;
	public Texture2D delete;
	public Texture2D delete_over;
	bool deleteIxleniaAsked = false;
	public Texture2D[] realms;
	public Texture2D[] realm_skins;
	public Texture2D realm_over;
	int realmSelected = 0;
	int clrSelected = 0;
	int maxColSel;
	public Texture2D col_sel;
	public Texture2D col_img;
	public Texture2D[] col_select_imgs;
	int[] clrSelects = null;
	/// <summary>
	/// Plain read of maxColSel.
	/// </summary>
	public int getMaxColSel(){
		return maxColSel;
	}
	//
	public Texture2D charges;
	public Texture2D krajules;
	public Texture2D hudHelp;
	public Texture2D hudHelp_over;
	public Texture2D statsHelp;
	public Texture2D[] statsImages;
	public Texture2D dividerImage;
	public Texture2D[] plusMinus;
	public Texture2D paperDoll_BG;
	public Texture2D closet_BG;
	public Texture2D pdollSqr;
	/// <summary>
	/// Starting Y rotation in degrees.
	/// </summary>
	float yRot = 120f;
	int newIxleniaMenuCurrentID = -1;
	int XP_PER_LEVEL = 3;
	//Private
	string[] realmNames = {"beastrealm", "contrivance", "darkness", "dreams", "light", "solar", "ixleniaworld", "landofdead"};
	bool realmsInited = false;		
	bool Inited = false;
	Color alight = new Color(1.0f,1.0f,1.0f,1.0f);
	//C-------------------
	[DllImport( "UnityKWAS")]
    private static extern	void openCacheDB(string dbname);
	[DllImport( "UnityKWAS")]
    private static extern	void closeCacheDB();
	//------------------
	//--------------L---
	[DllImport( "UnityKWAS")]
    private static extern	void openSaveDB(string dbname);
	/// <summary>
	/// Methods taking a StringBuilder expect the caller to allocate it, and the native side fills
	/// it.
	/// </summary>
	[DllImport( "UnityKWAS")]
    private static extern	void getMType(int ID, System.Text.StringBuilder outStr);
	[DllImport( "UnityKWAS")]
    private static extern int getMaxID();
	[DllImport( "UnityKWAS")]
    private static extern bool getIxleniaName(int ID, System.Text.StringBuilder outStr);
	[DllImport( "UnityKWAS")]
    private static extern void setIxleniaName(int ID, String inStr);
	[DllImport( "UnityKWAS")]
    private static extern int getMaxSurfaces(int ID);
	/// <summary>
	/// The surface, colour and size calls take raw pointers, so the caller supplies memory for the
	/// native side; getMaxSurfaces and getMaxSizes report how many entries an ID has, and
	/// saveSurfaces is told its count explicitly.
	/// </summary>
	[DllImport( "UnityKWAS")]
    private static extern void getSurfaces(int ID, IntPtr surfaces, IntPtr colours);
	[DllImport( "UnityKWAS")]
    private static extern void saveSurfaces(int ID, IntPtr surfaces, IntPtr colours, int  maxSurfaces);
	[DllImport( "UnityKWAS")]
    private static extern int getMaxSizes(int ID);
	[DllImport( "UnityKWAS")]
    private static extern void getSizes(int ID, IntPtr surfaces, IntPtr sizes);
	[DllImport( "UnityKWAS")]
    private static extern int getCurrentID();
	[DllImport( "UnityKWAS")]
    private static extern int getNextID(int ID);
	[DllImport( "UnityKWAS")]
    private static extern int getPrevID(int ID);
	[DllImport( "UnityKWAS")]
    private static extern void saveCurrentID(int ID);
	[DllImport( "UnityKWAS")]
    private static extern void deleteIxlenia(int ID);
	[DllImport( "UnityKWAS")]
    private static extern void saveIxlenia(int ID, String mtype);
	[DllImport( "UnityKWAS")]
    private static extern void closeSaveDB();
	//------------------
	//------------------L
	[DllImport( "UnityKWAS")]
    private static extern int getDBLangID();
	[DllImport( "UnityKWAS")]
    private static extern void setDBLangID(int id);
	[DllImport( "UnityKWAS")]
    private static extern bool hasDBLangID();
	//------------------
	//------------------L
	[DllImport( "UnityKWAS")]
	private static extern void loadGame(int idx);
	[DllImport( "UnityKWAS")]
	private static extern void saveGame();
	[DllImport( "UnityKWAS")]
	private static extern void savePlayerOnly();
	[DllImport( "UnityKWAS")]
	private static extern void saveLevelName(String levelName);
	[DllImport( "UnityKWAS")]
	private static extern void saveSpawnName(String spawername);
	[DllImport( "UnityKWAS")]
	private static extern void savePos(float x, float y, float z);
	[DllImport( "UnityKWAS")]
	private static extern void saveRot(float x, float y, float z, float w);
	[DllImport( "UnityKWAS")]
	private static extern void saveAct(int	act);
	[DllImport( "UnityKWAS")]
	private static extern void saveScene(int scene);
	[DllImport( "UnityKWAS")]
	private static extern void saveGameType(int gameType);
	[DllImport( "UnityKWAS")]
	private static extern int getAct();
	[DllImport( "UnityKWAS")]
	private static extern int getScene();
	[DllImport( "UnityKWAS")]
	private static extern void getLevelName(System.Text.StringBuilder outStr);
	[DllImport( "UnityKWAS")]
	private static extern void getSpawnName(System.Text.StringBuilder outStr);
	[DllImport( "UnityKWAS")]
	private static extern void getSavedPos(IntPtr pos);
	[DllImport( "UnityKWAS")]
	private static extern void getSavedRot(IntPtr rot);
	//------------------
	//------------------XP-db
	[DllImport( "UnityKWAS")]
	private static extern int initXP(int db,int type);
	[DllImport( "UnityKWAS")]
	private static extern float getFullHealth(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getCFullHealth(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getPFullHealth(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float setStr(int idx, float Str);
	[DllImport( "UnityKWAS")]
	private static extern float getStr(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getCStr(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getPStr(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float setDex(int idx, float Dex);
	[DllImport( "UnityKWAS")]
	private static extern float getDex(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getCDex(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getPDex(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float setInt(int idx, float Int);
	[DllImport( "UnityKWAS")]
	private static extern float getInt(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getCInt(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getPInt(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float setWis(int idx, float Wis);
	[DllImport( "UnityKWAS")]
	private static extern float getWis(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getCWis(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getPWis(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float setCon(int idx, float Con);
	[DllImport( "UnityKWAS")]
	private static extern float getCon(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getCCon(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getPCon(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float setLck(int idx, float Lck);
	[DllImport( "UnityKWAS")]
	private static extern float getLck(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getCLck(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getPLck(int idx);

	[DllImport( "UnityKWAS")]
	private static extern float getAD(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getCAD(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getPAD(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getAC(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getCAC(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getPAC(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getAR(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getCAR(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getPAR(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getMaxMana(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getCMaxMana(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getPMaxMana(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getMaxStam(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getCMaxStam(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getPMaxStam(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getSpellDmg(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getCSpellDmg(int idx);
	[DllImport( "UnityKWAS")]
	private static extern float getPSpellDmg(int idx);
	
	//------------
	[DllImport( "UnityKWAS")]
	private static extern int getXP(int idx);
	[DllImport( "UnityKWAS")]
	private static extern int getTotalXP(int idx);
	[DllImport( "UnityKWAS")]
	private static extern int addToTotalXP(int idx, int XP);
	[DllImport( "UnityKWAS")]
	private static extern int getXPtoLvl(int idx);
	[DllImport( "UnityKWAS")]
	private static extern int setXPtoLvl(int idx, int XP);
	[DllImport( "UnityKWAS")]
	private static extern int getLvl(int idx);
	[DllImport( "UnityKWAS")]
	private static extern int setLvl(int idx, int lvl);
	[DllImport( "UnityKWAS")]
	private static extern int setBP(int idx, int BP);
	[DllImport( "UnityKWAS")]
	private static extern int getBP(int idx);
	[DllImport( "UnityKWAS")]
	private static extern int getSP(int idx);
	[DllImport( "UnityKWAS")]
	private static extern void reFreshStats(int idx);
	[DllImport( "UnityKWAS")]
	private static extern int addXP(int idx,int inXP);
	[DllImport( "UnityKWAS")]
	private static extern int subXP(int idx,int inXP);
	[DllImport( "UnityKWAS")]
	private static extern int addBP(int idx,int inBP);
	[DllImport( "UnityKWAS")]
	private static extern int subBP(int idx,int inBP);
	[DllImport( "UnityKWAS")]
	private static extern int addSP(int idx,int inSP);
	[DllImport( "UnityKWAS")]
	private static extern int subSP(int idx,int inSP);

	[DllImport( "UnityKWAS")]
	private static extern void closeXP();
	//------------------tfb
	[DllImport( "UnityKWAS")]
    private static extern bool khttpHasRecievedKMFKey();
	[DllImport( "UnityKWAS")]
    private static extern bool khttpHasKMFKey();
	[DllImport( "UnityKWAS")]    
    private static extern void saveUserPass(String inUsername, String inPasswd);
	
	[DllImport( "UnityKWAS")]
    private static extern bool getUserNamePasswd(System.Text.StringBuilder inUsername, System.Text.StringBuilder inPasswd);
	[DllImport( "UnityKWAS")]
	private static extern bool getSerial(System.Text.StringBuilder inSerial);
    [DllImport( "UnityKWAS")]
    private static extern void saveSerial(string inSerial);
	//------------------sat
	[DllImport( "UnityKWAS")]
	private static extern bool IsLockedIxlenia(string mtype);
	[DllImport( "UnityKWAS")]
	private static extern void RemoveLockedIxlenia(string mtype);
	[DllImport( "UnityKWAS")]    
	private static extern void RemoveAllLockedIxlenia();
	//------------------SPELL-db
	[DllImport( "UnityKWAS")]
    private static extern void setSpell_DBID(int DBID);
	[DllImport( "UnityKWAS")]
    private static extern void destroy_SpellSystem();
	[DllImport( "UnityKWAS")]
	private static extern void ss_setRealmQty(String realmName,int inQty);
	[DllImport( "UnityKWAS")]
	private static extern int ss_getRealmQty(String realmName);//accepted shorter realName
	[DllImport( "UnityKWAS")]
	private static extern bool ss_hasRealm(String realmName);
	[DllImport( "UnityKWAS")]
	private static extern void ss_addRealm(String realmName);
	//---------
	[DllImport( "UnityKWAS")]
	private static extern void setReadBookPage(int DBID,int page);
	[DllImport( "UnityKWAS")]
	private static extern bool hasReadBookPage(int DBID,int page);
	//
	
	int lastDBID = 0;
	//

	//Ixlenias
	float karaClickDelay = 0f;
	float holdDownAddKrajulesTime = 0f;
	int lastDrawKaRaFrame = 0;
	
	//Menu And Helpers
	bool registerIxlenia = false;
	string reg_name;
	string reg_pass;
	string reg_passAgain;
	string reg_email;
	string reg_serial = "";
	string reg_error = "";
	string[] reg_serials;
	bool[] reg_nextSerial;
	float regblink=0f;
	//
	bool drawError = false;
	bool registerSent=false;
	bool connected=false;
	bool kmfFirstTime=false;
	bool hasUID=false;
	public GameObject headCam;
	//BackGround
	Texture2D highLiteBackupTexture;
	public Texture2D dangerTex;
	public Texture2D dangerExitTex;
	public Texture2D safeTex;
	public Texture2D safeExitTex;
	bool keyRequestSent = false;
	//HENCHMAN
	groupStat_s groupStats;
	public GameObject henchMan;
	IxleniaAttack henchmanKA;
	IxleniaControls henchmanKC;
	GameObject henchManClone = null;
	bool henchieAttack=false;
	float lastHenchCommand=0f;
	public Texture2D healthBar=null;
	public Texture2D healthBarBG=null;
	public Rect henchRect;
	PlayerTracker pt=null;
	float outOfRangeTimer=0f;
	float changeTargetsTimer=0f;
	//
	public bool henchieIsControlled=false;
	bool lastHenchieControlled=false;
	float lastCheck=0f;
	//
	_aInit AInit;
	/// <summary>
	/// loadTheLevel waits on httpQ finishing; loadCurrentGame also pushes scene and act into it.
	/// </summary>
	httpQuest httpQ = null;
	bool loadTheLevel = false;//set to true when httpQuest is finished
	GameObject Player_Camera;
	int questScenePos=0;
	int questActPos=0;
	bool hasNewVideo=false;
	MovieTexture movTex;
	Texture2D movTexGfx;
	MovieTexture[] previewVideos;
	string[] movPath;
	bool showNextVideo;
	int found;
	//Colour Engine GUI
	ColourEngineGUI ceGUI;
	bool deleteQuitAsked = false;
	int BPs = 0;
	int BPspent =0;
	//STATS
	int Str,Dex,Int,Wis,Con,Lck;
	bool drawStatsOverLay = false;
	//PaperDoll
	skin_clr_s [] clrGroup;
	skin_clr_s [] skinClrs;
	spellforge_s[] spellForge;
	//
	int lastDrawPaperDollFrame=0;
	GameObject lastPDollHighLiteObj = null;
	int lastRealmSelected = -1;
	//
	dyeVenderTrig dyeVender;
	bool atDyeVender=false;
	//----LOAD VARS
	bool loadIt = false;
	string levelToLoad;
	float loadTimer = 0f;
	bool getPlayersName = false;
	loadingScreen ls=null;
	GameObject _httpObject;
	httpMaster httpM;
	//
	string UniqueNick;
	Vector3 			playerPos 			= Vector3.zero;
	Vector3				spawnerPos 			= Vector3.zero;
	Quaternion 			playerRot 			= Quaternion.identity;
	Quaternion 			spawnerRot 			= Quaternion.identity;
	
	GameObject 			spawnerInTheatre;
	float 				spawnDistance;
	NoiseEffect ne;
	SepiaToneEffect ste;
	//
	//
	//DB VARS
	private int ID;
	private int lastID;
	private int maxID;
	private String modelType;
	private bool newIxlenia;
	MouseOver3D mo = null;
	//SUBMENU
	private Rect sWindowRect = new Rect(200, 50, 360+20, 400);
	private Rect cWindowRect = new Rect(Screen.width/3, Screen.height/3, 800+20, 480+20);
	//CODER
	TextureResize tr = null;
	TextureTracker tt = null;
	private string combatMagicStr = "";
	float httpGP_life_timer = 0f;
	/*
	 * Network Game
	*/
	//
	public void httpSetUseTimer(){
		if(httpM){
			httpM.setUseTimer();
		}
	}
	//
	public void httpInviteToGroup(GameObject go){//creates a joiner or a host
		if(httpM){
			httpM.inviteToGroup(go);
		}
	}
	/// <summary>
	/// Sends only for the local player's own current ixlenia, slot 0. The icon name is suffixed
	/// with !me and sent as game pack 11, using this client's own UID.
	/// </summary>
	public void httpGP_use(GameObject whoObj, string iconName){
		if(httpM){
			if(whoObj == getCurrentIxlenia(0)){
				string mstr = iconName;
				mstr+="!me";
				httpM.sendGamePack(11,httpM.getMyUID(),mstr);
			}
		}
	}
	/// <summary>
	/// Game pack 11 again, sent only for the local player's ixlenia. The suffix is chosen by the
	/// first match in order: own ixlenia (!me), own henchman clone (!hench), another player's
	/// henchman (!yourhench), another player (!you), then a networked mob (!mob). tuid starts as
	/// the target's player UID and is replaced only in the mob branch.
	/// </summary>
	public void httpGP_use(GameObject whoObj, string iconName, GameObject target){
		if(httpM){
			if(whoObj == getCurrentIxlenia(0)){
				string mstr = iconName;
				if(target){
					int tuid = httpM.getUID(target);
					if(target == getCurrentIxlenia(0)){//me
						mstr+="!me";
					}else if(henchManClone && target == henchManClone){//me
						mstr+="!hench";
					}else if(httpM.getHenchUID(target)!=0){//you
						mstr+="!yourhench";
					}else if(httpM.getUID(target) >0){//you
						mstr+="!you";
					}else if((tuid = httpM.getMobNetID(target))>0){
						mstr+="!mob";
					}
					httpM.sendGamePack(11,tuid,mstr);
				}else{
					// With no target the pack carries !none and UID 0.
					mstr+="!none";
					httpM.sendGamePack(11,0,mstr);
				}
			}
		}
	}
}
