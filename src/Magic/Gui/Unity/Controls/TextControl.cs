/*
 * Base for controls that show text. The constructor reads alignment, font, colour and scaling
 * attributes from a markup node into a GUIStyle from GuiHelper, and the class keeps the caption
 * string that subclasses draw. On mobile the font is loaded with its size and weight built in;
 * elsewhere size and style are set on the GUIStyle. The same split recurs when fonts are rescaled
 * or restyled. Resize scales the font to the control's share of its parent width before the base
 * resize runs.
 */
using System.Xml;

namespace Magic.Gui.Unity.Controls
{
	using Magic.Gui.Unity.Reader;
	using UnityEngine;

	public abstract class TextControl : Control
	{
		// PROTECTED MEMBERS

		protected string FontFamily;
		/// <summary>
		/// Base size from markup (default 10); scaling always starts from this value, not from the
		/// style's current size.
		/// </summary>
		protected int FontSize;
		protected string FontStyleName;
		protected string FontWeight;

		protected GUIStyle GuiStyle;

		/// <summary>
		/// When true, the font size follows the control's width relative to its parent.
		/// </summary>
		protected bool ScaleFont;
		private string caption;

		// CONSTRUCTORS

		protected TextControl(XmlNode node, string style) : base(node)
		{
			// A null node leaves GuiStyle null and all fields at their defaults, as the copy
			// constructor also does.
			if (node == null) return;

			GuiStyle = GuiHelper.GetStyle(style);

			string textAlign, textAlignV;

			GuiReader.TryGetString(node, "textAlign", out textAlign, "left");
			GuiReader.TryGetString(node, "textAlignV", out textAlignV, "top");
			GuiReader.TryGetString(node, "fontFamily", out FontFamily, "Ubuntu");
			GuiReader.TryGetInt(node, "fontSize", out FontSize, 10);
			GuiReader.TryGetString(node, "fontWeight", out FontWeight, "normal");
			GuiReader.TryGetString(node, "fontStyle", out FontStyleName, "normal");
			string colorString;
			GuiReader.TryGetString(node, "color", out colorString, "#000000");
			GuiReader.TryGetBool(node, "scaleFont", out ScaleFont, false);

			// An unrecognised textAlignV leaves the alignment as it was; any textAlign other than
			// "left" or "center" picks the right-hand anchor.
			switch (textAlignV)
			{
				case "top":
					GuiStyle.alignment = textAlign == "left" ? TextAnchor.UpperLeft : textAlign == "center" ?
					                                                                                         TextAnchor.UpperCenter : TextAnchor.UpperRight;
					break;
				case "middle":
					GuiStyle.alignment = textAlign == "left" ? TextAnchor.MiddleLeft : textAlign == "center" ?
					                                                                                        TextAnchor.MiddleCenter : TextAnchor.MiddleRight;
					break;
				case "bottom":
					GuiStyle.alignment = textAlign == "left" ? TextAnchor.LowerLeft : textAlign == "center" ?
					                                                                                       TextAnchor.LowerCenter : TextAnchor.LowerRight;
					break;
			}
			if (global::b.AppLog.GetPlatform() != MagicPlatform.MOBILE)
			{
				if (!string.IsNullOrEmpty(FontFamily))
				{
					var font = GuiHelper.LoadFontFile(FontFamily);
					GuiStyle.font = font;
					// The style keeps a null font in this case; the failure is only logged.
					if (font == null)
					{
						global::b.AppLog.Log(LogCat.GUI, string.Format("Failed to get font '{0}' for label '{1}'", FontFamily, id), null);
					}
				}
				GuiStyle.fontSize = FontSize;
				GuiStyle.fontStyle = GuiHelper.ParseFontStyle(FontWeight, FontStyleName);
			}
			else
			{
				GuiStyle.font = GuiHelper.LoadFont(FontFamily, FontSize, FontWeight, FontStyleName);
			}
			SetTextColor(GuiHelper.ParseColor(colorString));
            GuiStyle.wordWrap = false;
			// The caption is preloaded from the "text" attribute, or from "label" when that is
			// empty, only while HTML debugging is on.
			if (global::b.AppLog.HaveHtmlDebug)
			{
				string value;
				GuiReader.TryGetString(node, "text", out value, string.Empty);
				if (string.IsNullOrEmpty(value))
				{
					GuiReader.TryGetString(node, "label", out value, string.Empty);
				}
				if (!string.IsNullOrEmpty(value))
				{
					StoreCaption(value);
				}
			}
		}

		protected TextControl(TextControl other) : base(other)
		{
		}

		// PROPERTIES

		public string Caption
		{
			get { return caption; }
		}

		protected void StoreCaption(string value)
		{
			caption = value;
		}

		// PROTECTED METHODS

		protected override void Resize(int width, int height)
		{
			ApplyFontSize();
            base.Resize(width, height);
		}
		
		// PUBLIC METHODS

		public override void ApplyLocalization(bool force)
		{
			base.ApplyLocalization(force);
			// An existing caption is kept unless forced. The lookup tries the I18N id, then the
			// plain id, then keeps the current caption.
			if (force || string.IsNullOrEmpty(Caption))
			{
				StoreCaption(global::b.Localization.Get(GetI18NId(), null) ?? global::b.Localization.Get(id, null) ?? Caption);
			}
		}

		public virtual void SetText(string value)
		{
			StoreCaption(value);
		}
		
        protected void ApplyFontSize()
        {
            if (!ScaleFont || isDesktopActive) return;
            // Example: FontSize 10 and a width of 200 inside a 400-wide parent give
            // floor(10*200/400) = 5.
            int fontSize = (int) Mathf.Floor(FontSize * rect.width / GetParentSize().width);
            if (global::b.AppLog.GetPlatform() != MagicPlatform.MOBILE)
            {
                GuiStyle.fontSize = fontSize;
            }
            else
            {
                GuiStyle.font = GuiHelper.LoadFont(FontFamily, fontSize, FontWeight, FontStyleName);
            }
        }
        
        public void SetTextColor(Color color)
        {
            GuiStyle.normal.textColor = GuiStyle.hover.textColor = GuiStyle.active.textColor = color;
        }

		public void SetFontStyle(FontStyle value)
		{
			GuiHelper.FontStyleToNames(value, out FontWeight, out FontStyleName);
			// On mobile with scaling, ApplyFontSize reloads the font at the scaled size; it does
			// nothing while isDesktopActive.
			if (ScaleFont && global::b.AppLog.GetPlatform() == MagicPlatform.MOBILE)
			{
				ApplyFontSize();
			}
			else if (global::b.AppLog.GetPlatform() != MagicPlatform.MOBILE)
			{
				GuiStyle.fontStyle = value;
			}
			else
			{
				GuiStyle.font = GuiHelper.LoadFont(FontFamily, FontSize, FontWeight, FontStyleName);
			}
		}
	}
}
