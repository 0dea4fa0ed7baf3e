/*
 * Displays the given comment text in a popup and removes the popup from the popup navigation stack
 * when the cancel button is clicked.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpComentarioRechazo : Rg.Plugins.Popup.Pages.PopupPage
    {
        private bool CloseAction;
        public PopUpComentarioRechazo(string comentario)
        {
            InitializeComponent();
            lblComentario.Text = comentario;
        }
        private async void btnCancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The flag blocks repeated taps during the animated removal, and a failed removal
                // clears it so closing can be retried.
                if (CloseAction == false)
                {
                    CloseAction = true;
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this, true);
                }
            }
            catch (Exception)
            {
                CloseAction = false;
            }            
        }
    }
}
