/*
 * Tests the driver profile page opened from the menu. It covers the data, rating, schedule and
 * documents the page shows, saving the password and working days, changing the profile photo, the
 * ratings popup with a call to the administrator, and sending a photographed document. OpenProfile
 * signs in and taps the menu row, so each test starts on Profile. Screen items are addressed by
 * number, found with Item relative to a nearby label. Checks read the server store, its upload
 * folder and the page's bound objects as well as the screen text. Photo writes a single-colour
 * JPEG that the photo command hands to the camera or gallery.
 */
using System.IO;
using System.Linq;
using SkiaSharp;
using ValleTo.Backend;
using ValleTo.Tests.Account;
using Xamarin.Essentials;
using Xunit;

namespace ValleTo.Tests.Profile
{
    /// <summary>
    /// The driver's profile, opened from the menu after signing in.
    /// </summary>
    [Collection("Phone")]
    public class ProfileTests : AccountPhone
    {
        void OpenProfile()
        {
            SignIn("ana@valleto.test", "Ana12345");
            Do("tap", "button: Menú");
            // The menu row is the tappable layout just above its label.
            Run("tap " + (Item("Mi cuenta") - 1));
            Assert.Equal("Profile", PageName);
        }

        /// <summary>The address the document viewer's web view shows.</summary>
        string Viewed() => ((Controls.CustomWebView)((Xamarin.Forms.StackLayout)((Xamarin.Forms.ContentPage)phone.Page).Content).Children[0]).Uri;

        /// <summary>A photo of the given colour on the device, as the camera or gallery gives it.</summary>
        static string Photo(SKColor color)
        {
            // A fresh Guid in the file name keeps two photos made in one test from overwriting
            // each other.
            var path = Path.Combine(Path.GetTempPath(), "valleto-photo-" + System.Guid.NewGuid().ToString("N") + ".jpg");
            using (var bitmap = new SKBitmap(200, 300))
            {
                // Filling the whole 200 × 300 bitmap with one colour lets later checks test a
                // single pixel.
                bitmap.Erase(color);
                using (var file = File.Create(path))
                    bitmap.Encode(file, SKEncodedImageFormat.Jpeg, 90);
            }
            return path;
        }

