/*
 * Drives a character's movement, jumping, gravity, swimming and animation choice on each physics
 * step, and for the player character also ticks hunger, stamina, health and mana. FixedUpdate is
 * the hub: it picks an animation in chooseAni, reads keys in UpdateSmoothedMovementDirection,
 * works out the water state, then applies water gravity or normal gravity, followed by wall
 * jumping and jumping, and finally moves the CharacterController and stores the collision flags
 * that IsGrounded reads. Keys come from IxleniaInput when the object is controllable, and
 * otherwise from the Enemy fields set through setHorzMove, setVertMove, setJumpMove and
 * setBlockKey. Override keys and overRideAni let dodges, blocks, sitting and sheathing take over
 * from those keys. Start must run before most members, because kwas, ka, cam and ks are looked up
 * there.
 */
using System.Collections;
using UnityEngine;
using System;

[RequireComponent(typeof(CharacterController))]
[AddComponentMenu("Third Person Player/Third Person Controller")]
public class IxleniaControls : MonoBehaviour
{
	/// <summary>
	/// When true, toggle_Weapon mounts the weapon straight away instead of starting the sheath
	/// animation.
	/// </summary>
	public bool monsterMount;
	/// <summary>
	/// When true, ApplyJumping, SuperJump, propeller and the three-argument Slam return at once.
	/// FixedUpdate also clears the jump and fall state on every step, and OnControllerColliderHit
	/// stops this collider from hitting whatever it touches.
	/// </summary>
	public bool ignoreGravity;
	public float maxVeryFlySpeed;
	/// <summary>
	/// When true, UpdateSmoothedMovementDirection and FixedUpdate ignore movement, turning and jump
	/// keys. chooseAni plays the death animation once health drops below 1.
	/// </summary>
	bool NoControl; //Do not use: use setNoControl(bool);
	/// <summary>
	/// KE_NONE means no override. Any other value is played by chooseAni while the character stands
	/// still, and the sit values make IsSitting true. chooseAni clears it through clearOverRideAni
	/// whenever the character jumps, falls, walks or attacks.
	/// </summary>
	public KWASEngine.KE_ANIMATIONINDEX overRideAni;
	public bool overRideMix;
	public float overRideStr;
	public float walkSpeed;
	public float runSpeed;
	public float inAirControlAcceleration;
	public float jumpHeight;
	public float extraJumpHeight;
	/// <summary>
	/// Subtracted from verticalSpeed every second by ApplyGravity and by one branch of
	/// ApplyWaterGravity. It is separate from JumpGravity, which only sets the launch speed.
	/// </summary>
	public float gravity;
	/// <summary>
	/// Used only by CalculateJumpVerticalSpeed to turn a jump height into a launch speed.
	/// </summary>
	public float JumpGravity;
	public float inWaterGravity;
	/// <summary>
	/// Deceleration used while the jump button is held on the way down. verticalSpeed is capped at
	/// minus controlledDescentMax.
	/// </summary>
	public float controlledDescentGravity;
	public float controlledDescentMax;
	/// <summary>
	/// Multiplied by Time.deltaTime to give the Lerp factor that moves moveSpeed toward the target
	/// speed.
	/// </summary>
	public float speedSmoothing;
	public float rotateSpeed;
	public float inAirRotateSpeed;
	public float trotAfterSeconds;
	
	public bool canJump;
	public bool canControlDescent;
	public bool canWallJump;
	public bool toggleWeaponEquipted;	
	
	/// <summary>
	/// The intervals and gains used by updateLife. The last...Change fields hold the future
	/// Time.time at which the next tick is allowed, not the time of the last tick.
	/// </summary>
	private float stamDrain = 5.0f;
	private float stamGain = 8.9f;
	private float stamKombatDrain = 10.0f;
	private float lastStamChange;
	private float lastHungryChange;
	private float lastCombatStamDrain;
	private float healthGain = 3.0f;
	private float lastHealthChange;
	private float manaGain = 9.5f;
	private float lastManaChange;
    /// <summary>
    /// Minimum seconds between two jumps, checked against lastJumpTime.
    /// </summary>
    private float jumpRepeatTime = 0.05f;
    /// <summary>
    /// Half-width, in seconds, of the window around a wall touch in which a jump press counts as a
    /// wall jump.
    /// </summary>
    private float wallJumpTimeout = 0.15f;
    /// <summary>
    /// How long a jump press stays buffered before ApplyJumping ignores it.
    /// </summary>
    private float jumpTimeout = 0.15f;
    /// <summary>
    /// Grace period used by IsGroundedWithTimeout after the last grounded step.
    /// </summary>
    private float groundedTimeout = 0.25f;
	
	bool underWater;
	bool isAttacking;
	float attackOutOfStamTimer;
	
    /// <summary>
    /// Unit horizontal heading. It is kept when the keys are released, so moveSpeed winds down
    /// along the last heading.
    /// </summary>
    Vector3 moveDirection = Vector3.zero;
    float verticalSpeed = 0.0f;
    /// <summary>
    /// Once per second during a rise, ApplyGravity compares the height with lastJumpcheck to detect
    /// a stalled ascent.
    /// </summary>
    float vertTimeCheck = 0f;
    Vector3 lastJumpcheck;
    float moveSpeed = 0.0f;

    /// <summary>
    /// Result of the last controller move. IsGrounded reads it, and the jump methods zero it so the
    /// character counts as airborne at once.
    /// </summary>
    CollisionFlags collisionFlags;

    bool jumping = false;
    bool propellerJump =false;
    bool jumpingReachedApex = false;
    bool inSheth;

    bool didLand = false;
	
    /// <summary>
    /// Starts far in the past so that no jump is buffered on the first step.
    /// </summary>
    float lastJumpButtonTime = -10.0f;
    float lastJumpTime = -1.0f;

    /// <summary>
    /// Filled by OnControllerColliderHit during the controller move. ApplyWallJump reads it on the
    /// next step, and FixedUpdate clears it after building the motion.
    /// </summary>
    Vector3 wallJumpContactNormal;        
    float wallJumpContactNormalHeight;
    float lastJumpStartHeight;
    float touchWallJumpTime = -1.0f;

    /// <summary>
    /// Extra world-space velocity from SuperJump or Slam, added to the motion every step. While it
    /// is non-zero, the jump keys are forced off. It is cleared on landing.
    /// </summary>
    Vector3 inAirVelocity = Vector3.zero;

    float lastGroundedTime = 0.0f;
	
	bool slammed; //is a flag telling us that the jump should not be transformed relative to the character

    bool isControllable;
	bool isNetPlayer;
	string netName;

    /// <summary>
    /// Movement axes for the current step, in the range -1 to 1 or an override value. They are
    /// reset at the start of every UpdateSmoothedMovementDirection call.
    /// </summary>
    float vertKey;
    float horzKey;
    /// <summary>
    /// Last non-zero values, kept for the network getters, which clear them when read.
    /// </summary>
    float vertNetKey;
    float horzNetKey;
    float netMoveSpeed;
    float netVerticalSpeed;

    MouseOver3D mo;
	
	KWASAnimate kwas;
	ColourEngine ce;
	/// <summary>
	/// True until chooseAni applies the seated controller offset. clearOverRideAni undoes the
	/// offset only when this is false, then sets it back to true.
	/// </summary>
	bool offsetNotSet;
	bool jumpAniSet;
	
	/// <summary>
	/// Index of the "head" node found in Start. It is -1 when there is none, which turns the lean
	/// effect off.
	/// </summary>
	int headNodeIDX;
	bool horzNodeRotated;
    int attackStrike;
    bool busy;

    bool PlayerJumpButton;
    bool PlayerJumpNetButton;

    bool isFalling;
	/// <summary>
	/// Zero when not armed. Otherwise it is the Time.time after which a steady descent is treated
	/// as falling.
	/// </summary>
	float chkIsFallingTimer;
	BodyTrails bt;
    UnderwaterEffects ue;
    /// <summary>
    /// Position of the water surface. A zero vector turns the water checks in FixedUpdate off.
    /// </summary>
    Vector3 waterPos = Vector3.zero;
    float fallTimer;

    CharacterController controller;
    Vector3 curPos;	
	
	float EnemyHorizontal;
	float EnemyVertical;
	bool EnemyJumpButton;
	bool EnemyBlockKey;
	
	bool runWalk;
	bool stamWalkToggled;


    IxleniaCamera	cam;
    IxleniaAttack	ka;
    IxleniaSelect	ks;

    public GameObject underWaterBubbles;
    public GameObject waterSplash;	
	
	/// <summary>
	/// While either value is non-zero it replaces the player or enemy key on that axis. Dodges and
	/// grab breaks steer the character this way.
	/// </summary>
	float vertOverRideKey;
	float horzOverRideKey;
	bool underWaterSpeedCheck;
	bool useSwimAnims;
	bool isUnderWater;
	
	/// <summary>
	/// Until this time, ApplyGravity returns early, so an attack in the air hangs in place briefly.
	/// </summary>
	float slideAttackAirTimer;
	
	float sittingY; //Use this only if the player sitting somewhere is not coorectly aligned with it's position and you don't want to move.  MAKE SURE you setSittingY(0) to inactivate.
	
	Vector3 standUpAt; //do not use this directly:  use: setStandUpAt(Vector3(x,y,z));

    /// <summary>
    /// Writes the flag read by the movement, jump and death checks described on the field.
    /// </summary>
    public void setNoControl(bool inBool)
    {
        NoControl = inBool;
    }

    public bool getNoControl()
    {
        return NoControl;
    }

	public void setNetName(string inName)
	{
		netName = inName;
	}
	
	public string getNetName()
	{
		return netName;
	}
	
	/// <summary>
	/// Position cached by FixedUpdate before this step's move, so it lags the transform by that
	/// step's motion.
	/// </summary>
	public Vector3 getCurPos()
	{
		return curPos;
	}
	
    void Awake()
    {
        // Starting heading is the object's forward axis, so the first smoothed move goes the way
        // it faces.
        moveDirection = transform.TransformDirection(Vector3.forward);

        // The tag test ignores case, so "player" and "Player" both make the object take keyboard
        // input.
        if ((gameObject.tag.ToLower().Equals("player")))
        {
            isControllable = true;
        }
        else
        {
            isControllable = false;
        }

        // Automatically grab the character controller when we start up
        controller = (CharacterController)GetComponent(typeof(CharacterController));
    }

	/// <summary>
	/// Hides the mesh and stops keyboard input. ShowPlayer restores both, taking controllability
	/// from the tag again.
	/// </summary>
	void HidePlayer()
	{
		gameObject.renderer.enabled = false;
		isControllable = false;
	}
	
	void ShowPlayer()
	{
		gameObject.renderer.enabled = true;
        if ((gameObject.tag.ToLower().Equals("player")))
        {
            isControllable = true;
        }
        else
        {
            isControllable = false;
        }
	}

	public void setVertOverRideKey(float val)
	{
		vertOverRideKey = val;
	}
	
	public float getVertOverRideKey()
	{
		return vertOverRideKey;
	}
	
	public void setHorzOverRideKey(float val)
	{
		horzOverRideKey = val;
	}
	
    /// <summary>
    /// Turns keys into moveDirection and a smoothed moveSpeed, leans the head and root nodes when
    /// strafing, sets the animation playback direction and applies keyboard turning. It runs from
    /// FixedUpdate after chooseAni, so the animations chosen this step still see last step's keys
    /// and speeds.
    /// </summary>
    void UpdateSmoothedMovementDirection()
    {
		bool grounded = IsGrounded();

		// Forward vector relative to the character along the x-z plane
        Vector3 forward = transform.TransformDirection(Vector3.forward);        
          forward.y = 0.0f;        
          forward = forward.normalized;        

		// Right vector relative to the character along the x-z plane
          Vector3 right = transform.TransformDirection(Vector3.right);
          right.y = 0.0f;
          right = right.normalized;

        vertKey = 0f;
        horzKey = 0f;
        // While grabbed, the movement keys stay zero. Pressing jump sets vertOverRideKey to -0.5
        // as a marker and starts the grab-break animation from frame 0. chooseAni then continues
        // the sequence and clears the marker. Because the marker is non-zero, it is also copied
        // into vertKey below.
        if (kwas.IsGrabbed())
        {
			if (IxleniaInput.input.getKey(IxleniaInput.KI_Keys.Jump))
			{
				vertOverRideKey = -0.5f;	
			}
			if (vertOverRideKey == -0.5f && kwas.getCurAni() == KWASEngine.KE_ANIMATIONINDEX.KE_grabbed)
			{
				kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_grabbreak,false,0.0f);
				kwas.setFrame(0);
			}
        }
        else
        if (horzOverRideKey == 0 && vertOverRideKey == 0 && !kwas.IsGrabbed() && !NoControl && !kwas.InSheth() && !kwas.IsBlocking())
        {
            if (isControllable)
            {
                vertKey = IxleniaInput.input.getAxisRaw(IxleniaInput.KI_Keys.Forward, IxleniaInput.KI_Keys.Backward);
                horzKey = IxleniaInput.input.getAxisRaw(IxleniaInput.KI_Keys.MoveRight, IxleniaInput.KI_Keys.MoveLeft);
            }
            else
            {
                vertKey = EnemyVertical;
                horzKey = EnemyHorizontal;
            }
        }

		if (vertOverRideKey != 0)
		{
			vertKey = vertOverRideKey;	
		}
	
