// Stand-in for Mono.Android, the Android phone's API, which needs the Android workload that this
// machine lacks. It plays an API 34 phone with the app installed: only the members the app calls,
// plus the internal ones stubs/Device uses to play the phone's user.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>Library resource ids would be moved here; the app's own are final already.</summary>
        public static void UpdateIdValues()
        {
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes
    {
        O = 26,
        Tiramisu = 33,
        UpsideDownCake = 34
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
        }
    }

    public class Bundle
    {
        internal readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public string GetString(string key) => Values.GetValueOrDefault(key);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public class PackageInfo
    {
        public int VersionCode { get; internal set; }
    }

    public class PackageManager
    {
        public PackageInfo GetPackageInfo(string packageName, int flags) => new PackageInfo { VersionCode = Installed.VersionCode };
    }
}

namespace Android.Content.Res
{
    public class Resources
    {
        /// <summary>The colour that Resources/values/colors.xml sets for the resource, as ARGB.</summary>
        public int GetColor(int id)
        {
            string name = Installed.ResourceName("Color", id);
            string value = Installed.Resource("values/colors.xml").Root.Elements("color").Single(c => (string)c.Attribute("name") == name).Value.Trim().TrimStart('#');
            return (int)uint.Parse(value.Length == 6 ? "FF" + value : value, NumberStyles.HexNumber);
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        public const string NotificationService = "notification";
        static readonly HashSet<string> granted = new HashSet<string>();

        public string PackageName => Installed.Package;
        public PackageManager PackageManager { get; } = new PackageManager();
        public Resources Resources { get; } = new Resources();

        public object GetSystemService(string name) => name == NotificationService ? NotificationManager.Instance : null;

        public Permission CheckSelfPermission(string permission) => granted.Contains(permission) ? Permission.Granted : Permission.Denied;

        /// <summary>The phone's user allows every permission that is asked for.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            foreach (string permission in permissions)
            {
                Console.WriteLine($"permission asked: {permission}");
                granted.Add(permission);
            }
        }

        /// <summary>Creates the intent's activity, puts it on top of the task, and runs OnCreate(null) then OnStart().</summary>
        public void StartActivity(Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(intent.Component);
            activity.Intent = intent;
            Activity.Running.Add(activity);
            activity.OnCreate(null);
            activity.OnStart();
        }
    }

    public class Intent
    {
        internal readonly Type Component;

        public Intent(Context context, Type type)
        {
            Component = type;
        }

        /// <summary>Null while nothing was put, as on Android.</summary>
        public Bundle Extras { get; private set; }

        public Intent PutExtra(string name, string value)
        {
            (Extras ??= new Bundle()).Values[name] = value;
            return this;
        }
    }

    /// <summary>What the app's package holds: its manifest, assembly and resources.</summary>
    static class Installed
    {
        internal static Assembly App;
        internal static readonly XNamespace Android = "http://schemas.android.com/apk/res/android";
        static readonly XElement Manifest = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml")).Root;
        internal static string Package => (string)Manifest.Attribute("package");
        internal static int VersionCode => (int)Manifest.Attribute(Android + "versionCode");

        internal static XDocument Resource(string path) => XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", path));

        /// <summary>The name that the app's Resource class gives the id among the resources of that type.</summary>
        internal static string ResourceName(string type, int id) =>
            App.GetTypes().Single(t => t.Name == "Resource" && t.DeclaringType == null).GetNestedType(type)
                .GetFields().Single(f => f.IsLiteral && (int)f.GetRawConstantValue() == id).Name;
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();

        /// <summary>Installs the app: its package name and version come from the AndroidManifest.xml beside it.</summary>
        internal static void Install(Assembly app)
        {
            Installed.App = app;
        }

