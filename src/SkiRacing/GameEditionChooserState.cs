/*
 * Boot step that decides which game edition runs. With fewer than two editions configured, it
 * defers to the base boot step. A previously saved edition is applied at once and the state
 * closes. Otherwise a chooser screen is shown, and the picked edition is saved and applied.
 */
using Magic;
using Magic.Gui;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game;
using Magic.Game.Common;
using Magic.Game.Common.Profile;
using UnityEngine;
using b;
using Client.Screens;
using GameServer;
using Network;

namespace SkiRacing
{
	public class GameEditionChooserState : BootStepState
	{
		public Button ButtonAt;

		public Button ButtonDe;

		public override void OnEnable2()
		{
			string[] editions = ((XmlGameSettings)State.GetState<EditionSettings>().GameSettings).Editions;
			if (editions == null || editions.Length <= 1)
			{
				base.OnEnable2();
				return;
			}
			XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)State.GetState<UserConfigState>().Config();
			if (!string.IsNullOrEmpty(xmlGameUserConfig.Edition))
			{
				State.GetState<EditionSettings>().SetEdition(xmlGameUserConfig.Edition);
				Close();
				return;
			}
			SystemLanguage systemLanguage = Application.systemLanguage;
			// Any system language other than German sets the "language" variable to "en" for the
			// chooser text.
			string value = (systemLanguage != SystemLanguage.German) ? "en" : "de";
			Localization.BeginUpdate();
			Localization.SetVariable("language", value);
			Localization.EndUpdate();
			SetGui((ConsoleState)GuiReader.LoadGui("StateGameEditionChooser"));
			ButtonAt.OnClick = OnEditionSelected;
			ButtonDe.OnClick = OnEditionSelected;
		}

		private void OnEditionSelected(Button sender)
		{
			string[] editions = ((XmlGameSettings)State.GetState<EditionSettings>().GameSettings).Editions;
			XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)State.GetState<UserConfigState>().Config();
			// ButtonAt maps to the first configured edition and ButtonDe to the second. The
			// buttons are wired only after the length check passes, so both indices exist.
			if (sender == ButtonAt)
			{
				xmlGameUserConfig.Edition = editions[0];
			}
			else if (sender == ButtonDe)
			{
				xmlGameUserConfig.Edition = editions[1];
			}
			// Saving before SetEdition persists the choice, so later launches take the
			// saved-edition path and skip the chooser.
			State.GetState<UserConfigState>().Save();
			State.GetState<EditionSettings>().SetEdition(xmlGameUserConfig.Edition);
			Close();
		}
	}
}
