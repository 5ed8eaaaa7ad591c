/*
 * Draws the character stats panels of the selection screen with Unity's immediate-mode GUI, and
 * applies a fixed demo build to a player. The player window reads stored stats through the partial
 * class's getters. It lets the user stage stat-point allocations in the pending Str…Lck fields
 * through drawPM, and shows a save button that calls saveBuild once points are spent. The group
 * and henchman windows reuse the same pixel layout read-only, fed by groupStats (filled through
 * httpM) and by henchmanKA. The colour-select helpers reset the three dye slots and set their
 * selections to -1.
 */
using System;
using UnityEngine;
using static UnityEngine.GUI;
using static UnityEngine.GUILayout;

public partial class IxleniaSelect: MonoBehaviour {

	/// <summary>
	/// Gives player slot id a fixed level-92 build. Each stat goes through the same pending field
	/// the stats window uses: set the amount, add it to the stored stat, then zero the field. That
	/// way no staged allocation is left behind for the window to show.
	/// </summary>
	public void setDemoPlayer(int id)
		{
		// Players whose GameObject name contains "Kid" anywhere, e.g. "IxleniaKid(Clone)", are
		// left untouched.
		if (mainPlayer [id].ixlenia.gameObject.name.IndexOf ("Kid") > -1) {
			return;
		}
		int idx = mainPlayer [id].idx;
		// Stores the cached point count BPs as the slot's stored points and clears the spent
		// count. This makes the stats window's resync check see matching values afterwards.
		setBP (idx, BPs);
		BPspent = 0;

		setLevel (id, 92);

		Str = 60;
		setStr (idx, getStr (idx) + Str);
		Str = 0;
		Dex = 65;
		setDex (idx, getDex (idx) + Dex);
		Dex = 0;
		Int = 80;
		setInt (idx, getInt (idx) + Int);
		Int = 0;
		Wis = 72;
		setWis (idx, getWis (idx) + Wis);
		Wis = 0;
		Con = 65;
		setCon (idx, getCon (idx) + Con);
		Con = 0;
		Lck = 54;
		setLck (idx, getLck (idx) + Lck);
		Lck = 0;
		// Health, stamina and mana are filled only after saving and refreshing, so the full-value
		// getters read the new stats.
		saveGame ();
		reFreshStats (idx);
		mainPlayer [id].currentHealth = getFullHeal (id);
		mainPlayer [id].currentStam = getFullStam (id);
		mainPlayer [id].currentMana = getFullMana (id);
	}

	/// <summary>
	/// Packs twelve values into one '['-separated string with no trailing separator. The order is
	/// full health, the six total stats (Str, Dex, Int, Wis, Con, Lck), AC, AR, full mana, full
	/// stamina, then attack damage. Each value is cast to int, which truncates toward zero, so a
	/// health of 120.9 is written as "120".
	/// </summary>
	public string IxleniaStatsAsString(int id) {
		string ret = "";


		// Plain assignment, so the empty string from the declaration is discarded here.
		ret = (int)getFullHeal (id) + "[";
		ret += (int)getTotalStr (id) + "[";
		ret += (int)getTotalDex (id) + "[";
		ret += (int)getTotalInt (id) + "[";
		ret += (int)getTotalWis (id) + "[";
		ret += (int)getTotalCon (id) + "[";
		ret += (int)getTotalLck (id) + "[";
		ret += (int)getTotalAC (id) + "[";
		ret += (int)getTotalAR (id) + "[";
		ret += (int)getFullMana (id) + "[";
		ret += (int)getFullStam (id) + "[";
		ret += (int)getAttackDamage (id);
		return ret;
	}

