/*
 * Runs an online game browser drawn with Unity's immediate-mode GUI. Game records arrive as
 * '|'-separated strings, which processRows parses and stores in the native UnityKWAS list, and
 * loadRows reads that list back sorted by the chosen column. Rows pass through three stages:
 * rowArray holds every game, filterRows keeps the ones whose room type and mode are ticked in
 * rowsShowingArray, and fillRows copies one page of up to maxRows into rows for OnGUI to draw.
 * Filter and scroll changes rebuild from the cached rowArray, while a game-type change requests a
 * new list through httpM. Joining sends the selected row's game ID, and joinResponse checks
 * capacity before loading the level.
 */
using UnityEngine;
using System.Runtime.InteropServices;
/*===========================================================================================================
The game board is the GUI that houses a list of current games running on the server,
Players can join Coop and PVP games.
You use row selection to pick a game, then you can join.

Filtering: Game Type, modes and room type filters.

The game calls this class, this draws the gui.  the main while in this class is loadRows()
which will assemble the row data from the native game list then call filter rows
and offset all the rows that can be seen by the arrowPos.
===========================================================================================================*/
public class GameBoard : MonoBehaviour {
	
	/// <summary>
	/// Page size: the number of list slots drawn at once, used by fillRows and when clamping
	/// arrowPos.
	/// </summary>
	private int maxRows = 18;
	
	
	/// <summary>
	/// One game entry. roomType is 0 closed, 1 open or 2 invite only as set by processRows, and it
	/// indexes roomTypeFilter and dots. mapType indexes mapTypeNames, and modeType indexes
	/// modeTypes and filterToggle, so out-of-range values throw when filtering or drawing.
	/// </summary>
	private struct rowInfo_s{
		internal int gameID;
		internal int roomType;
		internal string mapName;
		internal int mapType;
		internal int numIxlenias;
		internal int modeType;
		internal string lastCol;
	};
	
	/// <summary>
	/// Map preview textures, matched by texture name against the zone name built by
	/// getFullLevelName.
	/// </summary>
	public Texture2D[] maps;
	public Texture2D games_gui;
	/// <summary>
	/// Index 0 moves the page start back one row and index 1 moves it forward one row.
	/// </summary>
	public Texture2D[] arrows;
	public Texture2D checkBoxOn;
	public Texture2D click;
	public Texture2D over;
	/// <summary>
	/// Column header highlight textures, one per sortable column; each texture's size also sets
	/// that header's click area.
	/// </summary>
	public Texture2D[] colOn;
	public Texture2D scene_act;
	public Texture2D status;
	public Texture2D time_left;
	public Texture2D row_hilite;
	/// <summary>
	/// Room-type markers drawn beside each row, indexed by rowInfo_s.roomType.
	/// </summary>
	public Texture2D []dots;

	
	private IxleniaSelect ks;
	private MouseOver3D mo;
	/// <summary>
	/// Set only in doGameBoard, which is also the only place that sets showGameBoard, so OnGUI and
	/// joinGame rely on the board having been opened through it.
	/// </summary>
	private httpMaster httpM;
	/// <summary>
	/// A new GUIStyle has no background, so buttons drawn with it show only the texture passed in.
	/// </summary>
	private GUIStyle gs = new GUIStyle();



	
	/// <summary>
	/// Position of the GUI group. Each hit test adds its x to a group-local rect so the rect can be
	/// compared with the screen-space mouse position.
	/// </summary>
	private Rect games_gui_rect = new Rect(0, 0, 0, 0);
	private Rect GameTypeRect = new Rect(0, 0, 0, 0); 
	private Rect GameTypeChkRect = new Rect(0,0,0,0);

	private Rect roomType = new Rect(0,0,0,0);
	private Rect colRect = new Rect(0,0,0,0);
	private Rect arrowRect = new Rect(0,0,0,0);
	
	
	private Rect ModeTypeRect = new Rect(0, 0, 0, 0); 
	private Rect row_hiliteRect = new Rect(0, 0, 0, 0); 
	
	/// <summary>
	/// Gates everything in OnGUI; set by doGameBoard and cleared by the close button or a level
	/// load.
	/// </summary>
	private bool showGameBoard = false;
	
	private Rect mapRect = new Rect(0, 0, 43, 43); 
	
	/// <summary>
	/// Current page of visible rows; null when nothing passes the filters.
	/// </summary>
	private rowInfo_s []rows;
	private string[] modeTypes = new string[]{"Friendly", "Solo", "PvP", "CoOp"};
	private string[] mapTypeNames = new string[]{"Open World", "LoL", "LoD", "BT"};
	/// <summary>
	/// Column index passed to GL_getGameIDs; clicking the same header again flips ascending.
	/// </summary>
	private int colSelect = 2;
	private bool ascending = true;
	/// <summary>
	/// Index in rowsShowingArray of the first row on the page, kept between 0 and Count - maxRows
	/// by the arrow buttons.
	/// </summary>
	private int arrowPos = 0;
	private bool buddyFilter = false;
	private int gameTypeFilter = 0;
	public enum GAMETYPES {STORY, ARCADE, VERSUS, SERVIVAL, TEAM, FRAGFEST};
	public enum MAPTYPES {OPENWORLD, LOL, LOD, BT};
	public enum MODETYPES {FRIENDLY, SOLO, PVP, COOP};
	/// <summary>
	/// Both arrays start all false, and filterRows needs a row's mode and its room type both
	/// ticked, so the list stays empty until at least one of each is ticked.
	/// </summary>
	private bool[] filterToggle = {false, false, false, false};//{Friendly, Solo, PvP, CoOp}
	private bool[] roomTypeFilter = {false, false, false};//{closed, opend, invite only}
	
