/*
 * Drives the profile's phone-number change through the app's screens and checks the number that
 * the backend store saves. One path confirms with the SMS code; the other switches to e-mail and
 * types a wrong code before the right one.
 */
using System.Linq;
using ValleTo.Backend;
using Xunit;

namespace ValleTo.Tests.Account
{
    /// <summary>
    /// Change the phone number from the profile (PopUpNewPhone, SecurityCodePhoneProfile).
    /// </summary>
    [Collection("Phone")]
    public class ChangePhoneTests : AccountPhone
    {
        [Fact]
        public void A_new_phone_number_is_saved_once_its_SMS_code_is_typed()
        {
            SignIn("ana@valleto.test", "Ana12345");
            Do("tap", "button: Menú");
            Do("tap", "Mi cuenta");
            // This icon item on the account screen opens the new-phone popup.
            Do("tap", "\\uE905");
            Assert.Equal("PopUpNewPhone", PageName);

            // Five digits fail the 10-digit check, and Cerrar dismisses the alert before the
            // number is retyped.
            Do("type", "[Número de celular]", "55123");
            Do("tap", "button: Continuar");
            Assert.Contains("El número de teléfono debe tener 10 dígitos.", screen);
            Do("tap", "button: Cerrar");

            Do("type", "[Número de celular]", "5512345678");
            Do("tap", "button: Continuar");
            // The confirmation shows the number with the +52 prefix.
            Assert.Contains("Se enviará un código al número +52 5512345678", screen);
            Do("tap", "button: Sí");
            Run("wait 1");
            Assert.Equal("SecurityCodePhoneProfile", PageName);

            TypeCode(LastSms());
            Assert.Contains("Cuenta actualizada correctamente", screen);
            // The saved number is read from the backend store's user record, not from the screen.
            Assert.Equal("5512345678", (string)Store.Usuario(Driver("ana@valleto.test"))["celular"]);
            Assert.Empty(phone.Crashes);
        }

        /// <summary>By e-mail, a wrong code leaves the page ready for the right one.</summary>
        [Fact]
        public void By_e_mail_the_right_code_is_taken_after_a_wrong_one()
        {
            SignIn("ana@valleto.test", "Ana12345");
            Do("tap", "button: Menú");
            Do("tap", "Mi cuenta");
            Do("tap", "\\uE905");
            Do("type", "[Número de celular]", "5512345678");
            Do("tap", "button: Continuar");
            Do("tap", "button: Sí");
            Run("wait 1");
            // After switching to e-mail, the code is read from the store's Codigos entry for the
            // account instead of an SMS.
            Do("tap", "button: Enviar por correo");

            TypeCode("000000");
            // The rejected code must leave the boxes usable, which the next TypeCode relies on
            // after the alert is closed.
            Assert.Contains("El código ingresado es incorrecto o ha expirado", screen);
            Do("tap", "button: Cerrar");
            TypeCode(store.Codigos["ana@valleto.test"].Valor);
            Assert.Contains("Cuenta actualizada correctamente", screen);
            Run("wait 3");  // the page closes its alert itself after 3 seconds
            Assert.Equal("5512345678", (string)Store.Usuario(Driver("ana@valleto.test"))["celular"]);
            Assert.Empty(phone.Crashes);
        }
    }
}