		if (horzOverRideKey != 0)
		{
			horzKey = horzOverRideKey;	
		}
		
        // Only non-zero values are stored, so the network side sees the last real key until its
        // getter clears it.
        if (vertKey != 0)
        {
            vertNetKey = vertKey;
        }

        if (horzKey != 0)
        {
            horzNetKey = horzKey;
        }
		// Leans the head node one way and node 0 the other way while strafing. The angle is 70
		// degrees for a pure strafe and 45 degrees with forward or back input, and it is negated
		// when moving back. For example, left plus forward gives the head +45 degrees on z and
		// node 0 -45 degrees.
		if (!IsSitting() && headNodeIDX>-1 && horzKey != 0 && !kwas.IsDodge() && !useSwimAnims)
		{
			Quaternion[] kRot = new Quaternion[1];
			Quaternion[] kRot2 = new Quaternion[1];
			float amt = 70;
			if (vertKey != 0)
			{
				amt = 45;
			}
			if (vertKey < 0)	
			{
				amt = -amt;	
			}
			// While falling, the lean is applied only when there is no forward or back key.
			if ((isFalling && vertKey == 0) || !isFalling)
			{
				if (horzKey < 0)
				{
					kRot[0] = Quaternion.Euler(0,0,amt);
					kRot2[0] = Quaternion.Euler(0,0,-amt);
				}
				else
				{
					kRot[0] = Quaternion.Euler(0,0,-amt);
					kRot2[0] = Quaternion.Euler(0,0,amt);
				}
				kwas.setDorberaNodeInfo(headNodeIDX,kRot);
				kwas.setDorberaNodeInfo(0,kRot2);
				horzNodeRotated = true;
			}
		}
		else
		if (headNodeIDX>-1 && horzNodeRotated)
		{
			Quaternion[] kRot = new Quaternion[1];
			Quaternion[] kRot2 = new Quaternion[1];
			kRot[0] = Quaternion.Euler(0,0,0);
			kRot2[0] = Quaternion.Euler(0,0,0);
			kwas.setDorberaNodeInfo(headNodeIDX,kRot);
			kwas.setDorberaNodeInfo(0,kRot2);
			horzNodeRotated = false;
		}
		
		// Backward input plays the current animation in reverse, unless an override or a grab owns
		// the animation.
		if (overRideAni == KWASEngine.KE_ANIMATIONINDEX.KE_NONE && !kwas.IsGrabbed())
		{
			kwas.playAnimationForward(!IsMovingBackwards());
		}
	

         // Target direction relative to the character
          Vector3 targetDirection = horzKey * right + vertKey * forward;
        
		// Grounded controls
        if (targetDirection != Vector3.zero)
        {
            moveDirection = targetDirection.normalized;            
        }

        // Smooth the speed based on the current target direction
        float curSmooth = speedSmoothing * Time.deltaTime;

        // Choose target speed
        //* We want to support analog input but make sure you cant walk faster diagonally than just forward or sideways
        float targetSpeed = Mathf.Min(targetDirection.magnitude, 1.0f);
		
		// In water the speed is always walkSpeed. On land the run toggle chooses runSpeed plus
		// speedMod or walkSpeed. While jumping, inAirControlAcceleration plus speedMod is the
		// target speed.
		if (isInWater)
		{
			targetSpeed *= walkSpeed;
		}
		else
		if (!jumping)
        {            	
            if (runWalk)
            {
                targetSpeed *= runSpeed + speedMod;
            }
            else
            {
                targetSpeed *= walkSpeed;
            }
        }
        else
        {
            targetSpeed *= inAirControlAcceleration + speedMod;
        }	
		
        // With speedSmoothing 10 and a step of 0.02 s, each step closes 20% of the gap to the
        // target. Mathf.Lerp clamps its factor to 1, so a product above 1 jumps straight to the
        // target.
        moveSpeed = Mathf.Lerp(moveSpeed, targetSpeed, curSmooth);
		
		// With no keys, a speed below 0.8 snaps to zero, so the character does not creep on.
		if (horzKey == 0 && vertKey == 0 && moveSpeed < 0.8f)
		{
			//stop sliding:
			moveSpeed = 0;		
		}

        // Grounded turning

