/*
 * Text control drawn with Unity's "label" style unless a subclass passes another style name, with
 * a default size of 35x18; CaptionSize measures the caption in that style.
 */
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	public class Label : TextControl
	{
		public Label(Label orig) : base (orig)
		{
		}
		
		protected Label(XmlNode node) : this(node, "label")
		{
		}
		
		protected Label(XmlNode node, string style) : base(node, style)
		{
		    SetDefaultSize(35, 18);
		}

		public override void Draw()
		{
			base.Draw ();
			
			GUI.Label(rect, new GUIContent(base.Caption, tooltip), GuiStyle);
		}
		
		public static Control Create(XmlNode node)
		{
			return node == null || node.Name != "mx:Label" ? null : new Label(node);
		}

	    public Vector2 CaptionSize()
	    {
	        // The tooltip is left out, so this measures only the caption text.
	        return GuiStyle.CalcSize(new GUIContent(base.Caption));
	    }
	}
}
