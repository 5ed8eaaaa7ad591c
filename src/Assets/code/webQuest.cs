/*
 * Downloads quest dialogue pages through the shared request helper, parses their HTML tables into
 * NPC/player dialogue pairs grouped by scene, fetches each act's images on demand and draws the
 * current act with Unity's immediate-mode GUI. getIndex finds the index row whose first cell
 * matches the scene name and runs getQuest on that row's URL. getQuest splits the page into
 * tables, and populateRow turns each table into one httpQuest.questData_s[] appended to questData.
 * questData is indexed by gameScene and then by gameAct. drawQuest starts getQuestImages for the
 * act it shows; textures pass through the tmpTex slot, and reCalcIt tells checkRecalc to call
 * calcRect before images are drawn. close copies each viewed act's dialogue into kdw once, and
 * removeTextures hands textures back through tt.
 */
using UnityEngine;
using System.Collections;

public partial class webQuest : MonoBehaviour {
		/// <summary>
		/// Gates drawQuest. It is set by setQuestData, or once getIndex has found the scene and its
		/// quest page has been processed; OnApplicationQuit clears it.
		/// </summary>
		private bool inited = false;
		/// <summary>
		/// gs styles the NPC text box; buttonGS and boxGS style the player reply as a button when
		/// focused or a box otherwise. Their alignment is changed from frame to frame and persists
		/// between calls.
		/// </summary>
		private GUIStyle gs;
		private GUIStyle buttonGS;
		private GUIStyle boxGS;
		/// <summary>
		/// Relative path passed to the request helper by getIndex. Its table maps a scene name in
		/// column 0 to a quest URL in column 1.
		/// </summary>
		private string index_url = "tutorial_index.php";
		/// <summary>
		/// Only read for gameAct, gameScene, webQuestIsDemoStoryMode and isTutorial;
		/// setGameSceneAct calls Init(false) while it is null, and OnDisable nulls it.
		/// </summary>
		private IxleniaSelect ks = null;
		private MouseOver3D mo = null;
		private IxleniaDialogWindow kdw = null;
		/// <summary>
		/// Looked up on "_PlayerSelect" the first time getQuestTexture needs it; creates textures
		/// with newTexture2D and releases them with removeTexture2D.
		/// </summary>
		private TextureTracker tt;
		/// <summary>
		/// Where NPC text is drawn; addAlignment moves its x or y so the text clears an aligned
		/// image.
		/// </summary>
		private Rect textRect;
		/// <summary>
		/// One entry per successfully parsed table, each an httpQuest.questData_s[] whose elements
		/// are acts; gameScene indexes the list and gameAct the array.
		/// </summary>
		private ArrayList questData = null;
		private void Start()
		{
				this.Init(false);
		}
		/// <summary>
		/// Returns the trimmed text between the "IXLENIASTART" and "IXLENIAEND" markers; 12 is the
		/// start marker's length. Example: "xx IXLENIASTART hello IXLENIAEND" gives posStart 3, the
		/// trimmed rest "hello IXLENIAEND", posEnd 6 and the result "hello".
		/// </summary>
		private string getContent(string inData)
		{

				string tmpStr = "";
				int posStart = 0;
				int posEnd = 0;
				int length = 0;

				posStart = inData.IndexOf("IXLENIASTART");
				tmpStr = inData.Substring(posStart+12);
				tmpStr = tmpStr.Trim();
				posEnd = tmpStr.IndexOf("IXLENIAEND");
				length = posEnd;
				tmpStr = tmpStr.Substring(0,length);
				tmpStr = tmpStr.TrimEnd();
				return tmpStr;

		}
		/// <summary>
		/// Skips past the first "&lt;/tr&gt;" (5 characters), which drops the header row, and
		/// returns the rest up to the next "&lt;/table&gt;". Example:
		/// "&lt;table&gt;&lt;tr&gt;&lt;th&gt;a&lt;/th&gt;&lt;/tr&gt;&lt;tr&gt;&lt;td&gt;1&lt;/td&gt;&lt;/tr&gt;&lt;/table&gt;"
		/// yields "&lt;tr&gt;&lt;td&gt;1&lt;/td&gt;&lt;/tr&gt;".
		/// </summary>
		private string getTableData(string inData)
		{
				string tmpStr = null;
				int posStart = 0;
				posStart = inData.IndexOf("</tr>");
				tmpStr = inData.Substring(posStart+5);
				tmpStr = tmpStr.Trim();

				posStart = tmpStr.IndexOf("</table>");
				tmpStr = tmpStr.Substring(0,posStart);
				return tmpStr.TrimEnd();
		}
		/// <summary>
		/// Repeatedly cuts the leading "&lt;tr&gt;…&lt;/tr&gt;" off the text, keeping its trimmed
		/// inner part, until nothing remains. Example:
		/// "&lt;tr&gt;A&lt;/tr&gt;&lt;tr&gt;B&lt;/tr&gt;" gives posStart 0 and posEnd 5, so
		/// Substring(4,1) is "A"; the remainder "&lt;tr&gt;B&lt;/tr&gt;" then yields "B", for
		/// ["A","B"].
		/// </summary>
		private string[] parseRows(string inData)
		{
				string tmpStr = inData;
				string[] rowsToReturn = null;
				ArrayList arr = new ArrayList();

				// The 10000 cap bounds the loop if the remainder never becomes empty.
				for (int i = 0; i < 10000; i++)
				{
						// get start/end postions
						int posStart = tmpStr.IndexOf("<tr>");
						int posEnd = tmpStr.IndexOf("</tr>");
						// pull data out
						string result = tmpStr.Substring(posStart+4,posEnd - 4);
						// remove data we are currently looking at
						tmpStr =  tmpStr.Substring(posEnd+5);
						// triming is always fun
						tmpStr = tmpStr.Trim();
						tmpStr = tmpStr.TrimEnd();
						result = result.Trim();
						result = result.TrimEnd();
						arr.Add(result);

						// see if we are done.  
						if (tmpStr.Length == 0)
								break;

				}
				// Copies the untyped list into the string[] that callers index.
				rowsToReturn = new string[arr.Count];
				for (int i = 0; i < arr.Count; i++)
				{
						rowsToReturn[i] = (string)arr[i];
				}
				arr.Clear();
				return rowsToReturn;
		}
		/// <summary>
		/// Same walk as parseRows, but over "&lt;td" and "&lt;/td&gt;". Attributes stay in the cell
		/// text: "&lt;td align=left&gt;x&lt;/td&gt;" has posEnd 16, so Substring(4,12) gives
		/// "align=left&gt;x", which getTextInfo later splits at "&gt;".
		/// </summary>
		private string[] parseColums(string inData)
		{
				string tmpStr = inData;
				string[] colToReturn = null;
				ArrayList arr = new ArrayList();

				for (int i = 0; i < 10000; i++)
				{
						// get start/end postions
						int posStart = tmpStr.IndexOf("<td");
						int posEnd = tmpStr.IndexOf("</td>");
						// pull data out
						string result = tmpStr.Substring(posStart+4,posEnd - 4);
						// remove data we are currently looking at
						tmpStr =  tmpStr.Substring(posEnd+5);
								// triming is always fun
								tmpStr = tmpStr.Trim();
								tmpStr = tmpStr.TrimEnd();
								result = result.Trim();
								result = result.TrimEnd();
								arr.Add(result);

								// see if we are done.  
								if (tmpStr.Length == 0)
										break;

						}
						colToReturn = new string[arr.Count];
						for (int i = 0; i < arr.Count; i++)
						{
								colToReturn[i] = (string)arr[i];
						}
						arr.Clear();
						return colToReturn;
				}

