using System;
using System.Collections.Generic;

namespace ValleTo.Models.Chat
{
    /// <summary>
    /// A message the driver sends to a chat of an order.
    /// </summary>
    public class SendMensaje
    {
        public String[] files { get; set; }
        public int id_chat { get; set; }
        public int id_pedido { get; set; }
        public int id_remitente { get; set; }
        public List<IntegranteInfo> integrantes { get; set; }
        public String mensaje { get; set; }
        public decimal latitud { get; set; }
        public decimal longitud { get; set; }
    }

    /// <summary>
    /// One chat of an order that has unread messages.
    /// </summary>
    public class ChatNumMensajes
    {
        public int tipoChat { get; set; }
    }

    /// <summary>
    /// One message of a chat as the server lists it: the fields of ChatMensajes.
    /// </summary>
    public class MensajeChat : ChatMensajes
    {
    }
}
