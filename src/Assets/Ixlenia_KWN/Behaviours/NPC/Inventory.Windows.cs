using UnityEngine;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

public partial class Inventory : MonoBehaviour {
	
	//MouseOver3D's window ids, as ints for setDrawWin/getDrawWin/setWinFocus
	static class KE_WIN_ID
	{
		public const int WIN_INV = (int)MouseOver3D.KE_WINDS.INVENTORY;
		public const int WIN_COH = (int)MouseOver3D.KE_WINDS.COH;
	}
	
	//the inventory prefabs the code names: LoadTestInventory's, the Krei set and the armour pieces
	static string[] invPosNames = {"apple", "hpotion", "krabbios", "krajules", "mpotion", "spotion", "wine", "juice",
		"beastrealm", "contrivance", "darkness", "dreams", "light", "solar", "ixleniaworld", "landofdead",
		"dorbera_a0", "dorbera_b0", "dorbera_c0", "dorbera_g0", "dorbera_h0", "dorbera_j0", "dorbera_l0", "dorbera_u0",
		"teella_a0", "teella_b0", "teella_c0", "teella_g0", "teella_h0", "teella_j0", "teella_l0", "teella_n0", "teella_u0",
		"teella_prysyllia", "dorbera_krucifear", "add_def", "add_dex", "add_dmg", "add_health", "add_mana", "add_speed",
		"add_stam", "add_strength", "train_wep", "train_wep_def", "bone",
		"krei_weapon", "krei_a0", "krei_b0", "krei_g0", "krei_h0", "krei_j0", "krei_l0", "krei_n0", "krei_u0",
		"armBracerL", "armBracerR", "earCuffL1", "earCuffL2", "earCuffL3", "earCuffR1", "earCuffR2", "earCuffR3", "legBracerL", "legBracerR"};
	
	[DllImport("UnityKWAS")]
	private static extern void getMType(int ID, StringBuilder outStr);
	
	void Start()
	{
		GameObject g = GameObject.Find("_PlayerSelect");
		ks = (IxleniaSelect)g.GetComponent(typeof(IxleniaSelect));
		tt = (TextureTracker)g.GetComponent(typeof(TextureTracker));
		g = GameObject.Find("Player_Camera");
		mo = (MouseOver3D)g.GetComponent(typeof(MouseOver3D));
		Slots = (slots)g.GetComponent(typeof(slots));
		if(invGroups == null)
		{
			invGroups = new invGroup_s[invLoaded.Length];
			for(int i=0;i<invGroups.Length;i++)
			{
				invGroups[i].krajules_ID = -1;
				invGroups[i].invItems = new invItem_s[0];
				invGroups[i].pdollItems = new invItem_s[11];
				invGroups[i].armourItems = new invItem_s[11];
			}
			//each item is one cell of the 4x5 grid of 0.35 cells that InventoryCam looks at, centred on (0, 0, 1)
			List<string> names = new List<string>(invPosNames);
			foreach(string[] drops in new string[][]{AdultStuff, KidStuff, SkribeDrops, FoodDrops})
				if(drops != null)
					names.AddRange(drops);
			//and the action bar's: a skribe's icon is named as its item, a potion's or a food's with an "F" added
			foreach(Texture2D[] icons in new Texture2D[][]{mo.skribes, mo.potions, mo.foods})
				for(int i=0;icons != null && i<icons.Length;i++)
					names.Add(icons == mo.skribes ? icons[i].name : icons[i].name.Substring(0, icons[i].name.Length-1));
			invPos = new invPos_s[names.Count];
			for(int i=0;i<invPos.Length;i++)
			{
				invPos[i].name = "inventory/" + names[i];
				invPos[i].pos = new Vector3(-0.525f, 0.7f, 1f);
				invPos[i].size = new Vector2(1, 1);
				invPos[i].scale = 1f;
			}
			//a level's inventory: the characters that ks keeps through the load, set up when it was loaded (setupIDX)
			for(int i=0;i<invGroups.Length;i++)
			{
				invGroups[i].DBID = ks.getDBIDB(i);
				if(invGroups[i].DBID < 1)
					continue;
				invGroups[i].idx = getIdxFromDB_ID(invGroups[i].DBID);
				StringBuilder mtype = new StringBuilder(256);
				getMType(invGroups[i].DBID, mtype);
				invGroups[i].mtype = mtype.ToString();
			}
		}
		invcam = camera;
		dragNdropCam = ((invDragNdrop)FindObjectOfType(typeof(invDragNdrop))).camera;
		dragNdropRect = new Rect(0, 0, 64, 64);
	}
	