	/// <summary>
	/// Index into rows, not a game ID, so after scrolling or refiltering it points at whatever game
	/// now fills that slot; -1 means no selection.
	/// </summary>
	private int selectedRow = -1;
	
	/// <summary>
	/// Every game read back from the native list by loadRows, unfiltered.
	/// </summary>
	private System.Collections.ArrayList rowArray = new System.Collections.ArrayList();
	/// <summary>
	/// The games that pass the filters, in display order; fillRows pages through this list.
	/// </summary>
	private System.Collections.ArrayList rowsShowingArray = new System.Collections.ArrayList();
	
	
	/// <summary>
	/// Holds Time.time plus 1.5 seconds after a join request; joinGame sends nothing until the
	/// clock passes it.
	/// </summary>
	private float lastJoinRequest = 0;//thottle how many requests
	/// <summary>
	/// Text of the modal message. While it is non-empty, OnGUI shows the window and ignores row
	/// clicks.
	/// </summary>
	private string serverMsg = "";
	
	
	/// <summary>
	/// The game list lives in native UnityKWAS code: processRows writes entries with
	/// GL_setGameInfo, loadRows reads them back, and clearList and doGameBoard empty it.
	/// </summary>
	[DllImport("UnityKWAS")]
	private static extern int GL_Count();
	[DllImport("UnityKWAS")]
	private static extern void GL_clearGameInfo();
	/// <summary>
	/// Writes into a caller-owned int buffer, which must hold GL_Count() entries, in the order of
	/// the given column index.
	/// </summary>
	[DllImport ("UnityKWAS")]
	private static extern void GL_getGameIDs(System.IntPtr gameIDs, int colToSortBy);
	/// <summary>
	/// Returns the four ints through pointers and the two strings through the StringBuilders, whose
	/// capacity is the space the native side can write into.
	/// </summary>
	[DllImport ("UnityKWAS")]
	private static extern void GL_getGameInfo(int gameID, System.IntPtr roomType, System.Text.StringBuilder mapName, System.IntPtr mapType, System.IntPtr numIxlenias, System.IntPtr modeType, System.Text.StringBuilder lastCol);
	[DllImport ("UnityKWAS")]
	private static extern void GL_setGameInfo(int gameID, int roomType, string mapName, int mapType, int numIxlenias, int modeType, string lastCol);
	/// <summary>
	/// Looks up components by object name once. If either object is missing, Find returns null and
	/// the GetComponent call throws.
	/// </summary>
	void Start(){
		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
	}
	/// <summary>
	/// In offline play this only sets the single-player choice flag. In online play it looks up
	/// httpMaster, shows the board, turns off drawing in mo and httpM (turned back on when the
	/// board closes or a level loads), empties the native list and requests a list with game-type
	/// filter 0.
	/// </summary>
	void doGameBoard(){
		
		if(ks){
			if(!ks.internetPlay){
				ks.displaySinglePlayerChoices = true;
			}
			else{
				
				httpM = (httpMaster)GameObject.Find("_httpObject").GetComponent(typeof(httpMaster));
				
				showGameBoard = true;
				mo.setNoDraw(true);
				httpM.setNoDraw(true);
				
				GL_clearGameInfo();//resets the mapInfo struct in unitykwas
				
				httpM.gameBoardList(this, 0);
				
		
			}
		}
		
		
	}
	
	
	//get the map_id from the rows
	private int getMapID(int mapsID){
		// Returns the index in maps of a row's preview. It first tries the exact zone name from
		// getFullLevelName, e.g. "forest" with mapType 2 gives "forest_LOD_zone". If no texture
		// has that name, only the first matching substring in the chain below is tried for a fixed
		// zone texture, and if that fails too the result is 0. A mapsID past the end of rows also
		// gives 0.
		if(rows!= null && mapsID < rows.Length){
			string fullLevelName = getFullLevelName(rows[mapsID].mapName, rows[mapsID].mapType);
			for(int i = 0; i < maps.Length; i++){
				if(maps[i] != null && maps[i].name.Equals(fullLevelName)){
					return i;
				}
			}
			//hack
			if(rows[mapsID].mapName.IndexOf("adobe") > -1 ){
				for(int i = 0; i < maps.Length; i++){
					if(maps[i] != null && maps[i].name.Equals("adobe_zone")){
						return i;
					}
				}
			}
			else if(rows[mapsID].mapName.IndexOf("inn_inside") > -1 ){
				for(int i = 0; i < maps.Length; i++){
					if(maps[i] != null && maps[i].name.Equals("cove_zone")){
						return i;
					}
				}
			}
			else if(rows[mapsID].mapName.IndexOf("cathedral_inside") > -1 ){
				for(int i = 0; i < maps.Length; i++){
					if(maps[i] != null && maps[i].name.Equals("cathedral_zone")){
						return i;
					}
				}
			}
			else if(rows[mapsID].mapName.IndexOf("acadamy") > -1 ){
				for(int i = 0; i < maps.Length; i++){
					if(maps[i] != null && maps[i].name.Equals("acadamy_zone")){
						return i;
					}
				}
			}
			else if(rows[mapsID].mapName.IndexOf("krystal_kavern") > -1 ){
				for(int i = 0; i < maps.Length; i++){
					if(maps[i] != null && maps[i].name.Equals("krystal_kavern_zone")){
						return i;
					}
				}
			}
			else if(rows[mapsID].mapName.IndexOf("forest_LOD") > -1 ){
				for(int i = 0; i < maps.Length; i++){
					if(maps[i] != null && maps[i].name.Equals("forest_LOD_zone")){
						return i;
					}
				}
			}
			
		}
		return 0;
	}
	
	
	/// <summary>
	/// Draws the board and handles its input on every GUI event while showGameBoard is set. Each
	/// button is created only while mo reports the mouse over its hit rect, so the hover texture
	/// doubles as the highlight. Several rects are reused and moved between sections, so each
	/// section's positions depend on the values set just before it.
	/// </summary>
	private void OnGUI() {
			
			
		
		if(showGameBoard){
			
			Vector3 mousePos = Input.mousePosition;
			// Input.mousePosition has its origin at the bottom left and GUI at the top left, so y
			// is flipped.
			mousePos.y = Screen.height - mousePos.y;
			
			
			GUI.BeginGroup ( games_gui_rect);
			
			
			Rect finalPos = new Rect(0, 0, (float)games_gui.width, (float)games_gui.height);
			GUI.DrawTexture(finalPos, games_gui);

				
			// Six game-type buttons, drawn 40 pixels apart with hit rects 42 apart. Picking one
			// empties every list and requests a fresh list for that type, because filterRows never
			// filters by game type.
			GameTypeRect.y = 226;
			GameTypeChkRect.y = 234;
			GameTypeChkRect.x = 53;
			GameTypeRect.x = 52;
			Rect tempPos = GameTypeChkRect;
			tempPos.x += (float)GameTypeChkRect.x;
			for(int i = 0; i < 6; i++){


				if(gameTypeFilter == i){
					GUI.DrawTexture(GameTypeRect, click);
				}
				
				tempPos = GameTypeChkRect;
				tempPos.x += (float)games_gui_rect.x;
				if(mo.isMouseOverButton(mousePos, tempPos)){
					if(GUI.Button(GameTypeRect, over,gs)){
						gameTypeFilter = i;
						clearList();//clear existing list
						httpM.gameBoardList(this, gameTypeFilter);
					}
				}
				
				GameTypeRect.y += (float)40;
				GameTypeChkRect.y += (float)42;
			}
			
			
			

			// Three room-type toggles that keep the x set for the game-type column. They only
			// refilter the cached rowArray and return to the first page.
			GameTypeRect.y = 499;
			GameTypeChkRect.y = 508;
			for(int i = 0; i < 3; i++){

				if(roomTypeFilter[i]){
					GUI.DrawTexture(GameTypeRect, click);
				}
				
				tempPos = GameTypeChkRect;
				tempPos.x += (float)games_gui_rect.x;
				if(mo.isMouseOverButton(mousePos, tempPos)){
					if(GUI.Button(GameTypeRect, over,gs)){
						roomTypeFilter[i] = !roomTypeFilter[i];
						arrowPos = 0;
						filterRows();
						fillRows(arrowPos);
					}
				}
				
				GameTypeRect.y += (float)40;
				GameTypeChkRect.y += (float)42;
			}
			
			
			GameTypeRect.y = 147;
			GameTypeChkRect.y = 156;
			GameTypeChkRect.x = 193;
			GameTypeRect.x = 192;
			tempPos = GameTypeChkRect;
			tempPos.x += (float)games_gui_rect.x;
			if(mo.isMouseOverButton(mousePos, tempPos)){
				if(GUI.Button(GameTypeRect, over,gs)){
					Debug.Log("Train");
				}
			}
			
			// The y set here carries over to the next three buttons on the same bottom row, which
			// change only x.
			GameTypeRect.y = 668;
			GameTypeChkRect.y = 676;
			GameTypeChkRect.x = 335;
			GameTypeRect.x = 334;
			tempPos = GameTypeChkRect;
			tempPos.x += (float)games_gui_rect.x;
			if(mo.isMouseOverButton(mousePos, tempPos)){
				if(GUI.Button(GameTypeRect, over,gs)){
					Debug.Log("create game");	
				}
			}
			
			// Join button; joinGame checks the selection and the request throttle.
			GameTypeChkRect.x = 471;
			GameTypeRect.x = 470;
			tempPos = GameTypeChkRect;
			tempPos.x += (float)games_gui_rect.x;
			if(mo.isMouseOverButton(mousePos, tempPos)){
				if(GUI.Button(GameTypeRect, over,gs)){
					joinGame();
				}
			}
			
			GameTypeChkRect.x = 606;
			GameTypeRect.x = 605;
			tempPos = GameTypeChkRect;
			tempPos.x += (float)games_gui_rect.x;
			if(mo.isMouseOverButton(mousePos, tempPos)){
				if(GUI.Button(GameTypeRect, over,gs)){
					Debug.Log("join random game");	
				}
			}
			
			
			
			// Close button: hides the board and turns drawing in mo and httpM back on, undoing
			// what doGameBoard turned off.
			GameTypeChkRect.x = 829;
			GameTypeRect.x = 828;
			tempPos = GameTypeChkRect;
			tempPos.x += (float)games_gui_rect.x;
			if(mo.isMouseOverButton(mousePos, tempPos)){
				if(GUI.Button(GameTypeRect, over,gs)){
					showGameBoard = false;
					mo.setNoDraw(false);
					httpM.setNoDraw(false);
				}		
			}
			
			
			
			// Four mode checkboxes 92 pixels apart, in the order Friendly, Solo, PvP, CoOp,
			// matching modeTypes and the modeType values.
			ModeTypeRect.x = 381;
			ModeTypeRect.y = 164;
			
			for(int i = 0; i < 4; i++){

				if(filterToggle[i]){
					GUI.DrawTexture(ModeTypeRect, checkBoxOn);
				}
				
				tempPos = ModeTypeRect;
				tempPos.x += (float)games_gui_rect.x;
				if(mo.isMouseOverButton(mousePos, tempPos)){
					if(GUI.Button(ModeTypeRect, checkBoxOn,gs)){
						filterToggle[i] = !filterToggle[i];
						arrowPos = 0;
						filterRows();
						fillRows(arrowPos);

					}
				}
				ModeTypeRect.x += 92;
			}
			
			ModeTypeRect.x = 70;
			ModeTypeRect.y = 684;
			
			if(buddyFilter){
				GUI.DrawTexture(ModeTypeRect, checkBoxOn);
			}
			
			tempPos = ModeTypeRect;
			tempPos.x += (float)games_gui_rect.x;
			if(mo.isMouseOverButton(mousePos, tempPos)){
				if(GUI.Button(ModeTypeRect, checkBoxOn,gs)){
					Debug.Log("buddies toggles ");
					buddyFilter = !buddyFilter;
				}
			}
			
			
			// Rows start at these y offsets and move down after each drawn row. A row with no map
			// name is skipped without moving; fillRows leaves trailing slots at their defaults,
			// with a null name, when the page runs past the end of the list.
			roomType.y = 281;
			row_hiliteRect.y = 272;
			
			float plusRow = 22;
			if(rows != null){
				for(int i = 0; i < rows.Length; i++){
					if(rows[i].mapName == null || rows[i].mapName.Length == 0){
						continue;
					}
					
					Rect rowPos = row_hiliteRect;
					rowPos.y += 6;
					rowPos.height -= 12;
					rowPos.x += 12;
					rowPos.width -= 24;
					tempPos = rowPos;
					tempPos.x += (float)games_gui_rect.x;
					if(mo.isMouseOverButton(mousePos, tempPos)){
						// Selection is blocked while a message shows, because serverMsg is checked
						// before GUI.Button creates the button.
						if(serverMsg.Length == 0 && GUI.Button(row_hiliteRect, row_hilite,gs)){
							selectedRow = i;
						}
					}
					
					if(i == selectedRow){
						GUI.DrawTexture(row_hiliteRect, row_hilite);
						// Only the selected row shows its map preview, at mapRect.
						GUI.DrawTexture(mapRect, maps[getMapID(i)]);
					}
					
					drawRow(rowPos, i);
					
					GUI.DrawTexture(roomType, dots[rows[i].roomType]);
					
					// Row spacing: rows 3 to 6 and 12 to 14 step 21 pixels and all others step 22.
					// For example, row 3's highlight starts at 272 + 3*22 = 338 and row 4's at
					// 359.
					if((i < 3 || i > 6) && i < 12){
						plusRow = 22;
					}
					else if (i > 14){
						plusRow = 22;
					}
					else if (i > 15){
						plusRow = 23;
					}
					else{
						plusRow = (float)21;
					}
						
					roomType.y += plusRow;
					row_hiliteRect.y += plusRow;
				}
			}
			
			
			// Five sortable column headers whose x positions match the cells in drawRow; each hit
			// rect is trimmed 16 pixels at top and bottom. A new column sorts ascending, the
			// current column flips direction, and both reread the native list through loadRows.
			for(int i = 0; i < 5; i++){


				colRect.width = colOn[i].width;
				colRect.height = colOn[i].height;
				tempPos = colRect;
				switch(i){
					
					case 0:{
						colRect.x = 170;
						tempPos.x = 170;
						tempPos.x += 10;
						tempPos.width = 38;
						break;
					}
					case 1:{
						colRect.x = 224;
						tempPos.x = 224;
						tempPos.width = 120;
						break;
					}
					case 2:{
						colRect.x = 325;
						tempPos.x = 325;
						tempPos.x += 22;
						tempPos.width = 76;
						break;
					}
					case 3:{
						colRect.x = 425;
						tempPos.x = 425;
						tempPos.width = 60;
						break;
					}
					case 4:{
						colRect.x = 488;
						tempPos.x = 488;
						tempPos.width = 55;
						break;
					}
					case 5:{
						colRect.x = 545;
						tempPos.x = 545;
						tempPos.width = 120;
						break;
					}
				}
				
				tempPos.y += (float)16;
				tempPos.height -= 32;
				
				if(i == colSelect){
					GUI.DrawTexture(colRect, colOn[i]);
				}
				
				
				tempPos.x += (float)games_gui_rect.x;
				if(mo.isMouseOverButton(mousePos, tempPos)){
					if(GUI.Button(colRect, colOn[i],gs)){
						if(colSelect != i){
							ascending = true;
						}
						else{
							ascending = !ascending;
						}
						colSelect = i;
						loadRows();
					}
				}
				
				
			}
			
			
			// Two scroll arrows move the page by one row. The new start is clamped to Count -
			// maxRows and then to 0, so with 25 rows it stays within 0 to 7 and with 10 rows it is
			// always 0.
			for(int i = 0; i < 2; i++){
				switch(i){
					
					case 0:{
						arrowRect.x = 354;
						arrowRect.y = 208;
						break;
					}
					case 1:{
						arrowRect.x = 446;
						arrowRect.y = 209;
						break;
					}
				}
				
				tempPos = arrowRect;
				tempPos.x += (float)games_gui_rect.x;
				if(mo.isMouseOverButton(mousePos, tempPos)){
					if(GUI.Button(arrowRect, arrows[i],gs)){
						if(i == 0){
							arrowPos--;
						}
						else{
							arrowPos++;
						}
						
						
						if(arrowPos > (rowsShowingArray.Count - maxRows)){
							arrowPos = rowsShowingArray.Count - maxRows;
						}
						
						if(arrowPos < 0){
							arrowPos = 0;
						}
						
						fillRows(arrowPos);
						
					}
				}
			}
			
			
			GUI.EndGroup();
			
			
			// The window stays up only because it is drawn while serverMsg is non-empty.
			if(serverMsg.Length > 0){
				bool windowOpen = true;
				mo.drawWindowEX(0, out windowOpen, new Rect(Screen.width * 0.5f - 128, Screen.height * 0.5f - 128, 256, 256), serverMessage, null, true, false);
			}
			mo.handleMouse();
		}
	
	}
	
