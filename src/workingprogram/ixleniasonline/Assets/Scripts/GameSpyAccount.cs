/*
 * Runs the account sign-in step and, once it succeeds, hands off to the Sake component.
 * FixedUpdate waits until khttpHasKMFKey reports a key, then init loads saved email, nick and
 * password from the "ixlenias.kdf" store. If saved details exist it starts Account_Init; if not,
 * it shows a login window. FixedUpdate polls Account_InitThink and, on success, either creates a
 * unique nick, creates a new account or validates the existing user, depending on the flags that
 * the window buttons set. Each success path restores the loading screen and mouse drawing, shuts
 * the account session down, enables sakeScript and disables this component. OnGUI draws the login
 * or unique-nick window through MouseOver3D.drawWindowEX.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using UnityEngine;

public class GameSpyAccount : MonoBehaviour
{
    /// <summary>
    /// Enabled only on a successful account path, right before this component disables itself.
    /// </summary>
    public Sake sakeScript;
    public Texture2D GameSpyLogo;

    [DllImport("UnityKWAS")] private static extern void Account_Init();
    [DllImport("UnityKWAS")] private static extern int Account_InitThink();
    [DllImport("UnityKWAS")] private static extern int Account_GPInit();

    [DllImport("UnityKWAS")] private static extern int Account_IsUserValid(string nick, string email, string passwd);
    [DllImport("UnityKWAS")] private static extern int Account_IsEmailValid(string email);
    [DllImport("UnityKWAS")] private static extern int Account_GetNicks(string email, string passwd, string nick);
    [DllImport("UnityKWAS")] private static extern int Account_NewAccount(string email, string passwd, string nick);
    [DllImport("UnityKWAS")] private static extern int Account_UniqueNick(string email, string passwd, string nick, string unick);

    [DllImport("UnityKWAS")] private static extern int Account_GPGetUniqueNick(StringBuilder outNick);

    [DllImport("UnityKWAS")] private static extern void Account_DisConnect();
    [DllImport("UnityKWAS")] private static extern void Account_Shutdown();

    [DllImport("UnityKWAS")] private static extern void openSaveDB(String dbname);
    [DllImport("UnityKWAS")] private static extern void closeSaveDB();
    [DllImport("UnityKWAS")] private static extern bool IsSaveDBOpen();
    [DllImport("UnityKWAS")] private static extern void saveGP(string email, string nick, string passwd);
    [DllImport("UnityKWAS")] private static extern bool getGP(StringBuilder email, StringBuilder nick, StringBuilder passwd);

    [DllImport("UnityKWAS")] private static extern bool khttpHasKMFKey();
    private Rect GSLogo;
    private IxleniaSelect ks;
    private MouseOver3D mo;
    private loadingScreen ls;
    private Rect accountRect;
    private String myEmail = "";
    private String myNick = "";
    private String myPasswd = "";
    private String myUNick = "";
    /// <summary>
    /// While true, FixedUpdate does no account work and OnGUI draws nothing. It starts true and
    /// init sets it false.
    /// </summary>
    private bool allDone = true;
    /// <summary>
    /// Set whenever Account_Init has been called, and cleared once Account_InitThink returns
    /// anything nonzero.
    /// </summary>
    private bool initThink = false;
    private bool inited = false;
    private bool createNewAccount = false;
    private bool drawUniqueNickWin = false;
    private bool createUniqueNick = false;
    /// <summary>
    /// Works with currentFrameCount so that keyboard focus is given to a text field only once per
    /// window opening.
    /// </summary>
    private bool firstTime = true;
    private bool drawWin = false;
    private int currentFrameCount = 0;

    /// <summary>
    /// A missing named object makes GameObject.Find return null, and the GetComponent call then
    /// throws. On a 1280x720 screen the 368x256 window sits at 456,232, which centres it.
    /// </summary>
    void Awake()
    {
        ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
        mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
        ls = (loadingScreen)GameObject.Find("_stuff").GetComponent(typeof(loadingScreen));
        accountRect = new Rect(Screen.width * 0.5f - 184, Screen.height * 0.5f - 128, 368, 256);
    }
    /// <summary>
    /// If getGP succeeds, the saved strings become the login fields and polling starts. Otherwise
    /// the loading screen and mouse drawing are hidden and the login window is shown.
    /// </summary>
    void getAccount()
    {
        StringBuilder email = new StringBuilder(1024);
        StringBuilder nick = new StringBuilder(1024);
        StringBuilder passwd = new StringBuilder(1024);

        if (GameSpyAccount.getGP(email, nick, passwd))
        {
            // general player info exists.. login!
            myEmail = email.ToString();
            myNick = nick.ToString();
            myPasswd = passwd.ToString();

            GameSpyAccount.Account_Init();
            initThink = true;
        }
        else
        {
            // make them login.
            ls.Enabled = false;
            mo.setNoDraw(true);
            allDone = false;
            drawWin = true;
        }
    }
    /// <summary>
    /// The save store is opened only if it was closed and closed only if this call opened it, so a
    /// store opened elsewhere stays open.
    /// </summary>
    void init()
    {
        allDone = false;

        bool wasOpened = GameSpyAccount.IsSaveDBOpen();
        if (!wasOpened)
        {
            GameSpyAccount.openSaveDB("ixlenias.kdf");
        }
        getAccount();
        if (!wasOpened)
        {
            GameSpyAccount.closeSaveDB();
        }


        inited = true;
    }
    /// <summary>
    /// Also called directly on the success paths. Because that clears inited, the OnDisable that
    /// Unity triggers from enabled = false does not shut the session down a second time.
    /// </summary>
    void OnDisable()
    {
        if (inited)
        {
            GameSpyAccount.Account_DisConnect();
            GameSpyAccount.Account_Shutdown();

        }
        inited = false;
    }


    void FixedUpdate()
    {
        // While the unique-nick window is open, nothing is polled, which includes the nick-failure
        // case.
        if (drawUniqueNickWin)
        {
            return;
        }
        if (!inited)
        {
            // init is retried every fixed step until the native side reports a key.
            if (khttpHasKMFKey() == true)
            {
                init();
            }
            return;
        }

        if (allDone)
        {
            // do nothing.
        }
        else if (initThink)
        {
            // A result of 0 means still pending, so initThink stays true and polling continues.
            // Any nonzero result ends polling.
            int result = GameSpyAccount.Account_InitThink();
            if (result != 0)
            {
                if (result == -1)
                {
                    Debug.LogError("GSI Back End Unavailable");
                }
                else if (result == 1)
                {
                    if (GameSpyAccount.Account_GPInit() == 1)
                    {
                        // Flag priority is unique nick first, then new account, then plain
                        // validation of the saved or typed user.
                        if (createUniqueNick)
                        {
                            Debug.Log("myUNick: " + myUNick);
                            // create a new unique nick
                            int createResult = GameSpyAccount.Account_UniqueNick(myEmail, myPasswd, myNick, myUNick);
                            // if createResult is 1.. success
                            if (createResult == 1)
                            {
                                Debug.Log("w00t");

                                // success.. onwards!
                                createUniqueNick = false;
                                drawWin = false;
                                ls.Enabled = true;
                                mo.setNoDraw(false);
                                OnDisable();

                                ks.setGSUniqueNick(myUNick);

                                sakeScript.enabled = true;
                                enabled = false;
                            }
                            else
                            {
                                // failure.
                                createUniqueNick = true;
                                // Reopening the window makes FixedUpdate return early until the
                                // player presses Create or Cancel again.
                                drawUniqueNickWin = true;
                            }
                        }
                        else if (createNewAccount)
                        {
                            int createResult = GameSpyAccount.Account_NewAccount(myEmail, myPasswd, myNick);
                            if (createResult == 1)
                            {
                                createNewAccount = false;
                                drawWin = false;
                                ls.Enabled = true;
                                mo.setNoDraw(false);
                                // Credentials are saved only after the account has been created,
                                // unlike Login, which saves before validating.
                                GameSpyAccount.saveGP(myEmail, myNick, myPasswd);
                                OnDisable();

                                sakeScript.enabled = true;
                                enabled = false;
                            }
                            else
                            {
                                // Leaving the flag set means the next Account_Init cycle takes the
                                // new-account branch again.
                                createNewAccount = true;
                            }
                        }
                        else
                        {
                            if (GameSpyAccount.Account_IsEmailValid(myEmail) == 1)
                            {
                                if (GameSpyAccount.Account_IsUserValid(myNick, myEmail, myPasswd) == 1)
                                {
                                    drawWin = false;
                                    ls.Enabled = true;
                                    mo.setNoDraw(false);
                                    // The login window was already hidden above. Only a result of
                                    // 1 here stores the unique nick and hands off to Sake.
                                    if (GameSpyAccount.Account_GetNicks(myEmail, myPasswd, myNick) == 1)
                                    {
                                        System.Text.StringBuilder outUniqueNick = new StringBuilder(1024);
                                        GameSpyAccount.Account_GPGetUniqueNick(outUniqueNick);
                                        ks.setGSUniqueNick(outUniqueNick.ToString());
                                        OnDisable();

                                        sakeScript.enabled = true;
                                        enabled = false;
                                    }

                                }
                                else
                                {
                                    // An invalid user brings the login window back so the details
                                    // can be retyped.
                                    ls.Enabled = false;
                                    mo.setNoDraw(true);
                                    allDone = false;
                                    drawWin = true;
                                }
                            }
                        }
                    }
                }
                initThink = false;
            }

        }

    }
    /// <summary>
    /// Runs init, which may itself start a login or show the login window, and then forces the
    /// unique-nick window in place of the login window. It resets firstTime so the nick field gets
    /// focus.
    /// </summary>
    public void promptForUniqueNick()
    {
        init();

        ls.Enabled = false;
        mo.setNoDraw(true);
        allDone = false;
        drawWin = false;
        drawUniqueNickWin = true;
        firstTime = true;
    }
    void OnGUI()
    {
        if (allDone)
        {
            return;
        }
        if (!inited)
        {
            return;
        }


        if (drawWin)
        {
            // The out parameter lets drawWindowEX write back whether the window stays open.
            mo.drawWindowEX(0, out drawWin, accountRect, accountLoginWindow, null);
        }
        if (drawUniqueNickWin)
        {
            mo.drawWindowEX(0, out drawUniqueNickWin, accountRect, uniqueNickWindow, null);
        }

        mo.handleMouse();
    }


    /// <summary>
    /// The nick field accepts at most 20 characters.
    /// </summary>
    void uniqueNickWindow(Rect rpos, bool hasFocus)
    {
        if (GameSpyLogo)
        {
            GUI.DrawTexture(GSLogo, GameSpyLogo);
        }


        GUIStyle labelStyle = new GUIStyle();
        labelStyle.alignment = TextAnchor.MiddleCenter;
        labelStyle.font = mo.getFont(0);
        labelStyle.normal.textColor = Color.white;
        labelStyle.wordWrap = true;

        Rect unickLabelpos = new Rect(22, 50, 320, 100);
        GUI.Label(unickLabelpos, "In order to play online you must enter a nick name you will be known by.", labelStyle);

        labelStyle.alignment = TextAnchor.MiddleRight;
        unickLabelpos = new Rect(18, 140, 80, 32);
        GUI.Label(unickLabelpos, "Unique Nick:", labelStyle);


        GUIStyle fieldStyle = new GUIStyle(mo.DefaultGuiSkin.textField);

        fieldStyle.alignment = TextAnchor.MiddleLeft;
        fieldStyle.font = mo.getFont(0);
        fieldStyle.normal.textColor = Color.white;
        Rect fieldpos = new Rect(108, 145, 240, 32);
        GUI.SetNextControlName("getUniqueNick");
        myUNick = GUI.TextField(fieldpos, myUNick, 20, fieldStyle);

        // OnGUI runs several times per frame, so this only matches on a second call within the
        // same frame. Focus is applied then, and only once.
        if (currentFrameCount == Time.frameCount && firstTime)
        {
            firstTime = false;
            GUI.FocusControl("getUniqueNick");
        }
        currentFrameCount = Time.frameCount;

        Rect buttonpos = new Rect(54, rpos.height - 50, 74, 32);
        GUIStyle buttonStyle = new GUIStyle(mo.DefaultGuiSkin.button);
        buttonStyle.alignment = TextAnchor.MiddleCenter;
        buttonStyle.font = mo.getFont(0);
        // Starting Account_Init with createUniqueNick set sends the next successful poll into the
        // unique-nick branch.
        if (GUI.Button(buttonpos, "Create", buttonStyle))
        {
            createUniqueNick = true;
            GameSpyAccount.Account_Init();
            initThink = true;

            allDone = false;
            drawUniqueNickWin = false;
        }

        // Moves the button from x 54 to 246.
        buttonpos.x += 192;
        if (GUI.Button(buttonpos, "Cancel", buttonStyle))
        {

            // allDone stops further account work, and the loading screen and mouse drawing are
            // restored without handing off to Sake.
            createUniqueNick = false;
            allDone = true;
            drawUniqueNickWin = false;
            ls.Enabled = true;
            mo.setNoDraw(false);
        }

    }
    void accountLoginWindow(Rect rpos, bool hasFocus)
    {
        if (GameSpyLogo)
        {
            GUI.DrawTexture(GSLogo, GameSpyLogo);
        }


        GUIStyle labelstyle = new GUIStyle();
        labelstyle.alignment = TextAnchor.MiddleRight;
        labelstyle.font = mo.getFont(0);
        labelstyle.normal.textColor = Color.white;
        labelstyle.wordWrap = true;

        Rect emaillabelpos = new Rect(18, 50, 80, 32);
        GUI.Label(emaillabelpos, "Email:", labelstyle);

        emaillabelpos.y += 45;

        GUI.Label(emaillabelpos, "Nick:", labelstyle);

        emaillabelpos.y += 45;

        GUI.Label(emaillabelpos, "Password:", labelstyle);

        GUIStyle fieldstyle = new GUIStyle(mo.DefaultGuiSkin.textField);

        fieldstyle.alignment = TextAnchor.MiddleLeft;
        fieldstyle.font = mo.getFont(0);
        fieldstyle.normal.textColor = Color.white;
        Rect fieldpos = new Rect(108, 55, 240, 32);
        GUI.SetNextControlName("getUserEmail");
        // Field limits are 50 characters for email and 30 each for nick and password.
        myEmail = GUI.TextField(fieldpos, myEmail, 50, fieldstyle);

        if (currentFrameCount == Time.frameCount && firstTime)
        {
            firstTime = false;
            GUI.FocusControl("getUserEmail");
        }
        currentFrameCount = Time.frameCount;
        fieldpos.y += 45;

        myNick = GUI.TextField(fieldpos, myNick, 30, fieldstyle);

        fieldpos.y += 45;
        myPasswd = GUI.PasswordField(fieldpos, myPasswd, '*', 30, fieldstyle);


        Rect buttonpos = new Rect(54, rpos.height - 50, 74, 32);
        GUIStyle buttonStyle = new GUIStyle(mo.DefaultGuiSkin.button);
        buttonStyle.alignment = TextAnchor.MiddleCenter;
        buttonStyle.font = mo.getFont(0);
        // The typed details are saved before they are checked. With no create flags set, the poll
        // that follows takes the validation branch.
        if (GUI.Button(buttonpos, "Login", buttonStyle))
        {
            bool wasOpened = GameSpyAccount.IsSaveDBOpen();
            if (!wasOpened)
            {
                GameSpyAccount.openSaveDB("ixlenias.kdf");
            }
            GameSpyAccount.saveGP(myEmail, myNick, myPasswd);
            if (!wasOpened)
            {
                GameSpyAccount.closeSaveDB();
            }

            GameSpyAccount.Account_Init();
            initThink = true;
        }

        // Buttons sit at x 54, 150 and 246.
        buttonpos.x += 96;
        if (GUI.Button(buttonpos, "Create", buttonStyle))
        {
            // With createNewAccount set, the next successful poll tries Account_NewAccount with
            // the typed fields.
            createNewAccount = true;
            GameSpyAccount.Account_Init();
            initThink = true;

            allDone = false;
        }

        buttonpos.x += 96;
        if (GUI.Button(buttonpos, "Cancel", buttonStyle))
        {
            // Setting allDone makes OnGUI return early, so the window disappears even though
            // initialisation is left as it was.
            allDone = true;
            drawWin = false;
            ls.Enabled = true;
            mo.setNoDraw(false);
        }


    }
}
