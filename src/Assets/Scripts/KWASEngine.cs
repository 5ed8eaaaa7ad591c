/*
 * Wraps the native UnityKWAS animation plugin for Unity scripts: it imports the plugin's entry
 * points, loads and caches animation files per kaf path, and keeps a queue of meshes that a
 * background thread animates. The static mutex mut serializes most plugin calls and guards the
 * queue, so calls made through the locking wrappers do not overlap with the thread's updates. On
 * each pass the thread advances every queued mesh and records its current and end frame, which
 * AniMesh later hands back to the caller. A separate name-keyed list lets meshes share materials,
 * UVs and submesh indices once the first loader has filled them in.
 */
using System.Collections;
using UnityEngine;
using System;
using System.Threading;
using System.Runtime.InteropServices;

//This script serves as the global interface for all animation, and rigging
//actions.  Following are the basic steps to animation.  Although in practice
//some of these steps has been compressed(be efficient if it makes sense and 
//cuts down on calls to DLL).
//
// 1. Load mesh object.
//		KWAS_LoadMesh
//		Get meshIndex back.
//	
// 2. Load Animation-able nodes from DLL into CPU skeleton hierachy.
//		KWAS_LoadAni for each Animation
//		
// 3. Load requsted animation.  (such as idle, or walk) into RAM
//		KWAS_setKAFAni (default to 0 for now)
//		
// 4. Animate Mesh.  That is tells the DLL where to place the y vertices (store in DLL plugin)
//		KWAS_updateAni
//
// 4.5 In case of death animation, KWAS_updateRagDoll is called, and the death animation is played
//     until the ragdoll is stable.  Than updateAni is called continuely.
//
// 5.  Retrieve Mesh vertex and face normals and save out to struct provided in unity object.
// 		updateMesh
//
// 6.  setAnimation is called on the desired animation.  The ideal settings of the animation
//     is retrieved and a call to setting all of the necessary information to the controlled
//     was made.  The animation type is checked and animation information read from associated
//     kaf file.  The Animation Index is retreived from the stored animation array in memory
//     and the DLL is told to set its current animation to this perticular one.
//     This step also does not prevent multiple instance of differing meshs from playing the same
//     animation.
//
// 7.  Mesh is rendered using normal game mechanics.  Add shaders accordingly.

public class KWASEngine : MonoBehaviour
{

	#region USER ANIMATION CHOICES
	#region KWAS DLL CALLS
	// external call so Unity can GetAnimations Speed
	[DllImport("UnityKWAS")]
	static extern float getAniSpeed(int meshIndex);

	[DllImport("UnityKWAS")]
	static extern float getAniDuration(int meshIndex);

	// external call so Unity can force animation speed(used in case model troll)
	[DllImport("UnityKWAS")]
	static extern void setAniSpeed(int meshIndex, float speed);

	[DllImport("UnityKWAS")]
	static extern void setKAFAni(int meshIndex, int aniIndex, float blendStr, bool blendIt, int blendFrame);

	[DllImport("UnityKWAS")]
	static extern void setKAFFrame(int meshIndex, int frame);

	[DllImport("UnityKWAS")]
	static extern void setKAFForward(int meshIndex, bool playForward);

	[DllImport("UnityKWAS")]
	static extern int getNodeIDX(int meshType, string nodeName);

	[DllImport("UnityKWAS")]
	static extern void setNodeInfo(int meshIndex, int nodeNum, IntPtr rot);

	[DllImport("UnityKWAS")]
	static extern void setNodeInfoScale(int meshIndex, int nodeNum, IntPtr scale);

	[DllImport("UnityKWAS")]
	static extern void setNodeBasePos(int meshIndex, IntPtr pos);

	[DllImport("UnityKWAS")]
	static extern void getNodeBasePos(int meshIndex, IntPtr pos);

	[DllImport("UnityKWAS")]
	static extern void getNodeInfo(int meshIndex, int nodeNum, IntPtr pos, IntPtr rot);

	[DllImport("UnityKWAS")]
	static extern float getTriggerFrameTime(int meshIndex, int triggerNum);
	
	[DllImport("UnityKWAS")]
	static extern int getTriggerAniCount(int meshIndex);

	[DllImport("UnityKWAS")]
	static extern int getTriggerFrame(int meshIndex, int triggerNum);

	[DllImport("UnityKWAS")]
	static extern void clearKAF();

	/// <summary>
	/// Returns the mesh index that nearly every other call takes; loadKMF is the locked wrapper
	/// used by the rest of the game.
	/// </summary>
	[DllImport("UnityKWAS")]
	static extern int LoadMesh(string kmfName);

	[DllImport("UnityKWAS")]
	static extern int GetMeshIndex(int meshType);

	[DllImport("UnityKWAS")]
	static extern void ClearMeshIndex(int meshIndex);

	[DllImport("UnityKWAS")]
	static extern void ClearAllMeshIndex();
	
	[DllImport("UnityKWAS")]
	static extern int LoadAni(string kafName);

	/// <summary>
	/// KAFThread and ForceAniMesh pass the time in milliseconds, two pinned one-int buffers for the
	/// current and end frame, and the mesh's vertex and normal handles; ForceAniMesh treats a
	/// return above zero as a frame needing a mesh refresh.
	/// </summary>
	[DllImport("UnityKWAS")]
	static extern int updateAni(int meshType, int meshIndex, float inTime, IntPtr frameNum, IntPtr endFrame, IntPtr verts, IntPtr norms);

