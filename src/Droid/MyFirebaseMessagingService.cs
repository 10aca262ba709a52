/*
 * Turns incoming Firebase data messages into local notifications. The service reads title, body
 * and url from the message data, each falling back to empty when its key is absent, and passes
 * them to Notifications.SendNotification. That method builds a notification with custom layouts.
 * Tapping it reopens MainActivity with the url as an extra, which MainActivity hands on to the
 * page.
 */
using System;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using AndroidX.Core.App;
using Firebase.Messaging;
using Xamarin.Forms;

namespace TelviRa.Droid
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage message)
        {
            base.OnMessageReceived(message);

            string Title = "";
            string Body = "";
            string Url = "";
            try
            {
                // A missing key throws from the indexer and is caught, so each field defaults to
                // empty on its own and a message with only a title still shows.
                Title = message.Data["title"];
            }
            catch
            {
                Title = "";
            }
            try
            {
                Body = message.Data["body"];
            }
            catch
            {
                Body = "";
            }
            try
            {
                Url = message.Data["url"];
            }
            catch
            {
                Url = "";
            }
            try
            {
                Notifications.SendNotification(Title, Body, Url, this);
            }
            catch
            {
            }
        }
    }

    public static class Notifications
    {
        public static void SendNotification(string Title, string Body, string Url, Context Context)
        {
            string channelId = "com.companyname.App12";
            NotificationCompat.Builder Builder = new NotificationCompat.Builder(Context, channelId);
            NotificationManager notificationManager = (NotificationManager)Context.GetSystemService(Context.NotificationService);
            Android.Widget.RemoteViews contentView = new Android.Widget.RemoteViews(Context.PackageName, Resource.Layout.CustomNotification2);
            Android.Widget.RemoteViews SmallContentView = new Android.Widget.RemoteViews(Context.PackageName, Resource.Layout.CustomNotification);
            contentView.SetTextViewText(Resource.Id.textView_title, Title);
            contentView.SetTextViewText(Resource.Id.webView, Body);
            SmallContentView.SetTextViewText(Resource.Id.textView_title, Title);
            SmallContentView.SetTextViewText(Resource.Id.webView, Body);
            Random random = new Random();
            // Next(8999) returns 0 to 8998, so ids run from 1000 to 9998; the same id is the
            // PendingIntent request code, so each notification keeps its own intent and url extra
            // instead of reusing an earlier one with the same target.
            int NotificationId = random.Next(8999) + 1000;
            var resultIntent = new Intent(Context, typeof(MainActivity));
            try
            {
                if (!string.IsNullOrEmpty(Url))
                {
                    resultIntent.PutExtra("Url", Url.Trim());
                }
            }
            catch
            {
            }
            PendingIntent resultPendingIntent = PendingIntent.GetActivity(Context, NotificationId, resultIntent, PendingIntentFlags.Immutable);
            Builder.SetContentIntent(resultPendingIntent);
            // The collapsed view uses the CustomNotification2 layout and the expanded view the
            // CustomNotification one; auto-cancel removes the notification once it is tapped.
            Builder.SetSmallIcon(Resource.Drawable.ic_notification).SetStyle(new AndroidX.Core.App.NotificationCompat.DecoratedCustomViewStyle()).SetColor(Context.Resources.GetColor(Resource.Color.splash_background)).SetColorized(true).SetAutoCancel(true).SetCustomContentView(contentView).SetCustomBigContentView(SmallContentView);
            // From API 26 a notification needs a channel; creating the same channel id again on
            // each call leaves an existing channel's importance as the user set it.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                string name = "Check";
                NotificationImportance importance = NotificationImportance.Default;
                NotificationChannel notificationChannel = new NotificationChannel(channelId, name, importance)
                {
                    LockscreenVisibility = NotificationVisibility.Public
                };
                notificationManager.CreateNotificationChannel(notificationChannel);
            }
            notificationManager.Notify(NotificationId, Builder.Build());
        }
    }
}
