// Stand-in of the Android-side members of the app's plugins whose signatures need Android types (their shared parts are
// the package replacements in stubs/<Package>): Rg.Plugins.Popup.Popup (Init, SendBackPressed),
// Xamarin.Essentials.Platform (Init, CurrentActivity, OnRequestPermissionsResult), Plugin.CurrentActivity,
// Plugin.Permissions' PermissionsImplementation.OnRequestPermissionsResult and Xamarin.FormsGoogleMaps.Init.
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Activity activity) => IsInitialized = true;

        /// <summary>
        /// The back key with popups open goes to the top popup: unless it handles the key itself, it is popped; returns
        /// true then. With no popup the handler runs (the activity's default back) and the result is false.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var stack = PopupNavigation.Instance.PopupStack;
            if (stack.Count > 0)
            {
                var top = stack.Last();
                if (!top.SendBackButtonPressed())
                    Device.BeginInvokeOnMainThread(async () => await PopupNavigation.Instance.RemovePageAsync(top));
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;

        /// <summary>
        /// Permission requests on the device stand-in are answered at once from DeviceStandIn, so no request is left
        /// waiting for this result.
        /// </summary>
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }

            public void Init(Activity activity, Bundle bundle) => Activity = activity;
        }
    }
}

namespace Plugin.Permissions
{
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        /// <summary>Requests are answered at once from DeviceStandIn; no request waits for this result.</summary>
        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }
    }
}

namespace Xamarin
{
    public static class FormsGoogleMaps
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(Activity activity, Bundle bundle) => IsInitialized = true;
    }
}
