using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace ValleTo.Helpers
{
    public static class Extensions
    {
        /// <summary>
        /// Keeps the page inside the iPhone safe area; other platforms ignore it.
        /// </summary>
        public static void SetIPhoneSafeArea(this Xamarin.Forms.Page page)
        {
            page.On<iOS>().SetUseSafeArea(true);
        }
    }
}
