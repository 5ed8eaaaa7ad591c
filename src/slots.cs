/*
 * Runs the in-game quick-slot bar for each playable character and the drag-and-drop window that
 * fills it, and applies timed stat boosts from items, including the henchman's own item buttons.
 * init builds one group of twelve slots per character and fills each group from the native slot
 * store, or from defaults. Clicks and drops in slotableWin, setSlot or IsSlotable change a group;
 * loadSlots and the update methods push icons and quantities to the play buttons; saveDBSlots
 * writes the group back. useItem and henchieUse start effects whose end times are kept in
 * itemTimers or hItemTimers. monitorMods and henchieWindow later undo those effects. A flag marker
 * is placed by mouse raycast or hotkey, and its position is read through getFlagPos.
 */
using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;


public class slots : MonoBehaviour
{
	/// <summary>
	/// Order matters: each value is an index into KE_Item_Strings, itemTimers and itemSnds, and
	/// values above WEPDEF (11 and up) are the potions and foods that useItem and drawMods handle
	/// by short name.
	/// </summary>
	public enum KE_ITEMS{NONE=0, DEFENSE, DEX, DMG, HEALTH, MANA, SPEED, STAM, STR, WEP, WEPDEF, HPOTION, MPOTION, SPOTION, APPLE, JUICE, KRABBIOS, WINE, MAXITEMS}
	
	/// <summary>
	/// Indexed by (int)KE_ITEMS; a missing or null entry just means no sound is played.
	/// </summary>
	public AudioClip[] itemSnds;
	/// <summary>
	/// Button texture shown in the henchman window while no flag exists; delFlag is shown once
	/// flagClone is set.
	/// </summary>
	public Texture2D setFlag;
	public Texture2D delFlag;
	/// <summary>
	/// flagSolid is spawned for a placed flag, flagTrans while the flag still follows the mouse in
	/// place mode.
	/// </summary>
	public GameObject flagSolid;
	public GameObject flagTrans;
	/// <summary>
	/// The current flag instance, translucent or solid; null means no flag, and Update, destroyFlag
	/// and placeFlag all test it.
	/// </summary>
	GameObject flagClone;
	
	/// <summary>
	/// One quick slot; of strikes, foods, potions, spells and skribes at most one is meant to be
	/// non-negative, and -1 marks that kind as unused.
	/// </summary>
	struct slotinfo_s
	{
		public int strikes;
		public int foods;
		public int potions;
		public int spells;
		public int skribes;
		/// <summary>
		/// isAKey and key travel together to mo.setPlayGUIButton; strike slots carry a strikeLevel
		/// key, other slots carry MAXKEYS or whatever was last stored.
		/// </summary>
		public bool isAKey;
		public string iconName;
		public IxleniaInput.KI_Keys key;
		public string mouseOver;
	}
	
	struct slotgroup_s
	{
		/// <summary>
		/// Twelve entries per group, created in init.
		/// </summary>
		public slotinfo_s[] info;
	}
	 
	/// <summary>
	/// One group per character index up to IxleniaSelect.MAXIXLENIAS, so every method's id is an
	/// index into this array.
	/// </summary>
	slotgroup_s[] slotGroups;
	
	/// <summary>
	/// Non-null while an icon is being dragged in slotableWin; dragNdropSlot holds the slot data
	/// that will be written on drop.
	/// </summary>
	Texture2D dragNdrop;
	slotinfo_s dragNdropSlot;

	MouseOver3D mo;
	Inventory inv;
	IxleniaSelect ks;
	IxleniaAttack ka;
	spells Spells;
	
	/// <summary>
	/// Position i must match KE_ITEMS value i, because getItemType returns the index of the first
	/// exact, case-sensitive match.
	/// </summary>
	string[] KE_Item_Strings = {"NONE", "Angry", "Carrot", "Fizz", "Ixlenia Hot", "Shine", "Sparkle", "Sweat", "Sweet", "Water", "Krike",
								"CarrotF", "FizzF", "Ixlenia_FizzF","AppleF", "JuiceF", "KrabbiosF", "WineF"};
	/// <summary>
	/// 0 means no effect is running; any other value is the Time.time at which the effect ends.
	/// </summary>
	float[][] itemTimers;	//3 ixlenias by KE_ITEMS.MAX items
	/// <summary>
	/// Caches filled by slotsWin when the window opens and dropped when it closes; slotableWin
	/// indexes them by item order.
	/// </summary>
	string[] slotMouseOvers = null;
	int[] slotQtys;
		
	Rect henchieRect;
	Camera henchCam;
	AvatarHudCam henchAHC;
	IxleniaAttack henchKA;
	/// <summary>
	/// Henchman quantities are re-read only when Time.time passes lastQtyTime, which henchieWindow
	/// then pushes 5 seconds ahead.
	/// </summary>
	float lastQtyTime = 0f;
	/// <summary>
	/// Six entries, one per henchman button; hItemTimers uses 0 for idle, otherwise an end time.
	/// </summary>
	int[] hqty = null;
	float[] hItemTimers = null;
	
	/// <summary>
	/// True from the flag button click until Update confirms placement; monitorFlag keeps moving
	/// the flag while it is set.
	/// </summary>
	bool inPlaceMode = false;
	float placeTimer = 0f;
	Vector3 flagPos = Vector3.zero;
	
	/// <summary>
	/// Pushed one second ahead each time it passes, so henchieIsInUse applies potion ticks about
	/// once a second.
	/// </summary>
	float lastPotionTime = 0f;
	
	//save the player slots
	//table name is selectedG in ixleniaselect
	// 0 - 3 strikes
	// 4 - 7 skribes 
	// 8 - 10 potions
	// 11 food
	[DllImport("UnityKWAS")]
	static extern void beginSlots();

	/// <summary>
	/// saveDBSlots calls this after its saveSlots calls, with beginSlots before them.
	/// </summary>
	[DllImport("UnityKWAS")]
	static extern void commitSlots();
	
	/// <summary>
	/// inStr is the pipe-separated record built in saveDBSlots.
	/// </summary>
	[DllImport("UnityKWAS")]
	static extern void saveSlots(int DBID, int slotID, string inStr);
	
	/// <summary>
	/// Native reader that fills outStr; its signature differs from the public loadSlots(int), so
	/// both overloads exist side by side.
	/// </summary>
	[DllImport("UnityKWAS")]
	static extern void loadSlots(int DBID, int slotID, StringBuilder outStr);

	/// <summary>
	/// A result of 0 makes LoadDBSlots build default slots instead of reading records.
	/// </summary>
	[DllImport("UnityKWAS")]
	static extern int getSlotsCount(int DBID);
		
	/// <summary>
	/// The first path segment names the resource bundle and the rest is the asset path: "magic/rez"
	/// gives bundle "magic" and asset "rez", while "a/b/c" gives bundle "a" and asset "b/c".
	/// </summary>
	GameObject LoadResource(string inName)
	{
		string[] loadStrings = inName.Split('/');
		string assetName = "";
		for(int i = 1; i < loadStrings.Length; i++)
		{
			// Every segment but the last gets a trailing slash, so the pieces are joined back
			// without a slash at the end.
			if(i < loadStrings.Length-1)		//x > A > B, 0 > 1 > 2
				assetName += loadStrings[i] + "/";
			else
				assetName += loadStrings[i];
		}
		// The cast assumes the loaded object is a GameObject; callers check the result for null
		// before using it.
		return (GameObject)ks.LoadResource(loadStrings[0], assetName, typeof(GameObject));
	}
	
	/// <summary>
	/// Writes every slot of group id as one record per slot index, inside a beginSlots/commitSlots
	/// pair, and does nothing if the IxleniaSelect reference is missing.
	/// </summary>
	void saveDBSlots(int id)
	{
		
		if(ks)
		{
			int dbid = ks.getDBIDB(id);
			beginSlots();
			for(int i = 0; i < slotGroups[id].info.Length; i++)
			{			
				int k = 0;
				if(slotGroups[id].info[i].isAKey)
					k = 1;
				// Record layout is strikes|foods|potions|spells|skribes|isAKey(0/1)|iconName|key;
				// for example a potion slot could read -1|-1|0|-1|-1|0|name|18. LoadDBSlots parses
				// the fields back in this same order.
				string saveA = slotGroups[id].info[i].strikes + "|" + slotGroups[id].info[i].foods + "|" + slotGroups[id].info[i].potions + "|"
						+ slotGroups[id].info[i].spells + "|" + slotGroups[id].info[i].skribes + "|" + k + "|" + slotGroups[id].info[i].iconName + "|" + ((int)slotGroups[id].info[i].key);
				saveSlots(dbid, i, saveA);	//current Ixlenia		
			}
			commitSlots();
		}
	}
	
