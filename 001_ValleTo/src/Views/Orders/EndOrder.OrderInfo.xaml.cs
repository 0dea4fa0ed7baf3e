/*
 * Popup page that takes an order and shows the client's name as Title and the order's instruction
 * as Complements. An item template built in code binds to both of these properties. The template
 * stacks two gray labels, a bold title above regular-weight text. Its colors and fonts are looked
 * up first in the page's own resources, then in the application's.
 */
using AppStorage;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ValleTo.Helpers;
using ValleTo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.Orders
{
    // [XamlCompilation] stands on EndOrder.xaml.cs already.
    public partial class EndOrder : PopupPage
    {
        // The order's instructions, shown under its title (bound as "Complements" by the item template below).
        public string Complements { get; set; }

        public EndOrder(Order order)
        {
            InitializeComponent();

            // The order must carry a client, or reading its name throws.
            Title = order.client.name;
            Complements = order.instruction;
        }

        private DataTemplate CreateOrderInfoTemplate()
        {
            // The factory runs for every item the template creates, so each item gets its own
            // layout and labels bound to that item's context.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Margin = new Thickness(0, 0, 0, 0)
                };

                var titleLabel = new Label
                {
                    FontSize = 13,
                    TextColor = (Color)FindResource("Gray"),
                    FontFamily = (string)FindResource("FontPalanquinBold")
                };
                titleLabel.SetBinding(Label.TextProperty, "Title");
                layout.Children.Add(titleLabel);

                var complementsLabel = new Label
                {
                    FontSize = 12,
                    LineHeight = 0.8,
                    TextColor = (Color)FindResource("Gray"),
                    FontFamily = (string)FindResource("FontPalanquin")
                };
                complementsLabel.SetBinding(Label.TextProperty, "Complements");

                // A negative top margin pulls the complements up under the title, by 5 on iOS and
                // 13 on Android, with no offset on other platforms.
                if (Device.RuntimePlatform == Device.iOS)
                    complementsLabel.Margin = new Thickness(0, -5, 0, 0);
                else if (Device.RuntimePlatform == Device.Android)
                    complementsLabel.Margin = new Thickness(0, -13, 0, 0);
                else
                    complementsLabel.Margin = default(Thickness);

                layout.Children.Add(complementsLabel);

                return layout;
            });
        }

        private object FindResource(string key)
        {
            // A page entry wins over an application entry with the same key, and a key missing
            // from both makes the application indexer throw.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }
    }
}