		if (!NoControl && !kwas.IsGrabbed() && isControllable)
		{
			float turnKey = IxleniaInput.input.getAxisRaw(IxleniaInput.KI_Keys.TurnRight,IxleniaInput.KI_Keys.TurnLeft);
			if (turnKey != 0)
			{
				Vector3 updatedEulerAngles = Vector3.up;				
					
				if (grounded)
				{
					updatedEulerAngles.y = turnKey * rotateSpeed * Time.deltaTime;
				}
				else
				{
					updatedEulerAngles.y = turnKey * inAirRotateSpeed * Time.deltaTime;
				}
				
				transform.Rotate(updatedEulerAngles);
			}
		}
	}
	
    /// <summary>
    /// Starts a wall jump when a jump press falls strictly inside plus or minus wallJumpTimeout of
    /// a side-only wall touch, during a jump and outside the repeat delay. With a timeout of 0.15
    /// and a touch at 10.0 s, a press at 9.9 s counts but a press at 10.15 s does not.
    /// </summary>
    void ApplyWallJump()
    {
        // Prevent jumping too fast after each other
        if (!jumping)
        {
            return;
        }

        // An exact comparison, so a contact that also touches ground or ceiling does not record a
        // wall touch.
        if (collisionFlags == CollisionFlags.Sides)
        {
            touchWallJumpTime = Time.time;
        }

        // Jump
        bool tooLate = (lastJumpButtonTime <= (touchWallJumpTime - wallJumpTimeout)) || (lastJumpButtonTime >= (touchWallJumpTime + wallJumpTimeout));
        if (tooLate)
        {
            return;
        }

        if (lastJumpTime + jumpRepeatTime > Time.time)
        {
            return;
        }

        // Check if we are on a too steep surface
        if (Mathf.Abs(wallJumpContactNormal.y) < 0.2f)
        {            
			wallJumpContactNormal.y = 0.0f;
			moveDirection = wallJumpContactNormal.normalized;
			moveSpeed = Mathf.Clamp(moveSpeed * 1.5f, walkSpeed, runSpeed + speedMod);
        }
        else
        {
            moveSpeed = 0;
        }

        verticalSpeed = CalculateJumpVerticalSpeed(jumpHeight + jumpMod);

        StartCoroutine(DidJump());
    }
	
    /// <summary>
    /// Starts a normal jump from a press buffered within jumpTimeout. FixedUpdate refreshes
    /// lastJumpButtonTime only while the character is not rising, and DidJump resets it, so one
    /// press gives one jump. Holding the button on the ground keeps refreshing it, so jumps repeat
    /// after each landing.
    /// </summary>
    void ApplyJumping()
    {
		if (ignoreGravity)
		{
			return;	
		}
        // Prevent jumping too fast after each other
        if (lastJumpTime + jumpRepeatTime > Time.time)
        {
            return;
        }
        if (!IsJumping() && canJump && Time.time < lastJumpButtonTime + jumpTimeout)
        {
            verticalSpeed = CalculateJumpVerticalSpeed(jumpHeight + jumpMod);
            StartCoroutine(DidJump());
        }
    }
	
	public Vector3 getHeadPos()
	{
		return headPos;
	}
	
	public bool IsUnderWater()
	{
		return isUnderWater;	
	}
	
    /// <summary>
    /// Handles vertical swimming: head height against the surface, buoyancy, dive and tilt
    /// controls, speed limits and the underwater effects. It returns early when out of water or
    /// ignoring gravity, except that a dead body is still handled.
    /// </summary>
    void ApplyWaterGravity()
    {	
		if (!isInWater || ignoreGravity)
		{
			if (!kwas.IsDead())
			{
				return;
			}
		}
		
		float waterGravity = 0.5f;
		float offset = 0.2f; //below eye level of player
		
		//Find the head's position				
		if (headIDX == -1)
		{
			headIDX = kwas.getNodeIdx("Head");		
		}
		
        if (headIDX > -1)
        {
			Quaternion[] kRot = new Quaternion[1];
			Vector3[] kPos = new Vector3[1];
			kwas.getDorberaNodeInfo(headIDX,kPos,kRot);
			kPos[0].x = gameObject.transform.localScale.x * kPos[0].x;
			kPos[0].y = gameObject.transform.localScale.y * kPos[0].y;
			kPos[0].z = gameObject.transform.localScale.z * kPos[0].z;
			
			headPos = kPos[0];
		}
		
		// Worked example: body at y 0, head at 1.6, surface at 2. The neck test gives 1.1 below 2,
		// so swim animations turn on. The head test gives 1.8 below 2, so the character is
		// underwater and vertical speed moves toward zero by 0.5 per second.
		isUnderWater = false;
		if (curPos.y + (headPos.y - 0.5f) < waterPos.y) //neck under water:  also lower the body to water surface 
		{
			useSwimAnims = true;
		}
		else
		{
			useSwimAnims = false;
		}
		
		if (curPos.y + (headPos.y + offset) < waterPos.y) //head under water:  go up until head is comfy
		{
			if (verticalSpeed<0)
			{
				verticalSpeed += waterGravity * Time.deltaTime;	
			}
			else
			if (verticalSpeed>0)
			{
				verticalSpeed -= waterGravity * Time.deltaTime;		
			}
			underWaterSpeedCheck = true; //allow forward movements to be more precise next frame
			isUnderWater = true;
		}
		else
		if (underWaterSpeedCheck && !IsGrounded() && curPos.y + (headPos.y - (offset + 0.1f)) > waterPos.y) //slow down swimming up
		{
			verticalSpeed -= gravity * Time.deltaTime;
		}
		else
		if (underWaterSpeedCheck && curPos.y + (headPos.y - offset) > waterPos.y) //stop vertical movement if head near water and keep submerging just below water level
		{
			verticalSpeed = 0;		
		}
		
		//ensure only power swim forward and hold certain speed
		if (underWaterSpeedCheck && vertKey == 0)
		{
			if (verticalSpeed < -1)
			{
				verticalSpeed = -1;
			}
			else
			if (isUnderWater && PlayerJumpButton && verticalSpeed > walkSpeed)
			{
				verticalSpeed = walkSpeed;
			}
			else
			if (!PlayerJumpButton && verticalSpeed > 1)
			{
				verticalSpeed = 1;
			}
			
		}
		
		//water edge check for sounds and particles
		bool exitWaterCheck = false;
		// When the body is not underwater but the camera is below the surface, this keeps the
		// underwater effects on for the camera.
		if (!isUnderWater)
		{
			if (cam.transform.position.y < waterPos.y)
			{
				exitWaterCheck = true;
			}
		}
		
		
		// The dive key sinks the character at half walkSpeed per second. Otherwise, swimming
		// forward follows the mouse tilt: a negative tilt stops any rise and sinks, while a
		// positive tilt stops any sink and rises, but only underwater.
		if (IxleniaInput.input.getKey(IxleniaInput.KI_Keys.dive))
		{
			verticalSpeed -= walkSpeed * 0.5f * Time.deltaTime;
		}
		else
		if (!PlayerJumpButton && vertKey != 0)
		{
			//Freestyle swimming
			if (cam.getMouseTilt() < 0)
			{
				if (verticalSpeed>0)
				{
					verticalSpeed = 0;	
				}
				verticalSpeed -= walkSpeed * 0.5f * Time.deltaTime;
			}
			else
			if (isUnderWater && cam.getMouseTilt() > 0)
			{
				if (verticalSpeed<0)
				{
					verticalSpeed = 0;	
				}
				verticalSpeed += walkSpeed  * Time.deltaTime;
			}
		}
		else
		if (isUnderWater && !PlayerJumpButton && horzKey != 0)
		{
			verticalSpeed = 0;
		}
		else
		if (isUnderWater && PlayerJumpButton)
		{
			verticalSpeed += walkSpeed * Time.deltaTime;	
		}
		
		// At the surface with a neutral tilt, any movement key keeps the swimmer on the surface.
		if (!isUnderWater && cam.getMouseTilt() == 0)
		{
			//stop vertical swimming at surface if free movement and player moving horizontally on water surface
			if (horzKey != 0 || vertKey != 0)
			{
				verticalSpeed = 0;
			}
		}
		
		//speed limiters for swim:
		if (underWaterSpeedCheck)
		{
			if (verticalSpeed > walkSpeed)
			{
				verticalSpeed = walkSpeed;
			}	
			else
			if (verticalSpeed < -walkSpeed)
			{
				verticalSpeed = -walkSpeed;
			}
		}

		// Only the controlled character drives the shared underwater effects.
		if (ue && isControllable)
		{
			if (!isUnderWater)
			{
				ue.setIsUnderWater(exitWaterCheck);
			}
			else
			{
				ue.setIsUnderWater(isUnderWater);	
			}
		}
	}
	
    /// <summary>
    /// Applies fall gravity, held-jump boost, controlled descent and the stalled-rise check to
    /// verticalSpeed. It returns early when ignoring gravity while alive, or during the short hang
    /// after an air attack.
    /// </summary>
    void ApplyGravity()
    {
		if (ignoreGravity && !kwas.IsDead())
		{
			return;	
		}
		if (slideAttackAirTimer > Time.time)	
		{
			return;	
		}
		// Priority for the jump button: a propeller launch, then a slam (both count as held), then
		// the player key or the enemy key.
		bool jumpButton = false;

        if (propellerJump)
        {
            //for sky transitions
            jumpButton = true;
        }
        else 
		if (slammed)
        {
            //for enemy slams
            jumpButton = true;
        }
        else if (isControllable)
        {
            jumpButton = PlayerJumpButton ;
        }
        else
        {
            jumpButton = EnemyJumpButton ;
        }
		
		// A living seated character that is not jumping or falling gets no gravity, so the seat
		// holds it in place.
		if (!kwas.IsDead() && !jumpButton && !isFalling && IsSitting())
		{
			return;
		}

		// A dead body ignores the jump key, and any upward speed is replaced by -1 so it sinks.
		if (kwas.IsDead())
		{
			jumpButton = false;	
			isFalling = false;
			if (verticalSpeed > 0)
			{
				verticalSpeed = -1;	//shrivel
			}
		}
		
		// When jumping up we don't apply gravity for some time when the user is holding the jump button.
		// This gives more control over jump height by pressing the button longer.
		bool cd = (canControlDescent) && verticalSpeed <=0 && jumpButton != false && jumping;
		
		if (canControlDescent && !cd && isFalling && verticalSpeed <= 0)
		{
			if (jumpButton)
			{
				cd = true;					
			}
		}
		
		// The first step with no upward speed marks the apex and ends a propeller launch's forced
		// jump button.
		if (jumping && !jumpingReachedApex && verticalSpeed <= 0.0f)
		{
			jumpingReachedApex = true;
			propellerJump = false;
		}

		
		//special check for crockhead, toadstools
		if (IsJumping() && verticalSpeed > 0 && vertTimeCheck < Time.time)
		{
			if (vertTimeCheck != 0 && lastJumpcheck.y >= curPos.y)
			{
				verticalSpeed = 0;
			}
			vertTimeCheck = Time.time + 1;
			lastJumpcheck = curPos;
		}
		
		//choose gravity
		bool useJumpGravity = false;
		// While jump is held on the way up and the character is below start height plus
		// extraJumpHeight, gravity is skipped and the launch speed holds. With a start at 5 and
		// extraJumpHeight 2, the rise continues at full speed until y reaches 7.
		if (IsJumping() && verticalSpeed > 0 && (jumpButton != false) && curPos.y < (lastJumpStartHeight + extraJumpHeight))
		{
			useJumpGravity = true;
		}
		
		// For example, with controlledDescentGravity 10 and controlledDescentMax 3, a fall from
		// rest reaches -3 after 0.3 s and stays there.
		if (cd)
		{
            verticalSpeed -= controlledDescentGravity * Time.deltaTime;
            if (verticalSpeed < -controlledDescentMax)
            {
                verticalSpeed = -controlledDescentMax;
            }
        }
		else
		{
            if (useJumpGravity)
            {
                return;
			}

            // Touching ground zeroes vertical speed and resets the stalled-rise check.
            if (IsGrounded())
            {
                verticalSpeed = 0.0f;
                lastJumpcheck = new Vector3(0, 0, 0);
                vertTimeCheck = 0;
            }
            else
                verticalSpeed -= gravity * Time.deltaTime;
        }
    }
	
    /// <summary>
    /// Uses v = sqrt(2 h g) with JumpGravity. A height of 2 with JumpGravity 9.8 gives about 6.26.
    /// The rise is then slowed by gravity in ApplyGravity, so the apex matches the requested height
    /// only when the two values are equal. A negative height makes Mathf.Sqrt return NaN.
    /// </summary>
    float CalculateJumpVerticalSpeed(float targetJumpHeight)
    {
        // From the jump height and gravity we deduce the upwards speed 
        // for the character to reach at the apex.
        return Mathf.Sqrt(2 * targetJumpHeight * (JumpGravity));
    }
	
    /// <summary>
    /// Sets up the jump state. Everything before the yield runs at once inside StartCoroutine, so
    /// callers see jumping set straight away. It also clears the buffered press and wall-touch
    /// times, so neither can trigger a second jump.
    /// </summary>
    IEnumerator DidJump()
    {
		if (bt)
		{
			bt.setTrailsOn(false);
			bt.setEarOnlyTrailsOn(false);
		}
		isFalling = false;
		fallTimer = 0;
        jumping = true;
        jumpingReachedApex = false;
        lastJumpTime = Time.time;
        lastJumpStartHeight = curPos.y;
        touchWallJumpTime = -1.0f;
        lastJumpButtonTime = -10.0f;

 
		//delay this to reset fsObject
		StartCoroutine(clearFSObject());
		
        yield return new WaitForSeconds(0.01f);
    }

	
	IEnumerator clearFSObject()
	{
		yield return new WaitForSeconds(0.8f);
		fsObject.obj = null;
		fsObject.lastPos = Vector3.zero;
	}
	
	public bool hasAnimation(KWASEngine.KE_ANIMATIONINDEX aniIndex)
	{
		return kwas.hasAnimation(aniIndex);
	}
	
	/// <summary>
	/// Ends any override: stands a seated character up, undoes the seated controller offset, resets
	/// the leg nodes, levels the rotation and restores the default mix values. The Start call makes
	/// sure the animator exists and does nothing once it does.
	/// </summary>
	public void clearOverRideAni()
	{
		Start();
		sittingY = 0;	
		// A seated character is moved to standUpAt, if one was set, and the point is then used up.
		if (IsSitting() && standUpAt != Vector3.zero)
		{
			//stand up the player from chair, cot, etc
			gameObject.transform.position = standUpAt;	
			standUpAt = Vector3.zero;
		}
		
		// Reverses the seat offset that chooseAni applied. Objects whose name contains "kid" get a
		// fixed centre instead, and others subtract their controller offset minus the size term.
		if (!offsetNotSet && IsSitting())
		{
			//need to reset the controller for sitting
			//this code only works for polydash GO:
			if (gameObject.name.ToLower().IndexOf("kid") > -1)
			{
				controller.center = new Vector3(0,0.6f,0);	
			}
			else
			if (ce && ce.getControllerOffset()<0) //using negative controller offset value for polydash
			{
				Vector3 cc = controller.center;
				cc.y -= ce.getControllerOffset() - Mathf.Abs(ce.getSizes(0).z - 1);
				controller.center = cc;
			}
		}
		
		//reset the pelvis below auto rotation
		int idx = kwas.getNodeIdx("pelvis");
		if (idx>-1)
		{
			Quaternion[] nR = new Quaternion[1];
			nR[0] = Quaternion.Euler(0,0,0);
			kwas.setDorberaNodeInfo(idx,nR); 
			
			idx = kwas.getNodeIdx("RightKnee");
			if (idx > -1)
			{
				kwas.setDorberaNodeInfo(idx,nR);
				
				idx = kwas.getNodeIdx("RightCalf");
				if (idx > -1)
				{
					kwas.setDorberaNodeInfo(idx,nR);
				}
			}
			idx = kwas.getNodeIdx("LeftKnee");
			if (idx > -1)
			{
				kwas.setDorberaNodeInfo(idx,nR);
				
				idx = kwas.getNodeIdx("LeftCalf");
				if (idx > -1)
				{
					kwas.setDorberaNodeInfo(idx,nR);
				}
			}
		}		
		// Leaving an override keeps only yaw, so any tilt from a seated pose is removed.
		if (overRideAni != KWASEngine.KE_ANIMATIONINDEX.KE_NONE)
		{
			Vector3 fixRot = gameObject.transform.rotation.eulerAngles;
			fixRot.x = 0;
			fixRot.z = 0;
			gameObject.transform.rotation = Quaternion.Euler(fixRot);			
		}
		overRideAni = KWASEngine.KE_ANIMATIONINDEX.KE_NONE;
		overRideMix = true;
		overRideStr = 1;
		offsetNotSet = true;
	}
	
	/// <summary>
	/// Chooses a block animation from hand and direction. Up takes priority over right, and left is
	/// the default. The clear at the start also stands up a seated character.
	/// </summary>
	public void setBlock(bool blockRight, bool blockUp)
	{

		clearOverRideAni();
		KWASEngine.KE_ANIMATIONINDEX newAni = KWASEngine.KE_ANIMATIONINDEX.KE_wblock_r_l;
		if (blockUp)
		{
			if (kwas.isRightHanded)
			{
				newAni = KWASEngine.KE_ANIMATIONINDEX.KE_wblock_r_u;	
			}
			else
			{
				newAni = KWASEngine.KE_ANIMATIONINDEX.KE_wblock_l_u;	
			}
		}
		else
		if (blockRight)
		{
			if (kwas.isRightHanded)
			{
				newAni = KWASEngine.KE_ANIMATIONINDEX.KE_wblock_r_r;	
			}
			else
			{
				newAni = KWASEngine.KE_ANIMATIONINDEX.KE_wblock_l_r;	
			}
		}
		else
		if (kwas.isRightHanded)
		{
			newAni = KWASEngine.KE_ANIMATIONINDEX.KE_wblock_r_l;	
		}
		else
		{
			newAni = KWASEngine.KE_ANIMATIONINDEX.KE_wblock_l_l;	
		}
		
		overRideAni = newAni;	
	}
	
	public void clearBlock()
	{
		clearOverRideAni();
		kwas.setAnimation(kwas.getAnimIdx(KWASEngine.KE_ANIMATIONINDEX.KE_root),true,1);	
	}
	
	/// <summary>
	/// After a delay, replaces both override keys. A dodge uses this to ease its push part way
	/// through.
	/// </summary>
	IEnumerator setOverRideKeys(float time, float hval, float vval)
	{
		yield return new WaitForSeconds(time);
		setVertOverRideKey(vval);
		setHorzOverRideKey(hval);
	}
	
	/// <summary>
	/// After a delay, ends a dodge by zeroing the override keys, clearing the block override and
	/// releasing the enemy block key.
	/// </summary>
	IEnumerator clearOverRideKey(float time)
	{
		yield return new WaitForSeconds(time);
		setVertOverRideKey(0);
		setHorzOverRideKey(0);
		clearBlock();
		setBlockKey(false);
	}
	
	/// <summary>
	/// When block is held with a movement key, starts a dodge. A pure strafe flips at 0.4 times the
	/// key, played backward for right, easing to 0.2 at 0.5 s. Forward or back rolls with 0.4
	/// sideways and 0.6 forward, easing to 0.2 and 0.3 at 0.4 s. Both end at 0.8 s. The keys are
	/// read straight from IxleniaInput, even for a character without keyboard control.
	/// </summary>
	void checkForDodge(bool blockKey)
	{
		
		if (blockKey)
		{
			if (kwas.IsDodge())
			{
				return;	
			}
			vertKey = IxleniaInput.input.getAxisRaw(IxleniaInput.KI_Keys.Forward, IxleniaInput.KI_Keys.Backward);
			horzKey = IxleniaInput.input.getAxisRaw(IxleniaInput.KI_Keys.MoveRight, IxleniaInput.KI_Keys.MoveLeft);
			if (vertKey == 0 && horzKey != 0)
			{
				setHorzOverRideKey(horzKey * 0.4f);
				overRideAni = KWASEngine.KE_ANIMATIONINDEX.KE_wflip_l;
				kwas.setAnimation(kwas.getAnimIdx(overRideAni),false,0);
				if (horzKey > 0)
				{
					kwas.playAnimationForward(false);
				}
				else
				{
					kwas.playAnimationForward(true);
				}
				StartCoroutine(setOverRideKeys(0.5f,horzKey*0.2f,0));
				StartCoroutine(clearOverRideKey(0.8f));
			}
			else
			if (vertKey != 0)
			{
				setHorzOverRideKey(horzKey * 0.4f);
				setVertOverRideKey(vertKey * 0.6f);
				overRideAni = KWASEngine.KE_ANIMATIONINDEX.KE_wroll;
				kwas.setAnimation(kwas.getAnimIdx(overRideAni),false,0);
				if (vertKey > 0)
				{
					kwas.playAnimationForward(true);
				}
				else
				{
					kwas.playAnimationForward(false);
				}
				StartCoroutine(setOverRideKeys(0.4f,horzKey*0.2f,vertKey*0.3f));
				StartCoroutine(clearOverRideKey(0.8f));
			}
		}
	}
	
	public void setSittingY(float inY)
	{
		sittingY = inY;
	}
	
	public void setStandUpAt(Vector3 inPos)
	{
		standUpAt = inPos;	
	}
	
	/// <summary>
	/// Returns false before Start has found the animator.
	/// </summary>
	public bool IsGrabbing()
	{
		if (kwas != null)
		{
			return kwas.IsGrabbing();
		}
		return false;
	}
	
	public bool IsGrabbed()
	{
		if (kwas != null)
		{
			return kwas.IsGrabbed();
		}
		return false;
	}

    /// <summary>
    /// Picks the animation for this step. The checks run in order: dead or grabbed, killed, weapon
    /// block, attacking, then swimming, idle override, falling, jumping, walking or running, and
    /// root. Several branches clear the override, so overrides last only while the character stands
    /// still.
    /// </summary>
    void chooseAni()
    {
        // Dead or grab states cancel attacks, jumps and falls. Within a grab break, the break
        // animation's last frame starts a reversed roll, and the roll reaching frame 0 returns to
        // root and clears the -0.5 marker so input works again.
        if (kwas.IsDead() || kwas.IsGrabbed() || kwas.IsGrabbing())
        {
            ka.cancelFireButton();
            isAttacking = false;
            isFalling = false;
            jumping = false;
            busy = false;

            if (kwas.IsGrabbed() && vertOverRideKey == -0.5f)
            {
                if (kwas.getCurAni() == KWASEngine.KE_ANIMATIONINDEX.KE_grabbreak)
                {
                    if (kwas.getCurrentFrame() == (kwas.getEndFrame() - 1))
                    {
                        kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_grabroll, true, 1);
                        kwas.playAnimationForward(false);
                    }
                }
                else
                if (kwas.getCurAni() == KWASEngine.KE_ANIMATIONINDEX.KE_grabroll && kwas.getCurrentFrame() == 0)
                {
                    kwas.playAnimationForward(true);
                    kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_root, true, 1);
                    vertOverRideKey = 0;
                }
            }
            else
                if (kwas.IsGrabbing() && kwas.getCurAni() == KWASEngine.KE_ANIMATIONINDEX.KE_grabtrans && kwas.getCurrentFrame() == (kwas.getEndFrame() - 1))
                {
                    kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_grab, false, 0);
                }

            return;
        }

        // A locked character with health below 1 plays the death animation and drops any attack.
        if (NoControl && ka.healthPoints < 1)
        {
            //die if killed
            clearOverRideAni();
            kwas.setAnimation(kwas.getAnimIdx(KWASEngine.KE_ANIMATIONINDEX.KE_death1), true, 1);
            ka.cancelFireButton();
            isAttacking = false;
            busy = false;
            return;
        }
        else
		if (kwas.IsWeaponMounted())
		{
            bool blockKey = false;
			if (isControllable && IxleniaInput.input.getKey(IxleniaInput.KI_Keys.block))
			{
				blockKey = true;			
			}
			else if (!isControllable && EnemyBlockKey)
			{
				blockKey = true;
			}
			checkForDodge(blockKey);
			
			if (blockKey && (!IsJumping()) && !kwas.IsHit() && !isFalling && !kwas.IsDead())
			{
				KWASEngine.KE_ANIMATIONINDEX ani = KWASEngine.KE_ANIMATIONINDEX.KE_wblock_r;
				if (!kwas.isRightHanded)
				{
					ani = KWASEngine.KE_ANIMATIONINDEX.KE_wblock_l;	
				}
				if (overRideAni != KWASEngine.KE_ANIMATIONINDEX.KE_NONE)
				{
					ani = overRideAni;	
				}
				kwas.setAnimation(kwas.getAnimIdx(ani),false,0);
				isAttacking = false;
				busy = false;
				return;

			}
		}

        // During an attack, busy ends when the animation reaches its last frame in its playback
        // direction. When not busy and the current animation lies outside the enum range from
        // KE_wattack1b_r to KE_wattack4d_l2 and is not KE_wroot_r, a random idle from root2 to
        // root5 (25% each) starts, with the current end frame passed as the fourth argument.
        if (isAttacking && kwas.IsWeaponMounted())
        {
            //Attack strike animations:
			//attackStrike can be 0 - 3
			clearOverRideAni();
            if (kwas.IsAnimationPlayingForward() && kwas.getCurrentFrame() == (kwas.getEndFrame() - 1))
			{
				busy = false;
			}
			else
			if (!kwas.IsAnimationPlayingForward() && kwas.getCurrentFrame() == 0)
			{
				busy = false;
			}
				
            if (!busy)
            {
                if (kwas.getCurAni() < KWASEngine.KE_ANIMATIONINDEX.KE_wattack1b_r || kwas.getCurAni() > KWASEngine.KE_ANIMATIONINDEX.KE_wattack4d_l2)
                {
                    if (kwas.getCurAni() != KWASEngine.KE_ANIMATIONINDEX.KE_wroot_r)
                    {
                        float pick = UnityEngine.Random.value;
                        KWASEngine.KE_ANIMATIONINDEX ani = KWASEngine.KE_ANIMATIONINDEX.KE_root2;
                        if (pick < 0.25f)
                        {
                            ani = KWASEngine.KE_ANIMATIONINDEX.KE_root2;
                        }
                        else if (pick < 0.5f)
                        {
                            ani = KWASEngine.KE_ANIMATIONINDEX.KE_root3;
                        }
                        else if (pick < 0.75f)
                        {
                            ani = KWASEngine.KE_ANIMATIONINDEX.KE_root4;
                        }
                        else
                        {
                            ani = KWASEngine.KE_ANIMATIONINDEX.KE_root5;
                        }
                        int frame = kwas.getEndFrame();
                        kwas.setAnimation(kwas.getAnimIdx(ani), true, 1, frame);
                    }
                }
            }
        }
        else
        {
			busy = false;
			// Swimming animations are used only when the neck is below the surface. Underwater,
			// dive means forward and jump with no forward key means up; otherwise the back, idle,
			// left and right animations follow the keys.
			if (isInWater && useSwimAnims)
			{
				//water movement animations:
				if (isUnderWater)
				{
					if (bt)
					{
						bt.setTrailsOn(true);
					}
					if (IxleniaInput.input.getKey(IxleniaInput.KI_Keys.dive))
					{
						kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_swimunderwaterforward,true,1);
					}
					else
					if (vertKey <= 0)
					{
						if (vertKey == 0 && PlayerJumpButton)
						{
							kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_swimunderwaterup,true,1);	
						}
						else
						if (vertKey < 0)
						{
							kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_swimunderwaterback,true,1);
						}
						else
						if (horzKey == 0)
						{
							kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_swimunderwaterroot,true,1);
						}
						else
						if (horzKey < 0)
						{
							kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_swimunderwaterleft,true,1);
						}
						else
						if (horzKey > 0)
						{
							kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_swimunderwaterright,true,1);
						}
					}						
					else
					if (vertKey > 0)
					{
						kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_swimunderwaterforward,true,1);
					}
				}
				else
				{
					if (bt)
					{
						bt.setTrailsOn(false);
					}
					if (vertKey <= 0)
					{
						if (vertKey == 0 && horzKey == 0)
						{
							kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_swimroot,true,1);
						}
						else
						if (vertKey < 0)
						{
							kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_swimunderwaterback,true,1);
						}
						else
						if (horzKey < 0)
						{
							kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_swimunderwaterleft,true,1);
						}
						else
						if (horzKey > 0)
						{
							kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_swimunderwaterright,true,1);
						}
					}						
					else
					if (vertKey > 0)
					{
						kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_swimforward,true,1);
					}
				}	
				
			}
			else
			//dry land:
            if (moveSpeed == 0 && verticalSpeed == 0)
            {
                if (!kwas.IsHit())
                {
					if (overRideAni != KWASEngine.KE_ANIMATIONINDEX.KE_NONE)
					{
						if (offsetNotSet && IsSitting())
						{
							//need to reset the controller for sitting
							//this code only works for polydash GO:
							if (gameObject.name.ToLower().IndexOf("kid") > -1)
							{
								controller.center = new Vector3(0,0.5f,0);	
							}
							else
							if (ce && ce.getControllerOffset()<0) //using negative controller offset value for polydash sit position correction
							{
								Vector3 cc = controller.center;
								cc.y += ce.getControllerOffset() - Mathf.Abs(ce.getSizes(0).z - 1);
								controller.center = cc;
								cc = transform.position;
								cc.y += Mathf.Abs(ce.getSizes(0).z - 1);
								transform.position = cc;
							}
							offsetNotSet = false;
						}
        			    kwas.setAnimation(overRideAni, overRideMix, overRideStr);
					}
					else
					{
						kwas.setAnimation(kwas.getAnimIdx(KWASEngine.KE_ANIMATIONINDEX.KE_root), true, 1);				
						if (bt)
						{
							bt.setTrailsOn(false);
						}
						inSheth = false;
					}
                }
            }
            else if(isFalling)
            {
				
				clearOverRideAni();
				if (bt)
				{
					bt.setTrailsOn(true);
				}
				
				if (vertKey > 0)
				{
					if (horzKey < 0)
					{
						kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_freefall_dive_left, true, 1);
					}
					else
					if (horzKey > 0)
					{
						kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_freefall_dive_right, true, 1);
					}
					else
					{
						kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_freefall_dive, true, 1);
					}

				}
				else
				if (vertKey < 0)
				{
					kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_freefall_slowdown, true, 1);
				}
				else
				{
					kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_freefall, true, 1);
				}

            }
            else if (IsJumping())
            {
				clearOverRideAni();
                if (jumpAniSet)
                {
                    if (kwas.IsAnimationPlayingForward() && kwas.getCurrentFrame() == (kwas.getEndFrame() - 1))
                    {
                        //go ahead and transition to root ani when anim ends
						kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_jumproot,false,0);
						fallTimer = Time.time + 2;
                    }
                    else
                    if (!kwas.IsAnimationPlayingForward() && kwas.getCurrentFrame() == 0)
                    {
                        //go ahead and transition to root ani when anim ends
						kwas.setAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_jumproot,false,0);
						fallTimer = Time.time + 2;
                    }
					
					if (!isFalling && bt && fallTimer > 0 && fallTimer < Time.time)
					{
						bt.setTrailsOn(true);
						isFalling = true;
					}
						
                }
                else
                {
					if (bt)
					{
						bt.setEarOnlyTrailsOn(true);
					}
                    //play the first jump until it's done
					if (!IsMoving())
					{
						kwas.setAnimation(kwas.getAnimIdx(KWASEngine.KE_ANIMATIONINDEX.KE_standjump), true, 1);
					}
					else
					{
						kwas.setAnimation(kwas.getAnimIdx(KWASEngine.KE_ANIMATIONINDEX.KE_longjump), true, 1);
					}
                    jumpAniSet = true;
                }
            }
			else
            if (!kwas.IsHit() && moveSpeed != 0)
            {
				if (IsSitting())
				{
					//check if seat is raised above ground:
					int idx = kwas.getNodeIdx("head");
					if (idx > -1)
					{
						Quaternion[] kRot = new Quaternion[1];
						Vector3[] kPos = new Vector3[1];
						kwas.getDorberaNodeInfo(idx,kPos,kRot);
						kPos[0].x = gameObject.transform.localScale.x * kPos[0].x;
						kPos[0].y = gameObject.transform.localScale.y * kPos[0].y;
						kPos[0].z = gameObject.transform.localScale.z * kPos[0].z;
						Vector3 bottom = gameObject.transform.position + kPos[0];
						Vector3 top = gameObject.transform.position; 
 
						RaycastHit rch;
						int moveLayer = 1;
						moveLayer += (1 << 9); //barriers
						moveLayer += (1 << 10); //world
						moveLayer += (1 << 14); //furn
						moveLayer += (1 << 11);	//no target;
						
						
						if (Physics.Linecast(bottom,top,out rch,moveLayer))
						{
							//keep the player from going into the floor when sitting
							if (rch.transform.gameObject.tag.ToLower().Equals("furn"))
							{
								//save original y value:		
								if (standUpAt != Vector3.zero)
								{
									float yy = standUpAt.y;
									standUpAt = gameObject.transform.TransformPoint(Vector3.forward);
									standUpAt.y = yy;
								}

								return;
							}
						}
					}
				}
				
				clearOverRideAni();
				//do walking animations
				if (moveSpeed > walkSpeed + 1.05f)				
				{
					if (moveSpeed < (runSpeed + speedMod)*0.8f)
					{
						if (hasAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_stride))
						{
							kwas.setAnimation(kwas.getAnimIdx(KWASEngine.KE_ANIMATIONINDEX.KE_jog),true,1);
						}
						else
						{
							kwas.setAnimation(kwas.getAnimIdx(KWASEngine.KE_ANIMATIONINDEX.KE_run),true,1);
						}
						if (bt)
						{
							bt.setEarOnlyTrailsOn(false);
						}
					}
					else
					{
						kwas.setAnimation(kwas.getAnimIdx(KWASEngine.KE_ANIMATIONINDEX.KE_run),true,1);
						if (bt)
						{
							bt.setEarOnlyTrailsOn(true);
						}
					}
				}
				else
				if (moveSpeed < walkSpeed*0.6f)
				{
					kwas.setAnimation(kwas.getAnimIdx(KWASEngine.KE_ANIMATIONINDEX.KE_walk),true,1);
					if (bt)
					{
						bt.setEarOnlyTrailsOn(false);
					}
				}
				else
				{
					if (hasAnimation(KWASEngine.KE_ANIMATIONINDEX.KE_stride))
					{
						kwas.setAnimation(kwas.getAnimIdx(KWASEngine.KE_ANIMATIONINDEX.KE_stride),true,1);
					}
					else
					{
						kwas.setAnimation(kwas.getAnimIdx(KWASEngine.KE_ANIMATIONINDEX.KE_walk),true,1);	
					}	
					if (bt)
					{
						bt.setEarOnlyTrailsOn(false);
					}
				}	
            }
            else
            {
				kwas.setAnimation(kwas.getAnimIdx(KWASEngine.KE_ANIMATIONINDEX.KE_root),true,1);					
				if (bt)
				{
					bt.setTrailsOn(false);
				}
            }
        }
    }
	
	public bool IsAirAttack()
	{
		return airAttack;
	}
	
    /// <summary>
    /// Runs one movement step in a fixed order: animation, jump buffering, input, water state,
    /// gravity and jumps, motion, controller move, landing and life stats. In the editor, or in
    /// sim-editor mode, the controlled character is frozen while the camera is in fly mode.
    /// </summary>
    void FixedUpdate()
    {
		if (UnityEngine.Application.isEditor || (ks && ks.getSimEditor()))
		{
			if (isControllable)
			{
				if (cam && cam.cameraFlyMode)
				{
					return;	
				}
			}
		}
		
		if (!ka.InSlideAttack())
		{
			chooseAni();
		}

        // The jump key read here is the one stored on the previous step. The press time is
        // refreshed only while the character is not rising, so holding jump during a rise does not
        // re-buffer a jump.
        if (isControllable)
        {
            if (propellerJump || PlayerJumpButton)
            {
                if (verticalSpeed < 0.01f)
                {
                    lastJumpButtonTime = Time.time;
                }
            }
        }
        else
        {
            if (propellerJump || EnemyJumpButton)
            {
                if (verticalSpeed < 0.01f)
                {
                    lastJumpButtonTime = Time.time;
                }
            }
        }
		UpdateSmoothedMovementDirection();
		
        // Cached before moving, so water tests, jump heights and the sitting move all use the
        // position at the start of the step.
        curPos = this.transform.position;

        // Apply gravity
        // - extra power jump modifies gravity
        // - controlledDescent mode modifies gravity
        if (!NoControl && !kwas.IsGrabbed() && isControllable && !kwas.InSheth())
        {
            // The network copy latches true until getJumpNetMove reads it, so a short press is not
            // lost between sends.
            PlayerJumpButton = IxleniaInput.input.getKey(IxleniaInput.KI_Keys.Jump);

            //for network so player jump isn't permanently true
            if (PlayerJumpButton)
            {
                PlayerJumpNetButton = PlayerJumpButton;
            }
        }

        // A push from SuperJump or Slam disables both jump keys, so the push is not turned into a
        // held jump.
        if (inAirVelocity != Vector3.zero)
        {
            PlayerJumpButton = false;
            EnemyJumpButton = false;
        }

        bool jumpButton = false;

        if (!ignoreGravity && !NoControl && !kwas.IsGrabbed() && !kwas.InSheth())
        {
            if (isControllable)
            {
                jumpButton = PlayerJumpButton;
            }
            else
            {
                jumpButton = EnemyJumpButton;
            }
        }

        if (propellerJump)
        {
            jumpButton = propellerJump;
        }
		
		// Entering water while falling faster than 10 spawns a splash once, since isInWater is
		// still false on that step. useSwimAnims is reset here and then recomputed by
		// ApplyWaterGravity.
		if (waterPos != Vector3.zero)
		{
			if (curPos.y < waterPos.y) //player is in the water
			{
				if (!isInWater && waterSplash && verticalSpeed < -10)
				{
					Instantiate(waterSplash,transform.position,transform.rotation);
					kwas.playSplash();
				}
				isInWater = true;
				useSwimAnims = false;
				if (ue && isControllable)
				{
					ue.setIsInWater(true);
				}
			}
			else
			{
				isInWater = false;
				isUnderWater = false;
				underWaterSpeedCheck = false;
                canJump = true;
				if (ue && isControllable)
				{
					ue.setIsInWater(false);
					ue.setIsUnderWater(false);
				}
			}
		}
		
		// Recomputed every step, so a submerged character cannot jump.
		if (isUnderWater)
		{
			canJump = false;	
		}
		else
		{
            canJump = true;
		}

		// Pressing jump while seated stands the character up.
		if (jumpButton && IsSitting())
		{
			clearOverRideAni(); //Stand up the player	
		}

		
		if (IsGrounded())
		{
			airAttack = false;	
		}
		
		// The && binds first, so this is a slide attack, or an air attack with an attack animation
		// playing. It is treated as a landing with no vertical speed, and an attack in the air
		// also starts a 0.5 s hang in which ApplyGravity does nothing.
		if (ka.InSlideAttack() || airAttack && kwas.InAttackAni())
		{
			//disallow three dimensional movement when the player is attacking on the ground
			if (!IsGrounded())
			{
				slideAttackAirTimer = Time.time + 0.5f;
				airAttack = true;
			}
			else
			if (airAttack)
			{
				slideAttackAirTimer = Time.time + 0.5f;
			}
			isFalling = false;
            jumping = false;
            slammed = false;
            lastGroundedTime = Time.time;
            inAirVelocity = Vector3.zero;
      		didLand = true;
            lastJumpTime = 0.0f;
            lastJumpButtonTime = 0.0f;
            verticalSpeed = 0;
            DidLand();
		}
		else
        {

			// Water uses its own vertical handling. Standing still on the ground with no push
			// holds vertical speed at zero. Everything else gets normal gravity, and the wall jump
			// and normal jump checks run afterwards.
			if (isInWater)
			{
				ApplyWaterGravity();
				isFalling = false;
				if (ue && ue.waterSurface)
				{
					waterPos = ue.waterSurface.gameObject.transform.position;
				}
			}
            else if (IsGrounded() && !isFalling && !jumpButton && !slammed && controller.isGrounded && inAirVelocity == Vector3.zero)
            {
                verticalSpeed = 0.0f;
            }
            else
            {

                ApplyGravity();
            }

            if (canWallJump)
            {
                ApplyWallJump();
            }

            ApplyJumping();
        }
        // While flying, the jump and fall state is cleared on every step, so nothing carries over
        // once gravity returns.
        if (ignoreGravity)
        {
			isFalling = false;
            jumping = false;
            slammed = false;
            lastGroundedTime = Time.time;
            inAirVelocity = Vector3.zero;
            didLand = true;
            lastJumpTime = 0.0f;
            lastJumpButtonTime = 0.0f;
            DidLand();
        }

        // Calculate actual motion
        Vector3 movement = Vector3.zero;
		
		// Example: moveSpeed 6 along +z, verticalSpeed -2 and a step of 0.02 give a motion of (0,
		// -0.04, 0.12).
		movement.y += verticalSpeed;
		
        if (inAirVelocity != Vector3.zero)
        {
            movement += inAirVelocity;
        }
		
        Vector3 motion = moveDirection * moveSpeed + movement;
        motion *= Time.deltaTime;

        // Reset some variables
        wallJumpContactNormal = Vector3.zero;
		
        // We are not falling when:
        // 1. We are grounded
        // 2. We are jumping but there's still vertical speed left (i.e. headbutting something)
        if (controller.isGrounded || (!(verticalSpeed < 0) || IsJumping()))
		{
			if (chkIsFallingTimer != 0)
			{
				isFalling = false;
			}
			chkIsFallingTimer = 0;
		}
		else
		if (!isFalling && chkIsFallingTimer == 0 && verticalSpeed < 0)
		{
			chkIsFallingTimer = Time.time + 1.8f;
		}
		else
		if (!isFalling && chkIsFallingTimer > 0 && chkIsFallingTimer < Time.time)
		{
			isFalling = true;
		}
		
		
		// Network players are not moved by this method.
		if (!isNetPlayer)
		{
			// Move the controller and check for collisions.
			if (IsSitting()) //Sitting:
			{
				//Sitting on that swing:
				collisionFlags = controller.Move(motion);
				base.gameObject.transform.position = Vector3.Lerp(curPos,curPos + motion,0.5f);
			}
			else
			if (!isInWater && !jumpButton && !slammed && controller.isGrounded) //Walking and crawling on rugged terrain: (creepers, shrooms, etc, don't work with this)
			{
				controller.SimpleMove(moveDirection * moveSpeed);
				collisionFlags = controller.collisionFlags;
			}
			else	//default controls for anything wanting buoyancy and slopes 
			{
				collisionFlags = controller.Move(motion);
			}
		}
		
		// A non-zero sittingY pins the height after the move.
		if (sittingY != 0)
		{
			Vector3 yVal = gameObject.transform.position;
			yVal.y = sittingY;
			gameObject.transform.position = yVal;
		}
		
        // We are in jump mode but just became grounded
        if (IsGrounded())
        {
            if (slammed)
            {
                slammed = false;
            }

            lastGroundedTime = Time.time;
            inAirVelocity = Vector3.zero;

            if (jumping)
            {
                didLand = true;
                DidLand();
            }
        }

		//get health/stam/mana and check for submerged
        if (ks && isControllable)
        {
            for (int i = 0; i < 3; i++)
            {
                if (ks.getCurrentIxlenia(i))
                {
                    updateLife(i);
                }
            }
        }
    }

    /// <summary>
    /// Moves by runSpeed times the factor passed in, which hides the speedMod field. A factor of
    /// 1.5 with runSpeed 8 moves 12 units per second along mdir.
    /// </summary>
    public void slideMove(Vector3 mdir, float speedMod)
    {
        Vector3 motion = mdir * (runSpeed * speedMod);
        motion *= Time.deltaTime;
        collisionFlags = controller.Move(motion);

    }

    /// <summary>
    /// Spawns the speed and slide trail copies, then carries the character with its platform.
    /// Subtracting lastPos minus newPos adds the platform's movement since the last step.
    /// </summary>
    void LateUpdate()
    {
		doSlideMesh();
		doSpeedMesh();
		doJumpBuff();

		if (fsObject.obj != null)
		{
			Vector3 newPos = fsObject.obj.transform.position;
			if (fsObject.lastPos != newPos)
			{
				Vector3 diff = fsObject.lastPos - newPos;
				this.gameObject.transform.position -= diff;
				fsObject.lastPos = newPos;
			}
		}
    }

	/// <summary>
	/// A zero SimpleMove still runs the controller, so collisionFlags and IsGrounded reflect the
	/// current contact.
	/// </summary>
	public void doNetPlayerCollision()
	{
		//just enough to get the shadows/lamps to update
        controller.SimpleMove(Vector3.zero);
        collisionFlags = controller.collisionFlags;
	}

	/// <summary>
	/// Ticks hunger, stamina, health and mana for one slot on their own timers, then reports them
	/// through httpGP_life. Without MouseOver3D, or when dead, only the report runs.
	/// </summary>
	void updateLife(int id)
	{
        if (mo == null || kwas.IsDead())
        {
            if (ks)
            {
                ks.httpGP_life(); //Do not remove this, just in case lighting doesn't fire in MO
            }
            return;
        }
        //HUNGER:
		if (!ks.henchieIsControlled && !ks.isDemoMode && lastHungryChange < Time.time)
		{
			
			// Each hunger tick removes 0.025, or 0.01 while seated. The next tick comes after 1 s
			// when hunger is already below 0.1, 60 s when seated, and 30.5 s otherwise.
			float hungry = mo.getHungerLevel(id);
			float timeChange = 10.0f;
			if (hungry < 0.1f)
			{
				timeChange = 1.0f;
			}
			else
			{
				timeChange = 30.5f;
			}
			
			if (IsSitting())
			{
				hungry -= 0.01f;
				timeChange = 60.0f;
			}
			else
			{
				hungry -= 0.025f;    		
			}
			
			// Starving: hunger is set to 0 and 10 times the level is passed as a negative to
			// stamina (if above 0.1), health (if above 0.3) and mana (if above 0.1). The next tick
			// then comes in 2 s. At level 3, each gets -30.
			if (hungry < 0.1f)
			{
				kwas.playHungry();
				hungry = 0;
				float val = 10.0f * ks.getLevel(id);
				if (mo.getStamLevel(id) > 0.1f)
				{
					mo.setStamLevel(id,-val);	
				}
				
				if (mo.getHealthLevel(id) > 0.3f)
				{
					mo.setHealthLevel(id,-val);	
				}
				
				if (mo.getManaLevel(id) > 0.1f)
				{
					mo.setManaLevel(id,-val);	
				}
				
				timeChange = 2.0f;
			}
			
			lastHungryChange = Time.time + timeChange;
			mo.setHungerLevel(id,hungry);
		}
        //STAM:
		if (lastStamChange < Time.time)
		{
			// Gain is stamGain plus level plus potion, and a tenth of that while the henchie is
			// controlled. With a potion, the full gain is applied every 0.2 s. Without one, ticks
			// come every 0.4 s.
			float val = (stamGain + ks.getLevel(id)) + ks.getModSPotion(id);
			
			if (ks.henchieIsControlled)
			{
				val *= 0.1f;	
			}

			
			if (ks.getModSPotion(id)>0)
			{
				lastStamChange = Time.time + 0.2f;
				mo.setStamLevel(id,val);	
			}
			else
			{
				lastStamChange = Time.time + 0.4f;
							
				//reset the run/walk toggle when full stamina 
				if (stamWalkToggled && mo.getStamLevel(id) > 0.3f)
				{
					toggle_RunWalk();
				}
				// While moving, the run toggle drains stamDrain and walking passes 10% of the
				// gain. At exactly zero stamina, running switches to walking and is marked so that
				// stamina above 0.3 switches it back, and any attack stops. Otherwise attacking
				// gives 7%, seated five times, and idle the full gain. At level 2, idle passes
				// 10.9 and seated 54.5.
				if (moveSpeed != 0 )
				{
					if (IsRunning())
					{
						mo.setStamLevel(id,-stamDrain);			
					}
					else
					{
						mo.setStamLevel(id,val * 0.1f);	
					}
					if (mo.getStamLevel(id) == 0)
					{
						if (IsRunning())
						{
							toggle_RunWalk();
							stamWalkToggled = true;
						}
						
						 if (IsAttacking())
						 {
						 	setIsAttacking(false);
						 }
					}
				}
				else
				if (IsAttacking())
				{
					mo.setStamLevel(id,val * 0.07f);	
				}
				else
				if (IsSitting())
				{
					mo.setStamLevel(id,val * 5);
				}
				else
				{
					mo.setStamLevel(id,val);		
				}
			}
		}
        //HEALTH:
		if (lastHealthChange < Time.time)
		{ 
			// Same pattern as stamina: a base of 3 plus level plus potion, every 2 s with a potion
			// and 3.5 s without. At level 2, idle passes 5 and moving 0.5.
			float val = (healthGain + ks.getLevel(id)) + ks.getModHPotion(id);
			
			if (ks.henchieIsControlled)
			{
				val *= 0.1f;	
			}
			
			if (ks.getModHPotion(id)>0)
			{
				lastHealthChange = Time.time + 2;
				mo.setHealthLevel(id,val);	
			}
			else
			{
				lastHealthChange = Time.time + 3.5f;
				if (moveSpeed != 0)
				{
					mo.setHealthLevel(id,val * 0.1f);
				}
				else
				if (IsAttacking())
				{
					mo.setHealthLevel(id,val * 0.07f);	
				}
				else
				if (IsSitting())
				{
					mo.setHealthLevel(id,val * 5);
				}
				else
				{
					mo.setHealthLevel(id,val);		
				}
			}
		}

        //MANA:
		if (lastManaChange < Time.time)
		{ 
			// Same pattern again: a base of 9.5 plus level plus potion, every 0.5 s with a potion
			// and 1 s without.
			float val = (manaGain + ks.getLevel(id)) + ks.getModMPotion(id);
			
			if (ks.henchieIsControlled)
			{
				val *= 0.1f;	
			}
			
			if (ks.getModMPotion(id)>0)
			{
				lastManaChange = Time.time + 0.5f;
				mo.setManaLevel(id,val);	
			}
			else
			{
				lastManaChange = Time.time + 1.0f;
				if (moveSpeed != 0)
				{
					mo.setManaLevel(id,val * 0.1f);
				}
				else
				if (IsAttacking())
				{
					mo.setManaLevel(id,val * 0.07f);	
				}
				else
				if (IsSitting())
				{
					mo.setManaLevel(id,val * 5);
				}
				else
				{
					mo.setManaLevel(id,val);		
				}
			}
			
		}

        ks.httpGP_life();
	}
	
    /// <summary>
    /// Runs every rendered frame. It latches the last non-zero speeds for the network getters and
    /// checks the toggle keys.
    /// </summary>
    void Update()
    {
        if (moveSpeed != 0)
        {
            netMoveSpeed = moveSpeed;
        }
        if (verticalSpeed != 0)
        {
            netVerticalSpeed = verticalSpeed;
        }
		checkToggles(); //check weapon and block toggles
    }
	
    /// <summary>
    /// Called by the controller during each Move. Contacts made while moving upward are ignored.
    /// Others store the surface normal for wall jumps, end a fall when moving down onto something,
    /// stop collisions with teammates, push rigid bodies and track spline-following platforms.
    /// </summary>
    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        // Save normal for jumping
        Vector3 hitNormal = hit.moveDirection;
        if (hitNormal.y > 0.01f)
        {
            return;
        }

        wallJumpContactNormal = hit.normal;
		
		if (isFalling)
		{
			if (hit.moveDirection.y <= 0)
			{
				isFalling = false;
				fallTimer = 0;
			}
		}

		Transform newFsObject = null;
		if (hit.gameObject)
		{
			IxleniaAttack otherKa = (IxleniaAttack)hit.gameObject.GetComponent(typeof(IxleniaAttack));
			// Once set, collisions between two same-team colliders stay off.
			if (otherKa && ka && otherKa.getTeamID() == ka.getTeamID())
			{
				Physics.IgnoreCollision(gameObject.collider,otherKa.gameObject.collider);
			}
			RigidBodyCollider rCol = (RigidBodyCollider)hit.gameObject.GetComponent(typeof(RigidBodyCollider));
        	if (rCol)
			{
				// During a jump, the body is pushed at the contact point with twice the vertical
				// speed. Otherwise it is pushed from this position with the current move speed.
				if (IsJumping())
				{
	            	rCol.jumppush(hit.point,verticalSpeed*2);
				}
				else
				{
	            	rCol.push(transform.position,moveSpeed);
				}
			}	
			else
			if (!ignoreGravity)
			{
				FollowSpline cFs = (FollowSpline)hit.gameObject.GetComponent(typeof(FollowSpline));
				if (cFs)
				{
					newFsObject = hit.gameObject.transform;
				}
			}
			else
			if (ignoreGravity && hit.gameObject.collider != null)
			{
				Physics.IgnoreCollision(gameObject.collider,hit.gameObject.collider);	
			}		
		}
					
		// Any hit that is not a platform clears the link. A new platform is adopted only when
		// moving down onto it, and touching the same platform again keeps its stored position.
		if (newFsObject == null)
		{
			fsObject.obj = null;
			fsObject.lastPos = Vector3.zero;
		}
		else
		if (newFsObject != fsObject.obj)
		{
			if (hit.moveDirection.y < 0)
			{
				fsObject.obj = newFsObject;
				fsObject.lastPos = newFsObject.transform.position;
			}
			else
			{
				fsObject.obj = null;
				fsObject.lastPos = Vector3.zero;
			}
		}
    }

    float GetSpeed()
    {
        return moveSpeed;
    }

    /// <summary>
    /// A slam sets jumping but does not count as a jump here.
    /// </summary>
    public bool IsJumping()
    {
        return jumping && !slammed;
    }

    public bool IsSlammed()
    {
        return slammed;
    }
	
	/// <summary>
	/// True for the listed seat and bed overrides. Any other override falls back to the animator's
	/// own sitting state, while KE_NONE always gives false.
	/// </summary>
	public bool IsSitting()
	{
		if (overRideAni == KWASEngine.KE_ANIMATIONINDEX.KE_NONE)
		{
			return false;	
		}
		
		bool isSit = false;
		
		switch (overRideAni)
		{
			case KWASEngine.KE_ANIMATIONINDEX.KE_sit1:
				isSit = true;
			break;
			case KWASEngine.KE_ANIMATIONINDEX.KE_sit2:
				isSit = true;
			break;
			case KWASEngine.KE_ANIMATIONINDEX.KE_sit3:
				isSit = true;
			break;
			case KWASEngine.KE_ANIMATIONINDEX.KE_sit4:
				isSit = true;
			break;
			case KWASEngine.KE_ANIMATIONINDEX.KE_sit5:
				isSit = true;
			break;								
			case KWASEngine.KE_ANIMATIONINDEX.KE_sit_bench:
				isSit = true;
			break;
			case KWASEngine.KE_ANIMATIONINDEX.KE_sit_chair:
				isSit = true;
			break;				
			case KWASEngine.KE_ANIMATIONINDEX.KE_sit_hammock:
				isSit = true;
			break;
			case KWASEngine.KE_ANIMATIONINDEX.KE_sit_leafchair:
				isSit = true;
			break;
			case KWASEngine.KE_ANIMATIONINDEX.KE_sit_sofa1:
				isSit = true;
			break;
			case KWASEngine.KE_ANIMATIONINDEX.KE_sit_stool:
				isSit = true;
			break;								
			case KWASEngine.KE_ANIMATIONINDEX.KE_sit_stool1:
				isSit = true;
			break;
			case KWASEngine.KE_ANIMATIONINDEX.KE_sit_pew:
				isSit = true;
			break;
			case KWASEngine.KE_ANIMATIONINDEX.KE_hammock1:
				isSit = true;
			break;
			case KWASEngine.KE_ANIMATIONINDEX.KE_bed:
				isSit = true;
			break;
			case KWASEngine.KE_ANIMATIONINDEX.KE_sitroot:
				isSit = true;
			break;
		}
		if (!isSit)
		{
			isSit = kwas.IsSitting();
		}
		return isSit;
	}

    /// <summary>
    /// Reads the flags from the last controller move. The jump methods zero them so this returns
    /// false straight away.
    /// </summary>
    public bool IsGrounded()
    {

        return (collisionFlags & CollisionFlags.Below) != 0;
    }

    /// <summary>
    /// Launches to a given height via JumpGravity, bypassing the key buffer and the repeat delay.
    /// </summary>
    public void SuperJump(float height)
    {
		if (ignoreGravity)
		{
			return;	
		}
        verticalSpeed = CalculateJumpVerticalSpeed(height);
        collisionFlags = 0;
        StartCoroutine(DidJump());
    }
	
    /// <summary>
    /// Also stores a push velocity, which disables the jump keys and is cleared on landing.
    /// </summary>
    public void SuperJump(float height, Vector3 jumpVelocity)
    {
		if (ignoreGravity)
		{
			return;	
		}
        verticalSpeed = CalculateJumpVerticalSpeed(height);
        inAirVelocity = jumpVelocity;
        collisionFlags = 0;
        StartCoroutine(DidJump());
    }

    /// <summary>
    /// Lands the character first, then launches to the height set by power. propellerJump acts as a
    /// held jump button until the apex, so the extraJumpHeight boost applies.
    /// </summary>
    public void propeller(float power, Vector3 direction)
    {
		if (ignoreGravity)
		{
			return;	
		}
        slammed = false; //Just in case
        lastGroundedTime = Time.time;
        inAirVelocity = Vector3.zero;
        didLand = true;
        DidLand();
        lastJumpTime = 0.0f;
        lastJumpButtonTime = 0.0f;
        verticalSpeed = CalculateJumpVerticalSpeed(power);
        jumpingReachedApex = false;
        propellerJump = true;
        vertTimeCheck = 0;


        collisionFlags = 0;
        StartCoroutine(DidJump());
    }
	
    /// <summary>
    /// Pushes by the local direction turned into world space and scaled by power, leaving vertical
    /// speed unchanged. slammed forces the jump button in ApplyGravity and hides the move from
    /// IsJumping.
    /// </summary>
    public void Slam(float power, Vector3 direction ,float spd)
    {
		if (ignoreGravity)
		{
			return;	
		}
        inAirVelocity = transform.TransformDirection(direction) * power;
        slammed = true;
        collisionFlags = 0;
        StartCoroutine(DidJump());
    }
	
    /// <summary>
    /// Launches vertically, treating spd as the jump height.
    /// </summary>
    public void Slam(Vector3 direction, float spd)
    {
        verticalSpeed = CalculateJumpVerticalSpeed(spd);
        slammed = true;
        collisionFlags = 0;
        StartCoroutine(DidJump());
    }

    public Vector3 GetDirection()
    {
        return moveDirection;
    }

    /// <summary>
    /// The -0.2 dead zone keeps slight analog backward input from reversing animations.
    /// </summary>
    public bool IsMovingBackwards()
    {
        if (vertKey < -0.2)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Example: 0.3 forward plus 0.3 sideways gives 0.6, which counts as moving.
    /// </summary>
    public bool IsMoving()
    {
        if (isControllable)
        {
            return Mathf.Abs(vertKey) + Mathf.Abs(horzKey) > 0.5f;
        }
        return Mathf.Abs(EnemyVertical) + Mathf.Abs(EnemyHorizontal) > 0.5f;
    }

    bool HasJumpReachedApex()
    {
        return jumpingReachedApex;
    }

    /// <summary>
    /// With groundedTimeout 0.25, this stays true for a quarter second after leaving the ground.
    /// </summary>
    public bool IsGroundedWithTimeout()
    {
        return lastGroundedTime + groundedTimeout > Time.time;
    }

    /// <summary>
    /// Same test as the controlled-descent condition in ApplyGravity, without the falling case, and
    /// a slam always counts.
    /// </summary>
    bool IsControlledDescent()
    {
        if (slammed)
        {
            return true;
        }
        bool jumpButton = false;
        if (isControllable)
        {
            jumpButton = PlayerJumpButton;
        }
        else
        {
            jumpButton = EnemyJumpButton;
        }

        return (canControlDescent) && verticalSpeed <=0 && jumpButton != false && jumping;
    }
	
	public void setUnderWater(bool inBool)
	{
		underWater = inBool;
		kwas.setUnderWater(underWater);
	}
	
	/// <summary>
	/// Editor reset callback: a controllable object not tagged aiPlayer gets tagged Player.
	/// </summary>
	void Reset()
	{
		if (isControllable && !gameObject.tag.Equals("aiPlayer"))
		{
			gameObject.tag = "Player";
		}
	}
	
    /// <summary>
    /// A non-controllable object tagged netplayer, ignoring case, becomes a network player:
    /// FixedUpdate does not move it and OnGUI draws its name.
    /// </summary>
    public void setControllable(bool inBool)
    {
        isControllable = inBool;
		isNetPlayer = false;
		if (!isControllable && gameObject.tag.ToLower().Equals("netplayer"))
		{
			isNetPlayer = true;
		}
    }
	
	/// <summary>
	/// Initialises once; later calls return because kwas is set. "Player_Camera" must exist, since
	/// its Find result is used without a null check. toggleWeaponEquipted starts the sheath
	/// animation at start-up.
	/// </summary>
	public void Start()
	{
		if (kwas != null)
		{
			return;	
		}	
		kwas = (KWASAnimate)GetComponent(typeof(KWASAnimate));
		
		ce = (ColourEngine)GetComponent(typeof(ColourEngine));
		
		headNodeIDX = kwas.getNodeIdx("head");
		bt = (BodyTrails)GetComponent(typeof(BodyTrails));
		
		if (GameObject.Find("_PlayerSelect"))
		{
			ks = (IxleniaSelect) GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		}
		
		if (gameObject.tag.ToLower().Equals("player"))
		{
			isControllable = true;
			kwas.setMainPlayer(gameObject);
		}
		else
		{
			isControllable = false;	
		}
		
		cam = (IxleniaCamera) GameObject.Find("Player_Camera").GetComponent(typeof(IxleniaCamera));		
		
		if (isControllable)
		{
			gameObject.tag = "Player";
			mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		}		
		ka = (IxleniaAttack) GetComponent(typeof(IxleniaAttack));
		
		if (toggleWeaponEquipted)
		{
			toggle_Weapon();
		}
		
		ue = (UnderwaterEffects)GameObject.Find("Player_Camera").GetComponent(typeof(UnderwaterEffects));
		if (ue && ue.waterSurface)
		{
			waterPos = ue.waterSurface.gameObject.transform.position;
		}
	}

    public float getMoveSpeed()
    {
        return moveSpeed;
    }

    /// <summary>
    /// Also resets the heading to the object's forward axis.
    /// </summary>
    public void setMoveSpeed(float inSpeed)
    {
        moveDirection = transform.TransformDirection(Vector3.forward);
        moveSpeed = inSpeed;
    }

    public float getVertSpeed()
    {
        return verticalSpeed;
    }

    public void setVertSpeed(float spd)
    {
        verticalSpeed = spd;
    }

    /// <summary>
    /// Stops attacking and sets the sheath animation as an override with no mix. A left-handed
    /// character mounts its weapon here and plays the summon effect. While the sheath override is
    /// set, setIsAttacking refuses to attack.
    /// </summary>
    public void shethWeapon()
    {
		clearOverRideAni();
		setIsAttacking(false);
        busy = false;
		if (kwas.IsWeaponMounted())
		{
			overRideMix = false;
			overRideStr = 0;
			
			if (kwas.isRightHanded)
			{
				kwas.playAnimationForward(true);
			}
			else
			{
				kwas.playAnimationForward(false);
				kwas.mountWeapon();
			}
		}
		else
		{
			overRideMix = false;
			overRideStr = 0;
			kwas.playAnimationForward(true);	
		}
		
		if (kwas.isRightHanded)
		{
       		overRideAni = KWASEngine.KE_ANIMATIONINDEX.KE_wsheth_r;
		}
		else
		{
     		overRideAni = KWASEngine.KE_ANIMATIONINDEX.KE_wsheth_l;
			kwas.playWSummonFX();
		}
    }

    public void setStrike(int strike)
    {
        attackStrike = strike;
    }

    public int getAttackStrike()
    {
        return attackStrike;
    }

    /// <summary>
    /// The guards run in order: block key, an attack already busy, stamina below 0.01 (starting a
    /// 0.6 s lockout), the lockout itself, no weapon and no override, and sheathing. An attack that
    /// passes plays one of four right-handed strikes from frame 0.
    /// </summary>
    public void setIsAttacking(bool inBool)
    {
		if (getBlockKey())
		{
			isAttacking = false;
			busy = false;
			return;
		}
		isAttacking = inBool;
		if (busy && isAttacking)
		{
			return;	
		}
		
		if (isAttacking && mo != null && mo.getStamLevel(0) < 0.01f)
		{
			isAttacking = false;
			busy = false;
			attackOutOfStamTimer = Time.time + 0.6f;
			return;	
		}
		else
		if (attackOutOfStamTimer > Time.time)
		{
			isAttacking = false;
			busy = false;
			return;	
		}
		
        if (isAttacking && !kwas.IsHit())
        {
			if (!kwas.IsWeaponMounted() && overRideAni == KWASEngine.KE_ANIMATIONINDEX.KE_NONE) //not using sheth or attack ani
			{
				isAttacking = false;
				busy = false;
				return;
			}	
            else
            if (overRideAni == KWASEngine.KE_ANIMATIONINDEX.KE_wsheth_r || overRideAni == KWASEngine.KE_ANIMATIONINDEX.KE_wsheth_l) // sheth animation is playing
			{
				isAttacking = false;
				busy = false;
				return;					
			}  
			
			// A strike outside 0 to 3 becomes 0. For example, 5 plays the first strike.
			if (attackStrike > 3 || attackStrike < 0)
			{
				attackStrike = 0;	
			}

			int frame = kwas.getEndFrame();
			
			switch (attackStrike)
			{
				case 0:
					kwas.setAnimation(kwas.getAnimIdx(KWASEngine.KE_ANIMATIONINDEX.KE_wattack1a_r), true, 1, frame);
				break;
				case 1:
					kwas.setAnimation(kwas.getAnimIdx(KWASEngine.KE_ANIMATIONINDEX.KE_wattack2a_r), true, 1, frame);		
				break;
				case 2:
					kwas.setAnimation(kwas.getAnimIdx(KWASEngine.KE_ANIMATIONINDEX.KE_wattack3a_r), true, 1, frame);			
				break;
				case 3:
					kwas.setAnimation(kwas.getAnimIdx(KWASEngine.KE_ANIMATIONINDEX.KE_wattack4a_r), true, 1, frame);									
				break;
			}
			kwas.setFrame(0);
			// Stamina cost at most every 0.8 s: the strike factor is at least 1, then reduced by
			// 2% per combo hit and increased by the level. Enemy strike 40 gives a factor of 2, so
			// 20, then combo 5 takes off 2 and level 3 adds 3, giving -21 for slot 0.
			if (mo != null && lastCombatStamDrain < Time.time)
			{
				lastCombatStamDrain = Time.time + 0.8f;
				
				float strikeEnemyMod = ka.getStrike()*0.05f;
				if (strikeEnemyMod < 1)
				{
					strikeEnemyMod = 1;
				}
				float val = stamKombatDrain*strikeEnemyMod;
				float retVal = val - (val*(ka.getComboCount()*0.02f)) + ka.getLevel();
				
				mo.setStamLevel(0,-retVal);	
			}
        }
        else
        if (!isAttacking || kwas.IsHit())
        {
			attackStrike = -1;
            busy = false;
        }
    }

    public bool IsAttacking()
    {
        return isAttacking;
    }


    public bool IsBusy()
    {
        return busy;
    }

    public void setBusy(bool inBool)
    {
        busy = inBool;
    }

    public float getTriggerTime(int triggerNum)
    {
        return kwas.getTriggerTime(triggerNum);
    }

    public int getTriggerCount()
    {
        return kwas.getTriggerCount();
    }

    /// <summary>
    /// Toggle keys act on release, and only when the character is free to act and not blocking.
    /// </summary>
    void checkToggles()
    {
        if (!NoControl && !kwas.IsGrabbed() && isControllable && !kwas.IsBlocking()) //toggle run/walk and weapons before jump
        {
            if (IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.toggleRunWalk))
            {
                toggle_RunWalk();
            }

            if (IxleniaInput.input.getButtonUp(IxleniaInput.KI_Keys.toggleWeapon))
            {
				if (!kwas.InSheth())
				{
                	toggle_Weapon();
				}
            }
        }
    }
	
	public void setRunWalk(bool inBool)
	{
		runWalk = inBool;	
	}

    public void toggle_RunWalk()
    {
        runWalk = !runWalk;
		stamWalkToggled = false;
    }

    /// <summary>
    /// The weapon toggle starts sheathing only once, until inSheth is cleared by chooseAni at idle
    /// or by setInSheth.
    /// </summary>
    public void toggle_Weapon()
    {
		if (monsterMount)
		{
			kwas.mountWeapon();
			return;	
		}
        if (!inSheth)
        {
            shethWeapon();
            inSheth = true;
  		}

    }
	
	public bool isInSheth()
	{
		return inSheth;
	}
	
	public bool IsAniMagic()
	{
		return kwas.IsAniMagic();
	}
	
	public void setInSheth(bool inBool)
	{
		inSheth = inBool;	
	}
	
	/// <summary>
	/// Uses the same threshold as the run band in chooseAni.
	/// </summary>
	public bool IsMoveSpeedRunning()
	{
		if (moveSpeed > walkSpeed + 1.05f)
		{
			return true;	
		}
		return false;	
	}
	
    public bool IsRunning()
    {
        return runWalk;
    }

    /// <summary>
    /// Runs Start if needed, so this works before the component's own Start.
    /// </summary>
    public bool IsWeaponMounted()
    {
		if (kwas == null)
		{
			Start();	
		}
        return kwas.IsWeaponMounted();
    }

    public int getMeshType()
    {
        return kwas.getMeshType();
    }
	
	public bool IsControllable()
	{
		return isControllable;	
	}
	
	/// <summary>
	/// The setters below drive a non-keyboard character. setBlockKey is also used by the dodge to
	/// release blocking.
	/// </summary>
	public void setHorzMove(float inMove)
	{
		EnemyHorizontal = inMove;
	}
	
	public void setVertMove(float inMove)
	{
		EnemyVertical = inMove;
	}
	
	public void setJumpMove(bool inBool)
	{
		EnemyJumpButton = inBool;
	}
	
	public void setBlockKey(bool inBool)
	{
		EnemyBlockKey = inBool;	
	}
	
	public bool getBlockKey()
	{
		return EnemyBlockKey;	
	}
	
	/// <summary>
	/// Also allows the next jump to replay its takeoff animation.
	/// </summary>
	public void DidLand()
	{
		jumping = false;
		jumpAniSet = false;
	}

    /// <summary>
    /// The network getters below read and clear their values, so each value is reported once.
    /// </summary>
    public float getNetMoveSpeed()
    {
        float temp = netMoveSpeed;
        netMoveSpeed = 0;
        return temp;
    }

    public float getNetVertMoveSpeed()
    {
        float temp = netVerticalSpeed;
        netVerticalSpeed = 0;
        return temp;
    }

    public float getHorzNetMove()
    {
        float temp = horzNetKey;
        horzNetKey = 0;
        return temp;
    }

    public float getVertNetMove()
    {
        float temp = vertNetKey;
        vertNetKey = 0;
        return temp;
    }


    public bool getJumpNetMove()
    {
        bool temp = PlayerJumpNetButton;
        PlayerJumpNetButton = false;
        return temp;
    }

    public float getHorzMove()
    {
		if (isControllable)
        {
            return horzKey;
        }
		return EnemyHorizontal;
    }

    public float getVertMove()
    {
        if (isControllable)
        {
            return vertKey;
        }
		return EnemyVertical;
    }

    public bool getJumpMove()
    {
		if (isControllable)
        {
           return PlayerJumpButton;
        }
		return EnemyJumpButton;
    }

    public bool getDidLand()
    {
        bool temp = didLand;
        didLand = false;
        return temp;
    }
	
	/// <summary>
	/// Added to runSpeed and air speed, and to jump height. A non-zero speedMod also turns the
	/// speed trail on.
	/// </summary>
	float speedMod = 0;
	float jumpMod = 0;
	
	public void setJumpMod(float val)
	{
		jumpMod = val;	
	}
	
	public void setSpeedMod(float val)
	{
		speedMod = val;	
	}
	
	float speedMeshTimer;
	Vector3 lastSpeedPos;
	public Material speedMaterial;
	
	/// <summary>
	/// Every 0.25 s, if the character has moved more than 0.5 since the last copy, spawns a copy of
	/// the current mesh with speedMaterial, with all submeshes merged into one. Its lifetime is 0.2
	/// s above 70% of running speed, 0.4 s above 50%, and 0.6 s otherwise. With runSpeed 8 and
	/// speedMod 2, the thresholds are 7 and 5.
	/// </summary>
	void doSpeedMesh()
	{
		if (speedMod == 0)
		{
			return;	
		}
		
		if (speedMeshTimer < Time.time)
		{
			speedMeshTimer = Time.time + 0.25f;
			
			if ((transform.position - lastSpeedPos).magnitude > 0.5f)
			{
				lastSpeedPos = transform.position;
				
				MeshFilter mF = (MeshFilter)gameObject.GetComponent(typeof(MeshFilter));
				Mesh mesh = new Mesh();
				mesh.name = "_RemoveMe";	
				
				mesh.Clear();				
				mesh.vertices = mF.mesh.vertices;
				mesh.normals = mF.mesh.normals;
				mesh.uv = mF.mesh.uv;
				mesh.triangles = mF.mesh.triangles;
				
				mesh.subMeshCount = 1;
				mesh.SetTriangles(mesh.triangles,0);							
				mesh.RecalculateBounds();
				
				GameObject newMesh = new GameObject("_speedObj");
				
				newMesh.layer = 10; //noTarget
				newMesh.transform.localScale = 	gameObject.transform.localScale;
				newMesh.transform.localRotation = gameObject.transform.rotation;
				newMesh.transform.localPosition = gameObject.transform.position;
				
				TimedDelete tD = (TimedDelete)newMesh.AddComponent(typeof(TimedDelete));
				if (moveSpeed > (runSpeed + speedMod) * 0.7f)
				{
					tD.timeOut = 0.2f;
				}
				else
				if (moveSpeed > (runSpeed + speedMod) * 0.5f)
				{
					tD.timeOut = 0.4f;
				}
				else
				{
					tD.timeOut = 0.6f;
				}

				MeshRenderer mR = (MeshRenderer)newMesh.AddComponent(typeof(MeshRenderer));

				tD.setDestroyMat(mR.material);
				mR.material = speedMaterial;

				mF = (MeshFilter)newMesh.AddComponent(typeof(MeshFilter));
				mF.mesh = mesh;
				
				tD.setDestroyMesh(mesh);
				
				TintTextureFader tintFader = (TintTextureFader)newMesh.AddComponent(typeof(TintTextureFader));
				tintFader.delay = 0.1f;
				tintFader.factor = 0.8f;
			}
		}
	}
	
	float slideMeshTimer;
	/// <summary>
	/// During a slide attack, spawns a copy on every step in which time has advanced. It keeps all
	/// submeshes and gives each one a new transparent material tinted half-alpha gray over the
	/// original texture.
	/// </summary>
	void doSlideMesh()
	{
		if (!ka.InSlideAttack())
		{
			return;	
		}
		
		if (mo == null)
		{
			mo = (MouseOver3D)GameObject.Find("Player_Camera").GetComponent(typeof(MouseOver3D));
		}
		
		if (slideMeshTimer < Time.time)
		{
			slideMeshTimer = Time.time;
			
			MeshFilter mF = (MeshFilter)gameObject.GetComponent(typeof(MeshFilter));
			Mesh mesh = new Mesh();
			mesh.name = "_RemoveMe";	
			
			mesh.Clear();				
			mesh.vertices = mF.mesh.vertices;
			mesh.normals = mF.mesh.normals;
			mesh.uv = mF.mesh.uv;
			mesh.triangles = mF.mesh.triangles;
			mesh.subMeshCount = mF.mesh.subMeshCount;
			for (int i=0;i<mesh.subMeshCount;i++)
			{
				mesh.SetTriangles(mF.mesh.GetTriangles(i),i);							
			}
			mesh.RecalculateBounds();
			
			GameObject newMesh = new GameObject("_slideObj");
			
			newMesh.layer = 10; //noTarget
			newMesh.transform.localScale = 	gameObject.transform.localScale;
			newMesh.transform.localRotation = gameObject.transform.rotation;
			newMesh.transform.localPosition = gameObject.transform.position;
			
			TimedDelete tD = (TimedDelete)newMesh.AddComponent(typeof(TimedDelete));
			if (moveSpeed > (runSpeed + speedMod) * 0.7f)
			{
				tD.timeOut = 0.2f;
			}
			else
			if (moveSpeed > (runSpeed + speedMod) * 0.5f)
			{
				tD.timeOut = 0.4f;
			}
			else
			{
				tD.timeOut = 0.6f;
			}

			MeshRenderer mR = (MeshRenderer)newMesh.AddComponent(typeof(MeshRenderer));
			
			MeshRenderer pR = (MeshRenderer)gameObject.GetComponent(typeof(MeshRenderer));
			Material[] mats = new Material[pR.materials.Length];
			Shader shader = Shader.Find("Mouseover/Transparent/VertexLit");
			for (int i=0; i<pR.materials.Length;i++)
			{
				mats[i] = new Material(shader);
				Color magicTint = Color.gray;
				magicTint.a *= 0.5f;
				mats[i].SetColor("_IlluminCol",magicTint);
				mats[i].SetColor("_Emission",magicTint);
				mats[i].SetColor("_Color",magicTint);
				mats[i].mainTexture = pR.materials[i].mainTexture;
			}
			
			mR.materials = mats;
			
			mF = (MeshFilter)newMesh.AddComponent(typeof(MeshFilter));
			mF.mesh = mesh;
			
			tD.setDestroyMesh(mesh);
			
			TintTextureFader tintFader = (TintTextureFader)newMesh.AddComponent(typeof(TintTextureFader));
			tintFader.delay = 0.1f;
			tintFader.factor = 0.8f;
		}
	}
	
	public Vector3 damageScale;
	public Vector3 damageFXOffset;
	public Material damageMaterial;
	
	GameObject weaponDamage;
	GameObject weaponDamage2;

	/// <summary>
	/// Unpauses the delete timers on both weapon effects, so they expire.
	/// </summary>
	public void destroyWeaponDamageFX()
	{
		if (weaponDamage != null)
		{
			TimedDelete tD = (TimedDelete)weaponDamage.GetComponent(typeof(TimedDelete));
			tD.paused = false;	
		}
		if (weaponDamage2 != null)
		{
			TimedDelete tD = (TimedDelete)weaponDamage2.GetComponent(typeof(TimedDelete));
			tD.paused = false;	
		}
	}
	
	/// <summary>
	/// Adds a paused effect to the child objects named weapon and weapon2, unless one is already
	/// present.
	/// </summary>
	public void addWeaponDamageFX()
	{
		if (weaponDamage == null)
		{
			//do right hand weapon, if there, being blocked
			Transform weaponObj = gameObject.transform.Find("weapon");
			weaponDamage = createDamageFX(weaponObj);
		}
		
		if (weaponDamage2 == null)
		{
			//do left hand weapon, if there, being blocked
			Transform weaponObj = gameObject.transform.Find("weapon2");
			weaponDamage2 =createDamageFX(weaponObj);
		}
	}
	
	/// <summary>
	/// Copies the weapon mesh into a child object using damageScale, damageFXOffset and
	/// damageMaterial. It is hidden when no weapon is mounted, and its delete timer is paused until
	/// destroyWeaponDamageFX. It returns null when the transform is missing.
	/// </summary>
	GameObject createDamageFX(Transform tmp)
	{
		if (tmp)
		{
			GameObject	weaponObj = tmp.gameObject;
			//create the new damage FX and then start the timer
			MeshFilter mF = (MeshFilter)weaponObj.GetComponent(typeof(MeshFilter));
			Mesh mesh = new Mesh();
			mesh.name = "_RemoveMe";	
			
			mesh.Clear();				
			mesh.vertices = mF.mesh.vertices;
			mesh.normals = mF.mesh.normals;
			mesh.uv = mF.mesh.uv;
			mesh.triangles = mF.mesh.triangles;
			mesh.subMeshCount = 1;
			mesh.SetTriangles(mesh.triangles,0);							
			mesh.RecalculateBounds();
			
			GameObject newMesh = new GameObject("_damageObj");
			
			newMesh.layer = 10; //noTarget
			newMesh.transform.parent = weaponObj.transform;
			newMesh.transform.localScale = 	damageScale;
			newMesh.transform.localRotation = Quaternion.identity;
			newMesh.transform.localPosition = damageFXOffset;
			
			TimedDelete tD = (TimedDelete)newMesh.AddComponent(typeof(TimedDelete));
			tD.timeOut = 0.2f;

			MeshRenderer mR = (MeshRenderer)newMesh.AddComponent(typeof(MeshRenderer));
			
			tD.setDestroyMat(mR.material);
			mR.sharedMaterial = damageMaterial;
			
			if (!kwas.IsWeaponMounted())
			{
				mR.renderer.enabled = false;	
			}


			mF = (MeshFilter)newMesh.AddComponent(typeof(MeshFilter));
			mF.mesh = mesh;
			
			tD.setDestroyMesh(mesh);
			tD.paused = true;
			return newMesh;
		}
		return null;
	}
	
	public GameObject jumpBuffObj;
	GameObject jumpBuffMount;
	ParticleEmitter jumpBuffEmitter;
	/// <summary>
	/// Turning on creates the effect once and mounts it at the pelvis. Turning off unmounts it and
	/// drops the references.
	/// </summary>
	public void jumpBuff(bool On)
	{
		if (jumpBuffObj == null)
		{
			return;	
		}
		if (On)
		{
			if (jumpBuffMount == null)
			{
	            jumpBuffMount = (GameObject)Instantiate(jumpBuffObj);
				jumpBuffMount.transform.parent = gameObject.transform;
	            kwas.mount(jumpBuffMount.transform, "Pelvis");
				jumpBuffEmitter = (ParticleEmitter)jumpBuffMount.GetComponentInChildren(typeof(ParticleEmitter));
			}
		}
		else
		if (jumpBuffMount != null)
		{
			kwas.unmount(jumpBuffMount.transform);
			jumpBuffMount = null;
			jumpBuffEmitter = null;
		}
	}
	
	/// <summary>
	/// Near-idle on the ground gives sparse, long-lived particles. Moving or airborne gives dense,
	/// short-lived ones.
	/// </summary>
	void doJumpBuff()
	{
		if (jumpBuffEmitter != null)
		{
			if (moveSpeed < walkSpeed && !IsJumping() && !isFalling)
			{
				jumpBuffEmitter.minEnergy = 4;
				jumpBuffEmitter.maxEnergy = 5;
				jumpBuffEmitter.minEmission = 0;
				jumpBuffEmitter.maxEmission = 1;
			}
			else
			{
				jumpBuffEmitter.minEnergy = 1;
				jumpBuffEmitter.maxEnergy = 2;
				jumpBuffEmitter.minEmission = 7;
				jumpBuffEmitter.maxEmission = 8;
			}
		}
	}
			
	Camera playerCam;
	/// <summary>
	/// Draws a network player's name above its head: the head node height plus 0.5, scaled,
	/// projected to the screen. y is flipped because GUI space starts at the top. It is skipped
	/// when behind the camera, and the box is 20 pixels wide per character, centred.
	/// </summary>
	void OnGUI()
	{
		if (isNetPlayer && netName.Length > 1)
		{
			
			//get head pos
			if (headIDX == -1)
			{
				headIDX = kwas.getNodeIdx("Head");		
			}
			if (playerCam == null)
			{
				playerCam = (Camera)GameObject.Find("Player_Camera").GetComponent(typeof(Camera));	
			}
			if (mo == null)
			{
				mo = (MouseOver3D)playerCam.GetComponent(typeof(MouseOver3D));	
			}
			//move to head pos
			Vector3 pH = transform.position;
			
			if (headIDX > -1)
	        {
				Quaternion[] kRot = new Quaternion[1];
				Vector3[] kPos = new Vector3[1];
				kwas.getDorberaNodeInfo(headIDX,kPos,kRot);
				
				pH.y += gameObject.transform.localScale.y * (kPos[0].y + 0.5f);
			}

			Vector3 vec = playerCam.WorldToScreenPoint(pH);
			vec.y = Screen.height - vec.y;
			
			if (vec.z > 0)
			{
				GUIStyle tmp = new GUIStyle();
				Rect r = new Rect(0,vec.y,netName.Length*20,50);
				r.x = (vec.x - r.width*0.5f);

				tmp.font = mo.getCurrentFont();
				tmp.alignment = TextAnchor.MiddleCenter;
				tmp.normal.textColor = mo.friendly;

				GUI.Box(r,netName,tmp);
			}
		}
	}

	/// <summary>
	/// KE_NONE first clears the current override. Switching into KE_sitroot from another override
	/// casts down to the floor and, on furniture with a furnObject, lets that object place the
	/// character.
	/// </summary>
	public void setNetOverRideAni(KWASEngine.KE_ANIMATIONINDEX inANI)
	{
		if (inANI == KWASEngine.KE_ANIMATIONINDEX.KE_NONE)
		{
			clearOverRideAni();	
		}
		
		//put player on ground if onto a furn from sitting
		KWASEngine.KE_ANIMATIONINDEX prevAni = overRideAni;

		
		overRideAni = inANI;
		if (IsSitting() && overRideAni != prevAni && overRideAni == KWASEngine.KE_ANIMATIONINDEX.KE_sitroot)
		{
			RaycastHit rch = floorCol();
			if (rch.transform != null && rch.transform.gameObject.tag.ToLower().Equals("furn"))
			{
				furnObject tmpFurn = (furnObject)rch.transform.gameObject.GetComponent(typeof(furnObject));
				if (tmpFurn)
				{
					tmpFurn.adjustIxlenia(gameObject.transform,this);	
				}
			}
		
		}
	
	}
	
	/// <summary>
	/// Line cast from the scaled head offset to the object origin. It returns a default hit with a
	/// null transform when there is no head node or nothing is hit.
	/// </summary>
	public RaycastHit floorCol()
	{
		if (headIDX == -1)
		{
			headIDX = kwas.getNodeIdx("Head");		
		}
		
        if (headIDX > -1)
        {
			Quaternion[] kRot = new Quaternion[1];
			Vector3[] kPos = new Vector3[1];
			kwas.getDorberaNodeInfo(headIDX,kPos,kRot);
			
			kPos[0].x = gameObject.transform.localScale.x * kPos[0].x;
			kPos[0].y = gameObject.transform.localScale.y * kPos[0].y;
			kPos[0].z = gameObject.transform.localScale.z * kPos[0].z;
			
			Vector3 bottom = gameObject.transform.position + kPos[0];
			Vector3 top = gameObject.transform.position; 
			
			RaycastHit rch;
			// Starting the mask at 1 also includes layer 0 alongside the commented layers.
			int moveLayer = 1;
			moveLayer += (1 << 9); //barriers
			moveLayer += (1 << 10); //world
			moveLayer += (1 << 14); //furn
			moveLayer += (1 << 11);	//no target;
			
			if (Physics.Linecast(bottom,top,out rch,moveLayer))
			{
				return rch;
			}
		}
		return new RaycastHit();
	}


    /// <summary>
    /// The platform the character rides and its position at the last carry step, used by
    /// LateUpdate.
    /// </summary>
    private struct fsobject_s
    {
        internal Transform obj;
        internal Vector3 lastPos;
    }

    private fsobject_s fsObject;
    bool isInWater;
    int headIDX = -1;
    Vector3 headPos;
    bool airAttack;
}
