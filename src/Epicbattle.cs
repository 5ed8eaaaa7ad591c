/*
 * Plays a scripted fight between dorbera and teella as a state machine keyed on the animation
 * indices of their KWASAni components. Each fixed step turns both characters toward each other.
 * Unless startTimer is still ahead of Time.time, it then advances dorbera's branch chain and after
 * that teella's, each moving its character by a lerp factor between destination markers. The two
 * chains read each other's indices to stay in step. Teella launches a projectile at dorbera, and
 * its explosion shows dorbera's shield. Space restarts the scene.
 */
using UnityEngine;
using System.Collections;

public class Epicbattle : MonoBehaviour {
	public GameObject dorbera;
	public MeshRenderer dorberaShield;
	public GameObject teella;
	public GameObject[] dorberaDest;
	public GameObject[] teellaDest;
	public GameObject PBombMnt;
	private GameObject myPBombMnt;
	public GameObject PBomb;
	private GameObject myPBomb;
	private GameObject myPBombExplosion;
	private float myPBombLerp;
	public GameObject sparks;
	private KWASAni kani;
	private KWASAni tani;
	private float startTimer;
	private float klerp;
	private float tlerp;

	private Vector3 myPBombDest = Vector3.zero;
	private Vector3 myPBombStart = Vector3.zero;
	private Vector3 currentTeellaPos = Vector3.zero;
	// Use this for initialization
	void Start () {
		// With either character missing the script disables itself, so FixedUpdate never runs
		// against null references.
		if(!dorbera || !teella)
		{
			enabled = false;
			return;
		}
		kani = (KWASAni)dorbera.GetComponent(typeof(KWASAni));
		tani = (KWASAni)teella.GetComponent(typeof(KWASAni));
		// Every stage that sets startTimer pauses both chains until it passes; here the scene
		// waits two seconds before moving.
		startTimer = Time.time + 2;
	}
	
	/// <summary>
	/// Destroys any spawned mount, bomb or explosion, then restores shield, lerps, animations,
	/// positions and the two-second delay to their starting state.
	/// </summary>
	void reset()
	{
		if(myPBomb != null)
		{
			Destroy(myPBomb);
		}
		if(myPBombMnt != null)
		{
			Destroy(myPBombMnt);
		}
		if(myPBombExplosion != null)
		{
			Destroy(myPBombExplosion);
		}
		dorberaShield.enabled = false;
		klerp = 0;
		tlerp = 0;
		kani.setAnimation(0,true);
		tani.setAnimation(0,true);
		dorbera.transform.position = dorberaDest[0].transform.position;
		teella.transform.position = teellaDest[0].transform.position;
		startTimer = Time.time +2;
		tani.playAnimationForward(true);
		kani.playAnimationForward(true);
	}
	
