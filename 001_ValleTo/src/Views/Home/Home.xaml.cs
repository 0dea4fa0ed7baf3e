/*
 * Code-behind for the home map screen. The constructor sets up a command and the map, starts the
 * GPS service once per app run through a shared flag, styles the availability button from the
 * user's validation state, and subscribes to MessagingCenter messages. Those messages drive the
 * refreshes. Orders and services are downloaded through ApiCalls, written into the OrdersDAO and
 * ServicesDAO collections and mirrored into the Pedidos and Servicios fields. The stored data then
 * either goes to SelectActionOrder or decides whether the NextOrders popup opens. Map pins and
 * polylines carry an OrderHelperHome in their Tag, which lets removal match them by order id and
 * tells order pins apart from the courier position pin.
 */
using LeoJHarris.FormsPlugin.Abstractions;
using Lottie.Forms;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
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
using ValleTo.Views.MapClasses;
using ValleTo.Views.Orders;
using ValleTo.Views.PopUps;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.Home
{
    public partial class Home : ContentPage
    {
        /// <summary>
        /// Stored through the bindable property system so XAML bindings can read it. The
        /// constructor assigns a Command that hands a GoogleAPIViewModel.RouteHelper parameter to
        /// Calculate.
        /// </summary>
        public ICommand CalculateCommand
        {
            get { return (ICommand)GetValue(CalculateCommandProperty); }
            set { SetValue(CalculateCommandProperty, value); }
        }

        /// <summary>
        /// Backed by UpdateCommandProperty in the same way as CalculateCommand.
        /// </summary>
        public ICommand UpdateCommand
        {
            get { return (ICommand)GetValue(UpdateCommandProperty); }
            set { SetValue(UpdateCommandProperty, value); }
        }

        ICommand openInfoCommand;
        /// <summary>
        /// Built on first read and cached in openInfoCommand. Running it calls OpenInfo, which
        /// forwards to StackTapped_Tapped with a null sender and null args.
        /// </summary>
        public ICommand OpenInfoCommand => openInfoCommand ??
            (openInfoCommand = new Command(OpenInfo));
        /// <summary>
        /// Reentry guards for taps. SearchPlaceAction blocks a second place search while one is
        /// awaiting. MenuAction is set when the menu popup opens and is cleared here only if
        /// opening it throws.
        /// </summary>
        bool MenuAction = false;
        bool ChatListAction = false;
        bool DisponibilityAction = false;
        bool OpenNextOrders = false;
        bool NavigationAction = false;
        bool ReloadAction = false;
        bool SearchPlaceAction = false;
        bool GoToPlaceAction = false;
        /// <summary>
        /// Latest downloaded orders and services. DownloadOrders and DownloadPreasigned replace
        /// these lists; they are not merged.
        /// </summary>
        List<Pedido> Pedidos = new List<Pedido>();
        List<ServicioInfo> Servicios = new List<ServicioInfo>();
        ViewModels.HomeViewModel _ViewModel;
        GoogleAPIViewModel _GoogleAPIViewModel;
        /// <summary>
        /// The order passed back from the menu popup. The UpdatePinHome message redraws its route
        /// only while this is non-null, and RemoveDataMap sets it back to null.
        /// </summary>
        OrderHelperHome OrderHelperHome;
        public Home()
        {
            InitializeComponent();
            #region commands
            CalculateCommand = new Command<GoogleAPIViewModel.RouteHelper>(Calculate);
            #endregion
            #region configMap
            map.UiSettings.ZoomControlsEnabled = false;
            map.UiSettings.CompassEnabled = false;
            #endregion
            #region ViewModel
            // The context comes from the XAML loaded by InitializeComponent. The as-cast leaves
            // the field null if the context is another type, and SearchPlace_Tapped dereferences
            // it.
            _GoogleAPIViewModel = this.BindingContext as GoogleAPIViewModel;
            #endregion
            // Must run after InitializeComponent because it sets btnDisponibility, lblStatus and
            // animationStatus.
            ValidateUser();
            SubscribeToEvents();
            // On iOS the task is not awaited, so the constructor returns before a position is
            // known. SetValuesMap posts its map changes to the main thread itself.
            if (Device.RuntimePlatform == "iOS")
            {
                Task.Run(async () =>
                {
                    await SetValuesMap();
                });
            }
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += StackTapped_Tapped;
            stackFooter.GestureRecognizers.Add(tap);
        }
        /// <summary>
        /// Each subscription is keyed to this page instance. All of them sit in one try, so an
        /// exception from one Subscribe call skips the ones after it.
        /// </summary>
        void SubscribeToEvents()
        {
            try
            {
                
                // DownloadOrders returns a Task that is not awaited here; its own catch removes
                // the loader on failure.
                MessagingCenter.Subscribe<string>(this, "RefreshOrders", (sender) =>
                {
                    DownloadOrders();
                });
                MessagingCenter.Subscribe<string>(this, "RefreshOrdersPreasignacion", (sender) =>
                {
                    DownloadPreasigned();
                });
                // First closes every popup. It then builds an alert from the Transaction's Log,
                // using the SUCCESS style when Result is true and ERROR otherwise. The alert is
                // pushed only if no PopUpAlert is already on the stack, and the order list is then
                // refreshed.
                MessagingCenter.Subscribe<Transaction<bool>>(this, "RefreshOrdersAcepted", async (res) =>
                {
                    await PopupNavigation.Instance.PopAllAsync(true);
                    var popUpAlert = new PopUpAlert(res.Log, res.Result ? PopUpAlert.TypeAlert.SUCCESS : PopUpAlert.TypeAlert.ERROR, "Cerrar");
                    var listPupup = PopupNavigation.Instance.PopupStack.ToList().Find(x =>
                        x.GetType().Equals(typeof(PopUpAlert)));
                    if (listPupup == null)
                    {
                        await PopupNavigation.Instance.PushAsync(popUpAlert);
                    }
                    DownloadOrders();
                });
                // The payload is an order id as text. RemoveDataMap is async void, so the try here
                // only sees exceptions thrown before its first await.
                MessagingCenter.Subscribe<string>(this, "RemoveRouteByID", (idToRemove) =>
                {
                    try
                    {
                        RemoveDataMap(idToRemove);
                    }
                    catch (Exception ex) { }
                });
                MessagingCenter.Subscribe<string>(this, "UpdatePinHome", (sender) =>
                {
                    if (OrderHelperHome != null)
                    {
                        ReloadRoute(OrderHelperHome);
                    }
                });
                MessagingCenter.Subscribe<string>(this, "UpdateIndicatorHome", (sender) =>
                {
                    GetNumMsjs();
                });
            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Switches the footer to the "orders near your zone" state and hides both animations. It
        /// then pushes the NextOrders popup unless one is already on the stack, so repeated
        /// preassignment messages do not stack duplicates. App.Page is set to "Next" before the
        /// push.
        /// </summary>
        async void DownloadOrdersAndSetPreasigna() 
        {
            try
            {
                animationStatus.IsVisible = false;
                animationIndicator.IsVisible = false;
                lblStatus.Text = "Hay pedidos cerca de tu zona";
                var tapIcon = new TapGestureRecognizer();
                tapIcon.Tapped += StackTapped_Tapped;
                stackFooter.GestureRecognizers.Add(tapIcon);
                var listPupup = PopupNavigation.Instance.PopupStack.ToList().Find(x =>
                        x.GetType().Equals(typeof(NextOrders)));
                if (listPupup == null)
                {
                    var PageOrders = new NextOrders();
                    PageOrders.Disappearing += NextOrdersPage_Disappearing;
                    PageOrders.acept += NextOrdersPage_acept;
                    App.Page = "Next";
                    await PopupNavigation.Instance.PushAsync(PageOrders, true);
                }
            }
            catch (Exception ex) { }
        }
        #region Methods

        /// <summary>
        /// DataApplication.ServiceRunning makes GPSService.Start run once even if the page is
        /// rebuilt. A validated user gets the enabled ButtonEndHome style with "Conectado" and the
        /// connected animation; otherwise the button is disabled and shows "No disponible".
        /// </summary>
        void ValidateUser()
        {
            try
            {
                if (!Clases.DataApplication.ServiceRunning)
                {
                    GPSService.Start();
                    Clases.DataApplication.ServiceRunning = true;
                }
                if (Clases.DataApplication.DataUser.MiUsuario.validado)
                {
                    btnDisponibility.Style = (Style)Application.Current.Resources["ButtonEndHome"];
                    btnDisponibility.IsEnabled = true;
                    lblStatus.Text = "Conectado";
                    animationStatus.Animation = "connected.json";
                }
                else
                {
                    btnDisponibility.Style = (Style)Application.Current.Resources["ButtonStartHome"];
                    btnDisponibility.IsEnabled = false;
                    lblStatus.Text = "No disponible";
                    animationStatus.Animation = "disconnected.json";

                }
            }
            catch (Exception ex) { }
        }
        void OpenInfo(object obj) 
        {
            StackTapped_Tapped(null, null);
        }
        /// <summary>
        /// Refreshes the orders first, then strips the removed order from the map. For example,
        /// idToRemove "42" removes every pin and polyline whose tagged idOrder is 42. The courier
        /// pin has no OrderHelperHome tag and is skipped.
        /// </summary>
        async void RemoveDataMap(string idToRemove)
        {
            try
            {
                OrderHelperHome = null;
                await DownloadOrders();
                foreach (var itemPin in map.Pins)
                {
                    OrderHelperHome itemOrderHelperHome = itemPin.Tag as OrderHelperHome;
                    if (itemOrderHelperHome != null)
                    {
                        if (itemOrderHelperHome.idOrder == Convert.ToInt32(idToRemove))
                        {
                            // Removal is posted to the main thread rather than done inline. This
                            // means map.Pins is not modified while the foreach is still
                            // enumerating it.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                map.Pins.Remove(itemPin);
                            });
                        }
                    }
                }
                foreach (var itemRoute in map.Polylines)
                {
                    OrderHelperHome itemOrderHelperHome = itemRoute.Tag as OrderHelperHome;
                    if (itemOrderHelperHome != null)
                    {
                        if (itemOrderHelperHome.idOrder == Convert.ToInt32(idToRemove))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                map.Polylines.Remove(itemRoute);
                            });
                        }
                    }
                }
                // The loader page this returns is discarded. PopAllAsync is not awaited and closes
                // every popup, including one left by DownloadOrders.
                Methods.Methods.Loader();
                PopupNavigation.Instance.PopAllAsync(true);
            }
            catch (Exception ex) { }
        }
        async Task SetValuesMap()
        {
            Location location;
            try
            {
                // The last known position is tried first because it returns quickly; a fresh fix
                // is requested only when none is cached. If both give null, the method returns and
                // the map keeps its defaults.
                var request = new GeolocationRequest(GeolocationAccuracy.Medium);
                // The last known position is tried first because it returns quickly; a fresh fix
                // is requested only when none is cached. If both give null, the method returns
                // and the map keeps its defaults.
                location = await Geolocation.GetLastKnownLocationAsync();
                if (location == null)
                    location = await Geolocation.GetLocationAsync();
                if (location == null)
                    return;

                Device.BeginInvokeOnMainThread(() =>
                {
                    // InitialCameraUpdate takes effect when the map first renders. MoveToRegion
                    // animates an already loaded map to a 1 km radius around the same point.
                    map.InitialCameraUpdate = CameraUpdateFactory.NewCameraPosition(
                        new CameraPosition(new Position(location.Latitude, location.Longitude), 18d, 30d, 0d));
                    map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(location.Latitude, location.Longitude), Distance.FromKilometers(1)), true);
                });
                Device.BeginInvokeOnMainThread(() =>
                {
                // Pins without an order tag are cleared so only one courier position pin remains
                // after this call, alongside any order pins.
                foreach (var oldPin in map.Pins.Where(p => !(p.Tag is OrderHelperHome)).ToList())
                    map.Pins.Remove(oldPin);
                // Android loads point.png as a bundled bitmap. Other platforms render it from a 40
                // by 40 Image view.
                var UserPin = new Pin()
                {
                    Position = new Position(location.Latitude, location.Longitude),
                    Type = PinType.Place,
                    Label = "Tu posición",
                    Icon = Device.RuntimePlatform == "Android" ? BitmapDescriptorFactory.FromBundle("point.png") : BitmapDescriptorFactory.FromView(new Image { Source = "point.png", WidthRequest = 40, HeightRequest = 40 }),
                    IsDraggable = false
                };
                map.Pins.Add(UserPin);
                });
            }
            catch (Exception ex) { }
        }
        #endregion
        /// <summary>
        /// Blank text collapses the results expander and returns. Otherwise the flag blocks
        /// overlapping queries while GetPlacesByName is awaiting. A null result leaves the previous
        /// list and expander state as they were.
        /// </summary>
        async void SearchPlace_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(entrySearch.Text))
                {
                    expanderP.IsExpanded = false;
                    return;
                }
                else if (!SearchPlaceAction)
                {
                    SearchPlaceAction = true;
                    // The text is captured when the call starts, so edits typed during the await
                    // are not searched.
                    var result = await _GoogleAPIViewModel.GetPlacesByName(entrySearch.Text);
                    if (result != null)
                    {
                        BindableLayout.SetItemsSource(stackSearchPlaces, result);
                        expanderP.IsExpanded = true;
                    }
                    SearchPlaceAction = false;
                }
                SearchPlaceAction = false;
            }
            catch (Exception ex)
            {
                SearchPlaceAction = false;
            }
        }

        /// <summary>
        /// The menu popup reports a chosen order through acept, which goes to Menu_acept.
        /// Disappearing and ExitAppEvent handlers are attached after PushAsync returns.
        /// </summary>
        async void btnMenu_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!MenuAction)
                {
                    MenuAction = true;
                    Views.Menu.Menu Page = new Views.Menu.Menu();
                    Page.Animation = Methods.Methods.AnimationPageFromLeft();
                    Page.acept += Menu_acept;
                    await PopupNavigation.Instance.PushAsync(Page, true);
                    App.Page = "Menu";
                    Page.Disappearing += Menu_Disappearing;
                    Page.ExitAppEvent += Menu_ExitAppEvent;
                }
            }
            catch (Exception ex)
            {
                MenuAction = false;
            }
        }
        /// <summary>
        /// Keeps the chosen order so that a later UpdatePinHome message can redraw it, then draws
        /// its route right away.
        /// </summary>
        void Menu_acept(OrderHelperHome orderHelperHome) 
        {
            try
            {
                OrderHelperHome = orderHelperHome;
                TapGestureRecognizer tapIcon = new TapGestureRecognizer();
                tapIcon.Tapped += StackTapped_Tapped;
                stackFooter.GestureRecognizers.Add(tapIcon);
                ReloadRoute(orderHelperHome);
            }
            catch (Exception ex) { }
        }
    
        #region Preasingo
        /// <summary>
        /// Downloads orders and services and replaces both stored collections. It then reloads the
        /// fields from storage and decides whether to offer new work. An order with accesibilidad
        /// 1, status 5 or 6, not yet assigned, or a service with status 1, opens NextOrders only
        /// when no order is assigned and no service is above status 1. Example: one unassigned
        /// status-5 order and all services at status 1 opens the popup; one service at status 2
        /// stops it.
        /// </summary>
        async Task DownloadPreasigned()
        {
            try
            {
                // These locals shadow the fields. The null check below tests the downloaded lists,
                // not the reloaded fields.
                List<Pedido> Pedidos = new List<Pedido>();
                List<ServicioInfo> Servicios = new List<ServicioInfo>();
                var transPedidos = await ApiCalls.GetPedidos();
                var transServicios = await ApiCalls.GetServices();
                Pedidos = transPedidos.Result.Result;
                Servicios = transServicios.Result.Result;
                OrdersDAO.Instance.Collection.DeleteAll();
                OrdersDAO.Instance.Collection.Insert(Pedidos);
                ServicesDAO.Instance.Collection.DeleteAll();
                ServicesDAO.Instance.Collection.Insert(GetServices(Servicios));
                this.Pedidos = OrdersDAO.Instance.Collection.FindAll().ToList();
                this.Servicios = ServicesDAO.Instance.Collection.FindAll().ToList();
                if (this.Pedidos == null) { this.Pedidos = new List<Pedido>(); }
                if (this.Servicios == null) { this.Servicios = new List<ServicioInfo>(); }
                if (Pedidos == null && Servicios == null) { return; }
                

                Pedido Pedido = Pedidos.Find(p => p.accesibilidad.Equals((short)1) && (p.id_estatus == 5 || p.id_estatus == 6) && !p.PedidoAsignado);
                ServicioInfo Service = Servicios.Find(s => s.id_estatus == 1);
                List<Pedido> PedidosAsignados = Pedidos.Where(p => p.PedidoAsignado).ToList();
                List<ServicioInfo> ServiciosAsignados = Servicios.Where(s => s.id_estatus > 1).ToList();
                if (Pedido != null || Service != null)
                {
                    if (PedidosAsignados.Count == 0 && ServiciosAsignados.Count == 0)
                    {
                        DownloadOrdersAndSetPreasigna();
                    }
                }
            }
            catch (Exception ex) { }
        }
        #endregion
        /// <summary>
        /// Returns the same list it receives, unchanged.
        /// </summary>
        static List<ServicioInfo> GetServices(List<ServicioInfo> services)
        {
            return services;
        }
        #region DownloadOrders
        /// <summary>
        /// Shows a loader while downloading. A failed orders or services call removes the loader,
        /// shows an error alert and returns before SelectActionOrder runs. Services are replaced
        /// with DeleteAll followed by Upsert.
        /// </summary>
        async Task DownloadOrders()
        {
            Rg.Plugins.Popup.Pages.PopupPage loader = Methods.Methods.Loader();
            try
            {
                await PopupNavigation.Instance.PushAsync(loader, true);
                List<Pedido> Pedidos = new List<Pedido>();
                List<ServicioInfo> Servicios = new List<ServicioInfo>();
                var transPedidos = await ApiCalls.GetPedidos();
                if (transPedidos.IsSuccess())
                {
                    Pedidos = transPedidos.Result.Result;
                    OrdersDAO.Instance.Collection.DeleteAll();
                    OrdersDAO.Instance.Collection.Insert(Pedidos);
                    this.Pedidos = Pedidos;
                }
                else
                {
                    // The stack is checked first because the loader may already have been
                    // dismissed, for example by PopAllAsync from another handler.
                    if(PopupNavigation.Instance.PopupStack.Contains(loader))
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al descargar la lista de pedidos, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                    return;
                }
                var transServicios = await ApiCalls.GetServices();
                if (transServicios.IsSuccess())
                {
                    Servicios = transServicios.Result.Result;
                    ServicesDAO.Instance.Collection.DeleteAll();
                    ServicesDAO.Instance.Collection.Upsert(Servicios);
                    this.Servicios = Servicios;
                }
                else
                {
                    if (PopupNavigation.Instance.PopupStack.Contains(loader))
                        await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al descargar la lista de pedidos, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                    return;
                }
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                // Reads both lists back from storage rather than using the downloaded ones, so
                // SelectActionOrder sees exactly what was stored.
                SelectActionOrder(OrdersDAO.Instance.Collection.FindAll().ToList(), ServicesDAO.Instance.Collection.FindAll().ToList());
            }
            catch (Exception ex)
            {
                // Any exception only removes the loader; no alert is shown on this path.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
            }
        }
        #endregion
    }
}
