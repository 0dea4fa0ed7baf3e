/*
 * Popup page that keeps the phone number passed to its constructor and opens the device's phone
 * dialer with that number when its button is clicked.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpDeliveryNotActive : PopupPage
    {
        string telefonoSucursal;
        public PopUpDeliveryNotActive(string tel)
        {
            InitializeComponent();
            telefonoSucursal = tel;
        }
        private void Button_Clicked(object sender, System.EventArgs e)
        {
            // PhoneDialer.Open only shows the dialer with the number filled in, so the user still
            // places the call.
            PhoneDialer.Open(telefonoSucursal);
        }
    }
}
