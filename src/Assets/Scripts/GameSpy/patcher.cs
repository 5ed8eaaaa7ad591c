using System;
using UnityEngine;
using System.Runtime.InteropServices;

/// <summary>
/// Checks for updates, downloads the listed files, unpacks any .bz2 ones, swaps the .assets files
/// into place, then quits so the native restart call can run in OnApplicationQuit.
/// </summary>
public class patcher : MonoBehaviour
{
	private string currentVersion="1.62";
	private string OSType="WIN";
	
	//variables
	public Texture2D patcherBanner;
	public GUISkin DefaultGuiSkin;
	public Texture2D[] loading_bars;
	public Texture2D[] bLogos;
	
	float loadingTimer=0;
	int loadingPos=0;
	
	public Texture2D play;
	public Texture2D play_over;
	public Texture2D[] playGlow;
	float playGlowTimer=0;
	int playGlowPos=0;
	public Texture2D quit;
	public Texture2D quit_over;
	
	string[] filesToDownload;
	
	bool restart=false;
	bool patcherChecked=false;
	
	float newsTimer=0;
	int fileCount=0;
	
	bool decompressing=false;
	
	Texture newsTexture;
	bool gotNews=false;
	
	[DllImport("UnityKWAS")]
	private static extern void patchNRestart(string inPath);
	[DllImport("UnityKWAS")]
	private static extern void patchRename(string from, string to, string old);
	[DllImport("UnityKWAS")]
	private static extern int khttpPatcherBytesReceived();
	[DllImport("UnityKWAS")]
	private static extern int khttpPatcherTotalSize();
	[DllImport("UnityKWAS")]
	private static extern int khttpUnBZipPatcherFile(string fileName);
	[DllImport("UnityKWAS")]
	private static extern void WindowsRemoveOld(string inPath);

	// Use this for initialization
	void Start ()
	{
		//get platform
		string res=Application.platform.ToString();
		if(res.ToLower().IndexOf("osx")>-1)
		{
			OSType="OSX";
		}else{
			WindowsRemoveOld(Application.dataPath);
		}//end if
		//do stuff like get news, and so on...
		StartCoroutine (getNewsPng());
		
		//hit the patcher page
		StartCoroutine (getPatcher ());
	}//end start
	
