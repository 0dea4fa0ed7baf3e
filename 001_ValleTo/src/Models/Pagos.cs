/*
 * Groups three payment payloads. UpdatePago records the amount paid, change, tip and recipient for
 * an order. PagosFinalizarServicio carries the same money fields keyed by a long service id
 * instead. UpdatePropina carries only the tip and recipient.
 */
namespace ValleTo.Models
{
    public class Pagos
    {
        public class UpdatePago
        {
            public int id_pedido { get; set; }
            /// <summary>
            /// decimal, like the other amounts here, so change and tip values keep exact cents.
            /// </summary>
            public decimal pagadoCon { get; set; }
            public decimal cambioEntregado { get; set; }
            public decimal propina { get; set; }
            public string quienRecibe { get; set; }

        }

        public class PagosFinalizarServicio
        {
            public decimal propina { get; set; }
            public decimal pagadoCon { get; set; }
            public decimal cambioEntregado { get; set; }
            public string quienRecibe { get; set; }
            /// <summary>
            /// long, while UpdatePago and UpdatePropina use an int id_pedido.
            /// </summary>
            public long idServicio { get; set; }

        }

        public class UpdatePropina
        {
            public int id_pedido { get; set; }
            public decimal propina { get; set; }
            public string quienRecibe { get; set; }

        }
    }
}
