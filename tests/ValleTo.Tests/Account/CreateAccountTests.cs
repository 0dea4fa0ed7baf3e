using System.IO;
using System.Linq;
using ValleTo.Backend;
using Xamarin.Essentials;
using Xunit;

namespace ValleTo.Tests.Account
{
    /// <summary>
    /// Job 4 of issue 6: create an account (link code, data, photo, vehicle), then the security code step and
    /// activation. The document PDFs need Mivoza.Pdf (CreateAccount.3, not in the build yet): that step is left out.
    /// </summary>
    [Collection("Phone")]
    public class CreateAccountTests : AccountPhone
    {
        static string Photo()
        {
            // What the camera stand-in hands back; sign-up only stores and sends the picture's bytes.
            string path = Path.Combine(Path.GetTempPath(), "valleto-account-photo.jpg");
            File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            return path;
        }

        [Fact]
        public void A_new_driver_signs_up_then_activates_the_phone_with_the_SMS_code()
        {
            Do("tap", "Crea tu cuenta aquí");
            Run("wait 1");
            Assert.Equal("CreateAccount", PageName);
            Assert.Contains("Licencia", screen);          // the documents the motorcycle (the default) needs
            Do("tap", "label: Bici");
            Assert.DoesNotContain("Licencia", screen);

            Do("type", "[Nombre y Apellidos]", "Elena Ruiz");
            Do("type", "[ejemplo@dominio.example]", "elena@valleto.test");
            Do("type", "[Número de celular]", "5599990000");
            Do("type", "[Mínimo 6 caracteres]", "Elena12345");
            Do("type", "[Opcional]", "NOEXISTE");
            Do("tap", "radio button");

            Do("tap", "button: Registrarme");
            Assert.Contains("Por favor sube tu foto de perfil", screen);
            Do("tap", "button: Cerrar");
            DeviceStandIn.NextPhotoPath = Photo();
            Do("tap", "\\uF030");
            Do("tap", "Abrir cámara");

            Do("tap", "button: Registrarme");
            Assert.Contains("El código de sucursal no es valido", screen);
            Do("tap", "button: Cerrar");
            Do("type", "[Opcional]", "VALLE01");
            Do("tap", "button: Registrarme");
            Do("tap", "button: Sí");
            Assert.NotNull(Driver("elena@valleto.test"));
            Assert.True(screen.Contains("NUNCA compartas tu NIP"), screen);
            Do("tap", "button: Cerrar");
            Assert.True(PageName == "Login", screen);

            // The new account has not confirmed its phone: signing in goes through the security code.
            SignIn("elena@valleto.test", "Elena12345");
            Run("wait 1");
            Assert.Equal("SecurityCode", PageName);
            string code = phone.Run("sms").Split('\n').Last(l => l.StartsWith("sms ")).Split(':')[2].Trim().Substring(0, 6);
            var boxes = screen.Split('\n').Where(l => l.Contains(". entry: []")).Select(l => l.Trim().Split('.')[0]).ToList();
            for (int i = 0; i < 6; i++)
                Run("type " + boxes[i] + " " + code[i]);
            Run("wait 1");
            Assert.Equal("HomeV4_2", MainPageName);
            Assert.True((bool)Driver("elena@valleto.test")["celularConfirmado"]);
            Assert.Empty(phone.Crashes);
        }
    }
}
