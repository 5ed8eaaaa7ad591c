using UnityEngine;
using System.Collections;

/// <summary>
/// updated:01/27/2012
/// 1. BattleTheatre music will be triggered by AISpawner, priorities: BossH, BossE, attackall/chaseband, Guardian, Bubbaloon, Limbo1/Limbo2
/// </summary>
public class mobs :MonoBehaviour {
	
	private int level = 1;
	public int MaxMobs = 7;
	public float maxSpawnerQty = 4;
	public bool isRoamingMobs = false;
	
	public AudioClip[] battleTheatreMusics;
	public GameObject levelMusicObj;
	public string battleTheatreName;
	public bool disableDrawDistance = false;

	//==== mark the Path of mobGroups
	public GameObject[] levelGroups;	// all the AI Spawner need to be under one of these groups, and 
	public int[] levelRange;			// individual mobGroup level range, and there could be more than one level range in a AISpawner group
	
	//==== limit the mobGroup instance to below list
	/// <summary>
	/// 02/27/2012
	/// 1. Added in script object(Script) to work with AISpawner script (AISpawner_05c.cs) to limit chaser & backfacing; there are other approaches,
	/// but this one is made for following purpose:
	/// 	a. less unity scene object on data transfer between client and server for mobs
	/// 	b. mobID should be generic across all type of AISpawner, but it still could be configured individually so that it does not have to override the mobSpawn (GameObject)
	///		c. mobLevelRange will allow iterative control without changing the original spawn object
	/// </summary>
	public GameObject[] mobSpawn;
	public int[] mobLevelRange;
	
	
	
	private drawDistance dd;
	private bool isMaster;
	
	private AudioClip currentClip;
	private float currentVolume = 1;
	private GameObject aiPickedObj;
	
	private httpMaster httpM;
	private IxleniaSelect ks;
	private ArrayList tmpList;
	
	
	/// <summary>
	/// 02/12/2012
	/// 1. added a struct to hold the levelGroup value
	/// </summary>
	private struct ais_s {
		/// <summary>
		/// Pairs a spawner with the levelRange value of its group.
		/// </summary>
		internal AISpawner ais;
		internal int levelGroup;
	}
	
	/// <summary>
	/// 01/05/2012 (3)
	/// 1. Start to calculate the mobs spawners based on players levels
	///		goal to have lower level mobs when player's level is low, and other way around
	///		this will be the path to have multiple pathways in the quest in the future
	/// </summary>
	private AISpawner[] choosen;
	private bool waitControlResponse = true;
	
	
	/// <summary>
	/// need to wait for the ai return their decided mobsII script, otherwise chosen array would be null
	/// </summary>
	/// <param name='inStr'>
	/// In string.
	/// </param>
	public void controlResponse(string inStr) {
		// Only the exact reply "accepted" makes this client the master. Any other reply, including
		// null, leads to getMobs.
		if (inStr != null && inStr.Equals("accepted")) {
			level=ks.getLevel(0);
			// Uses the same level tiers as the offline path in Start. For example, level 12 adds
			// 2, so the default 7 becomes 9. Each call adds to the current MaxMobs again.
			if (level > 20) {
				MaxMobs += 4;	// instansiate mass amount of mobGroup AIs
			}
			else if (level > 15) {
				MaxMobs += 3;
			}
			else if (level > 10) {
				MaxMobs += 2;
			}
			else if (level > 5) {
				MaxMobs += 1;
			}
			
			
			
			for (int i=0; i<tmpList.Count; i++) {
				AISpawner myAIS = (AISpawner)tmpList[i];
				myAIS.gameObject.SetActiveRecursively(true);
				myAIS.setIsNetSpawner(false);
			}
			
			chooseRandomGroups();
			//create mobSpawner list for both server and client
			for (int i=0; i<choosen.Length; i++) {
				// Empty slots are skipped, so mob indexes can have gaps but always match positions
				// in choosen.
				if (choosen[i] == null) continue;
				for (int j=0; j<choosen[i].spawnerTypes.Length; j++) {
					// Stores one record per spawner and type, in the field order that getMobsData
					// reads back.
					httpM.storeMobSpawners(i, choosen[i].gameObject.name, 
						choosen[i].gameObject.transform.position, j, choosen[i].spawnerTypes[j].name, choosen[i].spawnerQty[j]);
					
					// Runs once per type with the same i.
					choosen[i].setMobIDX(i);
				}
			}
			
			httpM.sendMobSpawners();
			isMaster = true;
			
		} else {
			isMaster = false;
		}
		waitControlResponse = false;
		
	}
	
