using UnityEngine;
using System.Collections;

public class VertexGlowPulse : MonoBehaviour {
	private Transform ixlenia = null;
	private IxleniaSelect ks;
	
	public float maxUp = 0.3f;
	public float maxDown = 0.1f;
	public float incrementSpeed = 0.005f;
	public bool doPlayerCheck = true;
	public bool cycle = true;
	
	private Vector4 clr = Vector4.zero;
	private bool goUp = true;
	private string matName = "";
	
	// Use this for initialization
	void Start () {
		
		if(doPlayerCheck){
			ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
			if(ks.getCurrentIxlenia(0))
				ixlenia = ks.getCurrentIxlenia(0).transform;
		}
		 
		//Used to determine the vertex color/glow material
		if(renderer.material.HasProperty( "_Emission" )){
			matName = "_Emission";
		}else if(renderer.material.HasProperty( "_Tint" )){
			matName = "_Tint";
		}else if(renderer.material.HasProperty( "_TintColor" )){
			matName = "_TintColor";
		}
		
		// Guards the coroutine: if none of the three color properties was found, the script turns
		// itself off before the pulse starts.
		if(!renderer.material.HasProperty( matName )){
			this.enabled = false;
			return;
		}
		
		//setup starting color & variables
		clr = (Vector4) renderer.material.GetColor(matName);
		
		// A non-cycling glow starts its RGB at maxDown and rises once to maxUp. Alpha keeps the
		// material's own value.
		if(!cycle){
			clr.x = maxDown;
			clr.y = maxDown;
			clr.z = maxDown;
			
			renderer.material.SetVector (matName, clr);
		}
		//start the glow
		StartCoroutine(pulseFX());
	}
	
	IEnumerator pulseFX ()
	{
		//keep updating while the game is running
		while(Application.isPlaying){


			//if we want to use player detection
			if(doPlayerCheck){
				
				//make sure we still have the player select object
				if(ks == null){
					ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
				}
				
				//if we have a gui select available we can grab the player object
				if(ks && ks.getCurrentIxlenia(0)){
	    			ixlenia = ks.getCurrentIxlenia(0).transform;
				}
				
				//wait 1 sec (very little cost as well as diminishing time till ixlenia spawns in)
				if(ixlenia == null){
					yield return new WaitForSeconds(1);
				}else{
					//dynamically find the distance to the player
					//this helps with performance, allowing the waits to increase if the player is too far away
					//between when to increase the effect on the light bulb
					float dist = Vector3.Distance (ixlenia.position, this.gameObject.transform.position);
					// Within 60 units the pulse steps every 0.1s, otherwise every 2.1s. With the
					// defaults a rise from 0.1 to 0.3 is 40 steps: 4s nearby, 84s far away.
					if(dist < 60){
						yield return new WaitForSeconds(0.1f);
					}else{
						yield return new WaitForSeconds(2.1f);
					}
				}
			}else{
				//don't check for player, don't check for distances
				yield return new WaitForSeconds(0.1f);
			}
			
			//see if we want to cycle the light effects
			//if not then we only want to pulse into the max glow and leave it.
			if(goUp){
				// Only the blue channel is tested. Red and green just move by the same step, so
				// they keep their offset from blue.
				if(clr.z < maxUp){
					clr.x += incrementSpeed;
					clr.y += incrementSpeed;
					clr.z += incrementSpeed;
				}
				//turn around at the top when cycling
				if(cycle && clr.z >= maxUp)
					goUp = false;
			}else{
				// When cycling, blue can drop up to one step below maxDown before the direction
				// turns.
				clr.x -= incrementSpeed;
				clr.y -= incrementSpeed;
				clr.z -= incrementSpeed;	
				
				//keep cycling
				if(clr.z < maxDown)
					goUp = true;
			}
			//set
			renderer.material.SetVector(matName, clr);		
		}
	}
}
