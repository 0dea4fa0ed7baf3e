/*
 * Runs the app's login screen. A login tap first checks the app version with the server, then
 * checks the form locally, then reads the device location, and finally sends the credentials along
 * with the Firebase token and socket id. The server's answer picks one of several paths: saving
 * the session and opening Home, confirming the phone by SMS, showing an error, or forcing the
 * close of a session on another device and logging in again. Three boolean flags stop repeated
 * taps from starting the same action twice. The user's email and password are kept between runs so
 * a tap can fill both fields.
 */
using System;
using Rg.Plugins.Popup.Extensions;
using ValleTo.Views.PopUps;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.Threading.Tasks;
using System.Linq;
using Xamarin.Forms;
using static ValleTo.Views.PopUps.PopUpAlert;
using Rg.Plugins.Popup.Services;
using ValleTo.Controllers;
using ValleTo.Clases;
using ValleTo.Methods;
using ValleTo.Interfaces;

namespace ValleTo.Views.LoginAccount
{
    public partial class Login : ContentPage
    {
        /// <summary>
        /// Blocks a second push of the create-account page while one is in progress; it is cleared
        /// after the push plus a short delay, or on error.
        /// </summary>
        bool CreateAccountAction = false;
        /// <summary>
        /// Blocks overlapping login attempts. Every exit from the login handler clears it, except
        /// the forced-session path, where the confirm popup's Disappearing handler clears it.
        /// OnAppearing also clears it when the page is shown again.
        /// </summary>
        bool LoginAction = false;
        /// <summary>
        /// Blocks a second push of the password-recovery page while one is in progress.
        /// </summary>
        bool PasswordRAction = false;
        /// <summary>
        /// The credentials of the last attempt are kept here because ForceSesion sends the same
        /// request again after closing the other session.
        /// </summary>
        Models.Login _Login;
        /// <summary>
        /// Holds the password read back from secure storage when the user taps the autocomplete
        /// suggestion.
        /// </summary>
        string passwordR;

        public Login()
        {
            InitializeComponent();

            // Adjusts the page for the iPhone safe area before the version label is set.
            Helpers.Extensions.SetIPhoneSafeArea(this);

            lblVersion.Text = "Versión " + AppInfo.VersionString;
        }

        /// <summary>
        /// Asks the server whether this app version may be used. It returns true when login may
        /// continue. A null response or status 400 shows a retry popup. An older version shows the
        /// update popup. Any other failed response still returns true, so a server-side error does
        /// not block login. Exceptions return false.
        /// </summary>
        async Task<bool> ValidateVersion()
        {
            Rg.Plugins.Popup.Pages.PopupPage loader = Methods.Methods.Loader();

            try
            {
                await PopupNavigation.Instance.PushAsync(loader, true);

                // The platform code sent to the server is "1" on Android and "2" on any other
                // platform.
                string convertion = Device.RuntimePlatform == "Android" ? "1" : "2";

                string version = AppInfo.VersionString;
                var transactionVersion = await ApiCalls.GetVersion(convertion, version);

                // A null response or status 400 is treated as no connection.
                if (transactionVersion is null || transactionVersion.StatusCode.Equals(400))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);

                    PopUpNoConnection popNoConnection = new PopUpNoConnection();
                    popNoConnection.Animation = Methods.Methods.AnimationPageFromBottom();

                    await this.Navigation.PushPopupAsync(popNoConnection, true);

                    // Retrying calls ValidateVersion again through the handler, which starts a new
                    // check with its own loader. The handler is attached only after the popup has
                    // been pushed.
                    popNoConnection.tryConnection += PopNoConnection_tryConnection;

                    return false;
                }

                if (transactionVersion.IsSuccess())
                {
                    // A false inner result means this version is no longer accepted, so the user
                    // sees the update popup and login stops.
                    if (!transactionVersion.Result.Result)
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                        await this.Navigation.PushPopupAsync(new PopUpActualizacion(), true);
                        return false;
                    }


                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    return true;
                }
                else
                {
                    // The loader is removed only if it is still on the popup stack, so it is never
                    // removed twice.
                    if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Methods.Methods.GetLogError(nameof(Login), nameof(ValidateVersion), ex.Message);

                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                }

