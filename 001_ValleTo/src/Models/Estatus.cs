/*
 * Carries a status change for an order: id_pedido, id_cliente and id_socio, the new id_estatus, a
 * latitude and longitude pair, and the branch Guid.
 */
using System;

namespace ValleTo.Models
{
    public class Estatus
    {
        public class CambioEstatus
        {
            public int id_pedido { get; set; }
            public int id_cliente { get; set; }
            public int id_socio { get; set; }

            public int id_estatus { get; set; }
            public double lat { get; set; }
            public double lng { get; set; }
            /// <summary>
            /// Nullable but starts at 0, so an instance holds 0 rather than null unless a caller
            /// sets null.
            /// </summary>
            public int? id_socio_reparto { get; set; } = 0;

            public Guid id_sucursal { get; set; }
        }

    }

}
