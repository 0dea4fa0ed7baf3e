/*
 * Drives the driver's home screen: it binds a HomeViewModel for the current order cards and keeps
 * a count of open, unassigned orders and services. Refreshes come from three sources: page
 * appearance, popup close events, and MessagingCenter messages. Each refresh downloads orders
 * through ApiCalls and rebuilds the card list or the counter. App.Page is shared state: it is set
 * to "Next" or "Menu" while those popups are open and back to "Home" when they close, and the
 * preassignment message is acted on only while it reads "Home". The constructor starts the GPS
 * service once per run, checks location permission and raises the launch event.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.DAO;
using ValleTo.Methods;
using ValleTo.Models;
using static ValleTo.Models.OrdersUI;
using static ValleTo.Models.Servicio;
using ValleTo.Services;
using ValleTo.ViewModels;
using ValleTo.ViewModels.Login;
using ValleTo.Views.LoginAccount;
using ValleTo.Views.Menu;
using ValleTo.Views.Orders;
using ValleTo.Views.PopUps;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace ValleTo.Views.Home
{
    public partial class HomeV4_2 : ContentPage
    {

        /// <summary>
        /// View model that is also the page's BindingContext; every visibility, color and
        /// order-card change on this page goes through it.
        /// </summary>
        private HomeViewModel _VM;
        /// <summary>
        /// Set while OpenNext pushes the next-orders popup, so a second tap during that await is
        /// ignored; cleared after the push or on exception.
        /// </summary>
        private bool OpenNextAction;
        /// <summary>
        /// Set when the menu is pushed and cleared only in Menu_Disappearing or on a push failure,
        /// so the menu cannot be pushed twice on top of itself.
        /// </summary>
        private bool MenuAction;
        /// <summary>
        /// Cleared in OnAppearing so the reload button always works again after returning to the
        /// page.
        /// </summary>
        private bool ReloadAction;
        private bool ChatListAction;
        private bool ShowReferencesAction;
        private bool ShowProductsAction;
        private bool OpenMapAction;
        private bool ShowFachadasAction;
        private bool ChangeEstatusAction;

        /// <summary>
        /// Open orders and services built by DownloadAnSetNextOrders; each download replaces the
        /// whole collection, and only its Count is shown, in numOrders.
        /// </summary>
        private ObservableCollection<NextOrderUI> Orders { get; set; } = new ObservableCollection<NextOrderUI>();

        private ICommand openNextCommand;
        /// <summary>
        /// Each command is created on first read and cached in its backing field, so bindings
        /// always get the same Command instance.
        /// </summary>
        public ICommand OpenNextCommand { get => openNextCommand ?? (openNextCommand = new Command(OpenNext)); }
        private ICommand orderSelectedCommand;
        public ICommand OrderSelectedCommand { get => orderSelectedCommand ?? (orderSelectedCommand = new Command(OrderSelected)); }
        private ICommand negocioCommand;
        public ICommand NegocioCommand { get => negocioCommand ?? (negocioCommand = new Command(NegocioSelected)); }
        private ICommand clientCommand;
        public ICommand ClientCommand { get => clientCommand ?? (clientCommand = new Command(ClientSelected)); }
        /// <summary>
        /// Set after PopUpNoAceptado is shown in OnAppearing, so that popup appears at most once
        /// per page instance.
        /// </summary>
        public bool popupNo;

        public HomeV4_2()
        {
            // InitializeComponent must run first, because GetNumMsjs and the message handlers
            // touch named elements such as indicatorChat and numOrders.
            InitializeComponent();
            BindingContext = _VM = new HomeViewModel();
            SubscribeToEvents();
            // ValidateUser runs synchronously; GetNumMsjs and validatePermission are async void
            // and run on without being awaited.
            ValidateUser();
            GetNumMsjs();
            validatePermission();
            DataApplication.FireLaunchedEvent(this);
        }

        /// <summary>
        /// Fire-and-forget push of the AccountDisavaible popup, used when the user's status is 2.
        /// </summary>
        private async void actveAccount()
        {
            await PopupNavigation.PushAsync(new AccountDisavaible(), true);
        }

        /// <summary>
        /// Awaits the view model's load, then on iOS turns scrolling off when fewer than two cards
        /// exist: 1 order gives Neither, 3 give Horizontal. Other platforms keep the orientation
        /// set in XAML.
        /// </summary>
        private async void LoadOrders()
        {
            await _VM.LoadOrders();
            if (Device.RuntimePlatform == "iOS")
            {
                if (_VM.Orders.Count < 2)
                {
                    scrollOrders.Orientation = ScrollOrientation.Neither;
                }
                else
                {
                    scrollOrders.Orientation = ScrollOrientation.Horizontal;
                }
            }
        }

        /// <summary>
        /// Uses Plugin.Permissions to read the LocationAlways status without prompting; any result
        /// other than Granted, including Unknown, passes false to UpdateDisponibilidad.
        /// </summary>
        public async void validatePermission()
        {
            var statusPermission = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationAlwaysPermission>();
            if (statusPermission != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
            {
                await UpdateDisponibilidad(false);
            }
        }

        /// <summary>
        /// GPSService is started only while DataApplication.ServiceRunning is false, so it starts
        /// once per app run across page instances. UserActive then mirrors MiUsuario.validado; a
        /// null DataUser or MiUsuario throws after the GPS start, and the exception is logged.
        /// </summary>
        private void ValidateUser()
        {
            try
            {
                if (!DataApplication.ServiceRunning)
                {
                    GPSService.Start();
                    DataApplication.ServiceRunning = true;
                }

                if (DataApplication.DataUser.MiUsuario.validado)
                {
                    DataApplication.UserActive = true;
                }
                else
                {
                    DataApplication.UserActive = false;
                }
            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "HomeV4_2", "ValidateUser"));
            }
        }

        /// <summary>
        /// All subscriptions use this page as subscriber. Handlers for "RefreshOrders",
        /// "UpdateIndicatorHome" and "OpenNextList" ignore the string sender and only trigger the
        /// matching refresh.
        /// </summary>
        private void SubscribeToEvents()
        {
            try
            {
                MessagingCenter.Subscribe<string>(this, "RefreshOrders", sender =>
                {
                    LoadOrders();
                });

                // Acts only while App.Page is "Home", so the message is dropped while the
                // next-orders list or the menu is open. DownloadPreasigned is discarded, not
                // awaited; it logs its own exceptions.
                MessagingCenter.Subscribe<string>(this, "RefreshOrdersPreasignacion", sender =>
                {
                    if (App.Page == "Home")
                    {
                        _ = DownloadPreasigned();
                        DownloadAnSetNextOrders();
                    }
                });

                MessagingCenter.Subscribe<Transaction<bool>>(this, "RefreshOrdersAcepted", async res =>
                {
                    // Every open popup is closed first (PopAllAsync throws when there is none). The
                    // check below then avoids duplicating an alert in case a PopUpAlert is pushed
                    // again in the meantime.
                    if (PopupNavigation.Instance.PopupStack.Count > 0)
                        await PopupNavigation.Instance.PopAllAsync(true);
                    // The alert text comes from res.Log, and res.Result picks Success (true) or
                    // Error (false).
                    PopUpAlert pop = new PopUpAlert(res.Log, res.Result ? PopUpAlert.TypeAlert.Success : PopUpAlert.TypeAlert.Error, "Cerrar");
                    if (PopupNavigation.Instance.PopupStack.ToList().Find(x => x.GetType() == typeof(PopUpAlert)) == null)
                        await PopupNavigation.Instance.PushAsync(pop, true);
                    // The cards are reloaded whether the accept succeeded or failed.
                    LoadOrders();
                });

                MessagingCenter.Subscribe<string>(this, "RemoveRouteByID", (idToRemove) =>
                {
                    try
                    {
                        // With no orderHelper, ?. yields null and the comparison is false for any
                        // non-null id, so nothing changes.
                        if (idToRemove == DataApplication.orderHelper?.idOrder.ToString())
                        {
                            DataApplication.orderHelper = null;
                        }
                    }
                    catch (Exception ex)
                    {
                        ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "HomeV4_2", "RemoveRouteByID"));
                    }
                });
                MessagingCenter.Subscribe<string>(this, "UpdateIndicatorHome", sender =>
                {
                    GetNumMsjs();
                });
                MessagingCenter.Subscribe<string>(this, "OpenNextList", sender =>
                {
                    DownloadOrdersAndSetPreasigna();
                });
            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "HomeV4_2", "SubscribeToEvents"));
            }
        }

        /// <summary>
        /// Downloads orders and services, replaces both local collections with them, then opens the
        /// next-orders list only when work is in progress but nothing is preassigned. Example: one
        /// order with accesibilidad 1, id_estatus 5 and PedidoAsignado false, with no assigned
        /// order and no service above status 1, opens the list. Any assigned order prevents it.
        /// </summary>
        private async Task DownloadPreasigned()
        {
            try
            {
                List<Pedido> resPedidos = new List<Pedido>();
                List<ServicioInfo> resServicios = new List<ServicioInfo>();
                var transPedidos = await ApiCalls.GetPedidos();
                var transServicios = await ApiCalls.GetServices();
                resPedidos = transPedidos.Result.Result;
                resServicios = transServicios.Result.Result;

                // Each local store is emptied and refilled, so it holds exactly the latest
                // download with no merging.
                OrdersDAO.Instance.Collection.DeleteAll();
                OrdersDAO.Instance.Collection.Insert(resPedidos);

                ServicesDAO.Instance.Collection.DeleteAll();
                ServicesDAO.Instance.Collection.Insert(resServicios);

                if (resPedidos == null && resServicios == null)
                {
                    return;
                }

                //IN PROGRESS
                Pedido pedidoInProgress = resPedidos.Find(p => p.accesibilidad.Equals(1) && (p.id_estatus == 5 || p.id_estatus == 6) && !p.PedidoAsignado);
                // For services, status 1 counts as in progress and any status above 1 counts as
                // preassigned.
                ServicioInfo serviceInprogress = resServicios.Find(s => s.id_estatus == 1);

                //PREASSIGNED
                List<Pedido> ordersPreasigned = resPedidos.Where(p => p.PedidoAsignado).ToList();
                List<ServicioInfo> servicesPreassigned = resServicios.Where(s => s.id_estatus > 1).ToList();

                if (pedidoInProgress != null || serviceInprogress != null)
                {
                    if (ordersPreasigned.Count == 0 && servicesPreassigned.Count == 0)
                    {

                        DownloadOrdersAndSetPreasigna();
                    }
                }

            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "HomeV4_2", "DownloadPreasigned"));
            }

        }
        /// <summary>
        /// Pushes the next-orders popup only if no NextOrdersv4_2 is already on the popup stack, so
        /// repeated messages do not stack duplicates. Handlers are attached before the push.
        /// App.Page becomes "Next" until NextOrders_Disappearing sets it back.
        /// </summary>
        private async void DownloadOrdersAndSetPreasigna()
        {
            try
            {

                if (PopupNavigation.Instance.PopupStack.ToList().Find(x => x.GetType() == typeof(NextOrdersv4_2)) == null)
                {
                    var r = new NextOrdersv4_2();
                    r.Animation = Methods.Methods.AnimationPageFromBottom();
                    r.Disappearing += NextOrders_Disappearing;
                    r.acept += NextOrders_acept;
                    App.Page = "Next";
                    await PopupNavigation.Instance.PushAsync(r, true);
                }
            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "HomeV4_2", "DownloadOrdersAndSetPreasigna"));
            }

        }
        /// <summary>
        /// The chat indicator changes only when both the transport call and the inner result
        /// succeed. A count above zero shows it, zero hides it, and a failure leaves it as it was.
        /// </summary>
        private async void GetNumMsjs()
        {
            try
            {
                var TransMsjs = await ApiCalls.GetNumMsjs();
                if (TransMsjs.IsSuccess() && TransMsjs.Result.IsSuccess())
                {
                    if (TransMsjs.Result.Result > 0)
                    {
                        indicatorChat.IsVisible = true;
                    }
                    else
                    {
                        indicatorChat.IsVisible = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "HomeV4_2", "GetNumMsjs"));
            }
        }

        /// <summary>
        /// Left tab: LeftButtonText picks which data section is shown, "Recolección" or "Negocio".
        /// Any other text leaves the sections unchanged, but the colors still switch: left tab
        /// green with white text, right tab transparent with green text.
        /// </summary>
        private void NegocioSelected(object obj)
        {
            try
            {
                if (_VM.LeftButtonText == "Recolección")
                {
                    _VM.ShowDataNegocio = false;
                    _VM.ShowDataClient = false;
                    _VM.ShowDataEntrega = false;
                    _VM.ShowDataRecoleccion = true;
                }
                else if (_VM.LeftButtonText == "Negocio")
                {
                    _VM.ShowDataNegocio = true;
                    _VM.ShowDataClient = false;
                    _VM.ShowDataEntrega = false;
                    _VM.ShowDataRecoleccion = false;
                }
                _VM.BackGroundStack = (Color)Application.Current.Resources["Green"];
                _VM.TextColor = Color.White;
                _VM.BackGroundStackClient = Color.Transparent;
                _VM.TextColorClient = (Color)Application.Current.Resources["Green"];
            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "HomeV4_2", "NegocioSelected"));
            }
        }

        /// <summary>
        /// Mirror of NegocioSelected for the right tab, switching on RightButtonText between
        /// "Entrega" and "Cliente" and swapping the same four color properties the other way.
        /// </summary>
        private void ClientSelected(object obj)
        {
            try
            {

                if (_VM.RightButtonText == "Entrega")
                {
                    _VM.ShowDataNegocio = false;
                    _VM.ShowDataClient = false;
                    _VM.ShowDataEntrega = true;
                    _VM.ShowDataRecoleccion = false;
                }
                else if (_VM.RightButtonText == "Cliente")
                {
                    _VM.ShowDataNegocio = false;
                    _VM.ShowDataClient = true;
                    _VM.ShowDataEntrega = false;
                    _VM.ShowDataRecoleccion = false;
                }
                _VM.BackGroundStackClient = (Color)Application.Current.Resources["Green"];
                _VM.TextColorClient = Color.White;
                _VM.BackGroundStack = Color.Transparent;
                _VM.TextColor = (Color)Application.Current.Resources["Green"];
            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "HomeV4_2", "ClientSelected"));
            }
        }

        private async void OpenNext(object obj)
        {
            try
            {
                // Unlike validatePermission, this uses Xamarin.Essentials and may prompt the user
                // for LocationAlways.
                var check = await Methods.Methods.RequestPermission<Permissions.LocationAlways>();
                if (check == Xamarin.Essentials.PermissionStatus.Granted)
                {
                    if (!OpenNextAction)
                    {
                        OpenNextAction = true;
                        App.Page = "Next";
                        var nextOrders = new NextOrdersv4_2();
                        nextOrders.Animation = Methods.Methods.AnimationPageFromBottom();
                        await PopupNavigation.Instance.PushAsync(nextOrders, true);
                        // Both handlers are attached only after the push has completed.
                        nextOrders.acept += NextOrders_acept;
                        nextOrders.Disappearing += NextOrders_Disappearing;
                        OpenNextAction = false;
                    }
                }
                else
                {
                    // DisplayAlert returns true for "Ir a configuración", which opens the app's
                    // settings page through the platform IAppSettings service.
                    if (await Application.Current.MainPage.DisplayAlert("Aviso", "Para usar esta función necesitas cambiar permisos de ubicación a \n \"Usar Siempre\".", "Ir a configuración", "Ahora no"))
                    {
                        DependencyService.Get<Interfaces.IAppSettings>().OpenAppSettings();
                    }
                    // Returning here skips the counter refresh below; on the granted path,
                    // including after a caught exception, the refresh still runs.
                    return;
                }
            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "HomeV4_2", "OpenNext"));
                OpenNextAction = false;
            }
            DownloadAnSetNextOrders();
        }

        /// <summary>
        /// Waits two seconds once and then reloads the cards; returning false stops the timer after
        /// its first tick.
        /// </summary>
        private void NextOrders_acept(OrderHelperHome orderHelperHome)
        {
            Device.StartTimer(TimeSpan.FromSeconds(2), () =>
            {
                LoadOrders();
                return false;
            });
        }

        private void NextOrders_Disappearing(object sender, EventArgs e)
        {
            // Shows the current count right away; DownloadAnSetNextOrders replaces it when its
            // download finishes.
            numOrders.Text = $"{Orders.Count}";
            // Restores "Home" so the preassignment message is handled again.
            App.Page = "Home";
            GetNumMsjs();
            DownloadAnSetNextOrders();
            LoadOrders();
        }

        /// <summary>
        /// Each appearance resets App.Page and the reload flag, then starts three refreshes without
        /// awaiting any of them.
        /// </summary>
        protected override async void OnAppearing()
        {
            App.Page = "Home";
            ReloadAction = false;
            LoadOrders();
            GetNumMsjs();
            DownloadAnSetNextOrders();
            base.OnAppearing();
            // An unvalidated user gets PopUpNoAceptado, naming their branch, once per page
            // instance.
            if (DataApplication.DataUser.MiUsuario.validado == false && popupNo == false)
            {
                await PopupNavigation.PushAsync(new PopUpNoAceptado(DataApplication.DataUser.Sucursal.sucursal));
                popupNo = true;
            }
        }

        /// <summary>
        /// Shows a loader popup, then builds one card per unassigned order (PedidoAsignado false)
        /// and per service with id_estatus below 2. A failed call leaves that kind empty without
        /// stopping the other. Example: 2 unassigned orders and 1 service at status 1 set numOrders
        /// to "3".
        /// </summary>
        public async void DownloadAnSetNextOrders()
        {
            var loader = Methods.Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader, true);
                List<Pedido> orders = new List<Pedido>();
                List<ServicioInfo> services = new List<ServicioInfo>();
                ObservableCollection<NextOrderUI> ordersUI = new ObservableCollection<NextOrderUI>();
                var transOrders = await ApiCalls.GetPedidos();
                if (transOrders.IsSuccess())
                    orders = transOrders.Result.Result.Where(p => !p.PedidoAsignado).ToList();

                var transServices = await ApiCalls.GetServices();
                if (transServices.IsSuccess())
                    services = transServices.Result.Result.Where(s => s.id_estatus < 2).ToList();
                foreach (var o in orders)
                {
                    // Order cards always use IdType 1 and type "Reparto".
                    ordersUI.Add(new NextOrderUI
                    {
                        IdOrder = o.ID,
                        IdType = 1,
                        Title = $"Pedido {o.ID}",
                        TitleType = $"<strong style=\"color:black\">Tipo:</strong> Reparto",
                        Address = $"<strong style=\"color:black\">Dirección:</strong> {o.direccion}",
                        idClient = o.id_cliente,
                        CreationDate = $"{o.fechaCreacion.ToLocalTime():dd/MM/yyyy} {Convert.ToDateTime(o.horaRecoleccion.ToString()):HH':'mm}"
                    });
                }

                foreach (var s in services)
                {
                    // A service card takes id_tipo_servicio as IdType; 2 shows "Compra" and any
                    // other value shows "Envío". The address is street, exterior number and
                    // colonia of DireccionOrigen.
                    ordersUI.Add(new NextOrderUI
                    {
                        IdOrder = s.id_servicio,
                        Title = $"Favor {s.id_servicio}",
                        IdType = s.id_tipo_servicio,
                        TitleType = s.id_tipo_servicio.Equals(2) ? "<strong style=\"color:black\">Tipo:</strong> Compra" : "<strong style=\"color:black\">Tipo:</strong> Envío",
                        Address = "<strong style=\"color:black\">Dirección:</strong> " + s.DireccionOrigen.calle + " " + s.DireccionOrigen.numeroExterior + " " + s.DireccionOrigen.colonia,
                        idClient = s.id_cliente,
                        CreationDate = $"{s.fechaCreacion.ToLocalTime():dd/MM/yyyy}"
                    });
                }
                Orders = ordersUI;

                numOrders.Text = $"{Orders.Count}";
                // The loader is removed before the status check, so the AccountDisavaible popup
                // for status 2 is not covered by it.
                await PopupNavigation.Instance.RemovePageAsync(loader, true);
                if (DataApplication.DataUser.MiUsuario.status == 2)
                {
                    actveAccount();
                }
            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "HomeV4_2", "DownloadAnSetNextOrders"));
                // The exception may come after the loader was already removed, so it is removed
                // only if it is still on the popup stack.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
            }
        }

        /// <summary>
        /// LoadOrders is async void and returns at its first await, so both flags are reset before
        /// the reload finishes.
        /// </summary>
        private void btnReload_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ReloadAction)
                {
                    ReloadAction = true;
                    LoadOrders();
                    ReloadAction = false;
                    ChangeEstatusAction = false;
                }
            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + " " + ex.StackTrace, "HomeV4_2.xaml.cs", "btnReload_Clicked"));
                ReloadAction = false;
            }
        }

        private async void btnMenu_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!MenuAction)
                {
                    MenuAction = true;
                    var menu = new Menu.Menu();
                    menu.Animation = Methods.Methods.AnimationPageFromLeft();
                    await PopupNavigation.Instance.PushAsync(menu, true);
                    // App.Page is set to "Menu" only after the push completes; the handlers are
                    // attached after that.
                    App.Page = "Menu";
                    menu.Disappearing += Menu_Disappearing;
                    menu.ExitAppEvent += Menu_ExitAppEvent;
                    menu.acept += Menu_acept;
                }
            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "HomeV4_2", "btnMenu_Clicked"));
                MenuAction = false;             
            }

        }

        /// <summary>
        /// An order followed or accepted from the menu's lists becomes the one shown; LoadOrders
        /// selects it once it is listed.
        /// </summary>
        private void Menu_acept(OrderHelperHome orderHelperHome)
        {
            DataApplication.orderHelper = orderHelperHome;
            LoadOrders();
        }

        private async void Menu_ExitAppEvent()
        {
            // After the menu's logout the app goes back to Login.
            Methods.Methods.CloseSesion();
        }

        private void Menu_Disappearing(object sender, EventArgs e)
        {
            // Clearing the flag lets the menu be opened again. The chat indicator is refreshed
            // because the menu may have changed the unread count.
            MenuAction = false;
            GetNumMsjs();
        }
    }
}
