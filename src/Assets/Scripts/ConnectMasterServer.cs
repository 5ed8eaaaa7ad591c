/*
 * Runs the multiplayer lobby. Start points the NAT facilitator and the master server at one
 * address. Update keeps polling the NAT connectivity test until it reaches a final status.
 * Pressing N opens a window where the player picks a prefab, starts and registers a server, or
 * lists and joins registered hosts. All drawing goes through the MouseOver3D component on
 * Player_Camera, which is looked up again after network level loads and disconnects. The chosen
 * prefab index decides what is spawned when a network level finishes loading.
 */
using UnityEngine;

public class ConnectMasterServer : MonoBehaviour
{
    /// <summary>
    /// Game type string used both to register a host and to request the host list, so servers and
    /// clients only see each other when the strings match.
    /// </summary>
    private string gameName = "KNW_TESTPongMulti";

    // Must be open on the firewall/router
    private int serverPort = 25005;
    
    private MouseOver3D mo;
	/// <summary>
	/// Starts at negative infinity so the first lobby draw passes the refresh check and requests
	/// the host list at once.
	/// </summary>
	private float lastHostListRequest = -Mathf.Infinity;
	/// <summary>
	/// Seconds of real time between automatic host list requests.
	/// </summary>
	private float hostListRefreshTimeout = 20;
	private ConnectionTesterStatus natCapable = ConnectionTesterStatus.Undetermined;
	/// <summary>
	/// Set when the test finds no punchthrough on a private IP; the host list then hides entries
	/// that need NAT.
	/// </summary>
	private bool filterNATHosts;
	/// <summary>
	/// True while a forced NAT test runs on a public IP whose port was blocked; also changes the
	/// wording of the punchthrough message.
	/// </summary>
	private bool probingPublicIP;
	/// <summary>
	/// Stops Update from polling the test; the Retest button clears it again.
	/// </summary>
	private bool doneTesting;

	/// <summary>
	/// Deadline, in Time.time seconds, for the forced NAT test.
	/// </summary>
	private float timer;

	/// <summary>
	/// Height applied to the lobby window on each GUI pass, computed during the previous draw: a
	/// base of 128 or 192 plus 32 per listed host.
	/// </summary>
	private float newHeight = 128;

	/// <summary>
	/// Centered from the screen width when the component is created; later resizes do not recenter
	/// it.
	/// </summary>
	Rect windowRect = new Rect(Screen.width * 0.5f - 256.0f, 64.0f, 512, 128);
	private bool hideTest;
	private string testMessage = "Undetermined NAT capabilities";

	Rect ConnectWinRect;
	bool isConnecting = false;
	string connectingInfo;
	private int connectDots = 0;
	private float connectDotTimer;
	/// <summary>
	/// Index into playerPrefab; it defaults to 0, so the array must hold at least one prefab when
	/// the window or spawn code runs.
	/// </summary>
	private int fabNum=0;
	private bool drawNetWin = false;
	
	public Transform[] playerPrefab;
	public string masterServerIP = "203.0.113.10";
 
    void Start ()
    {
    	// Keeps this object across level loads, so the network callbacks below still reach it.
    	DontDestroyOnLoad (this);
    	
		GameObject player_Camera = GameObject.Find ("Player_Camera");
    	mo = (MouseOver3D) player_Camera.GetComponent(typeof(MouseOver3D));
    	
        // The NAT facilitator and the master server share the same address but use different
        // ports.
        Network.natFacilitatorIP = masterServerIP;
        Network.natFacilitatorPort = 50000;
        
        MasterServer.ipAddress = masterServerIP;
        MasterServer.port = 12345;
    }

    void OnFailedToConnectToMasterServer(NetworkConnectionError info)
    {
        Debug.Log (info);
    }
    
    void OnFailedToConnect(NetworkConnectionError info)
    {
        Debug.Log (info);    	
    }
    
