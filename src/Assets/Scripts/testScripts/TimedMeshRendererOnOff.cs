/*
 * Toggles this object's MeshRenderer at random intervals, checked on each physics step, and
 * destroys its material instances when disabled.
 */
using UnityEngine;

public class TimedMeshRendererOnOff : MonoBehaviour {
	
	public float maxTimeDelay = 2.5f;
	public float minTimeDelay = 1f;
	
	private MeshRenderer mr;
	private float lastTime;
	
	// Use this for initialization
	void Start () {
		mr = (MeshRenderer)gameObject.GetComponent(typeof(MeshRenderer));
		// The interval is minTimeDelay plus up to maxTimeDelay, so the defaults give 1 to 3.5 s.
		lastTime = Time.time+(maxTimeDelay*Random.value+minTimeDelay);
	}
	
	void FixedUpdate () {
		if(mr && lastTime < Time.time) {
			mr.enabled = !mr.enabled;
			lastTime = Time.time+(maxTimeDelay*Random.value+minTimeDelay);
		}
	}
	
	void OnDisable() {
		for(int o = 0; o < mr.materials.Length; o++) {
			if(mr.materials[o].name.IndexOf("(Instance)") > -1) {
				Destroy(mr.materials[o]);
			}
		}
	}
}
