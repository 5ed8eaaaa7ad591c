/*
 * On player contact, starts the camera's shop effect with loadingScreen, then moves the player to
 * playerPos.
 */
using UnityEngine;
using System.Collections;

public class shopTrig : MonoBehaviour {


public Texture2D loadingScreen;
public Vector3 playerPos=Vector3.zero;

void  OnTriggerEnter (Collider c){
	if (c.CompareTag ("Player")){
		StartCoroutine(ShopFX(c.gameObject));
}
}

IEnumerator  ShopFX ( GameObject ixlenia  ){
IxleniaCamera kc=(IxleniaCamera )GameObject.Find("Player_Camera").GetComponent(typeof(IxleniaCamera ));
kc.ShopFX(loadingScreen );
// The teleport happens 0.4 seconds after the effect starts, not at the moment of contact.
yield return new WaitForSeconds (0.4f);
ixlenia.transform.position=playerPos;
}
}
