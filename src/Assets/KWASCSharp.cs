/*
 * Loads a skinned mesh and a keyframe animation from two binary files, then deforms the mesh every
 * physics step. buildMesh parses the mesh file into dorberaBones and creates one child GameObject
 * per skeleton node. LoadAnimation must run after it, because each animation track is matched to a
 * node by looking its name up in dorberaBones. FixedUpdate then picks a frame from elapsed time,
 * KAnimUpdateBones poses the nodes and builds their matrices, and updateAni blends the bind-pose
 * vertices and normals of the first mesh into the MeshFilter's mesh.
 */
using UnityEngine;
using System;
using System.IO;

public class KWASCSharp : MonoBehaviour{

	/// <summary>
	/// One bone's influence on one vertex: boneIndex selects entries in boneNodeIndexs and
	/// initBoneTrans, and vertexIndex selects entries in verts and norms.
	/// </summary>
	private struct DorberaWeightMap {
		internal int boneIndex;
		internal int vertexIndex;
		internal float weights;
	}


	private enum KMF_MeshTypes {
		StandardMeshType,
		SkinMeshType,
		DecalMeshType,
		SortedMeshType,
		NullMeshType,
		Texture2CoordMeshType
	}

	/// <summary>
	/// A run of numElements entries in the index array, beginning at start, that all use material
	/// matIndex.
	/// </summary>
	private struct DorberaMeshPrimitive {
		internal short start;
		internal short numElements;
		internal int matIndex;
	}

	private struct DorberaMeshData {
		internal int numPrim;
		internal int numVerts;
		internal int numInd;
		internal int numBoneNodesIdx;
		internal int numWeight;
		internal int numInitBoneTrans;
		internal DorberaMeshPrimitive[] prims;
		internal Vector3 [] verts;
		internal Vector3 [] norms; 
		internal Vector2 [] tverts; 
		internal int [] indices;
		internal Vector2[] tverts2;
		internal uint[] vertColour;
		internal Vector3[] tangent;
		internal Vector3[] binormal;
		internal Matrix4x4[] initBoneTrans;
		internal int[] boneNodeIndexs;
		internal DorberaWeightMap[] weightMaps;
	}

	/// <summary>
	/// A skeleton node; a negative parentIndex marks a root, and bone is the Transform created for
	/// it at load time.
	/// </summary>
	private struct DorberaNode {
		internal int nameIndex;
		internal int parentIndex;
		internal Quaternion  curRot;
		internal Vector3  curTrans;
		internal Matrix4x4 nodeTrans;
		internal Transform bone;
	}

	private enum KMF_MatFlags {
		KE_NoEnv,
		KE_Translucent,
		KE_Shiny,
		KE_SelfIlluminating
	};
	
	/// <summary>
	/// subMeshIndices holds the mesh indices of every primitive using this material, in primitive
	/// order.
	/// </summary>
	private struct DorberaMaterial {
		internal string matName;
		internal uint matFlags;
		internal int[] subMeshIndices;
	}

	private struct DorberaMesh {
		internal int version;
		internal int meshType;
		internal int numNames;
		internal int numNodes;
		internal int numMeshs;
		internal uint numMaterial;
		internal DorberaNode[] nodes;
		internal DorberaMaterial[] mats;
		internal string[] names;
		internal DorberaMeshData []meshDatas;
	}

	bool isAnimated = false;
	DorberaMesh dorberaBones;
	private struct Quat16 {
		internal short X;
		internal short Y;
		internal short Z;
		internal short W;		
	}
	
	private struct TeellaNodeAffector {
		internal bool transNode;
		internal bool rotNode;
		internal bool scaleNode;
	}
	
	/// <summary>
	/// baseRot, baseTran and baseScale are offsets into the key arrays; BeginFrameTime of 0 means
	/// playback has not started yet.
	/// </summary>
	private struct TeellaSeq {
		internal uint   flags;
		internal string  name;
		internal int numKeyFrames;
		internal float  duration;
		internal int    baseRot;
		internal int    baseTran;
		internal int    baseScale;
		internal long BeginFrameTime;
		internal int frame;
		internal float FramesPerSecond;
		internal int lenInTime;
	}

	/// <summary>
	/// nodeMap[i] is the skeleton node driven by track i, and nodeAff[i] says which key kinds that
	/// track has.
	/// </summary>
	private struct TeellaAnim {
		internal int version;
		internal uint numSeqs;
		internal uint numNodeMaps;
		internal uint numNodeRots;
		internal uint numNodeTrans;
		internal uint numNodeUniformScales;
		internal uint numNodeAlignedScales;
		internal uint numNodeArbitraryScales;
		
		
		internal string []nodeName;
		internal int []nodeMap;
		
