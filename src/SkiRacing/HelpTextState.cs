using System;
using System.Xml.Serialization;
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Http;
using Magic.Http.Unity;
using Magic.Http.Xml;
using Magic.Game.Common.Profile;
using Magic.Game.States.Major;
using Magic.Game.States.Minor;
using Magic.Game.States.Minor.Components;
using Magic.Game.States.Minor.Web.Minor;
using Magic.Unity;
using Magic.Unity.Input;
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
