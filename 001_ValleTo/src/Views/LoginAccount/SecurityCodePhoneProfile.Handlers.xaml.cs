/*
 * Handles the taps on a page that records a new phone number (Celular) on the account after the
 * user types a six-digit code sent by mail. Requesting a code generates a random six-digit value
 * and emails it through ApiCalls. Only if the mail goes out is the value stored in Code and the
 * digit entries cleared. Confirming compares the typed digits with Code, asks the server to
 * validate it, then sends an account update and, on success, copies the sent values into
 * DataApplication.DataUser and closes the page. The flags ContinueAction, SendMailAction and
 * CancelAction make repeat taps do nothing while their handler runs, and cancelling or an iOS
 * right swipe simply removes the page.
 */
using System;
using System.Linq;


using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using ValleTo.Models;
using ValleTo.Methods;
using ValleTo.Controllers;
using Newtonsoft.Json;
using System.Net.Http;
using SkiaSharp;
using System.IO;
using Microsoft.AspNetCore.SignalR.Client;
using Rg.Plugins.Popup.Contracts;
using ValleTo.Clases;

namespace ValleTo.Views.LoginAccount
{
    public partial class SecurityCodePhoneProfile : ContentPage
    {
        /// <summary>
        /// Runs local comparison, server validation, account update, then cache update in that
        /// order; each failure shows an alert, clears ContinueAction and removes the loader before
        /// returning, so the button can be pressed again.
        /// </summary>
        private async void btnSendCode_Clicked(System.Object sender, System.EventArgs e)
        {
            // Created before the try so the catch block can check whether it was pushed and remove
            // it.
            PopupPage Loader = Methods.Methods.Loader();
            try
            {
                // Ignores taps while a previous confirmation is still running.
                if (!ContinueAction)
                {
                    ContinueAction = true;

                    //Loader
                    await PopupNavigation.Instance.PushAsync(Loader);
                    
                    // Null entry texts concatenate as empty strings, so typing only 1, 2 and 3
                    // yields "123", which cannot equal a six-digit Code such as the one
                    // NewCodeMail_Tapped produces.
                    if ((entryDigit1.Text + entryDigit2.Text + entryDigit3.Text + entryDigit4.Text + entryDigit5.Text + entryDigit6.Text).Equals(this.Code))
                    {

                        // The same Code is checked again on the server together with the user's
                        // mail; celular is sent as null.
                        Transaction<Transaction<Models.CodigosValidacion.CodigoValidado>> transValidateCode = await ApiCalls.ValidateCode(new Models.CodigosValidacion.CodigoVerificacion { correo = DataApplication.DataUser.MiUsuario.usuario.correo, codigoVerificacion = Code, celular = null });

                        // The outer transaction reports whether the call itself worked, while the
                        // inner Result carries the server's answer and its Log message.
                        if (!transValidateCode.IsSuccess())
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert("Ocurrió un error al validar el código, reintenta más tarde", PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            ContinueAction = false;
                            //Remove loader
                            await PopupNavigation.Instance.RemovePageAsync(Loader);
                            return;
                        }

                        if (!transValidateCode.Result.IsSuccess())
                        {
                            // Without a server Log message a generic connectivity message is shown
                            // instead.
                            if (string.IsNullOrEmpty(transValidateCode.Result.Log))
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert(transValidateCode.Result.Log, PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            }
                            ContinueAction = false;
                            //Remove loader
                            await PopupNavigation.Instance.RemovePageAsync(Loader);
                            return;
                        }

                        // The server can answer successfully yet still report the code as not
                        // valid.
                        if (!transValidateCode.Result.Result.valido)
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert("El código ingresado es incorrecto o ha expirado", PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            ContinueAction = false;
                            //Remove loader
                            await PopupNavigation.Instance.RemovePageAsync(Loader);
                            return;
                        }

                        var MyDataUser = DataApplication.DataUser;

                        // Password and schedule fields are copied from the cached user, so the new
                        // celular is the only value taken from this page; codigoVinculacion goes
                        // as null.
                        UpdateCuentaRepartidor updateCuentaRepartidor = new UpdateCuentaRepartidor
                        {
                            celular = Celular,
                            codigoVinculacion = null,
                            contraseña = MyDataUser.MiUsuario.usuario.contraseña,
                            diasLaborales = MyDataUser.MiUsuario.diasLaborales,
                            finComida = MyDataUser.MiUsuario.finComida,
                            finJornada = MyDataUser.MiUsuario.finJornada,
                            inicioComida = MyDataUser.MiUsuario.inicioComida,
                            inicioJornada = MyDataUser.MiUsuario.inicioJornada
                        };

                        Transaction<Transaction<bool>> transUpdateAccount = await ApiCalls.UpdateAccount(updateCuentaRepartidor);

                        if (!transUpdateAccount.IsSuccess())
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert("Ocurrió un error al validar el código, reintenta más tarde", PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            ContinueAction = false;
                            //Remove loader
                            await PopupNavigation.Instance.RemovePageAsync(Loader);
                            return;
                        }

                        // The inner Result is a bool, and false means the server refused the
                        // update.
                        if (!transUpdateAccount.Result.Result)
                        {
                            if (string.IsNullOrEmpty(transUpdateAccount.Result.Log))
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert(transUpdateAccount.Result.Log, PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            }
                            ContinueAction = false;
                            //Remove loader
                            await PopupNavigation.Instance.RemovePageAsync(Loader);
                            return;
                        }

                        //Muestro alerta de exito correcto
                        await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert("Cuenta actualizada correctamente", PopUps.PopUpAlert.TypeAlert.SUCCESS, "Cerrar"));

                        // Mirrors the sent values into the cached user so the rest of the app sees
                        // the new phone number; done only after the server confirmed the update.
                        DataApplication.DataUser.MiUsuario.usuario.contraseña = updateCuentaRepartidor.contraseña;
                        DataApplication.DataUser.MiUsuario.diasLaborales = updateCuentaRepartidor.diasLaborales;
                        DataApplication.DataUser.MiUsuario.inicioComida = updateCuentaRepartidor.inicioComida;
                        DataApplication.DataUser.MiUsuario.inicioJornada = updateCuentaRepartidor.inicioJornada;
                        DataApplication.DataUser.MiUsuario.finComida = updateCuentaRepartidor.finComida;
                        DataApplication.DataUser.MiUsuario.usuario.celular = updateCuentaRepartidor.celular;

                        await PopupNavigation.Instance.RemovePageAsync(Loader);

                        // ContinueAction stays set on this path because the page is leaving the
                        // navigation stack.
                        Navigation.RemovePage(this);
                    }
                    else
                    {
                        // On a local mismatch no server call is made.
                        await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert("El código ingresado es incorrecto o ha expirado", PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        ContinueAction = false;
                        //Remove loader
                        await PopupNavigation.Instance.RemovePageAsync(Loader);
                    }
                }
            }
            catch (Exception)
            {
                // Clears the flag on any exception; the loader is removed only if it is still on
                // the popup stack, since the exception may come before it was pushed or after it
                // was removed.
                ContinueAction = false;
                if (PopupNavigation.Instance.PopupStack.Contains(Loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(Loader);
                }
            }
        }

        
        //Eventos de cancelar
        private void Cancel_Tapped(object sender, EventArgs e)
        {
            try {
                // CancelAction is reset right after RemovePage, which this handler calls without
                // awaiting.
                if (!CancelAction)
                {
                    CancelAction = true;
                    Navigation.RemovePage(this);
                    CancelAction = false;
                }
            } catch (Exception) { CancelAction = false; }
        }


        //Evento detectar el acto del swipe 
        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            try { 
                // Only a right swipe on iOS acts as a back gesture; other directions and platforms
                // do nothing.
                if (e.Direction == SwipeDirection.Right && Device.RuntimePlatform == Device.iOS)
                {
                    // Cancel_Tapped does not read its arguments, so nulls are enough.
                    Cancel_Tapped(null, null);
                }
            } catch (Exception) { }
        }

        

