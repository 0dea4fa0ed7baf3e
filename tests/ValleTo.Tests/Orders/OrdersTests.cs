/*
 * Exercises the driver's shift and delivery flows end to end against a fresh backend for each
 * test. InitializeAsync starts the server and grants location permissions with a fixed position.
 * SignIn launches the app and logs in. DisposeAsync signs out, closes the hub connection and
 * resets the device before the server goes away. Run stores each command's screen text in a field,
 * and Item, Do and Type search that text for a numbered line, so every lookup reads the screen
 * left by the previous command. Tests often edit the backend's JSON store before SignIn to set an
 * order's state, and they assert against the same store afterwards.
 */
using System;
using System.Globalization;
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

namespace ValleTo.Tests.Orders
{
    /// <summary>
    /// The shift and order jobs, each from the start: a fresh backend stand-in (data.json: Ana, driver 11, has order
    /// 103 at status 7 and errand 202 at status 4; orders 101, 102 and errand 201 wait for a driver; 104 was
    /// delivered), listening where the app finds it and its hub (VALLETO_API_URL, OrderRefreshTests.PickBackendAddress),
    /// the app launched on the phone stand-in from MainActivity at a known position with location allowed always,
    /// and Ana signed in through the Login page.
    /// </summary>
    [Collection("Phone")]
    public class OrdersTests : IAsyncLifetime
    {
        /// <summary>
        /// Created in InitializeAsync and disposed in DisposeAsync; one test stops it early to cut
        /// the app off.
        /// </summary>
        WebApplication server;
        Store store;
        Phone phone;
        /// <summary>
        /// Screen text returned by the last command; Item searches only this text, so it is as
        /// current as the last Run.
        /// </summary>
        string screen;

        public async Task InitializeAsync()
        {
            // Listens at the app's fixed API address, so the app and its hub reach this test's
            // instance.
            server = Server.Build(new[] { "--urls", ApiServices.API_URL });
            await server.StartAsync();
            store = server.Services.GetRequiredService<StoreHolder>().Store;
            // Both location permissions are granted and a position is set before the app starts,
            // so its GPS service can report positions right after sign-in.
            DeviceStandIn.SetPermissionStatus("LocationWhenInUse", PermissionStatus.Granted);
            DeviceStandIn.SetPermissionStatus("LocationAlways", PermissionStatus.Granted);
            DeviceStandIn.Location = new Location(20.67, -103.35);
        }

        public async Task DisposeAsync()
        {
            // Back to Login with the GPS service stopped and the hub connection closed, so nothing of this test
            // reaches the next one.
            Methods.Methods.CloseSesion();
            // Phone is null when a test ends before SignIn; the forced logout still runs.
            phone?.Run("wait 0.5");
            // The connection is disposed so it does not reconnect to the next test's server.
            if (SocketManager.Connection != null)
                await SocketManager.Connection.DisposeAsync();
            // Permissions go back to Unknown and the position is cleared so the next test, chat
            // tests included, starts from an unset device.
            DeviceStandIn.SetPermissionStatus("LocationWhenInUse", PermissionStatus.Unknown);
            DeviceStandIn.SetPermissionStatus("LocationAlways", PermissionStatus.Unknown);
            DeviceStandIn.Location = null;
            await server.DisposeAsync();
        }

        /// <summary>Launches the app and signs Ana in; the app then shows Home.</summary>
        void SignIn()
        {
            // Besides the new data folder, the saved session is cleared so the app shows Login
            // instead of restoring a session.
            phone = Phone.Start(Phone.NewDataFolder());
            DAO.SesionDAO.Instance.Collection.DeleteAll();
            Run("wait 2.5");
            // Input fields are matched by their placeholder, which the screen shows in brackets.
            Do("type", "[Escribe tu correo]", "ana@valleto.test");
            Do("type", "[*********]", "Ana12345");
            Do("tap", "button: Iniciar sesión");
            Run("wait 1");
            // Reads the navigation root's current page, not phone.Page, which can be a popup shown
            // over it.
            Assert.Equal("HomeV4_2", MainPage);
        }

        string Run(string command) => screen = phone.Run(command);

        /// <summary>Runs a command on the first item of the screen whose line holds the text.</summary>
        string Do(string command, string text, string rest = null) => Run(command + " " + Item(text) + (rest == null ? "" : " " + rest));

