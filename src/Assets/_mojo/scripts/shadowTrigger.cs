/*
 * Darkens the mesh renderers of characters, and of objects listed on the component, while they are
 * inside this trigger volume, and restores them on exit. Darkening happens only when the time of
 * day is strictly between 50 and 130, or when the level name contains "_inside". makeDark saves
 * each material's original _Color and _ReflectColor into a clrTrack_s record kept in trackedObjs.
 * OnTriggerExit finds that record by GameObject, writes the colours back or rebuilds them, and
 * drops the record. Start must run first, because makeDark reads timeOfDay through ks.
 */
using UnityEngine;
using System.Collections;

public class shadowTrigger : MonoBehaviour {
	/// <summary>
	/// Darkened once in Start, and their records join trackedObjs like those of any entrant.
	/// </summary>
	public GameObject[] darkObjects;
	
	/// <summary>
	/// Holds one renderer's saved colours, indexed by material slot; both arrays stay null for
	/// renderers that makeDark skips.
	/// </summary>
	struct clr_s {
		public Color[] clr;
		public Color[] reflectClrs;
	}
	
	/// <summary>
	/// mats is indexed in GetComponentsInChildren order, and exit restores by the same index, so
	/// the renderer hierarchy must not change while the object is inside.
	/// </summary>
	struct clrTrack_s {
		public clr_s[] mats;
		public GameObject go;
	}
	private IxleniaSelect ks = null;
	
	/// <summary>
	/// With 0.5, a white base becomes (0.5, 0.5, 0.5) before its alpha is set; Toon materials
	/// without IxleniaColour get 0.25.
	/// </summary>
	public float mainShadowColorFactor = 0.5f;
	public float reflectShadowColorFactor = 0.15f;
	
	private ArrayList trackedObjs = new ArrayList();
	
	void Start() {
		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		
		if(darkObjects!=null) {
			for(int i=0;i<darkObjects.Length;i++)
				makeDark(darkObjects[i]);
		}
		// Layer 2 is Unity's built-in Ignore Raycast layer.
		gameObject.layer = 2;
	}
	
	private void makeDark(GameObject go) {
		// For example, timeOfDay 90 darkens and 40 does not, unless the level name contains
		// "_inside".
		if(go!=null && ((ks.timeOfDay>50&&ks.timeOfDay<130) || Application.loadedLevelName.IndexOf("_inside")>-1)) {
			IxleniaColour kc = (IxleniaColour)go.GetComponent(typeof(IxleniaColour));
			//set the color
			Component[] components = go.GetComponentsInChildren(typeof(MeshRenderer));
			clrTrack_s clrTrack;
			clrTrack.go = go;
			clrTrack.mats = new clr_s[components.Length];
			
			for(int ci=0;ci<components.Length;ci++) {
				MeshRenderer mr = (MeshRenderer)components[ci];
				// Skipped renderers keep a default mats entry with null arrays, and exit skips
				// them by the same tests.
				if(mr.gameObject.name.IndexOf("ear")>-1||mr.gameObject.name.IndexOf("bracer")>-1) {
					continue;
				}
				if(mr.gameObject.layer == 10) {
					continue;
				}
				clrTrack.mats[ci].clr = new Color[mr.materials.Length];
				clrTrack.mats[ci].reflectClrs = new Color[mr.materials.Length];
				for(int mri=0;mri<mr.materials.Length;mri++) {
					Color clr = Color.white*mainShadowColorFactor;
					if(kc) {
						clr = kc.baseMainColor*mainShadowColorFactor;
					}
					// Without IxleniaColour, the Toon case halves the colour again.
					if(mr.materials[mri].shader.name.IndexOf("Toon")>-1) {
						if(kc) {
							clr = kc.baseMainColor*mainShadowColorFactor;
						}else {
							//we need to wait for the IxleniaColour to initialise
							//just darken it for now
							clr*=0.5f;
						}
					}
					// Alpha is copied only for transparent or see-through shaders, so the tint
					// does not change their visibility.
					if(mr.materials[mri].HasProperty("_Color")) {
						if(mr.materials[mri].shader.name.ToLower().IndexOf("transparent")>-1 || mr.materials[mri].shader.name.ToLower().IndexOf("seethrough")>-1)
						{
							clr.a = mr.materials[mri].color.a;
						}else {
							clr.a = 1.0f;
						}
					}else {
						clr.a = 1.0f;
					}
					if(mr.materials[mri].HasProperty("_Color")) {
						// The original is saved before it is overwritten, so the exit can restore
						// it.
						clrTrack.mats[ci].clr[mri] = mr.materials[mri].color;
						mr.materials[mri].color = clr;
					}
					if(mr.materials[mri].HasProperty("_ReflectColor")) {	
						clrTrack.mats[ci].reflectClrs[mri] = mr.materials[mri].GetColor("_ReflectColor");
						mr.materials[mri].SetColor("_ReflectColor", Color.white*reflectShadowColorFactor);
					}
				}
			}
			// If the same object enters twice, two records exist, and exit restores from the
			// earlier one.
			trackedObjs.Add(clrTrack);
		}
	}

