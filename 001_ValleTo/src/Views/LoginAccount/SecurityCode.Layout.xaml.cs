/*
 * Builds the verification-code page in code: six 40-pixel numeric digit boxes, resend and email
 * buttons, a hidden email notice and a swipe-or-tap cancel, all wired to this class's handlers.
 */
using ValleTo.Renders;
using Xamarin.Forms;

namespace ValleTo.Views.LoginAccount
{
    public partial class SecurityCode : ContentPage
    {
        /// <summary>
        /// Each gets a TextChanged handler, but only the first five get a Focused handler.
        /// </summary>
        private CustomEntryCode entryDigit1, entryDigit2, entryDigit3, entryDigit4, entryDigit5, entryDigit6;
        private Button btnNewCode, btnSendMail;
        private StackLayout stackMsjEmail;
        private Label lblCancel;

        private void InitializeComponent()
        {
            ResourceDictionary resources = Application.Current.Resources;

            NavigationPage.SetHasNavigationBar(this, false);

            var mainStack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Padding = new Thickness(20)
            };

            var swipe = new SwipeGestureRecognizer { Direction = SwipeDirection.Right };
            swipe.Swiped += SwipeGestureRecognizer_Swiped;
            mainStack.GestureRecognizers.Add(swipe);

            Label CaptionLabel(string text, Thickness margin, string fontKey)
            {
                var label = new Label
                {
                    Text = text,
                    Margin = margin,
                    FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Center
                };
                label.SetValue(Label.TextColorProperty, resources["NavyBlue"]);
                label.SetValue(Label.FontFamilyProperty, resources[fontKey]);
                return label;
            }

            Frame DigitFrame(CustomEntryCode entry)
            {
                entry.WidthRequest = 40;
                entry.HeightRequest = 40;
                entry.Keyboard = Keyboard.Numeric;
                entry.FontSize = 16;
                entry.HorizontalTextAlignment = TextAlignment.Center;
                entry.VerticalTextAlignment = TextAlignment.Center;

                var frame = new Frame
                {
                    WidthRequest = 40,
                    HeightRequest = 40,
                    HasShadow = false,
                    CornerRadius = 5,
                    Padding = new Thickness(0),
                    Content = entry
                };
                frame.SetValue(Frame.BorderColorProperty, resources["Gray"]);
                return frame;
            }

            Label EmailNoticeLabel(string text, Thickness margin)
            {
                var label = new Label
                {
                    Text = text,
                    Margin = margin,
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                label.SetValue(Label.TextColorProperty, resources["NavyBlue"]);
                label.SetValue(Label.FontFamilyProperty, resources["FontPalanquin"]);
                return label;
            }

            var lblTitle = new Label
            {
                Text = "Código enviado",
                Margin = new Thickness(0, 30, 0, 0),
                FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label)),
                HorizontalTextAlignment = TextAlignment.Center
            };
            lblTitle.SetValue(Label.TextColorProperty, resources["Green"]);
            lblTitle.SetValue(Label.FontFamilyProperty, resources["FontPalanquinBold"]);
            mainStack.Children.Add(lblTitle);

            mainStack.Children.Add(CaptionLabel("Te enviamos un código de verificación", new Thickness(0), "FontPalanquin"));
            mainStack.Children.Add(CaptionLabel("de 6 dígitos a tu número", new Thickness(0), "FontPalanquin"));
            mainStack.Children.Add(CaptionLabel("Escribelo a continuación.", new Thickness(0, 20, 0, 0), "FontPalanquin"));

            var digitsStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 15,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            entryDigit1 = new CustomEntryCode();
            entryDigit1.Focused += entryDigit1_Focused;
            entryDigit1.TextChanged += entryDigit1_TextChanged;

            entryDigit2 = new CustomEntryCode();
            entryDigit2.Focused += entryDigit2_Focused;
            entryDigit2.TextChanged += entryDigit2_TextChanged;

            entryDigit3 = new CustomEntryCode { HorizontalOptions = LayoutOptions.CenterAndExpand };
            entryDigit3.Focused += entryDigit3_Focused;
            entryDigit3.TextChanged += entryDigit3_TextChanged;

