// Unity engine stand-in: the Unity Standard Assets image effects the game names (camera scripts); they keep their settings and draw nothing.
using UnityEngine;

public class DepthOfField : MonoBehaviour
{
	public void turnOn(bool on) { enabled = on; }
}

public class SepiaToneEffect : MonoBehaviour { }

public class NoiseEffect : MonoBehaviour
{
	public float grainIntensityMin = 0.1f;
	public float grainIntensityMax = 0.2f;
}

public class ColorCorrectionEffect : MonoBehaviour
{
	public float rampOffsetG;
	public float rampOffsetB;
}

public class MotionBlur : MonoBehaviour { }

public class GlowEffectIsland : MonoBehaviour
{
	public float glowIntensity = 1.5f;
	public int blurIterations = 3;
	public Color glowTint = new Color(1f, 1f, 1f, 0f);
}

public class BoostColors : MonoBehaviour
{
	public Color blackLevel = Color.black;
}
