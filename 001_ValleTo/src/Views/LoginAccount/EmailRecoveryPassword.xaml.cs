/*
 * Takes an email address, asks the API for the phone number linked to it, sends a text message to
 * that number through a platform service, and then opens the security-code page. The send handler
 * uses a boolean guard so repeated taps while a request runs are ignored. It shows a loader popup
 * around the network call and removes it on each exit after it is shown. A tap, or a downward
 * swipe on iOS, removes the page from the navigation stack, guarded by a second flag.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using ValleTo.Views.PopUps;
using ValleTo.Controllers;
using ValleTo.Methods;
using ValleTo.Helpers;
using ValleTo.Clases;

namespace ValleTo.Views.LoginAccount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailRecoveryPassword : ContentPage
    {
        /// <summary>
        /// Set while a send is in progress and reset on each exit path, so a second tap before the
        /// first finishes skips the outer if and does nothing.
        /// </summary>
        bool ContinueAction;
        /// <summary>
        /// Set once the page starts removing itself and reset only if removal throws, so otherwise
        /// the close action runs at most once.
        /// </summary>
        bool CancelAction;
        public EmailRecoveryPassword()
        {
            InitializeComponent();
            this.SetIPhoneSafeArea();
        }

        private async void btnSendCode_Clicked(object sender, EventArgs e)
        {
            // Created before the try so the catch block can check whether this same instance is
            // still on the popup stack.
            var loader = Methods.Methods.Loader();
            try
            {
                if (!ContinueAction)
                {
                    ContinueAction = true;
                    // The null-conditional trim sends a null, empty or whitespace-only entry to
                    // this branch before any loader or API call.
                    if (string.IsNullOrWhiteSpace(entryMail.Text?.Trim()))
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ingresa tu correo electrónico", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                        ContinueAction = false;
                        return;
                    }

                    await PopupNavigation.Instance.PushAsync(loader, true);

                    var transExistCorreo = await ApiCalls.GetCelularByCorreo(entryMail.Text.Trim());
                    // Three failure layers are checked in order: the outer call status, the inner
                    // result status, then a null payload. Each one removes the loader, shows an
                    // alert and releases the guard.
                    if (!transExistCorreo.IsSuccess())
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al validar tu correo, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                        ContinueAction = false;
                        return;
                    }
                    else if (!transExistCorreo.Result.IsSuccess())
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                        // The server's log text is shown when present; otherwise a generic
                        // connectivity message is used.
                        if (string.IsNullOrEmpty(transExistCorreo.Result.Log))
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                        else
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(transExistCorreo.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);

                        ContinueAction = false;
                        return;
                    }
                    else if (transExistCorreo.Result.Result == null)
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);

                        if (string.IsNullOrEmpty(transExistCorreo.Result.Log))
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                        else
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(transExistCorreo.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);

                        ContinueAction = false;
                        return;
                    }
                    else
                    {
                        // The returned value is used as a phone number with the +52 country code
                        // prepended, e.g. "5512345678" becomes "+525512345678".
                        await DependencyService.Get<Interfaces.IServiceSMSFirebase>().SendMsj("+52" + transExistCorreo.Result.Result);
                        // Keeps the loader visible for a further 500 ms after the message request
                        // completes.
                        await System.Threading.Tasks.Task.Delay(500);
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);

                        //Pasamos a la siguiente pantalla
                        await Navigation.PushAsync(new SecurityCode(entryMail.Text.Trim(), transExistCorreo.Result.Result, true, null, ""));
                        ContinueAction = false;
                    }
                }
            }
            catch (Exception)
            {
                // Any exception resets the guard, removes the loader popup if still shown and
                // shows an error message.
                ContinueAction = false;
                // Failures during cleanup are swallowed so nothing escapes this async void
                // handler.
                try
                {
                    // The exception may occur before the loader was pushed or after it was
                    // removed, so it is removed only if still present.
                    if (PopupNavigation.Instance.PopupStack.Contains(loader))
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al validar tu correo, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                }
                catch (Exception)
                {
                }
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!CancelAction)
                {
                    CancelAction = true;
                    Navigation.RemovePage(this);
                }
            }
            catch (Exception)
            {
                // Resetting the flag lets the user try closing again after a failed removal.
                CancelAction = false;
            }
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            try
            {
                // Only downward swipes on iOS close the page, reusing the tap handler with null
                // arguments, which that handler never reads.
                if (e.Direction == SwipeDirection.Down && Device.RuntimePlatform == Device.iOS)
                {
                    TapGestureRecognizer_Tapped(null, null);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