	/// <summary>
	/// Redrawn on every GUI pass for player slot id. rpos is the window rect in screen space, and
	/// is used only to map local button rects onto the mouse position. The pending Str…Lck fields
	/// survive between passes, so staged allocations stay visible until they are saved or resynced.
	/// </summary>
	public void IxleniaStatsWindow(int id, Rect rpos, bool hasFocus) {
		// Resync only while nothing is staged. If the stored point count changed elsewhere, e.g.
		// through setDemoPlayer or a save, the cache is reloaded and every pending allocation is
		// dropped. Staged points are never overwritten mid-edit.
		if (BPspent == 0) {
			if (BPs != getBP (mainPlayer[id].idx)) {
				BPs = getBP (mainPlayer[id].idx);
				BPspent = 0;
				Str = 0;
				Dex = 0;
				Int = 0;
				Wis = 0;
				Con = 0;
				Lck = 0;
			}
		}

		Vector3 mpos = Input.mousePosition;
		// Input.mousePosition has its origin at the bottom left, while GUI rects have theirs at
		// the top left, so y is flipped before any hover test.
		mpos.y = Screen.height - mpos.y;
		GUIStyle gs_norm = new GUIStyle ();
		Font f = mo.getFont (0);
		gs_norm.normal.textColor = Color.white;
		if (!hasFocus)
			gs_norm.normal.textColor = Color.gray;
		gs_norm.alignment = TextAnchor.MiddleLeft;
		gs_norm.font = f;
		// gs copies gs_norm's colour and alignment but uses the current font. It is used for
		// labels, while gs_norm is used for values and icons.
		GUIStyle gs = new GUIStyle (gs_norm);
		gs.font = mo.getCurrentFont ();

		Rect pos = new Rect (32, 22, 32, 32);

		// Everything below indexes statsImages from 0 up to 11, so a non-empty array must hold at
		// least twelve textures.
		if (statsImages.Length > 0) {
            pos.width = 256;
			pos.height = 20;
			Box (pos, getTxtName() + ": " + mainPlayer[id].name, gs);
			pos.y += 20;
			pos.width = 96;
			pos.height = 20;

			BeginArea (pos);
			BeginHorizontal ();
				Box (getTxtLevel() + ":", gs);
				Box (getLvl (mainPlayer[id].idx).ToString (), gs_norm);
			EndHorizontal ();
			EndArea ();

			pos.y += 44;
			pos.height = 32;
			// The same colour rule repeats for every value below. The value is green when either
			// the getC* term or the getMod* term is nonzero; otherwise it is white, or gray when
			// the window lacks focus.
			if (getCFullHealth (mainPlayer [id].idx) != 0 || getModHealth (id) != 0) {
				gs_norm.normal.textColor = Color.green;
			} else {
				gs_norm.normal.textColor = Color.white;
				if (!hasFocus) {
					gs_norm.normal.textColor = Color.gray;
				}
			}
			pos.width = 32;
			Box (pos, statsImages[0], gs_norm );

            pos.x += 32;
			pos.width = 80;
			Box (pos, " " + (int) getFullHeal(id), gs_norm );

			if (getCAC (mainPlayer [id].idx) != 0 || getModAC (id) != 0) {
				gs_norm.normal.textColor = Color.green;
			} else {
				gs_norm.normal.textColor = Color.white;
				if (!hasFocus) {
					gs_norm.normal.textColor = Color.gray;
				}
			}
			pos.x += 80;
			pos.width = 32;
			Box (pos, statsImages[1], gs_norm );

			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + (int)getTotalAC(id), gs_norm );

			if (getCAR (mainPlayer [id].idx) != 0 || getModAR (id) != 0) {
				gs_norm.normal.textColor = Color.green;
			} else {
				gs_norm.normal.textColor = Color.white;
				if (!hasFocus) {
					gs_norm.normal.textColor = Color.gray;
				}
			}
			pos.x += 80;
			pos.width = 32;
			Box (pos, statsImages[2], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + (int) getTotalAR(id), gs_norm );
			// Steps back from x=288 to 256 and then up 48 to y=38. This places attack damage at
			// the top right, beside the name and level rows, rather than on the health/AC/AR row
			// at y=86.
			pos.x -= 32;
			if (getCAD (mainPlayer [id].idx) != 0 || getModAD (id) != 0) {
				gs_norm.normal.textColor = Color.green;
			} else {
				gs_norm.normal.textColor = Color.white;
				if (!hasFocus) {
					gs_norm.normal.textColor = Color.gray;
				}
			}
            pos.y -= 48;
            pos.width = 32;
            Box (pos, statsImages[3], gs_norm );
            pos.x += 32;
            pos.width = 80;

			Box (pos, " " + (int) getAttackDamage(id), gs_norm );

            // Returns to the left edge one row below health. From y=38, adding 80 gives y=118.
            pos.y += 80;
            pos.x = 32;
			//Max Stam
			if (getCMaxStam (mainPlayer [id].idx) != 0 || getModStam (id) != 0) {
				gs_norm.normal.textColor = Color.green;
			} else {
				gs_norm.normal.textColor = Color.white;
				if (!hasFocus) {
					gs_norm.normal.textColor = Color.gray;
				}
			}
            pos.width = 32;
			Box (pos, statsImages[10], gs_norm );

            pos.x += 32;
			pos.width = 80;
			Box (pos, " " + (int) getFullStam(id), gs_norm );
			//Max Mana
			if (getCMaxMana (mainPlayer [id].idx) != 0 || getModMana (id) != 0) {
				gs_norm.normal.textColor = Color.green;
			} else {
				gs_norm.normal.textColor = Color.white;
				if (!hasFocus) {
					gs_norm.normal.textColor = Color.gray;
				}
			}
			pos.x += 80;
			pos.width = 32;
			Box (pos, statsImages[11], gs_norm );

			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + (int) getFullMana(id), gs_norm );

