/*
 * Multi-line label read from an "mx:Text" node, with word wrap on and, when autoHeight is set, a
 * height recomputed from the caption at the current width. After a caption change it walks up the
 * parents to the nearest scrolling Canvas and asks it to relayout.
 */
using System.Xml;
using Magic.Gui.Unity.Reader;

namespace Magic.Gui.Unity.Controls
{
    using UnityEngine;

    public class Text : Label
    {
        // PRIVATE MEMBERS

        private bool autoHeight;

        // CONSTRUCTORS

        private Text(XmlNode node) : base(node, "label")
        {
            // This must follow the base constructor, which turns word wrap off.
            SetWordWrap(true);
            GuiReader.TryGetBool(node, "autoHeight", out autoHeight, false);

            SetDefaultSize(30, 18);
        }
        public Text(Text other) : base(other)
        {

        }

		protected override void Resize(int width, int height)
		{
            // The font size is applied first because CalcHeight measures with the style's current
            // font.
            ApplyFontSize();
            Refill();
			base.Resize(width, height);
		}

        public override void SetText(string value)
        {
            if (Caption == value) return;
            base.SetText(value);
            if (autoHeight && !string.IsNullOrEmpty(Caption))
            {
                Refill();
                ChangeSize(parent);
            }
        }

        // PUBLIC STATIC METHODS

        public static Control Create(XmlNode node)
        {
            return (node == null || node.Name != "mx:Text") ? null : new Text(node);
        }

        // PUBLIC METHODS

        public void SetWordWrap(bool value)
        {
            GuiStyle.wordWrap = value;
        }

        public void Refill()
        {
            if (autoHeight && !string.IsNullOrEmpty(Caption))
            {
                // Example: a caption that wraps to three lines gets the style's three-line height
                // at rect.width.
                rect.height = GuiStyle.CalcHeight(new GUIContent(Caption), rect.width);
            }
        }

        private void ChangeSize(Control parent)
        {
            if (parent == null) return;
            // The walk stops at the first Canvas that scrolls; with none, it ends at the root and
            // nothing is relaid.
            var canvas = parent as Canvas;
            if (canvas != null && canvas.ScrollEnabled)
            {
                canvas.Relayout();
                return;
            }
            ChangeSize(parent.parent);
        }
    }
}
