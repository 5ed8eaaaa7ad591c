/*
 * Loads a skinned mesh and one keyframe animation from two binary files, then deforms the mesh on
 * the CPU at each fixed step and pushes the new positions and normals into the object's Unity
 * mesh. Start runs buildMesh, then LoadAnimation, then initBones, and this order is required
 * because each step reads what the one before it filled in: animation track names are resolved
 * against the mesh's name table, and the bone state is sized from the mesh and timed from the
 * animation. FixedUpdate turns the game clock into milliseconds, and KAniAnimate picks a keyframe,
 * poses every node through KAnimUpdateBones and calcBones, and blends the vertices in calcWeights.
 * The fields myMesh, anis and myBones carry the shared state, and the vertex and normal arrays
 * inside them are rewritten in place.
 */
using UnityEngine;
using System;
using System.IO;

public class IxleniaAnimate : MonoBehaviour
{   
    /// <summary>
    /// One mesh block as read by readMeshData; every array is sized by a count read just before it,
    /// and the skinning arrays are filled only when the file's mesh type is SkinMeshType.
    /// </summary>
    private struct KRIAMESH
    {
        /// <summary>
        /// numPrimOut sizes prims, numVerts sizes every per-vertex array, and szInd sizes indices.
        /// </summary>
        internal int numPrimOut, numVerts, numTVerts,szInd;
        /// <summary>
        /// sz_nodeIndex sizes nodeIndex and the per-bone caches in calcWeights, sz_weightbone sizes
        /// the three parallel weight arrays, and sz_initialTransforms sizes initialTransforms.
        /// </summary>
        internal int sz_nodeIndex, sz_weightbone, sz_initialTransforms;
        /// <summary>
        /// Read as unsigned 16-bit values, so a mesh block can address vertex numbers 0 to 65535.
        /// </summary>
        internal ushort[] indices;
        /// <summary>
        /// After loading, this holds positions with the file's second and third components swapped;
        /// calcWeights overwrites its entries in place with skinned results in the same swapped
        /// order.
        /// </summary>
        internal POINT3F[] verts;       //vert
        internal POINT2F[] tverts;      //maps
        internal POINT2F[] tverts2;
        /// <summary>
        /// Allocated and read only for Texture2CoordMeshType; null for the other mesh types.
        /// </summary>
        internal UInt32[] vertColour;
        internal POINT3F[] norms;       //normals
        internal Primitive[] prims;     //materials
        //Skinning
        internal POINT3F[] initialVerts;
        /// <summary>
        /// initialVerts and initialNorms keep the loaded data in the file's own axis order, and
        /// calcWeights transforms them every frame, so skinning never builds on data that is
        /// already deformed.
        /// </summary>
        internal POINT3F[] initialNorms;
        /// <summary>
        /// One matrix per bone slot, 16 floats read in row-major order; calcWeights multiplies the
        /// node's posed matrix by it.
        /// </summary>
        internal MATRIXF[] initialTransforms;
        /// <summary>
        /// weight, boneIndex and vertexIndex are parallel arrays of length sz_weightbone; entry i
        /// gives vertex vertexIndex[i] the share weight[i] of bone slot boneIndex[i].
        /// </summary>
        internal float[] weight;
        /// <summary>
        /// The same bone slot also selects the matrix in initialTransforms and the cached skin
        /// matrix in calcWeights.
        /// </summary>
        internal int[] boneIndex;       //boneIndex is an index into the node index
        internal int[] vertexIndex;     // vertexIndex is an index into verts
        internal int[] nodeIndex;       //nodeIndex is an index into the nodes
    };
    
   
    /// <summary>
    /// Per-instance pose and playback state kept between frames; initBones allocates all of its
    /// arrays, KAnimUpdateBones and calcBones rewrite the node arrays, and calcWeights fills verts
    /// and norms for FixedUpdate.
    /// </summary>
    private struct dorberaBoneInfoStruct 
    {
        internal QUATF[] smNodeCurrentRotations; // //output, Model pose?
        internal POINT3F[] smNodeCurrentTranslations;
        internal POINT3F[] mNodeScales; // Model scale
        /// <summary>
        /// After calcBones, each entry is the node's full matrix: its parent's matrix times its own
        /// local rotation, translation and scale.
        /// </summary>
        internal MATRIXF[] mNodeTransforms; // Bone transforms
        /// <summary>
        /// A quaternion with x, y and z all zero, as initBones leaves it, means no override;
        /// boneRotate composes any other value with the keyframe rotation.
        /// </summary>
        internal QUATF[] smNodeCurrentRotationOverrides;
        /// <summary>
        /// Added to node 0's keyframe translation in boneTranslate.
        /// </summary>
        internal POINT3F baseOverridePos;       
        /// <summary>
        /// Milliseconds; zero means playback has not started, and KAniAnimate sets it on first use.
        /// </summary>
        internal Int64 BeginFrameTime;
        /// <summary>
        /// lenInTime is in milliseconds and FramesPerSecond is in frames per millisecond, both
        /// copied from anis[0] by initBones.
        /// </summary>
        internal int lenInTime;
        internal float FramesPerSecond;
        /// <summary>
        /// KAniAnimate returns early when the frame it computes equals this value.
        /// </summary>
        internal int lastframeNum;
        /// <summary>
        /// When false, KAniAnimate counts frames down from numKeyframes.
        /// </summary>
        internal bool playAnimForward;
        /// <summary>
        /// Output buffers in Unity's axis order, sized to mesh[0].numVerts and handed to the Unity
        /// mesh by FixedUpdate.
        /// </summary>
        internal Vector3[] verts;
        internal Vector3[] norms;
    };

    private struct KRIANODE
    {
    	internal int nameIndex;
		/// <summary>
		/// A negative parentIndex marks a root; calcBones multiplies by a parent's matrix only when
		/// this is zero or more.
		/// </summary>
		internal int parentIndex;
		//... skipping node data
	};
    /// <summary>
    /// The whole loaded mesh file, filled by loadDorberaMesh; its node list and name table are also
    /// used to resolve animation track names.
    /// </summary>
    private struct DorberaAniMesh // mesh file
    {
        internal int numNames, numNodes;       
        internal UInt32 materialcount;
        internal string[] materialNames; // length matCount
        internal uint[] matFlags; // length matCount
        /// <summary>
        /// mesh_sz entries are loaded, but only mesh[0] is skinned and displayed.
        /// </summary>
        internal KRIAMESH[] mesh; // length meshCont
        internal int mesh_sz;
        internal KRIANODE[] nodes; // length num nodes
        internal QUATF[] baseNodeRotations; //node rotations
        internal POINT3F[] baseNodeTranslations; // node translations
        /// <summary>
        /// Compared with KE_MESHTYPES values cast to int; KAniAnimate animates only SkinMeshType.
        /// </summary>
        internal int meshType;
        /// <summary>
        /// Nodes refer to this table by nameIndex, and KAnimGetNameIndex searches it by exact text.
        /// </summary>
        internal string[] names; // size numNames
        internal int numNodeRots;
        internal int numNodeTrans;
        /// <summary>
        /// Every entry starts at scale 1 on all three axes.
        /// </summary>
        internal POINT3F[] mNodeScales;

    };
    /// <summary>
    /// The values are implicit and run from 0 to 5 in order, so a file meshType of 1 selects
    /// skinning and 5 selects the second UV set with vertex colours.
    /// </summary>
    private enum KE_MESHTYPES // from external/ixlenia/include/kriamesh.h
    {   
        StandardMeshType,
        SkinMeshType,
        DecalMeshType,
        SortedMeshType,
        NullMeshType,
        Texture2CoordMeshType,
    };
    /// <summary>
    /// Mixes single bits with plain numbers; KAniAnimate compares KE_CyclicAnimation with the
    /// sequence flags by equality, so a flags word that has any other bit set as well is treated as
    /// non-cyclic.
    /// </summary>
    private enum KE_STUFF // from external/ixlenia/include/kriamesh.h
    {   
        KE_NoEnv		=(0),
        KE_Translucent	=(1<<0),
        KE_Shiny		=(1<<1),
        KE_SelfIlluminating	=(3),
        KE_CyclicAnimation	=(4),
        KE_lightMap = 0x80,
        KE_oneBlend	=0x81,
    };

