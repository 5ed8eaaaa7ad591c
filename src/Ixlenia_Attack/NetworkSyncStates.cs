/*
 * Keeps a character's weapon, run, attack and animation-override state matched across the network
 * through Unity's serialization callback. The owning side writes four values at most once per half
 * second. The receiving side reads them in the same order and changes the local controls only
 * where they differ from what arrived.
 */
using UnityEngine;

public class NetworkSyncStates : MonoBehaviour {
	private	IxleniaControls kc;
	private	IxleniaAttack ka;
	private	float lastSendTime;
	void Start()
	{
		kc = (IxleniaControls)GetComponent(typeof(IxleniaControls));	
		ka = (IxleniaAttack)GetComponent(typeof(IxleniaAttack));	
	}
	
	void OnSerializeNetworkView(BitStream stream, NetworkMessageInfo info)
	{
		if ( kc == null ){
			kc = (IxleniaControls)GetComponent(typeof(IxleniaControls));	
		}
		if ( ka == null ){
			ka = (IxleniaAttack)GetComponent(typeof(IxleniaAttack));	
		}
		// Both components are needed on either side, so while one is still missing the callback
		// does nothing for that round.
		if ( kc == null || ka == null )
			return;
			
		// Send data to server
		if (stream.isWriting) 
		{
			if ( lastSendTime < Time.time ){
				lastSendTime = Time.time + 0.5f;
				bool isWepMounted = kc.IsWeaponMounted();
				bool isRunning = kc.IsRunning();
				bool isAttacking = ka.IsAttacking();
				int overRideAni = (int)kc.overRideAni;
				
				stream.Serialize(ref isWepMounted);	
				stream.Serialize(ref isRunning);	
				stream.Serialize(ref isAttacking);	
				stream.Serialize(ref overRideAni);	
			}
		}
		// Read data from remote client
		else 
		{
			bool isWepMounted = false;	
			bool isRunning = false;	
			bool isAttacking = false;	
			int overRideAni = -1;	
			stream.Serialize(ref isWepMounted);	
			stream.Serialize(ref isRunning);	
			stream.Serialize(ref isAttacking);	
			stream.Serialize(ref overRideAni);	

			// The controls offer only toggles, so each flag is applied by toggling whenever the
			// received value and the current one disagree.
			if ( ( isWepMounted == true && kc.IsWeaponMounted() == false ) ||
				 ( isWepMounted == false && kc.IsWeaponMounted() == true ) )
					kc.toggle_Weapon();
					
			if ( ( isRunning == true && kc.IsRunning() == false ) ||
				 ( isRunning == false && kc.IsRunning() == true ) )
					kc.toggle_RunWalk();
					
			ka.setEnemyFire ( isAttacking );
			
			// The override is copied only while isInSheth is false, and never for the count marker
			// or the idle loop value, so those two never replace the current override.
			if ( kc.isInSheth() == false && overRideAni != (int)KWASEngine.KE_ANIMATIONINDEX.KE_NUM_ANIMATIONS &&
				overRideAni != (int)KWASEngine.KE_ANIMATIONINDEX.KE_ANI_IDLE_LOOP )
					kc.overRideAni = (KWASEngine.KE_ANIMATIONINDEX)overRideAni;
		}
	}
}
