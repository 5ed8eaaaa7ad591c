/*
 * Runs a timed intro sequence over GUI textures and two spline followers. Start looks up the
 * IxleniaSelect on "_PlayerSelect", centers the breached texture and starts playIntro. playIntro
 * reveals the story panels, fades the black overlay while restarting the splines, then waits for
 * fs to reach waypoint indices 2, 7 and 9, shows and hides a book overlay, resumes fs and finally
 * flags the breached texture for OnGUI. ks.noShowAIGui is set while the overlays cover the screen.
 * stopStartTimed records when fs was stopped, so each restart shifts the spline's start time by
 * the time it spent stopped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LODIntro : MonoBehaviour
{
  public Camera mainCam;
  public IxleniaAttack[] goodGuys;
  public GUITexture blackFader;
  public Color blackFaderClr = Color.gray;
  public GUITexture bookBase;
  public FollowSpline fs;
  public FollowSpline fs2;
  IxleniaSelect ks;
  public GUITexture[] storyText;
  public GUITexture[] gradientFill;
  void Start()
  {
    ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
    // Centers the texture; on a 1920x1080 screen a 400x100 texture gives x = 960 - 200 = 760 and y
    // = 540 - 50 = 490.
    breachedText_rect = new Rect(Screen.width*0.5f-breachedText.width*0.5f, Screen.height*0.5f-breachedText.height*0.5f, breachedText.width, breachedText.height);
    StartCoroutine(playIntro());
  }
  IEnumerator playIntro()
  {
    fs.enabled = false;
    fs2.enabled = false;
    stopStartTimed = Time.time;
    
    float fade = 1.0f;
    ks.noShowAIGui = true;
    // The loop is bounded by gradientFill but also indexes storyText, so storyText needs at least
    // as many entries. Each overlay drops from 0.95 to about 0 in 20 steps of 0.05 s, then a 0.25
    // s pause comes before the next panel.
    for(int i=0; i < gradientFill.Length; i++) {
      storyText[i].enabled = true;
      gradientFill[i].enabled = true;
      fade = 1.0f;
      for(int j=0; j < 20; j++) {
        fade -= 0.05f;
        gradientFill[i].color = Color.gray * fade;
        yield return new WaitForSeconds(0.05f);
      }
      gradientFill[i].enabled = false;
      yield return new WaitForSeconds(0.25f);
    }
    yield return new WaitForSeconds(2.5f);
    fade = 1.0f;
    float newNow;
    for(int j=0; j < 20; j++) {
      fade -= 0.05f;
      if(fade < 0.0f) {
          fade = 0.0f;
      }
      for(int i=0; i < gradientFill.Length; i++) {
        storyText[i].color = blackFaderClr * fade;
      }
      blackFader.color = blackFaderClr * fade;
      if(j == 5) { //Restart the spline to save the frames it eats up before the user can see the screen.
        // Adds the time elapsed since stopStartTimed to fs's old start time; with a start of 3.0
        // and 10.0 seconds elapsed the new start is 13.0. fs2 is given the same value.
        newNow = Time.time - stopStartTimed;
        newNow += fs.getStartTime();
        fs.setStartTime(newNow);
        fs.enabled = true;
        fs2.setStartTime(newNow);
        fs2.enabled = true;
      }
      yield return new WaitForSeconds(0.05f);
    }
    for(int i=0; i < storyText.Length; i++) {
      storyText[i].enabled = false;
    }
    blackFader.enabled = false;
    blackFader.color = blackFaderClr * 0.0f;

    // Polls every 0.1 s for fs to reach waypoint 2, giving up after 20000 polls.
    for(int i = 0; i < 20000; i++) {
      if(fs.currentIDX >= 2) {
        break;
      }
      yield return new WaitForSeconds(0.1f);
    }
    yield return new WaitForSeconds(1.1f);
    ks.noShowAIGui = false;
    
    for(int i = 0; i < 20000; i++) {
      if(fs.currentIDX >= 7) {
        break;
      }
      yield return new WaitForSeconds(0.1f);
    }
    bookBase.enabled = true;
    blackFader.enabled = true;
    ks.noShowAIGui = true;
    // After the book fades in, waitForIDX(9) stops fs at waypoint 9 and records stopStartTimed for
    // the restart below.
    yield return StartCoroutine(fadeBookIn(blackFaderClr));
    yield return StartCoroutine(waitForIDX(9));

    yield return new WaitForSeconds(1.1f);
    yield return StartCoroutine(fadeBookOut(blackFaderClr));

    // Only fs is restarted here; fs2 keeps running untouched.
    newNow = Time.time - stopStartTimed;
    newNow += fs.getStartTime();
    fs.setStartTime(newNow);
    fs.enabled = true;
    ks.noShowAIGui = false;

    yield return new WaitForSeconds(4.5f);
    drawBreachedText = true;
    yield return new WaitForSeconds(8.5f);
    drawBreachedText = false;
  }
  /// <summary>
  /// Polls every 10 ms, for at most 2000 polls, until fs reaches IDX, then disables fs and stamps
  /// stopStartTimed. The remaining wait pads the whole call to at least 2.25 seconds after it
  /// began.
  /// </summary>
  IEnumerator waitForIDX(int IDX)
  {
    float waitTime = 2.25f;
    float end = Time.time + waitTime;
    
    for(int j = 0; j < 2000; j++) {
      if(fs.currentIDX >= IDX) {
        fs.enabled = false;
        stopStartTimed = Time.time;
        break;
      }
      yield return new WaitForSeconds(0.010f);
    }
    
    float wait = end - Time.time;
    if(wait > 0.0f) {
      yield return new WaitForSeconds(wait);
    }
  }
  /// <summary>
  /// fade1 reaches 1 after 5 steps and fade2 after 4; both are clamped for the remaining steps.
  /// </summary>
  IEnumerator fadeBookIn(Color clr)
  {
    float fade1 = 0.0f;
    float fade2 = 0.0f;
    for(int i = 0; i < 10; i++) {
      fade1 += 0.2f;
      fade2 += 0.25f;
      if(fade1 > 1.0f) {
        fade1 = 1.0f;
      }
      if(fade2 > 1.0f) {
        fade2 = 1.0f;
      }
      bookBase.color = clr * fade1;
      blackFader.color = blackFaderClr * fade2;
      yield return new WaitForSeconds(0.010f);
    }
  }
  /// <summary>
  /// fade1 is 0.04 after 8 steps and is clamped to 0 on the ninth; fade2 reaches about 0 on the
  /// tenth.
  /// </summary>
  IEnumerator fadeBookOut(Color clr)
  {
    float fade1 = 1.0f;
    float fade2 = 1.0f;
    for(int i = 0; i < 10; i++) {
      fade1 -= 0.12f;
      fade2 -= 0.1f;
      if(fade1 < 0.0f) {
        fade1 = 0.0f;
      }
      if(fade2 < 0.0f) {
        fade2 = 0.0f;
      }
      bookBase.color = clr * fade1;
      blackFader.color = blackFaderClr * fade2;
      yield return new WaitForSeconds(0.010f);
    }
  }
  public Texture2D breachedText;
  private Rect breachedText_rect;
  private bool drawBreachedText;
  private float stopStartTimed;
  /// <summary>
  /// Draws the texture only while playIntro holds drawBreachedText true, 8.5 seconds in all.
  /// </summary>
  void OnGUI()
  {
    if(drawBreachedText == true) {
      GUI.DrawTexture(breachedText_rect, breachedText);
    }
  }
} // LODIntro
