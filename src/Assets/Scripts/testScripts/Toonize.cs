/*
 * At start, copies this object's materials and swaps listed shaders for toon shaders according to
 * the quality preference held by the TextureTracker on "_PlayerSelect". It then assigns the result
 * and registers every material with the tracker. Objects tagged player follow the shaders setting
 * and all others follow othershaders. HIGH and MEDIUM enable replacement, and any other level
 * leaves the materials unchanged.
 */
using UnityEngine;

public class Toonize : MonoBehaviour 
{
	private TextureTracker tt;
	// Use this for initialization
	void Start () {
		tt = (TextureTracker)GameObject.Find("_PlayerSelect").GetComponent(typeof(TextureTracker));
		MeshRenderer mr = (MeshRenderer)gameObject.GetComponent(typeof(MeshRenderer));
		// Reading materials returns this renderer's own copies, so the shader edits below affect
		// only this object.
		Material[] newMats = mr.materials;
		checkPrefs(ref newMats);
	    mr.materials = newMats;

		for(int i =0; i < mr.materials .Length; i ++) {
			tt.addMaterial(gameObject, mr.materials[i]);
		}
	}

	private void checkPrefs(ref Material[] newMats)
	{
		PerformanceTweak.Settings_s szNow = tt.getPrefs();
		bool doReplace = false;
		bool doAlpha = false;
		// The tag is compared case-insensitively, so "Player" and "PLAYER" both match.
		if (gameObject.tag.ToLower().Equals("player"))
		{
			if (szNow.shaders == PerformanceTweak.ShaderSettings.HIGH)
			{
				doAlpha = true;
				doReplace = true;
			}
			else if (szNow.shaders == PerformanceTweak.ShaderSettings.MEDIUM)
			{
				doReplace = true;
			}
		}
		else {
			if (szNow.othershaders == PerformanceTweak.ShaderSettings.HIGH) {
				doAlpha = true;
				doReplace = true;
			}
			else if (szNow.othershaders == PerformanceTweak.ShaderSettings.MEDIUM) {
				doReplace = true;
			}
		}
		if(doReplace && tt.replaceShaders != null) {
			IxleniaColour k = (IxleniaColour)gameObject.GetComponent(typeof(IxleniaColour));
			for(int i = 0; i < newMats.Length; i++) {
				for(int o = 0; o < tt.replaceShaders.Length; o++) {
					// A match gets the toon cube and a colour: the IxleniaColour base colour if
					// that component exists, otherwise Color.white*0.5, which is grey with alpha
					// 0.5. Cutout materials then get alpha 1 and see-through materials alpha 0.6.
					if(newMats[i].shader.name.Equals(tt.replaceShaders[o])) {
						Color c = Color.white*0.5f;
						if(k != null) {
							c = k.baseMainColor;
						}
						if(newMats[i].shader.name.Equals("Clothing/Cutout/Diffuse")) {
							newMats[i].shader = tt.toonTransparentCutOutShader;
							c.a = 1;						
						}
						else if(newMats[i].shader.name.Equals("Clothing/SeeThough/Diffuse")) {
							newMats[i].shader = tt.toonTransparentShader;
							c.a = 0.6f;
						}
						else {
							newMats[i].shader = tt.toonShader;
						}
						newMats[i].SetTexture("_ToonShade", tt.toonCube);
						newMats[i].color = c;
					}
					// Without doAlpha (MEDIUM), the inner loop stops after the first entry in
					// replaceShaders, so only that shader name is converted; HIGH checks every
					// entry.
					if(!doAlpha) {
						break;
					}
				}
			}
		}
	}
}
