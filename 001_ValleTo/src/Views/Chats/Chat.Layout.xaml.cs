/*
 * Builds the chat popup's visual tree in code: a header, a segmented bar, a message list bound to
 * Messages, hidden quick replies and a compose row bound to MessageToSend, with taps bound to
 * commands.
 */
using Rg.Plugins.Popup.Pages;
using ValleTo.Helpers;
using ValleTo.Renders;
using Xamarin.Forms;

namespace ValleTo.Views.Chats
{
    // The package's class has its namespace's name; inside this namespace the name is the class.
    using SegmentedBarControl = global::SegmentedBarControl.SegmentedBarControl;

    public partial class Chat : PopupPage
    {
        // Named elements of the screen built below (a XAML page would generate these).
        Chat chat;
        StackLayout containerCall;
        Label stackCallCliente;
        SegmentedBarControl segment;
        Label ItemSelectedText;
        ListView Msjs;
        /// <summary>
        /// Starts hidden; its four quick-reply buttons all share the MsjPred_Clicked handler.
        /// </summary>
        StackLayout stackMsjsPred;
        CustomEditor entryMsj;

        private void InitializeComponent()
        {
            chat = this;

            this.Resources = new ResourceDictionary
            {
                { "MessageTemplateSelector", new ChatTemplateSelector() }
            };

            this.Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, -43, 0, 0) : new Thickness(0);

            Frame mainFrame = new Frame();
            mainFrame.BackgroundColor = Color.White;
            mainFrame.Padding = new Thickness(0);
            mainFrame.VerticalOptions = LayoutOptions.FillAndExpand;

            var swipeGestureRecognizer = new SwipeGestureRecognizer();
            swipeGestureRecognizer.Swiped += SwipeGestureRecognizer_Swiped;
            swipeGestureRecognizer.Direction = SwipeDirection.Right;

            mainFrame.GestureRecognizers.Add(swipeGestureRecognizer);

            StackLayout stackMain = new StackLayout();
            stackMain.VerticalOptions = LayoutOptions.FillAndExpand;

            Grid stackHeaderMsg = new Grid();
            stackHeaderMsg.BackgroundColor = (Color)Application.Current.Resources["BackgroundChat"];
            stackHeaderMsg.HeightRequest = 80;
            stackHeaderMsg.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackHeaderMsg.ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, Auto, *, Auto");

            stackHeaderMsg.RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto, Auto");

            stackHeaderMsg.Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 2, 0, 0) : new Thickness(0);

            StackLayout stackBackBtn = new StackLayout();
            stackBackBtn.Margin = new Thickness(20, 42, 0, 0);
            stackBackBtn.HeightRequest = 70;
            stackBackBtn.WidthRequest = 70;
            stackBackBtn.HorizontalOptions = LayoutOptions.StartAndExpand;
            Grid.SetColumn(stackBackBtn, 0);
            stackBackBtn.SetBinding(XamEffects.Commands.TapProperty, new Binding() { Source = chat, Path = nameof(chat.BackCommand) });

            stackBackBtn.SetValue(XamEffects.TouchEffect.ColorProperty, Color.White);

            Label lblBack = new Label()
            {
                Text = (string)Application.Current.Resources["Arrow_Left"],
                FontFamily = (string)Application.Current.Resources["Fontello"],
                FontSize = 20
            };
            stackBackBtn.Children.Add(lblBack);
            stackHeaderMsg.Children.Add(stackBackBtn);

            Label LblTitleUser = new Label();
            LblTitleUser.SetBinding(Label.TextProperty, new Binding() { Path = nameof(chat.Title) });
            Grid.SetColumn(LblTitleUser, 0);
            Grid.SetColumnSpan(LblTitleUser, 4);
            Grid.SetRow(LblTitleUser, 1);
            LblTitleUser.TextColor = (Color)Application.Current.Resources["NavyBlue"];

            LblTitleUser.FontSize = 16;
            LblTitleUser.Margin = new Thickness(0, 0, 0, 0);
            LblTitleUser.HorizontalTextAlignment = TextAlignment.Center;
            LblTitleUser.HorizontalOptions = LayoutOptions.CenterAndExpand;
            LblTitleUser.FontFamily = (string)Application.Current.Resources["FontPalanquinBold"];
            stackHeaderMsg.Children.Add(LblTitleUser);

