using UnityEngine;

//a held item (weapon, shield), coloured through its masks
public class CE_weaponItem : CE_Item {
}
