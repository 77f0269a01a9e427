// Stand-in for the engine's colliders, PhysicMaterial, Collision and ContactPoint (the engine is not here):
// colliders give their bounds and answer rays; a box (or a mesh's bounds) is tested as a box turned and
// scaled with its transform, a sphere as a sphere. Collision and ContactPoint are plain holders, filled by
// whoever sends a collision message.
using System;

namespace UnityEngine
{
	public partial class Collider : Component
	{
		public bool enabled = true;
		public bool isTrigger;
		public PhysicMaterial sharedMaterial;

		// The world axis-aligned box around the shape.
		public virtual Bounds bounds
		{
			get
			{
				Bounds local;
				if (!LocalBox(out local))
				{
					return new Bounds(transform.position, Vector3.zero);
				}
				Vector3 lo = local.min, hi = local.max;
				Bounds world = new Bounds(transform.TransformPoint(lo), Vector3.zero);
				for (int i = 1; i < 8; i++)
				{
					world.Encapsulate(transform.TransformPoint(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z)));
				}
				return world;
			}
		}

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Bounds b = bounds;
			Vector3 lo = b.min, hi = b.max;
			return new Vector3(Mathf.Clamp(position.x, lo.x, hi.x), Mathf.Clamp(position.y, lo.y, hi.y), Mathf.Clamp(position.z, lo.z, hi.z));
		}

		// This collider alone, whatever its layer; a disabled collider is not hit.
		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			if (!enabled || destroyed || !gameObject.activeInHierarchy || ray.direction == Vector3.zero)
			{
				return false;
			}
			return Intersect(ray, maxDistance, out hitInfo);
		}

		internal Rigidbody attachedRigidbody
		{
			get { return GetComponentInParent<Rigidbody>(); }
		}

		// The box in the collider's local space, for shapes tested as boxes.
		internal virtual bool LocalBox(out Bounds box)
		{
			box = default(Bounds);
			return false;
		}

		// Slab test in local space. The normal is that of the face the ray enters; the texture
		// coordinate is the hit's place across that face, from 0 to 1.
		internal virtual bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			Bounds box;
			if (!LocalBox(out box))
			{
				return false;
			}
			Transform t = transform;
			Vector3 o = t.InverseTransformPoint(ray.origin);
			Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
			Vector3 lo = box.min, hi = box.max;
			float near = float.NegativeInfinity, far = float.PositiveInfinity, side = 0f;
			int axis = -1;
			for (int i = 0; i < 3; i++)
			{
				float oi = Get(o, i), di = Get(d, i), loi = Get(lo, i), hii = Get(hi, i);
				if (Math.Abs(di) < 1e-12f)
				{
					if (oi < loi || oi > hii)
					{
						return false;
					}
					continue;
				}
				float t1 = (loi - oi) / di, t2 = (hii - oi) / di, s = -1f;
				if (t1 > t2)
				{
					float swap = t1;
					t1 = t2;
					t2 = swap;
					s = 1f;
				}
				if (t1 > near)
				{
					near = t1;
					axis = i;
					side = s;
				}
				far = Math.Min(far, t2);
			}
			// near < 0: the ray starts inside, which the engine does not count as a hit.
			if (axis < 0 || near > far || near < 0f)
			{
				return false;
			}
			Vector3 p = o + d * near;
			Vector3 point = t.TransformPoint(p);
			float distance = Vector3.Dot(point - ray.origin, ray.direction);
			if (distance > maxDistance)
			{
				return false;
			}
			Vector3 normal = (t.rotation * new Vector3(axis == 0 ? side : 0f, axis == 1 ? side : 0f, axis == 2 ? side : 0f)).normalized;
			if (Vector3.Dot(normal, ray.direction) > 0f)
			{
				normal = -normal;
			}
			Vector2 uv = axis == 0 ? new Vector2(Across(p.z, lo.z, hi.z), Across(p.y, lo.y, hi.y))
				: axis == 1 ? new Vector2(Across(p.x, lo.x, hi.x), Across(p.z, lo.z, hi.z))
				: new Vector2(Across(p.x, lo.x, hi.x), Across(p.y, lo.y, hi.y));
			hit = new RaycastHit { point = point, normal = normal, distance = distance, textureCoord = uv, collider = this };
			return true;
		}

		private static float Get(Vector3 v, int i)
		{
			return i == 0 ? v.x : i == 1 ? v.y : v.z;
		}

		private static float Across(float value, float lo, float hi)
		{
			return hi > lo ? (value - lo) / (hi - lo) : 0f;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override bool LocalBox(out Bounds box)
		{
			box = new Bounds(center, size);
			return true;
		}
	}

	// Tested by the bounds of its mesh's vertices.
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;

		internal override bool LocalBox(out Bounds box)
		{
			box = default(Bounds);
			if (sharedMesh == null || sharedMesh.vertices == null || sharedMesh.vertices.Length == 0)
			{
				return false;
			}
			box = new Bounds(sharedMesh.vertices[0], Vector3.zero);
			foreach (Vector3 v in sharedMesh.vertices)
			{
				box.Encapsulate(v);
			}
			return true;
		}
	}

	public class SphereCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public float radius = 0.5f;

		// The engine scales the radius by the largest scale axis.
		private float WorldRadius
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
			}
		}

		public override Bounds bounds
		{
			get { return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * WorldRadius)); }
		}

		internal override bool Intersect(Ray ray, float maxDistance, out RaycastHit hit)
		{
			hit = default(RaycastHit);
			Vector3 c = transform.TransformPoint(center);
			float r = WorldRadius;
			Vector3 m = ray.origin - c;
			float b = Vector3.Dot(m, ray.direction);
			float cc = Vector3.Dot(m, m) - r * r;
			float disc = b * b - cc;
			if (r <= 0f || disc < 0f)
			{
				return false;
			}
			float distance = -b - (float)Math.Sqrt(disc);
			// A negative distance means the ray starts inside (or the sphere is behind): no hit.
			if (distance < 0f || distance > maxDistance)
			{
				return false;
			}
			Vector3 point = ray.origin + ray.direction * distance;
			hit = new RaycastHit { point = point, normal = (point - c) / r, distance = distance, collider = this };
			return true;
		}
	}

	public class PhysicMaterial : Object
	{
	}

	public class Collision
	{
		public Transform transform;
		public Vector3 relativeVelocity;
		public ContactPoint[] contacts = new ContactPoint[0];
	}

	public struct ContactPoint
	{
		public Vector3 point;
		public Vector3 normal;
		public Collider otherCollider;
	}
}
