// Stands in for Unity's collider and rigid-body components: shapes for the physics queries, no simulation.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		// every collider made, so the physics queries can find them; dead ones are dropped as they are met, prefabs' skipped
		internal static readonly List<Collider> ms_all = new List<Collider>();

		public bool enabled = true;
		public bool isTrigger;

		public Collider()
		{
			ms_all.Add(this);
		}

		// the rigid body on this object or the nearest parent that has one
		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody body = t.gameObject.GetComponent<Rigidbody>();
					if (body != null)
						return body;
				}
				return null;
			}
		}

		// the collider's shape in world space; false when it has none (a mesh collider without a mesh)
		internal virtual bool GetShape(out Shape shape)
		{
			shape = new Shape();
			return false;
		}

		internal bool IsLive
		{
			get { return this != null && enabled && gameObject != null && gameObject.active && !gameObject.m_asset; }
		}

	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;
		public Vector3 center = Vector3.zero;

		internal override bool GetShape(out Shape shape)
		{
			shape = new Shape();
			shape.isSphere = true;
			shape.center = transform.TransformPoint(center);
			float scale = 0f;
			for (int i = 0; i < 3; ++i)
			{
				Vector3 e = Vector3.zero;
				e[i] = 1f;
				scale = Mathf.Max(scale, (transform.TransformPoint(center + e) - shape.center).magnitude);
			}
			shape.radius = radius * scale;
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;
		public Vector3 center = Vector3.zero;

		public Vector3 extents
		{
			get { return size * 0.5f; }
		}

		internal override bool GetShape(out Shape shape)
		{
			shape = Shape.LocalBox(transform, center, size);
			return true;
		}
	}

	// tested by the box of its mesh's bounds
	public class MeshCollider : Collider
	{
		Mesh m_sharedMesh;
		bool m_meshSet;

		// as in Unity, a mesh collider added beside a mesh filter takes the filter's mesh
		public Mesh sharedMesh
		{
			get
			{
				if (!m_meshSet)
				{
					MeshFilter filter = GetComponent<MeshFilter>();
					if (filter != null)
						return filter.sharedMesh;
				}
				return m_sharedMesh;
			}
			set { m_sharedMesh = value; m_meshSet = true; }
		}

		internal override bool GetShape(out Shape shape)
		{
			Mesh mesh = sharedMesh;
			if (mesh == null)
			{
				shape = new Shape();
				return false;
			}
			Bounds b = mesh.bounds;
			shape = Shape.LocalBox(transform, b.center, b.size);
			return true;
		}
	}

	// state only: nothing moves it
	public class Rigidbody : Component
	{
		public bool isKinematic;
	}

	// a collider's shape in world space: a sphere, or a box given by its centre, unit axes and half lengths
	internal struct Shape
	{
		public bool isSphere;
		public Vector3 center;
		public float radius;
		public Vector3[] axes;
		public float[] half;

		// a box in the local space of a transform, carried into world space by it
		public static Shape LocalBox(Transform transform, Vector3 center, Vector3 size)
		{
			Shape s = new Shape();
			s.isSphere = false;
			s.center = transform.TransformPoint(center);
			s.axes = new Vector3[3];
			s.half = new float[3];
			for (int i = 0; i < 3; ++i)
			{
				Vector3 e = Vector3.zero;
				e[i] = size[i] * 0.5f;
				Vector3 a = transform.TransformPoint(center + e) - s.center;
				s.half[i] = a.magnitude;
				Vector3 unit = Vector3.zero;
				unit[i] = 1f;
				s.axes[i] = s.half[i] > 1e-6f ? a / s.half[i] : transform.TransformDirection(unit);
			}
			return s;
		}

		public Bounds Bounds()
		{
			if (isSphere)
				return new Bounds(center, Vector3.one * (radius * 2f));
			Vector3 ext = Vector3.zero;
			for (int i = 0; i < 3; ++i)
			{
				Vector3 a = axes[i] * half[i];
				ext += new Vector3(Mathf.Abs(a.x), Mathf.Abs(a.y), Mathf.Abs(a.z));
			}
			return new Bounds(center, ext * 2f);
		}

		// the point of the shape nearest to p
		public Vector3 ClosestPoint(Vector3 p)
		{
			Vector3 d = p - center;
			if (isSphere)
				return d.magnitude <= radius ? p : center + d.normalized * radius;
			Vector3 q = center;
			for (int i = 0; i < 3; ++i)
				q += axes[i] * Mathf.Clamp(Vector3.Dot(d, axes[i]), -half[i], half[i]);
			return q;
		}

		public bool OverlapsSphere(Vector3 p, float r)
		{
			return (ClosestPoint(p) - p).sqrMagnitude <= r * r;
		}

		public bool Overlaps(Shape o)
		{
			if (isSphere)
				return o.OverlapsSphere(center, radius);
			if (o.isSphere)
				return OverlapsSphere(o.center, o.radius);
			return BoxesOverlap(this, o);
		}

		// separating-axis test of two boxes: their face axes and the cross products of their edges
		static bool BoxesOverlap(Shape a, Shape b)
		{
			Vector3 t = b.center - a.center;
			List<Vector3> tests = new List<Vector3>(15);
			tests.AddRange(a.axes);
			tests.AddRange(b.axes);
			for (int i = 0; i < 3; ++i)
				for (int j = 0; j < 3; ++j)
				{
					Vector3 c = Vector3.Cross(a.axes[i], b.axes[j]);
					if (c.sqrMagnitude > 1e-8f)
						tests.Add(c.normalized);
				}
			foreach (Vector3 l in tests)
			{
				float ra = 0f, rb = 0f;
				for (int i = 0; i < 3; ++i)
				{
					ra += a.half[i] * Mathf.Abs(Vector3.Dot(a.axes[i], l));
					rb += b.half[i] * Mathf.Abs(Vector3.Dot(b.axes[i], l));
				}
				if (Mathf.Abs(Vector3.Dot(t, l)) > ra + rb)
					return false;
			}
			return true;
		}

		// nearest entry of the ray into the shape; a ray that starts inside does not hit it (as in Unity)
		public bool Raycast(Ray ray, out float distance, out Vector3 normal)
		{
			distance = 0f;
			normal = Vector3.zero;
			Vector3 dir = ray.direction.normalized;
			Vector3 o = ray.origin - center;
			if (isSphere)
			{
				float b = Vector3.Dot(o, dir);
				float c = o.sqrMagnitude - radius * radius;
				if (c <= 0f)
					return false;
				float disc = b * b - c;
				if (disc < 0f)
					return false;
				float tHit = -b - Mathf.Sqrt(disc);
				if (tHit < 0f)
					return false;
				distance = tHit;
				normal = (ray.origin + dir * tHit - center).normalized;
				return true;
			}
			float tNear = float.NegativeInfinity, tFar = float.PositiveInfinity;
			for (int i = 0; i < 3; ++i)
			{
				float oi = Vector3.Dot(o, axes[i]);
				float di = Vector3.Dot(dir, axes[i]);
				if (Mathf.Abs(di) < 1e-8f)
				{
					if (oi < -half[i] || oi > half[i])
						return false;
					continue;
				}
				float t1 = (-half[i] - oi) / di;
				float t2 = (half[i] - oi) / di;
				Vector3 n = di > 0f ? -axes[i] : axes[i];
				if (t1 > t2)
				{
					float tmp = t1; t1 = t2; t2 = tmp;
				}
				if (t1 > tNear)
				{
					tNear = t1;
					normal = n;
				}
				tFar = Mathf.Min(tFar, t2);
				if (tNear > tFar)
					return false;
			}
			if (tNear < 0f)
				return false;
			distance = tNear;
			return true;
		}
	}
}
