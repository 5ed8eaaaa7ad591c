/*
 * Drives one combat character, which is the player, a network player, a henchman or an AI monster
 * depending on its tag and on flags set from outside. Start links the sibling components and the
 * scene objects found by name (_PlayerSelect, _stuff, _KWAS_GameObj, Player_Camera) and registers
 * the character with the PlayerTracker. Update runs the player's timed strike meter, and
 * FixedUpdate turns the player or AI fire flag into an attack on the controls component. DidSwing
 * resolves a swing either as a projectile or as ApplyDamage calls on nearby actors, breakables and
 * spawners. ApplyDamage settles facing, blocks, cooldowns and the armour roll before setDamage
 * lowers health, pays XP and starts hit, ragdoll or death handling. Selectable characters pass
 * health changes to MouseOver3D and read the result back from IxleniaSelect, and a six-second
 * grace after Start and rez blocks damage.
 */
using UnityEngine;
using System.Collections;

[RequireComponent (typeof (AudioSource))]

public class IxleniaAttack : MonoBehaviour {

	/// <summary>
	/// Chooses which child under playerMapIcon setMapIcon switches on.
	/// </summary>
	public enum MapIcon: int
	{
		Player,
		Team,
		Enemy
	}
	
	/// <summary>
	/// Compared with other actors' team IDs for map icons and for collision ignoring. Start sets -1
	/// for objects tagged enemy unless setTeamID already ran.
	/// </summary>
	private int		teamID;
	public bool IsMadeOfBones;
	/// <summary>
	/// Picks the per-level stat growth in applyMonsterBPs. NONE adds no growth.
	/// </summary>
	public enum 	Monsters { NONE = -1, IMP_DEATHKNIGHT, IMP_SCOUT, IMP_MAGE, IMP_SHAMAN, IMP_KING };
	public Monsters aiType = Monsters.NONE;
	
	public GameObject ragDoll;
	public GameObject blockSparks;
	public AudioClip blockSound;
	
	public bool isRangeFighter;
	public GameObject rangeWeapon;
	public GameObject rangeWeapon2;
	public spells.KE_SPELLS rangeSpell;
	public spells.KE_SPELLSTYPE rangeSpellType;
	public string rangeNode;
	/// <summary>
	/// A value of -1 means the node has not been looked up yet. Fire resolves it from rangeNode
	/// through the animator and uses it to lift the projectile's spawn point.
	/// </summary>
	private int rangeNodeIDX = -1;
	public float rangeAttackDist;
	
	public int getRangeNodeIDX()
	{
		return rangeNodeIDX;		
	}
	
	public void setRangeNodeIDX(int inIdx)
	{
		rangeNodeIDX = inIdx;
	}
	
	/// <summary>
	/// Selectable characters reload these from IxleniaSelect every five seconds. Monsters grow them
	/// by level in initMonsterDefaults, which also derives AC, AR, health, mana and stamina from
	/// them.
	/// </summary>
	public float 	Str, Dex, Int, Wis, Con, Lck;
	public float	AC, AR, maxMana, maxStam;
	private float	currMana, currStam;
	public int		Level;
	/// <summary>
	/// Experience this monster still has to give. Start sets it to a tenth of full health, and
	/// setDamage drains it hit by hit.
	/// </summary>
	private int		XPValue;
	private float	XPValuePercent = 0.1f;
	private float	healthPercent;
	private float	manaPercent;
	private float	stamPercent;
	/// <summary>
	/// Henchmen regenerate in FixedUpdate and pay mana or stamina for each swing in DidSwing.
	/// </summary>
	private bool	isHenchie;
	
	public Vector3						attackPosition;
	public float						attackRadius;
	public float						attackDistance;
	public int							attackHitPoints;
	public int							attackSpellDmg;
	/// <summary>
	/// elementalDamage sets this to 10 × Level + Lck just before its projectiles fire. Start resets
	/// it to 0.
	/// </summary>
	public int							tmpSpellDamage;
	public int							healthPoints;
	/// <summary>
	/// Cap used by setHealth and divisor for every healthPercent calculation.
	/// </summary>
	private int							fullHealthPoints;
	/// <summary>
	/// Slot in IxleniaSelect for selectable characters. Values of -1 or lower keep the character's
	/// own stats, and the IDs -5 and -6 take their own branches in the damage and XP code.
	/// </summary>
	public int							IxleniaSelect_ID;
	
	//melee HUD
	public Texture2D					meleeBG;
	public Texture2D[]					meleeFills;
	public Texture2D[]					meleeGlows;
	public Texture2D					strikeGlow;
	public Texture2D[]					meleeStrike;
	private float						lastUpdateStats;
	/// <summary>
	/// Current strike from 0 to 3, or -1 when there is none. getStrike and the network strike
	/// report it one-based, so 0 there means no strike.
	/// </summary>
	private int 						strikeLevel = -1;
	private int							nextStrikeLevel = -1;
	/// <summary>
	/// Holds 0 to 3 while the cycle key steps through strikes and -1 after a direct strike key. Any
	/// value above -1 hides the meter in doGUI.
	/// </summary>
	private int							cycleAttackStrikeLevel = -1;
	/// <summary>
	/// Raised or lowered by the timing of follow-up presses in Update, and cleared whenever a
	/// strike is cancelled.
	/// </summary>
	private int							comboCount;
	/// <summary>
	/// Number of meter segments filled, from 0 to meleeFills.Length. Passing that length ends the
	/// strike.
	/// </summary>
	private int 						targetFill;
	/// <summary>
	/// Segment index frozen by a follow-up press, or -1 when there is none. comboCount is scored
	/// from it, and getCombo returns it.
	/// </summary>
	private int							targetGlow;
	/// <summary>
	/// Timing window in seconds set by setMaxFillTime. One meter segment takes a quarter of it.
	/// </summary>
	private float						targetFillMaxTime;
	private float						targetFillTimer;
	private float						strikeGlowTimer;
	private int							strikeGlowCount;
	
	private bool						playerFireButton;
	private IxleniaControls				kc;
	private MouseOver3D					mo;
	private SOLTANIASound					ksnd;
	private KWASAnimate					kwas;
	private IxleniaSelect				ks;
	private AIIxleniaShade				AIs;
	private PerformanceTweak			performance;
	
	private bool						enemyFireButton;
	public bool							isPlayer;
	public bool							isNetworkPlayer;
	
	private PlayerTracker				pt;
	private BreakableTracker			bt;
	/// <summary>
	/// Per-attacker hit cooldown, indexed by the attacker's IxleniaSelect slot. Negative slots are
	/// folded to 0 (or to 1 in Fire), so each attacker's hits on this character are spaced
	/// separately.
	/// </summary>
	private float[]						hitTimer = new float[IxleniaSelect.MAXIXLENIAS];
	/// <summary>
	/// Damage is ignored until Time.time passes this value. Start and rez set it six seconds ahead.
	/// </summary>
	private float						startUpDamageTimer;
	
	private bool						teamIDIsSet;
	/// <summary>
	/// One-based strike kept for network reporting. getNetStrike clears it one second after
	/// setNetStrike.
	/// </summary>
	private int							netStrike;
	private float						netStrikeTimer;
	
	//timer var
	private float						lastCycleAttack;
	private float						lastHenchieUpdate;
	private float						lastFireTime;
	private int							swingCount;
	private bool						inSlideAttack;
	public float						lastRangeWeapon2Timer;
	private float						lastKnockBack;
	private float						lastElementalDamageTimer;
	private float						lastHitAniTimer;
	
	private bool						deathFadeInStarted;
	private float						netRemoteStrikeTimer;
	
	//NetHenchies and ControlledHenchies
	private bool						isNetHenchie;
	private bool						isControlledHenchie;
	/// <summary>
	/// Strike handed in through setEnemyStrike for a controlled henchman. FixedUpdate consumes it
	/// and sets it back to -1.
	/// </summary>
	private int							enemyStrikeLevel;
	
	//ai
	private GameObject					ragDollClone;
	
	public float getHealthPercent()
	{
		return healthPercent;
	}
	
	public float getManaPercent()
	{
		return manaPercent;
	}
	
	public float getStamPercent()
	{
		return stamPercent;
	}
	
	public void setIsHenchie(bool inBool)
	{
		isHenchie = inBool;
	}
	
	/// <summary>
	/// Sets both the cap and current health, so it also heals fully. healthPercent keeps its old
	/// value.
	/// </summary>
	public void setFullHealthPoints(int inPoints)
	{
		fullHealthPoints = inPoints;
		healthPoints = inPoints;
	}
	
	public int getFullHealthPoints()
	{
		return fullHealthPoints;
	}
	
	public void setStartUpDamageTimer(float inTime)
	{
		startUpDamageTimer = inTime; 
	}
	
