/*
 * Tests the phone confirmation step shown after signing in with an account whose phone is
 * unconfirmed. It covers a wrong SMS code, asking for a new code, and a code sent by e-mail.
 * OpenSecurityCode signs in and waits until the SecurityCode page is open, so each test starts
 * from there. Success is checked through the confirmation flag on the server's driver record and
 * through where the app keeps the password.
 */
using System.Linq;
using Xunit;

namespace ValleTo.Tests.Account
{
    /// <summary>
    /// The security code of an unconfirmed phone, by SMS (Firebase on the phone) and by e-mail.
    /// carla@valleto.test has not confirmed her phone: signing in sends the SMS and opens SecurityCode.
    /// </summary>
    [Collection("Phone")]
    public class SecurityCodeTests : AccountPhone
    {
        void OpenSecurityCode()
        {
            SignIn("carla@valleto.test", "Carla12345");
            Run("wait 1");
            Assert.Equal("SecurityCode", PageName);
        }

        [Fact]
        public void The_SMS_code_activates_the_phone_a_wrong_one_is_refused_and_a_new_one_can_be_asked()
        {
            OpenSecurityCode();
            string first = LastSms();

            // Types a code that is sure to differ from the one sent: 111111 if the SMS held
            // 000000, otherwise 000000.
            TypeCode(first == "000000" ? "111111" : "000000");
            Assert.Contains("El código ingresado es incorrecto", screen);
            Do("tap", "button: Cerrar");

            Do("tap", "button: Reenviar código");
            Assert.Contains("Código enviado correctamente", screen);
            Do("tap", "button: Cerrar");
            // After a resend, the last SMS holds the new code, and that is the one typed next.
            string second = LastSms();

            TypeCode(second);
            Assert.Equal("HomeV4_2", MainPageName);
            Assert.True((bool)Driver("carla@valleto.test")["celularConfirmado"]);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void The_code_sent_by_e_mail_activates_the_phone()
        {
            OpenSecurityCode();
            Do("tap", "button: Enviar por correo");
            Assert.Contains("Enviamos el código de verificación a", screen);

            // The e-mailed code is read from the server's code store for this account.
            TypeCode(store.Codigos["carla@valleto.test"].Valor);
            Assert.Equal("HomeV4_2", MainPageName);
            Assert.True((bool)Driver("carla@valleto.test")["celularConfirmado"]);
            Assert.False(MonkeyCache.FileStore.Barrel.Current.Exists("pass"));
            Assert.Equal("Carla12345", Xamarin.Essentials.SecureStorage.GetAsync("pass").Result);
        }
    }
}
