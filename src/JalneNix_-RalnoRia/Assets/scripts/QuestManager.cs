/*
 * Runs quest progress for one scene at a time and the score window shown when leaving an area.
 * setDefaults activates the scenes entry named after the scene number and checks its ActStatus
 * children for completion. FixedUpdate then, once a second, advances act when the watched
 * ActStatus completes and wakes the ActStatus for the next act. showAreaScore opens the window
 * that OnGUI draws through the MouseOver3D on the player camera; its button awards XP and loads
 * the next level. Act and scene numbers are kept in step with the IxleniaSelect found in Start.
 */
using UnityEngine;

public class QuestManager : MonoBehaviour {

    public Font scoreFont;
    public Texture2D chestImage;
    public Texture2D breakableImage;
    public Texture2D aisImage;
    public Texture2D tomeImage;
    public Texture2D avatarBorder;
    public Texture2D questImage;

    public GameObject[] scenes;

    /// <summary>
    /// Matched against scene object names, so scene 2 activates the object named "2".
    /// </summary>
    private int		scene = 1;
    private int		act;
    private bool		sceneComplete;

    public bool		showScore;
    private MouseOver3D 	mo;

    private IxleniaSelect ks;


    public int getScene()
    {
        return scene;
    }


    /// <summary>
    /// Must run after Start, since startScene reads ks.gameAct and ks is looked up there. closeAll
    /// first hides every scene so only the chosen one stays active.
    /// </summary>
    public void	setDefaults(int inScene, int inAct)
    {
        scene = inScene;
        act = inAct;

        // get mouse over class
        GameObject camera = GameObject.Find("Player_Camera");

        mo = (MouseOver3D)camera.GetComponent( typeof(MouseOver3D) );
        closeAll();
        startScene();
    }

    void startScene()
    {
        if(scenes != null)
        {
            string str = scene.ToString();
            for(int i = 0; i < scenes.Length; i++)
            {
                // The first name match wins. With no match, nothing is activated and
                // currentSceneObj keeps its earlier value.
                if(scenes[i].name.Equals(str))
                {
                    scenes[i].SetActiveRecursively(true);
                    currentSceneObj = scenes[i];

                    Component[]	actStatus = currentSceneObj.GetComponentsInChildren(typeof(ActStatus));
                    bool		isComplete = true;

                    // The scene counts as complete only when every ActStatus act is below gameAct.
                    // Acts 3, 4 and 5 with gameAct 6 are complete; with gameAct 5 they are not. A
                    // scene with no ActStatus at all counts as complete.
                    for(int j = 0; j < actStatus.Length; j++)
                    {
                        ActStatus	as1 = (ActStatus)actStatus[j];
				
                        if(as1.act >= ks.gameAct)
                        {
                            isComplete = false;
                            break;
                        }
                    }

                    if(isComplete)
                    {
                        showScore = true;
                        sceneComplete = true;
                    }
                    else
                    {
                        showScore = true;
                        sceneComplete = false;
                    }
                    break;
                }
            }
        }
    }

    void	closeAll()
    {
        if(scenes != null)
        {
            for(int i = 0; i < scenes.Length; i++)
            {
                if(scenes[i] != null)
                {
                    scenes[i].SetActiveRecursively(false);
                }
            }
        }
    }
	// Use this for initialization
	void Start ()
    {
        if(GameObject.Find("_PlayerSelect"))
        {
            ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent( typeof(IxleniaSelect));
        }

        closeAll();

         
	}

    private float	lastTimer;
    /// <summary>
    /// Act last looked up in FixedUpdate. It starts at 0, so any other act set by setDefaults
    /// triggers the first lookup.
    /// </summary>
    private int lastAct;

    /// <summary>
    /// Cleared once it completes, so one completion advances act only once.
    /// </summary>
    private ActStatus currentActStatus;
    private GameObject currentSceneObj;

