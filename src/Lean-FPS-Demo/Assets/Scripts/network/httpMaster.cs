/*
 * Keeps the local player in a networked session. It logs in through the net calls, records the
 * local character (or a henchman it controls) every interpolationRecordTime, queues those
 * snapshots and sends them in batches. It also turns incoming text messages into remote players,
 * henchmen, mobs, chat, group and theatre events. Update polls incoming data through NetUpdate and
 * then moves each remote player toward its oldest unplayed snapshot; FixedUpdate runs the send
 * schedule, LateUpdate records snapshots and OnGUI draws the login, chat, invite and who windows.
 * The snapshot, game-pack and henchman queues share one pattern: the newest entry sits at index 0,
 * a counter holds how many are unsent, and a send walks from oldest to newest and then resets the
 * counter. Nothing but auth and surfaces is sent until the myUID reply arrives, and once closeHTTP
 * sets sentDelUID, FixedUpdate and Update stop for good.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Runtime.InteropServices; 
using static GameSpy;

public partial class httpMaster : MonoBehaviour
{
    /// <summary>
    /// Background texture put under alternating rows of the who list drawn by drawWhoList.
    /// </summary>
    public Texture2D whoBG;

/// <summary>
/// Native credential helpers from the UnityKWAS library. saveUserPass stores the pair confirmed in
/// the login window, and getUserNamePasswd fills two StringBuilders and reports whether it
/// succeeded. Callers give it buffers with a capacity of 1024 characters.
/// </summary>
[DllImport ("UnityKWAS")]
private static extern void saveUserPass(string inUsername, string inPasswd);
[DllImport ("UnityKWAS")]
private static extern bool getUserNamePasswd(System.Text.StringBuilder inUsername, System.Text.StringBuilder inPasswd);
[DllImport ("UnityKWAS")]
private static extern bool getSerial(System.Text.StringBuilder inSerial);
	
	/// <summary>
	/// Seconds without a snapshot after which handleNetStates reports a remote player as gone, so
	/// Update destroys its objects and removes its entry.
	/// </summary>
	private float netTimeOut = 4;
	
	/// <summary>
	/// The same value is the timeDelta stamped into every recorded snapshot, which receivers use to
	/// size their interpolation steps.
	/// </summary>
	private float interpolationRecordTime = 0.1f; // 10 fps
	/// <summary>
	/// Local snapshot queue with the newest entry at index 0. StoreMainPlayerState and
	/// StoreHenchieState push into it, sendInfo drains it oldest first, and sortNearest and
	/// handleNetStates read slot 0 as the local position.
	/// </summary>
	private State_s[] mainPlayerStates = null;
	/// <summary>
	/// Count of snapshots recorded since the last sendInfo, capped at the queue length; sendInfo
	/// walks it back to 0.
	/// </summary>
	private int mpstate = 0;
	private float lastRecordTime = 0f;
	/// <summary>
	/// Known remote players. Entries are structs, so code changes them through the array index or a
	/// ref, and the array is reallocated on every add and every remove.
	/// </summary>
	private actor_s[] networkPlayers = null;
	/// <summary>
	/// Three group slots once initGroup runs, with actor.uid -1 marking an empty slot. While this
	/// is null, FixedUpdate sends no team validation.
	/// </summary>
	private group_s[] groupPlayers = null;
	/// <summary>
	/// Earliest times for the next sends; FixedUpdate compares each with Time.time.
	/// </summary>
	private float lastSend = 0f;
	private float lastSendGame = 0f;
	private float lastSendClient = 0f;
	private float lastSendTeam = 0f;
	
	/// <summary>
	/// Set on the first NetUpdate that has a character. It is cleared together with hasUID when
	/// connectionTimeOut expires, which makes FixedUpdate authenticate again.
	/// </summary>
	private bool connected = false;
	private bool hasUID = false;
	/// <summary>
	/// Set by the mySurfaces reply; until then FixedUpdate uploads surfaces instead of snapshots.
	/// </summary>
	private bool hasSurface = false;
	/// <summary>
	/// Set by parseNet when a remote player has no colours; FixedUpdate sends this request ahead of
	/// anything else until the GetSurface reply clears it.
	/// </summary>
	private bool surfaceRequest = false;
	/// <summary>
	/// Only one uid is held, so a later parseNet call for another player replaces the pending one.
	/// </summary>
	private int surfaceReqUID = -1;
	
	private int myUID = 0; // my UID <- from GS::
	/// <summary>
	/// Instance id from the same myUID reply; it is passed with myUID on the outgoing calls.
	/// </summary>
	private int instance_id = 0;
	
	private TextureTracker tt;
	private PlayerTracker pt;
	private IxleniaControls kc;
	private KWASAnimate kwas;
	private IxleniaAttack ka;
	private IxleniaSelect ks;
	/// <summary>
	/// Current local character; setIxlenia refreshes it and the cached kc, kwas and ka components
	/// when the selected character changes.
	/// </summary>
	private Transform ixlenia;
	
	private string mtype = null; // get from KS::
	private string myname = null; // get from KS::
	
	/// <summary>
	/// One-element scratch arrays handed to the net calls. sendInfo writes slot 0 of both before
	/// each call, and sendMobSpawners writes slot 0 of pos.
	/// </summary>
	private Vector3[] pos = null;
	private Quaternion[] rot = null;
	
	private string levelName = null; // <- from level load, included in http auth
	
	// login vars
	private string username = "";
	/// <summary>
	/// Nick appended after '[' to level names that are not open world. setWorldCreator sets it to
	/// an inviter's name, and resetWorldCreator puts back the local nick.
	/// </summary>
	private string worldCreator = null;
	private string passwd = "";
	private string serialNum = null;
	/// <summary>
	/// Set when a badlogin line arrives; FixedUpdate then opens the login window once.
	/// </summary>
	private bool badlogin = false;
	/// <summary>
	/// When true, httpSetLevelName appends the creator and switches FRIENDLY to SOLO, and
	/// getMapType returns LOL for levels that are neither theatre nor _LOD.
	/// </summary>
	private bool inPrivateWorld = false;
	/// <summary>
	/// Latch that makes httpSetLevelName ignore further calls until onHTTPLoadLevel has run Init.
	/// </summary>
	private bool inLoad = false;
	/// <summary>
	/// While true, OnGUI draws the login window instead of chat, and FixedUpdate sends nothing.
	/// </summary>
	private bool getUserPass = false;
	/// <summary>
	/// Makes OnGUI move keyboard focus to the name field once after the login window opens.
	/// </summary>
	private bool firstTime = false;
	
	// game server vars
	private GameBoard.GAMETYPES myGameType = GameBoard.GAMETYPES.STORY;
	private GameBoard.MAPTYPES myMapType = GameBoard.MAPTYPES.OPENWORLD;
	private GameBoard.MODETYPES myModeType = GameBoard.MODETYPES.FRIENDLY;
	private string myRoomPass = null;
	
	MouseOver3D mo;
	
	/// <summary>
	/// A centred 256 by 128 window. drawGUI stores back the rectangle drawWindowEX returns, so a
	/// window the user dragged keeps its place.
	/// </summary>
	private Rect ConnectWinRect = new Rect(UnityEngine.Screen.width * 0.5f - 128.0f,UnityEngine.Screen.height * 0.5f - 64.0f, 256, 128);
	
	private string connectingInfo = "";
	private int connectDots = 0;
	/// <summary>
	/// Time at which ConnectWindow adds the next dot.
	/// </summary>
	private float connectDotTimer = 0f;
	
	private bool drawChatWin = false;
	private Rect chatRect = new Rect(UnityEngine.Screen.width * 0.5f - 256.0f,UnityEngine.Screen.height * 0.5f - 128.0f, 512, 256);
	
	/// <summary>
	/// When true, onHTTPLoadLevel waits twenty seconds before it starts looking for the loaded
	/// level.
	/// </summary>
	private bool GameServer2 = false;
	
	/// <summary>
	/// Time at which NetUpdate drops the connection: 60 seconds after connecting, then pushed to 30
	/// seconds after each message received.
	/// </summary>
	private float connectionTimeOut = 0f;
	
	/// <summary>
	/// sortNearest runs only after this time and then sets it two seconds ahead.
	/// </summary>
	private float lastNearestCheck = 0f;
	
	/// <summary>
	/// Latch set by closeHTTP. Afterwards FixedUpdate, Update, sendInfo and closeHTTP return at
	/// once, and nothing here clears it.
	/// </summary>
	private bool sentDelUID = false;
	
	ArrayList whoList = null;
	/// <summary>
	/// Set by DoWho; the who window's close button writes false back through drawWindowEX.
	/// </summary>
	private bool showWhoList = false;
	
	private Vector2 whoScrollPos = new Vector2(0,0);
	
	// chat vars
	private int lastUpdateFrame = 0;
	/// <summary>
	/// Last ten tell prefixes with the newest at index 0; OnGUI cycles through them with the arrow
	/// keys.
	/// </summary>
	private string[] tellList = null;
	private int tellListPos = 0;
	/// <summary>
	/// Earliest time the next arrow key may step through tellList.
	/// </summary>
	private float tellListTimer = 0f;
	private Vector2 scrollPos1 = new Vector2(0,0);
	private string chatText = "";
	/// <summary>
	/// Hundred-line chat history; chat holds the used lines joined with newlines for display.
	/// </summary>
	private string[] chatHistory = null;
	private string chat = "";
	/// <summary>
	/// Number of filled history lines, which is also the index of the next line.
	/// </summary>
	private int chatHistPos = 0;
	/// <summary>
	/// Lets IxleniaChatWindow strip separator characters only on frames where the text length
	/// changed.
	/// </summary>
	private int lastChatLen = 0;
	private bool firstTimeChatOpened = true;
	
    public int getMyUID()
    {
        return myUID;
    }

	/// <summary>
	/// Reopens the login window and refocuses its name field on the next OnGUI.
	/// </summary>
	public void resetPass()
	{
		getUserPass = true;
		firstTime = true;
	}
	
	/// <summary>
	/// Sends the queued local snapshots oldest first, one numbered slot per gt2StoreInfo call, then
	/// flushes them with gt2SendInfo. Trace with mpstate 3: slot 0 gets state[2], slot 1 gets
	/// state[1], slot 2 gets state[0], and the loop breaks with mpstate back at 0. The tag is
	/// "insert" when new snapshots were queued; with mpstate already 0 the newest snapshot is sent
	/// once more as "update". Bool fields go out as 0 or 1.
	/// </summary>
	private void sendInfo()
	{
		if (sentDelUID) return;
		
		bool changed = false;
		string mInsert = "insert";
		if (mpstate == 0)
		{
			mInsert = "update";
		}
		
		for (int i=0; i<mainPlayerStates.Length; i++)
		{
			mpstate--;
			if (mpstate < 0)
			{
				mpstate = 0;
			}
			
			pos[0] = mainPlayerStates[mpstate].pos;
			rot[0] = mainPlayerStates[mpstate].rot;
		
			int j_bool = 0;
			if (mainPlayerStates[mpstate].jump) j_bool = 1;
			
			int l_bool = 0;
			if (mainPlayerStates[mpstate].didLand) l_bool = 1;

			int w_bool = 0;
			if (mainPlayerStates[mpstate].weapon) w_bool = 1;

			int r_bool = 0;
			if (mainPlayerStates[mpstate].isRunning) r_bool = 1;

			int f_int = mainPlayerStates[mpstate].isFireing;

			int b_bool = 0;
			if (mainPlayerStates[mpstate].isBlocking) b_bool = 1;
			
			net.gt2StoreInfo(i, mInsert, mtype, myname, instance_id, 
				             myUID, pos, rot,
				             mainPlayerStates[mpstate].ani,
				             mainPlayerStates[mpstate].horzKey,
				             mainPlayerStates[mpstate].vertKey,
				             mainPlayerStates[mpstate].moveSpeed,
				             mainPlayerStates[mpstate].verticalSpeed,
				             j_bool, l_bool, w_bool, r_bool, f_int,
                             b_bool, mainPlayerStates[mpstate].isCombatMagic,
				             mainPlayerStates[mpstate].timeDelta);
			changed = true;
			
			if (mpstate == 0)
			{
				break;
			}
		}
		
		if (changed)
		{
			net.gt2SendInfo();
		}
	}
	
	/// <summary>
	/// Runs the send schedule. In each window only one first-stage action fires, in priority order:
	/// a pending surface request, a snapshot batch every 0.5 seconds once UID and surfaces are
	/// known, a surface upload every 1.5 seconds with only a UID, or an auth attempt every 5.5
	/// seconds. The second stage needs both UID and surfaces: game packs every second, henchman,
	/// mob and client packets every 0.8 seconds, and a team check every 15 seconds while a group
	/// exists.
	/// </summary>
	void FixedUpdate()
	{
		if (sentDelUID) return;
		
		// With no character, a bad login or the login window open, nothing is sent; a bad login
		// opens the login window once and sets focus.
		if (ixlenia == null || badlogin || getUserPass) 
		{
			if (badlogin)
			{
				if (getUserPass == false)
				{
					getUserPass = true;
					firstTime = true;
				}
			}
			return;
		}

		if (lastSend < Time.time)
		{
			// The one-second default holds for a surface request; the other branches overwrite it
			// with their own spacing.
			lastSend = Time.time + 1.0f;
			
			if (surfaceRequest)
			{
				net.getSurface(surfaceReqUID);
			}
			else
			if (hasUID && hasSurface)
			{
				sendInfo();
				lastSend = Time.time + 0.5f;
			}
			else
			if (hasUID)
			{
				sendSurfaces();
				lastSend = Time.time + 1.5f;
			}
			else
			// if we don't have a UID then auth with the GameSpy server
			if ((hasUID == false) &&
			    (username != null) && (username.Length > 2) && 
			    (passwd != null) && (passwd.Length > 2) &&
			    (serialNum != null) && (serialNum.Length > 2) &&
			    (levelName != null) && (levelName.Length > 2))
			{
				// Reached only when username, password, serial and level name all exist and are
				// longer than two characters. The 5.5-second gap spaces out retries while a reply
				// is pending.
				net.auth(username, passwd, serialNum, levelName, myGameType, myMapType, myModeType, myRoomPass);
				lastSend = Time.time + 5.5f;
			}
		}

		// The second stage needs both a UID and acknowledged surfaces.
		if (hasUID)
		if (hasSurface)
		{
			if (lastSendGame < Time.time)
			{
				lastSendGame = Time.time + 1.0f;
				sendGameInfo();
			}
			
			if (lastSendClient < Time.time)
			{
				lastSendClient = Time.time + 0.8f;
				// sendMobInfo also limits itself to once every two seconds inside this 0.8-second
				// window.
				sendHenchieInfo();
				sendMobInfo();
                sendClientInfo();
			}
			
			// Team validation runs only while a group exists; the myUID reply, invites and
			// joinGroup also push lastSendTeam 15 seconds out.
			if (groupPlayers != null)
			if (lastSendTeam < Time.time)
			{
				lastSendTeam = Time.time + 15.0f;
				net.teamVal(myUID);
			}
		}
	}
	
	/// <summary>
	/// Refreshes the cached character and its components when the selector's current character
	/// changes. On that change it also loads stored credentials when no username is set, and
	/// worldCreator falls back to the local nick only when it is empty.
	/// </summary>
	private void setIxlenia()
	{
		// (ks) uses Unity's bool conversion, so a destroyed selector counts as missing.
		if ((ks) && (ixlenia != ks.getCurrentIxlenia(0).transform))
		{
			ixlenia = ks.getCurrentIxlenia(0).transform;
			mtype = ks.getCurrentIxlenia(0).name;
			
			// load stored username and passwd
			if ((username == null) || (username.Length == 0))
			{
				System.Text.StringBuilder uName = new System.Text.StringBuilder(1024);
				System.Text.StringBuilder uPass = new System.Text.StringBuilder(1024);
				bool good = getUserNamePasswd(uName, uPass);
				if (good)
				{
					username = uName.ToString();
                    if (worldCreator == null || worldCreator.Length == 0)
                    {
                        worldCreator = ks.getGSUniqueNick();
                    }
					passwd = uPass.ToString();
				}
			}
		
			myname = ks.getGSUniqueNick();
			
			kc = (IxleniaControls)ixlenia.gameObject.GetComponent(typeof(IxleniaControls));
			kwas = (KWASAnimate)ixlenia.gameObject.GetComponent(typeof(KWASAnimate));
			ka = (IxleniaAttack)ixlenia.gameObject.GetComponent(typeof(IxleniaAttack));
		}
	}
	
	/// <summary>
	/// Polls incoming data and applies it. Each call checks three sources: net.hasData once and
	/// gt2HasData twice, so up to two gt2 messages are used per frame. A message is split on
	/// newlines and scanned. A tagged line hands the whole array to its handler and ends the scan;
	/// a theatre line is handled and the scan goes on; any other line with more than 18 '|' fields
	/// is a player snapshot keyed by the uid in field 1.
	/// </summary>
	private void NetUpdate()
	{
		setIxlenia();
		if (ixlenia == null) return;

		if (!connected)
		{
			// The first call with a character gives the server 60 seconds to answer before the
			// connection is dropped.
			connectionTimeOut = Time.time + 60.0f;
			connected = true;
		}
		
		// check inside and outside HTTP managers
		for (int type = 0; type < 3; type++)
		{
			int com_id = -1;
			
			if (type == 0)
			{
				com_id = net.hasData();
			}
			else
			{
				com_id = net.gt2HasData();
			}
			
			if (com_id > -1)
			{
				string data = "";
				
				if (type == 0)
				{
					data = net.getData(com_id);
				}
				else
				{
					data = net.gt2GetData(com_id);
				}
				
				// Any message, even "None", counts as contact and pushes the timeout 30 seconds
				// ahead.
				connectionTimeOut = Time.time + 30.0f;
				if (!data.Equals("None") && !data.Equals("none"))
				{
					string[] lineBreak = data.Split('\n');
					for (int i = 0; i < lineBreak.Length; i++)
					{
						// Reply to auth in the form myUID|uid|instance. Besides storing the ids it
						// asks the httpQuest component for quests, opens chat, starts team
						// validation and connects the gt2 channel. Setting lastSend to now lets
						// FixedUpdate take its next step in the coming tick.
						if (lineBreak[i].IndexOf("myUID|") > -1)
						{
							string[] bar = lineBreak[i].Split('|');
							if (bar[0].Equals("myUID"))
							{
								lastSend = Time.time;
								
								myUID = int.Parse(bar[1]);
                                instance_id = int.Parse(bar[2]);
								hasUID =  true; // got a valid UID from GameSpy::
								
								// send HTTP quest
								httpQuest http_q = (httpQuest)ks.gameObject.GetComponent(typeof(httpQuest));
								http_q.getHTTPQuests();
								
								myname = ks.getGSUniqueNick();
								
								drawChatWin = true;
								
								// send group/team validate
								lastSend = Time.time;
								lastSendTeam = Time.time + 15.0f;
								net.teamVal(myUID);
								net.gt2Connect();
							}
							break;
						}
						
						// A bad login stops sending; FixedUpdate then opens the login window.
						if (lineBreak[i].IndexOf("badlogin") > -1)
						{
							badlogin = true;
							break;
						}
						else
						if (lineBreak[i].Equals("who|"))
						{
							DoWho(lineBreak);
							break;
						}
						else
						if (lineBreak[i].Equals("zones|"))
						{
							DoZones(lineBreak);
							break;
						}
						else
						if (lineBreak[i].Equals("join|"))
						{
							DoJoin(lineBreak);
							break;
						}
						else
						if (lineBreak[i].Equals("game|"))
						{
							DoGamePacket(lineBreak);
							break;
						}
						else
						if (lineBreak[i].Equals("teamVal|"))
						{
							DoTeamValidate(lineBreak);
							break;
						}
						else
						if (lineBreak[i].Equals("delAllGrp|"))
						{
							groupPlayers = null;
							break;
						}
						else
						if (lineBreak[i].Equals("mobcon|"))
						{
							DoMobControl(lineBreak);
							break;
						}
						else
						if (lineBreak[i].Equals("getMob|"))
						{
							DoGetMob(lineBreak);
							break;
						}
						// Server messages are only logged.
						if (lineBreak[i].IndexOf("serverMsg|") > -1)
						{
							string[] bar = lineBreak[i].Split('|');
							UnityEngine.Debug.Log("serverMsg: " + bar[1]);
							break;
						}
						else
						if (lineBreak[i].IndexOf("mySurfaces|") > -1)
						{
							// Acknowledges sendSurfaces; from now on FixedUpdate sends snapshots
							// instead of surfaces.
							hasSurface = true;
							lastSend = Time.time;
							break;
						}
						else
						if (lineBreak[i].Equals("GetSurface"))
						{
							// Answers the request made for surfaceReqUID; clearing the flag lets
							// FixedUpdate go back to its normal sends.
							surfaceRequest = false;
							lastSend = Time.time;
							DoSurfaceRequest(lineBreak);
							break;
						}
                        else
                        if (lineBreak[i].Equals("cpack|"))
                        {
                            DoClientPacket(lineBreak);
                            break;
                        }
                        else
                        if (lineBreak[i].IndexOf("theatre|") > -1)
                        {
                            // Theatre lines do not end the scan, so later lines of the same
                            // message are still read.
                            DoTheatrePacket(lineBreak[i]);
                        }
						else
						{
							// Player snapshot. If parseNet returns true the entry has been
							// replaced or has ended, so its objects are destroyed and it is
							// removed. Otherwise the receive time is set to 0 for Update to
							// restamp, and the group copy is refreshed. A uid not in the list is
							// spawned as a new player.
							string[] bar = lineBreak[i].Split('|');
							if ((bar != null) && (bar.Length > 18))
							{
								int uid = int.Parse(bar[1]);
								bool foundNetPlayer = false;
								if (networkPlayers != null)
								{
									for (int j = 0; j < networkPlayers.Length; j++)
									{
										if (networkPlayers[j].uid == uid)
										{
											if (parseNet(ref networkPlayers[j], bar))
											{
												DestroyNetGO(j);
												removeNetPlayer(j);
											}
											else
											{
												networkPlayers[j].lastNetTimeStamp = 0f;
												updateGroup(networkPlayers[j]);
											}
											foundNetPlayer = true;
											break;
										}
									}
								}
								if (!foundNetPlayer)
								{
									spawnNetPlayer(uid, bar);
								}
							}
						}
					}
				}
			}
		}
		
		// if we haven't heard from the network after a good amount of 
		// time then disconnect
		if ((connectionTimeOut > 0) && (connectionTimeOut < Time.time))
		{
			// Clearing hasUID makes FixedUpdate authenticate again.
			connected = false;
			hasUID = false;
		}
	}
	
	private void DoSurfaceRequest(string[] inStr)
	{
		int uid = int.Parse(inStr[1]);
		int idx = -1;
		for (int i = 0; i < networkPlayers.Length; i++)
		{
			if (networkPlayers[i].uid == uid) 
			{
				idx = i;
				break;
			}
		}
		if (idx == -1) return;
		
		networkPlayers[idx].colours = new Vector4[inStr.Length - 3];
		networkPlayers[idx].surfaces = new int[inStr.Length - 3];
		int cnt = 0;
		for (int i = 2; i < inStr.Length - 1; i++)
		{
			string[] sarray = inStr[i].Split('|');
			
			networkPlayers[idx].surfaces[cnt] = int.Parse(sarray[0]);
			networkPlayers[idx].colours[cnt].x = float.Parse(sarray[1]);
			networkPlayers[idx].colours[cnt].y = float.Parse(sarray[2]);
			networkPlayers[idx].colours[cnt].z = float.Parse(sarray[3]);
			networkPlayers[idx].colours[cnt].w = float.Parse(sarray[4]);
			cnt++;
		}
	}
	
	/// <summary>
	/// Builds the scene object for a remote player only when the index is valid, no object exists
	/// yet and surface colours have arrived. The prefab is loaded from _netplayers by model name at
	/// the newest snapshot's pose. The new object is marked as a network player, its animation
	/// delay is turned off, PlayerNetworkInit sets it up, and the received surface colours are
	/// applied through ColourEngine.
	/// </summary>
	private void createNetPlayer(int index)
	{
		if (index > networkPlayers.Length - 1) return;
		if (networkPlayers[index].go) return;
		if (networkPlayers[index].colours == null) return;
		
		// find ixlenia type then load and create from _netplayers
		networkPlayers[index].go = (GameObject)Instantiate((GameObject)ks.LoadResource("_netplayers", networkPlayers[index].mtype, typeof(GameObject)), 
		                                                   networkPlayers[index].state[0].pos, 
		                                                   networkPlayers[index].state[0].rot);
		networkPlayers[index].actor = networkPlayers[index].go.transform;
		
		networkPlayers[index].kc = (IxleniaControls)networkPlayers[index].go.GetComponent(typeof(IxleniaControls));
		if (!networkPlayers[index].kc.IsSitting())
		{
			networkPlayers[index].kc.doNetPlayerCollision();
		}
		networkPlayers[index].kc.setNetName(networkPlayers[index].myname);
		networkPlayers[index].ka = (IxleniaAttack)networkPlayers[index].go.GetComponent(typeof(IxleniaAttack));
		networkPlayers[index].ka.isNetworkPlayer = true;
		
		KWASAnimate kwas_anim = (KWASAnimate)networkPlayers[index].go.GetComponent(typeof(KWASAnimate));
		if (kwas_anim)
		{
			kwas_anim.useDelay = false;
		}
		
		// init weapon master, ark animate, armor set, etc
		PlayerNetworkInit pni = (PlayerNetworkInit)networkPlayers[index].go.GetComponent(typeof(PlayerNetworkInit));
		pni.initPlayer(false, true);
		
		// set surface colours
		// from ColourEngine:: inIndex, surfaces count, surface index*, colours*)
		ColourEngine ce = (ColourEngine)networkPlayers[index].go.gameObject.GetComponent(typeof(ColourEngine));
		ce.setIsNetPlayer(true, networkPlayers[index].uid);
		ce.setIsPlayer(true);
		ce.storeSurfaceColours(networkPlayers[index].go.name, networkPlayers[index].colours.Length, 
		                       networkPlayers[index].surfaces, networkPlayers[index].colours);
	}
	
	/// <summary>
	/// Creates a remote-player entry from a snapshot line, with 20 snapshot slots, 20 game-pack
	/// slots and empty sequence lists. Colours start null, so the parseNet call below queues a
	/// surface request. A "goodbye" line for an unknown uid creates nothing.
	/// </summary>
	private void spawnNetPlayer(int uid, string[] inStr)
	{
		// spawn new network player
		actor_s netPlayer = new actor_s();
		
		Vector3 nPos = new Vector3();
		nPos.x = float.Parse(inStr[4]);
		nPos.y = float.Parse(inStr[5]);
		nPos.z = float.Parse(inStr[6]);
		
		Quaternion nRot = new Quaternion();
		nRot.x = float.Parse(inStr[7]);
		nRot.y = float.Parse(inStr[8]);
		nRot.z = float.Parse(inStr[9]);
		nRot.w = float.Parse(inStr[10]);
		
		netPlayer.myname = inStr[2];
		netPlayer.mtype = inStr[3];
		
		if (netPlayer.mtype.Equals("goodbye")) return;
		
		netPlayer.uid = uid;
		netPlayer.state = new State_s[20];
		netPlayer.gpStates = new gamepack_s[20];
		netPlayer.GPAni = false;
		netPlayer.gpackcnt = 0;
		netPlayer.npstate = 0;
		netPlayer.colours = null;
		netPlayer.surfaces = null;
		
		netPlayer.seqAL = new ArrayList();
		netPlayer.seqClientAL = new ArrayList();
		netPlayer.seqGPackAL = new ArrayList();
		
		parseNet(ref netPlayer, inStr);

		// addNetPlayer appends, so the indices of existing entries stay valid for a caller that is
		// about to remove an old entry.
		addNetPlayer(netPlayer);
		updateGroup(netPlayer);
	}
	
	/// <summary>
	/// Destroys the player's model and henchman along with their tracked textures but keeps the
	/// entry, so the model can be rebuilt when the player comes near again.
	/// </summary>
	private void DestroyNetGO(int i)
	{
		if (networkPlayers[i].go)
		{
			tt.removeTexture(networkPlayers[i].go, true);
			Destroy(networkPlayers[i].go);
			networkPlayers[i].go = null;
		}
		if (networkPlayers[i].henchie)
		{
			tt.removeTexture(networkPlayers[i].henchie, true);
			Destroy(networkPlayers[i].henchie);
			networkPlayers[i].henchie = null;
		}
	}

	/// <summary>
	/// Copies every other entry into an array one shorter, so later entries move down by one. A
	/// null list or an out-of-range index is ignored.
	/// </summary>
	private void removeNetPlayer(int idx)
	{	
		if (networkPlayers == null) return;
		if (idx > networkPlayers.Length - 1) return;
		
		int j = 0;
		actor_s[] newPlayerList = new actor_s[networkPlayers.Length - 1];
		for (int i = 0; i < networkPlayers.Length; i ++)
		{
			if (i == idx) continue;
			
			newPlayerList[j] = networkPlayers[i];
			j++;
		}
		networkPlayers = newPlayerList;
	}
	
	/// <summary>
	/// Appends by copying into an array one longer; the first player creates a one-element array.
	/// </summary>
	private void addNetPlayer(actor_s netPlayer)
	{	
		if (networkPlayers == null)
		{
			networkPlayers = new actor_s[1];
			networkPlayers[0] = netPlayer;
		}
		else
		{
			actor_s[] newPlayerList = new actor_s[networkPlayers.Length + 1];
			for (int i = 0; i < networkPlayers.Length; i ++)
			{
				newPlayerList[i] = networkPlayers[i];
			}
			networkPlayers = newPlayerList;
			networkPlayers[networkPlayers.Length - 1] = netPlayer;
		}
	}
	
	/// <summary>
	/// Turns a snapshot line into a State_s and pushes it onto the player's queue. Fields: 2 name,
	/// 3 model or "goodbye", 4-6 position, 7-10 rotation, 11 animation, 12-15 keys and speeds,
	/// 16-19 jump, landed, weapon and running as 0 or 1, 20 fire level, 21 blocking, 22 combat
	/// magic or "henchie", 23 timeDelta, 24 sequence. It returns true when the caller must drop
	/// this entry: on a model change (a new entry has been spawned) or on animation -2.
	/// </summary>
	private bool parseNet(ref actor_s netPlayer, string[] inStr)
	{
		// are we missing the skin? request skin
		if (netPlayer.colours == null)
		{
			surfaceReqUID = netPlayer.uid;
			surfaceRequest = true;
		}
		// same id, but different ixlenias type?
		else
		if ((netPlayer.go) && (!netPlayer.go.name.Equals(inStr[3])) &&
		    (!inStr[3].Equals("goodbye")))
		{
			// different ixlenia, destroy go and spawn new player
			spawnNetPlayer(netPlayer.uid, inStr);
			return true;
		}
		
		// store state
		State_s s = new State_s();
		if (inStr[3].Equals("goodbye"))
		{
			s.goodBye = true;
		}
		else
		{
			s.goodBye = false;
		}
		s.timeStamp = 0f;
		s.lerp = 0f;
		s.lerpInc = 0f;
		
		s.pos = new Vector3();
		s.pos.x = float.Parse(inStr[4]);
		s.pos.y = float.Parse(inStr[5]);
		s.pos.z = float.Parse(inStr[6]);
		
		s.rot = new Quaternion();
		s.rot.x = float.Parse(inStr[7]);
		s.rot.y = float.Parse(inStr[8]);
		s.rot.z = float.Parse(inStr[9]);
		s.rot.w = float.Parse(inStr[10]);
		
		s.ani = int.Parse(inStr[11]);
		// Animation -2 ends parsing here, and NetUpdate then destroys and removes the player.
		if (s.ani == -2)
		{
			return true;
		}
		s.horzKey = float.Parse(inStr[12]);
		s.vertKey = float.Parse(inStr[13]);
		s.moveSpeed = float.Parse(inStr[14]);
		s.verticalSpeed = float.Parse(inStr[15]);
		int i = int.Parse(inStr[16]);
		
		if (i == 0)
		{
			s.jump = false;
		}
		else
		{
			s.jump = true;
		}
		
		i = int.Parse(inStr[17]);
		if (i == 0)
		{
			s.didLand = false;
		}
		else
		{
			s.didLand = true;
		}
		
		i = int.Parse(inStr[18]);
		if (i == 0)
		{
			s.weapon = false;
		}
		else
		{
			s.weapon = true;
		}
		
		i = int.Parse(inStr[19]);
		if (i == 0)
		{
			s.isRunning = false;
		}
		else
		{
			s.isRunning = true;
		}
		
		s.isFireing = int.Parse(inStr[20]);
		s.hasFired = false;
		s.reFire = false;
		
		i = int.Parse(inStr[21]);
		if (i == 0)
		{
			s.isBlocking = false;
		}
		else
		{
			s.isBlocking = true;
		}
		
		s.isCombatMagic = inStr[22];
		// A "henchie" tag marks a snapshot of a henchman the sender controls. It is stored as
		// isHenchie with the four-letter "none" as its magic.
		if (s.isCombatMagic.Equals("henchie"))
		{
			s.isHenchie = true;
			s.isCombatMagic = "none";
		}
		else
		{
			s.isHenchie = false;
		}
			
		s.fireTimer = 0f;
		s.timeDelta = float.Parse(inStr[23]);
		
		// Field 24 is the sender's sequence number, used below to drop repeated packets.
		i = int.Parse(inStr[24]);
		// A snapshot is queued only if it differs from the newest one, or if it carries combat
		// magic, which means a string longer than the four letters of "none".
		if ((netPlayer.state[0].pos != s.pos) ||
			(netPlayer.state[0].rot != s.rot) ||
			(netPlayer.state[0].ani != s.ani) ||
			(netPlayer.state[0].horzKey != s.horzKey) ||
			(netPlayer.state[0].vertKey != s.vertKey) ||
			(netPlayer.state[0].moveSpeed != s.moveSpeed) ||
			(netPlayer.state[0].verticalSpeed != s.verticalSpeed) ||
			(netPlayer.state[0].jump != s.jump) ||
			(netPlayer.state[0].didLand != s.didLand) ||
			(netPlayer.state[0].weapon != s.weapon) ||
			(netPlayer.state[0].isRunning != s.isRunning) ||
			(netPlayer.state[0].isFireing != s.isFireing) ||
			(netPlayer.state[0].isHenchie != s.isHenchie) ||
			(s.isCombatMagic.Length > 4) ||
			(netPlayer.state[0].isBlocking != s.isBlocking))
		{
			if (netPlayer.seqAL.IndexOf(i) == -1)
			{
			    // this is the protection from old packet sequences being sent from the network
				// lobby, and confusing the ixlenia.
				netPlayer.seqAL.Add(i);
				if (netPlayer.seqAL.Count > 20)
				{
					netPlayer.seqAL.RemoveAt(0);
				}
				
				// Shift-register push. From npstate 0 the count becomes 1 and slot 1 copies slot
				// 0; from 3 it becomes 4 and slots 3 to 1 take slots 2 to 0. At the cap of 20 the
				// oldest slot is overwritten.
				netPlayer.npstate = Mathf.Min(netPlayer.npstate + 1, netPlayer.state.Length);
				for (int j = netPlayer.npstate - 1; j > 0; j--)
				{
					netPlayer.state[j] = netPlayer.state[j - 1]; 
				}
				
				if (netPlayer.npstate == 1)
				{
					netPlayer.state[1] = netPlayer.state[0];
				}
				
				// newest state
				netPlayer.state[0] = s;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Records the controlled henchman, not the player, into the local snapshot queue, tagged
	/// "henchie" so receivers move control over to their copy of the henchman. It uses the same
	/// change test and push as StoreMainPlayerState; an unchanged tick only refreshes timeStamp.
	/// </summary>
	private void StoreHenchieState()
	{
		// can't store something that doesn't exist!
		if (!ks.getHenchman()) return;
		
		// get henchman's values
		float horzKey = ks.getHenchKC().getHorzNetMove();
		float vertKey = ks.getHenchKC().getVertNetMove();
		bool jump = ks.getHenchKC().getJumpNetMove();
		float vertSpeed = ks.getHenchKC().getNetVertMoveSpeed();
		float moveSpeed = ks.getHenchKC().getNetMoveSpeed();
		int attack_type = ks.getHenchKA().getNetStrike();
		int ani = (int)ks.getHenchKC().overRideAni;
		if (ks.getHenchKA().IsDead())
		{
			ani = -3; // dead
		}
		string cm = "henchie";
		
		if ((mainPlayerStates[0].pos != ks.getHenchman().transform.position) ||
			(mainPlayerStates[0].rot != ks.getHenchman().transform.rotation) ||
			(mainPlayerStates[0].ani != ani) ||
			(mainPlayerStates[0].horzKey != horzKey) ||
			(mainPlayerStates[0].vertKey != vertKey) ||
		    (mainPlayerStates[0].moveSpeed != moveSpeed) ||
		    (mainPlayerStates[0].verticalSpeed != vertSpeed) ||
			(mainPlayerStates[0].jump != jump) ||
			(mainPlayerStates[0].didLand != ks.getHenchKC().getDidLand()) ||
			(mainPlayerStates[0].weapon != ks.getHenchKC().IsWeaponMounted()) ||
			(mainPlayerStates[0].isRunning != ks.getHenchKC().IsMoveSpeedRunning()) ||
			(mainPlayerStates[0].isFireing != attack_type) ||
            (mainPlayerStates[0].isBlocking != IxleniaInput.input.getKey(IxleniaInput.KI_Keys.block)))
		{
			// Same shift-register push as in StoreMainPlayerState, with slot 0 filled from the
			// henchman below.
			mpstate = Mathf.Min(mpstate + 1, mainPlayerStates.Length);
			for (int i = mpstate - 1; i > 0; i--)
			{
				mainPlayerStates[i] = mainPlayerStates[i - 1]; 
			}
			
			if (mpstate == 1)
			{
				mainPlayerStates[1] = mainPlayerStates[0];
			}
			
			// newest state
			mainPlayerStates[0].pos = ks.getHenchman().transform.position;
			mainPlayerStates[0].rot = ks.getHenchman().transform.rotation;
			mainPlayerStates[0].ani = ani;
			mainPlayerStates[0].horzKey = horzKey;
			mainPlayerStates[0].vertKey = vertKey;
			mainPlayerStates[0].moveSpeed = moveSpeed;
			mainPlayerStates[0].verticalSpeed = vertSpeed;
			mainPlayerStates[0].jump = jump;
			mainPlayerStates[0].didLand = ks.getHenchKC().getDidLand();
			mainPlayerStates[0].weapon = ks.getHenchKC().IsWeaponMounted();
			mainPlayerStates[0].isRunning = ks.getHenchKC().IsMoveSpeedRunning();
			mainPlayerStates[0].isFireing = attack_type;
			mainPlayerStates[0].isCombatMagic = cm;
            mainPlayerStates[0].isBlocking = IxleniaInput.input.getKey(IxleniaInput.KI_Keys.block);
			mainPlayerStates[0].timeStamp = Time.time;
			mainPlayerStates[0].timeDelta = interpolationRecordTime;
		}
		else
		{
			mainPlayerStates[0].timeStamp = Time.time;
		}
	}
	
	/// <summary>
	/// Called from LateUpdate every interpolationRecordTime. It reads movement, attack and
	/// animation from the cached components and reports animation -3 when the character is dead. A
	/// snapshot is pushed when any value changed, and every tick while a combat-magic string longer
	/// than four characters is active.
	/// </summary>
	private void StoreMainPlayerState()
	{		
		if (kc == null) return;
		
		setIxlenia();
		if (ixlenia == null) return;
		
		// always look at henchie first, his net strings contain the current
		// player's net strings.  i.e. player takes control of henchman, player net strings are not
		// sent.
		if (ks.henchieIsControlled)
		{
			StoreHenchieState();
			return;
		}
		
		// get current state
		float horzKey = kc.getHorzNetMove();
		float vertKey = kc.getVertNetMove();
		bool jump = kc.getJumpNetMove();
		float vertSpeed = kc.getNetVertMoveSpeed();
		float moveSpeed = kc.getNetMoveSpeed();
		int attack_type = ka.getNetStrike();
		int ani = (int)kc.overRideAni;
		if (kwas.IsDead())
		{
			ani = -3; // dead
		}
		string cm = ks.httpCM_get();
		
		// store state if anything changed
		if ((mainPlayerStates[0].pos != ixlenia.position) ||
			(mainPlayerStates[0].rot != ixlenia.rotation) ||
			(mainPlayerStates[0].ani != ani) ||
			(mainPlayerStates[0].horzKey != horzKey) ||
			(mainPlayerStates[0].vertKey != vertKey) ||
		    (mainPlayerStates[0].moveSpeed != moveSpeed) ||
		    (mainPlayerStates[0].verticalSpeed != vertSpeed) ||
			(mainPlayerStates[0].jump != jump) ||
			(mainPlayerStates[0].didLand != kc.getDidLand()) ||
			(mainPlayerStates[0].weapon != kc.IsWeaponMounted()) ||
			(mainPlayerStates[0].isRunning != kc.IsMoveSpeedRunning()) ||
			(mainPlayerStates[0].isFireing != attack_type) ||
			(cm.Length > 4) ||
            (mainPlayerStates[0].isBlocking != IxleniaInput.input.getKey(IxleniaInput.KI_Keys.block)))
		{
			mpstate = Mathf.Min(mpstate + 1, mainPlayerStates.Length);
			for (int i = mpstate - 1; i > 0; i--)
			{
				mainPlayerStates[i] = mainPlayerStates[i - 1]; 
			}
			
			if (mpstate == 1)
			{
				mainPlayerStates[1] = mainPlayerStates[0];
			}
			
			// newest state
			mainPlayerStates[0].pos = ixlenia.position;
			mainPlayerStates[0].rot = ixlenia.rotation;
			mainPlayerStates[0].ani = ani;
			mainPlayerStates[0].horzKey = horzKey;
			mainPlayerStates[0].vertKey = vertKey;
			mainPlayerStates[0].moveSpeed = moveSpeed;
			mainPlayerStates[0].verticalSpeed = vertSpeed;
			mainPlayerStates[0].jump = jump;
			mainPlayerStates[0].didLand = kc.getDidLand();
			mainPlayerStates[0].weapon = kc.IsWeaponMounted();
			mainPlayerStates[0].isRunning = kc.IsMoveSpeedRunning();
			mainPlayerStates[0].isFireing = attack_type;
			mainPlayerStates[0].isCombatMagic = cm;
            mainPlayerStates[0].isBlocking = IxleniaInput.input.getKey(IxleniaInput.KI_Keys.block);
			mainPlayerStates[0].timeStamp = Time.time;
			mainPlayerStates[0].timeDelta = interpolationRecordTime;
		}
		else
		{
			mainPlayerStates[0].timeStamp = Time.time;
		}
	}
	
	/// <summary>
	/// Polls the network, then moves every remote player forward. handleNetStates returns true for
	/// a player to remove; otherwise that player's game packs run. sortNearest then decides which
	/// nearby players get models.
	/// </summary>
	void Update()
	{
		if (sentDelUID) return;

		NetUpdate();
		
		// handle interpolation NetPlayer states
		if (networkPlayers != null)
		{
			for (int i = 0; i < networkPlayers.Length; i++)
			{
				// stamp the time of the last network update
				if (networkPlayers[i].lastNetTimeStamp == 0f)
				{
					networkPlayers[i].lastNetTimeStamp = Time.time;
				}
				
				if (handleNetStates(ref networkPlayers[i]))
				{
					if (networkPlayers[i].go)
					{
						DestroyNetGO(i);
					}
					
					removeNetPlayer(i);
					// Stepping back makes the loop visit the entry that moved into index i;
					// removing index 0 ends this frame's pass.
					i--;
					if (i < 0) break;
				}
				else
				{
					handleGamePacks(ref networkPlayers[i]);
				}
			}
		}
		
		sortNearest();
	}
	
	/// <summary>
	/// Every two seconds, sorts remote players by distance to the newest local snapshot and creates
	/// models for up to 20 of them within 50 units. Once 20 have been counted, the remaining
	/// entries lose their models unless they are grouped. Before that count, players beyond 50
	/// units are left alone here, and handleNetStates removes models only past 70, so between 50
	/// and 70 units a model is neither created nor destroyed.
	/// </summary>
	private void sortNearest()
	{
		if (networkPlayers == null) return;
		if (lastNearestCheck >= Time.time) return;
		lastNearestCheck = Time.time + 2.0f;
		
		ArrayList networkPlayersAL = new ArrayList();
		for (int i = 0; i < networkPlayers.Length; i++)
		{
			spawnDist_s st = new spawnDist_s();
			st.dist = (networkPlayers[i].pos - mainPlayerStates[0].pos).magnitude;
			st.id = i;
			networkPlayersAL.Add(st);
		}

		IComparer myReverserClass = new myReverserClass();
		networkPlayersAL.Sort(myReverserClass);
		
		int cnt = 0;
		for (int i = 0; i < networkPlayersAL.Count; i++)
		{
			spawnDist_s sd = (spawnDist_s)networkPlayersAL[i];
			// cnt counts only players within 50 units; players farther out do not use up the 20
			// slots.
			if (cnt < 20) // max spawn cnt
			{
				if (sd.dist < 50) // max spawn dist
				{
					if (networkPlayers[sd.id].go == null)
					{
						createNetPlayer(sd.id);
					}
					cnt++;
				}
			}
			else
			{
				if (IsInGroup(networkPlayers[sd.id].uid) == false)
				{
					if (networkPlayers[sd.id].go != null)
					{
						DestroyNetGO(sd.id);
					}
				}
			}
		}
	}

	/// <summary>
	/// Moves one remote player forward and returns true when it should be removed, on goodbye or
	/// after netTimeOut seconds without a packet. It plays the oldest queued snapshot, at index
	/// npstate-1. Without a model, or when the snapshot is a henchman the player does not have yet,
	/// it steps the queue down toward the newest position and creates a model within 50 units or
	/// for a group member. With a model it switches control between body and henchman, interpolates
	/// position and rotation, applies toggles and magic, and retires the snapshot when lerp reaches
	/// 1.
	/// </summary>
	private bool handleNetStates(ref actor_s netPlayer)
	{		
		int i = netPlayer.npstate - 1;
		if (i < 0) i = 0;
		
		// do we need to spawn!
		if ((netPlayer.go == null) || ((netPlayer.state[i].isHenchie) && (!netPlayer.henchie)))
		{
			// time out net player and destroy
			if (netPlayer.lastNetTimeStamp < (Time.time - netTimeOut))
			{
				return true;
			}
			
			// go to last known position
			netPlayer.npstate = netPlayer.npstate - 1;
			if (netPlayer.npstate < 0) netPlayer.npstate = 0;
			// A goodbye left as the only snapshot removes the player.
			if (netPlayer.npstate == 0)
			{
				if (netPlayer.state[netPlayer.npstate].goodBye)
				{
					return true;
				}
			}
			netPlayer.pos = netPlayer.state[netPlayer.npstate].pos;	
			
			// calc distance from player to netplayer
			Vector3 dist = netPlayer.pos - mainPlayerStates[0].pos;
			// createNetPlayer returns without effect when the model already exists, which is the
			// case while it waits for a henchman.
			if ((dist.magnitude < 50) || (IsInGroup(netPlayer.uid)))
			{
				int idx = -1;
				for (int j = 0; j < networkPlayers.Length; j++)
				{
					if (networkPlayers[j].uid == netPlayer.uid)
					{
						idx = j;
						break;
					}
				}

				createNetPlayer(idx);
			}
			
			return false;
		}
		
		// time out net player and destroy
		if (netPlayer.state[i].goodBye)
		{
			return true;
		}
		
		// check for henchie state (locked if player has control)
		if ((netPlayer.state[i].isHenchie) &&
			(netPlayer.henchie.transform != netPlayer.actor))
		{
			// did we start using henchie control?
			if (!netPlayer.kc.IsSitting())
			{
				// Switching to the henchman disables its AI, shows the shield effect on the body
				// and tells the player tracker to ignore the body.
				netPlayer.kc.doNetPlayerCollision();
			}
			netPlayer.actor = netPlayer.henchie.transform;
			netPlayer.pos = netPlayer.actor.localPosition;
			netPlayer.kc = (IxleniaControls)netPlayer.actor.gameObject.GetComponent(typeof(IxleniaControls));
			netPlayer.ka = (IxleniaAttack)netPlayer.actor.gameObject.GetComponent(typeof(IxleniaAttack));
			netPlayer.ka.setIsControlledHenchie(true);
			
			AIIxleniaShade ai = (AIIxleniaShade)netPlayer.henchie.GetComponent(typeof(AIIxleniaShade));
			ai.enabled = false;
			ai.setNetDest(Vector3.zero);
			
			KWASAnimate kwas_anim = (KWASAnimate)netPlayer.go.GetComponent(typeof(KWASAnimate));
			kwas_anim.magicShieldFX(true);
			
			pt.setActorIgnore(netPlayer.go, true);
		}
		else
		if ((!netPlayer.state[i].isHenchie) &&
			(netPlayer.go.transform != netPlayer.actor))
		{
			// did we stop using henchie?
			netPlayer.ka.setIsControlledHenchie(false);
			netPlayer.kc.setBlockKey(false);
			netPlayer.kc.setRunWalk(true);
			
			netPlayer.actor = netPlayer.go.transform;
			netPlayer.pos = netPlayer.actor.localPosition;
			netPlayer.kc = (IxleniaControls)netPlayer.actor.gameObject.GetComponent(typeof(IxleniaControls));
			if (!netPlayer.kc.IsSitting())
			{
				netPlayer.kc.doNetPlayerCollision();
			}
			netPlayer.ka = (IxleniaAttack)netPlayer.actor.gameObject.GetComponent(typeof(IxleniaAttack));
			
			AIIxleniaShade ai = (AIIxleniaShade)netPlayer.henchie.GetComponent(typeof(AIIxleniaShade));
			ai.enabled = true;
			
			KWASAnimate kwas_anim = (KWASAnimate)netPlayer.go.GetComponent(typeof(KWASAnimate));
			kwas_anim.magicShieldFX(false);
			
			pt.setActorIgnore(netPlayer.go, false);
		}
		
		// interpolate position
		Vector3 og_pos = netPlayer.actor.localPosition;
		
		// adjust lerp mod to get to netPlayer.state[i].pos before netPlayer.state[i].timeStamp
		if (netPlayer.state[i].timeStamp < Time.time)
		{
			// renew time stamp
			netPlayer.state[i].timeStamp = Time.time + interpolationRecordTime;
			// no momentum on Y axis? try X and Z
			if ((netPlayer.state[i].moveSpeed != 0) || 
				(netPlayer.state[i].verticalSpeed != 0))
			{
			    // calc time needed to complete move
				//     (path distance towards stored state)
				// -----------------------------------------
				//  |((move speed x state horz)+vert speed)|
				Vector3 tmpDist = og_pos - netPlayer.state[i].pos;
				float magHV = tmpDist.magnitude;
				float moveHV = Mathf.Abs(netPlayer.state[i].moveSpeed);
				if ((moveHV == 0) || (moveHV < Mathf.Abs(netPlayer.state[i].verticalSpeed)))
				{
					moveHV = Mathf.Abs(netPlayer.state[i].verticalSpeed);
				}
				float HVTime = magHV / moveHV;
				// store mod time amount
				netPlayer.state[i].lerpInc = netPlayer.state[i].timeDelta / HVTime;
				// try to smooth
				netPlayer.state[i].lerpInc *= 0.5f;
				netPlayer.state[i].timeStamp = Time.time + HVTime;
			}
			else
			if (netPlayer.state[i].lerpInc == 0)
			{
				Vector3 tmpDist = og_pos - netPlayer.state[i].pos;
				float mag = tmpDist.magnitude;
				if (mag < 1)
				{
					netPlayer.state[i].lerpInc = 1;
				}
				else
				{
					netPlayer.state[i].lerpInc = 0.2f;
				}
			}
		}

		if (netPlayer.state[i].verticalSpeed > 0)
		{
			netPlayer.state[i].jump = true;
		}
		
		// lerp grows each frame and is applied from the current position, so the model closes a
		// growing fraction of the remaining gap until lerp reaches 1.
		netPlayer.state[i].lerp += netPlayer.state[i].lerpInc;
	    if (netPlayer.state[i].lerp > 1.0f)
		{
			netPlayer.state[i].lerp = 1.0f;
		}
		
		netPlayer.kc.setVertMove(netPlayer.state[i].vertKey);
		netPlayer.kc.setHorzMove(netPlayer.state[i].horzKey);
		netPlayer.kc.setJumpMove(netPlayer.state[i].jump);
		if (netPlayer.state[i].didLand)
		{
			netPlayer.kc.DidLand();
		}
		
		handleNetToggles(netPlayer, ref netPlayer.state[i]);	
		
		// calc gravity while we move
		if (!netPlayer.kc.IsSitting())
		{
			netPlayer.kc.doNetPlayerCollision();
		}
		else
		{
			netPlayer.kc.setVertMove(0);
			netPlayer.kc.setHorzMove(0);
		}
		
		bool noRotation = true;
		
		// move forward while the net animation is walking!
		// does the net player care which way he's facing?
		Vector3 stateDist = og_pos - netPlayer.state[i].pos;
		float inDistSqr = stateDist.sqrMagnitude;
		// Gaps above 0.5 squared (about 0.71 units) add forward input while grounded when the
		// snapshot has none. Above 10 squared (about 3.16 units) the actor also turns toward the
		// target at 200 degrees per second, and the snapshot rotation is skipped for that frame.
		if (inDistSqr > 0.5f)
		{
			if ((netPlayer.state[i].vertKey == 0) &&
				(!netPlayer.kc.IsJumping()) &&
				(netPlayer.kc.IsGrounded()))
			{
				netPlayer.kc.setVertMove(1);
			}
			
			if ((netPlayer.state[i].horzKey == 0) &&
				(netPlayer.state[i].vertKey >= 0) &&
				(inDistSqr > 10f) &&
				(!netPlayer.kc.IsJumping()) &&
				(netPlayer.kc.IsGrounded()))
			{
				RotateTowardsPosition(netPlayer.actor, netPlayer.state[i].pos, 200, netPlayer.state[i].vertKey);
				noRotation = false;
			}
		}
		
		// interpolate rotation!
		Quaternion og_rot = netPlayer.actor.localRotation;
		
		// Gaps over 500 units (250000 squared) snap straight to the target.
		if (inDistSqr > 250000)
		{
			netPlayer.state[i].lerp = 1f;
		}
		netPlayer.actor.localPosition = Vector3.Lerp(og_pos, netPlayer.state[i].pos, netPlayer.state[i].lerp);
		if ((netPlayer.state[i].lerp == 1f) && (!netPlayer.kc.IsSitting()))
		{
			netPlayer.kc.doNetPlayerCollision();
		}
		
		if ((netPlayer.state[i].horzKey != 0) || (netPlayer.state[i].vertKey != 0))
		{
			netPlayer.stopTimer = Time.time + 5;
		}
		
		netPlayer.pos = netPlayer.actor.localPosition;
		if (noRotation)
		{
			// Rotation eases 15 percent of the way toward the snapshot rotation each frame.
			netPlayer.actor.localRotation = Quaternion.Slerp(og_rot, netPlayer.state[i].rot, 0.15f);
		}
		
		// do magic here!
		if (netPlayer.state[i].lerp > 0.9f)
		{
			handleCombatMagic(ref netPlayer, ref netPlayer.state[i]);
		}

		// shift NetPlayer state down array once we have reached target	
		if (netPlayer.state[i].lerp == 1f)
		{
			// On the newest snapshot the movement keys are cleared, so the model stops instead of
			// walking on.
			if (i == 0)
			{
				netPlayer.kc.setVertMove(0f);
				netPlayer.kc.setHorzMove(0f);
			}
			
			// A snapshot without magic is retired at once. One with magic stays until it has
			// fired, its 0.5-second fire timer has passed and no chained cast is pending.
			if ((netPlayer.state[i].isCombatMagic.Length < 5) ||
				((netPlayer.state[i].fireTimer < Time.time) && 
			     (netPlayer.state[i].isCombatMagic.Length > 4) && 
				 (netPlayer.state[i].hasFired) &&
				 (!netPlayer.state[i].reFire)))
			{
				netPlayer.npstate = netPlayer.npstate - 1;
				if (netPlayer.npstate < 0) netPlayer.npstate = 0;
			}
		}
		else
		if ((netPlayer.state[i].horzKey != 0) || (netPlayer.state[i].vertKey != 0))
		{
			// correct for drift
			if (netPlayer.lastColTime < Time.time)
			{
            	netPlayer.lastColTime = Time.time + 1.0f;
            	RaycastHit hitF = netPlayer.kc.floorCol();
            	if (hitF.transform != null)
            	{
            		Vector3 tmp = netPlayer.actor.localPosition;
            		if (tmp.y < hitF.point.y)
            		{
            			tmp.y = hitF.point.y;
            		}
            		netPlayer.actor.localPosition = tmp;
            	}
			}
		}
		
		// destroy go if dist is too far
		Vector3 dist2 = netPlayer.pos - mainPlayerStates[0].pos;
		// Past 70 units the model is destroyed unless the player is grouped; the entry stays so
		// the model can be rebuilt later.
		if ((dist2.magnitude > 70) && (!IsInGroup(netPlayer.uid)))
		{
			for (int j = 0; j < networkPlayers.Length; j++)
			{
				if (networkPlayers[j].uid == netPlayer.uid)
				{
					DestroyNetGO(j);
					break;
				}
			}
		}

		// time out destroy
		if (netPlayer.lastNetTimeStamp < (Time.time - netTimeOut))
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Fires the spell carried in a snapshot's combat-magic string, once per snapshot. The part
	/// before '[' is name!value!targetUID!targetKind. The part after it is a chained cast: it
	/// replaces the string and sets reFire, so handleNetToggles clears hasFired after the
	/// 0.5-second timer and the next call fires it. Target kinds: hench and me are the sender's
	/// henchman and body, yourhench and you are ours when targetUID equals myUID, and anything else
	/// is a mob found by net id. A targetUID of 0 leaves the target unset.
	/// </summary>
	private void handleCombatMagic(ref actor_s netPlayer, ref State_s state)
	{
		if ((state.isCombatMagic.Length > 4) && (!state.hasFired))
		{
			// handle combatmagic
			state.fireTimer = Time.time + 0.5f;
			state.hasFired = true;
			state.reFire = false;
			
			string[] CMStr = state.isCombatMagic.Split('[');
			string[] sarray = CMStr[0].Split('!');
			
			if ((sarray != null) && (sarray.Length > 3))
			{
				// number is spell value, target UID, spell target!
				spells spell = (spells)netPlayer.go.GetComponent(typeof(spells));				
				spells.KE_SPELLS combatSpell = spells.KE_SPELLS.MAXSPELLS;
				if (spell != null)
				{
					combatSpell = spell.IsNetCMSpell(sarray[0]);
				}
				
				if (combatSpell != spells.KE_SPELLS.MAXSPELLS)
				{
					// net spell, so get value
					int netValue = (int)float.Parse(sarray[1]);
					spell.netSetValue = netValue;
					netPlayer.ka.attackSpellDmg = netValue;
					
					// set explicit target if not null
					if (!sarray[2].Equals("0"))
					{
						if (networkPlayers != null)
						{
							int target_uid = int.Parse(sarray[2]);
							
							// explicit target
							if (sarray[3].Equals("hench"))
							{
								spell.netSetTarget = netPlayer.henchie;
							}
							else
							if (sarray[3].Equals("me"))
							{
								spell.netSetTarget = netPlayer.go;
							}
							else
							if ((target_uid == myUID) && (sarray[3].Equals("yourhench")))
							{
								spell.netSetTarget = ks.getHenchman();
							}
							else
							if ((target_uid == myUID) && (sarray[3].Equals("you")))
							{
								spell.netSetTarget = getGameObject(target_uid);
							}
							else
							{
								spell.netSetTarget = getMobGameObject(target_uid);
							}
						}
					}
					
					// there is no spell animation, just freestyle the damn thing
					if (state.verticalSpeed == 0)
					{
						// With no vertical speed the spell plays through IsSpell; otherwise it is
						// shot as a projectile.
						spell.IsSpell(sarray[0]);
					}
					else
					{
						spell.shootIt(combatSpell, false, spells.KE_SPELLSTYPE.PROJECTILE);
					}
					
					
					if ((CMStr.Length > 1) && (CMStr[1].Length > 4))
					{
						state.isCombatMagic = CMStr[1];
						state.reFire = true;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Turns the actor about Y toward targetPos by at most rotateSpeed degrees per second, or 15
	/// percent of that when dir is negative, and returns the full signed angle. The angle is atan2
	/// of the target's local x and z, so a target straight to the right gives 90. Example: speed
	/// 200 and deltaTime 0.02 allow 4 degrees; a -30 degree target clamps to -4 and is wrapped to
	/// 356, which is the same turn, and Rotate applies it, negated when dir is below 0.
	/// </summary>
	private float RotateTowardsPosition(Transform actor, Vector3 targetPos, float rotateSpeed, float dir)
	{
		Vector3 tmpr = actor.InverseTransformPoint(targetPos);
		float dt = Mathf.Atan2(tmpr.x, tmpr.z) * Mathf.Rad2Deg;
		float maxRotateSpeed = rotateSpeed * Time.deltaTime;
		if (dir < 0)
		{
			maxRotateSpeed = (rotateSpeed * 0.15f) * Time.deltaTime;
		}
		float deltAngle = Mathf.Clamp(dt, -maxRotateSpeed, maxRotateSpeed);
		while (deltAngle < 0)
		{
			deltAngle += 360;
		}
		

		if (dir < 0)
		{
			actor.Rotate(0, -deltAngle, 0);
		}
		else
		{
			actor.Rotate(0, deltAngle, 0);
		}
		
		return dt;
	}
	
	/// <summary>
	/// Makes a remote model's weapon, run/walk, attack, block and animation match a snapshot. Any
	/// attack animation pushes fireTimer 0.5 seconds ahead, and nothing below runs until that time
	/// passes, so toggles do not cut into an attack. Weapon and animation changes are skipped while
	/// a game-pack animation (GPAni) plays.
	/// </summary>
	private void handleNetToggles(actor_s netPlayer, ref State_s state)
	{
		// don't ever stop attacking
		if (netPlayer.ka.InAttackAni())
		{
			state.fireTimer = Time.time + 0.5f;
		}
		
		// check with delayed fireTimer
		if (state.fireTimer > Time.time) return;
		
		if (state.reFire) // insta-fire!
		{
			state.hasFired = false;
		}
		
		// keep weapon off while icon is mounted!!!
		if (!netPlayer.GPAni)
		{
			// handle weapon primed
			if (((state.weapon == true) && (netPlayer.kc.IsWeaponMounted() == false)) ||
				((state.weapon == false) && (netPlayer.kc.IsWeaponMounted() == true)))
			{
				netPlayer.kc.toggle_Weapon();
			}
		}

		// handle run/walk
		if (((state.isRunning == true) && (netPlayer.kc.IsRunning() == false)) ||
			((state.isRunning == false) && (netPlayer.kc.IsRunning() == true)))
		{
			netPlayer.kc.toggle_RunWalk();
		}
		
		// handle fireing
		if ((state.isFireing > 0) && (state.hasFired == false))
		{
			netPlayer.ka.setEnemyFire(true);
			// check if playing henchie
			if (state.isHenchie)
			{
				netPlayer.ka.setEnemyStrike(state.isFireing - 1);
			}
			else
			{
				netPlayer.ka.setRemoteNetStrikeLevel(state.isFireing);
			}
			state.hasFired = true;
		}
		else
		{
			netPlayer.ka.setEnemyFire(false);
			netPlayer.ka.setRemoteNetStrikeLevel(state.isFireing);
		}
        // handle block
        netPlayer.kc.setBlockKey(state.isBlocking);
		
		// do animation
		//
		// kinda make last ditch attempt to do animations that 
		// under other net circumstances don't work otherwise.
		if (!netPlayer.GPAni)
		{
			// -3 marks death and stops here. A dead model is revived when a later snapshot carries
			// an animation above -2.
			if (state.ani == -3) // dead
			{
				netPlayer.ka.setNetDead();
				return;
			}
			else
			if ((netPlayer.ka.IsDead()) && (state.ani > -2))
			{
				netPlayer.ka.rez(true);
			}
				
			// Attack, mount and unsheathe animations are left to the attack code. Other animations
			// become the net override, and a sitting model is placed exactly at the snapshot
			// position while the override is briefly set.
			if ((!netPlayer.kc.isInSheth()) &&
				(state.ani != (int)KWASEngine.KE_ANIMATIONINDEX.ATTACK1) &&
				(state.ani != (int)KWASEngine.KE_ANIMATIONINDEX.ATTACK2) &&
				(state.ani != (int)KWASEngine.KE_ANIMATIONINDEX.ATTACK3) &&
				(state.ani != (int)KWASEngine.KE_ANIMATIONINDEX.ATTACK4) &&
				(state.ani != (int)KWASEngine.KE_ANIMATIONINDEX.MOUNTWEAPON) &&
				(state.ani != (int)KWASEngine.KE_ANIMATIONINDEX.UNSHEATHEWEAPON))
			{
				KWASEngine.KE_ANIMATIONINDEX oldOverRide = netPlayer.kc.overRideAni;
				
				netPlayer.kc.overRideAni = (KWASEngine.KE_ANIMATIONINDEX) state.ani;
				if (netPlayer.kc.IsSitting())
				{
					netPlayer.actor.localPosition = state.pos;
				}
				netPlayer.kc.overRideAni = oldOverRide;
				netPlayer.kc.setNetOverRideAni((KWASEngine.KE_ANIMATIONINDEX) state.ani);
			}
		}
	}
	
	/// <summary>
	/// Reads the local character's surface colours from ColourEngine and uploads them with myUID;
	/// the mySurfaces reply then sets hasSurface.
	/// </summary>
	private void sendSurfaces()
	{
		int numSurfaces = 0;
		int[] targetSurface = null;
		Vector4[] nColours = null;
	
		// pull surface values from ColourEngine
		ColourEngine ce = (ColourEngine)ixlenia.gameObject.GetComponent(typeof(ColourEngine));
		ce.getSurfaceColours(out numSurfaces, out targetSurface, out nColours);
		
		net.sendSurface(myUID, numSurfaces, targetSurface, nColours);
	}
	
	/// <summary>
	/// Leaves the session once. If a UID is held it sends delUID and closes gt2, then clears the
	/// connection state, players, board, mob, net mobs and queued spawners. sentDelUID turns later
	/// calls into no-ops.
	/// </summary>
	private void closeHTTP()
	{
		if (sentDelUID) return;

		drawChatWin = false;

		// tell the NetPlayers that we're leaving
		if (hasUID)
		{
			net.delUID(myUID, instance_id);
			net.gt2Close();
		}
		
		sentDelUID = true;
		hasUID = false;
		hasSurface = false;
		connected = false;
		surfaceRequest = false;
		networkPlayers = null;
		myGameBoard = null;
		myMob = null;
		if (netMobs != null)
		{
			netMobs.Clear();
		}
		spawnerAL.Clear();
	}
	
	/// <summary>
	/// close and Quitting both end the session first and differ only in the net call made
	/// afterwards.
	/// </summary>
	public void close()
	{
		closeHTTP();
		net.Thinking();
	}
	
	public void Quitting()
	{
		closeHTTP();
		net.Quiting();
	}
	
	/// <summary>
	/// Applies or removes a slot buff on a remote player's model. add_dex raises jump with a buff,
	/// add_dmg adds or removes the weapon damage effects, and add_speed sets speed mod 10; "on"
	/// turns each one on and any other value turns it off. Unknown names and players without a
	/// model are ignored.
	/// </summary>
	private void useNetSlots(ref actor_s netPlayer, string iconName, string OnOff)
	{
		if ((netPlayer.go) && (iconName.Equals("add_dex")))
		{
			IxleniaControls kc = (IxleniaControls)netPlayer.go.GetComponent(typeof(IxleniaControls));
			if (OnOff.Equals("on"))
			{
				kc.setJumpMod(1.5f);
				kc.jumpBuff(true);
			}
			else
			{
				kc.setJumpMod(0);
				kc.jumpBuff(false);
			}
		}
		else
		if ((netPlayer.go) && (iconName.Equals("add_dmg")))
		{
			KWASAnimate kwas = (KWASAnimate)netPlayer.go.GetComponent(typeof(KWASAnimate));
			bool removeWep = false;
			// When the weapon is mounted, mountWeapon is called before and after the effect
			// change.
			if (kwas.IsWeaponMounted())
			{
				kwas.mountWeapon();
				removeWep = true;
			}
			IxleniaControls kc = (IxleniaControls)netPlayer.go.GetComponent(typeof(IxleniaControls));
			if (OnOff.Equals("on"))
			{
				kc.addWeaponDamageFX();
			}
			else
			{
				kc.destroyWeaponDamageFX();
			}
			if (removeWep)
			{
				kwas.mountWeapon();
			}
			
			Transform trans = netPlayer.go.transform.Find("weapon");
			if (trans)
			{
				Vector3 s = trans.localScale;
				trans.localScale = s;
			}
		}
		else
		if ((netPlayer.go) && (iconName.Equals("add_speed")))
		{
			IxleniaControls kc = (IxleniaControls)netPlayer.go.GetComponent(typeof(IxleniaControls));
			if (OnOff.Equals("on"))
			{
				kc.setSpeedMod(10);
			}
			else
			{
				kc.setSpeedMod(0);
			}
		}
	}

    /// <summary>
    /// Maps a uid to the local character or to a remote player's model; returns null when the uid
    /// is unknown or the model is not built.
    /// </summary>
    public GameObject getGameObject(int inUID)
    {
        if (inUID == myUID)
        {
            return ks.getCurrentIxlenia(0);
        }

        if (networkPlayers == null) return null;
        
        for (int i = 0; i < networkPlayers.Length; i++)
        {
            if (networkPlayers[i].uid == inUID)
                return networkPlayers[i].go;
        }
        return null;
    }

    /// <summary>
    /// Finds the tracked actor whose AI net id matches; null when none does.
    /// </summary>
    public GameObject getMobGameObject(int inUID)
    {
        int amt = pt.getActorCount();
        for (int i = 0; i < amt; i++)
        {
            if (pt.getActorAISNetID(i) == inUID)
            {
                return pt.getActor(i);
            }
        }
        return null;
    }

    /// <summary>
    /// Reverse of getMobGameObject; 0 when the object is not tracked.
    /// </summary>
    public int getMobNetID(GameObject inGo)
    {
        int amt = pt.getActorCount();
        for (int i = 0; i < amt; i++)
        {
            if (pt.getActor(i) == inGo)
            {
                return pt.getActorAISNetID(i);
            }
        }
        return 0;
    }

    /// <summary>
    /// Matches the local character, then remote bodies and henchmen; 0 when nothing matches.
    /// </summary>
    public int getUID(GameObject inGo)
    {
        if (inGo == ks.getCurrentIxlenia(0))
        {
            return myUID;
        }

        if (networkPlayers != null)
        {
            for (int i = 0; i < networkPlayers.Length; i++)
            {
                if ((networkPlayers[i].go == inGo) || (networkPlayers[i].henchie == inGo))
                {
                    return networkPlayers[i].uid;
                }
            }
        }
        return 0;
    }

    public int getHenchUID(GameObject inGo)
    {
        if (networkPlayers == null)
        {
            return 0;
        }

        for (int i = 0; i < networkPlayers.Length; i++)
        {
            if (networkPlayers[i].henchie == inGo)
            {
                return networkPlayers[i].uid;
            }
        }
        return 0;
    }
	
	private void DoZones(string[] inStr)
	{
		if (inStr != null)
        if (myGameBoard != null)
        {
			for (int i = 1; i < inStr.Length - 1; i++)
			{
                myGameBoard.processRows(inStr[i]);
			}
			
			myGameBoard.loadRows();
        }
	}
	
	private void DoJoin(string[] inStr)
	{
		if (inStr != null)
        if (myGameBoard != null)
        {
			myGameBoard.joinResponse(inStr[1]);
        }
	}
	
	private void DoWho(string[] inStr)
	{
		if (inStr != null)
		{
			if (whoList == null)
			{
				whoList = new ArrayList();
			}
			
			whoList.Clear();
			for (int i = 1; i < inStr.Length - 1; i++)
			{
				string[] bar = inStr[i].Split('|');
				
				who_s tr = new who_s();
				tr.UID = -1;
				tr.instance_ID = -1;
				tr.levelName = "";
				tr.myname = "";
				
				for (int j = 0; j < bar.Length; j++)
				{
					switch (j)
					{
						// UID
						case 0:
						{
							tr.UID = int.Parse(bar[j]);
							break;
						}
						case 1:
						{
							tr.instance_ID = int.Parse(bar[j]);
							break;
						}
						case 2:
						{
							string[] leveltmp = bar[j].Split('!');
							if ((leveltmp != null) && (leveltmp.Length > 1))
							{
								tr.levelName = leveltmp[1] + "'s " + leveltmp[0].Replace("_inside", "");
							}
							else
							{
								tr.levelName = bar[j].Replace("_inside", "") + " zone";
							}
							break;
						}
						case 3:
						{
							tr.myname = bar[j];
							break;
						}
					}
				}
				
				// UID | instance_ID | levelName | myname
				whoList.Add(tr);
			}
		}
		
		showWhoList = true;
	}
	
	/// <summary>
	/// Draws 30-pixel rows inside a scroll view sized to the list. Entries missing a UID, an
	/// instance or a level are skipped.
	/// </summary>
	private void drawWhoList(Rect rpos, bool hasFocus)
	{
		float height = 0;
		if ((whoList != null) && (whoList.Count > 0))
		{
			height = 30 * whoList.Count;
		}
		whoScrollPos = GUI.BeginScrollView(new Rect(32, 32, rpos.width - 64, rpos.height - 64), whoScrollPos, 
                                           new Rect(0, 0, rpos.width - 65, height));
		
		if ((whoList != null) && (whoList.Count > 0))
		{
			GUIStyle buttonstyle = new GUIStyle(mo.DefaultGuiSkin.button);
			buttonstyle.font = mo.getFont(0);
			buttonstyle.alignment = TextAnchor.MiddleCenter;
			
			GUIStyle labelstyle = new GUIStyle();
			labelstyle.normal.textColor = Color.white;
			labelstyle.font = mo.getFontSmall(0);
			labelstyle.wordWrap = false;
			labelstyle.normal.background = null;
			labelstyle.alignment = TextAnchor.MiddleCenter;
			
			Rect pos1 = new Rect(10, 0, 64, 30);
			Rect pos2 = new Rect(74, 0, 108, 30);
			Rect pos3 = new Rect(182, 0, 160, 30);
			
			bool bgSwitch = false;
			
			for (int i = 0; i < whoList.Count; i++)
			{
				who_s st = (who_s)whoList[i];

				// bad data, don't draw, just skip
				if ((st.UID <= -1) || (st.instance_ID <= -1) || (st.levelName.Length <= 0)) continue;
				
				if (bgSwitch)
				{
					labelstyle.normal.background = whoBG;
				}
				bgSwitch = !bgSwitch;

				GUI.Label(pos1, "Invite", buttonstyle);
				GUI.Label(pos2, st.myname, labelstyle);
				GUI.Label(pos3, st.levelName, labelstyle);
				
				pos3.y = pos2.y = pos1.y = pos3.y + 30;
			}
		}
		
		GUI.EndScrollView();
	}

	/// <summary>
	/// Handles game-pack lines of the form
	/// seq&amp;fromUID|type|targetUID|icon|msg|health|mana|stam|mobtype|deltatime. Chat types go to
	/// addToChat, invites fill the invite window fields, stat requests are answered at once and
	/// stat replies are stored. Everything else is queued on the sender's entry unless its sequence
	/// is among the last 20 seen; packs from unknown uids are dropped.
	/// </summary>
	private void DoGamePacket(string[] inStr)
	{
		if (inStr != null)
		{
			for (int i = 1; i < inStr.Length - 1; i++)
			{
				string[] a = inStr[i].Split('&');
				
				int gamePackSeq = int.Parse(a[0]);
				
				a = a[1].Split('|');
				
				gamepack_s st = new gamepack_s();
				
				int fromUID = int.Parse(a[0]);
				st.gptype = a[1];
				st.tuid = int.Parse(a[2]); // targetUID
				st.iconname = a[3];
				st.msg = a[4];
				st.health = float.Parse(a[5]);
				st.mana = float.Parse(a[6]);
				st.stam = float.Parse(a[7]);
				st.mobtype = a[8];
				st.deltatime = float.Parse(a[9]);
				st.timeOut = 0.0f;
				
				KE_GPTYPE eGPType = getGPType(st.gptype);
				// Enum order puts the four chat kinds first, so this test catches all of them.
				if (eGPType <= KE_GPTYPE.PCHAT)
				{
					addToChat(fromUID, gamePackSeq, st.msg);
					continue;
				}
				else
				if ((eGPType == KE_GPTYPE.SINVITE) ||
				    (eGPType == KE_GPTYPE.AINVITE) ||
				    (eGPType == KE_GPTYPE.DINVITE))
				{
					lastSendTeam = Time.time + 15.0f;
					
					inviteNetUID = fromUID;
					inviteMsg = st.msg;
					inviteMsgType = eGPType;
					
					// auto invite
					if (eGPType == KE_GPTYPE.AINVITE)
					{
						// add target to group
						joinGroup(inviteNetUID);
						
						// send invite to join team!
						net.team(myUID, instance_id, inviteNetUID);
					}
					else
					if (eGPType == KE_GPTYPE.DINVITE)
					{
						resetWorldCreator();
					}
					
					continue;
				}
				else
				// request stats!
				if (eGPType == KE_GPTYPE.REQSTATS)
				{
					// Stats requests are answered at once with this client's stats string.
					sendGamePack((int)KE_GPTYPE.RTNSTATS, fromUID, ks.IxleniaStatsAsString(0));
					continue;
				}
				else
				if (eGPType == KE_GPTYPE.RTNSTATS)
				{
					statsStr = st.msg;
					continue;
                }


				// do local network operations!
				if (networkPlayers != null)
				for (int j = 0; j < networkPlayers.Length; j++)
				{
					if (networkPlayers[j].uid == fromUID)
					{
						// skip game packets already received
						if (networkPlayers[j].seqGPackAL.IndexOf(gamePackSeq) == -1)
						{
							networkPlayers[j].seqGPackAL.Add(gamePackSeq);
							if (networkPlayers[j].seqGPackAL.Count > 20)
							{
								networkPlayers[j].seqGPackAL.RemoveAt(0);
							}
							
							// Same shift-register push as parseNet, into the 20 game-pack slots.
							networkPlayers[j].gpackcnt = Mathf.Min(networkPlayers[j].gpackcnt + 1, networkPlayers[j].gpStates.Length);
							for (int k = networkPlayers[j].gpackcnt - 1; k > 0; k--)
							{
								networkPlayers[j].gpStates[k] = networkPlayers[j].gpStates[k - 1]; 
							}
							
							if (networkPlayers[j].gpackcnt == 1)
							{
								networkPlayers[j].gpStates[1] = networkPlayers[j].gpStates[0];
							}
							
							// newest state
							networkPlayers[j].gpStates[0] = st;
						}

						break;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Plays the oldest queued game pack. On first sight it starts a hold of deltatime times 1.1
	/// seconds (0.4 gives 0.44) and copies the sender's health, mana and stamina; the action itself
	/// needs a model. When the hold ends the pack is dropped and GPAni is cleared, which turns
	/// weapon and animation syncing back on.
	/// </summary>
	private void handleGamePacks(ref actor_s netPlayer)
	{		
		int i = netPlayer.gpackcnt - 1;
		if (i < 0) i = 0;
		
		// handle newest gamePackets
		if ((netPlayer.gpStates[i].timeOut == 0) &&
		    (netPlayer.gpStates[i].gptype != null) &&
			(netPlayer.gpStates[i].gptype.Length > 1))
		{
			netPlayer.gpStates[i].timeOut = Time.time + (netPlayer.gpStates[i].deltatime * 1.1f);
			
			netPlayer.health = netPlayer.gpStates[i].health;
			netPlayer.mana = netPlayer.gpStates[i].mana;
			netPlayer.stam = netPlayer.gpStates[i].stam;
			
			if (netPlayer.go != null)
			{
				KE_GPTYPE eGPType = getGPType(netPlayer.gpStates[i].gptype);
				switch (eGPType)
				{
				    case KE_GPTYPE.LIFE:
					{
						if (netPlayer.gpStates[i].msg != null)
						{
							// LIFE packs carry the sender's level in msg.
							netPlayer.level = int.Parse(netPlayer.gpStates[i].msg);
						}
						break;
					}
					// do spell or jutsu or insta-effect
					case KE_GPTYPE.USE:
					{
						// The icon is either name!value!target or name!slots!state; the slots form
						// goes to useNetSlots.
						string[] spellName = netPlayer.gpStates[i].iconname.Split('!');
						if ((spellName.Length > 2) && (spellName[1].Equals("slots")))
						{
							useNetSlots(ref netPlayer, spellName[0], spellName[2]);
						}
						else
						{
							spells spell = (spells)netPlayer.go.GetComponent(typeof(spells));
							if (spell != null)
							{
								if (spellName.Length > 1)
								{
									int netValue = (int)float.Parse(spellName[1]);
									spell.netSetValue = netValue;
									netPlayer.ka.attackSpellDmg = netValue;
								}
								
								// explicit target
								if (spellName[2].Equals("hench"))
								{
									spell.netSetTarget = netPlayer.henchie;
								}
								else
								if (spellName[2].Equals("me"))
								{
									spell.netSetTarget = netPlayer.go;
								}
								else
								if ((netPlayer.gpStates[i].tuid == myUID) && (spellName[2].Equals("yourhench")))
								{
									spell.netSetTarget = ks.getHenchman();
								}
								else
								if ((netPlayer.gpStates[i].tuid == myUID) && (spellName[2].Equals("you")))
								{
									spell.netSetTarget = getGameObject(netPlayer.gpStates[i].tuid);
								}
								else
								{
									spell.netSetTarget = getMobGameObject(netPlayer.gpStates[i].tuid);
								}
								
								// are we attacking
								if (spell.IsSpell(spellName[0]))
								{
									// GPAni holds off weapon and animation syncing until this pack
									// times out.
									netPlayer.GPAni = true;
								}
							}
						}
						break;
					}
					case KE_GPTYPE.DAMAGE:
					{
						// don't just set health, do damage!
						GameObject go = getGameObject(netPlayer.gpStates[i].tuid);
						// msg carries three '!'-separated ints that go to ApplyDamage, with the
						// sender's model as the source.
						if ((go) && (netPlayer.gpStates[i].msg != null) && (netPlayer.gpStates[i].msg.Length > 1))
						{
							string[] sarray = netPlayer.gpStates[i].msg.Split('!');
							IxleniaAttack ka = (IxleniaAttack)go.GetComponent(typeof(IxleniaAttack));
							if (ka)
							{
								ka.ApplyDamage(go, -1, ka, int.Parse(sarray[0]), int.Parse(sarray[1]), 
											   int.Parse(sarray[2]), netPlayer.go.transform);
							}
						}
						break;
					}
					case KE_GPTYPE.LVLUP:
					{
						GameObject go = getGameObject(netPlayer.gpStates[i].tuid);
						if (go)
						{
							ks.levelUpFX(go);
						}
						break;
					}
				}
			}
		}
		else
		// time out!
		if ((netPlayer.gpStates[i].timeOut != 0) &&
		    (netPlayer.gpStates[i].timeOut < Time.time))
		{
			netPlayer.gpackcnt = netPlayer.gpackcnt - 1;
			netPlayer.GPAni = false;
			
			if (netPlayer.gpackcnt < 0)
			{
				netPlayer.gpackcnt = 0;
			}
		}
	}
	
	// add to getGPType()
	public enum KE_GPTYPE
	{
	    /// <summary>
	    /// Values must stay in the same order as the gptype strings, because getGPType returns the
	    /// array index cast to this enum; MAX stands for unknown.
	    /// </summary>
	    OCHAT,
	    TCHAT,
	    CCHAT,
	    PCHAT,
		SINVITE,
		DINVITE,
		AINVITE,
		
		STRADE,
		DTRADE,
		ATRADE,
		
		DAMAGE,
		USE,
		
		LIFE,
		LVLUP,
		SPAWN,  // drop Mob into world!
		AGRO,  // mob targets player
		MATTACK, // mob attacking player
		REQSTATS,
		RTNSTATS,
		MAX
	}
	
	/// <summary>
	/// Linear search of gptype in which the index is the enum value, so "levelup" becomes LVLUP and
	/// an unknown string becomes MAX.
	/// </summary>
	private KE_GPTYPE getGPType(string str)
	{		
		for (int i = 0; i < gptype.Length; i++)
		{
			if (gptype[i].Equals(str))
			{
				return (KE_GPTYPE)i;
			}
		}
		
		return KE_GPTYPE.MAX;
	}
	
	/// <summary>
	/// One string per enum value, in the same order; sendGamePack ignores types past the end of
	/// this array.
	/// </summary>
	private string[] gptype = {"ochat", "tchat", "cchat", "pchat", "sinvite", "dinvite", "ainvite", "strade", "dtrade", "atrade", 
		                       "damage", "use", "life", "levelup", "spawn", "agro", "mattack", "reqstats", "rtnstats"};
						   
	/// <summary>
	/// One game pack: type string, target uid, icon, message, the sender's health, mana and
	/// stamina, mob type, hold length, send time and the local timeOut, which stays 0 until the
	/// pack is played.
	/// </summary>
	internal struct gamepack_s
	{
		public string gptype;
		public int tuid;
		public string iconname;
		public string msg;
		public float health;
		public float mana;
		public float stam;
		public string mobtype;
		public float deltatime;
		public float time;
		public float timeOut;
	}
	
	/// <summary>
	/// One movement snapshot plus its playback state: lerp, lerpInc and timeStamp drive
	/// interpolation, hasFired, reFire and fireTimer drive magic, and goodBye marks a departure.
	/// </summary>
	internal struct State_s
	{
		public float timeStamp;
		public float lerp;
		public Vector3 pos;
		public Quaternion rot;
		public float vertKey;
		public float horzKey;
		public bool jump;
		public bool didLand;
		public int ani;
		public bool weapon;
		public bool isRunning;
		public int isFireing;
		public string isCombatMagic;
		public bool hasFired;
		public bool reFire;
		public bool isBlocking;
		public float timeDelta;
		public float moveSpeed;
		public float verticalSpeed;
		public float lerpInc;
		public bool goodBye;
		public float fireTimer;
		public bool isHenchie;
	}
	
	/// <summary>
	/// Everything known about one remote player. It is a struct, so copies such as group slots go
	/// stale until updateGroup copies it again.
	/// </summary>
	internal struct actor_s
	{
		public GameObject go;
		public Transform actor;
		public float lastColTime;
		public int uid;
		/// <summary>
		/// Snapshot queue with the newest at 0; npstate counts the queued entries, which are played
		/// from npstate-1 down to 0.
		/// </summary>
		public State_s[] state;
		public gamepack_s[] gpStates;
		public int gpackcnt;
		public int npstate;
		public IxleniaControls kc;
		public IxleniaAttack ka;
		/// <summary>
		/// 0 means a snapshot just arrived; Update replaces it with the arrival time.
		/// </summary>
		public float lastNetTimeStamp;
		public string mtype;
		public string myname;
		/// <summary>
		/// The last 20 sequence numbers seen on each channel, used to drop repeats.
		/// </summary>
		public ArrayList seqAL;
		public ArrayList seqClientAL;
		public ArrayList seqGPackAL;
		public Vector3 pos;
		public Vector4[] colours;
		public int[] surfaces;
		public float stopTimer;
		public float health;
		public float mana;
		public float stam;
		public int level;
		public bool GPAni;
		public GameObject henchie;
		public int teamID;
		public int henchieTeamID;
		public int lastHenchieNetStrike;
	}
	
	/// <summary>
	/// Group slot: a copy of the member's entry plus the cached head camera and HUD camera used by
	/// drawGroupHud.
	/// </summary>
	internal struct group_s
	{
		public actor_s actor;
		public Camera headCam;
		public AvatarHudCam ahc;
	}
	
	/// <summary>
	/// One queued snapshot of the local henchman for sendHenchieInfo.
	/// </summary>
	internal struct henchiepack_s
	{
		public string ptype;
		public string mtype;
		public Vector3 pos;
		public Vector3 dpos;
		public float health;
		public bool henchieAttack;
		public int netStrike;
	}
	
	/// <summary>
	/// A mob driven by another client, identified by its AI's net id.
	/// </summary>
	internal struct netMob_s
	{
		public GameObject go;
		public AIIxleniaShade ais;
		public string mtype;
		public Vector3 pos;
		public Vector3 dpos;
		public float health;
	}
	
	private struct who_s
	{
		public int UID;
		public int instance_ID;
		public string levelName;
		public string myname;
	}
	
	/// <summary>
	/// Outgoing game-pack queue with the newest at 0 and gpackcnt unsent entries; sendGameInfo
	/// sends and empties it every second.
	/// </summary>
	private gamepack_s[] gamePacks = null;
    private int gpackcnt = 0;
	/// <summary>
	/// Non-zero means the next USE pack lasts as long as the current animation; setUseTimer sets it
	/// and building that pack clears it.
	/// </summary>
	private float useTimer = 0.0f;
	
	
	/// <summary>
	/// Keeps the first stamp until a USE pack uses it.
	/// </summary>
	public void setUseTimer()
	{
		if (useTimer != 0) return;
		
		useTimer = Time.time;
	}

	/// <summary>
	/// Queues a game pack for sendGameInfo; ignored without a UID or for types past the table. A
	/// LIFE pack refreshes a LIFE pack already queued instead of adding a second one. USE packs
	/// after setUseTimer last the animation length plus 0.1 seconds, and results under 0.2 become
	/// 0.4, so 0.05 gives 0.4 and 0.5 gives 0.6; all other packs last 0.05 seconds. msg carries the
	/// text for chat, damage, invite and stat-reply types and the level for LIFE, and every pack
	/// carries current health, mana and stamina.
	/// </summary>
	public void sendGamePack(int type, int targetUID, string packet)
	{
		if (type > gptype.Length - 1) return;
		if (!hasUID) return;

		if (gamePacks == null)
		{
			gamePacks = new gamepack_s[20]; // store 20 game states
			gpackcnt = 0;
		}
		
		// update current similar game pack sent
		if ((gpackcnt > 0) &&
		    (type == (int)KE_GPTYPE.LIFE))
		{
			for (int i = 0; i < gpackcnt; i++)
			{
				if ((gamePacks[i].gptype != null) &&
				    (gamePacks[i].gptype.Equals(gptype[type])))
				{
					gamePacks[i].time = Time.time;
					gamePacks[i].msg = ks.getLevel(0).ToString();
					gamePacks[i].health = mo.getHealthLevel(0);
					gamePacks[i].mana = mo.getManaLevel(0);
                    gamePacks[i].stam = mo.getStamLevel(0);
                    return;
				}
			}
		}
			
		gpackcnt = Mathf.Min(gpackcnt + 1, gamePacks.Length);
		for (int i = gpackcnt - 1; i > 0; i--)
		{
			gamePacks[i] = gamePacks[i - 1]; 
		}
		
		if (gpackcnt == 1)
		{
			gamePacks[1] = gamePacks[0];
		}
		
		gamePacks[0].gptype = gptype[type];
		gamePacks[0].tuid = targetUID;
		gamePacks[0].iconname = "";
		gamePacks[0].msg = "";
		gamePacks[0].mobtype = "";
		gamePacks[0].time = Time.time;
		if ((useTimer > 0) && (type == (int)KE_GPTYPE.USE))
		{
			gamePacks[0].deltatime = kwas.getAnimationDuration();
			gamePacks[0].deltatime += 0.1f;
			
			if (gamePacks[0].deltatime < 0.2f)
			{
				gamePacks[0].deltatime = 0.4f;
			}
			
			useTimer = 0.0f;
		}
		else
		{
			gamePacks[0].deltatime = 0.05f;
		}
		if (type == (int)KE_GPTYPE.USE)
		{
			gamePacks[0].iconname = packet;
		}
		if ((type <= (int)KE_GPTYPE.PCHAT) || (type == (int)KE_GPTYPE.DAMAGE) ||
		    (type == (int)KE_GPTYPE.SINVITE) || (type == (int)KE_GPTYPE.AINVITE) ||
			(type == (int)KE_GPTYPE.DINVITE) || (type == (int)KE_GPTYPE.RTNSTATS))
		{
			gamePacks[0].msg = packet;
		}
		if (type == (int)KE_GPTYPE.LIFE)
		{
			gamePacks[0].msg = ks.getLevel(0).ToString();
		}
		gamePacks[0].health = mo.getHealthLevel(0);
		gamePacks[0].mana = mo.getManaLevel(0);
        gamePacks[0].stam = mo.getStamLevel(0);
	}
	
	/// <summary>
	/// Sends queued packs oldest first into numbered slots; for example, gpackcnt 2 puts
	/// gamePacks[1] in slot 0 and gamePacks[0] in slot 1. It then flushes with net.sendInfo and
	/// empties the queue.
	/// </summary>
	private void sendGameInfo()
	{
		bool changed = false;
		int idx = gpackcnt;
		for (int i = 0; i < gpackcnt; i++)
		{
			idx--;
			if (idx < 0)
			{
				idx = 0;
			}

			net.storeGame(i, myUID, instance_id, 
						  gamePacks[idx].gptype, 
						  gamePacks[idx].tuid, 
						  gamePacks[idx].iconname, 
						  gamePacks[idx].msg, 
						  gamePacks[idx].health, 
						  gamePacks[idx].mana, 
						  gamePacks[idx].stam, 
						  gamePacks[idx].mobtype, 
						  gamePacks[idx].deltatime);
			changed = true;
			
			if (idx == 0) break;
		}
		
		if (changed)
		{
			net.sendInfo();
		}
		
		gpackcnt = 0;
	}
	
	
	private henchiepack_s[] henchStates = null;
	private int hpackcnt = 0;
	private float lastHenchieTime = 0f;
	
	/// <summary>
	/// Queues a henchman snapshot when any value it sends changes, and at least once every five
	/// seconds even when nothing changed. LateUpdate calls it with StoreMainPlayerState on each
	/// recording tick.
	/// </summary>
	private void storeHenchieInfo()
	{
		// not valid game loop
		if ((ixlenia == null) || (ks == null)) return;
		if (ks.getHenchman() == null) return;
		
		// get henchie
		Transform hench = ks.getHenchman().transform;		
		IxleniaAttack ka = ks.getHenchKA();
		AIIxleniaShade ai = (AIIxleniaShade)hench.GetComponent(typeof(AIIxleniaShade));
		int netStrike = ks.getHenchKA().getNetStrike();
		
		if (henchStates == null)
		{
			henchStates = new henchiepack_s[20];
		}
		
		if ((lastHenchieTime < Time.time) ||
		    (henchStates[0].pos != hench.position) ||
		    (henchStates[0].dpos != ai.getNetDest()) ||
		    (henchStates[0].mtype != ks.henchMan.name) ||
		    (henchStates[0].henchieAttack != ks.getHenchieAttack()) ||
		    (henchStates[0].health != ka.getHealthPercent()) ||
		    (henchStates[0].netStrike != netStrike))
		{
			lastHenchieTime = Time.time + 5f;
			
			// Same shift-register push as the other queues, capped at 20.
			hpackcnt = Mathf.Min(hpackcnt + 1, henchStates.Length);
			for (int i = hpackcnt - 1; i > 0; i--)
			{
				henchStates[i] = henchStates[i - 1]; 
			}
			
			if (hpackcnt == 1)
			{
				henchStates[1] = henchStates[0];
			}
			
			henchStates[0].pos = hench.position;
			henchStates[0].dpos = ai.getNetDest();
			henchStates[0].mtype = ks.henchMan.name;
			henchStates[0].ptype = "hench";
			henchStates[0].henchieAttack = ks.getHenchieAttack();
			henchStates[0].health = ka.getHealthPercent();
			henchStates[0].netStrike = netStrike;
		}
	}
	
	/// <summary>
	/// Sends queued henchman snapshots oldest first as
	/// hench|model|attack|health|x|y|z|destx|desty|destz|strike, with the attack flag as 1 or 0,
	/// and returns whether anything was sent. On the receiving side DoClientPacket uses the attack
	/// flag as the weapon state and the strike to trigger attacks.
	/// </summary>
	private bool sendHenchieInfo()
	{
		bool changed = false;
		
		// reverse send order for faster client grabs!
		int idx = hpackcnt;
		for (int i = 0; i < hpackcnt; i++)
		{
			idx--;
			if (idx < 0)
			{
				idx = 0;
			}
			
			string toNetHStr = henchStates[idx].ptype + "|" +
							   henchStates[idx].mtype + "|";
			if (henchStates[idx].henchieAttack)
				toNetHStr += "1|";
			else
				toNetHStr += "0|";
			toNetHStr += henchStates[idx].health + "|";
			toNetHStr += henchStates[idx].pos.x + "|";
			toNetHStr += henchStates[idx].pos.y + "|";
			toNetHStr += henchStates[idx].pos.z + "|";
			toNetHStr += henchStates[idx].dpos.x + "|";
			toNetHStr += henchStates[idx].dpos.y + "|";
			toNetHStr += henchStates[idx].dpos.z + "|";
			toNetHStr += henchStates[idx].netStrike;

			net.gt2StoreClient(i, myUID, instance_id, toNetHStr);
			changed = true;
			
			if (idx == 0) break;
		}
		
		if (changed)
		{
			net.gt2SendInfo();
		}
		
		hpackcnt = 0;
		return changed;
	}
	
	private float lastTeamIDTime = 0f;
	
    /// <summary>
    /// Every five seconds sends teamID|id. Between those sends it sends "None" when there is no
    /// henchman and nothing at all when there is one.
    /// </summary>
    private void sendClientInfo()
    {
        string toNetCStr = "None";

		// don't force an update for all clients, every frame!
		// teamID doesn't change very often!
		if (lastTeamIDTime < Time.time)
		{
        	toNetCStr = "teamID|" + ka.getTeamID();
			lastTeamIDTime = Time.time + 5f;
		}
		else
        if ((ks) && (ks.getHenchman()))
        {
            return;
        }
        
        net.gt2StoreClient(0, myUID, instance_id, toNetCStr);
        net.gt2SendInfo();
    }
	
	private ArrayList netMobs = null;
	
	/// <summary>
	/// Builds
	/// mob|model|netID|weapon|health|x|y|z|navx|navy|navz|targetKind|targetUID|attacking|spawnerIdx
	/// for tracked actor i, or an empty string when i is out of range. targetKind is me, henchie,
	/// other (with a remote player's uid) or none|0. A mob with no target, or with any target while
	/// no remote players exist, is reported as me with myUID. With the sequence field added in
	/// front, the receiver sees 16 fields.
	/// </summary>
	private string createMobPacket(Vector3 mobPos, Vector3 mobNTPos, float health, int i)
	{
		string toNetCStr = "";
		if (i < pt.getActorCount())
		{
			toNetCStr = "mob|" + pt.getActorMType(i) + "|" + pt.getActorAISNetID(i) + "|";
			
			if (pt.getActorKA(i).IsWeaponMounted())
				toNetCStr += "1|";
			else
				toNetCStr += "0|";
				
			toNetCStr += health + "|";
			toNetCStr += mobPos.x + "|";
			toNetCStr += mobPos.y + "|";
			toNetCStr += mobPos.z + "|";
			toNetCStr += mobNTPos.x + "|";
			toNetCStr += mobNTPos.y + "|";
			toNetCStr += mobNTPos.z + "|";
			if (pt.getActorAISTarget(i)) // might have timed out
			{
				GameObject targetGO = pt.getActorAISTarget(i);
				if (targetGO == ks.getCurrentIxlenia(0))
				{
					toNetCStr += "me|";
					toNetCStr += myUID;
				}
				else
				if (targetGO == ks.getHenchman())
				{
					toNetCStr += "henchie|";
					toNetCStr += myUID;
				}
				else
				if (networkPlayers != null)
				{
					bool foundt = false;
					for (int j = 0; j < networkPlayers.Length; j++)
					{
						if (networkPlayers[j].go == targetGO)
						{
							toNetCStr += "other|";
							toNetCStr += networkPlayers[j].uid;
							foundt = true;
							break;
						}
					}
					if (!foundt)
					{
						toNetCStr += "none|0";
					}
				}
				else
				{
					toNetCStr += "me|";
					toNetCStr += myUID;
				}
			}
			else
			{
				toNetCStr += "me|";
				toNetCStr += myUID;
			}
		
			if (pt.getActorAISAttacking(i))
			{
				toNetCStr += "|1";
			}
			else
			{
				toNetCStr += "|0";
			}
			
			toNetCStr += ("|" + pt.getActorAISMobIDX(i));
		}
		
		return toNetCStr;
	}

	// uses client side controller for this!
	private float lastSendMobInfo = 0f;
	/// <summary>
	/// At most every two seconds, sends one packet per locally driven mob. Mobs driven by other
	/// clients and mobs reported at the zero vector are skipped.
	/// </summary>
	private void sendMobInfo()
	{
		// limit sendMobInfo
		if (lastSendMobInfo >= Time.time) return;
		lastSendMobInfo = Time.time + 2f;
		
		bool changed = false;
		
		int amt = pt.getActorCount();
	
		int j = 0;
		for (int i = 0; i < amt; i++)
		{
			Vector3 mobPos = pt.getActorPos(ka.getTeamID(), i, false);
			if (mobPos == Vector3.zero) continue;
			if (pt.IsNetMob(i)) continue;

			Vector3 mobNTPos = pt.getActorAISNTPos(i);
			
			string toNetCStr = createMobPacket(mobPos, mobNTPos, pt.getActorKA(i).getHealthPercent(), i);

			if (toNetCStr.Length == 0) continue;
			
			net.gt2StoreClient(j, myUID, instance_id, toNetCStr);
			changed = true;
			
			j++;
		}
		
		if (changed)
		{
			net.gt2SendInfo();
		}
	}

	/// <summary>
	/// Reports a mob's death. A local mob is sent with health -1. A mob owned by another client
	/// gets a damage message through MobDamageCP, and DoMobDamage reads a string of this form as
	/// damage -1 of type 3, which it treats as bleed.
	/// </summary>
	public void sendMobDeath(AIIxleniaShade ais)
	{
		if (ais == null) return;
		
		bool changed = false;
		int amt = pt.getActorCount();
		int j = 0;
		Vector3 mobPos = ais.gameObject.transform.position;
		for (int i = 0; i < amt; i++)
		{
			if (ais.getNetID() != pt.getActorAISNetID(i))
				continue;
			
			if (!pt.IsNetMob(i))
			{
				Vector3 mobNTPos = pt.getActorAISNTPos(i);
				string toNetCStr = createMobPacket(mobPos, mobNTPos, -1, i);
				net.gt2StoreClient(j, myUID, instance_id, toNetCStr);
				changed = true;
				j++;
			}
			else
			{
				string toNetCStr = "-1!3!1";
				MobDamageCP(toNetCStr, ais.gameObject);
			}
			
			break;
		}
		
		if (changed)
		{
			net.gt2SendInfo();
		}
	}
	
	/// <summary>
	/// A value above -1 opens an invite window in OnGUI. With inviteMsg empty it asks whether to
	/// invite that player; otherwise it shows the message received.
	/// </summary>
	private int inviteNetUID = -1;
	private string inviteMsg = null;
	private KE_GPTYPE inviteMsgType = KE_GPTYPE.MAX;
	
	/// <summary>
	/// Handles client packets of the form fromUID&amp;seq|kind|... A packet is skipped when its
	/// sequence is among the last 20 seen from that sender or when the sender is unknown, and a
	/// line without '&amp;' ends the scan. Kinds: hench spawns or steers the sender's henchman,
	/// teamID sets the sender's team, mob creates or updates a mob the sender drives, goTheatre,
	/// lvTheatre and delSpawner act on local spawners, and mobDamage damages local mobs.
	/// </summary>
	private void DoClientPacket(string[] inStr)
	{	
		if (inStr != null)
		if (networkPlayers != null)
		{
			for (int i = 1; i < inStr.Length; i++)
			{
				string[] a = inStr[i].Split('&');
				if ((a == null) || (a.Length < 2)) break;
				
				int fromUID = int.Parse(a[0]);
				
				a = a[1].Split('|');
				
				// skip client packets already received
				int seq = int.Parse(a[0]);
				int j = -1;
				for (int k = 0; k < networkPlayers.Length; k++)
				{
					if (networkPlayers[k].uid == fromUID)
					{
						if (networkPlayers[k].seqClientAL.IndexOf(seq) == -1)
						{
							networkPlayers[k].seqClientAL.Add(seq);
							j = k;
						}
						else
						{
							j = -1;
						}
						
						if (networkPlayers[k].seqClientAL.Count > 20)
						{
							networkPlayers[k].seqClientAL.RemoveAt(0);
						}
						break;
					}
				}

				if (j > -1)
				{
					if (a[1].Equals("hench"))
					{
						// The henchman is created once the sender's model exists, at the reported
						// position, facing the same way and given the sender's team.
						if ((networkPlayers[j].go) && 
						    (networkPlayers[j].henchie == null))
						{
							Vector3 henchP = new Vector3();
							henchP.x = float.Parse(a[5]);
							henchP.y = float.Parse(a[6]);
							henchP.z = float.Parse(a[7]);
							networkPlayers[j].henchie = (GameObject)Instantiate((GameObject)ks.LoadResource("_henchies", a[2], typeof(GameObject)), 
							                                               henchP,
							                                               networkPlayers[j].go.transform.rotation);
							IxleniaAttack henchKA = (IxleniaAttack)networkPlayers[j].henchie.GetComponent(typeof(IxleniaAttack));
							henchKA.setTeamID(networkPlayers[j].teamID);
							networkPlayers[j].henchieTeamID = networkPlayers[j].teamID;
							henchKA.setIsNetHenchie(true);
							
							KWASAnimate kwas_anim = (KWASAnimate)networkPlayers[j].henchie.GetComponent(typeof(KWASAnimate));
							if (kwas_anim)
							{
								kwas_anim.useDelay = false;
							}
						}
						
						// While the sender plays as its henchman, snapshots drive it, so these AI
						// updates are skipped.
						if ((networkPlayers[j].henchie) && (!networkPlayers[j].state[0].isHenchie))
						{
							Vector3 henchP = new Vector3();
							henchP.x = float.Parse(a[5]);
							henchP.y = float.Parse(a[6]);
							henchP.z = float.Parse(a[7]);
							Vector3 dest = new Vector3();
							dest.x = float.Parse(a[8]);
							dest.y = float.Parse(a[9]);
							dest.z = float.Parse(a[10]);
							int netStrike = int.Parse(a[11]);
							
							AIIxleniaShade ai = (AIIxleniaShade)networkPlayers[j].henchie.GetComponent(typeof(AIIxleniaShade));
							ai.useAIPaths = false;
							ai.setOutOfRange();
							ai.setTarget(networkPlayers[j].go.transform, false);
							ai.setNetDest(dest);
							ai.setCurrentNetPos(henchP);
							
							// update teamID if is different
							if (networkPlayers[j].henchieTeamID != networkPlayers[j].teamID)
							{
								IxleniaAttack ka = (IxleniaAttack)networkPlayers[j].henchie.GetComponent(typeof(IxleniaAttack));
								ka.setTeamID(networkPlayers[j].teamID);
								networkPlayers[j].henchieTeamID = networkPlayers[j].teamID;
							}
							
							// handle weapon state
							IxleniaControls kc = (IxleniaControls)networkPlayers[j].henchie.GetComponent(typeof(IxleniaControls));
							if (a[3] == "1")
							{
								if (!kc.IsWeaponMounted())
								{
									kc.toggle_Weapon();
								}
							}
							else
							if (kc.IsWeaponMounted())
							{
								kc.toggle_Weapon();
							}
							
							// handle attack
							if ((netStrike > 0) && 
							    (networkPlayers[j].lastHenchieNetStrike != netStrike))
							{
								IxleniaAttack henchie_attack = (IxleniaAttack)networkPlayers[j].henchie.GetComponent(typeof(IxleniaAttack));
								henchie_attack.setEnemyFire(true);
								henchie_attack.setEnemyStrike(netStrike - 1);
								networkPlayers[j].lastHenchieNetStrike = netStrike;
							}
							else
							if (netStrike == 0)
							{
								IxleniaAttack henchie_attack = (IxleniaAttack)networkPlayers[j].henchie.GetComponent(typeof(IxleniaAttack));
								henchie_attack.setEnemyFire(false);
								networkPlayers[j].lastHenchieNetStrike = 0;
							}
						}
					}
					else
                    if (a[1].Equals("teamID"))
                    {
                        networkPlayers[j].teamID = int.Parse(a[2]);
                        if (networkPlayers[j].go)
                        {
                            IxleniaAttack kat = (IxleniaAttack)networkPlayers[j].go.GetComponent(typeof(IxleniaAttack));
                            kat.setTeamID(networkPlayers[j].teamID);
                        }
                    }
                    else
                    if (a[1].Equals("mob"))
                    {
						// A mob packet needs all 16 fields, counting the sequence.
						if (a.Length < 16) continue;
						
                        if (netMobs == null)
                        {
                            netMobs = new ArrayList();
                        }

                        int nID = int.Parse(a[3]);
                        netMob_s nm = new netMob_s();
                        nm.go = null;
                        nm.ais = null;
                        nm.mtype = "";
                        nm.pos = Vector3.zero;
                        nm.dpos = Vector3.zero;
                        nm.health = 0;
                        int idx = -1;
                        for (int x = 0; x < netMobs.Count; x++)
                        {
                            nm = (netMob_s)netMobs[x];
                            if (nID == nm.ais.getNetID())
                            {
                                idx = x;
                                break;
                            }
                        }

                        // attempt to do create mob here!
                        if (idx == -1)
                        {
							// we don't have this mob in our game, create it from its spawner
							netMob_s newMob = new netMob_s();
                            Vector3 cPos = Vector3.zero;
                            cPos.x = float.Parse(a[6]);
                            cPos.y = float.Parse(a[7]);
                            cPos.z = float.Parse(a[8]);
							int nSpawnerIdx = int.Parse(a[15]);
							
							int nSpawners = pt.getSpawnerCount();
							for (int k = 0; k < nSpawners; k++)
							{
								AISpawner as1 = pt.getSpawnerKA(k);
								if ((as1) && (nSpawnerIdx == as1.getMobIDX()))
								{
									for (int l = 0; l < as1.spawnerTypes.Length; l++)
									{
										if ((as1.spawnerTypes[l].name.Equals(a[2])) && (as1.spawnerQty[l] > 0))
										{
											newMob.go = as1.createAI(l, cPos, Quaternion.identity);
											break;
										}
									}
									break;
								}
							}
							
							if (newMob.go)
							{
								newMob.mtype = a[2];
								newMob.ais = (AIIxleniaShade)newMob.go.GetComponent(typeof(AIIxleniaShade));
								newMob.ais.setNetID(nID);
								newMob.ais.setIsNetMob(true);
								idx = netMobs.Add(newMob);
							}
							nm = newMob;
                        }
						
						// store updated state
                        if (idx > -1)
                        {
                            nm.pos.x = float.Parse(a[6]);
                            nm.pos.y = float.Parse(a[7]);
                            nm.pos.z = float.Parse(a[8]);
                            nm.dpos.x = float.Parse(a[9]);
                            nm.dpos.y = float.Parse(a[10]);
                            nm.dpos.z = float.Parse(a[11]);
                            nm.health = float.Parse(a[5]);
							nm.ais.setNetHealth(nm.health, 0, nm.pos, false);
                            nm.ais.setNetMobDest(nm.pos, nm.dpos);
							
							if (a[4] == "1")
							{
								if (!nm.ais.IsWeaponMounted())
								{
									nm.ais.toggle_Weapon();
								}
							}
							else
							if (nm.ais.IsWeaponMounted())
							{
								nm.ais.toggle_Weapon();
							}
							
							if (a[14] == "1")
							{
								nm.ais.setNetEnemyFire(true);
							}
							else
							{
								nm.ais.setNetEnemyFire(false);
							}
							
							nm.ais.useAIPaths = false;
							
							int nTUID = int.Parse(a[13]);
							// A target uid equal to myUID means our character, or our henchman
							// when the kind is "henchie" and one exists.
							if (nTUID == myUID)
							{
								if ((a[12].Equals("henchie")) && (ks.getHenchman()))
								{
									nm.ais.setTarget(ks.getHenchman().transform, true);
								}
								else
								{
									nm.ais.setTarget(ks.getCurrentIxlenia(0).transform, true);
								}
							}
							else
							if (networkPlayers != null)
							{
								for (int k = 0; k < networkPlayers.Length; k++)
								{
									if (networkPlayers[k].uid == nTUID)
									{
										if (networkPlayers[k].go)
										{
											if ((a[12].Equals("henchie")) && (networkPlayers[k].henchie))
											{
												nm.ais.setTarget(networkPlayers[k].henchie.transform, true);
											}
											else
											{
												nm.ais.setTarget(networkPlayers[k].go.transform, true);
											}
										}
										
										break;
									}
								}
							}
						
						     netMobs[idx] = nm;
                        }
					}
					else
					if (a[1].Equals("goTheatre"))
					{
						int nIDX = int.Parse(a[2]);
						DoTheatre(nIDX, true, false);
					}
					else
					if (a[1].Equals("lvTheatre"))
					{
						int nIDX = int.Parse(a[2]);
						DoTheatre(nIDX, false, false);
					}
					else
					if (a[1].Equals("delSpawner"))
					{
						int nIDX = int.Parse(a[2]);
						DoTheatre(nIDX, false, true);
					}
					else
					if (a[1].Equals("mobDamage"))
					{
						// Damage is applied at the sender's model position, or at ours when the
						// sender has no model.
						Vector3 damagePos = ks.getCurrentIxlenia(0).transform.position;
						if (networkPlayers[j].go)
						{
							damagePos = networkPlayers[j].go.transform.position;
						}
						DoMobDamage(damagePos, int.Parse(a[2]), a[3]);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Prepares an invite for the remote player that owns go. Only a player on the same team is
	/// picked, and one who is already a group member clears the choice. A set inviteNetUID opens
	/// the send-invite window.
	/// </summary>
	public void inviteToGroup(GameObject go)
	{
		if ((go) && (networkPlayers != null))
		{
			if (networkPlayers.Length > 0)
			{
				for (int i = 0; i < networkPlayers.Length; i++)
				{
					if (networkPlayers[i].go == go)
					{
						// are we on the same team?
						if (networkPlayers[i].teamID == ka.getTeamID())
						{
							inviteNetUID = networkPlayers[i].uid;
						}
						break;
					}
				}
				
				// remove if already in group
				if (groupPlayers != null)
				{
					for (int i = 0; i < groupPlayers.Length; i++)
					{
						if (groupPlayers[i].actor.uid == inviteNetUID)
						{
							inviteNetUID = -1;
							break;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Creates three empty slots, marked by uid -1; an existing group is left as it is.
	/// </summary>
	private void initGroup()
	{
		if (groupPlayers == null)
		{
			groupPlayers = new group_s[3];
			for (int i = 0; i < groupPlayers.Length; i++)
			{
				groupPlayers[i] = new group_s();
				groupPlayers[i].actor.uid = -1;
			}
		}
	}
	
	/// <summary>
	/// Applies teamVal lines of '|'-separated uids. With no group, the first three uids fill the
	/// slots. With a group, the slots are rebuilt keeping only current members that appear in the
	/// list, packed to the front; a listed uid that has no slot is not added here. A line with no
	/// uids leaves the group unchanged.
	/// </summary>
	private void DoTeamValidate(string[] inStr)
	{
		if (inStr == null) return;
		
		// get team groups
		for (int i = 1; i < inStr.Length - 1; i++)
		{
			string[] bar = inStr[i].Split('|');
			ArrayList group = new ArrayList();
			
			for (int j = 0; j < bar.Length; j++)
			{
				if (bar[j].Length <= 0) continue;
				group.Add(int.Parse(bar[j]));
			}
			
			// hold on to old group!
			if (group.Count > 0)
			{
				if (groupPlayers == null)
				{
					initGroup();
					
					for (int j = 0; j < groupPlayers.Length; j++)
					{
						if (j >= group.Count) break;
						groupPlayers[j].actor.uid = (int)group[j];
					}
				}
				else
				{
					group_s[] newGroupPlayers = new group_s[groupPlayers.Length];
					
					// blank group
					int j = 0;
					for (int p = 0; p < groupPlayers.Length; p++)
					{
						newGroupPlayers[p] = new group_s();
						newGroupPlayers[p].actor.uid = -1;
					}
					
					// keep known group members
					for (int k = 0; k < group.Count; k++)
					{
						for (int kk = 0; kk < groupPlayers.Length; kk++)
						{
							if (groupPlayers[kk].actor.uid == (int)group[k])
							{
								newGroupPlayers[j++] = groupPlayers[kk];
								break;
							}
						}
					}
					groupPlayers = newGroupPlayers;
				}
			}
		}
	}
	
	/// <summary>
	/// Empties the slot holding uid, if any.
	/// </summary>
	private void clearGroup(int uid)
	{
		if (groupPlayers != null)
		{
			for (int i = 0; i < groupPlayers.Length; i++)
			{
				if (groupPlayers[i].actor.uid == uid)
				{
					groupPlayers[i] = new group_s();
					groupPlayers[i].actor.uid = -1;
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Adds a known remote player to the first free of the three slots. A player already in the
	/// group is ignored, and a full group sends a DINVITE saying so. It also delays the next team
	/// check by 15 seconds.
	/// </summary>
	private void joinGroup(int uid)
	{
		lastSendTeam = Time.time + 15.0f;
		
		if ((uid > -1) && (networkPlayers != null))
		{
			// find actor!
			int idx = 0;
			for (idx = 0; idx < networkPlayers.Length; idx++)
			{
				if (networkPlayers[idx].uid == uid) break;
			}
			
			if (idx < networkPlayers.Length)
			{
				// init group?!
				if (groupPlayers == null)
				{
					initGroup();
				}
				
				// in group already?
				for (int j = 0; j < groupPlayers.Length; j++)
				{
					if (groupPlayers[j].actor.uid == networkPlayers[idx].uid) return;
				}
				
				bool success = false;
				// add first open slot!
				for (int j = 0; j < groupPlayers.Length; j++)
				{
					if (groupPlayers[j].actor.uid == -1)
					{
						// store validated net player
						groupPlayers[j].actor = networkPlayers[idx];
						success = true;
						updateGroup(networkPlayers[idx]);
						break;
					}
				}
				
				// your group is full, dude!
				if (!success)
				{
					string s = "failed to join " + myname + " group is full.";
					sendGamePack((int)KE_GPTYPE.DINVITE, networkPlayers[idx].uid, s);
				}
			}
		}
	}
	
	private bool IsInGroup(int uid)
	{
		if (groupPlayers != null)
		for (int i = 0; i < groupPlayers.Length; i++)
		{
			if (groupPlayers[i].actor.uid == uid) return true;
		}
		return false;
	}
	
	/// <summary>
	/// Copies the latest entry into the member's slot, because slots hold struct copies, and caches
	/// the member's cameras once the model exists.
	/// </summary>
	private void updateGroup(actor_s netPlayer)
	{
		if (groupPlayers != null)
		for (int i = 0; i < groupPlayers.Length; i++)
		{
			if (groupPlayers[i].actor.uid == netPlayer.uid)
			{
				groupPlayers[i].actor = netPlayer;
				if (groupPlayers[i].actor.go)
				{
					if (groupPlayers[i].headCam == null)
					{
						groupPlayers[i].headCam = (Camera)groupPlayers[i].actor.go.GetComponentInChildren(typeof(Camera));
					}
					if (groupPlayers[i].ahc == null)
					{
						groupPlayers[i].ahc = (AvatarHudCam)groupPlayers[i].actor.go.GetComponentInChildren(typeof(AvatarHudCam));
					}
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// HUD indices start at 1 when we have a henchman and rise by one for each filled slot.
	/// </summary>
	public void drawGroupHud()
	{
		if ((groupPlayers != null) && (mo != null))
		{
			int j = 0;
			if (ks.getHenchman()) j = 1;
		
			for (int i = 0; i < groupPlayers.Length; i++)
			{
				if (groupPlayers[i].actor.uid == -1) continue;
				mo.drawHud_group(j, groupPlayers[i].headCam, groupPlayers[i].ahc, groupPlayers[i].actor.health, 
				                    groupPlayers[i].actor.mana, groupPlayers[i].actor.stam, 1f, groupPlayers[i].actor.level, i);
				j++;
			}
		}
	}
	
	private string statsStr = "";
	
	/// <summary>
	/// Fills a group member's stats. A member name different from the one shown sends REQSTATS and
	/// zeroes the fields. The RTNSTATS reply later arrives in statsStr and is read as twelve
	/// '['-separated ints: full health, Str, Dex, Int, Wis, Con, Lck, AC, AR, max mana, max stamina
	/// and attack hit points; statsStr is then cleared.
	/// </summary>
	public void getStats(int groupID, ref IxleniaSelect.groupStat_s groupStats)
	{
		if ((groupPlayers != null) && (groupID < groupPlayers.Length))
		{
			// check if we need to request stats!
			if (groupPlayers[groupID].actor.myname.Equals(groupStats.name) == false)
			{
				sendGamePack((int)KE_GPTYPE.REQSTATS, groupPlayers[groupID].actor.uid, "");
				
				groupStats.name = groupPlayers[groupID].actor.myname;
				groupStats.Level = groupPlayers[groupID].actor.level;
				groupStats.Str = groupStats.Dex = groupStats.Int = 0;
				groupStats.Wis = groupStats.Con = groupStats.Lck = 0;
				groupStats.AC = groupStats.AR = 0;
				groupStats.maxMana = groupStats.maxStam = 0;
				groupStats.attackHitPoints = 0;
			}
			else
			if (statsStr.Length > 1)
			{
				string[] sarray = statsStr.Split('[');
				if ((sarray != null) && (sarray.Length > 11))
				{
					groupStats.fullHealthPoints = int.Parse(sarray[0]);
					groupStats.Str = int.Parse(sarray[1]);
					groupStats.Dex = int.Parse(sarray[2]);
					groupStats.Int = int.Parse(sarray[3]);
					groupStats.Wis = int.Parse(sarray[4]);
					groupStats.Con = int.Parse(sarray[5]);
					groupStats.Lck = int.Parse(sarray[6]);
					groupStats.AC = int.Parse(sarray[7]);
					groupStats.AR = int.Parse(sarray[8]);
					groupStats.maxMana = int.Parse(sarray[9]);
					groupStats.maxStam = int.Parse(sarray[10]);
					groupStats.attackHitPoints = int.Parse(sarray[11]);
					statsStr = "";
				}
			}
		}
	}
	
	/// <summary>
	/// For SINVITE, yes joins the inviter's group, takes the inviter's name as worldCreator and
	/// answers with AINVITE, while no answers with DINVITE. Other types only show the message with
	/// a yes button. Any choice hides the window by resetting inviteNetUID and inviteMsg.
	/// </summary>
	private void IxleniaAcceptInviteWindow(Rect rpos, bool hasFocus)
	{		
		GUIStyle labelstyle = new GUIStyle();
		labelstyle.alignment = TextAnchor.MiddleCenter;
		labelstyle.font = mo.getFont(0);
		labelstyle.normal.textColor = Color.white;
		labelstyle.wordWrap = true;
		
		GUIStyle buttonstyle = new GUIStyle(mo.getGUISkinBox());
		buttonstyle.alignment = TextAnchor.MiddleCenter;
		buttonstyle.font = mo.getCurrentFont();

		Rect pos = new Rect(22, 32, rpos.width - 22, rpos.height - 128);
		GUI.Label(pos, inviteMsg, labelstyle);
		
		if (inviteMsgType == KE_GPTYPE.SINVITE)
		{
			// yes no!
			Rect pos3 = new Rect(64, rpos.height - 64, 64, 32);
			if (GUI.Button(pos3, ks.getYes(), buttonstyle))
			{
				joinGroup(inviteNetUID);
				
				string kname = getNetName(inviteNetUID);
				if (kname.Length > 0)
				{
					setWorldCreator(kname);
				}
				
				string s = myname + " has accepted.";
				sendGamePack((int)KE_GPTYPE.AINVITE, inviteNetUID, s);
				
				// hide
				inviteNetUID = -1;
				inviteMsg = "";
			}
			
			pos3.x = 192;
			if (GUI.Button(pos3, ks.getNo(), buttonstyle))
			{
				// send decline
				string s = myname + " has declined.";
				sendGamePack((int)KE_GPTYPE.DINVITE, inviteNetUID, s);
				
				// hide
				inviteNetUID = -1;
				inviteMsg = "";
			}
		}
		else
		{
			Rect pos3 = new Rect(rpos.width * 0.5f - 32, rpos.height - 64, 64, 32);
			if (GUI.Button(pos3, ks.getYes(), buttonstyle))
			{
				// hide
				inviteNetUID = -1;
				inviteMsg = "";
			}
		}
	}
	
	/// <summary>
	/// Name of a remote player by uid; "" when no entry has that uid.
	/// </summary>
	private string getNetName(int uid)
	{
		for (int i = 0; i < networkPlayers.Length; i++)
		{
			if (networkPlayers[i].uid == uid)
			{
				return networkPlayers[i].myname;
			}
		}
		return "";
	}
	
	/// <summary>
	/// Asks whether to invite inviteNetUID; yes sends SINVITE, and both buttons close the window.
	/// </summary>
	private void IxleniaSendInviteWindow(Rect rpos, bool hasFocus)
	{
		if ((inviteNetUID > -1) && (networkPlayers != null))
		{
			int idx = 0;
			for (int k = 0; k < networkPlayers.Length; k++)
			{
				if (networkPlayers[k].uid == inviteNetUID)
				{
					idx = k;
					break;
				}
			}
			
			GUIStyle labelstyle = new GUIStyle();
			labelstyle.alignment = TextAnchor.MiddleCenter;
			labelstyle.font = mo.getFont(0);
			labelstyle.normal.textColor = Color.white;
			labelstyle.wordWrap = true;
			
			GUIStyle buttonstyle = new GUIStyle(mo.getGUISkinBox());
			buttonstyle.alignment = TextAnchor.MiddleCenter;
			buttonstyle.font = mo.getCurrentFont();
			
			string s = "Do you wish to invite " + networkPlayers[idx].myname + "?";
			Rect pos = new Rect(22, 32, rpos.width - 22, rpos.height - 128);
			GUI.Label(pos, s, labelstyle);
			
			// yes no!
			Rect pos3 = new Rect(64, rpos.height - 64, 64, 32);
			if (GUI.Button(pos3, ks.getYes(),  buttonstyle))
			{
				sendInvite(inviteNetUID);
				inviteNetUID = -1;
			}
			
			pos3.x = 192;
			if (GUI.Button(pos3, ks.getNo(), buttonstyle))
			{
				inviteNetUID = -1;
			}
		}
	}
	
	private void sendInvite(int uid)
	{
		if (uid > -1)
		{
			string s = "Do you wish to group with " + myname + "?";
			sendGamePack((int)KE_GPTYPE.SINVITE, uid, s);
		}
	}
	
	/// <summary>
	/// Prepares the level name used for auth after a level load, then waits for the level in
	/// onHTTPLoadLevel; the object survives scene loads. adobe_inside gets !nick and LOL; a private
	/// world gets [creator and FRIENDLY becomes SOLO; other maps that are not open world get
	/// [creator and FRIENDLY becomes COOP; open world stays FRIENDLY. Example: "forest" outside a
	/// private world maps to LOL, so it becomes "forest[" plus the creator's nick, with COOP.
	/// </summary>
	public void httpSetLevelName(string inLevelName)
	{
        if (inLoad) return;
        inLoad = true;

		DontDestroyOnLoad(this);	
		levelName = inLevelName;
		
		if (ks  == null)
		{
			ks =(IxleniaSelect) GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		}
		
		if ((username == null) || (username.Length == 0))
		{
			System.Text.StringBuilder uName = new System.Text.StringBuilder(1024);
			System.Text.StringBuilder uPass = new System.Text.StringBuilder(1024);
			bool good = getUserNamePasswd(uName, uPass);
			if (good)
			{
				username = uName.ToString();
                if (worldCreator == null || worldCreator.Length == 0)
                {
                    worldCreator = ks.getGSUniqueNick();
                }
				passwd = uPass.ToString();
			}
		}
		
		bool noSetType = false;
		// special case for the player's own home level
		if (levelName.Equals("adobe_inside"))
		{
			levelName += "!" + ks.getGSUniqueNick();
			myMapType = GameBoard.MAPTYPES.LOL;
			noSetType = true;
		}

		if (!noSetType)
		{
			if (!inPrivateWorld)
			{
				myModeType = GameBoard.MODETYPES.FRIENDLY;
			}
			myMapType = getMapType(inLevelName);
			
			if (inPrivateWorld)
			{
				levelName += "[" + worldCreator;
				if (myModeType == GameBoard.MODETYPES.FRIENDLY)
				{
					myModeType = GameBoard.MODETYPES.SOLO;
				}
			}
			else
			// regular server game type
			{
				if (myMapType != GameBoard.MAPTYPES.OPENWORLD)
				{
					levelName += "[" + worldCreator;
				}
				if ((myMapType != GameBoard.MAPTYPES.OPENWORLD) && (myModeType == GameBoard.MODETYPES.FRIENDLY))
				{
					myModeType = GameBoard.MODETYPES.COOP;
				}
				else
				if (myMapType == GameBoard.MAPTYPES.OPENWORLD)
				{
					myModeType = GameBoard.MODETYPES.FRIENDLY;
				}
			}
		}
		
		badlogin = false;
		
		firstTime = true;
		
		StartCoroutine(onHTTPLoadLevel());
	}
	
	// if this net game isn't ours reset to default type
	public void resetWorldCreator()
	{
		worldCreator = ks.getGSUniqueNick();
	}
	
	/// <summary>
	/// Names shorter than two characters are ignored.
	/// </summary>
	public void setWorldCreator(string inStr)
	{
		if ((inStr != null) && (inStr.Length > 1))
		{
			worldCreator = inStr;
		}
	}
	
	/// <summary>
	/// A name containing Theatre gives BT and one containing _LOD gives LOD. Next, a private world
	/// or a mode other than FRIENDLY gives LOL, then a fixed list of names gives LOL, and
	/// everything else is OPENWORLD. Because of this order, a theatre level stays BT even in a
	/// private world.
	/// </summary>
	private GameBoard.MAPTYPES getMapType(string inLevelToLoad)
	{
		GameBoard.MAPTYPES inMap = GameBoard.MAPTYPES.OPENWORLD;
		
		if (inLevelToLoad.IndexOf("Theatre") > -1)
		{
			inMap = GameBoard.MAPTYPES.BT;
		}
		else
		if (inLevelToLoad.IndexOf("_LOD") > -1)
		{
			inMap = GameBoard.MAPTYPES.LOD;
		}
		else
		if ((inPrivateWorld) || (myModeType != GameBoard.MODETYPES.FRIENDLY))
		{
			inMap = GameBoard.MAPTYPES.LOL;
		}
		else
		if (inLevelToLoad.Equals("acadamy"))
		{
			inMap = GameBoard.MAPTYPES.LOL;
		}
		else
		if (inLevelToLoad.Equals("adobe_inside"))
		{
			inMap = GameBoard.MAPTYPES.LOL;
		}
		else
		if (inLevelToLoad.Equals("acadamy_flooded"))
		{
			inMap = GameBoard.MAPTYPES.LOL;
		}
		else
		if (inLevelToLoad.Equals("forest"))
		{
			inMap = GameBoard.MAPTYPES.LOL;
		}
		else
		if (inLevelToLoad.Equals("graveyard"))
		{
			inMap = GameBoard.MAPTYPES.LOL;
		}
		else
		if (inLevelToLoad.Equals("kreation"))
		{
			inMap = GameBoard.MAPTYPES.LOL;
		}
		else
		if (inLevelToLoad.Equals("krystal_kavern"))
		{
			inMap = GameBoard.MAPTYPES.LOL;
		}
		else
		if (inLevelToLoad.Equals("krystal_kavern_flooded"))
		{
			inMap = GameBoard.MAPTYPES.LOL;
		}

		return inMap;
	}
	
	/// <summary>
	/// Waits 20 seconds first when GameServer2 is set. Then, after one frame, it checks once a
	/// second, up to 5000 times, for a _stuff object while this object and _PlayerSelect are
	/// active, and finally calls Init and releases the inLoad latch.
	/// </summary>
	private IEnumerator onHTTPLoadLevel()
	{	
		if (GameServer2 == true)
		for (int i = 0; i < 20; i++)
		{
			yield return new WaitForSeconds(1);
		}
		
		yield return null;	// the level loads at the end of this frame: its objects, not the old ones
		for (int i = 0; i < 5000; i++)
		{
			if ((UnityEngine.GameObject.Find("_stuff") == null) || (this.gameObject.active == false) ||
				(GameObject.Find("_PlayerSelect").active == false))
			{
	   			yield return new WaitForSeconds(1);
			}
			else
			{
				break;
			}
		}
		
		Init();
        inLoad = false;
	}
	
	/// <summary>
	/// Draws the connect window and lets it handle the mouse whenever mo exists.
	/// </summary>
	public void drawGUI()
	{
		bool mouseCaptured = false;

		if (mo != null)
		{		
			bool dum;
			ConnectWinRect = mo.drawWindowEX(1, out dum, ConnectWinRect, ConnectWindow, null, false, false);
			mouseCaptured = true;
		}
		
		if (mouseCaptured)
		{
			mo.handleMouse();
		}
	}

	public void showChatWin()
	{
		drawChatWin = true;
	}
	
	/// <summary>
	/// Records snapshots every interpolationRecordTime, then handles chat keys once per frame.
	/// Escape or a closed window drops chat focus and input capture; Enter focuses the chat field
	/// and sends; while the chat field has focus, IxleniaInput is told to ignore game keys.
	/// </summary>
	void LateUpdate()
	{
		if (lastRecordTime < Time.time)
		{
			lastRecordTime = Time.time + interpolationRecordTime;
			
			StoreMainPlayerState();
			storeHenchieInfo();
		}
		
		if (lastUpdateFrame != Time.frameCount)
		{
		    if (Input.GetKeyUp(KeyCode.Escape) || (drawChatWin == false))
			{
				drawChatWin = false;
				
				// make sure we don't have focus
				IxleniaInput.input.setIgnore(false);
				
				GUI.FocusControl("getUserName");
			}
			else
			if((Input.GetKeyUp(KeyCode.Return) || (Input.GetKeyUp(KeyCode.KeypadEnter))))
			{
				if (GUI.GetNameOfFocusedControl().Equals("kChat") == false)
				{
					GUI.FocusControl("kChat");
				}
				
				sendChat();
			}
			else
			if (GUI.GetNameOfFocusedControl().Equals("kChat"))
			{
				IxleniaInput.input.setIgnore(true);
                isChatWinFocus = true; // input was set to true, we were looking for this before it was reset
			}
		}
		lastUpdateFrame = Time.frameCount;
	}
	
    private bool noDraw = false;
    public void setNoDraw(bool inBool)
    {
        noDraw = inBool;
    }
	
	// draw login win
	void OnGUI()
	{
        if (noDraw) return;

		// draw login dialog
		if (getUserPass && mo != null)
		{
			Rect r = new Rect(UnityEngine.Screen.width * 0.5f - 176, UnityEngine.Screen.height * 0.5f - 64, 352, 196);
			bool dum = true;
			mo.drawWindowEX(0, out dum, r, IxleniaNameWindow, null, true, false);
			
			if (firstTime)
			{				
				GUI.FocusControl("getUserName");
				firstTime = false;
			}
			
			mo.handleMouse();
		}
		else
		// draw chat win
		if ((drawChatWin) && (getUserPass == false) && (mo != null))
		{
			Vector3 mPos = Input.mousePosition;
			mPos.y = Screen.height - mPos.y;
			
			// handle click!
			if (mo.isMouseOverButton(mPos, chatRect, null))
			{
				mo.handleMouse();
			}
			else
			if (Input.GetMouseButton(0))
			{
				IxleniaInput.input.setIgnore(false);
	            GUI.FocusControl("getUserName");
			}
			
			// The arrows step through tellList at most every 0.5 seconds. Down moves toward newer
			// entries and, once past 0, clears the text; up moves toward older entries and stops
			// at the last one.
			if ((tellList != null) && (tellListTimer < Time.time))
			{
			    if (Input.GetKeyUp(KeyCode.DownArrow))
				{
					tellListTimer = Time.time + 0.5f;
					if (tellListPos < 0)
					{
						tellListPos = 0;
						chatText = "";
					}
					else
					if (tellListPos < tellList.Length)
					{
						chatText = tellList[tellListPos];
					}
					tellListPos--;
				}
				else
				if (Input.GetKeyUp(KeyCode.UpArrow))
				{
					if (tellListPos < 0)
					{
						tellListPos = 0;
					}
					tellListTimer = Time.time + 0.5f;
					if (tellListPos > tellList.Length - 1)
					{
						tellListPos = tellList.Length - 1;
						chatText = tellList[tellListPos];
					}
					else
					if (tellListPos < tellList.Length)
					{
						chatText = tellList[tellListPos];
					}
					tellListPos++;
				}
			}
		}
		else
		// open win if closed
		if (drawChatWin == false)
		{
			if((Input.GetKeyUp(KeyCode.Return) || (Input.GetKeyUp(KeyCode.KeypadEnter))))
			{
				GUI.FocusControl("kChat");
				drawChatWin = true;
			}
		}
		
		// draw actual chat!
		if ((drawChatWin) && (getUserPass == false) && (mo != null))
		{
			chatRect = mo.drawWindowEX(0, out drawChatWin, chatRect, IxleniaChatWindow, null, true, true);
		}
		
		if ((inviteNetUID > -1) && (mo != null))
		{
			bool dum = true;
			Rect r = new Rect(UnityEngine.Screen.width * 0.5f - 176, UnityEngine.Screen.height * 0.5f - 64, 352, 196);
			if ((inviteMsg != null) && (inviteMsg.Length > 0))
			{
				mo.drawWindowEX(0, out dum, r, IxleniaAcceptInviteWindow, null, true, true);
			}
			else
			{
				mo.drawWindowEX(0, out dum, r, IxleniaSendInviteWindow, null, true, true);
			}
			// If drawWindowEX reports the window closed, the invite is cancelled.
			if (dum == false)
			{
				inviteNetUID = -1;
				inviteMsg = "";
			}
		}
		
		if (showWhoList)
		{
			Rect r = new Rect(UnityEngine.Screen.width * 0.5f - 208, UnityEngine.Screen.height * 0.5f - 256, 416, 512);
			mo.drawWindowEX(0, out showWhoList, r, drawWhoList, null, true, true);
		}
	}
	
	public bool IsChatWinOpen()
	{
		return drawChatWin;
	}
	
    private bool isChatWinFocus = false;
	/// <summary>
	/// Reports and clears the flag LateUpdate sets while the chat field has focus, so each focused
	/// frame is reported once.
	/// </summary>
	public bool chatWinFocus()
	{
        bool ret = isChatWinFocus;
        isChatWinFocus = false;
		return ret;
	}
	
	struct chattrack_s
	{
		public int uid;
		public int seq;
	}
	
	/// <summary>
	/// Ring of the last 100 sender and sequence pairs, used to drop repeated chat lines.
	/// </summary>
	chattrack_s[] chatTracker = null;
	int chatTrackPos = 0;
	
	/// <summary>
	/// Appends a line to the 100-line history, dropping the oldest line when it is full, and
	/// rebuilds chat. Lines from non-zero senders are checked against the ring of 100 uid and
	/// sequence pairs; local lines pass 0 to skip that check. From the tenth line on, the view
	/// scrolls to 3000 to show the bottom.
	/// </summary>
	private void addToChat(int tuid, int seq, string intxt)
	{
		if (chatHistory == null)
		{
			chatHistory = new string[100];
			chatTracker = new chattrack_s[100];
			chatHistPos = 0;
			chatTrackPos = 0;
			for (int i=0; i < chatHistory.Length; i++)
			{
				chatHistory[i] = "";
			}
		}
		
		// check for redundant packets!
		if (tuid != 0)
		{
			for (int i=0; i < chatTracker.Length; i++)
			{
				if ((chatTracker[i].uid == tuid) && (chatTracker[i].seq == seq))
				{
					return;
				}
			}
			
			chatTracker[chatTrackPos].uid = tuid;
			chatTracker[chatTrackPos].seq = seq;
			chatTrackPos++;
			if (chatTrackPos >= chatTracker.Length)
			{
				chatTrackPos = 0;
			}
		}
		
		if (chatHistPos >= chatHistory.Length)
		{
			chatHistPos = chatHistory.Length - 1;
			for (int i=0; i < chatHistory.Length - 1; i++)
			{
				chatHistory[i] = chatHistory[i + 1];
			}
		}
		
		chatHistory[chatHistPos] = intxt;
		
		chatHistPos++;
		
		if (chatHistPos > 9)
		{
			scrollPos1.y = 3000;
		}

		chat = "";
		for (int i=0; i < chatHistPos; i++)
		{
			chat += chatHistory[i] + "\n";
		}
	}
	
	/// <summary>
	/// Parses and sends the chat field. "/t" sends a private PCHAT, "/who" asks the server for the
	/// who list, and anything else is broadcast as OCHAT and echoed locally. For /t, the second
	/// word is split on '.' and parts 1 to 3 are joined as the uid, so x.12.34.5 gives 12345; fewer
	/// than four parts or non-digits throw the text away. The name shown comes from networkPlayers,
	/// or else the raw word in brackets.
	/// </summary>
	private void sendChat()
	{
		chatText = chatText.Replace("\n", "");
		if ((chatText == null) || (chatText.Length < 1))
		{
			return;
		}
		
		// MUST PARSE INPUT
		//
		// check for tell
		int testLen = 3;
		// Takes the first three characters, or one fewer than the length for short text, to test
		// for "/t "; failing that, it takes up to four characters to test for "/who". Example:
		// "/who" gives "/wh" first, then "/who".
		if (testLen >= chatText.Length)
		{
			testLen = (chatText.Length - 1);
		}
		string testTell = chatText.Substring(0, testLen);
		if (!(testTell.ToLower().Equals("/t ")))
		{
			testTell = chatText.Substring(0, Mathf.Min(4, chatText.Length));
		}
		if (testTell.ToLower().Equals("/t "))
		{
			// tell to player
			string[] sarray = chatText.Split(' ');
			string txt = "";
			for (int i = 2; i < sarray.Length; i++)
			{
				txt += sarray[i] + " ";
			}
			
			string[] barray = sarray[1].Split('.');
			int tuidcode;
			if ((barray.Length < 4) || !int.TryParse(barray[1] + barray[2] + barray[3], out tuidcode))
			{
				chatText = "";
				return;
			}
			// get username by UID
			string username2 = "(" + sarray[1] + ")";
			if (networkPlayers != null)
			for (int i = 0; i < networkPlayers.Length; i++)
			{
				if (networkPlayers[i].uid == tuidcode)
				{
					username2 = networkPlayers[i].myname;
					break;
				}
			}
			
			addToChat(0, 0, " -to- " + username2 + ": " + txt);
			chatText = " -from- " + myname + ": " + txt;
			
			sendGamePack((int)KE_GPTYPE.PCHAT, tuidcode, chatText);
			
			// add to tell list
			chatText = "/t " + sarray[1] + " ";
			
			if (tellList == null)
			{
				tellListPos = 0;
				tellList = new string[10];
				for (int i = 0; i < 10; i++)
				{
					tellList[i] = "";
				}
			}

			// shift down the list by 1
			for (int i = tellList.Length - 1; i > 0; i--)
			{
				tellList[i] = tellList[i - 1];
			}
			tellList[0] = chatText;
			tellListPos = 0;
		}
		else
		if (testTell.ToLower().Equals("/who"))
		{
			net.who(myUID, instance_id);
		}
		else
		{
			chatText = myname + ": " + chatText;
			sendGamePack((int)KE_GPTYPE.OCHAT, myUID, chatText);
			addToChat(0, 0, chatText);
		}
		
		chatText = "";
	}
	
	GameBoard myGameBoard = null;
	mobs myMob = null;
	
    public class myReverserClass : IComparer  
    {
		// sorts by ascending distance
        int IComparer.Compare( System.Object x, System.Object y )  
        {
			spawnDist_s sA = (spawnDist_s)x;
			spawnDist_s sB = (spawnDist_s)y;
            if (sA.dist == sB.dist) return 0;
			if (sA.dist > sB.dist) return 1;
			if (sA.dist < sB.dist) return -1;
			return 0;
        }
    }
	
	/// <summary>
	/// Distance and list index pair that sortNearest sorts.
	/// </summary>
	internal struct spawnDist_s
	{
		public float dist;
		public int id;
	}
	
	/// <summary>
	/// Draws the history in a scroll view and a 128-character field named kChat. '|', tabs and
	/// newlines are removed because receivers split packets on '|' and messages on newlines. The
	/// first time the window opens it adds a hint line.
	/// </summary>
	private void IxleniaChatWindow(Rect rpos, bool hasFocus)
	{
		Vector3 mPos = Input.mousePosition;
		mPos.y = Screen.height - mPos.y;

		GUIStyle labelstyle = new GUIStyle();
		labelstyle.normal.textColor = Color.white * 0.9f;
		labelstyle.font = mo.getCurrentFont();
		labelstyle.alignment = TextAnchor.UpperLeft;
		labelstyle.wordWrap = true;
		
		Rect pos = new Rect(22, 32, rpos.width - 46, rpos.height - 90);
		GUILayout.BeginArea(pos);
		scrollPos1 = GUILayout.BeginScrollView(scrollPos1);
		GUILayout.Label(chat, labelstyle);
		GUILayout.EndScrollView();
		GUILayout.EndArea();
		
		labelstyle = new GUIStyle(mo.getGUISkinBox());
		labelstyle.normal.textColor = Color.white;
		labelstyle.font = mo.getCurrentFont();
		labelstyle.alignment = TextAnchor.LowerLeft;
		labelstyle.wordWrap = true;
		GUI.SetNextControlName("kChat");
		chatText = GUI.TextField(new Rect(22, rpos.height - 48, rpos.width - 46, 32), chatText, 128, labelstyle);
		
		if (chatText.Length != lastChatLen)
		{
			lastChatLen = chatText.Length;
			chatText = chatText.Replace("|", "");
			chatText = chatText.Replace("\t", "");
			chatText = chatText.Replace("\n", "");
		}
		
		// first time text!
		if (firstTimeChatOpened)
		{
			addToChat(0, 0, "You can close the chat window by pressing escape or reopen the chat window at anytime by pressing Enter.");
			firstTimeChatOpened = false;
		}
	}
	
	/// <summary>
	/// Login form: the name is limited to 25 characters with '|', tabs and spaces removed, and the
	/// password is masked. Yes stores the pair natively and clears badlogin so FixedUpdate can
	/// authenticate. No leaves the form flagged, detaches this object from the selector and
	/// deactivates it. Game input is ignored while the form is up.
	/// </summary>
	private void IxleniaNameWindow(Rect rpos, bool hasFocus)
	{
		if ((mo != null) && (ks != null))
		{
			GUIStyle labelstyle = new GUIStyle();
			labelstyle.alignment = TextAnchor.MiddleCenter;
			labelstyle.font = mo.getCurrentFont();
			labelstyle.normal.textColor = Color.white;
			labelstyle.wordWrap = true;
			
			Rect pos = new Rect(18, 80, 80, 32);
			GUI.Label(pos, ks.getTxtPassword() + ":", labelstyle);
			
			pos = new Rect(18, 32, 80, 32);
			GUI.Label(pos, ks.getTxtName() + ":", labelstyle);
	
			pos.x += 80;
			pos.width = rpos.width - 122;
			pos.height = 32;
				
			labelstyle = new GUIStyle(mo.getGUISkinBox());
			labelstyle.alignment = TextAnchor.MiddleLeft;
			labelstyle.font = mo.getCurrentFont();
			labelstyle.normal.textColor = Color.white;
			labelstyle.wordWrap = true;
			
			GUI.SetNextControlName("getUserName");
			username = GUI.TextField(pos, username, 25, labelstyle);
				
			username = username.Replace("|", "");
			username = username.Replace("\t", "");
			username = username.Replace(" ", "");
				
			pos.y += 48;
			
			GUI.SetNextControlName("getUserPass");
			passwd = GUI.PasswordField(pos, passwd, '*', 25, labelstyle);
			
			pos.width = 64;
			pos.y = rpos.height - 64;
			pos.x = 64;
			pos.height = 32;
				
			// use clear style to keep background same
			labelstyle = new GUIStyle(mo.getGUISkinBox());
			labelstyle.alignment = TextAnchor.MiddleCenter;
			labelstyle.font = mo.getCurrentFont();
				
	        Rect bRect = pos;
	        bRect.x += rpos.x;
	        bRect.y += rpos.y;
	
	        Vector3 mPos = Input.mousePosition;
	        mPos.y = Screen.height - mPos.y;
			
	        if (mo.isMouseOverButton(mPos, bRect, null))
	        {
	            labelstyle.normal.textColor = Color.black;
	        }
	        else
			{
	            labelstyle.normal.textColor = Color.white;
	        }
			
	        labelstyle.wordWrap = true;
	
			// send network login info and refresh!
			if (GUI.Button(pos, ks.getYes(), labelstyle))
			{
				getUserPass = false;
				
				IxleniaInput.input.setIgnore(false);
				
				badlogin = false;
				
				saveUserPass(username, passwd);
			}
			else
			{
				IxleniaInput.input.setIgnore(true);
			}
			
			pos.x = 192;
			pos.height = 32;
			
	        bRect = pos;
	        bRect.x += rpos.x;
	        bRect.y += rpos.y;
	
	        if (mo.isMouseOverButton(mPos, bRect, null))
	        {
	            labelstyle.normal.textColor = Color.black;
	        }
	        else
			{
	            labelstyle.normal.textColor = Color.white;
	        }
			
			if (GUI.Button(pos, ks.getNo(), labelstyle))
			{
				getUserPass = true;
				firstTime = true;
				
	            IxleniaInput.input.setIgnore(false);
				ks.setHTTPMaster(null);
				gameObject.active = false;
			}
		}
	}
	
	/// <summary>
	/// Closes the login window, gives input back to the game and clears badlogin without storing
	/// credentials.
	/// </summary>
	public void startGame()
	{
		getUserPass = false;
		IxleniaInput.input.setIgnore(false);
		badlogin = false;
	}
		
	/// <summary>
	/// The dot count grows by one every 0.1 seconds and wraps from 15 back to 1.
	/// </summary>
	private void ConnectWindow(Rect rpos, bool hasFocus)
	{
		GUILayout.BeginArea(new Rect(64, 22, rpos.width - 32, rpos.height - 32));
		
		string s = "    Connected";
		
		if (connectDotTimer< Time.time)
		{
			connectDots++;
			connectDotTimer = Time.time + 0.1f;
			if (connectDots > 15)
			{
				connectDots = 1;
			}
		}
		for (int i = 0; i < connectDots; i++)
		{
			s += ".";
		}
		GUILayout.Label(s);
		GUILayout.Space(2);		
		GUILayout.Label(connectingInfo);
		GUILayout.EndArea();
	}
	
	/// <summary>
	/// Remembers the board so DoZones can answer it, then asks for zones of the given game type.
	/// </summary>
	public void gameBoardList(GameBoard requestBoard, int gametype)
	{
        if (requestBoard != null)
        {
            myGameBoard = requestBoard;

			net.zoneList(myUID, instance_id, gametype);
		}
	}

	/// <summary>
	/// Remembers the board so DoJoin can answer it.
	/// </summary>
	public void gameBoardJoin(GameBoard requestBoard, int gameID)
	{
        if (requestBoard != null)
        {
			myGameBoard = requestBoard;
			
			net.join(myUID, instance_id, gameID);
		}
	}
	
	/// <summary>
	/// Remembers the mob so DoMobControl can pass it the answer.
	/// </summary>
	public void mobRequestControl(mobs requestMob)
	{
        if (requestMob != null)
        {
            myMob = requestMob;

			net.mobControl(myUID, instance_id);
		}
	}
	
	private void DoMobControl(string[] inStr)
	{
        if (inStr != null)
        if (myMob != null)
		{
            myMob.controlResponse(inStr[1]);
        }
	}
	
	public struct netspawner_s
	{
		public int i;
		public string spawnerName;
		public Vector3 pos;
		public int n;
		public string spawnerType;
		public int spawnerQty;
	}
	
	/// <summary>
	/// Spawners queued by storeMobSpawners until sendMobSpawners; closeHTTP also clears it.
	/// </summary>
	private ArrayList spawnerAL = new ArrayList();
	
	public void storeMobSpawners(int i, string spawnerName, Vector3 spawnerPosition, 
	                             int n, string spawnerType, int spawnerQty)
	{
		netspawner_s ss = new netspawner_s();
		ss.i = i;
		ss.spawnerName = spawnerName;
		ss.pos = spawnerPosition;
		ss.n = n;
		ss.spawnerType = spawnerType;
		ss.spawnerQty = spawnerQty;
		
		spawnerAL.Add(ss);
	}
	
	float lastTheatreSend = 0;
	
	/// <summary>
	/// Sends each queued spawner in its own slot, using slot 0 of pos for its position, then
	/// flushes and clears the queue.
	/// </summary>
	public void sendMobSpawners()
	{
		if ((spawnerAL != null) && (spawnerAL.Count > 0))
		{
			for (int i = 0; i < spawnerAL.Count; i++)
			{
				netspawner_s ss = (netspawner_s)spawnerAL[i];
				pos[0] = ss.pos;
				net.storeMobs(i, myUID, instance_id, ss.i, ss.spawnerName, pos, ss.n, ss.spawnerType, ss.spawnerQty);
			}
			
			net.sendInfo();
			spawnerAL.Clear();
		}
	}
	
	public void getMobs(mobs requestMob)
	{
        if (requestMob != null)
        {
            myMob = requestMob;

			net.getMob(myUID, instance_id);
		}
	}
	
	private void DoGetMob(string[] inStr)
	{
        if (inStr != null)
        if (myMob != null)
		{
            myMob.getMobsData(inStr);
        }
	}
	
	/// <summary>
	/// Deletes the spawner on the server and leaves the theatre locally; negative indices are
	/// ignored.
	/// </summary>
	public void delSpawner(int mobIdx)
	{
		if (mobIdx > -1)
		{
			net.delMob(myUID, instance_id, mobIdx);
			ks.spawnTheatreExit();
		}
	}
	
	/// <summary>
	/// Tells other clients to leave the theatre of a local spawner; net spawners are not announced.
	/// </summary>
	public void resetTheatre(GameObject Spawner)
	{
		if (Spawner)
		{
			AISpawner aiSpawner = (AISpawner)Spawner.GetComponent(typeof(AISpawner));
			if ((aiSpawner) && (!aiSpawner.IsNetSpawner()))
			{
				string toNetCStr = "lvTheatre|" + aiSpawner.getMobIDX();
				net.gt2StoreClient(0, myUID, instance_id, toNetCStr);
				net.gt2SendInfo();
			}
		}
	}
	
	/// <summary>
	/// A packet of at least six fields, theatre|mobIdx|health|x|y|z, is applied only when no
	/// theatre is running: a matching spawner enters the net theatre if no spawner is set up, or a
	/// net spawner is moved and given the health. theatre|del|idx deletes the local spawner, or
	/// sends deltheatre when it is not found here.
	/// </summary>
	public void DoTheatrePacket(string packet)
	{
		if ((packet != null) && (packet.Length > 0))
		{
			string[] a = packet.Split('|');
			if ((a != null) && (a.Length > 5))
			{
				int mID = int.Parse(a[1]);
				float hp = float.Parse(a[2]);
				Vector3 mPos = new Vector3();
				mPos.x = float.Parse(a[3]);
				mPos.y = float.Parse(a[4]);
				mPos.z = float.Parse(a[5]);
				
				int spawnTotal = pt.getSpawnerCount();
				for (int i = 0; i < spawnTotal; i++)
				{
					AISpawner aEn = pt.getSpawnerKA(i);
					if ((aEn) && (aEn.getMobIDX() == mID))
					{
						if (!ks.IsTheatreInProgress())
						{
							if (!ks.IsSpawnerInTheatre())
							{
								aEn.goNetTheatre();
							}
							else
							if (aEn.IsNetSpawner())
							{
								aEn.gameObject.transform.position = mPos;
								aEn.setNetHealth(hp);
							}
						}
						
						break;
					}
				}
			}
			else
			if ((a != null) && (a.Length > 1) && (a[1].Equals("del")))
			{
				if (!DelTheatre(int.Parse(a[2])))
				{
					// if we weren't able to delete spawner locally - send change to net
					string toNetCStr = "deltheatre|" + instance_id + "|" + a[2];
					net.gt2Send(toNetCStr);
				}
			}
		}
	}
	
	/// <summary>
	/// Resets, destroys and announces the local spawner with this index; returns false when none
	/// matches.
	/// </summary>
	private bool DelTheatre(int mobIdx)
	{
		int spawnTotal = pt.getSpawnerCount();
		for (int i = 0; i < spawnTotal; i++)
		{
			AISpawner aEn = pt.getSpawnerKA(i);
			if ((aEn) && (aEn.getMobIDX() == mobIdx))
			{
				ks.resetBattleTheatre(aEn.gameObject);
				Destroy(aEn.gameObject);
				string toNetCStr = "deltheatre|" + instance_id + "|" + aEn.getMobIDX();
				net.gt2Send(toNetCStr);
				ks.spawnTheatreExit();
				
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// At most every two seconds, announces a local spawner's index, health and position.
	/// </summary>
	public void goToTheatre(GameObject Spawner)
	{
		if ((Spawner) && (lastTheatreSend < Time.time))
		{
			lastTheatreSend = Time.time + 2.0f;
			
			AISpawner aiSpawner = (AISpawner)Spawner.GetComponent(typeof(AISpawner));
			if ((aiSpawner) && (!aiSpawner.IsNetSpawner()))
			{
				Vector3 pos = aiSpawner.gameObject.transform.position;
				
				string toNetCStr = "theatre|" + instance_id + "|" + aiSpawner.getMobIDX() + "|" + aiSpawner.getHealthPercent() + "|" +
								   pos.x + "|" + pos.y + "|" + pos.z;

				net.gt2Send(toNetCStr);
			}
		}
	}
	
	/// <summary>
	/// Acts only on local spawners. Delete resets, destroys and announces; goTo sets up the
	/// theatre; otherwise the theatre is reset, and the spawner is destroyed and announced when it
	/// has no spawn and no quantity left.
	/// </summary>
	private void DoTheatre(int mobIdx, bool goTo, bool delSpawner)
	{
		int spawnTotal = pt.getSpawnerCount();
		for (int i = 0; i < spawnTotal; i++)
		{
			AISpawner aEn = pt.getSpawnerKA(i);
			if ((aEn) && (aEn.getMobIDX() == mobIdx))
			{
				if (!aEn.IsNetSpawner())
				{
					if (delSpawner)
					{
						ks.resetBattleTheatre(aEn.gameObject);
						Destroy(aEn.gameObject);
						string toNetCStr = "deltheatre|" + instance_id + "|" + aEn.getMobIDX();
				        net.gt2Send(toNetCStr);
					}
					else if (goTo)
					{
						ks.setupBattleTheatre(aEn.gameObject);
					}
					else
					{
						ks.resetBattleTheatre(aEn.gameObject);
						
						// delete if no more spawner counts!
						if (!aEn.hasSpawn() && !aEn.hasSpawnQty())
						{
							Destroy(aEn.gameObject);
							string toNetCStr = "deltheatre|" + instance_id + "|" + aEn.getMobIDX();
				        	net.gt2Send(toNetCStr);
						}
					}
				}
				
				break;
			}
		}
	}
	
	/// <summary>
	/// Sends damage aimed at a mob owned by another client to the network, tagged with its net id;
	/// mobs that are not net mobs are ignored here.
	/// </summary>
	public void MobDamageCP(string damage, GameObject target)
	{
		if ((target) && (damage != null) && (damage.Length > 0))
		{
			AIIxleniaShade ai = (AIIxleniaShade)target.GetComponent(typeof(AIIxleniaShade));
			if ((ai) && (ai.IsNetMob()))
			{
				int i = ai.getNetID();
				string toNetCStr = "mobDamage|" + i + "|" + damage;
				
				net.gt2StoreClient(0, myUID, instance_id, toNetCStr);
				net.gt2SendInfo();
			}
		}
	}
	
	/// <summary>
	/// Applies a damage!type string to every tracked actor with the net id, using pos as the
	/// source; type 3 makes it bleed.
	/// </summary>
	private void DoMobDamage(Vector3 pos, int netID, string sdamage)
	{
		if ((netID > -1) && (sdamage != null) && (sdamage.Length > 0))
		{
			string[] sarray = sdamage.Split('!');
			
			float damage = float.Parse(sarray[0]);
			int dType =  int.Parse(sarray[1]);
			
			int cnt = pt.getActorCount();
			for(int i = 0; i < cnt; i++)
			{
				if ((pt.getActorAISNetID(i) == netID) && (pt.getActorKA(i)))
				{
					// is bleed?
					bool bleed = false;
					if (dType == 3)
					{
						bleed = true;
					}
					
					pt.getActorKA(i).setNetHealth(damage, dType, pos, bleed);
				}
			}
		}
	}
}
