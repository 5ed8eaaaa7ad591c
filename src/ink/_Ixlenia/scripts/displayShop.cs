/*
 * Runs one shop slot. spawnItem places a display copy of shopItem on this object, and buyIt opens
 * a yes/no popup through mo. Choosing Yes passes the copy, its colors and attributes to
 * inv.PickUpItem and subtracts shopPrice from krajules slot 0, but only if the player can afford
 * it. Separately, playPrice starts a number that OnGUI draws for about three seconds. Start looks
 * up mo, inv and playerCam, which spawnItem, buyIt and pickItUp need; playPrice calls Start itself
 * when mo is still null.
 */
using UnityEngine;

public class displayShop : MonoBehaviour {

    public GameObject shopItem;
    public int shopPrice = 0;
    public int shopQty=0;
    /// <summary>
    /// spawnItem only spawns while this is null, so a slot holds at most one copy unless
    /// setShopItemClone replaces it.
    /// </summary>
    private GameObject shopItemClone;

    private MouseOver3D mo;
    private Inventory inv;
    private IxleniaSelect ks;
    private Camera playerCam;

    /// <summary>
    /// OnGUI draws animatedPrice only while it is above zero; ypos is the vertical world offset it
    /// is drawn at.
    /// </summary>
    private int animatedPrice;
    private float ypos;
    private Font numberFont;
    private float numberTimer;

    public void setShopItemClone(GameObject go)
    {
        shopItemClone = go;
    }

    void Start()
    {
        if(GameObject.Find("_PlayerSelect"))
        {
            ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
        }
        GameObject go = GameObject.Find("Player_Camera");
        mo = (MouseOver3D)go.GetComponent(typeof(MouseOver3D));
        GameObject goi = GameObject.Find("InventoryCam");
        inv = (Inventory)goi.GetComponent(typeof(Inventory));
        playerCam = (Camera)go.GetComponent(typeof(Camera));
    }

    public void buyIt()
    {
        mo.startPopup(yesNo);
    }

    /// <summary>
    /// mo calls this to draw the popup body, with rpos as the popup rect; button rects are relative
    /// to rpos, so s adds rpos.x and rpos.y to hit-test the mouse in screen space.
    /// </summary>
    public void yesNo(Rect rpos, bool hasFocus)
    {
        Vector3 mousePos = Input.mousePosition;
        mousePos.y = Screen.height - mousePos.y;
        Rect mrect = new Rect(40, 40, 70, 40);

        GUIStyle bstyle = new GUIStyle(mo.getToolTipStyle());
        bstyle.alignment = TextAnchor.MiddleCenter;


        // The price label fills the 64-pixel box just left of center, aligned right, and the
        // ks.krajules image fills the box just right of center.
        mrect = new Rect((rpos.width * 0.5f) - 64, 10, 64, 64);
        
        GUIStyle mstyle = new GUIStyle();
        mstyle.normal.textColor = Color.white;
        mstyle.font = mo.getFont(0);
        mstyle.alignment = TextAnchor.LowerRight;
        mrect.x += 64;
        GUI.Box(mrect, ks.krajules, mstyle);
        mrect.x -= 64;
        GUI.Label(mrect, shopPrice+"", mstyle);

        mrect = new Rect(40, 80, 70, 30);

        Rect s = mrect;
        s.x += rpos.x;
        s.y += rpos.y;

        // Without focus the buttons are drawn as gray boxes that cannot be clicked; with focus
        // their text turns black under the mouse.
        if (!hasFocus)
        {
            bstyle.normal.textColor = Color.gray;
        }
        else if (mo.isMouseOverButton(mousePos, s))
        {
            bstyle.normal.textColor = Color.black;
        }
        else
        {
            bstyle.normal.textColor = Color.white;
        }
   
        if (!hasFocus)
        {
            GUI.Box(mrect, "Yes", bstyle);
        }
        else if (GUI.Button(mrect, "Yes", bstyle))
        {
            // The popup closes after Yes even when pickItUp returns early for lack of krajules.
            pickItUp();
            mo.stopPopup();
        }

        // No sits 100 pixels right of Yes; s moves by the same amount so hit-testing still
        // matches.
        mrect.x += 100;
        s.x += 100;
        if (!hasFocus)
        {
            bstyle.normal.textColor = Color.gray;
        }
        else if (mo.isMouseOverButton(mousePos, s))
        {
            bstyle.normal.textColor = Color.black;
        }
        else
        {
            bstyle.normal.textColor = Color.white;
        }

        if (!hasFocus)
        {
            GUI.Box(mrect, "No", bstyle);
        }
        else if (GUI.Button(mrect, "No", bstyle))
        {
            mo.stopPopup();
        }
    }

