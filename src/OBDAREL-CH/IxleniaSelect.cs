/*
 * Bridges the local player's combat events to the networking component in httpM, runs the account
 * registration form drawn with Unity's immediate-mode GUI, sends the start-up authentication
 * request, attaches a head camera to a character, and manages an optional henchman companion.
 * Spell events build up in combatMagicStr through httpCM_fire and are drained by httpCM_get, so a
 * get returns everything fired since the previous get. IxleniaRegWindow is called on every GUI
 * pass. Its first pass fills the fields from stored credentials, and later passes edit and filter
 * them; the Yes button runs validRegister before sending the joined serial to net.register. The
 * henchman accessors read henchManClone, henchmanKA and henchmanKC, which clearHenchMan resets
 * together.
 */
using UnityEngine;
using System;
using System.Text.RegularExpressions;
using static GameSpy;
using System.Text; // StringBuilder needs this

public partial class IxleniaSelect : MonoBehaviour {

    /// <summary>
    /// Appends one record to combatMagicStr, but only when httpM exists and the caster is the
    /// current character. The record is the icon name and "!", then the target's UID if it is
    /// positive, then a tag. For example, "Bolt" cast on a remote player with UID 42 gives
    /// "Bolt!42!you", and with no target it gives "Bolt!0!none[". Records are appended back to back
    /// with no extra separator.
    /// </summary>
    public void httpCM_fire(GameObject whoObj, string iconName, GameObject target)
    {
        if (httpM)
        {
            if (whoObj == getCurrentIxlenia(0))
            {
                combatMagicStr = combatMagicStr + iconName + "!";
                if (target)
                {
                    int uid = httpM.getUID(target);

                    if (uid > 0)
                    {
                        combatMagicStr = combatMagicStr + httpM.getUID(target);
                    }

                    // The tags are tried in this order. The local character is tagged "!me" even
                    // though its UID was already appended. A target matching no earlier case gets
                    // its mob net id appended and then "!mob".
                    if (target == getCurrentIxlenia(0))
                    {
                        combatMagicStr = combatMagicStr + "!me";
                    }
                    else if (henchManClone && target == henchManClone)
                    {
                        combatMagicStr = combatMagicStr + "!hench";
                    }

                    else if (httpM.getHenchUID(target) != 0)
                    {
                        combatMagicStr = combatMagicStr + "!yourhench";
                    }

                 
                    else if(uid > 0)
                    {
                        combatMagicStr = combatMagicStr + "!you";
                    }

                    else //otherwise its a damn mob
                    {
                        combatMagicStr = combatMagicStr + httpM.getMobNetID(target);
                        combatMagicStr = combatMagicStr + "!mob";
                    }
                }
                else //boom intercepter
                {
                    // With no target, "0" takes the id position, so the record keeps the same
                    // id-then-tag shape.
                    combatMagicStr = combatMagicStr + "0"; 
                    combatMagicStr = combatMagicStr + "!none["; //for our boom to intercept the boom effect
                }
            }
        }
    }

    /// <summary>
    /// Returns and clears the pending buffer, so each fired record is returned once. An empty
    /// buffer returns the literal "none", so callers never receive an empty string.
    /// </summary>
    public string httpCM_get()
    {
        string retStr = combatMagicStr;

        if (combatMagicStr.Length == 0)
        {
            retStr = "none";
        }

        combatMagicStr = "";

        return retStr;
    }


    /// <summary>
    /// Sends game pack type 10 with the target's UID and the damage text, but only for damage dealt
    /// by the current character. The overload below sends the same pack without checking the
    /// caster.
    /// </summary>
    public void httpGP_dam( GameObject whoObj, string damage, GameObject target)
    {
        if (httpM)
        {
            if (whoObj == getCurrentIxlenia(0))
            {
                httpM.sendGamePack(10, httpM.getUID(target), damage);
            }
        }
    }

    public void httpGP_dam(string damage, GameObject target)
    {
        if (httpM)
        {
          
                httpM.sendGamePack(10, httpM.getUID(target), damage);
            
        }
    }

