// Stand-in for Unity's UnityEngine.WWW and WWWForm (engine stand-in): a real HTTP client on System.Net.Http; hosts are mapped through StandInSettings.HostMap and only this machine is contacted.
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
    public sealed class WWW : IDisposable, IStandInWait
    {
        /// <summary>
        /// Automatic redirects are off so that Send follows each Location itself, for up to five
        /// hops, and passes every new host through MapToThisMachine. Unity's WWW would follow a
        /// redirect to any host.
        /// </summary>
        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { UseProxy = false, AllowAutoRedirect = false, UseCookies = false })
        { Timeout = TimeSpan.FromSeconds(60) };

        readonly string m_Url;
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        volatile bool m_IsDone;
        string m_Error;
        byte[] m_Bytes = new byte[0];
        string m_Text;
        Dictionary<string, string> m_ResponseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Texture2D m_Texture;
        AssetBundle m_AssetBundle;

        public WWW(string url) : this(url, null, (Hashtable)null) { }
        public WWW(string url, byte[] postData) : this(url, postData, (Hashtable)null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData, Hashtable headers)
        {
            m_Url = url;
            var sendHeaders = new List<KeyValuePair<string, string>>();
            if (headers != null)
                foreach (DictionaryEntry h in headers)
                    if (h.Key != null) sendHeaders.Add(new KeyValuePair<string, string>(h.Key.ToString(), h.Value == null ? "" : h.Value.ToString()));
            Start(postData, sendHeaders);
        }

        public string url { get { return m_Url; } }
        public bool isDone { get { return m_IsDone; } }
        public string error { get { return m_IsDone ? m_Error : null; } }
        /// <summary>
        /// Jumps from 0 to 1 when the request finishes, whereas Unity's WWW reports fractional
        /// progress while data arrives, so a bar driven by this stays at zero until completion.
        /// </summary>
        public float progress { get { return m_IsDone ? 1f : 0f; } }
        public float uploadProgress { get { return m_IsDone ? 1f : 0f; } }
        /// <summary>
        /// Stays 0 until the whole body has arrived, unlike Unity, where it grows during the
        /// download.
        /// </summary>
        public int bytesDownloaded { get { return m_IsDone ? m_Bytes.Length : 0; } }
        public byte[] bytes { get { return m_IsDone ? m_Bytes : new byte[0]; } }
        public Dictionary<string, string> responseHeaders { get { return m_IsDone ? m_ResponseHeaders : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); } }
        public string text
        {
            get
            {
                if (!m_IsDone) return "";
                if (m_Text == null)
                {
                    int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                    m_Text = Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
                }
                return m_Text;
            }
        }
        // Images are not decoded: a blank texture stands in.
        public Texture2D texture
        {
            get
            {
                if (m_Texture == null) m_Texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
                return m_Texture;
            }
        }
        /// <summary>
        /// Empty body: tex is left unchanged, whereas Unity decodes the downloaded PNG or JPG into
        /// it.
        /// </summary>
        public void LoadImageIntoTexture(Texture2D tex) { }
        // Bundles are not read: a finished download gives an empty bundle.
        public AssetBundle assetBundle
        {
            get
            {
                if (!m_IsDone || m_Error != null) return null;
                if (m_AssetBundle == null) m_AssetBundle = new AssetBundle();
                return m_AssetBundle;
            }
        }

        bool IStandInWait.keepWaiting { get { return !m_IsDone; } }

        public void Dispose() { m_Cancel.Cancel(); }

        public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
        /// <summary>
        /// The Encoding argument is ignored, because WebUtility.UrlEncode always encodes as UTF-8.
        /// </summary>
        public static string EscapeURL(string s, Encoding e) { return s == null ? null : WebUtility.UrlEncode(s); }
        public static string UnEscapeURL(string s) { return UnEscapeURL(s, Encoding.UTF8); }
        public static string UnEscapeURL(string s, Encoding e) { return s == null ? null : WebUtility.UrlDecode(s); }

        void Finish(string err)
        {
            m_Error = err;
            m_IsDone = true;
        }

        void Start(byte[] postData, List<KeyValuePair<string, string>> headers)
        {
            Uri uri;
            if (string.IsNullOrEmpty(m_Url) || !Uri.TryCreate(m_Url, UriKind.Absolute, out uri)) { Finish("Malformed URL"); return; }
            if (uri.IsFile)
            {
                try { m_Bytes = File.ReadAllBytes(uri.LocalPath); Finish(null); }
                catch (Exception e) { Finish("Couldn't open file " + uri.LocalPath + ": " + e.Message); }
                return;
            }
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) { Finish("Unsupported protocol: " + uri.Scheme); return; }
            string blocked;
            Uri target = MapToThisMachine(uri, out blocked);
            if (target == null) { Finish(blocked); return; }
            Task.Run(() => Send(target, postData, headers));
        }

        async Task Send(Uri target, byte[] postData, List<KeyValuePair<string, string>> headers)
        {
            try
            {
                for (int hop = 0; ; hop++)
                {
                    using (var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, target))
                    {
                        if (postData != null)
                        {
                            request.Content = new ByteArrayContent(postData);
                            request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                        }
                        foreach (var h in headers)
                        {
                            if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                            {
                                if (request.Content != null) { request.Content.Headers.Remove("Content-Type"); request.Content.Headers.TryAddWithoutValidation("Content-Type", h.Value); }
                            }
                            else if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value) && request.Content != null)
                                request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        using (HttpResponseMessage response = await s_Client.SendAsync(request, m_Cancel.Token).ConfigureAwait(false))
                        {
                            int code = (int)response.StatusCode;
                            if (code >= 300 && code < 400 && response.Headers.Location != null && hop < 5)
                            {
                                Uri next = response.Headers.Location.IsAbsoluteUri ? response.Headers.Location : new Uri(target, response.Headers.Location);
                                string blocked = null;
                                target = next.IsLoopback ? next : MapToThisMachine(next, out blocked);
                                if (target == null) { Finish(blocked); return; }
                                if (code == 303) postData = null;
                                continue;
                            }
                            var received = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                            received["STATUS"] = "HTTP/" + response.Version + " " + code + " " + response.ReasonPhrase;
                            foreach (var h in response.Headers) received[h.Key] = string.Join(", ", h.Value);
                            foreach (var h in response.Content.Headers) received[h.Key] = string.Join(", ", h.Value);
                            m_Bytes = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                            m_ResponseHeaders = received;
                            if (code >= 200 && code < 300) Finish(null);
                            else Finish(code + " " + (string.IsNullOrEmpty(response.ReasonPhrase) ? response.StatusCode.ToString() : response.ReasonPhrase));
                            return;
                        }
                    }
                }
            }
            catch (OperationCanceledException) { Finish(m_Cancel.IsCancellationRequested ? "Request aborted" : "Request timeout"); }
            catch (HttpRequestException e) { Finish("Cannot connect to destination host: " + (e.InnerException != null ? e.InnerException.Message : e.Message)); }
            catch (Exception e) { Finish(e.Message); }
        }

        // Mapped hosts go to their address on this machine over http; loopback hosts are used as written; no other host is contacted.
        static Uri MapToThisMachine(Uri uri, out string blocked)
        {
            blocked = null;
            string mapped;
            if (StandInSettings.HostMap != null && StandInSettings.HostMap.TryGetValue(uri.Host, out mapped) && !string.IsNullOrEmpty(mapped))
            {
                Uri target;
                if (Uri.TryCreate("http://" + mapped.Trim().TrimEnd('/') + uri.PathAndQuery, UriKind.Absolute, out target) && IsThisMachine(target.Host))
                    return target;
                blocked = "Could not resolve host: " + uri.Host + " (mapped to " + mapped + ", which is not this machine)";
                return null;
            }
            if (IsThisMachine(uri.Host)) return uri;
            blocked = "Could not resolve host: " + uri.Host;
            return null;
        }

        static bool IsThisMachine(string host)
        {
            if (string.Equals(host, "localhost", StringComparison.OrdinalIgnoreCase)) return true;
            IPAddress address;
            return IPAddress.TryParse(host.Trim('[', ']'), out address) && IPAddress.IsLoopback(address);
        }
    }

    public sealed class WWWForm
    {
        readonly List<string> m_Names = new List<string>();
        readonly List<byte[]> m_Values = new List<byte[]>();
        readonly List<string> m_FileNames = new List<string>();
        readonly List<string> m_Types = new List<string>();
        bool m_Multipart;
        readonly string m_Boundary = "----StandInBoundary" + Guid.NewGuid().ToString("N");

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
        public void AddField(string fieldName, string value, Encoding e)
        {
            m_Names.Add(fieldName); m_Values.Add(e.GetBytes(value ?? "")); m_FileNames.Add(null); m_Types.Add("text/plain; charset=\"" + e.WebName + "\"");
        }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, null, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
        {
            m_Multipart = true;
            m_Names.Add(fieldName); m_Values.Add(contents ?? new byte[0]); m_FileNames.Add(fileName ?? fieldName + ".dat"); m_Types.Add(mimeType ?? "application/octet-stream");
        }

        public Hashtable headers
        {
            get
            {
                var h = new Hashtable();
                h["Content-Type"] = m_Multipart ? "multipart/form-data; boundary=" + m_Boundary : "application/x-www-form-urlencoded";
                return h;
            }
        }

        public byte[] data
        {
            get
            {
                var stream = new MemoryStream();
                if (!m_Multipart)
                {
                    for (int i = 0; i < m_Names.Count; i++)
                    {
                        string pair = (i > 0 ? "&" : "") + WWW.EscapeURL(m_Names[i]) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(m_Values[i]));
                        byte[] b = Encoding.ASCII.GetBytes(pair);
                        stream.Write(b, 0, b.Length);
                    }
                    return stream.ToArray();
                }
                for (int i = 0; i < m_Names.Count; i++)
                {
                    string head = "--" + m_Boundary + "\r\nContent-Type: " + m_Types[i] + "\r\nContent-Disposition: form-data; name=\"" + m_Names[i] + "\""
                        + (m_FileNames[i] != null ? "; filename=\"" + m_FileNames[i] + "\"" : "") + "\r\n\r\n";
                    byte[] hb = Encoding.UTF8.GetBytes(head);
                    stream.Write(hb, 0, hb.Length);
                    stream.Write(m_Values[i], 0, m_Values[i].Length);
                    stream.Write(new byte[] { 13, 10 }, 0, 2);
                }
                byte[] end = Encoding.ASCII.GetBytes("--" + m_Boundary + "--\r\n");
                stream.Write(end, 0, end.Length);
                return stream.ToArray();
            }
        }
    }
}
