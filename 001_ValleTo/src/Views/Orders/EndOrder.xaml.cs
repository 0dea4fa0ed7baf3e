/*
 * A popup that closes out a delivery. The driver enters the cash received, the tip and the
 * receiver's name; the page validates them, asks for confirmation, collects a customer rating and
 * then posts the rating, the status change and the payment to the API. One constructor binds the
 * page to an order, which is always type 1. The other binds it to a service, whose type id picks
 * the finish path. btnContinue_Clicked runs Validations and then dispatches to FinishOrder or
 * FinishService, which end in SendPaymenthOrder or SendPaymenthService. The ContinueAction flag is
 * shared across these steps to block repeated taps; the two TextChanged handlers keep the view
 * model's Cash and Propina in step with the formatted entries.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Permissions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Methods;
using ValleTo.Models;
using ValleTo.Models.Calificaciones;
using static ValleTo.Models.Estatus;
using static ValleTo.Models.Pagos;
using static ValleTo.Models.Servicio;
using ValleTo.ViewModels;
using ValleTo.Views.PopUps;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.Orders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EndOrder : PopupPage
    {
        #region Properties

        /// <summary>
        /// View model bound as BindingContext. Cash, Propina, Cambio, QuienRecibe and dTotal are
        /// read from it for validation and for the payment payloads.
        /// </summary>
        private EndOrderViewModel _ViewModel;
        /// <summary>
        /// Re-entrancy guards: each is set while its button's work is in progress, so a second tap
        /// is ignored until the flag is cleared.
        /// </summary>
        private bool CloseAction, ContinueAction;
        /// <summary>
        /// IdTipoServicio selects the finish path in btnContinue_Clicked (1 order, 2 or 3 service,
        /// 4 taxi). TypePayment 0 is treated as cash in Validations and SendPaymenthOrder, and any
        /// other value as card.
        /// </summary>
        private int IdTipoServicio, TypePayment;
        /// <summary>
        /// Only one of Pedido and ServicioInfo is set, depending on which constructor ran. The
        /// order path reads Pedido and the service path reads ServicioInfo.
        /// </summary>
        private Pedido Pedido;
        private ServicioInfo ServicioInfo;
        #endregion

        #region Construct

        /// <summary>
        /// Service constructor: starts loading the service details into the view model by id. It
        /// takes the type id and payment method from the selected service, so id_tipo_servicio
        /// decides whether FinishService or FinishTaxi runs.
        /// </summary>
        public EndOrder(ServicioInfo servicioSelected)
        {
            InitializeComponent();
            BindingContext = _ViewModel = new EndOrderViewModel();
            _ViewModel.DownloadAndSetInfoService(servicioSelected.id_servicio);
            ServicioInfo = servicioSelected;
            IdTipoServicio = servicioSelected.id_tipo_servicio;
            TypePayment = servicioSelected.Pago.id_metodo_pago;
            lblTitle.Text = "Entregar favor";
        }

        /// <summary>
        /// Order constructor: loads the order details by ID and fixes IdTipoServicio at 1, so
        /// btnContinue_Clicked always routes to FinishOrder. The payment type comes from the
        /// order's pedidoPago.
        /// </summary>
        public EndOrder(Pedido pedidoSelected)
        {
            InitializeComponent();
            BindingContext = _ViewModel = new EndOrderViewModel();
            _ViewModel.DownloadAndSetInfoOrder(pedidoSelected.ID);
            Pedido = pedidoSelected;
            IdTipoServicio = 1;
            TypePayment = pedidoSelected.pedidoPago.tipoPago;
            lblTitle.Text = "Entregar pedido";
        }
        #endregion

        #region Events

        /// <summary>
        /// Removes this popup. CloseAction blocks a second removal while the first is awaited, and
        /// it is cleared whether the removal completes or throws.
        /// </summary>
        private async void btnClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!CloseAction)
                {
                    CloseAction = true;
                    await PopupNavigation.Instance.RemovePageAsync(this);
                    CloseAction = false;
                }
            }
            catch (Exception exception)
            {
                CloseAction = false;
            }
        }

        /// <summary>
        /// Entry point for finishing: validates the form first and dispatches on IdTipoServicio
        /// only if it passes. For example, a service with type 3 runs FinishService and type 4 runs
        /// FinishTaxi; a value outside 1 to 4 matches no case and runs nothing.
        /// </summary>
        private async void btnContinue_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ContinueAction)
                {
                    ContinueAction = true;
                    // A failed validation has already shown its own alert, so the flag is only
                    // cleared to let the user correct the form and tap again.
                    if (!await Validations())
                    {
                        ContinueAction = false;
                        return;
                    }
                    switch (IdTipoServicio)
                    {
                        case 1:
                            // FinishOrder and FinishService are async void, so the switch returns
                            // as soon as their confirm popup is pushed. ContinueAction stays set
                            // until that popup disappears.
                            FinishOrder();
                            break;
                        case 2:
                            FinishService();
                            break;
                        case 3:
                            FinishService();
                            break;
                        case 4:
                            FinishTaxi();
                            break;
                    }
                } 
            }
            catch (Exception exception)
            {
                ContinueAction = false;
            }
        }

        /// <summary>
        /// Clears ContinueAction without calling the API, so the taxi path ends with no status
        /// change or payment sent.
        /// </summary>
        private void FinishTaxi()
        {
            try
            {

                ContinueAction = false;
            }
            catch (Exception exception)
            {
                ContinueAction = false;
            }
        }

        /// <summary>
        /// Service finish flow: pushes a confirmation, and on confirm asks for a rating and, for
        /// low ratings, a comment. A background task then sends the rating, the status change and
        /// the payment in that order, stopping at the first failure.
        /// </summary>
        private async void FinishService()
        {
            // The loader is created up front so the catch block can remove it if it is already on
            // the popup stack.
            var loader = Methods.Methods.Loader();
            try
            {
                var popUpConfirm = new PopUpConfirm("¿Estás seguro de finalizar el favor?");
                await PopupNavigation.Instance.PushAsync(popUpConfirm);
                // The confirm handler removes the confirm popup first whichever button was chosen;
                // only Confirmar continues.
                popUpConfirm.Confirm += async ev =>
                {
                    await PopupNavigation.Instance.RemovePageAsync(popUpConfirm);
                    if (ev == PopUpConfirm.Evento.Confirmar)
                    {
                        var noCalificacion = await new PopUpCustomerRating().ShowDialog();
                        // A null rating means the rating dialog was dismissed, so the flow stops
                        // with nothing sent.
                        if (noCalificacion == null) return;
                        var comentario = "";
                        // A comment is asked for only when the rating is 4 or less. A rating of 5
                        // keeps the empty comment; a rating of 3 opens the comment dialog, and
                        // dismissing it yields null, which ends the flow.
                        if (noCalificacion <= 4) comentario = await new PopUpCustomerComent().ShowDialog();
                        if (comentario == null) return;
                        var calificacion = new CalificacionRepartidorACliente
                        {
                            Calificacion = (int) noCalificacion,
                            comentario = comentario,
                            idServicio = ServicioInfo.id_servicio,
                            tipoServicio = IdTipoServicio
                        };
                        // The network calls run on a background task that the confirm handler does
                        // not wait for.
                        Task.Run(async () =>
                        {
                            await PopupNavigation.Instance.PushAsync(loader);

                            var sendRating = await ApiCalls.SendRateService(calificacion);
                            // There are two layers of checks: IsSuccess on the call itself, then
                            // on the returned result. When the result's Log is present it is shown
                            // instead of the generic connectivity message.
                            if (!sendRating.IsSuccess())
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert(
                                    "Ocurrió un error al finalizar el favor, reintenta más tarde",
                                    PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                return;
                            }
                            if (!sendRating.Result.IsSuccess())
                            {
                                if (string.IsNullOrEmpty(sendRating.Result.Log))
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert(
                                        "Verifique su conexión de internet y vuelva a intentarlo.",
                                        PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                else
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert(sendRating.Result.Log,
                                        PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                return;
                            }
                            // SendPaymenthService shows its own alert on failure, so here it only
                            // stops.
                            if (!await SendPaymenthService()) return;
                            ContinueAction = false;
                            // On success this popup and the loader are removed. Listeners for
                            // "RemoveRouteByID" then receive the service id as a string as the
                            // message sender.
                            await PopupNavigation.Instance.RemovePageAsync(this);
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            var alert = new PopUpAlert("Favor finalizado correctamente",
                                PopUpAlert.TypeAlert.SUCCESS, "Cerrar");
                            MessagingCenter.Send(ServicioInfo.id_servicio.ToString(), "RemoveRouteByID");
                            await PopupNavigation.Instance.PushAsync(alert);
                            // The success alert is closed after 4 seconds if it is still on the
                            // stack. Returning false makes the timer fire only once.
                            Device.StartTimer(TimeSpan.FromSeconds(4), () =>
                            {
                                if (PopupNavigation.Instance.PopupStack.Contains(alert))
                                    PopupNavigation.Instance.RemovePageAsync(alert);
                                return false;
                            });
                        });
                    }
                };
                // Disappearing fires when the confirm popup is removed, for either choice, and
                // this is what clears ContinueAction on this path.
                popUpConfirm.Disappearing += PopUpConfirm_Disappearing;
            }
            catch (Exception exception)
            {
                ContinueAction = false;
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }

        /// <summary>
        /// Order finish flow, following the same sequence as FinishService but for a Pedido. Here
        /// the loader is pushed before the rating dialog rather than inside the background task,
        /// and each cancelled dialog removes it before returning.
        /// </summary>
        private async void FinishOrder()
        {
            var loader = Methods.Methods.Loader();
            try
            {
                var popUpConfirm = new PopUpConfirm("¿Estás seguro de finalizar el pedido?");
                await PopupNavigation.Instance.PushAsync(popUpConfirm);
                popUpConfirm.Confirm += async ev =>
                {
                    await PopupNavigation.Instance.RemovePageAsync(popUpConfirm);
                    if (ev == PopUpConfirm.Evento.Confirmar)
                    {
                        await PopupNavigation.Instance.PushAsync(loader);
                        var noCalificacion = await new PopUpCustomerRating().ShowDialog();
                        if (noCalificacion == null)
                        {
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            return;
                        }
                        var comentario = "";
                        if (noCalificacion <= 4) comentario = await new PopUpCustomerComent().ShowDialog();
                        if (comentario == null)
                        {
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            return;
                        }
                        // The rating payload identifies the order and its id_sucursal, rather than
                        // a service id and type.
                        var calificacion = new Calificacion
                        {
                            clienteCalificacion = (int)noCalificacion,
                            comentario = comentario,
                            id_pedido = Pedido.ID,
                            id_sucursal = Pedido.id_sucursal
                        };
                        Task.Run(async () =>
                        {
                            var sendRating = await ApiCalls.SendRateOrder(calificacion);
                            if (!sendRating.IsSuccess())
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert(
                                    "Ocurrió un error al finalizar el pedido, reintenta más tarde",
                                    PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                return;
                            }
                            if (!sendRating.Result.IsSuccess())
                            {
                                if (string.IsNullOrEmpty(sendRating.Result.Log))
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert(
                                        "Verifique su conexión de internet y vuelva a intentarlo.",
                                        PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                else
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert(sendRating.Result.Log,
                                        PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                return;
                            }

                            // SendPaymenthOrder posts the status change and then the payment, and
                            // shows its own alerts on failure.
                            if (!await SendPaymenthOrder()) return;

                            ContinueAction = false;
                            await PopupNavigation.Instance.RemovePageAsync(this);
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            var alert = new PopUpAlert("Pedido finalizado correctamente",
                                PopUpAlert.TypeAlert.SUCCESS, "Cerrar");
                            // Uses the same message name as the service path, with the order ID as
                            // the sender.
                            MessagingCenter.Send(Pedido.ID.ToString(), "RemoveRouteByID");
                            await PopupNavigation.Instance.PushAsync(alert);
                            Device.StartTimer(TimeSpan.FromSeconds(4), () =>
                            {
                                if (PopupNavigation.Instance.PopupStack.Contains(alert))
                                    PopupNavigation.Instance.RemovePageAsync(alert);
                                return false;
                            });
                        });
                    }
                };
                popUpConfirm.Disappearing += PopUpConfirm_Disappearing;
            }
            catch (Exception exception)
            {
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Closes the order on the server by first setting its status to 11 through
        /// ChangeEstatusOrder and then recording the payment. With TypePayment 0 it sends the paid
        /// amount, change, tip and receiver via SendPaymentCash; otherwise it sends only the tip
        /// and receiver via SendPaymentCard. Each call is checked at transport level and then on
        /// Result.Result, alerting and returning false on the first failure, so no payment is sent
        /// if the status change failed.
        /// </summary>
        private async Task<bool> SendPaymenthOrder()
        {
            try
            {
                var cambioEstatus = new CambioEstatus
                {
                    id_cliente = Pedido.id_cliente,
                    id_estatus = 11,
                    id_pedido = Pedido.ID,
                    id_socio = Pedido.id_socio,
                    id_socio_reparto = Pedido.id_socio_reparto,
                    id_sucursal = Pedido.id_sucursal,
                    lat = 0,
                    lng = 0
                };
                if (TypePayment.Equals(0))
                {
                    var updatePago = new UpdatePago
                    {
                        cambioEntregado = _ViewModel.Cambio,
                        id_pedido = Pedido.ID,
                        pagadoCon = _ViewModel.Cash,
                        propina = _ViewModel.Propina,
                        quienRecibe = _ViewModel.QuienRecibe
                    };
                    // In both branches the status change is sent before the payment.
                    var finishOrderCash = await ApiCalls.ChangeEstatusOrder(cambioEstatus);
                    if (!finishOrderCash.IsSuccess())
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(
                            "Ocurrió un error al finalizar el pedido, reintenta más tarde",
                            PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        return false;
                    }
                    if (!finishOrderCash.Result.Result)
                    {
                        if (string.IsNullOrEmpty(finishOrderCash.Result.Log))
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(
                                "Verifique su conexión de internet y vuelva a intentarlo.",
                                PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        else
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(finishOrderCash.Result.Log,
                                PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        return false;
                    }

                    var sendPaymentCash = await ApiCalls.SendPaymentCash(updatePago);
                    if (!sendPaymentCash.IsSuccess())
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(
                            "Ocurrió un error al finalizar el pedido, reintenta más tarde",
                            PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        return false;
                    }
                    if (!sendPaymentCash.Result.Result)
                    {
                        if (string.IsNullOrEmpty(sendPaymentCash.Result.Log))
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(
                                "Verifique su conexión de internet y vuelva a intentarlo.",
                                PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        else
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(sendPaymentCash.Result.Log,
                                PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        return false;
                    }
                    return true;
                }
                else
                {
                    var updatePropina = new UpdatePropina
                    {
                        id_pedido = Pedido.ID,
                        propina = _ViewModel.Propina,
                        quienRecibe = _ViewModel.QuienRecibe
                    };
                    var finishOrder = await ApiCalls.ChangeEstatusOrder(cambioEstatus);
                    if (!finishOrder.IsSuccess())
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(
                            "Ocurrió un error al finalizar el pedido, reintenta más tarde",
                            PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        return false;
                    }
                    if (!finishOrder.Result.Result)
                    {
                        if (string.IsNullOrEmpty(finishOrder.Result.Log))
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(
                                "Verifique su conexión de internet y vuelva a intentarlo.",
                                PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        else
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(finishOrder.Result.Log,
                                PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        return false;
                    }

                    var sendPaymentCard = await ApiCalls.SendPaymentCard(updatePropina);
                    if (!sendPaymentCard.IsSuccess())
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(
                            "Ocurrió un error al finalizar el pedido, reintenta más tarde",
                            PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        return false;
                    }
                    if (!sendPaymentCard.Result.Result)
                    {
                        if (string.IsNullOrEmpty(sendPaymentCard.Result.Log))
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(
                                "Verifique su conexión de internet y vuelva a intentarlo.",
                                PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        else
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(sendPaymentCard.Result.Log,
                                PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception exception)
            {
                // Any exception ends the method with false and shows no alert.
                return false;
            }
        }

        /// <summary>
        /// Service counterpart of SendPaymenthOrder: sets the service status to 9 with
        /// ChangeEstatusService, then sends cash, change, tip and receiver through SendCostsService
        /// whatever TypePayment is. Failures alert and return false through the same two-layer
        /// check; exceptions propagate to the calling task.
        /// </summary>
        private async Task<bool> SendPaymenthService()
        {
            var updatePago = new PagosFinalizarServicio
            {
                cambioEntregado = _ViewModel.Cambio,
                idServicio = ServicioInfo.id_servicio,
                pagadoCon = _ViewModel.Cash,
                propina = _ViewModel.Propina,
                quienRecibe = _ViewModel.QuienRecibe
            };

            // id_servicio is cast to int for the status call, while the payment payload takes it
            // as it is.
            var finishService = await ApiCalls.ChangeEstatusService((int)ServicioInfo.id_servicio, 9,
                ServicioInfo.id_cliente, ServicioInfo.id_tipo_servicio);
            if (!finishService.IsSuccess())
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert(
                    "Ocurrió un error al finalizar el servicio, reintenta más tarde",
                    PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                return false;
            }
            if (!finishService.Result.Result)
            {
                if (string.IsNullOrEmpty(finishService.Result.Log))
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert(
                        "Verifique su conexión de internet y vuelva a intentarlo.",
                        PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                else
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert(finishService.Result.Log,
                        PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                return false;
            }

            var sendPayment = await ApiCalls.SendCostsService(updatePago);
            if (!sendPayment.IsSuccess())
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert(
                    "Ocurrió un error al finalizar el servicio, reintenta más tarde",
                    PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                return false;
            }
            if (!sendPayment.Result.Result)
            {
                if (string.IsNullOrEmpty(sendPayment.Result.Log))
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert(
                        "Verifique su conexión de internet y vuelva a intentarlo.",
                        PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                else
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert(sendPayment.Result.Log,
                        PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clears ContinueAction whenever a confirm popup closes, confirmed or not, so the Continue
        /// button works again.
        /// </summary>
        private void PopUpConfirm_Disappearing(object sender, EventArgs e)
        {
            ContinueAction = false;
        }

        /// <summary>
        /// Checks the form in order and stops at the first failure with an alert. Cash must be
        /// non-zero, for card payments too, and a receiver name must be given. The name may contain
        /// only letters and separator characters, and for cash the total plus tip must not exceed
        /// the cash received.
        /// </summary>
        private async Task<bool> Validations()
        {
            if (_ViewModel.Cash.Equals(decimal.Zero))
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Por favor ingresa el efectivo recibido",
                    PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                return false;
            }

            if (string.IsNullOrWhiteSpace(_ViewModel.QuienRecibe))
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Por favor ingresa el nombre de quien recibe",
                    PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                return false;
            }

            // char.IsLetter accepts accented letters and char.IsSeparator accepts spaces. A name
            // such as "José Pérez" passes, while digits, dots or hyphens are rejected.
            var l = _ViewModel.QuienRecibe.ToCharArray().ToList();
            foreach (var c in l)
                if (!char.IsLetter(c) && !char.IsSeparator(c))
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert(
                        "Solo puedes ingresar letras en el campo quien recibe",
                        PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    return false;
                }

            // Example: dTotal 150 and Propina 20 against Cash 160 gives 170 > 160 and is rejected,
            // while Cash 170 passes. Card payments skip this check.
            if (_ViewModel.dTotal + _ViewModel.Propina > _ViewModel.Cash && TypePayment.Equals(0))
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert(
                    "El efectivo recibido y/o propina no puede ser menor al total, verifica tus datos",
                    PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reformats the cash entry as the user types and copies its numeric value into
        /// _ViewModel.Cash. For example, "12345" parses to 12345 and formats with "#,#" to
        /// "12,345". The entry then shows "$12,345" and Cash becomes 12345.
        /// </summary>
        private void entryEfectivo_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The "$" prefix added below is stripped first, so the reformatted text parses
                // again when setting Text raises this handler once more.
                var sCash = e.NewTextValue.Replace("$", "");
                if (string.IsNullOrEmpty(sCash))
                {
                    // An empty entry resets Cash to zero, which Validations then rejects.
                    _ViewModel.Cash = decimal.Zero;
                    entryEfectivo.Text = "";
                    return;
                }

                var notationCash = Convert.ToDouble(sCash, CultureInfo.InvariantCulture);
                // "#,#" groups thousands and keeps no decimal digits. A value of zero formats to
                // an empty string, so the entry is set to just "$", the nested handler call clears
                // it, and the decimal conversion below fails, leaving Cash at zero.
                var formatCash = string.Format(CultureInfo.InvariantCulture, "{0:#,#}", notationCash);
                entryEfectivo.Text = formatCash.Insert(0, "$");
                // Cash is parsed back from the formatted string, so it holds the same whole number
                // the user sees. InvariantCulture makes the comma a group separator.
                _ViewModel.Cash = Convert.ToDecimal(formatCash, CultureInfo.InvariantCulture);
            }
            catch (Exception exception)
            {
            }
        }

        /// <summary>
        /// Applies the same formatting as entryEfectivo_TextChanged to the tip and feeds
        /// _ViewModel.Propina. A parse error is swallowed and leaves the previous value.
        /// </summary>
        private void entryPropina_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var sPropina = e.NewTextValue.Replace("$", "");
                // A literal "0" is also treated as empty, so a zero tip clears the field and sets
                // Propina to zero.
                if (string.IsNullOrEmpty(sPropina) || sPropina.Equals("0"))
                {
                    _ViewModel.Propina = decimal.Zero;
                    entryPropina.Text = "";
                    return;
                }

                var notationPropina = Convert.ToDouble(sPropina, CultureInfo.InvariantCulture);
                var formatPropina = string.Format(CultureInfo.InvariantCulture, "{0:#,#}", notationPropina);
                entryPropina.Text = formatPropina.Insert(0, "$");
                _ViewModel.Propina = Convert.ToDecimal(formatPropina, CultureInfo.InvariantCulture);
            }
            catch (Exception exception)
            {
            }
        }
        #endregion
    }
}
