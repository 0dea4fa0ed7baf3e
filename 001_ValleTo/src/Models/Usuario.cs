/*
 * Defines the data graph for an order, with no logic beyond one computed property. Pedido links
 * its product lines, delivery, Cliente and Sucursal summaries, payment, current status,
 * commissions and an OrderRepartoData record. Each product line holds complement groups; their
 * Complementos base lists RelComplementosLista options, and each option points to a
 * ListaComplementos entry. OrderRepartoData adds its two distance legs into KM_Recorrido on every
 * read. Fachada, EstatusPedido and VersionApp stand alone.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ValleTo.Models
{
    public class Pedido
    {
        public int ID { get; set; }
        public DateTime fechaCreacion { get; set; }
        /// <summary>
        /// Nullable while id_socio is not, so an order can exist with no id_socio_reparto;
        /// id_sucursal_reparto below works the same way.
        /// </summary>
        public int? id_socio_reparto { get; set; }
        public int id_cliente { get; set; }
        public String direccion { get; set; }
        public decimal clienteLatitud { get; set; }
        public int id_socio { get; set; }
        public decimal clienteLongitud { get; set; }
        public int id_estatus { get; set; }
        public Guid id_sucursal { get; set; }
        public bool entregaDomicilio { get; set; }
        /// <summary>
        /// A TimeSpan, not a DateTime, so it carries a time offset with no date.
        /// </summary>
        public TimeSpan horaRecoleccion { get; set; }
        public decimal total { get; set; }
        public String comentarioRechazo { get; set; }
        public Guid? id_sucursal_reparto { get; set; }
        public Int16 accesibilidad { get; set; }

        public List<Productos> Productos { get; set; }
        public Entrega Entrega { get; set; }
        public ClienteResumenPedido Cliente { get; set; }
        public PedidoPago pedidoPago { get; set; }
        public SucursalResumenPedido Sucursal { get; set; }
        public PedidoEstatusActual InfoEstatusActual { get; set; }
        public List<VWComisionesPedido> Comisiones { get; set; }

        /// <summary>
        /// Stored flag; nothing here sets it from id_socio_reparto or Entrega.
        /// </summary>
        public bool PedidoAsignado { get; set; }
        public String referencia { get; set; }
        public DateTime? fecha_listo { get; set; }

        public OrderRepartoData RepartoData { get; set; }
    }


    public class OrderRepartoData
    {
        public Guid id_sucursal { get; set; }
        public int id_pedido { get; set; }
        public int id_repartidor { get; set; }
        /// <summary>
        /// Int64 here, whereas Entrega keeps its vehicle id as the string idVehiculo.
        /// </summary>
        public Int64 id_vehiculo { get; set; }
        public Decimal km_operador_negocio { get; set; }
        public Decimal km_negocio_cliente { get; set; }
        /// <summary>
        /// Computed on each read and never stored: with km_operador_negocio 3.5 and
        /// km_negocio_cliente 2.25 it returns 5.75, and changing either leg changes it at once.
        /// </summary>
        public decimal KM_Recorrido => km_operador_negocio + km_negocio_cliente;
        public bool liquidado { get; set; }
        public bool pagado { get; set; }
        public decimal pagoRepartidor { get; set; }
        public decimal kmBase { get; set; }
        public decimal kmExtra { get; set; }
    }

    public class Productos
    {
        public int ID { get; set; }
        public int id_pedido { get; set; }
        public int id_producto { get; set; }
        public String nombreProducto { get; set; }
        public decimal precio { get; set; }
        public int cantidad { get; set; }
        public decimal precioRegular { get; set; }
        public int? id_descuento { get; set; }
        public int? id_combo { get; set; }
        /// <summary>
        /// A text form kept beside the Complementos list; nothing here builds one from the other.
        /// </summary>
        public String ComplementosString { get; set; }
        public String comentario { get; set; }
        /// <summary>
        /// Stored, not computed: nothing here derives it from precio, cantidad or complement costs.
        /// </summary>
        public decimal costo_final { get; set; }
        public List<ComplementosPedProd> Complementos { get; set; }
    }

    /// <summary>
    /// Inherits the group fields from Complementos, including its relComplementosListas options,
    /// and adds the order links and the ProductosComplementos list.
    /// </summary>
    public class ComplementosPedProd : Complementos
    {
        public int id_pedido { get; set; }
        public int id_pedido_producto { get; set; }
        public List<PedidoProductosComplementosGet> ProductosComplementos { get; set; }
    }

    /// <summary>
    /// Extends the base line with id_complemento; the base types id_pedido_producto as long, while
    /// ComplementosPedProd uses int.
    /// </summary>
    public class PedidoProductosComplementosGet : PedidoProductosComplementos
    {
        public long id_complemento { get; set; }
    }

    public class PedidoProductosComplementos
    {
        public long id_pedido_producto { get; set; }
        public long id_rel_complemento_lista { get; set; }
        /// <summary>
        /// Nullable, unlike RelComplementosLista.costo, so a line can carry no cost rather than 0.
        /// </summary>
        public decimal? costo { get; set; }
        public String descripcion { get; set; }
    }

    public class Complementos
    {
        public long ID { get; set; }
        public Guid? id_socio { get; set; }
        public Guid id_sucursal { get; set; }
        public int id_producto { get; set; }
        public string nombre { get; set; }
        public bool obligatorio { get; set; }
        /// <summary>
        /// Plain numbers; nothing here checks how many options are picked against max_opciones, or
        /// whether obligatorio is met.
        /// </summary>
        public int tipo_seleccion { get; set; }
        public Int16 max_opciones { get; set; }
        public Int16 secuencia { get; set; }
        public bool activo { get; set; }
        public int? usuario { get; set; }
        public DateTime fecha { get; set; }
        public List<RelComplementosLista> relComplementosListas { get; set; }
    }

    public class RelComplementosLista
    {
        public long ID { get; set; }
        public long id_complemento { get; set; }
        public long? id_lista_complemento { get; set; }
        public decimal costo { get; set; }
        public bool activo { get; set; }
        public Int16 secuencia { get; set; }
        public int? usuario { get; set; }
        public DateTime? fecha { get; set; }
        public String Nombre { get; set; }

        /// <summary>
        /// Navigation to the ListaComplementos row; it stays null until set, and
        /// id_lista_complemento may also be null.
        /// </summary>
        public ListaComplementos Complemento { get; set; }
    }

    public class ListaComplementos
    {
        public Int64 ID { get; set; }
        public Guid? id_socio { get; set; }
        public Guid? id_sucursal { get; set; }
        public String descripcion { get; set; }
        public int? usuario { get; set; }
        public DateTime fecha { get; set; }
    }

    public class VWComisionesPedido
    {
        public int id_pedido { get; set; }
        public int id_comision_sucursal { get; set; }
        public decimal monto { get; set; }
        public String nombre { get; set; }
        public decimal valor_comision { get; set; }
        /// <summary>
        /// A byte, so it holds 0 to 255.
        /// </summary>
        public byte id_tipo_monto { get; set; }
    }

    public class PedidoEstatusActual
    {
        public int ID { get; set; }
        public String estatus { get; set; }
        public String adminNegocio { get; set; }
        public String adminNegocioReparto { get; set; }
    }

    public class Fachada
    {
        public int ID { get; set; }
        public Guid id_sucursal { get; set; }
        public String foto { get; set; }
        /// <summary>
        /// DateTime.UtcNow is read once per construction, with Kind Utc; assigning fecha afterwards
        /// replaces it.
        /// </summary>
        public DateTime fecha { get; set; } = DateTime.UtcNow;
    }

    public class PedidoPago
    {
        public int id_pedido { get; set; }
        public int tipoPago { get; set; }
        public decimal importe { get; set; }
        public decimal cambioEntregado { get; set; }
        public decimal propina { get; set; }
        public decimal totalPagado { get; set; }
        public decimal totalDescuento { get; set; }
        public decimal costoEnvio { get; set; }
        public DateTime fechaPago { get; set; }
        public decimal pagadoCon { get; set; }
        public String pagaCon { get; set; }
    }

    public class EstatusPedido
    {
        public int ID { get; set; }
        public String estatus { get; set; }
        public String descripcion { get; set; }
    }

    public class Entrega
    {
        public Guid id_sucursal { get; set; }
        public int id_pedido { get; set; }
        public int id_repartidor { get; set; }
        public String idVehiculo { get; set; }
        public int repartidorCalificacion { get; set; }
    }

    /// <summary>
    /// Two strings with no parsing; nothing here compares versions.
    /// </summary>
    public class VersionApp
    {
        public String version { get; set; }
        public String tipo { get; set; }
    }
}
