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
		public XmlAppPackage Package;
		public XmlBuildInfo BuildInfo;

		public XmlGameSettingsBase Settings { get { return GameSettings; } }
		/// <summary>The product as the stores know it.</summary>
		public XmlAppPackage Info { get { return Package; } }

		public override void OnEnable2()
		{
			base.OnEnable2();
			// First() throws when the packages section lists no package. OnEnable2 must run before
			// the getters below, because they read Package and GameSettings.
			Package = ConfigApp.Get<XmlAppSectionPackages>().Packages.First();
			GameSettings = Package.GameSettings;
			BuildInfo = Persistence.VersionInfo.LoadVersion();
		}

		/// <summary>Address of the game server.</summary>
		public string GetGameServerUrl()
		{
			// First throws when the package has no server of type GAME.
			return Package.Servers.First(f => f.Type == ServerType.GAME).Url;
		}

		/// <summary>The package id.</summary>
		public string GetPackageId()
		{
			return GameSettings.PackageId;
		}
	}
}
