using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Lottie.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpLocationMessage : PopupPage
    {
        bool CancelAction = false;
        bool PermitirAction = false;
        /// <summary>
        /// One source per instance, so each popup reports a single result.
        /// </summary>
        TaskCompletionSource<bool> TaskCompletionSource = new TaskCompletionSource<bool>();

        public PopUpLocationMessage()
        {
            InitializeComponent();
        }

        private void btnPermitir_Clicked(object sender, EventArgs e)
        {
            // Guards against a second tap while the click handler is running.
            if (!PermitirAction)
            {
                PermitirAction = true;
                // The result is set before the page is removed, so the caller sees true; the
                // OnDisappearing that follows cannot overwrite it because a completed source
                // ignores TrySetResult.
                TaskCompletionSource.TrySetResult(true);
                PopupNavigation.Instance.RemovePageAsync(this, true);
                PermitirAction = false;
            }
        }

        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <returns>The dialog.</returns>
        public Task<bool> ShowDialog()
        {
            // The push is not awaited; the returned task completes only when the driver presses
            // continue (true) or the page disappears any other way (false).
            PopupNavigation.Instance.PushAsync(this, true);
            return TaskCompletionSource.Task;
        }

        protected override void OnDisappearing()
        {
            // User clicked the back button, triggering the 'OnDisappearing' event, before clicking
            // on one of the buttons. In this case, we need to set the result to 'false'. If the result is set a second time,
            // nothing will happen, so it's safe to call this line every time the dialog disappears.
            TaskCompletionSource.TrySetResult(false);
            base.OnDisappearing();
        }
    }
}
