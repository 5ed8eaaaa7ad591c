using UnityEngine;

// fades the tint of its object's materials: every delay seconds the colour (alpha too) is multiplied by factor
public class TintTextureFader : MonoBehaviour
{
	public float delay = 0.1f;
	public float factor = 0.8f;

	float nextFade;

	void Update()
	{
		if (nextFade > Time.time)
			return;
		nextFade = Time.time + delay;
		foreach (Material mat in renderer.materials)
		{
			mat.color = mat.color * factor;
		}
	}
}
