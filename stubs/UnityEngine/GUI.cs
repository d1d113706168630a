// Stands in for the Unity engine: immediate-mode GUI. Each OnGUI pass records what is drawn
// (EngineLoop.Drawn), and buttons, toggles, fields and sliders answer the click or typing
// that the player queued for the frame inside their rect.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}

	public enum FontStyle
	{
		Normal,
		Bold,
		Italic,
		BoldAndItalic
	}

	public class RectOffset
	{
		public int left, right, top, bottom;

		internal RectOffset Copy() { return (RectOffset)MemberwiseClone(); }
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor;

		internal GUIStyleState Copy() { return (GUIStyleState)MemberwiseClone(); }
	}

	public class GUIContent
	{
		public string text, tooltip;

		public GUIContent(string text) : this(text, null)
		{
		}

		public GUIContent(string text, string tooltip)
		{
			this.text = text;
			this.tooltip = tooltip;
		}
	}

	public class GUIStyle
	{
		public string name = string.Empty;
		public GUIStyleState normal = new GUIStyleState(), hover = new GUIStyleState(), active = new GUIStyleState(), focused = new GUIStyleState();
		public GUIStyleState onNormal = new GUIStyleState(), onHover = new GUIStyleState(), onActive = new GUIStyleState();
		public RectOffset padding = new RectOffset(), border = new RectOffset(), overflow = new RectOffset(), margin = new RectOffset();
		public TextAnchor alignment;
		public Font font;
		public int fontSize;
		public FontStyle fontStyle;
		public bool wordWrap;
		public float fixedWidth, fixedHeight;

		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			if (other == null)
				return;
			name = other.name;
			normal = other.normal.Copy(); hover = other.hover.Copy(); active = other.active.Copy(); focused = other.focused.Copy();
			onNormal = other.onNormal.Copy(); onHover = other.onHover.Copy(); onActive = other.onActive.Copy();
			padding = other.padding.Copy(); border = other.border.Copy(); overflow = other.overflow.Copy(); margin = other.margin.Copy();
			alignment = other.alignment; font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle;
			wordWrap = other.wordWrap; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
		}

		float CharWidth { get { return (fontSize > 0 ? fontSize : 13) * 0.55f; } }
		float LineHeight { get { return (fontSize > 0 ? fontSize : 13) * 1.25f; } }

		/// <summary>Size of the text on one line per line break, from a plain font metric.</summary>
		public Vector2 CalcSize(GUIContent content)
		{
			var lines = (content.text ?? string.Empty).Split('\n');
			return new Vector2(lines.Max(l => l.Length) * CharWidth + padding.left + padding.right, lines.Length * LineHeight + padding.top + padding.bottom);
		}

		public float CalcHeight(GUIContent content, float width)
		{
			int perLine = Mathf.Max(1, (int)((width - padding.left - padding.right) / CharWidth));
			// Wraps by character count, unlike Unity, which wraps at words using the font's glyph
			// widths: at width 100 with fontSize 0, CharWidth is 7.15 and perLine 13, so a
			// 30-character wrapped line counts 1 + 29/13 = 3 lines.
			int lines = (content.text ?? string.Empty).Split('\n').Sum(l => wordWrap ? 1 + Mathf.Max(0, l.Length - 1) / perLine : 1);
			return lines * LineHeight + padding.top + padding.bottom;
		}
	}

	public class GUISettings
	{
		public Color cursorColor = Color.white, selectionColor = new Color(0.5f, 0.5f, 1f);
	}

	public class GUISkin : Object
	{
		readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();
		public GUISettings settings = new GUISettings();

		public GUISkin()
		{
			foreach (var n in new[] { "label", "button", "toggle", "textfield", "box", "horizontalslider", "horizontalsliderthumb", "verticalslider", "verticalsliderthumb", "horizontalscrollbar", "horizontalscrollbarthumb", "verticalscrollbar", "verticalscrollbarthumb" })
			{
				var style = new GUIStyle { name = n };
				foreach (var state in new[] { style.normal, style.hover, style.active, style.focused, style.onNormal, style.onHover, style.onActive })
					state.background = new Texture2D(16, 16);
				styles[n] = style;
			}
		}

		public GUIStyle horizontalScrollbar { get { return styles["horizontalscrollbar"]; } set { styles["horizontalscrollbar"] = value; } }
		public GUIStyle horizontalScrollbarThumb { get { return styles["horizontalscrollbarthumb"]; } set { styles["horizontalscrollbarthumb"] = value; } }
		public GUIStyle verticalScrollbar { get { return styles["verticalscrollbar"]; } set { styles["verticalscrollbar"] = value; } }
		public GUIStyle verticalScrollbarThumb { get { return styles["verticalscrollbarthumb"]; } set { styles["verticalscrollbarthumb"] = value; } }

		public GUIStyle FindStyle(string styleName)
		{
			GUIStyle style;
			return styles.TryGetValue(styleName.ToLowerInvariant(), out style) ? style : null;
		}
	}

	public static class GUIUtility
	{
		public static int keyboardControl;
	}

	public enum EventType
	{
		MouseDown,
		MouseUp,
		KeyDown,
		KeyUp,
		Repaint,
		Layout
	}

	public class Event
	{
		public static Event current { get; internal set; } = new Event();

		public EventType type = EventType.Repaint;
		public Vector2 mousePosition;
	}

	public static class GUI
	{
		static readonly Stack<Vector2> scrollOffsets = new Stack<Vector2>();
		internal static int controlId;
		internal static bool clickPending;
		internal static Vector2 clickPosition;

		public static bool enabled = true;
		public static GUISkin skin = new GUISkin();

		static Rect Place(Rect rect)
		{
			Vector2 offset = scrollOffsets.Count == 0 ? Vector2.zero : scrollOffsets.Peek();
			return new Rect(rect.x + offset.x, rect.y + offset.y, rect.width, rect.height);
		}

		static EngineLoop.Drawn Record(string kind, Rect rect, string text)
		{
			var drawn = new EngineLoop.Drawn { Kind = kind, Rect = Place(rect), Text = text ?? string.Empty, Enabled = enabled };
			EngineLoop.Screen.Add(drawn);
			return drawn;
		}

		/// <summary>Takes the frame's click when it falls inside the drawn control.</summary>
		static bool Clicked(EngineLoop.Drawn drawn)
		{
			if (!clickPending || !drawn.Enabled || !drawn.Rect.Contains(clickPosition))
				return false;
			clickPending = false;
			return true;
		}

		public static void Label(Rect rect, string text) { Record("label", rect, text); }
		/// <summary>
		/// The style is ignored here, unlike Unity, which draws the label with it.
		/// </summary>
		public static void Label(Rect rect, string text, GUIStyle style) { Record("label", rect, text); }
		public static void Label(Rect rect, GUIContent content, GUIStyle style) { Record("label", rect, content.text); }
		/// <summary>A box without text shows its background image, named.</summary>
		public static void Box(Rect rect, string text, GUIStyle style) { Record("box", rect, text == string.Empty && style.normal.background != null ? style.normal.background.name : text); }
		/// <summary>A texture shows its name.</summary>
		public static void DrawTexture(Rect rect, Texture image) { Record("texture", rect, image == null ? string.Empty : image.name); }

		public static bool Button(Rect rect, string text) { return Clicked(Record("button", rect, text)); }
		/// <summary>
		/// The style is ignored, unlike Unity, which draws and sizes the button with it.
		/// </summary>
		public static bool Button(Rect rect, string text, GUIStyle style) { return Button(rect, text); }
		public static bool Button(Rect rect, GUIContent content, GUIStyle style) { return Button(rect, content.text); }

		public static bool Toggle(Rect rect, bool value, GUIContent content, GUIStyle style)
		{
			var drawn = Record("toggle", rect, content.text);
			drawn.Value = value ? "on" : "off";
			return Clicked(drawn) ? !value : value;
		}

		public static string TextField(Rect rect, string text, GUIStyle style) { return Field(rect, text, text); }

		public static string PasswordField(Rect rect, string password, char maskChar, GUIStyle style)
		{
			return Field(rect, password, new string(maskChar, (password ?? string.Empty).Length));
		}

		static string Field(Rect rect, string text, string shown)
		{
			int id = ++controlId;
			var drawn = Record("textfield", rect, shown);
			if (Clicked(drawn))
				GUIUtility.keyboardControl = id;
			if (GUIUtility.keyboardControl != id || !drawn.Enabled)
				return text;
			drawn.Value = "focused";
			text = text ?? string.Empty;
			// Only Backspace and typed characters at the end of the text are handled, unlike
			// Unity, which also keeps a caret, selection and arrow keys.
			foreach (char c in (Input.GetKeyDown(KeyCode.Backspace) ? "\b" : string.Empty) + Input.inputString)
				text = c != '\b' ? text + c : text.Length > 0 ? text.Substring(0, text.Length - 1) : text;
			return text;
		}

		public static float HorizontalSlider(Rect rect, float value, float min, float max, GUIStyle slider, GUIStyle thumb)
		{
			var drawn = Record("slider", rect, null);
			if (Clicked(drawn))
				value = min + (clickPosition.x - drawn.Rect.x) / drawn.Rect.width * (max - min);
			drawn.Value = value.ToString("0.##");
			return value;
		}

		public static float VerticalSlider(Rect rect, float value, float top, float bottom, GUIStyle slider, GUIStyle thumb)
		{
			var drawn = Record("slider", rect, null);
			if (Clicked(drawn))
				value = top + (clickPosition.y - drawn.Rect.y) / drawn.Rect.height * (bottom - top);
			drawn.Value = value.ToString("0.##");
			return value;
		}

		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, GUIStyle horizontal, GUIStyle vertical)
		{
			Rect placed = Place(position);
			// Only offsets the controls inside; the scroll position comes back unchanged, unlike
			// Unity, which draws scrollbars, clips the view and scrolls on input.
			scrollOffsets.Push(new Vector2(placed.x - scrollPosition.x - viewRect.x, placed.y - scrollPosition.y - viewRect.y));
			return scrollPosition;
		}

		public static void EndScrollView()
		{
			scrollOffsets.Pop();
		}

		internal static void BeginPass()
		{
			scrollOffsets.Clear();
			controlId = 0;
			enabled = true;
		}
	}

	public class GUIText : Behaviour
	{
		public string text = string.Empty;
		public Font font;
		public float lineSpacing = 1f;
	}

	public class GUITexture : Behaviour
	{
		/// <summary>
		/// Starts with a blank 0 by 0 texture, unlike Unity, whose new GUITexture has none.
		/// </summary>
		public Texture texture = new Texture2D(0, 0);
		public Rect pixelInset;
		public Color color = Color.gray;
	}
}