	[DllImport("UnityKWAS")]
	static extern int nextAniFrame(int meshIndex, float inTime);
	
	[DllImport("UnityKWAS")]
	static extern void openDBFS(string dbname);
	
	[DllImport("UnityKWAS")]
	static extern void closeDBFS();
	
	[DllImport("UnityKWAS")]
	static extern void setCurrentNodes(int meshType, int meshIndex, int nodeNum, IntPtr pos, IntPtr rot);
	
	[DllImport("UnityKWAS")]
	static extern void setRagDollNodes(int meshType, int meshIndex, int nodeNum, IntPtr pos, IntPtr rot);
	
	[DllImport("UnityKWAS")]
	static extern void updateRagDollNodes(int meshType, int meshIndex, IntPtr verts, IntPtr norms);

	
	#endregion	

	/// <summary>
	/// Each value below KE_MAXANIMATIONS is the position of its file in AniNames, and
	/// KE_MAXANIMATIONS is the length of every per-path aniIndex table. The entries after it are
	/// aliases that reuse existing values, so they never get their own slot.
	/// </summary>
	public enum KE_ANIMATIONINDEX {
		KE_NONE = -1, KE_root = 0, KE_root2 = 1, KE_root3 = 2, KE_root4 = 3, KE_root5 = 4,
		KE_walk, KE_stride, KE_jog, KE_run, KE_jumproot, KE_standjump, KE_longjump, KE_carryRoot,
		KE_carryWalk, KE_freefall, KE_freefall_slowdown, KE_freefall_dive, KE_freefall_dive_left, KE_freefall_dive_right, KE_portalwarp,
		KE_sit1, KE_sit2, KE_sit3, KE_sit4, KE_sit5, KE_sit_bench, KE_sit_chair, KE_sit_hammock, KE_sit_leafchair, KE_sit_sofa1, KE_sit_stool, KE_sit_stool1,
		KE_sit_pew,
		KE_hammock1, KE_hammockYawn, KE_bed,
		KE_wsheth_l, KE_wroot_l, KE_wroot2_l, KE_wroot3_l, KE_wroot4_l, KE_wroot5_l,
		KE_wsheth_r, KE_wroot_r, KE_wroot2_r, KE_wroot3_r, KE_wroot4_r, KE_wroot5_r,
		KE_wwalk_l, KE_wstride_l, KE_wjog_l, KE_wrun_l, KE_wwalk_r, KE_wstride_r, KE_wjog_r, KE_wrun_r,
		KE_wjump_l, KE_wjump_r, KE_wstandjump_l, KE_wstandjump_r,
		KE_wattack1a_l, KE_wattack2a_l, KE_wattack3a_l, KE_wattack4a_l,
		KE_wattack1a_r, KE_wattack2a_r, KE_wattack3a_r, KE_wattack4a_r,
		KE_wblock_l, KE_wblock_l_l, KE_wblock_l_r, KE_wblock_l_u,
		KE_wblock_r, KE_wblock_r_l, KE_wblock_r_r, KE_wblock_r_u,
		KE_whit_l, KE_whit_r, KE_whit_b,
		KE_wknockb_l, KE_wknockb_r, KE_wroll, KE_wflip_l,
		KE_death1, KE_magicroot, KE_magicfire, KE_magiccast, KE_magiccastroot,
		KE_swimroot, KE_swimunderwaterroot, KE_swimunderwaterforward,
		KE_swimunderwaterback, KE_swimunderwaterup, KE_swimunderwaterleft,
		KE_swimunderwaterright, KE_swimforward, KE_sitroot, KE_eat,
    KE_grab, KE_grabtrans, KE_grabbed, KE_grabbreak, KE_grabroll,
    KE_MAXANIMATIONS,
		// names other versions of this table used, for the animations above
		KE_NUM_ANIMATIONS = KE_MAXANIMATIONS, KE_ANI_IDLE_LOOP = KE_root, KE_wait_b = KE_root,
		KE_HIT_dead = KE_death1, KE_WAIT_lose = KE_death1, KE_COM_b = KE_magiccast,
		KE_attack01 = KE_magiccast, KE_attack_upChargeLoop = KE_magiccastroot, KE_ItemPickUp = KE_root,
		KE_wattack1b_r = KE_wattack1a_l, KE_wattack4d_l2 = KE_wattack4a_r,
		ATTACK1 = KE_wattack1a_r, ATTACK2 = KE_wattack2a_r, ATTACK3 = KE_wattack3a_r, ATTACK4 = KE_wattack4a_r,
		MOUNTWEAPON = KE_wsheth_r, UNSHEATHEWEAPON = KE_wsheth_l
	};

