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
			string value = Localization.Get(Text.GetLocalizationKey());
			string[] separator = new string[1] { "<br/>" };
			string[] array = value.Split(separator, StringSplitOptions.None);
			string text = string.Empty;
			for (int i = 0; i < array.Length; i++)
			{
				if (i == 0)
				{
					text += array[i];
				}
				else
				{
					text = text + "\n" + array[i];
				}
			}
			Text.SetText(text);
		}
	}
}
