/*
 * Shows the details of one order or service as a popup page bound to an InfoOrderViewModel, and
 * opens further popups for its products and for the business and client address references. Each
 * constructor builds the view model from the order id and service type, fills it from the object
 * passed in, and fills it again from that same object whenever a "RefreshInfoOrders" message
 * arrives. Boolean flags stop a popup from being pushed twice, or this page from being removed
 * twice, while an earlier request is still in progress. Each opening flag is cleared when the
 * opened popup's Disappearing event fires.
 */
using FFImageLoading;
using L = ValleTo.Traslate.Resx;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValleTo.Models;
using static ValleTo.Models.Servicio;
using ValleTo.Methods;
using ValleTo.ViewModels;
using ValleTo.Views.PopUps;
using ValleTo.Services;
using Rg.Plugins.Popup.Services;

namespace ValleTo.Views.Orders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoOrder : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Set while the products popup is open, and cleared by its Disappearing handler or when
        /// pushing it throws.
        /// </summary>
        private bool OpenAction = false;
        /// <summary>
        /// Set only while RemovePageAsync is being awaited, so a second close request arriving
        /// meanwhile from the button, the swipe or the command is ignored.
        /// </summary>
        private bool CloseAction = false;
        private bool ReferenciasClientAction = false;
        private bool ReferenciasNegocioAction = false;
        private InfoOrderViewModel _ViewModel;
        private ICommand closeCommand;
        /// <summary>
        /// Created on first access and reused afterwards; it runs SendLocation, which closes this
        /// popup the same way btnClose_Clicked does.
        /// </summary>
        public ICommand CloseCommand => closeCommand ?? (closeCommand = new Command(SendLocation));
        /// <summary>
        /// Kept for the products popup, which receives the same id and service type as the view
        /// model.
        /// </summary>
        private int IdOrder;
        private int IdType;
        private async void SendLocation(object obj)
        {
            try
            {
                if (!CloseAction)
                {
                    CloseAction = true;
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this, true);
                    CloseAction = false;
                }
            }
            catch (Exception)
            {
            }
        }

        public InfoOrder(Pedido order, int idOrder, int idTipoServicio)
        {
            InitializeComponent();
            IdOrder = idOrder;
            IdType = idTipoServicio;
            BindingContext = _ViewModel = new InfoOrderViewModel(IdOrder, IdType);
            _ViewModel.SetInfoOrder(order );
            // The handler reuses the order captured here, so a refresh reads that same object
            // again rather than a new one, and the message payload is ignored.
            MessagingCenter.Subscribe<string>(this, "RefreshInfoOrders", wants2 =>
            {
                _ViewModel.SetInfoOrder(order);
            }
            );
        }

        public InfoOrder(ServicioInfo servicio, int idOrder, int idTipoServicio)
        {
            InitializeComponent();
            IdOrder = idOrder;
            IdType = idTipoServicio;
            BindingContext = _ViewModel = new InfoOrderViewModel(IdOrder, IdType);
            _ViewModel.SetInfoService(servicio);
            MessagingCenter.Subscribe<string>(this, "RefreshInfoOrders", wants2 =>
            {
                _ViewModel.SetInfoService(servicio);
            }
            );
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {

            try
            {
                if (!OpenAction)
                {
                    OpenAction = true;
                    PopUpProductsOrders productsPage = new PopUpProductsOrders(IdOrder, IdType);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(productsPage, true);
                    // The handler is attached only after the push completes, and its firing is
                    // what lets the products popup be opened again.
                    productsPage.Disappearing += ProductsPage_Disappearing;
                }
            }
            catch (Exception)
            {
                // Lets the user tap again after a failed push, since no Disappearing handler was
                // attached in that case.
                OpenAction = false;
            }


        }

        private void ProductsPage_Disappearing(object sender, EventArgs e)
        {
            OpenAction = false;
        }

        private async void btnClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!CloseAction)
                {
                    CloseAction = true;
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this, true);
                    CloseAction = false;
                }
            }
            catch (Exception)
            {
            }
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            try
            {
                if (e.Direction == SwipeDirection.Down)
                {
                    // Reuses the close path, including its CloseAction guard, and that method does
                    // not read the null arguments.
                    btnClose_Clicked(null, null);
                }
            }
            catch (Exception)
            {
            }
        }

        private void ReferenciasNegocio_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!ReferenciasNegocioAction)
                {
                    ReferenciasNegocioAction = true;
                    // The true argument selects the business variant, while the client handler
                    // passes false together with the client address and references.
                    PopUpReferences page = new PopUpReferences("Dirección del negocio", _ViewModel.ReferencesNegocio, _ViewModel.FachadasNegocio, true, _ViewModel.AddressBusiness)
                    {
                        Animation = Methods.Methods.AnimationPageFromBottom()
                    };
                    // Subscribed before the push so the flag is cleared whenever this popup
                    // closes.
                    page.Disappearing += PopReferences_Disappearing;
                    // The push is not awaited, so this method returns before the popup's animation
                    // finishes.
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(page, true);
                }
            }
            catch (Exception)
            {
                ReferenciasNegocioAction = false;
            }
        }

        private void PopReferences_Disappearing(object sender, EventArgs e)
        {
            ReferenciasNegocioAction = false;
        }

        private void ReferenciasClient_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!ReferenciasClientAction)
                {
                    ReferenciasClientAction = true;
                    PopUpReferences page = new PopUpReferences("Dirección del cliente", _ViewModel.ReferencesClient, _ViewModel.FachadasNegocio, false, _ViewModel.AddressClient)
                    {
                        Animation = Methods.Methods.AnimationPageFromBottom()
                    };
                    page.Disappearing += PopReferences_Disappearing1;
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(page, true);
                }
            }
            catch (Exception)
            {
                ReferenciasClientAction = false;
            }
        }

        /// <summary>
        /// Counterpart of PopReferences_Disappearing for the client popup, and it releases only the
        /// client flag.
        /// </summary>
        private void PopReferences_Disappearing1(object sender, EventArgs e)
        {
            ReferenciasClientAction = false;
        }
    }
}
