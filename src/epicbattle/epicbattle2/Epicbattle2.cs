/*
 * Runs a scripted two-character battle cutscene. FixedUpdate acts as a state machine keyed on the
 * animation index of each character's KWASAni: kani belongs to dorbera and tani to teella. Each
 * state moves its character between waypoint objects using a lerp counter (klerp or tlerp) that
 * grows by a fixed amount every physics step. It also spawns and flies the spell, arrows and bomb,
 * and hands control between the two characters by changing each other's animations. startTimer
 * pauses the sequence. Keys reset the scene, cycle cameras or toggle a spline-following camera,
 * and LateUpdate copies that camera's pose onto mainCamera.
 */
using UnityEngine;

public class Epicbattle2 : MonoBehaviour {
	/// <summary>
	/// Index of teella's "head" node, looked up in Start; teellaHeadRot writes the head rotation
	/// through it.
	/// </summary>
	private int teellaHeadNodeIDX = -1;
	public GameObject dorbera;
	public MeshRenderer dorberaShield;
	public GameObject dorberaSword;
	private GameObject dorberaSwordClone;
	public GameObject teella;
	public MeshRenderer teellaShield;
	public GameObject teellaWeapon;
	private GameObject teellaSwordClone;
	/// <summary>
	/// Dorbera's waypoints; indices 0 to 5 are read, in order, as the sequence advances.
	/// </summary>
	public GameObject[] dorberaDest;
	/// <summary>
	/// Teella's waypoints; indices 0 to 3 are read.
	/// </summary>
	public GameObject[] teellaDest;

	public GameObject PBombMnt;
	private GameObject myPBombMnt;
	public GameObject PBomb;
	private GameObject myPBomb;
	private Vector3 myPBombDest = Vector3.zero;
	private Vector3 myPBombStart = Vector3.zero;
	private GameObject myPBombExplosion;
	private float myPBombLerp = 0;


	public GameObject ArrowMnt;
	private GameObject myArrowMnt;
	public GameObject Arrow;
	private GameObject myArrow1;
	private GameObject myArrow2;
	public GameObject ArrowExplosion;
	private GameObject myArrowExplosion;
	private Vector3 myArrowDest = Vector3.zero;
	private Vector3 myArrowStart = Vector3.zero;
	private float myArrowLerp = 0;

	public GameObject SpellBad;
	private GameObject SpellBadClone;
	private Vector3 SpellBadEnd;
	private Vector3 SpellBadStart = Vector3.zero;
	private float SpellBadLerp = 0;

	public GameObject sparks;
	/// <summary>
	/// Single-element buffer reused on every teellaHeadRot call to pass the head rotation to
	/// setDorberaNodeInfo.
	/// </summary>
	private Quaternion[] headNodeRot = new Quaternion[1];

	private KWASAni kani;
	private KWASAni tani;

	private Vector3 currentTeellaPos = Vector3.zero;
	private Vector3 currentTeellaDest = Vector3.zero;
	private Quaternion teellaStartRot;
	private Quaternion dorberaStartRot;

	public GameObject mainCamera;
	private float startTimer;
	private bool sparksUsed = false;
	private float klerp = 0f;
	/// <summary>
	/// Besides its role as a 0..1 lerp, dorbera's state code sets this to 1.1 as a marker. That
	/// value keeps every tlerp&lt;=1 branch idle until dorbera's animation 8 clears it.
	/// </summary>
	private float tlerp = 0f;
			
	private float teellaHeadStartTimer;
	private bool swordDropped = false;
	private float swordDropLerp = 0f;
	private Quaternion swordDropStartRot;
	public GameObject swordDropBouncer;
	
	private float badSpellDelay;
	private float lastPuffTimer;

	/// <summary>
	/// Debounce shared by the Return, M and F keys: after any one of them, all three are ignored
	/// for 0.5 s.
	/// </summary>
	private float lastKeyTimer = 0;
	public FPSCam fpsCam;

	private bool followCam = false;
	private Camera followThisCam = null;

	/// <summary>
	/// Each head stage uses teellaHeadStart, teellaHeadDest and teellaHeadLerpSpeed at the same
	/// index, and stages 0 to 4 are read, so every array needs at least five entries.
	/// </summary>
	public Vector3[] teellaHeadStart;//in euler angles
	public Vector3[] teellaHeadDest;
	public float[] teellaHeadLerpSpeed;
	private float teellaHeadLerp = 0;
	private int teellaHeadPos = 0;