    public void httpGP_MobDam(string damage, GameObject target)
    {
        if (httpM)
        {
            httpM.MobDamageCP(damage, target);
        }
         

 
    }

    public void httpGP_MobDeath(AIIxleniaShade ais)
    {
        if (httpM && ais)
        {
            httpM.sendMobDeath(ais);
         }
        
    }

    /// <summary>
    /// Sends at most one pack of type 12 per 0.3 seconds of game time. The timer advances even when
    /// httpM is missing, so such a call still uses up the slot.
    /// </summary>
    public void httpGP_life()
    {
        if (httpGP_life_timer < Time.time)
        {
            httpGP_life_timer = Time.time + 0.3f;
            if (httpM)
            {
                httpM.sendGamePack(12, httpM.getMyUID(), "");
            }
        }
    }


    /// <summary>
    /// In demo mode the key always counts as present, and khttpHasKMFKey is not asked.
    /// </summary>
    public bool hasKMFKey() {
        if (isDemoMode)
        {
            return true;
        }

        return khttpHasKMFKey();

    }

    
	public bool isRegistering() {
		return registerIxlenia;
	}



	private void IxleniaRegWindow (Rect rpos, bool hasFocus) {
		bool hasFocusNow = false;
		// A null reg_serials marks the first pass of the window. Set-up runs once, hides the
		// loading screen and sets hasFocusNow, so focus moves to the name field at the end of this
		// pass.
		if (reg_serials == null) {
			loadingScreen ld = (loadingScreen) GameObject.Find("_stuff").GetComponent(typeof(loadingScreen));
			hasFocusNow = true;
			ld.Enabled = false;
			reg_serials = new string[5];
			reg_nextSerial = new bool[5];
			for (int j = 0; j < 5; j++) {
				reg_serials[j] = "";
				reg_nextSerial[j] = false;
			}

        	StringBuilder username = new StringBuilder(1024);
			StringBuilder password = new StringBuilder(1024);
			if (getUserNamePasswd(username,password)) {
				reg_name = username.ToString();
				string myPass = password.ToString();
				reg_pass = myPass;
				reg_passAgain = myPass;
			}
			
			StringBuilder serial = new StringBuilder(1024);
			if (getSerial(serial)) {
				reg_serial = serial.ToString();
			}
			
			// Splits the stored serial into five parts of 6, 8, 6, 4 and 6 characters, starting at
			// offsets 0, 6, 14, 20 and 24. These lengths match the limits the serial fields
			// enforce further down.
			if (reg_serial.Length > 10) {
			reg_serials[0] = reg_serial.Substring(0,6);
			reg_serials[1] = reg_serial.Substring(6,8);
			reg_serials[2] = reg_serial.Substring(14,6);
			reg_serials[3] = reg_serial.Substring(20,4);
			reg_serials[4] = reg_serial.Substring(24,6);
			} 
		}

		
		GUIStyle labelRegHeader =  new GUIStyle();
		labelRegHeader.alignment = TextAnchor.MiddleCenter;
		labelRegHeader.font = mo.getCurrentFont();
		labelRegHeader.normal.textColor = Color.white;
		labelRegHeader.wordWrap = true;
		// Centres the header: x is half the window width minus half of the 200-pixel label width.
		Rect ehPos = new Rect(rpos.width*0.5f-100f, 16f, 200f,32f);
        GUI.Label(ehPos, getTxtRegister(), labelRegHeader);
	
		Rect namePos = new Rect(20f, 64f, 200f,32f);
		labelRegHeader.alignment = TextAnchor.MiddleRight;
		// GUIStyle is a class, so labelRegName is the same object as labelRegHeader and a change
		// to either one's alignment changes both. That is why alignment is set back to MiddleRight
		// after each centred label.
		GUIStyle labelRegName = labelRegHeader;

        GUI.Label(namePos, getTxtUsername()+":", labelRegName);
        

		GUIStyle labelRegField = new GUIStyle(mo.getGUISkinBox());
		labelRegField.alignment = TextAnchor.MiddleLeft;
		labelRegField.font = mo.getCurrentFont();
		labelRegField.normal.textColor = Color.white;
		labelRegField.wordWrap = true;

        namePos.x += 210f;
        namePos.y += 4f;
		namePos.width = 300f;
		GUI.SetNextControlName ("getIxleniaName");
		reg_name = GUI.TextField(namePos, reg_name, 25, labelRegField);

		// Strip away adurational ||
		reg_name = reg_name.Replace("|","");
		// Tabs and spaces are removed along with "|" on every GUI pass, so such characters
		// disappear as soon as they are typed. The length limit of 25 above applies before this
		// filtering.
		reg_name = reg_name.Replace("\t","");
        reg_name = reg_name.Replace(" ", "");

		
		
		// namePos works as a cursor: each new row moves down 64 pixels and back to the left
		// column.
		namePos.y += 64f;
		namePos.x -= 210f;

		namePos.width = 80f;
		GUI.Label(namePos, getTxtPassword()+":", labelRegName);
        namePos.x += 90f;
        namePos.y += 4f;
        namePos.width = 200f;
        GUI.SetNextControlName("getIxleniaPass");
        reg_pass = GUI.PasswordField(namePos, reg_pass,'*', 25, labelRegField);
		
		// Strip away adurational ||
		reg_pass = reg_pass.Replace("|","");
		reg_pass = reg_pass.Replace("\t","");
        reg_pass = reg_pass.Replace(" ", "");
		
		
		namePos.x += 200f;

        namePos.width = 80f;
		labelRegHeader.alignment = TextAnchor.MiddleCenter;
		GUI.Label(namePos, getTxtAgain(), labelRegHeader);
		labelRegHeader.alignment = TextAnchor.MiddleRight;
        namePos.x += 80f;
        namePos.width = 200f;
        GUI.SetNextControlName("getIxleniaPassAgain");
        reg_passAgain = GUI.PasswordField(namePos, reg_passAgain, '*', 25, labelRegField);
		
		// Strip away adurational ||
		reg_passAgain = reg_passAgain.Replace("|","");
		reg_passAgain = reg_passAgain.Replace("\t","");
        reg_passAgain = reg_passAgain.Replace(" ", "");
		
		namePos.x = 20f;
		namePos.width = 200f;
		namePos.y += 64f;
		GUI.Label(namePos, getTxtEmail()+":", labelRegName);


		namePos.x += 210f;
        namePos.y += 4f;
		namePos.width = 300f;
		GUI.SetNextControlName ("getIxleniaEmail");
		reg_email = GUI.TextField(namePos, reg_email, 25, labelRegField);
		
		// Strip away adurational ||
		reg_email = reg_email.Replace("|","");
		reg_email = reg_email.Replace("\t","");
        reg_email = reg_email.Replace(" ", "");
		
		
		namePos.x = rpos.width*0.5f-100f;
		namePos.width = 200f;
		namePos.y += 96f;
		labelRegHeader.alignment = TextAnchor.MiddleCenter;
		GUI.Label(namePos, getTxtSerialNumber(), labelRegHeader);
		namePos.x = 40f;
        namePos.y += 36f;
		
		
		// Each serial field gets its own maximum length rRatio and its own width. x advances by
		// the previous field's width plus a 10-pixel gap; for example, field 1 starts 110 pixels
		// after the 100-pixel field 0, and field 2 starts 140 after the 130-pixel field 1.
		int rRatio = 6;
		for (int i = 0; i < reg_serials.Length; i++) {

			switch(i) {
			case 0:
				rRatio = 6; 
				namePos.width = 100f;
				break;
			case 1:
				rRatio = 8;
				namePos.width = 130f;
				namePos.x += 110f;
				break;
			case 2:
				rRatio = 6;
                namePos.width = 100f;
                namePos.x += 140f;
				break;
			case 3:
				rRatio = 4;
                namePos.width = 80f;
                namePos.x += 110f;
				break;
			case 4:
                rRatio = 6;
                namePos.width = 100f;
				namePos.x += 90f;
				break;
			}
			
			string controlID = "serialNum" + i;
			GUI.SetNextControlName (controlID);
			reg_serials[i] = GUI.TextField(namePos, reg_serials[i], rRatio, labelRegField);
			// Strip away adurational ||
			reg_serials[i] = reg_serials[i].Replace("|","");
			reg_serials[i] = reg_serials[i].Replace("\t","");
            reg_serials[i] = reg_serials[i].Replace(" ", "");
			// Upper-casing comes after filtering, so the length checks below see the final text.
			reg_serials[i] = reg_serials[i].ToUpper();

			// When field i first reaches its full length, focus jumps to field i+1, and
			// reg_nextSerial[i] records this so focus is not forced again on later passes.
			// Shortening the field clears the flag, so filling it again moves focus again. Field 4
			// never moves focus.
			if (!reg_nextSerial[i] && reg_serials[i].Length == rRatio && i < 4) {
				controlID = "serialNum" + (i+1);
				GUI.FocusControl(controlID);
				reg_nextSerial[i] = true;
			} else if (reg_serials[i].Length < rRatio) {
				reg_nextSerial[i] = false;
			}
		}
		

      GUIStyle cbuttonStyle = new GUIStyle(mo.getGUISkinBox());


        //ButtonText
        cbuttonStyle.alignment = TextAnchor.MiddleCenter;
        cbuttonStyle.font = mo.getCurrentFont();
        cbuttonStyle.normal.textColor = Color.white;
        cbuttonStyle.wordWrap = true;


         // Unity's mouse y counts from the bottom of the screen while GUI rectangles count from
         // the top, so y is flipped. The button rectangle is also shifted by the window position
         // so both are in screen space for the hover test.
         Vector3 k = Input.mousePosition;
         k.y = Screen.height - k.y;
         Rect ybutPos = new Rect(rpos.width * 0.5f - 32f, rpos.height - 80f, 64f, 32f);

         Rect nAbsoluteBox = ybutPos;
         nAbsoluteBox.x += rpos.x;
         nAbsoluteBox.y += rpos.y;

         if (mo.isMouseOverButton(k, nAbsoluteBox))
         {
             cbuttonStyle.normal.textColor = Color.black;
         }

        // Because && short-circuits, validRegister runs only on a click. On failure it sets
        // reg_error and focus, and the form stays open.
        if (GUI.Button(ybutPos, getYes(), cbuttonStyle) && validRegister()) {

			loadingScreen ld = (loadingScreen) GameObject.Find("_stuff").GetComponent(typeof(loadingScreen));
			ld.Enabled = true;
			registerIxlenia = false;
			reg_serial = "";
			// Joins the five fields back into reg_serial with no separators before sending.
			for (int j = 0; j < reg_serials.Length; j++) {
				reg_serial += reg_serials[j];
			}
			saveUserPass(reg_name, reg_pass);
			if (!connected) {
				connected = true;
			}
			net.serverType(KHTTPServer.AUTH);
			net.register (reg_name, reg_pass, reg_serial, reg_email);
			registerSent = true;
		}
		
		if (hasFocusNow) {
			GUI.FocusControl("getIxleniaName");
		}
		// Makes the error blink once reg_error is longer than one character. Each time regblink
		// passes, drawError flips; the error is hidden for 0.8 seconds and then shown for 1.5
		// seconds.
		if (reg_error.Length > 1) {
			if (regblink < Time.time) {
				drawError = !drawError;
				if (!drawError) {
					regblink = Time.time + 0.8f;
				} else {
					regblink = Time.time + 1.5f;
				}
			}
			if (drawError) {
				labelRegHeader.alignment = TextAnchor.MiddleCenter;
					        
				Color rErrTextCol = Color.red;
				
				labelRegHeader.normal.textColor = rErrTextCol;
                Rect kferrpos = new Rect(12f, rpos.height - 225f, rpos.width - 20f, 64f);

		        GUI.Label (kferrpos, reg_error, labelRegHeader);
			}
		}
	}
	
