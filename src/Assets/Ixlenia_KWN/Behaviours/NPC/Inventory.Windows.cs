using UnityEngine;
using System.Collections.Generic;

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
	
	void Start()
	{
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
			invPos = new invPos_s[names.Count];
			for(int i=0;i<invPos.Length;i++)
			{
				invPos[i].name = "inventory/" + names[i];
				invPos[i].pos = new Vector3(-0.525f, 0.7f, 1f);
				invPos[i].size = new Vector2(1, 1);
				invPos[i].scale = 1f;
			}
		}
		GameObject g = GameObject.Find("_PlayerSelect");
		ks = (IxleniaSelect)g.GetComponent(typeof(IxleniaSelect));
		tt = (TextureTracker)g.GetComponent(typeof(TextureTracker));
		g = GameObject.Find("Player_Camera");
		mo = (MouseOver3D)g.GetComponent(typeof(MouseOver3D));
		Slots = (slots)g.GetComponent(typeof(slots));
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
	//highlights that item with its magic popup and returns its list position, -1 if none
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
				mo.doMouseOverHighLite(false);
				mo.resetMouseOver();
				mo.doMouseOverObj(lastObj.transform);
				mo.doMouseOverHighLite(true);
			}
			printInvAttrs = items[over].invAttrs;
			doMagicPopup(items[over], rPos);
		}
		else if(lastObj != null && lastObj.layer == layer)
		{
			mo.doMouseOverHighLite(false);
			resetMouseOver();
		}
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
	
	public void DrawInv(int id, Rect rPos, bool hasFocus)
	{
		bool dragging = renderDragNDrop;
		GUIStyle s = new GUIStyle();
		Rect grid = getGridRect(rPos);
		GUI.DrawTexture(grid, InventoryBG);
		int over = drawGrid(rPos, hasFocus && !dragging, invGroups[id].invItems, invGroups[id].invPage, 10, ref lastDrawInvFrame);
		
		//dragging onto "next" may start a new page
		int page = drawPageArrows(rPos, showPrev, showNext || dragging, s, out overPrev, out overNext);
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
			//pick up the item under the mouse: while dragged it sits unscaled where dragNdropCam looks
			if(over > -1 && invGroups[id].invItems[over].item != null && IxleniaInput.input.getKey(IxleniaInput.KI_Keys.actionButton) && !Slots.IsDragNDrop())
			{
				mo.doMouseOverHighLite(false);
				resetMouseOver();
				dragNdropItem = invGroups[id].invItems[over];
				dragNdropHPos = new Vector2(dragNdropItem.col, dragNdropItem.row);
				Vector2 v = getDragNDropOffset(dragNdropItem.invName);
				dragNdropItem.item.transform.position = new Vector3(0, -2000.1f+v.y, 1f);
				dragNdropItem.item.transform.localScale = dragNdropItem.item.transform.localScale/getScale(dragNdropItem.invName);
				dragPos = new Vector2(dragNdropRect.width*0.5f, dragNdropRect.height*0.5f);
				renderDragNDrop = true;
			}
			return;
		}
		if(IxleniaInput.input.getKey(IxleniaInput.KI_Keys.actionButton))
			return;
		
		//dropped
		invItem_s cur = dragNdropItem;
		int col = (int)dragNdropHPos.x, row = (int)dragNdropHPos.y;
		renderDragNDrop = false;
		dragNdropItem.item = null;
		if(overPrev || overNext)
		{
			moveItemToPage(id, col, row, overNext);
			showInventoryPage(id, invGroups[id].invPage);
			return;
		}
		Vector3 p = Input.mousePosition;
		p.y = Screen.height - p.y;
		grid.x += rPos.x;
		grid.y += rPos.y;
		if(mo.isMouseOverButton(p, grid))
		{
			int c = (int)((p.x-grid.x)/64f), rw = (int)((p.y-grid.y)/64f);
			if(getInvName(id, c, rw) == null && validatePlacement(id, c, rw, cur))
			{
				clearInventory(id, col, row);
				int pos = placeItem(id, invGroups[id].invPage*20+rw*4+c, cur);
				col = invGroups[id].invItems[pos].col;
				row = invGroups[id].invItems[pos].row;
			}
		}
		else if(mo.isOverPaperDoll() && !cur.useable)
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
		cur.item.transform.position = getInvPos(cur.invName, col, row, true);
		cur.item.transform.localScale = cur.item.transform.localScale*getScale(cur.invName);
		if(mo.isOverPlayGUI())
			Slots.IsSlotable(cur.invName);
		else if(overTrash || (!mo.isOverInventory() && !mo.isOverPaperDoll() && !mo.isOverCOH()))
		{
			//how many to trash, or to drop into the world
			usingTrashQty = overTrash;
			trashFromInv = true;
			trashPos = dragNdropHPos;
			dragNdropItem = cur;
			getUserQty(id);
			dragNdropItem.item = null;
		}
	}
	
	public void DrawCOH(int id, Rect rpos, bool hasFocus, GUIStyle gstyle)
	{
		drawGrid(rpos, hasFocus, invGroups[id].COHItems, invGroups[id].cohPage, 11, ref lastDrawCOHFrame);
		int page = drawPageArrows(rpos, showCOHPrev, showCOHNext, gstyle, out overCOHPrev, out overCOHNext);
		if(page != 0 && hasFocus)
		{
			invGroups[id].cohPage += page;
			showCOHPage(id, invGroups[id].cohPage);
			resetMouseOver();
		}
	}
}
