using UnityEngine;
using System.Collections;

public partial class MouseOver3D : MonoBehaviour {

    public static class FONTPLAY_ENUM
    {
        public const int BODY = 0;
    }

    void Start()
    {
        GameObject go = GameObject.Find("_PlayerSelect");
        if (go)
        {
            ks = (IxleniaSelect)go.GetComponent(typeof(IxleniaSelect));
            tt = (TextureTracker)go.GetComponent(typeof(TextureTracker));
            httpQ = (httpQuest)go.GetComponent(typeof(httpQuest));
            wq = (webQuest)go.GetComponent(typeof(webQuest));
            kdw = (IxleniaDialogWindow)go.GetComponent(typeof(IxleniaDialogWindow));
        }
        if (GameObject.Find("InventoryCam"))
            inv = (Inventory)GameObject.Find("InventoryCam").GetComponent(typeof(Inventory));

        // this is "Player_Camera"
        cam = (IxleniaCamera)GetComponent(typeof(IxleniaCamera));
        Slots = (slots)GetComponent(typeof(slots));
        wMapGUI = (worldMapGUI)GetComponent(typeof(worldMapGUI));
        map = (mapTexture)GetComponent(typeof(mapTexture));

        drawWins = new bool[MaxWins];
        winFocus = new int[MaxWins];
        winRects = new Rect[MaxWins];
        for (int i = 0; i < MaxWins; i++)
        {
            winFocus[i] = i;
            winRects[i] = new Rect(Screen.width * 0.5f - 160f, Screen.height * 0.5f - 224f, 320f, 448f);
        }
        winRects[(int)KE_WINDS.OPTIONS] = new Rect(Screen.width * 0.5f - 200f, Screen.height * 0.5f - 224f, 400f, 448f);
        winRects[(int)KE_WINDS.EMOTES] = new Rect(130f, 100f, 128f, 128f);
        winRects[(int)KE_WINDS.ICONBAR] = new Rect(10f, 150f, 256f, 400f);
        winRects[(int)KE_WINDS.POPUP] = new Rect(Screen.width * 0.5f - 128f, Screen.height * 0.5f - 64f, 256f, 128f);
        winRects[(int)KE_WINDS.MOVIE] = new Rect(Screen.width * 0.5f - 203f, Screen.height * 0.5f - 220f, 406f, 440f);
        winRects[(int)KE_WINDS.SLOTABLES] = new Rect(Screen.width * 0.5f - 300f, Screen.height * 0.5f - 270f, 600f, 520f);	// room for every icon slotableWin lists, 8 a row

        winFuncs = new FooCallbackType[MaxWins];
        winFuncs[(int)KE_WINDS.OPTIONS] = OptionWindow;
        winFuncs[(int)KE_WINDS.EMOTES] = EmotePopup;
        winFuncs[(int)KE_WINDS.ICONBAR] = iconBar;
        winFuncs[(int)KE_WINDS.INVENTORY] = drawInventory;
        winFuncs[(int)KE_WINDS.STATS] = drawStats;
        winFuncs[(int)KE_WINDS.PAPERDOLL] = drawPaperDoll;
        winFuncs[(int)KE_WINDS.COH] = drawCOH;
        if (Slots)
            winFuncs[(int)KE_WINDS.SLOTABLES] = Slots.slotableWin;
        winFuncs[(int)KE_WINDS.MOVIE] = drawMovie;
        winFuncs[(int)KE_WINDS.QUEST] = drawQuest;
        winFuncs[(int)KE_WINDS.KARA] = drawKARA;
        winFuncs[(int)KE_WINDS.QUESTLOG] = drawQuestLog;

        if (ks)
        {
            hasLanguageID = ks.hasLanguageID();
            if (hasLanguageID)
                currentLanguage = (KE_LANG)ks.getLanguageID();
        }
        curLang = (int)currentLanguage;
        if (PlayerPrefs.HasKey("footSteps"))
            footStepState = pref_GetBool("footSteps");

        hudInfoBool = new bool[2];
        if (player_gui)
            pgRect = new Rect((int)(Screen.width / 2) - (player_gui.width * 0.5f), Screen.height - player_gui.height, player_gui.width, player_gui.height);
        mouseCursor = defaultCursor;
        StartCoroutine(cleanUpMouseOverBK());

        toolTipGUI = new GUIStyle();
        toolTipGUI.normal.textColor = Color.white;
        toolTipGUI.wordWrap = true;
        toolTipGUI.font = fonts[curLang];
        EmoteGS = new GUIStyle();
        EmoteGS.normal.textColor = Color.white;
        EmoteGS.font = fonts_small[curLang];
        targetSelectGUI = new GUIStyle();
        targetSelectGUI.normal.textColor = Color.white;
        targetSelectGUI.alignment = TextAnchor.MiddleCenter;
        targetSelectGUI.font = fonts[curLang];

        if (Slots)
            loadPlayGUIConfig();
    }