	/// <summary>
	/// Can run twice, because IsAttacking calls it while kc is still null. The kc check turns the
	/// second call into a no-op. The components on _stuff, Player_Camera and the tracker holder are
	/// used without null checks, so those objects must be in the scene.
	/// </summary>
	private void Start()
	{
		tmpSpellDamage = 0;		
		if(kc != null)
			return;
		
		for(int i=0;i < hitTimer.Length;i++)
			hitTimer[i] = 0.0f;
		
		// Takes the inspector health as the cap before any branch below replaces it.
		fullHealthPoints = healthPoints;
		// A team set earlier through setTeamID is kept. Otherwise enemy-tagged objects fall to
		// team -1.
		if(!teamIDIsSet)
			if(gameObject.tag.ToLower().Equals("enemy"))
				teamID = -1;			
		kc = (IxleniaControls)GetComponent(typeof(IxleniaControls));
		
		if(gameObject.tag.ToLower().Equals("player"))
		{
			setIsMainPlayer(true);			
			setMapIcon(MapIcon.Player, false);					
		}
		else 
		{
			chooseMapIcon();
		}				
			
		if(GameObject.Find("_PlayerSelect")) 
			ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));			
		
		performance = (PerformanceTweak)GameObject.Find("_stuff").GetComponent(typeof(PerformanceTweak));
		
		// Selectable characters take health and damage from IxleniaSelect. AI monsters roll their
		// level and stats instead, and their XP pool is a tenth of the rolled health: 105 health
		// gives (int)10.5 = 10 XP.
		if(IxleniaSelect_ID > -1)
		{
			setFullHealthPoints((int)ks.getFullHeal(IxleniaSelect_ID));			
			attackHitPoints = (int)ks.getAttackDamage(IxleniaSelect_ID);
		} else 
		if(!isPlayer && !isNetworkPlayer)
		{
			initMonsterDefaults();	
			AIs = (AIIxleniaShade)GetComponent(typeof(AIIxleniaShade));
			XPValue = (int)(fullHealthPoints * XPValuePercent);
		}
		
		ksnd = (SOLTANIASound)GetComponent(typeof(SOLTANIASound));
		kwas = (KWASAnimate)GetComponent(typeof(KWASAnimate));
		string _name = "_KWAS_GameObj";
		// Walks every GameObject in the scene for a case-insensitive name match, so the cost grows
		// with scene size.
		System.Object[] list = GameObject.FindObjectsOfType( typeof(GameObject) );
		GameObject go = null;
		foreach( GameObject _go in list )
		{
			if (_go.name.ToLower().Equals(_name.ToLower()))
			{
				go = _go;
				break;
			}
		}		

		if(go != null)
		{
			pt = (PlayerTracker)go.GetComponent(typeof(PlayerTracker));			
			bt = (BreakableTracker)go.GetComponent(typeof(BreakableTracker));			
		}
		
		mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		
		// Registration lets other actors' swings, slides and projectiles find this one through the
		// tracker.
		pt.addActor(gameObject, this);
		healthPercent = ((float)healthPoints / (float)fullHealthPoints);
		// A six-second grace during which ApplyDamage, ApplySpellDamage, setDamage and setNetDead
		// do nothing.
		startUpDamageTimer = Time.time + 6.0f;
	}
	
	/// <summary>
	/// pt is still null before Start runs, so the first registration happens in Start and later
	/// ones happen here.
	/// </summary>
	void OnEnable()
	{
		if(pt != null)
			pt.addActor(gameObject, this);
	}

	void OnDisable()
	{
		if(pt != null)
            pt.removeActor(gameObject);
	}
	
	public int getTeamID()
	{
		return teamID;
	}
	
	/// <summary>
	/// Marks the team as set so Start keeps it, then refreshes the map icon.
	/// </summary>
	public void setTeamID(int inID)
	{
		teamID = inID;
		teamIDIsSet = true;
		chooseMapIcon();
	}
	
	/// <summary>
	/// Compares this character's team with the character in IxleniaSelect slot 0, showing the team
	/// icon on a match and the enemy icon otherwise. It does nothing until slot 0 holds a
	/// character, and it passes sizingDone as true, so these calls never rescale the icon.
	/// </summary>
	public void chooseMapIcon()
	{
		if(ks == null && GameObject.Find("_PlayerSelect"))
			ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));		
		
		if(ks.getCurrentIxlenia(0) == null)
			return;
		
		if(gameObject.tag.ToLower().Equals("netplayer"))
			isNetworkPlayer = true;
		
		IxleniaAttack ka = (IxleniaAttack)ks.getCurrentIxlenia(0).GetComponent(typeof(IxleniaAttack));
		if(ka && teamID == ka.teamID)		
			setMapIcon(MapIcon.Team, true);
		else 
			setMapIcon(MapIcon.Enemy, true);			
	}
	
	/// <summary>
	/// Enables the renderer of one child under playerMapIcon. The other icons are left untouched.
	/// With sizingDone false the icon's current scale is multiplied by the map camera's
	/// orthographicSize / 30, so a size of 60 doubles it. Repeated calls with false therefore
	/// compound the scaling.
	/// </summary>
	public void setMapIcon(MapIcon iconType, bool sizingDone)
	{
		Transform maps;
		maps = gameObject.transform.Find("playerMapIcon");
		
		if(maps)
		{
			Transform icon = null;
			switch(iconType)
			{
			case MapIcon.Player:
				icon = maps.Find("player");
				break;
			case MapIcon.Team:
				icon = maps.Find("team");
				break;
			case MapIcon.Enemy:
				icon = maps.Find("enemy");
				break;
			}

			if(icon)
			{
				Camera myCamera = null;

				if(GameObject.Find("MapCamera"))
				{
					myCamera = GameObject.Find("MapCamera").camera;

					if(!sizingDone)
					{
						//set size of icon by camera zoom factor
						float myFactor = myCamera.orthographicSize / 30.0f;
						Vector3 scale;
						scale = icon.localScale;
						scale *= myFactor;						
						icon.localScale = scale;						
					}
					icon.renderer.enabled = true;
				}
			}
		}
	}
	
	/// <summary>
	/// The player is never a ranged fighter, so the player's swings and slides use attackRadius
	/// rather than attackDistance.
	/// </summary>
	public void setIsMainPlayer(bool inBool)
	{
		isPlayer = inBool;
		if(isPlayer)
			isRangeFighter = false;
	}
	
	private void setNetStrike(int Strike)
	{
		netStrike = Strike;
		netStrikeTimer = Time.time + 1.0f;
	}
	
	/// <summary>
	/// Returns the stored strike but zeroes it once its second is over. A stale value is returned
	/// one last time before reads give 0.
	/// </summary>
	public int getNetStrike()
	{
		int tmp = netStrike;
		if(netStrikeTimer < Time.time)
			netStrike = 0;
		return tmp;
	}
	
	/// <summary>
	/// Maps strikeLevel 0, 1, 2 and 3 to windows of 2.0, 1.9, 1.75 and 1.5 seconds. A value of -1
	/// or any other keeps the previous window. It also sends the player's strike FX and records
	/// strikeLevel + 1 as the network strike, so -1 becomes 0.
	/// </summary>
	private void setMaxFillTime()
	{
		switch(strikeLevel)
		{
		case 0://C
			targetFillMaxTime = 2.0f;
			break;
		case 1://B
			targetFillMaxTime = 1.9f;
			break;
		case 2://A
			targetFillMaxTime = 1.75f;
			break;
		case 3://P
			targetFillMaxTime = 1.5f;
			break;
		}
		
		if(mo != null)
			if(isPlayer)
				mo.setStrikeFX(strikeLevel);
		
		setNetStrike(strikeLevel+1);
	}
	
	/// <summary>
	/// Draws the player's strike meter in a centred 512×64 group 100 pixels from the top. It draws
	/// the filled segments first, then the frame over them, the frozen glow, the strike label, the
	/// combo number and a marker that moves 28 pixels per strikeGlowCount. Nothing is drawn in
	/// cycle mode or when no strike is running.
	/// </summary>
	public void doGUI()
	{		
		if(cycleAttackStrikeLevel > -1)
			return;
		
		if(isPlayer)
		{
			if(strikeLevel > -1 && kc != null)
			{				
				GUIStyle 	guiStyle;
				guiStyle = new GUIStyle();
				
				Rect rOuter = new Rect(((Screen.width * 0.5f) - 256.0f), 100.0f, 512.0f, 64.0f);				
				Rect r = new Rect(0.0f, 0.0f, 512.0f, 64.0f);
				
				GUI.BeginGroup(rOuter);
				
				// Update resets targetFill once it passes meleeFills.Length, so every index used
				// here stays inside the array.
				for(int i=0;i < targetFill;i++)
					GUI.Box(r, meleeFills[i], guiStyle);
									
				GUI.Box(r, meleeBG, guiStyle);
				
				if(targetGlow > -1)
					GUI.Box(r, meleeGlows[targetGlow], guiStyle);
				
				r.y = 8.0f;				
				GUI.Box(r, meleeStrike[strikeLevel], guiStyle);

				// Shifts the combo number one pixel for two-digit counts.
				if(comboCount < 10)
					r.x = 484.0f;
				else
					r.x = 485.0f;
				
				r.y = 16.0f;				
				mo.printLevel(guiStyle, r, comboCount);
				
				r.y = 33.0f;				
				r.x = 198.0f + (strikeGlowCount * 28.0f);
				GUI.Box(r, strikeGlow, guiStyle);
						
				GUI.EndGroup();				
			}
		}
	}
	
	/// <summary>
	/// Restores a downed character in place. It restarts the damage grace, frees the controls,
	/// refills health, mana and stamina, and turns the renderers back on. Selectable characters
	/// refill through IxleniaSelect and MouseOver3D, and others through setHealth, setMana and
	/// setStam.
	/// </summary>
	public void rez(bool unEquipWeapon)
	{
		// Stopping coroutines here cancels a pending DeathFadeIn or DestroyIn before it can remove
		// the object.
		StopAllCoroutines();
		deathFadeInStarted = false;
		startUpDamageTimer = Time.time + 6.0f;
		
		kc.setNoControl(false);
		kc.setVertOverRideKey(0.0f);
		kc.setHorzOverRideKey(0.0f);
		kc.setVertSpeed(0.0f);
		kc.setMoveSpeed(0.0f);
		
		healthPoints = fullHealthPoints;
		kwas.setAnimation(kwas.getAnimIdx(KWASEngine.KE_ANIMATIONINDEX.KE_root), true, 1.0f);
		if(IxleniaSelect_ID > -1)
		{
			fullHealthPoints = (int)ks.getFullHeal(IxleniaSelect_ID);			
			attackHitPoints = (int)ks.getAttackDamage(IxleniaSelect_ID);
			healthPoints = (int)ks.getFullHeal(IxleniaSelect_ID);
			mo.setHealthLevel(IxleniaSelect_ID, healthPoints);
			mo.setManaLevel(0, ks.getFullMana(0));
			mo.setStamLevel(0, ks.getFullStam(0));
		} else
		{
			// setHealth adds its argument and clamps to the cap, so passing the full amount leaves
			// health at full.
			setHealth(fullHealthPoints);
			setMana((int)maxMana);
			setStam((int)maxStam);
		}
		
		MeshRenderer meshRender;
		meshRender = (MeshRenderer)gameObject.GetComponent(typeof(MeshRenderer));
		
		meshRender.enabled = true;
		
		// With unEquipWeapon set, a mounted weapon is toggled off through mountWeapon and the
		// renderers under sheth are shown.
		if(unEquipWeapon)
		{
			if(kc.IsWeaponMounted())
				kwas.mountWeapon();
			if(gameObject.transform.Find("sheth"))
			{
				Component[] modArray;
				modArray = ((Component)gameObject.transform.Find("sheth")).gameObject.GetComponentsInChildren(typeof(MeshRenderer));
				foreach (Component mod in modArray)
				{					
					meshRender = (MeshRenderer)mod;
					meshRender.enabled = true;
				}
			}
		}
		
		// Only child renderers whose object names contain bracer or ear are shown again, matched
		// by substring.
		Component[] componentArray = gameObject.GetComponentsInChildren(typeof(MeshRenderer));
		if(componentArray != null && componentArray.Length > 0)
		{
			for(int i=0;i < componentArray.Length;i++)
			{
				meshRender = (MeshRenderer)componentArray[i];
				if(meshRender.gameObject.name.IndexOf("bracer") > -1 ||				 
				   meshRender.gameObject.name.IndexOf("ear") > -1)
				{
					meshRender.enabled = true;
				}
			}
		}
		
		if(gameObject.tag.ToLower().Equals("player"))
		{
			setMapIcon(MapIcon.Player, true);
		} else {
			chooseMapIcon();
		}
		
		if(ragDollClone)
			Destroy(ragDollClone);
		ragDollClone = null;
		
		// Keeps only the yaw, so a character rezzed while tilted stands upright.
		Vector3 tmp;
		tmp = gameObject.transform.rotation.eulerAngles;
        gameObject.transform.rotation = Quaternion.Euler(0.0f, tmp.y, 0.0f);
	}
	
	/// <summary>
	/// Popup callback drawn by MouseOver3D. Mouse y is flipped into GUI coordinates, and xr is the
	/// button rectangle moved by the popup's position so hover tests match where the buttons
	/// appear. In a battle zone, Yes returns to the start screen. Elsewhere, Yes resets the theatre
	/// and casts a rez from the object named rezShrine. Without focus, both buttons draw as grey
	/// boxes that cannot be clicked.
	/// </summary>
	private void yesNo(Rect rpos, bool hasFocus)
	{
		Vector3 mPos = Input.mousePosition;
		mPos.y = Screen.height - mPos.y;
		
		Rect r = new Rect(40.0f, 60.0f, 70.0f, 40.0f);
		Rect xr = r;

		xr.x += rpos.x;
		xr.y += rpos.y;

		GUIStyle toolTipButtonStyle = new GUIStyle(mo.getToolTipStyle());		
		toolTipButtonStyle.alignment = TextAnchor.MiddleCenter;		
		toolTipButtonStyle.font = mo.getFont(0);
		
		GUIStyle guiStyle = new GUIStyle();
		guiStyle.alignment = TextAnchor.MiddleCenter;
		guiStyle.font = mo.getFont(0);		
		guiStyle.normal.textColor = Color.white;
		
		if(ks.inBattleZone)
		{
			Rect titleR = new Rect(15.0f, 30.0f, rpos.width - 25.0f, 20.0f);
			GUI.Label(titleR, "Back to Main Menu?", guiStyle);
		} else {
			Rect titleR = new Rect(15.0f, 30.0f, rpos.width - 25.0f, 20.0f);
			GUI.Label(titleR, "Rez at Shrine?", guiStyle);
		}			
		
		if(!hasFocus)
			toolTipButtonStyle.normal.textColor = Color.gray;
		else if(mo.isMouseOverButton(mPos, xr, null))
			toolTipButtonStyle.normal.textColor = Color.black;
		else 
			toolTipButtonStyle.normal.textColor = Color.white;
		
		if(!hasFocus)
			GUI.Box(r, ks.getYes(), toolTipButtonStyle);
		else if(GUI.Button(r, ks.getYes(), toolTipButtonStyle))
		{
			if(ks.inBattleZone)
			{
				// Unity's Destroy takes effect at the end of the frame, so isDemoMode can still be
				// read on the next line.
				Destroy(ks.gameObject);
				if(ks.isDemoMode)
					Application.LoadLevel("StartScreen_demo");
				else 
					Application.LoadLevel("StartScreen");
			} else {
				GameObject rs = GameObject.Find("rezShrine");
				if(ks)
					ks.resetAllInTheatre(false);
				rezShrine shrine = (rezShrine)rs.GetComponent(typeof(rezShrine));
				shrine.castRez(gameObject);
				mo.stopPopup();
			}
		}

		// The No button sits 100 pixels to the right of Yes, and its hover rectangle moves with
		// it.
		r.x += 100.0f;
		xr.x += 100.0f;
		
		if(!hasFocus)
			toolTipButtonStyle.normal.textColor = Color.gray;
		else if(mo.isMouseOverButton(mPos, xr, null))
			toolTipButtonStyle.normal.textColor = Color.black;
		else 
			toolTipButtonStyle.normal.textColor = Color.white;
		
		if(!hasFocus)
			GUI.Box(r, ks.getNo(), toolTipButtonStyle);
		else if(GUI.Button(r, ks.getNo(), toolTipButtonStyle))
		{
			mo.stopPopup();			
		}					
	}

	/// <summary>
	/// Opens the same Yes/No popup that a dead player can open with Jump.
	/// </summary>
	public void rezAtShrine()
	{
		if(mo != null)
			mo.startPopup(new MouseOver3D.FooCallbackType(yesNo));
	}

	/// <summary>
	/// Per-frame player input. A dead character loses control, and a dead player whose henchman
	/// IxleniaSelect also reports dead can open the rez popup with Jump. Being grabbed clears all
	/// strike state. A player with a weapon mounted runs the strike meter, and one without a weapon
	/// has all strike state cleared every frame.
	/// </summary>
	private void Update()
	{
		if(IsDead())
		{
			kc.setNoControl(true);
			
			if(isPlayer)
				if(ks.IsHenchieDead())
					if(IxleniaInput.input.getKey(IxleniaInput.KI_Keys.Jump))
						mo.startPopup(new MouseOver3D.FooCallbackType(yesNo));	
			return;
		}
		
		if(kwas.IsGrabbed())
		{
			comboCount = 0;
			playerFireButton = false;
			kc.setIsAttacking(false);
			strikeLevel = -1;
			targetGlow = -1;
			targetFill = 0;
			targetFillTimer = 0.0f;
			strikeGlowTimer = 0.0f;
			nextStrikeLevel = -1;
			return;
		}
		
		// A controlled henchman's block key follows its block animation, so the block tests in
		// ApplyDamage see it.
		if(isControlledHenchie)
		{
			if(kwas.IsBlocking())
				kc.setBlockKey(true);
			else 
				kc.setBlockKey(false);
		}

		if(isPlayer)
		{		
			if(kc.IsWeaponMounted())
			{
				//cycle keys 
				if(!kc.IsBusy() && lastCycleAttack < Time.time && IxleniaInput.input.getKey(IxleniaInput.KI_Keys.attackCycle))
				{
					// The cycle key steps strikes 0→1→2→3→0. It can repeat after 15% of the
					// current window, for example 0.3 s when the window is 2.0 s, and each step
					// starts a slide.
					cycleAttackStrikeLevel += 1;
					if(cycleAttackStrikeLevel > 3)
						cycleAttackStrikeLevel = 0;
					
					setMaxFillTime();
					lastCycleAttack = Time.time + (targetFillMaxTime * 0.15f);
					nextStrikeLevel = cycleAttackStrikeLevel;
					StartCoroutine(SlideAttack());
				} else
				//normals
				if(IxleniaInput.input.getButtonDown(IxleniaInput.KI_Keys.strikeLevel1))
				{
					// Each strike key queues its level, leaves cycle mode and starts a slide
					// towards a target in front.
					nextStrikeLevel = 0;
					cycleAttackStrikeLevel = -1;
					StartCoroutine(SlideAttack());
				} else
				if(IxleniaInput.input.getButtonDown(IxleniaInput.KI_Keys.strikeLevel2))
				{
					nextStrikeLevel = 1;
					cycleAttackStrikeLevel = -1;
					StartCoroutine(SlideAttack());
				} else
				if(IxleniaInput.input.getButtonDown(IxleniaInput.KI_Keys.strikeLevel3))
				{
					nextStrikeLevel = 2;
					cycleAttackStrikeLevel = -1;
					StartCoroutine(SlideAttack());
				} else
				if(IxleniaInput.input.getButtonDown(IxleniaInput.KI_Keys.strikeLevel4))
				{
					nextStrikeLevel = 3;
					cycleAttackStrikeLevel = -1;
					StartCoroutine(SlideAttack());
				}

				//advance meter if has strike level
				if(strikeLevel != -1 && targetFillTimer < Time.time)
				{
				    // One segment fills every quarter of the window, so every 0.5 s for strike 0.
				    // With four fill textures, the fifth tick ends the strike, and a queued strike
				    // can then start.
				    targetFillTimer = Time.time + (targetFillMaxTime * 0.25f);
				    targetFill++;
				    if(targetFill > meleeFills.Length)
				    {
				        strikeLevel = -1;
				        targetGlow = -1;
				        targetFill = 0;
				        targetFillTimer = 0.0f;
				        strikeGlowTimer = 0.0f;
				        playerFireButton = false;
				        kc.setIsAttacking(false);
				    }				    
				}

				//rotate through glow strikes
				if(nextStrikeLevel > -1)
				    strikeGlowCount = nextStrikeLevel;
				else if(strikeGlowTimer < Time.time)
				{
				    // Without a queued strike, the marker steps through meleeStrike every eighth
				    // of the window, every 0.25 s for a 2.0 s window, wrapping to 0. A queued
				    // strike pins the marker to its own level instead.
				    strikeGlowTimer = Time.time + ((targetFillMaxTime * 0.25f) * 0.5f);
				    strikeGlowCount++;
				    if(strikeGlowCount > meleeStrike.Length - 1)
				        strikeGlowCount = 0;
				}

				//if we pressed a key set hit time
				if(targetGlow == -1 && nextStrikeLevel > -1)
				{
				    // A follow-up press during a strike freezes the segment before the current
				    // fill and shrinks the window to 0.1 s. The meter then runs out at 0.025 s per
				    // segment, and the queued strike starts. A glow above 0 adds one combo point,
				    // segment 3 adds two, and segment 0 removes one, not going below 0. A press
				    // before any segment fills leaves the glow at -1, so this check repeats on
				    // later frames.
				    targetGlow = targetFill - 1;
				    targetFillMaxTime = 0.1f;
				    if(targetGlow > 0)
				    {
				        comboCount++;
				        if(targetGlow == 3)
				            comboCount++;
				    } else if(targetGlow == 0)
				    {
				        comboCount--;
				        if(comboCount < 0)
				            comboCount = 0;
				    }
				}

				//if strike level is -1, and next is > -1 start new attack
				if(strikeLevel == -1 && nextStrikeLevel > -1)
				{
				    // With no strike running, the queued strike becomes current with fresh timers.
				    // playerFireButton is the flag FixedUpdate reads to attack.
				    strikeLevel = nextStrikeLevel;
				    setMaxFillTime();
				    nextStrikeLevel = -1;
				    playerFireButton = true;
				    targetFillTimer = 0.0f;
				    strikeGlowTimer = 0.0f;
				}

				// In any frame with no active strike, with MouseOver3D stamina below 0.01, or with
				// block held, the strike and the combo are cleared.
				if(!playerFireButton || !(mo.getStamLevel(0) >= 0.01f) || IxleniaInput.input.getKey(IxleniaInput.KI_Keys.block))
				{
				    //turn off strike
				    comboCount = 0;
				    playerFireButton = false;
				    kc.setIsAttacking(false);
				    strikeLevel = -1;
				    targetGlow = -1;
				    targetFill = 0;
				    targetFillTimer = 0.0f;
				    strikeGlowTimer = 0.0f;
				    nextStrikeLevel = -1;
				}
			} else {
				comboCount = 0;
				playerFireButton = false;
				kc.setIsAttacking(false);
				strikeLevel = -1;
				targetGlow = -1;
				targetFill = 0;
				targetFillTimer = 0.0f;
				strikeGlowTimer = 0.0f;
				nextStrikeLevel = -1;
			}
		}
	}

	/// <summary>
	/// One-based, so 0 means no strike.
	/// </summary>
	public int getStrike()
	{
		return (strikeLevel + 1);
	}
	
	public int getComboCount()
	{
		return comboCount;
	}
	
	/// <summary>
	/// Returns the frozen glow segment, -1 when none.
	/// </summary>
	public int getCombo()
	{
		return targetGlow;
	}
	
	/// <summary>
	/// Clearing playerFireButton makes the next Update cancel the player's strike. Clearing
	/// enemyFireButton stops AI attacks in FixedUpdate.
	/// </summary>
	public void cancelFireButton()
	{
		playerFireButton = false;
		enemyFireButton = false;
	}
	
    /// <summary>
    /// Attack driver at physics rate. Henchmen regenerate here, and AI fire flags pick strike
    /// levels and waits. Either fire flag, with kc idle and not moving, then issues a jump or
    /// ground attack. Selectable characters re-read their stats every five seconds.
    /// </summary>
    private void FixedUpdate() 
	{
		if(kc == null)
			return;
		
		// Adds 2 + Level to health, mana and stamina. The timer advances 5 s from its own last
		// value rather than from now. Starting from 0 at 100 s of game time, it fires on 20
		// consecutive steps before it catches up.
		if(isHenchie && lastHenchieUpdate < Time.time)
		{
		    setHealth(2 + Level);
		    setMana(2 + Level);
		    setStam(2 + Level);
		    lastHenchieUpdate += 5.0f;
		}
		
		//start of ai skirmish
		if(!isNetworkPlayer && enemyFireButton && !isPlayer && kc.IsWeaponMounted())
		{
			// While a controlled henchman is mid-attack or sliding, its decision timer keeps being
			// pushed 0.2 s ahead.
			if(isControlledHenchie)
				if(kwas.InAttackAni() || inSlideAttack)
					targetFillTimer = Time.time + 0.2f;
			
			//controlled henchies strike on the level they were given
			if(isControlledHenchie && (!kc.IsMoving() || kc.IsJumping()) &&
			   !kc.IsBusy() && !kc.getBlockKey() && !IsHit() && !IsDead() && !kwas.IsBlocking())
			{
				// Needs over 5% stamina and mana. Strike 2 waits 75% of its window and strike 3
				// waits half of it, while strikes 0 and 1 wait the full window. Strike 3 waits 1.5
				// × 0.5 = 0.75 s.
				if(enemyStrikeLevel > -1)
				{
					kc.setIsAttacking(false);
					if(stamPercent > 0.05f && manaPercent > 0.05f)
					{
						if(!isRangeFighter)
							StartCoroutine(SlideAttack());
						strikeLevel = enemyStrikeLevel;
						float adjuster = 1.0f;
						switch(strikeLevel)
						{
						case 1:	adjuster = 1.0f;	break;
						case 2:	adjuster = 0.75f;	break;
						case 3:	adjuster = 0.50f;	break;
						case 4:	adjuster = 0.25f;	break;
						}
							
						setMaxFillTime();
						
						// A ranged henchman only shoots while jumping. DidSwing fires at once, the
						// fire flag drops and the timer waits 0.5 s. On the ground it only sets
						// the wait.
						if(isRangeFighter)
						{
							if(targetFillTimer < Time.time)
							{
								if(kc.IsJumping())
								{
									StartCoroutine(DidSwing(strikeLevel));
									targetFillTimer = Time.time + 0.5f;
									enemyFireButton = false;
								}else
									targetFillTimer = Time.time + (targetFillMaxTime * adjuster);
							}
						} else 
						{
							targetFillTimer = Time.time + (targetFillMaxTime * adjuster);				
						}
					}
				}

				// The handed-in strike is consumed even when the stamina or mana check failed.
				enemyStrikeLevel = -1;
			}
			
			// An idle AI draws one random value that both picks the strike, quartering 0 to 1 from
			// strike 3 down to strike 0, and scales the wait. A draw of 0.6 gives strike 1 and a
			// wait of 1.9 × 0.6 = 1.14 s.
			if(!isControlledHenchie && !kwas.InAttackAni() && !kc.IsBusy() && !kc.IsMoving() && targetFillTimer < Time.time)
			{
				kc.setIsAttacking(false);
				float rand = Random.value;
				if(rand < 0.25f)
					strikeLevel = 3;
				else if(rand < 0.50f)
					strikeLevel = 2;
				else if(rand < 0.75f)
					strikeLevel = 1;
				else
					strikeLevel = 0;

				setMaxFillTime();
				targetFillTimer = Time.time + (targetFillMaxTime * rand);
			}

			// A controlled henchman stops firing once its wait has passed, and it waits for a new
			// setEnemyFire.
			if(isControlledHenchie)
			if(targetFillTimer < Time.time)
				enemyFireButton = false;
		}
		//end of ai skirmish
		
		if(!kc.IsBusy() && kc.IsAirAttack() && !kc.IsMoving() && ((isPlayer && playerFireButton) || (!isPlayer && enemyFireButton))) //jump attack
		{
			// A jump attack needs the air-attack state and no movement. The ground branch below
			// needs grounding, checked with a timeout, unless gravity is ignored. Both branches
			// pass the current strike and mark kc busy, so neither fires again until kc is freed.
			kc.setStrike(strikeLevel);
			if(!kc.IsAttacking())
				kc.setIsAttacking(true);
			
			kc.setBusy(true);
		} else
		if(!kc.IsBusy() && ((isPlayer && playerFireButton) || (!isPlayer && enemyFireButton)) &&
		   ((!kc.ignoreGravity && kc.IsGroundedWithTimeout()) || kc.ignoreGravity) && !kc.IsMoving())
		{
			kc.setStrike(strikeLevel);
			if(!kc.IsAttacking())
				kc.setIsAttacking(true);

			kc.setBusy(true);
		}		

		// Moving, or losing the fire flag, cancels the attacking state even after a strike was
		// issued.
		if(kc.IsMoving() || (isPlayer && !playerFireButton) || (!isPlayer && !enemyFireButton))
			kc.setIsAttacking(false);
		
		// Only selectable characters resync, once every five seconds.
		if(IxleniaSelect_ID > -1 && lastUpdateStats < Time.time)
		{
			lastUpdateStats = Time.time + 5.0f;
			updateStats(IxleniaSelect_ID);
		}
	}
	
	//this is only used by humans (player)
	private void updateStats(int id)
	{
		// Reloads everything for slot id from IxleniaSelect, including current health. Spell
		// damage is recomputed as Int × 2 + Wis × 1.2 + Level × 2, so Int 10, Wis 10 and Level 5
		// give 20 + 12 + 10 = 42.
		if(ks == null && GameObject.Find("_PlayerSelect"))
			ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));			

		fullHealthPoints = (int)ks.getFullHeal(id);
		attackHitPoints = (int)ks.getAttackDamage(id);		
		healthPoints = (int)ks.getCurrentHealth(id);
		
		Str = ks.getTotalStr(id);
		Dex = ks.getTotalDex(id);
		Int = ks.getTotalInt(id);
		Wis = ks.getTotalWis(id);
		Con = ks.getTotalCon(id);
		Lck = ks.getTotalLck(id);
		
		Level = ks.getLevel(id);
		
		maxMana = ks.getFullMana(id);
		maxStam = ks.getFullStam(id);
		
		AC = ks.getTotalAC(id);
		AR = ks.getTotalAR(id);
		attackSpellDmg = (int)((Int * 2) + ((Wis * 1.2f) + Level * 2));				
	}
	
	/// <summary>
	/// Turns intrans about its up axis by the full signed angle to the point in one step. The angle
	/// is atan2 of the point's local x over z.
	/// </summary>
	private void RotateTowardsPosition(Transform intrans, Vector3 rotTargetPos)
	{
		//rotate to look at the player
		Vector3 relativePos = intrans.InverseTransformPoint(rotTargetPos);
		
		float angle2 = Mathf.Atan2(relativePos.x, relativePos.z)  * Mathf.Rad2Deg;		
		intrans.Rotate(0.0f, angle2, 0.0f);
		
	}
	
	/// <summary>
	/// Makes go ignore the colliders of dead actors and of any actor whose getActorPos, for this
	/// team and lookForFriend, is not Vector3.zero. Objects without a collider are skipped.
	/// </summary>
	private void ignoreTeamCol(GameObject go, bool lookForFriend)
	{
		if(go.collider == null )
			return;
		
		for(int i=0;i < pt.getActorCount();i++)
		{
			//ignore enemies who are dead
			if(pt.getActorKA(i).IsDead())
			{
				Physics.IgnoreCollision(go.collider, pt.getActor(i).collider);
			}else
			//ignore friends, if not == Vector3.zero
			if(pt.getActorPos(getTeamID(), i, lookForFriend) != Vector3.zero)
			{
				Physics.IgnoreCollision(go.collider, pt.getActor(i).collider);
			}
		}
	}
	
	public void setLastFireTime()
	{
		lastFireTime = Time.time + 0.5f;
	}
	
	public float getLastFireTime()
	{
		return lastFireTime;
	}
	
	/// <summary>
	/// Runs on the character being hit and launches a projectile from the attacker's transform
	/// towards it. It does nothing within 0.5 s of that attacker's last shot, and AI shooters first
	/// snap to face this character. The spawn point is one unit ahead of from.
	/// </summary>
	private void Fire(IxleniaAttack inKA, Transform from)
	{
		if(inKA.getLastFireTime() > Time.time)
			return;
		
		inKA.setLastFireTime();
		
		if(!inKA.isPlayer && !inKA.isNetworkPlayer && !inKA.isControlledHenchie)
			RotateTowardsPosition(from, transform.position);
		
		Vector3 playerPosition = from.TransformPoint(Vector3.forward);

		//offset from hands if a node is posted 
		if(rangeNodeIDX == -1 && rangeNode != null && rangeNode.Length > 0)
			rangeNodeIDX = kwas.getNodeIdx(rangeNode);
		
		// Only the node's height is kept. Without a node the shot rises one unit.
		Vector3 nodeVectors = Vector3.up;
		if(inKA.rangeNodeIDX > -1)
		{
			Vector3[] nodePos = new Vector3[1];
			Quaternion[] nodeRot = new Quaternion[1];
			KWASAnimate tmpKWAS = (KWASAnimate)from.gameObject.GetComponent(typeof(KWASAnimate));			
			tmpKWAS.getDorberaNodeInfo(inKA.rangeNodeIDX, nodePos, nodeRot);
			nodeVectors = nodePos[0];
			nodeVectors.x = 0.0f;
			nodeVectors.z = 0.0f;
		}
		
		// With no second weapon, or a rangeSpell of MAXSPELLS, only rangeWeapon is used, and a
		// null one means no shot. Otherwise each shot is a coin flip. Below 0.5, or with no
		// rangeWeapon, rangeWeapon2 fires. Otherwise rangeWeapon fires with the spell fields
		// temporarily set to MAXSPELLS and PROJECTILE. tmpSpellsEnum and tmpSpellTypeEnum hold the
		// originals for restoring below.
		GameObject rangeObject = null;
		spells.KE_SPELLS tmpSpellsEnum = inKA.rangeSpell;
		spells.KE_SPELLSTYPE tmpSpellTypeEnum = inKA.rangeSpellType;				
		//2 potential weapons check here
		if(inKA.rangeWeapon2 == null || inKA.rangeSpell == spells.KE_SPELLS.MAXSPELLS)
		{
			if(inKA.rangeWeapon == null)//is null or not this is not a projectile weapon
				return;
			
			rangeObject = (GameObject)Object.Instantiate(inKA.rangeWeapon, (playerPosition + nodeVectors), from.rotation);
		} else 
		{
			float rand = Random.value;
			if(inKA.rangeWeapon == null || rand < 0.5f)
			{
				rangeObject = (GameObject)Object.Instantiate(inKA.rangeWeapon2, (playerPosition + nodeVectors), from.rotation);
			} else {
				inKA.rangeSpell = spells.KE_SPELLS.MAXSPELLS;
				inKA.rangeSpellType = spells.KE_SPELLSTYPE.PROJECTILE;
				rangeObject = (GameObject)Object.Instantiate(inKA.rangeWeapon, (playerPosition + nodeVectors), from.rotation);
			}
		}

		projectile proj = (projectile)rangeObject.GetComponent(typeof(projectile));		
		// The projectile also ignores the shooter, the active terrain, and every collider under
		// BattleTheatre.
		if(rangeObject.collider != null)
		{
			//remove folks on team
			ignoreTeamCol(rangeObject, false);
			
			Physics.IgnoreCollision(rangeObject.collider, from.gameObject.collider);
			if(Terrain.activeTerrain)
				Physics.IgnoreCollision(rangeObject.collider, Terrain.activeTerrain.collider);
			GameObject ga = GameObject.Find("BattleTheatre");
			if(ga)
			{
				Component[] modArray = ga.GetComponentsInChildren( typeof(Collider) );
				if(modArray != null && modArray.Length > 0)
				for(int i = 0; i < modArray.Length; i++) {
					Collider mod = (Collider)modArray[i];
					Physics.IgnoreCollision(rangeObject.collider, mod);
				}				
			}			
		}
		
		if(proj)
		{		
			// Shooters with a negative slot share hitTimer entry 1. Lightning is dropped when
			// hitSpellCheck fails or this target's cooldown for the shooter is still running.
			// Otherwise lightning starts a 1.5 s cooldown on the player and 1.0 s on others.
			int idxT = inKA.IxleniaSelect_ID;
			if(idxT < 0)
				idxT = 1;
			//hitTimer

			if(proj.isLightning)
			if(!hitSpellCheck(inKA) || hitTimer[idxT] > Time.time)
			{
				Destroy(rangeObject);
				inKA.rangeSpell = tmpSpellsEnum;
				inKA.rangeSpellType = tmpSpellTypeEnum;
				return;
			}
			
			if(proj.isLightning)
			{
				if(isPlayer)
					hitTimer[idxT] = Time.time + 1.5f;
				else 
					hitTimer[idxT] = Time.time + 1.0f;
			}
			
			// The shooter's spell goes onto the projectile only when it is not MAXSPELLS. With
			// MAXSPELLS the prefab keeps its own values.
			if(inKA.rangeSpell != spells.KE_SPELLS.MAXSPELLS)
			{				
				proj.spell = inKA.rangeSpell;
				proj.spellType = inKA.rangeSpellType;
			}
			
			inKA.rangeSpell = tmpSpellsEnum;
			inKA.rangeSpellType = tmpSpellTypeEnum;
			
			proj.shooterKA = inKA; //needs to be set before Fire so can apply damage changes 
			proj.fireFrom(from, transform);
		}
	}
	
	/// <summary>
	/// Resolves one swing of strike currentAttack. Henchmen pay first. Ranged henchmen pay 5 +
	/// Level/2 + strike in mana, and others pay strike × (Level/2) + 2 × strike in stamina, so
	/// Level 10 at strike 2 costs 10 + 4 = 14 stamina. A controlled ranged henchman with a
	/// rangeWeapon fires an aimed projectile, and everyone else damages what is in reach of
	/// attackPosition.
	/// </summary>
	public IEnumerator DidSwing(int currentAttack)
	{
		Vector3 lookPos = transform.TransformPoint(attackPosition);
		bool firedRange = false;
		
		//store current mana stam this round to adjust target mana stam
		if(isHenchie)
			if(isRangeFighter)
				setMana(-(5 + ((int)(Level * 0.5f)) + currentAttack));
			else 
				setStam(-((currentAttack * ((int)(Level * 0.5f))) + (currentAttack * 2)));
		
		// The spawn point is attackPosition in world space, lifted by the range node's height.
		if(isControlledHenchie && isRangeFighter && (bool)rangeWeapon)
		{
			Vector3 nodeForward = Vector3.zero;
			if(rangeNodeIDX > -1)
			{
				Vector3[] nodePos = new Vector3[1];
				Quaternion[] nodeRot = new Quaternion[1];
				KWASAnimate tmpKWAS = (KWASAnimate)gameObject.GetComponent(typeof(KWASAnimate));
				tmpKWAS.getDorberaNodeInfo(rangeNodeIDX, nodePos, nodeRot);
				nodeForward = nodePos[0];
				nodeForward.x = 0.0f;
				nodeForward.z = 0.0f;
			}
			
			// Strike 3 alternates spawn offsets: two units forward on the first swing, one unit
			// back on the next, then starts over.
			if(currentAttack == 3)
			{									
				//move forward or back based on swingCount
				if(swingCount == 0)
					nodeForward += gameObject.transform.forward * 2.0f;
				else
					nodeForward -= gameObject.transform.forward;
				
				//set swing count or reset for next round
				swingCount++;
				if(swingCount > 1)
					swingCount = 0;
			} else 
			{
				swingCount = 0;
			}
			
			GameObject fObj = (GameObject)Object.Instantiate(rangeWeapon, (lookPos + nodeForward), transform.rotation);
			projectile fObjProj = (projectile)fObj.GetComponent(typeof(projectile));
			
			if(fObj.collider != null)
			{
				Physics.IgnoreCollision(fObj.collider, gameObject.collider);
				if(Terrain.activeTerrain)
					Physics.IgnoreCollision(fObj.collider, Terrain.activeTerrain.collider);
				// The projectile ignores dead actors and every actor on this team, this character
				// included.
				for(int j = 0; j < pt.getActorCount(); j++)
				{
					//remove folks who are dead and team players
					if(pt.getActorKA(j).IsDead() || getTeamID() == pt.getActorKA(j).getTeamID())
						Physics.IgnoreCollision(fObj.collider, pt.getActor(j).collider);
				}
				
				//get damagable objects
				GameObject ga = GameObject.Find("BattleTheatre");
				if(ga)
				{
					Component[] modArray = ga.GetComponentsInChildren( typeof(Collider) );
					if(modArray != null && modArray.Length > 0)
					for(int j = 0; j < modArray.Length; j++) { 
						Collider mod = (Collider)modArray[j];
						Physics.IgnoreCollision(fObj.collider, mod);
					}				
				}					
			}
			
			//attempt aiming at spawning to nearest target
			GameObject target = null;
			// Aims at the actor best aligned in front. A candidate must be within 100 units (10000
			// squared), closer than the last pick, and more than 0.75 along forward (about 41
			// degrees). Actors whose getActorPos is zero are skipped. The projectile then looks at
			// the centre of the target's mesh bounds.
			float dist = 10000.0f;
			float maxDot = 0.0f;
			
			Vector3 pPos;
			Vector3 tPos;
			bool lookForFriends = false;
			for(int j = 0; j < pt.getActorCount(); j++)
			{
				if(pt.getActorKA(j).IsDead() || fObj.collider == null)
					continue;
				//if not Vector3.zero then is not on my team to friends
				if(pt.getActorPos(getTeamID(), j, lookForFriends) == Vector3.zero)
					continue;
				
				pPos = lookPos - pt.getActorPos(getTeamID(), j, lookForFriends);				

				if(pPos.sqrMagnitude < dist)
				{
					Vector3 forward = transform.TransformDirection(Vector3.forward);
					tPos = pt.getActorPos(getTeamID(), j, lookForFriends) - transform.position;
					tPos = tPos.normalized;

					float forDot = Vector3.Dot(forward, tPos);

					float MOE = 0.75f;
					if(maxDot < forDot && forDot > MOE)
					{						
						maxDot = forDot;
						target = pt.getActor(j);
						dist = pPos.sqrMagnitude;
					}
				}					
			}
			
			if(target != null)
			{
				MeshFilter mFilter;
				mFilter = (MeshFilter)target.GetComponent(typeof(MeshFilter));
				fObj.transform.LookAt(target.transform.position + mFilter.mesh.bounds.center);
			}
			
			if(fObjProj)
			{
				fObjProj.shooterKA = this;
				fObjProj.fireAt();
			}
			
			firedRange = true;
		}

		// One loop covers three lists with a single index. count is the largest of the actor,
		// breakable and spawner counts, and each list is touched only while the index is inside
		// it. Reach is attackRadius squared, or attackDistance squared for ranged fighters, so a
		// 2-unit radius compares against 4.
		if(!firedRange)
		{
			//walk actors, breakables and spawners in one pass
			int count = pt.getActorCount();
			if(count < bt.getBreakableCount())
				count = bt.getBreakableCount();
			if(count < pt.getSpawnerCount())
				count = pt.getSpawnerCount();
			
			float dist = attackRadius * attackRadius;
			if(isRangeFighter)
				dist = attackDistance * attackDistance;
			
			for(int j = 0; j < count; j++)
			{
				Vector3 actorPos = pt.getActorPos(teamID, j, false);
				if(actorPos != Vector3.zero)
				{
					Vector3 offSetRadius = lookPos - actorPos;
					// Stops at the first actor whose ApplyDamage returns true, which means that
					// hit became a ranged counterattack. Breakables and spawners at that index and
					// beyond are then not reached.
					if(j < pt.getActorCount() && offSetRadius.sqrMagnitude < dist &&
					   pt.getActorKA(j).ApplyDamage(gameObject, IxleniaSelect_ID, this, attackHitPoints, strikeLevel, comboCount, transform))
						break;
				}
				
				// Breakables take damage only from melee fighters, and spawners only from
				// characters on team 0 or above.
				if(!isRangeFighter && j < bt.getBreakableCount())
					bt.applyDamage(j, transform, attackHitPoints, dist);
				
				if(teamID > -1 && j < pt.getSpawnerCount() && pt.getSpawnerKA(j) != null)
					pt.getSpawnerKA(j).ApplyDamage(IxleniaSelect_ID, this, attackHitPoints, strikeLevel, comboCount, transform);
			}
		}

		// The short wait only makes this a coroutine, since all the work happens before it.
		yield return new WaitForSeconds(0.001f);		
	}
	
	public bool InSlideAttack()
	{
		return inSlideAttack;
	}
	
	/// <summary>
	/// Lunges towards the actor best aligned in front. Targets must be within 10 units (100
	/// squared), or within attackDistance for ranged fighters, and more than 0.75 along forward.
	/// The slide runs only when the pick is outside attackRadius, for at most one second in 0.05 s
	/// steps. Each step turns up to 200 degrees per second and moves a distance that grows 1, 2, 3
	/// … up to 10. inSlideAttack stays true for the whole run.
	/// </summary>
	private IEnumerator SlideAttack()
	{
		inSlideAttack = true;

		Vector3 lookPos = transform.position;
		Vector3 fwd = transform.TransformDirection(Vector3.forward);
		Vector3 offSetRadius = Vector3.zero;
		int actorCount = pt.getActorCount();
		
		//more rangy for ranged attackers
		float range = 100.0f;
		if(isRangeFighter)
			range = attackDistance * attackDistance;
		
		float maxDot = 0.0f;
		float dist = 10000.0f;
		float MOE = 0.75f;
        GameObject target = null;
        for(int i = 0; i < actorCount; i++)
		{
			offSetRadius = lookPos - pt.getActorPos(teamID, i, false);
			float _dist = offSetRadius.sqrMagnitude;
			if(_dist < range && _dist < dist)
			{
				Vector3 hv = pt.getActorPos(teamID, i, false) - lookPos;
				hv = hv.normalized;
				float signDotProduct = Vector3.Dot(fwd, hv);
				
				//only follow enemies in front of player
				if(maxDot < signDotProduct && signDotProduct > MOE)
                {
                    maxDot = signDotProduct;
                    target = pt.getActor(i);
					dist = _dist;
				}
			}
		}
		
		//move character 
		if(target != null && dist > attackRadius * attackRadius)
		{
			//footstep effect
			string audioName = "DirtFootPuffLeft";
			if(isRangeFighter)
				range = attackDistance * attackDistance;
			else range = attackRadius * attackRadius;
			//when the slide stops
			float inRadiusTime = Time.time + 1.0f;
			//slide distance, grows each step
			float inRadiusDistance = 1.0f;
			
			while(inRadiusTime > Time.time && target)
			{
				Vector3 targetPos = target.transform.position;
				offSetRadius = targetPos - lookPos;
				//too far away to slide to
				if(offSetRadius.magnitude > 10.0f)
					break;

				offSetRadius = offSetRadius.normalized;
				RotateTowardsPosition(targetPos, 200.0f);
				
				kc.slideMove(offSetRadius, inRadiusDistance);
				// Grounded steps spawn a footstep effect one unit ahead, and that point becomes
				// lookPos for the next distance check.
				if(kc.IsGrounded())
				{
					GameObject fPuff = (GameObject)Object.Instantiate(ks.LoadResource("FX", audioName, typeof(GameObject)));										
					if(fPuff)
					{
						lookPos = transform.TransformPoint(Vector3.forward);					
						fPuff.transform.position = lookPos;					
					}
				}	
				//if player is close enough quit 
				offSetRadius = transform.position - targetPos;
				if(offSetRadius.sqrMagnitude < range)
					break;
				yield return new WaitForSeconds(0.05f);
				inRadiusDistance += 1.0f;
				if(inRadiusDistance > 10.0f)
					inRadiusDistance = 10.0f;
			}			
		}		
		
		inSlideAttack = false;
	}
	
	/// <summary>
	/// Turns towards the point by at most rotateSpeed × deltaTime degrees per call, so 200 at 0.02
	/// s allows 4 degrees. It returns the full remaining angle.
	/// </summary>
	private float RotateTowardsPosition(Vector3 rotTargetPos, float rotateSpeed)
	{
		//rotate to look at the player
		Vector3 relativePos = transform.InverseTransformPoint(rotTargetPos);
		
		float angle2 = Mathf.Atan2(relativePos.x, relativePos.z)  * Mathf.Rad2Deg;
			
		float step = rotateSpeed * Time.deltaTime;
		float newAngle2 = Mathf.Clamp(angle2, -step, step);
		
		transform.Rotate(0.0f, newAngle2, 0.0f);
				
		return angle2;
	}
	
	public bool IsRightHanded()
	{
		return kwas.isRightHanded;
	}
	
	/// <summary>
	/// Scales damage taken by the player with level. Below level 10 it keeps a tenth, below 20 a
	/// fifth, and below 30 three tenths, so 40 damage becomes 4, 8 or 12. From level 30 it stays
	/// whole.
	/// </summary>
	private int adjustDamage(int inDamage)
	{
		int tmpDamage = inDamage;
		if(Level < 10)
			tmpDamage = (int)(tmpDamage * 0.1f);
		else 
		if(Level < 20)
			tmpDamage = (int)(tmpDamage * 0.2f);
		else 
		if(Level < 30)
			tmpDamage = (int)(tmpDamage * 0.3f);
		return tmpDamage;
	}
	
	/// <summary>
	/// After 0.1 s, hides every renderer under the attacker's weapon child and shows them again 1.8
	/// s later, then destroys the mounted guitar. Without a weapon child the guitar is destroyed at
	/// once.
	/// </summary>
	public IEnumerator mountGuitar(GameObject inAttacker, GameObject guitar, KWASAnimate tmpKWAS)
	{
		Transform guitarShooter = inAttacker.transform.Find("weapon");
		if(guitarShooter != null)
		{
			Component[] modArray = guitarShooter.gameObject.GetComponentsInChildren( typeof(MeshRenderer) );			
      		if(modArray != null)
			{				
				yield return new WaitForSeconds(0.1f);

				MeshRenderer meshRender;
				for(int i = 0; i < modArray.Length; i++)
				{
					meshRender = (MeshRenderer)modArray[i];
					if(meshRender)
						meshRender.renderer.enabled = false;
				}
				
				yield return new WaitForSeconds(1.8f);
				
				for(int i = 0; i < modArray.Length; i++)
				{
					meshRender = (MeshRenderer)modArray[i];
					if(meshRender)
						meshRender.renderer.enabled = true;
				}
			}
		}		
		Destroy(guitar);		
	}
	
	/// <summary>
	/// Called on the character being hit, with inKA as the attacker. It returns true only when an
	/// AI attacker's swing becomes a shot (sonic boom or Fire), which makes DidSwing stop. Every
	/// other outcome returns false, a landed hit included. A hit lands only after the grace, with
	/// this attacker's cooldown expired, with the target not already hit or dead (air attacks skip
	/// that check), and with the attacker facing the target.
	/// </summary>
	public bool ApplyDamage(GameObject inAttacker, int inKS_ID, IxleniaAttack inKA, int inDamage, int inStrikeLevel, int inComboCount, Transform inTransform)
	{		
		if(startUpDamageTimer > Time.time)
			return false;
		
		if(isPlayer && ks.henchieIsControlled)
			return false;
		
		// fireIt stays 1, never below rangeMath, unless an AI attacker has a rangeWeapon2 whose
		// timer has run out. Then a draw below 0.3, or below 0.1 while slot 0 is under level 10,
		// turns the swing into a ranged attack. Ranged AI fighters with any range weapon always
		// take that path.
		float fireIt = 1.0f;
		float rangeMath = 0.3f;
		//is a range fight shoot projectile
		if(ks.getLevel(0) < 10)
			rangeMath = 0.1f;
		
		if(!inKA.isPlayer && !inKA.isNetworkPlayer && !inKA.isControlledHenchie && inKA.rangeWeapon2 != null && inKA.lastRangeWeapon2Timer < Time.time)
			fireIt = Random.value;
		
		if(!inKA.isPlayer && !inKA.isNetworkPlayer && !inKA.isControlledHenchie)
		if(inKA.isRangeFighter || fireIt < rangeMath)
		if(inKA.rangeWeapon != null || inKA.rangeWeapon2 != null)
		{		
			// The next chance for the second weapon comes 5 to 11 seconds later.
			inKA.lastRangeWeapon2Timer = Time.time + 5.0f + (6.0f * Random.value);

			// A rangeWeapon2 named sonicboom casts sonicboomF on the attacker and mounts
			// rangeWeapon 1.5 units up at the attacker's rangeNode. mountGuitar later hides and
			// removes it.
			if(inKA.rangeWeapon2 != null && inKA.rangeWeapon2.name.Equals("sonicboom"))
			{
				spells tmpSpell = (spells)inAttacker.GetComponent(typeof(spells));
				tmpSpell.IsSpell("sonicboomF");
				GameObject guitar = inKA.rangeWeapon;
				Vector3 pos = inAttacker.transform.position;
				GameObject guitarInMouth = (GameObject)Instantiate(guitar, (pos + new Vector3(0.0f, 1.5f, 0.0f)), inAttacker.transform.rotation);
				KWASAnimate tmpKWAS = inAttacker.GetComponent(typeof(KWASAnimate)) as KWASAnimate;
				guitarInMouth.transform.parent = inAttacker.transform;
				tmpKWAS.mount(guitarInMouth.transform, inKA.rangeNode);
				StartCoroutine(inKA.mountGuitar(inAttacker, guitarInMouth, tmpKWAS));
				return true;
			} else {
				Fire(inKA, inTransform);
				return true;
			}			
		}
		
		int KS_ID = inKS_ID;
		int tmpDamage = inDamage;
		// Negative attacker slots use hitTimer entry 0, while the ID checks below still read the
		// unclamped value.
		if(KS_ID < 0) KS_ID = 0;
		
		//reduce damage for easy mobs
		if(performance.isEasyMobs() || ks.isDemoMode || ks.isTutorial)
		{
			// Attacker ID -1 deals half plus one, so 20 becomes 11. Under the same settings the
			// next block multiplies ID -6 by 1.5.
			if(inKS_ID == -1)
			{
				tmpDamage = (int)(tmpDamage * 0.5f) + 1;
			}
		}
		
		//boost damage for hell is on Earth mobs
		if(performance.isEasyMobs() || ks.isDemoMode || ks.isTutorial)
		{
			if(inKS_ID == -6)
			{
				tmpDamage = (int)(tmpDamage * 1.5f);
			}
		}
		
		IxleniaControls inKC = (IxleniaControls)inKA.gameObject.GetComponent(typeof(IxleniaControls));
		if(hitTimer[KS_ID] < Time.time)
		if(inKC.IsAirAttack() || (!IsHit() && !IsDead()))
		{
			Vector3 forward = inTransform.TransformDirection(Vector3.forward);
			Vector3 targetV = transform.position - inTransform.position;			
			targetV = targetV.normalized;
			// A dot below 0 means the attacker faces away from the target, and the hit misses.
			if(Vector3.Dot(forward, targetV) < 0)
				return false;

			//pass block damage by chance, damage resistence by armor, and end timer
			if(!isPlayer && !isNetworkPlayer && !isNetHenchie && !isRangeFighter)
			if(Random.value < 0.3f)
			{
				// On a 30% draw, a melee AI target raises its block for 0.5 s. On easy, demo or
				// tutorial settings, only a target whose own ID is -6 does this.
				if(IxleniaSelect_ID == -6 || ((!performance.isEasyMobs() && !ks.isDemoMode && !ks.isTutorial)))
				{
					kc.setBlockKey(true);
					StartCoroutine(clearOverRideKey(0.5f));
				}
			}
			
			// A living blocker stops the hit when the attacker is inside the front arc, dot above
			// 0.8 (about 37 degrees). The block succeeds 90% of the time, or 30% against strike 3.
			// A block pushes the blocker back, plays sparks and sound one unit ahead, and sets a
			// block pose and nudge from the attacker's handedness and strike, all cleared after
			// 0.6 s.
			if(healthPoints > 0)
			if((isPlayer && kwas.IsBlocking()) || (!isPlayer && kc.getBlockKey()))
			{
				forward = transform.TransformDirection(Vector3.forward);
				//test for arc in front of enemy
				Vector3 tv = inTransform.position - transform.position;
				tv = tv.normalized;
				if(Vector3.Dot(forward, tv) > 0.8f)
				{
					float bPercent = 0.9f;
					if (inStrikeLevel == 3)
						bPercent = 0.3f;
					if(Random.value < bPercent)
					{
						forward = transform.TransformDirection(Vector3.forward);
						kwas.doPush(-8.0f ,inStrikeLevel, inTransform.position);
						bool flipIt = false;
						bool fwdIt = false;
						float lrAdjuster = 0.0f;
						float vertAdjuster = -0.3f;
						if(inKA.IsRightHanded())
						{
							switch(inStrikeLevel)
							{
							case 0:
								flipIt = false;
								lrAdjuster = 0.35f;
								vertAdjuster = -0.1f;
								break;
							case 1:
								flipIt = true;
								lrAdjuster = -0.35f;
								vertAdjuster = -0.1f;
								break;
							case 2:
								flipIt = true;
								lrAdjuster = -0.35f;
								vertAdjuster = -0.1f;
								break;						
							case 3:
								flipIt = false;
								vertAdjuster = 0.0f;
								lrAdjuster = 0.0f;
								fwdIt = true;
								break;
							}							
						} else 
						{
							switch(inStrikeLevel)
							{
							case 0:
								flipIt = true;
								lrAdjuster = -0.35f;
								vertAdjuster = -0.1f;
								break;
							case 1:
								flipIt = false;
								lrAdjuster = 0.35f;
								vertAdjuster = -0.1f;
								break;
							case 2:
								flipIt = false;
								lrAdjuster = 0.35f;
								vertAdjuster = -0.1f;
								break;						
							case 3:
								flipIt = false;
								vertAdjuster = 0.0f;
								lrAdjuster = 0.0f;
								fwdIt = true;
								break;
							}							
						}
						
						if(blockSparks)
							Instantiate(blockSparks, (transform.position + forward), transform.rotation);
						if(blockSound)
							AudioSource.PlayClipAtPoint(blockSound, (transform.position + forward));
						kc.setBlock(flipIt, fwdIt);//right - false, left - true
						kc.setVertOverRideKey(vertAdjuster);
						kc.setHorzOverRideKey(lrAdjuster);						
						StartCoroutine(clearOverRideKey(0.6f));
						return false;
					}
				}
			}

			// hitCheck's bonus is added to the base damage. An active shield can then absorb the
			// total and end the hit.
			int ccResult = hitCheck(inKA, inStrikeLevel, inComboCount);			
			tmpDamage += ccResult;
			
			shieldSpell ssp = (shieldSpell)gameObject.GetComponentInChildren( typeof(shieldSpell) );
			if(ssp && ssp.applyDamage(tmpDamage))
				return false;

			//reduce damage for beginners
	        if (isPlayer)
				tmpDamage = adjustDamage(tmpDamage);
				
			//hit saw sound
			StartCoroutine(ksnd.hitSnd(transform.position));
			
			//hitTimer
			if(isPlayer)
				hitTimer[KS_ID] = Time.time + 1.5f;
			else 
				hitTimer[KS_ID] = Time.time + 1.0f;

			// Air attacks cut the cooldown just set to 40%, so 1.5 s becomes 0.6 s and 1.0 s
			// becomes 0.4 s.
			if(inKC.IsAirAttack())
				hitTimer[KS_ID] = Time.time + ((hitTimer[KS_ID] - Time.time) * 0.4f);
			
			//option ... if has timer then go through collision attack animations else skip it
			bool doKnockBack = false;
			// Strike 3 knocks back at most once every four seconds, and other strikes never knock
			// back.
			if(inStrikeLevel == 3 && lastKnockBack < Time.time)
			{
				lastKnockBack = Time.time + 4.0f;
				kc.setVertOverRideKey(-0.6f);
				StartCoroutine(clearOverRideKey(0.5f));
				doKnockBack = true;
			} else if(inStrikeLevel == 3)
				doKnockBack = false;
			setDamage(inAttacker, tmpDamage, inKS_ID, inStrikeLevel, inTransform.position, doKnockBack);
		}
		return false;
	}
	
	/// <summary>
	/// Decides whether to skip the hit animation. The answer is never at zero health and always
	/// while sheathing. During an attack animation the chance is Wis × 0.01, at least 0.3 for
	/// players and network players, at least 0.1 for others, and at most 0.9, so Wis 45 gives 45%.
	/// </summary>
	private bool doWisdomRoll()
	{
		if(healthPoints == 0)
			return false;

		if(kwas.InSheth())
			return true;
		
		if(kwas.InAttackAni())		
		{
			float wPer = Wis * 0.01f;
			if(wPer > 100.0f)
				wPer *= 0.1f;
			if(isPlayer || isNetworkPlayer)
			{
				if(wPer < 0.3f)
					wPer = 0.3f;
			}
			else
			if(wPer < 0.1f)
				wPer = 0.1f;
			if(wPer > 0.9f)
				wPer = 0.9f;
			
			if(Random.value < wPer)
				return true;
		}
		return false;
	}

	/// <summary>
	/// After the delay, zeroes both override keys and clears the block pose and block key. Several
	/// of these can run at once, and the first to finish clears for all of them.
	/// </summary>
	private IEnumerator clearOverRideKey(float time)
	{
		yield return new WaitForSeconds(time);
		
		kc.setVertOverRideKey(0.0f);
		kc.setHorzOverRideKey(0.0f);
		kc.clearBlock();
		kc.setBlockKey(false);
	}
	
	/// <summary>
	/// Direct damage with no facing test, cooldown, grace, armour roll or shield. Only death, a
	/// controlled henchman, or a 90% block stops it. Network characters send the damage upstream as
	/// damage!1!combo instead of subtracting it.
	/// </summary>
	public void ApplyStraightDamage(int inKS_ID, int inDamage, Transform inTransform)
	{
		if(IsDead())
			return;
		
		if(isPlayer && ks.henchieIsControlled)
			return;
		
		if(healthPoints > 0)
		if((isPlayer && kwas.IsBlocking()) || (!isPlayer && kc.getBlockKey()))
		{
			float bPercent = 0.9f;
			if(Random.value < bPercent)
			{
				kwas.magicShieldFX(true);
				//start shield off coroutine
				StartCoroutine(shieldOff(1.0f));
				return;
			}
		}
		
		int tmpDamage = inDamage;
		
		//hitSnd
		StartCoroutine(ksnd.hitSnd(transform.position));
		
		//damage
		if(isNetworkPlayer || isNetHenchie)
		{
			if(inKS_ID > -1)
			{
				IxleniaAttack tmpKA = (IxleniaAttack)ks.getCurrentIxlenia(inKS_ID).GetComponent(typeof(IxleniaAttack));
				string _damage = tmpDamage + "!1!" + tmpKA.getComboCount();
				ks.httpGP_dam(ks.getCurrentIxlenia(inKS_ID), _damage, gameObject);
			}
		} else 
			healthPoints -= tmpDamage;
		
		//UpdateGui
		if(IxleniaSelect_ID > -1)
		{
			// MouseOver3D applies the change, and health is then read back from IxleniaSelect.
			mo.setHealthLevel(IxleniaSelect_ID, -(tmpDamage));
			healthPoints = (int)ks.getCurrentHealth(IxleniaSelect_ID);		
		}
		
		healthPercent = ((float)healthPoints / (float)fullHealthPoints);		
		if(healthPoints < 0) healthPoints = 0;
		
		StartCoroutine(kwas.DoHitAni(healthPoints, 1, inTransform.position, false));
		
		if(!deathFadeInStarted)
		if(!isPlayer && !isNetworkPlayer && !isNetHenchie)
		if(IsDead())
		{
			deathFadeInStarted = true;
			StartCoroutine(DeathFadeIn(10.0f));
		}
		
		if(IsDead())
            if(kc)
				kc.setNoControl(true);		
	}
	
	/// <summary>
	/// Adds inHeal with no cap here. For selectable characters the value read back from
	/// IxleniaSelect replaces the sum.
	/// </summary>
	public void ApplyHeal(int inHeal)
	{
		if(IsDead())
			return;
		
		int tmpHeal = inHeal;
		
		//hitSnd
		StartCoroutine(ksnd.hitSnd(transform.position));
		
		//heal
		healthPoints += tmpHeal;
		
		//UpdateGui
		if(IxleniaSelect_ID > -1)
		{
			mo.setHealthLevel(IxleniaSelect_ID, tmpHeal);
			healthPoints = (int)ks.getCurrentHealth(IxleniaSelect_ID);		
		}
		
		healthPercent = ((float)healthPoints / (float)fullHealthPoints);		
	}

	/// <summary>
	/// Spell hits skip the facing test, armour roll and cooldown check, but still start the
	/// cooldown. Damage from network players is dropped. Explosive spells knock back at most once
	/// every four seconds and are passed on as strike 3, and others as strike 1.
	/// </summary>
	public void ApplySpellDamage(GameObject inAttacker, int inKS_ID, IxleniaAttack inKA, int inDamage, Transform inTransform, bool inIsExplosive)
	{
		if(startUpDamageTimer > Time.time)
			return;
		
		if(IsDead())
			return;

		bool doKnockBack = inIsExplosive;
		// Non-player targets raise a block on half of the spell hits, under the same easy-setting
		// rule as melee.
		if(!isPlayer && !isNetworkPlayer && !isNetHenchie)
		if(Random.value < 0.5f)
		{
			if(IxleniaSelect_ID == -6 || ((!performance.isEasyMobs() && !ks.isDemoMode && !ks.isTutorial)))
			{
				kc.setBlockKey(true);
				StartCoroutine(clearOverRideKey(0.5f));
			}
		}

		if(healthPoints > 0)
		if((isPlayer && kwas.IsBlocking()) || (!isPlayer && kc.getBlockKey()))
		{
			{
				float bPercent = 0.9f;
				if(Random.value < bPercent)
				{
					kwas.magicShieldFX(true);
					//start shield off coroutine
					StartCoroutine(shieldOff(1.0f));
					// ID -6 targets record the caster as their attacker even when the spell is
					// blocked.
					if(IxleniaSelect_ID == -6)
						AIs.setAttackedBy(inAttacker);
					return;
				}
			}
		}
		
		int KS_ID = inKS_ID;
		int tmpDamage = inDamage;
		if(KS_ID < 0) KS_ID = 0;
		
		if(inKA.isNetworkPlayer)
			return;
		
		//reduce damage for easy mobs
		if(performance.isEasyMobs() || ks.isDemoMode || ks.isTutorial)
		{
			if(inKS_ID == -1)
			{
				tmpDamage = (int)(tmpDamage * 0.5f) + 1;
			}
		}
		
		//boost damage for hell is on Earth mobs
		if(performance.isEasyMobs() || ks.isDemoMode || ks.isTutorial)
		{
			if(inKS_ID == -6)
			{
				tmpDamage = (int)(tmpDamage * 1.5f);
			}
		}
		
		shieldSpell ssp = (shieldSpell)gameObject.GetComponentInChildren( typeof(shieldSpell) );
		if(ssp && ssp.applyDamage(tmpDamage))
			return;
		
		// Player spell damage scales by Level × 0.1, divided by ten again once that is above 1.
		// Level 5 takes half, Level 10 takes all of it, and Level 15 takes 15%.
		if(isPlayer)
		{
			float adjuster = (Level * 0.1f);
			if(adjuster > 1)
				adjuster *= 0.1f;
			tmpDamage = (int)(tmpDamage * adjuster);
		}
		
		//hit saw sound
		StartCoroutine(ksnd.hitSnd(transform.position));
		
		//hitTimer
		if(isPlayer)
			hitTimer[KS_ID] = Time.time + 1.5f;
		else 
			hitTimer[KS_ID] = Time.time + 1.0f;

		//if has timer then go through collision attack animations else skip it
		if(doKnockBack && lastKnockBack < Time.time)
		{
			lastKnockBack = Time.time + 4.0f;
			kc.setVertOverRideKey(-0.6f);
			StartCoroutine(clearOverRideKey(0.5f));
			doKnockBack = true;
		} else if(doKnockBack)
			doKnockBack = false;
		
		if(doKnockBack)
			setDamage(inAttacker, tmpDamage, inKS_ID, 3, inTransform.position, true);
		else 
			setDamage(inAttacker, tmpDamage, inKS_ID, 1, inTransform.position, false);
	}
	
	/// <summary>
	/// Adds a signed amount, caps it at full but not at zero, and recomputes healthPercent. AI
	/// damage numbers show only if health was below full beforehand, so topping up a full character
	/// shows nothing.
	/// </summary>
	public void setHealth(int inHealth)
	{
		bool innerHealth = false;
		if(healthPoints < fullHealthPoints)
			innerHealth = true;
		
		healthPoints += inHealth;
		
		if(healthPoints > fullHealthPoints)
			healthPoints = fullHealthPoints;
		healthPercent = ((float)healthPoints / (float)fullHealthPoints);
		
		if(IxleniaSelect_ID > -1)
		{
			mo.setHealthLevel(IxleniaSelect_ID, inHealth);
			healthPoints = (int)ks.getCurrentHealth(IxleniaSelect_ID);		
		}	
		
		if(AIs)
		{
			if(innerHealth)
				AIs.setDamageGUI(inHealth);
		}
	}
	
	/// <summary>
	/// Sets health from a network percentage, so 0.25 of 400 gives 100. It then runs the same
	/// hit-animation and death steps as setDamage.
	/// </summary>
	public void setNetHealth(float percent, int inStrikeLevel, Vector3 pos, bool doKnockBack)
	{
		healthPoints = (int)(fullHealthPoints * percent);	
		healthPercent = ((float)healthPoints / (float)fullHealthPoints);
		
		if(healthPoints < 0) healthPoints = 0;
		if(healthPercent < 0) healthPercent = 0;
		
		if(doKnockBack || healthPoints == 0)
			lastHitAniTimer = 0.0f;
		
		if(lastHitAniTimer < Time.time)
		if(!doWisdomRoll())
		{
			lastHitAniTimer = Time.time + 4.0f;
			StartCoroutine(kwas.DoHitAni(healthPoints, inStrikeLevel, pos, doKnockBack));
		}
		
		if(healthPercent <= 0)
		{		
			if(!deathFadeInStarted)
			if(!isPlayer && !isNetworkPlayer && !isNetHenchie)
			if(IsDead())
			{
				deathFadeInStarted = true;
				StartCoroutine(DeathFadeIn(10.0f));
			}
		
			if(IsDead())
	            if(kc)
					kc.setNoControl(true);
		}
	}
	
	/// <summary>
	/// Adds a signed amount and clamps it to 0 to maxMana before recomputing the percentage.
	/// </summary>
	public void setMana(int inMana)
	{
		currMana += inMana;
		if(currMana > maxMana)
			currMana = maxMana;
		else if(currMana < 0)
			currMana = 0.0f;
		manaPercent = currMana / maxMana;		
	}
	
	/// <summary>
	/// Same clamping as setMana, for stamina.
	/// </summary>
	public void setStam(int inStam)
	{
		currStam += inStam;
		if(currStam > maxStam)
			currStam = maxStam;
		else if(currStam < 0)
			currStam = 0.0f;
		stamPercent = currStam / maxStam;		
	}
	
	/// <summary>
	/// Plays death and a ragdoll for a network-reported death, unless the character is already
	/// dead, still inside the grace, or carrying a rezSpell child.
	/// </summary>
	public void setNetDead()
	{
		if(IsDead() || startUpDamageTimer > Time.time)
			return;
		
		rezSpell inRS = (rezSpell)gameObject.GetComponentInChildren( typeof(rezSpell) );
		if(inRS)
			return;
		
		kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_death1, true, 1.0f);
		doRagDoll(3.0f, gameObject.transform.position);
		kc.Slam(new Vector3(0.0f, 1.0f, 0.0f), 0.4f);
	}	
	
	/// <summary>
	/// At most once every four seconds, each armour child with a rangeWeapon has a 50% chance to
	/// launch it. The launch point is one unit above the wearer, moved randomly up to one unit
	/// forward or back and left or right. Each launch ignores the wearer, the terrain, dead actors,
	/// teammates and BattleTheatre colliders. It aims at a living actor with a non-zero
	/// getActorPos: candidates are walked in order, each stopping the search with a 50% chance, so
	/// without a stop the last one wins.
	/// </summary>
	private void elementalDamage()
	{
		if(lastElementalDamageTimer < Time.time)
		{
			lastElementalDamageTimer = Time.time + 4.0f;
			
			System.Collections.ArrayList spellList = new System.Collections.ArrayList();
			Component[] armourArray = gameObject.GetComponentsInChildren(typeof(armour));
			if(armourArray != null && armourArray.Length > 0)
			{
				Vector3 inPos = (gameObject.transform.position + Vector3.up);			
				for(int i = 0; i < armourArray.Length; i++)
				{
					armour ar = (armour)armourArray[i];
					if(ar.rangeWeapon == null)
						continue;
					if(Random.value < 0.5f)
						continue;
					
					Vector3 xtra = Vector3.zero;
					if(Random.value < 0.5f)
						xtra += gameObject.transform.forward * Random.value;
					else
						xtra -= gameObject.transform.forward * Random.value;
					
					if(Random.value < 0.5f)
						xtra += gameObject.transform.right * Random.value;
					else
						xtra -= gameObject.transform.right * Random.value;
					
					GameObject gobj = (GameObject)Object.Instantiate(ar.rangeWeapon, (inPos + xtra), transform.rotation);
					projectile proj = (projectile)gobj.GetComponent(typeof(projectile));					
					//add to array for destruction later
					spellList.Add(gobj);
					if(gobj.collider != null)
					{
						Physics.IgnoreCollision(gobj.collider, gameObject.collider);
						if(Terrain.activeTerrain)
							Physics.IgnoreCollision(gobj.collider, Terrain.activeTerrain.collider);
						for(int j = 0; j < pt.getActorCount(); j++)
						{
							//remove folks who are dead and team players
							if(pt.getActorKA(j).IsDead() || getTeamID() == pt.getActorKA(j).getTeamID())
								Physics.IgnoreCollision(gobj.collider, pt.getActor(j).collider);
						}
						
						//get damagable objects
						GameObject ga = GameObject.Find("BattleTheatre");
						if(ga)
						{
							Component[] modArray = ga.GetComponentsInChildren( typeof(Collider) );
							if(modArray != null && modArray.Length > 0)
							for(int j = 0; j < modArray.Length; j++) { 
								Collider mod = (Collider)modArray[j];
								Physics.IgnoreCollision(gobj.collider, mod);
							}				
						}
					}					
					//attempt aiming at a target
					GameObject target = null;
					for(int j = 0; j < pt.getActorCount(); j++)
					{
						if(pt.getActorKA(j).IsDead() || gobj.collider == null)
							continue;
						//if not Vector3.zero then is not on my team to friends
						if(pt.getActorPos(getTeamID(), j, false) != Vector3.zero)
						{
							target = pt.getActor(j);
							if(Random.value < 0.5f)
								break;
						}
					}
					
					if(target != null)
					{
						MeshFilter mFilter;
						mFilter = (MeshFilter)target.GetComponent(typeof(MeshFilter));
						gobj.transform.LookAt(target.transform.position + mFilter.mesh.bounds.center);
					}
					
					if(proj)
					{
						// Damage for these projectiles is 10 × Level + Lck, so Level 5 and Lck 3
						// give 53.
						tmpSpellDamage = 10 * Level + (int)Lck;
						proj.shooterKA = this;
						proj.fireAt();
					}
				}
			}
			
			// Projectiles from the same burst ignore one another.
			for(int i = 0; i < spellList.Count; i++)
			{
				GameObject go1 = (GameObject)spellList[i];
				for(int j = 0; j < spellList.Count; j++)
				{
					GameObject go2 = (GameObject)spellList[j];
					if(go2 != go1)
					Physics.IgnoreCollision(go1.collider, go2.collider);
				}
			}
			spellList.Clear();			
		}		
	}
	
	/// <summary>
	/// Final damage step shared by melee, spell and network paths. The grace, death, a controlled
	/// henchman or a shield stops it. Network characters send damage!strike!combo upstream using
	/// slot 0, and others lose health directly. Selectable characters then sync through
	/// MouseOver3D, XP is paid, net mobs report their new percent, and the hit animation and death
	/// fade start as needed.
	/// </summary>
	public void setDamage(GameObject inAttacker, int damage, int inKS_ID, int inStrikeLevel, Vector3 pos, bool doKnockBack)
	{
		if(startUpDamageTimer > Time.time)
			return;
	
		if(IsDead())
			return;
		
		if(isPlayer && ks.henchieIsControlled)
			return;
		
		shieldSpell ssp = (shieldSpell)gameObject.GetComponentInChildren( typeof(shieldSpell) );
		if(ssp && ssp.applyDamage(damage))
			return;
		
		// Each hit that gets past the checks can release the wearer's armour projectiles.
		elementalDamage();

		if(isNetworkPlayer || isNetHenchie)
		{
			if(inKS_ID > -1 || inKS_ID == -5)
			{
				int tmpID = 0;
				IxleniaAttack tmpKA = (IxleniaAttack)ks.getCurrentIxlenia(tmpID).GetComponent(typeof(IxleniaAttack));
				string _damage = damage + "!" + inStrikeLevel + "!" + tmpKA.getComboCount();
				ks.httpGP_dam(ks.getCurrentIxlenia(tmpID), _damage, gameObject);
			}
		} else 
			healthPoints -= damage;
			
		if(IxleniaSelect_ID > -1)
		{
			mo.setHealthLevel(IxleniaSelect_ID, -damage);
			healthPoints = (int)ks.getCurrentHealth(IxleniaSelect_ID);		
		}
		
		if(AIs)
			AIs.setDamageGUI(-damage);

		//give XP to whoever hits me
		if(inKS_ID > -1 && XPValue > 0)
		{
			// XP comes from this monster's pool, damage × 0.1 + 1 points per hit, so a pool of 50
			// hit for 30 pays 4 and keeps 46. Selectable attackers earn for their own slot, and an
			// attacker ID of -5 pays slot 0. Payment stops once the pool reaches 0 or less.
			// Targets with IDs -5 and -6 still record their attacker.
			int croaks = XPValue;
			croaks -= (int)((damage * XPValuePercent)) + 1;
		
			int giveXP = XPValue - croaks;
			ks.addToXP(inKS_ID, giveXP);
			XPValue = croaks;

			if(AIs)
			{
				AIs.setAttackedBy(ks.getCurrentIxlenia(inKS_ID));
			}			
		} else if(inKS_ID == -5 && XPValue > 0)
		{
			int croaks = XPValue;
			croaks -= (int)((damage * XPValuePercent)) + 1;
		
			int giveXP = XPValue - croaks;//swing for henchies
			ks.addToXP(0, giveXP);
			XPValue = croaks;
			
			if(AIs)
			{
				AIs.setAttackedBy(ks.getHenchman());
			}			
		} else if(IxleniaSelect_ID == -5 && AIs != null && inAttacker != null)
		{
			//set skirmish target to person that knocked down henchie
			AIs.setAttackedBy(inAttacker);
		} else if(IxleniaSelect_ID == -6)
		{
			AIs.setAttackedBy(inAttacker);
		}
		
		healthPercent = ((float)healthPoints / (float)fullHealthPoints);		

		//for network mobs
		if(AIs && AIs.IsNetMob() && inAttacker)
		{
			IxleniaAttack tmpKA = (IxleniaAttack)inAttacker.GetComponent(typeof(IxleniaAttack));
			if(tmpKA)
			{
				string hits = healthPercent + "!" + inStrikeLevel + "!" + tmpKA.getComboCount();
				ks.httpGP_MobDam(hits, gameObject);
			}
		}
		
		if(healthPoints < 0) healthPoints = 0;
		
		if(doKnockBack || healthPoints == 0)
			lastHitAniTimer = 0.0f;
		
		// A knockback or a killing blow always plays the hit animation. Otherwise it plays at most
		// every four seconds, and only when the wisdom roll fails.
		if(lastHitAniTimer < Time.time)
		if(!doWisdomRoll())
		{
			lastHitAniTimer = Time.time + 4.0f;
			StartCoroutine(kwas.DoHitAni(healthPoints, inStrikeLevel, pos, doKnockBack));			
		}
		// Only AI characters fade and get destroyed on death. Players and network characters just
		// lose control.
		if(!deathFadeInStarted)
		if(!isPlayer && !isNetworkPlayer && !isNetHenchie)
		if(IsDead())
		{
			deathFadeInStarted = true;
			StartCoroutine(DeathFadeIn(10.0f));
		}
		
		if(IsDead())
            if(kc)
				kc.setNoControl(true);
		
	}
	
	private IEnumerator shieldOff(float time)
	{
		yield return new WaitForSeconds(time);		
		kwas.magicShieldFX(false);
	}
	
	/// <summary>
	/// Rolls whether a lightning spell from inKA gets through. The roll compares the defender's Int
	/// + AC + Lck with the attacker's AR + Int + Lck, and a higher attacker total always passes.
	/// Otherwise both totals become shares (divided by ten again if either passes 100) clamped to
	/// 0.1–0.9. The spell passes when random + attacker share &gt; defender share. At 35 against 30
	/// it passes whenever the draw exceeds 0.05.
	/// </summary>
	public bool hitSpellCheck(IxleniaAttack inKA)
	{
	    float srcPW = Int + AC + Lck;
	    float habcAR = inKA.AR + inKA.Int + inKA.Lck;
	
	    if (habcAR > srcPW)
	    {
	        return true;
	    } else {
	        float srcPer = (srcPW * 0.01f);
	        float habcPer = (habcAR * 0.01f);
	        if(srcPW > 100 || habcAR > 100)
	        {
				srcPer *= 0.1f; habcPer *= 0.1f;
	        }
			
			if(srcPer < 0.1f)
				srcPer = 0.1f;
			else if(srcPer > 0.9f)
				srcPer = 0.9f;
			
			if(habcPer < 0.1f)
				habcPer = 0.1f;
			else if(habcPer > 0.9f)
				habcPer = 0.9f;
			
			if(Random.value + habcPer > srcPer)
			{
				return true;
			}
	    }
	
	    return false;
	}
	
	//***damage check start
