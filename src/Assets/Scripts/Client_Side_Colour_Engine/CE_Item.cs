using UnityEngine;
using System.Collections;

//colours an item's texture through its masks, one colour a mask (CE_SkinRemove, CE_weaponItem)
public abstract class CE_Item : MonoBehaviour {

	public Color[] clrs = new Color[3];
	public Texture2D[] masks = new Texture2D[3];

	private bool useCache = false;
	private string dbSaveName;
	private Texture2D baseTex;
	private Texture2D clrTex;

	//an item spawned with its colours set (loot, a dropped item, a shop item) is coloured by them
	void Start() {
		if(!clrTex) doColours();
	}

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
		//the masks in order, each with its colour; a blank colour (no alpha) leaves its mask out
		ArrayList m = new ArrayList();
		ArrayList c = new ArrayList();
		for(int i = 0; i < masks.Length && i < clrs.Length && masks[i] != null; i++) {
			if(clrs[i].a <= 0) continue;
			m.Add(masks[i]);
			c.Add(clrs[i]);
		}
		if(m.Count == 0) {
			setTexture(tt, mr, baseTex);
			return;
		}
		ColourEngine.applySoft_s aSoft = ColourEngine.queueColours(tt, gameObject, "inventory", baseTex, 0, (Texture2D[])m.ToArray(typeof(Texture2D)), (Color[])c.ToArray(typeof(Color)), m.Count, null);
		setTexture(tt, mr, aSoft.tex);
	}

	private void setTexture(TextureTracker tt, MeshRenderer mr, Texture2D tex) {
		if(clrTex) tt.removeTexture2D(clrTex);
		clrTex = tex == baseTex ? null : tex;
		mr.material.mainTexture = tex;
	}
}
