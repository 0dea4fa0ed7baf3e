/*
 * Holds one order line for display: product, quantity and prices as text, flags that show or hide
 * the complements, photo and comment sections, and titled groups of complements.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace ValleTo.Models
{
    public class DetailsOrder 
    {        
        public String Product { get; set; }
        public String Quantity { get; set; }
        public String UnitPrice { get; set; }
        /// <summary>
        /// Quantity, UnitPrice and TotPrice are strings, so nothing here computes TotPrice; any
        /// arithmetic needs parsing first.
        /// </summary>
        public String TotPrice { get; set; }
        public Boolean VisibleTitleComplementos { get; set; }
        public Boolean VisibleOpenFoto { get; set; }
        public Boolean VisibleComentario { get; set; }
        public String Comentario { get; set; }
        public String Foto { get; set; }
        public List<ListComplementosInterfaz> ListComplementos { get; set; }

        public class ListComplementosInterfaz
        {
            public string titulo { get; set; }
            public string complementos { get; set; }
        }

        
        internal static void Add(DetailsOrder detailsOrder)
        {
        }
    }
}