	/// <summary>
	/// Kept in the same order as KE_ANIMATIONINDEX, because findAniIdx and setAnimation treat
	/// AniNames[i] as the file for enum value i; for example KE_longjump is 11 and AniNames[11] is
	/// ljump.kaf. A new animation has to be inserted at the same position in both.
	/// </summary>
	string[] AniNames = {"root.kaf", "root2.kaf", "root3.kaf", "root4.kaf", "root5.kaf","walk.kaf","stride.kaf","jog.kaf","run.kaf","jumproot.kaf",
						"standjump.kaf", "ljump.kaf", "carry_root.kaf", 
						"carry_walk.kaf", "freefall.kaf", "freefall_b.kaf", "freefall_f.kaf", "freefall_fl.kaf", "freefall_fr.kaf", "portalwarp.kaf",
						"sit1.kaf", "sit2.kaf", "sit3.kaf", "sit4.kaf", "sit5.kaf", "sit_bench.kaf", "sit_chair.kaf", "sit_hammock.kaf",
						"sit_leafchair.kaf", "sit_sofa1.kaf", "sit_stool.kaf", "sit_stool1.kaf",
						"sit_pew.kaf",
						"hammock1.kaf", "hammockyawn.kaf","bed.kaf",
						"wsheth_l.kaf", "wroot_l.kaf", "wroot2_l.kaf", "wroot3_l.kaf", "wroot4_l.kaf", "wroot5_l.kaf",
						"wsheth_r.kaf", "wroot_r.kaf", "wroot2_r.kaf", "wroot3_r.kaf", "wroot4_r.kaf", "wroot5_r.kaf",
						"wwalk_l.kaf", "wstride_l.kaf", "wjog_l.kaf", "wrun_l.kaf", "wwalk_r.kaf", "wstride_r.kaf", "wjog_r.kaf", "wrun_r.kaf",
						"wljump_l.kaf", "wljump_r.kaf", "wstandjump_l.kaf", "wstandjump_r.kaf",
						"wattack1a_l.kaf", "wattack2a_l.kaf", "wattack3a_l.kaf", "wattack4a_l.kaf",
						"wattack1a_r.kaf", "wattack2a_r.kaf", "wattack3a_r.kaf", "wattack4a_r.kaf",
						"wblock_l.kaf", "wblock_l_l.kaf", "wblock_l_r.kaf", "wblock_l_u.kaf",
						"wblock_r.kaf", "wblock_r_l.kaf", "wblock_r_r.kaf", "wblock_r_u.kaf",
						"whit_l.kaf", "whit_r.kaf", "whit_b.kaf",
						"wknockb_l.kaf", "wknockb_r.kaf", "wroll.kaf", "wflipl.kaf",
						"death1.kaf", "magicroot.kaf","magicfire.kaf","magiccast.kaf","magiccastroot.kaf",
						"swimroot.kaf", "swimunderwaterroot.kaf", "swimunderwaterforward.kaf", "swimunderwaterback.kaf", "swimunderwaterup.kaf",
						"swimunderwaterleft.kaf", "swimunderwaterright.kaf", "swimforward.kaf",
						"sitroot.kaf", "eat.kaf",
						"grab.kaf", "grabtrans.kaf", "grabbed.kaf", "grabbreak.kaf", "grabroll.kaf"};
	#endregion

	/// <summary>
	/// One entry per kaf folder path. For each enum slot, aniIndex holds the plugin's animation
	/// index, -1 when not tried yet, or -2 when loading failed, so that a failed file is not loaded
	/// again.
	/// </summary>
	struct aniInfo_s {
		public int meshType;
		public string kafpath;
		public int [] aniIndex;
	}
	
	/// <summary>
	/// One queued mesh for the background thread. curFrame and endFrame are written by KAFThread
	/// and read by AniMesh, and lastAnimationTime lets setLastAnimationTime hold back updates until
	/// Unity time passes it.
	/// </summary>
	struct anique_s {
		internal Mesh theMesh;
		internal int meshIndex;
		internal int meshType;
		internal int curFrame;
		internal int endFrame;
		internal IntPtr vertHandle;
		internal IntPtr normHandle;
		internal float lastAnimationTime;
		internal	Mutex mut;
	}

	/// <summary>
	/// Cache entry keyed by name. Because it is a struct stored in an ArrayList, each setter copies
	/// it out, changes the copy and writes it back into the list; changing only the copy would be
	/// lost.
	/// </summary>
	struct sharedTextures_s
	{
		public string name;
		public Material [] materials;
		public Material [] weaponMats;
		public bool inProgress;
		public Vector2[] uv;
		public int subMeshCount;
		public int[][] indicies;
		public Vector2[] wuv;
		public int wsubMeshCount;
		public int[][] windicies;
	}
	
	/// <summary>
	/// Indexed by the value LoadAnimation returns; it grows by one slot per new kafpath and nothing
	/// here shrinks it.
	/// </summary>
	aniInfo_s [] AnimInfo;
	bool useDBFS = true;
	ArrayList sharedTex = new ArrayList();
	ArrayList aniQue = new ArrayList();
	bool threadStarted;
	/// <summary>
	/// Static, so it is shared by all instances; it guards aniQue and serializes the plugin calls
	/// made through the locking wrappers.
	/// </summary>
	static Mutex mut = new Mutex();
	/// <summary>
	/// Static stop flag polled by KAFThread; OnDisable sets it and startKAFThread clears it.
	/// </summary>
	static bool isQuitting = false;

	#region Texture Sharing stuff 
	
	/// <summary>
	/// Registers a name as in progress so other loaders can see, through clrIsSharedInProgress,
	/// that one is already filling it in. No check for an existing entry is made, and lookups stop
	/// at the first match, so a second entry with the same name is never reached.
	/// </summary>
	public void clrAddToShared(string inName) {
		sharedTextures_s item = new sharedTextures_s();
		item.inProgress = true;
		item.name = inName;
		sharedTex.Add(item);
	}