    /// <summary>
    /// Runs the checks in form order and stops at the first failure, setting reg_error and moving
    /// focus to that field. Name and password need at least 4 characters after filtering, and the
    /// serial fields must be exactly 6, 8, 6, 4 and 6 characters long.
    /// </summary>
    private bool validRegister() {
		if (reg_name.Length < 4) {
			reg_error = getTxtInvalidName();
            GUI.FocusControl("getIxleniaName");
			return false;
		}
		if (reg_pass.Length < 4) {
			reg_error = getTxtInvalidPass();
            GUI.FocusControl("getIxleniaPass");
			return false;
		}
		if (!reg_pass.Equals(reg_passAgain)) {
			reg_error = getTxtInvalidPassNoMatch();
            GUI.FocusControl("getIxleniaPassAgain");
			return false;
		}
		if (reg_email.Length < 4 || !isEmail(reg_email)) {
                      GUI.FocusControl("getIxleniaEmail");
					reg_error = getTxtInvalidEmail();
			return false;
		}
		for (int i = 0; i < reg_serials.Length; i++) {
			int rRatio = 6;
			
			switch(i) {
			case 0:
				rRatio = 6;
				break;
			case 1:
				rRatio = 8;
				break;
			case 2:
				rRatio = 6;
				break;
			case 3:
				rRatio = 4;
				break;
			case 4:
				rRatio = 6;
				break;
			}
			
			if (reg_serials[i].Length != rRatio) {
				reg_error = getTxtInvalidSerial();
				string controlID = "serialNum" + i;
				GUI.FocusControl(controlID);
				return false;
			}
		}
		return true;
	}
	
