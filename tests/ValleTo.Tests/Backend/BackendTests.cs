/*
 * Checks the server's rules through the app's own ApiCalls client. Each test runs against a
 * freshly built server on a port the OS picks. Setup builds and starts the server, takes its Store
 * for direct reads and clock changes, and points the static ApiServices.URL at it. The tests
 * therefore depend on that order and on the collection that runs them one at a time. Logins carry
 * DataApplication.SocketConnection so the server can tie a session to a hub connection, and the
 * tests check that hub traffic alongside replies and stored data.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using ValleTo.Backend;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Models;
using ValleTo.Models.Calificaciones;
using ValleTo.Models.CodigosValidacion;
using ValleTo.Services;
using Xamarin.Forms;
using Xunit;
using static ValleTo.Models.Estatus;
using static ValleTo.Models.Pagos;

namespace ValleTo.Tests.Backend
{
    /// <summary>
    /// ApiServices.URL and its cookie jar are static: tests that call the server run one at a time.
    /// </summary>
    [CollectionDefinition("Backend", DisableParallelization = true)]
    public class BackendCollection
    {
    }

    /// <summary>
    /// The server's rules through the app's ApiCalls, each test against a fresh server (data.json)
    /// on a free 127.0.0.1 port.
    /// </summary>
    [Collection("Backend")]
    public class BackendTests : IAsyncLifetime
    {
        WebApplication server;
        /// <summary>
        /// Kept so that tests can change server state directly, such as its clock.
        /// </summary>
        Store store;

        public async Task InitializeAsync()
        {
            // Port 0 lets the OS choose a free port.
            server = Server.Build(new[] { "--urls", "http://127.0.0.1:0" });
            await server.StartAsync();
            store = server.Services.GetRequiredService<StoreHolder>().Store;
            // Urls holds the real bound address only after StartAsync, so this line must follow
            // the start.
            ApiServices.URL = server.Urls.First();
        }

        public async Task DisposeAsync()
        {
            await server.DisposeAsync();
        }

        static Task<Transaction<Transaction<User>>> LogIn(string correo, string contraseña, string version = "1.0.0")
        {
            // Version defaults to "1.0.0". socketID comes from the static SocketConnection, which
            // the acceptance test sets to its own hub connection id.
            return ApiCalls.Login(new Login { correo = correo, contraseña = contraseña, version = version, OS = 1, socketID = DataApplication.SocketConnection });
        }

        static Task<Transaction<Transaction<bool>>> LogOut(string correo, string contraseña)
        {
            return ApiCalls.LogOut(new LogOut { correo = correo, contraseña = contraseña });
        }

        [Fact]
        public async Task Login_checks_password_and_version()
        {
            // A wrong password is refused with 404.
            var refused = await LogIn("ana@valleto.test", "otra");
            Assert.Equal(404, refused.Result.StatusCode);

            // An old version fails the version check and also makes an otherwise valid login
            // return 404.
            Assert.False((await ApiCalls.GetVersion("1", "0.9")).Result.Result);
            Assert.Equal(404, (await LogIn("ana@valleto.test", "Ana12345", "0.9")).Result.StatusCode);
            Assert.Equal(23, (await LogIn("carla@valleto.test", "Carla12345")).Result.StatusCode);

            Assert.True((await ApiCalls.GetVersion("1", "1.0.0")).Result.Result);
            var login = await LogIn("ana@valleto.test", "Ana12345");
            Assert.True(login.IsSuccess());
            Assert.Equal(200, login.Result.StatusCode);
            Assert.Equal("ana@valleto.test", login.Result.Result.MiUsuario.usuario.correo);
            Assert.Equal("Reparto del Valle", login.Result.Result.Sucursal.empresa);
            // A successful login returns the user, the branch and the driver's orders, order 103
            // among them.
            Assert.Contains(login.Result.Result.MisPedidos, p => p.ID == 103);
        }

        [Fact]
        public async Task Logout_ends_the_session_and_the_app_hears_LogOut()
        {
            string expired = null;
            var subscriber = new object();
            // A fresh subscriber object lets the finally block remove only this handler, so it
            // does not outlive the test.
            MessagingCenter.Subscribe<string>(subscriber, "LogOut", url => expired = url);
            try
            {
                await LogIn("ana@valleto.test", "Ana12345");
                Assert.Equal(200, (await ApiCalls.GetPedidos()).Result.StatusCode);

                Assert.True((await LogOut("ana@valleto.test", "Ana12345")).Result.Result);
                // Once the session has ended, the call returns status 0 and the app raises LogOut
                // with the URL it was calling.
                var afterLogout = await ApiCalls.GetPedidos();

                Assert.Equal(0, afterLogout.StatusCode);
                Assert.Contains("PedidosProximos", expired);
            }
            finally
            {
                MessagingCenter.Unsubscribe<string>(subscriber, "LogOut");
            }
        }

        [Fact]
        public async Task Accepting_an_order_assigns_it_and_refreshes_the_others_lists()
        {
            // TrySetResult on these sources keeps repeated hub events from throwing, and the
            // awaits below have a 10-second limit so a missing event fails instead of hanging.
            var refreshed = new TaskCompletionSource<string>();
            var confirmed = new TaskCompletionSource<string>();
            // The accepting driver's app hears its confirmation; the others' apps hear the refresh.
            var mine = new HubConnectionBuilder().WithUrl(ApiServices.URL + "/hubs/repartidor").Build();
            var others = new HubConnectionBuilder().WithUrl(ApiServices.URL + "/hubs/repartidor").Build();
            mine.On<string>("RefreshOrdersAcepted", json => confirmed.TrySetResult(json));
            others.On<string>("RefreshNextOrders", id => refreshed.TrySetResult(id));
            try
            {
                await mine.StartAsync();
                await others.StartAsync();
                // Both logins below carry this connection's id, so the acceptance confirmation
                // targets mine while others only gets the broadcast refresh.
                DataApplication.SocketConnection = mine.ConnectionId;
                await LogIn("beto@valleto.test", "Beto12345");
                // Before acceptance, another driver sees order 101 as unassigned.
                Assert.Contains((await ApiCalls.GetPedidos()).Result.Result, p => p.ID == 101 && !p.PedidoAsignado);
                await LogOut("beto@valleto.test", "Beto12345");

                await LogIn("ana@valleto.test", "Ana12345");
                var accepted = await ApiCalls.AceptOrder(new AceptarPedidoRepartidor { IdPedido = 101 });
                Assert.True(accepted.Result.Result);
                // The refresh event carries the order id as the string "101".
                Assert.Equal("101", await refreshed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
                Assert.Contains("\"Result\":true", await confirmed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
                Assert.Contains((await ApiCalls.GetPedidos()).Result.Result, p => p.ID == 101 && p.PedidoAsignado);
                await LogOut("ana@valleto.test", "Ana12345");

                await LogIn("beto@valleto.test", "Beto12345");
                // Once assigned, the order leaves the other driver's list, and a late acceptance
                // returns false.
                Assert.DoesNotContain((await ApiCalls.GetPedidos()).Result.Result, p => p.ID == 101);
                var late = await ApiCalls.AceptOrder(new AceptarPedidoRepartidor { IdPedido = 101 });
                Assert.False(late.Result.Result);
            }
            finally
            {
                await mine.DisposeAsync();
                await others.DisposeAsync();
            }
        }

        [Fact]
        public async Task Status_payment_and_rating_are_recorded()
        {
            await LogIn("ana@valleto.test", "Ana12345");

            // Order 103 takes status 8, then moving it to 7 gives 400, and order 102 gives 403 for
            // this driver.
            Assert.True((await ApiCalls.ChangeEstatusOrder(new CambioEstatus { id_pedido = 103, id_estatus = 8 })).Result.Result);
            Assert.Equal(400, (await ApiCalls.ChangeEstatusOrder(new CambioEstatus { id_pedido = 103, id_estatus = 7 })).Result.StatusCode);
            Assert.Equal(403, (await ApiCalls.ChangeEstatusOrder(new CambioEstatus { id_pedido = 102, id_estatus = 8 })).Result.StatusCode);

            // Paying with 100 is refused, while 200 with change 80 and tip 15 is accepted.
            Assert.False((await ApiCalls.SendPaymentCash(new UpdatePago { id_pedido = 103, pagadoCon = 100 })).Result.Result);
            Assert.True((await ApiCalls.SendPaymentCash(new UpdatePago { id_pedido = 103, pagadoCon = 200, cambioEntregado = 80, propina = 15 })).Result.Result);

            Assert.True((await ApiCalls.SendRateOrder(new Calificacion { id_pedido = 103, clienteCalificacion = 4 })).Result.Result);
            // A second rating of the same order is refused.
            Assert.False((await ApiCalls.SendRateOrder(new Calificacion { id_pedido = 103, clienteCalificacion = 5 })).Result.Result);

            // Reading the order back shows that status and payment were stored, not only
            // acknowledged.
            var pedido = (await ApiCalls.GetPedidos()).Result.Result.Single(p => p.ID == 103);
            Assert.Equal(8, pedido.id_estatus);
            Assert.Equal(200, pedido.pedidoPago.pagadoCon);
            Assert.Equal(15, pedido.pedidoPago.propina);
        }

        [Fact]
        public async Task Recovery_code_is_checked_and_expires()
        {
            // The recovery code comes back directly in the response, so the test can type it.
            string code = (await ApiCalls.GetVerifyCodePassword("ana@valleto.test")).Result.Result;

            Assert.False((await ApiCalls.ValidateCode(new CodigoVerificacion { correo = "ana@valleto.test", codigoVerificacion = "000000" })).Result.Result.valido);
            Assert.True((await ApiCalls.ValidateCode(new CodigoVerificacion { correo = "ana@valleto.test", codigoVerificacion = code })).Result.Result.valido);
            Assert.True((await ApiCalls.RestorePasswordV2(new UsuarioRecuperacion { correo = "ana@valleto.test", nuevaContraseña = "Nueva123" })).Result.Result);
            // After the reset, the new password logs in.
            Assert.Equal(200, (await LogIn("ana@valleto.test", "Nueva123")).Result.StatusCode);

            code = (await ApiCalls.GetVerifyCodePassword("ana@valleto.test")).Result.Result;
            // Replacing the store's clock with one 11 minutes ahead makes the freshly issued code
            // fail validation.
            store.Now = () => DateTime.UtcNow.AddMinutes(11);
            Assert.False((await ApiCalls.ValidateCode(new CodigoVerificacion { correo = "ana@valleto.test", codigoVerificacion = code })).Result.Result.valido);
        }
    }
}
