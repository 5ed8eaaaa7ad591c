/*
 * Connects the stored account to a native buddy service and keeps that connection serviced. Start
 * reads the account from the save database, closing it again only if it opened it, and then begins
 * startup. FixedUpdate polls startup until it returns nonzero, connecting and requesting the buddy
 * list on 1, and after that it processes the connection on every tick.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using System.Text;
public class comrade : MonoBehaviour {
	
	public Texture2D comradeIcon = null;
	public Texture2D comradeIcon_over = null;
	
	string myEmail = "";
	string myNick = "";
	string myPasswd = "";
	bool GPInitThink = false;

	[DllImport ("UnityKWAS")]
	private static extern void openSaveDB(string dbname);

	[DllImport ("UnityKWAS")]
	private static extern void closeSaveDB();
	
	[DllImport ("UnityKWAS")]
	private static extern bool IsSaveDBOpen();

	[DllImport ("UnityKWAS")]
	private static extern bool getGP(StringBuilder email , StringBuilder nick, StringBuilder passwd);

	[DllImport ("UnityKWAS")]	
	private static extern void GP_Init ();
	
	[DllImport ("UnityKWAS")]
	private static extern void GP_Disconnect();
	
	[DllImport ("UnityKWAS")]
	private static extern int GP_InitThink ();

	[DllImport ("UnityKWAS")]
	private static extern int GP_Connect (string nick, string email, string passwd );

	[DllImport ("UnityKWAS")]
	private static extern void GP_ProcessConn();

	[DllImport ("UnityKWAS")]
	private static extern void GP_GetBuddyList();
	
	/// <summary>
	/// Disconnect runs on every disable, whether or not a connection was made.
	/// </summary>
	void OnDisable ()
	{
		GP_Disconnect ();	
	}
	
	void FixedUpdate()
	{
		if ( GPInitThink ){
			int result = GP_InitThink ();
			if(result != 0)
			{	
				// A result of -1 only logs an error; any nonzero result ends polling, and after
				// that FixedUpdate only processes the connection.
				if(result == -1)
					Debug.LogError ("GSI Back End Unavailable");
				else if(result == 1){
					GP_Connect( myNick, myEmail, myPasswd );
					GP_GetBuddyList();
				}
				GPInitThink = false;
			}
		}else{
			GP_ProcessConn ();
		}
	}
	
	/// <summary>
	/// Unlike the sync component, a missing account does not stop startup here.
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
		}
	}
	
	void Start () {
		
		bool tempOpen = IsSaveDBOpen();
		if ( tempOpen == false )
			openSaveDB ("ixlenias.kdf");
		getAccount ();

		if ( tempOpen == false )
			closeSaveDB();
		
		GP_Init ();
		GPInitThink = true;
	}
	
	public void drawGUI(){
		
		
	}
}