	private bool isEmail(string inputEmail) {
      
		 string strRegex = @"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}" +
             @"\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\" +
             @".)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
      Regex re = new Regex(strRegex);
      if (re.IsMatch(inputEmail))
          return true;
      else
          return false;
     
    }
	
	/// <summary>
	/// Runs only when httpM is absent. The name, password and serial stay empty strings if their
	/// lookups fail. The first connection clears hasUID, so the first request is a full auth to the
	/// start screen in story, open-world, friendly mode; later requests, once hasUID is set, use
	/// authKMF. keyRequestSent is set in both cases.
	/// </summary>
	private void sendKeyRequest() {
		if (!httpM) {
		string a_name = "";
		string a_pass = "";
		string a_serial = "";
		StringBuilder username = new StringBuilder(1024);
			StringBuilder password = new StringBuilder(1024);
			if (getUserNamePasswd(username,password)) {
				a_name = username.ToString();
				a_pass = password.ToString();
			}

			StringBuilder serial = new StringBuilder(1024);
			if (getSerial(serial)) {
				a_serial = serial.ToString();
			}

			if (!connected) {
				connected = true;
				hasUID = false;
			}
			if (!hasUID) {
				net.serverType(KHTTPServer.AUTH);
				net.auth(a_name, a_pass, a_serial, "StartScreen", GameBoard.GAMETYPES.STORY, GameBoard.MAPTYPES.OPENWORLD, GameBoard.MODETYPES.FRIENDLY, "");
			} else {
				net.serverType(KHTTPServer.AUTH);
				net.authKMF (a_name, a_pass, a_serial);
				
			}
		
		keyRequestSent = true;
		}
	}

