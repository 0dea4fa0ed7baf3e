/*
 * Receives Firebase Cloud Messaging data messages and turns each into a local notification.
 * OnMessageReceived passes the payload to SendNotification, which copies the known keys into
 * extras on an intent for MainActivity. It wraps that intent in a pending intent keyed by the
 * order id and posts the notification under the same id. Exceptions along this path are caught and
 * dropped, so a payload that throws produces no notification.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using AndroidX.Core.App;
using Firebase.Messaging;
using System;
using System.Collections.Generic;

namespace ValleTo.Droid.FirebaseServices
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFireBaseMessagingService : FirebaseMessagingService
    {
        // Payload keys, also used as the names of the intent extras MainActivity receives.
        public const string ID_PEDIDO = "idPedido";
        public const string ID_SUCURSAL = "idSucursal";
        public const string CODE_PAGE = "tipoNotificacion";
        public const string TIPO_SERVICIO = "idTipoServicio";
        public const string ID_CHAT = "idChat";
        public const string TIPO_CHAT = "tipoChat";
        public const string NOTIFICATION = "tipoNotificacion";

        private const string TAG = "MyFirebaseMsgService";
        private PendingIntent pendingIntent;
        private NotificationCompat.Builder notificationBuilder;
        Context context = global::Android.App.Application.Context;
        string title = "";
        string body = "";
        string idPedido = "";
        string idSucursal = "";
        string codePage = "";
        string image = "";
        string tituloAnuncio = "";

        string idNotificacion = "";
        string idSocio = "";
        string idTipoServicio = "";

        public MyFireBaseMessagingService()
        {
        }

        public override void OnMessageReceived(RemoteMessage p0)
        {
            try
            {
                // Only the data part of the message is read here.
                SendNotification(p0.Data);
            }
            catch (Exception ex)
            {
            }
        }

        private void SendNotification(IDictionary<string, string> data)
        {
            var intent = new Intent(this, typeof(MainActivity));

            string title = "";
            string body = "";
            string idPedido = "";
            string idSucursal = "";
            string codePage = "";
            string idTipoServicio = "";

            // Unknown keys are skipped; a key missing from the payload leaves its local value as
            // an empty string.
            foreach (var key in data.Keys)
            {
                switch (key)
                {
                    case "body":
                        body = data[key];
                        break;
                    case "title":
                        title = data[key];
                        break;
                    case ID_PEDIDO:
                        idPedido = data[key];
                        break;
                    case ID_SUCURSAL:
                        idSucursal = data[key];
                        break;
                    case NOTIFICATION:
                        codePage = data[key].ToString();
                        break;
                    case TIPO_SERVICIO:
                        idTipoServicio = data[key];
                        break;
                }
            }

            // These four extras are always set, as empty strings when absent, while the chat
            // extras below are added only when the payload carries them.
            intent.PutExtra(ID_PEDIDO, idPedido);
            intent.PutExtra(ID_SUCURSAL, idSucursal);
            intent.PutExtra(NOTIFICATION, codePage);
            intent.PutExtra(TIPO_SERVICIO, idTipoServicio);
            if (data.ContainsKey(ID_CHAT))
            {
                intent.PutExtra(ID_CHAT, data[ID_CHAT]);
            }
            if (data.ContainsKey(TIPO_CHAT))
            {
                intent.PutExtra(TIPO_CHAT, data[TIPO_CHAT]);

            }


            // If MainActivity is already in the task, the activities above it are closed when the
            // notification is tapped.
            intent.AddFlags(ActivityFlags.ClearTop);

            // The order's id is the notification's id and the request code, so each order's
            // notification keeps its own extras (UpdateCurrent: the latest for the order). With
            // OneShot the pending intent can be sent only once; Immutable is required from Android 12 on.
            int.TryParse(idPedido, out int notificationId);
            // If idPedido is missing or not a number, TryParse leaves notificationId at 0:
            // idPedido "1523" gives 1523, but every message without a numeric order shares 0 and
            // replaces the previous such notification.
            pendingIntent = PendingIntent.GetActivity(this, notificationId, intent, PendingIntentFlags.OneShot | PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            Bitmap bitmap = BitmapFactory.DecodeResource(Resources, Resource.Drawable.navbar_logo);

            // Title and body fall back to empty strings; BigTextStyle shows the whole body when
            // the notification is expanded, and AutoCancel removes it once tapped.
            var notificationBuilder = new NotificationCompat.Builder(this, MainActivity.CHANNEL_ID)
                    .SetSmallIcon(Resource.Drawable.icon)
                    .SetLargeIcon(bitmap)
                    .SetContentTitle(title)
                    .SetContentText(body)
                    .SetAutoCancel(true)
                    .SetContentIntent(pendingIntent)
                    .SetStyle(new NotificationCompat.BigTextStyle().BigText(body));

            var notificationManager = NotificationManagerCompat.From(this);
            var importance = notificationManager.Importance;
            // A new notification for the same order replaces the one already shown.
            notificationManager.Notify(notificationId, notificationBuilder.Build());
        }
    }
}
