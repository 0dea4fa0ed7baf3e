/*
 * Builds the rows for orders and favors still waiting for a driver. Download calls the shared
 * DownloadOrders with the waiting filters. DownloadOrders fetches the server's orders and favors,
 * keeps those each filter accepts, and maps them to NextOrderUI rows with ToOrderUI and
 * ToServiceUI. InProgressOrdersViewModels reuses these with its own filters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Models;
using static ValleTo.Models.OrdersUI;
using static ValleTo.Models.Servicio;

namespace ValleTo.ViewModels
{
    /// <summary>
    /// Orders and favors waiting for a driver: orders not yet assigned and favors below status 2,
    /// as HomeV4_2 counts them.
    /// </summary>
    public class NextOrdersViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<NextOrderUI> orders = new ObservableCollection<NextOrderUI>();
        public ObservableCollection<NextOrderUI> Orders
        {
            get => orders;
            set
            {
                orders = value;
                OnPropertyChanged(nameof(Orders));
            }
        }

        /// <summary>
        /// Fire-and-forget wrapper; callers that need to wait use Download.
        /// </summary>
        public async void DownloadAnSetNextOrders()
        {
            await Download();
        }

        public async Task Download()
        {
            try
            {
                // On an exception the old list stays and the error is logged.
                Orders = await DownloadOrders(p => !p.PedidoAsignado, s => s.id_estatus < 2);
            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "NextOrdersViewModel", "DownloadAnSetNextOrders"));
            }
        }

        /// <summary>
        /// The orders and favors the two filters let through, as rows; InProgressOrdersViewModels lists with it too.
        /// </summary>
        internal static async Task<ObservableCollection<NextOrderUI>> DownloadOrders(Func<Pedido, bool> orderFilter, Func<ServicioInfo, bool> serviceFilter)
        {
            // A fresh collection, so the caller swaps in a complete list instead of watching one
            // fill.
            var ordersUI = new ObservableCollection<NextOrderUI>();
            // Orders come first, then favors, each in server order. A failed request just leaves
            // its part out, so the result can hold only favors, only orders or nothing, with no
            // error.
            var transOrders = await ApiCalls.GetPedidos();
            if (transOrders.IsSuccess() && transOrders.Result?.Result != null)
                foreach (var o in transOrders.Result.Result.Where(orderFilter))
                    ordersUI.Add(ToOrderUI(o));

            var transServices = await ApiCalls.GetServices();
            if (transServices.IsSuccess() && transServices.Result?.Result != null)
                foreach (var s in transServices.Result.Result.Where(serviceFilter))
                    ordersUI.Add(ToServiceUI(s));

            return ordersUI;
        }

        /// <summary>
        /// Orders always get IdType 1 and use the order's address. The labels carry inline HTML
        /// markup, and the date is shown in local time.
        /// </summary>
        internal static NextOrderUI ToOrderUI(Pedido o)
        {
            return new NextOrderUI
            {
                IdOrder = o.ID,
                IdType = 1,
                Title = $"Pedido {o.ID}",
                TitleType = $"<strong style=\"color:black\">Tipo:</strong> Reparto",
                Address = $"<strong style=\"color:black\">Dirección:</strong> {o.direccion}",
                idClient = o.id_cliente,
                CreationDate = $"{o.fechaCreacion.ToLocalTime():dd/MM/yyyy}"
            };
        }

        /// <summary>
        /// A favor's IdType is its own service type: 2 is labeled "Compra" and any other value
        /// "Envío". Its address is the origin's, with missing parts as empty text.
        /// </summary>
        internal static NextOrderUI ToServiceUI(ServicioInfo s)
        {
            return new NextOrderUI
            {
                IdOrder = s.id_servicio,
                IdType = s.id_tipo_servicio,
                Title = $"Favor {s.id_servicio}",
                TitleType = s.id_tipo_servicio.Equals(2) ? "<strong style=\"color:black\">Tipo:</strong> Compra" : "<strong style=\"color:black\">Tipo:</strong> Envío",
                Address = "<strong style=\"color:black\">Dirección:</strong> " + s.DireccionOrigen?.calle + " " + s.DireccionOrigen?.numeroExterior + " " + s.DireccionOrigen?.colonia,
                idClient = s.id_cliente,
                CreationDate = $"{s.fechaCreacion.ToLocalTime():dd/MM/yyyy}"
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
