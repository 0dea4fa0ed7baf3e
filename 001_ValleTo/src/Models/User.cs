/*
 * Collects one user's data into a single User object with no logic: a Sesion with its Guid token
 * and start time, a Repartidor profile, and lists of orders, order statuses, chats, vehicles and
 * contacts, plus branch info. Chats nest their latest message and members. Each message nests its
 * attached file URLs. Nothing here links the lists to one another beyond the ids they carry.
 */
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;

namespace ValleTo.Models
{
    public class User
    {
        public Sesion MiSesion { get; set; }
        public Repartidor MiUsuario { get; set; }
        /// <summary>
        /// Every list here starts null until assigned.
        /// </summary>
        public List<Pedido> MisPedidos { get; set; }
        public List<EstatusPedido> EstatusPedidos { get; set; }
        public List<ChatInfo> MisChats { get; set; }
        public SucursalRepartoInfo Sucursal { get; set; }
        public List<VehiculosRep> Vehiculos { get; set; }
        public List<ContactoSoporteAdministradores> contactoSoporte { get; set; }
    }

    public class RepartidorSignUp
    {
        public String idSocio { get; set; }
    }

    /// <summary>
    /// Pairs an ID with an int counter; nothing here increments or bounds it.
    /// </summary>
    public class IntentosChat
    {
        public int ID { get; set; }
        public int intentos { get; set; }
    }

    public class ChatInfo
    {
        public int ID { get; set; }
        public int? id_pedido { get; set; }
        public int? id_tipo_servicio { get; set; }
        public long? id_servicio { get; set; }
        public Guid? id_sucursal_negocio { get; set; }
        public Guid? id_sucursal_reparto { get; set; }
        /// <summary>
        /// bool? gives a third state: null when activo was never set.
        /// </summary>
        public bool? activo { get; set; }
        public int tipoChat { get; set; }
        public String tipoChatDescripcion { get; set; }
        public DateTime? fechaCreacion { get; set; }
        public int idEstatusPedido { get; set; }
        public int mensajesNuevos { get; set; }
        /// <summary>
        /// Holds the most recent ChatMensajes, which in turn carries its files list; it is null
        /// until set.
        /// </summary>
        public ChatMensajes ultimoMensaje { get; set; }
        public List<Integrante> Integrantes { get; set; }
    }

    public class IntegranteInfo
    {
        public int id_usuario { get; set; }
        public int id_chat { get; set; }
    }

    public class ChatMensajes
    {
        public int ID { get; set; }
        public int id_chat { get; set; }
        public int id_remitente { get; set; }
        public String mensaje { get; set; }
        public DateTime fechaCreacion { get; set; }
        public List<ChatMensajesFiles> files { get; set; }
    }

    public class ChatMensajesFiles {
        public int ID { get; set; }
        public int id_mensaje { get; set; }
        public String fileUrl { get; set; }
    }

    public class Sesion
    {
        public Guid Token { get; set; }
        public DateTime InicioSesion { get; set; }
        public String SocketConnection { get; set; }
        public UserType TipoUsuario { get; set; }
        public String Correo { get; set; }
    }

    public class Repartidor
    {
        public Guid id_sucursal { get; set; }
        public int id_usuario { get; set; }
        public String foto { get; set; }
        public String diasLaborales { get; set; }
        public String diasDescanso { get; set; }
        /// <summary>
        /// Times of day are kept as TimeSpan offsets from midnight, e.g. 09:30 as 9 h 30 min;
        /// nothing here checks that a start precedes its end.
        /// </summary>
        public TimeSpan inicioJornada { get; set; }
        public TimeSpan finJornada { get; set; }
        public TimeSpan inicioComida { get; set; }
        public TimeSpan finComida { get; set; }
        public Usuario usuario { get; set; }
        public int calificacion { get; set; }
        public bool disponible { get; set; }
        public int status { get; set; }
        public bool autonomo { get; set; }
        public bool validado { get; set; }
        /// <summary>
        /// Defaults to true on construction, unlike the other bools, which start false.
        /// </summary>
        public bool activo { get; set; } = true;
    }
}
