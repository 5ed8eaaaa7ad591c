using UnityEngine;
using System.Collections;

public class animSeqTrig : MonoBehaviour 
{
	bool triggered = false;
	public GameObject mainCamera;        // The camera in the scene
	IxleniaCamera kcam = null;
	public GameObject trigCam;	//Camera to use for the cutscene
	public GameObject hiddingPos;	//Ixlenia Player hides here
	public Light lite;				//Light to turn off after scene
	public GameObject offImmediateObj;	//Turned off immediately
	public GameObject offObj;		//Deleted after cutscene (Usually a trigger object)
	public GameObject offParticle;	//Particle system turned off at the end of the cutscene
	public GameObject placeAtActor; //This object is turned ON and placed where the scene is, leave null for nothing
	public GameObject sceneActor;	//This object is placed where the player is
	KWASAni kani = null;
	public int[] animNum;			//Animation to play
	public bool[] animMix;			//Animation to mix
	public float[] yieldDuration;	//Animation duration
	IxleniaSelect ks = null;
	MouseOver3D mo;
	Vector3 myPos = Vector3.zero;
	
	public bool getHasTrigger()
	{
		return triggered;
	}
	
	void Start () 
	{
		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		kcam = (IxleniaCamera)mainCamera.GetComponent(typeof(IxleniaCamera));
	}
	
	void OnTriggerEnter(Collider c)
	{
		// myPos stays zero until the player's position is stored below, so it keeps the scene from
		// starting twice.
		if (myPos == Vector3.zero && c.CompareTag("Player"))
		{
			triggered = true;
			if (offImmediateObj)
				offImmediateObj.SetActiveRecursively(false);
			kcam.setNoUpdate(true);
			mo.showMouse(false);	//Disable mouse
			mo.setNoDraw(true);		//Disable mouse motion when it's not drawn
			// Record the player's spot before moving it to the hiding place; playScene moves it
			// back at the end.
			myPos = ks.getCurrentIxlenia(0).transform.position;
			ks.getCurrentIxlenia(0).transform.position = hiddingPos.transform.position;
			sceneActor.transform.position = myPos;	//Place the cutscene actor where the player is
			sceneActor.transform.rotation = ks.getCurrentIxlenia(0).transform.rotation;
			sceneActor.SetActiveRecursively(true);
			if (placeAtActor)
			{
				placeAtActor.transform.position = myPos;	//Place the cutscene actor where the player is
				placeAtActor.transform.rotation = ks.getCurrentIxlenia(0).transform.rotation;
				placeAtActor.SetActiveRecursively(true);
			}
			kani = (KWASAni)sceneActor.GetComponent(typeof(KWASAni));
			// Aim the cutscene camera at the stored spot before the main camera copies its pose.
			trigCam.transform.LookAt(myPos);
			mainCamera.transform.position = trigCam.transform.position;
			mainCamera.transform.rotation = trigCam.transform.rotation;
			StartCoroutine(playScene());
		}
	}
	
	void turnOffParticles(float offTimer)
	{
		Component[] particles = offParticle.GetComponentsInChildren(typeof(ParticleRenderer));
		if (particles != null && particles.Length > 0)
		{
			for (int i = 0; i < particles.Length; i++)
			{
				ParticleRenderer p = (ParticleRenderer)particles[i];
				TimedDeleteParticle td = (TimedDeleteParticle)p.gameObject.AddComponent(typeof(TimedDeleteParticle));
				// Emitters stop at half the time and are removed at the full time, e.g. 4 s gives
				// 2 s and 4 s.
				td.stopEmitterTime = offTimer*0.5f;
				td.timeOut = offTimer;
			}
		}
	}
	
	IEnumerator dimLight(float delay)
	{
		if (lite)
		{
			// Intensity drops 0.1 per wait, so an intensity of 1 takes ten steps to reach zero.
			yield return new WaitForSeconds(delay*0.75f);//Start fading out lite when almost at the end of the animation sequence
		
			while (lite.intensity > 0.0f)
			{
				float alite = lite.intensity - 0.1f;
				lite.intensity = alite;
				yield return new WaitForSeconds(0.01f);
			}
		}
	}
	
	IEnumerator playScene()
	{
		// animMix and yieldDuration are read with the same index, so each needs at least as many
		// entries as animNum.
		for (int i = 0; i < animNum.Length; i++)
		{
			kani.setAnimation(animNum[i], animMix[i]);
			// The light fade and particle shutdown start only with the last animation, and only
			// when offParticle is set.
			if (offParticle && i == animNum.Length-1)
			{
				StartCoroutine(dimLight(yieldDuration[i]));
				turnOffParticles(yieldDuration[i]);
			}
			yield return new WaitForSeconds(yieldDuration[i]);
		}
		// Removing offObj keeps the cutscene from being entered again.
		Destroy(offObj);	//Destroy the object placed in the trigger area so you don't do it again
		sceneActor.SetActiveRecursively(false);	//Turn off the ixlenia in the cutscene, not the player.
		if (placeAtActor)
			placeAtActor.SetActiveRecursively(false);	//Turn off the ixlenia in the cutscene, not the player.
		kcam.setNoUpdate(false);
		mo.setNoDraw(false);	//Enable mouse
		mo.showMouse(true);		//Enable mouse
		ks.getCurrentIxlenia(0).transform.position = myPos;
	}	
}
