/*
 * Hosts the portal web site in a WebView after checking connectivity in the background. The
 * constructor registers JavaScript callbacks for Firebase topic subscription and builds the start
 * url with client id, app version and the url from a notification, then calls TryLoad. TryLoad
 * shows a spinner and runs the worker, whose DoWork pings the server and stores the outcome in
 * TryLoadResult. RunWorkerCompleted then either loads the page and fetches the list of schemes to
 * open externally, or shows a retry panel. Navigation handlers send links outside the portal to
 * the system, reveal the browser after the first load and sync cookies.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Android.App;
using Android.Webkit;
using Firebase.Messaging;
using Newtonsoft.Json;
using Xam.Plugin.WebView.Abstractions.Delegates;
using Xamarin.Forms;

namespace TelviRa
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Written by DoWork and read by RunWorkerCompleted after the worker finishes.
        /// </summary>
        bool TryLoadResult = false;
        string url = "";
        /// <summary>
        /// Cookie string seen after the previous completed navigation; empty until the first one.
        /// </summary>
        string LastCookie = "";
        public MainPage(string Url = "")
        {
            InitializeComponent();
            worker.DoWork += new DoWorkEventHandler(DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
            Browser.AddLocalCallback("RegisterFireBaseClient", (string data) =>
            {
                try
                {
                    // Strips the "co.il.garriza." prefix, so a package "co.il.garriza.abc" gives
                    // topic "abc".
                    string topic = Android.App.Application.Context.PackageName.Replace("co.il.garriza.", "");
                    // The topic derived from the package name is dropped before subscribing to the
                    // topic the page passes in.
                    FirebaseMessaging.Instance.UnsubscribeFromTopic(topic);
                    FirebaseMessaging.Instance.SubscribeToTopic(data);
                    Browser.InjectJavascriptAsync("UpdateRegisteredAndroid();");
                }
                catch { }
            });
            Browser.AddLocalCallback("UnRegisterFireBaseClient", (string data) =>
            {
                try
                {
                    FirebaseMessaging.Instance.UnsubscribeFromTopic(data);
                }
                catch { }
            });
            // The numeric version code is sent to the server with the client id; field
            // initializers such as urlBase and CarmelID have run before this constructor body, so
            // they are set here.
            string version = Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionCode.ToString();
            // Url is encoded as a query value, so any '&' or '?' in it stays inside the url
            // parameter.
            url = $"{urlBase}/Account/AndroidClient?CarmelID={CarmelID}&version={version}&url={System.Net.WebUtility.UrlEncode(Url)}";
            this.TryLoad();
        }
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (TryLoadResult == true)
            {
                slTryAgain.IsVisible = false;
                // The browser stays hidden here; FormsWebView_OnNavigationCompleted shows it once
                // the page finishes loading.
                Browser.Source = url;
                try
                {
                    // The scheme list is fetched off the UI thread because GetOpenUris blocks;
                    // until it arrives OpenUriList is empty and no scheme is opened externally by
                    // that rule.
                    Task task = new Task(() =>
                    {
                        OpenUriList = GetOpenUris();
                    });
                    task.Start();
                }
                catch
                {
                }
            }
            else
            {
                ShowLoadUnsuccess("");
            }
        }
        private void ShowLoadUnsuccess(string Error = "")
        {
            string lang = "עברית";
            try
            {
                // The language name is given in its own language, so a Hebrew device yields the
                // Hebrew name tested below; if this throws, the Hebrew default stays.
                lang = Java.Util.Locale.Default.GetDisplayLanguage(Java.Util.Locale.Default);
            }
            catch
            {

            }
            if (lang.Contains("he-") || lang.Contains("עברית"))
            {
                lblNoConnection.Text = "אין חיבור לאינטרנט!";
                btnTryAgain.Text = "‹ נסה שנית";
            }
            else
            {
                lblNoConnection.Text = "No internet connection!";
                btnTryAgain.Text = "› Try again";
            }
            slTryAgain.IsVisible = true;
            Browser.IsVisible = false;
            slActivityIndicator.IsVisible = false;
            if (!string.IsNullOrWhiteSpace(Error))
            {
                lblErrorDetails.IsVisible = true;
                lblErrorDetails.Text = Error;
            }
            else
            {
                lblErrorDetails.IsVisible = false;
                lblErrorDetails.Text = "";
            }
        }

        void DoWork(object sender, EventArgs e)
        {
            // Do not access the form object from this method.
            string PingURL = $"{urlBase}/Account/ping";
            TryLoadResult = IsConnected(PingURL);
        }

        private BackgroundWorker worker = new BackgroundWorker();
        string urlBase = Environment.GetEnvironmentVariable("TELVIRA_URL_BASE") ?? "https://torim.garriza.example";
        private int CarmelID = 2777;

        private void TryLoad()
        {
            slActivityIndicator.IsVisible = true;
            ActivityIndicator.IsRunning = true;
            slTryAgain.IsVisible = false;
            Browser.IsVisible = false;
            // RunWorkerAsync throws if the worker is still running a previous check.
            worker.RunWorkerAsync();
        }
        private void OnButtonClicked(object sender, EventArgs e)
        {
            TryLoad();
        }

        private void btnUpdateVersion_Clicked(object sender, EventArgs e)
        {
            // Opens this package's store page through the market scheme.
            Device.OpenUri(new Uri("market://details?id=" + Android.App.Application.Context.PackageName));
        }
        public static bool IsConnected(string CheckUrl)
        {
            bool result = false;
            try
            {
                System.Net.WebRequest http = System.Net.WebRequest.Create(CheckUrl);
                // 40000 milliseconds, so a server that does not answer is given up on after 40
                // seconds.
                http.Timeout = 40000;
                // Any non-success status makes GetResponse throw, so only a successful answer
                // counts as connected; the response is closed at once to release it.
                http.GetResponse().Close();
                result = true;
            }
            catch (Exception)
            {
            }
            return result;
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the back press by stepping back in the web history; false
            // lets the default back action run.
            if (Browser.CanGoBack)
            {
                Browser.GoBack();
                return true;
            }
            return false;
        }

        public System.Collections.Generic.List<string> GetOpenUris()
        {
            System.Collections.Generic.List<string> result = new System.Collections.Generic.List<string>();
            try
            {
                var httpClient = new System.Net.Http.HttpClient();
                UriBuilder builder = new UriBuilder($"{urlBase}/api/NotificationsApi/GetOpenUriList");
                var response = httpClient.GetAsync(builder.Uri).Result;
                if (response.IsSuccessStatusCode)
                {
                    var data = response.Content.ReadAsStringAsync().Result;
                    // For a body of ["tel:"] the list holds "tel:", matching the scheme form built
                    // in FormsWebView_OnNavigationStarted; a body of null deserializes to null,
                    // which is replaced below.
                    result = JsonConvert.DeserializeObject<System.Collections.Generic.List<string>>(data);
                }
            }
            catch
            {
            }
            if (result == null)
            {
                result = new System.Collections.Generic.List<string>();
            }
            return result;
        }
        System.Collections.Generic.List<string> OpenUriList = new System.Collections.Generic.List<string>();
        void FormsWebView_OnNavigationStarted(object sender, DecisionHandlerDelegate e)
        {
            // Any url containing ExitAndUpdate hides the browser, shows the update panel and
            // cancels the navigation.
            if (e.Uri.Contains("ExitAndUpdate"))
            {
                Browser.IsVisible = false;
                slUpdateVersion.IsVisible = true;
                slActivityIndicator.IsVisible = false;
                e.Cancel = true;
                return;
            }
            try
            {
                // The scheme keeps its colon: "tel:123" gives "tel:"; a url without a colon gives
                // an empty string.
                string scheme = e.Uri.Substring(0, e.Uri.IndexOf(':') + 1);
                if (OpenUriList.Contains(scheme))
                {
                    Device.OpenUri(new Uri(e.Uri));
                    e.Cancel = true;
                    return;
                }
            }
            catch
            {
            }
            // Anything whose host is not on the portal domain or a 192.168.1 address opens in the
            // external browser.
            Uri uri = new Uri(e.Uri);
            // The leading dot makes host garriza.example and any of its subdomains match, while
            // "othergarriza.example" becomes ".othergarriza.example" and does not.
            if (!("." + uri.Host).EndsWith(".garriza.example") && !(uri.HostNameType == UriHostNameType.IPv4 && uri.Host.StartsWith("192.168.1.")))
            {
                Device.OpenUri(uri);
                e.Cancel = true;
                return;
            }
        }
        void FormsWebView_OnNavigationCompleted(object sender, string e)
        {
            //Stop loading image
            if (slActivityIndicator.IsVisible && (!slUpdateVersion.IsVisible))
            {
                slActivityIndicator.IsVisible = false;
                ActivityIndicator.IsRunning = false;
                Browser.IsVisible = true;
            }
            try
            {
                Browser.InjectJavascriptAsync("AfterLoad();");
            }
            catch { }
            try
            {
                //Sync token
                string Cookie = CookieManager.Instance.GetCookie(Browser.Source);
                // The first completed navigation only records the cookie; later, a changed cookie
                // for the current source triggers a sync so it is stored.
                if (LastCookie != "")
                {
                    if (Cookie != LastCookie)
                    {
                        CookieSyncManager.Instance.Sync();
                    }
                }
                LastCookie = Cookie;
            }
            catch
            {
            }
        }
        void FormsWebView_OnNavigationError(object sender, int Code, string Error)
        {
        }
    }
}
