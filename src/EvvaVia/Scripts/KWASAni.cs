/*
 * Drives a mesh's animation through a KWASEngine component found on a scene object named
 * "_KWAS_GameObj". It loads one model file and several animation files, pins copies of the mesh's
 * vertex and normal arrays so the engine can write into them by address, and copies them back into
 * the Mesh after each engine step. Start waits for IxleniaSelect to report a key and then calls
 * init. FixedUpdate then either animates on a camera-distance schedule or, in ragdoll mode, feeds
 * child rigidbody poses to the engine. Attached objects and loaded armour follow engine nodes
 * through updateMounts.
 */
using UnityEngine;
using System.Collections;
using System.Runtime.InteropServices;

public class KWASAni : MonoBehaviour {
	public string kmfPath;
	public string kmfFile;
	public string kafPath;
	public string[] kafFiles;
	public GameObject[] mntObj;
	public string[] mntName;
	public bool isRagDoll;
	
	/// <summary>
	/// Stays null until init finds the engine object, and most public methods use it without a null
	/// check, so they must not be called before init has run.
	/// </summary>
	private KWASEngine kw;
	/// <summary>
	/// Holds the engine id of each kafFiles entry, in the same order; init checks only entry 0 for
	/// a value above -1 before using it.
	/// </summary>
	int[] AnimIndex;
	private bool blendIt;
	private int currentFrame;
	private int endFrame;
	private Mesh theMesh;
	private bool inited=false;
	/// <summary>
	/// Holds the objects that updateMounts drives from engine nodes. The array is rebuilt on every
	/// add or remove, so an index returned by mount shifts when an earlier entry is removed.
	/// </summary>
	private mountInfo_s[] Mounts;
	private bool isMeshVisible;
	private IxleniaSelect ks;
	/// <summary>
	/// These arrays are pinned by vertHandle and normHandle, and the engine writes through their
	/// addresses, so they must stay referenced while the handles are allocated.
	/// </summary>
	private Vector3[] verts;
	private Vector3[] norms;
	private int aniIdx=0;
	private GCHandle vertHandle;
	private GCHandle normHandle;
	
	private float lastAnimationTime;
	private ragdollnode_s[] ragDollNodes;
	private float maxRagDollTime=0;
	
	/// <summary>
	/// Values below 10, including the default -1, are raised to 10 in init, because the ten frames
	/// before startFrame are run first.
	/// </summary>
	public int startFrame=-1;
	
	public GameObject ragDollRoot;
	
	private int meshType=-1;
	private int meshIndex=-1;
	
	private float blendStr=1.0f;
	private bool animateMesh=true;
	/// <summary>
	/// When true, visibility switches animateMesh on and off; isMeshVisible is tracked either way
	/// and lengthens the delay in delayAni.
	/// </summary>
	public bool enabledBecomeVisible=true;
	
	void OnBecameVisible() {
		if(enabledBecomeVisible){
			animateMesh=true;
		}
		isMeshVisible=true;
	}
	
	void OnBecameInvisible() {
		if(enabledBecomeVisible){
			animateMesh=false;
		}
		isMeshVisible=false;
	}
	
	void OnDisable(){
		// Ragdoll instances are never added to the engine queue (see initVerts), so only the
		// others are removed here. Resetting meshIndex to -1 makes initVerts ask the engine for a
		// new index later.
		if(kw && !isRagDoll){
			kw.removeFromKAFQue(meshIndex);
			kw.clearMeshIndex(meshIndex);
			
			meshIndex=-1;
		}
		// The handles are freed before the arrays are dropped, and setting verts to null makes the
		// next initVerts copy and pin fresh arrays.
		if(vertHandle.IsAllocated) {
			vertHandle.Free();
		}
		if(normHandle.IsAllocated) {
			normHandle.Free();
		}
		
		verts=null;
		norms=null;
	}
	
	IEnumerator Start() {
		// If "_PlayerSelect" is absent, init is never reached from here.
		if(kw == null){
			GameObject go = GameObject.Find("_PlayerSelect");
			if(go) {
				ks = (IxleniaSelect)go.GetComponent(typeof(IxleniaSelect));
				
				while(ks.hasKMFKey() == false) yield return new WaitForSeconds(1);
				init();
			}
		}
	}
	
