using UnityEngine;

// on "Player_Camera": the world map MouseOver3D shows full screen (key M, the HUD map button).
// Segment i of the map is the area (KE_AREA)i: its picture and place on the 1024x768 map, its level, the spawn point
// there and the loading screen. Areas the player has been in (kept in PlayerPrefs) are shown and can be travelled to;
// the quest log sets the title and text and makes the area of the current act flash.
public class worldMapGUI : MonoBehaviour
{
    public enum KE_AREA { FOREST, GRAVEYARD, COVE, ADOBE, INN, CATHEDRAL, ACADAMY, KRYSTAL_KAVERN, KREATION, MAXAREAS }

    public Texture2D mapImage;
    public Texture2D[] mapSegs = new Texture2D[0];
    public Rect[] mapSegsRects = new Rect[0];
    public string[] mapSegsLevels = new string[0];
    public string[] mapSegsSpawnPoints = new string[0];
    public Texture2D[] mapSegsLoadScreens = new Texture2D[0];

    private string mapTitle = "";
    private string mapText = "";
    private float[] flashTimers = new float[(int)KE_AREA.MAXAREAS];
    private int selected = -1;
    private IxleniaSelect ks;
    private MouseOver3D mo;

    void Start()
    {
        if (GameObject.Find("_PlayerSelect"))
            ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
        mo = (MouseOver3D)GetComponent(typeof(MouseOver3D));
    }

    public void setMapTitle(string inTitle)
    {
        mapTitle = inTitle;
    }

    public void setMapText(string inText)
    {
        mapText = inText;
    }

    // the player has been in this level
    public void setHasArea(string inLevelName)
    {
        PlayerPrefs.SetInt("worldMap_" + inLevelName, 1);
    }

    bool hasArea(int i)
    {
        return PlayerPrefs.GetInt("worldMap_" + mapSegsLevels[i]) == 1;
    }

    // the area blinks: shown for the first half of every inTime seconds
    public void setFlashTimer(KE_AREA area, float inTime)
    {
        flashTimers[(int)area] = inTime;
    }

    public void clearAllTimers()
    {
        for (int i = 0; i < flashTimers.Length; i++)
            flashTimers[i] = 0;
    }

    public void closeIt()
    {
        selected = -1;
    }

    public void drawMap()
    {
        Rect mapRect = new Rect(Screen.width * 0.5f - 512, Screen.height * 0.5f - 384, 1024, 768);
        GUIStyle style = new GUIStyle();
        style.normal.textColor = Color.white;
        style.wordWrap = true;

        GUI.BeginGroup(mapRect);
        GUI.DrawTexture(new Rect(0, 0, mapRect.width, mapRect.height), mapImage);
        for (int i = 0; i < mapSegsLevels.Length; i++)
        {
            bool flashing = i < flashTimers.Length && flashTimers[i] > 0;
            if (flashing && Time.time % flashTimers[i] > flashTimers[i] * 0.5f)
                continue;
            if (!hasArea(i))
            {
                if (flashing)
                    GUI.DrawTexture(mapSegsRects[i], mapSegs[i]);
                continue;
            }
            if (GUI.Button(mapSegsRects[i], mapSegs[i], new GUIStyle()))
                selected = i;
        }
        GUI.Label(new Rect(32, 16, mapRect.width - 128, 32), mapTitle, style);
        GUI.Label(new Rect(32, mapRect.height - 96, mapRect.width - 64, 80), mapText, style);
        if (selected > -1)
        {
            Rect r = mapSegsRects[selected];
            GUI.Label(new Rect(r.x, r.yMax, 160, 24), mapSegsLevels[selected], style);
            if (GUI.Button(new Rect(r.x, r.yMax + 24, 80, 24), "travel"))
            {
                ks.spawnPoint = mapSegsSpawnPoints[selected];
                ks.LoadLevel(mapSegsLevels[selected], mapSegsLoadScreens[selected]);
                mo.setWorldMap(false);
            }
        }
        if (GUI.Button(new Rect(mapRect.width - 96, 16, 80, 24), "close"))
            mo.setWorldMap(false);
        GUI.EndGroup();
    }
}