	void FixedUpdate ()
    {
        if(	sceneComplete == true	||
            lastTimer > Time.time 	)
        {
            return;
        }

        lastTimer = Time.time + 1;

        if(currentActStatus != null)
        {
            if(currentActStatus.complete == true)
            {
                // Local act and ks.gameAct advance together, so the completeness check below sees
                // the new act.
                act++;
                ks.gameAct = act;

                // At act 9, gameAct goes one further, to 10, while act stays 9.
                if(act == 9)
                {
                    ks.gameAct++;
                }
                if(gameObject.audio)
                {
                    gameObject.audio.Stop();
                    gameObject.audio.Play();
                }

                Component[]	actStatus = currentSceneObj.GetComponentsInChildren(typeof(ActStatus));
                bool 		isComplete = true;

                // Same rule as startScene, now against the advanced gameAct. Once it is true,
                // FixedUpdate returns at its first check.
                for(int j = 0; j < actStatus.Length; j++)
                {
				    ActStatus	as1 = (ActStatus)actStatus[j];

                    if(as1.act >= ks.gameAct)
                    {
                        isComplete = false;
                        break;
                    }
                }

                sceneComplete = isComplete;

                currentActStatus = null;
            }
        }

        // Entered after a completion or after setDefaults changes act. The first ActStatus whose
        // act equals it becomes the one watched; with no match, none is picked.
        if(lastAct != act)
        {
            lastAct = act;
            
            if(currentSceneObj != null)
            {
                Component[]	actStatus = currentSceneObj.GetComponentsInChildren(typeof(ActStatus));

                for(int i = 0; i < actStatus.Length; i++)
                {
				    ActStatus	as1 = (ActStatus)actStatus[i];
                    if(as1.act == act)
                    {
                        currentActStatus = as1;
                        foreach(MonoBehaviour step in as1.GetComponentsInChildren(typeof(MonoBehaviour))) step.enabled = true;	// its steps, asleep if the scene woke before their act
                        break;
                    }
                }
            }
        }
	}

    bool	drawScore;

    /// <summary>
    /// drawScore is only set by showAreaScore. The 1024x768 window is centred: on a 1920x1080
    /// screen its corner is at 448, 156.
    /// </summary>
    void OnGUI()
    {
        if(drawScore)
        {
            Rect r = new Rect(Screen.width * 0.5F - 1024/2, Screen.height * 0.5F - 768/2, 1024, 768		);
            bool hasFocus = true;

            mo.drawWindowEX(0, out hasFocus, r, scoreWindow, null, true, false);
            mo.handleMouse();
        }
    }

