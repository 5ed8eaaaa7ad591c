/*
 * Runs a boss's defeat sequence once every key object has been destroyed. On enable, init hides
 * the particle effects and, if a first key is assigned, polls every half second until
 * "_PlayerSelect" has an IxleniaSelect with a current selection for index 0, then starts watchIt.
 * watchIt checks the keys every two seconds, skipping checks while the player is still in the
 * theatre. Once all slots read null, it closes the map, shows the death camera and effects, fades
 * and drops the mesh parts, then reveals the dead version, releases the eyes, drops an item and
 * destroys the boss. Disabling stops both coroutines, and re-enabling restarts from init.
 */
using UnityEngine;
using System.Collections;

public class KaBoss : MonoBehaviour {
	
	/// <summary>
	/// Unity reports destroyed objects as null, so a key counts as found once its object is
	/// destroyed.
	/// </summary>
	public GameObject[] theKeys;
	public GameObject[] particleFXs;
	public GameObject DeathCam;
	public GameObject deadVersion;
	public GameObject eyes;
	IxleniaSelect ks;

	IEnumerator init() {
		if(particleFXs != null){
			for(int i=0; i<particleFXs.Length; i++){
				particleFXs[i].SetActiveRecursively(false);
			}
		}
		// Without a first key the watcher never starts, so the boss is never defeated this way.
		if(theKeys != null && theKeys.Length > 0 && theKeys[0] != null){
			while(Application.isPlaying){
				yield return new WaitForSeconds(0.5f);
				if(GameObject.Find("_PlayerSelect")){
					ks = GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect)) as IxleniaSelect;
					// Index 0 is checked because watchIt depends on ks for the theatre test.
					if(ks != null && ks.getCurrentIxlenia(0) != null){
						break;
					}
				}
			}
			// watch it
			StartCoroutine(watchIt());
		}
	}
	
	void OnEnable(){
		StartCoroutine(init());
	}
	
	void OnDisable(){
		StopAllCoroutines();
	}
	
	
	IEnumerator watchIt() {
		MouseOver3D mo = null;
		
		if(theKeys != null && Application.isPlaying){
			// wait until all keys were found
			while(Application.isPlaying){
				yield return new WaitForSeconds(2);
				if(ks && ks.PlayerStillInTheatre()){
					continue;
				}
				bool allKeysFound = true;
				for(int i=0; i<theKeys.Length; i++){
					if(theKeys[i] != null){
						allKeysFound = false;
						break;
					}
				}
				if(allKeysFound){
					mo = GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D)) as MouseOver3D;
					if(mo.getMap()){  // close map if its open
						mo.setMap(false);
					}
							
					if(DeathCam){
						DeathCam.SetActiveRecursively(true);
					}
					if(particleFXs != null){
						for(int i=0; i<particleFXs.Length; i++){
							particleFXs[i].SetActiveRecursively(true);
						}
					}
					// fade out (untilt its invisiable)
					Component[] meshFilters = gameObject.GetComponentsInChildren(typeof(MeshRenderer));
					for (int i = 0; i < meshFilters.Length; i++) {
						MeshRenderer xrenderer = (MeshRenderer)meshFilters[i];
						// Each renderer gets fresh Material copies (same shader, properties and
						// main texture), and the fade below writes only to these copies.
						Material[] meats = new Material[xrenderer.materials.Length];
						for (int j = 0; j < xrenderer.materials.Length; j++) {
							meats[j] = new Material(xrenderer.materials[j].shader);
							meats[j].CopyPropertiesFromMaterial(xrenderer.materials[j]);
							meats[j].mainTexture = xrenderer.materials[j].mainTexture;
						}
						xrenderer.materials = meats;
					}
			        yield return new WaitForSeconds(6);
					// Starts at alpha 1 so the loop runs at least once.
					Color opacity = Color.gray;
					opacity.a = 1f;
					// The whole colour, not just alpha, is scaled by 0.95 every 0.2 s: 0.95^23 ≈
					// 0.307 and 0.95^24 ≈ 0.292, so about 24 passes, roughly 4.8 s. The test reads
					// the last renderer processed that has _Color.
					while (opacity.a > 0.3f ){  // do NOT fade until completly invisible, otherwise you can not see the animation fade out
						for (int i = 0; i < meshFilters.Length; i++) {
							MeshRenderer xrenderer = (MeshRenderer)meshFilters[i];
							if(xrenderer.materials[0].HasProperty("_Color")){
								opacity = xrenderer.materials[0].GetColor("_Color");
								opacity = opacity * 0.95f;
								for(int j=0; j<xrenderer.materials.Length; j++){
									if(xrenderer.materials[j].HasProperty("_Color")){
										xrenderer.materials[j].SetColor("_Color", opacity);
									}
								}
							}
						}
						yield return new WaitForSeconds(0.2f);
					}
				    for (int i = 0; i < meshFilters.Length; i++) {
						MeshRenderer xrenderer = (MeshRenderer)meshFilters[i];
						// The eyes stay attached here and are released after the sequence.
						if(xrenderer.gameObject != eyes){
							Rigidbody rbay = xrenderer.gameObject.GetComponent(typeof(Rigidbody)) as Rigidbody;
							if(rbay){
						        rbay.isKinematic = false;
								xrenderer.gameObject.transform.parent = null;
							}
						}
						// The half-second wait per renderer makes the parts fall one after
						// another.
						yield return new WaitForSeconds(0.5f);
  				    }
					gameObject.audio.Play();
					yield return new WaitForSeconds(4);
					break;
				}
			}
		}
		if(deadVersion){
			deadVersion.SetActiveRecursively(true);
		}
		if(eyes){
	        eyes.transform.parent = null;
			Rigidbody rby = eyes.GetComponent(typeof(Rigidbody)) as Rigidbody;
			if(rby){
		        rby.isKinematic = false;
			}
		}
		if(GameObject.Find("InventoryCam")){
			Inventory inv = GameObject.Find("InventoryCam").GetComponent(typeof(Inventory)) as Inventory;
			// The item drops at the eyes if they exist, else at the boss.
			inv.DropBossRandomItem(eyes ? eyes.transform.position : transform.position);
		}
		Destroy(gameObject);
		if(mo != null){
			mo.resetMap();
		}
    }
}
