/*
 * Runs a dye stand for the player character. Entering the trigger hides MouseOver3D drawing and
 * builds a paper doll, a copy of the player's model placed at paperDollSpawner, with surface
 * colours and bone sizes read from the native UnityKWAS library into its ColourEngine. While the
 * doll exists, OnGUI draws the IxleniaSelect colour window beside BodyPartWindow, which loads
 * inventory models for the doll's materials and records the pick in selectedPart. setColour writes
 * chosen colours to that pick, and saveIt stores the doll's colours. Leaving the trigger destroys
 * the doll and its parts.
 */
using UnityEngine;
using System.Runtime.InteropServices; 



public class dyeVenderTrig : MonoBehaviour {
	public Texture2D claws;
	public Texture2D eye;
	public Texture2D lip;
	public Texture2D tattoos;
	public Texture2D toenails;
	
	public GameObject paperDollSpawner, doorWarpObj;
	
	
	private IxleniaSelect ks;
	private Inventory inv;
	private GameObject paperDoll;
	private MouseOver3D mo;
	private string lastName;
	
	/// <summary>
	/// Filled from the front by loadBodyPart, so the first null entry ends the loaded run.
	/// </summary>
	private GameObject[] objParts;
	
	/// <summary>
	/// 0 selects the whole skin, i+1 selects objParts[i], and objParts.Length+1+k selects makeup
	/// slot k (1 claws, 2 eye, 3 lip, 4 and 5 tattoos, 6 toenails); with five parts, claws are 7.
	/// </summary>
	private int selectedPart;
	
	private Camera psCam;
	
	private TextureTracker tt;
	
	/// <summary>
	/// The arrays passed in are read back after these calls, so they are pinned while the native
	/// side holds their addresses.
	/// </summary>
	[DllImport ("UnityKWAS")]private static extern void getSurfaces( int ID, System.IntPtr surfaces, System.IntPtr colours);
	[DllImport ("UnityKWAS")]private static extern void getSizes( int ID, System.IntPtr surfaces, System.IntPtr sizes);
	// Use this for initialization
	void Start () {
		
		GameObject go = GameObject.Find( "_PlayerSelect");
		if( go){
			ks = (IxleniaSelect)(go.GetComponent(typeof(IxleniaSelect)));
			psCam = go.camera;
			tt = (TextureTracker)(go.GetComponent(typeof(TextureTracker)));
		}
		
		GameObject g = GameObject.Find( "Player_Camera");
		mo = (MouseOver3D)(g.GetComponent(typeof(MouseOver3D)));
		
		GameObject h = GameObject.Find( "InventoryCam");
		inv = (Inventory)(h.GetComponent(typeof(Inventory)));
	}
	
	
	void OnTriggerEnter( Collider c){
		if( c.CompareTag("Player")){
			mo.setNoDraw(true);
			setupDoll( c.gameObject);
		}
	}
	
