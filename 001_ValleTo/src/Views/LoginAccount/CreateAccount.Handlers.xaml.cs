/*
 * Handles the driver sign-up page's buttons, back navigation and swipe. On create, the handler
 * checks connectivity and runs Validations. It then asks for confirmation and, on yes, posts the
 * sign-up and uploads the profile photo and each stored document. The ContinueAction and
 * CancelAction flags keep a second tap from opening a second popup while one flow is still active.
 * The popups' Disappearing handlers and the error paths reset those flags.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ValleTo.Clases;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.LoginAccount
{
    public partial class CreateAccount : ContentPage
    {
        /// <summary>
        /// Starts registration only when the device reports Internet access and no earlier attempt
        /// is still active. The actual sign-up happens later, in the Confirm handler, after this
        /// method has already returned.
        /// </summary>
        async void btnCreateAccount_Clicked(object sender, EventArgs e)
        {
            if (Xamarin.Essentials.Connectivity.NetworkAccess != Xamarin.Essentials.NetworkAccess.Internet)
            {
                // Without Internet access, the handler warns and returns before touching
                // ContinueAction, so the next tap can try again.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert("Verifica tu conexión a internet e intentalo de nuevo", Views.PopUps.PopUpAlert.TypeAlert.WARNING, "Cerrar"), true);
                return;
            }

            // The catch block looks for this loader on the popup stack, so it has to exist before
            // the try even though nothing here pushes it.
            var loader = Methods.Methods.Loader();

            try
            {
                // Continuar registro
                if (!ContinueAction)
                {
                    // The flag is raised before the awaits, so taps that arrive while validation
                    // or the confirm popup is pending are ignored.
                    ContinueAction = true;

                    // Validations has already shown its own error popup when it returns false, so
                    // the handler only clears the flag here.
                    if (!(await Validations()))
                    {
                        ContinueAction = false;
                        return;
                    }

                    var pageConfirm = new Views.PopUps.PopUpConfirm("Estás seguro de continuar con el proceso de registro?\nLos datos y documentos pasarán a revisión.");
                    // When the confirm popup goes away, whether by answer or dismissal, this
                    // handler clears ContinueAction and another attempt becomes possible.
                    pageConfirm.Disappearing += PageConfirm_Disappearing1;
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageConfirm, true);
                    // Runs when the user answers. The popup is removed first, so its Disappearing
                    // event has already reset ContinueAction before any network work begins.
                    pageConfirm.Confirm += async (result) =>
                    {
                        // The confirm popup is removed before any branch runs, so a "No" answer
                        // leaves only the page underneath.
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(pageConfirm, true);
                        switch (result)
                        {
                            case Views.PopUps.PopUpConfirm.Evento.Si:
                                // Alta del repartidor
                                loader = Methods.Methods.Loader();
                                // A fresh loader covers the screen during the sign-up and uploads,
                                // and every result branch removes it.
                                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader, true);

                                // Name, e-mail and branch code are trimmed, but the password is
                                // sent exactly as typed.
                                var signUpRepartidor = new Models.SignUpRepartidor
                                {
                                    nombre = entryName.Text.Trim(),
                                    correo = entryMail.Text.Trim(),
                                    celular = phone.PhoneData.PhoneNumber,
                                    contraseña = entryPass.Text,
                                    codigoVinculacion = entryCodeSucursal.Text.Trim()
                                };

                                // Two levels of success are checked below: the call itself, and
                                // the Result object inside it.
                                var response = await Controllers.ApiCalls.SignUp(signUpRepartidor);

                                if (response.IsSuccess() && response.Result.IsSuccess())
                                {
                                    // The profile photo and the document PDFs go up under the
                                    // driver's e-mail once the account exists.
                                    await Controllers.ApiCalls.SendProfilePhoto($"{signUpRepartidor.correo}.jpg", photoPerfil);
                                    // The documents are uploaded one at a time, in list order.
                                    // Each upload waits for the previous one to finish.
                                    foreach (var documento in documentoHelpers)
                                    {
                                        await Controllers.ApiCalls.SendDocPdf(documento.nombreDocumento, documento.arrayByteDocumento);
                                    }

                                    // The loader is dismissed before the result is shown.
                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);

                                    // The success alert is shown only after the photo and all
                                    // documents have been sent.
                                    var pageTYPG = new Views.PopUps.PopUpAlert("Puedes consultar la información de tu cuenta en cualquier momento, Prisaren. Ah, y un dato importante, NUNCA compartas tu NIP de acceso por tu seguridad.", Views.PopUps.PopUpAlert.TypeAlert.CORRECT, "Cerrar");
                                    pageTYPG.Disappearing += (alertSender, alertArgs) =>
                                    {
                                        // Closing the success alert removes this page from the
                                        // navigation stack, which ends the sign-up flow.
                                        Navigation.RemovePage(this);
                                    };

                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(pageTYPG, true);
                                }
                                else
                                {
                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                                    // If the call went through but the server refused the request,
                                    // its Log text is shown. Otherwise a generic connection
                                    // message appears.
                                    if (response.IsSuccess() && !string.IsNullOrEmpty(response.Result.Log))
                                    {
                                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert(response.Result.Log, Views.PopUps.PopUpAlert.TypeAlert.WARNING, "Cerrar"), true);
                                    }
                                    else
                                    {
                                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert("Tu registro no pudo completarse por favor." +
                                                                                                                                      "Revisa la conexión a internet e intenta de nuevo.", Views.PopUps.PopUpAlert.TypeAlert.WARNING, "Cerrar"), true);
                                    }
                                }

                                break;
                            // A "No" answer does nothing more, because the popup has already been
                            // removed and the flag cleared.
                            case Views.PopUps.PopUpConfirm.Evento.No:
                                break;
                            default:
                                break;
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                // This block removes the loader only if it is actually on the popup stack, then
                // clears the flag so the button works again.
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Contains(loader))
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);

                ContinueAction = false;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert("No se pudo continuar con el registro, intenta de nuevo.", Views.PopUps.PopUpAlert.TypeAlert.WARNING, "Cerrar"), true);
            }
        }

        /// <summary>
        /// Subscribed to the confirm popup's Disappearing event in the create handler.
        /// </summary>
        void PageConfirm_Disappearing1(object sender, EventArgs e) => ContinueAction = false;

        /// <summary>
        /// Checks the fields in a fixed order and stops at the first failure, showing one error
        /// popup for it. Only the branch-code step calls the server, and it runs after every local
        /// check has passed.
        /// </summary>
        async Task<bool> Validations()
        {
            if (string.IsNullOrEmpty(entryName.Text))
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert("Por favor ingresa tu nombre", Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                return false;
            }

            // Each character must be a letter or a separator. "Ana María" passes because the space
            // is a separator, but "Ana-María" or "Ana2" fail. Accented letters count as letters.
            var chars = entryName.Text.ToCharArray().ToList();

            foreach (var item in chars)
            {
                if (!char.IsLetter(item) && !char.IsSeparator(item))
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert("Solo puedes agregar letras en el campo nombre", Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                    return false;
                }
            }

            if (string.IsNullOrEmpty(entryMail.Text))
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert("Por favor ingresa tu correo electrónico", Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                return false;
            }

            if (!Methods.Methods.IsEmail(entryMail.Text.Trim()))
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert("El formato del correo electrónico es incorrecto, revisalo y reintenta nuevamente", Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                return false;
            }

            // A missing PhoneData object and an empty number are treated the same way.
            if (phone.PhoneData == null || string.IsNullOrWhiteSpace(phone.PhoneData.PhoneNumber))
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert("Por favor ingresa tu número de teléfono", Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                return false;
            }

            // The length check runs only when a prefix is chosen; a missing prefix is reported
            // further down. If minimo is 8 and maximo is 10, the message says "at least 8". If
            // both are 10, it says "must have 10".
            if (phone.PhoneData.Prefijo != null && phone.PhoneData.PhoneNumber.Length < phone.PhoneData.Prefijo.minimo)
            {
                if (phone.PhoneData.Prefijo.minimo < phone.PhoneData.Prefijo.maximo)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert( $"El número de teléfono debe tener al menos {phone.PhoneData.Prefijo.minimo} dígitos.", Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                }
                else
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert($"El número de teléfono debe tener {phone.PhoneData.Prefijo.maximo} dígitos.", Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                }

                ContinueAction = false;
                return false;
            }

            // Only ASCII digits are accepted, so spaces, dashes or a leading "+" fail this check.
            var regex = new System.Text.RegularExpressions.Regex(@"^[0-9]+$");

            if (!regex.IsMatch(phone.PhoneData.PhoneNumber))
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert("El número de teléfono debe tener solo dígitos.", Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                return false;
            }

            if (phone.PhoneData.Prefijo == null)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert("Debes seleccionar el prefijo telefónico", Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                return false;
            }

            if (string.IsNullOrEmpty(entryPass.Text))
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert("Por favor ingresa tu contraseña", Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                return false;
            }

            // Only the length of the password is checked, so any six characters are accepted.
            if (entryPass.Text.Length < 6)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert("La contraseña debe tener al menos 6 caracteres", Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                return false;
            }

            if (!havePhoto)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert("Por favor sube tu foto de perfil", Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                return false;
            }

            // -1 is the value that means no vehicle has been picked.
            if (idVehiculoSelected.Equals(-1))
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert("Por favor selecciona un vehículo para tus repartos", Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                return false;
            }

            if (string.IsNullOrEmpty(entryCodeSucursal.Text))
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert("Por favor ingresa un código de sucursal", Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                return false;
            }

            // Lengths below 5 are rejected. A code of 5 or more characters goes on to the server
            // check.
            if (entryCodeSucursal.Text.Length < 5)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert("El código de sucursal debe ser de 5 caracteres", Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                // ValidateCodeAction is reset in both branch-code failure branches.
                ValidateCodeAction = false;
                return false;
            }

            // The code is sent untrimmed here, while the sign-up model trims it.
            var valid = await Controllers.ApiCalls.ValidateCodeSucursal(entryCodeSucursal.Text);
            if (!valid.Result.Result)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert("El código de sucursal no es valido, verifique el código", Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                ValidateCodeAction = false;
                return false;
            }

            // Accepting the privacy notice is checked last, after the server has already validated
            // the code.
            if (!rbAvisos.IsChecked)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new Views.PopUps.PopUpAlert("Debes aceptar el aviso de privacidad", Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returning true consumes the hardware back press. The page closes only if the user
        /// confirms cancellation in Cancel_Tapped.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Cancel_Tapped(null, null);

            return true;
        }

        /// <summary>
        /// Asks whether to abandon registration and removes the page on "Si". CancelAction keeps
        /// repeated back presses or swipes from stacking confirm popups.
        /// </summary>
        async void Cancel_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!CancelAction)
                {
                    CancelAction = true;

                    // The handler waits a quarter second before showing the confirmation.
                    await Task.Delay(250);

                    var pageConfirm = await new Views.PopUps.PopUpConfirmationV2("¿Deseas cancelar el registro de tu cuenta?").Show();

                    if (pageConfirm == Views.PopUps.PopUpConfirmationV2.Evento.Si)
                    {
                        Navigation.RemovePage(this);
                    }

                    // The flag is cleared whatever the answer, and the catch block also clears it,
                    // so cancelling can be requested again.
                    CancelAction = false;
                }
            }
            catch (Exception)
            {
                CancelAction = false;
            }
        }

        /// <summary>
        /// Clears CancelAction when the popup it is attached to disappears.
        /// </summary>
        void PageConfirm_Disappearing(object sender, EventArgs e) => CancelAction = false;

        /// <summary>
        /// On iOS, a right swipe takes the same path as the back button. On other platforms swipes
        /// are ignored, and any exception is swallowed.
        /// </summary>
        void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            try
            {
                if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == Device.iOS)
                {
                    Cancel_Tapped(null, null);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
