// Stand-in for UnityEngine.WWW, Caching, AssetBundle and the load requests (not the Unity engine). WWW runs over
// HttpClient (GET, or POST with headers); LoadFromCacheOrDownload keeps the downloaded bytes in the Caching folder
// by url and version. An AssetBundle is a zip of resource files, read as Resources reads its folder. While the
// player loop runs on simulated time (tests), a WWW waits for its answer when it is first polled.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        readonly Task m_task;
        volatile bool m_done;
        byte[] m_bytes = new byte[0];
        string m_error;
        AssetBundle m_bundle;

        public string url { get; private set; }

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
            if (postData != null) request.Content = new ByteArrayContent(postData);
            if (headers != null)
                foreach (KeyValuePair<string, string> h in headers)
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
            m_task = Send(request, null);
        }

        WWW(string url, string cacheFile)
        {
            this.url = url;
            m_task = Send(new HttpRequestMessage(HttpMethod.Get, url), cacheFile);
        }

        async Task Send(HttpRequestMessage request, string cacheFile)
        {
            try
            {
                using (HttpResponseMessage response = await s_client.SendAsync(request).ConfigureAwait(false))
                {
                    m_bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode) m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
                    else if (cacheFile != null) File.WriteAllBytes(cacheFile, m_bytes);
                }
            }
            catch (Exception e)
            {
                m_error = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
            m_done = true;
        }

        // the cached bytes of url at that version, else a download that is cached when it succeeds
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            string file = Caching.PathOf(url, version);
            if (File.Exists(file))
            {
                WWW cached = new WWW(url, (string)null, 0);
                cached.m_bytes = File.ReadAllBytes(file);
                cached.m_done = true;
                return cached;
            }
            return new WWW(url, file);
        }

        WWW(string url, string unused, int done) { this.url = url; m_task = Task.CompletedTask; }

        public bool isDone
        {
            get
            {
                if (!m_done && PlayerLoop.simulated) m_task.Wait(TimeSpan.FromSeconds(30));
                return m_done;
            }
        }

        public override bool keepWaiting { get { return !isDone; } }
        /// <summary>
        /// Progress jumps straight from 0 to 1 here, unlike Unity, which reports the fraction
        /// downloaded so far.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        public string error { get { return isDone ? m_error : null; } }
        public byte[] bytes { get { return isDone ? m_bytes : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        public AssetBundle assetBundle
        {
            get
            {
                if (m_bundle == null && isDone && m_error == null) m_bundle = new AssetBundle(m_bytes);
                return m_bundle;
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike Unity, where it aborts a download still under
        /// way and frees the request's resources.
        /// </summary>
        public void Dispose() { }
    }

    public static class Caching
    {
        // where downloads are cached: a folder under persistentDataPath
        public static string path { get { return Path.Combine(Application.persistentDataPath, "Caching"); } }

        internal static string PathOf(string url, int version)
        {
            Directory.CreateDirectory(path);
            string key = Convert.ToHexString(System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(url)));
            return Path.Combine(path, key + "_" + version);
        }

        public static bool IsVersionCached(string url, int version) { return File.Exists(PathOf(url, version)); }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public class ResourceRequest : AsyncOperation
    {
    }

    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> m_files = new Dictionary<string, byte[]>();
        readonly Dictionary<string, Object> m_loaded = new Dictionary<string, Object>();

        internal AssetBundle(byte[] zip)
        {
            using (ZipArchive archive = new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    if (entry.FullName.EndsWith("/")) continue;
                    using (MemoryStream data = new MemoryStream())
                    {
                        entry.Open().CopyTo(data);
                        m_files[entry.FullName.Replace('\\', '/')] = data.ToArray();
                    }
                }
            }
        }

        // name: a resource path without extension, as Resources.Load takes it
        public Object Load(string name, Type type)
        {
            if (!m_loaded.TryGetValue(name, out Object asset))
            {
                asset = Resources.FromFiles(name, ext => m_files.TryGetValue(name + ext, out byte[] b) ? b : null);
                if (asset != null) m_loaded[name] = asset;
            }
            return asset != null && type.IsInstanceOfType(asset) ? asset : null;
        }

        public AssetBundleRequest LoadAsync(string name, Type type)
        {
            return new AssetBundleRequest { asset = Load(name, type), progress = 1f, isDone = true };
        }

        /// <summary>
        /// The argument is ignored here, and only the cache of loaded assets is cleared. In Unity,
        /// the bundle's data is freed either way, and true also destroys the objects loaded from
        /// it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { m_loaded.Clear(); }
    }
}
