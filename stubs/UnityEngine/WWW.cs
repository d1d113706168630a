// Stands in for the Unity engine: downloads. WWW does real HTTP and file:// reads; an asset
// bundle is a folder of files, its address the folder's file:// URL. The cache holds, for this
// run, the versions that LoadFromCacheOrDownload loaded.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		static readonly HttpClient client = new HttpClient();
		readonly Task<byte[]> task;

		public WWW(string url) : this(url, null)
		{
		}

		public WWW(string url, byte[] postData)
		{
			this.url = url;
			if (url.StartsWith("file://"))
			{
				string path = url.Substring("file://".Length);
				task = Directory.Exists(path) ? Task.FromResult(new byte[0]) : Task.Run(() => File.ReadAllBytes(path));
			}
			else if (postData == null)
				task = client.GetByteArrayAsync(url);
			else
			{
				var content = new ByteArrayContent(postData);
				content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
				task = client.PostAsync(url, content).ContinueWith(r => r.Result.EnsureSuccessStatusCode().Content.ReadAsByteArrayAsync().Result);
			}
		}

		public string url { get; private set; }
		public bool isDone { get { return task.IsCompleted; } }
		/// <summary>
		/// Jumps from 0 to 1 here; Unity reports fractional progress while downloading.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public byte[] bytes { get { return task.IsCompletedSuccessfully ? task.Result : new byte[0]; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }

		public string error
		{
			get { return task.IsFaulted ? (task.Exception.InnerException ?? task.Exception).Message : null; }
		}

		public AssetBundle assetBundle
		{
			get
			{
				string path = url.StartsWith("file://") ? url.Substring("file://".Length) : null;
				return isDone && path != null && Directory.Exists(path) ? new AssetBundle(path) : null;
			}
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			// Always fetches again, even for a cached version; Unity loads a cached version from
			// disk instead.
			var www = new WWW(url);
			www.task.ContinueWith(t => Caching.Add(url, version), TaskContinuationOptions.OnlyOnRanToCompletion);
			return www;
		}
	}

	public static class Caching
	{
		static readonly System.Collections.Generic.HashSet<string> versions = new System.Collections.Generic.HashSet<string>();

		public static bool IsVersionCached(string url, int version)
		{
			lock (versions)
				return versions.Contains(version + " " + url);
		}

		internal static void Add(string url, int version)
		{
			lock (versions)
				versions.Add(version + " " + url);
		}
	}

	public class AssetBundle : Object
	{
		readonly string folder;

		public AssetBundle(string folder)
		{
			this.folder = folder;
			name = Path.GetFileName(folder);
		}

		public bool Contains(string assetName) { return File.Exists(Path.Combine(folder, assetName)); }

		public Object Load(string assetName)
		{
			return Contains(assetName) ? Resources.LoadFile(Path.Combine(folder, assetName)) : null;
		}

		/// <summary>
		/// The argument is ignored; in Unity, true also destroys the objects loaded from the
		/// bundle.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
	}
}
