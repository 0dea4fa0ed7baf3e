using ValleTo.Methods;
using ValleTo.Views.PopUps;
using ValleTo.Clases;
using System;
using System.Linq;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using ValleTo.Controllers;
using ValleTo.Models;
using static ValleTo.Models.Documents;
using System.Threading.Tasks;
using ValleTo.Interfaces;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;

namespace ValleTo.Views.LoginAccount
{
    public partial class CreateAccount
    {
        Color colorPrincipal = (Color)Xamarin.Forms.Application.Current.Resources["Gray"];
        /// <summary>
        /// Colour of the sign-up button: green once the notice is accepted, gray before.
        /// </summary>
        public Color ColorPrincipal
        {
            get => colorPrincipal;
            set { colorPrincipal = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Turns a cropped document photo into the PDF of its type (CreateAccount.Documents.xaml.cs, which
        /// needs Mivoza.Pdf).
        /// </summary>
        partial void OnEditDocument(int IDtipoDocumento, byte[] imageFile);

        /// <summary>
        /// Accepting the notice enables the sign-up button.
        /// </summary>
        void RadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            btnCreateAccount.IsEnabled = e.Value;
            ColorPrincipal = (Color)Xamarin.Forms.Application.Current.Resources[e.Value ? "Green" : "Gray"];
        }

        /// <summary>
        /// Nothing happens while the password is typed; Validations checks its length.
        /// </summary>
        void EnhancedEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private async Task LoadDocumentTypes()
        {
            var loader = global::ValleTo.Methods.Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader);

                // Clears the document types first, so a failed load leaves them null.
                ViewModel.Docs = null;
                ViewModel.Docs = await ViewModel.GetDocumentos();

                // Closes the loader only after the document types have loaded, so the popup stays
                // up during the request.
                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
            catch (Exception)
            {
                // Closes the loader on failure too, but only if it is still on the popup stack, so
                // no page is removed twice.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }
    }
}