	//the grid: 4x5 cells of 64 pixels under the window's title
	Rect getGridRect(Rect rPos)
	{
		return new Rect((rPos.width-256f)*0.5f, 32f, 256f, 320f);
	}
	
	bool isOver(Rect r, Rect rPos)
	{
		Vector3 p = Input.mousePosition;
		p.y = Screen.height - p.y;
		return mo.isMouseOverButton(p, new Rect(rPos.x+r.x, rPos.y+r.y, r.width, r.height));
	}
	
	//renders the models of a page (layer 10 inventory, 11 closet), draws the quantities and the box under the mouse,
	//makes that item the mouse-over object (it turns) with its magic popup and returns its list position, -1 if none
	int drawGrid(Rect rPos, bool hasFocus, invItem_s[] items, int page, int layer, ref int lastFrame)
	{
		Rect grid = getGridRect(rPos);
		if(lastFrame == Time.frameCount)
		{
			invcam.pixelRect = new Rect(rPos.x+grid.x, Screen.height-rPos.y-grid.yMax, grid.width, grid.height);
			invcam.cullingMask = 1 << layer;
			invcam.Render();
		}
		else
			lastFrame = Time.frameCount;
		
		GUIStyle s = new GUIStyle();
		s.normal.textColor = Color.white;
		s.font = mo.getFont(0);
		s.alignment = TextAnchor.LowerRight;
		int over = -1;
		for(int i=0;i<20 && items != null;i++)
		{
			int pos = page*20+i;
			if(pos >= items.Length || items[pos].invName == null)
				continue;
			Rect r = new Rect(grid.x+(i%4)*64f, grid.y+(i/4)*64f, 64f, 64f);
			if(items[pos].parent > -1)
				pos = items[pos].parent;
			else if(items[pos].qty > 1)
				GUI.Label(r, "x " + items[pos].qty, s);
			if(hasFocus && isOver(r, rPos))
			{
				over = pos;
				GUI.Box(r, items[pos].useable ? InventoryOV : InventoryOVNoUse, s);
			}
		}
		if(over > -1 && items[over].item != null)
		{
			if(lastObj != items[over].item)
			{
				lastObj = items[over].item;
				mo.doMouseOverObj(lastObj.transform);
			}
			printInvAttrs = items[over].invAttrs;
			doMagicPopup(items[over], rPos);
		}
		else if(lastObj != null && lastObj.layer == layer)
			resetMouseOver();
		return over;
	}
	
	//the page arrows under the grid: -1 or +1 when one is clicked
	int drawPageArrows(Rect rPos, bool showP, bool showN, GUIStyle s, out bool overP, out bool overN)
	{
		Rect grid = getGridRect(rPos);
		Rect r = new Rect(grid.x, grid.yMax+4f, 32f, 32f);
		int page = 0;
		overP = showP && isOver(r, rPos);
		if(showP && GUI.Button(r, inv_arrows[overP ? 2 : 0], s))
			page = -1;
		r.x = grid.xMax-32f;
		overN = showN && isOver(r, rPos);
		if(showN && GUI.Button(r, inv_arrows[overN ? 3 : 1], s))
			page = 1;
		return page;
	}
	
	//picks up the item: while dragged it sits unscaled where dragNdropCam looks
	void startDrag(invItem_s item)
	{
		resetMouseOver();
		dragNdropItem = item;
		dragNdropHPos = new Vector2(item.col, item.row);
		Vector2 v = getDragNDropOffset(item.invName);
		item.item.transform.position = new Vector3(0, -2000.1f+v.y, 1f);
		item.item.transform.localScale = item.item.transform.localScale/getScale(item.invName);
		dragPos = new Vector2(dragNdropRect.width*0.5f, dragNdropRect.height*0.5f);
		renderDragNDrop = true;
	}
	
