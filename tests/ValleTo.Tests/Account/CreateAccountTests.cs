using System.IO;
using System.Linq;
using SkiaSharp;
using ValleTo.Backend;
using Xamarin.Essentials;
using Xunit;

namespace ValleTo.Tests.Account
{
    /// <summary>
    /// Create an account (link code, data, photo, vehicle, documents sent as PDF), then the
    /// security code step and activation; then her profile and the account's deletion.
    /// </summary>
    [Collection("Phone")]
    public class CreateAccountTests : AccountPhone
    {
        /// <summary>A JPEG picture, what the camera stand-in hands back.</summary>
        static string Photo()
        {
            string path = Path.Combine(Path.GetTempPath(), "valleto-account-photo.jpg");
            using (var bitmap = new SKBitmap(40, 30))
            {
                bitmap.Erase(SKColors.White);
                using (var image = SKImage.FromBitmap(bitmap))
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, 80))
                    File.WriteAllBytes(path, data.ToArray());
            }
            return path;
        }

        [Fact]
        public void A_new_driver_signs_up_with_the_documents_as_PDF_then_activates_the_phone_by_SMS()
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

            // A document photographed and cropped becomes its PDF, marked done.
            DeviceStandIn.NextPhotoPath = Photo();
            Do("tap", "label: INE frontal");
            Do("tap", "Abrir cámara");
            Assert.Equal("CropDocument", PageName);
            Do("tap", "button: Continuar");
            Assert.Equal("CreateAccount", PageName);
            Assert.Contains("label: \\uEA10", screen);

            Do("tap", "button: Registrarme");
            Assert.Contains("Por favor sube tu foto de perfil", screen);
            Do("tap", "button: Cerrar");
            Do("tap", "\\uF030");
            Do("tap", "Abrir cámara");

            Do("tap", "button: Registrarme");
            Assert.Contains("El código de sucursal no es valido", screen);
            Do("tap", "button: Cerrar");
            Do("type", "[Opcional]", "VALLE01");
            Do("tap", "button: Registrarme");
            Do("tap", "button: Sí");
            Assert.NotNull(Driver("elena@valleto.test"));
            var pdf = File.ReadAllBytes(Path.Combine(store.Uploads, "DocumentosRepartidor", "elena@valleto.test_1.pdf"));
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
            Assert.True(screen.Contains("NUNCA compartas tu NIP"), screen);
            Do("tap", "button: Cerrar");
            Assert.True(PageName == "Login", screen);

            // The new account has not confirmed its phone: signing in goes through the security code.
            SignIn("elena@valleto.test", "Elena12345");
            Run("wait 1");
            Assert.Equal("SecurityCode", PageName);
            TypeCode(LastSms());
            Assert.Equal("HomeV4_2", MainPageName);
            Assert.True((bool)Driver("elena@valleto.test")["celularConfirmado"]);

            // Her photo and document, sent at sign-up before she had a session, are her profile's; and
            // she can delete her account.
            Run("wait 1");
            Do("tap", "button: Aceptar");
            Do("tap", "button: Menú");
            Do("tap", "Mi cuenta");
            Assert.Contains("/Archivos/Repartidores/elena@valleto.test.jpg", screen);
            Do("tap", "Documentación");
            Assert.Contains("En revisión", screen);
            Do("tap", "Información");
            Do("tap", "Eliminar mi cuenta");
            Do("type", "[*********]", "Elena12345");
            Do("tap", "button: Eliminar cuenta");
            Assert.Contains("Solicitud de eliminación enviada correctamente", screen);
            Assert.Empty(phone.Crashes);
        }
    }
}