	private IxleniaSelect ks;
	private void Start () {
		// Both characters are dereferenced on every step, so the component switches itself off
		// rather than running without them.
		if(!dorbera || !teella) {
			enabled = false;
			return;
		}
		kani = (KWASAni)dorbera.GetComponent(typeof(KWASAni));
		tani = (KWASAni)teella.GetComponent(typeof(KWASAni));
		dorberaStartRot = dorbera.transform.rotation;
		teellaStartRot = teella.transform.rotation;

		// Holds the sequence for 2 s; the early return in FixedUpdate honours this.
		startTimer = Time.time + 2;

		teellaHeadNodeIDX = tani.getNodeIdx("head");
		if(teellaHeadPos<3) {
			teellaHeadRot();
		}
		// Shows Camera0 first and leaves currentCam at 1, so the next Return moves to Camera1.
		switchCamera();
	}

	private int currentCam = 0;
	private string cameraName = "";

	private void reset() {
		if(myPBomb != null) {
			Destroy(myPBomb);
		}

		if(myPBombMnt != null) {
			Destroy(myPBombMnt);
		}

		if(myPBombExplosion != null) {
			Destroy(myPBombExplosion);
		}

		// Returns every character, counter and flag to its starting value and destroys spawned
		// effects, so the sequence replays from the top. The spell and arrow mounts are only
		// unmounted from dorbera, not destroyed.
		dorberaShield.enabled = false;

		klerp = 0;
		tlerp = 0;
		kani.setAnimation(0, true);
		tani.setAnimation(0, true);
		dorbera.transform.position = dorberaDest[0].transform.position;
		teella.transform.position = teellaDest[0].transform.position;

		startTimer = Time.time + 2;
		tani.playAnimationForward(true);
		kani.playAnimationForward(true);
		dorbera.transform.rotation = dorberaStartRot;
		teella.transform.rotation = teellaStartRot;
		teellaHeadPos = 0;
		teellaHeadLerp = 0;

		SpellBadLerp = 0;

		if(myArrow1) {
			Destroy(myArrow1);
		}
		if(myArrow2) {
			Destroy(myArrow2);
		}
		
		sparksUsed = false;
		swordDropped = false;
		swordDropLerp = 0;
		SpellBadStart = Vector3.zero;

		if(SpellBadClone) {
			kani.unmount(SpellBadClone.transform);
		}
		if(myArrowMnt) {
			kani.unmount(myArrowMnt.transform);
		}
		if(dorberaSwordClone) {
			Destroy(dorberaSwordClone);
		}
		if(teellaSwordClone) {
			Destroy(teellaSwordClone);
		}
		if(myArrowExplosion) {
			Destroy(myArrowExplosion);
		}
		dorberaSword.renderer.enabled = true;
		teellaWeapon.renderer.enabled = true;

		followCam = false;
		// teellaHeadPos was just set to 0, so this always applies the first head pose at once.
		if(teellaHeadPos<3) {
			teellaHeadRot();
		}
	}

	private void LateUpdate () {
		// Runs after all Update calls, so a spline camera moved this frame is copied onto
		// mainCamera in its new pose.
		if(followCam && followThisCam) {
			mainCamera.transform.position = followThisCam.transform.position;
			mainCamera.transform.rotation = followThisCam.transform.rotation;
		}
	}

