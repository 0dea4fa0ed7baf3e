/*
 * Describes one past order for an id_repartidor. It holds branch and order keys, a vehicle id,
 * three kilometre figures plus kmBase and kmExtra, settled and paid flags, and the linked order,
 * its ratings and its commission. The kilometre and money fields are decimal, so adding them
 * avoids binary rounding.
 */
using System;

namespace ValleTo.Models
{
    public class Historico
    {
        public Guid id_sucursal { get; set; }
        public int id_pedido { get; set; }
        public int id_repartidor { get; set; }

        /// <summary>
        /// A string here, while the other ids in this class are int or Guid.
        /// </summary>
        public string idVehiculo { get; set; }
        public decimal km_operador_negocio { get; set; }
        public decimal km_negocio_cliente { get; set; }
        public decimal KM_Recorrido { get; set; }
        public bool liquidado { get; set; }
        public bool pagado { get; set; }

        public decimal kmBase { get; set; }
        public decimal kmExtra { get; set; }

        public Pedido Pedido { get; set; }
        public EntregaCalificaciones CalificacionPedido { get; set; }
        public VWComisionPedido ComisionPedido { get; set; }

        /// <summary>
        /// Each rating is int?, so null (not rated) stays distinct from every score, 0 included.
        /// Each rating sits beside its own comment string.
        /// </summary>
        public class EntregaCalificaciones
        {
            public Guid id_sucursal { get; set; }
            public int id_pedido { get; set; }
            public int? productoCalificacion { get; set; }
            public string productoComentario { get; set; }
            public int? repartidorCalificacion { get; set; }
            public string repartidorComentario { get; set; }
            public int? servicioCalificacion { get; set; }
            public string servicioComentario { get; set; }
            public int? clienteCalificacion { get; set; }
            public string clienteComentario { get; set; }
        }
    }
    /// <summary>
    /// Holds only an order id and a decimal commission.
    /// </summary>
    public class VWComisionPedido
    {
        public int id_pedido { get; set; }
        public decimal comision { get; set; }
    }
}