	 /// <summary>
	 /// Clones headCam under the parent and adjusts the avatarCam child by matching substrings of
	 /// the parent's name. It then mounts the clone on the "Head" point through KWASAnimate and
	 /// returns the child Camera. A null parent returns null.
	 /// </summary>
	 public Camera spawnHeadCam(Transform theParent) {
		if (!theParent) {
			return null;
		}
		KWASAnimate ka = (KWASAnimate) theParent.gameObject.GetComponent(typeof(KWASAnimate));
		// zAdjust is added to avatarCam's z below. The name tests are tried in order and the first
		// match wins; for example, a name containing "SkeletonLord" gets 0.5.
		float zAdjust = 0.1f;
		if (theParent.gameObject.name.IndexOf("Imp_King(Clone)") > -1) {
			zAdjust = 0.2f;
		} else if (theParent.gameObject.name.IndexOf("cmdr_Commander(Clone)") > -1) {
			zAdjust = 0.2f;
		} else if (theParent.gameObject.name.IndexOf("ShadowBoss") > -1) {
			zAdjust = 0.2f;
		} else if (theParent.gameObject.name.IndexOf("ShadeBoss") > -1) {
			zAdjust = 0.2f;
		} else if (theParent.gameObject.name.IndexOf("Boss") > -1) {
			zAdjust = 0.2f;
		} else  if (theParent.gameObject.name.IndexOf("StoneBoss") > -1) {
			zAdjust = 0.2f;
		} else if (theParent.gameObject.name.IndexOf("Champion") > -1) {
			zAdjust = 0.2f;
		} else if (theParent.gameObject.name.IndexOf("SkeletonBoneWarrior") > -1) {
			zAdjust = 0.2f;
		} else if (theParent.gameObject.name.IndexOf("SkeletonLord") > -1) {
			zAdjust = 0.5f;
		} else if (theParent.gameObject.name.IndexOf("Imp_Shaman") > -1) {
			zAdjust = 0.5f;
		} else if (theParent.gameObject.name.IndexOf("wraith_") > -1) {
			zAdjust = 0.5f;
		}
		
		GameObject headCamObj = (GameObject) UnityEngine.Object.Instantiate(headCam);
		headCamObj.transform.parent = theParent;
		headCamObj.transform.position = Vector3.zero;
		headCamObj.transform.rotation = Quaternion.identity;

		Transform avatarCam = headCamObj.transform.Find("avatarCam");

		if (theParent.gameObject.name.IndexOf("Imp_") > -1  || 
		    theParent.gameObject.name.IndexOf("ninja_") > -1 ||
		    theParent.gameObject.name.IndexOf("wraith_") > -1) {
			// Imp, ninja and wraith cameras are rolled to z = 270 degrees, and wraiths are also
			// set to y = 160 and x = 0.
			Vector3 camRot = avatarCam.rotation.eulerAngles;
			if (theParent.gameObject.name.IndexOf("wraith_") > -1) {
				camRot.y = 160f;
				camRot.x = 0f;
			}
			camRot.z = 270f;
			avatarCam.localRotation = Quaternion.Euler(camRot);
		}

		
		Vector3 rPos = avatarCam.position;
		rPos.z += zAdjust;
		// For wraiths, y and x are replaced with fixed values, so only z keeps the value read
		// above.
		if (theParent.gameObject.name.IndexOf("wraith_") > -1) {
			rPos.y = 0.03f;
			rPos.x = -0.15f;
		}
		avatarCam.localPosition = rPos;
		ka.mount(headCamObj.transform, "Head");
		Camera rHeadCam = (Camera) headCamObj.GetComponentInChildren(typeof(Camera));
		if (theParent.gameObject.name.IndexOf("Skeleton") > -1 ||
		    theParent.gameObject.name.IndexOf("Imp_King") > -1 ||
		    theParent.gameObject.name.IndexOf("wraith_") > -1  ||
		    theParent.gameObject.name.IndexOf("Imp_Shaman") > -1) {


		
		
			// The mask bits 1, 1024 and 32768 limit this camera to layers 0, 10 and 15.
			int theCullingMask = 	1;
			theCullingMask = theCullingMask + 1024;
			theCullingMask = theCullingMask + 32768;
			rHeadCam.cullingMask = theCullingMask;
		}
      
	    // Clearing only the depth keeps the colour already drawn by other cameras, so this view
	    // draws on top of them.
	    rHeadCam.clearFlags = CameraClearFlags.Depth;
		
		return rHeadCam;
	 }


