/*
 * Keeps a Unity camera orbiting behind a tracked character and updates it in each LateUpdate.
 * Start finds the character, or spawns it through the IxleniaSelect on `_PlayerSelect`, and Init
 * derives a head offset from the character's CharacterController bounds. checkMouse turns input
 * into turn, tilt and zoom values, and calls Apply itself when the input changes them; otherwise
 * LateUpdate calls Apply. Apply places the camera behind the head at the zoom distance and keeps
 * it above the terrain. ShopFX runs a coroutine that fades an image and the blackTex overlay in
 * and back out.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(Camera))]
[AddComponentMenu("Third Person Camera/6DOF Follow Camera")]
public class IxleniaCamera : MonoBehaviour {
	/// <summary>
	/// checkMouse only switches between Invisible and Visible, hiding and locking the cursor while
	/// the mouse drives the camera and restoring it afterwards.
	/// </summary>
	public enum PointerState {
		Invisible = 0,
		Visible = 1,
		SetInvisible = 2,
		SetVisible = 3,
	};

	public float flySpeed = 1.0f;
	public PointerState pointerState = PointerState.Visible;
	public Texture2D storeImageFX;
	public Texture2D blackTex;
	public int SpawnPlayerNum;
	public bool cameraFlyMode;
	private Transform target;
	private IxleniaControls kc;
	private MouseOver3D mo;
	
	private MouseState mouseState;
	private float mouseTurnAxis;
	private float mouseTiltAxis;
	/// <summary>
	/// Extra downward tilt, eased toward -35 while the terrain pushes the camera up and back toward
	/// 0 once it clears.
	/// </summary>
	private float movingTilt = 0.0f;
	
	private IxleniaSelect ks;
	
	// Keep a separate height offset for square pixel format
	private float yOffSet = 0.3f;
	/// <summary>
	/// When true, LateUpdate does nothing and the camera stays where it is.
	/// </summary>
	private bool noUpdate = false;
	
	public float snapSmoothLag = 0.06f;
	public float snapMaxSpeed = 800.0f;
	public Vector3 headOffset = Vector3.zero;

	// The 3D zoom is almost in meters
	public float minZoom = 0.8f;
	public float maxZoom = 8.0f;
	public float baseTilt = -15.0f;
	/// <summary>
	/// Distance behind the head along the view direction; checkMouse clamps it to the range minZoom
	/// to maxZoom.
	/// </summary>
	private float zoom = 3.0f;
	private enum MouseState {
		StartUp = 0,
		None = 1,
		FreeLook = 2,
		Turn = 3,
		Wheel = 4,
	};
	
	public Vector3 getTargetPos() {
		if(target)
			return  target.position;
		else
			return Vector3.zero;
	}
	
	public void setTilt(float newTilt) {
		mouseTiltAxis = newTilt;
	}
	
	public void Start() {
		DepthOfField dof = (DepthOfField) GetComponent(typeof(DepthOfField));
		if(dof)
			dof.enabled = false;
		GameObject newfab = null;
		if(newfab == null) {
			GameObject go = GameObject.FindWithTag("Player");
			// With no object tagged Player, the character is spawned at the named spawn point; if
			// IxleniaSelect is still in select mode, the camera disables itself and skips the rest
			// of setup.
			if(go == null) {
				go = GameObject.Find("_stuff");
				if(go != null) {
					testPlayerChange cp = (testPlayerChange)go.GetComponent(typeof(testPlayerChange));
					newfab = GameObject.Find("_PlayerSelect");
					if(newfab != null) {
						ks = (IxleniaSelect) newfab.GetComponent(typeof(IxleniaSelect));
						if(ks.isInSelectMode) {
							enabled = false;
							return;
						}
						Transform tran = GameObject.Find(ks.spawnPoint).transform;
						// The spawn point is looked up by its current name first, then reset so
						// later spawns use "spawnPoint".
						ks.spawnPoint = "spawnPoint";
						go = ks.spawnSelected(0, tran.position, tran.rotation);
						cp.setUpPlayer(go);

						AudioListener listener = (AudioListener)GetComponent(typeof(AudioListener));
						listener.enabled = false;
					}
				} else {
					Debug.Log("Please assign a target to the camera that has a IxleniaControls script attached.");
				}
			} else {
				AudioListener listener = (AudioListener)GetComponent(typeof(AudioListener));
				listener.enabled = false;
			}
		}
		mouseTiltAxis = baseTilt;
		
		// Both branches end here, so `_PlayerSelect` must exist; the target is always the current
		// character at index 0.
		ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
		target = ks.getCurrentIxlenia(0).transform;
		
		mo = (MouseOver3D)GetComponent(typeof(MouseOver3D));
		


		Init();
	
	}
	
	
	private void Init() {
		target = ks.getCurrentIxlenia(0).transform;
		if (target) {
			kc = (IxleniaControls)target.GetComponent(typeof(IxleniaControls));
		}
		
		if (kc) {
			if (target.gameObject.name.EndsWith("Kid")){
				// using the square pixels, the kids need to be smaller
				yOffSet = .15f;
			} else {
				yOffSet = 0.3f;
			}
			
			// The horizontal offset comes from the controller's centre, and the height from the
			// top of the collider plus yOffSet. For example, a pivot at y 0 and bounds max y 1.8
			// on a character whose name does not end in "Kid" give 2.1.
			CharacterController targetController = (CharacterController)target.collider;
			headOffset = targetController.bounds.center - target.position;
			headOffset.y = targetController.bounds.max.y - target.position.y + yOffSet;

			// A scale of 1.2 on y adds 0.2, so the height in the example above becomes 2.3.
			if(target.transform.localScale.y != 1)
				headOffset.y += ((target.transform.localScale.y - 1));
		}
	}
	
	

	
	/// <summary>
	/// Null is ignored. If the new target has no IxleniaControls, kc becomes null and the next
	/// Apply calls Init, which switches back to the selected character.
	/// </summary>
	public void setTarget(Transform newTarget) {
		if (newTarget) {
			target = newTarget;
			if(target)
				kc = (IxleniaControls)target.GetComponent(typeof(IxleniaControls));
		
			if (kc) {
				if (target.gameObject.name.EndsWith("Kid")){
					// using the square pixels, the kids need to be smaller
					yOffSet = .15f;
				} else {
					yOffSet = 0.3f;
				}
				
				CharacterController targetController = (CharacterController)target.collider;
				headOffset = targetController.bounds.center - target.position;
				headOffset.y = targetController.bounds.max.y - target.position.y + yOffSet;

				if(target.transform.localScale.y != 1)
					headOffset.y += ((target.transform.localScale.y - 1));
			}
		}
	}


	private void DebugDrawStuff ()
	{
		Debug.DrawLine(target.position + headOffset, transform.position);

	}
	

	/// <summary>
	/// The result is the tilt relative to baseTilt, and only while MouseTurn is held. For example,
	/// with baseTilt -15 and tilt -5 it returns 10.
	/// </summary>
	public float getMouseTilt() {
		if(mouseTiltAxis == baseTilt)
			return 0;
		if(IxleniaInput.input.getKey(IxleniaInput.KI_Keys.MouseTurn))
			return mouseTiltAxis - baseTilt;
		else
			return 0;
	}
	
	private void Apply ()
	{
		if (!kc) { // we don't have a reference yet
			Init();
			return;
		}
		
		// In Turn mode the yaw is applied to the character and then cleared, so the character
		// turns with the mouse. In other modes the yaw stays a camera-only offset.
		if (mouseState == MouseState.Turn) {
			target.rotation *= Quaternion.AngleAxis(mouseTurnAxis, Vector3.up);
			mouseTurnAxis = 0;
		}
		Quaternion myRotation = target.rotation;
		
		if (mouseState != MouseState.Turn) {
			myRotation *= Quaternion.AngleAxis(mouseTurnAxis, Vector3.up);
		}
		
		myRotation *= Quaternion.AngleAxis(-(mouseTiltAxis + movingTilt), Vector3.right);


		// In fly mode flyControls moves the camera, so only the rotation is applied here.
		if(!cameraFlyMode) {
			Vector3 thePos = target.position + headOffset + (myRotation * Vector3.back * zoom) ;
			// The camera stays at least 0.5 above the sampled terrain height; while it is clipped,
			// movingTilt moves 10% of the way toward -35 on each call.
			if(Terrain.activeTerrain != null) {
				float height = Terrain.activeTerrain.SampleHeight(thePos);
				height += .5f;
				if(thePos.y < height) {
					thePos.y = height;
					movingTilt = Mathf.Lerp(movingTilt, -35.0f,0.1f);
				} else {
					// Before relaxing, the relaxed tilt is used to build a trial pose, and it is
					// kept only if that pose would stay above the terrain.
					if(movingTilt < -0.25f) {
						float temp = movingTilt;
						temp = Mathf.Lerp(temp, 0.0f, 0.1f);
						Quaternion rot = target.rotation;
						if (mouseState != MouseState.Turn) {
							rot *= Quaternion.AngleAxis(mouseTurnAxis, Vector3.up);
						}
						rot *= Quaternion.AngleAxis(-(mouseTiltAxis + temp), Vector3.right);
						
						Vector3 test = target.position + headOffset + (rot * Vector3.back * zoom) ;
						if(test.y > height)
							movingTilt = temp;
					} else
						movingTilt = 0;
				}
				height = height - .5f;
			}
			
			transform.position = thePos;
		}
		transform.rotation = myRotation;

	}

	public void setNoUpdate(bool inBool) {
		noUpdate = inBool;
	}

	void LateUpdate () {
		if(!noUpdate) {
			// Calls Init again when the target is lost but a current character exists.
			if(ks != null && ks.getCurrentIxlenia(0) && target == null)
				Init();

			// Fly movement works only in the editor or when IxleniaSelect reports its sim editor.
			if(Application.isEditor  || (ks && ks.getSimEditor())) 
				if(cameraFlyMode)
					flyControls();

			// checkMouse returns true once it has already called Apply, so Apply runs once per
			// frame.
			if (!checkMouse())
			{
				Apply();
			}
		}
	}
	
	/// <summary>
	/// Fly mode gives the camera a BoxCollider and a kinematic Rigidbody without gravity; leaving
	/// it destroys them.
	/// </summary>
	private void setFlyMode() {
		if(cameraFlyMode) {
			gameObject.AddComponent(typeof(BoxCollider));
			Rigidbody r = (Rigidbody) gameObject.AddComponent(typeof(Rigidbody));
			r.isKinematic = true;
			r.useGravity = false;
		} else {
			Destroy(collider);
			Destroy(rigidbody);
			cameraFlyMode = true;
			cameraFlyMode = false;			
		}
	}
	
	/// <summary>
	/// The raw axes are taken in camera-local space and scaled by flySpeed per frame, not by
	/// elapsed time.
	/// </summary>
	void flyControls() {
		Vector3 direction = new Vector3(IxleniaInput.input.getAxisRaw(IxleniaInput.KI_Keys.MoveRight, IxleniaInput.KI_Keys.MoveLeft), 
										0,
										IxleniaInput.input.getAxisRaw(IxleniaInput.KI_Keys.Forward, IxleniaInput.KI_Keys.Backward));
		
		direction = transform.TransformDirection(direction);
		direction *= flySpeed;
		transform.position = transform.position + direction;
	}
	
	private bool checkMouse ()
	{
		if(kc == null) {
			return false;
		}
		
		
		// FreeLook takes precedence. MouseTurn also becomes free look while the character is
		// grabbed, so it cannot be turned.
		if (IxleniaInput.input.getKey(IxleniaInput.KI_Keys.FreeLook)) {
			mouseState = MouseState.FreeLook;
		} else if (IxleniaInput.input.getKey(IxleniaInput.KI_Keys.MouseTurn)) {
			if(ks.IsGrabbed(0))
				mouseState = MouseState.FreeLook;
			else
				mouseState = MouseState.Turn;
		} else {
			mouseState = MouseState.None;
		}
		
		if (mouseState != MouseState.None) {
			float _x = IxleniaInput.input.getStringAxis(IxleniaInput.KI_Keys.MouseX);
			float _y = IxleniaInput.input.getStringAxis(IxleniaInput.KI_Keys.MouseY);
			
			// Inputs at or below 0.4 on both axes count as no motion; the state falls back to None
			// and nothing is recentred this frame.
			if(Mathf.Abs(_x) > .4f || Mathf.Abs(_y) > .4f) {
				if(pointerState == PointerState.Visible) {
					mo.showMouse(false);
					pointerState = PointerState.Invisible;
					Screen.lockCursor = true;
				}
				
				mouseTurnAxis += _x;
				mouseTurnAxis = ClampAngle(mouseTurnAxis);
				
				mouseTiltAxis += _y; 
				mouseTiltAxis = ClampAngle(mouseTiltAxis);
				
				Apply();
				return true;
			} else
				mouseState = MouseState.None;
		} else {
			if(pointerState == PointerState.Invisible) {
				mo.showMouse(true);
				pointerState = PointerState.Visible;
				Screen.lockCursor = false;
			}
			// Recentring happens only while the character moves and is not slammed. One
			// currentVelocity, reset on each call, is shared by both dampings.
			if(!kc.IsSlammed() && kc.getMoveSpeed() != 0) {
				float currentVelocity = 0;
				if(mouseTurnAxis != 0) {
					// Yaw is damped toward half its current value, so it decays over successive
					// frames and snaps to 0 below 0.05.
					mouseTurnAxis = Mathf.SmoothDampAngle(mouseTurnAxis, mouseTurnAxis * 0.5f, ref currentVelocity,
																	snapSmoothLag, snapMaxSpeed);
					if(Mathf.Abs(mouseTurnAxis) < .05f)
						mouseTurnAxis = 0;
				}
				if(mouseTiltAxis != baseTilt) {
					mouseTiltAxis = Mathf.SmoothDampAngle(mouseTiltAxis, baseTilt, ref currentVelocity,
																	snapSmoothLag, snapMaxSpeed);
					// Tilt snaps to baseTilt once it is within 0.5 of it.
					if(mouseTiltAxis > baseTilt - .5f && mouseTiltAxis < baseTilt + .5f)
						mouseTiltAxis = baseTilt;
				}
					
			}
			
		}
		
		// Scrolling forward brings the camera closer. For example, zoom 3 with a wheel value of
		// 0.5 becomes 2.5, then clamps to the zoom range.
		float _z = IxleniaInput.input.getStringAxis(IxleniaInput.KI_Keys.MouseScrollWheel);
		
		if (_z != 0)
		{
			mouseState = MouseState.Wheel;
			zoom -= _z;
			
			if (zoom < minZoom)
			{
				zoom = minZoom;
			} else if (zoom > maxZoom) {
				zoom = maxZoom;
			}
			
			
			Apply();
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Wraps the angle by 360 at most once, then clamps it. For example, 365 becomes 5 and -370
	/// becomes -10.
	/// </summary>
	float ClampAngle (float angle)
	{
		if (angle < -360) angle += 360;
		if (angle > 360) angle -= 360;
		return Mathf.Clamp(angle, -360, 360);
	}


	/// <summary>
	/// A null image keeps the previously stored texture.
	/// </summary>
	public void ShopFX(Texture2D img)
	{
		if(img != null) {
			storeImageFX = img;
	
		}
		StartCoroutine(PlayShopFX());
	}

	IEnumerator PlayShopFX ()
	{
		GameObject newfab = new GameObject("shopFX");
		if(newfab != null && storeImageFX != null) {
				// Both objects sit at the viewport centre with zero scale, so pixelInset sets
				// their size: a centred 1024-pixel square for the image and the full screen for
				// the overlay.
				newfab.transform.position =  new Vector3(0.5f, 0.5f, 0);
				newfab.transform.localScale = new Vector3(0, 0, 1);
			
		
				GameObject newfab2 = new GameObject("shopFX2");
				newfab2.transform.position =  newfab.transform.position;
				newfab2.transform.localScale = newfab.transform.localScale;
				GUITexture guiT = (GUITexture) newfab.AddComponent(typeof(GUITexture));
				GUITexture guiT2 = (GUITexture) newfab2.AddComponent(typeof(GUITexture));
			
			
				guiT.pixelInset = new Rect(-512,-512,1024,1024);
			
				guiT2.pixelInset = new Rect(-Screen.width * 0.5f,-Screen.height * 0.5f,Screen.width,Screen.height);
			
			
				guiT.texture = storeImageFX;
				guiT2.texture = blackTex;
			
				guiT.enabled = true;
			
			
				Color colour = Color.gray;
				colour.a = 0;
			
				Color colour2 = Color.gray;
				colour2.a = .20f;
			
			
				// The fade-in lasts about 0.6 seconds in 0.1-second steps, raising the image alpha
				// by 0.1 and the overlay alpha by 0.2 per step; the second loop lowers them by the
				// same amounts.
				float timer = Time.time + 0.6f;
				while(timer > Time.time) {
					guiT2.color = colour2;
					guiT.color = colour;
					yield return new WaitForSeconds(0.1f);
					colour.a += 0.1f;
					colour2.a += 0.2f;
				}
			
				timer = Time.time + 0.6f;
				while(timer > Time.time) {
					guiT2.color = colour2;
					guiT.color = colour;
					yield return new WaitForSeconds(0.1f);
					colour.a -= 0.1f;
					colour2.a -= 0.2f;
				}
			
				// Both effect objects are removed after the fade-out.
				guiT.enabled = false;
				Destroy(newfab);
				Destroy(newfab2);
		}
	}

}