	void FixedUpdate () {
		if(Input.GetKeyDown(KeyCode.Space))
		{
			reset();
			return;
		}
		
		// Turning comes before the timer check, so the characters keep facing each other during
		// pauses.
		RotateTowardsTarget(dorbera,teella.transform.position);
		RotateTowardsTarget(teella,dorbera.transform.position);
		
		if(startTimer > Time.time)
		{
			return;
		}
		
		// klerp grows 0.01 per step, so the approach takes about 100 steps; aniControl steps
		// through animations 1 to 3, and at klerp 0.98 animation 4 starts from frame 0.
		if(klerp <= 1 && kani.getAniIdx() < 5)
		{
			dorbera.transform.position = Vector3.Lerp(dorberaDest[0].transform.position,dorberaDest[1].transform.position,klerp);
			aniControl(klerp,kani);
			if(kani.getAniIdx() == 3 && klerp >= 0.98f)
			{
				kani.setAnimation(4,true);
				kani.setFrame(0);
			}
			klerp+=0.01f;
		}
		else if(kani.getAniIdx() == 4)
		{
			// Frame 30 of the strike starts animation 5, pauses one second and shows sparks for
			// 0.35 seconds.
			if(kani.getCurrentFrame() == 30)
			{
				kani.setAnimation(5,true);
				startTimer = Time.time +1;
				sparks.SetActiveRecursively(true);
				StartCoroutine(sparksOff());
			}
		}
		else if(tani.getAniIdx() == 4 && kani.getAniIdx() == 5)
		{
			tani.setAnimation(5,true);
		}
		else if(tani.getAniIdx() == 5 && kani.getAniIdx() == 5 && 
			tani.getCurrentFrame() > kani.getEndFrame() * 0.3f)
		{
			// Compares teella's current frame with 30% of dorbera's end frame; dorbera then plays
			// animation 6 backward.
			kani.setAnimation(6,true);
			kani.playAnimationForward(false);
		}
		else if(kani.getAniIdx() == 6 && kani.getCurrentFrame() > 0)
		{
			// Retreats at half the approach rate while the backward animation is above frame 0.
			klerp-=0.005f;
			dorbera.transform.position = Vector3.Lerp(dorberaDest[0].transform.position,dorberaDest[1].transform.position,klerp);
		}
		else if(kani.getAniIdx() == 6)
		{
			kani.playAnimationForward(true);
			kani.setAnimation(7,true);
			startTimer = Time.time +1;
		}
		else if(kani.getAniIdx() == 7)
		{
			kani.setAnimation(8,true);
		}
		else if(klerp <= 1 && kani.getAniIdx() == 8)
		{
			// Advances again at 0.006 per step from wherever the retreat left klerp.
			dorbera.transform.position = Vector3.Lerp(dorberaDest[0].transform.position,dorberaDest[1].transform.position,klerp);
			klerp+=0.006f;
		}
		else if(kani.getAniIdx() == 8)
		{
			// Resetting tlerp lets teella's animation 7 branch lerp from teellaDest[1] to
			// teellaDest[2].
			kani.setAnimation(9,true);
			tani.setAnimation(7,true);
			tlerp = 0;
			startTimer = Time.time +0.25f;
		}
		else if(kani.getAniIdx() == 9 && kani.getEndFrame() - 1 == kani.getCurrentFrame() )
		{
			kani.setAnimation(10,true);
			kani.setFrame(50);
		}
		
		//teella
		
		if(tlerp <= 1 && tani.getAniIdx() < 5)
		{
			// Same approach as dorbera, but animation 4 starts at tlerp 0.92 and its frame is not
			// reset.
			teella.transform.position = Vector3.Lerp(teellaDest[0].transform.position,teellaDest[1].transform.position,tlerp);
			aniControl(tlerp,tani);
			if(tani.getAniIdx() == 3 && tlerp >= 0.92f)
			{
				tani.setAnimation(4,true);
			}
			tlerp+=0.01f;
		}
		else if(tani.getAniIdx() == 5)
		{
			if(tani.getEndFrame() - 1 == tani.getCurrentFrame())
			{
				tani.setAnimation(6,true);
			}
		}
		else if(tani.getAniIdx() == 7)
		{
			if(tani.getEndFrame() - 1 == tani.getCurrentFrame())
			{
				tani.setAnimation(8,true);
				startTimer = Time.time +0.1f;
			}
			else
			{
				tlerp+=0.02f;
				teella.transform.position = Vector3.Lerp(teellaDest[1].transform.position,teellaDest[2].transform.position,tlerp);
			}
		}
		else if(tani.getAniIdx() == 8)
		{
			tani.setAnimation(9,true);
			tani.playAnimationForward(false);
			// tlerp starts at 1 and currentTeellaPos is captured, so the backward lerp after frame
			// 10 carries teella from where it stopped toward teellaDest[0].
			tlerp = 1;
			startTimer = Time.time +0.35f;
			currentTeellaPos = teella.transform.position;
		}
		else if(tani.getAniIdx() == 9 && tani.getCurrentFrame() > 10)
		{
			tlerp-=0.005f;
			teella.transform.position = Vector3.Lerp(teellaDest[0].transform.position,currentTeellaPos,tlerp);
		}
		else if(tani.getAniIdx() == 9)
		{
			tani.playAnimationForward(true);
			tani.setAnimation(10,true);
			startTimer = Time.time +0.35f;
		}
		else if(tani.getAniIdx() == 10)
		{
			tani.setAnimation(11,true);
			tani.setFrame(0);
			
			myPBombMnt = (GameObject)Instantiate(PBombMnt);
			if(myPBombMnt)
			{
				myPBombMnt.name = "myPBombMnt";
				myPBombMnt.transform.parent = teella.transform;
				// The mount is parented to teella and attached to r_hand_mount so it follows the
				// throwing hand.
				tani.mount(myPBombMnt.transform,"r_hand_mount");
			}
		}
		else if(tani.getAniIdx() == 11)
		{
			if(kani.getAniIdx() == 10 && tani.getCurrentFrame() > 30)
			{
				kani.setAnimation(11,true);
			}
			else if(myPBombMnt != null && tani.getCurrentFrame() > 50)
			{
				myPBomb = (GameObject)Instantiate(PBomb,myPBombMnt.transform.position,teella.transform.rotation);
				tani.unmount(myPBombMnt.transform);
				Destroy(myPBombMnt);
				// Clearing the field makes the release branch run only once per throw.
				myPBombMnt = null;
				
				MeshFilter m = (MeshFilter)dorbera.GetComponent(typeof(MeshFilter));
				
				// Aims at dorbera's position offset by its mesh bounds centre.
				myPBombDest = dorbera.transform.position + m.mesh.bounds.center;
				
				myPBomb.transform.LookAt(myPBombDest);
				myPBombStart = myPBomb.transform.position;
				myPBombLerp = 0;
			}
			else if(tani.getEndFrame() - 1 == tani.getCurrentFrame())
			{
				tani.setAnimation(12,true);
				tani.setFrame(50);
			}
		}

		if(myPBomb != null)
		{
			// At 0.05 per step the bomb explodes after about 18 steps, at 90% of the path.
			myPBombLerp+=0.05f;
			myPBomb.transform.position = Vector3.Lerp(myPBombStart,myPBombDest,myPBombLerp);
			if(myPBombLerp >= 0.9f)
			{
				projectile p = (projectile)myPBomb.GetComponent(typeof(projectile));
				myPBombExplosion = (GameObject)Instantiate(p.explodeFX,myPBomb.transform.position,myPBomb.transform.rotation);
				Destroy(myPBomb);
			}
		}
		
		// The enabled check keeps a new shieldoff coroutine from starting on every step while the
		// explosion exists.
		if(myPBombExplosion != null && !dorberaShield.enabled)
		{
			dorberaShield.enabled = true;
			StartCoroutine(shieldoff());
		}
	}
	