	public void DrawInv(int id, Rect rPos, bool hasFocus)
	{
		bool dragging = renderDragNDrop;
		GUIStyle s = new GUIStyle();
		Rect grid = getGridRect(rPos);
		invBGRec = new Rect(rPos.x+grid.x, rPos.y+grid.y, grid.width, grid.height);
		GUI.DrawTexture(grid, InventoryBG);
		int over = drawGrid(rPos, hasFocus && !dragging, invGroups[id].invItems, invGroups[id].invPage, 10, ref lastDrawInvFrame);
		
		//dragging onto "next" may start a new page
		int page = drawPageArrows(rPos, showPrev, showNext || (dragging && dragNdropItem.fromInv), s, out overPrev, out overNext);
		if(page != 0 && hasFocus && !dragging)
		{
			invGroups[id].invPage += page;
			showInventoryPage(id, invGroups[id].invPage);
			resetMouseOver();
		}
		Rect r = new Rect(grid.center.x-16f, grid.yMax+4f, 32f, 32f);
		overTrash = dragging && isOver(r, rPos);
		GUI.Box(r, overTrash ? trashCanOver : trashCan, s);
		
		if(!dragging)
		{
			if(over > -1 && invGroups[id].invItems[over].item != null && IxleniaInput.input.getKey(IxleniaInput.KI_Keys.actionButton) && !Slots.IsDragNDrop())
				startDrag(invGroups[id].invItems[over]);
		}
		else if(dragNdropItem.fromInv && !IxleniaInput.input.getKey(IxleniaInput.KI_Keys.actionButton))
			dropItem(id);
	}
	
	public void DrawCOH(int id, Rect rpos, bool hasFocus, GUIStyle gstyle)
	{
		bool dragging = renderDragNDrop;
		Rect grid = getGridRect(rpos);
		cohBGRec = new Rect(rpos.x+grid.x, rpos.y+grid.y, grid.width, grid.height);
		int over = drawGrid(rpos, hasFocus && !dragging, invGroups[id].COHItems, invGroups[id].cohPage, 11, ref lastDrawCOHFrame);
		int page = drawPageArrows(rpos, showCOHPrev, showCOHNext || (dragging && !dragNdropItem.fromInv), gstyle, out overCOHPrev, out overCOHNext);
		if(page != 0 && hasFocus && !dragging)
		{
			invGroups[id].cohPage += page;
			showCOHPage(id, invGroups[id].cohPage);
			resetMouseOver();
		}
		if(!dragging)
		{
			if(over > -1 && invGroups[id].COHItems[over].item != null && IxleniaInput.input.getKey(IxleniaInput.KI_Keys.actionButton) && !Slots.IsDragNDrop())
				startDrag(invGroups[id].COHItems[over]);
		}
		else if(!dragNdropItem.fromInv && !IxleniaInput.input.getKey(IxleniaInput.KI_Keys.actionButton))
			dropItem(id);
	}
	