	/// <summary>
	/// Returns false both when the entry is finished and when no entry with that name exists.
	/// </summary>
	public bool clrIsSharedInProgress(string inName) {
		var cnt = sharedTex.Count;
		for (int x = 0; x < cnt; x++) {
			sharedTextures_s st = (sharedTextures_s)sharedTex[x];
			if (st.name.Equals(inName))	{
				return (st.inProgress);
			}
		}
		return (false);
	}

	/// <summary>
	/// Stores the materials and clears inProgress; only the first entry with the name changes, and
	/// an unknown name is ignored.
	/// </summary>
	public void clrSetShared(string inName, Material [] mats) {
		var cnt = sharedTex.Count;
		for (int x=0; x < cnt; x++) {
			sharedTextures_s st = (sharedTextures_s)sharedTex[x];
			if (st.name.Equals(inName))	{
				st.inProgress = false;
				st.materials = mats;
				sharedTex[x] = st;
				break;
			}
		}
	}

	public void clrSetSharedWeapon(string inName, Material [] mats) {
		var cnt = sharedTex.Count;
		for (int x=0; x < cnt; x++) {
			sharedTextures_s st = (sharedTextures_s)sharedTex[x];
			if (st.name.Equals(inName))	{
				st.weaponMats = mats;
				sharedTex[x] = st;
				break;
			}
		}
	}

	public void clrSetSharedWeaponInfo(string inName, int subMeshCount, Vector2[] uvs, int[][] indicies) {
		var cnt = sharedTex.Count;
		for (int x=0; x < cnt; x++) {
			sharedTextures_s st = (sharedTextures_s)sharedTex[x];
			if (st.name.Equals(inName))	{
				st.wsubMeshCount = subMeshCount;
				st.wuv = uvs;
				st.windicies = indicies;
				sharedTex[x] = st;
				break;
			}
		}
	}

	/// <summary>
	/// The out values fall back to 0 and null when the name is not found, so callers can test uvs
	/// for null.
	/// </summary>
	public void clrGetSharedWeaponInfo(string inName, out int subMeshCount, out Vector2[] uvs, out int[][] indicies) {
		var cnt = sharedTex.Count;
		for (int x=0; x < cnt; x++) {
			sharedTextures_s st = (sharedTextures_s)sharedTex[x];
			if (st.name.Equals(inName))	{
				subMeshCount = st.wsubMeshCount;
				uvs = st.wuv;
				indicies = st.windicies;
				return;
			}
		}
		subMeshCount = 0;
		uvs = null;
		indicies = null;
	}
	
	public void clrSetSharedInfo(string inName, int subMeshCount, Vector2[] uvs, int[][] indicies) {
		var cnt = sharedTex.Count;
		for (int x=0; x < cnt; x++) {
			sharedTextures_s st = (sharedTextures_s)sharedTex[x];
			if (st.name.Equals(inName))	{
				st.subMeshCount = subMeshCount;
				st.uv = uvs;
				st.indicies = indicies;
				sharedTex[x] = st;
				break;
			}
		}
	}
	
	public void clrGetSharedInfo(string inName, out int subMeshCount, out Vector2[] uvs, out int[][] indicies) {
		var cnt = sharedTex.Count;
		for (int x=0; x < cnt; x++) {
			sharedTextures_s st = (sharedTextures_s)sharedTex[x];
			if (st.name.Equals(inName))	{
				subMeshCount = st.subMeshCount;
				uvs = st.uv;
				indicies = st.indicies;
				return;
			}
		}
		subMeshCount = 0;
		uvs = null;
		indicies = null;
	}

	/// <summary>
	/// Returns the materials only when the first one has a main texture. Otherwise the entry is
	/// removed and null returned, so the caller loads its own and may register the name again; an
	/// entry still in progress, with no materials yet, is removed the same way.
	/// </summary>
	public Material [] clrGetSharedMaterials(string inName) {
		var cnt = sharedTex.Count;
		for (int x=0; x < cnt; x++) {
			sharedTextures_s st = (sharedTextures_s)sharedTex[x];
			if (st.name.Equals(inName))	{
				if (st.materials != null &&
				    st.materials[0] != null &&
				    st.materials[0].mainTexture != null)  {
					return st.materials;
				} else	{
					sharedTex.RemoveAt(x);
					break;
				}
			}
		}
		return (null);
	}

	/// <summary>
	/// Unlike clrGetSharedMaterials, this returns weaponMats as stored, possibly null, and never
	/// removes the entry.
	/// </summary>
	public Material [] clrGetSharedWeaponMaterials(string inName) {
		var cnt = sharedTex.Count;
		for (int x=0; x < cnt; x++) {
			sharedTextures_s st = (sharedTextures_s)sharedTex[x];
			if (st.name.Equals(inName))	{
				return st.weaponMats;
			}
		}
		return (null);
	}
	#endregion
	
	#region Multi-Threading Safe DLL Calls
	// The DLL is not multithreadsafe for LoadMesh. This fixes the problem.
	public int loadKMF(string kmfName)
	{
		// WaitOne can block for a whole thread pass, because KAFThread holds mut while it sweeps
		// the entire queue.
		mut.WaitOne();
		int index = LoadMesh (kmfName);
		mut.ReleaseMutex();	
		return index;
	}
	
