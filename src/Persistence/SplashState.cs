using System.Linq;
using App.AssetBundles;
using UnityEngine;

namespace Persistence
{
	/// <summary>
	/// The splash screen shown while the game's bundles load: it loads the bundles that the package declares
	/// precached, showing its texture and the progress, and closes once they are loaded. When one fails, the
	/// download failed dialog opens; when it closes, the splash loads again.
	/// </summary>
	public class SplashState : State
	{
		private Texture2D mSplashTexture;
		private int mLoading;
		private bool mFailed;

		/// <summary>Progress of a download as text: "loaded / total MB".</summary>
		public static string FormatProgress(int loaded, int total)
		{
			// 1048576 bytes make one MB, so (5242880, 10485760) gives "5.0 / 10.0 MB". The decimal
			// separator follows the current culture.
			return (loaded / 1048576f).ToString("0.0") + " / " + (total / 1048576f).ToString("0.0") + " MB";
		}

		/// <summary>A splash texture by its file name; null when there is none.</summary>
		public static Texture2D FindSplashTexture(string fileName)
		{
			return AssetBundleManager.FindAsset(fileName) as Texture2D;
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			mSplashTexture = FindSplashTexture("SplashLoading.png");
			LoadBundles();
		}

		public override void OnChildClosed(ControlNode node)
		{
			base.OnChildClosed(node);
			// Only the failure dialog closing triggers a retry.
			if (node is DownloadFailedState)
			{
				LoadBundles();
			}
		}

		public override void OnDrawGui()
		{
			base.OnDrawGui();
			int downloaded, toBeDownloaded, done, loading;
			State.GetState<AssetBundleManager>().GetLoadingStatistics(out downloaded, out toBeDownloaded, out done, out loading);
			// The layout is scaled for a screen 320 pixels high. At 640 pixels the label is 50
			// high and starts 150 above the bottom.
			float scale = (UnityEngine.Screen.height / 320f);
			UnityEngine.GUI.DrawTexture(new Rect(0f, 0f, UnityEngine.Screen.width, UnityEngine.Screen.height), mSplashTexture);
			UnityEngine.GUI.Label(new Rect(0f, UnityEngine.Screen.height - 75f * scale, UnityEngine.Screen.width, 25f * scale), FormatProgress(downloaded, toBeDownloaded));
		}

		private void LoadBundles()
		{
			string[] precached = State.GetState<GameInfoState>().Package.Bundles
				.Where(bundle => bundle.GetDeployType(global::b.AppLog.GetBuildTarget()) == XmlAppBundleImport.DeployType.PRECACHED)
				.Select(bundle => bundle.Id).ToArray();
			// mLoading counts the callbacks still due. mFailed is cleared so that a retry starts
			// fresh.
			mLoading = precached.Length;
			mFailed = false;
			// With no precached bundles no callback will come, so the splash closes at once.
			if (mLoading == 0)
			{
				this.Close();
			}
			foreach (string bundleId in precached)
			{
				// The callback given first counts as a success and the second as a failure. Both
				// count down the same counter.
				State.GetState<AssetBundleManager>().LoadBundle(this, bundleId, () => OnBundleLoaded(false), () => OnBundleLoaded(true));
			}
		}

		private void OnBundleLoaded(bool failed)
		{
			mFailed |= failed;
			// Only the last callback decides: one failure anywhere in the batch opens the dialog
			// once, otherwise the splash closes.
			if (--mLoading > 0)
			{
				return;
			}
			if (mFailed)
			{
				this.AddChild<DownloadFailedState>();
			}
			else
			{
				this.Close();
			}
		}
	}
}
