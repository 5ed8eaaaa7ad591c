using UnityEngine;

// on a character's portrait camera (the HUD head shot): lights the portrait up while the mouse is over it
public class AvatarHudCam : MonoBehaviour {

    private Light highLight;

    void Start() {
        highLight = (Light)GetComponentInChildren(typeof(Light));
        if (highLight)
            highLight.enabled = false;
    }

    public void setHighLight(bool inBool) {
        if (highLight)
            highLight.enabled = inBool;
    }
}