public int hitCheck(IxleniaAttack inKA, int inStrikeLevel, int inComboCount)
{
    // Bonus damage for a melee hit. When the attacker's AR + Lck beats the defender's AC + Lck,
    // the gap is multiplied by 1 + strike and Str is added, so a gap of 10 at strike 2 with Str 8
    // gives 30 + 8 = 38.
    int hitResult = 0;

    float srcPW = AC + Lck;
    float habcAR = inKA.AR + inKA.Lck;

    if (habcAR > srcPW)
    {
        float inDamage = habcAR - srcPW;
        inDamage += Mathf.Abs(inDamage) * inStrikeLevel;
        hitResult = (int)(inDamage + inKA.Str);
    } else {
        // Otherwise a hit can still land through the same share roll as hitSpellCheck. The gap is
        // then negative, so a gap of -5 at strike 2 becomes -5 + 10 = 5 before Str is added.
        float srcPer = (srcPW * 0.01f);
        float habcPer = (habcAR * 0.01f);
        if(srcPW > 100 || habcAR > 100)
        {
			srcPer *= 0.1f; habcPer *= 0.1f;
        }
		
		if(srcPer < 0.1f)
			srcPer = 0.1f;
		else if(srcPer > 0.9f)
			srcPer = 0.9f;
		
		if(habcPer < 0.1f)
			habcPer = 0.1f;
		else if(habcPer > 0.9f)
			habcPer = 0.9f;
		
		if(Random.value + habcPer > srcPer)
		{
			float inDamage = habcAR - srcPW;
			inDamage += Mathf.Abs(inDamage) * inStrikeLevel;
			hitResult = (int)(inDamage + inKA.Str);
		}
    }

    // Each combo point adds the attacker's Str. A player below level 10 takes only 1 from any
    // positive result.
    if (inComboCount > 0)
        hitResult += (int)(inComboCount * inKA.Str);
	
    if (hitResult > 0 && Level < 10 && isPlayer)
        hitResult = 1;

    return hitResult;
}
	//***damage check end
	
	private IEnumerator DeathFadeIn(float time)
	{
		//drop loot
		if(GameObject.Find("InventoryCam"))
		{
			// Death sequence for AI characters. It drops a random item at their level, reports the
			// mob death, and stops collisions with the three current party characters. After time
			// seconds it fades the body and then the ragdoll, and it schedules destruction ten
			// seconds later.
			Inventory inventory = (Inventory)GameObject.Find("InventoryCam").GetComponent(typeof(Inventory));
			inventory.DropRandomItem(transform.position, Level);
		}
		
		if(AIs)
			ks.httpGP_MobDeath(AIs);
		
		for(int i = 0; i < 3; i++)
            if(ks.getCurrentIxlenia(i))
			    Physics.IgnoreCollision(ks.getCurrentIxlenia(i).collider, gameObject.collider);
		
		yield return new WaitForSeconds(time);		
		
		// Puts fresh copies of the renderer's materials in place before fading them.
		MeshRenderer mr = (MeshRenderer)gameObject.GetComponent(typeof(MeshRenderer));
		Material[] mArray = new Material[mr.materials.Length];
		for(int i=0;i < mr.materials.Length;i++)
		{
			mArray[i] = new Material(mr.materials[i].shader);
			mArray[i].CopyPropertiesFromMaterial(mr.materials[i]);				
			mArray[i].mainTexture = mr.materials[i].mainTexture;
		}
		mr.materials = mArray;
		
		// Multiplies the colour, alpha included, by 0.95 every 0.1 s until alpha is at most 0.3.
		// From an alpha of 1 that takes 24 steps, about 2.4 s.
		Color tmpColor = Color.gray;
		tmpColor.a = 1.0f;
		while(tmpColor.a > 0.3f)
		{
			tmpColor = mr.materials[0].GetColor("_Color");
			tmpColor = tmpColor * 0.95f;
			for(int i=0;i < mr.materials.Length;i++)
			{
				mr.materials[i].SetColor("_Color", tmpColor);
			}
			yield return new WaitForSeconds(0.1f);
		}
		
		if(ragDollClone)
		{
			mr = (MeshRenderer)ragDollClone.GetComponentInChildren(typeof(MeshRenderer));
			tmpColor = Color.gray;
			tmpColor.a = 1.0f;
			while(tmpColor.a > 0.3f)
			{
				tmpColor = mr.materials[0].GetColor("_Color");
				tmpColor = tmpColor * 0.95f;
				for(int i=0;i < mr.materials.Length;i++)
				{
					mr.materials[i].SetColor("_Color", tmpColor);
				}
				yield return new WaitForSeconds(0.1f);
			}
		}
		
		StartCoroutine(DestroyIn(10.0f, true));
	}
	
	private IEnumerator DestroyIn(float time, bool destroyMaterials)
	{
		// After the delay, clears and destroys the renderer's materials when asked, then removes
		// the ragdoll and this object.
		yield return new WaitForSeconds(time);
	
		//remove collider, hide texture, remove mesh, remove gameObject		
		if(destroyMaterials)
		{
			MeshRenderer mr = (MeshRenderer)gameObject.GetComponent(typeof(MeshRenderer));
			for(int i=0;i < mr.materials.Length;i++)
			{
				mr.materials[i].mainTexture = null;
				Destroy(mr.materials[i]);
			}
		}
		
		if(ragDollClone)
			Destroy(ragDollClone);
			
		Destroy(gameObject);
	}
	
	void OnDrawGizmosSelected() 
	{
        // Shows the melee reach DidSwing uses, a sphere of attackRadius around attackPosition in
        // local space.
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.TransformPoint(attackPosition), attackRadius);
    }
	
	/// <summary>
	/// Takes a one-based strike from the network. A different strike, or the same one after 1.5 s,
	/// frees the controls so FixedUpdate can issue it again.
	/// </summary>
	public void setRemoteNetStrikeLevel(int inStrike)
	{
		if(!kc)
			return;
		
		if(strikeLevel != (inStrike - 1) || netRemoteStrikeTimer < Time.time)
		{
			kc.setIsAttacking(false);
			kc.setBusy(false);
			strikeLevel = inStrike - 1;
			netRemoteStrikeTimer = Time.time + 1.5f;
		}	
	}
	
	public void setIsNetHenchie(bool inBool)
	{
		isNetHenchie = inBool;
	}
	
	public void setIsControlledHenchie(bool inBool)
	{
		isControlledHenchie = inBool;
	}
	
	/// <summary>
	/// FixedUpdate reads this for controlled henchmen only, and uses it once.
	/// </summary>
	public void setEnemyStrike(int inStrike)
	{
		enemyStrikeLevel = inStrike;
	}
	
	/// <summary>
	/// Net mobs ignore this call and take their fire flag from setNetEnemyFire.
	/// </summary>
	public void setEnemyFire(bool inBool)
	{
		if(AIs)
		{
			//only net mobs don't call this here, ok?
			if(AIs && AIs.IsNetMob())
				return;
		}		
		enemyFireButton = inBool;
	}
	
	/// <summary>
	/// Only net mobs accept this call, so characters without an AI component ignore it.
	/// </summary>
	public void setNetEnemyFire(bool inBool)
	{
		if(AIs)
		{
			//only net mobs call this here ok?
			if(AIs && AIs.IsNetMob())
			enemyFireButton = inBool;
		}
	}
	
	/// <summary>
	/// The player reports the controls' attacking state, and everyone else reports the AI fire
	/// flag.
	/// </summary>
	public bool IsAttacking()
	{
		if(kc == null)
			Start();
		
		if(isPlayer)
			return kc.IsAttacking();
		else 
			return enemyFireButton;
	}
	
	public bool IsWeaponMounted()
	{
		return (kc && kc.IsWeaponMounted());
	}
	
	public bool InAttackAni()
	{
		if(kwas)
			return kwas.InAttackAni();
		return false;
	}
	
	public bool IsHit()
	{
		if(kwas)
			return kwas.IsHit();
		return false;
	}
	
	/// <summary>
	/// Also handles revival: a lingering ragdoll is destroyed once the animator is not dead and
	/// health is above 0. Otherwise a ragdoll or health at or below 0 means dead, and failing those
	/// the animator decides.
	/// </summary>
	public bool IsDead()
	{
		if(ragDollClone != null)
			if(!kwas.IsDead() && healthPoints > 0.0f)
			{
				Destroy(ragDollClone);
				ragDollClone = null;
			}		
		
		if(ragDollClone != null || healthPoints <= 0.0f)
			return true;
		
		if(kwas)
			return kwas.IsDead();
		return false;
	}
	
	/// <summary>
	/// Non-selectable characters report 1 here, whatever their Level field holds.
	/// </summary>
	public int getLevel()
	{
		if(IxleniaSelect_ID > -1)
			return ks.getLevel(IxleniaSelect_ID);
		
		return 1;
	}
	
	/// <summary>
	/// Detaches each mounted piece's renderer and gives it a box collider and a rigidbody. It
	/// blasts the piece from the striker with force 160 × (strike + 1) within 10 units, 640 for
	/// strike 3, and deletes it after 20 s.
	/// </summary>
	private void explodeBones(float strike, Vector3 strikerPos)
	{
		if(!kwas || kwas.mntObj == null)
			return;
		
		for(int i=0;i < kwas.mntObj.Length;i++)
		{
			if(kwas.mntObj[i] == null)
				continue;
			//make mesh
			if(!kwas || kwas.mntObj == null)
				return;
			MeshRenderer obj = (MeshRenderer)kwas.mntObj[i].GetComponentInChildren(typeof(MeshRenderer));
			obj.gameObject.transform.parent = null;
			obj.gameObject.AddComponent(typeof(BoxCollider));
			Rigidbody tmp2 = (Rigidbody)obj.gameObject.AddComponent(typeof(Rigidbody));
			tmp2.AddExplosionForce(160.0f * (strike + 1), strikerPos, 10.0f);
			TimedDelete td = (TimedDelete)obj.gameObject.AddComponent(typeof(TimedDelete));
			td.timeOut = 20.0f;
		}
	}
	
	/// <summary>
	/// Bony characters scatter their mounted pieces instead. Otherwise at most one ragdoll is made.
	/// It takes this mesh's materials, submesh triangles and UVs, and the held weapon's, hides this
	/// object's renderers, and ignores this collider.
	/// </summary>
	public void doRagDoll(float strike, Vector3 strikerPos)
	{
		if(IsMadeOfBones)
		{
			explodeBones(strike, strikerPos);
			return;		
		}
	
		if(ragDollClone)
			return;
		
		if(ragDoll)
		{		
			ragDollClone = (GameObject)Instantiate(ragDoll, transform.position, transform.rotation);
			
			//destroy on timer	
			if(gameObject.CompareTag("Enemy"))
			{
				TimedDelete td = (TimedDelete)ragDollClone.AddComponent(typeof(TimedDelete));
				td.timeOut = 20.0f;
			}			
			
			Rigidbody tmp;
			tmp = (Rigidbody)ragDollClone.GetComponentInChildren(typeof(Rigidbody));
			// Non-players are thrown away from the striker with an upward component. The
			// normalised direction gets y + 1 and is scaled by 5520 + 2000 × strike × upForce,
			// where upForce is 8 for a ragdoll that started kinematic. Strike 3 on a non-kinematic
			// ragdoll gives 11520.
			if(!isPlayer)
			{
				float upForce = 1.0f;
				
				if(tmp.isKinematic)
					upForce = 8.0f;
				
				tmp.isKinematic = false;
				Vector3 tmp2 = transform.position - strikerPos;
				tmp2 = tmp2.normalized;
				tmp2.y = tmp2.y + 1;
				tmp2 *= 5520.0f + (2.0f * 1000 * strike * upForce);
				
				tmp.AddForceAtPosition(tmp2, strikerPos);
				kc.setMoveSpeed(0.0f);
			} else if(isPlayer)
			{
				tmp = (Rigidbody)ragDollClone.GetComponentInChildren(typeof(Rigidbody));
				tmp.isKinematic = true;
			}
			
			//ragdoll bodies ignore own collider
			Component[] rbArray = ragDollClone.GetComponentsInChildren(typeof(Rigidbody));
			foreach (Component rb in rbArray)
			{
				tmp = (Rigidbody)rb;
				if(tmp.collider != null)
					Physics.IgnoreCollision(tmp.collider, gameObject.collider);
			}
			
			//turn off current mesh
			Component[] modArray = gameObject.GetComponentsInChildren(typeof(MeshRenderer));
	        foreach (Component mod in modArray)
			{
				MeshRenderer mr = (MeshRenderer)mod;
				mr.enabled = false;
			}

			// These ragdolls become children of this object, so destroying the object destroys
			// them too.
			if(isPlayer || isNetworkPlayer || isNetHenchie || isControlledHenchie)
				ragDollClone.transform.parent = transform;
			
			//copy mesh from dorbera to ragDoll Dorbera
			MeshRenderer meshRender;
			meshRender = (MeshRenderer)ragDollClone.GetComponentInChildren(typeof(MeshRenderer));
		
			meshRender.sharedMaterials = gameObject.renderer.materials;
			//copy subMeshCount and triangles as well
			MeshFilter meshFilter;
			meshFilter = (MeshFilter)gameObject.GetComponent(typeof(MeshFilter));
			
			MeshFilter mesh_Filter;
			mesh_Filter = (MeshFilter)ragDollClone.GetComponentInChildren(typeof(MeshFilter));
			
			mesh_Filter.mesh.subMeshCount = meshFilter.mesh.subMeshCount;
			for(int j = 0; j < meshFilter.mesh.subMeshCount; j++)
			{
				mesh_Filter.mesh.SetTriangles(meshFilter.mesh.GetTriangles(j), j);
			}
			mesh_Filter.mesh.uv = meshFilter.mesh.uv;
			
			//if has weapon in hand then copy that mesh too and attach it
			Transform weapForCopy;
			weapForCopy = gameObject.transform.Find("weapon");			
			if(weapForCopy)
			{				
				Transform weapForPaste;
				weapForPaste = ragDollClone.transform.Find("weapon");
				
				if(weapForCopy && weapForPaste && weapForCopy.gameObject.renderer)
				{
					meshRender = (MeshRenderer)weapForPaste.gameObject.GetComponentInChildren(typeof(MeshRenderer));				
					meshRender.sharedMaterials = weapForCopy.gameObject.renderer.materials;
					
					meshFilter = (MeshFilter)weapForCopy.gameObject.GetComponent(typeof(MeshFilter));					
					mesh_Filter = (MeshFilter)weapForPaste.gameObject.GetComponentInChildren(typeof(MeshFilter));
					mesh_Filter.mesh.subMeshCount = meshFilter.mesh.subMeshCount;
					for(int j = 0; j < meshFilter.mesh.subMeshCount; j++)
					{
						mesh_Filter.mesh.SetTriangles(meshFilter.mesh.GetTriangles(j), j);
					}
					mesh_Filter.mesh.uv = meshFilter.mesh.uv;
				}
			}
		}
	}
	
	/// <summary>
	/// Adds level growth by aiType using Level − 1, so level 1 adds nothing. A level 6 IMP_KING
	/// gains 5 Str and Int, 1.5 Dex and Lck, and 1 Wis and Con. Deathknights gain no Int or Wis.
	/// </summary>
	private void applyMonsterBPs()
	{//0 on lvl one, 
		float lvl = ((float)Level) - 1.0f;
		if(lvl <= 0.0f)
			return;
	
		switch(aiType)
		{
		case Monsters.IMP_KING:
			Str += lvl;
			Dex += lvl * 0.3f;
			Int += lvl;
			Wis += lvl * 0.2f;
			Con += lvl * 0.2f;
			Lck += lvl * 0.3f;
			break;
		case Monsters.IMP_SHAMAN:
			Str += lvl * 0.3f;
			Dex += lvl * 0.2f;
			Int += lvl;
			Wis += lvl * 0.2f;
			Con += lvl * 0.3f;
			Lck += lvl;
			break;
		case Monsters.IMP_MAGE:
			Str += lvl * 0.2f;
			Dex += lvl * 0.2f;
			Int += lvl;
			Wis += lvl;
			Con += lvl * 0.3f;
			Lck += lvl * 0.3f;
			break;
		case Monsters.IMP_SCOUT:
			Str += lvl * 0.2f;
			Dex += lvl;
			Int += lvl * 0.2f;
			Wis += lvl * 0.3f;
			Con += lvl * 0.3f;
			Lck += lvl;
			break;
		case Monsters.IMP_DEATHKNIGHT:
			Str += lvl;
			Dex += lvl * 0.5f;
			Con += lvl;
			Lck += lvl * 0.5f;
			break;
		}
	}
	
	/// <summary>
	/// Rolls a monster's level from the highest of party slots 0–2, or 92 in demo mode. The level
	/// shifts up or down by 4, 3, 2 or 1 with 20% chance each, or stays with 20%, and is floored at
	/// 1. Stats then grow and the rest is derived.
	/// </summary>
	private void initMonsterDefaults()
	{
		if(GameObject.Find("_PlayerSelect")) 
			ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));			

		int lvl = 1;
		
		if(ks)
		for(int i = 0; i < 3; i++)
			if(lvl < ks.getLevel(i))
				lvl = ks.getLevel(i);		
		
		if(ks.isDemoMode)
			lvl = 92;
		
		//randomize monster level
		float myLevelRand = Random.value;
		int myLevelMod = 1;
		if(myLevelRand < 0.5f)
			myLevelMod = -1;
		
		myLevelRand = Random.value;
		if(myLevelRand < 0.2f)
			lvl += 4 * myLevelMod;
		else if(myLevelRand < 0.4f)
			lvl += 3 * myLevelMod;
		else if(myLevelRand < 0.6f)
			lvl += 2 * myLevelMod;
		else if(myLevelRand < 0.8f)
			lvl += 1 * myLevelMod;			

		if(lvl < 1)
			lvl = 1;
		
		Level = lvl;
		applyMonsterBPs();				
		// Health, mana and stamina share the multiplier 4.5 + Level × 0.5, so Level 5, Con 10 and
		// Str 10 give (10 + 5) × 7 = 105 health.
		setFullHealthPoints((int)((Con + (Str * 0.5f)) * (4.5f + (Level * 0.5f))));
		AC = Str + (Dex * 0.5f) + (Lck * 0.25f) + (Level * 2);
		AR = Dex + (Str * 0.5f) + (Lck * 0.25f) + (Level * 2);
		attackHitPoints = (int)((Str * 2.5f) + (Dex * 1.0f) + (Level * 2));
		float me = ((Int + (Wis * 0.5f)) * (4.5f + (Level * 0.5f)));
		maxMana = me;
		currMana = me;
		me = ((Str + (Con * 0.5f)) * (4.5f + (Level * 0.5f)));
		maxStam = me;
		currStam = me;
		// Same spell-damage formula as updateStats.
		attackSpellDmg = (int)((Int * 2) + ((Wis * 1.2f) + Level * 2));
	}
	
	//on demand
	public void playDamage()
	{
		kwas.playDamage();
	}
}