        /// <summary>
        /// Emails a fresh code to the user's stored address; a failed send leaves Code as it was.
        /// </summary>
        private async void NewCodeMail_Tapped(object sender, EventArgs e)
        {
            PopupPage Loader = Methods.Methods.Loader();
            try
            {
                // Prevents a second tap from sending another mail while one is in flight.
                if (!SendMailAction)
                {
                    SendMailAction = true;
                    await PopupNavigation.Instance.PushAsync(Loader);

                    int AuxCode;
                    using (var rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                    {
                        byte[] bytes = new byte[4];
                        rng.GetBytes(bytes);
                        // ToUInt32 gives 0 to 4294967295 and the remainder modulo 809999 is 0 to
                        // 809998, so AuxCode lies in 100000 to 909998 and always has six digits;
                        // for example 1000000 % 809999 = 190001, giving 290001.
                        AuxCode = 100000 + (int)(BitConverter.ToUInt32(bytes, 0) % 809999);
                    }

                    var transSendMail = await ApiCalls.SendCodeByMail(DataApplication.DataUser.MiUsuario.usuario.correo, AuxCode.ToString(), DataApplication.DataUser.MiUsuario.usuario.nombre);

                    if (transSendMail.IsSuccess())
                    {
                        if (transSendMail.Result.Result)
                        {
                            // Code changes only after the server reports the mail was sent, so the
                            // user never has to match a code they did not receive.
                            Code = AuxCode.ToString();
                            isCodeForFirebase = false;
                            // Shows the notice about the mailed code and empties the six entries
                            // so the new code is typed from scratch.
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
                            // The server's Log is shown when present, otherwise a generic
                            // connectivity message.
                            if (!string.IsNullOrEmpty(transSendMail.Result.Log))
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert(transSendMail.Result.Log, PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            }

                        }
                    }
                    else
                    {
                        // Reached when the call itself failed rather than the server refusing it.
                        await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert("Ocurrió un error al enviar el correo electrónico, reintenta más tarde", PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"));

                    }

                    // Runs after success and after every handled failure, before the flag is
                    // released.
                    await PopupNavigation.Instance.RemovePageAsync(Loader);

                    SendMailAction = false;
                }
            }
            catch (Exception)
            {
                // Releases the flag so another code can be requested.
                SendMailAction = false;
            }
            


        }
        
    }
}
