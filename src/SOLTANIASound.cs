/*
 * Plays this character's sound effects as one-shot clips at a position. Damage, hunger and splash
 * sounds are held to at most one every five seconds. Attack swings are held to one every half
 * second and hits to one per second. The IEnumerator methods only work when started as coroutines.
 * The jump-root sound uses the character's own AudioSource and checks the KWASAnimate found in
 * Start, so Start must run before aniSnd.
 */
using UnityEngine;
using System.Collections;

public class SOLTANIASound : MonoBehaviour
{
	public AudioClip footStepSound;
	public AudioClip jumpSound;
	public AudioClip jumpSoundRoot;
	public AudioClip attackSound1;
	public AudioClip attackSound2;
	public AudioClip attackSound3;
	public AudioClip attackSound4;
	public AudioClip sparksSound;
	public AudioClip hitSound;
	public AudioClip damageSnd;
	public AudioClip hungry;
	public AudioClip splash;
	/// <summary>
	/// Each timer holds the earliest Time.time at which its sound may play again. At 0, the first
	/// call plays.
	/// </summary>
	float damageTimer;
	float hungerTimer;
	float splashTimer;
	KWASAnimate soltania;
	
	void Start() {
		soltania = gameObject.GetComponent(typeof(KWASAnimate)) as KWASAnimate;  //connect the KWASAnimate script to this script.
	}
	
	/// <summary>
	/// Example: a call at t=10 plays and sets the timer to 15, so calls before 15 are ignored. The
	/// timer only moves when a clip is assigned.
	/// </summary>
	public void playDamage(){
		if(damageTimer < Time.time){
			if(damageSnd != null){
				damageTimer = Time.time + 5;
				AudioSource.PlayClipAtPoint(damageSnd, transform.position);
			}
		}
	}
	
	public void playHungry(){
		if(hungerTimer < Time.time){
			if(hungry != null){
				hungerTimer = Time.time + 5;
				AudioSource.PlayClipAtPoint(hungry, transform.position);
			}
		}
	}
	
	public void playSplash(){
		if(splashTimer < Time.time){
			if(splash != null){
				splashTimer = Time.time + 5;
				AudioSource.PlayClipAtPoint(splash, transform.position);
			}
		}
	}

	float	lastKombatSoundTimer;    // Keeps track of when the last Sword Swing occured.
	// we delay the sound so that it matches better with the animation
	public IEnumerator swingSnd(int currentAttack) {
		// Kick (5) plays sparks at once and has no switch case. Attacks 1–4 play their clip after
		// 0.1 s. Other values play nothing but still start the lockout.
		if(lastKombatSoundTimer < Time.time)
		{
			lastKombatSoundTimer = Time.time + 0.5f;
			if( currentAttack == 5){ // for kick
				if(sparksSound)
					AudioSource.PlayClipAtPoint(sparksSound, transform.position);
				yield return new WaitForSeconds(0.001f);
			}  else {
				yield return new WaitForSeconds(0.1f);
			}
			switch (currentAttack) {	
			case 1:
				if(attackSound1)
					AudioSource.PlayClipAtPoint(attackSound1, transform.position);
				break;
			case 2:
				if(attackSound2)
					AudioSource.PlayClipAtPoint(attackSound2, transform.position);
				break;
			case 3:
				if(attackSound3)
					AudioSource.PlayClipAtPoint(attackSound3, transform.position);
				break;
			case 4:
				if(attackSound4)
					AudioSource.PlayClipAtPoint(attackSound4, transform.position);
				break;
			}
		}
	}
	
	public IEnumerator aniSnd(KWASEngine.KE_ANIMATIONINDEX aniIndex) {
		// Any playing sound is stopped first. Only KE_jumproot starts a new sound, looped, and
		// only above water. Every other index leaves the source silent.
		if(audio){
			audio.Stop();
			audio.loop = false;
			switch(aniIndex){
			case KWASEngine.KE_ANIMATIONINDEX.KE_jumproot:
				if(jumpSoundRoot && ! soltania.IsUnderWater()){
					audio.clip = jumpSoundRoot;
					audio.loop = true;
					audio.Play();
				}
				break;
			default:
				break;
			}
		}
		yield return new WaitForSeconds(0.001f);
	}

	public IEnumerator footStepSnd(Vector3 pos) {
		if(footStepSound)
			AudioSource.PlayClipAtPoint(footStepSound, pos);
		yield return new WaitForSeconds(0.001f);
	}

	public IEnumerator jumpSnd() {
		if(jumpSound){
			AudioSource.PlayClipAtPoint(jumpSound, transform.position);
		}
		yield return new WaitForSeconds(0.001f);
	}

	float	lastHitSoundTimer;    // Keeps track of when the last hit by something occured.
	public IEnumerator hitSnd(Vector3 pos) {
		if(lastHitSoundTimer < Time.time)
		{
			// Blocks further hit sounds for one second, even if no clip is assigned.
			lastHitSoundTimer = Time.time + 1.0f;
			if(hitSound)
				AudioSource.PlayClipAtPoint(hitSound, pos);
			yield return new WaitForSeconds(0.001f);
		}
	}
}
