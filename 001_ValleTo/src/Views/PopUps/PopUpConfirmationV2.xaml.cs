/*
 * Shows a yes/no popup and returns the user's answer as an awaitable task. Show pushes the page
 * through the Rg popup navigation and returns the task of a new TaskCompletionSource. Either
 * button completes that task with its own value after a short delay, then removes the page. The
 * Disappearing handler completes it with No when the page closes any other way. Every completion
 * uses TrySetResult, so only the first answer counts.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpConfirmationV2 : PopupPage
    {
        public enum Evento { Si, No}

        /// <summary>
        /// Per-button flags that ignore further taps on the same button while an earlier click is
        /// still inside its 100 ms delay.
        /// </summary>
        bool YesAction, NoAction;
        public PopUpConfirmationV2(string msj)
        {
            InitializeComponent();            
            lblTitle.Text = msj;
            Disappearing += (object o, EventArgs e) => { Confirmacion.TrySetResult(Evento.No); };
        }

        public PopUpConfirmationV2(string msj, string okButton, string cancelButton)
        {
            InitializeComponent();
            lblTitle.Text = msj;
            btnSi.Text = okButton;
            btnNo.Text = cancelButton;
            Disappearing += (object o, EventArgs e) => { Confirmacion.TrySetResult(Evento.No); };
        }

        private async void btnSi_Clicked(object sender, EventArgs e)
        {
            if (!YesAction)
            {
                YesAction = true;
                await Task.Delay(100);
                Confirmacion.TrySetResult(Evento.Si);
                CerrarDialogo();
                YesAction = false;
            }
        }

        private async void btnNo_Clicked(object sender, EventArgs e)
        {
            if (!NoAction)
            {
                NoAction = true;
                await Task.Delay(100);
                Confirmacion.TrySetResult(Evento.No);
                CerrarDialogo();
                NoAction = false;
            }
        }

        private void CerrarDialogo()
        {
            PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        /// <summary>
        /// Replaced on each Show call; the Disappearing handlers read this field when the page
        /// closes, so they complete the current source.
        /// </summary>
        TaskCompletionSource<Evento?> Confirmacion;
        public Task<Evento?> Show()
        {
            Confirmacion = new TaskCompletionSource<Evento?>();
            PopupNavigation.Instance.PushAsync(this, true);
            return Confirmacion.Task;
        }

        public static Task<Evento?> Show(string text, string okButton = "Sí", string noButton = "No")
        {
            var popUp = new PopUpConfirmationV2(text, okButton, noButton);
            return popUp.Show();
        }
    }
}
