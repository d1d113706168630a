using System.Xml.Serialization;
using Locale;
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game;
using Magic.Game.Common.Data;
using Magic.Game.Common.Profile;
using Magic.Game.Common.Serialization;
using Magic.Game.Common.Serialization.Xml;
using Magic.Game.States.Major;
using Magic.Game.States.Minor;
using Magic.Game.States.Minor.Boot;
using Magic.Game.States.Minor.Web.Minor;
using Magic.Unity;
using Magic.Unity.Input;
using UnityEngine;
using Client.Screens;

namespace SkiRacing
{
	public class TermsToggleState : ConsentMenu
	{
		public Button ButtonAccept;

		public Image ImageAccepted;

		public Image ImageDeclined;

		private bool accepted;

		public override void OnDisable2()
		{
			accepted = false;
			base.OnDisable2();
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			ButtonAccept.OnClick = OnAcceptClicked;
			ImageAccepted.Visible = accepted;
			ImageDeclined.Visible = !accepted;
		}

		public override void OnUpdate2()
		{
			ButtonNext.SetEnabled(accepted);
			base.OnUpdate2();
		}

		private void ToggleAccepted()
		{
			accepted = !accepted;
			ImageAccepted.Visible = accepted;
			ImageDeclined.Visible = !accepted;
		}

		private void OnAcceptClicked(Button bu)
		{
			ToggleAccepted();
		}
	}
}
