// Stand-in for the Unity engine: web requests (WWW, WWWForm, AssetBundle) done with System.Net.Http.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWW : IWaitable, IDisposable
    {
        static readonly HttpClient client = new HttpClient();
        static readonly Dictionary<string, byte[]> bundleCache = new Dictionary<string, byte[]>();

        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly string cacheKey;
        volatile bool done;
        volatile float fraction;
        byte[] data;
        string failure;
        Dictionary<string, string> headersIn = new Dictionary<string, string>();
        AssetBundle bundle;

        readonly string url;

        public WWW(string url) : this(url, (byte[])null, (Dictionary<string, string>)null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData) : this(url, postData, (Dictionary<string, string>)null) { }

        public WWW(string url, byte[] postData, Hashtable headers) : this(url, postData, ToDictionary(headers)) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            Task.Run(() => Fetch(url, postData, headers));
        }

        WWW(string url, string cacheKey)
        {
            this.url = url;
            this.cacheKey = cacheKey;
            byte[] cached;
            lock (bundleCache) bundleCache.TryGetValue(cacheKey, out cached);
            if (cached != null) Finish(cached, null);
            else Task.Run(() => Fetch(url, null, null));
        }

        /// <summary>
        /// The cache is an in-memory dictionary keyed by URL and version, and it lasts only for the
        /// life of the process, while Unity keeps downloaded bundles in a cache on disk.
        /// </summary>
        public static WWW LoadFromCacheOrDownload(string url, int version) => new WWW(url, url + "#" + version);

        public bool isDone => done;
        public float progress => done ? 1f : fraction;
        bool IWaitable.keepWaiting => !done;
        public string error => done ? failure : null;
        public byte[] bytes => done && data != null ? data : new byte[0];
        public Dictionary<string, string> responseHeaders => done ? headersIn : new Dictionary<string, string>();

        public string text
        {
            get
            {
                byte[] b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        public Texture2D texture
        {
            get
            {
                // The texture never gets decoded pixels; it only takes the size from a PNG or JPEG
                // header and otherwise stays 2x2, while Unity decodes the image.
                var tex = new Texture2D();
                byte[] b = bytes;
                if (b.Length > 0) tex.LoadImage(b);
                return tex;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (!done || failure != null) return null;
                if (bundle == null) bundle = new AssetBundle(url);
                return bundle;
            }
        }

        public void Dispose()
        {
            if (!done) cancel.Cancel();
        }

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);
        public static string UnEscapeURL(string s) => WebUtility.UrlDecode(s);

        async Task Fetch(string address, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                if (address.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    string path = Uri.UnescapeDataString(address.Substring(7));
                    if (path.Length > 2 && path[0] == '/' && path[2] == ':') path = path.Substring(1);
                    Finish(await File.ReadAllBytesAsync(path, cancel.Token), null);
                    return;
                }
                var request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, address);
                if (postData != null) request.Content = new ByteArrayContent(postData);
                if (headers != null)
                    foreach (var h in headers)
                    {
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            if (request.Content == null) request.Content = new ByteArrayContent(new byte[0]);
                            request.Content.Headers.Remove("Content-Type");
                            request.Content.Headers.TryAddWithoutValidation("Content-Type", h.Value);
                        }
                        else if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value))
                            request.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token))
                {
                    var received = new Dictionary<string, string>();
                    received["STATUS"] = "HTTP/" + response.Version + " " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    foreach (var h in response.Headers) received[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    foreach (var h in response.Content.Headers) received[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
                    headersIn = received;
                    long? total = response.Content.Headers.ContentLength;
                    var buffer = new MemoryStream();
                    using (Stream stream = await response.Content.ReadAsStreamAsync(cancel.Token))
                    {
                        var chunk = new byte[16384];
                        int n;
                        while ((n = await stream.ReadAsync(chunk, 0, chunk.Length, cancel.Token)) > 0)
                        {
                            buffer.Write(chunk, 0, n);
                            if (total > 0) fraction = Math.Min(0.99f, (float)buffer.Length / total.Value);
                        }
                    }
                    string httpError = response.IsSuccessStatusCode ? null : (int)response.StatusCode + " " + response.ReasonPhrase;
                    Finish(buffer.ToArray(), httpError);
                }
            }
            catch (OperationCanceledException) when (cancel.IsCancellationRequested)
            {
                Finish(null, "Aborted");
            }
            catch (Exception e)
            {
                Finish(null, e.Message);
            }
        }

        void Finish(byte[] result, string err)
        {
            data = result;
            failure = err;
            if (cacheKey != null && err == null && result != null)
                lock (bundleCache) bundleCache[cacheKey] = result;
            done = true;
        }

        static Dictionary<string, string> ToDictionary(Hashtable headers)
        {
            if (headers == null) return null;
            var d = new Dictionary<string, string>();
            foreach (DictionaryEntry e in headers) d[e.Key.ToString()] = e.Value?.ToString();
            return d;
        }
    }

    public class WWWForm
    {
        readonly List<string> names = new List<string>();
        readonly List<byte[]> contents = new List<byte[]>();
        readonly List<string> fileNames = new List<string>();
        readonly List<string> mimeTypes = new List<string>();
        readonly string boundary = "----StandInBoundary" + Guid.NewGuid().ToString("N");
        bool multipart;

        public void AddField(string fieldName, string value) => Add(fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, null);
        public void AddField(string fieldName, int value) => AddField(fieldName, value.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            multipart = true;
            Add(fieldName, contents ?? new byte[0], fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream");
        }

        void Add(string name, byte[] content, string fileName, string mimeType)
        {
            names.Add(name);
            contents.Add(content);
            fileNames.Add(fileName);
            mimeTypes.Add(mimeType);
        }

        public Dictionary<string, string> headers => new Dictionary<string, string>
        {
            ["Content-Type"] = multipart ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded"
        };

        public byte[] data
        {
            get
            {
                var output = new MemoryStream();
                void Put(string s) { byte[] b = Encoding.UTF8.GetBytes(s); output.Write(b, 0, b.Length); }
                for (int i = 0; i < names.Count; i++)
                {
                    if (!multipart)
                    {
                        if (i > 0) Put("&");
                        Put(WebUtility.UrlEncode(names[i]) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(contents[i])));
                        continue;
                    }
                    Put("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + names[i] + "\"");
                    if (fileNames[i] != null) Put("; filename=\"" + fileNames[i] + "\"\r\nContent-Type: " + mimeTypes[i]);
                    else Put("\r\nContent-Type: text/plain; charset=utf-8");
                    Put("\r\n\r\n");
                    output.Write(contents[i], 0, contents[i].Length);
                    Put("\r\n");
                }
                if (multipart) Put("--" + boundary + "--\r\n");
                return output.ToArray();
            }
        }
    }

    public class AssetBundle : Object
    {
        public AssetBundle() { }
        internal AssetBundle(string url) { name = Path.GetFileNameWithoutExtension(url.Split('?')[0]); }

        public Object Load(string assetName) => Load(assetName, typeof(Object));
        /// <summary>
        /// Every load gives null and LoadAll gives an empty array, because the downloaded bytes are
        /// never read; Unity returns the assets packed in the bundle.
        /// </summary>
        public Object Load(string assetName, Type type) => null;
        public Object[] LoadAll() => new Object[0];
        public void Unload(bool unloadAllLoadedObjects) { }
    }
}
