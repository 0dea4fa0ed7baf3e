/*
 * Sets the home page's status label, availability button and map routes from the lists of orders
 * (Pedido) and services (ServicioInfo) it is given, and pushes a NextOrders popup when none of
 * them is under way. The job under way is tracked in the shared OrderHelperHome field. When that
 * field is empty and exactly one job is under way, the method fills the field from that job. Once
 * the field is set, the method draws a route from the device location to the job's next stop,
 * looking the job up in the Pedidos and Servicios fields rather than in the arguments. When
 * several jobs are under way and none is chosen, it draws overview routes for all of them. A
 * loader popup covers the screen meanwhile and is taken down on every path after it is pushed,
 * including the error path.
 */
using FFImageLoading.Svg.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Methods;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using ValleTo.ViewModels;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Services;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using static ValleTo.Models.OrdersUI;
using Rg.Plugins.Popup.Pages;
using FFImageLoading;
using FFImageLoading.Cache;
using FFImageLoading.Transformations;
using LeoJHarris.FormsPlugin.Abstractions;
using Plugin.Permissions;
using System.Runtime.CompilerServices;
using ValleTo.Models;
using ValleTo.Views.Home;
using ValleTo.Views.PopUps;
using ValleTo.Views.Orders;
using static ValleTo.Models.Servicio;
using Xamarin.Forms.Shapes;
using Color = Xamarin.Forms.Color;
using Polyline = Xamarin.Forms.GoogleMaps.Polyline;
using MonkeyCache;
using System.Net.Http;
using Lottie.Forms;
using FFImageLoading.Forms;

namespace ValleTo.Views.Home
{
    public partial class Home : ContentPage
    {
        /// <summary>
        /// Set after the footer tap recognizer is first added, so that later calls do not stack
        /// more recognizers on stackFooter, each of which would raise StackTapped_Tapped again.
        /// </summary>
        private bool footerTapAttached;