        /// <summary>The class that the intent filter with this action names.</summary>
        internal static Type Receiver(string action) =>
            Installed.App.GetTypes().Single(t => t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action)));

        internal static Type Launcher => Installed.App.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
    }

    public class Activity : Context
    {
        /// <summary>The phone's task: the activities started and not finished, the newest last.</summary>
        internal static readonly List<Activity> Running = new List<Activity>();

        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }

        protected internal virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected internal virtual void OnStart()
        {
        }

        public virtual void OnBackPressed() => Finish();

        public void Finish()
        {
            IsFinishing = true;
            Running.Remove(this);
        }
    }

    public class Service : Context
    {
    }

    public enum NotificationImportance
    {
        Default = 3
    }

    public enum NotificationVisibility
    {
        Public = 1
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x4000000
    }

    public class NotificationChannel
    {
        internal readonly string Id;

        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public NotificationVisibility LockscreenVisibility { get; set; }
    }

    public class Notification
    {
        internal string ChannelId;
        internal PendingIntent ContentIntent;
        internal bool AutoCancel;
        internal Android.Widget.RemoteViews ContentView;

        /// <summary>The texts that its content view shows: the title, then the body.</summary>
        internal string Text => string.Join(" | ", ContentView.Texts);
    }

    public class PendingIntent
    {
        readonly Context context;
        readonly Intent intent;

        PendingIntent(Context context, Intent intent)
        {
            this.context = context;
            this.intent = intent;
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent);

        public void Send() => context.StartActivity(intent);
    }

    public class NotificationManager
    {
        internal static readonly NotificationManager Instance = new NotificationManager();
        readonly HashSet<string> channels = new HashSet<string>();

        /// <summary>The posted notifications by id, oldest first.</summary>
        internal readonly List<KeyValuePair<int, Notification>> Posted = new List<KeyValuePair<int, Notification>>();

        public void CreateNotificationChannel(NotificationChannel channel) => channels.Add(channel.Id);

        /// <summary>From API 26 a notification whose channel doesn't exist is not posted.</summary>
        public void Notify(int id, Notification notification)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O && !channels.Contains(notification.ChannelId))
            {
                return;
            }
            Cancel(id);
            Posted.Add(new KeyValuePair<int, Notification>(id, notification));
            Console.WriteLine($"notification {id}: {notification.Text}");
        }

        public void Cancel(int id) => Posted.RemoveAll(p => p.Key == id);
    }
}

namespace Android.Widget
{
    public class RemoteViews
    {
        readonly List<string> views;
        readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        /// <summary>Inflates the layout: the views that carry an id, in the layout's order.</summary>
        public RemoteViews(string packageName, int layoutId)
        {
            views = Installed.Resource($"layout/{Installed.ResourceName("Layout", layoutId)}.xml").Descendants()
                .Select(v => ((string)v.Attribute(Installed.Android + "id"))?.Replace("@+id/", "")).Where(id => id != null).ToList();
        }

        public void SetTextViewText(int viewId, string text)
        {
            texts[Installed.ResourceName("Id", viewId)] = text;
        }

        internal IEnumerable<string> Texts => views.Select(v => texts.GetValueOrDefault(v, ""));
    }
}

namespace Android.Webkit
{
    /// <summary>The cookies that the web view's requests get and send.</summary>
    public class CookieManager
    {
        public static CookieManager Instance { get; } = new CookieManager();
        readonly CookieContainer cookies = new CookieContainer();

        public string GetCookie(string url) => cookies.GetCookieHeader(new Uri(url));

        public void SetCookie(string url, string value) => cookies.SetCookies(new Uri(url), value);
    }

    public class CookieSyncManager
    {
        public static CookieSyncManager Instance { get; } = new CookieSyncManager();

        public void Sync() => Console.WriteLine("cookies synced");
    }
}

namespace Java.Util
{
    /// <summary>The phone's language is the process's UI culture (LANG).</summary>
    public class Locale
    {
        readonly CultureInfo culture;

        Locale(CultureInfo culture)
        {
            this.culture = culture;
        }

        public static Locale Default => new Locale(CultureInfo.CurrentUICulture);

        /// <summary>The language's name in its own language, the only one the app asks for ("עברית", "English").</summary>
        public string GetDisplayLanguage(Locale inLocale) => CultureInfo.GetCultureInfo(culture.TwoLetterISOLanguageName).NativeName;
    }
}