		internal Quaternion  []nodeRots;
		internal Vector3  []nodeTrans;
		internal float []nodeUniformScales;
		internal Vector3 []nodeAlignedScales;
		
		internal Quat16 []nodeArbitraryScalesRots;
		internal Vector3 []nodeArbitraryScaleTrans;
		
		internal TeellaSeq seq;
		internal TeellaNodeAffector []nodeAff;
	}

	/// <summary>
	/// Holds a single slot, so each successful LoadAnimation replaces the stored animation.
	/// </summary>
	TeellaAnim []teellaAnim = null;
	
	private enum KAF_Flags {
		KE_NoEnv,
		KE_Translucent,
		KE_Shiny,
		KE_SelfIlluminating,
		KE_CyclicAnimation,
		/// <summary>
		/// Explicit value 128, so KE_oneBlend that follows is 129.
		/// </summary>
		KE_lightMap    = 128,
		KE_oneBlend
	};
	
	/// <summary>
	/// Reads one mesh block in file order: counts, primitives, vertices, indices, then skin data
	/// for skinned meshes only. km is a struct copy, but its arrays are shared, so writes land in
	/// the caller's mesh.
	/// </summary>
	void readMeshData(BinaryReader r, DorberaMesh km, int idx) {
		
	    km.meshDatas[idx].numPrim = r.ReadInt32();
	    km.meshDatas[idx].numVerts = r.ReadInt32();
	    km.meshDatas[idx].numInd = r.ReadInt32();
	    km.meshDatas[idx].numBoneNodesIdx = r.ReadInt32();
	    km.meshDatas[idx].numWeight = r.ReadInt32();
	    km.meshDatas[idx].numInitBoneTrans = r.ReadInt32();
		
		// First pass: total index count per material, so each material's array can be sized
		// exactly.
		int []subIndices = new int[km.numMaterial];
		for (int i = 0; i < km.numMaterial; i++) 
			subIndices[i] = 0;
		
		km.meshDatas[idx].prims = new DorberaMeshPrimitive[km.meshDatas[idx].numPrim];
	    for (int i = 0; i < km.meshDatas[idx].numPrim; i++)
		{
	        km.meshDatas[idx].prims[i].start = r.ReadInt16();
	        km.meshDatas[idx].prims[i].numElements = r.ReadInt16();
	        km.meshDatas[idx].prims[i].matIndex = r.ReadInt32();
	
	        // matIndex must be below numMaterial, or this index is out of range.
	        subIndices[km.meshDatas[idx].prims[i].matIndex] += km.meshDatas[idx].prims[i].numElements;
		}
		
		km.meshDatas[idx].verts = new Vector3[km.meshDatas[idx].numVerts];
		km.meshDatas[idx].norms = new Vector3[km.meshDatas[idx].numVerts];
		km.meshDatas[idx].tverts = new Vector2[km.meshDatas[idx].numVerts];
		// Tangent and binormal arrays are only allocated here; no values for them are read from
		// the stream.
		if (km.meshType == (int)KMF_MeshTypes.SkinMeshType) {
			km.meshDatas[idx].tangent = new Vector3[km.meshDatas[idx].numVerts];
			km.meshDatas[idx].binormal = new Vector3[km.meshDatas[idx].numVerts];
		}
		
		else if (km.meshType == (int)KMF_MeshTypes.Texture2CoordMeshType) {
			km.meshDatas[idx].tverts2 = new Vector2[km.meshDatas[idx].numVerts];
			km.meshDatas[idx].vertColour = new uint[km.meshDatas[idx].numVerts];
		}
		// Each record is 8 floats, plus two floats and a uint for two-texture-coordinate meshes.
		// The second and third floats are stored into z then y, swapping the file's axes.
		for (int i = 0; i < km.meshDatas[idx].numVerts; i++) {
			km.meshDatas[idx].verts[i].x = r.ReadSingle(); 
			km.meshDatas[idx].verts[i].z = r.ReadSingle(); 
			km.meshDatas[idx].verts[i].y = r.ReadSingle();
			
			km.meshDatas[idx].norms[i].x = r.ReadSingle(); 
			km.meshDatas[idx].norms[i].z = r.ReadSingle(); 
			km.meshDatas[idx].norms[i].y = r.ReadSingle();
			
			km.meshDatas[idx].tverts[i].x = r.ReadSingle(); 
			km.meshDatas[idx].tverts[i].y = r.ReadSingle();
			
			
			if (km.meshType == (int)KMF_MeshTypes.Texture2CoordMeshType) {
	        	km.meshDatas[idx].tverts2[i].x = r.ReadSingle();
	        	km.meshDatas[idx].tverts2[i].y = r.ReadSingle();
	        	km.meshDatas[idx].vertColour[i] = r.ReadUInt32();
			}
	    }
		
		km.meshDatas[idx].indices = new int[km.meshDatas[idx].numInd];
	    for (int i = 0; i < km.meshDatas[idx].numInd; i++)
		{
			// Indices are stored as 16-bit unsigned values, so one mesh can address at most 65536
			// vertices.
			km.meshDatas[idx].indices[i] = r.ReadUInt16();
	    }
		
		// Per-material write cursor for the second pass.
		int []current = new int[km.numMaterial];
		for (int i = 0; i < km.numMaterial; i++)
		{
			// Rebuilt for every mesh read, so only the last mesh's primitives remain in the
			// materials.
			km.mats[i].subMeshIndices = new int[subIndices[i]];
			current[i] = 0;
		}
		
	    // Second pass copies each primitive's indices into its material's array. For example,
	    // primitives (start 0, 3 elements, mat 0) and (start 3, 6 elements, mat 1) give material 0
	    // indices[0..2] and material 1 indices[3..8].
	    for (int i = 0; i < km.meshDatas[idx].numPrim; i++)
		{
	        for (int j = 0; j < km.meshDatas[idx].prims[i].numElements; j++)
			{
				int index = km.meshDatas[idx].prims[i].start + j;
				int matId = km.meshDatas[idx].prims[i].matIndex;
				km.mats[matId].subMeshIndices[current[matId]++] = km.meshDatas[idx].indices[index];
			}
		}
		
		if (km.meshType == (int)KMF_MeshTypes.SkinMeshType) {
			km.meshDatas[idx].initBoneTrans = new Matrix4x4[km.meshDatas[idx].numInitBoneTrans];
			for (int i = 0; i < km.meshDatas[idx].numInitBoneTrans; i++) {
				for (int j = 0; j < 16; j++) {
					// Unity's single-index setter is column-major, so the sixteen floats fill the
					// matrix column by column.
					km.meshDatas[idx].initBoneTrans[i][j] = r.ReadSingle();
				}
			}
			
			km.meshDatas[idx].boneNodeIndexs = new int[km.meshDatas[idx].numBoneNodesIdx];
			for (int i = 0; i < km.meshDatas[idx].numBoneNodesIdx; i++) {
				km.meshDatas[idx].boneNodeIndexs[i] = r.ReadInt32();
			}
			
			km.meshDatas[idx].weightMaps = new DorberaWeightMap[km.meshDatas[idx].numWeight];
			for (int i = 0; i < km.meshDatas[idx].numWeight; i++) {
				km.meshDatas[idx].weightMaps[i].boneIndex = r.ReadInt32();
				km.meshDatas[idx].weightMaps[i].vertexIndex = r.ReadInt32();
	    		km.meshDatas[idx].weightMaps[i].weights = r.ReadSingle();
			}
		}
	}
	
	
	
