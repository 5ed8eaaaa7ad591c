/*
 * Teleports any character-tagged collider that enters to the position and rotation of respawnAt;
 * nothing happens while respawnAt is unset.
 */
using UnityEngine;

public class respawnTrig : MonoBehaviour
{
    public GameObject respawnAt;
    void Start()
    {
        gameObject.layer = 2;
    }

    void OnTriggerEnter(Collider c)
    {

        if (c.CompareTag("Player") || c.CompareTag("NPC") || c.CompareTag("Enemy") || c.CompareTag("netPlayer") || c.CompareTag("aiPlayer"))
        {
            respawn(c.gameObject);
        }
    }

    void respawn(GameObject go)
    {
        if (go != null && respawnAt != null)
        {
            go.transform.position = respawnAt.transform.position;
            go.transform.rotation = respawnAt.transform.rotation;
        }
    }
}