            entryDigit4 = new CustomEntryCode();
            entryDigit4.Focused += entryDigit4_Focused;
            entryDigit4.TextChanged += entryDigit4_TextChanged;

            entryDigit5 = new CustomEntryCode();
            entryDigit5.Focused += entryDigit5_Focused;
            entryDigit5.TextChanged += entryDigit5_TextChanged;

            entryDigit6 = new CustomEntryCode();
            entryDigit6.TextChanged += entryDigit6_TextChanged;

            digitsStack.Children.Add(DigitFrame(entryDigit1));
            digitsStack.Children.Add(DigitFrame(entryDigit2));
            digitsStack.Children.Add(DigitFrame(entryDigit3));
            digitsStack.Children.Add(DigitFrame(entryDigit4));
            digitsStack.Children.Add(DigitFrame(entryDigit5));
            digitsStack.Children.Add(DigitFrame(entryDigit6));
            mainStack.Children.Add(digitsStack);

            mainStack.Children.Add(CaptionLabel("¿No tienes un código?", new Thickness(0, 20, 0, 0), "FontPalanquinBold"));

            int buttonCornerRadius = Device.RuntimePlatform == Device.iOS ? 20
                : Device.RuntimePlatform == Device.Android ? 40 : 0;

            btnNewCode = new Button
            {
                Margin = new Thickness(0, 13, 0, 0),
                VerticalOptions = LayoutOptions.EndAndExpand,
                Text = "Reenviar código",
                TextColor = Color.White,
                WidthRequest = 180,
                HeightRequest = 44,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 13,
                IsVisible = true,
                TextTransform = TextTransform.None,
                FontAttributes = FontAttributes.Bold,
                CornerRadius = buttonCornerRadius
            };
            btnNewCode.SetValue(VisualElement.BackgroundColorProperty, resources["Green"]);
            btnNewCode.SetValue(Button.FontFamilyProperty, resources["FontPalanquinBold"]);
            btnNewCode.Clicked += NewCode_Tapped;
            mainStack.Children.Add(btnNewCode);

            mainStack.Children.Add(CaptionLabel("o", new Thickness(0), "FontPalanquinBold"));

            btnSendMail = new Button
            {
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.EndAndExpand,
                Text = "Enviar por correo",
                BorderWidth = 1,
                WidthRequest = 180,
                HeightRequest = 44,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 13,
                IsVisible = true,
                TextTransform = TextTransform.None,
                FontAttributes = FontAttributes.Bold,
                CornerRadius = buttonCornerRadius
            };
            btnSendMail.SetValue(VisualElement.BackgroundColorProperty, resources["BackgroundGray"]);
            btnSendMail.SetValue(Button.BorderColorProperty, resources["Green"]);
            btnSendMail.SetValue(Button.TextColorProperty, resources["Green"]);
            btnSendMail.SetValue(Button.FontFamilyProperty, resources["FontPalanquinBold"]);
            btnSendMail.Clicked += NewCodeMail_Tapped;
            mainStack.Children.Add(btnSendMail);

            stackMsjEmail = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, 0),
                IsVisible = false
            };
            stackMsjEmail.Children.Add(EmailNoticeLabel("Enviamos el código de verificación a ", new Thickness(0)));
            stackMsjEmail.Children.Add(EmailNoticeLabel("tu correo electrónico", new Thickness(0, -12, 0, 0)));
            stackMsjEmail.Children.Add(EmailNoticeLabel("Por favor revisa tu bandeja de entrada", new Thickness(0)));
            mainStack.Children.Add(stackMsjEmail);

            lblCancel = new Label
            {
                Padding = new Thickness(0, 8, 0, 10),
                Text = "Cancelar",
                TextColor = Color.FromHex("#0E1F33"),
                TextDecorations = TextDecorations.Underline,
                FontSize = 13,
                IsVisible = true,
                HorizontalTextAlignment = TextAlignment.Center
            };
            lblCancel.SetValue(Label.FontFamilyProperty, resources["FontPalanquin"]);
            var cancelTap = new TapGestureRecognizer();
            cancelTap.Tapped += Cancel_Tapped;
            lblCancel.GestureRecognizers.Add(cancelTap);
            mainStack.Children.Add(lblCancel);

            Content = mainStack;
        }
    }
}
