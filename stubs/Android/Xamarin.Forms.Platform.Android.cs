// Stand-in for Xamarin.Forms.Platform.Android and Xamarin.Essentials' Android Platform.Init, which
// need the Android workload: Forms.Init gives Xamarin.Forms the phone's services, and the activity
// hosts the app and hands it the back button.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        internal Application FormsApplication { get; private set; }

        protected void LoadApplication(Application application)
        {
            FormsApplication = application;
        }

        /// <summary>The page handles back first; the activity finishes when the page doesn't.</summary>
        public override void OnBackPressed()
        {
            if (!FormsApplication.MainPage.SendBackButtonPressed())
            {
                base.OnBackPressed();
            }
        }
    }
}

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Activity activity, Bundle bundle)
        {
            Device.PlatformServices = new PlatformServices();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
        }

        class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources() => new ResourceDictionary();
        }

        class PlatformServices : IPlatformServices
        {
            /// <summary>The phone's main thread, which starts the activity.</summary>
            readonly SynchronizationContext mainThread = SynchronizationContext.Current;

            public void BeginInvokeOnMainThread(Action action) => mainThread.Post(_ => action(), null);

            /// <summary>
            /// This stub only prints the address, whereas on Android Xamarin.Forms starts an
            /// activity that views the URI outside the app.
            /// </summary>
            public void OpenUriAction(Uri uri) => Console.WriteLine($"opened outside the app: {uri.OriginalString}");

            /// <summary>
            /// Xamarin.Forms on Android returns "Android" here. This stub throws
            /// NotSupportedException instead, as do the members below, which the real services
            /// implement.
            /// </summary>
            public string RuntimePlatform => throw new NotSupportedException();

            public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

            public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;

            public bool IsInvokeRequired => throw new NotSupportedException();
            public Ticker CreateTicker() => throw new NotSupportedException();
            public string GetHash(string input) => throw new NotSupportedException();
            public string GetMD5Hash(string input) => throw new NotSupportedException();
            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => throw new NotSupportedException();
            public Color GetNamedColor(string name) => throw new NotSupportedException();
            public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => throw new NotSupportedException();
            public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
            public void StartTimer(TimeSpan interval, Func<bool> callback) => throw new NotSupportedException();
            public void QuitApplication() => throw new NotSupportedException();
            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => throw new NotSupportedException();
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        /// <summary>Essentials' phone services are not used by the app: nothing to set up.</summary>
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }
}
