/*
 * Holds two inspector-set strings and a resource name array; no behavior.
 */
using UnityEngine;

public class ixleniaAssets : MonoBehaviour {
public string _netplayers;
public string _selectIxlenia;
public string[]resources;



}
