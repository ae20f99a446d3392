// Stand-in for the Unity engine's web requests: UnityWebRequest over HttpClient (http, https and
// file URLs), running in the background while the coroutine that yields it waits.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public string text { get; internal set; }

        public void Dispose()
        {
        }
    }

    public class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress, Success, ConnectionError, ProtocolError, DataProcessingError
        }

        private WWWForm _form;

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public int redirectLimit { get; set; } = 32;
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public static UnityWebRequest Post(string uri, WWWForm form) =>
            new UnityWebRequest(uri) { method = "POST", _form = form, downloadHandler = new DownloadHandlerBuffer() };

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(async () =>
            {
                try
                {
                    string body = await Fetch();
                    if (downloadHandler != null)
                    {
                        downloadHandler.text = body;
                    }
                }
                catch (Exception e)
                {
                    result = Result.ConnectionError;
                    error = e.GetBaseException().Message;
                }
                op.isDone = true;
            });
            return op;
        }

        private async Task<string> Fetch()
        {
            var uri = new Uri(url);
            if (uri.IsFile)
            {
                string text = File.ReadAllText(uri.LocalPath);
                result = Result.Success;
                return text;
            }
            using var handler = new HttpClientHandler { AllowAutoRedirect = redirectLimit > 0, MaxAutomaticRedirections = Math.Max(redirectLimit, 1) };
            // Every request here gets a fixed 30-second timeout, whereas Unity's settable timeout
            // defaults to 0, which means no limit.
            using var client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(30) };
            using HttpResponseMessage response = method == "POST"
                ? await client.PostAsync(uri, new FormUrlEncodedContent(_form.fields))
                : await client.GetAsync(uri);
            responseCode = (long) response.StatusCode;
            string content = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
            {
                result = Result.Success;
            }
            else
            {
                result = Result.ProtocolError;
                error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
            }
            return content;
        }

        /// <summary>
        /// Does nothing here, whereas Unity's Dispose releases the native request and, by default,
        /// its download handler.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
