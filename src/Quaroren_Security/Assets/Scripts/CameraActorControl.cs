/*
 * Plays a scripted camera sequence. After delayTime seconds it starts the FollowSpline on this
 * object and plays its audio. Each physics step then compares the spline's current index with
 * authored index lists. Matches in turn send every actor walking forward while turning toward a
 * target, and switch MotionBlur components on or off.
 */
using UnityEngine;
using System.Collections;

public class CameraActorControl : MonoBehaviour
{
	public bool printIDX;
	public GameObject[] actors;
	public int[] moveToIDX;
	public Transform[] moveToTargets;
	public int[] cameraFXIDX;
	public Component[] cameraFXIDXType;
	public bool[] cameraFXEnabled;
	private int currentFXIDX;
	private int currentMoveTo;
	private IxleniaControls[] kc;
	private IxleniaAttack[] ka;
	private bool[] faceTarget;
	private FollowSpline fs;
	private Transform target;
	private AudioSource As;
	/// <summary>
	/// Cleared in Start when actors is empty, so FixedUpdate returns at once and no components are
	/// looked up.
	/// </summary>
	private bool Enabled = true;
	private float rotateSpeed = 200f;
	public float delayTime = 3.5f;
	private int lastIDX = -1;

	void Start () 
	{
		if(actors.Length == 0)
		{
			Enabled = false;
		}

		if(Enabled)
		{
			fs = (FollowSpline)GetComponent(typeof(FollowSpline));

			kc = new IxleniaControls[actors.Length];
			ka = new IxleniaAttack[actors.Length];
			faceTarget = new bool[actors.Length];

			for(int i = 0; i < actors.Length; i++)
			{
				kc[i] = (IxleniaControls)actors[i].GetComponent(typeof(IxleniaControls));
				ka[i] = (IxleniaAttack)actors[i].GetComponent(typeof(IxleniaAttack));
				faceTarget[i] = false;
			}

			As = (AudioSource)GetComponent(typeof(AudioSource));
			// Stays off until startIntro enables it after the delay, so the camera's movement and
			// the audio start together.
			fs.enabled = false;
			StartCoroutine(startIntro());
		}
	}

	IEnumerator startIntro()
	{
		yield return new WaitForSeconds(delayTime);

		fs.setStartTime(Time.time);
		fs.enabled = true;
		As.Play();
	}

	void FixedUpdate () 
	{
		if(!Enabled)
		{
			return;
		}

		for(int i = 0; i < actors.Length; i++)
		{
			if(target && faceTarget[i])
			{
				RotateTowardsPosition(actors[i].transform, target.position, rotateSpeed);
			}
		}


		// moveToIDX and moveToTargets are paired by currentMoveTo. The entries fire in order, each
		// only once, on a step where the spline's index equals the entry.
		if(moveToTargets.Length > 0 && currentMoveTo < moveToTargets.Length)
		{
			if(moveToIDX[currentMoveTo] == fs.getCurrentIDX())
			{
				target = moveToTargets[currentMoveTo];

				for(int i = 0; i < actors.Length; i++)
				{
					faceTarget[i] = true;
					kc[i].setVertMove(1f);
				}

				currentMoveTo++;
			}
		}

		if(cameraFXIDX.Length > 0 && currentFXIDX < cameraFXIDX.Length)
		{
			if(cameraFXIDX[currentFXIDX] == fs.getCurrentIDX())
			{
				// For this cast to work, each cameraFXIDXType entry must be a MotionBlur.
				MotionBlur mb = (MotionBlur)cameraFXIDXType[currentFXIDX];
				mb.enabled = cameraFXEnabled[currentFXIDX];
				currentFXIDX++;
			}
		}

		if(lastIDX != fs.getCurrentIDX())
		{
			lastIDX = fs.getCurrentIDX();
		}
	}

	float RotateTowardsPosition (Transform tr, Vector3 targetPos, float rotateSpeed) 
	{
		Vector3 relative = tr.InverseTransformPoint( targetPos);
		// Gives the signed yaw to the target in the actor's local space. For example, a target
		// directly to the right gives 90.
		float angle = Mathf.Atan2( relative.x, relative.z) * Mathf.Rad2Deg;
		
		// Caps the turn per step. With rotateSpeed 200 and a 0.02 s step, the actor turns at most
		// 4 degrees.
		float _maximumRotation = rotateSpeed * Time.deltaTime;
		float angleReduced = Mathf.Clamp( angle, -_maximumRotation, _maximumRotation);
		
		tr.Rotate( 0, angleReduced, 0);

		return angle;
	}
	
	void OnGUI()
	{
		if(printIDX)
		{
			GUILayout.Label(" IDX: " + fs.getCurrentIDX() + " SPD: " + fs.getCurrentSpeed());
		}
	}
}
