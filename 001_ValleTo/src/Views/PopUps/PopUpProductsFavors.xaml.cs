/*
 * Popup page that shows service item names as a numbered list bound to its own Articulos
 * collection, and removes itself from the popup stack when its button is clicked.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.ValueConverters.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using static ValleTo.Models.Servicio;

namespace ValleTo.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpProductsFavors : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Each entry is display text, not the item itself.
        /// </summary>
        public ObservableCollection<string> Articulos { get; set; } = new ObservableCollection<string>();
        public PopUpProductsFavors()
        {
            InitializeComponent();
            BindingContext = this;
        }
        public PopUpProductsFavors(List<ServicioArticulo> articulos)
        {
            // Numbering starts at one: items named A and B become "1.- A" and "2.- B".
            for (int a = 0; a < articulos.Count; a++)
            {
                Articulos.Add(string.Format("{0}.- {1}", a + 1, articulos[a].nombre));
            }
            InitializeComponent();
            // Binds the XAML to this page so it can read Articulos.
            BindingContext = this;
        }
        void Button_Clicked(System.Object sender, System.EventArgs e)
        {
            // The removal is not awaited.
            PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
