/*
 * After a one-second wait, gives each displayShop child a random stock entry and spawns it using
 * that entry's offset and rotation. Its quantity and price are scaled by ks.getLevel(0). stock,
 * qtyPerLevel, krajulesPerLevel, offSet and zrot are parallel arrays read with the same random
 * index.
 */
using UnityEngine;
using System.Collections;

public class displaySetupShop : MonoBehaviour {

    public GameObject[] stock;
    public int[] krajulesPerLevel;
    public int[] qtyPerLevel;
    public float[] zrot;
    public Vector3[] offSet;
    private displayShop[] shopDisplay;
    private IxleniaSelect ks;

    IEnumerator Start()
    {
        yield return new WaitForSeconds(1);
        
        if(GameObject.Find("_PlayerSelect"))
        {
            ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
        }
        Component[] sdisp = gameObject.GetComponentsInChildren(typeof(displayShop));
        if(sdisp != null && sdisp.Length > 0)
        {
            shopDisplay = new displayShop[sdisp.Length];
            for(int i=0; i < shopDisplay.Length; ++i)
            {
                shopDisplay[i] = (displayShop)sdisp[i];
            }
            //setup the store!
            for(int j=0; j < shopDisplay.Length; ++j)
            {
                // Random.value * stock.Length lies in 0 to stock.Length; the clamp keeps the index
                // in range, so with 4 entries a value of 4.0 becomes index 3.
                float ftmp = Random.value * stock.Length;
                if(ftmp < 0)
                {
                    ftmp = 0;
                }
                if(ftmp > stock.Length - 1)
                {
                    ftmp = stock.Length - 1;
                }
                shopDisplay[j].shopItem = stock[(int)ftmp];
                // A qtyPerLevel of 2 at level 3 gives quantity 7, and the price has no added base,
                // so at level 0 it is 0.
                shopDisplay[j].shopQty = qtyPerLevel[(int)ftmp] * ks.getLevel(0) + 1;
                shopDisplay[j].shopPrice = krajulesPerLevel[(int)ftmp] * ks.getLevel(0);
                shopDisplay[j].spawnItem(offSet[(int)ftmp], zrot[(int)ftmp]);
            }
        }

    }
}
