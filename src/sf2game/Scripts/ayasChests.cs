/*
 * Turns a chest into a paid shop. doChest opens a yes/no popup drawn by yesNo, and Yes opens the
 * chest and throws out random items. The price is 100 per level of player 0 and is taken from that
 * player's krajules; with too little money, Yes only closes the popup. Start looks up the
 * selection, inventory and camera objects by name, so it must run before doChest.
 */
using UnityEngine;

public class ayasChests : MonoBehaviour
{
	public GameObject[] items;
	
	private IxleniaSelect ks;
	private Inventory inv;
	private MouseOver3D mo;
	
	private int shopPrice=100;

	private chestObject ch;

	// Use this for initialization
	void Start ()
	{
		if (items == null || items.Length == 0) {
			this.enabled=false;
			return;
		}

		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		inv = (Inventory)GameObject.Find ("InventoryCam").GetComponent (typeof(Inventory));
		mo = (MouseOver3D)GameObject.Find ("Player_Camera").GetComponent (typeof(MouseOver3D));
		
		int k_bucks = ks.getLevel (0) * 100;
		shopPrice=k_bucks;

		ch = (chestObject)gameObject.GetComponent (typeof(chestObject));
		ch.isAyasChest = true;
	}
	
	private void doChest(){
		mo.startPopup(new MouseOver3D.FooCallbackType(yesNo));
	}

	private void spawnItems() {
		if (inv.getKrajules (0) < shopPrice)
			return;

		if (items == null || items.Length == 0) {
			this.enabled=false;
			return;
		}
		ch.openIt();
		// The number of items to spawn is Random.value times the list length, truncated, with a
		// minimum of 1. With five items, a value of 0.5 gives 2 and a value of 0.1 gives 1.
		int randNum = Mathf.Max (1, (int)(items.Length * Random.value));
		GameObject lid = ch.lid;
		Vector3 startzPos = lid.transform.parent.position;
		Vector3 sideway = lid.transform.parent.TransformDirection (Vector3.forward);
		sideway *= 0.2f;

		Vector3 upAway = lid.transform.parent.TransformDirection (Vector3.right);
		upAway *= 0.3f;

		for (int a=0; a<randNum; a++) {
			int x = (int)(items.Length * Random.value);
			if(x >= items.Length)
				x = items.Length-1;

			GameObject obj = (GameObject)Instantiate (items [x]);
			if (obj) {
				pickup pk = (pickup)obj.GetComponentInChildren (typeof(pickup));
				inv.pickAttrs (pk);

				// Each item starts one unit above the lid's parent. The explosion origin is then
				// moved back, forward or sideways from that point, so the push sends items in
				// different directions.
				Vector3 pos = startzPos+Vector3.up;
				obj.transform.position = pos;

				if(Random.value<0.45f)
					pos -= upAway;
				else if(Random.value < 0.75f)
					pos += upAway;
				else
					pos += sideway;

				Rigidbody rb = (Rigidbody)obj.GetComponent(typeof(Rigidbody));
				rb.AddExplosionForce(30,pos,0,1);
			}
		}

		// The price is deducted once, after all items have spawned, not once per item.
		inv.setKrajules (0, inv.getKrajules (0) - shopPrice);
	}

	public void yesNo(Rect rpos, bool hasFocus) {
		Vector3 mp = Input.mousePosition;
		mp.y = Screen.height - mp.y;
		Rect drawRect = new Rect (40, 40, 70, 40);
		GUIStyle style = new GUIStyle (mo.getToolTipStyle ());
		style.alignment = TextAnchor.MiddleCenter;

		// kebucks
		drawRect = new Rect (rpos.width * 0.5f - 64, 10, 64, 64);
		GUIStyle txtStyle = new GUIStyle ();
		txtStyle.normal.textColor = Color.white;
		txtStyle.font = mo.getFont(0);
		txtStyle.alignment = TextAnchor.LowerCenter;

		drawRect.x += 64;
		GUI.Box(drawRect,ks.krajules,txtStyle);
		drawRect.x -= 64;
		GUI.Label(drawRect,shopPrice.ToString(),txtStyle);

		
		drawRect = new Rect (40, 80, 70, 30);
		// Button rects are relative to the popup, so the popup's position is added before
		// comparing with the mouse, whose y was flipped above to match GUI's top-down coordinates.
		Rect mouseCheckRect = drawRect;
		mouseCheckRect.x += rpos.x;
		mouseCheckRect.y += rpos.y;
		if (hasFocus == false) {
			style.normal.textColor = Color.grey;
		} else if (mo.isMouseOverButton (mp, mouseCheckRect, null)) {
			style.normal.textColor = Color.black;
		} else {
			style.normal.textColor = Color.white; 
		}
		// Without focus, the buttons are drawn as grey boxes that cannot be clicked.
		if(hasFocus == false){
			GUI.Box (drawRect,"Yes", style);
		}else if (GUI.Button (drawRect, "Yes", style)) {
			spawnItems ();
			mo.stopPopup();
		}

		drawRect.x += 100;
		mouseCheckRect.x += 100;
		if (hasFocus == false) {
			style.normal.textColor = Color.grey;
		} else if (mo.isMouseOverButton (mp, mouseCheckRect, null)) {
			style.normal.textColor = Color.black;
		} else {
			style.normal.textColor = Color.white; 
		}
		if(hasFocus == false){
			GUI.Box (drawRect, "No", style);
		}else if (GUI.Button (drawRect, "No", style)) {
			mo.stopPopup();
		}
	}
}
