/*
 * Holds inspector-assigned level groups, a level path and names, start-screen objects, objects to
 * delete and nine per-level object arrays; no logic.
 */
using UnityEngine;

public class levelBuilder : MonoBehaviour {
public GameObject[]allLevelGroups;
public string levelPath;
public string []levelNames;
public GameObject[]startSceen;
public GameObject[]objsToDel;
public GameObject[]level1;
public GameObject[]level2;
public GameObject[]level3;
public GameObject[]level4;
public GameObject[]level5;
public GameObject[]level6;
public GameObject[]level7;
public GameObject[]level8;
public GameObject[]level9;



}
