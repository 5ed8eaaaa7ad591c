/*
 * Opens a door once the key object has entered the trigger and the player enters afterwards:
 * doTrigger hides the key and every offObject, and shows theDoor and onObject.
 */
using UnityEngine;

public class keyTrigger : MonoBehaviour
{

    public GameObject theKey;
    public GameObject theDoor;
    public GameObject[] offObject;
    public GameObject onObject;

    bool triggerDone;
    bool keyInTrigger;
    void Start()
    {
        gameObject.layer = 2;
    }

    public void doTrigger()
    {
            if (theKey)
                theKey.SetActiveRecursively(false);
            if (offObject != null)
            {
                for (int i = 0; i < offObject.Length; i++)
                {
                    if (offObject[i] != null)
                        offObject[i].SetActiveRecursively(false);
                }
            }
            if (theDoor)
                theDoor.SetActiveRecursively(true);
            if (onObject)
                onObject.SetActiveRecursively(true);
            triggerDone = true;

    }

    void OnTriggerEnter(Collider c)
    {
        if (triggerDone)
            return;

        if (c.CompareTag("Player"))
        {
           
            // The key must be in first; a player entry before that does nothing, and once
            // triggerDone is set, every entry is ignored.
            if (keyInTrigger)
                doTrigger();
        }
        else
            if (c.gameObject == theKey)
            {
                keyInTrigger = true;
            }

    }

}
