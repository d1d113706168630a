/*
 * Builds a control tree from a Flex-style MXML document. It loads the document from the first
 * folder that has it, makes its mx:Application root a Canvas, and recursively passes each child
 * node to a list of factory functions until one returns a control. Style rules gathered from the
 * whole document sit in a static field only while the tree is built, so TryGetString and the typed
 * TryGet helpers, as called by factories during LoadGui, see document styles, and calls at other
 * times see only explicit attributes. Because that state is static, a nested or concurrent LoadGui
 * would replace or clear it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Magic.Gui.Unity.Controls;
using System.IO;
using b;
using App.AssetBundles;
using Network;

namespace Magic.Gui.Unity.Reader
{
	public static class GuiReader
	{
		/// <summary>
		/// Thrown only inside LoadGui, which catches it, logs it and returns null.
		/// </summary>
		private class GuiReaderException : ReaderError
		{
			public GuiReaderException(string message)
				: base(message)
			{
			}
		}

		// elements processors
		private static List<Func<XmlNode, Control>> _processors = new List<Func<XmlNode, Control>>()
		{
			Label.Create,
			Canvas.Create,
			Grid.Create,
			GridRow.Create,
			GridItem.Create,
			Image.Create,
			Button.Create,
			Slider.Create,
			TextInput.Create,
			RadioButton.Create,
			Text.Create
		};

		// styles based on the parsed text in the current document
		private static Styles _forDocument;

		// public methods

		public static void TryGetStyleValue(string selector, string attribute, out string value)
		{
			// Value stays empty if no document is loading or the selector is unknown; if the
			// selector exists but lacks the attribute, TryGetValue sets value to null.
			value = string.Empty;
			Dictionary<string, string> attrs;
			if (_forDocument != null && _forDocument.ClassRules.TryGetValue(selector, out attrs))
				attrs.TryGetValue(attribute, out value);
		}

		public static Control LoadGui(string moduleName)
		{
			// Folders are tried in order, and a folder with no document is skipped, but a
			// GuiReaderException in one folder returns null without trying the rest.
			foreach (var uiPath in State.GetState<FolderProvider>().GetFolders())
			{
				try
				{
					var doc = LoadDocument(uiPath, moduleName);
					if (doc == null)
						continue;

					var namespaceManager = new XmlNamespaceManager(doc.NameTable);
					// The document must bind the mx prefix to this exact URI, otherwise no
					// Application node is found and loading fails.
					namespaceManager.AddNamespace("mx", "library://ns.adobe.com/flex/mx");

					var app = doc.SelectSingleNode("mx:Application", namespaceManager) as XmlElement;
					if (app == null)
						throw new GuiReaderException("mx:Application missing");
					// The root element's id is overwritten with moduleName before Canvas.Create
					// reads the element.
					app.SetAttribute("id", moduleName);

					// cache styles 
					_forDocument = GetStyles(app);

					// start processing children
					var page = Canvas.Create(app);
					if (page == null)
						throw new GuiReaderException("failed to create root control");
					AppLog.Log(LogCat.GUI, "Create " + page, null);
					AddChildren(page, app);

					// cleanup
					_forDocument = null;

					return page;
				}
				catch (GuiReaderException ex)
				{
					AppLog.Error(LogCat.GUI, "GuiReader.LoadGuiSource: loading of '" + moduleName + "' failed: ", ex, null);
					return null;
				}
			}
			AppLog.Error(LogCat.GUI, "GuiReader.LoadGuiSource: failed to load document '" + moduleName + "'", null);
			return null;
		}

		/// <summary>
		/// Returns true only when a non-empty value is found and parses; a parse failure gives
		/// defaultValue and false, the same as a missing value.
		/// </summary>
		public static bool TryGetFloat(XmlNode xml, string name, out float result, float defaultValue)
		{
			string text;
			if (TryGetString(xml, name, out text, string.Empty))
			{
				try
				{
					result = Convert.ToSingle(text);
					return true;
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			result = defaultValue;
			return false;
		}

		public static bool TryGetInt(XmlNode xml, string name, out int result, int defaultValue)
		{
			string text;
			if (TryGetString(xml, name, out text, string.Empty))
			{
				try
				{
					result = Convert.ToInt32(text);
					return true;
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			result = defaultValue;
			return false;
		}

		public static bool TryGetNullableFloat(XmlNode xml, string name, out float? result, float? defaultValue)
		{
			string text;
			if (TryGetString(xml, name, out text, string.Empty))
			{
				try
				{
					result = Convert.ToSingle(text);
					return true;
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			result = defaultValue;
			return false;
		}

		/// <summary>
		/// "50%" gives 50 with isPercentage true, "120" gives 120 with false; on failure
		/// isPercentage is false and the default is used.
		/// </summary>
		public static bool TryGetPercentFloat(XmlNode xml, string name, out float? result, out bool isPercentage, float? defaultValue)
		{
			string text;
			if (TryGetString(xml, name, out text, string.Empty))
			{
				try
				{
					isPercentage = text.EndsWith("%");
					result = Convert.ToSingle(text.TrimEnd('%'));
					return true;
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
			}
			isPercentage = false;
			result = defaultValue;
			return false;
		}

		/// <summary>
		/// Convert.ToBoolean accepts "true" or "false" in any case; "1" or "yes" fails and falls
		/// back to the default.
		/// </summary>
		public static bool TryGetBool(XmlNode xml, string name, out bool result, bool defaultValue)
		{
			string text;
			if (TryGetString(xml, name, out text, string.Empty))
			{
				try
				{
					result = Convert.ToBoolean(text);
					return true;
				}
				catch (FormatException)
				{
				}
			}
			result = defaultValue;
			return false;
		}

		/// <summary>
		/// Lookup order is the explicit attribute, then the class rule named by styleName, then the
		/// rule keyed by the element name, then global values. An empty value at any level passes
		/// to the next one.
		/// </summary>
		public static bool TryGetString(XmlNode xml, string name, out string result, string defaultValue)
		{
			XmlNode node;
			string value;
			Dictionary<string, string> attrs;
			XmlNode attr;

			// get attribute
			if (xml.Attributes != null)
			{
				node = xml.Attributes.Cast<XmlAttribute>().FirstOrDefault(x => x.Name == name);
				if (node != null && !string.IsNullOrEmpty(node.InnerText))
				{
					result = node.InnerText;
					return true;
				}
			}

			if (_forDocument != null)
			{
				// check inline style attribute
				if (xml.Attributes != null)
				{
					attr = xml.Attributes.Cast<XmlAttribute>().FirstOrDefault(x => x.Name == "styleName");
					if (attr != null && !string.IsNullOrEmpty(attr.InnerText) && _forDocument.ClassRules.TryGetValue(attr.InnerText, out attrs))
					{
						if (attrs.TryGetValue(name, out value) && !string.IsNullOrEmpty(value))
						{
							result = value;
							return true;
						}
					}
				}

				// check overrides for a tag style
				if (_forDocument.MixinRules.TryGetValue(xml.Name, out attrs))
				{
					if (attrs.TryGetValue(name, out value) && !string.IsNullOrEmpty(value))
					{
						result = value;
						return true;
					}
				}

				// check defaults
				if (_forDocument.GlobalValues.TryGetValue(name, out value) && !string.IsNullOrEmpty(value))
				{
					result = value;
					return true;
				}
			}

			// done, not found
			result = defaultValue;
			return false;
		}

		/// <summary>
		/// New factories go to the front, so they are asked before the built-ins, and a delegate
		/// already in the list is not added again.
		/// </summary>
		public static void RegisterControlFactory(Func<XmlNode, Control> creator)
		{
			if (!_processors.Any(x => x == creator))
				_processors.Insert(0, creator);
		}

		public static void UnregisterControlFactory(Func<XmlNode, Control> creator)
		{
			_processors.Remove(creator);
		}

		// private methods

		private static void AddChildren(Control parent, XmlNode xml)
		{
			// Every child node is offered to the factories, text nodes included, and the first
			// non-null result wins. Children of an unsupported node are not visited, and comments
			// are skipped without a log entry.
			foreach (XmlNode child in xml)
			{
				Control created = null;
				var j = 0;
				while (created == null && j < _processors.Count)
				{
					created = _processors[j++](child);
				}

				if (created != null)
				{
					AppLog.Log(LogCat.GUI, "Create " + created, null);
					parent.AddChild(created);
					AddChildren(created, child);
				}
				else if (child.Name != "#comment")
					AppLog.Log(LogCat.GUI, "GuiReader.AddChildren: unsupported element ('" + child.Name + "') detected ", null);
			}
		}

		/// <summary>
		/// Loads document from the editor assets or the asset bundles.
		/// The target file has to have '.mxml' extension, but the resource extension should be '.xml'.
		/// </summary>
		private static XmlDocument LoadDocument(string path, string moduleName)
		{
			// check app dependencies
			var cfg = ConfigApp.Get<XmlAppSectionDependencies>();

			// start searching
			if (Application.isEditor)
			{
				// search for app configuration file: main folder and dependencies
				var doc = LoadDocument("Assets/" + path + "/" + moduleName + ".mxml");
				if (doc == null)
				{
					foreach (var p in cfg.Dependencies)
					{
						doc = LoadDocument("Assets/" + path + "/" + p + "/" + moduleName + ".mxml");
						if (doc != null)
							break;
					}
				}
				return doc;
			}
			else
			{
				// search for app configuration file: main folder
				var ta = AssetBundleManager.FindAsset(path + "/" + moduleName + ".xml") as TextAsset;
				if (ta != null)
				{
					// got it
					var doc = new XmlDocument();
					// With no resolver, external DTDs and entities are not fetched while parsing.
					doc.XmlResolver = null;
					doc.Load(new StringReader(ta.text));
					return doc;
				}

				// also search for it in dependencies
				foreach (var p in cfg.Dependencies)
				{
					ta = AssetBundleManager.FindAsset(path + "/" + p + "/" + moduleName + ".xml") as TextAsset;
					if (ta != null)
					{
						// got it
						var doc = new XmlDocument();
						doc.XmlResolver = null;
						doc.Load(new StringReader(ta.text));
						return doc;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Loads document from disk.
		/// </summary>
		/// <param name="src">Document to load</param>
		private static XmlDocument LoadDocument(string src)
		{
			// Any failure, such as a missing file or malformed XML, is logged and turned into
			// null, so the caller moves on to dependencies or the next folder.
			try
			{
				var doc = new XmlDocument();
				doc.XmlResolver = null;
				using (var stream = new FileStream(src, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					doc.Load(stream);
				return doc;
			}
			catch
			{
				AppLog.Log(LogCat.GUI, "FileStream failed to load '" + src + "' - trying Resources.Load", null);
			}
			return null;
		}

		/// <summary>
		/// Merges the styles of a node and all its descendants in depth-first document order; the
		/// first definition of a class or tag key wins, and global values come from the first
		/// source that has any. Returns null when no node in the subtree yields styles.
		/// </summary>
		private static Styles GetStyles(XmlNode xml)
		{
			var result = Styles.Create(xml);
			foreach (var temp in xml.Cast<XmlNode>().Select(x => GetStyles(x)).Where(x => x != null))
			{
				if (result == null)
				{
					result = temp;
					continue;
				}
				foreach (var rule in temp.ClassRules)
				{
					if (!result.ClassRules.ContainsKey(rule.Key))
						result.ClassRules[rule.Key] = rule.Value;
				}
				foreach (var rule in temp.MixinRules)
				{
					if (!result.MixinRules.ContainsKey(rule.Key))
						result.MixinRules[rule.Key] = rule.Value;
				}
				if (result.GlobalValues.Count == 0)
					result.GlobalValues = temp.GlobalValues;
			}
			return result;
		}
	}
}
