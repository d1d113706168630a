using System;
using System.Diagnostics;
using System.IO;

namespace b
{
  /// <summary>
  /// Logging, the real time clock and file access of the application.
  /// </summary>
  public static class AppLog
  {
    static readonly Stopwatch clock = Stopwatch.StartNew();

    /// <summary>Developer mode of a developer's build: off in this one.</summary>
    public static bool UseDev { get { return false; } }

    public static void Log(LogCat cat, string message, UnityEngine.Object context = null)
    {
      Write("INFO", cat + ": " + message);
    }

    public static void Error(string message, UnityEngine.Object context = null)
    {
      Write("ERROR", message);
    }

    public static void Error(string message, Exception ex, UnityEngine.Object context = null)
    {
      Write("ERROR", message + ": " + ex);
    }

    public static void Warning(string message)
    {
      Write("WARNING", message);
    }

    public static void A(string message, UnityEngine.Object context = null) { Error(message, context); }

    public static void A(string message, Exception ex, UnityEngine.Object context = null) { Error(message, ex, context); }

    public static void a(LogCat cat, string message, UnityEngine.Object context = null) { Log(cat, message, context); }

    public static void a(string message, UnityEngine.Object context = null) { Write("INFO", message); }

    /// <summary>Asserts the condition.</summary>
    public static void A(bool condition, string message = null)
    {
      if (!condition)
        Error("Assertion failed" + (message == null ? "" : ": " + message));
    }

    /// <summary>Parses an integer in the given radix; returns the default when the text is no number.</summary>
    public static int A(string text, int defaultValue, int radix)
    {
      try
      {
        return Convert.ToInt32(text.Trim(), radix);
      }
      catch (Exception)
      {
        return defaultValue;
      }
    }

    /// <summary>Real time in seconds since the start.</summary>
    public static double E()
    {
      return clock.Elapsed.TotalSeconds;
    }

    /// <summary>Reads a text file; null when it can't be read.</summary>
    public static string F(string path)
    {
      return File.Exists(path) ? File.ReadAllText(path) : null;
    }

    public static void SaveBytes(string path, byte[] data)
    {
      File.WriteAllBytes(path, data);
    }

    static void Write(string level, string message)
    {
      Console.Error.WriteLine(level + " " + message);
    }
  }
}
