/*
 * Checks a six-digit security code the user typed. Depending on the page's flags, it either
 * continues a password recovery or activates an account and logs the user in. ValidateCode joins
 * the six entry boxes into one code and then uses one of three checks: the platform SMS service
 * resolved through DependencyService, the server's ValidateCode call with the phone number, or the
 * same call without it. A passing recovery check pushes RecoverPassword; a passing activation
 * check calls ActivateAccountV2 and then Login. The ValidateAction flag is shared by all exit
 * paths and stops runs from overlapping, and a loader popup stays up while the work runs.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Models.CodigosValidacion;
using ValleTo.Interfaces;
using ValleTo.Methods;
using ValleTo.Views.Menu;
using ValleTo.Views.PopUps;

namespace ValleTo.Views.LoginAccount
{
    public partial class SecurityCode : ContentPage
    {
        /// <summary>
        /// Declared async void, so no caller can await it or observe its failures. The catch block
        /// at the end is the only place exceptions are handled, and it is also what frees the guard
        /// flag after an unexpected error.
        /// </summary>
        private async void ValidateCode()
        {
            // Created before the try so the catch block can still refer to it and check whether it
            // is on the popup stack.
            var loader = Methods.Methods.Loader();

            try
            {
                // Guard against overlapping runs: while one validation is in progress, for example
                // after a double tap, another call does nothing at all, showing no loader and no
                // alert.
                if (!ValidateAction)
                {
                    // Set before the first await, so a call that arrives while this one is
                    // suspended finds the flag already taken. Every early return below clears it
                    // first, and the normal end and the catch block clear it too. A path that
                    // skipped this would leave the page unable to validate again.
                    ValidateAction = true;
                    await PopupNavigation.Instance.PushAsync(loader);
                    // Joins the six boxes in order. For example, boxes holding 4, 0, 7, 1, 9 and 2
                    // give "407192". In C# a null or empty Text adds nothing to the string, so a
                    // blank box yields a five-character code instead of an exception.
                    string CodeUser = entryDigit1.Text + entryDigit2.Text + entryDigit3.Text + entryDigit4.Text + entryDigit5.Text + entryDigit6.Text;

                    // The outer transaction says whether the call itself worked. Its Result is the
                    // server's own transaction, which carries IsSuccess, a Log message and the
                    // CodigoValidado payload with valido and correo.
                    Transaction<Transaction<CodigoValidado>> CodeValidation;

                    // Password recovery: a code that passes leads to RecoverPassword with the code
                    // and an email. No account is activated here, and Login is not called.
                    if (RestorePassword)
                    {
                        // The two flags choose the checker. When both are true, the device SMS
                        // service is used. IsCodeForFirebase true with SendCodeForFirebase false,
                        // or IsCodeForFirebase false, sends the code to the server's ValidateCode
                        // instead.
                        if (IsCodeForFirebase)
                        {
                            if (SendCodeForFirebase)
                            {
                                // VerifyCode returns only a bool, so a failed check has no server
                                // message and shows fixed text. If no IServiceSMSFirebase
                                // implementation is registered, Get returns null and the resulting
                                // exception ends in the catch block.
                                if (await DependencyService.Get<IServiceSMSFirebase>().VerifyCode(CodeUser))
                                {
                                    // This path has no server reply, so RecoverPassword receives
                                    // the page's own Correo. The loader is removed only after the
                                    // new page has been pushed.
                                    await Navigation.PushAsync(new RecoverPassword(CodeUser, Correo));
                                    await PopupNavigation.Instance.RemovePageAsync(loader);
                                }
                                else
                                {
                                    // This failure neither returns nor clears ContinueAction; it
                                    // falls through to the ValidateAction reset at the end of the
                                    // try.
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("El código ingresado es incorrecto", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                    await PopupNavigation.Instance.RemovePageAsync(loader);
                                }
                            }
                            else
                            {
                                // The request carries the typed code, the phone and the email. The
                                // non-SMS recovery branch below sends the same request.
                                CodigoVerificacion codigoVerficacion = new CodigoVerificacion
                                {
                                    codigoVerificacion = CodeUser,
                                    celular = Celular,
                                    correo = Correo
                                };
                                CodeValidation = await ApiCalls.ValidateCode(codigoVerficacion);

                                // First of three checks, in order: the outer transaction failed,
                                // so there is no server answer and a generic retry message is
                                // shown.
                                if (!CodeValidation.IsSuccess())
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al validar el código, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                    // ContinueAction is cleared on this and every other
                                    // early-return failure, but not on the fall-through failures,
                                    // such as a wrong SMS code or the nested checks in the
                                    // activation branch.
                                    ContinueAction = false;
                                    await PopupNavigation.Instance.RemovePageAsync(loader);
                                    ValidateAction = false;
                                    return;
                                }
                                // Second check: the server answered but marked its own transaction
                                // as failed, so its Log text is shown.
                                if (!CodeValidation.Result.IsSuccess())
                                {
                                    // A null or empty Log is treated as a connectivity problem and
                                    // replaced with a fixed message.
                                    if (string.IsNullOrEmpty(CodeValidation.Result.Log))
                                    {
                                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                    }
                                    else
                                    {
                                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(CodeValidation.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                    }
                                    ContinueAction = false;
                                    await PopupNavigation.Instance.RemovePageAsync(loader);
                                    ValidateAction = false;
                                    return;
                                }

                                // Third check: the exchange succeeded but valido is false, so the
                                // code was rejected. The message covers both a wrong code and an
                                // expired one.
                                if (!CodeValidation.Result.Result.valido)
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("El código ingresado es incorrecto o ha expirado", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                    ContinueAction = false;
                                    await PopupNavigation.Instance.RemovePageAsync(loader);
                                    ValidateAction = false;
                                    return;
                                }

                                // The email comes from the server's reply (Result.Result.correo),
                                // not from Correo. RecoverPassword therefore gets the address the
                                // server returned with the validated code.
                                await Navigation.PushAsync(new RecoverPassword(codigoVerficacion.codigoVerificacion, CodeValidation.Result.Result.correo));
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                            }
                        }
                        else
                        {
                            // Same three ordered checks and messages as the recovery server path
                            // above, used when the code is not handled by the SMS service at all.
                            CodigoVerificacion codigoVerficacion = new CodigoVerificacion
                            {
                                codigoVerificacion = CodeUser,
                                celular = Celular,
                                correo = Correo
                            };
                            CodeValidation = await ApiCalls.ValidateCode(codigoVerficacion);

                            if (!CodeValidation.IsSuccess())
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al validar el código, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                ContinueAction = false;
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                ValidateAction = false;
                                return;
                            }

                            if (!CodeValidation.Result.IsSuccess())
                            {
                                if (string.IsNullOrEmpty(CodeValidation.Result.Log))
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                }
                                else
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert(CodeValidation.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                }
                                ContinueAction = false;
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                ValidateAction = false;
                                return;
                            }

                            if (!CodeValidation.Result.Result.valido)
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("El código ingresado es incorrecto o ha expirado", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                ContinueAction = false;
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                ValidateAction = false;
                                return;
                            }

                            await Navigation.PushAsync(new RecoverPassword(codigoVerficacion.codigoVerificacion, CodeValidation.Result.Result.correo));
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                        }
                    }
                    else
                    {
                        // Activation: after a code passes, ActivateAccountV2 is called, and Login
                        // runs only when activation reports true.
                        Transaction<Transaction<bool>> transActivate;
                        // Same flag combination as in recovery picks the checker. The final server
                        // fallback in this branch sends a null phone number.
                        if (IsCodeForFirebase)
                        {

                            if (SendCodeForFirebase)
                            {
                                if (await DependencyService.Get<IServiceSMSFirebase>().VerifyCode(CodeUser))
                                {
                                    // On a correct SMS code the loader is removed before
                                    // activation starts. The activation failures below therefore
                                    // return without touching the loader, and no loader is visible
                                    // while ActivateAccountV2 runs.
                                    await PopupNavigation.Instance.RemovePageAsync(loader);
                                    // Phone and email are sent with a null code. The code itself
                                    // is not passed to activation; only the check just made gates
                                    // this call.
                                    transActivate = await ApiCalls.ActivateAccountV2(new CodigoVerificacion
                                    {
                                        codigoVerificacion = null,
                                        celular = Celular,
                                        correo = Correo
                                    });

                                    // The outer transaction failed, so the activation call itself
                                    // produced no usable answer.
                                    if (!transActivate.IsSuccess())
                                    {
                                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al activar la cuenta, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                        ContinueAction = false;
                                        ValidateAction = false;
                                        return;
                                    }

                                    // Success here is judged by the inner bool result, not by
                                    // calling IsSuccess on the inner transaction. False shows the
                                    // server's Log, or the connectivity text when Log is empty.
                                    if (!transActivate.Result.Result)
                                    {
                                        if (string.IsNullOrEmpty(transActivate.Result.Log))
                                        {
                                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                        }
                                        else
                                        {
                                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(transActivate.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                        }
                                        ContinueAction = false;
                                        ValidateAction = false;
                                        return;
                                    }

                                    // Reached only after a verified code and a true activation
                                    // result.
                                    Login();
                                    // The loader was already removed before activation, so removal
                                    // is attempted only if it is still found in PopupStack.
                                    if (PopupNavigation.Instance.PopupStack.Contains(loader))
                                    {
                                        await PopupNavigation.Instance.RemovePageAsync(loader);
                                    }
                                }
                                else
                                {
                                    // Wrong SMS code: the loader is removed first and the alert
                                    // shown second, the reverse of the order used in the recovery
                                    // SMS branch.
                                    await PopupNavigation.Instance.RemovePageAsync(loader);
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("El código ingresado es incorrecto", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                }

                            }
                            else
                            {
                                // This server check for activation includes the phone number,
                                // unlike the fallback further down.
                                CodeValidation = await ApiCalls.ValidateCode(new CodigoVerificacion
                                {
                                    celular = Celular,
                                    codigoVerificacion = CodeUser,
                                    correo = Correo
                                });

                                // Nested checks instead of early returns: outer call success, then
                                // a non-null payload, then valido. Each else removes the loader
                                // and shows its own alert, and all of them fall through to the
                                // final ValidateAction reset.
                                if (CodeValidation.IsSuccess())
                                {
                                    // In this branch a null payload, rather than the inner
                                    // IsSuccess used in recovery, decides that the server's Log
                                    // (or the connectivity text) is shown.
                                    if (CodeValidation.Result.Result != null)
                                    {
                                        if (CodeValidation.Result.Result.valido)
                                        {
                                            // Same activation request as the SMS path: phone and
                                            // email, with the code left null.
                                            transActivate = await ApiCalls.ActivateAccountV2(new CodigoVerificacion
                                            {
                                                codigoVerificacion = null,
                                                celular = Celular,
                                                correo = Correo
                                            });

                                            // Unlike the SMS path, the loader is still showing
                                            // here, so each activation failure removes it before
                                            // returning.
                                            if (!transActivate.IsSuccess())
                                            {
                                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al activar la cuenta, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                                ContinueAction = false;
                                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                                ValidateAction = false;
                                                return;
                                            }

                                            if (!transActivate.Result.Result)
                                            {
                                                if (string.IsNullOrEmpty(transActivate.Result.Log))
                                                {
                                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                                }
                                                else
                                                {
                                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert(transActivate.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                                }
                                                ContinueAction = false;
                                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                                ValidateAction = false;
                                                return;
                                            }

                                            // Login runs first and the loader is removed after it,
                                            // with no PopupStack check, because the loader has not
                                            // been removed earlier on this path.
                                            Login();
                                            await PopupNavigation.Instance.RemovePageAsync(loader);
                                        }
                                        else
                                        {
                                            await PopupNavigation.Instance.RemovePageAsync(loader);
                                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("El código ingresado es incorrecto o ha expirado", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                        }
                                    }
                                    else
                                    {
                                        // Null payload: the loader is removed before the alert is
                                        // shown, and ContinueAction is left unchanged.
                                        await PopupNavigation.Instance.RemovePageAsync(loader);
                                        if (string.IsNullOrEmpty(CodeValidation.Result.Log))
                                        {
                                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                        }
                                        else
                                        {
                                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(CodeValidation.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                        }
                                    }
                                }
                                else
                                {
                                    // The outer call failed, and the generic retry text is shown.
                                    // There is no early return; control reaches the final reset.
                                    await PopupNavigation.Instance.RemovePageAsync(loader);
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al validar el código, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                }

                            }

                        }
                        else
                        {
                            // Fallback for codes not handled by the SMS service: celular is sent
                            // as null, so only the code and email reach ValidateCode, while the
                            // activation request below still includes Celular.
                            CodeValidation = await ApiCalls.ValidateCode(new CodigoVerificacion
                            {
                                celular = null,
                                codigoVerificacion = CodeUser,
                                correo = Correo
                            });

                            if (CodeValidation.IsSuccess())
                            {
                                if (CodeValidation.Result.Result != null)
                                {
                                    if (CodeValidation.Result.Result.valido)
                                    {
                                        // Runs only after valido is true. It follows the same
                                        // two-step activation check as the other activation
                                        // branches.
                                        transActivate = await ApiCalls.ActivateAccountV2(new CodigoVerificacion
                                        {
                                            codigoVerificacion = null,
                                            celular = Celular,
                                            correo = Correo
                                        });

                                        if (!transActivate.IsSuccess())
                                        {
                                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al activar la cuenta, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                            ContinueAction = false;
                                            await PopupNavigation.Instance.RemovePageAsync(loader);
                                            ValidateAction = false;
                                            return;
                                        }

                                        if (!transActivate.Result.Result)
                                        {
                                            if (string.IsNullOrEmpty(transActivate.Result.Log))
                                            {
                                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                            }
                                            else
                                            {
                                                await PopupNavigation.Instance.PushAsync(new PopUpAlert(transActivate.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                            }
                                            ContinueAction = false;
                                            await PopupNavigation.Instance.RemovePageAsync(loader);
                                            ValidateAction = false;
                                            return;
                                        }

                                        // Login followed by loader removal, in the same order as
                                        // the server branch above.
                                        Login();
                                        await PopupNavigation.Instance.RemovePageAsync(loader);
                                    }
                                    else
                                    {
                                        await PopupNavigation.Instance.RemovePageAsync(loader);
                                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("El código ingresado es incorrecto o ha expirado", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                    }
                                }
                                else
                                {
                                    // A null payload falls back to Log or the connectivity text,
                                    // as in the branch above.
                                    await PopupNavigation.Instance.RemovePageAsync(loader);
                                    if (string.IsNullOrEmpty(CodeValidation.Result.Log))
                                    {
                                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                    }
                                    else
                                    {
                                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(CodeValidation.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                    }
                                }
                            }
                            else
                            {
                                // The outer call failed, so the loader is removed and the generic
                                // retry alert shown before the final reset.
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al validar el código, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            }
                        }
                    }

                    // Normal end for every path that did not return early, including all
                    // fall-through alerts, so the user can correct the digits and submit again.
                    ValidateAction = false;
                }
            }
            catch (Exception _)
            {
                // Cleared first so a later tap can retry even if the popup calls that follow throw
                // in turn.
                ValidateAction = false;
                // The exception may come before the loader was pushed or after it had already been
                // removed, so it is removed only if it is found in PopupStack.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
                // Any exception raised in the try ends with the same generic retry alert. The
                // exception object itself is not examined.
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al validar el código, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
            }
        }
    }
}
