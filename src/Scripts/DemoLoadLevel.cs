/*
 * Watches the FollowSpline on this object and acts on the highest index it has reached. It enables
 * another spline and some objects at one index, deactivates others at a second index, and loads
 * levelName when the follower stops.
 */
using UnityEngine;

public class DemoLoadLevel : MonoBehaviour
{
	public string levelName = "";
	private FollowSpline fs;
	public Texture2D loadingScreenImage;
	
	public FollowSpline activeSpline;
	public int activeAtIDX;
	public GameObject [] activeObjs;
	
	public int deActiveAtIDX;
	public GameObject [] deActiveObjs;
	
	private int currentIDX;

	void Start()
	{
		fs = (FollowSpline)gameObject.GetComponent(typeof(FollowSpline));
	}

	void FixedUpdate()
	{
		if(fs)
		{
			if(fs.currentIDX>currentIDX)
				currentIDX = fs.currentIDX;
			
			// && binds tighter than ||; the second case catches a wrap past the stop: with stopIDX
			// 10, max 11 and current 0, the level loads.
			if(fs.isAtStop() || fs.currentIDX < currentIDX && currentIDX>=fs.stopIDX)
			{
					Application.LoadLevel(levelName);
				// Clearing fs stops all work on later frames, but the activation blocks below
				// still run for this frame.
				fs = null;
			}	
			
			if(currentIDX>=activeAtIDX)
			{
				if(activeSpline != null)
				{
					activeSpline.enabled = true;
					activeSpline = null;
				}
			
				if(activeObjs!=null && activeObjs.Length>0)
				{
					for(int i = 0; i < activeObjs.Length; i++)
					{
						if(activeObjs[i]!=null)
							activeObjs[i].SetActiveRecursively(true);
					}
					activeObjs = null;
				}
			}
			
			if(currentIDX>=deActiveAtIDX)
			{
				if(deActiveObjs!=null && deActiveObjs.Length>0)
			{
				for(int i = 0; i < deActiveObjs.Length; i++)
				{
					if(deActiveObjs[i]!=null)
						deActiveObjs[i].SetActiveRecursively(false);
				}
				deActiveObjs = null;
			}
			}
		}
	}
}
