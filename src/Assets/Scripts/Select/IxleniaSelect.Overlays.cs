using UnityEngine;

public partial class IxleniaSelect: MonoBehaviour {

	//the help picture over the stats window, toggled by its help button
	public void drawStatsHelpOverLay (Rect rpos)
	{
		if (drawStatsOverLay && statsHelp) {
			GUI.DrawTexture (rpos, statsHelp);
		}
	}

	//name of who is under the mouse on the mini map
	public void drawMapInfoOnMouse ()
	{
		GameObject mapCam = GameObject.Find ("MapCamera");
		if (mapCam == null || !mapCam.camera.pixelRect.Contains (Input.mousePosition)) {
			return;
		}
		if (pt == null) {
			pt = (PlayerTracker)GameObject.Find ("_KWAS_GameObj").GetComponent (typeof(PlayerTracker));
		}
		for (int i = 0; i < pt.getActorCount (); i++) {
			GameObject actor = pt.getActor (i);
			if (actor == null) {
				continue;
			}
			Vector3 p = mapCam.camera.WorldToScreenPoint (actor.transform.position);
			if (Mathf.Abs (p.x - Input.mousePosition.x) < 8f && Mathf.Abs (p.y - Input.mousePosition.y) < 8f) {
				string actorName = actor.name.Replace ("(Clone)", "");
				if (actor == getCurrentIxlenia (0) && mainPlayer [0].name != null) {
					actorName = mainPlayer [0].name;
				}
				GUIStyle gstyle = new GUIStyle ();
				gstyle.font = mo.getCurrentFont ();
				gstyle.normal.textColor = Color.white;
				GUI.Label (new Rect (Input.mousePosition.x + 12f, Screen.height - Input.mousePosition.y, 200f, 24f), actorName, gstyle);
				return;
			}
		}
	}
}