	void init() {
		if(kw == null) {
			MeshFilter filter = (MeshFilter)GetComponent(typeof(MeshFilter));
			theMesh = filter.mesh;
			
			string KWASEngObject="_KWAS_GameObj";
			Object[] objects = Object.FindObjectsOfType(typeof(GameObject));
			GameObject kweng=null;
			
			// The name comparison ignores case, and the first matching object is used.
			foreach(GameObject o in objects) {
				if(o.name.ToLower().Equals(KWASEngObject.ToLower()) == true) {
					kweng=o;
					break;
				}
			}
			if(kweng) {
				kw = (KWASEngine) kweng.GetComponent("KWASEngine");
			}
			
			if(kw) {
				// If any of the four is null, nothing loads and inited stays false.
				if(kmfPath != null && kmfFile!=null && kafPath!=null && kafFiles!=null) {
					string FileName = kmfPath+kmfFile+".kmf";
					meshType = kw.loadKMF( FileName );
					if(meshType > -1) {
						meshIndex = kw.getMeshIndex(meshType);
						if(meshIndex > -1) {
							//create animation array
							AnimIndex = new int[kafFiles.Length];
							for(int i = 0; i < kafFiles.Length; i++) {
								
								FileName = kafPath+kafFiles[i]+".kaf";
								AnimIndex[i] = kw.loadAni(FileName);
							}
							
							if(AnimIndex != null && AnimIndex.Length > 0 && AnimIndex[0] > -1) {
								aniIdx=0;
								kw.setAni(meshIndex,AnimIndex[aniIdx],blendStr,blendIt,-1);
								// Example: startFrame 4 becomes 10, so the loop forces frames 0 to
								// 9 and setFrame(10) follows. With startFrame 25, frames 15 to 24
								// are forced.
								if(startFrame==-1 || startFrame<10){
									startFrame=10;
								}
								
								// Must come before ForceAniMesh, because it pins the arrays whose
								// addresses are passed.
								initVerts();
								for(int i=(startFrame-10);i<startFrame;i++){
									kw.ForceAniMesh(meshType,meshIndex,vertHandle.AddrOfPinnedObject(),normHandle.AddrOfPinnedObject(),ref currentFrame,ref endFrame,i);
								}
								theMesh.vertices = verts;
		                    	theMesh.normals = norms;
								
								setFrame(startFrame);
							}
							// Mounting happens only when both arrays exist, have the same nonzero
							// length, and the slot holds an object; null slots are skipped.
							if(mntName!=null && mntObj != null && mntName.Length==mntObj.Length && mntName.Length>0){
								for(int i=0;i<mntName.Length;i++){
									if(mntObj[i] != null) {
										mount(mntObj[i].transform,mntName[i]);
									}
								}
							}
							// Set only after the model and mesh index loaded. mountArmour reads
							// this flag to decide whether to mount at once or leave the mounting
							// to init.
							inited = true;
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Returns early if an object with this name is already in mntObj. Otherwise it reuses the
	/// first null slot, or grows both arrays by one. Example: two filled slots give emptyMount 2,
	/// the arrays become length 3 with the old entries copied, and the armour goes to index 2.
	/// </summary>
	private void addArmour(string armourName, int texturePos) {
		string []newMntName=mntName;
		GameObject[] newMntObj=mntObj;
		//check all of mntObj to see if it is already added
		if(mntObj != null) {
			for(int i=0; i<mntObj.Length; i++) {
				if(mntObj[i] != null) {
					if(((Object)mntObj[i]).name.Equals(armourName)) {
						return;//duplicate
					}
				}
			}
		}
		
		int emptyMount=-1;
		if(mntObj != null) {
			for(int i=0; i<mntObj.Length; i++) {
				if(mntObj[i] == null) {
					emptyMount=i;
					break;
				}
			}
		}
		
		if(emptyMount == -1) {
			if(newMntName == null) {
				newMntName = new string[1];
				newMntObj = new GameObject[1];
			}
			else {
				emptyMount = newMntName.Length;
				
				newMntName = new string[emptyMount+1];
				newMntObj = new GameObject[emptyMount+1];
			}
			
			for(int i=0; i<emptyMount; i++) {
				newMntName[i] = mntName[i];
				newMntObj[i] = mntObj[i];
			}
		}
		
		if(emptyMount > -1) {
			//ok, so should never have more than 1 mount in our catergory... unless someone decides to make a boulder armour... 
			mntName = newMntName;
			mntObj = newMntObj;
			
			mountArmour(armourName, emptyMount, texturePos);
		}
	}
	
	/// <summary>
	/// Reads clrsurfaces as 20 groups of 3, stopping once maxSurface entries are read, so at most
	/// 60 are read. Position j in the group picks the side or limb, and j 2 adds nothing. Code 18
	/// adds earCuff pieces 1, 2 and 3 from the positive x, y and z colour components (R when j is
	/// 0, L when j is 1). Code 19 adds bracers: leg bracers when j is 0, arm bracers when j is 1,
	/// with x for right and y for left. Each component's value is passed on as the texture
	/// position.
	/// </summary>
	public void setupArmour(int maxSurface, int[] clrsurfaces, Vector4[] colours) {
		// cuffs for both arms
		int curSur=0;
		for(int i=0;i<20;i++) {
			for(int j=0; j<3; j++) {
				if(clrsurfaces[curSur]==18) {//earCuff
					string mName = "earCuff";
					if(j==0) {
						if(colours[curSur].x > 0) {
							addArmour(mName + "R1", (int)colours[curSur].x);
						}

						if(colours[curSur].y > 0) {
							addArmour(mName + "R2", (int)colours[curSur].y);
						}

						if(colours[curSur].z > 0) {
							addArmour(mName + "R3", (int)colours[curSur].z);
						}
					}

					if(j==1) {
						if(colours[curSur].x > 0) {
							addArmour(mName + "L1", (int)colours[curSur].x);
						}

						if(colours[curSur].y > 0) {
							addArmour(mName + "L2", (int)colours[curSur].y);
						}

						if(colours[curSur].z > 0) {
							addArmour(mName + "L3", (int)colours[curSur].z);
						}
					}
				}
				else if(clrsurfaces[curSur]==19) {//arm bracers
					if(j==0) {
						if(colours[curSur].x > 0) {
							addArmour("legBracerR",(int)colours[curSur].x);
						}
						if(colours[curSur].y > 0) {
							addArmour("legBracerL",(int)colours[curSur].y);
						}
					}
					if(j==1) {
						if(colours[curSur].x > 0) {
							addArmour("armBracerR",(int)colours[curSur].x);
						}
						if(colours[curSur].y > 0) {
							addArmour("armBracerL",(int)colours[curSur].y);
						}
					}
				}
				curSur++;
				if(curSur > (maxSurface-1)) {
					break;
				}
			}
			if(curSur > (maxSurface-1)) {
				break;
			}
		}
	}
	
	/// <summary>
	/// Does nothing when the slot is out of range or already filled. The resource path is "armour",
	/// plus an elemental folder for bracers with texturePos 11 to 13, plus a race folder chosen
	/// from this object's name.
	/// </summary>
	private void mountArmour(string armourName, int mntNum, int texturePos) {
		if(ks == null) {
			GameObject go = GameObject.Find("_PlayerSelect");
			if(go) {
				ks = (IxleniaSelect)go.GetComponent(typeof(IxleniaSelect));
			}
		}
		
		if(armourName != null && armourName.Length > 0) {
			if(mntObj == null || mntNum > (mntObj.Length-1) || mntObj[mntNum] != null) {
				return;
			}
			
			string path="armour";
			if(armourName.IndexOf("Bracer")>-1) {
				switch(texturePos) {
					case 11:
						path+="/bracers_elemental/fire";
						break;
					case 12:
						path+="/bracers_elemental/ice";
						break;
					case 13:
						path+="/bracers_elemental/poison";
						break;
					default:
						break;
				}
			}
			
			if(((Object)gameObject).name.ToLower().IndexOf("ogre")>-1) {
				path+="/ogre";
			}
			else if(((Object)gameObject).name.ToLower().IndexOf("krei")>-1) {
				path+="/krei";
			}
			
			GameObject asset = (GameObject)ks.LoadResource(path, armourName, typeof(GameObject));
			if(asset) {
				GameObject loadTest = (GameObject)Object.Instantiate(asset);
				if(loadTest) {
					MeshRenderer renderer = (MeshRenderer)loadTest.GetComponentInChildren(typeof(MeshRenderer));
					
					// If the renderer sits on the root object itself, the localScale = one below
					// would overwrite its scale; restoring it afterwards keeps the asset's own
					// scale.
					Vector3 savedScale = renderer.gameObject.transform.localScale;
					
					armour arm = (armour)loadTest.GetComponent(typeof(armour));
					// The slot's node name comes from the armour component, not from the requested
					// armour name.
					mntName[mntNum] = arm.mountName;
					mntObj[mntNum] = loadTest;
					// Stored one lower, so a colour value of 1 becomes texture position 0.
					arm.texturePos = texturePos-1;
					
					loadTest.transform.parent = gameObject.transform;
					loadTest.transform.localScale = Vector3.one;
					loadTest.transform.localPosition = Vector3.zero;
					
					renderer.gameObject.transform.localScale = savedScale;
					
					// Stripping "(Clone)" makes the name comparable in addArmour's duplicate check
					// and in UnMount.
					loadTest.name = loadTest.name.Replace("(Clone)","");
					
					if(inited) {
						mount(mntObj[mntNum].transform,mntName[mntNum]);
					}
					
					//ok add box collider...
					BoxCollider boxCol = (BoxCollider)renderer.gameObject.AddComponent(typeof(BoxCollider));
					// The arm bracer collider is recentred and given a depth of 0.4 on z.
					if(renderer.gameObject.name.ToLower().IndexOf("arm_bracer")>-1) { 
						boxCol.center = Vector3.zero;
						Vector3 sz = boxCol.size;
						sz.z=0.4f;
						boxCol.size = sz;
					}
					
					renderer.material.shader = Shader.Find("Toon/Inventory/Basic SelfIlluminated");
					
					TextureTracker toonTextureHolder = (TextureTracker)GameObject.Find("_PlayerSelect").GetComponent(typeof(TextureTracker));
					renderer.material.color = Color.gray;
					
  					renderer.material.SetTexture("_ToonShade", toonTextureHolder.toonCube);
				}
			}
		}
	}

	/// <summary>
	/// An idx at or past the end is ignored, but a negative one throws. The local blendStr shadows
	/// the field and becomes 0 when mixIt is false; the field is unchanged.
	/// </summary>
	public void setAnimation(int idx, bool mixIt) {
		if(idx < AnimIndex.Length) {
			float blendStr = 1.0f;
			if(mixIt == false) blendStr = 0.0f;
			aniIdx=idx;
			kw.setAni(meshIndex, AnimIndex[aniIdx],blendStr,mixIt,-1);
		}
	}
	
	public int getAniIdx() {
		return aniIdx;
	}
	
	public void setFrame(int frame) {
		kw.setFrame(meshIndex,frame);
	}

	public int getCurrentFrame() {
		return currentFrame;
	}
	
	public int getMeshIndex() {
		return meshIndex;
	}
	
	public void playAnimationForward(bool playForward) {
		kw.playAnimationForward(meshIndex,playForward);
	}
	
	void FixedUpdate() {
		if(isRagDoll) {
			// A value of 0 means the ragdoll has not started. The first pass sets a deadline 8
			// seconds ahead, and once it passes the else branch shuts the ragdoll down.
			if(maxRagDollTime==0 || maxRagDollTime > Time.time) {
				if(ragDollNodes==null){
					maxRagDollTime = Time.time+8;//should take no longer than 8 seconds to ragdoll fade..
									
					// Two passes: the first counts rigidbodies whose object name contains '|', and
					// the second fills the nodes. The text after the first '|' is parsed as the
					// engine node index, so "arm|7" gives 7 and non-numeric text throws. Nodes are
					// collected only when more than one rigidbody exists.
					Component[] comps = gameObject.GetComponentsInChildren(typeof(Rigidbody));
					int cnt=0;
					if(comps != null && comps.Length > 1) {
						for(int i=0;i < comps.Length; i++) {
							Rigidbody rig = (Rigidbody) comps[i];
							
							string[] nums = rig.gameObject.name.Split( new char[] { '|', } );
							if(nums.Length>1) {
								cnt++;
							}
						}
					}
					ragDollNodes = new ragdollnode_s[cnt];
					cnt=0;
					if(comps != null && comps.Length>1) {
						for(int i=0;i < comps.Length; i++) {
							Rigidbody rig = (Rigidbody) comps[i];
							
							string[] nums = rig.gameObject.name.Split( new char[] { '|', } );
							if(nums.Length>1) {
								int num = int.Parse(nums[1]);
								ragDollNodes[cnt].node = rig.transform;
								ragDollNodes[cnt].idx = num;
								cnt++;
							}
						}
					}
				}
				if(ragDollNodes != null){
					// init returns at once when kw is already set, so this only loads an instance
					// that was not initialised yet.
					init();
		
					Vector3[] pos = new Vector3[1];
					Quaternion[] rot = new Quaternion[1];
					for(int i=0; i<ragDollNodes.Length;i++){
						pos[0] = ragDollNodes[i].node.localPosition;
						rot[0] = ragDollNodes[i].node.localRotation;

						// Each node's local pose is passed as a one-element array, one node per
						// call.
						kw.setRagDollNode(meshType, meshIndex, ragDollNodes[i].idx, pos, rot);
					}	
					
					initVerts();
					kw.updateRagDoll(meshType,meshIndex, vertHandle.AddrOfPinnedObject(), normHandle.AddrOfPinnedObject());
					theMesh.vertices = verts;
					theMesh.normals = norms;
					updateMounts();
				}
			}
			else if(ragDollRoot != null && ragDollRoot.active ) {
				// Freezes the root body and deactivates the ragdoll hierarchy, which makes
				// ragDollRoot.active false, so this runs once.
				if(gameObject.rigidbody) {
					gameObject.rigidbody.freezeRotation=true;
					gameObject.rigidbody.useGravity=false;
					gameObject.rigidbody.detectCollisions=false;
				}
				ragDollRoot.SetActiveRecursively(false);
			}
		}
		else if(animateMesh && AnimIndex != null) {
			initVerts();
			
			// The mesh is updated only when delayAni allows it and AniMesh returns true, but
			// mounts follow their nodes on every tick.
			if(delayAni()) {
				if(kw.AniMesh(meshType, meshIndex, vertHandle.AddrOfPinnedObject(), normHandle.AddrOfPinnedObject(), ref currentFrame,ref endFrame)){
					theMesh.vertices = verts;
					theMesh.normals = norms;
				}
			}
			
			updateMounts();
		}
	}
	
	public void setLastAniTime(float inTime) {
		lastAnimationTime = inTime;
		kw.setLastAnimationTime(meshIndex,lastAnimationTime);
	}
	
	/// <summary>
	/// Returns true once the stored time has passed, without rescheduling. While it is still
	/// waiting, each call moves the time to now plus a delay chosen by camera distance. Example: at
	/// distance 60 while hidden, the delay is 1.5 + 0.1 = 1.6 s. Within 15 units while visible, the
	/// delay is 0 and the time is left alone. Beyond 140 units it sets a 6 s delay and also returns
	/// true.
	/// </summary>
	private bool delayAni() {
		bool ret=false;
		if(lastAnimationTime < Time.time) {
			return true;
		}
		GameObject playerCam = ks.getPlayerCamera();
		if(playerCam) {
			Vector3 camPos = playerCam.transform.position;
			Vector3 kratPos = gameObject.transform.position;
			float dist=Vector3.Distance(camPos,kratPos);
			float nextUpdate;
			if(dist > 140) {
				nextUpdate = 6;
				ret=true;
			}
			else if(dist > 100) {
				nextUpdate = 4;
			}
			else if(dist > 50) {
				nextUpdate = 1.5f;
			}
			else if(dist > 25) {
				nextUpdate = 0.05f;
			}
			else if(dist > 15) {
				nextUpdate = 0.02f;
			}
			else {
				nextUpdate=0;
			}
			if(isMeshVisible == false) {
				nextUpdate+=0.1f;
			}
			if(nextUpdate > 0) {
				lastAnimationTime = Time.time + nextUpdate;
				kw.setLastAnimationTime(meshIndex,lastAnimationTime);
			}
		}
		return ret;
	}
	
	/// <summary>
	/// Runs only while verts is null. It gets a mesh index if none is set, reapplies the current
	/// animation, copies the mesh arrays and pins them. Non-ragdoll instances then register the
	/// pinned addresses with the engine queue.
	/// </summary>
	void initVerts() {
		if(verts == null) {
			if(meshIndex == -1){
				meshIndex = kw.getMeshIndex(meshType);
			}
			if(AnimIndex != null && AnimIndex.Length > 0 && aniIdx < AnimIndex.Length) {
				kw.setAni(meshIndex,AnimIndex[aniIdx],blendStr,blendIt,-1);
			}
			verts = theMesh.vertices;
			norms = theMesh.normals;
			
			vertHandle = GCHandle.Alloc(verts, GCHandleType.Pinned);
			normHandle = GCHandle.Alloc(norms, GCHandleType.Pinned);
			if(!isRagDoll){
				kw.addToKAFQue(theMesh,meshIndex,meshType, vertHandle.AddrOfPinnedObject(), normHandle.AddrOfPinnedObject());
			}
		}
	}
	
	public int getEndFrame() {
		return endFrame;
	}

	public int getNodeIdx(string nodeName) {
		return kw.getNodeIdx(meshType,nodeName);
	}
	
	public void setDorberaNodeInfoScale(int nodeIdx, Vector3[] scale) {
		if(kw == null){
			init();
		}
		kw.setDorberaNodeInfoScale(meshIndex,nodeIdx,scale);
	}
	
	public void setDorberaNodeBasePos(Vector3[] pos) {
		kw.setDorberaNodeBasePos(meshIndex, pos);
	}
	
	public Vector3 getDorberaNodeBasePos() {
		return kw.getDorberaNodeBasePos(meshIndex);
	}
	
	public void getDorberaNodeInfo(int nodeIdx, Vector3[] pos, Quaternion[] rot) {
		kw.getDorberaNodeInfo(meshIndex,nodeIdx,pos,rot);
	}
		
	/// <summary>
	/// Looks up the node by name in the engine. It returns the new Mounts index, or -1 when the
	/// transform is null or the node is unknown.
	/// </summary>
	public int mount(Transform mnt, string nodeName) {
		if(mnt == null) {
			return -1;
		}
		mountInfo_s newMount = new mountInfo_s();
		newMount.nodeIDX = getNodeIdx(nodeName);
		if(newMount.nodeIDX > -1) {
			newMount.obj = mnt;
			newMount.go = mnt.gameObject;
	
			return addMount(newMount);
		}
		return -1;
	}
	public int mount(Transform mnt, int nodeIDX) {
		if(mnt == null) {
			return -1;
		}
		
		mountInfo_s newMount = new mountInfo_s();
		newMount.nodeIDX = nodeIDX;
		if(newMount.nodeIDX > -1) {
			newMount.obj = mnt;
			newMount.go = mnt.gameObject;
			
			return addMount(newMount);
		}
		return -1;
	}

	/// <summary>
	/// Copies Mounts into an array one longer; the returned index equals the old length.
	/// </summary>
	private int addMount(mountInfo_s newMount) {
		int newMntIdx = -1;
		if(Mounts == null) {
			//just add it
			Mounts = new mountInfo_s[1];
			newMntIdx = 0;
		}
		else{
			newMntIdx = Mounts.Length;
			
			mountInfo_s[] newMounts = new mountInfo_s[Mounts.Length+1];
			
			for(int i=0; i<Mounts.Length; i++) {
				newMounts[i] = Mounts[i];
			}
			Mounts = newMounts;
		}
	
		if(newMntIdx != -1) {
			Mounts[newMntIdx] = newMount;
		}
		return newMntIdx;
	}
	
	/// <summary>
	/// Removes the first entry whose GameObject has this name. The removed entry is kept in tmpObj
	/// so it can be destroyed after the array swap.
	/// </summary>
	private void delMount(string mntName, bool destroyMount) {
		if(Mounts == null) return;
		
		int index=-1;
		for(int i=0; i<Mounts.Length; i++) {
			if(((Object)Mounts[i].go).name.Equals(mntName)) {
				index=i;
				break;
			}
		}
		
		if(index<0) return;
		
		mountInfo_s tmpObj = new mountInfo_s();
		tmpObj.go=null;
		
		mountInfo_s[] newMounts = new mountInfo_s[Mounts.Length-1];
		
		int nIdx=0;
		for(int i=0; i<Mounts.Length; i++) {
			if(i == index) {
				tmpObj=Mounts[i];
			}
			else {
				newMounts[nIdx] = Mounts[i];
				nIdx++;
			}
		}
		Mounts = newMounts;
		if(destroyMount && tmpObj.go != null) {
			Destroy(tmpObj.go);
		}
	}
	
	/// <summary>
	/// A -1 from a failed lookup returns quietly; any other value is expected to index Mounts.
	/// </summary>
	private void delMount(int mntIdx, bool destroyMount) {
		if(mntIdx < 0) return;
		
		mountInfo_s tmpObj = new mountInfo_s();
		tmpObj.go=null;
		
		mountInfo_s[] newMounts = new mountInfo_s[Mounts.Length-1];
		
		int nIdx=0;
		for(int i=0; i<Mounts.Length; i++) {
			if(i == mntIdx) {
				tmpObj=Mounts[i];
			}
			else {
				newMounts[nIdx] = Mounts[i];
				nIdx++;
			}
		}
		Mounts = newMounts;
		if(destroyMount && tmpObj.go != null) {
			Destroy(tmpObj.go);
		}
	}
	
	private void updateMounts() {
		if(Mounts == null) return;
		
		//get the mount positions
		Quaternion[] rot = new Quaternion[1];
		Vector3[] pos = new Vector3[1];
		for(int i=0; i<Mounts.Length; i++) {
			// Only active mount objects are moved, and each takes the engine node's pose as its
			// local position and rotation.
			if(Mounts[i].go.active) {
				getDorberaNodeInfo(Mounts[i].nodeIDX, pos, rot);
				Mounts[i].obj.localPosition=pos[0];
				Mounts[i].obj.localRotation=rot[0];
			}
		}
	}
	
	/// <summary>
	/// This overload always destroys the removed mount's GameObject.
	/// </summary>
	public void unmount(Transform mnt) {
		if(Mounts == null) return;
		
		int idx=-1;
		for(int i=0; i<Mounts.Length; i++) {
			if(Mounts[i].obj == mnt) {
				idx = i;
				break;
			}
		}
		delMount(idx,true);
	}
	
	public void unmount(Transform mnt, bool destroyMount) {
		if(Mounts == null) return;
		
		int idx=-1;
		for(int i=0; i<Mounts.Length; i++) {
			if(Mounts[i].obj == mnt) {
				idx = i;
				break;
			}
		}
		delMount(idx,destroyMount);
	}

	/// <summary>
	/// Looks for a direct child with this name and clears its slot in mntName and mntObj, so
	/// addArmour can reuse that slot. It then removes the child from Mounts and destroys it.
	/// </summary>
	public void UnMount(string inMntName) {
		if(inMntName == null || inMntName.Length <1) return;
		
		Transform oldMount=null;
		oldMount = gameObject.transform.Find(inMntName);

		if(mntObj != null) {
			for(int i=0; i<mntObj.Length; i++) {
				if(mntObj[i] != null) {
					if(((Object)mntObj[i]).name.Equals(inMntName)) {
						mntObj[i] = null;
						mntName[i] = "";
						break;
					}
				}
			}
		}
		if(oldMount) {
			unmount(oldMount);
		}
	}

	public void setDorberaNodeInfo(int nodeIdx, Quaternion[] rot) {
		kw.setDorberaNodeInfo(meshIndex,nodeIdx,rot);
	}
	
	public void forceAni() {
		if(kw == null) {
			// StartCoroutine runs Start up to its first yield, so kw is set here only if the key
			// is already available; otherwise this returns.
			StartCoroutine(Start());
			if(kw == null) {
				return;
			}
		}
		initVerts();

		// Forces frames 0 to 9, the same warm-up pattern init applies before startFrame.
		for(int i=0; i<10;i++){
			kw.ForceAniMesh(meshType,meshIndex,vertHandle.AddrOfPinnedObject(),normHandle.AddrOfPinnedObject(), ref currentFrame, ref endFrame, i);
		}
		
		theMesh.vertices = verts;
		theMesh.normals = norms;
		updateMounts();
	}
	
	public float getAnimationSpeed() {
		return kw.getAnimationSpeed(meshIndex);
	}
	
	public void setAnimationSpeed(float speed) {
		// Skips the engine call when the speed is unchanged.
		if(getAnimationSpeed() != speed) {
			kw.setAnimationSpeed(meshIndex, speed);
		}
	}
	
	/// <summary>
	/// go is the GameObject of obj, kept for the active check, the name lookup in delMount, and
	/// Destroy.
	/// </summary>
	private struct mountInfo_s {
		public GameObject go;
		public Transform obj;
		public int nodeIDX;
	};
	
	private struct ragdollnode_s {
		internal Transform node;
		internal int idx;
	};
}