    // mousePos is in GUI space (y from the top); a toolTip is shown by handleMouse while the mouse is over
    public bool isMouseOverButton(Vector3 mousePos, Rect r, TextAsset toolTip = null)
    {
        if ((mousePos.x > r.x) && (mousePos.x < r.x + r.width) && (mousePos.y > r.y) && (mousePos.y < r.y + r.height))
        {
            if (toolTip != null)
            {
                toolTipString = langauge(toolTip);
                toolTipRect = new Rect(mousePos.x + 24f, mousePos.y, 256f, 32f);
            }
            return true;
        }
        return false;
    }
    void isMouseOverButton2(Vector3 mousePos, Rect r, TextAsset toolTip, int num)
    {
        if (isMouseOverButton(mousePos, r, toolTip))
            toolTipString += " " + num;
    }
    bool isMouseOverButton3(Vector3 mousePos, Rect r, string toolTip)
    {
        if (!isMouseOverButton(mousePos, r, null))
            return false;
        XPTipString = toolTip;
        toolTipRect = new Rect(mousePos.x + 24f, mousePos.y, 256f, 32f);
        return true;
    }
    public string closeMOver(Rect r, out Rect tRect)
    {
        Vector3 mpos = Input.mousePosition;
        mpos.y = Screen.height - mpos.y;
        tRect = new Rect(mpos.x + 24f, mpos.y, 256f, 32f);
        if (isMouseOverButton(mpos, r, null))
            return langauge(close_tooltip[curLang]);
        return null;
    }

    // registers the window as a layer, drawn by drawWindowLayers from the next frame on; a press on its top 20 px drags it
    public Rect drawWindowEX(int winID, out bool drawWin, Rect winRect, FooCallbackType func, TextAsset title, bool hasFocus = true, bool drawClose = false)
    {
        int i = 0;
        while ((layers != null) && (i < layers.Length) && (layers[i].func != func))
            i++;
        if ((layers == null) || (i == layers.Length))
        {
            layer_s[] tmp = new layer_s[i + 1];
            if (layers != null)
                layers.CopyTo(tmp, 0);
            layers = tmp;
            addLayer(i, winID, true, winRect, func, title, hasFocus, drawClose);
            addToFocus(func);
        }
        else if ((hasFocus) && (!layers[i].hasFocus))
            addToFocus(func);

        Vector3 mpos = Input.mousePosition;
        mpos.y = Screen.height - mpos.y;
        if ((Input.GetMouseButtonDown(0)) && (validateFocus(func, mpos)))
        {
            addToFocus(func);
            if ((hasFocus) && (winIDDragging == -1) && (mpos.y < winRect.y + 20f) && (mpos.x < winRect.x + winRect.width - 48f))
            {
                winIDDragging = layers[i].winID;
                dragPos = new Vector2(winRect.x, winRect.y);
                dragMPos = new Vector2(mpos.x, mpos.y);
            }
        }
        if ((winIDDragging == layers[i].winID) && (Input.GetMouseButton(0)))
        {
            winRect.x = dragPos.x + (mpos.x - dragMPos.x);
            winRect.y = dragPos.y + (mpos.y - dragMPos.y);
            if ((mpos.x != dragMPos.x) || (mpos.y != dragMPos.y))
                winIsDragging = true;
        }

        layers[i].register = true;
        layers[i].winRect = winRect;
        layers[i].title = title;
        layers[i].hasFocus = hasFocus;
        layers[i].drawClose = drawClose;
        drawWin = layers[i].drawWin;
        return winRect;
    }

    // draws the window now, at winRect in the current group; the close button sets drawWin false
    public Rect drawWindow(int winID, out bool drawWin, Rect winRect, FooCallbackType func, TextAsset title, bool hasFocus, bool drawClose)
    {
        drawWin = true;
        GUI.BeginGroup(winRect);
        GUI.Box(new Rect(0, 0, winRect.width, winRect.height), langauge(title), GuiSkin.box);
        if (func != null)
            func(winRect, hasFocus);
        if ((drawClose) && (close))
        {
            Rect r = new Rect(winRect.width - close.width - 2, 3, close.width, close.height);
            if (GUI.Button(r, close, new GUIStyle()))
                drawWin = false;
            Vector3 mpos = Input.mousePosition;
            mpos.y = Screen.height - mpos.y;
            r.x += winRect.x;
            r.y += winRect.y;
            isMouseOverButton(mpos, r, close_tooltip[curLang]);
        }
        GUI.EndGroup();
        return winRect;
    }

