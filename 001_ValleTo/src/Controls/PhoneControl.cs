/*
 * Pairs a prefix picker with a number entry and publishes the pair as one PhoneInfo through a
 * two-way bindable property. Prefixes are downloaded once, when the control is built. Every change
 * to either child replaces PhoneData with a fresh PhoneInfo built from the picker's item and the
 * entry's trimmed text.
 */
using System;
using System.Collections.Generic;
using LeoJHarris.FormsPlugin.Abstractions;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Models;
using Xamarin.Forms;

namespace ValleTo.Controls
{
    /// <summary>
    /// A phone number as typed by the driver with the country prefix picked for it.
    /// </summary>
    public class PhoneInfo
    {
        public string PhoneNumber { get; set; }
        public PrefijosTelefonicos Prefijo { get; set; }
        /// <summary>
        /// Null when no prefix is selected, because Prefijo is then null.
        /// </summary>
        public string PrefijoStr => Prefijo?.prefijo;
    }

    /// <summary>
    /// Prefix picker (the server's phone prefix catalogue) and number entry; PhoneData follows
    /// both and is written back to its binding.
    /// </summary>
    public class PhoneControl : ContentView
    {
        /// <summary>
        /// Two-way by default, so each value UpdatePhoneData sets flows back to the bound source
        /// without the page choosing a mode.
        /// </summary>
        public static readonly BindableProperty PhoneDataProperty = BindableProperty.Create(nameof(PhoneData), typeof(PhoneInfo), typeof(PhoneControl), null, BindingMode.TwoWay);

        public PhoneInfo PhoneData
        {
            get { return (PhoneInfo)GetValue(PhoneDataProperty); }
            set { SetValue(PhoneDataProperty, value); }
        }

        public EnhancedEntry Entry { get; }
        private readonly Picker pickerPrefijo;

        public PhoneControl()
        {
            pickerPrefijo = new Picker
            {
                Title = "Lada",
                WidthRequest = 90,
                ItemDisplayBinding = new Binding(nameof(PrefijosTelefonicos.prefijo))
            };
            pickerPrefijo.SelectedIndexChanged += (s, e) => UpdatePhoneData();

            Entry = new EnhancedEntry
            {
                Placeholder = "Número de celular",
                Keyboard = Keyboard.Telephone,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Entry.TextChanged += (s, e) => UpdatePhoneData();

            var row = new StackLayout { Orientation = StackOrientation.Horizontal };
            row.Children.Add(pickerPrefijo);
            row.Children.Add(Entry);
            Content = new Frame
            {
                BorderColor = Color.FromHex("#5F5F5F"),
                CornerRadius = 7,
                HasShadow = false,
                Padding = new Thickness(3, 0),
                Content = row
            };

            // Not awaited: the constructor returns before the prefixes arrive, and until then the
            // picker is empty and Prefijo stays null.
            LoadPrefijos();
        }

        private async void LoadPrefijos()
        {
            try
            {
                var prefijos = await ApiCalls.PrefijosTelefonicos();
                if (prefijos.IsSuccess() && prefijos.Result.Result != null)
                {
                    List<PrefijosTelefonicos> list = prefijos.Result.Result;
                    // Sorted by secuencia ascending, so the prefix with the lowest secuencia
                    // becomes the default at index 0.
                    list.Sort((a, b) => a.secuencia.CompareTo(b.secuencia));
                    pickerPrefijo.ItemsSource = list;
                    // Selecting index 0 raises SelectedIndexChanged, so PhoneData is rebuilt with
                    // that prefix even before anything is typed.
                    if (list.Count > 0)
                        pickerPrefijo.SelectedIndex = 0;
                }
            }
            catch (Exception)
            {
            }
        }

        private void UpdatePhoneData()
        {
            // A new instance every time, never a change to the old one, so the bindable property
            // sees a new reference and pushes it to the source. For example, " 5512345678 " is
            // stored as "5512345678", and empty text gives a null PhoneNumber.
            PhoneData = new PhoneInfo
            {
                PhoneNumber = Entry.Text?.Trim(),
                Prefijo = pickerPrefijo.SelectedItem as PrefijosTelefonicos
            };
        }
    }
}
