/*
 * Shows a texture loaded from the XML "source" attribute, drawn as the background of a borderless
 * "box" style. Its default size is the texture's size. When maintainAspectRatio is set, Layout
 * narrows or shortens the rect to the texture's proportions, and the align values decide where the
 * shrunk rect sits inside the space it was given.
 */
using System.Collections.Generic;
using System.Xml;
using Magic.Gui.Unity.Reader;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	public class Image : Control
	{
		private string horizontalAlign;
		private bool maintainAspectRatio;
		private GUIStyle style;
		private string verticalAlign;
		
		private Image(XmlNode node) : base (node)
		{
		    if (node == null)
		        return;
		    
            style = GuiHelper.GetStyle("box");
	        string sourceURL;
			GuiReader.TryGetString(node, "source", out sourceURL, string.Empty);
			GuiReader.TryGetBool(node, "maintainAspectRatio", out maintainAspectRatio, true);
			GuiReader.TryGetString(node, "horizontalAlign", out horizontalAlign, "left");
			GuiReader.TryGetString(node, "verticalAlign", out verticalAlign, "top");
			var parameters = new Dictionary<string, string>();
			this.Texture = GuiHelper.LoadTextureFromSource(sourceURL, parameters);
			// The border is zeroed first, so only what ApplyScaleGrid writes from the loader's
			// parameters can give the image a nine-slice border.
			style.border.left = style.border.right = style.border.bottom = style.border.top = 0;
			GuiHelper.ApplyScaleGrid(parameters, style.normal.background, style.border);
			if (this.Texture != null)
				SetDefaultSize(this.Texture.width, this.Texture.height);
		}
		public Image(Image orig) : base (orig)
		{
		}
		
		public Texture2D Texture
		{
			get
			{
				// The texture is kept only as the style's normal background, which is what GUI.Box
				// paints in Draw.
				return style.normal.background;
			}
			set
			{
				style.normal.background = value;
			}
		}
		
		protected override void Layout (float width, float height)
		{
			base.Layout (width, height);
			
			if (!maintainAspectRatio || Texture == null)
				return;
			
			// Example: rect 200x100 with a 100x100 texture gives a ratio of 2 > 1, so newWidth =
			// 100*100/100 = 100. "center" moves x right by 100 - 50 = 50. An align value not
			// listed leaves the rect unchanged.
			if (rect.width/rect.height > (float)Texture.width / Texture.height)
			{
				float newWidth = Texture.width * rect.height / Texture.height;
				switch (horizontalAlign)
				{
				case "left":
					rect.width = newWidth;
					break;
				case "center":
					rect.x += rect.width/2 - newWidth/2;
					rect.width = newWidth;
					break;
				case "right":
					rect.x += rect.width - newWidth;
					rect.width = newWidth;
					break;
				}
			}
			else if (rect.width/rect.height < (float)Texture.width / Texture.height)
			{
				// The mirror case for a rect that is too tall: the height is cut to match the
				// width, and verticalAlign places the shorter rect; an equal ratio changes
				// nothing.
				float newHeight = Texture.height * rect.width / Texture.width;
				switch (verticalAlign)
				{
				case "top":
					rect.height = newHeight;
					break;
				case "middle":
					rect.y += rect.height/2 - newHeight/2;
					rect.height = newHeight;
					break;
				case "bottom":
					rect.y += rect.height - newHeight;
					rect.height = newHeight;
					break;
				}
			}
		}

		public override void Draw()
		{
			base.Draw();
			
			if (this.Texture != null)
			{
				// GUI.enabled is forced on just for this draw and then restored, so the image is
				// not drawn dimmed inside a disabled area.
				bool enabled = UnityEngine.GUI.enabled;
				UnityEngine.GUI.enabled = true;
				GUI.Box(rect, string.Empty, style);
				UnityEngine.GUI.enabled = enabled;
			}
		}
        
		public override string ToString ()
		{
		    return base.ToString () + " maintainAspectRatio " + maintainAspectRatio.ToString().ToLower() + " hAlign " + horizontalAlign + " vAlign " + verticalAlign;
		}
		
		public static Control Create(XmlNode node)
		{
			return node == null || node.Name != "mx:Image" ? null : new Image(node);
		}
	}
}
