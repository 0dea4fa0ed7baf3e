/*
 * A compiled-XAML popup page that background taps cannot close, and whose back-button handling
 * inverts the base page's result.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Loader : PopupPage
    {
        public Loader()
        {
            InitializeComponent();

            CloseWhenBackgroundIsClicked = false;
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so this swallows the press whenever
            // the base would let it through.
            return !base.OnBackButtonPressed();
        }
    }
}