	private void FixedUpdate () {
		if(Input.GetKeyDown(KeyCode.Space)) {
			reset();
			return;
		}


		if(lastKeyTimer<Time.time && Input.GetKeyDown(KeyCode.Return)) {
			lastKeyTimer = Time.time + 0.5f;
			switchCamera();
		}

		if(lastKeyTimer<Time.time && Input.GetKeyDown(KeyCode.M)) {
			lastKeyTimer = Time.time + 0.5f;
			Screen.showCursor = !Screen.showCursor;
			fpsCam.enabled = !fpsCam.enabled;
		}

		if(lastKeyTimer<Time.time && Input.GetKeyDown(KeyCode.F)) {
			lastKeyTimer = Time.time + 0.5f;
			GameObject cam = GameObject.Find(cameraName);
			if(cam) {
				FollowSpline fs = (FollowSpline)cam.GetComponent(typeof(FollowSpline));
				if(fs) {
					// Turning the spline off hands control back to fpsCam and the cursor. Turning
					// it on hides the cursor, disables fpsCam and makes LateUpdate follow that
					// camera. In both cases the spline restarts from index 0 at the current time.
					if(fs.enabled==true) {
						Screen.showCursor = true;
						fpsCam.enabled = true;
						fs.currentIDX =0;
						fs.enabled = false;
						followCam = false;
						followThisCam = null;
						fs.setStartTime(Time.time);
					}
					else {
						Screen.showCursor = false;
						fpsCam.enabled = false;
						fs.currentIDX =0;
						fs.enabled = true;
						followCam = true;
						followThisCam = fs.gameObject.camera;
						fs.setStartTime(Time.time);
					}
				}
			}
		}

		// Facing is corrected before the startTimer check, so the two keep turning toward each
		// other during pauses while dorbera is in animations 3 to 5 or above 10.
		if(kani.getAniIdx()>10 || (kani.getAniIdx()>2 && kani.getAniIdx()<6)) {
			RotateTowardsTarget(dorbera, teella.transform.position);
			RotateTowardsTarget(teella, dorbera.transform.position);
		}
		

		if(startTimer>Time.time) {
			return;
		}

		// Dorbera only starts walking once teella's head has finished stages 0 to 2. The first
		// step adds 0.01 and later steps add 0.02, so each walking leg takes about 50 steps.
		if(kani.getAniIdx()==0 && teellaHeadPos>2) {
			kani.setAnimation(1, true);
			dorbera.transform.position = Vector3.Lerp(dorberaDest[0].transform.position, dorberaDest[1].transform.position, klerp);
			klerp+=0.01f;
		}
		else if(klerp<=1 && kani.getAniIdx()==1) {
			dorbera.transform.position = Vector3.Lerp(dorberaDest[0].transform.position, dorberaDest[1].transform.position, klerp);
			klerp+=0.02f;
			if(klerp>=1) {
				kani.setAnimation(2, true);
				klerp = 0;
			}
		}
		else if(klerp<=1 && kani.getAniIdx()==2) {
			dorbera.transform.position = Vector3.Lerp(dorberaDest[1].transform.position, dorberaDest[2].transform.position, klerp);
			klerp+=0.02f;
			if(klerp>=1) {
				kani.setAnimation(3, true);
				klerp = 0;
			}
		}
		else if(klerp<=1 && kani.getAniIdx()==3) {
			dorbera.transform.position = Vector3.Lerp(dorberaDest[2].transform.position, dorberaDest[3].transform.position, klerp);
			klerp+=0.02f;
			if(klerp>=1) {
				createPuff(dorbera, false);
				createPuff(dorbera, true);
				createPuff(dorbera, false);
				// Arriving at dorberaDest[3] kicks up four puffs, starts dorbera's animation 4 and
				// starts teella's animation 3.
				createPuff(dorbera, true);
				kani.setAnimation(4, true);
				kani.setFrame(0);
				tani.setAnimation(3, true);
				
				klerp = 0;
				tlerp = 0;
			}
		}

		else if(kani.getAniIdx()==4) {
			if(kani.getCurrentFrame()>25) {
				kani.setAnimation(5, true);
				klerp = 0;
				tlerp = 0;
			}
		}
		else if(kani.getAniIdx()==5 && !sparksUsed) {
			if(kani.getCurrentFrame()>29) {
				// The sparks show for 0.35 s (sparksOff), and the 1 s hold lets them play before
				// the next state.
				sparks.SetActiveRecursively(true);
				StartCoroutine(sparksOff());
				sparksUsed = true;

				startTimer = Time.time + 1;
			}
		}
		else if(kani.getAniIdx()==5 && sparksUsed) {
			tani.setAnimation(4, true);
			tani.setFrame(0);
			kani.setAnimation(6, true);
			kani.setFrame(0);
			tlerp = 0;
			swordDropLerp = 0;
			
			// The held sword is hidden and replaced by a free clone with the same world scale. The
			// sword-control block below moves this clone while the drop plays.
			swordDropStartRot = dorberaSword.transform.rotation;
			dorberaSwordClone = (GameObject)Instantiate(dorberaSword, dorberaSword.transform.position, dorberaSword.transform.rotation);
			dorberaSwordClone.transform.localScale = dorberaSword.transform.lossyScale;
			dorberaSword.renderer.enabled = false;
		}
		else if(!swordDropped && kani.getAniIdx()==7 && kani.getCurrentFrame()>29) {
			// From frame 30 the falling clone is swapped for an active copy of swordDropBouncer at
			// that object's pose. swordDropped then stops the sword-control block.
			Vector3 pos = swordDropBouncer.transform.position;
			Quaternion rot = swordDropBouncer.transform.rotation;
			
			Destroy(dorberaSwordClone);
			dorberaSwordClone = (GameObject)Instantiate(swordDropBouncer, pos, rot);
			dorberaSwordClone.SetActiveRecursively(true);
			swordDropped = true;
			klerp = 0;
		}
		else if(swordDropped && kani.getAniIdx()==7 && kani.getCurrentFrame()>49) {
			kani.setAnimation(8, true);
			kani.setFrame(0);
			// Sets the 1.1 marker so teella's movement branches stay idle until the check in
			// animation 8 below.
			tlerp = 1.1f;
		}
		else if(kani.getAniIdx()==8 && kani.getCurrentFrame()==kani.getEndFrame()-1) {
			kani.setAnimation(9, false);
			kani.setFrame(0);
			kani.playAnimationForward(false);
			klerp = 0;
		}
		else if(kani.getAniIdx()==8 && kani.getCurrentFrame()>35 && klerp<=1) {
			dorbera.transform.position = Vector3.Lerp(dorberaDest[3].transform.position, dorberaDest[4].transform.position, klerp);
			klerp+=0.04f;

			// About four steps into the move (klerp past 0.12), teella starts animation 6 with
			// playAnimationForward(false) from frame 59. Her retreat branch switches to animation
			// 7 when the frame reaches 0.
			if(tlerp>1 && klerp>0.12f) {
				tlerp = 0;
				tani.setAnimation(6, true);
				tani.playAnimationForward(false);
				tani.setFrame(59);
			}
		}

		else if(kani.getAniIdx()==9 && klerp<=1) {
			dorbera.transform.position = Vector3.Lerp(dorberaDest[4].transform.position, dorberaDest[5].transform.position, klerp);
			klerp+=0.03f;
		}
		else if(kani.getAniIdx()==9) {
			createPuff(dorbera, false);
			createPuff(dorbera, true);
			createPuff(dorbera, false);
			createPuff(dorbera, true);
			// The spell is parented to dorbera while it is mounted to the right hand; it stays in
			// the hand until animation 10 ends.
			SpellBadClone = (GameObject)Instantiate(SpellBad);
			SpellBadClone.SetActiveRecursively(true);
			kani.mount(SpellBadClone.transform, "r_hand_mount");
			SpellBadClone.transform.parent = dorbera.transform;
			kani.setAnimation(10, true);
			kani.playAnimationForward(true);
			kani.setFrame(0);
		}
		else if(kani.getAniIdx()==10 && SpellBadStart==Vector3.zero && kani.getCurrentFrame()==kani.getEndFrame()-1) {
			MeshFilter mf = (MeshFilter)teella.GetComponent(typeof(MeshFilter));
			SpellBadEnd = teella.transform.position + mf.mesh.bounds.center;
			SpellBadClone.transform.LookAt(SpellBadEnd);
			Quaternion rot = SpellBadClone.transform.rotation;
			SpellBadStart = SpellBadClone.transform.position;
			SpellBadEnd+=SpellBadClone.transform.forward*5f;
			SpellBadLerp = 0;

			kani.unmount(SpellBadClone.transform);
			SpellBadClone = (GameObject)Instantiate(SpellBad, SpellBadStart, rot);
			// The next state waits at least 0.5 s after the cast and for animation 10 to reach its
			// last frame again.
			badSpellDelay = Time.time + 0.5f;
		}
		else if(kani.getAniIdx()==10 && SpellBadStart!=Vector3.zero && badSpellDelay<Time.time && kani.getCurrentFrame()==kani.getEndFrame()-1) {
			kani.setAnimation(11, true);
			kani.setFrame(0);
			myArrowMnt = (GameObject)Instantiate(ArrowMnt);
			kani.mount(myArrowMnt.transform, "l_hand_mount");
			myArrowMnt.transform.parent = dorbera.transform;
		}
		
		else if(kani.getAniIdx()==11 && kani.getCurrentFrame()==kani.getEndFrame()-1) {
			// The first arrow is only loosed once teella is in animation 9 and has finished her
			// move (tlerp>1); until then dorbera holds on the last frame.
			if(tani.getAniIdx()==9 && tlerp>1) {
				myArrow1 = (GameObject)Instantiate(Arrow, myArrowMnt.transform.position, dorbera.transform.rotation);
				myArrow1.SetActiveRecursively(true);

				MeshFilter mf = (MeshFilter)teella.GetComponent(typeof(MeshFilter));
				// Aim point: the mesh centre raised 0.5 along teella's up and moved 0.5 toward her
				// back.
				myArrowDest = teella.transform.position + mf.mesh.bounds.center + (teella.transform.up*0.5f) - (teella.transform.forward*0.5f);
				
				myArrow1.transform.LookAt(myArrowDest);
				
				myArrowStart = myArrowMnt.transform.position;
				myArrowLerp = 0;
				kani.unmount(myArrowMnt.transform);
				kani.setAnimation(12, true);
				kani.setFrame(0);
				myArrowMnt = (GameObject)Instantiate(ArrowMnt);
				kani.mount(myArrowMnt.transform, "l_hand_mount");
				myArrowMnt.transform.parent = dorbera.transform;
			}
		}
		else if(kani.getAniIdx()==12 && myArrowLerp>1 && kani.getCurrentFrame()==kani.getEndFrame()-1) {
			myArrow2 = (GameObject)Instantiate(Arrow, myArrowMnt.transform.position, dorbera.transform.rotation);
			myArrow2.SetActiveRecursively(true);
			
			MeshFilter mf = (MeshFilter)teella.GetComponent(typeof(MeshFilter));
			// Aimed 0.83 up, 0.5 back and 0.12 to teella's left of her mesh centre, so it lands
			// apart from the first arrow.
			myArrowDest = teella.transform.position + mf.mesh.bounds.center + (teella.transform.up*0.83f) - (teella.transform.forward*0.5f) - (teella.transform.right*0.12f);;
			
			myArrow2.transform.LookAt(myArrowDest);
			
			myArrowStart = myArrowMnt.transform.position;
			myArrowLerp = 0;
			kani.unmount(myArrowMnt.transform);
			kani.setAnimation(13, true);
			kani.setFrame(0);
		}
	
		//sword control

		if(!swordDropped) {
			// While animation 6 plays the clone copies the held sword's rotation. In animation 7
			// it turns from that rotation toward the bouncer's over about 50 steps, and its
			// position follows the hidden sword throughout.
			if(kani.getAniIdx()==6 || kani.getAniIdx()==7) {
				if(swordDropLerp<=1 && dorberaSwordClone) {
					if(kani.getAniIdx()==7) {
						dorberaSwordClone.transform.rotation = Quaternion.Lerp(swordDropStartRot, swordDropBouncer.transform.rotation, swordDropLerp);
						swordDropLerp+=0.02f;
					}
					else {
						swordDropStartRot = dorberaSword.transform.rotation;
						dorberaSwordClone.transform.rotation = swordDropStartRot;
					}
				}
				
				if(dorberaSwordClone) {
					dorberaSwordClone.transform.position = dorberaSword.transform.position; 
				}
			}
		}

		if(SpellBadStart!=Vector3.zero && SpellBadClone) {
			// The flight takes about 20 steps at 0.05 per step. Once it is past its first step,
			// teella leaves animation 6 for animation 7 played forward.
			if(SpellBadLerp<=1) {
				SpellBadClone.transform.position = Vector3.Lerp(SpellBadStart, SpellBadEnd, SpellBadLerp);
				SpellBadLerp+=0.05f;
				if(tani.getAniIdx()==6 && SpellBadLerp>0.05f) {
					tani.setAnimation(7, true);
					tani.playAnimationForward(true);
					tani.setFrame(0);
				}
			}
			else {
				Destroy(SpellBadClone);
				SpellBadClone = null;
			}
		}

		// Both arrows share myArrowStart, myArrowDest and myArrowLerp. Once myArrow2 exists, only
		// it is moved, and myArrow1 stays where it stopped.
		if(myArrow2) {
			if(myArrowLerp<=1) {
				myArrow2.transform.position = Vector3.Lerp(myArrowStart, myArrowDest, myArrowLerp);
				myArrowLerp+=0.05f;

				if(tani.getAniIdx()==10 && myArrowLerp>=1) {
					tani.setAnimation(11, true);
					StartCoroutine(teellaDropWeapon());
				}
			}
		}
		else if(myArrow1 && myArrowLerp<=1) {
			myArrow1.transform.position = Vector3.Lerp(myArrowStart, myArrowDest, myArrowLerp);
			myArrowLerp+=0.05f;

			if(tani.getAniIdx()==9 && myArrowLerp>=1) {
				tani.setAnimation(10, true);
				currentTeellaPos = teella.transform.position;
				// The first hit sends teella 6 units straight back from where she stands. At 0.002
				// per step in animation 10 this takes about 500 steps, and animation 11 continues
				// the same path at 0.004.
				currentTeellaDest = currentTeellaPos - (teella.transform.forward*6f);
				tlerp = 0;
			}
		}

		
		//teella
		if(tlerp<=1 && tani.getAniIdx()<2) {//backup
			if(tani.getAniIdx()==0) {
				tani.setAnimation(1, true);
			}
			teella.transform.position = Vector3.Lerp(teellaDest[0].transform.position, teellaDest[1].transform.position, tlerp);
			tlerp+=0.01f;
		}
		else if(tani.getAniIdx()==1) {
			tlerp = 0;
			tani.setAnimation(2, true);
		}
		else if(tlerp<=1 && tani.getAniIdx()==4) {
			teella.transform.position = Vector3.Lerp(teellaDest[1].transform.position, teellaDest[2].transform.position, tlerp);
			tlerp+=0.05f;

			// Puffs are limited to one per 0.1 s here, while the animation 6 branch below spawns
			// one every step.
			if(lastPuffTimer<Time.time) {
				lastPuffTimer = Time.time + 0.1f;
				createPuff(teella, false);
			}
		}
		else if(tani.getAniIdx()==4) {
			tani.setAnimation(5, false);
			tani.setFrame(0);
			startTimer = Time.time + 0.05f;
		}
		else if(kani.getAniIdx()==6 && tani.getAniIdx()==5) {
			if(kani.getCurrentFrame()==0) {
				kani.setAnimation(7, true);
			}
		}
		else if(tani.getAniIdx()==6 && tlerp<=1) {
			teella.transform.position = Vector3.Lerp(teellaDest[2].transform.position, teellaDest[1].transform.position, tlerp);
			tlerp+=0.02f;

			createPuff(teella, false); 

			if(tani.getCurrentFrame()==0) {
				tani.setAnimation(7, true);
				tani.playAnimationForward(true);
				tani.setFrame(0);
			}
		}
		else if(tani.getAniIdx()==7 && tlerp<=1) {
			teella.transform.position = Vector3.Lerp(teellaDest[2].transform.position, teellaDest[1].transform.position, tlerp);
			tlerp+=0.02f;
		}
		else if(tani.getAniIdx()==7) {
			// Teella waits in animation 7 until the spell has covered more than a tenth of its
			// flight.
			if(SpellBadLerp>0.1f) {
				tani.setAnimation(8, true);
				tani.setFrame(0);
				tlerp = 0;
			}
		}
		else if(tani.getAniIdx()==8 && tlerp<=1) {
			teella.transform.position = Vector3.Lerp(teellaDest[1].transform.position, teellaDest[3].transform.position, tlerp);
			tlerp+=0.02f;

			// Animation 9 is entered either when the move ends or after frame 49. In the second
			// case the animation 9 branch finishes the same path because tlerp is not reset.
			if(tlerp>1 || tani.getCurrentFrame()>49) {
				createPuff(teella, false);
				createPuff(teella, true);
				createPuff(teella, false);
				createPuff(teella, true);
				
				tani.setAnimation(9, true);
			}
		}
		else if(tani.getAniIdx()==8 && tani.getCurrentFrame()>49) {
			tani.setAnimation(9, true);
		}
		else if(tani.getAniIdx()==9 && tlerp<=1) {
			teella.transform.position = Vector3.Lerp(teellaDest[1].transform.position, teellaDest[3].transform.position, tlerp);
			tlerp+=0.02f;
		}
		else if(tani.getAniIdx()==10 && tlerp<=1) {
			teella.transform.position = Vector3.Lerp(currentTeellaPos, currentTeellaDest, tlerp);
			tlerp += 0.002f;
		}
		else if(tani.getAniIdx()==11 && tlerp<=1) {
			teella.transform.position = Vector3.Lerp(currentTeellaPos, currentTeellaDest, tlerp);
			tlerp += 0.004f;
		}
		else if(tani.getAniIdx()==12 && tlerp<=1) {
			teella.transform.position = Vector3.Lerp(currentTeellaPos, currentTeellaDest, tlerp);
			if(lastPuffTimer<Time.time) {
				lastPuffTimer = Time.time + 0.1f;
				createPuff(teella, false);
			}
			tlerp += 0.02f;
			if(tlerp>1) {
				tani.playAnimationForward(true);
				tani.setAnimation(13, true);
				tani.setFrame(0);
				// A 1 s hold before the bomb throw of animations 13 and 14.
				startTimer = Time.time + 1;
			}
		}
		else if(tani.getAniIdx()==13) { 
			tani.playAnimationForward(true);
			tani.setAnimation(14, true);
			tani.setFrame(0);
			
			myPBombMnt = (GameObject)Instantiate(PBombMnt);
			if(myPBombMnt) {
				myPBombMnt.name = "myPBombMnt";
				myPBombMnt.transform.parent = teella.transform;
				tani.mount(myPBombMnt.transform, "r_hand_mount");
			}
			
		}
		else if(tani.getAniIdx()==14) {
			// At frame 51 the bomb replaces its mount and is aimed at dorbera's position plus his
			// mesh's local bounds centre. If the animation reaches its last frame first, it
			// continues as animation 15 from frame 50.
			if(myPBombMnt!=null && tani.getCurrentFrame()>50) {
				myPBomb = (GameObject)Instantiate(PBomb, myPBombMnt.transform.position, teella.transform.rotation);

				tani.unmount(myPBombMnt.transform);
				Destroy(myPBombMnt);
				myPBombMnt = null;
				
				MeshFilter mf = (MeshFilter)dorbera.GetComponent(typeof(MeshFilter));
				myPBombDest = dorbera.transform.position + mf.mesh.bounds.center;
				
				myPBomb.transform.LookAt(myPBombDest);
				
				myPBombStart = myPBomb.transform.position;
				myPBombLerp = 0;
			}
			else if(tani.getEndFrame()-1==tani.getCurrentFrame()) { 
				tani.setAnimation(15, true);
				tani.setFrame(50);
			}

		}
		if(myPBomb!=null) {
			myPBombLerp+=0.01f;
			myPBomb.transform.position = Vector3.Lerp(myPBombStart, myPBombDest, myPBombLerp);
			// The bomb is blown up at 90% of the way, after about 90 steps. Unity's null check
			// then reports the destroyed bomb as null, which ends this block.
			if(myPBombLerp>=0.9f) {
				projectile p = (projectile)myPBomb.GetComponent(typeof(projectile));
				myPBombExplosion = (GameObject)Instantiate(p.explodeFX, myPBomb.transform.position, myPBomb.transform.rotation);
				Destroy(myPBomb);
			}
		}

		if(teellaHeadPos<3) {
			teellaHeadRot();
		}
		else if(teellaHeadStartTimer<Time.time && teellaHeadPos==3) {
			if(teellaHeadLerp==0) {
				teellaHeadStartTimer = Time.time + 1f;
			}
			teellaHeadRot();
		}
		else if(teellaHeadStartTimer<Time.time && teellaHeadPos==4) {
			if(teellaHeadLerp==0) {
				teellaHeadStartTimer = Time.time + 1f;
			}
			teellaHeadRot();
		}
	}

