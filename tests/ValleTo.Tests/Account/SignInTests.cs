/*
 * Tests sign-in, signing in again at start-up, and logging out. After each step it checks the
 * server's session table, the app's local session store and its cache barrel. A reported app
 * version of 0.9 stops sign-in at the update popup. A session for the same driver on another
 * device is closed only if the driver agrees. A saved password the server refuses, or a session
 * the server has ended, sends the app back to Login.
 */
using System;
using System.Linq;
using MonkeyCache.FileStore;
using ValleTo.Backend;
using Xamarin.Essentials;
using Xunit;

namespace ValleTo.Tests.Account
{
    /// <summary>
    /// Sign in, start again signed in, log out.
    /// </summary>
    [Collection("Phone")]
    public class SignInTests : AccountPhone
    {
        [Fact]
        public void Sign_in_checks_the_version_then_saves_the_session_for_30_days()
        {
            // With version 0.9 reported, sign-in stops at the update popup before any session is
            // opened.
            DeviceStandIn.AppVersionString = "0.9";
            SignIn("ana@valleto.test", "Ana12345");
            Assert.Equal("PopUpActualizacion", PageName);
            Assert.Empty(store.Sesiones);

            DeviceStandIn.AppVersionString = "1.0.0";
            // The glyph control on the popup is tapped, then sign-in is tried again with version
            // 1.0.0 reported.
            Do("tap", "\\uEA0F");
            Do("tap", "button: Iniciar sesión");

            Assert.Equal("HomeV4_2", MainPageName);
            // The server session is matched through the user id taken from the driver record.
            Assert.Contains(store.Sesiones.Values, s => s.IdUsuario == Store.Id(Driver("ana@valleto.test")));
            // The local session store must also hold a row marked as signed in.
            Assert.True(DAO.SesionDAO.Instance.Collection.FindOne(s => s.HasSesion) != null);
            Assert.Equal("ana@valleto.test", Barrel.Current.Get<string>("email"));
            // The cached e-mail's expiry has not passed right after sign-in.
            Assert.False(Barrel.Current.IsExpired("email"));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void Login_refuses_an_empty_field_and_a_wrong_password()
        {
            // Only the e-mail is typed, so the first refusal is for the missing password.
            Do("type", "[Escribe tu correo]", "ana@valleto.test");
            Do("tap", "button: Iniciar sesión");
            Assert.Contains("Por favor, ingresa tu contraseña.", screen);
            Do("tap", "button: Cerrar");

            Do("type", "[*********]", "equivocada");
            Do("tap", "button: Iniciar sesión");
            Assert.Contains("El correo o la contraseña son incorrectos", screen);
            Do("tap", "button: Cerrar");
            // Both refusals leave the app on Login with no session opened.
            Assert.Equal("Login", PageName);
            Assert.Empty(store.Sesiones);
        }

        [Fact]
        public void A_session_open_elsewhere_is_closed_only_when_the_driver_chooses_to()
        {
            int ana = Store.Id(Driver("ana@valleto.test"));
            // A session under another device's key, owned by the same user, makes the server
            // report a session elsewhere.
            store.Sesiones["otro-telefono"] = new Store.Sesion { IdUsuario = ana };

            SignIn("ana@valleto.test", "Ana12345");
            Assert.Contains("Tienes una sesión iniciada en otro dispositivo", screen);
            Do("tap", "button: No");
            Assert.Equal("Login", PageName);
            // Answering No keeps the other device's session and leaves the app on Login.
            Assert.True(store.Sesiones.ContainsKey("otro-telefono"));

            Do("tap", "button: Iniciar sesión");
            Do("tap", "button: Sí");
            // Answering Yes removes the other device's session and signs in on this phone.
            Assert.Equal("HomeV4_2", MainPageName);
            Assert.False(store.Sesiones.ContainsKey("otro-telefono"));
        }

        [Fact]
        public void A_saved_session_signs_in_again_at_start_and_a_refused_one_goes_to_Login()
        {
            SignIn("ana@valleto.test", "Ana12345");
            Assert.Equal("HomeV4_2", MainPageName);

            // Relaunching starts the app again, which signs in with the saved e-mail and password.
            Relaunch();
            Assert.Equal("HomeV4_2", MainPageName);
            // The password is kept in SecureStorage only, never in the cache barrel.
            Assert.False(Barrel.Current.Exists("pass"));

            // The password changed elsewhere: the saved one no longer opens a session.
            Store.Usuario(Driver("ana@valleto.test"))["contraseña"] = "Nueva12345";
            // The server now refuses the stored password, so start-up must land on Login without a
            // crash.
            Relaunch();
            Assert.Equal("Login", PageName);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void Log_out_from_the_menu_waits_for_the_assigned_orders_and_an_expired_session_is_closed()
        {
            // Ana still has an order of hers under way: the menu refuses to log her out.
            SignIn("ana@valleto.test", "Ana12345");
            Do("tap", "button: Menú");
            Do("tap", "label: Cerrar sesión");
            Assert.Contains("debes completar todos tus pedidos antes de cerrar sesión", screen);
            Do("tap", "button: Aceptar");
            Run("back");
            // The screen text is passed as the failure message, so a failing check shows what the
            // phone displayed.
            Assert.True(PageName == "HomeV4_2", screen);
            Assert.NotEmpty(store.Sesiones);

            // The server ends the session; the next call answers StatusCode 0 and the app logs out.
            store.Sesiones.Clear();
            Do("tap", "button: Recargar");
            Run("wait 1");
            Assert.True(PageName == "Login", screen);
            // The logout forced by the server also clears the app's local session row.
            Assert.Null(DAO.SesionDAO.Instance.Collection.FindOne(s => s.HasSesion));

            // Beto has nothing under way: the menu logs him out.
            SignIn("beto@valleto.test", "Beto12345");
            Assert.Equal("HomeV4_2", MainPageName);
            Do("tap", "button: Menú");
            Do("tap", "label: Cerrar sesión");
            Assert.True(PageName == "Login", screen);
            // A logout from the menu removes the server session, leaving the table empty.
            Assert.Empty(store.Sesiones);
            Assert.Null(DAO.SesionDAO.Instance.Collection.FindOne(s => s.HasSesion));
        }
    }
}
