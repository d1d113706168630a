using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace b
{
  /// <summary>
  /// Logging, the real time clock, files and facts of the running application.
  /// </summary>
  public static class AppLog
  {
    /// <summary>
    /// Starts when AppLog is first used, so GetTime counts from then.
    /// </summary>
    static readonly Stopwatch clock = Stopwatch.StartNew();
    /// <summary>
    /// GameObject.Find sees only active objects; the cache lets an object hidden here be shown
    /// again.
    /// </summary>
    static readonly Dictionary<string, GameObject> switchedObjects = new Dictionary<string, GameObject>();

    /// <summary>Developer mode of a developer's build: off in this one.</summary>
    public static bool UseDev { get { return false; } }
    public static bool kc { get { return false; } }
    public static bool AllowAllTracksAndNoLockOut { get { return false; } }
    public static bool ForceDressFeature { get { return false; } }
    public static bool HaveHtmlDebug { get { return false; } }
    /// <summary>Bundles a developer's build makes fail on purpose: none.</summary>
    public static readonly string[] FailingBundles = new string[0];

    // logging

    public static void Log(LogCat cat, string message, UnityEngine.Object context = null) { Write("INFO", cat + ": " + message); }
    public static void Log(string message, UnityEngine.Object context = null) { Write("INFO", message); }

    public static void Warning(string message) { Write("WARNING", message); }
    public static void Warning(LogCat cat, string message, UnityEngine.Object context = null) { Write("WARNING", cat + ": " + message); }

    public static void Error(string message, UnityEngine.Object context = null) { Write("ERROR", message); }
    public static void Error(string message, Exception ex, UnityEngine.Object context = null) { Write("ERROR", message + ": " + ex); }
    public static void Error(LogCat cat, string message, UnityEngine.Object context = null) { Error(cat + ": " + message, context); }
    public static void Error(LogCat cat, string message, Exception ex, UnityEngine.Object context) { Error(cat + ": " + message, ex, context); }

    /// <summary>Logs that the application can't go on.</summary>
    public static void Fatal() { Error("fatal error"); }

    public static void Assert(bool condition, string message = null)
    {
      if (!condition)
        Error("Assertion failed" + (message == null ? "" : ": " + message));
    }

    /// <summary>The text with the values of the password and login token parameters in it hidden, for a log.</summary>
    public static string HideSecrets(string text)
    {
      // The value ends at '&', '|' or whitespace: "a=1&password=x y" gives "a=1&password=*** y".
      // The \b keeps "mypass=" as it is.
      return System.Text.RegularExpressions.Regex.Replace(text, "\\b(password|pass|fbid)=[^&|\\s]*", "$1=***");
    }

    static void Write(string level, string message)
    {
      Console.Error.WriteLine(level + " " + message);
      Network.ConsoleLog.Add(level + " " + message);
    }

    // values

    /// <summary>Parses an integer in the given radix; returns the default when the text is no number.</summary>
    public static int ParseInt(string text, int defaultValue, int radix)
    {
      try
      {
        // Null text, a radix other than 2, 8, 10 or 16, bad digits and overflow all throw and give
        // the default. ParseInt("ff", 0, 16) is 255.
        return Convert.ToInt32(text.Trim(), radix);
      }
      catch (Exception)
      {
        return defaultValue;
      }
    }

    public static bool ParseEnum<T>(string text, ref T value, bool ignoreCase = true) where T : struct
    {
      T parsed;
      // On failure the value keeps what it had. Numeric text such as "3" also parses.
      if (!Enum.TryParse(text, ignoreCase, out parsed))
        return false;
      value = parsed;
      return true;
    }

    /// <summary>Hash a password is sent and kept as.</summary>
    public static string GetStringIdentifierChecksum(string text)
    {
      // Null is hashed as the empty string; the result is 32 lowercase hex digits.
      return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty))).ToLowerInvariant();
    }

    /// <summary>Colour of the hue (degrees), saturation and value.</summary>
    public static Color HsvToColor(float hue, float saturation, float value)
    {
      // Negative hues wrap around: -30 becomes 330, which is sector 5. h always lies in [0, 6).
      float h = (hue % 360f + 360f) % 360f / 60f;
      // For hue 120, saturation 1 and value 1: h = 2, c = 1, x = 0, m = 0, and sector 2 gives pure
      // green.
      float c = value * saturation, x = c * (1f - Math.Abs(h % 2f - 1f)), m = value - c;
      int sector = (int)h;
      float r = sector == 0 || sector == 5 ? c : sector == 1 || sector == 4 ? x : 0f;
      float g = sector == 1 || sector == 2 ? c : sector == 0 || sector == 3 ? x : 0f;
      float b = sector == 3 || sector == 4 ? c : sector == 2 || sector == 5 ? x : 0f;
      return new Color(r + m, g + m, b + m);
    }

    // time

    /// <summary>Real time in seconds since the start.</summary>
    public static float GetTime()
    {
      return (float)clock.Elapsed.TotalSeconds;
    }

    // platform

    public static MagicPlatform GetPlatform() { return MagicPlatform.DESKTOP; }
    public static MagicBuildTarget GetBuildTarget() { return MagicBuildTarget.StandaloneLinux; }
    public static string GetCountry() { return RegionInfo.CurrentRegion.TwoLetterISORegionName; }
    public static string GetDataPath() { return Application.dataPath; }

    /// <summary>Whether the player is an OS X application bundle (its data lies one folder deeper).</summary>
    public static bool IsOsxAppBundle() { return Application.platform == RuntimePlatform.OSXPlayer; }

    /// <summary>Whether scenes are loaded blocking rather than asynchronously.</summary>
    public static bool IsSceneLoadingBlocking() { return false; }

    /// <summary>Whether missing font files are expected (the editor has no font bundle).</summary>
    public static bool FontsMayBeMissing() { return Application.isEditor; }

    /// <summary>The installation's id, made once and kept in the PlayerPrefs.</summary>
    public static string GetInstallationId()
    {
      // The null default tells a missing key apart from a stored id.
      string id = PlayerPrefs.GetString("InstallationId", null);
      if (id == null)
        PlayerPrefs.SetString("InstallationId", id = Guid.NewGuid().ToString("N"));
      return id;
    }

    public static void Exit()
    {
      Application.Quit();
    }

    /// <summary>Shows or hides the scene object of that name.</summary>
    public static void SetObjectActive(string name, bool active)
    {
      GameObject go;
      if (!switchedObjects.TryGetValue(name, out go) || !go)
        switchedObjects[name] = go = GameObject.Find(name);
      if (go)
        go.SetActiveRecursively(active);
    }

    /// <summary>The audio listener of the scene object of that name or below it, switched on or off; null when there is none.</summary>
    public static AudioListener SwitchAudioListener(string name, bool enable)
    {
      GameObject go = GameObject.Find(name);
      AudioListener listener = go ? go.GetComponentInChildren<AudioListener>() : null;
      if (listener)
        listener.enabled = enable;
      return listener;
    }

    // files

    /// <summary>Reads a text file; null when it can't be read.</summary>
    public static string ReadTextFile(string path)
    {
      // A missing file gives null.
      return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    /// <summary>The files below the folder.</summary>
    public static IEnumerable<string> GetFiles(string folder)
    {
      // Backslashes become '/', so paths look the same on every platform.
      return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f.Replace('\\', '/'));
    }

    public static void SaveBytes(string path, byte[] data)
    {
      File.WriteAllBytes(path, data);
    }
  }
}
