/*
 * Downloads quest dialogue for the current scene over HTTP, parses the HTML tables it gets back
 * into pairs of NPC and player rows, and shows them in the dialog window log and an immediate-mode
 * GUI panel. Start covers local play and getHTTPQuests covers internet play; either one caches
 * sibling components and starts getIndex, which finds the quest page for the scene and waits for
 * getQuest to fill questData one scene per table. getQuest then hands the data to webQuest and
 * either adds the current quest or calls setGameSceneAct to pick it. drawQuest, called every GUI
 * pass, starts getQuestImages for the selected pair when it is first shown; that method downloads
 * images one by one through getQuestTexture and the shared tmpTex slot. doPrev and doNext move the
 * selection and free textures through removeTextures, which OnDisable also runs for every pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class httpQuest : MonoBehaviour {

	/// <summary>
	/// A null ks also means setup has not run. Start and getHTTPQuests return early while it is
	/// set, and OnDisable clears it so the next enable sets up again.
	/// </summary>
	private IxleniaSelect ks = null;
	private MouseOver3D mo = null;
	private IxleniaDialogWindow kdw = null;
	private webQuest wq = null;
	private TextureTracker tt = null;
	
	Rect textRect;
	
	/// <summary>
	/// Rows of this page give a scene number, a quest page path and a third column; getIndex only
	/// accepts a row whose third column is 0.
	/// </summary>
	private string index_url = "scene_index.php";

	
	// each element is a questData_s[] holding the NPC/player pairs of one scene
	System.Collections.ArrayList questData = null;
	/// <summary>
	/// Filled from align= and valign= attributes; a detail holds at most one horizontal value and
	/// one vertical value, with the horizontal one first.
	/// </summary>
	public enum QUESTALIGN {LEFT, RIGHT, TOP, BOTTOM};
	/// <summary>
	/// One parsed table row. After parsing, the image name fields hold only the src path, and
	/// getQuestImages fills the Texture2D fields later.
	/// </summary>
	public struct questDetail_s {
		internal int id;
		internal string ixlenia;
		
		internal string ixleniaImageName;
		internal Texture2D ixleniaImage;
		internal QUESTALIGN[] ixleniaImageAlign;
		
		internal string title;	
		internal QUESTALIGN[] titleAlign;
		
		internal string text;
		/// <summary>
		/// Set once the "IXLENIA" token in text has been swapped for the current name, so addQuest
		/// and drawQuest do the swap only once.
		/// </summary>
		internal bool nameReplaced;
		
		internal QUESTALIGN[] textAlign;
		
		internal string textImageName;
		internal Texture2D textImage;
		internal QUESTALIGN[] textImageAlign;
		
		internal int XP;
	};
	/// <summary>
	/// Pairs the nth NPC row of a table with its nth player row. started stops drawQuest from
	/// launching a second download while one is running; getQuestImages sets downloadedImages and
	/// removeTextures clears it.
	/// </summary>
	public struct questData_s {
		internal questDetail_s NPC;
		internal questDetail_s Player;
		
		internal bool downloadedImages;
		internal bool started;
	};
	/// <summary>
	/// Handoff slot between getQuestTexture and getImage. Downloads in getQuestImages are awaited
	/// one after another, so the slot is read before the next download writes it.
	/// </summary>
	Texture2D tmpTex = null;
	
	GUIStyle gs;
	
	Vector2 scrollPos1 = Vector2.zero;
	
	/// <summary>
	/// Set only after getIndex has waited for getQuest to finish; drawQuest draws nothing until
	/// then. Only OnApplicationQuit clears it.
	/// </summary>
	bool inited = false;
	/// <summary>
	/// Zero-based indexes into questData and into one scene's pair array. The IxleniaSelect values
	/// are one-based, so setGameSceneAct subtracts 1.
	/// </summary>
	int gameAct = 0;
	int gameScene = 0;
	/// <summary>
	/// Set by setGameSceneAct and cleared by addQuest once it has added a pair. If it is still set
	/// when a download finishes, getQuest calls addQuest directly.
	/// </summary>
	bool setIt = false;
	
	/// <summary>
	/// Local-play setup. After finding IxleniaSelect it backs out in select mode, while a level is
	/// loading, or in internet play, and leaves internet play to getHTTPQuests.
	/// </summary>
	void Start () {
		
		if (ks != null ||
			!gameObject.active)
			return;
			
		ks = (IxleniaSelect)gameObject.GetComponent(typeof(IxleniaSelect));
		
		if (ks.isInSelectMode ||
			ks.getLoadTheLevel() ||
			ks.internetPlay == true)
		{
			// Clearing ks here keeps the early-return check from blocking a later call to Start or
			// getHTTPQuests.
			ks = null;
			return;
		}
		mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		kdw = (IxleniaDialogWindow)gameObject.GetComponent(typeof(IxleniaDialogWindow));
		wq = (webQuest)gameObject.GetComponent(typeof(webQuest));
		tt = (TextureTracker)gameObject.GetComponent(typeof(TextureTracker));
			
		// questData outlives disable and enable, so the download only happens while the list is
		// missing or empty.
		if (questData == null ||
		    questData.Count == 0)
		{
			StartCoroutine(getIndex());
		}
		
		// drawQuest reuses this style and resets its font, colour and alignment on every draw.
		gs = new GUIStyle();
		gs.font = mo.getFont(0);
		gs.normal.textColor = Color.white;
		gs.wordWrap = true;
	}
	
	/// <summary>
	/// Internet-play version of Start's setup. If IxleniaSelect exists but internet play is off, ks
	/// stays assigned and later calls return at the first check until OnDisable clears it.
	/// </summary>
	public void getHTTPQuests()
	{
		if (ks != null ||
			!gameObject.active)
			return;
		
		ks = (IxleniaSelect)gameObject.GetComponent(typeof(IxleniaSelect));
		if (ks &&
			ks.internetPlay == true)
		{
			mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
			kdw = (IxleniaDialogWindow)gameObject.GetComponent(typeof(IxleniaDialogWindow));
			wq = (webQuest)gameObject.GetComponent(typeof(webQuest));
			tt = (TextureTracker)gameObject.GetComponent(typeof(TextureTracker));
				
			if (questData == null ||
			    questData.Count == 0)
			{
				StartCoroutine(getIndex());
			}
			
			gs = new GUIStyle();
			gs.font = mo.getFont(0);
			gs.normal.textColor = Color.white;
			gs.wordWrap = true;
		}
	}
	
	// remove everything else at the top of the screen <?php ... - ... >
	private string getContent(string inData)
	{
		string retVal = "";
		int tx;
		
		tx = inData.IndexOf("IXLENIASTART");
		retVal = inData.Substring(tx + 12);
		retVal = retVal.Trim();
		tx = retVal.IndexOf("IXLENIAEND");
		int len = tx;
		string str = retVal.Substring(0, len);
		str = str.TrimEnd();
		
		return str;
	}
	

	/// <summary>
	/// Returns the text after the first "&lt;/tr&gt;" up to the next "&lt;/table&gt;", trimmed,
	/// which drops the header row. For example,
	/// "&lt;table&gt;&lt;tr&gt;&lt;th&gt;id&lt;/th&gt;&lt;/tr&gt;&lt;tr&gt;&lt;td&gt;1&lt;/td&gt;&lt;/tr&gt;&lt;/table&gt;"
	/// gives "&lt;tr&gt;&lt;td&gt;1&lt;/td&gt;&lt;/tr&gt;".
	/// </summary>
	private string getTableData(string inData)
	{
		int tx;
		tx = inData.IndexOf("</tr>");
		string str = inData.Substring(tx+5);
		str = str.Trim();
		tx = str.IndexOf("</table>");
		str = str.Substring(0, tx);
		return str.TrimEnd();;
	}
	
	/// <summary>
	/// Collects the content of each &lt;tr&gt; block in turn, cutting the input after every
	/// "&lt;/tr&gt;". It stops when nothing is left or after 10000 rows.
	/// </summary>
	private string[] parseRows(string inData)
	{
		string chewdata = inData;
		string[] retVal = null;
		ArrayList altmp = new ArrayList();
		
		for (int i = 0; i < 10000; i++) // limit this by 10000 too.
		{
			int tx1, tx2; string tmpval;
			tx1 = chewdata.IndexOf("<tr>");
			tx2 = chewdata.IndexOf("</tr>");
			tmpval = chewdata.Substring(tx1+4, tx2-4);
			chewdata = chewdata.Substring(tx2+5);
			chewdata = chewdata.Trim();
			chewdata = chewdata.TrimEnd();
			tmpval = tmpval.Trim();
			tmpval = tmpval.TrimEnd();
			altmp.Add(tmpval);
			if (chewdata.Length == 0)
				break;
		}
		
		// finished...
		
		retVal = new string[altmp.Count];
			
		for (int j = 0; j < altmp.Count; j++)
		{
			retVal[j] = (string)altmp[j];
		}
		
		altmp.Clear();
		
		return retVal;
	}
	
	/// <summary>
	/// Same walk for cells. The opening tag is matched as "&lt;td" with no "&gt;", so a cell keeps
	/// its attributes (for example "align=left&gt;text"); getAlignment and the info methods read
	/// those attributes.
	/// </summary>
	private string[] parseColums(string inData)
	{
		string chewdata = inData;
		string[] retVal = null;
		ArrayList altmp = new ArrayList();
		for (int i = 0; i < 10000; i++) // limit this by 10000 too.
		{
			int tx1, tx2; string tmpval;
			tx1 = chewdata.IndexOf("<td");
			tx2 = chewdata.IndexOf("</td>");
			tmpval = chewdata.Substring(tx1+4, tx2-4);
			chewdata = chewdata.Substring(tx2+5);
			chewdata = chewdata.Trim();
			chewdata = chewdata.TrimEnd();
			tmpval = tmpval.Trim();
			tmpval = tmpval.TrimEnd();
			altmp.Add(tmpval);
			
			if (chewdata.Length == 0)
				break;
		}
		// finished...
		retVal = new string[altmp.Count];
		
		for (int j = 0; j < altmp.Count; j++)
		{
			retVal[j] = (string)altmp[j];
		}
		altmp.Clear();
		return retVal;
	}
	
	/// <summary>
	/// Takes tag text that is already lowercased and free of quotes, and returns null rather than
	/// an empty array when it finds no match. "left" wins over "right" and "top" over "bottom", so
	/// align=right valign=bottom gives [RIGHT, BOTTOM].
	/// </summary>
	private QUESTALIGN[] getAlignment(string tmpStr)
	{
		QUESTALIGN[] retVal = null;
		ArrayList tmparray = new ArrayList();
		
		if (tmpStr.IndexOf("align=left") > -1)
		{
			tmparray.Add(QUESTALIGN.LEFT);
		}
		else if (tmpStr.IndexOf("align=right") > -1)
		{
			tmparray.Add(QUESTALIGN.RIGHT);
		}
		if (tmpStr.IndexOf("valign=top") > -1)
		{
			tmparray.Add(QUESTALIGN.TOP);
		}
		else if (tmpStr.IndexOf("valign=bottom") > -1)
		{
			tmparray.Add(QUESTALIGN.BOTTOM);
		}
		if (tmparray.Count > 0)
		{
			retVal = new QUESTALIGN[tmparray.Count];
			for (int j = 0; j < tmparray.Count; j++)
			{
				retVal[j] = (QUESTALIGN)tmparray[j];
			}
		}
		
		tmparray.Clear();
		
		return retVal;
	}
	
	/// <summary>
	/// Reads the alignment from the whole cell, then keeps everything after "src=" with quotes,
	/// '&gt;' and spaces removed. align=left&gt;&lt;img src="pics/a.png"&gt; gives [LEFT] and
	/// "pics/a.png". An empty cell stays empty, and getQuestImages treats that as no image.
	/// </summary>
	private void getTextImageInfo(ref questDetail_s data)
	{
		if (data.textImageName.Length == 0)
			return;
			
		string gStr = data.textImageName;
		
		gStr = gStr.Replace("\"", "");
		gStr = gStr.ToLower();
		data.textImageAlign = getAlignment(gStr);
		

		int tx = data.textImageName.IndexOf("src=");
		gStr = data.textImageName.Substring(tx+4);
		gStr = gStr.Replace("\"", "");
		gStr = gStr.Replace(">", "");
		gStr = gStr.Replace(" ", "");


		data.textImageName = gStr;
	}
	
	/// <summary>
	/// Same parsing as getTextImageInfo, applied to the portrait column.
	/// </summary>
	private void getIxleniaImageInfo(ref questDetail_s data)
	{
		if (data.ixleniaImageName.Length == 0)
			return;
			
		string gStr = data.ixleniaImageName;
		
		gStr = gStr.Replace("\"", "");
		gStr = gStr.ToLower();
		data.ixleniaImageAlign = getAlignment(gStr);
		

		int tx = data.ixleniaImageName.IndexOf("src=");
		gStr = data.ixleniaImageName.Substring(tx+4);
		gStr = gStr.Replace("\"", "");
		gStr = gStr.Replace(">", "");
		gStr = gStr.Replace(" ", "");


		data.ixleniaImageName = gStr;
	}
	
	/// <summary>
	/// Keeps the text after the first '&gt;', which ends the cell's attributes, drops CR and LF and
	/// turns &lt;br&gt; into newlines. "align=left&gt;Hi&lt;br&gt;there" becomes "Hi\nthere". With
	/// no '&gt;' the text is left unchanged.
	/// </summary>
	private void getTextInfo(ref questDetail_s data)
	{
		string gStr = data.text;
		
		gStr = gStr.Replace("\"", "");
		gStr = gStr.ToLower();
		data.textAlign = getAlignment(gStr);
		
		
		int xm = data.text.IndexOf(">");

		if (xm > -1)
		{
			gStr = data.text.Substring(xm + 1);
			gStr = gStr.Replace("\n", "");
			gStr = gStr.Replace("\r", "");
			gStr = gStr.Replace("<br>", "\n");
			
			data.text = gStr;
		}
	}
	
	/// <summary>
	/// Turns one table into a questData_s[] and appends it to questData. Only rows with at least 7
	/// cells count: id, name, portrait, title, text, text image and XP. int.Parse throws if the id
	/// or XP cell is not a number.
	/// </summary>
	private void populateRow(string inStr)
	{
		if (questData == null)
			questData = new ArrayList();
		
		ArrayList tmpNPC = new ArrayList();;
		ArrayList tmpInCol = new ArrayList();;
		
		string[] tableElements = parseRows(inStr);
		
		int i;
		for (i = 0; i < tableElements.Length; i++)
		{
			string[] colums = parseColums(tableElements[i]);
			if (colums != null && colums.Length > 6)
			{
				bool player = false;
				questDetail_s data;
				data.id = int.Parse(colums[0]);
				data.ixlenia = colums[1];
				// Rows named "player" (in any case) become player lines; every other name is
				// treated as an NPC.
				if (data.ixlenia.ToLower().Equals("player"))
				{
					player = true;
				}
					
				data.ixleniaImageName = colums[2];
				data.ixleniaImageAlign = null;
				data.ixleniaImage = null;
				
				data.title = colums[3];
				data.titleAlign = null;
				
				data.text = colums[4];
				data.nameReplaced = false;
				data.textAlign = null;
				
				data.textImageName = colums[5];
				data.textImageAlign = null;
				data.textImage = null;
				
				data.XP = int.Parse(colums[6]);
				
				getIxleniaImageInfo(ref data);
				getTextInfo(ref data);
				getTextImageInfo(ref data);
				
				if (player)
					tmpInCol.Add(data);
				else
					tmpNPC.Add(data);
			}
		}
		
		
		// A table whose NPC and player counts differ, or that has no player rows, is not added.
		// The next table then takes its place in questData, and the list index is what gameScene
		// selects.
		if (tmpInCol.Count > 0 &&
			tmpInCol.Count == tmpNPC.Count)
		{
			questData_s[] aqd = new questData_s[tmpNPC.Count];
			for (int j = 0; j < tmpNPC.Count; j++)
			{
				aqd[j].NPC = (questDetail_s)tmpNPC[j];
				aqd[j].Player = (questDetail_s)tmpInCol[j];

				aqd[j].downloadedImages = false;
				aqd[j].started = false;
			}
			questData.Add(aqd);
		}
		
		tmpNPC.Clear();
		tmpInCol.Clear();
	}
	/// <summary>
	/// Logs one line for each NPC row and one for each player row in every scene, adding any
	/// alignment values and names of loaded textures.
	/// </summary>
	void printQuestData()
	{
		if (questData != null && questData.Count > 0)
		{
			for (int i = 0; i < questData.Count; i++)
			{
				questData_s[] aqdt = (questData_s[])questData[i];
				
				if (aqdt != null && aqdt.Length > 0)
				{
					for (int j = 0; j < aqdt.Length; j++)
					{
						string tmpStr = "";
						if (aqdt[j].NPC.ixleniaImageAlign != null)
						{
							tmpStr = "|";
							for (int k = 0; k < aqdt[j].NPC.ixleniaImageAlign.Length; k++ )
							{
								tmpStr += " " + aqdt[j].NPC.ixleniaImageAlign[k].ToString();
							}
						}
						if (aqdt[j].NPC.ixleniaImage != null)
						{
							tmpStr += "| kimg: " + aqdt[j].NPC.ixleniaImage.name;
						}
						if (aqdt[j].NPC.textAlign != null)
						{
							tmpStr += "| text: ";
							for (int k = 0; k < aqdt[j].NPC.textAlign.Length; k++ )
							{
								tmpStr += " " + aqdt[j].NPC.textAlign[k].ToString();
							}
						}
						if (aqdt[j].NPC.textImageAlign != null)
						{
							tmpStr += "|";
							for (int k = 0; k < aqdt[j].NPC.textImageAlign.Length; k++ )
							{
								tmpStr += " " + aqdt[j].NPC.textImageAlign[k].ToString();
							}
						}
						if (aqdt[j].NPC.textImage != null)
						{
							tmpStr += "| timg: " + aqdt[j].NPC.textImage.name;
						}
						Debug.Log("NPC: " + aqdt[j].NPC.id + "|" +
							aqdt[j].NPC.ixlenia + "|" +
							aqdt[j].NPC.ixleniaImageName + "|" +
							aqdt[j].NPC.text + "|" +
							aqdt[j].NPC.textImageName + "|" +
							aqdt[j].NPC.XP + tmpStr);
						
						tmpStr = "";
						if (aqdt[j].Player.ixleniaImageAlign != null)
						{
							tmpStr = "|";
							for (int k = 0; k < aqdt[j].Player.ixleniaImageAlign.Length; k++ )
							{
								tmpStr += " " + aqdt[j].Player.ixleniaImageAlign[k].ToString();
							}
						}
						if (aqdt[j].Player.ixleniaImage != null)
						{
							tmpStr += "| kimg: " + aqdt[j].Player.ixleniaImage.name;
						}
						if (aqdt[j].Player.textAlign != null)
						{
							tmpStr += "| text: ";
							for (int k = 0; k < aqdt[j].Player.textAlign.Length; k++ )
							{
								tmpStr += " " + aqdt[j].Player.textAlign[k].ToString();
							}
						}
						if (aqdt[j].Player.textImageAlign != null)
						{
							tmpStr += "|";
							for (int k = 0; k < aqdt[j].Player.textImageAlign.Length; k++ )
							{
								tmpStr += " " + aqdt[j].Player.textImageAlign[k].ToString();
							}
						}
						if (aqdt[j].Player.textImage != null)
						{
							tmpStr += "| timg: " + aqdt[j].Player.textImage.name;
						}
						Debug.Log("Player: " + aqdt[j].Player.id + "|" +
							aqdt[j].Player.ixlenia + "|" +
							aqdt[j].Player.ixleniaImageName + "|" +
							aqdt[j].Player.text + "|" +
							aqdt[j].Player.textImageName + "|" +
							aqdt[j].Player.XP + tmpStr);
					}
				}
			}
		}
		
	}
	
	/// <summary>
	/// Start returns at once while ks is still set, so this only sets things up again after
	/// OnDisable has cleared ks.
	/// </summary>
	void OnEnable()
	{	
		Start(); // this is done in case we switch internet access off and on
	}
	
	// remove my textures from memory on app close.
	void OnDisable()
	{
		// removeTextures skips pairs whose images were never downloaded. questData itself is kept,
		// so enabling again does not download it again.
		if (questData != null && questData.Count > 0)
		{
			for (int i = 0; i < questData.Count; i++)
			{
				questData_s[] aqdt = (questData_s[])questData[i];
				
				if (aqdt != null && aqdt.Length > 0)
				{
					for (int j = 0; j < aqdt.Length; j++)
					{
						removeTextures(i, j);
					}
				}
			}
		}
		ks = null;
	}
	
	/// <summary>
	/// Unlike OnDisable, this also drops the parsed data and inited.
	/// </summary>
	void OnApplicationQuit()
	{
		// application closing -- bye bye
		OnDisable();
		if (questData != null)
			questData.Clear();
		questData = null;
		inited = false;
	}
	
	// Get the URL HTTP Data
	IEnumerator getQuest(string inUrl)
	{
		int reqIndex;
		reqIndex = GameSpy.net.getQuest(inUrl); // will only read this once.
		
		// A negative index means the request did not start; the coroutine ends without changing
		// anything.
		if (reqIndex > -1)
		{
			while(!GameSpy.net.IsComplete(reqIndex))
				yield return new WaitForSeconds(0.2f); // looks like i need to wait some times on the data i get back from the server after .IsComplete.

			string qRetVal;
			qRetVal = GameSpy.net.getData(reqIndex);
			int ap;
			for (int jx = 0; jx < 10000; jx++)
			{
				string fnalRet;

				fnalRet = getTableData(qRetVal); // this is for html data ignoring and skipping those areas.
				
				if (fnalRet == null || fnalRet.Length == 0)
					break;
					
				populateRow(fnalRet);
				
				ap = qRetVal.IndexOf("</table>");
				if (ap > -1)
				{
					qRetVal = qRetVal.Substring(ap + 8);
					
					ap = qRetVal.IndexOf("<table");

					if (ap == -1)
						break;
					
					qRetVal = qRetVal.Substring(ap);
					qRetVal = qRetVal.Trim();
					qRetVal = qRetVal.TrimEnd();
					
					if (qRetVal == null || qRetVal.Length == 0)
						break;
				}
			}
			
			if (wq)
				wq.setQuestData(questData);
				
			// If setGameSceneAct has already run, setIt is still set and the waiting quest is
			// added now; otherwise setGameSceneAct runs now that the data exists.
			if (setIt)
				addQuest();
			else
			    setGameSceneAct();
		}
	}
	
	/// <summary>
	/// Picks the first index row whose first column equals ks.gameScene (one-based, unlike
	/// gameScene) and whose third column is 0. After the break, colums still holds that row, and
	/// its second column is the page passed to getQuest.
	/// </summary>
	IEnumerator getIndex()
	{
		int reqIndex;
		
		reqIndex = GameSpy.net.getQuest(index_url); // will only read this once.
		
		if (reqIndex > -1)
		{
			while(!GameSpy.net.IsComplete(reqIndex))
				yield return new WaitForSeconds(0.2f); // looks like i need to wait some times on the data i get back from the server after .IsComplete.
					
			string qRetVal;
			qRetVal = GameSpy.net.getData(reqIndex);
			
			qRetVal = getTableData(qRetVal);
			
			string[] tableElements = parseRows(qRetVal);
			
			string[] colums = null;
			
			bool haveit = false;
			
			for (int i = 0; i < tableElements.Length; i++)
			{
				colums = null;
				colums = parseColums(tableElements[i]);
				
				if (colums != null && colums.Length > 2)
				{
					if (ks.gameScene == int.Parse(colums[0]) &&
						int.Parse(colums[2]) == 0)
					{
						haveit = true;
						break;
					}
				}
			}
			
			if (haveit == true)
			{
				// Waiting for getQuest here makes sure inited is only set once questData has been
				// parsed. If no row matches, inited stays false and drawQuest draws nothing.
				yield return StartCoroutine(getQuest(colums[1]));
				inited = true;
			}
		}
	}
	
	// downloads an image from the quest server into tmpTex
	IEnumerator getQuestTexture(string imagePath)
	{
		int reqIndex;
		
		reqIndex = GameSpy.net.getQuest(imagePath); // will only read this once.
		
		if (reqIndex > -1)
		{
			while(!GameSpy.net.IsComplete(reqIndex))
				yield return new WaitForSeconds(0.2f); // looks like i need to wait some times on the data i get back from the server after .IsComplete.
			
			int width = 0, height = 0;
			// Raw bytes plus the size reported for the image; LoadImage then decodes the bytes
			// into the texture.
			byte[] imageData = GameSpy.net.getImageBytes(reqIndex, out width, out height);
			
			// Falls back to the TextureTracker on the "_PlayerSelect" object when this object has
			// none.
			if (tt == null)
			    tt = (TextureTracker)GameObject.Find("_PlayerSelect").GetComponent(typeof(TextureTracker));
			    
			tmpTex = tt.newTexture2D(gameObject, width, height, false);
			tmpTex.LoadImage(imageData);
			// Slashes are removed and a suffix is added, so "pics/a.png" becomes
			// "picsa.png_RemoveMe".
			tmpTex.name = imagePath.Replace("/", "")+"_RemoveMe";
		}
	}
	
	/// <summary>
	/// Takes and empties the slot, so a download that never started yields null instead of the
	/// previous image.
	/// </summary>
	Texture2D getImage()
	{
		Texture2D tmpTexX = tmpTex;
		tmpTex = null;
		return tmpTexX;
	}


	// Call this right before dialog window is ticked
	IEnumerator getQuestImages(int inSceneID, int inActID)
	{
		// Downloads up to four images in a fixed order: NPC portrait, NPC text image, player
		// portrait, player text image. Each waits for the one before, and empty names are skipped.
		if (questData != null && inSceneID < questData.Count)
		{
			questData_s[] tmp = (questData_s[])questData[inSceneID];
			
			if (tmp != null && inActID < tmp.Length && !tmp[inActID].downloadedImages)
			{
				if (tmp[inActID].NPC.ixleniaImageName.Length > 0)
				{
					yield return StartCoroutine(getQuestTexture(tmp[inActID].NPC.ixleniaImageName));
					
					tmp[inActID].NPC.ixleniaImage = getImage();
					if (tmp[inActID].NPC.ixleniaImage != null)
					{
						tmp[inActID].NPC.ixleniaImage.name = tmp[inActID].NPC.ixleniaImageName.Replace("/", "")+"_RemoveMe";
					}
				}
				
				if (tmp[inActID].NPC.textImageName.Length > 0)
				{
					yield return StartCoroutine(getQuestTexture(tmp[inActID].NPC.textImageName));
					
					tmp[inActID].NPC.textImage = getImage();
					if (tmp[inActID].NPC.textImage != null)
					{
						tmp[inActID].NPC.textImage.name = tmp[inActID].NPC.textImageName.Replace("/", "")+"_RemoveMe";
					}
				}
				
				if (tmp[inActID].Player.ixleniaImageName.Length > 0)
				{
					yield return StartCoroutine(getQuestTexture(tmp[inActID].Player.ixleniaImageName));
					
					tmp[inActID].Player.ixleniaImage = getImage();
					if (tmp[inActID].Player.ixleniaImage != null)
					{
						tmp[inActID].Player.ixleniaImage.name = tmp[inActID].Player.ixleniaImageName.Replace("/", "")+"_RemoveMe";
					}
				}
				
				if (tmp[inActID].Player.textImageName.Length > 0)
				{
					yield return StartCoroutine(getQuestTexture(tmp[inActID].Player.textImageName));
					
					tmp[inActID].Player.textImage = getImage();
					if (tmp[inActID].Player.textImage != null)
					{
						tmp[inActID].Player.textImage.name = tmp[inActID].Player.textImageName.Replace("/", "")+"_RemoveMe";
					}
				}
				// From here on drawQuest draws this pair's images. removeTextures resets the flag.
				tmp[inActID].downloadedImages = true;
				
				questData[inSceneID] = tmp;
			}
		}
	}
	
	/// <summary>
	/// For each entry, moves r so one edge meets rPos, and a later entry overrides an earlier one
	/// on the same axis. With rPos (10,20,300,200) and r.width 50, RIGHT gives x = 250.
	/// </summary>
	void setAlignment(QUESTALIGN[] align, Rect rPos, ref Rect r)
	{
		for (int i = 0; i < align.Length; i++)
		{
			switch(align[i])
			{
				case QUESTALIGN.LEFT:
					r.x = rPos.x;
					break;
				case QUESTALIGN.RIGHT:
					r.x = rPos.width - r.width;
					break;
				case QUESTALIGN.TOP:
					r.y = rPos.y;
					break;
				case QUESTALIGN.BOTTOM:
					r.y = rPos.height - r.height;
					break;
			}
		}
	}
	
	/// <summary>
	/// Only LEFT and RIGHT change the anchor, and the last one wins; TOP and BOTTOM are ignored,
	/// and the default is MiddleLeft.
	/// </summary>
	TextAnchor setTextAlignment(QUESTALIGN[] align)
	{
		TextAnchor ret = TextAnchor.MiddleLeft;
		
		for (int i = 0; i < align.Length; i++)
		{
			switch(align[i])
			{
				case QUESTALIGN.LEFT:
					ret = TextAnchor.MiddleLeft;
					break;
				case QUESTALIGN.RIGHT:
					ret = TextAnchor.MiddleRight;
					break;
			}
		}
		return ret;
	}
	
	/// <summary>
	/// Frees the four textures through TextureTracker only for a downloaded pair, then clears both
	/// flags so drawQuest downloads again when the pair is shown next. The texture fields keep
	/// their references, but with downloadedImages false they are not drawn.
	/// </summary>
	public void removeTextures(int inSceneID, int inActID)
	{
		if (questData != null && inSceneID < questData.Count)
		{
			questData_s[] tmp = (questData_s[])questData[inSceneID];
			
			if (tmp != null && inActID < tmp.Length && tmp[inActID].downloadedImages)
			{
				if (tmp[inActID].NPC.ixleniaImage != null)
				{
					tt.removeTexture2D(tmp[inActID].NPC.ixleniaImage);
				}
				if (tmp[inActID].NPC.textImage != null)
				{
					tt.removeTexture2D(tmp[inActID].NPC.textImage);
				}
				if (tmp[inActID].Player.ixleniaImage != null)
				{
					tt.removeTexture2D(tmp[inActID].Player.ixleniaImage);
				}
				if (tmp[inActID].Player.textImage != null)
				{
					tt.removeTexture2D(tmp[inActID].Player.textImage);
				}
				tmp[inActID].started = false;
				tmp[inActID].downloadedImages = false;
			}
		}
	}
	
	/// <summary>
	/// Copies the act and scene from IxleniaSelect as zero-based values, so act 3 and scene 2 give
	/// gameAct 2 and gameScene 1. Outside demo story mode and tutorial, it adds the quest unless
	/// the dialog window says this pair was the last one added. If the data has not arrived,
	/// addQuest does nothing and setIt stays set for getQuest.
	/// </summary>
	public void setGameSceneAct()
	{
		if (ks == null)
		    Start();
		    
		if (ks == null)
			return;
			
		gameAct = ks.gameAct-1;
		gameScene = ks.gameScene-1;
		setIt = true;
		
		if (ks.webQuestIsDemoStoryMode == false &&
		    ks.isTutorial == false)
		{
			if (!kdw.isLastAdded(gameScene, gameAct))
			{
				addQuest();
			}
		}
	}
	
	/// <summary>
	/// Writes the NPC name and text, the player's reply and a separator line to the dialog window,
	/// then records the pair with AddTo so isLastAdded stops it being added twice.
	/// </summary>
	void addQuest()
	{
		if (questData != null && gameScene < questData.Count)
		{
			questData_s[] tmp = (questData_s[])questData[gameScene];
			
			if (tmp != null && gameAct < tmp.Length)
			{
				if (kdw && !kdw.isLastAdded(gameScene, gameAct))
				{
					setIt = false;
					
					if (!tmp[gameAct].NPC.nameReplaced)
					{
						tmp[gameAct].NPC.text = tmp[gameAct].NPC.text.Replace("IXLENIA", ks.getCurrentIxleniaName(0));
						tmp[gameAct].NPC.nameReplaced = true;
						
						questData[gameScene] = tmp;
					}
					
					kdw.addToMessage(tmp[gameAct].NPC.ixlenia + ":\n  " + tmp[gameAct].NPC.text);
					kdw.addToMessage("\nyou: " + tmp[gameAct].Player.text);
					kdw.addToMessage("--------------------------------------\n");
					kdw.AddTo(gameScene, gameAct);
				}
			}
		}
	}
	
	/// <summary>
	/// Draws the selected pair at fixed pixel positions and starts the image download the first
	/// time the pair is shown.
	/// </summary>
	public void drawQuest(Rect rPos, bool hasFocus)
	{
		if (inited == false)
			return;
		
		if (questData != null && gameScene < questData.Count)
		{
			questData_s[] tmp = (questData_s[])questData[gameScene];
			
			if (tmp != null && gameAct < tmp.Length)
			{
				// First get our textures and required data...
				if (tmp[gameAct].started == false && tmp[gameAct].downloadedImages == false)
				{
					tmp[gameAct].started = true;
					StartCoroutine(getQuestImages(gameScene, gameAct));
				}
		
				if (tmp[gameAct].downloadedImages == true)
				{
					// When both NPC images exist, each is capped to half of the 182x134 area
					// (91x67). The portrait goes at (88,92) and the text image at x = 179, y = 82.
					float pixX = 182; // spec.
					float pixY = 134;
					if (tmp[gameAct].NPC.ixleniaImage != null && tmp[gameAct].NPC.textImage != null)
					{
						Texture2D tmpTex = tmp[gameAct].NPC.ixleniaImage;
						Rect texPos = new Rect(88, 92, tmpTex.width, tmpTex.height);
						if (texPos.width > pixX * 0.5f)
						{
							texPos.width = pixX * 0.5f;
						}
						if (texPos.height > pixY * 0.5f)
						{
							texPos.height = pixY * 0.5f;
						}
						GUI.DrawTexture(texPos, tmpTex, ScaleMode.StretchToFill);
						
						tmpTex = tmp[gameAct].NPC.textImage;
						texPos = new Rect(88+pixX*0.5f, 82, tmpTex.width, tmpTex.height);
						if (texPos.width > pixX * 0.5f)
						{
							texPos.width = pixX * 0.5f;
						}
						if (texPos.height > pixY * 0.5f)
						{
							texPos.height = pixY * 0.5f;
						}
						GUI.DrawTexture(texPos, tmpTex, ScaleMode.StretchToFill);
					}
					else if (tmp[gameAct].NPC.ixleniaImage != null ||
							 tmp[gameAct].NPC.textImage != null)
					{
						// With only one NPC image, the portrait is preferred. It is capped to the
						// full area, and a narrower image is shifted right: a width of 100 gives x
						// = 88 + 91 - 40 = 139.
						Texture2D tmpTex = tmp[gameAct].NPC.textImage;
						
						if (tmp[gameAct].NPC.ixleniaImage != null)
							tmpTex = tmp[gameAct].NPC.ixleniaImage;
							
						Rect texPos = new Rect(88, 82, tmpTex.width, tmpTex.height);
						
						if (texPos.width > pixX)
							texPos.width = pixX;
						else
							texPos.x = 88 + (pixX * 0.5f - tmpTex.width*0.4f);
							
						if (texPos.height > pixY)
							texPos.height = pixY;
							
						GUI.DrawTexture(texPos, tmpTex, ScaleMode.StretchToFill);
					}
				}
				
				
				if (tmp[gameAct].NPC.text != null &&
					tmp[gameAct].NPC.text.Length > 0)
				{
					gs.font = mo.getFont(0);
					gs.normal.textColor = Color.white;
					gs.alignment = TextAnchor.MiddleCenter;
						
					// The title is drawn centred in a fixed box. The text then uses its own
					// alignment inside a 262x150 scroll area, and scrollPos1 is shared by all
					// pairs.
					Rect trTitle = new Rect(98, 204, 242, 30);
					GUI.Label(trTitle, tmp[gameAct].NPC.title, gs);
						
					if (tmp[gameAct].NPC.textAlign != null &&
						tmp[gameAct].NPC.textAlign.Length > 0)
						gs.alignment = setTextAlignment(tmp[gameAct].NPC.textAlign);
						
					// Does the same once-only name swap as addQuest, for pairs shown without going
					// through addQuest.
					if (tmp[gameAct].NPC.nameReplaced == false)
					{
						tmp[gameAct].NPC.text = tmp[gameAct].NPC.text.Replace("IXLENIA", ks.getCurrentIxleniaName(0));
						tmp[gameAct].NPC.nameReplaced = true;
						
						questData[gameScene] = tmp;
					}
						
					Rect rt = new Rect(108, 234, 262, 150);
					
					GUILayout.BeginArea(rt);
		            scrollPos1 = GUILayout.BeginScrollView(scrollPos1);
		            GUILayout.Label(tmp[gameAct].NPC.text, gs);
		            GUILayout.EndScrollView();
		            GUILayout.EndArea();
				}
			}
		}
	}
	
	/// <summary>
	/// Moves back one act and frees the current pair's textures. At act 0 it jumps to the last act
	/// of the previous scene without freeing anything, and at scene 0, act 0 it does nothing.
	/// </summary>
	public void doPrev()
	{
		if (gameAct > 0)
		{
			removeTextures(gameScene, gameAct);
			gameAct--;
		}
		else if (gameScene > 0 && gameAct == 0)
		{
			gameScene--;
			questData_s[] tmp = (questData_s[])questData[gameScene];
			gameAct = tmp.Length-1;
		}
	}

	/// <summary>
	/// Limits come from IxleniaSelect's one-based values. With ks.gameScene 3 and ks.gameAct 2,
	/// (0,1) moves to (1,0), and (2,1) stays where it is. A scene at or past ks.gameScene wraps to
	/// (0,0).
	/// </summary>
	public void doNext()
	{
		if (gameAct < ks.gameAct-1)
		{
			removeTextures(gameScene, gameAct);
			gameAct++;
		}
		else if (gameScene >= ks.gameScene)
		{
			gameScene = 0;
			gameAct = 0;
		}
		else if (gameScene < ks.gameScene-1)
		{
			removeTextures(gameScene, gameAct);
			gameScene++;
			gameAct = 0;
		}
	}
}
