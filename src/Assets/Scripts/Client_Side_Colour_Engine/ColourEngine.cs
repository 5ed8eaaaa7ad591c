using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices;

//colours a character model per surface: its textures are rebuilt from the originals through the masks in TextureTracker's colour queue
public class ColourEngine : MonoBehaviour {

	public enum TEXSIZE { NONE = 0, SIZE_256 = 256, SIZE_512 = 512, SIZE_1024 = 1024 }

	public delegate void clrResponse(int textureID);

	public struct applySoft_s
	{
		public string mtype;
		public int clrCnt;
		public Texture2D[] mask; //Mask for blending each color
		public Texture2D origTex;
		public Color[] clr;
		public int[] mixIt;
		public int textureID;
		public Texture2D tex;
		public bool queComplete;
		public clrResponse On_Response;
	}

	[DllImport ("UnityKWAS")]
	private static extern int getTextureCacheSize(string fname, int surface);
	[DllImport ("UnityKWAS")]
	private static extern void readTextureCache(string fname, int in_size, int surface, System.IntPtr tdata);
	[DllImport ("UnityKWAS")]
	private static extern void delFromTextureCache(string fname);
	[DllImport ("UnityKWAS")]
	private static extern void saveTextureCache(string fname, int in_size, int surface, System.IntPtr tdata);

	public TEXSIZE textureSize = TEXSIZE.SIZE_512;
	public float controllerOffset = 0;
	//skin mask of each material; the make-up masks lie on the first material
	public Texture2D[] skinMasks;
	public Texture2D clawMask;
	public Texture2D toeNailMask;
	public Texture2D[] faceMasks = new Texture2D[2];
	public Texture2D[] tattooMasks = new Texture2D[2];

	private TextureTracker tt;
	private string mtype;
	//surfaces: groups of three (type, colour 0-255): skin 1, make-up 3-8, parts 9-17 (one a material), ear cuffs 18, bracers 19
	private int numSurfaces;
	private int[] surfaces;
	private Vector4[] colours;
	private Vector3[] sizes;
	private Texture2D[] baseTex;
	private Texture2D[] clrTex;
	private Texture2D[][] partMasks;
	private string[] partNames;
	private ArrayList jobs = new ArrayList();
	private bool isPlayer = false;
	private bool isNetPlayer = false;
	private bool noUseCache = false;
	private int DBID = 0;
	private bool runIt = true;
	private bool hasRun = false;

	void Start () {
		tt = (TextureTracker)GameObject.Find("_PlayerSelect").GetComponent(typeof(TextureTracker));
	}

	void Update () {
		if(runIt) {
			runIt = false;
			getBase();
			for(int i = 0; i < baseTex.Length; i++) {
				Texture2D tex = null;
				if(isPlayer && !noUseCache) tex = readCache(tt, gameObject, cacheKey(), i, baseTex[i]);
				if(tex) setTexture(i, tex);
				else colourMaterial(i);
			}
		}
		if(!IsWorking()) {
			hasRun = true;
			enabled = false;
		}
	}

	public bool HasRun() {
		return hasRun;
	}

	public bool IsWorking() {
		for(int i = jobs.Count-1; i >= 0; i--) {
			if(((applySoft_s)jobs[i]).tex == null) jobs.RemoveAt(i);
		}
		return jobs.Count > 0;
	}

	public void setIsPlayer(bool inBool) {
		isPlayer = inBool;
	}

	public void setIsNetPlayer(bool inBool, int uid) {
		isNetPlayer = inBool;
		DBID = uid;
	}

	public void setDBID(int inID) {
		DBID = inID;
	}

	public void setNoUseCache(bool inBool) {
		noUseCache = inBool;
	}

	public void runColourCode(bool inRun) {
		runIt = inRun;
		if(inRun) enabled = true;
	}

	public void storeSurfaceColours(string inType, int num, int[] inSurfaces, Vector4[] inColours) {
		mtype = inType.Split('(')[0];
		numSurfaces = num;
		surfaces = inSurfaces;
		colours = inColours;

		//mount the ear cuffs and bracers these surfaces hold
		KWASAnimate kwas = (KWASAnimate)GetComponent(typeof(KWASAnimate));
		if(kwas) kwas.setupArmour(numSurfaces, surfaces, colours);
		KWASAni kwasAni = (KWASAni)GetComponent(typeof(KWASAni));
		if(kwasAni) kwasAni.setupArmour(numSurfaces, surfaces, colours);
	}

