/*
 * Builds the data template for each item of a bound list: a black label showing the item's Name,
 * carrying its idPlace as AutomationId and wired to GoToPlace_Tapped, followed by a thin
 * translucent divider. The label font comes from a resource lookup that checks the page before the
 * application.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Xaml.Internals;
using Plugin.Geolocator;
using ValleTo.ViewModels;
using ValleTo.Helpers;
using ValleTo.CustomRenders;
using ValleTo.Models;
using ValleTo.Models.Api.Requests;
using ValleTo.Models.Api.Responses;

namespace ValleTo.Views.Home
{
    public partial class Home : ContentPage
    {
        private DataTemplate CreatePlaceItemTemplate()
        {
            // The factory runs once per created item, so each item gets its own label, tap
            // recognizer and separator.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout();

                var nameLabel = new Label();
                nameLabel.SetBinding(Label.TextProperty, "Name");
                // Each label thereby carries its own item's idPlace value.
                nameLabel.SetBinding(Element.AutomationIdProperty, "idPlace");
                // When neither dictionary holds the key, the cast yields null and the label keeps
                // its default font.
                nameLabel.FontFamily = FindStaticResource("FontPalanquin") as string;
                nameLabel.TextColor = Color.Black;

                var tapGesture = new TapGestureRecognizer();
                tapGesture.Tapped += GoToPlace_Tapped;
                nameLabel.GestureRecognizers.Add(tapGesture);
                layout.Children.Add(nameLabel);

                var separator = new BoxView
                {
                    HeightRequest = 1d,
                    BackgroundColor = Color.Black,
                    Opacity = 0.3,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                layout.Children.Add(separator);

                return layout;
            });
        }

        private object FindStaticResource(string key)
        {
            object value;
            // Page resources win over application resources with the same key.
            if (Resources != null && Resources.TryGetValue(key, out value))
                return value;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
