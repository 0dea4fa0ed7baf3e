/*
 * Shows a popup that, when tapped, closes itself and then raises tryConnection so subscribers can
 * retry.
 */
using System;
using Rg.Plugins.Popup.Pages;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.PopUps
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopUpNoConnection : PopupPage
	{
		public delegate void TryConnection();
		public event TryConnection tryConnection;

		public PopUpNoConnection()
		{
			InitializeComponent();
		}

		private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			await Rg.Plugins.Popup.Extensions.NavigationExtension.RemovePopupPageAsync(Navigation, this);
			// Raised only after the popup is removed; with no subscribers, the null-conditional
			// call does nothing.
			tryConnection?.Invoke();
		} 
	}
}
