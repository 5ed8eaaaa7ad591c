/*
 * Contact by the player, or by the henchman while it is controlled, calls battleChoose inside a
 * battle zone. Otherwise it resets everything in the theatre, destroys destroyParentOnUse and
 * destroys one other object named theatreExit.
 */
using UnityEngine;

public class fleeTheatre : MonoBehaviour {
	
	public GameObject destroyParentOnUse;
	
	IxleniaSelect ks;
	// Use this for initialization
	void Start () {
		ks = (IxleniaSelect)(GameObject.Find( "_PlayerSelect").GetComponent(typeof(IxleniaSelect)));
	}
	
	void OnTriggerEnter( Collider c){
		if( c.CompareTag("Player") || ( ks.henchieIsControlled && ks.getHenchman() == c.gameObject)){
			if( ks.inBattleZone){
				ks.battleChoose();
			}else {
				ks.resetAllInTheatre( true);
				if( destroyParentOnUse != null){
					Destroy( destroyParentOnUse);
				}
				
				//there can be only one
				GameObject temp = GameObject.Find("theatreExit");
				// This skips the object already destroyed just above.
				if( temp && temp != destroyParentOnUse){
					Destroy( temp);
				}
			}
		}
	}
}
