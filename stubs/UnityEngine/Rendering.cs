// Stand-in for the Unity engine's rendering: nothing is drawn. A renderer is visible while it is enabled and
// its object lies inside the main camera's orthographic view; changes send OnBecameVisible / OnBecameInvisible,
// and visible renderers get OnWillRenderObject each frame. Also meshes, materials, particle and audio sources.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		bool ownMaterial;
		public bool isVisible { get; internal set; }
		// The object's own copy of the shared material.
		public Material material {
			get {
				if (!ownMaterial) sharedMaterial = sharedMaterial == null ? new Material("") : new Material(sharedMaterial);
				ownMaterial = true;
				return sharedMaterial;
			}
		}

		internal static void Render()
		{
			Camera cam = Camera.main;
			var visible = new List<Renderer>();
			foreach (Object o in Object.FindObjectsOfType(typeof(Renderer))) {
				var r = (Renderer)o;
				Vector3 view = cam == null ? Vector3.zero : cam.WorldToViewportPoint(r.transform.position);
				bool seen = cam != null && r.enabled && view.x >= 0 && view.x <= 1 && view.y >= 0 && view.y <= 1;
				if (seen) visible.Add(r);
				if (seen == r.isVisible) continue;
				r.isVisible = seen;
				Engine.SendToObject(r.go, seen ? "OnBecameVisible" : "OnBecameInvisible");
			}
			foreach (Renderer r in visible)
				if (!r.destroyed && r.go.activeInHierarchy) Engine.SendToObject(r.go, "OnWillRenderObject");
		}
	}

	public class MeshRenderer : Renderer { }

	public class LineRenderer : Renderer { }

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		internal int[] strip = new int[0];
		public Bounds bounds;
		public void Clear() { vertices = new Vector3[0]; uv = new Vector2[0]; strip = new int[0]; }
		public void SetTriangleStrip(int[] triangles, int submesh) { strip = (int[])triangles.Clone(); }
		public void RecalculateNormals() { }
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(); return; }
			Vector3 min = vertices[0], max = vertices[0];
			foreach (Vector3 v in vertices) {
				min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
				max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
			}
			bounds = new Bounds { center = (min + max) / 2, size = max - min };
		}
	}

	public class Material : Object
	{
		public Color color = Color.white;
		public Texture mainTexture;
		public Material(string contents) { name = contents; }
		public Material(Material source) { name = source.name; color = source.color; mainTexture = source.mainTexture; }
	}

	public class Texture : Object
	{
		public int width, height;
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	// Orthographic, looking along +z.
	public class Camera : Behaviour
	{
		public float orthographicSize = 5;
		public float aspect => (float)Screen.width / Screen.height;
		// The camera tagged "MainCamera", else the first one.
		public static Camera main {
			get {
				var cams = Object.FindObjectsOfType(typeof(Camera));
				foreach (Object c in cams) if (((Camera)c).tag == "MainCamera") return (Camera)c;
				return cams.Length > 0 ? (Camera)cams[0] : null;
			}
		}
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			return new Vector3((p.x - c.x) / (2 * orthographicSize * aspect) + 0.5f, (p.y - c.y) / (2 * orthographicSize) + 0.5f, p.z - c.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector3 c = transform.position;
			return new Vector3(c.x + (v.x - 0.5f) * 2 * orthographicSize * aspect, c.y + (v.y - 0.5f) * 2 * orthographicSize, c.z + v.z);
		}
	}

	// Holds its values; no particles are simulated.
	public class ParticleSystem : Component
	{
		public float startSpeed = 5, emissionRate = 10, startDelay, startLifetime = 5;
		public Color startColor = Color.white;
		public bool enableEmission = true;
	}

	public class AudioClip : Object
	{
		public float length { get; private set; }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool _3D, bool stream)
			=> new AudioClip { name = name, length = (float)lengthSamples / frequency };
	}

	// Playing lasts until Stop or, unless looping, until the clip's length has passed.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		float vol = 1, startTime;
		bool playing;
		public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
		public bool isPlaying => playing && clip != null && (loop || Time.time < startTime + clip.length);
		// The playback position, in seconds.
		public float time => isPlaying ? (Time.time - startTime) % clip.length : 0;
		public void Play() { playing = true; startTime = Time.time; }
		public void Stop() { playing = false; }
		// Leaves a temporary "One shot audio" object playing the clip, gone after the clip's length.
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1)
		{
			var go = new GameObject("One shot audio");
			go.transform.position = position;
			var source = (AudioSource)go.AddComponent(typeof(AudioSource));
			source.clip = clip;
			source.volume = volume;
			source.Play();
			Object.Destroy(go, clip.length);
		}
	}
}
