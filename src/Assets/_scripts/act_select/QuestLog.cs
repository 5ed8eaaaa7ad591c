/*
 * Shows the current quest's title and text on the world map in the player's chosen language. A
 * coroutine polls IxleniaSelect once a second. When the game scene or act changes, it flashes the
 * quest's map area and writes that act's title and details to the worldMapGUI on "Player_Camera".
 * Acts are numbered from 1, so act n reads element n-1 of questAreas and of each per-language
 * string array. Act 0, or an act past questAreas.Length, clears the map text.
 */
using UnityEngine;
using System.Collections;

public class QuestLog : MonoBehaviour {
	
	/// <summary>
	/// One entry per act, indexed by act-1. Its length sets the bounds check for every title and
	/// details array too, so each language array needs at least this many entries.
	/// </summary>
	public worldMapGUI.KE_AREA[] questAreas;
	public GameObject[] questNPC;
	
	public string[] questTitles;
	public string[] questDetails;
	
	public string[] questTitles_chinese;
	public string[] questDetails_chinese;
	
	public string[] questTitles_dutch;
	public string[] questDetails_dutch;
	
	public string[] questTitles_french;
	public string[] questDetails_french;
	
	public string[] questTitles_german;
	public string[] questDetails_german;

	public string[] questTitles_greek;
	public string[] questDetails_greek;

	public string[] questTitles_italian;
	public string[] questDetails_italian;
	
	public string[] questTitles_japanese;
	public string[] questDetails_japanese;

	public string[] questTitles_korean;
	public string[] questDetails_korean;

	public string[] questTitles_portugues;
	public string[] questDetails_portugues;
	
	public string[] questTitles_russian;
	public string[] questDetails_russian;
	
	public string[] questTitles_spanish;
	public string[] questDetails_spanish;
	
	private IxleniaSelect 	ks;
	private MouseOver3D	mo;
	
	/// <summary>
	/// Last scene and act pushed to the map. Both start at 0, which counts as "no quest", so the
	/// first real act seen triggers an update.
	/// </summary>
	private int				scene = 0;
	private int				act	= 0;
	
	// Use this for initialization
	void Start () 
	{
		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		// No watcher is started in select, tutorial, demo or intro modes, so the map text is never
		// set in those modes.
		if (!ks.isInSelectMode && !ks.isTutorial && !ks.isDemoMode && !ks.isIntro) {
			StartCoroutine(watchIt());
		}
	}
	
	string getTitle(int lang) {
		string mystr = "";
		// Language IDs 0 through 11 choose an array. Any other ID returns an empty string.
		switch(lang) {
		case 0: // English
			mystr = questTitles[act-1];
			break;
		case 1: // Chinese
			mystr = questTitles_chinese[act-1];
			break;
		case 2: // Dutch
			mystr = questTitles_dutch[act-1];
			break;
		case 3: // French
			mystr = questTitles_french[act-1];
			break;
		case 4: // German
			mystr = questTitles_german[act-1];
			break;
		case 5: // Greek
			mystr = questTitles_greek[act-1];
			break;
		case 6: // Italian
			mystr = questTitles_italian[act-1];
			break;
		case 7: // Japanese
			mystr = questTitles_japanese[act-1];
			break;
		case 8: // Korean
			mystr = questTitles_korean[act-1];
			break;
		case 9: // Portugues
			mystr = questTitles_portugues[act-1];
			break;
		case 10: // Russian
			mystr = questTitles_russian[act-1];
			break;
		case 11: // Spanish
			mystr = questTitles_spanish[act-1];
			break;
		}
		return mystr;		
	}

	string getInstructions(int lang) {
		string mystr = "";
		switch(lang) {
		case 0: // English
			mystr = questDetails[act-1];
			break;
		case 1: // Chinese
			mystr = questDetails_chinese[act-1];
			break;
		case 2: // Dutch
			mystr = questDetails_dutch[act-1];
			break;
		case 3: // French
			mystr = questDetails_french[act-1];
			break;
		case 4: // German
			mystr = questDetails_german[act-1];
			break;
		case 5: // Greek
			mystr = questDetails_greek[act-1];
			break;
		case 6: // Italian
			mystr = questDetails_italian[act-1];
			break;
		case 7: // Japanese
			mystr = questDetails_japanese[act-1];
			break;
		case 8: // Korean
			mystr = questDetails_korean[act-1];
			break;
		case 9: // Portugues
			mystr = questDetails_portugues[act-1];
			break;
		case 10: // Russian
			mystr = questDetails_russian[act-1];
			break;
		case 11: // Spanish
			mystr = questDetails_spanish[act-1];
			break;
		}
		return mystr;
	}
	
	/// <summary>
	/// Relies on mo, which is only assigned inside watchIt. It should therefore be called after the
	/// coroutine's first one-second tick.
	/// </summary>
	public void setMapInfo() {
    	worldMapGUI wor = (worldMapGUI)GameObject.Find("Player_Camera").GetComponent(typeof(worldMapGUI));
		
		if (wor) {
			if ((act-1) > -1 && (act-1)<questAreas.Length) {
				wor.setMapTitle(getTitle(mo.getCurLangID()));
				wor.setMapText(getInstructions(mo.getCurLangID()));
			}
		}		
		
	}
	
	IEnumerator watchIt()
	{
		while (Application.isPlaying) {
	   		yield return new WaitForSeconds(1.0f);
		
			if (ks == null) {
				ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
			} else {
				// The watcher stops for good when the game enters one of these modes.
				if (ks.isInSelectMode || ks.isTutorial || ks.isDemoMode)
					break;
			}

			if (mo == null) {
				mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
			}
			
			if ((ks != null)) {
				if ((ks.getCurrentIxlenia(0) != null)) {
					// The map is only rewritten when the scene or act actually changes, not on
					// every poll.
					if (ks.gameScene!=scene || ks.gameAct!=act) {
				   		worldMapGUI wor = (worldMapGUI)GameObject.Find("Player_Camera").GetComponent(typeof(worldMapGUI));
						scene = ks.gameScene;
						act = ks.gameAct;
						
						if (wor && (act-1) > -1 && (act-1)<questAreas.Length) {
							wor.clearAllTimers();
							// Flashes the area for the current act, for example questAreas[2] for
							// act 3, with a timer value of 1.0.
							wor.setFlashTimer(questAreas[act-1], 1.0f);
							wor.setMapTitle(getTitle(mo.getCurLangID()));
							wor.setMapText(getInstructions(mo.getCurLangID()));
						} else {
							wor.clearAllTimers();
							wor.setMapTitle("");
							wor.setMapText("");
						}
				}
				}
			}
		}
	}
}
