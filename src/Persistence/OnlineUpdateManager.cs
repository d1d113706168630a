using System.Collections.Generic;
using System.Text;
using App.AssetBundles;
using UnityEngine;

namespace Persistence
{
	/// <summary>
	/// The client's version and the bundles the update server offers for it. The version check asks the
	/// game server for the package's current main bundle version ("command=getversion&amp;packageid=...",
	/// answered in the game's reply envelope with the field "mainbundleversion").
	/// </summary>
	public class OnlineUpdateManager : State
	{
		public enum SetOnlineModeResult
		{
			SUCCESS,
			MAINBUNDLEUPDATE_REQUIRED,
			RESTART_REQUIRED
		}

		/// <summary>
		/// The running or last version check. It is null before Execute.
		/// </summary>
		private WWW request;

		private class BundleInfo
		{
			public string Url;
			public int Version;
			public int Size;
		}

		private readonly Dictionary<string, BundleInfo> bundles = new Dictionary<string, BundleInfo>();

		/// <summary>The client's version: the main bundle version of the build.</summary>
		public string GetClientVersion()
		{
			return State.GetState<GameInfoState>().BuildInfo.MainBundleVersion.ToString();
		}

		/// <summary>Starts the version check.</summary>
		public void Execute()
		{
			// Giving WWW a body makes the check a POST to the game server.
			request = new WWW(State.GetState<GameInfoState>().GetGameServerUrl(), Encoding.UTF8.GetBytes("command=getversion&packageid=" + State.GetState<GameInfoState>().GetPackageId()));
		}

		/// <summary>Whether no check is running.</summary>
		public bool IsStateFinished()
		{
			// Also true before any check has started, so it can be polled before Execute.
			return request == null || request.isDone;
		}

		/// <summary>Whether the last check got the server's answer.</summary>
		public bool HasSucceeded()
		{
			// The result field must sit between ampersands. A reply ending in "&result=0" with
			// nothing after it counts as failed.
			return request != null && request.isDone && request.error == null && request.text.Contains("&result=0&");
		}

		/// <summary>A newer main bundle on the server means this client must be updated.</summary>
		public SetOnlineModeResult GetLatestSetOnlineMode()
		{
			// Call only after a successful check, because request must be set. For
			// "...&mainbundleversion=42&x=1" the value read is 42. When the field ends the text,
			// the rest of the text is taken.
			string field = "&mainbundleversion=";
			string text = request.text;
			int start = text.IndexOf(field) + field.Length;
			int end = text.IndexOf('&', start);
			int version = global::b.AppLog.ParseInt(end < 0 ? text.Substring(start) : text.Substring(start, end - start), 0, 10);
			// Only a newer server version requires an update; an equal or older one gives SUCCESS.
			// RESTART_REQUIRED is never returned here.
			return version > State.GetState<GameInfoState>().BuildInfo.MainBundleVersion ? SetOnlineModeResult.MAINBUNDLEUPDATE_REQUIRED : SetOnlineModeResult.SUCCESS;
		}

		/// <summary>Where the update server offers the bundle; false when it offers none.</summary>
		public bool GetBundleInfo(string bundleId, out string url, out int version, out int size)
		{
			BundleInfo info;
			bool known = bundles.TryGetValue(bundleId, out info);
			url = known ? info.Url : null;
			// An unknown bundle gives url null, version -1 and size 0.
			version = known ? info.Version : -1;
			size = known ? info.Size : 0;
			return known;
		}

		/// <summary>Gives up the update: forgets the bundles the update server offered.</summary>
		public void CancelUpdate()
		{
			bundles.Clear();
		}
	}
}
