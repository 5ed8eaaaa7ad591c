using UnityEngine;

// Renders this camera's view with full white ambient light, then restores the scene's ambient light.

public class invDragNdrop :MonoBehaviour  {
Color alight =Color.white;
void Start () 
    {
    alight=RenderSettings.ambientLight;
	}
void OnPreRender () 
    {
    // Re-read every frame, so ambient changes made elsewhere survive the swap to white.
    alight=RenderSettings.ambientLight;
    RenderSettings.ambientLight=Color.white;
    }

void OnPostRender () 
    { RenderSettings.ambientLight=alight;
    }
}
