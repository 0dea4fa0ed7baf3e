/*
 * Builds in code a popup that shows one order's details: a frame anchored to the bottom, a title
 * header, a two-column grid of captions and bound values, links to the full addresses and the
 * product list, and a close button. InitializeComponent builds the tree and wires the swipe-down,
 * taps and button to handlers of the partial class. Fonts and colors come from application
 * resources, and some sizes depend on the platform.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using ValleTo.Services;
using XamEffects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.Orders
{
    public partial class InfoOrder : PopupPage
    {
        // The code-built UI's own fields; its handlers are those of InfoOrder.xaml.cs.
        private InfoOrder infoOrder;
        private Button btnClose;

        public InfoOrder()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            var frame = new Frame
            {
                HeightRequest = 550,
                HasShadow = false,
                VerticalOptions = LayoutOptions.EndAndExpand
            };
            var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Down };
            swipe.Swiped += SwipeGestureRecognizer_Swiped;
            frame.GestureRecognizers.Add(swipe);

            var layout = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = new GridLength(50) }
                }
            };

            // Header: title and the close glyph, tapping it runs CloseCommand
            var header = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            header.SetBinding(Commands.TapProperty, new Binding("CloseCommand", source: this));
            header.SetValue(TouchEffect.ColorProperty, Color.White);

            var titleLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 19,
                FontFamily = Resource<string>("FontPalanquinBold")
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            header.Children.Add(titleLabel);

            var iconStack = new StackLayout();
            iconStack.Children.Add(new Label
            {
                Text = Resource<string>("Ctrl"),
                FontFamily = Resource<string>("Fontello"),
                VerticalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = 25,
                TextColor = Resource<Color>("Green"),
                Rotation = 180
            });
            header.Children.Add(iconStack);
            layout.Children.Add(header);

            // Order details
            var details = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            for (int row = 0; row < 9; row++)
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            details.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            Grid.SetRow(details, 1);

            details.Children.Add(CreateCaption("Nombre del cliente:", 0));

            var businessNameCaption = CreateCaption("Nombre del negocio:", 1);
            businessNameCaption.LineHeight = ForPlatform(0.8, 0.7);
            details.Children.Add(businessNameCaption);

            var pickupHourCaption = CreateCaption("Hora de recolección:", 2);
            pickupHourCaption.LineHeight = ForPlatform(0.8, 0.7);
            details.Children.Add(pickupHourCaption);

            var businessAddressCaption = CreateCaption("Dirección del negocio:", 3);
            businessAddressCaption.LineHeight = ForPlatform(0.8, 0.6);
            details.Children.Add(businessAddressCaption);

            var clientAddressCaption = CreateCaption("Dirección del cliente:", 4);
            clientAddressCaption.LineHeight = ForPlatform(0.8, 0.6);
            details.Children.Add(clientAddressCaption);

            details.Children.Add(CreateCaption("Pagar al negocio:", 6));
            details.Children.Add(CreateCaption("Cobrar al cliente:", 7));

            var clientCashCaption = CreateCaption("El cliente pagará con:", 8);
            clientCashCaption.LineHeight = ForPlatform(0.9, 0.6);
            details.Children.Add(clientCashCaption);

            var nameClient = CreateValue("NameClient", 0);
            nameClient.VerticalTextAlignment = TextAlignment.Center;
            details.Children.Add(nameClient);

            var nameBusiness = CreateValue("NameBusiness", 1);
            nameBusiness.VerticalTextAlignment = TextAlignment.Center;
            nameBusiness.MaxLines = 1;
            nameBusiness.LineBreakMode = LineBreakMode.TailTruncation;
            details.Children.Add(nameBusiness);

            var recolectionHour = CreateValue("RecolectionHour", 2);
            recolectionHour.VerticalTextAlignment = TextAlignment.Center;
            recolectionHour.MaxLines = 1;
            recolectionHour.LineBreakMode = LineBreakMode.TailTruncation;
            details.Children.Add(recolectionHour);

            var addressBusiness = CreateValue("AddressBusiness", 3);
            addressBusiness.LineHeight = 0.8;
            addressBusiness.VerticalTextAlignment = TextAlignment.Center;
            addressBusiness.MaxLines = 2;
            addressBusiness.LineBreakMode = LineBreakMode.TailTruncation;
            details.Children.Add(addressBusiness);

            details.Children.Add(CreateLink("Dirección completa", 4, new Thickness(-30, -15, 0, 0), ReferenciasNegocio_Tapped));

            var addressClient = CreateValue("AddressClient", 4);
            addressClient.LineHeight = 0.8;
            addressClient.VerticalTextAlignment = TextAlignment.Center;
            addressClient.MaxLines = 2;
            addressClient.LineBreakMode = LineBreakMode.TailTruncation;
            addressClient.Margin = new Thickness(0, 10, 0, 0);
            details.Children.Add(addressClient);

            details.Children.Add(CreateLink("Dirección completa", 5, new Thickness(-30, -15, 0, 0), ReferenciasClient_Tapped));

            details.Children.Add(CreateValue("TotalPay", 6));
            details.Children.Add(CreateValue("TotalCollect", 7));

            var clientCash = CreateValue("ClientCash", 8);
            clientCash.VerticalTextAlignment = TextAlignment.Center;
            clientCash.VerticalOptions = LayoutOptions.CenterAndExpand;
            clientCash.LineHeight = 1;
            details.Children.Add(clientCash);

            details.Children.Add(CreateLink("Ver productos", 9, new Thickness(-30, 5, 0, 0), TapGestureRecognizer_Tapped));
            layout.Children.Add(details);

            var closeButton = new Button
            {
                Margin = new Thickness(0),
                Text = "Cerrar",
                BackgroundColor = Resource<Color>("Green"),
                TextColor = Color.White,
                WidthRequest = 180,
                HeightRequest = 44,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 13,
                FontAttributes = FontAttributes.Bold,
                TextTransform = TextTransform.None,
                FontFamily = Resource<string>("FontPalanquinBold"),
                CornerRadius = ForPlatform(20, 40)
            };
            closeButton.Clicked += btnClose_Clicked;
            Grid.SetRow(closeButton, 2);
            layout.Children.Add(closeButton);

            infoOrder = this;
            btnClose = closeButton;

            frame.Content = layout;
            Content = frame;
        }

        private static Label CreateCaption(string text, int row)
        {
            var label = new Label
            {
                Text = text,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.Black,
                FontSize = 15,
                FontFamily = Resource<string>("FontPalanquinBold")
            };
            Grid.SetColumn(label, 0);
            Grid.SetRow(label, row);
            return label;
        }

        private static Label CreateValue(string path, int row)
        {
            var label = new Label
            {
                TextColor = Color.Black,
                FontSize = 15,
                FontFamily = Resource<string>("FontPalanquin")
            };
            // The path resolves against the BindingContext the label inherits from the page.
            label.SetBinding(Label.TextProperty, path);
            Grid.SetColumn(label, 1);
            Grid.SetRow(label, row);
            return label;
        }

        /// <summary>
        /// A left margin of -30 with left padding of 30 cancels out for the text but widens the
        /// tappable area 30 units to the left.
        /// </summary>
        private static StackLayout CreateLink(string text, int row, Thickness margin, EventHandler tapped)
        {
            var link = new StackLayout
            {
                Margin = margin,
                Padding = new Thickness(30, 0, 0, 0)
            };
            Grid.SetColumn(link, 1);
            Grid.SetRow(link, row);

            var tap = new TapGestureRecognizer();
            tap.Tapped += tapped;
            link.GestureRecognizers.Add(tap);

            link.Children.Add(new Label
            {
                Text = text,
                TextDecorations = TextDecorations.Underline,
                TextColor = Color.Black,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 15,
                FontFamily = Resource<string>("FontPalanquinBold")
            });
            return link;
        }

        private static T Resource<T>(string key)
        {
            // The key must exist in Application.Current.Resources and hold a T, or the lookup or
            // the cast throws.
            return (T)Application.Current.Resources[key];
        }

        private static T ForPlatform<T>(T iOS, T android)
        {
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    return iOS;
                case Device.Android:
                    return android;
                // On any platform other than iOS or Android, callers get default(T), so LineHeight
                // and CornerRadius become 0.
                default:
                    return default(T);
            }
        }
    }
}
