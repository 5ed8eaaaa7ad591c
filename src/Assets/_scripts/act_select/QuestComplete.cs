/*
 * Hides or removes a quest object depending on the player's story progress. Each enable looks up
 * the IxleniaSelect on "_PlayerSelect" and, outside select mode, starts a polling coroutine. Once
 * the current scene and act are past this object's scene and act, the coroutine destroys the
 * object. With destroyIfNotEquals set, it also switches the child mesh renderers and the listed
 * objects off or on, depending on whether the current act matches.
 */
using UnityEngine;
using System.Collections;

public class QuestComplete : MonoBehaviour 
{
	public int scene;
	public int act;

	public bool destroyIfNotEquals;
	public GameObject[] activateObjs;

	private IxleniaSelect ks;
	
	// Use this for initialization
	void Start () 
	{
		// Both OnEnable and Unity call Start. A non-null ks means the coroutine is already
		// running, so the second call returns here and only one watcher is started.
		if (ks != null)
			return;
		
		if (gameObject.active) {
			if ((GameObject.Find("_PlayerSelect"))) {
				ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
				if (ks.isInSelectMode)
					ks = null;
				else {
					StartCoroutine(watchIt());
				}
			}
		}
	}
	
	void OnEnable()
	{
		Start ();
	}
	
	void OnDisable()
	{
		// Clearing ks lets the next OnEnable pass the guard in Start and start a fresh watcher.
		ks = null;
	}
	
	IEnumerator watchIt()
	{
		while (Application.isPlaying && enabled) {
			if (ks != null) {
				if ((ks.getCurrentIxlenia(0) != null)) {
					// Progress is compared scene first, then act. For example, with scene 2 and
					// act 3, game scene 3 (any act) or scene 2 act 4 destroys the object, while
					// scene 2 act 3 keeps it.
					if (ks.gameScene > scene || (ks.gameScene == scene && ks.gameAct > act)) {
						Destroy(gameObject);
						break;
					} else {
						// This check compares only the act, not the scene. The extra one-second
						// wait makes the loop poll every 1.5 seconds while hidden.
						if (destroyIfNotEquals && ks.gameAct != act) {
							Component[] mrs = gameObject.GetComponentsInChildren(typeof(MeshRenderer));
							for (int i = 0; i < mrs.Length; i++) {
								if ((MeshRenderer)mrs[i]!=null) {
									((MeshRenderer)mrs[i]).enabled = false;
								}
							}
							if (activateObjs!=null) {
								for (int i = 0; i < activateObjs.Length; i++) {
									if (activateObjs[i] != null) {
										activateObjs[i].SetActiveRecursively(false);
									}
								}
							}
							yield return new WaitForSeconds(1.0f);
						} else {
							if (destroyIfNotEquals && ks.gameAct == act) {
								Component[] mrs = gameObject.GetComponentsInChildren(typeof(MeshRenderer));
								for (int i = 0; i < mrs.Length; i++) {
									if ((MeshRenderer)mrs[i]!=null) {
										((MeshRenderer)mrs[i]).enabled = true;
									}
								}
								if (activateObjs!=null) {
									for (int i = 0; i < activateObjs.Length; i++) {
										if (activateObjs[i] != null) {
											activateObjs[i].SetActiveRecursively(true);
										}
									}
								}
								yield return new WaitForSeconds(1.0f);
							}							
						}
					}
				}
			}
			
	   		yield return new WaitForSeconds(0.5f);
		}
	}
	
}
