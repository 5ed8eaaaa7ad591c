using UnityEngine;

[AddComponentMenu("PickUp Item")]
public class pickup : MonoBehaviour {
  void Start() {
    GameObject inventorygo = (GameObject)GameObject.Find("InventoryCam");
    if (inventorygo) {
      inv = (Inventory)inventorygo.GetComponent(typeof(Inventory));
    }
  }

  /// <summary>
  /// A displayShop on the parent, or on this object when it has no parent, turns the pickup into a
  /// purchase and returns before the inventory is touched.
  /// </summary>
  void doPickup() {
    if (inv) {
      if (gameObject.transform.parent != null) {
        displayShop ds = (displayShop)gameObject.transform.parent.gameObject.GetComponent(typeof(displayShop));
        if (ds) {
          ds.buyIt();
          return;
        }
      } else {
        if (gameObject.GetComponent(typeof(displayShop)) != null) {
          displayShop ds = (displayShop)gameObject.GetComponent(typeof(displayShop));
          if (ds) {
            ds.buyIt();
            return;
          }
        }
      }

      // Stays null when the object has no skin, weapon or armour component.
      Vector4[] clrs = null;
      CE_SkinRemove skin = (CE_SkinRemove)gameObject.GetComponent(typeof(CE_SkinRemove));
      if (skin != null) {
        // Assumes skin.clrs holds at least three colours.
        clrs = new Vector4[3];
        for (int i=0; i<3; i++) {
          clrs[i].x = skin.clrs[i].r;
          clrs[i].y = skin.clrs[i].g;
          clrs[i].z = skin.clrs[i].b;
          clrs[i].w = skin.clrs[i].a;
        }
      } else {
        CE_weaponItem wpn = (CE_weaponItem)gameObject.GetComponentInChildren(typeof(CE_weaponItem));
        if (wpn != null) {   // passing these are weapon customizations
          clrs = new Vector4[wpn.clrs.Length];
          for (int i=0; i<wpn.clrs.Length; i++) {   // these are bright first, but need to be dark first
            int k = i;
            // With more than three colours, i=2 overwrites slot 0 after i=0 and i=3 goes to slot
            // 2. For four colours, i = 0,1,2,3 map to slots 0,1,0,2.
            if (wpn.clrs.Length > 3 && i == 2) {
              k = 0;
            } else if (wpn.clrs.Length > 3 && i == 3) {
              k = 2;
            }
            clrs[k].x = wpn.clrs[i].r;
            clrs[k].y = wpn.clrs[i].g;
            clrs[k].z = wpn.clrs[i].b;
            clrs[k].w = wpn.clrs[i].a;
          }
        } else {
          // check for armour
          armour arm = (armour)gameObject.GetComponent(typeof(armour));
          if (arm) {     // for armour, texture type is sent with zero'd out clrs
            clrs = new Vector4[3];
            // For example, texturePos 51 becomes 0.2. The other entries stay zero.
            clrs[0].x = arm.texturePos / 255f;  // these clrs encode values
          }
        }
      }

      // The shareTrigger is told before the item goes to the inventory.
      if (st) {
        st.taken(gameObject);
      }
      inv.PickUpItem(0, gameObject, qty, clrs, attrTypes, attrVal);
    }
  }

  public bool canHaveAttrs;
  public int[] attrTypes;
  public int[] attrVal;
  public string invAttrs;
  Inventory inv;

  /// <summary>
  /// This is another way of letting us know that we have been taken?
  /// </summary>
  public shareTrigger st;
  /// <summary>
  /// This is the qty that the player is supposed to get
  /// </summary>
  public int qty = 1;

}
