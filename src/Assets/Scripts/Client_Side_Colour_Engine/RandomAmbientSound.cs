/*
 * Copies the inspector settings onto the required AudioSource in Awake and starts playback at
 * once; no value here is randomised.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class RandomAmbientSound : MonoBehaviour {

	public AudioClip soundToPlay;
	 
	public float volume = 0f;
	public float minVolume = 0f;
	public float maxVolume = 0.5f;
	public float rollOffFactor = 1f;
	
	public bool playOnAwake = true;
	public bool loop = true;
	
	private void Awake () {
	
		// Only a non-null clip replaces the clip already on the AudioSource. Play is called even
		// when playOnAwake is false.
		if (soundToPlay != null) audio.clip = soundToPlay;
		audio.loop = loop;
		audio.playOnAwake = playOnAwake;
		audio.minVolume = minVolume;
		audio.maxVolume = maxVolume;
		audio.rolloffFactor = rollOffFactor;
		audio.volume = volume;
		audio.Play();
	}
	
	private void Update () {
	
	}
}