        /// <summary>The number of the first item whose line holds the text, after the line that holds <paramref name="after"/>.</summary>
        int Item(string text, string after = null)
        {
            // SkipWhile drops the lines before the first one containing after and keeps that line
            // itself; with after null nothing is skipped. Item("button: Aceptar", "Pedido 101")
            // thus finds the Aceptar that follows order 101's heading instead of the first one on
            // the list.
            var lines = screen.Split('\n').SkipWhile(l => after != null && !l.Contains(after));
            // Only lines starting with a digit are items ("12. button: …"), so other lines that
            // happen to contain the text are passed over.
            var line = lines.FirstOrDefault(l => l.Contains(text) && l.Trim().Length > 0 && char.IsDigit(l.Trim()[0]))
                ?? throw new Xunit.Sdk.XunitException("no \"" + text + "\" on the screen:\n" + screen);
            // The item number is the text before the first '.', e.g. 12 from "12. button: Sí".
            return int.Parse(line.Trim().Split('.')[0]);
        }

        /// <summary>Closes the popups (alerts) over Home and returns its screen.</summary>
        string Home()
        {
            // At most five backs; if Home still isn't on top, the assertion fails instead of
            // looping forever.
            for (int i = 0; i < 5 && phone.Page.GetType().Name != "HomeV4_2"; i++)
                Run("back");
            Assert.Equal("HomeV4_2", phone.Page.GetType().Name);
            return screen;
        }

        /// <summary>Confirms the change a button asks for (PopUpConfirm).</summary>
        void Confirm(string button)
        {
            // The button opens PopUpConfirm; Sí sends the change, and the wait lets the server
            // reply before the error text is checked.
            Do("tap", "button: " + button);
            Assert.Equal("PopUpConfirm", phone.Page.GetType().Name);
            Do("tap", "button: Sí");
            Run("wait 0.5");
            Assert.DoesNotContain("Ocurrió un error", screen);
        }

        string MainPage => ((Xamarin.Forms.NavigationPage)Xamarin.Forms.Application.Current.MainPage).CurrentPage.GetType().Name;

        /// <summary>
        /// Looked up anew on each use, so it shows the store's state after the last request.
        /// </summary>
        JObject Ana => store.DriverByCorreo("ana@valleto.test");

        /// <summary>
        /// Counts stored positions of driver 11 that carry a branch id; the count grows while the
        /// GPS service is running.
        /// </summary>
        int Positions => store.List("posiciones").Count(p => (int)p["id_repartidor"] == 11 && p["id_sucursal"] != null);

        [Fact]
        public void The_shift_is_paused_and_resumed_from_the_menu_and_the_position_is_sent_while_it_is_on()
        {
            SignIn();
            // Signing in with the shift on starts the GPS service, which has already stored a
            // position.
            Assert.True(Positions > 0);

            Do("tap", "button: Menú");
            Do("tap", "label: Pausar Pedidos");
            // Pausing stops the service, the menu switches to resume, and the backend marks the
            // driver unavailable.
            Assert.Contains("service stopped GPService", screen);
            Assert.Contains("Reanudar Pedidos", screen);
            Assert.False((bool)Ana["MiUsuario"]["disponible"]);

            // One second after pausing, no new position has been stored.
            int before = Positions;
            Run("wait 1");
            Assert.Equal(before, Positions);

            // Resuming restarts the service, marks the driver and the first vehicle active, and
            // positions arrive again.
            Do("tap", "label: Reanudar Pedidos");
            Assert.Contains("service started GPService", screen);
            Assert.True((bool)Ana["MiUsuario"]["disponible"]);
            Assert.True((bool)Ana["Vehiculos"][0]["activo"]);
            Assert.True(Positions > before);
        }