	void OnTriggerEnter(Collider c) {
		// Objects whose names contain "shadow" or "Skeleton" are never darkened or restored.
		if(c.gameObject.name.IndexOf("shadow")>-1 || c.gameObject.name.IndexOf("Skeleton")>-1) {
			return;
		}
		if(c.CompareTag("Player") || c.CompareTag("NPC") || c.CompareTag("Enemy") || c.CompareTag("netPlayer") || c.CompareTag("aiPlayer")) {
			makeDark(c.gameObject);
		}
	}
	
	void OnTriggerExit(Collider c) {
		if(c.gameObject.name.IndexOf("shadow")>-1 || c.gameObject.name.IndexOf("Skeleton")>-1) {
			return;
		}
		int arrayIndex;
		clrTrack_s clrTrack = new clrTrack_s();
		if(c.CompareTag("Player") || c.CompareTag("NPC") || c.CompareTag("Enemy") || c.CompareTag("netPlayer") || c.CompareTag("aiPlayer")) {
			arrayIndex = -1;
			clrTrack.mats = new clr_s[1];
			// The search also drops records whose object was destroyed, and i-- keeps the index
			// right after RemoveAt.
			for(int i=0;i<trackedObjs.Count;i++) {
				clrTrack = (clrTrack_s)trackedObjs[i];
				if(clrTrack.go==null) {
					trackedObjs.RemoveAt(i);
					i--;
					continue;
				}
				if(clrTrack.go==c.gameObject) {
					arrayIndex = i;
					break;
				}
			}
			if(arrayIndex>-1) {
				bool forceupdate = false;
				// Every listed tag except Enemy has its colour rebuilt from its base rather than
				// restored from the saved record.
				if(c.CompareTag("Player") || c.CompareTag("NPC") || c.CompareTag("netPlayer") || c.CompareTag("aiPlayer")) {
					forceupdate = true;
				}
				Component[] components = c.gameObject.GetComponentsInChildren(typeof(MeshRenderer));
				IxleniaColour kc = (IxleniaColour)c.gameObject.GetComponent(typeof(IxleniaColour));
				for(int ci=0;ci<components.Length;ci++) {
					MeshRenderer mr = (MeshRenderer)components[ci];
					if(mr.gameObject.name.IndexOf("ear")>-1||mr.gameObject.name.IndexOf("bracer")>-1) {
						continue;
					}
					if(mr.gameObject.layer == 10) {
						continue;
					}
					for(int mri=0;mri<mr.materials.Length;mri++) {
						if(forceupdate || ci > clrTrack.mats.Length-1 || clrTrack.mats[ci].clr==null) {
							//there may be a chance that a netPlayer was hidden inside the light, in which case
							//we don't track their original color when we do the first shadowTrigger.
							if(mr.materials[mri].HasProperty("_Color")) {
								// Rebuilt default: 0.6 grey, or 0.5 grey for Toon shaders,
								// replaced by baseMainColor when IxleniaColour exists.
								Color clr = Color.white*0.6f;
								if(mr.materials[mri].shader.name.IndexOf("Toon")>-1) {
									clr = Color.white*0.5f;
								}
								if(kc) {
									clr = kc.baseMainColor;
								}
								if(mr.materials[mri].shader.name.ToLower().IndexOf("transparent")>-1 || mr.materials[mri].shader.name.ToLower().IndexOf("seethrough")>-1)
								{
									clr.a = mr.materials[mri].color.a;
								}else {
									clr.a = 1.0f;
								}
								mr.materials[mri].color = clr;
							}
							
							if(mr.materials[mri].HasProperty("_ReflectColor")) {
								mr.materials[mri].SetColor("_ReflectColor", Color.white*0.15f);
							}
							
						}else {
							// Restores the saved colours only when the record has a slot for this
							// renderer and material index.
							if(mr.materials[mri].HasProperty("_Color") &&ci <clrTrack.mats.Length && mri<clrTrack.mats[ci].clr.Length) {
								mr.materials[mri].color = clrTrack.mats[ci].clr[mri];
							}
							if(mr.materials[mri].HasProperty("_ReflectColor")  && ci <clrTrack.mats.Length && mri<clrTrack.mats[ci].clr.Length) {
								mr.materials[mri].SetColor("_ReflectColor", clrTrack.mats[ci].reflectClrs[mri]);
							}
						}
					}
				}
				trackedObjs.RemoveAt(arrayIndex);
			}
		}
	}
}
