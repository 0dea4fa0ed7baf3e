/*
 * Shows a popup asking the user to update the app: the update button opens the platform's store
 * page, and a tap handler closes the popup.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.PopUps
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopUpActualizacion : PopupPage
	{
        public string AppName
        {
            get { return Xamarin.Essentials.AppInfo.Name; }
        }

        public PopUpActualizacion()
		{
			InitializeComponent();

			// Background taps are ignored, so the popup closes only through the tap handler below.
			this.CloseWhenBackgroundIsClicked = false;

        }

        void Btn_Update_Clicked(System.Object sender, System.EventArgs e)
        {
			var packageName = Xamarin.Essentials.AppInfo.PackageName;
			string ruta = "";
			// On platforms other than iOS and Android, ruta stays empty.
			if (Device.RuntimePlatform == "iOS"){
				ruta = "https://apps.apple.com/mx/app/mireparto/id";
			}else if (Device.RuntimePlatform == "Android"){
				ruta = "https://play.google.com/store/apps/details?id=" + packageName;
			}
			Device.OpenUri(new Uri(ruta));
        }

        void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
        {
			try
			{
				// The true argument animates the removal of this popup.
				PopupNavigation.Instance.RemovePageAsync(this, true);
			}
			catch
			{
			}
        }
    }
}