	/// <summary>
	/// Fills group id from storage or, when nothing is stored, from defaults, and then refreshes
	/// its tooltip text; a negative database id leaves the cleared slots untouched.
	/// </summary>
	void LoadDBSlots(int id)
	{
		if(ks)
		{
			int dbid = ks.getDBIDB(id);
			if(dbid < 0)
				return;
			
			// Defaults: slots 0-3 get strike levels 1-4 with their keys, and slots 8-10 get
			// potions 0-2.
			if(getSlotsCount(dbid) == 0)				//default slots
			{
				for(int i = 0; i < 4; i++)
				{
					slotGroups[id].info[i].strikes = i;
					slotGroups[id].info[i].isAKey = true;
					switch(i)
					{
						case 0: slotGroups[id].info[i].key = IxleniaInput.KI_Keys.strikeLevel1; break;
						case 1: slotGroups[id].info[i].key = IxleniaInput.KI_Keys.strikeLevel2; break;
						case 2: slotGroups[id].info[i].key = IxleniaInput.KI_Keys.strikeLevel3; break;
						case 3: slotGroups[id].info[i].key = IxleniaInput.KI_Keys.strikeLevel4; break;
					}
				}
				for(int i = 8; i < 11; i++)
				{
					slotGroups[id].info[i].potions = i-8;
					slotGroups[id].info[i].isAKey = false;
					slotGroups[id].info[i].iconName = mo.potions[i-8].name;
				}
				
				if(ks)
				{
					// In demo or tutorial mode the inventory is also generated, slots 4-7 get
					// skribes 0-3 and slot 11 gets food 0.
					if(ks.isDemoMode || ks.isTutorial)
					{
						inv.generateDemoInventory(0);
						int q = 0;
						for(int i = 4; i < 8; i++)
						{
							slotGroups[id].info[i].skribes = q;
							slotGroups[id].info[i].isAKey = false;
							slotGroups[id].info[i].iconName = mo.skribes[q].name;
							q++;
						}
						
						slotGroups[id].info[11].foods = 0;
						slotGroups[id].info[11].isAKey = false;
						slotGroups[id].info[11].iconName = mo.foods[0].name;
					
						// For the characters named here, slots 4 and 5 switch from skribes to the
						// listed spell indexes, with skribes set back to -1 so getIconNQty reads
						// them as spells.
						if(ks.getCurrentIxlenia(0).name.Equals("Dorbera"))
						{
							slotGroups[id].info[4].skribes = -1;
							slotGroups[id].info[4].spells = 0;
							slotGroups[id].info[4].isAKey = false;
							slotGroups[id].info[4].iconName = mo.spells[0].name;
							slotGroups[id].info[5].skribes = -1;
							slotGroups[id].info[5].spells = 12;
							slotGroups[id].info[5].isAKey = false;
							slotGroups[id].info[5].iconName = mo.spells[12].name;
						}
						else if(ks.getCurrentIxlenia(0).name.Equals("Krei"))
						{
							slotGroups[id].info[4].skribes = -1;
							slotGroups[id].info[4].spells = 21;
							slotGroups[id].info[4].isAKey = false;
							slotGroups[id].info[4].iconName = mo.spells[21].name;
							slotGroups[id].info[5].skribes = -1;
							slotGroups[id].info[5].spells = 20;
							slotGroups[id].info[5].isAKey = false;
							slotGroups[id].info[5].iconName = mo.spells[20].name;
						}
						
					}
				}
			}
			else
			{
				for(int i = 0; i < slotGroups[id].info.Length; i++)
				{
					// Reads into a buffer with a capacity of 1024 characters for each slot record.
					StringBuilder inStr = new StringBuilder(1024);
					loadSlots(dbid, i, inStr);
					string inStrb = inStr.ToString();
					string[] outStrs = inStrb.Split('|');
					
					// Split always returns at least one element, so this test passes for any
					// record, and int.Parse expects all eight fields in the order written by
					// saveDBSlots.
					if(outStrs.Length > 0)
					{
						slotGroups[id].info[i].strikes = int.Parse(outStrs[0]);
						slotGroups[id].info[i].foods = int.Parse(outStrs[1]);
						slotGroups[id].info[i].potions = int.Parse(outStrs[2]);
						slotGroups[id].info[i].spells = int.Parse(outStrs[3]);
						slotGroups[id].info[i].skribes = int.Parse(outStrs[4]);
						
						if(int.Parse(outStrs[5]) == 0)
							slotGroups[id].info[i].isAKey = false;
						else
							slotGroups[id].info[i].isAKey = true;
							
						slotGroups[id].info[i].iconName = outStrs[6];		
						slotGroups[id].info[i].key = (IxleniaInput.KI_Keys)int.Parse(outStrs[7]);
					}
				}
			}
			// Runs on both the default path and the stored path.
			setupMouseOvers(id);
		}
	}

	/// <summary>
	/// Builds each slot's tooltip by spawning the item's prefab, reading its MouseOverObj text in
	/// the current language and then destroying the copy. The kinds are checked in this order:
	/// food, then potion, then skribe, then spell, and strikes get no tooltip.
	/// </summary>
	void setupMouseOvers(int id)
	{
		for(int i = 0; i < slotGroups[id].info.Length; i++)
		{
			string invString = null;
			if(slotGroups[id].info[i].foods > -1)
				invString = "worldinventory/" + slotGroups[id].info[i].iconName.Substring(0, slotGroups[id].info[i].iconName.Length-1);
			else if(slotGroups[id].info[i].potions > -1)
				invString = "worldinventory/" + slotGroups[id].info[i].iconName.Substring(0, slotGroups[id].info[i].iconName.Length-1);
			else if(slotGroups[id].info[i].skribes > -1)
				invString = "worldinventory/" + slotGroups[id].info[i].iconName;
			else if(slotGroups[id].info[i].spells > -1)
				invString = "magic/" + slotGroups[id].info[i].iconName.Substring(0, slotGroups[id].info[i].iconName.Length-1);
			
			if(invString != null)
			{
				GameObject go = LoadResource(invString);
				if(go != null)
				{
					GameObject go1 = (GameObject)Instantiate(go);
					if(go1)
					{
						// Strips the copy's AudioSource components before it is used and
						// destroyed.
						removeAudioSource(go1);
						MouseOverObj info = (MouseOverObj)go1.GetComponentInChildren(typeof(MouseOverObj));
						// Assumes the prefab has a MouseOverObj somewhere in its children; the
						// text array is indexed by the current language id.
						if(info.mouseOverText != null)
							slotGroups[id].info[i].mouseOver = info.mouseOverText[mo.getCurLangID()];
						Destroy(go1);
					}
				}
			}
		}
	}
	
	//used to remove mouseOver sound for items in inventory
	void removeAudioSource(GameObject go)
	{
		if(go == null)
			return;
		
		// DestroyImmediate removes each component at once rather than at the end of the frame.
		Component[] components = go.GetComponentsInChildren(typeof(AudioSource));
		if(components != null && components.Length > 0)
		{
			for(int i = 0; i < components.Length; i++)
			{
				if(components[i] != null)
					DestroyImmediate(components[i]);
			}
		}
	}
	
	/// <summary>
	/// Disables this component when there is no _PlayerSelect object or the game is in
	/// character-select mode. Otherwise the setup runs only once, because the block is skipped
	/// after slotGroups exists, which makes the extra calls from loadSlots cheap.
	/// </summary>
	void init()
	{
		if(GameObject.Find("_PlayerSelect") == false)
		{
			enabled = false;
			return;
		}
		if(slotGroups == null)
		{
			if(GameObject.Find("_PlayerSelect"))
			{
				IxleniaSelect kst = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
				if(kst.isInSelectMode)
				{
					enabled = false;
					return;
				}
			}
			
			mo = (MouseOver3D)GetComponent(typeof(MouseOver3D));
			GameObject c = GameObject.Find("InventoryCam");
			inv = (Inventory)c.GetComponent(typeof(Inventory));
			ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
			// IxleniaAttack and spells are taken from character 0 only, and useItem and
			// getIconNQty use these same components for every id.
			ka = (IxleniaAttack)ks.getCurrentIxlenia(0).GetComponent(typeof(IxleniaAttack));
			Spells = (spells)ks.getCurrentIxlenia(0).GetComponent(typeof(spells));
			
			slotGroups = new slotgroup_s[IxleniaSelect.MAXIXLENIAS];
			for(int i = 0; i < slotGroups.Length; i++)
			{
				slotGroups[i].info = new slotinfo_s[12];
				for(int j = 0; j < slotGroups[i].info.Length; j++)		//max items allowed in slot set up
					clearSlot(i, j);
				LoadDBSlots(i);
			}
			clearDragNDrop();
			// Started once here; it expires item timers every two seconds for as long as the
			// application plays.
			StartCoroutine(monitorMods());
		}
	}
	
