/*
 * Part of a MonoBehaviour that handles a conditional scene switch, an immediate-mode GUI panel, a
 * hunger boost, timed effects and quitting, and per-player page records. showKaRa uses GUI calls,
 * so it must run inside OnGUI. It shares KaRaFS.stopIDX across its controls. The previous/next
 * buttons and the realm buttons write that stop index. The quantity controls then read it to pick
 * which spellForge entry to change. The coroutines wait a fixed time first and then act on scene
 * objects or the fields of this component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class IxleniaSelect : MonoBehaviour
{
    #region Methods

    public void loadNewIxlenia()
    {
        if (Application.loadedLevelName.Equals("cathedral_inside_past"))
        {
            if (ss_hasRealm("light"))
            {
                // The Unity bool check on getCurrentIxlenia(0) runs before .name is read, so a
                // missing entry skips the switch instead of throwing. Locked entries are removed
                // before the new level is requested.
                if (getCurrentIxlenia(0) && getCurrentIxlenia(0).name.IndexOf("Kid") > -1)
                {
                    RemoveAllLockedIxlenia();
                    Application.LoadLevel("newIxlenia");
                    Destroy(gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Draws into a GUI group whose origin is rPos, so the button rects are relative to that group.
    /// Each hover test adds rPos back to compare against the absolute mouse position. If KaRa is
    /// null, nothing is drawn.
    /// </summary>
    public void showKaRa(int id, Rect rPos, bool hasFocus)
    {

        if (KaRa != null)
        {
            KaRaInit(id);

            // Shrinks the panel rect to get the camera viewport: for rPos (100,50,300,400) this
            // gives x=109, width=279, height=254.
            Rect pos = rPos;
            pos.x += 9;
            pos.width -= 21;
            pos.height -= 146;

            // Camera pixel rects start at the bottom-left, so y is flipped: with Screen.height 768
            // the result is 768-50-28-254 = 436.
            pos.y = Screen.height - rPos.y - 28 - pos.height;       //inverted Y for opengl render

            // The first call in a frame only records the frame number. A second call in the same
            // frame renders the camera. Unity usually calls OnGUI more than once per frame
            // (layout, then repaint), so the render happens once per frame.
            if (lastDrawKaRaFrame == Time.frameCount)
            {
                kaRaCam.pixelRect = pos;
                kaRaCam.Render();
            }
            else
            {
                lastDrawKaRaFrame = Time.frameCount;
            }

            //WAYPOINTS

            Vector3 miP = Input.mousePosition;
            // Converts the mouse position to GUI coordinates (origin at top-left), matching the
            // rects used for hover tests.
            miP.y = Screen.height - miP.y;

            GUIStyle style = new GUIStyle();

            // For rPos 300x400 the next button sits at (257,264) inside the group.
            Rect pos2 = new Rect(rPos.width - 43, rPos.height - 136, 32, 32);       //ParentPosition gets 43 removed due to the way we parent GUI
            Texture2D kTex = next;

            Rect otsTest = pos2;
            otsTest.x = pos2.x + rPos.x;
            otsTest.y = pos2.y + rPos.y;

            if (mo.isMouseOverButton(miP, otsTest, null))
            {
                kTex = next_over;
            }
            if (GUI.Button(pos2, kTex, style))
            {
                // FindNext gets a start index one past the current stop and a forward flag. Its
                // result becomes the new stop, and showSpellGroup refreshes the display for it.
                KaRaFS.stopIDX = FindNext(KaRaFS.stopIDX + 1, true);
                KaRaFS.playerInReverse = false;
                kaRaSplGrp.showSpellGroup(KaRaFS.stopIDX);
            }

            pos2.x = 12;        //ParentPosition gets 43 removed due to the way we parent GUI
            kTex = prev;

            otsTest = pos2;
            otsTest.x = pos2.x + rPos.x;
            otsTest.y = pos2.y + rPos.y;

            if (mo.isMouseOverButton(miP, otsTest, null))
            {
                kTex = prev_over;
            }
            if (GUI.Button(pos2, kTex, style))
            {
                // Mirrors the next button: it starts one before the current stop, searches with
                // the flag false, and marks travel as reversed.
                KaRaFS.stopIDX = FindNext(KaRaFS.stopIDX - 1, false);
                KaRaFS.playerInReverse = true;
                kaRaSplGrp.showSpellGroup(KaRaFS.stopIDX);
            }

            style.font = mo.KeyBindFont;
            style.alignment = TextAnchor.MiddleLeft;
            style.normal.textColor = Color.white;

            // The realm strip starts at x=48 with 32-pixel slots. Slot i is indexed into
            // spellForge, so spellForge needs at least realms.Length entries.
            pos2 = new Rect(48, rPos.height - 136, 32, 32);

            int i;
            for (i = 0; i < realms.Length; i++)
            {
                int tPOS = 0;
                if (spellForge[i].hasRealm)
                {
                    // Maps slot i to an icon index in realms; for example, slot 0 shows realms[5].
                    // For any i above 7, tPOS stays 0.
                    switch (i)
                    {
                        case 0: tPOS = 5; break; //CHAOS
                        case 1: tPOS = 3; break; //DEATH
                        case 2: tPOS = 6; break; //DECAY
                        case 3: tPOS = 2; break; //DEITY
                        case 4: tPOS = 4; break; //LIFE
                        case 5: tPOS = 7; break; //NATURE
                        case 6: tPOS = 0; break; //ORDER
                        case 7: tPOS = 1; break; //WRATH
                    }

                    // Only the first matching branch sets the direction. Examples: stop 2 clicking
                    // slot 1 reverses; stop 5 clicking slot 3 reverses; stop 7 clicking slot 3
                    // goes forward. Clicking the slot already selected matches no branch, so
                    // playerInReverse keeps its old value.
                    if (GUI.Button(pos2, realms[tPOS], style))
                    {
                        //determine which direction to send KaRa based on her position, and the button pressed
                        if (KaRaFS.stopIDX < 4 && i < KaRaFS.stopIDX) //standard currently going right, but hitting one to the left (into end of end)
                        {
                            KaRaFS.playerInReverse = true;
                        }
                        else if (KaRaFS.stopIDX < 4 && i < 4 && i > KaRaFS.stopIDX) //standard, going from prev to next
                        {
                            KaRaFS.playerInReverse = false;
                        }
                        else if (KaRaFS.stopIDX >= 4 && i >= 4 && i < KaRaFS.stopIDX) //stitch tel path, going from next to prev
                        {
                            KaRaFS.playerInReverse = true;
                        }
                        else if (KaRaFS.stopIDX >= 4 && i >= 4 && i > KaRaFS.stopIDX) //stitch tel path, going from prev to next
                        {
                            KaRaFS.playerInReverse = false;
                        }
                        else if (KaRaFS.stopIDX >= 4 && KaRaFS.stopIDX < 6 && i < 4 && i >= 2) //stitch tel path going to beginning while in stitch path
                        {
                            KaRaFS.playerInReverse = true;
                        }
                        else if (KaRaFS.stopIDX >= 4 && i < 4) //stitch tel path headed back
                        {
                            KaRaFS.playerInReverse = false;
                        }
                        else if (KaRaFS.stopIDX < 4 && KaRaFS.stopIDX > 2 && i >= 4 && i < 6) //standard, but heading into tel path from present
                        {
                            KaRaFS.playerInReverse = false;
                        }
                        else if (KaRaFS.stopIDX < 4 && i >= 4) //standard, hitting ends
                        {
                            KaRaFS.playerInReverse = true;
                        }

                        KaRaFS.stopIDX = i;
                        kaRaSplGrp.showSpellGroup(KaRaFS.stopIDX);
                    }

                    // Quantities are drawn in the row below the icons. y is moved down 32 and
                    // restored afterwards, so the next slot's icon stays on the icon row.
                    if (charges)
                    {
                        pos2.y = pos2.y + 32;
                        GUI.Box(pos2, charges, style);

                        pos2.width = 32;

                        // The selected slot's count is white and every other count is gray.
                        if (i == KaRaFS.stopIDX)
                        {
                            style.normal.textColor = Color.white;
                        }
                        else
                        {
                            style.normal.textColor = Color.gray;
                        }

                        // The 999 cap only affects the displayed text. Counts under 100 are
                        // centred, and three-digit counts are left-aligned to fit the 32-pixel
                        // slot.
                        int rTmp = spellForge[i].qty;
                        if (rTmp > 999)
                        {
                            rTmp = 999;
                        }

                        if (rTmp < 100)
                        {
                            style.alignment = TextAnchor.MiddleCenter;
                        }
                        else
                        {
                            style.alignment = TextAnchor.MiddleLeft;
                        }

                        GUI.Label(pos2, rTmp.ToString(), style);

                        pos2.width = 32;
                        pos2.y = pos2.y - 32;
                    }
                }

                // Advances for every slot, including realms the player lacks, so each slot keeps a
                // fixed x of 48 + 32*i.
                pos2.x = pos2.x + 32;
            }

            // The highlight uses the same slot formula, so stop 3 lands at x = 144 on the icon
            // row.
            float xOff = 32 * KaRaFS.stopIDX;
            pos2.x = 48 + xOff;
            GUI.Box(pos2, realm_over, style);

            //# MOUSE OVER
            if (miP.x > rPos.x && miP.x < rPos.x + rPos.width && miP.y > rPos.y && miP.y < rPos.y + rPos.height)        //MouseOver TargetText: inside the 3DStage proper
            {
                RaycastHit hit = new RaycastHit();
                Vector3 mP = Input.mousePosition;
                // Uses the raw Input.mousePosition because ScreenPointToRay expects bottom-left
                // screen coordinates, not the flipped miP.
                Ray ray = kaRaCam.ScreenPointToRay(mP);
                float distance = 50.0f;
                int layerMask = camera.cullingMask;
                // -5 has every bit set except bit 2, so the ray tests all layers but that one.
                layerMask = -5;                    //ray should hit everything (according to my resarch) regardless of cullingMask..DOES NOT WORK FOR OBJECTS IN THE BELOW 8 LAYERS

                if (Physics.Raycast(ray, out hit, distance, layerMask))
                {
                    MouseOverObj mOobj = (MouseOverObj)(hit.transform.gameObject.GetComponent(typeof(MouseOverObj)));
                    if (mOobj != null)
                    {
                        if (mOobj.mouseOverText != null)
                        {
                            // mouseOverText is indexed by the current language id, so it needs an
                            // entry for every language id in use.
                            mo.setTargetString(mOobj.mouseOverText[mo.getCurLangID()]);
                        }
                    }
                }
            }

            //# SPELL INVENTORY
            if (krajules != null)
            {

                // Centres the inventory icon: a 300-wide panel gives x = 138. The plus button then
                // lands at 186 and the minus button at 106.
                pos2.x = ((float)rPos.width / 2) - 12;
                pos2.y = rPos.height - 64;
                pos2.height = 32;
                pos2.width = 32;
                GUI.Box(pos2, krajules, style);

                style.font = mo.getFont(0);
                style.normal.textColor = Color.white;
                style.alignment = TextAnchor.LowerLeft;

                pos2.y = rPos.height - 48;
                pos2.width = 100;
                GUI.Label(pos2, "x " + inv.getKrajules(id), style);

                pos2.width = 32;
                pos2.x = pos2.x + 48;
                pos2.y = rPos.height - 72;

                otsTest = pos2;
                otsTest.x = pos2.x + rPos.x;
                otsTest.y = pos2.y + rPos.y;

                // The plus control appears only while the selected stop holds fewer than 999 and
                // the inventory for id is above zero. Otherwise nothing is drawn there.
                if (spellForge[KaRaFS.stopIDX].qty < 999 && inv.getKrajules(id) > 0)
                {
                    if (mo.isMouseOverButton(miP, otsTest, null))
                    {
                        // A click moves one unit from the inventory into the selected spellForge
                        // entry.
                        if (GUI.Button(pos2, plusMinus[3], style))
                        {
                            inv.setKrajules(id, inv.getKrajules(id) - 1);
                            spellForge[KaRaFS.stopIDX].qty = spellForge[KaRaFS.stopIDX].qty + 1;
                        }
                        else
                        {
                            // Holding the action button over the control repeats after a
                            // one-second delay. karaClickDelay is pushed one second ahead on every
                            // hovered frame where the button is up. After that, 10 units move
                            // every 0.2 seconds.
                            if (karaClickDelay < Time.time && IxleniaInput.input.getKey(IxleniaInput.KI_Keys.actionButton))
                            {
                                if (holdDownAddKrajulesTime < Time.time)
                                {
                                    holdDownAddKrajulesTime = Time.time + 0.2f;
                                    // The 10-step needs strictly more than 10 in the inventory. At
                                    // exactly 10, only single clicks transfer.
                                    if (inv.getKrajules(id) > 10)
                                    {
                                        inv.setKrajules(id, inv.getKrajules(id) - 10);
                                        spellForge[KaRaFS.stopIDX].qty = spellForge[KaRaFS.stopIDX].qty + 10;
                                    }
                                }
                            }
                            else
                            {
                                if (!IxleniaInput.input.getKey(IxleniaInput.KI_Keys.actionButton))
                                {
                                    karaClickDelay = Time.time + 1;
                                }
                            }
                        }
                    }
                    else
                    {
                        // When not hovered, a static icon is drawn instead of a button, so clicks
                        // and holds are ignored.
                        GUI.Box(pos2, plusMinus[1], style);
                    }
                }

                pos2.x = pos2.x - 80;

                otsTest = pos2;
                otsTest.x = pos2.x + rPos.x;
                otsTest.y = pos2.y + rPos.y;

                // Mirrors the plus control, returning units from the selected entry to the
                // inventory. It appears only while that entry is above zero, and its 10-step also
                // needs more than 10.
                if (spellForge[KaRaFS.stopIDX].qty > 0)
                {
                    if (mo.isMouseOverButton(miP, otsTest, null))
                    {
                        if (GUI.Button(pos2, plusMinus[2], style))
                        {
                            inv.setKrajules(id, inv.getKrajules(id) + 1);
                            spellForge[KaRaFS.stopIDX].qty = spellForge[KaRaFS.stopIDX].qty - 1;
                        }
                        else
                        {

                            if (karaClickDelay < Time.time && IxleniaInput.input.getKey(IxleniaInput.KI_Keys.actionButton))
                            {
                                if (holdDownAddKrajulesTime < Time.time)
                                {
                                    holdDownAddKrajulesTime = Time.time + 0.2f;
                                    if (spellForge[KaRaFS.stopIDX].qty > 10)
                                    {
                                        inv.setKrajules(id, inv.getKrajules(id) + 10);
                                        spellForge[KaRaFS.stopIDX].qty = spellForge[KaRaFS.stopIDX].qty - 10;
                                    }
                                }
                            }
                            else
                            {
                                if (!IxleniaInput.input.getKey(IxleniaInput.KI_Keys.actionButton))
                                {
                                    karaClickDelay = Time.time + 1;
                                }
                            }
                        }
                    }
                    else
                    {
                        GUI.Box(pos2, plusMinus[0], style);
                    }
                }
            }
        }
    }

    /// <summary>
    /// After one second, looks up the scene object named "Quests". If it has a QuestManager, calls
    /// setDefaults with the current gameScene and gameAct.
    /// </summary>
    IEnumerator doneEat(string iconName)
    {
        yield return new WaitForSeconds(1.0f);

        GameObject musicBox = GameObject.Find("Quests");
        if (musicBox)
        {
            QuestManager qMan = (QuestManager)musicBox.GetComponent(typeof(QuestManager)); ;
            if (qMan)
            {
                qMan.setDefaults(gameScene, gameAct);
            }
        }
    }

    /// <summary>
    /// Drops the last character of iconName, so an empty string makes Substring throw before
    /// anything else runs.
    /// </summary>
    public void eat(string iconName)
    {
        string hold = iconName.Substring(0, iconName.Length - 1);

        if (mo)
        {
            float gHProg = mo.getHungerLevel(0);
            // Adds 0.4 to hunger slot 0 and clamps at 1: 0.8 becomes 1.2 and is clamped to 1.
            gHProg += .4f;
            if (gHProg > 1)
            {
                gHProg = 1;
            }
            mo.setHungerLevel(0, gHProg);
        }

        StartCoroutine(doneEat(hold));
    }

    /// <summary>
    /// After one second, stops every non-null entry in previewVideos; null entries are skipped.
    /// </summary>
    IEnumerator delayInstantBlur()
    {
        yield return new WaitForSeconds(1f);
        if (previewVideos != null)
        {                  //hack to stop videoPreview crappieness
            for (int i = 0; i < previewVideos.Length; i++)
            {
                if (previewVideos[i] != null)
                {
                    previewVideos[i].Stop();
                }
            }
        }
    }


    /// <summary>
    /// Raises grain in 0.05 steps until the maximum reaches 1, swaps the theatre via
    /// setBattleTheatre, then lowers grain until the minimum falls to 0.1. A maximum starting at
    /// 0.5 takes 10 steps up. Each short wait still resumes no sooner than the next frame, so the
    /// ramp runs at most one step per frame.
    /// </summary>
    IEnumerator delayTheatreEnds(GameObject battleCanvas)
    {
        if (ne != null)
        {
            while (ne.grainIntensityMax < 1.0f)
            {
                ne.grainIntensityMin += .05f;
                ne.grainIntensityMax += .05f;
                yield return new WaitForSeconds(0.001f);
            }

            yield return new WaitForSeconds(0.1f);
            setBattleTheatre(battleCanvas);

            while (ne.grainIntensityMin > 0.1f)
            {
                ne.grainIntensityMin -= .05f;
                ne.grainIntensityMax -= .05f;
                yield return new WaitForSeconds(0.001f);
            }
        }

        // When ne is null, the ramps and setBattleTheatre are skipped, and only ste is disabled.
        if (ne)
        {
            ne.enabled = false;
        }

        if (ste)
        {
            ste.enabled = false;
        }
    }

    IEnumerator exitNow()
    {
        bool go = false;

        if (go && Application.loadedLevelName.IndexOf("StartScreen") == -1)
        {
            Sake pss = (Sake)gameObject.GetComponent(typeof(Sake));
            // A save starts only if no Sake component exists yet. The component is added after
            // saveCurrentGame is called, so a second call does not start another save.
            if (!pss)
            {
                saveCurrentGame(globalSpawnPoint, globalLevelToLoad);
                pss = (Sake)gameObject.AddComponent(typeof(Sake));
                pss.updateOnExit = true;
            }

            if (httpM)
            {
                httpM.close();
            }


            //turn off udp so we can save faster!
            GameSpy GS = (GameSpy)gameObject.GetComponent(typeof(GameSpy));
            if (GS)
            {
                GS.enabled = false;
            }

            comrade comMan = (comrade)this.gameObject.GetComponent(typeof(comrade));
            if (comMan)
            {
                comMan.enabled = false;
            }

            // Checks once a second and quits only after the Sake component reports getAllDone.
            while (Application.isPlaying)
            {
                yield return new WaitForSeconds(1.0f);
                if (pss.getAllDone())
                {
                    Application.Quit();
                    break;
                }
            }
        }
        else
        {
            Application.Quit();
        }
    }

    /// <summary>
    /// After five seconds, sets spawnPoint to mood and passes funnelBig and vol to LoadLevel.
    /// </summary>
    IEnumerator queMusicAfterSec(string mood, string funnelBig, Texture2D vol)
    {
        yield return new WaitForSeconds(5);
        spawnPoint = mood;
        LoadLevel(funnelBig, vol);
    }

    /// <summary>
    /// Both page methods key records by mainPlayer[id].ID rather than by id, so reads and writes
    /// for a slot hit the same record.
    /// </summary>
    public void tomePageRead(int id, int page)
    {
        setReadBookPage(mainPlayer[id].ID, page);
    }

    public bool tomeHasBeenRead(int id, int page)
    {
        return hasReadBookPage(mainPlayer[id].ID, page);
    }
    #endregion
}
