using Android.App;
using Android.Content;
using Android.Provider;
using ValleTo.Droid.Services;
using ValleTo.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(AppSettings))]
namespace ValleTo.Droid.Services
{
    /// <summary>
    /// Opens this app's page in the system settings, where the user grants the permissions the app asks for.
    /// </summary>
    public class AppSettings : IAppSettings
    {
        public AppSettings()
        {
        }

        public void OpenAppSettings()
        {
            var intent = new Intent(Settings.ActionApplicationDetailsSettings);
            intent.AddFlags(ActivityFlags.NewTask);
            intent.SetData(Android.Net.Uri.FromParts("package", Application.Context.PackageName, null));
            Application.Context.StartActivity(intent);
        }
    }
}
