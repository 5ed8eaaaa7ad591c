/*
 * Shows a gate as on or off by asking a native library about it for the current player's database
 * id, and lets the gate be recorded as the active one. Start waits one second and then takes one
 * of three paths. Net doors are simply shown on. Base portals ask for the active level and spawn
 * names and show on only if a level name comes back. Other gates ask by their id. setGateActive
 * and getActiveGate rely on ks having been found by Start.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;


public class portal : MonoBehaviour {
	public int id = -1;
  public GameObject portal_On;
  public GameObject portal_Off;
  public string LevelName;
  public GameObject spawnPoint;   // backup value, use LevelName if possible
  public bool isBasePortal; // true when this belongs to the player base
  public bool isNetDoor;    // true when this is a net game door
  /// <summary>
  /// Looked up on "_PlayerSelect" after Start's delay; each native call gets its id from
  /// getDBID(0).
  /// </summary>
  private IxleniaSelect ks;

  [DllImport("UnityKWAS", EntryPoint = "isPortalOn")]
  private static extern bool isPortalOn(int DBID, int id);
  [DllImport("UnityKWAS", EntryPoint = "setPortalActive")]
  private static extern void setPortalActive(int DBID, int id, string LevelName, string spawnPoint);
  [DllImport("UnityKWAS", EntryPoint = "getActivePortal")]
  private static extern void getActivePortal(int DBID, StringBuilder LevelName, StringBuilder spawnPoint);
  
	IEnumerator Start() {
    if (isNetDoor) {
      yield return new WaitForSeconds(1.0f);
      if (portal_On)  portal_On.SetActiveRecursively(true);
      if (portal_Off) portal_Off.SetActiveRecursively(false);
      yield break;
    }
    if (isBasePortal) {
      yield return new WaitForSeconds (1.0f);
      if (GameObject.Find ("_PlayerSelect"))
        ks = (IxleniaSelect)GameObject.Find ("_PlayerSelect").GetComponent (typeof(IxleniaSelect));
      string levelName, spawnerName;
      getActiveGate (out levelName, out spawnerName);
      // An empty level name means no gate is active, so the base portal shows its off object.
      if (levelName.Length == 0) {
        if (portal_On)  portal_On.SetActiveRecursively(false);
        if (portal_Off) portal_Off.SetActiveRecursively(true);
      } else {
        if (portal_On)  portal_On.SetActiveRecursively(true);
        if (portal_Off) portal_Off.SetActiveRecursively(false);
      }
      yield break;
    }
    // The default of -1 means no id was set in the inspector, so nothing is queried or switched.
    if (id < 0) {
      Debug.LogError("Gate ID can not be -1");
      yield break;
		}
    yield return new WaitForSeconds (1.0f);
    if (GameObject.Find ("_PlayerSelect"))
      ks = (IxleniaSelect)GameObject.Find ("_PlayerSelect").GetComponent (typeof(IxleniaSelect));
		if (id > -1) {
			if (isPortalOn (ks.getDBID (0), id)) {
        if (portal_On) portal_On.SetActiveRecursively(true);
        if (portal_Off) portal_Off.SetActiveRecursively(false);
			} else {
        if (portal_On) portal_On.SetActiveRecursively(false);
        if (portal_Off) portal_Off.SetActiveRecursively(true);
			}
		}
	}

	public void setGateActive() {
    if (ks) {
		  // Stores the spawn point's name rather than the object, so spawnPoint must be assigned.
		  setPortalActive (ks.getDBID (0), id, LevelName, spawnPoint.name);
      if (portal_On)  portal_On.SetActiveRecursively (true);
      if (portal_Off) portal_Off.SetActiveRecursively (false);
		}
	}

  /// <summary>
  /// If the native side writes nothing, both out strings are empty and the off object is shown
  /// here, before Start makes the same switch again.
  /// </summary>
  public void getActiveGate(out string inLevelName, out string inSpawnerName) {
    StringBuilder tLevelName = new StringBuilder(256);
    StringBuilder tSpawnerName = new StringBuilder(256);
    getActivePortal (ks.getDBID (0), tLevelName, tSpawnerName);
    inLevelName = tLevelName.ToString ();
    inSpawnerName = tSpawnerName.ToString ();
    if (inLevelName.Length == 0) {
      if (portal_On)  portal_On.SetActiveRecursively(false);
      if (portal_Off) portal_Off.SetActiveRecursively(true);
    }
  }
}