     //Henchman stuff

    

	
	public bool getHenchieAttack() {
		// Before returning, brings henchieAttack in line with whether the henchman's weapon is
		// mounted.
		if (henchmanKC) {
			if (!henchieAttack && henchmanKC.IsWeaponMounted()) {
				setHenchieAttack(true);
			} else if (henchieAttack && !henchmanKC.IsWeaponMounted()) {
				setHenchieAttack(false);
			}
		}
		
		return henchieAttack;
	}
	
 	public void setHenchieAttack(bool inBool) {

		henchieAttack = inBool;
		// Toggles the weapon only when its mounted state differs from the requested mode, so
		// calling again with the same value does not flip it back.
		if (henchieAttack && !henchmanKC.IsWeaponMounted()) {
			henchmanKC.toggle_Weapon();
		} else if (!henchieAttack && henchmanKC.IsWeaponMounted()) {
			henchmanKC.toggle_Weapon();
		}
		
	}
	
	public bool hasHenchman() {
		if (henchManClone != null) {
			return true;
		}
		return false;
			
	}
	
	public bool henchmanIsRange() {
		if (henchmanKA && henchmanKA.isRangeFighter) {
			return true;
		}
		return false;
	}
	
	public Camera getHenchmanCam() {
		if (henchManClone) {
			return (Camera) henchManClone.GetComponentInChildren(typeof(Camera));
		}
		return null;
	}
	
