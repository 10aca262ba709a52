// Stand-in for Xam.Plugin.WebView.Abstractions, a web view plug-in for Xamarin.Forms whose Android
// part needs the Android workload. It loads pages with HttpClient and the phone's CookieManager,
// keeps their titles and history, and has no script engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.Webkit;
using Xam.Plugin.WebView.Abstractions.Delegates;
using Xamarin.Forms;

namespace Xam.Plugin.WebView.Abstractions.Delegates
{
    public class DecisionHandlerDelegate
    {
        public string Uri { get; set; }
        public bool Cancel { get; set; }
    }

    public delegate void NavigationErrorDelegate(object sender, int code, string message);
}

namespace Xam.Plugin.WebView.Abstractions
{
    public class FormsWebView : View
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false });
        readonly Dictionary<string, Action<string>> localCallbacks = new Dictionary<string, Action<string>>();
        readonly List<string> history = new List<string>();
        int current = -1;
        string source;

        public event EventHandler<DecisionHandlerDelegate> OnNavigationStarted;
        public event EventHandler<string> OnNavigationCompleted;
        public event NavigationErrorDelegate OnNavigationError;

        /// <summary>The address of the page shown; setting it navigates there.</summary>
        public string Source
        {
            get => source;
            set => Navigate(value);
        }

        /// <summary>The shown page's title.</summary>
        internal string Title { get; private set; }

        public bool CanGoBack => current > 0;

        public void GoBack()
        {
            if (Load(history[current - 1]))
            {
                current--;
                OnNavigationCompleted?.Invoke(this, source);
            }
        }

        public void AddLocalCallback(string name, Action<string> action) => localCallbacks[name] = action;

        /// <summary>The page's script calls the callback that the app added under this name.</summary>
        internal void CallLocalCallback(string name, string data) => localCallbacks[name](data);

        public Task<string> InjectJavascriptAsync(string js)
        {
            Console.WriteLine($"script: {js}");
            return Task.FromResult<string>(null);
        }

        /// <summary>Setting Source or following a link: the app may cancel, else the page loads and joins the history.</summary>
        internal void Navigate(string address)
        {
            var decision = new DecisionHandlerDelegate { Uri = address };
            OnNavigationStarted?.Invoke(this, decision);
            if (decision.Cancel || !Load(address))
            {
                return;
            }
            history.RemoveRange(current + 1, history.Count - current - 1);
            history.Add(address);
            current++;
            OnNavigationCompleted?.Invoke(this, address);
        }

        bool Load(string address)
        {
            try
            {
                var request = new HttpRequestMessage(HttpMethod.Get, address);
                request.Headers.TryAddWithoutValidation("Cookie", CookieManager.Instance.GetCookie(address));
                var response = client.Send(request).EnsureSuccessStatusCode();
                foreach (string cookie in response.Headers.TryGetValues("Set-Cookie", out var cookies) ? cookies : Enumerable.Empty<string>())
                {
                    CookieManager.Instance.SetCookie(address, cookie);
                }
                string page = response.Content.ReadAsStringAsync().Result;
                Title = WebUtility.HtmlDecode(Regex.Match(page, "<title>(.*?)</title>", RegexOptions.Singleline).Groups[1].Value);
                source = address;
                return true;
            }
            catch (Exception e)
            {
                OnNavigationError?.Invoke(this, (int)((e as HttpRequestException)?.StatusCode ?? 0), e.Message);
                return false;
            }
        }
    }
}
