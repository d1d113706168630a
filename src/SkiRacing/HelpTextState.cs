/*
 * Shows a localized text with each "<br/>" marker turned into a line break, so "A<br/>B" is shown
 * as A and B on two lines.
 */
using System;
using System.Xml.Serialization;
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common.Profile;
using UnityEngine;
using b;
using Client.Screens;

namespace SkiRacing
{
	public class HelpTextState : CreditsMenu
	{
		public Text Text;

		public override void OnEnable2()
		{
			base.OnEnable2();
			string raw = Localization.Get(Text.GetI18NId());
			// StringSplitOptions.None keeps empty pieces, so adjacent markers give blank lines.
			string[] lines = raw.Split(new string[1] { "<br/>" }, StringSplitOptions.None);
			string text = string.Empty;
			for (int i = 0; i < lines.Length; i++)
			{
				if (i == 0)
				{
					text += lines[i];
				}
				else
				{
					text = text + "\n" + lines[i];
				}
			}
			Text.SetText(text);
		}
	}
}
