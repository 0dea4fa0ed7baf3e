/*
 * Shows a popup page of past orders filtered by date, with quick buttons for today, the current
 * Monday-to-Sunday week and the current month, plus a custom start and end pick run by the search
 * button. Each filter passes yyyy-MM-dd strings to the view model's SetOrders. The last quick
 * filter used is marked by swapping button styles from the app resources. The view-more command
 * opens a products popup for one order. Boolean flags block repeated taps while a close, open or
 * search is still running.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Windows.Input;
using static ValleTo.Models.OrdersUI;
using ValleTo.ViewModels;
using ValleTo.Views.PopUps;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.Orders
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PastOrders : PopupPage
    {
        #region Atributos
        /// <summary>
        /// Created in the constructor and also set as BindingContext, so the XAML bindings and the
        /// handlers share one instance.
        /// </summary>
        private PastOrdersViewModels _ViewModel;
        private bool CloseAction = false;
        /// <summary>
        /// Stays true while a products popup is open; only the popup's Disappearing event or an
        /// exception clears it, so a second tap cannot stack another popup.
        /// </summary>
        private bool OpenAction = false;
        private bool SearchAction = false;
        private System.Windows.Input.ICommand viewMorePast;
        #endregion

        #region Commands
        /// <summary>
        /// Created lazily on first read and then reused, so bindings always get the same Command.
        /// </summary>
        public ICommand ViewMorePast => viewMorePast ?? (viewMorePast = new Command(OpenViewMorePast));

        private async void OpenViewMorePast(object obj)
        {
            try
            {
                if (!OpenAction)
                {
                    OpenAction = true;
                    // If the argument is not a PastOrderUI, order is null and reading its field
                    // throws; the catch clears OpenAction.
                    var order = obj as PastOrderUI;
                    PopUpProductsOrders productsPage;
                    // Service type 1 shows the order's products; types 2 and 3 show its articles.
                    if (order.idTipoServicio == 1)
                    {
                        productsPage = new PopUpProductsOrders(order.ProductosList);
                        await PopupNavigation.Instance.PushAsync(productsPage);
                        // The handler is attached after the push completes and clears OpenAction
                        // once the popup closes.
                        productsPage.Disappearing += ProductsPage_Disappearing;
                    }
                    else if (order.idTipoServicio == 2 || order.idTipoServicio == 3)
                    {
                        productsPage = new PopUpProductsOrders(order.ArticulosList);
                        await PopupNavigation.Instance.PushAsync(productsPage);
                        productsPage.Disappearing += ProductsPage_Disappearing;
                    }
                }

            }
            catch (Exception ex)
            {
                OpenAction = false;
            }
        }

        private void ProductsPage_Disappearing(object sender, EventArgs e)
        {
            this.OpenAction = false;
        }
        #endregion

        #region Constructors
        public PastOrders()
        {
            InitializeComponent();
            BindingContext = _ViewModel = new PastOrdersViewModels();
        }

        #endregion

        #region Methods
        /// <summary>
        /// Obtener los días de la semana
        /// </summary>
        /// <returns></returns>
        private (DateTime start, DateTime end) GetRangeWeek()
        {
            // current day of week (0 = Sunday, 6 = Saturday)
            DayOfWeek currentDay = DateTime.Now.DayOfWeek;

            // get Monday (shift Sunday down by 7)
            var daysToMinus = 1 - (int)currentDay;
            // Sunday (0) gives 1, which would point forward to the coming Monday, so it is moved
            // back a week: 1 - 7 = -6. Wednesday (3) gives -2, the Monday two days earlier.
            if (daysToMinus > 0)
            {
                daysToMinus = daysToMinus - 7;
            }
            DateTime startRange = DateTime.Now.AddDays(daysToMinus);

            //Domingo
            var daysToAdd = 0 - (int)currentDay;

            // Only Sunday gives 0 and stays today; Wednesday gives -3, plus 7 is 4, the coming
            // Sunday.
            if (daysToAdd < 0)
            {
                daysToAdd = daysToAdd + 7;
            }

            // Both ends keep the current time of day, but callers format them as dates only, so
            // the time does not reach SetOrders.
            DateTime endRange = DateTime.Now.AddDays(daysToAdd);
            return (startRange, endRange);

        }

        private (DateTime start, DateTime end) GetRangeMonth()
        {
            var thisMonth = DateTime.Now;
            var startRange = new DateTime(thisMonth.Year, thisMonth.Month, 1);
            // Going one month forward from day 1 and then back one day gives the month's last day,
            // for example day 30 in a 30-day month.
            var endRange = startRange.AddMonths(1).AddDays(-1);
            return (startRange, endRange);
        }
        #endregion

        #region Events
        private void btnTodayPast_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Today is passed alone, with null as the end date.
                _ViewModel.SetOrders(DateTime.Now.ToString("yyyy-MM-dd"), null);
                btnTodayPast.Style = (Style)Application.Current.Resources["buttonEnabled"];
                btnWeekPast.Style = (Style)Application.Current.Resources["buttonDisabled2"];
                btnMonthPast.Style = (Style)Application.Current.Resources["buttonDisabled2"];

            }
            catch (Exception ex)
            {
            }
        }

        private void btnWeekPast_Clicked(object sender, EventArgs e)
        {
            try
            {
                var (start, end) = GetRangeWeek();
                _ViewModel.SetOrders(start.ToString("yyyy-MM-dd"), end.ToString("yyyy-MM-dd"));

                btnTodayPast.Style = (Style)Application.Current.Resources["buttonDisabled2"];
                btnWeekPast.Style = (Style)Application.Current.Resources["buttonEnabled"];
                btnMonthPast.Style = (Style)Application.Current.Resources["buttonDisabled2"];

            }
            catch (Exception ex)
            {
            }
        }
        private async void btnClose_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The flag blocks a second removal of this page while the first is still being
                // awaited.
                if (!CloseAction)
                {
                    CloseAction = true;
                    await PopupNavigation.Instance.RemovePageAsync(this);
                    CloseAction = false;
                }

            }
            catch (Exception ex)
            {
                CloseAction = false;
            }
        }

        private void btnMonthPast_Clicked(object sender, EventArgs e)
        {
            try
            {
                var result = GetRangeMonth();
                _ViewModel.SetOrders(result.start.ToString("yyyy-MM-dd"), result.end.ToString("yyyy-MM-dd"));
                btnTodayPast.Style = (Style)Application.Current.Resources["buttonDisabled2"];
                btnWeekPast.Style = (Style)Application.Current.Resources["buttonDisabled2"];
                btnMonthPast.Style = (Style)Application.Current.Resources["buttonEnabled"];

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Picking a date starts a custom range, so none of the quick filters stays marked; the
        /// search button runs it.
        /// </summary>
        private void calendarDate_DateSelected(object sender, DateChangedEventArgs e)
        {
            try
            {
                btnTodayPast.Style = (Style)Application.Current.Resources["buttonDisabled2"];
                btnWeekPast.Style = (Style)Application.Current.Resources["buttonDisabled2"];
                btnMonthPast.Style = (Style)Application.Current.Resources["buttonDisabled2"];
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// If the start is after the end, an error popup is shown and nothing is loaded. The flag
        /// is cleared on every exit path, so search can be run again.
        /// </summary>
        private async void btnSearch_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!SearchAction)
                {
                    SearchAction = true;
                    var start = calendarStart.Date;
                    var end = calendarEnd.Date;
                    if (start > end)
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("La fecha de inicio no puede ser mayor a la final",
                                        PopUpAlert.TypeAlert.ERROR,
                                        "Cerrar"));
                        SearchAction = false;
                        return;
                    }
                    _ViewModel.SetOrders(start.ToString("yyyy-MM-dd"), end.ToString("yyyy-MM-dd"));
                    SearchAction = false;
                }
            }
            catch (Exception ex)
            {
                SearchAction = false;
            }
        }
        #endregion
    }
}
