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

	private int randomChoice(GameObject[] pickOne){
		GameObject[] pickWho = pickOne;
		if (ks.gametype == IxleniaSelect.KE_GAMES.ARCADE || ks.gametype == IxleniaSelect.KE_GAMES.TEAMARCADE) {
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
				if(pickedBoss==false){
					pickedBoss=true;
					int rand = (int)(6 * Random.value);
					rand+=28;
					return rand;
				}			
			}
		}

		if (pickWho != null && pickWho.Length > 0) {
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