	public void getSurfaceColours(out int num, out int[] outSurfaces, out Vector4[] outColours) {
		if(surfaces == null) makeSurfaces();
		num = numSurfaces;
		outSurfaces = (int[])surfaces.Clone();
		outColours = (Vector4[])colours.Clone();
	}

	//surface type of a body part item ("<mtype>_<material>")
	public int getSurfaceColour(string name) {
		getBase();
		name = name.Substring(name.LastIndexOf('/')+1).Split('(')[0].Replace(" ", "").ToLower();
		for(int i = 0; i < partNames.Length && i < 9; i++) {
			if(name.Equals(itemName(i))) return 9+i;
		}
		return -1;
	}

	public void storeSurfaceSizes(string inType, int num, int[] inSurfaces, Vector3[] inSizes) {
		sizes = inSizes;
	}

	public Vector3 getSizes(int i) {
		if(sizes == null || i >= sizes.Length) return Vector3.one;
		return sizes[i];
	}

	public string getModelType() {
		getBase();
		return mtype;
	}

	//make-up button (1 claws, 2 eyes, 3 lips, 4-5 tattoos, 6 toe nails) to its surface type
	public int getMakupNum(int num) {
		if(num == 1) return 8;
		return num+1;
	}

	public float getControllerOffset() {
		return controllerOffset;
	}

	public void doSkin() {
		getBase();
		for(int i = 0; i < baseTex.Length; i++) colourMaterial(i);
	}

	public void doFace() {
		colourMaterial(0);
	}

	public void doClaws() {
		colourMaterial(0);
	}

	public void doTattoos() {
		colourMaterial(0);
	}

	public void doToeNails() {
		colourMaterial(0);
	}

	//the item's colours become the colours of its body part
	public void setColourByItem(GameObject item) {
		CE_SkinRemove csr = (CE_SkinRemove)item.GetComponentInChildren(typeof(CE_SkinRemove));
		int type = getSurfaceColour(item.name);
		int p = findSurface(type);
		if(!csr || p < 0) return;

		partMasks[type-9] = csr.masks;
		for(int k = 0; k < 3 && p+k < numSurfaces; k++) {
			colours[p+k] = new Vector4(csr.clrs[k].r*255, csr.clrs[k].g*255, csr.clrs[k].b*255, csr.clrs[k].a*255);
		}
		colourMaterial(type-9);
	}

	//the finished texture (PNG) becomes the cached copy of the surface, read back by readCache
	public void saveColourTexture(bool inSave, GameObject go, int surface, Texture2D tex) {
		if(!inSave || !tex) return;
		byte[] data = tex.EncodeToPNG();
		GCHandle pinnedArray = GCHandle.Alloc(data, GCHandleType.Pinned);
		saveTextureCache(go == gameObject ? cacheKey() : cacheKey()+"_"+go.name, data.Length, surface, pinnedArray.AddrOfPinnedObject());
		pinnedArray.Free();
	}

	private string cacheKey() {
		return mtype + (isNetPlayer ? "_net" : "_") + DBID;
	}

	private string itemName(int part) {
		return (mtype.ToLower() + "_" + partNames[part]).Replace(" ", "").ToLower();
	}

	private void getBase() {
		if(baseTex != null) return;
		if(mtype == null) mtype = gameObject.name.Split('(')[0];

		Material[] mats = renderer ? renderer.sharedMaterials : new Material[0];
		baseTex = new Texture2D[mats.Length];
		clrTex = new Texture2D[mats.Length];
		partMasks = new Texture2D[mats.Length][];
		partNames = new string[mats.Length];
		for(int i = 0; i < mats.Length; i++) {
			baseTex[i] = (Texture2D)mats[i].mainTexture;
			partNames[i] = mats[i].name.Split('(')[0];
		}
	}

	//no colours yet: every group of this model, uncoloured
	private void makeSurfaces() {
		getBase();
		int parts = Mathf.Min(baseTex.Length, 9);
		numSurfaces = (9+parts)*3;
		surfaces = new int[numSurfaces];
		colours = new Vector4[numSurfaces];
		for(int i = 0; i < numSurfaces; i++) {
			int grp = i/3;
			if(grp == 0) surfaces[i] = 1;
			else if(grp < 7+parts) surfaces[i] = grp+2;
			else surfaces[i] = grp+11-parts;
		}
	}

	private int findSurface(int type) {
		if(surfaces == null) makeSurfaces();
		for(int i = 0; i < numSurfaces; i++) {
			if(surfaces[i] == type) return i;
		}
		return -1;
	}

