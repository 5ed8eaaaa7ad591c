/*
 * On start, waits 0.2 seconds, activates the assigned effect object and detaches its
 * TimedDeleteParticle children, then after another 0.2 seconds plays its first child AudioSource
 * and clears the reference.
 */
using UnityEngine;
using System.Collections;

public class sonicguitar : MonoBehaviour {
	public GameObject soundWaveFX;
	
	void Start () {	
		StartCoroutine(sonicBOOM());
	}
	
	IEnumerator sonicBOOM(){
		yield return new WaitForSeconds(0.2f);
		
		//trigger the boom sound effect
		if(soundWaveFX != null){
			soundWaveFX.SetActiveRecursively(true);
			
			// Fetched before detaching, so an AudioSource on a detached emitter is still found.
			AudioSource fxAudio = (AudioSource)soundWaveFX.GetComponentInChildren(typeof(AudioSource));
			
			Component[] particleEmitters = soundWaveFX.GetComponentsInChildren(typeof(TimedDeleteParticle));
			
			if(particleEmitters != null){
				for(int i=0;i<particleEmitters.Length;i++){
					TimedDeleteParticle tmpFX = (TimedDeleteParticle)particleEmitters[i];
					// Unparenting keeps each emitter alive if the effect object is later
					// destroyed.
					tmpFX.gameObject.transform.parent = null;
				}
			}
			
			yield return new WaitForSeconds(0.2f);

			if(fxAudio){
				fxAudio.Play();
			}
			
			//clean-out the spawning instance
			soundWaveFX = null;
		}
	}
}
