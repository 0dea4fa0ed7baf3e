namespace ValleTo.Clases
{
    public class Constants
    {
        /// <summary>
        /// An empty string here means no identifier is set; callers see no value rather than null.
        /// </summary>
        public const string IdApple = "";

        /// <summary>
        /// Values run in delivery order from 1 to 11; code that compares them numerically depends
        /// on this order, so insert new states by value, not at the end.
        /// </summary>
        public enum ESTATUS_PEDIDO
        { 
            NA = 0,
            EN_ESPERA = 1,
            RECHAZADO = 2,
            ACEPTADO = 3,
            ASIGNADO = 4,
            EN_PREPARACION = 5,
            PEDIDO_LISTO = 6,
            EN_CAMINO_A_ORIGEN = 7,
            PEDIDO_RECOLECTADO = 8,
            EN_CAMINO_AL_DESTINO = 9,
            EN_EL_DESTINO = 10,
            ENTREGADO = 11,
        }

        /// <summary>
        /// Numbering differs from PAYMENT_TYPES and PAYMENT_TYPE, so a value of one cannot be cast
        /// to another without mapping.
        /// </summary>
        public enum METODO_PAGO 
        {
            EFECTIVO = 0,
            PAGO_CON_TARJETA = 1,
            MERCADO_PAGO = 2,
            TER = 3,
            Tarjeta = 4
        }

        /// <summary>
        /// Unlike ESTATUS_PEDIDO, value 2 here is a client cancellation and is not part of the
        /// forward sequence.
        /// </summary>
        public enum ESTATUS_SERVICE
        {
            NA = 0,
            NUEVO_FAVOR = 1, //SE SOLICITA EL SERVICO
            CANCELADO = 2, //SE CANCELO POR EL CLIENTE
            ACEPTAR_FAVOR = 3, //ACEPTA EL FAVOR EL REPARTIDOR
            EN_CAMINO_A_LA_COMPRA = 4, //EL REPARTIDOR INDICA QUE VA A OBTENER SU COMPRA
            EN_EL_LUGAR_DE_LA_COMPRA = 5, //EL REPARTIDOR YA SE ENCUENTRA EN EL LUGAR DE LA COMPRA
            PRODUCTOS_RECOLECTADOS = 6, //EL REPARTIDOR YA CUENTA CON LOS PRODUCTOS
            EN_CAMINO_AL_DESTINO = 7, //EL REPARTIDOR INDICA QUE SE DIRIGE AL DESTINO
            EN_EL_DESTINO = 8, //EL REPARTIDOR CONFIRMA QUE YA SE ENCUENTRA EN EL DESTINO
            ENTREGADO = 9 //EL REPARTIDOR INTFO QUE SE ENTREGO
        }

        public enum SERVICES_TYPES
        {
            NA = 0,
            PEDIDO = 1, //ORDEN
            FAVOR = 2, //SERVICIO
            ENVIO = 3, //INTERSOCIO // REPARTIDOR --> REPARTIDOR
            TAXI = 4
        }

        /// <summary>
        /// Values 2 to 5 are skipped so CARD_CKTA keeps 6, matching PAYMENT_TYPE.CARD_CKTA.
        /// </summary>
        public enum PAYMENT_TYPES
        {
            CASH = 0,//Pagar en negocio
            CARD = 1,//Pagar con tarjeta
            CARD_CKTA = 6,// Pagar con tarjeta split
        }

        public enum CHAT_TYPES
        {
            NA = 0,
            NEGOCIO = 1,
            REPARTO = 2
        }
    }
}
