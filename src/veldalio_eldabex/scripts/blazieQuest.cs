/*
 * Polls quest progress every 0.2 seconds. Until entry -1 is read, it shows the quest giver's talk
 * marker. After that it activates Tomes in array order while each one's page is recorded as read.
 * Once the whole array has been read in sequence, it hides the quest giver and shows the henchman
 * object.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class blazieQuest : MonoBehaviour
{
	public GameObject blazieQuestie;
	public GameObject blazieHenchie;
	public GameObject[] Tomes;
	
	private IxleniaSelect ks;

	// Use this for initialization
	private void Start () {
		ks = (IxleniaSelect) GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		
		StartCoroutine(startAct());	
	}
	
	IEnumerator startAct()
    {
        while(true) {           
            yield return new WaitForSeconds(0.2f);
            
            bool allTomes = false;
            if(ks.tomeHasBeenRead(0,-1) == false && blazieQuestie) {
            	Transform talkGO = 	blazieQuestie.transform.Find("talk");
            	if(talkGO) {
            		MeshRenderer mr = (MeshRenderer) talkGO.GetComponent(typeof(MeshRenderer));
            		mr.enabled = true;
            	}
            } else {
	            if(Tomes!=null) {
	            	for(int i=0;i<Tomes.Length;++i) {
	            		// enable the tome
	            		int tpNum = int.Parse(Tomes[i].name.Replace("storetome_page",""));
	            		if(ks.tomeHasBeenRead(0,tpNum)) {
	            			Tomes[i].SetActiveRecursively(true);
	            			if(i==Tomes.Length-1) {
	            				allTomes = true;
	            			}
	            		} else {
	            			// The loop stops at the first unread page, so allTomes stays false and
	            			// later tomes are left as they are.
	            			break;
	            		}
	            	}
	            }
            }
            if(allTomes) {
            	if(blazieQuestie) {
            		blazieQuestie.SetActiveRecursively(false);
            	}
            	if(blazieHenchie) {
            		blazieHenchie.SetActiveRecursively(true);
            	}
            }
        }
    }
}
