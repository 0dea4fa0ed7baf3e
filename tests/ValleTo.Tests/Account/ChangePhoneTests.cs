using System.Linq;
using ValleTo.Backend;
using Xunit;

namespace ValleTo.Tests.Account
{
    /// <summary>
    /// Job 7 of issue 6: change the phone number from the profile (PopUpNewPhone, SecurityCodePhoneProfile).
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
            Do("tap", "\\uE905");
            Assert.Equal("PopUpNewPhone", PageName);

            Do("type", "[Número de celular]", "55123");
            Do("tap", "button: Continuar");
            Assert.Contains("El número de teléfono debe tener 10 dígitos.", screen);
            Do("tap", "button: Cerrar");

            Do("type", "[Número de celular]", "5512345678");
            Do("tap", "button: Continuar");
            Assert.Contains("Se enviará un código al número +52 5512345678", screen);
            Do("tap", "button: Sí");
            Run("wait 1");
            Assert.Equal("SecurityCodePhoneProfile", PageName);

            string code = phone.Run("sms").Split('\n').Last(l => l.StartsWith("sms ")).Split(':')[2].Trim().Substring(0, 6);
            var boxes = screen.Split('\n').Where(l => l.Contains(". entry: []")).Select(l => l.Trim().Split('.')[0]).ToList();
            for (int i = 0; i < 6; i++)
                Run("type " + boxes[i] + " " + code[i]);
            Run("wait 1");
            Assert.Contains("Cuenta actualizada correctamente", screen);
            Assert.Equal("5512345678", (string)Store.Usuario(Driver("ana@valleto.test"))["celular"]);
            Assert.Empty(phone.Crashes);
        }
    }
}
