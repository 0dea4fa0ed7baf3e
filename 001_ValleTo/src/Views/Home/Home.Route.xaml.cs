/*
 * Draws one order's route on the map and drives the home screen's order button and availability
 * button. Calculate turns a RouteHelper into pins and polylines, and tags them with an
 * OrderHelperHome so a later tap can be traced back to the order. The tap handler and the
 * availability button share several values: the OrderHelperHome selection, the Pedidos and
 * Servicios lists, and the OpenNextOrders and DisponibilityAction flags. The flags keep a second
 * tap from starting while an earlier popup or API call is still pending. Status changes go through
 * ApiCalls, and then DownloadOrders refreshes the lists before the button text and the route are
 * updated.
 */
using System;
using System.Linq;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Methods;
using ValleTo.Models;
using ValleTo.Views.PopUps;
using ValleTo.ViewModels;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml;
using static ValleTo.Models.OrdersUI;
using Rg.Plugins.Popup.Services;
using static ValleTo.Models.Servicio;
using ValleTo.Views.Orders;
using static Xamarin.Forms.DependencyService;
using ValleTo.Interfaces;
using static ValleTo.Models.Estatus;
using Xamarin.CommunityToolkit.Extensions;

namespace ValleTo.Views.Home
{
    public partial class Home : ContentPage
    {
        // Display the route of the order in Map
        private void Calculate(GoogleAPIViewModel.RouteHelper obj)
        {
            // Any exception is swallowed, so a bad input leaves the map with whatever was added
            // before the failure. For example, an empty Positions list makes First() throw before
            // anything is drawn.
            try
            {
                // This helper, which carries the order id and the service type, is set as the Tag
                // on the destination pins and on every polyline drawn here, so a click handler can
                // identify the order.
                var infoOrderMap = new OrderHelperHome { idOrder = obj.idOrder, idTipoServicio = obj.idTipoServicio };
                // In-progress routes are drawn in green, with a pin labelled as the user's
                // position at the first point. Any other route is drawn in navy, with blue pins at
                // both ends.
                if (obj.isInProgress)
                {
                    // With a single position, First() and Last() return the same point, so both
                    // pins sit on top of each other and no polyline is drawn.
                    if (obj.Positions.Count == 1)
                    {
                        // The current-position pin carries no Tag, so only the destination pin
                        // identifies the order.
                        var pinCurrent = new Pin
                        {
                            Position = new Position(obj.Positions.First().Latitude, obj.Positions.First().Longitude),
                            Label = "Tu posición",
                        };

                        // Icons are built two ways. Outside Android, a 40×40 Image view is
                        // rendered into a bitmap with FromView. On Android, the bitmap is loaded
                        // by name from the app's bundled resources. The same pattern repeats for
                        // every pin below.
                        if (Device.RuntimePlatform != Device.Android)
                        {
                            var imagen = new Image { Source = "point.png", WidthRequest = 40, HeightRequest = 40 };
                            pinCurrent.Icon = BitmapDescriptorFactory.FromView(imagen);
                        }
                        else
                        {
                            pinCurrent.Icon = BitmapDescriptorFactory.FromBundle("point.png");
                        }
                        map.Pins.Add(pinCurrent);

                        var pinTarget = new Pin
                        {
                            Tag = infoOrderMap,
                            Position = new Position(obj.Positions.Last().Latitude, obj.Positions.Last().Longitude),
                            Label = "Destino"
                        };
                        if (Device.RuntimePlatform != Device.Android)
                        {
                            var imagen = new Image { Source = "pinGreen.png", WidthRequest = 40, HeightRequest = 40 };
                            pinTarget.Icon = BitmapDescriptorFactory.FromView(imagen);
                        }
                        else
                        {
                            pinTarget.Icon = BitmapDescriptorFactory.FromBundle("pinGreen.png");
                        }
                        map.Pins.Add(pinTarget);
                        // Returning here skips both the polyline branch and the drawing for routes
                        // that are not in progress.
                        return;
                    }

                    // The stroke colour is read from the application resource dictionary. A
                    // missing "Green" key throws, and the catch then leaves the map without this
                    // route.
                    var polyline = new Polyline
                    {
                        StrokeColor = ((Color)Application.Current.Resources["Green"]),
                        StrokeWidth = 3,
                        Tag = infoOrderMap,
                        IsClickable = true,
                    };
                    // Positions are added in the order received, so the first element starts the
                    // line and the last ends it, matching the pins placed below.
                    obj.Positions.ForEach(p => polyline.Positions.Add(p));
                    map.Polylines.Add(polyline);
                    // These are the same pins as in the single-point case: the first position is
                    // labelled as the user's position and the last as the destination, which also
                    // carries the order Tag.
                    var pin = new Pin
                    {
                        Position = new Position(obj.Positions.First().Latitude, obj.Positions.First().Longitude),
                        Label = "Tu posición",
                    };
                    if (Device.RuntimePlatform != Device.Android)
                    {
                        var imagen = new Image { Source = "point.png", WidthRequest = 40, HeightRequest = 40 };
                        pin.Icon = BitmapDescriptorFactory.FromView(imagen);
                    }
                    else
                    {
                        pin.Icon = BitmapDescriptorFactory.FromBundle("point.png");
                    }
                    map.Pins.Add(pin);

                    var pin2 = new Pin
                    {
                        Tag = infoOrderMap,
                        Position = new Position(obj.Positions.Last().Latitude, obj.Positions.Last().Longitude),
                        Label = "Destino"
                    };
                    if (Device.RuntimePlatform != Device.Android)
                    {
                        var imagen = new Image { Source = "pinGreen.png", WidthRequest = 40, HeightRequest = 40 };
                        pin2.Icon = BitmapDescriptorFactory.FromView(imagen);
                    }
                    else
                    {
                        pin2.Icon = BitmapDescriptorFactory.FromBundle("pinGreen.png");
                    }
                    map.Pins.Add(pin2);
                    return;
                }
                // Construccion de la linea de recoleccion y entrega
                var polylineToInProgress = new Polyline
                {
                    Tag = infoOrderMap,
                    StrokeColor = ((Color)Application.Current.Resources["NavyBlue"]),
                    StrokeWidth = 3,
                    IsClickable = true
                };
                // Only this polyline gets a Clicked handler here. The in-progress polyline above
                // is clickable but has no handler attached in this method.
                polylineToInProgress.Clicked += Polyline_Clicked;
                obj.Positions.ForEach(p => polylineToInProgress.Positions.Add(p));
                map.Polylines.Add(polylineToInProgress);

                // Both ends of this route use the same blue icon and the same Tag. This pin sits
                // at the first position, the start of the line.
                var pinDestination = new Pin
                {
                    Tag = infoOrderMap,
                    Position = new Position(obj.Positions.First().Latitude, obj.Positions.First().Longitude),
                    Label = "Orgien",

                };
                if (Device.RuntimePlatform != Device.Android)
                {
                    var imagenView = new Image { Source = "pinBlue.png", WidthRequest = 40, HeightRequest = 40 };
                    pinDestination.Icon = BitmapDescriptorFactory.FromView(imagenView);
                }
                else
                {
                    pinDestination.Icon = BitmapDescriptorFactory.FromBundle("pinBlue.png");
                }
                map.Pins.Add(pinDestination);

                // This pin sits at the last position, the end of the line, and is labelled as the
                // destination.
                var pinOrigen = new Pin
                {
                    Tag = infoOrderMap,
                    Position = new Position(obj.Positions.Last().Latitude, obj.Positions.Last().Longitude),
                    Label = "Destino"
                };

                if (Device.RuntimePlatform != Device.Android)
                {
                    var imagen = new Image { Source = "pinBlue.png", WidthRequest = 40, HeightRequest = 40 };
                    pinOrigen.Icon = BitmapDescriptorFactory.FromView(imagen);
                }
                else
                {
                    pinOrigen.Icon = BitmapDescriptorFactory.FromBundle("pinBlue.png");
                }
                map.Pins.Add(pinOrigen);

            }
            catch (Exception) { }

        }

