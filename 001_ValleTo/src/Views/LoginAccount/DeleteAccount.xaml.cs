/*
 * Lets the signed-in user either request deletion of their account or reactivate it, depending on
 * the user status read once in the constructor. GetMsg loads the server's explanatory text and,
 * for non-active users, switches the page into reactivation mode. The button handler then calls
 * the matching API, writes the new status back to the shared DataUser.MiUsuario, shows a result
 * popup and leaves the page. The clickAction flag keeps overlapping taps from sending duplicate
 * requests while calls are awaited.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using ValleTo.Clases;
using static ValleTo.Clases.DataApplication;
using ValleTo.Controllers;
using ValleTo.Enums;
using ValleTo.Views.PopUps;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.LoginAccount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeleteAccount : ContentPage
    {
        /// <summary>
        /// Copied once at construction. GetMsg and btnDel_Clicked both branch on it, and it is not
        /// refreshed later on this page.
        /// </summary>
        private int statusCli;
        /// <summary>
        /// Reentrancy guard. It is set when a tap is accepted and cleared on every exit path,
        /// including the catch, so taps made during an await are ignored.
        /// </summary>
        private bool clickAction;
        /// <summary>
        /// back only toggles the on-screen back icon. The hardware back button stays blocked either
        /// way.
        /// </summary>
        public DeleteAccount(bool back = true)
        {
            InitializeComponent();
            statusCli = DataUser.MiUsuario.status;

            backIcon.IsVisible = back;
            
            // GetMsg is async void, so the constructor returns at once and the label and button
            // text fill in when the server replies.
            GetMsg();
        }

        private async void GetMsg()
        {
            try
            {
                Transaction<Transaction<string>> msg = await ApiCalls.GetMsgUnsuscribe(statusCli);

                // Status 1 shows the deletion text as returned. Any other status also fetches the
                // elimination date, switches titles to reactivation and hides the password fields.
                if (statusCli == 1)
                {
                    string txtMsg = msg.Result.Result;
                    // Every period gets a blank line after it, so "A. B." becomes "A.\n\n B.\n\n".
                    txtMsg = txtMsg.Replace(".", ".\n\n");
                    lblMsg.Text = txtMsg;
                    btnDel.Text = "Eliminar cuenta";
                }
                else
                {
                    Transaction<Transaction<string>> dateEli = await ApiCalls.DateEliminationAccount(DataUser.MiUsuario.id_usuario);
                    string txtMsg = msg.Result.Result;
                    txtMsg = txtMsg.Replace(".", ".\n\n");
                    // This runs after the period split, so any periods inside the inserted date
                    // get no line breaks.
                    txtMsg = txtMsg.Replace("{DATE}", dateEli.Result.Result);
                    lblMsg.Text = txtMsg;

                    titleDel.Text = "Reactivar cuenta";
                    btnDel.Text = "Reactivar cuenta";
                    
                    entryPass.IsVisible = false;
                    frmPass.IsVisible = false;
                    lblContraseña.IsVisible = false;

                    
                }
            }
            catch (Exception e)
            {

            }
        }
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Flips password masking. The tapped label shows the "Eye" icon while masked and
        /// "Eye_Blocked" while visible.
        /// </summary>
        private void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            var lbl = sender as Label;
            entryPass.IsPassword = !entryPass.IsPassword;
            if (entryPass.IsPassword)
            {
                lbl.Text = Application.Current.Resources["Eye"] as string;
            }
            else
            {
                lbl.Text = Application.Current.Resources["Eye_Blocked"] as string;
            }
        }


        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the page can only be left
            // through its own controls.
            return true;
        }

        private async void btnDel_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (clickAction) return;
                clickAction = true;
                if (statusCli == (int)TypeStatus.ACTIVE)
                {
                    // IsNullOrWhiteSpace already covers null and empty. Whitespace-only input is
                    // rejected before any request is made.
                    if (string.IsNullOrEmpty(entryPass.Text) || string.IsNullOrWhiteSpace(entryPass.Text))
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ingrese la contraseña", PopUpAlert.TypeAlert.WARNING, "Cerrar"));
                        clickAction = false;
                        return;
                    }

                    Transaction<Transaction<bool>> transac = await ApiCalls.UnsubscribeClient(DataUser.MiUsuario.id_usuario, entryPass.Text);
                    
                    // A true result means success. A false result with an empty Log is reported as
                    // a connection problem, and otherwise the server's Log text is shown.
                    if (transac.Result.Result)
                    {
                        // Updating the shared user object lets other screens see the new status
                        // without reloading it.
                        DataUser.MiUsuario.status = (int)TypeStatus.INACTIVE;
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Solicitud de eliminación enviada correctamente",
                            PopUpAlert.TypeAlert.SUCCESS, "Cerrar"));
                        await Navigation.PopAsync();
                    }
                    else if (String.IsNullOrEmpty(transac.Result.Log))
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.",
                            PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(transac.Result.Log,
                            PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    }

                }
                else if (statusCli == (int)TypeStatus.INACTIVE)
                {
                    Transaction <Transaction<bool>> transac = await ApiCalls.ReactivateRepartidor(DataUser.MiUsuario.id_usuario);

                    if (transac.Result.Result)
                    {
                        DataUser.MiUsuario.status = (int)TypeStatus.ACTIVE;
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Cuenta reactivada correctamente",
                            PopUpAlert.TypeAlert.SUCCESS, "Cerrar"));
                        
                        
                        // Clears the popup stack, including the success alert just pushed, before
                        // this page is popped.
                        await Navigation.PopAllPopupAsync(true);
                        await Navigation.PopAsync();
                    }
                    else if (String.IsNullOrEmpty(transac.Result.Log))
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.",
                            PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(transac.Result.Log,
                            PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    }
                }

                // Reached after every non-throwing path that did not return early, so the next tap
                // is accepted.
                clickAction = false;
            }
            catch (Exception exception)
            {
                clickAction = false;
            }
        }
    }
}