	void setupDoll( GameObject ixlenia){
		if( ixlenia){
			// An earlier doll is removed from the TextureTracker before it is destroyed.
			if( paperDoll != null){
				tt.removeTexture( paperDoll, false);
				Destroy( paperDoll);
			}
			paperDoll = null;
			// The doll is the "_selectIxlenia" resource named after the entering object, placed at
			// the spawner's position and rotation.
			paperDoll = (GameObject)(GameObject.Instantiate( ks.LoadResource("_selectIxlenia", ixlenia.name, typeof(GameObject)), paperDollSpawner.transform.position, paperDollSpawner.transform.rotation));
			
			
			// Colours come from slot 0 of IxleniaSelect; with zero surfaces this step is skipped,
			// otherwise max 4 gives four surface ids and four Vector4 colours.
			int max = ks.getMaxColourSurfaces(0);
			if( max > 0){
				ColourEngine ce = (ColourEngine)(paperDoll.GetComponent(typeof(ColourEngine)));
				ce.textureSize = ColourEngine.TEXSIZE.NONE;
				
				Vector4[] cl = new Vector4[ max];
				int[] surfaces = new int[max];
				// Pinning stops the garbage collector moving the arrays while getSurfaces has
				// their addresses; the handles are freed right after the call.
				GCHandle handle1 = GCHandle.Alloc(surfaces, GCHandleType.Pinned);
				GCHandle handle2 = GCHandle.Alloc(cl, GCHandleType.Pinned);
				getSurfaces( ks.getDBID(0), handle1.AddrOfPinnedObject(), handle2.AddrOfPinnedObject() );
				handle2.Free();
				handle1.Free();
				
				// textureSize is set to NONE first, and the doll is marked as the player and given
				// slot 0's database id before its colour code runs.
				ce.storeSurfaceColours( ixlenia.name, max, surfaces, cl);
				ce.setIsPlayer( true);
				ce.setDBID(ks.getDBID(0));
				ce.runColourCode(true);
			}
			
			
			// Bone sizes follow the same pin, call and free pattern, with one int and one Vector3
			// per entry.
			int sizeMax = ks.getMaxBoneSizes(0);
			if( sizeMax > 0){
				ColourEngine ce = (ColourEngine)(paperDoll.GetComponent(typeof(ColourEngine)));
				Vector3[] cl = new Vector3[ sizeMax];
				int[] sizes = new int[sizeMax];
				GCHandle handle1 = GCHandle.Alloc(sizes, GCHandleType.Pinned);
				GCHandle handle2 = GCHandle.Alloc(cl, GCHandleType.Pinned);
				getSizes( ks.getDBID(0), handle1.AddrOfPinnedObject(), handle2.AddrOfPinnedObject() );
				handle2.Free();
				handle1.Free();
				
				ce.storeSurfaceSizes( ixlenia.name, sizeMax, sizes, cl);
			}
			
			paperDoll.transform.localScale = ks.getCurrentIxlenia(0).transform.localScale;
		}
	}
	
