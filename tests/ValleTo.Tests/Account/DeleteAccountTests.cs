/*
 * Tests account deletion and reactivation against the status field under MiUsuario in the backend
 * store. In these tests status 1 is the active account and status 2 is one in deletion. Each test
 * drives the app from Login and reads the status straight from the store after each step.
 */
using ValleTo.Backend;
using Xunit;

namespace ValleTo.Tests.Account
{
    /// <summary>
    /// Delete the account (DeleteAccount) and reactivate it (AccountDisavaible).
    /// </summary>
    [Collection("Phone")]
    public class DeleteAccountTests : AccountPhone
    {
        [Fact]
        public void The_menu_of_an_account_in_deletion_offers_only_its_reactivation()
        {
            // Writing status 2 into the store before signing in stands for an account already in
            // deletion.
            Driver("ana@valleto.test")["MiUsuario"]["status"] = 2;
            SignIn("ana@valleto.test", "Ana12345");
            Run("wait 1");
            Assert.Equal("AccountDisavaible", PageName);
            // Neither back nor the menu leaves AccountDisavaible.
            Run("back");
            Do("tap", "button: Menú");
            Assert.Equal("AccountDisavaible", PageName);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void A_deleted_account_asks_for_its_password_and_can_be_reactivated_within_its_days()
        {
            SignIn("ana@valleto.test", "Ana12345");
            Do("tap", "button: Menú");
            Do("tap", "Mi cuenta");
            Do("tap", "Eliminar mi cuenta");
            Assert.Equal("DeleteAccount", PageName);
            // The page states the 30-day reactivation window before any password is typed.
            Assert.Contains("Tienes 30 días para reactivarla.", screen);

            Do("tap", "button: Eliminar cuenta");
            // An empty password field only shows this prompt.
            Assert.Contains("Ingrese la contraseña", screen);
            Do("tap", "button: Cerrar");
            Do("type", "[*********]", "equivocada");
            Do("tap", "button: Eliminar cuenta");
            // A wrong password leaves the status at 1.
            Assert.Equal(1, (int)Driver("ana@valleto.test")["MiUsuario"]["status"]);
            Do("tap", "button: Cerrar");

            Do("type", "[*********]", "Ana12345");
            Do("tap", "button: Eliminar cuenta");
            Assert.Contains("Solicitud de eliminación enviada correctamente", screen);
            // The right password moves the status to 2.
            Assert.Equal(2, (int)Driver("ana@valleto.test")["MiUsuario"]["status"]);
            Do("tap", "button: Cerrar");

            // Back home, the account in deletion only offers its reactivation.
            Do("tap", "\\uEA40");
            Assert.Equal("AccountDisavaible", PageName);
            // Reactivation goes through the DeleteAccount page again, now labelled Reactivar
            // cuenta.
            Do("tap", "button: Reactivar cuenta");
            Assert.Equal("DeleteAccount", PageName);
            Assert.Contains("label: Reactivar cuenta", screen);
            Do("tap", "button: Reactivar cuenta");
            Assert.Equal(1, (int)Driver("ana@valleto.test")["MiUsuario"]["status"]);
            // MainPageName is used because a popup may cover Home after reactivation.
            Assert.Equal("HomeV4_2", MainPageName);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void A_password_with_a_hash_deletes_the_account()
        {
            // Stores a password containing '#' so the test checks that it reaches the server
            // unchanged at sign-in and at deletion.
            Store.Usuario(Driver("ana@valleto.test"))["contraseña"] = "Ana#2024";
            SignIn("ana@valleto.test", "Ana#2024");
            Do("tap", "button: Menú");
            Do("tap", "Mi cuenta");
            Do("tap", "Eliminar mi cuenta");
            Do("type", "[*********]", "Ana#2024");
            Do("tap", "button: Eliminar cuenta");
            Assert.Contains("Solicitud de eliminación enviada correctamente", screen);
            Assert.Equal(2, (int)Driver("ana@valleto.test")["MiUsuario"]["status"]);
        }
    }
}
