/*
 * Drives the driver app's chat and push-notification screens end to end. Each test builds a
 * ChatPhone, which starts a fresh backend and signs the driver in; the test then taps screen items
 * by their text and checks both the rendered screen and the chat JSON the backend stored. Receive
 * plays the other chat member by posting to the backend's message endpoint, after which the app
 * must update through its hub connection. The push tests feed notifications to the phone, tap
 * them, and check which page the app lands on. The Phone collection keeps these tests from running
 * in parallel with the other phone tests, since they share one phone and one backend address.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using ValleTo.DAO;
using Xunit;

namespace ValleTo.Tests.Chat
{
    /// <summary>
    /// The chat and push jobs on the phone, as Ana (driver 11): order 103 has the client chat 1 (one unread
    /// message from the client, 501) and the administrator chat 2 (administrator 21).
    /// </summary>
    [Collection("Phone")]
    public class ChatTests
    {
        // Glyphs (App.xaml) of the chat screen's buttons, as the screen shows them.
        const string Location = @"label: \uE947", Camera = @"label: \uE90F", Send = @"label: \uE949", Call = @"label: \uE942";

        /// <summary>
        /// Reads the backend store's "mensajes" array for a chat, so assertions check what the
        /// server saved rather than only what the screen shows.
        /// </summary>
        static JArray Messages(ChatPhone app, int chat) => (JArray)app.Store.Chat(chat)["mensajes"];

        /// <summary>A member of the chat writes from the client's or the administrator's app: the server stores the
        /// message and tells the app (SocketManager).</summary>
        static void Receive(ChatPhone app, int chat, int from, string text)
        {
            // The sender id is 501 for the client or 21 for the administrator in these tests; the
            // server uses it to tell which side wrote.
            var message = new JObject { ["id_chat"] = chat, ["id_remitente"] = from, ["mensaje"] = text };
            // The body goes out as UTF-8 JSON so accented text reaches the server intact; the call
            // blocks on .Result because the helpers are synchronous.
            var answer = new HttpClient().PostAsync(Services.ApiServices.API_URL + "/api/Integrante/Chat/EnviarMensaje",
                new StringContent(message.ToString(), Encoding.UTF8, "application/json")).Result;
            // The endpoint reports its own status inside the JSON body, so the check looks for a
            // StatusCode of 200 in the text rather than relying on the HTTP status.
            Assert.Contains("\"StatusCode\":200", answer.Content.ReadAsStringAsync().Result);
            // Gives the hub message time to reach the app and the screen time to redraw before the
            // caller reads it.
            app.Phone.Run("wait 1");
        }

        /// <summary>
        /// Goes from Home to the chat list and then into order 103's entry, returning the screen
        /// after the last tap; the tests find the client chat open at that point.
        /// </summary>
        static string OpenChat(ChatPhone app)
        {
            app.Tap("button: Chat");
            return app.Tap("label: Pedido 103");
        }

        [Fact]
        public void Chat_list_shows_the_orders_chats_with_their_unread_count()
        {
            using var app = new ChatPhone();
            // The list entry is located through the label of its last message: the order title
            // sits two lines above it and the unread count one line below, which is 1 for the
            // unread message in the data.
            var screen = app.Tap("button: Chat");
            Assert.Equal("ChatList", app.Phone.Page.GetType().Name);
            var lines = screen.Split('\n').Select(l => l.Trim()).ToList();
            var last = lines.FindIndex(l => l.EndsWith("label: ¿Ya vienes en camino?"));
            Assert.Contains("label: Pedido 103", lines[last - 2]);
            Assert.EndsWith("label: 1", lines[last + 1]);

            // A new client message raises the count to 2 and replaces the preview, so the count is
            // now read next to the new text.
            Receive(app, 1, 501, "¿Cuánto falta?");
            lines = app.Phone.Screen().Split('\n').Select(l => l.Trim()).ToList();
            Assert.EndsWith("label: 2", lines[lines.FindIndex(l => l.EndsWith("label: ¿Cuánto falta?")) + 1]);
        }

        [Fact]
        public void Chat_sends_text_photo_and_location_and_shows_new_messages()
        {
            using var app = new ChatPhone();
            var screen = OpenChat(app);
            Assert.Equal("ChatAndroid", app.Phone.Page.GetType().Name);
            Assert.Contains("label: ¿Ya vienes en camino?", screen);
            // Opening the chat marks its unread message as seen on the server.
            Assert.True((bool)Messages(app, 1)[0]["visto"]);

            // Send with an empty box posts nothing, so the chat still holds one message.
            app.Tap(Send);
            Assert.Single(Messages(app, 1));

            // The quick-reply button only fills the box (the screen shows its text quoted); the
            // following Send posts it.
            Assert.Contains("\"Voy en camino.\"", app.Tap("button: Voy en camino."));
            Assert.Contains("label: Voy en camino.", app.Tap(Send));
            Assert.Equal("Voy en camino.", (string)Messages(app, 1).Last()["mensaje"]);

            // The base64 bytes are written to a temp .png file and handed to the phone with the
            // photo command, so the camera option returns that file.
            var photo = Path.Combine(Path.GetTempPath(), "valleto-chat-photo.png");
            File.WriteAllBytes(photo, System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg=="));
            app.Phone.Run("photo " + photo);
            app.Tap(Camera);
            screen = app.Tap("label: Abrir cámara");
            // The server stores the upload under Archivos/Chats/ and the message's files list
            // keeps that relative path; the chat shows it as an image at the server's base URL
            // plus that path.
            var file = (string)Messages(app, 1).Last()["files"][0]["fileUrl"];
            Assert.StartsWith("Archivos/Chats/", file);
            Assert.Contains("image: " + Services.ApiServices.URL + "/" + file, screen);

            // Besides the coordinates, this position carries reverse-geocoding fields; the sent
            // text joins country, street, postal code and locality with ", " in that order, and
            // the message keeps the latitude as a number.
            app.Phone.Run("set location 19.427 -99.1677 country=México street=Paseo de la Reforma 222 postalcode=06600 locality=Ciudad de México");
            app.Tap(Location);
            Assert.Equal("Dirección enviada: México, Paseo de la Reforma 222, 06600, Ciudad de México", (string)Messages(app, 1).Last()["mensaje"]);
            Assert.Equal(19.427m, (decimal)Messages(app, 1).Last()["latitud"]);

            // The Admin tab switches to chat 2 and shows its stored message; an administrator
            // message then arrives while that tab is open.
            Assert.Contains("label: El pedido 103 ya está listo en el negocio", app.Tap("label: Admin"));
            Receive(app, 2, 21, "¿Ya lo recogiste?");
            Assert.Contains("label: ¿Ya lo recogiste?", app.Phone.Screen());
        }

        [Fact]
        public void A_message_from_the_client_shows_the_Home_badge_and_arrives_live_in_the_open_chat()
        {
            using var app = new ChatPhone();
            OpenChat(app);
            app.Phone.Run("back");
            Assert.Equal("HomeV4_2", app.Phone.Page.GetType().Name);
            // Reading the chat and leaving it clears the unread state, so Home shows no red dot.
            Assert.False(Badge(app));

            Receive(app, 1, 501, "Ya estoy en la puerta");
            // A client message that arrives while Home is shown brings the dot back.
            Assert.True(Badge(app));
            Assert.Contains("label: Ya estoy en la puerta", OpenChat(app));
            Receive(app, 1, 501, "¿Me avisas al llegar?");
            // With the chat already open, the new message appears without reopening it, and no
            // step crashed the app.
            Assert.Contains("label: ¿Me avisas al llegar?", app.Phone.Screen());
            Assert.Empty(app.Phone.Crashes);
        }

        /// <summary>Home's mark of unread messages (a red dot by its Chat button), as the screen shows it.</summary>
        static bool Badge(ChatPhone app) => app.Phone.Screen().Contains("dot: #FFFF0000");

        [Fact]
        public void Calling_the_client_spends_an_attempt_and_notifies_the_server()
        {
            using var app = new ChatPhone();
            OpenChat(app);
            // Call attempts live in the phone's local database under chat 1's record, and at least
            // one must remain for the call to go out.
            var attempts = CallAttemptsDAO.Instance.Collection.FindOne(c => c.ID == 1).intentos;
            Assert.True(attempts > 0);

            // The reply counts down the local attempts: 3 attempts left beforehand gives "te
            // restan 2 intentos."
            Assert.Contains($"Llamada enviada con exito, te restan {attempts - 1} intentos.", app.Tap(Call));
            // The server records exactly one call and posts a chat message announcing it, which
            // appears again once the dialog is closed.
            Assert.Single(app.Store.Data["llamadas"]);
            Assert.Equal("Llamada realizada por el repartidor", (string)Messages(app, 1).Last()["mensaje"]);
            Assert.Contains("label: Llamada realizada por el repartidor", app.Tap("button: Cerrar"));

            var record = CallAttemptsDAO.Instance.Collection.FindOne(c => c.ID == 1);
            Assert.Equal(attempts - 1, record.intentos);
            // With the local count set to zero, the next tap is refused and no second call reaches
            // the server.
            record.intentos = 0;
            CallAttemptsDAO.Instance.Collection.Update(record);
            Assert.Contains("Ya no hay intentos de llamada", app.Tap(Call));
            Assert.Single(app.Store.Data["llamadas"]);
        }

        [Fact]
        public void Tapping_a_push_notification_opens_the_chat_the_order_or_the_next_orders()
        {
            using var app = new ChatPhone();
            // A type 3 push naming administrator chat 2 of order 103; tapping it must open that
            // chat with its stored message.
            app.Phone.Run("push title=Mensaje body=Nuevo idPedido=103 tipoNotificacion=3 idTipoServicio=1 idChat=2 tipoChat=2");
            Assert.Contains("1. Mensaje: Nuevo", app.Phone.Run("notifications"));
            var screen = app.Phone.Run("tap-notification 1");
            Assert.Equal("ChatAndroid", app.Phone.Page.GetType().Name);
            Assert.Contains("label: El pedido 103 ya está listo en el negocio", screen);

            // A type 1 push for errand 202 (service type 2) opens Home with that errand's client
            // shown.
            app.Phone.Run("push title=Favor body=Asignado idPedido=202 tipoNotificacion=1 idTipoServicio=2");
            screen = app.Phone.Run("tap-notification 1");
            Assert.Equal("HomeV4_2", app.Phone.Page.GetType().Name);
            Assert.Contains("label: Laura Méndez", screen);

            // A type 2 push for order 101, which has no driver yet, opens the next-orders list.
            app.Phone.Run("push title=Pedido body=Nuevo idPedido=101 tipoNotificacion=2 idTipoServicio=1");
            screen = app.Phone.Run("tap-notification 1");
            Assert.Equal("NextOrdersv4_2", app.Phone.Page.GetType().Name);
            Assert.Contains("label: Pedido 101", screen);

            // A push that names only its chat opens that chat (not one of order 101, the last push's).
            app.Phone.Run("push title=Mensaje body=Hola tipoNotificacion=3 idChat=1");
            Assert.Contains("label: ¿Ya vienes en camino?", app.Phone.Run("tap-notification 1"));
        }

        [Fact]
        public void Tapping_a_push_notification_with_the_app_closed_opens_its_chat_after_the_start()
        {
            using var app = new ChatPhone();
            app.Phone.Run("push title=Mensaje body=Nuevo idPedido=103 tipoNotificacion=3 idTipoServicio=1 idChat=1 tipoChat=1");
            // After back, the phone reports the app as not running, so the notification tap below
            // starts it from scratch.
            Assert.Contains("(the app is not running)", app.Phone.Run("back"));

            app.Phone.Run("tap-notification 1");
            // The four-second wait covers the start, the sign-in restored from the saved session
            // and the navigation to the chat.
            var screen = app.Phone.Run("wait 4");
            Assert.Equal("ChatAndroid", app.Phone.Page.GetType().Name);
            Assert.Contains("label: ¿Ya vienes en camino?", screen);
            Assert.Empty(app.Phone.Crashes);
        }

        [Fact]
        public void Notifications_are_one_per_order_and_another_branchs_is_not_opened()
        {
            using var app = new ChatPhone();
            app.Phone.Run("push title=A body=Uno idPedido=103 tipoNotificacion=1 idTipoServicio=1");
            app.Phone.Run("push title=B body=Dos idPedido=202 tipoNotificacion=1 idTipoServicio=2");
            app.Phone.Run("push title=C body=Tres idPedido=103 tipoNotificacion=3 idTipoServicio=1 idChat=1 tipoChat=1");
            var shown = app.Phone.Run("notifications");
            // Pushes are kept one per order: C replaces A for order 103, leaving C and B for
            // errand 202.
            Assert.Contains("notifications: 2", shown);
            Assert.Contains("C: Tres", shown);
            Assert.DoesNotContain("A: Uno", shown);

            // This push names a branch id; the test expects that tapping it leaves the app on Home
            // instead of opening chat 1.
            app.Phone.Run("push title=D body=Otra idPedido=103 idSucursal=00000000-0000-0000-0000-00000000000a tipoNotificacion=3 idTipoServicio=1 idChat=1 tipoChat=1");
            // The notification's number is read from the listing rather than assumed, because
            // earlier notifications are still listed.
            var number = app.Phone.Run("notifications").Split('\n').First(l => l.Contains("D: Otra")).Trim().Split('.')[0];
            app.Phone.Run("tap-notification " + number);
            Assert.Equal("HomeV4_2", app.Phone.Page.GetType().Name);
        }
    }
}
