using ValleTo.Methods;
using ValleTo.Views.PopUps;
using ValleTo.Clases;
using System;
using System.Linq;
using Xamarin.Forms;
using Rg.Plugins.Popup.Pages;
using ValleTo.Controllers;
using ValleTo.Models;
using ValleTo.Models.Documents;
using System.Threading.Tasks;
using ValleTo.Interfaces;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;

namespace ValleTo.Views.LoginAccount
{
    public partial class CreateAccount
    {
        private async Task apk()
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
