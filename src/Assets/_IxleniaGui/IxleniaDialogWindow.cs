/*
 * Keeps a bounded, scrolling text log for a dialog window and draws it through the window helper
 * on MouseOver3D. addToMessage splits its input on newlines into a 100-line history, shifts the
 * oldest lines out when the history is full, and rebuilds the joined chat string. IxleniaDialog
 * renders that string inside a scroll view. drawDialog calls Start first and draws only outside
 * select mode. A separate list records scene and act pairs through AddTo, so isLastAdded can tell
 * whether a pair was recorded earlier.
 */
using UnityEngine;
using System.Collections;

public partial class IxleniaDialogWindow : MonoBehaviour {

	private GUIStyle gs;
	private Vector2 scrollPos1 = Vector2.zero;
	private Rect winRect;
	MouseOver3D mo = null;
	IxleniaSelect ks = null;
	private bool drawDialogWin = true;	
		
	#region Add Message Helper
	/// <summary>
	/// This list holds boxed lastAdded_s values and is searched linearly.
	/// </summary>
	ArrayList lastAdded = null;
	struct lastAdded_s {
		public int gameScene;
		public int gameAct;
	}
	#endregion
	
	public void addToMessage(string intxt) {
		if(intxt == null || intxt.Length == 0) return;

		if(chatHistory == null) {
			// The history is created on the first message as 100 empty lines.
			chatHistory = new string[100];
			chatHistPos = 0;
			for(int i=0; i<chatHistory.Length; i++) chatHistory[i] = "";
		}

		// move array down if at end
		moveBuffer();

		// put on next line of buffer
		string[] texts = intxt.Split('\n');
		if(texts != null && texts.Length > 0) {
			for(int t=0; t<texts.Length; t++) {
				moveBuffer();
				chatHistory[chatHistPos] = texts[t];
				chatHistPos++;				
				// Once more than 9 lines exist, a large offset pushes the scroll view to the
				// bottom.
				if(chatHistPos > 9) scrollPos1.y = 3000;
			}
		} 
		else {
			chatHistory[chatHistPos] = intxt;
			chatHistPos++;			
			if(chatHistPos > 9) scrollPos1.y = 3000;
		}
		// The whole text is rebuilt from every stored line on each call.
		chat = "";
		for(int c=0; c<chatHistPos; c++)
			chat += chatHistory[c] + "\n";
	}
	void moveBuffer() {
		// When the history is full, the oldest line is dropped. For example, a position of 100
		// becomes 99, every line shifts up by one, and the new line is written at index 99.
		if(chatHistPos >= chatHistory.Length) {
			chatHistPos = chatHistory.Length - 1;
			for(int t=0; t<chatHistory.Length-1; t++)
				chatHistory[t] = chatHistory[t+1];
		}
	}

	/// <summary>
	/// This returns true for any pair that was ever added, not only the most recent one.
	/// </summary>
	public bool isLastAdded(int gameScene, int gameAct) {
		if(lastAdded == null) lastAdded = new ArrayList();
		for(int i=0; i<lastAdded.Count; i++) {
			lastAdded_s t = (lastAdded_s) lastAdded[i];
			if(t.gameScene == gameScene && t.gameAct == gameAct)
				return true;
		}
		return false;
	}
		
	// Track added actions
	public void AddTo(int gameScene, int gameAct) {
		if(lastAdded == null) lastAdded = new ArrayList();
		lastAdded_s n;
		n.gameScene = gameScene;
		n.gameAct = gameAct;
		lastAdded.Add(n);
	}

	string[] chatHistory;                               // Array to collect chat messages
	string chat;							// Chat history as one text
	int chatHistPos;                                    // Next free line in the history

	void IxleniaDialog(Rect rpos, bool hasFocus) {
		if(chat != null && chat.Length>0) {
			Rect r = winRect;
			r.x = 12;
			r.y = 34;
			r.width = rpos.width-22;
			r.height = rpos.height-48;
			if(ks == null) return;
			if(ks.isDemoMode == false)
				gs.font = mo.getFontSmall(0);
			GUILayout.BeginArea(r);
			scrollPos1 = GUILayout.BeginScrollView(scrollPos1);
			GUILayout.Label(chat, gs);
			GUILayout.EndScrollView();
			GUILayout.EndArea();
		}
	}
	
	public void drawDialogWindow(bool inBool) {
		drawDialogWin = inBool;
	}
	
	public void drawDialog() {
		Start();
		if(ks == null || ks.isInSelectMode == true)
			return;
		
		// drawWindowEX writes drawDialogWin back through its out parameter, so closing the window
		// stops later draws.
		if(drawDialogWin == true)
			winRect = mo.drawWindowEX(0, out drawDialogWin, winRect, IxleniaDialog, null, true, true);
	}	
}
