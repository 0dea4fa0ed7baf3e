/*
 * User roles take implicit values 0 to 3; payment types are explicit, leaving gaps at 3, 8 and 9.
 */
namespace ValleTo.Models
{
    public enum UserType
    {
        ADMINISTRADOR,
        CLIENTE,
        SOCIO,
        REPARTIDOR
    }

    public enum PAYMENT_TYPE
    {
        CASH = 0,
        CARD_OP = 1,
        MERCADO_PAGO = 2,
        TERMINAL = 4,
        PAYPAL = 5,
        CARD_CKTA = 6,
        OXXO = 7,
        SPEI = 10
    }
}
