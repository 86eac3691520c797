// Stand-in for UnityEngine.Object: engine object identity, Unity's null rules, Destroy, Instantiate (cloning with reference remap) and the object searches.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public enum HideFlags { None = 0, DontSave = 4, HideAndDontSave = 13 }

	public class Object
	{
		// Objects that live outside the scene hierarchy (materials, textures, clips...), weakly held for the searches.
		static readonly List<WeakReference<Object>> s_assets = new List<WeakReference<Object>>();
		static int s_assetsPruned;

		internal string m_name = "";
		internal bool m_destroyed, m_dying;

		public Object()
		{
			if (!(this is GameObject) && !(this is Component))
			{
				if (s_assets.Count > 2 * s_assetsPruned + 256) { s_assets.RemoveAll(w => !w.TryGetTarget(out _)); s_assetsPruned = s_assets.Count; }
				s_assets.Add(new WeakReference<Object>(this));
			}
		}

		public string name
		{
			get { Component c = this as Component; return c != null ? (c.m_go != null ? c.m_go.m_name : null) : m_name; }
			set { Component c = this as Component; if (c != null) { if (c.m_go != null) c.m_go.m_name = value; } else m_name = value; }
		}

		public HideFlags hideFlags { get; set; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static implicit operator bool(Object o) { return (object)o != null && !o.m_destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aLive = a, bLive = b;
			if (!aLive || !bLive) return !aLive && !bLive;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		// Removes the object now, with its messages; GameObject and Component add their own teardown.
		internal virtual void DestroyNow() { m_destroyed = true; }

		public static void Destroy(Object obj, float t = 0f)
		{
			if (obj) EngineHost.s_pendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		public static void DestroyObject(Object obj, float t = 0f) { Destroy(obj, t); }

		public static void DestroyImmediate(Object obj) { if (obj) obj.DestroyNow(); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (go) go.m_keep = true;
		}

		public static Object Instantiate(Object original) { return Clone(original, false, Vector3.zero, Quaternion.identity); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Clone(original, true, position, rotation); }

		public static Object FindObjectOfType(Type type)
		{
			Array all = FindObjectsOfType(type);
			return all.Length > 0 ? (Object)all.GetValue(0) : null;
		}

		// The array is of the asked type, so callers may cast it to T[].
		public static Object[] FindObjectsOfType(Type type) { return Search(type, false, true); }
		public static Object[] FindSceneObjectsOfType(Type type) { return Search(type, false, false); }
		public static Object[] FindObjectsOfTypeIncludingAssets(Type type) { return Search(type, true, true); }

		static Object[] Search(Type type, bool inactiveToo, bool assetsToo)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in EngineHost.s_gameObjects)
			{
				if (go.m_destroyed || (!go.m_active && !inactiveToo)) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.m_components)
					if (type.IsInstanceOfType(c)) found.Add(c);
			}
			if (assetsToo)
				foreach (WeakReference<Object> w in s_assets)
					if (w.TryGetTarget(out Object o) && o && type.IsInstanceOfType(o)) found.Add(o);
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++) result.SetValue(found[i], i);
			return (Object[])result;
		}

		internal static void ForgetAssets() { s_assets.Clear(); s_assetsPruned = 0; }

		// --- Instantiate ---

		static Object Clone(Object original, bool placed, Vector3 position, Quaternion rotation)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.m_go;
			if (srcGo == null)
			{
				// an asset (material, clip...): a shallow copy
				Object copy = (Object)original.MemberwiseClone();
				copy.m_name = original.m_name + "(Clone)";
				s_assets.Add(new WeakReference<Object>(copy));
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<GameObject> made = new List<GameObject>();
			GameObject root = CloneHierarchy(srcGo, null, map, made);
			root.m_name = srcGo.m_name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields(pair.Key, pair.Value, map);
			Transform t = root.m_transform;
			t.m_localPosition = placed ? position : srcGo.m_transform.position;
			t.m_localRotation = placed ? rotation : srcGo.m_transform.rotation;
			foreach (GameObject go in made)
				if (go.m_active && !go.m_asset)
					foreach (Component c in go.m_components.ToArray())
						if (c is MonoBehaviour && !c.m_destroyed) ((MonoBehaviour)c).Wake();
			return map[original];
		}

		static GameObject CloneHierarchy(GameObject src, Transform parent, Dictionary<Object, Object> map, List<GameObject> made)
		{
			GameObject go = new GameObject(src.m_name);
			made.Add(go);
			map[src] = go;
			go.m_active = src.m_active;
			go.layer = src.layer;
			go.tag = src.tag;
			go.hideFlags = src.hideFlags;
			Transform t = go.m_transform, st = src.m_transform;
			map[st] = t;
			t.m_localPosition = st.m_localPosition;
			t.m_localRotation = st.m_localRotation;
			t.m_localScale = st.m_localScale;
			if (parent != null) { t.m_parent = parent; parent.m_children.Add(t); }
			foreach (Component c in src.m_components)
				if (!(c is Transform) && !c.m_destroyed) map[c] = go.AddComponentInternal(c.GetType(), false);
			foreach (Transform child in st.m_children.ToArray())
				CloneHierarchy(child.m_go, t, map, made);
			return go;
		}

		// Copies what Unity would serialize: for scripts, public fields and [SerializeField] ones; for engine parts, all their
		// fields, except collections other than arrays and lists, which the copy keeps fresh.
		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
		{
			if (from is Behaviour) ((Behaviour)to).m_enabled = ((Behaviour)from).m_enabled;
			to.hideFlags = from.hideFlags;
			bool script = from is MonoBehaviour;
			for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				CopyDeclared(t, from, to, map, !script, 0);
		}

		// As the inspector leaves a script: no serialized field null (strings empty, arrays and lists empty, [Serializable] classes made).
		internal static void FillSerialized(object o, Type type, int depth)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type ft = f.FieldType;
					if (!Serialized(f) || f.GetValue(o) != null) continue;
					if (ft == typeof(string)) f.SetValue(o, "");
					else if (ft.IsArray && ft.GetArrayRank() == 1) { if (Storable(ft.GetElementType())) f.SetValue(o, Array.CreateInstance(ft.GetElementType(), 0)); }
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) { if (Storable(ft.GetGenericArguments()[0])) f.SetValue(o, Activator.CreateInstance(ft)); }
					else if (depth < 7 && SerializableClass(ft))
					{
						object made = NewInstance(ft);
						FillSerialized(made, ft, depth + 1);
						f.SetValue(o, made);
					}
				}
		}

		// A field the inspector keeps: public or [SerializeField], neither readonly nor [NonSerialized].
		static bool Serialized(FieldInfo f)
		{
			return !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
		}

		// A script's own [Serializable] class, which the inspector keeps field by field.
		static bool SerializableClass(Type t)
		{
			return t.IsClass && t.IsSerializable && !t.IsAbstract && !t.IsGenericType && !t.IsArray && !typeof(Object).IsAssignableFrom(t)
				&& !typeof(Delegate).IsAssignableFrom(t) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
		}

		// An element type the inspector keeps in an array or list (a list of anything else is not serialized and stays null).
		static bool Storable(Type e)
		{
			return e.IsPrimitive || e.IsEnum || e == typeof(string) || typeof(Object).IsAssignableFrom(e)
				|| (e.IsValueType ? e.Namespace == "UnityEngine" || e.IsSerializable : SerializableClass(e));
		}

		static object NewInstance(Type t)
		{
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
		}

		static void CopyDeclared(Type t, object from, object to, Dictionary<Object, Object> map, bool all, int depth)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				if ((all || Serialized(f)) && CopyValue(f.GetValue(from), f.FieldType, map, all, depth, out object v)) f.SetValue(to, v);
		}

		static bool CopyValue(object v, Type t, Dictionary<Object, Object> map, bool all, int depth, out object result)
		{
			result = v;
			if (typeof(Object).IsAssignableFrom(t))
			{
				Object o = (Object)v;
				if ((object)o != null && map.TryGetValue(o, out Object mapped)) result = mapped;
				return true;
			}
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (t.IsValueType) return all || t.Namespace == "UnityEngine" || t.IsSerializable;
			if (depth > 7 || typeof(Delegate).IsAssignableFrom(t)) return false;
			Type elem = t.IsArray && t.GetArrayRank() == 1 ? t.GetElementType()
				: t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
			if (elem != null)
			{
				if (v == null) return true;
				IList src = (IList)v;
				IList copy = t.IsArray ? Array.CreateInstance(elem, src.Count) : (IList)Activator.CreateInstance(t);
				for (int i = 0; i < src.Count; i++)
				{
					if (!CopyValue(src[i], elem, map, all, depth + 1, out object e)) return false;
					if (t.IsArray) copy[i] = e; else copy.Add(e);
				}
				result = copy;
				return true;
			}
			// A script's [Serializable] class; for an engine part, a class of the engine's own.
			bool copied = all ? !t.IsAbstract && !t.IsGenericType && t.Assembly == typeof(Object).Assembly : SerializableClass(t);
			if (!copied || v == null) return copied;
			object clone = NewInstance(t);
			for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
				CopyDeclared(bt, v, clone, map, all, depth + 1);
			result = clone;
			return true;
		}
	}
}
