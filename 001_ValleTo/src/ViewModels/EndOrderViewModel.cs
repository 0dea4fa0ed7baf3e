/*
 * Backs the end-of-delivery form. DownloadAndSetInfoOrder or DownloadAndSetInfoService looks up
 * one order or favor, preferring the server list and using the local store only when the request
 * fails. It then sets whether cash applies, the total, its currency text and the item details.
 * Cambio is derived: the Cash and Propina setters and the end of each download recompute it.
 * VisibleCash and dTotal do not recompute it, so they must be set before the recomputation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.DAO;
using ValleTo.Enums;
using static ValleTo.Models.OrdersUI;

namespace ValleTo.ViewModels
{
    /// <summary>
    /// The end-of-delivery form: who receives, cash received, tip and the change that follows
    /// (cash - total - tip). dTotal is what the client pays; the cash field shows only for cash
    /// payments.
    /// </summary>
    public class EndOrderViewModel : INotifyPropertyChanged
    {
        private decimal cash;
        public decimal Cash
        {
            get => cash;
            set
            {
                cash = value;
                OnPropertyChanged(nameof(Cash));
                // Recomputed on every edit so the change field follows the typing; Propina does
                // the same.
                UpdateCambio();
            }
        }

        private decimal propina;
        public decimal Propina
        {
            get => propina;
            set
            {
                propina = value;
                OnPropertyChanged(nameof(Propina));
                UpdateCambio();
            }
        }

        private decimal cambio;
        public decimal Cambio
        {
            get => cambio;
            // The setter is public, so the view can write it too, but any later edit of Cash or
            // Propina overwrites it.
            set
            {
                cambio = value;
                OnPropertyChanged(nameof(Cambio));
            }
        }

        private string quienRecibe;
        public string QuienRecibe
        {
            get => quienRecibe;
            set
            {
                quienRecibe = value;
                OnPropertyChanged(nameof(QuienRecibe));
            }
        }

        private bool visibleCash;
        public bool VisibleCash
        {
            get => visibleCash;
            set
            {
                visibleCash = value;
                OnPropertyChanged(nameof(VisibleCash));
            }
        }

        /// <summary>
        /// A plain number with no notification; Total carries its display text. Changing dTotal on
        /// its own does not refresh Cambio.
        /// </summary>
        public decimal dTotal { get; set; }

        private string total;
        public string Total
        {
            get => total;
            set
            {
                total = value;
                OnPropertyChanged(nameof(Total));
            }
        }

        private List<DetailsProductsOrder> complements = new List<DetailsProductsOrder>();
        public List<DetailsProductsOrder> Complements
        {
            get => complements;
            set
            {
                complements = value;
                OnPropertyChanged(nameof(Complements));
            }
        }

        /// <summary>
        /// With cash 500, total 320 and tip 30, the change is 150; with cash 300 it would be -50
        /// and shows 0. For non-cash payments it is 0 whatever is typed.
        /// </summary>
        private void UpdateCambio()
        {
            // Change only applies to cash; it never goes below zero.
            Cambio = VisibleCash ? Math.Max(Cash - dTotal - Propina, 0) : 0;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it or see its errors, which are caught
        /// and logged here.
        /// </summary>
        public async void DownloadAndSetInfoOrder(int idPedido)
        {
            try
            {
                var transOrders = await ApiCalls.GetPedidos();
                // The local OrdersDAO copy is used only when the request fails or returns no list.
                // A successful list that lacks this ID does not fall back and ends the method.
                var order = transOrders.IsSuccess() && transOrders.Result?.Result != null
                    ? transOrders.Result.Result.Find(o => o.ID == idPedido)
                    : OrdersDAO.Instance.Collection.FindOne(o => o.ID == idPedido);
                // Every field stays as it was, so the form keeps its earlier values.
                if (order == null)
                    return;

                VisibleCash = order.pedidoPago.tipoPago == (int)PaymentTypeNew.EFECTIVO;
                dTotal = order.total;
                Total = dTotal.ToString("C");
                Complements = ProductsOrderViewModel.ToDetails(order.Productos);
                // Needed because VisibleCash and dTotal were set without recomputing the change.
                UpdateCambio();
            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "EndOrderViewModel", "DownloadAndSetInfoOrder"));
            }
        }

        public async void DownloadAndSetInfoService(long idServicio)
        {
            try
            {
                var transServices = await ApiCalls.GetServices();
                // Same fallback as for orders, matched on id_servicio.
                var service = transServices.IsSuccess() && transServices.Result?.Result != null
                    ? transServices.Result.Result.Find(s => s.id_servicio == idServicio)
                    : ServicesDAO.Instance.Collection.FindOne(s => s.id_servicio == idServicio);
                if (service == null)
                    return;

                VisibleCash = service.Pago.id_metodo_pago == (int)PaymentTypeNew.EFECTIVO;
                dTotal = service.Pago.costoTotalFavor;
                Total = dTotal.ToString("C");
                Complements = ProductsOrderViewModel.ToDetails(service.Articulos);
                UpdateCambio();
            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "EndOrderViewModel", "DownloadAndSetInfoService"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
