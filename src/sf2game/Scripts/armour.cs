/*
 * Puts one of the textures on the first MeshRenderer found among its children, with texturePos
 * clamped into the array's range. Then, for two seconds, it resets that renderer's starting local
 * scale every 0.2 seconds, so other scale changes during that time are undone.
 */
using UnityEngine;
using System.Collections;

public class armour : MonoBehaviour
{
	public string mountName;
	public Texture[] textures;
	public int texturePos;
	public GameObject rangeWeapon;

	private Transform theCuff;
	private Vector3 lscale = Vector3.one;

	void Start(){
		MeshRenderer mr = (MeshRenderer)gameObject.GetComponentInChildren(typeof(MeshRenderer));
		theCuff = mr.gameObject.transform;
		lscale = theCuff.localScale;

		if(texturePos < 0){
			texturePos = 0;
		}else if (textures != null) {
			if(texturePos >= textures.Length){
				texturePos =textures.Length-1;
			}
		}
		if(textures != null)
		if(textures.Length > 0){
			mr.material.mainTexture = textures[texturePos];
		}

		StartCoroutine(updateScale());
	}

	IEnumerator updateScale(){
		float timer = Time.time + 2;
		while(timer > Time.time){
			theCuff.localScale = lscale;
			yield return new WaitForSeconds(0.2f);
		}
	}
}
