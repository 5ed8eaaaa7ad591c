/*
 * Scrolls the main texture offset of every material on the renderer, and the _BumpMap offset where
 * present, in proportion to elapsed time. Nothing is updated while the renderer is disabled.
 */
using UnityEngine;

public class UVAnimator : MonoBehaviour {
	
	public float scrollSpeedX = 0.25f;
	public float scrollSpeedY = 0.25f;
	
	void FixedUpdate () {
	
	
		if(!renderer.enabled) {
			return;
		}
		
		// Offsets come from absolute time, not accumulated steps, so speed 0.25 at 4 s gives an
		// offset of 1.0.
		float offsetX = Time.time * scrollSpeedX;
		float offsetY = Time.time * scrollSpeedY;
	 
	 	
	
	
	    for (int i = 0; i < renderer.materials.Length; ++i) {
	    	// A zero speed keeps each material's existing offset on that axis, so scrolling can be
	    	// limited to one direction.
	    	if(scrollSpeedY == 0) {
	    		offsetY = renderer.materials[i].mainTextureOffset.y;
			}
			if(scrollSpeedX == 0) {
				offsetX = renderer.materials[i].mainTextureOffset.x;
			}
	    	renderer.materials[i].mainTextureOffset = new Vector2(offsetX,offsetY);
	    	if(renderer.materials[i].HasProperty("_BumpMap")) {
	    		renderer.materials[i].SetTextureOffset("_BumpMap", new Vector2(offsetX, offsetY));
			}
	    }
	}
}
