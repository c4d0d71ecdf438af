// Stand-in of the Android host: Android.Webkit. The WebView really requests its pages over HTTP, follows
// redirects itself and reports every address to its WebViewClient on the UI thread; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Webkit
{
    /// <summary>
    /// Only the connection error exists in this stub. Any exception from a request that StopLoading
    /// did not cancel is reported as Connect, while Android's WebViewClient has separate codes for
    /// failures such as host lookup or timeout.
    /// </summary>
    public enum ClientError { Connect = -6 }

    public class WebSettings : Java.Lang.Object
    {
        /// <summary>
        /// These settings are only stored here, whereas Android's WebView applies them to the page
        /// it runs.
        /// </summary>
        public bool JavaScriptEnabled { get; set; }
        public bool DomStorageEnabled { get; set; }
        public string UserAgentString { get; set; } = "Mozilla/5.0 (Linux; Android 9) AppleWebKit/537.36 (KHTML, like Gecko) Mobile Safari/537.36";
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
        public virtual void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl) { }
    }

    public class WebView : View
    {
        private WebViewClient client = new WebViewClient();
        private CancellationTokenSource loading;
        private readonly System.Net.CookieContainer cookies = new System.Net.CookieContainer();
        private readonly List<string> history = new List<string>();

        public WebView(Context context) : base(context) { }

        public WebSettings Settings { get; } = new WebSettings();
        /// <summary>The address of the page shown (or being loaded).</summary>
        public string Url { get; private set; }
        public void SetWebViewClient(WebViewClient client) { this.client = client ?? new WebViewClient(); }

        public void LoadUrl(string url) => Load(url, null);
        /// <summary>POSTs postData (form-encoded) to url.</summary>
        public void PostUrl(string url, byte[] postData) => Load(url, postData);
        public void StopLoading() { loading?.Cancel(); loading = null; }
        public bool CanGoBack() => history.Count > 1;
        /// <summary>
        /// Android's WebView shows the previous history entry. This stub instead removes the
        /// current and previous entries and requests the previous address again with GET, and that
        /// address rejoins history only if the load finishes.
        /// </summary>
        public void GoBack() { if (CanGoBack()) { history.RemoveAt(history.Count - 1); var u = history.Last(); history.RemoveAt(history.Count - 1); LoadUrl(u); } }

        private void Load(string url, byte[] postData)
        {
            StopLoading();
            var cts = loading = new CancellationTokenSource();
            Url = url;
            Task.Run(() => LoadAsync(url, postData, cts.Token));
        }

        private void OnUi(CancellationToken token, Action action) => AndroidHost.Post(() => { if (!token.IsCancellationRequested) action(); });

        private async Task LoadAsync(string url, byte[] postData, CancellationToken token)
        {
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = cookies }) { Timeout = TimeSpan.FromSeconds(60) };
            http.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", Settings.UserAgentString);
            var current = url;
            OnUi(token, () => client.OnPageStarted(this, current, null));
            for (int hop = 0; hop < 20; hop++)
            {
                if (!current.StartsWith("http://") && !current.StartsWith("https://")) return;
                HttpResponseMessage response;
                try
                {
                    var request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, current);
                    if (postData != null) request.Content = new ByteArrayContent(postData) { Headers = { { "Content-Type", "application/x-www-form-urlencoded" } } };
                    response = await http.SendAsync(request, token);
                }
                catch (Exception e) when (!token.IsCancellationRequested)
                {
                    var failed = current;
                    OnUi(token, () => { client.OnReceivedError(this, ClientError.Connect, e.Message, failed); client.OnPageFinished(this, failed); });
                    return;
                }
                catch { return; }
                int code = (int)response.StatusCode;
                if (code >= 300 && code < 400 && response.Headers.Location != null)
                {
                    var next = new Uri(new Uri(current), response.Headers.Location).ToString();
                    if (code != 307 && code != 308) postData = null;
                    var gate = new TaskCompletionSource<bool>();
                    OnUi(token, () =>
                    {
                        bool overridden = client.ShouldOverrideUrlLoading(this, next);
                        if (!overridden) { Url = next; client.OnPageStarted(this, next, null); }
                        gate.TrySetResult(overridden);
                    });
                    using (token.Register(() => gate.TrySetCanceled())) if (await gate.Task) return;
                    current = next;
                    continue;
                }
                var final = current;
                OnUi(token, () =>
                {
                    Url = final;
                    history.Add(final);
                    client.OnPageFinished(this, final);
                });
                return;
            }
        }
    }
}
