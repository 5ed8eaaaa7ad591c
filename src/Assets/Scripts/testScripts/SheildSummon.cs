/*
 * Drives a shield effect through its ScaleObject. Start records that component's scales.
 * setupFX(true) sets it to grow from start to end and setupFX(false) to shrink back, each time
 * resetting the shield to the new start scale. summonFX shows the shield's renderer and starts
 * playFX. playFX plays the sound at this object's position and, 0.4 s later, emits particles if
 * the last setupFX call chose growing.
 */
using UnityEngine;
using System.Collections;

public class SheildSummon : MonoBehaviour
{
	public GameObject summonerSheild;
	public ParticleEmitter[] emitters;
	public AudioClip soundFX;
	
	private Vector3 startScale = Vector3.zero;
	private Vector3 endScale = Vector3.one;
	
	private bool playParticles;

	private void Start ()
	{
		ScaleObject scale = (ScaleObject)summonerSheild.GetComponent(typeof(ScaleObject));
		startScale = scale.startScale;
		endScale = scale.endScale;
		
	}
	
	public void summonFX ()
	{ 
		if (summonerSheild)
		{
			summonerSheild.renderer.enabled = true;
		}
		
		StartCoroutine(playFX());
	}
	
	public void setupFX (bool inBool)
	{ 
		ScaleObject scale = (ScaleObject)summonerSheild.GetComponent(typeof(ScaleObject));
		scale.enabled = true;
		if (inBool)
		{
			scale.startScale = startScale;
			scale.endScale = endScale;
			
			// The speed sign must match the direction, because ScaleObject checks overshoot only
			// in the direction the sign gives.
			if (scale.scaleSpeed < 0) {
				scale.scaleSpeed *= -1;
			}
			playParticles = true;
		}
		else
		{
			scale.startScale = endScale;
			scale.endScale = startScale;
			
			if (scale.scaleSpeed > 0) {
				scale.scaleSpeed *= -1;
			}
			playParticles = false;
		}
		
		// Starts the tween from the new start scale, not from wherever the previous run left the
		// shield.
		summonerSheild.transform.localScale = scale.startScale;
	}
	
	private IEnumerator playFX ()
	{
		if (soundFX != null)
		{
			AudioSource.PlayClipAtPoint(soundFX, transform.position);
		}
		yield return new WaitForSeconds(0.4f); //wait a little
		// Read after the wait, so a setupFX call made during those 0.4 s still decides whether
		// particles emit.
		if(playParticles) {
			if (emitters != null)
			{
				for (int i = 0; i < emitters.Length; ++i)
				{
					emitters[i].Emit();
				}
			}	
		}
	}
}
