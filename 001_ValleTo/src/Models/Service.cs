/*
 * Defines the data graph for one service, with no logic: Servicio only nests types, and
 * ServicioInfo sits at the root. ServicioInfo points to its items, an origin and a destination
 * address, a status history, two client entries, a payment, a delivery and its ratings. The nested
 * ServicioEntrega adds distances and pay and links back to a ServicioInfo, so the graph can point
 * both ways. A second, flat ServicioEntrega at namespace level repeats the same scalar fields
 * without any references.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace ValleTo.Models
{
    public class Servicio
    {
        /// <summary>
        /// Inside Servicio the simple name ServicioEntrega means this nested type, not the
        /// namespace-level type of the same name.
        /// </summary>
        public class ServicioEntrega
        {
            public long id_servicio { get; set; }
            public int id_repartidor { get; set; }
            public long id_vehiculo { get; set; }
            public decimal kmOrigen { get; set; }
            public decimal kmDestino { get; set; }
            /// <summary>
            /// kmTotal, kmBase and kmExtra are stored values; nothing here derives them from
            /// kmOrigen and kmDestino or keeps them in step.
            /// </summary>
            public decimal kmTotal { get; set; }
            public decimal kmBase { get; set; }
            public decimal kmExtra { get; set; }
            public decimal pagoRepartidor { get; set; }
            public bool repartidorEvaluado { get; set; }
            public ServicioInfo Servicio { get; set; }
            public String codigo { get; set; }
            public ServicioComisiones ServicioComisiones { get; set; }
            /// <summary>
            /// Typed as the enclosing class, so deliveries can chain; following Entrega repeatedly
            /// ends only at a null, and it loops if an instance reaches itself.
            /// </summary>
            public ServicioEntrega Entrega { get; set; }
        }

        public class ServicioComisiones
        {
            public long id_servicio { get; set; }
            public int id_comision_zona_servicio { get; set; }
            /// <summary>
            /// Both are nullable, so an absent commission stays null and is distinct from 0.
            /// </summary>
            public decimal? comision { get; set; }
            public decimal? valorComision { get; set; }
        }

        public class ServicioInfo 
        {
            public long id_servicio { get; set; }
            public int id_cliente { get; set; }
            public int id_estatus { get; set; }
            public int id_tipo_servicio { get; set; }
            public DateTime fechaCreacion { get; set; }
            public String comentario { get; set; }
            public String comentarioRechazo { get; set; }
            public Guid? id_sucursal_reparto { get; set; }
            /// <summary>
            /// Nullable, unlike distanciaEnvio, which reads 0 when never set.
            /// </summary>
            public decimal? kmDestinoCliente { get; set; }
            public decimal distanciaEnvio { get; set; }
            public List<ServicioArticulo> Articulos { get; set; }
            /// <summary>
            /// Both ends share one address type; the property tells which end is which, while each
            /// address also carries its own id_tipo_direccion.
            /// </summary>
            public VServicioDirecciones DireccionOrigen { get; set; }
            public VServicioDirecciones DireccionDestino { get; set; }
            public List<ServicioEstatusInfo> Estatus { get; set; }
            public ServicioClientes ClienteProporciona { get; set; }
            public ServicioClientes ClienteRecibe { get; set; }
            public ServicioPago Pago { get; set; }
            public ServicioEntrega Entrega { get; set; }
            /// <summary>
            /// The only list here created up front, so a fresh ServicioInfo enumerates zero
            /// ratings; Articulos and Estatus stay null until assigned.
            /// </summary>
            public List<ServicioCalificaciones> Calificaciones { get; set; } = new List<ServicioCalificaciones>();
        }

        public class ServicioCalificaciones
        {
            public long ID { get; set; }
            public long id_servicio { get; set; }
            public int id_tipo_servicio { get; set; }
            public int id_tipo_calificacion { get; set; }
            public String tipoCalificacion { get; set; }
            public int calificacion { get; set; }
            public String comentario { get; set; }
        }

        public class ServicioPago { 
            public long id_servicio { get; set; }
            public DateTime fechaPago { get; set; }
            public int id_metodo_pago { get; set; }
            public decimal costoEstimadoProductos { get; set; }
            public decimal costoProductos { get; set; }
            public decimal costoEnvio { get; set; }
            public decimal costoEstimadoTotal { get; set; }
            public decimal costoTotalFavor { get; set; }
            public decimal propina { get; set; }
            public decimal pagadoCon { get; set; }
            public String quienRecibe { get; set; }
            public decimal cambioEntregado { get; set; }
            public String pagaCon { get; set; }
            /// <summary>
            /// These three are nullable, so null marks a missing amount apart from 0, while the
            /// other amounts default to 0.
            /// </summary>
            public decimal? iva { get; set; }
            public decimal? costoAdicional { get; set; }
            public decimal? costoVariable { get; set; }
            public bool liquidado { get; set; }
            public bool pagado { get; set; }
        }

        public class ServicioClientes
        {
            public long id_servicio { get; set; }
            public int id_tipo_usuario_envio { get; set; }
            public int id_tipo_persona { get; set; }
            public String nombre { get; set; }
            public String parentesco { get; set; }
        }

        public class ServicioArticulo
        {
            public long ID { get; set; }
            public long id_servicio { get; set; }
            public long id_articulo { get; set; }
            public String nombre { get; set; }
            public int cantidad { get; set; }
            public String foto { get; set; }
        }

        public class VServicioDirecciones
        {
            public long id_servicio_direccion { get; set; }
            public long id_servicio { get; set; }
            public int id_tipo_servicio { get; set; }
            public String tipoServicio { get; set; }
            public int id_tipo_direccion { get; set; }
            public String tipoDireccion { get; set; }
            public bool activa { get; set; }
            /// <summary>
            /// Nullable, so a row can have no id_direccion.
            /// </summary>
            public long? id_direccion { get; set; }
            public String pais { get; set; }
            public String calle { get; set; }
            public String colonia { get; set; }
            public String numeroInterior { get; set; }
            public String numeroExterior { get; set; }
            public String ciudad { get; set; }
            public String estado { get; set; }
            /// <summary>
            /// As an int, a postal code written 01000 is held as 1000; CP is a separate string that
            /// nothing here ties to it.
            /// </summary>
            public int codigoPostal { get; set; }
            public String CP { get; set; }
            public decimal latitud { get; set; }
            public decimal longitud { get; set; }
            public String referencia { get; set; }
        }

        /// <summary>
        /// Entries of ServicioInfo.Estatus; nothing here keeps them ordered by fechaRegistro.
        /// </summary>
        public class ServicioEstatusInfo {
            public long id_servicio { get; set; }
            public int id_estatus { get; set; }
            public String estatus { get; set; }
            public DateTime fechaRegistro { get; set; }
        }
    }

    /// <summary>
    /// Flat counterpart of Servicio.ServicioEntrega, with the same scalar fields and no links, so
    /// it cannot form cycles; elsewhere in ValleTo.Models the bare name ServicioEntrega refers to
    /// this type.
    /// </summary>
    public class ServicioEntrega
    {
        public long id_servicio { get; set; }
        public int id_repartidor { get; set; }
        public long id_vehiculo { get; set; }
        public decimal kmOrigen { get; set; }
        public decimal kmDestino { get; set; }
        public decimal kmTotal { get; set; }
        public decimal kmBase { get; set; }
        public decimal kmExtra { get; set; }
        public decimal pagoRepartidor { get; set; }
        public bool repartidorEvaluado { get; set; }
    }
}
