/*
 * Shows a title, address and reference text, plus a facade thumbnail for businesses that have
 * photos; tapping it opens a photo viewer. A flag shared by the tap handler and the viewer's
 * Disappearing handler keeps one viewer open at a time.
 */
using FFImageLoading.Svg.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using ValleTo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.PopUps
{
    public partial class PopUpReferences : PopupPage
    {
        private bool OpenFachadasAction = false;
        List<string> Fachadas;
        public PopUpReferences(string title, string references, List<string> photoFachada, bool isNegocio, string address)
        {
            InitializeComponent();
            Fachadas = photoFachada;
            lblTitle.Text = title;
            lblAdress.Text = address;
            lblReferences.Text = string.IsNullOrEmpty(references) ? "Sin referencias" : references;
            // Non-business entries hide the thumbnail and use one content-sized column; businesses
            // get a stretching text column beside a 70-unit thumbnail column.
            if (!isNegocio)
            {
                frameFachada.IsVisible = false;
                gridInfo.ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = new GridLength(2, GridUnitType.Auto) } };
            }
            else
            {
                gridInfo.ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(70) } };
            }
            // An empty photo list hides the frame even for a business, though the two-column
            // layout stays.
            if (Fachadas.Count > 0)
            {
                // Only the first photo becomes the thumbnail; the viewer gets the whole list.
                imgFachada.Source = ApiServices.URL + "/" + photoFachada[0];
            }
            else
            {
                frameFachada.IsVisible = false;
            }
        }

        private void imgFachada_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Repeat taps are ignored until the viewer disappears and clears the flag.
                if (!OpenFachadasAction)
                {
                    OpenFachadasAction = true;
                    PopUpShowPhoto popUpShowPhoto = new PopUpShowPhoto(Fachadas);
                    popUpShowPhoto.Disappearing += Fachadas_Disappearing;
                    PopupNavigation.Instance.PushAsync(popUpShowPhoto, true);
                }
            }
            catch (Exception)
            {
                // Clearing the flag here keeps a failed open from blocking later taps.
                OpenFachadasAction = false;
            }
        }
        private void Fachadas_Disappearing(object sender, EventArgs e)
        {
            OpenFachadasAction = false;
        }
    }
}
