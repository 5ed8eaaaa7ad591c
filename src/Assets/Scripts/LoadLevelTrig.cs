/*
 * A trigger that loads a level when the player, or the henchman currently under control, enters
 * it. It sets the selector's spawn point first, then calls LoadLevel. The level and spawner names
 * come from the inspector fields, or, when levelName is empty, from a base parent portal's active
 * gate. When netZone is positive, each GUI pass draws a "Zone N" label over the parent portal's
 * portal_On mesh. The selector, camera, overlay helper and mesh are looked up on first use and
 * cached.
 */
using UnityEngine;
using System.Linq;

public class LoadLevelTrig : MonoBehaviour
{
	public string levelName = "";	//Level name to load
	public string spawnerName = "";//Which Spawner to place the Ixlenia
	public Texture2D loadingScreenImage;	//Loading Screen Image to use
	public int netZone = 0;
	IxleniaSelect ks = null;
	private Camera	playerCam;
	private MeshFilter 	mf;
	private MouseOver3D mo;
	
	void Start()
	{
		// Layer 2 is Unity's built-in Ignore Raycast layer.
		gameObject.layer = 2;
	}
	
	void OnGUI()
	{
		if (netZone > 0)
		{
			if (playerCam == null)
			{
				playerCam = GameObject.Find("Player_Camera").camera;
				mo = (MouseOver3D)playerCam.gameObject.GetComponent(typeof(MouseOver3D));
			}
			if (mf == null && gameObject.transform.parent)
			{
				portal pt = (portal)gameObject.transform.parent.gameObject.GetComponent(typeof(portal));
				mf = (MeshFilter)pt.portal_On.gameObject.GetComponent(typeof(MeshFilter));
			}
			if (mf != null && playerCam != null)
			{
				Vector3 meshPos;
				Vector3 camPos;
				meshPos = mf.gameObject.transform.position;
				// The local bounds centre is added to the world position without rotation or
				// scale.
				meshPos += mf.mesh.bounds.center;
				camPos = playerCam.WorldToScreenPoint(meshPos);
				// Screen coordinates start at the bottom left, but GUI coordinates start at the
				// top left, so y is flipped.
				camPos.y = Screen.height - camPos.y;
				// A positive z means the point is in front of the camera, so nothing is drawn for
				// portals behind it.
				if (camPos.z > 0.0f)
				{
				    Rect  pos = new Rect(0,camPos.y,128,64);
				    // This centres the 128-wide box on the point, e.g. camPos.x 400 gives x 336.
				    pos.x = camPos.x - pos.width*0.5f;
				    bool ballsTone = true;
			    	mo.drawWindowEX(0, out ballsTone, pos, new MouseOver3D.FooCallbackType(portalNameWin), null, true, false);
				}
			}
		}
	}
	
	void portalNameWin(Rect rpos, bool hasFocus)
	{
		GUIStyle fooStyle = new GUIStyle();
		fooStyle.font = mo.getFont(0);
		fooStyle.alignment = TextAnchor.MiddleCenter;
		fooStyle.normal.textColor = Color.white;
		Rect pos = new Rect(0,0,rpos.width,rpos.height);
		GUI.Box(pos,"Zone "+netZone,fooStyle);
	}
	
	void OnTriggerEnter(Collider c)
	{
		if (ks)
		{
			GameObject ixleniaOn = ks.getCurrentIxlenia(0);
			if (ixleniaOn)
			{
				MeshRenderer mr = (MeshRenderer)ixleniaOn.GetComponent(typeof(MeshRenderer));
				if (mr && !mr.enabled)
					return; //Don't allow ixlenia Selection on invisible Ixlenias
			}
		}
		else if (GameObject.Find("_PlayerSelect"))
		{
			ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
			GameObject ixleniaOn = ks.getCurrentIxlenia(0);
			if (ixleniaOn)
			{
				MeshRenderer mr = (MeshRenderer)ixleniaOn.GetComponent(typeof(MeshRenderer));
				if (mr && !mr.enabled)
					return; //Don't allow ixlenia Selection on invisible Ixlenias
			}
		}
		if ((c.CompareTag("Player")) || (ks.henchieIsControlled && ks.getHenchman() == c.gameObject))
		{
			if (c.gameObject.active)
			{
				if (levelName.Length > 0)//Use variable name
				{
					if (spawnerName.Length > 0 && ks)
					{
						if (gameObject.transform.parent)
						{
							portal pt = (portal)gameObject.transform.parent.gameObject.GetComponent(typeof(portal));
							if (pt && !pt.isBasePortal)
								pt.setGateActive();
						}
						// The spawn point is set before LoadLevel so that the load uses this
						// spawner.
						ks.spawnPoint = spawnerName;
						ks.LoadLevel(levelName, loadingScreenImage);
					}
				}
				else if (ks && gameObject.transform.parent)
				{
					//Get levelName from Parent and store it here
					portal pt = (portal)gameObject.transform.parent.gameObject.GetComponent(typeof(portal));
					if (pt)
					{
						// Only a base portal supplies names, and it writes them into these fields,
						// so later entries take the levelName branch above.
						if (pt.isBasePortal)
							pt.getActiveGate(out levelName, out spawnerName);
						if (levelName.Length > 0 && spawnerName.Length > 0)
						{
							ks.spawnPoint = spawnerName;
							ks.LoadLevel(levelName, loadingScreenImage);
						}
					}
				}
			}
		}
	}
}
