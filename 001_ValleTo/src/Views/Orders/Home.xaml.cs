/*
 * A popup page that lists upcoming orders, loads them through its view model when built, and
 * reloads them whenever a "RefreshNextOrders" message arrives. Tapping accept runs
 * AceptOrderCommand, which sends type 1 items to AceptOrder and types 2 and 3 to AceptServicio.
 * Each flow shows a confirmation popup first. On confirm it shows a loader, calls the API, reports
 * the outcome with an alert and, on success, closes this page and raises the acept event. Two
 * boolean flags block double taps while a close or accept is still in progress.
 */
using System;
using System.Linq;
using System.Windows.Input;
using ValleTo.Models;
using static ValleTo.Models.OrdersUI;
using ValleTo.Controllers;
using ValleTo.Views.PopUps;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ValleTo.Clases;
using DataApplication = ValleTo.Clases.DataApplication;

namespace ValleTo.Views.Orders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NextOrders : Rg.Plugins.Popup.Pages.PopupPage
    {
        
        /// <summary>
        /// Set while the page is being removed so repeated close taps do nothing until
        /// RemovePageAsync finishes.
        /// </summary>
        bool CloseAction;
        /// <summary>
        /// Set when an accept flow starts. It is cleared when the confirmation popup disappears,
        /// when the command parameter is not a NextOrderUI, or when the command throws.
        /// </summary>
        bool AceptAction;
        ViewModels.NextOrdersViewModel _ViewModel;  

        /// <summary>
        /// Raised only after a successful accept, once this page is off the popup stack, carrying
        /// the id and the type (always 1 for orders, the item's IdType for services).
        /// </summary>
        public event AceptOrderDelegate acept;
        public delegate void AceptOrderDelegate(OrderHelperHome orderHelperHome );
        
        private ICommand aceptOrderCommand;
        public ICommand AceptOrderCommand
        {
            get {
                // Created on first access and cached, so every binding shares one Command
                // instance.
                return aceptOrderCommand ?? (aceptOrderCommand = new Command(
                           execute: (obj) =>
                           {
                               try
                               {

                                   // Ignores further taps while a confirmation dialog from an
                                   // earlier tap is still open.
                                   if (AceptAction) return;
                                   AceptAction = true;
                                   NextOrderUI nextOrderUI = obj as NextOrderUI;

                                   if (nextOrderUI == null)
                                   {
                                       AceptAction = false;
                                       return;
                                   }
                                   // Type 1 passes IdOrder cast to int. Types 2 and 3 also pass
                                   // the type and client id to the service call. Any other type
                                   // does nothing.
                                   if (nextOrderUI.IdType.Equals(1))
                                   {
                                       AceptOrder((int) nextOrderUI.IdOrder );
                                   }else if (nextOrderUI.IdType.Equals(2) || nextOrderUI.IdType.Equals(3))
                                   {
                                       AceptServicio(nextOrderUI.IdOrder,nextOrderUI.IdType, nextOrderUI.idClient);
                                   }

                               }
                               catch (Exception e)
                               {
                                  AceptAction = false;
                               }
                           }));

            }
        }


        public NextOrders()
        {
            InitializeComponent();
            // The view model is kept in a field as well so the message handler can reload the same
            // instance the bindings use.
            BindingContext = _ViewModel = new ViewModels.NextOrdersViewModel();
            _ViewModel.DownloadAnSetNextOrders();
            SubscribeEvents();
        }

        void SubscribeEvents()
        {
            try
            {
                
                // Any String-sent message with this name triggers a fresh download of the list.
                MessagingCenter.Subscribe<String>(this, "RefreshNextOrders", (sender) => {
                    _ViewModel.DownloadAnSetNextOrders();
                       

                });

            }
            catch (Exception e)
            {
                
            }
        }


        async void  btnClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (CloseAction) return;
                CloseAction = true;
                await PopupNavigation.Instance.RemovePageAsync(this);
                CloseAction = false;
            }
            catch (Exception exception)
            {
                CloseAction = false;
            }
        }
        
        
        /// <summary>
        /// Service variant: confirm, then call AceptService with the current user's id, then show a
        /// short-lived success alert or an error alert.
        /// </summary>
        async void  AceptServicio(long idOrder,int idType ,int idClient)
        {
            var loader = Methods.Methods.Loader();
            try {

                var pageConfirmAcept = new PopUpConfirm("¿Estás seguro de aceptar este favor?"); 
                // The Confirm handler is attached only after the push completes, so the handler
                // below is wired while the dialog is already showing.
                await PopupNavigation.Instance.PushAsync(pageConfirmAcept);
                
            pageConfirmAcept.Confirm += async ( PopUpConfirm.Evento ev) => {

                // The confirmation is removed before anything else is pushed, so the loader and
                // alerts land on top of this page rather than the dialog.
                await PopupNavigation.Instance.RemovePageAsync(pageConfirmAcept);
                
                if (ev == PopUpConfirm.Evento.Confirm)
                {
                    
                    await PopupNavigation.Instance.PushAsync(loader);   
                    var transAceptOrder = await ApiCalls.AceptService((int)idOrder, DataApplication.DataUser.MiUsuario.id_usuario, idClient,idType);

                    // Two checks: the outer one covers the transport call itself, the inner one
                    // covers the server's reported result.
                    if (transAceptOrder.IsSuccess())
                    {
                        if (transAceptOrder.Result.IsSuccess())
                        {
                            var alert =
                                new PopUpAlert("Operación en proceso", PopUpAlert.TypeAlert.SUCCESS);
                            await PopupNavigation.Instance.PushAsync(alert);
                            // The timer runs once, after 3 seconds, because the callback returns
                            // false. It removes the alert only if it is still stacked, since the
                            // user may already have dismissed it.
                            Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                            {
                                if (PopupNavigation.Instance.PopupStack.Contains(alert))
                                {
                                    PopupNavigation.Instance.RemovePageAsync(alert);
                                }
                                
                                return false;
                            });
                            await PopupNavigation.Instance.RemovePageAsync(this);
                          
                            // The page is removed before the event fires, so listeners see it
                            // already closed.
                            acept?.Invoke(new OrderHelperHome(){ idOrder = idOrder, idTipoServicio = idType});
                            
                        }else if (string.IsNullOrEmpty(transAceptOrder.Result.Log))
                        {
                            // An empty Log on a failed result is reported as a connectivity
                            // problem. A non-empty Log is shown to the user as is.
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR));
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(transAceptOrder.Result.Log, PopUpAlert.TypeAlert.ERROR));
                        }
                        

                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error inesperado, reintenta más tarde", PopUpAlert.TypeAlert.ERROR));
                    }
                    
                    // Reached after each of the three outcome branches, so the loader is removed
                    // whether the call succeeded or not.
                    await PopupNavigation.Instance.RemovePageAsync(loader);   
                    
                    
                }
                    
                    
                    
                   

                };
            // Fires on both confirm and cancel, which is what re-enables the accept command after
            // either choice.
            pageConfirmAcept.Disappearing += PopUpConfirm_Disappearing;

            }
            catch (Exception e)
            {
                // Clears the flag and removes the loader only if it made it onto the stack.
                AceptAction = false;
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);   
                }
            }
        }

        private void PopUpConfirm_Disappearing(object sender, EventArgs e)
        {
            AceptAction = false;
        }

        /// <summary>
        /// Order variant: the request carries only IdPedido. Each failure path removes the loader
        /// before showing its alert and returning early.
        /// </summary>
        async void AceptOrder(int idOrder)
        {
            
            var loader = Methods.Methods.Loader();
            try
            {

             var pageConfirmAceptOrder = new PopUpConfirm("¿Estás seguro de aceptar este pedido?"); 
             // Unlike AceptServicio, the Disappearing handler is attached before the push.
             pageConfirmAceptOrder.Disappearing += PageConfirmAceptOrder_Disappearing;
             await PopupNavigation.Instance.PushAsync(pageConfirmAceptOrder);
             pageConfirmAceptOrder.Confirm += async ( PopUpConfirm.Evento ev) => {

                 await PopupNavigation.Instance.RemovePageAsync(pageConfirmAceptOrder);
                
                    if (ev == PopUpConfirm.Evento.Confirm)
                    {
                    
                        await PopupNavigation.Instance.PushAsync(loader);   
                      var transAceptOrder = await ApiCalls.AceptOrder(new AceptarPedidoRepartidor(){IdPedido = idOrder});

                        if (!transAceptOrder.IsSuccess())
                        {
                            await PopupNavigation.Instance.RemovePageAsync(loader);   
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al realizar la solicitud, reintenta más tarde", PopUpAlert.TypeAlert.ERROR));
                            return;
                        }
                        // The transport call succeeded, but the server's boolean Result says the
                        // accept was refused; Log, if present, explains why.
                        if (!transAceptOrder.Result.Result)
                        {
                            await PopupNavigation.Instance.RemovePageAsync(loader);   
                            if (string.IsNullOrEmpty(transAceptOrder.Result.Log))
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR));
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert(transAceptOrder.Result.Log , PopUpAlert.TypeAlert.ERROR));
                            }
                                     
                            return;
                        }

                        await PopupNavigation.Instance.RemovePageAsync(loader);   
                        // The success alert shows the server's Log text and, unlike the service
                        // flow, stays until the user dismisses it.
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(transAceptOrder.Result.Log ,PopUpAlert.TypeAlert.SUCCESS));
                        await PopupNavigation.Instance.RemovePageAsync(this);
                        // Orders always report idTipoServicio 1, matching the IdType that routed
                        // them here.
                        acept?.Invoke(new OrderHelperHome(){ idOrder = idOrder, idTipoServicio = 1});
                        
                    }
                    
            };


            }
            catch (Exception e)
            {
                
            }
        }

        /// <summary>
        /// Re-enables the accept command once the order confirmation popup leaves the stack,
        /// whatever the user chose.
        /// </summary>
        private void PageConfirmAceptOrder_Disappearing(object sender, EventArgs e)
        {
            AceptAction = false;
        }
    }
}