    /// <summary>
    /// Positions here are relative to the window's top-left, while rpos is the window in screen
    /// space. Nothing is drawn without a scene object, mo.play or a QuestScene.
    /// </summary>
    void	scoreWindow(Rect rpos, bool hasFocus)
    {
        if(currentSceneObj == null)
        {
            return;
        }

        Texture2D btn1 = (Texture2D)mo.play;
        if(btn1 == null)
        {
            return;
        }
        QuestScene	quest = (QuestScene)currentSceneObj.GetComponent(typeof(QuestScene) );

        if(quest == null)
        {
            return;
        }

        Vector3 finalPos = Input.mousePosition;
        finalPos.y = Screen.height - finalPos.y;

        GUIStyle gs = new GUIStyle();
        gs.alignment = TextAnchor.MiddleCenter;
        gs.font = scoreFont;
        GUIStyleState	gsNormal = gs.normal;

        Color textCol = new Color(210, 210,210, 255);

        gsNormal.textColor = textCol;

        // The button is centred horizontally, with its top edge 80 pixels above the window bottom.
        // adjPos adds the window origin so the button can be tested against the screen-space
        // mouse, whose y was flipped above to count from the top.
        Rect	butPos = new Rect(
            (rpos.width * 0.5f) - (btn1.width * 0.5F),
            rpos.height - 80,
            (float)btn1.width,
            (float)btn1.height		);
        Rect	adjPos = butPos;

        // adjust press point from current screen pos
        adjPos.x += rpos.x;
        adjPos.y += rpos.y;

        if(mo.isMouseOverButton(finalPos, adjPos, null) == true)
        {
            btn1 = (Texture2D)mo.play_down;
        }

        // Awards the XP, moves ks to the next scene and loads the level and image saved by
        // showAreaScore.
        if(GUI.Button(butPos, btn1, gs) == true)
        {
            quest.giveSceneXP();
            showScore = false;
            ks.gameScene = scene + 1;
            ks.LoadLevel(levelToLoad, imageToShow);
        }

        // chests
        Rect	ttlPos = new Rect(64, 64, 128, 128);
        // Counters sit in a fixed grid at 64,64, 544,64, 64,224 and 544,224, then quest items at
        // 384,392. An empty list leaves its slot blank rather than shifting the rest.
        if(quest.chestObj != null && quest.chestObj.Length > 0)
        {
            GUI.Box(ttlPos, chestImage, gs);
            Rect	strPos = ttlPos;
            strPos.width = 512;
            strPos.height = 128;

            string str = quest.totalFound_Chests() + " / "
            + quest.total_Chests();
            GUI.Label(strPos, str, gs);
        }

        // breakables
        ttlPos.x += 480;
        if(quest.breakableObj != null && quest.breakableObj.Length > 0)
        {
            GUI.Box(ttlPos, breakableImage, gs);
            Rect	strPos = ttlPos;
            strPos.width = 512;
            strPos.height = 128;

            string str = quest.totalFound_Breakables() + " / "
            + quest.total_Breakables();
            GUI.Label(strPos, str, gs);
        }

        // ais
        ttlPos.x = 64;
        ttlPos.y += 160;
        if(quest.ais != null && quest.ais.Length > 0)
        {
            GUI.Box(ttlPos, aisImage, gs);
            Rect	strPos = ttlPos;
            strPos.width = 512;
            strPos.height = 128;

            string str = quest.totalFound_Spawners() + " / "
            + quest.total_Spawners();
            GUI.Label(strPos, str, gs);
        }

        // tomes
        ttlPos.x += 480;
        if(quest.tomes != null && quest.tomes.Length > 0)
        {
            GUI.Box(ttlPos, tomeImage, gs);
            Rect	strPos = ttlPos;
            strPos.width = 512;
            strPos.height = 128;

            string str = quest.totalFound_Tomes() + " / "
            + quest.total_Tomes();
            GUI.Label(strPos, str, gs);
        }

        // quest items
        ttlPos.y += 168;
        ttlPos.x = 384;
        if(quest.totalQuestItems > 0)
        {
            GUI.DrawTexture(ttlPos, questImage, ScaleMode.ScaleAndCrop);
            Rect	strPos = ttlPos;
            strPos.width = 512;
            strPos.height = 128;

            string str = quest.totalQuestItemsFound + " / "
            + quest.totalQuestItems;
            GUI.Label(strPos, str, gs);
        }

        Camera cam = ks.getAVCam(0);
        if(cam != null)
        {
            // The avatar camera is given a 128x128 viewport, rendered once with only depth cleared
            // so it draws over the GUI, then restored. Camera rects count y from the bottom, so
            // its bottom edge lands 122 pixels and its top 250 pixels above the window bottom.
            // This matches the border drawn at rpos.height - 250.
            Rect oldPort = cam.pixelRect;

            Rect camPort = rpos;
            camPort.x+= 320;
            camPort.y = Screen.height - rpos.y - (rpos.height - 122);
            camPort.width = 128;
            camPort.height = 128;

            cam.pixelRect = camPort;
            cam.clearFlags = CameraClearFlags.Depth;
            cam.Render();
            cam.clearFlags = CameraClearFlags.Skybox;
            cam.pixelRect = oldPort;

            ttlPos.y+= 128;
            ttlPos.x-= 32;
            Rect	strPos = ttlPos;
            strPos.width = 512;
            strPos.height = 128;

            string str = (int)(quest.getScorePercent() * 100) + "%    XP: "
            + quest.getSceneXP();
            GUI.Label(strPos, str, gs);

            if(avatarBorder)
            {
                ttlPos = new Rect(camPort.x - rpos.x, rpos.height - 250, 128, 128);
                GUI.Box(ttlPos, avatarBorder, gs);
            }
        }
    }


    string		levelToLoad;
    Texture2D	imageToShow;

    /// <summary>
    /// Does nothing unless there is an active scene with a QuestScene and both arguments are
    /// non-null. It then saves the level and image for the score button, opens the window, takes
    /// control from player 0's character and tells mo not to draw.
    /// </summary>
    public void	showAreaScore(string inLevelName, Texture2D inImage)
    {
        if(currentSceneObj != null)
        {
            if(inLevelName != null &&
                inImage != null)
            {
                QuestScene	quest = (QuestScene)currentSceneObj.GetComponent(typeof(QuestScene) );

                if(quest != null)
                {
                    levelToLoad = inLevelName;
                    imageToShow = inImage;
                    drawScore = true;

                    IxleniaControls kc = (IxleniaControls)ks.getCurrentIxlenia(0).GetComponent( typeof(IxleniaControls));
                    kc.setNoControl(true);

                    mo.setNoDraw(true);
                }
            }
        }
    }
}
