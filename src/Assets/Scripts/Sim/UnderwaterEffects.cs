using UnityEngine;

// on "Player_Camera": the water of the level and the look under it. IxleniaControls swims below waterSurface and
// tells this whether the player is in the water and whether the view is under water.
public class UnderwaterEffects : MonoBehaviour
{
	public Transform waterSurface;
	public GameObject simpleWater;		// shown while the player is in the water
	public GameObject complexWater;		// the reflecting water, shown otherwise
	public Color underWaterFog = new Color(0.1f, 0.3f, 0.4f, 1f);

	bool isUnderWater;
	Color normalFog;

	public void setIsInWater(bool inBool)
	{
		if (simpleWater && complexWater)
		{
			simpleWater.active = inBool;
			complexWater.active = !inBool;
		}
	}

	public void setIsUnderWater(bool inBool)
	{
		if (inBool == isUnderWater)
			return;
		isUnderWater = inBool;
		if (isUnderWater)
		{
			normalFog = RenderSettings.fogColor;
			RenderSettings.fogColor = underWaterFog;
		}
		else
		{
			RenderSettings.fogColor = normalFog;
		}
	}

	// the day's light (GameTime) sets the fog now and then: under water the water's fog stays, the day's is kept for after
	void LateUpdate()
	{
		if (isUnderWater && RenderSettings.fogColor != underWaterFog)
		{
			normalFog = RenderSettings.fogColor;
			RenderSettings.fogColor = underWaterFog;
		}
	}
}
