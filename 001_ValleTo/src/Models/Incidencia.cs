/*
 * Reports an incident of one type for an id_repartidor at a branch. TipoIncidencia lists the
 * types, each with a description and a message.
 */
using System;

namespace ValleTo.Models
{
    public class Incidencia
    {
        public int id_tipo_incidencia { get; set; }
        /// <summary>
        /// Nullable, so an incident can be sent with no order attached.
        /// </summary>
        public int? id_pedido { get; set; }
        public int id_repartidor { get; set; }

        public Guid id_sucursal { get; set; }

        public class TipoIncidencia
        {
            public int ID { get; set; }
            public string descripcion { get; set; }
            public string mensaje { get; set; }
        }
    }
}
