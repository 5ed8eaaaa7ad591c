/*
 * Runs a quest-giver character. When doNPC runs, it hides the character's "talk" marker, records
 * entry -1 of set 0 as read in the shared IxleniaSelect state, activates the first tome object if
 * it is inactive, and raises displayQuest. While that flag is set, OnGUI asks MouseOver3D to draw
 * a window whose contents come from questWindow. That window shows the portrait, a message chosen
 * by the current language ID, and a confirm button that clears the flag. Start must have found
 * both scene components before doNPC or OnGUI use them, since neither call checks them for null.
 */
using UnityEngine;

public class blazieNPC : MonoBehaviour
{
	/// <summary>
	/// Optional. When assigned and inactive, doNPC activates it and all its children so the first
	/// tome appears.
	/// </summary>
	public GameObject firstTome;
	public Texture2D blaziePic;

	private IxleniaSelect ks;
	private MouseOver3D mo;

	/// <summary>
	/// Decides whether OnGUI draws the quest window. doNPC sets it; the button in questWindow
	/// clears it, and drawWindowEX assigns it each frame.
	/// </summary>
	private bool displayQuest;
	private Rect tWindowRect;
	private Rect blazieRect;

	private void Start() {
		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		// Centres a 512x340 window once, using the screen size at startup. On a 1024x768 screen it
		// starts at (256, 214). A later resolution change does not move it.
		tWindowRect = new Rect(Screen.width*0.5f-256, Screen.height*0.5f-170, 512, 340);
		// The portrait sits 22 pixels in from the window's top-left at the texture's own size, so
		// blaziePic must be assigned before Start runs.
		blazieRect = new Rect(22, 22, blaziePic.width, blaziePic.height);
	}

	private void doNPC() {
		// Looks for a direct child named "talk" and hides its mesh. blazieQuest turns the same
		// mesh back on while entry -1 is still unread.
		Transform talkGO = 	gameObject.transform.Find("talk");
		if(talkGO) {
			MeshRenderer mr = (MeshRenderer) talkGO.GetComponent(typeof(MeshRenderer));
			mr.enabled = false;
		}
		
		// blazieQuest polls this same entry to choose between showing the talk marker and
		// revealing collected tomes.
		ks.tomePageRead(0,-1);
		
		if(firstTome && !firstTome.active) {
			firstTome.SetActiveRecursively(true);
		}
		
		displayQuest = true;
		
	}

	private void OnGUI() {
		if(displayQuest) {
			// drawWindowEX must assign displayQuest through the out argument, so its result
			// decides whether the window is drawn on the next frame.
			mo.drawWindowEX(0,out displayQuest,tWindowRect,questWindow,null,true,false);
		}
	}
	
