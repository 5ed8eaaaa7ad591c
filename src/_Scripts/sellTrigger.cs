/*
 * Sells any pickup that enters the trigger. It attaches a displayShop to the item and prices it
 * from the matching stock entry times its quantity. It can also show the price, and it adds the
 * price to the inventory's currency.
 */
using UnityEngine;

public class sellTrigger : MonoBehaviour
{
    public GameObject[] stock;
    public int[] sellPricePerLevel;
    public Font numberFont;

    Inventory inv;
    IxleniaSelect ks;
    void Start()
    {

        //get inventory reference
        if (GameObject.Find("_PlayerSelect") != null)
            ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
        GameObject invCam = GameObject.Find("InventoryCam");
        inv = (Inventory)invCam.GetComponent(typeof(Inventory));
        
    }

    int getPrice(GameObject obj)
    {
        if (stock != null && sellPricePerLevel != null && stock.Length == sellPricePerLevel.Length)
        {
 
            // Cuts instance names such as "Item(Clone)" at the first parenthesis so they match the
            // stock prefab name.
            string[] spl = obj.name.Split('(');
            for (int i = 0; i < stock.Length; i++)
            {

                if (stock[i].name.Equals(spl[0]))
                {
                    // The unit price is that entry times the level from getLevel(0); 5 at level 3
                    // gives 15.
                    int  num = sellPricePerLevel[i] * ks.getLevel(0);
                    return num;
                }
            }
        }
        // Unmatched items, or arrays of different lengths, sell for 1 per unit.
        return 1;
    }


    void OnTriggerEnter(Collider c)
    {
        if (c.gameObject)
        {
            pickup pickup = (pickup)c.gameObject.GetComponentInChildren(typeof(pickup));
            // The displayShop added below marks the item as sold, so a later entry by the same
            // item pays nothing.
            if (pickup != null && c.gameObject.GetComponent(typeof(displayShop)) == null)
            {
                AudioSource AS;
                AS = (AudioSource)gameObject.GetComponent(typeof(AudioSource));
                if (AS)
                {
                    AS.Play();
                }
                displayShop ds = (displayShop)c.gameObject.AddComponent(typeof(displayShop));
                ds.shopQty = pickup.qty;
                ds.shopItem = c.gameObject;
                // The total is the unit price times the pickup quantity; 15 times 2 gives 30.
                ds.shopPrice = getPrice(ds.shopItem)*ds.shopQty;
                ds.setShopItemClone(c.gameObject);
                if (numberFont != null)
                    ds.playPrice(ds.shopPrice,numberFont);

               if (inv)
                inv.setKrajules(0 ,inv.getKrajules(0) + ds.shopPrice);

            }
        }
    }
}
