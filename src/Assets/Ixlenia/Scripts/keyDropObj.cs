/*
 * Watches a set of key objects and, once they reach the chosen state, fires an event: it plays
 * every AudioSource on the object, turns on the particle effects, activates activateObjs, and then
 * either fades and destroys the object or drops it under physics. Enabling starts init, which
 * hides the effects and may remove the object early. Unless OnlyDestroyOnStart is set, init then
 * starts watchIt, which polls every two seconds and waits while the player is still in the
 * theatre. Disabling stops all of these coroutines.
 */
using UnityEngine;
using System.Collections;

public class keyDropObj : MonoBehaviour {
	
	public float startDelay;
	public GameObject[] theKeys;
	public bool destroyObject;
	public bool destroyOnlyWhenNull;
	public GameObject DestroyCamera;
	public GameObject[] activateObjs;
	public GameObject[] particleFXs;
	public float delayBeforeDrop;
	public bool OnlyDestroyOnStart;
	public bool fireWhenKeysAreOff = true;
	
	private MouseOver3D mo;
	private IxleniaSelect ks;
	
	IEnumerator init() {
		if(particleFXs != null) {
			for(int i = 0 ; i < particleFXs.Length ; i++) {
				if(particleFXs[i] != null) {
					particleFXs[i].active = false;
				}
			}
		}
		if(theKeys != null && theKeys.Length > 0) {
			if(theKeys[0] != null) {
				// Polls every half second until _PlayerSelect exists and has a current character
				// in slot 0. ks stays set afterwards for the theatre check in watchIt.
				while(Application.isPlaying) {
					yield return new WaitForSeconds(0.5f);
					if(GameObject.Find("_PlayerSelect")) {
						ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
						if(ks != null && ks.getCurrentIxlenia(0) != null) {
							// The realm is matched by the first key's object name, and a match
							// destroys this object before any watching starts.
							if(ks.KaRa_hasRealm(theKeys[0].name)) {
								Destroy(gameObject);
								yield break;
							}
							break;
						}
					}
				}
			}
			if(!OnlyDestroyOnStart) {
				StartCoroutine(watchIt());
			}
		}
	}
	
	void OnEnable() {
		StartCoroutine(init());
	}
	
	void OnDisable() {
		StopAllCoroutines();
	}
	
	void playAudio() {
		Component[] sources = gameObject.GetComponents(typeof(AudioSource));
		if(sources != null) {
			for(int i = 0 ; i < sources.Length ; i++) {
				AudioSource ad = (AudioSource)sources[i];
				ad.Play();
			}
		}
	}
	
	IEnumerator watchIt() {
		while(theKeys != null && Application.isPlaying) {
			yield return new WaitForSeconds(2.0f);
			
			if(ks && ks.PlayerStillInTheatre())
				continue;
			
			bool fire = true;
			// With fireWhenKeysAreOff, any key still present blocks firing: when
			// destroyOnlyWhenNull is set the key must be destroyed (null), otherwise being
			// inactive is enough. Without fireWhenKeysAreOff, every key must exist and be active.
			if(fireWhenKeysAreOff) {
				for(int i = 0 ; i < theKeys.Length ; i++) {
					if(destroyOnlyWhenNull && theKeys[i] != null) {
						fire = false;
						break;
					}
					if(!destroyOnlyWhenNull && theKeys[i] != null && theKeys[i].active) {
						fire = false;
						break;
					}
				}
			}
			else {
				for(int i = 0 ; i < theKeys.Length ; i++) {
					if(theKeys[i] == null || !theKeys[i].active) {
						fire = false;
						break;
					}
				}
			}
			
			if(fire) {
				playAudio();
				if(particleFXs != null) {
					for(int i = 0 ; i < particleFXs.Length ; i++) {
						if(particleFXs[i] != null) {
							particleFXs[i].active = true;
						}
					}
				}
				if(destroyObject) {
					StartCoroutine(DoDestroy());
				}
				else if(delayBeforeDrop > 0) {
					StartCoroutine(delayed());
				}
				else {
					dropIt();
				}
				// Clearing theKeys makes the while check fail on the next pass, so the event fires
				// only once.
				theKeys = null;
				if(activateObjs != null) {
					for(int i = 0 ; i < activateObjs.Length ; i++) {
						if(activateObjs[i] != null) {
							activateObjs[i].SetActiveRecursively(true);
						}
					}
				}
			}
		}
	}
	
	IEnumerator DoDestroy() {
		if(startDelay != 0)
			yield return new WaitForSeconds(startDelay);
		
		toggleDestroyCam();
		
		string tintName = null;
		// The first of these tint properties that the material has is the one faded. If it has
		// none, the object just waits two seconds before the quest step.
		if(renderer != null) {
			if(renderer.material.HasProperty("_Tint"))
				tintName = "_Tint";
			else if(renderer.material.HasProperty("_TintColor"))
				tintName = "_TintColor";
			else if(renderer.material.HasProperty("Tint"))
				tintName = "Tint";
			else if(renderer.material.HasProperty("_Color"))
				tintName = "_Color";
			else if(renderer.material.HasProperty("Color"))
				tintName = "Color";
		}
		
		if(tintName != null && tintName.Length > 0) {
			Color col = renderer.material.GetColor(tintName);
			// Ten steps of ×0.9 every 0.2 s leave about 0.35 of the original colour (0.9^10) after
			// two seconds, matching the fallback wait. Alpha is scaled along with the colour
			// channels.
			for(int i = 0 ; i < 10 ; i++) {
				col = col * 0.9f;
				renderer.material.SetVector(tintName, col);
				yield return new WaitForSeconds(0.2f);
			}
		}
		else {
			yield return new WaitForSeconds(2.0f);
		}
		
		QuestComplete qc = (QuestComplete)gameObject.GetComponent(typeof(QuestComplete));
		if(qc) {
			IxleniaSelect kSelect = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
			// The quest advances only if the current scene and act match the ones on
			// QuestComplete. The XP added is one more than getMaxXP(0), and the game is then
			// saved.
			if(kSelect.gameScene == qc.scene && kSelect.gameAct == qc.act) {
				kSelect.gameAct++;
				int xp = kSelect.getMaxXP(0) + 1;
				kSelect.addToXP(0, xp);
				kSelect.NPCQuest_SaveGame();
			}
		}
		Destroy(gameObject);
	}
	
	IEnumerator delayed() {
		if(startDelay != 0)
			yield return new WaitForSeconds(startDelay);
		
		toggleDestroyCam();
		yield return new WaitForSeconds(delayBeforeDrop);
		dropIt();
	}
	
	void dropIt() {
		toggleDestroyCam();
		Rigidbody rb = (Rigidbody)gameObject.GetComponent(typeof(Rigidbody));
		if(rb) {
			// Turning off isKinematic hands the body to physics, and a downward force of one unit
			// applied one unit above its position starts the fall.
			rb.isKinematic = false;
			rb.AddForceAtPosition(-Vector3.up, gameObject.transform.position + Vector3.up);
		}
		RotateObject ror = (RotateObject)gameObject.GetComponent(typeof(RotateObject));
		if(ror) {
			Destroy(ror);
		}
	}
	
	void toggleDestroyCam() {
		if(DestroyCamera == null)
			return;
		
		DestroyCamera.SetActiveRecursively(true);
		GameObject go = GameObject.Find("Player_Camera");
		mo = (MouseOver3D)go.GetComponent(typeof(MouseOver3D));
		if(mo.getMap()) {
			mo.setMap(false);
		}
		mo.resetMap();
	}
}
