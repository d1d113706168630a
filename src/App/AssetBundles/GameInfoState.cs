using System.Linq;

namespace App.AssetBundles
{
	/// <summary>
	/// What the game is: the package of this build (the first in AppSectionPackages) and its game settings.
	/// </summary>
	public class GameInfoState : State
	{
		public string GameId;
		public XmlGameSettingsBase GameSettings;
		public XmlAppPackage iX;
		public XmlBuildInfo iV;

		public string iW { get { return GameId; } set { GameId = value; } }
		public XmlGameSettingsBase iw { get { return GameSettings; } }
		public XmlGameSettingsBase Settings { get { return GameSettings; } }
		/// <summary>The product as the stores know it.</summary>
		public XmlAppPackage Info { get { return iX; } }
		public XmlAppPackage RailsVersionResult { get { return iX; } }

		public override void OnEnable2()
		{
			base.OnEnable2();
			iX = ConfigApp.Get<XmlAppSectionPackages>().Packages.First();
			GameSettings = iX.GameSettings;
			iV = Persistence.VersionInfo.LoadVersion();
		}

		/// <summary>Address of the game server.</summary>
		public string GetNetworkHandler()
		{
			return iX.Servers.First(f => f.Type == ServerType.GAME).Url;
		}

		/// <summary>The package id.</summary>
		public string B()
		{
			return GameSettings.PackageId;
		}
	}
}
