/*
 * Builds, in code, the item template for the list of document types. Each item is a bordered frame
 * around a tappable stack, which holds a two-row grid: the name on top, a smaller description
 * below, and an icon on the right. Tapping an item runs the page's OpenCameraScanComprobante
 * command with that item as the parameter. Fonts and colors are looked up by key, first in the
 * page's resources and then in the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Converters;

namespace ValleTo.Views.LoginAccount
{
    public partial class CreateAccount : ContentPage
    {
        private DataTemplate CreateDocumentTypeTemplate()
        {
            // The factory lambda runs each time the list needs a new item view, so every item gets
            // its own labels and tap recognizer.
            return new DataTemplate(() =>
            {
                var tapGesture = new TapGestureRecognizer();
                // The source is set to the page, so the command is found on the page rather than
                // on the item that is the binding context.
                tapGesture.SetBinding(TapGestureRecognizer.CommandProperty, new Binding("OpenCameraScanComprobante", source: this));
                // The path "." binds the whole item, so the command receives the tapped
                // document-type object itself.
                tapGesture.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));

                var nameLabel = new Label
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                Grid.SetRow(nameLabel, 0);
                Grid.SetColumn(nameLabel, 0);
                nameLabel.SetBinding(Label.TextProperty, "tipoDocumento");

                var iconLabel = new Label
                {
                    Margin = new Thickness(0, 0, 17, 0),
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HeightRequest = 18,
                    WidthRequest = 18,
                    FontFamily = (string)FindStaticResource("Fontello")
                };
                Grid.SetColumn(iconLabel, 1);
                Grid.SetRow(iconLabel, 0);
                // Spanning both rows centers the icon beside the name and description together.
                Grid.SetRowSpan(iconLabel, 2);
                iconLabel.SetBinding(Label.TextProperty, "icono");
                iconLabel.SetBinding(Label.TextColorProperty, "iconoColor");

                var descriptionLabel = new Label
                {
                    FontSize = 11,
                    Margin = new Thickness(0, -10, 0, 0),
                    FontFamily = (string)FindStaticResource("FontPalanquinBold")
                };
                Grid.SetColumn(descriptionLabel, 0);
                Grid.SetRow(descriptionLabel, 1);
                descriptionLabel.SetBinding(Label.TextProperty, "descripcion");

                // The star row and column take the leftover space; the auto column fits the icon:
                // 18 wide plus its 17 right margin, 35 in all.
                var grid = new Grid
                {
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Auto }
                    }
                };
                grid.Children.Add(nameLabel);
                grid.Children.Add(iconLabel);
                grid.Children.Add(descriptionLabel);

                var stack = new StackLayout
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // The recognizer is on the stack that wraps the grid, so a tap anywhere on the
                // item triggers the command.
                stack.GestureRecognizers.Add(tapGesture);
                stack.Children.Add(grid);

                return new Frame
                {
                    HasShadow = false,
                    BackgroundColor = (Color)FindStaticResource("BackgroundGray"),
                    BorderColor = (Color)FindStaticResource("Gray"),
                    Padding = new Thickness(5),
                    HeightRequest = 50,
                    Margin = new Thickness(0, 5, 0, 0),
                    Content = stack
                };
            });
        }

        /// <summary>
        /// Returns the resource for the key, or null when neither resource dictionary has it.
        /// </summary>
        private object FindStaticResource(string key)
        {
            // A page-level resource wins over an application-level one with the same key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }
    }
}