	public int getMeshIndex(int meshType) {
		mut.WaitOne();
		int index = GetMeshIndex (meshType);
		mut.ReleaseMutex();	
		return index;
	}

	public void clearMeshIndex(int meshIndex) {
		mut.WaitOne();
		ClearMeshIndex(meshIndex);
		mut.ReleaseMutex();	
	}

	public int loadAni(string kafName) {
		mut.WaitOne ();
		int result = LoadAni (kafName);
		mut.ReleaseMutex ();	
		return result;
	}

	public float getAnimationDuration(int meshIndex)
	{
		float duration = getAniDuration(meshIndex);		
		return(duration);
	}

	public float getAnimationSpeed(int meshIndex)
	{
		float speed = getAniSpeed(meshIndex);
		
		return(speed);
	}
	
	public void setAnimationSpeed(int meshIndex, float inSpeed)
	{
		mut.WaitOne ();
		setAniSpeed(meshIndex, inSpeed);
		mut.ReleaseMutex ();
	}	

	// call animation methods passing in the mesh index returned from
	// above call.  Call setAni to set the current animation.	
	public void setAni(int meshIndex, int kafIndex, float blendStr, bool blendIt, int blendFrame)
	{
		// Takes the plugin's own animation index, as loadAni returns it, not a KE_ANIMATIONINDEX
		// value; a negative mesh or animation index makes it do nothing.
		if (meshIndex > -1 && kafIndex > -1) {
			mut.WaitOne();
			setKAFAni(meshIndex, kafIndex, blendStr, blendIt, blendFrame);
			mut.ReleaseMutex();
		}
	}
	
	// 7.  Calls updateAni and update the mesh in turn.
	// @return - True if the handle pointer need to be updated in the Swig file
	public bool AniMesh(int meshType, int meshIndex, IntPtr vertHandle, IntPtr normHandle, ref int currentFrame, ref int endFrame)
	{
		// Does not animate; it reads the frames KAFThread last computed. If meshIndex is not
		// queued it returns false and leaves both ref values unchanged.
		if (meshIndex < 0 || meshType < 0) {
			return(false);
		}
		bool updateMesh = false;
		mut.WaitOne();
		for (var x = 0; x < aniQue.Count; x++ ) {
			anique_s item;
			item = (anique_s)aniQue[x];
			if (item.meshIndex == meshIndex) {
				item.mut.WaitOne();
				aniQue[x] = item;
				// Example: the caller passes 12, the thread has reached 13, so true is returned
				// and currentFrame becomes 13.
				if (item.curFrame != currentFrame) {
					updateMesh = true;
				}
				currentFrame = item.curFrame;
				endFrame = item.endFrame;
				item.mut.ReleaseMutex();
				aniQue[x] = item;
				break;
			}
		}
		mut.ReleaseMutex();
		return(updateMesh);
	}

	// KAF optimizations was causing bad Null pointer lookups when the GPU was
	// lagging.  This allows the engine the know when animated != unity animated
	public void setLastAnimationTime(int meshIndex, float inTime) {
		// KAFThread skips an item while lastAnimationTime is not below Time.time, so setting a
		// future time pauses that mesh's updates until Unity time passes it.
		mut.WaitOne();
		for (var x = 0; x < aniQue.Count; x++ ) {
			anique_s item;
			item = (anique_s)aniQue[x];
			if (item.meshIndex == meshIndex) {
				item.mut.WaitOne();
				aniQue[x] = item;
				item.lastAnimationTime = inTime;
				item.mut.ReleaseMutex();
				// Writes the changed copy back; item is a copy of the boxed struct, so without
				// this the new time would be lost.
				aniQue[x] = item;
				break;
			}
		}
		mut.ReleaseMutex();
	}	
	
	void addToKWASQue(anique_s newAni)
	{
		mut.WaitOne();
		// Keeps at most one entry per meshIndex: doAdd is set when a matching entry already
		// exists, and the new entry is then dropped, keeping the old handles.
		if (aniQue.Count > 0) {
			// prevent adding mesh multiple times...
			bool doAdd = false;
			for (int x = 0; x < aniQue.Count; x++)
			{
				anique_s tmp = (anique_s)aniQue[x];
				if (tmp.meshIndex == newAni.meshIndex) {
					doAdd = true;
					break;
				}
			}
			if (!doAdd) {
				aniQue.Add (newAni);
			}
		}
		else {
			aniQue.Add (newAni);
		}
		mut.ReleaseMutex();
	}	
	
	/// <summary>
	/// Removes only the first match, which is enough because addToKWASQue keeps meshIndex unique.
	/// </summary>
	void removeFromKWASQue(int meshIndex) {
		mut.WaitOne();
		if (aniQue.Count > 0) {
			for (int x = 0; x < aniQue.Count; x++)
			{
				anique_s tmp = (anique_s)aniQue[x];
				if (tmp.meshIndex == meshIndex) {
					aniQue.RemoveAt(x);
					break;
				}
			}	
		}
		mut.ReleaseMutex();
	}
	
