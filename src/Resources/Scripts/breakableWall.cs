/*
 * Handles a destructible wall built from child rigidbodies. It registers and unregisters with a
 * BreakableTracker as it is enabled and disabled, and freezes every child rigidbody as kinematic
 * at Start, disabling itself if there are none. Each OnGUI draws a health bar above the wall that
 * scales with the player level. When damage takes health to zero, the rigidbodies are freed as
 * loose physics pieces and the wall object is destroyed.
 */
using UnityEngine;


		
public class breakableWall : MonoBehaviour {
	public Vector3 healthBarOffset = Vector3.up;
	public int baseHealth = 100;
	public Texture2D healthBarBG;
	public Texture2D healthBar;
	
	private float currentHealth = 100.0f;
	private float fullhealth = 100.0f;
	
	private Rigidbody[] rbs;
	private int curLevel = 1;
	private BreakableTracker bt;
	private Camera playerCam;
	private MouseOver3D mo;
	private IxleniaSelect ks; 
	
	// Use this for initialization
	void init () {
		// Each callback repeats the lookup so bt is found whichever runs first; without the
		// tracker object, registration is skipped.
		if(GameObject.Find("_KWAS_GameObj")){
			bt = (BreakableTracker)GameObject.Find("_KWAS_GameObj").GetComponent(typeof(BreakableTracker));
		}
	}
	
	void OnEnable () {
		init();
		
		if(bt){
			bt.addBreakable(this.gameObject);
		}
	}
	
	void OnDisable () {
		init();
		
		if(bt){
			bt.removeBreakable(this.gameObject);
		}
	}
	
	void Start () {
		init();
		
		//need to disable if we have no body parts
		Component[] tmparr = this.gameObject.GetComponentsInChildren(typeof(Rigidbody));
		
		if(tmparr==null || tmparr.Length == 0){
			this.enabled = false;
		}else{	
			rbs = new Rigidbody[tmparr.Length];
			for(int i =0; i<tmparr.Length; i++){
				rbs[i] = (Rigidbody) tmparr[i];
				rbs[i].isKinematic = true;
			}
		}
		//setup health
		float tmpFloat = baseHealth;
		fullhealth = tmpFloat;
		currentHealth = tmpFloat;
	}
	
	void OnGUI () {
		//update level to keep health up to date
        if(ks == null){
			ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		}
		
		// A level change resets both values to baseHealth times level, refilling the wall; base
		// 100 at level 3 gives 300 of 300.
		if(ks.getLevel(0) != curLevel )
		{
			curLevel = ks.getLevel(0);
			float tmpFLOAT = (baseHealth*curLevel);
			currentHealth = tmpFLOAT;
			fullhealth = tmpFLOAT;
		}
		if(playerCam == null){
			playerCam = (Camera) GameObject.Find("Player_Camera").GetComponent(typeof(Camera));
		}

		if(mo == null){
			mo = (MouseOver3D) playerCam.GetComponent(typeof(MouseOver3D));
		}
		
		Vector3 basePosition = transform.position + healthBarOffset;
		Vector3 hbPosition = playerCam.WorldToScreenPoint(basePosition);
		
		// Flip Y
		hbPosition.y = Screen.height - hbPosition.y;
		
		
		// Positive z means the point is in front of the camera; otherwise the bar is skipped.
		if(hbPosition.z > 0.0f){
			//make health bar
			GUIStyle gui_ScrollBar = new GUIStyle();
			Rect rec2 = new Rect(hbPosition.x - healthBar.width*0.5f, hbPosition.y, healthBar.width,healthBar.height);
			
			// Draws the background
			GUI.DrawTexture(rec2, healthBarBG);//backer
			drawHorzFill(gui_ScrollBar, rec2, new Rect(0,0,healthBar.width,healthBar.height), (float)currentHealth/(float)fullhealth, healthBar);
		}
	}
	
	void drawHorzFill (GUIStyle gs, Rect inRec1, Rect inRec2, float percent, Texture2D tex) {
		
		if(tex) {
			Rect tmpRec = inRec1;
			Rect tmpRectTex = inRec2;
			
			// Example: width 200 and percent 0.25 give xAdj 150, so the group is 50 wide and clips
			// the full-size box to its left quarter.
			float xAdj = tmpRec.width - (tmpRec.width*percent);
			
			tmpRec.width -= xAdj;
			
			GUI.BeginGroup(tmpRec);
			
			GUI.Box(tmpRectTex, tex, gs);
			
			GUI.EndGroup();
		}
	}
	//damage
	public void applyDamage (float damage){
		currentHealth -= damage;
    	
		if(currentHealth<=0){
			currentHealth = 0;
			//release the rigidbodys
			for(int i =0; i<rbs.Length; i++){
				rbs[i].isKinematic = false;
				// Unparenting keeps the pieces in the scene, since destroying the wall would also
				// destroy its children.
				rbs[i].gameObject.transform.parent = null;
			}
			
			Destroy(this.gameObject);
		}
	}
}
