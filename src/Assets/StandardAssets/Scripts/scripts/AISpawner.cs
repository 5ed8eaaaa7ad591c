/*
 * Runs a damageable mob spawner. After a delayed Start it sizes its spawn arrays from per-type
 * quantities and scales its health to the selected players' levels. A checkDistance coroutine then
 * looks up the closest actor through PlayerTracker, creates mobs when a target comes within
 * spawnDistance or the spawner is hit, steers them, and unspawns them when chase and unspawn
 * timers run out. ApplyDamage and ApplySpellDamage lower health, switch the visible destroyables
 * stage, pay out XP and, at zero, enter state 3, which removes every spawn and may destroy the
 * spawner. spawns, spawnAIs and spawnIdx are parallel arrays whose first spawnCount slots hold the
 * live entries, and spawnerQty counts what each type still has to give.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
	

public class AISpawner : MonoBehaviour
{
	/// <summary>
	/// When true, checkDistance ends at once and this spawner never creates mobs locally.
	/// </summary>
	private bool isNetSpawner = false;
	public bool destroyOnly = false;					// not a spawner, just takes damage and dies
	public bool destroyWhenMT = false;					// whether to destroy this spawner when there are no spawns
	public bool useAIPaths = false;					// whether to use ai paths or ai mouses
	public bool preSpawn = false;					// whether to already have mobs spawned
	public bool hasNoBody = false;					// whether to have crumple AI mobs when spawned
	public GameObject spawnerGX = null;
	public Font numberFont = null;
	public Texture2D healthBar = null;
	public Texture2D healthBarBG = null;
	/// <summary>
	/// Passed to httpM.delSpawner whenever this spawner removes itself; it is set from outside
	/// through setMobIDX.
	/// </summary>
	private int mobIdx = -1;
	/// <summary>
	/// Indexed by destroy state: entries 0 to 2 are the healthy, damaged and badly damaged stages,
	/// and only one is meant to be active at a time.
	/// </summary>
	public GameObject[] destroyables;
	public float healthGUIOffset = 0.25f;
	
	public float spawnDistance = 10.0f;
	public float takeDamageRange = 10.0f;
	public GameObject sparkFX;
	
	public float chaseSpawnTime = 20.0f;
	public float unSpawnTime = 20.0f;	
	
	public GameObject smokeFX = null;
	float smokeFXTimer = 0.0f;
	public GameObject ExplosionFX = null;
	public AudioClip hitSound = null;
	public AudioClip ExplosionSound = null;
	
	private int myTeamID = -1;
	
	public int healthPoints = 100;
	/// <summary>
	/// Becomes baseHealthPoints times Level once setHealthAndXP has run.
	/// </summary>
	private int fullHealthPoints = 100;
	/// <summary>
	/// Holds the inspector health value captured at Start, so each level change scales from the
	/// same base.
	/// </summary>
	private int baseHealthPoints = 100;
	private float XPValuePercent = 0.1f;
	/// <summary>
	/// Starts at -1 so the first setHealthAndXP call never matches a player level and always
	/// computes one.
	/// </summary>
	private int Level = -1;
	
	public GameObject[] spawnerTypes;
	/// <summary>
	/// Runs parallel to spawnerTypes and holds how many mobs of each type are still in reserve:
	/// createAI takes one away, and unspawning a live mob gives one back.
	/// </summary>
	public int[] spawnerQty;
	public GameObject battleTheatre;
	public Material battleTheatreSkyBox = null;
	private GameObject myTheatre = null;
	public GameObject[] OnOffGroups;
	public GameObject[] spawnerGroups;

	/// <summary>
	/// spawns, spawnAIs and spawnIdx share one index, and spawnIdx records which spawnerTypes entry
	/// each slot came from so its quantity can be refunded.
	/// </summary>
	private GameObject[] spawns;
	private AIIxleniaShade[] spawnAIs;
	private int[] spawnIdx;
	private int maxSpawns = 0;
	
	private Camera playerCam = null;
	MouseOver3D mo = null;
	MouseOverObj moo = null;
	IxleniaSelect ks;
	httpMaster httpM;
	
	private Transform target;
	/// <summary>
	/// Set by ApplySpellDamage; on the next loop pass it forces spawning and becomes the mobs'
	/// target, then is cleared.
	/// </summary>
	private Transform attackedBy = null;
	
	/// <summary>
	/// OnGUI recomputes isGUIinRange only when Time.time passes this value, which limits the
	/// distance check to once every two seconds.
	/// </summary>
	private float lastHealthDistCheck = 0.0f;
	bool isGUIinRange = false;
	string dmgStr = null;
	float dmgYPos = 0.0f;
	float dmgTimer = 0.0f;
	float healthPercent = 1.0f;
	/// <summary>
	/// XP pool that hits drain; once it reaches zero or below, further hits grant nothing.
	/// </summary>
	int XPValue = 0;
	
	PlayerTracker pt = null;
	
	/// <summary>
	/// inited marks that checkDistance has started. startRun stops Start's body from running twice
	/// when Unity's call and runStart's call both arrive.
	/// </summary>
	private bool inited = false;
	private bool startRun = false;
	
	/// <summary>
	/// Finds the GameObject named _KWAS_GameObj by a case-insensitive scan of all GameObjects and
	/// caches its PlayerTracker. Once pt is non-null, later calls return without scanning.
	/// </summary>
	void getPT()
	{
		if(pt != null)return;
       	string pstr = "_KWAS_GameObj";
       	UnityEngine.Object[] objs = FindObjectsOfType (typeof(GameObject));       
    	GameObject obj = null;
    	foreach(GameObject go in objs)
    	{
        	if(go.name.ToLower().Equals(pstr.ToLower())){
           		obj = go;
           		break;
        	}
    	}
    	if(obj != null){
           pt = (PlayerTracker)obj.GetComponent(typeof(PlayerTracker));
    	}
	}
	
	/// <summary>
	/// Sends every spawned mob away when the component is disabled. Live mobs go back into
	/// spawnerQty so a later enable can spawn them again. spawnCount is left unchanged here;
	/// OnEnable and checkDistance reset it when no slot is filled.
	/// </summary>
	void OnDisable()
	{
		if(mb)mb.restoreClip(this.gameObject);
		// When disabled before initialisation finished, clearing startRun lets the Start that
		// runStart calls from OnEnable run its body again.
		if(!inited) startRun = false;
		if(lastMoveObj != null)
		{
			Destroy(lastMoveObj);
		}
		lastMoveObj = null; 
		if(spawns != null)
		{
			for(int i = 0; i < maxSpawns; i++)
			{
				if(spawns[i])
				{
					if(!spawnAIs[i].IsDead())
					{
						spawnerQty[spawnIdx[i]]++;
					}
					spawnAIs[i] = null;
					Destroy(spawns[i]);
					spawns[i] = null;
				}
			}
		}
	}
	
	/// <summary>
	/// Once initialised, this re-applies the current destroy state and restarts the distance loop.
	/// Before that, it defers to runStart.
	/// </summary>
	public void OnEnable()
	{
		if(inited)
		{
			// reset coroutines...
			int inState = currentDestroyState;
			// setDestroyState ignores a state equal to the current one, so the state is first set
			// to -1 to force the stage objects to be shown again.
			currentDestroyState = -1;
			setDestroyState(inState);
			if(!hasSpawn())	spawnCount = 0;
			StartCoroutine(checkDistance());
		}else{
			StartCoroutine(runStart());
		}
	}
	
	/// <summary>
	/// Waits half a second and then calls Start, which is guarded by startRun so its body runs only
	/// once.
	/// </summary>
	IEnumerator runStart()
	{
		yield return new WaitForSeconds(0.5f);
		Start();
	}
	
	void Start () 
	{
		if(inited == false)
		{
			if(startRun) return;
			startRun = true;
			getPT();
			// The inspector health value becomes both the full value and the base that
			// setHealthAndXP multiplies by Level.
			fullHealthPoints = healthPoints;
			baseHealthPoints = fullHealthPoints;
	
			// Requires objects named Player_Camera and a child MouseOverObj; OnGUI later reads
			// both through playerCam, mo and moo.
			playerCam = (Camera)GameObject.Find("Player_Camera").GetComponent(typeof(Camera));
			mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
			moo = (MouseOverObj)GetComponentInChildren(typeof(MouseOverObj));
			if(GameObject.Find("_PlayerSelect")){
				ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
			}
			
			// Health and XP are set after a short delay by the coroutine, not here.
			StartCoroutine(setHealth());
			// Forcing -1 first makes setDestroyState(0) take effect and show the first
			// destroyables stage.
			currentDestroyState = -1;
			setDestroyState(0);
			
			if(destroyOnly)
			{
				pt.addSpawner(this.gameObject);
				inited = true;
			}else{
				// Spawning is set up only when types and quantities have the same non-zero length;
				// otherwise the component disables itself. A destroyOnly spawner skips this check
				// entirely.
				if(spawnerQty != null && spawnerTypes != null &&
					spawnerTypes.Length == spawnerQty.Length &&
					spawnerTypes.Length > 0)
				{
					enabled = true;
					StartCoroutine(setQuantity());
					pt.addSpawner(this.gameObject);
					// httpM is looked up only for internet play, and later code treats its
					// presence as network mode for theatre and removal calls.
					if(ks.internetPlay){
						httpM = (httpMaster)GameObject.Find("_httpObject").GetComponent(typeof(httpMaster));
					}
					StartCoroutine(checkDistanceStart());
				}else{
					enabled = false;	
				}
			}
		}else{
			StartCoroutine(checkDistance());
		}
	}
	
	/// <summary>
	/// Builds the spawn arrays after 0.25 s in demo or intro mode, and after 1 s otherwise.
	/// </summary>
	IEnumerator setQuantity()
	{
		if(ks.isDemoMode || ks.isIntro)
		{
			yield return new WaitForSeconds(0.25f);
		}else{
			yield return new WaitForSeconds(1.0f);
		}
		setupQty();		
	}
	
	IEnumerator setHealth()
	{
		if(ks.isDemoMode || ks.isIntro)
		{
			yield return new WaitForSeconds(0.25f);
		}else{
			yield return new WaitForSeconds(1.0f);
		}
		setHealthAndXP();		
	}

	/// <summary>
	/// Allocates the parallel arrays only once, sized to the sum of all quantities; for example,
	/// spawnerQty {3, 2} gives five slots. It also refreshes health and XP first.
	/// </summary>
	public void setupQty()
	{
		if(spawns == null)
		{
			maxSpawns = 0;
			setHealthAndXP();
			for(int i = 0; i < spawnerQty.Length; i++)
			{
				maxSpawns += spawnerQty[i];
			}
			spawns = new GameObject[maxSpawns];
			spawnAIs = new AIIxleniaShade[maxSpawns];
			spawnIdx = new int[maxSpawns];
		}
	}
	
	/// <summary>
	/// Recomputes only when ks exists and Level differs from player 0's level. It takes the highest
	/// level among players 0 to 2 (at least 1), picks a sign with 50% odds, then adds 4, 3, 2 or 1
	/// with 20% odds each and nothing for the last 20%, clamping at 1. Example: highest level 5,
	/// sign -1, second draw 0.3 gives 5-3=2, so full health is 100*2=200. XPValue is
	/// baseHealthPoints*0.1, 10 for base 100, whatever the Level.
	/// </summary>
	void setHealthAndXP()
	{
		if(ks && Level != ks.getLevel(0))
		{
			int baseLvl = 1; // base the level on the level of the selected players
			int i;
			if(ks)
			{
				for(i = 0; i < 3; i++) // only three players at a time in a group	
				{
					if(baseLvl < ks.getLevel(i))
					{
						baseLvl = ks.getLevel(i);
					}
				}
			}
			// get some random levels..
			float rand = UnityEngine.Random.value;
			int npos = 1;
			if(rand < 0.5f)
			{	
				npos = -1;	
			}
			rand = UnityEngine.Random.value;
			if(rand < 0.2f)
			{
				baseLvl += (4 * npos);
			}else if(rand < 0.4f)
			{
				baseLvl += (3 * npos);
			}else if(rand < 0.6f)
			{
				baseLvl += (2 * npos);
			}else if(rand < 0.8f)
			{
				baseLvl += (1 * npos);
			}
			if(baseLvl < 1) baseLvl = 1;
			Level = baseLvl;
			setFullHealthPoints(baseHealthPoints*Level);
			XPValue = (int)(baseHealthPoints * XPValuePercent);
		}
	}

	/// <summary>
	/// Stops every coroutine, including the distance loop, and destroys all spawned mobs, refunding
	/// live ones into spawnerQty. startSpawn restarts the loop afterwards.
	/// </summary>
	public void unspawnAll()
	{
		StopAllCoroutines();
		if(spawns != null)
		{
			for(int i = 0; i < maxSpawns; i++)
			{
				if(spawns[i] != null)
				{
					if(!spawnAIs[i].IsDead())
					{
						spawnerQty[spawnIdx[i]]++;
					}
					spawnAIs[i] = null;
					Destroy(spawns[i]);
					spawns[i] = null;
				}
			}
		}
	}

	
	public void startSpawn()
	{
		StartCoroutine(checkDistance());
	}
	
	/// <summary>
	/// Clearing the theatre also clears the target, so the next loop pass has to find one again.
	/// </summary>
	public void setMyThreatre(GameObject go)
	{
		myTheatre = go;
		if(myTheatre == null)target = null;
	}
	
	
	/// <summary>
	/// Staggers the first loop start: 0.5 s in demo or intro, 5 s in battle zones or grounds, 6 to
	/// 10 s for hasNoBody spawners, and 2 to 6 s otherwise.
	/// </summary>
	IEnumerator checkDistanceStart()
	{
		if(ks.isDemoMode || ks.isIntro)
		{
			yield return new WaitForSeconds(0.5f);
		}else{
			if(ks.inBattleZone || ks.inBattleGrounds)
			{
				yield return new WaitForSeconds(5.0f);	
			}else{
				if(hasNoBody)
				{
					yield return new WaitForSeconds(6.0f+4.0f*UnityEngine.Random.value);
				}else{
					yield return new WaitForSeconds(2.0f+4.0f*UnityEngine.Random.value);
				}
			}	
		}
		StartCoroutine(checkDistance());
	}	
	
	public void setIsNetSpawner(bool inBool)
	{
		isNetSpawner = inBool;
	}
	
	public bool IsNetSpawner()
	{
		return isNetSpawner;
	}
	public void setTeamID(int inID)
	{
		myTeamID = inID;		
	}
	
	/// <summary>
	/// Main spawner loop, polled every checkSpawnTimer seconds (0.5 while spawning, 1 otherwise, 3
	/// initially) for as long as the component is enabled and not a net spawner.
	/// </summary>
	IEnumerator checkDistance()
	{
		inited = true;
		if(destroyOnly || isNetSpawner)
		{
		}else{
			// A random wait of up to a second keeps several spawners from polling in step.
			yield return new WaitForSeconds(1.0f*UnityEngine.Random.value);
			float checkSpawnTimer = 3.0f;
			bool chaseSpawn = false;
			float chaseSpawnTimer = 0.0f;
			float unSpawnTimer = 0.0f;
			int closetsActorIndex = -1;
			float theatreCheckTimer = 0.0f;
			if(!hasSpawn()) spawnCount = 0;
			// Caps how many mobs may be alive at once: the full slot count normally, and 5 in
			// battle zones or grounds.
			int maxSpawnCount = maxSpawns;
			if(ks.inBattleZone || ks.inBattleGrounds)
			{
				maxSpawnCount = 5;
			}
			while(Application.isPlaying && enabled && !isNetSpawner)
			{
				// Destroys the spawner when no quantity remains and no slot holds a live mob; a
				// spawner with a body must also have reached state 3.
				if(destroyWhenMT && IsAllDead())
				{
					if((!hasNoBody && currentDestroyState == 3) || hasNoBody)
					{
						if(ks)ks.resetBattleTheatre(this.gameObject);
						if(httpM && !isNetSpawner) httpM.delSpawner(mobIdx);
						Destroy(this.gameObject);
						break;
					}
				}
				// In battle zones the same removal happens without waiting for the destroyed
				// state.
				if(ks.inBattleZone || ks.inBattleGrounds)
				{
					if(destroyWhenMT && isAllDead(spawnCount))
					{
						if(ks)ks.resetBattleTheatre(this.gameObject);
						if(httpM && !isNetSpawner) httpM.delSpawner(mobIdx);
						Destroy(this.gameObject);
						break;
					}
				}
				// A flee delay set through setFleeDelay pauses the loop once and is then cleared.
				if(fleeDelayTimer > 0.0f)
				{
					yield return new WaitForSeconds(fleeDelayTimer);
					fleeDelayTimer = 0.0f;
				}
				
				battleTheatre = null; // don't start battle theatre from spawner, must have battle theatre trigger in scene, or start bt via FPS component ..
				// get target...
				if(theatreCheckTimer < Time.time)
				{
					theatreCheckTimer = Time.time + 2.0f;
					closetsActorIndex = pt.getClosetsActorIndex(this.gameObject.transform.position, myTeamID, false);
				}
				if(closetsActorIndex > -1 && pt.getActor(closetsActorIndex))
				{
					target = pt.getActor(closetsActorIndex).transform;
				}else{
					// With no actor, the pass ends early and waits before trying again.
					yield return new WaitForSeconds(checkSpawnTimer);
					continue;
				}
				 
				// find out all alive..
				if(preSpawn && !ks.inBattleZone && !ks.inBattleGrounds)
				{
					isAllClear(spawnCount);
				}
				
				// check whether to release mobs...

				int aliveCount = 0;
				bool doCreateAI = false;
				if(spawns != null && spawnAIs != null)
				{
					for(int i = 0; i < maxSpawns; i++)
					{
						if(spawns[i] != null && spawnAIs[i] != null)
						{
							if(!spawnAIs[i].IsDead())
							{
								aliveCount++;
							}
						}
					}
				}
				// In battle zones the spawner keeps topping mobs up to maxSpawnCount as long as
				// reserve slots remain, whatever the target's distance.
				if(ks.inBattleZone || ks.inBattleGrounds)
				{
					if(aliveCount < maxSpawnCount && spawnCount < maxSpawns)
					{
 		 				doCreateAI = true;
					}
				}
				
				if(target)
				{
					Vector3 dif = transform.position - target.position;
					// Enters a battle theatre when the target is within spawnDistance, a
					// BattleTheatre object exists, neither the player nor another spawner is
					// already in one, and the spawner is neither destroyed nor prespawned. Network
					// play routes this through httpM.
					if(currentDestroyState < 3 && dif.magnitude < spawnDistance &&
					  GameObject.Find("BattleTheatre") && !ks.PlayerStillInTheatre() && !ks.IsSpawnerInTheatre() && !preSpawn)
					{
						if(httpM)
						{
							httpM.goToTheatre(this.gameObject);
						}else{
							myTheatre = ks.setupBattleTheatre(this.gameObject);
						}
						yield return new WaitForSeconds(4.0f);
					}	
				}
				if(target && !isNetSpawner)
				{
					Vector3 dif = transform.position - target.position;
					// Spawns when the battle-zone top-up applies, or when fewer than maxSpawnCount
					// mobs are alive and one of these holds: a living target within spawnDistance
					// without preSpawn, a recent spell attacker, or a hasNoBody spawner with
					// reserve slots that is prespawned or already in a theatre.
					if(doCreateAI || 
						(aliveCount < maxSpawnCount &&
						((!pt.getActorKA(closetsActorIndex).IsDead() &&
						dif.magnitude < spawnDistance && 
							!preSpawn) 
						|| 
						attackedBy != null || 
						(hasNoBody && preSpawn && spawnCount < maxSpawns) ||
						(hasNoBody && myTheatre != null && spawnCount < maxSpawns)))
						)
	  				{
						// The spell attacker takes priority as the target, and attackedBy is used
						// up here.
						if(attackedBy != null)
						{
							target = attackedBy;
						}
						attackedBy = null;
						if(currentDestroyState < 3 && myTheatre == null && 
							battleTheatre != null)
						{
							myTheatre = (GameObject)Instantiate(battleTheatre, transform.position,
																transform.rotation);
							battleTheatreTrig bt = (battleTheatreTrig)myTheatre.GetComponentInChildren(typeof(battleTheatreTrig));
							bt.OnOffGroups = OnOffGroups;
							bt.spawnerGroups = spawnerGroups;
							bt.ais = this;
							bt.parentSpawner = this.gameObject;
							bt.theatreSkyBox = battleTheatreSkyBox;
						}else if(!(currentDestroyState >= 3) && myTheatre == null &&
							battleTheatre == null && ks && !preSpawn &&
							!ks.inBattleGrounds){
							
							// setup a battlehappy but no theatre...
							if(httpM)
							{
								httpM.goToTheatre(this.gameObject);
							}else{
								myTheatre = ks.setupBattleTheatre(this.gameObject);
							}
							yield return new WaitForSeconds(1.0f);
							continue;
						}
						checkSpawnTimer = 0.5f;
						// Each pass creates at most one mob per type that still has quantity.
						// createAI itself refuses once every slot is filled.
						if(spawns != null && spawnCount < spawns.Length)
						{
							Transform st = transform.Find("startPos");
							for(int i = 0; i < spawnerTypes.Length; i++)
							{
								if(currentDestroyState < 3 && spawnerQty[i] > 0)
								{
									float rand = UnityEngine.Random.value;
									Vector3 spawnPos = st.position;
									float spawnDist = 1.0f; 
									// The random draw picks an offset from startPos. Without a
									// body, for example, 0.6 gives 1.75 units forward and one unit
									// left (minus right), while a draw of 0.75 or more keeps
									// startPos itself.
									if(hasNoBody)
									{
											if(rand < 0.25f) {spawnDist = 0.5f;}
											else if(rand < 0.5f){spawnDist = 1.0f;}
											else if(rand < 0.75f){spawnDist = -0.5f;}
											else{spawnDist = -1.0f;}
											
											if(rand < 0.25f) {spawnPos = st.TransformPoint(Vector3.forward*spawnDist);}
											else if(rand < 0.5f){spawnPos = st.TransformPoint(Vector3.forward*spawnDist+Vector3.right);}
											else if(rand < 0.75f){spawnPos = st.TransformPoint(Vector3.forward*spawnDist-Vector3.right);}
									}else{
										if(rand < 0.25f) {spawnDist = 1.25f;}
										else if(rand < 0.5f){spawnDist = 1.5f;}
										else if(rand < 0.75f){spawnDist = 1.75f;}
										if(rand < 0.25f) {spawnPos = st.TransformPoint(Vector3.forward*spawnDist);}
										else if(rand < 0.5f){spawnPos = st.TransformPoint(Vector3.forward*spawnDist+Vector3.right);}
										else if(rand < 0.75f){spawnPos = st.TransformPoint(Vector3.forward*spawnDist-Vector3.right);}
									}
									createAI(i, spawnPos, st.rotation); // spawnPos randomly same as st.position when else if prob test
								}
							}
						}
						// Unless prespawned, every current mob is sent after the target and the
						// chase timer logic takes over.
						if(!preSpawn)
						{
							chaseSpawn = true;
							setTarget(spawnCount,target, true);
						}
						chaseSpawnTimer = 0.0f;
						unSpawnTimer = 0.0f;
	  				}else{ // if out of target range...
						// Out of range, if no theatre is set up but a theatre prefab is, any
						// existing mobs are flagged for unspawning on the next timer check.
						if(myTheatre == null && battleTheatre != null)
						{
							chaseSpawn = false;
							chaseSpawnTimer = 0;
							unSpawnTimer = 0;
							if(spawnCount > 0)
							{
								chaseSpawnTimer = 1;
								unSpawnTimer = 1;
								doCreateAI = true;
							}
						}
					// out of range and mobs are spawned
						bool inRangeOfSpawn = targetInRangeOfSpawn(spawnCount, target);
						bool inRangeOfMe = false;
						if(targetInRangeOfMe(this.gameObject.transform, spawnDistance))
						{
							inRangeOfMe = true;
						}
						if(!preSpawn && !doCreateAI)
						{
							if(inRangeOfMe || inRangeOfSpawn)
							{
								setTarget(spawnCount,target, true); // check again, making sure all spawn are after the target after 1.0 second 
								chaseSpawn = true;
								chaseSpawnTimer = 0.0f;
								unSpawnTimer = 0.0f;
							}
						}
						if(preSpawn)
						{
							if((inRangeOfMe || inRangeOfSpawn))
							{
								// Prespawned mobs with the target in range are redirected at it
								// every 1 to 3 seconds.
								if(lastMoveTime < Time.time)
								{
									lastMoveTime = Time.time+1.0f+UnityEngine.Random.value*2.0f;
									moveOrAttack(spawnCount, target, target, true);
									setDest(spawnCount, target.position);
								    chaseSpawnTimer = 0.0f;
				  					unSpawnTimer = 0.0f;
								}
							}else{
								// Otherwise, every 5 to 9 seconds, prespawned mobs wander to a
								// random point around the spawner, built from the target's forward
								// and right axes. Example: spawnDistance 10, signs + and -, scales
								// 0.5 and 0.2 give 5 along forward and -2 along right. The marker
								// object replaces the previous one.
								if(lastMoveTime < Time.time)
								{
									lastMoveTime = Time.time+5.0f+UnityEngine.Random.value*4.0f;
									Vector3 rdif = target.TransformDirection(Vector3.forward);
									Vector3 rdif2 = target.TransformDirection(Vector3.right);
									float dir = spawnDistance;
									if(UnityEngine.Random.value < 0.5f)dir = -spawnDistance;
									rdif *= dir;
									dir = spawnDistance;
									if(UnityEngine.Random.value < 0.5f)dir = -spawnDistance;
									rdif2 *= dir;
									rdif *= UnityEngine.Random.value;
									rdif2 *= UnityEngine.Random.value;
									if(lastMoveObj != null)
									{
										Destroy(lastMoveObj);
									}
									lastMoveObj = null; 
									lastMoveObj = new GameObject("moveItIt");
									lastMoveObj.transform.localScale = Vector3.one;
									Vector3 repos = transform.position + rdif + rdif2;
									bool attackTarget = false;
									if(target != null && !pt.getActorKA(closetsActorIndex).IsDead() &&
										(inRangeOfMe || inRangeOfSpawn))
									{
										lastMoveObj.transform.position = target.position;
										attackTarget = true;
										setTarget(spawnCount,pt.getActor(closetsActorIndex).transform,true); 
										chaseSpawn = true;
										chaseSpawnTimer = 0.0f;
										lastMoveTime = Time.time+1.0f+UnityEngine.Random.value*1.0f;
									}else{
										lastMoveObj.transform.position = repos;
										if(!attackTarget)
										{
											if(inRangeOfSpawn || inRangeOfMe)
											{
												attackTarget = true;
											}
										}
										moveOrAttack(spawnCount, lastMoveObj.transform, target, attackTarget);
										setDest(spawnCount, lastMoveObj.transform.position);
					 					chaseSpawnTimer = 0.0f;
										chaseSpawn = false;
									}
								}
							}
						}
						// A zero chaseSpawnTimer means no countdown is running. It starts one
						// lasting chaseSpawnTime, or only 0.1 s when the target is already dead.
						if(chaseSpawnTimer == 0.0f)	// start timing before monsters unspawn, when player out of sight 
						{
							chaseSpawnTimer = Time.time+chaseSpawnTime;
							if(pt.getActorKA(closetsActorIndex).IsDead())chaseSpawnTimer = Time.time+0.1f;
							unSpawnTimer = 0.0f;
						}else{
		  					// When the chase time is up, the countdown restarts while the target
		  					// lives and any mob is still attacking. Otherwise the mobs are sent
		  					// back to startPos and an unspawn countdown starts, except for a
		  					// destroyed or prespawned spawner.
		  					if(chaseSpawn && chaseSpawnTimer < Time.time)
							{
								bool isAttackingTarget = false;
								if(!pt.getActorKA(closetsActorIndex).IsDead())
								for(int i = 0; i < spawnCount; i++)
								{			// if we are actually still attacking the target...
									if(spawnAIs[i] != null && 
										spawnAIs[i].IsAttacking())
									{
										isAttackingTarget = true;
										break;
									}
								}
								if(isAttackingTarget)
								{
									chaseSpawnTimer = Time.time+chaseSpawnTime;
								}else{
									// set spawns up by spawner...
									setTarget(spawnCount,transform.Find("startPos"), false);
									if(currentDestroyState != 3 && !preSpawn)
									{
										unSpawnTimer = Time.time+unSpawnTime;
									}
									chaseSpawn = false;
								}
							}else{
								// When the unspawn time is up, mobs back within spawnDistance of
								// the spawner (all mobs when doCreateAI is set) are destroyed, and
								// live ones refund their type's quantity.
								if(unSpawnTimer > 0.0f && unSpawnTimer < Time.time && !preSpawn)
								{ 
									int unSpawnCount = 0;
									for(int i = 0; i < maxSpawns; i++)
									{			// destroy spawns that are back near the spawner...
										if(spawns[i])
										{
											dif = transform.position -spawns[i].transform.position;
											if(dif.magnitude < spawnDistance || doCreateAI)
											{
												if(!spawnAIs[i].IsDead()) spawnerQty[spawnIdx[i]]++;
												spawnAIs[i] = null;
												Destroy(spawns[i]);
												spawns[i] = null;
												unSpawnCount++;
											}
										}
									}
									// Compacts the remaining mobs to the front so the first
									// spawnCount slots stay filled. For example, [A, null, B]
									// becomes [A, B, null] with k=2.
									int k = 0;
									for(int i = 0; i < maxSpawns; i++)
									{
										if(spawns[i])
										{
											spawns[k] = spawns[i];
											spawnAIs[k] = spawnAIs[i];
											spawnIdx[k] = spawnIdx[i];
											if(k != i)
											{
												spawns[i] = null;
												spawnAIs[i] = null;
											}
											k++;
										}
									}
									spawnCount -= unSpawnCount;
									if(spawnCount <= 0) 
									{
										spawnCount = 0;
										unSpawnTimer = 0;
									}
								}
							}
						}
						// Outside the spawn branch, polling slows to once a second.
						checkSpawnTimer = 1.0f;
					}
				}
				yield return new WaitForSeconds (checkSpawnTimer);
			} // end while
			// Reached when the loop ends because the component is disabled or became a net
			// spawner; the removal rule is then applied one last time.
			if(destroyWhenMT && IsAllDead() && !isNetSpawner)
			{
				if(ks)ks.resetBattleTheatre(this.gameObject);
				if(httpM && !isNetSpawner)httpM.delSpawner(mobIdx);
				Destroy(this.gameObject);
			}
		}
	}
	

	
	/// <summary>
	/// Works only in network mode, and does nothing if this spawner already owns the active
	/// theatre.
	/// </summary>
	public void goNetTheatre()
	{
		if(httpM && ks)
		{
			if(ks.getSpawnerInTheatre() == this.gameObject)return;
			
			myTheatre = ks.setupBattleTheatre(this.gameObject);
		}		
	}
	
	public void leaveNetTheatre()
	{
		if(httpM && ks)
		{	// leave do not set myTheatre = null
			ks.resetBattleTheatre(this.gameObject); // sets ks var false
		}
	}
	/// <summary>
	/// The object named mobs is looked up lazily and cached; it picks and restores music for this
	/// spawner.
	/// </summary>
	mobs mb = null;
	void aiSpawnerPickMusic()
	{
		if(mb == null)
		{
			GameObject go = GameObject.Find("mobs");
			if(go)
			mb = (mobs)go.GetComponent(typeof(mobs));
		}
		if(mb != null)
		{
			mb.aiSpawnerPickMusic(this.gameObject);
		}
	}
	
	public bool IsAllDead()
	{
		return isAllDead(spawnCount);
	}
	
	/// <summary>
	/// Returns false while any type still has quantity in reserve. Otherwise it returns true unless
	/// a live AI sits in the first inSpawnCount slots, so a zero count with no reserve reports all
	/// dead.
	/// </summary>
	private bool isAllDead(int inSpawnCount)
	{
		bool mybool = true;
		if(hasSpawnQty())
		{
			return false;	
		}
		for(int i = 0; i < inSpawnCount; i++)
		{
			if(spawns[i] && spawnAIs[i])
			if(!spawnAIs[i].IsDead())
			{
				mybool = false;
				break;
			}
		}
		return mybool;
	}
	
	/// <summary>
	/// Starts this spawner's music when any live mob has an attack target, and restores the
	/// previous clip otherwise.
	/// </summary>
	private void isAllClear(int inSpawnCount)
	{
		bool mybool = true;
		for(int i = 0; i < inSpawnCount; i++)
		{
			if(i < spawns.Length && i < spawnAIs.Length)
			if(spawns[i] && spawnAIs[i])
			if(!spawnAIs[i].IsDead() && spawnAIs[i].getAttackTarget())
			{
				mybool = false;
				break;
			}
		}
		if(mybool == false)
		{
			aiSpawnerPickMusic();
		}else if(mybool)
		{ 
			if(mb)
			{
				mb.restoreClip(this.gameObject);
			}
		}
	}

	/// <summary>
	/// The target must carry an IxleniaAttack component. A dead target is never in range; otherwise
	/// each mob is compared with its own attack distance.
	/// </summary>
	private bool targetInRangeOfSpawn(int inSpawnCount, Transform inTarget)
	{ // works out if target is within attack range of an AI spawn
		bool mybool = false;
		IxleniaAttack ka = (IxleniaAttack)inTarget.gameObject.GetComponent(typeof(IxleniaAttack));
		if(ka.IsDead())return mybool;
		
		if(spawns == null || spawnAIs == null)return false;
		for(int i = 0; i < inSpawnCount; i++)
		{
			if(i < spawns.Length)
			if(spawns[i])
			if(i < spawnAIs.Length)
			if(spawnAIs[i])
			{
				Vector3 dif = spawns[i].transform.position - inTarget.position;
				if(dif.magnitude < spawnAIs[i].getAttackDistane())
				{
					mybool = true;
					break;
				}
			}
		}
		return mybool;
	}
	
	/// <summary>
	/// Measures from me to the stored target field, not to a passed transform. It returns that
	/// target when it lives and is closer than myAttackDistance, and null otherwise.
	/// </summary>
	public Transform targetInRangeOfMe(Transform me, float myAttackDistance)
	{
		if(target == null)return null;
		IxleniaAttack ka = (IxleniaAttack)target.gameObject.GetComponent(typeof(IxleniaAttack));
		if(ka.IsDead())return null;
		
		Vector3 dif = me.position - target.position;
		if(dif.magnitude < myAttackDistance)
		{
			return target;
		}
		return null;
	}
	
	/// <summary>
	/// When attacking, a mob attacks attackTar only if the stored target is alive and the mob is
	/// within its attackDistance; otherwise it just moves toward moveTar.
	/// </summary>
	private void moveOrAttack(int inSpawnCount, Transform moveTar, 
						Transform attackTar, bool attackTarget)
	{
		IxleniaAttack ka = null;
		if(target)
		{
			ka = (IxleniaAttack)target.gameObject.GetComponent(typeof(IxleniaAttack));
		}
		for(int i = 0; i < inSpawnCount; i++)
		{
			if(i < spawns.Length)
			if(spawns[i])
			if(i < spawnAIs.Length)
			if(spawnAIs[i])
			{
				if(attackTarget)
				{
						Vector3 dif = spawns[i].transform.position - attackTar.position;
						if(ka.IsDead()== false && dif.magnitude < spawnAIs[i].attackDistance )
						{
							spawnAIs[i].setTarget(attackTar,true);
						}else{
							spawnAIs[i].setTarget(moveTar,false);
						}
				}else{
					spawnAIs[i].setTarget(moveTar,attackTarget);
				}
			}
		}
		
	}

	private void setTarget(int inSpawnCount, Transform intarget, bool attackTarget)
	{
		if(spawns == null || spawnAIs == null)return;
		for(int i = 0; i < inSpawnCount; i++)
		{
			if(i < spawns.Length)
			if(spawns[i])
			if(i < spawnAIs.Length)
			if(spawnAIs[i])
			{
				spawnAIs[i].setTarget(intarget, attackTarget);
			}
		}
	}
	private void setDest(int inSpawnCount, Vector3 pos)
	{
		for(int i = 0; i < inSpawnCount; i++)
		{
			if(i < spawns.Length)
			if(spawns[i])
			if(i < spawnAIs.Length)
			if(spawnAIs[i])
			{
			
				spawnAIs[i].setDest(pos);
			}
		}
	}
	
	/// <summary>
	/// Draws only before the destroyed state and when the camera and both bar textures are set. A
	/// destroyOnly spawner measures against player 0's current character.
	/// </summary>
	void OnGUI()
	{
		if(currentDestroyState < 3 && playerCam != null && healthBar && healthBarBG)
		{	
			if(destroyOnly)
			{
				if(ks.getCurrentIxlenia(0))
				target = ks.getCurrentIxlenia(0).transform;
			}
				
			if(target && lastHealthDistCheck < Time.time)
			{
				lastHealthDistCheck = Time.time + 2.0f;
				Vector3 dif = transform.position - target.position;
				if(dif.magnitude < spawnDistance)
				{
					isGUIinRange = true;
				}else{
					isGUIinRange = false;	
				}
			}
			if(isGUIinRange)
			{
				Vector3 pos = transform.position;
				pos.y += healthGUIOffset;
				// WorldToScreenPoint measures y from the bottom while GUI measures from the top,
				// so y is flipped. z>0 limits drawing to points in front of the camera.
				Vector3 v = playerCam.WorldToScreenPoint(pos);
				v.y = Screen.height-v.y;
				
				Rect rec = new Rect(v.x-(healthBar.width*0.5f), v.y, 
							healthBar.width, healthBar.height);
				if(v.z > 0)GUI.DrawTexture(rec, healthBarBG);
				GUIStyle gs = new GUIStyle();
				if(v.z > 0)drawHorzFill(gs, rec, new Rect(0, 0,
								healthBar.width, healthBar.height),
								healthPercent, healthBar);
				// The name label sits 25 px above the bar, at 20 px per character, in the current
				// language and a colour chosen from Level.
				if(moo.mouseOverText != null)
				{
					string s = moo.mouseOverText[mo.getCurLangID()];
					rec.y -= 25;
					rec.width = s.Length * 20;
					rec.x = v.x - (rec.width*0.5f);
					gs.font = mo.getCurrentFont();
					gs.alignment = TextAnchor.MiddleCenter;
					rec.height = 20;
					gs.normal.textColor = mo.getEnemyNameColour(Level);
					if(v.z > 0)GUI.Box(rec, s, gs);
				}
				// The damage number rises 15 px every 0.1 s and is cleared once it passes 150 px,
				// after about one second.
				if(dmgStr != null)
				{
					if(dmgTimer < Time.time)
					{
						dmgTimer = Time.time + 0.1f;
						dmgYPos += 15.0f;
					}
					rec.y -= (dmgYPos);

					gs.font = numberFont;
					gs.alignment = TextAnchor.MiddleCenter;
					gs.normal.textColor = Color.red;
					if(v.z > 0)GUI.Box(rec, dmgStr, gs);
					if(dmgYPos > 150.0f)
					{
						dmgTimer = 0;
						dmgYPos = 0;
						dmgStr = null;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Restarts the rising damage number from the bar with the new value.
	/// </summary>
	public void setDamageGUI(int inDmg)
	{
		dmgTimer = 0.0f;
		dmgYPos = 0.0f;
		dmgStr = inDmg.ToString();	
	}
	
	/// <summary>
	/// Clips a full-size texture to the filled fraction. Example: width 100 at percent 0.4 gives
	/// tmp=60, so only the left 40 px show.
	/// </summary>
	private void drawHorzFill(GUIStyle gs, Rect inRec1, Rect inRec2, float percent, Texture2D tex)
	{
		if(tex)
		{
			Rect rec1 = inRec1;
			Rect rec2 = inRec2;
			float tmp = rec1.width - (rec1.width * percent);
			rec1.width -= tmp;
			GUI.BeginGroup(rec1);
			GUI.Box(rec2, tex, gs);
			GUI.EndGroup();
		}
	}
	
	/// <summary>
	/// Ignores hits when the spawner lies behind the attacker (negative dot product with the
	/// attacker's forward). Strike level and combo count each add their value times the attacker's
	/// Str, truncated, and damage counts only within takeDamageRange.
	/// </summary>
	public void ApplyDamage(int inKS_ID, IxleniaAttack inKA, int inDamage, int inStrikeLevel, int inComboCount, Transform inTransform) 
	{
		if(Vector3.Dot(inTransform.TransformDirection(Vector3.forward), transform.position - inTransform.position)<0)return;
		int mydmg = inDamage;
		if(inStrikeLevel > 0)
		{
			int add = (int)(inStrikeLevel * inKA.Str);
			mydmg += add;
		}
		if(inComboCount > 0)
		{
			int add = (int)(inComboCount * inKA.Str);
			mydmg += add;
		}
		if((transform.position - inTransform.position).sqrMagnitude < takeDamageRange*takeDamageRange)
		{
	
			healthPoints -= mydmg;
			healthPercent = (float)healthPoints/(float)fullHealthPoints;
			// Example: full 200, health 120 gives 0.6, which is under 0.65, so stage 1 is shown.
			if(healthPercent < 0.35f)
			{
				setDestroyState(2);
			}else if(healthPercent < 0.65f)
			{
				setDestroyState(1);
			}else{
				setDestroyState(0);
			}
			setDamageGUI(mydmg);
			// Each hit pays (int)(damage*0.1)+1 XP out of the pool. Example: pool 10 and damage 25
			// give 7 left and 3 XP awarded.
			if(inKS_ID > -1 && XPValue > 0)
			{
				int startXPVal = XPValue; 
				int add = 1;
				startXPVal -= (int)(mydmg * XPValuePercent) + add;
				int fireXP = XPValue - startXPVal;
				ks.addToXP(inKS_ID, fireXP ); // linear for now...
				XPValue = startXPVal;
			}
			if(sparkFX)Instantiate(sparkFX, this.transform.position, this.transform.rotation);
			
			if(smokeFX && smokeFXTimer < Time.time)
			{
				smokeFXTimer = Time.time + 3.0f;
				Instantiate(smokeFX, transform.position, transform.rotation);
			}
			if(hitSound)		
				AudioSource.PlayClipAtPoint(hitSound, transform.position);
			// Health is clamped at zero and state 3 tears down the spawns. Unity defers Destroy to
			// the end of the frame, so the effects and unregistering below still run.
			if(healthPoints <= 0)
			{
				healthPoints = 0;
				setDestroyState(3);
				if(ExplosionFX)Instantiate(ExplosionFX, this.transform.position, this.transform.rotation);
				if(ExplosionSound)		
					AudioSource.PlayClipAtPoint(ExplosionSound, transform.position);
				
				pt.removeSpawner(this.gameObject);
			}
		}
	}
	
	/// <summary>
	/// Unlike ApplyDamage, there is no facing or range test and no +1 XP; damage 25, for example,
	/// pays 2. It records the caster so the distance loop spawns toward them.
	/// </summary>
	public void ApplySpellDamage(int inKS_ID, IxleniaAttack inKA, int inDamage,  Transform inTransform) 
	{
		int impactDamage = inDamage;
		attackedBy = inKA.gameObject.transform;
		healthPoints -= impactDamage;
			healthPercent = (float)healthPoints/(float)fullHealthPoints;
			if(healthPercent < 0.35f)
			{
				setDestroyState(2);
			}else if(healthPercent < 0.65f)
			{
				setDestroyState(1);
			}else{
				setDestroyState(0);
			}
			setDamageGUI(impactDamage);
			if(inKS_ID > -1 && XPValue > 0)
			{
				int startXPVal = XPValue; 
				startXPVal -= (int)(impactDamage * XPValuePercent);
				int fireXP = XPValue - startXPVal;
				ks.addToXP(inKS_ID, fireXP ); // linear for now...
				XPValue = startXPVal;
			}
			if(sparkFX)Instantiate(sparkFX, this.transform.position, this.transform.rotation);
			
			if(smokeFX && smokeFXTimer < Time.time)
			{
				smokeFXTimer = Time.time + 3.0f;
				Instantiate(smokeFX, transform.position, transform.rotation);
			}
			if(hitSound)		
				AudioSource.PlayClipAtPoint(hitSound, transform.position);
			if(healthPoints <= 0)
			{
				healthPoints = 0;
				setDestroyState(3);
				if(ExplosionFX)Instantiate(ExplosionFX, this.transform.position, this.transform.rotation);
				if(ExplosionSound)		
					AudioSource.PlayClipAtPoint(ExplosionSound, transform.position);
				
				pt.removeSpawner(this.gameObject);
			}
	}
	
	/// <summary>
	/// Does nothing when the state is unchanged, or when destroyables is null or empty, in which
	/// case reaching state 3 does not remove the spawns here. States 0 to 2 show only their own
	/// stage. State 3 hides every stage, closes any theatre, destroys the spawns, and nulls spawns
	/// and spawnerQty so nothing can spawn again.
	/// </summary>
	private void setDestroyState(int inState)
	{		
		if(currentDestroyState != inState)
		{
			currentDestroyState = inState;
			if(destroyables != null && (currentDestroyState == 3 || currentDestroyState < destroyables.Length) && destroyables.Length > 0)
			{
				switch(currentDestroyState)
				{
				case 0:
					for(int i = 0; i < destroyables.Length; i++)
					{
						destroyables[i].SetActiveRecursively(false);
					}
					destroyables[currentDestroyState].SetActiveRecursively(true);
					break;
				case 1:
					for(int i = 0; i < destroyables.Length; i++)
					{
						destroyables[i].SetActiveRecursively(false);
					}
					destroyables[currentDestroyState].SetActiveRecursively(true);
					break;
				case 2:
					for(int i = 0; i < destroyables.Length; i++)
					{
						destroyables[i].SetActiveRecursively(false);
					}
					destroyables[currentDestroyState].SetActiveRecursively(true);
					break;
				case 3:
					for(int i = 0; i < destroyables.Length; i++)
					{
						destroyables[i].SetActiveRecursively(false);
					}
					if(myTheatre != null && battleTheatre != null)
					{
						battleTheatreTrig bt = (battleTheatreTrig)myTheatre.GetComponentInChildren(typeof(battleTheatreTrig));
						bt.deactivateThreatre();
					}else if(myTheatre != null && battleTheatre == null)
					{
						ks.resetBattleTheatre(this.gameObject);
						myTheatre = null;
					}
					if(spawns != null && spawnerQty != null)
					{
						for(int i = 0; i < maxSpawns; i++)
						{
							if(spawns[i])
							{
								spawnerQty[spawnIdx[i]] = 0;
								spawnAIs[i] = null;
								Destroy(spawns[i]);
								spawns[i] = null;
							}
						}
					}
					spawns = null;
					spawnerQty = null;
					if(destroyWhenMT)
					{
						ks.resetBattleTheatre(this.gameObject);
						if(httpM && !isNetSpawner) httpM.delSpawner(mobIdx);
						Destroy(this.gameObject);
					}
					break;
				default:
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Scans every slot, not just the first spawnCount, for any remaining mob.
	/// </summary>
	public bool hasSpawn()
	{
		if(spawns != null)
		{
			for(int i = 0; i < spawns.Length; i++)
			{
				if(spawns[i] != null)
				{
					return true;
				}
			}
		}
		return false;
	}
	
	public bool hasSpawnQty()
	{
		if(spawnerQty != null)
		{
			for(int i = 0; i < spawnerQty.Length; i++)
			{
				if(spawnerQty[i] > 0)
				{
					return true;
				}
			}
		}
		return false;
	}
	

	public GameObject getSpawn(int i)
	{
		if(spawns != null && i < spawns.Length)
		{
			return spawns[i];
		}
		return null;
	}
	
	public static class DESTROY_STATE { public const int DONE = 3; }	// getDestroyState() of a destroyed spawner
	public int getDestroyState()
	{
		return currentDestroyState;
	}

	/// <summary>
	/// Draws the spawn radius in red and the damage radius in blue in the editor.
	/// </summary>
	public void OnDrawGizmos()
	{
		Gizmos.color = new Color(1,0,0,1);
		Gizmos.DrawWireSphere(transform.position, spawnDistance);
		Gizmos.color = new Color(0,0,1,1);
		Gizmos.DrawWireSphere(transform.position, takeDamageRange);
	}	
	
	public void setFleeDelay(float inTimer)
	{
		fleeDelayTimer = inTimer;
	}
	float fleeDelayTimer = 0.0f;
	float checkDestState = 0.0f;
	private int currentDestroyState = -1;
	
	/// <summary>
	/// Once a second, for spawners with a body, if more than one stage object is active, all are
	/// hidden and only the current state's stage is shown again.
	/// </summary>
	void FixedUpdate()
	{
		if(hasNoBody == false)
		if(checkDestState < Time.time)
		{
			checkDestState = Time.time + 1.0f;
			if(destroyables != null)
			if(destroyables.Length > 1)
			{
				// check how many render one destroyable object ...
				int activeCount = 0;
				for(int i = 0; i < destroyables.Length; i++)
				{
					if(destroyables[i].active)activeCount++;
				}
				if(activeCount > 1)
				{
					for(int i = 0; i < destroyables.Length; i++)
					{
						destroyables[i].SetActiveRecursively(false);
					}
					destroyables[currentDestroyState].SetActiveRecursively(true);
				}
			}
		}
	}
	
	int spawnCount = 0;
	/// <summary>
	/// Instantiates the next mob of type i into slot spawnCount and prepares it. It strips the
	/// prefab's AudioListener, retags it as Enemy on layer 15, and adds an AI with default GUI
	/// assets if the prefab lacks one. It sets the team and marks the mob as not the main player.
	/// The prefab must carry IxleniaControls and IxleniaAttack. It returns null when i is out of
	/// range or every slot is filled.
	/// </summary>
	public GameObject createAI(int i, Vector3 pos, Quaternion rot)
	{
		if(i < spawnerTypes.Length && spawnCount < spawns.Length)
		{
			spawns[spawnCount] = (GameObject)Instantiate(spawnerTypes[i], pos, rot);
			// Player-tagged prefabs swap ColourEngine for PackTextureStarter.
			if(spawns[spawnCount].tag.Equals("Player"))
			{
				ColourEngine ce = (ColourEngine)spawns[spawnCount].GetComponent(typeof(ColourEngine));
				if(ce)
				{
					ce.enabled = false;
					Destroy(ce);
				}
				spawns[spawnCount].AddComponent(typeof(PackTextureStarter));
			}
			if(ks.inBattleZone || ks.inBattleGrounds)
			{
				GameObject go = null;
				// In battle zones a team flag is attached, red when the team differs from player
				// 0's and blue otherwise. Its position depends on the mob's name and boss status.
				if(myTeamID != ks.getTeamID(0))
				{
					go = (GameObject)Instantiate(ks.LoadResource("_stuff", "redTeamFlag", typeof(GameObject)));
				}else{
					go = (GameObject)Instantiate(ks.LoadResource("_stuff", "blueTeamFlag", typeof(GameObject)));
				}
				KWASAnimate ka = (KWASAnimate)spawns[spawnCount].GetComponent(typeof(KWASAnimate));
				go.transform.parent = spawns[spawnCount].transform;
				go.transform.localPosition = Vector3.zero;
				go.transform.localRotation = Quaternion.identity;
				if(ks.isBoss(spawns[spawnCount].name))
				{
					MeshRenderer goMesh = (MeshRenderer)go.GetComponentInChildren(typeof(MeshRenderer));
					Vector3 locPos = goMesh.gameObject.transform.localPosition;
					if(spawns[spawnCount].name.IndexOf("StoneBoss") > -1)
					{
						locPos.y = 0.85f;
						goMesh.gameObject.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
						goMesh.gameObject.transform.localRotation = Quaternion.Euler(new Vector3(100, 0, 0));
					}else{
						locPos.y = 0.35f;
					}
					goMesh.gameObject.transform.localPosition = locPos;
				}
				if(spawns[spawnCount].name.IndexOf("wraith_") > -1)
				{
					ka.mount(go.transform, "head");
					MeshRenderer goMesh = (MeshRenderer)go.GetComponentInChildren(typeof(MeshRenderer));
					goMesh.gameObject.transform.localPosition = new Vector3(-0.15f, 0, -0.25f);
					goMesh.gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 90));
				}else{
					ka.mount(go.transform, "neck");
					if(spawns[spawnCount].name.IndexOf("Imp_") > -1 || spawns[spawnCount].name.IndexOf("ninja_") > -1)
					{
						MeshRenderer goMesh = (MeshRenderer)go.GetComponentInChildren(typeof(MeshRenderer));
						if(ks.isBoss(spawns[spawnCount].name))
						{
							goMesh.gameObject.transform.localPosition = new Vector3(-0.35f, 0, 0);
						}else{
							goMesh.gameObject.transform.localPosition = new Vector3(-0.25f, 0, 0);
						}
						goMesh.gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0, 90, 90));
					}
				}
			}
			spawns[spawnCount].tag = "Enemy";
			spawns[spawnCount].layer = 15;
			AudioListener aiAL = (AudioListener)spawns[spawnCount].GetComponent(typeof(AudioListener));
			if(aiAL)
			{
				Destroy(aiAL);	
			}
			spawnAIs[spawnCount] = (AIIxleniaShade)spawns[spawnCount].GetComponent(typeof(AIIxleniaShade));
			if(!spawnAIs[spawnCount])
			{
				spawnAIs[spawnCount] = (AIIxleniaShade)spawns[spawnCount].AddComponent(typeof(AIIxleniaShade));
				spawns[spawnCount].AddComponent(typeof(AIPaths));
				spawnAIs[spawnCount].numberFont = ks.numberFont;
				spawnAIs[spawnCount].healthBar = ks.healthBar;
				spawnAIs[spawnCount].healthBarBG = ks.healthBarBG;
				MouseOverObj moo = (MouseOverObj)spawns[spawnCount].AddComponent(typeof(MouseOverObj));
				// Every one of the 12 language entries gets the prefab's name as the mouse-over
				// text.
				moo.mouseOverText = new string[12];
				for(int j = 0; j < moo.mouseOverText.Length; j++)
				{
					moo.mouseOverText[j] = spawnerTypes[i].name;
				}
			}
			IxleniaControls kc = (IxleniaControls)spawns[spawnCount].GetComponent(typeof(IxleniaControls));
			kc.monsterMount = true;
			spawnAIs[spawnCount].ais = this;			
			IxleniaAttack kb = (IxleniaAttack)spawns[spawnCount].GetComponent(typeof(IxleniaAttack));
			kb.setTeamID(myTeamID);
			kb.setIsMainPlayer(false); // don't feed a spawner an xp!
			if(kb.isRangeFighter)
			{
				kb.rangeAttackDist = 25.0f;
			}
			if(preSpawn)
			{
				spawnAIs[spawnCount].useAIPaths = useAIPaths;
				KWASAnimate kwa = (KWASAnimate)spawns[spawnCount].GetComponent(typeof(KWASAnimate));
				
				if(ks.inBattleZone || ks.inBattleGrounds)
				{
					if(GameObject.Find("PathControl"))
					{
						spawnAIs[spawnCount].useAIPaths = true;
					}else{
						spawnAIs[spawnCount].useAIPaths = false;
					}
					kwa.useDelay = false;
				}else{
					kwa.useDelay = true;
				}
			
			}
			spawnIdx[spawnCount] = i;	
			// A theatre set up without a theatre prefab gives the mob a 200-unit attack distance.
			if(battleTheatre == null && myTheatre != null)
			{
				spawnAIs[spawnCount].attackDistance = 200.0f;
				spawnAIs[spawnCount].setOrigAttackDistance(200.0f);
				kb.attackDistance = 200.0f;
			}			
			// One unit of the type's quantity is used up, and the slot is claimed by advancing
			// spawnCount.
			spawnerQty[i]--;
			GameObject myRetObj = spawns[spawnCount];
			spawnCount++;

			return myRetObj;
		}else{
			return null;
		}
	}
	
	public int getMobIDX()
	{
		return mobIdx;	
	}
	public void setMobIDX(int idx)
	{
		mobIdx = idx;
	}
	
	public float getHealthPercent()
	{
		return healthPercent;	
	}
	
	/// <summary>
	/// Truncates to whole points. Example: full 200 at 0.333 gives 66, so healthPercent becomes
	/// 0.33; the destroy stage is not changed.
	/// </summary>
	public void setNetHealth(float percent)
	{
		healthPoints = (int)(fullHealthPoints* percent);
		healthPercent = (float)healthPoints/(float)fullHealthPoints;
	}
	
	/// <summary>
	/// Also refills current health to the new full value, so a level change restores the spawner to
	/// full health.
	/// </summary>
	public void setFullHealthPoints(int inPoints)
	{
		int hp = inPoints;
		fullHealthPoints = hp;
		healthPoints = hp;
		healthPercent = (float)healthPoints/(float)fullHealthPoints;
	}
	
	/// <summary>
	/// lastMoveTime throttles prespawned mob orders, and lastMoveObj is the single marker transform
	/// they walk to; OnDisable destroys it.
	/// </summary>
	float lastMoveTime = 0.0f;
	GameObject lastMoveObj = null;
}
