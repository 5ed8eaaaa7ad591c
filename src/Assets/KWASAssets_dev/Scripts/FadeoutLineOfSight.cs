using UnityEngine;
using System.Collections.Generic;

// on "Player_Camera": whatever stands between the camera and its target is faded out, and shown again once it is out of the way
public class FadeoutLineOfSight : MonoBehaviour
{
	public float fadedOutAlpha = 0.3f;
	public int layerMask = Physics.DefaultRaycastLayers;

	Transform target;
	Dictionary<Renderer, Color> faded = new Dictionary<Renderer, Color>();

	public void setTarget(Transform inTarget)
	{
		target = inTarget;
	}

	void LateUpdate()
	{
		List<Renderer> inTheWay = new List<Renderer>();
		if (target)
		{
			Vector3 from = transform.position;
			Vector3 to = target.position + Vector3.up;
			Vector3 dir = (to - from).normalized;
			RaycastHit hit;
			while (Vector3.Dot(to - from, dir) > 0 && Physics.Linecast(from, to, out hit, layerMask))
			{
				Renderer r = hit.collider.renderer;
				if (r && !hit.transform.IsChildOf(target))
				{
					inTheWay.Add(r);
					if (!faded.ContainsKey(r))
					{
						faded[r] = r.material.color;
						Color c = r.material.color;
						c.a = fadedOutAlpha;
						r.material.color = c;
					}
				}
				from = hit.point + dir * 0.01f;
			}
		}
		foreach (Renderer r in new List<Renderer>(faded.Keys))
		{
			if (inTheWay.Contains(r))
				continue;
			if (r)
				r.material.color = faded[r];
			faded.Remove(r);
		}
	}

	void OnDisable()
	{
		foreach (KeyValuePair<Renderer, Color> f in faded)
		{
			if (f.Key)
				f.Key.material.color = f.Value;
		}
		faded.Clear();
	}
}
