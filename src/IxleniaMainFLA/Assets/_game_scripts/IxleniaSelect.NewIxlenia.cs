using UnityEngine;

public partial class IxleniaSelect : MonoBehaviour {
	
	//start making a new ixlenia
	public void newGame() {
		if(isDemoMode) Application.LoadLevel("newIxlenia_demo");
		else Application.LoadLevel("newIxlenia");
		Destroy(gameObject);
	}
	
	//the new ixlenia to colour, or none (back to choosing one)
	public void setNewIxlenia(bool inBool, GameObject inIxlenia) {
		newIxlenia = inBool;
		if(newIxleniaMenuCurrentID < 0) {
			newIxleniaMenuCurrentID = 0;
		}
		mainPlayer[newIxleniaMenuCurrentID].ixlenia = inIxlenia;
		
		GameObject key = GameObject.Find("NewIxleniaCamera");
		if(key) key.camera.enabled = !inBool;
		GameObject col = GameObject.Find("ColorIxleniaCamera");
		if(col) col.camera.enabled = inBool;
	}
	
	public Camera getSelectedNewIxleniaCam(GameObject inIxlenia) {
		if(inIxlenia == null) return null;
		return (Camera) inIxlenia.GetComponentInChildren(typeof(Camera));
	}
	
	//the picked skin colour becomes the selected colour of the group
	private void makeClrGroup(float x, float y) {
		
		if(skinClrs == null) return;
		
		int num = clrSelects[clrSelected];
		
		if(clrGroup[clrSelected].img)
			tt.removeTexture2D(clrGroup[clrSelected].img);
		
		clrGroup[clrSelected].pos = new Vector2(x,y);
		clrGroup[clrSelected].realm = realmSelected;
		clrGroup[clrSelected].clrnum = num;
		clrGroup[clrSelected].clr = skinClrs[num].clr;
		
		applySoft_s aSoft;
		aSoft.clr = new Color[1] {skinClrs[num].clr};
		aSoft.mask = new Texture2D[1] {col_img};
		aSoft.mixIt = new int[1] {0};
		aSoft.origTex = new Texture2D[1] {col_img};
		aSoft.tex = new Texture2D[1] {tt.newTexture2D(this.gameObject,32,32,false)};
		aSoft.clrCnt = 1;
		applySoftClrMask(aSoft);
		clrGroup[clrSelected].img = aSoft.tex[0];
	}
}
