/*
 * Turns the driver's rating records into display rows. Each row gets a title by service type, the
 * order ID, five star image keys read from application resources, a date, and a comment shown only
 * when there is one.
 */
using System.Collections.Generic;
using System.Linq;
using ValleTo.Models.Calificaciones;
using Xamarin.Forms;

namespace ValleTo.ViewModels
{
    /// <summary>
    /// The driver's ratings, one row per order or favor, with its stars (as Profile's ShowRating:
    /// 2 to 10 fill one star per two points, rounded up) and comment.
    /// </summary>
    public class ComentsOrdersViewModel
    {
        public class ComentarioUI
        {
            public string TituloPedido { get; set; }
            public string IdPedido { get; set; }
            public string Star1 { get; set; }
            public string Star2 { get; set; }
            public string Star3 { get; set; }
            public string Star4 { get; set; }
            public string Star5 { get; set; }
            /// <summary>
            /// Holds the rating's date as dd/MM/yyyy, not a score.
            /// </summary>
            public string RepartidorCalificacion { get; set; }
            public bool VisibleComentarios { get; set; }
            public string RepartidorComentario { get; set; }
        }

        public List<ComentarioUI> Comentarios { get; set; }

        public ComentsOrdersViewModel(List<CalificacionRepartidorV2> listComents)
        {
            // A null list yields no rows; service type 1 is titled "Pedido:" and every other type
            // "Favor:".
            Comentarios = (listComents ?? new List<CalificacionRepartidorV2>()).Select(c => new ComentarioUI
            {
                TituloPedido = c.id_tipo_servicio == 1 ? "Pedido:" : "Favor:",
                IdPedido = c.id_pedido.ToString(),
                Star1 = Star(c.repartidorCalificacion, 1),
                Star2 = Star(c.repartidorCalificacion, 2),
                Star3 = Star(c.repartidorCalificacion, 3),
                Star4 = Star(c.repartidorCalificacion, 4),
                Star5 = Star(c.repartidorCalificacion, 5),
                RepartidorCalificacion = $"{c.fecha:dd/MM/yyyy}",
                VisibleComentarios = !string.IsNullOrEmpty(c.repartidorComentario),
                RepartidorComentario = c.repartidorComentario
            }).ToList();
        }

        private static string Star(int calificacion, int star)
        {
            // Star n is full when the rating is 2 to 10 and at least 2n-1. A rating of 8 fills
            // stars 1 to 4 (thresholds 1, 3, 5, 7) and leaves star 5 (threshold 9) empty.
            return (string)Application.Current.Resources[calificacion > 1 && calificacion <= 10 && calificacion >= star * 2 - 1 ? "Star_Full" : "Star_Empty"];
        }
    }
}