    void setDrawWins(FooCallbackType func)
    {
        if (layers == null)
            return;
        for (int i = 0; i < layers.Length; i++)
        {
            if (layers[i].func != func)
                continue;
            layers[i].drawWin = false;
            layers[i].register = false;
        }
    }
    public void winFuncCloseWindow(FooCallbackType func)
    {
        setDrawWins(func);
    }
    public bool isWinFuncWindowOpen(FooCallbackType func)
    {
        if (layers != null)
        {
            for (int i = 0; i < layers.Length; i++)
            {
                if ((layers[i].func == func) && (layers[i].drawWin))
                    return true;
            }
        }
        return false;
    }

    // true when the topmost window under mpos is the one of func (layers[0] is drawn last, on top)
    bool validateFocus(FooCallbackType func, Vector3 mpos)
    {
        if (layers == null)
            return false;
        for (int i = 0; i < layers.Length; i++)
        {
            Rect r = layers[i].winRect;
            if ((layers[i].drawWin) && (mpos.x > r.x) && (mpos.x < r.x + r.width) && (mpos.y > r.y) && (mpos.y < r.y + r.height))
                return (layers[i].func == func);
        }
        return false;
    }

    void bringToFrontLayer()
    {
        if (winIDDragging == -1)
            winIsDragging = false;
        if (!Input.GetMouseButton(0))
            winIDDragging = -1;

        for (int f = 0; (layers != null) && (f < newFocusTo.Count); f++)
        {
            for (int i = 0; i < layers.Length; i++)
            {
                if (layers[i].func != (FooCallbackType)newFocusTo[f])
                    continue;
                layer_s tmp = layers[i];
                for (int k = i; k > 0; k--)
                    layers[k] = layers[k - 1];
                layers[0] = tmp;
                break;
            }
        }
        newFocusTo.Clear();
    }

    // the small HUD (henchie: hudID 1), laid out as drawHud_group, in the first place of the group column
    Rect drawHud_s(int hudID, Camera headCam, AvatarHudCam ahc, float hLvl, float mLvl, float sLvl, float hngrLvl, int inLevel)
    {
        Rect r = new Rect(10, 255 + (75 * (hudID - 1)), 128, 64);
        Rect rOrig = r;
        if (ks)
            ks.henchRect = rOrig;
        GUI.BeginGroup(r);

        if (hud_white_s)
            GUI.DrawTexture(new Rect(0, 0, hud_white_s.width, hud_white_s.height), hud_white_s);

        GUIStyle gs = new GUIStyle();
        drawVertFill(gs, new Rect(0, 15, 64, 49), new Rect(0, -15, 64, 64), hLvl, health_s);
        drawVertFill(gs, new Rect(0, 0, 64, 64), new Rect(0, 0, 64, 64), mLvl, mana_s);
        drawVertFill(gs, new Rect(0, 0, 64, 64), new Rect(0, 0, 64, 64), sLvl, stam_s);

        if (hud_bg_s)
            GUI.DrawTexture(new Rect(0, 0, hud_bg_s.width, hud_bg_s.height), hud_bg_s);

        r.x += 59;
        r.y = Screen.height - r.y - 50;
        r.width = 42;
        r.height = 42;
        if ((headCam) && (lastDrawHud_sFrame == Time.frameCount))
        {
            headCam.clearFlags = CameraClearFlags.Depth;
            headCam.cullingMask = 1 << 15;
            headCam.pixelRect = r;
            headCam.Render();
        }
        else
            lastDrawHud_sFrame = Time.frameCount;

        Vector3 newMpos = Input.mousePosition;
        newMpos.y = Screen.height - newMpos.y;
        if (ahc)
        {
            ahc.setHighLight(false);
            r.y = rOrig.y + 6;
            if (isMouseOverButton(newMpos, r, charSheet_tooltip[curLang]))
            {
                ahc.setHighLight(true);
                if ((IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.actionButton)) && (lastStatTimer_s < Time.time))
                {
                    lastStatTimer_s = Time.time + 0.5f;
                    drawWins[(int)KE_WINDS.STATS] = !drawWins[(int)KE_WINDS.STATS];
                    if (drawWins[(int)KE_WINDS.STATS])
                    {
                        setWinFocus((int)KE_WINDS.STATS);
                        isHenchie = true;
                        isNetPlayer = -1;
                    }
                }
            }
        }
        if (hud_border_s)
            GUI.DrawTexture(new Rect(48, 0, hud_border_s.width, hud_border_s.height), hud_border_s);

        int lvlN = inLevel;
        if (lvlN > 99)
            lvlN = 99;
        printLevel_s(gs, new Rect(103f, 23f, 12, 16), lvlN);

        GUI.EndGroup();

        return rOrig;
    }
}
