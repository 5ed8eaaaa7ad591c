using UnityEngine;

public partial class IxleniaSelect : MonoBehaviour {

	//the select screen, drawn after the player select camera: choose or delete an ixlenia; the new ixlenia's window
	public void drawGui ()
	{
		bool open = true;
		if (subMenuNewIxlenia) {
			mo.drawWindowEX (0, out open, new Rect (Screen.width * 0.5f - 160f, 16f, 320f, 64f), IxleniaNewWindow, null, false, false);
			return;
		}
		mo.drawWindowEX (0, out open, new Rect (Screen.width * 0.5f - 160f, Screen.height - 144f, 320f, 128f), IxleniaSelectWindow, null, false, false);
		if (deleteIxleniaAsked) {
			mo.drawWindowEX (0, out deleteIxleniaAsked, new Rect (Screen.width * 0.5f - 160f, Screen.height * 0.5f - 64f, 320f, 128f), IxleniaDelWindow, null, true, true);
		}
	}
}
