using UnityEngine; 

//CALLED FIRST FROM ACT SEQUENCE
public class act9 : MonoBehaviour {

    public int XP = 10;	//# OF EXTRA POINTS TO GIVE

    private IxleniaSelect ks;
    private ActStatus pActStatus;
    private MouseOver3D mo;

    /// <summary>
    /// If ks is missing the component disables itself, so Update never runs without it.
    /// </summary>
    void Init() {

        //NEED THE PLAYER SELECT
        if (GameObject.Find("_PlayerSelect")) {
            ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
        }

        mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));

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
    /// Runs once. Unlike act8 there is no check against the current act, so Update polls whenever
    /// the component is enabled.
    /// </summary>
    void Start() {
        Init();
    }

    void Update() {

        //FIND OUT IF THE RETICLE IS DRAWING THE WIN IMAGE
        bool isWin = mo.getDrawWin(10);

        //IF SO, GO FORWARD
        if (isWin) {
            // Disabling at the end makes the audio and bonus XP fire once per enable.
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
