using UnityEngine;

// on the object "FPS": counts the frames a second and prints the rate in the screen's corner while printFPS is on
public class FPSCounter : MonoBehaviour
{
    public bool printFPS = true;
    public float updateInterval = 0.5f;

    private int frames = 0;
    private float intervalStart = 0;
    private string fpsText = "";

    void Update()
    {
        ++frames;
        float now = Time.realtimeSinceStartup;
        if (now - intervalStart >= updateInterval)
        {
            fpsText = (frames / (now - intervalStart)).ToString("f1") + " FPS";
            frames = 0;
            intervalStart = now;
        }
    }

    void OnGUI()
    {
        if (printFPS)
        {
            GUIStyle style = new GUIStyle();
            style.normal.textColor = Color.white;
            GUI.Label(new Rect(5, 5, 100, 20), fpsText, style);
        }
    }
}
