/*
 * Parses the text of an fx:Style XML node as a CSS-like stylesheet into three lookup tables:
 * ".name{...}" blocks, "mx|Type{...}" blocks and the first "global{...}" block. Create checks the
 * node name, and the constructor fills the tables once.
 */
using System.Xml;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Linq;

namespace Magic.Gui.Unity.Controls
{
	public class Styles
	{
		public Dictionary<string, Dictionary<string, string>> ClassRules = new Dictionary<string, Dictionary<string, string>>();
		public Dictionary<string, Dictionary<string, string>> MixinRules = new Dictionary<string, Dictionary<string, string>>();
		public Dictionary<string, string> GlobalValues = new Dictionary<string, string>();

		public Styles(XmlNode node)
		{
			Parse(node.InnerText);
		}

		public static Styles Create(XmlNode node)
		{
			// Any other or missing node yields null rather than an empty Styles.
			return (node != null && node.Name == "fx:Style") ? new Styles(node) : null;
		}

		void Parse(string data)
		{
			// Strips a directive starting with @ at the very start of the text, plus all
			// whitespace, so "1px solid" is stored as "1pxsolid".
			data = Regex.Replace(data, @"(^@[^;]*;|\s)", string.Empty);

			// \w stops at hyphens, so a class such as ".my-btn" is not captured under its full
			// name.
			var classMatches = Regex.Matches(data, @"\.(\w+){([^}]*)}").Cast<Match>();

			foreach (var m in classMatches.Select(f => f.Groups))
			{
				string className = m[1].Value;
				string classProperties = m[2].Value;

				var styles = Regex.Matches(classProperties, @"(\w+):([^;]+)").Cast<Match>();

				foreach (var c in styles.Select(f => f.Groups))
				{
					// A block with no properties gets no entry; repeated properties keep the last
					// value.
					if (!ClassRules.ContainsKey(className)) ClassRules[className] = new Dictionary<string, string>();
					ClassRules[className][c[1].Value] = c[2].Value;
				}
			}

			var mxMatches = Regex.Matches(data, @"(mx\|\w+){([^}]*)}").Cast<Match>();

			foreach (var m in mxMatches.Select(f => f.Groups))
			{
				// "mx|Button" is stored under the key "mx:Button".
				string className = m[1].Value.Replace("mx|", "mx:");
				string classProperties = m[2].Value;

				var styles = Regex.Matches(classProperties, @"(\w+):([^;]+)").Cast<Match>();

				foreach (var c in styles.Select(f => f.Groups))
				{
					if (!MixinRules.ContainsKey(className)) MixinRules[className] = new Dictionary<string, string>();
					MixinRules[className][c[1].Value] = c[2].Value;
				}
			}

			var globalMatch = Regex.Match(data, @"global\s*{([^}]*)}");

			if (!string.IsNullOrEmpty(globalMatch.Value))
			{
				string classProperties = globalMatch.Groups[1].Value;
				var styles = Regex.Matches(classProperties, @"(\w+):([^;]+)").Cast<Match>();

				foreach (var c in styles.Select(f => f.Groups))
				{
					GlobalValues[c[1].Value] = c[2].Value;
				}
			}
		}
	}
}