                return false;
            }
        }

        /// <summary>
        /// Handler for the retry button on the no-connection popup. Its result is not used, so a
        /// successful retry does not resume a login that was in progress.
        /// </summary>
        private async void PopNoConnection_tryConnection()
        {
            await ValidateVersion();
        }

        /// <summary>
        /// Inverts the base result. In Xamarin.Forms, returning true marks the hardware back press
        /// as handled, so the page is not popped while the base returns false.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return !base.OnBackButtonPressed();
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure, with a warning popup: GPS on,
        /// email present, email well formed (trimmed), password present. For example, an empty
        /// email with GPS off reports only the GPS problem.
        /// </summary>
        async Task<bool> Validations()
        {
            // ** ** ** ** ** Validaciones locales ** ** ** ** **
            if (!Methods.Methods.ValidateGPSEnabled())
            {
                await this.Navigation.PushPopupAsync(new PopUpAlert("Por favor enciende la ubicación de tu dispositivo.", TypeAlert.WARNING, "Cerrar"), true);
                return false;
            }
            if (string.IsNullOrEmpty(entryUser.Text))
            {
                await this.Navigation.PushPopupAsync(new PopUpAlert("Por favor, ingresa tu correo.", TypeAlert.WARNING, "Cerrar"), true);
                return false;
            }
            if (!Methods.Methods.IsEmail(entryUser.Text.Trim()))
            {
                await this.Navigation.PushPopupAsync(new PopUpAlert("Por favor ingresa un correo válido", TypeAlert.WARNING, "Cerrar"), true);
                return false;
            }
            if (string.IsNullOrEmpty(entryPass.Text))
            {
                await this.Navigation.PushPopupAsync(new PopUpAlert("Por favor, ingresa tu contraseña.", TypeAlert.WARNING, "Cerrar"), true);
                return false;
            }


            return true;
        }

        /// <summary>
        /// Requests the always-on location permission. If it is denied and the user chooses to go
        /// to settings, it opens the app settings and returns true without checking the permission
        /// again. It returns false only when the user picks "Ahora no".
        /// </summary>
        public async Task<bool> ValidatePermissions()
        {
            var status = await Methods.Methods.RequestPermission<Permissions.LocationAlways>();

            if (status != PermissionStatus.Granted)
            {
                var result = await Application.Current.MainPage.DisplayAlert("Esta función requiere acceso a la ubicación.", "Necesitamos tu ubicación para poder asignarte pedidos.", "Ir a configuración", "Ahora no");
                if (result)
                {
                    DependencyService.Get<IAppSettings>().OpenAppSettings();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        public async Task RequestPermissions()
        {
        }

        void entryUser_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.NewTextValue))
            {
                frameAutoComplete.IsVisible = false;
            }
            else
            {
                // The cached email expires 30 days after it is saved by SaveDataUserSesion. Once
                // it has expired the method returns early and leaves the frame as it was.
                if (MonkeyCache.FileStore.Barrel.Current.IsExpired("email"))
                {
                    return;
                }

                var EmailLocal = MonkeyCache.FileStore.Barrel.Current.Get<string>("email");

                if (EmailLocal.Contains(e.NewTextValue))
                {
                    frameAutoComplete.IsVisible = true;
                    correoAuto.Text = EmailLocal;
                }
                else
                {
                    frameAutoComplete.IsVisible = false;
                }

            }
        }
        /// <summary>
        /// On iOS the content is shifted 50 units up while an entry has focus and back down when it
        /// loses focus. Each focus handler must be matched by its unfocus handler, or the page
        /// stays shifted.
        /// </summary>
        async void entryUser_Unfocused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                Content.TranslationY += 50;
            }
        }
        /// <summary>
        /// Toggles the password mask. The sender is expected to be the eye label, whose glyph comes
        /// from the "Eye" or "Eye_Blocked" application resources depending on the new state.
        /// </summary>
        void Password_Tapped(object sender, EventArgs e)
        {
            Label lblPassword = sender as Label;
            entryPass.IsPassword = !entryPass.IsPassword;
            if (entryPass.IsPassword)
            {
                lblPassword.Text = (string)Application.Current.Resources["Eye"];
            }
            else
            {
                lblPassword.Text = (string)Application.Current.Resources["Eye_Blocked"];
            }
        }
        /// <summary>
        /// PasswordRAction is cleared once the push has finished, so taps made during the push
        /// animation are ignored.
        /// </summary>
        async void ReestablishPass_Tapped(object sender, System.EventArgs e)
        {
            try
            {
                if (!PasswordRAction)
                {
                    PasswordRAction = true;
                    await Navigation.PushAsync(new EmailRecoveryPassword(), true);
                    PasswordRAction = false;
                }
            }
            catch (Exception)
            {
                PasswordRAction = false;
            }

        }
        /// <summary>
        /// The extra 200 ms delay after the push keeps taps made right after navigation from
        /// opening a second page.
        /// </summary>
        async void CreateAccount_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!CreateAccountAction)
                {
                    CreateAccountAction = true;
                    await Navigation.PushAsync(new CreateAccount(), true);
                    await Task.Delay(200);
                    CreateAccountAction = false;
                }
            }
            catch (Exception)
            {
                CreateAccountAction = false;
            }
        }
        /// <summary>
        /// Main login flow. The order matters: the version check runs before the local validations
        /// so an outdated app is caught first, and the loader is shown only after both pass. Typing
        /// "GET_IP" as the user shows the server URL and environment instead of logging in.
        /// </summary>
        async void btn_login_Clicked(object sender, EventArgs e)
        {
            Rg.Plugins.Popup.Pages.PopupPage loader = Methods.Methods.Loader();

            try
            {
                if (!LoginAction)
                {
                    LoginAction = true;

                    // The literal "GET_IP" check comes before any validation, so it works even
                    // without GPS or a password.
                    if (!string.IsNullOrEmpty(entryUser.Text) && entryUser.Text.Equals("GET_IP"))
                    {
                        await Application.Current.MainPage.DisplayAlert("INFORMACIÓN", $"Aplicación conectada a: \n \u0008{Services.ApiServices.URL}\u0008 \nAmbiente: {Services.ApiServices.AMBIENTE}", "OK");
                        LoginAction = false;
                        return;
                    }

                    if (await ValidateVersion() == false)
                    {
                        LoginAction = false;
                        return;
                    }

                    if (await Validations() == false)
                    {
                        LoginAction = false;
                        return;
                    }

                    await PopupNavigation.Instance.PushAsync(loader, true);

                    // Location lookup: the last known fix is used first. If there is none, a fresh
                    // fix is raced against a 5000 ms delay, and on timeout or any exception the
                    // coordinates become 0, 0. Login therefore always goes ahead, at worst with 0,
                    // 0.
                    Xamarin.Essentials.GeolocationRequest request = new GeolocationRequest(GeolocationAccuracy.Medium);
                    Location location = new Location();
                    try
                    {
                        location = await Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync();

                        if (location == null)
                        {
                            var cancelSrc = Xamarin.Essentials.Geolocation.GetLocationAsync();
                            int delay = 5000;
                            if (await Task.WhenAny(cancelSrc, Task.Delay(delay)) == cancelSrc)
                            {
                                // WhenAny returned the location task itself, so it has already
                                // finished and reading Result does not block.
                                location = cancelSrc.Result;
                            }
                            else
                            {
                                location = new Location();
                                location.Longitude = 0;
                                location.Latitude = 0;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        location = new Location();
                        location.Longitude = 0;
                        location.Latitude = 0;
                    }

                    //Funcion para registrar token de firebase
                    if (string.IsNullOrWhiteSpace(DataApplication.TokenDeviceFB))
                    {
                        // The push token is read once and reused by later attempts and by
                        // SaveDataUserSesion.
                        DataApplication.TokenDeviceFB = DependencyService.Get<IFirebaseServices>().GetToken();
                    }


                    // OS uses the same mapping as the version check: 1 for Android and 2 for
                    // anything else.
                    _Login = new Models.Login
                    {
                        contraseña = entryPass.Text.Trim(),
                        correo = entryUser.Text.Trim(),
                        socketID = DataApplication.SocketConnection,
                        tokenDispositivo = DataApplication.TokenDeviceFB,
                        version = AppInfo.VersionString,
                        latitud = location.Latitude.ToString(),
                        longitud = location.Longitude.ToString(),
                        OS = Device.RuntimePlatform == "Android" ? 1 : 2
                    };

                    var responseLogin = await ApiCalls.Login(_Login);

                    if (responseLogin.IsSuccess())
                    {
                        // Status 23 starts phone confirmation. The app looks up the phone number
                        // by email, sends an SMS code through Firebase, and opens SecurityCode
                        // with the email, phone and password. An inactive delivery account is
                        // reported with the branch phone number instead.
                        if (responseLogin.Result.StatusCode.Equals(23))//--- Debo confirmar celular
                        {
                            if (responseLogin.Result.Log == "La delivery está inactiva")
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUps.PopUpDeliveryNotActive(responseLogin.Result.Result.Sucursal.telefono), true);
                                LoginAction = false;
                                await PopupNavigation.Instance.RemovePageAsync(loader, true);
                                return;
                            }

                            // An empty partner id is filled from the entered email before the
                            // phone lookup. The call's return value is not used here.
                            if (DataApplication.IdSocio == default(Guid))
                            {
                                await ApiCalls.GetIdSocioByCode(entryUser.Text.Trim());
                            }

                            var celularLogin = "";
                            var responseDataUser = await ApiCalls.GetCelularByCorreo(entryUser.Text.Trim()); //Metodo Correo

                            // If the outer lookup fails, the flow stops without a message. If the
                            // outer call succeeds but the inner one fails, celularLogin stays
                            // empty and the next check shows the error.
                            if (responseDataUser.IsSuccess())
                            {
                                if (responseDataUser.Result.IsSuccess())
                                {
                                    celularLogin = responseDataUser.Result.Result;
                                }
                            }
                            else
                            {
                                LoginAction = false;
                                await PopupNavigation.Instance.RemovePageAsync(loader, true);
                                return;
                            }

                            if (string.IsNullOrWhiteSpace(celularLogin))
                            {
                                if (string.IsNullOrEmpty(responseDataUser.Result.Log))
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", TypeAlert.ERROR, "Cerrar"), true);
                                }
                                else
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert(responseDataUser.Result.Log, TypeAlert.ERROR, "Cerrar"), true);
                                }
                                LoginAction = false;
                                await PopupNavigation.Instance.RemovePageAsync(loader, true);
                                return;
                            }

                            // The stored number is treated as local and gets the "+52" prefix. For
                            // example, "5512345678" becomes "+525512345678".
                            await DependencyService.Get<IServiceSMSFirebase>().SendMsj("+52" + celularLogin);

                            // A short pause after sending the SMS, before SecurityCode is pushed.
                            await Task.Delay(500);
                            await Navigation.PushAsync(new SecurityCode(entryUser.Text.Trim(), celularLogin, false, entryPass.Text, ""),true);

                            LoginAction = false;
                            await PopupNavigation.Instance.RemovePageAsync(loader, true);
                            return;
                        }
                        // SaveDataUserSesion is async void, so the flag reset and loader removal
                        // below run while it is still saving and navigating to Home.
                        if (responseLogin.Result.StatusCode.Equals(200))
                        {
                            SaveDataUserSesion(responseLogin.Result.Result);
                            LoginAction = false;
                            await PopupNavigation.Instance.RemovePageAsync(loader, true);
                            return;
                        }
                        else if (responseLogin.Result.Log.Equals("Tienes una sesión iniciada en otro dispositivo, debes cerrarla para poder entrar"))
                        {
                            await PopupNavigation.Instance.RemovePageAsync(loader, true);
                            ForceSesion();
                            return;
                        }
                        else
                        {
                            LoginAction = false;
                            // A 404 shows the server message, or a connection hint when the
                            // message is empty. Any other status only removes the loader, with no
                            // message.
                            if (responseLogin.Result.StatusCode.Equals(404))
                            {
                                if (string.IsNullOrEmpty(responseLogin.Result.Log))
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", TypeAlert.ERROR, "Cerrar"), true);
                                }
                                else
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert(responseLogin.Result.Log, TypeAlert.ERROR, "Cerrar"), true);
                                }

                                await PopupNavigation.Instance.RemovePageAsync(loader, true);
                                return;
                            }
                            else
                            {
                                await PopupNavigation.Instance.RemovePageAsync(loader, true);
                            }

                        }
                    }
                    else
                    {
                        LoginAction = false;
                        // A failed call still reads Result.Log, to show the server's reason when
                        // there is one.
                        if (string.IsNullOrEmpty(responseLogin.Result.Log))
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", TypeAlert.ERROR, "Cerrar"), true);
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(responseLogin.Result.Log, TypeAlert.ERROR, "Cerrar"), true);
                        }
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    }
                }


            }
            catch (Exception ex)
            {
                // Any exception unlocks the button, shows a generic error, and removes the loader
                // if it is still shown.
                LoginAction = false;

                await this.Navigation.PushPopupAsync(new PopUpAlert("Ocurrió un error al iniciar sesión, reintenta más tarde", TypeAlert.ERROR, "Cerrar"), true);
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
            }
        }


        /// <summary>
        /// Asks whether to close the session on the other device. On accept it logs out with the
        /// entered credentials and, if that returns 200, sends the saved _Login again. It relies on
        /// btn_login_Clicked having set _Login first. Any other answer just closes the confirm
        /// popup.
        /// </summary>
        async void ForceSesion()
        {
            Rg.Plugins.Popup.Pages.PopupPage loader = Methods.Methods.Loader();
            // Captured by the Confirm handler so that only the first accept runs; a second accept
            // event returns at once.
            var accion = false;
            try
            {
                PopUpConfirm PopUpConf = new PopUpConfirm("Tienes una sesión iniciada en otro dispositivo, debes cerrarla para poder entrar. \n¿Deseas forzar el cierre?");
                await this.Navigation.PushPopupAsync(PopUpConf, true);

                // Closing the confirm popup in any way clears LoginAction, which unlocks the login
                // button for this path.
                PopUpConf.Disappearing += PopUpConfirm_Disappearing;
                PopUpConf.Confirm += async (evento) =>
                {
                    switch (evento)
                    {
                        case PopUpConfirm.Evento.Aceptar:
                            if (accion)
                                return;
                            accion = true;
                            await this.Navigation.RemovePopupPageAsync(PopUpConf, true);
                            await this.Navigation.PushPopupAsync(loader, true);
                            //---  Liberar la sesión
                            var trasactionLogout = await ApiCalls.LogOut(new Models.LogOut
                            {
                                contraseña = entryPass.Text.Trim(),
                                correo = entryUser.Text.Trim()
                            });
                            if (trasactionLogout.IsSuccess())
                            {
                                // Only a logout with status 200 leads to a new login. Otherwise
                                // control falls through to removing the loader.
                                if (trasactionLogout.Result.StatusCode.Equals(200))
                                {
                                    //------- Obtengo la información de la sesión
                                    var response = await ApiCalls.Login(_Login);
                                    if (response.IsSuccess())
                                    {
                                        if (response.Result.StatusCode.Equals(200))
                                        {
                                            SaveDataUserSesion(response.Result.Result);
                                        }
                                    }
                                    else
                                    {
                                        // A failed retry shows the server message when there is
                                        // one, or a generic error when Log is null or empty, and
                                        // then removes the loader.
                                        if (response.Result.Log == null)
                                        {
                                            await this.Navigation.PushPopupAsync(new PopUpAlert("Ocurrió un error al iniciar sesión, reintenta más tarde.", TypeAlert.ERROR, "Cerrar"), true);
                                            await this.Navigation.RemovePopupPageAsync(loader, true);
                                        }
                                        else
                                        {
                                            if (string.IsNullOrEmpty(response.Result.Log))
                                            {
                                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", TypeAlert.ERROR, "Cerrar"), true);
                                            }
                                            else
                                            {
                                                await this.Navigation.PushPopupAsync(new PopUpAlert(response.Result.Log, TypeAlert.ERROR, "Cerrar"), true);
                                            }
                                            await this.Navigation.RemovePopupPageAsync(loader, true);
                                        }
                                    }
                                }
                            }

                            // The loader is removed here on every Accept path where it is still
                            // shown.
                            if (PopupNavigation.Instance.PopupStack.Contains(loader))
                            {
                                await this.Navigation.RemovePopupPageAsync(loader, true);
                            }
                            break;
                        default:
                            // Declining only closes the confirm popup. Its Disappearing handler
                            // then clears LoginAction.
                            await this.Navigation.RemovePopupPageAsync(PopUpConf, true);
                            break;
                    }
                    return;
                };
            }
            catch (Exception ex)
            {
                // Only the flag reset and the loader removal are tried here.
                LoginAction = false;
                if (this.Navigation.ModalStack.Contains(loader))
                {
                    await this.Navigation.RemovePopupPageAsync(loader, true);
                }

            }
        }
        void PopUpConfirm_Disappearing(object sender, EventArgs e)
        {
            LoginAction = false;
        }
        /// <summary>
        /// Saves a successful session and opens Home. It registers the push token under the user
        /// id, keeps the user in DataApplication, remembers the email for 30 days for the
        /// autocomplete, and stores the password in SecureStorage (or removes it when it is null).
        /// </summary>
        async void SaveDataUserSesion(Models.User userSesion)
        {
            try
            {
                DependencyService.Get<IFirebaseServices>().SetToken(DataApplication.TokenDeviceFB, userSesion.MiUsuario.id_usuario);
                //-- Guardo la info como variable
                DataApplication.DataUser = userSesion;

                MonkeyCache.FileStore.Barrel.Current.Add<string>(key: "email", data: userSesion.MiUsuario.usuario.correo, expireIn: TimeSpan.FromDays(30));
                // Any password cached in the barrel is cleared so that SecureStorage is the only
                // copy, which is the copy GetStoredPassword reads.
                MonkeyCache.FileStore.Barrel.Current.Empty("pass");
                // Storage errors are swallowed so a failure to save the password does not stop the
                // navigation to Home.
                try
                {
                    if (userSesion.MiUsuario.usuario.contraseña != null)
                    {
                        await SecureStorage.SetAsync("pass", userSesion.MiUsuario.usuario.contraseña);
                    }
                    else
                    {
                        SecureStorage.Remove("pass");
                    }
                }
                catch (Exception)
                {
                }

                //Guardar información de sesión
                DAO.SesionActive sesion = new DAO.SesionActive() { HasSesion = true, id = (int)new Random().NextDouble() };
                // All stored session rows are deleted before the insert, so exactly one
                // active-session record remains.
                DAO.SesionDAO.Instance.Collection.DeleteAll();
                DAO.SesionDAO.Instance.Collection.Insert(sesion);


                //Navegación a Home
                await this.Navigation.PushAsync(new Home.HomeV4_2());
                // The login page is removed after Home is pushed, so going back from Home does not
                // return to it.
                Navigation.RemovePage(this);

            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Reads the saved password. A value still stored under "pass" in the barrel is first moved
        /// into SecureStorage and its barrel entry emptied, so both storage paths end up in
        /// SecureStorage. It returns null when nothing is stored.
        /// </summary>
        internal static async Task<string> GetStoredPassword()
        {
            var barrel = MonkeyCache.FileStore.Barrel.Current;
            if (barrel.Exists("pass"))
            {
                var previous = barrel.Get<string>("pass");
                barrel.Empty("pass");
                if (!string.IsNullOrEmpty(previous))
                {
                    await SecureStorage.SetAsync("pass", previous);
                }
            }
            return await SecureStorage.GetAsync("pass");
        }

        /// <summary>
        /// Fills both fields from the suggestion. A storage error leaves the password field empty
        /// but still fills the email and hides the suggestion.
        /// </summary>
        async void FillData_Tapped(object sender, EventArgs e)
        {
            try
            {
                passwordR = await GetStoredPassword();
            }
            catch (Exception)
            {
                passwordR = null;
            }
            entryPass.Text = passwordR;
            entryUser.Text = correoAuto.Text;
            frameAutoComplete.IsVisible = false;
        }

        /// <summary>
        /// App.Page records that Login is the current page. LoginAction is cleared so the button
        /// works again when the user returns from a pushed page such as SecurityCode.
        /// </summary>
        protected override void OnAppearing()
        {
            App.Page = "Login";
            LoginAction = false;
            base.OnAppearing();
        }
        /// <summary>
        /// App.Page is cleared when the page is hidden.
        /// </summary>
        protected override void OnDisappearing()
        {
            App.Page = "";
            base.OnDisappearing();
        }

        /// <summary>
        /// Shifts the content 50 units up on iOS; entryPass_Unfocused shifts it back.
        /// </summary>
        void entryPass_Focused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                Content.TranslationY -= 50;
            }
        }
        void entryPass_Unfocused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                Content.TranslationY += 50;
            }
        }
        /// <summary>
        /// Shifts the content 50 units up on iOS; entryUser_Unfocused shifts it back.
        /// </summary>
        void entryUser_Focused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                Content.TranslationY -= 50;
            }
        }
    }
}
