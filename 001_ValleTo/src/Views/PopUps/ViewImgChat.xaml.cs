/*
 * Shows a chat image from a URL in a popup page, cached for three minutes, and closes the popup
 * when its button is clicked.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewImgChat : Rg.Plugins.Popup.Pages.PopupPage
    {
        public ViewImgChat(string urlImage)
        {
            InitializeComponent ();
            // Strips any "Uri: " prefix so that the rest parses as a URI.
            urlImage = urlImage.Replace("Uri: ","");
            imageChat.Source = new UriImageSource { Uri = new Uri(urlImage), CachingEnabled = true, CacheValidity = new TimeSpan(0, 0, 3, 0) };
        }
        async void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // Removes this page from the popup navigation.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
