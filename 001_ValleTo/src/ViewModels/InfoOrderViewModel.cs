/*
 * Fills the order card from either an order (SetInfoOrder) or a favor (SetInfoService). Both set
 * the same text fields, writing "No Aplica" to the money fields that do not apply. Both then raise
 * change notification for the main fields in one batch through Notify. The constructor only stores
 * the order ID and type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ValleTo.Enums;
using ValleTo.Models;
using static ValleTo.Models.Servicio;

namespace ValleTo.ViewModels
{
    /// <summary>
    /// The order card of the legacy map page (InfoOrder): client, business, pickup hour, addresses,
    /// what to pay and collect, and the references and facade photos its address popups show.
    /// </summary>
    public class InfoOrderViewModel : INotifyPropertyChanged
    {
        private readonly int IdOrder;
        private readonly int IdType;

        public string Title { get; set; }
        public string NameClient { get; set; }
        public string NameBusiness { get; set; }
        public string RecolectionHour { get; set; }
        public string AddressBusiness { get; set; }
        public string AddressClient { get; set; }
        public string TotalPay { get; set; }
        public string TotalCollect { get; set; }
        public string ClientCash { get; set; }
        public string ReferencesNegocio { get; set; }
        public string ReferencesClient { get; set; }
        public List<string> FachadasNegocio { get; set; } = new List<string>();

        public InfoOrderViewModel(int idOrder, int idType)
        {
            IdOrder = idOrder;
            IdType = idType;
        }

        public void SetInfoOrder(Pedido p)
        {
            // Cash decides whether the pay, collect and client-cash fields show amounts or "No
            // Aplica".
            bool cash = p.pedidoPago.tipoPago == (int)PaymentTypeNew.EFECTIVO;
            Title = $"Pedido {p.ID}";
            NameClient = p.Cliente?.nombre;
            NameBusiness = p.Sucursal?.nombre;
            // The hour is turned into text and parsed back, so it is read with the current culture
            // before being shown as a short time.
            RecolectionHour = Convert.ToDateTime(p.horaRecoleccion.ToString()).ToShortTimeString();
            AddressBusiness = p.Sucursal?.direccion;
            AddressClient = p.direccion;
            // TotalPay is the payment's importe and TotalCollect is the order total.
            TotalPay = cash ? p.pedidoPago.importe.ToString("C") : "No Aplica";
            TotalCollect = cash ? p.total.ToString("C") : "No Aplica";
            ClientCash = cash ? p.pedidoPago.pagaCon : "No Aplica";
            ReferencesNegocio = p.Sucursal?.referencia;
            ReferencesClient = p.referencia;
            // A branch without facades gets an empty list, never null.
            FachadasNegocio = p.Sucursal?.fachadas ?? new List<string>();
            Notify();
        }

        public void SetInfoService(ServicioInfo s)
        {
            // With no Pago the lifted comparison is false, so the favor counts as non-cash.
            bool cash = s.Pago?.id_metodo_pago == (int)PaymentTypeNew.EFECTIVO;
            Title = $"Favor {s.id_servicio}";
            NameClient = s.ClienteRecibe?.nombre;
            NameBusiness = s.ClienteProporciona?.nombre;
            RecolectionHour = s.fechaCreacion.ToLocalTime().ToShortTimeString();
            // Missing address parts join as empty text, so an absent origin shows only the two
            // spaces.
            AddressBusiness = s.DireccionOrigen?.calle + " " + s.DireccionOrigen?.numeroExterior + " " + s.DireccionOrigen?.colonia;
            AddressClient = s.DireccionDestino?.calle + " " + s.DireccionDestino?.numeroExterior + " " + s.DireccionDestino?.colonia;
            TotalPay = "No Aplica";
            TotalCollect = cash ? (s.Pago?.costoTotalFavor ?? 0).ToString("C") : "No Aplica";
            ClientCash = cash ? s.Pago?.pagaCon : "No Aplica";
            ReferencesNegocio = s.DireccionOrigen?.referencia;
            ReferencesClient = s.DireccionDestino?.referencia;
            // Favors carry no facades, so a previous order's photos are cleared.
            FachadasNegocio = new List<string>();
            Notify();
        }

        private void Notify()
        {
            // References and facades are not in this list, so a view already bound to them is not
            // told of their new values.
            foreach (var name in new[] { nameof(Title), nameof(NameClient), nameof(NameBusiness), nameof(RecolectionHour), nameof(AddressBusiness),
                nameof(AddressClient), nameof(TotalPay), nameof(TotalCollect), nameof(ClientCash) })
                OnPropertyChanged(name);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