        // Handler for open remaining orders
        private async void StackTapped_Tapped(object sender, EventArgs e)
        {
            // All exceptions are swallowed. The catch releases OpenNextOrders so later taps are
            // still handled.
            try
            {
                // OpenNextOrders is a re-entry guard. It is set before the first await and cleared
                // after each popup is pushed, so taps that arrive while a push is pending are
                // ignored.
                if (!OpenNextOrders)
                {
                    OpenNextOrders = true;
                    // When both lists are empty there is nothing to show, so the guard is released
                    // and no popup opens.
                    if (Pedidos.Count.Equals(0) && Servicios.Count.Equals(0))
                    {
                        OpenNextOrders = false; return;
                    }


                    // An order counts as active when it is assigned, and a service counts as
                    // active when its status is above 1. If neither exists, the user is shown the
                    // list of upcoming orders instead.
                    Pedido pedido = Pedidos.Find(p => p.PedidoAsignado == true);
                    ServicioInfo servicio = Servicios.Find(s => s.id_estatus > 1);
                    if (pedido == null && servicio == null)
                    {
                        var nextPage = new NextOrders();
                        nextPage.Disappearing += NextOrdersPage_Disappearing;
                        nextPage.acept += NextOrdersPage_acept;
                        // App.Page is set to the popup's name just before the push, so this shared
                        // value reflects the popup being opened.
                        App.Page = "Next";
                        await PopupNavigation.Instance.PushAsync(nextPage);
                        OpenNextOrders = false;
                        return;
                    }

                    // Active work exists but nothing is selected yet, so the in-progress list
                    // opens. Its acept event later stores the chosen item through
                    // InProgressPage_acept.
                    if (OrderHelperHome == null)
                    {
                        var inProgressPage = new InProgressOrders();
                        inProgressPage.Disappearing += InProgressPage_Disappearing;
                        inProgressPage.acept += InProgressPage_acept;
                        App.Page = "InProgress";
                        await PopupNavigation.Instance.PushAsync(inProgressPage);
                        OpenNextOrders = false;
                        return;
                    }
                    // Both lookups use the same id, and only one result is used, chosen by service
                    // type below. Type 1 reads from Pedidos; types 2 and 3 read from Servicios.
                    Pedido pedidoSelected = Pedidos.Find(p => p.ID == OrderHelperHome.idOrder);
                    ServicioInfo servicioSelected = Servicios.Find(s => s.id_servicio == OrderHelperHome.idOrder);
                    InfoOrder page = null;

                    if (OrderHelperHome.idTipoServicio.Equals(1))
                    {
                        page = new InfoOrder(pedidoSelected,(int)OrderHelperHome.idOrder,OrderHelperHome.idTipoServicio);
                    }
                    else if (OrderHelperHome.idTipoServicio.Equals(2) || OrderHelperHome.idTipoServicio.Equals(3))
                    {
                        page = new InfoOrder(servicioSelected, (int)OrderHelperHome.idOrder,OrderHelperHome.idTipoServicio);
                    }
                    // For any other service type page stays null. Setting the animation then
                    // throws, and the catch releases OpenNextOrders.
                    page.Animation = Methods.Methods.AnimationPageFromBottom();
                    // The Disappearing handler is attached before the push, so it is in place from
                    // the moment the popup can close.
                    page.Disappearing += InfoOrder_Disappearing;
                    App.Page = "InfoOrder";
                    await PopupNavigation.Instance.PushAsync(page);
                    OpenNextOrders = false;
                }

            }
            catch (Exception)
            {
                OpenNextOrders = false;
            }
        }