        [Fact]
        public void Home_shows_the_current_order_and_errand_with_products_references_and_map()
        {
            SignIn();
            // Home lists the current order and errand as buttons; tapping the order shows its
            // business.
            Assert.Contains("button: Pedido 103", screen);
            Assert.Contains("button: Favor 202", screen);
            Do("tap", "button: Pedido 103");
            Assert.Contains("Tacos El Güero", screen);
            // The facade photo data.json names opens: the server gives the picture.
            Do("tap", "label: Ver fachada");
            // Checks both that the screen shows the picture from the server's URL and that the
            // server returns bytes SkiaSharp can decode as an image.
            string fachada = ApiServices.URL + "/Archivos/Fachadas/tacos_el_guero.jpg";
            Assert.Contains("image: " + fachada, screen);
            Assert.NotNull(SkiaSharp.SKBitmap.Decode(new System.Net.Http.HttpClient().GetByteArrayAsync(fachada).Result));
            Run("back");

            Do("tap", "button: Productos");
            Assert.Equal("PopUpProductsOrders", phone.Page.GetType().Name);
            Assert.Contains("Quesadilla", screen);
            Assert.Contains("label: $120.00", screen); // P. Total: 4 x $30.00
            Run("back");
            Do("tap", "button: Cliente");
            Assert.Contains("Laura Méndez", screen);
            // The amount to collect: the order's totalPagado.
            Assert.Contains("label: $120.00", screen);
            Do("tap", "button: Referencias");
            Assert.Equal("PopUpReferences", phone.Page.GetType().Name);
            Run("back");

            Do("tap", "button: Favor 202");
            // The errand opens on its pickup tab.
            Assert.Contains("button: Recolección", screen);
            // The errand's pickup side: its origin.
            Do("tap", "button: Referencias");
            Assert.Contains("label: Farmacia San Pablo 10 Centro", screen);
            Run("back");
            Do("tap", "button: Ver mapa");
            Assert.Contains("map: 19.43,-99.13", screen);
        }

        [Fact]
        public void A_card_errand_shown_after_a_cash_one_asks_no_money()
        {
            // Errand 201's payment method is set to 1 before sign-in; its delivery tab then shows
            // Tarjeta.
            store.Servicio(201)["Pago"]["id_metodo_pago"] = 1;
            SignIn();
            Do("tap", "label: Próximos");
            // The Aceptar that belongs to errand 201, found after its heading.
            Run("tap " + Item("button: Aceptar", "Favor 201"));
            Do("tap", "button: Sí");
            Run("wait 2.5");
            Home();
            Do("tap", "button: Favor 202");
            Do("tap", "button: Entrega");
            // Errand 202 asks for its cash amount; errand 201, opened afterwards, must show the
            // card and not that amount.
            Assert.Contains("label: $120.00", screen);
            Do("tap", "button: Favor 201");
            Do("tap", "button: Entrega");
            Assert.Contains("label: Tarjeta", screen);
            Assert.DoesNotContain("label: $120.00", screen);
        }

        [Fact]
        public void An_order_and_an_errand_accepted_from_the_next_list_become_current()
        {
            SignIn();
            Do("tap", "label: Próximos");
            Assert.Equal("NextOrdersv4_2", phone.Page.GetType().Name);
            Assert.Contains("Pedido 101", screen);
            Assert.Contains("Favor 201", screen);

            Run("tap " + Item("button: Aceptar", "Pedido 101"));
            Do("tap", "button: Sí");
            Run("wait 2.5");
            // Accepting assigns order 101 to driver 11 on the server and makes it a Home button.
            Assert.Equal(11, Store.AssignedTo(store.Pedido(101)));
            Assert.Contains("button: Pedido 101", Home());

            Do("tap", "label: Próximos");
            // The accepted order leaves the next-orders list.
            Assert.DoesNotContain("Pedido 101", screen);
            Run("tap " + Item("button: Aceptar", "Favor 201"));
            // Errands ask their own confirmation question.
            Assert.Contains("¿Estás seguro de aceptar este favor?", screen);
            Do("tap", "button: Sí");
            Run("wait 2.5");
            Assert.Equal(11, Store.AssignedTo(store.Servicio(201)));
            Assert.Contains("button: Favor 201", Home());
        }

        [Fact]
        public void The_order_and_the_errand_advance_step_by_step()
        {
            SignIn();
            Do("tap", "button: Pedido 103");
            // Each confirmed step moves order 103 one status forward: 7 to 8, 9 and 10; at 10,
            // Home offers the end of the delivery.
            Confirm("Pedido recolectado");
            Assert.Equal(8, (int)store.Pedido(103)["id_estatus"]);
            Confirm("En camino al destino");
            Assert.Equal(9, (int)store.Pedido(103)["id_estatus"]);
            Confirm("Llegué al destino");
            Assert.Equal(10, (int)store.Pedido(103)["id_estatus"]);
            Assert.Contains("button: Finalizar entrega", Home());

            Do("tap", "button: Favor 202");
            // The errand goes from 4 to 5, then over three more steps to 8, where Home offers its
            // end.
            Confirm("En en el lugar de la compra");
            Assert.Equal(5, (int)store.Servicio(202)["id_estatus"]);
            Confirm("Productos comprados");
            Confirm("En camino al destino");
            Confirm("En el destino");
            Assert.Equal(8, (int)store.Servicio(202)["id_estatus"]);
            Assert.Contains("button: Finalizar favor", Home());
        }

