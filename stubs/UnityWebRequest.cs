// Stand-in for UnityEngine.Networking of the Unity engine, which can't be had here: UnityWebRequest.Post of a
// WWWForm, sent url-encoded with the framework's HttpClient. The setting WEB_ORIGIN (for example
// http://127.0.0.1:5080), when set, replaces the scheme and host of each URL and keeps its path and query.
using System;
using System.IO;
using System.Net.Http;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient client = new HttpClient();

        readonly string url;
        readonly WWWForm form;

        UnityWebRequest(string url, WWWForm form)
        {
            this.url = url;
            this.form = form;
        }

        public bool chunkedTransfer { get; set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Post(string url, WWWForm form) => new UnityWebRequest(url, form);

        // Sends the request and waits for its answer, so the coroutine that yields this goes on with it.
        public UnityWebRequest SendWebRequest()
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                isNetworkError = true;
                error = "Cannot send to the URL \"" + url + "\"";
                return this;
            }
            string origin = Environment.GetEnvironmentVariable("WEB_ORIGIN");
            if (!string.IsNullOrEmpty(origin))
            {
                Uri local = new Uri(origin);
                uri = new UriBuilder(uri) { Scheme = local.Scheme, Host = local.Host, Port = local.Port }.Uri;
            }
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, uri) { Content = new FormUrlEncodedContent(form.fields) };
            request.Headers.TransferEncodingChunked = chunkedTransfer;
            try
            {
                using HttpResponseMessage response = client.Send(request);
                downloadHandler.text = new StreamReader(response.Content.ReadAsStream()).ReadToEnd();
                if ((int)response.StatusCode >= 400)
                {
                    isHttpError = true;
                    error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                }
            }
            catch (HttpRequestException e)
            {
                isNetworkError = true;
                error = e.Message;
            }
            return this;
        }

        // The engine frees the request's native buffers here; this stand-in holds none, as its HTTP answer is
        // released within SendWebRequest.
        public void Dispose() { }
    }
}
