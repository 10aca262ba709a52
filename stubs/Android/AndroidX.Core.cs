// Stand-in for Xamarin.AndroidX.Core's NotificationCompat, which needs the Android workload: the
// builder keeps what the app's notifications carry.
using Android.App;
using Android.Content;
using Android.Widget;

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public class Style
        {
        }

        public class DecoratedCustomViewStyle : Style
        {
        }

        public class Builder
        {
            readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            /// <summary>
            /// This stub ignores the icon here, and the style, colour, colorized flag and big
            /// content view below; NotificationCompat.Builder stores each of them on the
            /// notification it builds.
            /// </summary>
            public Builder SetSmallIcon(int icon) => this;

            public Builder SetStyle(Style style) => this;

            public Builder SetColor(int argb) => this;

            public Builder SetColorized(bool colorize) => this;

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetCustomContentView(RemoteViews contentView)
            {
                notification.ContentView = contentView;
                return this;
            }

            public Builder SetCustomBigContentView(RemoteViews contentView) => this;

            public Notification Build() => notification;
        }
    }
}
