/*
 * Runs a six-box verification-code screen: each box keeps one character and moves focus forward as
 * digits are typed, or back on backspace, and a change in the last box waits 300 ms and then
 * starts validation. Continuing either verifies the code through the Firebase SMS service when
 * restoring a password, or activates the account with the code, phone and email and then logs in,
 * storing the session and opening the home page. Codes can be resent by SMS with a +52 prefix,
 * through a server request, or by email with a locally generated six-digit number. Boolean flags
 * keep the tap handlers from running twice at once, and a loader popup is shown and removed around
 * network calls.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using ValleTo.Interfaces;
using ValleTo.Models;
using ValleTo.Models.CodigosValidacion;
using ValleTo.Methods;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValleTo.Views.PopUps;
using ValleTo.Controllers;
using ValleTo.Clases;
using ValleTo.Views.Home;
using Xamarin.Essentials;
using MonkeyCache.FileStore;
using Geolocator = Plugin.Geolocator;
using ValleTo.Renders;

namespace ValleTo.Views.LoginAccount
{
    public partial class SecurityCode : ContentPage
    {
        private string Codigo;
        private bool RestorePassword;
        /// <summary>
        /// Set to false once a code has been emailed, and back to true after a code is sent by SMS
        /// or fetched from the server.
        /// </summary>
        private bool IsCodeForFirebase = true;
        /// <summary>
        /// Picks the resend path in NewCode_Tapped. It starts true and turns false after a failed
        /// SMS send, so later taps ask the server for the code instead.
        /// </summary>
        bool SendCodeForFirebase = true;
        /// <summary>
        /// Re-entry guards. Each handler sets its flag before its awaited work and clears it on
        /// every exit, including in its catch block, so a double tap while a call is pending does
        /// nothing.
        /// </summary>
        bool ContinueAction = false, CancelAction = false, NewCodeAction = false, SendMailAction = false, ValidateAction = false;
        /// <summary>
        /// CodeGenerated holds the code returned by GetVerifyCodePassword. The other fields keep
        /// the constructor arguments for the API calls.
        /// </summary>
        string Correo, Password, Celular, Name, CodeGenerated;

        /// <summary>
        /// When restorePassword is true, Continue checks the code with the Firebase SMS service.
        /// Otherwise it activates the account, and password is later sent to the login call.
        /// </summary>
        public SecurityCode(string correo,string celular, bool restorePassword = false, string password = null,string name = "")
        {
            Correo = correo;
            Password = password;
            Celular = celular;
            Name = name;
            RestorePassword = restorePassword;
            // Must run before the OnBackSpace subscriptions below, because InitializeComponent
            // creates the entryDigit controls from the XAML.
            InitializeComponent();
            entryDigit1.OnBackSpace += EntryDigit1_OnBackSpace;
            entryDigit2.OnBackSpace += EntryDigit2_OnBackSpace;
            entryDigit3.OnBackSpace += EntryDigit3_OnBackSpace;
            entryDigit4.OnBackSpace += EntryDigit4_OnBackSpace;
            entryDigit5.OnBackSpace += EntryDigit5_OnBackSpace;
            entryDigit6.OnBackSpace += EntryDigit6_OnBackSpace;
        }

        /// <summary>
        /// Backspace in box six moves focus to box five only when box six is already empty. It also
        /// re-attaches box five's TextChanged handler, which detached itself after its last digit,
        /// so the next digit typed there is trimmed and advances focus again.
        /// </summary>
        private void EntryDigit6_OnBackSpace(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(entryDigit6.Text))
            {
                entryDigit5.Focus();
                entryDigit5.TextChanged += entryDigit5_TextChanged;
            }
        }

        /// <summary>
        /// Same backward step as box six, from box five to box four, re-arming box four's
        /// TextChanged handler.
        /// </summary>
        private void EntryDigit5_OnBackSpace(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(entryDigit5.Text))
            {
                entryDigit4.Focus();
                entryDigit4.TextChanged += entryDigit4_TextChanged;
            }
        }

        /// <summary>
        /// Same backward step, from box four to box three, re-arming box three's TextChanged
        /// handler.
        /// </summary>
        private void EntryDigit4_OnBackSpace(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(entryDigit4.Text))
            {
                entryDigit3.Focus();
                entryDigit3.TextChanged += entryDigit3_TextChanged;


            }
        }

        /// <summary>
        /// Same backward step, from box three to box two, re-arming box two's TextChanged handler.
        /// </summary>
        private void EntryDigit3_OnBackSpace(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(entryDigit3.Text))
            {
                entryDigit2.Focus();
                entryDigit2.TextChanged += entryDigit2_TextChanged;
            }
        }

        /// <summary>
        /// Same backward step, from box two to box one, re-arming box one's TextChanged handler.
        /// </summary>
        private void EntryDigit2_OnBackSpace(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(entryDigit2.Text))
            {
                entryDigit1.Focus();
                entryDigit1.TextChanged += entryDigit1_TextChanged;
            }
        }

        /// <summary>
        /// Box one has no earlier box, so backspace there does nothing extra.
        /// </summary>
        private void EntryDigit1_OnBackSpace(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The TextChanged handler is attached on focus rather than permanently, so it reacts to
        /// typing only after the user enters the box.
        /// </summary>
        private void entryDigit1_Focused(object sender, FocusEventArgs e)
        {
            entryDigit1.TextChanged += entryDigit1_TextChanged;
        }

        /// <summary>
        /// When non-blank text arrives, the handler detaches itself first, because the assignment
        /// below raises TextChanged again. It then keeps only the last character and moves focus to
        /// box two. For example, typing 7 into a box that holds 3 gives "37", which is trimmed to
        /// "7".
        /// </summary>
        private void entryDigit1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                entryDigit1.TextChanged -= entryDigit1_TextChanged;
                entryDigit1.Text = e.NewTextValue.Last().ToString();
                entryDigit2.Focus();
            }
        }

        /// <summary>
        /// Attaches the forward-advance handler for box two when it gains focus.
        /// </summary>
        private void entryDigit2_Focused(object sender, FocusEventArgs e)
        {
            entryDigit2.TextChanged += entryDigit2_TextChanged;
        }

        /// <summary>
        /// Same trim-and-advance step as box one: keep the last character, then focus box three.
        /// </summary>
        private void entryDigit2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                entryDigit2.TextChanged -= entryDigit2_TextChanged;
                entryDigit2.Text = e.NewTextValue.Last().ToString();
                entryDigit3.Focus();
            }
        }

        /// <summary>
        /// Attaches the forward-advance handler for box three when it gains focus.
        /// </summary>
        private void entryDigit3_Focused(object sender, FocusEventArgs e)
        {
            entryDigit3.TextChanged += entryDigit3_TextChanged;
        }

        /// <summary>
        /// Same trim-and-advance step: keep the last character, then focus box four.
        /// </summary>
        private void entryDigit3_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                entryDigit3.TextChanged -= entryDigit3_TextChanged;
                entryDigit3.Text = e.NewTextValue.Last().ToString();
                entryDigit4.Focus();
            }
        }

        /// <summary>
        /// Attaches the forward-advance handler for box four when it gains focus.
        /// </summary>
        private void entryDigit4_Focused(object sender, FocusEventArgs e)
        {
            entryDigit4.TextChanged += entryDigit4_TextChanged;
        }

        /// <summary>
        /// Same trim-and-advance step: keep the last character, then focus box five.
        /// </summary>
        private void entryDigit4_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                entryDigit4.TextChanged -= entryDigit4_TextChanged;
                entryDigit4.Text = e.NewTextValue.Last().ToString();
                entryDigit5.Focus();
            }
        }

        /// <summary>
        /// Attaches the forward-advance handler for box five when it gains focus.
        /// </summary>
        private void entryDigit5_Focused(object sender, FocusEventArgs e)
        {
        
            entryDigit5.TextChanged += entryDigit5_TextChanged;
        }

        /// <summary>
        /// Same trim-and-advance step: keep the last character, then focus box six, whose own
        /// handler starts validation.
        /// </summary>
        private void entryDigit5_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                entryDigit5.TextChanged -= entryDigit5_TextChanged;
                entryDigit5.Text = e.NewTextValue.Last().ToString();
                entryDigit6.Focus();
            }
        }

        /// <summary>
        /// Goes back to the login screen. The new Login page is pushed first and this page is then
        /// removed, so Back from Login does not return here.
        /// </summary>
        private void Cancel_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!CancelAction)
                {
                    CancelAction = true;
                    Navigation.PushAsync(new Login());
                    Navigation.RemovePage(this);
                    CancelAction = false;
                }
            }
            catch (Exception ex)
            {
                CancelAction = false;
            }


        }

        private async void btnSendCode_Clicked(object sender, EventArgs e)
        {
            // Each handler creates its own loader instance. The catch block removes it only if it
            // is still on the popup stack.
            var loader = Methods.Methods.Loader();
            try
            {
                if (!ContinueAction)
                {
                    ContinueAction = true;
                    // Joins the six boxes in order. A null box adds nothing, so an incomplete
                    // entry gives a code shorter than six characters.
                    string codigoValidar = entryDigit1.Text +
                    entryDigit2.Text +
                    entryDigit3.Text +
                    entryDigit4.Text +
                    entryDigit5.Text +
                    entryDigit6.Text;


                    // Password restore checks the code with the Firebase SMS service. Account
                    // activation sends the code, phone and email to the server instead.
                    if (RestorePassword)
                    {
                        await DependencyService.Get<IServiceSMSFirebase>().VerifyCode(codigoValidar);
                    }
                    else
                    {
                        var transActivate = await ApiCalls.ActivateAccount(new CodigoVerificacion { codigoVerificacion = codigoValidar, celular = Celular, correo = Correo });
                        if (transActivate.IsSuccess())
                        {
                            // The outer IsSuccess reports that the request completed. The inner
                            // Result flag reports whether the server accepted the code, and Log
                            // carries its message when it did not.
                            if (transActivate.Result.Result)
                            {
                                // Login is async void and is not awaited, so it goes on with
                                // location lookup and sign-in after this handler returns.
                                Login();
                                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                            }
                            else
                            {
                                // An empty server message is replaced by a connection-check
                                // message, so the user always sees some text.
                                if (string.IsNullOrEmpty(transActivate.Result.Log))
                                {
                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);

                                }
                                else
                                {
                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUpAlert(transActivate.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                                }
                                ContinueAction = false;
                                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                            }

                        }
                        else
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al validar el código, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                            ContinueAction = false;
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                        }
                        
                    }
                    ContinueAction = false;

                }
            }
            catch (Exception ex)
            {
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
                ContinueAction = false;
            }
        }


        /// <summary>
        /// Signs in with the stored email and password, sending the Firebase device token, the
        /// position, the app version and a platform code: 1 for Android, 2 for any other platform.
        /// </summary>
        private async void Login()
        {
            var loader = Methods.Methods.Loader();
            try
            {
                // The location check comes before the loader is pushed, so this early return
                // leaves no loader to remove.
                if (!ValidateLocation())
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUpAlert("Debes activar la ubicación de tu dispostivo para el correcto funcionamiento de Velnobex®", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                    return;
                }
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader, true);

                string tokenFirebase = DependencyService.Get<IFirebaseServices>().GetToken();

                var request = new GeolocationRequest(GeolocationAccuracy.Medium);
                // Uses the cached last known position when there is one, and asks for a new fix
                // only when it is null.
                var location = await Geolocation.GetLastKnownLocationAsync();
                if (location == null)
                {
                    location = await Geolocation.GetLocationAsync();
                }

                var transLogin = await ApiCalls.Login(new Models.Login
                {
                    contraseña = Password,
                    correo = Correo,
                    socketID = DataApplication.SocketConnection,
                    tokenDispositivo = tokenFirebase,
                    latitud = location.Latitude.ToString(),
                    longitud = location.Longitude.ToString(),
                    version = AppInfo.VersionString,
                    OS = Device.RuntimePlatform == "Android" ? 1 : 2
                });

                if (transLogin.IsSuccess())
                {

                    // The success handling runs on the main thread because it changes navigation
                    // and popups.
                    Device.BeginInvokeOnMainThread(async () =>
                    {

                        if (transLogin.Result.IsSuccess())
                        {
                            var dataUser = transLogin.Result.Result;
                            // Links the device token with the signed-in user id.
                            DependencyService.Get<IFirebaseServices>().SetToken(DataApplication.TokenDeviceFB, dataUser.MiUsuario.id_usuario);
                            DataApplication.DataUser = dataUser;
                            // Keeps the email in the Barrel file cache for 30 days and the
                            // password in SecureStorage for later use.
                            Barrel.Current.Add("email", dataUser.MiUsuario.usuario.correo, TimeSpan.FromDays(30));
                            await SecureStorage.SetAsync("pass", dataUser.MiUsuario.usuario.contraseña);
                            var sesion = new DAO.SesionActive()
                            {
                                HasSesion = true,
                                id = (int)new Random().NextDouble()
                            };
                            // All stored sessions are deleted before the insert, so the session
                            // store ends up holding just this one active session.
                            DAO.SesionDAO.Instance.Collection.DeleteAll();
                            DAO.SesionDAO.Instance.Collection.Insert(sesion);
                            // The home page is pushed before this page is removed, so the back
                            // stack does not lead back to the code screen.
                            await Navigation.PushAsync(new HomeV4_2());
                            Navigation.RemovePage(this);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                        }
                        else
                        {
                            // If the server rejects the login, the user goes back to the login
                            // screen instead of seeing an alert.
                            await Navigation.PushAsync(new Login());
                            Navigation.RemovePage(this);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                        }
                    });
                }
                else
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al iniciar sesión, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                }
            }
            catch (Exception ex)
            {
            }
        }

        

        /// <summary>
        /// Returns true only when the Geolocator plugin reports location services as enabled. Any
        /// exception while checking counts as disabled.
        /// </summary>
        private bool ValidateLocation()
        {


            try
            {
                if (!Geolocator.CrossGeolocator.Current.IsGeolocationEnabled)
                    return false;

                return true;





            }
            catch (Exception ex)
            {
                return false;
            }

        }


        /// <summary>
        /// Emails a new six-digit code to Correo, addressed with Name. On success the entry boxes
        /// are cleared and the email notice is shown.
        /// </summary>
        private async void NewCodeMail_Tapped(object sender, EventArgs e)
        {
            var loader = Methods.Methods.Loader();
            try
            {
                if (!SendMailAction)
                {
                    SendMailAction = true;
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader, true);
                    Random random = new Random();
                    int CodeRounded;
                    // The code comes from a cryptographic generator. Four random bytes become an
                    // unsigned 32-bit value, and the remainder by 809999 (0 to 809998) is added to
                    // 100000, giving 100000 to 909998, which is always six digits. For example, a
                    // value of 1000000 leaves 190001, which gives 290001.
                    using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                    {
                        var bytes = new byte[4];
                        rng.GetBytes(bytes);
                        CodeRounded = 100000 + (int)(BitConverter.ToUInt32(bytes, 0) % 809999);
                    }
                    var transMail = await ApiCalls.SendCodeByMail(Correo, CodeRounded +"", Name);
                    if (transMail.IsSuccess())
                    {
                        if (transMail.Result.Result)
                        {
                            IsCodeForFirebase = false;
                            // Shows the notice that the code went to the email, then clears all
                            // six boxes for the new code.
                            stackMsjEmail.IsVisible = true;

                            entryDigit1.Text = null;
                            entryDigit2.Text = null;
                            entryDigit3.Text = null;
                            entryDigit4.Text = null;
                            entryDigit5.Text = null;
                            entryDigit6.Text = null;
                        }
                        else
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al enviar el correo electrónico, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                        }
                    }
                    else
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al enviar el correo electrónico, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                    }

                    // The loader is removed and the flag is cleared after both the success and the
                    // failure alerts.
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                    SendMailAction = false;
                }
            }
            catch (Exception ex)
            {
                SendMailAction = false;
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
            }
        }



        /// <summary>
        /// Requests a new code, by Firebase SMS or from the server depending on
        /// SendCodeForFirebase. On success it hides the email notice and clears the entries.
        /// </summary>
        private async void NewCode_Tapped(object sender, EventArgs e)
        {
            var loader = Methods.Methods.Loader();
            try
            {
                if (!NewCodeAction)
                {
                    NewCodeAction = true;
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader, true);

                    if (SendCodeForFirebase)
                    {
                        // The phone number gets the +52 country prefix before the SMS is sent.
                        var resulFirebase = await DependencyService.Get<IServiceSMSFirebase>().SendMsj("+52" + Celular);
                        if (resulFirebase)
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUpAlert("Código enviado correctamente", PopUpAlert.TypeAlert.SUCCESS, "Cerrar"), true);
                            // After a successful SMS send, the first five digit boxes are cleared.
                            entryDigit1.Text = null;
                            entryDigit2.Text = null;
                            entryDigit3.Text = null;
                            entryDigit4.Text = null;
                            entryDigit5.Text = null;
                            IsCodeForFirebase = true;
                            stackMsjEmail.IsVisible = false;
                            SendCodeForFirebase = true;
                        }
                        else
                        {
                            // A failed SMS send shows no alert here. It only switches later taps
                            // to the server request.
                            SendCodeForFirebase = false;
                        }
                    }
                    else
                    {
                        // The server path asks for a password verification code for Correo and
                        // keeps the returned value in CodeGenerated.
                        var transCodePassword = await ApiCalls.GetVerifyCodePassword(Correo);
                        if (transCodePassword.IsSuccess())
                        {
                            if (transCodePassword.Result.IsSuccess())
                            {
                                stackMsjEmail.IsVisible = false;
                                IsCodeForFirebase = true;

                                CodeGenerated = transCodePassword.Result.Result;
                                entryDigit1.Text = null;
                                entryDigit2.Text = null;
                                entryDigit3.Text = null;
                                entryDigit4.Text = null;
                                entryDigit5.Text = null;
                                entryDigit6.Text = null;
                            }
                            else
                            {
                                // Server status 1505 or 403 shows the server's own message. A 404
                                // on the outer response shows a generic account error. Any other
                                // failure shows no alert.
                                if (transCodePassword.Result.StatusCode == 1505 || transCodePassword.Result.StatusCode == 403)
                                {
                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUpAlert(transCodePassword.Result.Log,
                                    PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);


                                }
                                else if (transCodePassword.StatusCode == 404)
                                {
                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error con tu cuenta, contacta a Soporte técnico",
                                    PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                                }
                            }
                        }
                    }

                    // Reached after both paths finish, so the flag is cleared and the loader
                    // removed whatever the outcome.
                    NewCodeAction = false;
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
            }
            catch (Exception ex)
            {
                NewCodeAction = false;
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
            }
        }

        /// <summary>
        /// A right swipe acts like Cancel on iOS only. On other platforms the swipe is ignored.
        /// </summary>
        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            try
            {
                if (e.Direction == SwipeDirection.Right)
                {
                    if (Device.RuntimePlatform == "iOS")
                    {
                        Cancel_Tapped(null, null);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Typing in the last box schedules validation. The handler detaches itself, and after 300
        /// ms the timer keeps only the last character, re-attaches the handler and calls
        /// ValidateCode. The handler is re-attached after the assignment, so trimming does not
        /// start a second validation.
        /// </summary>
        private async void entryDigit6_TextChanged(object sender, TextChangedEventArgs e)
        {
            var loader = Methods.Methods.Loader();
            try
            {
                if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    // Together the two checks accept any non-empty text, including pasted text
                    // longer than one character.
                    if (entryDigit6.Text.Length >= 2 || entryDigit6.Text.Length == 1)
                    {

                        {
                            entryDigit6.TextChanged -= entryDigit6_TextChanged;

                        }

                        // The callback returns false, so the timer fires only once.
                        Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
                        {
                            {

                                entryDigit6.Text = e.NewTextValue.Last().ToString();
                                entryDigit6.TextChanged += entryDigit6_TextChanged;
                            }
                            ValidateCode();
                            return false;
                        });




                    }

                }
            }
            catch (Exception ex)
            {
                // On an exception the loader is removed, an error alert is shown and the
                // ValidateAction guard is cleared.
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al validar el código, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                ValidateAction = false;
            }
        }
    }
}
