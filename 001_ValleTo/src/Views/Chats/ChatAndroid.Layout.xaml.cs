/*
 * Builds the chat screen in code: a header with back, title and call areas, a segmented bar, a
 * message list, a row of quick-reply buttons that starts hidden, and an input bar. Tap areas bind
 * their commands to the page itself, while the title, messages and editor text bind to the binding
 * context. Resources are looked up in the page's dictionary first and then in the application's.
 */
using LiteDB;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Net.Http;
using ValleTo.Helpers;
using ValleTo.Interfaces;
using ValleTo.Renders;
using ValleTo.Services;
using XamEffects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.Chats
{
    // The package's class has its namespace's name; inside this namespace the name is the class.
    using SegmentedBarControl = global::SegmentedBarControl.SegmentedBarControl;

    public partial class ChatAndroid : ContentPage
    {
        // Named elements of the screen built below (a XAML page would generate these).
        ChatAndroid chat;
        StackLayout containerCall;
        Label stackCallCliente;
        SegmentedBarControl segment;
        Label ItemSelectedText;
        ListView Msjs;
        StackLayout stackMsjsPred;
        CustomEditor entryMsj;

        /// <summary>
        /// The template selector must be added to the page dictionary before the message list
        /// fetches it through FindResource.
        /// </summary>
        private void InitializeComponent()
        {
            chat = this;
            Resources = new ResourceDictionary();
            Resources.Add("MessageTemplateSelector", new ChatTemplateSelector());
            NavigationPage.SetHasNavigationBar(this, false);

            var root = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Header
            var header = new Grid
            {
                BackgroundColor = (Color)FindResource("BackgroundChat"),
                HeightRequest = 60,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 2, 0, 0) : default(Thickness)
            };
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            header.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            header.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var backButton = new StackLayout
            {
                Margin = new Thickness(20, 22, 0, 0),
                HeightRequest = 60,
                WidthRequest = 60,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            Grid.SetColumn(backButton, 0);
            backButton.SetBinding(Commands.TapProperty, new Binding("BackCommand", source: chat));
            backButton.SetValue(TouchEffect.ColorProperty, Color.White);
            backButton.Children.Add(new Label
            {
                Text = (string)FindResource("Arrow_Left"),
                FontFamily = (string)FindResource("Fontello"),
                FontSize = 20
            });
            header.Children.Add(backButton);

            var titleLabel = new Label
            {
                TextColor = (Color)FindResource("NavyBlue"),
                FontSize = 16,
                Margin = new Thickness(0),
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                FontFamily = (string)FindResource("FontPalanquinBold")
            };
            titleLabel.SetBinding(Label.TextProperty, "Title");
            Grid.SetColumn(titleLabel, 0);
            Grid.SetColumnSpan(titleLabel, 4);
            Grid.SetRow(titleLabel, 1);
            header.Children.Add(titleLabel);

            containerCall = new StackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 3, 15, 0),
                Padding = new Thickness(10, 0, 10, 10)
            };
            Grid.SetColumn(containerCall, 3);
            containerCall.SetBinding(Commands.TapProperty, new Binding("CallClientCommand", source: chat));
            containerCall.SetValue(TouchEffect.ColorProperty, Color.White);
            stackCallCliente = new Label
            {
                Text = (string)FindResource("Phone"),
                TextColor = (Color)FindResource("Green"),
                FontFamily = (string)FindResource("Fontello"),
                HeightRequest = 20,
                WidthRequest = 20,
                Margin = new Thickness(0, 22, 0, 0)
            };
            containerCall.Children.Add(stackCallCliente);
            header.Children.Add(containerCall);

            root.Children.Add(header);

            // Segmented bar
            segment = new SegmentedBarControl
            {
                Margin = new Thickness(0),
                SelectedLineColor = (Color)FindResource("NavyBlue"),
                SelectedTextColor = (Color)FindResource("NavyBlue"),
                Padding = new Thickness(0),
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            segment.SelectedItemChanged += segment_SelectedItemChanged;
            segment.SetValue(SegmentedBarControl.AutoScrollProperty, true);
            segment.SetValue(SegmentedBarControl.TextColorProperty, Color.Gray);
            ItemSelectedText = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            segment.SetValue(ContentView.ContentProperty, ItemSelectedText);
            root.Children.Add(segment);

            // Messages
            var messagesContainer = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = (Color)FindResource("BackgroundChat")
            };
            Msjs = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                Margin = new Thickness(0, 0, 5, 0),
                ItemTemplate = (DataTemplate)FindResource("MessageTemplateSelector"),
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorColor = Color.Transparent,
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.None,
                IsEnabled = true
            };
            Msjs.SetBinding(ListView.ItemsSourceProperty, "Messages");
            messagesContainer.Children.Add(Msjs);
            root.Children.Add(messagesContainer);

            // Quick replies
            stackMsjsPred = new StackLayout
            {
                Margin = new Thickness(5, 0, 5, 0),
                IsVisible = false
            };
            var quickRepliesScroll = new ScrollView
            {
                Orientation = ScrollOrientation.Horizontal,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never
            };
            var quickReplies = new StackLayout
            {
                Orientation = StackOrientation.Horizontal
            };
            quickReplies.Children.Add(CreateQuickReplyButton("Voy en camino."));
            quickReplies.Children.Add(CreateQuickReplyButton("Estoy afuera de su domicilio."));
            quickReplies.Children.Add(CreateQuickReplyButton("Ya tengo su pedido👍."));
            quickReplies.Children.Add(CreateQuickReplyButton("¡Muchas gracias!"));
            quickRepliesScroll.Content = quickReplies;
            stackMsjsPred.Children.Add(quickRepliesScroll);
            root.Children.Add(stackMsjsPred);

            // Input bar
            var inputBar = new StackLayout
            {
                BackgroundColor = (Color)FindResource("BackgroundChat"),
                Padding = Device.RuntimePlatform == Device.iOS
                    ? new Thickness(-20, 0, -20, 10)
                    : Device.RuntimePlatform == Device.Android ? new Thickness(-20, 0, -20, 0) : default(Thickness),
                VerticalOptions = Device.RuntimePlatform == Device.iOS
                    ? LayoutOptions.End
                    : Device.RuntimePlatform == Device.Android ? LayoutOptions.EndAndExpand : default(LayoutOptions)
            };
            inputBar.Children.Add(new BoxView
            {
                BackgroundColor = Color.FromRgb(239, 243, 246),
                HeightRequest = 4
            });

            var inputGrid = new Grid
            {
                Padding = new Thickness(20, 5, 20, 5)
            };
            inputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            inputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            inputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            inputGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50) });
            inputGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var locationButton = new StackLayout
            {
                Margin = new Thickness(10, 0, 0, 0)
            };
            Grid.SetColumn(locationButton, 0);
            Grid.SetRow(locationButton, 0);
            locationButton.SetValue(TouchEffect.ColorProperty, Color.White);
            locationButton.SetBinding(Commands.TapProperty, new Binding("LocationCommand", source: chat));
            locationButton.Children.Add(new Label
            {
                Text = (string)FindResource("PinLocation1"),
                TextColor = (Color)FindResource("Green"),
                FontFamily = (string)FindResource("Fontello"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 25,
                FontSize = 20
            });
            inputGrid.Children.Add(locationButton);

            var cameraButton = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(cameraButton, 1);
            cameraButton.SetValue(TouchEffect.ColorProperty, Color.White);
            cameraButton.SetBinding(Commands.TapProperty, new Binding("CameraCommand", source: chat));
            cameraButton.Children.Add(new Label
            {
                Text = (string)FindResource("Camera"),
                FontFamily = (string)FindResource("Fontello"),
                FontSize = 20,
                TextColor = (Color)FindResource("Green"),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            });
            inputGrid.Children.Add(cameraButton);

            entryMsj = new CustomEditor
            {
                FontSize = 14,
                MaxLength = 150,
                IsEnabled = true,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                AutoSize = EditorAutoSizeOption.TextChanges,
                FontFamily = (string)FindResource("FontPalanquin"),
                TextColor = (Color)FindResource("NavyBlue"),
                Placeholder = "Escribe un mensaje"
            };
            entryMsj.SetBinding(Editor.TextProperty, "MessageToSend");
            var editorFrame = new Frame
            {
                CornerRadius = 10,
                Margin = new Thickness(-20, -5, 0, 0),
                BorderColor = (Color)FindResource("Gray"),
                Padding = new Thickness(1),
                HasShadow = false,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Content = entryMsj
            };
            Grid.SetColumn(editorFrame, 2);
            inputGrid.Children.Add(editorFrame);

            var sendButton = new StackLayout();
            Grid.SetColumn(sendButton, 3);
            sendButton.SetValue(TouchEffect.ColorProperty, Color.White);
            sendButton.SetBinding(Commands.TapProperty, new Binding("SendCommand", source: chat));
            sendButton.Children.Add(new Label
            {
                Text = (string)FindResource("Navigate"),
                FontFamily = (string)FindResource("Fontello"),
                TextColor = (Color)FindResource("Green"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Rotation = 45,
                FontSize = 20,
                Margin = new Thickness(12, 0, 0, 0)
            });
            inputGrid.Children.Add(sendButton);

            inputBar.Children.Add(inputGrid);
            root.Children.Add(inputBar);

            Content = root;
        }

        /// <summary>
        /// Every quick-reply button shares one click handler, so the handler can tell the buttons
        /// apart only by the sender.
        /// </summary>
        private Button CreateQuickReplyButton(string text)
        {
            var button = new Button
            {
                Text = text,
                HeightRequest = 35,
                TextTransform = TextTransform.None,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Padding = new Thickness(5, 0, 5, 0),
                BackgroundColor = Color.White,
                FontFamily = (string)FindResource("FontPalanquinBold"),
                TextColor = (Color)FindResource("Green"),
                BorderColor = (Color)FindResource("Green"),
                BorderWidth = 1,
                CornerRadius = 15
            };
            button.Clicked += MsjPred_Clicked;
            return button;
        }

        /// <summary>
        /// Page keys take precedence over application keys; a key missing from both falls to the
        /// application dictionary's indexer.
        /// </summary>
        private object FindResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }
    }
}
