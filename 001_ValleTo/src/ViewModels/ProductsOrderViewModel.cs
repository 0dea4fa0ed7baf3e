/*
 * Builds display rows (DetailsProductsOrder) for an order's products or a service's articles and
 * publishes them through Complements, whose setter raises PropertyChanged so bound views refresh.
 * The in-progress setters look the order or service up by id in the local DAO collections, while
 * the historic setters take the lists as given. Every path goes through the static ToDetails
 * overloads, which treat a null list as empty. A failed lookup is logged through
 * ApiCalls.SendLogError instead of thrown, and Complements keeps its earlier rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ValleTo.Controllers;
using ValleTo.DAO;
using ValleTo.Models;
using static ValleTo.Models.OrdersUI;
using static ValleTo.Models.Servicio;

namespace ValleTo.ViewModels
{
    /// <summary>
    /// Rows of an order's products or a favor's articles, for the products popup and the end-order
    /// page. The in-progress ones come from the local copies; the historic ones are handed in.
    /// </summary>
    public class ProductsOrderViewModel : INotifyPropertyChanged
    {
        private List<DetailsProductsOrder> complements = new List<DetailsProductsOrder>();
        /// <summary>
        /// The setter replaces the whole list and notifies. Adding or removing items in the current
        /// list raises nothing, so callers must assign a new list.
        /// </summary>
        public List<DetailsProductsOrder> Complements
        {
            get => complements;
            set
            {
                complements = value;
                OnPropertyChanged(nameof(Complements));
            }
        }

        public void SetProductosInProgress(int idOrder)
        {
            try
            {
                var order = OrdersDAO.Instance.Collection.FindOne(o => o.ID == idOrder);
                // With no matching order, order is null and ToDetails gets null, so Complements
                // becomes an empty list and earlier rows are cleared.
                Complements = ToDetails(order?.Productos);
            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "ProductsOrderViewModel", "SetProductosInProgress"));
            }
        }

        public void SetArticulosInProgress(long idService)
        {
            try
            {
                var service = ServicesDAO.Instance.Collection.FindOne(s => s.id_servicio == idService);
                // Same as for orders: an unknown service id yields an empty list.
                Complements = ToDetails(service?.Articulos);
            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "ProductsOrderViewModel", "SetArticulosInProgress"));
            }
        }

        public void SetProductsHistoric(List<Productos> productos)
        {
            Complements = ToDetails(productos);
        }

        public void SetArticulosHistoric(List<ServicioArticulo> articulos)
        {
            Complements = ToDetails(articulos);
        }

        internal static List<DetailsProductsOrder> ToDetails(List<Productos> productos)
        {
            // Null lists of products, complements or complement items all become empty, so the
            // result is never null. Price is quantity times unit price, formatted as currency in
            // the current culture. For example, cantidad 2 and precio 15.5 give 31 shown as
            // currency.
            return (productos ?? new List<Productos>()).Select(p =>
            {
                // Each complement group becomes one entry: its name as Title and its item
                // descriptions joined by ", ". For example, "Cheese" and "Bacon" give "Cheese,
                // Bacon".
                var complementos = (p.Complementos ?? new List<ComplementosPedProd>()).Select(c => new ComplementsUI
                {
                    Title = c.nombre,
                    Complements = string.Join(", ", (c.ProductosComplementos ?? new List<PedidoProductosComplementosGet>()).Select(pc => pc.descripcion))
                }).ToList();
                // HasComents is false for a null or empty comment, so views can hide the comment
                // line.
                return new DetailsProductsOrder
                {
                    Name = p.nombreProducto,
                    Quantity = p.cantidad.ToString(),
                    Price = (p.cantidad * p.precio).ToString("C"),
                    ListComplements = complementos,
                    HasComplements = complementos.Count > 0,
                    HasComents = !string.IsNullOrEmpty(p.comentario),
                    Coment = p.comentario
                };
            }).ToList();
        }

        internal static List<DetailsProductsOrder> ToDetails(List<ServicioArticulo> articulos)
        {
            // Articles carry no price, so Price is empty and the complement and comment flags keep
            // their defaults.
            return (articulos ?? new List<ServicioArticulo>()).Select(a => new DetailsProductsOrder
            {
                Name = a.nombre,
                Quantity = a.cantidad.ToString(),
                Price = ""
            }).ToList();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
