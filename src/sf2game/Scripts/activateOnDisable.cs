/*
 * Hides every listed object at start and shows them all again when this component or its object is
 * disabled; null entries are skipped.
 */
using UnityEngine;

public class activateOnDisable : MonoBehaviour
{
	public GameObject[] objs;

	void Start(){
		if (objs != null && objs.Length > 0) {
			for(int a=0;a< objs.Length;a++){
				if(objs[a] != null)
					objs[a].SetActiveRecursively(false);
			}
		}
	}

	void OnDisable(){
		if (objs != null && objs.Length > 0) {
			for(int a=0;a< objs.Length;a++){
				if(objs[a] != null)
					objs[a].SetActiveRecursively(true);
			}
		}
	}
}
