/*
 * Draws and handles a character colour window. It has a save button, a column of realm buttons,
 * three colour slots and a 7-wide swatch grid. The grid is sampled from the selected realm
 * texture, and clicking it fills a colour group that goes to a ColourEngine, the colour GUI or a
 * dye vendor. Swatch images are made by tinting a mask texture pixel by pixel, and they are
 * released through tt when the palette is rebuilt or cleared. A second part manages a paper-doll
 * copy for each mainPlayer entry: it loads surface colours and sizes through pinned arrays, edits
 * armour texture indices and copies the doll's colours and textures back onto the live model.
 * State such as clrGroup, clrSelects, skinClrs, realmSelected and newIxleniaMenuCurrentID lives in
 * fields of the partial class.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using System.Text;

public partial class IxleniaSelect : MonoBehaviour {
	
	//draw main gui
	public void IxleniaColorWindow(Rect rpos, bool hasFocus) {
		
		// On the first draw after a reset, when a colour GUI exists, the colour group and slot
		// selections are taken from it so earlier picks show up.
		if(ceGUI && clrGroup == null) {
			
			clrGroup = ceGUI.getClrGroup();
			clrSelects = ceGUI.getClrSelects();
		}
		
		int n;
		// Fallback when no group was obtained: three empty slots, each set to -1, which the slot
		// drawing below treats as "no palette choice".
		if(clrGroup == null) {
			clrGroup = new skin_clr_s[3];
			clrSelects = new int[3];
			for(n=0;n<3;n++) {
				clrSelects[n] = -1;
			}
		}
		
		Vector3 p = Input.mousePosition;
		// Input measures mouse y from the bottom of the screen, while GUI rects measure from the
		// top, so y is flipped before the hover tests.
		p.y = Screen.height-p.y;
		
		// Save button is 64x64, centred horizontally, 76 pixels above the window bottom, in
		// window-local coordinates; e.g. a 400x300 window gives x=168, y=224.
		Rect r = new Rect(rpos.width*0.5f-32,rpos.height-76,64,64);
		
		Texture2D img = save;

		// GUI.Button takes the window-local rect, but the hover test compares screen mouse
		// coordinates, so a copy shifted by the window origin is used for it.
		Rect rr = r;
		rr.x += rpos.x;
		rr.y += rpos.y;
		GUIStyle style = new GUIStyle();
		if(!atDyeVender) {
			if(mo.isMouseOverButton(p,rr,null)) {
				img = save_over;
			}
			
			// Saving first drops the palette textures and slot state. A new character is then
			// stored under the next ID and the start screen reloads; otherwise only modelType is
			// saved under a new ID.
			if(GUI.Button(r,img,style)) {
				clearClrGroups();
				newIxlenia = false;
				if(ceGUI) ceGUI.closeGui();
				if(subMenuNewIxlenia) {
					
					// The part of the object name before the first '(' is used as the model type.
					string[] type = mainPlayer[newIxleniaMenuCurrentID].ixlenia.name.Split('(');
				
					// The new ID is one above the current maximum, e.g. a maximum of 7 gives 8.
					maxID = getMaxID();
					maxID++;
					ID = maxID;
					
					mainPlayer[newIxleniaMenuCurrentID].ID = ID;	
					
					saveIxlenia(ID,type[0]);
					saveCurrentID(ID);
					
					saveIxleniaColours(newIxleniaMenuCurrentID,mainPlayer[newIxleniaMenuCurrentID].ixlenia);
					
					//remove ixlenia
					mainPlayer[newIxleniaMenuCurrentID].ixlenia.active = false;
					// Moves to the next character in the menu, clamped to the last index so it
					// never runs past mainPlayer.
					newIxleniaMenuCurrentID++;
					if(newIxleniaMenuCurrentID > mainPlayer.Length-1) {
						newIxleniaMenuCurrentID = mainPlayer.Length-1;
					}
					
					if(isDemoMode) Application.LoadLevel("StartScreen_demo");
					else Application.LoadLevel("StartScreen");
				}
				else {
					maxID = getMaxID();
					maxID++;
					ID = maxID;
					saveIxlenia(maxID,modelType);
				}
			}
		}
		else if(dyeVender != null) {
			if(mo.isMouseOverButton(p,rr,null)) {
				img = save_over;
			}
			// At a dye vendor the button only asks the vendor to save; nothing is written here.
			if(GUI.Button(r,img,style)) {
				dyeVender.saveIt();
			}
		}
		//realms
		r.x = 16;
		// Realm buttons reuse the 64x64 rect in a column 66 pixels apart from y=96; from index 4
		// on, the column restarts at the right edge, so realms 0-3 sit left and the rest sit
		// right.
		r.y = 96;
		for(n=0;n<realms.Length;n++) {
			if(n==4) {
				r.x = rpos.width-64-16;
				r.y = 96;
			}
			
			if(GUI.Button(r,realms[n],style)) {
				realmSelected = n;
			}
			
			// LoadRealmClrs runs every frame for the selected realm, but it only rebuilds when
			// lastRealmSelected differs.
			if(realmSelected == n) {
				
				GUI.Box(r,realm_over,style);
				
				//find the realm skin
				LoadRealmClrs(realmSelected);
			}
			else {
				rr = r;
				rr.x += rpos.x;
				rr.y += rpos.y;
				if(mo.isMouseOverButton(p,rr,null)) {
					GUI.Box(r,realm_over,style);
				}
			}
			
			r.y += 66;
		}
		
		//colour selects
		r.x = 112;
		// Slot buttons are 32x32 from x=112 and 64 apart: slot 0 at 112, slot 1 at 176, slot 2 at
		// 240.
		r.y = 22;
		r.width = 32;
		r.height = 32;
		for(n=0;n<maxColSel;n++) {
			if(GUI.Button(r,col_sel,style)) {
				clrSelected = n;
			}
			
			//if color select selected, draw color selected
			if(clrSelects != null) {
				// A slot shows its chosen colour's image only after a swatch has been assigned to
				// it.
				if(clrSelects[n] != -1) {
					if(clrGroup != null) {
						GUI.Box(r,clrGroup[n].img,style);
					}
				}
			}
			
			if(n == clrSelected) {
				if(col_select_imgs != null) {
					if(n < col_select_imgs.Length) {
						GUI.Box(r,col_select_imgs[n],style);
					}
				}
			}
			
			r.x += 64;
		}
		
		//colour skin DB
		r.y = 64;
		// The grid is 10 rows by 7 columns of 32-pixel cells starting at (80,64). num walks
		// skinClrs in row-major order, so cell (m,l) shows entry m*7+l while entries remain.
		int num=0;
		int m,l;
		for(m=0;m<10;m++) {
			r.x = 80;
			for(l=0;l<7;l++) {
				if(skinClrs != null) {
					if(num < skinClrs.Length) {
						GUI.Box(r,skinClrs[num].img,style);
						num++;
					}
				}

				// A click stores the cell index in the active slot, e.g. row 2, column 3 gives 17.
				// makeClrGroup receives the cell position, which the selection markers below draw
				// at.
				if(GUI.Button(r,col_sel,style)) {
					clrSelects[clrSelected] = m*7+l;
					makeClrGroup(r.x,r.y);
					if(atDyeVender)
						applyDyeVenderColour();
					else
						applyColourGroup();
				}
				r.x += 32;
			}
			r.y += 32;
		}
		
		//draw selections
		if(clrGroup != null && skinClrs != null) {
			// A marker is drawn only for groups from the current realm whose stored colour still
			// equals the palette entry at their index, so picks from another palette are not
			// marked here.
			for(n=0;n<clrGroup.Length;n++) {
				if(clrGroup[n].realm == realmSelected) {
					if(clrGroup[n].clr == skinClrs[clrGroup[n].clrnum].clr) {
						r.x = clrGroup[n].pos.x;
						r.y = clrGroup[n].pos.y;
						r.width = 32;
						r.height = 32;
						if(col_select_imgs != null)
							GUI.Box(r,col_select_imgs[n],style);
					}
				}
			}
		}
		
	}
	
	public void setDyeVender(dyeVenderTrig inDyeVender) {
		dyeVender = inDyeVender;
	}
	
	//apply clr group to ixlenia
	private void applyDyeVenderColour() {
		if(dyeVender) {
			dyeVender.setColour(clrGroup,clrSelects);
		}
	}
	
	/// <summary>
	/// Pushes slot 0's colour into the active character's ColourEngine. Colours are stored as 0-255
	/// values, so a component of 0.5 becomes 127.5. The method does nothing without a colour GUI.
	/// </summary>
	private void applyColourGroup() {
		
		if(ceGUI == null) return;
		
		int num;
		int [] types = new int[0];
		Vector4[] colours;
		
		ColourEngine colour = (ColourEngine) mainPlayer[newIxleniaMenuCurrentID].ixlenia.GetComponent(typeof(ColourEngine));
		colour.enabled = true;
		
		colour.getSurfaceColours(out num,out types,out colours);
		
		string[] type = mainPlayer[newIxleniaMenuCurrentID].ixlenia.name.Split('(');
		
		string mtype = type[0];
		
		colour.setNoUseCache(true);
		colour.setIsPlayer(true);

		// Part 0: the first surface entry takes the colour, and the skin is regenerated from the
		// stored surfaces.
		if(ceGUI.getSelectedPart() == 0) {
			
			colours[0].x = clrGroup[0].clr.r*255;
			colours[0].y = clrGroup[0].clr.g*255;
			colours[0].z = clrGroup[0].clr.b*255;
			colours[0].w = clrGroup[0].clr.a*255;
			
			colour.storeSurfaceColours(mtype,num,types,colours);
									
			colour.doSkin();
		}

		// For make-up, only the first surface whose type matches the engine's make-up type is
		// recoloured. The redraw is then picked by type: 8 claws, 3 or 4 face, 5 or 6 tattoos, 7
		// toe nails. Any other type is stored without a redraw.
		if(ceGUI.isMakeUpStuff()) {
			int type2 = colour.getMakupNum(ceGUI.getMakupNum());
			for(int l=0;l<types.Length;l++) {
				if(types[l] == type2) {
					colours[l].x = clrGroup[0].clr.r*255;
					colours[l].y = clrGroup[0].clr.g*255;
					colours[l].z = clrGroup[0].clr.b*255;
					colours[l].w = clrGroup[0].clr.a*255;
					
					colour.storeSurfaceColours(mtype,num,types,colours);
					switch(type2) {
					case 8: colour.doClaws();break;
					case 3: colour.doFace();break;
					case 4: colour.doFace();break;
					case 5: colour.doTattoos();break;
					case 6: colour.doTattoos();break;
					case 7: colour.doToeNails();break;
					}
					break;
				}
			}
		}
		else {
			// Outside make-up, the surfaces are stored as read, and the whole group and selections
			// go to the colour GUI.
			colour.storeSurfaceColours(mtype,num,types,colours);
			ceGUI.setColour(clrGroup,clrSelects);
		}
	}
	
	
	/// <summary>
	/// Resets slot and palette state and frees swatch textures through tt. Setting
	/// lastRealmSelected to -1 makes the next draw rebuild the palette, even for realm 0.
	/// </summary>
	public void clearClrGroups() {
		
		if(clrSelects != null) {
		    for(int n = 0; n < 3; n++) {
				clrSelects[n] = -1;
			}
		}
		// clrGroup is also nulled below, so the next window draw recreates both arrays together.
		clrSelects = null;
					
		if(skinClrs != null && skinClrs.Length > 0) {	
			for(int n=0;n<skinClrs.Length;n++) {
				if(skinClrs[n].img)
					tt.removeTexture2D(skinClrs[n].img);
			}
		}
		skinClrs = null;
		
		if(clrGroup != null && clrGroup.Length > 0) {	
			for(int n=0;n<clrGroup.Length;n++) {
				if(clrGroup[n].img) {
					tt.removeTexture2D(clrGroup[n].img);
				}
			}
		} 
		clrGroup = null;
		
		realmSelected		= 0;
		clrSelected		= 0;
		lastRealmSelected 	= -1;
	}
	
	//load the realm colours
	private void LoadRealmClrs(int rs) {
		
		// Rebuilds the palette only when the realm changes and a mask image and realm textures
		// exist; out-of-range realm indices are ignored.
		if(col_img != null && realm_skins != null && rs < realm_skins.Length) {
			if(lastRealmSelected != rs) {
				
				lastRealmSelected = rs;
				
				Texture2D realm = realm_skins[lastRealmSelected];
				
				//remove skin cols
				if(skinClrs != null && skinClrs.Length > 0) {
					for(int n=0;n<skinClrs.Length;n++) {
						if(skinClrs[n].img)
							tt.removeTexture2D(skinClrs[n].img);
					}
				}
				
				// Room for 75 swatches. Sampling reads cell centres every 32 pixels from 16,
				// stopping before the last 32-pixel strip; a 256x256 texture gives y and x of
				// 16..208, so 7x7 = 49 entries. The remaining entries keep a null image.
				int num=75;
				skinClrs = new skin_clr_s[num];
				
				num=0;
				//get pixls, and store in skinClrs
				for(int y=16;y<realm.height-32;y+=32) {
					for(int x=16;x<realm.width-32;x+=32) {
						skinClrs[num].clr = realm.GetPixel(x,y);
						
						applySoft_s aSoft;
						aSoft.clr = new Color[1] {skinClrs[num].clr};
						aSoft.mask = new Texture2D[1] {col_img};
						aSoft.mixIt = new int[1] {0};
						aSoft.origTex = new Texture2D[1] {col_img};
						// Each swatch gets a new 32x32 texture from tt. col_img serves as both
						// mask and original, and mixIt is 0, so masked pixels become mask times
						// the sampled colour.
						aSoft.tex = new Texture2D[1] {tt.newTexture2D(this.gameObject,32,32,false)};
						aSoft.clrCnt = 1;
						applySoftClrMask(aSoft);
						skinClrs[num].img = aSoft.tex[0];
						
						num++;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Per pixel: where the mask's r, g and b are all nonzero, each channel becomes (mixIt ?
	/// original*(1-mask) : 0) + mask*colour, and alpha is copied. Other pixels are copied from the
	/// original. E.g. mask 0.5, original 0.8, colour 0.6 with mixing gives 0.4+0.3 = 0.7. Indexing
	/// uses the first mask's size for every array.
	/// </summary>
	private void applySoftClrMask(applySoft_s aSoft) {
		
		if(aSoft.clrCnt > 0 && aSoft.origTex[0] != null) {
			
			Color [] final_colors = aSoft.tex[0].GetPixels(0);
			
			Color[] orig_colors = aSoft.origTex[0].GetPixels(0);
			
			for(int clrNum=0;clrNum < aSoft.clrCnt; clrNum++) {
				
				Color[] mask_colors = aSoft.mask[clrNum].GetPixels(0);
				
				if(clrNum < aSoft.origTex.Length) {
					for(int y=0;y<aSoft.mask[0].height;y++) {
						
						int pos = y*aSoft.mask[0].width;
						
						for(int x=0;x<aSoft.mask[0].width;x++) {
							if(mask_colors[(pos+x)].r != 0 
							&& 	mask_colors[(pos+x)].g != 0 
							&& 	mask_colors[(pos+x)].b != 0) {
								
								//softmask color
								if(aSoft.mixIt[clrNum] != 0)
									final_colors[(pos+x)].r = orig_colors[(pos+x)].r*(1-mask_colors[(pos+x)].r);
								else
									final_colors[(pos+x)].r = 0;
									
								final_colors[(pos+x)].r += mask_colors[(pos+x)].r * aSoft.clr[clrNum].r;
								
								if(aSoft.mixIt[clrNum] != 0)
									final_colors[(pos+x)].g = orig_colors[(pos+x)].g*(1-mask_colors[(pos+x)].g);
								else
									final_colors[(pos+x)].g = 0;
									
								final_colors[(pos+x)].g += mask_colors[(pos+x)].g * aSoft.clr[clrNum].g;
								
								if(aSoft.mixIt[clrNum] != 0)
									final_colors[(pos+x)].b = orig_colors[(pos+x)].b*(1-mask_colors[(pos+x)].b);								
								else
									final_colors[(pos+x)].b = 0;
									
								final_colors[(pos+x)].b += mask_colors[(pos+x)].b * aSoft.clr[clrNum].b;
								
								final_colors[(pos+x)].a = orig_colors[(pos+x)].a;
							}
							else {
								final_colors[(pos+x)].r = orig_colors[(pos+x)].r;
								final_colors[(pos+x)].g = orig_colors[(pos+x)].g;
								final_colors[(pos+x)].b = orig_colors[(pos+x)].b;
								final_colors[(pos+x)].a = orig_colors[(pos+x)].a;
							}
						}
					}
				}
				
				// orig_colors now points at the output buffer, so each further colour layer blends
				// over what earlier layers wrote.
				orig_colors = final_colors;
			}
			
			aSoft.tex[0].SetPixels(final_colors,0);
			aSoft.tex[0].Apply();
		}
	}
	
	
	public void setDBID(int inID) {
		ID = inID;
	}
	
	public int getDBID(int id) {
		return mainPlayer[id].ID;
	}
	
	public GameObject getPaperDoll(int id) {
		return mainPlayer[id].paperDoll;
	}
	
	/// <summary>
	/// id is an index into mainPlayer; its stored ID is what the surface and size lookups take.
	/// </summary>
	public int getMaxColourSurfaces(int id) {
		return getMaxSurfaces(mainPlayer[id].ID);
	}
	
	public int getMaxBoneSizes(int id) {
		return getMaxSizes(mainPlayer[id].ID);
	}
	
	/// <summary>
	/// On the first call the paper doll is built and loaded; on later calls the existing one is
	/// reactivated. Either way, paper-doll colouring is switched off at the end.
	/// </summary>
	public void setupDoll(int id) {
		
		if(mainPlayer[id].paperDoll == null) {
			StringBuilder str = new StringBuilder(256);
			
			// The model type is written into a 256-capacity builder and used as the resource name
			// to instantiate.
			getMType(mainPlayer[id].ID,str);
		
			string type = str.ToString();
		
			mainPlayer[id].paperDoll = (GameObject)Instantiate(LoadResource("_selectIxlenia",type,typeof(GameObject)));
		
			// Doll scale: y is forced to 1, and x and z are capped at 1.
			Vector3 ls = mainPlayer[id].paperDoll.transform.localScale;
			ls.y = 1;
			if(ls.x > 1) ls.x = 1;
			if(ls.z > 1) ls.z = 1;
			mainPlayer[id].paperDoll.transform.localScale = ls;
			
			//original data colours
			int m = getMaxSurfaces(mainPlayer[id].ID);
		
			if(m > 0) {
			
				//_selectIxlenia
				ColourEngine colour = (ColourEngine) mainPlayer[id].paperDoll.GetComponent(typeof(ColourEngine));
				colour.textureSize = ColourEngine.TEXSIZE.NONE;
			
				// The arrays are sized to the surface count and pinned so getSurfaces can fill
				// them through their addresses. They are freed right after the call, before the
				// engine reads them.
				Vector4[] c = new Vector4[m];
				int[] types = new int[m];
						
				GCHandle hc1 = GCHandle.Alloc(types,GCHandleType.Pinned);	
				GCHandle hc2 = GCHandle.Alloc(c,GCHandleType.Pinned);	
					
				getSurfaces(mainPlayer[id].ID,hc1.AddrOfPinnedObject(),hc2.AddrOfPinnedObject());
				hc2.Free();
				hc1.Free();

				colour.storeSurfaceColours(type,m,types,c);
				colour.setIsPlayer(true);
			
				colour.setDBID(mainPlayer[id].ID);
			
				colour.runColourCode(true);
			
				yRot = 180;
			}
			
			// Bone sizes load the same way into Vector3 entries, stored with storeSurfaceSizes.
			int m2 = getMaxSizes(mainPlayer[id].ID);
			
			if(m2 > 0) {
			
				//_selectIxlenia
				ColourEngine colour2 = (ColourEngine) mainPlayer[id].paperDoll.GetComponent(typeof(ColourEngine));
			
				Vector3[] c2 = new Vector3[m2];
				int[] types2 = new int[m2];
						
				GCHandle hc12 = GCHandle.Alloc(types2,GCHandleType.Pinned);	
				GCHandle hc22 = GCHandle.Alloc(c2,GCHandleType.Pinned);	
				
				getSizes(mainPlayer[id].ID,hc12.AddrOfPinnedObject(),hc22.AddrOfPinnedObject());
				
				hc22.Free();
				hc12.Free();

				colour2.storeSurfaceSizes(type,m2,types2,c2);
				yRot = 180;
			}
			
			
			//setup paperdoll
			inv.loadPaperDoll(id);
		}
		else {
			yRot = 180;
			mainPlayer[id].paperDoll.SetActiveRecursively(true);
			
			inv.setPaperDollItems(id,true);
		}
		
		// Colouring starts off, so closeDoll saves doll colours only if something sets the flag
		// afterwards.
		inv.setPaperDollColoring(false);
	}
	
	/// <summary>
	/// Puts the backed-up texture back on material slot found and removes this object's textures
	/// from tt. found returns to -1 even when there was no backup.
	/// </summary>
	private void restoreFromHighLite(int id) {
		
		if(highLiteBackupTexture != null) {
			//restore highlights
			MeshRenderer renderer = ((MeshRenderer) mainPlayer[id].paperDoll.GetComponent(typeof(MeshRenderer)));
			
			renderer.materials[found].mainTexture = highLiteBackupTexture;
			tt.removeTexture(this.gameObject,true);
		}
		
		highLiteBackupTexture = null;
		found = -1;
	}
	
	
	//setup gui stuff
	public void setArmour(bool forPaperDoll,int id, string inType, int texturePos, bool equiped) {
		
		// Parses inType. "ear" reads index 7 (an 'L' clears left) and a digit at index 8 as column
		// 1-3, choosing x, y or z; a non-digit throws FormatException. "leg" and "arm" read index
		// 9 for 'L' and use column 1. Other prefixes leave column 0, so nothing changes.
		bool left 	= true;
		bool ear 	= false;
		bool leg    = false;
		int column 	= 0;
		
		KWASAni kwas = null;
		if(forPaperDoll) { 
			kwas = (KWASAni) mainPlayer[id].paperDoll.GetComponent(typeof(KWASAni));
		}
		
		if(inType == null)
			return;
		
		if(inType.Length < 4)
			return;
		
		string type = inType.Substring(0,3);
		
		if(type.Equals("ear")) {
			
			if(inType.Length < 9)
				return;
				
			string tmp = inType.Substring(7,1);
			
			if(tmp.Equals("L")) {
				left = false;
			}	
			string tmp2 = inType.Substring(8,1);
			column = int.Parse(tmp2);
			ear = true;
		}
		else
		if(type.Equals("leg") || type.Equals("arm")) {
			
			if(inType.Length < 10)
				return;
				
			string tmp = inType.Substring(9,1);
		
			if(tmp.Equals("L")) {
				left = false;
			}
			column = 1;//arm
			
			if(type.Equals("leg"))
				leg = true;
		}
		
		if(column > 0) {
			
			int m = getMaxSurfaces(mainPlayer[id].ID);
			
			if(m > 0) {
			
				ColourEngine colour;
				
				if(forPaperDoll)
					colour = (ColourEngine) mainPlayer[id].paperDoll.GetComponent(typeof(ColourEngine));
				else	
					colour = (ColourEngine) mainPlayer[id].ixlenia.GetComponent(typeof(ColourEngine));
					
				Vector4[] c = new Vector4[m];
				int[] types = new int[m];
						
				GCHandle hc1 = GCHandle.Alloc(types,GCHandleType.Pinned);	
				GCHandle hc2 = GCHandle.Alloc(c,GCHandleType.Pinned);	
					
				getSurfaces(mainPlayer[id].ID,hc1.AddrOfPinnedObject(),hc2.AddrOfPinnedObject());
				hc2.Free();
				hc1.Free();	
				
				int pos = 0;
				
				// Surfaces are walked as up to 20 groups of 3, with l as the position inside a
				// group, stopping at the count m. Ear surfaces (type 18) use l==0 for left and
				// l==1 for right. Type 19 uses l==0 for legs and l==1 for arms, with left in x and
				// right in y.
				for(int n=0;n<20;n++) {
					for(int l=0;l<3;l++) {
						if(ear && types[pos] == 18) {
							if(left && l==0) {
								switch(column) {
								case 1:
									// Equipping stores texturePos+1, so 0 means nothing worn.
									// Unequipping writes 0 and unmounts the item from the doll's
									// or the character's KWASAni.
									if(equiped)
										c[pos].x = texturePos+1;
									else {
										c[pos].x = 0;
										if(forPaperDoll)
											kwas.UnMount(inType);
										else
											mainPlayer[id].kwas.UnMount(inType);
									}
										break;
								case 2:
									if(equiped)
										c[pos].y = texturePos+1;
									else {
										c[pos].y = 0;
										if(forPaperDoll)
											kwas.UnMount(inType);
										else
											mainPlayer[id].kwas.UnMount(inType);
									}
									break;
								case 3:
									if(equiped)
										c[pos].z = texturePos+1;
									else {
										c[pos].z = 0;
										if(forPaperDoll)
											kwas.UnMount(inType);
										else
											mainPlayer[id].kwas.UnMount(inType);
									}
									break;
								}
							}
							else if(!left && l == 1) {
								switch(column) {
								case 1:
									if(equiped)
										c[pos].x = texturePos+1;
									else {
										c[pos].x = 0;
										if(forPaperDoll)
											kwas.UnMount(inType);
										else
											mainPlayer[id].kwas.UnMount(inType);
									}
									break;
								case 2:
									if(equiped)
										c[pos].y = texturePos+1;
									else {
										c[pos].y = 0;
										if(forPaperDoll)
											kwas.UnMount(inType);
										else
											mainPlayer[id].kwas.UnMount(inType);
									}
									break;
								case 3:
									if(equiped)
										c[pos].z = texturePos+1;
									else {
										c[pos].z = 0;
										if(forPaperDoll)
											kwas.UnMount(inType);
										else
											mainPlayer[id].kwas.UnMount(inType);
									}
									break;
								}
							}
						}
						else if(!ear) {
							if(types[pos] == 19) {
								if((leg && l == 0) || (!leg && l == 1)) {
									if(left) {
										if(equiped)
											c[pos].x = texturePos+1;
										else {
											c[pos].x = 0;
											if(forPaperDoll)
												kwas.UnMount(inType);
											else
												mainPlayer[id].kwas.UnMount(inType);
										}
									}
									//else right
									else {
										if(equiped)
											c[pos].y = texturePos+1;
										else {
											c[pos].y = 0;
											if(forPaperDoll)
												kwas.UnMount(inType);
											else
												mainPlayer[id].kwas.UnMount(inType);
										}
									}
								}
							}
						}
						
						pos++;
						if(pos > m-1)break;
					}
					if(pos > m-1)break;
				}
					
				// Stored under modelType rather than the doll's own type, then re-pinned and saved
				// with count m.
				colour.storeSurfaceColours(modelType,m,types,c);
				
					
				GCHandle hc12 = GCHandle.Alloc(types,GCHandleType.Pinned);	
				GCHandle hc22 = GCHandle.Alloc(c,GCHandleType.Pinned);	
				saveSurfaces(mainPlayer[id].ID,hc12.AddrOfPinnedObject(),hc22.AddrOfPinnedObject(),m);
				hc12.Free();
				hc22.Free();
			}
		}
	}
	
	/// <summary>
	/// Reads the model's current surface colours, stores them back in its engine and saves them
	/// under the ID of mainPlayer[id]. The save button calls this after assigning that ID.
	/// </summary>
	private void saveIxleniaColours(int id,GameObject fromObjColours) {
		
		if(fromObjColours != null) {
			
			ColourEngine colour = (ColourEngine) fromObjColours.GetComponent(typeof(ColourEngine));
			
			if(!colour) return;
			
			int num;
			int [] types;
			Vector4[] colours;
			
			colour.getSurfaceColours(out num,out types,out colours);
			
			string mtype = colour.getModelType();
			
			colour.storeSurfaceColours(mtype,num,types,colours);
			
			GCHandle hc12 = GCHandle.Alloc(types,GCHandleType.Pinned);	
			GCHandle hc22 = GCHandle.Alloc(colours,GCHandleType.Pinned);	
			saveSurfaces(mainPlayer[id].ID,hc12.AddrOfPinnedObject(),hc22.AddrOfPinnedObject(),num);
			hc12.Free();
			hc22.Free();
		}
	}
	
	/// <summary>
	/// Copies the paper doll's look onto the live model. It returns early while the doll's engine
	/// is busy. Steps in order: optional texture removal, packing the doll's materials, storing
	/// colours, saving each material texture, saving the colours and re-registering the materials
	/// with tt.
	/// </summary>
	public void savePDollColours(int id, GameObject fromObjColours, bool clearTextures) {
		
		if(fromObjColours != null) {
			
			//see if working setting cols
			ColourEngine colour = (ColourEngine) fromObjColours.GetComponent(typeof(ColourEngine));
			
			if(colour.IsWorking()) return;
			
			int num=0;
			int [] types;
			Vector4[] colours;
			
			colour.getSurfaceColours(out num,out types,out colours);
			
			string mtype = colour.getModelType();
			
			//remove existing textures
			if(tt) {
				if(clearTextures)
					tt.removeTexture(mainPlayer[id].ixlenia,true);
			}
			
			//save new textures
			PackTexture pack = (PackTexture) mainPlayer[id].ixlenia.GetComponent(typeof(PackTexture)); 
			MeshRenderer renderer = (MeshRenderer) fromObjColours.GetComponent(typeof(MeshRenderer));
			pack.paperDollTex(renderer.materials);
			
			//save textures
			colour = (ColourEngine) mainPlayer[id].ixlenia.GetComponent(typeof(ColourEngine));
			
			colour.storeSurfaceColours(mtype,num,types,colours);
			
			for(int n=0;n<renderer.materials.Length;n++) {
				colour.saveColourTexture(true,mainPlayer[id].ixlenia,n,(Texture2D) renderer.materials[n].mainTexture);
			}
			
			//save colours in DB
			GCHandle hc12 = GCHandle.Alloc(types,GCHandleType.Pinned);	
			GCHandle hc22 = GCHandle.Alloc(colours,GCHandleType.Pinned);	
			saveSurfaces(mainPlayer[id].ID,hc12.AddrOfPinnedObject(),hc22.AddrOfPinnedObject(),num);
			hc12.Free();
			hc22.Free();
			
			//add these back into texture
			if(tt) {
				renderer = (MeshRenderer) mainPlayer[id].ixlenia.GetComponent(typeof(MeshRenderer));
				
				for(int n=0;n<renderer.materials.Length;n++) {
					tt.addMaterial(mainPlayer[id].ixlenia,renderer.materials[n]);
				}
			}
			
			//do weapon if any
			Transform weapon = mainPlayer[id].ixlenia.transform.Find("weapon");

			if(weapon) {
				
				GameObject paperDollWep = inv.getPDollWeapon(id);
				
				if(paperDollWep) {
					renderer 	= (MeshRenderer) paperDollWep.GetComponent(typeof(MeshRenderer));
					pack		= (PackTexture) weapon.gameObject.GetComponent(typeof(PackTexture));
					
					pack.paperDollTex(renderer.materials);
				
					for(int n=0;n<renderer.materials.Length;n++) {
						colour.saveColourTexture(true,weapon.gameObject,n,(Texture2D) renderer.materials[n].mainTexture);
					}
				
					if(tt) {
						renderer = (MeshRenderer) weapon.gameObject.GetComponent(typeof(MeshRenderer));
						for(int n=0;n<renderer.materials.Length;n++) {
							tt.addMaterial(mainPlayer[id].ixlenia,renderer.materials[n]);
						}
					}
					doShethClr(mainPlayer[id].ixlenia.transform.Find("sheth"),weapon.renderer.materials);
				}
			}
		}
	}
	
	/// <summary>
	/// Does nothing while the doll's engine is busy, leaving the doll active so a later call can
	/// close it. Colours are saved only when paper-doll colouring is on.
	/// </summary>
	public void closeDoll(int id) {
		
		if(mainPlayer[id].paperDoll != null) {
			ColourEngine colour = (ColourEngine) mainPlayer[id].paperDoll.GetComponent(typeof(ColourEngine));
			
			if(colour) {
				if(colour.IsWorking()) {
					return;
				}
			
				if(inv.getPaperDollColoring()) {
					//get colours
					savePDollColours(id, mainPlayer[id].paperDoll, true);
				}
			}
						
			mainPlayer[id].paperDoll.SetActiveRecursively(false);
			
			inv.setPaperDollItems(id,false);
			
			restoreFromHighLite(id);
		}
	}
	
	/// <summary>
	/// Only when a krucifear child exists do it, its tulip child and a sibling weapon2 take the
	/// given materials as shared materials.
	/// </summary>
	private void doShethClr(Transform sheth, Material[] mats) {
		if(!sheth) return;
		
		//krucifear
		Transform tmp = sheth.Find("krucifear");
		if(tmp != null) {
			if(tmp.renderer)
				tmp.renderer.sharedMaterials = mats;
				
			Transform tmp2 = tmp.Find("tulip");
			if(tmp2 != null) {
				if(tmp2.renderer)
					tmp2.renderer.sharedMaterials = mats;
			}
			
			if(sheth.parent) {
				tmp2 = sheth.parent.Find("weapon2");
				if(tmp2 != null) {
					if(tmp2.renderer)
						tmp2.renderer.sharedMaterials = mats;
				}
			}
		}
	}
}
