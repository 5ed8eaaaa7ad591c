/*
 * Destroys its own GameObject at start when myfriend is unassigned or already destroyed.
 */
using UnityEngine;

public class destroyIfNotExists : MonoBehaviour {

    public GameObject myfriend;

	void Start () {
        if(!myfriend)
        {
            Destroy(this.gameObject);
        }
	}
}
