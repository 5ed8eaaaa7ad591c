using UnityEngine;

public partial class httpMaster : MonoBehaviour
{
	// end of onHTTPLoadLevel: find the new level's objects, make the state buffers and read the serial for the login;
	// the link closed for the level change (closeHTTP) is open again
	private void Init()
	{
		sentDelUID = false;
		mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		pt = (PlayerTracker)GameObject.Find("_KWAS_GameObj").GetComponent(typeof(PlayerTracker));
		tt = (TextureTracker)GameObject.Find("_PlayerSelect").GetComponent(typeof(TextureTracker));
		
		mainPlayerStates = new State_s[20];
		mpstate = 0;
		pos = new Vector3[1];
		rot = new Quaternion[1];
		
		System.Text.StringBuilder sn = new System.Text.StringBuilder(1024);
		if (getSerial(sn))
		{
			serialNum = sn.ToString();
		}
	}
}