	void Start()
	{
		init();
	}
		
	public string getSlotMouseOver(int id, int i)
	{
		// Returns an empty string for out-of-range ids or slots, or before init has built the
		// groups.
		if( (slotGroups != null) && (id < slotGroups.Length) && (i < slotGroups[id].info.Length))
			return slotGroups[id].info[i].mouseOver;
		
		return "";
	}
	
	/// <summary>
	/// Resets every kind index to -1 and the names to null; key is not touched.
	/// </summary>
	void clearSlot(int id, int i)
	{
		slotGroups[id].info[i].strikes = -1;
		slotGroups[id].info[i].foods = -1;
		slotGroups[id].info[i].potions = -1;
		slotGroups[id].info[i].spells = -1;
		slotGroups[id].info[i].skribes = -1;
		slotGroups[id].info[i].isAKey = false;
		slotGroups[id].info[i].iconName = null;
		slotGroups[id].info[i].mouseOver = null;
	}
	
	/// <summary>
	/// Pushes icon and quantity to the play button of every filled slot in group id; empty slots
	/// are skipped, not blanked.
	/// </summary>
	public void updateAllSlotQty(int id)
	{
		for(int i = 0; i < slotGroups[id].info.Length; i++)
		{
			if(slotGroups[id].info[i].iconName == null)
				continue;
				
			Texture2D img = null;
			Texture2D imgOver = null;
			Texture2D imgMT = null;
			int qty = getIconNQty(id, i, out img, out imgOver, out imgMT);
			mo.setPlayGUIButton(i, img, imgOver, imgMT, slotGroups[id].info[i].isAKey, qty, slotGroups[id].info[i].key);
		}
	}
	
	/// <summary>
	/// Refreshes only slots whose lowercased "inventory/" + iconName contains invName. For example,
	/// invName "Inventory/Carrot" gives "inventory/carrot", which matches a slot named "CarrotF"
	/// because "inventory/carrotf" contains it.
	/// </summary>
	public void updateSlotQty(int id, string invName)
	{
		if(invName == null || invName.Length == 0)
			return;
			
		string invByItemLower = invName.ToLower();
		
		for(int i = 0; i < slotGroups[id].info.Length; i++)
		{
			if(slotGroups[id].info[i].iconName == null)
				continue;
			
			string invBySlotLower = "inventory/" + slotGroups[id].info[i].iconName.ToLower();
			
			if(invBySlotLower.IndexOf(invByItemLower) > -1)
			{
				Texture2D img = null;
				Texture2D imgOver = null;
				Texture2D imgMT = null;
				int qty = getIconNQty(id, i, out img, out imgOver, out imgMT);
				mo.setPlayGUIButton(i, img, imgOver, imgMT, slotGroups[id].info[i].isAKey, qty, slotGroups[id].info[i].key);
			}
		}
	}
	
	/// <summary>
	/// Chooses the textures from the first non-negative kind, checked as strike, food, potion,
	/// spell, then skribe. It returns -1 for strikes and empty slots; otherwise the quantity comes
	/// from the inventory or the spells component.
	/// </summary>
	int getIconNQty(int id, int i, out Texture2D img, out Texture2D imgOver, out Texture2D imgMT)
	{
		img = null;
		imgOver = null;
		imgMT = null;
		int slotQty = -1;
		if(slotGroups[id].info[i].strikes > -1)
		{
			img = mo.strikes[slotGroups[id].info[i].strikes];
			imgOver = mo.strikes_over[slotGroups[id].info[i].strikes];
			slotQty = -1;
		}
		else if(slotGroups[id].info[i].foods > -1)
		{
			img = mo.foods[slotGroups[id].info[i].foods];
			imgOver = mo.foods_over[slotGroups[id].info[i].foods];
			imgMT = mo.foods_empty[slotGroups[id].info[i].foods];
			// Foods and potions are counted by full icon name (false), skribes by short name
			// (true).
			slotQty = inv.getSlotQty(id, img.name, false);
		}
		else if(slotGroups[id].info[i].potions > -1)
		{
			img = mo.potions[slotGroups[id].info[i].potions];
			imgOver = mo.potions_over[slotGroups[id].info[i].potions];
			imgMT = mo.potions_empty[slotGroups[id].info[i].potions];
			slotQty = inv.getSlotQty(id, img.name, false);
		}
		else if(slotGroups[id].info[i].spells > -1)
		{
			img = mo.spells[slotGroups[id].info[i].spells];
			imgOver = mo.spells_over[slotGroups[id].info[i].spells];
			imgMT = mo.spells_empty[slotGroups[id].info[i].spells];
			slotQty = Spells.getSpellQty(id, img.name);
		}
		else if(slotGroups[id].info[i].skribes > -1)
		{
			img = mo.skribes[slotGroups[id].info[i].skribes];
			imgOver = mo.skribes_over[slotGroups[id].info[i].skribes];
			imgMT = mo.skribes_empty[slotGroups[id].info[i].skribes];
			slotQty = inv.getSlotQty(id, img.name, true);
		}
		
		return slotQty;
	}

	/// <summary>
	/// Safe to call before Start, since it calls init itself and returns early if init disabled the
	/// component.
	/// </summary>
	public void loadSlots(int id)
	{
		init();
		if(enabled == false)
			return;
			
		int slotQty = 0;
		// The inventory gets prepSlots before any quantity is read for this group.
		inv.prepSlots(id);
		for(int i = 0; i < slotGroups[id].info.Length; i++)
		{
			Texture2D img = null;
			Texture2D imgOver = null;
			Texture2D imgMT = null;
			slotQty = getIconNQty(id, i, out img, out imgOver, out imgMT);
			if(img == null)
			{
				// Empty slots become blank buttons with quantity -1 and no key.
				mo.setPlayGUIButton(i, null, null, null, false,  -1, IxleniaInput.KI_Keys.MAXKEYS);
			}
			else
			{
				// iconName is rewritten from the texture actually resolved, so the stored name
				// follows the icon table.
				slotGroups[id].info[i].iconName = img.name;
				mo.setPlayGUIButton(i, img, imgOver, imgMT, slotGroups[id].info[i].isAKey, slotQty, slotGroups[id].info[i].key);
			}
		}
	}
	
	/// <summary>
	/// Removes every other slot in the group that holds the same icon name, so an item sits in at
	/// most one slot, then writes the new data into slot i. Dropping an item onto its own slot
	/// clears that slot first and then fills it again.
	/// </summary>
	void setSlot(int id, int i, Texture2D img, int strikes, int foods, int potions, int spells, int skribes, bool isAKey, IxleniaInput.KI_Keys key)
	{
		
		for(int j = 0; j < slotGroups[id].info.Length; j++)
		{
			if(slotGroups[id].info[j].iconName == null)
				continue;
							
			if(slotGroups[id].info[j].iconName.Equals(img.name))
				clearSlot(id, j);
		}
		
		slotGroups[id].info[i].strikes = strikes;
		slotGroups[id].info[i].foods = foods;
		slotGroups[id].info[i].potions = potions;
		slotGroups[id].info[i].spells = spells;
		slotGroups[id].info[i].skribes = skribes;
		slotGroups[id].info[i].isAKey = isAKey;
		slotGroups[id].info[i].iconName = img.name;
		slotGroups[id].info[i].key = key;
	}

	public bool IsDragNDrop()
	{
		if(dragNdrop != null)
			return true;
		
		return false;
	}
	
	/// <summary>
	/// key is not reset; setDragNDrop likewise leaves isAKey and key unchanged, so a strike pick-up
	/// sets them right after.
	/// </summary>
	void clearDragNDrop()
	{
		dragNdrop = null;
		dragNdropSlot.strikes = -1;
		dragNdropSlot.foods = -1;
		dragNdropSlot.potions = -1;
		dragNdropSlot.spells = -1;
		dragNdropSlot.skribes = -1;
		dragNdropSlot.isAKey = false;
		dragNdropSlot.iconName = null;
	}
		
	void setDragNDrop(Texture2D img, int strikes, int foods, int potions, int spells, int skribes)
	{
		dragNdrop = img;
		dragNdropSlot.strikes = strikes;
		dragNdropSlot.foods = foods;
		dragNdropSlot.potions = potions;
		dragNdropSlot.spells = spells;
		dragNdropSlot.skribes = skribes;
		dragNdropSlot.iconName = img.name;
	}
		
