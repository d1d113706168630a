/*
 * Turns style text into Unity GUI objects: named and hex colors, font weight and style pairs,
 * fonts picked from the "Fonts" asset bundle, textures located through the folder provider, and
 * nine-slice borders from scale grid values. It keeps two lazily filled static caches, a box style
 * built once and a list of font files scanned on the first font request and not rescanned
 * afterwards. LoadTextureFromSource can copy Embed(...) parameters into a caller's dictionary
 * under the same scaleGrid keys that ReadScaleGrid and ApplyScaleGrid read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using b;
using App.AssetBundles;
using Network;

namespace Magic.Gui.Unity.Reader
{
	public static class GuiHelper
	{
		public const string DefaultFontName = "Ubuntu";

		/// <summary>
		/// Fallback for ParseColor when the text is not a #RRGGBB or #RRGGBBAA value; keys use the
		/// default case-sensitive comparer, so "Red" is not found.
		/// </summary>
		public static Dictionary<string, Color> ColorNames = new Dictionary<string, Color>
		{
			{ "black",   new Color(0, 0, 0) },
			{ "gray",    new Color(0.5f, 0.5f, 0.5f) },
			{ "maroon",  new Color(0.5f, 0, 0) },
			{ "red",     new Color(1, 0, 0) },
			{ "green",   new Color(0, 0.5f, 0) },
			{ "lime",    new Color(0, 1, 0) },
			{ "olive",   new Color(0.5f, 0.5f, 0) },
			{ "yellow",  new Color(1, 1, 0) },
			{ "navy",    new Color(0, 0, 0.5f) },
			{ "blue",    new Color(0, 0, 1) },
			{ "purple",  new Color(0.5f, 0, 0.5f) },
			{ "fuchsia", new Color(1, 0, 1) },
			{ "teal",    new Color(0, 0.5f, 0.5f) },
			{ "aqua",    new Color(0, 1, 1) },
			{ "silver",  new Color(0.75f, 0.75f, 0.75f) },
			{ "white",   new Color(1, 1, 1) }
		};

		public static GUIStyle GetBoxStyle()
		{
			if (_defaultBackgroundStyle == null)
			{
				// A 3x3 white frame with a transparent centre pixel; with a 1-pixel border on
				// every side, stretching keeps the frame one pixel thick and only scales the clear
				// middle, which draws an outline box.
				var t = new Texture2D(3, 3, TextureFormat.ARGB32, false);
				t.SetPixels(new Color[] { Color.white, Color.white, Color.white, Color.white, Color.clear, Color.white, Color.white, Color.white, Color.white, });
				// Point filtering stops the white edge from blending into the transparent centre
				// when scaled.
				t.filterMode = FilterMode.Point;
				// No mipmaps are built, and the CPU-side pixel copy is released because the pixels
				// are not changed again.
				t.Apply(false, true);
				var s = new GUIStyle();
				s.normal.background = t;
				_defaultBackgroundStyle = s;
				_defaultBackgroundStyle.border.top = _defaultBackgroundStyle.border.left = _defaultBackgroundStyle.border.right = _defaultBackgroundStyle.border.bottom = _defaultBackgroundStyle.border.left = 1;
			}
			return _defaultBackgroundStyle;
		}
		private static GUIStyle _defaultBackgroundStyle;

		public static GUIStyle GetStyle(string name)
		{
			var s = AppState.Get().LF.FindStyle(name);
			if (s == null)
				AppLog.Error(LogCat.GUI, "GuiHelper: failed to get style '" + name + "'", null);
			// Returns a copy, so callers can change it without altering the style held by the
			// skin.
			return new GUIStyle(s);
		}

		/// <summary>
		/// Anything other than exactly "normal" counts as set: ("bold", "italic") gives
		/// BoldAndItalic, ("normal", "oblique") gives Italic.
		/// </summary>
		public static FontStyle ParseFontStyle(string weight, string style)
		{
			return
				weight != "normal"
					? (style != "normal" ? FontStyle.BoldAndItalic : FontStyle.Bold)
					: (style != "normal" ? FontStyle.Italic : FontStyle.Normal);
		}

		/// <summary>
		/// Inverse of ParseFontStyle; for example, BoldAndItalic yields "bold" and "italic".
		/// </summary>
		public static void FontStyleToNames(FontStyle fontStyle, out string fontWeight, out string fontStyleName)
		{
			fontWeight = fontStyle != FontStyle.Normal && fontStyle != FontStyle.Italic ? "bold" : "normal";
			fontStyleName = fontStyle != FontStyle.Normal && fontStyle != FontStyle.Bold ? "italic" : "normal";
		}

		public static Font LoadFontFile(string fontName)
		{
			return AssetBundleManager.FindAsset("Fonts/" + fontName + ".ttf") as Font;
		}

		public static Font LoadFont(string fontFamily, int fontSize, string fontWeight, string fontStyle)
		{
			int availableFontSize;
			return LoadFontAndSize(fontFamily, fontSize, fontWeight, fontStyle, out availableFontSize);
		}

		/// <summary>
		/// Picks the largest cached size not above the requested one for the same family and style.
		/// For example, with Ubuntu12Bold and Ubuntu16Bold present, a bold request for 14 returns
		/// the 12 font with availableFontSize 12, and a request for 10 gives -1 and null.
		/// </summary>
		public static Font LoadFontAndSize(string fontFamily, int fontSize, string fontWeight, string fontStyle, out int availableFontSize)
		{
			if (_fonts == null)
			{
				// The list is created before the bundle is queried, so if the content is
				// unavailable the empty cache stays and later calls do not retry.
				_fonts = new List<FontAsset>();
				var path = "Fonts";
				var names = State.GetState<AssetBundleManager>().GetBundleContent(path, true);
				if (names == null)
				{
					AppLog.Warning("GuiHelper.LoadFont: failed to get bundle content " + path);
				}
				else
				{
					// extract available font names using regular expression
					var fontMatches = from nm in names
						let m = Regex.Match(nm, @"/([a-zA-Z]+)([\d]+)([\D]+).ttf$")
						where m.Success
						select m;

					// store (cache) available fonts
					foreach (var fontMatch in fontMatches)
					{
						// A name like ".../Ubuntu12Bold.ttf" splits into letters for the family,
						// digits for the size and the non-digit rest for the style.
						_fonts.Add(new FontAsset()
						{
							Family = fontMatch.Groups[1].Value,
							Size = Convert.ToInt32(fontMatch.Groups[2].Value),
							Style = fontMatch.Groups[3].Value
						});
					}
				}
			}

			// compose style string
			var styleString = ParseFontStyle(fontWeight, fontStyle).ToString();

			// search for exact match
			var availSize = -1;
			foreach (var font in _fonts)
			{
				if (font.Family == fontFamily && font.Style == styleString && font.Size <= fontSize && font.Size > availSize)
				{
					availSize = font.Size;
				}
			}
			availableFontSize = availSize;
			if (availSize != -1)
			{
				if (availSize != fontSize)
					AppLog.Log(LogCat.GUI, string.Format("GuiHelper.LoadFont: failed to get target font size {0}, using {1} instead", fontSize, availSize), null);
				return AssetBundleManager.FindAsset("Fonts/" + fontFamily + availSize + styleString + ".ttf") as Font;
			}

			// The error is suppressed when the log reports that fonts may be missing; null is
			// returned either way.
			if (!AppLog.FontsMayBeMissing())
				AppLog.Error("GuiHelper.LoadFont: failed to load font (" + fontFamily + fontSize + ParseFontStyle(fontWeight, fontStyle) + ".ttf)", null);
			return null;
		}
		private static List<FontAsset> _fonts;

		/// <summary>
		/// Top and left are taken as given, while bottom and right are positions measured from the
		/// top-left edge and are turned into insets. For example, scaleGridBottom 50 on a
		/// 64-pixel-tall texture gives 14. A missing key gives 0, and if parameters or tex is null
		/// the ref values stay unchanged.
		/// </summary>
		public static void ReadScaleGrid(
			Dictionary<string, string> parameters,
			Texture2D tex,
			ref int scaleGridTop,
			ref int scaleGridLeft,
			ref int scaleGridBottom,
			ref int scaleGridRight)
		{
			if (parameters != null && tex != null)
			{
				string s;
				scaleGridTop = !parameters.TryGetValue("scaleGridTop", out s) ? 0 : Convert.ToInt32(s);
				scaleGridLeft = !parameters.TryGetValue("scaleGridLeft", out s) ? 0 : Convert.ToInt32(s);
				scaleGridBottom = !parameters.TryGetValue("scaleGridBottom", out s) ? 0 : tex.height - Convert.ToInt32(s);
				scaleGridRight = !parameters.TryGetValue("scaleGridRight", out s) ? 0 : tex.width - Convert.ToInt32(s);
			}
		}

		/// <summary>
		/// Same conversion as ReadScaleGrid, written into a RectOffset; nothing changes if any
		/// argument is null.
		/// </summary>
		public static void ApplyScaleGrid(
			Dictionary<string, string> parameters,
			Texture2D tex,
			RectOffset border)
		{
			if (parameters != null && tex != null && border != null)
			{
				string s;
				border.top = !parameters.TryGetValue("scaleGridTop", out s) ? 0 : Convert.ToInt32(s);
				border.left = !parameters.TryGetValue("scaleGridLeft", out s) ? 0 : Convert.ToInt32(s);
				border.bottom = !parameters.TryGetValue("scaleGridBottom", out s) ? 0 : tex.height - Convert.ToInt32(s);
				border.right = !parameters.TryGetValue("scaleGridRight", out s) ? 0 : tex.width - Convert.ToInt32(s);
			}
		}

		public static Texture2D LoadTextureFromSource(string sourceString, Dictionary<string, string> parameters)
		{
			if (string.IsNullOrEmpty(sourceString))
				return null;
			sourceString = sourceString.TrimStart('@').Trim();
			Texture2D result = null;
			if (!sourceString.StartsWith("Embed("))
			{
				// load from source
				result = LoadTextureAny(sourceString);
			}
			else
			{
				if (parameters == null) // use source only
				{
					var m = Regex.Match(sourceString, "source='([\\w/\\.]+)'");
					result = LoadTextureAny(m.Groups[1].Value);
				}
				else // complicated case, extract everything available
				{
					// extract parameters
					var pairs = from nm in Regex.Matches(sourceString, @"(\w+)='([^']+)'").Cast<Match>()
						select nm.Groups;

					// store parameters
					foreach (var pair in pairs)
					{
						// Every key='value' pair is copied into the caller's dictionary, replacing
						// existing entries with the same key.
						parameters[pair[1].Value] = pair[2].Value;
					}

					// now load source (should always be there!)
					if (parameters.TryGetValue("source", out sourceString))
					{
						result = LoadTextureAny(sourceString);
					}
				}
			}
			if (result == null)
				AppLog.Error(LogCat.GUI, string.Format("Failed to load texture '{0}'", sourceString), null);
			return result;
		}

		/// <summary>
		/// For example, "#FF8000" gives r 1, g 128/255 (about 0.502), b 0, and alpha 1; two more
		/// digits set alpha. A name missing from ColorNames is logged, and the default Color (all
		/// channels 0) is returned.
		/// </summary>
		public static Color ParseColor(string colorString)
		{
			var result = new Color();
			var m = Regex.Match(colorString, @"^#(\w{2})(\w{2})(\w{2})(|\w{2})$");
			if (!string.IsNullOrEmpty(m.Value))
			{
				result.r = int.Parse(m.Groups[1].Value, NumberStyles.AllowHexSpecifier) / 255.0f;
				result.g = int.Parse(m.Groups[2].Value, NumberStyles.AllowHexSpecifier) / 255.0f;
				result.b = int.Parse(m.Groups[3].Value, NumberStyles.AllowHexSpecifier) / 255.0f;
				result.a = !string.IsNullOrEmpty(m.Groups[4].Value) ? int.Parse(m.Groups[4].Value, NumberStyles.AllowHexSpecifier) / 255.0f : 1.0f;
			}
			else
			{
				if (!ColorNames.TryGetValue(colorString, out result))
					AppLog.Error(LogCat.GUI, "invalid color format detected: " + colorString, null);
			}
			return result;
		}

		public static Color ParseColorOr(string colorString, Color defaultValue)
		{
			// Null or empty text returns the default without calling ParseColor.
			return !string.IsNullOrEmpty(colorString) ? ParseColor(colorString) : defaultValue;
		}

		/// <summary>
		/// Backslashes are turned into forward slashes, then each folder is tried in order, and the
		/// first texture found wins.
		/// </summary>
		private static Texture2D LoadTextureAny(string sourceString)
		{
			// composing texture resource path
			sourceString = sourceString.Replace('\\', '/');

			// load texture
			Texture2D result = null;
			var paths = State.GetState<FolderProvider>().GetFolders();
			for (var i = 0; result == null && i < paths.Length; i++)
				result = AssetBundleManager.FindAsset(paths[i] + '/' + sourceString) as Texture2D;
			return result;
		}

		/// <summary>
		/// One available font file, parsed from its bundle path by LoadFontAndSize.
		/// </summary>
		private struct FontAsset
		{
			public string Family;
			public int Size;
			public string Style;
		}
	}
}
