/*
 * Shows a talk marker on a quest NPC while the game scene equals scene and the act is one of acts,
 * checked once a second by a coroutine. Activating the NPC hides the marker and, for a matching
 * act, advances the act, grants XP and saves. Once the game moves past this scene, the component
 * removes itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class NPC_Quest : MonoBehaviour {
		
    public int scene;
    public int[] acts;
    
    private IxleniaSelect ks;

    IEnumerator watchIt (){

    	// Ends when the component is disabled; enabling it again does not restart the loop.
    	while (Application.isPlaying && enabled) {

    	   if (ks == null) ks = (IxleniaSelect ) GameObject.Find ("_PlayerSelect").GetComponent (typeof(IxleniaSelect));
    	   if (ks != null && ks.getCurrentIxlenia(0) != null) {

				if (ks.gameScene > scene) {
           	 		// Removes only this component, not the NPC object.
           	 		Destroy (this);
           	 		yield break;
           	 	}
           	 	else if (ks.gameScene == scene) {
       				for (int i=0; i < acts.Length; i++) {
           				
           				if (ks.gameAct == acts[i]) {
           					
 	 						Transform aTalk = gameObject.transform.Find ("talk");
							if (aTalk) {
   	 							MeshRenderer aMesh = (MeshRenderer) aTalk.GetComponent (typeof(MeshRenderer));
   	 							aMesh.enabled = true;
 	 						}
 	 						break;
						}
					}
				}				
			}
			yield return new WaitForSeconds (1);
		}
    }
    
    void Start () {
    
    	ks = (IxleniaSelect ) GameObject.Find ("_PlayerSelect").GetComponent (typeof(IxleniaSelect));
    	if (acts != null && acts.Length > 0 ) {
    		StartCoroutine (watchIt());
        }
        else {
        	// With no acts there is nothing to watch, so the component is switched off.
        	this.enabled = false;
        }
    }
    
    void doNPC () {
    	
	 	Transform aTalk = gameObject.transform.Find ("talk");
		if (aTalk) {
   	 		MeshRenderer aMesh = (MeshRenderer) aTalk.GetComponent (typeof(MeshRenderer));
   	 		aMesh.enabled = false;
 	 	}
    	
    	// In demo story or tutorial mode, an NPC with a single act only hides its marker and turns
    	// itself off without advancing.
    	if (ks.webQuestIsDemoStoryMode || ks.isTutorial) {
    		if (acts.Length == 1) {
    			this.enabled = false;
    			return; 
			}
		}
    	
    	if (ks.gameScene == scene && acts != null && acts.Length > 0) {
    		for (int i=0; i < acts.Length; i++) {
    			if (ks.gameAct == acts[i]) {
    				ks.gameAct++;
    				// Grants one more than getMaxXP returns for the first character.
    				int maxxp = ks.getMaxXP (0) + 1;
    				ks.addToXP (0, maxxp);
    				ks.NPCQuest_SaveGame();
    				// Stops at the first match, so one activation advances the act at most once
    				// even if acts also lists the next act.
    				break;	
    			}
  			}
    	}
    }
}
