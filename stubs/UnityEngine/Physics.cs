// Stand-in for the Unity engine (UnityEngine): colliders, rigidbodies, physics queries and cameras,
// with real geometry, since a level's connections and a valid drop spot are computed from them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Box and sphere colliders hold real geometry, so casts, overlaps and camera rays return
	/// usable hits. Queries gather enabled colliders from Host and filter them by layer bit. Camera
	/// and GeometryUtility derive screen rays and frustum planes from the transform and the Screen
	/// size.
	/// </summary>
	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
		public Transform transform { get { return collider.transform; } }
	}

	public static class LayerMask
	{
		static readonly string[] NAMES = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"GameElementsLogical", "GameElementsVisual", "GameElementFloating", "Floor", "FaradayFences" };

		public static int NameToLayer(string name) { return Array.IndexOf(NAMES, name); }
	}

	public abstract class Collider : Component
	{
		public bool enabled = true;
		public Vector3 center;

		public abstract Bounds bounds { get; }

		/// <summary>
		/// Distance along the ray to the surface grown by radius, or -1 for a miss; a ray that starts
		/// inside does not hit, as in Unity.
		/// </summary>
		internal abstract float Cast(Ray ray, float radius, out Vector3 normal);
		internal abstract bool Overlaps(Vector3 point, float radius);

		public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
		{
			hit = new RaycastHit();
			float d = Cast(ray, 0f, out Vector3 n);
			if (d < 0f || d > maxDistance) return false;
			hit = new RaycastHit { point = ray.GetPoint(d), normal = n, distance = d, collider = this };
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				Vector3 lo = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), hi = -lo;
				for (int i = 0; i < 8; i++)
				{
					Vector3 c = new Vector3((i & 1) == 0 ? -0.5f : 0.5f, (i & 2) == 0 ? -0.5f : 0.5f, (i & 4) == 0 ? -0.5f : 0.5f);
					Vector3 p = transform.TransformPoint(center + Vector3.Scale(c, size));
					lo = new Vector3(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y), Math.Min(lo.z, p.z));
					hi = new Vector3(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y), Math.Max(hi.z, p.z));
				}
				return new Bounds((lo + hi) * 0.5f, hi - lo);
			}
		}

		Vector3 HalfSize(float radius)
		{
			Vector3 s = transform.lossyScale;
			return new Vector3(Math.Abs(size.x * s.x) / 2 + radius, Math.Abs(size.y * s.y) / 2 + radius, Math.Abs(size.z * s.z) / 2 + radius);
		}

		internal override float Cast(Ray ray, float radius, out Vector3 normal)
		{
			Quaternion inv = Quaternion.Inverse(transform.rotation);
			Vector3 o = inv * (ray.origin - transform.TransformPoint(center)), d = inv * ray.direction, h = HalfSize(radius);
			float tMin = 0f, tMax = float.MaxValue;
			int axis = -1;
			float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z }, hh = { h.x, h.y, h.z };
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(dd[i]) < 1e-8f)
				{
					if (oo[i] < -hh[i] || oo[i] > hh[i]) { normal = Vector3.zero; return -1f; }
					continue;
				}
				float t1 = (-hh[i] - oo[i]) / dd[i], t2 = (hh[i] - oo[i]) / dd[i];
				if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
				if (t1 > tMin) { tMin = t1; axis = i; }
				tMax = Math.Min(tMax, t2);
				if (tMin > tMax) { normal = Vector3.zero; return -1f; }
			}
			if (axis < 0) { normal = Vector3.zero; return -1f; }
			Vector3 n = Vector3.zero;
			if (axis == 0) n.x = -Math.Sign(dd[0]);
			if (axis == 1) n.y = -Math.Sign(dd[1]);
			if (axis == 2) n.z = -Math.Sign(dd[2]);
			normal = transform.rotation * n;
			return tMin;
		}

		internal override bool Overlaps(Vector3 point, float radius)
		{
			Vector3 p = Quaternion.Inverse(transform.rotation) * (point - transform.TransformPoint(center)), h = HalfSize(0f);
			Vector3 q = new Vector3(Mathf.Clamp(p.x, -h.x, h.x), Mathf.Clamp(p.y, -h.y, h.y), Mathf.Clamp(p.z, -h.z, h.z));
			return (p - q).sqrMagnitude <= radius * radius;
		}
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;

		float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
		public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.one * 2f * WorldRadius); } }

		internal override float Cast(Ray ray, float radius, out Vector3 normal)
		{
			Vector3 c = transform.TransformPoint(center), oc = ray.origin - c;
			float r = WorldRadius + radius, b = Vector3.Dot(oc, ray.direction), k = oc.sqrMagnitude - r * r;
			normal = Vector3.zero;
			if (k <= 0f) return -1f;
			float disc = b * b - k;
			if (disc < 0f || b > 0f) return -1f;
			float t = -b - (float)Math.Sqrt(disc);
			normal = (ray.GetPoint(t) - c).normalized;
			return t;
		}

		internal override bool Overlaps(Vector3 point, float radius)
		{
			float r = WorldRadius + radius;
			return (point - transform.TransformPoint(center)).sqrMagnitude <= r * r;
		}
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
		FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
		FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
	}

	public class Rigidbody : Component
	{
		public bool isKinematic;
		public Vector3 velocity;
		public RigidbodyConstraints constraints;

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		/// <summary>
		/// The position is set at once, whereas Unity applies MovePosition during the next physics
		/// step.
		/// </summary>
		public void MovePosition(Vector3 position) { transform.position = position; }
	}

	public static class Physics
	{
		internal static void Step(float dt)
		{
			// Bodies only drift by their own velocity. Unlike Unity, there is no gravity, drag or
			// collision response here, and velocity is never changed.
			foreach (Rigidbody body in Host.Find(typeof(Rigidbody)).Cast<Rigidbody>().ToList())
			{
				if (body.isKinematic) continue;
				Vector3 v = body.velocity;
				if ((body.constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
				if ((body.constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
				if ((body.constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
				body.transform.position += v * dt;
			}
		}

		static IEnumerable<Collider> Colliders(int layerMask)
		{
			// The default mask of -1 includes the Ignore Raycast layer. Unity's default raycast
			// mask leaves that layer out.
			return Host.Find(typeof(Collider)).Cast<Collider>().Where(c => c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0);
		}

		static RaycastHit[] Cast(Ray ray, float radius, float maxDistance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Collider c in Colliders(layerMask))
			{
				float d = c.Cast(ray, radius, out Vector3 n);
				if (d >= 0f && d <= maxDistance)
				{
					hits.Add(new RaycastHit { point = ray.GetPoint(d) - n * radius, normal = n, distance = d, collider = c });
				}
			}
			// Hits come back nearest first, whereas Unity's RaycastAll and SphereCastAll promise
			// no order.
			return hits.OrderBy(h => h.distance).ToArray();
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
		{
			return SphereCast(origin, 0f, direction, out hitInfo, maxDistance, layerMask);
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = -1)
		{
			return Cast(ray, 0f, maxDistance, layerMask);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -1)
		{
			RaycastHit[] hits = Cast(new Ray(origin, direction), radius, maxDistance, layerMask);
			hitInfo = hits.FirstOrDefault();
			return hits.Length > 0;
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = -1)
		{
			return Cast(new Ray(origin, direction), radius, maxDistance, layerMask);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = -1)
		{
			return Colliders(layerMask).Where(c => c.Overlaps(position, radius)).ToArray();
		}
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f, nearClipPlane = 0.3f, farClipPlane = 1000f, orthographicSize = 5f;
		public bool orthographic;
		public int cullingMask = -1;

		public static Camera main
		{
			get { return Host.Find(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera"); }
		}

		float aspect { get { return Screen.width / (float)Screen.height; } }
		float halfHeight { get { return orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Math.PI / 360.0); } }

		public Ray ScreenPointToRay(Vector3 p)
		{
			float x = (p.x / Screen.width * 2f - 1f) * halfHeight * aspect, y = (p.y / Screen.height * 2f - 1f) * halfHeight;
			Transform t = transform;
			if (orthographic) return new Ray(t.position + t.right * x + t.up * y, t.forward);
			return new Ray(t.position, t.forward + t.right * x + t.up * y);
		}

		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			float sx = orthographic ? l.x : l.x / l.z, sy = orthographic ? l.y : l.y / l.z;
			return new Vector3((sx / (halfHeight * aspect) + 1f) / 2f * Screen.width, (sy / halfHeight + 1f) / 2f * Screen.height, l.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			Ray ray = ScreenPointToRay(p);
			return orthographic ? ray.origin + ray.direction * p.z : ray.origin + (ray.direction / Vector3.Dot(ray.direction, transform.forward)) * p.z;
		}
	}

	public static class GeometryUtility
	{
		/// <summary>Left, right, bottom, top, near and far planes, normals pointing inside.</summary>
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Transform t = camera.transform;
			Vector3 pos = t.position, f = t.forward;
			Vector3 bl = camera.ScreenPointToRay(new Vector3(0, 0)).direction, br = camera.ScreenPointToRay(new Vector3(Screen.width, 0)).direction;
			Vector3 tl = camera.ScreenPointToRay(new Vector3(0, Screen.height)).direction, tr = camera.ScreenPointToRay(new Vector3(Screen.width, Screen.height)).direction;
			return new[]
			{
				new Plane(Vector3.Cross(tl, bl), pos), new Plane(Vector3.Cross(br, tr), pos),
				new Plane(Vector3.Cross(bl, br), pos), new Plane(Vector3.Cross(tr, tl), pos),
				new Plane(f, pos + f * camera.nearClipPlane), new Plane(-f, pos + f * camera.farClipPlane)
			};
		}

		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			foreach (Plane p in planes)
			{
				Vector3 e = bounds.extents;
				float r = e.x * Math.Abs(p.normal.x) + e.y * Math.Abs(p.normal.y) + e.z * Math.Abs(p.normal.z);
				if (p.GetDistanceToPoint(bounds.center) < -r) return false;
			}
			return true;
		}
	}
}
