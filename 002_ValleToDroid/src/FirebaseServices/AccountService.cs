/*
 * Drives Firebase phone-number verification by SMS, with this class acting as its own verification
 * callback object. SendMsj starts a request and returns a task that one of three callbacks
 * completes. A sent code yields true and stores the verification id. An automatic verification
 * yields the server's verdict on the received code. A failure shows an alert and yields false.
 * VerifyCode then signs in with the stored id and the code the user typed; only the task of the
 * latest SendMsj is tracked, in _phoneAuthTcs.
 */
using Firebase.Auth;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using static ValleTo.Clases.DataApplication;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Droid.FirebaseServices;
using ValleTo.Interfaces;
using ValleTo.Methods;
using ValleTo.Views.PopUps;
using Xamarin.Essentials;
using Firebase;
using Java.Util.Concurrent;
using Java.Lang;
using Android.Util;
using Android.Content;
using Android.OS;


[assembly: Xamarin.Forms.Dependency(typeof(AccountService))]
namespace ValleTo.Droid.FirebaseServices
{
    public class AccountService : PhoneAuthProvider.OnVerificationStateChangedCallbacks, IServiceSMSFirebase
    {
        /// <summary>
        /// Seconds Firebase waits for an automatic SMS retrieval; passed together with
        /// TimeUnit.Seconds in SendMsj.
        /// </summary>
        const int OTP_TIMEOUT = 30;

        /// <summary>
        /// Replaced on every SendMsj and completed with TrySetResult, so the first callback to
        /// answer decides the result and later callbacks for the same request have no effect.
        /// </summary>
        TaskCompletionSource<bool> _phoneAuthTcs;
        /// <summary>
        /// Set by OnCodeSent and read by VerifyCode to build the credential.
        /// </summary>
        string _verificationID;
        public AccountService()
        {
        }

        /// <summary>
        /// Runs when Firebase verifies the number without manual entry. It completes
        /// _phoneAuthTcs with the server result and logs rejections.
        /// </summary>
        public override async void OnVerificationCompleted(PhoneAuthCredential p0)
        {
            try
            {
                // The outer transaction says whether the call to the server worked; its Result is
                // the server's own answer, whose Result is true only when the server accepted the
                // code.
                Transaction<Transaction<bool>> transactionResult = await ApiCalls.SendCodeSMS(DataUser.MiUsuario.id_usuario, p0.SmsCode);
                if (!transactionResult.IsSuccess())
                {
                    var logError = Methods.Methods.GetInfoDevice(transactionResult.Log, nameof(AccountService), nameof(this.OnVerificationCompleted));
                    ApiCalls.SendLogError(logError);
                    _phoneAuthTcs?.TrySetResult(false);
                    return;
                }

                if (!transactionResult.Result.Result)
                {
                    var logError = Methods.Methods.GetInfoDevice(transactionResult.Result.Log, nameof(AccountService), nameof(this.OnVerificationCompleted));
                    ApiCalls.SendLogError(logError);
                    _phoneAuthTcs?.TrySetResult(false);
                    return;
                }
                _phoneAuthTcs?.TrySetResult(true);
            }
            catch (System.Exception ex)
            {
                _phoneAuthTcs?.TrySetResult(false);
            }
        }

        public override async void OnVerificationFailed(Firebase.FirebaseException p0)
        {
            // Known auth error codes map to user messages, and an unknown code gets the default
            // message; other exceptions show an alert only for the device-block message and show
            // nothing otherwise.
            if (p0 is Firebase.Auth.FirebaseAuthException e)
            {
                string message = "";

                switch (e.ErrorCode)
                {
                    case "ERROR_MISSING_PHONE_NUMBER":
                        message = "Por favor ingresa un número de teléfono";
                        break;
                    case "ERROR_INVALID_PHONE_NUMBER":
                        message = "El número de teléfono ingresado es inválido";
                        break;
                    case "ERROR_MISSING_VERIFICATION_CODE":
                        message = "No se pudo crear el código de validación, reintenta más tarde";
                        break;
                    case "ERROR_INVALID_VERIFICATION_CODE":
                        message = "El código ingresado no es valido o ha expirado, genera uno nuevo";
                        break;
                    case "ERROR_MISSING_VERIFICATION_ID":
                        message = "No existe un id de verificación, genera un código nuevo";
                        break;
                    case "ERROR_INVALID_VERIFICATION_ID":
                        message = "El id de verificación es incorrecto, genera un código nuevo";
                        break;
                    default:
                        message = "Ocurrió un error al enviar el código, reintenta más tarde";
                        break;
                }
                await PopupNavigation.Instance.PushAsync(new PopUpAlert(message, PopUpAlert.TypeAlert.ResultErrorSimple, "Cerrar"));
            }
            else if (p0.Message.Equals("We have blocked all requests from this device due to unusual activity. Try again later."))
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Has supero el número de intentos para tu celular, reintenta más tarde", PopUpAlert.TypeAlert.ResultErrorSimple, "Cerrar"));
            }
            // Reached on every failure path, after any alert has been pushed, so the pending
            // SendMsj task ends with false.
            _phoneAuthTcs?.TrySetResult(false);
        }

        public override void OnCodeSent(string p0, PhoneAuthProvider.ForceResendingToken p1)
        {
            base.OnCodeSent(p0, p1);
            _verificationID = p0;
            // A sent code completes SendMsj with true; the user still has to enter it through
            // VerifyCode.
            _phoneAuthTcs?.TrySetResult(true);
        }

        public Task<bool> SendMsj(string phoneNumber)
        {
            _phoneAuthTcs = new TaskCompletionSource<bool>();

            // Passing this routes the outcome of the request to the overridden callbacks above.
            PhoneAuthProvider.Instance.VerifyPhoneNumber(
            phoneNumber,
            OTP_TIMEOUT,
            TimeUnit.Seconds,
            Platform.CurrentActivity,
            this);

            return _phoneAuthTcs.Task;
        }

        public Task<bool> VerifyCode(string code)
        {
            // Without a stored id no sign-in is attempted and the returned task is already false.
            if (!string.IsNullOrWhiteSpace(_verificationID))
            {
                PhoneAuthCredential credential = PhoneAuthProvider.GetCredential(_verificationID, code);
                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                // The continuation completes tcs: a cancelled or faulted sign-in gives false, any
                // other outcome true.
                FirebaseAuth.Instance.SignInWithCredentialAsync(credential).ContinueWith(task => OnAuthCompleted(task, tcs));
                return tcs.Task;
            }
            else
            {
                return Task.FromResult(false);
            }
        }

        private void OnAuthCompleted(Task task, TaskCompletionSource<bool> tcs)
        {
            if (task.IsCanceled || task.IsFaulted)
            {
                tcs.SetResult(false);
            }
            else
            {
                // Clearing the id after success means a second VerifyCode without a new SendMsj
                // returns false at once.
                _verificationID = null;
                tcs.SetResult(true);
            }
        }
    }
}