        // Reload the route in the map
        private void InProgressPage_acept(OrderHelperHome orderHelperHome)
        {
            // The field is stored before the route reload because the tap handler and the
            // availability button read OrderHelperHome. After this, the info popup and status
            // changes act on the chosen order.
            OrderHelperHome = orderHelperHome;
            ReloadRoute(orderHelperHome);
        }
        // Reload orders if new orders are accepted
        private void NextOrdersPage_acept(OrderHelperHome orderHelperHome)
        {
            // The timer callback returns false, so DownloadOrders runs once, two seconds after
            // acceptance, instead of repeating. Its task is not awaited.
            Device.StartTimer(TimeSpan.FromSeconds(2), () => { DownloadOrders(); return false; });
        }

        // Handler for availability and status changes of the selected order
        private async void btnDisponibility_Clicked(object sender, EventArgs e)
        {
            // The loader is created up front but is only shown around the refresh that follows a
            // successful order status change.
            var loader = Methods.Methods.Loader();
            try
            {
                // DisponibilityAction blocks overlapping clicks while a confirmation or API call
                // is pending. The connect and disconnect paths clear it when they finish, and the
                // catch clears it on any exception.
                if (!DisponibilityAction)
                {
                    DisponibilityAction = true;
                    var button = (sender as Button);
                    if (button != null)
                    {
                        // The button's current style acts as its state. The start style is the one
                        // set after a successful disconnect, and it is also the style under which
                        // a selected order or service is advanced. Any other style means the next
                        // click disconnects.
                        if (button.Style.Equals(((Style)Application.Current.Resources["ButtonStartHome"])))
                        {
                            // When an order or service is selected, the button advances that
                            // item's status instead of changing availability, and the method
                            // returns without calling UpdateDisponibilidad.
                            if (OrderHelperHome != null)
                            {
                                if (OrderHelperHome.idTipoServicio.Equals(1))
                                {
                                    var pedidoSelected = Pedidos.Find(p => p.ID == OrderHelperHome.idOrder);
                                    // An order at status 5 or 6 with accesibilidad 1 that is not
                                    // yet assigned is accepted at once, with no confirmation. An
                                    // assigned order at status 6 falls through to the confirmation
                                    // popup.
                                    if (pedidoSelected.id_estatus.Equals(5) || pedidoSelected.id_estatus.Equals(6))
                                    {
                                        if (pedidoSelected.accesibilidad.Equals(1) && !pedidoSelected.PedidoAsignado)
                                        {
                                            AceptOrder(pedidoSelected.ID);
                                            return;
                                        }
                                    }

                                    // Status 10 finishes the order directly, without asking for
                                    // confirmation.
                                    if (pedidoSelected.id_estatus.Equals(10))
                                    {
                                        FinishOrder(pedidoSelected);
                                        return;
                                    }

                                    var pageConfirm = new PopUpConfirm("¿Estás seguro de cambiar el estatus al pedido?");
                                    await PopupNavigation.Instance.PushAsync(pageConfirm);
                                    pageConfirm.Disappearing += PageConfirm_Disappearing;
                                    // The handler is attached after the popup has been pushed. It
                                    // removes the popup first and acts only on a yes answer.
                                    pageConfirm.Confirm += async (PopUpConfirm.Evento ev) =>
                                    {
                                        await PopupNavigation.Instance.RemovePageAsync(pageConfirm);
                                        if (ev == PopUpConfirm.Evento.SI)
                                        {
                                            int idToChange = 0;
                                            // Order status path: 6 or 7 goes to 8, 8 goes to 9,
                                            // and 9 goes to 10. Status 10 finishes the order and
                                            // leaves idToChange at 0, so the check below returns
                                            // without an API call. Any other status, for example
                                            // 5, shows a warning that the business has not marked
                                            // the order ready yet.
                                            switch (pedidoSelected.id_estatus)
                                            {
                                                case 7:
                                                    idToChange = 8;
                                                    break;

                                                case 6:
                                                    idToChange = 8;
                                                    break;
                                                case 8:
                                                    idToChange = 9;
                                                    break;
                                                case 9:
                                                    idToChange = 10;
                                                    break;
                                                case 10:
                                                    FinishOrder(pedidoSelected);break;
                                                default:
                                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("El negocio aún no tiene tu pedido listo, espera a que realice el cambio de estatus.", PopUpAlert.TypeAlert.WARNING, "Cerrar"));
                                                    return;
                                            }
                                            if (idToChange == 0)
                                            {
                                                return;
                                            }
                                            // Coordinates are sent as zero for this change.
                                            // Example: an order at status 8 confirmed with yes
                                            // sends id_estatus 9, together with its own id and the
                                            // related ids copied from the selected order.
                                            var cambioEstatus = new CambioEstatus
                                            {
                                                id_cliente = pedidoSelected.id_cliente,
                                                id_estatus = idToChange,
                                                id_pedido = pedidoSelected.ID,
                                                id_socio = pedidoSelected.id_socio,
                                                id_socio_reparto = pedidoSelected.id_socio_reparto,
                                                id_sucursal = pedidoSelected.id_sucursal,
                                                lat = 0,
                                                lng = 0,
                                            };
                                            // The response is checked at three levels: the call
                                            // itself, the result wrapper, and the boolean result.
                                            // A failure at any level shows an alert instead of
                                            // refreshing.
                                            var response = await ApiCalls.ChangeEstatusOrder(cambioEstatus);
                                            if (response.IsSuccess())
                                            {
                                                if (response.Result.IsSuccess())
                                                {
                                                    if (response.Result.Result)
                                                    {
                                                        // The loader covers the refresh. DownloadOrders is
                                                        // awaited so the lists hold the new status before
                                                        // the button text is chosen.
                                                        await PopupNavigation.Instance.PushAsync(loader);
                                                        await DownloadOrders();
                                                        // Example: after a move from 8 to 9, the button text
                                                        // is picked for status 9 and the route is not
                                                        // reloaded, because only a move to 8 reloads it.
                                                        SelectTextButtonOrder(idToChange, pedidoSelected.accesibilidad, pedidoSelected.PedidoAsignado);
                                                        switch (cambioEstatus.id_estatus)
                                                        {
                                                            case 8:
                                                                ReloadRoute(OrderHelperHome);
                                                                break;
                                                        }
                                                        await PopupNavigation.Instance.RemovePageAsync(loader);
                                                        return;
                                                    }
                                                    else
                                                    {
                                                        // The server's Log message is shown when present. A
                                                        // null or empty Log falls back to a generic
                                                        // connection message.
                                                        if (string.IsNullOrEmpty(response.Result.Log))
                                                        {
                                                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));

                                                        }
                                                        else
                                                        {
                                                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(response.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));

                                                        }
                                                        return;
                                                    }
                                                }
                                                else
                                                {
                                                    // The same Log fallback applies when the result
                                                    // wrapper itself reports failure.
                                                    if (string.IsNullOrEmpty(response.Result.Log))
                                                    {
                                                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));

                                                    }
                                                    else
                                                    {
                                                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(response.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));

                                                    }
                                                    return;
                                                }
                                            }
                                            // This alert is reached when the call itself is not
                                            // successful.
                                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al cambiar el estatus al pedido.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                        }
                                        return;
                                    };
                                }
                                else if (OrderHelperHome.idTipoServicio.Equals(2) || OrderHelperHome.idTipoServicio.Equals(3))
                                {
                                    // For services, status 1 is accepted directly and status 8
                                    // finishes the service. Both cases skip the confirmation
                                    // popup.
                                    var servicioSelected = Servicios.Find(s => s.id_servicio == OrderHelperHome.idOrder);
                                    if (servicioSelected.id_estatus.Equals(1))
                                    {
                                        AceptServicio();return;
                                    }
                                    
                                    if (servicioSelected.id_estatus.Equals(8))
                                    {
                                        FinishService(servicioSelected); return;
                                    }

                                    var pageConfirm = new PopUpConfirm("¿Estás seguro de cambiar el estatus al favor");
                                    await PopupNavigation.Instance.PushAsync(pageConfirm);
                                    pageConfirm.Disappearing += PageConfirm_Disappearing;
                                    // As with orders, the confirmation popup is removed first, and
                                    // only a yes answer changes the status.
                                    pageConfirm.Confirm += async (PopUpConfirm.Evento ev) =>
                                    {
                                        await PopupNavigation.Instance.RemovePageAsync(pageConfirm);
                                        if (ev == PopUpConfirm.Evento.SI)
                                        {
                                            int idToChange = 0;
                                            // Service status path: 3→4→5→6→7→8. Status 8 finishes
                                            // the service. Any status not listed returns without
                                            // calling the API.
                                            switch (servicioSelected.id_estatus)
                                            {
                                                case 3:
                                                    idToChange = 4;
                                                    break;

                                                case 4:
                                                    idToChange = 5;
                                                    break;
                                                case 5:
                                                    idToChange = 6;
                                                    break;
                                                case 6:
                                                    idToChange = 7;
                                                    break;
                                                case 7:
                                                    idToChange = 8;
                                                    break;
                                                case 8:
                                                    FinishService(servicioSelected);return;
                                                default:
                                                    return;
                                            }

                                            // The call passes the selected id, the next status,
                                            // the client and the service type. Example: a service
                                            // at status 6 moves to 7, and since 7 is the only
                                            // value that reloads the route, the map is redrawn.
                                            var response = await ApiCalls.ChangeEstatusService((int)OrderHelperHome.idOrder, idToChange, servicioSelected.id_cliente, OrderHelperHome.idTipoServicio);
                                            if (response.IsSuccess())
                                            {
                                                if (response.Result.IsSuccess())
                                                {
                                                    if (response.Result.Result)
                                                    {
                                                        await DownloadOrders();
                                                        SelectTextButtonService(idToChange, servicioSelected.id_tipo_servicio);
                                                        if (idToChange.Equals(7))
                                                        {
                                                            ReloadRoute(OrderHelperHome);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        if (string.IsNullOrEmpty(response.Result.Log))
                                                        {
                                                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));

                                                        }
                                                        else
                                                        {
                                                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(response.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al actualizar la disponibilidad, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                                }
                                                DisponibilityAction = false;
                                            }
                                        }
                                        return;
                                    };
                                }
                                else
                                {
                                    DisponibilityAction = false;
                                }
                                return;
                            }

                            // No order or service is selected, so this click turns availability
                            // on.
                            var statusUpdate = await UpdateDisponibilidad(true);
                            if (statusUpdate)
                            {
                                // UI changes are posted to the main thread because the code after
                                // the await is not guaranteed to run there.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    button.Style = ((Style)Application.Current.Resources["ButtonEndHome"]);
                                    button.Text = "Desconectar";
                                    animationStatus.Animation = "connected.json";
                                    animationStatus.IsVisible = true;
                                    animationIndicator.IsVisible = false;
                                    lblStatus.Text = "Conectado";
                                });
                                // ServiceRunning keeps the GPS service from being started twice.
                                // The disconnect path below stops the service only when this flag
                                // is set.
                                if (!DataApplication.ServiceRunning)
                                {
                                    Services.GPSService.Start();
                                    DataApplication.ServiceRunning = true;
                                }
                            }
                            else
                            {
                                await  PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al actualizar la disponibilidad, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            }
                            DisponibilityAction = false;
                            return;
                        }
                        else
                        {
                            // Any style other than the start style means the user is shown as
                            // connected. This click turns availability off and restores the start
                            // style, the text and the disconnected animation.
                            var statusUpdate = await UpdateDisponibilidad(false);
                            if (statusUpdate)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    button.Style = ((Style)Application.Current.Resources["ButtonStartHome"]);
                                    animationStatus.Animation = "disconnected.json";
                                    button.Text = "Comenzar";
                                    animationStatus.IsVisible = true;
                                    animationIndicator.IsVisible = false;
                                    lblStatus.Text = "Desconectado";
                                });
                                if (DataApplication.ServiceRunning)
                                {
                                    Services.GPSService.Stop();
                                    DataApplication.ServiceRunning = false;

                                }

                            }
                            else
                            {
                                // On failure the button keeps its current style, so the user is
                                // still shown as connected and can try again.
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al actualizar la disponibilidad, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            }
                            DisponibilityAction = false;
                        }

                    }
                }
            }
            catch (Exception) { DisponibilityAction = false; }
        }
    }
}
