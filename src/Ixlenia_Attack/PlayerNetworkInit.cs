/*
 * Sets up a networked character object as either the local player or a remote copy. On network
 * instantiation, ownership of the network view decides the role, and the interpolation component
 * is enabled only on remote copies. initPlayer can also be called directly and can remove the
 * object's network components.
 */
using UnityEngine;

public class PlayerNetworkInit : MonoBehaviour {
	
	PlayerTracker pt;
	
	/// <summary>
	/// Finds the first scene object whose name matches "_KWAS_GameObj" ignoring case and caches its
	/// PlayerTracker; pt stays null if none matches.
	/// </summary>
	void getPT()
	{
		string ktm = "_KWAS_GameObj";
		Object[] obs = FindObjectsOfType(typeof(GameObject));
		GameObject PTgo = null;
		foreach(GameObject o in obs)
		{
			if (o.name.ToLower().Equals(ktm.ToLower())){
				PTgo = o;
				break;
			}
		}
		if ( PTgo != null )
			pt = (PlayerTracker)PTgo.GetComponent(typeof(PlayerTracker));
	}
	
	
	void OnNetworkInstantiate (NetworkMessageInfo msg){
		if ( pt == null )
			getPT ();

		NetworkInterpolatedTransform nit =  (NetworkInterpolatedTransform)GetComponent(typeof(NetworkInterpolatedTransform));
		if ( networkView.isMine )
		{
			initPlayer ( true, false );
			nit.enabled = false;
		}
		else
		{
			initPlayer ( false, false );
			nit.enabled = true;
		}
			
	}
	
	public void initPlayer ( bool isLocal, bool destroyUnityNet){
			
		IxleniaControls kc = (IxleniaControls)gameObject.GetComponent(typeof(IxleniaControls));
		AudioListener al = (AudioListener)gameObject.GetComponent(typeof(AudioListener));
		KWASAnimate ka = (KWASAnimate)gameObject.GetComponent(typeof(KWASAnimate));
		IxleniaAttack attk = (IxleniaAttack)gameObject.GetComponent(typeof(IxleniaAttack));
		// Keeps the text before the first '(', so "Hero(Clone)" becomes "Hero"; a name without '('
		// stays whole.
		string[] NClonestr = gameObject.name.Split( '(' );
		gameObject.name = NClonestr[0];
		if ( isLocal )
		{
			gameObject.tag = "Player";
			gameObject.layer = 8; //ixlenia
			kc.setControllable ( true );
			al.enabled = true;
			ka.setMainPlayer ( true );
			attk.setIsMainPlayer ( true );
			// The local player keeps its own listener and the scene camera's listener is switched
			// off, so only one listener stays enabled.
			al = (AudioListener)GameObject.Find ( "Player_Camera").GetComponent(typeof(AudioListener));
			al.enabled = false;
		}
		else
		{
			gameObject.tag = "netPlayer";
			gameObject.layer = 15; //netPlayer
			attk.setIsMainPlayer ( false );
			ka.setMainPlayer ( false );
			al.enabled = false;
			kc.setControllable ( false );
		}
		
		// When requested, every NetworkView on the object and its children is destroyed along with
		// both sync components, which leaves the object unsynchronized.
		if ( destroyUnityNet ){
			NetworkInterpolatedTransform nit =  (NetworkInterpolatedTransform)gameObject.GetComponent(typeof(NetworkInterpolatedTransform));
			NetworkSyncStates nss =  (NetworkSyncStates)gameObject.GetComponent(typeof(NetworkSyncStates));
			foreach ( NetworkView nv in gameObject.GetComponentsInChildren(typeof(NetworkView) ))
			{
				Destroy ( nv );	
			}
			Destroy ( nit );
			Destroy ( nss );
		}
	
	}
}
