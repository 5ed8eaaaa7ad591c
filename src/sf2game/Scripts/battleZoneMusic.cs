/*
 * Plays the battle music and draws the round banners for a fight, reading round and timer state
 * from the shared IxleniaSelect object every frame. At the start of a round, OnGUI grows the
 * "round" and round-number images into view and picks a random track. After a round it shows
 * victory or defeat with the matching music, and after the last round it shows a battle-complete
 * banner with the end music. musicPicked lets each round change the track only once and is cleared
 * when no banner is showing. monitorMusic restarts the clip when it stops.
 */
using UnityEngine;
using System.Collections;

public class battleZoneMusic : MonoBehaviour {
    public AudioClip[] battleMusics;
    public AudioClip VictorMusic;
    public AudioClip DefeatedMusic;
    public AudioClip EndMusic;
    public float restartDelay = 10f;

	private AudioSource AS;

	public Texture2D round;
    public Texture2D defeated;
    public Texture2D victory;
	public Texture2D[] rounds;
	public Texture2D battle;
	public Texture2D complete;

	Rect roundRect;
    Rect defeatedRect;
    Rect victoryRect;
	Rect roundsRect;
	Rect battleRect;
	Rect completeRect;

	private IxleniaSelect ks;
	float sizer;
	float sizerTimer;

	bool doRound;
	bool musicPicked;
	float startTimer;

	float showFor;
	bool endMusicPicked;

	float battleComplete;
	bool doComplete;

	void Start() {
		AS = (AudioSource)GetComponent(typeof(AudioSource));
		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		roundRect = new Rect(Screen.width*0.5f-round.width*0.5f, Screen.height*0.5f-round.height, round.width, round.height);
		roundsRect = new Rect(Screen.width*0.5f-rounds[0].width*0.5f, Screen.height*0.5f, rounds[0].width, rounds[0].height);
		victoryRect = new Rect(Screen.width*0.5f-victory.width*0.5f, Screen.height*0.5f-victory.height*0.5f, victory.width, victory.height);
		defeatedRect = new Rect(Screen.width*0.5f-defeated.width*0.5f, Screen.height*0.5f-defeated.height*0.5f, defeated.width, defeated.height);
		battleRect = new Rect(Screen.width*0.5f-battle.width*0.5f, Screen.height*0.5f-battle.height, battle.width, battle.height);
		completeRect = new Rect(Screen.width*0.5f-complete.width*0.5f, Screen.height*0.5f, complete.width, complete.height);
		StartCoroutine(monitorMusic());
	}

	void randomMusic() {
		if (musicPicked == false) {
			AS.Stop();
			int rand = (int)(battleMusics.Length * Random.value);
			// Random.value can return exactly 1, which would index one past the end of the array.
			if (rand >= battleMusics.Length)
				rand--;
			
			AS.clip = battleMusics[rand];
			AS.Play();
			musicPicked = true;
		}
	}

	void changeMusic(AudioClip inClip) {
		if (musicPicked == false) {
			AS.Stop();
			AS.clip = inClip;
			AS.Play();
			musicPicked = true;
		}
	}

	IEnumerator monitorMusic() {
		if (AS && AS.clip) {
			float timeAmount = 5;
			bool restart = false;

			// The clip is checked every 5 seconds. Once it is found stopped, the next wait becomes
			// restartDelay, and play resumes after that wait.
			while (Application.isPlaying && enabled) {
				yield return new WaitForSeconds(timeAmount);
				if (restart) {
					AS.Play();
					restart = false;
				}
				if (AS.isPlaying) {
					timeAmount = 5;
				} else {
					timeAmount = restartDelay;
					restart = true;
				}
			}
		} else {
			yield return new WaitForSeconds(0.1f);
		}
	}
	
