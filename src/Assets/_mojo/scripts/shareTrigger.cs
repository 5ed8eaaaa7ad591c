/*
 * Keeps a shared item store backed by the native UnityKWAS library and shows its contents as world
 * objects near this trigger. After a one-second delay, Start finds the scene helpers, registers
 * the store with initXP, and spawns one object per native row. Items entering the trigger go
 * through getItem and PickUpItem into the native store. They either merge into an existing row's
 * quantity or are added as a new invList entry. taken removes one unit from the native row and
 * drops the entry when a spawned item is taken. Colours and attributes pass to native code through
 * pinned arrays.
 */
using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

public class shareTrigger : MonoBehaviour {
	[DllImport("UnityKWAS")]
	private static extern int initXP( int db, int type);
	[DllImport("UnityKWAS")]
	private static extern int getPrevID(int ID);
	[DllImport("UnityKWAS")]
	private static extern void saveIxlenia(int ID, string mtype);
	[DllImport("UnityKWAS")]
	private static extern int getInvSize(int idx);
	[DllImport("UnityKWAS")]
	private static extern void getPrefabByRow(int idx, int i, StringBuilder outStr);
	[DllImport("UnityKWAS")]
	private static extern int getInvQty(int idx, int i);
	[DllImport("UnityKWAS")]
	private static extern int getInvAttrCount(int idx, int i);
	[DllImport("UnityKWAS")]
	private static extern int getInvAttr(int idx, int i, int n);
	[DllImport("UnityKWAS")]
	private static extern int getInvAttrVal(int idx, int i, int n);
	[DllImport("UnityKWAS")]
	private static extern bool HasColour(int idx, int i);
	[DllImport("UnityKWAS")]
	private static extern void GetColours(int idx, int i, System.IntPtr colours);
	[DllImport("UnityKWAS")]
	private static extern int getIdxFromDB_ID(int inDBID);
	[DllImport("UnityKWAS")]
	private static extern void delInv(int idx, int i, int qty);
	[DllImport("UnityKWAS")]
	private static extern void delFromTextureCache(string fname);
	[DllImport("UnityKWAS")]
	private static extern int pickUp(int idx, string prefab, int qty, System.IntPtr clrs, int maxAttr, System.IntPtr attrType, System.IntPtr attrVal);
	
	/// <summary>
	/// Never reassigned here, so native calls and cache names always use -10.
	/// </summary>
	int DBID = -10;
	/// <summary>
	/// Stays -1 until Start sets it, and createInventory and addInventory do nothing unless it is
	/// above 0.
	/// </summary>
	int shareIDX = -1;
	/// <summary>
	/// idx is the native row; attrTypes and attrVal stay null when the row has no attributes.
	/// </summary>
	struct invItem_s {
		public int idx;
		public string invName;
		public GameObject item;
		public bool useable;
		public int qty;
		public bool isMagic;
		public string invAttrs;
		public int[] attrTypes;
		public int[] attrVal;
	}
	
	ArrayList invList = new ArrayList();
	
	Inventory inv;
	IxleniaSelect ks = null;
	MouseOver3D mo = null;
	
	IEnumerator Start() {
		// Every scene lookup below runs only after this one-second delay.
		yield return new WaitForSeconds(1);
		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		GameObject go = GameObject.Find("InventoryCam");
		inv = (Inventory)go.GetComponent(typeof(Inventory));
		
		//add this shareTrigger for xp sharing.
		int chkDBID = getPrevID(0);
		// When the native previous ID is above -10, the store is saved under DBID with type
		// "Dorbera".
		if(chkDBID>-10) {
			string mtype = "Dorbera";
			saveIxlenia(DBID, mtype);
		}
		
		shareIDX = shareTrigger.initXP(DBID, 1);
		// The index looked up by DBID takes precedence over the one initXP returned.
		if(shareIDX!=shareTrigger.getIdxFromDB_ID(DBID)) {
			shareIDX = shareTrigger.getIdxFromDB_ID(DBID);
		}
		createInventory();
	}
	
