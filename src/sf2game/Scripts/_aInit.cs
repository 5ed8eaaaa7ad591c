/*
 * Shows a splash image and, one second after starting, switches to the "_logo" scene. OnGUI draws
 * tmpImage centred and loadingPleaseWait at the bottom right, then animates the loadingTex icons
 * while isLoading stays true. LoadResource finds a loaded asset bundle by its name and loads one
 * object from it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class _aInit : MonoBehaviour
{
	public Texture2D tmpImage;
	public Texture2D loadingPleaseWait;

	public Texture2D[] loadingTex;
	private assets_s[] LoadedAssets;
	private float loadingTimer;
	private int loadingPos;
	public bool isLoading = true;

	IEnumerator Start()
	{
		yield return new WaitForSeconds(1);
		Application.LoadLevel("_logo");
	}

	IEnumerator loadDependancies()
	{
		yield return new WaitForSeconds(0.1f);
		LoadedAssets[0].www.assetBundle.LoadAll();
	}

	void OnGUI()
	{
		if (tmpImage != null) {
			// The drawing square is never smaller than 1024 pixels, so on an 800 by 600 screen it
			// starts at x = -112, y = -212, and ScaleToFit keeps the image's aspect inside it.
			float maxSize = 1024;
			
			if(Screen.width > 1024){
				maxSize = Screen.width;
			}

			Rect imgRect = new Rect(((Screen.width * 0.5f) - maxSize*0.5f),
				(Screen.height * 0.5f) - (maxSize*0.5f),
				maxSize,
				maxSize);

			GUI.DrawTexture(imgRect,tmpImage,ScaleMode.ScaleToFit);
			if(loadingPleaseWait){
				imgRect = new Rect(
				(Screen.width)-loadingPleaseWait.width,
				(Screen.height) - ((loadingPleaseWait.height) + 32),
				loadingPleaseWait.width,
				loadingPleaseWait.height);
				
				GUI.DrawTexture(imgRect,loadingPleaseWait);
			}
		}

		if(isLoading){
			loadingProgress();
		}
	}

	/// <summary>
	/// Returns null when nothing is loaded or when no entry's name matches inType; the first
	/// matching entry wins.
	/// </summary>
	public Object LoadResource(string inType, string inName, System.Type objType) {
		if (LoadedAssets == null)
			return null;

		for (int a = 0; a < LoadedAssets.Length; a++) {
			if (LoadedAssets[a].name.Equals(inType)) {
				Object ret = LoadedAssets[a].www.assetBundle.Load(inName, objType);
				return ret;
			}
		}
		return null;
	}

	private void loadingProgress(){
		if (loadingTex == null || loadingTex.Length == 0 || loadingTex[0] == null)
			return;

		if (loadingPos > loadingTex.Length - 1)
			loadingPos = 0;

		Rect txtrect = new Rect((Screen.width - (32*9))+15, Screen.height-33, 32, 32);
		for (int a = 0; a < loadingPos; a++) {
			GUI.DrawTexture(txtrect, loadingTex[a]);
			txtrect.x += 32 + 10;
		}

		if (loadingTimer < Time.realtimeSinceStartup) {
			loadingTimer = Time.realtimeSinceStartup + 0.25f;
			loadingPos++;
		}
	}


	struct assets_s {
		public WWW www;
		public string name;
	}
}
