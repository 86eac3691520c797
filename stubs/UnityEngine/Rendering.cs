// Stands in for Unity's rendering types: renderers, materials, textures, meshes, cameras and the screen, kept as state; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;

		Material[] m_materials = new Material[0];

		public Material sharedMaterial
		{
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set { m_materials = value != null ? new Material[] { value } : new Material[0]; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])m_materials.Clone(); }
		}

		// this renderer's own copy of its first material (made on first use, as in Unity)
		public Material material
		{
			get
			{
				if (m_materials.Length == 0)
					m_materials = new Material[] { new Material(Shader.Find("Diffuse")) { m_owner = this } };
				Own(0);
				return m_materials[0];
			}
			set { sharedMaterial = value; }
		}

		public Material[] materials
		{
			get
			{
				for (int i = 0; i < m_materials.Length; ++i)
					Own(i);
				return (Material[])m_materials.Clone();
			}
		}

		// a material not yet this renderer's own is copied for it
		void Own(int i)
		{
			Material m = m_materials[i];
			if (m == null || ReferenceEquals(m.m_owner, this))
				return;
			Material copy = new Material(m);
			copy.name = m.name + " (Instance)";
			copy.m_owner = this;
			m_materials[i] = copy;
		}

		public Matrix4x4 localToWorldMatrix
		{
			get { return transform.localToWorldMatrix; }
		}
	}

	// the one renderer whose bounds the game asks for
	public class MeshRenderer : Renderer
	{
		// world axis-aligned box of the mesh it draws
		public Bounds bounds
		{
			get
			{
				MeshFilter filter = GetComponent<MeshFilter>();
				Mesh mesh = filter != null ? filter.sharedMesh : null;
				if (mesh == null)
					return new Bounds(transform.position, Vector3.zero);
				return Shape.LocalBox(transform, mesh.bounds.center, mesh.bounds.size).Bounds();
			}
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
		public Transform[] bones = new Transform[0];
	}

	// the line's points (in world space)
	public class LineRenderer : Renderer
	{
		Vector3[] m_positions = new Vector3[2];

		public void SetVertexCount(int count)
		{
			System.Array.Resize(ref m_positions, Mathf.Max(0, count));
		}

		public void SetPosition(int index, Vector3 position)
		{
			if (index < 0 || index >= m_positions.Length)
			{
				Debug.LogError("LineRenderer.SetPosition index out of bounds!");
				return;
			}
			m_positions[index] = position;
		}

		// nothing is drawn, so the widths go nowhere
		public void SetWidth(float start, float end)
		{
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> ms_shaders = new Dictionary<string, Shader>();

		// the properties a material of this shader starts with, and their values
		internal readonly Dictionary<string, object> m_defaults = new Dictionary<string, object>();

		// Built-in shaders: particle shaders tint through _TintColor, the others colour through _Color; all take _MainTex.
		public static Shader Find(string name)
		{
			Shader s;
			if (!ms_shaders.TryGetValue(name, out s) || s == null)
			{
				s = new Shader();
				s.name = name;
				s.m_defaults["_MainTex"] = null;
				if (name.StartsWith("Particles/"))
					s.m_defaults["_TintColor"] = new Color(0.5f, 0.5f, 0.5f, 0.5f);
				else
					s.m_defaults["_Color"] = Color.white;
				ms_shaders[name] = s;
			}
			return s;
		}
	}

	public class Material : Object
	{
		internal Renderer m_owner;  // the renderer whose own copy this is
		Shader m_shader;
		readonly Dictionary<string, object> m_props = new Dictionary<string, object>();
		readonly Dictionary<string, Vector2> m_offsets = new Dictionary<string, Vector2>();
		readonly Dictionary<string, Vector2> m_scales = new Dictionary<string, Vector2>();

		// a material made from shader source text: the shader is named by its first quoted string and declares nothing
		public Material(string contents)
		{
			Shader s = new Shader();
			int a = contents.IndexOf('"');
			int b = a >= 0 ? contents.IndexOf('"', a + 1) : -1;
			s.name = b > a ? contents.Substring(a + 1, b - a - 1) : string.Empty;
			shader = s;
		}

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			name = source.name;
			m_shader = source.m_shader;
			foreach (KeyValuePair<string, object> p in source.m_props)
				m_props[p.Key] = p.Value;
			foreach (KeyValuePair<string, Vector2> p in source.m_offsets)
				m_offsets[p.Key] = p.Value;
			foreach (KeyValuePair<string, Vector2> p in source.m_scales)
				m_scales[p.Key] = p.Value;
		}

		// a new shader brings its declared properties; values of properties the material had are kept
		public Shader shader
		{
			get { return m_shader; }
			set
			{
				m_shader = value;
				if (value == null)
					return;
				foreach (KeyValuePair<string, object> p in value.m_defaults)
				{
					if (!m_props.ContainsKey(p.Key))
						m_props[p.Key] = p.Value;
				}
			}
		}

		public bool HasProperty(string propertyName)
		{
			return m_props.ContainsKey(propertyName);
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Texture mainTexture
		{
			get { return GetTexture("_MainTex"); }
			set { SetTexture("_MainTex", value); }
		}

		public Color GetColor(string propertyName)
		{
			object v;
			return m_props.TryGetValue(propertyName, out v) && v is Color ? (Color)v : new Color(0f, 0f, 0f, 0f);
		}

		public void SetColor(string propertyName, Color color)
		{
			m_props[propertyName] = color;
		}

		public Texture GetTexture(string propertyName)
		{
			object v;
			return m_props.TryGetValue(propertyName, out v) ? v as Texture : null;
		}

		public void SetTexture(string propertyName, Texture texture)
		{
			m_props[propertyName] = texture;
		}

		public Vector2 GetTextureOffset(string propertyName)
		{
			Vector2 v;
			return m_offsets.TryGetValue(propertyName, out v) ? v : Vector2.zero;
		}

		public void SetTextureOffset(string propertyName, Vector2 offset)
		{
			m_offsets[propertyName] = offset;
		}

		// nothing is drawn, so there is no pass to set up
		public bool SetPass(int pass)
		{
			return true;
		}
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	// a blank texture of the given size; LoadImage takes a PNG's size from its header
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length == 0)
				return false;
			byte[] png = { 0x89, 0x50, 0x4E, 0x47 };
			if (data.Length >= 24 && data[0] == png[0] && data[1] == png[1] && data[2] == png[2] && data[3] == png[3])
			{
				width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			}
			return true;
		}
	}

	public class Mesh : Object
	{
		internal MeshFilter m_owner;  // the filter whose own copy this is
		Vector3[] m_vertices = new Vector3[0];

		public Bounds bounds;

		public Vector3[] vertices
		{
			get { return (Vector3[])m_vertices.Clone(); }
			set { m_vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); }
		}

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0)
			{
				bounds = new Bounds();
				return;
			}
			Bounds b = new Bounds(m_vertices[0], Vector3.zero);
			foreach (Vector3 v in m_vertices)
				b.Encapsulate(v);
			bounds = b;
		}

		internal Mesh Copy()
		{
			Mesh m = new Mesh();
			m.name = name + " Instance";
			m.m_vertices = m_vertices;
			m.bounds = bounds;
			return m;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		// this filter's own copy of its mesh (made on first use, as in Unity)
		public Mesh mesh
		{
			get
			{
				if (sharedMesh == null)
					sharedMesh = new Mesh { m_owner = this };
				else if (!ReferenceEquals(sharedMesh.m_owner, this))
				{
					sharedMesh = sharedMesh.Copy();
					sharedMesh.m_owner = this;
				}
				return sharedMesh;
			}
			set { sharedMesh = value; }
		}
	}

	// Projects with a perspective (fieldOfView) or orthographic (orthographicSize) view over the whole Screen.
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;

		// the first enabled camera on an active object tagged MainCamera
		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
				{
					Camera c = go.camera;
					if (c != null && c.enabled)
						return c;
				}
				return null;
			}
		}

		public static Camera mainCamera
		{
			get { return main; }
		}

		// the camera rendering right now: none, as nothing renders
		public static Camera current
		{
			get { return null; }
		}

		public int pixelWidth
		{
			get { return Screen.width; }
		}

		public int pixelHeight
		{
			get { return Screen.height; }
		}

		// width over height of the screen
		public float aspect
		{
			get { return (float)pixelWidth / Mathf.Max(1, pixelHeight); }
		}

		// half the view's height and width at one unit of depth (perspective) or in world units (orthographic)
		void HalfExtents(float depth, out float halfW, out float halfH)
		{
			halfH = orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			halfW = halfH * aspect;
		}

		// pixels from the bottom left; z is the depth in world units in front of the camera
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfW, halfH;
			HalfExtents(local.z, out halfW, out halfH);
			float nx = halfW != 0f ? local.x / halfW : 0f;
			float ny = halfH != 0f ? local.y / halfH : 0f;
			return new Vector3((nx * 0.5f + 0.5f) * pixelWidth, (ny * 0.5f + 0.5f) * pixelHeight, local.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float halfW, halfH;
			HalfExtents(position.z, out halfW, out halfH);
			float nx = position.x / pixelWidth * 2f - 1f;
			float ny = position.y / pixelHeight * 2f - 1f;
			Vector3 local = new Vector3(nx * halfW, ny * halfH, position.z);
			return transform.position + transform.rotation * local;
		}

		// from the near plane through the screen point
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			Vector3 dir = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
			return new Ray(origin, dir.normalized);
		}
	}

	public class Light : Behaviour
	{
		public float intensity = 1f;
	}

	public class Projector : Behaviour
	{
		public float orthoGraphicSize = 10f;
	}

	public enum QualityLevel
	{
		Fastest,
		Fast,
		Simple,
		Good,
		Beautiful,
		Fantastic
	}

	public static class QualitySettings
	{
		public static QualityLevel currentLevel = QualityLevel.Good;
	}

	// the screen's size in pixels: set by the host or a test
	public static class Screen
	{
		public static int width = 480;
		public static int height = 320;
	}

	// immediate-mode drawing: nothing is drawn
	public static class GL
	{
		public const int LINES = 1;

		public static void PushMatrix() { }
		public static void PopMatrix() { }
		public static void MultMatrix(Matrix4x4 m) { }
		public static void Begin(int mode) { }
		public static void End() { }
		public static void Color(Color c) { }
		public static void Vertex(Vector3 v) { }
	}

	// editor gizmos: nothing is drawn
	public static class Gizmos
	{
		public static Color color = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to) { }
	}
}
