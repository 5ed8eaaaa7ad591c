using UnityEngine;

//a worn item or body part, coloured through its masks (up to three)
public class CE_SkinRemove : CE_Item {

	//the dye vender's last choice for this part
	public IxleniaSelect.skin_clr_s[] clrGrp;
	public int[] clrSelects;
}
