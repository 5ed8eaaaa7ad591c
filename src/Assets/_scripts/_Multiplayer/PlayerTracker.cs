/*
 * Keeps the lists of live spawners and actors for a multiplayer session, and answers queries about
 * them by list index. Spawners and actors are stored as small structs in ArrayLists, and the
 * getters take an index into those lists. addActor gives each actor a running network number and
 * reads the actor's AIIxleniaShade component; the AI getters pass through to that component. The
 * closest-actor searches filter each candidate through getActorPos, which returns Vector3.zero for
 * anything excluded by team, death, the ignore flag or a lost transform. They then pick the
 * smallest squared distance.
 */
using UnityEngine;
using System.Collections;

public class PlayerTracker : MonoBehaviour {
	/// <summary>
	/// One tracked actor. The GameObject, transform, attack component and AI component are cached
	/// once, in addActor.
	/// </summary>
	private struct actor_s {
		public GameObject	go;
		public Transform	actor;
		public IxleniaAttack ka;
		public string 		mtype;
		public AIIxleniaShade	ais;

		/// <summary>
		/// Set by setActorIgnore. When true, getActorPos returns Vector3.zero for this actor, so
		/// the closest-actor searches skip it.
		/// </summary>
		public bool			ignoreActor;
	}

	private struct spawner_s {
		public GameObject 	go;
		public AISpawner	ka;
	}

	/// <summary>
	/// Next network number to hand out. It goes up once per addActor call, even when the actor has
	/// no AIIxleniaShade.
	/// </summary>
	private int 	netID;
	private ArrayList spawners = new ArrayList();
	private ArrayList actors   = new ArrayList();

	public void			addSpawner(GameObject go) {
		spawner_s	sd;

		sd.go = go;
		// The AISpawner is looked up once, on this object or its children, and cached. If there is
		// none, getSpawnerKA returns null for this entry.
		sd.ka = (AISpawner)sd.go.GetComponentInChildren(typeof(AISpawner));

		spawners.Add(sd);
	}

	public void			removeSpawner(GameObject go) {
		int			count = spawners.Count;
		
		// Removes only the first entry matching go; a duplicate registration would stay in the
		// list.
		for (int i = 0; i < count; i++) {
			if (((spawner_s)spawners[i]).go == go) {
				spawners.RemoveAt(i);
				break;
			}
		}
	}

	public int			getSpawnerCount() {
		return spawners.Count;
	}

	public Vector3		getSpawnerPos(int i) {
		if (i < spawners.Count) {
			spawner_s	sd = (spawner_s)spawners[i];
			// A destroyed or inactive spawner reports Vector3.zero, the same value an out-of-range
			// index gives.
			if (sd.go && sd.go.active) 
				return sd.go.transform.position;
		}
		
		return Vector3.zero;		
	}

	public AISpawner	getSpawnerKA(int i) {
		if (i < spawners.Count) {
			return ((spawner_s)spawners[i]).ka;
		}
		
		return null;		
	}

	// called to tell us a new actor was instantiated
	public void			addActor(GameObject go, IxleniaAttack inKA) {

		actor_s		ad = new actor_s();
		
		ad.go 		= go;
		ad.actor 	= ad.go.transform;
		ad.ka       = inKA;
		ad.ignoreActor = false;
		
		// normalize name
		ad.mtype = ad.go.name.Replace("(Clone)", "");

		ad.ais = (AIIxleniaShade)go.GetComponent(typeof(AIIxleniaShade));
		if (ad.ais) {
			ad.ais.setNetID(netID);
		}
		netID++;
		
		actors.Add(ad);
	}
	
	public void 		removeActor(GameObject go) {
		int			count = actors.Count;
		
		for (int i=0;i<count;i++) {
			if (((actor_s)actors[i]).go == go) {
				actors.RemoveAt(i);
				break;
			}
		}
	}
	
	public int 			getActorCount() {
		return actors.Count;
	}
	
	public GameObject	getActor(int i) {
		if (i < actors.Count) {
			actor_s	ad;
			
			ad = (actor_s)actors[i];
			
			// When the transform has been destroyed, the stale entry is dropped here. Every later
			// entry moves down one index, and the caller gets null.
			if (ad.actor==null) {
				actors.RemoveAt(i);
				return null;
			}
			
			return ad.actor.gameObject;
		}
		
		return null;
	}
	
	
	public string		getActorMType(int i) {
		if (i < actors.Count) {
			actor_s	ad;
			
			ad = (actor_s)actors[i];
			
			return ad.mtype;
		}
		
		return "";
	}
	
	public int		getActorAISNetID(int i) {
		if (i < actors.Count) {
			actor_s	ad;

			ad = (actor_s)actors[i];
	
			if (ad.ais) 
				return ad.ais.getNetID();
		}
		
		return 0;
	}
	
	public Vector3		getActorAISNTPos(int i) {
		if (i < actors.Count) {
			actor_s	ad;

			ad = (actor_s)actors[i];
			
			if (ad.ais) 
				return ad.ais.getNetTargetPos();
		}
		
		return Vector3.zero;
	}

	public bool		getActorAISAttacking(int i) {
		if (i < actors.Count) {
			actor_s	ad;

			ad = (actor_s)actors[i];
			
			if (ad.ais) 
				return ad.ais.IsAttacking();
		}
		
		return false;
	}