	/// <summary>
	/// reply to httpM.getMobs when another client controls the mobs: "getMob|", then one line per spawner type as the master
	/// stored it, mobIdx|spawnerName|x|y|z|typeIdx|spawnerType|qty; those spawners wake up as net spawners
	/// </summary>
	public void getMobsData(string[] inStr) {
		ArrayList got = new ArrayList();
		// Index 0 holds the header. Lines with fewer than eight fields are ignored.
		for (int i=1; i<inStr.Length; i++) {
			string[] a = inStr[i].Split('|');
			if (a.Length < 8) continue;
			Vector3 pos = new Vector3(float.Parse(a[2]), float.Parse(a[3]), float.Parse(a[4]));
			for (int k=0; k<tmpList.Count; k++) {
				AISpawner myAIS = (AISpawner)tmpList[k];
				// A spawner matches by name and by lying within one unit of the sent position, so
				// same-named spawners in different places are told apart.
				if (myAIS == null || !myAIS.gameObject.name.Equals(a[1]) || (myAIS.gameObject.transform.position - pos).magnitude > 1) continue;
				myAIS.setMobIDX(int.Parse(a[0]));
				myAIS.spawnerQty[int.Parse(a[5])] = int.Parse(a[7]);
				// One line arrives per type, so the same spawner can match several times; it is
				// kept only once.
				if (!got.Contains(myAIS)) got.Add(myAIS);
				break;
			}
		}
		// Only matched spawners are woken; the rest stay inactive.
		choosen = new AISpawner[got.Count];
		for (int i=0; i<choosen.Length; i++) {
			choosen[i] = (AISpawner)got[i];
			choosen[i].gameObject.SetActiveRecursively(true);
			choosen[i].setupQty();
		}
	}
	