			gs_norm.normal.textColor = Color.white;
			if (!hasFocus) {
				gs_norm.normal.textColor = Color.gray;
			}
			// The XP block is a 128x96 layout area at y=166. Total XP shown is getTotalXP plus the
			// current getXP.
			pos.y += 48;
			pos.x = 32;
			pos.width = 128;
			pos.height = 96;

			BeginArea (pos);
			BeginVertical ();
				BeginHorizontal ();
					Box ("XP", gs_norm);
					Space (1);
					Box (": " + getXP(mainPlayer[id].idx), gs_norm);
                EndHorizontal ();
                BeginHorizontal ();
                    Box ("XP to Lvl", gs_norm);
                    Space (1);
					Box (": " +  getXPtoLvl(mainPlayer[id].idx), gs_norm);
				EndHorizontal ();
                BeginHorizontal ();
					Box ("Total XP", gs_norm);
					Space (1);
					Box (": " +  (getTotalXP(mainPlayer[id].idx) + getXP(mainPlayer[id].idx)), gs_norm);
				EndHorizontal ();
			EndVertical ();
			EndArea ();

			//Divider
			pos.y += 64;
			pos.x = 64;
			pos.width = 256;
			pos.height = 32;
			Box (pos, dividerImage, gs_norm );
			//end divider
			//set buttons to allowed or not
			bool isSubMenu = false;
			// Plus/minus controls appear only outside select mode and outside the new-character
			// submenu. A plusMinus texture must also be set, and there must be points left or
			// already spent.
			if (!isInSelectMode) {
				if (!subMenuNewIxlenia) {
					if (plusMinus != null) {
						if (BPs > 0 || BPspent > 0) {
							isSubMenu = true;
						}
					}
				}
			}

			pos.width = 32;
			pos.height = 32;
			pos.x += 32;
			pos.y += 32;

            //Str button
            if (isSubMenu) {
				// drawPM runs before the icon is drawn and returns the updated pending amount. The
				// number shown beside the icon is the stored total plus that pending amount.
				Str = drawPM (mpos, rpos, pos, Str, gs_norm);
			}

			Box (pos, statsImages[4], gs_norm );

            if (getCStr (mainPlayer [id].idx) != 0 || getModStr (id) != 0) {
				gs_norm.normal.textColor = Color.green;
			} else {
				gs_norm.normal.textColor = Color.white;
				if (!hasFocus) {
					gs_norm.normal.textColor = Color.gray;
				}
			}
            pos.x += 32;
			pos.width = 80;
			Box (pos, " " + ((int)getTotalStr(id) + Str), gs_norm );
			pos.width = 32;

			// Stats sit in two columns. The icon for the left column is at x=96, and the right
			// column starts 96 past the left value box (x=128), at 224. Each row then steps back
			// 160 and down 48 (y=262, 310, 358).
			pos.x += 96;
			//Dex button
			if (isSubMenu) {
				Dex = drawPM (mpos, rpos, pos, Dex, gs_norm);
			}
			Box (pos, statsImages[5], gs_norm );
			if (getCDex (mainPlayer [id].idx) != 0 || getModDex (id) != 0) {
				gs_norm.normal.textColor = Color.green;
			} else {
				gs_norm.normal.textColor = Color.white;
				if (!hasFocus) {
					gs_norm.normal.textColor = Color.gray;
				}
			}
            pos.x += 32;
			pos.width = 80;
			Box (pos, " " + ((int)getTotalDex(id) + Dex), gs_norm );
			pos.width = 32;