	//main method for requesting the patcher page
	System.Collections.IEnumerator getPatcher ()
	{
		// Stays empty when no request id is returned, which sends control to the else branch and
		// just reveals the buttons.
		string receivedPatchPage="";
		
		//check for update script first
		
		int reqID=GameSpy.net.getPatcher(currentVersion,OSType);
		//start request dudes
		if(reqID>-1)
		{
			//while not done, give it some time
			while(!GameSpy.net.IsComplete(reqID))
			{
				yield return new WaitForSeconds (0.2f);
			}//end while loop
			//return receivedPatchPage
			receivedPatchPage=GameSpy.net.getPatcherString(reqID);
		}//end if
		
		//now parse page data
		fileCount=0;
		// More than one character is needed, so a reply of a single stray character does not start
		// a patch.
		if(receivedPatchPage.Length>1)
		{
			filesToDownload=receivedPatchPage.Split('\n');
			// Counting starts at 1 so the first file reads "1 of N". The display uses Length-1,
			// which matches a list ending in a newline: "a\nb\n" splits to 3 entries and shows "of
			// 2".
			fileCount=1;
			
			for(int i=0;i<filesToDownload.Length;i++)
			{
				if(filesToDownload[i].Length>1)
				{
					decompressing=false;
					reqID=GameSpy.net.downloadPatchFile(filesToDownload[i]);
					//start request dudes
					if(reqID>-1)
					{
						//while not done, give it some time
						while(!GameSpy.net.IsComplete(reqID))
						{
							yield return new WaitForSeconds (0.2f);
						}//end while loop
						
						string savePath=filesToDownload[i];
						// Files that are not .bz2 are saved with a ".new" suffix; the rename pass
						// later swaps .assets files into place.
						if(savePath.IndexOf(".bz2")==-1)
						{
							savePath=savePath+".new";
						}//end if
						if(OSType.Equals("WIN"))
						{
							// On Windows the folder prefix is stripped, so the path is relative to
							// the working directory.
							savePath=savePath.Replace("IxleniaWorld/","");
						}//end if
						
						if(GameSpy.net.savePatchFile(reqID, savePath))
						{
							Debug.Log ("save success");
						}else{
							Debug.Log ("save FAILED");
							// On failure the list is cleared to hide the progress bars, and
							// restart stays false, so no patch-and-restart happens on quit.
							filesToDownload=null;
							patcherChecked=true;
							yield break;
						}//end if
						
						//need to decompress?
						if(savePath.IndexOf(".bz2")>-1)
						{
							// This flag switches the progress text, and the wait lets OnGUI draw
							// it before the blocking native decompress call.
							decompressing=true;
							//need to allow UI to draw, so wait a bit
							yield return new WaitForSeconds (0.2f);
							//decompress here
							if(khttpUnBZipPatcherFile(savePath)==0)
							{
								Debug.Log ("Decompress failed");
								decompressing=false;
								filesToDownload=null;
								patcherChecked=true;
								yield break;
							}						
							decompressing=false;
						}//end if
						
						// Counted only after a request was issued; entries whose request id is -1
						// are skipped without advancing the count.
						fileCount++;
					}//end if
				}//end if
			}//end for loop
			//done, so rename if necessary
			for(int j=0;j<filesToDownload.Length;j++)
			{
				// Only .assets entries are swapped: the .new copy replaces the current file and
				// the current file is kept as .old.
				if(filesToDownload[j].Length>1 && filesToDownload[j].IndexOf(".assets")>-1)
				{
					//calculate swap paths
					string theGameDataPath="";
					if(OSType.Equals("OSX"))
					{
						// The bundle or data prefix is removed and .bz2/.new are stripped, so the
						// remainder can be appended to Application.dataPath.
						theGameDataPath=filesToDownload[j].Replace("IxleniaWorld.app/Contents","");
					}else{
						theGameDataPath=filesToDownload[j].Replace("IxleniaWorld/Data","");
					}//end if
					theGameDataPath=theGameDataPath.Replace(".bz2","");
					theGameDataPath=theGameDataPath.Replace(".new","");
					patchRename(Application.dataPath+theGameDataPath+".new",Application.dataPath+theGameDataPath,Application.dataPath+theGameDataPath+".old");
				}//end if
			}//end for loop
			//done
			receivedPatchPage="";
			filesToDownload=null;
			patcherChecked=true;
			// Setting this makes OnApplicationQuit call patchNRestart.
			restart=true;
			GameSpy.net.Quiting();
			Application.Quit ();
		}else{
			patcherChecked=true;
		}//end if
	}//end getPatcher
	