	/// <summary>
	/// Each entry gets its own Mutex. The mesh and handles should stay valid while queued, because
	/// the thread passes the handles to updateAni on every pass and drops the entry once the mesh
	/// is null or a handle is zero.
	/// </summary>
	public void addToKAFQue(Mesh theMesh, int meshIndex, int meshType, IntPtr vertHandle, IntPtr normHandle)
	{
		anique_s tmp = new anique_s();
		tmp.meshIndex = meshIndex;
		tmp.meshType = meshType;
		tmp.vertHandle = vertHandle;
		tmp.normHandle = normHandle;
		tmp.theMesh = theMesh;
		tmp.mut = new Mutex();
		addToKWASQue(tmp);
	}	
	
	/// <summary>
	/// Runs until isQuitting is set. Each pass sleeps 10 ms, holds mut for the whole sweep, and
	/// gives updateAni the time in milliseconds, for example Time.time 3.25 becomes 3250.
	/// </summary>
	void KAFThread( System.Object inArg)
	{
		int [] endFrame = new int [1];
		int [] curFrame = new int [1];
		// The two one-int buffers are pinned once for the thread's lifetime and reused for every
		// item, so the frames are copied into the item right after each call, before the next item
		// overwrites them.
		GCHandle gchFrame = GCHandle.Alloc(curFrame, GCHandleType.Pinned);
		GCHandle gchEnd = GCHandle.Alloc(endFrame, GCHandleType.Pinned);
		while (!isQuitting) {
			Thread.Sleep(10);
			if (mut == null) {
				break;
			}
			mut.WaitOne ();
			// Checked again after the wait, since OnDisable may set isQuitting while this thread
			// waits for mut.
			if (isQuitting) {
				mut.ReleaseMutex ();
				break;
			}
			float time = Time.time;
			float lookup = time * 1000;
			for (int i = 0; i < aniQue.Count; i++) {
				if (isQuitting) {
					break;
				}
				anique_s item;
				item = (anique_s)aniQue[i];
				// Entries with a missing mesh, a zero handle or a negative index are dropped; i--
				// stops the entry that shifts into slot i from being skipped.
				if (item.theMesh == null || item.vertHandle == IntPtr.Zero || item.normHandle == IntPtr.Zero 
					|| item.meshIndex < 0 || item.meshType < 0)
				{
					aniQue.RemoveAt (i);
					i--;
					continue;
				}
				if (item.lastAnimationTime < time) {
					item.mut.WaitOne();
					aniQue[i] = item;
					updateAni(item.meshType, item.meshIndex, lookup, gchFrame.AddrOfPinnedObject(), gchEnd.AddrOfPinnedObject(),  item.vertHandle, item.normHandle);
					item.curFrame = curFrame[0];
					item.endFrame = endFrame[0];
					item.mut.ReleaseMutex();
					aniQue[i] = item;
				}	
			}
			mut.ReleaseMutex();		
		}
		// The buffers are unpinned only after the loop ends, when updateAni can no longer be
		// called with them.
		gchFrame.Free();
		gchEnd.Free();
		
	}
	
	void startKAFThread()
	{
		// isQuitting is static and may still be true from an earlier OnDisable, so it is reset
		// before the thread starts; threadStarted keeps this instance to a single thread.
		if (!threadStarted) {
			isQuitting = false;
			Thread t = new Thread(new ParameterizedThreadStart(KAFThread));
			t.Start (aniQue);
			threadStarted = true;
		}
	}
	
	public void removeFromKAFQue(int meshIndex)
	{
		removeFromKWASQue(meshIndex);
	}

	// inTime is added as an offset to the current Unity time.
	public bool ForceAniMesh(int meshType, int meshIndex, IntPtr vertHandle, IntPtr normHandle, ref int currentFrame, ref int endFrame, float inTime) 
	{
		// Animates at once under mut instead of waiting for the thread, using its own pinned
		// buffers. Example: Time.time 2.5 and inTime 0.1 give 2600 ms; true comes back only when
		// updateAni returns above zero.
		mut.WaitOne();
		int[] end = new int[1];
		int[] cur = new int[1];
		bool needToUpdate = false;
		GCHandle gchCur = GCHandle.Alloc(cur, GCHandleType.Pinned);
		GCHandle gchEnd = GCHandle.Alloc(end, GCHandleType.Pinned);
		float curTime = Time.time * 1000;
		curTime += (inTime * 1000);
		if (updateAni(meshType, meshIndex, curTime, gchCur.AddrOfPinnedObject(), gchEnd.AddrOfPinnedObject(),  vertHandle, normHandle) > 0) {
			needToUpdate = true;
		}
		gchCur.Free ();
		gchEnd.Free ();
		currentFrame = cur[0];
		endFrame = end[0];
		mut.ReleaseMutex ();	
		return(needToUpdate);
	}

	// call animation methods passing in the mesh index returned from
	// above call.  Call setAni to set the current animation.	
	public void setAnimation(int meshIndex, int kafIndex, KE_ANIMATIONINDEX aniIndex, float blendStr, bool blendIt, int blendFrame)
	{
		// kafIndex is the AnimInfo slot returned by LoadAnimation. An enum slot still at -1 is
		// loaded on first use, with the extension stripped so walk.kaf becomes walk; a slot at -2
		// is not retried and nothing is played.
		if (kafIndex < 0 || kafIndex > AnimInfo.Length-1) {
			return;
		}
		if (AnimInfo[kafIndex].aniIndex[(int)aniIndex] == -1) {
			string[] names = AniNames[(int)aniIndex].Split(new char[] {'.'});
			LoadAnimation(AnimInfo[kafIndex].meshType, AnimInfo[kafIndex].kafpath, names[0]);		
		}
		if ((int)aniIndex < (int)KE_ANIMATIONINDEX.KE_MAXANIMATIONS 
			&& AnimInfo[kafIndex].aniIndex[(int)aniIndex] != -1) {
			mut.WaitOne();
			setKAFAni(meshIndex, AnimInfo[kafIndex].aniIndex[(int)aniIndex], blendStr, blendIt, blendFrame);
			mut.ReleaseMutex();
		}
	}