    /// <summary>
    /// One animation file as read by LoadAnimation; only one sequence is read into seq.
    /// </summary>
    private struct DorberaAnim // animations file
    {
        internal int version;
        internal int numNodeRots;
        internal int numNodeTrans;
        internal int numNodeUniformScales;
        internal int numNodeAlignedScales;
        internal int numNodeArbitraryScales;
        internal int numGroundFrames;
        internal int sz_nodeMap;
        internal int numSeq;
        internal int sz_triggers;
        /// <summary>
        /// Maps each track slot of this file to a node index of the loaded mesh, resolved by name
        /// at load time.
        /// </summary>
        internal int[] nodeMap ; // write as length sz_nodeMap
        /// <summary>
        /// The current frame, kept within 0 to numKeyframes-1 by KAnimUpdateBones and KAniAnimate.
        /// </summary>
        internal int keyframeNum;
        internal POINT3F[] nodeArbitraryScaleFactors; //size numNodeArbitraryScales
        internal QUATF[] nodeArbitraryScaleRots; //size numNodeArbitraryScales
        internal POINT3F[] nodeAlignedScales; //size numNodeAlignedScales
        internal float[] nodeUniformScales; //size numNodeUniformScales
        internal POINT3F[] nodeTranslations; //size numNodeTrans			
        /// <summary>
        /// Laid out as one block of numKeyframes entries per rotated track, starting at
        /// seq.baseRotation; boneRotate computes the index.
        /// </summary>
        internal QUATF[] nodeRotations; //size numNodeRots
        internal Sequence seq; //var
        internal Trigger[] triggers; // sz_triggers
        /// <summary>
        /// Track names in slot order, as read from the file.
        /// </summary>
        internal string[] names; //name index number
        internal int aniNodeIndex;
        /// <summary>
        /// rotNode, transNode and scaleNode flag, for each track slot, whether that slot has
        /// rotation, translation or scale keys; the order of the true flags decides which key block
        /// a slot uses.
        /// </summary>
        internal bool[] rotNode;
        internal bool[] transNode;
        internal bool[] scaleNode;
    };

    private struct POINT3F
    {
        internal float x;
        internal float y;
        internal float z;
    };
    private struct QUATF
    {
        internal float x;
        internal float y;
        internal float z;    
        internal float w;
    };
    private struct POINT2F
    {
        internal float x;
        internal float y;  
    };
    /// <summary>
    /// Row-major 4x4 matrix with the translation in m[3], m[7] and m[11]; m must hold 16 floats
    /// before any matrix helper writes into it.
    /// </summary>
    private struct MATRIXF
    {
        internal float[] m; // size 16
    };
    private struct Primitive
    {
        /// <summary>
        /// start and numElements are signed 16-bit values, so neither can hold a value above 32767.
        /// </summary>
        internal short start;
        internal short numElements;     
		internal int matIndex;
    };
    private struct Trigger
   { 
    	internal int state;
    	internal float frame;
   };
     /// <summary>
     /// baseRotation, baseTranslation and baseScale are offsets into the animation's key arrays;
     /// FramesPerSecond is counted per millisecond and lenInTime is in milliseconds.
     /// </summary>
     private struct Sequence
    {
        internal string seqname;
        internal int nameIndex;
        internal int numKeyframes;
        internal int priority;
        internal int firstGroundFrame;
        internal int numGroundFrames;
        internal int baseRotation;
        internal int baseTranslation;
        internal int baseScale;
        internal int baseObjectState;
        internal int baseDecalState;
        internal int firstTrigger;
        internal int numTriggers;
        internal uint  flags;
        internal float duration;
        internal float toolBegin;
        internal int lastMStime;
        internal float FramesPerSecond;
        internal Int64 BeginFrameTime;
        internal int lenInTime;
    };
   /// <summary>
   /// Filled by buildMesh in Start.
   /// </summary>
   private DorberaAniMesh myMesh;
   /// <summary>
   /// Only anis[0] is used; LoadAnimation allocates a one-element array and overwrites that slot.
   /// </summary>
   private DorberaAnim[] anis;   
   /// <summary>
   /// Pose state for this instance, set up by initBones.
   /// </summary>
   private dorberaBoneInfoStruct myBones;

