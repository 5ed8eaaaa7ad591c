/*
 * Keeps the on-screen item grids for characters in step with rows held by a native library. Each
 * group has a main inventory grid, a second grid (COH), equipped paper-doll pieces and equipped
 * armour pieces. Native calls supply prefab names, quantities, colours and attributes. The create
 * methods turn each row into an invItem_s, and placeItem or placeCOHItem fits it into a flat array
 * laid out as pages of 4 columns by 5 rows, saving the chosen slot back to the native side. Models
 * are instantiated lazily by the show*Page methods, on layer 10 for the inventory and layer 11 for
 * COH. Pickups, drops, trash and the quantity popup change both the native rows and the cached
 * arrays, then refresh Slots and the texture cache keys.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

public partial class Inventory : MonoBehaviour {
	
	/// <summary>
	/// The attribute type identification.
	/// Note these need to match what is in the Attributes.h in the GameLib
	/// </summary>
	public enum KE_ITEM_ATTR_TYPE_ID
	{
		/// <summary>
		/// These numbers are written into native attribute rows and pickup arrays, so renumbering
		/// breaks stored items. Attribute readers skip type 0, so a stored 0 means the slot holds
		/// no attribute.
		/// </summary>
		NONE = 0,
		
		KE_ITEM_ATTR_PASSIVE_TOUGHTNESS               = 1,	///< 坚韧, Toughness
		KE_ITEM_ATTR_PASSIVE_ATTACK_SPEED             = 2,	///< 攻击速度, Attack Speed.
		KE_ITEM_ATTR_PASSIVE_MOVEMENT_SPEED           = 3,	///< Not Used.	///< 移动速度, Normal Movement Speed.
		KE_ITEM_ATTR_PASSIVE_COUNTER_ATTACK           = 4,	///< 逆反攻击，会对攻击者造成一样的伤害, Counter Attack: Deals the same amount of damage on attacker.
		KE_ITEM_ATTR_PASSIVE_WEAR_ARMOUR              = 5,	///< 装甲，防御增加, Armor: Increaes the defense.
		KE_ITEM_ATTR_PASSIVE_WEAPON_ACCURACY          = 6,	///< 武器精准度, Accuracy: Weapon is more accurate.
		KE_ITEM_ATTR_PASSIVE_PARRY                    = 7,	///< Parry
		KE_ITEM_ATTR_PASSIVE_STRONGER                 = 8,	///< 力量，对于远程武器不产生任何的影响, Strength: for Ranged weapon has no effect.
		KE_ITEM_ATTR_PASSIVE_INTELLEGANCE             = 9,	///< 才智，增加魔法攻击的伤害，如果是近战武器则无效, Intelligence: Caster Damage increases, Melee has no affect.
		KE_ITEM_ATTR_PASSIVE_DODGE                    = 10,    ///< 闪躲, Dodge
		KE_ITEM_ATTR_PASSIVE_DEXTERITY                = 11,    ///< 熟悉，增加所有攻击 伤害 和 伤害的精准度, Dexterity: Increases all attacks damage and accuracy.
		KE_ITEM_ATTR_PASSIVE_WISDOM                   = 12,    ///< 智慧，增加攻击时使用的点数比率。 Wisdom: Attack mana consumption is decreased.
			
		KE_ITEM_ATTR_MAGIC_DORBERA_AIREAL_STRIKE		  = 13,
		KE_ITEM_ATTR_MAGIC_TEELLA_LIVE_RAIN_LIGHTENING= 14,
		KE_ITEM_ATTR_MAGIC_TEELLA_WALLOFFIRE		  = 15,
		KE_ITEM_ATTR_MAGIC_OGRE_YORG				  = 16,
		KE_ITEM_ATTR_MAGIC_CLERIA_VALKYRIE			  = 17,
		KE_ITEM_ATTR_MAGIC_KRIE_SONICBOOM			  = 18,
		/// <summary>
		/// KE_ITEM_ATTR_TYPE_MAX is a bound, not an attribute. The random pickers scale
		/// Random.value by it and clamp the result to one below it.
		/// </summary>
		KE_ITEM_ATTR_TYPE_MAX						  = 19
	}
	
	/// <summary>
	/// Cached state for one character. The id argument of the public methods indexes invGroups.
	/// </summary>
	private struct invGroup_s
	{
		/// <summary>
		/// Native handle from getIdxFromDB_ID. It is the first argument of every native inventory
		/// and COH call for this group.
		/// </summary>
		internal int idx;
		/// <summary>
		/// Cached array index of the krajules entry. A value of -1, or an index that points at an
		/// entry with another name, makes getKrajules search the array again.
		/// </summary>
		internal int krajules_ID;
		internal int DBID;
		/// <summary>
		/// Used with DBID as the leading part of every texture cache key built for this group.
		/// </summary>
		internal string mtype;
		/// <summary>
		/// Page currently shown in the inventory window. getInvIdx, validatePlacement and
		/// setInventory all compute positions relative to it, so the placement code changes it
		/// temporarily and then restores it.
		/// </summary>
		internal int invPage;
		internal int cohPage;
		/// <summary>
		/// Flat grid where index = page*20 + row*4 + col. The array grows one element at a time, so
		/// positions between items hold default entries whose invName is null.
		/// </summary>
		internal invItem_s[] invItems;
		/// <summary>
		/// Equipped non-armour pieces, filled by loadPaperDoll in doll slot order.
		/// </summary>
		internal invItem_s[] pdollItems;
		/// <summary>
		/// Equipped pieces whose prefab name contains earCuff or Bracer, filled by loadArmour.
		/// </summary>
		internal invItem_s[] armourItems;
		/// <summary>
		/// Same layout as invItems, paged by cohPage instead.
		/// </summary>
		internal invItem_s[] COHItems;
	}
	
	/// <summary>
	/// One grid cell. An item larger than one cell has an anchor entry with parent -1, plus one
	/// child entry for each other covered cell. A child entry repeats idx and invName and points
	/// back to the anchor through parent.
	/// </summary>
	private struct invItem_s
	{
		/// <summary>
		/// Native row index, which is not the same as the grid position.
		/// </summary>
		internal int idx;
		internal string invName;
		/// <summary>
		/// Instantiated model. It stays null until the page is shown, and it stays null on child
		/// cells.
		/// </summary>
		internal GameObject item;
		internal bool useable;
		internal int qty;
		internal bool isMagic;
		/// <summary>
		/// True for inventory cells and false for COH cells. The drag camera switches its culling
		/// mask only for cells where this is false.
		/// </summary>
		internal bool fromInv;
		internal string invAttrs;
		/// <summary>
		/// Runs parallel to attrVal. Entries whose native type is 0 are left at 0.
		/// </summary>
		internal int[] attrTypes;
		internal int[] attrVal;
		/// <summary>
		/// Width and height in cells, taken from invPos. It is zero when the prefab has no layout
		/// record.
		/// </summary>
		internal Vector2 size;
		/// <summary>
		/// Flat positions of all covered cells, anchor first. The clear methods start at index 1 so
		/// they do not recurse into the anchor itself.
		/// </summary>
		internal int[] children;
		/// <summary>
		/// -1 for an anchor. For a child cell it holds the anchor's flat position.
		/// </summary>
		internal int parent;
		/// <summary>
		/// Column 0..3 and row 0..4 within the page the cell was last set on.
		/// </summary>
		internal int col;
		internal int row;
	}
	
	/// <summary>
	/// Layout record for one prefab. The get* lookups find it by comparing names without regard to
	/// case.
	/// </summary>
	private struct invPos_s
	{
		internal string name;
		internal Vector3 pos;
		internal Vector2 dragPos;
		internal Vector2 dragOffset;
		internal Vector2 size;
		/// <summary>
		/// Extra offset in cells that getInvPos adds when it is asked to use scale.
		/// </summary>
		internal Vector2 sizeOffset;
		/// <summary>
		/// Multiplier applied to a model's localScale when the model is placed in a grid.
		/// </summary>
		internal float scale;
	}
	
	/// <summary>
	/// World prefab names for random drops. KidStuff is used when the first character's object name
	/// contains Kid, and AdultStuff otherwise.
	/// </summary>
	public string[] AdultStuff, KidStuff;

	
	public Texture2D InventoryBG;        
	public Texture2D InventoryAV;
	public Texture2D InventoryAVOver;
	public Texture2D InventoryOV;
	public Texture2D InventoryOVNoUse;
	public Texture2D trashCan;
	/// <summary>
	/// Decides what the quantity popup's yes button does: trash at trashPos when true, otherwise
	/// drop into the world.
	/// </summary>
	bool usingTrashQty = false;
	public Texture2D trashCanOver;
	public Texture2D leftBorder;
	public Texture2D rightBorder;
	public Texture2D[] inv_arrows;
	private MouseOver3D mo;
	private slots Slots;
	Camera invcam;
	/// <summary>
	/// prepSlots calls Start when this is still null, so that slot queries can run before any
	/// window opens.
	/// </summary>
	private invGroup_s[] invGroups;
	/// <summary>
	/// Set by showInventoryPage. showPrev is raised for any page after the first, and showNext when
	/// entries exist past the shown page.
	/// </summary>
	private bool showNext = false, showPrev = false;
	private float lastHitTime = 0;
	private bool showInv = false;
	private bool showCOH = false;
	private bool usingInv = false;
	private bool usingCOH = false;
	private Rect invBGRec;
	Rect cohBGRec;

	private bool overCOHPrev = false, overCOHNext = false;
	private bool showCOHNext = false, showCOHPrev = false;
	
	public Color isMagicColour = Color.blue;
	private Color alight = Color.white;
	/// <summary>
	/// Renders only the dragged model. Its mask rests at layer 10 and is switched to layer 11 just
	/// for the render of a COH item.
	/// </summary>
	Camera dragNdropCam;
	Rect dragNdropRect;
	bool renderDragNDrop = false;
	/// <summary>
	/// Copy of the cell being dragged. hasDragNDropObj tests its model, and getUserQty copies it
	/// into qtyItem.
	/// </summary>
	invItem_s dragNdropItem;
	/// <summary>
	/// Read by trash to choose between the inventory grid and the COH grid.
	/// </summary>
	bool trashFromInv = false;

	GameObject lastObj;
	bool overTrash = false;
	bool overPrev = false;
	bool overNext = false;
	/// <summary>
	/// Indexed by group id, so only ids 0 to 2 are valid. A flag is set once that group's native
	/// rows have been turned into entries.
	/// </summary>
	bool[] invLoaded = new bool[3];
	bool[] COHLoaded = new bool[3];
	invPos_s[] invPos;
	TextureTracker tt;
	bool paperDollColouringSet = false;
	//20110402 added for paperdoll indexing
	int overAvatar = -1;
	/// <summary>
	/// Frame stamps for a draw-on-second-call rule. The first call in a frame records
	/// Time.frameCount, and a later call in the same frame does the drawing.
	/// </summary>
	int lastDrawCOHFrame = -1;
	int lastDrawDragNDropFrame = -1;
	int lastDrawInvFrame = -1;

	//20110413 added for Magic Attribute Popup.
	string printInvAttrs = "";

	IxleniaSelect ks;

	//20110419 added for User Qty
	float lastActionButtonTimer = 0;
	/// <summary>
	/// userQty counts the units chosen in the quantity popup. userQtyID is the group id later
	/// passed to dropInventory.
	/// </summary>
	int userQty = 0, userQtyID = -1;
	/// <summary>
	/// Copy of the dragged cell while the popup is open. Its qty holds the units not yet chosen, so
	/// qty + userQty always equals the stack size.
	/// </summary>
	invItem_s qtyItem;
	/// <summary>
	/// dragPos is the grab offset used by drawDragNDrop. dragNdropHPos is the grid cell of the
	/// dragged stack that dropInventory updates. trashPos is the cell that trash acts on when the
	/// popup confirms.
	/// </summary>
	Vector2 dragPos = Vector2.zero, dragNdropHPos = Vector2.zero, trashPos = Vector2.zero, highlightPos = Vector2.zero;
	/// <summary>
	/// Timers for hold-to-repeat. The delay is pushed one second ahead on every pass while the
	/// action button is up, and repeats then fire every 0.2 seconds.
	/// </summary>
	float userQtyClickDelay = 0, holdDownUserQtyTime = 0;
	/// <summary>
	/// Vector3.one marks that no position is saved. getUserQty restores a previous item only when a
	/// real position is stored here.
	/// </summary>
	Vector3 userQtyOldPos = Vector3.one, userQtyOldScale = Vector3.one;
	int lastDrawUseQtyWinFrame = -1;

	//KaRaJules
	public string[] SkribeDrops, FoodDrops;

	//20110524 added
	public GameObject sparkle;

	/// <summary>
	/// Played through Player_Camera each time trashKaRaJewel finds and removes an entry.
	/// </summary>
	public AudioClip krystal_in_spellforge;

	/// <summary>
	/// Native entry points. idx is the handle from invGroup_s.idx, and i or the index arguments are
	/// native row numbers. StringBuilder arguments receive a prefab name into a buffer created with
	/// capacity 1024. IntPtr arguments are either pinned managed arrays or zero.
	/// </summary>
	[DllImport("UnityKWAS")]
	private static extern int getIdxFromDB_ID(int inDBID);
	/* Character Inventory */
	[DllImport ("UnityKWAS")]
	private static extern int getInvSize(int idx);
	[DllImport ("UnityKWAS")]
	private static extern void getPrefabByRow(int idx, int i, StringBuilder outStr);
	[DllImport ("UnityKWAS")]
	private static extern bool IsEquipped(int idx, int i);
	[DllImport ("UnityKWAS")]
	private static extern bool HasColour(int idx, int i);
	[DllImport ("UnityKWAS")]
	private static extern void GetColours(int idx, int i, System.IntPtr colours);
	[DllImport ("UnityKWAS")]
	private static extern bool IsUseable(int idx, int i);
	[DllImport ("UnityKWAS")]
	private static extern int getInvQty(int idx, int i);
	[DllImport ("UnityKWAS")]
	private static extern int setInvQty(int idx, int i, int qty);
	
	[DllImport ("UnityKWAS")]
	private static extern int getInvAttrCount(int idx, int i);
	[DllImport ("UnityKWAS")]
	private static extern int getInvAttr(int idx, int i, int n);
	[DllImport ("UnityKWAS")]
	private static extern int getInvAttrVal(int idx, int i, int n);
	
	[DllImport ("UnityKWAS")]
	private static extern bool IsLoaded(int idx, int i);
	[DllImport ("UnityKWAS")]
	private static extern void setIsLoaded(int idx, int i);
	[DllImport ("UnityKWAS")]
	private static extern void saveGuiIdx(int idx, int i, int guiIdx);
	[DllImport ("UnityKWAS")]
	private static extern int getGuiIdx(int idx, int i);
	
	/* Character paperdoll */
	[DllImport ("UnityKWAS")]
	private static extern void equipInv(int idx, int i);
	[DllImport ("UnityKWAS")]
	private static extern void unEquipInv(int idx, int i);
	
	[DllImport ("UnityKWAS")]
	private static extern void delInv(int idx, int i, int qty);
	[DllImport ("UnityKWAS")]
	private static extern void 	delFromTextureCache(string fname);
	/* World / Pickups / Merchant */
	[DllImport ("UnityKWAS")]
	private static extern int pickUp(int idx, string prefab, int qty, System.IntPtr clrs, int maxAttr, System.IntPtr attrType, System.IntPtr attrVal);
	/* KaRaJules */
	[DllImport ("UnityKWAS")]
	private static extern void getProductMType(string prefab, StringBuilder outStr);
	
	[DllImport ("UnityKWAS")]
	private static extern int addToInvFromCOH(int idx, int cohIDX, int qty);
	
	/* Command Our Heros */
	[DllImport ("UnityKWAS")]
	private static extern int getCOHSize(int idx);
	[DllImport ("UnityKWAS")]
	private static extern void saveCOHGuiIdx(int idx, int i, int guiIdx);
	[DllImport ("UnityKWAS")]
	private static extern int getCOHGuiIdx(int idx, int i);
	[DllImport ("UnityKWAS")]
	private static extern void getCoHPrefabByRow(int idx, int i, StringBuilder outStr);
	[DllImport ("UnityKWAS")]
	private static extern bool HasCOHColour(int idx, int i);
	[DllImport ("UnityKWAS")]
	private static extern void GetCOHColours(int idx, int i, System.IntPtr clrs);
	[DllImport ("UnityKWAS")]
	private static extern bool IsCOHUseable(int idx, int i);
	[DllImport ("UnityKWAS")]
	private static extern int getCOHQty(int idx, int i);
	[DllImport ("UnityKWAS")]
	private static extern int getCOHAttrCount(int idx, int i);
	[DllImport ("UnityKWAS")]
	private static extern int getCOHAttr(int idx, int i, int n);
	[DllImport ("UnityKWAS")]
	private static extern int getCOHAttrVal(int idx, int i, int n);
	[DllImport ("UnityKWAS")]
	private static extern bool IsCOHLoaded(int idx, int i);
	[DllImport ("UnityKWAS")]
	private static extern void setIsCOHLoaded(int idx, int i);
	
	[DllImport ("UnityKWAS")]
	private static extern void delCoh(int idx, int i, int qty);
	[DllImport ("UnityKWAS")]
	private static extern int addToCOHFromInv(int idx, int invIDX, int qty);

	[DllImport ("UnityKWAS")]
	private static extern int addToInvFromInv(int toIdx, int fromIdx, int invIDX, int qty);

	/// <summary>
	/// Binds group inCurrID to a database id. Start runs first so that invGroups exists. The handle
	/// from getIdxFromDB_ID is used by every later native call for this group, and DBID with
	/// inMType later prefix the texture cache keys.
	/// </summary>
	public void setupIDX(int inCurrID, int inDBID, string inMType)
	{
		Start();
		invGroups[inCurrID].idx = getIdxFromDB_ID(inDBID);
		invGroups[inCurrID].DBID = inDBID;
		invGroups[inCurrID].mtype = inMType;
	}

	/// <summary>
	/// Splits a slash path into its first segment and the rest, and passes both to ks.LoadResource
	/// as a GameObject request. For example, inventory/add_def becomes (inventory, add_def) and
	/// a/b/c becomes (a, b/c). A name without a slash gives an empty path.
	/// </summary>
	private UnityEngine.Object LoadResource(string inName)
	{
		string[] parse = inName.Split('/');
		string path = "";
		for(int i=1;i<parse.Length;i++)
		{
			if(i<parse.Length-1)
				path += parse[i] + "/";
			else
				path += parse[i];
		}
		return ks.LoadResource(parse[0], path, typeof(GameObject));  
	}
	/// <summary>
	/// A hovered object stored in lastObj also returns true, so callers treat hover and an active
	/// drag alike.
	/// </summary>
	public bool isDragNDrop()
	{
		if(lastObj != null)
			return true;
		return renderDragNDrop;
	}
	/// <summary>
	/// Moves the drag camera's viewport with the cursor. Both Input.mousePosition and the camera
	/// pixel rect count from the bottom left, so subtracting dragPos keeps the grab point under the
	/// cursor. For example, mouse (400,300) with dragPos (20,30) puts the rect at (380,270).
	/// </summary>
	public void drawDragNDrop()
	{
		// Draws only on a second call within one frame. A single call per frame only stamps the
		// frame and never renders.
		if(renderDragNDrop && lastDrawDragNDropFrame==Time.frameCount)
		{
			Vector3 p = Input.mousePosition;
				
			Rect r = dragNdropCam.pixelRect;
			r.x = p.x - dragPos.x;
			r.y = p.y - dragPos.y;
			r.width = dragNdropRect.width;
			r.height = dragNdropRect.height;
		
			dragNdropCam.pixelRect = r;
			dragNdropCam.orthographicSize = 0.25f;
			// COH models live on layer 11, so the mask is switched for them. It is set back to
			// layer 10 right after Render, which leaves 10 as the resting mask.
			if(!dragNdropItem.fromInv)
				dragNdropCam.cullingMask = 1 << 11;
			dragNdropCam.Render();
			dragNdropCam.cullingMask = 1 << 10;
			
			//set cursor
			mo.setMouseCursor(mo.pickupCursor);
		}
		else
			lastDrawDragNDropFrame = Time.frameCount;
	}
	public int getOverAvatar()
	{
		return overAvatar;
	}
	/// <summary>
	/// Opens the attribute window near the cursor for a magic item. GUI space counts from the top,
	/// so mouse y is flipped. The window is placed relative to rPos and clamped to stay inside its
	/// width and below its top. invStats draws the text from printInvAttrs, which the public
	/// callers set before calling.
	/// </summary>
	private void doMagicPopup(invItem_s tmpItem, Rect rPos)
	{
		if(tmpItem.isMagic)
		{
			Vector3 p = Input.mousePosition;
			p.y =Screen.height-p.y;
			
			bool b = true;
			
			string[] tmpStr = tmpItem.invAttrs.Split('|');
			// The height is 32 pixels per split part. invAttrs ends with a pipe, so the split adds
			// an empty last part: Toughness +3| gives 2 parts and 64 pixels.
			Rect wPos = new Rect(p.x - rPos.x - 64, p.y-rPos.y-96, 320, 32*tmpStr.Length);
			if(wPos.x + wPos.width > rPos.width)
				wPos.x = rPos.width - wPos.width;
			if(wPos.x < 0)
				wPos.x = 0;
			if(wPos.y < 0)
				wPos.y = 0;
				
			mo.drawWindow(0, out b, wPos, new MouseOver3D.FooCallbackType(this.invStats), null, false, false);
		}
	}
	
	/// <summary>
	/// Same window for an object in the world. It sets printInvAttrs itself, places the window 32
	/// pixels right of and above the cursor, and clamps it to the screen rather than to a parent
	/// rect.
	/// </summary>
	public void do3DWorldMagicPopup(string invAttrs)
	{
			Vector3 p = Input.mousePosition;
			p.y =Screen.height-p.y;
			
			bool b = true;
			
			printInvAttrs = invAttrs;
			string[] tmpStr = invAttrs.Split('|');
			Rect wPos = new Rect(p.x + 32, p.y-32, 320, 32*tmpStr.Length);
			if(wPos.x + wPos.width > Screen.width)
				wPos.x = Screen.width - wPos.width;
			if(wPos.x < 0)
				wPos.x = 0;
			if(wPos.y < 0)
				wPos.y = 0;
				
			mo.drawWindow(0, out b, wPos, new MouseOver3D.FooCallbackType(this.invStats), null, false, false);
	}
	
	public bool IsInvShowing()
	{
		if(showInv || showCOH)
			return true;
		return false;
	}
	/// <summary>
	/// Setting highlightPos.x to -1 marks that no cell is highlighted.
	/// </summary>
	void resetMouseOver()
	{
		highlightPos.x = -1;
		lastObj = null;

		mo.resetMouseOver();
	}
	public bool hasDragNDropObj()
	{
		if(dragNdropItem.item != null)
			return true;
		return false;
	}
	//20110614 Added for Paperdoll colouring.
	public void setPaperDollColoring(bool inBool)
	{
		paperDollColouringSet = inBool;
	}
	public bool getPaperDollColoring()
	{
		return paperDollColouringSet;
	}
	
	/// <summary>
	/// Callback that lays out one row for each pipe-separated part of printInvAttrs. When
	/// printInvAttrs is empty it draws nothing.
	/// </summary>
	public void invStats(Rect rpos, bool hasFocus)
	{
		if(printInvAttrs.Length == 0)
			return;
		GUIStyle AttrStyle = new GUIStyle();
		// Language id 7 is right-aligned. The same id also gets the extra numeric label drawn
		// below.
		if(mo.getCurLangID() == 7)
			AttrStyle.alignment = TextAnchor.MiddleRight;
		else
			AttrStyle.alignment = TextAnchor.MiddleCenter;
		AttrStyle.font = mo.getCurrentFont();
    	AttrStyle.normal.textColor = Color.white;
	    AttrStyle.wordWrap = true;
	    
	   	string[] indivAttributes = printInvAttrs.Split('|');
		// Rows start 20 pixels down, inside an area 320 pixels wide, which matches the window
		// width used by both popup callers.
		Rect areaRect = new Rect(0, 20, 320, rpos.height);
		
	    GUILayout.BeginArea (areaRect);
		GUILayout.BeginVertical ();
		for (int i = 0; i < indivAttributes.Length; i++)
		{
			GUILayout.BeginHorizontal();
			GUILayout.Label(indivAttributes[i], AttrStyle);
			
			//20110805 Japanese condition: eg. スタミナ (7)
			if(mo.getCurLangID() == 7)
			{
				// Splits the row at the first open parenthesis, or at the plus sign when there is
				// none, and draws the part after it in font 0, left-aligned. For example, 強さ +5
				// splits at the plus sign and draws +5 beside the full row. The style is restored
				// afterwards because later rows reuse it.
				string[] splitAttr = indivAttributes[i].Split('(');
				string splitType = "(";
				if(splitAttr.Length < 2)
				{
					splitAttr = indivAttributes[i].Split('+');
					splitType = "+";
				}
				if(splitAttr.Length > 1)
				{
					AttrStyle.font = mo.getFont(0);
					AttrStyle.alignment = TextAnchor.MiddleLeft;
					GUILayout.Label(splitType+splitAttr[1], AttrStyle);
					AttrStyle.alignment = TextAnchor.MiddleRight;
					AttrStyle.font = mo.getCurrentFont();
				}
			}
			
			GUILayout.EndHorizontal();		
		}
		GUILayout.EndVertical ();
		GUILayout.EndArea ();
	}
	
	//20110419 function added for UserInput
	private void getUserQty(int id){
		// Opens the quantity popup for the dragged stack. A model still moved by an earlier popup
		// is put back first. One unit starts chosen, so qtyItem.qty holds the rest. The model is
		// moved to a fixed spot near y = -2000, and its position and scale are saved so they can
		// be restored when the popup closes.
		if(qtyItem.item != null && userQtyOldPos != Vector3.one){
			qtyItem.item.transform.position = userQtyOldPos;
			qtyItem.item.transform.localScale = userQtyOldScale;
		}
		userQty = 1;
		userQtyID = id;
		qtyItem = dragNdropItem;
		qtyItem.qty -= 1;
		Vector2 v = getDragNDropOffset(qtyItem.invName);
		userQtyOldPos = qtyItem.item.transform.position;
		userQtyOldScale = qtyItem.item.transform.localScale;
		// Prefabs whose names contain add_ or train_ use a fixed 0.1 in place of their
		// dragOffset.y.
		if(qtyItem.item.name.IndexOf("add_") > -1 || qtyItem.item.name.IndexOf("train_") > -1)
			v.y = 0.1f;
		qtyItem.item.transform.position = new Vector3(0, -2000.1f+v.y, 1f);
		// Dividing by the grid scale undoes the multiplication applied when the model was placed
		// in the grid.
		qtyItem.item.transform.localScale = qtyItem.item.transform.localScale/getScale(qtyItem.invName);
		
		mo.startPopup(new MouseOver3D.FooCallbackType(this.useQtyWin));
	}
	
	/// <summary>
	/// Popup body, drawn on each GUI pass. It renders the chosen item through the drag camera,
	/// shows x userQty, then draws yes and no buttons and two step buttons. Without focus, each
	/// control is drawn as a plain box and cannot be clicked.
	/// </summary>
	public void useQtyWin(Rect rpos, bool hasFocus)
	{
		Vector3 p = Input.mousePosition;
		p.y = Screen.height -  p.y;
		
		//draw user qty item obj
		Rect r = new Rect(40, 40, 70, 40);
		GUIStyle s = new GUIStyle(mo.getToolTipStyle());
		s.alignment = TextAnchor.MiddleCenter;
					
		r = new Rect( rpos.width*0.5f -32, 10, 64, 64);
		
		GUIStyle txtStyle = new GUIStyle();
		txtStyle.normal.textColor = Color.white;
		txtStyle.font = mo.getFont(0);
		txtStyle.alignment = TextAnchor.LowerCenter;
		
		r.y -= 3;
		
		Rect dnd = dragNdropCam.pixelRect;
		// The drag camera rect is built from the popup rect in screen pixels, with y flipped
		// because camera rects count from the bottom.
		dnd.x = rpos.x + r.x + 6;
		dnd.y = Screen.height - rpos.y - 84;
		dnd.width = dragNdropRect.width;
		dnd.height = dragNdropRect.height;
		// Same draw-on-second-call rule as drawDragNDrop, with its own frame stamp.
		if(lastDrawUseQtyWinFrame == Time.frameCount)
		{
			dragNdropCam.pixelRect = dnd;
			dragNdropCam.orthographicSize = 0.25f;
			if(!dragNdropItem.fromInv)
				dragNdropCam.cullingMask = 1 << 11;
			dragNdropCam.Render();
			dragNdropCam.cullingMask = 1 << 10;
		}
		else
			lastDrawUseQtyWinFrame = Time.frameCount;

		
	    mo.setMouseCursor(mo.defaultCursor);
	    r.x -= 24;
	    r.width = 100;
	    r.y += 11;
	    GUI.Label(r, "x " + userQty, txtStyle);
    	r.x += 24;
    	r.width = 64;

	    //draw confirmation
		s.fontSize = 14;
		//draw yes, no.
		r = new Rect(40, 82, 70, 30);
		Rect rTmp = r;
		rTmp.x += rpos.x;
		rTmp.y += rpos.y;
		if(!hasFocus)
			s.normal.textColor = Color.gray;
		else
		{
			// The text is black while the cursor is over the button, white otherwise, and gray
			// when the window lacks focus.
			if(mo.isMouseOverButton(p, rTmp))
				s.normal.textColor = Color.black;
			else
				s.normal.textColor = Color.white;
		}
		
		// Yes puts the model back and restores qtyItem.qty to the full stack, remainder plus
		// chosen. It then trashes or drops userQty units, and does nothing to the stack when
		// userQty is 0. userQtyOldPos returns to the Vector3.one marker so the next getUserQty
		// does not restore the model again.
		if(!hasFocus)		
			GUI.Box(r, ks.getYes(), s);
		else if(GUI.Button(r, ks.getYes(), s))
		{
			//go ahead and drop.
			qtyItem.item.transform.position = userQtyOldPos;
			qtyItem.item.transform.localScale = userQtyOldScale;
			qtyItem.qty += userQty;
			if(userQty>0)
			{
				if(usingTrashQty)
					trash((int)trashPos.x, (int)trashPos.y);
				else
					dropInventory(userQtyID, qtyItem);
			}
			mo.stopPopup();
			userQty = 0;
			qtyItem.item = null;
			userQtyOldPos = Vector3.one;
		}
		
	    r.x += 100;	
	    rTmp.x += 100;
		if(!hasFocus)
			s.normal.textColor = Color.gray;
		else
		{
			if(mo.isMouseOverButton(p, rTmp))
				s.normal.textColor = Color.black;
			else
				s.normal.textColor = Color.white;
		}
		
		// No restores the model and clears the popup state. No units leave the stack.
		if(!hasFocus)
			GUI.Box(r, ks.getNo(), s);
		else if(GUI.Button(r, ks.getNo(), s))
		{
			qtyItem.item.transform.position = userQtyOldPos;
			qtyItem.item.transform.localScale = userQtyOldScale;
			mo.stopPopup();
			userQty = 0;
			qtyItem.item = null;
			userQtyOldPos = Vector3.one;
		}
		
		//draw sub button
		if(qtyItem.qty > 0)
		{
			// The button at x 160 moves units from the remainder into userQty and is shown only
			// while some remain. A click moves one unit. Holding the action button moves ten every
			// 0.2 seconds, but only while more than ten remain: a remainder of 25 held down goes
			// to 15, then 5, then stops.
			r = new Rect(160, 24, 32, 32);
			rTmp = r;
			rTmp.x += rpos.x;
			rTmp.y += rpos.y;
			if(mo.isMouseOverButton(p, rTmp))
			{
		    	if(GUI.Button(r, ks.plusMinus[3], txtStyle))
		    	{
		    		qtyItem.qty -= 1;
		    		userQty += 1;
		    	}
		    	else
	    		{
					// Repeats start only after the button has been held for a full second, because
					// every pass with the button up pushes userQtyClickDelay a second ahead.
					if(userQtyClickDelay < Time.time && IxleniaInput.input.getKey(IxleniaInput.KI_Keys.actionButton))
					{
						if(holdDownUserQtyTime < Time.time)
						{
						    holdDownUserQtyTime = Time.time+0.2f;
						    if(qtyItem.qty > 10)
					    	{
					    		qtyItem.qty -= 10;
					    		userQty += 10;
					    	}
						}
					}
					else if(!IxleniaInput.input.getKey(IxleniaInput.KI_Keys.actionButton))
						userQtyClickDelay = Time.time+1;
				}
			}
			else
				GUI.Box(r, ks.plusMinus[1], txtStyle);
			
		}

		//draw add button
		if(userQty > 0)
		{
			// The button at x 64 does the reverse, returning chosen units to the remainder. It
			// moves one per click, or ten per repeat while userQty exceeds ten, and is shown only
			// while userQty is above zero.
			r = new Rect(64, 24, 32, 32);
			rTmp = r;
			rTmp.x += rpos.x;
			rTmp.y += rpos.y;
			if(mo.isMouseOverButton( p, rTmp))
			{
		    	if(GUI.Button(r, ks.plusMinus[2], txtStyle))
		    	{
					qtyItem.qty += 1;
		    		userQty -= 1;
		    	}
				else
	    		{
					if(userQtyClickDelay < Time.time && IxleniaInput.input.getKey(IxleniaInput.KI_Keys.actionButton))
					{
						if(holdDownUserQtyTime < Time.time)
						{
						    holdDownUserQtyTime = Time.time+0.2f;
						    if(userQty > 10)
					    	{
					    		qtyItem.qty += 10;
					    		userQty -= 10;
					    	}
						}
					}
					else if(!IxleniaInput.input.getKey(IxleniaInput.KI_Keys.actionButton))
						userQtyClickDelay = Time.time+1;
				}
			}
			else
				GUI.Box(r, ks.plusMinus[0], txtStyle);
		}
	}
	/// <summary>
	/// Removes userQty units from the cell at col,row on the current page of the group returned by
	/// mo.getInventoryID(). It acts on the inventory grid when trashFromInv is set and on COH
	/// otherwise. It tells the native row, deletes the item's texture cache entry, then either
	/// clears the cell or stores the remaining count.
	/// </summary>
	private void trash(int col, int row)
	{
		if(trashFromInv)
		{
			invItem_s deleteIt = getInventory(mo.getInventoryID(), (int)col, (int)row);
			if(deleteIt.item)
			{
				int invQty = deleteIt.qty;
				invQty = deleteIt.qty - userQty;

				deleteIt.qty-=userQty;
			  	delInv(invGroups[mo.getInventoryID()].idx, deleteIt.idx, deleteIt.qty+1);//invitem -1 since 0 is index 1 is dbval.
			  	
			  	
			  	//20110209 add texture cache delete
			  	string key = createInventoryTextCacheName(mo.getInventoryID(), deleteIt);
			  	// qty is not part of the cache key, so lowering the count above does not change
			  	// which entry this key names.
			  	delFromTextureCache(key);
				// invQty is the count left after removing userQty. At 0 the cell, its model and
				// its covered cells are cleared.
				if(invQty==0)
					delInventory(mo.getInventoryID(), (int)col, (int)row);
				else
					invGroups[mo.getInventoryID()].invItems[getInvIdx(mo.getInventoryID(), (int)col, (int)row)].qty = invQty;
				
				Slots.updateSlotQty(mo.getInventoryID(), invGroups[mo.getInventoryID()].invItems[getInvIdx(mo.getInventoryID(), (int)col, (int)row)].invName);
			}
		}
		else
		{
			invItem_s deleteIt = getCOH(mo.getInventoryID(), (int)col, (int)row);
			if(deleteIt.item)
			{
				int invQty = deleteIt.qty;
				invQty = deleteIt.qty - userQty;

				deleteIt.qty-=userQty;
			  	delCoh(invGroups[mo.getInventoryID()].idx, deleteIt.idx, deleteIt.qty+1);//invitem -1 since 0 is index 1 is dbval.
			  	
			  	
			  	//20110209 add texture cache delete
			  	string key = createCOHTextCacheName(mo.getInventoryID(), deleteIt);
			  	delFromTextureCache(key);
				if(invQty==0)
					delCOH(mo.getInventoryID(), (int)col, (int)row);
				else
					invGroups[mo.getInventoryID()].COHItems[getCOHIdx(mo.getInventoryID(), (int)col, (int)row)].qty = invQty;
			}
		}
		
	}
	
	
	/// <summary>
	/// Flips the inventory window's draw flag and acts on the new state. Opening focuses the
	/// window, loads or re-shows the group's page and clears hover state. Closing clears hover,
	/// deactivates every model in the group and calls Slots.saveFromInventory.
	/// </summary>
	public void toggleInventory(int id)
	{
		//20110429 added for ks.invCheckFullScreen()
		mo.setDrawWin(KE_WIN_ID.WIN_INV, !mo.getDrawWin(KE_WIN_ID.WIN_INV));
		if(mo.getDrawWin(KE_WIN_ID.WIN_INV))
		{
			mo.setWinFocus(KE_WIN_ID.WIN_INV);
			SetupInventory(id);
			showInv = true;

			resetMouseOver();
		}
		else
		{
			resetMouseOver();
			for(int i=0;i<invGroups[id].invItems.Length;i++)
			{
				if(invGroups[id].invItems[i].item != null)
					invGroups[id].invItems[i].item.SetActiveRecursively(false);
			}
			Slots.saveFromInventory(id);
			showInv = false;	
				
				
		}
	}
	/// <summary>
	/// The first open for a group builds entries from native rows, or from the fixed test list when
	/// ks is absent, and shows page 0. Later opens show the page that was last viewed.
	/// </summary>
	private void SetupInventory(int id)
	{
		if(!invLoaded[id])
		{
			if(ks)
				loadInventory(id);
			else
				LoadTestInventory();			
			
			showInventoryPage(id, 0);
			
			invLoaded[id] = true;
		}
		else
			showInventoryPage(id, invGroups[id].invPage);
	}
	
	/// <summary>
	/// Same pattern for the COH window. On close it calls Slots.updateAllSlotQty instead of saving.
	/// </summary>
	public void toggleCOH(int id)
	{
		mo.setDrawWin(KE_WIN_ID.WIN_COH, !mo.getDrawWin(KE_WIN_ID.WIN_COH));
		if(mo.getDrawWin(KE_WIN_ID.WIN_COH))
		{
			mo.setWinFocus(KE_WIN_ID.WIN_COH);
			SetupCOH(id);
			showCOH = true;
			resetMouseOver();
		}
		else
		{
			// COHItems stays null for a group that never received COH entries, so closing checks
			// it before looping.
			if(invGroups[id].COHItems!=null)
			{
				for(int i=0;i<invGroups[id].COHItems.Length;i++)
				{
					if(invGroups[id].COHItems[i].item != null)
						invGroups[id].COHItems[i].item.SetActiveRecursively(false);
				}
			}
			showCOH = false;
			
			Slots.updateAllSlotQty(id);
			resetMouseOver();
		}
	}
	/// <summary>
	/// Requests every COH row. createCOH skips rows already flagged as loaded. getCOHSize is called
	/// again on every pass of the loop.
	/// </summary>
	void loadCOH(int id)
	{
		for(int i=0;i<getCOHSize(invGroups[id].idx);i++)
		{
			createCOH(id, i);
		}
	}
	/// <summary>
	/// The first open loads all COH rows and shows page 0. Later opens show the page that was last
	/// viewed.
	/// </summary>
	private void SetupCOH(int id)
	{
		if(!COHLoaded[id])
		{
			loadCOH(id);
			
			showCOHPage(id, 0);
			
			COHLoaded[id] = true;
		}
		else
			showCOHPage(id, invGroups[id].cohPage);
	}
	/// <summary>
	/// Deactivates every COH model, then activates the 20 entries of the chosen page, creating
	/// models only for anchor cells that have none. Child cells are skipped because they share the
	/// anchor's model. Example with 45 entries and page 1: positions 20 to 39 are shown,
	/// showCOHPrev is set because the start is above 0, and showCOHNext is set because 40 &lt; 45.
	/// </summary>
	private void showCOHPage(int id, int page)
	{
		showCOHNext = false;
		showCOHPrev = false;
		
		if(invGroups[id].COHItems == null)
			return;
	
		for(int i=0;i<invGroups[id].COHItems.Length;i++)
		{
			if(invGroups[id].COHItems[i].item != null)
				invGroups[id].COHItems[i].item.SetActiveRecursively(false);
		}
		// A page is 20 entries, 4 columns by 5 rows. It does not change cohPage; callers set that
		// themselves.
		int startPos = page*20;
		if(startPos > 0)
			showCOHPrev = true;
		for(int i=startPos;i<startPos+20;i++)
		{
			if(i>invGroups[id].COHItems.Length-1)
				break;
				
			if(invGroups[id].COHItems[i].item != null)
				invGroups[id].COHItems[i].item.SetActiveRecursively(true);
			else if(invGroups[id].COHItems[i].parent == -1)
				invGroups[id].COHItems[i].item = createCOHObj(i, invGroups[id].COHItems[i].invName, id, invGroups[id].COHItems[i].idx);
		}
		if(startPos+20 < invGroups[id].COHItems.Length)
			showCOHNext = true;
	}
	/// <summary>
	/// Appends one entry by copying the array into a new one that is a single element longer. The
	/// new entry holds obj and useAble, and every other field is default, so its invName is null.
	/// </summary>
	void addCOH(int id, GameObject obj, bool useAble)
	{
		 int addPos = -1;
		if(invGroups[id].COHItems==null)
		{
			invGroups[id].COHItems = new invItem_s[1];
			addPos = 0;
		}
		else
		{
			addPos = invGroups[id].COHItems.Length;
			invItem_s[] tmpInv = new invItem_s[invGroups[id].COHItems.Length+1];
			for(int i=0;i<invGroups[id].COHItems.Length;i++)
				tmpInv[i] = invGroups[id].COHItems[i];
			invGroups[id].COHItems = tmpInv;
		}
		if(addPos>-1)
		{
			invGroups[id].COHItems[addPos].item = obj;
			invGroups[id].COHItems[addPos].useable = useAble;
		}
	}
	//20110208 added
	void addCOHAt(int id, int col, int row, invItem_s inv)
	{
		// Grows COHItems until flat position pos exists, then stores inv there, marks it as a COH
		// cell, and moves its model and mesh children to layer 11. Example: with length 5 and pos
		// 9, the loop runs for i = 4 to 8 and appends five entries to reach length 10. Only named
		// anchors write pos back through saveCOHGuiIdx.
		int pos = invGroups[id].cohPage*20+row*4+col;
		if(invGroups[id].COHItems==null)
			addCOH(id, null, true);
		for(int i=invGroups[id].COHItems.Length-1;i<pos;i++)
		{
			addCOH(id, null, true);
		}
		if(pos>-1 && pos<invGroups[id].COHItems.Length)
		{
			invGroups[id].COHItems[pos] = inv;
			invGroups[id].COHItems[pos].fromInv = false;
		
			if(invGroups[id].COHItems[pos].item != null )
			{
				invGroups[id].COHItems[pos].item.layer = 11;
				Component[] comps;
				comps = invGroups[id].COHItems[pos].item.GetComponentsInChildren(typeof(MeshRenderer));
				foreach(MeshRenderer mR in comps)
					mR.gameObject.layer = 11;
			}

			if(inv.invName!=null && inv.parent==-1)
				saveCOHGuiIdx(invGroups[id].idx, inv.idx, pos);
		}
	}
	/// <summary>
	/// Returns the first position on the page whose entry has no name, or a position past the array
	/// end. A position past the end counts as free because setCOH grows the array on demand. It
	/// returns -1 only when all 20 positions exist and are named. A null array returns the page's
	/// first position.
	/// </summary>
	private int findFirstFreeCOH(int id, int page)
	{
		int pos = page*20;
		if(invGroups[id].COHItems==null)
			return pos;
		for(int i=pos;i<pos+20;i++)
		{
			if(i<invGroups[id].COHItems.Length)
			{
				if(invGroups[id].COHItems[i].invName == null)
					return i;
			}
			else if(i>invGroups[id].COHItems.Length-1)
					return i;
		}
		return -1;
	}
	/// <summary>
	/// Writes inv at col,row on the current cohPage, growing the array first when the position lies
	/// beyond it. For a named anchor it saves the position natively, then writes a child entry into
	/// every other covered cell. Each child's flat position is turned back into col,row on this
	/// page, so cohPage must be the page the children were computed for, which placeCOHItem
	/// arranges.
	/// </summary>
	void setCOH(int id, int col, int row, invItem_s inv)
	{
		int pos = getCOHIdx(id, col, row);
		inv.col = col;
		inv.row = row;
		// A -1 from getCOHIdx here means the position lies past the array end, not that the cell
		// is invalid.
		if(pos==-1 || pos > invGroups[id].COHItems.Length-1)//onLastExtension
		{
			addCOHAt(id, col, row, inv);
			pos = getCOHIdx(id, col, row);
		}
		if(pos > -1 && pos < invGroups[id].COHItems.Length)
		{
			invGroups[id].COHItems[pos] = inv;
			invGroups[id].COHItems[pos].fromInv = false;	
			
			if(invGroups[id].COHItems[pos].item != null )
			{
				invGroups[id].COHItems[pos].item.layer = 11;
				Component[] comps;
				comps = invGroups[id].COHItems[pos].item.GetComponentsInChildren(typeof(MeshRenderer));
				foreach(MeshRenderer mR in comps)
					mR.gameObject.layer = 11;
			}
			if(inv.invName!=null && inv.parent==-1)
			{
				saveCOHGuiIdx(invGroups[id].idx, inv.idx, pos);
				if(inv.children!=null)
				{
					invItem_s child = new invItem_s();
					child.parent = pos;
					child.idx = inv.idx;
					child.invName = inv.invName;
					for(int i=0;i<inv.children.Length;i++)
					{
						if(inv.children[i]==pos)
							continue;
						// Example: with cohPage 1, child position 29 gives cPos 9, so row 2 and
						// col 1.
						int cPos = inv.children[i]-(invGroups[id].cohPage*20);
						int r = (int)(Mathf.Floor(cPos/4f));
						int c = (int)(Mathf.Floor(cPos-(r*4)));
						setCOH(id, c, r, child);//add child pointer
					}	
				}
			}
		}
	}
	//20110329 added
	private void clearCOHChildren(int id, int idx)
	{
		if(idx > -1 && idx < invGroups[id].COHItems.Length)
		{
			invGroups[id].COHItems[idx].children = null;
		}
	}
	/// <summary>
	/// Resets one entry to the empty state without destroying its model; delCOH handles
	/// destruction. For an anchor it first clears the covered cells listed in children. An
	/// out-of-range idx, including -1 from getCOHIdx, is ignored.
	/// </summary>
	private void clearCOH(int id, int idx)
	{
		if(idx > -1 && idx < invGroups[id].COHItems.Length)
		{
			invGroups[id].COHItems[idx].item = null;
			invGroups[id].COHItems[idx].useable = false;
			invGroups[id].COHItems[idx].qty = 0;
			invGroups[id].COHItems[idx].isMagic = false;
			invGroups[id].COHItems[idx].invAttrs = "";
			invGroups[id].COHItems[idx].invName = null;
				if(invGroups[id].COHItems[idx].children != null)
				{
					for(int i=1;i<invGroups[id].COHItems[idx].children.Length;i++)
					{
						clearCOH(id, invGroups[id].COHItems[idx].children[i]);
					}
				}
				invGroups[id].COHItems[idx].children = null;
				invGroups[id].COHItems[idx].parent = -1;
				invGroups[id].COHItems[idx].size = Vector2.zero;
				invGroups[id].COHItems[idx].col = 0;
				invGroups[id].COHItems[idx].row = 0;
		}
	}
	private void clearCOH(int id, int col, int row)
	{
		int idx = getCOHIdx(id, col, row);
		clearCOH(id, idx);
	}
	
	/// <summary>
	/// Flat position of col,row on the current cohPage, or -1 when the array is null or too short.
	/// Example: cohPage 2, row 1, col 3 gives 40 + 4 + 3 = 47.
	/// </summary>
	private int getCOHIdx(int id, int col, int row)
	{
		if(invGroups[id].COHItems==null)
			return -1;
		int pos = invGroups[id].cohPage*20+row*4+col;
		if(pos<invGroups[id].COHItems.Length)
			return pos;
		return -1;
	}
	/// <summary>
	/// Returns a struct copy, so changes to the result do not reach COHItems. An empty or
	/// out-of-range cell gives a blank entry with parent -1.
	/// </summary>
	private invItem_s getCOH(int id, int col, int row)
	{
		int pos = getCOHIdx(id, col, row);
		invItem_s ret = new invItem_s();
		ret.parent = -1;
		if(pos>-1 && pos<invGroups[id].COHItems.Length)
			return invGroups[id].COHItems[pos];
		return ret;
	}
	/// <summary>
	/// For a child cell it follows parent to the anchor, so any covered cell yields the item's
	/// model.
	/// </summary>
	private GameObject getCOHItem(int id, int col, int row)
	{
		int pos = getCOHIdx(id, col, row);
		if(pos>-1&&pos<invGroups[id].COHItems.Length)
		{
			if(invGroups[id].COHItems[pos].parent>-1)
				return invGroups[id].COHItems[invGroups[id].COHItems[pos].parent].item;
			return invGroups[id].COHItems[pos].item;
		}
		return null;
	}
	private string getCOHName(int id, int col, int row)
	{
		int pos = getCOHIdx(id, col, row);
		if(pos>-1&&pos<invGroups[id].COHItems.Length)
			return invGroups[id].COHItems[pos].invName;
		return null;
	}
	private bool getCOHUseable(int id, int col, int row)
	{
		int pos = getCOHIdx(id, col, row);
		if(pos>-1&&pos<invGroups[id].COHItems.Length)
			return invGroups[id].COHItems[pos].useable;
		return false;
	}
	
	/// <summary>
	/// Destroys the model and then clears the cell. Cells without a model, which includes every
	/// child cell, are left unchanged.
	/// </summary>
	private void delCOH(int id, int col, int row)
	{
		if(invGroups[id].COHItems==null)
			return;
		int pos = getCOHIdx(id, col, row);
		if(pos<0)
			return;
		if(invGroups[id].COHItems[pos].item != null)
		{
			if(tt)
				tt.removeTexture(invGroups[id].COHItems[pos].item, true);
			Destroy(invGroups[id].COHItems[pos].item);
			invGroups[id].COHItems[pos].item = null;
			invGroups[id].COHItems[pos].useable = false;
			clearCOH(id, col, row);
		}
	}
	
	/// <summary>
	/// Moves the item at col,row to the previous or next page. It clears the source and places the
	/// item at the first free spot of the target page. When moving back, if the item still lands on
	/// or after its old page, it retries from the start of each earlier page down to page 0,
	/// clearing each failed try. It returns false when the cell has no model.
	/// </summary>
	bool moveCOHItemToPage(int id, int col, int row, bool nextPage)
	{
		invItem_s item = getCOH(id, col, row);
		if(item.item)
		{
			int freePos = -1;
			int freePage = -1;
			if(nextPage)
			{
				freePage = invGroups[id].cohPage+1;
				freePos = findFirstFreeCOH(id, freePage);
			}
			else
			{
				freePage = invGroups[id].cohPage-1;
				freePos = findFirstFreeCOH(id, freePage);
			}
			clearCOH(id, col, row);
			int oldPage = invGroups[id].cohPage;
			// When the target page has no free spot, the page is set to 0 and placeCOHItem, given
			// -1, searches pages from 0 upward.
			if(freePos == -1)//don't need to add or make extra pages
				freePage = 0;
			invGroups[id].cohPage = freePage;
			int pPos = placeCOHItem(id, freePos, item);
			// The page the item landed on is derived from the returned position, at 20 entries per
			// page.
			freePage = (int)(Mathf.Floor(pPos/20f));
			
			if(!nextPage)//try back to fill empty space left from delete
			{
				if(freePage >= oldPage)//try just back 1 more page
				{
					int tryNewPos = (oldPage-1)*20;
					for(int i=oldPage-1;i>=0;i--)
					{
						invGroups[id].cohPage = i;
						pPos = placeCOHItem(id, tryNewPos, item);
						freePage = (int)(Mathf.Floor(pPos/20f));
						if(freePage < oldPage || i == 0)
							break;
						else
						{
							clearCOH(id, pPos);
							tryNewPos -= 20;
						}
					}
				}
			}	
			// The window keeps showing oldPage, so a model placed on any other page must not stay
			// active.
			if(freePage != oldPage)//deactivate is off page.
				item.item.SetActiveRecursively(false);
			invGroups[id].cohPage = oldPage;
			// The stored col and row are relative to the page the item landed on. getInvPos gives
			// the same result whatever the page.
			item.item.transform.position = getInvPos(item.invName, (int)invGroups[id].COHItems[pPos].col, (int)invGroups[id].COHItems[pPos].row, true);
			item.item.transform.localScale = item.item.transform.localScale*getScale(item.invName);
			
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Inventory twin of findFirstFreeCOH. An unnamed entry or a position past the array end counts
	/// as free, and -1 is returned only for a full page.
	/// </summary>
	private int findFirstFree(int id, int page)
	{
		int pos = page*20;
		if(invGroups[id].invItems==null)
			return pos;
		for(int i=pos;i<pos+20;i++)
		{
			if(i<invGroups[id].invItems.Length)
			{
				if(invGroups[id].invItems[i].invName == null)
					return i;
			}
			else if(i>invGroups[id].invItems.Length-1)
					return i;
		}
		return -1;
	}
	
	//returns invGroups[id].invItems array pos for the inventory
	private int getInvIdx(int id, int col, int row)
	{
		if(invGroups[id].invItems==null)
			return -1;
		// Example: invPage 1, row 2, col 3 gives 20 + 8 + 3 = 31. A position past the array end
		// gives -1, which setInventory treats as a need to grow the array.
		int pos = invGroups[id].invPage*20+row*4+col;
		if(pos<invGroups[id].invItems.Length)
			return pos;
		return -1;
	}
	//20110203/8 added
	//when inserting into a inventory spot, find first free.
	//try again from insert spot
	//if(full) {show next;} else {addToEnd()};
	void addInventoryAt(int id, int col, int row, invItem_s inv)
	{
		// Same growth and store steps as addCOHAt, but on invPage and layer 10, and the cell is
		// marked fromInv.
		int pos = invGroups[id].invPage*20+row*4+col;
		if(invGroups[id].invItems==null)
			addInventory(id, null, true);
		for(int i=invGroups[id].invItems.Length-1;i<pos;i++)
		{
			addInventory(id, null, true);
		}
		if(pos>-1 && pos<invGroups[id].invItems.Length)
		{
			 invGroups[id].invItems[pos] = inv;
			 invGroups[id].invItems[pos].fromInv = true;
			if(invGroups[id].invItems[pos].item != null ){
				invGroups[id].invItems[pos].item.layer = 10;
				Component[] comps;
				comps = invGroups[id].invItems[pos].item.GetComponentsInChildren(typeof(MeshRenderer));
				foreach(MeshRenderer mR in comps)
					mR.gameObject.layer = 10;
			}
			if(inv.invName!=null && inv.parent==-1)
				saveGuiIdx(invGroups[id].idx, inv.idx, pos);
		}
	}
	
	
	/// <summary>
	/// Inventory twin of moveCOHItemToPage. Trace for moving back from page 2 when page 1 is full:
	/// findFirstFree returns -1, so placement searches from page 0. If the item lands on page 2 or
	/// later, it is retried from position 20 and then from position 0, and the loop stops at page 0
	/// whatever the result.
	/// </summary>
	bool moveItemToPage(int id, int col, int row, bool nextPage)
	{
		invItem_s item = getInventory(id, col, row);
		
		if(item.item)
		{
			int freePos = -1;
			int freePage = -1;
			if(nextPage)
			{
				freePage = invGroups[id].invPage+1;
				freePos = findFirstFree(id, freePage);
			}
			else
			{
				freePage = invGroups[id].invPage-1;
				freePos = findFirstFree(id, invGroups[id].invPage-1);
			}
			clearInventory(id, col, row);
			int oldPage = invGroups[id].invPage;
			if(freePos == -1)//don't need to add or make extra pages
				freePage = 0;
			invGroups[id].invPage = freePage;
			int pPos = placeItem(id, freePos, item);
			freePage = (int)(Mathf.Floor(pPos/20f));
			if(!nextPage)//try back to fill empty space left from delete
			{
				if(freePage >= oldPage)//try just back 1 more page
				{
					int tryNewPos = (oldPage-1)*20;
					for(int i=oldPage-1;i>=0;i--)
					{
						invGroups[id].invPage = i;
						pPos = placeItem(id, tryNewPos, item);
						freePage = (int)(Mathf.Floor(pPos/20f));
						if(freePage < oldPage || i == 0)
							break;
						else
						{
							clearInventory(id, pPos);
							tryNewPos -= 20;
						}
					}
				}
			}	
			if(freePage != oldPage)//deactivate is off page.
				item.item.SetActiveRecursively(false);
			invGroups[id].invPage = oldPage;
			item.item.transform.position = getInvPos(item.invName, (int)invGroups[id].invItems[pPos].col, (int)invGroups[id].invItems[pPos].row, true);
			item.item.transform.localScale = item.item.transform.localScale*getScale(item.invName);
			
			return true;
		}
		return false;
	}
	
	
	//20110203/8 added
	//when adding inventory, just add to last page, if no free space
	//create a new page, and add to first.
	void addInventory(int id, GameObject obj, bool useAble)
	{
		// Copies the whole array on each call. Placeholders added through addInventoryAt pass null
		// and stay unnamed, so findFirstFree treats them as free.
		int addPos = -1;
		if(invGroups[id].invItems==null)
		{
			invGroups[id].invItems = new invItem_s[1];
			addPos = 0;
		}	
		else
		{
			addPos = invGroups[id].invItems.Length;
			invItem_s[] tmpInv = new invItem_s[invGroups[id].invItems.Length+1];
			for(int i=0;i<invGroups[id].invItems.Length;i++)
				tmpInv[i] = invGroups[id].invItems[i];
			invGroups[id].invItems = tmpInv;
		}
		if(addPos>-1)
		{
		 	invGroups[id].invItems[addPos].item = obj;
			invGroups[id].invItems[addPos].useable = useAble;
		}
	}
	
	//20110208 added
	//WARNING does not check if valid placement. uneeded if dragNDrop
	//is checked first.
	void setInventory(int id, int col, int row, invItem_s inv)
	{
		// Inventory twin of setCOH, on invPage and layer 10. It overwrites the cell and every
		// covered cell without checking them, so callers check with validatePlacement first.
		int pos = getInvIdx(id, col, row);
		inv.col = col;
		inv.row = row;
		if(pos==-1 || pos > invGroups[id].invItems.Length-1)//onLastExtension
		{
			addInventoryAt(id, col, row, inv);
			pos = getInvIdx(id, col, row);
		}
		if(pos > -1 && pos < invGroups[id].invItems.Length)
		{
			 invGroups[id].invItems[pos] = inv;
			 invGroups[id].invItems[pos].fromInv = true;
			if(invGroups[id].invItems[pos].item != null )
			{
				invGroups[id].invItems[pos].item.layer = 10;
				Component[] comps;
				comps = invGroups[id].invItems[pos].item.GetComponentsInChildren(typeof(MeshRenderer));
				foreach(MeshRenderer mR in comps)
					mR.gameObject.layer = 10;
			}
			if(inv.invName!=null && inv.parent==-1)
			{
				saveGuiIdx(invGroups[id].idx, inv.idx, pos);
				if(inv.children!=null)
				{
					invItem_s child = new invItem_s();
					child.parent = pos;
					child.idx = inv.idx;
					child.invName = inv.invName;
					for(int i=0;i<inv.children.Length;i++)
					{
						if(inv.children[i]==pos)
							continue;
						// Example: with invPage 0, a child at position 5 gives row 1, col 1.
						int cPos = inv.children[i]-(invGroups[id].invPage*20);
						int r = (int)(Mathf.Floor(cPos/4f));
						int c = (int)(Mathf.Floor(cPos-(r*4)));
						setInventory(id, c, r, child);//add child pointer
					}	
				}
			}
		}
	}
	
	//20110329 added
	private void clearChildren(int id, int idx)
	{
		if(idx > -1 && idx < invGroups[id].invItems.Length)
		{
			invGroups[id].invItems[idx].children = null;
		}
	}
	
	/// <summary>
	/// Inventory twin of clearCOH. It resets fields and clears covered cells, but it does not
	/// destroy the model.
	/// </summary>
	private void clearInventory(int id, int idx)
	{
		if(idx > -1 && idx < invGroups[id].invItems.Length)
		{
			invGroups[id].invItems[idx].item = null;
			invGroups[id].invItems[idx].useable = false;
			invGroups[id].invItems[idx].qty = 0;
			invGroups[id].invItems[idx].isMagic = false;
			invGroups[id].invItems[idx].invAttrs = "";
			invGroups[id].invItems[idx].invName = null;
				if(invGroups[id].invItems[idx].children != null)
				{
					for(int i=1;i<invGroups[id].invItems[idx].children.Length;i++)
					{
						clearInventory(id, invGroups[id].invItems[idx].children[i]);
					}
				}
				invGroups[id].invItems[idx].children = null;
				invGroups[id].invItems[idx].parent = -1;
				invGroups[id].invItems[idx].size = Vector2.zero;
				invGroups[id].invItems[idx].col = 0;
				invGroups[id].invItems[idx].row = 0;
		}
	}
	private void clearInventory(int id, int col, int row)
	{
		int idx = getInvIdx(id, col, row);
		clearInventory(id, idx);
	}
	
	/// <summary>
	/// Returns a struct copy. An empty or out-of-range cell gives a blank entry with parent -1 and
	/// idx 0.
	/// </summary>
	private invItem_s getInventory(int id, int col, int row)
	{
		int pos = getInvIdx(id, col, row);
		invItem_s ret = new invItem_s();
		ret.parent = -1;
		if(pos>-1 && pos<invGroups[id].invItems.Length)
			return invGroups[id].invItems[pos];
		return ret;	
	}
	/// <summary>
	/// Takes an absolute array index, unlike the col,row overload, which is relative to invPage.
	/// useSlotItem and trashKaRaJewel pass loop indices here. The model is destroyed when present,
	/// and the entry is cleared either way.
	/// </summary>
	private void delInventory(int id, int invIdx)
	{
		if(invGroups[id].invItems==null)
			return;
		if(invGroups[id].invItems[invIdx].item != null)
		{
			if(tt)
				tt.removeTexture(invGroups[id].invItems[invIdx].item, true);
			Destroy(invGroups[id].invItems[invIdx].item);
		}
		clearInventory(id, invIdx);
	}
	private void delInventory(int id, int col, int row)
	{
		if(invGroups[id].invItems==null)
			return;
		int pos = getInvIdx(id, col, row);
		if(pos<0)
			return;
		if(invGroups[id].invItems[pos].item != null)
		{
			if(tt)
				tt.removeTexture(invGroups[id].invItems[pos].item, true);
			Destroy(invGroups[id].invItems[pos].item);
		}
		clearInventory(id, col, row);
	}
	
	/// <summary>
	/// For a child cell it resolves to the anchor's model.
	/// </summary>
	private GameObject getInvItem(int id, int col, int row)
	{
		int pos = getInvIdx(id, col, row);
		if(pos>-1&&pos<invGroups[id].invItems.Length)
		{
			if(invGroups[id].invItems[pos].parent>-1)
				return invGroups[id].invItems[invGroups[id].invItems[pos].parent].item;
			return invGroups[id].invItems[pos].item;
		}
		return null;
	}
	private string getInvName(int id, int col, int row)
	{
		int pos = getInvIdx(id, col, row);
		if(pos>-1&&pos<invGroups[id].invItems.Length)
			return invGroups[id].invItems[pos].invName;
		return null;
	}
	private bool getInvUseable(int id, int col, int row)
	{
		int pos = getInvIdx(id, col, row);
		if(pos>-1&&pos<invGroups[id].invItems.Length)
			return invGroups[id].invItems[pos].useable;
		return false;
	}
	
	/// <summary>
	/// Gets the inventory attribute string. {NOTE: This needs to match the defines in Attributes.h in the GameLib.
	/// </summary>
	/// <returns>
	/// The inventory attribute string.
	/// </returns>
	/// <param name='inAttrType'>
	/// In attribute type.
	/// </param>
	public string getInvAttrString(KE_ITEM_ATTR_TYPE_ID inAttrType)
	{
		// Returns an empty string until mo is assigned. Each attribute has one label per language
		// id 0 to 11. Any other language id, NONE, KE_ITEM_ATTR_TYPE_MAX or an unlisted value
		// gives an empty string. Callers append a plus sign, the value and a pipe, so a label must
		// never contain a pipe, or the popup rows would split in the wrong place.
		if(!mo)
			return "";
		string strVal = "";
		switch(inAttrType)
		{
		case KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_PASSIVE_TOUGHTNESS:
			switch(mo.getCurLangID())
			{
			case 0: //English
					strVal = "Toughness";
					break;
			case 1: //Simplified Chinese
					strVal = "韧性";
					break;
			case 2: //Dutch
					strVal = "Hardheid";
					break;
			case 3: //French
					strVal = "Dureté";
					break;
			case 4: //German
					strVal = "Härte";
					break;
			case 5: //Greek 
					strVal = "Ανθεκτικότητα";
					break;
			case 6: //Italian 
					strVal = "Durezza";
					break;
			case 7: //Japanese 
					strVal = "靭性";
					break;
			case 8: //Korean 
					strVal = "강인성";
					break;
			case 9: //Portuguese 
					strVal = "Dureza";
					break;
			case 10: //Russian 
					strVal = "Твёрдость";
					break;
			case 11: //Spanish
					strVal = "Dureza";
					break;
			}
			break;
		case KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_PASSIVE_ATTACK_SPEED:
			switch(mo.getCurLangID())
			{
			case 0: //English
					strVal = "Attack Speed";
					break;
			case 1: //Simplified Chinese
					strVal = "攻击速度";
					break;
			case 2: //Dutch
					strVal = "De Snelheid van de aanval";
					break;
			case 3: //French
					strVal = "Vitesse d'attaque";
					break;
			case 4: //German
					strVal = "Angriffs-Geschwindigkeit";
					break;
			case 5: //Greek 
					strVal = "Ταχύτητα επίθεσης";
					break;
			case 6: //Italian 
					strVal = "Velocità di attacco";
					break;
			case 7: //Japanese 
					strVal = "攻撃の速度";
					break;
			case 8: //Korean 
					strVal = "공격 속도";
					break;
			case 9: //Portuguese 
					strVal = "Velocidade do ataque";
					break;
			case 10: //Russian 
					strVal = "Скорость нападения";
					break;
			case 11: //Spanish
					strVal = "Velocidad del ataque";
					break;
			}
			break;
		case KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_PASSIVE_MOVEMENT_SPEED:
			switch(mo.getCurLangID())
			{
			case 0: //English
					strVal = "Move Speed";
					break;
			case 1: //Simplified Chinese
					strVal = "移动速度";
					break;
			case 2: //Dutch
					strVal = "De Snelheid van de beweging";
					break;
			case 3: //French
					strVal = "Déplacez la vitesse";
					break;
			case 4: //German
					strVal = "Verschieben Sie Geschwindigkeit";
					break;
			case 5: //Greek 
					strVal = "Ταχύτητα κίνησης";
					break;
			case 6: //Italian 
					strVal = "Sposti la velocità";
					break;
			case 7: //Japanese 
					strVal = "移動速度";
					break;
			case 8: //Korean 
					strVal = "움직임 속도";
					break;
			case 9: //Portuguese 
					strVal = "Mova a velocidade";
					break;
			case 10: //Russian 
					strVal = "Двиньте скорость";
					break;
			case 11: //Spanish
					strVal = "Mueva la velocidad";
					break;
			}
			break;
		case KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_PASSIVE_COUNTER_ATTACK:
			switch(mo.getCurLangID())
			{
			case 0: //English
					strVal = "Counter Attack";
					break;
			case 1: //Simplified Chinese
					strVal = "逆攻击";
					break;
			case 2: //Dutch
					strVal = "Tegen Aanval";
					break;
			case 3: //French
					strVal = "Contre- attaque";
					break;
			case 4: //German
					strVal = "Gegenangriff";
					break;
			case 5: //Greek 
					strVal = "Αντίθετη επίθεση";
					break;
			case 6: //Italian 
					strVal = "Contro attacco";
					break;
			case 7: //Japanese 
					strVal = "反対の攻撃";
					break;
			case 8: //Korean 
					strVal = "반대 공격";
					break;
			case 9: //Portuguese 
					strVal = "Ataque contrário";
					break;
			case 10: //Russian 
					strVal = "Встречное нападение";
					break;
			case 11: //Spanish
					strVal = "Ataque contrario";
					break;
			}
			break;
		case KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_PASSIVE_WEAR_ARMOUR:
			switch(mo.getCurLangID())
			{
			case 0: //English
					strVal = "Wear Armour";
					break;
			case 1: //Simplified Chinese
					strVal = "穿戴装甲";
					break;
			case 2: //Dutch
					strVal = "Het Pantser van de slijtage";
					break;
			case 3: //French
					strVal = "Armure d'usage";
					break;
			case 4: //German
					strVal = "Abnutzungs-Rüstung";
					break;
			case 5: //Greek 
					strVal = "Τεθωρακισμένο ένδυσης";
					break;
			case 6: //Italian 
					strVal = "Armatura di usura";
					break;
			case 7: //Japanese 
					strVal = "摩耗の装甲";
					break;
			case 8: //Korean 
					strVal = "착용 기갑";
					break;
			case 9: //Portuguese 
					strVal = "Armadura do desgaste";
					break;
			case 10: //Russian 
					strVal = "Панцырь износа";
					break;
			case 11: //Spanish
					strVal = "Armadura del desgaste";
					break;
			}
			break;
		case KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_PASSIVE_WEAPON_ACCURACY:
			switch(mo.getCurLangID())
			{
			case 0: //English
					strVal = "Weapon Accuracy";
					break;
			case 1: //Simplified Chinese
					strVal = "武器准确性";
					break;
			case 2: //Dutch
					strVal = "De Nauwkeurigheid van het wapen";
					break;
			case 3: //French
					strVal = "Exactitude d'arme";
					break;
			case 4: //German
					strVal = "Waffen-Genauigkeit";
					break;
			case 5: //Greek 
					strVal = "Ακρίβεια όπλων";
					break;
			case 6: //Italian 
					strVal = "Esattezza dell'arma";
					break;
			case 7: //Japanese 
					strVal = "武器の正確さ";
					break;
			case 8: //Korean 
					strVal = "무기 정확도";
					break;
			case 9: //Portuguese 
					strVal = "Exatidão da arma";
					break;
			case 10: //Russian 
					strVal = "Точность оружия";
					break;
			case 11: //Spanish
					strVal = "Exactitud del arma";
					break;
			}
			break;
		case KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_PASSIVE_PARRY:
			switch(mo.getCurLangID())
			{
			case 0: //English
					strVal = "Parry";
					break;
			case 1: //Simplified Chinese
					strVal = "躲避";
					break;
			case 2: //Dutch
					strVal = "Wend af";
					break;
			case 3: //French
					strVal = "Parade";
					break;
			case 4: //German
					strVal = "Abwehr";
					break;
			case 5: //Greek 
					strVal = "Περίφραξη";
					break;
			case 6: //Italian 
					strVal = "Risposta elusiva";
					break;
			case 7: //Japanese 
					strVal = "回避";
					break;
			case 8: //Korean 
					strVal = "검술";
					break;
			case 9: //Portuguese 
					strVal = "Desvio";
					break;
			case 10: //Russian 
					strVal = "Пэрри";
					break;
			case 11: //Spanish
					strVal = "Cercado";
					break;
			}
			break;
		case KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_PASSIVE_STRONGER:
			switch(mo.getCurLangID())
			{
			case 0: //English
					strVal = "Strength";
					break;
			case 1: //Simplified Chinese
					strVal = "力量";
					break;
			case 2: //Dutch
					strVal = "Sterkte";
					break;
			case 3: //French
					strVal = "Force";
					break;
			case 4: //German
					strVal = "Stärke";
					break;
			case 5: //Greek 
					strVal = "Δύναμη";
					break;
			case 6: //Italian 
					strVal = "Resistenza";
					break;
			case 7: //Japanese 
					strVal = "強さ";
					break;
			case 8: //Korean 
					strVal = "힘";
					break;
			case 9: //Portuguese 
					strVal = "Força";
					break;
			case 10: //Russian 
					strVal = "Прочность";
					break;
			case 11: //Spanish
					strVal = "Fuerza";
					break;
			}
			break;
		case KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_PASSIVE_INTELLEGANCE:
			switch(mo.getCurLangID())
			{
			case 0: //English
					strVal = "Intelligence";
					break;
			case 1: //Simplified Chinese
					strVal = "智力";
					break;
			case 2: //Dutch
					strVal = "Intelligentie";
					break;
			case 3: //French
					strVal = "Intelligence";
					break;
			case 4: //German
					strVal = "Intelligenz";
					break;
			case 5: //Greek 
					strVal = "Νοημοσύνη";
					break;
			case 6: //Italian 
					strVal = "Intelligenza";
					break;
			case 7: //Japanese 
					strVal = "知性";
					break;
			case 8: //Korean 
					strVal = "정보";
					break;
			case 9: //Portuguese 
					strVal = "Inteligência";
					break;
			case 10: //Russian 
					strVal = "Сведения";
					break;
			case 11: //Spanish
					strVal = "Inteligencia";
					break;
			}
			break;
		case KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_PASSIVE_DODGE:
			switch(mo.getCurLangID())
			{
			case 0: //English
					strVal = "Dodge";
					break;
			case 1: //Simplified Chinese
					strVal = "推托";
					break;
			case 2: //Dutch
					strVal = "Zijsprong";
					break;
			case 3: //French
					strVal = "Détour";
					break;
			case 4: //German
					strVal = "Rasches Ausweichen";
					break;
			case 5: //Greek 
					strVal = "Τέχνασμα";
					break;
			case 6: //Italian 
					strVal = "Espediente";
					break;
			case 7: //Japanese 
					strVal = "ごまかし";
					break;
			case 8: //Korean 
					strVal = "피하십시오";
					break;
			case 9: //Portuguese 
					strVal = "Rodeio";
					break;
			case 10: //Russian 
					strVal = "Додж";
					break;
			case 11: //Spanish
					strVal = "Regate";
					break;
			}
			break;
		case KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_PASSIVE_DEXTERITY:
			switch(mo.getCurLangID())
			{
			case 0: //English
					strVal = "Dexterity";
					break;
			case 1: //Simplified Chinese
					strVal = "手巧";
					break;
			case 2: //Dutch
					strVal = "Handigheid";
					break;
			case 3: //French
					strVal = "Dextérité";
					break;
			case 4: //German
					strVal = "Geschicklichkeit";
					break;
			case 5: //Greek 
					strVal = "Επιδεξιότητα";
					break;
			case 6: //Italian 
					strVal = "Destrezza";
					break;
			case 7: //Japanese 
					strVal = "手際よさ";
					break;
			case 8: //Korean 
					strVal = "영리";
					break;
			case 9: //Portuguese 
					strVal = "Destreza";
					break;
			case 10: //Russian 
					strVal = "Сноровка";
					break;
			case 11: //Spanish
					strVal = "Destreza";
					break;
			}
			break;
		case KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_PASSIVE_WISDOM:
			switch(mo.getCurLangID())
			{
			case 0: //English
					strVal = "Wisdom";
					break;
			case 1: //Simplified Chinese
					strVal = "智慧";
					break;
			case 2: //Dutch
					strVal = "Wijsheid";
					break;
			case 3: //French
					strVal = "Sagesse";
					break;
			case 4: //German
					strVal = "Klugheit";
					break;
			case 5: //Greek 
					strVal = "Φρόνηση";
					break;
			case 6: //Italian 
					strVal = "Saggezza";
					break;
			case 7: //Japanese 
					strVal = "知恵";
					break;
			case 8: //Korean 
					strVal = "지혜";
					break;
			case 9: //Portuguese 
					strVal = "Sabedoria";
					break;
			case 10: //Russian 
					strVal = "Премудрость";
					break;
			case 11: //Spanish
					strVal = "Sabiduría";
					break;
			}
			break;
		// Magic labels carry a name in parentheses. For language 7, invStats therefore splits
		// these rows at the parenthesis: 天空の殴打 (Dorbera) +3 yields a second label of (Dorbera) +3.
		case KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_MAGIC_DORBERA_AIREAL_STRIKE:
			switch(mo.getCurLangID())
			{
			case 0: //English
					strVal = "Heavenly Strike (Dorbera)";
					break;
			case 1: //Simplified Chinese
					strVal = "天堂般的罢工(Dorbera)";
					break;
			case 2: //Dutch
					strVal = "Hemelse Staking (Dorbera)";
					break;
			case 3: //French
					strVal = "Grève merveilleuse (Dorbera)";
					break;
			case 4: //German
					strVal = "Himmlischer Schlag (Dorbera)";
					break;
			case 5: //Greek 
					strVal = "Θεϊκή απεργία (Dorbera)";
					break;
			case 6: //Italian 
					strVal = "Colpo celestiale (Dorbera)";
					break;
			case 7: //Japanese 
					strVal = "天空の殴打 (Dorbera)";
					break;
			case 8: //Korean 
					strVal = "하늘 타격 (Dorbera)";
					break;
			case 9: //Portuguese 
					strVal = "Batida celestial (Dorbera)";
					break;
			case 10: //Russian 
					strVal = "Небесная забастовка (Dorbera)";
					break;
			case 11: //Spanish
					strVal = "Huelga divina (Dorbera)";
					break;
			}
			break;
		case KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_MAGIC_TEELLA_LIVE_RAIN_LIGHTENING:
			switch(mo.getCurLangID())
			{
			case 0: //English
					strVal = "Rain Lightening (Teella Live)";
					break;
			case 1: //Simplified Chinese
					strVal = "雨孕腹轻松(Teella Live)";
					break;
			case 2: //Dutch
					strVal = "De Verlichting van de regen (Teella Live)";
					break;
			case 3: //French
					strVal = "Allégement de pluie (Teella Live)";
					break;
			case 4: //German
					strVal = "Regen-Beleuchtung (Teella Live)";
					break;
			case 5: //Greek 
					strVal = "Lightening βροχής (Teella Live)";
					break;
			case 6: //Italian 
					strVal = "Alleggerimento della pioggia (Teella Live)";
					break;
			case 7: //Japanese 
					strVal = "雨軽減(Teella Live)";
					break;
			case 8: //Korean 
					strVal = "비 조명 (Teella Live)";
					break;
			case 9: //Portuguese 
					strVal = "Mitigação da chuva (Teella Live)";
					break;
			case 10: //Russian 
					strVal = "Разбалластование дождя (Teella Live)";
					break;
			case 11: //Spanish
					strVal = "Aligeramiento de la lluvia (Teella Live)";
					break;
			}
			break;
		case KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_MAGIC_TEELLA_WALLOFFIRE:
			switch(mo.getCurLangID())
			{
			case 0: //English
					strVal = "Wall of Fire (Teella)";
					break;
			case 1: //Simplified Chinese
					strVal = "火墙壁 (Teella)";
					break;
			case 2: //Dutch
					strVal = "Muur van Brand (Teella)";
					break;
			case 3: //French
					strVal = "Mur du feu (Teella)";
					break;
			case 4: //German
					strVal = "Wand des Feuers (Teella)";
					break;
			case 5: //Greek 
					strVal = "Τοίχος της πυρκαγιάς (Teella)";
					break;
			case 6: //Italian 
					strVal = "Parete di fuoco (Teella)";
					break;
			case 7: //Japanese 
					strVal = "火の壁(Teella)";
					break;
			case 8: //Korean 
					strVal = "불의 벽(Teella)";
					break;
			case 9: //Portuguese 
					strVal = "Parede do fogo (Teella)";
					break;
			case 10: //Russian 
					strVal = "Стена пожара (Teella)";
					break;
			case 11: //Spanish
					strVal = "Pared del fuego (Teella)";
					break;
			}
			break;
		case KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_MAGIC_OGRE_YORG:
			switch(mo.getCurLangID())
			{
			case 0: //English
					strVal = "Yorg (OGRE)";
					break;
			case 1: //Simplified Chinese
					strVal = "Yorg(OGRE)";
					break;
			case 2: //Dutch
					strVal = "Yorg (OGRE)";
					break;
			case 3: //French
					strVal = "Yorg (OGRE)";
					break;
			case 4: //German
					strVal = "Yorg (OGRE)";
					break;
			case 5: //Greek 
					strVal = "Yorg (OGRE)";
					break;
			case 6: //Italian 
					strVal = "Yorg (OGRE)";
					break;
			case 7: //Japanese 
					strVal = "Yorg(OGRE)";
					break;
			case 8: //Korean 
					strVal = "Yorg (OGRE)";
					break;
			case 9: //Portuguese 
					strVal = "Yorg (OGRE)";
					break;
			case 10: //Russian 
					strVal = "Yorg (OGRE)";
					break;
			case 11: //Spanish
					strVal = "Yorg (OGRE)";
					break;
			}
			break;
		case KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_MAGIC_CLERIA_VALKYRIE:
			switch(mo.getCurLangID())
			{
			case 0: //English
					strVal = "Valkyrie Wrath (Cleria)";
					break;
			case 1: //Simplified Chinese
					strVal = "天使愤怒(Cleria)";
					break;
			case 2: //Dutch
					strVal = "De Toorn van Valkyrie (Cleria)";
					break;
			case 3: //French
					strVal = "Colère de Valkyrie (Cleria)";
					break;
			case 4: //German
					strVal = "Valkyrie Zorn (Cleria)";
					break;
			case 5: //Greek 
					strVal = "Οργή Valkyrie (Cleria)";
					break;
			case 6: //Italian 
					strVal = "Rabbia di Valkyrie (Cleria)";
					break;
			case 7: //Japanese 
					strVal = "天使の憤り(Cleria)";
					break;
			case 8: //Korean 
					strVal = "천사 분노 (Cleria)";
					break;
			case 9: //Portuguese 
					strVal = "Ira de Valkyrie (Cleria)";
					break;
			case 10: //Russian 
					strVal = "Ярость Valkyrie (Cleria)";
					break;
			case 11: //Spanish
					strVal = "Cólera de Valkyrie (Cleria)";
					break;
			}
			break;
		case KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_MAGIC_KRIE_SONICBOOM:
			switch(mo.getCurLangID())
			{
			case 0: //English
					strVal = "Sonic Boom (Krei)";
					break;
			case 1: //Simplified Chinese
					strVal = "声震(Krei)";
					break;
			case 2: //Dutch
					strVal = "Supersone knal (Krei)";
					break;
			case 3: //French
					strVal = "Bang sonique (Krei)";
					break;
			case 4: //German
					strVal = "Überschallknall (Krei)";
					break;
			case 5: //Greek 
					strVal = "Υπερηχητικός κρότος (Krei)";
					break;
			case 6: //Italian 
					strVal = "Boom sonico (Krei)";
					break;
			case 7: //Japanese 
					strVal = "衝撃波音(Krei)";
					break;
			case 8: //Korean 
					strVal = "소닉 붐(Krei)";
					break;
			case 9: //Portuguese 
					strVal = "Boom sónico (Krei)";
					break;
			case 10: //Russian 
					strVal = "Звуковой удар (Krei)";
					break;
			case 11: //Spanish
					strVal = "Boom sónico (Krei)";
					break;
			}
			break;
		}
		return strVal;
	}
	
	public int totalMagicBonus(int id, KE_ITEM_ATTR_TYPE_ID inAttr)
	{
		// Sums the inAttr values over equipped native rows. It reads the native side directly, not
		// the cached arrays, so it works before any window has been opened. Example: equipped rows
		// with Dexterity +3 and Dexterity +5, plus one with Strength +4, give 8 for Dexterity.
		// Type 0 entries are skipped.
		int totalVal = 0;
		int invSize = getInvSize(invGroups[id].idx);
		for(int i=0;i<invSize;i++)
		{//for inventory items if equiped add up the total value of all items with that attr
			if(IsEquipped(invGroups[id].idx, i))
			{
				int attrCount = getInvAttrCount(invGroups[id].idx, i);
				for(int j=0;j<attrCount;j++)
				{ //look in item for the attr
					int attr = getInvAttr(invGroups[id].idx, i, j);
					if(attr>0)
					{
						if(attr==(int)inAttr)
						{
							totalVal+=getInvAttrVal(invGroups[id].idx, i, j);
						}
					}
				}
			}
		}
		return totalVal;
	}
	
	/// <summary>
	/// Inventory twin of showCOHPage. It does not change invPage; callers set that themselves.
	/// </summary>
	private void showInventoryPage(int id, int page)
	{
		showNext = false;
		showPrev = false;
		
		if(invGroups[id].invItems == null)
			return ;
	
		for(int i=0;i<invGroups[id].invItems.Length;i++)
		{
			if(invGroups[id].invItems[i].item != null)
				invGroups[id].invItems[i].item.SetActiveRecursively(false);
		}
		int startPos = page*20;
		if(startPos > 0)
			showPrev = true;
		for(int i=startPos;i<startPos+20;i++)
		{
			if(i>invGroups[id].invItems.Length-1)
				break;
				
			if(invGroups[id].invItems[i].item != null)
				invGroups[id].invItems[i].item.SetActiveRecursively(true);
			else if(invGroups[id].invItems[i].parent == -1)
				invGroups[id].invItems[i].item = createInvObj(i, invGroups[id].invItems[i].invName, id, invGroups[id].invItems[i].idx);
		}
		if(startPos+20 < invGroups[id].invItems.Length)
			showNext = true;
	}
	
	/// <summary>
	/// Clears overAvatar half a second after the coroutine starts.
	/// </summary>
	IEnumerator resetOverAvatar()
	{
		yield return new WaitForSeconds(0.5f);
		overAvatar = -1;
	}
	
	/// <summary>
	/// Disabling a component does not by itself stop its coroutines, so they are stopped here.
	/// </summary>
	void OnDisable()
	{
		StopAllCoroutines();
	}
	
	void OnApplicationQuit()
	{
		StopAllCoroutines();
	}
	/// <summary>
	/// Creates entries for native rows from the current array length up to getInvSize. Pending
	/// coroutines are stopped first.
	/// </summary>
	void loadInventory(int id)
	{
		StopAllCoroutines();
		int startPos = 0;
		
		if(invGroups[id].invItems!=null)
			startPos = invGroups[id].invItems.Length;
		for(int i=startPos;i<getInvSize(invGroups[id].idx);i++)
		{
			createInventory(id, i);
		}
	}
	
	/// <summary>
	/// Instantiates the model for the entry at array position invPos. A saved GUI index of 0 or
	/// more overrides invPos. It is split into page, row and column: 27 gives page 1, unPos 7, row
	/// 1, col 3, and only the row and column reach getInvPos. The model and its mesh renderers go
	/// on layer 10.
	/// </summary>
	private GameObject createInvObj(int invPos, string invName, int id, int i)
	{
		if(invName == null || invName.Length ==0)
			return null;
		int newPos = invPos;
		int guiPos = getGuiIdx(invGroups[id].idx, i);
		if(guiPos > -1)
			newPos = guiPos;
		int page = (int)(Mathf.Floor(newPos/20f));
		int unPos = newPos-(page*20);
		int r = (int)(Mathf.Floor(unPos/4f));
		int c = (int)(Mathf.Floor(unPos-(r*4)));
		GameObject model = (GameObject)Instantiate(LoadResource(invName));
		mo.replaceInvShader(model);
		model.transform.position = getInvPos(invName, (int)(c), (int)(r), true);
		model.transform.localScale = model.transform.localScale*getScale(invName);
		//20101213 added for camera.
		model.layer = 10;
		Component[] comps;
		comps = model.GetComponentsInChildren(typeof(MeshRenderer));
		foreach(MeshRenderer mR in comps)
			mR.gameObject.layer = 10;
			

		// Three RGBA colours are filled by the native call through a pinned handle. The handle is
		// freed in finally, even if the call throws.
		Vector4[] colourData = new Vector4[3];
		
		if(HasColour(invGroups[id].idx, i))
		{
			GCHandle handle = GCHandle.Alloc(colourData, GCHandleType.Pinned);
				try {
					GetColours(invGroups[id].idx, i, handle.AddrOfPinnedObject());
				
				}
				finally {
					handle.Free();
					}
				//set skin colors to text2Tex
				CE_SkinRemove sR = (CE_SkinRemove)model.GetComponent(typeof(CE_SkinRemove));
				if(sR != null)
				{
					sR.setUseCache(true);
					for(int j=0;j<3;j++)
					{
						sR.clrs[j].r = colourData[j].x;
						sR.clrs[j].g = colourData[j].y;
						sR.clrs[j].b = colourData[j].z;
						sR.clrs[j].a = colourData[j].w;
					}
					
					// The model is stored on the entry before the cache key is built, because
					// addOnClrs reads the colours from the entry's model.
					invGroups[id].invItems[invPos].item = model;
					
					string key = createInventoryTextCacheName(id, invGroups[id].invItems[invPos]);
					
					sR.setDBSaveName(key);
					sR.checkTextureCache();
				}
				else
				{
					CE_weaponItem cW = (CE_weaponItem)model.GetComponentInChildren(typeof(CE_weaponItem));
					if(cW != null)
					{
						cW.setUseCache(true);
						for(int j=0;j<cW.clrs.Length;j++)
						{
							// With more than three colour slots, slot 2 reuses colour 0 and slot 3
							// uses colour 2, so four slots read colours 0, 1, 0 and 2.
							int pos = j;
							//Only 3 colours from DB and 4 particles.
							if(cW.clrs.Length > 3 && j==2)
								pos = 0;
							else if(cW.clrs.Length > 3 && j==3)
								pos = 2;
							
							cW.clrs[j].r = colourData[pos].x;
							cW.clrs[j].g = colourData[pos].y;
							cW.clrs[j].b = colourData[pos].z;
							cW.clrs[j].a = colourData[pos].w;
						}
						invGroups[id].invItems[invPos].item = model;
						string key = createInventoryTextCacheName(id, invGroups[id].invItems[invPos]);
						cW.setDBSaveName(key);
						cW.checkTextureCache();
					}
					else
					{
						armour a = (armour)model.gameObject.GetComponent(typeof(armour));
						if(a != null)
						{
							// Armour keeps a texture index in the red channel, scaled to 0..255.
							// An x of 0.5 gives 127.
							a.texturePos = (int)(colourData[0].x * 255);
						}
					}
				}
		}
		return model;
	}
	
	/// <summary>
	/// Turns native row i into a grid entry, places it, and returns its flat position or -1. Rows
	/// that are equipped, flagged as loaded, or have an empty prefab name are skipped. No model is
	/// created here; showInventoryPage or the caller does that.
	/// </summary>
	private int createInventory(int id, int i)
	{
		if(!IsEquipped(invGroups[id].idx,i) && !IsLoaded(invGroups[id].idx, i))
		{
			StringBuilder outStr = new StringBuilder(1024);
			getPrefabByRow(invGroups[id].idx, i, outStr);
			string prefab = outStr.ToString();
			if(prefab.Length > 0)
			{
				prefab = "inventory/" + prefab;
				invItem_s newInvItem = new invItem_s();
				newInvItem.invName = prefab;
				newInvItem.qty = getInvQty(invGroups[id].idx, i);
				newInvItem.idx = i;
				newInvItem.item = null;
				newInvItem.useable = IsUseable(invGroups[id].idx, i);
				newInvItem.children = null;
				newInvItem.parent = -1;
				newInvItem.size = getItemSize(prefab);
				
				//Check if there are any attributes
				int attrs = getInvAttrCount(invGroups[id].idx, i);
				// Arrays are allocated only for a positive count, so items without attributes keep
				// null arrays, which addOnAttr and dropInventory test for. Each type above 0 adds
				// "Label +value|": Dexterity 3 and Attack Speed 5 give Dexterity +3|Attack Speed
				// +5|.
				newInvItem.isMagic = false;
				newInvItem.invAttrs = "";
				//initialize
				if(attrs > 0)
				{
					newInvItem.attrTypes = new int[attrs];
					newInvItem.attrVal = new int[attrs];
				}

				for(int j=0; j<attrs; j++)
				{
					int attrIdx = getInvAttr(invGroups[id].idx, i, j);
					if(attrIdx > 0)
					{
						newInvItem.attrTypes[j] = getInvAttr(invGroups[id].idx, i, j);
						newInvItem.attrVal[j] = getInvAttrVal(invGroups[id].idx, i, j);
						newInvItem.isMagic = true;
						newInvItem.invAttrs += getInvAttrString((KE_ITEM_ATTR_TYPE_ID)newInvItem.attrTypes[j])+" +" + newInvItem.attrVal[j] + "|";
					}
				}
	
				int invGuiIdx = getGuiIdx(invGroups[id].idx, i);
				// A saved GUI index of -1 makes placeItem search for the first free spot.
				return placeItem(id, invGuiIdx, newInvItem);
			}
		}
		return -1;
	}
	
	/// <summary>
	/// COH twin of createInvObj. It uses layer 11 and the COH colour calls, and skips
	/// mo.replaceInvShader.
	/// </summary>
	private GameObject createCOHObj(int cohPos, string invName, int id, int i)
	{
		if(invName == null || invName.Length ==0)
			return null;
		int newPos = cohPos;
		int guiPos = getCOHGuiIdx(invGroups[id].idx, i);
		if(guiPos > -1)
			newPos = guiPos;
		int page = (int)(Mathf.Floor(newPos/20f));
		int unPos = newPos-(page*20);
		int r = (int)(Mathf.Floor(unPos/4f));
		int c = (int)(Mathf.Floor(unPos-(r*4)));
		GameObject model = (GameObject)Instantiate(LoadResource(invName));
		model.transform.position = getInvPos(invName, c, r, true);
		model.transform.localScale = model.transform.localScale*getScale(invName);
		model.layer = 11;
		Component[] comps;
		comps = model.GetComponentsInChildren(typeof(MeshRenderer));
		foreach(MeshRenderer mR in comps)
			mR.gameObject.layer = 11;

		Vector4[] colourData = new Vector4[3];
		
		if(HasCOHColour(invGroups[id].idx, i))
		{
			GCHandle handle = GCHandle.Alloc(colourData, GCHandleType.Pinned);
			try {
				GetCOHColours(invGroups[id].idx, i, handle.AddrOfPinnedObject());
			}
			finally {
				handle.Free();
			}
			CE_SkinRemove sR = (CE_SkinRemove)model.GetComponent(typeof(CE_SkinRemove));
			if(sR != null)
			{
				sR.setUseCache(true);
				for(int j=0;j<3;j++)
				{
					sR.clrs[j].r = colourData[j].x;
					sR.clrs[j].g = colourData[j].y;
					sR.clrs[j].b = colourData[j].z;
					sR.clrs[j].a = colourData[j].w;
				}
				invGroups[id].COHItems[cohPos].item = model;
				string key = createCOHTextCacheName(id, invGroups[id].COHItems[cohPos]);
				sR.setDBSaveName(key);
				sR.checkTextureCache();
			}
			else
			{
				CE_weaponItem cW = (CE_weaponItem)model.GetComponentInChildren(typeof(CE_weaponItem));
				if(cW != null)
				{
					cW.setUseCache(true);
					for(int j=0;j<cW.clrs.Length;j++)
					{
						int pos = j;
						//Only 3 colours from DB and 4 particles.
						if(cW.clrs.Length > 3 && j==2)
							pos = 0;
						else if(cW.clrs.Length > 3 && j==3)
							pos = 2;
						
						cW.clrs[j].r = colourData[pos].x;
						cW.clrs[j].g = colourData[pos].y;
						cW.clrs[j].b = colourData[pos].z;
						cW.clrs[j].a = colourData[pos].w;
					}
					invGroups[id].COHItems[cohPos].item = model;
					string key = createCOHTextCacheName(id, invGroups[id].COHItems[cohPos]);
					cW.setDBSaveName(key);
					cW.checkTextureCache();
				}
				else
				{
					armour a = (armour)model.gameObject.GetComponent(typeof(armour));
					if(a != null)
					{
						a.texturePos = (int)(colourData[0].x * 255);
					}
				}
			}
		}
		return model;
	}
	
	/// <summary>
	/// Checks that an item size.x by size.y fits at col,row on invPage. It must stay within 4
	/// columns and 5 rows, and every covered cell must be unnamed. A cell already holding the same
	/// native row counts as valid, so an item can be set back onto its own cell. Example: a 2x3
	/// item at col 3 fails, since 3 + 2 &gt; 4.
	/// </summary>
	bool validatePlacement(int id, int col, int row, invItem_s item)
	{
		if(col+item.size.x > 4)
			return false;
		if(row+item.size.y > 5)
			return false;
		if(getInventory(id, col, row).idx == item.idx)
			return true;
		for(int v=0;v<item.size.y;v++)
		{
			for(int h=0;h<item.size.x;h++)
			{
				if(getInvName(id, col+h, row+v) != null)
					return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// Converts col,row on invPage to a flat index. A position past the array end yields -1, and
	/// therefore a first-free search.
	/// </summary>
	int placeItem(int id, int col, int row, invItem_s inv)
	{
		int inGuiIDX = getInvIdx(id, col, row);
		return placeItem(id, inGuiIDX, inv);
	}
	
	/// <summary>
	/// Places the item at flat index inGuiIDX, or at the nearest valid position after it, stores it
	/// through setInventory, and returns the index used. invPage is moved to the target page while
	/// working, because getInvIdx, validatePlacement and setInventory all read it, and is restored
	/// at the end.
	/// </summary>
	int placeItem(int id, int inGuiIDX, invItem_s item)
	{
		int guiIDX = inGuiIDX;
		int oldPage = invGroups[id].invPage;
		// Mathf.Floor(-1/20f) is -1, which is why the page is clamped to 0.
		invGroups[id].invPage = (int)(Mathf.Floor(guiIDX/20f));//adjust to database guiIDX
		if(invGroups[id].invPage<0)//don't allow negatives, force it to first page
			invGroups[id].invPage=0;
		if(guiIDX == -1)
		{
			// With no index given, pages are scanned from 0, for up to 100 pages, for an unnamed
			// or past-the-end position.
			for (int newPage = 0; newPage < 100; newPage++)
			{
				guiIDX = findFirstFree(id, invGroups[id].invPage);
				if(guiIDX > -1)
					break;
				else
					invGroups[id].invPage++;
			}
		}
		// Example: guiIDX 27 gives page 1, unPos 7, row 1, col 3.
		invGroups[id].invPage = (int)(Mathf.Floor(guiIDX/20f));//adjust to new page as needed
		int unPos = guiIDX-(invGroups[id].invPage*20);
		int row = (int)(Mathf.Floor(unPos/4f));
		int col = (int)(Mathf.Floor(unPos-(row*4)));
		if(!validatePlacement(id, col, row, item))//cannot place item here
		{
			//search nearest places.
			for (int i=guiIDX+1;i<guiIDX+100;i++)
			{
				// Scans up to 99 following positions, moving across pages as needed. If none fits,
				// guiIDX keeps its first candidate.
				invGroups[id].invPage = (int)(Mathf.Floor(i/20f));
				unPos = (i-(invGroups[id].invPage*20));
				row = (int)(Mathf.Floor(unPos/4f));
				col = (int)(Mathf.Floor(unPos-(row*4)));
				if(validatePlacement(id, col, row, item))
				{
					guiIDX = i;
					break;
				}
			}
		}
		// Lists every covered flat position in row order, anchor first. A 2x2 item at page 0, row
		// 1, col 2 covers 6, 7, 10 and 11.
		if(item.size.x*item.size.y>1)
		{
			item.children = new int[(int)(item.size.x*item.size.y)];
			invItem_s child;
			child.parent = guiIDX;
			child.idx = item.idx;
			child.invName = item.invName;
			int itemIdx = 0;
			for(int j=0;j<item.size.y;j++)
			{
				for(int i=0;i<item.size.x;i++)
				{
					int pos = invGroups[id].invPage*20+(j+row)*4+(i+col);
					item.children[itemIdx] = pos;
					itemIdx++;			
				}
			}
			setInventory(id, col, row, item);
		}
		else
		{
			setInventory(id, col, row, item);
		}
		invGroups[id].invPage = oldPage;
		return guiIDX;
	}
	
	/// <summary>
	/// COH twin of validatePlacement, checked on cohPage.
	/// </summary>
	private bool validateCOHPlacement(int id, int col, int row, invItem_s item)
	{
		if(col+item.size.x > 4)
			return false;
		if(row+item.size.y > 5)
			return false;
		if(getCOH(id, col, row).idx == item.idx)
			return true;
		for(int v=0;v<item.size.y;v++)
		{
			for(int h=0;h<item.size.x;h++)
			{
				if(getCOHName(id, col+h, row+v) != null)
					return false;
			}
		}
		return true;
	}
	
	int placeCOHItem(int id, int col, int row, invItem_s inv)
	{
		int inGuiIDX = getCOHIdx(id, col, row);
		return placeCOHItem(id, inGuiIDX, inv);
	}
	
	/// <summary>
	/// COH twin of placeItem. cohPage is moved and restored in the same way.
	/// </summary>
	int placeCOHItem(int id, int inGuiIDX, invItem_s item)
	{
		int guiIDX = inGuiIDX;
		int oldPage = invGroups[id].cohPage;
		invGroups[id].cohPage = (int)(Mathf.Floor(guiIDX/20f));//adjust to database guiIDX
		if(invGroups[id].cohPage<0)//don't allow negatives, force it to first page
			invGroups[id].cohPage=0;
		if(guiIDX == -1)
		{
			for (int newPage = 0; newPage < 100; newPage++)
			{
				guiIDX = findFirstFreeCOH(id, invGroups[id].cohPage);
				if(guiIDX > -1)
					break;
				else
					invGroups[id].cohPage++;
			}
		}
		invGroups[id].cohPage = (int)(Mathf.Floor(guiIDX/20f));//adjust to new page as needed
		int unPos = guiIDX-(invGroups[id].cohPage*20);
		int row = (int)(Mathf.Floor(unPos/4f));
		int col = (int)(Mathf.Floor(unPos-(row*4)));
		if(!validateCOHPlacement(id, col, row, item))//cannot place item here
		{
			//search nearest places.
			for (int i=guiIDX+1;i<guiIDX+100;i++)
			{
				invGroups[id].cohPage = (int)(Mathf.Floor(i/20f));
				unPos = (i-(invGroups[id].cohPage*20));
				row = (int)(Mathf.Floor(unPos/4f));
				col = (int)(Mathf.Floor(unPos-(row*4)));
				if(validateCOHPlacement(id, col, row, item))
				{
					guiIDX = i;
					break;
				}
			}
		}
		if(item.size.x*item.size.y>1)
		{
			item.children = new int[(int)(item.size.x*item.size.y)];
			invItem_s child;
			child.parent = guiIDX;
			child.idx = item.idx;
			child.invName = item.invName;
			int itemIdx = 0;
			for(int j=0;j<item.size.y;j++)
			{
				for(int i=0;i<item.size.x;i++)
				{
					int pos = invGroups[id].cohPage*20+(j+row)*4+(i+col);
					item.children[itemIdx] = pos;
					itemIdx++;			
				}
			}
			setCOH(id, col, row, item);
		}
		else
		{
			setCOH(id, col, row, item);
		}
		invGroups[id].cohPage = oldPage;
		return guiIDX;
	}
	
	/// <summary>
	/// COH twin of createInventory, without the equipped test. It returns true when an entry was
	/// placed and does not report the position.
	/// </summary>
	private bool createCOH(int id, int i)
	{
		if(!IsCOHLoaded(invGroups[id].idx,i))
		{
			StringBuilder outStr = new StringBuilder(1024);
			getCoHPrefabByRow(invGroups[id].idx, i, outStr);
			string prefab = outStr.ToString();

			if(prefab.Length > 0)
			{
				prefab = "inventory/" + prefab;
				invItem_s newInvItem = new invItem_s();
				newInvItem.invName = prefab;
				newInvItem.qty = getCOHQty(invGroups[id].idx, i);
				newInvItem.idx = i;
				newInvItem.item = null;
				newInvItem.useable = IsCOHUseable(invGroups[id].idx, i);
				newInvItem.children = null;
				newInvItem.parent = -1;
				newInvItem.size = getItemSize(prefab);
				
				//Check if there are any attributes
				int attrs = getCOHAttrCount(invGroups[id].idx, i);
				newInvItem.isMagic = false;
				newInvItem.invAttrs = "";
				//initialize
				if(attrs > 0)
				{
					newInvItem.attrTypes = new int[attrs];
					newInvItem.attrVal = new int[attrs];
				}

				for(int j=0; j<attrs; j++)
				{
					int attrIdx = getCOHAttr(invGroups[id].idx, i, j);
					if(attrIdx > 0)
					{
						newInvItem.attrTypes[j] = getCOHAttr(invGroups[id].idx, i, j);
						newInvItem.attrVal[j] = getCOHAttrVal(invGroups[id].idx, i, j);
						newInvItem.isMagic = true;
						newInvItem.invAttrs += getInvAttrString((KE_ITEM_ATTR_TYPE_ID)newInvItem.attrTypes[j])+" +" + newInvItem.attrVal[j] + "|";
					}
				}
	
				int invGuiIdx = getCOHGuiIdx(invGroups[id].idx, i);
				placeCOHItem(id, invGuiIdx, newInvItem);
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Compares pieceName with armour model names after removing the (Clone) suffix that
	/// Instantiate adds. Returns the slot index, or -1.
	/// </summary>
	public int findArmourMouseOver(int id, string pieceName)
	{
		for(int i=0;i<invGroups[id].armourItems.Length;i++)
		{
			if(invGroups[id].armourItems[i].item != null && pieceName.Equals(invGroups[id].armourItems[i].item.name.Replace("(Clone)", "")))
			{
				return i;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Moves the inventory item at col,row into an armour slot. If a slot's model has the same
	/// name, the two trade places: the slot's item goes back to the grid and is shown, and the grid
	/// item is parked at y = -1500 with its renderer hidden. Otherwise the item goes into the first
	/// empty slot. equipInv is called for the newly slotted row.
	/// </summary>
	private void switchArmourNInv(int id, int col, int row)
	{
		bool swapped = false;
		invItem_s cur = getInventory(id, (int)col, (int)row);
		for(int j=0;j<invGroups[id].armourItems.Length;j++)
		{
			if(invGroups[id].armourItems[j].item != null && invGroups[id].armourItems[j].item.name.Equals(cur.item.name))
			{
				string name = invGroups[id].armourItems[j].invName;
				cur.item.transform.position = new Vector3(0, -1500, 0);
				clearInventory(id, col, row);

				// The returned position can differ from this cell when the slot item does not fit
				// here, which is why later lines read col and row from the stored entry.
				int pos = placeItem(id, (int)col, (int)row, invGroups[id].armourItems[j]);
				MeshRenderer rend = (MeshRenderer)invGroups[id].armourItems[j].item.GetComponentInChildren(typeof(MeshRenderer));
				rend.enabled = true;
				
				invGroups[id].armourItems[j].item.transform.position = getInvPos(name, (int)invGroups[id].invItems[pos].col, (int)invGroups[id].invItems[pos].row, true);
				invGroups[id].invItems[pos].item.transform.localScale = invGroups[id].invItems[pos].item.transform.localScale*getScale(name);
				
				invGroups[id].armourItems[j] = cur;
				rend = (MeshRenderer)invGroups[id].armourItems[j].item.GetComponentInChildren(typeof(MeshRenderer));
				rend.enabled = false;

				equipInv(invGroups[id].idx, invGroups[id].armourItems[j].idx);
				armour fix = (armour)invGroups[id].armourItems[j].item.gameObject.GetComponent(typeof(armour));
				if(fix != null)
				{
					ks.setArmour(true, id, name.Replace("inventory/", ""), fix.texturePos, false);
					ks.setArmour(true, id, name.Replace("inventory/", ""), fix.texturePos, true);
					ks.setArmour(false, id, name.Replace("inventory/", ""), fix.texturePos, false);
					ks.setArmour(false, id, name.Replace("inventory/", ""), fix.texturePos, true);
				}
				
				swapped = true;
				break;
			}
		}
		if(!swapped)
		{
			for(int j=0;j<invGroups[id].armourItems.Length;j++)
			{
				if(invGroups[id].armourItems[j].item == null)//Empty slot
				{
					string name = cur.invName;
					cur.item.transform.position = new Vector3(0, -1500, 0);
					clearInventory(id, col, row);
					invGroups[id].armourItems[j] = cur;
					equipInv(invGroups[id].idx, invGroups[id].armourItems[j].idx);
					armour fix = (armour)invGroups[id].armourItems[j].item.gameObject.GetComponent(typeof(armour));
					if(fix != null)
					{
						ks.setArmour(true, id, name.Replace("inventory/", ""), fix.texturePos, true);
						ks.setArmour(false, id, name.Replace("inventory/", ""), fix.texturePos, true);
					}
					MeshRenderer rend = (MeshRenderer)invGroups[id].armourItems[j].item.GetComponentInChildren(typeof(MeshRenderer));
					rend.enabled = false;
					return;
				}
			}
		}
	}
	
	private void clearArmourChildren(int id, int idx)
	{
		if(idx > -1 && idx < invGroups[id].armourItems.Length)
		{
			invGroups[id].armourItems[idx].children = null;
		}
	}
	
	/// <summary>
	/// Resets armour slot idx. For a multi-cell piece it clears the inventory cells listed in
	/// children, starting at index 1.
	/// </summary>
	private void clearArmour(int id, int idx)
	{
		if(idx > -1 && idx < invGroups[id].armourItems.Length)
		{
			invGroups[id].armourItems[idx].item = null;
			invGroups[id].armourItems[idx].useable = false;
			invGroups[id].armourItems[idx].qty = 0;
			invGroups[id].armourItems[idx].isMagic = false;
			invGroups[id].armourItems[idx].invAttrs = "";
			invGroups[id].armourItems[idx].invName = null;
				if(invGroups[id].armourItems[idx].children != null)
				{
					for(int i=1;i<invGroups[id].armourItems[idx].children.Length;i++)
					{
						clearInventory(id, invGroups[id].armourItems[idx].children[i]);
					}
				}
				invGroups[id].armourItems[idx].children = null;
				invGroups[id].armourItems[idx].parent = -1;
				invGroups[id].armourItems[idx].size = Vector2.zero;
				invGroups[id].armourItems[idx].col = 0;
				invGroups[id].armourItems[idx].row = 0;
		}
	}
	
	/// <summary>
	/// Moves armour slot i back to the inventory. It unequips the native row, calls ks.setArmour
	/// with texture 0, recreates the grid entry, and builds the model when the window is open on
	/// that page. unEquipInv runs before createInventory, which skips equipped rows. The slot is
	/// cleared last because its idx and invName are read above.
	/// </summary>
	public void unEquipArmour(int id, int i)
	{
		if(i < invGroups[id].armourItems.Length)
		{
			unEquipInv(invGroups[id].idx, invGroups[id].armourItems[i].idx);
			ks.setArmour(true, id, invGroups[id].armourItems[i].invName.Replace("inventory/", ""), 0, false);
			ks.setArmour(false, id, invGroups[id].armourItems[i].invName.Replace("inventory/", ""), 0, false);
			int invPos = createInventory(id, invGroups[id].armourItems[i].idx);
			if(showInv)
			{
				int page = (int)(Mathf.Floor(invPos/20f));
				if(page == invGroups[id].invPage)
				{
					invGroups[id].invItems[invPos].item = createInvObj(invPos, invGroups[id].invItems[invPos].invName, id, invGroups[id].invItems[invPos].idx);
				}
				if(page > 0)
					showNext = true;
			}
			clearArmour(id, i);
		}
	}
	
	/// <summary>
	/// Fills armourItems from equipped rows whose prefab name contains earCuff or Bracer, the same
	/// set loadPaperDoll skips. Models are parked at y = -1500 with renderers hidden and a gray
	/// self-illuminated toon material. It stops after the eleventh piece, because the count is
	/// checked after it is incremented.
	/// </summary>
	private void loadArmour(int id)
	{
		int armourCount = 0;
		for(int i=0;i<getInvSize(invGroups[id].idx);i++)
		{
			if(IsEquipped(invGroups[id].idx, i))
			{
				StringBuilder outStr = new StringBuilder(1024);
				getPrefabByRow(invGroups[id].idx, i, outStr);
				string prefab = outStr.ToString();	
				
				string prefabTemp = prefab;
				if(prefabTemp.Length > 0)
				{
					if(prefabTemp.IndexOf("earCuff") == -1 && prefabTemp.IndexOf("Bracer") == -1)
						continue;
					
					prefabTemp = "inventory/" + prefabTemp;
					GameObject model = (GameObject)Instantiate(LoadResource(prefabTemp));
					model.transform.position = new Vector3(0, -1500, 0);
					MeshRenderer mRend;
					mRend = (MeshRenderer)model.GetComponentInChildren(typeof(MeshRenderer));
					mRend.enabled = false;
					mRend.material.shader = Shader.Find("Toon/Inventory/Basic SelfIlluminated");
					mRend.material.color = Color.gray;
					mRend.material.SetTexture("_ToonShade", tt.toonCube);
					invGroups[id].armourItems[armourCount].item = model;
					invGroups[id].armourItems[armourCount].useable = IsUseable(invGroups[id].idx, i);
					invGroups[id].armourItems[armourCount].qty = getInvQty(invGroups[id].idx, i);
					invGroups[id].armourItems[armourCount].idx = i;
					invGroups[id].armourItems[armourCount].invName = prefabTemp;
					invGroups[id].armourItems[armourCount].children = null;
					invGroups[id].armourItems[armourCount].parent = -1;
					invGroups[id].armourItems[armourCount].size = getItemSize(prefabTemp);
					
					//Check if there are any attributes
					int attrs = getInvAttrCount(invGroups[id].idx, i);
					invGroups[id].armourItems[armourCount].isMagic = false;
					invGroups[id].armourItems[armourCount].invAttrs = "";
					//initialize
					if(attrs > 0)
					{
						invGroups[id].armourItems[armourCount].attrTypes = new int[attrs];
						invGroups[id].armourItems[armourCount].attrVal = new int[attrs];
					}
	
					for(int j=0; j<attrs; j++)
					{
						int attrIdx = getInvAttr(invGroups[id].idx, i, j);
						
						if(attrIdx > 0)
						{
							invGroups[id].armourItems[armourCount].attrTypes[j] = getInvAttr(invGroups[id].idx, i, j);
							invGroups[id].armourItems[armourCount].attrVal[j] = getInvAttrVal(invGroups[id].idx, i, j);
							invGroups[id].armourItems[armourCount].isMagic = true;
							invGroups[id].armourItems[armourCount].invAttrs += getInvAttrString((KE_ITEM_ATTR_TYPE_ID)getInvAttr(invGroups[id].idx, i, j))+" +" + getInvAttrVal(invGroups[id].idx, i, j) + "|";
						}
					}
	
					Vector4[] colourData = new Vector4[3];
					if(HasColour(invGroups[id].idx, i))
					{
						GCHandle handle = GCHandle.Alloc(colourData, GCHandleType.Pinned);
							try {
								GetColours(invGroups[id].idx, i, handle.AddrOfPinnedObject());
							}
							finally {
								handle.Free();
								}

							armour a = (armour)model.gameObject.GetComponent(typeof(armour));
							if(a != null)
							{
								a.texturePos = (int)(colourData[0].x * 255);
							}
					}
					armourCount++;
					model.layer = 10;
					if(armourCount > 10)
						break;
				}
			}
		}
	}
	
	/// <summary>
	/// Shows or hides every paper doll model at once.
	/// </summary>
	public void setPaperDollItems(int id, bool inBool)
	{
		for(int i=0;i<invGroups[id].pdollItems.Length;i++)
		{
			if(invGroups[id].pdollItems[i].item != null)
				invGroups[id].pdollItems[i].item.SetActiveRecursively(inBool);
		}
	}
	
	/// <summary>
	/// Trades the inventory item at col,row with the paper doll slot whose model has the same name.
	/// The grid item moves to slot j's doll position, computed as in loadPaperDoll. The slot's old
	/// item is placed back in the grid, and the new slot row is equipped natively. Nothing happens
	/// when no slot name matches.
	/// </summary>
	private void switchPDollNInv(int id, int col, int row)
	{
		invItem_s cur = getInventory(id, (int)col, (int)row);
		for(int j=0; j<invGroups[id].pdollItems.Length; j++)
		{
			if(invGroups[id].pdollItems[j].item != null && invGroups[id].pdollItems[j].item.name.Equals(cur.item.name))
			{
				string name = invGroups[id].pdollItems[j].invName;
				Vector3 v = getInvPos(name, 0, 0, false);
				v.y = v.y - 4000.18f;
				if(j==0 || j == 5)
					v.y = v.y + 0.34f;
				else if(j < 5)
					v.y = v.y - 0.34f*(j-1);
				else
					v.y = v.y - 0.34f*(j-6);
				if(j < 5)
					v.x = -0.55f;
				else
					v.x = 0.55f;
				
				cur.item.transform.position = v;
				
				clearInventory(id, col, row);
				int pPos = placeItem(id, col, row, invGroups[id].pdollItems[j]);
				invGroups[id].pdollItems[j].item.transform.position = getInvPos(name, (int)invGroups[id].invItems[pPos].col, (int)invGroups[id].invItems[pPos].row, true);
				invGroups[id].invItems[pPos].item.transform.localScale = invGroups[id].invItems[pPos].item.transform.localScale*getScale(name);
			
				invGroups[id].pdollItems[j] = cur;
				equipInv(invGroups[id].idx, invGroups[id].pdollItems[j].idx);

				break;
			}
				
		}
	}
	
	/// <summary>
	/// Builds pdollItems from equipped rows other than earCuff and Bracer pieces, then calls
	/// loadArmour for those pieces. The character's surface colours are read once, so matching
	/// pieces can take them in place of their stored colours.
	/// </summary>
	public void loadPaperDoll(int id)
	{
		int pdollCount = 0;
		// Without a ColourEngine, the surface data stays null and the override loops below run
		// zero times.
		ColourEngine tempCE = (ColourEngine)ks.getCurrentIxlenia(id).GetComponent(typeof(ColourEngine));
		int surfaceColourCount = 0;
		int[] surfaceColourType = null;
		Vector4[] surfaceColours = null;
		if(tempCE)
			tempCE.getSurfaceColours(out surfaceColourCount, out surfaceColourType, out surfaceColours);
		for(int i=0;i<getInvSize(invGroups[id].idx);i++)
		{
			if(IsEquipped(invGroups[id].idx, i))
			{
				StringBuilder outStr = new StringBuilder(1024);
				getPrefabByRow(invGroups[id].idx, i, outStr);
				string prefab = outStr.ToString();	
				
				string prefabTemp = prefab;
				if(prefabTemp.Length > 0)
				{
					//armour pieces are loaded by loadArmour
					if(prefabTemp.IndexOf("earCuff") > -1 || prefabTemp.IndexOf("Bracer") > -1)
						continue;
					
					prefabTemp = "inventory/" + prefabTemp;
					GameObject pdollItem = (GameObject)Instantiate(LoadResource(prefabTemp));
					// Doll layout: slots 0 to 4 go in a left column at x -0.55 and slots from 5 at
					// x 0.55, each 4000.18 below the prefab's base point. Slots 0 and 5 sit 0.34
					// higher; the others step down 0.34 each. Example: slot 3 gets y = base -
					// 4000.18 - 0.68, and slot 6 gets y = base - 4000.18.
					Vector3 v = getInvPos(prefabTemp, 0, 0, false);
					v.y -= 4000.18f;
					if(pdollCount == 0 || pdollCount ==5)
						v.y = v.y+0.34f;
					else if(pdollCount < 5)
						v.y = v.y-0.34f*(pdollCount-1);
					else
						v.y = v.y-0.34f*(pdollCount-6);
					if(pdollCount < 5)
						v.x = -0.55f;
					else
						v.x = 0.55f;
					pdollItem.transform.position = v;
					invGroups[id].pdollItems[pdollCount].item = pdollItem;
					invGroups[id].pdollItems[pdollCount].useable = IsUseable(invGroups[id].idx, i);
					invGroups[id].pdollItems[pdollCount].qty = getInvQty(invGroups[id].idx, i);
					invGroups[id].pdollItems[pdollCount].idx = i;
					invGroups[id].pdollItems[pdollCount].invName = prefabTemp;
					invGroups[id].pdollItems[pdollCount].children = null;
					invGroups[id].pdollItems[pdollCount].parent = -1;
					invGroups[id].pdollItems[pdollCount].size = getItemSize(prefabTemp);
					
					//Check if there are any attributes
					int attrs = getInvAttrCount(invGroups[id].idx, i);
					invGroups[id].pdollItems[pdollCount].isMagic = false;
					invGroups[id].pdollItems[pdollCount].invAttrs = "";
					//initialize
					if(attrs > 0)
					{
						invGroups[id].pdollItems[pdollCount].attrTypes = new int[attrs];
						invGroups[id].pdollItems[pdollCount].attrVal = new int[attrs];
					}
	
					for(int j=0; j<attrs; j++)
					{
						int attrIdx = getInvAttr(invGroups[id].idx, i, j);
						if(attrIdx > 0)
						{
							invGroups[id].pdollItems[pdollCount].attrTypes[j] = getInvAttr(invGroups[id].idx, i, j);
							invGroups[id].pdollItems[pdollCount].attrVal[j] = getInvAttrVal(invGroups[id].idx, i, j);
							invGroups[id].pdollItems[pdollCount].isMagic = true;
							invGroups[id].pdollItems[pdollCount].invAttrs += getInvAttrString((KE_ITEM_ATTR_TYPE_ID)getInvAttr(invGroups[id].idx, i, j))+" +" + getInvAttrVal(invGroups[id].idx, i, j) + "|";
						}
					}
	
					//20110216 added
					Vector4[] colourData = new Vector4[3];
					if(HasColour(invGroups[id].idx, i))
					{
						GCHandle handle = GCHandle.Alloc(colourData, GCHandleType.Pinned);
							try {
								GetColours(invGroups[id].idx, i, handle.AddrOfPinnedObject());
							}
							finally {
								handle.Free();
								}
							CE_SkinRemove sR = (CE_SkinRemove)pdollItem.GetComponent(typeof(CE_SkinRemove));
							if(sR != null)
							{
								sR.setUseCache(true);
								for(int j=0;j<3;j++)
								{
									sR.clrs[j].r = colourData[j].x;
									sR.clrs[j].g = colourData[j].y;
									sR.clrs[j].b = colourData[j].z;
									sR.clrs[j].a = colourData[j].w;
								}
								//20110324 added surface recolouring for ixlenia.
								int sColourType = tempCE ? tempCE.getSurfaceColour(prefab) : 0;
								// A surface entry whose type matches this prefab overrides the
								// stored colours when its red value, given in 0..255, differs from
								// the stored red in 0..1. Example: 128/255 is about 0.502, which
								// differs from 0.2. The stale cache entry is deleted first, and
								// entries j to j+2 are used, so the array must reach j + 2.
								for(int j=0;surfaceColourType != null && j<surfaceColourType.Length;j++)
								{
									if(surfaceColourType[j] == sColourType)
									{
										if((surfaceColours[j].x)/255.0f != colourData[0].x )
										{
											string key = createInventoryTextCacheName(id, invGroups[id].pdollItems[pdollCount]);
											delFromTextureCache(key);
											for(int k=0;k<3;k++)
											{
												sR.clrs[k].r = (surfaceColours[j+k].x)/255.0f;
												sR.clrs[k].g = (surfaceColours[j+k].y)/255.0f;
												sR.clrs[k].b = (surfaceColours[j+k].z)/255.0f;
												sR.clrs[k].a = (surfaceColours[j+k].w)/255.0f;
											}
										}
										break;
									}
								}
								// The key is rebuilt after any override, so it matches the colours
								// actually applied.
								string newKey = createInventoryTextCacheName(id, invGroups[id].pdollItems[pdollCount]);
								
								sR.setDBSaveName(newKey);
								sR.checkTextureCache();
							}
							else
							{
								CE_weaponItem cW = (CE_weaponItem)pdollItem.GetComponentInChildren(typeof(CE_weaponItem));
								if(cW != null)
								{
									cW.setUseCache(true);
									for(int j=0;j<cW.clrs.Length;j++)
									{
										int pos = j;
										//Only 3 colours from DB and 4 particles.
										if(cW.clrs.Length > 3 && j==2)
											pos = 0;
										else if(cW.clrs.Length > 3 && j==3)
											pos = 2;
										
										cW.clrs[j].r = colourData[pos].x;
										cW.clrs[j].g = colourData[pos].y;
										cW.clrs[j].b = colourData[pos].z;
										cW.clrs[j].a = colourData[pos].w;
									}
									//surface swap support.
									int sColourType = tempCE ? tempCE.getSurfaceColour(prefab) : 0;
									for(int j=0;surfaceColourType != null && j<surfaceColourType.Length;j++)
									{
										if(surfaceColourType[j] == sColourType)
										{
											if((surfaceColours[j].x)/255.0f != colourData[0].x)
											{
												string key = createInventoryTextCacheName(id, invGroups[id].pdollItems[pdollCount]);
												delFromTextureCache(key);
												for(int k=0;k<3;k++)
												{
													cW.clrs[k].r = (surfaceColours[j+k].x)/255.0f;
													cW.clrs[k].g = (surfaceColours[j+k].y)/255.0f;
													cW.clrs[k].b = (surfaceColours[j+k].z)/255.0f;
													cW.clrs[k].a = (surfaceColours[j+k].w)/255.0f;
												}
											}
											break;
										}
										
									}
									
									string newKey = createInventoryTextCacheName(id, invGroups[id].pdollItems[pdollCount]);
									cW.setDBSaveName(newKey);
									cW.checkTextureCache();
								}
							}
					}
					pdollCount++;
					pdollItem.layer = 10;
					// The count is checked after it is incremented, so at most eleven doll slots
					// are filled.
					if(pdollCount > 10)
						break;
				}
			}
		}
		loadArmour(id);
	}
	
	public GameObject getPDollItem(int id, int i)
	{
		if(i < invGroups[id].pdollItems.Length)
			return invGroups[id].pdollItems[i].item;
		return null;
	}
	
	/// <summary>
	/// Sets printInvAttrs before calling doMagicPopup, which reads it through invStats.
	/// doArmourPopup does the same for armour slots.
	/// </summary>
	public void doPDollMagicPopup(int id, int i, Rect rPos)
	{
		if(i < invGroups[id].pdollItems.Length)
		{
			printInvAttrs = invGroups[id].pdollItems[i].invAttrs;
			doMagicPopup(invGroups[id].pdollItems[i], rPos);
		}
	}
	public void doArmourPopup(int id, int i, Rect rPos)
	{
		if(i < invGroups[id].armourItems.Length)
		{
			printInvAttrs = invGroups[id].armourItems[i].invAttrs;
			doMagicPopup(invGroups[id].armourItems[i], rPos);
		}
	}
	/// <summary>
	/// Returns the direct child named weapon of the first doll piece that has one, or null.
	/// </summary>
	public GameObject getPDollWeapon(int id)
	{
		if(invGroups[id].pdollItems==null)
			return null;
		for(int i=0;i<invGroups[id].pdollItems.Length;i++)
		{
			if(invGroups[id].pdollItems[i].item==null)
				continue;
			Transform t = invGroups[id].pdollItems[i].item.transform.Find("weapon");
			if(t)
			{
				return t.gameObject;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Fills group 0 with fixed prefabs for indices count-9 to count-1, where count is the number
	/// of layout records. The index picks the name, and indices 8 to 15 are marked unusable. Models
	/// are laid out four per row and wrap back to row 0 after row 4. Entries get only a model and a
	/// useable flag, with no name or quantity.
	/// </summary>
	private void LoadTestInventory()
	{
		int c = 0;
		int r = 0;
		int count = invPos.Length;
		for(int i=count-9;i<count;i++)
		{
			string name = "";
			bool useable = true;
			switch(i)
			{
				case 0: 
					name = "inventory/apple";
					break;
				case 1: 
					name = "inventory/hpotion";
					break;
				case 2: 
					name = "inventory/krabbios";
					break;
				case 3: 
					name = "inventory/krajules";
					break;
				case 4: 
					name = "inventory/mpotion";
					break;
				case 5: 
					name = "inventory/spotion";
					break;
				case 6:
					name = "inventory/wine";
					break;
				case 7:
					name = "inventory/juice";
					break;
				case 8:
					name = "inventory/beastrealm";
					break;
				case 9:
					name = "inventory/contrivance";
					break;
				case 10:
					name = "inventory/darkness";
					break;
				case 11:
					name = "inventory/dreams";
					break;
				case 12:
					name = "inventory/light";
					break;
				case 13:
					name = "inventory/solar";
					break;
				case 14:
					name = "inventory/ixleniaworld";
					break;
				case 15:
					name = "inventory/landofdead";
					break;
				case 16:
					name = "inventory/dorbera_a0";
					break;
				case 17:
					name = "inventory/dorbera_b0";
					break;
				case 18:
					name = "inventory/dorbera_c0";
					break;
				case 19:
					name = "inventory/dorbera_g0";
					break;
				case 20:
					name = "inventory/dorbera_h0";
					break;
				case 21:
					name = "inventory/dorbera_j0";
					break;
				case 22:
					name = "inventory/dorbera_l0";
					break;
				case 23:
					name = "inventory/dorbera_u0";
					break;
				case 24:
					name = "inventory/teella_a0";
					break;
				case 25:
					name = "inventory/teella_b0";
					break;
				case 26:
					name = "inventory/teella_c0";
					break;
				case 27:
					name = "inventory/teella_g0";
					break;
				case 28:
					name = "inventory/teella_h0";
					break;
				case 29:
					name = "inventory/teella_j0";
					break;
				case 30:
					name = "inventory/teella_l0";
					break;
				case 31:
					name = "inventory/teella_n0";
					break;
				case 32:
					name = "inventory/teella_u0";
					break;
				case 33:
					name = "inventory/teella_prysyllia";
					break;
				case 34:
					name = "inventory/dorbera_krucifear";
					break;
				case 35:
					name = "inventory/add_def";
					break;
				case 36:
					name = "inventory/add_dex";
					break;
				case 37:
					name = "inventory/add_dmg";
					break;
				case 38:
					name = "inventory/add_health";
					break;
				case 39:
					name = "inventory/add_mana";
					break;
				case 40:
					name = "inventory/add_speed";
					break;
				case 41:
					name = "inventory/add_stam";
					break;
				case 42:
					name = "inventory/add_strength";
					break;
				case 43:
					name = "inventory/train_wep";
					break;
				case 44:
					name = "inventory/train_wep_def";
					break;
				case 45:
					name = "inventory/bone";
					break;
					
				case 90:
					name = "inventory/krei_weapon";
					break;
				case 91:
					name = "inventory/krei_a0";
					break;
				case 92:
					name = "inventory/krei_b0";
					break;
				case 93:
					name = "inventory/krei_g0";
					break;
				case 94:
					name = "inventory/krei_h0";
					break;
				case 95:
					name = "inventory/krei_j0";
					break;
				case 96:
					name = "inventory/krei_l0";
					break;
				case 97:
					name = "inventory/krei_n0";
					break;
				case 98:
					name = "inventory/krei_u0";
					break;
			}
			if(i>7 && i<16)
				useable = false;
			GameObject item = (GameObject)Instantiate(LoadResource(name));
			item.transform.position = getInvPos(name, c, r, true);
			addInventory (0, item, useable);
			c+=1;
			if(c>3)
			{
				c = 0;
				r+=1;
			}
			//20101213 added for camera.
			item.layer = 10;
			if(r>4)
			{
				r = 0;
				c = 0;
			}
		}
		count = 8;
	}
	
	//20110201/02/08/09 added
	//WARNING position is based on invGroups[id].invPage 0.
	public Vector3 getInvPos(string name, int X, int Y, bool useScale)
	{
		
		// Looks up name without regard to case and offsets its base position by 0.35 per column to
		// the right and per row downward. With useScale, sizeOffset is added in the same units.
		// Example: base (1, 2, 0), column 2, row 1 and sizeOffset (0.5, 0) give x 1.875, y 1.65.
		// Unknown names give Vector3.zero.
		for(int i=0;i<invPos.Length;i++)
		{//0.35 added due to accomodation problems moving model.
			if(invPos[i].name.ToLower().Equals(name.ToLower()))
			{
				Vector3 tmpPos = invPos[i].pos;
				if(useScale)
				{
					tmpPos.x += 0.35f*X + 0.35f*invPos[i].sizeOffset.x;
					tmpPos.y -= 0.35f*Y + 0.35f*invPos[i].sizeOffset.y;
				}
				else
				{
					tmpPos.x += 0.35f*X;
					tmpPos.y -= 0.35f*Y;
				}
				return tmpPos;
			}
		}	
		return Vector3.zero;
	}
	//20110203/8 added
	private float getScale(string name)
	{
		// Unknown names get a scale of 1, leaving the model unchanged.
		for(int i=0;i<invPos.Length;i++)
		{
			if(invPos[i].name.ToLower().Equals(name.ToLower()))
				return invPos[i].scale;
		}
		return 1.0f;
	}
	private Vector2 getItemSize(string name)
	{
		// Unknown names give a zero size. Placement then stores a single cell, and
		// validatePlacement's cell loop checks nothing.
		for(int i=0;i<invPos.Length;i++)
		{
			if(invPos[i].name.ToLower().Equals(name.ToLower()))
				return invPos[i].size;
		}
		return Vector2.zero;
	}
	
	//20110201 added
	//get Drag 'n Drop positional offset
	//which needs to be 0,0 in upper left of InventoryBG
	private Vector2 getDragNDropPos(string name)
	{
		for(int i=0;i<invPos.Length;i++)
		{
			if(invPos[i].name.ToLower().Equals(name.ToLower()))
				return invPos[i].dragPos;
		}
		return Vector2.zero;
	}
	
	private Vector2 getDragNDropOffset(string name)
	{
		for(int i=0;i<invPos.Length;i++)
		{
			if(invPos[i].name.ToLower().Equals(name.ToLower()))
				return invPos[i].dragOffset;
		}
		return Vector2.zero;
	}
	
	//20110206 added
	void OnPreRender(){
		// Unity calls this for a camera that has this script attached. Ambient light is forced to
		// white for that camera's render and restored in OnPostRender, so grid models look the
		// same whatever the scene lighting.
		alight = RenderSettings.ambientLight;
		RenderSettings.ambientLight = Color.white;
	}
	
	void OnPostRender(){
		RenderSettings.ambientLight = alight;
	}
	
	//20110210 added
	public bool useSlotItem(int id, string iconName, bool useFullName)
	{
		// Consumes one unit of the first inventory entry that matches iconName. With useFullName
		// the names must be equal ignoring case; otherwise the icon name only has to contain the
		// entry name, so inventory/hpotion2 matches inventory/hpotion. The native row is told
		// first, then the cached count drops by one, and the entry is deleted at zero. Returns
		// false when nothing matches or the first match has qty 0.
		string iconItemName = "inventory/"+iconName.ToLower();
		for(int i=0;i<invGroups[id].invItems.Length;i++)
		{
			if(invGroups[id].invItems[i].invName == null || invGroups[id].invItems[i].invName.Length==0)
				continue; //skip the empty spots
			
			bool match = false; //use to find match inside if
			if(useFullName)
			{
				if(iconItemName.Equals(invGroups[id].invItems[i].invName.ToLower()))
					match = true;
			}//set match if matched
			else if(iconItemName.IndexOf(invGroups[id].invItems[i].invName.ToLower())>-1)
				match = true;
				
			if(match)
			{
				if(invGroups[id].invItems[i].qty > 0)
				{
					delInv(invGroups[id].idx, invGroups[id].invItems[i].idx, invGroups[id].invItems[i].qty); //remove from DB
					invGroups[id].invItems[i].qty = invGroups[id].invItems[i].qty - 1; //remove from display list
					Slots.updateSlotQty(id, invGroups[id].invItems[i].invName); // update slots with new qty.
					if(invGroups[id].invItems[i].qty == 0)
					{
						delInventory(id, i);
					}
					return true;
				}
				break;
			}
		}
		return false;
	}
	
	//20110210 added
	public int getSlotQty(int id, string iconName, bool useFullName)
	{
		// Uses the same matching as useSlotItem and returns the first match's count, or 0.
		string iconItemName = "inventory/"+iconName.ToLower();
		for(int i=0;i<invGroups[id].invItems.Length;i++)
		{
			if(invGroups[id].invItems[i].invName == null || invGroups[id].invItems[i].invName.Length==0)
				continue; //skip the empty spots
			
			if(useFullName)
			{
				if(iconItemName.Equals(invGroups[id].invItems[i].invName.ToLower()))
					return invGroups[id].invItems[i].qty;
			}
			else if(iconItemName.IndexOf(invGroups[id].invItems[i].invName.ToLower())>-1)
				return invGroups[id].invItems[i].qty;
		}
		
		return 0;
	}

	
	//20110210 added
	//10 webplayer issue
	public void prepSlots(int id)
	{
		// Lets slot code query counts before the window has ever opened. It runs Start if
		// invGroups is still null, and loads native rows without showing a page.
		if(invGroups == null)
			Start();
		if(!invLoaded[id])
		{
			loadInventory(id);
			invLoaded[id] = true;
		}
	}
	
	//20110215/16 added
	private string addOnClrs(GameObject go)
	{
		 // Concatenates each colour channel as an integer 0..255 with no separators. Skins
		 // contribute three colours and weapons all their slots; any other object gives an empty
		 // string. Example: (1, 0, 0.5, 1) adds 2550127255.
		 if(go==null)
		 	return "";
			string strClrs = "";
			CE_SkinRemove sR = (CE_SkinRemove)go.GetComponent(typeof(CE_SkinRemove));
			if(sR != null)
			{
				for(int j=0;j<3;j++)
				{
					strClrs += (int)(sR.clrs[j].r*255);
					strClrs += (int)(sR.clrs[j].g*255);
					strClrs += (int)(sR.clrs[j].b*255);
					strClrs += (int)(sR.clrs[j].a*255);
				}
			}
			else
			{
				CE_weaponItem cW = (CE_weaponItem)go.GetComponentInChildren(typeof(CE_weaponItem));
				if(cW != null)
				{
					for(int j=0;j<cW.clrs.Length;j++)
					{
						strClrs += (int)(cW.clrs[j].r*255);
						strClrs += (int)(cW.clrs[j].g*255);
						strClrs += (int)(cW.clrs[j].b*255);
						strClrs += (int)(cW.clrs[j].a*255);
					}
				}
			}
			return strClrs;
	}
	private string addOnAttr(invItem_s inv)
	{
		// Builds the attribute part of a cache key: the name after the first slash, then 1 or 0
		// for magic, then each type and value. Example: inventory/sword, magic, with type 11 and
		// value 3, gives sword1113.
		string[] parse = inv.invName.Split('/');
		string name = parse[0];
		if(parse.Length>1)
			name = parse[1];
		if(inv.isMagic)
			name+= 1;
		else
			name+= 0;
		if(inv.attrTypes != null)
		{
			for(int j=0;j<inv.attrTypes.Length;j++)
			{
				name += inv.attrTypes[j];
				name += inv.attrVal[j];
			}
		}
		return name;
	}
	//20110209 added
	private string createInventoryTextCacheName(int id, invItem_s inv)
	{
		// The key is mtype, an underscore, DBID, an underscore, the colours, then the attributes.
		// createCOHTextCacheName inserts COH after the second underscore, so the two grids never
		// share a key.
		string name = invGroups[id].mtype + "_" + invGroups[id].DBID + "_" + addOnClrs(inv.item)+addOnAttr(inv);
		return name;
	}
	private string createCOHTextCacheName(int id, invItem_s inv)
	{
		string name = invGroups[id].mtype + "_" + invGroups[id].DBID + "_COH" + addOnClrs(inv.item)+addOnAttr(inv);
		return name;
	}
	
	public void pickAttrs(pickup p)
	{
		// Rolls a world pickup's extras. Half the time it gets one random attribute plus random
		// colours or an armour texture. Of the rest, half get only colours or a texture, and the
		// last quarter get nothing. The attribute goes into slot 1 of two-element arrays.
		if(p != null && ks != null)
		{
			if(p.canHaveAttrs)
			{	
				if(Random.value < 0.5f)
				{
					// Random.value includes 1.0, so 19 times the value can reach 19, which is
					// clamped to 18. A 0 becomes 1, so NONE is never picked. Example: a value of
					// 0.3 gives 5, KE_ITEM_ATTR_PASSIVE_WEAR_ARMOUR.
					int maxAttr = (int)((int)KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_TYPE_MAX*Random.value);
					if(maxAttr>=(int)KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_TYPE_MAX)
					{
						maxAttr = (int)KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_TYPE_MAX-1;
					}
					else if(maxAttr==0)
						maxAttr = 1;
					p.attrTypes = new int[2];
					p.attrVal = new int[2];
					p.attrTypes[1] = maxAttr;
					// The value ranges from 1 to level + 1. Level 10 with 0.42 gives 5.
					p.attrVal[1] = (int)(ks.getLevel(0)*Random.value)+1;
					
					p.invAttrs = getInvAttrString((KE_ITEM_ATTR_TYPE_ID)maxAttr)+" +" + p.attrVal[1] + "|";
					
					CE_SkinRemove rm = (CE_SkinRemove)p.gameObject.GetComponent(typeof(CE_SkinRemove));
					if(rm != null)
					{
						for(int k=0;k<3;k++)
						{
							rm.clrs[k].r = Random.value;
							rm.clrs[k].g = Random.value;
							rm.clrs[k].b = Random.value;
							rm.clrs[k].a = 1.0f;
						}
					}
					else
					{
						CE_weaponItem wrm = (CE_weaponItem)p.gameObject.GetComponentInChildren(typeof(CE_weaponItem));
						if(wrm != null)
						{
							
							for(int k=0;k<wrm.clrs.Length;k++)
							{
								wrm.clrs[k].r = Random.value;
								wrm.clrs[k].g = Random.value;
								wrm.clrs[k].b = Random.value;
								wrm.clrs[k].a = 1.0f;
							}
						}
						else
						{
							armour arm = (armour)p.gameObject.GetComponent(typeof(armour));
							if(arm != null)
							{
								// The texture index is clamped in the same way, because
								// Random.value can be 1.
								maxAttr = (int)(arm.textures.Length*Random.value);
								if(maxAttr>=arm.textures.Length)
								{
									maxAttr = arm.textures.Length-1;
								}
								arm.texturePos = maxAttr;
							}						
						}
					}
				}
				else if(Random.value < 0.5f)
				{
					CE_SkinRemove rm = (CE_SkinRemove)p.gameObject.GetComponent(typeof(CE_SkinRemove));
					if(rm != null)
					{
						for(int k=0;k<3;k++)
						{
							rm.clrs[k].r = Random.value;
							rm.clrs[k].g = Random.value;
							rm.clrs[k].b = Random.value;
							rm.clrs[k].a = 1.0f;
						}
					}
					else
					{
						CE_weaponItem wrm = (CE_weaponItem)p.gameObject.GetComponentInChildren(typeof(CE_weaponItem));
						if(wrm != null)
						{
							
							for(int k=0;k<wrm.clrs.Length;k++)
							{
								wrm.clrs[k].r = Random.value;
								wrm.clrs[k].g = Random.value;
								wrm.clrs[k].b = Random.value;
								wrm.clrs[k].a = 1.0f;
							}
						}
						else
						{
							armour arm = (armour)p.gameObject.GetComponent(typeof(armour));
							if(arm != null)
							{
								int texPos = (int)(arm.textures.Length*Random.value);
								if(texPos>=arm.textures.Length)
								{
									texPos = arm.textures.Length-1;
								}
								arm.texturePos = texPos;
							}
						}
					}
				}
			}
		}
	}
	//copy of above function
	public void pickBossAttrs(pickup p)
	{
		// Always rolls an attribute with a value of 100 to 150, plus random colours or an armour
		// texture.
		if(p != null && ks != null)
		{
			if(p.canHaveAttrs)
			{	
					int maxAttr = (int)((int)KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_TYPE_MAX*Random.value);
					if(maxAttr>=(int)KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_TYPE_MAX)
					{
						maxAttr = (int)KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_TYPE_MAX-1;
					}
					else if(maxAttr==0)
						maxAttr = 1;
					p.attrTypes = new int[2];
					p.attrVal = new int[2];
					p.attrTypes[1] = maxAttr;
					p.attrVal[1] = (int)(50*Random.value)+100;
    				p.invAttrs = getInvAttrString((KE_ITEM_ATTR_TYPE_ID)maxAttr)+" +" + p.attrVal[1] + "|";

					CE_SkinRemove rm = (CE_SkinRemove)p.gameObject.GetComponent(typeof(CE_SkinRemove));
					if(rm != null)
					{
						for(int k=0;k<3;k++)
						{
							rm.clrs[k].r = Random.value;
							rm.clrs[k].g = Random.value;
							rm.clrs[k].b = Random.value;
							rm.clrs[k].a = 1.0f;
						}
					}
					else
					{
						CE_weaponItem wrm = (CE_weaponItem)p.gameObject.GetComponentInChildren(typeof(CE_weaponItem));
						if(wrm != null)
						{
							
							for(int k=0;k<wrm.clrs.Length;k++)
							{
								wrm.clrs[k].r = Random.value;
								wrm.clrs[k].g = Random.value;
								wrm.clrs[k].b = Random.value;
								wrm.clrs[k].a = 1.0f;
							}
						}
						else
						{
							armour arm = (armour)p.gameObject.GetComponent(typeof(armour));
							if(arm != null)
							{
								maxAttr = (int)(arm.textures.Length*Random.value);
								if(maxAttr>=arm.textures.Length)
								{
									maxAttr = arm.textures.Length-1;
								}
								arm.texturePos = maxAttr;
							}						
						}
					}
			}
		}
	}
	//copy of above function
	public void pickBattleZoneAttrs(pickup p)
	{
		// Always rolls an attribute valued 0 to 25 above the first character's level. Example:
		// level 12 with 0.6 gives 27.
		if(p != null && ks != null)
		{
			if(p.canHaveAttrs)
			{
					int maxAttr = (int)((int)KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_TYPE_MAX*Random.value);
					if(maxAttr>=(int)KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_TYPE_MAX)
					{
						maxAttr = (int)KE_ITEM_ATTR_TYPE_ID.KE_ITEM_ATTR_TYPE_MAX-1;
					}
					else if(maxAttr==0)
						maxAttr = 1;
					p.attrTypes = new int[2];
					p.attrVal = new int[2];
					p.attrTypes[1] = maxAttr;
					p.attrVal[1] = (int)(25*Random.value)+(int)ks.getLevel(0);
    				p.invAttrs = getInvAttrString((KE_ITEM_ATTR_TYPE_ID)maxAttr)+" +" + p.attrVal[1] + "|";

					CE_SkinRemove rm = (CE_SkinRemove)p.gameObject.GetComponent(typeof(CE_SkinRemove));
					if(rm != null)
					{
						for(int k=0;k<3;k++)
						{
							rm.clrs[k].r = Random.value;
							rm.clrs[k].g = Random.value;
							rm.clrs[k].b = Random.value;
							rm.clrs[k].a = 1.0f;
						}
					}
					else
					{
						CE_weaponItem wrm = (CE_weaponItem)p.gameObject.GetComponentInChildren(typeof(CE_weaponItem));
						if(wrm != null)
						{
							
							for(int k=0;k<wrm.clrs.Length;k++)
							{
								wrm.clrs[k].r = Random.value;
								wrm.clrs[k].g = Random.value;
								wrm.clrs[k].b = Random.value;
								wrm.clrs[k].a = 1.0f;
							}
						}
						else
						{
							armour arm = (armour)p.gameObject.GetComponent(typeof(armour));
							if(arm != null)
							{
								maxAttr = (int)(arm.textures.Length*Random.value);
								if(maxAttr>=arm.textures.Length)
								{
									maxAttr = arm.textures.Length-1;
								}
								arm.texturePos = maxAttr;
							}						
						}
					}
			}
		}
	}
	
	//20110329 added
	//for both weapon items and pickup items.
	private void dropInventory(int id, invItem_s inv)
	{
		// Throws userQty units of inv into the world. The world prefab named after the slash
		// spawns one unit ahead of and one unit above character id, facing its way, and is pushed
		// forward with 200 times its mass. It carries the quantity, the attributes, and the grid
		// model's colours or armour texture. The grid cell that is updated is dragNdropHPos, not
		// inv's own col,row.
		string[] parse = inv.invName.Split('/');
		GameObject actor = (GameObject)ks.LoadResource("worldinventory", parse[1], typeof(GameObject));
		if(actor)
		{
			//Force
			Vector3 vF = ks.getCurrentIxlenia(id).transform.TransformDirection(Vector3.forward);
			
			//Position
			Vector3 vP = ks.getCurrentIxlenia(id).transform.position + vF + ks.getCurrentIxlenia(id).transform.TransformDirection(Vector3.up);
			GameObject obj = (GameObject)Instantiate(actor, vP, ks.getCurrentIxlenia(id).transform.rotation);
			
			Rigidbody rB = ((Rigidbody)obj.GetComponent(typeof(Rigidbody)));
			if(rB)
			{
				rB.AddForceAtPosition(vF*(200.0f*rB.mass), vP);
			}
			pickup piu = (pickup)obj.GetComponentInChildren(typeof(pickup));
			if(piu)
			{
				//needed for texture caching/ saving!
				piu.qty = userQty;
				// Attributes are copied only for magic items that have arrays. The copies are new
				// arrays, so the pickup does not share the entry's arrays.
				if(inv.isMagic && inv.attrTypes != null)
				{
					piu.invAttrs = inv.invAttrs;
					piu.attrTypes = new int[inv.attrTypes.Length];
					piu.attrVal = new int[inv.attrTypes.Length];
					for(int k=0;k<inv.attrTypes.Length;k++)
					{
						piu.attrTypes[k] = inv.attrTypes[k];
						piu.attrVal[k] = inv.attrVal[k];
					}
				}
			}
			
			CE_SkinRemove srm = (CE_SkinRemove)inv.item.GetComponent(typeof(CE_SkinRemove));
			if(srm != null){
				CE_SkinRemove srmO = (CE_SkinRemove)obj.GetComponent(typeof(CE_SkinRemove));
				for(int i=0;i<3;i++)
				{
					srmO.clrs[i].r = srm.clrs[i].r;
					srmO.clrs[i].g = srm.clrs[i].g;
					srmO.clrs[i].b = srm.clrs[i].b;
					srmO.clrs[i].a = srm.clrs[i].a;
				}
			}
			else
			{
				CE_weaponItem wOld = (CE_weaponItem)inv.item.GetComponentInChildren(typeof(CE_weaponItem));
				if(wOld != null){
					CE_weaponItem wNew = (CE_weaponItem)obj.GetComponentInChildren(typeof(CE_weaponItem));
					for(int i=0;i<wOld.clrs.Length;i++)
					{
						wNew.clrs[i].r = wOld.clrs[i].r;
						wNew.clrs[i].g = wOld.clrs[i].g;
						wNew.clrs[i].b = wOld.clrs[i].b;
						wNew.clrs[i].a = wOld.clrs[i].a;
					}
				}
				else
				{
					armour armOld = (armour)inv.item.GetComponent(typeof(armour));
					if(armOld != null)
					{
						armour rmNew = (armour)obj.GetComponent(typeof(armour));
						rmNew.texturePos = armOld.texturePos;
					}
				}
			}
			
			//release item from character
			int tmpQty = inv.qty;
			// tmpQty is the count left after the drop. At 0 the cell and its model are deleted;
			// otherwise the cached count is lowered.
			tmpQty -= userQty;
			inv.qty = inv.qty - userQty;
		  	delInv(invGroups[id].idx, inv.idx, inv.qty+1);
		  	
		  	
		  	//20110209 add texture cache delete
		  	string key = createInventoryTextCacheName(id, inv);
		  	delFromTextureCache(key);
			
			
			if(tmpQty==0)
				delInventory(id, (int)dragNdropHPos.x, (int)dragNdropHPos.y);
			else
				invGroups[id].invItems[getInvIdx(id, (int)dragNdropHPos.x, (int)dragNdropHPos.y)].qty = tmpQty;
			
			Slots.updateSlotQty(id, invGroups[id].invItems[getInvIdx(id, (int)dragNdropHPos.x, (int)dragNdropHPos.y)].invName);
		}
	}
	//20110329 added
	//just spawns the prefab
	private void spawnItem(Vector3 pos, string itemName, int qty)
	{
		// Spawns a world pickup one unit above pos and applies a small explosion force centred on
		// its own position; the prefab must have a Rigidbody. When a sparkle is set, it is
		// parented at the mesh bounds centre. The quantity is set and pickAttrs rolls the extras.
		GameObject actor = (GameObject)ks.LoadResource("worldinventory", itemName, typeof(GameObject));
		if(actor)
		{
			GameObject obj = (GameObject)Instantiate(actor);
			if(obj)
			{
				mo.replaceInvShader(obj);
				if(sparkle != null)
				{
					GameObject o = (GameObject)Instantiate(sparkle, obj.transform.position, obj.transform.rotation);
					MeshFilter mw = (MeshFilter)obj.GetComponentInChildren(typeof(MeshFilter));
					o.transform.parent = obj.transform;
					if(mw)
						o.transform.localPosition = mw.mesh.bounds.center;
				}
				Vector3 vf = pos+Vector3.up;
				obj.transform.position = vf;
				Rigidbody rB = ((Rigidbody)obj.GetComponent(typeof(Rigidbody)));
				rB.AddExplosionForce(30.0f, vf, 0.0f,1.0f);
				pickup piu = (pickup)obj.GetComponent(typeof(pickup));
				if(piu)
				{
					piu.qty = qty;
					pickAttrs(piu);
				}
			}
		}
	}
	
	//copy of above function
	private void spawnBossItem(Vector3 pos, string itemName, int qty)
	{
		// Same as spawnItem, but it rolls boss attributes and leaves the sparkle at the object's
		// origin.
		GameObject actor = (GameObject)ks.LoadResource("worldinventory", itemName, typeof(GameObject));
		if(actor)
		{
			GameObject obj = (GameObject)Instantiate(actor);
			if(obj)
			{
				mo.replaceInvShader(obj);
				if(sparkle != null)
				{
					GameObject o = (GameObject)Instantiate(sparkle, obj.transform.position, obj.transform.rotation);
					o.transform.parent = obj.transform;
				}
				Vector3 vf = pos+Vector3.up;
				obj.transform.position = vf;
				Rigidbody rB = ((Rigidbody)obj.GetComponent(typeof(Rigidbody)));
				rB.AddExplosionForce(30.0f, vf, 0.0f,1.0f);
				pickup piu = (pickup)obj.GetComponent(typeof(pickup));
				if(piu)
				{
					piu.qty = qty;
					pickBossAttrs(piu);
				}
			}
		}	
	}
	//copy of above function
	private void spawnBattleZoneItem(Vector3 pos, string itemName, int qty)
	{
		// Same as spawnBossItem, but it rolls battle zone attributes.
		GameObject actor = (GameObject)ks.LoadResource("worldinventory", itemName, typeof(GameObject));
		if(actor)
		{
			GameObject obj = (GameObject)Instantiate(actor);
			if(obj)
			{
				mo.replaceInvShader(obj);
				if(sparkle != null)
				{
					GameObject o = (GameObject)Instantiate(sparkle, obj.transform.position, obj.transform.rotation);
					o.transform.parent = obj.transform;
				}
				Vector3 vf = pos+Vector3.up;
				obj.transform.position = vf;
				Rigidbody rB = ((Rigidbody)obj.GetComponent(typeof(Rigidbody)));
				rB.AddExplosionForce(30.0f, vf, 0.0f,1.0f);
				pickup piu = (pickup)obj.GetComponent(typeof(pickup));
				if(piu)
				{
					piu.qty = qty;
					pickBattleZoneAttrs(piu);
				}
			}
		}	
	}

	//DB DROPS Krajules are converted to rareKrajule & superRare
	public void DropRandomItem(Vector3 pos, int inLevel)
	{
		// Skipped in battle zones and demo mode. The rolls are independent. Half the time it drops
		// a krajules stack of level*10*random, at least 10, so level 3 with 0.6 gives 18. One
		// potion is picked by value bands: up to 0.25 none, then hpotion, spotion, mpotion, and
		// none from 0.95. Half the time a skribe drops, then there is a 20 percent chance of a kid
		// or adult item.
		if (ks.inBattleZone || ks.isDemoMode)
			return;
		int qty = 1;
		string itemName;
		if(Random.value<0.5f)
		{
			itemName = "krajules";
			qty = (int)(Random.value*(inLevel*10.0f));
			if(qty<10)
				qty = 10;
			spawnItem(pos, itemName, qty);
		}
		// The potion count is level times random, with a minimum of 1.
		qty = (int)(Random.value*(inLevel));
		if(qty<1) qty = 1;
		float pValue = Random.value;
		if(pValue>0.25f)
		{
			if(pValue<0.5f) 
				spawnItem(pos, "hpotion", qty);
			else if(pValue<0.75f) 
				spawnItem(pos, "spotion", qty);
			else if(pValue<0.95f)
				spawnItem(pos, "mpotion", qty);
		}
		
		pValue = Random.value;
		if(pValue<0.5f && SkribeDrops != null && SkribeDrops.Length > 0){
			// The skribe count is a quarter of level times random, with a minimum of 1. The index
			// check covers a Random.value of exactly 1.
			qty = (int)(Random.value*(inLevel*0.25f));//DB5_Skribes.xls percentage % to drop
			if(qty<1) qty = 1;
			int rS = (int)(SkribeDrops.Length*Random.value);
			if(rS == SkribeDrops.Length)
				rS--;
			spawnItem(pos, SkribeDrops[rS], qty);
		}
		bool isKid = false;
		// A character whose object name contains Kid gets KidStuff drops; everyone else gets
		// AdultStuff.
		if(ks && ks.getCurrentIxlenia(0) && ks.getCurrentIxlenia(0).name.IndexOf("Kid") > -1)
		{
			isKid = true;
		}
		if(isKid)
		{
			pValue = Random.value;
			if(pValue<0.2f && KidStuff!=null && KidStuff.Length > 0){//6 types (prenatal->toddler)
				int pI = (int)(KidStuff.Length*Random.value);
				if(pI>=KidStuff.Length)
					pI = KidStuff.Length-1;
				qty = 1;
				spawnItem(pos, KidStuff[pI], qty);
			}
		}
		else if(AdultStuff!=null && AdultStuff.Length > 0)
		{
			pValue = Random.value;
			if(pValue<0.2f){//33 attrs extra support exists (2 items have attr)
				int pI = (int)(AdultStuff.Length*Random.value);
				if(pI>=AdultStuff.Length)
					pI = AdultStuff.Length-1;
				qty = 1;
				spawnItem(pos, AdultStuff[pI], qty);
			}
		}
	}
	
	/// <summary>
	/// Skipped in demo mode. Always drops 10 to 2000 krajules, then several kid or adult items with
	/// boss attributes. Adults also get extra rolls over ten earCuff and Bracer names.
	/// </summary>
	public void DropBossRandomItem(Vector3 pos)
	{
		if (ks.isDemoMode)
			return;
		int qty = 1;
		string itemName;
			itemName = "krajules";
			qty = (int)(Random.value * 2000.0f);
			if(qty<10)
				qty = 10;
			spawnItem(pos, itemName, qty);
		bool isKid = false;
		if(ks && ks.getCurrentIxlenia(0).name.IndexOf("Kid") > -1)
		{
			isKid = true;
		}
		// The count runs from 2 to 8: the floor of 8 times random, raised to at least 2, reaching
		// 8 only when Random.value is 1.
		qty = (int)(Random.value*8.0f);
		if(qty<2)
			qty = 2;
		if(isKid)
		{
			for (int i = 0; i<qty; i++)//6 types (prenatal->toddler)
			{
				int pI = (int)(KidStuff.Length*Random.value);
				if(pI>=KidStuff.Length)
					pI = KidStuff.Length-1;
				spawnBossItem(pos, KidStuff[pI], 1);
			}
		}else
		{
			for (int i = 0; i<qty; i++)
			{//armor 6 types
				int pI = (int)(AdultStuff.Length*Random.value);
				if(pI>=AdultStuff.Length)
					pI = AdultStuff.Length-1;
				spawnBossItem(pos, AdultStuff[pI], 1);
			}
			// Adults get 1 to 9 extra jewellery rolls.
			qty = (int)(Random.value*8.0f)+1;
			for (int i = 0; i<qty; i++)
			{
				// 10 times Random.value reaches 10 when the value is 1. No case matches then, attr
				// stays empty, and the length check skips that roll.
				int rI = (int)(10.0f*Random.value);//BATTLESCHOOL_GENERATION.xls krajules percentage %
				string attr = "";
				switch(rI)
				{
					case 0: attr = "armBracerL"; break;
					case 1: attr = "armBracerR"; break;
					case 2: attr = "earCuffL1"; break;
					case 3: attr = "earCuffL2"; break;
					case 4: attr = "earCuffL3"; break;
					case 5: attr = "earCuffR1"; break;
					case 6: attr = "earCuffR2"; break;
					case 7: attr = "earCuffR3"; break;
					case 8: attr = "legBracerL"; break;
					case 9: attr = "legBracerR"; break;
				}
				if(attr.Length > 0)
					spawnItem(pos, attr, 1);
			}
		}
	}
	
	/// <summary>
	/// Like DropBossRandomItem, but with 10 to 200 krajules and items spawned through spawnItem, so
	/// their extras follow pickAttrs.
	/// </summary>
	public void DropBattleZoneRandomItem(Vector3 pos)
	{
		if (ks.isDemoMode)
			return;
		int qty = 1;
		string itemName;
			itemName = "krajules";
			qty = (int)(Random.value * 200.0f);
			if(qty<10)
				qty = 10;
			spawnItem(pos, itemName, qty);
		bool isKid = false;
		if(ks && ks.getCurrentIxlenia(0).name.IndexOf("Kid") > -1)
		{
			isKid = true;
		}
		qty = (int)(Random.value*8.0f);
		if(qty<2)
			qty = 2;
		if(isKid)
		{
			for (int i = 0; i<qty; i++)//6 types (prenatal->toddler)
			{
				int pI = (int)(KidStuff.Length*Random.value);
				if(pI>=KidStuff.Length)
					pI = KidStuff.Length-1;
				spawnItem(pos, KidStuff[pI], 1);
			}
		}else
		{
			for (int i = 0; i<qty; i++)
			{//armor 6 types
				int pI = (int)(AdultStuff.Length*Random.value);
				if(pI>=AdultStuff.Length)
					pI = AdultStuff.Length-1;
				spawnItem(pos, AdultStuff[pI], 1);
			}
			qty = (int)(Random.value*8.0f)+1;
			for (int i = 0; i<qty; i++)
			{
				int rI = (int)(10.0f*Random.value);//BATTLESCHOOL_GENERATION.xls krajules percentage %
				string attr = "";
				switch(rI)
				{
					case 0: attr = "armBracerL"; break;
					case 1: attr = "armBracerR"; break;
					case 2: attr = "earCuffL1"; break;
					case 3: attr = "earCuffL2"; break;
					case 4: attr = "earCuffL3"; break;
					case 5: attr = "earCuffR1"; break;
					case 6: attr = "earCuffR2"; break;
					case 7: attr = "earCuffR3"; break;
					case 8: attr = "legBracerL"; break;
					case 9: attr = "legBracerR"; break;
				}
				if(attr.Length > 0)
					spawnItem(pos, attr, 1);
			}
		}
	}
	
	/// <summary>
	/// Same again, with every item's extras rolled by pickBattleZoneAttrs, whose values depend on
	/// level.
	/// </summary>
	public void DropBattleZoneUberRandomItem(Vector3 pos)
	{
		if (ks.isDemoMode)
			return;
		int qty = 1;
		string itemName;
			itemName = "krajules";
			qty = (int)(Random.value * 200.0f);
			if(qty<10)
				qty = 10;
			spawnItem(pos, itemName, qty);
		bool isKid = false;
		if(ks && ks.getCurrentIxlenia(0).name.IndexOf("Kid") > -1)
		{
			isKid = true;
		}
		qty = (int)(Random.value*8.0f);
		if(qty<2)
			qty = 2;
		if(isKid)
		{
			for (int i = 0; i<qty; i++)//6 types (prenatal->toddler)
			{
				int pI = (int)(KidStuff.Length*Random.value);
				if(pI>=KidStuff.Length)
					pI = KidStuff.Length-1;
				spawnBattleZoneItem(pos, KidStuff[pI], 1);
			}
		}else
		{
			for (int i = 0; i<qty; i++)
			{//armor 6 types
				int pI = (int)(AdultStuff.Length*Random.value);
				if(pI>=AdultStuff.Length)
					pI = AdultStuff.Length-1;
				spawnBattleZoneItem(pos, AdultStuff[pI], 1);
			}
			qty = (int)(Random.value*8.0f)+1;
			for (int i = 0; i<qty; i++)
			{
				int rI = (int)(10.0f*Random.value);//BATTLESCHOOL_GENERATION.xls krajules percentage %
				string attr = "";
				switch(rI)
				{
					case 0: attr = "armBracerL"; break;
					case 1: attr = "armBracerR"; break;
					case 2: attr = "earCuffL1"; break;
					case 3: attr = "earCuffL2"; break;
					case 4: attr = "earCuffL3"; break;
					case 5: attr = "earCuffR1"; break;
					case 6: attr = "earCuffR2"; break;
					case 7: attr = "earCuffR3"; break;
					case 8: attr = "legBracerL"; break;
					case 9: attr = "legBracerR"; break;
				}
				if(attr.Length > 0)
					spawnBattleZoneItem(pos, attr, 1);
			}
		}
	}
	

	//20110420 added setstartinventory function
	public void generateDemoInventory(int id)
	{
		// Gives a demo character fixed stock once; if it already holds the first food, nothing
		// happens. Potions and skribes are requested at 50 units and foods at 10. An entry already
		// holding the returned row gets 10 added to its shown count; otherwise a new entry is
		// created and its model built when visible. qty stays 0 and serves as the zero pointers
		// and attribute count.
		int qty = 0;
		prepSlots(id);
		//check first food for done, since only performed once.
		if(getSlotQty(id, mo.foods[0].name, false)>0)
			return;
		
		ks.setDemoPlayer(id);
		
		
		for(int i=0;i<mo.potions.Length;i++)
		{
			// Potion and food names are sent with their last character removed, so a potion named
			// hpotion1 is requested as hpotion.
			int pos = pickUp(invGroups[id].idx, mo.potions[i].name.Substring(0, mo.potions[i].name.Length-1), 50, (System.IntPtr)qty, 0, (System.IntPtr)qty, (System.IntPtr)qty);
			
			//check if item was already part of inventory.
			bool inInventory = false;
			for(int j=0;j<invGroups[id].invItems.Length;j++)
			{
				if(invGroups[id].invItems[j].idx == pos)
				{
					invGroups[id].invItems[j].qty += 10;
					Slots.updateSlotQty(id, invGroups[id].invItems[j].invName);
					inInventory = true;
					break;
				}
			}
			if(!inInventory)
			{
				int invPos = createInventory(id, pos);
				if(invPos > -1)
				{
					Slots.updateSlotQty(id, invGroups[id].invItems[invPos].invName);
					if(showInv)
					{
						int iPos = (int)(Mathf.Floor(invPos/20f));
						if(iPos == invGroups[id].invPage)
						{
							invGroups[id].invItems[invPos].item = createInvObj(invPos, invGroups[id].invItems[invPos].invName, id, invGroups[id].invItems[invPos].idx);
						}
						if(iPos > 0)
							showNext = true;
					}
				}
			}
		}
		
		for(int i=0;i<mo.skribes.Length;i++)
		{
			int pos = pickUp(invGroups[id].idx, mo.skribes[i].name, 50, (System.IntPtr)qty, 0, (System.IntPtr)qty, (System.IntPtr)qty);
			bool inInventory = false;
			for(int j=0;j<invGroups[id].invItems.Length;j++)
			{
				if(invGroups[id].invItems[j].idx == pos)
				{
					invGroups[id].invItems[j].qty += 10;
					Slots.updateSlotQty(id, invGroups[id].invItems[j].invName);
					inInventory = true;
					break;
				}
			}
			if(!inInventory)
			{
				int invPos = createInventory(id, pos);
				if(invPos > -1)
				{
					Slots.updateSlotQty(id, invGroups[id].invItems[invPos].invName);
					if(showInv)
					{
						int iPos = (int)(Mathf.Floor(invPos/20f));
						if(iPos == invGroups[id].invPage)
						{
							invGroups[id].invItems[invPos].item = createInvObj(invPos, invGroups[id].invItems[invPos].invName, id, invGroups[id].invItems[invPos].idx);
						}
						if(iPos > 0)
							showNext = true;
					}
				}
			}
		}
		
		for(int i=0;i<mo.foods.Length;i++)
		{
			int pos = pickUp(invGroups[id].idx, mo.foods[i].name.Substring(0, mo.foods[i].name.Length-1), 10, (System.IntPtr)qty, 0, (System.IntPtr)qty, (System.IntPtr)qty);
			bool inInventory = false;
			for(int j=0;j<invGroups[id].invItems.Length;j++)
			{
				if(invGroups[id].invItems[j].idx == pos)
				{
					invGroups[id].invItems[j].qty += 10;
					Slots.updateSlotQty(id, invGroups[id].invItems[j].invName);
					inInventory = true;
					break;
				}
			}
			if(!inInventory)
			{
				int invPos = createInventory(id, pos);
				if(invPos > -1)
				{
					Slots.updateSlotQty(id, invGroups[id].invItems[invPos].invName);
					if(showInv)
					{
						int iPos = (int)(Mathf.Floor(invPos/20f));
						if(iPos == invGroups[id].invPage)
						{
							invGroups[id].invItems[invPos].item = createInvObj(invPos, invGroups[id].invItems[invPos].invName, id, invGroups[id].invItems[invPos].idx);
						}
						if(iPos > 0)
							showNext = true;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Moves a world object into group id's inventory. The prefab name is the object name before
	/// the parenthesis, so hpotion(Clone) becomes hpotion. Colour and attribute arrays are pinned
	/// for the native pickUp call and freed in finally. A missing array is passed as a zero
	/// pointer; without attribute types the count is 0.
	/// </summary>
	public void PickUpItem(int id, GameObject invObj, int qty, Vector4[] clrs, int[] attrType, int[] attrVal)
	{
		string[] parse = invObj.name.Split('(');
		if(parse == null || parse.Length <= 1)
		{
			parse = new string[1];
			parse[0] = invObj.name;
		}
		//array of attrs == attrs count since we don't allow empty spaces
		int numAttrs = 0;
		if(attrType != null)
			numAttrs = attrType.Length;
		int pos = -1;
		int nulP = 0;
		// The object's own clip plays through Player_Camera when it has an AudioSource; otherwise
		// this component's audio plays.
		AudioSource pickUpSound = (AudioSource)invObj.GetComponent(typeof(AudioSource));
		if(pickUpSound)
		{
			GameObject pC = GameObject.Find("Player_Camera");
			if(pC)
			{
				pC.audio.PlayOneShot(pickUpSound.clip);
			}
		}
		else
 			audio.Play();
		if(clrs != null && attrType != null)
		{
			GCHandle handle = GCHandle.Alloc(clrs, GCHandleType.Pinned);
			GCHandle handle2 = GCHandle.Alloc(attrType, GCHandleType.Pinned);
			GCHandle handle3 = GCHandle.Alloc(attrVal, GCHandleType.Pinned);
				try {
						pos = pickUp(invGroups[id].idx, parse[0], qty, handle.AddrOfPinnedObject(), numAttrs, handle2.AddrOfPinnedObject(), handle3.AddrOfPinnedObject());
					
				}
				finally {
					handle.Free();
					handle2.Free();
					handle3.Free();
					}
						
		}
		else if(clrs != null)
		{
			GCHandle handle = GCHandle.Alloc(clrs, GCHandleType.Pinned);
				try {
						pos = pickUp(invGroups[id].idx, parse[0], qty, handle.AddrOfPinnedObject(), numAttrs, (System.IntPtr)nulP, (System.IntPtr)nulP);
					
				}
				finally {
					handle.Free();
					}
		}
		else if(attrType != null)
		{
			GCHandle handle2 = GCHandle.Alloc(attrType, GCHandleType.Pinned);
			GCHandle handle3 = GCHandle.Alloc(attrVal, GCHandleType.Pinned);
				try {
						pos = pickUp(invGroups[id].idx, parse[0], qty, (System.IntPtr)nulP, numAttrs, handle2.AddrOfPinnedObject(), handle3.AddrOfPinnedObject());
					
				}
				finally {
					handle2.Free();
					handle3.Free();
					}
						
		}
		else
		{
			pos = pickUp(invGroups[id].idx, parse[0], qty, (System.IntPtr)nulP, 0, (System.IntPtr)nulP, (System.IntPtr)nulP);
		}

		bool inInventory = false;
		// A KaRaJules pickup that matches the current scene and act advances the act, awards max
		// XP plus one, and saves.
		KaRaJules kj = (KaRaJules)invObj.GetComponent(typeof(KaRaJules));
		if(kj != null)
		{
			if(kj.scene == ks.gameScene && kj.act == ks.gameAct)
			{
				ks.gameAct += 1;
				int awardXP = ks.getMaxXP(0) + 1;
				ks.addToXP(0, awardXP);
				ks.NPCQuest_SaveGame();
			}
		}
		
		// Texture tracking and any TextureAnimator are released before the object is destroyed.
		if(tt)
			tt.removeTexture(invObj, true);
		TextureAnimator ta = (TextureAnimator)invObj.GetComponentInChildren(typeof(TextureAnimator));
		if(ta)
		{
			ta.OnDisable();
		}
		Destroy(invObj);
		// With no cached entries yet, the native row is recorded but no grid entry is made here.
		if(invGroups[id].invItems == null)
			return;
		for(int i=0;i<invGroups[id].invItems.Length;i++)
		{
			// Only named entries are compared, so placeholders with the default idx 0 cannot
			// absorb the pickup.
			if(invGroups[id].invItems[i].invName != null && invGroups[id].invItems[i].idx == pos)
			{
				invGroups[id].invItems[i].qty += qty;
				Slots.updateSlotQty(id, invGroups[id].invItems[i].invName);
				inInventory = true;
				break;
			}
		}
		if(!inInventory)
		{
			int invPos = createInventory(id, pos);
			if(invPos > -1)
			{
				Slots.updateSlotQty(id, invGroups[id].invItems[invPos].invName);
				if(showInv)
				{
					int iPos = (int)(Mathf.Floor(invPos/20f));
					if(iPos == invGroups[id].invPage)
					{
						invGroups[id].invItems[invPos].item = createInvObj(invPos, invGroups[id].invItems[invPos].invName, id, invGroups[id].invItems[invPos].idx);
					}
					if(iPos > 0)
						showNext = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Returns the cached krajules count. The index is re-found when it is -1 or when it points at
	/// an entry with another name.
	/// </summary>
	public int getKrajules(int id)
	{
		if(invGroups == null || invGroups[id].invItems == null)
			return 0;
		if(invGroups[id].krajules_ID == -1 ||(invGroups[id].krajules_ID > -1 && invGroups[id].krajules_ID < invGroups[id].invItems.Length && !"inventory/krajules".Equals(invGroups[id].invItems[invGroups[id].krajules_ID].invName)))
		{
			for(int i=0;i<invGroups[id].invItems.Length;i++)
			{
				if(invGroups[id].invItems[i].invName != null && invGroups[id].invItems[i].invName.Equals("inventory/krajules"))
				{
					invGroups[id].krajules_ID = i;
					break;
				}
			}
		}
		if(invGroups[id].krajules_ID > -1 && invGroups[id].krajules_ID < invGroups[id].invItems.Length)
		{
			return invGroups[id].invItems[invGroups[id].krajules_ID].qty;
		}
		return 0;
	}
	
	/// <summary>
	/// Sets the shown count and sends the difference to the native row through pickUp. Holding 100
	/// and setting 70 sends -30. When no entry is found, the difference still goes to pickUp and
	/// the returned row becomes a new entry.
	/// </summary>
	public void setKrajules(int id, int qty)
	{
		if(invGroups == null || invGroups[id].invItems==null)
			return;
		int hmcoins = getKrajules(id);
		if(hmcoins != qty && invGroups[id].krajules_ID > -1 && invGroups[id].krajules_ID < invGroups[id].invItems.Length)
		{
			invGroups[id].invItems[invGroups[id].krajules_ID].qty = qty;
			int x = 0;
			string itemName = "krajules";
			pickUp(invGroups[id].idx, itemName, qty-hmcoins, (System.IntPtr)x, x, (System.IntPtr)x, (System.IntPtr)x);//don't add krajules or any colours its just a database stub.
		}
		else if(hmcoins != qty)	// no krajules row yet: the first gold is a new row
			createInventory(id, pickUp(invGroups[id].idx, "krajules", qty-hmcoins, System.IntPtr.Zero, 0, System.IntPtr.Zero, System.IntPtr.Zero));
	}
	
	/// <summary>
	/// Count of the first entry named inventory/ followed by realmName, or 0.
	/// </summary>
	public int getKaRaJewel(int id, string realmName)
	{
		for(int i=0;i<invGroups[id].invItems.Length;i++)
		{
		  	if(invGroups[id].invItems[i].invName != null && invGroups[id].invItems[i].invName.Equals("inventory/"+realmName))
			{
				return invGroups[id].invItems[i].qty;
			}
		}
		return 0;
	}
	
	/// <summary>
	/// Deletes the whole realm entry, natively and in the grid, then plays krystal_in_spellforge
	/// through Player_Camera when it is set.
	/// </summary>
	public void trashKaRaJewel(int id, string realmName)
	{
		for(int i=0;i<invGroups[id].invItems.Length;i++)
		{
		  	if(invGroups[id].invItems[i].invName != null && invGroups[id].invItems[i].invName.Equals("inventory/"+realmName))
			{
				delInv(invGroups[id].idx, invGroups[id].invItems[i].idx, 0);
				delInventory(id, i);
				if(krystal_in_spellforge)
				{
	 				GameObject pC = GameObject.Find("Player_Camera");
	 				if(pC)
	 				{
	 					pC.audio.PlayOneShot(krystal_in_spellforge);
	 				}
				}
				break;
			}
		}
	}
}