            pos.x -= 160;
            pos.y += 48;
			//Int button
			if (isSubMenu) {
				Int = drawPM (mpos, rpos, pos, Int, gs_norm);
			}
			Box (pos, statsImages[6], gs_norm );
			if (getCInt (mainPlayer [id].idx) != 0 || getModInt (id) != 0) {
				gs_norm.normal.textColor = Color.green;
			} else {
				gs_norm.normal.textColor = Color.white;
				if (!hasFocus) {
					gs_norm.normal.textColor = Color.gray;
				}
			}
            pos.x += 32;
			pos.width = 80;
			Box (pos, " " +((int) getTotalInt(id) +  Int), gs_norm);
			pos.width = 32;
			pos.x += 96;
			//Wis button
			if (isSubMenu) {
				Wis = drawPM (mpos, rpos, pos, Wis, gs_norm);
			}
			Box (pos, statsImages[7], gs_norm );
			if (getCWis (mainPlayer [id].idx) != 0 || getModWis (id) != 0) {
				gs_norm.normal.textColor = Color.green;
			} else {
				gs_norm.normal.textColor = Color.white;
				if (!hasFocus) {
					gs_norm.normal.textColor = Color.gray;
				}
			}
            pos.x += 32;
			pos.width = 80;
			Box (pos," " + ((int) getTotalWis(id) + Wis), gs_norm );