    //-----MATRIXF ops-----
    private void MatrixF_mul(MATRIXF a, MATRIXF b, ref MATRIXF mresult)
    {
        // Row-major product a times b, written into mresult.m. mresult.m must not be the same
        // array as a.m or b.m, because later elements would read entries that were already
        // overwritten; calcBones clones its input for this reason.
        mresult.m[ 0] = a.m[ 0] * b.m[ 0] + a.m[ 1] * b.m[ 4] + a.m[ 2] * b.m[ 8] + a.m[ 3] * b.m[12];
        mresult.m[ 1] = a.m[ 0] * b.m[ 1] + a.m[ 1] * b.m[ 5] + a.m[ 2] * b.m[ 9] + a.m[ 3] * b.m[13];
        mresult.m[ 2] = a.m[ 0] * b.m[ 2] + a.m[ 1] * b.m[ 6] + a.m[ 2] * b.m[10] + a.m[ 3] * b.m[14];
        mresult.m[ 3] = a.m[ 0] * b.m[ 3] + a.m[ 1] * b.m[ 7] + a.m[ 2] * b.m[11] + a.m[ 3] * b.m[15];
        mresult.m[ 4] = a.m[ 4] * b.m[ 0] + a.m[ 5] * b.m[ 4] + a.m[ 6] * b.m[ 8] + a.m[ 7] * b.m[12];
        mresult.m[ 5] = a.m[ 4] * b.m[ 1] + a.m[ 5] * b.m[ 5] + a.m[ 6] * b.m[ 9] + a.m[ 7] * b.m[13];
        mresult.m[ 6] = a.m[ 4] * b.m[ 2] + a.m[ 5] * b.m[ 6] + a.m[ 6] * b.m[10] + a.m[ 7] * b.m[14];
        mresult.m[ 7] = a.m[ 4] * b.m[ 3] + a.m[ 5] * b.m[ 7] + a.m[ 6] * b.m[11] + a.m[ 7] * b.m[15];
        mresult.m[ 8] = a.m[ 8] * b.m[ 0] + a.m[ 9] * b.m[ 4] + a.m[10] * b.m[ 8] + a.m[11] * b.m[12];
        mresult.m[ 9] = a.m[ 8] * b.m[ 1] + a.m[ 9] * b.m[ 5] + a.m[10] * b.m[ 9] + a.m[11] * b.m[13];
        mresult.m[10] = a.m[ 8] * b.m[ 2] + a.m[ 9] * b.m[ 6] + a.m[10] * b.m[10] + a.m[11] * b.m[14];
        mresult.m[11] = a.m[ 8] * b.m[ 3] + a.m[ 9] * b.m[ 7] + a.m[10] * b.m[11] + a.m[11] * b.m[15];
        mresult.m[12] = a.m[12] * b.m[ 0] + a.m[13] * b.m[ 4] + a.m[14] * b.m[ 8] + a.m[15] * b.m[12];
        mresult.m[13] = a.m[12] * b.m[ 1] + a.m[13] * b.m[ 5] + a.m[14] * b.m[ 9] + a.m[15] * b.m[13];
        mresult.m[14] = a.m[12] * b.m[ 2] + a.m[13] * b.m[ 6] + a.m[14] * b.m[10] + a.m[15] * b.m[14];
        mresult.m[15] = a.m[12] * b.m[ 3] + a.m[13] * b.m[ 7] + a.m[14] * b.m[11] + a.m[15] * b.m[15];
    }
    /// <summary>
    /// Multiplies the first three columns by x, y and z, which is the matrix times a diagonal
    /// scale: the scale acts before the rotation, and the translation column m[3], m[7], m[11] is
    /// unchanged.
    /// </summary>
    private void matScale(POINT3F p, ref MATRIXF a)
    {
        a.m[ 0] *= p.x;  
        a.m[ 1] *= p.y;  
        a.m[ 2] *= p.z;
        a.m[ 4] *= p.x;  
        a.m[ 5] *= p.y;  
        a.m[ 6] *= p.z;
        a.m[ 8] *= p.x;  
        a.m[ 9] *= p.y;  
        a.m[10] *= p.z;
        a.m[12] *= p.x;  
        a.m[13] *= p.y;  
        a.m[14] *= p.z;
    } 
    /// <summary>
    /// Determinant of the upper-left 3x3 block, expanded down the first column; the translation and
    /// the bottom row do not enter it.
    /// </summary>
    private float matDeterminant(MATRIXF a)	
    {
       return  a.m[ 0] * ( a.m[ 5] * a.m[10] - a.m[ 6] * a.m[ 9] ) +
        a.m[ 4] * ( a.m[ 2] * a.m[ 9] - a.m[ 1] * a.m[10] )+
        a.m[ 8] * ( a.m[ 1] * a.m[ 6] - a.m[ 2] * a.m[ 5] );
    }  
    /// <summary>
    /// Flat index of row r, column c in the row-major 16-float array; for example, qidx(2,1) is 9.
    /// </summary>
    private int qidx(int r, int c) { return ((r) * 4 + (c)); }
    /// <summary>
    /// Builds a pure rotation from quaternion components: doubled products fill the 3x3 block, and
    /// the bottom row and right column become 0,0,0,1, so any earlier translation in mat is
    /// cleared. The identity quaternion (0,0,0,1) makes every product zero and yields the identity
    /// matrix.
    /// </summary>
    private void m_quatF_set_matF( float x, float  y, float  z, float  w, ref MATRIXF mat)
    {
        float xs = x * 2.0f; float ys = y * 2.0f; float zs = z * 2.0f;
        float wx = w * xs;      float wy = w * ys;      float wz = w * zs;
        float xx = x * xs;      float xy = x * ys;      float xz = x * zs;
        float yy = y * ys;      float yz = y * zs;      float zz = z * zs;
    
        mat.m[qidx(0, 0)] = 1.0f - (yy + zz);
        mat.m[qidx(1,0)] = xy - wz;
        mat.m[qidx(2,0)] = xz + wy;
        mat.m[qidx(3,0)] = 0.0f;
    
        mat.m[qidx(0,1)] = xy + wz;
        mat.m[qidx(1,1)] = 1.0f - (xx + zz);
        mat.m[qidx(2,1)] = yz - wx;
        mat.m[qidx(3,1)] = 0.0f;
    
        mat.m[qidx(0,2)] = xz - wy;
        mat.m[qidx(1,2)] = yz + wx;
        mat.m[qidx(2,2)] = 1.0f - (xx + yy);
        mat.m[qidx(3,2)] = 0.0f;
    
        mat.m[qidx(0,3)] = 0.0f;
        mat.m[qidx(1,3)] = 0.0f;
        mat.m[qidx(2,3)] = 0.0f;
        mat.m[qidx(3,3)] = 1.0f;
    }
    private void MatrixF_identity(ref MATRIXF mat)
    {
        mat.m[0] = 1.0f; 
        mat.m[1] = 0.0f; 
        mat.m[2] = 0.0f; 
        mat.m[3] = 0.0f;
        mat.m[4] = 0.0f; 
        mat.m[5] = 1.0f; 
        mat.m[6] = 0.0f; 
        mat.m[7] = 0.0f;
        mat.m[8] = 0.0f; 
        mat.m[9] = 0.0f; 
        mat.m[10] = 1.0f; 
        mat.m[11] = 0.0f;
        mat.m[12] = 0.0f; 
        mat.m[13] = 0.0f; 
        mat.m[14] = 0.0f; 
        mat.m[15] = 1.0f;
    }
    /// <summary>
    /// Converts q into the rotation part of mat through m_quatF_set_matF, passing the components in
    /// x, y, z, w order.
    /// </summary>
    private void QuatF_setMatrix( QUATF q, ref MATRIXF mat)
    {    
        if ( q.x*q.x+q.y*q.y+q.z*q.z < 0.0f) {
            MatrixF_identity(ref mat);
        } else {
            m_quatF_set_matF(q.x, q.y, q.z, q.w, ref mat);
        }
    }
    /// <summary>
    /// Writes the first three rows of column col; with col 3 this places a translation.
    /// </summary>
    private void MatrixF_setColumn( int col, POINT3F cptr,ref MATRIXF mat)
    {
        mat.m[col] = cptr.x;
        mat.m[col+4] = cptr.y;
        mat.m[col+8] = cptr.z;
    }

    /// <summary>
    /// Transforms a point, adding the translation column.
    /// </summary>
    private void MatrixF_mulP(MATRIXF mat, POINT3F p,ref POINT3F presult)
   {
        presult.x = (mat.m[0]*p.x + mat.m[1]*p.y + mat.m[2]*p.z + mat.m[3]);
        presult.y = (mat.m[4]*p.x + mat.m[5]*p.y + mat.m[6]*p.z + mat.m[7]);
        presult.z = (mat.m[8]*p.x + mat.m[9]*p.y + mat.m[10]*p.z + mat.m[11]);
    }
    /// <summary>
    /// Transforms a direction with the same 3x3 block as MatrixF_mulP but no translation, and is
    /// used for normals.
    /// </summary>
    private void MatrixF_mulV(MATRIXF mat, POINT3F v, ref POINT3F vresult)
   {
        vresult.x = mat.m[0]*v.x + mat.m[1]*v.y + mat.m[2]*v.z;
        vresult.y = mat.m[4]*v.x + mat.m[5]*v.y + mat.m[6]*v.z;
        vresult.z = mat.m[8]*v.x + mat.m[9]*v.y + mat.m[10]*v.z;
    	
    }		
    /// <summary>
    /// Normalised linear interpolation: q1 is negated when the 4D dot product is negative so the
    /// blend takes the short way round, the components are blended linearly, and the result is
    /// rescaled by a quadratic approximation of 1/sqrt of its squared length.
    /// </summary>
    private void interpolateQ(QUATF q1, QUATF q2, float interp,ref QUATF q)
    {
        float dot, t; 
        float x1 = q1.x, y1 = q1.y, z1 = q1.z, w1 = q1.w;
        float x2 = q2.x, y2 = q2.y, z2 = q2.z, w2 = q2.w;        
        dot = x1 * x2 +  y1 * y2 +  z1 * z2 + w1 * w2;
        if (dot < 0) { 
            x1 = -x1; y1 = -y1; z1 = -z1; w1 = -w1;
        }
        x1 = x1 + interp * (x2 - x1);
        y1 = y1 + interp * (y2 - y1);
        z1 = z1 + interp * (z2 - z1);
        w1 = w1 + interp * (w2 - w1);   
        dot = x1 * x1 +  y1 * y1 +  z1 * z1 + w1 * w1;
        // Two fitted curves split at squared length 0.857. For squared length 1 the second gives
        // 0.454012-1.403517+1.949542 = 1.000037, and for 0.5 the first gives 1.3912 against an
        // exact 1.4142.
        if (dot < 0.857f) {
            t = (0.699368f * dot + -1.819985f) * dot + 2.126369f;
        } else {
    		t = (0.454012f * dot + -1.403517f) * dot + 1.949542f;
        }
        q.x = x1 * t;
        q.y = y1 * t;
        q.z = z1 * t;
        q.w = w1 * t;
	}
    /// <summary>
    /// Linear blend: t of 0 gives p1, t of 1 gives p2, and 0.5 gives the midpoint.
    /// </summary>
    private void interpolateP(POINT3F p1, POINT3F p2, float t, ref POINT3F p)
   {
        p.x = (p1.x + t * (p2.x - p1.x));
        p.y = (p1.y + t * (p2.y - p1.y));
        p.z = (p1.z + t * (p2.z - p1.z));
    }
    private float interpolateF(float p1, float p2,float t )
    {
        return p1+t*(p2-p1);
    }
    //--Animation loader---
    private string KAnimGetIndexName(int nameIndex, DorberaAniMesh sm)
    {
        // Returns the name table entry, or an empty string when nameIndex is at or past numNames.
        if (nameIndex < sm.numNames) {
            return sm.names[nameIndex];            
        }	
        return "";
    }