	IEnumerator requestControl() {
		if (httpM == null)
			httpM = (httpMaster)GameObject.Find("_httpObject").GetComponent(typeof(httpMaster));
		httpM.mobRequestControl(this); // <-- start API to notify server that this client is controlling the
		
		if (tmpList == null) tmpList = new ArrayList();
		else tmpList.Clear();
		int i;
		
		/// 02/12/2012
		///  2. set all active mobs off at this moment, to avoid double instantiate the spawners
		///	 incase spawners of some mobGroup are rendering, disabled the group first, and enable them after the control
		///	 we don't want to confuse spawners of same mobGroup
		
		bool[] levelGroupNewActive;
		levelGroupNewActive = new bool[levelGroups.Length];
		
		// GetComponentsInChildren(Type) finds only active components. Inactive groups are switched
		// on for the scan and remembered in levelGroupNewActive so they can be switched back.
		for (i=0; i<levelGroups.Length; i++) {
			if (levelGroups[i].active == true) levelGroupNewActive[i] = false;
			else {
				levelGroupNewActive[i] = true;
				levelGroups[i].SetActiveRecursively(true);
			}
		}
		
		for (i=0; i<levelGroups.Length; i++) {
			
			Component[] bic = levelGroups[i].GetComponentsInChildren(typeof(AISpawner));
			if (bic != null && bic.Length > 0) {
				for (int k=0; k<bic.Length; k++) {
					AISpawner tmpSpawner = (AISpawner)bic[k];
					// Each spawner stays inactive and marked as a net spawner until
					// controlResponse or getMobsData wakes it, so nothing spawns before ownership
					// is known.
					tmpSpawner.gameObject.SetActiveRecursively(false);
					tmpSpawner.setIsNetSpawner(true);
					tmpList.Add(tmpSpawner);
				}
			}// end of null checking
		}
		
		// SetActiveRecursively(true) on a group that was already active also wakes its spawners,
		// which is why every collected spawner is switched off again in the next loop.
		for (i=0; i<levelGroups.Length; i++) {
			if (levelGroupNewActive[i] == true) levelGroups[i].SetActiveRecursively(false);
			else levelGroups[i].SetActiveRecursively(true);
		}
		
		for (i=0; i<tmpList.Count; i++) {
			AISpawner tmpAIS = (AISpawner)tmpList[i];
			tmpAIS.gameObject.SetActiveRecursively(false);
		}
		
		
		waitControlResponse = true;	// <------- wait for server response
		// Polls every half second until controlResponse clears the flag. Disabling this component
		// also ends the wait.
		while (waitControlResponse && this.enabled)
			yield return new WaitForSeconds(0.5f);
	
		if (!isMaster)
			httpM.getMobs(this); // <------- wait for server response
		
		/// 02/12/2012
		/// 3. set levelGroup back
		///	incase they are change again later, not sure if this optimization will actually help so far...
		else {
			// Only the master restores group states here. Outside roaming mode, chooseRandomGroups
			// leaves every group active.
			for (i=0; i<levelGroups.Length; i++) {
				if (levelGroupNewActive[i] == true) levelGroups[i].SetActiveRecursively(false);
				else levelGroups[i].SetActiveRecursively(true);
			}
		}
		
		yield break;
	}

	IEnumerator Start () {
		dd = (drawDistance)GameObject.Find("Player_Camera").GetComponent(typeof(drawDistance));
		if (disableDrawDistance) {
			dd.enabled = false;
		}
		yield return new WaitForSeconds(2f);
		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
			
		if(battleTheatreName != null) {
			ks.loadBattleTheatre(battleTheatreName);
		}
		
		
		
		if ( ks.internetPlay ) {
			/// set each spawner level mobs to active
			StartCoroutine(requestControl());

		} else {
			level=ks.getLevel(0);
			if (level > 20) {
				MaxMobs += 4;	// instansiate mass amount of mobGroup AIs
			}
			else if (level > 15) {
				MaxMobs += 3;
			}
			else if (level > 10) {
				MaxMobs += 2;
			}
			else if (level > 5) {
				MaxMobs += 1;
			}
			
			chooseRandomGroups();
		}
		
		yield break;
	}// end of start

/// <summary>
/// 02/17/2012
/// 1. some mob sound generator was missing and this is created by some scripts, to resume after battle theatre is done
/// </summary>
	public void restoreClip(GameObject go) {
		
		// Only the spawner that started the battle music may restore it, or any caller when none
		// did.
		if (currentClip == null || levelMusicObj == null || (aiPickedObj != null && aiPickedObj != go) ) return;
		
		AudioSource aud = (AudioSource)levelMusicObj.GetComponent(typeof(AudioSource));
		aud.Stop();
		aud.clip = currentClip;
		aud.volume = currentVolume;
		aud.Play();
		currentClip = null;
		aiPickedObj = null;
	}
	

	/// <summary>
	/// 02/17/2012
	/// 1. some mob sound generator was missing and this is created by some scripts, to resume after battle theatre is done
	/// </summary>
	public void restoreClip() {
		
		// Leaves aiPickedObj as it is. Only restoreClip(GameObject) clears it, and
		// aiSpawnerPickMusic stays blocked until then.
		if (currentClip == null || levelMusicObj == null) return;
		
		AudioSource aud = (AudioSource)levelMusicObj.GetComponent(typeof(AudioSource));
		aud.Stop();
		aud.clip = currentClip;
		aud.volume = currentVolume;
		aud.Play();
		currentClip = null;
	}
	