	/// <summary>
	/// Header order is version, mesh type, material, name, node and mesh counts, then the nodes,
	/// materials, names and mesh blocks. After parsing it builds the GameObject hierarchy under
	/// this component.
	/// </summary>
	DorberaMesh loadDorberaMesh(BinaryReader r)
	{
		DorberaMesh km = new DorberaMesh();

	    km.version = r.ReadInt32();
	    km.meshType = r.ReadInt32();
	    km.numMaterial = r.ReadUInt32();
	    km.numNames = r.ReadInt32();
	    km.numNodes = r.ReadInt32();
	    km.numMeshs = r.ReadInt32();

		
		if(km.numMeshs>1) {
			Debug.LogError("!!!!!!!!!!!! numMeshs [" + km.numMeshs+"] !!!!!!!!!!!!" );
		}

	    km.nodes = new DorberaNode[km.numNodes];
	    for (int i = 0; i < km.numNodes; i++)
		{

	        km.nodes[i].nameIndex = r.ReadInt32();
	        km.nodes[i].parentIndex = r.ReadInt32();
	
	        km.nodes[i].curRot.x = r.ReadSingle();
	        km.nodes[i].curRot.y = r.ReadSingle();
	        km.nodes[i].curRot.z = r.ReadSingle();
	        km.nodes[i].curRot.w = r.ReadSingle();
	        // Squared length of the stored quaternion.
	        float length = km.nodes[i].curRot.x * km.nodes[i].curRot.x +
	        	km.nodes[i].curRot.y * km.nodes[i].curRot.y +
	        		km.nodes[i].curRot.z * km.nodes[i].curRot.z +
	        			km.nodes[i].curRot.w * km.nodes[i].curRot.w;
	
	        // Exact float comparison, so any stored quaternion not exactly unit length is
	        // rescaled. For example, (0,0,0,2) gives 4, scale 1/2, result (0,0,0,1).
	        if (length != 1.0f) {
				length = 1.0f/(float)System.Math.Sqrt(length);
				km.nodes[i].curRot.x *= length;
	            km.nodes[i].curRot.y *= length;
	            km.nodes[i].curRot.z *= length;
	            km.nodes[i].curRot.w *= length;
	        }
	
	        km.nodes[i].curTrans.x = r.ReadSingle();
	        km.nodes[i].curTrans.y = r.ReadSingle();
	        km.nodes[i].curTrans.z = r.ReadSingle();
	    }

	    km.mats = new DorberaMaterial[km.numMaterial];
	    for (int i = 0; i < km.numMaterial; i++) 
		{
	        // Each string is an Int32 character count followed by that many characters, decoded
	        // with the reader's default encoding.
	        int stringLength = r.ReadInt32();
	        km.mats[i].matName = new string(r.ReadChars(stringLength));
	        km.mats[i].matFlags = r.ReadUInt32();
	    }

	    km.names = new string[km.numNames];
	    for (int i = 0; i < km.numNames; i++) 
		{
	        int stringLength = r.ReadInt32();
	        km.names[i] = new string(r.ReadChars(stringLength));
	    }
		
		km.meshDatas = new DorberaMeshData[km.numMeshs];
		for (int i = 0; i < km.numMeshs; i++) {
			readMeshData(r, km, i);
		}
		
		// A parent must come earlier in the node list than its child, because the parent's bone
		// must already exist when the child is attached.
		for (int i = 0; i < km.numNodes; i++) {
			km.nodes[i].bone = new GameObject(km.names[km.nodes[i].nameIndex]).transform;
			if (km.nodes[i].parentIndex < 0) {
				km.nodes[i].bone.parent = gameObject.transform;
			} else {
				km.nodes[i].bone.parent = km.nodes[km.nodes[i].parentIndex].bone;
			}
			km.nodes[i].bone.localRotation = km.nodes[i].curRot;
			km.nodes[i].bone.localPosition = km.nodes[i].curTrans;
		}
		return km;
	}
	
	
	/// <summary>
	/// Returns false without touching dorberaBones if the file does not exist. On success the
	/// parsed mesh becomes the shared skeleton used by lookups and animation.
	/// </summary>
	bool buildMesh( String kmfFileName ) {
		bool res = false;
		if( File.Exists(kmfFileName))
		{
			FileStream fs = new FileStream(kmfFileName, FileMode.Open, FileAccess.Read);
			BinaryReader br = new BinaryReader(fs);
			DorberaMesh km = loadDorberaMesh(br);
			if(km.meshDatas != null){
				Debug.Log("Ixlenia mesh loaded: "+km.version);
				dorberaBones = km;
				res = true;
			}
			br.Close();
			fs.Close();
		}
		return res;
	}

