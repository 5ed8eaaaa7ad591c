/*
 * Draws an end screen centred on the display, with a close button and image highlights. While the
 * mouse moves, and for 5 seconds after the last move or hover, each highlight is drawn only while
 * the pointer is over its slot, and the buy slot opens a web page when clicked. After that idle
 * time, highlights cycle on their own through the character images, then the text lines, then the
 * buy image, then the footsteps, one step per second after a 2 second start. Closing the window or
 * quitting opens the page once if it has not been opened yet.
 */
using UnityEngine;

public class Demo_EndScreen : MonoBehaviour 
{
	public Texture2D backGround;
	public Texture2D[] ixlenias, textImg, textPopUpImg;
	public Texture2D buyNow, footSteps;
	public Vector2[] textPopUpPos;
	
	private MouseOver3D mo;
	
	private Rect bgRect, ixleniaRect, textRect, buyNowRec, footStepRect, quitRect;
	string txtUrl = "http://www.demo-shop.example/node/83";
	private float lastMPosTime;
	private Vector3 lastMPos = Vector3.zero;
	private int whosTurn;
	private int groupTurn;
	private float whosTurnTimer;
	private float lastClicked;
	private bool buyNowClicked;
	
	private GUIStyle gs;
	
	void Start()
	{
		mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		gs = new GUIStyle();
		bgRect = new Rect(Screen.width*0.5f-backGround.width*0.5f, Screen.height*0.5f-backGround.height*0.5f, backGround.width, backGround.height);
		ixleniaRect = new Rect(0, 0, ixlenias[0].width, ixlenias[0].height);
		textRect = new Rect(0, 0, textImg[0].width, textImg[0].height);
		buyNowRec = new Rect(Screen.width*0.5f-buyNow.width*0.5f, bgRect.y+bgRect.height-buyNow.height, buyNow.width, buyNow.height);
		footStepRect = new Rect(bgRect.x+bgRect.width-footSteps.width, bgRect.y+bgRect.height-footSteps.height, footSteps.width, footSteps.height);
		// Places the close button 2 px inside the background's right edge and 3 px below its top,
		// sized from mo.close.
		quitRect = new Rect(bgRect.x+bgRect.width-mo.close.width-2, bgRect.y+3, mo.close.width, mo.close.height);
	}
	
	/// <summary>
	/// Opens the page on quit only if no earlier click did, leaving fullscreen first.
	/// </summary>
	void OnApplicationQuit()
	{
		if(!buyNowClicked)
		{
			if(Screen.fullScreen)
				Screen.fullScreen = false;
			Application.OpenURL(txtUrl);
			buyNowClicked = true;
		}
	}
	