	private void createInventory() {
		if(shareIDX>0 && getInvSize(shareIDX)>0)
		{
			StringBuilder sb;
			invItem_s newInv;
			int iSize = shareTrigger.getInvSize(shareIDX);
			for(int i=0;i<iSize;i++)
			{
				// The native call writes the prefab name into this 1024-character buffer; rows
				// with an empty name are skipped.
				sb = new StringBuilder(1024);
				//check prefab in here...
				shareTrigger.getPrefabByRow(shareIDX, i, sb);
				string prefab = sb.ToString();
				if(prefab.Length>0) {
					newInv = new invItem_s();
					newInv.invName = prefab;
					newInv.qty = shareTrigger.getInvQty(shareIDX, i);
					newInv.idx = i;
					newInv.item = null;
					//---
					int cnt = shareTrigger.getInvAttrCount(shareIDX, i);
					newInv.isMagic = false;
					newInv.invAttrs = "";
					if(cnt>0) {
						newInv.attrTypes = new int[cnt];
						newInv.attrVal = new int[cnt];
					}
					for(int c=0;c<cnt;c++) {
						// Attribute slots whose type is 0 or less keep 0 in both arrays and do not
						// make the item magic.
						if(getInvAttr(shareIDX, i, c)>0) {
							newInv.attrTypes[c] = getInvAttr(shareIDX, i, c);
							newInv.attrVal[c] = getInvAttrVal(shareIDX, i, c);
							newInv.isMagic = true;
							// Each attribute adds text such as "<attribute name> +3|" to invAttrs.
							newInv.invAttrs = newInv.invAttrs + inv.getInvAttrString((Inventory.KE_ITEM_ATTR_TYPE_ID)newInv.attrTypes[c]) + " +" + newInv.attrVal[c] + "|";
						}
					}
					//---
					newInv.item = createInvObj(prefab, i, newInv);
					invList.Add(newInv);
				}
			}
		}
	}
	