	IEnumerator shieldoff()
	{
		yield return new WaitForSeconds(1.5f);
		dorberaShield.enabled = false;
	}
	
	IEnumerator sparksOff()
	{
		yield return new WaitForSeconds(0.35f);
		sparks.SetActiveRecursively(false);
	}
	
	
	/// <summary>
	/// Maps lerp progress to animations: 1 at exactly 0, 2 from 0.1, 3 from 0.25, each only from
	/// the previous index.
	/// </summary>
	void aniControl(float lerp, KWASAni ani)
	{
		if(lerp == 0)
		{
			ani.setAnimation(1,true);
		}
		else if(ani.getAniIdx() == 1 && lerp >=0.1f)
		{
			ani.setAnimation(2,true);
		}
		else if(ani.getAniIdx() == 2 && lerp >=0.25f)
		{
			ani.setAnimation(3,true);
		}
	}
	
	/// <summary>
	/// Turns toward the target by its local bearing, capped at 200 degrees per second; a target at
	/// local x=1, z=1 gives 45 degrees, clamped to 4 when deltaTime is 0.02.
	/// </summary>
	void RotateTowardsTarget(GameObject obj, Vector3 rotTargetPos){
		Vector3 relativePos = obj.transform.InverseTransformPoint(rotTargetPos);
		float angle = Mathf.Atan2(relativePos.x,relativePos.z) * Mathf.Rad2Deg;
		float rotSpeed = 200 *Time.deltaTime;
		float y = Mathf.Clamp(angle, -rotSpeed, rotSpeed);
		obj.transform.Rotate(0,y,0);
	}

}
