/*
 * Event handlers and helpers for a profile page where the user edits a password, picks working
 * days, sets workday and lunch hours, sees a star rating and opens an account-deletion page.
 * OnAppearing resets the seven-slot arrayDays, binds a ProfileViewModel, and then loads the saved
 * schedule, the stars and the keyboard order. The day buttons and SetHorario keep arrayDays and
 * the button styles in step, while the visibility of EditarContraseña serves as the edit-password
 * state that Validations and the save handler read. Saving runs Validations, asks for confirmation
 * in a popup, sends the account update, and on success copies the new values into
 * DataUser.MiUsuario. The ContinueAction and deleteAccount flags stop repeat taps while a popup or
 * page is in flight.
 */
using FFImageLoading;
using LeoJHarris.FormsPlugin.Abstractions;
using MonkeyCache;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ValleTo.Clases;
using static ValleTo.Clases.DataApplication;
using ValleTo.Controllers;
using ValleTo.Methods;
using ValleTo.Models;
using ValleTo.Services;
using ValleTo.Teams;
using ValleTo.ViewModels;
using ValleTo.Views.PopUps;
using Xamarin.Forms;

using Xamarin.Forms.Xaml;

namespace ValleTo.Views.LoginAccount
{
    public partial class Profile : ContentPage
    {
        #region Methods

        /// <summary>
        /// Switches between view mode and edit mode for the password. The visibility of
        /// EditarContraseña is the only record of which mode is active, so the title, the link text
        /// and the masked label are always flipped together with it. btnSave_Clicked collapses the
        /// editor the same way after a successful save.
        /// </summary>
        private void ChangePass_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (EditarContraseña.IsVisible)
                {
                    lblEditContraseña.Text = "Cambiar";
                    lblPasswordTitle.Text = "Contraseña:";

                    lblPassword.IsVisible = true;
                    EditarContraseña.IsVisible = false;
                }
                else
                {
                    lblEditContraseña.Text = "Cancelar";
                    lblPasswordTitle.Text = "Cambiar contraseña";

                    lblPassword.IsVisible = false;
                    EditarContraseña.IsVisible = true;
                }
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Shows or hides the characters of the current-password field. The eye glyph follows the
        /// new state: the "Eye" resource while the text is masked, and "Eye_Blocked" once it is
        /// revealed. The sender must be the tapped label, because that label's text is the one
        /// replaced.
        /// </summary>
        private void CurrentViewPass_Tapped(object sender, EventArgs e)
        {
            var eyeLabel = sender as Label;

            entryPassActual.IsPassword = !entryPassActual.IsPassword;

            if(entryPassActual.IsPassword)
            {
                eyeLabel.Text = (string)Application.Current.Resources["Eye"];
                return;
            }

            eyeLabel.Text = (string)Application.Current.Resources["Eye_Blocked"];
        }

        /// <summary>
        /// Does the same for the new-password field. The current-password field keeps its own,
        /// separate masking state.
        /// </summary>
        private void NewViewPass_Tapped(object sender, EventArgs e)
        {
            var eyeLabel = sender as Label;

            entryPass.IsPassword = !entryPass.IsPassword;

            if (entryPass.IsPassword)
            {
                eyeLabel.Text = (string)Application.Current.Resources["Eye"];
                return;
            }

            eyeLabel.Text = (string)Application.Current.Resources["Eye_Blocked"];
        }

