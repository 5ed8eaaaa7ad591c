using UnityEngine;
using System.Collections;

//colour picker of a new ixlenia (on "ColorIxleniaCamera"): the colour window of IxleniaSelect and the body parts to colour
public class ColourEngineGUI : MonoBehaviour {

	private IxleniaSelect ks;
	private MouseOver3D mo;
	private GameObject ixlenia;
	private GameObject[] objParts = new GameObject[0];
	private int selectedPart;
	private bool showGui = false;
	private string[] makeUpNames = {"claws", "eyes", "lips", "tattoo", "tattoo", "toe nails"};

	void Start () {
		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
	}

	void OnGUI () {
		GameObject k = ks.getCurrentIxlenia(0);
		if(k != ixlenia) {
			//a new ixlenia to colour
			closeGui();
			ixlenia = k;
			if(ixlenia) openGui();
		}
		if(!showGui) return;

		bool open = true;
		mo.drawWindowEX(0, out open, new Rect(Screen.width-395, 100, 384, 480), new MouseOver3D.FooCallbackType(ks.IxleniaColorWindow), null, true, false);
		mo.drawWindowEX(0, out open, new Rect(10, 100, 256, 480), new MouseOver3D.FooCallbackType(BodyPartWindow), null, true, false);
	}

	void openGui() {
		//the body parts: "inventory/<mtype>_<material>" with a CE_SkinRemove
		MeshRenderer mr = (MeshRenderer)ixlenia.GetComponent(typeof(MeshRenderer));
		ArrayList parts = new ArrayList();
		for(int i = 0; mr && i < mr.sharedMaterials.Length; i++) {
			string invName = (ixlenia.name.Split('(')[0].ToLower() + "_" + mr.sharedMaterials[i].name.Split('(')[0]).Replace(" ", "");
			GameObject g = (GameObject)ks.LoadResource("inventory", invName, typeof(GameObject));
			if(g && g.GetComponent(typeof(CE_SkinRemove))) {
				parts.Add(Instantiate(g, new Vector3(0, -4000, 0), Quaternion.identity));
			}
		}
		objParts = (GameObject[])parts.ToArray(typeof(GameObject));
		ks.setAtDyeVender(false);
		selectPart(0, 1);
		showGui = true;
	}

	public void closeGui() {
		showGui = false;
		for(int i = 0; i < objParts.Length; i++) {
			Destroy(objParts[i]);
		}
		objParts = new GameObject[0];
		selectedPart = 0;
	}

	void BodyPartWindow(Rect rpos, bool hasFocus) {
		Rect r = new Rect(16, 24, rpos.width-32, 24);
		partButton(r, 0, "skin", 1);
		for(int i = 0; i < objParts.Length; i++) {
			CE_SkinRemove csr = (CE_SkinRemove)objParts[i].GetComponent(typeof(CE_SkinRemove));
			int numMasks = 0;
			while(numMasks < 3 && numMasks < csr.masks.Length && csr.masks[numMasks] != null) numMasks++;
			r.y += 28;
			partButton(r, i+1, objParts[i].name.Split('(')[0], numMasks);
		}
		ColourEngine ce = (ColourEngine)ixlenia.GetComponent(typeof(ColourEngine));
		if(ce) {
			Texture2D[] makeUp = {ce.clawMask, ce.faceMasks[0], ce.faceMasks[1], ce.tattooMasks[0], ce.tattooMasks[1], ce.toeNailMask};
			for(int i = 0; i < makeUp.Length; i++) {
				if(makeUp[i] == null) continue;
				r.y += 28;
				partButton(r, objParts.Length+2+i, makeUpNames[i], 1);
			}
		}
	}

	void partButton(Rect r, int part, string label, int numClrs) {
		if(selectedPart == part) GUI.Box(r, ks.pdollSqr, new GUIStyle());
		if(GUI.Button(r, label)) selectPart(part, numClrs);
	}

	void selectPart(int part, int numClrs) {
		selectedPart = part;
		ks.initMaxColourSelect();
		ks.setMaxColourSelect(numClrs);
	}

	private CE_SkinRemove selectedSkin() {
		if(selectedPart < 1 || selectedPart > objParts.Length) return null;
		return (CE_SkinRemove)objParts[selectedPart-1].GetComponent(typeof(CE_SkinRemove));
	}

	//the colours last chosen for the selected part
	public IxleniaSelect.skin_clr_s[] getClrGroup() {
		CE_SkinRemove csr = selectedSkin();
		if(!csr || csr.clrGrp == null) return null;
		return (IxleniaSelect.skin_clr_s[])csr.clrGrp.Clone();
	}

	public int[] getClrSelects() {
		CE_SkinRemove csr = selectedSkin();
		if(!csr || csr.clrSelects == null) return null;
		return (int[])csr.clrSelects.Clone();
	}

	public int getSelectedPart() {
		return selectedPart;
	}

	public bool isMakeUpStuff() {
		return selectedPart > objParts.Length + 1;
	}

	public int getMakupNum() {
		return selectedPart - (objParts.Length+1);
	}

	//the chosen colours go on the selected body part and from it on the ixlenia
	public void setColour(IxleniaSelect.skin_clr_s[] clrGrp, int[] clrSelects) {
		CE_SkinRemove csr = selectedSkin();
		if(!csr) return;
		csr.clrGrp = (IxleniaSelect.skin_clr_s[])clrGrp.Clone();
		csr.clrSelects = (int[])clrSelects.Clone();
		for(int i = 0; i < ks.getMaxColSel(); i++) {
			Color c = clrGrp[i].clr;
			if(c.r != 0 || c.g != 0 || c.b != 0 || c.a != 0) csr.clrs[i] = c;
		}
		ColourEngine ce = (ColourEngine)ixlenia.GetComponent(typeof(ColourEngine));
		ce.setColourByItem(objParts[selectedPart-1]);
	}
}
