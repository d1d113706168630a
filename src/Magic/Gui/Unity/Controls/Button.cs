/*
 * Push button made by Create from an mx:Button layout node; a click queues OnClick with the button
 * into RootNode.actions.
 */
using System;
using System.Xml;
using UnityEngine;

namespace Magic.Gui.Unity.Controls
{
	public class Button : TextControl
	{
		/// <summary>
		/// Hides Control.OnClick, which DrawTree checks separately.
		/// </summary>
		public new Action<Button> OnClick;

		private Button(XmlNode node) : base(node, "button")
		{
			SetDefaultSize(80, 22);
		}

		public Button(Button orig) : base(orig)
		{
		}

		public override void Draw()
		{
			base.Draw();
			if (GUI.Button(rect, new GUIContent(Caption, tooltip), GuiStyle) && OnClick != null)
				RootNode.actions += () => OnClick(this);
		}

		public static Control Create(XmlNode node)
		{
			return node == null || node.Name != "mx:Button" ? null : new Button(node);
		}
	}
}