	/// <summary>
	/// Draws the contents of the message window: the wrapped message fills the space above a single
	/// button. Pressing the button empties serverMsg, so OnGUI stops drawing the window and row
	/// selection works again.
	/// </summary>
	public void serverMessage(Rect rpos, bool hasFocus){
		Rect tempRect = new Rect(26, 22, rpos.width - 52, rpos.height - 80);
		GUIStyle tempstyle = new GUIStyle(mo.DefaultGuiSkin.button);
		tempstyle.font = mo.getCurrentFont();
		
		GUIStyle msgStyle = new GUIStyle(mo.DefaultGuiSkin.label);
		msgStyle.font = mo.getFont(0);
		msgStyle.wordWrap = true;
		msgStyle.alignment = TextAnchor.MiddleCenter;
		GUI.Label(tempRect, serverMsg, msgStyle);
		
		tempRect.y = rpos.height - 60;
		tempRect.height = 30;
		
		if (GUI.Button (tempRect, ks.getYes(), tempstyle))
		{
			serverMsg = "";
		}	
		
	}
	
	
	/// <summary>
	/// Draws the text cells of one row. Slot 0 has no case and draws nothing. The x positions must
	/// stay in step with the header rects in OnGUI, and mapType and modeType index the name arrays
	/// directly, so values outside 0 to 3 throw.
	/// </summary>
	private void drawRow(Rect inRect, int rowID){
		Rect rect = inRect;
		if(rows != null && rowID < rows.Length){
			for(int i = 0; i < 6; i++){
				
				switch(i){
					
					case 1:{
						rect.x = 224;
						rect.width = 120;
						break;
					}
					case 2:{
						rect.x = 325;
						rect.x += 22;
						rect.width = 76;
						break;
					}
					case 3:{
						rect.x = 425;
						rect.width = 60;
						break;
					}
					case 4:{
						rect.x = 488;
						rect.width = 55;
						break;
					}
					case 5:{
						rect.x = 545;
						rect.width = 120;
						break;
					}
				}
				switch(i){
					
					case 1:{
						GUI.Label(rect, rows[rowID].mapName, gs);
						break;
					}
					case 2:{
					
						GUI.Label(rect, mapTypeNames[rows[rowID].mapType], gs);
						break;
					}
					case 3:{
					
						GUI.Label(rect, rows[rowID].numIxlenias.ToString(), gs);
						break;
					}
					case 4:{
						
						GUI.Label(rect, modeTypes[rows[rowID].modeType], gs);
						break;
					}
					case 5:{
						
						GUI.Label(rect, rows[rowID].lastCol, gs);
						break;
					}
				}
			}
		}
	}
	
	
	/// <summary>
	/// Rebuilds rowArray from the native list. It sizes a buffer from GL_Count and pins it so the
	/// garbage collector cannot move it while native code writes the IDs in colSelect order. It
	/// then fetches each game's fields and finally refilters and refills the page at the current
	/// arrowPos. The buffer holds exactly GL_Count entries, so the list must not grow between the
	/// two calls.
	/// </summary>
	public void loadRows(){
		
		
		int theCount = GL_Count();
		rowArray.Clear();
		int[] gameIDS = new int[theCount];
		
		
		
		
		GCHandle pinnedArray1 = GCHandle.Alloc(gameIDS, GCHandleType.Pinned);
		GL_getGameIDs(pinnedArray1.AddrOfPinnedObject(), colSelect);
		
		pinnedArray1.Free();
		
		
		for(int i = 0; i < theCount; i++){
			rowInfo_s tempRow;
			// Each int result uses a one-element array pinned only for this call and freed right
			// after, so no handle outlives an iteration.
			int[] roomType = new int[1];
			int[] mapType = new int[1];
			int[] numIxlenias = new int[1];
			int[] modeType = new int[1];
			// Capacity 1024 is the space the native call may write into for each string.
			System.Text.StringBuilder mapName = new System.Text.StringBuilder(1024);
			System.Text.StringBuilder lastCol = new System.Text.StringBuilder(1024);

			GCHandle pinnedArray2 = GCHandle.Alloc(roomType, GCHandleType.Pinned);
			GCHandle pinnedArray3 = GCHandle.Alloc(mapType, GCHandleType.Pinned);
			GCHandle pinnedArray4 = GCHandle.Alloc(numIxlenias, GCHandleType.Pinned);
			GCHandle pinnedArray5 = GCHandle.Alloc(modeType, GCHandleType.Pinned);
			
			GL_getGameInfo(gameIDS[i], pinnedArray2.AddrOfPinnedObject(), mapName, pinnedArray3.AddrOfPinnedObject(), pinnedArray4.AddrOfPinnedObject(), pinnedArray5.AddrOfPinnedObject(), lastCol);

			pinnedArray2.Free();
			pinnedArray3.Free();
			pinnedArray4.Free();
			pinnedArray5.Free();
			

			tempRow.gameID = gameIDS[i];
			tempRow.roomType = roomType[0];
			tempRow.mapName = mapName.ToString();
			tempRow.mapType = mapType[0];
			tempRow.numIxlenias = numIxlenias[0];
			tempRow.modeType = modeType[0];
			tempRow.lastCol = lastCol.ToString();
			rowArray.Add(tempRow);
		}

		filterRows();
		fillRows(arrowPos);
	}
	
