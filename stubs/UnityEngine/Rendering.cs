// Stands in for the Unity engine: renderers, meshes, materials, cameras, animation and audio.
// Nothing is drawn or played: these hold the values the game sets and reads.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public int[] triangles = new int[0];

		public Bounds bounds
		{
			get
			{
				if (vertices.Length == 0)
					return new Bounds();
				Vector3 min = vertices[0], max = vertices[0];
				foreach (var v in vertices)
				{
					min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
					max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
				}
				// Only the center is set and the size stays zero, whereas Unity's mesh bounds span
				// from min to max.
				return new Bounds { center = (min + max) * 0.5f };
			}
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public Material(Shader shader)
		{
		}

		public Material(Material source)
		{
			properties = new Dictionary<string, object>(source.properties);
			name = source.name;
		}

		public Color color
		{
			get { object c; return properties.TryGetValue("_Color", out c) ? (Color)c : Color.white; }
			set { properties["_Color"] = value; }
		}

		/// <summary>
		/// Always true here; Unity answers whether the material's shader has the property.
		/// </summary>
		public bool HasProperty(string property) { return true; }
		public void SetColor(string property, Color value) { properties[property] = value; }
		public void SetTexture(string property, Texture value) { properties[property] = value; }
		public Texture GetTexture(string property) { object t; return properties.TryGetValue(property, out t) ? (Texture)t : null; }
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material sharedMaterial;
		public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
	}

	public class MeshRenderer : Renderer
	{
	}

	public enum CameraClearFlags
	{
		Skybox,
		SolidColor,
		Depth,
		Nothing
	}

	public class Camera : Behaviour
	{
		public Color backgroundColor;
		public CameraClearFlags clearFlags;
		public bool orthographic;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public float farClipPlane = 1000f;
		float? mAspect;

		/// <summary>Width over height: the screen's until it is set.</summary>
		public float aspect { get { return mAspect ?? (float)Screen.width / Screen.height; } set { mAspect = value; } }

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			// Projects as if the vertical field of view were 90 degrees and ignores orthographic
			// and rect, while Unity uses the camera's fieldOfView, projection and viewport rect.
			return local.z == 0f ? new Vector3(0.5f, 0.5f, 0f) : new Vector3(0.5f + local.x / local.z / aspect / 2f, 0.5f + local.y / local.z / 2f, local.z);
		}
	}

	public static class RenderSettings
	{
		public static bool fog;
		public static Color fogColor;
		public static float fogDensity, fogEndDistance;
	}

	public class Rigidbody : Component
	{
		public bool freezeRotation;
	}

	public class Collider : Component
	{
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;

		/// <summary>Nearest hit of the ray on the triangles of the collider's mesh (or of its MeshFilter's).</summary>
		public bool Raycast(Ray ray, out RaycastHit hit, float distance)
		{
			hit = new RaycastHit { distance = distance };
			Mesh mesh = sharedMesh ?? (GetComponent<MeshFilter>() != null ? GetComponent<MeshFilter>().sharedMesh : null);
			bool found = false;
			if (mesh == null)
				return false;
			for (int i = 0; i + 2 < mesh.triangles.Length; i += 3)
			{
				Vector3 a = transform.TransformPoint(mesh.vertices[mesh.triangles[i]]);
				Vector3 e1 = transform.TransformPoint(mesh.vertices[mesh.triangles[i + 1]]) - a;
				Vector3 e2 = transform.TransformPoint(mesh.vertices[mesh.triangles[i + 2]]) - a;
				Vector3 p = Vector3.Cross(ray.direction, e2);
				float det = Vector3.Dot(e1, p);
				if (Mathf.Abs(det) < 1e-8f)
					continue;
				Vector3 s = ray.origin - a;
				float u = Vector3.Dot(s, p) / det;
				Vector3 q = Vector3.Cross(s, e1);
				float v = Vector3.Dot(ray.direction, q) / det;
				float t = Vector3.Dot(e2, q) / det;
				if (u < 0f || v < 0f || u + v > 1f || t < 0f || t >= hit.distance)
					continue;
				hit = new RaycastHit { distance = t, point = ray.origin + ray.direction * t, normal = Vector3.Cross(e1, e2).normalized };
				found = true;
			}
			return found;
		}
	}

	public class AnimationState
	{
		public bool enabled;
		public float weight;
	}

	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public AnimationState this[string name]
		{
			get
			{
				AnimationState state;
				// An unknown name creates a state here, where Unity's indexer gives null.
				if (!states.TryGetValue(name, out state))
					states[name] = state = new AnimationState();
				return state;
			}
		}

		public bool Play()
		{
			return Play(string.Empty);
		}

		public bool Play(string name)
		{
			this[name].enabled = true;
			return true;
		}

		public void Stop()
		{
			foreach (var state in states.Values)
				state.enabled = false;
		}
	}

	public class AudioSource : Behaviour
	{
		public float volume = 1f;
		public float time;

		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = true; }
		public void Stop() { isPlaying = false; }
	}

	public class AudioListener : Behaviour
	{
		public static float volume = 1f;
	}
}
