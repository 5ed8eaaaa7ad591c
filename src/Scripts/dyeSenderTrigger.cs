/*
 * Holds the colour-source item for a dyeRecieverTrigger. An entering object with a pickup
 * component becomes the current item, is registered with the linked shareTrigger, and is passed to
 * the receiver to dye whatever item that receiver holds.
 */
using UnityEngine;

public class dyeSenderTrigger : MonoBehaviour {
	public GameObject dyeReciever;
	private dyeRecieverTrigger drt;
	
	public GameObject shareTriggerObj;
	private shareTrigger st;
	
	private GameObject currentItem;
	// Use this for initialization
	void Start () {
		if( dyeReciever){
			drt = (dyeRecieverTrigger)(dyeReciever.GetComponent(typeof(dyeRecieverTrigger)));
		}
		if( shareTriggerObj){
			st = (shareTrigger)(shareTriggerObj.GetComponent(typeof(shareTrigger)));
		}
	}
	
	void OnTriggerEnter(Collider c){
		if( c.gameObject){
			pickup p = (pickup)(c.gameObject.GetComponentInChildren(typeof(pickup)));
			if( p){
				currentItem = c.gameObject;
				st.getItem(currentItem);
				drt.sendItem( currentItem);
			}
		}
		
	}
	
	/// <summary>
	/// Read by the receiver when its own item arrives; nothing here clears it when the item leaves.
	/// </summary>
	public GameObject getCurrentItem(){
		return currentItem;
	}
}
