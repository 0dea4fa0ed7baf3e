using System;
using System.Collections.Generic;

namespace ValleTo.Models
{
    /// <summary>
    /// Parts of an order and of a chat as the server sends them inside Pedido and ChatInfo.
    /// </summary>
    public class AceptarPedidoRepartidor
    {
        public int IdPedido { get; set; }
    }

    public class ClienteResumenPedido
    {
        public String nombre { get; set; }
    }

    public class SucursalResumenPedido
    {
        public String nombre { get; set; }
        public decimal latitud { get; set; }
        public decimal longitud { get; set; }
        public String direccion { get; set; }
        public String referencia { get; set; }
        /// <summary>
        /// Paths of the front photos, relative to ApiServices.URL.
        /// </summary>
        public List<String> fachadas { get; set; }
    }

    public class Integrante
    {
        public int Id { get; set; }
    }

    /// <summary>
    /// StatusCode values of the outer Transaction that are not HTTP codes: set by ApiServices when
    /// the request did not get an answer.
    /// </summary>
    public enum HttpStatus
    {
        UnknownFailureStatus = -1
    }
}
