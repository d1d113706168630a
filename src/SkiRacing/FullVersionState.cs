/*
 * Shows the full-version prompt screen. Enabling it loads the GUI and wires both buttons. Cancel
 * closes the state, and Store opens a link built from a localized URL template.
 */
using System;
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Game.Common.Profile;
using UnityEngine;
using b;
using App.AssetBundles;

namespace SkiRacing
{
	public class FullVersionState : State
	{
		public Button ButtonCancel;

		public Button ButtonStore;

		public override void OnEnable2()
		{
			base.OnEnable2();
			SetGui((ConsoleState)GuiReader.LoadGui("StateGameMenuFullVersion"));
			ButtonCancel.OnClick = OnCancelClicked;
			ButtonStore.OnClick = OnStoreClicked;
		}

		private void OpenStore()
		{
			string text = Localization.Get("UpdateFullVersionUrl");
			// The template's [bundleId] and [platform] placeholders are filled with the product
			// identifier and the enum name of the current build target.
			text = text.Replace("[bundleId]", State.GetState<GameInfoState>().Info.ProductIdentifier);
			text = text.Replace("[platform]", Enum.GetName(typeof(MagicBuildTarget), AppLog.GetBuildTarget()));
			Application.OpenURL(text);
		}

		private void OnCancelClicked(Button sender)
		{
			Close();
		}

		private void OnStoreClicked(Button sender)
		{
			OpenStore();
		}
	}
}