	void OnGUI ()
	{
		//get mouse position
		Vector3 mousePos=Input.mousePosition;
		// Input.mousePosition counts y from the bottom and GUI counts it from the top, so y is
		// flipped before any hit test.
		mousePos.y=Screen.height-mousePos.y;
		//draw banner
		//get screen size
		Rect patcherTitlePosition = new Rect(Screen.width*0.5f-patcherBanner.width*0.5f, 1, patcherBanner.width, patcherBanner.height);
		GUI.DrawTexture(patcherTitlePosition, patcherBanner);
		
		if(gotNews && newsTexture!=null)
		{
			Rect newsPos = new Rect(8,Screen.height-519-64,256,512);
			GUI.DrawTexture(newsPos,newsTexture);	
		}//end if
		
		//store linkText here
		GUIStyle linkTextStyle = new GUIStyle();
		
		//draw play button
		Rect imgPosition = new Rect(Screen.width-128, Screen.height-128, 128, 128);
		Rect imgClickPos=imgPosition;
		// Buttons stay hidden until the patch check has finished and either the news has arrived
		// or five seconds have passed.
		if(newsTimer<Time.time && patcherChecked)
		{
			// The hit area is the middle half of the 128 px image: 64x64, offset 32 px in each
			// direction.
			imgClickPos.width=imgPosition.width*0.5f;
			imgClickPos.x+=imgClickPos.width*0.5f;
			imgClickPos.height=imgPosition.height*0.5f;
			imgClickPos.y+=imgClickPos.height*0.5f;
			if(isMouseOverButton(mousePos,imgClickPos))
			{
				// Only the hovered state is a real button, so a click registers only while the
				// cursor is inside the hit area.
				if (GUI.Button(imgPosition, play_over,linkTextStyle))
				{
					//exit patcher
					GameSpy.net.Quiting();
					Application.LoadLevel("_aInit");
				}
			}else{
				Texture2D playDudez = play;
				//draw stuff
				if(playGlow!=null)
				{
					if(playGlowPos<playGlow.Length)
					{
						playDudez=playGlow[playGlowPos];
					}
					if(playGlowTimer<Time.time)
					{
						playGlowTimer=Time.time+0.5f;
						playGlowPos++;
						// The position runs from 0 up to Length inclusive; at Length the plain
						// play texture shows for one half-second step.
						if(playGlowPos>playGlow.Length)
						{
							playGlowPos=0;
						}
					}
				}
				
				GUI.Box(imgPosition, playDudez,linkTextStyle);
			}
			
			//draw quit button
			imgPosition.y-=128;
			imgClickPos=imgPosition;
			imgClickPos.width=imgPosition.width*0.5f;
			imgClickPos.x+=imgClickPos.width*0.5f;
			imgClickPos.height=64;
			if(isMouseOverButton(mousePos,imgClickPos))
			{
				if(GUI.Button(imgPosition,quit_over,linkTextStyle))
				{
					//quit
					GameSpy.net.Quiting();
					Application.Quit();
				}
			}else{
				GUI.Box (imgPosition, quit,linkTextStyle);
			}
		}//end if
		
		//draw progress
		if(filesToDownload!=null && filesToDownload.Length>0)
		{
			//then redraw the screen with a progress dude
			Texture2D dl=loading_bars[0];
			if(loadingPos<loading_bars.Length)
			{
				dl=loading_bars[loadingPos];
			}
			if(loadingTimer<Time.time)
			{
				loadingTimer=Time.time+0.1f;
				loadingPos++;
				if(loadingPos>loading_bars.Length)
				{
					loadingPos=0;
				}
			}
			imgPosition = new Rect(Screen.width*0.5f-131, Screen.height-131, 263, 71);
			string theMessage="Downloading file "+fileCount+" of "+(filesToDownload.Length-1);
			if(decompressing)
			{
				theMessage="Decompressing file "+fileCount+" of "+(filesToDownload.Length-1)+" please wait..";
			}//end if
			GUI.Box(imgPosition, theMessage,DefaultGuiSkin.button);
			imgPosition.y+=51;
			imgPosition.x=Screen.width*0.5f-128;
			imgPosition.height=16;
			// The group width is the received fraction of 256 px, and the full-width texture drawn
			// inside it is clipped rather than stretched. For example, 3000 of 12000 bytes gives
			// 64 px.
			imgPosition.width=256*((float)khttpPatcherBytesReceived()/(float)khttpPatcherTotalSize());
			//draw download bar
			GUI.BeginGroup(imgPosition);
			// Stretch the texture over the full size of the group
			float xPos=0;
			imgPosition.y=xPos;
			imgPosition.x=xPos;
			imgPosition.width=256;
			GUI.DrawTexture(imgPosition,dl);
			GUI.EndGroup();
			
			//draw overall file progress
			imgPosition = new Rect(Screen.width*0.5f-131, Screen.height-35, 263, 23);
			GUI.Box(imgPosition, "",DefaultGuiSkin.button);
			
			// Overall progress is fileCount over all entries. For example, 2 of 4 entries gives
			// 128 px.
			imgPosition = new Rect(Screen.width*0.5f-128, Screen.height-32, 256*((float)fileCount/(float)filesToDownload.Length), 16);
			GUI.BeginGroup(imgPosition);
			// Stretch the texture over the full size of the group
			xPos=0;
			imgPosition.y=xPos;
			imgPosition.x=xPos;
			imgPosition.width=256;
			GUI.DrawTexture(imgPosition,dl);
			GUI.EndGroup();
		}else if(!patcherChecked){
			//then redraw the screen with a progress dude
			Texture2D dl=loading_bars[0];
			if(loadingPos<loading_bars.Length)
			{
				dl=loading_bars[loadingPos];
			}
			if(loadingTimer<Time.time)
			{
				loadingTimer=Time.time+0.1f;
				loadingPos++;
				if(loadingPos>loading_bars.Length)
				{
					loadingPos=0;
				}
			}
			imgPosition = new Rect(Screen.width*0.5f-128, Screen.height-128, 256, 64);
			string theMessage="Checking for updates";
			GUI.Box(imgPosition, theMessage,DefaultGuiSkin.button);

			//draw overall file progress
			imgPosition = new Rect(Screen.width*0.5f-131, Screen.height-35, 263, 23);
			GUI.Box(imgPosition, "",DefaultGuiSkin.button);
			
			imgPosition = new Rect(Screen.width*0.5f-128, Screen.height-32, 256, 16);
			GUI.BeginGroup(imgPosition);
			// Stretch the texture over the full size of the group
			float xPos=0;
			imgPosition.y=xPos;
			imgPosition.x=xPos;
			imgPosition.width=256;
			GUI.DrawTexture(imgPosition,dl);
			GUI.EndGroup();
		}//end if
		
		//draw logos
		drawLogos();
		
		linkTextStyle.normal.textColor=Color.white;
		Rect versionPosition = new Rect(Screen.width-32, Screen.height-22, 32, 22);
		GUI.Box(versionPosition, "v"+currentVersion,linkTextStyle);
	}//end OnGUI
	
