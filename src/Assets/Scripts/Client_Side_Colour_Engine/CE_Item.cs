using UnityEngine;

//colours an item's texture through its masks, one colour a mask (CE_SkinRemove, CE_weaponItem)
public abstract class CE_Item : MonoBehaviour {

	public Color[] clrs = new Color[3];
	public Texture2D[] masks = new Texture2D[3];

	private bool useCache = false;
	private string dbSaveName;
	private Texture2D baseTex;
	private Texture2D clrTex;

	public void setUseCache(bool inBool) {
		useCache = inBool;
	}

	public void setDBSaveName(string inName) {
		dbSaveName = inName;
	}

	//the cached texture of these colours if there is one, else colour it
	public void checkTextureCache() {
		MeshRenderer mr = (MeshRenderer)GetComponentInChildren(typeof(MeshRenderer));
		if(!mr) return;
		if(!baseTex) baseTex = (Texture2D)mr.sharedMaterial.mainTexture;
		TextureTracker tt = (TextureTracker)GameObject.Find("_PlayerSelect").GetComponent(typeof(TextureTracker));
		Texture2D tex = null;
		if(useCache && dbSaveName != null) tex = ColourEngine.readCache(tt, gameObject, dbSaveName, 0, baseTex);
		if(tex) setTexture(tt, mr, tex);
		else doColours();
	}

	public void doColours() {
		MeshRenderer mr = (MeshRenderer)GetComponentInChildren(typeof(MeshRenderer));
		if(!mr) return;
		if(!baseTex) baseTex = (Texture2D)mr.sharedMaterial.mainTexture;
		if(!baseTex) return;
		TextureTracker tt = (TextureTracker)GameObject.Find("_PlayerSelect").GetComponent(typeof(TextureTracker));
		int clrCnt = 0;
		while(clrCnt < masks.Length && clrCnt < clrs.Length && masks[clrCnt] != null) clrCnt++;
		ColourEngine.applySoft_s aSoft = ColourEngine.queueColours(tt, gameObject, "inventory", baseTex, 0, masks, clrs, clrCnt, null);
		setTexture(tt, mr, aSoft.tex);
	}

	private void setTexture(TextureTracker tt, MeshRenderer mr, Texture2D tex) {
		if(clrTex) tt.removeTexture2D(clrTex);
		clrTex = tex;
		mr.material.mainTexture = tex;
	}
}
