// Stand-in for the Unity engine's physics, kept plain: bodies integrate forces, gravity and drag each fixed
// step, joints hold their distance, overlapping sphere and box colliders push dynamic bodies apart and send
// the trigger and collision messages, and Raycast tests the colliders on the mask's layers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
		FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public float mass = 1, drag;
		public bool useGravity = true, isKinematic, detectCollisions = true;
		public RigidbodyConstraints constraints;
		// What the body moved this step.
		internal Vector3 force, moved;
		public void AddForce(Vector3 f) { force += f; }
		internal bool dynamic => !isKinematic && !destroyed && go.activeInHierarchy;
		// Moves the body, except along its frozen axes.
		internal Vector3 Free(Vector3 v) => new Vector3(
			(constraints & RigidbodyConstraints.FreezePositionX) != 0 ? 0 : v.x,
			(constraints & RigidbodyConstraints.FreezePositionY) != 0 ? 0 : v.y,
			(constraints & RigidbodyConstraints.FreezePositionZ) != 0 ? 0 : v.z);
		internal void Move(Vector3 delta)
		{
			Vector3 d = Free(delta);
			transform.position += d;
			moved += d;
			Keep(transform, d);
		}
		// Physics moves no body by its parent's moves: the dynamic bodies under a moved one keep their place.
		static void Keep(Transform t, Vector3 d)
		{
			foreach (Transform c in t.children) {
				Rigidbody r = c.rigidbody;
				if (r != null && r.dynamic) c.position -= d;
				else Keep(c, d);
			}
		}
	}

	public class Collider : Component
	{
		public bool enabled = true, isTrigger;
		public Vector3 center;
		internal Vector3 worldCenter => transform.TransformPoint(center);
		internal Vector3 scale { get { Vector3 s = transform.lossyScale; return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)); } }
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;
		internal float worldRadius { get { Vector3 s = scale; return radius * Math.Max(s.x, Math.Max(s.y, s.z)); } }
	}

	// Axis aligned: the rotation is not taken into account.
	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;
		internal Vector3 halfSize => Vector3.Scale(size, scale) / 2;
	}

	public struct SoftJointLimit
	{
		public float limit;
	}

	public class CharacterJoint : Component
	{
		public Rigidbody connectedBody;
		public Vector3 anchor, axis, swingAxis;
		public SoftJointLimit lowTwistLimit, highTwistLimit, swing1Limit, swing2Limit;
	}

	public struct ContactPoint
	{
		public Vector3 point;
	}

	public class Collision
	{
		public Collider collider;
		public Transform transform => collider.transform;
		public GameObject gameObject => collider.gameObject;
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts;
	}

	public static class LayerMask
	{
		static Dictionary<string, int> layers = new Dictionary<string, int> { { "Default", 0 } };
		// Other names get the next free layer on first use.
		public static int NameToLayer(string layerName)
		{
			if (!layers.TryGetValue(layerName, out int layer)) layers[layerName] = layer = layers.Count;
			return layer;
		}
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0, -9.81f, 0);
		static Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();

		internal static void Clear() { touching.Clear(); gravity = new Vector3(0, -9.81f, 0); }

		static List<T> Live<T>() where T : Component
		{
			var list = new List<T>();
			foreach (Object o in Object.FindObjectsOfType(typeof(T))) list.Add((T)o);
			return list;
		}

		internal static void Simulate(float dt)
		{
			List<Rigidbody> bodies = Live<Rigidbody>();
			foreach (Rigidbody b in bodies) {
				if (b.dynamic) {
					b.moved = Vector3.zero;
					Vector3 v = b.velocity + ((b.useGravity ? gravity : Vector3.zero) + b.force / b.mass) * dt;
					b.velocity = b.Free(v * Math.Max(0, 1 - b.drag * dt));
					b.Move(b.velocity * dt);
				}
				b.force = Vector3.zero;
			}
			// Each joint keeps its body at the anchor's distance from the connected body, each moving by its share
			// of the inverse mass.
			var joined = new HashSet<(Rigidbody, Rigidbody)>();
			List<CharacterJoint> joints = Live<CharacterJoint>();
			for (int iteration = 0; iteration < 8; iteration++)
				foreach (CharacterJoint j in joints) {
					Rigidbody b = j.rigidbody, a = j.connectedBody;
					if (b == null || a == null || !a.go.activeInHierarchy) continue;
					joined.Add((a, b)); joined.Add((b, a));
					float length = Vector3.Scale(j.anchor, b.transform.lossyScale).magnitude;
					Vector3 d = b.transform.position - a.transform.position;
					float dist = d.magnitude, wa = a.dynamic ? 1 / a.mass : 0, wb = b.dynamic ? 1 / b.mass : 0;
					if (dist < 1e-6f || wa + wb == 0) continue;
					Vector3 correction = d * ((dist - length) / dist / (wa + wb));
					b.Move(-correction * wb);
					a.Move(correction * wa);
				}
			var colliders = Live<Collider>().FindAll(c => c.enabled && (c.rigidbody == null || c.rigidbody.detectCollisions));
			var now = new Dictionary<(Collider, Collider), Collision[]>();
			for (int i = 0; i < colliders.Count; i++)
				for (int k = i + 1; k < colliders.Count; k++) {
					Collider a = colliders[i], c = colliders[k];
					Rigidbody ra = a.rigidbody, rc = c.rigidbody;
					bool trigger = a.isTrigger || c.isTrigger;
					// Bodies joined by a joint do not collide with each other.
					if (a.go == c.go || (!trigger && ra == null && rc == null) || (ra != null && rc != null && joined.Contains((ra, rc)))) continue;
					if (!Overlap(a, c, out Vector3 normal, out float depth, out Vector3 point)) continue;
					Vector3 relative = (ra != null ? ra.velocity : Vector3.zero) - (rc != null ? rc.velocity : Vector3.zero);
					now[(a, c)] = trigger ? null : new[] {
						new Collision { collider = c, relativeVelocity = relative, contacts = new[] { new ContactPoint { point = point } } },
						new Collision { collider = a, relativeVelocity = -relative, contacts = new[] { new ContactPoint { point = point } } } };
					// Each dynamic body moves by its share of the inverse mass.
					float wa = ra != null && ra.dynamic ? 1 / ra.mass : 0, wc = rc != null && rc.dynamic ? 1 / rc.mass : 0;
					if (trigger || wa + wc == 0) continue;
					ra?.Move(normal * (depth * wa / (wa + wc)));
					rc?.Move(-normal * (depth * wc / (wa + wc)));
				}
			foreach (Rigidbody b in bodies)
				if (b.dynamic) b.velocity = b.moved / dt;
			foreach (KeyValuePair<(Collider, Collider), Collision[]> pair in now) {
				(Collider a, Collider c) = pair.Key;
				string phase = touching.ContainsKey(pair.Key) ? "Stay" : "Enter";
				if (pair.Value == null) {
					Engine.SendToObject(a.go, "OnTrigger" + phase, c);
					Engine.SendToObject(c.go, "OnTrigger" + phase, a);
				} else {
					Engine.SendToObject(a.go, "OnCollision" + phase, pair.Value[0]);
					Engine.SendToObject(c.go, "OnCollision" + phase, pair.Value[1]);
				}
			}
			foreach ((Collider a, Collider c) in touching.Keys)
				if (!now.ContainsKey((a, c)) && touching[(a, c)] && a.go.activeInHierarchy && c.go.activeInHierarchy) {
					Engine.SendToObject(a.go, "OnTriggerExit", c);
					Engine.SendToObject(c.go, "OnTriggerExit", a);
				}
			touching.Clear();
			foreach (KeyValuePair<(Collider, Collider), Collision[]> pair in now) touching[pair.Key] = pair.Value == null;
		}

		// The normal points from c to a; depth is how far a must move along it to be free.
		static bool Overlap(Collider a, Collider c, out Vector3 normal, out float depth, out Vector3 point)
		{
			if (a is BoxCollider && c is SphereCollider) {
				bool hit = Overlap(c, a, out normal, out depth, out point);
				normal = -normal;
				return hit;
			}
			Vector3 ca = a.worldCenter, cc = c.worldCenter;
			float ra = a is SphereCollider sa ? sa.worldRadius : 0;
			if (c is SphereCollider sc) {
				Vector3 d = ca - cc;
				float dist = d.magnitude, rc = sc.worldRadius;
				normal = dist > 0 ? d / dist : Vector3.up;
				point = cc + normal * rc;
				depth = ra + rc - dist;
				return depth > 0;
			}
			// c is a box: push a out of it along the axis of least overlap (a sphere counts by its radius).
			Vector3 hc = ((BoxCollider)c).halfSize, ha = a is BoxCollider ba ? ba.halfSize : new Vector3(ra, ra, ra);
			Vector3 closest = Clamp(ca, cc - hc, cc + hc);
			point = closest;
			if (a is SphereCollider && closest != ca) {
				Vector3 d = ca - closest;
				depth = ra - d.magnitude;
				normal = d.normalized;
				return depth > 0;
			}
			normal = Vector3.zero;
			depth = float.MaxValue;
			for (int axis = 0; axis < 3; axis++) {
				float delta = Get(ca, axis) - Get(cc, axis), overlap = Get(ha, axis) + Get(hc, axis) - Math.Abs(delta);
				if (overlap < depth) {
					depth = overlap;
					normal = Vector3.zero;
					Set(ref normal, axis, delta < 0 ? -1 : 1);
				}
			}
			return depth > 0;
		}

		static Vector3 Clamp(Vector3 p, Vector3 min, Vector3 max) => new Vector3(Mathf.Clamp(p.x, min.x, max.x), Mathf.Clamp(p.y, min.y, max.y), Mathf.Clamp(p.z, min.z, max.z));
		static float Get(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;
		static void Set(ref Vector3 v, int axis, float value) { if (axis == 0) v.x = value; else if (axis == 1) v.y = value; else v.z = value; }

		// True when a collider on the mask's layers lies along the segment; one the ray starts inside is passed over.
		public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			Vector3 dir = direction.normalized;
			foreach (Collider c in Live<Collider>()) {
				if (!c.enabled || (layerMask & (1 << c.go.layer)) == 0) continue;
				Vector3 o = origin - c.worldCenter;
				float enter;
				if (c is SphereCollider s) {
					float r = s.worldRadius, bq = Vector3.Dot(o, dir), cq = o.sqrMagnitude - r * r;
					if (cq < 0 || bq * bq - cq < 0) continue;
					enter = -bq - (float)Math.Sqrt(bq * bq - cq);
				} else {
					Vector3 h = ((BoxCollider)c).halfSize;
					float near = float.MinValue, far = float.MaxValue;
					bool inside = true;
					for (int axis = 0; axis < 3; axis++) {
						float oa = Get(o, axis), da = Get(dir, axis), ha = Get(h, axis);
						inside &= Math.Abs(oa) < ha;
						if (Math.Abs(da) < 1e-9f) { if (Math.Abs(oa) > ha) near = float.MaxValue; continue; }
						float t1 = (-ha - oa) / da, t2 = (ha - oa) / da;
						near = Math.Max(near, Math.Min(t1, t2));
						far = Math.Min(far, Math.Max(t1, t2));
					}
					if (inside || near > far) continue;
					enter = near;
				}
				if (enter >= 0 && enter <= distance) return true;
			}
			return false;
		}
	}
}
