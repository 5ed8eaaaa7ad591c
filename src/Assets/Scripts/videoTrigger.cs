/*
 * Ties an act's video and object activation to the act number held by the IxleniaSelect on
 * _PlayerSelect. Start switches activateObjects on if that act is already past, and off otherwise.
 * When the player enters, or stays until a video has played, during the matching and incomplete
 * act, it hands the player's controls to ActStatus, optionally pausing them. It then plays each
 * attached movie texture, registers it with the camera's MouseOver3D, and activates the objects.
 */
using UnityEngine;

public class videoTrigger : MonoBehaviour {
	
	public bool  stopPlayer=false;
	public GameObject[] videoGUITextureObjects ;

	public GameObject[] activateObjects ;
	public int actNum=1;
	IxleniaSelect  ks;
	ActStatus actStatus;
 bool videoPlayed=false;

	void  Start (){
		if(GameObject.Find("_PlayerSelect")){
			ks=(IxleniaSelect) GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect ));
		}
	// Objects of an already passed act are switched on once, and the array is cleared so later
	// calls skip them. Without an IxleniaSelect, nothing is toggled.
	if(ks&& ks.gameAct>actNum){
		if (activateObjects!=null){
			for (int i=0; i<activateObjects.Length; i++){
				if (activateObjects[i]!=null){
					activateObjects[i].SetActiveRecursively(true);
				}
			}
			activateObjects=null;
			
		}
	}else{
		if(ks&& activateObjects!=null){
			for (int i=0; i<activateObjects.Length; i++){
				if (activateObjects[i]!=null){
					activateObjects[i].SetActiveRecursively(false);
				}
			}
		}
	}
		actStatus=(ActStatus ) GetComponent(typeof(ActStatus ));
}

void  playVideo (){
		
		// This is the same past-act activation as in Start, covering an act that has advanced
		// since then.
		if (ks&&ks.gameAct>actNum){
			if (activateObjects!=null){
				for (int i=0; i<activateObjects.Length; i++){
					if (activateObjects[i]!=null){
						activateObjects[i].SetActiveRecursively(true);
					}
				}
				activateObjects=null;
			}
			return;

		}else if (ks.gameAct==actNum){
			ks.setHasNewVideo(true);
			if (videoGUITextureObjects==null ){
					return ;
				}
				
		for (int i = 0; i < videoGUITextureObjects.Length; i++) {
			if (videoGUITextureObjects[i] == null ){
             continue;
            }
            playVideoTexture pvt=(playVideoTexture ) videoGUITextureObjects[i].GetComponent(typeof(playVideoTexture ));
            
			// Only textures that have a movie are played and handed to MouseOver3D. Each one
			// overwrites the camera's reference, so the last one in the array wins.
			if (pvt.getMovieTexture() != null) {
				pvt.Playvideo();
              GameObject go= GameObject.Find("Player_Camera");
                if (go){
                    MouseOver3D m3= (MouseOver3D) go.GetComponent(typeof(MouseOver3D ));
                    if (m3){
                        m3.setMoveTexture(pvt);
                    }
                }
			}
		}
		
			if (activateObjects!=null){
				for (int i=0; i<activateObjects.Length; i++){
					if (activateObjects[i]!=null){
						activateObjects[i].SetActiveRecursively(true);
					}
				}
				activateObjects=null;
			}
		}
}

public void  stopVideo (){
	if (videoGUITextureObjects==null){
			return;
		}
	for (int i = 0; i < videoGUITextureObjects.Length; i++) {
		if (videoGUITextureObjects[i] == null ){
             continue;
            }
            playVideoTexture pvt=(playVideoTexture ) videoGUITextureObjects[i].GetComponent(typeof(playVideoTexture ));
		pvt.Stopvideo();
		GameObject go= GameObject.Find("Player_Camera");
        if (go){
            MouseOver3D m3= (MouseOver3D) go.GetComponent(typeof(MouseOver3D ));
            if (m3){
               m3.clearMoveTexture();
            }
        }
		}
}

void  pausePlayer ( GameObject ixlenia  ){
	// Controls are disabled only for the current, incomplete act. ActStatus then receives the
	// controls object and the paused flag.
	if(ks && ks.gameAct==actNum && actStatus && !actStatus.complete){
		IxleniaControls kc=(IxleniaControls ) ixlenia.GetComponent(typeof(IxleniaControls ));
		kc.setNoControl(true);
		if(actStatus){
			actStatus.playerPaused=true;
			actStatus.kc=kc;
		}
	}
}

void  OnTriggerEnter ( Collider c  ){
	if (c.CompareTag ("Player") && ks){
		if(ks.gameAct==actNum && actStatus && !actStatus.complete){
			if (stopPlayer ){
				pausePlayer (c.gameObject );
			}else{
				IxleniaControls kc=(IxleniaControls ) c.gameObject.GetComponent(typeof(IxleniaControls ));
				actStatus.playerPaused=false;
				actStatus.kc=kc;
		}
			playVideo ();
			videoPlayed=true;
		}
		
	}
}
/// <summary>
/// Entry is retried on every physics step until a video has played, so a player already inside when
/// the act becomes current still triggers it.
/// </summary>
void  OnTriggerStay ( Collider c  ){
	if (!videoPlayed&& c.CompareTag ("Player")){
		OnTriggerEnter (c  );
	}
}

void  OnTriggerExit ( Collider c  ){
}
}
