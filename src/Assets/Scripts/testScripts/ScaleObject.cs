/*
 * Changes localScale by the same amount on all three axes each physics step, moving from
 * startScale toward endScale, and pauses while the renderer is disabled. With cycle on, reaching
 * the end swaps the two scales and reverses the speed, so the scale ping-pongs. With deleteIt, the
 * object is destroyed once the scale equals endScale.
 */
using UnityEngine;

public class ScaleObject : MonoBehaviour
{
	public Vector3 startScale;
	public Vector3 endScale;
	public float scaleSpeed;
	public bool deleteIt = false;
	public bool cycle = true;
	public bool useTimeDelta = false;
	
	private void Start ()
	{
		transform.localScale = startScale; 
	}
	
	private void OnEnable ()
	{
		transform.localScale = startScale; 
	}
	
	private void FixedUpdate ()
	{
		if (renderer && !renderer.enabled)
		{ 
			return;
		}

		if ((deleteIt && transform.localScale != endScale) || !deleteIt)
		{
			Vector3 vec = transform.localScale;
			if (useTimeDelta)
			{
				vec += scaleSpeed * Time.deltaTime * Vector3.one;
			}
			else
			{
				vec += scaleSpeed * Vector3.one;
			}
			
			// Overshoot is judged on x alone and snaps to endScale: at 0.9 with speed 0.2 and end
			// 1, the step gives 1.1, so the scale is set to 1.
			if (scaleSpeed < 0 && vec.x < endScale.x)
			{
				vec = endScale;
				if (cycle)
				{
					Vector3 tvec = startScale;
					startScale = endScale;
					endScale = tvec;
					scaleSpeed *= -1;
				}
			}
			else if (scaleSpeed > 0 && vec.x > endScale.x)
			{
				vec = endScale;
				if (cycle)
				{
					Vector3 tvec = startScale;
					startScale = endScale;
					endScale = tvec;
					scaleSpeed *= -1;
				}
			}
			
			transform.localScale = vec; 
		}
		else if (deleteIt)
		{
			DestroyObject(gameObject);
		}
	}
}