	/// <summary>
	/// Splits the name on '/', turns potions and foods into the capitalised "...F" form, and looks
	/// that name up in KE_Item_Strings. On a match it puts the item into whichever play button the
	/// pointer is over.
	/// </summary>
	public bool IsSlotable(string invName)
	{
		string[] outS = invName.Split('/');
		if(outS.Length < 2)
			return false;
		
		if(outS[1].IndexOf("potion") > -1 || outS[1].IndexOf("apple") > -1 || outS[1].IndexOf("juice") > -1 || outS[1].IndexOf("krabbios") > -1 || outS[1].IndexOf("wine") > -1)
			outS[1] = outS[1].Substring(0, 1).ToUpper() + outS[1].Substring(1) + "F";
		
		for(int i = 0; i < KE_Item_Strings.Length; i++)
		{
			if(KE_Item_Strings[i].Equals(outS[1]))
			{
				int potions = -1;
				int foods = -1;
				int skribes = -1;
				
				// Index ranges decide the kind: at 14 and up the value is i-14 (AppleF gives 0),
				// 11 to 13 give i-11, and 10 and below give i-1.
				if(i > 13)
					skribes = i-13-1;
				else if(i > 10)
					potions = i-10-1;
				else
					foods = i-1;
					
				for(int j = 0; j < slotGroups[mo.getInventoryID()].info.Length; j++)
				{
					if(mo.IsOverPlayGUIButton(j))
					{
						setSlot(mo.getInventoryID(), j , outS[1], skribes, potions, foods);
						loadSlots(mo.getInventoryID());
						break;
					}
				}
				break;
			}
		}			
		return false;
	}
		
	/// <summary>
	/// Saving comes before the tooltip rebuild, so both work on the same slot state.
	/// </summary>
	public void saveFromInventory(int id)
	{
		saveDBSlots(id);
		setupMouseOvers(id);
	}
	
	/// <summary>
	/// Same one-item-per-group rule as the texture overload, but always writes a non-key slot with
	/// no strike or spell.
	/// </summary>
	void setSlot(int id, int i, string invName, int foods, int potions, int skribes)
	{
		
		for(int j = 0; j < slotGroups[id].info.Length; j++)
		{
			if(slotGroups[id].info[j].iconName == null)
				continue;
							
			if(slotGroups[id].info[j].iconName.Equals(invName))
				clearSlot(id, j);
		}
		
		slotGroups[id].info[i].strikes = -1;
		slotGroups[id].info[i].foods = foods;
		slotGroups[id].info[i].potions = potions;
		slotGroups[id].info[i].spells = -1;
		slotGroups[id].info[i].skribes = skribes;
		slotGroups[id].info[i].isAKey = false;
		slotGroups[id].info[i].iconName = invName;
		slotGroups[id].info[i].key = IxleniaInput.KI_Keys.MAXKEYS;
	}
	
	/// <summary>
	/// Exact match against KE_Item_Strings; names that are not listed map to NONE.
	/// </summary>
	KE_ITEMS getItemType(string iconName)
	{
		for(int i = 0; i < KE_Item_Strings.Length; i++)
		{
			if(KE_Item_Strings[i].Equals(iconName))
			{
				return (KE_ITEMS)i;
			}
		}
		return KE_ITEMS.NONE;
	}
	
	/// <summary>
	/// Applies a consumable to character id. Spells only refresh group 0's quantities. Empty
	/// stacks, unknown names and use while dead are ignored, except for HEALTH. An item is refused
	/// while its matching modifier is still above zero, and after a successful inventory use it
	/// sets the modifier, the timer, the sound and an "on" message.
	/// </summary>
	public void useItem(int id, string iconName, int qty)
	{
		if(!ks)
			return;
		
		if(Spells.IsSpell(iconName))
		{
			updateAllSlotQty(0);
			return;
		}
		
		if(qty <= 0)
			return;
				
		KE_ITEMS itemType = getItemType(iconName);
		// A dead character may use only HEALTH, and that case also triggers the revive effect
		// below.
		if(ka.IsDead() && itemType != KE_ITEMS.HEALTH)
			return;
		
		if(itemType == KE_ITEMS.NONE)
			return;
		
		switch(itemType)
		{
			case KE_ITEMS.DEFENSE: if(ks.getModAC(id) > 0) return; break;
			case KE_ITEMS.DEX: if(ks.getModDex(id) > 0) return; break;
			case KE_ITEMS.DMG: if(ks.getModAD(id) > 0) return; break;
			// HEALTH is refused while alive and already boosted, but always allowed while dead.
			case KE_ITEMS.HEALTH: if(!ka.IsDead() && ks.getModHealth(id) > 0) return; break;
			case KE_ITEMS.MANA: if(ks.getModMana(id) > 0) return; break;
			case KE_ITEMS.STAM: if(ks.getModStam(id) > 0) return; break;
			case KE_ITEMS.STR: if(ks.getModStr(id) > 0) return; break;
			case KE_ITEMS.WEP: if(ks.getModAR(id) > 0) return; break;
			case KE_ITEMS.WEPDEF: if(ks.getModLck(id) > 0) return; break;
			case KE_ITEMS.SPEED: if(ks.getModSpeed(id) > 0) return; break;
			case KE_ITEMS.HPOTION: if(ks.getModHPotion(id) > 0) return; break;
			case KE_ITEMS.MPOTION: if(ks.getModMPotion(id) > 0) return; break;
			case KE_ITEMS.SPOTION: if(ks.getModSPotion(id) > 0) return; break;
			case KE_ITEMS.APPLE: if(ks.getModHPotion(id) > 0) return; break;
			case KE_ITEMS.WINE: if(ks.getModMPotion(id) > 0) return; break;
			case KE_ITEMS.JUICE: if(ks.getModSPotion(id) > 0) return; break;
			// This item is refused if any one of the three potion modifiers is active.
			case KE_ITEMS.KRABBIOS: if(ks.getModHPotion(id) > 0) return; if(ks.getModMPotion(id) > 0) return; if(ks.getModSPotion(id) > 0) return; break;
		}
		
		// Allocated on first use, so isTimerOn, setTimerOn, drawMods and monitorMods all treat
		// null as no timers.
		if(itemTimers == null)
		{
			itemTimers = new float[IxleniaSelect.MAXIXLENIAS][];
			for(int i = 0; i < IxleniaSelect.MAXIXLENIAS; i++)
			{
				itemTimers[i] = new float[(int)KE_ITEMS.MAXITEMS];
				for(int j = 0; j < (int)KE_ITEMS.MAXITEMS; j++)
					itemTimers[i][j] = 0.0f;
			}
		}
		
		float lvl = ks.getLevel(id);
		bool useFullName = true;
		
		// Potions and foods (values 11 and up) are looked up by short name in the inventory; the
		// others use the full name.
		if((int)itemType > 10)
			useFullName = false;
			
		if(inv.useSlotItem(id, iconName, useFullName))
		{
			// Default duration is 60 seconds; the potion and food cases below set shorter end
			// times.
			itemTimers[id][(int)itemType] = Time.time + 60.0f;
			if( (itemSnds != null) && ((int)itemType) < itemSnds.Length && itemSnds[(int)itemType] != null)
				audio.PlayOneShot(itemSnds[(int)itemType]);
			
			switch(itemType)
			{
				case KE_ITEMS.DEFENSE:
					// Amounts scale with the level read above; for example, at level 4 DEFENSE
					// adds 20 AC and HEALTH adds 60*(4*2.5) = 600.
					ks.setModAC(id, 5.0f * lvl);
					break;
				case KE_ITEMS.DEX:
					ks.setModDex(id, lvl);
					break;
				case KE_ITEMS.DMG:
					ks.setModAD(id, 5.0f*lvl);
					break;
				case KE_ITEMS.HEALTH:
					ks.setModHealth(id, 60.0f*(lvl*2.5f));
					if(ka.IsDead())
					{
						// When dead, the "magic/rez" prefab is spawned at character 0, parented to
						// it and given it as target.
						GameObject go = (GameObject)Instantiate(LoadResource("magic/rez"), ks.getCurrentIxlenia(0).transform.position, ks.getCurrentIxlenia(0).transform.rotation);
						go.transform.parent = ks.getCurrentIxlenia(0).transform;
						rezSpell rs = (rezSpell)go.GetComponentInChildren(typeof(rezSpell));
						rs.target = ks.getCurrentIxlenia(0);
					}
					break;
				case KE_ITEMS.STAM:
					ks.setModStam(id, 60.0f*(lvl*2.5f));
					break;
				case KE_ITEMS.WEP:
					ks.setModAR(id, 10.0f*lvl);
					break;
				case KE_ITEMS.WEPDEF:
					ks.setModLck(id, lvl);
					break;
				case KE_ITEMS.MANA:
					ks.setModMana(id, 60.0f*(lvl*2.5f));
					ks.setModInt(id, lvl);
					ks.setModWis(id, lvl);
					break;
				case KE_ITEMS.STR:
					ks.setModStr(id, lvl);
					ks.setModCon(id, lvl);
					break;
				case KE_ITEMS.SPEED:
					ks.setModSpeed(id, 10.0f);
					break;
				case KE_ITEMS.HPOTION:
					ks.setModHPotion(id, 20.0f*lvl);
					itemTimers[id][(int)itemType] = Time.time + 10.0f;
					break;
				case KE_ITEMS.MPOTION:
					ks.setModMPotion(id, 20.0f*lvl);
					itemTimers[id][(int)itemType] = Time.time + 5.0f;
					break;
				case KE_ITEMS.SPOTION:
					ks.setModSPotion(id, 20.0f*lvl);
					itemTimers[id][(int)itemType] = Time.time + 5.0f;
					break;
				case KE_ITEMS.APPLE:
					ks.eat(iconName);
					ks.setModHPotion(id, 10.0f*lvl);
					itemTimers[id][(int)itemType] = Time.time + 5.0f;
					break;
				case KE_ITEMS.WINE:
					ks.eat(iconName);
					ks.setModMPotion(id, 10.0f*lvl);
					itemTimers[id][(int)itemType] = Time.time + 2.5f;
					break;
				case KE_ITEMS.JUICE:
					ks.eat(iconName);
					ks.setModSPotion(id, 10.0f*lvl);
					itemTimers[id][(int)itemType] = Time.time + 2.5f;
					break;
				case KE_ITEMS.KRABBIOS:
					ks.eat(iconName);
					ks.setModHPotion(id, 6.0f*lvl);
					itemTimers[id][(int)itemType] = Time.time + 5.0f;
					ks.setModMPotion(id, 6.0f*lvl);
					itemTimers[id][(int)itemType] = Time.time + 2.5f;
					ks.setModSPotion(id, 6.0f*lvl);
					itemTimers[id][(int)itemType] = Time.time + 2.5f;
					break;
			}
			
			// Reports the use with the "!slots!on" suffix; monitorMods sends the matching
			// "!slots!off".
			ks.httpGP_use(ks.getCurrentIxlenia(id), iconName + "!slots!on");
		}
		
	}
	
