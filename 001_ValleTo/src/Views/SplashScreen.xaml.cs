/*
 * Runs the app's startup page. It checks location permission and, two seconds after construction,
 * decides where to go based on a stored session. When a session flag is found in the local
 * collection, it logs the stored account out and back in against the API, sending location, socket
 * ID and push token. On success it keeps the returned user and opens the home page. Every other
 * outcome, including exceptions and a missing session, pushes the login page and removes the
 * splash page; the loader popup appears only on the session path.
 */
using System;

using Xamarin.Forms;
using ValleTo.Models;
using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using ValleTo.Views.Home;
using ValleTo.Controllers;
using ValleTo.Clases;
using ValleTo.Views.PopUps;
using ValleTo.Methods;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using ValleTo.DAO;
using ValleTo.Views.LoginAccount;
using Rg.Plugins.Popup.Pages;
using ValleTo.Interfaces;
using MonkeyCache.FileStore;
using Rg.Plugins.Popup.Services;
using System.Linq;
using Plugin.Geolocator;
using System.Threading.Tasks;

namespace ValleTo.Views
{
    public partial class SplashScreen : ContentPage
    {
        public SplashScreen()
        {
            InitializeComponent();
            // Started without being awaited, so the permission dialogs may still be open when the
            // timer fires session validation.
            ValidatePermissions(); // VALIDAR SI TIENE PERMISOS
            // Returning false from the callback makes the timer fire only once.
            Device.StartTimer(TimeSpan.FromSeconds(2.0), () => { ValidateSesion(); return false; });
        }

        /// <summary>
        /// Metodo para validar si se tiene permisos de ubicación en el dispositivo
        /// </summary>
        async Task ValidatePermissions()
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationWhenInUsePermission>();

                // Only a status other than granted leads to prompting; when permission is already
                // granted the method ends here.
                if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                {
                    // The answer to the explanation popup gates the system request; if the user
                    // declines, the method ends without asking.
                    var result = await new PopUpLocationMessage().ShowDialog();
                    if (result)
                    {
                        var locationUsagel = await (Permissions.RequestAsync<Permissions.LocationWhenInUse>());

                        // Any status other than Denied goes on to request the always-on location
                        // permission as well.
                        if (locationUsagel != Xamarin.Essentials.PermissionStatus.Denied)
                        {
                            await Methods.Methods.RequestPermission<Permissions.LocationAlways>();
                            return;
                        }
                        else
                        {
                            // After a denial, the user may choose to open the app's system
                            // settings and grant the permission there.
                            bool answer = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Esta función requiere acceso a la ubicación.", "Necesitamos tu ubicación para poder asignarte pedidos.", "Ir a configuración", "Ahora no");
                            if (answer)
                            {
                                 DependencyService.Get<IAppSettings>().OpenAppSettings();
                            }             
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Errors are only written to the console, so a failed permission check does not
                // block startup.
                Console.WriteLine(ex);

            }

        }

        /// <summary>
        /// Metodo para validar el estado de la sesion
        /// </summary>
        async void ValidateSesion()
        {
            PopupPage loader = Methods.Methods.Loader();
            try
            {
                // A session counts as active only when a stored record has HasSesion set; without
                // one the login page is shown and no loader is pushed.
                SesionActive inSesion = SesionDAO.Instance.Collection.FindOne(s => s.HasSesion == true);
                if (inSesion != null)
                {
                    await Navigation.PushPopupAsync(loader, true);
                    string correo = Barrel.Current.Get<string>(key: "email");
                    // Login keeps the password in SecureStorage (moving any Barrel copy there).
                    string password = await LoginAccount.Login.GetStoredPassword();
                    // The stored account is logged out and then logged in again, so the server
                    // receives a new login carrying the current location, socket ID, push token
                    // and app version.
                    var logout = await ApiCalls.LogOut(new LogOut() { contraseña = password, correo = correo });
                    if (logout.IsSuccess())
                    {
                        // The call must succeed and also return status 200 to continue; any other
                        // result falls through to the login page.
                        if (logout.Result.StatusCode.Equals(200))
                        {
                            GeolocationRequest request = new GeolocationRequest(GeolocationAccuracy.Medium);
                            // The cached location is tried first; a live fix is requested only
                            // when no cached one exists.
                            Location location = await Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync();
                            if(location == null)
                            {
                                location = await Geolocation.GetLocationAsync();
                            }

                            var login = await ApiCalls.Login(new Models.Login()
                            {
                                contraseña = password,
                                correo = correo,
                                socketID = DataApplication.SocketConnection,
                                tokenDispositivo = DataApplication.TokenDeviceFB,
                                latitud =$"{location.Latitude}",
                                longitud = $"{location.Longitude}",
                                version = AppInfo.VersionString,
                                OS = Device.RuntimePlatform == "Android" ? 1 : 2
                            });

                            if (login.IsSuccess())
                            {
                                if (login.Result.StatusCode.Equals(200))
                                {
                                    // Navigation to home happens inside SaveDataUserSesion, which
                                    // is not awaited, so the loader is removed while that
                                    // navigation may still be running.
                                    SaveDataUserSesion(login.Result.Result);
                                    await Navigation.RemovePopupPageAsync(loader, true);
                                }
                                else
                                {
                                    await Navigation.PushAsync(new LoginAccount.Login());
                                    Navigation.RemovePage(this);
                                    await Navigation.RemovePopupPageAsync(loader, true);
                                }
                            }
                            else
                            {
                                await Navigation.PushAsync(new LoginAccount.Login());
                                Navigation.RemovePage(this);
                                await Navigation.RemovePopupPageAsync(loader, true);
                            }
                        }
                        else
                        {
                            await Navigation.PushAsync(new LoginAccount.Login());
                            Navigation.RemovePage(this);
                            await Navigation.RemovePopupPageAsync(loader, true);
                        }
                    }
                    else
                    {
                        await Navigation.PushAsync(new LoginAccount.Login());
                        Navigation.RemovePage(this);
                        await Navigation.RemovePopupPageAsync(loader, true);
                    }
                }
                else
                {
                    await Navigation.PushAsync(new LoginAccount.Login());
                    Navigation.RemovePage(this);
                }
            }
            catch (Exception)
            {
                await Navigation.PushAsync(new LoginAccount.Login());
                Navigation.RemovePage(this);
                // This check avoids removing a loader that was never pushed, as happens when the
                // exception occurs before the session branch shows it.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await Navigation.RemovePopupPageAsync(loader, true);
                }
            }
        }