	/// <summary>
	/// Sets the head node to a blend of the current stage's start and destination Euler rotations,
	/// then advances the blend by that stage's speed. Past 1 it moves to the next stage with the
	/// blend reset to 0. For example, a speed of 0.05 gives about 21 calls per stage, counting the
	/// one that advances it.
	/// </summary>
	void teellaHeadRot() {
		if(teellaHeadLerp<=1) {
			Quaternion q = Quaternion.Euler(teellaHeadStart[teellaHeadPos]);
			Quaternion q2 = Quaternion.Euler(teellaHeadDest[teellaHeadPos]);

			headNodeRot[0] = Quaternion.Lerp(q, q2, teellaHeadLerp);
			tani.setDorberaNodeInfo(teellaHeadNodeIDX, headNodeRot);

			teellaHeadLerp+=teellaHeadLerpSpeed[teellaHeadPos];
		}
		else {
			teellaHeadPos++;
			teellaHeadLerp = 0;
		}
	}

	void RotateTowardsTarget(GameObject obj, Vector3 rotTargetPos)   {
		// Atan2 of the target's local x and z gives its signed yaw from the object's forward,
		// positive to the right. The turn is capped at 200 degrees per second, so a target 30
		// degrees right with a 0.02 s step turns the object 4 degrees this step.
		Vector3 targetPoint = obj.transform.InverseTransformPoint(rotTargetPos);  
		float angle         = Mathf.Atan2(targetPoint.x, targetPoint.z) * Mathf.Rad2Deg;  
		float rotationSpeed = 200f * Time.deltaTime;
		float angleRotation = Mathf.Clamp(angle, -rotationSpeed, rotationSpeed);
		obj.transform.Rotate (0f, angleRotation, 0f);
	}