	/// <summary>
	/// Lets other code run this component's GUI pass by calling OnGUI directly.
	/// </summary>
	public void drawGUI () 
	{
		OnGUI ();
	}
	
    void OnGUI()
    {
    	// mup records whether either window was drawn, so mouse handling runs once per pass and
    	// only when a window is up.
    	bool mup = false;
    	if (mo != null && drawNetWin) {
    		windowRect.height = newHeight;
    		// The out parameter writes back into drawNetWin, so when the call clears it the window
    		// stays hidden until N is pressed again.
    		windowRect = mo.drawWindowEX (0, out drawNetWin, windowRect, new MouseOver3D.FooCallbackType (MakeWindow), null, true, false);
    		mup = true;
    	}
    	
    	if (mo != null && isConnecting) {
    		// Same pattern for the connecting window: the out parameter can clear isConnecting.
    		ConnectWinRect = mo.drawWindowEX (1, out isConnecting, ConnectWinRect, new MouseOver3D.FooCallbackType (ConnectWindow), null, false, false);
    		mup = true;
    	} 
    	if (mup)  mo.handleMouse();    	
    
    }

    /// <summary>
    /// Starts the connection test early; TestConnection returns Undetermined until the test
    /// finishes, so Update keeps polling it.
    /// </summary>
    void Awake()
    {
        // Test for net
        natCapable = Network.TestConnection();

        // Test network capabilities
        if (Network.HavePublicAddress())
            Debug.Log ("This machine has a public IP address");
        else
            Debug.Log ("This machine has a private IP address");
    }

    void Update()
	{
		//keep doing this till it works...
		if (!doneTesting)
			TestConnection();
			
		if (drawNetWin == false && Input.GetKeyUp ("n")) {
			drawNetWin = true;
		}
	}

	/// <summary>
	/// Maps each test status to a message and a NAT setting. doneTesting is set only for final
	/// outcomes, so Undetermined, PublicIPNoServerStarted and unlisted statuses are polled again on
	/// the next frame.
	/// </summary>
	void TestConnection()
	{
		// Start/Poll the connection test, report the results in a label
		natCapable = Network.TestConnection();
		switch (natCapable)
		{
			case ConnectionTesterStatus.Error:
				testMessage = "Problem determining NAT capabilities";
				doneTesting = true;
				break;
				
			case ConnectionTesterStatus.Undetermined:
				testMessage = "Undetermined NAT capabilities";
				doneTesting = false;
				break;
			
			case ConnectionTesterStatus.PrivateIPNoNATPunchthrough:
				testMessage = "Cannot do NAT punchthrough, filtering NAT enabled hosts for client connections, local LAN games only.";
				// Clients on this machine will skip hosts that require NAT.
				filterNATHosts = true;
				Network.useNat = true;
				doneTesting = true;
				break;
	
			case ConnectionTesterStatus.PrivateIPHasNATPunchThrough:
				if (probingPublicIP)
					testMessage = "Non-connectable public IP address (port " + serverPort + " blocked), NAT punchthrough can circumvent the firewall.";
				else
					testMessage = "NAT punchthrough capable. Enabling NAT punchthrough functionality.";

				// NAT Punchthrough test can still return true even if the public IP is not connectable.
				// Therefore we also update the testMessage if the public IP is not connectable (further below).
				Network.useNat = true;
				doneTesting = true;
				break;
	
			case ConnectionTesterStatus.PublicIPIsConnectable:
				testMessage = "Directly connectable public IP address.";
				Network.useNat = false;
				doneTesting = true;
				break;
	
			// This case is a bit special as we now need to check if we can 
			// circumvent the blocking by using NAT punchthrough
			case ConnectionTesterStatus.PublicIPPortBlocked:
				testMessage = "Non-connectble public IP address (port " + serverPort + " blocked), running a server is impossible.";
				Network.useNat = false;
				// If no NAT punchthrough test has been performed on this public IP, force a test
				if (!probingPublicIP)
				{
					Debug.Log("Testing if firewall can be circumnvented");
					// The first time the port shows as blocked, a NAT test is forced and a
					// 10-second deadline is set; later polls that still report a block do nothing
					// until the deadline passes.
					natCapable = Network.TestConnectionNAT();
					probingPublicIP = true;
					timer = Time.time + 10;
				}
				// NAT punchthrough test was performed but we still get blocked
				else if (Time.time > timer)
				{
					// After the deadline the machine falls back to NAT and testing ends; the reset
					// lets a later retest force the NAT probe again.
					probingPublicIP = false; 		// reset
					Network.useNat = true;
					doneTesting = true;
				}
				break;
			
			case ConnectionTesterStatus.PublicIPNoServerStarted:
				testMessage = "Public IP address but server not initialized, it must be started to check server accessibility. Restart connection test when ready.";
				break;
				
			default:
				testMessage = "Error in test routine, got " + natCapable;
				break;
		}

	}
	