				/// <summary>
				/// Replaces the downloaded data with a supplied list and marks the component ready
				/// to draw. Each element must be an httpQuest.questData_s[], because every reader
				/// casts it that way.
				/// </summary>
				public void setQuestData(ArrayList inData)
				{
						questData = inData;
						inited = true;
				}
		/// <summary>
		/// Expects lowercased, quote-free attribute text. It records at most one horizontal value
		/// (left is checked before right) and one vertical value (top before bottom), in that
		/// order, so "valign=top align=right" gives [RIGHT, TOP]. Returns null, not an empty array,
		/// when nothing matches.
		/// </summary>
		private httpQuest.QUESTALIGN[] getAlignment(string tmpStr)
		{
				httpQuest.QUESTALIGN[] align = null;
				ArrayList tmpalign = new ArrayList();

				if (tmpStr.IndexOf("align=left") > -1)
				{
						tmpalign.Add(httpQuest.QUESTALIGN.LEFT);
				}
				else if (tmpStr.IndexOf("align=right") > -1)
				{
						tmpalign.Add(httpQuest.QUESTALIGN.RIGHT);
				}
				if (tmpStr.IndexOf("valign=top") > -1)
				{
						tmpalign.Add(httpQuest.QUESTALIGN.TOP);
				}
				else if (tmpStr.IndexOf("valign=bottom") > -1)
				{
						tmpalign.Add(httpQuest.QUESTALIGN.BOTTOM);
				}
				if (tmpalign.Count > 0)
				{
						align = new httpQuest.QUESTALIGN[tmpalign.Count];
						for (int j = 0; j < tmpalign.Count; j++)
						{
								align[j] = (httpQuest.QUESTALIGN)tmpalign[j];
						}
				}
				tmpalign.Clear();
				return align;
		}
		/// <summary>
		/// For a cell like align="left" src="img/a.png"&gt;, alignment comes from a lowercased,
		/// quote-stripped copy. The name is taken after "src=" in the original cell, with quotes,
		/// "&gt;" and spaces removed, giving "img/a.png". An empty cell returns at once and leaves
		/// the alignment null.
		/// </summary>
		private void getTextImageInfo(ref httpQuest.questDetail_s data)
		{
				// make sure there is a reason to be here
				if (data.textImageName.Length == 0)
						return;

				// get rid of quotes and lowercase 
				string tmpStr = data.textImageName;
				tmpStr = tmpStr.Replace("\"","");
				tmpStr = tmpStr.ToLower();
				// get the alignment
				data.textImageAlign = this.getAlignment(tmpStr);
				// get the name alone
				int posStart = data.textImageName.IndexOf("src=");
				tmpStr = data.textImageName.Substring(posStart+4);
				tmpStr = tmpStr.Replace("\"","");
				tmpStr = tmpStr.Replace(">","");
				tmpStr = tmpStr.Replace(" ","");
				data.textImageName = tmpStr;
		}
		/// <summary>
		/// Same extraction as getTextImageInfo, applied to the speaker image column.
		/// </summary>
		private void getIxleniaImageInfo(ref httpQuest.questDetail_s data)
		{
				// make sure there is a reason to be here
				if (data.ixleniaImageName.Length == 0)
						return;

				// get rid of quotes and lowercase  
				string tmpStr = data.ixleniaImageName;
				tmpStr = tmpStr.Replace("\"","");
				tmpStr = tmpStr.ToLower();
				data.ixleniaImageAlign = this.getAlignment(tmpStr);

				int posStart = 0;
				posStart = data.ixleniaImageName.IndexOf("src=");
				tmpStr = data.ixleniaImageName.Substring(posStart+4);
				tmpStr = tmpStr.Replace("\"","");
				tmpStr = tmpStr.Replace(">","");
				tmpStr = tmpStr.Replace(" ","");
				data.ixleniaImageName = tmpStr;
		}
		/// <summary>
		/// Reads alignment from the whole cell. If a "&gt;" is present, everything up to it is
		/// treated as tag attributes and dropped, raw line breaks are removed and "&lt;br&gt;"
		/// becomes "\n". Example: "align=right&gt;Hi&lt;br&gt;there" becomes "Hi\nthere" with
		/// textAlign [RIGHT]. Text without "&gt;" is kept unchanged.
		/// </summary>
		private void getTextInfo(ref httpQuest.questDetail_s data)
		{
				// get rid of quotes and lowercase  
				string tmpStr = data.text;
				tmpStr = tmpStr.Replace("\"","");
				tmpStr = tmpStr.ToLower();
				// set alignment info if there is any
				data.textAlign = this.getAlignment(tmpStr);
				// if there is some text flash formatting in there.. gets rid of it.
				int posEnd = data.text.IndexOf(">");

				if (posEnd > -1)
				{
						// get rid of all formatting 
						tmpStr = data.text.Substring(posEnd+1);
						// take out carriage returns
						tmpStr = tmpStr.Replace("\n","");
						// take out return carraiges
						tmpStr = tmpStr.Replace("\r","");
						// replace <br> with new line
						tmpStr = tmpStr.Replace("<br>","\n");
						data.text = tmpStr;
				}

		}
		/// <summary>
		/// Turns one table into acts. Each row with at least six cells becomes a questDetail_s: id,
		/// speaker, image cell, text, text-image cell and XP, with id and XP parsed as integers.
		/// Rows whose speaker is "player" in any case go to tmpPlayer and the rest to tmpNPC; rows
		/// with fewer cells are skipped.
		/// </summary>
		private void populateRow(string inStr)
		{
				if (questData == null)
				{
						questData = new ArrayList();
				}
				ArrayList tmpNPC = new ArrayList();
				ArrayList tmpPlayer = new ArrayList(); 
				string[] retRows = this.parseRows(inStr);


				// loop over the rows 
				for (int i=0;i<retRows.Length;i++)
				{
						string[] cols = this.parseColums(retRows[i]);
						if (cols != null)
						{
								if (cols.Length > 5)
								{
										httpQuest.questDetail_s data = new httpQuest.questDetail_s();
										bool isPlayer = false;
										// this ixlenia info
										data.id = System.Int32.Parse(cols[0]);
										data.ixlenia = cols[1];
										// Only this speaker name marks the player side; any other
										// name counts as NPC.
										if (data.ixlenia.ToLower().Equals("player"))
										{
												isPlayer = true;
										}
										data.ixleniaImageName = cols[2];
										// Fields not taken from a cell start as null, because
										// drawQuest, drawImage and removeTextures test them for
										// null.
										data.ixleniaImageAlign = null;
										data.ixleniaImage = null;
										data.title = null;
										data.titleAlign = null;
										data.text = cols[3];
										data.nameReplaced = false;
										data.textAlign = null;
										data.textImageName = cols[4];
										data.textImageAlign = null;
										data.textImage = null; 
										data.XP =  System.Int32.Parse(cols[5]);

										// Each helper computes alignment from the raw cell before
										// overwriting that field with its cleaned value.
										getIxleniaImageInfo(ref data);
										getTextInfo(ref data);
										getTextImageInfo(ref data);
										if (isPlayer)
										{
												tmpPlayer.Add(data);
										}
										else
										{
												tmpNPC.Add(data);
										}
								}
						}
				}
				// The two lists are paired by position, not by row adjacency: rows NPC, NPC,
				// Player, Player give act 0 = first NPC + first Player. A table with no player
				// rows or unequal counts adds nothing to questData.
				if (tmpPlayer.Count > 0 && tmpPlayer.Count == tmpNPC.Count)
				{
						httpQuest.questData_s[] data = new httpQuest.questData_s[tmpNPC.Count];
						for (int i = 0;i<tmpNPC.Count;i++)
						{
								data[i].NPC = (httpQuest.questDetail_s)tmpNPC[i];
								data[i].Player = (httpQuest.questDetail_s)tmpPlayer[i];
								data[i].downloadedImages = false;
								data[i].started = false;
						}
						questData.Add(data);
				}
				tmpNPC.Clear();
				tmpPlayer.Clear();
		}
		/// <summary>
		/// Logs every act's NPC and player fields separated by "|", adding alignment values and
		/// texture names when present.
		/// </summary>
		private void printQuestData()
		{
				if (questData != null && questData.Count > 0)
				{
						for (int qCtr = 0;qCtr < questData.Count; qCtr++)
						{
								httpQuest.questData_s[] tmpQd = (httpQuest.questData_s[])questData[qCtr];
								if (tmpQd != null && tmpQd.Length > 0)
								{
										for (int qdCtr = 0;qdCtr < tmpQd.Length; qdCtr++)
										{
												string tmpDebug = "";
												if (tmpQd[qdCtr].NPC.ixleniaImageAlign != null) {
														tmpDebug = "|";
														for (int attrCtr = 0;attrCtr < tmpQd[qdCtr].NPC.ixleniaImageAlign.Length;attrCtr++) {
																tmpDebug += " " + tmpQd[qdCtr].NPC.ixleniaImageAlign [attrCtr].ToString ();
														}
												}
												if (tmpQd [qdCtr].NPC.ixleniaImage != null) {
														tmpDebug += "| kimg: " + tmpQd [qdCtr].NPC.ixleniaImage.name;
												}
												if (tmpQd[qdCtr].NPC.textAlign != null)
												{
														tmpDebug += "| text: ";
														for (int attrCtr = 0;attrCtr < tmpQd[qdCtr].NPC.textAlign.Length;attrCtr++)
														{
																tmpDebug +=  " " + tmpQd[qdCtr].NPC.textAlign[attrCtr].ToString();
														}
												}
												if (tmpQd[qdCtr].NPC.textImageAlign != null) {
														tmpDebug += "|";
														for (int attrCtr = 0;attrCtr < tmpQd[qdCtr].NPC.textImageAlign.Length;attrCtr++) {
																tmpDebug += " " + tmpQd[qdCtr].NPC.textImageAlign [attrCtr].ToString ();
														}
												}
												
												if (tmpQd [qdCtr].NPC.textImage != null) {
														tmpDebug += "| timg: " + tmpQd [qdCtr].NPC.textImage.name;
												}
												
												Debug.Log("NPC: " + tmpQd[qdCtr].NPC.id + "|" + tmpQd[qdCtr].NPC.ixlenia + "|" + tmpQd[qdCtr].NPC.ixleniaImageName + "|" + tmpQd[qdCtr].NPC.text + "|" + tmpQd[qdCtr].NPC.textImageName + "|" + tmpQd[qdCtr].NPC.XP + tmpDebug);
												tmpDebug = "";
												if (tmpQd[qdCtr].Player.ixleniaImageAlign != null) {
														tmpDebug = "|";
														for (int attrCtr = 0;attrCtr < tmpQd[qdCtr].Player.ixleniaImageAlign.Length;attrCtr++) {
																tmpDebug += " " + tmpQd[qdCtr].Player.ixleniaImageAlign [attrCtr].ToString ();
														}
												}
												if (tmpQd [qdCtr].Player.ixleniaImage != null) {
														tmpDebug += "| kimg: " + tmpQd [qdCtr].Player.ixleniaImage.name;
												}
												if (tmpQd[qdCtr].Player.textAlign != null)
												{
														tmpDebug += "| text: ";
														for (int attrCtr = 0;attrCtr < tmpQd[qdCtr].Player.textAlign.Length;attrCtr++)
														{
																tmpDebug +=  " " + tmpQd[qdCtr].Player.textAlign[attrCtr].ToString();
														}
												}
												if (tmpQd[qdCtr].Player.textImageAlign != null) {
														tmpDebug += "|";
														for (int attrCtr = 0;attrCtr < tmpQd[qdCtr].Player.textImageAlign.Length;attrCtr++) {
																tmpDebug += " " + tmpQd [qdCtr].Player.textImageAlign [attrCtr].ToString ();
														}
												}
												
												if (tmpQd [qdCtr].Player.textImage != null) {
														tmpDebug += "| timg: " + tmpQd [qdCtr].Player.textImage.name;
												}
												
												Debug.Log("Player: " + tmpQd[qdCtr].Player.id + "|" + tmpQd[qdCtr].Player.ixlenia + "|" + tmpQd[qdCtr].Player.ixleniaImageName + "|" + tmpQd[qdCtr].Player.text + "|" + tmpQd[qdCtr].Player.textImageName + "|" + tmpQd[qdCtr].Player.XP + tmpDebug);
										}
								}
						}
				}
		}
		/// <summary>
		/// Runs Init(true) each time the component is enabled, while Start uses Init(false).
		/// </summary>
		private void OnEnable()
		{
				this.Init(true);
		}
		/// <summary>
		/// Passes every act to removeTextures, which releases finished downloads and resets their
		/// flags so they are fetched again when next shown. Dropping ks makes the next
		/// setGameSceneAct call Init again.
		/// </summary>
		private void OnDisable()
		{
				if (questData != null && questData.Count > 0)
				{
						for (int qCtr = 0;qCtr < questData.Count; qCtr++)
						{
								httpQuest.questData_s[] tmpQd = (httpQuest.questData_s[])questData[qCtr];
								if (tmpQd != null && tmpQd.Length > 0)
								{
										for (int qdCtr = 0;qdCtr < tmpQd.Length; qdCtr++)
										{
												this.removeTextures(qCtr,qdCtr);
										}
								}

						}
				}
				this.ks = null;
		}