        /// <summary>
        /// Metodo para generar el inicio de sesión
        /// </summary>
        async void SaveDataUserSesion(User userData)
        {
            try
            {
                // The push token is registered against the user's id before the user data is
                // stored in DataApplication for the rest of the app.
                DependencyService.Get<IFirebaseServices>().SetToken(DataApplication.TokenDeviceFB, userData.MiUsuario.id_usuario);
                DataApplication.DataUser = userData;
                // The email is cached for 30 days and the password is kept in secure storage under
                // "pass"; these are the values read back by ValidateSesion on the next launch.
                Barrel.Current.Add<string>(key: "email", data: userData.MiUsuario.usuario.correo, expireIn: TimeSpan.FromDays(30));
                await SecureStorage.SetAsync("pass", userData.MiUsuario.usuario.contraseña);
                // Home is pushed before this page is removed, so the navigation stack always has a
                // page.
                await Navigation.PushAsync(new HomeV4_2());
                App.NotificationEvent?.Invoke();
                Navigation.RemovePage(this);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                // If registering, saving or navigating fails, the user falls back to the login
                // page instead.
                await Navigation.PushAsync(new LoginAccount.Login());
                Navigation.RemovePage(this);
            }
        }


        /// <summary>
        /// Metodo que permite atrapar el boton de atrás
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // The base result is inverted: when the base does not handle the press, this returns
            // true, so the press is consumed and the user cannot back out of the splash page.
            return !base.OnBackButtonPressed();
        }

        /// <summary>
        /// Metodo de OnAppereang 
        /// </summary>
        protected override void OnAppearing()
        {
            // App.Page holds this page's name only while it is visible; OnDisappearing clears it
            // again.
            App.Page = "SplashScreen";
            base.OnAppearing();
        }

             /// <summary>
        /// Metodo OnDisApperaing
        /// </summary>
        protected override void OnDisappearing()
        {
            App.Page = "";
            base.OnDisappearing();
        }

    }
}
