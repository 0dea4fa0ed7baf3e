// Stand-in of AndroidX.Core (Xamarin.AndroidX.Core): NotificationCompat.Builder and NotificationManagerCompat, over the
// Android.App notification stand-in.
using Android.App;
using Android.Content;
using Android.Graphics;

namespace AndroidX.Core.App
{
    public static class NotificationCompat
    {
        public abstract class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            internal string Text { get; private set; }

            public BigTextStyle BigText(string text)
            {
                Text = text;
                return this;
            }
        }

        public class Builder : Java.Lang.Object
        {
            readonly Notification notification;

            public Builder(Context context, string channelId) => notification = new Notification(channelId);

            public Builder SetSmallIcon(int icon)
            {
                notification.SmallIcon = icon;
                return this;
            }

            public Builder SetLargeIcon(Bitmap icon)
            {
                notification.LargeIcon = icon;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                notification.ContentTitle = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.ContentText = text;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Builder SetStyle(Style style)
            {
                // Only a BigTextStyle's text is kept; any other style is dropped.
                if (style is BigTextStyle bigText)
                    notification.BigText = bigText.Text;
                return this;
            }

            /// <summary>
            /// Each call returns the same Notification object, so later setter calls change
            /// notifications that were already built.
            /// </summary>
            public Notification Build() => notification;
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        readonly NotificationManager manager;

        NotificationManagerCompat(NotificationManager manager) => this.manager = manager;

        public static NotificationManagerCompat From(Context context)
            => new NotificationManagerCompat((NotificationManager)context.GetSystemService(Context.NotificationService));

        public int Importance => (int)manager.Importance;

        public void Notify(int id, Notification notification) => manager.Notify(id, notification);

        public void Cancel(int id) => manager.Cancel(id);
    }
}

namespace AndroidX.Core.Content
{
    // MainActivity imports this namespace; nothing in it is called.
    public static class ContextCompat
    {
    }
}
