/*
 * Downloads, caches and tracks asset bundles and the scenes inside them, keyed by bundle id, and
 * calls each requesting State back once its bundle or scene is ready. Load calls only queue a
 * request on a BundleEntry. Each OnPreUpdate pass then starts downloads up to
 * MaxConcurrentDownloads, polls them, runs the requests of downloaded entries, drops failed
 * entries and only then invokes the collected callbacks. Once the request queues have stayed empty
 * for several frames, queued post-loading actions run one per frame. m_PendingAsyncScene allows
 * only one non-additive scene load at a time, and m_ConcurrentDownloadCount works as a token
 * shared by scene starts and new downloads.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using b;
using Persistence;
using Tuning;
using UnityEngine;

#endregion

namespace App.AssetBundles
{
	public class AssetBundleManager : State
	{
		/// <summary>
		/// __GetAsset prefixes a path with this plus "/" to find the asset inside a loaded bundle.
		/// </summary>
		public const string BundledAssetPrefix = "__BUNDLED_ASSET__";

		/// <summary>
		/// Read by LoadPrecachedBundles, and only outside the editor.
		/// </summary>
		public const string PrecachedBundlesPath = "Assets/Resources/__PRECACHED_BUNDLES__.xml";

		/// <summary>
		/// Appended to the entry name to form the scene name when a simulated entry's scene is
		/// loaded outside the editor.
		/// </summary>
		public const string PrecachedSceneSuffix = "__PRECACHED_SCENE__";

		/// <summary>
		/// Set each frame to the number of entries in the Downloading state, counting both running
		/// and newly started ones; a scene start needs m_ConcurrentDownloadCount to exceed it.
		/// </summary>
		private int m_AssetsDownloaded;

		/// <summary>
		/// Reset to 1 on enable, decremented when a scene load starts and incremented when it
		/// finishes; new downloads start only while it is above 0.
		/// </summary>
		private int m_ConcurrentDownloadCount;

		/// <summary>
		/// Time at which the post-loading queue last emptied; GetLoadingStatistics ignores entries
		/// requested before it.
		/// </summary>
		private float m_EnableDownloadsAtFloat;

		/// <summary>
		/// Cleared by every queue call and set again only when all post-loading actions are done;
		/// while true, OnPreUpdate does nothing.
		/// </summary>
		private bool m_LoadingDone;

		/// <summary>
		/// Set by LoadScene for a non-additive scene and cleared when that scene loads, fails or is
		/// cancelled; while set, additive scenes also wait to start.
		/// </summary>
		private bool m_PendingAsyncScene;

		/// <summary>
		/// Number of consecutive frames in which no entry had pending requests; post-loading
		/// actions run only once it exceeds 2.
		/// </summary>
		private int m_PostLoadingActionQueueIdleCount;

		private XmlPrecachedBundles m_PrecachedBundles;

		public int MaxConcurrentDownloads = 1;

		#region Asset bundle management

		/// <summary>
		/// For scene loads the key is the scene bundle id, or the scene name when LoadScene builds
		/// its own bundle.
		/// </summary>
		private readonly Dictionary<string, BundleEntry> mEntries = new Dictionary<string, BundleEntry>();

		/// <summary>
		/// Run in list order by __UpdatePostLoadingProgress after bundle requests have drained.
		/// </summary>
		private readonly List<PostLoadAction> mPostLoadingActions = new List<PostLoadAction>();

		/// <summary>
		/// Loads the precached-bundle XML once on first use; in the editor nothing is loaded, so
		/// the value stays null there.
		/// </summary>
		public XmlPrecachedBundles LoadPrecachedBundles
		{
			get
			{
				if (!Application.isEditor && m_PrecachedBundles == null) m_PrecachedBundles = XmlTools.This.LoadXml<XmlPrecachedBundles>(PrecachedBundlesPath, true);
				return m_PrecachedBundles;
			}
		}


		/// <summary>
		/// True only in the editor with the update manager disabled; bundles are then marked ready
		/// without any download, and assets come from the editor asset database.
		/// </summary>
		public static bool IsSimulated
		{
			get
			{
				if (!Application.isEditor) return false;
				var projectCfg = ConfigProject.Get<XmlProjectSectionApplication>();
				return !projectCfg.GsEnableUpdateManager;
			}
		}


		/// <summary>
		/// Unloads every loaded bundle together with its loaded objects, then drops all requests
		/// and post-loading actions without invoking their callbacks.
		/// </summary>
		public override void OnDisable2()
		{
			base.OnDisable2();

			foreach (BundleEntry entry in mEntries.Values)
				if (entry.Bundle != null) entry.Bundle.Unload(true);
			mEntries.Clear();
			mPostLoadingActions.Clear();
		}

		/// <summary>
		/// Restores the initial counters; with m_LoadingDone true, OnPreUpdate stays idle until
		/// something is queued.
		/// </summary>
		public override void OnEnable2()
		{
			base.OnEnable2();

			m_PostLoadingActionQueueIdleCount = 0;
			m_ConcurrentDownloadCount = 1;
			m_AssetsDownloaded = 0;
			m_EnableDownloadsAtFloat = 0;
			m_LoadingDone = true;
			m_PendingAsyncScene = false;
		}


		public override void OnPreUpdate()
		{
			base.OnPreUpdate();

			if (m_LoadingDone) return; // short circuit if no load has been requested since last postload
			OnlineUpdateManager updateManager = State.GetState<OnlineUpdateManager>();
			// Nothing advances until the OnlineUpdateManager state reports that it is open.
			if (!((ControlNode)updateManager).IsOpen()) return;

			// Callbacks are collected here and failed ids in the next list, so that nothing adds
			// to or removes from mEntries while the loops below enumerate it.
			List<Action> done = new List<Action>();
			List<string> failed = new List<string>();
			List<BundleEntry> newDownloads = __CreateNewDownloadsList(failed);
			// The list holds already running downloads as well as new ones, so this counts every
			// entry still in the Downloading state.
			m_AssetsDownloaded = newDownloads.Count;
			foreach (BundleEntry entry in newDownloads) __ManageDownloads(entry, failed);
			foreach (BundleEntry entry in mEntries.Values) __ProcessRequests(entry, done);
			failed.ForEach(assetBundleId => __RemoveEntry(assetBundleId));
			// Callbacks run only after failed entries are removed, so a callback that queues the
			// same bundle again creates a fresh entry.
			done.ForEach(action => action());

			__UpdatePostLoadingProgress();
		}


		/// <summary>
		///     Schedule the specified PostLoadingAction.
		/// </summary>
		/// <param name='state'>
		///     State.
		/// </param>
		/// <param name='scene'>
		///     Scene.
		/// </param>
		/// <param name='postLoadingAction'>
		///     Post loading action.
		/// </param>
		/// <param name='doneAction'>
		///     Done action.
		/// </param>
		/// <param name='errorAction'>
		///     Error action.
		/// </param>
		public void QueuePostLoadingAction(State state, string scene, PostLoadingAction postLoadingAction, Action doneAction, Action errorAction)
		{
			// Any queued action wakes OnPreUpdate; the action itself runs only after every
			// bundle's request list has stayed empty for three consecutive frames, and the scene
			// argument only appears in the log message.
			m_LoadingDone = false;
			AppLog.Log(
				LogCat.STREAMING,
				"State '" + state + "' scheduled PostLoadingAction " + scene,
				null
			);
			mPostLoadingActions.Add(
				new PostLoadAction(
					state,
					postLoadingAction,
					doneAction,
					errorAction
				)
			);
		}


		/// <summary>
		///     Gets the bundle content.
		/// </summary>
		/// <returns>
		///     The bundle content.
		/// </returns>
		/// <param name='bundleId'>
		///     Bundle identifier.
		/// </param>
		public string[] GetBundleContent(string bundleId, bool logWarnings = true)
		{
			// In simulated mode the listing comes from the configured bundle directories on disk.
			if (IsSimulated) return __GetEditorBundleContent(bundleId, logWarnings);

			BundleEntry entry;
			if (!mEntries.TryGetValue(bundleId, out entry))
			{
				if (logWarnings) AppLog.Error(LogCat.STREAMING, "GetBundleContent: bundle '" + bundleId + "' not known", null);
				return null;
			}

			// Entries resolved as simulated in the editor (for example precached ones) have no
			// AssetBundle, so they are listed from the editor config as well.
			if (entry.IsSimulated && Application.isEditor) return __GetEditorBundleContent(bundleId, logWarnings);

			if (entry.Bundle == null)
			{
				if (logWarnings) AppLog.Error(LogCat.STREAMING, "GetBundleContent: bundle '" + bundleId + "' not loaded", null);
				return null;
			}

			// load up index
			var indexAsset = entry.Bundle.Load("__INDEX__.xml") as TextAsset;
			if (indexAsset == null)
			{
				if (logWarnings) AppLog.Error(LogCat.STREAMING, "GetBundleContent: bundle '" + bundleId + "' does not contain an index", null);
				return null;
			}

			XmlAssetBundleContent index = XmlTools.LoadXmlFromString(indexAsset.text, null, true) as XmlAssetBundleContent;
			if (index == null)
			{
				if (logWarnings) AppLog.Error(LogCat.STREAMING, "GetBundleContent: bundle '" + bundleId + "' could not deserialize index", null);
				return null;
			}

			return index.Names;
		}


		public int GetBundleVersion(string bundleId)
		{
			BundleEntry entry;
			// -1 is returned for unknown bundles and is also the version of entries resolved
			// without the update manager.
			return mEntries.TryGetValue(bundleId, out entry) ? entry.Version : -1;
		}

		/// <summary>
		/// Maps each scene to its configured bundle id, skipping unconfigured scenes, then merges
		/// with bundleIds, where Union removes duplicates; for example scene "A" in bundle "S1"
		/// plus ids {"S1","B"} gives {"S1","B"}.
		/// </summary>
		public BundleProgress BuildBundleSet(string[] bundleIds, string[] scenes)
		{
			List<string> sceneBundleIds = new List<string>();
			foreach (string scene in scenes)
			{
				XmlAppSceneBundle sceneBundle;
				if (GetSceneBundle(scene, out sceneBundle)) sceneBundleIds.Add(sceneBundle.Id);
			}
			string[] allPossibleBundles = sceneBundleIds.Distinct().Union(bundleIds).ToArray();
			return new BundleProgress(allPossibleBundles);
		}

		/// <summary>
		/// Counts entries requested since the post-loading queue last emptied, plus all
		/// post-loading actions; byte totals include only entries that are really fetched, not
		/// those already cached, shipped precached or simulated.
		/// </summary>
		public void GetLoadingStatistics(out int totalDownloaded, out int totalToBeDownloaded, out int downloaded, out int downloading)
		{
			totalDownloaded = 0;
			totalToBeDownloaded = 0;
			downloaded = 0;
			downloading = 0;

			foreach (BundleEntry entry in mEntries.Values.Where(e => __AreDownloadsEnabled(e)))
			{
				downloading++;
				if (entry.Requests == null || entry.Requests.Count == 0) // entries with unfinished postloading actions are still loading
					downloaded++;

				if (!entry.IsCached && !entry.IsFromCache && !entry.IsSimulated)
				{
					totalToBeDownloaded += entry.Size;
					// An entry still downloading adds its fraction of Size: at progress 0.5 with
					// Size 10485760 it adds 5242880.
					if (entry.Download != null) totalDownloaded += (int) (entry.Download.progress*entry.Size);
					else if (entry.State == BundleState.Downloaded) totalDownloaded += entry.Size;
				}
			}

			foreach (PostLoadAction loadAction in mPostLoadingActions)
			{
				downloading++;
				if (loadAction.IsDone) downloaded++;
			}
		}


		/// <summary>
		/// Each known bundle adds 1 when loaded or its download progress while downloading, and
		/// otherwise 0; the sum is averaged, so one loaded bundle and one at 0.4 give 0.7.
		/// </summary>
		public float GetLoadingProgress(string[] bundleIds)
		{
			float progressSum = 0;
			int countConsidered = 0;
			foreach (string bundleId in bundleIds)
			{
				BundleEntry entry;
				if (!mEntries.TryGetValue(bundleId, out entry))
				{
					// Unknown ids are asserted and then left out of the average; if none are
					// counted the result is 1.0.
					AppLog.Assert(false);
					continue;
				}

				if (entry.Bundle != null) progressSum += 1;
				else if (entry.Download != null) progressSum += entry.Download.progress;
				++countConsidered;
			}

			if (countConsidered == 0) return 1.0f;
			return progressSum/countConsidered;
		}


		/// <summary>
		/// Tries the path as given first, then inserts each configured dependency after the first
		/// path segment, so "Levels/tree.prefab" with dependency "Common" is retried as
		/// "Levels/Common/tree.prefab"; the first hit wins.
		/// </summary>
		public static UnityEngine.Object FindAsset(string path)
		{
			UnityEngine.Object asset = State.GetState<AssetBundleManager>().__GetAsset(path);
			if (asset != null) return asset;

			// we didn't find the asset, look at all dependencies
			if (!ConfigApp.HasSection<XmlAppSectionDependencies>()) return null;

			int slashIndex = path.IndexOf('/');
			// Without a slash there is no root segment to insert a dependency under.
			if (slashIndex < 0) return null;

			string root = path.Remove(slashIndex);
			string rel = path.Substring(slashIndex + 1);
			var sectionDependencies = ConfigApp.Get<XmlAppSectionDependencies>();
			foreach (string dependency in sectionDependencies.Dependencies)
			{
				asset = State.GetState<AssetBundleManager>().__GetAsset(root + "/" + dependency + "/" + rel);
				if (asset != null) return asset;
			}
			return null;
		}


		/// <summary>
		///     Loads the scene.
		/// </summary>
		/// <param name='state'>
		///     State.
		/// </param>
		/// <param name='sceneName'>
		///     Scene name.
		/// </param>
		/// <param name='doneAction'>
		///     Done action.
		/// </param>
		/// <param name='errorAction'>
		///     Error action.
		/// </param>
		/// <param name='additive'>
		///     Whether loading is additive. A non-additive load is refused while another non-additive scene is still loading.
		/// </param>
		public void LoadScene(State state, string sceneName, Action doneAction, Action errorAction, bool additive)
		{
			XmlAppSceneBundle bundle;
			// A scene in the package's own scene list wins over bundle config and gets a bundle
			// named after the scene.
			XmlAppSceneImport sceneToLoad = State.GetState<GameInfoState>().Package.Scenes.FirstOrDefault(sc => sc.GetSceneId().Equals(sceneName));

			if (sceneToLoad != null)
			{
				// scene belongs to the package itself
				bundle = new XmlAppSceneBundle {Id = sceneName, Scenes = new[] {sceneToLoad}};
			}
			else if (GetSceneBundle(sceneName, out bundle))
			{
				// search the bundle owning this scene
				sceneToLoad = bundle.GetSceneImport(sceneName);
			}
			else
			{
				// scene is not associated to any bundle
				AppLog.Warning(LogCat.STREAMING, "LoadScene, sceneId '" + sceneName + "' not configured, check packages.xml / bundles.xml", null);
				// For unconfigured scenes the scene name is used as both resource path and scene
				// id.
				sceneToLoad = new XmlAppSceneImport
				{
					ResourcePath = sceneName,
					SceneId = sceneName
				};
				bundle = new XmlAppSceneBundle {Id = sceneName, Scenes = new[] {sceneToLoad}};
			}

			if (!additive)
			{
				if (m_PendingAsyncScene)
				{
					AppLog.Error(LogCat.STREAMING, "LoadScene additive=false was called while another non-additive scene was still not done loading.", null);
					return;
				}
				// A refused call returns before queuing and invokes neither callback; the lock
				// taken here is released by __OnSceneLoaded, a failed start, a failed download, a
				// failed source lookup or a cancellation.
				m_PendingAsyncScene = true;
			}

			__QueueLoad(bundle, new SceneLoad(state, doneAction, errorAction, sceneToLoad, additive));
		}

		public void LoadBundle(State state, string bundleId, Action doneAction, Action errorAction)
		{
			// A plain bundle request completes as soon as its entry reaches Downloaded in
			// __ProcessRequests.
			__QueueLoad(bundleId, new PendingLoad(state, doneAction, errorAction));
		}

		/// <summary>
		///     Stops the loading of an asset bundle.
		/// </summary>
		/// <param name='state'>
		///     State that requested the bundle.
		/// </param>
		/// <param name='bundleId'>
		///     Bundle identifier.
		/// </param>
		public void CancelBundleLoad(State state, string bundleId)
		{
			// Only entries still Idle, with no download started, can be cancelled, and only the
			// first request owned by the given state is removed.
			if (IsSimulated) return;

			BundleEntry entry;
			if (!mEntries.TryGetValue(bundleId, out entry)) return;

			switch (entry.State)
			{
				case BundleState.Idle:
					PendingLoad pendingAction = entry.Requests.Find(action => action.Owner == state);
					if (pendingAction != null)
					{
						entry.Requests.Remove(pendingAction);

						// release the non-additive scene lock
						var sceneAction = pendingAction as SceneLoad;
						// A cancelled non-additive scene request releases the lock so that other
						// scene loads can proceed.
						if (sceneAction != null && !sceneAction.IsAdditive) m_PendingAsyncScene = false;

						pendingAction.CancelCallback.Invoke();
						// Select keeps every element, so this count is the number of requests
						// left; the entry is dropped only when none remain.
						if (entry.Requests.Select(e => !e.IsDone).Count() == 0) mEntries.Remove(bundleId);
					}
					break;
			}
		}

		public void CancelSceneLoad(State state, string sceneName)
		{
			XmlAppSceneBundle bundle;
			// Only scenes that GetSceneBundle maps to a configured bundle are handled.
			if (!GetSceneBundle(sceneName, out bundle)) return;

			if (IsSimulated) return;

			BundleEntry entry;
			if (!mEntries.TryGetValue(bundle.Id, out entry)) return;

			var sceneEntry = entry as SceneBundleEntry;
			if (sceneEntry == null)
			{
				AppLog.Error("StopLoadingScene(" + state.GetType().Name + "," + sceneName + "): SceneBundleEntry expected");
				return;
			}

			// Unlike CancelBundleLoad, this also cancels while the bundle is downloading; after
			// Downloaded the request may already be loading the scene.
			switch (sceneEntry.State)
			{
				case BundleState.Idle:
				case BundleState.Downloading:
					// find the pending scenework
					PendingLoad pendingAction = sceneEntry.Requests.OfType<SceneLoad>().Where(action => action.Owner == state && action.SceneImport.GetSceneId().Equals(sceneName)).FirstOrDefault();
					if (pendingAction != null)
					{
						sceneEntry.Requests.Remove(pendingAction);

						// unblock other queued scene actions, if this one is not additive
						var streamSceneAction = pendingAction as SceneLoad;
						if (streamSceneAction != null && !streamSceneAction.IsAdditive) m_PendingAsyncScene = false;

						pendingAction.CancelCallback.Invoke();
						if (sceneEntry.Requests.Select(e => !e.IsDone).Count() == 0) mEntries.Remove(bundle.Id);
					}
					break;
			}
		}

		/// <summary>
		///     Stops the PostLoadingAction.
		/// </summary>
		/// <param name='action'>
		///     Post loading action.
		/// </param>
		public void CancelPostLoadingAction(PostLoadingAction action)
		{
			// Matched by delegate equality with the PostLoadingAction given to
			// QueuePostLoadingAction; the first match is removed and its cancel callback invoked.
			PostLoadAction pla = mPostLoadingActions.FirstOrDefault(e => e.Condition == action);
			if (pla == null)
			{
				AppLog.Error(LogCat.STREAMING, "StopPostLoadingAction: action not found", null);
				return;
			}

			mPostLoadingActions.Remove(pla);
			pla.CancelCallback.Invoke();
		}


		/// <summary>
		///     Unloads the bundle.
		/// </summary>
		/// <param name='bundleId'>
		///     Bundle identifier.
		/// </param>
		public void UnloadBundle(string bundleId)
		{
			BundleEntry entry;
			if (!mEntries.TryGetValue(bundleId, out entry))
			{
				AppLog.Warning(LogCat.STREAMING, "UnloadBundle(" + bundleId + "): asset bundle not loaded", null);
				return;
			}

			// Unloading is refused while any request on the entry is unfinished.
			if (entry.Requests.Count > 0 && !entry.Requests.All(request => request.IsDone))
			{
				AppLog.Error(LogCat.STREAMING, "UnloadBundle(" + bundleId + "): asset bundle still loading", null);
				return;
			}

			// unload if it has actually loaded
			if (entry.Bundle != null) entry.Bundle.Unload(Application.isEditor);
			mEntries.Remove(bundleId);
		}

		#endregion

		#region Private Methods

		private void __ManageDownloads(BundleEntry entry, List<string> failures)
		{
			double simulatedDelay = 0;
			// When AppLog.kc is set, simulated entries wait GsSimulateLoadDelay seconds; otherwise
			// the delay is 0 and they finish on their first poll.
			if (AppLog.kc) simulatedDelay = ConfigProject.Get<XmlProjectSectionApplication>().GsSimulateLoadDelay;

			double passedTime = AppLog.GetTime() - entry.DownloadStart;

			// Simulated entries have no WWW object, so only elapsed time moves them to Downloaded.
			if (entry.IsSimulated)
			{
				if (passedTime >= simulatedDelay)
				{
					entry.State = BundleState.Downloaded;

					passedTime = AppLog.GetTime() - entry.DownloadStart;
					AppLog.Log(LogCat.STREAMING, "assetbundle " + entry.Name + " pseudo-downloaded in " + passedTime.ToString("0.000") + "s", null);
				}
				return;
			}

			string path = entry.Download.url;
			bool ok = true;
			if (entry.Download.error != null)
			{
				AppLog.Log(LogCat.STREAMING, "AssetBundleManager: could not download asset " + entry.Name + ", version=" + entry.Version + ": " + entry.Download.error + " (url=" + path + ")", null);
				entry.Download = null;
				ok = false;
			}
			else if (entry.Download.isDone)
			{
				// cache it
				entry.Bundle = entry.Download.assetBundle;
				entry.Download = null;
			}

			// Download is still set only while the WWW is in progress, and the entry is then left
			// alone until the next frame.
			if (entry.Download == null)
			{
				// Non-scene bundles must contain a readable index; scene bundles are not checked.
				if (ok)
					if (!(entry is SceneBundleEntry))
					{
						// it's possible to fetch an empty bundle, to determine if this is the case do a null check on return result
						string[] content = GetBundleContent(entry.Name, false);
						if (content == null)
						{
							AppLog.Log(LogCat.STREAMING, "AssetBundleManager: could not download asset " + entry.Name + ", version=" + entry.Version + ": empty bundle (download may failed)", null);
							ok = false;
						}
					}
				if (ok)
				{
					entry.State = BundleState.Downloaded;
					double downloadTime = AppLog.GetTime() - entry.DownloadStart;
					AppLog.Log(LogCat.STREAMING, "assetbundle " + entry.Name + " downloaded in " + downloadTime.ToString("0.00") + "s from " + path, null);
				}
				else
				{
					// download error: release the bundle and clear PostLoadingActions
					if (entry.Bundle != null) entry.Bundle.Unload(true);
					foreach (PendingLoad postLoadingAction in entry.Requests)
					{
						var action = postLoadingAction as SceneLoad;
						if (action != null && !action.IsAdditive) m_PendingAsyncScene = false;
						postLoadingAction.CancelCallback.Invoke();
					}
					entry.Requests.Clear();
					failures.Add(entry.Name);
				}
			}
		}


		/// <summary>
		/// Runs one post-loading action per call once bundle loading has gone quiet.
		/// </summary>
		private void __UpdatePostLoadingProgress()
		{
			bool queueIdle = true;
			// are there assets to be loaded?
			foreach (BundleEntry entry in mEntries.Values)
			{
				if (entry.Requests.Count > 0) queueIdle = false;
			}

			// the queue of load-actions is deemed idle if there are no more downloads waiting OR
			// if there are no more post-load actions, ie, the queue has gone idle twice

			if (queueIdle) ++m_PostLoadingActionQueueIdleCount;
			else m_PostLoadingActionQueueIdleCount = 0;

			// Only the third consecutive idle frame gets past this: counts 1 and 2 return, count 3
			// proceeds.
			if (m_PostLoadingActionQueueIdleCount <= 2) return;

			PostLoadAction pendingAction = mPostLoadingActions.FirstOrDefault(action => !action.IsDone);

			// An empty queue ends the loading cycle: OnPreUpdate goes idle and later statistics
			// ignore entries requested before this time.
			if (pendingAction == null) // nothing more to do
			{
				m_LoadingDone = true;

				mPostLoadingActions.Clear();

				m_EnableDownloadsAtFloat = AppLog.GetTime();
				return;
			}

			double interval = AppLog.GetTime();
			AppLog.Log(LogCat.STREAMING, "starting postloading action for State " + pendingAction.Owner, null);
			// IsDone is set before running the condition, so GetLoadingStatistics already counts
			// it as done; a true result invokes the completion callback and false the cancel
			// callback.
			pendingAction.IsDone = true;
			bool ok = pendingAction.Condition();
			AppLog.Log(LogCat.STREAMING, "finished postloading action for State " + pendingAction.Owner + " in " + (AppLog.GetTime() - interval).ToString("0.00") + "s", null);
			if (ok)
			{
				pendingAction.CompleteCallback.Invoke();
			}
			else
			{
				pendingAction.CancelCallback.Invoke();
			}
			// The head of the list is removed, which leaves one action fewer for the next frame.
			mPostLoadingActions.RemoveAt(0);
		}


		private void __ProcessRequests(BundleEntry entry, List<Action> done)
		{
			// Requests wait until the entry's bundle is downloaded, or its simulated delay has
			// passed.
			if (entry.State != BundleState.Downloaded) return;

			foreach (PendingLoad request in entry.Requests)
			{
				if (request.IsDone) continue;

				if (Application.isEditor || AppLog.kc)
				{
					// In the editor, or with AppLog.kc set, bundles listed in
					// AppLog.FailingBundles have every request cancelled instead of completed.
					if (AppLog.FailingBundles != null && AppLog.FailingBundles.Contains(entry.Name))
					{
						done.Add(request.CancelCallback);
						request.IsDone = true;
						continue;
					}
				}

				var sceneLoad = request as SceneLoad;
				if (sceneLoad == null)
				{
					// Non-scene requests need nothing more than the downloaded bundle.
					done.Add(request.CompleteCallback);
					request.IsDone = true;
				}
				else if (!sceneLoad.IsAsyncStarted)
				{
					// A scene starts only while the token exceeds the number of running downloads:
					// with a token of 1 and no downloads it starts, after which the token is 0 and
					// other scenes wait.
					if (m_ConcurrentDownloadCount - m_AssetsDownloaded <= 0) continue;
					// Additive scenes wait while a non-additive scene is pending; the non-additive
					// request itself is not held back by this check.
					if (sceneLoad.IsAdditive && m_PendingAsyncScene) continue;

					sceneLoad.StartTime = AppLog.GetTime();
					// A simulated entry outside the editor loads the scene built into the player
					// under the entry name plus the precached suffix.
					if (entry.IsSimulated && !Application.isEditor) sceneLoad.SceneName = entry.Name + PrecachedSceneSuffix;
					else sceneLoad.SceneName = sceneLoad.SceneImport.GetResourceId();

					// The blocking path leaves Operation null, so its request is completed by the
					// delayed __SceneLoadingPostprocess and not by the branch below.
					if (AppLog.IsSceneLoadingBlocking()) __AssetLoadingPostprocess(sceneLoad);
					else __StartAsyncSceneLoad(sceneLoad, done);
				}
				else if (sceneLoad.Operation != null && sceneLoad.Operation.isDone)
				{
					__OnSceneLoaded(sceneLoad);
					done.Add(sceneLoad.CompleteCallback);
				}
			}

			// The entry stays in mEntries after its requests finish, so its bundle stays loaded
			// until UnloadBundle.
			entry.Requests.RemoveAll(request => request.IsDone);
		}


		/// <summary>
		/// Lookup order: Resources, then the first loaded bundle that holds the prefixed path, then
		/// in the editor the asset database.
		/// </summary>
		private UnityEngine.Object __GetAsset(string path)
		{
			if (IsSimulated) return EditorAssets.LoadAssetAtPath("Assets/" + path);

			string resourcePath = path;
			int extensionIndex = path.LastIndexOf('.');
			// Resources.Load takes paths without an extension, so "Textures/a.png" becomes
			// "Textures/a"; a dot at index 0 is left in place.
			if (extensionIndex > 0) resourcePath = path.Remove(extensionIndex);

			string bundledPath = BundledAssetPrefix + "/" + path;
			UnityEngine.Object asset = Resources.Load(resourcePath);
			if (asset != null) return asset;

			BundleEntry owner = mEntries.Values.Where(e => e.Bundle != null && e.Bundle.Contains(bundledPath)).FirstOrDefault();
			if (owner == null) return Application.isEditor ? EditorAssets.LoadAssetAtPath("Assets/" + path) : null;

			return owner.Bundle.Load(bundledPath);
		}


		/// <summary>
		/// Checks that the package imports the bundle and that the bundle is configured as an asset
		/// bundle for the build target, then lists every non-.meta file under each of its
		/// directories.
		/// </summary>
		private string[] __GetEditorBundleContent(string bundleId, bool logWarnings = true)
		{
			XmlAppPackage package = State.GetState<GameInfoState>().Package;
			if (package == null)
			{
				AppLog.Error(LogCat.STREAMING, "AssetBundleManager.GetBundleContent('" + bundleId + "'): package is null", null);
				return null;
			}

			if (package.Bundles == null)
			{
				AppLog.Error(LogCat.STREAMING, "AssetBundleManager.GetBundleContent('" + bundleId + "'): no bundles defined for package " + package.TemplateId, null);
				return null;
			}

			bool found = false;
			foreach (XmlAppBundleImport bundleImport in package.Bundles)
			{
				if (bundleImport.Id.Equals(bundleId)) found = true;
			}

			if (!found)
			{
				if (logWarnings) AppLog.Error(LogCat.STREAMING, "AssetBundleManager.GetBundleContent('" + bundleId + "'): bundle not defined for package " + package.TemplateId, null);
				return null;
			}

			XmlAppBundle bundle = ConfigApp.Get<XmlAppSectionBundles>().GetBundle(AppLog.GetBuildTarget(), bundleId);
			var assetBundle = bundle as XmlAppAssetBundle;
			if (assetBundle == null)
			{
				if (logWarnings) AppLog.Error(LogCat.STREAMING, "bundle " + bundleId + " is not an asset bundle", null);
				return null;
			}

			List<string> names = new List<string>();
			foreach (string directory in assetBundle.Directories)
			{
				string prefix = "Assets/";
				// Paths are returned relative to "Assets/", so "Assets/Art/x.png" becomes
				// "Art/x.png".
				names.AddRange(AppLog.GetFiles(prefix + directory).Where(file => !file.EndsWith(".meta")).Select(file => file.Substring(prefix.Length)));
			}
			return names.ToArray();
		}


		/// <summary>
		/// Builds a file URL to "&lt;bundleId&gt;.unity3d" inside a "&lt;packageId&gt;.Bundles"
		/// folder beside the player's data folder.
		/// </summary>
		private void __GetLocalBundleUrl(string bundleId, out string url, out int size)
		{
			string baseUrl = "file://" + Application.dataPath;
			int index;
			if (Application.isWebPlayer)
			{
				baseUrl = Application.absoluteURL;
				index = baseUrl.IndexOf('?');
				// For a web player the query string is dropped and then the page name after the
				// last slash, leaving the folder the page was served from.
				if (index > 0) baseUrl = baseUrl.Remove(index);

				index = baseUrl.LastIndexOf('/');
				if (index < 0)
				{
					AppLog.Error("could not parse Application.absoluteURL");
					baseUrl = string.Empty;
				}
				else
				{
					baseUrl = baseUrl.Remove(index);
				}
			}

			string bundlesFolder = State.GetState<GameInfoState>().GetPackageId() + ".Bundles";
			string relativePath;
			if (Application.isWebPlayer) relativePath = "../" + bundlesFolder;
			else relativePath = AppLog.IsOsxAppBundle() ? "../../../" + bundlesFolder : "../../" + bundlesFolder;

			// No size information exists for local bundles, so a fixed 10485760 (10 × 1024 × 1024)
			// is reported.
			size = 10485760;
			baseUrl = baseUrl + "/" + relativePath;
			url = baseUrl + "/" + bundleId + ".unity3d";
		}


		private bool __GetPrecachedBundleUrl(string bundleId, ref string url)
		{
			// In the editor this only reports whether the package deploys the bundle as PRECACHED;
			// url is left unchanged.
			if (Application.isEditor)
			{
				XmlAppSectionPackages sectionPackages = ConfigApp.Get<XmlAppSectionPackages>();
				XmlAppPackage package = sectionPackages.GetPackageTemplate(AppLog.GetBuildTarget(), State.GetState<GameInfoState>().GetPackageId());
				return package.Bundles.Any(bundle => bundle.Id.Equals(bundleId) && bundle.GetDeployType(AppLog.GetBuildTarget()) == XmlAppBundleImport.DeployType.PRECACHED);
			}

			if (LoadPrecachedBundles == null || !LoadPrecachedBundles.AssetBundles.Contains(bundleId)) return false;

			if (Application.platform == RuntimePlatform.Android)
			{
				// On Android the bundle is read from the assets folder inside the application
				// archive, hence the jar URL.
				url = "jar:file://" + Application.dataPath + "!/assets/" + bundleId + ".unity3d";
				return true;
			}

			url = "file://" + Application.dataPath + "/Raw/" + bundleId + ".unity3d";
			return true;
		}


		/// <summary>
		/// Pairs every configured scene bundle with every bundle the package imports and returns
		/// the first scene bundle that is imported, supports the build target and contains the
		/// scene.
		/// </summary>
		private bool GetSceneBundle(string sceneName, out XmlAppSceneBundle sceneBundle)
		{
			sceneBundle = null;
			XmlAppPackage package = State.GetState<GameInfoState>().Package;
			if (package == null)
			{
				AppLog.Warning(LogCat.STREAMING, "GetSceneBundle: package " + State.GetState<GameInfoState>().GetPackageId() + " not configured", null);
				return false;
			}

			XmlAppSectionBundles sectionBundles = ConfigApp.Get<XmlAppSectionBundles>();
			sceneBundle = sectionBundles.Bundles.OfType<XmlAppSceneBundle>()
				.SelectMany(bundle => package.Bundles, (bundle, bundleImport) => new Pair<XmlAppSceneBundle, XmlAppBundleImport>(bundle, bundleImport))
				.Where(pair => pair.First().Id.Equals(pair.Second().Id) && pair.First().IsPlatformSupported(AppLog.GetBuildTarget()) && pair.First().Scenes.Any(sc => sc.GetSceneId().Equals(sceneName)))
				.Select(pair => pair.First())
				.FirstOrDefault();
			return sceneBundle != null;
		}


		/// <summary>
		/// Runs from the coroutine started by a blocking scene load, one step after the load.
		/// </summary>
		private void __SceneLoadingPostprocess(SceneLoad sceneLoad)
		{
			__OnSceneLoaded(sceneLoad);
			sceneLoad.CompleteCallback.Invoke();
		}


		/// <summary>
		/// The first request for an id creates the entry; if no source can be resolved, the request
		/// is cancelled right away and nothing is stored.
		/// </summary>
		private void __QueueLoad(string bundleId, PendingLoad request)
		{
			m_LoadingDone = false;
			BundleEntry entry;
			if (!mEntries.TryGetValue(bundleId, out entry))
			{
				entry = new BundleEntry(bundleId);
				if (__ResolveEntrySource(entry))
				{
					mEntries.Add(bundleId, entry);
				}
				else
				{
					request.CancelCallback.Invoke();
					return;
				}
			}
			// RequestTime is refreshed on each request, so reused entries count again in
			// GetLoadingStatistics.
			entry.RequestTime = AppLog.GetTime();
			entry.Requests.Add(request);
		}


		private void __QueueLoad(XmlAppSceneBundle bundle, SceneLoad request)
		{
			m_LoadingDone = false;
			BundleEntry entry;
			if (!mEntries.TryGetValue(bundle.Id, out entry))
			{
				entry = new SceneBundleEntry(bundle);
				if (__ResolveEntrySource(entry))
				{
					mEntries.Add(bundle.Id, entry);
				}
				else
				{
					// LoadScene has already taken the non-additive lock, so it is released before
					// cancelling.
					if (!request.IsAdditive) m_PendingAsyncScene = false;
					request.CancelCallback.Invoke();
					return;
				}
			}
			entry.RequestTime = AppLog.GetTime();
			entry.Requests.Add(request);
		}


		/// <summary>
		/// Sets the entry's Url, Version, Size and its simulated, cached or precached flags; false
		/// means the bundle cannot be loaded.
		/// </summary>
		private bool __ResolveEntrySource(BundleEntry entry)
		{
			if (IsSimulated)
			{
				entry.IsSimulated = true;
				return true;
			}

			bool updateManagerEnabled = ConfigProject.Get<XmlProjectSectionApplication>().GsEnableUpdateManager;
			var sceneEntry = entry as SceneBundleEntry;
			if (sceneEntry != null)
			{
				// A scene bundle whose scenes are all built into the player is loaded from there
				// unless the update manager offers a different, non-negative version.
				if (__IsPrecachedSceneBundle(sceneEntry.SceneBundle))
				{
					if (updateManagerEnabled)
					{
						OnlineUpdateManager updateManager = State.GetState<OnlineUpdateManager>();
						bool known = updateManager.GetBundleInfo(entry.Name, out entry.Url, out entry.Version, out entry.Size);
						entry.IsSimulated = !known || entry.Version < 0 || entry.Version == State.GetState<GameInfoState>().BuildInfo.MainBundleVersion;
					}
					else
					{
						entry.IsSimulated = true;
					}
					return true;
				}

				// Other scene bundles must come from the update manager or, without it, from the
				// local bundles folder.
				if (updateManagerEnabled)
				{
					OnlineUpdateManager updateManager = State.GetState<OnlineUpdateManager>();
					bool known = updateManager.GetBundleInfo(entry.Name, out entry.Url, out entry.Version, out entry.Size);
					if (!known)
					{
						if (Application.isEditor)
						{
							// The editor falls back to simulation for bundles unknown to the
							// update manager; a player gives up.
							entry.IsSimulated = true;
						}
						else
						{
							AppLog.Error(LogCat.STREAMING, "ondemand scene bundle " + entry.Name + " could not be loaded, UpdateManager.GetBundleInfo failed", null);
							return false;
						}
					}
				}
				else
				{
					__GetLocalBundleUrl(entry.Name, out entry.Url, out entry.Size);
				}
				return true;
			}

			if (updateManagerEnabled)
			{
				OnlineUpdateManager updateManager = State.GetState<OnlineUpdateManager>();
				bool known = updateManager.GetBundleInfo(entry.Name, out entry.Url, out entry.Version, out entry.Size);
				int mainBundleVersion = State.GetState<GameInfoState>().BuildInfo.MainBundleVersion;
				// An unknown bundle, or one whose version equals the main bundle version, is taken
				// from the precached copy when the package ships one.
				if (!known || entry.Version == mainBundleVersion)
				{
					if (__GetPrecachedBundleUrl(entry.Name, ref entry.Url))
					{
						entry.Version = mainBundleVersion;
						entry.IsFromCache = true;
					}
					else if (!known)
					{
						AppLog.Error(LogCat.STREAMING, "ondemand asset bundle " + entry.Name + " could not be loaded, UpdateManager.GetBundleInfo failed", null);
						return false;
					}

					// In the editor such bundles are simulated, because __GetPrecachedBundleUrl
					// leaves the URL untouched there.
					if (Application.isEditor) entry.IsSimulated = true;
				}
				return true;
			}

			// Without the update manager the version is -1, so __StartDownloadImp bypasses the
			// versioned cache.
			entry.Version = -1;
			if (__GetPrecachedBundleUrl(entry.Name, ref entry.Url)) entry.IsFromCache = true;
			else __GetLocalBundleUrl(entry.Name, out entry.Url, out entry.Size);
			return true;
		}


		private void __OnSceneLoaded(SceneLoad sceneLoad)
		{
			// Releases the non-additive lock if held and returns the scene token taken when the
			// load started.
			if (!sceneLoad.IsAdditive) m_PendingAsyncScene = false;
			m_ConcurrentDownloadCount++;
			double loadTime = AppLog.GetTime() - sceneLoad.StartTime;
			AppLog.Log(LogCat.STREAMING, "scene " + sceneLoad.SceneImport.GetResourceId() + " loaded in " + loadTime.ToString("0.000") + "s", null);
			sceneLoad.IsDone = true;
		}


		private void __StartAsyncSceneLoad(SceneLoad sceneLoad, List<Action> done)
		{
			sceneLoad.Operation = sceneLoad.IsAdditive ? Application.LoadLevelAdditiveAsync(sceneLoad.SceneName) : Application.LoadLevelAsync(sceneLoad.SceneName);
			// A null operation cancels the request through the done list and releases the lock if
			// it was non-additive.
			if (sceneLoad.Operation == null)
			{
				sceneLoad.IsDone = true;
				AppLog.Log(LogCat.STREAMING, "Application.LoadLevel[Additive]Async failed", null);
				done.Add(sceneLoad.CancelCallback);
				if (!sceneLoad.IsAdditive) m_PendingAsyncScene = false;
			}
			else
			{
				sceneLoad.IsAsyncStarted = true;
				m_ConcurrentDownloadCount--;
				AppLog.Log(LogCat.STREAMING, "starting async loading of scene '" + sceneLoad.SceneName + "'", null);
			}
		}


		/// <summary>
		/// Moves the entry to Downloading and records the start time that __ManageDownloads
		/// measures from.
		/// </summary>
		private bool __StartDownloadImp(BundleEntry entry)
		{
			entry.DownloadStart = AppLog.GetTime();
			entry.State = BundleState.Downloading;
			if (entry.IsSimulated)
			{
				AppLog.Log(LogCat.STREAMING, "starting to pseudo-download " + entry.Name, null);
			}
			else
			{
				AppLog.Log(LogCat.STREAMING, "starting to download " + entry.Url + ", version=" + entry.Version, null);
				if (entry.Version < 0)
				{
					entry.Download = new WWW(entry.Url);
				}
				else
				{
					// IsCached records whether this version was already in the cache, so
					// GetLoadingStatistics leaves it out of the byte totals.
					entry.IsCached = Caching.IsVersionCached(entry.Url, entry.Version);
					entry.Download = WWW.LoadFromCacheOrDownload(entry.Url, entry.Version);
				}
			}
			return true;
		}


		/// <summary>
		/// Returns every Downloading entry, first starting Idle ones in dictionary order up to the
		/// free slots; with MaxConcurrentDownloads 1 and one running download, none start.
		/// </summary>
		private List<BundleEntry> __CreateNewDownloadsList(List<string> failures)
		{
			List<BundleEntry> downloads = mEntries.Values.Where(candidate => candidate.State == BundleState.Downloading).ToList();
			int freeSlots = MaxConcurrentDownloads - downloads.Count;
			// No new download starts while a scene load holds the token.
			if (freeSlots > 0 && m_ConcurrentDownloadCount > 0)
			{
				foreach (BundleEntry entry in mEntries.Values.Where(candidate => candidate.State == BundleState.Idle).Take(freeSlots))
				{
					if (__StartDownloadImp(entry))
					{
						downloads.Add(entry);
					}
					else
					{
						foreach (PendingLoad postLoadingAction in entry.Requests)
						{
							var action = postLoadingAction as SceneLoad;
							if (action != null && !action.IsAdditive) m_PendingAsyncScene = false;
							postLoadingAction.CancelCallback.Invoke();
						}
						entry.Requests.Clear();
						failures.Add(entry.Name);
					}
				}
			}
			return downloads;
		}


		/// <summary>
		/// Loads the scene synchronously and holds the token until the delayed post-process returns
		/// it.
		/// </summary>
		private void __AssetLoadingPostprocess(SceneLoad scene)
		{
			scene.IsAsyncStarted = true;
			m_ConcurrentDownloadCount--;
			double startTime = AppLog.GetTime();
			if (scene.IsAdditive) Application.LoadLevelAdditive(scene.SceneName);
			else Application.LoadLevel(scene.SceneName);
			double delta = AppLog.GetTime() - startTime;

			AppLog.Log(LogCat.STREAMING, "State '" + scene.Owner + "' requested scene '" + scene.SceneName + "', loaded from AssetDatabase or Assets/Resources (blocking) in " + delta.ToString("0.000") + "s", null);
			CoroutineRunner.Start(() => __SceneLoadingPostprocess(scene), 1);
		}

		private void __RemoveEntry(string bundleId)
		{
			mEntries.Remove(bundleId);
		}

		#endregion

		#region Entry

		/// <summary>
		/// Entries requested before the post-loading queue last emptied belong to a finished cycle.
		/// </summary>
		private bool __AreDownloadsEnabled(BundleEntry entry)
		{
			return entry.RequestTime >= m_EnableDownloadsAtFloat;
		}


		#endregion

		#region LoadSceneBundle

		/// <summary>
		/// True only when every scene of the bundle is listed as precached; a null list, which is
		/// always the case in the editor, gives false.
		/// </summary>
		private bool __IsPrecachedSceneBundle(XmlAppSceneBundle sceneBundle)
		{
			if (LoadPrecachedBundles == null || LoadPrecachedBundles.Scenes == null) return false;
			return sceneBundle.Scenes.All(__IsPrecachedScene);
		}

		private bool __IsPrecachedScene(XmlAppSceneImport scene)
		{
			return LoadPrecachedBundles.Scenes.Any(sc => sc.GetSceneId().Equals(scene.GetSceneId()));
		}

		#endregion

		#region Types

		/// <summary>
		/// Per-bundle state shared by all requests for the same id; its State only moves Idle →
		/// Downloading → Downloaded, and failed entries are removed.
		/// </summary>
		private class BundleEntry
		{
			public AssetBundle Bundle;
			public string Name;
			/// <summary>
			/// Used only to weight GetLoadingStatistics.
			/// </summary>
			public int Size;
			public bool IsCached;
			/// <summary>
			/// Set when the bundle comes from the copy shipped with the player.
			/// </summary>
			public bool IsFromCache;
			public bool IsSimulated;
			public double RequestTime;
			public BundleState State;
			public double DownloadStart;
			public string Url;
			public WWW Download;
			public List<PendingLoad> Requests = new List<PendingLoad>();

			/// <summary>
			/// Negative means the plain WWW download without the versioned cache.
			/// </summary>
			public int Version = -1;

			public BundleEntry(string name)
			{
				Name = name;
				State = BundleState.Idle;
			}
		}

		private class SceneBundleEntry : BundleEntry
		{
			public XmlAppSceneBundle SceneBundle;

			public SceneBundleEntry(XmlAppSceneBundle bundle) : base(bundle.Id)
			{
				SceneBundle = bundle;
			}
		}

		/// <summary>
		/// IsDone marks a request as finished so that it is removed from, or skipped in, its list.
		/// </summary>
		private class LoadRequest
		{
			public Action CancelCallback;
			public bool IsDone;
			public Action CompleteCallback;
			public State Owner;

			protected LoadRequest(State owner, Action completeCallback, Action cancelCallback)
			{
				Owner = owner;
				CompleteCallback = completeCallback;
				CancelCallback = cancelCallback;
			}
		}

		private class PendingLoad : LoadRequest
		{
			public PendingLoad(State owner, Action completeCallback, Action cancelCallback) : base(owner, completeCallback, cancelCallback)
			{
			}
		}

		private class PostLoadAction : LoadRequest
		{
			/// <summary>
			/// Returns true to complete and false to cancel the action.
			/// </summary>
			public PostLoadingAction Condition;

			public PostLoadAction(State owner, PostLoadingAction condition, Action completeCallback, Action cancelCallback) : base(owner, completeCallback, cancelCallback)
			{
				Condition = condition;
			}
		}

		private class SceneLoad : PendingLoad
		{
			/// <summary>
			/// Set once a scene load has begun, whether async or blocking, so it is not started
			/// twice.
			/// </summary>
			public bool IsAsyncStarted;
			public bool IsAdditive;
			public AsyncOperation Operation;
			public string SceneName;
			public XmlAppSceneImport SceneImport;
			public double StartTime;

			public SceneLoad(State owner, Action completeCallback, Action cancelCallback, XmlAppSceneImport sceneImport, bool isAdditive) : base(owner, completeCallback, cancelCallback)
			{
				SceneImport = sceneImport;
				IsAdditive = isAdditive;
			}
		}

		/// <summary>
		/// Lets a caller poll average progress over a fixed set of bundle ids through the active
		/// manager.
		/// </summary>
		public class BundleProgress
		{
			public string[] Names;

			public BundleProgress(IEnumerable<string> bundleIds)
			{
				Names = bundleIds.ToArray();
			}

			public float GetProgress
			{
				get { return State.GetState<AssetBundleManager>().GetLoadingProgress(Names); }
			}
		}

		/// <summary>
		/// Failed entries never get a failed state; they are removed from mEntries.
		/// </summary>
		private enum BundleState
		{
			Idle = 0,
			Downloading = 1,
			Downloaded = 2,
		}

		#endregion
	}
}