	/// <summary>
	/// Linear search returning the first name that matches exactly, or -1.
	/// </summary>
	int getNameIndex(string name) {
		for(int i=0; i < dorberaBones.names.Length; i++) {
			if(dorberaBones.names[i].Equals(name)) { return i; }
		}
		return -1;
	}
	
	/// <summary>
	/// Returns the first node using that name index; -1 from getNameIndex normally falls through to
	/// -1 here.
	/// </summary>
	int getNodeIndex(int nameIndex) {
		for(int i=0; i < dorberaBones.nodes.Length; i++) {
			if(dorberaBones.nodes[i].nameIndex == nameIndex) { return i; }
		}
		return -1;
	}
	
	
	/// <summary>
	/// Reads an animation file whose tracks must all name nodes of the loaded mesh. If a name is
	/// missing, it stops reading, closes the file and returns false, storing nothing. On success it
	/// stores the animation in the single slot and enables FixedUpdate playback.
	/// </summary>
	public bool LoadAnimation(String filename) {
		if (File.Exists(filename)) {
			FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
			BinaryReader br = new BinaryReader(fs);
			bool ok = true;
			int len = 0;
			TeellaAnim ani = new TeellaAnim();
			if (teellaAnim == null) {
				teellaAnim = new TeellaAnim[1];
			}
			ani.version = br.ReadInt32();
			ani.numSeqs = br.ReadUInt32();
			ani.numNodeMaps = br.ReadUInt32();
			ani.numNodeRots = br.ReadUInt32();
			ani.numNodeTrans = br.ReadUInt32();
			
			ani.numNodeUniformScales = br.ReadUInt32();
			ani.numNodeAlignedScales = br.ReadUInt32();
			ani.numNodeArbitraryScales = br.ReadUInt32();
			
			ani.nodeMap = new int[ani.numNodeMaps];
			ani.nodeName = new string[ani.numNodeMaps];
			
			for (int i = 0; i < ani.numNodeMaps; i++) {
				
				len = br.ReadInt32();
				
				string aname = new string(br.ReadChars(len));
				
				int nameIndex = getNameIndex(aname);
				int nodeIndex = getNodeIndex(nameIndex);
				
				if( nodeIndex < 0) {
					ok = false;
					break;
				} else {
					ani.nodeMap[i] = nodeIndex;
					ani.nodeName[i] = aname;
				}
			}
			
			if (!ok) {
				br.Close();
				fs.Close();
				return ok;
			}
			
			if (ani.numNodeRots > 0) {
				// Rotations are stored as four signed 16-bit values scaled by 32767, so 16384
				// decodes to about 0.5 before renormalising.
				float r = 32767.0f;

				ani.nodeRots = new Quaternion[ani.numNodeRots];
				for (int i = 0; i < ani.numNodeRots; i++) {
					
					//in-place quaternion decompression.
					Quat16 q16;
					q16.X = br.ReadInt16();
					q16.Y = br.ReadInt16(); 
					q16.Z = br.ReadInt16();
					q16.W = br.ReadInt16();
					
					Quaternion q;
					q.x = (float)q16.X / r;
					q.y = (float)q16.Y / r;
					q.z = (float)q16.Z / r;
					q.w = (float)q16.W / r;
					
					
					//make sure are normalized
					float length = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
					
					if (length != 1.0f) {
						length = 1.0f/(float)System.Math.Sqrt(length);
						
						q.x *= length;
						q.y *= length;
						q.z *= length;
						q.w *= length;
					}
					ani.nodeRots[i] = q;
				}
			}
			
			if (ani.numNodeTrans > 0) 
			{
				ani.nodeTrans = new Vector3[ani.numNodeTrans];
				for (int i = 0; i < ani.numNodeTrans; i++) {
					
					Vector3 v;
					v.x = br.ReadSingle();
					v.y = br.ReadSingle();
					v.z = br.ReadSingle();
					
					ani.nodeTrans[i] = v;
				}
			}
			
			if (ani.numNodeUniformScales > 0) {
				ani.nodeUniformScales = new float[ani.numNodeUniformScales];
				for (int i = 0; i < ani.numNodeUniformScales; i++) {
					float x =br.ReadSingle();
					ani.nodeUniformScales[i] = x;
				}
			}
			
			if (ani.numNodeAlignedScales > 0) {
				ani.nodeAlignedScales = new Vector3[ani.numNodeAlignedScales];
				for (int i = 0; i < ani.numNodeAlignedScales; i++) {
					
					Vector3 v;					
					v.x = br.ReadSingle();
					v.y = br.ReadSingle();
			 		v.z = br.ReadSingle();
					
					ani.nodeAlignedScales[i] = v;
				}
			}
			
			if (ani.numNodeArbitraryScales > 0) {
				ani.nodeArbitraryScalesRots = new Quat16[ani.numNodeArbitraryScales];				
				for (int i = 0; i < ani.numNodeArbitraryScales; i++) {
					Quat16 q;
					
					q.X = br.ReadInt16();
					q.Y = br.ReadInt16();
					q.Z = br.ReadInt16();
					q.W = br.ReadInt16();
					
					ani.nodeArbitraryScalesRots[i] = q;
				}
				
				ani.nodeArbitraryScaleTrans = new Vector3[ani.numNodeArbitraryScales];
				for (int i = 0; i < ani.numNodeArbitraryScales; i++) {
					
					Vector3 v;					
					v.x = br.ReadSingle();
					v.y = br.ReadSingle();
					v.z = br.ReadSingle();
					
					ani.nodeArbitraryScaleTrans[i] = v;
				}
			}
			
			// The sequence block follows the key arrays: its name, flags, key count, duration and
			// the three base offsets.
			len = br.ReadInt32();
			ani.seq.name = new string(br.ReadChars(len));
			
			ani.seq.flags = br.ReadUInt32();
			ani.seq.numKeyFrames = br.ReadInt32();
			ani.seq.duration = br.ReadSingle();
			
			ani.seq.baseRot = br.ReadInt32();
			ani.seq.baseTran = br.ReadInt32();
			ani.seq.baseScale = br.ReadInt32();
			
			
			
			// One affector record of three booleans per track, in nodeMap order.
			ani.nodeAff = new TeellaNodeAffector[ani.numNodeMaps];
			for (int i = 0; i < ani.numNodeMaps; i++) {
				
				TeellaNodeAffector a;
				a.transNode = br.ReadBoolean();
				a.rotNode = br.ReadBoolean();
				a.scaleNode = br.ReadBoolean();
				
				ani.nodeAff[i] = a;
			}
			isAnimated = true;
			br.Close();
			fs.Close();
			
			ani.seq.BeginFrameTime = 0;
			ani.seq.frame = 0;
			
			// Key frames per millisecond of elapsed time. For example, 30 keys with duration 1
			// give 0.03, and lenInTime is then 30 / 0.03 = 1000.
			ani.seq.FramesPerSecond = ani.seq.numKeyFrames/ani.seq.duration * 0.001f;
			
		
			ani.seq.lenInTime = (int)(ani.seq.numKeyFrames/ani.seq.FramesPerSecond);
			teellaAnim[teellaAnim.Length - 1] = ani;
			return ok;
		}
		return false;
	}


