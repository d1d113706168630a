// Stands in for the Unity engine: components, behaviours and the MonoBehaviour messages.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform { get { return gameObject.transform; } }

		public new string name { get { return gameObject.name; } set { gameObject.name = value; } }

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }

		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T GetComponentInChildren<T>() where T : Component { return gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() where T : Component { return gameObject.GetComponentsInChildren<T>(); }
		public Component[] GetComponentsInChildren(Type type) { return gameObject.GetComponentsInChildren(type); }
		public T[] GetComponents<T>() where T : Component { return gameObject.GetComponents<T>(); }

		/// <summary>
		/// Removal here happens at once, whereas Unity only marks the component and takes it away
		/// after the current frame's update loop, so here it drops out of GetComponent within the
		/// same frame.
		/// </summary>
		internal virtual void DestroyComponent()
		{
			destroyed = true;
			gameObject.components.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		bool mEnabled = true;

		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled == value)
					return;
				mEnabled = value;
				if (gameObject != null && gameObject.activeInHierarchy)
					OnEnabledChanged(value);
			}
		}

		internal virtual void OnEnabledChanged(bool value)
		{
		}
	}

	/// <summary>
	/// Receives the engine's messages (Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy),
	/// looked up by name as the engine does.
	/// </summary>
	public class MonoBehaviour : Behaviour
	{
		internal static readonly List<MonoBehaviour> all = new List<MonoBehaviour>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		internal bool awoken, started;

		internal bool IsLive { get { return !destroyed && enabled && gameObject.activeInHierarchy; } }

		internal void Send(string message)
		{
			Dictionary<string, MethodInfo> methods;
			if (!messages.TryGetValue(GetType(), out methods))
				messages[GetType()] = methods = new Dictionary<string, MethodInfo>();
			MethodInfo method;
			if (!methods.TryGetValue(message, out method))
			{
				for (Type t = GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
					method = t.GetMethod(message, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				methods[message] = method;
			}
			if (method != null)
				method.Invoke(this, null);
		}

		internal void Activate()
		{
			if (!awoken)
			{
				awoken = true;
				Send("Awake");
			}
			if (enabled && !destroyed)
				Send("OnEnable");
		}

		internal override void OnEnabledChanged(bool value)
		{
			if (value)
				Activate();
			else
				Send("OnDisable");
		}

		internal override void DestroyComponent()
		{
			if (IsLive)
				Send("OnDisable");
			if (awoken)
				Send("OnDestroy");
			base.DestroyComponent();
			all.Remove(this);
		}
	}

	public class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName)
		{
		}
	}

	public class RequireComponent : Attribute
	{
		public RequireComponent(Type type)
		{
		}
	}
}