	/// <summary>
	/// Reads only the row for character 0; false before itemTimers exists.
	/// </summary>
	public bool isTimerOn(KE_ITEMS itemType)
	{
		if(itemTimers != null && itemTimers[0][(int)itemType] > Time.time)		//should never be a need to pull from [0] at this point
			return true;
		
		return false;
	}
	
	/// <summary>
	/// Does nothing until useItem has allocated itemTimers.
	/// </summary>
	public void setTimerOn(float inTime, KE_ITEMS itemType)
	{
		if(itemTimers != null)
			itemTimers[0][(int)itemType] = inTime;
	}
	
	/// <summary>
	/// Every two seconds, any timer whose end time has passed is zeroed, an "off" message is sent
	/// and the matching modifiers are set to 0, undoing what useItem set.
	/// </summary>
	IEnumerator monitorMods()
	{
		while(Application.isPlaying)
		{
			yield return new WaitForSeconds(2.0f);
			
			if(itemTimers != null)
			{
				for(int j = 0; j < IxleniaSelect.MAXIXLENIAS; j++)		//Ixlenias
				{
					for(int i = 0; i < (int)KE_ITEMS.MAXITEMS; i++)		//items
					{
						// When the health modifier is already 0 the timer is forced to 1, a time
						// the check below treats as past, so the HEALTH reset runs on that pass.
						if(i == (int)KE_ITEMS.HEALTH && ks.getModHealth(j) == 0)
							itemTimers[j][i] = 1;
						
						if(itemTimers[j][i] > 0 && itemTimers[j][i] < Time.time)
						{
							itemTimers[j][i] = 0;
							ks.httpGP_use( ks.getCurrentIxlenia(j), KE_Item_Strings[i] + "!slots!off");
							switch((KE_ITEMS)i)
							{
								case KE_ITEMS.DEFENSE: ks.setModAC(j, 0.0f); break;
								case KE_ITEMS.DEX: ks.setModDex(j, 0.0f); break;
								case KE_ITEMS.DMG: ks.setModAD(j, 0.0f); break;
								case KE_ITEMS.HEALTH: ks.setModHealth(j, 0.0f); break;
								case KE_ITEMS.MANA: ks.setModMana(j, 0.0f); ks.setModInt(j, 0); ks.setModWis(j, 0); break;
								case KE_ITEMS.STAM: ks.setModStam(j, 0.0f); break;
								case KE_ITEMS.STR: ks.setModStr(j, 0); ks.setModCon(j, 0); break;
								case KE_ITEMS.WEP: ks.setModAR(j, 0.0f); break;
								case KE_ITEMS.WEPDEF: ks.setModLck(j, 0.0f); break;
								case KE_ITEMS.SPEED: ks.setModSpeed(j, 0.0f); break;
								case KE_ITEMS.HPOTION: ks.setModHPotion(j, 0.0f); break;
								case KE_ITEMS.MPOTION: ks.setModMPotion(j, 0.0f); break;
								case KE_ITEMS.SPOTION: ks.setModSPotion(j, 0.0f); break;
								case KE_ITEMS.APPLE: ks.setModHPotion(j, 0.0f); break;
								case KE_ITEMS.WINE: ks.setModMPotion(j, 0.0f); break;
								case KE_ITEMS.JUICE: ks.setModSPotion(j, 0.0f); break;
								case KE_ITEMS.KRABBIOS: ks.setModHPotion(j, 0.0f); ks.setModMPotion(j, 0.0f); ks.setModSPotion(j, 0.0f); break;
							}
						}
					}
				}
			}
		}
	}

	
	/// <summary>
	/// Called by outside GUI code; the dragged icon is drawn after the modifier strip so it appears
	/// above it.
	/// </summary>
	public void drawGUI()
	{		
		drawMods();
		drawDragNdrop();
		drawHenchManWin();
	}
	
	void drawMods()
	{
		// A 512-pixel-wide strip centred horizontally 70 pixels down; for example, with a screen
		// width of 1280 it starts at x = 384.
		Rect rPos = new Rect(Screen.width*0.5f-(32.0f*16.0f)*0.5f, 70, 32.0f*16.0f, 48.0f);
		
		GUI.BeginGroup(rPos);
		if(itemTimers != null)
		{
			GUIStyle style = new GUIStyle();
			style.alignment = TextAnchor.UpperCenter;
			style.font = mo.getFont(MouseOver3D.FONTPLAY_ENUM.BODY);
			style.normal.textColor = Color.white;
			Rect mPos = new Rect(0, 0, 32, 32);
			for(int i = 0; i < (int)KE_ITEMS.MAXITEMS; i++)
			{
				// Only row 0 is shown; every active item gets a 32-pixel icon with the whole
				// seconds left below it, and the next one starts 40.2 pixels to the right.
				if(itemTimers[0][i] > 0)
				{
					int t = (int)(itemTimers[0][i] - Time.time);
					if(t < 0)
						t = 0;
					
					// For example, DMG (3) uses skribes_over[2], HPOTION (11) uses potions[0] and
					// WINE (17) uses foods[3].
					if(i < 11)
						GUI.Box(mPos, mo.skribes_over[i-1], style);	//start at -1, since invalid is < -1
					else if(i < 14)
						GUI.Box(mPos, mo.potions[i-11], style);
					else
						GUI.Box(mPos, mo.foods[i-14], style);
					
					mPos.y += 32;
					
					GUI.Box(mPos, t.ToString(), style);
					mPos.y -= 32;
					mPos.x += 16.0f*2.5f+0.2f;
				}
			}
		}
		GUI.EndGroup();
	}
	
	void drawDragNdrop()
	{
		if(dragNdrop != null)
		{
			Vector3 mPos = Input.mousePosition;
			// Input.mousePosition counts y from the bottom, while GUI counts from the top, hence
			// the flip.
			mPos.y = Screen.height - mPos.y;
			
			// A 64-pixel icon centred on the pointer; the target string is cleared so no tooltip
			// shows while dragging.
			Rect slotPos = new Rect(mPos.x-32.0f, mPos.y-32.0f, 64.0f, 64);
			GUI.DrawTexture(slotPos, dragNdrop);
			mo.setTargetString(null);
		}
	}
	
