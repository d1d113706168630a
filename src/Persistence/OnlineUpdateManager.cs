using System.Collections.Generic;
using App.AssetBundles;

namespace Persistence
{
	/// <summary>
	/// The client's version and the bundles the update server offers for it.
	/// </summary>
	public class OnlineUpdateManager : State
	{
		private class BundleInfo
		{
			public string Url;
			public int Version;
			public int Size;
		}

		private readonly Dictionary<string, BundleInfo> bundles = new Dictionary<string, BundleInfo>();

		/// <summary>The client's version: the main bundle version of the build.</summary>
		public string b()
		{
			return State.GetState<GameInfoState>().iV.MainBundleVersion.ToString();
		}

		/// <summary>Where the update server offers the bundle; false when it offers none.</summary>
		public bool A(string bundleId, out string url, out int version, out int size)
		{
			BundleInfo info;
			bool known = bundles.TryGetValue(bundleId, out info);
			url = known ? info.Url : null;
			version = known ? info.Version : -1;
			size = known ? info.Size : 0;
			return known;
		}

		/// <summary>Gives up the update: forgets the bundles the update server offered.</summary>
		public void i()
		{
			bundles.Clear();
		}
	}
}
