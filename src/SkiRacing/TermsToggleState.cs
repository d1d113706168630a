/*
 * Terms screen where one button toggles between an accepted and a declined image; the inherited
 * next button is enabled only while accepted.
 */
using System.Xml.Serialization;
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game;
using Magic.Game.Common.Profile;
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
			// Reset on close, so every opening starts in the declined state.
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
			// Checked on every frame, so the next button follows the toggle at once.
			ButtonNext.IsActive = accepted;
			base.OnUpdate2();
		}

		private void ToggleAccepted()
		{
			accepted = !accepted;
			ImageAccepted.Visible = accepted;
			ImageDeclined.Visible = !accepted;
		}

		private void OnAcceptClicked(Button sender)
		{
			ToggleAccepted();
		}
	}
}