	private GameObject createInvObj(string invName, int i, invItem_s newInv) {
		if(invName==null || invName.Length==0) {
			return null;
		}
		Vector3 pos = gameObject.transform.position;
		// A value below 0.25 shifts the item 0.2 to the trigger's left, below 0.5 to its right,
		// and otherwise leaves it centred; the height lands 0.5 to 1.5 above.
		float side = Random.value;
		if(side<0.25f) {
			pos-=gameObject.transform.TransformDirection(Vector3.right*0.2f);
		}else if(side<0.5f) {
			pos+=gameObject.transform.TransformDirection(Vector3.right*0.2f);
		}
		pos+= Vector3.up*0.5f + Vector3.up*Random.value;
		GameObject newItem = (GameObject)Instantiate(ks.LoadResource("worldinventory", invName, typeof(GameObject)), pos, Quaternion.identity);
		mo.replaceInvShader(newItem);

		//set a default layer
		newItem.layer = 10;
		foreach(MeshRenderer mr in newItem.GetComponentsInChildren(typeof(MeshRenderer))) {
			mr.gameObject.layer = 10;
		}
		//adjust ther colours.
		Vector4[] clrs = new Vector4[3];
		if(HasColour(shareIDX, i))
		{
			// Pinning keeps the array at a fixed address while the native code fills in three RGBA
			// vectors; the handle is freed right after.
			System.Runtime.InteropServices.GCHandle handle = System.Runtime.InteropServices.GCHandle.Alloc(clrs, System.Runtime.InteropServices.GCHandleType.Pinned);
			GetColours(shareIDX, i, handle.AddrOfPinnedObject());
			handle.Free();
			CE_SkinRemove sk = (CE_SkinRemove)newItem.GetComponent(typeof(CE_SkinRemove));
			if(sk != null)
			{
				sk.setUseCache(true);
				int ci;
				for(ci=0;ci<3;ci++)
				{
					sk.clrs[ci].r = clrs[ci].x;
					sk.clrs[ci].g = clrs[ci].y;
					sk.clrs[ci].b = clrs[ci].z;
					sk.clrs[ci].a = clrs[ci].w;
				}
				
				newInv.item = newItem;
				// The cache name uses the colours just written, so they must be set before it is
				// built.
				string textureSavePath = createInventoryTextCacheName(newInv);
				sk.setDBSaveName(textureSavePath);
				sk.checkTextureCache();
				
			}
			else
			{
				CE_weaponItem ss = (CE_weaponItem)newItem.GetComponentInChildren(typeof(CE_weaponItem));
				if(ss != null)					//shield
				{
					ss.setUseCache(true);
					int ci, idx;
					for(ci=0;ci<ss.clrs.Length;ci++)
					{
						idx = ci;
						// With more than three colours, slot 2 reads native colour 0 and slot 3
						// reads colour 2; slot 4 reads index 4 and is skipped, because only three
						// exist.
						if(ss.clrs.Length>3 && ci==2)
							idx = 0;
						else if(ss.clrs.Length>3 && ci==3)
							idx = 2;
						if(idx>=clrs.Length)
							continue;
						ss.clrs[ci].r = clrs[idx].x;
						ss.clrs[ci].g = clrs[idx].y;
						ss.clrs[ci].b = clrs[idx].z;
						ss.clrs[ci].a = clrs[idx].w;
					}

					newInv.item = newItem;
					string textureSavePath = createInventoryTextCacheName(newInv);
					ss.setDBSaveName(textureSavePath);
					ss.checkTextureCache();
				}else
				{
					armour a = (armour)newItem.gameObject.GetComponent(typeof(armour));
					if(a != null)			//Armour
					{
						// The armour texture index travels as a colour channel scaled by 1/255,
						// the reverse of the encoding in getItem.
						a.texturePos = (int)(clrs[0].x*255);
					}
					newInv.item = newItem;
				}
			}
		}
		//always make into wnumber of items, but don't allow picking up....
		pickup newPickup = (pickup)newItem.GetComponentInChildren(typeof(pickup));
		if(newPickup) {
			// Links the spawned object back to this trigger and copies the row's quantity and
			// attributes onto it.
			newPickup.qty = newInv.qty;
			newPickup.attrTypes = newInv.attrTypes;
			newPickup.attrVal = newInv.attrVal;
			newPickup.invAttrs = newInv.invAttrs;
			newPickup.st = this;
		}
		return newItem;
	}
	
	
	/// <summary>
	/// Concatenates each channel×255 as decimal digits, so (1, 0.5, 0, 1) gives "2551270255".
	/// </summary>
	private string addOnClrs(GameObject go) {
		if(go==null) {
			return "";
		}
		string str = "";
		CE_SkinRemove sk = (CE_SkinRemove)go.GetComponent(typeof(CE_SkinRemove));
		if(sk != null)
		{
			for(int i=0;i<3;i++)
			{
				str+=(int)(sk.clrs[i].r*255);
				str+=(int)(sk.clrs[i].g*255);
				str+=(int)(sk.clrs[i].b*255);
				str+=(int)(sk.clrs[i].a*255);
			}
		}
		else
		{
			CE_weaponItem ss = (CE_weaponItem)go.GetComponentInChildren(typeof(CE_weaponItem));
			if(ss != null)					//shield
			{
				for(int i=0;i<ss.clrs.Length;i++)
				{
					str+=(int)(ss.clrs[i].r*255);
					str+=(int)(ss.clrs[i].g*255);
					str+=(int)(ss.clrs[i].b*255);
					str+=(int)(ss.clrs[i].a*255);
				}
			}
		}
		return str;
	}
	
	/// <summary>
	/// For a non-magic "Sword" without attributes this gives "Sword0"; type 4 with value 2 would
	/// append "42".
	/// </summary>
	private string addOnAttr(invItem_s inv) {
		string addOn = inv.invName;
		if(inv.isMagic) {
			addOn += 1;
		}else {
			addOn += 0;
		}
		if(inv.attrTypes!=null) {
			for(int i=0;i<inv.attrTypes.Length;i++) {
				addOn = addOn + inv.attrTypes[i];
				addOn = addOn + inv.attrVal[i];
			}
		}
		return addOn;
	}
	