	public void pickMusic() {
		
		if (battleTheatreMusics == null || battleTheatreMusics.Length == 0 || levelMusicObj == null) return;
		int totalClips = battleTheatreMusics.Length;
		// Random.value can return 1, giving totalClips, hence the clamp. With 3 clips, 1.0 becomes
		// index 2.
		int choose = (int)(totalClips * Random.value);
		if (choose >= totalClips) choose = totalClips-1;		// dont want to get upperlimit go too high
		
		AudioSource aud = (AudioSource)levelMusicObj.GetComponent(typeof(AudioSource));
		
		// The level track is saved only on the first switch, so a second battle track never
		// overwrites it.
		if (currentClip == null) {
			currentClip = aud.clip;
			currentVolume = aud.volume;
		}
		
		aud.volume = 0.9f;
		aud.Stop();
		aud.clip = battleTheatreMusics[choose];
		aud.Play();
	}//end of pickMusic

/// <summary>
/// 02/09/2012 final draft
/// 1. with efficiency in mind, utilize the boss part of battletheatre, boss theme will be triggered by the ai group that contains the boss
///	which would require a object for this mobs script to hold it's value.
/// 2. on client, boss troll portion will be triggered by AISpawner if boss is killed
/// </summary>
/// <param name='go'>
/// Go.
/// 
/// 01/27/2012
/// 1. new approach on music triggering, picking boss themes is at the mobs script level, but aispawner will return the gameObject that
/// triggers switchmusic
/// </param>
	public void aiSpawnerPickMusic(GameObject go) {
		// Returns while any battle track is playing or another spawner owns the music, so the save
		// below always runs.
		if (currentClip != null || levelMusicObj == null || aiPickedObj != null || battleTheatreMusics.Length == 0) return;
		int totalClips = battleTheatreMusics.Length;
		int choose = (int)(totalClips * Random.value);
		if (choose >= totalClips) choose = totalClips-1;		// dont want to get upperlimit go too high
		
		AudioSource aud = (AudioSource)levelMusicObj.GetComponent(typeof(AudioSource));
		
		if (currentClip == null) {
			currentClip = aud.clip;
			currentVolume = aud.volume;
		}
		
		aud.volume = 0.9f;
		aud.Stop();
		aud.clip = battleTheatreMusics[choose];
		aud.Play();
		aiPickedObj = go;
		
	}//end of aiSpawnerPickMusic
	