	/// <summary>
	/// Animates a dot trail: the count rises by one every 0.1 s and goes back to 1 after passing
	/// 15, so the label cycles through 1 to 15 dots.
	/// </summary>
	void ConnectWindow (Rect rpos, bool hasFocus) {
	
		string aString;
		int i;
		
		// Insets the layout 16 px at each side and starts it 32 px down.
		Rect rCommon = new Rect (16, 32, rpos.width - 32, rpos.height - 32);
		GUILayout.BeginArea (rCommon);
		
		aString = "    Connecting";
		if (connectDotTimer < Time.time) {
			connectDots++;
			connectDotTimer = Time.time + 0.1f;		//10 times a second
			if (connectDots > 15) connectDots = 1;
		}
		
		for (i=0; i < connectDots; i++) { 
			aString += ".";
		}
		GUILayout.Label (aString);
		GUILayout.Space (2);
		GUILayout.Label (connectingInfo);
		GUILayout.EndArea ();
	}

	/// <summary>
	/// Shows the test info and the prefab picker. While disconnected it adds the server controls
	/// and the host list; once connected or hosting, only a Disconnect button.
	/// </summary>
	void MakeWindow (Rect rpos, bool hasFocus)
	{
		int i;
		Rect rCommon = new Rect (16, 32, rpos.width - 32, rpos.height - 32);
		GUILayout.BeginArea (rCommon);

		hideTest = GUILayout.Toggle(hideTest, "Hide test info");
		if (!hideTest) {

			GUILayout.Label(testMessage);
			if (!isConnecting) {
				GUILayout.Space (1);
				string aStr = "                             Selected: " + playerPrefab[fabNum].gameObject.name;
				GUILayout.Label (aStr);
				GUILayout.BeginHorizontal ();
				for (i = 0; i < playerPrefab.Length; i++) {
					if (GUILayout.Button ( playerPrefab[i].gameObject.name)) {
						fabNum = i;
					}
				}
				GUILayout.EndHorizontal ();
			}
		}

		if (Network.peerType == NetworkPeerType.Disconnected) {
			GUILayout.BeginHorizontal ();
			if (!isConnecting) {
				if (GUILayout.Button ("Start Server")) {
					InitServer ();
				}
				// Also fires on its own once 20 s of real time have passed since the last request,
				// so the list refreshes while the window is open.
				if (GUILayout.Button ("Refresh available Servers") || Time.realtimeSinceStartup > lastHostListRequest + hostListRefreshTimeout) {
					MasterServer.RequestHostList (gameName);
					lastHostListRequest = Time.realtimeSinceStartup;
				}
				if (GUILayout.Button ("Retest connection")) {
					Debug.Log("Redoing connection test");
					probingPublicIP = false;
					doneTesting = false;
					// Passing true forces a fresh test instead of returning the cached result;
					// clearing doneTesting makes Update resume polling.
					natCapable = Network.TestConnection(true);
				}
			}
			GUILayout.FlexibleSpace ();
			GUILayout.EndHorizontal ();
			GUILayout.Space (5);


			if (hideTest) {
				// The base height is reset on every pass, then grows per shown host below.
				newHeight = 128;
			}
			else { 
				newHeight = 192;
			}
			if (!isConnecting) {
				// Returns the latest host list received for the requested game type.
				HostData[] data = MasterServer.PollHostList ();
				foreach (var element in data) {

					GUILayout.BeginHorizontal ();
					// Hosts that need NAT are skipped only when this machine cannot do
					// punchthrough.
					if (!filterNATHosts || !element.useNat) {
					
						string name = element.gameName
							+ " " + element.connectedPlayers + " / " + element.playerLimit;
						GUILayout.Label (name);
						GUILayout.Space (5);

						string hostInfo;
						hostInfo = "[";
						foreach (var host in element.ip) {
							hostInfo = hostInfo + host + ":" + element.port + " ";
						}
						hostInfo = hostInfo + "]";
						GUILayout.Label (hostInfo);
						GUILayout.Space (5);

						GUILayout.Label (element.comment);
						GUILayout.Space (5);

						GUILayout.FlexibleSpace ();
						if (GUILayout.Button ("Connect")) {
							// The connection mode follows the host's own NAT flag.
							Network.useNat = element.useNat;
							if (Network.useNat)
								Debug.Log ("Using Nat punchthrough to connect");
							else
								Debug.Log ("Connecting directly to host");

							Network.Connect (element.ip, element.port);
							// Hides the picker and the list and opens the connecting window until
							// OnConnectedToServer or that window clears the flag.
							isConnecting = true;
							connectingInfo = element.gameName + " " + hostInfo;
						}
						// Example: test info hidden and three hosts shown give 128 + 3 × 32 = 224.
						newHeight += 32;
					}
					GUILayout.EndHorizontal ();
				}
			}
		}
		else {
			if (GUILayout.Button ("Disconnect")) {
				Network.Disconnect ();
				// Also removes this machine's master server entry if it registered one.
				MasterServer.UnregisterHost ();
				isConnecting = false;
			}
			GUILayout.FlexibleSpace ();
		}
		GUILayout.EndArea ();
	}
	