		/// <summary>
		/// Releases textures, then empties questData and clears inited, so drawQuest draws nothing
		/// afterwards.
		/// </summary>
		void OnApplicationQuit() 
		{
				this.OnDisable();
				// deallocate stuff
				if (this.questData != null)
				{
						this.questData.Clear();
				}
				this.questData = null;
				this.inited = false;
		}
		/// <summary>
		/// Hand-off slot: getQuestTexture stores the new texture here and getImage takes it out.
		/// </summary>
		private Texture2D tmpTex = null;
		/// <summary>
		/// Set when an act's images arrive; checkRecalc consumes it, and drawQuest holds back
		/// images while it is set.
		/// </summary>
		private bool reCalcIt = false;
		/// <summary>
		/// Time before which drawQuest holds back images; checkRecalc sets it 0.1 s ahead.
		/// </summary>
		private float drawImages = 0f;
		/// <summary>
		/// Requests the quest page and polls every 0.2 s until it completes, then handles it one
		/// table at a time. Each pass gives the current table's body to populateRow and cuts data
		/// so that it starts at the next "&lt;table". The loop stops when no table remains, the
		/// text is empty or 10000 passes are reached. A request index of -1 does nothing.
		/// </summary>
		private IEnumerator getQuest(string inUrl)
		{
				int requestIndex;
				requestIndex = GameSpy.net.getQuest(inUrl);
				if (requestIndex > -1)
				{
						while(!GameSpy.net.IsComplete(requestIndex))
						{
								// wait for url to return and process things
								yield return new WaitForSeconds(0.2f);
						}

						string data = GameSpy.net.getData(requestIndex);
						
						// process the quest document. 
						// walk over the document and get what rows we know are in the 
						// document.  This will remove each table as it is processed
						// and loop to process the next.
						
						string tmpData = null;
						for (int i =0; i < 10000; i++)
						{
								tmpData = this.getTableData(data);	
								if (tmpData == null || tmpData.Length == 0)
								{
										break;
								}
								this.populateRow(tmpData);
								// 8 is the length of "</table>". Jumping to "<table" means the
								// next getTableData starts at that table's header row, which it
								// skips.
								int tmpPos = data.IndexOf("</table>");
								if (tmpPos > -1)
								{
										data = data.Substring(tmpPos+8);
										tmpPos = data.IndexOf("<table");
										if (tmpPos == -1)
										{
												break;
										}
										data = data.Substring(tmpPos);
										data = data.Trim();
										data = data.TrimEnd();
										if (data == null || data.Length == 0)
										{
												break;
										}
								}
						}
				}

		}
		/// <summary>
		/// Uses the loaded scene's name, or "forest_tutorial" in the editor. It fetches the index
		/// and compares column 0 case-insensitively on rows with at least two cells, stopping at
		/// the first match. If no row matches, inited stays false and drawQuest shows nothing.
		/// </summary>
		private IEnumerator getIndex()
		{

				string tmpScene = Application.loadedLevelName;
				if (Application.isEditor)
				{
					tmpScene = "forest_tutorial";
				}
				int requestIndex;
				requestIndex = GameSpy.net.getQuest(this.index_url);
				if (requestIndex > -1)
				{
						while(!GameSpy.net.IsComplete(requestIndex))
						{
								// wait for url to return and process things
								yield return new WaitForSeconds(0.2f);
						}
						
						string data = GameSpy.net.getData(requestIndex);
						// to start off - each url needs the table data section of the doc
						string tmpData = this.getTableData(data);
						// each url then needs to be split up into rows
						string[] tmpRows = this.parseRows(tmpData);
						string[] tmpCol = null;
						bool foundScene = false;
						for (int i = 0; i < tmpRows.Length; i++)
						{
								tmpCol = null;
								tmpCol = this.parseColums(tmpRows[i]);
								if (tmpCol != null && tmpCol.Length > 1)
								{
										if (tmpScene.ToLower().Equals(tmpCol[0].ToLower()))
										{
												foundScene = true;
												break;
										}
								}

						}
						if (foundScene)
						{
								// Waiting on the nested coroutine makes inited become true only
								// after getQuest has filled questData.
								yield return this.StartCoroutine(this.getQuest(tmpCol[1]));
								this.inited = true;
						}

				}

		}
		/// <summary>
		/// Polls the image request, takes its bytes and size, and creates a texture through tt
		/// owned by this game object. LoadImage decodes the bytes into it. The name drops slashes
		/// and appends "_RemoveMe", so "img/a.png" becomes "imga.png_RemoveMe". On a -1 request
		/// index tmpTex is left unchanged.
		/// </summary>
		private IEnumerator getQuestTexture(string imagePath)
		{
				int index;
				index = GameSpy.net.getQuest(imagePath);
				if (index > -1)
				{

						while(!GameSpy.net.IsComplete(index))
						{
								yield return new WaitForSeconds(0.2f);
						}
						int ih; int iw;
						byte[] tmpbytes = GameSpy.net.getImageBytes(index, out iw, out ih);
						if (this.tt == null) 
						{
							
								this.tt = (TextureTracker)GameObject.Find ("_PlayerSelect").GetComponent (typeof(TextureTracker));
						}
						 
						tmpTex = tt.newTexture2D(this.gameObject, iw, ih, false);
						tmpTex.LoadImage (tmpbytes);
						tmpTex.name = imagePath.Replace("/","") + "_RemoveMe";

				}


		}
		/// <summary>
		/// Clears the slot as it returns it, so a later download that sets nothing yields null
		/// instead of this texture again.
		/// </summary>
		private Texture2D getImage()
		{
				Texture2D tmpImg = tmpTex;
				tmpTex = null;
				return tmpImg;
		}
		/// <summary>
		/// For a valid scene and act whose images are not yet downloaded, fetches up to four images
		/// one after another: NPC portrait, NPC text image, player portrait and player text image,
		/// skipping empty names. It then marks the act downloaded and sets reCalcIt. drawQuest
		/// draws only the two NPC images.
		/// </summary>
		private IEnumerator getQuestImages(int inSceneID, int inActID)
		{
				if (questData != null)
				{
						if (inSceneID < questData.Count)
						{
								httpQuest.questData_s[] tmpQd = (httpQuest.questData_s[])questData[inSceneID];
								if (inActID < tmpQd.Length && !tmpQd[inActID].downloadedImages)
								{

										if (tmpQd[inActID].NPC.ixleniaImageName.Length > 0)
										{
												yield return this.StartCoroutine(this.getQuestTexture(tmpQd[inActID].NPC.ixleniaImageName));
												tmpQd[inActID].NPC.ixleniaImage = this.getImage();
												if (tmpQd[inActID].NPC.ixleniaImage != null)
												{
														tmpQd[inActID].NPC.ixleniaImage.name = tmpQd[inActID].NPC.ixleniaImageName.Replace("/","") + "_RemoveMe";        
												}
										}
										if (tmpQd[inActID].NPC.textImageName.Length > 0)
										{
												yield return this.StartCoroutine(this.getQuestTexture(tmpQd[inActID].NPC.textImageName));
												tmpQd[inActID].NPC.textImage = this.getImage();
												if (tmpQd[inActID].NPC.textImage != null)
												{
														tmpQd[inActID].NPC.textImage.name = tmpQd[inActID].NPC.textImageName.Replace("/","") + "_RemoveMe";
												}
										}
										if (tmpQd[inActID].Player.ixleniaImageName.Length > 0)
										{
												yield return this.StartCoroutine(this.getQuestTexture(tmpQd[inActID].Player.ixleniaImageName));
												tmpQd[inActID].Player.ixleniaImage = this.getImage();
												if (tmpQd[inActID].Player.ixleniaImage != null)
												{
														tmpQd[inActID].Player.ixleniaImage.name = tmpQd[inActID].Player.ixleniaImageName.Replace("/","") + "_RemoveMe";        
												}
										}
										if (tmpQd[inActID].Player.textImageName.Length > 0)
										{
												yield return this.StartCoroutine(this.getQuestTexture(tmpQd[inActID].Player.textImageName));
												tmpQd[inActID].Player.textImage = this.getImage();
												if (tmpQd[inActID].Player.textImage != null)
												{
														tmpQd[inActID].Player.textImage.name = tmpQd[inActID].Player.textImageName.Replace("/","") + "_RemoveMe";
												}
										}
										tmpQd[inActID].downloadedImages = true;
										// Writes the act array back into its questData slot.
										this.questData[inSceneID] = tmpQd;
										this.reCalcIt = true;
										
								}
						}
				}
		}
		/// <summary>
		/// Runs calcRect once after new images arrive, then holds image drawing back for 0.1 s
		/// through drawImages.
		/// </summary>
		public void checkRecalc()
		{
				if (this.reCalcIt)
				{
						this.calcRect();	
						reCalcIt = false;
						drawImages = Time.time + 0.1f;
				}

		}
		/// <summary>
		/// Overrides a centred rectangle's position. LEFT sets x to the container x, RIGHT to
		/// container width minus own width, TOP sets y to the container y, and BOTTOM to container
		/// height minus own height. Example: container (7,7,488,…) and a 100-wide image give x 7
		/// for LEFT and 388 for RIGHT.
		/// </summary>
		private void setAlignment(httpQuest.QUESTALIGN[] align, Rect rPos, ref Rect r)
		{
				for (int i = 0; i < align.Length; i++)
				{
						switch(align[i])
						{
						case httpQuest.QUESTALIGN.LEFT:
								r.x = rPos.x;
								break;
						case httpQuest.QUESTALIGN.RIGHT:
								r.x = rPos.width - r.width;
								break;
						case httpQuest.QUESTALIGN.TOP:
								r.y = rPos.y;
								break;
						case httpQuest.QUESTALIGN.BOTTOM:
								r.y = rPos.height - r.height;
								break;
						default:
								break;
						}
				}
		}

