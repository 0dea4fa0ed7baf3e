/*
 * Shows a list of courier ratings in a popup whose view model wraps the given list, and removes
 * the popup when the button is tapped.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using ValleTo.Models.Calificaciones;
using ValleTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpComentsOrders: Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// True while a removal is awaiting, so repeated taps don't start a second removal of the
        /// same page.
        /// </summary>
        bool CloseAction = false;

        public PopUpComentsOrders(List<CalificacionRepartidorV2> listComents)
        {
            InitializeComponent();
            BindingContext = new ComentsOrdersViewModel(listComents);
        }

        async void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (CloseAction == false)
                {
                    CloseAction = true;
                    await PopupNavigation.Instance.RemovePageAsync(this);
                    CloseAction = false;
                }
            }
            catch(Exception)
            {
                // Cleared on failure so a later tap can retry closing.
                CloseAction = false;
            }
        }
    }
}