	/// <summary>
	/// Rebuilds rowsShowingArray from rowArray and clears rows, so fillRows must follow. A row
	/// stays only when its room type and its mode are both ticked. For descending order the
	/// filtered list is reversed, flipping the order GL_getGameIDs gave.
	/// </summary>
	private void filterRows(){
		rowsShowingArray.Clear();
		rows = null;
		for(int i = 0; i < rowArray.Count; i++){
			if(i >= rowArray.Count){
				break;
			}
			//filter the stuff out and fill array
			rowInfo_s tempRow = (rowInfo_s)rowArray[i];
			if(!roomTypeFilter[tempRow.roomType]){
				continue;
			}
			if(!filterToggle[tempRow.modeType]){
				continue;
			}
			
			rowsShowingArray.Add(tempRow);
		}
		
		if(!ascending){
			rowsShowingArray.Reverse();
		}
	}
	
	
	
	
	/// <summary>
	/// Copies entries from rowsShowingArray, beginning at start, into a new rows array of
	/// min(Count, maxRows) slots even when fewer remain. For example, Count 25 and start 10 gives
	/// 18 slots with the last three left at their defaults. When nothing is showing or start is
	/// past the end, rows keeps its previous value, which is null right after filterRows.
	/// </summary>
	private void fillRows(int start){
		
		if(rowsShowingArray.Count > 0 && start < rowsShowingArray.Count){
			
			int theMax = maxRows;
			if(rowsShowingArray.Count > maxRows){
				theMax = maxRows;
			}
			else{
				theMax = rowsShowingArray.Count;
			}
			
			rows = new rowInfo_s[theMax];
			
			//fill rows starting at set id
			int count = 0;
			for(int i = start; i < start+rows.Length; i++){
				if(i >= rowsShowingArray.Count){
					break;
				}
				rows[count] = (rowInfo_s)rowsShowingArray[i];
				count++;
			}
		}
	}
	
	

	
	
	
	/// <summary>
	/// Turns a display name back into a zone texture name, undoing processRows. For mapType 3,
	/// "land of dead" becomes "battleTheatre_LOD", "smallTheatre" is kept, and any other name gets
	/// "battleTheatre_" in front. mapType 2 appends "_LOD". Every type then gets "_zone", so "cove"
	/// with mapType 0 becomes "cove_zone".
	/// </summary>
	private string getFullLevelName(string inName, int mapType){
		string outName = inName;
		
		if(mapType == 3){
			if(outName.Equals("land of dead")){
				outName = "battleTheatre_LOD";
			}
			else if(!outName.Equals("smallTheatre")){
				outName = "battleTheatre_"+inName;
			}
		}
		else if(mapType == 2){
			outName += "_LOD";//and 2
		}
		
		outName += "_zone";//lod and normal get zone
		return outName;
	}
	
	
	/// <summary>
	/// Empties the native list and every managed stage, so nothing from the previous game type
	/// remains until new records arrive.
	/// </summary>
	private void clearList(){
		GL_clearGameInfo();
		rowArray.Clear();
		rowsShowingArray.Clear();
		rows = null;
	}
	
