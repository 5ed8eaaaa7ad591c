/*
 * Moves the current player character to a destination spawner's position and rotation when the
 * player enters the trigger. With useShopFX this happens after a 0.5 second delay behind the
 * shop-style fade; otherwise it happens at once.
 */
using UnityEngine;
using System.Collections;

public class doorWarpTrig : MonoBehaviour
{
    public GameObject destDoorSpawner;
    public GameObject myDoorSpawner;
    public bool useShopFX; // uses a darker fader
    public Texture2D loadingScreen;

    void doDoorWarp()
    {
        IxleniaSelect ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
        // Index 0 selects the character to move; with no character or no destination, the direct
        // branch moves nothing.
        GameObject dkw = ks.getCurrentIxlenia(0);
        
        // image loads in 0.5 seconds
        // and then fades back in after char object is placed
        if (useShopFX) {
            IxleniaCamera kc = (IxleniaCamera)GameObject.Find("Player_Camera").GetComponent(typeof(IxleniaCamera));
            kc.ShopFX(this.loadingScreen);
            StartCoroutine(placePlayer(dkw));
	}
        else if (dkw != null && destDoorSpawner != null) {
            dkw.transform.position = destDoorSpawner.transform.position;
            dkw.transform.rotation = destDoorSpawner.transform.rotation;
	}
        
    }


    IEnumerator placePlayer(GameObject playerObj)
    {
        if (playerObj != null && destDoorSpawner != null)
        {
            // The null check comes before the wait, so a missing player or destination ends the
            // coroutine without moving anything.
            yield return new WaitForSeconds(0.5f);

            playerObj.transform.position = destDoorSpawner.transform.position;
            playerObj.transform.rotation = destDoorSpawner.transform.rotation; ;
        }
    }

    void OnTriggerEnter(Collider c)
    {
        if (c.CompareTag("Player"))
            doDoorWarp();
    }
}