	void OnGUI()
	{
		Vector3 mPos = Input.mousePosition;
		// Input.mousePosition has its origin at the bottom left, GUI rects at the top left, so y
		// is flipped.
		mPos.y = Screen.height - mPos.y;
		
		GUI.DrawTexture(bgRect, backGround);
		
		if(GUI.Button(quitRect, mo.close, gs))
		{
			// lastClicked ignores repeat clicks within one second of the last one.
			if(!buyNowClicked && lastClicked<Time.time)
			{
				lastClicked = Time.time+1f;
				if(Screen.fullScreen)
					Screen.fullScreen = false;
				Application.OpenURL(txtUrl);
				buyNowClicked = true;
			}
			Application.Quit();
		}
		
		// The rects are reset each pass because the loops below step them down the slots.
		ixleniaRect.y = bgRect.y-26;
		ixleniaRect.x = bgRect.x+54;
		textRect.y = bgRect.y+220;
		textRect.x = Screen.width*0.5f-textImg[0].width*0.5f-6;
		
		// The interactive branch runs while the mouse moves or the 5 second hover window is still
		// open.
		if(lastMPosTime>Time.time || mPos!=lastMPos)
		{
			if(mPos!=lastMPos)
				lastMPosTime = Time.time + 5;
			lastMPos = mPos;
			
			for(int i = 0; i < ixlenias.Length; i++)
			{
				Rect kRect = ixleniaRect;
				// The hit area skips the top 38 px and ends 4 px above the bottom; a 100 px tall
				// image is hot from y+38 to y+96.
				kRect.y+=38;
				kRect.height-=42;
				if(mo.isMouseOverButton(mPos, kRect, null))
				{
					GUI.DrawTexture(ixleniaRect, ixlenias[i]);
					lastMPosTime = Time.time + 5;
				}
				
				// Slots are 92 px apart, except 91 px after the fifth; after the fourth, x moves 1
				// px left.
				if(i==4)
				ixleniaRect.y+=91;
				else	
				ixleniaRect.y+=92;
				if(i==3)
				ixleniaRect.x-=1;
			}
			
			for(int i = 0; i < textImg.Length; i++)
			{
				Rect tRect = textRect;
				if(mo.isMouseOverButton(mPos, tRect, null))
				{
					GUI.DrawTexture(textRect, textImg[i]);
					lastMPosTime = Time.time + 5;
					// textPopUpImg and textPopUpPos are indexed like textImg, so each needs at
					// least as many entries.
					if(textPopUpImg[i]!=null)
					{
						Rect tpuR = new Rect(bgRect.x+textPopUpPos[i].x, bgRect.y+textPopUpPos[i].y,
								textPopUpImg[i].width, textPopUpImg[i].height);
						GUI.DrawTexture(tpuR, textPopUpImg[i]);
					}
				}
				
				// Text rows are 20 px apart, with small x nudges after certain rows; the idle
				// cycle below repeats the same steps so both modes line up.
				textRect.y += 20;
				if(i==3)
				{
					textRect.x+=6;
				}
				else if(i==4)
				{
					textRect.x-=6;
				}
				else if(i==10)
				{
					textRect.x+=2;
				}
				else if(i==11)
				{
					textRect.x-=2;
				}
				else if(i==12)
				{
					textRect.x-=2;
				}
				else if(i==13)
				{
					textRect.x+=2;
				}
				else if(i==17)
				{
					textRect.x+=2;
				}
				else if(i==18)
				{
					textRect.x-=2;
				}
				else if(i==22)
				{
					textRect.x+=2;
				}
			}
			
			if(mo.isMouseOverButton(mPos, buyNowRec, null))
			{
				GUI.DrawTexture(buyNowRec, buyNow);
				lastMPosTime = Time.time + 5;
				// A release of any of the three mouse buttons counts as a click.
				if(Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1) || Input.GetMouseButtonUp(2))
				{
					if(lastClicked<Time.time)
					{
						lastClicked = Time.time+1f;
						if(Screen.fullScreen)
							Screen.fullScreen = false;
						Application.OpenURL(txtUrl);
						buyNowClicked = true;
					}
				}
			}
			
			if(mo.isMouseOverButton(mPos, footStepRect, null))
			{
				GUI.DrawTexture(footStepRect, footSteps);
				lastMPosTime = Time.time + 5;
			}
			
			mo.handleMouse();
		}
		else if(lastMPosTime<Time.time)
		{
			// A timer of 0 means the cycle has not started: the first step comes 2 s later, then
			// one step every second.
			if(whosTurnTimer==0)
				whosTurnTimer = Time.time+2f;
			else if(whosTurnTimer<Time.time)
			{
				whosTurnTimer = Time.time+1f;
				whosTurn++;
			}
			
			if(groupTurn==0)
			{
				// Past the last item, the index wraps and the next group starts; groups run 0 to 3
				// and back to 0.
				if(whosTurn>=ixlenias.Length)
				{
					whosTurn = 0;
					groupTurn++;
				}
				
				// Steps the rect down to slot whosTurn using the same spacing as above, drawing
				// only that slot.
				for(int i = 0; i < ixlenias.Length; i++)
				{
					if(whosTurn==i)
					{
						GUI.DrawTexture(ixleniaRect, ixlenias[whosTurn]);
						break;
					}
					if(i==4)
					ixleniaRect.y+=91;
					else	
					ixleniaRect.y+=92;
					if(i==3)
					ixleniaRect.x-=1;
				}
			}
			else if(groupTurn==1)
			{
				if(whosTurn>=textImg.Length)
				{
					whosTurn = 0;
					groupTurn++;
				}
				
				for(int i = 0; i < textImg.Length; i++)
				{
					if(whosTurn==i)
					{
						GUI.DrawTexture(textRect, textImg[i]);
						if(textPopUpImg[i]!=null)
						{
							Rect tpuR = new Rect(bgRect.x+textPopUpPos[i].x, bgRect.y+textPopUpPos[i].y,
									textPopUpImg[i].width, textPopUpImg[i].height);
							GUI.DrawTexture(tpuR, textPopUpImg[i]);
						}
						break;
					}
					textRect.y += 20;
					if(i==3)
					{
						textRect.x+=6;
					}
					else if(i==4)
					{
						textRect.x-=6;
					}
					else if(i==10)
					{
						textRect.x+=2;
					}
					else if(i==11)
					{
						textRect.x-=2;
					}
					else if(i==12)
					{
						textRect.x-=2;
					}
					else if(i==13)
					{
						textRect.x+=2;
					}
					else if(i==17)
					{
						textRect.x+=2;
					}
					else if(i==18)
					{
						textRect.x-=2;
					}
					else if(i==22)
					{
						textRect.x+=2;
					}
				}
			}
			else if(groupTurn==2)
			{
				// The buy and footsteps groups each hold one item, shown for one step before
				// moving on.
				if(whosTurn>=1)
				{
					whosTurn = 0;
					groupTurn++;
				}
				GUI.DrawTexture(buyNowRec, buyNow);
			}
			else if(groupTurn==3)
			{
				if(whosTurn>=1)
				{
					whosTurn = 0;
					groupTurn = 0;
				}
				GUI.DrawTexture(footStepRect, footSteps);
			}
		}
	}
}
