// Stands in for the Unity engine: the base of every engine object, with Unity's
// "destroyed objects compare equal to null" rule.
namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		public string name { get; set; }

		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null) && !o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aliveA = a, aliveB = b;
			return !aliveA && !aliveB || ReferenceEquals(a, b) && aliveA;
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other is Object && this == (Object)other;
		}

		public override int GetHashCode()
		{
			return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this);
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}

		public static void Destroy(Object obj)
		{
			if (!obj)
				return;
			if (obj is GameObject)
				((GameObject)obj).DestroyObject();
			else if (obj is Component)
				((Component)obj).DestroyComponent();
			else
				obj.destroyed = true;
		}

		internal bool keptOnLoad;

		public static void DontDestroyOnLoad(Object obj)
		{
			if (obj)
				obj.keptOnLoad = true;
		}

		/// <summary>Clones a game object with its children and components (fields copied shallowly).</summary>
		public static Object Instantiate(Object original)
		{
			var go = original as GameObject;
			if (go != null)
				return go.Clone(null);
			var component = original as Component;
			return component != null ? component.gameObject.Clone(null).GetComponent(component.GetType()) : null;
		}
	}
}
