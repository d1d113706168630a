using System;
using Locale;
using Magic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;
using Magic.Http;
using Magic.Http.Unity;
using Magic.Game.Common.Data;
using Magic.Game.Common.Profile;
using Magic.Game.Common.Serialization;
using Magic.Game.Common.Serialization.Xml;
using Magic.Game.States.Major;
using Magic.Game.States.Minor;
using Magic.Game.States.Minor.Components;
using Magic.Game.States.Minor.Web.Minor;
using Magic.Unity;
using Magic.Unity.Input;
using Magic.Unity.Serialization.Xml;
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