	/// <summary>
	/// On opening, fills the window caches. Tooltips are laid out as potions, skribes, spells,
	/// foods (41 entries), and quantities as potions, skribes, foods (18 entries), so the icon
	/// counts must fit those sizes. On closing, the caches are dropped and group 0 is saved and
	/// given new tooltips.
	/// </summary>
	public void slotsWin(bool On)
	{	
		if(On)
		{			
			if(slotMouseOvers == null)
				slotMouseOvers = new string[41];
			
			for(int i = 0; i < mo.potions.Length; i++)
			{
				string itemName = mo.potions[i].name.Substring(0, mo.potions[i].name.Length-1);
				GameObject go = (GameObject)Instantiate(LoadResource("worldinventory/" + itemName));
				if(go)	//this mouseoverobj worldinventory object is scaled while the one in chest is small, so it's mouseover is cut off
				{
					removeAudioSource(go);
					MouseOverObj info = (MouseOverObj)go.GetComponentInChildren(typeof(MouseOverObj));
					if(info.mouseOverText != null)
						slotMouseOvers[i] = info.mouseOverText[mo.getCurLangID()];
					Destroy(go);
				}
			}
			
			for(int i = 0; i < mo.skribes.Length; i++)
			{
				
				GameObject go = (GameObject)Instantiate(LoadResource("worldinventory/" + mo.skribes[i].name));
				if(go)
				{
					removeAudioSource(go);
					MouseOverObj info = (MouseOverObj)go.GetComponentInChildren(typeof(MouseOverObj));
					if(info.mouseOverText != null)
						slotMouseOvers[i+mo.potions.Length] = info.mouseOverText[mo.getCurLangID()];
					Destroy(go);
				}
			}
			
			for(int i = 0; i < mo.spells.Length; i++)
			{
				string itemName = "magic/" + mo.spells[i].name.Substring(0, mo.spells[i].name.Length-1);
				GameObject go = (GameObject)Instantiate(LoadResource(itemName));
				if(go)
				{
					removeAudioSource(go);
					MouseOverObj info = (MouseOverObj)go.GetComponentInChildren(typeof(MouseOverObj));
					if(info.mouseOverText != null)
						slotMouseOvers[i+mo.potions.Length+mo.skribes.Length] = info.mouseOverText[mo.getCurLangID()];
					Destroy(go);
				}
			}
			for(int i = 0; i < mo.foods.Length; i++)
			{
				string itemName = mo.foods[i].name.Substring(0, mo.foods[i].name.Length-1);
				GameObject go = (GameObject)Instantiate(LoadResource("worldinventory/" + itemName));
				if(go)	//this mouseoverobj worldinventory object is scaled while the one in chest is small, so it's mouseover is cut off
				{
					removeAudioSource(go);
					MouseOverObj info = (MouseOverObj)go.GetComponentInChildren(typeof(MouseOverObj));
					if(info.mouseOverText != null)
						slotMouseOvers[i+mo.potions.Length+mo.skribes.Length+mo.spells.Length] = info.mouseOverText[mo.getCurLangID()];
					Destroy(go);
				}
			}
			
			if(slotQtys == null)
				slotQtys = new int[18];
			// Quantities are read for group 0 only, with skribes by short name.
			for(int i = 0; i < mo.potions.Length; i++)
				slotQtys[i] = inv.getSlotQty(0, mo.potions[i].name, false);
			for(int i = 0; i < mo.skribes.Length; i++)
				slotQtys[i+mo.potions.Length] = inv.getSlotQty(0, mo.skribes[i].name, true);
			for(int i = 0; i < mo.foods.Length; i++)
				slotQtys[i+mo.potions.Length+mo.skribes.Length] = inv.getSlotQty( 0, mo.foods[i].name, false);
		}
		else
		{
			slotQtys = null;
			slotMouseOvers = null;
			saveDBSlots(0);
			setupMouseOvers(0);
		}
	}
	
	/// <summary>
	/// Draws the pick-up grid inside a window at rpos. When the action button is released during a
	/// drag, the item is dropped into the play button under the pointer, if any, and the drag
	/// always ends.
	/// </summary>
	public void slotableWin(Rect rpos, bool hasFocus)
	{		
		if(dragNdrop && !IxleniaInput.input.getKey(IxleniaInput.KI_Keys.actionButton))
		{
			if(dragNdrop)
			{
				for(int i = 0; i < slotGroups[mo.getInventoryID()].info.Length; i++)
				{
					if(mo.IsOverPlayGUIButton(i))
					{
						setSlot(mo.getInventoryID(), i, dragNdrop, dragNdropSlot.strikes, dragNdropSlot.foods, dragNdropSlot.potions, dragNdropSlot.spells, dragNdropSlot.skribes, dragNdropSlot.isAKey, dragNdropSlot.key);
						loadSlots(mo.getInventoryID());
						break;
					}
				}
			}
			clearDragNDrop();
		}
		// The pointer is flipped to GUI coordinates; hit tests use tPos, which is slotPos shifted
		// by the window origin, while drawing uses slotPos relative to the window.
		Vector3 mPos = Input.mousePosition;
		mPos.y = Screen.height - mPos.y;
		
		const float MARGIN = 26;
		
		Rect slotPos = new Rect(MARGIN, 22, 64, 64);
		Rect tPos = slotPos;
		GUIStyle style = new GUIStyle();
		style.alignment = TextAnchor.UpperLeft;
		style.font = mo.getFont(MouseOver3D.FONTPLAY_ENUM.BODY);
		style.normal.textColor = Color.white;
		
		//draw strikes
		for(int i = 0; i < mo.strikes.Length; i++)
		{	
			tPos = slotPos;
			tPos.x = tPos.x + rpos.x;
			tPos.y = tPos.y + rpos.y;
			
			// The icon being dragged is left out of the grid, though its cell still takes up
			// space.
			if(dragNdrop != mo.strikes[i])
			{
				if(mo.isMouseOverButton(mPos, tPos, null) && dragNdrop == null)
				{
					if(IxleniaInput.input.getKey(IxleniaInput.KI_Keys.actionButton) && dragNdrop == null)
					{
						setDragNDrop(mo.strikes[i], i, -1, -1, -1, -1);
						// Strike pick-ups are the only key slots; index 0-3 chooses strike keys
						// level 1-4.
						dragNdropSlot.isAKey = true;
						switch(i)
						{
							case 0: dragNdropSlot.key = IxleniaInput.KI_Keys.strikeLevel1; break;
							case 1: dragNdropSlot.key = IxleniaInput.KI_Keys.strikeLevel2; break;
							case 2: dragNdropSlot.key = IxleniaInput.KI_Keys.strikeLevel3; break;
							case 3: dragNdropSlot.key = IxleniaInput.KI_Keys.strikeLevel4; break;
						}
					}
					GUI.Box(slotPos, mo.strikes_over[i], style);
				}
				else
				{
					GUI.Box(slotPos, mo.strikes[i], style);
				}
			}
			
			// Cells are 70 pixels apart; when the next 64-pixel cell would pass the window width
			// minus MARGIN, it moves to a new row 65 pixels lower, starting at x = MARGIN.
			slotPos.x += 70;
			if(slotPos.x + slotPos.width > rpos.width - MARGIN)
			{
				slotPos.x = MARGIN;
				slotPos.y += 65;
			}
		}		

		//draw potion slots
		for(int i = 0; i < mo.potions.Length; i++)
		{	
			tPos = slotPos;
			tPos.x = tPos.x + rpos.x;
			tPos.y = tPos.y + rpos.y;
			
			if(dragNdrop != mo.potions[i])
			{
				if(mo.isMouseOverButton(mPos, tPos, null) && dragNdrop == null)
				{
					// The tooltip index follows the layout built in slotsWin, in which potions
					// come first.
					mo.setTargetString(slotMouseOvers[i]);
					if(IxleniaInput.input.getKey(IxleniaInput.KI_Keys.actionButton) && dragNdrop == null)
					{
						setDragNDrop(mo.potions[i], -1, -1, i, -1 ,-1);
					}
					// A quantity of 0 shows the empty texture even under the pointer; the count
					// itself is drawn 50 pixels lower.
					if(slotQtys[i] == 0)
						GUI.Box(slotPos, mo.potions_empty[i], style);
					else
						GUI.Box(slotPos, mo.potions_over[i], style);
				}
				else
				{
					if(slotQtys[i] == 0)
						GUI.Box(slotPos, mo.potions_empty[i], style);
					else
						GUI.Box(slotPos, mo.potions[i], style);
				}
				slotPos.y += 50;
				GUI.Box(slotPos, slotQtys[i].ToString(), style);
				slotPos.y -= 50;
			}
			
			slotPos.x += 70;
			if(slotPos.x + slotPos.width > rpos.width - MARGIN)
			{
				slotPos.x = MARGIN;
				slotPos.y += 65;
			}
		}
		
		//draw foods
		for(int i = 0; i < mo.foods.Length; i++)
		{	
			tPos = slotPos;
			tPos.x = tPos.x + rpos.x;
			tPos.y = tPos.y + rpos.y;
			
			if(dragNdrop != mo.foods[i])
			{
				if(mo.isMouseOverButton(mPos, tPos, null) && dragNdrop == null)
				{
					mo.setTargetString(slotMouseOvers[i+mo.potions.Length+mo.skribes.Length+mo.spells.Length]);
					if(IxleniaInput.input.getKey(IxleniaInput.KI_Keys.actionButton) && dragNdrop == null)
					{
						setDragNDrop(mo.foods[i], -1, i, -1, -1, -1);
					}
					// Food quantities sit after potions and skribes in slotQtys, while food
					// tooltips sit after potions, skribes and spells.
					if(slotQtys[i+mo.skribes.Length+mo.potions.Length] == 0)
						GUI.Box(slotPos, mo.foods_empty[i], style);
					else
						GUI.Box(slotPos, mo.foods_over[i], style);
				}
				else
				{
					if(slotQtys[i+mo.skribes.Length+mo.potions.Length] == 0)
						GUI.Box(slotPos, mo.foods_empty[i], style);
					else
						GUI.Box(slotPos, mo.foods[i], style);
				}
				slotPos.y += 50;
				GUI.Box(slotPos, slotQtys[i+mo.skribes.Length+mo.potions.Length].ToString(), style);
				slotPos.y -= 50;
			}
			
			slotPos.x += 70;
			if(slotPos.x + slotPos.width > rpos.width - MARGIN)
			{
				slotPos.x = MARGIN;
				slotPos.y += 65;
			}
		}
		
		//draw skribes
		for(int i = 0; i < mo.skribes.Length; i++)
		{	
			tPos = slotPos;
			tPos.x = tPos.x + rpos.x;
			tPos.y = tPos.y + rpos.y;
			
			if(dragNdrop != mo.skribes[i])
			{
				if(mo.isMouseOverButton(mPos, tPos, null) && dragNdrop == null)
				{
					mo.setTargetString(slotMouseOvers[i+mo.potions.Length]);
					if(IxleniaInput.input.getKey(IxleniaInput.KI_Keys.actionButton) && dragNdrop == null)
					{
						setDragNDrop(mo.skribes[i], -1, -1, -1, -1, i);
					}
					if(slotQtys[i+mo.potions.Length] == 0)
						GUI.Box(slotPos, mo.skribes_empty[i], style);
					else
						GUI.Box(slotPos, mo.skribes_over[i], style);
				}
				else
				{
					if(slotQtys[i+mo.potions.Length] == 0)
						GUI.Box(slotPos, mo.skribes_empty[i], style);
					else
						GUI.Box(slotPos, mo.skribes[i], style);
				}
				slotPos.y += 50;
				GUI.Box(slotPos, slotQtys[i+3].ToString(), style);
				slotPos.y -= 50;
			}
			
			slotPos.x += 70;
			if(slotPos.x + slotPos.width > rpos.width - MARGIN)
			{
				slotPos.x = MARGIN;
				slotPos.y += 65;
			}
		}
		
		//draw spells
		for(int i = 0; i < mo.spells.Length; i++)
		{
			// Spells that are not known are skipped before the cell advances, so they take no
			// space in the grid.
			if(!Spells.HasSpell(i))
				continue;
			tPos = slotPos;
			tPos.x = tPos.x + rpos.x;
			tPos.y = tPos.y + rpos.y;
			
			if(dragNdrop != mo.spells[i])
			{
				if(mo.isMouseOverButton(mPos, tPos, null) && dragNdrop == null)
				{
					mo.setTargetString(slotMouseOvers[i+mo.potions.Length+mo.skribes.Length]);
					if(IxleniaInput.input.getKey(IxleniaInput.KI_Keys.actionButton) && dragNdrop == null)
					{
						setDragNDrop(mo.spells[i], -1, -1, -1, i, -1);
					}
					GUI.Box(slotPos, mo.spells_over[i], style);
				}
				else
				{
					GUI.Box(slotPos, mo.spells[i], style);
				}
			}
			
			slotPos.x += 70;
			if(slotPos.x + slotPos.width > rpos.width - MARGIN)
			{
				slotPos.x = MARGIN;
				slotPos.y += 65;
			}
		}
	}

//HENCH
	void drawHenchManWin()
	{
		// Draws nothing without the IxleniaSelect reference or a henchman; the camera, HUD and
		// attack references are fetched once and kept.
		if(!ks)
			return;
		
		if(ks.hasHenchman())
		{
			if(henchCam == null)
			{
				henchCam = ks.getHenchmanCam();
			}
			if(henchAHC == null)
				henchAHC = ks.getHenchmanAHC();
			if(henchKA == null)
				henchKA = ks.getHenchKA();
			
			if(mo)
			{
				henchieWindow(mo.drawHenchieHud(henchCam, henchAHC, henchKA.getHealthPercent(), henchKA.getManaPercent(), henchKA.getStamPercent(), henchKA.Level), true);
			}
		}
	}
		
