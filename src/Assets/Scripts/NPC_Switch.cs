/*
 * When activated, picks a database ID for a TeellaKid character through native UnityKWAS calls. It
 * creates a new record unless the highest stored one is already of that type. It then makes that
 * ID current and loads the cathedral_past_teella level.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class NPC_Switch : MonoBehaviour 
{

    IxleniaSelect ks;

	[DllImport("UnityKWAS")] private static extern void getMType(int ID, System.Text.StringBuilder outStr);
	[DllImport("UnityKWAS")] private static extern int getMaxID();
	[DllImport("UnityKWAS")] private static extern void saveIxlenia(int ID, string mtype);
	[DllImport("UnityKWAS")] private static extern void saveCurrentID(int ID);
    
 
    void Start () 
    {
    	ks = (IxleniaSelect ) GameObject.Find ("_PlayerSelect").GetComponent (typeof(IxleniaSelect));
    }


	void doNPC () {
	
		int currlayerID = ks.getDBID(0);
		int maxID = getMaxID();
		// If the current character already holds the highest ID, a new record is always created.
		if (maxID == currlayerID) {
			maxID++;
			saveIxlenia (maxID, "TeellaKid");
		}
		else {
			// Gives the native call a 256-character buffer to write the type name into.
			System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder (256);
			getMType(maxID, stringBuilder);
			string mtype = stringBuilder.ToString ();
			// Reuses the newest record when it is already a TeellaKid; otherwise, for example, a
			// max ID of 5 of another type leads to a new record with ID 6.
			if (!mtype.Equals ("TeellaKid")) {
				maxID++;
				saveIxlenia (maxID, "TeellaKid");
			}
		}
		ks.setDBID (maxID);
		saveCurrentID (maxID);
    	ks.LoadLevel ("cathedral_past_teella", null);		
	}
}
