using UnityEngine;

public partial class ogreTutorial : MonoBehaviour
{
	// the full-screen page (title, loading screen, tutorial pictures) and its button, laid out once
	private void initMainScreen()
	{
		if (mainScreenInited)
		{
			return;
		}
		mainScreenInited = true;
		bgRect = new Rect(0f, 0f, (float)Screen.width, (float)Screen.height);
		buttonDim = new Vector2((float)buttons.width, (float)buttons.height);
		buttonPos = new Vector2((float)Screen.width * 0.5f - buttonDim.x * 0.5f, (float)Screen.height - buttonDim.y - 32f);
		fullScrButtonPos = new Vector2((float)Screen.width - buttonDim.x - 32f, (float)Screen.height - buttonDim.y - 32f);
		BPicsSize = 1f;
		BPicsWSize = 1f;
	}
}
