using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.SignalR.Client;
using Newtonsoft.Json;
using ValleTo.Clases;
using Xamarin.Forms;

namespace ValleTo.Services
{
    /// <summary>
    /// Live connection to the server's hub (ApiServices.URL + "/hubs/repartidor"). The server's
    /// events carry the name of the MessagingCenter message the pages subscribe to and one string:
    /// it is sent on, on the main thread, as that message's sender (RefreshOrdersAcepted: the JSON of a
    /// Transaction&lt;bool&gt;, sent on as that). The connection id is kept in
    /// DataApplication.SocketConnection, which Login sends as socketID.
    /// </summary>
    public class SocketManager
    {
        static readonly string[] Messages =
        {
            "RefreshOrders", "RefreshNextOrders", "RefreshOrdersPreasignacion", "RefreshInfoOrders",
            "RefreshInProgressOrders", "OpenNextList", "UpdateChat", "UpdateChatList",
            "UpdateIndicatorHome", "UpdateIndicatorEndOrder", "UpdatePinHome"
        };

        public static HubConnection Connection { get; private set; }

        public SocketManager()
        {
            try
            {
                Connection = new HubConnectionBuilder()
                    .WithUrl(ApiServices.URL + "/hubs/repartidor")
                    .WithAutomaticReconnect()
                    .Build();

                foreach (string message in Messages)
                    Connection.On<string>(message, sender => Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(sender ?? message, message)));

                Connection.On<string>("RefreshOrdersAcepted", json => Device.BeginInvokeOnMainThread(() =>
                    MessagingCenter.Send(JsonConvert.DeserializeObject<Transaction<bool>>(json), "RefreshOrdersAcepted")));

                Connection.Reconnected += connectionId =>
                {
                    DataApplication.SocketConnection = connectionId;
                    return Task.CompletedTask;
                };

                _ = Connect();
            }
            catch (Exception)
            {
                // Without a hub the app still works; the pages just are not refreshed.
            }
        }

        /// <summary>
        /// Tries every 5 s until the server answers.
        /// </summary>
        static async Task Connect()
        {
            while (true)
            {
                try
                {
                    await Connection.StartAsync();
                    DataApplication.SocketConnection = Connection.ConnectionId;
                    return;
                }
                catch (Exception)
                {
                    await Task.Delay(5000);
                }
            }
        }
    }
}