	private string createInventoryTextCacheName(invItem_s inv) {
		// With DBID -10 and no colour component, a plain "Sword" becomes "shared_-10_Sword0".
		string textureSavePath = "shared_"+DBID+"_"+addOnClrs(inv.item)+addOnAttr(inv);
		return textureSavePath;
	}
	/// <summary>
	/// Items this trigger spawned are already listed, so entering its collider does not register
	/// them again.
	/// </summary>
	private bool objAllreadyHere(GameObject item) {
		for(int i=0;i<invList.Count;i++) {
			if(((invItem_s)invList[i]).item == item) {
				return true;
			}
		}
		return false;
	}
	
	private void OnTriggerEnter(Collider c) {
		getItem(c.gameObject);
	}
	
	/// <summary>
	/// Only objects with a pickup component are stored; the colours are packed from whichever
	/// colour component exists, or stay null.
	/// </summary>
	public void getItem(GameObject item) {
		if(item) {
			pickup p = (pickup)item.GetComponentInChildren(typeof(pickup));
			if(p) {
				if(objAllreadyHere(item)) {
					return;
				}
				p.st = this;
				Vector4[] clrs = null;
				CE_SkinRemove sk = (CE_SkinRemove)item.GetComponentInChildren(typeof(CE_SkinRemove));
				if(sk != null) {
					clrs = new Vector4[3];
					for(int i=0;i<3;i++) {
						clrs[i].x = sk.clrs[i].r;
						clrs[i].y = sk.clrs[i].g;
						clrs[i].z = sk.clrs[i].b;
						clrs[i].w = sk.clrs[i].a;
					}
				}else {
					CE_weaponItem wi = (CE_weaponItem)item.GetComponentInChildren(typeof(CE_weaponItem));
					if(wi != null) {
						clrs = new Vector4[wi.clrs.Length];
						for(int i=0;i<wi.clrs.Length;i++) {
							//set the order to standard, ie no plain, cloth then metal... there is no plain metal
							//so {0,1,2} or {0,2,1}..
							int i2 = i;
							if(wi.clrs.Length>3 && i==2) {		//5 clrs, 3rd one part is cloth
								i2 = 0;
							}else if(wi.clrs.Length>3 && i==3) {//5clrs, 4th one is part is metal
								i2 = 2;
							}
								
							clrs[i2].x = wi.clrs[i].r;
							clrs[i2].y = wi.clrs[i].g;
							clrs[i2].z = wi.clrs[i].b;
							clrs[i2].w = wi.clrs[i].a;
						}
					}else {
						armour arm = (armour)item.GetComponent(typeof(armour));
						if(arm != null) {
							clrs = new Vector4[3];
							// Only x is used, holding texturePos/255.
							clrs[0].x = arm.texturePos/255f;
						}
					}
				}
				PickUpItem(item, p.qty, clrs, p.attrTypes, p.attrVal);
			}
		}
	}
	