	// Use this for initialization
	void Start () {
		// The mesh must load first, since LoadAnimation resolves track names against it.
		if (buildMesh("Assets/kmf/ixlenias/teella/teella.kmf")) {
			Debug.Log("buildMeshHURRA!!");
			if (LoadAnimation(@"Assets/kmf/ixlenias/animations/female/root.kaf" )) {
			  Debug.Log("LoadAnimation HURRA!!");
			} else {
				   Debug.Log("LoadAnimation meh");
			}	
		} else {
			Debug.Log("meh");
		}
	}

	/// <summary>
	/// Rotation keys are stored per rotated track in blocks of numKeyFrames, and rotNum counts only
	/// the tracks that have rotation keys. For example, baseRot 0, 30 keys, frame 5 and the third
	/// rotated track (rotNum 2) give index 65.
	/// </summary>
	void boneRotate(int i, ref int rotNum, TeellaAnim ani) {
		int quatIndex = ani.seq.baseRot + rotNum*ani.seq.numKeyFrames + ani.seq.frame;
		if (ani.nodeAff[i].rotNode)
		{
		    dorberaBones.nodes[ani.nodeMap[i]].curRot = ani.nodeRots[quatIndex];
		    rotNum++;
		}
		
	}
	
	/// <summary>
	/// Same block layout as boneRotate, but for translation keys, with its own counter and
	/// baseTran.
	/// </summary>
	void boneTranslate(int i, ref int tranNum, TeellaAnim ani) {
		int tranIndex = ani.seq.baseTran + tranNum*ani.seq.numKeyFrames + ani.seq.frame;
		if (ani.nodeAff[i].transNode)
		{
			dorberaBones.nodes[ani.nodeMap[i]].curTrans = ani.nodeTrans[tranIndex];
			tranNum++;
		}
		
	}
	
