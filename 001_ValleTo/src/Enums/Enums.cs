namespace ValleTo.Enums
{
    /// <summary>
    /// Service types of a favor, as ServicioInfo.id_tipo_servicio sends them (1 is a plain order).
    /// </summary>
    public enum TipoServicioEnum
    {
        FAVOR = 2,
        FAVOR_MOTO = 3
    }

    /// <summary>
    /// A favor's statuses, in the order the driver moves it (Constants.ESTATUS_SERVICE 3 to 8);
    /// finishing sends 9 (ENTREGADO).
    /// </summary>
    public enum EstatusServicioEnum
    {
        EN_ESPERA_DEL_REPARTIDOR = 3,
        REPARTIDOR_DE_CAMINO = 4,
        REPARTIDOR_EN_LUGAR_ORIGEN = 5,
        RECIBIDO_POR_REPARTIDOR = 6,
        REPARTIDOR_EN_LUGAR_DESTINO = 7,
        COMPLETADO = 8
    }

    /// <summary>
    /// Payment methods; the numbers are those of PAYMENT_TYPE.
    /// </summary>
    public enum PaymentTypeNew
    {
        EFECTIVO = 0,
        TARJETA = 1,
        MERCADO_PAGO = 2,
        TERMINAL = 4,
        PAYPAL = 5,
        OXXO = 7,
        SPEI = 10
    }

    /// <summary>
    /// Pedido.accesibilidad: 1 offers the order to nearby drivers.
    /// </summary>
    public enum AccesibilityTypeNew
    {
        CERCANOS_HABILITADOS = 1
    }

    /// <summary>
    /// Repartidor.status of an account.
    /// </summary>
    public enum TypeStatus
    {
        ACTIVE = 1,
        INACTIVE = 2
    }
}
