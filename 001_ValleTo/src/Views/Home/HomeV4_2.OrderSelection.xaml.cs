/*
 * Part of the HomeV4_2 page that shows orders as selectable buttons. Each button's command is
 * bound to the page, and it passes its own order item to OrderSelected. OrderSelected loads that
 * order into the view model and records its id and service type in the shared
 * DataApplication.orderHelper. FindResource supplies the colors and fonts that the button triggers
 * compare and apply.
 */
using System;
using ValleTo.Models;
using ValleTo.Clases;
using ValleTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Geolocator = Plugin.Geolocator.CrossGeolocator;
using MonkeyCache.FileStore;
using ValleTo.Views.Chats;
using ValleTo.Views.Register;
using ValleTo.Controllers;
using ValleTo.Methods;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.Home
{
    public partial class HomeV4_2 : ContentPage
    {
        private async void OrderSelected(object obj) {
            try
            {
                // A null parameter or any object that is not an OrdersUI item ends the handler
                // without doing anything.
                if (!(obj is HomeViewModel.OrdersUI selection)) return;
                _VM.SetInfoOrderById(selection.IdOrder,selection.IdTypeService);
                DataApplication.orderHelper = new ValleTo.Models.OrdersUI.OrderHelperHome
                {
                    idTipoServicio = selection.IdTypeService,
                    idOrder = selection.IdOrder
                };
            }
            catch (Exception err)
            {
                // The exception is not rethrown because this is async void. It is only logged,
                // with device info plus the page and method names.
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(err.Message + err.StackTrace, "HomeV4_2", "OrderSelected"));
            }
        }

        /// <summary>
        /// Each read of this property builds a new DataTemplate.
        /// </summary>
        public DataTemplate OrderTemplate => new DataTemplate(() =>
        {
            var button = new Button
            {
                BackgroundColor = Color.White,
                TextColor = Color.Black,
                FontSize = 16,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 150,
                CornerRadius = 15,
                BorderWidth = 1
            };
            button.SetBinding(Button.TextProperty, new Binding("TitleOrder"));
            button.SetBinding(Button.BorderColorProperty, new Binding("BorderColor"));
            // The command is looked up on the page through source: this, not on the bound order
            // item.
            button.SetBinding(Button.CommandProperty, new Binding("OrderSelectedCommand", source: this));
            // "." passes the whole order item as the command parameter.
            button.SetBinding(Button.CommandParameterProperty, new Binding("."));

            // Border color selects the font: the "Green" resource gives bold, and "Gray" gives
            // regular.
            button.Triggers.Add(new Trigger(typeof(Button))
            {
                Property = Button.BorderColorProperty,
                Value = FindResource("Green"),
                Setters =
                {
                    new Setter { Property = Button.FontFamilyProperty, Value = FindResource("FontPalanquinBold") }
                }
            });
            button.Triggers.Add(new Trigger(typeof(Button))
            {
                Property = Button.BorderColorProperty,
                Value = FindResource("Gray"),
                Setters =
                {
                    new Setter { Property = Button.FontFamilyProperty, Value = FindResource("FontPalanquin") }
                }
            });
            return button;
        });

        /// <summary>
        /// Page resources take precedence over application resources. If neither holds the key, the
        /// method returns null.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value)) return value;
            if (Xamarin.Forms.Application.Current?.Resources != null && Xamarin.Forms.Application.Current.Resources.TryGetValue(key, out value)) return value;
            return null;
        }

    }
}
