/*
 * Builds the order-closing popup in code: a green header with a title and a close button, a
 * scrollable form, and a rounded frame around both. The form holds product column titles, a
 * product list bound to Complements, a currency-formatted total, four payment rows and a confirm
 * button. Small helpers place labels and entries by grid row and column. Colours and fonts come
 * from GetResource, and platform-dependent sizes come from ByPlatform. The Cash and Propina
 * entries only push typed text to the binding context, while Total and Cambio are only displayed.
 */
using LeoJHarris.FormsPlugin.Abstractions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace ValleTo.Views.Orders
{
    public partial class EndOrder : PopupPage
    {
        // The controls the code-built UI below creates and the page's handlers use.
        private Label lblTitle;
        private Button btnClose, btnContinue;
        private EnhancedEntry entryEfectivo, entryPropina, entryQuienRecibe;
        /// <summary>
        /// A three-column grid with the titles in row 0 and a one-unit separator spanning all
        /// columns in row 1.
        /// </summary>
        private Grid TitleProductos;
        private ScrollView ScrollProducts;
        private Frame ContentInfoPopup;

        /// <summary>
        /// Builds the popup in code. Bindings expect the BindingContext to expose Complements,
        /// Total, Cash, Propina, Cambio and QuienRecibe.
        /// </summary>
        private void InitializeComponent()
        {
            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = GetResource<Color>("Green")
            };

            lblTitle = new Label
            {
                Text = "",
                Margin = new Thickness(10, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                FontFamily = GetResource<string>("FontPalanquinBold"),
                FontSize = 20
            };
            header.Children.Add(lblTitle);

            btnClose = new Button
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                WidthRequest = 70,
                FontSize = 25,
                Margin = new Thickness(5, 1, 1, 1),
                TextColor = Color.White,
                Text = GetResource<string>("Cancel"),
                FontFamily = GetResource<string>("Fontello"),
                BackgroundColor = GetResource<Color>("Green")
            };
            btnClose.Clicked += btnClose_Clicked;
            header.Children.Add(btnClose);

            var formGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            TitleProductos = new Grid
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 1 },
                    new RowDefinition { Height = GridLength.Star }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            Grid.SetRow(TitleProductos, 0);
            TitleProductos.Children.Add(CreateColumnTitle("Producto", 1));
            TitleProductos.Children.Add(CreateColumnTitle("Cantidad", 0));
            TitleProductos.Children.Add(CreateColumnTitle("P. Total", 2));

            var separator = new BoxView
            {
                BackgroundColor = GetResource<Color>("Gray"),
                HeightRequest = 1
            };
            Grid.SetRow(separator, 1);
            Grid.SetColumnSpan(separator, 3);
            TitleProductos.Children.Add(separator);
            formGrid.Children.Add(TitleProductos);

            var productList = new StackLayout();
            productList.SetBinding(BindableLayout.ItemsSourceProperty, "Complements");
            BindableLayout.SetItemTemplate(productList, new DataTemplate(LoadProductTemplate));

            ScrollProducts = new ScrollView { Content = productList };
            Grid.SetRow(ScrollProducts, 1);
            formGrid.Children.Add(ScrollProducts);

            var totalRow = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, -10, 0, 0)
            };
            Grid.SetRow(totalRow, 2);
            totalRow.Children.Add(new Label
            {
                Text = "Total a cobrar:",
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontFamily = GetResource<string>("FontPalanquinBold"),
                FontSize = 15,
                HorizontalOptions = LayoutOptions.EndAndExpand
            });
            var totalLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontFamily = GetResource<string>("FontPalanquin"),
                FontSize = 15
            };
            totalLabel.SetBinding(Label.TextProperty, new Binding("Total", stringFormat: "{0:C}"));
            totalRow.Children.Add(totalLabel);
            formGrid.Children.Add(totalRow);

            var paymentGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = 40 },
                    new RowDefinition { Height = 40 }
                }
            };
            Grid.SetRow(paymentGrid, 3);

            paymentGrid.Children.Add(CreateFieldLabel("Efectivo recibido", 0));
            paymentGrid.Children.Add(CreateFieldLabel("Propina recibida", 1));
            var changeCaption = CreateFieldLabel("Cambio por entregar", 2);
            changeCaption.LineHeight = 0.7;
            paymentGrid.Children.Add(changeCaption);
            paymentGrid.Children.Add(CreateFieldLabel("Quien recibe", 3));

            entryEfectivo = new EnhancedEntry
            {
                Placeholder = "$000.00",
                MaxLength = 9,
                Keyboard = Keyboard.Numeric
            };
            ConfigurePaymentEntry(entryEfectivo, 0);
            entryEfectivo.SetBinding(Entry.TextProperty, "Cash", BindingMode.OneWayToSource);
            entryEfectivo.TextChanged += entryEfectivo_TextChanged;
            paymentGrid.Children.Add(entryEfectivo);

            entryPropina = new EnhancedEntry
            {
                Placeholder = "$000.00",
                MaxLength = 9,
                Keyboard = Keyboard.Numeric
            };
            ConfigurePaymentEntry(entryPropina, 1);
            entryPropina.SetBinding(Entry.TextProperty, "Propina", BindingMode.OneWayToSource);
            entryPropina.TextChanged += entryPropina_TextChanged;
            paymentGrid.Children.Add(entryPropina);

            var changeLabel = new Label
            {
                Margin = new Thickness(10, 0, 0, 0),
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontFamily = GetResource<string>("FontPalanquin"),
                FontSize = 15
            };
            changeLabel.SetBinding(Label.TextProperty, new Binding("Cambio", stringFormat: "{0:C}"));
            Grid.SetRow(changeLabel, 2);
            Grid.SetColumn(changeLabel, 1);
            paymentGrid.Children.Add(changeLabel);

            entryQuienRecibe = new EnhancedEntry
            {
                Placeholder = "Ej. Laura Méndez",
                MaxLength = 50
            };
            ConfigurePaymentEntry(entryQuienRecibe, 3);
            entryQuienRecibe.SetBinding(Entry.TextProperty, "QuienRecibe");
            entryQuienRecibe.Focused += entryQuienRecibe_Focused;
            entryQuienRecibe.Unfocused += entryQuienRecibe_Unfocused;
            paymentGrid.Children.Add(entryQuienRecibe);
            formGrid.Children.Add(paymentGrid);

            btnContinue = new Button
            {
                Margin = new Thickness(0, 10, 0, 0),
                VerticalOptions = LayoutOptions.EndAndExpand,
                Text = "Confirmar",
                BackgroundColor = GetResource<Color>("Green"),
                TextColor = Color.White,
                WidthRequest = 180,
                HeightRequest = 44,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 16,
                Padding = new Thickness(-10),
                FontAttributes = FontAttributes.Bold,
                TextTransform = TextTransform.None,
                FontFamily = GetResource<string>("FontPalanquinBold"),
                CornerRadius = ByPlatform(22, 40)
            };
            Grid.SetRow(btnContinue, 4);
            btnContinue.Clicked += btnContinue_Clicked;
            formGrid.Children.Add(btnContinue);

            var formScroll = new ScrollView
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10, 0, 10, 10),
                Content = formGrid
            };

            var body = new StackLayout();
            body.Children.Add(header);
            body.Children.Add(formScroll);

            var frame = new Frame
            {
                HasShadow = false,
                BackgroundColor = Color.White,
                IsClippedToBounds = true,
                Padding = new Thickness(0),
                CornerRadius = 15f,
                Margin = ByPlatform(new Thickness(15, 60, 15, 60), new Thickness(15, 90, 15, 90)),
                Content = body
            };

            Content = frame;
            ContentInfoPopup = frame;
        }

        /// <summary>
        /// The column index sets the position, not the order of adding, so "Cantidad" shows first
        /// even though it is added second.
        /// </summary>
        private Label CreateColumnTitle(string text, int column)
        {
            var label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Text = text,
                TextColor = GetResource<Color>("NavyBlue"),
                FontFamily = GetResource<string>("FontPalanquinBold")
            };
            // Column 0 shows "Cantidad", column 1 "Producto" and column 2 "P. Total", whatever
            // order the calls come in.
            Grid.SetColumn(label, column);
            Grid.SetRow(label, 0);
            return label;
        }

        private Label CreateFieldLabel(string text, int row)
        {
            var label = new Label
            {
                Text = text,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontFamily = GetResource<string>("FontPalanquin"),
                FontSize = 15
            };
            Grid.SetRow(label, row);
            // Captions go in column 0, whose Auto width grows to fit the longest caption, such as
            // "Cambio por entregar".
            Grid.SetColumn(label, 0);
            return label;
        }

        /// <summary>
        /// Places the entry in column 1 of the given payment row, beside its caption in column 0.
        /// </summary>
        private void ConfigurePaymentEntry(EnhancedEntry entry, int row)
        {
            Grid.SetRow(entry, row);
            // Column 1 is Star-sized, so the entry takes whatever width the caption column leaves.
            Grid.SetColumn(entry, 1);
            entry.FontSize = 12;
            entry.HeightRequest = 45;
            entry.TextColor = Color.Black;
            entry.FontFamily = GetResource<string>("FontPalanquin");
            entry.HorizontalTextAlignment = TextAlignment.Center;
            entry.SetValue(EnhancedEntry.BackgroundColorProperty, Color.Transparent);
            entry.BorderColor = GetResource<Color>("Gray");
            entry.ClearButtonVisibility = ClearButtonVisibility.WhileEditing;
            entry.CornerRadius = ByPlatform(20, 45);
            entry.BorderWidth = ByPlatform(1d, 3d);
        }

        private T GetResource<T>(string key)
        {
            // Page resources win over application resources when both define the key.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return (T)value;
            // The indexer throws if the key is missing, and the cast throws if the value has
            // another type.
            return (T)Application.Current.Resources[key];
        }

        private static T ByPlatform<T>(T iOS, T android)
        {
            // RuntimePlatform is a string, compared here against the Device.iOS and Device.Android
            // constants.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                // On other platforms, callers get default(T): a zero Thickness, corner radius or
                // border width.
                default:
                    return default(T);
            }
        }
    }
}
