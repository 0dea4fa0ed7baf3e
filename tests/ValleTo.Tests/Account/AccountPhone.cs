using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using ValleTo.Backend;
using ValleTo.Device;
using ValleTo.Services;
using Xamarin.Essentials;
using Xunit;

namespace ValleTo.Tests.Account
{
    /// <summary>
    /// Each account test: a fresh backend stand-in (data.json) where the app finds it and its hub (VALLETO_API_URL,
    /// OrderRefreshTests.PickBackendAddress), and the app launched on
    /// the phone stand-in from MainActivity with location on and no saved session, at the Login screen.
    /// </summary>
    public abstract class AccountPhone : IAsyncLifetime
    {
        protected WebApplication server;
        protected Store store;
        protected Phone phone;
        protected string screen;

        public async Task InitializeAsync()
        {
            server = Server.Build(new[] { "--urls", ApiServices.API_URL });
            await server.StartAsync();
            store = server.Services.GetRequiredService<StoreHolder>().Store;
            DeviceStandIn.SetPermissionStatus("LocationWhenInUse", PermissionStatus.Granted);
            DeviceStandIn.Location = new Location(20.67, -103.35);
            DeviceStandIn.AppVersionString = "1.0.0";
            phone = Phone.Start(Phone.NewDataFolder());
            // The phone keeps its data between tests of this process: no saved session, this test's server.
            DAO.SesionDAO.Instance.Collection.DeleteAll();
            screen = phone.Run("wait 2.5");
            Assert.True(PageName == "Login", screen);
        }

        public async Task DisposeAsync()
        {
            // The app's own forced logout (back to Login, GPS service stopped), so nothing of this test keeps
            // calling the next test's server.
            Methods.Methods.CloseSesion();
            phone.Run("wait 0.5");
            // The hub connection ends with the app (it would reconnect to the next test's server).
            await SocketManager.Connection.DisposeAsync();
            // The device as other tests expect it: location permission not asked yet, no position.
            DeviceStandIn.SetPermissionStatus("LocationWhenInUse", PermissionStatus.Unknown);
            DeviceStandIn.Location = null;
            await server.DisposeAsync();
        }

        /// <summary>Relaunches the app on the same data (the saved session stays).</summary>
        protected void Relaunch()
        {
            SocketManager.Connection.DisposeAsync().AsTask().Wait();
            phone = Phone.Start();
            screen = phone.Run("wait 2.5");
        }

        /// <summary>Runs a command on the item of the current screen whose line holds the text.</summary>
        protected string Do(string command, string text, string rest = null)
        {
            screen = phone.Run(command + " " + Item(text) + (rest == null ? "" : " " + rest));
            return screen;
        }

        protected string Run(string command) => screen = phone.Run(command);

        /// <summary>The number of the first item of the current screen whose line holds the text.</summary>
        protected int Item(string text)
        {
            var line = screen.Split('\n').FirstOrDefault(l => l.Contains(text) && l.Trim().Length > 0 && char.IsDigit(l.Trim()[0]))
                ?? throw new Xunit.Sdk.XunitException("no \"" + text + "\" on the screen:\n" + screen);
            return int.Parse(line.Trim().Split('.')[0]);
        }

        protected string PageName => phone.Page.GetType().Name;

        /// <summary>The page on top of the navigation stack, whatever popup is over it.</summary>
        protected string MainPageName => ((Xamarin.Forms.NavigationPage)Xamarin.Forms.Application.Current.MainPage).CurrentPage.GetType().Name;

        protected void SignIn(string correo, string contraseña)
        {
            Do("type", "[Escribe tu correo]", correo);
            Do("type", "[*********]", contraseña);
            Do("tap", "button: Iniciar sesión");
        }

        protected JObject Driver(string correo) => store.DriverByCorreo(correo);

        /// <summary>Types the code into the six digit boxes of the code screen.</summary>
        protected void TypeCode(string code)
        {
            var boxes = screen.Split('\n').Where(l => l.Contains(". entry: []")).Select(l => int.Parse(l.Trim().Split('.')[0])).ToList();
            for (int i = 0; i < 6; i++)
                Run("type " + boxes[i] + " " + code[i]);
            Run("wait 1");
        }

        protected string LastSms() => phone.Run("sms").Split('\n').Last(l => l.StartsWith("sms ")).Split(':')[2].Trim().Substring(0, 6);
    }
}
