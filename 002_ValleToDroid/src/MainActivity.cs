/*
 * Hosts the Xamarin.Forms app on Android as its single launcher activity. OnCreate initialises the
 * plugins and Forms, loads App, stores itself in the static mact, and then copies any notification
 * extras from the launch intent into static App properties. Later intents that reach the running
 * task arrive through OnNewIntent and are copied the same way. It also registers MessagingCenter
 * handlers that start and stop GPService, logs the signing hash, warns when Google Play services
 * are unavailable and sets up the notification channel. Permission results and the back button are
 * passed on to the plugins that need them.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Firebase;
using Firebase.Auth;
using FFImageLoading.Forms.Platform;
using Java.Security;
using Plugin.CurrentActivity;
using Rg.Plugins.Popup;
using ValleTo.Controllers;
using ValleTo.Controls;
using ValleTo.Droid.Services;
using ValleTo.Enums;
using ValleTo.Helpers;
using ValleTo.IServices;
using ValleTo.Methods;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Essentials;
using AndroidUri = Android.Net.Uri;
using Android.Gms.Common;
using Android.Util;
using Android.Gms.Common.Apis;
using Xamarin.Forms.GoogleMaps.Android;
using System.Timers;
using Firebase.Database;
using Android.Gms.Extensions;

namespace ValleTo.Droid {
    /// <summary>
    /// Orientation and screen-size changes do not recreate the activity, because they are listed in
    /// ConfigurationChanges. SingleTask means a relaunch from a notification reaches the existing
    /// instance through OnNewIntent rather than OnCreate.
    /// </summary>
    [Activity ( Theme = "@style/MainTheme", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, LaunchMode = Android.Content.PM.LaunchMode.SingleTask )]
    public class MainActivity : FormsAppCompatActivity {
        /// <summary>
        /// The notification channel is created under this id on API 26 and later.
        /// </summary>
        internal static readonly string CHANNEL_ID = "velnobex_notification_channel_2";
        /// <summary>
        /// This id belongs to an earlier channel, which CreateNotificationChannel deletes if it
        /// still exists on the device.
        /// </summary>
        internal static readonly string OLD_CHANNEL_ID = "velnobex_notification_channel";
        internal static readonly int NOTIFICATION_ID = 100;

        /// <summary>
        /// This is set in OnCreate only after LoadApplication, so it stays null until the Forms app
        /// has loaded.
        /// </summary>
        public static MainActivity mact;

        protected override void OnCreate ( Bundle savedInstanceState ) {

            // The tab and toolbar layouts must be assigned before base.OnCreate, which reads them.
            TabLayoutResource = Resource.Layout.Tabbar;
            ToolbarResource = Resource.Layout.Toolbar;

            // The screen stays on for as long as this activity's window is visible.
            this.Window.AddFlags ( WindowManagerFlags.KeepScreenOn );

            base.OnCreate ( savedInstanceState );

            // This runs after base.OnCreate so that Resources is ready, and before Forms renders
            // anything.
            AdjustFontScale ( Resources.Configuration );

            //para mapas
            Xamarin.FormsGoogleMaps.Init ( this, savedInstanceState );

            //para encontrar la activity actual
            CrossCurrentActivity.Current.Init ( this, savedInstanceState );

            // Essentials must be initialised before Forms so that App can use it while it is built
            // in LoadApplication.
            global::Xamarin.Essentials.Platform.Init ( this, savedInstanceState );

            Xamarin.Forms.Forms.Init ( this, savedInstanceState );
            Xamarin.Forms.FormsMaterial.Init ( this, savedInstanceState );
            ImageCircle.Forms.Plugin.Droid.ImageCircleRenderer.Init ( );
            CachedImageRenderer.Init ( true );
            CachedImageRenderer.InitImageViewHandler ( );
            // Referencing the type keeps the SVG image assembly linked in; the value itself is
            // unused.
            var ignore = typeof ( FFImageLoading.Svg.Forms.SvgCachedImage );
            XamEffects.Droid.Effects.Init ( );

            //for popup
            Rg.Plugins.Popup.Popup.Init ( this );

            // All the Init calls above must come first, because App builds its pages against the
            // initialised renderers.
            LoadApplication ( new App ( ) );
            mact = this;

            // The launch intent is handled here, while OnNewIntent handles intents that arrive
            // after the activity exists.
            ActionNotification ( this.Intent );

            // Despite its name, this registers the handler that stops GPService on the StopService
            // message, and the next call registers the handler that starts it on StartService.
            // Neither call starts or stops the service by itself.
            StartGPSService ( );
            StopGPSService ( );

            try {
                // For each signature of the named package, this logs the Base64 of its "SHA"
                // digest. If the package is not installed, NameNotFoundException is logged
                // instead, and every failure here is only logged.
                PackageInfo info = PackageManager.GetPackageInfo ( "ElreviaRep.Android", PackageInfoFlags.Signatures );
                foreach ( Android.Content.PM.Signature signature in info.Signatures ) {
                    MessageDigest md = MessageDigest.GetInstance ( "SHA" );
                    byte[] signatureBytes = signature.ToByteArray ( );
                    md.Update ( signatureBytes );
                    string message = Convert.ToBase64String ( md.Digest ( ) );
                    Android.Util.Log.Debug ( "Hash key", message );
                }

            } catch ( PackageManager.NameNotFoundException ex ) {
                Android.Util.Log.Debug ( "name not found", ex.ToString ( ) );
            } catch ( Java.Security.NoSuchAlgorithmException ex ) {
                Android.Util.Log.Debug ( "no such an algorithm", ex.ToString ( ) );
            } catch ( Exception ex ) {
                Android.Util.Log.Debug ( "exception", ex.ToString ( ) );
            }

            // The returned bool is discarded here, so the only effect is the toast.
            CheckForGoogleServices ( );

            CreateNotificationChannel ( );

        }

        /// <summary>
        /// A font scale of 1.1 or more is forced down to 1, and ScaledDensity is recomputed to
        /// match. For example, a scale of 1.3 with density 2.0 gives ScaledDensity 1 × 2.0 = 2.0,
        /// while a scale of 1.05 is left alone. Any exception is swallowed, so the system font size
        /// stays in effect.
        /// </summary>
        private void AdjustFontScale ( global::Android.Content.Res.Configuration configuration ) {
            try {
                if ( configuration.FontScale >= 1.1 ) {
                    configuration.FontScale = 1;
                    DisplayMetrics metrics = Resources.DisplayMetrics;
                    metrics.ScaledDensity = configuration.FontScale * metrics.Density;
                    BaseContext.Resources.UpdateConfiguration ( configuration, metrics );
                }
            } catch ( Exception e ) {
                
            }
        }

        void ActionNotification( global::Android.Content.Intent intent ) {

            // A plain launch with no extras leaves every App notification field untouched.
            if ( intent.Extras == null )
                return;

            // A log entry is sent through ApiCalls whenever the intent carries extras, before
            // anything is parsed.
            var logError2 = Methods.Methods.GetInfoDevice ( "Prueba Intent", "MainActivity.cs", "OnNewIntent" );
            ApiCalls.SendLogError ( logError2 );

            // Each id is copied only when its extra parses, so a missing or malformed extra keeps
            // the previous App value.
            if ( Guid.TryParse ( intent.GetStringExtra ( "idSucursal" ), out Guid id ) ) {
                App.IdSucursal = id;
            }

            if ( int.TryParse ( intent.GetStringExtra ( "idPedido" ), out int intIdPedido ) ) {
                App.IdPedido = Convert.ToInt32 ( intIdPedido );
            }

            // Both branches do the same thing: CodePage takes the tipoNotificacion extra, and
            // NotificationAction is set only when that extra is present.
            if ( App.AppIsRunning ) {
                App.CodePage = intent.GetStringExtra ( "tipoNotificacion" );

                if ( App.CodePage != null ) {
                    App.NotificationAction = true;
                }
            } else {
                App.CodePage = intent.GetStringExtra ( "tipoNotificacion" );
                if ( App.CodePage != null ) {
                    App.NotificationAction = true;
                }
            }

            if ( int.TryParse ( intent.GetStringExtra ( "idTipoServicio" ), out int intIdTipoServicio ) ) {
                App.TipoServicio = intIdTipoServicio;
            }

            if ( int.TryParse ( intent.GetStringExtra ( "idChat" ), out int idChat ) ) {
                App.IdChat = idChat;
            }

            if ( int.TryParse ( intent.GetStringExtra ( "tipoChat" ), out int tipoChat ) ) {
                App.TipoChat = tipoChat;
            }

            // Each call adds another handler to App.NotificationEvent. When the event fires, the
            // handler only constructs a NotificationActionHelper, and nothing else is done with
            // the instance here.
            App.NotificationEvent += ( ( ) => {
                NotificationActionHelper notificationActionHelper = new NotificationActionHelper ( );

            } );

        }

        /// <summary>
        /// With SingleTask, notification taps that reach the running activity arrive here. The
        /// extras are parsed the same way as in ActionNotification, but the event and log steps
        /// differ.
        /// </summary>
        protected override void OnNewIntent ( Intent intent ) {

            if ( intent.Extras == null )
                return;

            if ( Guid.TryParse ( intent.GetStringExtra ( "idSucursal" ), out Guid id ) ) {
                App.IdSucursal = id;
            }

            if ( int.TryParse ( intent.GetStringExtra ( "idPedido" ), out int intIdPedido ) ) {
                App.IdPedido = Convert.ToInt32 ( intIdPedido );
            }

            // While the app is running, a missing string tipoNotificacion falls back to reading
            // the same key as a boolean. When the app is not running, CodePage is fixed to "2"
            // whatever the extras say.
            if ( App.AppIsRunning ) {
                App.CodePage = intent.GetStringExtra ( "tipoNotificacion" );

                if ( App.CodePage != null ) {
                    App.NotificationAction = true;
                } else {
                    bool tieneAccion = intent.GetBooleanExtra ( "tipoNotificacion", false );
                    if ( tieneAccion ) {
                        App.NotificationAction = true;
                    }
                }
            } else {
                App.CodePage = "2";
            }

            if ( int.TryParse ( intent.GetStringExtra ( "idTipoServicio" ), out int intIdTipoServicio ) ) {
                App.TipoServicio = intIdTipoServicio;
            }

            if ( int.TryParse ( intent.GetStringExtra ( "idChat" ), out int idChat ) ) {
                App.IdChat = idChat;
            }

            if ( int.TryParse ( intent.GetStringExtra ( "tipoChat" ), out int tipoChat ) ) {
                App.TipoChat = tipoChat;
            }

            // Unlike ActionNotification, the helper is built right away rather than waiting for
            // App.NotificationEvent.
            NotificationActionHelper notificationActionHelper = new NotificationActionHelper ( );

            base.OnNewIntent ( intent );
        }

        void CreateNotificationChannel ( ) {

            if ( Build.VERSION.SdkInt < BuildVersionCodes.O ) {
                // Notification channels are new in API 26 (and not a part of the
                // support library). There is no need to create a notification
                // channel on older versions of Android.
                return;
            }

            // Maximum importance lets notifications on this channel appear as heads-up alerts.
            var channel = new NotificationChannel ( CHANNEL_ID, "Notifications", NotificationImportance.Max ) {
                Description = "Push Notifications for Velnobex Rep"
            };
            channel.EnableVibration ( true );
            // The pattern gives the delay first and then alternates on and off: wait 500 ms,
            // vibrate 100, pause 500, vibrate 100, pause 50.
            channel.SetVibrationPattern ( new long[] { 500, 100, 500, 100, 50 } );

            var notificationManager = (NotificationManager)GetSystemService ( Context.NotificationService );
            // This runs on every launch, and Android keeps an existing channel with the same id
            // rather than creating a duplicate.
            notificationManager.CreateNotificationChannel ( channel );

            NotificationChannel oldChannel = notificationManager.GetNotificationChannel ( OLD_CHANNEL_ID );
            if ( oldChannel != null ) {
                notificationManager.DeleteNotificationChannel ( OLD_CHANNEL_ID );
            }
        }

        private bool CheckForGoogleServices ( ) {
            // This returns true only for ConnectionResult.Success. For any other result a short
            // toast is shown, using Google's message when the user can resolve the problem and a
            // fixed message otherwise.
            int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable ( this );
            if ( resultCode != ConnectionResult.Success ) {
                if ( GoogleApiAvailability.Instance.IsUserResolvableError ( resultCode ) ) {
                    Toast.MakeText ( this, GoogleApiAvailability.Instance.GetErrorString ( resultCode ), ToastLength.Short ).Show ( );
                } else {
                    Toast.MakeText ( this, "Tu dispositivo no es compatible con los servicios de Google, puede que algunas funciones no funcionen correctamente.", ToastLength.Short ).Show ( );
                }
                return false;
            }
            return true;
        }

        void StopGPSService ( ) {
            // On the StartService message, GPService is started with an explicit intent. The
            // activity is the subscriber, so the subscription lasts as long as it does.
            MessagingCenter.Subscribe<string> ( this, "StartService", message => {
                var gpsServiceIntent = new Intent ( this, typeof ( Services.GPService ) );
                this.StartService ( gpsServiceIntent );
            } );
        }

        void StartGPSService ( ) {
            // On the StopService message, GPService is stopped with an explicit intent of the same
            // type, which matches the running service.
            MessagingCenter.Subscribe<string> ( this, "StopService", message => {
                var gpsServiceIntent = new Intent ( this, typeof ( Services.GPService ) );
                this.StopService ( gpsServiceIntent );
            } );
        }

        /// <summary>
        /// Results go to both Essentials and Plugin.Permissions so that each library's pending
        /// permission request can complete.
        /// </summary>
        public override void OnRequestPermissionsResult ( int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults ) {
            global::Xamarin.Essentials.Platform.OnRequestPermissionsResult ( requestCode, permissions, grantResults );
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult ( requestCode, permissions, grantResults );
            base.OnRequestPermissionsResult ( requestCode, permissions, grantResults );
        }

        public override void OnBackPressed ( ) {
            // The callback runs the default back behaviour. When SendBackPressed returns false and
            // popups are still stacked, the top popup is removed instead, and the PopAsync task is
            // not awaited.
            if ( !Rg.Plugins.Popup.Popup.SendBackPressed ( ( ) => {
                base.OnBackPressed ( );
            } ) ) {
                if ( Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0 ) {
                    Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync ( );
                }
            }

        }
    }
}