	/// <summary>
	/// Draws six henchman item buttons and the flag button under the HUD rectangle. A running timer
	/// shows the whole seconds left in place of its button; when it runs out, henchieUnUse reverses
	/// the effect.
	/// </summary>
	void henchieWindow(Rect rPos, bool hasFocus)
	{
		if(hqty == null)
			hqty = new int[6];
		if(hItemTimers == null)
		{
			hItemTimers = new float[6];
			for(int i = 0; i < 6; i++)
				hItemTimers[i] = 0.0f;
		}
		
		GUIStyle style = new GUIStyle();
		style.alignment = TextAnchor.MiddleCenter;
		style.font = mo.getFont(MouseOver3D.FONTPLAY_ENUM.BODY);
		style.normal.textColor = Color.white;
		Vector3 mPos = Input.mousePosition;
		mPos.y = Screen.height - mPos.y;
		// Buttons are 32 pixels: the first row starts at x+6 and steps 30, and case 3 starts a
		// second row at x+3, 30 pixels lower.
		Rect slotPos = new Rect(rPos.x+6, rPos.y+62, 32.0f, 32.0f);	
		
		for(int i = 0; i < 6; i++)
		{
			bool useShort = true;
			Texture2D icon = null;
			Texture2D icon_over = null;
			Texture2D icon_empty = null;
			switch(i)
			{
				// Buttons 0 and 1 hold potions, counted by full name; the rest hold skribes,
				// counted by short name. Ranged henchmen get a different icon on buttons 1 and 2.
				case 0: icon = mo.potions[0]; icon_over = mo.potions_over[0]; icon_empty = mo.potions_empty[0]; useShort = false; break;
				case 1: 
					if(ks.henchmanIsRange())
					{ 
						icon = mo.potions[1]; icon_over = mo.potions_over[1]; icon_empty = mo.potions_empty[1]; 
					}
					else
					{
						icon = mo.potions[2]; icon_over = mo.potions_over[2]; icon_empty = mo.potions_empty[2]; 
					}
					slotPos.x += 30;
					useShort = false;
					break;
				case 2:
					if(ks.henchmanIsRange())
					{
						icon = mo.skribes[4]; icon_over = mo.skribes_over[4]; icon_empty = mo.skribes_empty[4];
					}
					else
					{
						icon = mo.skribes[2]; icon_over = mo.skribes_over[2]; icon_empty = mo.skribes_empty[2];
					}
					slotPos.x += 30; 
					break;
				case 3:
					icon = mo.skribes[3]; icon_over = mo.skribes_over[3]; icon_empty = mo.skribes_empty[3]; 	
					slotPos.x = rPos.x + 3;
					slotPos.y += 30;
					break;
				case 4: icon = mo.skribes[0]; icon_over = mo.skribes_over[0]; icon_empty = mo.skribes_empty[0]; slotPos.x += 30;  break;
				case 5: icon = mo.skribes[7]; icon_over = mo.skribes_over[7]; icon_empty = mo.skribes_empty[7]; slotPos.x += 31.0f; break;
			}
			
			// Quantities are refreshed only every 5 seconds; lastQtyTime is moved forward at the
			// end of this method.
			if(lastQtyTime < Time.time)
				hqty[i] = inv.getSlotQty(0, icon.name, useShort);
			
			if(hItemTimers[i] != 0)
			{
				Rect tPos = slotPos;
				tPos.y -= 3;
				tPos.x += 1;
				int t = (int)(hItemTimers[i] - Time.time);
				if(t < 0)
				{
					hItemTimers[i] = 0;
					t = 0;
					henchieUnUse(i, icon.name);
				}
				if(t < 10)
					tPos.x -= 3;
				
				GUI.Box(tPos, t.ToString(), style);
			}
			else
			{
				Texture2D img = icon;
				// The empty texture takes priority over the hover texture, and a click with zero
				// quantity does nothing.
				if(hqty[i] == 0)
					img = icon_empty;
				else if(mo.isMouseOverButton(mPos, slotPos, null))
					img = icon_over;
				
				if(GUI.Button(slotPos, img, style))
				{
					if(hqty[i] > 0)
						henchieUse(i, icon.name, useShort);
				}
			}
			
			// Runs every frame for every button; henchieIsInUse limits its effect to running
			// timers.
			henchieIsInUse(i, icon.name);
		}
		
		//could put flag functions in hitbars but we have a bad font and it's math-heavy for that class
		const float FLAG_X = 33;
		// Hidden in demo mode; one click creates a translucent flag and starts placement, and the
		// next click removes the flag.
		if(!ks.isDemoMode && setFlag && delFlag)
		{
			Texture2D flagG = setFlag;
			if(flagClone != null)
				flagG = delFlag;
			slotPos.x += FLAG_X;
			slotPos.y -= 16;
			if(GUI.Button(slotPos, flagG, style))
			{
				if(flagClone == null)
				{
					flagClone = (GameObject)Instantiate(flagTrans);
					StartCoroutine(monitorFlag());
				}
				else
				{
					destroyFlag();
				}
			}
		}
		if(lastQtyTime < Time.time)
			lastQtyTime = Time.time+5.0f;
		if(lastPotionTime < Time.time)
			lastPotionTime = Time.time+1.0f;
	}
	
