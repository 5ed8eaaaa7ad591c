/*
 * Moves the current character into a shop when a shopkeeper NPC is activated. doNPC starts ShopFX
 * on the camera and runs EnterShop. EnterShop loads the shop level additively only if its root
 * object, "_" plus the level name, is missing. After half a second it stores the character's
 * position in the shop trigger and teleports the character to the shop's spawn point.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

public class NPC : MonoBehaviour {

	public string shopLevelName;
	public bool   isShopKeeper = false;
	
	public Vector3 playerPos = Vector3.zero;
	public Texture2D loadingScreen;

	private GameObject shop;
	private GameObject spawnPoint;
	private shopTrig shopT;
	private IxleniaSelect ks;
	
	IEnumerator EnterShop () {
	
		// A null or empty level name makes the coroutine end without doing anything.
		if (shopLevelName != null && shopLevelName.Length > 0) {
			
			//check if Shop Level has been loaded
			GameObject aThing = GameObject.Find ("_" + shopLevelName);
			if (!aThing) {
				Application.LoadLevelAdditive (shopLevelName);
				// Gives the additive load time to create the shop objects before they are searched
				// for.
				yield return new WaitForSeconds (0.5f);

				shop = GameObject.Find ("_" + shopLevelName);
			    spawnPoint = shop.transform.Find(shopLevelName + "_spawnPoint").gameObject;
				GameObject playerSelect = GameObject.Find ("_PlayerSelect");
				shopT = (shopTrig) shop.GetComponentInChildren(typeof(shopTrig));
				if (playerSelect) 
					ks = (IxleniaSelect) playerSelect.GetComponent(typeof(IxleniaSelect));
			}
			else { 
				yield return new WaitForSeconds (0.5f);

				shop = aThing;
				spawnPoint = shop.transform.Find(shopLevelName + "_spawnPoint").gameObject;
				GameObject playerSelect = GameObject.Find ("_PlayerSelect");
				shopT = (shopTrig) shop.GetComponentInChildren(typeof(shopTrig));
				if (playerSelect) 
					ks = (IxleniaSelect) playerSelect.GetComponent(typeof(IxleniaSelect));
			}
			
			// Captured before the teleport below overwrites the position.
			playerPos = ks.getCurrentIxlenia(0).transform.position;
			
			shopT.playerPos = playerPos;
			ks.getCurrentIxlenia(0).transform.position = spawnPoint.transform.position;
		}
	}

	
	void doNPC () {

		if (isShopKeeper)  {
			
			//start fade
			IxleniaCamera ixleniaCamera = (IxleniaCamera) GameObject.Find("Player_Camera").GetComponent(typeof(IxleniaCamera));
			ixleniaCamera.ShopFX (loadingScreen);
			StartCoroutine (EnterShop ());
		}
	}
}