        /// <summary>
        /// async void, so callers cannot await it or see its exceptions. Every failure inside the
        /// try ends in the catch, which logs it and shows an alert. Code queued with
        /// Device.BeginInvokeOnMainThread runs later, outside this try.
        /// </summary>
        async void SelectActionOrder(List<Pedido> orders, List<ServicioInfo> services)
        {
            // Created up front so the catch can check the popup stack for this same instance,
            // whether or not it was pushed.
            var loader = Methods.Methods.Loader();
            try
            {
                #region -V Validar que los pedidos y servicios no estén vacios V-
                // Returns before the loader is pushed, so a null list changes nothing on screen.
                if (orders == null || services == null)
                {
                    return;
                }
                #endregion
                #region -V Si no tiene pedido para él de entrada -V
                // Only the case where both lists are empty stops here. If there are no orders but
                // there are services, the method goes on to the job checks below.
                if (orders.Count.Equals(0))
                {
                    if (services.Count.Equals(0))
                    {
                        // UI changes are marshalled to the main thread because the caller's thread
                        // is not known. The button and label text follow
                        // DataApplication.ServiceRunning.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            animationStatus.IsVisible = true;
                            animationIndicator.IsVisible = false;
                            if (DataApplication.ServiceRunning)
                            {
                                this.btnDisponibility.Text = "Desconectar";
                                this.lblStatus.Text = "Conectado";
                            }
                            else
                            {
                                this.btnDisponibility.Text = "Comenzar";
                                this.lblStatus.Text = "Desconectado";
                            }
                        });
                        return;
                    }
                }
                #endregion
                // Pushed only after the early exits, so the quick empty cases never show the
                // loader.
                await PopupNavigation.Instance.PushAsync(loader);
                // An order counts as under way when PedidoAsignado is true, whatever its
                // id_estatus is.
                var ordersInProgress = orders.Where(o => o.PedidoAsignado).ToList();
                // A service counts as under way for any id_estatus other than 1. For example,
                // statuses {1, 3, 6} give two services under way.
                var servicesInProgress = services.Where(s => s.id_estatus != 1).ToList();
                if ( ordersInProgress.Count > 0 || servicesInProgress.Count > 0)
                {
                    // Falls back to the last known fix when no current one is returned. Either
                    // call may still give null, and any exception it raises goes to the catch
                    // below.
                    var location = await Geolocation.GetLocationAsync() ?? await Geolocation.GetLastKnownLocationAsync();
                    // Throws only on the paths that use location as the start of a route: an
                    // already chosen job, or exactly one job under way. With several jobs and none
                    // chosen, the routes start at stored coordinates, so a missing fix is accepted
                    // there.
                    if (location == null && (OrderHelperHome != null || ordersInProgress.Count + servicesInProgress.Count == 1))
                    {
                        throw new InvalidOperationException("No se pudo obtener la ubicación");
                    }
                    // No job chosen yet, so the method either picks the single job under way or
                    // asks for a choice.
                    if (OrderHelperHome == null)
                    {
                        // Only exactly one job in total, either one order or one service, counts
                        // as a single job.
                        if (ordersInProgress.Count + servicesInProgress.Count == 1)
                        {
                            #region -V Solo hay un pedido para el y lo traemos para trabajar con el -V
                            // Example: one assigned order plus one service with id_estatus 1 gives
                            // counts 1 and 0, so the order is taken here.
                            if (ordersInProgress.Count == 1)
                            {
                                // Orders are always stored with idTipoServicio 1. Later calls use
                                // this value to pick between the Pedidos and Servicios lookups.
                                this.OrderHelperHome = new OrderHelperHome
                                {
                                    idOrder = ordersInProgress[0].ID,
                                    idTipoServicio = 1
                                };
                                // Always true right after the assignment above.
                                if (this.OrderHelperHome.idTipoServicio.Equals(1))
                                {
                                    // The order is looked up again in the Pedidos field by ID, not
                                    // taken from ordersInProgress. Both map collections are
                                    // cleared first so that only this job's route stays on the
                                    // map.
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        Pedido bpedidos = Pedidos.Find(p => p.ID == this.OrderHelperHome.idOrder);
                                        this.SelectTextButtonOrder(bpedidos.id_estatus, bpedidos.accesibilidad, bpedidos.PedidoAsignado);
                                        this.map.Polylines.Clear();
                                        this.map.Pins.Clear();
                                        // Status below 7 routes from the device to the branch
                                        // (Sucursal). Status 7 or above routes to the customer's
                                        // coordinates. For example, status 4 goes to the branch
                                        // and status 8 to the customer.
                                        if (bpedidos.id_estatus < 7) //Cuando vaya a recoger el pedido
                                        {
                                            await _GoogleAPIViewModel.LoadRoute(location.Latitude.ToString(), location.Longitude.ToString(), bpedidos.Sucursal.latitud.ToString(), bpedidos.Sucursal.longitud.ToString(), bpedidos.ID, true, 1);
                                        }
                                        else
                                        {
                                            await _GoogleAPIViewModel.LoadRoute(location.Latitude.ToString(), location.Longitude.ToString(), bpedidos.clienteLatitud.ToString(), bpedidos.clienteLongitud.ToString(), bpedidos.ID, true, 1);
                                        }
                                    });
                                }
                                // Sets the button text again from the ordersInProgress entry, in
                                // addition to the Pedidos-based call queued above. The ternary
                                // always yields "Pedido en curso" here because the type is 1.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    this.lblStatus.Text = this.OrderHelperHome.idTipoServicio.Equals(1) ? $"Pedido en curso {this.OrderHelperHome.idOrder}" : $"Favor en curso {this.OrderHelperHome.idOrder}";
                                    this.animationIndicator.IsVisible = true;
                                    this.animationStatus.IsVisible = false;
                                    this.btnDisponibility.Style = (Style)Xamarin.Forms.Application.Current.Resources["ButtonStartHome"];
                                    SelectTextButtonOrder(ordersInProgress[0].id_estatus, ordersInProgress[0].accesibilidad, ordersInProgress[0].PedidoAsignado);
                                });
                                // The guard means the loader is removed only if it is still in the
                                // popup stack.
                                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                                {
                                    await PopupNavigation.Instance.RemovePageAsync(loader);
                                }
                                return;
                            }
                            else if (servicesInProgress.Count == 1)
                            {
                                // For services the type comes from id_tipo_servicio, so it may be
                                // any value and not only 2 or 3.
                                this.OrderHelperHome = new OrderHelperHome
                                {
                                    idOrder = servicesInProgress[0].id_servicio,
                                    idTipoServicio = servicesInProgress[0].id_tipo_servicio
                                };
                                // A route is drawn only for types 2 and 3. For any other type,
                                // OrderHelperHome is still set and the label still changes, but
                                // the map is left as it was.
                                if (this.OrderHelperHome.idTipoServicio.Equals(2) || this.OrderHelperHome.idTipoServicio.Equals(3))
                                {
                                    Device.BeginInvokeOnMainThread(async () =>
                                    {
                                        // As with orders, the service is looked up in the
                                        // Servicios field by id_servicio.
                                        ServicioInfo aservicio = Servicios.Find(s => s.id_servicio == this.OrderHelperHome.idOrder);
                                        this.SelectTextButtonService(aservicio.id_estatus, aservicio.id_tipo_servicio);
                                        this.map.Polylines.Clear();
                                        this.map.Pins.Clear();
                                        // Services switch from the origin address to the
                                        // destination at status 6, not 7 as orders do. For
                                        // example, status 5 routes to the origin and status 6 to
                                        // the destination.
                                        if (aservicio.id_estatus < 6)
                                        {
                                            await _GoogleAPIViewModel.LoadRoute(location.Latitude.ToString(), location.Longitude.ToString(), aservicio.DireccionOrigen.latitud.ToString(), aservicio.DireccionOrigen.longitud.ToString(), (int)aservicio.id_servicio, true, aservicio.id_tipo_servicio);
                                        }
                                        else
                                        {
                                            await _GoogleAPIViewModel.LoadRoute(location.Latitude.ToString(), location.Longitude.ToString(), aservicio.DireccionDestino.latitud.ToString(), aservicio.DireccionDestino.longitud.ToString(), (int)aservicio.id_servicio, true, aservicio.id_tipo_servicio);
                                        }
                                    });
                                }
                                // The label reads "Favor en curso" for every service type other
                                // than 1.
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    this.lblStatus.Text = this.OrderHelperHome.idTipoServicio.Equals(1) ? $"Pedido en curso {this.OrderHelperHome.idOrder}" : $"Favor en curso {this.OrderHelperHome.idOrder}";
                                    this.animationIndicator.IsVisible = true;
                                    this.animationStatus.IsVisible = false;
                                    this.btnDisponibility.Style = (Style)Xamarin.Forms.Application.Current.Resources["ButtonStartHome"];
                                    SelectTextButtonService(servicesInProgress[0].id_estatus, servicesInProgress[0].id_tipo_servicio);
                                });
                                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                                {
                                    await PopupNavigation.Instance.RemovePageAsync(loader);
                                }
                                return;
                            }
                            #endregion
                            // Not reached in practice, since a total of exactly one job always
                            // matches one of the two branches above.
                            if (PopupNavigation.Instance.PopupStack.Contains(loader))
                            {
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                            }
                            return;
                        }
                        // Reached only when two or more jobs are under way and none is chosen.
                        // Both animations are hidden and the user is asked to pick one.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.animationStatus.IsVisible = false;
                            this.animationIndicator.IsVisible = false;
                            this.lblStatus.Text = "Selecciona un pedido para continuar";
                            if (DataApplication.ServiceRunning)
                            {
                                this.btnDisponibility.Text = "Desconectar";
                                this.btnDisponibility.Style = (Style)Xamarin.Forms.Application.Current.Resources["ButtonEndHome"];
                            }
                            else
                            {
                                this.btnDisponibility.Text = "Comenzar";
                                this.btnDisponibility.Style = (Style)Xamarin.Forms.Application.Current.Resources["ButtonStartHome"];
                            }
                        });

                        // Example: two assigned orders with statuses 3 and 5 give a single route,
                        // for the status-5 order. Each overview route runs from the branch to the
                        // customer, not from the device.
                        foreach (Pedido pedido in orders.Where(o => o.PedidoAsignado).ToList())
                        {
                            // Orders below status 5 get no overview route.
                            if (pedido.id_estatus >= 5) //5 Cuando ya recogió el pedido el repartidor le hacemos la ruta
                            {
                                await _GoogleAPIViewModel.LoadRoute(pedido.Sucursal.latitud.ToString(), pedido.Sucursal.longitud.ToString(), pedido.clienteLatitud.ToString(), pedido.clienteLongitud.ToString(), pedido.ID, false, 1);
                            }
                        };
                        // Goes through every service passed in, not only servicesInProgress. The
                        // check below picks which ones get a route.
                        foreach (ServicioInfo service in services)
                        {
                            // Status above 1 draws an origin-to-destination route. Statuses 1 or
                            // lower are skipped, even though any status other than 1 counted as
                            // under way above.
                            if (service.id_estatus > 1)
                            {
                                await _GoogleAPIViewModel.LoadRoute(service.DireccionOrigen.latitud.ToString(), service.DireccionOrigen.longitud.ToString(), service.DireccionDestino.latitud.ToString(), service.DireccionDestino.longitud.ToString(), (int)service.id_servicio, false, service.id_tipo_servicio);
                            }
                        };
                        // The awaited route loads run before this, so the loader stays until all
                        // overview routes have been requested.
                        if (PopupNavigation.Instance.PopupStack.Contains(loader))
                        {
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                        }
                        return;
                    }
                    else
                    {
                        // A job was already chosen on an earlier call. Its type picks which field
                        // (Pedidos or Servicios) it is looked up in.
                        if(OrderHelperHome.idTipoServicio.Equals(1))//Si es un pedido
                        { //Hacemos la consulta en el catálogo de pedidos
                            // Same route rule as the single-order path: below status 7 to the
                            // branch, otherwise to the customer, starting from the device
                            // location.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                Pedido bpedidos = Pedidos.Find(p => p.ID == OrderHelperHome.idOrder);
                                this.SelectTextButtonOrder(bpedidos.id_estatus, bpedidos.accesibilidad, bpedidos.PedidoAsignado);
                                this.map.Polylines.Clear();
                                this.map.Pins.Clear();
                                if (bpedidos.id_estatus < 7) //Cuando vaya a recoger el pedido
                                {
                                    await _GoogleAPIViewModel.LoadRoute(location.Latitude.ToString(), location.Longitude.ToString(), bpedidos.Sucursal.latitud.ToString(), bpedidos.Sucursal.longitud.ToString(), bpedidos.ID, true, 1);
                                }
                                else
                                {
                                    await _GoogleAPIViewModel.LoadRoute(location.Latitude.ToString(), location.Longitude.ToString(), bpedidos.clienteLatitud.ToString(), bpedidos.clienteLongitud.ToString(), bpedidos.ID, true, 1);
                                }
                            });
                        }
                        else if (OrderHelperHome.idTipoServicio.Equals(2) || OrderHelperHome.idTipoServicio.Equals(3))
                        { //Hacemos la consulta en el catálogo de servicios
                            // Same route rule as the single-service path: below status 6 to the
                            // origin, otherwise to the destination.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                ServicioInfo aservicio = Servicios.Find(s => s.id_servicio == OrderHelperHome.idOrder);
                                this.SelectTextButtonService(aservicio.id_estatus, aservicio.id_tipo_servicio);
                                this.map.Polylines.Clear();
                                this.map.Pins.Clear();
                                if (aservicio.id_estatus < 6)
                                {
                                    await _GoogleAPIViewModel.LoadRoute(location.Latitude.ToString(), location.Longitude.ToString(), aservicio.DireccionOrigen.latitud.ToString(), aservicio.DireccionOrigen.longitud.ToString(), (int)aservicio.id_servicio, true, aservicio.id_tipo_servicio);
                                }
                                else
                                {
                                    await _GoogleAPIViewModel.LoadRoute(location.Latitude.ToString(), location.Longitude.ToString(), aservicio.DireccionDestino.latitud.ToString(), aservicio.DireccionDestino.longitud.ToString(), (int)aservicio.id_servicio, true, aservicio.id_tipo_servicio);
                                }
                            });
                        }
                        // Unlike the first-selection paths, this leaves animationStatus and the
                        // button style unchanged and only refreshes the label and indicator.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.lblStatus.Text = this.OrderHelperHome.idTipoServicio.Equals(1) ? $"Pedido en curso {this.OrderHelperHome.idOrder}" : $"Favor en curso {this.OrderHelperHome.idOrder}";
                            this.animationIndicator.IsVisible = true;
                        });
                    // This return ends the chosen-job path.
                    if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                    }
                    return;
                    }
                }
                else
                {
                    // No order is assigned and every service has status 1.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.animationStatus.IsVisible = false;
                        this.animationIndicator.IsVisible = false;
                        this.lblStatus.Text = "Hay pedidos cerca de tu zona";
                        if (DataApplication.ServiceRunning)
                        {
                            this.btnDisponibility.Text = "Desconectar";
                            this.btnDisponibility.Style = (Style)Xamarin.Forms.Application.Current.Resources["ButtonEndHome"];
                        }
                        else
                        {
                            this.btnDisponibility.Text = "Comenzar";
                            this.btnDisponibility.Style = (Style)Xamarin.Forms.Application.Current.Resources["ButtonStartHome"];
                        }
                    });
                    // Pushes NextOrders only when no popup of that exact type is already in the
                    // stack, so repeated calls do not open duplicates.
                    if (PopupNavigation.Instance.PopupStack.ToList().Find(x => x.GetType() == typeof(NextOrders))==null)
                    {
                        // Handlers are attached before the push so the Disappearing and acept
                        // events of this instance are caught from the start.
                        var nextOrdersPage = new NextOrders();
                        nextOrdersPage.Disappearing += NextOrdersPage_Disappearing;
                        nextOrdersPage.acept += NextOrdersPage_acept;
                        // Sets the shared App.Page value before the popup is shown.
                        App.Page = "Next";
                        await PopupNavigation.Instance.PushAsync(nextOrdersPage);
                    }
                }
                #region -V Mostrar detalles del viaje -V
                // Only the no-jobs-under-way branch reaches this point, because every other path
                // returns earlier. The recognizer is added to stackFooter only once.
                if (!footerTapAttached)
                {
                    // The recognizer is added after the NextOrders popup is pushed. The loader is
                    // removed afterwards even though NextOrders now sits above it, because
                    // RemovePageAsync is given the loader page itself.
                    TapGestureRecognizer informationOrderTapped = new TapGestureRecognizer();
                    informationOrderTapped.Tapped += StackTapped_Tapped;
                    this.stackFooter.GestureRecognizers.Add(informationOrderTapped);
                    footerTapAttached = true;
                }
                // The last loader removal on the no-jobs path.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
                #endregion
            }
            catch (Exception e)
            {
                // The error is logged with the page and method names before the alert is shown.
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(e.Message, "Home", "SelectActionOrder"));
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al cargar la lista de pedidos, reintenta más tarde", Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                // The guard covers a failure before the push, where the loader was never added to
                // the stack. The alert pushed just before this stays open.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
        }
    }
}
