/*
 * Static helpers used across the app. They check email format, supply two popup slide-in
 * animations, fill error log records with device and app details, and sign out by resetting
 * navigation to the login page. They also check GPS status, open the camera and gallery, and
 * request permissions, polling on iOS 14 and later. The user id comes from DataApplication, and
 * the GPS, camera, gallery and permission helpers catch exceptions and return false, null or
 * Unknown.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LiteDB;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ValleTo.Clases;
using ValleTo.DAO;
using ValleTo.Models;
using ValleTo.Services;
using ValleTo.Views.PopUps;
using Xamarin.Essentials;
using Xamarin.Forms;
using Device = Xamarin.Forms.Device;

namespace ValleTo.Methods
{
    public class Methods
    {
        public Methods()
        {
        }

        /// <summary>
        /// tipoChat of an order's chats: 1 the driver with the client, 2 the driver with the administrator.
        /// </summary>
        public enum TypeChatAction { TypeOfRepartidorAndClient = 1, TypeOfRepartidorAndAdmin = 2 }

        #region " Functions APP "

        /// <summary>
        /// Metodo para validar email
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public static bool IsEmail(string email)
        {
            return Regex.IsMatch(email,
                       @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z",
                       RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The popup enters and leaves at the bottom edge with spring easing and a 1.2 scale, and
        /// the background is not animated. AnimationPageFromLeft differs only in using the left
        /// edge.
        /// </summary>
        public static Rg.Plugins.Popup.Interfaces.Animations.IPopupAnimation AnimationPageFromBottom()
        {
            var animacion = new Rg.Plugins.Popup.Animations.ScaleAnimation()
            {
                PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Bottom,
                ScaleIn = 1.2,
                ScaleOut = 1.2,
                DurationIn = 800,
                DurationOut = 800,
                EasingIn = Easing.SpringIn,
                EasingOut = Easing.SpringOut,
                HasBackgroundAnimation = false
            };

            return animacion;
        }

        public static Rg.Plugins.Popup.Interfaces.Animations.IPopupAnimation AnimationPageFromLeft()
        {
            var animacion = new Rg.Plugins.Popup.Animations.ScaleAnimation()
            {
                PositionIn = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Left,
                PositionOut = Rg.Plugins.Popup.Enums.MoveAnimationOptions.Left,
                ScaleIn = 1.2,
                ScaleOut = 1.2,
                DurationIn = 800,
                DurationOut = 800,
                EasingIn = Easing.SpringIn,
                EasingOut = Easing.SpringOut,
                HasBackgroundAnimation = false
            };

            return animacion;
        }

        /// <summary>
        /// Get all info APP.
        /// </summary>
        /// <param name="error">Error response WS</param>
        /// <returns></returns>
        public static LogError GetInfoDevice(string error, string nombreClase, string nombreMetodo)
        {
            // The null-conditional chain gives user id 0 when no user data is loaded, so this can
            // log before sign-in. os_name joins the platform and version string. GetLogError
            // stores only the version string and also fills versionApp with the build string.
            LogError log = new LogError();
            log.id_usuario = DataApplication.DataUser?.MiUsuario?.id_usuario ?? 0;
            log.error = error;
            log.nombreClase = nombreClase;
            log.nombreMetodo = nombreMetodo;
            log.fechaHoraLogin = DateTime.Now;
            log.os_name = DeviceInfo.Platform.ToString() + " " + DeviceInfo.VersionString;
            log.os_version_number = DeviceInfo.Version.ToString();
            log.app_name = AppInfo.Name;
            log.app_package = AppInfo.PackageName;
            log.app_version_name = AppInfo.VersionString;
            log.app_version_code = AppInfo.Version.ToString();
            log.device_name = DeviceInfo.Name;
            log.device_model = DeviceInfo.Model;
            return log;
        }

        public static async void CloseSesion()
        {
            try { 
                // Does nothing while the login page is current. Otherwise the work is queued on
                // the main thread, and this method returns before it runs.
                if(App.Page != "Login")
                {
                    Views.LoginAccount.Login loginPage = new Views.LoginAccount.Login();
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Login is pushed before the other pages are removed, so the stack never
                        // empties and login ends up as its only page.
                        await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(loginPage);

                        // Both stacks are copied to lists first, because removing pages changes
                        // the live collections during the loop.
                        var pageToRemove = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack.ToList();
                        foreach(var p in pageToRemove)
                        {
                            if (p != loginPage)
                            {
                                Xamarin.Forms.Application.Current.MainPage.Navigation.RemovePage(p);
                            }
                        }
                        var popPageList = PopupNavigation.Instance.PopupStack.ToList();
                        foreach (var popPage in popPageList)
                        {
                            await PopupNavigation.Instance.RemovePageAsync(popPage, true);
                        }
                        // After the UI is reset, every stored session record is deleted. The GPS
                        // service is stopped only if the flag says it is running, and the flag is
                        // then cleared to match.
                        SesionDAO.Instance.Collection.DeleteAll();
                        var asd = SesionDAO.Instance.Collection.FindAll().ToList();
                        if (DataApplication.ServiceRunning)
                        {
                            GPSService.Stop();
                            DataApplication.ServiceRunning = false;
                        }
                    });
                    
                }
            }
            catch(Exception e){ }
        }

        public static LogError GetLogError(string clase, string metodo, string error)
        {
            // The user id is 0 when MiUsuario is null.
            LogError log = new LogError()
            {
                app_name = AppInfo.Name,
                app_package = AppInfo.PackageName,
                app_version_code = AppInfo.Version.ToString(),
                app_version_name = AppInfo.VersionString,
                device_model = DeviceInfo.Model,
                device_name = DeviceInfo.Name,
                error = error,
                fechaHoraLogin = DateTime.Now,
                versionApp = AppInfo.BuildString,
                nombreClase = clase,
                nombreMetodo = metodo,
                os_name = DeviceInfo.VersionString,
                os_version_number = DeviceInfo.Version.ToString(),
                id_usuario = DataApplication.DataUser.MiUsuario == null ? 0 : DataApplication.DataUser.MiUsuario.id_usuario
            };
            return log;
        }

        public static bool ValidateGPSEnabled()
        {
            try
            {
                // Returns false both when location is off and when the geolocator throws.
                return CrossGeolocator.Current.IsGeolocationEnabled;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public static PopupPage Loader()
        {
            // Each call returns a new loader popup, and the caller shows and removes it.
            return new Loader();
        }

        #region Metodos cámara y galería
        public static async Task<MediaFile> OpenCamera()
        {
            try
            {
                // The plugin is initialized before its capability flags are read. Camera and
                // photo-picking support are both required; without them an error popup is shown
                // and null is returned, as for any exception.
                await CrossMedia.Current.Initialize();

                if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsPickPhotoSupported)
                {
                    // Takes a medium-size photo with the rear camera at compression quality 50,
                    // with cropping allowed. It is saved to the album without metadata.
                    MediaFile camera = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions()
                    {
                        Directory = "DEF",
                        Name = "photo",
                        PhotoSize = PhotoSize.Medium,
                        DefaultCamera = CameraDevice.Rear,
                        SaveMetaData = false,
                        AllowCropping = true,
                        CompressionQuality = 50,
                        SaveToAlbum = true
                    });
                    return camera;
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("No se puede inciar la cámara", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    return null;
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }

        public static async Task<MediaFile> OpenGallery()
        {
            try
            {
                await CrossMedia.Current.Initialize();

                // This uses the same camera-and-picker check as OpenCamera, so a device reporting
                // no camera gets the alert and null here too.
                if (CrossMedia.Current.IsCameraAvailable && CrossMedia.Current.IsPickPhotoSupported)
                {
                    MediaFile gallery = await CrossMedia.Current.PickPhotoAsync();
                    return gallery;
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("No se puede inciar la cámara", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    return null;
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }
        #endregion

        public static async Task<PermissionStatus> RequestPermission<TPermission>() where TPermission : Permissions.BasePermission, new()
        {
            try
            {
                // On iOS 14 and later the request is started without awaiting it. The status is
                // then polled every 50 ms for as long as it stays Unknown, and the first other
                // value is returned. Other platforms return the awaited request result directly.
                if (Device.RuntimePlatform == "iOS" && DeviceInfo.Version.Major >= 14)
                {
                    Permissions.RequestAsync<TPermission>();
                    PermissionStatus status = PermissionStatus.Unknown;
                    while ((status = await Permissions.CheckStatusAsync<TPermission>()) == PermissionStatus.Unknown)
                    {
                        await Task.Delay(50);
                    }

                    return status;
                }
                else
                {
                    return await Permissions.RequestAsync<TPermission>();
                }


            }
            catch (Exception ex)
            {
                // Any exception is written to the console and reported as Unknown.
                Console.WriteLine($"{ex}");
                return PermissionStatus.Unknown;
            }
        }

        #endregion
    }
}