	/// <summary>
	/// Paired with the sparks activation in FixedUpdate; hides them again after 0.35 s.
	/// </summary>
	System.Collections.IEnumerator sparksOff() {
		yield return new WaitForSeconds(.35f);
		sparks.SetActiveRecursively(false);
	}

	System.Collections.IEnumerator teellaDropWeapon() {
		yield return new WaitForSeconds(.35f);

		Vector3 pos = teellaWeapon.transform.position;
		Quaternion rot = teellaWeapon.transform.rotation;
		// Teella's weapon is hidden and replaced by a world-scaled copy that gets a box collider
		// and a 2 kg rigidbody, so physics drops it. 0.35 s later teellaBoom fires.
		teellaSwordClone = (GameObject)Instantiate (teellaWeapon, pos, rot);
		teellaWeapon.renderer.enabled = false;
		teellaSwordClone.transform.localScale = teellaWeapon.transform.lossyScale;

		BoxCollider bc = (BoxCollider)teellaSwordClone.AddComponent(typeof(BoxCollider));
		bc.center = new Vector3(-1.2f, 0f, 0.09f);
		bc.size = new Vector3(2.2f, 0.1f, 0.3f);
		
		Rigidbody rb = (Rigidbody)teellaSwordClone.AddComponent(typeof(Rigidbody));
		rb.mass = 2;

		StartCoroutine(teellaBoom());
		
	}

