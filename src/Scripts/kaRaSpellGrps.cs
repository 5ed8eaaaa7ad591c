/*
 * Shows one spell group at a time and hides the spell icons the current character lacks. Start
 * hides every group except index 0 and caches the IxleniaSelect found on "_PlayerSelect".
 * showSpellGroup hides all groups, activates the requested one and looks up that selector again if
 * it is still unset. It then filters the group's MouseOverObj children against the character's
 * spells.
 */
using UnityEngine;

public class kaRaSpellGrps : MonoBehaviour {

public GameObject[]spellGroups;
IxleniaSelect ks;


void Start () 
	{
	if(spellGroups==null){return;}
	if(GameObject.Find("_PlayerSelect")){
		ks=(IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		}
	
	// Starting at 1 leaves the first group visible at startup.
	for(int c=1;c<spellGroups.Length;c++){
		if(spellGroups[c]!=null){
			spellGroups[c].SetActiveRecursively(false);
			}
		}
	}


public void showSpellGroup(int num){
	if(spellGroups==null){return;}
	int c=0;
	for(c=0;c<spellGroups.Length;c++){
		if(spellGroups[c]!=null){
			spellGroups[c].SetActiveRecursively(false);
			
			}
		}			
	if(spellGroups!=null&&num<spellGroups.Length&&spellGroups[num]!=null){
		spellGroups[num].SetActiveRecursively(true);
		}
		
	if(ks==null){
		if(GameObject.Find("_PlayerSelect")){
		ks=(IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		
			}
		}
	
	// An out-of-range or empty slot returns here with every group left hidden.
	if(spellGroups==null||num>=spellGroups.Length||spellGroups[num]==null){return;}
	
	Component[]picks=spellGroups[num].GetComponentsInChildren(typeof(MouseOverObj));
	// Reads the spells component from the character in slot 0 of the cached selector.
	spells spellList=(spells)ks.getCurrentIxlenia(0).GetComponent(typeof(spells));
	if(spellList){
		for(c=0;c<picks.Length;c++){
			MouseOverObj tempSpellObj=(MouseOverObj)picks[c];
			
			// Each child's GameObject name serves as the spell key checked against that character.
			if(spellList.ixleniaHasSpell(0,(((Component)tempSpellObj).gameObject.name))==false)
			 {
				((Component)tempSpellObj).gameObject.SetActiveRecursively(false);		
				}
			}
		}
	}

}