	/// <summary>
	/// While in place mode, every 0.1 seconds it moves the translucent flag to where a ray from
	/// this object's camera through the pointer hits, within 50 units. The loop ends once Update
	/// confirms the flag or the flag is removed.
	/// </summary>
	IEnumerator monitorFlag()
	{
		inPlaceMode = true;
		// Update ignores the confirm release for half a second, so the click that opened place
		// mode does not place the flag at once.
		placeTimer = Time.time + 0.5f;
		flagPos = Vector3.zero;
        while(flagClone != null && inPlaceMode)
		{				
			Vector3 mPos = Input.mousePosition;
			Ray ray = camera.ScreenPointToRay(mPos);
			RaycastHit hit;
			
			float flagDist = 50.0f;
			int layerMask = camera.cullingMask;
			// -5 sets every bit except bit 2, so the ray tests every layer but layer 2.
			layerMask = -5;
            if (Physics.Raycast(ray, out hit, flagDist, layerMask))
			{
				flagClone.transform.position = hit.point;
			}
			 
			yield return new WaitForSeconds(0.1f);
        }
	}
	
	public void destroyFlag()
	{		
		if(flagClone != null)
			Destroy(flagClone);
		// A zero flagPos is what getFlagPos returns when there is no placed flag.
		flagClone = null;
		flagPos = Vector3.zero;
	}
	
	public Vector3 getFlagPos()
	{
		return flagPos;
	}

	void Update()
	{
		// Confirming placement swaps the translucent flag for a solid one at the same spot and
		// records its position.
		if(inPlaceMode && flagClone && placeTimer < Time.time && IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.actionButton))
		{
			Vector3 clonePos = flagClone.transform.position;
			Destroy(flagClone);
			flagClone = (GameObject)Instantiate(flagSolid, clonePos, Quaternion.identity);
			flagPos = clonePos;
			inPlaceMode = false;
		}
		
		// The hotkey removes an existing flag or drops a solid one at character 0's position,
		// skipping place mode.
		if(!ks.isDemoMode && IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.henchieFlag))
		{
			if(flagClone != null)
			{
				destroyFlag();
			}
			else
			{
				Vector3 clonePos = ks.getCurrentIxlenia(0).transform.position;
				flagClone = (GameObject)Instantiate(flagSolid, clonePos, Quaternion.identity);
				flagPos = clonePos;
				inPlaceMode = false;
			}
		}
	}
	
	/// <summary>
	/// Any existing flag is replaced.
	/// </summary>
	public void placeFlag(Vector3 pos)
	{
		if(flagClone != null)
			destroyFlag();
				
		flagClone = (GameObject)Instantiate(flagSolid, pos, Quaternion.identity);
		flagPos = pos;
		inPlaceMode = false;
	}
	
	/// <summary>
	/// While a button's timer runs, potion items call setHealth, setMana or setStam with 20 times
	/// the player's level (level 3 gives 60) each time lastPotionTime lapses. Other item types do
	/// nothing here.
	/// </summary>
	void henchieIsInUse(int i, string iconName)
	{
		if(hItemTimers[i] != 0)
		{
			float lvl = ks.getLevel(0);
			IxleniaAttack ka = ks.getHenchKA();
			KE_ITEMS itemType = getItemType(iconName);
			switch(itemType)
			{
				case KE_ITEMS.HPOTION: if(lastPotionTime < Time.time) ka.setHealth( (int)(20.0f*lvl) ); break;
				case KE_ITEMS.MPOTION: if(lastPotionTime < Time.time) ka.setMana( (int)(20.0f*lvl) ); break;
				case KE_ITEMS.SPOTION: if(lastPotionTime < Time.time) ka.setStam( (int)(20.0f*lvl) ); break;
			}			
		}
	}
	
	/// <summary>
	/// Applies an item straight to the henchman's attack stats after a successful use from group
	/// 0's inventory; a dead henchman accepts only HEALTH.
	/// </summary>
	void henchieUse(int i, string iconName, bool useFullName)
	{
		KE_ITEMS itemType = getItemType(iconName);
		IxleniaAttack ka = ks.getHenchKA();
		if(ka.IsDead() && itemType != KE_ITEMS.HEALTH)
			return;
		
		if(itemType == KE_ITEMS.NONE)
			return;
		
		if(inv.useSlotItem(0, iconName, useFullName))
		{
			// Durations depend on the button: 10 seconds for button 0, 5 for button 1, 60 for the
			// others.
			if(i == 0)
				hItemTimers[i] = Time.time + 10.0f;
			else if( i == 1)
				hItemTimers[i] = Time.time + 5.0f;
			else
				hItemTimers[i] = Time.time + 60.0f;
			
			float lvl = ks.getLevel(0);
			if( (itemSnds != null) && ((int)itemType) < itemSnds.Length && itemSnds[(int)itemType] != null)
				audio.PlayOneShot(itemSnds[(int)itemType]);
			
			switch(itemType)
			{
				case KE_ITEMS.DEFENSE: 
					ka.AC += 5.0f * lvl;
					break;
				case KE_ITEMS.DMG: 
					ka.attackHitPoints += (int)(5.0f*lvl);
					henchieDamageMount(true);
					break;
				case KE_ITEMS.HEALTH:
					if(ka.IsDead())
					{
						// Reviving zeroes the timer, so henchieWindow never calls henchieUnUse for
						// it.
						ka.rez(true);
						hItemTimers[i] = 0;
					}
					else
						ka.setFullHealthPoints((int)(ka.getFullHealthPoints()+60.0f*(lvl*2.5f)));
					break;
				case KE_ITEMS.MANA: ka.Int += lvl; ka.Wis += lvl; break;
				case KE_ITEMS.STR: ka.Str += lvl; ka.Con += lvl; break;
			}
		}
	}
	
	/// <summary>
	/// Adds or removes the weapon damage effect; when the weapon was mounted at the start,
	/// mountWeapon is called before and again after the change.
	/// </summary>
	void henchieDamageMount(bool mountIt)
	{
		KWASAnimate ka = (KWASAnimate)ks.getHenchman().GetComponent(typeof(KWASAnimate));
		bool mountState = false;
		if(ka.IsWeaponMounted())
		{
			ka.mountWeapon();
			mountState = true;
		}
		IxleniaControls kc = (IxleniaControls)ks.getHenchman().GetComponent(typeof(IxleniaControls));
		if(mountIt)
			kc.addWeaponDamageFX();
		else
			kc.destroyWeaponDamageFX();
		
		if(mountState)
			ka.mountWeapon();
	}
	
	/// <summary>
	/// Subtracts the same amounts henchieUse added, using the player level read at the time of
	/// removal; unknown names do nothing.
	/// </summary>
	void henchieUnUse(int i, string iconName)
	{		
		KE_ITEMS itemType = getItemType(iconName);
		if(itemType == KE_ITEMS.NONE)
			return;
		
		IxleniaAttack ka = ks.getHenchKA();
		
		float lvl = ks.getLevel(0);
		switch(itemType)
		{
			case KE_ITEMS.DEFENSE: ka.AC -= 5.0f * lvl; break;
			case KE_ITEMS.DMG: henchieDamageMount(false); ka.attackHitPoints -= (int)(5.0f*lvl); break;
			case KE_ITEMS.HEALTH: ka.setFullHealthPoints((int)(ka.getFullHealthPoints() - 60.0f*(lvl*2.5f))); break;
			case KE_ITEMS.MANA: ka.Int -= lvl; ka.Wis -= lvl; break;
			case KE_ITEMS.STR: ka.Str -= lvl; ka.Con -= lvl; break;
		}
	}
}
