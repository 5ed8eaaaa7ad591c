/*
 * Restarts the AudioSource's clip after it stops. While the clip is playing it checks every 5
 * seconds; once it finds the clip stopped, it waits restartDelay seconds and then calls Play.
 */
using UnityEngine;
using System.Collections;

public class LevelMusicController : MonoBehaviour
{
  private AudioSource AS;
  public float restartDelay = 20f;

  private void Start()
  {
    this.AS = (AudioSource) base.GetComponent(typeof(AudioSource));
    // Monitoring starts only when both an AudioSource and a clip are present.
    if((AS && AS.clip)) {
      base.StartCoroutine(this.monitorMusic());
    }
  }
  private IEnumerator monitorMusic()
  {
    float delayTime = 5f;
    bool needToPlay = false;
    while(Application.isPlaying) {
      yield return new WaitForSeconds(delayTime);
      if(needToPlay) {
        AS.Play();
        needToPlay = false;
      }
      if(AS.isPlaying) {
        delayTime = 5f;
      }
      else {
        delayTime = restartDelay;
        needToPlay = true;
      }
    }
  }

} // LevelMusicController
