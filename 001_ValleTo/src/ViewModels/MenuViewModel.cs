/*
 * Builds the side menu once, in the constructor, from the logged-in user and the local order
 * stores. It sets the photo, the name, five star keys and four rows, two of which show counts. No
 * property raises change notification, so later changes to the user or the stores appear only in a
 * new instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ValleTo.Clases;
using ValleTo.DAO;
using ValleTo.Services;
using Xamarin.Forms;

namespace ValleTo.ViewModels
{
    /// <summary>
    /// Side menu: the driver's photo, name and rating stars, and the rows that open the order
    /// lists (idModulo 1 profile, 2 in progress, 3 next, 4 past).
    /// </summary>
    public class MenuViewModel : INotifyPropertyChanged
    {
        public class MenuModel
        {
            public int idModulo { get; set; }
            public string Modulo { get; set; }
            public string NumOrders { get; set; }
        }

        public string PhotoUser { get; set; }
        public string NameUser { get; set; }
        public string Star1 { get; set; }
        public string Star2 { get; set; }
        public string Star3 { get; set; }
        public string Star4 { get; set; }
        public string Star5 { get; set; }
        public List<MenuModel> MenuItems { get; set; }

        public MenuViewModel()
        {
            var usuario = DataApplication.DataUser.MiUsuario;
            // An empty or missing photo falls back to the bundled "Perfil.png"; otherwise the
            // relative path is joined to ApiServices.URL.
            PhotoUser = string.IsNullOrEmpty(usuario.foto) ? "Perfil.png" : ApiServices.URL + "/" + usuario.foto;
            NameUser = usuario.usuario.nombre;

            // As Profile's ShowRating: ratings 2 to 10 fill one star per two points, rounded up
            // (5 fills three); any other value leaves all five empty.
            var stars = new string[5];
            // Star i+1 needs a rating of at least 2i+1: a rating of 7 fills four stars, and a
            // rating of 1 fills none.
            for (int i = 0; i < 5; i++)
                stars[i] = (string)Application.Current.Resources[usuario.calificacion > 1 && usuario.calificacion <= 10 && usuario.calificacion >= (i + 1) * 2 - 1 ? "Star_Full" : "Star_Empty"];
            Star1 = stars[0];
            Star2 = stars[1];
            Star3 = stars[2];
            Star4 = stars[3];
            Star5 = stars[4];

            int inProgress = 0, next = 0;
            // Any failure while reading the stores leaves both counts at 0.
            try
            {
                // The counts come from the local collections, not the server, using the same
                // filters as the in-progress and next lists. A favor with status exactly 2 falls
                // in neither count.
                inProgress = OrdersDAO.Instance.Collection.Count(o => o.PedidoAsignado) + ServicesDAO.Instance.Collection.Count(s => s.id_estatus > 2);
                next = OrdersDAO.Instance.Collection.Count(o => !o.PedidoAsignado) + ServicesDAO.Instance.Collection.Count(s => s.id_estatus < 2);
            }
            catch (Exception) { }

            // Rows 1 and 4 have no count text.
            MenuItems = new List<MenuModel>
            {
                new MenuModel { idModulo = 1, Modulo = "Mi cuenta" },
                new MenuModel { idModulo = 2, Modulo = "Pedidos activos", NumOrders = $"({inProgress})" },
                new MenuModel { idModulo = 3, Modulo = "Próximos pedidos", NumOrders = $"({next})" },
                new MenuModel { idModulo = 4, Modulo = "Pedidos del día" },
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