	/// <summary>
	/// Writes the rotation matrix of quaternion (x,y,z,w) and clears the translation part. For
	/// example, (0,0,0.7071,0.7071) gives qzz = qwz = 1, so mat[0,0] = 0, mat[1,0] = -1, mat[0,1] =
	/// 1 and mat[1,1] = 0.
	/// </summary>
	void m_quatF_set_matF(float x , float y, float z, float w, ref Matrix4x4 mat) {
		        float tx  = x * (float)2;
				float ty  = y * (float)2;
				float tz  = z * (float)2;
                float qwx = w * tx;
                float qwy = w * ty;
                float qwz = w * tz;
                float qxx = x * tx;
                float qxy = x * ty;
                float qxz = x * tz;
                float qyy = y * ty;
                float qyz = y * tz;
                float qzz = z * tz;
                mat[0,0] = (float)1 - (qyy + qzz);
                mat[1,0] = qxy - qwz;
                mat[2,0] = qxz + qwy;
                mat[3,0] = (float)0;

                mat[0,1] = qxy + qwz;
                mat[1,1] = (float)1 - (qxx + qzz);
                mat[2,1] = qyz - qwx;
                mat[3,1] = (float)0;

                mat[0,2] = qxz - qwy;
                mat[1,2] = qyz + qwx;
                mat[2,2] = (float)1 - (qxx + qyy);
                mat[3,2] = (float)0;

                mat[0,3] = (float)0;
                mat[1,3] = (float)0;
                mat[2,3] = (float)0;
                mat[3,3] = (float)1;
		
	}