        [Fact]
        public void An_order_advances_once_the_business_marks_it_ready()
        {
            // Status 5 is set before sign-in, before the business has marked the order ready.
            store.Pedido(103)["id_estatus"] = 5;
            SignIn();
            Do("tap", "button: Pedido 103");
            Do("tap", "button: Pedido recolectado");
            // The step is refused before any confirmation is asked.
            Assert.Contains("El negocio aún no tiene tu pedido listo", screen);
            Home();

            // The business's app marks the order ready; the backend tells the driver's app.
            var ready = new System.Net.Http.HttpClient().PutAsync(ApiServices.API_URL + "/api/Negocio/Pedido/CambiarEstatus",
                new System.Net.Http.StringContent("{\"id_pedido\":103,\"id_estatus\":6}", System.Text.Encoding.UTF8, "application/json")).Result;
            // The business-side change to status 6 succeeds; the wait lets the backend's notice
            // reach the app before the step is tried again.
            Assert.Contains("\"StatusCode\":200", ready.Content.ReadAsStringAsync().Result);
            Run("wait 1");
            Confirm("Pedido recolectado");
            Assert.Equal(8, (int)store.Pedido(103)["id_estatus"]);
        }

        [Fact]
        public void An_order_step_that_cannot_reach_the_server_shows_the_connection_message()
        {
            SignIn();
            Do("tap", "button: Pedido 103");
            // The server stops after Home has loaded, so only the step's request fails.
            server.StopAsync().Wait();
            Do("tap", "button: Pedido recolectado");
            Do("tap", "button: Sí");
            Run("wait 0.5");
            Assert.Contains("Verifique su conexión de internet", screen);
            // The failure shows a message instead of crashing the app.
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void An_order_paid_in_cash_is_delivered_with_its_change_and_the_client_is_rated()
        {
            EndOrder103();
            Assert.Contains("$120.00", screen);
            Type("¿Quién recibe?", "Laura Mendez");
            Type("Efectivo recibido", "150");
            Type("Propina", "10");
            // The change is cash minus total minus tip: 150 − 120 − 10 = 20, which is also what
            // gets stored.
            Assert.Contains("$20.00", screen);

            Do("tap", "button: Continuar");
            Do("tap", "button: Sí");
            Assert.Equal("PopUpCustomerRating", phone.Page.GetType().Name);
            // The fifth star: 10 points.
            Run("tap " + (Item("\\uE9D7", "Calificar al cliente") + 4));
            Do("tap", "button: Continuar");
            Run("wait 1");

            Assert.Contains("Pedido finalizado correctamente", screen);
            Assert.Equal("HomeV4_2", MainPage);
            var pedido = store.Pedido(103);
            // Status 11 marks the order delivered, with every payment field and the rating stored.
            Assert.Equal(11, (int)pedido["id_estatus"]);
            Assert.Equal(150m, (decimal)pedido["pedidoPago"]["pagadoCon"]);
            Assert.Equal(20m, (decimal)pedido["pedidoPago"]["cambioEntregado"]);
            Assert.Equal(10m, (decimal)pedido["pedidoPago"]["propina"]);
            Assert.Equal("Laura Mendez", (string)pedido["pedidoPago"]["quienRecibe"]);
            Assert.Equal(10, (int)pedido["CalificacionPedido"]["clienteCalificacion"]);
        }

        [Fact]
        public void Cash_and_tip_of_a_thousand_or_more_are_kept_on_a_phone_whose_decimal_separator_is_a_comma()
        {
            EndOrder103();
            // The culture is read and set on the main looper, where the app's UI code runs; the
            // old value is kept to restore it.
            var culture = Android.OS.Looper.MainLooper.Send(() => CultureInfo.CurrentCulture);
            // es-ES uses a comma as decimal separator and a period between thousands.
            Android.OS.Looper.MainLooper.Send(() => CultureInfo.CurrentCulture = new CultureInfo("es-ES"));
            try
            {
                Type("¿Quién recibe?", "Laura Mendez");
                Type("Efectivo recibido", "1500");
                Type("Propina", "1000");
                // The screen still shows the amount in the app's dollar format, with a comma
                // between thousands.
                Assert.Contains("$1,500", screen);
                Do("tap", "button: Continuar");
                Do("tap", "button: Sí");
                Run("tap " + (Item("\\uE9D7", "Calificar al cliente") + 4));
                Do("tap", "button: Continuar");
                Run("wait 1");

                Assert.Contains("Pedido finalizado correctamente", screen);
                var pedido = store.Pedido(103);
                // The stored amounts are the typed values, not values misread through the comma
                // culture.
                Assert.Equal(1500m, (decimal)pedido["pedidoPago"]["pagadoCon"]);
                Assert.Equal(1000m, (decimal)pedido["pedidoPago"]["propina"]);
            }
            finally
            {
                // Restored in finally so a failed assertion does not leave later tests running
                // under es-ES.
                Android.OS.Looper.MainLooper.Send(() => CultureInfo.CurrentCulture = culture);
            }
        }

        [Fact]
        public void In_progress_orders_are_listed_from_the_menu_and_the_one_followed_is_shown()
        {
            SignIn();
            Do("tap", "button: Menú");
            Do("tap", "label: Pedidos activos");
            Assert.Equal("InProgressOrders", phone.Page.GetType().Name);
            Assert.Contains("Pedido 103", screen);
            // Following errand 202 returns to Home on its pickup tab.
            Run("tap " + Item("button: Seguir", "Favor 202"));
            Assert.Equal("HomeV4_2", phone.Page.GetType().Name);
            Assert.Contains("button: Recolección", screen);
            Assert.Contains("Farmacia San Pablo", screen);
        }

        [Fact]
        public void Past_orders_are_shown_for_today_the_week_the_month_and_a_chosen_range()
        {
            // Order 104's creation moves to today at 9:00, so the day, week and month filters all
            // include it.
            store.Pedido(104)["fechaCreacion"] = DateTime.Now.Date.AddHours(9);
            SignIn();
            Do("tap", "button: Menú");
            Do("tap", "label: Pedidos del día");
            Assert.Equal("PastOrders", phone.Page.GetType().Name);

            Do("tap", "button: Hoy");
            Assert.Contains("No. 104", screen);
            Do("tap", "button: Semana");
            Assert.Contains("No. 104", screen);
            Do("tap", "button: Mes");
            Assert.Contains("No. 104", screen);

            // The first date picker gets 20 days ago and the one after the "·" line gets 10 days
            // ago; that range excludes today, so order 104 drops out.
            Run("pick " + Item("date picker") + " " + DateTime.Now.AddDays(-20).ToString("yyyy-MM-dd"));
            Run("pick " + Item("date picker", "·") + " " + DateTime.Now.AddDays(-10).ToString("yyyy-MM-dd"));
            Do("tap", "button: Buscar");
            Assert.DoesNotContain("No. 104", screen);
        }

        /// <summary>Opens the end of order 103, at its destination (status 10).</summary>
        void EndOrder103()
        {
            // Status 10 means at the destination, where the app offers to end the delivery.
            store.Pedido(103)["id_estatus"] = 10;
            SignIn();
            Do("tap", "button: Pedido 103");
            Do("tap", "button: Finalizar entrega");
            Assert.Equal("EndOrderV4_2", MainPage);
        }

        /// <summary>
        /// Finds the first entry item at or after the line holding the field's label.
        /// </summary>
        void Type(string field, string text) => Run("type " + Item("entry", field) + " " + text);

        /// <summary>Continue on the end page; the refusal shown, closed again.</summary>
        string Refusal()
        {
            // Each refusal is a PopUpAlert over the end page; it is closed so the next field can
            // be typed.
            Do("tap", "button: Continuar");
            Assert.Equal("PopUpAlert", phone.Page.GetType().Name);
            var refusal = screen;
            Run("back");
            return refusal;
        }

        [Fact]
        public void Ending_refuses_a_missing_cash_amount_or_receiver_a_name_with_digits_and_cash_below_the_total_and_tip()
        {
            EndOrder103();
            // The checks run in this order: cash present, receiver present, letters only, then
            // cash against the total plus tip: 125 < 120 + 10 = 130.
            Assert.Contains("Por favor ingresa el efectivo recibido", Refusal());
            Type("Efectivo recibido", "150");
            Assert.Contains("Por favor ingresa el nombre de quien recibe", Refusal());
            Type("¿Quién recibe?", "Laura 2");
            Assert.Contains("Solo puedes ingresar letras", Refusal());
            Type("¿Quién recibe?", "Laura");
            Type("Efectivo recibido", "125");
            Type("Propina", "10");
            Assert.Contains("no puede ser menor al total", Refusal());
            // No refusal reaches the server: the order stays at status 10.
            Assert.Equal(10, (int)store.Pedido(103)["id_estatus"]);
        }

        [Fact]
        public void A_card_order_sends_only_the_tip_and_a_low_rating_asks_for_its_reason()
        {
            // Order 102 is paid by card (data.json); here Ana has it at its destination.
            var pedido = store.Pedido(102);
            // Giving order 102 a delivery for driver 11 makes it one of the driver's current
            // orders.
            pedido["Entrega"] = new JObject { ["id_repartidor"] = 11 };
            pedido["id_estatus"] = 10;
            SignIn();
            Do("tap", "button: Pedido 102");
            Do("tap", "button: Finalizar entrega");
            // A card order has no cash field; only the tip is entered.
            Assert.DoesNotContain("Efectivo recibido", screen);
            Type("¿Quién recibe?", "Laura");
            Type("Propina", "15");
            Do("tap", "button: Continuar");
            Do("tap", "button: Sí");
            // One star: 2 points, which asks for a reason.
            Run("tap " + Item("\\uE9D7", "Calificar al cliente"));
            Do("tap", "button: Continuar");
            // The low rating opens the comment popup before the order is ended.
            Assert.Equal("PopUpCustomerComent", phone.Page.GetType().Name);
            Do("tap", "No fue amable");
            Do("tap", "button: Aceptar");
            Run("wait 1");

            Assert.Contains("Pedido finalizado correctamente", screen);
            Assert.Equal(11, (int)pedido["id_estatus"]);
            Assert.Equal(15m, (decimal)pedido["pedidoPago"]["propina"]);
            // Card payment stores no cash: pagadoCon is 0.
            Assert.Equal(0m, (decimal)pedido["pedidoPago"]["pagadoCon"]);
            Assert.Equal(2, (int)pedido["CalificacionPedido"]["clienteCalificacion"]);
            Assert.Equal("No fue amable", (string)pedido["CalificacionPedido"]["clienteComentario"]);
        }

        [Fact]
        public void An_errand_is_ended_with_its_final_costs_and_its_client_rated()
        {
            var servicio = store.Servicio(202);
            // Status 8 puts the errand at its destination, where its end is offered.
            servicio["id_estatus"] = 8;
            SignIn();
            Do("tap", "button: Favor 202");
            Do("tap", "button: Finalizar favor");
            Assert.Contains("Entregar favor", screen);
            // The errand's costoTotalFavor (data.json), which the cash must cover.
            Assert.Contains("$120.00", screen);
            Type("¿Quién recibe?", "Laura");
            Type("Efectivo recibido", "100");
            // 100 is below the 120 total and is refused.
            Assert.Contains("no puede ser menor al total", Refusal());
            Type("Efectivo recibido", "150");
            Do("tap", "button: Continuar");
            Do("tap", "button: Sí");
            Run("tap " + (Item("\\uE9D7", "Calificar al cliente") + 4));
            Do("tap", "button: Continuar");
            Run("wait 1");

            Assert.Contains("Favor finalizado correctamente", screen);
            Assert.Equal(9, (int)servicio["id_estatus"]);
            Assert.Equal(150m, (decimal)servicio["Pago"]["pagadoCon"]);
            // With no tip, the change is 150 − 120 = 30; the errand ends at status 9 and its
            // client rating goes into the Calificaciones list.
            Assert.Equal(30m, (decimal)servicio["Pago"]["cambioEntregado"]);
            Assert.Equal("Laura", (string)servicio["Pago"]["quienRecibe"]);
            Assert.Contains(servicio["Calificaciones"], c => (string)c["tipoCalificacion"] == "Cliente" && (int)c["calificacion"] == 10);
        }
    }
}