    public void spawnItem(Vector3 offset, float trot)
    {
        // Does nothing when shopItem is unset or a copy already exists.
        if (shopItem != null && shopItemClone == null)
        {
            shopItemClone = (GameObject)Instantiate(shopItem);
            if (shopItemClone)
            {
                mo.replaceInvShader(shopItemClone);
                shopItemClone.transform.position = gameObject.transform.position + offset;
                shopItemClone.transform.rotation = gameObject.transform.rotation * Quaternion.Euler(0f, 0f, trot);
                // With its Rigidbody removed, the copy is no longer simulated by physics.
                Rigidbody rb = (Rigidbody)shopItemClone.GetComponent(typeof(Rigidbody));
                if (rb)
                {
                    Destroy(rb);
                }

                pickup p = (pickup)shopItemClone.GetComponent(typeof(pickup));
                if(p)
                {
                    p.qty = shopQty;
                }

                // RotateObject is added to this slot's object, not to the copy; the copy becomes
                // its child below.
                RotateObject ro = (RotateObject)gameObject.AddComponent(typeof(RotateObject));
                ro.rot.y = 1.0f;
                RaycastHit hit = new RaycastHit();
                int mask = 1;
                // The mask covers every layer except layer 11.
                mask = ~(1 << 11);
                Ray r = new Ray(gameObject.transform.position, Vector3.up);
                // A hit within 4 units above moves the hit object by slot position minus hit
                // point; a hit 1.5 units up moves that object down 1.5. If the first cast misses,
                // a second cast starts 0.1 units toward -z.
                if (Physics.Raycast(r, out hit, 4.0f, mask))
                {
                    Vector3 dest = gameObject.transform.position - hit.point;
                    hit.transform.gameObject.transform.position += dest;
                }
                else
                {
                    r = new Ray(gameObject.transform.position - (Vector3.forward * 0.1f), Vector3.up);
                    if (Physics.Raycast(r, out hit, 4.0f, mask))
                    {
                        Vector3 dest = gameObject.transform.position - hit.point;
                        hit.transform.gameObject.transform.position += dest;
                    }
                }
                shopItemClone.transform.parent = gameObject.transform;
                pickAttributes(shopItemClone);
            }
        }
    }

    void pickAttributes(GameObject go)
    {
        // Passes the copy's first pickup component to inv.pickAttrs.
        pickup po = (pickup)go.GetComponentInChildren(typeof(pickup));
        inv.pickAttrs(po);
    }

    void pickItUp()
    {
        if (inv)
        {
			// With 40 krajules and a price of 50, nothing happens.
			if (inv.getKrajules(0) < shopPrice) { return; }
			
            Vector4[] newClrs = null;
            // A CE_SkinRemove copy gives three colors, read from clrs[0..2], as rgba Vector4s.
            // Otherwise the CE_weaponItem colors are used, and with more than three of them entry
            // 2 goes to slot 0 and entry 3 to slot 2. With four entries, slot 0 ends with entry
            // 2's color and slot 3 stays zero.
            CE_SkinRemove ctmp = (CE_SkinRemove)shopItemClone.GetComponent(typeof(CE_SkinRemove));
            if (ctmp != null)
            {
                newClrs = new Vector4[3];
                for (int i = 0; i < 3; ++i)
                {
                    newClrs[i].x = ctmp.clrs[i].r;
                    newClrs[i].y = ctmp.clrs[i].g;
                    newClrs[i].z = ctmp.clrs[i].b;
                    newClrs[i].w = ctmp.clrs[i].a;
                }
            }
            else
            {

                CE_weaponItem cctmp = (CE_weaponItem)shopItemClone.GetComponentInChildren(typeof(CE_weaponItem));
                if (cctmp != null)
                {
                    newClrs = new Vector4[cctmp.clrs.Length];
                    for (int i = 0; i < cctmp.clrs.Length; ++i)
                    {
                        int ii = i;
                        if (cctmp.clrs.Length > 3 && i == 2)
                        {
                            ii = 0;
                        }
                        else if (cctmp.clrs.Length > 3 && i == 3)
                        {
                            ii = 2;
                        }
                        newClrs[ii].x = cctmp.clrs[i].r;
                        newClrs[ii].y = cctmp.clrs[i].g;
                        newClrs[ii].z = cctmp.clrs[i].b;
                        newClrs[ii].w = cctmp.clrs[i].a;
                    }
                }
            }

            pickup pp = (pickup)shopItemClone.GetComponentInChildren(typeof(pickup));
            // newClrs stays null when the copy has neither color component.
            inv.PickUpItem(0, shopItemClone, shopQty, newClrs, pp.attrTypes, pp.attrVal);
            inv.setKrajules(0, inv.getKrajules(0) - shopPrice);
        }
    }

    void OnGUI()
    {
        if (animatedPrice <= 0)
        {
            return;
        }
        Vector3 objpos = gameObject.transform.position;
        // ypos drops by 0.025 every 0.05 seconds, so it passes -1.5 after 61 steps, about three
        // seconds; the number then clears and mo.guiWindowPopup(false) pairs with the true sent by
        // playPrice.
        if (numberTimer < Time.time)
        {
            numberTimer = Time.time + 0.05f;
            ypos -= 0.025f;
            if (ypos < -1.5f)
            {
                animatedPrice = 0;
                mo.guiWindowPopup(false);
                return;
            }
        }
        objpos.y += ypos;
        Vector3 spos = playerCam.WorldToScreenPoint(objpos);

        Rect mrect = new Rect(spos.x, spos.y, 80, 32);
        GUIStyle mstyle = new GUIStyle();
        mstyle.font = numberFont;
        mstyle.alignment = TextAnchor.MiddleCenter;
        mstyle.normal.textColor = Color.green;
        GUI.Label(mrect, animatedPrice.ToString(), mstyle);
    }

    /// <summary>
    /// Restarts the number at ypos 0 with the given value and font.
    /// </summary>
    public void playPrice(int price, Font inNumberFont)
    {
        if(mo == null)
        {
            Start();
        }
        animatedPrice = price;
        mo.guiWindowPopup(true);
        ypos = 0;
        numberFont = inNumberFont;
    }

}
