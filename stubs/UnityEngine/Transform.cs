// Stands in for the Unity engine: the hierarchy and the local and world pose of an object.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();
		Transform mParent;

		public Vector3 localPosition = Vector3.zero;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		public Transform parent
		{
			get { return mParent; }
			set
			{
				if (mParent != null)
					mParent.children.Remove(this);
				// Local position, rotation and scale are kept, so the world pose moves with the
				// new parent; Unity's parent setter keeps the world pose instead.
				mParent = value;
				if (value != null)
					value.children.Add(this);
			}
		}

		public Transform root { get { return mParent == null ? this : mParent.root; } }

		public int GetChildCount() { return children.Count; }

		public Transform GetChild(int index) { return children[index]; }

		public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }

		public Vector3 lossyScale
		{
			get { return mParent == null ? localScale : Vector3.Scale(mParent.lossyScale, localScale); }
		}

		public Quaternion rotation
		{
			get { return mParent == null ? localRotation : mParent.rotation * localRotation; }
			set { localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
		}

		public Vector3 position
		{
			get { return mParent == null ? localPosition : mParent.TransformPoint(localPosition); }
			set { localPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }

		public Vector3 TransformPoint(Vector3 point)
		{
			return position + rotation * Vector3.Scale(lossyScale, point);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 local = Quaternion.Inverse(rotation) * (point - position);
			Vector3 scale = lossyScale;
			return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
		}

		public void LookAt(Transform target)
		{
			LookAt(target.position);
		}

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 direction = worldPosition - position;
			if (direction.sqrMagnitude > 0f)
				rotation = Quaternion.LookRotation(direction);
		}

		/// <summary>Finds a child by name or path; a name that no child holds gives its placeholder.</summary>
		public Transform Find(string name)
		{
			Transform current = this;
			foreach (var part in name.Split('/'))
			{
				var next = current.children.FirstOrDefault(c => c.name == part);
				if (next == null)
				{
					// Unity returns null for a missing name instead of adding a child.
					next = new GameObject(part) { isPlaceholder = true }.transform;
					next.parent = current;
				}
				current = next;
			}
			return current;
		}

		public Transform FindChild(string name) { return Find(name); }
	}
}
