/*
 * Shows a popup where the user picks one of six reason buttons, or types free text for the "other"
 * choice, and returns the chosen string through a task. ShowDialog pushes the page and returns the
 * task of a TaskCompletionSource. The accept handler checks the selection and completes that task
 * with the button text or the typed text. Tapping outside, pressing back or the page disappearing
 * completes it with an empty string instead. TrySetResult only succeeds once, so whichever path
 * runs first decides the result. Button_Clicked sets the shared selection state that the accept
 * handler reads.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpCustomerComent : Rg.Plugins.Popup.Pages.PopupPage
    {
        #region Variables
        /// <summary>
        /// Text of the last selected preset reason button. The "other" choice leaves it unchanged,
        /// because its value comes from the entry instead.
        /// </summary>
        String Coment;
        /// <summary>
        /// Set by Button_Clicked once any reason button is chosen and never reset, so accept only
        /// blocks before the first selection.
        /// </summary>
        bool HasComent;
        /// <summary>
        /// Guards against re-entry while the accept handler awaits alerts or page removal. It is
        /// reset to false on every exit path, including exceptions.
        /// </summary>
        bool ContinueAction;
        /// <summary>
        /// Once true, later tap, back-button and disappearing calls skip the dismissal block.
        /// </summary>
        bool CloseAction;
        #endregion


        #region Constructor
        public PopUpCustomerComent()
        {
            InitializeComponent();
        }
        #endregion


        #region Methods
        /// <summary>
        /// Completed once with the user's answer, and the Task handed out by ShowDialog resolves to
        /// it. Each page has its own instance, so each popup yields only its own result.
        /// </summary>
        private TaskCompletionSource<string> TaskCompletionSource = new TaskCompletionSource<string>();

        /// <summary>
        /// The push is not awaited, so the caller gets the pending task at once and waits on it
        /// until the popup completes it.
        /// </summary>
        public Task<string> ShowDialog()
        {
            PopupNavigation.Instance.PushAsync(this);
            return TaskCompletionSource.Task;
        }

        #endregion

        #region Gesture
        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The first call completes the task with an empty string and removes the page.
                // CloseAction then becomes true, so later calls do nothing.
                if (!CloseAction)
                {
                    CloseAction = false;
                    // TrySetResult has no effect if accept already set a result, so closing after
                    // accept does not overwrite the chosen text with "".
                    TaskCompletionSource.TrySetResult("");
                    PopupNavigation.Instance.RemovePageAsync(this);
                    CloseAction = true;
                }
            }
            catch (Exception) { }
        }


        protected override void OnDisappearing()
        {
            // Releases an awaiting caller with "" if the page goes away by any route that did not
            // already set a result.
            TapGestureRecognizer_Tapped(null, null);
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            TapGestureRecognizer_Tapped(null, null);
            // Completes the task with "" before the base handling runs, and returns the negation
            // of the base result.
            return !base.OnBackButtonPressed();
        }


        #endregion

        #region Events
        /// <summary>
        /// Checks run in order: a reason must be chosen, then, if the entry is shown, it must hold
        /// non-whitespace text. On failure an error alert is pushed and the guard is reset so the
        /// user can try again.
        /// </summary>
        private async void btnAcept_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ContinueAction)
                {
                    ContinueAction = true;

                    if (!HasComent)
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Selecciona un motivo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"),true);
                        ContinueAction = false;
                        return;
                    }
                    if (entryComentario.IsVisible && String.IsNullOrWhiteSpace(entryComentario.Text))
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ingresa un comentario.", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                        ContinueAction = false;
                        return;
                    }
                    // A visible entry means "other" was the last pick, so the typed text is
                    // returned instead of Coment. For example, picking "other" and typing "late"
                    // yields "late".
                    if (entryComentario.IsVisible)
                    {
                        TaskCompletionSource.TrySetResult(entryComentario.Text);
                        await PopupNavigation.Instance.RemovePageAsync(this);
                        ContinueAction = false;
                        return;
                    }
                    // For a preset choice, the result is the Text of the selected button.
                    TaskCompletionSource.TrySetResult(Coment);
                    await PopupNavigation.Instance.RemovePageAsync(this);
                    ContinueAction = false;
                }
            }
            catch (Exception ex)
            {
                // Navigation exceptions are swallowed here, and resetting the guard keeps the
                // accept button usable.
                ContinueAction = false;
            }
        }


        private void Button_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The sender's AutomationId selects the case. If the sender is not a Button, id is
                // null and the resulting exception is caught below.
                var id = sender as Button;
                switch (id.AutomationId)
                {
                    // Each case gives its own button the enabled style and the other five the
                    // disabled style, so only one appears selected. It also hides the entry.
                    case "time":

                        HasComent = true;
                        Coment = id.Text;
                        this.btn1.Style = Application.Current.Resources["buttonEnabled"] as Style;
                        this.btn2.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn3.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn4.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn5.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn6.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        entryComentario.IsVisible = false;
                        break;


                    case "noOrder":

                        HasComent = true;
                        Coment = id.Text;
                        this.btn2.Style = Application.Current.Resources["buttonEnabled"] as Style;
                        this.btn1.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn3.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn4.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn5.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn6.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        entryComentario.IsVisible = false;
                        break;

                    case "pay":

                        HasComent = true;
                        Coment = id.Text;
                        this.btn3.Style = Application.Current.Resources["buttonEnabled"] as Style;
                        this.btn2.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn1.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn4.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn5.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn6.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        entryComentario.IsVisible = false;
                        break;

                    case "conduct":

                        HasComent = true;
                        Coment = id.Text;
                        this.btn4.Style = Application.Current.Resources["buttonEnabled"] as Style;
                        this.btn2.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn3.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn1.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn5.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn6.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        entryComentario.IsVisible = false;
                        break;

                    case "health":

                        HasComent = true;
                        Coment = id.Text;
                        this.btn5.Style = Application.Current.Resources["buttonEnabled"] as Style;
                        this.btn2.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn3.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn4.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn1.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn6.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        entryComentario.IsVisible = false;
                        break;

                    // Leaves Coment unchanged and shows the entry, so accept returns the typed
                    // text. Picking a preset afterwards hides the entry again.
                    case "other":

                        HasComent = true;
                        this.btn6.Style = Application.Current.Resources["buttonEnabled"] as Style;
                        this.btn2.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn3.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn4.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn5.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        this.btn1.Style = Application.Current.Resources["buttonDisabled"] as Style;
                        entryComentario.IsVisible = true;
                        break;
                }

            }
            catch (Exception ex)
            {


            }
        }
}
        #endregion
}
