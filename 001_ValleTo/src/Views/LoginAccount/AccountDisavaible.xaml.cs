/*
 * A popup whose button pushes a DeleteAccount page, built with false, and then closes the popup.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;

namespace ValleTo.Views.LoginAccount
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AccountDisavaible : PopupPage
	{

		bool deleteAccount;
		public AccountDisavaible ()
		{
			InitializeComponent ();

			// Background taps leave the popup open.
			CloseWhenBackgroundIsClicked = false;
		}




		async void Button_Clicked (object sender, EventArgs e)
		{
			// Ignores repeated taps until both awaited navigations finish and the flag is cleared.
			if (deleteAccount) {
				return;
			}
			deleteAccount = true;

			var ni = new DeleteAccount (false);
			await Navigation.PushAsync (ni);

			await PopupNavigation.PopAsync (true);


			deleteAccount = false;

		}
	}
}