		/// <summary>
		/// Only horizontal entries matter and the last one wins; text stays vertically centred.
		/// With no horizontal entry the result is MiddleLeft.
		/// </summary>
		private TextAnchor setTextAlignment(httpQuest.QUESTALIGN[] align)
		{
				TextAnchor tmpAlign = TextAnchor.MiddleLeft;
				for (int i = 0; i < align.Length; i++)
				{
						switch(align[i])
						{
						case httpQuest.QUESTALIGN.LEFT:
								tmpAlign = TextAnchor.MiddleLeft;
								break;
						case httpQuest.QUESTALIGN.RIGHT:
								tmpAlign = TextAnchor.MiddleRight;
								break;
						default:
								break;
						}
				}
				return tmpAlign;
		}
		/// <summary>
		/// Acts still downloading (started but not downloadedImages) are left alone. Finished acts
		/// have each non-null texture handed to tt and both flags cleared, so drawQuest starts a
		/// fresh download when the act is shown again.
		/// </summary>
		public void removeTextures(int inSceneID, int inActID)
		{
				if (questData != null)
				{
						if (inSceneID < questData.Count)
						{
								httpQuest.questData_s[] qp = (httpQuest.questData_s[])questData[inSceneID];
								if (qp != null && inActID < qp.Length)
								{
										if (qp[inActID].downloadedImages)
										{
												if (qp[inActID].NPC.ixleniaImage != null) {
														tt.removeTexture2D (qp [inActID].NPC.ixleniaImage);
												}
												if (qp[inActID].NPC.textImage != null) {
														tt.removeTexture2D (qp [inActID].NPC.textImage);
												}
												
												if (qp[inActID].Player.ixleniaImage != null) {
														tt.removeTexture2D (qp [inActID].Player.ixleniaImage);
												}
												if (qp[inActID].Player.textImage != null) {
														tt.removeTexture2D (qp [inActID].Player.textImage);
												}
												qp[inActID].started = false;
												qp[inActID].downloadedImages = false;
									 	}
								}
						}
				}
		}
		/// <summary>
		/// Centres the image in rPos by its pixel size before applying alignment. Example: rPos
		/// 488×378 and an image 100×50 give x = 244 − 50 = 194 and y = 189 − 25 = 164.
		/// </summary>
		private void drawImage(Rect rPos, Texture2D img, httpQuest.QUESTALIGN[] align)
		{
				if (img == null)
						return;

				Rect imgRect = new Rect(0,0,0,0);
				imgRect.width = img.width;
				imgRect.height = img.height;

				imgRect.x = rPos.width * 0.5f - imgRect.width * 0.5f;
				imgRect.y = rPos.height * 0.5f - imgRect.height * 0.5f;
				if (align != null)
				{
						this.setAlignment(align, rPos, ref imgRect);
				}
				GUI.DrawTexture(imgRect, img);
		}
		/// <summary>
		/// The shared gs alignment changes only when an alignment is given; otherwise the value
		/// left by an earlier call is used.
		/// </summary>
		private void drawText(Rect tr, string text, httpQuest.QUESTALIGN[] align)
		{ 
				if (text == null || text.Length == 0)
						return;

				if (align != null && align.Length  > 0)
				{

						gs.alignment =  this.setTextAlignment(align);

				} 
				GUI.Box(tr, text, gs);
		}
		private Rect buttonRect;
		/// <summary>
		/// Sets the reply button's rectangle; addAlignment and drawQuest later adjust its x and y.
		/// </summary>
		public void setButtonRect(Rect inRect)
		{
				buttonRect = inRect;
		}
		/// <summary>
		/// Grows width and height so a box fits both image and text. LEFT moves textRect and
		/// buttonRect to image width + 18 and widens to textRect's right edge; RIGHT adds the image
		/// width; TOP puts textRect below the image with height at least image height + 8. BOTTOM
		/// or no alignment adds image height + 32. Example: a 100×50 image with LEFT and textRect
		/// width 300 gives x 118 and width at least 418. img must not be null.
		/// </summary>
		private void addAlignment(httpQuest.QUESTALIGN[] align, Texture2D img, ref float width, ref float height)
		{
				// if there is alignment add it to the size to ensure the textbox is at last as big as 
				// the image
				if (align != null && align.Length > 0)
				{
						for (int j = 0; j < align.Length; j++)
						{

								switch(align[j])
								{
								case httpQuest.QUESTALIGN.LEFT:
										int textXoffset = img.width + 18;
										float textXLeft = (float)textXoffset;
										textRect.x = textXLeft;
										buttonRect.x = textXLeft;

										if (width < (textRect.x + textRect.width))
										{
												width = textRect.x + textRect.width;
										}
										break;
								case httpQuest.QUESTALIGN.RIGHT:
										width = width + img.width;
										break;
								case httpQuest.QUESTALIGN.TOP:
										textRect.y = (float)img.height;

										if (height < (img.height+8))
										{
												height = img.height+8;
										}

										break;
								case httpQuest.QUESTALIGN.BOTTOM:
										height = height + (img.height + 32);
										break;
								default:
										break;
								}
						}
				}
				else
				{
						height = height + (img.height + 32);
				}
		}

