/*
 * Saves a numbered PNG screenshot when the screenshot button is pressed. It hides the FPS readout,
 * found on a GameObject named "FPS" in any letter case, for half a second around the capture.
 */
using UnityEngine;
using System.Collections;
using System.IO;

public class TakeScreenshot : MonoBehaviour {
	int screenshotCount = 0;
    private FPSCounter  fps;

    private bool screenieInProgress;
    // Use this for initialization
    void Start()
    {
        string str = "FPS";
        Object[] objs = Object.FindObjectsOfType(typeof(GameObject));
        GameObject     obj = null;
        
        foreach(GameObject go in objs)
        {
            if(go.name.ToLower().Equals(str.ToLower() ) == true)
            {
                obj = go;
                break;
            }
        }

        if(obj != null)
        {
            fps = (FPSCounter)obj.GetComponent( typeof(FPSCounter) );
        }
    }
   

    void FixedUpdate()
    {
        if(IxleniaInput.input.getButtonDown(IxleniaInput.KI_Keys.screenShot) && screenieInProgress == false)
        {
            screenieInProgress = true;
            string name;
            // Numbering skips names already on disk: with screenshot1.png and screenshot2.png
            // present, the first press writes screenshot3.png.
            do
            {
                screenshotCount += 1;
                name = "screenshot" + screenshotCount.ToString() + ".png";
            }
            while(System.IO.File.Exists(name));

            bool    restoreFPS = false;
            if(fps)
            {
                if(fps.printFPS)
                {
                    restoreFPS = true;
                }
                fps.printFPS = false;
            }
            Application.CaptureScreenshot(name);

            // screenieInProgress blocks new presses until restartFPS clears it 0.5 seconds later.
            // The FPS readout is put back only if it was showing before.
            StopAllCoroutines();
            // restart fps
            StartCoroutine(restartFPS(restoreFPS));
        }
    }
    IEnumerator restartFPS(bool showFPS)
    {
        yield return new WaitForSeconds(0.5f);
        if(fps)
        {
            fps.printFPS = showFPS;
        }
        screenieInProgress = false;
    }
}
