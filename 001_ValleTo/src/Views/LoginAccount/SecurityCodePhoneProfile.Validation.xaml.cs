/*
 * Lets the user confirm a phone number with a six-digit code and then saves that number to the
 * account held in DataApplication.DataUser. NewCode_Tapped requests a code, either by SMS through
 * the IServiceSMSFirebase dependency service or from the server through ApiCalls.GetCodeVerifyv3.
 * It records which route worked in isCodeForFirebase and SendCodeForFirebase. ValidateCode reads
 * those same flags to pick how the typed code is checked: locally through Firebase, or on the
 * server through ApiCalls.ValidateCode. Whichever check passes, ValidateCode sends
 * ApiCalls.UpdateAccount, copies the sent values back into DataUser and removes this page.
 * ValidateAction and NewCodeAction guard each method against re-entry while its awaits are
 * pending.
 */
using Newtonsoft.Json;
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Methods;
using ValleTo.Models;
using ValleTo.Models.CodigosValidacion;
using ValleTo.Renders;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ValleTo.Views.PopUps;
using ValleTo.Interfaces;
using System.Net;
using System.Linq;

namespace ValleTo.Views.LoginAccount
{
	public partial class SecurityCodePhoneProfile : ContentPage
	{
        /// <summary>
        /// Runs one of three routes chosen by the flags. With isCodeForFirebase and
        /// SendCodeForFirebase both true, it verifies through Firebase. With isCodeForFirebase true
        /// and SendCodeForFirebase false, it validates on the server. With isCodeForFirebase false,
        /// it validates on the server and uses a different close-down sequence. Each route stops at
        /// its first failure, shows an alert, removes the loader and clears ValidateAction before
        /// returning, so the user can try again.
        /// </summary>
        private async void ValidateCode()
        {
            // The loader is created before the try block so that the catch block can check whether
            // it is still on the popup stack and remove it.
            PopupPage loader = Methods.Methods.Loader();
            try
            {
                // Re-entry guard. A second call that arrives while a validation is awaiting does
                // nothing, so a double tap cannot send two account updates.
                if (ValidateAction == false)
                {
                    ValidateAction = true;
                    // Concatenating the six entries yields the code, for example
                    // "1","2","3","4","5","6" gives "123456". Empty entries add nothing, so
                    // missing digits produce a shorter string rather than an error.
                    String codeUser = entryDigit1.Text + entryDigit2.Text + entryDigit3.Text + entryDigit4.Text + entryDigit5.Text + entryDigit6.Text;
                    Models.UpdateCuentaRepartidor updateCuentaRepartidor;
                    Transaction<Transaction<bool>> transUpdateAccount;
                    Transaction<Transaction<CodigoValidado>> transValidateCode;
                    // isCodeForFirebase is set to true by either successful route in
                    // NewCode_Tapped. While it is still false, the final else branch runs the
                    // server check.
                    if (isCodeForFirebase)
                    {
                        // SendCodeForFirebase is true only after the Firebase SMS send succeeded
                        // in NewCode_Tapped. If that send failed, the flag was cleared, and the
                        // server check below is used instead.
                        if (SendCodeForFirebase)
                        {
                            // The code is checked by the platform SMS service first. The loader is
                            // pushed only after this returns, so it is not shown during the
                            // Firebase check itself.
                            bool validate = await DependencyService.Get<IServiceSMSFirebase>(DependencyFetchTarget.GlobalInstance).VerifyCode(codeUser);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader);
                            if (validate)
                            {
                                var userData = DataApplication.DataUser;
                                // The update request is rebuilt from the values already held for
                                // the user, with only celular replaced by the new number. The
                                // server therefore receives the current password, working days and
                                // meal and shift times unchanged.
                                updateCuentaRepartidor = new Models.UpdateCuentaRepartidor
                                {
                                    celular = Celular,
                                    codigoVinculacion = null,
                                    contraseña = userData.MiUsuario.usuario.contraseña,
                                    diasLaborales = userData.MiUsuario.diasLaborales,
                                    finComida = userData.MiUsuario.finComida,
                                    finJornada = userData.MiUsuario.finJornada,
                                    inicioComida = userData.MiUsuario.inicioComida,
                                    inicioJornada = userData.MiUsuario.inicioJornada
                                };
                                // The result is nested. The outer IsSuccess reports whether the
                                // call itself succeeded. The inner Result.Result is the server's
                                // yes or no on the update, and Result.Log carries its message.
                                transUpdateAccount = await ApiCalls.UpdateAccount(updateCuentaRepartidor);
                                if (transUpdateAccount.IsSuccess() == false)
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al validar el código, reintenta más tarde", PopUpAlert.TypeAlert.ERROR));
                                    ContinueAction = false;
                                    await PopupNavigation.Instance.RemovePageAsync(loader);
                                    ValidateAction = false;
                                    return;
                                }
                                // An empty Log is treated as a connectivity problem and gets a
                                // generic message. Otherwise the server's own text is shown to the
                                // user.
                                if (transUpdateAccount.Result.Result == false)
                                {
                                    if (String.IsNullOrEmpty(transUpdateAccount.Result.Log))
                                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR));
                                    else
                                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(transUpdateAccount.Result.Log, PopUpAlert.TypeAlert.ERROR));
                                    ContinueAction = false;
                                    await PopupNavigation.Instance.RemovePageAsync(loader);
                                    ValidateAction = false;
                                    return;
                                }
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Cuenta actualizada correctamente", PopUpAlert.TypeAlert.SUCCESS));
                                // DataUser is updated only after the server accepted the change,
                                // so a failed update leaves the cached profile as it was.
                                DataApplication.DataUser.MiUsuario.usuario.contraseña = updateCuentaRepartidor.contraseña;
                                DataApplication.DataUser.MiUsuario.diasLaborales = updateCuentaRepartidor.diasLaborales;
                                DataApplication.DataUser.MiUsuario.inicioComida = updateCuentaRepartidor.inicioComida;
                                DataApplication.DataUser.MiUsuario.inicioJornada = updateCuentaRepartidor.inicioJornada;
                                DataApplication.DataUser.MiUsuario.finComida = updateCuentaRepartidor.finComida;
                                DataApplication.DataUser.MiUsuario.usuario.celular = updateCuentaRepartidor.celular;
                                // Broadcasts the new number under the "updatePhone" message with
                                // the string as sender, for any page subscribed to it.
                                MessagingCenter.Send<string>(Celular, "updatePhone");
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                // Posting the removal onto the main thread keeps the
                                // navigation-stack change on the UI thread after the preceding
                                // awaits.
                                Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                                {
                                    Navigation.RemovePage(this);
                                });
                            }
                            else
                            {
                                // The loader is removed before the error alert is pushed, so the
                                // alert is not left beneath it. ValidateAction is still cleared at
                                // the end of the outer if.
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("El código ingresado es incorrecto", PopUpAlert.TypeAlert.ERROR));
                            }
                        }
                        else
                        {
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader);
                            // For server validation the email is the identifier and celular is
                            // sent as null. The typed code goes in codigoVerificacion.
                            transValidateCode = await ApiCalls.ValidateCode(new CodigoVerificacion
                            {
                                celular = null,
                                codigoVerificacion = codeUser,
                                correo = DataApplication.DataUser.MiUsuario.usuario.correo
                            });
                            // The three checks run in order: the call succeeded, the server
                            // reported success, and the code is marked valido. The first one that
                            // fails ends the method with its own alert.
                            if (transValidateCode.IsSuccess() == false)
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al validar el código, reintenta más tarde", PopUpAlert.TypeAlert.ERROR));
                                ContinueAction = false;
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                ValidateAction = false;
                                return;
                            }
                            if (transValidateCode.Result.IsSuccess() == false)
                            {
                                if (String.IsNullOrEmpty(transValidateCode.Result.Log))
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR));
                                else
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert(transValidateCode.Result.Log, PopUpAlert.TypeAlert.ERROR));
                                ContinueAction = false;
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                ValidateAction = false;
                                return;
                            }
                            // valido false means the server answered correctly but rejected the
                            // code. The user is told the code is wrong or expired.
                            if (transValidateCode.Result.Result.valido == false)
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("El código ingresado es incorrecto o ha expirado", PopUpAlert.TypeAlert.ERROR));
                                ContinueAction = false;
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                ValidateAction = false;
                                return;
                            }
                            var userData = DataApplication.DataUser;
                            updateCuentaRepartidor = new Models.UpdateCuentaRepartidor
                            {
                                celular = Celular,
                                codigoVinculacion = null,
                                contraseña = userData.MiUsuario.usuario.contraseña,
                                diasLaborales = userData.MiUsuario.diasLaborales,
                                finComida = userData.MiUsuario.finComida,
                                finJornada = userData.MiUsuario.finJornada,
                                inicioComida = userData.MiUsuario.inicioComida,
                                inicioJornada = userData.MiUsuario.inicioJornada
                            };
                            // This second call only happens after the code was accepted. If it
                            // fails, the number is not saved even though the code was valid.
                            transUpdateAccount = await ApiCalls.UpdateAccount(updateCuentaRepartidor);
                            if (transUpdateAccount.IsSuccess() == false)
                            { 
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al validar el código, reintenta más tarde", PopUpAlert.TypeAlert.ERROR));
                                ContinueAction = false;
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                ValidateAction = false;
                                return;
                            }
                            if (transUpdateAccount.Result.Result == false)
                            {
                                if (String.IsNullOrEmpty(transUpdateAccount.Result.Log))
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR));
                                else
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert(transUpdateAccount.Result.Log, PopUpAlert.TypeAlert.ERROR));
                                ContinueAction = false;
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                ValidateAction = false;
                                return;
                            }
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Cuenta actualizada correctamente", PopUpAlert.TypeAlert.SUCCESS));
                            DataApplication.DataUser.MiUsuario.usuario.contraseña = updateCuentaRepartidor.contraseña;
                            DataApplication.DataUser.MiUsuario.diasLaborales = updateCuentaRepartidor.diasLaborales;
                            DataApplication.DataUser.MiUsuario.inicioComida = updateCuentaRepartidor.inicioComida;
                            DataApplication.DataUser.MiUsuario.inicioJornada = updateCuentaRepartidor.inicioJornada;
                            DataApplication.DataUser.MiUsuario.finComida = updateCuentaRepartidor.finComida;
                            DataApplication.DataUser.MiUsuario.usuario.celular = updateCuentaRepartidor.celular;
                            // Here the loader is removed before the page is taken off the stack,
                            // and no "updatePhone" message is sent on this route.
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                            {
                                Navigation.RemovePage(this);
                            });
                        }
                    }
                    else
                    {
                        // This route runs while isCodeForFirebase is still false, that is, before
                        // NewCode_Tapped has succeeded on this page instance. The code is then
                        // checked against the server by email.
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader);
                        transValidateCode = await ApiCalls.ValidateCode(new CodigoVerificacion
                        {
                            celular = null,
                            codigoVerificacion = codeUser,
                            correo = DataApplication.DataUser.MiUsuario.usuario.correo
                        });
                        if (transValidateCode.IsSuccess() == false)
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al validar el código, reintenta más tarde", PopUpAlert.TypeAlert.ERROR));
                            ContinueAction = false;
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            ValidateAction = false;
                            return;
                        }
                        if (transValidateCode.Result.IsSuccess() == false)
                        {
                            if (String.IsNullOrEmpty(transValidateCode.Result.Log))
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR));
                            else
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert(transValidateCode.Result.Log, PopUpAlert.TypeAlert.ERROR));
                            ContinueAction = false;
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            ValidateAction = false;
                            return;
                        }
                        if (transValidateCode.Result.Result.valido == false)
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("El código ingresado es incorrecto o ha expirado", PopUpAlert.TypeAlert.ERROR));
                            ContinueAction = false;
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            ValidateAction = false;
                            return;
                        }
                        var userData = DataApplication.DataUser;
                        updateCuentaRepartidor = new Models.UpdateCuentaRepartidor
                        {
                            celular = Celular,
                            codigoVinculacion = null,
                            contraseña = userData.MiUsuario.usuario.contraseña,
                            diasLaborales = userData.MiUsuario.diasLaborales,
                            finComida = userData.MiUsuario.finComida,
                            finJornada = userData.MiUsuario.finJornada,
                            inicioComida = userData.MiUsuario.inicioComida,
                            inicioJornada = userData.MiUsuario.inicioJornada
                        };
                        transUpdateAccount = await ApiCalls.UpdateAccount(updateCuentaRepartidor);
                        if (transUpdateAccount.IsSuccess() == false)
                        { 
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al validar el código, reintenta más tarde", PopUpAlert.TypeAlert.ERROR));
                            ContinueAction = false;
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            ValidateAction = false;
                            return;
                        }
                        if (transUpdateAccount.Result.Result == false)
                        {
                            if (String.IsNullOrEmpty(transUpdateAccount.Result.Log))
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR));
                            else
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert(transUpdateAccount.Result.Log, PopUpAlert.TypeAlert.ERROR));
                            ContinueAction = false;
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            ValidateAction = false;
                            return;
                        }
                        // The cached profile is written back before the page is removed and before
                        // the success alert, which follows the removal here.
                        DataApplication.DataUser.MiUsuario.usuario.contraseña = updateCuentaRepartidor.contraseña;
                        DataApplication.DataUser.MiUsuario.diasLaborales = updateCuentaRepartidor.diasLaborales;
                        DataApplication.DataUser.MiUsuario.inicioComida = updateCuentaRepartidor.inicioComida;
                        DataApplication.DataUser.MiUsuario.inicioJornada = updateCuentaRepartidor.inicioJornada;
                        DataApplication.DataUser.MiUsuario.finComida = updateCuentaRepartidor.finComida;
                        DataApplication.DataUser.MiUsuario.usuario.celular = updateCuentaRepartidor.celular;
                        MessagingCenter.Send<string>(Celular, "updatePhone");
                        // The page is removed before the success alert is pushed. The alert is a
                        // popup, so it stays visible after the page leaves the stack.
                        Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                        {
                            Navigation.RemovePage(this);
                        });
                        // The loader is not removed explicitly on this route. It stays on the
                        // popup stack with the alert until the timer below clears them.
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Cuenta actualizada correctamente", PopUpAlert.TypeAlert.SUCCESS));
                        // After three seconds the callback clears every popup, the loader and the
                        // success alert together. Returning false makes the timer fire only once.
                        Xamarin.Forms.Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                        {
                            Rg.Plugins.Popup.Services.PopupNavigation.PopAllAsync();
                            return false;
                        });
                    }
                    // Reached after every route that did not return early, including a wrong
                    // Firebase code, so the guard is released for the next attempt.
                    ValidateAction = false;
                }
            }
            catch (Exception)
            {
                // Clearing the guard first lets the user retry even if removing the loader or
                // showing the alert below throws again.
                ValidateAction = false;
                // The loader may never have been pushed, or may already have been removed,
                // depending on where the exception occurred. It is therefore removed only if it is
                // still on the stack.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al validar el código, reintenta más tarde", PopUpAlert.TypeAlert.ERROR));
            }
        }
        /// <summary>
        /// Requests a new code when tapped. The route that succeeds sets the flags that
        /// ValidateCode reads. A failed Firebase send turns SendCodeForFirebase off, so the
        /// following tap and the following validation use the server route instead.
        /// </summary>
        private async void NewCode_Tapped(object sender, EventArgs e)
        {
            PopupPage loader = Methods.Methods.Loader();
            try
            {
                // Same re-entry guard pattern as ValidateAction. Repeated taps while a request is
                // pending are ignored.
                if (NewCodeAction == false)
                {
                    NewCodeAction = true;
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader);
                    if (SendCodeForFirebase)
                    {
                        // The stored number is prefixed with "+52" before being passed to the SMS
                        // service. Celular itself is left without the prefix.
                        bool isSendCode = await DependencyService.Get<IServiceSMSFirebase>(DependencyFetchTarget.GlobalInstance).SendMsj("+52" + Celular);
                        if (isSendCode)
                        {
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Código enviado correctamente", PopUpAlert.TypeAlert.SUCCESS));
                            // Clearing all six entries makes sure the next validation starts from
                            // an empty code rather than a stale one.
                            entryDigit1.Text = null;
                            entryDigit2.Text = null;
                            entryDigit3.Text = null;
                            entryDigit4.Text = null;
                            entryDigit5.Text = null;
                            entryDigit6.Text = null;

                            NewCodeAction = false;
                            stackMsjEmail.IsVisible = false;
                            // Both flags set to true send the next ValidateCode call down the
                            // Firebase verification route.
                            isCodeForFirebase = true;
                            SendCodeForFirebase = true;
                        }
                        else
                        {
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            // On a failed send the loader is removed but no alert is shown. The
                            // next tap goes to the server branch below.
                            SendCodeForFirebase = false;
                        }
                    }
                    else
                    {
                        // The server is asked for a code using the account email and the number.
                        // The outer and inner results are checked separately, as with the other
                        // ApiCalls results.
                        Transaction<Transaction<String>> retGetCode = await ApiCalls.GetCodeVerifyv3(DataApplication.DataUser.MiUsuario.usuario.correo,Celular);
                        if (retGetCode.IsSuccess())
                        {
                            // On inner success, isCodeForFirebase becomes true while
                            // SendCodeForFirebase stays false, so ValidateCode takes its
                            // server-validation route. Of the inner failures, only status 1505 and
                            // HTTP 403 show the server's Log; other failures close the loader
                            // silently.
                            if (retGetCode.Result.IsSuccess())
                            {
                                stackMsjEmail.IsVisible = false;
                                isCodeForFirebase = true;
                                // Keeps the string the server returned in CodeGenerated.
                                // ValidateCode does not read it and checks the typed code with the
                                // server instead.
                                CodeGenerated = retGetCode.Result.Result;
                            }
                            else if (retGetCode.Result.StatusCode == 1505 || retGetCode.Result.StatusCode == (int)HttpStatusCode.Forbidden)
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert(retGetCode.Result.Log, PopUpAlert.TypeAlert.ERROR));
                            }
                        }
                        // Runs for success and for every failure in this branch, so the loader is
                        // removed whether or not an alert was pushed.
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                    }
                    // Releases the guard on every path that did not throw, including the failed
                    // Firebase send, which does not clear it itself.
                    NewCodeAction = false;
                }
            }
            catch (Exception ex)
            {
                // Errors here are not reported to the user. The guard is reset and the loader
                // removed only if it is still on the popup stack, so the tap can simply be
                // repeated.
                NewCodeAction = false;
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
        }
    }
}