		private int gameAct;
		private int gameScene;
		/// <summary>
		/// Copies the position from ks: as is in demo story or tutorial mode, otherwise one less.
		/// For example, ks scene 2, act 1 gives scene 1, act 0 outside those modes.
		/// </summary>
		public void setGameSceneAct()
		{
				if (this.ks == null)
				{
						this.Init(false);
				}
				if (ks.webQuestIsDemoStoryMode || ks.isTutorial)
				{
						gameAct = ks.gameAct;
						gameScene = ks.gameScene;
				}
				else
				{
						gameAct = ks.gameAct - 1;
						gameScene = ks.gameScene - 1;
				}

		}
		/// <summary>
		/// Rectangles where drawQuest places the Back and Next controls.
		/// </summary>
		Rect prevRect; 
		Rect nextRect;

		/// <summary>
		/// Scene/act pairs already appended to kdw; close searches it linearly so each act is added
		/// only once.
		/// </summary>
		private ArrayList lastAdded = null;
		private struct lastAdded_s
		{
				public int gameScene;
				public int gameAct;
		}

		/// <summary>
		/// When both indexes are in range and kdw exists, appends the NPC name and text, the player
		/// reply and a separator to kdw, unless this pair is already in lastAdded. The bool test on
		/// kdw is Unity's object check, which is false for null or destroyed objects.
		/// </summary>
		public void close()
		{
				if (this.questData != null && this.gameScene >= 0 && this.gameScene < questData.Count)
				{
						httpQuest.questData_s[] qp = (httpQuest.questData_s[])questData[this.gameScene];
						if (qp != null && this.gameAct >= 0 && this.gameAct < qp.Length)
						{
								if (this.kdw)
								{
										if (lastAdded == null)
										{
												lastAdded = new ArrayList();
										}
										else
										{
												for (int i = 0; i < lastAdded.Count; i++)
												{
														lastAdded_s las = (lastAdded_s)lastAdded[i];
														if (las.gameScene == this.gameScene && las.gameAct == this.gameAct)
														{
																return;
														}
												}
										}
										this.kdw.addToMessage( qp[this.gameAct].NPC.ixlenia + ":\n  " + qp[this.gameAct].NPC.text);
										this.kdw.addToMessage("you: " + qp[this.gameAct].Player.text);
										this.kdw.addToMessage("--------------------------------------\n");
										lastAdded_s las1 = new lastAdded_s();
										las1.gameScene = this.gameScene;
										las1.gameAct = this.gameAct;
										this.lastAdded.Add(las1);
								}
						}
				}
		}
		/// <summary>
		/// Immediate-mode GUI drawing of the current act. It starts the image download once, draws
		/// NPC images after the download finishes, no recalculation is pending and the drawImages
		/// delay has passed, and draws the NPC text in white. The player reply is a button only
		/// when hasFocus; clicking it calls closeQuestWindow on mo. Demo story and tutorial modes
		/// add Back and Next.
		/// </summary>
		public void drawQuest(Rect rPos, bool hasFocus)
		{
				if (!this.inited)
						return;

				if (questData != null)
				{
						if (this.gameScene < questData.Count)
						{

								httpQuest.questData_s[] qp = (httpQuest.questData_s[])questData[this.gameScene];
								if (qp != null && this.gameAct < qp.Length)
								{
										// started keeps a download from being launched again on
										// later frames while it is still running.
										if (!qp[gameAct].started && ! qp[gameAct].downloadedImages)
										{
												qp[gameAct].started = true;
												this.StartCoroutine(this.getQuestImages(this.gameScene, this.gameAct));
										} 
										// Image area inset 7 px from the top-left, with the width
										// reduced by 12 and the height by 22.
										Rect texRect = new Rect(7f,7f, rPos.width - 12f, rPos.height - 22f);
										
										if (qp[gameAct].downloadedImages && !this.reCalcIt && this.drawImages < Time.time)
										{
												this.drawImage(texRect, qp[this.gameAct].NPC.ixleniaImage, qp[this.gameAct].NPC.ixleniaImageAlign);
												this.drawImage(texRect, qp[this.gameAct].NPC.textImage, qp[this.gameAct].NPC.textImageAlign);
										}
										if (qp[gameAct].NPC.text != null && qp[gameAct].NPC.text.Length > 0)
										{
												gs.normal.textColor = Color.white;
												this.drawText(this.textRect, qp[this.gameAct].NPC.text, qp[this.gameAct].NPC.textAlign);
										}
										if (qp[gameAct].Player.text != null && qp[gameAct].Player.text.Length > 0)
										{

												if (qp[gameAct].Player.textAlign != null && qp[gameAct].Player.textAlign.Length > 0)
												{
														TextAnchor _ta = this.setTextAlignment(qp[gameAct].Player.textAlign);
														buttonGS.alignment = _ta;
														boxGS.alignment = _ta;
												}
												if (ks.webQuestIsDemoStoryMode || ks.isTutorial)
												{
														// Back is offered everywhere except scene 0, act 0.
														if (this.gameScene > 0 || this.gameAct > 0)
														{

																if (!hasFocus)
																{
																		boxGS.alignment = TextAnchor.MiddleCenter;
																		GUI.Box(prevRect, "Back",  boxGS);
																}
																else
																{
																		buttonGS.alignment = TextAnchor.MiddleCenter;
																		if (GUI.Button(prevRect, "Back", buttonGS))
																		{
																				// Back moves to the previous act after releasing
																				// this act's textures; from act 0 it moves to the
																				// last act of the previous scene.
																				if (this.gameAct > 0)
																				{
																						this.removeTextures(this.gameScene, this.gameAct);
																						this.gameAct--;
																				}
																				else if (this.gameScene > 0 && this.gameAct == 0)
																				{
																						this.gameScene--;
																						httpQuest.questData_s[] qpx = (httpQuest.questData_s[])questData[this.gameScene];
																						this.gameAct = qpx.Length - 1; 
																				}
																				// Returns right after navigating because qp still
																				// refers to the old scene's array and gameAct may no
																				// longer fit it.
																				this.calcRect();
																				return;
																		}
																}
														}
														// Next appears while ks's scene or act is greater
														// than the viewed one, each compared separately.
														// Example: ks (2,0) against a view of (1,3) shows it
														// because 2 > 1.
														if (ks.gameScene > this.gameScene || ks.gameAct > this.gameAct)
														{
																if (!hasFocus)
																{
																		boxGS.alignment = TextAnchor.MiddleCenter;
																		GUI.Box(nextRect, "Next", boxGS);
																}
																else
																{

																		buttonGS.alignment = TextAnchor.MiddleCenter;
																		if (GUI.Button(nextRect, "Next", buttonGS))
																		{
																				// Next moves to the next act; after the last act of
																				// the last scene it wraps to scene 0, act 0;
																				// otherwise it moves to act 0 of the next scene.
																				if (this.gameAct < qp.Length - 1)
																				{
																						this.removeTextures(this.gameScene, this.gameAct);
																						this.gameAct++;
																				}
																				else if (this.gameScene >= questData.Count - 1)
																				{
																						this.gameScene = 0;
																						this.gameAct = 0;
																				}
																				else if (this.gameScene < questData.Count - 1)
																				{
																						this.removeTextures(this.gameScene, this.gameAct);
																						this.gameScene++;
																						this.gameAct = 0;
																				}
																				this.calcRect();
																				return;
																		}
																}
														}
												}
												else
												{
														// Outside demo story and tutorial modes there is no
														// navigation, and the reply button sits 60 px above
														// the bottom of rPos.
														this.buttonRect.y = rPos.height - 60;
												}
												if (!hasFocus)
												{
														// Copies alignment between the two styles so the
														// reply keeps the same alignment whether it is drawn
														// as a box or a button.
														boxGS.alignment = buttonGS.alignment;
														GUI.Box(buttonRect, qp[gameAct].Player.text, boxGS);

												}
												else
												{

														buttonGS.alignment = boxGS.alignment;
														if (GUI.Button(this.buttonRect, qp[gameAct].Player.text, buttonGS))
														{
																this.mo.closeQuestWindow();
														}
												}
										}
								}
						}
				}
		}

}