	/// <summary>
	/// Picks the quest text by the language ID from MouseOver3D. IDs 0 to 11 each have one
	/// translation; any other ID returns the empty string, leaving the label blank.
	/// </summary>
	string getBlazieMsg() {
		string blazieMsg = "";
		switch(mo.getCurLangID()) {
			case 0: // English
				blazieMsg = "There are 6 Tomes scattered throughout Kindarel. Find and collect all 6 and I will be yours to command in battle.\n\nTo get you started, there is one Tome behind me on the Beach. The 2nd you will find within the Cove. The 3rd is by Fivinus and Belladonna's homes here on the Beach. The 4th can be found in the Cathedral Tower. The 5th can by found beside Varmint's place and the last under Lord Kindarel's balcony.";
				break;
			case 1: // Simple Chinese
				blazieMsg = "有六大型书本驱散在Kindarel中。 发现并且收集全部六，并且我将是命令的你的在争斗。\n\n要让您开始，有在我之后的一大型书本海滩的。 第2您在小海湾之内将发现。 第3是由Fivinus和Belladonna' s在海滩回家这里。第4可以在大教堂塔找到。 第5由找到能在Varmint'旁边; s地方和在Kindarel'阁下之下的为时; s阳台。";
				break;
			case 2:  // dutch
				blazieMsg = "Er zijn zes Boekdelen die door Kindarel worden verspreid. Vind en verzamel alle zes en ik zal van u zijn in slag te bevelen.\n\nOm u begonnen te krijgen, is er één Boekdeel achter me op het Strand. De tweede zullen u binnen de Inham vinden. De derde zijn door Fivinus en Belladonna' s huizen hier op het Strand. De vierde kunnen in de Toren van de Kathedraal worden gevonden. De vijfde kunnen langs naast Varmint' vinden; s plaats en laatste onderLord Kindarel' s balkon.";
				break;
			case 3: //french
				blazieMsg = "Il y a six tomes dispersés dans tout Kindarel. Trouvez et rassemblez chacun des six et je serai à vous à commander dans la bataille.\n\nPour vous mettre en route, il y a un tome derrière moi sur la plage. Le 2ème vous trouverez dans la crique. Le 3ème est par Fivinus et Belladonna' ; s autoguide ici sur la plage. Le 4ème peut être trouvé dans la tour de cathédrale. Le 5ème peut par trouvé près de Varmint' ; endroit de s et le bout sous seigneur Kindarel' ; balcon de s.";
				break;
			case 4: //german
				blazieMsg = "Es gibt sechs Bänder, die während Kindarel zerstreut werden. Finden Sie und sammeln Sie alle sechs und ich bin Ihr, zum im Kampf zu befehlen.\n\nUm Sie zu erhalten begonnen, gibt es einen Band hinter mir auf dem Strand. Das 2. finden Sie innerhalb der Bucht. Das 3. ist durch Fivinus und Belladonna' s steuert hier auf dem Strand automatisch an. Das 4. kann im Kathedrale-Aufsatz gefunden werden. Das 5. kann, durch gefunden neben Varmint' s-Platz und das Letzte unter Lord Kindarel' s-Balkon.";
				break;
			case 5: //greek
				blazieMsg = "Υπάρχουν έξι τόμοι που διασκορπίζονται σε όλο Kindarel. Βρείτε και συλλέξτε και τα έξι και θα είμαι δικοί σας που διατάζουν στη μάχη.\n\nΓια να σας πάρει αρχισμένους, υπάρχει ένας τόμος πίσω από με στην παραλία. Ο 2$ος εσείς θα βρεί μέσα στον όρμο. Ο 3$ος είναι από Fivinus και Belladonna' σπίτια του s εδώ στην παραλία. Ο 4$ος μπορεί να βρεθεί στον πύργο καθεδρικών ναών. Ο 5$ος μπορεί κοντά να βρεί εκτός από Varmint' θέση και ο τελευταίος κατώτερος Λόρδος Kindarel' του s μπαλκόνι του s.";
				break;
			case 6: //italian
				blazieMsg = "Ci sono sei tomi sparsi durante Kindarel. Trovi e raccolga tutti e sei le e sarò il vostro da ordinare nella battaglia.\n\nPer ottenerlo iniziato, ci è un tomo dietro me sulla spiaggia. Il secondo troverete all'interno della baia. Il terzo è da Fivinus e da Belladonna' la s si dirige qui sulla spiaggia. Il quarto può essere trovato nella torretta della cattedrale. Il quinto può tramite trovato al lato di Varmint' posto di s e l'ultimo sotto il signore Kindarel' balcone di s.";
				break;
			case 7: //japanese
				blazieMsg = "Kindarel中分散する6巻がある。 6つをすべて見つけ、集めれば私は戦いで命じるあなたのである。\n\n始められて得るため、浜の私の後ろに1巻がある。 第2入江の内で見つける。 第3 FivinusおよびBelladonna'によって行う; sは浜でここに家へ帰る。 第4カテドラルタワーで見つけることができる。 第5 Varmint'の側で見つけられるによってできる; 主の下のKindarel' sの場所そして最後; sのバルコニー。";
				break;
			case 8: //korean
				blazieMsg = "Kindarel를 통하여 뿌려진 6개의 큰책이 있다. 모든 6개을 찾아내고 모으거든 나는 전투에서 명령할 것이다 너의 것 일 것이다.\n\n당신을 시작되어 얻기 위하여, 바닷가에 저의 뒤에 1개의 큰책이 있다. 제 2 당신은 후미 안에 찾아낼 것이다. 제 3 Fivinus와 Belladonna'에 의하여 이다; s는 바닷가에 여기에서 집으로 돌아온다. 제 4 대성당 탑에서 찾아낼 수 있다. 5 Varmint'의 옆에 찾아내는에 의하여 할 수 있다; 주의 밑에 Kindarel' s 장소 그리고 마지막; s 발코니.";
				break;
			case 9: //portugese
				blazieMsg = "Há seis tomos dispersados durante todo Kindarel. Encontre e colete todos os seis e eu serei seu a comandar na batalha.\n\nPara começ o começado, há um tomo atrás de mim na praia. O ò você encontrará dentro da angra. O ó é por Fivinus e por Belladonna' s dirige aqui na praia. O ô pode ser encontrado na torre da catedral. O ö pode pelo encontrado ao lado de Varmint' lugar de s e o último sob o senhor Kindarel' balcão de s.";
				break;
			case 10: //russian
				blazieMsg = "6 фолиантов разбросанных в течении Kindarel. Найдите и соберите все 6 и я буду твоим, котор нужно управлять в сражении.\n\nДля того чтобы получить вас начато, там один фолиант за мной на пляже. 2-ое вы найдете внутри бухточка. 3-ее Fivinus и Belladonna' s самонаводит здесь на пляже. 4-ое можно найти в башне собора. 5-ое может найдено около Varmint' место s и последнее под лордом Kindarel' балкон s.";
				break;
			case 11: //spanish
				blazieMsg = "Hay seis tomos dispersados a través de Kindarel. Encuentre y recoja los seises y seré el suyo a ordenar en batalla.\n\nPara conseguirle comenzado, hay un tomo detrás de mí en la playa. El 2do usted encontrará dentro de la ensenada. El 3ro está por Fivinus y Belladonna' s se dirige aquí en la playa. El 4to se puede encontrar en la torre de la catedral. El 5to puede por encontrado al lado de Varmint' lugar de s y el último debajo de señor Kindarel' balcón de s.";
				break;
		}
		return blazieMsg;
	}
	
