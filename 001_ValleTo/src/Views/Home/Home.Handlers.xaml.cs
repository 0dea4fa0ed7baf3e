/*
 * Runs the courier home screen's user actions and page lifecycle. Confirmation popups accept an
 * order or a service through ApiCalls, and the first success starts the GPS service. Tapping a map
 * pin or route line stores the selection in OrderHelperHome and redraws its route, and the order
 * or service status sets the main button's caption. Boolean guard fields such as
 * DisponibilityAction, NavigationAction, ChatListAction, ReloadAction and GoToPlaceAction block
 * repeated taps while a popup or task is open; the Disappearing handlers clear them and set
 * App.Page back to "Home". OnAppearing loads the map, the unread-chat indicator, the preassigned
 * list and the orders, in that order.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Methods;
using ValleTo.Models;
using static ValleTo.Models.OrdersUI;
using ValleTo.Services;
using ValleTo.ViewModels;
using ValleTo.Views.Orders;
using ValleTo.Views.PopUps;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms.GoogleMaps;

namespace ValleTo.Views.Home
{
    public partial class Home : ContentPage
    {
        /// <summary>
        /// Opens the EndOrder popup for an order and marks App.Page as "Finish". The Disappearing
        /// handler is attached only after the push succeeds; when the popup closes, it clears
        /// DisponibilityAction and sets App.Page back to "Home". Any exception is swallowed.
        /// </summary>
        async void FinishOrder(Pedido pedidoSelected)
        {
            try
            {
                EndOrder pageFinish = new EndOrder(pedidoSelected);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageFinish,true);
                App.Page = "Finish";
                pageFinish.Disappearing += PageFinish_Disappearing;
            }
            catch (Exception)
            {
            }
       
        }
        /// <summary>
        /// Same flow as FinishOrder, but builds EndOrder from a service record instead of an order.
        /// </summary>
        async void FinishService(Models.Servicio.ServicioInfo servicioSelected)
        {
            try
            {
                EndOrder pageFinish = new EndOrder(servicioSelected);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageFinish, true);
                App.Page = "Finish";
                pageFinish.Disappearing += PageFinish_Disappearing;
            }
            catch (Exception)
            {
            }
       
        }
        /// <summary>
        /// Asks for confirmation before accepting the order idOrder. Disappearing is attached
        /// before the push, so closing the popup in any way clears DisponibilityAction. The Confirm
        /// handler is attached after the push and does the accept work when the user confirms.
        /// </summary>
        async void AceptOrder(int idOrder)
        {
            var loader = Methods.Methods.Loader();
            try
            {
                PopUpConfirm pageConfirmAceptOrder = new PopUpConfirm("¿Estás seguro de aceptar este pedido?");
                pageConfirmAceptOrder.Disappearing += PageConfirmAceptOrder_Disappearing;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageConfirmAceptOrder, true);
                //subscribe
                pageConfirmAceptOrder.Confirm += async _evento =>
                {
                    try
                    {
                        if (_evento == PopUpConfirm.Evento.Acepto)
                        {
                            // The API call only carries the order id; the courier is not passed
                            // here.
                            var responseOrder = await ApiCalls.AceptOrder(new AceptarPedidoRepartidor { IdPedido = idOrder });

                            // Both the transport response and the inner result must report
                            // success; a failure at either level is handled as "already taken".
                            if (responseOrder.IsSuccess() && responseOrder.Result.IsSuccess())
                            {
                                // The first accepted order starts location tracking and shows no
                                // alert. Later acceptances, with the service already running, show
                                // the success alert instead.
                                if (!DataApplication.ServiceRunning)
                                    StartServiceRepartidor();
                                else
                                    await Navigation.PushPopupAsync(new PopUpAlert("Pedido aceptado con éxito!", PopUpAlert.TypeAlert.SUCCESS, "Aceptar"));
                            
                            }
                            else
                            {
                                // Any unsuccessful answer is shown to the user as the order
                                // already being delivered by someone else, followed by a reload so
                                // the list drops it.
                                await Navigation.PushPopupAsync(new PopUpAlert("Lo sentimos, el pedido ya está siendo repartido.",PopUpAlert.TypeAlert.WARNING,"Aceptar"));
                                await DownloadOrders();
                            }
                        }
                        else
                        {
                            // Declining the confirmation frees the action button again.
                            DisponibilityAction = false;
                        }
                    }
                    catch (Exception)
                    {
                        DisponibilityAction = false;
                    }

                };
            }
            catch (Exception)
            {
            }
   
        }
        /// <summary>
        /// Same flow as AceptOrder for errands. On failure, both the preassigned list and the order
        /// list are refreshed.
        /// </summary>
        /// <summary>
        /// Starts the courier's location service (GPSService) when it is not running yet.
        /// </summary>
        void StartServiceRepartidor()
        {
            // The flag is set after Start so the next accepted order or service takes the alert
            // branch instead of starting the service again.
            GPSService.Start();
            DataApplication.ServiceRunning = true;
        }

        /// <summary>
        /// Accepts the service stored in OrderHelperHome, not one passed in. A pin or route line
        /// must therefore have been selected first; with no selection, the null access throws and
        /// the inner catch clears DisponibilityAction.
        /// </summary>
        async void AceptServicio()
        {
            var loader = Methods.Methods.Loader();
            try
            {
                PopUpConfirm popUpConfirm = new PopUpConfirm("¿Estás seguro de aceptar este favor?");
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popUpConfirm, true);

                // Eventos
                popUpConfirm.Confirm += async _evento =>
                {
                    try
                    {
                    if (_evento == PopUpConfirm.Evento.Acepto)
                    {
                        // The client id sent to the API is read from the local Servicios list
                        // entry whose id_servicio matches the selection.
                        var cliente = Servicios.Find(x => x.id_servicio == OrderHelperHome.idOrder);
                        // Sends the service id, the signed-in user's id, the client id and the
                        // service type (2 or 3 in the map handlers) together.
                        var responseOrder = await ApiCalls.AceptService((int)OrderHelperHome.idOrder, DataApplication.DataUser.MiUsuario.id_usuario, cliente.id_cliente, OrderHelperHome.idTipoServicio);

                        if (responseOrder.IsSuccess() && responseOrder.Result.IsSuccess())
                        {
                            if (!DataApplication.ServiceRunning)
                                StartServiceRepartidor();
                            else
                                await Navigation.PushPopupAsync(new PopUpAlert("Aceptado con éxito!", PopUpAlert.TypeAlert.SUCCESS, "OK"));
                            
                        }
                        else
                        {
                            // On failure, both the preassigned list and the order list are
                            // downloaded again, in that order.
                            await Navigation.PushPopupAsync(new PopUpAlert("No pudimos asginarte el favor.", PopUpAlert.TypeAlert.WARNING, "OK"));
                            await DownloadPreasigned(); await DownloadOrders();
                        }
                    }
                    else
                    {
                        DisponibilityAction = false;
                    }
                    }
                    catch (Exception)
                    {
                        DisponibilityAction = false;
                    }
                };
                // Unlike AceptOrder, Disappearing is attached after the push and after Confirm, so
                // it is only set when the push succeeds.
                popUpConfirm.Disappearing += PopUpConfirm_Disappearing;

            }
            catch (Exception ex)
            {
                // Clears the guard and removes the loader popup if it is on the stack, so no
                // spinner is left over.
                DisponibilityAction = false;
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
            }


        }
        /// <summary>
        /// Reports the courier's availability for the vehicle marked active in DataUser.Vehiculos.
        /// Returns true only when the call succeeds and its inner Result is true. Any exception,
        /// including one from the vehicle lookup, returns false.
        /// </summary>
        async Task<bool> UpdateDisponibilidad(bool disponibility)
        {
            try
            {
                var responseDisponibility = await ApiCalls.UpdateDisponibility(disponibility, DataApplication.DataUser.Vehiculos.Find(x => x.activo).ID);
                return responseDisponibility.IsSuccess() && responseDisponibility.Result.Result;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// ChatListAction blocks a second chat list from opening until ChatList_Disappearing clears
        /// it.
        /// </summary>
        async void btnChat_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (!ChatListAction)
                {
                    ChatListAction = true;
                    var ChatPage = new Chats.ChatList();
                    // Hides the unread dot as soon as the list opens; ChatList_Disappearing
                    // queries the count again afterwards.
                    indicatorChat.IsVisible = false;
                    ChatPage.Animation = Methods.Methods.AnimationPageFromLeft();
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(ChatPage, true);
                    App.Page = "ChatList";
                    ChatPage.Disappearing += ChatList_Disappearing;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Opens the device's map app with driving directions to the next stop of the selected
        /// order or service. NavigationAction is cleared on every exit path so the button works
        /// again.
        /// </summary>
        async void btnOpenNavigation_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
              
                if (!NavigationAction)
                {
                    NavigationAction = true;
                    if(OrderHelperHome == null)
                    {
                        // With nothing selected, shows a warning and clears the guard before
                        // returning; otherwise the next tap would be ignored.
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUpAlert("Por favor selecciona un pedido o favor para abrir la navegación.", PopUpAlert.TypeAlert.WARNING, "Cerrar"),true);
                        NavigationAction = false;
                        return;
                    }
                    double latitud = 0;
                    double longitud = 0;
                    // Type 1 is an order. Below status 7 the target is the pickup branch
                    // (Sucursal), otherwise the customer. For example, status 5 goes to the branch
                    // and status 8 to the customer.
                    if (OrderHelperHome.idTipoServicio.Equals(1))
                    {
                        var orderInfo = Pedidos.Find(p => p.ID == OrderHelperHome.idOrder);
                        if(orderInfo.id_estatus < 7)
                        {
                            latitud = Convert.ToDouble(orderInfo.Sucursal.latitud);
                            longitud = Convert.ToDouble(orderInfo.Sucursal.longitud);
                        }
                        else
                        {
                            latitud = Convert.ToDouble(orderInfo.clienteLatitud);
                            longitud = Convert.ToDouble(orderInfo.clienteLongitud);
                        }
                    }
                    else if(OrderHelperHome.idTipoServicio.Equals(2) || OrderHelperHome.idTipoServicio.Equals(3))
                    {
                        var servicioInfo = Servicios.Find(s => s.id_servicio == OrderHelperHome.idOrder);
                        if(servicioInfo.id_estatus < 6)
                        {
                            latitud = Convert.ToDouble(servicioInfo.DireccionOrigen.latitud);
                            longitud = Convert.ToDouble(servicioInfo.DireccionOrigen.longitud);
                        }
                        else
                        {
                            latitud = Convert.ToDouble(servicioInfo.DireccionDestino.latitud);
                            longitud = Convert.ToDouble(servicioInfo.DireccionDestino.longitud);
                        }
                    }
                    // Any other type keeps both coordinates at 0.
                    var location = new Location(latitud, longitud);
                    // Xamarin.Essentials hands this location to the platform map app, with "Maps"
                    // as the pin label and driving as the travel mode.
                    var options = new MapLaunchOptions { Name = "Maps", NavigationMode = NavigationMode.Driving };
                    await Xamarin.Essentials.Map.OpenAsync(location, options);
                    NavigationAction = false;
                   
                }
            }
            catch (Exception)
            {
                NavigationAction = false;
            }
        }

        /// <summary>
        /// Pins carry an OrderHelperHome in Tag; any other pin is ignored. Sets the status label
        /// and button style and picks the button caption from the record's status. Orders get a
        /// redrawn route only when assigned (PedidoAsignado), services only above status 1. The
        /// selection is then stored.
        /// </summary>
        void map_PinClicked(System.Object sender, Xamarin.Forms.GoogleMaps.PinClickedEventArgs e)
        {
            try
            {
                Pin pinClicked = e.Pin;
                if(pinClicked != null)
                {
                    var infoSelected = pinClicked.Tag as OrderHelperHome;
                    if (infoSelected == null) return;
                    // Type 1 is labelled as an order ("Pedido"), every other type as a service
                    // ("Favor").
                    lblStatus.Text = infoSelected.idTipoServicio.Equals(1)? $"Pedido en curso {infoSelected.idOrder}" : $"Favor en curso {infoSelected.idOrder}";
                    btnDisponibility.Style = (Style)Application.Current.Resources["ButtonStartHome"];
                    if (infoSelected.idTipoServicio.Equals(1))
                    {
                        var pedidoSelected = Pedidos.Find(p => p.ID == infoSelected.idOrder);
                        SelectTextButtonOrder(pedidoSelected.id_estatus, pedidoSelected.accesibilidad, pedidoSelected.PedidoAsignado);
                        if (pedidoSelected.PedidoAsignado)
                        {
                            ReloadRoute(infoSelected);
                        }
                    }
                    else if (infoSelected.idTipoServicio.Equals(2) || infoSelected.idTipoServicio.Equals(3))
                    {
                        var servicioSelected = Servicios.Find(s => s.id_servicio == infoSelected.idOrder);
                        SelectTextButtonService(servicioSelected.id_estatus, servicioSelected.id_tipo_servicio);
                        if(servicioSelected.id_estatus > 1)
                        {
                            ReloadRoute(infoSelected);
                        }
                    }
                    // Stores a new OrderHelperHome with the same id and type, not the pin's Tag
                    // object itself.
                    OrderHelperHome = new OrderHelperHome()
                    {
                        idOrder = infoSelected.idOrder,
                        idTipoServicio = infoSelected.idTipoServicio
                    };

                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Same selection as a pin tap, but from a drawn route line. The route is always reloaded
        /// here, and ReloadRoute itself skips orders that are not assigned and services still at
        /// status 1.
        /// </summary>
        void Polyline_Clicked(Object sender, System.EventArgs e)
        {
            try
            {
                var polylineClicked = sender as Polyline;
                if (polylineClicked == null) return;
                var infoSelected = polylineClicked.Tag as OrderHelperHome;
                if (infoSelected == null) return;
                ReloadRoute(infoSelected);
                lblStatus.Text = infoSelected.idTipoServicio.Equals(1) ? $"Pedido en curso {infoSelected.idOrder}" : $"Favor en curso {infoSelected.idOrder}";
                OrderHelperHome = new OrderHelperHome()
                {
                    idOrder = infoSelected.idOrder,
                    idTipoServicio = infoSelected.idTipoServicio
                };
            }
            catch (Exception)
            {
             
            }
        }

        /// <summary>
        /// Redraws the route from the courier's position to the next stop of the selection. It is
        /// async void, so callers carry on without waiting. The current GPS fix is used, falling
        /// back to the last known location.
        /// </summary>
        async void ReloadRoute(OrderHelperHome infoSelected)
        {
            var loader = Methods.Methods.Loader();
            try
            {
                var location = await Geolocation.GetLocationAsync();

                if (location == null)
                    location = await Geolocation.GetLastKnownLocationAsync();
                lblStatus.Text = infoSelected.idTipoServicio.Equals(1) ? $"Pedido en curso {infoSelected.idOrder}" : $"Favor en curso {infoSelected.idOrder}";
                animationIndicator.IsVisible = true;
                animationStatus.IsVisible = false;
                btnDisponibility.Style = (Style)Application.Current.Resources["ButtonStartHome"];
                // For an order that is not assigned, or a service at status 1 or missing, it
                // returns before the loader is shown or the map is touched. The status label and
                // indicators have already been updated by then.
                if (infoSelected.idTipoServicio.Equals(1))
                {
                    var pedidoSelected = Pedidos.Find(p => p.ID == infoSelected.idOrder && p.PedidoAsignado);
                    if(pedidoSelected == null)
                    {
                        return;
                    }
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader, true);
                    SelectTextButtonOrder(pedidoSelected.id_estatus, pedidoSelected.accesibilidad, pedidoSelected.PedidoAsignado);
                    // Removes every polyline and pin, so only the newly loaded route stays on the
                    // map.
                    map.Polylines.Clear(); map.Pins.Clear();
                    // Uses the same thresholds as btnOpenNavigation_Clicked: an order below status
                    // 7 routes to the branch, otherwise to the customer, and service type 1 is
                    // passed for orders.
                    if(pedidoSelected.id_estatus < 7)
                    {
                        await _GoogleAPIViewModel.LoadRoute(location.Latitude.ToString(), location.Longitude.ToString(),pedidoSelected.Sucursal.latitud.ToString(),pedidoSelected.Sucursal.longitud.ToString(),pedidoSelected.ID,true,1);
                    }
                    else
                    {
                        await _GoogleAPIViewModel.LoadRoute(location.Latitude.ToString(), location.Longitude.ToString(), pedidoSelected.clienteLatitud.ToString(), pedidoSelected.clienteLongitud.ToString(), pedidoSelected.ID, true, 1);
                    }
                }
                else if(infoSelected.idTipoServicio.Equals(2) || infoSelected.idTipoServicio.Equals(3))
                {
                    var servicioSelected = Servicios.Find(s => s.id_servicio == infoSelected.idOrder && s.id_estatus > 1);
                    if(servicioSelected == null)
                    {
                        return;
                    }
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader, true);
                    SelectTextButtonService(servicioSelected.id_estatus, servicioSelected.id_tipo_servicio);
                    map.Polylines.Clear(); map.Pins.Clear();
                    // A service below status 6 routes to the origin address, otherwise to the
                    // destination, passing its own id and type.
                    if(servicioSelected.id_estatus < 6)
                    {

                        await _GoogleAPIViewModel.LoadRoute(location.Latitude.ToString(), location.Longitude.ToString(), servicioSelected.DireccionOrigen.latitud.ToString(), servicioSelected.DireccionOrigen.longitud.ToString(), (int)servicioSelected.id_servicio, true, servicioSelected.id_tipo_servicio);
                    }
                    else
                    {
                        await _GoogleAPIViewModel.LoadRoute(location.Latitude.ToString(), location.Longitude.ToString(), servicioSelected.DireccionDestino.latitud.ToString(), servicioSelected.DireccionDestino.longitud.ToString(), (int)servicioSelected.id_servicio, true, servicioSelected.id_tipo_servicio);

                    }
                }
                // Closes the loader on success. If the location is null or LoadRoute throws, the
                // catch removes it instead when it is still on the stack.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
            }
            catch (Exception ex)
            {
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
            }
        }
        /// <summary>
        /// Sets the action button caption for a service from its status. Type 2 uses purchase
        /// wording, any other type collection wording. For example, status 4 with type 3 gives "En
        /// el lugar de recolección". Status 2 and any value outside 1 and 3–8 fall through to
        /// "Desconectar" or "Comenzar", depending on whether the GPS service is running.
        /// </summary>
        void SelectTextButtonService(int id_estatus, int idTipoServicio)
        {
            try
            {
                switch (id_estatus)
                {
                    case 1:
                        btnDisponibility.Text = "Aceptar";
                        break;
                    case 3:
                        if (idTipoServicio.Equals(2))
                        {
                            btnDisponibility.Text = "En camino a la compra";
                        }
                        else
                        {
                            btnDisponibility.Text = "En camino a la recolección";
                        }
                        break;
                    case 4:
                        if (idTipoServicio.Equals(2))
                        {
                            btnDisponibility.Text = "En en el lugar de la compra";
                        }
                        else
                        {
                            btnDisponibility.Text = "En el lugar de recolección";
                        }
                        break;
                    case 5:
                        if (idTipoServicio.Equals(2))
                        {
                            btnDisponibility.Text = "Productos comprados";
                        }
                        else
                        {
                            btnDisponibility.Text = "Productos recolectados";
                        }
                        break;
                    case 6:
                        btnDisponibility.Text = "En camino al destino";
                        break;
                    case 7:
                        btnDisponibility.Text = "En el destino";
                        break;
                    case 8:
                        btnDisponibility.Text = "Finalizar favor";
                        break;
                    default:
                        if (DataApplication.ServiceRunning)
                        {
                            btnDisponibility.Text = "Desconectar";
                        }
                        else
                        {
                            btnDisponibility.Text = "Comenzar";
                        }
                        break;
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Sets the action button caption for an order from its status. At statuses 5 and 6, only
        /// an order with accesibilidad 1 that is not yet assigned offers "Aceptar"; otherwise it
        /// reads "Pedido recolectado". For example, status 6 with accesibilidad 1 and unassigned
        /// gives "Aceptar", while status 6 and assigned gives "Pedido recolectado". Statuses below
        /// 5 or above 10 use the connect/disconnect caption.
        /// </summary>
        void SelectTextButtonOrder(int id_estatus, short accesibilidad, bool pedidoAsignado)
        {
            try
            {
                switch (id_estatus)
                {
                    case 5:
                        if (accesibilidad.Equals((short)1) && !pedidoAsignado)
                        {
                            btnDisponibility.Text = "Aceptar";
                        }
                        else
                        {
                            btnDisponibility.Text = "Pedido recolectado";
                        }
                        break;
                    case 6:
                        if (accesibilidad.Equals((short)1) && !pedidoAsignado)
                        {
                            btnDisponibility.Text = "Aceptar";
                        }
                        else
                        {
                            btnDisponibility.Text = "Pedido recolectado";

                        }
                        break;
                    case 7:
                        btnDisponibility.Text = "Pedido recolectado";
                        break;
                    case 8:
                        btnDisponibility.Text = "En camino al destino";
                        break;
                    case 9:
                        btnDisponibility.Text = "Llegué al destino";
                        break;
                    case 10:
                        btnDisponibility.Text = "Finalizar entrega";
                        break;
                    default:
                        if (DataApplication.ServiceRunning)
                        {
                            btnDisponibility.Text = "Desconectar";
                        }
                        else
                        {
                            btnDisponibility.Text = "Comenzar";
                        }
                        break;
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Closing the order confirmation, in any way, frees the action button.
        /// </summary>
        private void PageConfirmAceptOrder_Disappearing(object sender, EventArgs e)
        {
            DisponibilityAction = false;
        }
        /// <summary>
        /// Closing the service confirmation frees the action button.
        /// </summary>
        private void PopUpConfirm_Disappearing(object sender, EventArgs e)
        {
            DisponibilityAction = false;
        }
        /// <summary>
        /// Allows the chat list to be opened again and refreshes the unread indicator without
        /// awaiting it.
        /// </summary>
        private void ChatList_Disappearing(object sender, EventArgs e)
        {
            ChatListAction = false;
            GetNumMsjs();
            App.Page = "Home";
        }
        /// <summary>
        /// Frees the action button when a confirmation page attached to this handler closes.
        /// </summary>
        private void PageConfirm_Disappearing(object sender, EventArgs e)
        {
            DisponibilityAction = false;
        }
        /// <summary>
        /// Allows the next-orders page to open again and refreshes the unread indicator.
        /// </summary>
        private void NextOrdersPage_Disappearing(object sender, EventArgs e)
        {
            OpenNextOrders = false;
            GetNumMsjs();
            App.Page = "Home";
        }
        /// <summary>
        /// Allows the menu to open again; unlike the other handlers, it leaves App.Page unchanged.
        /// </summary>
        private void Menu_Disappearing(object sender, EventArgs e)
        {
            MenuAction = false;
            GetNumMsjs();
        }
        /// <summary>
        /// Shares the OpenNextOrders guard with the next-orders and order-info pages, so only one
        /// of them is open at a time.
        /// </summary>
        private void InProgressPage_Disappearing(object sender, EventArgs e)
        {
            OpenNextOrders = false;
            GetNumMsjs();
            App.Page = "Home";
        }
        /// <summary>
        /// Runs when the EndOrder popup closes: frees the action button and refreshes the unread
        /// indicator.
        /// </summary>
        async private void PageFinish_Disappearing(object sender, EventArgs e)
        {
            DisponibilityAction = false;
            GetNumMsjs();
            App.Page = "Home";
        }
        /// <summary>
        /// Closing the order detail popup clears the shared OpenNextOrders guard.
        /// </summary>
        private void InfoOrder_Disappearing(object sender, EventArgs e)
        {
            OpenNextOrders = false;
            GetNumMsjs();
            App.Page = "Home";
        }
        /// <summary>
        /// Prepares the map first, then the unread indicator, then the preassigned list. It waits
        /// 500 ms before downloading orders, and calls base.OnAppearing only after all of that
        /// finishes.
        /// </summary>
        protected async override void OnAppearing()
        {
            await SetValuesMap();
            await GetNumMsjs();
            await DownloadPreasigned();
            await Task.Delay(500);
            await DownloadOrders();
            App.Page = "Home";
            base.OnAppearing();
        }
        /// <summary>
        /// Shows the chat dot when the unread count is above zero and hides it at zero. A failed
        /// call at either level, or an exception, leaves the dot as it was.
        /// </summary>
        async Task GetNumMsjs()
        {
            try
            {
                var messagesCount = await ApiCalls.GetNumMsjs();
                if (messagesCount.IsSuccess())
                {
                    if (messagesCount.Result.IsSuccess())
                    {
                        if (messagesCount.Result.Result > 0)
                        {
                            indicatorChat.IsVisible = true;
                        }
                        else
                        {
                            indicatorChat.IsVisible = false;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Clears App.Page while the home page is not on screen.
        /// </summary>
        protected override void OnDisappearing()
        {
            App.Page = "";
            base.OnDisappearing();
        }
        /// <summary>
        /// Inverts the base result. Returning true tells Xamarin.Forms the back press was handled,
        /// so a back press the base does not handle leaves the home page open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return !base.OnBackButtonPressed();
        }

        /// <summary>
        /// ReloadAction prevents overlapping refreshes. ReloadRoute is not awaited, so the guard is
        /// cleared while the route may still be loading.
        /// </summary>
        async void btnRefresh_Clicked(System.Object sender, System.EventArgs e)
        {
            var loader = Methods.Methods.Loader();
            try
            {
                if (!ReloadAction)
                {
                    ReloadAction = true;
                    await DownloadOrders();
                    if(OrderHelperHome != null)
                    {
                        ReloadRoute(OrderHelperHome);
                    }
                    ReloadAction = false;
                }
            }
            catch (Exception)
            {
                ReloadAction = false;
            }
        }
        /// <summary>
        /// The tapped search-result Label holds a PlaceId in AutomationId. The matching entry is
        /// looked up in a snapshot of Places and its coordinates are fetched. The map centres there
        /// with a 500 m radius and the results expander closes. GoToPlaceAction is cleared whether
        /// or not a place was found.
        /// </summary>
        async void GoToPlace_Tapped(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (!GoToPlaceAction)
                {
                    GoToPlaceAction = true;
                    var backButtonClicked = sender as Label;
                    if ( backButtonClicked!= null)
                    {
                        var Place = _GoogleAPIViewModel.Places.ToList().Find(p => p.PlaceId == backButtonClicked.AutomationId);
                        if (Place != null)
                        {
                            var detailPlaces = await _GoogleAPIViewModel.GetPlacesDetail(Place);
                            if (detailPlaces != null)
                            {
                                map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(detailPlaces.Latitude, detailPlaces.Longitude), Distance.FromMeters(500)), true);
                                GoToPlaceAction = false;
                                expanderP.IsExpanded = false;
                            }
                        }
                    }
                    GoToPlaceAction = false;
                }
            }
            catch (Exception)
            {
                GoToPlaceAction = false;
            }
        }

    }
}
