/*
 * Draws a main menu in OnGUI every frame: four full-screen image layers, with cam2 rendered before
 * the third and cam before the fourth, an optional black overlay, and a hover texture for each
 * button under the mouse. Releasing the action button over a button runs that button's case by
 * index: 0 shows the loading screen and loads a level, 1 quits, 2 opens options, and 3 leaves full
 * screen and opens a web page. FixedUpdate spawns twinkle copies at random times. Start must fetch
 * mo and ks before OnGUI can use them.
 */
using UnityEngine;

public class demoMainMenu : MonoBehaviour {

    /// <summary>
    /// buttons, buttonPos and buttonDim are matched by index, and the loop runs to
    /// buttonPos.Length, so the other two must be at least that long.
    /// </summary>
    public Texture2D[] buttons;
    public Vector2[] buttonPos;
    public Vector2[] buttonDim;
    public Texture2D loadingScreen;
    /// <summary>
    /// OnGUI reads indices 0 to 3, so at least four images are needed.
    /// </summary>
    public Texture2D[] images;
    public GameObject[] twinkle;
    public Texture2D blk;
    public Camera cam;
    public Camera cam2;
    private Rect bgRect;
    private bool useBlack = false;
    private Rect blkRect;

    private MouseOver3D mo;
    private IxleniaSelect ks;
    private bool isLoading;
    private bool showOptions;
    private float urlTimer;
	private float lastTwinkleTime;

    void Start()
    {
        mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
        ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
        bgRect = new Rect(0.0f, 0.0f, Screen.width, Screen.height);
        blkRect = bgRect;
    }

    void OnGUI()
    {
        Vector3 mousePos = Input.mousePosition;
        // Input.mousePosition counts y from the bottom of the screen while GUI rects count from
        // the top, so y is flipped before hit-testing.
        mousePos.y = Screen.height - mousePos.y;
        GUI.DrawTexture(bgRect, images[0], ScaleMode.StretchToFill);
        GUI.DrawTexture(bgRect, images[1], ScaleMode.StretchToFill);
        cam2.Render();
        GUI.DrawTexture(bgRect, images[2], ScaleMode.StretchToFill);
        cam.Render();
        GUI.DrawTexture(bgRect, images[3], ScaleMode.StretchToFill);
        if (useBlack)
        {
            GUI.DrawTexture(blkRect, blk, ScaleMode.StretchToFill);
        }
        for (int i = 0; i < buttonPos.Length; ++i)
        {
            Rect mrect = new Rect(buttonPos[i].x, buttonPos[i].y, buttonDim[i].x, buttonDim[i].y);
            if(mo.isMouseOverButton(mousePos, mrect))
            {
                GUI.DrawTexture(mrect, buttons[i]);
                if (IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.actionButton))
                {
                    switch (i)
                    {
                        case 0:
                            DrawLoadingScreen();
                            ks.LoadLevel("kreation", loadingScreen);
                            isLoading = true;
                            break;
                        case 1:
                            Application.Quit();
                            break;
                        case 2:
                            showOptions = true;
                            mo.setDrawOptions();
                            break;
                        case 3:
                            // urlTimer holds the earliest time the page may open again; a click at
                            // 10.0s sets it to 11.0s, so further clicks before then do nothing.
                            if(urlTimer < Time.time)
                            {
                                urlTimer = Time.time + 1;
                                if(Screen.fullScreen)
                                {
                                    Screen.fullScreen = false;
                                }
                                Application.OpenURL("http://www.game-homepage.example/");
                            }
                            break;
                    }
                }
            }
        }
        // While loading, the loading screen is redrawn each frame and mouse handling and options
        // are skipped, but mo.doGUI still runs.
        if(isLoading)
        {
            DrawLoadingScreen();
        }
        else
        {
            if(showOptions)
            {
                // showOptions stays set only while mo.MenuDrawOptions returns true.
                showOptions = mo.MenuDrawOptions();
            }
            mo.handleMouse();
        }
        mo.doGUI();
    }

    void DrawLoadingScreen()
    {
        Rect fRect = new Rect(0.0f, 0.0f, Screen.width, Screen.height);
        GUI.DrawTexture(fRect, blk, ScaleMode.StretchToFill);
        GUI.DrawTexture(bgRect, loadingScreen, ScaleMode.StretchToFill);
    }

	void FixedUpdate()
	{

        if (lastTwinkleTime < Time.time)
        {
			// The next spawn comes between 0 and 10 seconds later.
			lastTwinkleTime = Time.time + (Random.value * 10);
			int index = (int)(Random.value * 3);
			GameObject go = (GameObject)Instantiate(twinkle[index]);
            go.active = true;
        }

	}
}
