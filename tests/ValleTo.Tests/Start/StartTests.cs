using System.Linq;
using ValleTo.DAO;
using ValleTo.Device;
using Xamarin.Essentials;
using Xunit;

namespace ValleTo.Tests.Start
{
    [Collection("Phone")]
    public class StartTests
    {
        /// <summary>The number the screen gives the first line that holds the text.</summary>
        static string Number(string screen, string text)
            => screen.Split('\n').First(l => l.Contains(text)).Trim().Split('.')[0];

        /// <summary>
        /// Android launches MainActivity; the app shows the splash screen, which asks for the location and, with no
        /// saved session, goes on to Login, whose fields take text.
        /// </summary>
        [Fact]
        public void MainActivity_starts_the_app_on_the_splash_screen_then_Login()
        {
            DeviceStandIn.SetPermissionStatus("LocationWhenInUse", PermissionStatus.Unknown);
            var phone = Phone.Start(Phone.NewDataFolder());
            // The phone keeps its data between tests of this process: no saved session (the splash reads it later).
            SesionDAO.Instance.Collection.DeleteAll();
            var screen = phone.Screen();
            Assert.Contains("SplashScreen", screen);
            Assert.Equal("PopUpLocationMessage", phone.Page.GetType().Name);

            phone.Run("tap " + Number(screen, "button: Continuar"));
            screen = phone.Run("wait 2.5");
            Assert.Equal("Login", phone.Page.GetType().Name);
            Assert.Empty(phone.Crashes);

            screen = phone.Run("type " + Number(screen, ". entry") + " ana@valleto.test");
            Assert.Contains("\"ana@valleto.test\"", screen);
        }
    }
}
