/*
 * Runs the fighter selection screen before a battle and hands the choice to the shared
 * IxleniaSelect object. Start sets up the fight count and the per-round arrays on first use. OnGUI
 * draws the selectable tiles and the play and back buttons. Pressing play starts a two-second VS
 * picture, after which the chosen fighters are stored and a random battle zone loads. randomChoice
 * draws the opponent in non-VS games and keeps bosses out until the late fights.
 */
using UnityEngine;

public class battleChoose : MonoBehaviour
{
	public Texture2D opponents;
	public Texture2D comrades;
	public Texture2D select;
	public Texture2D selected;
	public bool opponentMode;
	public GameObject[] opponent;
	public GameObject[] comrade;
	public GameObject dopplegangerObj;
		
	public GameObject opponentPos;
	private GameObject[] opponentObj;
	private int[] opponentLockedPos;

	public GameObject comradePos;
	private int comradeLockedPos;
	private GameObject comradeObj;
	private Camera comradeCam;
	private Camera[] opponentCam;

	private bool comradeLocked=false;
	private bool[] opponentLocked;

	public Texture2D[] play;
	public Texture2D play_over;
	public Texture2D back;
	public Texture2D back_over;

	Rect playRect;

	int playGlowPos=0;
	float playGlowTimer;

	public string[] battleZone;
	public Texture2D[] battleZoneLoadingScreen;
	private MouseOver3D mo;
	private IxleniaSelect ks;
	
	Vector2 startPos = new Vector2(0,0);
	Vector2[] opponentChoice;
	Vector2 comradeChoice = new Vector2(0,0);

	Rect selectRect;
	Rect bgRect;

	GUIStyle gs;

	Camera clrCam;

	Camera fireCam;

	Rect vsRect;
	public Texture2D vsImg;
	public GameObject vsFire;
	public GameObject opponentFire;
	public GameObject comradeFire;

	int opponentCount;
	Vector3 comradeOffset;
	GameObject youObj;
	Vector3 youOffSet;

	bool vsMode;
	Vector3 cm;
	Vector3 you;
	Vector3 op1;
	Vector3 op2;

	float loadTimer;
	private int rndLevel;
	private bool pickedBoss=false;

	// the fight's chooser: a team game picks its comrade first, VS picks the opponent, arcade and survival get one at random
	void Start(){
		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		vsMode = ks.gametype == IxleniaSelect.KE_GAMES.VS || ks.gametype == IxleniaSelect.KE_GAMES.TEAMVS;
		opponentMode = ks.gametype != IxleniaSelect.KE_GAMES.TEAMARCADE && ks.gametype != IxleniaSelect.KE_GAMES.TEAMVS;
		opponentLocked = new bool[opponent.Length];
		opponentLockedPos = new int[1];
		// A maxFights of 0 means the run is new. VS plays a single fight and other modes play one
		// fight per opponent. Both per-round arrays hold maxFights * maxRounds entries, so 8
		// fights of 3 rounds give 24.
		if (ks.bz.maxFights == 0) {
			ks.bz.maxFights = vsMode ? 1 : opponent.Length;
			ks.bz.maxTimer = 99;
			ks.bz.winRound = new bool[ks.bz.maxFights * ks.bz.maxRounds];
			ks.bz.timeLeft = new float[ks.bz.maxFights * ks.bz.maxRounds];
			for (int i = 0; i < ks.bz.timeLeft.Length; i++)
				ks.bz.timeLeft[i] = -1;
		}
		// Once every fight has been played, the selection object is destroyed and the game returns
		// to the start screen.
		if (ks.bz.currentFight >= ks.bz.maxFights) {
			Destroy(ks.gameObject);
			Application.LoadLevel("StartScreen");
		}
		gs = new GUIStyle(mo.DefaultGuiSkin.button);
		gs.font = mo.getCurrentFont();
		bgRect = new Rect(0, 0, Screen.width, Screen.height);
		vsRect = new Rect(Screen.width * 0.5f - 128, Screen.height * 0.5f - 128, 256, 256);
		playRect = new Rect(Screen.width - 160, Screen.height - 160, 128, 128);
	}

