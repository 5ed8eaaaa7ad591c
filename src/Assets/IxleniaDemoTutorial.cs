/*
 * Runs a scripted tutorial and demo quest as a state machine keyed on the gameScene and gameAct
 * counters stored on the IxleniaSelect component. Start finds the shared player, camera and slots
 * components, holds off the skeleton board's damage, resets the counters in demo or tutorial mode,
 * and then starts a coroutine. The coroutine first keeps asking for the quest dialog until it
 * opens. It then polls every 0.1 seconds, stepping the scene and act forward when world conditions
 * are met, such as watched objects becoming null, renderers being hidden, boards dying or strike
 * zones being hit, and showing the next dialog at each step. It ends at scene 3 act 6 once the
 * dialog window is closed.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Tutorial and Demo quest engine.
/// </summary>
public class IxleniaDemoTutorial : MonoBehaviour {

	public GameObject[] playerIndicatorObjs;			// Arrow indicator objects
	public GameObject[] watchObjs;						// Brackets

	public IxleniaAttack skeletonIxleniaAttack;			// IxleniaAttack for skeleton board Ixlenia disabling bad damage when landing on board.	
	
	public MeshRenderer[] watchMRs;						// First, second, and last ixlenia board
	public IxleniaAttack[] watchKAs;					// Attack script for each ixlenia board
	
	public NPC_Quest kreiQuest;							// Overall quest script

	IxleniaSelect ks;							// Main player script
	MouseOver3D mo;								// Target player script
	slots Slots;								// Can access Slots class from this script
	IxleniaAttack ka;							// to check if this ixlenia has dropped the board
	IxleniaControls kc;                         // To allow control of the ixlenia movements
	
	// Use this for initialization
	void Start () {
		// These lookups need objects named "_PlayerSelect" and "Player_Camera" that carry these
		// components; if they are missing, the fields stay null and the first use of ks throws.
		ks = (IxleniaSelect) GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		mo = (MouseOver3D) GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		Slots = (slots) GameObject.Find("Player_Camera").GetComponent(typeof(slots));
		
		// Disable damage from Ixlenia dudes when boarding
		skeletonIxleniaAttack.setStartUpDamageTimer(Time.time + 72000.0f);
		
		// Start Scene (tutorial on selection mode)
		if( ks.isDemoMode || ks.isTutorial ) {
			// Both counters start at 0 so that the first dialog shown is scene 0 act 0.
			ks.gameScene = 0;
			ks.gameAct = 0;
		}

		// Both loops in the coroutine stop as soon as this component is disabled or play mode
		// ends.
		StartCoroutine(monitorTutorial());
	}

	IEnumerator monitorTutorial() {
		// Wait a moment
		if(ks.isTutorial) {
			// In tutorial mode the counters are reset again after 2.1 seconds, which undoes any
			// change made during that wait.
			yield return new WaitForSeconds(2.1f);
			ks.gameScene = 0;
			ks.gameAct = 0;
		}
		
		// flags
		bool nextButtonPressed = false;
		// There is one flag per strike value: a strike of n from getStrike sets index n-1, so
		// strikes 1 to 4 fill indices 0 to 3.
		bool[] dartBoardButtonsPressed = {false, false, false, false};
		bool firstWinnerPaid = false;
		// This is set once the first board renderer is hidden in scene 2 act 0, and every later
		// scene 2 step before act 4 requires it.
		bool skeletonKDPased = false;
		
		// Show the quest window until it is open
		while(Application.isPlaying && enabled) {
			yield return new WaitForSeconds(0.1f);
			
			mo.showQuestDialog();
			if (mo.isQuestWindowOpen())
				break;				
		}

		// Quest System Dialog Advancement 
		while(Application.isPlaying && enabled) {
			// Each pass runs at most one branch of the chain below. While a dialog from scene 0 or
			// 1 (acts 0 to 2), or from scene 1 act 6, is open, the pass is skipped, so those steps
			// wait for the player to close the window. For example, at scene 1 act 2 with the
			// window open nothing happens; once it closes, act becomes 3 and the first arrow
			// appears.
			yield return new WaitForSeconds(0.1f);

			// Cheezy way to run commands after window closes
			if (mo.isQuestWindowOpen() && ((ks.gameScene <= 1 && ks.gameAct < 3) || (ks.gameScene==1 && ks.gameAct==6)) )
				continue;

			if( ks.gameScene==0 && ks.gameAct==0) {
				ks.gameAct++;
				mo.showQuestDialog();
			}
			else if( ks.gameScene==0 && ks.gameAct==1) {
				ks.gameAct = 0;
				ks.gameScene++;
				mo.showQuestDialog();
			}
			else if( ks.gameScene==1 && ks.gameAct<3 ) {
				ks.gameAct++;
				// Arrow 0 appears only on reaching act 3 and points toward watchObjs[0]; when that
				// object becomes null, the next branch moves to act 4.
				if(ks.gameAct == 3) playerIndicatorObjs[0].active = true;
				mo.showQuestDialog();
			}
			else if( ks.gameScene==1 && ks.gameAct==3 && watchObjs[0]==null ) {
				if(mo.isQuestWindowOpen()) mo.closeQuestWindow();
				ks.gameAct++;
				playerIndicatorObjs[0].active = false;
				playerIndicatorObjs[1].active = true;
				mo.showQuestDialog();
			}
			else if( ks.gameScene==1 && ks.gameAct==4 && 
					watchObjs[1]==null &&
					watchObjs[2]==null &&
					watchObjs[3]==null) {

				if(mo.isQuestWindowOpen()) mo.closeQuestWindow();
				ks.gameAct++;
				playerIndicatorObjs[1].active = false;
				mo.showQuestDialog();
			}
			else if( ks.gameScene==1 && ks.gameAct==5 ) {

				// Act 5 needs the win window to open and then close. One pass sees it open and
				// sets the flag, and a later pass that finds it closed advances the act.
				if(mo.isWinFuncWindowOpen(Slots.slotableWin)) {
					// Must set a flag to know when it closes
					nextButtonPressed = true;
				}
				else if(nextButtonPressed) {
					if(mo.isQuestWindowOpen()) mo.closeQuestWindow();
					ks.gameAct++;
					playerIndicatorObjs[2].active = true;
					mo.showQuestDialog();
				}
			}
			else if( ks.gameScene==1 && ks.gameAct==6 ) {
				ks.gameAct = 0;
				ks.gameScene++;
				// This wait delays the next poll by 2.1 seconds before the scene 2 renderer check
				// runs.
				yield return new WaitForSeconds(2.1f);
			}
			else if( ks.gameScene==2 && ks.gameAct==0 && 
				skeletonKDPased==false &&
				! watchMRs[0].enabled) {

				if(mo.isQuestWindowOpen()) mo.closeQuestWindow();
				mo.showQuestDialog();
				skeletonKDPased = true;
				playerIndicatorObjs[2].active = false;
			}
			else if( skeletonKDPased && ks.gameScene==2 && ks.gameAct==0 && 
					mo.isQuestWindowOpen()==false ) {
				ks.gameAct+=1;
				mo.showQuestDialog();
			}
			else if( skeletonKDPased && ks.gameScene==2 && ks.gameAct==1 && 
				mo.isQuestWindowOpen()==false) {
				ks.gameAct+=1;
				mo.showQuestDialog();
			}
			else if( skeletonKDPased && ks.gameScene==2 && ks.gameAct==2 ) {

				// bl starts true and is cleared by the first strike flag that is still unset.
				bool bl = true;

				// Set beated flags
				if( ka == null) ka = (IxleniaAttack) ks.getCurrentIxlenia(0).GetComponent(typeof(IxleniaAttack));
				// The flags persist across passes, so the four strikes can land in any order over
				// time. For example, strikes 2, 4, 1 and 3 complete the set on the fourth hit.
				if(ka.getStrike() > 0) dartBoardButtonsPressed[ka.getStrike()-1] = true;
				
				// Check if all flags are passed
				for(int i=0; i<dartBoardButtonsPressed.Length; i++) {
					if(dartBoardButtonsPressed[i] == false) {
						bl = false;
						break;
					}
				}
				if( bl == true ) {
					if(mo.isQuestWindowOpen()) mo.closeQuestWindow();
					ks.gameAct++;

					mo.showQuestDialog();
					kreiQuest.enabled = true;
					// The first board is shown again here, and act 3 then waits until its renderer
					// is hidden once more.
					watchMRs[0].enabled = true;
				}
			}
			else if( skeletonKDPased && ks.gameScene==2 && ks.gameAct==3 && ! watchMRs[0].enabled) {
				if(mo.isQuestWindowOpen()) mo.closeQuestWindow();
				ks.gameAct+=1;
				mo.showQuestDialog();
			}
			else if( ks.gameScene==2 && ks.gameAct==4 && 
				mo.isQuestWindowOpen()==false) {
				
				if(mo.isQuestWindowOpen()) mo.closeQuestWindow();
				ks.gameAct++;
				mo.showQuestDialog();
				// A timer of 0 ends the damage hold that Start set.
				skeletonIxleniaAttack.setStartUpDamageTimer(0.0f);
			}
			else if( ks.gameScene==2 && ks.gameAct==5 && 
				watchKAs[0].IsDead() ) {
				
				if(mo.isQuestWindowOpen()) mo.closeQuestWindow();
				ks.gameScene = 3;
				ks.gameAct = 0;
				mo.showQuestDialog();
				playerIndicatorObjs[3].active = true;
				watchMRs[1].enabled = true;
			}
			else if( ks.gameScene==3 && ks.gameAct==0 && watchObjs[4]==null ) {
				if(mo.isQuestWindowOpen()) mo.closeQuestWindow();
				ks.gameAct++;
				mo.showQuestDialog();
			
				playerIndicatorObjs[3].active = false;
				
				// Set the ks.currentIxlenia to not run control
				if(kc == null) kc = (IxleniaControls) ks.getCurrentIxlenia(0).GetComponent(typeof(IxleniaControls));
				// The component is cached from current Ixlenia 0, and player control stays off
				// until watchKAs[1] dies in act 1.
				kc.setNoControl(true);
			}
			else if( ks.gameScene==3 && ks.gameAct==1 && 
				watchKAs[1].IsDead() ) {
				
				if(mo.isQuestWindowOpen()) mo.closeQuestWindow();
				ks.gameAct++;
				mo.showQuestDialog();
			
				playerIndicatorObjs[3].active = false;
				// This gives back the control that was taken away in act 0.
				kc.setNoControl(false);
			}
			else if( ks.gameScene==3 && ks.gameAct==2 && 
				mo.isQuestWindowOpen()==false ) {
				
				if(mo.isQuestWindowOpen()) mo.closeQuestWindow();
				ks.gameAct+=1;
				mo.showQuestDialog();
			}
			else if( ks.gameScene==3 && ks.gameAct==3 && 
				mo.isQuestWindowOpen()==false ) {
			
				if(mo.isQuestWindowOpen()) mo.closeQuestWindow();
				ks.gameAct+=1;
				mo.showQuestDialog();
			}
			else if( ks.gameScene==3 && ks.gameAct==4 && 
				mo.isQuestWindowOpen()==false ) {
				
				ks.gameAct++;
				watchMRs[2].enabled = true;
				playerIndicatorObjs[4].active = true;
			}
			else if( ks.gameScene==3 && ks.gameAct==5 && 
					watchObjs[5] == null && 
					playerIndicatorObjs[4].active == true &&
					firstWinnerPaid==false) {

				// This branch needs arrow 4 to be active and turns it off, so the arrow swap
				// happens only once.
				playerIndicatorObjs[4].active = false;
				playerIndicatorObjs[5].active = true;
			}
			else if( ks.gameScene==3 && ks.gameAct==5 && 
					watchMRs[2].enabled==false && 
					firstWinnerPaid==false) {
				if(mo.isQuestWindowOpen()) mo.closeQuestWindow();
				mo.showQuestDialog();
				playerIndicatorObjs[5].active = false;
				// The flag moves act 5 on to its last branch, which waits for this dialog to
				// close.
				firstWinnerPaid = true;
			}
			else if( firstWinnerPaid && 
					ks.gameScene==3 && ks.gameAct==5 && 
					mo.isQuestWindowOpen()==false ) {

					if(mo.isQuestWindowOpen()) mo.closeQuestWindow();
					ks.gameAct++;
					mo.showQuestDialog();
					playerIndicatorObjs[6].active = true;
			}
			else if( ks.gameScene==3 && ks.gameAct==6 && 
					mo.isQuestWindowOpen()==false ) {
					// ending to quest
					break;
			}
		}
	}
}
