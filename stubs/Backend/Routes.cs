// The routes of the ValleTo server stand-in, one per call of the app's ApiCalls, with their rules.
// The app sends no header or token: the session is a cookie (Call.Cookie) set by a successful
// login and ended by logout; routes that need it answer StatusCode 0 without it.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValleTo.Backend
{
    public class Routes
    {
        readonly Store store;
        readonly WebApplication app;

        static JObject Ok(object result, string log = null) => Answer(200, log, result);

        static JObject Fail(int status, string log, object result = null) => Answer(status, log, result);

        static JObject Answer(int status, string log, object result)
        {
            var answer = new JObject { ["StatusCode"] = status, ["Log"] = log };
            if (result != null)
                answer["Result"] = result as JToken ?? JToken.FromObject(result);
            return answer;
        }

        /// <summary>
        /// Maps a route; with sesion, a call without a live session answers StatusCode 0.
        /// </summary>
        void On(string verb, string pattern, Func<Call, JObject> handler, bool sesion = true)
        {
            app.MapMethods(pattern, new[] { verb }, async (HttpContext http) =>
            {
                var call = await Call.Read(http);
                JObject answer;
                lock (store)
                {
                    call.Driver = store.DriverOf(call.Token);
                    answer = sesion && call.Driver == null ? Fail(0, "Sesión caducada") : handler(call);
                }
                return Results.Content(answer.ToString(Formatting.None), "application/json");
            });
        }

        public Routes(WebApplication app, Store store)
        {
            this.app = app;
            this.store = store;
            Account();
            Codes();
            Orders();
            Services();
            Chats();
            Files();
            OtherParties();
        }

        IEnumerable<JObject> List(string name) => store.List(name);

        // ---------------------------------------------------------------- account and session

        void Account()
        {
            On("GET", "/api/Informacion/Repartidor/App/UltimaVersion/{OS}/{version}", c => Ok(VersionOk(c["OS"], c["version"])), false);

            On("PUT", "/api/Usuarios/Repartidor/LogIn", c =>
            {
                var login = c.Body;
                var driver = store.DriverByCorreo((string)login?["correo"]);
                if (driver == null || (string)Store.Usuario(driver)["contraseña"] != (string)login["contraseña"])
                    return Fail(404, "El correo o la contraseña son incorrectos");
                if (!VersionOk((string)login["OS"], (string)login["version"]))
                    return Fail(404, "Tu versión de la aplicación ya no es compatible, actualízala para continuar");
                var user = UserOf(driver);
                if (store.SucursalOf(driver)?["activa"]?.Value<bool>() == false)
                    return Fail(23, "La delivery está inactiva", user);
                if (!(bool)driver["celularConfirmado"])
                    return Fail(23, "Debes confirmar tu número de celular", user);
                if (store.Sesiones.Any(s => s.Value.IdUsuario == Store.Id(driver) && s.Key != c.Token))
                    return Fail(409, "Tienes una sesión iniciada en otro dispositivo, debes cerrarla para poder entrar");

                string token = Guid.NewGuid().ToString();
                store.Sesiones.Remove(c.Token ?? "");
                store.Sesiones[token] = new Store.Sesion { IdUsuario = Store.Id(driver), Socket = (string)login["socketID"] };
                c.Http.Response.Cookies.Append(Call.Cookie, token);
                user["MiSesion"] = new JObject
                {
                    ["Token"] = token, ["InicioSesion"] = store.Now(), ["SocketConnection"] = login["socketID"],
                    ["TipoUsuario"] = 3, ["Correo"] = Store.Usuario(driver)["correo"]
                };
                ((JArray)store.Data["posiciones"]).Add(new JObject { ["id_repartidor"] = Store.Id(driver), ["lat"] = login["latitud"], ["lng"] = login["longitud"], ["fecha"] = store.Now() });
                return Ok(user);
            }, false);

            On("PUT", "/api/Usuarios/Repartidor/Cuenta/LogOut", c =>
            {
                var driver = store.DriverByCorreo((string)c.Body?["correo"]);
                if (driver == null || (string)Store.Usuario(driver)["contraseña"] != (string)c.Body["contraseña"])
                    return Fail(404, "El correo o la contraseña son incorrectos");
                foreach (var token in store.Sesiones.Where(s => s.Value.IdUsuario == Store.Id(driver)).Select(s => s.Key).ToList())
                    store.Sesiones.Remove(token);
                return Ok(true);
            }, false);

            On("GET", "/api/Usuarios/ValidateSession", c => Ok(true));

            On("PUT", "/api/Usuarios/Repartidor/Disponibilidad/{disponible}/{idVehiculo?}", c =>
            {
                var vehiculos = (JArray)c.Driver["Vehiculos"];
                if (c["idVehiculo"] != null)
                {
                    if (!vehiculos.Any(v => (string)v["ID"] == c["idVehiculo"]))
                        return Fail(404, "El vehículo no pertenece al repartidor");
                    foreach (var v in vehiculos)
                        v["activo"] = (string)v["ID"] == c["idVehiculo"];
                }
                bool disponible = bool.Parse(c["disponible"]);
                c.Driver["MiUsuario"]["disponible"] = disponible;
                if (disponible)
                    store.Raise("OpenNextList", Store.Id(c.Driver), c.Driver);
                return Ok(true);
            });

            On("POST", "/api/Core/Posicion/RepartidorDisponible", c =>
            {
                var posicion = (JObject)c.Body;
                posicion["id_repartidor"] = Store.Id(c.Driver);
                ((JArray)store.Data["posiciones"]).Add(posicion);
                return Ok(true);
            });

            On("GET", "/api/Usuarios/Repartidor", c => Ok(c.Driver["MiUsuario"].DeepClone()));

            On("PUT", "/api/Usuarios/Repartidor/Cuenta/Foto", c =>
            {
                if ((int)c.Body["id_usuario"] != Store.Id(c.Driver))
                    return Fail(403, "La foto no es de este repartidor");
                c.Driver["MiUsuario"]["foto"] = c.Body["foto"];
                return Ok(true);
            });

            On("PUT", "/api/Usuarios/Repartidor/Cuenta/Datos", c =>
            {
                var datos = c.Body;
                var usuario = Store.Usuario(c.Driver);
                string codigo = (string)datos["codigoVinculacion"];
                if (!string.IsNullOrEmpty(codigo))
                {
                    var sucursal = List("sucursales").FirstOrDefault(s => (string)s["codigoVinculacion"] == codigo);
                    if (sucursal == null)
                        return Ok(false, "El código de vinculación no existe");
                    c.Driver["MiUsuario"]["id_sucursal"] = sucursal["id_sucursal"];
                }
                if (!string.IsNullOrEmpty((string)datos["celular"]))
                    usuario["celular"] = datos["celular"];
                if (!string.IsNullOrEmpty((string)datos["contraseña"]))
                    usuario["contraseña"] = datos["contraseña"];
                foreach (string field in new[] { "diasLaborales", "inicioJornada", "finJornada", "inicioComida", "finComida" })
                    c.Driver["MiUsuario"][field] = datos[field];
                return Ok(true);
            });

            On("GET", "/api/Usuarios/Repartidor/idSocio/{codigo}", c =>
            {
                var sucursal = List("sucursales").FirstOrDefault(s => (string)s["codigoVinculacion"] == c["codigo"]);
                var driver = store.DriverByCorreo(c["codigo"]);
                string id = (string)sucursal?["id_sucursal"] ?? (string)driver?["MiUsuario"]["id_sucursal"];
                return id == null ? Fail(404, "El código de vinculación no existe") : Ok(id);
            }, false);

            On("GET", "/api/Usuarios/Repartidor/CodigoVinculacion/{codigo}", c =>
                List("sucursales").Any(s => (string)s["codigoVinculacion"] == c["codigo"]) ? Ok(true) : Ok(false, "El código de vinculación no existe"), false);

            On("GET", "/api/Usuarios/Repartidor/Celular/{correo}", c =>
            {
                var driver = store.DriverByCorreo(c["correo"]);
                return driver == null ? Fail(404, "El correo no está registrado") : Ok((string)Store.Usuario(driver)["celular"]);
            }, false);

            // The app asks with a phone number: is it already some driver's?
            On("GET", "/api/Usuarios/ExistsCelular/{celular}/{idSocio}", c =>
                Ok(List("repartidores").Any(r => Phone((string)Store.Usuario(r)["celular"]) == Phone(c["celular"]))), false);

            On("POST", "/api/Usuarios/Repartidor/SignUp", c =>
            {
                var alta = c.Body;
                if (store.DriverByCorreo((string)alta["correo"]) != null)
                    return Fail(409, "El correo ya está registrado");
                int id = List("repartidores").Max(Store.Id) + 1;
                // The branch of the link code the sign-up page checked (none: Guid.Empty).
                var sucursal = List("sucursales").FirstOrDefault(s => (string)s["codigoVinculacion"] == (string)alta["codigoVinculacion"]);
                ((JArray)store.Data["repartidores"]).Add(new JObject
                {
                    ["celularConfirmado"] = false,
                    ["fechaBaja"] = null,
                    ["MiUsuario"] = new JObject
                    {
                        ["id_sucursal"] = sucursal?["id_sucursal"] ?? Guid.Empty, ["id_usuario"] = id, ["validado"] = false, ["activo"] = true, ["status"] = 1,
                        ["usuario"] = new JObject { ["nombre"] = alta["nombre"], ["correo"] = alta["correo"], ["celular"] = alta["celular"], ["contraseña"] = alta["contraseña"] }
                    },
                    ["Vehiculos"] = new JArray()
                });
                return Ok(new { idSocio = (string)sucursal?["id_sucursal"] ?? Guid.Empty.ToString() });
            }, false);

            On("GET", "/api/Informacion/Catalogos/PrefijosTelefonicos", c => Ok(store.Data["prefijos"]), false);

            On("GET", "/api/Informacion/Socio/ContactoAdministrador/Repartidor/{idSucursal}", c =>
                Ok(List("sucursales").FirstOrDefault(s => (string)s["id_sucursal"] == c["idSucursal"])?["contactos"] ?? new JArray()));

            On("GET", "/api/Informacion/Repartidor/Calificaciones/V2", c =>
                Ok(new JArray(List("calificaciones").Where(r => (int)r["id_repartidor"] == Store.Id(c.Driver)))));

            // Asked by the sign-up page, before there is any session.
            On("GET", "/api/Informacion/Repartidor/DocumentosRequeridos", c => Ok(store.Data["documentosRequeridos"]), false);

            On("GET", "/api/Usuarios/Repartidor/Cuenta/Documento", c =>
                Ok(new JArray(List("documentos").Where(d => (int)d["id_repartidor"] == Store.Id(c.Driver)))));

            On("PUT", "/api/Usuarios/Repartidor/Cuenta/Documento", c =>
                InReview(c.Driver, (int)c.Body["id_tipoDocumento"], c.Body["url"]) ? Ok(true) : Fail(404, "El tipo de documento no existe"));

            On("GET", "/api/Informacion/DeleteMessages/{tipo}", c =>
            {
                string mensaje = (string)store.Data["mensajesBaja"][c["tipo"]];
                return mensaje == null ? Fail(404, "No hay mensaje de ese tipo") : Ok(mensaje);
            }, false);

            // A driver asks to delete the account: it stays usable (status 2) until diasBaja days
            // pass or it is reactivated.
            On("POST", "/api/Usuarios/Cliente/DarBajaRepartidor/Informacion/{idRepartidor}/{password}", c =>
            {
                var driver = store.DriverById(c.Int("idRepartidor"));
                if (driver == null || (string)Store.Usuario(driver)["contraseña"] != c["password"])
                    return Ok(false, "La contraseña es incorrecta");
                driver["fechaBaja"] = store.Now();
                driver["MiUsuario"]["status"] = 2;
                return Ok(true);
            }, false);

            On("GET", "/api/Usuarios/Cliente/Informacion/DiasRestantes/{idCliente}", c =>
            {
                var baja = (DateTime?)store.DriverById(c.Int("idCliente"))?["fechaBaja"];
                if (baja == null)
                    return Fail(404, "La cuenta no está en proceso de baja");
                return Ok(baja.Value.AddDays((int)store.Data["diasBaja"]).ToString("dd/MM/yyyy"));
            }, false);

            On("POST", "/api/Usuarios/Cliente/Reactivar/Informacion/{idRepartidor}", c =>
            {
                var driver = store.DriverById(c.Int("idRepartidor"));
                if (driver == null)
                    return Fail(404, "El repartidor no existe");
                driver["fechaBaja"] = null;
                driver["MiUsuario"]["status"] = 1;
                return Ok(true);
            }, false);

            On("POST", "/api/Core/App/Logs", c =>
            {
                ((JArray)store.Data["logs"]).Add(c.Body ?? JValue.CreateNull());
                return Ok(true);
            }, false);
        }

        /// <summary>
        /// The driver's document of the type now has the file at url, "En revisión"; false when the type does not exist.
        /// </summary>
        bool InReview(JObject driver, int tipo, JToken url)
        {
            var requerido = List("documentosRequeridos").FirstOrDefault(d => (int)d["id"] == tipo);
            if (requerido == null)
                return false;
            var documentos = (JArray)store.Data["documentos"];
            var documento = List("documentos").FirstOrDefault(d => (int)d["id_repartidor"] == Store.Id(driver) && (int)d["id_tipoDocumento"] == tipo);
            if (documento == null)
            {
                documento = new JObject { ["ID"] = documentos.Count + 1, ["id_repartidor"] = Store.Id(driver), ["id_tipoDocumento"] = tipo, ["tipoDocumento"] = requerido["tipoDocumento"] };
                documentos.Add(documento);
            }
            documento["url"] = url;
            documento["id_estatus"] = 1;
            documento["estatus"] = "En revisión";
            documento["comentarioRechazo"] = null;
            return true;
        }

        /// <summary>
        /// The last 10 digits of a phone number, without prefix or separators.
        /// </summary>
        static string Phone(string number)
        {
            string digits = new string((number ?? "").Where(char.IsDigit).ToArray());
            return digits.Length > 10 ? digits.Substring(digits.Length - 10) : digits;
        }

        /// <summary>
        /// The app's version is at least the lowest one accepted for its OS (1 Android, 2 other).
        /// </summary>
        bool VersionOk(string os, string version)
        {
            string minimum = (string)store.Data["versiones"][os ?? ""];
            return minimum != null && Version.TryParse(version, out Version v) && v >= Version.Parse(minimum);
        }

        /// <summary>
        /// What a login answers: the driver, its orders, chats, branch, vehicles and contacts.
        /// </summary>
        JObject UserOf(JObject driver)
        {
            var sucursal = store.SucursalOf(driver);
            return new JObject
            {
                ["MiUsuario"] = driver["MiUsuario"].DeepClone(),
                ["MisPedidos"] = new JArray(OrdersOf(driver).Where(p => (bool)p["PedidoAsignado"])),
                ["EstatusPedidos"] = store.Data["estatusPedidos"].DeepClone(),
                ["MisChats"] = new JArray(ChatsOf(driver).Select(ch => ChatView(ch, driver))),
                ["Sucursal"] = sucursal?["Sucursal"]?.DeepClone(),
                ["Vehiculos"] = driver["Vehiculos"].DeepClone(),
                ["contactoSoporte"] = sucursal?["contactos"]?.DeepClone()
            };
        }

        // ---------------------------------------------------------------- verification codes

        void Codes()
        {
            On("PUT", "/api/Usuarios/Repartidor/CodigoVerificacion/Correo/{correo}/{code}/{name?}", c =>
            {
                store.Keep(c["correo"], c["code"]);
                return Ok(true);
            }, false);

            On("PUT", "/api/Usuarios/GenerarCodigoRecuperacion/V2/{email}", c =>
                store.DriverByCorreo(c["email"]) == null ? Fail(404, "El correo no está registrado") : Ok(store.NewCode(c["email"])), false);

            On("PUT", "/api/Usuarios/CodigoVerificacion/SMS/V3/{email}/{telefono}/{idSocio}", c =>
            {
                var otro = List("repartidores").FirstOrDefault(r => Phone((string)Store.Usuario(r)["celular"]) == Phone(c["telefono"]));
                if (otro != null && otro != store.DriverByCorreo(c["email"]))
                    return Fail(1505, "El número de celular ya está registrado en otra cuenta");
                return Ok(store.NewCode(c["email"]));
            }, false);

            // Three calls share this shape: {correo}/{celular} and {celular}/{idSocio} ask for a
            // code (answered), {idUsuario}/{code} hands over one the phone generated.
            On("PUT", "/api/Usuarios/CodigoVerificacion/SMS/{a}/{b}", c =>
            {
                if (c["a"].Contains('@'))
                    return Ok(store.NewCode(c["a"]));
                if (Guid.TryParse(c["b"], out _))
                    return Ok(store.NewCode(c["a"]));
                var driver = store.DriverById(c.Int("a"));
                if (driver == null)
                    return Fail(404, "El repartidor no existe");
                store.Keep((string)Store.Usuario(driver)["correo"], c["b"]);
                return Ok(true);
            }, false);

            On("PUT", "/api/Usuarios/ValidarCodigo", c =>
            {
                string correo = (string)c.Body["correo"];
                var codigo = store.LiveCode(correo) ?? store.LiveCode((string)c.Body["celular"]);
                bool valido = codigo != null && codigo.Valor == (string)c.Body["codigoVerificacion"];
                return Ok(new { valido, correo });
            }, false);

            Func<Call, JObject> activar = c =>
            {
                var driver = store.DriverByCorreo((string)c.Body["correo"]);
                if (driver == null)
                    return Fail(404, "El correo no está registrado");
                // Without a code the phone itself checked the SMS (Firebase).
                string code = (string)c.Body["codigoVerificacion"];
                if (code != null && store.LiveCode((string)c.Body["correo"])?.Valor != code)
                    return Ok(false, "El código ingresado es incorrecto o ha expirado");
                store.Codigos.Remove((string)c.Body["correo"]);
                driver["celularConfirmado"] = true;
                if (!string.IsNullOrEmpty((string)c.Body["celular"]))
                    Store.Usuario(driver)["celular"] = c.Body["celular"];
                return Ok(true);
            };
            On("PUT", "/api/Usuarios/Cuenta/ActivarCuenta/V2", activar, false);
            On("PUT", "/api/Usuarios/Cuenta/ActivarCuenta/{idSocio}", activar, false);

            Func<Call, JObject> recuperar = c =>
            {
                string correo = (string)c.Body["correo"];
                var driver = store.DriverByCorreo(correo);
                if (driver == null)
                    return Fail(404, "El correo no está registrado");
                // Without a code it was checked before: by the phone itself (SMS, Firebase) or by ValidarCodigo.
                string code = (string)c.Body["codigo"];
                if (code != null && store.LiveCode(correo)?.Valor != code)
                    return Ok(false, "El código ingresado es incorrecto o ha expirado");
                store.Codigos.Remove(correo);
                Store.Usuario(driver)["contraseña"] = c.Body["nuevaContraseña"];
                return Ok(true);
            };
            On("PUT", "/api/Usuarios/Repartidor/RecuperarContraseña", recuperar, false);
            On("PUT", "/api/Usuarios/RecuperarContraseña", recuperar, false);

            On("GET", "/api/Usuarios/TiempoEspera", c => Ok((int)store.Data["tiempoEspera"]), false);
        }

        // ---------------------------------------------------------------- orders

        /// <summary>
        /// The driver's next list: the branch's orders nobody took yet and the ones he took, not
        /// delivered; PedidoAsignado says which.
        /// </summary>
        IEnumerable<JObject> OrdersOf(JObject driver)
        {
            return List("pedidos")
                .Where(p => Store.SameBranch(p, driver) && (int)p["id_estatus"] < 11 && (int)p["id_estatus"] != 2
                    && (Store.AssignedTo(p) == null || Store.AssignedTo(p) == Store.Id(driver)))
                .Select(p =>
                {
                    var view = (JObject)p.DeepClone();
                    view["PedidoAsignado"] = Store.AssignedTo(p) == Store.Id(driver);
                    return view;
                });
        }

        string EstatusName(int id) => (string)List("estatusPedidos").FirstOrDefault(e => (int)e["ID"] == id)?["estatus"];

        void SetEstatus(JObject pedido, int estatus)
        {
            pedido["id_estatus"] = estatus;
            pedido["InfoEstatusActual"] = new JObject { ["ID"] = estatus, ["estatus"] = EstatusName(estatus) };
            if (estatus == 6)
                pedido["fecha_listo"] = store.Now();
        }

        /// <summary>
        /// The order when it is assigned to the call's driver; else the answer that refuses it.
        /// </summary>
        JObject MyOrder(Call c, int id, out JObject refusal)
        {
            var pedido = store.Pedido(id);
            refusal = pedido == null ? Fail(404, "El pedido no existe")
                : Store.AssignedTo(pedido) != Store.Id(c.Driver) ? Fail(403, "El pedido no está asignado a este repartidor") : null;
            return refusal == null ? pedido : null;
        }

        void Orders()
        {
            On("GET", "/api/Informacion/Repartidor/PedidosProximos", c => Ok(new JArray(OrdersOf(c.Driver))));

            On("GET", "/api/Informacion/Repartidor/PedidosCostoEnvio/{id}", c =>
            {
                var pedido = store.Pedido(c.Int("id"));
                return pedido == null ? Fail(404, "El pedido no existe") : Ok(pedido["pedidoPago"]?["costoEnvio"]);
            });

            On("PUT", "/api/Core/Repartidor/Pedido/AceptarPedido", c =>
            {
                int id = (int)c.Body["IdPedido"];
                var pedido = store.Pedido(id);
                if (pedido == null || !Store.SameBranch(pedido, c.Driver))
                    return Fail(404, "El pedido no existe");
                if (Store.AssignedTo(pedido) != null)
                    return Ok(false, Store.AssignedTo(pedido) == Store.Id(c.Driver) ? "Ya tienes asignado este pedido" : "El pedido ya fue asignado a otro repartidor");
                if ((int)pedido["id_estatus"] >= 7 || (int)pedido["id_estatus"] == 2)
                    return Ok(false, "El pedido ya no está disponible");

                var vehiculo = ((JArray)c.Driver["Vehiculos"]).FirstOrDefault(v => (bool)v["activo"]);
                pedido["id_socio_reparto"] = Store.Id(c.Driver);
                pedido["Entrega"] = new JObject
                {
                    ["id_sucursal"] = pedido["id_sucursal"], ["id_pedido"] = id, ["id_repartidor"] = Store.Id(c.Driver),
                    ["idVehiculo"] = (string)vehiculo?["ID"], ["repartidorCalificacion"] = 0
                };
                if ((int)pedido["id_estatus"] < 4)
                    SetEstatus(pedido, 4);
                OpenChats(pedido, c.Driver, 1);
                string log = $"El pedido {id} te fue asignado";
                store.Raise("RefreshNextOrders", id, by: c.Driver);
                store.Raise("RefreshOrdersPreasignacion", id, by: c.Driver);
                store.Raise("RefreshOrdersAcepted", JsonConvert.SerializeObject(new { Result = true, StatusCode = 200, Log = log }), c.Driver);
                return Ok(true, log);
            });

            On("POST", "/api/Core/Pedido/CambiarEstatus", c =>
            {
                var pedido = MyOrder(c, (int)c.Body["id_pedido"], out JObject refusal);
                if (pedido == null)
                    return refusal;
                int estatus = (int)c.Body["id_estatus"];
                if (estatus <= (int)pedido["id_estatus"] || EstatusName(estatus) == null)
                    return Fail(400, $"El pedido ya está en «{EstatusName((int)pedido["id_estatus"])}»");
                SetEstatus(pedido, estatus);
                ((JArray)store.Data["posiciones"]).Add(new JObject { ["id_repartidor"] = Store.Id(c.Driver), ["id_pedido"] = pedido["ID"], ["lat"] = c.Body["lat"], ["lng"] = c.Body["lng"], ["fecha"] = store.Now() });
                foreach (string e in new[] { "RefreshOrders", "RefreshInfoOrders", "RefreshInProgressOrders", "UpdatePinHome" })
                    store.Raise(e, pedido["ID"], by: c.Driver);
                return Ok(true);
            });

            On("PUT", "/api/Core/PedidoPago/PagoEfectivo/Repartidor", c =>
            {
                var pedido = MyOrder(c, (int)c.Body["id_pedido"], out JObject refusal);
                if (pedido == null)
                    return refusal;
                decimal total = (decimal)pedido["total"], pagadoCon = (decimal)c.Body["pagadoCon"], propina = (decimal)c.Body["propina"];
                if (pagadoCon < total)
                    return Ok(false, "El monto recibido es menor al total del pedido");
                var pago = (JObject)pedido["pedidoPago"];
                pago["pagadoCon"] = pagadoCon;
                pago["cambioEntregado"] = c.Body["cambioEntregado"];
                pago["propina"] = propina;
                pago["totalPagado"] = total + propina;
                pago["fechaPago"] = store.Now();
                pago["quienRecibe"] = c.Body["quienRecibe"];
                store.Raise("RefreshInfoOrders", pedido["ID"], by: c.Driver);
                return Ok(true);
            });

            On("PUT", "/api/Core/PedidoPago/Propina/Repartidor", c =>
            {
                var pedido = MyOrder(c, (int)c.Body["id_pedido"], out JObject refusal);
                if (pedido == null)
                    return refusal;
                if ((decimal)c.Body["propina"] < 0)
                    return Ok(false, "La propina no puede ser negativa");
                pedido["pedidoPago"]["propina"] = c.Body["propina"];
                pedido["pedidoPago"]["quienRecibe"] = c.Body["quienRecibe"];
                store.Raise("RefreshInfoOrders", pedido["ID"], by: c.Driver);
                return Ok(true);
            });

            On("POST", "/api/Core/Pedido/CalificacionCliente/Repartidor", c =>
            {
                var pedido = MyOrder(c, (int)c.Body["id_pedido"], out JObject refusal);
                if (pedido == null)
                    return refusal;
                int calificacion = (int)c.Body["clienteCalificacion"];
                if (calificacion < 1 || calificacion > 10)
                    return Ok(false, "La calificación va de 1 a 10");
                if (pedido["CalificacionPedido"] != null)
                    return Ok(false, "El cliente ya fue calificado");
                pedido["CalificacionPedido"] = new JObject
                {
                    ["id_sucursal"] = pedido["id_sucursal"], ["id_pedido"] = pedido["ID"],
                    ["clienteCalificacion"] = calificacion, ["clienteComentario"] = c.Body["comentario"]
                };
                return Ok(true);
            });

            On("POST", "/api/Core/Pedido/Historico/{idSucursal}/{idUsuario}/{inicio}/{fin?}", c =>
                Ok(new JArray(Delivered("pedidos", c, 11).Select(p => new JObject
                {
                    ["id_sucursal"] = p["id_sucursal"], ["id_pedido"] = p["ID"], ["id_repartidor"] = p["Entrega"]["id_repartidor"],
                    ["idVehiculo"] = p["Entrega"]["idVehiculo"], ["Pedido"] = p.DeepClone(), ["CalificacionPedido"] = p["CalificacionPedido"]?.DeepClone()
                }))));

            On("POST", "/api/Core/Repartidor/Notificacion/Llamada/{idPedido}", c =>
            {
                var pedido = MyOrder(c, c.Int("idPedido"), out JObject refusal);
                if (pedido == null)
                    return refusal;
                ((JArray)store.Data["llamadas"]).Add(new JObject { ["id_pedido"] = pedido["ID"], ["id_repartidor"] = Store.Id(c.Driver), ["fecha"] = store.Now() });
                return Ok(true);
            });
        }

        /// <summary>
        /// The items of a history call: delivered by {idUsuario}, created between {inicio} and {fin}.
        /// </summary>
        IEnumerable<JObject> Delivered(string list, Call c, int entregado)
        {
            DateTime inicio = DateTime.Parse(c["inicio"]), fin = c["fin"] == null ? DateTime.MaxValue : DateTime.Parse(c["fin"]).AddDays(1);
            return List(list).Where(i => (int)i["id_estatus"] == entregado && Store.AssignedTo(i) == c.Int("idUsuario")
                && (DateTime)i["fechaCreacion"] >= inicio && (DateTime)i["fechaCreacion"] < fin);
        }

        // ---------------------------------------------------------------- errand services

        JObject MyService(Call c, long id, out JObject refusal)
        {
            var servicio = store.Servicio(id);
            refusal = servicio == null ? Fail(404, "El servicio no existe")
                : Store.AssignedTo(servicio) != Store.Id(c.Driver) ? Fail(403, "El servicio no está asignado a este repartidor") : null;
            return refusal == null ? servicio : null;
        }

        void ServiceStatus(JObject servicio, int estatus, string nombre, JObject by)
        {
            servicio["id_estatus"] = estatus;
            ((JArray)(servicio["Estatus"] ?? (servicio["Estatus"] = new JArray()))).Add(new JObject
            {
                ["id_servicio"] = servicio["id_servicio"], ["id_estatus"] = estatus, ["estatus"] = nombre, ["fechaRegistro"] = store.Now()
            });
            foreach (string e in new[] { "RefreshNextOrders", "RefreshOrdersPreasignacion", "RefreshOrders", "RefreshInProgressOrders" })
                store.Raise(e, servicio["id_servicio"], by: by);
        }

        void Services()
        {
            On("GET", "/api/Informacion/Repartidor/Servicios/ServiciosProximos", c =>
                Ok(new JArray(List("servicios").Where(s => Store.SameBranch(s, c.Driver)
                    && ((Store.AssignedTo(s) == null && (int)s["id_estatus"] == 1) || (Store.AssignedTo(s) == Store.Id(c.Driver) && (int)s["id_estatus"] < 9))))));

            On("PUT", "/api/Core/Repartidor/Servicio/AceptarServicio/{idServicio}/{idRepartidor}/{idCliente}/{idTipoServicio}", c =>
            {
                var servicio = store.Servicio(c.Int("idServicio"));
                if (servicio == null || (int)servicio["id_cliente"] != c.Int("idCliente") || !Store.SameBranch(servicio, c.Driver))
                    return Fail(404, "El servicio no existe");
                if (c.Int("idRepartidor") != Store.Id(c.Driver))
                    return Fail(403, "El repartidor no es el de la sesión");
                if (Store.AssignedTo(servicio) != null || (int)servicio["id_estatus"] != 1)
                    return Ok(false, "El servicio ya fue aceptado por otro repartidor");
                var vehiculo = ((JArray)c.Driver["Vehiculos"]).FirstOrDefault(v => (bool)v["activo"]);
                servicio["Entrega"] = new JObject { ["id_servicio"] = servicio["id_servicio"], ["id_repartidor"] = Store.Id(c.Driver), ["id_vehiculo"] = vehiculo?["ID"] ?? 0 };
                ServiceStatus(servicio, 3, "Favor aceptado", c.Driver);
                OpenChats(servicio, c.Driver, 2);
                return Ok(true, "El servicio te fue asignado");
            });

            On("PUT", "/api/Core/Repartidor/Servicio/Favor/CambiarEstatus/{idServicio}/{idEstatus}/{idCliente}/{idTipoServicio}", c =>
            {
                var servicio = MyService(c, c.Int("idServicio"), out JObject refusal);
                if (servicio == null)
                    return refusal;
                int estatus = c.Int("idEstatus");
                if (estatus <= (int)servicio["id_estatus"] || estatus > 9)
                    return Fail(400, "El servicio ya pasó por ese estatus");
                ServiceStatus(servicio, estatus, new[] { "", "Nuevo favor", "Cancelado", "Favor aceptado", "En camino a la compra", "En el lugar de la compra",
                    "Productos recolectados", "En camino al destino", "En el destino", "Entregado" }[estatus], c.Driver);
                return Ok(true);
            });

            On("PUT", "/api/Core/Repartidor/Servicio/Favor/CalificarCliente", c =>
            {
                var servicio = MyService(c, (long)c.Body["idServicio"], out JObject refusal);
                if (servicio == null)
                    return refusal;
                int calificacion = (int)c.Body["Calificacion"];
                if (calificacion < 1 || calificacion > 10)
                    return Ok(false, "La calificación va de 1 a 10");
                var calificaciones = (JArray)(servicio["Calificaciones"] ?? (servicio["Calificaciones"] = new JArray()));
                if (calificaciones.Any(r => (string)r["tipoCalificacion"] == "Cliente"))
                    return Ok(false, "El cliente ya fue calificado");
                calificaciones.Add(new JObject
                {
                    ["ID"] = calificaciones.Count + 1, ["id_servicio"] = servicio["id_servicio"], ["id_tipo_servicio"] = c.Body["tipoServicio"],
                    ["id_tipo_calificacion"] = 2, ["tipoCalificacion"] = "Cliente", ["calificacion"] = calificacion, ["comentario"] = c.Body["comentario"]
                });
                return Ok(true);
            });

            On("PUT", "/api/Core/Repartidor/Servicio/ActualizarCostosFinales", c =>
            {
                var servicio = MyService(c, (long)c.Body["idServicio"], out JObject refusal);
                if (servicio == null)
                    return refusal;
                var pago = (JObject)(servicio["Pago"] ?? (servicio["Pago"] = new JObject()));
                foreach (string field in new[] { "propina", "pagadoCon", "cambioEntregado", "quienRecibe" })
                    pago[field] = c.Body[field];
                pago["fechaPago"] = store.Now();
                pago["pagado"] = true;
                store.Raise("RefreshInfoOrders", servicio["id_servicio"], by: c.Driver);
                return Ok(true);
            });

            On("POST", "/api/Core/Repartidor/Servicio/Historico/{idUsuario}/{inicio}/{fin?}", c =>
                Ok(new JArray(Delivered("servicios", c, 9).Select(s =>
                {
                    // The app reads the errand itself from the delivery (Servicio.ServicioEntrega.Servicio).
                    var entrega = (JObject)s["Entrega"].DeepClone();
                    entrega["Servicio"] = s.DeepClone();
                    return entrega;
                }))));
        }

        // ---------------------------------------------------------------- chats

        /// <summary>
        /// Chats of the orders and services assigned to the driver.
        /// </summary>
        IEnumerable<JObject> ChatsOf(JObject driver)
        {
            int id = Store.Id(driver);
            return List("chats").Where(ch =>
                (ch["id_pedido"]?.Type == JTokenType.Integer && Store.AssignedTo(store.Pedido((int)ch["id_pedido"]) ?? new JObject()) == id)
                || (ch["id_servicio"]?.Type == JTokenType.Integer && Store.AssignedTo(store.Servicio((long)ch["id_servicio"]) ?? new JObject()) == id));
        }

        /// <summary>
        /// On accepting an order or service: its two chats, 1 with the client and 2 with the
        /// branch's administrator.
        /// </summary>
        void OpenChats(JObject item, JObject driver, int tipoServicio)
        {
            var chats = (JArray)store.Data["chats"];
            string key = tipoServicio == 1 ? "id_pedido" : "id_servicio";
            string id = (string)item[tipoServicio == 1 ? "ID" : "id_servicio"];
            foreach (int tipo in new[] { 1, 2 })
            {
                if (List("chats").Any(ch => (string)ch[key] == id && (int)ch["tipoChat"] == tipo))
                    continue;
                chats.Add(new JObject
                {
                    ["ID"] = List("chats").Max(ch => (int)ch["ID"]) + 1, ["id_pedido"] = tipoServicio == 1 ? item["ID"] : null,
                    ["id_tipo_servicio"] = tipoServicio, ["id_servicio"] = tipoServicio == 1 ? null : item["id_servicio"],
                    ["id_sucursal_negocio"] = item["id_sucursal"], ["id_sucursal_reparto"] = item["id_sucursal_reparto"], ["activo"] = true,
                    ["tipoChat"] = tipo, ["tipoChatDescripcion"] = tipo == 1 ? "Cliente" : "Administrador", ["fechaCreacion"] = store.Now(),
                    ["idEstatusPedido"] = item["id_estatus"],
                    ["Integrantes"] = new JArray(new JObject { ["Id"] = Store.Id(driver) }, new JObject { ["Id"] = tipo == 1 ? item["id_cliente"] : store.Data["idAdministrador"] }),
                    ["mensajes"] = new JArray()
                });
            }
        }

        static IEnumerable<JObject> Unread(JObject chat, JObject driver) =>
            chat["mensajes"].Children<JObject>().Where(m => !(bool)m["visto"] && (int)m["id_remitente"] != Store.Id(driver));

        static JObject Message(JObject m)
        {
            var view = (JObject)m.DeepClone();
            view.Remove("visto");
            return view;
        }

        static JObject ChatView(JObject chat, JObject driver)
        {
            var view = (JObject)chat.DeepClone();
            view.Remove("mensajes");
            var last = chat["mensajes"].Children<JObject>().LastOrDefault();
            view["ultimoMensaje"] = last == null ? null : Message(last);
            view["mensajesNuevos"] = Unread(chat, driver).Count();
            return view;
        }

        void Chats()
        {
            On("GET", "/api/Informacion/Repartidor/Chat/Chats", c => Ok(new JArray(ChatsOf(c.Driver).Select(ch => ChatView(ch, c.Driver)))));

            On("GET", "/api/Core/Chat/Repartidor/Servicio/{idOrder}/{idTypeService}", c =>
            {
                string key = c.Int("idTypeService") == 1 ? "id_pedido" : "id_servicio";
                return Ok(new JArray(ChatsOf(c.Driver).Where(ch => (string)ch[key] == c["idOrder"]).Select(ch => ChatView(ch, c.Driver))));
            });

            On("GET", "/api/Informacion/Repartidor/Chat/Mensajes/{idChat}/{idLastMsj}", c =>
            {
                var chat = ChatsOf(c.Driver).FirstOrDefault(ch => (int)ch["ID"] == c.Int("idChat"));
                if (chat == null)
                    return Fail(404, "El chat no existe");
                return Ok(new JArray(chat["mensajes"].Children<JObject>().Where(m => (int)m["ID"] > c.Int("idLastMsj")).Select(Message)));
            });

            On("GET", "/api/Informacion/Repartidor/Chat/Chats/MensajesNuevos", c => Ok(ChatsOf(c.Driver).Sum(ch => Unread(ch, c.Driver).Count())));

            On("GET", "/api/Informacion/Repartidor/chat/{idPedido}/MensajesNuevos", c =>
                Ok(new JArray(ChatsOf(c.Driver).Where(ch => (string)ch["id_pedido"] == c["idPedido"] && Unread(ch, c.Driver).Any())
                    .Select(ch => new JObject { ["tipoChat"] = ch["tipoChat"] }))));

            On("POST", "/api/Core/Chat/Repartidor/EnviarMensaje", c =>
            {
                var chat = ChatsOf(c.Driver).FirstOrDefault(ch => (int)ch["ID"] == (int)c.Body["id_chat"]);
                if (chat == null)
                    return Fail(404, "El chat no existe");
                var mensajes = (JArray)chat["mensajes"];
                int id = List("chats").SelectMany(ch => ch["mensajes"]).Select(m => (int)m["ID"]).DefaultIfEmpty(0).Max() + 1;
                mensajes.Add(new JObject
                {
                    ["ID"] = id, ["id_chat"] = chat["ID"], ["id_remitente"] = Store.Id(c.Driver), ["mensaje"] = c.Body["mensaje"],
                    ["fechaCreacion"] = store.Now(), ["visto"] = false,
                    ["latitud"] = c.Body["latitud"], ["longitud"] = c.Body["longitud"],
                    ["files"] = new JArray((c.Body["files"] as JArray ?? new JArray()).Select((f, i) => new JObject { ["ID"] = i + 1, ["id_mensaje"] = id, ["fileUrl"] = f }))
                });
                // To every app, the sender's too: its open chat shows a call's notice only by this (ChatAndroid).
                foreach (string e in new[] { "UpdateChat", "UpdateChatList", "UpdateIndicatorHome", "UpdateIndicatorEndOrder" })
                    store.Raise(e, chat["ID"]);
                return Ok(true);
            });

            On("PUT", "/api/Core/Chat/Repartidor/MensajeVisto", c =>
            {
                var ids = c.Read<List<int>>() ?? new List<int>();
                foreach (var m in ChatsOf(c.Driver).SelectMany(ch => Unread(ch, c.Driver)).Where(m => ids.Contains((int)m["ID"])).ToList())
                    m["visto"] = true;
                store.Raise("UpdateIndicatorHome", Store.Id(c.Driver), c.Driver);
                return Ok(true);
            });

            On("GET", "/api/Informacion/Repartidor/Chat/ClientePedido/{idOrder}", c =>
            {
                var pedido = store.Pedido(c.Int("idOrder"));
                var cliente = pedido == null ? null : List("clientes").FirstOrDefault(cl => (int)cl["id_cliente"] == (int)pedido["id_cliente"]);
                return cliente == null ? Fail(404, "El pedido no existe") : Ok(cliente["usuario"]);
            });
        }

        // ---------------------------------------------------------------- uploads

        void Files()
        {
            On("POST", "/api/Archivos/{carpeta}/{archivo}", c =>
            {
                if (c.File == null)
                    return Fail(400, "No se recibió el archivo");
                string ruta = $"Archivos/{c["carpeta"]}/{Path.GetFileName(c["archivo"])}";
                Directory.CreateDirectory(Path.Combine(store.Uploads, c["carpeta"]));
                using (var file = File.Create(Path.Combine(store.Uploads, c["carpeta"], Path.GetFileName(c["archivo"]))))
                    c.File.CopyTo(file);
                // Sign-up uploads, before there is a session, the photo as {correo}.jpg and each document as
                // {correo}_{idTipo}.pdf: they are that driver's photo and documents.
                string nombre = Path.GetFileNameWithoutExtension(c["archivo"]);
                int guion = nombre.LastIndexOf('_');
                if (c["carpeta"] == "Repartidores" && store.DriverByCorreo(nombre) is JObject driver)
                    driver["MiUsuario"]["foto"] = ruta;
                if (c["carpeta"] == "DocumentosRepartidor" && guion > 0 && int.TryParse(nombre.Substring(guion + 1), out int tipo)
                    && store.DriverByCorreo(nombre.Substring(0, guion)) is JObject dueño)
                    InReview(dueño, tipo, ruta);
                return Ok(ruta);
            }, false);
        }

        // ---------------------------------------------------------------- the other parties' apps

        /// <summary>
        /// The plainest stand-ins for the apps of the client, the administrator and the business, whose calls the
        /// real server takes: what they send reaches the driver's app. They ask no session.
        /// </summary>
        void OtherParties()
        {
            // The client's or the administrator's app: a member of the chat other than its driver writes to it
            // ({"id_chat":1,"id_remitente":501,"mensaje":"..."}); the chat's driver is told.
            On("POST", "/api/Integrante/Chat/EnviarMensaje", c =>
            {
                var chat = store.Chat((int)c.Body["id_chat"]);
                if (chat == null)
                    return Fail(404, "El chat no existe");
                int remitente = (int)c.Body["id_remitente"];
                var driver = chat["Integrantes"].Select(i => store.DriverById((int)i["Id"])).FirstOrDefault(r => r != null);
                if (!chat["Integrantes"].Any(i => (int)i["Id"] == remitente) || remitente == Store.Id(driver))
                    return Fail(403, "El remitente no es el cliente ni el administrador del chat");
                ((JArray)chat["mensajes"]).Add(new JObject
                {
                    ["ID"] = List("chats").SelectMany(ch => ch["mensajes"]).Select(m => (int)m["ID"]).DefaultIfEmpty(0).Max() + 1,
                    ["id_chat"] = chat["ID"], ["id_remitente"] = remitente, ["mensaje"] = c.Body["mensaje"],
                    ["fechaCreacion"] = store.Now(), ["visto"] = false, ["files"] = new JArray()
                });
                foreach (string e in new[] { "UpdateChat", "UpdateChatList", "UpdateIndicatorHome", "UpdateIndicatorEndOrder" })
                    store.Raise(e, chat["ID"], driver);
                return Ok(true);
            }, false);

            // The business's app: it moves one of its orders up to ready, 6 ({"id_pedido":101,"id_estatus":6});
            // every driver's app is told.
            On("PUT", "/api/Negocio/Pedido/CambiarEstatus", c =>
            {
                var pedido = store.Pedido((int)c.Body["id_pedido"]);
                if (pedido == null)
                    return Fail(404, "El pedido no existe");
                int estatus = (int)c.Body["id_estatus"];
                if (estatus <= (int)pedido["id_estatus"] || estatus > 6)
                    return Fail(400, $"El pedido está en «{EstatusName((int)pedido["id_estatus"])}»: el negocio solo lo lleva hasta «{EstatusName(6)}»");
                SetEstatus(pedido, estatus);
                foreach (string e in new[] { "RefreshOrders", "RefreshNextOrders", "RefreshInfoOrders", "RefreshInProgressOrders", "UpdatePinHome" })
                    store.Raise(e, pedido["ID"]);
                return Ok(true);
            }, false);
        }
    }
}
