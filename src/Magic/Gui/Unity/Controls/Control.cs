/*
 * Controls form a tree built from XML layout nodes. Each keeps its layout attributes as nullable
 * offsets and sizes, which Layout turns into an absolute screen rect, parent before children,
 * whenever Invalidate runs. DrawTree draws with Unity's immediate-mode GUI, carries the disabled
 * state down the tree and queues click handlers in RootNode.actions so they run outside the GUI
 * pass. Clone copies every field by reflection through each type's copy constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	/// <summary>
	/// Base of the GUI controls read from a layout: its place (left, top, right, bottom, horizontalCenter,
	/// verticalCenter, width and height in pixels or percent of the parent), visibility, state and children.
	/// </summary>
	public abstract class Control
	{
		public List<Control> controls = new List<Control>();
		public Control parent;
		public string id;
		public Rect rect;
		public float? widthPercent, heightPercent;
		public bool fixedWidth, fixedHeight;
		public bool pixelBased = true, isDesktopActive = true, forcedBoundsActive;
		public string tooltip;
		public bool Visible = true;
		public bool IsActive = true;
		public Action OnClick;

		float? left, top, right, bottom, horizontalCenter, verticalCenter;
		string i18nId;
		Rect nativeDim;
		bool hasDefaultSize, rightSetLast, bottomSetLast;

		/// <summary>
		/// With a null node every field keeps its default: visible, enabled and with no offsets or
		/// size.
		/// </summary>
		protected Control(XmlNode node)
		{
			if (node == null)
				return;
			GuiReader.TryGetString(node, "id", out id, null);
			GuiReader.TryGetString(node, "key", out i18nId, null);
			GuiReader.TryGetString(node, "toolTip", out tooltip, null);
			GuiReader.TryGetBool(node, "visible", out Visible, true);
			GuiReader.TryGetBool(node, "enabled", out IsActive, true);
			// When reading left fails, the x attribute is tried; top falls back to y the same way.
			if (!GuiReader.TryGetNullableFloat(node, "left", out left, null))
				GuiReader.TryGetNullableFloat(node, "x", out left, null);
			if (!GuiReader.TryGetNullableFloat(node, "top", out top, null))
				GuiReader.TryGetNullableFloat(node, "y", out top, null);
			GuiReader.TryGetNullableFloat(node, "right", out right, null);
			GuiReader.TryGetNullableFloat(node, "bottom", out bottom, null);
			GuiReader.TryGetNullableFloat(node, "horizontalCenter", out horizontalCenter, null);
			GuiReader.TryGetNullableFloat(node, "verticalCenter", out verticalCenter, null);
			// In Layout a set fixedWidth makes the value a percentage of the parent, otherwise
			// pixels. Example: parent 400 wide, width 25 with fixedWidth gives 100.
			GuiReader.TryGetPercentFloat(node, "width", out widthPercent, out fixedWidth, null);
			GuiReader.TryGetPercentFloat(node, "height", out heightPercent, out fixedHeight, null);
		}

		/// <summary>Copy of the other control, without its parent and children.</summary>
		protected Control(Control other)
		{
			// Walks from the most derived type up to object and copies each declared instance
			// field, private ones of base types included. A GUIStyle gets a new instance so the
			// copies style independently; other references, OnClick among them, are shared.
			for (Type t = other.GetType(); t != typeof(object); t = t.BaseType)
				foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					var value = field.GetValue(other);
					field.SetValue(this, value is GUIStyle ? new GUIStyle((GUIStyle)value) : value);
				}
			// The copied list and parent would tie the copy to the original's tree, so both are
			// reset.
			controls = new List<Control>();
			parent = null;
		}

		// ids, keys and tree

		/// <summary>Localisation key: the layout's key attribute, else the id.</summary>
		public string GetI18NId() { return i18nId ?? id; }
		public string getText() { return GetI18NId(); }

		/// <summary>The root of the layout this control belongs to.</summary>
		public Control GetRoot() { return parent == null ? this : parent.GetRoot(); }
		/// <summary>
		/// Null unless the root of the tree is a b.ConsoleState.
		/// </summary>
		public global::b.ConsoleState getScreen() { return GetRoot() as global::b.ConsoleState; }

		public virtual void AddChild(Control c)
		{
			c.parent = this;
			controls.Add(c);
			// The child is laid out at once only under a screen whose NeedsLayout returns false;
			// otherwise it waits for the screen's layout pass.
			if (getScreen() != null && !getScreen().NeedsLayout())
				c.Invalidate();
		}

		/// <summary>Takes the control out of its parent.</summary>
		public void RemoveFromParent()
		{
			// parent is cleared even when this control was missing from its list.
			if (parent != null)
				parent.controls.Remove(this);
			parent = null;
		}

		/// <summary>Copy of the control, with copies of its children when deep.</summary>
		public Control Clone(bool deep)
		{
			// Passes the control itself as the only argument, so each subtype needs a constructor
			// taking its own type, as Button(Button) does; without one Activator throws
			// MissingMethodException. A deep clone attaches child copies through AddChild, which
			// may lay them out.
			var copy = (Control)Activator.CreateInstance(GetType(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { this }, null);
			if (deep)
				foreach (var child in controls)
					copy.AddChild(child.Clone(true));
			return copy;
		}

		public T GetControlById<T>(string controlId) where T : Control
		{
			// Depth-first, self before children; the first match wins, and an id match of the
			// wrong type goes on searching below it.
			if (id == controlId && this is T)
				return (T)this;
			foreach (var child in controls)
			{
				var found = child.GetControlById<T>(controlId);
				if (found != null)
					return found;
			}
			return null;
		}

		public LinkedList<T> GetAllControlsByType<T>() where T : Control
		{
			var found = new LinkedList<T>();
			if (this is T)
				found.AddLast((T)this);
			foreach (var child in controls)
				foreach (var c in child.GetAllControlsByType<T>())
					found.AddLast(c);
			return found;
		}

		// visibility and state

		public void setVisible(bool value) { Visible = value; }

		public bool IsMouseOver()
		{
			// Input.mousePosition counts y from the bottom, GUI rects from the top, so y is
			// flipped.
			return rect.Contains(new Vector2(Input.mousePosition.x, UnityEngine.Screen.height - Input.mousePosition.y));
		}

		// place

		public Rect GetParentSize() { return parent != null ? parent.rect : new Rect(0f, 0f, UnityEngine.Screen.width, UnityEngine.Screen.height); }
		public Rect getNativeDim() { return nativeDim; }

		public float? getHorizontalCenter() { return horizontalCenter; }
		public float? getVerticalCenter() { return verticalCenter; }
		public float? getRight() { return right; }
		public float? getBottom() { return bottom; }
		/// <summary>
		/// Setting Left or Top clears the set-last flag so that edge wins in Layout; setting Right
		/// or Bottom sets it so the opposite edge wins. Every setter lays the control out again.
		/// </summary>
		public float? Left { get { return left; } set { left = value; rightSetLast = false; Invalidate(); } }
		public float? Top { get { return top; } set { top = value; bottomSetLast = false; Invalidate(); } }
		public float? Right { get { return right; } set { right = value; rightSetLast = true; Invalidate(); } }
		public float? Bottom { get { return bottom; } set { bottom = value; bottomSetLast = true; Invalidate(); } }
		public float? Width { get { return widthPercent; } set { widthPercent = value; Invalidate(); } }
		public float? Height { get { return heightPercent; } set { heightPercent = value; Invalidate(); } }

		/// <summary>Size used when the layout gives none; a control without one fills its parent.</summary>
		public void SetDefaultSize(int width, int height)
		{
			// A width or height from the layout replaces the default.
			nativeDim = new Rect(0f, 0f, widthPercent ?? width, heightPercent ?? height);
			hasDefaultSize = true;
		}

		/// <summary>Lays the control out again inside its parent.</summary>
		public void Invalidate()
		{
			// A control without a parent is never laid out here. Its children are laid out inside
			// it, then Resize gets the screen size.
			if (parent == null)
				return;
			LayoutContent((int)parent.rect.width, (int)parent.rect.height);
			Resize(UnityEngine.Screen.width, UnityEngine.Screen.height);
		}

		/// <summary>Places the control inside its parent's rect.</summary>
		protected virtual void Layout(float width, float height)
		{
			// Width comes from the explicit width, else the stretch between left and right, else
			// the default size, else the parent's full width. Example: parent 400, left 10, right
			// 30 gives 360.
			float w = widthPercent.HasValue ? (fixedWidth ? width * widthPercent.Value / 100f : widthPercent.Value) : left.HasValue && right.HasValue ? width - left.Value - right.Value : hasDefaultSize ? nativeDim.width : width;
			float h = heightPercent.HasValue ? (fixedHeight ? height * heightPercent.Value / 100f : heightPercent.Value) : top.HasValue && bottom.HasValue ? height - top.Value - bottom.Value : hasDefaultSize ? nativeDim.height : height;
			// x uses left unless right was set later, then right, then the centre offset, then 0.
			// Example: parent 400, w 100, horizontalCenter 20 gives 170; right 30 gives 270.
			float x = left.HasValue && !(rightSetLast && right.HasValue) ? left.Value : (right.HasValue ? width - right.Value - w : horizontalCenter.HasValue ? (width - w) / 2f + horizontalCenter.Value : 0f);
			float y = top.HasValue && !(bottomSetLast && bottom.HasValue) ? top.Value : (bottom.HasValue ? height - bottom.Value - h : verticalCenter.HasValue ? (height - h) / 2f + verticalCenter.Value : 0f);
			// The parent's rect is already absolute, so adding its origin makes this rect absolute
			// too.
			Rect origin = parent != null ? parent.rect : new Rect();
			rect = new Rect(origin.x + x, origin.y + y, w, h);
		}

		protected virtual void ApplyAspectRatio(float parentWidth, float parentHeight)
		{
		}

		/// <summary>Lays out the control, then its children inside it.</summary>
		protected virtual void LayoutContent(int parentWidth, int parentHeight)
		{
			Layout(parentWidth, parentHeight);
			// Runs after Layout and before the children, so they see the adjusted rect.
			ApplyAspectRatio(parentWidth, parentHeight);
			// A snapshot list, so layout code that changes children doesn't break the loop.
			foreach (var child in controls.ToList())
				child.LayoutContent((int)rect.width, (int)rect.height);
		}

		/// <summary>Called on every control after the layout, with the screen size.</summary>
		protected virtual void Resize(int width, int height)
		{
			// Every control in the subtree gets the screen size, not its parent's.
			foreach (var child in controls.ToList())
				child.Resize(width, height);
		}

		public virtual void ShiftX(float offsetX)
		{
			// Moves the subtree without recomputing layout; the next Invalidate puts it back where
			// Layout says.
			rect.x += offsetX;
			foreach (var child in controls)
				child.ShiftX(offsetX);
		}

		public virtual void ShiftY(float offsetY)
		{
			rect.y += offsetY;
			foreach (var child in controls)
				child.ShiftY(offsetY);
		}

		protected virtual bool IsFlexible { get { return true; } }
		protected virtual bool IsFocusable { get { return true; } }

		protected virtual void HandleShortcut(object evt, ref bool dirty)
		{
		}

		// localisation

		public virtual void ApplyLocalization(bool force)
		{
			foreach (var child in controls)
				child.ApplyLocalization(force);
		}

		// drawing

		public virtual void BeginContent()
		{
		}

		protected virtual void EndContent()
		{
		}

		public virtual void Draw()
		{
		}

		/// <summary>Draws the control and its children while visible; a disabled control disables its children.</summary>
		public void DrawTree()
		{
			// A hidden control hides its whole subtree and queues no click.
			if (!Visible)
				return;
			// GUI.enabled is saved and restored so a disabled control disables its children but
			// not its siblings.
			bool enabled = GUI.enabled;
			GUI.enabled = enabled && IsActive;
			BeginContent();
			Draw();
			foreach (var child in controls.ToList())
				child.DrawTree();
			EndContent();
			// Checked after the children draw, so a child's handler is queued before its parent's,
			// and both run when the click lands in both.
			if (OnClick != null && GUI.enabled && Event.current.type == EventType.MouseDown && rect.Contains(Event.current.mousePosition))
				RootNode.actions += OnClick;
			GUI.enabled = enabled;
		}

		public override string ToString()
		{
			return GetType().Name + " " + id + " " + rect;
		}
	}

	public class MouseEvent
	{
	}

	public class KeyEvent
	{
	}

	/// <summary>
	/// Callbacks that controls defer out of the GUI pass; the state tree runs them after it.
	/// </summary>
	public static class RootNode
	{
		/// <summary>
		/// Handlers are combined with +=, so those queued in one pass run in the order they were
		/// added.
		/// </summary>
		public static Action actions;
		public static Action delegateOnLateUpdate;
	}
}