	void OnGUI(){
		if (loadTimer > 0) {
			GUI.DrawTexture(vsRect, vsImg);
			if (loadTimer < Time.time) {
				loadTimer = 0;
				ks.opponent = new GameObject[] { opponent[opponentLockedPos[0]] };
				if (comradeLocked)
					ks.henchMan = comrade[comradeLockedPos];
				ks.inBattleZone = true;
				// The timer gets 5 seconds beyond the round length. battleZoneMusic uses that
				// margin for its round intro while more than maxTimer + 2.5 seconds remain.
				ks.bz.timer = Time.time + ks.bz.maxTimer + 5.0f;
				rndLevel = (int)(battleZone.Length * Random.value);
				if (rndLevel >= battleZone.Length)
					rndLevel = battleZone.Length - 1;
				ks.LoadLevel(battleZone[rndLevel], battleZoneLoadingScreen[rndLevel]);
			}
			return;
		}
		GameObject[] list = opponentMode ? opponent : comrade;
		GUI.DrawTexture(new Rect(Screen.width * 0.5f - 128, 16, 256, 64), opponentMode ? opponents : comrades);
		// Tiles are 128 pixels wide with a 136-pixel stride, so starting Length * 68 left of
		// centre centres the row; four tiles on a 1024-pixel-wide screen start at x = 240.
		selectRect = new Rect(Screen.width * 0.5f - list.Length * 68, 96, 128, 128);
		for (int i = 0; i < list.Length; i++) {
			GUI.DrawTexture(selectRect, (opponentMode ? opponentLocked[i] : comradeLocked && comradeLockedPos == i) ? selected : select);
			// Tiles can be clicked only when choosing a comrade or in VS; in other modes the
			// opponent is drawn at random. Only one opponent can be locked at a time, so the
			// previous lock is cleared first.
			if ((vsMode || !opponentMode) && GUI.Button(selectRect, list[i].name, gs)) {
				if (opponentMode) {
					opponentLocked[opponentLockedPos[0]] = false;
					opponentLocked[i] = true;
					opponentLockedPos[0] = i;
				} else {
					comradeLocked = true;
					comradeLockedPos = i;
				}
			}
			selectRect.x += 136;
		}
		Vector3 mp = Input.mousePosition;
		mp.y = Screen.height - mp.y;
		if (playGlowTimer < Time.time) {
			playGlowTimer = Time.time + 0.5f;
			playGlowPos = (playGlowPos + 1) % play.Length;
		}
		if (GUI.Button(playRect, mo.isMouseOverButton(mp, playRect) ? play_over : play[playGlowPos], new GUIStyle())) {
			// From the comrade list, play moves on to opponents only once a comrade is locked.
			// From the opponent list, VS needs a locked opponent, and other modes pick one at
			// random before the two-second countdown starts.
			if (!opponentMode) {
				opponentMode = comradeLocked;
			} else if (!vsMode || opponentLocked[opponentLockedPos[0]]) {
				if (!vsMode)
					opponentLockedPos[0] = randomChoice(opponent);
				loadTimer = Time.time + 2.0f;
			}
		}
		Rect backRect = new Rect(32, Screen.height - 160, 128, 128);
		if (GUI.Button(backRect, mo.isMouseOverButton(mp, backRect) ? back_over : back, new GUIStyle())) {
			Destroy(ks.gameObject);
			Application.LoadLevel("StartScreen");
		}
	}

	private int randomChoice(GameObject[] pickOne){
		GameObject[] pickWho = pickOne;
		if (ks.gametype == IxleniaSelect.KE_GAMES.ARCADE || ks.gametype == IxleniaSelect.KE_GAMES.TEAMARCADE) {
			// Bosses are removed from a copy of the list while player 0 is below level 10 or more
			// than two fights remain. With 8 fights, that covers fights 0 to 5.
			if(ks.getLevel(0) < 10 ||
			   ks.bz.currentFight < ks.bz.maxFights-2){
				pickWho = new GameObject[pickOne.Length];
				for(int a=0;a<pickWho.Length;a++){
						pickWho[a] = pickOne[a];
				}
				for(int a=0;a<pickWho.Length;a++){
					if(pickWho[a] != null)
						if(ks.isBoss(pickWho[a].name)){
							pickWho[a] = null;
						}
				}
			}else{
				// Otherwise the first call returns 28 plus a random step taken from 6 *
				// Random.value. Once pickedBoss is set, later calls fall through to the normal
				// draw.
				if(pickedBoss==false){
					pickedBoss=true;
					int rand = (int)(6 * Random.value);
					rand+=28;
					return rand;
				}			
			}
		}

		if (pickWho != null && pickWho.Length > 0) {
			// Up to ten random draws skip null slots and entries named "random"; if all ten miss,
			// index 0 is returned.
			for (int a=0; a<10; a++) {
				int No = (int)(pickWho.Length * Random.value);
				if (No >= pickWho.Length)
					No = pickWho.Length - 1;
					
				if (pickWho [No] != null){
					if(pickWho[No].name.Equals("random")==false)
						return No;
				}
			}
		}
		return 0;
	}
}
