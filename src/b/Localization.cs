using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace b
{
  /// <summary>
  /// The texts of the game in the language set by the variable "language", read from
  /// Resources Localization/&lt;language&gt; as lines "key=text" (\n for a line break).
  /// </summary>
  public static class Localization
  {
    private static readonly Dictionary<string, string> variables = new Dictionary<string, string>();
    private static Dictionary<string, string> texts = new Dictionary<string, string>();

    /// <summary>
    /// This does nothing; variables set with SetVariable take effect at EndUpdate.
    /// </summary>
    public static void BeginUpdate()
    {
    }

    public static void SetVariable(string name, string value)
    {
      variables[name] = value;
    }

    /// <summary>Loads the texts for the variables set.</summary>
    public static void EndUpdate()
    {
      // The old texts are dropped first, so after a failed load every Get returns its default.
      texts = new Dictionary<string, string>();
      string language;
      var asset = variables.TryGetValue("language", out language) ? Resources.Load("Localization/" + language) as TextAsset : null;
      if (asset == null)
      {
        // When no language was set, the name prints as empty.
        AppLog.Error("Localization: no texts for language " + language);
        return;
      }
      foreach (var line in asset.text.Split('\n'))
      {
        int separator = line.IndexOf('=');
        // Lines without '=' or with nothing before it are skipped. Keys are trimmed and later
        // lines win.
        if (separator > 0)
          texts[line.Substring(0, separator).Trim()] = line.Substring(separator + 1).TrimEnd('\r').Replace("\\n", "\n");
      }
    }

    /// <summary>The text of the key, else the default.</summary>
    public static string Get(string key, string defaultText)
    {
      string text;
      // A null key gives the default instead of throwing from the dictionary.
      return key != null && texts.TryGetValue(key, out text) ? text : defaultText;
    }

    public static string Get(string key) { return Get(key, key); }

    /// <summary>The keys matching the pattern, with their texts.</summary>
    public static List<KeyValuePair<string, string>> FindTexts(string pattern)
    {
      // The pattern may match anywhere in the key unless it is anchored, for example "^menu\.".
      return texts.Where(t => Regex.IsMatch(t.Key, pattern)).ToList();
    }
  }
}
