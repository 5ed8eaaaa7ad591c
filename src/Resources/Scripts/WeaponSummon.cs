/*
 * Plays a summon effect on a weapon object. Start saves ScaleObject's start and end scales, and
 * setupFX enables UVAnimator and ScaleObject and sets the scale to grow in or shrink out, snapping
 * the weapon to its start scale. summonFX shows the weapon and runs playFX, which plays the sound,
 * runs the fire emitter for 0.4 seconds, fires one burst per emitter, then hides the weapon and
 * disables both components again, so setupFX must precede each summonFX.
 */
using UnityEngine;
using System.Collections;

public class WeaponSummon : MonoBehaviour {
	public GameObject summonerWeapon;
	public ParticleEmitter fireEmtter;
	public ParticleEmitter[] emitters;
	public AudioClip soundFX;
	
	private Vector3 startScale = Vector3.zero;
	private Vector3 endScale = Vector3.one;
	
	// Use this for initialization
	void Start () {
		//make sure we can get start and end scale from scale object
		ScaleObject scaleObj = (ScaleObject)summonerWeapon.GetComponent(typeof(ScaleObject));
		// The saved originals let setupFX swap and restore the endpoints on every call.
		startScale = scaleObj.startScale;
		endScale = scaleObj.endScale;
	}
	
	//turn on particle and sound fx
	public void summonFX ()
	{
		if(summonerWeapon){
			summonerWeapon.renderer.enabled = true;
		}
		StartCoroutine(playFX());
	}
	
	//set the scale object scale target points
	public void setupFX (bool inBool)
	{
		
		UVAnimator animObj = (UVAnimator)summonerWeapon.GetComponent(typeof(UVAnimator));
		ScaleObject scaleObj = (ScaleObject)summonerWeapon.GetComponent(typeof(ScaleObject));
		animObj.enabled = true;
		scaleObj.enabled = true;
		
		if(inBool){
			scaleObj.startScale = startScale;
			scaleObj.endScale = endScale;
			
			// The sign is forced to match the direction regardless of what the previous call left.
			if(scaleObj.scaleSpeed<0){
				scaleObj.scaleSpeed *= -1;
			}
			
		}else{ 
			scaleObj.startScale = endScale;
			scaleObj.endScale = startScale;
			
			if(scaleObj.scaleSpeed>0){
				scaleObj.scaleSpeed *= -1;
			}
		}
		
		//make sure we start at the startScale
		summonerWeapon.transform.localScale = scaleObj.startScale;
	}
	
	//turn off fx
	private void stopFX ()
	{
		UVAnimator animObj = (UVAnimator)summonerWeapon.GetComponent(typeof(UVAnimator));
		animObj.enabled = false;
		ScaleObject scaleObj = (ScaleObject)summonerWeapon.GetComponent(typeof(ScaleObject));
		scaleObj.enabled = false;
	}
	
	IEnumerator playFX ()
	{
		if(soundFX!=null){
			AudioSource.PlayClipAtPoint(soundFX, transform.position);
		}
		
		if(fireEmtter!=null){
			fireEmtter.emit = true;
		}
    	
		yield return new WaitForSeconds(0.4f);

		if(emitters != null){
			for(int i=0; i<emitters.Length; i++){
				// Emit gives each emitter one burst.
				emitters[i].Emit();
			}
		}
	
		if(fireEmtter){
			fireEmtter.emit = false;
		}
		
		if(summonerWeapon){
			summonerWeapon.renderer.enabled = false;
			stopFX();
		}
	}
}
