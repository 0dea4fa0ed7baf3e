/*
 * Builds the list of finished orders and favors for a date range from two history requests. Each
 * history entry wraps its order or favor along with the kilometres charged, and entries without
 * one are skipped. Both kinds map to PastOrderUI rows, with payment codes turned into text by
 * PaymentText. The finished list replaces Orders in one assignment.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Enums;
using static ValleTo.Models.OrdersUI;

namespace ValleTo.ViewModels
{
    /// <summary>
    /// The driver's finished orders and favors between two dates ("yyyy-MM-dd"; no end date means
    /// the start day only).
    /// </summary>
    public class PastOrdersViewModels : INotifyPropertyChanged
    {
        /// <summary>
        /// Starts empty so the view can bind before the first download.
        /// </summary>
        private ObservableCollection<PastOrderUI> orders = new ObservableCollection<PastOrderUI>();
        public ObservableCollection<PastOrderUI> Orders
        {
            get => orders;
            set
            {
                orders = value;
                OnPropertyChanged(nameof(Orders));
            }
        }

        /// <summary>
        /// Async void entry point for the view; errors are handled inside Download.
        /// </summary>
        public async void SetOrders(string startDate, string endDate)
        {
            await Download(startDate, endDate);
        }

        public async Task Download(string startDate, string endDate)
        {
            try
            {
                // Filled apart from Orders and assigned at the end, so the view sees one change
                // and an exception keeps the previous list.
                var pastOrders = new ObservableCollection<PastOrderUI>();

                var transOrders = await ApiCalls.GetHistoricOrders(startDate, endDate);
                // A failed order request skips the orders but still lets the favors load.
                if (transOrders.IsSuccess() && transOrders.Result?.Result != null)
                    foreach (var h in transOrders.Result.Result.Where(h => h.Pedido != null))
                    {
                        var p = h.Pedido;
                        // Orders always get type 1. Missing payment data becomes 0 and still goes
                        // through PaymentText, and a missing product list becomes empty.
                        pastOrders.Add(new PastOrderUI
                        {
                            idPedido = p.ID,
                            idTipoServicio = 1,
                            estatus = p.id_estatus,
                            Fecha = $"{p.fechaCreacion.ToLocalTime():dd/MM/yyyy}",
                            nombreSucursal = p.Sucursal?.nombre,
                            nombreCliente = p.Cliente?.nombre,
                            tipoPago = p.pedidoPago?.tipoPago ?? 0,
                            tipoPagoText = PaymentText(p.pedidoPago?.tipoPago ?? 0),
                            importe = p.pedidoPago?.importe ?? 0,
                            importeText = (p.pedidoPago?.importe ?? 0).ToString("C"),
                            propina = p.pedidoPago?.propina ?? 0,
                            cambioEntregado = p.pedidoPago?.cambioEntregado ?? 0,
                            Total = p.total.ToString("C"),
                            Destino = p.direccion,
                            repartidorCalificacion = h.CalificacionPedido?.repartidorCalificacion,
                            kmBase = h.kmBase,
                            kmExtra = h.kmExtra,
                            ProductosList = p.Productos ?? new System.Collections.Generic.List<Models.Productos>()
                        });
                    }

                var transServices = await ApiCalls.GetHistoricServices(startDate, endDate);
                // Favor rows leave the branch name, client name, importe and rating at their
                // defaults.
                if (transServices.IsSuccess() && transServices.Result?.Result != null)
                    foreach (var e in transServices.Result.Result.Where(e => e.Servicio != null))
                    {
                        var s = e.Servicio;
                        // The service ID is cast to int so it can share the idPedido field with
                        // orders. The destination is built from its address parts, with missing
                        // ones as empty text.
                        pastOrders.Add(new PastOrderUI
                        {
                            idPedido = (int)s.id_servicio,
                            idTipoServicio = s.id_tipo_servicio,
                            estatus = s.id_estatus,
                            Fecha = $"{s.fechaCreacion.ToLocalTime():dd/MM/yyyy}",
                            tipoPago = s.Pago?.id_metodo_pago ?? 0,
                            tipoPagoText = PaymentText(s.Pago?.id_metodo_pago ?? 0),
                            propina = s.Pago?.propina ?? 0,
                            cambioEntregado = s.Pago?.cambioEntregado ?? 0,
                            Total = (s.Pago?.costoTotalFavor ?? 0).ToString("C"),
                            Destino = s.DireccionDestino?.calle + " " + s.DireccionDestino?.numeroExterior + " " + s.DireccionDestino?.colonia,
                            kmBase = e.kmBase,
                            kmExtra = e.kmExtra,
                            ArticulosList = s.Articulos ?? new System.Collections.Generic.List<Models.Servicio.ServicioArticulo>()
                        });
                    }

                // Replaces the list even when both requests failed, leaving it empty.
                Orders = pastOrders;
            }
            catch (Exception ex)
            {
                // Logged under the wrapper's name, SetOrders.
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "PastOrdersViewModels", "SetOrders"));
            }
        }

        private static string PaymentText(int tipoPago)
        {
            // Any code that is not listed shows "Efectivo".
            switch (tipoPago)
            {
                case (int)PaymentTypeNew.EFECTIVO: return "Efectivo";
                case (int)PaymentTypeNew.TARJETA: return "Tarjeta";
                case (int)PaymentTypeNew.MERCADO_PAGO: return "Mercado pago";
                // A bare 6 also shows "Tarjeta"; since C# forbids duplicate case labels, none of
                // the listed members equals 6.
                case 6: return "Tarjeta";
                case (int)PaymentTypeNew.TERMINAL: return "Terminal";
                case (int)PaymentTypeNew.PAYPAL: return "PayPal";
                case (int)PaymentTypeNew.OXXO: return "OXXO";
                case (int)PaymentTypeNew.SPEI: return "SPEI";
                default: return "Efectivo";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
