/*
 * Shows a popup whose binding context is a ShowFachadasViewModel built from the given strings, and
 * removes the popup when the close button is clicked.
 */
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using ValleTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpShowPhoto : PopupPage
    {
        /// <summary>
        /// Set while RemovePageAsync runs, so repeated taps during the close animation start no
        /// second removal.
        /// </summary>
        bool CloseAction;
        public PopUpShowPhoto(List<string> fachadas)
        {
            InitializeComponent();
            BindingContext = new ShowFachadasViewModel(fachadas);
        }
        private async void btnClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!CloseAction)
                {
                    CloseAction = true;
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
                    CloseAction = false;
                }
            }
            catch (Exception)
            {
                // Cleared on failure so a later tap can retry the close.
                CloseAction = false;
            }
        }
    }
}
