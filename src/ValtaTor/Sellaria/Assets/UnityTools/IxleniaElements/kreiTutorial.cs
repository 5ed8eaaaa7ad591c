using UnityEngine;
using System.Collections;

//
// This MonoBehaviour class controls the intro scenes for the Kreizel Tutorial level
//

public partial class kreiTutorial : MonoBehaviour {
	
		public Texture2D reTry;
		private bool showReTry;
	
		public Texture2D loadingPic;
		public Texture2D mainPagePic;
		public Texture2D blk;
		private Rect bgRect;
	
		public Texture2D buttons;
		private Vector2 buttonPos;
		private Vector2 buttonDim;
		private float BPicsSize;
		private float BPicsWSize;
		private float lastBPicsTime;
	
		private bool isLoading = true;
		private bool mainScreenInited;
		public GameObject levelMusic;
	
		public Texture2D[] tutorialPics;
		public Texture2D[] tutorialPicsB;
		private int lastTutorialPicsPos;	
		private int tutorialPicsPos;
		private bool showTutorialPic;
	
		public Texture2D smilie;
		private bool[] smilieComplete = new bool[2];
	
		public Texture2D[] fullScreenTutorialPics;
		private int fullScrStart;
		private bool showFullScreenTut;
		private int fullScrPos;
		private Vector2 fullScrButtonPos;
		private float fullScreenButtonTimer;
	
		public GameObject henchie;
		public GameObject mobs;
	
		private IxleniaAttack ka;
		private IxleniaControls kc;
	
		public GameObject sparks;
		public GameObject kreiDest;
		public GameObject summonBones;
		public GameObject summonFire;
		public GameObject[] themBones;
		public GameObject[] skeletons;
		public GameObject[] skeletonFires;
		public GameObject foodPuff;
		public GameObject[] snds;
		public GameObject ring;
		public slots Slots;
		
		public GameObject[] endSceneDests;
		
		public GameObject krei;
		public GameObject blazie;
		public GameObject cleria;
		public GameObject ogre;
		public GameObject dorbera;
		public GameObject teella;
		public GameObject ivy;
		public GameObject talehma;
		public GameObject drake;
		
		// KWASAni lists
		private KWASAni oani;
		private KWASAni kani;
		private KWASAni krani;
		private KWASAni tani;
		private KWASAni iani;
		private KWASAni cani;
		private KWASAni dani;
		private KWASAni bani;
		
		public GameObject mainCamera;
		private IxleniaCamera kcam;
	
		private IxleniaSelect ks;
		private MouseOver3D mo;
	
		public GameObject[] teellaDests;
	
		private AIIxleniaShade[] ais;
		private float smilieTimer;
		
		private bool endSceneInProgress;
	
		public GameObject groupDest;
	
		private spells Spells;
		
		private bool done;
		
		private int currentCam;
		private string cameraName;
		private bool InSlideAttack;
		private float slideMeshTimer;
		
		private IEnumerator doRetry() {
			showReTry = true;
			float timeOut = Time.time + 3;
			
			while (!showFullScreenTut && timeOut > Time.time) {
				yield return new WaitForSeconds(0.1f);
			}
			
			showReTry = false;
		}
		
		void OnGUI() {
			if(showReTry) {
				Rect rect = new Rect(Screen.width * .5f - reTry.width * .5f, Screen.height * .5f - reTry.height * .5f, reTry.width, reTry.height);
				GUI.DrawTexture(rect, reTry);
			}
			DrawLoadingScreen();
			drawFullScreenPic();
			
			if(!isLoading && showTutorialPic) {
				if(lastTutorialPicsPos != tutorialPicsPos) {
					Rect rect = new Rect((Screen.width * 0.5f - tutorialPicsB[tutorialPicsPos].width * 0.5f) * BPicsWSize, 
							 			 Screen.height * 0.5f - tutorialPicsB[tutorialPicsPos].height * 0.5f + (1.0f - BPicsSize) * Screen.height, 
						   				 tutorialPicsB[tutorialPicsPos].width * BPicsSize, 
							  			 tutorialPicsB[tutorialPicsPos].height * BPicsSize);
					GUI.DrawTexture(rect, tutorialPicsB[tutorialPicsPos], ScaleMode.StretchToFill);
					
					if(lastBPicsTime == 0.0f) {
						lastBPicsTime = Time.time + 1.5f;
					}
					
					if(lastBPicsTime < Time.time) {
						lastBPicsTime = Time.time + 0.05f;
						BPicsSize -= 0.04f;
						BPicsWSize -= 0.08f;
						
						if(BPicsWSize <= 0) {
							lastTutorialPicsPos = tutorialPicsPos;
							BPicsWSize = 1.0f;
							BPicsSize = 1.0f;
							lastBPicsTime = 0.0f;
						}
					}
				}
				else {
					Rect tutPicRect = new Rect(0, Screen.height - (tutorialPics[tutorialPicsPos].height + 64), tutorialPics[tutorialPicsPos].width, tutorialPics[tutorialPicsPos].height);
					GUI.DrawTexture(tutPicRect, tutorialPics[tutorialPicsPos]);
				}
				
				if(smilieComplete[0]) {
					Rect smilieRect = new Rect(15, Screen.height - (tutorialPics[tutorialPicsPos].height + 47), smilie.width, smilie.height);
					GUI.DrawTexture(smilieRect, smilie);
				}
				if(smilieComplete[1]) {
					Rect smilieRect = new Rect(15, Screen.height - (tutorialPics[tutorialPicsPos].height + 10), smilie.width, smilie.height);
					GUI.DrawTexture(smilieRect, smilie);
				}
			}
		}
		
