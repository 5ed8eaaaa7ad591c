/*
 * Moves the story progress stored in IxleniaSelect to this trigger's scene and act when the player
 * enters and the stored progress is earlier. It then shows watchMR, closes an open quest window
 * and deactivates itself.
 */
using UnityEngine;

public class sceneActTrig : MonoBehaviour
{

    public int scene;
    public int act;
    IxleniaSelect ks;
    public MeshRenderer watchMR;
    MouseOver3D mo;
    void Start()
    {
        ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
        mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
    }

    void OnTriggerEnter(Collider c)
    {
        if (c.CompareTag("Player"))
        {
            // Progress only moves forward: a later scene always wins, and within the same scene
            // only a higher act does. With 2/5 stored, a 2/3 trigger does nothing and a 3/1
            // trigger advances.
            if (ks.gameScene < scene)
            {
                ks.gameScene = scene;
                ks.gameAct = act;
                if (watchMR)
                    watchMR.enabled = true;

                if (mo.isQuestWindowOpen() == true)
                    mo.closeQuestWindow();

                gameObject.active = false;
            }
            else
            {

                if (ks.gameScene == scene && ks.gameAct < act)
                {
                    ks.gameScene = scene;
                    ks.gameAct = act;
                    if (watchMR)
                        watchMR.enabled = true;
                    if (mo.isQuestWindowOpen() == true)
                        mo.closeQuestWindow();

                    gameObject.active = false;
                }
            }


        }
    }
}