	System.Collections.IEnumerator teellaBoom() {
		yield return new WaitForSeconds(.35f);

		// Two explosion instances are spawned at each arrow, and myArrowExplosion keeps only the
		// last of them, which reset destroys. The arrows are then removed and teella starts
		// animation 12 with playAnimationForward(false).
		myArrowExplosion = (GameObject)Instantiate(ArrowExplosion, myArrow1.transform.position, teella.transform.rotation);
		myArrowExplosion = (GameObject)Instantiate(ArrowExplosion, myArrow1.transform.position, teella.transform.rotation);
		
		myArrowExplosion = (GameObject)Instantiate(ArrowExplosion, myArrow2.transform.position, teella.transform.rotation);
		myArrowExplosion = (GameObject)Instantiate(ArrowExplosion, myArrow2.transform.position, teella.transform.rotation);
		
		Destroy(myArrow1);
		Destroy(myArrow2);

		tani.setAnimation(12, true);
		tani.setFrame(0);
		tani.playAnimationForward(false);
	}

	void createPuff(GameObject ixlenia, bool useRight) {
		string str = "DirtFootPuffLeft";
		if(useRight) {
			str = "DirtFootPuffRight";
		}

		// The IxleniaSelect on "_PlayerSelect" is looked up once and cached in ks for later puffs.
		if(ks==null) {
			ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		}
		GameObject obj = (GameObject)Instantiate(ks.LoadResource("FX", str, typeof(GameObject)));
		if(obj) {
			// TransformPoint includes rotation and scale: a unit-scale character at the origin
			// facing +z gets its puff at (0,0,1).
			Vector3 pos = ixlenia.transform.TransformPoint(Vector3.forward);
			obj.transform.position = pos;
		}
	}
	void switchCamera() {
		// Shows "Camera"+currentCam, wrapping to Camera0 when that name is not found, then
		// advances the index. With Camera0 to Camera2 present and currentCam at 3, Camera0 is
		// shown and currentCam becomes 1. Any spline following stops.
		cameraName = "Camera"+currentCam;
		followCam=false;
		followThisCam=null;
		GameObject obj = GameObject.Find(cameraName);
		if(!obj) {
			currentCam = 0;
			cameraName = "Camera"+currentCam;
			obj = GameObject.Find(cameraName);
		}

		if(obj) {
			mainCamera.transform.position = obj.transform.position;
			mainCamera.transform.rotation = obj.transform.rotation;
			
			// cameraName stays set to the shown camera, and the F key toggles the spline on that
			// camera.
			Debug.Log(cameraName);

			currentCam++;
			
		}
	}
}
