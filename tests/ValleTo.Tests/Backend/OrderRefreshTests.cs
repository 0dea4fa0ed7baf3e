using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.AspNetCore.Builder;
using ValleTo.Backend;
using ValleTo.Clases;
using ValleTo.Device;
using ValleTo.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace ValleTo.Tests.Backend
{
    /// <summary>
    /// An order the backend changes reaches the page open on the phone (SocketManager: hub event to MessagingCenter).
    /// </summary>
    [Collection("Phone")]
    public class OrderRefreshTests
    {
        /// <summary>
        /// The app reads the backend's address once per process (VALLETO_API_URL) and its hub connects there: the
        /// server of each test that runs the app listens at it, on a free port.
        /// </summary>
        [ModuleInitializer]
        internal static void PickBackendAddress()
        {
            if (Environment.GetEnvironmentVariable("VALLETO_API_URL") != null)
                return;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Environment.SetEnvironmentVariable("VALLETO_API_URL", "http://127.0.0.1:" + port);
        }

        [Fact]
        public void An_order_another_driver_takes_leaves_the_open_next_list()
        {
            WebApplication server = Server.Build(new[] { "--urls", ApiServices.API_URL });
            server.StartAsync().Wait();
            Phone phone = null;
            try
            {
                DeviceStandIn.SetPermissionStatus("LocationWhenInUse", PermissionStatus.Granted);
                DeviceStandIn.Location = new Location(20.67, -103.35);
                DeviceStandIn.AppVersionString = "1.0.0";
                phone = Phone.Start(Phone.NewDataFolder());
                DAO.SesionDAO.Instance.Collection.DeleteAll();
                string screen = phone.Run("wait 2.5");
                screen = phone.Run("type " + Item(screen, "[Escribe tu correo]") + " ana@valleto.test");
                screen = phone.Run("type " + Item(screen, "[*********]") + " Ana12345");
                screen = phone.Run("tap " + Item(screen, "button: Iniciar sesión"));
                screen = phone.Run("wait 2");
                Assert.Equal("3", NextCount(screen));

                // Beto, on his own phone, takes order 101; his confirmation, without a socket of his, reaches nobody.
                bool told = false;
                MessagingCenter.Subscribe<Transaction<bool>>(this, "RefreshOrdersAcepted", _ => told = true);
                var beto = new HttpClient();
                Send(beto, HttpMethod.Put, "/api/Usuarios/Repartidor/LogIn", "{\"correo\":\"beto@valleto.test\",\"contraseña\":\"Beto12345\",\"version\":\"1.0.0\",\"OS\":1}");
                Assert.Contains("\"Result\":true", Send(beto, HttpMethod.Put, "/api/Core/Repartidor/Pedido/AceptarPedido", "{\"IdPedido\":101}"));

                // The backend's hub event reaches the open Home, which reloads its next list.
                screen = phone.Run("wait 1");
                Assert.Equal("2", NextCount(screen));
                Assert.False(told);
                Assert.Empty(phone.Crashes);
            }
            finally
            {
                MessagingCenter.Unsubscribe<Transaction<bool>>(this, "RefreshOrdersAcepted");
                Methods.Methods.CloseSesion();
                phone?.Run("wait 0.5");
                DeviceStandIn.SetPermissionStatus("LocationWhenInUse", PermissionStatus.Unknown);
                DeviceStandIn.Location = null;
                SocketManager.Connection?.StopAsync().Wait();
                server.DisposeAsync().AsTask().Wait();
            }
        }

        static string Send(HttpClient client, HttpMethod method, string route, string json)
        {
            var request = new HttpRequestMessage(method, ApiServices.API_URL + route) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            return client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>The number Home shows under "Próximos".</summary>
        static string NextCount(string screen)
        {
            var lines = screen.Split('\n');
            return lines[Array.FindIndex(lines, l => l.EndsWith("label: Próximos")) + 1].Split(':').Last().Trim();
        }

        static string Item(string screen, string text) =>
            screen.Split('\n').First(l => l.Contains(text) && l.Trim().Length > 0 && char.IsDigit(l.Trim()[0])).Trim().Split('.')[0];
    }
}