	private void addLayer(ArrayList masks, ArrayList clrs, Texture2D mask, int type, int entry) {
		int p = findSurface(type);
		if(mask == null || p < 0 || p+entry >= numSurfaces || colours[p+entry].w <= 0) return;
		masks.Add(mask);
		clrs.Add(new Color(colours[p+entry].x/255, colours[p+entry].y/255, colours[p+entry].z/255, colours[p+entry].w/255));
	}

	//rebuilds a material's texture from its original with the layers that have a colour: skin, body part, make-up
	private void colourMaterial(int i) {
		getBase();
		if(i >= baseTex.Length || baseTex[i] == null) return;
		if(noUseCache) delFromTextureCache(cacheKey());

		if(partMasks[i] == null) {
			GameObject item = (GameObject)Resources.Load("inventory/"+itemName(i), typeof(GameObject));
			CE_SkinRemove csr = item ? (CE_SkinRemove)item.GetComponent(typeof(CE_SkinRemove)) : null;
			if(csr) partMasks[i] = csr.masks;
		}

		ArrayList masks = new ArrayList();
		ArrayList clrs = new ArrayList();
		addLayer(masks, clrs, skinMasks != null && i < skinMasks.Length ? skinMasks[i] : null, 1, 0);
		for(int k = 0; partMasks[i] != null && k < partMasks[i].Length && k < 3; k++) {
			addLayer(masks, clrs, partMasks[i][k], 9+i, k);
		}
		if(i == 0) {
			addLayer(masks, clrs, faceMasks[0], 3, 0);
			addLayer(masks, clrs, faceMasks[1], 4, 0);
			addLayer(masks, clrs, tattooMasks[0], 5, 0);
			addLayer(masks, clrs, tattooMasks[1], 6, 0);
			addLayer(masks, clrs, toeNailMask, 7, 0);
			addLayer(masks, clrs, clawMask, 8, 0);
		}

		if(masks.Count == 0) {
			setTexture(i, baseTex[i]);
			return;
		}
		applySoft_s aSoft = queueColours(tt, gameObject, mtype, baseTex[i], (int)textureSize,
			(Texture2D[])masks.ToArray(typeof(Texture2D)), (Color[])clrs.ToArray(typeof(Color)), masks.Count, colourDone);
		jobs.Add(aSoft);
		setTexture(i, aSoft.tex);
	}

	private void setTexture(int i, Texture2D tex) {
		if(clrTex[i]) tt.removeTexture2D(clrTex[i]);
		clrTex[i] = tex == baseTex[i] ? null : tex;
		renderer.materials[i].mainTexture = tex;
	}

	private void colourDone(int textureID) {
		for(int i = 0; i < jobs.Count; i++) {
			if(((applySoft_s)jobs[i]).textureID == textureID) {
				jobs.RemoveAt(i);
				break;
			}
		}
	}

	//a new texture, filled by the colour queue: the original through each mask with its colour (at most maxSize wide)
	internal static applySoft_s queueColours(TextureTracker tt, GameObject go, string mtype, Texture2D orig, int maxSize, Texture2D[] masks, Color[] clrs, int clrCnt, clrResponse done) {
		int w = orig.width, h = orig.height;
		if(maxSize > 0 && w > maxSize) {
			h = h*maxSize/w;
			w = maxSize;
		}
		applySoft_s aSoft = new applySoft_s();
		aSoft.mtype = mtype;
		aSoft.clrCnt = clrCnt;
		aSoft.mask = masks;
		aSoft.clr = clrs;
		aSoft.mixIt = new int[clrCnt];
		for(int i = 0; i < clrCnt; i++) aSoft.mixIt[i] = 1;
		//named after the original, whose file the queue reads
		aSoft.tex = tt.newTexture2D(go, w, h, true);
		aSoft.tex.name = orig.name+"_RemoveMe";
		aSoft.origTex = aSoft.tex;
		aSoft.On_Response = done;
		tt.addToClrThread(ref aSoft);
		return aSoft;
	}

	//the texture cache's image of key's surface, or null
	internal static Texture2D readCache(TextureTracker tt, GameObject go, string key, int surface, Texture2D orig) {
		int size = getTextureCacheSize(key, surface);
		if(size <= 0 || orig == null) return null;
		byte[] data = new byte[size];
		GCHandle pinnedArray = GCHandle.Alloc(data, GCHandleType.Pinned);
		readTextureCache(key, size, surface, pinnedArray.AddrOfPinnedObject());
		pinnedArray.Free();
		Texture2D tex = tt.newTexture2D(go, orig.width, orig.height, true);
		tex.LoadImage(data);
		tex.name = orig.name+"_RemoveMe";
		return tex;
	}
}