	public AvatarHudCam getHenchmanAHC() {
		if (henchManClone) {
			return (AvatarHudCam) henchManClone.GetComponentInChildren(typeof(AvatarHudCam));
		}
		return null;
	}
	
	public GameObject getHenchman() {
		if (henchManClone) {
			return henchManClone;
		}
		return null;
	}

	public IxleniaAttack getHenchKA() {
        return henchmanKA;
	
	}
	
	public bool IsHenchieDead() {
		// Having no henchman attack component counts as dead.
		if (!henchmanKA) {
			return true;
		} else if (henchmanKA.IsDead()) {
			return true;
		}
		return false;
	}

	public IxleniaControls getHenchKC() {
		return henchmanKC;
	}
	
	/// <summary>
	/// Destroys the clone and clears all four henchman references together, so accessors that check
	/// henchManClone or henchmanKA see no henchman.
	/// </summary>
	public void clearHenchMan() {
		henchMan = null;
		if (henchManClone != null) {
			Destroy(henchManClone);
		}
		henchManClone = null;
		henchmanKA = null;
		henchmanKC = null;
	}

	private void placeHenchie ()
	{
        if (henchManClone)
        {
            // The target point is 1 unit behind the current character, in its local space.
            Vector3 newHenchPos = getCurrentIxlenia(0).transform.TransformPoint(-1 * Vector3.forward);

            // The summed bits select layers 0, 1, 9, 10, 11, 13, 14, 18 and 19 for the ground
            // test.
            int rayMask = 1;
            rayMask = rayMask + 2;
            rayMask = rayMask + 512;
            rayMask = rayMask + 1024;
            rayMask = rayMask + 2048;
            rayMask = rayMask + 8192;
            rayMask = rayMask + 16384;
            rayMask = rayMask + 262144;
            rayMask = rayMask + 524288;
            RaycastHit ci = new RaycastHit();

            Vector3 henchPos = newHenchPos - Vector3.up * 10f;
            Vector3 henchPos2 = newHenchPos + Vector3.up * 4f;
            // Casts a line from 4 units above the target point to 10 below it. On a hit, y becomes
            // the hit point plus 0.01 so the henchman stands just on the surface; with no hit, the
            // character-relative height is kept.
            if (Physics.Linecast(henchPos2, henchPos, out ci, rayMask))
            {
                newHenchPos.y = ci.point.y;
                newHenchPos.y += .01f;
            }
            henchManClone.transform.position = newHenchPos;
        }
	}



	
}
