/*
 * Shows a modal license screen only when a localized license text exists, and closes at once
 * otherwise. Pressing OK records acceptance in the user config, saves it and closes.
 */
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using b;
using Client.Screens;

namespace SkiRacing
{
	public class LicenseState : State
	{
		public Button ButtonOk;

		public override void OnEnable2()
		{
			base.OnEnable2();
			// An empty result from this lookup skips the screen entirely.
			string value = Localization.Get("StateGameMenuLicense.TextLicense", string.Empty);
			if (string.IsNullOrEmpty(value))
			{
				Close();
				return;
			}
			IsModal = true;
			SetGui((ConsoleState)GuiReader.LoadGui("StateGameMenuLicense"));
			ButtonOk.OnClick = OnOkClicked;
		}

		private void AcceptLicense()
		{
			XmlGameUserConfig xmlGameUserConfig = (XmlGameUserConfig)State.GetState<UserConfigState>().Config();
			// The flag is saved before closing so that acceptance persists in the stored user
			// config.
			xmlGameUserConfig.AcceptedLicense = true;
			State.GetState<UserConfigState>().Save();
			Close();
		}

		private void OnOkClicked(Button sender)
		{
			AcceptLicense();
		}
	}
}
