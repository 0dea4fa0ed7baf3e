/*
 * Holds notification text plus order, branch, page and service values, all as strings that callers
 * must parse.
 */
namespace ValleTo.Models
{
    public class NotificationData
    {
        public string title { get; set; }
        public string body { get; set; }
        public string idPedido { get; set; }
        public string idSucursal { get; set; }
        public string codePage { get; set; }
        public string tipoServicio { get; set; }

    }
}
