/*
 * Synchronizes locally saved ixlenia records with a remote store through a native library, one
 * step per physics tick, and shows a progress window until it finishes. Start reads the account
 * from the save database and begins startup. FixedUpdate then polls startup, logs in, requests the
 * remote record, compares it with the local record that has the most XP, and chooses to upload,
 * download, create, update or finish. The need flags carry the chosen action across ticks until
 * the native calls report completion. Once allDone is set, the sync time is saved, the library
 * shuts down and the component disables itself.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System.Text;
public class Sake : MonoBehaviour {
	bool inited;
	bool sakeInitThink;
	bool sakeThink;
	string myEmail = "";
	string myNick = "";
	string myPasswd = "";
	
	bool isSaveDBOpen;
	[DllImport ("UnityKWAS")]
	private static extern void openSaveDB(string dbname);

	[DllImport ("UnityKWAS")]
	private static extern void closeSaveDB();
	
	[DllImport ("UnityKWAS")]
	private static extern bool IsSaveDBOpen();

	[DllImport ("UnityKWAS")]
	private static extern bool getGP(StringBuilder email , StringBuilder nick, StringBuilder passwd);

	
	[DllImport ("UnityKWAS")]
	private static extern void getMType(int ID, StringBuilder outStr);

	
	[DllImport ("UnityKWAS")]
	private static extern bool getIxleniaName(int ID, StringBuilder outStr);

	[DllImport ("UnityKWAS")]	
	private static extern int getMaxID();

	[DllImport ("UnityKWAS")]
	private static extern int getCurrentID();

	[DllImport ("UnityKWAS")]
	private static extern int getNextID( int ID );

	[DllImport ("UnityKWAS")]
	private static extern int getPrevID( int ID );

	[DllImport ("UnityKWAS")]
	private static extern int initXP( int db, int type );

	[DllImport ("UnityKWAS")]
	private static extern int getTotalXP( int idx );

	[DllImport ("UnityKWAS")]
	private static extern int getXP( int idx );
	
	[DllImport ("UnityKWAS")]
	private static extern void closeXP();
	
	[DllImport ("UnityKWAS")]
	private static extern void updateLastSyncTime( long inTime );

	[DllImport ("UnityKWAS")]
	private static extern bool validateLastSyncTime( long inTime );

	[DllImport ("UnityKWAS")]
	private static extern bool isGreaterLastSyncTime( long inTime );
	
	
	
	[DllImport ("UnityKWAS")]
	private static extern void SAKE_Init();
	
	[DllImport ("UnityKWAS")]
	private static extern void SAKE_Shutdown();
	
	[DllImport ("UnityKWAS")]
	private static extern int SAKE_InitThink();

	[DllImport ("UnityKWAS")]
	private static extern void ksakeLogin( string nick, string email, string passwd );

	[DllImport ("UnityKWAS")]
	private static extern int ksakeThink();

	[DllImport ("UnityKWAS")]
	private static extern int ksakeGHTTPThink ();

	[DllImport ("UnityKWAS")]
	private static extern int ksakePostBytes ();

	[DllImport ("UnityKWAS")]
	private static extern int ksakePostTotalBytes ();
	
	[DllImport ("UnityKWAS")]
	private static extern int ksakePostObjects();

	[DllImport ("UnityKWAS")]
	private static extern int ksakePostTotalObjects();

	[DllImport ("UnityKWAS")]
	private static extern int ksakeHasInfo();

	[DllImport ("UnityKWAS")]
	private static extern int ksakeHasInfoReturned();
	
	[DllImport ("UnityKWAS")]
	private static extern void ksakeGHTTPCleanUp ();

	[DllImport ("UnityKWAS")]
	private static extern void ksakeUploadIxlenias ();

	[DllImport ("UnityKWAS")]
	private static extern void ksakeDownloadIxlenias ();

	[DllImport ("UnityKWAS")]
	private static extern void ksakeGetIxleniasInfo ();

	[DllImport ("UnityKWAS")]
	private static extern void ksakeCreate (int kUID, string ixleniaName, string mtype, int XP );

	[DllImport ("UnityKWAS")]
	private static extern void ksakeReadIxleniasInfo (out int kUID, StringBuilder kname, StringBuilder mtype,out int XP,out long dateAndTime);

	[DllImport ("UnityKWAS")]
	private static extern void ksakeUpdate (int kUID, string ixleniaName, string mtype, int XP );

	private struct ixleniasSake_s	
	{
		internal int kUID;
		internal string mtype;
		internal string kname;
		internal int XP;
		internal long dateAndTime; 
	}
	
	private ixleniasSake_s ixleniaInfo;
	private ixleniasSake_s ixleniaSendInfo;
	public bool updateOnExit = false;
	
	enum SAKEStartupResult
	{
		SAKEStartupResult_SUCCESS = 2,
		SAKEStartupResult_NOT_AVAILABLE = 3,
		SAKEStartupResult_CORE_SHUTDOWN = 4,
		SAKEStartupResult_OUT_OF_MEMORY = 5
	}
	
	/// <summary>
	/// Reads the stored account into 1024-character buffers; if none is stored, the component marks
	/// itself done and disables, so Start skips startup.
	/// </summary>
	void getAccount ()
	{
		StringBuilder email = new StringBuilder(1024); 
		StringBuilder nick = new StringBuilder(1024); 
		StringBuilder passwd = new StringBuilder(1024); 

		if ( getGP ( email, nick, passwd ) ){
			myEmail = email.ToString();
			myNick = nick.ToString();
			myPasswd = passwd.ToString();
		}else{
			allDone = true;
			enabled = false;
		}
	}
	
	void Start () {
		mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		ConnectWinRect = new Rect(Screen.width*0.5f-128, Screen.height*0.5f-64, 256, 128);
		// Records whether the save database was already open before this component touched it, so
		// openDB and closeDB leave a database opened elsewhere alone.
		isSaveDBOpen = IsSaveDBOpen();
		openDB();
		getAccount();
		closeDB();
		if ( allDone == false ){
			SAKE_Init();
			inited = true;
			sakeInitThink = true;
		}
	}
	
	
	void OnDisable()
	{
		if ( inited )
			SAKE_Shutdown ();
	}
	
	/// <summary>
	/// Maps a mesh type name to the numeric type passed to initXP; matching is exact and
	/// case-sensitive, and an unknown name gives 0.
	/// </summary>
	private int getMeshType ( string tmpStr )
	{
		int type = 0;
		if (tmpStr.Equals ( "Dorbera" ))
			type = 1;
		else if (tmpStr.Equals ( "Teella" ))
			type = 2;
		else if (tmpStr.Equals ( "DorberaKid" ))
			type = 9;
		else if (tmpStr.Equals ( "TeellaKid" ))
			type = 10;
		else if (tmpStr.Equals ( "TeellaLive" ))
			type = 11;
		else if (tmpStr.Equals ( "Cleria" ))
			type = 12;
		else if (tmpStr.Equals ( "Ogre" ))
			type = 4;
		else if (tmpStr.Equals ( "Krei" ))
			type = 3;

		return type;
	}
	
	/// <summary>
	/// Walks the local records from maxID back through getPrevID down to ID 0. It adds each
	/// record's total plus current XP into ixleniaSendInfo.XP and keeps the ID, type and name of
	/// the single largest record. For example, records holding 30, 80 and 50 give a sent XP of 160,
	/// with the 80 record as kUID. Reading XP re-initializes the native XP state for each record,
	/// so the current record is noted first and restored at the end.
	/// </summary>
	private void FindIDWithMostXP ( int maxID )
	{
			// save our xp from the upcoming blip
		int currentIxleniaID = 0;
		string currentIxleniaType = "";
		if ( isSaveDBOpen ){
			currentIxleniaID = getCurrentID();
			StringBuilder tmpStr = new StringBuilder(256);
			getMType ( currentIxleniaID, tmpStr );
			currentIxleniaType = tmpStr.ToString();
		}

		if ( maxID != 0 )
		{
			ixleniaSendInfo.XP = 0;
			int bestXPID = 0;
			int kid = maxID;
			// The counter only bounds the loop; the walk follows kid and stops after ID 0 has been
			// processed.
			for ( int i = maxID; i >=0; i-- )
			{
				StringBuilder tmpStr = new StringBuilder(256);
				getMType ( kid, tmpStr );
				string kt = tmpStr.ToString();
				int dd = initXP ( kid, getMeshType ( kt ) );
				int xpData = getTotalXP ( dd );
				xpData += getXP ( dd );
				closeXP ();

				ixleniaSendInfo.XP += xpData;
				// Ties keep the record met first, which has the higher ID, and a record with zero
				// or negative XP is never chosen.
				if ( xpData > bestXPID ){
					bestXPID = xpData;
					ixleniaSendInfo.kUID = kid;
					ixleniaSendInfo.mtype = kt;
				}
				
				if( kid == 0 )
					break;
				else
				  kid = getPrevID ( kid );
			}
		
			StringBuilder nameStr = new StringBuilder(256);
			getIxleniaName ( ixleniaSendInfo.kUID, nameStr );
			ixleniaSendInfo.kname = nameStr.ToString();
			
		}
		
		if ( isSaveDBOpen )
		   initXP ( currentIxleniaID, getMeshType ( currentIxleniaType ) );	// init back to our only blip

	}
	
	void UpdateSyncTime ()
	{
		// A timestamp of 1 or less is taken as no remote time, so nothing is written.
		if ( ixleniaInfo.dateAndTime > 1 ){
			openDB();
			updateLastSyncTime ( ixleniaInfo.dateAndTime );
			closeDB();
		}
	}
	
	bool IsSyncTimeValid ()
	{
		bool tmp = false;
		openDB();
		tmp = validateLastSyncTime ( ixleniaInfo.dateAndTime );
		closeDB();
		
		return tmp;
	}

	/// <summary>
	/// openDB and closeDB act only if the database was closed at Start, so they bracket each access
	/// without closing a database this component did not open.
	/// </summary>
	void openDB ()
	{
		if ( isSaveDBOpen == false )
			openSaveDB ("ixlenias.kdf");
	}
	
	void closeDB ()
	{
		if ( isSaveDBOpen == false )
			closeSaveDB ();
	}
	
	bool IsGreaterSyncTime ()
	{
		bool tmp = false;
		openDB();
		tmp = isGreaterLastSyncTime ( ixleniaInfo.dateAndTime );
		closeDB();
		
		return tmp;
	}
	
	/// <summary>
	/// These flags carry the sync across FixedUpdate calls: which request is outstanding, whether
	/// the single re-check has run, and whether the next info read must save the sync time.
	/// </summary>
	bool needToCreate = false;
	bool readIxleniaInfo = false;
	bool needToUpdate = false;
	bool needToDownload = false;
	bool allDone = false;
	bool hasValidated = false;
	bool updateSyncTimeNow = false;
	
	public bool getAllDone ()
	{
		return allDone;
	}
	
	MouseOver3D mo;
	Rect ConnectWinRect;
	
	string connectingInfo = "";
	int connectDots = 0;
	float connectDotTimer = 0.0f;
	// draw a box while SAKE does its thing
	void ConnectWindow ( Rect rpos, bool hasFocus )
	{
		Rect finalRect = new Rect( 64 , 22, rpos.width - 32,rpos.height - 32 );
		GUILayout.BeginArea ( finalRect  );
		string dotLabel = "Synchronizing Ixlenias";
		// Adds one dot every 0.1 seconds, cycling through 1 to 15 dots, so the label animates
		// while the window is drawn.
		if ( connectDotTimer < Time.time ){
			connectDots ++;
			connectDotTimer = Time.time + 0.1f;
			if ( connectDots > 15)
				connectDots = 1;
		}
		
		for ( int i = 0; i < connectDots ; i ++ )
			dotLabel += '.';
		
		GUILayout.Label ( dotLabel );
		GUILayout.Space ( 2 );
		GUILayout.Label (connectingInfo );
		GUILayout.EndArea ();
	}
	
	void OnGUI()
	{
		if ( allDone == false ){
			bool dummyBool = true;
			mo.drawWindowEX(0, out dummyBool, ConnectWinRect, ConnectWindow, null, true, false );
		}
	}
	
	void FixedUpdate () {
		// The sync time is saved before the library shuts down, and clearing inited stops
		// OnDisable from shutting it down a second time.
		if ( allDone == true ){
			if(inited)
			{
				UpdateSyncTime ();
				SAKE_Shutdown();
				inited = false;
				enabled = false;
			}
			return;
		}
		if(sakeInitThink)
		{
			// Startup is polled until it returns nonzero: -1 means the back end is unavailable, 1
			// starts login and the first info request, and values above 1 are failure codes from
			// SAKEStartupResult.
			int result = SAKE_InitThink();
			if(result != 0)
			{	
				if(result == -1)
				{
					allDone = true;
					Debug.LogError ("GSI Back End Unavailable");
				}
				else if(result == 1)
				{	
					ksakeLogin(myNick, myEmail, myPasswd );
					sakeThink = true;
					ksakeGetIxleniasInfo();
					readIxleniaInfo = true;
				}
				else if(result > 1)
				{
					allDone = true;
					Debug.LogError ("sakeStartup failed");
					switch((SAKEStartupResult)result)
					{
						case SAKEStartupResult.SAKEStartupResult_NOT_AVAILABLE: Debug.LogError("Sake Server NOT AVAILABLE"); break;
						case SAKEStartupResult.SAKEStartupResult_CORE_SHUTDOWN: Debug.LogError("Core is shutdown"); break;
						case SAKEStartupResult.SAKEStartupResult_OUT_OF_MEMORY: Debug.LogError("out of memory"); break;
					}
				}
				sakeInitThink = false;
			}
		}
		else if(sakeThink)
		{
			// When the library is idle and no action is outstanding, one more info request
			// re-checks the result, and the next idle state after that ends the sync.
			if ( ksakeThink() == 0 && needToCreate == false && readIxleniaInfo == false && needToUpdate == false && 
					needToDownload == false ){// need to get cpu time
					if ( hasValidated == false ){
						ksakeGetIxleniasInfo();
						readIxleniaInfo = true;
						hasValidated = true;		
					}else
						allDone = true;
			}
			if ( ksakeHasInfoReturned() == 1 ){	// wait until we have info to return
				if ( readIxleniaInfo == true ){
					// A remote record exists, so it is read, compared with the local best and
					// turned into one action.
					if ( ksakeHasInfo() == 1 ){
						StringBuilder kname = new StringBuilder(1024);
						StringBuilder mtype = new StringBuilder(1024); 
						ksakeReadIxleniasInfo ( out ixleniaInfo.kUID, kname, mtype, out ixleniaInfo.XP, out ixleniaInfo.dateAndTime );
						ixleniaInfo.mtype = mtype.ToString();
						ixleniaInfo.kname = kname.ToString();
						
						if ( updateSyncTimeNow ){
							UpdateSyncTime ();
							updateSyncTimeNow = false;
						}
							// get the highest id locally and replace with server if lower
						openDB ();
						int maxID = getMaxID();
						FindIDWithMostXP ( maxID );
						needToUpdate = false;
						needToDownload = false;
						// A remote kUID below the highest local ID leads to an update if it is not
						// the local best or its name or type differs locally; a remote kUID at or
						// above maxID leads to a download.
						if ( ixleniaInfo.kUID < maxID ){
							if ( ixleniaInfo.kUID == ixleniaSendInfo.kUID ){
								StringBuilder tmpStr = new StringBuilder(256);
								getIxleniaName ( ixleniaInfo.kUID, tmpStr );
								string str = tmpStr.ToString();
								if ( !ixleniaInfo.kname.Equals ( str ) )
									needToUpdate = true;
								else{
									tmpStr = new StringBuilder(256);
									getMType ( ixleniaInfo.kUID, tmpStr );
									str = tmpStr.ToString();
									if ( !ixleniaInfo.mtype.Equals ( str ) )
										needToUpdate = true;
								}	
							}else
								needToUpdate = true;
						
						}else
							needToDownload = true;
						
						closeDB ();
							
						// Exactly one action is taken, in priority order: updateOnExit forces an
						// upload, then the update or download chosen above, then a download when
						// the native sync-time checks report greater and not valid, then an upload
						// when the XP totals differ; otherwise the sync ends.
						if ( updateOnExit ){ // update the server on our last xp
							ksakeUploadIxlenias ();	
							needToUpdate = true;
						}
						else if ( needToUpdate )
							ksakeUploadIxlenias ();			
						else if ( needToDownload )
							ksakeDownloadIxlenias ();
						else if ( IsGreaterSyncTime() && IsSyncTimeValid () == false ){
							ksakeDownloadIxlenias ();			
							needToDownload = true;
						}
						else if ( ixleniaSendInfo.XP != ixleniaInfo.XP ){ // both local and remote ixlenia are the highest *should* only happen on DX
							ksakeUploadIxlenias ();
							needToUpdate = true;
						}else
							allDone = true;
					}else if ( needToCreate == false ){	// are we just clean or do we need to add our xp
						// No remote record exists: if local IDs go beyond 0, the local best is
						// uploaded and created remotely later; with maxID 0 the sync ends.
						openDB ();
						int maxID = getMaxID();
						FindIDWithMostXP ( maxID );
						closeDB ();
						if ( maxID > 0 ){	// got older ixlenias so lets upload 
							ksakeUploadIxlenias ();	
							needToCreate = true;
						}else
							allDone = true;
					}
					// Clearing this sends the next replies to the transfer branch below instead of
					// reading them as record info.
					readIxleniaInfo = false;
				}else{
					if ( needToDownload || ksakeHasInfo() == 0 ){	// was the DL a failure? then. And upload finished
						// A zero from the HTTP poll counts as the transfer having finished: the
						// HTTP state is cleaned up, a finished download stores the sync time, and
						// updateOnExit is cleared.
						if ( ksakeGHTTPThink () == 0 ){
							ksakeGHTTPCleanUp();
							if ( needToDownload ){ // downloaded save the syncTime so we don't DL everytime
								needToDownload = false;
								UpdateSyncTime ();
							}
							if ( updateOnExit )
								updateOnExit = false;
						}
					}
					// Once every posted object is sent, the pending create or update goes out with
					// the values from FindIDWithMostXP, and updateSyncTimeNow makes the next info
					// read save the sync time.
					if ( ksakePostTotalObjects() > 0 && ksakePostObjects() == ksakePostTotalObjects() && 
						ksakeHasInfo() == 1 ) { // suceessful upload
						if ( needToCreate ){
							ksakeCreate ( ixleniaSendInfo.kUID, ixleniaSendInfo.kname, ixleniaSendInfo.mtype, ixleniaSendInfo.XP  );
							needToCreate = false;
							updateSyncTimeNow = true;	// update server when done sending
						}else if (needToUpdate){
							ksakeUpdate ( ixleniaSendInfo.kUID, ixleniaSendInfo.kname, ixleniaSendInfo.mtype, ixleniaSendInfo.XP  );
							needToUpdate = false;
							updateSyncTimeNow = true;	// update server when done sending
						}			
					}
				}
			}
		}
	}
}
