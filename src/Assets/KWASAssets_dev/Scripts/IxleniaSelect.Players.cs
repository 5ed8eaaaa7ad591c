using UnityEngine;
using System.Collections;

public partial class IxleniaSelect : MonoBehaviour {

	public const int MAXIXLENIAS = 4;

	void Start ()
	{
		init();

		GameObject clrCamObj = GameObject.Find("ColorIxleniaCamera");
		if ( clrCamObj )
		{
			ceGUI = (ColourEngineGUI) clrCamObj.GetComponent(typeof(ColourEngineGUI));
		}
	}

	public GameObject getCurrentIxlenia()
	{
		return getCurrentIxlenia(0);
	}

	public GameObject getCurrentIxlenia(int id)
	{
		if ( id < mainPlayer.Length)
		{
			return mainPlayer[id].ixlenia;
		}
		return null;
	}

	public string getCurrentIxleniaName(int id)
	{
		return mainPlayer[id].name;
	}

	public int getTeamID(int id)
	{
		return mainPlayer[id].ka.getTeamID();
	}

	public GameObject getPlayerCamera()
	{
		if ( Player_Camera == null )
		{
			Player_Camera = GameObject.Find("Player_Camera");
		}
		return Player_Camera;
	}

	public GameObject spawnSelected(int id, Vector3 inPos, Quaternion inRot)
	{
		GameObject go = spawnTemp(id, inPos, inRot);
		((ColourEngine)go.GetComponent(typeof(ColourEngine))).setDBID(ID);	// the character's textures are cached under its ID
		return go;
	}

	public void setHasNewVideo(bool inBool)
	{
		hasNewVideo = inBool;
	}

	IEnumerator CreateWebpage()
	{
		if ( Screen.fullScreen )
		{
			Screen.fullScreen = false;
			yield return new WaitForSeconds(0.25f);
		}
		Application.OpenURL("http://www.ixleniaonline.example/node/48");
	}
}
