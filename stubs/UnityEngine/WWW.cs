// Stand-in for UnityEngine.WWW and WWWForm: real HTTP GET/POST through HttpClient and file://
// reads, done in the background; a coroutine that yields the WWW resumes once isDone is true.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> m_fields = new List<KeyValuePair<string, string>>();
        internal readonly List<KeyValuePair<string, byte[]>> m_files = new List<KeyValuePair<string, byte[]>>();

        public void AddField(string fieldName, string value) { m_fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
        public void AddBinaryData(string fieldName, byte[] contents) { m_files.Add(new KeyValuePair<string, byte[]>(fieldName, contents)); }

        /// <summary>Url-encoded without binary fields, multipart/form-data with them.</summary>
        internal HttpContent ToContent()
        {
            if (m_files.Count == 0)
            {
                return new FormUrlEncodedContent(m_fields);
            }
            MultipartFormDataContent content = new MultipartFormDataContent();
            foreach (KeyValuePair<string, string> f in m_fields)
            {
                content.Add(new StringContent(f.Value), f.Key);
            }
            foreach (KeyValuePair<string, byte[]> f in m_files)
            {
                content.Add(new ByteArrayContent(f.Value), f.Key, f.Key + ".dat");
            }
            return content;
        }
    }

    public class WWW : IDisposable
    {
        static readonly HttpClient s_client = new HttpClient();
        readonly Task m_task;
        volatile bool m_done;
        byte[] m_bytes = new byte[0];
        string m_error;

        public WWW(string url) : this(url, (HttpContent)null, null) { }
        public WWW(string url, WWWForm form) : this(url, form.ToContent(), null) { }
        public WWW(string url, byte[] postData) : this(url, new ByteArrayContent(postData), null) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers) : this(url, new ByteArrayContent(postData), headers) { }

        WWW(string url, HttpContent body, Dictionary<string, string> headers)
        {
            this.url = url;
            Uri uri = new Uri(url);
            m_task = Task.Run(async () =>
            {
                try
                {
                    if (uri.IsFile)
                    {
                        m_bytes = File.ReadAllBytes(uri.LocalPath);
                        return;
                    }
                    HttpRequestMessage req = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, uri);
                    req.Content = body;
                    if (headers != null)
                    {
                        foreach (KeyValuePair<string, string> h in headers)
                        {
                            if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && body != null)
                            {
                                body.Headers.Remove(h.Key);
                                body.Headers.TryAddWithoutValidation(h.Key, h.Value);
                            }
                        }
                    }
                    using (HttpResponseMessage resp = await s_client.SendAsync(req))
                    {
                        m_bytes = await resp.Content.ReadAsByteArrayAsync();
                        if (!resp.IsSuccessStatusCode)
                        {
                            m_error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
                        }
                    }
                }
                catch (Exception e)
                {
                    m_error = e.GetBaseException().Message;
                }
                finally
                {
                    m_done = true;
                }
            });
        }

        public string url { get; private set; }
        public bool isDone { get { return m_done; } }
        public string error { get { return m_done ? m_error : null; } }
        public byte[] bytes { get { return m_done ? m_bytes : new byte[0]; } }
        public string text { get { return Encoding.UTF8.GetString(bytes); } }
        /// <summary>
        /// Empty, so a request still running is neither cancelled nor freed, unlike Unity, which
        /// aborts a download in progress on Dispose.
        /// </summary>
        public void Dispose() { }
    }
}