	private void chooseRandomGroups(){
		if (levelGroups == null || levelGroups.Length==0) return;
		
		/// <summary>
		/// 01/19/2012
		/// 1. with isRoamingMobs = true, it will hardset the levelCap based on level1 <--> maxLevel
		/// </summary>
		int i=0;
		// Roaming mode takes every spawner of every group, with no level filter, no MaxMobs cap
		// and no fillInQty.
		if (isRoamingMobs) {
			bool[] levelGroupNewActive;
			levelGroupNewActive = new bool[levelGroups.Length];
			
			for (int j=0; j<levelGroups.Length; j++) {
				if (levelGroups[j].active == true) levelGroupNewActive[j] = false;
				else levelGroupNewActive[j] = true;
				levelGroups[j].SetActiveRecursively(true);
			}
			
			// The counting pass and the filling pass scan the same active groups, so the array is
			// filled exactly.
			for (int j=0; j<levelGroups.Length; j++) {
				Component[] aispawners = levelGroups[j].GetComponentsInChildren(typeof(AISpawner));
				i += aispawners.Length;
			}
			
			choosen = new AISpawner[i];
			i=0;
			
			for (int j=0; j<levelGroups.Length; j++) {
				Component[] aispawners = levelGroups[j].GetComponentsInChildren(typeof(AISpawner));
				for (int k=0; k<aispawners.Length; k++) {
					choosen[i] = (AISpawner)aispawners[k];
					i++;
				}
			}
			
			for (int j=0; j<levelGroups.Length; j++) {
				if (levelGroupNewActive[j] == true) levelGroups[j].SetActiveRecursively(false);
			}
			return;
		}
		
		

		
		/// <summary>
		/// 01/19/2012
		/// 1. levelGroup check better not to use setActiveRecursively, so that we can turn-off the group and it's children, otherwise,
		/// levelGroups's AISpawners would always be demanding renderer
		/// </summary>
		
		for (i=0; i<levelGroups.Length; i++) {
			levelGroups[i].SetActiveRecursively(true);
		}

		
		/// <summary> 01/05/2012 (8)
		/// 1. Sometimes there are too much mobGroupss popping up, client could not even response to communication to the server
		///	the problem was on instantiating mobGroups in bulk (could be hundreds per instance), and I have seen a few situations that would require up to 50 mobGroup AIs
		///	to simply not collide with the player and they pop up individually looks lagging, so I needed a improvement to the way they pop
		///	I have added the "checkDistance" function, it will determine the distance between two selected AISpawners based on mobsII AISpawner object values
		///	and AISpawner will not overlap another existed
		/// </summary>
		
		
		
		/// 02/12/2012
		/// set Group# to the mobGroups and count AISpawner for later array initialize use
		/// set levelGroups to be ever-activeRecursively
		
		i = 0;
		
		ais_s[] tmpAIS = null;
		for (int j=0; j<levelGroups.Length; j++) {
			Component[] biai = levelGroups[j].GetComponentsInChildren(typeof(AISpawner));
			// The comparison is strict, so a group with range 5 is used only from level 6 on.
			// levelRange needs at least one entry per levelGroup.
			if (levelRange[j] < level) i+=biai.Length;
		}
		tmpAIS = new ais_s[i];
		i=0;
		for (int j=0; j<levelGroups.Length; j++) {
			Component[] biai = levelGroups[j].GetComponentsInChildren(typeof(AISpawner));
			for (int k=0; k<biai.Length; k++) {
				if (levelRange[j] < level) {
					tmpAIS[i].ais = (AISpawner)biai[k];
					tmpAIS[i].levelGroup = levelRange[j];
					i++;
				}
			}
		}
		
		// 02/12/2012
		// 1. could not hurt if MaxMobs is out of bounds, this will cause the choosen list to go beyond tmpais
		if (MaxMobs > tmpAIS.Length) MaxMobs = tmpAIS.Length;
		choosen = new AISpawner[MaxMobs];
		
		i=0;
		int counter = 0;
		for (int j=0; j < choosen.Length; j++) {
			
			float rValue = Random.value;
			int setIndex = (int)(tmpAIS.Length * rValue);
			// Random.value may be exactly 1.
			if (setIndex == tmpAIS.Length) setIndex = tmpAIS.Length-1; //0-slot
			
			if (tmpAIS[setIndex].ais == null) {
				// A rejected pick retries the same slot. The counter caps all attempts at
				// MaxMobs*2+1, so trailing slots can stay null.
				j--;
			}
			else if (!checkDistance(tmpAIS[setIndex].ais.gameObject.transform.position) ) { // spawner too close
				j--;
			}
			else {
				choosen[i] = tmpAIS[setIndex].ais;
				i++;
			}
			
			counter++;
			if (counter > MaxMobs*2) break;	// in case distance checking failed on all items, don't want to pile up more chosen values which would not even add up

		}// end of adding MaxMobs
		
		
		
		/// <summary>
		/// 01/19/2012
		/// 1. mobGroup def done, all spawners need to be removed
		/// </summary>		
		/// <summary>
		/// 01/19/2012 debug: make client mobGroup disabled along with it,
		/// otherwise, this will cause systemic ERROR, should have disabled client mobGroup earlier or what ever...
		/// </summary>
		
		for(i=0; i<levelGroups.Length; i++) {
			
			// Unchosen spawners in every group are destroyed, including those outside the level
			// range.
			Component[] bc = levelGroups[i].GetComponentsInChildren(typeof(AISpawner));
			if (bc == null) continue;
			
			foreach(AISpawner obj in bc) {
				if (obj == null) {
					continue;
				}
				
				if (IsChoosen(obj)) {
					continue;
				}
				
				Destroy(obj.gameObject);
				
			}// end of each spawner object
		}// end of foreaching levelGroups
		
		
		
		
		/// <summary>
		/// 01/11/2012 (1)
		/// 1. Add in Qty distribution onto the new spawners
		/// </summary>
		
		fillInQty();
	}// end of choose RandomMobs
	
