/*
 * Closes out a delivery for either a service record or an order, depending on which constructor
 * built the page. Totals load into EndOrderViewModel, and a chat indicator is shown from the chat
 * API and refreshed whenever an "UpdateIndicatorEndOrder" message arrives. The cash and tip
 * handlers reformat typed input as whole dollar amounts and write the numbers into the view model.
 * Continue runs Validations, then branches on IdTipoServicio to a confirm popup, after which a
 * status change and a payment call run in sequence and must both succeed before the finish screen
 * opens. The CloseAction and ContinueAction flags ignore repeated taps while an action is in
 * progress.
 */
using LeoJHarris.FormsPlugin.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using ValleTo.Models;
using System.Linq;
using System.Threading.Tasks;
using ValleTo.ViewModels;
using ValleTo.Methods;
using static ValleTo.Models.Pagos;
using ValleTo.Clases;
using ValleTo.Services;
using System.Collections.Generic;
using ValleTo.Models.Chat;
using Newtonsoft.Json;
using static ValleTo.Models.Estatus;
using ValleTo.Views.PopUps;

namespace ValleTo.Views.Orders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EndOrderV4_2 : ContentPage
    {
        /// <summary>
        /// Both Init methods create this and make it the BindingContext; the text handlers,
        /// Validations and both payment senders read Cash, Propina, Cambio, QuienRecibe and dTotal
        /// from it.
        /// </summary>
        private EndOrderViewModel _ViewModel;
        /// <summary>
        /// Guard for btnBack_Clicked, set only while the page removal runs.
        /// </summary>
        private bool CloseAction = false;
        /// <summary>
        /// Set when continue starts; cleared by a failed validation, a failed payment, FinishTaxi,
        /// an exception in btnContinue_Clicked or FinishService, or the confirm popup disappearing.
        /// </summary>
        private bool ContinueAction = false;
        private bool OpenChatAction = false;
        /// <summary>
        /// Chooses the finish path in btnContinue_Clicked; orders always get 1, services copy
        /// id_tipo_servicio from ServicioInfo.
        /// </summary>
        private int IdTipoServicio;
        /// <summary>
        /// Payment method id; 0 makes Validations require cash covering total plus tip and sends
        /// SendPaymenthOrder down the SendPaymentCash branch.
        /// </summary>
        private int TypePayment;
        /// <summary>
        /// Order or service id handed to GoToOrderFinish or GoToServiceFinish after a successful
        /// finish.
        /// </summary>
        private int ID;

        /// <summary>
        /// Only one of Pedido and ServicioInfo is set, by whichever constructor ran; the order
        /// methods read Pedido and the service methods read ServicioInfo.
        /// </summary>
        private Pedido Pedido = null;
        private Models.Servicio.ServicioInfo ServicioInfo = null;
        /// <summary>
        /// Reassigned for each chat group in DownloadChatInformation, so after a load it holds the
        /// last group built.
        /// </summary>
        private ChatListUI ChatListUI = null;

        /// <summary>
        /// Builds the page for a service; InitializeComponent must come first because
        /// KeyBoardAction and InitService use the named XAML controls.
        /// </summary>
        public EndOrderV4_2(Models.Servicio.ServicioInfo servicioSelected)
        {
            InitializeComponent();
            ServicioInfo = servicioSelected;
            KeyBoardAction();
            InitService();
        }

        /// <summary>
        /// Builds the page for an order, with the same call order as the service constructor.
        /// </summary>
        public EndOrderV4_2(Pedido pedidoSelected)
        {
            InitializeComponent();
            Pedido = pedidoSelected;
            KeyBoardAction();
            InitOrder();
        }

        /// <summary>
        /// Pressing Next moves focus from the receiver entry to cash and from cash to tip; the tip
        /// entry shows a Next key but has no NextEntry.
        /// </summary>
        private void KeyBoardAction()
        {
            entryQuienRecibe.NextEntry = entryEfectivo;
            entryEfectivo.NextEntry = entryPropina;

            entryQuienRecibe.ReturnKeyType = ReturnKeyTypes.Next;
            entryEfectivo.ReturnKeyType = ReturnKeyTypes.Next;
            entryPropina.ReturnKeyType = ReturnKeyTypes.Next;
        }

        private void InitService()
        {
            try
            {
                // The new view model becomes the BindingContext before the service info is
                // requested, so bindings resolve against it.
                BindingContext = _ViewModel = new EndOrderViewModel();
                _ViewModel.DownloadAndSetInfoService(ServicioInfo.id_servicio);

                ID = (int)ServicioInfo.id_servicio;
                IdTipoServicio = ServicioInfo.id_tipo_servicio;
                // Services take the payment method from Pago.id_metodo_pago; orders take it from
                // pedidoPago.tipoPago.
                TypePayment = ServicioInfo.Pago.id_metodo_pago;

                lblTitle.Text = "Entregar favor";
                // The first chat load runs at once; the subscription below repeats it on every
                // "UpdateIndicatorEndOrder" message so the indicator follows new messages.
                DownloadChatInformation((int)ServicioInfo.id_servicio, ServicioInfo.id_tipo_servicio);

                //Suscribirse a la notificacion de actualizacion de chat y cargar indicador
                MessagingCenter.Subscribe<string>(this, "UpdateIndicatorEndOrder", (sender) =>
                {
                    DownloadChatInformation((int)ServicioInfo.id_servicio, ServicioInfo.id_tipo_servicio);
                });
            }
            catch (Exception) { }
        }

        private void InitOrder()
        {
            try
            {
                BindingContext = _ViewModel = new EndOrderViewModel();
                _ViewModel.DownloadAndSetInfoOrder(Pedido.ID);

                // Orders are fixed to type 1, which btnContinue_Clicked maps to FinishOrder and
                // which the chat grouping uses to key by id_pedido.
                IdTipoServicio = 1;
                ID = Pedido.ID;
                TypePayment = Pedido.pedidoPago.tipoPago;

                lblTitle.Text = "Entregar pedido";
                DownloadChatInformation(Pedido.ID, 1);

                //Suscribirse a la notificacion de actualizacion de chat y cargar indicador
                MessagingCenter.Subscribe<string>(this, "UpdateIndicatorEndOrder", (sender) =>
                {
                    DownloadChatInformation(Pedido.ID, 1);
                });
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Runs as async void, so callers never wait for it; any exception is reported through
        /// SendLogError instead of being rethrown.
        /// </summary>
        private async void DownloadChatInformation(int id_servicio, int id_tipo_servicio)
        {
            try
            {
                Transaction<Transaction<List<ChatInfo>>> chat = await Controllers.ApiCalls.GetChatsByIdOrder(id_servicio, id_tipo_servicio);

                // The indicator is updated only when both the outer transaction and the inner
                // result succeed; otherwise it keeps its current state.
                if (chat.IsSuccess() && chat.Result.IsSuccess())
                {
                    // Chats of type 1 are keyed by id_pedido and all others by id_servicio, giving
                    // one group per order or service; for example, two type-1 chats with id_pedido
                    // 42 form a single group keyed 42.
                    List<IGrouping<long?, ChatInfo>> query = chat.Result.Result.GroupBy(c => c.id_tipo_servicio.Equals(1) ? c.id_pedido : c.id_servicio).ToList();
                    var listGroup = query.Select(group => new { id_pedido = group.Key, InfoChat = group.ToList() }).ToList();

                    listGroup.ForEach(c =>
                    {
                        // Each group is read as one tipoChat 1 chat and one tipoChat 2 chat; Find
                        // takes the first chat of each type for its ID and Integrantes.
                        ChatListUI = new ChatListUI()
                        {
                            IdOrder = (int)c.id_pedido.Value,
                            IDChatNegocio = c.InfoChat.Find(d => d.tipoChat == 1).ID,
                            IDChatReparto = c.InfoChat.Find(e => e.tipoChat == 2).ID,
                            IntegrantesNegocio = c.InfoChat.Find(f => f.tipoChat == 1).Integrantes,
                            IntegrantesReparto = c.InfoChat.Find(i => i.tipoChat == 2).Integrantes,
                        };
                    });

                    // indicatorChat is a UI element, so its visibility is set through the
                    // main-thread dispatcher.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // mensajesNuevos is summed over every chat in every group; counts 0, 2 and
                        // 0 give 2, which shows the indicator, while all zeros hide it.
                        bool areMessages = listGroup.Sum(c => c.InfoChat.Sum(x => x.mensajesNuevos)) > 0;
                        indicatorChat.IsVisible = areMessages;
                    });
                }
            }
            catch (Exception ex)
            {
                Controllers.ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "EndOrderV4_2", "DownloadChatInformation"));
            }
        }

        private void btnBack_Clicked(object sender, EventArgs e)
        {
            try
            {
                // RemovePage runs synchronously, so the flag is cleared right after it and only
                // overlapping calls are blocked.
                if (!CloseAction)
                {
                    CloseAction = true;
                    Navigation.RemovePage(this);
                    CloseAction = false;
                }
            }
            catch (Exception)
            {
                // Cleared on failure as well so the back button keeps working after a failed
                // removal.
                CloseAction = false;
            }
        }

        private void entryEfectivo_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Setting Text below raises TextChanged again with the formatted value, so the
                // leading "$" is stripped before parsing.
                var value = e.NewTextValue.Replace("$", "");
                if (string.IsNullOrEmpty(value))
                {
                    // An empty field means zero cash and clears any leftover "$".
                    _ViewModel.Cash = 0;
                    entryEfectivo.Text = "";
                }
                else
                {
                    // Invariant culture treats "." as the decimal point and accepts "," as a group
                    // separator, so "1,234" parses to 1234.
                    var valueDouble = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
                    // The "#,#" pattern rounds to a whole number and inserts group separators:
                    // 1234.6 becomes "1,235". The nested TextChanged call produces the same text
                    // again, so setting the unchanged value raises no further event and the loop
                    // stops.
                    string valueToFormat = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:#,#}", valueDouble);
                    entryEfectivo.Text = valueToFormat.Insert(0, "$");
                    // Cash is parsed from the formatted string, so it holds the rounded whole
                    // amount; "1,235" becomes 1235. Any input that fails to parse lands in the
                    // empty catch and leaves Cash and the text as they were.
                    _ViewModel.Cash = Convert.ToDecimal(valueToFormat, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch (Exception) { }
        }

        private void entryPropina_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                var value = e.NewTextValue.Replace("$", "");
                // A lone "0" counts as empty because the "#,#" pattern turns zero into an empty
                // string, which would leave only "$" in the field.
                if (string.IsNullOrEmpty(value) || value.Equals("0"))
                {
                    _ViewModel.Propina = 0;
                    entryPropina.Text = "";
                }
                else
                {
                    var valueDouble = Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);
                    string valueToFormat = String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:#,#}", valueDouble);
                    entryPropina.Text = valueToFormat.Insert(0, "$");
                    // As with cash, the tip stored is the rounded whole amount taken from the
                    // formatted text.
                    _ViewModel.Propina = Convert.ToDecimal(valueToFormat, System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch (Exception) { }
        }

        private async void btnContinue_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ContinueAction)
                {
                    ContinueAction = true;
                    // Validations shows its own alert on failure, so here only the flag is
                    // cleared.
                    var validation = await Validations();
                    if (!validation)
                    {
                        ContinueAction = false;
                        return;
                    }

                    // Types 2 and 3 share FinishService; type 4 goes to FinishTaxi.
                    switch (IdTipoServicio)
                    {
                        case 1: 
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
            catch (Exception)
            {
                ContinueAction = false;
            }
        }

        /// <summary>
        /// Sends nothing; only clears ContinueAction so the continue button responds again.
        /// </summary>
        private void FinishTaxi()
        {
            try
            {
                ContinueAction = false;
            }
            catch (Exception)
            {
                ContinueAction = false;
            }
        }

        private async void FinishService()
        {
            // Created before the try so the catch can remove the loader if it is still showing.
            var loader = Methods.Methods.Loader();

            try
            {
                var popUpConfirm = new PopUpConfirm("¿Estás seguro de finalizar el favor?");
                await PopupNavigation.Instance.PushAsync(popUpConfirm, true);

                // The handler is attached after the popup is pushed. It first removes the confirm
                // popup, and only on Aceptar shows the loader while SendPaymenthService runs.
                popUpConfirm.Confirm += async (evento) =>
                {
                    await PopupNavigation.Instance.RemovePageAsync(popUpConfirm, true);
                    if (evento == PopUpConfirm.Evento.Aceptar)
                    {
                        await PopupNavigation.Instance.PushAsync(loader, true);

                        if (await SendPaymenthService())
                        {
                            await PopupNavigation.Instance.RemovePageAsync(loader, true);
                            // The loader is removed before navigating so it does not stay over the
                            // finish screen.
                            GoToServiceFinish(ID);
                        }
                        else
                        {
                            // Checked against PopupStack because the loader may already be gone,
                            // and removing a page that is not on the stack could throw.
                            if (PopupNavigation.Instance.PopupStack.Contains(loader)) await PopupNavigation.Instance.RemovePageAsync(loader, true);
                            ContinueAction = false;
                        }
                    }
                };

                // Closing the confirm popup by any route, including after Aceptar, clears
                // ContinueAction.
                popUpConfirm.Disappearing += PopUpConfirm_Disappearing;
            }
            catch (Exception e)
            {
                ContinueAction = false;
                if (PopupNavigation.Instance.PopupStack.Contains(loader)) await PopupNavigation.Instance.RemovePageAsync(loader, true);
            }
        }

        /// <summary>
        /// Follows the same flow as FinishService but sends SendPaymenthOrder and opens
        /// GoToOrderFinish. Its catch does not reset ContinueAction.
        /// </summary>
        private async void FinishOrder()
        {
            var loader = Methods.Methods.Loader();

            try
            {
                var popUpConfirm = new PopUpConfirm("¿Estás seguro de finalizar el pedido?");
                await PopupNavigation.Instance.PushAsync(popUpConfirm, true);

                popUpConfirm.Confirm += async (evento) =>
                {
                    await PopupNavigation.Instance.RemovePageAsync(popUpConfirm, true);
                    if (evento == PopUpConfirm.Evento.Aceptar)
                    {
                        await PopupNavigation.Instance.PushAsync(loader, true);

                        if (await SendPaymenthOrder())
                        {
                            await PopupNavigation.Instance.RemovePageAsync(loader, true);
                            GoToOrderFinish(ID);
                        }
                        else
                        {
                            if (PopupNavigation.Instance.PopupStack.Contains(loader)) await PopupNavigation.Instance.RemovePageAsync(loader, true);
                            ContinueAction = false;
                        }
                    }
                };

                popUpConfirm.Disappearing += PopUpConfirm_Disappearing;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Both payment branches change the status first, with id_estatus 11 and zero coordinates,
        /// and then save the payment; the first failure returns false. If the status change
        /// succeeds and the payment call then fails, the status change is not undone.
        /// </summary>
        private async Task<bool> SendPaymenthOrder()
        {
            try
            {
                var estatus = new CambioEstatus()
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

                // With payment type 0, cash received, change, tip and receiver go to
                // SendPaymentCash; any other type sends only the tip and receiver to
                // SendPaymentCard.
                if (TypePayment.Equals(0))
                {
                    var updatePago = new UpdatePago()
                    {
                        cambioEntregado = _ViewModel.Cambio,
                        id_pedido = Pedido.ID,
                        pagadoCon = _ViewModel.Cash,
                        propina = _ViewModel.Propina,
                        quienRecibe = _ViewModel.QuienRecibe,                        
                    };

                    Transaction<Transaction<bool>> changeStatus = await Controllers.ApiCalls.ChangeEstatusOrder(estatus);
                    if (!changeStatus.IsSuccess())
                    {
                        // A transport failure shows the outer Log, or a generic connectivity
                        // message when Log is empty.
                        if (string.IsNullOrEmpty(changeStatus.Log)) await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR), true);
                        else await PopupNavigation.Instance.PushAsync(new PopUpAlert(changeStatus.Log, PopUpAlert.TypeAlert.ERROR), true);

                        return false;
                    }
                    else
                    {
                        // A delivered call whose inner result is false shows the inner Log,
                        // falling back to the same connectivity message.
                        if (!changeStatus.Result.Result)
                        {
                            if (string.IsNullOrEmpty(changeStatus.Result.Log)) await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR), true);
                            else await PopupNavigation.Instance.PushAsync(new PopUpAlert(changeStatus.Result.Log, PopUpAlert.TypeAlert.ERROR), true);

                            return false;
                        }
                    }

                    Transaction<Transaction<bool>> savePayment = await Controllers.ApiCalls.SendPaymentCash(updatePago);
                    if (!savePayment.IsSuccess())
                    {
                        if (string.IsNullOrEmpty(savePayment.Log)) await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR), true);
                        else await PopupNavigation.Instance.PushAsync(new PopUpAlert(savePayment.Log, PopUpAlert.TypeAlert.ERROR), true);

                        return false;
                    }
                    else
                    {
                        if (!savePayment.Result.Result)
                        {
                            if (string.IsNullOrEmpty(savePayment.Result.Log)) await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR), true);
                            else await PopupNavigation.Instance.PushAsync(new PopUpAlert(savePayment.Result.Log, PopUpAlert.TypeAlert.ERROR), true);

                            return false;
                        }
                    }

                    return true;
                }
                else
                {
                    var updatePropina = new UpdatePropina()
                    {
                        id_pedido = Pedido.ID,
                        propina = _ViewModel.Propina,
                        quienRecibe = _ViewModel.QuienRecibe,
                    };

                    Transaction<Transaction<bool>> changeStatus = await Controllers.ApiCalls.ChangeEstatusOrder(estatus);
                    if (!changeStatus.IsSuccess())
                    {
                        if (string.IsNullOrEmpty(changeStatus.Log)) await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR), true);
                        else await PopupNavigation.Instance.PushAsync(new PopUpAlert(changeStatus.Log, PopUpAlert.TypeAlert.ERROR), true);

                        return false;
                    }
                    else
                    {
                        if (!changeStatus.Result.Result)
                        {
                            if (string.IsNullOrEmpty(changeStatus.Result.Log)) await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR), true);
                            else await PopupNavigation.Instance.PushAsync(new PopUpAlert(changeStatus.Result.Log, PopUpAlert.TypeAlert.ERROR), true);

                            return false;
                        }
                    }

                    Transaction<Transaction<bool>> savePago = await Controllers.ApiCalls.SendPaymentCard(updatePropina);
                    if (!savePago.IsSuccess())
                    {
                        if (string.IsNullOrEmpty(savePago.Log)) await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR), true);
                        else await PopupNavigation.Instance.PushAsync(new PopUpAlert(savePago.Log, PopUpAlert.TypeAlert.ERROR), true);

                        return false;
                    }
                    else
                    {
                        if (!savePago.Result.Result)
                        {
                            if (string.IsNullOrEmpty(savePago.Result.Log)) await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR), true);
                            else await PopupNavigation.Instance.PushAsync(new PopUpAlert(savePago.Result.Log, PopUpAlert.TypeAlert.ERROR), true);

                            return false;
                        }
                    }

                    return true;
                }
            }
            catch (Exception)
            {
                // Any exception, including a null Pedido or view model, returns false without an
                // alert; the Confirm handler then removes the loader and re-enables continue.
                return false;
            }
        }

        /// <summary>
        /// The checks run in order, and the first one that fails shows an alert and returns false.
        /// </summary>
        private async Task<bool> Validations()
        {
            // Zero cash is rejected only while the view model reports the cash field as visible.
            if (_ViewModel.Cash.Equals(0) && _ViewModel.VisibleCash)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Por favor ingresa el efectivo recibido", PopUpAlert.TypeAlert.ERROR), true);
                return false;
            }

            if (string.IsNullOrWhiteSpace(_ViewModel.QuienRecibe))
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Por favor ingresa el nombre de quien recibe", PopUpAlert.TypeAlert.ERROR), true);
                return false;
            }

            // Only letters and separator characters such as spaces pass: "Ana María" passes, while
            // "Ana2" or "Ana-Luz" fail.
            List<char> letters = _ViewModel.QuienRecibe.ToCharArray().ToList();
            foreach (char l in letters)
            {
                if (!char.IsLetter(l) && !char.IsSeparator(l))
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Solo puedes ingresar letras en el campo quien recibe", PopUpAlert.TypeAlert.ERROR), true);
                    return false;
                }
            }

            // For payment type 0, cash must cover total plus tip: with dTotal 150 and tip 20, cash
            // 160 fails and cash 170 passes, because an exact match is allowed.
            if ((_ViewModel.dTotal + _ViewModel.Propina > _ViewModel.Cash) && TypePayment.Equals(0))
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("El efectivo recibido y/o propina no puede ser menor al total, verifica tus datos", PopUpAlert.TypeAlert.ERROR), true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Attached to the confirm popup in both FinishService and FinishOrder.
        /// </summary>
        private void PopUpConfirm_Disappearing(object sender, EventArgs e)
        {
            ContinueAction = false;
        }

        /// <summary>
        /// Sets service status 9 through ChangeEstatusService, then saves cash, change, tip and
        /// receiver with SendCostsService. There is no try/catch in this method.
        /// </summary>
        private async Task<bool> SendPaymenthService()
        {
            var costs = new PagosFinalizarServicio()
            {
                cambioEntregado = _ViewModel.Cambio,
                idServicio = ServicioInfo.id_servicio,
                pagadoCon = _ViewModel.Cash,
                propina = _ViewModel.Propina,
                quienRecibe = _ViewModel.QuienRecibe,
            };

            // Status id, client and service type come from ServicioInfo; the id is cast to int for
            // the call.
            Transaction<Transaction<bool>> savePaymentService = await Controllers.ApiCalls.ChangeEstatusService((int)ServicioInfo.id_servicio, 9, ServicioInfo.id_cliente, ServicioInfo.id_tipo_servicio);
            if (!savePaymentService.IsSuccess())
            {
                // A transport failure shows a fixed retry message here; the outer Log is not
                // shown.
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al finalizar el servicio, reintenta más tarde", PopUpAlert.TypeAlert.ERROR), true);
                return false;
            }
            else
            {
                if (!savePaymentService.Result.Result)
                {                    
                    if (string.IsNullOrEmpty(savePaymentService.Result.Log)) await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR), true);
                    else await PopupNavigation.Instance.PushAsync(new PopUpAlert(savePaymentService.Result.Log, PopUpAlert.TypeAlert.ERROR), true);

                    return false;
                }
            }

            // Costs are sent only after the status change has succeeded.
            Transaction<Transaction<bool>> saveCostsService = await Controllers.ApiCalls.SendCostsService(costs);
            if (!saveCostsService.IsSuccess())
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al finalizar el servicio, reintenta más tarde", PopUpAlert.TypeAlert.ERROR), true);
                return false;
            }
            else
            {
                if (!saveCostsService.Result.Result)
                {
                    if (string.IsNullOrEmpty(saveCostsService.Result.Log)) await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR), true);
                    else await PopupNavigation.Instance.PushAsync(new PopUpAlert(saveCostsService.Result.Log, PopUpAlert.TypeAlert.ERROR), true);

                    return false;
                }
            }

            return true;
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            try
            {
                // Only a right swipe on iOS acts as back; it reuses btnBack_Clicked, which ignores
                // its null arguments.
                if (e.Direction == SwipeDirection.Right)
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        btnBack_Clicked(null, null);
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
