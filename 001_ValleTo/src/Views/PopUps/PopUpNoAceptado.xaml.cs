/*
 * Popup that tells the user the delivery named by the constructor argument has not accepted them
 * yet, and closes itself when its button is pressed.
 */
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpNoAceptado 
    {
        public PopUpNoAceptado (string suc)
		{
			InitializeComponent ();
            // This must follow InitializeComponent, which creates the msjSucursal label from the
            // XAML.
            msjSucursal.Text = "Todavía no has sido aceptado por la delivery " + suc;
		}


        void Button_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // Removes the topmost popup without awaiting the returned task.
                PopupNavigation.PopAsync();
            }
            catch { }
        }
	}
}