			pos.width = 32;
			pos.x -= 160;
			pos.y += 48;
			//Con button
			if (isSubMenu) {
				Con = drawPM (mpos, rpos, pos, Con, gs_norm);
			}
			Box (pos, statsImages[8], gs_norm );
			if (getCCon (mainPlayer [id].idx) != 0 || getModCon (id) != 0) {
				gs_norm.normal.textColor = Color.green;
			} else {
				gs_norm.normal.textColor = Color.white;
				if (!hasFocus) {
					gs_norm.normal.textColor = Color.gray;
				}
			}
            pos.x += 32;
			pos.width = 80;
			Box (pos," " + ((int) getTotalCon(id) + Con), gs_norm );
			pos.width = 32;
			pos.x += 96;
			//Luck button
			if (isSubMenu) {
				Lck = drawPM (mpos, rpos, pos, Lck, gs_norm);
			}
			Box (pos, statsImages[9], gs_norm );
			if (getCLck (mainPlayer [id].idx) != 0 || getModLck (id) != 0) {
				gs_norm.normal.textColor = Color.green;
			} else {
				gs_norm.normal.textColor = Color.white;
				if (!hasFocus) {
					gs_norm.normal.textColor = Color.gray;
				}
			}
			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + ((int) getTotalLck(id) + Lck), gs_norm );
			pos.width = 32;
			pos.x -= 160;
			gs_norm.normal.textColor = Color.white;
			if (!hasFocus) {
				gs_norm.normal.textColor = Color.gray;
			}
			//Divider
			pos.x = 64;
			pos.y += 32;
			pos.width = 256;
			pos.height = 32;
			Box (pos, dividerImage, gs_norm );
			//end divider


			//BP
			pos.x = 0;
			pos.y += 32;
			pos.width = 256;
			pos.height = 40;
			// The point counter is drawn only while points remain or some are staged. gs is
			// rebuilt on every call, so the upper-right alignment set here does not carry over.
			if (BPs != 0 || BPspent != 0) {
				BeginArea (pos);
				BeginVertical ();
				BeginHorizontal ();
				gs.alignment = TextAnchor.UpperRight;
				Box (getTxtBP () + ":", gs);
				Box (" " + BPs, gs_norm);
				EndHorizontal ();
				EndVertical ();
				EndArea ();
			}
			//end BP
		}
		// Outside the statsImages block, so the save button can appear even without stat images.
		// It sits 64x64 near the window's bottom-right corner.
		if (BPspent > 0) {
			pos = new Rect (rpos.width - 170, rpos.height - 73, 64, 64);
			Texture2D im3 = save;
			// The hover test needs screen coordinates, so the window offset is added to a copy
			// while pos stays window-local for Button.
			Rect help_rect = pos;
			help_rect.x += rpos.x;
			help_rect.y += rpos.y;
			if (mo.isMouseOverButton (mpos, help_rect, null)) {
				im3 = save_over;
			}
			if (Button (pos, im3, gs_norm)) {

				// The click sound plays only if an AudioSource is attached, then the staged build
				// is passed to saveBuild.
				if (gameObject.audio) {
					gameObject.audio.Play ();
				}
				saveBuild (id);
			}
		}


		// The 16x16 help icon at the bottom left toggles drawStatsOverLay. Its tooltip text is
		// taken from mo.help_tooltip, indexed by the current language id.
		if (hudHelp) {
			Texture2D im2 = hudHelp;
			Rect pos2 = new Rect (12, rpos.height - 32, 16, 16);
			Rect help_rect = pos2;
			help_rect.x += rpos.x;
			help_rect.y += rpos.y;
			if (mo.isMouseOverButton (mpos, help_rect, mo.help_tooltip [mo.getCurLangID ()])) {
				im2 = hudHelp_over;
			}
			if (Button (pos2, im2, gs_norm)) {
				drawStatsOverLay = !drawStatsOverLay;
			}
		}
	}

	/// <summary>
	/// Read-only version of the stats window for a group, with no modifier colours, XP block or
	/// point controls. It draws nothing at all when httpM is not set.
	/// </summary>
	public void IxleniaGroupStatsWindow(Rect rpos, bool hasFocus, int groupID) {
		if (!httpM)
			return;
		
		// groupStats is filled by reference on every draw, so the values shown are whatever httpM
		// holds at that pass.
		httpM.getStats (groupID, ref groupStats);

		Vector3 mpos = Input.mousePosition;
		mpos.y = Screen.height - mpos.y;
		GUIStyle gs_norm = new GUIStyle ();
		Font f = mo.getFont (0);
		gs_norm.normal.textColor = Color.white;
		if (!hasFocus)
			gs_norm.normal.textColor = Color.gray;
		gs_norm.alignment = TextAnchor.MiddleLeft;
		gs_norm.font = f;
		GUIStyle gs = new GUIStyle (gs_norm);
		gs.font = mo.getCurrentFont ();

		Rect pos = new Rect (32, 22, 32, 32);

		if (statsImages.Length > 0) {
			pos.width = 256;
			pos.height = 20;
			Box (pos, getTxtName() + ": " + groupStats.name, gs);

			pos.y += 20;
			pos.width = 96;
			pos.height = 20;

			Box (pos, getTxtLevel() + ": " + groupStats.Level, gs);
			pos.y += 44;
			pos.height = 32;
			// Every value uses the focus colour only. There is no green highlight here because no
			// modifier data is consulted.
			gs_norm.normal.textColor = Color.white;
			if (!hasFocus) {
				gs_norm.normal.textColor = Color.gray;
			}
			pos.width = 32;
			Box (pos, statsImages[0], gs_norm );

			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + groupStats.fullHealthPoints, gs_norm );

			pos.x += 80;
			pos.width = 32;
			Box (pos, statsImages[1], gs_norm );

			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + groupStats.AC, gs_norm );

			pos.x += 80;
			pos.width = 32;
			Box (pos, statsImages[2], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + groupStats.AR, gs_norm );
			pos.x -= 32;

			pos.y -= 48;
			pos.width = 32;
			Box (pos, statsImages[3], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + groupStats.attackHitPoints, gs_norm );

			pos.y += 80;
			pos.x = 32;
			//Max Stam
			pos.width = 32;
			Box (pos, statsImages[10], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + groupStats.maxStam, gs_norm );

			pos.x += 80;
			pos.width = 32;
			Box (pos, statsImages[11], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + groupStats.maxMana, gs_norm );
			gs_norm.normal.textColor = Color.white;
			if (!hasFocus) {
				gs_norm.normal.textColor = Color.gray;
			}
			// These offsets repeat the player window's XP-block spacing (48 then 64) without
			// drawing anything. This keeps the divider and stat grid at the same y positions, 230
			// and 262, as in the player window.
			pos.y += 48;
			pos.x = 32;
			pos.width = 128;
			pos.height = 96;

			pos.y += 64;
			pos.x = 64;
			pos.width = 256;
			pos.height = 32;
			Box (pos, dividerImage, gs_norm );

			pos.width = 32;
			pos.height = 32;
			pos.x += 32;
			pos.y += 32;

			//Str
			Box (pos, statsImages[4], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + groupStats.Str, gs_norm );
			pos.width = 32;

			pos.x += 96;
			//Dex
			Box (pos, statsImages[5], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + groupStats.Dex, gs_norm );
			pos.width = 32;

			pos.x -= 160;
			pos.y += 48;
			//Int
			Box (pos, statsImages[6], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + groupStats.Int, gs_norm );	
			pos.width = 32;

			pos.x += 96;
			//Wis
			Box (pos, statsImages[7], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos," " + groupStats.Wis, gs_norm );
			pos.width = 32;

			pos.x -= 160;
			pos.y += 48;
			//Con
			Box (pos, statsImages[8], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos," " + groupStats.Con, gs_norm );	
			pos.width = 32;

			pos.x += 96;
			//Luck
			Box (pos, statsImages[9], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + groupStats.Lck, gs_norm );	
			pos.width = 32;

			pos.x -= 160;
			gs_norm.normal.textColor = Color.white;
			if (!hasFocus) {
				gs_norm.normal.textColor = Color.gray;
			}

			pos.x = 64;
			pos.y += 32;
			pos.width = 256;
			pos.height = 32;
			Box (pos, dividerImage, gs_norm );

			//BP
			pos.x = 0;
			pos.y += 32;
			pos.width = 256;
			pos.height = 40;
		}
		if (hudHelp) {
			Texture2D im2 = hudHelp;
			Rect pos2 = new Rect (12, rpos.height - 32, 16, 16);
			Rect help_rect = pos2;
			help_rect.x += rpos.x;
			help_rect.y += rpos.y;
			if (mo.isMouseOverButton (mpos, help_rect, mo.help_tooltip [mo.getCurLangID ()])) {
				im2 = hudHelp_over;
			}
			if (Button (pos2, im2, gs_norm)) {
				drawStatsOverLay = !drawStatsOverLay;
			}
		}
	}

	/// <summary>
	/// Same read-only layout as the group window, sourced from henchMan for the name and henchmanKA
	/// for every number. Both must be set whenever statsImages is non-empty.
	/// </summary>
	public void IxleniaHenchieStatsWindow(Rect rpos, bool hasFocus) {

		Vector3 mpos = Input.mousePosition;
		mpos.y = Screen.height - mpos.y;
		GUIStyle gs_norm = new GUIStyle ();
		Font f = mo.getFont (0);
		gs_norm.normal.textColor = Color.white;
		if (!hasFocus)
			gs_norm.normal.textColor = Color.gray;
		gs_norm.alignment = TextAnchor.MiddleLeft;
		gs_norm.font = f;
		GUIStyle gs = new GUIStyle (gs_norm);
		gs.font = mo.getCurrentFont ();

		Rect pos = new Rect (32, 22, 32, 32);

		if (statsImages.Length > 0) {
			pos.width = 256;
			pos.height = 20;
			Box (pos, getTxtName() + ": " + henchMan.name, gs);

			pos.y += 20;
			pos.width = 96;
			pos.height = 20;

			Box (pos, getTxtLevel() + ": " + henchmanKA.Level, gs);
			pos.y += 44;
			pos.height = 32;
			gs_norm.normal.textColor = Color.white;
			if (!hasFocus) {
				gs_norm.normal.textColor = Color.gray;
			}
			pos.width = 32;
			Box (pos, statsImages[0], gs_norm );

			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + henchmanKA.getFullHealthPoints(), gs_norm );

			pos.x += 80;
			pos.width = 32;
			Box (pos, statsImages[1], gs_norm );

			pos.x += 32;
			pos.width = 80;
			// AC, AR, stamina, mana and the six stats are cast to int before display. Health and
			// attack points are shown as their own types.
			Box (pos, " " + (int)henchmanKA.AC, gs_norm );

			pos.x += 80;
			pos.width = 32;
			Box (pos, statsImages[2], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + (int)henchmanKA.AR, gs_norm );
			pos.x -= 32;

			pos.y -= 48;
			pos.width = 32;
			Box (pos, statsImages[3], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + henchmanKA.attackHitPoints, gs_norm );

			pos.y += 80;
			pos.x = 32;
			//Max Stam
			pos.width = 32;
			Box (pos, statsImages[10], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + (int) henchmanKA.maxStam, gs_norm );

			pos.x += 80;
			pos.width = 32;
			Box (pos, statsImages[11], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + (int)henchmanKA.maxMana, gs_norm );
			gs_norm.normal.textColor = Color.white;
			if (!hasFocus) {
				gs_norm.normal.textColor = Color.gray;
			}
			// Spacing only: it keeps the divider at y=230 to match the other two windows.
			pos.y += 48;
			pos.x = 32;
			pos.width = 128;
			pos.height = 96;

			pos.y += 64;
			pos.x = 64;
			pos.width = 256;
			pos.height = 32;
			Box (pos, dividerImage, gs_norm );

			pos.width = 32;
			pos.height = 32;
			pos.x += 32;
			pos.y += 32;

			//Str
			Box (pos, statsImages[4], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos, " " +(int) henchmanKA.Str, gs_norm );
			pos.width = 32;

			pos.x += 96;
			//Dex
			Box (pos, statsImages[5], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + (int)henchmanKA.Dex, gs_norm );
			pos.width = 32;

			pos.x -= 160;
			pos.y += 48;
			//Int
			Box (pos, statsImages[6], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + (int)henchmanKA.Int, gs_norm );	
			pos.width = 32;

			pos.x += 96;
			//Wis
			Box (pos, statsImages[7], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos," " + (int)henchmanKA.Wis, gs_norm );
			pos.width = 32;

			pos.x -= 160;
			pos.y += 48;
			//Con
			Box (pos, statsImages[8], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos," " +(int) henchmanKA.Con, gs_norm );	
			pos.width = 32;

			pos.x += 96;
			//Luck
			Box (pos, statsImages[9], gs_norm );
			pos.x += 32;
			pos.width = 80;
			Box (pos, " " + (int)henchmanKA.Lck, gs_norm );	
			pos.width = 32;

			pos.x -= 160;
			gs_norm.normal.textColor = Color.white;
			if (!hasFocus) {
				gs_norm.normal.textColor = Color.gray;
			}

			pos.x = 64;
			pos.y += 32;
			pos.width = 256;
			pos.height = 32;
			Box (pos, dividerImage, gs_norm );

			//BP
			pos.x = 0;
			pos.y += 32;
			pos.width = 256;
			pos.height = 40;
		}
		if (hudHelp) {
			Texture2D im2 = hudHelp;
			Rect pos2 = new Rect (12, rpos.height - 32, 16, 16);
			Rect help_rect = pos2;
			help_rect.x += rpos.x;
			help_rect.y += rpos.y;
			if (mo.isMouseOverButton (mpos, help_rect, mo.help_tooltip [mo.getCurLangID ()])) {
				im2 = hudHelp_over;
			}
			if (Button (pos2, im2, gs_norm)) {
				drawStatsOverLay = !drawStatsOverLay;
			}
		}
	}

	/// <summary>
	/// Allocates the three colour groups and their selections only when clrGroup is null, so
	/// repeated calls keep the existing choices. Each selection starts at -1.
	/// </summary>
	public void initMaxColourSelect() {
		if (clrGroup == null) {
			clrGroup = new IxleniaSelect.skin_clr_s[3];
			clrSelects = new int[3];
			for (int i = 0; i < 3; i++) clrSelects[i] = -1;
		}
	}

	/// <summary>
	/// Stores the new limit and resets the selected index to 0. It also nulls clrGroup so the next
	/// initMaxColourSelect call rebuilds it. clrSelects is written in place, so it must already
	/// exist, i.e. initMaxColourSelect has run at least once.
	/// </summary>
	public void setMaxColourSelect(int sel) {
		maxColSel = sel;
		clrSelected = 0;
		clrGroup = null;
		for(int i=0;i<3;i++) clrSelects[i] = -1;
	}

	/// <summary>
	/// Sets the atDyeVender flag directly from inBool.
	/// </summary>
	public void setAtDyeVender(bool inBool){
		atDyeVender = inBool;
	}
}