	void OnGUI()
	{
		if (startTimer > Time.time)
			return;
		
		// On the last round, the end music is set before any round music can be picked. showFor
		// gives the result banner 5 seconds if no track had been chosen yet this round.
		if (endMusicPicked == false && ks.bz.currentRound == ks.bz.maxRounds) {
			if (musicPicked == false)
				showFor = Time.time + 5;

			changeMusic(EndMusic);
			endMusicPicked = true;
		}
			

		// This is true for the first 2.5 seconds after battleChoose sets the timer to maxTimer + 5
		// seconds ahead; with maxTimer at 99, that means while more than 101.5 seconds remain.
		if (ks.bz.timer - Time.time > ks.bz.maxTimer+2.5f) {
			// sizer grows by 0.1 every 0.02 seconds, so each banner scales up from nothing in
			// about ten steps. Reaching 1 switches to the second image and restarts sizer from 0.
			if (sizer < 1 && sizerTimer < Time.time) {
				sizerTimer = Time.time + 0.02f;
				sizer += 0.1f;
				
				if (doRound == false && sizer >= 1) {
					doRound = true;
					sizer = 0;
				}
			}

			randomMusic();

			if (doRound == false) {
				Rect scalerect = roundRect;
				scalerect.width = roundRect.width * sizer;
				scalerect.height = roundRect.height * sizer;
				scalerect.x = (Screen.width * 0.5f) - (scalerect.width * 0.5f);
				
				GUI.DrawTexture (scalerect, round, ScaleMode.StretchToFill);
			} else {
				GUI.DrawTexture (roundRect, round);
			}
			
			if (doRound && sizer < 1) {
				Rect scalerect = roundsRect;
				scalerect.width = roundsRect.width * sizer;
				scalerect.height = roundsRect.height * sizer;
				scalerect.x = (Screen.width * 0.5f) - (scalerect.width * 0.5f);
				
				GUI.DrawTexture (scalerect, rounds [ks.bz.currentRound], ScaleMode.StretchToFill);
			} else if (doRound) {
				GUI.DrawTexture (roundsRect, rounds [ks.bz.currentRound]);
			}
		} else if ((ks.bz.currentRound == ks.bz.maxRounds && showFor > Time.time) || 
			(ks.bz.nextRoundTimer > 0 && ks.bz.currentRound < ks.bz.maxRounds && (ks.bz.nextRoundTimer - Time.time) > 5)) {
			int verso = ks.bz.battleCount;
			if(ks.bz.currentRound == ks.bz.maxRounds)
				verso--;

			if (ks.bz.winRound[verso]) {
                GUI.DrawTexture(victoryRect, victory);
                changeMusic(VictorMusic);
            } else {
                GUI.DrawTexture(defeatedRect, defeated);
                changeMusic(DefeatedMusic);
            }

			// battleComplete is pushed 5 seconds ahead on every frame the result shows, so the
			// complete banner follows for up to 5 seconds after the result ends.
			battleComplete = Time.time+5;
			
		} else if (ks.bz.currentRound == ks.bz.maxRounds && battleComplete> Time.time) {
			if (sizer < 1 && sizerTimer < Time.time) {
				sizerTimer = Time.time + 0.02f;
				sizer += 0.1f;
				
				if (doComplete == false && sizer >= 1) {
					doComplete = true;
					sizer = 0;
				}
			}
			if (doComplete == false) {
				Rect scalerect = battleRect;
				scalerect.width = battleRect.width * sizer;
				scalerect.height = battleRect.height * sizer;
				scalerect.x = (Screen.width * 0.5f) - (scalerect.width * 0.5f);
				
				GUI.DrawTexture (scalerect, battle, ScaleMode.StretchToFill);
			} else {
				GUI.DrawTexture (battleRect, battle);
			}
			
			if (doComplete && sizer < 1) {
				Rect scalerect = completeRect;
				scalerect.width = completeRect.width * sizer;
				scalerect.height = completeRect.height * sizer;
				scalerect.x = (Screen.width * 0.5f) - (scalerect.width * 0.5f);
				
				GUI.DrawTexture (scalerect, complete, ScaleMode.StretchToFill);
			} else if (doComplete) {
				GUI.DrawTexture (completeRect, complete);
			}
		} else {
			// When nothing is showing, the animation state and musicPicked are cleared, and OnGUI
			// is skipped for one second before checking again.
			sizer = 0;
			sizerTimer = 0;
			doRound = false;
			startTimer = Time.time + 1;
			musicPicked = false;
			showFor = 0;
		}
	}
}
