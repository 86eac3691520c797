// Stands in for Unity's physics queries and trigger messages: overlap and ray tests against the colliders, no simulation.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider;
	}

	public static class Physics
	{
		// every layer but "Ignore Raycast" (2)
		public const int DefaultRaycastLayers = ~(1 << 2);

		// pairs of layers whose colliders never touch (the project's layer collision matrix; all touch by default)
		static readonly HashSet<int> ms_ignoredLayers = new HashSet<int>();

		// the project's matrix, from ProjectSettings/LayerCollisions.txt beside the program or above it (the file says how)
		static Physics()
		{
			for (DirectoryInfo dir = new DirectoryInfo(System.AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			{
				string path = Path.Combine(dir.FullName, "ProjectSettings", "LayerCollisions.txt");
				if (!File.Exists(path))
					continue;
				foreach (string line in File.ReadAllLines(path))
				{
					string[] parts = line.Split(':');
					if (line.StartsWith("#") || parts.Length != 2)
						continue;
					List<string> meets = new List<string>(parts[1].Split((char[])null, System.StringSplitOptions.RemoveEmptyEntries));
					for (int other = 0; other < 32; ++other)
						if (!meets.Contains(other.ToString()))
							ms_ignoredLayers.Add(LayerPair(int.Parse(parts[0].Trim()), other));
				}
				return;
			}
		}

		// trigger pairs overlapping at the last step
		static readonly HashSet<KeyValuePair<Collider, Collider>> ms_touching = new HashSet<KeyValuePair<Collider, Collider>>();

		// enabled colliders on active objects, in the layers of the mask
		static List<Collider> LiveColliders(int layerMask)
		{
			List<Collider> live = new List<Collider>();
			Collider.ms_all.RemoveAll(c => c == null);
			foreach (Collider c in Collider.ms_all)
			{
				if (c.IsLive && (layerMask & (1 << c.gameObject.layer)) != 0)
					live.Add(c);
			}
			return live;
		}

		static int LayerPair(int layer1, int layer2)
		{
			return Mathf.Min(layer1, layer2) * 32 + Mathf.Max(layer1, layer2);
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2)
		{
			return ms_ignoredLayers.Contains(LayerPair(layer1, layer2));
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider c in LiveColliders(layerMask))
			{
				Shape s;
				if (c.GetShape(out s) && s.OverlapsSphere(position, radius))
					found.Add(c);
			}
			return found.ToArray();
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			return Raycast(ray, out hitInfo, Mathf.Infinity, DefaultRaycastLayers);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			bool hit = false;
			foreach (Collider c in LiveColliders(layerMask))
			{
				Shape s;
				float d;
				Vector3 n;
				if (c.GetShape(out s) && s.Raycast(ray, out d, out n) && d <= distance && (!hit || d < hitInfo.distance))
				{
					hit = true;
					hitInfo.collider = c;
					hitInfo.distance = d;
					hitInfo.normal = n;
					hitInfo.point = ray.origin + ray.direction.normalized * d;
				}
			}
			return hit;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, distance, layerMask);
		}

		// Once a frame (the loop calls it): pairs of colliders that start or stop overlapping, where at least one
		// is a trigger, at least one has a rigid body and their layers are not ignored by each other, get
		// OnTriggerEnter / OnTriggerExit on both sides.
		// As in Unity, a pair whose collider is destroyed, disabled or deactivated is dropped without OnTriggerExit.
		internal static void StepTriggers()
		{
			List<Collider> live = LiveColliders(~0);
			Shape[] shapes = new Shape[live.Count];
			bool[] has = new bool[live.Count];
			Bounds[] boxes = new Bounds[live.Count];
			Rigidbody[] bodies = new Rigidbody[live.Count];
			for (int i = 0; i < live.Count; ++i)
			{
				has[i] = live[i].GetShape(out shapes[i]);
				if (has[i])
					boxes[i] = shapes[i].Bounds();
				bodies[i] = live[i].attachedRigidbody;
			}

			HashSet<KeyValuePair<Collider, Collider>> now = new HashSet<KeyValuePair<Collider, Collider>>();
			List<KeyValuePair<Collider, Collider>> entered = new List<KeyValuePair<Collider, Collider>>();
			for (int i = 0; i < live.Count; ++i)
			{
				if (!has[i])
					continue;
				for (int j = i + 1; j < live.Count; ++j)
				{
					if (!has[j] || !(live[i].isTrigger || live[j].isTrigger))
						continue;
					if (bodies[i] == null && bodies[j] == null)
						continue;
					if (bodies[i] == bodies[j] || live[i].gameObject == live[j].gameObject)
						continue;
					if (GetIgnoreLayerCollision(live[i].gameObject.layer, live[j].gameObject.layer))
						continue;
					if (!boxes[i].Intersects(boxes[j]) || !shapes[i].Overlaps(shapes[j]))
						continue;
					KeyValuePair<Collider, Collider> pair = new KeyValuePair<Collider, Collider>(live[i], live[j]);
					KeyValuePair<Collider, Collider> swapped = new KeyValuePair<Collider, Collider>(live[j], live[i]);
					if (ms_touching.Contains(swapped))
						pair = swapped;
					now.Add(pair);
					if (!ms_touching.Contains(pair))
						entered.Add(pair);
				}
			}

			List<KeyValuePair<Collider, Collider>> exited = new List<KeyValuePair<Collider, Collider>>();
			foreach (KeyValuePair<Collider, Collider> pair in ms_touching)
			{
				if (!now.Contains(pair) && pair.Key.IsLive && pair.Value.IsLive)
					exited.Add(pair);
			}
			ms_touching.Clear();
			ms_touching.UnionWith(now);

			foreach (KeyValuePair<Collider, Collider> pair in exited)
				SendPair("OnTriggerExit", pair.Key, pair.Value);
			foreach (KeyValuePair<Collider, Collider> pair in entered)
				SendPair("OnTriggerEnter", pair.Key, pair.Value);
		}

		static void SendPair(string message, Collider a, Collider b)
		{
			Send(message, a, b);
			Send(message, b, a);
		}

		// to the collider's object, and to its rigid body's object when that is a parent
		static void Send(string message, Collider self, Collider other)
		{
			if (!self.IsLive || !other.IsLive)
				return;
			GameObject go = self.gameObject;
			go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
			Rigidbody body = self.attachedRigidbody;
			if (body != null && body.gameObject != go && body.gameObject != null)
				body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
		}

		// EngineHost.Reset: forget the overlaps
		internal static void Reset()
		{
			ms_touching.Clear();
		}
	}
}
