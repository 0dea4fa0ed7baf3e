/*
 * Shows the side-menu popup for a courier account. It opens the profile and the in-progress,
 * upcoming and past-order screens, logs the user out, and switches whether the user is taking
 * orders. The constructor binds MenuCommand to MenuTapped and runs ValidateUser, which sets the
 * availability button from the cached user and DataApplication.UserActive. The flags
 * DataApplication.UserActive and DataApplication.ServiceRunning are kept in step with the server's
 * availability and with GPSService being started or stopped. Local boolean flags keep a second tap
 * from starting the same action while one is still running.
 */
#pragma warning disable XDE0002 // Loading an XML document with DTD or XSD may expose your application to the XML External Entity attacks
#pragma warning disable XLOC0006 // This element could be localized.
using LiteDB;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.DAO;
using ValleTo.Interfaces;
using ValleTo.Models;
using static ValleTo.Models.OrdersUI;
using ValleTo.Services;
using ValleTo.ViewModels;
using ValleTo.ViewModels.CommonObservables.Popup;
using ValleTo.Views.PopUps;
using ValleTo.Views.LoginAccount;
using ValleTo.Views.Orders;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static ValleTo.ViewModels.MenuViewModel;

namespace ValleTo.Views.Menu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Menu : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Set while a menu option is being handled, so repeated taps on menu items are ignored
        /// until it is cleared.
        /// </summary>
        bool MenuAction = false;
        /// <summary>
        /// Set while a logout is in progress. It is cleared only when the logout fails or throws,
        /// so after a successful logout this menu never logs out again.
        /// </summary>
        bool CloseSesionAction = false;
        /// <summary>
        /// Set while an availability change is being sent, so extra taps on the availability frame
        /// are ignored.
        /// </summary>
        bool UpdateDisAction = false;
        public delegate void AceptOrderDelegate(OrderHelperHome orderHelperHome);
        /// <summary>
        /// Raised with the order that an in-progress or upcoming-orders page reports through its
        /// own acept event. A subscriber to the menu therefore hears about orders accepted on pages
        /// opened from here.
        /// </summary>
        public event AceptOrderDelegate acept;
        public ICommand MenuCommand { get; set; }
        private MenuViewModel _ViewModel;
        public Menu()
        {
            InitializeComponent();
            lblVersion.Text = $"Versión {Xamarin.Essentials.AppInfo.VersionString}";
            MenuCommand = new Command(MenuTapped);
            // The view model is kept in _ViewModel as well as the binding context, so code-behind
            // can reach it directly.
            BindingContext = _ViewModel = new MenuViewModel();
            ValidateUser();
        }
        private async void ValidateUser()
        {
            try
            {
                var Usuario = DataApplication.DataUser.MiUsuario;
                // A status of 2 closes this menu once it appears and shows the account-unavailable
                // page. Nothing else in the menu is set up in that case.
                if (Usuario.status == 2)
                {
                    // The page cannot be removed from the popup stack until it has been pushed, so
                    // the redirect waits for Appearing. It runs on every appearance of this
                    // instance.
                    Appearing += async (s, e) =>
                    {
                        try
                        {
                            await PopupNavigation.Instance.RemovePageAsync(this, true);
                            await PopupNavigation.PushAsync(new AccountDisavaible(), true);
                        }
                        catch (Exception)
                        {
                        }
                    };
                    return;
                }
                else if (!Usuario.validado)
                {
                    // An unvalidated user gets the availability frame disabled and dimmed to half
                    // opacity. The icon and label keep their XAML defaults.
                    frameDisp.IsEnabled = false;
                    frameDisp.Opacity = 0.5;
                    return;
                }
                // The button offers the opposite of the current state. An active user sees Pause,
                // "Pausar Pedidos"; an inactive user sees Play, "Reanudar Pedidos".
                if(DataApplication.UserActive)
                {
                    imageDisp.Source = "Pause.png";
                    lblDisp.Text = "Pausar Pedidos";
                }
                else
                {
                    imageDisp.Source = "Play.png";
                    lblDisp.Text = "Reanudar Pedidos";
                }
                frameDisp.IsEnabled = true;
                frameDisp.Opacity = 1;
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Runs when a menu item is tapped, with the tapped item's MenuModel as the parameter. It
        /// chooses a destination by idModulo; an id outside 1–4 does nothing and just clears
        /// MenuAction.
        /// </summary>
        private async void MenuTapped(object obj)
        {
            try
            {
                if (!MenuAction)
                {
                    MenuAction = true;
                    var OptionSelected = obj as MenuModel;
                    if (OptionSelected == null)
                    {
                        MenuAction = false;
                        return;
                    }
                    switch (OptionSelected.idModulo)
                    {
                        //Mi cuenta
                        case 1:
                            PopupNavigation.Instance.RemovePageAsync(this, true);
                            await Navigation.PushAsync(new Profile());
                            MenuAction = false;
                            break;
                        //Pedidos activos
                        case 2:
                            await PopupNavigation.Instance.RemovePageAsync(this, true);
                            var Order = new InProgressOrders();
                            App.Page = "InProgress";
                            // The child page's acceptance is forwarded to this menu's acept event.
                            // This only has effect if someone subscribed to acept before this
                            // point.
                            Order.acept += async (OrderHelperHome orderHelperHome) => acept?.Invoke(orderHelperHome);
                            await Navigation.PushPopupAsync(Order, true);
                            break;
                        //Proximos pedidos
                        case 3:
                            await PopupNavigation.Instance.RemovePageAsync(this, true);
                            var OrdersV = new NextOrdersv4_2();
                            App.Page = "Next";
                            // The upcoming-orders popup is given a slide-from-bottom animation
                            // before it is pushed.
                            OrdersV.Animation = Methods.Methods.AnimationPageFromBottom();
                            OrdersV.acept += async (OrderHelperHome orderHelperHome) => acept?.Invoke(orderHelperHome);
                            await Navigation.PushPopupAsync(OrdersV, true);
                            break;
                        //Pedidos del dia
                        case 4:
                            await PopupNavigation.Instance.RemovePageAsync(this, true);
                            var PastOrders = new PastOrders();
                            await PopupNavigation.Instance.PushAsync(PastOrders, true);
                            // The handler is attached after the page has been pushed, so it fires
                            // when the past-orders page closes.
                            PastOrders.Disappearing += PastOrders_Disappearing;
                            break;
                    }
                    MenuAction = false;
                }
            }
            catch (Exception ex)
            {
                MenuAction = false;
            }
        }
        /// <summary>
        /// Clears the menu guard when the past-orders popup disappears.
        /// </summary>
        private void PastOrders_Disappearing(object sender, EventArgs e)
        {
            MenuAction = false;
        }
        public delegate void ExitApp();
        /// <summary>
        /// Raised only after a successful server logout and after the local session collection has
        /// been cleared, so the host can leave the signed-in area.
        /// </summary>
        public event ExitApp ExitAppEvent;
        /// <summary>
        /// Guards the pending-orders check so a second tap during the alert returns at once.
        /// </summary>
        bool closeDialog = false;
        private async void CloseSesion_Tapped(object sender, EventArgs e)
        {
            if (closeDialog)
            {
                return;
            }
            closeDialog = true;

            // Logout is refused if any locally stored order has PedidoAsignado equal to true. In
            // that case an error alert is shown and the menu stays open.
            if (OrdersDAO.Instance.Collection.Exists(Query.EQ("PedidoAsignado", true)))
            {
                await PopUpAlert.Show("Recuerda, debes completar todos tus pedidos antes de cerrar sesión.", "Aceptar", PopUpAlert.TypeAlert.ERROR);
                closeDialog = false;
                return;
            }

            closeDialog = false;

            var loader = Methods.Methods.Loader();
            try
            {
                if (!CloseSesionAction)
                {
                    CloseSesionAction = true;
                    // The menu is closed first and a loader popup is pushed, so the loader covers
                    // the server call.
                    await PopupNavigation.Instance.RemovePageAsync(this, true);
                    await PopupNavigation.Instance.PushAsync(loader, true);
                    // The server logout is sent the cached user's email and password.
                    var Transaction = await ApiCalls.LogOut(new LogOut
                    {
                        correo = DataApplication.DataUser.MiUsuario.usuario.correo,
                        contraseña = DataApplication.DataUser.MiUsuario.usuario.contraseña
                    });
                    if (Transaction.IsSuccess())
                    {
                        // The local session is deleted only on success. If the logout fails, the
                        // user stays signed in locally and can try again.
                        SesionDAO.Instance.Collection.DeleteAll();
                        var Sesion = SesionDAO.Instance.Collection.FindAll().ToList();
                        await Navigation.RemovePopupPageAsync(loader, true);
                        ExitAppEvent?.Invoke();
                        // Location tracking is stopped only if it was running, and the shared flag
                        // is updated to match.
                        if (DataApplication.ServiceRunning)
                        {
                            GPSService.Stop();
                            DataApplication.ServiceRunning = false;
                        }
                    }
                    else
                    {
                        CloseSesionAction = false;
                        await Navigation.RemovePopupPageAsync(loader, true);
                    }
                }
            }
            catch (Exception ex)
            {
                CloseSesionAction = false;
                // The loader may not be on the stack yet if the exception came earlier, so it is
                // removed only if present.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await Navigation.RemovePopupPageAsync(loader, true);
                }
            }
        }
        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            try
            {
                if (e.Direction == SwipeDirection.Left)
                {
                    // A left swipe closes the menu only on iOS. On other platforms the swipe is
                    // ignored.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        PopupNavigation.Instance.RemovePageAsync(this, true);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Asks the server to set the user's availability for the first vehicle marked activo. It
        /// returns true only when the call succeeds and its payload result is also true. Any
        /// exception, including none of the vehicles being active, yields false.
        /// </summary>
        private async Task<bool> UpdateDisponibilidad(bool disponibility)
        {
            try
            {
                var Transaction = await ApiCalls.UpdateDisponibility(disponibility, DataApplication.DataUser.Vehiculos.Find(x => x.activo).ID);
                return Transaction.IsSuccess() && Transaction.Result.Result;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            var loader = Methods.Methods.Loader();
            // Location-always permission is requested on every tap, before any of the other
            // checks.
            var status = await Methods.Methods.RequestPermission<Xamarin.Essentials.Permissions.LocationAlways>();
            try
            {
                var Usuario = DataApplication.DataUser.MiUsuario;
                if (Usuario.status == 2)
                {
                    // A status of 2 closes the top popup and shows the account-unavailable page.
                    // This matches the redirect in ValidateUser.
                    await PopupNavigation.PopAsync(true);
                    await PopupNavigation.PushAsync(new AccountDisavaible(), true);
                    return;
                }
                else if (status != Xamarin.Essentials.PermissionStatus.Granted)
                {
                    // Without granted permission the availability is not changed. The user may
                    // open the app settings to grant it.
                    bool answer = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Aviso", "Necesitamos tu ubicación para poder asignarte pedidos.", "Ir a configuración", "Ahora no");
                    if (answer)
                    {
                        DependencyService.Get<IAppSettings>().OpenAppSettings();
                    }
                    return;
                }
                if (!UpdateDisAction)
                {
                    UpdateDisAction = true;
                    await PopupNavigation.Instance.PushAsync(loader, true);
                    // This toggles the current state. Example: with UserActive true, false is
                    // sent; on success the button switches to Play, GPS stops and UserActive
                    // becomes false. On failure the icon, service and flag all stay as they were.
                    if (DataApplication.UserActive)
                    {
                        var Success = await UpdateDisponibilidad(false);
                        if (Success)
                        {
                            imageDisp.Source = "Play.png";
                            lblDisp.Text = "Reanudar Pedidos";
                            if (DataApplication.ServiceRunning)
                            {
                                GPSService.Stop();
                                DataApplication.ServiceRunning = false;
                            }
                            DataApplication.UserActive = false;
                        }
                    }
                    else
                    {
                        var Success = await UpdateDisponibilidad(true);
                        if (Success)
                        {
                            imageDisp.Source = "Pause.png";
                            lblDisp.Text = "Pausar Pedidos";
                            if (!DataApplication.ServiceRunning)
                            {
                                GPSService.Start();
                                DataApplication.ServiceRunning = true;
                            }
                            DataApplication.UserActive = true;
                        }
                    }
                    UpdateDisAction = false;
                    // The loader is removed whether or not the server accepted the change.
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
            }
            catch (Exception ex)
            {
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
            }
        }
        /// <summary>
        /// Turns availability on without a loader or the UpdateDisAction guard. It updates the
        /// button, starts GPSService if needed and sets UserActive, but only when the server
        /// confirms.
        /// </summary>
        public async void activar()
        {
            var Success = await UpdateDisponibilidad(true);
            if (Success)
            {
                imageDisp.Source = "Pause.png";
                lblDisp.Text = "Pausar Pedidos";
                if (!DataApplication.ServiceRunning)
                {
                    GPSService.Start();
                    DataApplication.ServiceRunning = true;
                }
                DataApplication.UserActive = true;
            }
        }
        /// <summary>
        /// Mirrors activar: it sends false and, on confirmation, shows Play, stops GPSService if it
        /// is running and clears UserActive.
        /// </summary>
        public async void desactivar()
        {
            var Success = await UpdateDisponibilidad(false);
            if (Success)
            {
                imageDisp.Source = "Play.png";
                lblDisp.Text = "Reanudar Pedidos";
                if (DataApplication.ServiceRunning)
                {
                    GPSService.Stop();
                    DataApplication.ServiceRunning = false;
                }
                DataApplication.UserActive = false;
            }
        }
    }
}
