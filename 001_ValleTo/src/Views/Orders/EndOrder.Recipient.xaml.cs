/*
 * Hides the products title, product scroll view and continue button while the recipient entry has
 * focus, and shows all three again when it loses focus.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace ValleTo.Views.Orders
{
    public partial class EndOrder : PopupPage
    {
        private void entryQuienRecibe_Focused(object sender, FocusEventArgs e)
        {
            // Any exception while changing visibility is caught and ignored, so the handler never
            // throws.
            try
            {
                TitleProductos.IsVisible = false;
                ScrollProducts.IsVisible = false;
                btnContinue.IsVisible = false;
            }
            catch (Exception)
            {
            }
        }

        private void entryQuienRecibe_Unfocused(object sender, FocusEventArgs e)
        {
            try
            {
                // Restores the same three views that the Focused handler hid.
                TitleProductos.IsVisible = true;
                ScrollProducts.IsVisible = true;
                btnContinue.IsVisible = true;
            }
            catch (Exception)
            {
            }
        }

    }
}