	void MatrixF_identity(ref Matrix4x4 mat) {
		mat.m00 = 1.0f; mat.m01 = 0.0f; mat.m02 = 0.0f; mat.m03 = 0.0f;
		mat.m10 = 0.0f; mat.m11 = 1.0f; mat.m12 = 0.0f; mat.m13 = 0.0f;
		mat.m20 = 0.0f; mat.m21 = 0.0f; mat.m22 = 1.0f; mat.m23 = 0.0f;
		mat.m30 = 0.0f; mat.m31 = 0.0f; mat.m32 = 0.0f; mat.m33 = 1.0f;
			
		
	}
	
	/// <summary>
	/// Chooses between the identity matrix and the quaternion conversion by testing the squared
	/// length of the vector part.
	/// </summary>
	void QuatF_setMatrix(Quaternion q, ref Matrix4x4 mat) {
		if (q.x*q.x + q.y*q.y + q.z*q.z < 0.0f)
			MatrixF_identity(ref mat); 
		else 
	    	m_quatF_set_matF(q.x, q.y, q.z, q.w, ref mat); 
		
	}

	
	/// <summary>
	/// The first loop copies this frame's keys into the node poses. The second builds each node's
	/// matrix and pushes its pose to the bone Transform. Multiplying by the parent's matrix yields
	/// an accumulated transform only if the parent was processed earlier in the loop.
	/// </summary>
	void KAnimUpdateBones(TeellaAnim ani)
	{
	    int rots;
	    int trans;
	    int i;
	    
	    rots = 0;
	    trans = 0;
	
	    for (i = 0; i < ani.numNodeMaps; i++) 
		{
	        boneRotate(i, ref rots, ani);
	        boneTranslate(i, ref trans, ani);
	    }
	
	    for (i = 0; i < dorberaBones.numNodes; i++)
	    {
			
			QuatF_setMatrix(dorberaBones.nodes[i].curRot, ref dorberaBones.nodes[i].nodeTrans);
			
			// Translation goes into single indices 3, 7 and 11, the same slots updateAni reads
			// back as the translation terms.
			dorberaBones.nodes[i].nodeTrans[3]  = dorberaBones.nodes[i].curTrans.x;
			dorberaBones.nodes[i].nodeTrans[7]  = dorberaBones.nodes[i].curTrans.y;
			dorberaBones.nodes[i].nodeTrans[11] = dorberaBones.nodes[i].curTrans.z;

		        if (dorberaBones.nodes[i].parentIndex >= 0) 
				{
					Matrix4x4 r = dorberaBones.nodes[i].nodeTrans;
		            dorberaBones.nodes[i].nodeTrans =  dorberaBones.nodes[dorberaBones.nodes[i].parentIndex].nodeTrans * r;
		        }
			
		        dorberaBones.nodes[i].bone.localRotation = dorberaBones.nodes[i].curRot;
		        dorberaBones.nodes[i].bone.localPosition = dorberaBones.nodes[i].curTrans;
	    }
	}
	
	
	/// <summary>
	/// Skins the first mesh only. Each weight entry transforms the bind-pose vertex and normal by
	/// its bone matrix, scales them by the weight and adds them into the output arrays.
	/// </summary>
	void updateAni(TeellaAnim ani, Mesh theMesh)
	{
		Vector3[] vertices 	= theMesh.vertices;		
		Vector3[] normals 	= theMesh.normals;		
	
	    KAnimUpdateBones(ani);
		
		int lastIndex = -1;
		// Bone matrices are computed once per call on first use and cached by bone index.
		Matrix4x4[] boneMatrix = new Matrix4x4[dorberaBones.meshDatas[0].boneNodeIndexs.Length];
		bool[] isBoneTransformed = new bool[dorberaBones.meshDatas[0].boneNodeIndexs.Length];
		
		for(int i = 0; i < dorberaBones.meshDatas[0].weightMaps.Length; i++)
		{
			int index = dorberaBones.meshDatas[0].weightMaps[i].vertexIndex;
			Vector3 vert, norm;
			
			if (!isBoneTransformed[dorberaBones.meshDatas[0].weightMaps[i].boneIndex]) {
				isBoneTransformed[dorberaBones.meshDatas[0].weightMaps[i].boneIndex] = true;
				
				int nodeIndex = dorberaBones.meshDatas[0].boneNodeIndexs[dorberaBones.meshDatas[0].weightMaps[i].boneIndex];
				Matrix4x4 initBone = dorberaBones.meshDatas[0].initBoneTrans[dorberaBones.meshDatas[0].weightMaps[i].boneIndex];
				
				// Current node matrix times the initial bone matrix gives the matrix for this
				// bone.
				boneMatrix[dorberaBones.meshDatas[0].weightMaps[i].boneIndex] = dorberaBones.nodes[nodeIndex].nodeTrans * initBone;
			}
					
			Matrix4x4 mat = boneMatrix[dorberaBones.meshDatas[0].weightMaps[i].boneIndex];
			
			Vector3 v;
			v  = dorberaBones.meshDatas[0].verts[index];
			vert.x = mat[0] * v.x + mat[1] * v.y + mat[2] * v.z + mat[3];
			vert.y = mat[4] * v.x + mat[5] * v.y + mat[6] * v.z + mat[7];
			vert.z = mat[8] * v.x + mat[9] * v.y + mat[10] * v.z + mat[11];
			
			v = dorberaBones.meshDatas[0].norms[index];
			norm.x = mat[0] * v.x + mat[1] * v.y + mat[2] * v.z;
			norm.y = mat[4] * v.x + mat[5] * v.y + mat[6] * v.z;
			norm.z = mat[8] * v.x + mat[9] * v.y + mat[10] * v.z;
			
			vert *= dorberaBones.meshDatas[0].weightMaps[i].weights;
			norm *= dorberaBones.meshDatas[0].weightMaps[i].weights;
			
			
			// A vertex is zeroed only when its index differs from the previous entry, so all
			// entries for one vertex must be consecutive for their weights to add up.
			if (index != lastIndex) {
				vertices[index] = Vector3.zero;
				normals[index] = Vector3.zero;
			}
			
			vertices[index] += vert;
			normals[index] += norm;
			
			lastIndex = index;
		}	

		// Assigning the arrays back is needed because Mesh.vertices and Mesh.normals return
		// copies.
		theMesh.vertices = vertices;
		theMesh.normals = normals;	
		
	}

