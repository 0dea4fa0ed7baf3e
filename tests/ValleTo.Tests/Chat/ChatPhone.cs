using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using ValleTo.Backend;
using ValleTo.DAO;
using ValleTo.Device;
using ValleTo.Services;
using Xamarin.Essentials;
using Xunit.Sdk;

namespace ValleTo.Tests.Chat
{
    /// <summary>
    /// The app on the phone against a fresh backend stand-in (data.json), signed in as Ana (order 103 with its client
    /// chat 1 and administrator chat 2). The app reads the backend's address once per process (VALLETO_API_URL):
    /// each test's server listens there (OrderRefreshTests.PickBackendAddress).
    /// </summary>
    public sealed class ChatPhone : IDisposable
    {
        readonly WebApplication server;
        readonly HubConnection hub;
        public readonly Store Store;
        public readonly Phone Phone;

        public ChatPhone()
        {
            server = Server.Build(new[] { "--urls", ApiServices.API_URL });
            server.StartAsync().Wait();
            Store = server.Services.GetRequiredService<StoreHolder>().Store;
            try
            {
                Phone = Phone.Start(Phone.NewDataFolder());
                hub = SocketManager.Connection;
                // The phone keeps its data between tests of this process: no saved session.
                SesionDAO.Instance.Collection.DeleteAll();
                // The notice about the location in the background, until the permission is given.
                if (Phone.Screen().Contains("button: Continuar"))
                    Tap("button: Continuar");
                Phone.Run("wait 2.5");
                Type("Escribe tu correo", "ana@valleto.test");
                Type("*********", "Ana12345");
                Phone.Run("set location 19.4326 -99.1332");
                Tap("button: Iniciar sesión");
                Phone.Run("wait 1");
                if (Phone.Page?.GetType().Name != "HomeV4_2")
                    throw new XunitException("Ana is not signed in:\n" + Phone.Screen());
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>Taps the first element whose screen line holds the text.</summary>
        public string Tap(string text) => Phone.Run("tap " + Item(text));

        public string Type(string text, string value) => Phone.Run("type " + Item(text) + " " + value);

        public string Item(string text)
        {
            var screen = Phone.Screen();
            var line = screen.Split('\n').FirstOrDefault(l => l.Contains(text))
                ?? throw new XunitException("\"" + text + "\" is not on the screen:\n" + screen);
            return line.Trim().Split('.')[0];
        }

        public void Dispose()
        {
            // The app's own forced logout, so nothing of this test keeps calling the next test's server; the device
            // without a position again.
            if (Phone != null)
            {
                Methods.Methods.CloseSesion();
                Phone.Run("wait 0.5");
                // The hub connections end with the app (they would reconnect to the next test's server); a start from
                // a notification made a second one.
                foreach (var connection in new[] { hub, SocketManager.Connection }.Where(c => c != null).Distinct())
                    connection.DisposeAsync().AsTask().Wait();
            }
            DeviceStandIn.Location = null;
            server.StopAsync().Wait();
            server.DisposeAsync().AsTask().Wait();
        }
    }
}
