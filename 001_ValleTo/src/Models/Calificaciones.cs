using System;

namespace ValleTo.Models.Calificaciones
{
    /// <summary>
    /// The driver's rating of the client of an order.
    /// </summary>
    public class Calificacion
    {
        public int id_pedido { get; set; }
        public Guid id_sucursal { get; set; }
        public int clienteCalificacion { get; set; }
        public String comentario { get; set; }
    }

    /// <summary>
    /// The driver's rating of the client of an errand service.
    /// </summary>
    public class CalificacionRepartidorACliente
    {
        public int Calificacion { get; set; }
        public String comentario { get; set; }
        public long idServicio { get; set; }
        public int tipoServicio { get; set; }
    }

    /// <summary>
    /// A rating the driver received for one order or service.
    /// </summary>
    public class CalificacionRepartidorV2
    {
        public long id_pedido { get; set; }
        public int id_tipo_servicio { get; set; }
        public int repartidorCalificacion { get; set; }
        public String repartidorComentario { get; set; }
        public DateTime fecha { get; set; }
    }
}