        [Fact]
        public void The_profile_shows_data_rating_schedule_and_documents()
        {
            OpenProfile();
            Assert.Contains("Ana López", screen);
            Assert.Contains("ana@valleto.test", screen);
            Assert.Contains("5511112222", screen);
            Assert.Contains("image: Perfil.png", screen);
            // Rating 5 of 10: three full stars, then empty ones.
            string full = $"label: \\u{(int)((string)Xamarin.Forms.Application.Current.Resources["Star_Full"])[0]:X4}";
            Assert.Equal(3, screen.Split('\n').Count(l => l.EndsWith(full)));

            // The first tab shows on opening.
            Assert.Contains("label: Activo", screen);

            Do("tap", "label: Horario");
            // The schedule tab shows the hours both as a label and as two time pickers.
            Assert.Contains("label: 09:00 - 18:00", screen);
            Assert.Contains("time picker: 09:00", screen);
            Assert.Contains("time picker: 18:00", screen);

            Do("tap", "label: Documentación");
            Assert.Contains("INE frontal", screen);
            Assert.Contains("Aprobado", screen);
            // Tapping a rejected document's status opens the popup that shows the rejection
            // comment.
            Do("tap", "label: Rechazado");
            Assert.Equal("PopUpComentarioRechazo", PageName);
            Assert.Contains("Ilegible", screen);
            Do("tap", "button: Cerrar");
            Assert.Equal("Profile", PageName);

            // An approved document opens in the document viewer.
            Run("tap " + (Item("label: INE frontal") - 2));
            Run("wait 1");
            Assert.Equal("WebViewPage", PageName);
            // The viewer is given the document's server URL, built from the API base and the
            // stored path.
            Assert.Equal(Services.ApiServices.URL + "/Archivos/DocumentosRepartidor/ine_ana.pdf", Viewed());
            // The phone shows what the web view loads (a PDF through the viewer), and the server gives the file.
            Assert.Contains("web view: https://drive.google.com/viewerng/viewer?embedded=true&url=" + System.Uri.EscapeDataString(Viewed()), screen);
            // The web view wraps that URL, escaped, in the embedded viewer's address. Fetching the
            // URL directly must return data that starts with the PDF header, so the server really
            // serves the file.
            Assert.StartsWith("%PDF-", new System.Net.Http.HttpClient().GetStringAsync(Viewed()).Result);
            Run("back");
            Assert.Equal("Profile", PageName);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void Saving_checks_the_current_password_then_sends_password_days_and_hours()
        {
            OpenProfile();
            Do("tap", "label: Cambiar");
            // Each save attempt here fails one check in turn: first the missing new password, then
            // the missing current password, then a wrong current password.
            Do("tap", "button: Guardar");
            Assert.Contains("Por favor escriba la nueva contraseña.", screen);
            Do("tap", "button: Cerrar");

            // The entry for a field is the item just below its label.
            Run("type " + (Item("Nueva contraseña") + 1) + " Nueva12345");
            Do("tap", "button: Guardar");
            Assert.Contains("Por favor escriba su contraseña actual.", screen);
            Do("tap", "button: Cerrar");

            Run("type " + (Item("Contraseña actual") + 1) + " equivocada");
            Do("tap", "button: Guardar");
            Assert.Contains("La contraseña actual es incorrecta.", screen);
            Do("tap", "button: Cerrar");
            // A refused save leaves the server password unchanged.
            Assert.Equal("Ana12345", (string)Store.Usuario(Driver("ana@valleto.test"))["contraseña"]);

            // The wrong current password is deleted before the right one is typed.
            Run("del " + (Item("Contraseña actual") + 1));
            Run("type " + (Item("Contraseña actual") + 1) + " Ana12345");
            Do("tap", "label: Horario");
            Do("tap", "button: S");
            // The end time moves from 18:00 to 19:30, while the start stays at 09:00.
            Do("pick", "time picker: 18:00", "19:30");
            Do("tap", "button: Guardar");
            Do("tap", "button: Sí");
            Assert.Contains("Cuenta actualizada correctamente", screen);

            // What the server answers afterwards holds the change.
            var cuenta = Controllers.ApiCalls.GetAccountData().Result.Result.Result;
            // The account comes back through the app's own API call. The first Result waits on the
            // task and the next two unwrap the account from the response.
            Assert.Equal("Nueva12345", cuenta.usuario.contraseña);
            // The days are sent as one dash-joined string of letters, here with S added at the
            // end.
            Assert.Equal("L-M-R-J-V-S", cuenta.diasLaborales);
            Assert.Equal(new System.TimeSpan(19, 30, 0), cuenta.finJornada);
            Assert.Equal(new System.TimeSpan(9, 0, 0), cuenta.inicioJornada);

            // Saved again with the editor closed, the new password stays.
            Do("tap", "button: Cerrar");
            Do("tap", "button: Guardar");
            Do("tap", "button: Sí");
            Assert.Equal("Nueva12345", (string)Store.Usuario(Driver("ana@valleto.test"))["contraseña"]);
        }

        /// <summary>A day turned on and left unsaved shows off again when the profile comes back, as it is not kept.</summary>
        [Fact]
        public void A_day_turned_on_then_left_unsaved_shows_off_on_return_and_is_saved_when_turned_on_again()
        {
            OpenProfile();
            Do("tap", "label: Horario");
            Do("tap", "button: S");
            Do("tap", "label: Documentación");
            // The tappable document row sits two items above its label. Opening the document and
            // going back makes the profile show again, this time without the unsaved day.
            Run("tap " + (Item("label: INE frontal") - 2));
            Run("wait 1");
            Run("back");
            Do("tap", "label: Horario");
            // The button is found by its name in the page, and its style is compared by reference
            // with the shared resource.
            var btnS = (Xamarin.Forms.Button)((Xamarin.Forms.Page)phone.Page).FindByName("btn_S");
            Assert.Same(Xamarin.Forms.Application.Current.Resources["DayDisabled"], btnS.Style);

            Do("tap", "button: S");
            // Tapping the button again switches its style to DayEnabled, and the save that follows
            // sends the day.
            Assert.Same(Xamarin.Forms.Application.Current.Resources["DayEnabled"], btnS.Style);
            Do("tap", "button: Guardar");
            Do("tap", "button: Sí");
            // The saved days are read from the user record inside the driver entry.
            Assert.Equal("L-M-R-J-V-S", (string)Driver("ana@valleto.test")["MiUsuario"]["diasLaborales"]);
        }

        [Fact]
        public void A_new_password_typed_then_cancelled_is_not_sent()
        {
            OpenProfile();
            Do("tap", "label: Cambiar");
            Run("type " + (Item("Nueva contraseña") + 1) + " Nueva12345");
            // Cancelling drops the typed password, so the following save keeps the old one on the
            // server.
            Do("tap", "label: Cancelar");
            Do("tap", "button: Guardar");
            Do("tap", "button: Sí");
            Assert.Contains("Cuenta actualizada correctamente", screen);
            Assert.Equal("Ana12345", (string)Store.Usuario(Driver("ana@valleto.test"))["contraseña"]);
        }

        [Fact]
        public void A_new_profile_photo_from_camera_or_gallery_is_uploaded_and_shown()
        {
            OpenProfile();
            string taken = Photo(SKColors.Red);
            // The photo command sets the file that the camera returns next.
            Run("photo " + taken);
            Do("tap", "image: Perfil.png");
            Do("tap", "button: Cambiar foto");
            Do("tap", "Abrir cámara");
            Assert.Contains("Foto actualizada correctamente", screen);
            // The uploaded photo's path is stored in the driver's user record.
            string foto = (string)Driver("ana@valleto.test")["MiUsuario"]["foto"];
            Assert.StartsWith("Archivos/Repartidores/", foto);
            // The file lies in the upload folder at the stored path without its "Archivos/"
            // prefix, and its bytes must match the original exactly.
            Assert.Equal(File.ReadAllBytes(taken), File.ReadAllBytes(Path.Combine(store.Uploads, foto.Substring("Archivos/".Length))));
            // The wait gives the page time to load and show the new picture.
            Run("wait 3.5");
            Assert.Contains("image: (picture)", screen);
            // The view model's photo address joins the API base and the stored path.
            Assert.Equal(Services.ApiServices.URL + "/" + foto, ((ViewModels.ProfileViewModel)phone.Page.BindingContext).FotoPerfil);

            string picked = Photo(SKColors.Blue);
            Run("photo " + picked);
            // The profile image now shows as a loaded picture, so it is tapped by that label.
            Do("tap", "image: (picture)");
            Do("tap", "button: Cambiar foto");
            Do("tap", "Abrir galería");
            Assert.Contains("Foto actualizada correctamente", screen);
            foto = (string)Driver("ana@valleto.test")["MiUsuario"]["foto"];
            Assert.Equal(File.ReadAllBytes(picked), File.ReadAllBytes(Path.Combine(store.Uploads, foto.Substring("Archivos/".Length))));
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void The_drivers_ratings_are_shown_and_an_administrator_is_called()
        {
            OpenProfile();
            // The item just after the driver's name label opens the ratings popup.
            Run("tap " + (Item("label: Ana López") + 1));
            Assert.Equal("PopUpComentsOrders", PageName);
            Assert.Contains("label: 104", screen);
            Assert.Contains("Muy amable y puntual", screen);
            Do("tap", "button: X");

            // Dialer requests are counted first, so the check below can show that a denied
            // permission adds none.
            int dialed = DeviceStandIn.Requests.Count(r => r.Kind == "dialer");
            Run("deny Phone");
            Do("tap", "Llamar al administrador");
            Assert.Contains("Debes conceder el acceso a las llamadas telefónicas para continuar", screen);
            Do("tap", "button: Cerrar");
            // With phone access denied, the app shows the message and makes no dial request.
            Assert.Equal(dialed, DeviceStandIn.Requests.Count(r => r.Kind == "dialer"));

            Run("grant Phone");
            Do("tap", "Llamar al administrador");
            // Once access is granted, the dialer opens with the administrator's number.
            Assert.Contains("dialer: +525551234567", screen);
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void A_document_photo_is_cropped_sent_as_a_one_page_pdf_and_opened_again()
        {
            OpenProfile();
            Do("tap", "label: Documentación");
            Run("photo " + Photo(SKColors.Red));
            // Tapping the licence row and choosing the camera opens the crop page for the queued
            // photo.
            Run("tap " + (Item("label: Licencia") - 2));
            Do("tap", "Abrir cámara");
            Assert.Equal("CropDocument", PageName);
            Do("tap", "button: Continuar");
            Assert.Equal("Profile", PageName);
            // After sending, the document shows as under review.
            Assert.Contains("En revisión", screen);

            // The document row is picked by driver id and document type id. Its file name joins
            // the e-mail and the type id.
            string url = (string)store.List("documentos").Single(d => (int)d["id_repartidor"] == 11 && (int)d["id_tipoDocumento"] == 3)["url"];
            Assert.Equal("Archivos/DocumentosRepartidor/ana@valleto.test_3.pdf", url);
            byte[] pdf = File.ReadAllBytes(Path.Combine(store.Uploads, url.Substring("Archivos/".Length)));
            // Latin1 maps each byte to one character, so string offsets match byte offsets in the
            // file.
            string text = System.Text.Encoding.Latin1.GetString(pdf);
            Assert.StartsWith("%PDF-", text);
            // The end-of-file marker must lie within the last 32 characters.
            Assert.Contains("%%EOF", text.Substring(text.Length - 32));
            // The \b stops /Pages from matching, so exactly one page object must exist.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(text, @"/Type\s*/Page\b"));
            // The page's image is the cropped photo: a red JPEG.
            int start = text.IndexOf("\xFF\xD8\xFF", System.StringComparison.Ordinal);
            // The JPEG start-of-image marker locates the embedded photo. It cannot be at offset 0,
            // where the PDF header sits.
            Assert.True(start > 0);
            // A centre pixel whose red part is above 200 shows that the red photo survived
            // cropping and re-encoding.
            using (var image = SKBitmap.Decode(pdf.Skip(start).ToArray()))
                Assert.True(image.GetPixel(image.Width / 2, image.Height / 2).Red > 200);

            // Opened again from the list the server gives.
            Do("tap", "label: Horario");
            Do("tap", "label: Documentación");
            Run("tap " + (Item("label: Licencia") - 2));
            Run("wait 1");
            Assert.Equal("WebViewPage", PageName);
            // This time the viewer gets a URL built from the path the server stored for the new
            // document.
            Assert.Equal(Services.ApiServices.URL + "/" + url, Viewed());
        }
    }
}
