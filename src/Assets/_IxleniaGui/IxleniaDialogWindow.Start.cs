using UnityEngine;

public partial class IxleniaDialogWindow : MonoBehaviour {

	// also called by drawDialog each time: finds its references again only when they are gone (new level)
	void Start() {
		if(ks != null && mo != null) return;
		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		gs = new GUIStyle();
		gs.normal.textColor = Color.white;
		gs.wordWrap = true;
		winRect = new Rect(10, Screen.height - 266, 400, 256);
	}
}
