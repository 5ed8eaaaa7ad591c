/*
 * Pushes this object's Rigidbody away from a point, straight up, or along an actor's facing. The
 * Rigidbody is fetched lazily on first use, and the cache is cleared on enable and disable so it
 * is fetched again afterwards.
 */
using UnityEngine;

public class RigidBodyCollider : MonoBehaviour {
	
	private Rigidbody rb;

	private void OnEnable () {
		rb = null;
	
	}
	
	private void OnDisable () {
		rb = null;
	
	}
	
	public void push(Vector3 apos, float moveSpeed) {
		if(rb == null) {
			rb = (Rigidbody)GetComponent(typeof(Rigidbody));
		}
		if(rb) {
			// Direction runs from apos to this object and is normalised, so moveSpeed alone sets
			// the magnitude. If apos equals the position, the vector is zero and no force results.
			Vector3 force = transform.position - apos;
	        force = force.normalized;
	        force *= moveSpeed;
	        rb.AddForceAtPosition (force, apos);
			
		}
		
	}
	public void jumppush(Vector3 pos, float moveSpeed) {
		if(rb == null) {
			rb = (Rigidbody)GetComponent(typeof(Rigidbody));
		}
		if(rb) {
	        rb.AddForceAtPosition (Vector3.up * moveSpeed, pos);
			
		}
		
	}
	
	public void attackpush(Transform actor, float attackPower) {
		if(rb == null) {
			rb = (Rigidbody)GetComponent(typeof(Rigidbody));
		}
		if(rb) {
			// Force points along the actor's forward axis in world space, scaled by attackPower
			// and applied at the actor's position.
			Vector3 appos = actor.TransformDirection(Vector3.forward);
			appos *= attackPower;
	        rb.AddForceAtPosition (appos, actor.position);
			
		}
	}
}
