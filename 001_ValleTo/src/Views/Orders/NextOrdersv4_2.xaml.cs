/*
 * Shows a popup list of upcoming orders and services and lets the user accept one of them. The
 * view model is the BindingContext, and it reloads the list when the page appears, when the reload
 * button is tapped, and when a RefreshOrdersPreasignacion message arrives. An accept tap goes from
 * Acept to AceptOrder for type 1 or to AceptServicio for types 2 and 3. Each of those asks for
 * confirmation, calls the API behind a loader popup and shows the outcome in an alert. On success
 * it removes this page and raises acept. Three bool flags block repeated taps while an action is
 * still running.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using ValleTo.Clases;
using static ValleTo.Clases.DataApplication;
using ValleTo.Controllers;
using ValleTo.Methods;
using ValleTo.Models;
using static ValleTo.Models.OrdersUI;
using ValleTo.ViewModels;
using ValleTo.Views.LoginAccount;
using ValleTo.Views.PopUps;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.Orders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NextOrdersv4_2 : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Signature for acept subscribers; the OrderHelperHome carries the accepted id and its
        /// type, which is 1 for an order or the item's IdType for a service.
        /// </summary>
        public delegate void AceptOrderDelegate(OrderHelperHome orderHelperHome);
        public event AceptOrderDelegate acept;

        /// <summary>
        /// Every reload path goes through this view model's DownloadAnSetNextOrders.
        /// </summary>
        NextOrdersViewModel _VM;
        /// <summary>
        /// Each flag guards one action against repeated taps; it is set when the action starts and
        /// cleared when the action ends or throws.
        /// </summary>
        bool ReloadAction = false;
        /// <summary>
        /// Stays true from the accept tap until the confirmation popup disappears, so taps on other
        /// orders are ignored in the meantime.
        /// </summary>
        bool AceptAction = false;
        bool CloseAction = false;

        /// <summary>
        /// Built on first read and then reused, so bindings always get the same Command wrapping
        /// Acept; its parameter is the tapped NextOrderUI.
        /// </summary>
        public ICommand AceptOrderCommand => aceptOrderCommand ?? (aceptOrderCommand = new Command(Acept));
        ICommand aceptOrderCommand;

        public NextOrdersv4_2()
        {
            InitializeComponent();
            BindingContext = _VM = new NextOrdersViewModel();
            // Subscribing here rather than in OnAppearing registers the handler once per page
            // instance.
            SubscribeEvents();
        }

        private void SubscribeEvents()
        {
            try
            {
                // Any message under this name from a string sender reloads the list; the sender
                // value itself is ignored.
                MessagingCenter.Subscribe<string>(this, "RefreshOrdersPreasignacion", (sender) =>
                {
                    _VM.DownloadAnSetNextOrders();
                });
            }
            catch (Exception)
            {

            }
        }

        private async void Acept(object obj)
        {
            try
            {
                // A user with status 2 may not accept: the top popup is popped and the
                // account-unavailable page is shown instead.
                if (DataUser.MiUsuario.status == 2)
                {
                    await PopupNavigation.PopAsync();
                    await PopupNavigation.PushAsync(new AccountDisavaible());
                    return;
                }

                if (!AceptAction)
                {
                    AceptAction = true;
                    // If the parameter is not a NextOrderUI, the flag is cleared and the method
                    // stops, so the next tap can try again.
                    Models.OrdersUI.NextOrderUI order = obj as Models.OrdersUI.NextOrderUI;
                    if (order == null)
                    {
                        AceptAction = false;
                        return;
                    }

                    // Type 1 is a plain order accepted by id alone; types 2 and 3 take the service
                    // path, which also needs the type and the client id.
                    if (order.IdType.Equals(1))
                        AceptOrder((int)order.IdOrder);
                    else if (order.IdType.Equals(2) || order.IdType.Equals(3))
                        AceptServicio(order.IdOrder, order.IdType, order.idClient);
                }
            }
            catch (Exception)
            {
                AceptAction = false;
            }
        }

        /// <summary>
        /// The Confirm handler runs later, when the user answers, so this try covers only creating
        /// and pushing the confirmation popup.
        /// </summary>
        private async void AceptServicio(long idOrder,int idType,int idClient)
        {
            var loader = Methods.Methods.Loader();
            try
            {
                PopUpConfirm PageConfirm = new PopUpConfirm("¿Estás seguro de aceptar este favor?");
                await PopupNavigation.Instance.PushAsync(PageConfirm);
                PageConfirm.Confirm += async (ev) =>
                {
                    // The confirmation is removed whatever the answer, and its Disappearing
                    // handler then clears AceptAction.
                    await PopupNavigation.Instance.RemovePageAsync(PageConfirm);
                    if (ev == PopUpConfirm.Evento.CONFIRM_YES)
                    {
                        await PopupNavigation.Instance.PushAsync(loader);
                        {
                            var transAceptOrder = await ApiCalls.AceptService((int)idOrder, DataUser.MiUsuario.id_usuario, idClient, idType);
                            // Success is checked at two levels: first the call itself, then the
                            // server's answer, whose Log text is shown when it rejects the
                            // service.
                            if (transAceptOrder.IsSuccess())
                            {
                                if (transAceptOrder.Result.IsSuccess())
                                {
                                    var alert = new PopUpAlert("Operación en proceso", PopUpAlert.TypeAlert.SUCCESS,"Cerrar");
                                    await PopupNavigation.Instance.PushAsync(alert);

                                    // The callback returns false, so the timer fires only once,
                                    // after 3 seconds; it removes the success alert only if the
                                    // user has not closed it already.
                                    Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                                    {
                                        if (PopupNavigation.Instance.PopupStack.Contains(alert))
                                        {
                                            PopupNavigation.Instance.RemovePageAsync(alert);
                                        }
                                        return false;
                                    });

                                    // This list closes before the acept event is raised, so
                                    // subscribers get the accepted order after the list is gone.
                                    // A refresh from the server (RefreshOrders) may already have closed every popup.
                                    if (PopupNavigation.Instance.PopupStack.Contains(this)) await PopupNavigation.Instance.RemovePageAsync(this);
                                    acept?.Invoke(new OrderHelperHome { idOrder = idOrder, idTipoServicio = idType });
                                }
                                else
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert(transAceptOrder.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error inesperado, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            }
                            // The loader is removed after every outcome of the call, but only if a
                            // refresh has not already cleared the stack.
                            if (PopupNavigation.Instance.PopupStack.Contains(loader)) await PopupNavigation.Instance.RemovePageAsync(loader);
                        }
                    }
                };
                // Unlike AceptOrder, this subscribes after the push, so both accept paths reset
                // AceptAction in the same handler.
                PageConfirm.Disappearing += PopUpConfirm_Disappearing;
            }
            catch (Exception)
            {
                AceptAction = false;
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
        }

        /// <summary>
        /// Follows the same confirm, loader, call and alert flow as AceptServicio, for type 1
        /// orders. The server answer's Result flag decides success, and its Log text is shown in
        /// both cases.
        /// </summary>
        private async void AceptOrder(int idOrder)
        {
            var loader = Methods.Methods.Loader();
            try
            {
                PopUpConfirm PageConfirm = new PopUpConfirm("¿Estás seguro de aceptar este pedido?");
                PageConfirm.Disappearing += PopUpConfirm_Disappearing;
                await PopupNavigation.Instance.PushAsync(PageConfirm);
                PageConfirm.Confirm += async (ev) =>
                {
                    await PopupNavigation.Instance.RemovePageAsync(PageConfirm);
                    if (ev == PopUpConfirm.Evento.CONFIRM_YES)
                    {
                        // The loader is pushed only when no page of type Loader is already on the
                        // stack, so two loaders never pile up.
                        if (PopupNavigation.Instance.PopupStack.ToList().Find(x => x.GetType() == typeof(Loader)) == null)
                            await PopupNavigation.Instance.PushAsync(loader);
                        var transAceptOrder = await ApiCalls.AceptOrder(new AceptarPedidoRepartidor() { IdPedido = idOrder });
                        if (!transAceptOrder.IsSuccess())
                        {
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al realizar la solicitud, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            return;
                        }

                        if (!transAceptOrder.Result.Result)
                        {
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(transAceptOrder.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            return;
                        }

                        // A refresh from the server (RefreshOrdersAcepted, RefreshOrders) may already have closed every popup.
                        if (PopupNavigation.Instance.PopupStack.Contains(loader)) await PopupNavigation.Instance.RemovePageAsync(loader);
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(transAceptOrder.Result.Log, PopUpAlert.TypeAlert.SUCCESS, "Cerrar"));
                        if (PopupNavigation.Instance.PopupStack.Contains(this)) await PopupNavigation.Instance.RemovePageAsync(this);
                        // The event reports type 1 because this path only handles plain orders.
                        acept?.Invoke(new OrderHelperHome { idOrder = idOrder, idTipoServicio = 1 });
                    }
                };
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Shared by both accept paths, so closing the confirmation by any means lets the user
        /// accept again.
        /// </summary>
        private void PopUpConfirm_Disappearing(object sender, EventArgs e)
        {
            AceptAction = false;
        }

        private async void bntClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!CloseAction)
                {
                    CloseAction = true;
                    // The flag is held across the awaited removal, so taps made while the page is
                    // closing do nothing.
                    await PopupNavigation.Instance.RemovePageAsync(this);
                    CloseAction = false;
                }
            }
            catch (Exception)
            {
                CloseAction = false;
            }
        }

        private void btnReload_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ReloadAction)
                {
                    ReloadAction = true;
                    // ReloadAction is cleared as soon as this call returns.
                    _VM.DownloadAnSetNextOrders();
                    ReloadAction = false;
                }
            }
            catch (Exception)
            {
                ReloadAction = false;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reloads on every appearance, not just once after construction.
            _VM.DownloadAnSetNextOrders();
        }

        protected override void OnDisappearing()
        {
            // Stops the message from reaching this page once it leaves the screen; the matching
            // subscription is made only in the constructor.
            MessagingCenter.Unsubscribe<string>(this, "RefreshOrdersPreasignacion");
            base.OnDisappearing();
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            try
            {

                // Right and down swipes close the page only on iOS; other directions and platforms
                // are ignored. The null arguments are harmless because bntClose_Clicked reads
                // neither one.
                switch (e.Direction)
                {
                    case SwipeDirection.Right:
                        if(Device.RuntimePlatform == "iOS")
                        {
                            bntClose_Clicked(null, null);
                        }
                        break;
                    case SwipeDirection.Down:
                        if (Device.RuntimePlatform == "iOS")
                        {
                            bntClose_Clicked(null, null);
                        }
                        break;
                }
            }
            catch (Exception)
            {

            }
        }

   
    }
}
