/*
 * Wraps the driver app's server endpoints as static async methods that build a URL from
 * ApiServices.URL plus route segments and hand it to one shared helper per HTTP verb (GetBase,
 * PostBase, PutBase, DeleteBase) or straight to ApiServices. Each result is a nested Transaction:
 * the outer one comes from the transport call and the inner one is the payload the server
 * returned. The verb helpers check the inner StatusCode, and when the outer call succeeded but the
 * inner status is 0 they treat it as an expired session. In that case they broadcast "LogOut"
 * through MessagingCenter, mark the outer status 0 and post a device log. Several routes read
 * static state from DataApplication (IdSocio, DataUser.MiUsuario), so that state must be filled
 * in, normally by login, before those methods run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ValleTo.Clases;
using ValleTo.Models;
using ValleTo.Models.Calificaciones;
using ValleTo.Models.Chat;
using ValleTo.Models.CodigosValidacion;
using static ValleTo.Models.Documents;
using static ValleTo.Models.Estatus;
using static ValleTo.Models.Pagos;
using static ValleTo.Models.Positions;
using static ValleTo.Models.Servicio;
using ValleTo.Services;
using Xamarin.Forms;

namespace ValleTo.Controllers
{
    /// <summary>
    /// Holds no instance state; every member is static and the only shared data comes from
    /// ApiServices.URL and DataApplication.
    /// </summary>
    public class ApiCalls
    {
        /// <summary>
        /// OS and versionLast are concatenated into the path without escaping, so a value
        /// containing '/' or '?' changes the route.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> GetVersion(string OS, string versionLast)
        {
            return await GetBase<bool>(ApiServices.URL + "/api/Informacion/Repartidor/App/UltimaVersion/" + OS + "/" + versionLast);
        }

        /// <summary>
        /// The linking code becomes a raw path segment; the inner Transaction carries the partner
        /// id as a string.
        /// </summary>
        public static async Task<Transaction<Transaction<string>>> GetIdSocioByCode(string codigoVinculacion)
        {
            return await GetBase<string>(ApiServices.URL + "/api/Usuarios/Repartidor/idSocio/" + codigoVinculacion);
        }
        /// <summary>
        /// Goes through GetBase, so an expired session here also triggers the LogOut broadcast.
        /// </summary>
        internal static async Task<Transaction<Transaction<List<PrefijosTelefonicos>>>> PrefijosTelefonicos()
        {
            return await GetBase<List<PrefijosTelefonicos>>(ApiServices.URL + "/api/Informacion/Catalogos/PrefijosTelefonicos");
        }

        /// <summary>
        /// Sends the credentials as the PUT body; the User comes back inside the inner Transaction.
        /// </summary>
        public static async Task<Transaction<Transaction<User>>> Login(Login login)
        {
            return await PutBase<User>(ApiServices.URL + "/api/Usuarios/Repartidor/LogIn", login);
        }

        public static async Task<Transaction<Transaction<bool>>> LogOut(LogOut logOut)
        {
            // Overwrites whatever id_socio the caller set with DataApplication.IdSocio; this
            // mutates the caller's object, not a copy.
            logOut.id_socio = DataApplication.IdSocio;
            return await PutBase<bool>(ApiServices.URL + "/api/Usuarios/Repartidor/Cuenta/LogOut", logOut);
        }

        public static async Task<Transaction<Transaction<bool>>> GetSesionActiva()
        {
            return await GetBase<bool>(ApiServices.URL + "/api/Usuarios/ValidateSession");
        }

        /// <summary>
        /// The bool interpolates as "True" or "False", and a null idVehicle leaves an empty last
        /// segment, e.g. false with null gives ".../Disponibilidad/False/". The PUT carries no
        /// body.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> UpdateDisponibility(bool disponibility, long? idVehicle)
        {
            return await PutBase<bool>($"{ApiServices.URL}/api/Usuarios/Repartidor/Disponibilidad/{disponibility}/{idVehicle}", null);
        }

        public static async Task<Transaction<Transaction<bool>>> SendCurrrentPosition(RepartidorUltimaUbicacion repartidorUltimaUbicacion)
        {
            // Position data travels in the POST body; the inner bool reports the server's answer.
            return await PostBase<bool>(ApiServices.URL + "/api/Core/Posicion/RepartidorDisponible", repartidorUltimaUbicacion);
        }
        public static async Task<Transaction<Transaction<List<Pedido>>>> GetPedidos()
        {
            // No parameters: the server identifies the driver from the request itself, so this
            // depends on whatever session ApiServices attaches.
            return await GetBase<List<Pedido>>(ApiServices.URL + "/api/Informacion/Repartidor/PedidosProximos");
        }

        /// <summary>
        /// The order id and new status live inside CambioEstatus; the inner status 0 check in
        /// PostBase still applies.
        /// </summary>
        public static async Task<Transaction<Transaction<bool>>> ChangeEstatusOrder(CambioEstatus cambioEstatus)
        {
            return await PostBase<bool>(ApiServices.URL + "/api/Core/Pedido/CambiarEstatus", cambioEstatus);
        }

        /// <summary>
        /// The inner result is decimal?, so a null cost is a valid answer distinct from a failed
        /// call.
        /// </summary>
        public static async Task<Transaction<Transaction<decimal?>>> getCostoEnvio(int id_pedido)
        {
            return await GetBase<decimal?>($"{ApiServices.URL}/api/Informacion/Repartidor/PedidosCostoEnvio/{id_pedido}");
        }

        public static async Task<Transaction<Transaction<bool>>> SendRateOrder(Calificacion calificacion)
        {
            return await PostBase<bool>(ApiServices.URL + "/api/Core/Pedido/CalificacionCliente/Repartidor", calificacion);
        }
        public static async Task<Transaction<Transaction<bool>>> SendPaymentCash(UpdatePago updatePago)
        {
            return await PutBase<bool>(ApiServices.URL + "/api/Core/PedidoPago/PagoEfectivo/Repartidor", updatePago);
        }

        public static async Task<Transaction<Transaction<bool>>> SendPaymentCard(UpdatePropina updatePropina)
        {
            return await PutBase<bool>(ApiServices.URL + "/api/Core/PedidoPago/Propina/Repartidor", updatePropina);
        }

        /// <summary>
        /// Uses POST with a null body because every filter is in the path. id_sucursal and
        /// id_usuario come from DataApplication.DataUser.MiUsuario, which must be non-null. A null
        /// endDate leaves a trailing slash, e.g. startDate "A" gives ".../{id_usuario}/A/".
        /// </summary>
        public static async Task<Transaction<Transaction<List<Historico>>>> GetHistoricOrders(string startDate, string endDate = null)
        {
            return await PostBase<List<Historico>>($"{ApiServices.URL}/api/Core/Pedido/Historico/{DataApplication.DataUser.MiUsuario.id_sucursal}/{DataApplication.DataUser.MiUsuario.id_usuario}/{startDate}/{endDate}", null);
        }

        public static async Task<Transaction<Transaction<bool>>> AceptOrder(AceptarPedidoRepartidor aceptarPedidoRepartidor)
        {
            // The acceptance details go in the PUT body, unlike AceptService below, which puts
            // everything in the path.
            return await PutBase<bool>(ApiServices.URL + "/api/Core/Repartidor/Pedido/AceptarPedido", aceptarPedidoRepartidor);
        }

        //METODOS PARA SERVICIOS A FAVOR REPARTIDOR

        public static async Task<Transaction<Transaction<List<ServicioInfo>>>> GetServices()
        {
            // Same pattern as GetPedidos but for services; it relies on the session, not on a
            // driver id.
            return await GetBase<List<ServicioInfo>>(ApiServices.URL + "/api/Informacion/Repartidor/Servicios/ServiciosProximos");
        }

        public static async Task<Transaction<Transaction<bool>>> AceptService(int idServicio, int idRepartidor, int idCliente, int idTipoServicio)
        {
            // All four ids are placed in the path in this fixed order and the PUT body is null, so
            // swapping arguments silently targets a different record.
            return await PutBase<bool>($"{ApiServices.URL}/api/Core/Repartidor/Servicio/AceptarServicio/{idServicio}/{idRepartidor}/{idCliente}/{idTipoServicio}", null);
        }

        public static async Task<Transaction<Transaction<bool>>> ChangeEstatusService(int idServicio, int idEstatus, int idCliente, int idTipoServicio)
        {
            // Same argument order as AceptService, with idEstatus in place of the driver id.
            return await PutBase<bool>($"{ApiServices.URL}/api/Core/Repartidor/Servicio/Favor/CambiarEstatus/{idServicio}/{idEstatus}/{idCliente}/{idTipoServicio}", null);
        }

        public static async Task<Transaction<Transaction<bool>>> SendRateService(CalificacionRepartidorACliente calificacion)
        {
            // The rating object is the PUT body; unlike SendRateOrder, this uses PUT, not POST.
            return await PutBase<bool>(ApiServices.URL + "/api/Core/Repartidor/Servicio/Favor/CalificarCliente", calificacion);
        }

        public static async Task<Transaction<Transaction<bool>>> SendCostsService(PagosFinalizarServicio pagosFinalizarServicio)
        {
            // Final costs go in the body; the inner bool is the server's confirmation.
            return await PutBase<bool>(ApiServices.URL + "/api/Core/Repartidor/Servicio/ActualizarCostosFinales", pagosFinalizarServicio);
        }

        public static async Task<Transaction<Transaction<List<Servicio.ServicioEntrega>>>> GetHistoricServices(string startDate, string endDate = null)
        {
            // Like GetHistoricOrders but keyed only by id_usuario; a null endDate again leaves an
            // empty last segment.
            return await PostBase<List<Servicio.ServicioEntrega>>($"{ApiServices.URL}/api/Core/Repartidor/Servicio/Historico/{DataApplication.DataUser.MiUsuario.id_usuario}/{startDate}/{endDate}", null);
        }

        public static async Task<Transaction<Transaction<List<ChatInfo>>>> GetChatList()
        {
            return await GetBase<List<ChatInfo>>(ApiServices.URL + "/api/Informacion/Repartidor/Chat/Chats");
        }
        public static async Task<Transaction<Transaction<bool>>> SendMsj(SendMensaje sendMensaje)
        {
            return await PostBase<bool>(ApiServices.URL + "/api/Core/Chat/Repartidor/EnviarMensaje", sendMensaje);
        }

        public static async Task<Transaction<Transaction<List<ChatNumMensajes>>>> NumMessages(int idPedido)
        {
            // idPedido is the only value in the route; the inner list holds per-chat counts.
            return await GetBase<List<ChatNumMensajes>>($"{ApiServices.URL}/api/informacion/Repartidor/chat/{idPedido}/MensajesNuevos");
        }

        public static async Task<Transaction<Transaction<List<MensajeChat>>>> GetMsjsByChat(int idChat, int idLastMsj)
        {
            // Both ids are path segments in the order chat id, then message id.
            return await GetBase<List<MensajeChat>>($"{ApiServices.URL}/api/Informacion/Repartidor/Chat/Mensajes/{idChat}/{idLastMsj}");
        }

        public static async Task<Transaction<Transaction<bool>>> SendCallClient(int idPedido)
        {
            // POST with a null body; the order id alone identifies whom to notify.
            return await PostBase<bool>($"{ApiServices.URL}/api/Core/Repartidor/Notificacion/Llamada/{idPedido}", null);
        }

        public static async Task<Transaction<Transaction<bool>>> PutViewMsjs(List<int> ids)
        {
            // The list of message ids is serialized as the PUT body.
            return await PutBase<bool>($"{ApiServices.URL}/api/Core/Chat/Repartidor/MensajeVisto", ids);
        }

        public static async Task<Transaction<Transaction<int>>> GetNumMsjs()
        {
            // Returns a single count in the inner Transaction rather than a per-chat list.
            return await GetBase<int>($"{ApiServices.URL}/api/Informacion/Repartidor/Chat/Chats/MensajesNuevos");
        }

        public static async Task<Transaction<Transaction<List<ChatInfo>>>> GetChatsByIdOrder(int idOrder, int idTypeService)
        {
            // idOrder and idTypeService are joined into the path in that order.
            return await GetBase<List<ChatInfo>>($"{ApiServices.URL}/api/Core/Chat/Repartidor/Servicio/{idOrder}/{idTypeService}");
        }

        public static async Task<Transaction<Transaction<Usuario>>> GetInfoClienteByIdPedido(int idOrder)
        {
            return await GetBase<Usuario>($"{ApiServices.URL}/api/Informacion/Repartidor/Chat/ClientePedido/{idOrder}");
        }

        public static async Task<Transaction<Transaction<string>>> SendImageChat(string fileName, byte[] fileArray)
        {
            // Spaces become underscores only in the URL segment; the unchanged fileName is still
            // passed separately to the upload call. No other characters are escaped.
            string newFileName = fileName.Replace(" ", "_");

            // Calls ApiServices.SendProfilePhoto directly, so the expired-session check in the
            // verb helpers does not run for uploads.
            return await ApiServices.SendProfilePhoto($"{ApiServices.URL}/api/Archivos/Chats/" + newFileName, fileName, fileArray);
        }

        public static async Task<Transaction<Transaction<string>>> SendProfilePhoto(string fileName, byte[] fileArray)
        {
            // Same space-to-underscore rewrite as SendImageChat; only the target folder in the
            // route differs.
            string newFileName = fileName.Replace(" ", "_");

            return await ApiServices.SendProfilePhoto($"{ApiServices.URL}/api/Archivos/Repartidores/" + newFileName, fileName, fileArray);
        }

        public static async Task<Transaction<Transaction<string>>> SendDocPdf(string fileName, byte[] fileArray)
        {
            // Reuses the same upload routine for PDFs; only the route segment selects where the
            // file goes.
            string newFileName = fileName.Replace(" ", "_");

            return await ApiServices.SendProfilePhoto($"{ApiServices.URL}/api/Archivos/DocumentosRepartidor/" + newFileName, fileName, fileArray);
        }

        public static async Task<Transaction<Transaction<List<DocumentoRepartidorInfo>>>> GetDocuments()
        {
            // GET and PUT (UpdateDocument) share this route; the verb decides whether documents
            // are read or replaced.
            return await GetBase<List<DocumentoRepartidorInfo>>(ApiServices.URL + "/api/Usuarios/Repartidor/Cuenta/Documento");
        }
        public static async Task<Transaction<Transaction<bool>>> UpdateDocument(DocumentoRepartidorSignUp documentoRepartidorSignUp)
        {
            return await PutBase<bool>(ApiServices.URL + "/api/Usuarios/Repartidor/Cuenta/Documento", documentoRepartidorSignUp);
        }
        public static async Task<Transaction<Transaction<List<TipoDocumentoInfo>>>> GetDocumentsToSignup()
        {
            // Lists the document types the server requires at sign-up, without needing user ids in
            // the path.
            return await GetBase<List<TipoDocumentoInfo>>(ApiServices.URL + "/api/Informacion/Repartidor/DocumentosRequeridos");
        }

        public static async Task<Transaction<Transaction<Repartidor>>> GetAccountData()
        {
            // The server resolves the account from the session; no id is sent.
            return await GetBase<Repartidor>(ApiServices.URL + "/api/Usuarios/Repartidor");
        }

        public static async Task<Transaction<Transaction<bool>>> UpdateProfilePhoto(string photoRoute)
        {
            // Combines the caller's photo route with the current user's branch and user ids, so
            // DataUser.MiUsuario must be loaded.
            UpdatePhoto photo = new UpdatePhoto()
            {
                foto = photoRoute,
                id_sucursal = DataApplication.DataUser.MiUsuario.id_sucursal,
                id_usuario = DataApplication.DataUser.MiUsuario.id_usuario
            };
            return await PutBase<bool>(ApiServices.URL + "/api/Usuarios/Repartidor/Cuenta/Foto", photo);
        }

        public static async Task<Transaction<Transaction<List<CalificacionRepartidorV2>>>> GetComentarios()
        {
            // Hits the V2 ratings route; the inner list holds CalificacionRepartidorV2 entries.
            return await GetBase<List<CalificacionRepartidorV2>>(ApiServices.URL + "/api/Informacion/Repartidor/Calificaciones/V2");
        }

        public static async Task<Transaction<Transaction<List<ContactoSoporteAdministradores>>>> GetContactoAdministradores(Guid id_sucursal)
        {
            // The Guid is interpolated in its default string form as the last segment.
            return await GetBase<List<ContactoSoporteAdministradores>>($"{ApiServices.URL}/api/Informacion/Socio/ContactoAdministrador/Repartidor/{id_sucursal}");
        }

        public static async Task<Transaction<Transaction<string>>> GetCode(string celular, string correo)
        {
            // This overload puts correo before celular in the path, the reverse of its parameter
            // order.
            return await PutBase<string>(ApiServices.URL + "/api/Usuarios/CodigoVerificacion/SMS/" + correo + "/" + celular, null);
        }

        public static async Task<Transaction<Transaction<string>>> GetCode(string celular)
        {
            // This overload sends only the phone number plus DataApplication.IdSocio; both
            // overloads are PUTs with a null body that return a string.
            return await PutBase<string>($"{ApiServices.URL}/api/Usuarios/CodigoVerificacion/SMS/{celular}/{DataApplication.IdSocio}", null);
        }

        public static async Task<Transaction<Transaction<CodigoValidado>>> ValidateCode(CodigoVerificacion codigoVerificacion)
        {
            // The route ends in a slash and the code data travels in the body.
            return await PutBase<CodigoValidado>(ApiServices.URL + "/api/Usuarios/ValidarCodigo/", codigoVerificacion);
        }
        public static async Task<Transaction<Transaction<bool>>> UpdateAccount(UpdateCuentaRepartidor updateCuentaRepartidor)
        {
            return await PutBase<bool>(ApiServices.URL + "/api/Usuarios/Repartidor/Cuenta/Datos", updateCuentaRepartidor);
        }
        public static async Task<Transaction<Transaction<bool>>> ValidateCodeSucursal(string code)
        {
            // The code is appended unescaped; the inner bool is the server's validity answer.
            return await GetBase<bool>(ApiServices.URL + "/api/Usuarios/Repartidor/CodigoVinculacion/" + code);
        }

        public static async Task<Transaction<Transaction<RepartidorSignUp>>> SignUp(SignUpRepartidor signUpRepartidor)
        {
            // Uses POST, and the inner result is the created RepartidorSignUp rather than a bool.
            return await PostBase<RepartidorSignUp>(ApiServices.URL + "/api/Usuarios/Repartidor/SignUp", signUpRepartidor);
        }

        public static async Task<Transaction<Transaction<bool>>> ActivateAccount(CodigoVerificacion codigoVerificacion)
        {
            // The partner id from DataApplication goes in the path, and the verification data goes
            // in the body.
            return await PutBase<bool>($"{ApiServices.URL}/api/Usuarios/Cuenta/ActivarCuenta/{DataApplication.IdSocio}", codigoVerificacion);
        }

        public static async Task<Transaction<Transaction<bool>>> RestorePassword(UsuarioRecuperacion usuarioRecuperacion)
        {
            // Unlike RestorePasswordV2, this route has no Repartidor segment.
            return await PutBase<bool>(ApiServices.URL + "/api/Usuarios/RecuperarContraseña", usuarioRecuperacion);
        }

        public static async Task<Transaction<Transaction<bool>>> VerifyEmail(string correo)
        {
            // The value passed as correo fills the ExistsCelular route segment, followed by
            // DataApplication.IdSocio.
            return await GetBase<bool>($"{ApiServices.URL}/api/Usuarios/ExistsCelular/{correo}/{DataApplication.IdSocio}");
        }

        public static async Task<Transaction<Transaction<string>>> GetCelularByCorreo(string correo)
        {
            // Returns the phone number as a string looked up by the given e-mail segment.
            return await GetBase<string>($"{ApiServices.URL}/api/Usuarios/Repartidor/Celular/{correo}");
        }

        public static async Task<Transaction<Transaction<bool>>> ActivateAccountV2(CodigoVerificacion codigoVerificacion)
        {
            // The V2 route takes no partner id in the path, unlike ActivateAccount.
            return await PutBase<bool>($"{ApiServices.URL}/api/Usuarios/Cuenta/ActivarCuenta/V2/", codigoVerificacion);
        }

        public static async Task<Transaction<Transaction<bool>>> RestorePasswordV2(UsuarioRecuperacion usuarioRecuperacion)
        {
            // Same body type as RestorePassword but the route is under Repartidor.
            return await PutBase<bool>(ApiServices.URL + "/api/Usuarios/Repartidor/RecuperarContraseña", usuarioRecuperacion);
        }
        public static async Task<Transaction<Transaction<string>>> GetCodeVerifyv3(string email, string telefono)
        {
            // Email, phone and DataApplication.IdSocio form the last three segments in that order.
            return await PutBase<string>($"{ApiServices.URL}/api/Usuarios/CodigoVerificacion/SMS/V3/{email}/{telefono}/{DataApplication.IdSocio}", null);
        }

        public static async Task<Transaction<Transaction<string>>> GetVerifyCodePassword(string email)
        {
            // The e-mail is appended raw; the server's reply string is returned as is.
            return await PutBase<string>(ApiServices.URL + "/api/Usuarios/GenerarCodigoRecuperacion/V2/" + email, null);
        }

        public static async Task<Transaction<Transaction<string>>> GetMsgUnsuscribe(int tipo)
        {
            // Calls ApiServices.Get directly, so an inner status 0 here is returned without the
            // LogOut broadcast or log.
            return await ApiServices.Get<Transaction<string>>($"{ApiServices.URL}/api/Informacion/DeleteMessages/{tipo}");
        }

        public static async Task<Transaction<Transaction<string>>> DateEliminationAccount(int idCliente)
        {
            // Also bypasses GetBase; the remaining-days text comes back unchanged.
            return await ApiServices.Get<Transaction<string>>($"{ApiServices.URL}/api/Usuarios/Cliente/Informacion/DiasRestantes/{idCliente}");
        }

        public static async Task<Transaction<Transaction<bool>>> UnsubscribeClient(int idRepartidor, string password)
        {
            // The password is the only value in this class passed through Uri.EscapeDataString
            // before it goes into the path; the others are inserted raw.
            return await ApiServices.Post<Transaction<bool>>($"{ApiServices.URL}/api/Usuarios/Cliente/DarBajaRepartidor/Informacion/{idRepartidor}/{Uri.EscapeDataString(password)}", null);
        }

        public static async Task<Transaction<Transaction<bool>>> ReactivateRepartidor(int idRepartidor)
        {
            // Direct POST with no session-expiry handling.
            return await ApiServices.Post<Transaction<bool>>($"{ApiServices.URL}/api/Usuarios/Cliente/Reactivar/Informacion/{idRepartidor}", null);
        }

        public static async Task<Transaction<Transaction<bool>>> SendLogError(LogError logError)
        {
            // Posts directly instead of through PostBase; if it used PostBase, a status 0 reply
            // would call SendLogError again from inside the helper.
            return await ApiServices.Post<Transaction<bool>>($"{ApiServices.URL}/api/Core/App/Logs", logError);
        }

        public static async Task<Transaction<Transaction<bool>>> SendCodeSMS(int idUsuario, string code)
        {
            // User id and code are both path segments; the PUT body is null.
            return await PutBase<bool>($"{ApiServices.URL}/api/Usuarios/CodigoVerificacion/SMS/{idUsuario}/{code}", null);
        }

        public static async Task<Transaction<Transaction<int>>> GetDelayTime()
        {
            // The inner int is the server-supplied wait value.
            return await GetBase<int>($"{ApiServices.URL}/api/Usuarios/TiempoEspera");
        }

        public static async Task<Transaction<Transaction<bool>>> SendCodeByMail(string correo, string code, string name)
        {
            // Correo, code and name are concatenated unescaped, so a name with spaces or '/'
            // changes the URL.
            return await PutBase<bool>((ApiServices.URL + "/api/Usuarios/Repartidor/CodigoVerificacion/Correo/" + correo + "/" + code + "/" + name), null);
        }

        /// <summary>
        /// Shared GET path: fetches the nested Transaction and applies the expired-session rule
        /// before returning.
        /// </summary>
        public static async Task<Transaction<Transaction<T>>> GetBase<T>(string url)
        {
            var response = await ApiServices.Get<Transaction<T>>(url);

            if (response.IsSuccess())
            {
                // A null inner Result makes the comparison false, so only an explicit inner status
                // 0 counts as an expired session.
                if (response.Result?.StatusCode == 0)
                {
                    // Only GetBase and DeleteBase write this message into the inner Log; PostBase
                    // and PutBase leave it untouched.
                    response.Result.Log = "Sesión caducada";

                    // The url string is the sender, so subscribers must register for "LogOut" with
                    // a string sender type to receive it.
                    MessagingCenter.Send(url, "LogOut");

                    response.Log = "La sesión caducó";
                    // Forcing the outer status to 0 lets callers that only check the outer
                    // Transaction see the failure.
                    response.StatusCode = 0;

                    // Not awaited, so the method returns while the log upload is still running,
                    // and its outcome is never observed.
                    SendLogError(Methods.Methods.GetInfoDevice(JsonConvert.SerializeObject(response),
                        "APIService.cs", "Peticion Post: " + url));
                }
            }

            return response;
        }

        /// <summary>
        /// Same expiry handling as GetBase, except the inner Log is not rewritten.
        /// </summary>
        public static async Task<Transaction<Transaction<T>>> PostBase<T>(string url, object obj)
        {
            var response = await ApiServices.Post<Transaction<T>>(url, obj);

            if (response.IsSuccess())
            {
                if (response.Result?.StatusCode == 0)
                {
                    // Broadcasts before the outer Log and StatusCode are changed, so handlers run
                    // before this response is modified.
                    MessagingCenter.Send(url, "LogOut");
                    response.Log = "La sesión caducó";
                    response.StatusCode = 0;

                    SendLogError(Methods.Methods.GetInfoDevice(JsonConvert.SerializeObject(response),
                        "APIService.cs", "Peticion Post: " + url));
                }
            }

            return response;
        }

        /// <summary>
        /// Mirrors PostBase for PUT, including the unawaited log call.
        /// </summary>
        public static async Task<Transaction<Transaction<T>>> PutBase<T>(string url, object obj)
        {
            var response = await ApiServices.Put<Transaction<T>>(url, obj);

            if (response.IsSuccess())
            {
                if (response.Result?.StatusCode == 0)
                {
                    MessagingCenter.Send(url, "LogOut");
                    response.Log = "La sesión caducó";
                    response.StatusCode = 0;

                    SendLogError(Methods.Methods.GetInfoDevice(JsonConvert.SerializeObject(response),
                        "APIService.cs", "Peticion Post: " + url));
                }
            }

            return response;
        }

        /// <summary>
        /// Only rewrites the inner Log on an inner status 0; it sends no LogOut message, leaves the
        /// outer status alone and posts no log.
        /// </summary>
        public static async Task<Transaction<Transaction<T>>> DeleteBase<T>(string url)
        {
            var response = await ApiServices.Delete<Transaction<T>>(url);

            if (response.IsSuccess())
            {
                if (response.Result?.StatusCode == 0)
                {
                    response.Result.Log = "Sesión caducada";
                }
            }

            return response;
        }

    }
}
