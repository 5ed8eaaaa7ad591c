/*
 * Pulses this object's light intensity up and down by incrementSpeed each physics step, turning
 * around once it passes maxUp or drops below maxDown.
 */
using UnityEngine;

public class LightGlowPulse : MonoBehaviour 
{
	private float clr =  0.0f;
	public float maxUp = 1.9f;
	public float maxDown = 0.3f;
	public float incrementSpeed = 0.01f;
	private bool goUp = true;
		
	void FixedUpdate() 
	{
		if(goUp)
		{
			clr += incrementSpeed;
			if(clr > maxUp)
			{
				goUp = false;
			}
		}
		else
		{
			clr -= incrementSpeed;
			if(clr < maxDown)
			{
				goUp = true;
			}
		}

		Light ps = gameObject.light;
		if(ps)
		{
			ps.intensity = clr;
		}
	}
}
