/*
 * Collects view-model shapes for order screens. They are a home-screen order key, a summary of the
 * next order, product lines with groups of complements, and a large PastOrderUI record for order
 * history. PastOrderUI comes with preset Spanish captions and visibility defaults, so a fresh
 * instance already has headings and a "Ver más" label before data arrives. Several values appear
 * both as numbers and as text (importe and importeText, tipoPago and tipoPagoText), and nothing
 * here keeps each pair in step.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ValleTo.Models
{
    public class OrdersUI
    {
        public class OrderHelperHome
        {
            /// <summary>
            /// long here, while PastOrderUI.idPedido is int, so moving an id between them needs a
            /// cast that overflows above int.MaxValue.
            /// </summary>
            public long idOrder { get; set; }

            public int idTipoServicio { get; set; }
        }

        public class NextOrderUI
        {
            public long IdOrder { get; set; }
            public String Title { get; set; }
            public int IdType { get; set; }
            public string TitleType { get; set; }
            /// <summary>
            /// An int, so only whole distance units fit.
            /// </summary>
            public int Distance { get; set; }
            public String Address { get; set; }
            /// <summary>
            /// A string rather than a DateTime, so ordering by it compares text, not time.
            /// </summary>
            public string CreationDate { get; set; }
            public int idClient { get; set; }
        }
        public class DetailsProductsOrder
        {
            public string Name { get; set; }
            public string Quantity { get; set; }
            public string Price { get; set; }

            /// <summary>
            /// Starts empty, so adding complements never needs a null check. HasComplements is a
            /// separate flag that isn't updated when this list changes, so set both together.
            /// HasComents and Coment work the same way.
            /// </summary>
            public List<ComplementsUI> ListComplements { get; set; } = new List<ComplementsUI>();

            public bool HasComplements { get; set; }

            public bool HasComents { get; set; }
            public string Coment { get; set; }
        }

        public class ComplementsUI
        {
            public string Title { get; set; }
            public string Complements { get; set; }
        }
        public class ProductoHelper
        {
            public string nameProducto { get; set; }
        }

        public class PastOrderUI
        {
            public string InfoGral { get; set; }
            /// <summary>
            /// These captions and the Visible flags set to true below are preset for every
            /// instance, so a caller only fills in the data fields.
            /// </summary>
            public string TituloGralPedido { get; set; } = "Datos generales del pedido";

            public string TituloIDPedido { get; set; } = "Número de pedido:";

            public string TituloNombreNegocio { get; set; } = "Nombre del negocio:";

            public string TituloNombreCliente { get; set; } = "Nombre del cliente:";

            public string TituloCostoTotalPedido { get; set; } = "Costo total del pedido:";

            public int idPedido { get; set; }

            public int idTipoServicio { get; set; }

            public int estatus { get; set; }

            public string Fecha { get; set; }


            /// <summary>
            /// Product1 to Product3 are three fixed text slots. Productos and ProductosList below
            /// have no such limit.
            /// </summary>
            public string Product1 { get; set; }


            public string Product2 { get; set; }


            public string Product3 { get; set; }


            public string Total { get; set; }


            public string Recolectar { get; set; }

            ////DESTINO
            public string Destino { get; set; }

            public bool VisibleHoraEntrega { get; set; } = true;

            /// <summary>
            /// The numeric code and tipoPagoText are set independently, for example 1 with a
            /// matching label, and nothing here derives one from the other.
            /// </summary>
            public int tipoPago { get; set; }

            public decimal importe { get; set; }
            public string importeText { get; set; }

            /// <summary>
            /// El monto recibido - pedido = sencambio
            /// </summary>
            public Decimal cambioEntregado { get; set; }

            public decimal propina { get; set; }

            public string fechaPago { get; set; }


            /// <summary>
            /// Stays null when the order has no rating. Star1 to Star5 are separate strings and
            /// aren't computed from it here.
            /// </summary>
            public int? repartidorCalificacion { get; set; }

            public string Star1 { get; set; }

            public string Star2 { get; set; }

            public string Star3 { get; set; }

            public string Star4 { get; set; }

            public string Star5 { get; set; }


            public bool VisibleMsj { get; set; }

            public bool VisibleCalificacion { get; set; }


            public bool visibleViewMoreHistoric { get; set; }

            /// <summary>
            /// Starts true, with TextLblViewMoreHistoric set to "Ver más", while
            /// visibleViewMoreHistoric starts false. A new item therefore has the label flag on and
            /// the extra-section flag off.
            /// </summary>
            public bool visibleLblViewMoreHistoric { get; set; } = true;

            public string EstatusPedidoText { get; set; }

            public bool VisibleTituloNombreNegocio { get; set; } = true;

            public bool VisibleTituloNombreCliente { get; set; } = true;

            public bool VisibleTituloEstatus { get; set; } = true;
            public string TextLblViewMoreHistoric { get; set; } = "Ver más";


            public string tipoPagoText { get; set; }

            public string nombreSucursal { get; set; }

            public string nombreCliente { get; set; }

            public string monto { get; set; }

            public string costoEnvio { get; set; }

            public string Comision { get; set; }

            public string totalKilometros { get; set; }


            /// <summary>
            /// These Visible flags default to false, unlike the caption flags above, so each stays
            /// off until a caller sets it.
            /// </summary>
            public bool VisibleCostoTotal { get; set; }

            public bool VisibleComision { get; set; }

            public bool VisiblePagoNegocio { get; set; }

            public bool VisibleCobroCliente { get; set; }

            public bool VisiblePropina { get; set; }

            public bool VisibleMonto { get; set; } 

            public bool VisibleIndicadorEstatus { get; set; }


            public decimal kmBase { get; set; }

            public decimal kmExtra { get; set; }


            /// <summary>
            /// Productos is null until assigned, whereas ProductosList and ArticulosList start as
            /// empty lists. Code that reads Productos must handle null.
            /// </summary>
            public List<ProductoHelper> Productos { get; set; }
            public List<Productos> ProductosList { get; set; } = new List<Productos>();

            public List<Servicio.ServicioArticulo> ArticulosList { get; set; } = new List<Servicio.ServicioArticulo>();


            
        }
        
    }
}
