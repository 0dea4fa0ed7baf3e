/*
 * Shows a yes/no popup whose choice callers can await. The static Show builds the page, and the
 * instance Show creates a completion source and pushes the page. A handler then completes the
 * source and removes the popup. If the popup disappears before any choice, the result is No.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System.Threading.Tasks;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpConfirmDialog3 : PopupPage
    {
        public enum Evento
        {
            Si,
            No
        }
        /// <summary>
        /// These flags ignore repeat presses during the 100 ms delay, so each handler completes and
        /// closes the popup once per press.
        /// </summary>
        bool YesAction = false;
        bool NoAction = false;

        TaskCompletionSource<Evento?> Confirmacion;

        public PopUpConfirmDialog3()
        {
            InitializeComponent();
        }
        public PopUpConfirmDialog3(string msj, string okButton, string cancelButton)
        {
            InitializeComponent();
            lblTitle.Text = msj;
            btnSi.Text = okButton;
            btnNo.Text = cancelButton;

            // TrySetResult keeps only the first result, so after a Si press the No set here on
            // disappearing is ignored.
            this.Disappearing += (o, e) => {
                Confirmacion.TrySetResult(Evento.No);
            };
        }

        async void btnSi_Clicked(System.Object sender, System.EventArgs e)
        {
            if (!YesAction)
            {
                YesAction = true;
                await Task.Delay(100);
                Confirmacion.TrySetResult(Evento.Si);
                CerrarDialogo(); YesAction = false;
            }
        }

        void CerrarDialogo()
        {
            PopupNavigation.Instance.RemovePageAsync(this);
        }

        public Task<Evento?> Show()
        {
            // A new source on every call gives each Show its own awaitable result.
            Confirmacion = new TaskCompletionSource<Evento?>();

            var task = PopupNavigation.Instance.PushAsync(this);

            return Confirmacion.Task;
        }

        public static Task<Evento?> Show(string text, string okButton = "Sí", string noButton = "No")
        {
            var dialog = new PopUpConfirmDialog3(text, okButton, noButton);
            return dialog.Show();
        }

        /// <summary>
        /// Works like btnSi_Clicked but completes with No.
        /// </summary>
        async void TapGestureRecognizer_Tapped(System.Object sender, System.EventArgs e)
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
    }
}
