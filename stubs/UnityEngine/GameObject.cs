// Stands in for the Unity engine: game objects of the running scene. Scenes are not loaded:
// an object that the code looks up by name and no object holds is a blank placeholder of
// that name, made once while it lives; on a placeholder, GetComponent adds a blank component, as a scene's.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class GameObject : Object
	{
		internal static readonly List<GameObject> scene = new List<GameObject>();
		static readonly Dictionary<string, GameObject> placeholders = new Dictionary<string, GameObject>();

		internal readonly List<Component> components = new List<Component>();
		internal bool isPlaceholder;
		bool mActive = true;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name)
		{
			this.name = name;
			scene.Add(this);
			AddComponent<Transform>();
		}

		public Transform transform { get { return (Transform)components[0]; } }

		public int layer { get; set; }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		public bool activeInHierarchy
		{
			get { return mActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public bool active
		{
			get { return mActive; }
			set
			{
				if (mActive == value)
					return;
				bool was = activeInHierarchy;
				mActive = value;
				if (was != activeInHierarchy)
					ActivationChanged(!was);
			}
		}

		public void SetActiveRecursively(bool state)
		{
			foreach (var t in transform.children.ToArray())
				t.gameObject.SetActiveRecursively(state);
			active = state;
		}

		void ActivationChanged(bool nowActive)
		{
			foreach (var c in components.OfType<MonoBehaviour>().ToArray())
				if (c.enabled)
				{
					if (nowActive)
						c.Activate();
					else
						c.Send("OnDisable");
				}
			foreach (var t in transform.children.ToArray())
				if (t.gameObject.mActive)
					t.gameObject.ActivationChanged(nowActive);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			return Add((Component)Activator.CreateInstance(type));
		}

		Component Add(Component c)
		{
			c.gameObject = this;
			components.Add(c);
			var mb = c as MonoBehaviour;
			if (mb != null)
			{
				MonoBehaviour.all.Add(mb);
				if (activeInHierarchy)
					mb.Activate();
			}
			return c;
		}

		public Component GetComponent(Type type)
		{
			var c = components.FirstOrDefault(type.IsInstanceOfType);
			if (c == null && isPlaceholder && !type.IsAbstract)
				c = AddBlank(type);
			return c;
		}

		/// <summary>A placeholder's component, as a loaded scene's: its serialized lists and arrays are empty, not
		/// null, and it has run Awake and Start.</summary>
		Component AddBlank(Type type)
		{
			var c = (Component)Activator.CreateInstance(type);
			foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
				if (field.GetValue(c) == null && (field.FieldType.IsArray || typeof(System.Collections.IList).IsAssignableFrom(field.FieldType)))
					field.SetValue(c, field.FieldType.IsArray ? Array.CreateInstance(field.FieldType.GetElementType(), 0) : Activator.CreateInstance(field.FieldType));
			var mb = Add(c) as MonoBehaviour;
			if (mb != null && mb.IsLive)
			{
				mb.started = true;
				mb.Send("Start");
			}
			return c;
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public T[] GetComponents<T>() where T : Component
		{
			return components.OfType<T>().ToArray();
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			var found = components.Where(type.IsInstanceOfType).ToList();
			foreach (var t in transform.children)
				if (t.gameObject.mActive)
					found.AddRange(t.gameObject.GetComponentsInChildren(type));
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			return GetComponentsInChildren(typeof(T)).Cast<T>().ToArray();
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			var found = GetComponentsInChildren<T>().FirstOrDefault();
			return found != null || !isPlaceholder || typeof(T).IsAbstract ? found : (T)AddBlank(typeof(T));
		}

		/// <summary>Finds an active object by name; a name that no object holds gives its placeholder.</summary>
		public static GameObject Find(string name)
		{
			var go = scene.FirstOrDefault(g => g.name == name && g.activeInHierarchy && !g.destroyed);
			if (go != null)
				return go;
			GameObject placeholder;
			if (!placeholders.TryGetValue(name, out placeholder) || placeholder.destroyed)
				placeholders[name] = placeholder = new GameObject(name) { isPlaceholder = true };
			return placeholder.activeInHierarchy ? placeholder : null;
		}

		/// <summary>A new scene: the placeholders of the old one's content go, unless kept on load.</summary>
		internal static void UnloadPlaceholders()
		{
			foreach (var placeholder in placeholders.Values.Where(p => !p.keptOnLoad).ToList())
				Destroy(placeholder);
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			// Gives an empty mesh and no collider, unlike Unity, whose primitives have the shape's
			// mesh and a matching collider.
			go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
			go.AddComponent<MeshRenderer>();
			return go;
		}

		/// <summary>Copies the object with its children; as in Unity, the scripts of the copy refer to the copy's own
		/// objects and components where the original's referred to the original's.</summary>
		internal GameObject Clone(Transform parent)
		{
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var copy = Clone(parent, map);
			// Remaps only fields that hold an engine object directly, private ones included,
			// unlike Unity, which remaps only serialized references but also those inside arrays
			// and lists.
			foreach (var script in map.Values.OfType<MonoBehaviour>())
				for (var type = script.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
					foreach (var field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
					{
						var value = field.GetValue(script) as Object;
						Object mapped;
						if (value != null && map.TryGetValue(value, out mapped))
							field.SetValue(script, mapped);
					}
			if (parent == null && copy.activeInHierarchy)
				copy.ActivationChanged(true);
			return copy;
		}

		GameObject Clone(Transform parent, Dictionary<Object, Object> map)
		{
			// Keeps the original's name, unlike Unity, which adds "(Clone)" to the name of the
			// instantiated root.
			var copy = new GameObject(name) { isPlaceholder = isPlaceholder, layer = layer, mActive = mActive };
			map[this] = copy;
			map[transform] = copy.transform;
			copy.transform.parent = parent;
			copy.transform.localPosition = transform.localPosition;
			copy.transform.localRotation = transform.localRotation;
			copy.transform.localScale = transform.localScale;
			foreach (var c in components.Skip(1))
			{
				// A shallow copy of every field, so lists and arrays stay shared with the
				// original, unlike Unity, which deep-copies serialized fields and leaves
				// non-serialized ones at their defaults.
				var cc = (Component)c.GetType().GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(c, null);
				cc.gameObject = copy;
				copy.components.Add(cc);
				map[c] = cc;
				var mb = cc as MonoBehaviour;
				if (mb != null)
				{
					mb.awoken = mb.started = false;
					MonoBehaviour.all.Add(mb);
				}
			}
			foreach (var t in transform.children.ToArray())
				t.gameObject.Clone(copy.transform, map);
			return copy;
		}

		internal void DestroyObject()
		{
			foreach (var t in transform.children.ToArray())
				t.gameObject.DestroyObject();
			transform.parent = null;
			foreach (var c in components.ToArray().Reverse())
				c.DestroyComponent();
			destroyed = true;
			scene.Remove(this);
		}
	}

	public enum PrimitiveType
	{
		Sphere,
		Capsule,
		Cylinder,
		Cube,
		Plane
	}
}
