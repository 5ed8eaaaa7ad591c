using UnityEngine;
using System.Collections;

public partial class IxleniaSelect : MonoBehaviour
{
    IEnumerator syncNQuit()
    {
        Sake pss = (Sake)gameObject.GetComponent(typeof(Sake));
        if (!pss)
        {
            saveCurrentGame(globalSpawnPoint, globalLevelToLoad);
            pss = (Sake)gameObject.AddComponent(typeof(Sake));
            pss.updateOnExit = true;
        }

        if (httpM) httpM.close();

        //turn off udp so we can save faster!
        GameSpy GS = (GameSpy)gameObject.GetComponent(typeof(GameSpy));
        if (GS) GS.enabled = false;

        comrade comMan = (comrade)gameObject.GetComponent(typeof(comrade));
        if (comMan) comMan.enabled = false;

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
}