	/// <summary>
	/// Parses one game record into the native list. Empty input and records with fewer than eight
	/// '|' fields are ignored, and a non-numeric ID, type, mode or player count makes int.Parse
	/// throw. The fields, in order, are: ID, map name, map type, mode, open flag ("Y" or anything
	/// else), player count, a field that is not read, and a password whose length over 1 makes the
	/// room invite only.
	/// </summary>
	public void processRows(string inStr){
		
		if(inStr == null || inStr.Length <= 0){
			
			return;
		}
		
		string[] sepStrings = inStr.Split('|');
		
		if(sepStrings.Length > 7){
			rowInfo_s tempRow;
			tempRow.gameID = int.Parse(sepStrings[0]);
			tempRow.mapName = sepStrings[1];
			// A name containing '!' is shown as its second part, a space, then the first part
			// without "_inside", so "inn_inside!abc" shows as "abc inn". Other names drop "_zone",
			// "_LOD", "battleTheatre_" and anything from '[' on, so "forest_LOD_zone" shows as
			// "forest".
			string[] mapNameSep = tempRow.mapName.Split('!');
			tempRow.mapType = int.Parse(sepStrings[2]);
			
			if(mapNameSep != null && mapNameSep.Length > 1){
				tempRow.mapName = mapNameSep[1]+" "+mapNameSep[0].Replace("_inside","");
			}
			else if(tempRow.mapName.Equals("battleTheatre_LOD_zone")){
				tempRow.mapName = "land of dead";
			}
			else{
				tempRow.mapName = tempRow.mapName.Replace("_zone","");
				tempRow.mapName = tempRow.mapName.Replace("_LOD","");
				tempRow.mapName = tempRow.mapName.Replace("battleTheatre_","");
				mapNameSep = tempRow.mapName.Split('[');
				if(mapNameSep != null && mapNameSep.Length > 1){
					tempRow.mapName = mapNameSep[0];
				}
			}
			
 			tempRow.modeType = int.Parse(sepStrings[3]);
			
			if(sepStrings[4].Equals("Y")){
				tempRow.roomType = 1;//open
			}
			else{/*N*/
				tempRow.roomType = 0;//closed
			}
			tempRow.numIxlenias = int.Parse(sepStrings[5]);
			// lastCol is always stored empty here, so the last column is blank for rows built from
			// these records.
			tempRow.lastCol = "";

			//password
			
			if(sepStrings[7].Length > 1){
				tempRow.roomType = 2;//invite only
			}
			// Nothing is added to rowArray here; the row appears only when loadRows reads the
			// native list back.
			GL_setGameInfo(tempRow.gameID, tempRow.roomType, tempRow.mapName, tempRow.mapType, tempRow.numIxlenias, tempRow.modeType, tempRow.lastCol);
		}
	}
	
	
	
