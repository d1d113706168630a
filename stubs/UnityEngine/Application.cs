// Stands in for the Unity engine: the player's application facts. The platform is a desktop player;
// levels (scenes) are not loaded, but loading one in place of the scene drops the old scene's placeholders.
namespace UnityEngine
{
	public static class Application
	{
		public static bool isEditor { get { return false; } }
		public static bool isWebPlayer { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		/// <summary>The machine's language, from its culture.</summary>
		public static SystemLanguage systemLanguage
		{
			// Only German or English comes back here, unlike Unity, which reports many languages.
			get { return System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "de" ? SystemLanguage.German : SystemLanguage.English; }
		}
		public static string dataPath { get { return System.IO.Path.GetFullPath("Assets"); } }
		public static string absoluteURL { get { return "file://" + dataPath; } }

		/// <summary>Set once Quit was called; the player ends its loop.</summary>
		public static bool HasQuit { get; private set; }

		/// <summary>
		/// Only sets the flag, unlike Unity, where Quit ends the application.
		/// </summary>
		public static void Quit() { HasQuit = true; }

		/// <summary>
		/// Writes the address to the error stream, unlike Unity, which opens it in a browser.
		/// </summary>
		public static void OpenURL(string url) { System.Console.Error.WriteLine("OpenURL " + url); }

		public static void LoadLevel(string name) { GameObject.UnloadPlaceholders(); }
		public static void LoadLevel(int index) { GameObject.UnloadPlaceholders(); }
		public static void LoadLevelAdditive(string name) { }
		public static AsyncOperation LoadLevelAsync(string name) { GameObject.UnloadPlaceholders(); return new AsyncOperation(); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return new AsyncOperation(); }
	}

	public enum RuntimePlatform
	{
		OSXPlayer,
		WindowsPlayer,
		IPhonePlayer,
		Android,
		LinuxPlayer
	}

	public enum SystemLanguage
	{
		English,
		German
	}

	public class AsyncOperation
	{
		/// <summary>
		/// Always done at once, unlike Unity, where an operation finishes over later frames.
		/// </summary>
		public bool isDone { get { return true; } }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// A fixed level, unlike Unity, which reports the graphics hardware's shader level.
		/// </summary>
		public static int graphicsShaderLevel { get { return 30; } }
	}

	public struct Resolution
	{
		public int width, height;
	}

	/// <summary>The resolution set is kept in PlayerPrefs for the player's next start.</summary>
	public static class Screen
	{
		public static int width { get; private set; } = int.Parse(PlayerPrefs.GetString("Screen.width", "1024"));
		public static int height { get; private set; } = int.Parse(PlayerPrefs.GetString("Screen.height", "768"));
		public static bool fullScreen = bool.Parse(PlayerPrefs.GetString("Screen.fullScreen", "False"));

		public static Resolution[] resolutions
		{
			// A fixed list, unlike Unity, which lists the display's supported modes.
			get { return new[] { new Resolution { width = 800, height = 600 }, new Resolution { width = 1024, height = 768 }, new Resolution { width = 1280, height = 720 }, new Resolution { width = 1920, height = 1080 } }; }
		}

		public static void SetResolution(int w, int h, bool full)
		{
			width = w;
			height = h;
			fullScreen = full;
			PlayerPrefs.SetString("Screen.width", w.ToString());
			PlayerPrefs.SetString("Screen.height", h.ToString());
			PlayerPrefs.SetString("Screen.fullScreen", full.ToString());
		}
	}

	/// <summary>Keeps its values in PlayerPrefs.txt in the working folder.</summary>
	public static class PlayerPrefs
	{
		const string File = "PlayerPrefs.txt";

		public static string GetString(string key, string defaultValue)
		{
			string value;
			return Load().TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			var prefs = Load();
			prefs[key] = value;
			var lines = new System.Collections.Generic.List<string>();
			foreach (var pair in prefs)
				lines.Add(pair.Key + "=" + System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(pair.Value)));
			System.IO.File.WriteAllLines(File, lines);
		}

		static System.Collections.Generic.Dictionary<string, string> Load()
		{
			var prefs = new System.Collections.Generic.Dictionary<string, string>();
			if (System.IO.File.Exists(File))
				foreach (var line in System.IO.File.ReadAllLines(File))
				{
					int eq = line.IndexOf('=');
					prefs[line.Substring(0, eq)] = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(line.Substring(eq + 1)));
				}
			return prefs;
		}
	}
}
