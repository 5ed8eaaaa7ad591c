using UnityEngine;

// the state of one act of a quest scene, on the parent of the act's objects (act8, act9, videoTrigger, QuestManager)
public class ActStatus : MonoBehaviour {

    public int act;                     // the ks.gameAct this act belongs to
    public bool complete;               // set by the act when its goal is reached; QuestManager then moves to the next act
    public bool playerPaused;           // the act's trigger took control from the player
    public IxleniaControls kc;          // the player that entered the act's trigger

    private IxleniaSelect ks;

    void Start() {
        if (GameObject.Find("_PlayerSelect")) {
            ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
        }
    }

    //AWARD THE ACT'S BONUS POINTS TO THE PLAYER
    public void setXP(int XP) {
        ks.addToXP(0, XP);
    }
}
