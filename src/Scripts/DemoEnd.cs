/*
 * Runs a timed end-of-demo cutscene as one coroutine started from Start. After fixed delays it
 * removes an indicator, starts smoke, swaps level music for end music that survives the scene
 * load, and turns off mouse-over drawing and player control. It briefly shows an eye camera, then
 * moves the current character (and the henchman, if any) to marker transforms with weapons
 * mounted. Finally it plays two animations on this object, fades in a full-screen texture and
 * waits for the spline follower to stop before loading "_end".
 */
using UnityEngine;
using System.Collections;

public class DemoEnd : MonoBehaviour
{
	public GameObject cam;
    public GameObject eyeCam;
    public FollowSpline fs;
    public GameObject ixleniaPos;
    public GameObject henchiePos;
    public GameObject levelMusic, levelAmbient;
    public GameObject endMusic;
	public GameObject destroyIndicator;
	public GameObject smoke, smoke2, eyeSmoke;
	private KWASAni kwas;
	private IxleniaSelect ks;
	private MouseOver3D mo;
	public GUITexture blackFader;
	public Color blackFaderClr = Color.gray;

	void Start()
	{
		// Offsetting the inset by half the screen makes the texture cover the whole screen around
		// its anchor; an 800x600 screen gives x -400, y -300, width 800, height 600.
		blackFader.pixelInset = new Rect(-(Screen.width*0.5f), -(Screen.height*0.5f), Screen.width, Screen.height);
		blackFader.enabled = false;
		// Multiplying by zero zeroes every channel, alpha included, so the fader starts invisible
		// until the fade loop raises it.
		blackFader.color = blackFaderClr*0f;
		StartCoroutine(playDemoEnd());
	}
		
	IEnumerator playDemoEnd()
	{
		yield return new WaitForSeconds(8f);
		if(destroyIndicator!=null)
			Destroy(destroyIndicator);
		
		smoke2.SetActiveRecursively(true);
		eyeSmoke.SetActiveRecursively(true);
		
		yield return new WaitForSeconds(2f);
		smoke.active = true;
		levelAmbient.active = false;
		levelMusic.active = false;
		endMusic.active = true;
		// Keeps the end music object alive through Application.LoadLevel so it keeps playing into
		// the "_end" scene.
		DontDestroyOnLoad(endMusic);
		mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		mo.setNoDraw(true);
		mo.enabled = false;
		
		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		ks.noShowAIGui = true;
		// The character returned for index 0 loses control here so it cannot move during the
		// cutscene.
		IxleniaControls kc = (IxleniaControls)ks.getCurrentIxlenia(0).GetComponent(typeof(IxleniaControls));
		kc.setNoControl(true);
		
		yield return new WaitForSeconds(1f);
		
		eyeCam.active = true;
		yield return new WaitForSeconds(2f);
		eyeCam.active = false;
		eyeSmoke.SetActiveRecursively(false);
		
		ks.getCurrentIxlenia(0).transform.position = ixleniaPos.transform.position;
		ks.getCurrentIxlenia(0).transform.rotation = ixleniaPos.transform.rotation;
		KWASAnimate ka = (KWASAnimate)ks.getCurrentIxlenia(0).GetComponent(typeof(KWASAnimate));
		if(!ka.IsWeaponMounted())
		ka.mountWeapon();
		if(ks.getHenchman())
		{
			ks.getHenchman().transform.position = henchiePos.transform.position;
			ks.getHenchman().transform.rotation = henchiePos.transform.rotation;
			ka = (KWASAnimate)ks.getHenchman().GetComponent(typeof(KWASAnimate));
			kc = (IxleniaControls)ks.getHenchman().GetComponent(typeof(IxleniaControls));
			kc.setNoControl(true);
			kc.overRideAni = KWASEngine.KE_ANIMATIONINDEX.KE_wroot5_r;
			if(!ka.IsWeaponMounted())
			ka.mountWeapon();
		}
		
		cam.active = true;
		fs.enabled = false;
		kwas = (KWASAni)gameObject.GetComponent(typeof(KWASAni));
		yield return new WaitForSeconds(1f);
		kwas.setAnimation(1, true);
		yield return new WaitForSeconds(1.8f);
		kwas.setAnimation(2, false);
		yield return new WaitForSeconds(1.2f);
		// The spline follower was turned off when the cutscene camera came on; turning it back on
		// starts the movement that the final wait loop depends on.
		fs.enabled = true;
		blackFader.enabled = true;
		yield return new WaitForSeconds(1.2f);
		float alpha = 0f;
		// Twenty steps of 0.05 bring alpha to about 1 over roughly one second, ending at the full
		// blackFaderClr.
		for(int i = 0; i < 20; i++)
		{
			alpha+=0.05f;
			blackFader.color = blackFaderClr*alpha;
			yield return new WaitForSeconds(0.05f);
		}
		// Polls every 0.1 s, so the scene loads only once both the fade and the spline movement
		// have finished.
		while(!fs.isAtStop())
		{
			yield return new WaitForSeconds(0.1f);
		}
		Application.LoadLevel("_end");
	}
}