	public bool IsServer ()
	{
		return Network.isServer;
	}

	public void InitServer ()
	{
		// Allows up to 32 connections on serverPort, then advertises the server under gameName.
		Network.InitializeServer (32, serverPort);
		MasterServer.RegisterHost (gameName, "stuff", "l33t game for all");
	}
	
	void OnConnectedToServer()
	{
		isConnecting = false;
	}

	/// <summary>
	/// Looks up the MouseOver3D component again after the level load, then network-instantiates the
	/// selected prefab at the object named spawnPoint, in group 0.
	/// </summary>
	public void OnNetworkLoadedLevel()
	{
 		// Spawn player when the level is done loading
 		//pick a spawn point
  		GameObject player_Camera = GameObject.Find ("Player_Camera");
    	mo = (MouseOver3D) player_Camera.GetComponent(typeof(MouseOver3D));
 
		Transform t = GameObject.Find("spawnPoint").transform;
	 	Network.Instantiate(playerPrefab[fabNum], t.position, t.rotation, 0);
	}

	void OnPlayerDisconnected(NetworkPlayer player) 
	{
		Debug.Log("Server destroying player");
		// Removes the player's RPCs in group 0 before destroying its network objects.
		Network.RemoveRPCs(player, 0);
		Network.DestroyPlayerObjects(player);
	}
	
	public void OnNetworkLevelDisconnect() {
		GameObject player_Camera = GameObject.Find ("Player_Camera");
    	mo = (MouseOver3D) player_Camera.GetComponent(typeof(MouseOver3D));
	}
}
