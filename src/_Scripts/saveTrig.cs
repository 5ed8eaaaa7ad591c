/*
 * Records a save point when the player enters, or the henchman while it is controlled: it spawns
 * SaveFX above the trigger, passes spawnPoint's name, or null, to savePoint and plays the sound.
 */
using UnityEngine;

public class saveTrig : MonoBehaviour
{
    public GameObject SaveFX;
    public GameObject spawnPoint;
    IxleniaSelect ks;
    AudioSource As;
    float saveTimer;
    void Start()
    {
        if (GameObject.Find("_PlayerSelect") != null)
            ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
        As = (AudioSource)gameObject.GetComponent(typeof(AudioSource));
    }

    void OnTriggerEnter(Collider c)
    {

        // Without _PlayerSelect, ks stays null and this trigger never saves.
        if (ks!=null && (c.CompareTag("Player")||(ks.henchieIsControlled && ks.getHenchman()==c.gameObject)))
        {
            if (saveTimer < Time.time) {
                // Allows at most one save per second; after a save at 10.0 seconds, entries are
                // ignored until after 11.0.
                saveTimer = Time.time + 1;
                if (SaveFX != null)
                {
                    Vector3 newPos = gameObject.transform.position;
                    newPos.y += 1.2f;
                    Instantiate(SaveFX, newPos, gameObject.transform.rotation);

                }

                string spawnPointName = null;
                if (spawnPoint != null)
                    spawnPointName = spawnPoint.name;

                ks.savePoint(spawnPointName);
            
                if (As != null)
                    As.Play();
            }
        }
    }
}
