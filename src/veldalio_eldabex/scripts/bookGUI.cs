/*
 * Shows a draggable, screen-scaled book window for one tome and records the tome as read. Start
 * loads the page texture and sends parentName to the parent. bookGUIPedastal answers through
 * setParentName with a "pageN" value that drives every read check and resource path. doTome
 * unlocks the next tome, hides the listed objects, awards experience on the first read, loads the
 * page art and both texts, and opens the window. OnGUI then draws the window, reloads when the
 * language changes, and runs MouseOver3D's GUI for the frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class bookGUI : MonoBehaviour
{
	public TextAnchor text1Align = TextAnchor.MiddleCenter;
	public TextAnchor text2Align = TextAnchor.MiddleCenter;
	
	public GameObject nextTome;
	public GameObject[] deActivateObjs;

	private Texture2D page;
	private Texture2D pageBg;
	private Texture2D close;
	private TextAsset pageTxt_A;
	private TextAsset pageTxt_B;

	private bool showPage;
	private GUIStyle BookGS;
	private MouseOver3D mo;
	private Font bookFont;
	private int curLang;
	private Rect bookGUIrect;
	private bool winIsDragging;
	private Vector2 dragPos = Vector2.zero;
	private Vector2 dragMPos = Vector2.zero;
	private IxleniaSelect ks;
	
	private string parentName;
	
	/// <summary>
	/// Returns this frame's window position. A drag must start inside the window minus its
	/// rightmost 48 pixels, and while the left button is held, the mouse's offset from the press
	/// point is added to the recorded start. For example, start (100,50), press (300,80) and mouse
	/// now (320,90) give (120,60). While MouseOver3D reports a window drag, the rect is returned
	/// unchanged.
	/// </summary>
	private Rect dragWindow() {
		if( mo.IsWinDragging() ) { return bookGUIrect; }

		Vector3 mousePos = Input.mousePosition;
		// Input counts y from the bottom of the screen and GUI rects from the top, so y is
		// flipped.
		mousePos.y = Screen.height - mousePos.y;
		
		Rect rpos = bookGUIrect;
		
		if(!winIsDragging) {
			Rect rx = bookGUIrect;
			rx.width -= 48;
			if (isMouseOverButton(mousePos,rx,null)&&Input.GetMouseButton(0)) {
				// Zero marks "no start recorded". Both values are cleared on release so the next
				// drag records fresh ones.
				if(dragPos==Vector2.zero) {
					dragPos.x = bookGUIrect.x;
					dragPos.y = bookGUIrect.y;
				}
				if(dragMPos==Vector2.zero) {
					dragMPos.x = mousePos.x;
					dragMPos.y = mousePos.y;				
				}
				winIsDragging=true;
			}		
		}
		if(winIsDragging) {
			if(Input.GetMouseButton(0)) {
				rpos.x = dragPos.x + (mousePos.x - dragMPos.x);
				rpos.y = dragPos.y + (mousePos.y - dragMPos.y);
			} else {
				dragPos=Vector2.zero;
				dragMPos=Vector2.zero;		
				winIsDragging=false;
			}
		}			
		return rpos;
	}
	
	private bool isMouseOverButton(Vector3 mousePos, Rect trect, TextAsset toolTip) {
		bool mouseOver = false;
		// The bounds are strict, so a point exactly on an edge counts as outside.
		if( (mousePos.x > trect.x) && (mousePos.x < (trect.x+trect.width)) && (mousePos.y > trect.y) && (mousePos.y < (trect.y+trect.height)) ) {
        	mouseOver = true;
		}
		return mouseOver;
	}	
	
	private IEnumerator Start() {
		mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		BookGS = new GUIStyle();
		BookGS.wordWrap = true;
		page = (Texture2D) ks.LoadResource("bookGui","page",typeof(Texture2D));
		close = mo.close;
		// Centres the window on the startup screen size at the page texture's size.
		bookGUIrect = new Rect(Screen.width*0.5f-page.width*0.5f, Screen.height*0.5f-page.height*0.5f, page.width, page.height);
		// Calls parentName on the parent's components, which calls back setParentName. parentName
		// must be set before hasBeenRead or doTome run.
		transform.parent.SendMessage("parentName");
		yield return 0;
	}
	
	public void setParentName(string inName) {
		parentName = inName;
		if(ks) {
			// parentName must be "page" plus an integer, so page4 gives 4.
			if(ks.tomeHasBeenRead(0,int.Parse(parentName.Replace("page",""))) == true) {
				// has been read already so activate the next tome
				if(nextTome!=null && nextTome.active==false) {
					nextTome.SetActiveRecursively(true);
				}

				// turn off the old books so they aren't in the way
				if(deActivateObjs!=null) {
					for(int i=0;i<deActivateObjs.Length;++i) {
						if(deActivateObjs[i]!=null && deActivateObjs[i].active == true) {
							deActivateObjs[i].SetActiveRecursively(false);
						}
					}
				}
			} else { // hasn't been read, so disable the next tome
				if( (nextTome != null) && (nextTome.active==true) ) {
					nextTome.SetActiveRecursively(false);
				}
			}
		}
	}
	
	public bool hasBeenRead() {
		return ks.tomeHasBeenRead(0,int.Parse(parentName.Replace("page","")));
	}

	private void OnGUI() {
		if(showPage && page && close) {
			// A language change since the last doTome reloads the texts and font. The
			// deActivateObjs block runs at most once, because doTome nulls the array.
			if(curLang!=mo.getCurLangID()) {
				doTome();
			}
			
			float wFactor = 1.0f;
			float hFactor = 1.0f;
			
			Rect tBgWinRect = bookGUIrect;
			Rect tlabelRect = new Rect(130,70,330,360);
			Rect tWinRect = new Rect(0,0,page.width,page.height);
			
			// A page wider than the screen scales x and width by screen width over page width. A
			// 1024 page on an 800 screen gives 0.78125, so a label at x 130 moves to about 101.6.
			if(tWinRect.width > Screen.width) {
				wFactor = ((float)Screen.width)/page.width;
				tWinRect.x *= wFactor;
				tWinRect.width *= wFactor;
				tBgWinRect.x *= wFactor;
				tBgWinRect.width *= wFactor;
				tlabelRect.x *= wFactor;
				tlabelRect.width *= wFactor;
				
			}
			if(tWinRect.height > Screen.height) {
				hFactor = ((float)Screen.height)/page.height;
				tWinRect.y *= hFactor;
				tWinRect.height *= hFactor;
				tBgWinRect.y *= hFactor;
				tBgWinRect.height *= hFactor;
				tlabelRect.y *= hFactor;
				tlabelRect.height *= hFactor;
			}

			GUI.BeginGroup(tBgWinRect);
			
			BookGS.alignment = TextAnchor.UpperCenter;
			GUI.Box(tWinRect,page,BookGS);
			if(pageBg) {
				GUI.Box(tWinRect,pageBg,BookGS);
			}
			if(pageTxt_A) {
				BookGS.alignment = text1Align;
				GUI.Label(tlabelRect, mo.langauge(pageTxt_A), BookGS);				
			}
			if(pageTxt_B) {
				BookGS.alignment = text2Align;
				tlabelRect.x = 550*wFactor;
				GUI.Label(tlabelRect, mo.langauge(pageTxt_B), BookGS);
			}
			// The close button sits at the group's top-right, 2 pixels in, at the close texture's
			// size. Coordinates here are relative to tBgWinRect.
			tWinRect.x = tWinRect.width - close.width - 2;
			tWinRect.y = 3;
			tWinRect.width = close.width;
			tWinRect.height = close.height;
			if(GUI.Button(tWinRect,close,BookGS)) {
				showPage = false;
				mo.setNoDraw(false);
				// The group is ended before the early return so the BeginGroup/EndGroup calls stay
				// paired.
				GUI.EndGroup();
				return;
			}
			GUI.EndGroup();
			Rect tRect = tWinRect;
			// Converts back to screen coordinates for closeMOver, which returns the tooltip text
			// and writes the label's position into tRect.
			tWinRect.x += bookGUIrect.x;
			tWinRect.y += bookGUIrect.y;
			string tstr = mo.closeMOver( tWinRect, out tRect);
			if(tstr!=null) {
				GUI.Label(tRect,tstr, mo.getToolTipGS());
			}
			
			
			mo.handleMouse();
			// noDraw is lifted only around doGUI and set again afterwards. It is cleared when the
			// book is closed.
			mo.setNoDraw(false);
			mo.doGUI();
			mo.setNoDraw(true);
			
			bookGUIrect = dragWindow();
		}
	}
	public void doTome() {
		if(nextTome!=null && nextTome.active==false) {
			nextTome.SetActiveRecursively(true);
		}
		
		if(deActivateObjs!=null) {
			for(int i=0;i<deActivateObjs.Length;++i) {
				if(deActivateObjs[i]!=null && deActivateObjs[i].active == true) {
					deActivateObjs[i].active = false;
				}
			}
			// ks may still be null if doTome runs before Start, so it is looked up here on demand.
			if(ks == null) {
				if( GameObject.Find("_PlayerSelect") ) {
					ks = (IxleniaSelect) GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
				}
			}
			if(ks && ks.tomeHasBeenRead(0,int.Parse(parentName.Replace("page","")))==false) {
				ks.tomePageRead(0,int.Parse(parentName.Replace("page","")));
				// Only on the first read: awards 100 times getLevel(0) experience, so 3 gives 300.
				ks.addToXP(0,100*ks.getLevel(0));
			}
			
			deActivateObjs = null;
		}
		
		
		curLang = mo.getCurLangID();
		
		// Builds a folder such as "pages/lang/2 - <language string>/" for the files parentName_a
		// and parentName_b. A missing asset leaves that text undrawn, because OnGUI checks each
		// for null.
		string langLoc = "pages/lang/"+mo.getCurLangID()+" - "+mo.getLangString()+"/";
		
		BookGS.font = mo.getLangFont(bookFont);
		
		pageBg = (Texture2D) ks.LoadResource("bookGui","pages/"+parentName,typeof(Texture2D));
		
		pageTxt_A = (TextAsset) ks.LoadResource("bookGui",langLoc+parentName+"_a",typeof(TextAsset));
		
		pageTxt_B = (TextAsset) ks.LoadResource("bookGui",langLoc+parentName+"_b",typeof(TextAsset));
		
		showPage = true;
	}
	
}