	public GameObject	getActorAISTarget(int i) {
		if (i < actors.Count) {
			actor_s	ad;
			
			ad = (actor_s)actors[i];
			
			if (ad.ais && ad.ais.getTarget()) 
				return ad.ais.getTarget().gameObject;
		}
		
		return null;
	}
	
	public int		getActorAISMobIDX(int i) {
		if (i < actors.Count) {
			actor_s	ad;
			
			ad = (actor_s)actors[i];
			
			// the ai's net id is not sync'd with us since the ai may have jumped around too much
			// by the time we get up... just send the index to the mob type.
			if (ad.ais && ad.ais.ais)
				return ad.ais.ais.getMobIDX();
		}
		
		return 0;
	}
	
	
	
	public bool			IsNetMob(int i) {
		if (i < actors.Count) {
			
			actor_s	ad = (actor_s)actors[i];
			
			if (ad.ais)
				return ad.ais.IsNetMob();
		}
		
		return false;
	}
	
	
	
	public IxleniaAttack getActorKA(int i) {
		if (i < actors.Count) {
			return ((actor_s)actors[i]).ka;
		}
	
		return null;
	}

	public Vector3		getActorPos(int myTeamID, int i, bool lookingForFriend) {
		if (i < actors.Count) {
			actor_s	ad;
			
			ad = (actor_s)actors[i];
			
			// Team and death checks are only reached while the transform still exists and the
			// actor isn't ignored. Any filtered actor comes back as Vector3.zero rather than null.
			if (ad.actor != null && !ad.ignoreActor) {
				if (lookingForFriend) {
					// return the position to a friend
					if (ad.ka.getTeamID() == myTeamID) {
						return ad.actor.position;
					}
				} else {
					// return a foe
					if (ad.ka.getTeamID() != myTeamID && !ad.ka.IsDead()) {
						return ad.actor.position;
					}
				}
				
				// filtered positions return 0,0,0
				return Vector3.zero;
			}
		}
		
		// index out of range
		return Vector3.zero;
	}
	
	public void		setActorIgnore(GameObject go, bool inBool) {
		int	count = actors.Count;
		
		for (int i=0;i<count;i++) {
			actor_s	ad = (actor_s)actors[i];
			
			if (ad.go == go) {
				// actor_s is a struct, so ad is a copy. The list slot has to be overwritten with
				// the modified copy, or the flag change would be lost.
				ad.ignoreActor = inBool;
				actors[i] = ad;
				break;
			}
		}
	}

	public Transform getClosetsActor(Vector3 myPos, int myTeamID, bool lookingForFriend) {
		// This is compared with squared distance, so the real cutoff is 5000 units: 5000 * 5000 =
		// 25,000,000.
		float		maxDist   = 25000000.0f; // set max distance far beyond any known point
		int      actorIndex		= -1;
		Vector3  distv;

		for (int i=0;i<getActorCount();i++) {
			// Vector3.zero is the "filtered out" signal. An actor standing exactly at the origin
			// is therefore skipped as well.
			if (getActorPos(myTeamID, i, lookingForFriend) == Vector3.zero) {
				continue;
			}

			if (!lookingForFriend && getActorKA(i).IsDead()) {
				continue;
			}

			
			distv = myPos - getActorPos(myTeamID, i, lookingForFriend);
			if (distv.sqrMagnitude < maxDist) {
				actorIndex	   = i;
				maxDist = distv.sqrMagnitude;
			}
		}


		if (actorIndex != -1)
			return getActor(actorIndex).transform;

		return null;
	}

	public Transform getClosetsActor(Vector3 myPos, int myTeamID, bool lookingForFriend, float inDist) {
		// Squared once so it can be compared with sqrMagnitude. For example, inDist 10 gives 100,
		// so an actor 8 units away (64) qualifies and one 11 units away (121) does not.
		float		maxDist   =  inDist * inDist; // set max distance 
		float		maxDist2  = 25000000.0f; // set max distance far beyond any known point
		int      actorIndex		= -1;
		Vector3  distv;

		for (int i=0;i<getActorCount();i++) {
			if (getActorPos(myTeamID, i, lookingForFriend) == Vector3.zero) {
				continue;
			}
			
			if (!lookingForFriend && getActorKA(i).IsDead()) {
				continue;
			}

			
			distv = myPos - getActorPos(myTeamID, i, lookingForFriend);
			// maxDist stays fixed as the radius limit, while maxDist2 shrinks to the best distance
			// found so far. The result is the nearest actor inside the radius.
			if (distv.sqrMagnitude < maxDist && distv.sqrMagnitude < maxDist2) {
				actorIndex	   = i;
				maxDist2 = distv.sqrMagnitude;
			}
		}
		
		
		if (actorIndex != -1)
			return getActor(actorIndex).transform;
		
		return null;
	}


	public int getClosetsActorIndex(Vector3 myPos, int myTeamID, bool lookingForFriend) {
		float		maxDist   = 25000000.0f; // set max distance far beyond any known point
		int      actorIndex		= -1;
		Vector3  distv;
		
		for (int i=0;i<getActorCount();i++) {
			if (getActorPos(myTeamID, i, lookingForFriend) == Vector3.zero) {
				continue;
			}
			
			if (!lookingForFriend && getActorKA(i).IsDead()) {
				continue;
			}
			
			distv = myPos - getActorPos(myTeamID, i, lookingForFriend);
			if (distv.sqrMagnitude < maxDist) {
				actorIndex	   = i;
				maxDist = distv.sqrMagnitude;
			}
		}
		
		// The result is -1 when no actor passes the filters.
		return actorIndex;
	}

}
