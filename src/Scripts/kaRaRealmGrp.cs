/*
 * Holds an inspector-assigned array of realm objects and has no behavior.
 */
using UnityEngine;

public class kaRaRealmGrp : MonoBehaviour {
public GameObject[]realmObjs;
}
