/*
 * Runs password recovery on the test phone twice, once with the code sent by e-mail and once by
 * SMS. Each run then checks that the new password reached the server store, and the e-mail run
 * also checks where the app keeps it. The codes are read straight from the server's code store or
 * from the last SMS. The Phone collection keeps these tests from running at the same time as
 * others that use the same phone.
 */
using System.Linq;
using ValleTo.Backend;
using Xunit;

namespace ValleTo.Tests.Account
{
    /// <summary>
    /// Recover the password (e-mail, code, new password) and sign in with it.
    /// </summary>
    [Collection("Phone")]
    public class RecoverPasswordTests : AccountPhone
    {
        [Fact]
        public void A_forgotten_password_is_replaced_after_the_e_mailed_code_and_the_driver_signs_in_with_it()
        {
            Do("tap", "Olvide mi contraseña");
            Do("type", "[Correo electrónico]", "ana@valleto.test");
            Do("tap", "button: Enviar código");
            Run("wait 1");
            Assert.Equal("SecurityCode", PageName);

            Do("tap", "button: Enviar por correo");
            // The e-mailed code is read from the server's code store, keyed by the same address
            // that was typed.
            TypeCode(store.Codigos["ana@valleto.test"].Valor);
            Assert.Equal("RecoverPassword", PageName);

            // Each masked password entry's screen line begins with its item number before a dot.
            // The list keeps those numbers in screen order: the new password first, then its
            // confirmation.
            var passwords = screen.Split('\n').Where(l => l.Contains("[   *******]")).Select(l => l.Trim().Split('.')[0]).ToList();
            Run("type " + passwords[0] + " Nueva12345");
            // A different confirmation must be refused with the mismatch message before anything
            // is sent.
            Run("type " + passwords[1] + " Otra12345");
            Do("tap", "button: Continuar");
            Assert.Contains("no coinciden", screen);
            Do("tap", "button: Cerrar");
            // Only the confirmation is retyped, so the first entry must keep its value across the
            // error dialog.
            Run("type " + passwords[1] + " Nueva12345");
            Do("tap", "button: Continuar");
            Assert.Equal("Nueva12345", (string)Store.Usuario(Driver("ana@valleto.test"))["contraseña"]);

            Do("tap", "button: Sí");
            Run("wait 1");
            Assert.Equal("HomeV4_2", MainPageName);
            // After recovery the password must be in SecureStorage and absent from the cache
            // barrel.
            Assert.False(MonkeyCache.FileStore.Barrel.Current.Exists("pass"));
            Assert.Equal("Nueva12345", Xamarin.Essentials.SecureStorage.GetAsync("pass").Result);
            Assert.Empty(phone.Crashes);
        }

        /// <summary>
        /// By SMS the phone checks the code itself (Firebase) and the app sends the new password without it.
        /// </summary>
        [Fact]
        public void A_forgotten_password_is_replaced_after_the_SMS_code()
        {
            Do("tap", "Olvide mi contraseña");
            Do("type", "[Correo electrónico]", "beto@valleto.test");
            Do("tap", "button: Enviar código");
            Run("wait 1");
            TypeCode(LastSms());
            Assert.Equal("RecoverPassword", PageName);

            // Both entries get the same text, so no mismatch is raised.
            foreach (var password in screen.Split('\n').Where(l => l.Contains("[   *******]")).Select(l => l.Trim().Split('.')[0]).ToList())
                Run("type " + password + " Beto2026");
            Do("tap", "button: Continuar");
            Assert.Equal("Beto2026", (string)Store.Usuario(Driver("beto@valleto.test"))["contraseña"]);
            Assert.Empty(phone.Crashes);
        }
    }
}
