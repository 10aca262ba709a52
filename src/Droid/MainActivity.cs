/*
 * Launches the app, passing an optional Url extra from the starting intent into the shared Forms
 * App, and on each start asks for notification permission where the platform requires it.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Widget;
using Android.OS;
using Android.Webkit;
using AndroidX.Core.App;
using Xamarin.Forms.Platform.Android;

namespace TelviRa.Droid
{
    /// <summary>
    /// Rotation and screen-size changes don't recreate the activity, so the loaded web page is
    /// kept.
    /// </summary>
    [Activity(MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            string Url = "";
            try
            {
                Bundle extras = Intent.Extras;
                if (extras != null)
                {
                    // The extra is set when the user taps a notification; on a plain launch the
                    // extras are null and Url stays empty.
                    Url = extras.GetString("Url");
                }
            }
            catch
            {
            }
            LoadApplication(new App(Url));
        }
        protected override void OnStart()
        {
            base.OnStart();
            string[] permissions = {
                Manifest.Permission.PostNotifications
            };


            // Only API 33 and later require asking for this permission at runtime; the request
            // repeats on each start until it is granted.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu)
            {
                //Ask for notification permissions
                if (CheckSelfPermission(Manifest.Permission.PostNotifications) != Permission.Granted)
                {
                    RequestPermissions(permissions, 0);
                    return;
                }
            }
            else
            {
                return;
            }
        }
    }
}