		IEnumerator noIsLoading() {
			if(!levelMusic.active) {
				levelMusic.active = true;
			}
			
			yield return new WaitForSeconds(1);
			isLoading = false;
		}
		
		void DrawLoadingScreen() {
			if(!isLoading) {
				return;
			}
			
			initMainScreen();
			
			Vector3 Temp = Input.mousePosition;
			Temp.y = Screen.height - Temp.y;
			
			
			Rect MaxMenu = new Rect(0f, 0f, Screen.width, Screen.height);
			GUI.DrawTexture(MaxMenu, blk, ScaleMode.StretchToFill);
			
			Texture2D usePic = mainPagePic;
			if(tutorialPicsPos > 1) {
				usePic = loadingPic;
			}
			
			
			//
			//	Draw background ( title or loading screen );
			//
			GUI.DrawTexture(bgRect, usePic, ScaleMode.StretchToFill);
			
			Rect MKLogo = new Rect(buttonPos.x, buttonPos.y, buttonDim.x, buttonDim.y);
			if (mo.isMouseOverButton(Temp, MKLogo, null)) {
				GUI.DrawTexture(MKLogo, buttons, ScaleMode.StretchToFill);
				if (IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.actionButton)) {
					StartCoroutine(noIsLoading());
					fullScreenButtonTimer = Time.time + 1;
				}
			}
			
				
			mo.handleMouse();
		}
		
		void setSmilieComplete(int id) {
			if(id < 2) {
				if(!smilieComplete[id]) {
					smilieComplete[id] = true;
					ks.gameObject.audio.Stop();
					ks.gameObject.audio.Play();
				}
			}
		}
		
		void nextTutorial() {
			if(showFullScreenTut) {
				return;
			}
			
			showFullScreenTut = true;
			showTutorialPic = false;
			tutorialPicsPos++;
			smilieComplete[1] = false;
			smilieComplete[0] = false;
						
			IxleniaInput.input.setMouseLocked(false);
			mo.showMouse(true);
		}
	
		void drawFullScreenPic() {
			if(showFullScreenTut) {
				Vector3 Temp = Input.mousePosition;
				Temp.y = Screen.height - Temp.y;
			
				mo.setNoDraw(true);
				ks.noShowAIGui = true;
			
				Rect MaxMenu = new Rect(0f, 0f, Screen.width, Screen.height);
				GUI.DrawTexture(MaxMenu, blk, ScaleMode.StretchToFill);
	
				GUI.DrawTexture(bgRect, fullScreenTutorialPics[fullScrPos], ScaleMode.StretchToFill);
				
				Rect nextPicButton = new Rect(fullScrButtonPos.x, fullScrButtonPos.y, buttonDim.x, buttonDim.y);
				if (mo.isMouseOverButton(Temp, nextPicButton, null)) {
					GUI.DrawTexture(nextPicButton, buttons, ScaleMode.StretchToFill);
					if (fullScreenButtonTimer < Time.time && IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.actionButton)) {
						fullScreenButtonTimer = Time.time + 1;
						fullScrPos++;
						
						if(fullScrPos >= (fullScrStart + 2)) {
							showFullScreenTut = false;
							showTutorialPic = true;
							smilieComplete[1] = false;
							smilieComplete[0] = false;
							fullScrStart += 2;
							mo.setNoDraw(false);
							ks.noShowAIGui = false;
						}
					}
				}
			
				IxleniaInput.input.setMouseLocked(false);
				mo.showMouse(true);
				mo.handleMouse();
				
			}
		}
	
		// Use this for initialization
		void Start () {
			ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
			mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
			mo.setNoDraw(true);
		
			kcam = (IxleniaCamera)mainCamera.GetComponent(typeof(IxleniaCamera));
			kcam.setNoUpdate(true);
	  
			switchCamera();
		
			ks.noShowAIGui = false;
			
			oani = (KWASAni)ogre.GetComponent(typeof(KWASAni));
			oani.setAnimation(0, true);
			
			kani = (KWASAni)dorbera.GetComponent(typeof(KWASAni));
			kani.setAnimation(0, true);
			
			krani = (KWASAni)krei.GetComponent(typeof(KWASAni));
			krani.setAnimation(0, true);
			
			bani = (KWASAni)blazie.GetComponent(typeof(KWASAni));
			bani.setAnimation(0, true);
			
			tani = (KWASAni)teella.GetComponent(typeof(KWASAni));
			tani.setAnimation(0, true);
			
			iani = (KWASAni)ivy.GetComponent(typeof(KWASAni));
			iani.setAnimation(0, true);
			
			dani = (KWASAni)drake.GetComponent(typeof(KWASAni));
			dani.setAnimation(0, true);
			
			cani = (KWASAni)cleria.GetComponent(typeof(KWASAni));
			cani.setAnimation(0, true);
			
			StartCoroutine(copyTextures());
			
			StartCoroutine(playScene());
		}
		
		void LateUpdate() {
			if(krei.active) {
				if(currentCam == 1 || currentCam == 4 || currentCam == 7 || currentCam == 9 || currentCam == 13) {
					GameObject cam = GameObject.Find(cameraName);
					mainCamera.transform.position = cam.transform.position;
					mainCamera.transform.rotation = cam.transform.rotation;
				}
				doSlideMesh(krei);
			}
		}
		
		void FixedUpdate() {
			if(showFullScreenTut) {
				return;
			}
			
			if(ring.active) {
				if((ks.getCurrentIxlenia().transform.position - ring.transform.position).magnitude > 3f) {
					ks.getCurrentIxlenia().transform.position = ring.transform.position;
					StartCoroutine(doRetry());
				}
				
				if(tutorialPicsPos == 0) {
					if(kc.IsWeaponMounted() && ka.getStrike() > 0) {
						bool damaged = false;
						for(int i = 0; i < ais.Length; i++) {
							if(ais[i].isDamaged()) {
								damaged = true;
								break;
							}
						}
						
						if(!smilieComplete[0] && damaged) {
							setSmilieComplete(0);
						}
						if(!smilieComplete[1] && damaged && Slots.isTimerOn(slots.KE_ITEMS.DMG)) {
							setSmilieComplete(1);
						}
					}
					
					if(smilieComplete[0] && smilieComplete[1]) {
						if(smilieTimer == 0) {
							smilieTimer = Time.time + 2;
						}
						else if(smilieTimer < Time.time) {
							smilieTimer = 0;
							nextTutorial();
						}
					}
				}
				else if(tutorialPicsPos == 1) {
					if(!smilieComplete[0] && mo.isShowLifePopup()) {
						setSmilieComplete(0);
					}
					if(!smilieComplete[1]) {
						string iconName = Spells.getIconName();
						if(iconName.Length > 0 && iconName.Equals("sonicblastF")) {
							setSmilieComplete(1);
						}
					}
					
					if(smilieComplete[0] && smilieComplete[1]) {
						if(smilieTimer == 0) {
							smilieTimer = Time.time + 4;
						}
						else if(smilieTimer < Time.time) {
							smilieTimer = 0;
							nextTutorial();
						}
					}
				}
				else if(tutorialPicsPos == 2) {
					if(!smilieComplete[1] && mo.isShowLifePopup() && Slots.isTimerOn(slots.KE_ITEMS.MANA)) {
						setSmilieComplete(1);
					}
					if(!smilieComplete[0] && Slots.isTimerOn(slots.KE_ITEMS.MANA)) {
						setSmilieComplete(0);
					}
					
					if(smilieComplete[0] && smilieComplete[1]) {
						if(smilieTimer == 0) {
							smilieTimer = Time.time + 2;
						}
						else if(smilieTimer < Time.time) {
							smilieTimer = 0;
							nextTutorial();
						}
					}
				}
				else if(tutorialPicsPos == 3) {
					if(!smilieComplete[0] && Slots.isTimerOn(slots.KE_ITEMS.MANA)) {
						setSmilieComplete(0);
					}
					if(!smilieComplete[1]) {
						string iconName = Spells.getIconName();
						if(Slots.isTimerOn(slots.KE_ITEMS.MANA) && iconName.Length > 0 && iconName.Equals("sonicblastF")) {
							setSmilieComplete(1);
						}
					}
					
					if(smilieComplete[0] && smilieComplete[1]) {
						if(smilieTimer == 0) {
							smilieTimer = Time.time + 4;
						}
						else if(smilieTimer < Time.time) {
							smilieTimer = 0;
							tutorialPicsPos++;
							smilieComplete[1] = false;
							smilieComplete[0] = false;
							mobs.SetActiveRecursively(true);
							
							for(int i = 0; i < ais.Length; i++) {
								ais[i].dontAttack = false;
								ais[i].setAttackedBy(ks.getCurrentIxlenia());
							}
							
							ring.active = false;
							ks.henchMan = henchie;
						}
					}
				}
				
				for(int i = 0; i < ais.Length; i++) {
					ais[i].setFullHealth();
				}
			}
			else if(tutorialPicsPos > 3) {
				bool allDead = true;
				for(int i = 0; i < ais.Length; i++) {
					if(ais[i] != null && !ais[i].IsDead()) {
						allDead = false;
					}
				}
				
				if(allDead && mobs == null) {
					setSmilieComplete(0);
					if(!endSceneInProgress) {
						StartCoroutine(playEndScene());
					}
				}
			}
		}
	
		IEnumerator playEndScene() {
			endSceneInProgress = true;
			currentCam = 13;
			switchCamera();
			mo.setNoDraw(true);
			kcam.setNoUpdate(true);
			
			ks.noShowAIGui = true;
			mo.showMouse(false);
			
			teella.SetActiveRecursively(true);
			dorbera.SetActiveRecursively(true);
			endSceneDests[3].SetActiveRecursively(true);
			tani.setAnimation(0, true);
			kani.setAnimation(1, true);
			yield return new WaitForSeconds(2);
			
			setSmilieComplete(1);
			dorbera.transform.position = endSceneDests[1].transform.position;
			dorbera.transform.rotation = endSceneDests[1].transform.rotation;
			
			teella.transform.position = endSceneDests[2].transform.position;
			teella.transform.rotation = endSceneDests[2].transform.rotation;
			float intp = 0;
			float intp2 = 0;
			while(intp2 <= 1) {
				if(intp <= 1) {
					teella.transform.position = Vector3.Lerp(endSceneDests[2].transform.position, endSceneDests[3].transform.position, intp);
				}
				else if(teella.active) {
					teella.SetActiveRecursively(false);
				}
				dorbera.transform.position = Vector3.Lerp(endSceneDests[1].transform.position, endSceneDests[3].transform.position, intp2);
				
				yield return new WaitForSeconds(0.01f);
				intp += 0.03f;
				intp2 += 0.02f;  
				
				if(intp > 0.7f && currentCam == 14) {
					switchCamera();
				}
			}
			dorbera.SetActiveRecursively(false);
			teella.SetActiveRecursively(false);
			
			ogre.SetActiveRecursively(true);
			oani.setAnimation(1, true);
			
			cleria.SetActiveRecursively(true);
			cani.setAnimation(10, true);
			
			krei.SetActiveRecursively(true);
			krani.setAnimation(10, true);
			
			ivy.SetActiveRecursively(true);
			iani.setAnimation(1, true);
			
			talehma.SetActiveRecursively(true);
			
			drake.SetActiveRecursively(true);
			dani.setAnimation(1, true);
			
			blazie.SetActiveRecursively(true);
			bani.setAnimation(1, true);
			
			Vector3[] currPos = new Vector3[7];
			currPos[0] = endSceneDests[2].transform.position;
			currPos[1] = endSceneDests[2].transform.position - endSceneDests[2].transform.right;
			currPos[2] = endSceneDests[2].transform.position + endSceneDests[2].transform.right;
			currPos[3] = endSceneDests[2].transform.position + endSceneDests[2].transform.right - endSceneDests[2].transform.forward;
			currPos[4] = endSceneDests[2].transform.position - endSceneDests[2].transform.right - endSceneDests[2].transform.forward;
			currPos[5] = endSceneDests[2].transform.position - endSceneDests[2].transform.forward;
			currPos[6] = endSceneDests[2].transform.position - endSceneDests[2].transform.forward * 2.0f;
			
			GameObject[] people = new GameObject[7];
			people[0] = ogre;
			people[1] = cleria;
			people[2] = krei;
			people[3] = ivy;
			people[4] = talehma;
			people[5] = drake;
			people[6] = blazie;
			
			float[] progress = new float[7];
			intp = 0;
			while(intp <= 1) {
				int numDone = 0;
				for(int i = 0; i < progress.Length; i++) {
					if(people[i].active == false) {
						numDone++;
						continue;
					}
					people[i].transform.position = Vector3.Lerp(currPos[i], endSceneDests[3].transform.position, progress[i]);
					RotateTowardsTarget(people[i], endSceneDests[3].transform.position);
					progress[i] += 0.005f * (i + 1) + 0.01f;
					if(progress[i] >= 1) {
						people[i].SetActiveRecursively(false);
					}
				}
				
				yield return new WaitForSeconds(0.01f);
				
				if(numDone == progress.Length) {
					break;
				}
			}
			
			isLoading = true;
			
			yield return new WaitForSeconds(1);
			
			ks.LoadLevel("cathedral_LOD", loadingPic);
		}
		
		IEnumerator playScene() {
			while(!done) {
				yield return new WaitForSeconds(0.1f);
			}
			
			AudioListener al;
			al = (AudioListener)mainCamera.GetComponent(typeof(AudioListener));
			al.enabled = true;
			
			al = (AudioListener)ks.getCurrentIxlenia().GetComponent(typeof(AudioListener));
			al.enabled = false;
			
			yield return new WaitForSeconds(1);
			
			
			ogre.SetActiveRecursively(false);
			cleria.SetActiveRecursively(false);
			dorbera.SetActiveRecursively(false);
			blazie.SetActiveRecursively(false);
			ivy.SetActiveRecursively(false);
			talehma.SetActiveRecursively(false);
			drake.SetActiveRecursively(false);
			teella.SetActiveRecursively(false);
			
			for(int i = 0; i < skeletons.Length; i++) {
				skeletons[i].SetActiveRecursively(false);
			}
			
			while(isLoading) {
				yield return new WaitForSeconds(0.01f);
			}
			
			mo.showMouse(false);
			
			GameObject follow = GameObject.Find(cameraName);
			FollowSpline fs = (FollowSpline)follow.GetComponent(typeof(FollowSpline));
			
			yield return new WaitForSeconds(1.5f);
			
			teella.SetActiveRecursively(true);
			
			summonBones.SetActiveRecursively(false);
			summonFire.SetActiveRecursively(false);
			
			float moveProg = 0;
			Vector3 startPos = teella.transform.position;
			Vector3 dest = teellaDests[0].transform.position;
			teella.transform.LookAt(dest);
			while(moveProg <= 1.0f) {
				teella.transform.position = Vector3.Lerp(startPos, dest, moveProg);
				
				yield return new WaitForSeconds(0.01f);
				moveProg += 0.05f;
				
				if(moveProg >= 0.5f) {
					if(!fs.enabled) {
						fs.enabled = true;
					}
				}
			}
			tani.setAnimation(1, true);
			yield return new WaitForSeconds(1);
			
			switchCamera();
			
			teella.transform.LookAt(krei.transform.position);
			krani.setAnimation(1, true);
			
			yield return new WaitForSeconds(0.25f);
			
			foodPuff.active = true;
			
			yield return new WaitForSeconds(1.5f);
			
			switchCamera();
			krei.transform.position = kreiDest.transform.position;
			krei.transform.LookAt(teella.transform.position);
			tani.setAnimation(2, true);
			krani.setAnimation(1, true);
			
			yield return new WaitForSeconds(2.5f);
			
			
			switchCamera();
			follow = GameObject.Find(cameraName);
			fs = (FollowSpline)follow.GetComponent(typeof(FollowSpline));
			moveProg = 0;
			startPos = krei.transform.position;
			dest = teella.transform.position + (teella.transform.forward * 1.25f);
			bool tani3Played = false;
			InSlideAttack = true;
			krani.setAnimation(2, false);
			krani.forceAni();
			krani.setFrame(48);
			while(moveProg <= 1.0f) {
				krei.transform.position = Vector3.Lerp(startPos, dest, moveProg);
				
				yield return new WaitForSeconds(0.01f);
				moveProg += 0.1f;
				
				if(moveProg > 0.5f && !tani3Played) {
					krani.setAnimation(3, false);
					krani.playAnimationForward(true);
					krani.setFrame(0);
					tani3Played = true;
				}
				
				if(moveProg > 0.35f && !fs.enabled) {
					fs.enabled = true;
				}
				if(moveProg > 0.05f && !snds[0].active) {
					snds[0].active = true;
				}
				if(moveProg > 0.85f && tani.getAniIdx() == 2) {
					tani.setAnimation(3, true);
					tani.setFrame(0);
					tani.playAnimationForward(false);
				}
			}
			switchCamera();
			
			Time.timeScale = 0.1f;
			yield return new WaitForSeconds(0.35f);
			snds[2].active = true;
			InSlideAttack = false;
			
			yield return new WaitForSeconds(0.1f);
			Time.timeScale = 0.25f;
			
			yield return new WaitForSeconds(0.1f);
			tani.setAnimation(2, true);
			tani.playAnimationForward(true);
			
			krani.setAnimation(4, false);
			krani.playAnimationForward(false);
			krani.setFrame(0);
			
			switchCamera();
			
			yield return new WaitForSeconds(0.25f);
			tani.setAnimation(4, true);
			tani.setFrame(0);
			tani.playAnimationForward(true);
			while(tani.getCurrentFrame() < tani.getEndFrame() - 1) {
				if(tani.getCurrentFrame() > 30 && !snds[3].active) {
					snds[3].active = true;
				}
				yield return new WaitForSeconds(0.01f);
			}
			StartCoroutine(kreiDodge());
			tani.setAnimation(5, false);
			tani.setFrame(0);
			Time.timeScale = 0.45f;
			while(krani.getCurrentFrame() > 7) {
				yield return new WaitForSeconds(0.01f);
			}
			krani.setAnimation(5, true);
			krani.playAnimationForward(true);
			krani.setFrame(0);
			snds[4].active = true;
			while(krani.getCurrentFrame() < 20) {
				yield return new WaitForSeconds(0.01f);
			}
			snds[5].active = true;
			tani.setAnimation(6, false);
			tani.setFrame(0);
			while(krani.getCurrentFrame() < (krani.getEndFrame() - 12)) {
				yield return new WaitForSeconds(0.01f);
			}
			switchCamera();
			Time.timeScale = 1;
			
			sparks.SetActiveRecursively(true);
			snds[1].active = true;
			
			yield return new WaitForSeconds(0.35f);
			sparks.SetActiveRecursively(false);
			krani.setAnimation(8, false);
			
			yield return new WaitForSeconds(0.5f);
			StartCoroutine(kreiCharge());
			follow = GameObject.Find(cameraName);
			fs = (FollowSpline)follow.GetComponent(typeof(FollowSpline));
			if(fs) {
				fs.enabled = true;
			}
			krani.setAnimation(6, true);
			krani.setFrame(0);
			snds[6].active = true;
			yield return new WaitForSeconds(0.4f);
			tani.setAnimation(7, true);
			tani.setFrame(0);
			tani.playAnimationForward(false);
			StartCoroutine(teellaKnockBack());
			snds[7].active = true;
			snds[8].active = true;
			yield return new WaitForSeconds(0.35f);
			snds[9].active = true;
			switchCamera();
			teella.transform.LookAt(krei.transform.position);
		}
	
		IEnumerator playEntrace() {
			Vector3[] currPos = new Vector3[6];
			currPos[0] = dorbera.transform.position;
			currPos[4] = ivy.transform.position;
			currPos[2] = ogre.transform.position;
			currPos[3] = talehma.transform.position;
			currPos[1] = cleria.transform.position;
			currPos[5] = drake.transform.position;
			
			
			Vector3[] endPos = new Vector3[6];
			endPos[0] = groupDest.transform.position + groupDest.transform.forward * 3.5f;
			endPos[4] = groupDest.transform.position + groupDest.transform.forward * 2 + groupDest.transform.right * 4;
			endPos[2] = groupDest.transform.position + groupDest.transform.forward * 1 + groupDest.transform.right * 2.8f;
			endPos[3] = groupDest.transform.position + groupDest.transform.forward * 2 - groupDest.transform.right * 2;
			endPos[1] = groupDest.transform.position + groupDest.transform.forward * 2.5f + groupDest.transform.right * 3;
			endPos[5] = groupDest.transform.position + groupDest.transform.forward * 2 - groupDest.transform.right * 0.1f;
			
			yield return new WaitForSeconds(1.1f);
			
			float[] progress = new float[6];
			for(int i = 0; i < progress.Length; i++) {
				progress[i] = 0;
			}
			
			float speed = 0.05f;
			
			int finish = 0;
			while(progress[progress.Length - 1] <= 1) {
				for(int i = 0; i < progress.Length; i++) {
					if(progress[i] > 1) {
						continue;
					}
					
					switch(i) {
						case 0:
							if(kani.getAniIdx() == 0) {
								kani.setAnimation(1, true);
								dorbera.SetActiveRecursively(true);
							}
							dorbera.transform.position = Vector3.Lerp(currPos[i], endPos[i], progress[i]);
							progress[i] += speed;
							if(progress[i] >= 1) {
								kani.setAnimation(0, true);
							}
							break;
						case 1:
							if(cani.getAniIdx() == 0) {
								cani.setAnimation(9, true);
								cleria.SetActiveRecursively(true);
							}
							cleria.transform.position = Vector3.Lerp(currPos[i], endPos[i], progress[i]);
							progress[i] += speed;
							if(progress[i] >= 1) {
								cani.setAnimation(0, true);
							}
							break;
						case 2:
							if(oani.getAniIdx() == 0) {
								oani.setAnimation(1, true);
								ogre.SetActiveRecursively(true);
							}
							ogre.transform.position = Vector3.Lerp(currPos[i], endPos[i], progress[i]);
							progress[i] += speed;
							if(progress[i] >= 1) {
								oani.setAnimation(0, true);
							}
							break;
						case 3:
							if(!talehma.active) {
								talehma.SetActiveRecursively(true);
							}
							talehma.transform.position = Vector3.Lerp(currPos[i], endPos[i], progress[i]);
							progress[i] += speed;
							break;
						case 4:
							if(iani.getAniIdx() == 0) {
								iani.setAnimation(1, true);
								ivy.SetActiveRecursively(true);
							}
							ivy.transform.position = Vector3.Lerp(currPos[i], endPos[i], progress[i]);
							progress[i] += speed;
							if(progress[i] >= 1) {
								iani.setAnimation(0, true);
							}
							break;
						case 5:
							if(dani.getAniIdx() == 0) {
								dani.setAnimation(1, true);
								drake.SetActiveRecursively(true);
							}
							drake.transform.position = Vector3.Lerp(currPos[i], endPos[i], progress[i]);
							progress[i] += speed;
							if(progress[i] >= 1) {
								dani.setAnimation(0, true);
							}
							break;
					}
					
					finish++;
					
					if(finish < progress.Length) {
						break;
					}
				}
				
				yield return new WaitForSeconds(0.01f);
			}
			
			teella.transform.position = teellaDests[1].transform.position;
			teella.transform.rotation = teellaDests[1].transform.rotation;
			
			tani.setAnimation(9, true);
			
			yield return new WaitForSeconds(1);
			
			GameObject follow = GameObject.Find(cameraName);
			
			FollowSpline fs = (FollowSpline)follow.GetComponent(typeof(FollowSpline));
			if(fs) {
				fs.enabled = true;
			}
			
			yield return new WaitForSeconds(1.5f);
			switchCamera();
			yield return new WaitForSeconds(1.0f);
			switchCamera();
			summonBones.SetActiveRecursively(true);
			summonFire.SetActiveRecursively(false);
			
			yield return new WaitForSeconds(1);
			tani.setAnimation(10, true);
			tani.playAnimationForward(true);
			
			yield return new WaitForSeconds(1);
			summonFire.SetActiveRecursively(true);
			snds[10].active = true;
			
			yield return new WaitForSeconds(1.5f);
			switchCamera();
			yield return new WaitForSeconds(1.0f);
			tani.setAnimation(11, true);
			tani.setFrame(0);
			
			yield return new WaitForSeconds(0.6f);
			while(tani.getCurrentFrame() < tani.getEndFrame() - 1) {
				if(tani.getCurrentFrame() > 40 && !snds[11].active) {
					snds[11].active = true;
				}
				yield return new WaitForSeconds(0.01f);
			}
			switchCamera();
			follow = GameObject.Find(cameraName);

			fs = (FollowSpline)follow.GetComponent(typeof(FollowSpline));
			if(fs) {
				fs.enabled = true;
			}
			StartCoroutine(throwBones());
		}
		
		IEnumerator throwBones() {
			float progress = 0.0f;
			
			Vector3[] startPos = new Vector3[themBones.Length];
			Vector3[] endPos = new Vector3[themBones.Length];
			for(int i = 0; i < themBones.Length; i++) {
				themBones[i].transform.parent = null;
				RotateObject ro = (RotateObject)themBones[i].GetComponent(typeof(RotateObject));
				ro.enabled = true;
				startPos[i] = themBones[i].transform.position;
				endPos[i] = skeletons[i].transform.position;
				GameObject SF = (GameObject)Instantiate(summonFire);
				SF.transform.parent = themBones[i].transform;
				SF.transform.localPosition = Vector3.zero;
			}
			
			summonBones.SetActiveRecursively(false);
			
			InSlideAttack = true;
			float lastTime = Time.time + 0.2f;
			snds[12].active = true;
			
			while(progress <= 1) {
				for(int i = 0; i < themBones.Length; i++) {
					themBones[i].transform.position = Vector3.Lerp(startPos[i], endPos[i], progress);
					slideMeshTimer = 0;
					if(lastTime < Time.time) {
						doSlideMesh(themBones[i], 3f - progress);
					}
				}
				
				yield return new WaitForSeconds(0.01f);
				progress += 0.02f;
			}
			
			InSlideAttack = false;
			
			for(int i = 0; i < skeletons.Length; i++) {
				skeletonFires[i].SetActiveRecursively(true);
			}
			
			snds[13].active = true;
			snds[14].active = true;
			snds[15].active = true;
			snds[16].active = true;
			
			kani.setAnimation(2, true);
			cani.setAnimation(2, true);
			dani.setAnimation(2, true);
			iani.setAnimation(2, true);
			oani.setAnimation(2, true);
			krani.setAnimation(9, true);
			
			yield return new WaitForSeconds(0.5f);
			snds[17].active = true;
			yield return new WaitForSeconds(1.5f);
			
			ais = new AIIxleniaShade[skeletons.Length];
			for(int i = 0; i < skeletons.Length; i++) {
				skeletons[i].SetActiveRecursively(true);
				ais[i] = (AIIxleniaShade)skeletons[i].GetComponent(typeof(AIIxleniaShade));
				skeletons[i].transform.LookAt(krei.transform.position);
				
				themBones[i].SetActiveRecursively(false);
			}
			
			
			GameObject follow = GameObject.Find(cameraName);
			FollowSpline fs = (FollowSpline)follow.GetComponent(typeof(FollowSpline));
			if(fs) {
				fs.stopIDX = 5;
				fs.Tightness = 0.01f;
			}
			
			while(!fs.isAtStop()) {
				yield return new WaitForSeconds(0.01f);
			}
			
			yield return new WaitForSeconds(1.5f);
			showFullScreenTut = true;
			
			yield return new WaitForSeconds(0.5f);
			ogre.SetActiveRecursively(false);
			cleria.SetActiveRecursively(false);
			dorbera.SetActiveRecursively(false);
			ivy.SetActiveRecursively(false);
			talehma.SetActiveRecursively(false);
			drake.SetActiveRecursively(false);
			teella.SetActiveRecursively(false);
			
			ks.getCurrentIxlenia().transform.position = krei.transform.position;
			ks.getCurrentIxlenia().transform.rotation = krei.transform.rotation;
			krei.SetActiveRecursively(false);
			
			mo.setNoDraw(false);
			
			kcam.setNoUpdate(false);
			ks.noShowAIGui = false;
			mo.showMouse(true);
			
			ring.active = true;
			
			yield return new WaitForSeconds(1.5f);
			snds[17].active = false;
			
		}
		IEnumerator kreiDodge() {
			float progress = 0.0f;
			
			Vector3 startPos = krei.transform.position;
			Vector3 dest = krei.transform.position - (krei.transform.forward * 1.25f);
			while(progress <= 1) {
				krei.transform.position = Vector3.Lerp(startPos, dest, progress);
				
				yield return new WaitForSeconds(0.01f);
				progress += 0.1f;
			}
		}
		IEnumerator kreiCharge() {
			float progress = 0.0f;
			
			Vector3 startPos = krei.transform.position;
			Vector3 dest = krei.transform.position + (krei.transform.forward * 1.25f);
			while(progress <= 1) {
				krei.transform.position = Vector3.Lerp(startPos, dest, progress);
				
				yield return new WaitForSeconds(0.01f);
				progress += 0.1f;
			}
		}
		
		IEnumerator teellaKnockBack() {
			float progress = 0.0f;
			
			Vector3 startPos = teella.transform.position;
			Vector3 dest = teella.transform.position + (teella.transform.right * 6) - (teella.transform.forward * 2.75f);
			while(progress <= 1) {
				RotateTowardsTarget(teella, krei.transform.position);
				teella.transform.position = Vector3.Lerp(startPos, dest, progress);
				
				yield return new WaitForSeconds(0.01f);
				if(progress > 0.75f) {
					progress += 0.02f;
				}
				else {
					progress += 0.045f;
				}
			}
			
			while(tani.getCurrentFrame() != 0) {
				yield return new WaitForSeconds(0.01f);
			}
			
			tani.setAnimation(8, true);
			tani.playAnimationForward(true);
			krei.transform.LookAt(teella.transform.position);
			krani.setAnimation(7, true);
			krani.playAnimationForward(true);
			
			yield return new WaitForSeconds(2);
			switchCamera();
			StartCoroutine(playEntrace());
		}
	
		void switchCamera () {
			cameraName = "Camera" + currentCam; 
			
			GameObject newCam = GameObject.Find(cameraName);
			if(!newCam) {
				currentCam = 0;
				cameraName = "Camera" + currentCam; 
				newCam = GameObject.Find(cameraName);
			}
			
			if(newCam) {
				mainCamera.transform.position = newCam.transform.position;
				mainCamera.transform.rotation = newCam.transform.rotation;
				
				currentCam++;
			}
		}
	
		void RotateTowardsTarget(GameObject obj, Vector3 rotTargetPos) {
			Vector3 relativePoint = obj.transform.InverseTransformPoint(rotTargetPos);
			float angle = Mathf.Atan2(relativePoint.x, relativePoint.z) * Mathf.Rad2Deg;
			float delta = 800f * Time.deltaTime;
			float rot = Mathf.Clamp(angle, -delta, delta);
			
			obj.transform.Rotate(0, rot, 0);
		}
		
		IEnumerator copyTextures() {
			while(!ks.getCurrentIxlenia()) {
				yield return new WaitForSeconds(0.1f);
			}
			Spells = (spells)ks.getCurrentIxlenia().GetComponent(typeof(spells));
			ka = (IxleniaAttack)ks.getCurrentIxlenia().GetComponent(typeof(IxleniaAttack));
			kc = (IxleniaControls)ks.getCurrentIxlenia().GetComponent(typeof(IxleniaControls));
			
			GameObject myKrei = ks.getCurrentIxlenia();
			ColourEngine ce = (ColourEngine)myKrei.GetComponent(typeof(ColourEngine));
			while(ce.IsWorking() || !ce.HasRun()) {
				yield return new WaitForSeconds(0.1f);
			}
			
			MeshRenderer krei_r = (MeshRenderer)krei.GetComponentInChildren(typeof(MeshRenderer));
			krei_r.materials = myKrei.renderer.materials;
			
			MeshFilter myKreimf = (MeshFilter)myKrei.GetComponent(typeof(MeshFilter));
			MeshFilter kreimf = (MeshFilter)krei.GetComponentInChildren(typeof(MeshFilter));
			kreimf.mesh.subMeshCount = myKreimf.mesh.subMeshCount;
			for(int i = 0; i < myKreimf.mesh.subMeshCount; i++) {
				kreimf.mesh.SetTriangles(myKreimf.mesh.GetTriangles(i), i);
			}
			kreimf.mesh.uv = myKreimf.mesh.uv;
			
			done = true;
		}
		
		void doSlideMesh(GameObject go) {
			doSlideMesh(go, 1.0f);
		}
		
		void doSlideMesh(GameObject go, float scaleMulti) {
			if(!InSlideAttack) {
				return;
			}
			
			if(!mo) {
				mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
			}
			
			if(slideMeshTimer < Time.time) {
				slideMeshTimer = Time.time;
				MeshFilter mf = (MeshFilter)go.GetComponent(typeof(MeshFilter));
				Mesh mesh1 = new Mesh();
				mesh1.name = "_RemoveMe";
				mesh1.Clear();
				mesh1.vertices = mf.mesh.vertices;
				mesh1.normals = mf.mesh.normals;
				mesh1.uv = mf.mesh.uv;
				mesh1.triangles = mf.mesh.triangles;
				mesh1.subMeshCount = mf.mesh.subMeshCount;
				int i;
				for(i = 0; i < mesh1.subMeshCount; i++) {
					mesh1.SetTriangles(mf.mesh.GetTriangles(i), i);
				}
				mesh1.RecalculateBounds();
				
				GameObject GUIImage = new GameObject("_slideObj");
				GUIImage.layer = 10;
				GUIImage.transform.localScale = go.transform.localScale * scaleMulti;
				GUIImage.transform.localRotation = go.transform.rotation;
				GUIImage.transform.localPosition = go.transform.position;
				TimedDelete td = (TimedDelete)GUIImage.AddComponent(typeof(TimedDelete));
				td.timeOut = 0.6f;

				MeshRenderer imageRen = (MeshRenderer)GUIImage.AddComponent(typeof(MeshRenderer));
				MeshRenderer hitRen = (MeshRenderer)go.GetComponent(typeof(MeshRenderer));
				
				Material[] newMats = new Material[hitRen.materials.Length];
				Shader s = Shader.Find("Mouseover/Transparent/VertexLit");
				for(int k = 0; k < hitRen.materials.Length; k++) {
					newMats[k] = new Material(s);
					Color newCol = Color.gray;
					newCol.a *= 0.5f;
					newMats[k].SetColor("_IlluminCol", newCol); 
					newMats[k].SetColor("_Emission", newCol); 
					newMats[k].SetColor("_Color", newCol); 
					newMats[k].mainTexture = hitRen.materials[k].mainTexture;
				}
				imageRen.materials = newMats;
				
				mf = (MeshFilter)GUIImage.AddComponent(typeof(MeshFilter));
				mf.mesh = mesh1;
				
				td.setDestroyMesh(mesh1);
				
				TintTextureFader ttf = (TintTextureFader)GUIImage.AddComponent(typeof(TintTextureFader));
				ttf.delay = 0.1f;
				ttf.factor = 0.8f;
			}
		}
}
