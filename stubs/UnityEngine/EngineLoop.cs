// Stands in for the Unity engine: the player loop. The player (stubs/Player) queues input and runs
// frames; each frame calls Start once, then Update, LateUpdate and OnGUI on every live MonoBehaviour,
// and records what the GUI drew, with the GUIText and GUITexture elements, in Screen.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public class Drawn
		{
			public string Kind, Text, Value;
			public Rect Rect;
			public bool Enabled;

			public override string ToString()
			{
				return string.Format("{0,-10} {1,-28} {2}{3}{4}", Kind, System.FormattableString.Invariant($"({Rect.x},{Rect.y} {Rect.width}x{Rect.height})"),
					Text.Replace("\n", "\\n"), Value == null ? string.Empty : " [" + Value + "]", Enabled ? string.Empty : " (disabled)");
			}
		}

		/// <summary>What the last frame showed.</summary>
		public static readonly List<Drawn> Screen = new List<Drawn>();

		static readonly Dictionary<KeyCode, int> holds = new Dictionary<KeyCode, int>();
		static readonly List<KeyCode> pressed = new List<KeyCode>(), released = new List<KeyCode>();
		static Vector2? click;
		static string typed = string.Empty;

		/// <summary>Clicks at x, y (from the top left) in the next frame.</summary>
		public static void Click(float x, float y) { click = new Vector2(x, y); }

		/// <summary>Presses the key in the next frame and releases it in the one after.</summary>
		public static void Press(KeyCode key) { Hold(key, 1); }

		public static void Hold(KeyCode key, int frames)
		{
			pressed.Add(key);
			holds[key] = frames;
		}

		/// <summary>Types the text in the next frame.</summary>
		public static void Type(string text) { typed += text; }

		public static void Frame()
		{
			Time.frameCount++;
			Time.time += Time.deltaTime;
			ApplyInput();

			foreach (var mb in Live())
				if (!mb.started)
				{
					mb.started = true;
					Run(mb, "Start");
				}
			foreach (var mb in Live())
				Run(mb, "Update");
			foreach (var mb in Live())
				Run(mb, "LateUpdate");

			Screen.Clear();
			GUI.BeginPass();
			Event.current = new Event { type = GUI.clickPending ? EventType.MouseDown : Input.up.Count > 0 ? EventType.KeyUp : EventType.Repaint, mousePosition = GUI.clickPosition };
			foreach (var mb in Live())
				Run(mb, "OnGUI");
			if (GUI.clickPending)
				GUIUtility.keyboardControl = 0;
			GUI.clickPending = false;
			foreach (var text in Live<GUIText>())
				Screen.Add(new Drawn { Kind = "guitext", Rect = Viewport(text.transform.position), Text = text.text, Enabled = true });
			foreach (var texture in Live<GUITexture>())
				Screen.Add(new Drawn { Kind = "guitexture", Rect = texture.pixelInset, Text = texture.texture == null ? string.Empty : texture.texture.name ?? string.Empty, Enabled = true });
		}

		/// <summary>Ends the player: every live behaviour gets OnApplicationQuit.</summary>
		public static void Quit()
		{
			foreach (var mb in Live())
				Run(mb, "OnApplicationQuit");
		}

		static void ApplyInput()
		{
			Input.down.Clear();
			Input.up.Clear();
			foreach (var key in released)
			{
				Input.held.Remove(key);
				Input.up.Add(key);
			}
			released.Clear();
			foreach (var key in pressed)
			{
				Input.held.Add(key);
				Input.down.Add(key);
			}
			pressed.Clear();
			foreach (var key in holds.Keys.ToList())
				if (--holds[key] <= 0)
				{
					holds.Remove(key);
					released.Add(key);
				}
			Input.mouseUp = Input.mouseDown;
			Input.mouseDown = click.HasValue;
			GUI.clickPending = click.HasValue;
			if (click.HasValue)
			{
				GUI.clickPosition = click.Value;
				Input.mousePosition = new Vector3(click.Value.x, UnityEngine.Screen.height - click.Value.y, 0f);
			}
			click = null;
			Input.inputString = typed;
			typed = string.Empty;
		}

		static Rect Viewport(Vector3 position)
		{
			return new Rect(position.x * UnityEngine.Screen.width, (1f - position.y) * UnityEngine.Screen.height, 0f, 0f);
		}

		static IEnumerable<MonoBehaviour> Live()
		{
			return MonoBehaviour.all.ToArray().Where(mb => mb.IsLive);
		}

		static IEnumerable<T> Live<T>() where T : Behaviour
		{
			return GameObject.scene.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).Where(b => b.enabled);
		}

		static void Run(MonoBehaviour mb, string message)
		{
			try
			{
				if (mb.IsLive)
					mb.Send(message);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine("EXCEPTION in " + mb.GetType().Name + "." + message + ": " + (ex.InnerException ?? ex));
			}
		}
	}
}
