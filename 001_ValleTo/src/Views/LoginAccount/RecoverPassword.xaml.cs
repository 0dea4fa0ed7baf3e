/*
 * Lets a user set a new password for the account whose email is passed in, then optionally signs
 * them in with it. btnSave_Clicked validates the two entries, sends the restore request with a
 * loader popup shown, and then offers a confirmation popup. Accepting that popup calls Login,
 * which checks location services, gathers the Firebase token and device position, logs out and
 * back in, stores the session and navigates to the home page. The ContinueAction and CancelAction
 * flags block repeated saves and repeated back navigation.
 */
using LeoJHarris.FormsPlugin.Abstractions;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Services;
using System;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.DAO;
using ValleTo.Interfaces;
using ValleTo.Methods;
using ValleTo.Models;
using ValleTo.Models.CodigosValidacion;
using ValleTo.Views.Home;
using ValleTo.Views.PopUps;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.LoginAccount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecoverPassword : ContentPage
    {
        /// <summary>
        /// Set when a save request starts. It is reset after a transport failure, a server
        /// rejection or an exception, so the user can retry. It stays true after a successful
        /// restore, so the button cannot send the request again.
        /// </summary>
        bool ContinueAction;
        /// <summary>
        /// Set on the first back action so the page is removed from the navigation stack only once.
        /// </summary>
        bool CancelAction;
        string Codigo;
        /// <summary>
        /// The email that identifies the account, used both in the restore request and in the
        /// sign-in that follows.
        /// </summary>
        string Correo;
        public RecoverPassword(string codigoVerificacion, string correo)
        {
            Codigo = codigoVerificacion;
            Correo = correo;
            InitializeComponent();
        }
        #region ANIMACIONES - COMPORTAMIENTO
        /// <summary>
        /// Flips masking on entryPass and swaps the tapped label's icon: the "Eye" resource is
        /// shown while the text is masked and "Eye_Blocked" while it is visible.
        /// </summary>
        private void Password_Tapped(object sender, EventArgs e)
        {
            var tappedOption = sender as Label;
            entryPass.IsPassword = !entryPass.IsPassword;
            if (entryPass.IsPassword)
            {
                tappedOption.Text = (string)Application.Current.Resources["Eye"];
            }
            else
            {
                tappedOption.Text = (string)Application.Current.Resources["Eye_Blocked"];
            }
        }
        /// <summary>
        /// Does the same as Password_Tapped, but for the confirmation entry entryPass2.
        /// </summary>
        private void ConfirmPassword_Tapped(object sender, EventArgs e)
        {
            var tappedOption = sender as Label;
            entryPass2.IsPassword = !entryPass2.IsPassword;
            if (entryPass2.IsPassword)
            {
                tappedOption.Text = (string)Application.Current.Resources["Eye"];
            }
            else
            {
                tappedOption.Text = (string)Application.Current.Resources["Eye_Blocked"];
            }
        }
        /// <summary>
        /// Back action shared by the tap gesture and the iOS swipe; once CancelAction is set, later
        /// calls do nothing.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (!CancelAction)
            {
                CancelAction = true;
                Navigation.RemovePage(this);
            }
        }
        #endregion
        #region CONEXION API
        async void btnSave_Clicked(object sender, EventArgs e)
        {
            var loader = Methods.Methods.Loader();
            try
            {
                // The checks run in order: empty password, empty confirmation, then an exact,
                // case-sensitive match. Each one returns after its alert without touching
                // ContinueAction, so a validation failure never locks the button.
                if (string.IsNullOrWhiteSpace(entryPass.Text))
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ingresa tu nueva contraseña", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                    return;
                }
                if (string.IsNullOrWhiteSpace(entryPass2.Text))
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ingresa la confirmación de la contraseña", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                    return;
                }
                if (!entryPass.Text.Equals(entryPass2.Text))
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Las nuevas contraseñsa no coinciden", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                    return;
                }
                if (!ContinueAction)
                {
                    ContinueAction = true;
                    await PopupNavigation.Instance.PushAsync(loader, true);
                    var model = new UsuarioRecuperacion { codigo = null, correo = Correo, nuevaContraseña = entryPass.Text };
                    // Failure is checked at two levels. IsSuccess covers the call itself, and
                    // Result.Result covers whether the server accepted the change.
                    var transRestore = await ApiCalls.RestorePasswordV2(model);
                    if (!transRestore.IsSuccess())
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al recuperar la contraseña, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                        ContinueAction = false;
                        return;
                    }
                    if (!transRestore.Result.Result)
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                        // If the server rejects the change, its Log text is shown when present;
                        // otherwise a generic connectivity message is shown.
                        if (string.IsNullOrEmpty(transRestore.Result.Log))
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(transRestore.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                        }
                        ContinueAction = false;
                        return;
                    }
                    // The loader is removed before the confirmation popup is shown so the two
                    // popups never stack.
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    var pageConfirm = new PopUpConfirm("Contraseña actualizada correctamente\n¿Deseas inicar sesión ahora?");
                    pageConfirm.Disappearing += PageConfirm_Disappearing;
                    await PopupNavigation.Instance.PushAsync(pageConfirm, true);
                    // The handler closes the popup first. Accept signs in with the password just
                    // saved; any other choice opens the Login page. The new page is pushed before
                    // this one is removed, so the stack is never left without a page.
                    pageConfirm.Confirm += async (ev) =>
                    {
                        await PopupNavigation.Instance.RemovePageAsync(pageConfirm, true);
                        if (ev == PopUpConfirm.Evento.ACEPTAR)
                        {
                            Login(Correo, model.nuevaContraseña);
                        }
                        else
                        {
                            await Navigation.PushAsync(new Login());
                            Navigation.RemovePage(this);
                        }
                    };
                }
            }
            catch (Exception)
            {
                // Resetting the flag lets the user press save again after an unexpected error.
                ContinueAction = false;
            }
        }
        /// <summary>
        /// Returns true only when the geolocator reports location services as enabled; an exception
        /// while checking counts as disabled.
        /// </summary>
        bool ValidateLocation()
        {
            try
            {
                if (!CrossGeolocator.Current.IsGeolocationEnabled)
                {
                    return false;
                }
                return true;
            }catch(Exception)
            {
                return false;
            }
        }
        async void Login(string correo, string nuevaContraseña)
        {
            var loader = Methods.Methods.Loader();
            try
            {
                // Sign-in needs coordinates, so it stops with an alert before any loader or
                // network call when location is off.
                if (!ValidateLocation())
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Debes activar la ubicación de tu dispostivo para el correcto funcionamiento de Velnobex®", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                    return;
                }
                await PopupNavigation.Instance.PushAsync(loader, true);
                string tokenFirebase = DependencyService.Get<IFirebaseServices>().GetToken();
                var request = new GeolocationRequest(GeolocationAccuracy.Medium);
                // The cached last known position is used first; a fresh position is requested only
                // when none is cached.
                var location = await Geolocation.GetLastKnownLocationAsync();
                if (location == null)
                    location = await Geolocation.GetLocationAsync();

                // OS is sent as 1 on Android and 2 on any other platform.
                var login = new Models.Login
                {
                    contraseña = nuevaContraseña,
                    correo = Correo,
                    socketID = DataApplication.SocketConnection,
                    tokenDispositivo = tokenFirebase,
                    latitud = location.Latitude.ToString(),
                    longitud = location.Longitude.ToString(),
                    version = AppInfo.VersionString,
                    OS = Device.RuntimePlatform == "Android" ? 1 : 2
                };
                // Logs out with the same credentials before logging in. The logout result is not
                // checked, so the login always goes ahead.
                await ApiCalls.LogOut(new LogOut { contraseña = nuevaContraseña, correo = correo });
                var TransLogin = await ApiCalls.Login(login);
                // The outer IsSuccess covers the call itself and the inner Result.IsSuccess covers
                // whether the credentials were accepted. Navigation and popup work inside runs on
                // the main thread.
                if (TransLogin.IsSuccess())
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (TransLogin.Result.IsSuccess())
                        {
                            var resultLogin = TransLogin.Result.Result;
                            // Links the device's Firebase token to the user id and keeps the
                            // returned user as the app-wide DataUser.
                            DependencyService.Get<IFirebaseServices>().SetToken(DataApplication.TokenDeviceFB, resultLogin.MiUsuario.id_usuario);
                            DataApplication.DataUser = resultLogin;
                            // The email is cached for 30 days and the password goes to
                            // SecureStorage; both values are taken from the server's response.
                            MonkeyCache.FileStore.Barrel.Current.Add("email", resultLogin.MiUsuario.usuario.correo, TimeSpan.FromDays(30));
                            await SecureStorage.SetAsync("pass", resultLogin.MiUsuario.usuario.contraseña);
                            var sesionActive = new SesionActive
                            {
                                HasSesion = true,
                                id = (int)(new Random().NextDouble())
                            };
                            // The session table is cleared before the insert, so it holds a single
                            // active-session record.
                            SesionDAO.Instance.Collection.DeleteAll();
                            SesionDAO.Instance.Collection.Insert(sesionActive);
                            // Home is pushed before this page is removed, and the loader is
                            // removed last, after navigation.
                            await Navigation.PushAsync(new HomeV4_2());
                            Navigation.RemovePage(this);
                            await PopupNavigation.Instance.RemovePageAsync(loader, true);
                        }
                        else
                        {
                            // A rejected login sends the user to the Login page instead of showing
                            // an alert.
                            await Navigation.PushAsync(new Login());
                            Navigation.RemovePage(this);
                            await PopupNavigation.Instance.RemovePageAsync(loader, true);
                        }
                    });
                }
                else
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                }
            }
            catch (Exception)
            {

            }
        }

        private void PageConfirm_Disappearing(object sender, EventArgs e)
        {
           
        }
        #endregion

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            try
            {
                // On iOS only, a right swipe acts as the back tap and reuses the same CancelAction
                // guard.
                if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == "iOS")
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