	/// <summary>
	/// Sends a join for the selected row's game ID, but only when the selection is inside the
	/// current page and no request was sent in the last 1.5 seconds.
	/// </summary>
	void joinGame(){
		if(rows != null && selectedRow > -1 && selectedRow < rows.Length ){
			if(lastJoinRequest < Time.time){
				lastJoinRequest = Time.time+1.5f;
				httpM.gameBoardJoin(this, rows[selectedRow].gameID);
			}
		}
	}
	
	
	/// <summary>
	/// Loading screens that getLoadingScreen returns for the fixed level names.
	/// </summary>
	public Texture2D toCove;
	public Texture2D toInn;
	public Texture2D toCathedral;
	public Texture2D toKrysatlKavern;
	public Texture2D toAcadamy;
	public Texture2D toKreation;
	
	/// <summary>
	/// Handles the reply to a join request. "denied" sets the refusal message; any other reply
	/// needs at least six '|' fields: ID, map name, game type, map type, mode and player count. A
	/// failed capacity check sets a refusal and stops. Otherwise the level loads only when both a
	/// spawn point and a loading screen are found; if either is missing nothing happens and the
	/// board stays open.
	/// </summary>
	public void joinResponse(string inStr){
		if(inStr == null || inStr.Length <= 0){
			return;
		}
		
		Debug.Log("["+inStr+"]");
		if(inStr.Equals("denied")){
			serverMsg = "Sorry you can not join this game.\nThe game is either private or password protected. You must be invited or enter the correct password.";
		}
		else{
		
			string[] sepStrings = inStr.Split('|');
			
			if(sepStrings.Length > 5){
				Debug.Log(inStr);
				int gameID = int.Parse(sepStrings[0]);
				string mapName = sepStrings[1];
				int gameType = int.Parse(sepStrings[2]);
				int mapType = int.Parse(sepStrings[3]);
				int modeType = int.Parse(sepStrings[4]);
				int numIxlenias = int.Parse(sepStrings[5]);
				
				
				Debug.Log("gameID: "+gameID+" mapName("+mapName+") gametype: "+gameType+" mapType: "+mapType+" modeType: "+modeType + " numixlenias: "+ numIxlenias);
				
				
				// CoOp (mode 3) and game types 1 to 4 refuse when more than 3 players are in.
				// Other types allow up to 50 in the open world (map type 0) and 15 elsewhere, so
				// game type 0 on map type 3 with 16 players is refused.
				if(modeType == 3 && numIxlenias > 3){	
					serverMsg = "Sorry you can not join this game.\nMaximum players for this game has been reached.";
					return;
				}
				if(gameType > 0 && gameType < 5){
					if(numIxlenias > 3){
						serverMsg = "Sorry you can not join this game.\nMaximum players for this game has been reached.";
						return;
					}
				}
				else{
					if(mapType == 0){//openworld
						if(numIxlenias > 50){
							serverMsg = "Sorry you can not join this game.\nMaximum players for this game has been reached.";
						return;
						}
					}
					else{
						if(numIxlenias > 15){
							serverMsg = "Sorry you can not join this game.\nMaximum players for this game has been reached.";
						return;
						}
					}
				}
				
				// The open world loads mapName directly after resetting the world creator, and the
				// method returns here even when no spawn point or screen was found.
				if(mapType == 0){/*openworld*/
					string spawnPoint = getSpawnPoint(mapName);//spawnPointCove
					Texture2D loadingTex = null;
					if(spawnPoint.Length > 0){
						loadingTex = getLoadingScreen(mapName);
						if(loadingTex){
							showGameBoard = false;
							mo.setNoDraw(false);	
							httpM.setNoDraw(false);	
							httpM.resetWorldCreator();
							ks.spawnPoint = spawnPoint;
							ks.LoadLevel(mapName, loadingTex);
							Debug.Log("OpenWorld: "+mapName+" | "+spawnPoint);
						}
					}
					return;
				}

				// Other maps are named "level[extra]": the part before '[' is the level and the
				// part after goes to setWorldCreator. A name without '[' loads nothing.
				string[] worldNameSep = mapName.Split('[');
				if(worldNameSep != null && worldNameSep.Length > 1){
					string spawnPoint = getSpawnPoint(worldNameSep[0]);
						Texture2D loadingTex = null;
					if(spawnPoint.Length > 0){
						loadingTex = getLoadingScreen(worldNameSep[0]);
						if(loadingTex){
							showGameBoard = false;
							mo.setNoDraw(false);	
							httpM.setNoDraw(false);	
							httpM.setWorldCreator(worldNameSep[1]);
							ks.spawnPoint = spawnPoint;
							ks.LoadLevel(worldNameSep[0], loadingTex);
							Debug.Log(worldNameSep[0]+" | "+spawnPoint+" | "+worldNameSep[1]);
						}
					}
					
				}
			}
		}
	}
	
	
	
	
	/// <summary>
	/// Maps a level name to a spawn object name. It checks a few fixed names first, by equality or
	/// by substring, then searches worldMapGUI, whose mapSegsLevels and mapSegsSpawnPoints are read
	/// as parallel arrays by index. Returns "" when nothing matches, which joinResponse treats as
	/// not loadable.
	/// </summary>
	private string getSpawnPoint(string inLevelName){
		
		if(inLevelName.Equals("cove")){
			return "spawnPointCove2";
		}
		if(inLevelName.Equals("inn_inside")){
			return "spawnPointInn2";
		}
		if(inLevelName.Equals("cathedral_inside")){
			return "cathedralSpawn2";
		}
		if(inLevelName.IndexOf("krystal_kavern") > -1){
			return "spawnPoint";
		}
		if(inLevelName.IndexOf("acadamy") > -1){
			return "spawnPoint";
		}
		if(inLevelName.Equals("kreation")){
			return "spawnPoint";
		}
		
		worldMapGUI WMG = (worldMapGUI)GameObject.Find("Player_Camera").GetComponent(typeof(worldMapGUI));
		if(WMG){
			for(int i = 0; i < WMG.mapSegsLevels.Length; i++){
				if(WMG.mapSegsLevels[i].Equals(inLevelName)){
					return WMG.mapSegsSpawnPoints[i];
				}
			}
		}
		
		return "";
	}
	
	/// <summary>
	/// Same lookup as getSpawnPoint, but it returns a loading texture from the parallel
	/// mapSegsLoadScreens array, or null when nothing matches. joinResponse needs both lookups to
	/// succeed before it loads a level.
	/// </summary>
	private Texture2D getLoadingScreen(string inLevelName){

		if(inLevelName.Equals("cove")){
			return toCove;
		}
		
		if(inLevelName.Equals("inn_inside")){
			return toInn;
		}
		if(inLevelName.Equals("cathedral_inside")){
			return toCathedral;
		}
		if(inLevelName.IndexOf("krystal_kavern") > -1){
			return toKrysatlKavern;
		}
		if(inLevelName.IndexOf("acadamy") > -1){
			return toAcadamy;
		}
		if(inLevelName.Equals("kreation")){
			return toKreation;
		}
		
		worldMapGUI WMG = (worldMapGUI)GameObject.Find("Player_Camera").GetComponent(typeof(worldMapGUI));
		if(WMG){
			for(int i = 0; i < WMG.mapSegsLevels.Length; i++){
				if(WMG.mapSegsLevels[i].Equals(inLevelName)){
					return WMG.mapSegsLoadScreens[i];
				}
			}
		}
		return null;
	}
}
