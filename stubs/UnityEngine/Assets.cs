// Stand-in for the Unity engine (a host program, not rebuilt): assets (Mesh, Material, Shader, textures, text)
// and the rendering components, kept as plain data; nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
	}

	public class TextAsset : Object
	{
		readonly byte[] _bytes;

		internal TextAsset(byte[] bytes) { _bytes = bytes; }

		public byte[] bytes { get { return _bytes; } }
		public string text { get { return Encoding.UTF8.GetString(_bytes); } }
	}

	public class Texture : Object
	{
	}

	/// <summary>A blank texture: it has no pixels.</summary>
	public sealed class Texture2D : Texture
	{
	}

	public sealed class Shader : Object
	{
		static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

		public static Shader Find(string name)
		{
			if (!_shaders.TryGetValue(name, out var shader))
				_shaders[name] = shader = new Shader { name = name };
			return shader;
		}
	}

	public class Material : Object
	{
		public Material(Shader shader) { }

		public Material(Material source)
		{
			mainTexture = source.mainTexture;
			name = source.name;
		}

		public Texture mainTexture { get; set; }
	}

	public sealed class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public int[] triangles { get; set; } = new int[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];

		public void Clear()
		{
			vertices = new Vector3[0];
			triangles = new int[0];
			colors = new Color[0];
			colors32 = new Color32[0];
		}
	}

	public sealed class MeshFilter : Component
	{
		public Mesh mesh { get; set; }
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public Material sharedMaterial { get; set; }

		/// <summary>The world box of the object's mesh, or an empty box at its position.</summary>
		public Bounds bounds
		{
			get
			{
				var mesh = GetComponent<MeshFilter>()?.mesh;
				if (mesh == null || mesh.vertices.Length == 0)
					return new Bounds(transform.position, Vector3.zero);
				var points = mesh.vertices.Select(transform.TransformPoint).ToArray();
				var min = new Vector3(points.Min(p => p.x), points.Min(p => p.y), points.Min(p => p.z));
				var max = new Vector3(points.Max(p => p.x), points.Max(p => p.y), points.Max(p => p.z));
				return new Bounds((min + max) * 0.5f, max - min);
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public sealed class TextMesh : Component
	{
		public string text { get; set; }
	}

	/// <summary>Emits nothing: a looping system plays until stopped, a one-shot one is over at once.</summary>
	public sealed class ParticleSystem : Component
	{
		bool _playing;

		public bool playOnAwake { get; } = true;
		public bool loop { get; } = true;
		public bool isPlaying { get { return _playing; } }

		public void Play() { _playing = loop; }
		public void Stop() { _playing = false; }
		public void Clear() { }
		public void Simulate(float t) { }
		public bool IsAlive() { return _playing; }
	}

	public sealed class Camera : Behaviour
	{
		public float orthographicSize { get; set; } = 5f;
		public int cullingMask { get; } = -1;
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
		public float aspect { get { return Screen.width * rect.width / (Screen.height * rect.height); } }

		/// <summary>The first enabled camera of an active object (there are no tags here).</summary>
		public static Camera main { get { return allCameras.FirstOrDefault(); } }

		public static Camera[] allCameras
		{
			get { return Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); }
		}
	}

	/// <summary>Nothing is drawn.</summary>
	public sealed class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}
}
