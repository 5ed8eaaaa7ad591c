using UnityEngine;

// on "_stuff": the player's graphics options (kept in PlayerPrefs) and their window in the options menu.
// While enabled it holds the terrain's detail at what the options ask for (the least while a battle theatre hides it).
public class PerformanceTweak : MonoBehaviour
{
    public enum ShaderSettings { LOW, MEDIUM, HIGH }

    public struct Settings_s
    {
        public ShaderSettings shaders;          // the player's own character
        public ShaderSettings othershaders;     // everything else, the terrain too
        public bool easyMobs;                   // monsters hit softer
    }

    private static PerformanceTweak pTweak;
    private Settings_s settings;
    private bool lowTerrain;

    private static readonly string[] levelNames = { "low", "medium", "high" };
    private static readonly float[] detailDistance = { 20, 50, 80 };
    private static readonly int[] maximumLOD = { 2, 1, 0 };
    private static readonly float[] basemapDistance = { 250, 500, 1000 };

    public static PerformanceTweak stuff
    {
        get { return pTweak; }
    }

    void Awake()
    {
        pTweak = this;
        settings.shaders = ShaderSettings.HIGH;
        settings.othershaders = ShaderSettings.HIGH;
        if (PlayerPrefs.HasKey("shaders"))
            settings.shaders = (ShaderSettings)PlayerPrefs.GetInt("shaders");
        if (PlayerPrefs.HasKey("othershaders"))
            settings.othershaders = (ShaderSettings)PlayerPrefs.GetInt("othershaders");
        settings.easyMobs = (PlayerPrefs.GetInt("easyMobs") == 1);
    }

    public Settings_s getSettings()
    {
        return settings;
    }

    public bool isEasyMobs()
    {
        return settings.easyMobs;
    }

    // true while the terrain is not seen (a battle theatre stands over it)
    public void terrainSettings(bool inBool)
    {
        lowTerrain = inBool;
    }

    void Update()
    {
        Terrain terrain = Terrain.activeTerrain;
        if (terrain == null)
            return;
        if (lowTerrain)
        {
            terrain.detailObjectDistance = 1;
            terrain.heightmapMaximumLOD = 1;
            terrain.basemapDistance = 1;
        }
        else
        {
            int q = (int)settings.othershaders;
            terrain.detailObjectDistance = detailDistance[q];
            terrain.heightmapMaximumLOD = maximumLOD[q];
            terrain.basemapDistance = basemapDistance[q];
        }
    }

    // the graphics page of the options window (MouseOver3D.OptionWindow)
    public void showGraphics(Rect rpos, bool hasFocus)
    {
        GUIStyle style = new GUIStyle();
        if (hasFocus)
            style.normal.textColor = Color.white;
        else
            style.normal.textColor = Color.gray;

        Settings_s old = settings;
        settings.shaders = shaderRow(96, "Your character", settings.shaders, hasFocus, style);
        settings.othershaders = shaderRow(128, "Everything else", settings.othershaders, hasFocus, style);

        GUI.Label(new Rect(32, 160, 150, 24), "Easy monsters", style);
        if (GUI.Button(new Rect(190, 160, 60, 24), settings.easyMobs ? "off" : "[off]") && hasFocus)
            settings.easyMobs = false;
        if (GUI.Button(new Rect(254, 160, 60, 24), settings.easyMobs ? "[on]" : "on") && hasFocus)
            settings.easyMobs = true;

        if (!settings.Equals(old))
        {
            PlayerPrefs.SetInt("shaders", (int)settings.shaders);
            PlayerPrefs.SetInt("othershaders", (int)settings.othershaders);
            PlayerPrefs.SetInt("easyMobs", settings.easyMobs ? 1 : 0);
        }
    }

    private ShaderSettings shaderRow(float y, string label, ShaderSettings value, bool hasFocus, GUIStyle style)
    {
        GUI.Label(new Rect(32, y, 150, 24), label, style);
        for (int i = 0; i < levelNames.Length; i++)
        {
            string txt = levelNames[i];
            if ((int)value == i)
                txt = "[" + txt + "]";
            if (GUI.Button(new Rect(190 + i * 64, y, 60, 24), txt) && hasFocus)
                value = (ShaderSettings)i;
        }
        return value;
    }
}