	/// <summary>
	/// Advances and applies the animation each physics step; the object needs a MeshFilter.
	/// </summary>
	void FixedUpdate () {
		if (isAnimated) {
		    // Milliseconds since start, in the same units as FramesPerSecond and lenInTime.
		    long currentModTime = (long)(Time.time * 1000);
		
		    if (teellaAnim[0].seq.BeginFrameTime == 0) {
		        // Backdates the start so the current frame number maps to the present time.
		        teellaAnim[0].seq.BeginFrameTime = currentModTime - (long)(teellaAnim[0].seq.frame/teellaAnim[0].seq.FramesPerSecond);
		    }
			
			
		    // Exact equality, so the sequence loops only when its flags equal the cyclic value
		    // alone. For example, elapsed 1500 with lenInTime 1000 and 0.03 gives (1500 % 1000) *
		    // 0.03 = frame 15.
		    if (teellaAnim[0].seq.flags == (uint)KAF_Flags.KE_CyclicAnimation) {
		        teellaAnim[0].seq.frame = (int)((currentModTime - teellaAnim[0].seq.BeginFrameTime)%teellaAnim[0].seq.lenInTime*teellaAnim[0].seq.FramesPerSecond);
		    } else {
		        // A non-looping sequence stops on its last key. For example, 30 keys at 0.03 per
		        // millisecond reach frame 29 after about 967 ms and stay there.
		        teellaAnim[0].seq.frame = Mathf.Min((int)((currentModTime - teellaAnim[0].seq.BeginFrameTime)*teellaAnim[0].seq.FramesPerSecond), teellaAnim[0].seq.numKeyFrames - 1);
		    }
	   
			MeshFilter meshFilter = (MeshFilter)GetComponent(typeof(MeshFilter));
			// MeshFilter.mesh gives this renderer its own mesh instance, which is what updateAni
			// deforms.
			Mesh theMesh = meshFilter.mesh;
			
			updateAni(teellaAnim[0], theMesh);
		} 
	}
}
