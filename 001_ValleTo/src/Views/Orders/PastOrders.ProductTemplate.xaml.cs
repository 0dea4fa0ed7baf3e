/*
 * Builds a data template that shows each item as one styled label bound to the item's nameProducto
 * property.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;


namespace ValleTo.Views.Orders
{
    public partial class PastOrders : PopupPage
    {
        private DataTemplate LoadDataTemplate()
        {
            // The factory runs for each item the template creates, so each item gets its own
            // Label.
            DataTemplate dataTemplate = new DataTemplate(()  =>
            {
                // Top margin is -5 on iOS, -10 on Android, otherwise 0; colour and font come from
                // application resources.
                Label nameProducto = new Label()
                {
                    Margin = new Thickness()
                    {
                        Top = Device.RuntimePlatform == Device.iOS ? -5 : Device.RuntimePlatform == Device.Android ? -10 : 0,
                        Bottom = 0,
                        Left = 0,
                        Right = 0,
                    },
                    FontSize = 15,
                    TextColor = (Color)App.Current.Resources["NavyBlue"],
                    FontFamily = (string)App.Current.Resources["FontPalanquin"]
                };
                // The path resolves against each item's BindingContext.
                nameProducto.SetBinding(Label.TextProperty, new Binding("nameProducto"));
                return nameProducto;

            });

            return dataTemplate;
        }
    }
}