	/// <summary>
	/// Removes only one unit from the native row and deletes its cached texture, but drops the
	/// whole invList entry.
	/// </summary>
	public void taken(GameObject obj) {
		//make sure the 3D item gets removed.
		for(int i=0;i<invList.Count;i++) {
			invItem_s cim = (invItem_s)invList[i];
			if(cim.item==obj) {
				int qty = 1;
				delInv(shareIDX, cim.idx, qty);
				string cacheName = createInventoryTextCacheName(cim);
				delFromTextureCache(cacheName);
				invList.RemoveAt(i);
				break;
			}
		}
	}
	
	
	private void PickUpItem(GameObject invObj, int qty, Vector4[] clrs, int[] attrType, int[] attrVal) {
		// Keeps the name before "(", so "Sword(Clone)" is sent as "Sword".
		string[] name = invObj.name.Split("("[0]);
		int newSize = 0;
		if(attrType!=null) {
			newSize = attrType.Length;
		}
		int idx = -1;
		// Cast to IntPtr, this zero is passed for whichever arrays are absent.
		int NULL = 0;
		System.Runtime.InteropServices.GCHandle handleClrs;
		System.Runtime.InteropServices.GCHandle handleType;
		System.Runtime.InteropServices.GCHandle handleVal;
		// Only the non-null arrays are pinned, and each handle is freed as soon as pickUp returns.
		if(clrs!=null && attrType != null) {
			handleClrs = System.Runtime.InteropServices.GCHandle.Alloc(clrs, System.Runtime.InteropServices.GCHandleType.Pinned);
			handleType = System.Runtime.InteropServices.GCHandle.Alloc(attrType, System.Runtime.InteropServices.GCHandleType.Pinned);
			handleVal = System.Runtime.InteropServices.GCHandle.Alloc(attrVal, System.Runtime.InteropServices.GCHandleType.Pinned);
			idx = shareTrigger.pickUp(shareIDX, name[0], qty, handleClrs.AddrOfPinnedObject(), newSize, handleType.AddrOfPinnedObject(), handleVal.AddrOfPinnedObject());
			handleClrs.Free();
			handleType.Free();
			handleVal.Free();
		}else if(clrs!=null) {
			handleClrs = System.Runtime.InteropServices.GCHandle.Alloc(clrs, System.Runtime.InteropServices.GCHandleType.Pinned);
			idx = shareTrigger.pickUp(shareIDX, name[0], qty, handleClrs.AddrOfPinnedObject(), newSize, (System.IntPtr)NULL, (System.IntPtr)NULL);
			handleClrs.Free();
		}else if(attrType!=null) {
			handleType = System.Runtime.InteropServices.GCHandle.Alloc(attrType, System.Runtime.InteropServices.GCHandleType.Pinned);
			handleVal = System.Runtime.InteropServices.GCHandle.Alloc(attrVal, System.Runtime.InteropServices.GCHandleType.Pinned);
			idx = shareTrigger.pickUp(shareIDX, name[0], qty, (System.IntPtr)NULL, newSize, handleType.AddrOfPinnedObject(), handleVal.AddrOfPinnedObject());
			handleType.Free();
			handleVal.Free();
		}else {
			idx = pickUp(shareIDX, name[0], qty, (System.IntPtr)NULL, newSize, (System.IntPtr)NULL, (System.IntPtr)NULL);
		}

		bool added = false;
		// If pickUp returns a row already shown, its quantity grows, its pickup is updated, and
		// the incoming object is destroyed.
		for(int i=0;i<invList.Count;i++) {
			invItem_s invI = (invItem_s)invList[i];
			if(invI.idx == idx) {
				invI.qty = invI.qty + qty;
				invList[i] = invI;
				pickup p = (pickup)invI.item.GetComponentInChildren(typeof(pickup));
				p.qty = invI.qty;
				Destroy(invObj);
				added = true;
				break;
			}
		}
		// A negative index from pickUp adds nothing, and the object stays in the world.
		if(!added && idx>-1) {
			addInventory(idx, invObj);
		}
	}
	
	/// <summary>
	/// Reads the single native row i like createInventory does, but attaches the given object
	/// instead of spawning one.
	/// </summary>
	private void addInventory(int i, GameObject item)
	{
		if(shareIDX>0 && getInvSize(shareIDX)>0)
		{
			StringBuilder sb;
			invItem_s newInv;	//temporary struct to hold item
				sb = new StringBuilder(1024);
				//check prefab in here...
				shareTrigger.getPrefabByRow(shareIDX, i, sb);
				string prefab = sb.ToString();
				if(prefab.Length>0) {
					newInv = new invItem_s();
					newInv.invName = prefab;
					newInv.qty = shareTrigger.getInvQty(shareIDX, i);
					newInv.idx = i;
					newInv.item = null;
					//---
					int cnt = shareTrigger.getInvAttrCount(shareIDX, i);
					newInv.isMagic = false;
					newInv.invAttrs = "";
					if(cnt>0) {
						newInv.attrTypes = new int[cnt];
						newInv.attrVal = new int[cnt];
					}
					for(int c=0;c<cnt;c++) {
						if(getInvAttr(shareIDX, i, c)>0) {
							newInv.attrTypes[c] = getInvAttr(shareIDX, i, c);
							newInv.attrVal[c] = getInvAttrVal(shareIDX, i, c);
							newInv.isMagic = true;
							newInv.invAttrs = newInv.invAttrs + inv.getInvAttrString((Inventory.KE_ITEM_ATTR_TYPE_ID)newInv.attrTypes[c]) + " +" + newInv.attrVal[c] + "|";
						}
					}
					//---
					newInv.item = item;
					invList.Add(newInv);
				}
		}
	}

}
