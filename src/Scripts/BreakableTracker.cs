using System.Collections;
using UnityEngine;

/// <summary>
/// Keeps track of breakables that are sent to it.  This provides us a
/// single point to determine which breakable (if any) the player's
/// weapons have hit for damage.
///
/// Iterates structs instead of instantiated components
/// and avoids the use of ToArray()
/// </summary>
public class BreakableTracker : MonoBehaviour
{

    /// <summary>
    /// One entry per registered object. At most one of fx and wall is set, with fx taking
    /// precedence.
    /// </summary>
    struct breakable_s
    {
        public UnityEngine.GameObject go;           // gameobject whose BreakableFX we're used to grab certain things
        public Bounds bbox;                         // world bounding box
        public Transform obj;                       // quick access to the transform (go.transform)
		public BreakableFX fx;
		public breakableWall wall;
    }


    ArrayList breakables = new ArrayList();

    /// <summary>
    /// Add a breakble to list.
    /// </summary>
    public void addBreakable(GameObject go)
    {
        breakable_s b = new breakable_s();
        b.go = go;
        b.obj = b.go.transform;
		// When an object has neither component, it is still listed, but applyDamage does nothing
		// to it.
		b.fx = go.GetComponent(typeof(BreakableFX)) as BreakableFX;
		
		if(b.fx == null)
		{
			b.wall = go.GetComponent(typeof(breakableWall)) as breakableWall;
		}
		else if(b.fx!=null && b.fx.solid!= null)
		{
			// some things allow us to break even if they don't have the breakableFX script
			// including the boss2b glass falling
            MeshFilter mf = (MeshFilter)(b.fx.solid.GetComponent(typeof(MeshFilter)));
            // Filled only when a BreakableFX with a solid is present; otherwise bbox keeps its
            // default.
            b.bbox = mf.mesh.bounds;
		}
	
		breakables.Add(b);
    }

    /// <summary>
    /// Remove a breakable from list.
    /// </summary>
    public void removeBreakable(GameObject go)
    {
        // Removes only the first matching entry, so a GameObject added twice stays listed once.
        for (int imax = breakables.Count, i = 0; i < imax; i++)
        {
            if (((breakable_s)breakables[i]).go == go)
            {
                breakables.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Gets the distance of a particular breakable object to the input position.
    /// If the breakable is already destroyed, a large value will be returned.
    /// </summary>
    float getDistance(int i, Vector3 pos)
    {
        if (i < breakables.Count)
        {
            return (((breakable_s)breakables[i]).obj.position - pos).magnitude;
        }
        // An index past the end reads as far away, so it falls outside any normal attack radius.
        return 500.0f;
    }
	
	public int getBreakableCount()
	{
		return breakables.Count;
	}
	
    /// <summary>
    /// attempts to apply damage to the breakable of the following index.
    /// applies to both our 'new' breakable system AND the 'old' breakable objects
    /// that are tied to the level's path (e.g. 'wall' objects)
    /// </summary>
    public void applyDamage(int i, Transform inTran, int dmg, float attackRadSqr)
    {
        // The radius is passed squared, so attackRadSqr 4 means within 2 units. Out-of-range
        // indices are ignored.
        if (i < breakables.Count && getDistance(i, inTran.position) < Mathf.Sqrt(attackRadSqr))
        {
			breakable_s bs = (breakable_s)breakables[i];
			if(bs.fx != null)
				bs.fx.breakIt(inTran, dmg);
			else if(bs.wall != null)
				bs.wall.applyDamage(dmg);
        }
    }
}
