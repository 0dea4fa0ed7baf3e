/*
 * Holds two plain data shapes with no behavior inside an otherwise empty Positions class: an
 * order-linked point whose decimal coordinates are required, and a timestamped point whose
 * coordinates may be null.
 */
using System;

namespace ValleTo.Models
{
    public class Positions
    {
        public class Posicion
        {
            public int id_pedido { get; set; }
            public Guid? id_sucursal_reparto { get; set; }
            public int id_estatus { get; set; }
            public decimal latitud { get; set; }
            public decimal longitud { get; set; }

            public int id_socio { get; set; }
            public int? id_socio_reparto { get; set; } 
        }

        public class RepartidorUltimaUbicacion
        {
            public int id_repartidor { get; set; }
            public Guid id_sucursal { get; set; }
            /// <summary>
            /// Nullable, so a record with no reading keeps null here instead of 0.
            /// </summary>
            public Decimal? lat { get; set; }
            public Decimal? lng { get; set; }
            public DateTime fecha { get; set; }
        }
    }
}