	bool isMouseOverButton(Vector3 mousePos, Rect trect)
	{
		  // Strict comparisons, so a point exactly on an edge is outside.
		  if (mousePos.x > trect.x && mousePos.x < trect.x + trect.width 
		     && mousePos.y > trect.y && mousePos.y < trect.y + trect.height) {
		        return true;
		  }
		  return false;
	}//end isMouseOverButton
	
	void drawLogos()
	{
		if(bLogos!=null)
		{
			GUIStyle bStyle = new GUIStyle();
			bStyle.alignment=TextAnchor.MiddleCenter;
			
			
			Vector3 mousePos=Input.mousePosition;
			mousePos.y=Screen.height-mousePos.y;
			
			Rect bPosition = new Rect(12,Screen.height-64,64,64);
			Rect bClickPos=bPosition;
			
			for(int i=0;i<bLogos.Length;i++)
			{
				if(i==0)
				{
					bPosition.x=211;
					bPosition.y=Screen.height-482-64;
					bPosition.width=52;
					bPosition.height=52;
					bClickPos=bPosition;
				}else if(i==1){
					bPosition.x=6;
					bPosition.width=256;
					bPosition.y=Screen.height-64;
					bClickPos=bPosition;
					bClickPos.x+=64;
					bClickPos.width=128;
				}//end if
				
				// Index 1 is never drawn; indices above 1 reuse the rectangle set for index 1.
				if(i==1)
				{
					continue;
				}
				if(isMouseOverButton(mousePos,bClickPos))
				{
					//www
					if (GUI.Button(bPosition, bLogos[i],bStyle))
					{
						//www
						string urlToBrowse="http://www.ixleniaonline.example/node/48";
						switch(i)
						{
						case 0:
							urlToBrowse="http://www.ixleniaonline.example/node/48";
							break;
						case 1:
							urlToBrowse="http://www.gamespy.com/";
							break;
						}//end switch
						if(Screen.fullScreen)
						{
							Screen.fullScreen=false;
						}//end if
						Application.OpenURL(urlToBrowse);
					}
				}else{
					GUI.Box(bPosition, bLogos[i],bStyle);
				}
			}
		}//end i!=null
	}//end drawLogos
	
	/// <summary>
	/// Textures created at runtime must be destroyed explicitly.
	/// </summary>
	void OnDisable()
	{
		GameSpy.net.Quiting();
		if(newsTexture!=null)
		{
			Destroy(newsTexture);
		}
		newsTexture=null;
	}
	
	void OnApplicationQuit()
	{
		//destroy news
		if(newsTexture!=null)
		{
			Destroy(newsTexture);
		}
		newsTexture=null;
		//need this to force it to die now
		if(restart)
		{
			patchNRestart(Application.dataPath);
		}//end if
	}
	
	//get news, ...everything else works through the getPatcher
	System.Collections.IEnumerator getNewsPng()
	{
		//wait a bit
		newsTimer=(Time.time+5);
		yield return new WaitForSeconds (0.2f);
		gotNews=false;
		//downloads news as a png
		int reqID=GameSpy.net.getNews();
		//this will return the requestID, later retreives the info from this
		if(reqID>-1)
		{
			while(!GameSpy.net.IsComplete(reqID))
			{
				yield return new WaitForSeconds (0.2f);
			}//end while loop
			//store it as a texture
			int tw=0,th=0;
			byte[] imageBytes=GameSpy.net.getImageBytes(reqID,out tw,out th);
			if(imageBytes!=null)
			{
				// LoadImage resizes the texture to the decoded image, so tw and th only set its
				// initial size.
				Texture2D theTexture=new Texture2D (tw,th, TextureFormat.ARGB32, false);
				theTexture.LoadImage (imageBytes);
				newsTexture=theTexture;
			}//end if
		}//end if
		// Set even when the download failed; OnGUI also checks the texture for null.
		gotNews=true;
		newsTimer=0;
	}//end downloader
}//end patcher
