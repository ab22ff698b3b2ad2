// Stand-in for Unity's WWW, WWWForm, AssetBundle and Caching: a real HTTP request through
// System.Net, done before the coroutine that waits on it resumes. The WWW_HOST setting, when set
// (e.g. http://127.0.0.1:8080), replaces the scheme and host of every requested URL.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
	}

	public class WWW : IDisposable
	{
		// A new connection for each request: the stand-in server's HttpListener closes a kept-alive
		// connection 15 s after its last request, and a request sent on it just then was lost.
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10), DefaultRequestHeaders = { ConnectionClose = true } };
		public string url { get; private set; }
		public string text { get; private set; } = "";
		public string error { get; private set; }
		public bool isDone { get { return true; } }
		public byte[] bytes { get; private set; } = new byte[0];
		public AssetBundle assetBundle { get; private set; }

		public WWW(string url) : this(url, (WWWForm)null) { }

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			try
			{
				string target = Redirect(url);
				HttpResponseMessage response = form == null
					? client.GetAsync(target).Result
					: client.PostAsync(target, new FormUrlEncodedContent(form.fields)).Result;
				bytes = response.Content.ReadAsByteArrayAsync().Result;
				text = Encoding.UTF8.GetString(bytes);
				if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
			}
			catch (Exception e)
			{
				error = (e.InnerException ?? e).Message;
			}
		}

		WWW(string url, AssetBundle cached)
		{
			this.url = url;
			assetBundle = cached;
		}

		static string Redirect(string url)
		{
			string host = Environment.GetEnvironmentVariable("WWW_HOST");
			if (string.IsNullOrEmpty(host) || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri)) return url;
			return host.TrimEnd('/') + uri.PathAndQuery;
		}

		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			if (Caching.bundles.TryGetValue((url, version), out AssetBundle cached))
			{
				// As Unity does, a bundle that is loaded and not yet unloaded is refused.
				if (cached.loaded) return new WWW(url, (AssetBundle)null) { error = "Cannot load cached AssetBundle: it is already loaded" };
				cached.loaded = true;
				return new WWW(url, cached);
			}
			var www = new WWW(url);
			if (www.error == null)
			{
				www.assetBundle = new AssetBundle(www.text);
				Caching.bundles[(url, version)] = www.assetBundle;
			}
			return www;
		}

		public void Dispose() { }
	}

	// A bundle file here is a plain list of the names of the blank assets it holds, one a line.
	public class AssetBundle : Object
	{
		readonly List<string> names;
		internal bool loaded = true;

		internal AssetBundle(string content)
		{
			names = content.Split('\n').Select(n => n.Trim()).Where(n => n.Length > 0).ToList();
		}

		public Object mainAsset { get { return names.Count == 0 ? null : Load(names[0]); } }
		public bool Contains(string name) { return names.Contains(name); }

		public Object Load(string name)
		{
			if (!Contains(name)) return null;
			return new GameObject(name, true);
		}

		public void Unload(bool unloadAllLoadedObjects) { loaded = false; }
	}

	public static class Caching
	{
		internal static readonly Dictionary<(string, int), AssetBundle> bundles = new Dictionary<(string, int), AssetBundle>();
		public static bool ready { get { return true; } }
		public static bool CleanCache() { bundles.Clear(); return true; }
		public static bool IsVersionCached(string url, int version) { return bundles.ContainsKey((url, version)); }
	}
}