            containerCall = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Margin = new Thickness(0, 3, 15, 0)
            };
            Grid.SetColumn(containerCall, 3);
            containerCall.SetBinding(XamEffects.Commands.TapProperty, new Binding() { Source = chat, Path = nameof(chat.CallClientCommand) });
            containerCall.Padding = new Thickness(10, 0, 10, 10);

            containerCall.SetValue(XamEffects.TouchEffect.ColorProperty, Color.White);
            containerCall.IsVisible = false;

            stackCallCliente = new Label
            {
                Text = (string)Application.Current.Resources["Phone"],
                TextColor = (Color)Application.Current.Resources["Green"],
                FontFamily = (string)Application.Current.Resources["Fontello"],
                HeightRequest = 20,
                WidthRequest = 20,
                Margin = new Thickness(0, 42, 0, 0),
                IsVisible = false
            };
            containerCall.Children.Add(stackCallCliente);

            stackHeaderMsg.Children.Add(containerCall);
            stackMain.Children.Add(stackHeaderMsg);

            segment = new SegmentedBarControl();
            segment.Margin = new Thickness(0);

            segment.SelectedItemChanged += segment_SelectedItemChanged;

            segment.SetValue(SegmentedBarControl.AutoScrollProperty, true);
            segment.SetValue(SegmentedBarControl.TextColorProperty, Color.Gray);
            segment.SelectedLineColor = (Color)Application.Current.Resources["NavyBlue"];
            segment.SelectedTextColor = (Color)Application.Current.Resources["NavyBlue"];
            segment.Padding = new Thickness(0);
            segment.HorizontalOptions = LayoutOptions.CenterAndExpand;
            ItemSelectedText = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            };
            ItemSelectedText.HorizontalOptions = LayoutOptions.CenterAndExpand;
            ItemSelectedText.VerticalOptions = LayoutOptions.CenterAndExpand;
            segment.Content = ItemSelectedText;

            stackMain.Children.Add(segment);

            StackLayout stackMsjs = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand };
            stackMsjs.BackgroundColor = (Color)Application.Current.Resources["BackgroundChat"];

            Msjs = new ListView(ListViewCachingStrategy.RecycleElement);
            Msjs.Margin = new Thickness(0, 0, 5, 0);
            Msjs.ItemTemplate = (DataTemplate)this.Resources["MessageTemplateSelector"];
            Msjs.SetBinding(ListView.ItemsSourceProperty, new Binding() { Path = "Messages" });

            Msjs.VerticalOptions = LayoutOptions.FillAndExpand;
            Msjs.SeparatorColor = Color.Transparent;
            Msjs.HasUnevenRows = true;
            Msjs.SelectionMode = ListViewSelectionMode.None;
            Msjs.IsEnabled = true;
            stackMsjs.Children.Add(Msjs);
            stackMain.Children.Add(stackMsjs);

            stackMsjsPred = new StackLayout();
            stackMsjsPred.Margin = new Thickness(5, 0, 5, 0);
            stackMsjsPred.IsVisible = false;

            ScrollView scrollMsjPred = new ScrollView { Orientation = ScrollOrientation.Horizontal, HorizontalScrollBarVisibility = ScrollBarVisibility.Never, VerticalScrollBarVisibility = ScrollBarVisibility.Never };

            StackLayout stackPred = new StackLayout { Orientation = StackOrientation.Horizontal };

            var btnMsjCamino = new Button
            {
                Text = "Voy en camino.",
                HeightRequest = 35,
                Padding = new Thickness(5, 0, 5, 0),
                TextTransform = TextTransform.None,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.White,
                TextColor = (Color)Application.Current.Resources["Green"],
                FontFamily = (string)Application.Current.Resources["FontPalanquinBold"],
                BorderColor = (Color)Application.Current.Resources["Green"],
                BorderWidth = 1d,
                CornerRadius = 15
            };
            btnMsjCamino.Clicked += MsjPred_Clicked;
            stackPred.Children.Add(btnMsjCamino);

            var btnMsjAfuera = new Button
            {
                Text = "Estoy afuera de su domicilio.",
                HeightRequest = 35,
                Padding = new Thickness(5, 0, 5, 0),
                TextTransform = TextTransform.None,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.White,
                TextColor = (Color)Application.Current.Resources["Green"],
                FontFamily = (string)Application.Current.Resources["FontPalanquinBold"],
                BorderColor = (Color)Application.Current.Resources["Green"],
                BorderWidth = 1d,
                CornerRadius = 15
            };
            btnMsjAfuera.Clicked += MsjPred_Clicked;
            stackPred.Children.Add(btnMsjAfuera);

            var btnMsjTengoPedido = new Button
            {
                Text = "Ya tengo su pedido👍.",
                HeightRequest = 35,
                Padding = new Thickness(5, 0, 5, 0),
                TextTransform = TextTransform.None,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.White,
                TextColor = (Color)Application.Current.Resources["Green"],
                FontFamily = (string)Application.Current.Resources["FontPalanquinBold"],
                BorderColor = (Color)Application.Current.Resources["Green"],
                BorderWidth = 1d,
                CornerRadius = 15
            };
            btnMsjTengoPedido.Clicked += MsjPred_Clicked;
            stackPred.Children.Add(btnMsjTengoPedido);

            var btnMsjMuchasGracias = new Button
            {
                Text = "¡Muchas gracias!",
                HeightRequest = 35,
                Padding = new Thickness(5, 0, 5, 0),
                TextTransform = TextTransform.None,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.White,
                TextColor = (Color)Application.Current.Resources["Green"],
                FontFamily = (string)Application.Current.Resources["FontPalanquinBold"],
                BorderColor = (Color)Application.Current.Resources["Green"],
                BorderWidth = 1d,
                CornerRadius = 15
            };
            btnMsjMuchasGracias.Clicked += MsjPred_Clicked;
            stackPred.Children.Add(btnMsjMuchasGracias);

            scrollMsjPred.Content = stackPred;

            stackMsjsPred.Children.Add(scrollMsjPred);
            stackMain.Children.Add(stackMsjsPred);

            StackLayout stackSendMsj = new StackLayout()
            {
                BackgroundColor = (Color)Application.Current.Resources["BackgroundChat"]
            };
            if (Device.RuntimePlatform == Device.iOS)
            {
                stackSendMsj.Padding = new Thickness(-20, 0, -20, 10);
                stackSendMsj.VerticalOptions = LayoutOptions.End;
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                stackSendMsj.Padding = new Thickness(-20, 0, -20, 0);
                stackSendMsj.VerticalOptions = LayoutOptions.EndAndExpand;
            }
            else
            {
                stackSendMsj.Padding = new Thickness(0);
                stackSendMsj.VerticalOptions = LayoutOptions.Start;
            }

            BoxView separator = new BoxView
            {
                BackgroundColor = Color.FromHex("#EFF3F6"),
                HeightRequest = 4
            };
            stackSendMsj.Children.Add(separator);

            Grid gridSendmsj = new Grid()
            {
                Padding = new Thickness(20, 5, 20, 5),
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("50,50,*,50"),
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto")
            };

            StackLayout stack0 = new StackLayout()
            {
                Margin = new Thickness(10, 0, 0, 0)
            };
            Grid.SetColumn(stack0, 0);
            Grid.SetRow(stack0, 0);
            stack0.SetValue(XamEffects.TouchEffect.ColorProperty, Color.White);
            stack0.SetBinding(XamEffects.Commands.TapProperty, new Binding() { Source = chat, Path = nameof(chat.LocationCommand) });

            Label LblButtonTop = new Label
            {
                Text = (string)Application.Current.Resources["PinLocation1"],
                TextColor = (Color)Application.Current.Resources["Green"],
                FontFamily = (string)Application.Current.Resources["Fontello"],
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 25,
                FontSize = 20
            };

            stack0.Children.Add(LblButtonTop);
            gridSendmsj.Children.Add(stack0);

            StackLayout stack1 = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Start
            };
            Grid.SetColumn(stack1, 1);
            stack1.SetValue(XamEffects.TouchEffect.ColorProperty, Color.White);
            stack1.SetBinding(XamEffects.Commands.TapProperty, new Binding() { Source = chat, Path = nameof(chat.CameraCommand) });
            Label lblCamera = new Label
            {
                Text = (string)Application.Current.Resources["Camera"],
                FontFamily = (string)Application.Current.Resources["Fontello"],
                FontSize = 20,
                TextColor = (Color)Application.Current.Resources["Green"],
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            stack1.Children.Add(lblCamera);
            gridSendmsj.Children.Add(stack1);

            Frame FrameText = new Frame
            {
                CornerRadius = 10,
                Margin = new Thickness(-20, -5, 0, 0),
                BorderColor = (Color)Application.Current.Resources["Gray"],
                Padding = new Thickness(1),
                HasShadow = false,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            Grid.SetColumn(FrameText, 2);
            entryMsj = new CustomEditor
            {
                Keyboard = Keyboard.Chat,
                FontSize = 14,
                MaxLength = 150,
                IsEnabled = true
            };
            entryMsj.SetBinding(Editor.TextProperty, new Binding()
            {
                Path = "MessageToSend"
            });
            entryMsj.VerticalOptions = LayoutOptions.CenterAndExpand;
            entryMsj.AutoSize = EditorAutoSizeOption.TextChanges;
            entryMsj.FontFamily = (string)Application.Current.Resources["FontPalanquin"];
            entryMsj.TextColor = (Color)Application.Current.Resources["NavyBlue"];
            entryMsj.Placeholder = "Escribe un mensaje";

            FrameText.Content = entryMsj;
            gridSendmsj.Children.Add(FrameText);

            StackLayout stack3 = new StackLayout();
            Grid.SetColumn(stack3, 3);
            stack3.SetValue(XamEffects.TouchEffect.ColorProperty, Color.White);
            stack3.SetBinding(XamEffects.Commands.TapProperty, new Binding() { Source = chat, Path = nameof(chat.SendCommand) });
            Label lblBtnEnviar = new Label
            {
                Text = (string)Application.Current.Resources["Navigate"],
                FontFamily = (string)Application.Current.Resources["Fontello"],
                TextColor = (Color)Application.Current.Resources["Green"],
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Rotation = 45,
                FontSize = 20,
                Margin = new Thickness(12, 0, 0, 0)
            };
            stack3.Children.Add(lblBtnEnviar);

            gridSendmsj.Children.Add(stack3);
            stackSendMsj.Children.Add(gridSendmsj);
            stackMain.Children.Add(stackSendMsj);

            mainFrame.Content = stackMain;
            this.Content = mainFrame;
        }
    }
}