	private void questWindow(Rect rpos, bool hasFocus) {
		// The text area starts right of the portrait at x 154 and is the window width minus 180
		// wide, which is 332 pixels for the 512-wide window.
		Rect textRect = new Rect(154.0f,22.0f,rpos.width-52-128,220.0f);
		
		// The styles are copied from the shared skin every frame, so setting the font here leaves
		// the skin itself unchanged.
		GUIStyle gs_button = new GUIStyle(mo.DefaultGuiSkin.button);
		gs_button.font = mo.getCurrentFont();
		
		GUIStyle gs_label = new GUIStyle(mo.DefaultGuiSkin.label);
		gs_label.font = mo.getCurrentFont();
		gs_label.wordWrap = true;
		gs_label.alignment = TextAnchor.MiddleCenter;
		
		GUI.DrawTexture(blazieRect,blaziePic);
		GUI.Label(textRect,getBlazieMsg(),gs_label);
		
		// The same rect is reused for the button: 240 below the label top (y 262), spanning the
		// window with 26-pixel margins (460 wide for 512), 40 high.
		textRect.y += 240.0f;
		textRect.x = 26.0f;
		textRect.height = 40.0f;
		textRect.width = rpos.width - 52.0f;
		// The caption comes from IxleniaSelect. A click clears the flag, so OnGUI stops drawing
		// the window from the next pass.
		if(GUI.Button(textRect,ks.getYes(),gs_button)) {
			displayQuest = false;
		}
	}
}
