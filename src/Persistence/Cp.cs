using App.AssetBundles;
using UnityEngine;

namespace Persistence
{
	/// <summary>
	/// The splash screen shown while the game's bundles load.
	/// </summary>
	public class Cp : State
	{
		/// <summary>Progress of a download as text: "loaded / total MB".</summary>
		public static string A(int loaded, int total)
		{
			return (loaded / 1048576f).ToString("0.0") + " / " + (total / 1048576f).ToString("0.0") + " MB";
		}

		/// <summary>A splash texture by its file name; null when there is none.</summary>
		public static Texture2D a(string fileName)
		{
			return AssetBundleManager.FindAsset(fileName) as Texture2D;
		}
	}
}
