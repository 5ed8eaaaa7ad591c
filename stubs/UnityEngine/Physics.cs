// Unity engine stand-in: colliders, ray tests against their bounds, the character controller on plain ground, rigidbodies (no simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public struct Bounds
	{
		Vector3 m_Center, m_Extents;
		public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }
		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
		public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
		public Vector3 min { get { return m_Center - m_Extents; } }
		public Vector3 max { get { return m_Center + m_Extents; } }
		/// <summary>Where a ray from outside enters the box: its distance and the face's normal.</summary>
		internal bool Enter(Ray ray, out float distance, out Vector3 normal)
		{
			distance = 0f; normal = Vector3.zero;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			Vector3 o = ray.origin, d = ray.direction, lo = min, hi = max;
			for (int axis = 0; axis < 3; axis++)
			{
				float oa = axis == 0 ? o.x : axis == 1 ? o.y : o.z, da = axis == 0 ? d.x : axis == 1 ? d.y : d.z;
				float la = axis == 0 ? lo.x : axis == 1 ? lo.y : lo.z, ha = axis == 0 ? hi.x : axis == 1 ? hi.y : hi.z;
				if (Math.Abs(da) < 1e-12f) { if (oa < la || oa > ha) return false; continue; }
				float t1 = (la - oa) / da, t2 = (ha - oa) / da;
				float sign = -1f;
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; sign = 1f; }
				if (t1 > tmin)
				{
					tmin = t1;
					normal = new Vector3(axis == 0 ? sign : 0f, axis == 1 ? sign : 0f, axis == 2 ? sign : 0f);
				}
				tmax = Math.Min(tmax, t2);
				if (tmin > tmax) return false;
			}
			if (tmin < 0f) return false;
			distance = tmin;
			return true;
		}
		public override string ToString() { return "Center: " + m_Center + ", Extents: " + m_Extents; }
	}

	public struct Ray
	{
		Vector3 m_Origin, m_Direction;
		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }
		public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
		public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
		public Vector3 GetPoint(float distance) { return m_Origin + m_Direction * distance; }
		public override string ToString() { return "Origin: " + m_Origin + ", Dir: " + m_Direction; }
	}

	public struct RaycastHit
	{
		Vector3 m_Point, m_Normal;
		float m_Distance;
		Collider m_Collider;
		public Vector3 point { get { return m_Point; } set { m_Point = value; } }
		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public Collider collider { get { return m_Collider; } internal set { m_Collider = value; } }
		public Transform transform { get { return m_Collider ? m_Collider.transform : null; } }
	}

	/// <summary>No simulation: collision and trigger messages come from the host. Ray and line casts test the colliders' bounds.</summary>
	public static class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2, DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		/// <summary>The nearest collider (active, enabled, on a layer in the mask) whose bounds the ray enters from outside within distance.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (Collider c in SceneQuery.Live<Collider>())
			{
				if (!c.enabled || ((1 << c.gameObject.layer) & layerMask) == 0) continue;
				float t; Vector3 n;
				if (!c.bounds.Enter(ray, out t, out n) || t > distance || (found && t >= hitInfo.distance)) continue;
				found = true;
				hitInfo = new RaycastHit { point = ray.GetPoint(t), normal = n, distance = t, collider = c };
			}
			return found;
		}
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask)
		{
			return Raycast(new Ray(start, end - start), out hitInfo, (end - start).magnitude, layerMask);
		}
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) { return Linecast(start, end, out hitInfo, DefaultRaycastLayers); }
		/// <summary>Nothing collides here anyway.</summary>
		public static void IgnoreCollision(Collider collider1, Collider collider2) { }
	}

	/// <summary>The live components of the scene (active objects, not destroyed), in scene order.</summary>
	internal static class SceneQuery
	{
		internal static IEnumerable<T> Live<T>() where T : Component
		{
			foreach (GameObject g in EngineHost.objects.ToArray())
			{
				if (!g.activeInHierarchy) continue;
				foreach (Component c in g.components.ToArray()) if (c is T && !c.destroyed) yield return (T)c;
			}
		}
		/// <summary>An axis-aligned world box around a local box of the transform.</summary>
		internal static Bounds World(Transform t, Vector3 center, Vector3 extents)
		{
			Vector3 s = t.lossyScale, e = new Vector3(Math.Abs(extents.x * s.x), Math.Abs(extents.y * s.y), Math.Abs(extents.z * s.z));
			Quaternion q = t.rotation;
			Vector3 ax = q * Vector3.right, ay = q * Vector3.up, az = q * Vector3.forward;
			var we = new Vector3(Math.Abs(ax.x) * e.x + Math.Abs(ay.x) * e.y + Math.Abs(az.x) * e.z,
				Math.Abs(ax.y) * e.x + Math.Abs(ay.y) * e.y + Math.Abs(az.y) * e.z,
				Math.Abs(ax.z) * e.x + Math.Abs(ay.z) * e.y + Math.Abs(az.z) * e.z);
			return new Bounds(t.TransformPoint(center), we * 2f);
		}
	}

	public class Collider : Component
	{
		bool isEnabled = true;
		public bool enabled { get { return isEnabled; } set { isEnabled = value; } }
		public bool isTrigger;
		/// <summary>The world-space box around the collider.</summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;
		public override Bounds bounds { get { return SceneQuery.World(transform, center, size * 0.5f); } }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
				return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f);
			}
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;
		/// <summary>The axis: 0 = x, 1 = y, 2 = z.</summary>
		public int direction = 1;
		public override Bounds bounds
		{
			get
			{
				float half = Math.Max(height * 0.5f, radius);
				return SceneQuery.World(transform, center, new Vector3(direction == 0 ? half : radius, direction == 1 ? half : radius, direction == 2 ? half : radius));
			}
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		public override Bounds bounds
		{
			get
			{
				Mesh m = sharedMesh;
				if (!m) { var f = (MeshFilter)GetComponent(typeof(MeshFilter)); if (f) m = f.sharedMesh; }
				return m ? SceneQuery.World(transform, m.bounds.center, m.bounds.extents) : base.bounds;
			}
		}
	}

	[Flags]
	public enum CollisionFlags { None = 0, Sides = 1, Below = 4 }

	public class ControllerColliderHit
	{
		public GameObject gameObject { get; internal set; }
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public Vector3 moveDirection { get; internal set; }
	}

	/// <summary>Moves on plain ground: the top of the highest solid collider below it, else the active terrain's height, else y = 0;
	/// one that starts inside a collider (its lower half in it) is pushed out on top at its first move.
	/// Nothing stops it sideways. In each physics step (after FixedUpdate, as the engine) it sends the trigger messages, to the
	/// trigger and to itself: OnTriggerEnter when its bounds start to overlap a trigger collider's, OnTriggerStay while they go
	/// on, OnTriggerExit when they stop; so does a body it carries (a child with a Rigidbody, as a kinematic body is in the engine)
	/// and any other body (a Rigidbody with a collider: a dropped item).</summary>
	public class CharacterController : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;
		public float height = 2f;
		public float stepOffset = 0.3f;
		CollisionFlags flags;
		float fallSpeed;
		[NonSerialized] bool moved;	// since it started (a copy starts anew)
		static readonly Dictionary<Collider, List<Collider>> inside = new Dictionary<Collider, List<Collider>>();	// what each mover (a controller, a body) touches

		public bool isGrounded { get { return (flags & CollisionFlags.Below) != 0; } }
		public CollisionFlags collisionFlags { get { return flags; } }
		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float r = radius * Math.Max(Math.Abs(s.x), Math.Abs(s.z)), half = Math.Max(height * Math.Abs(s.y) * 0.5f, r);
				return new Bounds(transform.position + Vector3.Scale(center, s), new Vector3(r, half, r) * 2f);
			}
		}

		public CollisionFlags Move(Vector3 motion)
		{
			Transform t = transform;
			Vector3 before = t.position, after = before + motion;
			float toBottom = before.y - bounds.min.y;
			float reach = Math.Max(before.y, after.y) - toBottom + (moved ? stepOffset : Math.Max(stepOffset, bounds.extents.y)) + 1e-4f;
			moved = true;
			Collider ground = null;
			float groundY = float.NegativeInfinity;
			foreach (Collider c in SceneQuery.Live<Collider>())
			{
				if (c == this || !c.enabled || c.isTrigger || c.transform.IsChildOf(t.root)) continue;
				Bounds b = c.bounds;
				Vector3 lo = b.min, hi = b.max;
				if (after.x < lo.x || after.x > hi.x || after.z < lo.z || after.z > hi.z || hi.y > reach || hi.y <= groundY) continue;
				ground = c; groundY = hi.y;
			}
			Terrain terrain = Terrain.activeTerrain;
			GameObject groundObject = ground ? ground.gameObject : null;
			if (terrain && terrain.SampleHeight(after) >= groundY) { groundY = terrain.SampleHeight(after); groundObject = terrain.gameObject; ground = terrain.collider; }
			else if (!ground) groundY = 0f;
			flags = CollisionFlags.None;
			if (after.y - toBottom < groundY + 1e-4f)
			{
				after.y = groundY + toBottom;
				flags = CollisionFlags.Below;
			}
			t.position = after;
			if (flags != CollisionFlags.None)
				EngineHost.Send(gameObject, "OnControllerColliderHit", new ControllerColliderHit
				{
					gameObject = groundObject, point = new Vector3(after.x, groundY, after.z), normal = Vector3.up, moveDirection = motion.normalized
				});
			return flags;
		}

		/// <summary>The physics step's trigger messages, for every character controller and every body no controller carries.</summary>
		internal static void Step()
		{
			foreach (Collider gone in new List<Collider>(inside.Keys)) if (!gone) inside.Remove(gone);
			foreach (CharacterController c in SceneQuery.Live<CharacterController>()) if (c.enabled && !c.destroyed) c.Triggers();
			foreach (Rigidbody r in SceneQuery.Live<Rigidbody>()) if (r.collider && r.detectCollisions && !Carried(r.transform)) Triggers(r.collider, r.transform.root);
		}
		static bool Carried(Transform t) { for (; t; t = t.parent) if (t.GetComponent(typeof(CharacterController))) return true; return false; }
		void Triggers()
		{
			Triggers(this, transform.root);
			foreach (Rigidbody r in GetComponentsInChildren(typeof(Rigidbody))) if (r.collider) Triggers(r.collider, transform.root);
		}
		static void Triggers(Collider mover, Transform own)
		{
			Bounds me = mover.bounds;
			var now = new List<Collider>();
			foreach (Collider c in SceneQuery.Live<Collider>())
			{
				if (c == mover || !c.enabled || !c.isTrigger || c.transform.IsChildOf(own)) continue;
				Bounds b = c.bounds;
				if (me.min.x <= b.max.x && me.max.x >= b.min.x && me.min.y <= b.max.y && me.max.y >= b.min.y && me.min.z <= b.max.z && me.max.z >= b.min.z) now.Add(c);
			}
			List<Collider> was;
			if (!inside.TryGetValue(mover, out was)) was = new List<Collider>();
			inside[mover] = now;
			foreach (Collider c in was) if (c && c.enabled && c.gameObject.activeInHierarchy && !now.Contains(c)) Touch(mover, c, "OnTriggerExit");	// one switched off meanwhile sends nothing
			foreach (Collider c in now) if (c && mover) Touch(mover, c, was.Contains(c) ? "OnTriggerStay" : "OnTriggerEnter");
		}
		static void Touch(Collider mover, Collider trigger, string message)
		{
			EngineHost.Send(trigger.gameObject, message, mover);
			if (mover && trigger) EngineHost.Send(mover.gameObject, message, trigger);
		}

		/// <summary>Moves at speed (its y ignored) with gravity that builds up while not grounded.</summary>
		public bool SimpleMove(Vector3 speed)
		{
			float dt = Time.deltaTime;
			fallSpeed = isGrounded ? 0f : fallSpeed;
			fallSpeed += Physics.gravity.y * dt;
			Move(new Vector3(speed.x * dt, fallSpeed * dt, speed.z * dt));
			return isGrounded;
		}
	}

	/// <summary>Keeps its values; forces do nothing (no simulation).</summary>
	public class Rigidbody : Component
	{
		public float mass = 1f;
		public bool useGravity = true;
		public bool isKinematic;
		public bool freezeRotation;
		public bool detectCollisions = true;
		public void AddForceAtPosition(Vector3 force, Vector3 position) { }
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius) { }
		public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier) { }
	}
}
