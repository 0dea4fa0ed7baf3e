/*
 * Shows the products or articles of an order in a popup, with one ProductsOrderViewModel as the
 * binding context. The order-id constructor loads in-progress data, and the list constructors show
 * a historic list that is passed in. Closing removes the page from the popup navigation stack.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ValleTo.Models;
using static ValleTo.Models.Servicio;
using ValleTo.ViewModels;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace ValleTo.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpProductsOrders : PopupPage
    {
        /// <summary>
        /// Blocks repeated close taps while removal is awaited; it resets only if removal throws,
        /// so the user can retry.
        /// </summary>
        bool CloseAction = false;
        List<Productos> productosList;
        List<ServicioArticulo> articulosList;
        ProductsOrderViewModel _ViewModel;
        public PopUpProductsOrders(int idOrder, int idType)
        {
            InitializeComponent();
            BindingContext = _ViewModel = new ProductsOrderViewModel();
            // Type 1 loads products, types 2 or 3 load articles, and any other value loads
            // nothing.
            if (idType == 1)
            {
                _ViewModel.SetProductosInProgress(idOrder);
            }
            else if (idType == 2 || idType == 3)
            {
                _ViewModel.SetArticulosInProgress(idOrder);
            }
        }

        private async void btnClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!CloseAction)
                {
                    CloseAction = true;
                    await PopupNavigation.Instance.RemovePageAsync(this, true);
                }
            }
            catch (Exception)
            {
                CloseAction = false;
            }
        }

        public PopUpProductsOrders(List<Productos> productosList)
        {
            this.productosList = productosList;
            InitializeComponent();
            BindingContext = _ViewModel = new ProductsOrderViewModel();
            // Historic lists go straight to the view model with no order lookup.
            _ViewModel.SetProductsHistoric(productosList);
        }


        public PopUpProductsOrders(List<ServicioArticulo> articulosList)
        {
            this.articulosList = articulosList;
            InitializeComponent();
            BindingContext = _ViewModel = new ProductsOrderViewModel();
            _ViewModel.SetArticulosHistoric(articulosList);
        }
    }
}