	private void fillInQty() {
		for (int i=0; i<choosen.Length; i++) {
			if (choosen[i] == null || choosen[i].spawnerQty == null) continue;
			
			// spawnerTypes is read by the same index, so it must be at least as long as
			// spawnerQty.
			for (int j=0; j<choosen[i].spawnerQty.Length; j++) {
				// 02/28/2012
				// 1.addional level check through mobSpawn & mobLevelRange
				if (!validateLevel(choosen[i].spawnerTypes[j]))	
					choosen[i].spawnerQty[j]=0;
				else {
					/// <summary>
					/// 02/12/2012 (1)
					/// 1. spawnerQty to support AISpawner, it will interpret as ZERO value meaning not instantiate the prefab, which
					///	now relating to 0 spawner in current AISpawner instance, so should not include 0 quantity for spawner qty
					///	and mob group, but if spawner already decided to popup, then it has to at least 1 type of mobGroup inside, otherwise,
					///	the script will start to eat the player's resource like crazy, will not do it, add condition check instead
					///	on background prefelabs instant
					/// </summary>
					choosen[i].spawnerQty[j] = (int)(maxSpawnerQty * Random.value);
				
					// With maxSpawnerQty 4 the raw count is 0 to 4. A 0 becomes 1, or 2 above
					// level 15, so a chosen spawner always spawns something.
					if (choosen[i].spawnerQty[j] == 0) {
						
						if (level > 15) choosen[i].spawnerQty[j] = 2;
						else choosen[i].spawnerQty[j] = 1;
						
						
					}
				}
				
			} // end of assigning spawner mob qty

			// setupQty runs only after every type of this spawner has its count.
			choosen[i].setupQty();
		} // end of choosen spawner
	}//end of fillInQty
	
	/// <summary>
	/// The first mobSpawn entry equal to spawn decides, using the parallel mobLevelRange with a
	/// strict check. Prefabs that are not listed always pass.
	/// </summary>
	private bool validateLevel(GameObject spawn)	 {
		if (mobSpawn != null && mobLevelRange != null) {
			for (int i=0; i<mobSpawn.Length; i++) {
				if (mobSpawn[i] == spawn) {
					if (mobLevelRange[i] < level) {
						return true;
					} else {
						return false;
					}
				}
			}// end of spawn mobSpawn
		}
		return true;
	}//validatemobs
	
	
	/// <summary>
	/// 01/05/2012 (8)
	/// see AISpawner_05c.cs(11)
	/// </summary>
	private bool IsChoosen(AISpawner ais) {
		
		for (int i=0; i<choosen.Length; i++) {
			if (choosen[i] == null) continue;
			
			if (choosen[i] == ais) {
				return true;
			}
		}
		return false;
	}
	
	/// <summary> 01/05/2012 (8') for loop/checker
	/// 
	/// </summary>
	private bool checkDistance(Vector3 pos) {
		for (int i=0; i<choosen.Length; i++) {
			if (choosen[i] == null) continue;
			// Each chosen spawner's own spawnDistance applies. An already chosen spawner is at
			// distance 0, so it is rejected again only when its spawnDistance is above zero.
			if ((choosen[i].gameObject.transform.position - pos).magnitude < choosen[i].spawnDistance) return false;
		}
		return true;
	}
	
}//end of mobs
