using UnityEngine;
using System.Collections;

public partial class KWASAnimate : MonoBehaviour
{
    // also called by getKW and setUpSelectRootAni while kw is not set: finds the engine and the character's parts,
    // then (as KWASAni) waits for the KMF key before the mesh is loaded
    void Start()
    {
        if (kw != null)
        {
            return;
        }
        ks = (IxleniaSelect)GameObject.Find("_PlayerSelect").GetComponent(typeof(IxleniaSelect));
        kw = (KWASEngine)GameObject.Find("_KWAS_GameObj").GetComponent(typeof(KWASEngine));
        ka = (IxleniaAttack)GetComponent(typeof(IxleniaAttack));
        kc = (IxleniaControls)GetComponent(typeof(IxleniaControls));
        ksnd = (SOLTANIASound)GetComponent(typeof(SOLTANIASound));
        MeshFilter filter = (MeshFilter)GetComponent(typeof(MeshFilter));
        theMesh = filter.mesh;
        StartCoroutine(loadKMF());
    }

    // waits for the KMF key, then loads the mesh and its animations and mounts what the inspector names
    IEnumerator loadKMF()
    {
        while (!ks.hasKMFKey())
        {
            yield return new WaitForSeconds(1);
        }
        loadMesh();
    }

    // what the key lets run: the mesh, its animations and the mounts
    void loadMesh()
    {
        meshType = kw.loadKMF(kmfPath + kmfFile + ".kmf");
        meshIndex = kw.getMeshIndex(meshType);
        kafIndex = kw.LoadAnimation(meshType, kafPath, "root");
        if (weaponMountName != null && weaponMountName.Length > 0)
        {
            weaponMountIDX = getNodeIdx(weaponMountName);
        }
        if (mntObj != null && mntNames != null)
        {
            for (int i = 0; i < mntObj.Length && i < mntNames.Length; i++)
            {
                if (mntObj[i] != null)
                {
                    int m = mount(mntObj[i].transform, mntNames[i]);
                    if (mntObj[i].name.Equals("sheth"))
                    {
                        shethMountIDX = m;
                    }
                    else if (mntObj[i].GetComponent(typeof(WeaponSummon)))
                    {
                        summonMountIDX = m;
                    }
                }
            }
        }
        inited = true;
    }
}
