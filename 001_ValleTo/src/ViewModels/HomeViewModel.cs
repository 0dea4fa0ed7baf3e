/*
 * Loads the signed-in user's assigned orders ("pedidos") and services ("favores") from the API,
 * caches both in local LiteDB collections, and shows them as one list with a detail panel for the
 * selected entry. LoadOrders fetches pedidos first and services second, stopping at the first
 * failure, then sorts the merged list and picks which entry to show: the one remembered in
 * DataApplication.orderHelper if it is still listed, otherwise the first. SetInfoOrderById reads
 * the full record back from the local cache, so the cache must be written before it runs. It then
 * fills the bound detail properties, sets the action button through SetTextButtonOrder or
 * SetTextButtonService, and stores the selection in DataApplication.orderHelper. Every public
 * property raises PropertyChanged, which is how the view picks up each change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using LiteDB;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.DAO;
using ValleTo.Enums;
using ValleTo.Methods;
using ValleTo.Models;
using static ValleTo.Models.OrdersUI;
using static ValleTo.Models.Servicio;
using ValleTo.Views.PopUps;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;


namespace ValleTo.ViewModels
{
    public partial class HomeViewModel : INotifyPropertyChanged
    {
        #region notify properties
        /// <summary>
        /// Label of the left tab. SetInfoOrderById sets it to "Negocio" for a pedido and
        /// "Recolección" for a service; "Negocio" is only the default until an entry is selected.
        /// </summary>
        private string leftButtonText { get; set; } = "Negocio";
        public string LeftButtonText
        {
            get { return leftButtonText; }
            set
            {
                leftButtonText = value;
                OnPropertyChanged("LeftButtonText");
            }
        }

        /// <summary>
        /// Label of the right tab, paired with LeftButtonText: "Cliente" for a pedido and "Entrega"
        /// for a service.
        /// </summary>
        private string rightButtonText { get; set; } = "Cliente";

        public string RightButtonText
        {
            get { return rightButtonText; }
            set
            {
                rightButtonText = value;
                OnPropertyChanged("RightButtonText");
            }
        }

        /// <summary>
        /// LoadOrders keeps this the opposite of ShowData. It is true when the list is empty or a
        /// load failed with a known status.
        /// </summary>
        private bool emptyData { get; set; }
        public bool EmptyData
        {
            get { return emptyData; }
            set
            {
                emptyData = value;
                OnPropertyChanged("EmptyData");
            }
        }
        /// <summary>
        /// True only when LoadOrders finished with at least one entry. The failure paths set it to
        /// false together with EmptyData = true.
        /// </summary>
        private bool showData { get; set; }
        public bool ShowData
        {
            get { return showData; }
            set
            {
                showData = value;
                OnPropertyChanged("ShowData");
            }
        }

        /// <summary>
        /// One of four panel flags (Negocio, Client, Recoleccion, Entrega). Each branch of
        /// SetInfoOrderById that shows a record sets exactly one of them true and the other three
        /// false.
        /// </summary>
        private bool showDataNegocio { get; set; }
        public bool ShowDataNegocio
        {
            get { return showDataNegocio; }
            set
            {
                showDataNegocio = value;
                OnPropertyChanged("ShowDataNegocio");
            }
        }

        /// <summary>
        /// Fill of the left tab: the "Green" resource while the first stage is active, transparent
        /// otherwise. It is always set together with TextColor and swapped with
        /// BackGroundStackClient.
        /// </summary>
        public Color BackGroundStack
        {
            get => backgroundStack;
            set
            {
                backgroundStack = value;
                OnPropertyChanged("BackGroundStack");
            }
        }

        /// <summary>
        /// Fill of the right tab, the mirror of BackGroundStack. It becomes "Green" once the record
        /// has reached its second stage.
        /// </summary>
        public Color BackGroundStackClient
        {
            get => backgroundStackClient;
            set 
            {
                backgroundStackClient = value;
                OnPropertyChanged("BackGroundStackClient");
            }
        }
        /// <summary>
        /// Text colour of the left tab: white on the green fill, "Green" on the transparent fill.
        /// </summary>
        public Color TextColor
        {
            get => textColor;
            set
            {
                textColor = value;
                OnPropertyChanged("TextColor");
            }
        }
        /// <summary>
        /// Text colour of the right tab, mirroring TextColor.
        /// </summary>
        public Color TextColorClient
        {
            get => textColorClient;
            set
            {
                textColorClient = value;
                OnPropertyChanged("TextColorClient");
            }
        }

        /// <summary>
        /// Shows the client panel of a pedido. It is set only when the pedido's id_estatus is 8 or
        /// more.
        /// </summary>
        private bool showDataClient { get; set; }
        public bool ShowDataClient
        {
            get { return showDataClient; }
            set
            {
                showDataClient = value;
                OnPropertyChanged("ShowDataClient");
            }
        }

        /// <summary>
        /// Shows the pickup panel of a service. It is set while the service's id_estatus is 5 or
        /// less.
        /// </summary>
        private bool showDataRecoleccion { get; set; }

        public bool ShowDataRecoleccion
        {
            get { return showDataRecoleccion; }
            set
            {
                showDataRecoleccion = value;
                OnPropertyChanged("ShowDataRecoleccion");
            }
        }

        /// <summary>
        /// Shows the delivery panel of a service. It is set once id_estatus is above 5.
        /// </summary>
        private bool showDataEntrega { get; set; }

        public bool ShowDataEntrega
        {
            get { return showDataEntrega; }
            set
            {
                showDataEntrega = value;
                OnPropertyChanged("ShowDataEntrega");
            }
        }
        
        /// <summary>
        /// Caption of the action button. A status that neither SetTextButton method lists leaves
        /// the previous caption in place.
        /// </summary>
        private string textButton { get; set; }
        public string TextButton
        {
            get { return textButton; }
            set
            {
                textButton = value;
                OnPropertyChanged("TextButton");
            }
        }

        /// <summary>
        /// Built once in the constructor from the user's name and never changed afterwards.
        /// </summary>
        private string nameRep { get; set; }
        public string NameRep
        {
            get { return nameRep; }
            set
            {
                nameRep = value;
                OnPropertyChanged("NameRep");
            }
        }

        /// <summary>
        /// Display label of the payment method. For services it also drives ShowCollectMoney by a
        /// string comparison with "Efectivo", so changing the label text changes that flag.
        /// </summary>
        private string paymentType { get; set; }
        public string PaymentType
        {
            get { return paymentType; }
            set
            {
                paymentType = value;
                OnPropertyChanged("PaymentType");
            }
        }

        /// <summary>
        /// Fill of the action button. SetTextButtonService always sets it to "Green".
        /// SetTextButtonOrder sets it per status and can leave it unchanged.
        /// </summary>
        public Color BackgroundButton
        {
            get { return backgroundButton; }
            set
            {
                backgroundButton = value;
                OnPropertyChanged("BackgroundButton");
            }
        }

        /// <summary>
        /// The whole list is replaced on each load. Selection highlighting changes each item's
        /// BorderColor instead, and each item notifies on its own, so no new list is needed for
        /// that.
        /// </summary>
        public List<OrdersUI> Orders
        {
            get { return orders; }
            set
            {
                orders = value;
                OnPropertyChanged("Orders");
            }
        }
        

        /// <summary>
        /// True while a pedido is shown and false while a service is shown.
        /// </summary>
        private bool visibleFachada { get; set; }
        public bool VisibleFachada
        {
            get { return visibleFachada; }
            set
            {
                visibleFachada = value;
                OnPropertyChanged("VisibleFachada");
            }
        }

        private string nameNegocio { get; set; }
        public string NameNegocio
        {
            get { return nameNegocio; }
            set
            {
                nameNegocio = value;
                OnPropertyChanged("NameNegocio");
            }
        }

        private string addressNegocio { get; set; }
        public string AddressNegocio
        {
            get { return addressNegocio; }
            set
            {
                addressNegocio = value;
                OnPropertyChanged("AddressNegocio");
            }
        }

        private string recolectionHour { get; set; }
        public string RecolectionHour
        {
            get { return recolectionHour; }
            set
            {
                recolectionHour = value;
                OnPropertyChanged("RecolectionHour");
            }
        }

        /// <summary>
        /// The pedido's importe in the current culture's currency format, only when payment is
        /// cash; otherwise "No Aplica".
        /// </summary>
        private string pagarNegocio { get; set; }
        public string PagarNegocio
        {
            get { return pagarNegocio; }
            set
            {
                pagarNegocio = value;
                OnPropertyChanged("PagarNegocio");
            }
        }

        private string nameClient { get; set; }
        public string NameClient
        {
            get { return nameClient; }
            set
            {
                nameClient = value;
                OnPropertyChanged("NameClient");
            }
        }

        private string addressClient { get; set; }
        public string AddressClient
        {
            get { return addressClient; }
            set
            {
                addressClient = value;
                OnPropertyChanged("AddressClient");
            }
        }
        
        /// <summary>
        /// The pedido's totalPagado in currency format when payment is cash; otherwise "No Aplica".
        /// It uses the opposite test of PagaraClient to reach the same split.
        /// </summary>
        private string cobrarClient { get; set; }
        public string CobrarClient
        {
            get { return cobrarClient; }
            set
            {
                cobrarClient = value;
                OnPropertyChanged("CobrarClient");
            }
        }
        
        /// <summary>
        /// The pedido's pagaCon value exactly as stored, shown only for cash payments.
        /// </summary>
        private string pagaraClient { get; set; }
        public string PagaraClient
        {
            get { return pagaraClient; }
            set
            {
                pagaraClient = value;
                OnPropertyChanged("PagaraClient");
            }
        }
        
        /// <summary>
        /// Pickup address of a service, rebuilt from its parts with the "Calle" prefix normalised.
        /// </summary>
        private string addressRecoleccion { get; set; }
        public string AddressRecoleccion
        {
            get { return addressRecoleccion; }
            set
            {
                addressRecoleccion = value;
                OnPropertyChanged("AddressRecoleccion");
            }
        }
        
        private string giverName { get; set; }
        public string GiverName
        {
            get { return giverName; }
            set
            {
                giverName = value;
                OnPropertyChanged("GiverName");
            }
        }
        
        /// <summary>
        /// The service's comment, or "Sin detalles adicionales" when it is null. An empty string is
        /// kept as is.
        /// </summary>
        private string comentarioRecoleccion { get; set; }

        public string ComentarioRecoleccion
        {
            get { return comentarioRecoleccion; }
            set
            {
                comentarioRecoleccion = value;
                OnPropertyChanged("ComentarioRecoleccion");
            }
        }
        
        /// <summary>
        /// Delivery address of a service, built in the same format as AddressRecoleccion.
        /// </summary>
        private string addressEntrega { get; set; }
        
        public string AddressEntrega
        {
            get { return addressEntrega; }
            set
            {
                addressEntrega = value;
                OnPropertyChanged("AddressEntrega");
            }
        }
        
        private string reciverName { get; set; }

        public string ReciverName
        {
            get { return reciverName; }
            set
            {
                reciverName = value;
                OnPropertyChanged("ReciverName");
            }
        }
        
        /// <summary>
        /// The service's costoTotalFavor in currency format. It is set for every payment method;
        /// ShowCollectMoney decides whether it is visible.
        /// </summary>
        private string moneyToCollect { get; set; }

        public string MoneyToCollect
        {
            get { return moneyToCollect; }
            set
            {
                moneyToCollect = value;
                OnPropertyChanged("MoneyToCollect");
            }
        }
        
        /// <summary>
        /// True only when the service's PaymentType label is "Efectivo". Unmapped payment methods
        /// also fall back to that label.
        /// </summary>
        private bool showCollectMoney { get; set; }
        public bool ShowCollectMoney
        {
            get { return showCollectMoney; }
            set
            {
                showCollectMoney = value;
                OnPropertyChanged("ShowCollectMoney");
            }
        }
        
        
        /// <summary>
        /// Starts as an empty list, so SetInfoOrderById can call ForEach and Find on Orders before
        /// the first load.
        /// </summary>
        private List<OrdersUI> orders { get; set; } = new List<OrdersUI>();

        /// <summary>
        /// These colour fields get no value until SetInfoOrderById or SetTextButton* assigns them.
        /// </summary>
        private Color backgroundStack;
        private Color backgroundStackClient;
        private Color textColor;
        private Color textColorClient;
        private Color backgroundButton;

        /// <summary>
        /// Exposes the selection shared through DataApplication. It is null until SetInfoOrderById
        /// finishes a selection, and LoadOrders clears it when the remembered entry is no longer
        /// listed.
        /// </summary>
        public OrderHelperHome orderHelperHome => DataApplication.orderHelper;
        #endregion


        /// <summary>
        /// Builds NameRep as the first word of the user's name plus the initial of the second word.
        /// For example "Ana María López" splits into three words and gives "Ana M.". A single word
        /// "Ana" gives "Ana " with a trailing space. Two spaces in a row put an empty second word
        /// in the split, so the initial is dropped as well.
        /// </summary>
        public HomeViewModel()
        {
            var tempNameRep = DataApplication.DataUser.MiUsuario.usuario.nombre.Split(" ".ToCharArray());
            string tempApellido = "";
            
            if (tempNameRep.Length > 1)
            {
                tempApellido = tempNameRep[1];
            }

            // Only the first letter of the second word is used, upper-cased and followed by a dot.
            // Any later words are ignored.
            var apellidoFinal = String.IsNullOrEmpty(tempApellido)
                ? ""
                : tempApellido.Substring(0, 1)
                    .ToUpper() + ".";
            
            this.NameRep = tempNameRep[0] + " " + apellidoFinal;
        }

        /// <summary>
        /// Refreshes the list while a loader popup is shown. Pedidos are fetched first; if that
        /// call fails, services are never requested. On full success it sorts the entries, sets the
        /// empty/data flags, restores or picks a selection, and removes the loader. Every exit path
        /// tries to remove the loader, and each check uses Contains first so a loader that is
        /// already gone is not removed twice.
        /// </summary>
        public async Task LoadOrders()
        {
            var loaderPopup = Methods.Methods.Loader();
            try
            {
                // Clears any open popups so the loader is the only popup on the stack.
                if(PopupNavigation.Instance.PopupStack.Count > 0)
                    PopupNavigation.Instance.PopAllAsync();
                await PopupNavigation.Instance.PushAsync(loaderPopup);

                // Collects entries of both kinds. IdTypeService tells them apart: 1 for a pedido,
                // and the service's own id_tipo_servicio for a service.
                var ordersUI = new List<OrdersUI>();

                var apiOrders = await ApiCalls.GetPedidos();
                if (apiOrders.IsSuccess())
                {
                    if (apiOrders.Result != null)
                    {
                        try
                        {
                            // Replaces the whole local pedido cache with the API result. A failure
                            // is only logged, and the list is still built from the response, so
                            // SetInfoOrderById may then miss the record and show its own error
                            // popup.
                            OrdersDAO.Instance.Collection.DeleteAll();
                            OrdersDAO.Instance.Collection.Insert(apiOrders.Result.Result);
                        }
                        catch (Exception e)
                        {
                            ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(e.Message + e.StackTrace, "HomeViewModel", "LoadOrders"));
                        }
                        
                        // Only pedidos with PedidoAsignado set are listed; unassigned ones stay in
                        // the cache only. The Hour field holds the collection time.
                        apiOrders.Result.Result.Where(o =>
                            o.PedidoAsignado).ToList().ForEach(o =>
                            ordersUI.Add(new OrdersUI()
                            {
                                Hour = o.horaRecoleccion,
                                IdOrder = o.ID,
                                TitleOrder = $"Pedido {o.ID}",
                                IdTypeService = 1,
                                BorderColor = (Color)Application.Current.Resources["Gray"],
                            }));
                    }
                    else
                    {
                        // Result is null in this branch, so the null-conditional gives a null Log
                        // and the generic connection message is shown.
                        if (string.IsNullOrEmpty(apiOrders.Result?.Log))
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));

                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(apiOrders.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        }

                        if (PopupNavigation.Instance.PopupStack.Contains(loaderPopup))
                            await PopupNavigation.Instance.RemovePageAsync(loaderPopup);

                        // Shows the empty state and clears the list, so no entry from an earlier
                        // load stays visible.
                        EmptyData = true;
                        ShowData = false;

                        ordersUI.Clear();
                        Orders = ordersUI;
                        return;
                    }
                }
                else
                {
                    // The call itself failed. The wrapper's Log, when present, is shown as the
                    // message.
                    if (string.IsNullOrEmpty(apiOrders.Log))
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));

                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(apiOrders.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    }

                    if (PopupNavigation.Instance.PopupStack.Contains(loaderPopup))
                        await PopupNavigation.Instance.RemovePageAsync(loaderPopup);

                    // With UnknownFailureStatus the current list and flags are left as they were,
                    // so entries from the previous load stay on screen. Any other failure status
                    // clears to the empty state.
                    if (apiOrders.StatusCode != (int) HttpStatus.UnknownFailureStatus)
                    {
                        EmptyData = true;
                        ShowData = false;

                        ordersUI.Clear();
                        Orders = ordersUI;
                    }
                    return;
                }

                // Reached only after the pedido call succeeded with a result. The pedido entries
                // already gathered are discarded if this call fails, unless the failure status is
                // UnknownFailureStatus.
                var apiServices = await ApiCalls.GetServices();
                if (apiServices.IsSuccess())
                {
                    if (apiServices.Result.Result != null)
                    {
                        try
                        {
                            // Replaces the local service cache in the same way as the pedido
                            // cache. A failure is logged and the list is still built.
                            ServicesDAO.Instance.Collection.DeleteAll();
                            ServicesDAO.Instance.Collection.Insert(apiServices.Result.Result);

                        }
                        catch (Exception e)
                        {
                            ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(e.Message + e.StackTrace, "HomeViewModel", "LoadOrders"));
                        }
                        
                        // Lists only services with id_estatus above 2. Hour is the time of day of
                        // fechaCreacion, with the date dropped, and id_servicio is cast to int so
                        // it fits IdOrder.
                        apiServices.Result.Result.FindAll(x => x.id_estatus > 2).ToList().ForEach(
                            s => ordersUI.Add(new OrdersUI()
                            {
                                Hour = s.fechaCreacion.TimeOfDay,
                                IdOrder =(int) s.id_servicio,
                                TitleOrder = $"Favor {s.id_servicio}",
                                IdTypeService = s.id_tipo_servicio,
                                BorderColor = (Color)Application.Current.Resources["Gray"],
                            }));
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(apiServices.Result.Log))
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));

                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(apiServices.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        }

                        if (PopupNavigation.Instance.PopupStack.Contains(loaderPopup))
                            await PopupNavigation.Instance.RemovePageAsync(loaderPopup);

                        EmptyData = true;
                        ShowData = false;

                        ordersUI.Clear();
                        Orders = ordersUI;
                        return;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(apiServices.Log))
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));

                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(apiServices.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    }

                    if (PopupNavigation.Instance.PopupStack.Contains(loaderPopup))
                        await PopupNavigation.Instance.RemovePageAsync(loaderPopup);

                    if (apiServices.StatusCode != (int) HttpStatus.UnknownFailureStatus)
                    {
                        EmptyData = true;
                        ShowData = false;

                        ordersUI.Clear();
                        Orders = ordersUI;
                    }
                    return;
                }

                // Sorts by time of day only, latest first. For example 14:30 comes before 09:00
                // even when the 09:00 entry belongs to a later day.
                Orders = ordersUI.OrderByDescending(x => x.Hour).ToList();
                // Exactly one of EmptyData and ShowData is true after this.
                EmptyData = Orders.Count.Equals(0);
                ShowData = !Orders.Count.Equals(0);

                // Keeps the remembered selection only if an entry with the same IdOrder is still
                // listed. The type is not compared, so a pedido and a service sharing a number
                // both count as a match. When orderHelper is already null, nothing matches and it
                // stays null.
                if (!Orders.Any(o => o.IdOrder == DataApplication.orderHelper?.idOrder))
                    DataApplication.orderHelper = null;
                
                if (Orders.Count > 0)
                {
                    // With no remembered selection the first entry, the latest by time, is shown.
                    // Otherwise the remembered one is reopened.
                    if (DataApplication.orderHelper == null)
                    {
                        SetInfoOrderById(Orders[0].IdOrder, Orders[0].IdTypeService);
                    }
                    else
                    {
                        // SetInfoOrderById is async void, so this call is not awaited. LoadOrders
                        // continues as soon as that method reaches its first await, or once it
                        // finishes synchronously.
                        SetInfoOrderById((int)DataApplication.orderHelper.idOrder, DataApplication.orderHelper.idTipoServicio);
                    }

                    // The loader is removed here when there are entries. The lines below remove it
                    // in the other case.
                    if (PopupNavigation.Instance.PopupStack.Contains(loaderPopup))
                        await PopupNavigation.Instance.RemovePageAsync(loaderPopup);
                }

                // Looks for an unassigned pedido open to nearby users in status 5 or 6, or a
                // service in status 1. Both outcomes below only remove the loader if it is still
                // shown.
                var pedido = apiOrders.Result.Result.Find(p =>
                    p.accesibilidad.Equals((short) AccesibilityTypeNew.CERCANOS_HABILITADOS) &&
                    (p.id_estatus == 5 ||
                     p.id_estatus == 6) && !p.PedidoAsignado);

                var servicio = apiServices.Result.Result.Find(s => s.id_estatus == 1);

                if (pedido != null || servicio != null)
                {
                    if (PopupNavigation.Instance.PopupStack.Contains(loaderPopup))
                        await PopupNavigation.Instance.RemovePageAsync(loaderPopup);
                }
                else
                {
                    if (PopupNavigation.Instance.PopupStack.Contains(loaderPopup))
                        await PopupNavigation.Instance.RemovePageAsync(loaderPopup);

                }
            }
            catch (Exception e)
            {
                // Any exception is logged and the loader is removed. Orders and the flags keep
                // whatever was set before the throw.
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(e.Message + e.StackTrace, "HomeViewModel", "LoadOrders"));

                if (PopupNavigation.Instance.PopupStack.Contains(loaderPopup))
                    await PopupNavigation.Instance.RemovePageAsync(loaderPopup);
            }
        }

        /// <summary>
        /// Shows the detail of one entry, reading it from the local LiteDB cache written by
        /// LoadOrders. Type 1 is read as a pedido, types 2 and 3 as a service, and any other type
        /// only shows an error. It is async void, so callers cannot await it. Exceptions are caught
        /// here and become an error popup. The selection is saved to DataApplication.orderHelper
        /// only when a record was found and shown.
        /// </summary>
        public async void SetInfoOrderById(int idOrder, int idTypeService)
        {
            try
            {
                // Resets every border to "Gray" before the selected entry is turned "Green", so at
                // most one item is highlighted. If the id is not listed, all items stay gray.
                Orders.ForEach(o => o.BorderColor = (Color)Application.Current.Resources["Gray"]);

                var orderShow = Orders.Find(x => x.IdOrder == idOrder);

                if (orderShow != null)
                    orderShow.BorderColor = (Color) Application.Current.Resources["Green"];

                if (idTypeService.Equals(1))
                {
                    var p = OrdersDAO.Instance.Collection.FindOne(o => o.ID == idOrder);

                    // A missing cache record is logged with the line number of the current frame,
                    // and the method returns before orderHelper is updated, so the previous
                    // selection stays stored.
                    if (p == null)
                    {
                        ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(
                            $"No se a encontrado el pedido en la base de datos local, {new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber()}",
                            "HomeViewModel", "SetInfoOrderById"));

                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al cargar la información del pedido, Contacta a soporte",
                            PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        return;
                    }
                    else
                    {
                        LeftButtonText = "Negocio";
                        RightButtonText = "Cliente";

                        // Cliente, Sucursal and pedidoPago are dereferenced directly. A null among
                        // them throws into the catch below, which shows the generic error popup.
                        NameClient = p.Cliente.nombre;
                        AddressClient = p.direccion;
                        // ToString("C") uses the current culture's currency format, so the symbol
                        // and separators follow the device settings.
                        CobrarClient = p.pedidoPago.tipoPago != (int) PaymentTypeNew.EFECTIVO
                            ? "No Aplica"
                            : p.pedidoPago.totalPagado.ToString("C");
                        PagaraClient = p.pedidoPago.tipoPago == (int) PaymentTypeNew.EFECTIVO
                            ? p.pedidoPago.pagaCon
                            : "No Aplica";

                        NameNegocio = p.Sucursal.nombre;
                        AddressNegocio = p.Sucursal.direccion;
                        // horaRecoleccion is a time of day. Convert.ToDateTime places it on
                        // today's date with an unspecified kind, and it is shown as stored,
                        // whatever the device zone, as the list's Hour is.
                        RecolectionHour = Convert.ToDateTime(p.horaRecoleccion.ToString()).ToShortTimeString();
                        PagarNegocio = p.pedidoPago.tipoPago != (int) PaymentTypeNew.EFECTIVO
                            ? "No Aplica"
                            : p.pedidoPago.importe.ToString("C");
                        // Maps the payment method code to a label. The literal 6 also maps to
                        // "Tarjeta", and any unknown code falls back to "Efectivo".
                        PaymentType = p.pedidoPago.tipoPago switch
                        {
                            (int) PaymentTypeNew.EFECTIVO => "Efectivo",
                            (int) PaymentTypeNew.TARJETA => "Tarjeta",
                            (int) PaymentTypeNew.MERCADO_PAGO => "Mercado pago",
                            6 => "Tarjeta",
                            (int) PaymentTypeNew.TERMINAL => "Terminal",
                            (int) PaymentTypeNew.PAYPAL => "PayPal",
                            (int) PaymentTypeNew.OXXO => "OXXO",
                            (int) PaymentTypeNew.SPEI => "SPEI",
                            _ => "Efectivo"
                        };

                        VisibleFachada = true;

                        // Pedidos below status 8 are still in the business stage, so the Negocio
                        // tab is active. From 8 on the Cliente tab is active. For example status 7
                        // highlights Negocio and status 8 highlights Cliente.
                        if (p.id_estatus < 8)
                        {
                            ShowDataEntrega = false;
                            ShowDataRecoleccion = false;
                            ShowDataNegocio = true;
                            ShowDataClient = false;

                            BackGroundStack = (Color) Application.Current.Resources["Green"];
                            TextColor = Color.White;

                            BackGroundStackClient = Color.Transparent;
                            TextColorClient = (Color) Application.Current.Resources["Green"];
                        }
                        else
                        {
                            ShowDataEntrega = false;
                            ShowDataRecoleccion = false;
                            ShowDataNegocio = false;
                            ShowDataClient = true;

                            BackGroundStackClient = (Color) Application.Current.Resources["Green"];
                            TextColorClient = Color.White;

                            BackGroundStack = Color.Transparent;
                            TextColor = (Color) Application.Current.Resources["Green"];
                        }
                        
                        // Sets the action button from the same status, plus the accessibility and
                        // assignment flags used for statuses 5 and 6.
                        SetTextButtonOrder(p.id_estatus, p.accesibilidad, p.PedidoAsignado);
                    }
                }
                else if (idTypeService.Equals(3) || idTypeService.Equals(2))
                {
                    var s = ServicesDAO.Instance.Collection.FindOne(s => s.id_servicio == idOrder);

                    if (s == null)
                    {
                        ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(
                            $"No se a encontrado el servicio en la base de datos local, {new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber()}",
                            "HomeViewModel", "SetInfoOrderById"));

                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al cargar la información del servicio, Contacta a soporte",
                            PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        return;
                    }
                    else
                    {
                        LeftButtonText = "Recolección";
                        RightButtonText = "Entrega";
                        
                        // Strips a leading "Calle " (six characters), because the address format
                        // below adds the word back. For example "Calle Hidalgo" becomes "Hidalgo",
                        // which is rendered as "Calle Hidalgo #..." rather than "Calle Calle
                        // Hidalgo #...". A null street is rendered as an empty part.
                        string? direccionOrigenCalle = s.DireccionOrigen.calle;
                        if (direccionOrigenCalle != null && direccionOrigenCalle.StartsWith("Calle "))
                            direccionOrigenCalle = direccionOrigenCalle.Substring(6);
                        
                        string? direccionDestinoCalle = s.DireccionDestino.calle;
                        if (direccionDestinoCalle != null && direccionDestinoCalle.StartsWith("Calle "))
                            direccionDestinoCalle = direccionDestinoCalle.Substring(6);

                        // Services map fewer payment codes than pedidos. Any code other than these
                        // four falls back to "Efectivo", which also turns on ShowCollectMoney.
                        PaymentType = s.Pago.id_metodo_pago switch
                        {
                            (int) PaymentTypeNew.EFECTIVO => "Efectivo",
                            (int) PaymentTypeNew.TARJETA => "Tarjeta",
                            (int) PaymentTypeNew.MERCADO_PAGO => "Mercado pago",
                            6 => "Tarjeta",
                            _ => "Efectivo"
                        };

                        ShowCollectMoney = PaymentType == "Efectivo";

                        AddressRecoleccion =
                            $"Calle {direccionOrigenCalle} #{s.DireccionOrigen.numeroExterior}, Colonia {s.DireccionOrigen.colonia}, {s.DireccionOrigen.CP}.";

                        AddressEntrega =
                            $"Calle {direccionDestinoCalle} #{s.DireccionDestino.numeroExterior}, Colonia {s.DireccionDestino.colonia}, {s.DireccionDestino.CP}.";
                        
                        ComentarioRecoleccion = s.comentario == null ? "Sin detalles adicionales" : s.comentario;
                        
                        // A null person gives an empty name. id_tipo_persona 1 shows the name
                        // alone; any other type appends the relationship after a slash, as in
                        // "Name/parentesco".
                        GiverName = s.ClienteProporciona == null
                            ? ""
                            : s.ClienteProporciona.id_tipo_persona.Equals(1)
                                ? s.ClienteProporciona.nombre
                                : s.ClienteProporciona.nombre + "/" + s.ClienteProporciona.parentesco;
                        
                        ReciverName = s.ClienteRecibe == null
                            ? ""
                            : s.ClienteRecibe.id_tipo_persona.Equals(1)
                                ? s.ClienteRecibe.nombre
                                : s.ClienteRecibe.nombre + "/" + s.ClienteRecibe.parentesco;
                        
                        // ToString("C") formats with the current culture, the same as the pedido
                        // amounts.
                        MoneyToCollect = s.Pago.costoTotalFavor.ToString("C");

                        VisibleFachada = false;

                        // Services up to status 5 are in the pickup stage and later ones in the
                        // delivery stage. For example 5 shows Recolección and 6 shows Entrega,
                        // matching SetTextButtonService, where 6 is the first "destino" caption.
                        if (s.id_estatus <= 5)
                        {
                            ShowDataNegocio = false;
                            ShowDataClient = false;
                            ShowDataEntrega = false;
                            ShowDataRecoleccion = true;

                            BackGroundStack = (Color) Application.Current.Resources["Green"];
                            TextColor = Color.White;

                            BackGroundStackClient = Color.Transparent;
                            TextColorClient = (Color) Application.Current.Resources["Green"];
                        }
                        else
                        {
                            ShowDataNegocio = false;
                            ShowDataClient = false;
                            ShowDataRecoleccion = false;
                            ShowDataEntrega = true;

                            BackGroundStackClient = (Color) Application.Current.Resources["Green"];
                            TextColorClient = Color.White;

                            BackGroundStack = Color.Transparent;
                            TextColor = (Color) Application.Current.Resources["Green"];
                        }

                        SetTextButtonService(s.id_estatus, s.id_tipo_servicio);

                    }
                }
                else
                {
                    // Reached for a type other than 1, 2 or 3. Nothing is shown in the panels, and
                    // the previous selection stays stored.
                    ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(
                        $"El id de la orden no coincide con alguno de los tipos de orden activos, Linea: 685",
                        "HomeViewModel", "SetInfoOrderById"));

                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al cargar la información de la orden, Contacta a soporte",
                        PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    return;
                }

                // Saved only after the detail was filled, so the next LoadOrders can restore this
                // entry if it is still listed.
                DataApplication.orderHelper = new OrderHelperHome()
                {
                    idTipoServicio = idTypeService,
                    idOrder = idOrder
                };

            }
            catch (Exception e)
            {
                // Any failure while filling the detail ends here. The properties set before the
                // exception keep their new values.
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(e.Message + e.StackTrace, "HomeViewModel", "SetInfoOrderById"));
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al cargar la información de los pedidos, reintenta más tarde.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));

            }
        }

        /// <summary>
        /// Chooses the service button caption by status. For service type 2 statuses 3 to 5 use
        /// purchase wording, and every other type uses pickup wording. The fill is always set to
        /// "Green" first. Status 2, and any status outside 1 and 3 to 8, leaves the previous
        /// caption.
        /// </summary>
        private void SetTextButtonService(int id_estatus, int idTipoServicio)
        {
            try
            {
                BackgroundButton = (Color) Application.Current.Resources["Green"];

                switch (id_estatus)
                {
                    case 1:
                        TextButton = "Aceptar";
                        break;
                    case 3:
                        TextButton = idTipoServicio.Equals(2) ? "En camino a la compra" : "En camino a la recolección";
                        break;
                    case 4:
                        TextButton = idTipoServicio.Equals(2) ? "En en el lugar de la compra" : "En el lugar de recolección";
                        break;
                    case 5:
                    {
                        TextButton = idTipoServicio.Equals(2) ? "Productos comprados" : "Productos recolectados";
                    }
                        break;
                    case 6:
                        TextButton = "En camino al destino";
                        break;
                    case 7:
                        TextButton = "En el destino";
                        break;
                    case 8:
                        TextButton = "Finalizar favor";
                        break;
                }
            }
            catch (Exception e)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(e.Message + e.StackTrace, "HomeViewModel", "SetTextButtonService"));
            }

        }

        /// <summary>
        /// Chooses the pedido button caption by status. In statuses 5 and 6 a pedido open to nearby
        /// users and not yet assigned shows "Aceptar" and keeps the previous button fill. Otherwise
        /// status 5 shows a gray button and status 6 a green one, with the same caption. Statuses
        /// outside 5 to 10 leave both caption and fill unchanged.
        /// </summary>
        private void SetTextButtonOrder(int id_estatus, short accesibilidad, bool pedidoAsignado)
        {
            try
            {
                switch (id_estatus)
                {
                    case 5:
                        
                        if (accesibilidad.Equals((short) AccesibilityTypeNew.CERCANOS_HABILITADOS) && !pedidoAsignado)
                        {
                            TextButton = "Aceptar";
                            
                        }
                        else
                        {
                            BackgroundButton = Color.Gray;
                            TextButton = "Pedido recolectado";
                        }

                        break;
                    case 6:
                        if (accesibilidad.Equals((short) AccesibilityTypeNew.CERCANOS_HABILITADOS) && !pedidoAsignado)
                        {
                            TextButton = "Aceptar";
                        }
                        else
                        {
                            BackgroundButton = (Color) Application.Current.Resources["Green"];
                            TextButton = "Pedido recolectado";
                        }

                        break;
                    case 7:
                        TextButton = "Pedido recolectado";
                        BackgroundButton = (Color) Application.Current.Resources["Green"];
                        break;
                    case 8:
                        TextButton = "En camino al destino";
                        BackgroundButton = (Color) Application.Current.Resources["Green"];
                        break;
                    case 9:
                        TextButton = "Llegué al destino";
                        BackgroundButton = (Color) Application.Current.Resources["Green"];
                        break;
                    case 10:
                        TextButton = "Finalizar entrega";
                        BackgroundButton = (Color) Application.Current.Resources["Green"];
                        break;
                }
            }
            catch (Exception e)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(e.Message + e.StackTrace, "HomeViewModel", "SetTextButtonOrder"));
            }
        }

        /// <summary>
        /// Raised by every public setter above with the property name passed explicitly, so a
        /// renamed property needs its string updated to keep its binding.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        public partial class OrdersUI : INotifyPropertyChanged
        {
            /// <summary>
            /// A list item. IdOrder, IdTypeService, TitleOrder and Hour are set once when
            /// LoadOrders builds the entry and do not notify. Only BorderColor and FontFamily raise
            /// PropertyChanged, which is what lets SetInfoOrderById repaint the selection in place.
            /// </summary>
            public int IdOrder { get; set; }
            public int IdTypeService { get; set; }
            public string TitleOrder { get; set; }
            public TimeSpan  Hour { get; set; }
            public int  idEstatus { get; set; }
            private Color borderColor;
            /// <summary>
            /// SetInfoOrderById changes this to move the selection highlight between gray and
            /// green.
            /// </summary>
            public Color BorderColor
            {
                get => borderColor;
                set
                {
                    borderColor = value;
                    OnPropertyChange(nameof(BorderColor));
                }
            }
            private string fontFamily { get; set; }
            public string FontFamily
            {
                get => fontFamily;
                set
                {
                    fontFamily = value;
                    OnPropertyChange(nameof(FontFamily));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Passes nameof values, so the event names match the property names even after a
            /// rename.
            /// </summary>
            private void OnPropertyChange([CallerMemberName] string property = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