	void OnGUI () {
			if( paperDoll == null)
				return;
			// drawWindowEX reports through the out flags; if either window reports false,
			// doorWarpObj is sent doDoorWarp, the same message saveIt sends.
			bool onWindow = true, onSubWindow = true;
			Rect wrect = new Rect( Screen.width-395,100, 384, 480);
			mo.drawWindowEX( 0, out onWindow, wrect, new MouseOver3D.FooCallbackType( ks.IxleniaColorWindow), null, true, true);
			
			mo.drawWindowEX( 0, out onSubWindow, new Rect( 10, 100, 256, 480), new MouseOver3D.FooCallbackType( BodyPartWindow), null, true, true);
			mo.handleMouse();
			if( !onWindow || !onSubWindow){
				if( doorWarpObj){
					doorWarpObj.SendMessage("doDoorWarp");
				}
			}
	}
	
	
	public void BodyPartWindow( Rect rpos, bool hasFocus){
		GameObject k = ks.getCurrentIxlenia(0);
		if( k == null || !paperDoll){
			return;
		}
		// If the first part is inactive, every part is switched back on with its children.
		if( objParts != null && objParts[0] != null && !objParts[0].active){
			for( int i=0;i<objParts.Length;i++){
				if( objParts[i])
					objParts[i].SetActiveRecursively(true);
			}
		}
		
		// Splitting at '(' keeps the name before any "(Clone)" suffix. It is lowercased and
		// compared with lastName, so parts are rebuilt only when the character changes.
		string[] part = k.name.Split( '(');
		Camera cam = ks.getSelectedNewIxleniaCam( k);
		part[0] = part[0].ToLower();
		if( !part[0].Equals(lastName)){
			ks.initMaxColourSelect();
			ks.setAtDyeVender(true);
			ks.setDyeVender(this);
			
			
			selectedPart = 0;
			ks.setMaxColourSelect(1);
			lastName = part[0];
			MeshRenderer mr = (MeshRenderer)(paperDoll.GetComponent(typeof(MeshRenderer)));
			int count = 0;
			if( objParts != null){
				for( int i=0;i<objParts.Length;i++){
					if( objParts[i]){
						tt.removeTexture( objParts[i], false);
						Destroy( objParts[i]);
					}
				}
			}
			// One slot per material, but count advances only when a part loads, so failed loads
			// leave trailing nulls rather than gaps.
			objParts = new GameObject[mr.materials.Length];
			for( int i=0;i<mr.materials.Length;i++){
				part = mr.materials[i].name.Split('(');
				// For a character "Rogue(Clone)" and a material "Top (Instance)", the name becomes
				// "rogue_Top" once spaces are removed.
				string invName = lastName + "_" + part[0];
				invName = invName.Replace(" ", "");
				if( loadBodyPart( count, invName))
					count++;
			}
		}
		
		if( cam){
			
			// GUI rects measure y down from the top, while camera pixel rects and
			// Input.mousePosition measure y up from the bottom, hence the Screen.height flips. rr
			// is the hit area in screen space with the window position added, and drawRect is in
			// window space.
			Rect pixelRect = new Rect( rpos.x+46, Screen.height-rpos.y - 81, 59,60);
			GUIStyle style = new GUIStyle();
			Rect drawRect = new Rect( 43, 20, 64, 64);
			//draw Box to show which is currently selected
			if( selectedPart == 0){
				GUI.Box( drawRect, ks.pdollSqr, style);
			}
			
			// Clear flags and pixel rect are changed only for this Render and restored right
			// after. This draws the whole-body thumbnail into the first slot without clearing the
			// rest of the screen.
			CameraClearFlags flag = cam.clearFlags;
			cam.clearFlags = CameraClearFlags.Depth;
			Rect prevPixRect = cam.pixelRect;
			cam.pixelRect = pixelRect;
			
			Vector3 mpos = Input.mousePosition;
			mpos.y = Screen.height - mpos.y;
			Rect rr = pixelRect;
			rr.x = pixelRect.x;
			rr.y = 20;
			rr.x += rpos.x;
			rr.y += rpos.y;
				
			
			rr.height = 60;
			rr.width=64;
			// The action button over this slot picks the whole skin with one colour choice.
			if( mo.isMouseOverButton(mpos, rr, null)){
				GUI.Box( drawRect, inv.InventoryOV, style);
				if( IxleniaInput.input.getKey( IxleniaInput.KI_Keys.actionButton)){
					selectedPart = 0;
					ks.setMaxColourSelect( 1);
				}
			}
			cam.Render();
			cam.pixelRect = prevPixRect;
			cam.clearFlags = flag;
			
			// Each part slot sits 77 pixels below the last, with small nudges for slots 2 to 4.
			for( int i=0;i<objParts.Length; i++){
				if( objParts[i] == null)
					break;
				
				
				switch( i){
				case 2:
					drawRect.y -= 1;
					break;
				case 3:
					drawRect.y -= 2;
					break;
				case 4:
					drawRect.y -= 5;
					break;
				}
				
				rr.y += 77;
				drawRect.y += 77;
				
				if( selectedPart == i + 1){
					GUI.Box( drawRect, ks.pdollSqr, style);
				}
				
				if( mo.isMouseOverButton( mpos, rr, null)){
					GUI.Box( drawRect, inv.InventoryOV, style);

					if( IxleniaInput.input.getKey( IxleniaInput.KI_Keys.actionButton)){
						//do number of mask selections here.
						int numMasks = 0;
						// The number of colour choices is the count of leading non-null masks on
						// the part's CE_SkinRemove, up to three.
						CE_SkinRemove csr = (CE_SkinRemove)(objParts[i].GetComponentInChildren( typeof(CE_SkinRemove)));
						for( int j = 0; j< 3;j++){
							if( csr.masks[j] == null){
								break;
							}
							numMasks++;
						}
						ks.setMaxColourSelect( numMasks);
						selectedPart = i+1;
					}
				}
				// After slot 4, rr.y becomes rpos.y - 50 and drawRect.y becomes -56. The next +77
				// lands them at rpos.y + 27 and 21, starting a second column 96 pixels right for
				// the hit area and 105 for drawing.
				if( i == 4){
					rr.y = -50;
					rr.x += 96;
					rr.y += rpos.y;
					drawRect.y = -56;
					drawRect.x += 105;
				}
			}
			ColourEngine ce = (ColourEngine)( k.GetComponent( typeof(ColourEngine)));
			if( ce){
				//draw face, tattoo, toenail, and lipstick buttons
				Rect wrect = drawRect;
				wrect.width = 32;
				wrect.height = 32;
				wrect.x -= 16;
				wrect.y += 64;
				
				if( ce.clawMask != null){
					// Makeup ids start at objParts.Length+2, leaving objParts.Length+1 unused, to
					// match isMakeUpStuff and getMakupNum.
					int 	mask = objParts.Length + 1+1;
					rr = wrect;
					rr.x += rpos.x;
					rr.y += rpos.y;
					if( selectedPart == mask){
						GUI.Box( wrect, ks.pdollSqr, style);
					}
					if( mo.isMouseOverButton( mpos, rr, null)){
						GUI.Box( wrect, inv.InventoryOV, style);
					}
					if( GUI.Button( wrect, claws, style)){
						ks.setMaxColourSelect(1);
						selectedPart = mask;
					}
				}
				
				wrect.x += 48;
				if( ce.faceMasks[0] != null){
					int mask = objParts.Length+1+2;
					rr = wrect;
					rr.x += rpos.x;
					rr.y += rpos.y;
					if( selectedPart == mask){
						GUI.Box( wrect, ks.pdollSqr, style);
					}
					if( mo.isMouseOverButton( mpos, rr, null)){
						GUI.Box( wrect, inv.InventoryOV, style);
					}
				
					if( GUI.Button( wrect, eye, style)){
						ks.setMaxColourSelect(1);
						selectedPart = mask;
					}
				}
				
				wrect.x -= 48;
				wrect.y += 48;
				if( ce.faceMasks[1] != null){
					int mask = objParts.Length+1+3;
					rr = wrect;
					rr.x += rpos.x;
					rr.y += rpos.y;
					if( selectedPart == mask){
						GUI.Box( wrect, ks.pdollSqr, style);
					}
					if( mo.isMouseOverButton( mpos, rr, null)){
						GUI.Box( wrect, inv.InventoryOV, style);
					}
					if( GUI.Button( wrect, lip, style)){
						ks.setMaxColourSelect(1);
						selectedPart = mask;
					}
				}
				
				wrect.x += 48;
				if( ce.tattooMasks[0] != null){
					int mask = objParts.Length+1+4;
					rr = wrect;
					rr.x += rpos.x;
					rr.y += rpos.y;
					if( selectedPart == mask){
						GUI.Box( wrect, ks.pdollSqr, style);
					}
					if( mo.isMouseOverButton( mpos, rr, null)){
						GUI.Box( wrect, inv.InventoryOV, style);
					}
					if( GUI.Button( wrect, tattoos, style)){
						ks.setMaxColourSelect(1);
						selectedPart = mask;
					}
				}
				
				wrect.x -= 48;wrect.y += 48;
				if( ce.tattooMasks[1] != null){
					int mask = objParts.Length+1+5;
					rr = wrect;
					rr.x += rpos.x;
					rr.y += rpos.y;
					if( selectedPart == mask){
						GUI.Box( wrect, ks.pdollSqr, style);
					}
					if( mo.isMouseOverButton( mpos, rr, null)){
						GUI.Box( wrect, inv.InventoryOV, style);
					}
					if( GUI.Button( wrect, tattoos, style)){
						ks.setMaxColourSelect(1);
						selectedPart = mask;
					}
				}
				wrect.x += 48;
				if( ce.toeNailMask != null){
					int mask = objParts.Length+1+6;
					rr = wrect;
					rr.x += rpos.x;
					rr.y += rpos.y;
					if( selectedPart == mask){
						GUI.Box( wrect, ks.pdollSqr, style);
					}
					if( mo.isMouseOverButton( mpos, rr, null)){
						GUI.Box( wrect, inv.InventoryOV, style);
					}
					if( GUI.Button( wrect, toenails, style)){
						ks.setMaxColourSelect(1);
						selectedPart = mask;
					}
				}
			}
		}
		// The player select camera renders into this window, inset 10 pixels on the left and top
		// and 12 on the right and bottom, with y converted to bottom-up pixels.
		Rect r = rpos;
		r.x += 10;
		r.width-=22;
		r.y = Screen.height - rpos.y - rpos.height + 12;
		r.height -= 22;
		psCam.pixelRect = r;
		psCam.Render();
	}
	
	
	/// <summary>
	/// Returns false without touching objParts when the inventory resource is missing, which leaves
	/// the caller's count unchanged.
	/// </summary>
	bool loadBodyPart( int part, string invName){
		
		GameObject g = (GameObject)(ks.LoadResource ("inventory", invName, typeof(GameObject)));
		if( !g)
			return false;
		GameObject temp = (GameObject)( GameObject.Instantiate(g));
		Vector3 pos = inv.getInvPos( "inventory/"+invName,0,0,false);
		// Parts 0 to 4 form a column at x -0.25 stepping 0.36 down. Part 5 sits 0.36 up at x 0.25,
		// and parts from 6 step down from there. For example, part 2 ends 0.72 down and part 7
		// ends 0.36 down.
		pos.y -= 4000.18f;
		if( part == 5)
			pos.y += 0.36f;
		else if( part < 5){
			pos.y -= 0.36f * part;
		} else {
			pos.y -= 0.36f * (part - 6);
		}
		if( part < 5)
			pos.x = -0.25f;
		else
			pos.x = 0.25f;
		temp.transform.position = pos;
		
		objParts[part] = temp;
		//setup colours for this skin
		
		CE_SkinRemove csr = (CE_SkinRemove)(objParts[part].GetComponent(typeof(CE_SkinRemove)));
		if( csr){
			ColourEngine ce = (ColourEngine)(ks.getCurrentIxlenia( 0).GetComponent(typeof( ColourEngine)));
			int num = 0;
			int[] surfaces=null;
			Vector4[] cl = null;
			ce.getSurfaceColours( out num, out surfaces, out cl);
			
			int selected = ce.getSurfaceColour( invName); 
			// The first surface matching invName's id supplies three consecutive Vector4 entries
			// starting at its index, scaled from 0-255 to 0-1, so 255 becomes 1. With no match,
			// the part keeps the colours it was loaded with.
			for( int i=0;i<surfaces.Length;i++){
				if( surfaces[i] == selected){
					for( int j=0;j<3;j++){
						csr.clrs[j].r = cl[i+j].x/255;
						csr.clrs[j].g = cl[i+j].y/255;
						csr.clrs[j].b = cl[i+j].z/255;
						csr.clrs[j].a = (float)cl[i+j].w/255.0f;
					}
					//we have found our colours...exit out of the thing.
					break;
				}
			}
		}
		return true;

	}
	
	
	/// <summary>
	/// The doll's ColourEngine is enabled, told not to use its cache and marked as the player. For
	/// the whole skin, entry 0 takes clrGrp[0] scaled to 0-255 (0.5 becomes 127.5) and the skin is
	/// redone. For makeup, only the first surface matching the slot's id is updated. For a body
	/// part, colours are stored unchanged and setColourByObj colours the part.
	/// </summary>
	public void setColour( IxleniaSelect.skin_clr_s[] clrGrp, int[] clrSelects){
		int num;
		int[] surfaces;
		Vector4[] cl;
		
		ColourEngine ce = (ColourEngine)(paperDoll.GetComponent(typeof(ColourEngine)));
		ce.enabled = true;
		ce.getSurfaceColours( out num, out surfaces, out cl);
		string[] name = paperDoll.name.Split('(');
		string ixleniaName = name[0];
		
		ce.setNoUseCache( true);
		ce.setIsPlayer( true);
		
		
		if( selectedPart == 0){
			cl[0].x = clrGrp[0].clr.r * 255;
			cl[0].y = clrGrp[0].clr.g * 255;
			cl[0].z = clrGrp[0].clr.b * 255;
			cl[0].w = clrGrp[0].clr.a * 255;
			ce.storeSurfaceColours( ixleniaName, num, surfaces, cl);
			ce.doSkin();
		}else if( isMakeUpStuff()){
			int num2 = ce.getMakupNum( getMakupNum());
			for( int i=0;i<surfaces.Length;i++){
				if( surfaces[i] == num2){
					//found it
					cl[i].x = clrGrp[0].clr.r * 255;
					cl[i].y = clrGrp[0].clr.g * 255;
					cl[i].z = clrGrp[0].clr.b * 255;
					cl[i].w = clrGrp[0].clr.a * 255;
					ce.storeSurfaceColours( ixleniaName, num, surfaces, cl);
					// Ids 3 and 4 redo the face, 5 and 6 the tattoos, 7 the toenails and 8 the
					// claws; other ids are stored without a redo.
					switch( num2){
					case 8:
						ce.doClaws();
						break;
					case 3:
					case 4:
						ce.doFace();
						break;
					case 5:
					case 6:
						ce.doTattoos();
						break;
					case 7:
						ce.doToeNails();
						break;
					}
					break;
				}
			}
		}else { //we are storing body parts
			ce.storeSurfaceColours( ixleniaName, num, surfaces, cl);
			setColourByObj(clrGrp, clrSelects);
		}
	}
	