	public bool hasAnimation(int kafIndex, KE_ANIMATIONINDEX aniIndex) 
	{
		// Loads on demand just like setAnimation, so the first query may read the file; true only
		// when a plugin index is stored, so a failed load (-2) reports false. Callers must pass a
		// valid AnimInfo slot.
		if (AnimInfo[kafIndex].aniIndex[(int)aniIndex] == -1) {
			string[] names = AniNames[(int)aniIndex].Split(new char[] {'.'});
			LoadAnimation(AnimInfo[kafIndex].meshType, AnimInfo[kafIndex].kafpath, names[0]);		
		}
		if (AnimInfo[kafIndex].aniIndex[(int)aniIndex] > -1)  {
			return(true);
		}
		return(false);
	}
	
	public void playAnimationForward(int meshIndex, bool playForward) 
	{
		mut.WaitOne();
		setKAFForward(meshIndex, playForward);	
		mut.ReleaseMutex();
	}

	public void setFrame(int meshIndex, int frame) 
	{
		mut.WaitOne();
		setKAFFrame(meshIndex, frame);	
		mut.ReleaseMutex();
	}
	
	public float getTriggerTime(int meshIndex, int triggerNum) 
	{
		return (getTriggerFrameTime(meshIndex, triggerNum));
	}

	public int getTriggerKeyFrame(int meshIndex, int triggerNum) 
	{
		return (getTriggerFrame(meshIndex, triggerNum));
	}

	public int getTriggerCount(int meshIndex)
	{
		return (getTriggerAniCount(meshIndex));
	}
	
	void Awake () {
		// Opens the plugin's data file before Start starts the thread, choosing the demo file when
		// the _PlayerSelect object's IxleniaSelect component reports demo mode, and the full file
		// otherwise, including when that object is absent.
		if (useDBFS) {
			IxleniaSelect ks = null;
			if ((GameObject.Find("_PlayerSelect")))
			{
				ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
			}
			if (ks && ks.isDemoMode) {
				openDBFS("stuff_demo.kdf");
			}
			else
			{
				openDBFS("stuff.kdf");
			}
		}
	}
	
	void Start()
	{
		startKAFThread();
	}
	
	void OnDisable()
	{	
		// isQuitting is set before waiting for mut so the thread stops after its current pass; the
		// queue is cleared and clearKAF called while the lock is held.
		isQuitting = true;
		mut.WaitOne();
		aniQue.Clear();
		clearKAF();
		mut.ReleaseMutex();
	}

	void OnApplicationQuit()
	{
		// The data file opened in Awake is closed only at application quit, not when the component
		// is disabled.
		if (useDBFS) {
			closeDBFS();
		}
	}
	
	int findAniIdx(string inName)
	{
		// The position in AniNames doubles as the KE_ANIMATIONINDEX value; the match is exact and
		// includes the .kaf extension, and -1 means no match.
		for (int i = 0; i < (int)KE_ANIMATIONINDEX.KE_MAXANIMATIONS && i < AniNames.Length; i++) {
			if (AniNames[i].Equals(inName)) {
				return (i);
			}
		}
		return(-1);
	}
	

	// kafpath is the location of the kaf file, aniName is the name of the kaf file (no extension).
	// meshType is used to set nodeIndex's correctly.
	public int LoadAnimation(int meshType, string kafpath, string aniName)
	{
		// Returns the AnimInfo slot for kafpath, not the plugin animation index, or -1 when the
		// name is unknown or a load of it failed earlier.
		int AnimInfoIdx = -1;
		int aniIdx = findAniIdx (aniName+".kaf");
		if (aniIdx == -1)
		{
			Debug.LogWarning ("Can not find index for ["+aniName+"]");
			return (-1);
		}
		
		if (AnimInfo != null) {
			for (int x=0; x< AnimInfo.Length; x++) {
				if (AnimInfo[x].kafpath.Equals(kafpath)) {
					AnimInfoIdx = x;
					break;
				}
			}
		}
		// Example: the first call with kafpath a/ and walk finds aniIdx 5, creates a one-slot
		// AnimInfo, fills slot 0's table with -1, loads a/walk.kaf and returns 0; a repeat call
		// returns 0 without loading again.
		if (AnimInfoIdx == -1) {
			if (AnimInfo == null) {
				AnimInfo = new aniInfo_s[1];
			}
			else {
				// Grows by one and copies the old entries, so the new path always takes the last
				// slot.
				aniInfo_s [] tmp = new aniInfo_s[AnimInfo.Length+1];
				for (int x=0; x< AnimInfo.Length; x++) {
					tmp[x] = AnimInfo[x];
				}
				AnimInfo = tmp;
			}
		}
		if (AnimInfoIdx > -1) {
			if (AnimInfo[AnimInfoIdx].aniIndex[aniIdx] > -1) {
				return(AnimInfoIdx);
			}
		}
		else {
			AnimInfoIdx = AnimInfo.Length-1;
			AnimInfo[AnimInfoIdx].meshType = meshType;
			AnimInfo[AnimInfoIdx].kafpath = kafpath;
			AnimInfo[AnimInfoIdx].aniIndex = new int[(int)KE_ANIMATIONINDEX.KE_MAXANIMATIONS];
			for (int i = 0; i < (int)KE_ANIMATIONINDEX.KE_MAXANIMATIONS; i++) {
				AnimInfo[AnimInfoIdx].aniIndex[i] = -1;
			}
		}

		// -2 marks a failed load, and returning -1 keeps the file from being read again.
		if (AnimInfo[AnimInfoIdx].aniIndex[aniIdx] == -2) {
			return(-1);
		}
		// kafpath is joined with no separator, so it must already end with one.
		string animationPath = kafpath+aniName+".kaf";
		AnimInfo[AnimInfoIdx].aniIndex[aniIdx] = loadAni(animationPath);
		if (AnimInfo[AnimInfoIdx].aniIndex[aniIdx] == -1) { 
			AnimInfo[AnimInfoIdx].aniIndex[aniIdx] = -2;
		}
		return (AnimInfoIdx);
	}

