/*
 * Shows a five-star rating popup and hands the user's choice back to the caller as an awaitable
 * nullable integer. ShowDialog pushes the page and returns the task of one shared
 * TaskCompletionSource. Each star handler stores a rating of twice the star count, fills the stars
 * up to the tapped one and shows the continue button. Continue completes the task with the rating,
 * while close and OnDisappearing complete it with null. TrySetResult succeeds only once, so
 * whichever of these runs first decides the result, and later calls have no effect.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ValleTo.Views.PopUps
{

    public partial class PopUpCustomerRating : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Created once with the page and never replaced, so calling ShowDialog again on the same
        /// instance returns the task that is already completed.
        /// </summary>
        private TaskCompletionSource<int?> TaskCompletionSource = new TaskCompletionSource<int?>();
        /// <summary>
        /// Stays 0 until a star is tapped, and each tap overwrites the previous value.
        /// </summary>
        private int Rating;
        /// <summary>
        /// Set on the first continue tap, so further taps do not complete the task or remove the
        /// page again.
        /// </summary>
        private bool ContinueAction;
        /// <summary>
        /// Stops repeated close taps from removing the page twice while a removal is still pending.
        /// </summary>
        private bool CloseAction;
        //Constructor
        public PopUpCustomerRating()
        {
            InitializeComponent();
        }

        //Método ShowDialog para controlar la task.
        public Task<int?> ShowDialog()
        {
            // The push is not awaited, so the caller gets the task at once and it completes later
            // from a button or OnDisappearing.
            PopupNavigation.Instance.PushAsync(this);
            return TaskCompletionSource.Task;
        }
        //Método click que asigna un valor de 2 al rating.
        private void Star1_Tapped(object sender, EventArgs e)
        {
            try
            {
                btnContinue.IsVisible = true;
                // One star gives 1 × 2 = 2, and the other handlers follow the same rule up to 10.
                Rating = 2;

                // If a resource lookup throws, the empty catch swallows it, so Rating may already
                // be set while some stars keep their old text.
                star1.Text = (string)Application.Current.Resources["Star_Full"];
                star2.Text = (string)Application.Current.Resources["Star_Empty"];
                star3.Text = (string)Application.Current.Resources["Star_Empty"];
                star4.Text = (string)Application.Current.Resources["Star_Empty"];
                star5.Text = (string)Application.Current.Resources["Star_Empty"];
            }
            catch (Exception) { }
        }

        //Método click que asigna un valor de 4 al rating.
        private void Star2_Tapped(object sender, EventArgs e)
        {
            try
            {
                btnContinue.IsVisible = true;
                Rating = 4;

                star1.Text = (string)Application.Current.Resources["Star_Full"];
                star2.Text = (string)Application.Current.Resources["Star_Full"];
                star3.Text = (string)Application.Current.Resources["Star_Empty"];
                star4.Text = (string)Application.Current.Resources["Star_Empty"];
                star5.Text = (string)Application.Current.Resources["Star_Empty"];
            }
            catch (Exception) { }
        }

        //Método click que asigna un valor de 6 al rating.
        private void Star3_Tapped(object sender, EventArgs e)
        {
            try
            {
                btnContinue.IsVisible = true;
                Rating = 6;
                star1.Text = (string)Application.Current.Resources["Star_Full"];
                star2.Text = (string)Application.Current.Resources["Star_Full"];
                star3.Text = (string)Application.Current.Resources["Star_Full"];
                star4.Text = (string)Application.Current.Resources["Star_Empty"];
                star5.Text = (string)Application.Current.Resources["Star_Empty"];
            }
            catch (Exception) { }
        }

        //Método click que asigna un valor de 8 al rating.
        private void Star4_Tapped(object sender, EventArgs e)
        {
            try
            {
                btnContinue.IsVisible = true;
                // Four stars give 4 × 2 = 8, with only the fifth star left empty.
                Rating = 8;

                star1.Text = (string)Application.Current.Resources["Star_Full"];
                star2.Text = (string)Application.Current.Resources["Star_Full"];
                star3.Text = (string)Application.Current.Resources["Star_Full"];
                star4.Text = (string)Application.Current.Resources["Star_Full"];
                star5.Text = (string)Application.Current.Resources["Star_Empty"];
            }
            catch (Exception) { }
        }

        //Método click que asigna un valor de 10 al rating.
        private void Star5_Tapped(object sender, EventArgs e)
        {
            try
            {
                btnContinue.IsVisible = true;
                Rating = 10;
                star1.Text = (string)Application.Current.Resources["Star_Full"];
                star2.Text = (string)Application.Current.Resources["Star_Full"];
                star3.Text = (string)Application.Current.Resources["Star_Full"];
                star4.Text = (string)Application.Current.Resources["Star_Full"];
                star5.Text = (string)Application.Current.Resources["Star_Full"];
            }
            catch (Exception) { }
        }

        //Método click que cierra el popUp con su valor.
        private async void btnContinue_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ContinueAction)
                {
                    ContinueAction = true;
                    // The result is set before the page is removed, so the caller gets the rating
                    // and the null from OnDisappearing is then ignored.
                    TaskCompletionSource.TrySetResult(Rating);
                    await PopupNavigation.Instance.RemovePageAsync(this);
                }
            }
            catch (Exception)
            {
                // The flag stays set after a failure, so continue will not try again.
                ContinueAction = true;
            }
        }

        //Método click que cierra el popUp y envía como valor null.
        private async void btnClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!CloseAction)
                {
                    CloseAction = true;
                    // Removal comes before the null result here, but OnDisappearing also sets
                    // null, so the caller sees null either way.
                    await PopupNavigation.Instance.RemovePageAsync(this);
                    TaskCompletionSource.TrySetResult(null);
                }
            }
            catch (Exception)
            {
                // The flag is cleared after a failure so the user can tap close again.
                CloseAction = false;
            }
        }

        //Método que envía como valor null al usuario.
        protected override void OnDisappearing()
        {
            // Covers the page going away without either button. After continue or close has
            // completed the task, this call has no effect.
            TaskCompletionSource.TrySetResult(null);
            base.OnDisappearing();
        }
    }
}
