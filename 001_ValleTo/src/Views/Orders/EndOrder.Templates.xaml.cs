/*
 * Shows a finished order as a popup, building each product row in code rather than in XAML.
 * LoadProductTemplate hands the page to an OrderItemTemplate, whose grid binds quantity, name and
 * price on its first row. The second row lists the item's extras, each drawn by
 * ComplementTemplate. The page reference in root is passed from the outer template to the inner
 * one. Colors and fonts come from application resources by key, so a missing key throws when the
 * page or a row is built.
 */
using LeoJHarris.FormsPlugin.Abstractions;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;

namespace ValleTo.Views.Orders
{
    public partial class EndOrder : PopupPage
    {
        
        public EndOrder()
        {
            // Tapping the dimmed background outside the content dismisses the popup.
            this.CloseWhenBackgroundIsClicked = true;
            InitializeComponent();

            // Must follow InitializeComponent, because the named ContentInfoPopup element only
            // exists once the XAML has loaded; before that the field is null.
            ContentInfoPopup.BackgroundColor = (Color)Application.Current.Resources["NavyBlue"];
        }

        /// <summary>
        /// Closes the page by popping the topmost popup from the popup navigation stack.
        /// </summary>
        private async void CLickFooterCloseWhatsappChat(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }

        /// <summary>
        /// One row of the products list (EndOrder.Layout).
        /// </summary>
        private object LoadProductTemplate()
        {
            // Returns object so it fits a DataTemplate factory; each call builds a fresh row whose
            // root is this page.
            return new OrderItemTemplate { root = this }.LoadDataTemplate();
        }

        /// <summary>
        /// One extra of a product row: its title and its choices.
        /// </summary>
        private sealed class ComplementTemplate
        {
            internal EndOrder root;

            internal object LoadDataTemplate()
            {
                var layout = new StackLayout();
                var titleLabel = new Label { FontSize = 13, TextColor = (Color)Application.Current.Resources["Gray"] };
                // Resolves against one element of the row's ListComplements collection, not
                // against the order item itself.
                titleLabel.SetBinding(Label.TextProperty, "Title");
                layout.Children.Add(titleLabel);
                var complementsLabel = new Label { FontSize = 12, TextColor = (Color)Application.Current.Resources["Gray"] };
                complementsLabel.SetBinding(Label.TextProperty, "Complements");
                layout.Children.Add(complementsLabel);
                return layout;
            }
        }

        private sealed partial class OrderItemTemplate
        {
            internal EndOrder root;

            internal object LoadDataTemplate()
            {
                // Three star columns split the width into equal thirds; the first auto row holds
                // quantity, name and price, the second holds the extras.
                var grid = new Grid
                {
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto }
                    }
                };

                var quantityLayout = new StackLayout();
                Grid.SetColumn(quantityLayout, 0);
                var quantityLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    FontSize = 15,
                    TextColor = (Color)Application.Current.Resources["NavyBlue"],
                    FontFamily = (string)Application.Current.Resources["FontPalanquinBold"]
                };
                quantityLabel.SetBinding(Label.TextProperty, "Quantity");
                quantityLayout.Children.Add(quantityLabel);
                grid.Children.Add(quantityLayout);

                var nameLayout = new StackLayout();
                Grid.SetColumn(nameLayout, 1);
                // LineHeight is a multiplier: 0.9 on iOS, 0.7 on Android and 0 on any other
                // platform, so long names wrap with tighter lines.
                var nameLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 14,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    TextColor = (Color)Application.Current.Resources["NavyBlue"],
                    FontFamily = (string)Application.Current.Resources["FontPalanquinBold"],
                    LineHeight = Device.RuntimePlatform == Device.iOS ? 0.9
                        : Device.RuntimePlatform == Device.Android ? 0.7
                        : 0d
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");
                nameLayout.Children.Add(nameLabel);
                grid.Children.Add(nameLayout);

                var priceLayout = new StackLayout();
                Grid.SetColumn(priceLayout, 2);
                var priceLabel = new Label
                {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    FontSize = 15,
                    TextColor = (Color)Application.Current.Resources["NavyBlue"],
                    FontFamily = (string)Application.Current.Resources["FontPalanquinBold"]
                };
                // The "{0:C}" format renders the price as currency in the current culture, for
                // example 12.5 shows as $12.50 under en-US.
                priceLabel.SetBinding(Label.TextProperty, new Binding("Price", stringFormat: "{0:C}"));
                priceLayout.Children.Add(priceLabel);
                grid.Children.Add(priceLayout);

                // The negative top margin and spacing pull the extras up under the main row and
                // stack their labels tightly.
                var complementsLayout = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(0, -5, 0, 0),
                    Spacing = -6
                };
                Grid.SetRow(complementsLayout, 1);
                Grid.SetColumn(complementsLayout, 0);
                // Starting at column 0 and spanning three columns lets the extras use the full row
                // width.
                Grid.SetColumnSpan(complementsLayout, 3);
                complementsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "ListComplements");
                var complementTemplate = new ComplementTemplate();
                complementTemplate.root = root;
                // DataTemplate calls LoadDataTemplate each time it needs a view, so every extra
                // gets its own labels. The one ComplementTemplate instance is shared, and it holds
                // only root.
                BindableLayout.SetItemTemplate(complementsLayout, new DataTemplate(complementTemplate.LoadDataTemplate));
                grid.Children.Add(complementsLayout);

                return grid;
            }
        }
    }
}
