/*
 * Steps the renderer's main texture through textures, one frame per delay seconds, during physics
 * steps. At the end it loops, destroys the object or disables itself. playIt restarts from the
 * first frame and re-enables the component. OnDisable destroys material instances on child
 * MeshRenderers unless doNoRunDisable is set.
 */
using UnityEngine;

public class TextureAnimator : MonoBehaviour {

	public float delay = 0.1f;
	private float lastTime;
	public Texture2D[] textures;
	private int currentTex;
	public bool loopIt;
	public bool deleteIt = false;
	
	public bool doNoRunDisable = false;
	
	public void playIt() {
		enabled = true;
		lastTime = Time.time+delay;
		currentTex = 0;
	}
	
	// Use this for initialization
	void Start () {
		lastTime = Time.time+delay;
	}
	
	void FixedUpdate () {
		if(lastTime < Time.time) {
			lastTime = Time.time+delay;
			currentTex++;
			// With 3 textures, currentTex reaching 3 either wraps to 0 or stops; the bounds check
			// below skips assigning index 3.
			if(currentTex > textures.Length-1) {
				if(loopIt) {
					currentTex = 0;
				}
				else {
					if(deleteIt) {
						OnDisable();
						Destroy(gameObject);
					}
					else {
						enabled = false;
					}
				}
			}
			if(currentTex < textures.Length) {
				renderer.material.mainTexture = textures[currentTex];
			}
		}
	}
	
	public void OnDisable() {
		if(doNoRunDisable) {
			return;
		}
		foreach(MeshRenderer mr in gameObject.GetComponentsInChildren(typeof(MeshRenderer))) {
			for(int o = 0; o < mr.materials.Length; o++) {
				// Only materials whose names contain "(Instance)", the per-renderer copies made
				// when materials is read, are destroyed; shared assets are left alone.
				if(mr.materials[o].name.IndexOf("(Instance)") > -1) {
					Destroy(mr.materials[o]);
				}
			}
		}
	}
}