	public int getNodeIdx(int meshType, string nodeName) {
		return(getNodeIDX(meshType, nodeName));
	}
	
	public void setDorberaNodeInfo(int meshIndex, int nodeIdx, Quaternion [] rot) {
		// The array is pinned only for the call so the plugin can read it in place; a negative
		// node index returns before any plugin call.
		if (nodeIdx < 0) {
			return;
		}
		mut.WaitOne();
		GCHandle rotHandle  = GCHandle.Alloc(rot, GCHandleType.Pinned);
		setNodeInfo (meshIndex, nodeIdx, rotHandle.AddrOfPinnedObject());
		rotHandle.Free ();
		mut.ReleaseMutex();
	}

	public void setDorberaNodeInfoScale(int meshIndex, int nodeIdx, Vector3 [] scale) {
		if (nodeIdx < 0) {
			return;
		}
		mut.WaitOne();
		GCHandle scaleHandle  = GCHandle.Alloc(scale, GCHandleType.Pinned);
		setNodeInfoScale (meshIndex, nodeIdx, scaleHandle.AddrOfPinnedObject());
		scaleHandle.Free ();
		mut.ReleaseMutex();
	}

	public void setDorberaNodeBasePos(int meshIndex, Vector3 [] pos) {
		mut.WaitOne();
		GCHandle posHandle  = GCHandle.Alloc(pos, GCHandleType.Pinned);
		KWASEngine.setNodeBasePos (meshIndex, posHandle.AddrOfPinnedObject());
		posHandle.Free ();
		mut.ReleaseMutex();
	}	

	public Vector3 getDorberaNodeBasePos(int meshIndex) {
		// A one-element array serves as a pinned out buffer for a single Vector3.
		Vector3 [] pos = new Vector3[1];
		GCHandle posHandle  = GCHandle.Alloc(pos, GCHandleType.Pinned);
		getNodeBasePos (meshIndex, posHandle.AddrOfPinnedObject());
		posHandle.Free ();
		return pos[0];
	}		
	
	public void getDorberaNodeInfo(int meshIndex, int nodeIdx, Vector3 [] pos, Quaternion [] rot) {
		if (nodeIdx < 0) {
			return;
		}
		// pos and rot are filled in place by the plugin through the pinned arrays, then unpinned.
		GCHandle posHandle  = GCHandle.Alloc(pos, GCHandleType.Pinned);
		GCHandle rotHandle  = GCHandle.Alloc(rot, GCHandleType.Pinned);
		getNodeInfo (meshIndex, nodeIdx, posHandle.AddrOfPinnedObject(), rotHandle.AddrOfPinnedObject());
		posHandle.Free ();
		rotHandle.Free ();
	}

	public void setCurrentNode(int meshType, int meshIndex, int nodeNum, Vector3 [] pos, Quaternion [] rot) {
		GCHandle posHandle  = GCHandle.Alloc(pos, GCHandleType.Pinned);
		GCHandle rotHandle  = GCHandle.Alloc(rot, GCHandleType.Pinned);
		setCurrentNodes (meshType, meshIndex, nodeNum, posHandle.AddrOfPinnedObject(), rotHandle.AddrOfPinnedObject());
		posHandle.Free ();
		rotHandle.Free ();
	}

	public void setRagDollNode(int meshType, int meshIndex, int nodeNum, Vector3 [] pos, Quaternion [] rot) {
		GCHandle posHandle  = GCHandle.Alloc(pos, GCHandleType.Pinned);
		GCHandle rotHandle  = GCHandle.Alloc(rot, GCHandleType.Pinned);
		setRagDollNodes (meshType, meshIndex, nodeNum, posHandle.AddrOfPinnedObject(), rotHandle.AddrOfPinnedObject());
		posHandle.Free ();
		rotHandle.Free ();
	}

	public void updateRagDoll(int meshType, int meshIndex, IntPtr vertHandle, IntPtr normHandle) {
		// Passes the same vertex and normal handles that updateAni takes, for the ragdoll stage of
		// a death instead of the keyframe animation.
		updateRagDollNodes(meshType, meshIndex, vertHandle, normHandle);
	}
	#endregion
}
