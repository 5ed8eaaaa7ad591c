/*
 * Dyes an item placed in this trigger with the colours of the item held by a linked
 * dyeSenderTrigger. When an object carrying a pickup component enters, it becomes the dye target
 * and is registered with an optional shareTrigger. The sender's current item is then pulled in as
 * the colour source. The sender also calls sendItem when it receives an item, so dyeing happens
 * whichever trigger is filled second.
 */
using UnityEngine;

public class dyeRecieverTrigger : MonoBehaviour {
	
	public GameObject dyeSender;
	private dyeSenderTrigger dst;
	public GameObject shareTriggerObj;
	private shareTrigger st;
	
	private GameObject currentItem, fromObj;
	
	// Use this for initialization
	void Start () {
		if( dyeSender){
			dst = (dyeSenderTrigger)(dyeSender.GetComponent(typeof(dyeSenderTrigger)));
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
				if( st){
					st.getItem(currentItem);
				}
				if( dst){
					// When the sender holds nothing, getCurrentItem gives null and askColour does
					// nothing.
					askColour(dst.getCurrentItem(), currentItem);
				}
			}
		}
	}
	public void sendItem( GameObject item){
		if( item){
			askColour(item, currentItem);
		}
	}
	void askColour( GameObject inFromObj, GameObject inToObj){
		if( inFromObj && inToObj){
			fromObj = inFromObj;
			colorIt();
		}
	}
	
	void colorIt(){
		// Source and target may each carry a CE_SkinRemove or a CE_weaponItem. The four branches
		// are tried in order, so a skin source is preferred over a weapon source, and only the
		// first matching pair is coloured. Indices 0 to 2 are copied, so both clrs arrays need at
		// least three entries.
		if( fromObj && currentItem){
			CE_SkinRemove fs = (CE_SkinRemove)(fromObj.GetComponentInChildren( typeof(CE_SkinRemove)));
			CE_weaponItem fe = (CE_weaponItem)(fromObj.GetComponentInChildren( typeof(CE_weaponItem)));
			CE_SkinRemove ts = (CE_SkinRemove)(currentItem.GetComponentInChildren(typeof(CE_SkinRemove)));
			CE_weaponItem te = (CE_weaponItem)(currentItem.GetComponentInChildren(typeof(CE_weaponItem)));
			if( fs && ts){
				for( int i=0;i<3;i++){
					ts.clrs[i].r = fs.clrs[i].r;
					ts.clrs[i].g = fs.clrs[i].g;
					ts.clrs[i].b = fs.clrs[i].b;
					ts.clrs[i].a = fs.clrs[i].a;
				}
				ts.doColours();
			}else if( fs && te){
				for( int i=0;i<3;i++){
					te.clrs[i].r = fs.clrs[i].r;
					te.clrs[i].g = fs.clrs[i].g;
					te.clrs[i].b = fs.clrs[i].b;
					te.clrs[i].a = fs.clrs[i].a;
				}
				te.doColours();
			}else if( fe && te){
				for( int i=0;i<3;i++){
					te.clrs[i].r = fe.clrs[i].r;
					te.clrs[i].g = fe.clrs[i].g;
					te.clrs[i].b = fe.clrs[i].b;
					te.clrs[i].a = fe.clrs[i].a;
				}
				te.doColours();
			}else if( fe && ts){
				for( int i=0;i<3;i++){
					ts.clrs[i].r = fe.clrs[i].r;
					ts.clrs[i].g = fe.clrs[i].g;
					ts.clrs[i].b = fe.clrs[i].b;
					ts.clrs[i].a = fe.clrs[i].a;
				}
				ts.doColours();
			}
		}
	}
}
