/*
 * Lets the player offer krajules at a bowl through a popup window. While showGui is set, OnGUI
 * draws the window through MouseOver3D, with offerUp as the content callback that moves krajules
 * one at a time between Inventory slot 0 and the offered count. When the window reports itself
 * closed, the count goes to offerKrajules, whose spawnItems coroutine instantiates the prefabs
 * above the bowl.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class offeringBowl : MonoBehaviour {
	
	/// <summary>
	/// prefab and qty are parallel arrays: qty[i] copies of prefab[i] are spawned, and spawnItems
	/// only logs a warning if their lengths differ.
	/// </summary>
	public GameObject[] prefab;
	public int[] qty;
	public int krajulesPerPrefab = 1;
	
	public Texture2D charges;
	public Texture2D krajules;
	public Texture2D[] plusMinus;
	
	private int numOfKrajules;
	private MouseOver3D mo;
	
	private Inventory inv;
	private bool showGui;
	
	void doOffering() {
		numOfKrajules = 0;
		showGui = true;
		
	}
	
	void Start() {
		mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		GameObject go = GameObject.Find("InventoryCam");
		inv = (Inventory)go.GetComponent(typeof(Inventory));
	}
	
	
	void OnGUI() {
		if(showGui) {
			
			Rect pos = new Rect(Screen.width * 0.5f - 128, Screen.height * 0.5f - 128, 256, 256);
			// showGui is an out parameter here, so the close check below sees whatever value
			// drawWindowEX assigned in this same frame.
			mo.drawWindowEX(0, out showGui, pos, offerUp, null, false, true);
			mo.handleMouse();
			if(showGui == false) {
				offerKrajules(numOfKrajules);
			}
		}
	}
	
	public void offerUp(Rect rpos, bool hasFocus) {
		
		if(krajules != null) {
			Vector3 mpos = Input.mousePosition;
			// Input.mousePosition counts y from the bottom of the screen while GUI rects count
			// from the top, so y is flipped before hit testing.
			mpos.y = Screen.height - mpos.y;
			
			GUIStyle gs = new GUIStyle();
			Rect butPos = new Rect(rpos.width * 0.5f - (float)krajules.width * 0.5f ,rpos.height * 0.5f  ,krajules.width,krajules.height);
			GUI.DrawTexture(butPos,krajules);
			
			// With a 256-wide window and a 64-wide krajules texture, the icon sits at x 96, this
			// minus button at 96 - (32 + 16) = 48, and the plus button further down at 48 + 64 +
			// 64 + 16 = 192.
			butPos.x -= krajules.width * 0.5f + 16;
			butPos.y += krajules.height * 0.5f - 8;
			butPos.width = plusMinus[0].width;
			butPos.height = plusMinus[0].height;
			Rect butPos2 = butPos;
			
			// Drawing inside the window uses window-local rects but the mouse is in screen space,
			// so butPos2 adds the window origin for the hover test.
			butPos2.x += rpos.x;
			butPos2.y += rpos.y;
			
			int numberOfKrajules = inv.getKrajules(0);
			if(numOfKrajules > 0 ) {
				
				if(mo.isMouseOverButton(mpos, butPos2, null)) {
					
					if(GUI.Button(butPos,plusMinus[1],gs)) {
						// Each minus click returns one krajule to inventory slot 0. The plus
						// branch below does the reverse and is capped at 20 offered and at what
						// the inventory holds.
						numOfKrajules--;
						inv.setKrajules(0,numberOfKrajules+1);
					}
				}
				else {
					GUI.DrawTexture(butPos,plusMinus[0]);
					
				}
			}
			butPos.x+=krajules.width;
			butPos.x+=krajules.width;
			butPos.x+=16;
			butPos2 = butPos;
			butPos2.x += rpos.x;
			butPos2.y += rpos.y;
			if(numberOfKrajules > 0 && numOfKrajules < 20) {
				if(mo.isMouseOverButton(mpos, butPos2, null)) {
					
					if(GUI.Button(butPos,plusMinus[3],gs)) {
						numOfKrajules++;
						inv.setKrajules(0,numberOfKrajules-1);
					}
				}
				else {
					GUI.DrawTexture(butPos,plusMinus[2]);
					
				}
			}
			
			gs.font = mo.getFont(0);
			gs.normal.textColor = Color.white;
			gs.alignment = TextAnchor.MiddleCenter;
			butPos.width = 60;
			butPos.x = rpos.width * 0.5f - 32;
			butPos.y += 40;
			GUI.Label(butPos,"x " + numberOfKrajules,gs);
			butPos.x+=16;
			butPos.y-=128;
			if(charges) {
				butPos.width = 32;
				butPos.height = 32;
				GUI.DrawTexture(butPos,charges);
			}
			GUI.Label(butPos,numOfKrajules.ToString(),gs);
			
			
			
		}
	}
	
	
	public void offerKrajules(int amount) {
		
		if(amount > 0) {
			numOfKrajules = amount;
			StartCoroutine(spawnItems(amount));
		}
	}
	
	IEnumerator spawnItems(int numItems) {
		// This is integer division: offering 5 with krajulesPerPrefab 2 gives num 2, and any offer
		// below krajulesPerPrefab gives 0 and spawns nothing.
		int num = numItems / krajulesPerPrefab;
		if(prefab != null && qty != null && num > 0) {
			if(qty.Length == prefab.Length) {
				
				
				
				Vector3 origPos = gameObject.transform.position;
				
				Vector3 v3b = gameObject.transform.TransformPoint(Vector3.forward);
				v3b = v3b.normalized;
				v3b *= 0.2f;
				
				Vector3 v3a = gameObject.transform.TransformPoint(Vector3.right);
				v3a = v3a.normalized;
				v3a = Vector3.right * 0.3f;
				for(int i = 0 ; i < prefab.Length ; i++) {
					for(int j = 0 ; j < qty[i]; j++) {
						GameObject go = 
							(GameObject)Instantiate(prefab[i]);
						
						if(go) {
							Vector3 rand = origPos + Vector3.up;
							go.transform.position = rand;
							// The explosion centre goes to one of three offsets: about 45% minus
							// v3a, about 41% plus v3a (0.55 × 0.75), and about 14% plus v3b, so
							// the items scatter in different directions.
							if(Random.value < 0.45f) {
								rand -=  v3a;
							}
							else{
								if(Random.value < 0.75f) 
									rand +=  v3a;
								else
									rand +=  v3b;
							} 
							
							pickup pu = (pickup)go.GetComponentInChildren(typeof(pickup));
							if(pu) {
								pu.qty = num;
							}
							
							Rigidbody rb = (Rigidbody)go.GetComponent(typeof(Rigidbody));
							rb.AddExplosionForce(30.0f,rand,0.0f,1.0f);
							
							// Waiting between spawns staggers the items across frames instead of
							// creating them all at once.
							yield return new WaitForSeconds(0.01f);
						}
					}
				}
			}
			else
				Debug.LogWarning("qty.Length != prefabName.Length");
		}
	}
		
}
