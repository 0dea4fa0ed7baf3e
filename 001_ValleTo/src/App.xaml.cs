/*
 * Sets up shared app state at startup and offers static helpers that clear navigation. The
 * constructor flattens per-platform string resources, sets the API URL, fixes the es-MX culture,
 * starts a SocketManager, turns on experimental shape and brush flags, shows a SplashScreen inside
 * a NavigationPage, names the MonkeyCache store, keeps the Firebase device token and listens for
 * "LogOut". Static properties carry push notification and order context for other code.
 * CloseAllPopUp and CloseAllPages remove items one by one and return false if any removal threw.
 */
using Plugin.Permissions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using ValleTo.Helpers;
using ValleTo.Interfaces;
using ValleTo.Services;
using Plugin.Permissions.Abstractions;
using ValleTo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using ValleTo.Methods;
using ValleTo.Clases;
using MonkeyCache.FileStore;

namespace ValleTo
{
    public partial class App : Application
    {
        public static Action NotificationEvent;
        public static bool AppIsRunning { get; set; }
        /// <summary>
        /// Id página de notificación push
        /// </summary>
        public static string Page { get; set; }
        /// <summary>
        /// Codigo página de notificación push
        /// </summary>
        public static string CodePage { get; set; }
        public static int IdPedido { get; set; }
        public static Guid IdSucursal { get; set; }
        /// <summary>
        /// ¿La notificación del FCM llegó mientras el app estaba en principal plano?
        /// </summary>
        public static bool NotificationAction { get; set; } = false;
        public static TimerHelper TimerHelper { get; set; }
        public static int TipoServicio { get; set; }
        public static int IdChat { get; set; }
        public static int TipoChat { get; set; }

        public App()
        {
            InitializeComponent();
            // The font resources are declared per platform (OnPlatform); the pages that build their
            // screen in code read them as plain strings, so each holds the running platform's value.
            foreach (var key in Resources.Keys.ToList())
            {
                if (Resources[key] is OnPlatform<string> onPlatform)
                    Resources[key] = (string)onPlatform;
            }

            ApiServices.URL = ApiServices.API_URL;

            SetLocale(new CultureInfo("es-MX"));

            // The instance is not kept, so whatever it does must happen in its constructor.
            var _ = new SocketManager();

            Device.SetFlags(new[] { "Shapes_Experimental", "Brush_Experimental" });

            MainPage = new NavigationPage(new SplashScreen());
            // MonkeyCache needs its ApplicationId set before the Barrel store is first used.
            Barrel.ApplicationId = "ValleTo";
            DataApplication.TokenDeviceFB = DependencyService.Get<IFirebaseServices>().GetToken();
            // Any "LogOut" message with a string payload calls SessionFinished, which ignores the
            // payload.
            MessagingCenter.Subscribe<string>(this, "LogOut", SessionFinished);
        }

        /// <summary>
        /// Only the calling thread gets this culture; threads started later keep their own
        /// defaults.
        /// </summary>
        public void SetLocale(CultureInfo ci)
        {
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }

        protected override void OnStart()
        {
            // AppIsRunning is true after start and resume and false after sleep, so it tracks
            // whether the app is in the foreground.
            AppIsRunning = true;
        }

        protected override void OnSleep()
        {
            AppIsRunning = false;

        }

        protected override void OnResume()
        {
            AppIsRunning = true;

        }

        public void SessionFinished(string o)
        {
            Methods.Methods.CloseSesion();
        }

        /// <summary>
        /// Cierra todos los pop up abiertos
        /// </summary>
        /// <returns></returns>
        public static bool CloseAllPopUp()
        {
            // With no popup stack there is nothing to close, so this counts as success.
            if (PopupNavigation.PopupStack == null)
                return true;

            var allStatus = true;
            // Copying the stack first lets items be removed while the loop runs.
            foreach (var item in PopupNavigation.PopupStack.ToList())
            {
                // The &= keeps going through every popup, and the result turns false if any single
                // removal fails.
                allStatus &= ClosePopup(item);
            }
            return allStatus;
        }

        /// <summary>
        /// Cierra todas las paginas activas en el stack principal
        /// </summary>
        /// <returns></returns>
        public static bool CloseAllPages(List<Type> exclude = null)
        {
            if (Current.MainPage.Navigation == null)
                return true;

            var allStatus = true;
            // Pages are kept only when their exact runtime type is listed, so subclasses are still
            // removed. A null exclude removes every page in the stack.
            var pages = Current.MainPage.Navigation.NavigationStack.Where(p => !CheckType(p, exclude)).ToList();
            foreach (var item in pages)
            {
                allStatus &= ClosePage(item);
            }
            return allStatus;
        }

        private static bool CheckType(Page val, List<Type> exclude)
        {
            return exclude != null && exclude.Any(x => x == val.GetType());
        }

        private static bool ClosePage<TPage>(TPage page) where TPage : Page
        {
            try
            {
                // If RemovePage throws, for example on the root page, the exception becomes a
                // false result.
                Current.MainPage.Navigation.RemovePage(page);
                return true;
            }
            catch (Exception)
            {

                return false;
            }
        }

        private static bool ClosePopup<TPop>(TPop popup) where TPop : PopupPage
        {
            try
            {
                // The task is not awaited, so true means removal has started. Errors raised later
                // inside the task are not caught here.
                PopupNavigation.Instance.RemovePageAsync(popup);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