	//the dragged item let go: on a free cell of its grid it moves there, on a page arrow to that page, on the other
	//window the closet keeps it or gives it back, on the paper doll it is worn, on the action bar it is slotted; on the
	//trash can, or (from the inventory) outside the windows, the quantity window asks how many to trash or to drop
	void dropItem(int id)
	{
		invItem_s cur = dragNdropItem;
		int col = (int)dragNdropHPos.x, row = (int)dragNdropHPos.y;
		renderDragNDrop = false;
		dragNdropItem.item = null;
		Vector3 p = Input.mousePosition;
		p.y = Screen.height - p.y;
		if(cur.fromInv)
		{
			if(overPrev || overNext)
			{
				moveItemToPage(id, col, row, overNext);
				showInventoryPage(id, invGroups[id].invPage);
				return;
			}
			if(mo.isMouseOverButton(p, invBGRec))
			{
				int c = (int)((p.x-invBGRec.x)/64f), rw = (int)((p.y-invBGRec.y)/64f);
				if(getInvName(id, c, rw) == null && validatePlacement(id, c, rw, cur))
				{
					clearInventory(id, col, row);
					int pos = placeItem(id, invGroups[id].invPage*20+rw*4+c, cur);
					col = invGroups[id].invItems[pos].col;
					row = invGroups[id].invItems[pos].row;
				}
			}
			else if(mo.isOverCOH() && moveToCOH(id, col, row, cur))
				return;
			else if(mo.isOverPaperDoll())
			{
				//wear it: armour pieces go on the armour mounts, clothes swap with the paper doll's
				overAvatar = cur.idx;
				StartCoroutine(resetOverAvatar());
				if(cur.invName.IndexOf("earCuff") > -1 || cur.invName.IndexOf("Bracer") > -1)
					switchArmourNInv(id, col, row);
				else
					switchPDollNInv(id, col, row);
				if(getInvItem(id, col, row) != cur.item)
					return;
			}
		}
		else
		{
			if(overCOHPrev || overCOHNext)
			{
				moveCOHItemToPage(id, col, row, overCOHNext);
				showCOHPage(id, invGroups[id].cohPage);
				return;
			}
			if(mo.isMouseOverButton(p, cohBGRec))
			{
				int c = (int)((p.x-cohBGRec.x)/64f), rw = (int)((p.y-cohBGRec.y)/64f);
				if(getCOHName(id, c, rw) == null && validateCOHPlacement(id, c, rw, cur))
				{
					clearCOH(id, col, row);
					int pos = placeCOHItem(id, invGroups[id].cohPage*20+rw*4+c, cur);
					col = invGroups[id].COHItems[pos].col;
					row = invGroups[id].COHItems[pos].row;
				}
			}
			else if(mo.isOverInventory() && !overTrash && moveToInv(id, col, row, cur))
				return;
		}
		cur.item.transform.position = getInvPos(cur.invName, col, row, true);
		cur.item.transform.localScale = cur.item.transform.localScale*getScale(cur.invName);
		if(cur.fromInv && mo.isOverPlayGUI())
			Slots.IsSlotable(cur.invName);
		else if(overTrash || (cur.fromInv && !mo.isOverInventory() && !mo.isOverPaperDoll() && !mo.isOverCOH()))
		{
			usingTrashQty = overTrash;
			trashFromInv = cur.fromInv;
			trashPos = dragNdropHPos;
			dragNdropItem = cur;
			getUserQty(id);
			dragNdropItem.item = null;
		}
	}
	
	//the closet keeps the whole stack: the inventory's row goes into the closet's list (stacked or a new row)
	bool moveToCOH(int id, int col, int row, invItem_s cur)
	{
		int i = addToCOHFromInv(invGroups[id].idx, cur.idx, cur.qty);
		if(i < 0)
			return false;
		delInventory(id, col, row);
		Slots.updateSlotQty(id, cur.invName);
		for(int j=0;invGroups[id].COHItems != null && j<invGroups[id].COHItems.Length;j++)
		{
			if(invGroups[id].COHItems[j].invName != null && invGroups[id].COHItems[j].parent == -1 && invGroups[id].COHItems[j].idx == i)
			{
				invGroups[id].COHItems[j].qty += cur.qty;
				return true;
			}
		}
		createCOH(id, i);
		showCOHPage(id, invGroups[id].cohPage);
		return true;
	}
	
	//and gives it back
	bool moveToInv(int id, int col, int row, invItem_s cur)
	{
		int i = addToInvFromCOH(invGroups[id].idx, cur.idx, cur.qty);
		if(i < 0)
			return false;
		delCOH(id, col, row);
		for(int j=0;j<invGroups[id].invItems.Length;j++)
		{
			if(invGroups[id].invItems[j].invName != null && invGroups[id].invItems[j].parent == -1 && invGroups[id].invItems[j].idx == i)
			{
				invGroups[id].invItems[j].qty += cur.qty;
				i = -1;
				break;
			}
		}
		if(i > -1)
		{
			createInventory(id, i);
			showInventoryPage(id, invGroups[id].invPage);
		}
		Slots.updateSlotQty(id, cur.invName);
		return true;
	}
}
