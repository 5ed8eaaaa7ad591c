using UnityEngine;

/// <summary>
/// 02/28/2012 News:
///		1. fixed map and compass camera not updating rendering issue;
///		2. map does not update as frequently as before, so reduced performance cost again (since we haven't used map much so far),
///		it is good for constructives having multiple ixlenias;
///		3. starting inlcude the piggy compass into HUD draw cycle
/// </summary>
public class mapTexture : MonoBehaviour {

	public Texture2D mapTex;
	private Camera mapCamera;
	private Camera compassCamera;
	private IxleniaSelect ks;
	private int lastDrawMapFrame = -1;
	
	void Start () {
		if (GameObject.Find("MapCamera"))
			mapCamera = GameObject.Find("MapCamera").camera;
		if (GameObject.Find("CompassCamera"))
			compassCamera = GameObject.Find("CompassCamera").camera;
		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
	}//end of start

	public void drawMap(Texture2D mapHUD) {
		
		float position = 0;  // changed for extra hight of multiplayer chat box
		if (ks.internetPlay)  position = 20;
		
		// OnGUI runs more than once per frame. The first call of a frame only records the frame
		// number, and the cameras render on the later calls of that same frame.
		if (mapCamera && lastDrawMapFrame == Time.frameCount) {
			
			Rect mapRect = new Rect(Screen.width-236, Screen.height-181 - position, 225, 170);
			GUIStyle gs = new GUIStyle();
			
		    if (mapTex)
			{
				// GUI rects count y from the top but Camera.pixelRect counts it from the bottom,
				// so y is set for the GUI group and restored before the camera uses the rect.
				mapRect.y = 11+position;  // changed for extra hight of multiplayer chat box
				Rect t = new Rect(-31f,-1f, mapTex.width, mapTex.height);
				GUI.BeginGroup(mapRect);
				GUI.Box(t, mapTex, gs);
				GUI.EndGroup();
				mapRect.y =  Screen.height-181 - position;  // changed for extra hight of multiplayer chat box
			}

			mapCamera.pixelRect = mapRect;
			mapCamera.Render();
			
			Rect map = new Rect(Screen.width-252, position, 256, 256);
			if (mapHUD) GUI.Box(map, mapHUD, gs);

			
			if (compassCamera) {
				
				// Moves the rect lower in pixelRect terms. For example, with a height of 768 and
				// no chat offset, 587 becomes 473.5.
				mapRect.y-=113.5f;
				mapRect.height=160f;
				compassCamera.pixelRect = mapRect;
				compassCamera.Render();
			}
		}//end of if mapCamera
		else {
			lastDrawMapFrame = Time.frameCount;
		}
	}//end of drawMap
	

}//end of mapTexture
