/*
 * Builds in code the layout for one merchandise row of an order. The layout is a three-column
 * grid: quantity, name and currency-formatted price sit on the first row, the item's complements
 * are listed on the second, and a thin gray separator is on the third. Fonts and colors come from
 * resources, looked up first on the owning page and then on the application. The complement rows
 * come from a separate template loader that is given the same page reference.
 */
namespace ValleTo.Views.Orders
{
    using Xamarin.Forms;

    public partial class EndOrderV4_2 : ContentPage
    {
        private sealed partial class MerchandiseItemTemplate
        {
            /// <summary>
            /// Owning page whose Resources FindResource searches first; it is also passed to the
            /// complements loader. If it is null, every lookup falls back to application resources.
            /// </summary>
            internal EndOrderV4_2 root;

            /// <summary>
            /// A DataTemplate calls this each time a row is needed, so every call builds a new
            /// grid. The bindings resolve against that row's BindingContext, which should expose
            /// Name, Quantity, Price and ListComplements.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // The columns are a fixed 70 for quantity, the remaining width for the name, and a
                // fixed 100 for the price. All rows size to their content.
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(70) },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(100) }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    VerticalOptions = LayoutOptions.StartAndExpand
                };

                // The cast to string fails if the FontPalanquin resource holds a non-string value.
                var nameLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 15,
                    FontFamily = (string)FindResource("FontPalanquin")
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                Grid.SetColumn(nameLabel, 1);
                Grid.SetRow(nameLabel, 0);
                grid.Children.Add(nameLabel);

                var quantityLabel = new Label
                {
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 15,
                    TextColor = Color.Black,
                    FontFamily = (string)FindResource("FontPalanquin"),
                    HorizontalTextAlignment = TextAlignment.Start
                };
                quantityLabel.SetBinding(Label.TextProperty, "Quantity");
                Grid.SetColumn(quantityLabel, 0);
                Grid.SetRow(quantityLabel, 0);
                grid.Children.Add(quantityLabel);

                var priceLabel = new Label
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.End,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 15,
                    TextColor = Color.Black,
                    FontFamily = (string)FindResource("FontPalanquin")
                };
                // "{0:C}" formats Price as currency in the current culture; for example, 12.5
                // becomes $12.50 under en-US.
                priceLabel.SetBinding(Label.TextProperty, "Price", stringFormat: "{0:C}");
                Grid.SetColumn(priceLabel, 2);
                Grid.SetRow(priceLabel, 0);
                grid.Children.Add(priceLabel);

                var complementsLayout = new StackLayout();
                Grid.SetRow(complementsLayout, 1);
                Grid.SetColumn(complementsLayout, 0);
                Grid.SetColumnSpan(complementsLayout, 3);
                // BindableLayout adds one child per complement, each built by the loader below. An
                // empty list leaves the stack with no children.
                complementsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "ListComplements");
                var complementTemplate = new ComplementsTemplate.TemplateLoader { root = root };
                BindableLayout.SetItemTemplate(complementsLayout, new DataTemplate(complementTemplate.LoadDataTemplate));
                grid.Children.Add(complementsLayout);

                var separator = new BoxView
                {
                    BackgroundColor = (Color)FindResource("LightGray"),
                    HeightRequest = 1
                };
                Grid.SetRow(separator, 2);
                Grid.SetColumnSpan(separator, 3);
                grid.Children.Add(separator);

                return grid;
            }

            /// <summary>
            /// Resources on the page take precedence over resources on the application. The
            /// application indexer throws KeyNotFoundException when the key is missing there too.
            /// </summary>
            private object FindResource(string key)
            {
                if (root != null && root.Resources != null && root.Resources.TryGetValue(key, out var value))
                    return value;
                return Application.Current.Resources[key];
            }
        }
    }
}
