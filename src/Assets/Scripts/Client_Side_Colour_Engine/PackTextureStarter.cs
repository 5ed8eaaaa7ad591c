/*
 * Waits until the engine no longer reports work in progress under this object's name, then does
 * one of two things. If the engine already holds materials, UVs and submesh triangles under that
 * name, it reuses them. Otherwise it packs this object's textures itself and stores the result for
 * later objects with the same name. Start finds the engine and the optional texture tracker by
 * scene object name, then starts the coroutine. Materials produced by packing are registered with
 * the tracker when one exists. Turning off useSharedCheck packs every instance on its own.
 */
using UnityEngine;
using System.Collections;

public class PackTextureStarter : MonoBehaviour {

	private TextureTracker tt;
	private KWASEngine cque;
	public bool useSharedCheck = true;
	public ColourEngine.TEXSIZE textureSize = ColourEngine.TEXSIZE.NONE;

	private void Start () {

		GameObject tobj = GameObject.Find("_KWAS_GameObj");

		// Without the engine object nothing is packed and no coroutine starts, whereas the tracker
		// lookup below may fail without stopping anything.
		if(!tobj) {
			return;
		}
		cque = (KWASEngine)tobj.GetComponent(typeof(KWASEngine));

		tobj = GameObject.Find("_PlayerSelect");

		if(tobj) {
			tt = (TextureTracker)tobj.GetComponent(typeof(TextureTracker));
		}
		StartCoroutine(doSharedCheck());
	}
	
	private IEnumerator doSharedCheck()
	{
		// Polls every 0.1 s while the engine reports this name as in progress, so an object waits
		// for an earlier one's stored result rather than packing alongside it.
		while(cque.clrIsSharedInProgress(gameObject.name)) {
			yield return new WaitForSeconds(0.1f);
		} 
		MeshRenderer mr = (MeshRenderer)GetComponent(typeof(MeshRenderer));
		if(useSharedCheck) {
			Material[] m = cque.clrGetSharedMaterials(gameObject.name);
			// A non-null array means results are stored under this name, so the mesh is rebuilt
			// from the stored submesh count, triangles and UVs to match the shared materials.
			if(m != null) {
				mr.sharedMaterials = m;
				MeshFilter mf = (MeshFilter)gameObject.GetComponent(typeof(MeshFilter));
				int tsubMeshCount = 0;
				Vector2[] tuvs = null;
				int[][] ttriangles = null;
				cque.clrGetSharedInfo(gameObject.name, out tsubMeshCount,out tuvs,out ttriangles);

				mf.mesh.subMeshCount = tsubMeshCount;
				for(int i = 0; i < tsubMeshCount; i++) {
					mf.mesh.SetTriangles(ttriangles[i],i);				
				}
				mf.mesh.uv = tuvs;
			}
			else {
				PackTexture optIt = (PackTexture)gameObject.GetComponent(typeof(PackTexture));
				if(optIt) {
					// Called before packing, and before clrSetSharedInfo and clrSetShared store
					// the results.
					cque.clrAddToShared(gameObject.name);
				
					Material[] mv = mr.materials;
				
					// One flag per material, all false, passed to optimizeTex together with the
					// chosen texture size.
					bool[] popb = new bool[mv.Length];
					for(int i = 0; i < mv.Length; i++) {
						popb[i] = false;
					}
				
					optIt.optimizeTex(textureSize, popb);	
				
					MeshFilter mf = (MeshFilter)gameObject.GetComponent(typeof(MeshFilter));
								
					// Triangles are read back per submesh after optimizeTex so the stored copy
					// reflects the packed mesh.
					int[][] ttriangles = new int[mf.mesh.subMeshCount][];
					for(int i = 0; i < mf.mesh.subMeshCount; i++) {
						ttriangles[i] = mf.mesh.GetTriangles(i);	
					}
									
					cque.clrSetSharedInfo(gameObject.name, mf.mesh.subMeshCount,mf.mesh.uv,ttriangles);
					cque.clrSetShared(gameObject.name, mr.materials);
					
					if(tt) {
						for(int i = 0; i < mr.materials.Length; i++) {
							tt.addMaterial(gameObject, mr.materials[i]);
						}
                    }
				}
			}
		}
		else {
			// Same packing, with nothing read from or written to the engine's shared store.
			PackTexture optIt = (PackTexture)gameObject.GetComponent(typeof(PackTexture));
			if(optIt) {
				Material[] mv = mr.materials;
				
				bool[] popb = new bool[mv.Length];
				for(int i = 0; i < mv.Length; i++) {
					popb[i] = false;
				}
			
				optIt.optimizeTex(textureSize, popb);
								
				if(tt) {
					for(int i = 0; i < mr.materials.Length; i++) {
						tt.addMaterial(gameObject, mr.materials[i]);
					}
				}			
			}
		}
	}
}
