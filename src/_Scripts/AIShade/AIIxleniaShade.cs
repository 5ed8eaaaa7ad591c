/*
 * Runs a non-player fighter's behaviour and overhead display. Start caches sibling components,
 * then loops forever: Idle waits near a target and walks paths from AIPaths until an attack
 * condition holds, then Attack repeatedly picks an attack point and calls MoveTowards until sight
 * is lost. MoveTowards drives IxleniaControls through forward input and IxleniaAttack through the
 * fire flag, and FixedUpdate turns the body toward targetPos whenever faceTarget is set. OnGUI
 * draws a health bar, a name label and a rising damage number above the head. Network-driven mobs
 * get destinations through setNetDest and setNetMobDest and are snapped back into place by timed
 * checks; throughout, Vector3.zero means "no position".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AIIxleniaShade : MonoBehaviour 
{
	
	/// <summary>
	/// Time.time deadline for the network position check in checkNetOutOfRange; 0 means no check is
	/// pending.
	/// </summary>
	private float netOutOfRange = 0f;
	/// <summary>
	/// 0 means no ranged volley is timed; otherwise the time at which Attack releases the fire
	/// flag.
	/// </summary>
	private		float		rangeFightTimer=0;
	
	/// <summary>
	/// -1 means unassigned; setNetID accepts only the first ID it is given.
	/// </summary>
	private	int			netID = -1;
	
	private		bool		isNetMob;
	
	public	Font	numberFont;
	
	public	Texture2D	healthBar;
	public	Texture2D	healthBarBG;
	/// <summary>
	/// Added to the measured head height to lift the health bar above the head.
	/// </summary>
	public	float		healthGUIOffset = 0.25f;
	
	private	Transform	target;
	private	bool		attackTarget = false;
	
	private float rotateSpeed = 200.0f;
	
	private	CharacterController	cc;
	private	IxleniaControls		kc;
	private IxleniaAttack		ka;
	private AIPaths				AIp;
	private	Camera				playerCam;
	
	private	MouseOver3D		mo;
	private	MouseOverObj	moo;
	
	public	float			attackDistance = 17f;
	
	private float idleTime = 1.6f;
	
	/// <summary>
	/// Point FixedUpdate rotates toward while faceTarget is true.
	/// </summary>
	private	Vector3			targetPos = Vector3.zero;
	/// <summary>
	/// Vector3.zero means no destination; MoveToDest keeps looping while this is nonzero.
	/// </summary>
	private	Vector3			destinationPos = Vector3.zero;
	
	/// <summary>
	/// Absolute angle in degrees between facing and targetPos, refreshed each physics step;
	/// MoveTowards uses it to decide speed and facing.
	/// </summary>
	private float AIAngle;
	
	private	bool	faceTarget = false;
	
	private bool outOfRange = false;
	
	/// <summary>
	/// Goal handed to AIPaths; zero means none, and stopSeeking and searchFailed reset it so Idle
	/// samples the target again.
	/// </summary>
	private Vector3 currTargetPos = Vector3.zero;
	
	/// <summary>
	/// Forward input from 0 to 1, carried from one MoveTowards call to the next.
	/// </summary>
	private float vertMove = 0f;
	
	private float lastHealthDistCheck = 0f;
	
	private bool	isGUIinRange = false;
	
	private	float	yGUIOffSet = 1f;
	
	/// <summary>
	/// Null means no floating number is shown. dmgYPos climbs 15 px every 0.1 s and the number is
	/// cleared after it passes 150, so it lasts about 1.1 s of drawing.
	/// </summary>
	private	string	dmgStr=null;
	private float dmgYPos = 0f;
	private float dmgTimer = 0f;
	
	
	/// <summary>
	/// Value restored 5 s after setAttackedBy widens the attack distance to 200.
	/// </summary>
	private	float	origAttackDistance=17f;
	
	
	public	AISpawner	ais;
	
	/// <summary>
	/// Start's loops exit once enabled is false, so OnEnable restarts Start only after its first
	/// run, which Unity makes itself.
	/// </summary>
	private		bool	inited = false;
	
	public bool useAIPaths = true;
	
	/// <summary>
	/// Three states: 0 not yet checked, 1 shaman, -1 not a shaman.
	/// </summary>
	private		int		isShaman = 0;
	private		AudioSource	As;
    private		float	lastPlayTime=0;
	
	bool	isHenchMan=false;
	private	bool	isAiPlayer=false;
	
	private	IxleniaSelect	ks;
	
	public	bool	dontAttack = false;
	
	/// <summary>
	/// canSeeTarget reuses lastCanSeeState until this time, so at most one linecast runs every 2 s.
	/// </summary>
	private float lastCanSeeTimer = 0;
	private	bool	lastCanSeeState = true;
	private float lastRadiusCheck = 0;
	
	/// <summary>
	/// Start of the 5 s grace period during which Attack tolerates losing sight of the target.
	/// </summary>
	private		float	canSeeTimer = 0;
	
	private	Vector3		currentNetPos = Vector3.zero;
	private	Vector3		currentNetDest = Vector3.zero;
	
	private	float		lastCheckNetPos=0;
	
	/// <summary>
	/// Destination queued for a network mob, applied by checkNetMobPos once it arrives at netDest.
	/// </summary>
	private	Vector3		netPos = Vector3.zero;
	private Vector3 targetNetPos;
	
	/// <summary>
	/// Last nonzero destination; unlike destinationPos it is not cleared when setDest gets zero.
	/// </summary>
	private Vector3 netDest = Vector3.zero;
	
	public void setNetID( int inID )
	{
		if ( netID == -1 ) netID = inID;
	}
	
	public int getNetID()
	{
		return netID;
	}
	
	public	void	setIsNetMob( bool inBool )
	{
		isNetMob = inBool;
	}
	
	public	bool	IsNetMob()
	{
		return isNetMob;
	}
	
	public	float	getAttackDistane()
	{
		return attackDistance;
	}
	
	void OnEnable() 
	{
		if ( inited )
		{
			StartCoroutine( Start() );
		}
	}
	
	IEnumerator Start () 
	{
		cc = (CharacterController) GetComponent(typeof(CharacterController));
		// These components are used without null checks throughout, so they must sit on the same
		// object.
		kc = (IxleniaControls) GetComponent(typeof(IxleniaControls));
		ka = (IxleniaAttack) GetComponent(typeof(IxleniaAttack));
		AIp = (AIPaths) GetComponent(typeof(AIPaths));
		
		KWASAnimate	kwa = (KWASAnimate) GetComponent(typeof(KWASAnimate));
		
		ka.attackDistance = attackDistance;
		
		gameObject.layer = 15;
			
		// The camera and head lookups below run only after this delay; until playerCam is set,
		// OnGUI draws nothing.
		yield return new WaitForSeconds(2.0f);
		
		if ( kwa )
		{
			int nodeIdx = kwa.getNodeIdx("Head");
			if ( nodeIdx > -1 )
			{
				Quaternion[] rotationNoMap = new Quaternion[1];
				Vector3[] translation = new Vector3[1];
				
				kwa.getDorberaNodeInfo( nodeIdx, translation, rotationNoMap);
				
				// Head height in world units, e.g. node y of 1.6 at scale 2 gives 3.2, plus the
				// 0.25 offset gives 3.45.
				yGUIOffSet = translation[0].y * transform.localScale.y;
				
				yGUIOffSet += healthGUIOffset;
				
				playerCam = (Camera) GameObject.Find("Player_Camera").GetComponent(typeof(Camera));
				mo = (MouseOver3D) GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
				moo = (MouseOverObj) GetComponent(typeof(MouseOverObj));
			}
		}
		
		inited = true;
		
		// Idle returns once the target is in reach or an attacker is found; Attack returns on
		// death, dontAttack or losing the target, and the cycle repeats.
		while ( Application.isPlaying && enabled )
		{
			yield return StartCoroutine( Idle() );
			
			yield return StartCoroutine( Attack() );
		}
	}
	
	/// <summary>
	/// The first call only classifies the object by a case-insensitive "shaman" in its name, the
	/// next fetches the AudioSource, and later calls play it at most once every 15 s.
	/// </summary>
	private	void	playSoundIfShaman()
	{
		if ( isShaman == 0 )
		{
			if ( gameObject.name.ToLower().IndexOf("shaman") > -1 ) 	isShaman = 1;
			else													isShaman = -1;
		}
		else if ( isShaman == 1 )
		{
			if ( As == null )
			{
				As = (AudioSource) gameObject.GetComponent(typeof(AudioSource));
			}
			else if ( As != null && lastPlayTime < Time.time )
			{
				lastPlayTime = Time.time + 15f;
			
				As.Play();
			}
		}
	}
	
	public	void	setHenchMan( bool inBool )
	{
		isHenchMan = inBool;
	}
	
	void OnGUI()
	{
		// Looked up lazily because this object may exist before the selection object does.
		if ( ks == null && GameObject.Find("_PlayerSelect") )
		{
			ks = (IxleniaSelect) GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
			
			if ( gameObject.tag.Equals("aiPlayer") )
			{
				isAiPlayer = true;
			}
		}
		
		if ( ! gameObject || ! gameObject.renderer || ! gameObject.renderer.enabled || ! ks || ks.noShowAIGui ) return;
		
		if ( playerCam != null && healthBar && healthBarBG )
		{
			// Distance to the target is rechecked at most every 2 s; between checks the last
			// result stands.
			if ( target && attackTarget && lastHealthDistCheck < Time.time )
			{
				lastHealthDistCheck = Time.time + 2f;
				
				if ( (transform.position - target.position).magnitude < attackDistance )	isGUIinRange = true;
				else																		isGUIinRange = false;
			}
			
			if ( ! attackTarget )	isGUIinRange = false;
			
			if ( isHenchMan )		isGUIinRange = true;
			
			if ( isGUIinRange )
			{
				Vector3	posGUI;
				Rect rectGUI, rectGUI2;
				GUIStyle	boxStyle;
				string		text;
				int			idx=0;
				
				posGUI = transform.position;
				posGUI.y += yGUIOffSet;
				
				Vector3 screenPos = playerCam.WorldToScreenPoint( posGUI);
				// WorldToScreenPoint counts y from the bottom while GUI counts from the top, so y
				// is flipped.
				screenPos.y = Screen.height - screenPos.y;
				
				rectGUI = new Rect( screenPos.x - healthBar.width * 0.5f, screenPos.y, healthBar.width, healthBar.height);
				
				// Positive z means the point is in front of the camera; each element is drawn only
				// when it fits vertically inside the camera's pixel rect.
				if ( screenPos.z > 0 && rectGUI.y > playerCam.pixelRect.yMin && rectGUI.y + rectGUI.height < playerCam.pixelRect.yMax ) 
				{
					GUI.DrawTexture( rectGUI, healthBarBG);
				}
				
				boxStyle = new GUIStyle();
				
				if ( screenPos.z > 0 && rectGUI.y > playerCam.pixelRect.yMin && rectGUI.y + rectGUI.height < playerCam.pixelRect.yMax ) 
				{
					drawHorzFill( boxStyle, rectGUI, new Rect( 0,0,healthBar.width, healthBar.height), ka.getHealthPercent(), healthBar );
				}
				
				if ( moo.mouseOverText != null )
				{
					// Label text is chosen by the current language ID from the camera's
					// MouseOver3D.
					text = moo.mouseOverText[mo.getCurLangID()];
					
					rectGUI.y -= 25f;
					// Width is estimated at 20 px per character and centred, e.g. 8 characters
					// give a 160 px box starting 80 px left of the head.
					rectGUI.width = text.Length * 20f;
					rectGUI.x = screenPos.x - rectGUI.width * 0.5f;
					
					boxStyle.font = mo.getFont(idx);
					
					boxStyle.alignment = TextAnchor.MiddleCenter;
					
					rectGUI.height = 20;
					
					if ( ( ks.isDemoMode || ks.isIntro ) && isAiPlayer )			boxStyle.normal.textColor = new Color( 0.99f,0.79f,0.01f,1f );		// unity yellow	
					else
					{
						if ( ka.IsDead() ) 	boxStyle.normal.textColor = Color.black;
						else				boxStyle.normal.textColor = mo.getEnemyNameColour(ka.Level);
					}
					
					if ( screenPos.z > 0 && rectGUI.y > playerCam.pixelRect.yMin && rectGUI.y + rectGUI.height < playerCam.pixelRect.yMax ) 
					{
						GUI.Box( rectGUI, text, boxStyle );
					}
				}
				
				if ( dmgStr != null )
				{
					if ( dmgTimer < Time.time ) 
					{
						dmgTimer = Time.time  + 0.1f;
						dmgYPos += 15f;
					}
					
					// Offsets from where the name label sits, so the number rises from above the
					// name.
					rectGUI.y -= dmgYPos;
					
					boxStyle.font = numberFont;
					
					boxStyle.alignment = TextAnchor.MiddleCenter;
					
					// dmgStr always comes from an int, so parsing succeeds; positive values show
					// green, zero and negative red.
					if ( int.Parse(dmgStr) > 0 ) boxStyle.normal.textColor = Color.green;
					else						boxStyle.normal.textColor = Color.red;
					
					if ( screenPos.z > 0 && rectGUI.y > playerCam.pixelRect.yMin && rectGUI.y + rectGUI.height < playerCam.pixelRect.yMax ) 
					{
						GUI.Box( rectGUI, dmgStr, boxStyle );
					}
					
					if ( dmgYPos > 150f )
					{
						dmgTimer = 0f;
						
						dmgYPos = 0;
						dmgStr = null;
					}
				}
			}
		}
	}
	
	public	void	setFullHealth()
	{
		// health is never fuller than 1
		if ( ka.getHealthPercent() < 1 )
		{
			ka.setNetHealth( 1, 0, Vector3.zero, false );
		}
	}
	
	public	bool	isDamaged()
	{
		if ( dmgStr != null && dmgStr.Length > 0 ) return true;
		return false;
	}
	
	/// <summary>
	/// Restarts the float from its lowest position even if a number is already showing.
	/// </summary>
	public	void	setDamageGUI( int inDmg )
	{
		dmgTimer = 0f;
		dmgYPos = 0;
		dmgStr = inDmg.ToString();
	}
	
	/// <summary>
	/// Clips instead of scaling: the group is narrowed to width times percent, e.g. 100 px at 0.4
	/// gives f = 60 and a 40 px group, and the full-size texture drawn inside is cut off at that
	/// edge.
	/// </summary>
	private void drawHorzFill( GUIStyle gs, Rect inRec1, Rect inRec2, float percent, Texture2D tex )
	{
		if ( tex )
		{
			Rect r1 = inRec1;
			Rect r2 = inRec2;
			float f;
				
		    f = r1.width - r1.width* percent;
			r1.width -= f* 1f;
	
		    GUI.BeginGroup(r1);
		    
		    GUI.Box(r2, tex, gs );
		
		    GUI.EndGroup();
		}
	}
	
	public	void	setOrigAttackDistance( float val )
	{
		origAttackDistance = val;
	}
	
	/// <summary>
	/// Switches to a new attacker and widens the attack distance to 200 for 5 s; repeated calls
	/// with the current target do nothing, and henchmen react only when henchman attacks are
	/// allowed.
	/// </summary>
	public	void	setAttackedBy( GameObject inTarget )
	{
		if ( isHenchMan )
		{
			if ( ks == null )
			{
				ks = (IxleniaSelect) GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
			}
			
			if ( ! ks.getHenchieAttack() ) return;
		}
		
		if ( inTarget && inTarget.transform != target )
		{
			target = inTarget.transform;
			attackTarget = true;
			
			// Clearing the destination ends any MoveToDest loop so the character can engage.
			setDest( Vector3.zero );
			
			if ( ! isNetMob && ! isHenchMan && ! kc.IsWeaponMounted() ) kc.toggle_Weapon();
			
			// Keeps a second hit during the 5 s window from recording 200 as the original
			// distance.
			if ( attackDistance < 200 ) origAttackDistance = attackDistance;
			
			attackDistance = 200f;
			
			ka.attackDistance = 200f;
			
			StartCoroutine( resetAttackBy() );
		}
	}
	
	IEnumerator resetAttackBy()
	{
		yield return new WaitForSeconds( 5f );
		
		attackDistance = origAttackDistance;
		ka.attackDistance = origAttackDistance;
	}
	
	/// <summary>
	/// Follows the current destination until it becomes zero, re-querying the path each pass and
	/// breaking out early when an attacker is in range.
	/// </summary>
	IEnumerator MoveToDest()
	{
		Vector3	lastDest=Vector3.zero;
		
		while ( Application.isPlaying && enabled && destinationPos != Vector3.zero )
		{
			Vector3	setPos = destinationPos;
			
			targetPos = setPos;
			targetNetPos = setPos;
			
			// The path is rebuilt toward currTargetPos on every pass, so the destination follows
			// path updates.
			if ( useAIPaths ) setDest (AIp.findPathTo( currTargetPos ) );
			
			yield return StartCoroutine( MoveTowards( false, destinationPos ) );
			
			yield return new WaitForSeconds(0.1f);
			
			if ( ais && canSeeTarget() )
			{
				// see if anyone is attacking me
				Transform	trans;
				
				trans = ais.targetInRangeOfMe( this.transform, attackDistance );
				
				if ( trans )
				{
					target = trans;
					attackTarget = true;
					
					setDest( Vector3.zero );
					
					if ( ! isNetMob && ! isHenchMan && ! kc.IsWeaponMounted() ) kc.toggle_Weapon();
					
					break;
				}
			}
			
			// set dest to an attack
			if ( target && attackTarget && canSeeTarget() )
			{
				Vector3 relativePos = currTargetPos - target.position;
				
				// at dest and made it to an attack vector plus some range
				if ( relativePos.magnitude > attackDistance * 2f && lastDest != destinationPos )
				{
					stopSeeking();
				}
			}
		
			lastDest = destinationPos;
		}
		
		stopSeeking();
	}
	
	public bool	getAttackTarget()
	{
		return attackTarget;
	}
	
	/// <summary>
	/// Waits idleTime per pass and returns once combat should start; while waiting it sheathes the
	/// weapon and walks a path toward the target.
	/// </summary>
	IEnumerator Idle () 
	{
		while ( Application.isPlaying && enabled ) 
		{
			if ( target != null && ! ka.IsDead() )
			{
				playSoundIfShaman();

				// wait, if needed
                cc.SimpleMove(Vector3.zero);
				
                yield return new WaitForSeconds(idleTime);


				Vector3 relativePos = Vector3.zero;
				
				if ( target  != null ) relativePos = transform.position - target.position;

				if ( ais && canSeeTarget() )
				{
					// see if anyone is attacking me
					Transform	trans;
					
					trans = ais.targetInRangeOfMe( this.transform, attackDistance );
					
					if ( trans )
					{
						target = trans;
						attackTarget = true;
							
						if ( ! isNetMob && ! isHenchMan && ! kc.IsWeaponMounted() ) kc.toggle_Weapon();
						
						break;
					}
				}
				
				// A zero relativePos means no target was sampled, so it does not count as being in
				// range.
				if ( attackTarget && relativePos != Vector3.zero && relativePos.magnitude < attackDistance && canSeeTarget() )
				{
					if ( ! isNetMob && ! isHenchMan && ! kc.IsWeaponMounted() ) kc.toggle_Weapon();
					
					break;
				}
				
				if ( ! isNetMob && ! isHenchMan && kc.IsWeaponMounted() ) kc.toggle_Weapon();
			
				if ( target && useAIPaths )
				{
					// The path goal is taken from the target once and kept until stopSeeking or
					// searchFailed resets it.
					if ( currTargetPos == Vector3.zero )
					{
						currTargetPos = target.position;
					
						AIp.GoTo( currTargetPos );
					}
					
					setDest( AIp.findPathTo( currTargetPos ) );
				}
				
				if ( destinationPos != Vector3.zero )
				{
					yield return StartCoroutine(MoveToDest());
				}
			}
			else
			{
				// With no target, or when dead, the loop just polls every 2 s.
				yield return new WaitForSeconds(2f);
			}
		}
	}
	
	void FixedUpdate()
	{
		if ( ka.IsDead() ) return;
		
		if (faceTarget) 
		{
			// Turning speed grows with movement speed, e.g. speed 2 gives 200 + 120 = 320 degrees
			// per second.
			AIAngle = RotateTowardsPosition (targetPos, rotateSpeed + Mathf.Abs(60f * kc.getMoveSpeed()));
			AIAngle = Mathf.Abs(AIAngle);
		}
		
		// Both checks throttle themselves, so calling them every physics step is cheap.
		checkNetOutOfRange();
		
		checkNetMobPos();
	}
	
	IEnumerator restoreStep()
	{
		yield return new WaitForSeconds(2f);
		
		cc.stepOffset = 0.5f;
	}

	void OnControllerColliderHit( ControllerColliderHit hit )
	{
		// Touching these layers raises stepOffset to 5 for 2 s so the controller can climb over
		// the obstacle; restoreStep then sets it back to 0.5.
		if ( hit.gameObject && (hit.gameObject.layer == 11 || hit.gameObject.layer == 14 || hit.gameObject.layer == 0) ) 
        {
			cc.stepOffset = 5f;
			
			StartCoroutine(restoreStep());
		}
		else if ( hit.gameObject && ( hit.gameObject.layer == 0 || hit.gameObject.layer == 8 || hit.gameObject.layer == 15 ) ) 
		{
			cc.stepOffset = 0.5f;
		}
	}
	
	/// <summary>
	/// Net mobs always count as seeing. Otherwise one linecast between the two mesh bounds centres
	/// runs at most every 2 s; a target without a MeshFilter counts as visible.
	/// </summary>
	public	bool	canSeeTarget()
	{
		if ( isNetMob ) return true;
		
		if ( lastCanSeeTimer > Time.time ) return lastCanSeeState;
		
		lastCanSeeTimer = Time.time + 2f;
		
		if ( target )
		{
			lastCanSeeState = true;
			
			Vector3 pos;
			
			MeshFilter	mf1, mf2;
			
			Vector3		orig;
			
			pos = gameObject.transform.position;
			
			mf1 = (MeshFilter) gameObject.GetComponent(typeof(MeshFilter));
			
			pos += mf1.mesh.bounds.center;
			
			orig = target.position;
			
			mf2 = (MeshFilter) target.gameObject.GetComponent(typeof(MeshFilter));
			
			if ( mf2 )
			{
				orig += mf2.mesh.bounds.center;
				
				RaycastHit	hit;
				int			checkDist;
				
				// Any hit on layers 11, 9, 0 or 14 between the two points counts as blocked.
				checkDist = 1 << 11;
				checkDist += 1 << 9;
				checkDist += 1 << 0;		// terrain
				checkDist += 1 << 14;
				
				if ( Physics.Linecast( pos, orig, out hit, checkDist ) ) 
				{
					lastCanSeeState = false;
					
					return false;
				}
			}
		}
		
		return true;
	}
	
	IEnumerator Attack() 
	{
		Vector3 attackPos = Vector3.zero;
		
		while ( ! ka.IsDead() && Application.isPlaying && enabled ) 
		{
			if ( dontAttack )		break;
			
			if ( isHenchMan )
			{
				if ( ks == null )
				{
					ks = (IxleniaSelect) GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
				}
				
				if ( ! ks.getHenchieAttack() ) yield break;
			}
			
		
			playSoundIfShaman();

			// The attack point is re-picked at most once per second, or sooner when MoveTowards
			// zeroes lastRadiusCheck.
			if ( target && lastRadiusCheck < Time.time )
			{
				lastRadiusCheck = Time.time + 1f;
				
				float	checkDist=ka.attackRadius;
				
				if ( ka.isRangeFighter )	checkDist = ka.rangeAttackDist;
				
				Vector3 relativePos = attackPos - target.position;
				if ( relativePos.magnitude > checkDist || ! canSeeTarget() )
				{
					Vector3		dest;
					
					// Picks a random point around the target: its forward and right axes each get
					// a random sign and a random length from 0 to 1. For range fighters both are
					// scaled by 0.8 of rangeAttackDist, e.g. 20 gives up to 16 units on each axis.
					dest = target.TransformDirection(Vector3.forward);
					Vector3	destLeft = target.TransformDirection(Vector3.right);
					float	randSign;
					
					randSign = 1f;
					
					if ( Random.value < 0.5f )	randSign = -1f;
					
					dest *= randSign;
					
					randSign = 1f;
					
					if ( Random.value < 0.5f )	randSign = -1f;
					
					destLeft *= randSign;
					
					dest *= Random.value;
					destLeft *= Random.value;
					
					if ( ka.isRangeFighter )
					{
						dest *= ( ka.rangeAttackDist * 0.8f );
						
						destLeft *= ( ka.rangeAttackDist * 0.8f );
					}
					
					attackPos = target.position + dest + destLeft;
				}
				else
				{
					// Melee fighters in range chase the target's exact position; range fighters
					// keep their chosen spot.
					if ( ! ka.isRangeFighter )
					{
						attackPos = target.position;
					}
				}
			}
			
		
			yield return StartCoroutine(MoveTowards(attackTarget, attackPos));
			
			// A range fighter in its attack holds still and faces the target; the first pass arms
			// a 1.8 s timer and a later pass after it expires releases the fire flag.
			if ( ka.IsAttacking() && ka.isRangeFighter && target != null ) 
			{
				Vector3	setPos = target.position;
				
				targetPos = setPos;
				attackPos = setPos;
				targetNetPos = setPos;
				
				kc.setVertMove( 0f );
				kc.setHorzMove( 0f );
				
				faceTarget = true;
				
				if ( rangeFightTimer == 0 )
				{
					rangeFightTimer = Time.time + 1.8f;
				}
				else if ( rangeFightTimer > 0 && rangeFightTimer < Time.time )
				{
					ka.setEnemyFire( false );
					rangeFightTimer = 0;
				}
			}
			
			// Moving characters re-evaluate every 0.1 s; range fighters mid-attack wait 1 to 6 s,
			// melee fighters 0.1 to 1.1 s.
			if ( kc.getVertMove() != 0 || kc.getHorzMove() != 0 ) 
			{
				yield return new WaitForSeconds(0.1f);
			}
			else if ( isHenchMan )
			{
				yield return new WaitForSeconds(Random.value * 0.5f);
			}
			else if ( kc.IsAttacking() && ka.isRangeFighter )	
			{
				float attackWait = 5.0f;
				yield return new WaitForSeconds(1f + attackWait * Random.value);
			}
			else if ( kc.IsAttacking() )
				yield return new WaitForSeconds(0.1f + Random.value);

			if ((ka.IsHit() && kc.IsAttacking()) || ka.IsDead() )
            {
                ka.setEnemyFire(false);
            }
			
            Vector3 lastTargetPos = Vector3.zero;
			
			// Sight must stay lost for the full 5 s before the character gives up; seeing the
			// target again resets the timer.
			if ( ! canSeeTarget() ) 
			{
				if ( canSeeTimer == 0 )
				{
					canSeeTimer = Time.time + 5f;
				}
				else if ( canSeeTimer < Time.time ) 
				{	
					outOfRange = true;
					
					lastTargetPos = target.position;
				}
			}
			else
			{
				canSeeTimer = 0;
			}
			// outOfRange can also be set by MoveTowards or setOutOfRange; leaving here returns
			// Start to Idle.
			if ( outOfRange ) 
			{
				Vector3	setPos = lastTargetPos;
				
				targetPos = setPos;
				targetNetPos = setPos;
				
				stopSeeking();
				break;
			}
		}
		
		if ( ka.IsDead() && kc.IsAttacking() )
        {
            ka.setEnemyFire(false);
			ka.setNetEnemyFire( false );
        }
		
		faceTarget = false;
	}
	
	public	void	setOutOfRange()
	{
		outOfRange = true;
	}
	
	/// <summary>
	/// Like stopSeeking, but leaves AIPaths alone and requires kc to be present.
	/// </summary>
	public void searchFailed()
	{
		vertMove = 0f;
		
		kc.setVertMove( 0f );
		
		kc.setHorzMove( 0f );
		
		currTargetPos = Vector3.zero;
	}

	/// <summary>
	/// Halts all movement input and clears the path goal; destinationPos itself is left unchanged.
	/// </summary>
	void stopSeeking()
	{
		vertMove = 0f;
			
		if ( kc ) 
		{
			kc.setVertMove( 0f );
			
			kc.setHorzMove( 0f );
		}
		
		if ( AIp ) AIp.stopSeeking();
		
		currTargetPos = Vector3.zero;
	}
	
	/// <summary>
	/// Releases the fire flag a random 1 to 3 s after it was pressed.
	/// </summary>
	IEnumerator clearFireButton()
	{
		yield return new WaitForSeconds(1f + 2f * Random.value );
		
		ka.setEnemyFire( false );
	}
	
	IEnumerator clearNetFireButton()
	{
		yield return new WaitForSeconds(1.25f);
		
		ka.setNetEnemyFire( false );
	}
	
	/// <summary>
	/// Runs one steering step: either stops or presses fire on arrival, or sets forward input, then
	/// decides facing and whether the target is out of range. The caller loops it.
	/// </summary>
	public IEnumerator MoveTowards( bool targetIsPlayer, Vector3 destPos ) 
	{
		if ( kc.getNoControl() )
		{
			ka.setEnemyFire( false );
			ka.setNetEnemyFire( false );
			
			faceTarget = false;
			
			stopSeeking();
		}
		else
		{
			if ( ka.IsDead() ) yield break;
			
			outOfRange = false;
			
			Vector3 setPos = destPos;
			
			targetPos = setPos;
			targetNetPos = setPos;
			
			if ( kc.ignoreGravity )
			{
				Vector3	curPos = transform.position;
				
				// For flying characters, e.g. target y 10 and own y 5 give 7, so vertMoveMod is
				// 0.07 and vertical speed is 7 percent of the maximum; gaps of 100 or more use
				// full speed.
				float totalDist = Mathf.Abs(targetPos.y) + 2f - Mathf.Abs(curPos.y);
				
				float	vertMoveMod = 0f;
				
				if ( Mathf.Abs(totalDist) > 1f )
				{
					vertMoveMod = totalDist * 0.01f;
					
					if ( vertMoveMod < 1f ) kc.setVertSpeed( kc.maxVeryFlySpeed * vertMoveMod ); 
					else			kc.setVertSpeed( kc.maxVeryFlySpeed );
				}
				else
				{
					kc.setVertSpeed(0f);
				}
			}
			
			// Measured from the attack point in local space, not from the character's origin.
			Vector3 relativePos = transform.TransformPoint( ka.attackPosition ) - destPos;
			
			float attackRadius = ka.attackRadius;
			
			// Path waypoints use the path arrival radius; attack moves use the weapon's reach.
			if ( ! targetIsPlayer )	attackRadius = AIp.arrivalRadius;
			
			float val;
			
			val = relativePos.magnitude;
			
			if ( val < attackRadius || ( targetIsPlayer && ka.isRangeFighter && val < ka.rangeAttackDist ) )
			{
				if ( ! targetIsPlayer ) 
				{
					kc.setVertMove(0f);
			
					kc.setHorzMove(0f);
				}
				else
				{
					// if i'm at the target, don't move
					if ( target && ! ka.IsDead() && targetIsPlayer && ! ka.IsHit() && ! kc.IsAttacking() && canSeeTarget() )
					{
						if ( destPos != target.position )
						{
							// Moving to an offset point, not the target itself, so Attack picks a
							// fresh attack point on its next pass.
							lastRadiusCheck=0f;
						}
						
						// Pressed here and released 1 to 3 s later by clearFireButton.
						ka.setEnemyFire(true);
						
						StartCoroutine( clearFireButton() );
						
						stopSeeking();
						
						yield return new WaitForSeconds(1f);
					}
				}
			}
			else if ( val > attackRadius || ! targetIsPlayer )
			{
				if ( kc.IsAttacking() )
				{
					ka.setEnemyFire(false);
					
					yield return new WaitForSeconds(1f);
				}
				else
				{
					// Slows to 0.5 within twice the radius, e.g. radius 2 and distance 3; farther
					// away the previous vertMove is kept.
					if ( val < attackRadius * 2f ) vertMove = 0.5f;
					else if ( val < attackRadius * 1.5f ) vertMove = 0.3f;
					else if ( val < attackRadius * 1.25f ) vertMove = 0.1f;
					
					kc.setVertMove( vertMove );
					
					// While walking a path, if the target is already within reach, stop and clear
					// the destination so MoveToDest ends.
					if ( ! targetIsPlayer && attackTarget && target )
					{
						relativePos = transform.TransformPoint( ka.attackPosition ) - target.position;
						
						attackRadius = ka.attackRadius;
						if ( relativePos.magnitude < attackRadius )
						{
							kc.setVertMove( 0f );
							
							setDest( Vector3.zero );
						}
					}
				}
			}
			
			if ( ka.InAttackAni() )
			{
				faceTarget = true;
			}
			else if ( kc.IsAttacking() && AIAngle < 30 )
			{
				faceTarget = false;
			}
			else
			{
				faceTarget = true;
			}
			
			// A target farther than attackDistance makes Attack give up on its next check.
			if ( targetIsPlayer && val > attackDistance )
			{
				outOfRange = true;
			}
			else if ( val > attackRadius )
			{
				// Speeds up by 0.1 when facing within 5 degrees, otherwise slows and turns; near
				// arrival another 0.1 is taken off, and the result is clamped to 0 to 1.
				if ( AIAngle < 5 )
				{
					vertMove += 0.1f;
				}
				else
				{
					vertMove -= 0.1f;
					faceTarget = true;
				}
				
				if ( val < attackRadius * 1.5f ) vertMove -= 0.1f;
				
				if ( vertMove > 1f ) vertMove = 1f;
				else if ( vertMove < 0 ) vertMove = 0;
				
				kc.setVertMove( vertMove );
				
			}
		}
	}
	
	/// <summary>
	/// Turns at most rotateSpeed times the frame time but returns the full signed angle, e.g. a
	/// target 90 degrees right at 200 deg/s and 0.02 s turns 4 degrees and returns 90.
	/// </summary>
	float RotateTowardsPosition( Vector3 rotTargetPos, float rotateSpeed )
	{
		// Compute relative point and get its orientation
		Vector3 relative = transform.InverseTransformPoint(rotTargetPos);
		float angle = Mathf.Atan2(relative.x, relative.z) * Mathf.Rad2Deg;
		
		// Clamp it with the max rotation speed
		float maxRotation = rotateSpeed * Time.deltaTime;
		float clampedAngle = Mathf.Clamp(angle, -maxRotation, maxRotation);
		
		// Rotate
		transform.Rotate(0, clampedAngle, 0);
		
		return angle;
	}
	
	/// <summary>
	/// Uses range reach for range fighters and melee reach otherwise, with 2 units of slack.
	/// </summary>
	public	bool	IsTargetInRange()
	{
		if ( target == null ) return false;
		
		float attack = ka.attackRadius;
		
		if ( ka.isRangeFighter )	attack = ka.rangeAttackDist;
		
		if ( (gameObject.transform.position - target.position).magnitude < attack + 2f ) return true;
		
		return false;
	}
	
	public	Transform getTarget()
	{
		return target;
	}
	
	/// <summary>
	/// Clears the sight cache so the next canSeeTarget call does a fresh linecast, and releases
	/// fire when the new target is not to be attacked.
	/// </summary>
	public	void	setTarget( Transform inTarget, bool inAttackTarget )
	{
		lastCanSeeTimer = 0f;
		
		if ( target != inTarget ) stopSeeking();
		
		if ( kc && ! inAttackTarget && kc.IsAttacking() )
		{
			ka.setEnemyFire( false );
		}
		
		target = inTarget;
		attackTarget = inAttackTarget;
	}
	
	/// <summary>
	/// When the 5 s deadline passes, a mob still more than 2 units from its network destination is
	/// snapped to the last network position; if the destination has changed since, the check is
	/// re-armed for another 5 s, otherwise it is cleared.
	/// </summary>
	void	checkNetOutOfRange()
	{
		if ( netOutOfRange > 0 && netOutOfRange < Time.time )
		{
			netOutOfRange = 0;
			
			if ( currentNetDest != Vector3.zero )
			{
				if ( (gameObject.transform.position - currentNetDest).magnitude > 2f && currentNetPos != Vector3.zero )
				{
					gameObject.transform.position = currentNetPos;
				}
				
				if ( (currentNetDest - netDest).magnitude > 2f )
				{	
					currentNetDest = netDest;
					
					netOutOfRange = Time.time + 5f;
				}
				else
				{
					currentNetDest = Vector3.zero;
				}
			}
		}
	}
	
	public	void	setCurrentNetPos( Vector3 pos )
	{
		currentNetPos = pos;
	}
	
	/// <summary>
	/// With no local destination the check is disarmed; a zero position clears it; otherwise a 5 s
	/// check is armed if idle, or re-armed when the destination moves by more than 2 units.
	/// </summary>
	public	void	setNetDest( Vector3 pos )
	{
		if ( destinationPos == Vector3.zero )
		{
			netOutOfRange = 0;
		}
		else if ( pos == Vector3.zero )	
		{
			currentNetDest = pos;
			
			netOutOfRange = 0;
		}
		else if ( netOutOfRange == 0 ) 	
		{
			netOutOfRange = Time.time + 5;
			
			currentNetDest = pos;
		}
		else if ( pos != Vector3.zero ) 	
		{
			if ( (currentNetDest - pos).magnitude > 2f )
			{
				netOutOfRange = Time.time + 5;
				
				currentNetDest = pos;
			}
		}
		
		setDest( pos );
	}
	
	/// <summary>
	/// Moves toward currentNetPos now and queues curDest, which checkNetMobPos applies on arrival.
	/// </summary>
	public	void	setNetMobDest( Vector3 currentNetPos, Vector3 curDest )
	{
		netPos = curDest;
		
		setDest( currentNetPos );
	}
	
	void	checkNetMobPos()
	{
		// Checked once per second, only for network mobs.
		if ( isNetMob && lastCheckNetPos < Time.time )
		{
			lastCheckNetPos = Time.time + 1f;

			if ( netPos != Vector3.zero )
			{
				if ( (gameObject.transform.position - netDest).magnitude <= AIp.arrivalRadius )
				{
					setDest( netPos );
					
					netPos = Vector3.zero;
				}
			}
		}
	}
	
	/// <summary>
	/// Zero clears the live destination but leaves netDest holding the last real one.
	/// </summary>
	public	void	setDest( Vector3 pos )
	{
		destinationPos = pos;
		
		if ( destinationPos != Vector3.zero )
		{
			netDest = destinationPos;
		}
	}
	
	public	Vector3	getNetDest()
	{
		return netDest;
	}
	
	public	Vector3	getNetTargetPos()
	{
		return targetNetPos;
	}
	
	/// <summary>
	/// Being hit also counts as attacking here.
	/// </summary>
	public bool IsAttacking()
	{
		if ( ( kc && kc.IsAttacking() ) || ( ka && ka.IsHit() ) ) return true;
		else return false;
	}
	
	public	bool	IsDead()
	{
		if ( ka && ka.IsDead() ) return true;
		
		return false;
	}
	
	public	bool	IsWeaponMounted()
	{
		if ( kc && kc.IsWeaponMounted() ) return true;
		
		return false;
	}
	
	public 	void	toggle_Weapon()
	{
		if ( kc )
		{
			kc.toggle_Weapon();
		}
	}
	
	/// <summary>
	/// The network fire flag is released automatically 1.25 s later.
	/// </summary>
	public  void	setNetEnemyFire( bool inBool )
	{
		if ( ka )
		{
			ka.setNetEnemyFire( inBool );
			
			StartCoroutine( clearNetFireButton() );
		}
	}
	
	public void setNetHealth( float percent, int inStrikeLevel, Vector3 pos, bool doKnockBack )
	{
		if ( ka )
		{
			ka.setNetHealth( percent, inStrikeLevel, pos, doKnockBack );
		}
	}
}
