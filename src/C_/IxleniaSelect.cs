/*
 * Handles several parts of a character selection screen. It attaches a team flag model to a
 * character during the battle modes. It draws Yes/No confirmation windows for deleting the
 * selected entry and for quitting. It returns UI text picked by the integer from
 * mo.getCurLangID(), where cases 0 to 11 have text and any other value gives an empty string. It
 * also runs a point allocation flow: drawPM's plus and minus buttons move single points between
 * the BPs pool and the caller's attribute counters through addBPs and subBPs, and saveBuild later
 * adds the staged Str, Dex, Int, Wis, Con and Lck values to the stored stats, zeroes them, saves
 * and refreshes. The quit window only appears once Quit has set deleteQuitAsked and drawGUI runs
 * in a GUI pass.
 */
using UnityEngine;
using System.Security.Cryptography;

public partial class IxleniaSelect : MonoBehaviour
{
    /// <summary>
    /// Acts only while inBattleGrounds or inBattleZone is set and go passes Unity's object test,
    /// which also fails for a destroyed object. If no direct child named exactly "blueTeamFlag"
    /// exists, a new flag is built and placed; otherwise the existing child's renderer is switched
    /// back on and nothing else changes.
    /// </summary>
    void mountFlags(GameObject go)
    {
        if ((inBattleGrounds) || (inBattleZone))
        {
            if (go)
            {
                if (!go.transform.Find("blueTeamFlag"))
                {
                    // The prefab comes from LoadResource with the "_stuff" group and the
                    // "blueTeamFlag" name; the cast assumes that call returns a GameObject prefab,
                    // and Instantiate makes a fresh copy each time this branch runs.
                    GameObject flag = (GameObject)Instantiate(LoadResource("_stuff", "blueTeamFlag", typeof(GameObject)));
                    // Fetched before any placement because both mount calls below use it; go is
                    // expected to carry a KWASAnimate component, since ka is used without a null
                    // check.
                    KWASAnimate ka = (KWASAnimate)go.GetComponent(typeof(KWASAnimate));
                    // Parenting to go and zeroing the local position and rotation gives the flag a
                    // known starting pose at the character's origin before ka.mount is handed its
                    // transform.
                    flag.transform.parent = go.transform;
                    flag.transform.localPosition = Vector3.zero;
                    flag.transform.localRotation = Quaternion.identity;
                    // Boss characters get only the height of the flag's mesh changed. p is read
                    // back from the mesh's current local position, so its x and z keep the
                    // prefab's values.
                    if (isBoss(go.name))
                    {
                        // GetComponentInChildren also checks the flag root itself, so the offsets
                        // below move whichever GameObject holds the first MeshRenderer found, not
                        // necessarily the flag root.
                        MeshRenderer mr = (MeshRenderer)flag.GetComponentInChildren(typeof(MeshRenderer));
                        Vector3 p = mr.gameObject.transform.localPosition;
                        // A StoneBoss gets the mesh raised to 0.85, scaled by 1.5 on every axis
                        // and tilted 100 degrees about X. Any other boss only gets y = 0.35, so
                        // its rotation and scale stay as the prefab set them.
                        if (go.name.IndexOf("StoneBoss") > -1)
                        {
                            p.y = 0.85f;
                            mr.gameObject.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
                            mr.gameObject.transform.localRotation = Quaternion.Euler(new Vector3(100.0f, 0.0f, 0.0f));
                        }
                        else
                        {
                            p.y = 0.35f;
                        }
                        mr.gameObject.transform.localPosition = p;
                    }
                    // Names containing "wraith_" take the head mount point, and every other name
                    // takes the neck. For a wraith whose name also passes isBoss, the full
                    // localPosition set here replaces the boss height from the block above.
                    if (go.name.IndexOf("wraith_") > -1)
                    {
                        ka.mount(flag.transform, "head");
                        MeshRenderer mr = (MeshRenderer)flag.GetComponentInChildren(typeof(MeshRenderer));
                        // The mesh is offset back and sideways from the head and rolled 90 degrees
                        // about Z. Both values are set outright, not added to the prefab's values.
                        mr.gameObject.transform.localPosition = new Vector3(-0.15f, 0.0f, -0.25f);
                        mr.gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, 90.0f));
                    }
                    else
                    {
                        ka.mount(flag.transform, "neck");
                        // Imp and ninja names get an extra mesh offset along local X: -0.35 for
                        // bosses and -0.25 otherwise, with a (0, 90, 90) rotation. Because the
                        // whole position vector is replaced, y becomes 0 here even if the boss
                        // branch had set 0.35. Other names keep whatever the boss branch or the
                        // prefab gave them.
                        if ((go.name.IndexOf("Imp_") > -1) || (go.name.IndexOf("ninja_") > -1))
                        {
                            MeshRenderer mr = (MeshRenderer)flag.GetComponentInChildren(typeof(MeshRenderer));
                            if (isBoss(go.name))
                                mr.gameObject.transform.localPosition = new Vector3(-0.35f, 0.0f, 0.0f);
                            else
                                mr.gameObject.transform.localPosition = new Vector3(-0.25f, 0.0f, 0.0f);
                            mr.gameObject.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 90.0f, 90.0f));
                        }
                    }
                }
                else
                {
                    // The same child name the creation branch tests for is looked up again. Only
                    // the first MeshRenderer under it is switched on, so any other renderers in
                    // the flag keep their current state.
                    Transform fl = go.transform.Find("blueTeamFlag");
                    MeshRenderer mr = (MeshRenderer)fl.gameObject.GetComponentInChildren(typeof(MeshRenderer));
                    mr.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// Returns the delete-confirmation question for the language index; index 0 is English, and an
    /// index outside 0 to 11 leaves the label empty.
    /// </summary>
    string getDelQuestion()
    {
        string dq = "";

        // The language is read on every call, so a language change shows up on the next GUI pass
        // without any caching to clear.
        switch (mo.getCurLangID())
        {
            case 0:
                dq = "Do you wish to delete this ixlenia?";
                break;
            case 1:
                dq = "您是否想删除这ixlenia ？";
                break;
            case 2:
                dq = "Wenst u om dit ixlenia te schrappen?";
                break;
            case 3:
                dq = "Souhaitez-vous supprimer ce ixlenia ?";
                break;
            case 4:
                dq = "Möchten Sie dieses ixlenia löschen?";
                break;
            case 5:
                dq = "Επιθυμείτε να διαγράψετε αυτό το ixlenia;";
                break;
            case 6:
                dq = "Desiderate cancellare questo ixlenia?";
                break;
            case 7:
                dq = "このixleniaを削除したいか。";
                break;
            case 8:
                dq = "당신은 이 ixlenia를 삭제하는 것을 바라는가?";
                break;
            case 9:
                dq = "Você deseja suprimir deste ixlenia?";
                break;
            case 10:
                dq = "Вы желаете уничтожить это ixlenia?";
                break;
            case 11:
                dq = "¿Usted desea suprimir este ixlenia?";
                break;
        }

        return dq;
    }

    /// <summary>
    /// Returns the quit-confirmation question shown by IxleniaQuitWindow, using the same 0 to 11
    /// language cases; other indexes give an empty string.
    /// </summary>
    string getQuitQuestion()
    {
        string qq = "";

        switch (mo.getCurLangID())
        {
            case 0:
                qq = "Do you wish to Quit?";
                break;
            case 1:
                qq = "您是否想放弃？";
                break;
            case 2:
                qq = "Wenst u op te houden met?";
                break;
            case 3:
                qq = "Souhaitez-vous stopper ?";
                break;
            case 4:
                qq = "Möchten Sie beendigen?";
                break;
            case 5:
                qq = "Επιθυμείτε να εγκαταλείψετε;";
                break;
            case 6:
                qq = "Desiderate rinunciare?";
                break;
            case 7:
                qq = "やめたいか。";
                break;
            case 8:
                qq = "당신은 종료하는 것을 바라는가?";
                break;
            case 9:
                qq = "Você deseja parar?";
                break;
            case 10:
                qq = "Вы желаете прекратить?";
                break;
            case 11:
                qq = "¿Usted desea parar?";
                break;
        }

        return qq;
    }

    /// <summary>
    /// Public caption for the confirming button in both confirmation windows; an unmatched language
    /// index yields an empty button label.
    /// </summary>
    public string getYes()
    {
        string answ = "";

        switch (mo.getCurLangID())
        {
            case 0:
                answ = "Yes";
                break;
            case 1:
                answ = "是";
                break;
            case 2:
                answ = "Ja";
                break;
            case 3:
                answ = "Oui";
                break;
            case 4:
                answ = "Ja";
                break;
            case 5:
                answ = "Ναι";
                break;
            case 6:
                answ = "Sì";
                break;
            case 7:
                answ = "はい";
                break;
            case 8:
                answ = "그렇습니다";
                break;
            case 9:
                answ = "Sim";
                break;
            case 10:
                answ = "Да";
                break; 
            case 11:
                answ = "Sí";
                break;
        }

        return answ;
    }

    /// <summary>
    /// Public caption for the cancelling button in both confirmation windows, with the same
    /// language cases as getYes.
    /// </summary>
    public string getNo()
    {
        string answ = "";

        switch (mo.getCurLangID())
        {
            case 0:
                answ = "No";
                break;
            case 1:
                answ = "否";
                break;
            case 2:
                answ = "Nr";
                break;
            case 3:
                answ = "Non";
                break;
            case 4:
                answ = "Nein";
                break;
            case 5:
                answ = "Αριθ.";
                break;
            case 6:
                answ = "No";
                break;
            case 7:
                answ = "いいえ";
                break;
            case 8:
                answ = "아니다";
                break;
            case 9:
                answ = "Não";
                break;
            case 10:
                answ = "Нет";
                break;
            case 11:
                answ = "No";
                break;
        }

        return answ;
    }

    /// <summary>
    /// Window body for the delete prompt, with the (Rect, bool) shape that window drawers here
    /// take. The content area starts 32 px down and is 320 by 96, which fills a 320 by 128 window
    /// below a 32 px top band.
    /// </summary>
    void IxleniaDelWindow(Rect rpos, bool hasFocus)
    {
        // The styles are rebuilt on every call, so the font taken from mo.getCurrentFont() at draw
        // time is always the one used.
        GUIStyle properStyle = new GUIStyle();
        properStyle.alignment = TextAnchor.MiddleCenter;
        properStyle.font = mo.getCurrentFont();
        properStyle.normal.textColor = Color.white;
        properStyle.wordWrap = true;

        Rect trect = new Rect(0.0f, 32.0f, 320.0f, 96.0f);

        GUILayout.BeginArea(trect);
        GUILayout.BeginVertical();

        GUILayout.Space(10.0f);

        GUILayout.Label(getDelQuestion(), properStyle);

        GUILayout.Space(20.0f);

        // The vertical group closes before the buttons, so the Yes/No row is laid out beneath the
        // question inside the same area.
        GUILayout.EndVertical();

        // The button style is built from the box style returned by mo.getGUISkinBox(), with
        // centred, wrapped white text in the current font.
        GUIStyle butStyle = new GUIStyle(mo.getGUISkinBox());
        butStyle.alignment = TextAnchor.MiddleCenter;
        butStyle.font = mo.getCurrentFont();
        butStyle.normal.textColor = Color.white;
        butStyle.wordWrap = true;

        GUILayout.BeginHorizontal();

        GUILayout.Space(15.0f);

        // The order matters: the selected entry is deleted first, and then the selection moves to
        // getPrevID of the old ID. If that returns a negative value, the selection falls back to
        // getNextID(0). newIxlenia and deleteIxleniaAsked are cleared afterwards, the latter being
        // the same flag the No button clears.
        if (GUILayout.Button(getYes(), butStyle))
        {
            deleteIxlenia(ID);
            ID = getPrevID(ID);
            if (ID < 0) ID = getNextID(0);

            newIxlenia = false;
            deleteIxleniaAsked = false;
        }

        GUILayout.Space(20.0f);

        // Cancelling only clears deleteIxleniaAsked; no data or selection changes.
        if (GUILayout.Button(getNo(), butStyle))
        {
            deleteIxleniaAsked = false;
        }

        GUILayout.Space(25.0f);

        GUILayout.EndHorizontal();

        GUILayout.EndArea();
    }

    /// <summary>
    /// Must run during a GUI pass because it issues immediate-mode GUI calls. The quit window is
    /// requested only while deleteQuitAsked is true, and the flag is passed as an out argument, so
    /// the drawWindowEX call itself also writes it back each time.
    /// </summary>
    public void drawGUI()
    {
        if (deleteQuitAsked)
        {
            // The 320 by 128 window is centred: x = width/2 - 160 and y = height/2 - 64. For
            // example, at 1024 by 768 it sits at (352, 320).
            mo.drawWindowEX(0, out deleteQuitAsked, new Rect((Screen.width * 0.5f) - 160.0f, (Screen.height * 0.5f) - 64.0f, 320.0f, 128.0f), IxleniaQuitWindow, null, true, true);
        }

        // The group HUD is drawn after the quit window, and only when httpM passes Unity's object
        // test.
        if (httpM) httpM.drawGroupHud();
    }

    /// <summary>
    /// Only raises the flag; the confirmation window first appears on the next drawGUI call.
    /// </summary>
    public void Quit()
    {
        deleteQuitAsked = true;
    }

    /// <summary>
    /// Window body for the quit prompt, using the same 320 by 96 layout and styles as
    /// IxleniaDelWindow.
    /// </summary>
    void IxleniaQuitWindow(Rect rpos, bool hasFocus)
    {
        GUIStyle properStyle = new GUIStyle();
        properStyle.alignment = TextAnchor.MiddleCenter;
        properStyle.font = mo.getCurrentFont();
        properStyle.normal.textColor = Color.white;
        properStyle.wordWrap = true;

        Rect trect = new Rect(0.0f, 32.0f, 320.0f, 96.0f);

        GUILayout.BeginArea(trect);
        GUILayout.BeginVertical();

        GUILayout.Space(10.0f);

        GUILayout.Label(getQuitQuestion(), properStyle);

        GUILayout.Space(20.0f);

        GUILayout.EndVertical();

        GUIStyle butStyle = new GUIStyle(mo.getGUISkinBox());
        butStyle.alignment = TextAnchor.MiddleCenter;
        butStyle.font = mo.getCurrentFont();
        butStyle.normal.textColor = Color.white;
        butStyle.wordWrap = true;

        GUILayout.BeginHorizontal();

        GUILayout.Space(15.0f);

        // In demo mode, this GameObject is destroyed and Application.Quit is called at once; Unity
        // ignores Application.Quit inside the editor. Otherwise syncNQuit runs as a coroutine on
        // this component, so this GameObject is not destroyed on that path. Both paths clear
        // deleteQuitAsked so the prompt closes.
        if (GUILayout.Button(getYes(), butStyle))
        {
            if (isDemoMode)
            {
                Destroy(gameObject);
                Application.Quit();
            }
            else
                StartCoroutine(syncNQuit());
            deleteQuitAsked = false;
        }

        GUILayout.Space(20.0f);

        // Cancelling removes a Sake component from this GameObject when one is present; Unity's
        // Destroy is deferred to the end of the frame. It then closes the prompt.
        if (GUILayout.Button(getNo(), butStyle))
        {
            Sake s = (Sake)gameObject.GetComponent(typeof(Sake));
            if (s) Destroy(s);
            deleteQuitAsked = false;
        }

        GUILayout.Space(25.0f);

        GUILayout.EndHorizontal();

        GUILayout.EndArea();
    }

    /// <summary>
    /// Maps the error keys "serialnum", "usernameinuse" and "serialnumalready" to localized text.
    /// Matching is exact and case-sensitive via Equals. Any other key, or a language index outside
    /// 0 to 11, returns an empty string, and a null errMsg throws on the first Equals call.
    /// </summary>
    string getTxtRegError(string errMsg)
    {
        string zMsg = "";

        // The "serialnum" texts are the same as those returned by getTxtInvalidSerial, so a change
        // to one table usually needs the same change in the other.
        if (errMsg.Equals("serialnum"))
        {
            int zLang = mo.getCurLangID();
            switch (zLang)
            {
                case 0:
                    zMsg = "Serial Number is invalid";
                    break;
                case 1:
                    zMsg = "号码是无效的";
                    break;
                case 2:
                    zMsg = "Het serienummer is ongeldig";
                    break;
                case 3:
                    zMsg = "Le numéro de série est inadmissible";
                    break;
                case 4:
                    zMsg = "Seriennummer ist unzulässig";
                    break;
                case 5:
                    zMsg = "Ο αύξων αριθμός είναι άκυρος";
                    break;
                case 6:
                    zMsg = "Il numero di serie è non valido";
                    break;
                case 7:
                    zMsg = "通し番号は無効である";
                    break;
                case 8:
                    zMsg = "일련 번호는 부당하다";
                    break;
                case 9:
                    zMsg = "O número de série é inválido";
                    break;
                case 10:
                    zMsg = "Серийный номер инвалидн";
                    break;
                case 11:
                    zMsg = "El número de serie es inválido";
                    break;
            }
        }
        else if (errMsg.Equals("usernameinuse"))
        {
            int zLang = mo.getCurLangID();
            switch (zLang)
            {
                case 0:
                    zMsg = "User name in use, please choose another";
                    break;
                case 1:
                    zMsg = "用户名在使用中，请选择别的";
                    break;
                case 2:
                    zMsg = "De naam van de gebruiker in gebruik, te kiezen gelieve een andere";
                    break;
                case 3:
                    zMsg = "Le nom d'utilisateur en service, choisissent svp des autres";
                    break;
                case 4:
                    zMsg = "Der gebräuchliche Benutzername, wählen bitte andere";
                    break;
                case 5:
                    zMsg = "Το όνομα χρηστών σε λειτουργία, παρακαλώ επιλέγει άλλο";
                    break;
                case 6:
                    zMsg = "Il nome di utente in uso, sceglie prego un altro";
                    break;
                case 7:
                    zMsg = "使用中のユーザ名は別のものを選ぶ";
                    break;
                case 8:
                    zMsg = "사용중인 사용자 명은, 또 다른 한개를 선택한다";
                    break;
                case 9:
                    zMsg = "O nome de usuário no uso, escolhe por favor outro";
                    break;
                case 10:
                    zMsg = "Имя потребителя в пользе, пожалуйста выбирает другие";
                    break;
                case 11:
                    zMsg = "El nombre de usuario funcionando, elige por favor otro";
                    break;
            }
        }
        else if (errMsg.Equals("serialnumalready"))
        {
            int zLang = mo.getCurLangID();
            switch (zLang)
            {
                case 0:
                    zMsg = "Serial number already in registered. You must use the same username and password you original registered with.";
                    break;
                case 1:
                    zMsg = "号码已经在登记。 您必须使用相同用户名和密码您原物向登记。";
                    break;
                case 2:
                    zMsg = "Serienummer reeds in geregistreerd. U moet de zelfde gebruikersbenaming en het wachtwoord gebruiken u origineel geregistreerd met.";
                    break;
                case 3:
                    zMsg = "Numéro de série déjà dans enregistré. Vous devez employer le même username et le mot de passe vous original inscrit à.";
                    break;
                case 4:
                    zMsg = "Seriennummer, bereits in geregistriert. Sie müssen das gleiche username und das Kennwort verwenden Sie die Vorlage, die mit geregistriert wird.";
                    break;
                case 5:
                    zMsg = "Αύξων αριθμός ήδη καταχωρημένος. Πρέπει να χρησιμοποιήσετε το ίδιους όνομα χρήστη και τον κωδικό πρόσβασης εσείς αρχικός που καταχωρείται με.";
                    break;
                case 6:
                    zMsg = "Numero di serie già in registrato in. Dovete usare lo stesso username e la parola d'accesso voi originale registrato con.";
                    break;
                case 7:
                    zMsg = "登録されるの通し番号既に。 と登録されている原物同じユーザー名およびパスワードを使用しなければならない。";
                    break;
                case 8:
                    zMsg = "등록하는에서 일련 번호 이미. 당신은 당신 에 등록된 고유 동일한 사용자 이름 및 암호를 사용해야 한다.";
                    break;
                case 9:
                    zMsg = "Número de série já no registado. Você deve usar o mesmo username e a senha você original registado com.";
                    break;
                case 10:
                    zMsg = "Серийный номер уже в зарегистрировано. Вы должны использовать такой же username и пароль вы оригинал зарегистрированный с.";
                    break;
                case 11:
                    zMsg = "Número de serie ya en colocado. Usted debe utilizar el mismo username y la contraseña usted original registrada con.";
                    break;
            }
        }

        return zMsg;
    }

    /// <summary>
    /// Public label for the register action in the current language; indexes outside 0 to 11 give
    /// an empty string, like the other label getters below.
    /// </summary>
    public string getTxtRegister()
    {
        string answ = "";

        switch (mo.getCurLangID())
        {
            case 0:
                answ = "Register";
                break;
            case 1:
                answ = "记数器";
                break;
            case 2:
                answ = "Register";
                break;
            case 3:
                answ = "Registre";
                break;
            case 4:
                answ = "Register";
                break;
            case 5:
                answ = "Κατάλογος";
                break;
            case 6:
                answ = "Registro";
                break;
            case 7:
                answ = "記録";
                break;
            case 8:
                answ = "기록기";
                break;
            case 9:
                answ = "Registo";
                break;
            case 10:
                answ = "Регистр";
                break;
            case 11:
                answ = "Registro";
                break;
        }

        return answ;
    }

    /// <summary>
    /// Public field label for the serial number entry, localized by the same 0 to 11 index.
    /// </summary>
    public string getTxtSerialNumber()
    {
        string answ = "";

        switch (mo.getCurLangID())
        {
            case 0:
                answ = "serial number";
                break;
            case 1:
                answ = "号码";
                break;
            case 2:
                answ = "serienummer";
                break;
            case 3:
                answ = "numéro de série";
                break;
            case 4:
                answ = "Seriennummer";
                break;
            case 5:
                answ = "αύξων αριθμός";
                break;
            case 6:
                answ = "numero di serie";
                break;
            case 7:
                answ = "通し番号";
                break;
            case 8:
                answ = "일련 번호";
                break;
            case 9:
                answ = "número de série";
                break;
            case 10:
                answ = "серийный номер";
                break;
            case 11:
                answ = "número de serie";
                break;
        }

        return answ;
    }

    /// <summary>
    /// Public field label for the email entry; several languages share the plain "email" spelling.
    /// </summary>
    public string getTxtEmail()
    {
        string answ = "";

        switch (mo.getCurLangID())
        {
            case 0:
                answ = "email";
                break;
            case 1:
                answ = "电子邮件";
                break;
            case 2:
                answ = "e-mail";
                break;
            case 3:
                answ = "email";
                break;
            case 4:
                answ = "eMail";
                break;
            case 5:
                answ = "ηλεκτρονικό ταχυδρομείο";
                break;
            case 6:
                answ = "email";
                break;
            case 7:
                answ = "電子メール";
                break;
            case 8:
                answ = "전자 우편";
                break;
            case 9:
                answ = "email";
                break;
            case 10:
                answ = "электронная почта";
                break;
            case 11:
                answ = "email";
                break;
        }

        return answ;
    }

    /// <summary>
    /// Message text for a name shorter than 4 characters. The figure is part of each translated
    /// string, so a change to that length rule means editing all twelve cases.
    /// </summary>
    string getTxtInvalidName()
    {
        string answ = "";

        switch (mo.getCurLangID())
        {
            case 0:
                answ = "User name must be at least 4 characters long";
                break;
            case 1:
                answ = "用户名必须长期是至少4个字符";
                break;
            case 2:
                answ = "De naam van de gebruiker moet minstens 4 lange karakters zijn";
                break;
            case 3:
                answ = "Le nom d'utilisateur doit être au moins 4 caractères longtemps";
                break;
            case 4:
                answ = "Benutzername muss mindestens 4 Buchstaben lang sein";
                break;
            case 5:
                answ = "Το όνομα χρηστών πρέπει να είναι τουλάχιστον 4 χαρακτήρες μακροχρόνιοι";
                break;
            case 6:
                answ = "Il nome di utente deve essere almeno 4 caratteri lungamente";
                break;
            case 7:
                answ = "ユーザ名は長く少なくとも4つの特性でなければならない";
                break;
            case 8:
                answ = "사용자 명은 오래 적어도 4개의 특성이어야 한다";
                break;
            case 9:
                answ = "O nome de usuário deve ser pelo menos 4 caráteres por muito tempo";
                break;
            case 10:
                answ = "Имя потребителя должно быть хотя бы 4 характера длиной";
                break;
            case 11:
                answ = "El nombre de usuario debe ser por lo menos 4 caracteres de largo";
                break;
        }

        return answ;
    }

    /// <summary>
    /// Message text for a short password; like getTxtInvalidName, the 4-character figure is written
    /// into each language's string.
    /// </summary>
    string getTxtInvalidPass()
    {
        string answ = "";

        switch (mo.getCurLangID())
        {
            case 0:
                answ = "Password must be at least 4 characters long";
                break;
            case 1:
                answ = "密码必须长期是至少4个字符";
                break;
            case 2:
                answ = "Het wachtwoord moet minstens 4 lange karakters zijn";
                break;
            case 3:
                answ = "Le mot de passe doit être au moins 4 caractères longtemps";
                break;
            case 4:
                answ = "Kennwort muss mindestens 4 Buchstaben lang sein";
                break;
            case 5:
                answ = "Ο κωδικός πρόσβασης πρέπει να είναι τουλάχιστον 4 χαρακτήρες μακροχρόνιοι";
                break;
            case 6:
                answ = "La parola d'accesso deve essere almeno 4 caratteri lungamente";
                break;
            case 7:
                answ = "パスワードは長く少なくとも4つの特性でなければならない";
                break;
            case 8:
                answ = "암호는 오래 적어도 4개의 특성이어야 한다";
                break;
            case 9:
                answ = "A senha deve ser pelo menos 4 caráteres por muito tempo";
                break;
            case 10:
                answ = "Пароль должен быть хотя бы 4 характера длиной";
                break;
            case 11:
                answ = "La contraseña debe ser por lo menos 4 caracteres de largo";
                break;
        }

        return answ;
    }

    /// <summary>
    /// Message text shown when the two password entries differ; it pairs with the "again" label
    /// from getTxtAgain for the second entry.
    /// </summary>
    string getTxtInvalidPassNoMatch()
    {
        string answ = "";

        switch (mo.getCurLangID())
        {
            case 0:
                answ = "Passwords do no match";
                break;
            case 1:
                answ = "密码不做比赛";
                break;
            case 2:
                answ = "De wachtwoorden doen geen gelijke";
                break;
            case 3:
                answ = "Les mots de passe ne font aucune allumette";
                break;
            case 4:
                answ = "Kennwörter tun kein Gleiches";
                break;
            case 5:
                answ = "Οι κωδικοί πρόσβασης δεν κάνουν καμία αντιστοιχία";
                break;
            case 6:
                answ = "Le parole d'accesso non fanno fiammifero";
                break;
            case 7:
                answ = "パスワードはマッチをしない";
                break;
            case 8:
                answ = "암호는 아무 성냥도 하지 않는다";
                break;
            case 9:
                answ = "As senhas não fazem nenhum fósforo";
                break;
            case 10:
                answ = "Пароли не делают никакую спичку";
                break;
            case 11:
                answ = "Las contraseñas no hacen ninguÌ\u0081n fósforo";
                break;
        }

        return answ;
    }

    /// <summary>
    /// Message text for an email entry that is rejected; the check itself lives in whichever caller
    /// shows this text.
    /// </summary>
    string getTxtInvalidEmail()
    {
        string answ = "";

        switch (mo.getCurLangID())
        {
            case 0:
                answ = "Invalid Email";
                break;
            case 1:
                answ = "无效电子邮件";
                break;
            case 2:
                answ = "Ongeldige E-mail";
                break;
            case 3:
                answ = "Email inadmissible";
                break;
            case 4:
                answ = "Unzulässige eMail";
                break;
            case 5:
                answ = "Άκυρο ηλεκτρονικό ταχυδρομείο";
                break;
            case 6:
                answ = "Email non valido";
                break;
            case 7:
                answ = "無効な電子メール";
                break;
            case 8:
                answ = "부당한 전자 우편";
                break;
            case 9:
                answ = "Email inválido";
                break;
            case 10:
                answ = "Инвалидная электронная почта";
                break;
            case 11:
                answ = "Email inválido";
                break;
        }

        return answ;
    }

    /// <summary>
    /// Returns the same texts as the "serialnum" branch of getTxtRegError. This getter is
    /// parameterless, so callers that need only this message avoid the key lookup.
    /// </summary>
    string getTxtInvalidSerial()
    {
        string answ = "";

        switch (mo.getCurLangID())
        {
            case 0:
                answ = "Serial Number is invalid";
                break;
            case 1:
                answ = "号码是无效的";
                break;
            case 2:
                answ = "Het serienummer is ongeldig";
                break;
            case 3:
                answ = "Le numéro de série est inadmissible";
                break;
            case 4:
                answ = "Seriennummer ist unzulässig";
                break;
            case 5:
                answ = "Ο αύξων αριθμός είναι άκυρος";
                break;
            case 6:
                answ = "Il numero di serie è non valido";
                break;
            case 7:
                answ = "通し番号は無効である";
                break;
            case 8:
                answ = "일련 번호는 부당하다";
                break;
            case 9:
                answ = "O número de série é inválido";
                break;
            case 10:
                answ = "Серийный номер инвалидн";
                break;
            case 11:
                answ = "El número de serie es inválido";
                break;
        }

        return answ;
    }

    /// <summary>
    /// Public field label for the password entry, localized by the 0 to 11 index.
    /// </summary>
    public string getTxtPassword()
    {
        string answ = "";

        switch (mo.getCurLangID())
        {
            case 0:
                answ = "password";
                break;
            case 1:
                answ = "密码";
                break;
            case 2:
                answ = "wachtwoord";
                break;
            case 3:
                answ = "mot de passe";
                break;
            case 4:
                answ = "Kennwort";
                break;
            case 5:
                answ = "κωδικός πρόσβασης";
                break;
            case 6:
                answ = "parola d'accesso";
                break;
            case 7:
                answ = "パスワード";
                break;
            case 8:
                answ = "암호";
                break;
            case 9:
                answ = "senha";
                break;
            case 10:
                answ = "пароль";
                break;
            case 11:
                answ = "contraseña";
                break;
        }

        return answ;
    }

    /// <summary>
    /// Public field label for the user name entry, localized by the 0 to 11 index.
    /// </summary>
    public string getTxtUsername()
    {
        string answ = "";

        switch (mo.getCurLangID())
        {
            case 0:
                answ = "user name";
                break;
            case 1:
                answ = "用户名";
                break;
            case 2:
                answ = "gebruikers naam";
                break;
            case 3:
                answ = "nom d'utilisateur";
                break;
            case 4:
                answ = "Benutzername";
                break;
            case 5:
                answ = "όνομα χρηστών";
                break;
            case 6:
                answ = "nome di utente";
                break;
            case 7:
                answ = "ユーザ名";
                break;
            case 8:
                answ = "사용자 명";
                break;
            case 9:
                answ = "nome de usuário";
                break;
            case 10:
                answ = "имя потребителя";
                break;
            case 11:
                answ = "nombre de usuario";
                break;
        }

        return answ;
    }

    /// <summary>
    /// Public suffix word used next to a repeated entry, such as a second password field; it
    /// returns only the word itself.
    /// </summary>
    public string getTxtAgain()
    {
        string answ = "";

        switch (mo.getCurLangID())
        {
            case 0:
                answ = "again";
                break;
            case 1:
                answ = "再";
                break;
            case 2:
                answ = "opnieuw";
                break;
            case 3:
                answ = "encore";
                break;
            case 4:
                answ = "wieder";
                break;
            case 5:
                answ = "πάλι";
                break;
            case 6:
                answ = "ancora";
                break;
            case 7:
                answ = "再度";
                break;
            case 8:
                answ = "다시";
                break;
            case 9:
                answ = "outra vez";
                break;
            case 10:
                answ = "опять";
                break;
            case 11:
                answ = "otra vez";
                break;
        }

        return answ;
    }

    /// <summary>
    /// Public heading for a name column or field; an unmatched index gives an empty string.
    /// </summary>
    public string getTxtName()
    {
        string answ = "";

        switch (mo.getCurLangID())
        {
            case 0:
                answ = "Name";
                break;
            case 1:
                answ = "名字";
                break;
            case 2:
                answ = "Naam";
                break;
            case 3:
                answ = "Nom";
                break;
            case 4:
                answ = "Name";
                break;
            case 5:
                answ = "Όνομα";
                break;
            case 6:
                answ = "Nome";
                break;
            case 7:
                answ = "名前";
                break;
            case 8:
                answ = "이름";
                break;
            case 9:
                answ = "Nome";
                break;
            case 10:
                answ = "Имя";
                break;
            case 11:
                answ = "Nombre";
                break;
        }

        return answ;
    }

    /// <summary>
    /// Private label for the level value; three languages share "Niveau".
    /// </summary>
    string getTxtLevel()
    {
        string answ = "";

        switch (mo.getCurLangID())
        {
            case 0:
                answ = "Level";
                break;
            case 1:
                answ = "水平";
                break;
            case 2:
                answ = "Niveau";
                break;
            case 3:
                answ = "Niveau";
                break;
            case 4:
                answ = "Niveau";
                break;
            case 5:
                answ = "Επίπεδο";
                break;
            case 6:
                answ = "Livello";
                break;
            case 7:
                answ = "レベル";
                break;
            case 8:
                answ = "수준";
                break;
            case 9:
                answ = "Nível";
                break;
            case 10:
                answ = "Уровень";
                break;
            case 11:
                answ = "Nivel";
                break;
        }

        return answ;
    }

    /// <summary>
    /// Label for the build point pool held in BPs, which the plus and minus buttons of drawPM draw
    /// from and refund to.
    /// </summary>
    string getTxtBP()
    {
        string answ = "";

        switch (mo.getCurLangID())
        {
            case 0:
                answ = "Build Points";
                break;
            case 1:
                answ = "修造点";
                break;
            case 2:
                answ = "Bouw Punten";
                break;
            case 3:
                answ = "Points de construction";
                break;
            case 4:
                answ = "Bau-Punkte";
                break;
            case 5:
                answ = "Χτίστε τα σημεία";
                break;
            case 6:
                answ = "Punti di configurazione";
                break;
            case 7:
                answ = "造りは指す";
                break;
            case 8:
                answ = "구조는 가르킨다";
                break;
            case 9:
                answ = "Pontos da configuração";
                break;
            case 10:
                answ = "Пункты строения";
                break;
            case 11:
                answ = "Puntos de la estructura";
                break;
        }

        return answ;
    }

    /// <summary>
    /// Label text for attitude points, built with the same language switch as the other labels.
    /// </summary>
    string getTxtAP()
    {
        string answ = "";

        switch (mo.getCurLangID())
        {
            case 0:
                answ = "Attitude Points";
                break;
            case 1:
                answ = "态度点";
                break;
            case 2:
                answ = "De Punten van de houding";
                break;
            case 3:
                answ = "Points d'attitude";
                break;
            case 4:
                answ = "Haltungs-Punkte";
                break;
            case 5:
                answ = "Σημεία τοποθέτησης";
                break;
            case 6:
                answ = "Punti di atteggiamento";
                break;
            case 7:
                answ = "態度は指す";
                break;
            case 8:
                answ = "태도는 가르킨다";
                break;
            case 9:
                answ = "Pontos da atitude";
                break;
            case 10:
                answ = "Пункты ориентации";
                break;
            case 11:
                answ = "Puntos de la actitud";
                break;
        }

        return answ;
    }

    /// <summary>
    /// Moves one point from the BPs pool into the given value, but only while the pool is above
    /// zero. The caller must store the returned value. For example, with BPs = 3 and Attr = 5 it
    /// returns 6, leaves BPs at 2 and raises BPspent by 1. With BPs = 0, Attr comes back unchanged.
    /// </summary>
    int addBPs(int Attr)
    {
        int rAttr = Attr;

        if (BPs > 0)
        {
            BPspent++;
            BPs--;
            rAttr++;
        }

        return rAttr;
    }

    /// <summary>
    /// Refunds one point to the pool. The lower limit is zero on the value passed in, not on
    /// BPspent. For example, Attr = 1 with BPs = 0 returns 0, sets BPs to 1 and lowers BPspent by
    /// 1; Attr = 0 comes back unchanged.
    /// </summary>
    int subBPs(int Attr)
    {
        int rAttr = Attr;

        if (rAttr > 0)
        {
            BPspent--;
            BPs++;
            rAttr--;
        }

        return rAttr;
    }

    /// <summary>
    /// Draws the plus and minus controls for one attribute and returns the possibly changed value,
    /// which the caller must keep. The plus control sits 20 px left of trect and 2 px above it at
    /// 16 by 16, and the minus control sits 20 px below the plus. Each is a clickable button only
    /// while the mouse is over it; otherwise it is drawn as a plain box with the idle texture.
    /// </summary>
    int drawPM(Vector3 mpos, Rect rpos, Rect trect, int inAttr, GUIStyle gs)
    {
        int rAttr = inAttr;

        Rect plusField = new Rect(trect.x - 20.0f, trect.y - 2.0f, 16, 16);

        // The hover test gets the rect shifted by rpos, while the GUI calls use the unshifted
        // local rect. For example, with trect at (100, 50) and rpos at (200, 100), the plus is
        // drawn at (80, 48) and tested at (280, 148).
        Rect fullBounds = plusField;
        fullBounds.x += rpos.x;
        fullBounds.y += rpos.y;

        // The plus control is hidden entirely when the pool is empty. Hovered, it uses
        // plusMinus[3]; idle, it uses plusMinus[1].
        if (BPs > 0)
        {
            if (mo.isMouseOverButton(mpos, fullBounds))
            {
                if (GUI.Button(plusField, plusMinus[3] as Texture, gs))
                {
                    rAttr = addBPs(rAttr);
                }
            }
            else
            {
                GUI.Box(plusField, plusMinus[1] as Texture, gs);
            }
        }

        // This test runs after any plus click in the same pass, so adding a first point makes the
        // minus control appear straight away. Hovered, the minus uses plusMinus[2]; idle, it uses
        // plusMinus[0].
        if (rAttr > 0)
        {
            Rect minusField = plusField; 
            minusField.y += 20.0f;

            fullBounds = minusField;
            fullBounds.x += rpos.x;
            fullBounds.y += rpos.y;

            if (mo.isMouseOverButton(mpos, fullBounds))
            {
                if (GUI.Button(minusField, plusMinus[2] as Texture, gs))
                {
                    rAttr = subBPs(rAttr);
                }
            }
            else
            {
                GUI.Box(minusField, plusMinus[0] as Texture, gs);
            }
        }

        return rAttr;
    }

    /// <summary>
    /// Commits the staged allocation for the player at mainPlayer[id].idx. The remaining pool is
    /// stored with setBP and BPspent is reset. Each staged attribute is added to its stored value
    /// and then zeroed, so a second call adds nothing. For example, a stored Str of 10 with a
    /// staged Str of 3 becomes 13, and Str becomes 0.
    /// </summary>
    void saveBuild(int id)
    {
        int PK = mainPlayer[id].idx;
        
        setBP(PK, BPs);
        BPspent = 0;

        setStr(PK, getStr(PK) + Str);
        Str = 0;
        setDex(PK, getDex(PK) + Dex);
        Dex = 0;
        setInt(PK, getInt(PK) + Int);
        Int = 0;
        setWis(PK, getWis(PK) + Wis);
        Wis = 0;
        setCon(PK, getCon(PK) + Con);
        Con = 0;
        setLck(PK, getLck(PK) + Lck);
        Lck = 0;

        // Saving runs only after every attribute has been written, and reFreshStats comes last so
        // it works from the saved totals for PK.
        saveGame();
        reFreshStats(PK);
    }
}
