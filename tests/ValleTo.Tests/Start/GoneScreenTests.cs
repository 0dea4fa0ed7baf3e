using System.IO;
using System.Threading;
using ValleTo.Tests.Account;
using Xunit;

namespace ValleTo.Tests.Start
{
    /// <summary>A tap on a screen that has gone since it was shown reaches nothing.</summary>
    [Collection("Phone")]
    public class GoneScreenTests : AccountPhone
    {
        [Fact]
        public void A_late_tap_on_an_alert_that_closed_itself_answers_and_shows_the_screen()
        {
            SignIn("ana@valleto.test", "Ana12345");
            Do("tap", "button: Menú");
            Run("tap " + (Item("Mi cuenta") - 1));
            string photo = Path.Combine(Path.GetTempPath(), "valleto-gone-screen.png");
            File.WriteAllBytes(photo, System.Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg=="));
            Run("photo " + photo);
            Do("tap", "image: Perfil.png");
            Do("tap", "button: Cambiar foto");
            Do("tap", "Abrir cámara");
            Assert.Contains("Foto actualizada correctamente", screen);

            // The driver looks away; the alert closes itself after 3 s, and then the old "Cerrar" is tapped.
            Thread.Sleep(3500);
            Do("tap", "button: Cerrar");
            Assert.Empty(phone.Crashes);
            Assert.StartsWith("the screen has changed", screen);
            Assert.Contains("=== Profile", screen);
        }
    }
}
