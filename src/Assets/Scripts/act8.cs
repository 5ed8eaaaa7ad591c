using UnityEngine; 
using System.Collections;

//CALLED FIRST FROM ACT SEQUENCE
public class act8 : MonoBehaviour {

    public GameObject levelUpFX;	//OPTIONAL: POPS UP LUCHADOR AND DOES FX
    public int XP = 10;	//# OF EXTRA POINTS TO GIVE
    
    private IxleniaSelect ks;
    private ActStatus pActStatus;
    private MouseOver3D mo;
    private bool startedFromEnable;

    void Init() {

        //NEED THE PLAYER SELECT
        if (GameObject.Find("_PlayerSelect")) {
            ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
        }

        mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));

        // Without the player select the component turns itself off, and Start stops before ks is
        // used.
        if (!ks) {
            enabled = false;
        }

        //FIND THE ACTSTATUS IN THE PARENT
        if (gameObject.transform.parent) {
            pActStatus = (ActStatus)gameObject.transform.parent.gameObject.GetComponent(typeof(ActStatus));
        }

        else {
            pActStatus = (ActStatus)gameObject.GetComponent(typeof(ActStatus));
        }
    }

    /// <summary>
    /// Unity calls OnEnable before the first Start, so setup runs here and the flag makes Unity's
    /// Start call return at once. Later re-enables get no Start from Unity, so setup runs exactly
    /// once per enable.
    /// </summary>
    void OnEnable() {
        startedFromEnable = false;
        Start();
        startedFromEnable = true;
    }

    void Start() {
        //ALREADY SET UP FROM ONENABLE FOR THIS ENABLE
        if (startedFromEnable) {
            startedFromEnable = false;
            return;
        }

        Init();

        if (!ks) {
            return;
        }

        //ALL SETUP
        if (ks.gameAct == pActStatus.act) {
            // Only the act matching ks.gameAct stays enabled. Others stay disabled until enabled
            // again.
            StartCoroutine(doLevelUpFX());
        }

        //NOT MY JOB JUST YET
        else {
            enabled = false;
            return;
        }
    }

    /// <summary>
    /// Nothing happens when levelUpFX is unset. The video also starts only inside that branch,
    /// after the 1.8 s wait.
    /// </summary>
    IEnumerator doLevelUpFX() {

        //RECOVER FROM THE SHOT
        if (levelUpFX) {

            //WAIT FOR THE VO TO FINISH
            yield return new WaitForSeconds(1.8f);

            //CREATE A RETICLE FX FOR THAT CHARACTER
            GameObject eg = (GameObject)Instantiate(
                         levelUpFX,
                         ks.getCurrentIxlenia(0).transform.position,
                         ks.getCurrentIxlenia(0).transform.rotation);

            //PARENT TO THE CHARACTER
            eg.transform.parent = ks.getCurrentIxlenia(0).transform;

            //START THE VIDEO
            playVideoTexture vp = (playVideoTexture)pActStatus.gameObject.GetComponentInChildren(typeof(playVideoTexture));

            if (vp) {
                vp.Playvideo();
            }
            
        }
    }

    void Update() {

        //FIND OUT IF THE RETICLE IS DRAWING THE WIN IMAGE
        bool isWin = mo.getDrawWin(5);

        //IF SO, GO FORWARD
        if (isWin) {
            // Disabling at the end stops Update from completing the act and awarding XP again.
            pActStatus.complete = true;

            //DONT FORGET THIS!!
            //BUGFIX FOR RETICLE IF SHOT WHILE VO PLAYING
            if (pActStatus.playerPaused) {
                pActStatus.kc.setNoControl(false);	//TURN OFF PAUSE
            }

            //STOP THE MURAL
            videoTrigger vt = (videoTrigger)pActStatus.gameObject.GetComponent(typeof(videoTrigger));

            if (vt) {
                vt.stopVideo();
            }

            //PLAY THE VO IF WE HAVE AUDIO ATTACHED
            if (pActStatus.gameObject.audio) {
                pActStatus.gameObject.audio.Play();
            }

            //AWARD THE BONUS POINTS NOW
            pActStatus.setXP(XP);

            //NO MORE UPDATE
            enabled = false;
        }
    }
}
