using UnityEngine;

public partial class teellaTutorial : MonoBehaviour {
	// the full-screen page (title, loading screen, tutorial pictures) and its button, laid out once
	void initMainScreen() {
		if (mainScreenInited) {
			return;
		}
		mainScreenInited = true;
		bgRect = new Rect(0, 0, Screen.width, Screen.height);
		buttonDim = new Vector2(buttons.width, buttons.height);
		buttonPos = new Vector2(Screen.width*0.5f-buttonDim.x*0.5f, Screen.height-buttonDim.y-32);
		fullScrButtonPos = new Vector2(Screen.width-buttonDim.x-32, Screen.height-buttonDim.y-32);
		BPicsSize = 1;
		BPicsWSize = 1;
	}
}
