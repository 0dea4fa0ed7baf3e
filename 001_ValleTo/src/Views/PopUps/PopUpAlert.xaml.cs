/*
 * Shows a popup with a message, a close button and an animation picked by alert kind, and lets
 * callers await its dismissal. Show builds the page, pushes it onto the popup stack and returns a
 * task that OnDisappearing completes when the page leaves the screen. When the message is the
 * expired-session text, the constructor also sends a "LogOut" message.
 */
using Rg.Plugins.Popup.Pages;
using LeoJHarris.FormsPlugin.Abstractions;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

using ValleTo.Services;
using ValleTo.Methods;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;
using ValleTo.Models;
using ValleTo.ViewModels;

namespace ValleTo.Views.PopUps
{
    public partial class PopUpAlert : PopupPage
    {
        /// <summary>
        /// Set on the first click, so later taps don't ask to remove the page again.
        /// </summary>
        bool CloseAction;
        private TaskCompletionSource<bool> _TaskCompletion = new TaskCompletionSource<bool>();

        public enum TypeAlert
        {
            SUCCESS,
            ERROR,
            WARNING,
            // Other names the callers use for the same kinds.
            Success = SUCCESS,
            CORRECT = SUCCESS,
            Error = ERROR,
            /// <summary>
            /// Aliases share their target's value, so ResultErrorSimple matches the ERROR case in
            /// SelectAnimation and plays Error.json.
            /// </summary>
            ResultErrorSimple = ERROR,
        }

        public PopUpAlert(string msj, TypeAlert typeAlert, string closeButtonText = "Cerrar") 
        {
            InitializeComponent();
            lblmsj.Text = msj;
            btnClose.Text = closeButtonText;
            SelectAnimation(typeAlert);

            // Only an exact match on this text starts the logout path.
            if (lblmsj.Text == "Sesión caducada, vuelve a iniciar sesión.")
            {
                sessionCloseAsync();
            }
        }
         
        private void SelectAnimation(TypeAlert typeAlert)
        {
            // A kind without a case leaves the animation unset.
            switch (typeAlert)
            {
                case TypeAlert.SUCCESS:
                    animation.Animation = "Success.json";
                    break;
                case TypeAlert.ERROR:
                    animation.Animation = "Error.json";
                    break;
                case TypeAlert.WARNING:
                    animation.Animation = "Warning.json";
                    break;
            }
        }

        private async void btnClose_Clicked(object sender, EventArgs e)
        {

            if (!CloseAction)
            {
                CloseAction = true;
                await Navigation.RemovePopupPageAsync(this);
            }
        }

        public delegate void ExitApp();
        public event ExitApp ExitAppEvent;

        private async void sessionCloseAsync()
        {
            Rg.Plugins.Popup.Pages.PopupPage loader = Methods.Methods.Loader();

            try
            {
                Controllers.ApiCalls apiCalls = new Controllers.ApiCalls();
                 
                // Any MessagingCenter subscriber to "LogOut" with a string sender receives this.
                MessagingCenter.Send<string>(".", "LogOut");
            }
            catch (Exception EX)
            {
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await Navigation.RemovePopupPageAsync(loader);
                }
            }
        }

        public static Task Show(string msj, string closeButton, TypeAlert type)
        {
            var pagenotification = new PopUpAlert(msj, type, closeButton);
            // A new source replaces the one made by the field initializer, so the returned task
            // belongs to this shown page.
            pagenotification._TaskCompletion = new TaskCompletionSource<bool>();
            PopupNavigation.Instance.PushAsync(pagenotification);

            return pagenotification._TaskCompletion.Task;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // TrySetResult ignores later calls, so the first disappearance completes the task and
            // any repeat does nothing.
            _TaskCompletion?.TrySetResult(true);
        }
    }
}