    /// <summary>
    /// Linear search for the first node whose nameIndex matches; returns -1 when none does,
    /// including when the caller passes -1 from a failed name lookup and no node carries -1.
    /// </summary>
    private int KAnimFindNode(int nameIndex, DorberaAniMesh sm)
    {
        int i = 0;
        for (i=0; i < sm.numNodes; i++)
        {
            if (sm.nodes[i].nameIndex == nameIndex)
            {
                return i;
            }
        }
        return -1;
    }
    
    /// <summary>
    /// Exact, case-sensitive match against the names table in order; the first hit wins and -1
    /// means not found.
    /// </summary>
    private int KAnimGetNameIndex(string name, DorberaAniMesh sm)
    {
        int i = 0;
        for (i =0;i < sm.numNames; i++) {
            if(name.Equals(sm.names[i])) {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// Applies the rotation key for track slot i at the current frame. Keys are stored as one block
    /// of numKeyframes per rotated slot, and rotNum counts the rotated slots seen so far, so the
    /// caller must visit slots in order with rotNum starting at 0. Example: baseRotation 0, 30
    /// keyframes, third rotated slot (rotNum 2) and frame 5 give index 65.
    /// </summary>
    private void boneRotate(int i, ref int rotNum, ref QUATF[] mNodeRotations, QUATF[] mNodeRotationOverrides, DorberaAnim ani)
    {
        int tmpFrameNum = ani.seq.baseRotation + rotNum * ani.seq.numKeyframes + ani.keyframeNum;
        if (ani.rotNode[i])
        {   
            mNodeRotations[ani.nodeMap[i]] = ani.nodeRotations[tmpFrameNum];
            // Any nonzero x, y or z in the node's override starts the composition; an override
            // with only w set is ignored.
            if ((mNodeRotationOverrides[ani.nodeMap[i]].x != 0.0) || (mNodeRotationOverrides[ani.nodeMap[i]].y != 0.0) || (mNodeRotationOverrides[ani.nodeMap[i]].z != 0.0))
            {
                // Hamilton product with the override on the left and the keyframe rotation on the
                // right; quaternion multiplication is not commutative, so swapping the two changes
                // the pose.
                QUATF tmpQuat;
                // Override doesn't have built in interpolation
                tmpQuat.w = (mNodeRotationOverrides[ani.nodeMap[i]].w*mNodeRotations[ani.nodeMap[i]].w - mNodeRotationOverrides[ani.nodeMap[i]].x*mNodeRotations[ani.nodeMap[i]].x - mNodeRotationOverrides[ani.nodeMap[i]].y*mNodeRotations[ani.nodeMap[i]].y - mNodeRotationOverrides[ani.nodeMap[i]].z*mNodeRotations[ani.nodeMap[i]].z);
                tmpQuat.x = (mNodeRotationOverrides[ani.nodeMap[i]].w*mNodeRotations[ani.nodeMap[i]].x + mNodeRotationOverrides[ani.nodeMap[i]].x*mNodeRotations[ani.nodeMap[i]].w + mNodeRotationOverrides[ani.nodeMap[i]].y*mNodeRotations[ani.nodeMap[i]].z - mNodeRotationOverrides[ani.nodeMap[i]].z*mNodeRotations[ani.nodeMap[i]].y);
                tmpQuat.y = (mNodeRotationOverrides[ani.nodeMap[i]].w*mNodeRotations[ani.nodeMap[i]].y + mNodeRotationOverrides[ani.nodeMap[i]].y*mNodeRotations[ani.nodeMap[i]].w + mNodeRotationOverrides[ani.nodeMap[i]].z*mNodeRotations[ani.nodeMap[i]].x - mNodeRotationOverrides[ani.nodeMap[i]].x*mNodeRotations[ani.nodeMap[i]].z);
                tmpQuat.z = (mNodeRotationOverrides[ani.nodeMap[i]].w*mNodeRotations[ani.nodeMap[i]].z + mNodeRotationOverrides[ani.nodeMap[i]].z*mNodeRotations[ani.nodeMap[i]].w + mNodeRotationOverrides[ani.nodeMap[i]].x*mNodeRotations[ani.nodeMap[i]].y - mNodeRotationOverrides[ani.nodeMap[i]].y*mNodeRotations[ani.nodeMap[i]].x);                
                mNodeRotations[ani.nodeMap[i]] = tmpQuat;
            }
            // Counts only slots that carry rotation keys, which matches the block order in the
            // file.
            rotNum++;
        }     
    }
    /// <summary>
    /// Uses the same key layout as boneRotate, with baseTranslation and tranNum; the key replaces
    /// the node's translation.
    /// </summary>
    private void boneTranslate(int i,ref int tranNum, ref POINT3F[] mNodeTranslations, POINT3F baseOverridePos, DorberaAnim ani) 
    {
        int tmpFrameNum = ani.seq.baseTranslation + tranNum * ani.seq.numKeyframes + ani.keyframeNum;
        if (ani.transNode[i])
        {
            mNodeTranslations[ani.nodeMap[i]] = ani.nodeTranslations[tmpFrameNum];
            // Only the root node, index 0, gets baseOverridePos added on top of its key.
            if(ani.nodeMap[i] == 0)
            {
                mNodeTranslations[0].x = mNodeTranslations[0].x + baseOverridePos.x;
                mNodeTranslations[0].y = mNodeTranslations[0].y + baseOverridePos.y; 
                mNodeTranslations[0].z = mNodeTranslations[0].z + baseOverridePos.z; 
            }
            tranNum++;
        }
    }
    /// <summary>
    /// Uniform keys are used when present and give equal x, y and z; aligned keys are used only
    /// when there are no uniform keys. Either way scaleNum advances for each scaled slot, even when
    /// neither array has data.
    /// </summary>
    private void boneScale(int i, ref int scaleNum,ref POINT3F[] mNodeScales, DorberaAnim ani)
    {
        int tmpFrameNum = ani.seq.baseScale + scaleNum * ani.seq.numKeyframes + ani.keyframeNum;
        if (ani.scaleNode[i])
        {
            if (ani.nodeUniformScales != null && ani.nodeUniformScales.Length > 0) 
            {
                POINT3F tmp;
                tmp.x = ani.nodeUniformScales[tmpFrameNum];
                tmp.y = ani.nodeUniformScales[tmpFrameNum];
                tmp.z = ani.nodeUniformScales[tmpFrameNum];
                mNodeScales[ani.nodeMap[i]] = tmp;
            } 
            else if (ani.nodeAlignedScales != null && ani.nodeAlignedScales.Length > 0) 
            { 
                mNodeScales[ani.nodeMap[i]] = ani.nodeAlignedScales[tmpFrameNum];
            }
            scaleNum++;
        }

    }
    /// <summary>
    /// Builds every node's matrix in array order. It blends rotation and translation toward the
    /// blend arrays by blendStr, writes the rotation, puts the translation in m[3], m[7] and m[11],
    /// scales the columns, and then premultiplies by the parent's matrix. A parent must come before
    /// its children in the node array, or the child is combined with a parent matrix not yet
    /// rebuilt in this pass.
    /// </summary>
    private void calcBones(DorberaAniMesh mes, ref dorberaBoneInfoStruct  inBones, POINT3F[] mNodeBlendTranslations, QUATF[] mNodeBlendRotations, float blendStr ) 
    {
        int i = 0;   
        POINT3F interpP = new POINT3F();

        QUATF q = new QUATF();
        for (i = 0; i < mes.numNodes; i++)
        {
            // When called from KAnimUpdateBones, mNodeBlendRotations is the same array as
            // smNodeCurrentRotations, so blending a quaternion with itself only renormalises it;
            // in the same way, the translation blend returns the translation unchanged.
            interpolateQ(inBones.smNodeCurrentRotations[i], mNodeBlendRotations[i], blendStr,ref q);
            inBones.smNodeCurrentRotations[i] = q;
            // A node with no rotation key keeps the zero quaternion from initBones, which
            // m_quatF_set_matF turns into an identity rotation.
            QuatF_setMatrix(inBones.smNodeCurrentRotations[i],ref inBones.mNodeTransforms[i]);
            interpolateP(inBones.smNodeCurrentTranslations[i], mNodeBlendTranslations[i], blendStr, ref interpP);
            inBones.smNodeCurrentTranslations[i] = interpP;
            // The translation goes into the right column after the rotation is written, because
            // m_quatF_set_matF zeroes that column.
            inBones.mNodeTransforms[i].m[3] = inBones.smNodeCurrentTranslations[i].x; 
            inBones.mNodeTransforms[i].m[7] = inBones.smNodeCurrentTranslations[i].y; 
            inBones.mNodeTransforms[i].m[11] = inBones.smNodeCurrentTranslations[i].z;       
            // Scale is applied last to the local matrix, so it multiplies only the rotation
            // columns.
            matScale(inBones.mNodeScales[i], ref inBones.mNodeTransforms[i]);
            if(mes.nodes[i].parentIndex >= 0)
            {
                // The struct copy would still share m with the target, so the array is cloned;
                // MatrixF_mul can then write into the node's own array while reading the
                // unmodified local matrix.
                MATRIXF tmpmat = inBones.mNodeTransforms[i]; 
                tmpmat.m = (float[])inBones.mNodeTransforms[i].m.Clone();

                MatrixF_mul(inBones.mNodeTransforms[mes.nodes[i].parentIndex],tmpmat, ref inBones.mNodeTransforms[i]);            
            }
        }   //for i nodes
       
    }
    /// <summary>
    /// Poses the skeleton for one frame: clamps the frame, walks the track slots in file order so
    /// the rotation, translation and scale counters step through their key blocks, and then
    /// rebuilds all node matrices. ani arrives by value, so a change to its keyframeNum here is not
    /// seen by the caller, while the key arrays it refers to are shared.
    /// </summary>
    private void  KAnimUpdateBones(DorberaAnim ani, DorberaAniMesh mes, int frame, ref dorberaBoneInfoStruct inBones)
    {
        int i;
        int rotNum,tranNum,scaleNum;
        POINT3F[] nodeTrans;
        rotNum = tranNum = scaleNum = 0;
        QUATF[] nodeRots;
        float blendStr = 0.5f;//currently always 0.5f;
       
        // Example: with 30 keyframes, a requested frame of 40 becomes 29 and -3 becomes 0.
        if (ani.keyframeNum != frame) 
        {  
            ani.keyframeNum = frame; 
            if (ani.keyframeNum >= ani.seq.numKeyframes)                                                                                                                                                                         
            {  
                ani.keyframeNum = ani.seq.numKeyframes - 1;
            } 
            else if (ani.keyframeNum < 0) 
            {  
                ani.keyframeNum = 0;
            }          
        }                
        // These hold references to the current arrays, not copies, and calcBones later receives
        // them as its blend targets.
        nodeRots = inBones.smNodeCurrentRotations;
        nodeTrans = inBones.smNodeCurrentTranslations;
        int sz_nodeMap = ani.sz_nodeMap;
        for (i = 0; i < sz_nodeMap; i++) 
        {//rotations,translations,scales storage
            if(i < ani.sz_nodeMap)
            {
                boneRotate(i, ref rotNum, ref inBones.smNodeCurrentRotations, inBones.smNodeCurrentRotationOverrides,ani);
                boneTranslate(i, ref tranNum,ref inBones.smNodeCurrentTranslations, inBones.baseOverridePos,ani);
                boneScale(i, ref scaleNum, ref inBones.mNodeScales,ani);
            }
        }  
        calcBones(mes, ref inBones, nodeTrans, nodeRots, blendStr);
    }
    /// <summary>
    /// Linear-blend skinning of mesh[0]. Each weight entry transforms the unchanged initial vertex
    /// and normal by its bone's posed matrix, scales them by the weight and adds them into the
    /// vertex. Entries for one vertex must be consecutive, because the running sum is reset
    /// whenever the vertex index differs from the previous entry's. Results go to the mesh arrays
    /// and are copied into the output buffers of inBones.
    /// </summary>
    private void calcWeights(DorberaAniMesh mes, ref dorberaBoneInfoStruct  inBones)
    {
        int i = 0;   
        POINT3F verts = new POINT3F();
        POINT3F norms = new POINT3F();
        int vertexInd = 0;
		int oldVind = -1; // assume -1 cant be a vertex index
        int nodeInd=0;
        // A cache for this call holding one skin matrix per bone slot, computed on the first entry
        // that uses the slot.
        bool[] mat_visited = new bool[mes.mesh[0].sz_nodeIndex];
        MATRIXF[] new_mat = new MATRIXF[mes.mesh[0].sz_nodeIndex];
        float ftmp = 0;
        for (i=0; i < (mes.mesh[0].sz_weightbone); i++)
        {
		    // Each matrix gets its 16 floats only when first needed, so only bone slots that
		    // appear in weight entries are built.
		    if(new_mat[mes.mesh[0].boneIndex[i]].m == null) 
            {
                new_mat[mes.mesh[0].boneIndex[i]].m = new float[16];
                mat_visited[mes.mesh[0].boneIndex[i]] = false;                                  
            }
			if(! mat_visited[mes.mesh[0].boneIndex[i]]){
				 nodeInd = mes.mesh[0].nodeIndex[mes.mesh[0].boneIndex[i]];       
                 // The skin matrix is the node's posed matrix times the bone's initial transform,
                 // so an initial vertex is first moved by the initial transform and then by the
                 // current pose.
                 MatrixF_mul(inBones.mNodeTransforms[nodeInd],  mes.mesh[0].initialTransforms[mes.mesh[0].boneIndex[i]],ref new_mat[mes.mesh[0].boneIndex[i]]);
                 mat_visited[mes.mesh[0].boneIndex[i]] = true;
			}
            vertexInd = mes.mesh[0].vertexIndex[i];		    
            MatrixF_mulP(new_mat[mes.mesh[0].boneIndex[i]],  mes.mesh[0].initialVerts[vertexInd],ref verts);
            MatrixF_mulV(new_mat[mes.mesh[0].boneIndex[i]],  mes.mesh[0].initialNorms[vertexInd],ref norms);
            // Weighting example: entries with weights 0.25 and 0.75 that map vertex 7 to (4,0,0)
            // and (0,8,0) add (1,0,0) and (0,6,0); after the axis swap below, the vertex ends at
            // (1,0,6).
            verts.x = verts.x * mes.mesh[0].weight[i];
            verts.y = verts.y * mes.mesh[0].weight[i];
            verts.z = verts.z * mes.mesh[0].weight[i];
            norms.x = norms.x * mes.mesh[0].weight[i];
            norms.y = norms.y * mes.mesh[0].weight[i];
            norms.z = norms.z * mes.mesh[0].weight[i];                    
            // This relies on consecutive ordering; vertexInd is never -1, so the first entry
            // always clears its vertex.
            if (vertexInd != oldVind) {           //Different vertex
                mes.mesh[0].verts[vertexInd].x = 0;  //clear the vertex so we can build it
                mes.mesh[0].verts[vertexInd].y = 0;
                mes.mesh[0].verts[vertexInd].z = 0;
                mes.mesh[0].norms[vertexInd].x = 0;  //clear the vertex so we can build it
                mes.mesh[0].norms[vertexInd].y = 0;
                mes.mesh[0].norms[vertexInd].z = 0;
            }
            mes.mesh[0].verts[vertexInd].x += verts.x;
            mes.mesh[0].verts[vertexInd].z += verts.y; // Model Y and Z are swapped
            mes.mesh[0].verts[vertexInd].y += verts.z; // 
            
            mes.mesh[0].norms[vertexInd].x += norms.x;
            mes.mesh[0].norms[vertexInd].z += norms.y; // Model Y and Z are swapped
            mes.mesh[0].norms[vertexInd].y += norms.z; // 
            // The normal is rescaled to unit length after each addition, so every later entry adds
            // to a sum that is already normalised; a zero sum is left as it is to avoid dividing
            // by zero.
            ftmp = mes.mesh[0].norms[vertexInd].x * mes.mesh[0].norms[vertexInd].x +
                   mes.mesh[0].norms[vertexInd].y * mes.mesh[0].norms[vertexInd].y +
                   mes.mesh[0].norms[vertexInd].z * mes.mesh[0].norms[vertexInd].z;
            if(ftmp != 0)
            {
                ftmp = 1.0f / Mathf.Sqrt(ftmp);
                mes.mesh[0].norms[vertexInd].x *= ftmp;
                mes.mesh[0].norms[vertexInd].y *= ftmp;
                mes.mesh[0].norms[vertexInd].z *= ftmp;
            }
            // Copying on every entry leaves the buffers holding the vertex's final sum once its
            // last entry is processed.
            inBones.verts[vertexInd].x = mes.mesh[0].verts[vertexInd].x;
            inBones.verts[vertexInd].y = mes.mesh[0].verts[vertexInd].y;
            inBones.verts[vertexInd].z = mes.mesh[0].verts[vertexInd].z;
            inBones.norms[vertexInd].x = mes.mesh[0].norms[vertexInd].x;
            inBones.norms[vertexInd].y = mes.mesh[0].norms[vertexInd].y;
            inBones.norms[vertexInd].z = mes.mesh[0].norms[vertexInd].z;
            oldVind = vertexInd;  //Save the last one          
         }//for 
    }
    /// <summary>
    /// Bones must be posed before skinning, because calcWeights reads mNodeTransforms.
    /// ani.keyframeNum is passed as the frame, so the clamp in KAnimUpdateBones leaves it as
    /// KAniAnimate set it.
    /// </summary>
    private void KAnimUpdateSkin(DorberaAnim ani, DorberaAniMesh mes, ref dorberaBoneInfoStruct inBones)
    {
        KAnimUpdateBones(ani, mes, ani.keyframeNum, ref inBones);
        calcWeights(mes,ref  inBones);
    }
    /// <summary>
    /// Turns a millisecond clock into a keyframe and re-skins only when that frame differs from the
    /// current one, returning true when new vertex data is ready. Only SkinMeshType meshes are
    /// handled; any other type returns false.
    /// </summary>
    private bool  KAniAnimate(DorberaAnim ani, DorberaAniMesh mes, Int64 mstime, ref dorberaBoneInfoStruct inBones) 
    {
        if (mes.meshType == (int)KE_MESHTYPES.SkinMeshType)
        {       
            int lframe = 0;
            // On the first call, BeginFrameTime of 0 means playback has not started, so the start
            // is set back by the time of the current keyframe.
            if (inBones.BeginFrameTime == 0) 
            {
                inBones.BeginFrameTime = mstime - (Int64)(ani.keyframeNum / ani.seq.FramesPerSecond);
            }
            // Timing is taken from inBones rather than from the loaded sequence, so initBones must
            // already have copied it.
            ani.seq.BeginFrameTime = inBones.BeginFrameTime;
            ani.seq.lenInTime = inBones.lenInTime;
            ani.seq.FramesPerSecond = inBones.FramesPerSecond;
            // Cyclic example: 30 keyframes over 1000 ms give 0.03 frames per ms; 1250 ms after the
            // start, 1250 % 1000 = 250, and 250 * 0.03 = 7.5 truncates to frame 7.
            if (ani.seq.flags == (uint)KE_STUFF.KE_CyclicAnimation)
            {
                 lframe = (int)(((mstime - ani.seq.BeginFrameTime) % (ani.seq.lenInTime)) * ani.seq.FramesPerSecond);              
            }
            else 
            {
                // Non-cyclic: elapsed time is not wrapped, so frames computed after the end run
                // past it and are clamped below.
                lframe = (int)((mstime - ani.seq.BeginFrameTime) *  ani.seq.FramesPerSecond);
            }	
             if(lframe == inBones.lastframeNum)return false;
            if(!inBones.playAnimForward)
            {
                // Reverse play mirrors the frame: frame 7 of 30 becomes 23, and frame 0 becomes
                // 30, which the wrap below turns into 0 for cyclic play or 29 otherwise.
                lframe = ani.seq.numKeyframes - lframe;
            }
		    if(ani.keyframeNum != lframe) 
            {               
                if(lframe >= (ani.seq.numKeyframes))
                {
                    if (ani.seq.flags == (uint)KE_STUFF.KE_CyclicAnimation) 
                    { 
                        lframe = 0;                      
                    }else
                    {
                        lframe  = ani.seq.numKeyframes - 1;                       
                    }                            
                } 
                else if (lframe < 0)
                {
                    lframe= 0;
                }
                // Checked again because wrapping or clamping can land back on the current frame.
                if (ani.keyframeNum != lframe) 
                {                
                    ani.keyframeNum = lframe; 
                    KAnimUpdateSkin(ani,mes, ref inBones);
                    return true;
                }
            }
        }
        return false;
    } 
    //-----------Loadout--------
    private bool LoadAnimation(string filename, DorberaAniMesh mes)
    {
        // Reads one animation file and stores it in anis[0]. Fields are read in a fixed order:
        // header counts, track names, key arrays, one sequence, then the per-slot flags; any
        // change to the file layout must keep this order. Returns false when the file is missing
        // or when a track name has no node in mes.
        if(File.Exists(filename))
        {
             FileStream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
             BinaryReader r = new BinaryReader(fileStream);
             bool allOK = true;
             int len = 0;             
             DorberaAnim ani = new DorberaAnim();
             // The array is created before the track names are checked, so a later failure leaves
             // anis allocated with a default entry in slot 0.
             if (anis == null)
             {
                anis = new DorberaAnim[1];
             }
             ani.version = r.ReadInt32();            
             // This reader reads a single sequence, whatever numSeq holds.
             ani.numSeq = r.ReadInt32();
             ani.sz_nodeMap = r.ReadInt32();           
             ani.numNodeRots = r.ReadInt32();
             ani.numNodeTrans = r.ReadInt32();
             ani.numNodeUniformScales = r.ReadInt32();
             ani.numNodeAlignedScales = r.ReadInt32();
             ani.numNodeArbitraryScales = r.ReadInt32();            
             
            ani.nodeMap = new int[ani.sz_nodeMap];
            ani.names = new string[ani.sz_nodeMap];           
            for(int i = 0; i < ani.sz_nodeMap; i++)
            {              
                len = r.ReadInt32();
                // The length counts characters decoded with BinaryReader's default UTF-8 encoding,
                // not bytes.
                string name = new string(r.ReadChars(len));                 
                // Names resolve to a node in two steps: from text to a name table index, then from
                // that index to the first node that uses it.
                int nameIndex = KAnimGetNameIndex(name, mes);
                int node = KAnimFindNode(nameIndex, mes);
                // A single unmatched name aborts the whole load and closes the file.
                if(node < 0) 
                {                
                    allOK = false;
                    break;
                }                
                ani.nodeMap[i] = node;  
                ani.names[i] = name;                             
            }
            if(!allOK )
            {
                r.Close();
                fileStream.Close();
                Debug.LogError("Error!!! KAnimGetNameIndex");
                return allOK;
            }
            if( ani.numNodeRots > 0)
            {
                // Keys are stored as signed 16-bit fractions of 32767, so 32767 reads as 1.0 and
                // 16384 as about 0.50002.
                float div = 32767f;
                ani.nodeRotations = new QUATF[ani.numNodeRots];
                //read in shorts in x,y,z,w order
                for(int i = 0; i < ani.numNodeRots; i++)
                {                                      
                    Int16 qx =r.ReadInt16();
                    Int16 qy =r.ReadInt16();
                    Int16 qz =r.ReadInt16();
                    Int16 qw =r.ReadInt16();
                    QUATF tmp = new QUATF(); 

                    tmp.x = qx/div;
                    tmp.y = qy/div;
                    tmp.z = qz/div;
                    tmp.w = qw/div;
                    ani.nodeRotations[i] = tmp;

                }            
            }
            //read in translations
            if( ani.numNodeTrans > 0)
            {                
                ani.nodeTranslations = new POINT3F[ani.numNodeTrans];
                for(int i = 0; i < ani.numNodeTrans; i++)
                {                   
                    POINT3F tmp = new POINT3F();
                    tmp.x =r.ReadSingle();
                    tmp.y =r.ReadSingle();
                    tmp.z =r.ReadSingle();                  
                    ani.nodeTranslations[i] = tmp;
                }
                                
            }
            if( ani.numNodeUniformScales > 0)
            {  
                ani.nodeUniformScales = new float[ani.numNodeUniformScales];                
                for(int i = 0; i < ani.numNodeUniformScales; i++)
                {
                    float tmp = r.ReadSingle();
                    ani.nodeUniformScales[i] = tmp;
                }            
            }
            if( ani.numNodeAlignedScales > 0)
            {  
                ani.nodeAlignedScales = new POINT3F[ani.numNodeAlignedScales];
                for(int i = 0; i < ani.numNodeAlignedScales; i++)
                {                   
                    POINT3F tmp = new POINT3F();
                    tmp.x = r.ReadSingle();
                    tmp.y =r.ReadSingle();
                    tmp.z =r.ReadSingle();
                    ani.nodeAlignedScales[i] = tmp;
                } 
            }
            if( ani.numNodeArbitraryScales > 0)
            {  
                // Arbitrary scales are stored as all their rotations first, using the same 16-bit
                // encoding, followed by all their factor triples.
                float div = 32767f;
                ani.nodeArbitraryScaleRots = new QUATF[ani.numNodeArbitraryScales];
                for(int i = 0; i < ani.numNodeArbitraryScales; i++)
                {                    
                    Int16 qx = r.ReadInt16();
                    Int16 qy = r.ReadInt16();
                    Int16 qz = r.ReadInt16();
                    Int16 qw = r.ReadInt16();
                    QUATF tmp = new QUATF(); 
                    tmp.x = qx/div;
                    tmp.y = qy/div;
                    tmp.z = qz/div;
                    tmp.w = qw/div;
                    ani.nodeArbitraryScaleRots[i] = tmp;

                }
                ani.nodeArbitraryScaleFactors = new POINT3F[ani.numNodeArbitraryScales];
                for(int i = 0; i < ani.numNodeArbitraryScales; i++)
                {                   
                    POINT3F tmp = new POINT3F();
                    tmp.x = r.ReadSingle();
                    tmp.y =r.ReadSingle();
                    tmp.z = r.ReadSingle();
                    ani.nodeArbitraryScaleFactors[i] = tmp;
                }
            }
            //----sequence--
            len = (int)r.ReadUInt32();
            // The sequence name's length is read as unsigned and cast to int before the characters
            // are read.
            ani.seq.seqname = new string(r.ReadChars(len));
            ani.seq.flags = r.ReadUInt32();
            ani.seq.numKeyframes = r.ReadInt32();
            ani.seq.duration = r.ReadSingle();
            ani.seq.baseRotation= r.ReadInt32();
            ani.seq.baseTranslation= r.ReadInt32();
            ani.seq.baseScale= r.ReadInt32();                     

            // Three flags per slot, interleaved as rotation, translation and scale, one byte each.
            ani.rotNode = new bool[ani.sz_nodeMap];
            ani.transNode = new bool[ani.sz_nodeMap];
            ani.scaleNode = new bool[ani.sz_nodeMap];
            for (int i = 0; i < ani.sz_nodeMap; i++) 
            {
                ani.rotNode[i] = r.ReadBoolean();
                ani.transNode[i] = r.ReadBoolean();
                ani.scaleNode[i] = r.ReadBoolean();                
            }                       
            r.Close();
            fileStream.Close();
             
            ani.seq.BeginFrameTime = 0;
            // Frames per millisecond: 30 keyframes with a duration of 1.0 give 30 / 1.0 * 0.001 =
            // 0.03, and lenInTime comes to about 1000 ms, truncated to an int.
            ani.seq.FramesPerSecond = ani.seq.numKeyframes / ani.seq.duration * 0.001f;
            ani.seq.lenInTime = (int)(ani.seq.numKeyframes / ani.seq.FramesPerSecond);
            // Overwrites any animation loaded earlier.
            anis[0] = ani;
            return allOK;
        }
        return false;
    }
    /// <summary>
    /// Reads the mesh header, nodes, materials, name table and mesh blocks from the stream in that
    /// fixed order; the caller owns the reader and closes it.
    /// </summary>
    private DorberaAniMesh loadDorberaMesh(BinaryReader r)
     {
        /* Loads the model from the stream */
        DorberaAniMesh km = new DorberaAniMesh();                  
        int  version = r.ReadInt32(); 
        Debug.Log("version" + version); 
        km.meshType = r.ReadInt32();       
        km.materialcount = r.ReadUInt32();       
        km.numNames = r.ReadInt32();       
        km.numNodes = r.ReadInt32();
        km.mesh_sz =  r.ReadInt32();
        // More than one mesh block is logged as an error but still loaded; only mesh[0] is used
        // later.
        if(km.mesh_sz > 1)
        {
            Debug.LogError("!!!!!!!!!!!! mesh_sz ["+ km.mesh_sz +"] !!!!!!!!!!!!"); 

        }               
        km.nodes = new KRIANODE[km.numNodes];
        km.baseNodeTranslations = new POINT3F[km.numNodes];
        km.baseNodeRotations = new QUATF[km.numNodes];
        
        //Start with the node
        km.mNodeScales = new POINT3F[km.numNodes];        
        for (int i=0; i < km.numNodes; i++)
        {
            km.nodes[i].nameIndex = r.ReadInt32();
            km.nodes[i].parentIndex = r.ReadInt32();
            km.baseNodeRotations[i].x =  r.ReadSingle();       
            km.baseNodeRotations[i].y =  r.ReadSingle();       
            km.baseNodeRotations[i].z =  r.ReadSingle();       
            km.baseNodeRotations[i].w =  r.ReadSingle();       
            km.baseNodeTranslations[i].x =  r.ReadSingle();                      
            km.baseNodeTranslations[i].y =  r.ReadSingle();                      
            km.baseNodeTranslations[i].z =  r.ReadSingle();
            // Every node starts at unit scale.
            km.mNodeScales[i].z = 1.0f;
            km.mNodeScales[i].y = 1.0f;
            km.mNodeScales[i].x = 1.0f;            
        }
        km.materialNames = new string[(int)km.materialcount];
        km.matFlags = new uint[(int)km.materialcount];
         for (int i=0; i < (int)km.materialcount; i++)
         {  
            // Strings are length-prefixed: an int character count followed by the characters.
            int len  = r.ReadInt32();      
            km.materialNames[i] = new string(r.ReadChars(len));
            km.matFlags[i]  = r.ReadUInt32();
         }   
        //base names
        km.names = new string[km.numNames];
        for (int i=0; i < km.numNames; i++)
        {
            int len = r.ReadInt32();     
            km.names[i] = new string(r.ReadChars(len));
        }
        //2D Mesh data
        km.mesh = new KRIAMESH[km.mesh_sz];
        for(int idx = 0; idx < km.mesh_sz; idx++)
        {
            readMeshData(r,ref km, idx);          
        }
        
       
        return km;
    }
    /// <summary>
    /// Reads one mesh block: counts, primitives, per-vertex data, indices and, for skinned meshes,
    /// bind matrices, the bone-to-node map and the weight entries. The per-vertex record grows with
    /// the mesh type, adding a second UV and a colour for Texture2CoordMeshType, so reading must
    /// use the type the file was written with.
    /// </summary>
    private void readMeshData(BinaryReader r, ref DorberaAniMesh km, int idx)
    {
        km.mesh[idx].numPrimOut  = r.ReadInt32();
        km.mesh[idx].numVerts   = r.ReadInt32();
        km.mesh[idx].szInd = r.ReadInt32();
        km.mesh[idx].sz_nodeIndex = r.ReadInt32();           
        km.mesh[idx].sz_weightbone = r.ReadInt32();       
        km.mesh[idx].sz_initialTransforms = r.ReadInt32(); 
        
        km.mesh[idx].prims = new Primitive[km.mesh[idx].numPrimOut];
        for (int i=0; i < km.mesh[idx].numPrimOut; i++)
        {
            km.mesh[idx].prims[i].start = r.ReadInt16();
            km.mesh[idx].prims[i].numElements = r.ReadInt16();
            km.mesh[idx].prims[i].matIndex = r.ReadInt32();
        }
        km.mesh[idx].verts = new POINT3F[km.mesh[idx].numVerts];
        km.mesh[idx].norms = new POINT3F[km.mesh[idx].numVerts];
        km.mesh[idx].tverts = new POINT2F[km.mesh[idx].numVerts];       
        
        if (km.meshType == (int)KE_MESHTYPES.Texture2CoordMeshType)
        {
            km.mesh[idx].tverts2 = new POINT2F[km.mesh[idx].numVerts];
            km.mesh[idx].vertColour = new UInt32[km.mesh[idx].numVerts];
        } 
        else if (km.meshType == (int)KE_MESHTYPES.SkinMeshType)
        {//first allocate and make copy of verts, then save all
            km.mesh[idx].initialVerts = new POINT3F[km.mesh[idx].numVerts];
            km.mesh[idx].initialNorms = new POINT3F[km.mesh[idx].numVerts];
        }
        //Load all data and save some if skin     
        for (int i=0; i < (km.mesh[idx].numVerts); i++)
        {
            // The file's second component goes into verts.z and its third into verts.y, swapping
            // those axes for display; normals are swapped the same way.
            km.mesh[idx].verts[i].x = r.ReadSingle();
            km.mesh[idx].verts[i].z = r.ReadSingle();
            km.mesh[idx].verts[i].y = r.ReadSingle();
            km.mesh[idx].norms[i].x = r.ReadSingle();
            km.mesh[idx].norms[i].z = r.ReadSingle();
            km.mesh[idx].norms[i].y = r.ReadSingle();                  
            km.mesh[idx].tverts[i].x = r.ReadSingle();       
            km.mesh[idx].tverts[i].y = r.ReadSingle();            
            if (km.meshType == (int)KE_MESHTYPES.Texture2CoordMeshType)
            {
                km.mesh[idx].tverts2[i].x = r.ReadSingle();       
                km.mesh[idx].tverts2[i].y = r.ReadSingle();       
                km.mesh[idx].vertColour[i] = r.ReadUInt32();            
            }
            else if (km.meshType == (int)KE_MESHTYPES.SkinMeshType)
            {//Save the vertex and its normal into readmesh
                // The skin copies swap back, so initialVerts and initialNorms keep the file's
                // order, which the bone matrices are applied in; calcWeights swaps again when it
                // accumulates.
                km.mesh[idx].initialVerts[i] = new POINT3F { x = km.mesh[idx].verts[i].x, y = km.mesh[idx].verts[i].z, z = km.mesh[idx].verts[i].y };
                km.mesh[idx].initialNorms[i] = new POINT3F { x = km.mesh[idx].norms[i].x, y = km.mesh[idx].norms[i].z, z = km.mesh[idx].norms[i].y };
            }
        }
        km.mesh[idx].indices = new ushort[km.mesh[idx].szInd];       
        for (int i=0; i < km.mesh[idx].szInd; i++)
        {              
            km.mesh[idx].indices[i] = r.ReadUInt16();
                
        }
        if (km.meshType == (int)KE_MESHTYPES.SkinMeshType) 
        {   
            km.mesh[idx].initialTransforms = new MATRIXF[km.mesh[idx].sz_initialTransforms];
            for (int i=0; i < km.mesh[idx].sz_initialTransforms; i++)
            {
                km.mesh[idx].initialTransforms[i].m  = new float[16];
                for(int j = 0; j < 16; j++)
                {
                    km.mesh[idx].initialTransforms[i].m[j] = r.ReadSingle();
                }
            }
            km.mesh[idx].nodeIndex = new int[km.mesh[idx].sz_nodeIndex];
            for (int i=0; i < km.mesh[idx].sz_nodeIndex; i++)
            {
				km.mesh[idx].nodeIndex[i] = r.ReadInt32();
            }
            km.mesh[idx].boneIndex = new int[km.mesh[idx].sz_weightbone];
            km.mesh[idx].vertexIndex = new int[km.mesh[idx].sz_weightbone];
            km.mesh[idx].weight = new float[km.mesh[idx].sz_weightbone];
            // Weight entries are stored interleaved as bone slot, vertex and weight.
            for (int i=0; i < km.mesh[idx].sz_weightbone; i++)
            {
				km.mesh[idx].boneIndex[i] = r.ReadInt32();
                km.mesh[idx].vertexIndex[i] = r.ReadInt32();
				km.mesh[idx].weight[i] = r.ReadSingle(); 
            }       
        }
    }
    /// <summary>
    /// Opens the mesh file, loads it into myMesh and closes it; returns true only when the file
    /// exists and the mesh array was created. A mesh_sz of zero still creates an empty array and
    /// counts as success.
    /// </summary>
    bool buildMesh(string kmfFileName)
    {
        bool allOK = false;
        if(File.Exists(kmfFileName))
        {
            FileStream fileStream = new FileStream(kmfFileName , FileMode.Open, FileAccess.Read);
            BinaryReader r = new BinaryReader(fileStream);  
            myMesh = loadDorberaMesh(r);
            if(myMesh.mesh != null)allOK = true;        
            r.Close();
            fileStream.Close();
        }
        return allOK;
    }
    /// <summary>
    /// Sizes all pose arrays from myMesh and the vertex buffers from mesh[0], so it must run after
    /// buildMesh; playback timing is taken from anis[0] when an animation has been loaded.
    /// </summary>
    void initBones(ref dorberaBoneInfoStruct inBones) 
    {
        int i;
        inBones.smNodeCurrentRotations = new QUATF[myMesh.numNodes];
        inBones.smNodeCurrentTranslations = new POINT3F[myMesh.numNodes];
        inBones.mNodeScales = new POINT3F[myMesh.numNodes];
        inBones.mNodeTransforms = new MATRIXF[myMesh.numNodes];
        for(i = 0; i < myMesh.numNodes; i++) 
        {
            // Every transform needs its own 16-float array, because the matrix helpers write into
            // m rather than allocating one.
            inBones.mNodeTransforms[i].m  = new float[16];
            inBones.mNodeScales[i].z = 1.0f;
            inBones.mNodeScales[i].y = 1.0f;
            inBones.mNodeScales[i].x = 1.0f;
            
        }
        inBones.verts = new Vector3[myMesh.mesh[0].numVerts];
        inBones.norms = new Vector3[myMesh.mesh[0].numVerts];
        // All-zero overrides mean no override in boneRotate.
        inBones.smNodeCurrentRotationOverrides = new QUATF[myMesh.numNodes];       
         
        inBones.baseOverridePos = new POINT3F();
        inBones.BeginFrameTime = 0;
        inBones.lenInTime = 0;
        inBones.FramesPerSecond = 0;
        // playAnimForward set to true plays frames upward from 0.
        inBones.lastframeNum = 0; 
        inBones.playAnimForward = true;
        if (anis != null)
        {
            inBones.lenInTime = anis[0].seq.lenInTime;
            inBones.FramesPerSecond = anis[0].seq.FramesPerSecond;       
        }
    }
    /// <summary>
    /// Loads the mesh, then the animation, then the bone state; the animation lookup needs the
    /// mesh's names, and initBones needs both. The paths are relative, so File.Exists resolves them
    /// against the process working directory. initBones runs even when the animation fails to load.
    /// </summary>
    void Start() 
    {

        if (buildMesh("Assets/kmf/ixlenias/teella/teella.kmf")) 
        {
            Debug.Log("buildMeshHURRA!!");
            if(LoadAnimation("Assets/kmf/ixlenias/animations/female/root.kaf", myMesh)) 
            {
                Debug.Log("LoadAnimation HURRA!!");
            } 
            else 
            {
                Debug.Log("LoadAnimation meh");
            }
            initBones(ref myBones);
        }
        else
        {
            Debug.Log("meh");
        }

    }
     /// <summary>
     /// Runs on Unity's fixed timestep and does nothing until an animation array exists.
     /// </summary>
     void FixedUpdate()
     {

        if (anis != null && anis.Length > 0)
        {
            // Game time in whole milliseconds, the unit that KAniAnimate and the loaded timing
            // use.
            Int64 mstime = (Int64)(Time.time * 1000f );            
            bool newFrame = KAniAnimate(anis[0],myMesh,mstime,ref myBones);
            if (newFrame) 
            {                    
                // Reading MeshFilter.mesh gives this object its own mesh instance in Unity; the
                // whole arrays are assigned by index, so that mesh's vertex order and count must
                // match mesh[0].
                MeshFilter mf = (MeshFilter)GetComponent(typeof(MeshFilter));                
                Mesh mesh = mf.mesh;
                mesh.vertices = myBones.verts;
                mesh.normals = myBones.norms;                                    
            }
        }
    }	
}
