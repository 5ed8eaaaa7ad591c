using UnityEngine;

public class ShieldUvAnimation : MonoBehaviour {

    public float	iSpeed;
    Material     mMaterial = null;
    float        mTime = 0.0F;
   // Use this for initialization
   void Start()
    {
    
        // renderer.material gives this renderer its own material copy, so only this object's
        // offset animates.
        mMaterial =  renderer.material;
        
        mTime = 0.0F;
    }
 

   // Update is called once per frame
    void Update()
    {
        if(renderer.enabled)
        {
            mTime += Time.deltaTime * iSpeed;
            // Mathf.Repeat wraps the offset into [0,1), so mTime 2.3 gives 0.3. Time does not
            // advance while the renderer is disabled.
            mMaterial.SetFloat("_Offset", Mathf.Repeat(mTime, 1.0F));
        }
    }
}