	/// <summary>
	/// True only for makeup slots, which start after objParts.Length+1.
	/// </summary>
	bool isMakeUpStuff(){
		if( selectedPart > objParts.Length + 1)
			return true;
		return false;
	}
	/// <summary>
	/// Turns a makeup selection back into slot k; with five parts, selectedPart 9 gives 3, the lip
	/// slot.
	/// </summary>
	int getMakupNum(){
		return selectedPart - (objParts.Length+1);
	}
	
	/// <summary>
	/// An all-zero colour counts as blank, and setColourByObj skips it so the part's existing
	/// colour stays.
	/// </summary>
	bool isBlankClr( Color clr){
		if( clr.r == 0 && clr.g == 0 && clr.b == 0 && clr.a == 0)
			return true;
		return false;
	}
	
	void setColourByObj( IxleniaSelect.skin_clr_s[] clrGrp, int[] clrSelects){
		if( selectedPart == 0)
			return;
		if( objParts == null)
			return;
		// These guards keep selectedPart-1 inside objParts and on a loaded part.
		if( selectedPart -1 > objParts.Length-1){
			return;
		}
		if( !objParts[selectedPart-1]){
			return;
		}
		CE_SkinRemove  csr = (CE_SkinRemove)(objParts[selectedPart-1].GetComponentInChildren(typeof(CE_SkinRemove)));
		if( !csr){
			return;
		}
		csr.clrGrp = clrGrp;
		csr.clrSelects = clrSelects;
		// Only the first getMaxColSel entries are read, so clrGrp must hold at least that many.
		for( int i=0;i<ks.getMaxColSel();i++){
			if( !isBlankClr( clrGrp[i].clr)){
				csr.clrs[i] = clrGrp[i].clr;
			}
		}
		GameObject obj = paperDoll;
		if( obj){
			ColourEngine ce = (ColourEngine)(obj.GetComponent(typeof(ColourEngine)));
			// The doll's ColourEngine then takes its colours from the updated part.
			ce.setColourByItem( objParts[selectedPart-1]);
		}
	}
	
	/// <summary>
	/// Saves the doll's colours for slot 0, then sends doDoorWarp just as closing a window does.
	/// </summary>
	public void saveIt(){
		if( ks){
			
			ks.savePDollColours( 0, paperDoll, false);
		}
		if( doorWarpObj){
			doorWarpObj.SendMessage("doDoorWarp");
		}
	}
	
	
	/// <summary>
	/// Undoes the entry: MouseOver3D drawing resumes, and the doll and parts are removed from the
	/// TextureTracker and destroyed. lastName is cleared so the next visit reloads the parts.
	/// </summary>
	void OnTriggerExit( Collider c){
		if( c.CompareTag( "Player")){
			mo.setNoDraw(false);
			if( paperDoll != null){
				tt.removeTexture( paperDoll, false);
				Destroy( paperDoll);
			}
			paperDoll = null;
			if( objParts != null){
				for( int i=0;i<objParts.Length;i++){
					if( objParts[i]){
						tt.removeTexture( objParts[i], false);
						Destroy( objParts[i]);
					}
				}
			}
			objParts = null;
			lastName = "";
		}
	}
}