        /// <summary>
        /// Each day button toggles one fixed slot of arrayDays and the matching style. "L" is only
        /// ever written to slot 0, here and in SetHorario, so Contains over the whole array amounts
        /// to a check of that slot. Clearing the slot to null drops the day from the joined
        /// workdays string built on save.
        /// </summary>
        private void btn_L_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (arrayDays.Contains("L"))
                {
                    arrayDays[0] = null;
                    btn_L.Style = (Style)Application.Current.Resources["DayDisabled"];
                }
                else
                {
                    arrayDays[0] = "L";
                    btn_L.Style = (Style)Application.Current.Resources["DayEnabled"];
                }
            }
            catch (System.Exception) { }
        }

        private void btn_M_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (arrayDays.Contains("M"))
                {
                    arrayDays[1] = null;
                    btn_M.Style = (Style)Application.Current.Resources["DayDisabled"];
                }
                else
                {
                    arrayDays[1] = "M";
                    btn_M.Style = (Style)Application.Current.Resources["DayEnabled"];
                }
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// This button uses slot 2 and the token "R", which is the same token that SetHorario reads
        /// back for it. A different letter here would break the round trip through the saved
        /// workdays string.
        /// </summary>
        private void btn_X_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (arrayDays.Contains("R"))
                {
                    arrayDays[2] = null;
                    btn_X.Style = (Style)Application.Current.Resources["DayDisabled"];
                }
                else
                {
                    arrayDays[2] = "R";
                    btn_X.Style = (Style)Application.Current.Resources["DayEnabled"];
                }
            }
            catch (System.Exception) { }
        }

        private void btn_J_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (arrayDays.Contains("J"))
                {
                    arrayDays[3] = null;
                    btn_J.Style = (Style)Application.Current.Resources["DayDisabled"];
                }
                else
                {
                    arrayDays[3] = "J";
                    btn_J.Style = (Style)Application.Current.Resources["DayEnabled"];
                }
            }
            catch (System.Exception) { }
        }

        private void btn_V_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (arrayDays.Contains("V"))
                {
                    arrayDays[4] = null;
                    btn_V.Style = (Style)Application.Current.Resources["DayDisabled"];
                }
                else
                {
                    arrayDays[4] = "V";
                    btn_V.Style = (Style)Application.Current.Resources["DayEnabled"];
                }
            }
            catch (System.Exception) { }
        }

        private void btn_S_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (arrayDays.Contains("S"))
                {
                    arrayDays[5] = null;
                    btn_S.Style = (Style)Application.Current.Resources["DayDisabled"];
                }
                else
                {
                    arrayDays[5] = "S";
                    btn_S.Style = (Style)Application.Current.Resources["DayEnabled"];
                }
            }
            catch (System.Exception) { }
        }

        private void btn_D_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (arrayDays.Contains("D"))
                {
                    arrayDays[6] = null;
                    btn_D.Style = (Style)Application.Current.Resources["DayDisabled"];
                }
                else
                {
                    arrayDays[6] = "D";
                    btn_D.Style = (Style)Application.Current.Resources["DayEnabled"];
                }
            }
            catch (System.Exception) { }
        }

        /// <summary>
        /// NextEntry links the two password fields, so the Next key on the current-password
        /// keyboard moves focus to the new password. The Done key on the new-password field ends
        /// the sequence.
        /// </summary>
        private void KeyBoardActions()
        {
            entryPassActual.NextEntry = entryPass;

            entryPassActual.ReturnKeyType = ReturnKeyTypes.Next;

            entryPass.ReturnKeyType = ReturnKeyTypes.Done;
		}

        /// <summary>
        /// Turns the saved schedule into button states and picker times. This method only ever
        /// enables days and never disables them, so it relies on OnAppearing to reset arrayDays and
        /// every button style before it is called.
        /// </summary>
        private void SetHorario()
        {

            // Workdays is a dash-separated token list. For example, "L-R-V" yields L, R and V,
            // which fill slots 0, 2 and 4 and enable the first, third and fifth buttons.
            List<string> days = _ViewModel.Workdays.Split("-".ToCharArray()).ToList();

            foreach (var day in days)
            {
                switch (day)
                {
                    case "L":
                        btn_L.Style = (Style)Application.Current.Resources["DayEnabled"];
                        arrayDays[0] = "L";
                        break;
                    case "M":
                        btn_M.Style = (Style)Application.Current.Resources["DayEnabled"];
                        arrayDays[1] = "M";
                        break;
                    case "R":
                        btn_X.Style = (Style)Application.Current.Resources["DayEnabled"];
                        arrayDays[2] = "R";
                        break;
                    case "J":
                        btn_J.Style = (Style)Application.Current.Resources["DayEnabled"];
                        arrayDays[3] = "J";
                        break;
                    case "V":
                        btn_V.Style = (Style)Application.Current.Resources["DayEnabled"];
                        arrayDays[4] = "V";
                        break;
                    case "S":
                        btn_S.Style = (Style)Application.Current.Resources["DayEnabled"];
                        arrayDays[5] = "S";
                        break;
                    case "D":
                        btn_D.Style = (Style)Application.Current.Resources["DayEnabled"];
                        arrayDays[6] = "D";
                        break;
                    // Unknown tokens, including the empty string that Split produces for an empty
                    // Workdays, leave every slot and button unchanged.
                    default:
                        break;
                }
            }

            // The four pickers take the stored workday and lunch start and end times. The discard
            // only receives the value of each assignment, so the assignments themselves are the
            // whole effect.
            _ = pickerInicioJ.Time = _ViewModel.inicioJ;
            _ = pickerFinJ.Time = _ViewModel.finJ;
            _ = pickerInicioC.Time = _ViewModel.inicioC;
            _ = pickerFinC.Time = _ViewModel.finC;
        }

        /// <summary>
        /// Saves the profile in four stages: validation, the ContinueAction guard, a confirmation
        /// popup, and then the update call run inside the Confirm callback. The outer try covers
        /// only the work up to subscribing to Confirm. Everything after the user answers runs later
        /// in the delegate, which handles its own failures by removing the loader and showing an
        /// alert.
        /// </summary>
        private async void btnSave_Clicked(object sender, EventArgs e)
        {
            // The loader is created before the try so the catch block can check whether it is on
            // the popup stack and remove it.
            var loader = Methods.Methods.Loader();

            try
            {
                if (!await Validations())
                {
                    return;
                }

                // The guard is checked only after validation passes, so a warning popup never
                // leaves the flag set. Once the flag is set, a second tap while the confirmation
                // or update is pending returns at once.
                if (ContinueAction is true)
                {
                    return;
                }

                ContinueAction = true;

                var pageConfirm = new PopUpConfirm("Se guardarán los cambios realizados, ¿Continuar?");

                // Closing the confirmation popup in any way clears the flag through
                // PageConfirm_Disappearing, which lets a cancelled dialog be reopened.
                pageConfirm.Disappearing += PageConfirm_Disappearing;

                await PopupNavigation.Instance.PushAsync(pageConfirm, true);

                // The callback removes the confirmation popup first. It continues only when the
                // answer is AFIRMATIVO, so a negative answer just closes the dialog.
                pageConfirm.Confirm += async delegate (PopUpConfirm.Evento _event)
                {
                    await PopupNavigation.Instance.RemovePageAsync(pageConfirm, true);

                    if (_event is PopUpConfirm.Evento.AFIRMATIVO)
                    {
                        await PopupNavigation.Instance.PushAsync(loader, true);

                        // Empty slots are skipped before joining. For example, slots L, null, R,
                        // null, V, null, null become "L-R-V", which is the same format that
                        // SetHorario splits.
                        var workdays = string.Join("-", arrayDays.Where(x => !string.IsNullOrEmpty(x)).ToList());

                        // When the password editor is closed or the new-password field is blank, the
                        // current password is resent, so the stored password stays unchanged.
                        var updateCuentaRepartidor = new UpdateCuentaRepartidor()
                        {
                            celular = _ViewModel.Telephone,
                            contraseña = !EditarContraseña.IsVisible || string.IsNullOrWhiteSpace(entryPass.Text) ? _ViewModel.Password : entryPass.Text,
                            diasLaborales = workdays,
                            inicioJornada = pickerInicioJ.Time,
                            finJornada = pickerFinJ.Time,
                            finComida = pickerFinC.Time,
                            inicioComida = pickerInicioC.Time
                        };

                        // The result has two layers: IsSuccess reports the call itself, and
                        // Result.Result reports whether the server accepted the change.
                        var transUpdate = await ApiCalls.UpdateAccount(updateCuentaRepartidor);

                        // A failed call shows a generic retry message. The loader is removed first
                        // so that the alert is shown without it.
                        if (!transUpdate.IsSuccess())
                        {
                            await PopupNavigation.Instance.RemovePageAsync(loader, true);

                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al actualizar los datos de la cuenta, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);

                            ContinueAction = false;

                            return;
                        }

                        // The negation binds before "is", so this branch runs when the server's
                        // result flag is false. The server's Log text is shown if it has any;
                        // otherwise a connection message is shown.
                        if (!transUpdate.Result.Result is true)
                        {
                            await PopupNavigation.Instance.RemovePageAsync(loader, true);

                            if (string.IsNullOrEmpty(transUpdate.Result.Log))
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert(transUpdate.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                            }

                            ContinueAction = false;

                            return;
                        }

                        // The chained assignment updates both the cached user and the view model.
                        // Later password checks in Validations then compare against the password
                        // that was just saved.
                        DataUser.MiUsuario.usuario.contraseña = _ViewModel.Password = updateCuentaRepartidor.contraseña;
                        DataUser.MiUsuario.diasLaborales = updateCuentaRepartidor.diasLaborales;
                        DataUser.MiUsuario.inicioJornada = updateCuentaRepartidor.inicioJornada;
                        DataUser.MiUsuario.finJornada = updateCuentaRepartidor.finJornada;
                        DataUser.MiUsuario.inicioComida = updateCuentaRepartidor.inicioComida;
                        DataUser.MiUsuario.finComida = updateCuentaRepartidor.finComida;
                        // autonomo keeps the view model's value when the request carries no
                        // codigoVinculacion, and is set to false otherwise.
                        DataUser.MiUsuario.autonomo = updateCuentaRepartidor.codigoVinculacion is null ? _ViewModel.Autonomo : false;

                        // A successful save collapses an open password editor the same way
                        // ChangePass_Tapped does, so the next save resends the stored password.
                        if (EditarContraseña.IsVisible)
                        {
                            lblEditContraseña.Text = "Cambiar";
                            lblPasswordTitle.Text = "Contraseña:";

                            lblPassword.IsVisible = true;
                            EditarContraseña.IsVisible = false;
                        }

                        var alert = new PopUpAlert("Cuenta actualizada correctamente", PopUpAlert.TypeAlert.SUCCESS, "Cerrar");

                        await PopupNavigation.Instance.RemovePageAsync(loader, true);

                        await PopupNavigation.Instance.PushAsync(alert, true);

                        // The flag is cleared on each exit path of the callback, namely the call
                        // failure, the server rejection and success. Disappearing has usually
                        // cleared it already, when the confirmation was removed.
                        ContinueAction = false;
                    }
                };
            }
            catch (Exception ex)
            {
                // Only exceptions thrown before the confirmation is answered reach this block. At
                // that point the loader may not have been pushed, so it is removed only if it is
                // present.
                ContinueAction = false;

                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
            }
        }

        /// <summary>
        /// Runs whenever the confirmation popup disappears, whichever button closed it.
        /// </summary>
        private void PageConfirm_Disappearing(object sender, EventArgs e)
        {
            ContinueAction = false;
        }

        /// <summary>
        /// Checks the form in a fixed order and stops at the first failure, showing one warning
        /// popup and returning false. The password checks apply only while the editor is open. The
        /// day and time checks always apply.
        /// </summary>
        private async Task<bool> Validations()
        {
            // The new password is checked before the current one. When both are blank, only the
            // new-password warning appears.
            if (EditarContraseña.IsVisible && string.IsNullOrWhiteSpace(entryPass.Text))
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Por favor escriba la nueva contraseña.", PopUpAlert.TypeAlert.WARNING, "Cerrar"), true);

                return false;
            }

            if (EditarContraseña.IsVisible && string.IsNullOrWhiteSpace(entryPassActual.Text))
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Por favor escriba su contraseña actual.", PopUpAlert.TypeAlert.WARNING, "Cerrar"), true);

                return false;
            }

            // The comparison is an exact, case-sensitive string Equals against the view model's
            // password. It cannot see a null Text, because the previous check has already rejected
            // a blank value.
            if (EditarContraseña.IsVisible && !entryPassActual.Text.Equals(_ViewModel.Password))
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("La contraseña actual es incorrecta.", PopUpAlert.TypeAlert.WARNING, "Cerrar"), true);

                return false;
            }

            // At least one of the seven slots must hold a day token. All-null slots stop the save.
            if (arrayDays.Where(x => !string.IsNullOrEmpty(x)).ToList().Count.Equals(0))
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Selecciona por lo menos un día de trabajo.", PopUpAlert.TypeAlert.WARNING, "Cerrar"), true);

                return false;
            }

            var iJ = pickerInicioJ.Time.CompareTo(pickerFinJ.Time);

            // Equal start and end times are rejected before ordering is checked, so the next check
            // only ever sees a strict "greater than".
            if (pickerInicioJ.Time.Equals(pickerFinJ.Time))
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("La hora de inicio de jornada no debe ser igual a la hora de fin de jornada.", PopUpAlert.TypeAlert.WARNING, "Cerrar"), true);

                return false;
            }

            // Start must be earlier than end within the same day. For example, a night shift from
            // 22:00 to 06:00 is rejected here.
            if (pickerInicioJ.Time > pickerFinJ.Time)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("La hora de inicio de jornada no puede ser mayor a la hora de fin de jornada.", PopUpAlert.TypeAlert.WARNING, "Cerrar"), true);

                return false;
            }

            var iC = pickerInicioC.Time.CompareTo(pickerFinC.Time);

            if (pickerInicioC.Time.Equals(pickerFinC.Time))
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("La hora de inicio de comida no debe ser igual a la hora de fin de comida.", PopUpAlert.TypeAlert.WARNING, "Cerrar"), true);

                return false;
            }

            if (pickerInicioC.Time > pickerFinC.Time)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("La hora de inicio de comida no puede se mayor a la hora de fin de comida.", PopUpAlert.TypeAlert.WARNING, "Cerrar"), true);

                return false;
            }

            // Lunch length in hours. For example, 13:00 to 15:30 gives 2.5 and is rejected, while
            // 13:00 to 15:00 gives exactly 2 and passes, because the test is strictly greater than
            // two.
            var totalC = (pickerFinC.Time - pickerInicioC.Time).TotalHours;        

            if (totalC > 2)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("El tiempo de comida no puede ser mayor a dos horas.", PopUpAlert.TypeAlert.WARNING, "Cerrar"), true);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Rebuilds the page state on each appearance, in this order: segments, day reset, binding,
        /// schedule, rating and keyboard. SetHorario must come after both the reset and the
        /// binding, because it reads _ViewModel and only enables buttons.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The segmented control gets three fixed tabs each time the page appears.
            var segments = new List<string>() { "Información", "Horario", "Documentación" };
            segment.Children = segments;

            // A new seven-slot array is created on every appearance so that toggles from an
            // earlier visit are lost, and the day buttons are turned off to match it. Slot 0 is
            // Monday and slot 6 is Sunday.
            arrayDays = new string[7];
            foreach (var btnDay in new[] { btn_L, btn_M, btn_X, btn_J, btn_V, btn_S, btn_D })
                btnDay.Style = (Style)Application.Current.Resources["DayDisabled"];

            // An existing view model is reused across appearances; a new one is created only the
            // first time.
            BindingContext = _ViewModel ?? (_ViewModel = new ProfileViewModel());

            // Applies the saved days and times on top of the cleared arrayDays and disabled
            // buttons.
            SetHorario();

            // Draws the stars from the rating field as it stands now. A value fetched later by
            // QueryNewData shows only when ShowRating runs again.
            ShowRating();

            KeyBoardActions();
        }

        /// <summary>
        /// Método para actualizar la página con el nuevo número de teléfono
        /// </summary>
        /// <param name="obj"></param>
        private void updateData(string obj)
        {
            //Se asigna el nuevo número de teléfono recibido
            _ViewModel.Telephone = obj;

            // A fresh view model replaces the current one and becomes the binding context.
            // SetValuesUser then fills that new instance.
            BindingContext = _ViewModel = new ProfileViewModel();

            _ViewModel.SetValuesUser();
        }

        /// <summary>
        /// Fetches the account again and stores only its rating. The result counts only when both
        /// the call and its inner result report success.
        /// </summary>
        private async void QueryNewData()
        {
            var trans = await ApiCalls.GetAccountData();

            if (trans.IsSuccess() && trans.Result.IsSuccess())
            {
                //Se obtiene el repartidor
                var o = trans.Result.Result;
                // The chained assignment keeps the cached user's calificacion and the page's
                // rating field equal.
                DataUser.MiUsuario.calificacion = rating = o.calificacion;
            }
        }

        /// <summary>
        /// Resets all five stars to the empty glyph, then fills the leading stars according to the
        /// rating field.
        /// </summary>
        private void ShowRating()
        {
            var stars = new Label[] { star1, star2, star3, star4, star5 };

            foreach (var star in stars)
            {
                star.Text = (string)Application.Current.Resources["Star_Empty"];
            }

            // The rating runs on a ten-point scale folded into five stars: 2 fills one star, 3 and
            // 4 fill two, 5 and 6 fill three, 7 and 8 fill four, and 9 and 10 fill all five.
            // Filled stars also get the fixed hex color.
            switch (rating)
            {
                case 2:
                    star1.Text = (string)Application.Current.Resources["Star_Full"];
                    star1.TextColor = Color.FromHex("#FFD700");
                    break;
                case 3:
                    star1.Text = (string)Application.Current.Resources["Star_Full"];
                    star2.Text = (string)Application.Current.Resources["Star_Full"];
                    star1.TextColor = Color.FromHex("#FFD700");
                    star2.TextColor = Color.FromHex("#FFD700");
                    break;
                case 4:
                    star1.Text = (string)Application.Current.Resources["Star_Full"];
                    star2.Text = (string)Application.Current.Resources["Star_Full"];
                    star1.TextColor = Color.FromHex("#FFD700");
                    star2.TextColor = Color.FromHex("#FFD700");
                    break;
                case 5:
                    star1.Text = (string)Application.Current.Resources["Star_Full"];
                    star2.Text = (string)Application.Current.Resources["Star_Full"];
                    star3.Text = (string)Application.Current.Resources["Star_Full"];
                    star1.TextColor = Color.FromHex("#FFD700");
                    star2.TextColor = Color.FromHex("#FFD700");
                    star3.TextColor = Color.FromHex("#FFD700");
                    break;
                case 6:
                    star1.Text = (string)Application.Current.Resources["Star_Full"];
                    star2.Text = (string)Application.Current.Resources["Star_Full"];
                    star3.Text = (string)Application.Current.Resources["Star_Full"];
                    star1.TextColor = Color.FromHex("#FFD700");
                    star2.TextColor = Color.FromHex("#FFD700");
                    star3.TextColor = Color.FromHex("#FFD700");
                    break;
                case 7:
                    star2.Text = (string)Application.Current.Resources["Star_Full"];
                    star1.Text = (string)Application.Current.Resources["Star_Full"];
                    star3.Text = (string)Application.Current.Resources["Star_Full"];
                    star4.Text = (string)Application.Current.Resources["Star_Full"];
                    star1.TextColor = Color.FromHex("#FFD700");
                    star2.TextColor = Color.FromHex("#FFD700");
                    star3.TextColor = Color.FromHex("#FFD700");
                    star4.TextColor = Color.FromHex("#FFD700");
                    break;
                case 8:
                    star2.Text = (string)Application.Current.Resources["Star_Full"];
                    star1.Text = (string)Application.Current.Resources["Star_Full"];
                    star3.Text = (string)Application.Current.Resources["Star_Full"];
                    star4.Text = (string)Application.Current.Resources["Star_Full"];
                    star1.TextColor = Color.FromHex("#FFD700");
                    star2.TextColor = Color.FromHex("#FFD700");
                    star3.TextColor = Color.FromHex("#FFD700");
                    star4.TextColor = Color.FromHex("#FFD700");
                    break;
                case 9:
                    star1.Text = (string)Application.Current.Resources["Star_Full"];
                    star2.Text = (string)Application.Current.Resources["Star_Full"];
                    star3.Text = (string)Application.Current.Resources["Star_Full"];
                    star4.Text = (string)Application.Current.Resources["Star_Full"];
                    star5.Text = (string)Application.Current.Resources["Star_Full"];
                    star1.TextColor = Color.FromHex("#FFD700");
                    star2.TextColor = Color.FromHex("#FFD700");
                    star3.TextColor = Color.FromHex("#FFD700");
                    star4.TextColor = Color.FromHex("#FFD700");
                    star5.TextColor = Color.FromHex("#FFD700");
                    break;
                case 10:
                    star1.Text = (string)Application.Current.Resources["Star_Full"];
                    star2.Text = (string)Application.Current.Resources["Star_Full"];
                    star3.Text = (string)Application.Current.Resources["Star_Full"];
                    star4.Text = (string)Application.Current.Resources["Star_Full"];
                    star5.Text = (string)Application.Current.Resources["Star_Full"];
                    star1.TextColor = Color.FromHex("#FFD700");
                    star2.TextColor = Color.FromHex("#FFD700");
                    star3.TextColor = Color.FromHex("#FFD700");
                    star4.TextColor = Color.FromHex("#FFD700");
                    star5.TextColor = Color.FromHex("#FFD700");
                    break;
                // Any other value, including 0, 1 and anything above 10, leaves every star empty.
                default:
                    break;
            }
        }

        /// <summary>
        /// A right swipe calls Back only when running on iOS. On every other platform the gesture
        /// does nothing.
        /// </summary>
        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            try
            {
                if (e.Direction is SwipeDirection.Right)
                {
                    if (Device.RuntimePlatform is "iOS")
                    {
                        Back(null);
                    }
                }
            }
            catch (Exception) { }
        }

        #endregion


        /// <summary>
        /// Opens the DeleteAccount page with a pushed navigation, not a popup. The deleteAccount
        /// flag blocks a second push while the first one is still being awaited.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // A tap that arrives while a push is in progress returns without doing anything.
                if(deleteAccount is true)
                    return;

                deleteAccount = true;
                
                var popupDeleteAcc = new DeleteAccount(true);

                await Navigation.PushAsync(popupDeleteAcc);

                // The handler is attached after the push completes. When the page later closes,
                // the link text is refreshed from the user's status.
                popupDeleteAcc.Disappearing += PopupDeleteAcc_Disappearing;

                // The flag is cleared as soon as the push finishes, not when the page closes, so
                // the link can be tapped again after returning.
                deleteAccount = false;
            }
            catch (Exception ex)
            {
                Console.Write(ex.Message, "Profile.xaml.cs", "TapEliminar/Restaurar");
                deleteAccount = false;
            }
        }

        /// <summary>
        /// Sets the link text after the deletion page closes. A status equal to 2 shows the
        /// reactivate wording; any other status shows the delete wording.
        /// </summary>
        private void PopupDeleteAcc_Disappearing(object sender, EventArgs e)
        {
            if (DataUser.MiUsuario.status == 2)
            {
                delAccount.Text = "Reactivar mi cuenta";
            }
            else
            {
                delAccount.Text = "Eliminar mi cuenta";
            }
        }
    }
}
