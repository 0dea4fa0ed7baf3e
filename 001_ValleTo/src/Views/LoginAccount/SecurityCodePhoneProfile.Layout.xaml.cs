/*
 * Builds the code-entry page in code: headings, six one-digit numeric boxes each wired to its own
 * focus and text-changed handler, resend and email buttons, a hidden email notice, a cancel link,
 * and a right-swipe handler.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.CommunityToolkit.Extensions;
using Rg.Plugins.Popup.Services;

using Xamarin.Essentials;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Rg.Plugins.Popup.Extensions;
using Newtonsoft.Json;
using System.Net.Http;
using ValleTo.Renders;
using ValleTo.Models;
using Xamarin.CommunityToolkit.UI.Views.Options;

namespace ValleTo.Views.LoginAccount
{
    public partial class SecurityCodePhoneProfile : ContentPage
    {
        private CustomEntryCode entryDigit1, entryDigit2, entryDigit3, entryDigit4, entryDigit5, entryDigit6;
        private Button btnNewCode, btnSendMail;
        /// <summary>
        /// Starts hidden; it appears only if other code sets IsVisible.
        /// </summary>
        private StackLayout stackMsjEmail;
        private Label lblCancel;

        private void InitializeComponent()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            var stackDie = new StackLayout();
            stackDie.HorizontalOptions = LayoutOptions.CenterAndExpand;
            stackDie.VerticalOptions = LayoutOptions.StartAndExpand;
            stackDie.Padding = new Thickness(20);

            var swipeGesture = new SwipeGestureRecognizer();
            swipeGesture.Direction = SwipeDirection.Right;
            swipeGesture.Swiped += SwipeGestureRecognizer_Swiped;
            stackDie.GestureRecognizers.Add(swipeGesture);

            var LabTitleCode = new Label();
            LabTitleCode.Text = "Código enviado";
            LabTitleCode.Margin = new Thickness(0, 30, 0, 0);
            LabTitleCode.TextColor = (Color)Application.Current.Resources["Green"];
            LabTitleCode.FontSize = Device.GetNamedSize(NamedSize.Title, typeof(Label));
            LabTitleCode.HorizontalTextAlignment = TextAlignment.Center;
            LabTitleCode.FontFamily = (string)Application.Current.Resources["FontPalanquinBold"];
            stackDie.Children.Add(LabTitleCode);

            //Titulos
            var TitleCode = new Label();
            TitleCode.Text = "Te enviamos un código de verificación";
            TitleCode.TextColor = (Color)Application.Current.Resources["NavyBlue"];
            TitleCode.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
            TitleCode.HorizontalTextAlignment = TextAlignment.Center;
            TitleCode.FontFamily = (string)Application.Current.Resources["FontPalanquin"];
            stackDie.Children.Add(TitleCode);

            var TitleCode2 = new Label();
            TitleCode2.Text = "de 6 dígitos a tu número";
            TitleCode2.TextColor = (Color)Application.Current.Resources["NavyBlue"];
            TitleCode2.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
            TitleCode2.HorizontalTextAlignment = TextAlignment.Center;
            TitleCode2.FontFamily = (string)Application.Current.Resources["FontPalanquin"];
            stackDie.Children.Add(TitleCode2);

            var LabSubtitle = new Label();
            LabSubtitle.Text = "Escribelo a continuación.";
            LabSubtitle.TextColor = (Color)Application.Current.Resources["NavyBlue"];
            LabSubtitle.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
            LabSubtitle.HorizontalTextAlignment = TextAlignment.Center;
            LabSubtitle.FontFamily = (string)Application.Current.Resources["FontPalanquin"];
            LabSubtitle.Margin = new Thickness(0, 20, 0, 0);
            stackDie.Children.Add(LabSubtitle);
            //Termino Titulos

            //boton pin
            var entryPin = new StackLayout();
            entryPin.Orientation = StackOrientation.Horizontal;
            entryPin.Spacing = 15;
            entryPin.HorizontalOptions = LayoutOptions.CenterAndExpand;

            var frameEntry1 = new Frame();
            frameEntry1.WidthRequest = 40;
            frameEntry1.HasShadow = false;
            frameEntry1.HeightRequest = 40;
            frameEntry1.CornerRadius = 5;
            frameEntry1.BorderColor = (Color)Application.Current.Resources["Gray"];
            frameEntry1.Padding = new Thickness(0);

            entryDigit1 = new CustomEntryCode();
            entryDigit1.WidthRequest = 40;
            entryDigit1.Focused += entryDigit1_Focused;
            entryDigit1.HeightRequest = 40;
            entryDigit1.Keyboard = Keyboard.Numeric;
            entryDigit1.TextChanged += entryDigit1_TextChanged;
            entryDigit1.FontSize = 16;
            entryDigit1.HorizontalTextAlignment = TextAlignment.Center;
            entryDigit1.VerticalTextAlignment = TextAlignment.Center;
            frameEntry1.Content = entryDigit1;
            entryPin.Children.Add(frameEntry1);

            var frameEntry2 = new Frame();
            frameEntry2.WidthRequest = 40;
            frameEntry2.HasShadow = false;
            frameEntry2.HeightRequest = 40;
            frameEntry2.CornerRadius = 5;
            frameEntry2.BorderColor = (Color)Application.Current.Resources["Gray"];
            frameEntry2.Padding = new Thickness(0);

            entryDigit2 = new CustomEntryCode();
            entryDigit2.WidthRequest = 40;
            entryDigit2.HeightRequest = 40;
            entryDigit2.Focused += entryDigit2_Focused;
            entryDigit2.Keyboard = Keyboard.Numeric;
            entryDigit2.TextChanged += entryDigit2_TextChanged;
            entryDigit2.FontSize = 16;
            entryDigit2.HorizontalTextAlignment = TextAlignment.Center;
            entryDigit2.VerticalTextAlignment = TextAlignment.Center;
            frameEntry2.Content = entryDigit2;
            entryPin.Children.Add(frameEntry2);

            var frameEntry3 = new Frame();
            frameEntry3.WidthRequest = 40;
            frameEntry3.HasShadow = false;
            frameEntry3.HeightRequest = 40;
            frameEntry3.CornerRadius = 5;
            frameEntry3.BorderColor = (Color)Application.Current.Resources["Gray"];
            frameEntry3.Padding = new Thickness(0);

            entryDigit3 = new CustomEntryCode();
            entryDigit3.WidthRequest = 40;
            entryDigit3.Focused += entryDigit3_Focused;
            entryDigit3.HorizontalOptions = LayoutOptions.CenterAndExpand;
            entryDigit3.HeightRequest = 40;
            entryDigit3.Keyboard = Keyboard.Numeric;
            entryDigit3.TextChanged += entryDigit3_TextChanged;
            entryDigit3.FontSize = 16;
            entryDigit3.HorizontalTextAlignment = TextAlignment.Center;
            entryDigit3.VerticalTextAlignment = TextAlignment.Center;
            frameEntry3.Content = entryDigit3;
            entryPin.Children.Add(frameEntry3);

            var frameEntry4 = new Frame();
            frameEntry4.WidthRequest = 40;
            frameEntry4.HasShadow = false;
            frameEntry4.HeightRequest = 40;
            frameEntry4.CornerRadius = 5;
            frameEntry4.BorderColor = (Color)Application.Current.Resources["Gray"];
            frameEntry4.Padding = new Thickness(0);

            entryDigit4 = new CustomEntryCode();
            entryDigit4.WidthRequest = 40;
            entryDigit4.HeightRequest = 40;
            entryDigit4.Focused += entryDigit4_Focused;
            entryDigit4.Keyboard = Keyboard.Numeric;
            entryDigit4.TextChanged += entryDigit4_TextChanged;
            entryDigit4.FontSize = 16;
            entryDigit4.HorizontalTextAlignment = TextAlignment.Center;
            entryDigit4.VerticalTextAlignment = TextAlignment.Center;
            frameEntry4.Content = entryDigit4;
            entryPin.Children.Add(frameEntry4);

            var frameEntry5 = new Frame();
            frameEntry5.WidthRequest = 40;
            frameEntry5.HasShadow = false;
            frameEntry5.HeightRequest = 40;
            frameEntry5.CornerRadius = 5;
            frameEntry5.BorderColor = (Color)Application.Current.Resources["Gray"];
            frameEntry5.Padding = new Thickness(0);

            entryDigit5 = new CustomEntryCode();
            entryDigit5.WidthRequest = 40;
            entryDigit5.HeightRequest = 40;
            entryDigit5.Focused += entryDigit5_Focused;
            entryDigit5.Keyboard = Keyboard.Numeric;
            entryDigit5.TextChanged += entryDigit5_TextChanged;
            entryDigit5.FontSize = 16;
            entryDigit5.HorizontalTextAlignment = TextAlignment.Center;
            entryDigit5.VerticalTextAlignment = TextAlignment.Center;
            frameEntry5.Content = entryDigit5;
            entryPin.Children.Add(frameEntry5);

            var frameEntry6 = new Frame();
            frameEntry6.WidthRequest = 40;
            frameEntry6.HasShadow = false;
            frameEntry6.HeightRequest = 40;
            frameEntry6.CornerRadius = 5;
            frameEntry6.BorderColor = (Color)Application.Current.Resources["Gray"];
            frameEntry6.Padding = new Thickness(0);

            entryDigit6 = new CustomEntryCode();
            entryDigit6.WidthRequest = 40;
            entryDigit6.HeightRequest = 40;
            entryDigit6.Focused += entryDigit6_Focused;
            entryDigit6.Keyboard = Keyboard.Numeric;
            entryDigit6.TextChanged += entryDigit6_TextChanged;
            entryDigit6.FontSize = 16;
            entryDigit6.HorizontalTextAlignment = TextAlignment.Center;
            entryDigit6.VerticalTextAlignment = TextAlignment.Center;
            frameEntry6.Content = entryDigit6;
            entryPin.Children.Add(frameEntry6);

            stackDie.Children.Add(entryPin);
            //termino boton pin

            var lblData = new Label();
            lblData.Text = "¿No tienes un código?";
            lblData.TextColor = (Color)Application.Current.Resources["NavyBlue"];
            lblData.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
            lblData.HorizontalTextAlignment = TextAlignment.Center;
            lblData.FontFamily = (string)Application.Current.Resources["FontPalanquinBold"];
            
            stackDie.Children.Add(lblData);

            btnNewCode = new Button();
            btnNewCode.VerticalOptions = LayoutOptions.EndAndExpand;
            btnNewCode.Margin = new Thickness(0, 13, 0, 0);
            btnNewCode.FontFamily = (string)Application.Current.Resources["FontPalanquinBold"];
            btnNewCode.BackgroundColor = (Color)Application.Current.Resources["Green"];
            btnNewCode.HorizontalOptions = LayoutOptions.Center;
            btnNewCode.TextColor = Color.White;
            btnNewCode.WidthRequest = 180;
            btnNewCode.FontSize = 13;
            btnNewCode.IsVisible = true;
            btnNewCode.TextTransform = TextTransform.None;
            btnNewCode.FontAttributes = FontAttributes.Bold;
            btnNewCode.HeightRequest = 44;
            btnNewCode.Text = "Reenviar código";
            btnNewCode.CornerRadius = new OnPlatform<int>
            {
                iOS = 20,
                Android = 40
            };
            btnNewCode.Clicked += NewCode_Tapped;
            stackDie.Children.Add(btnNewCode);

            var LabNull = new Label();
            LabNull.Text = "o";
            LabNull.Margin = new Thickness(0, 0, 0, 0);
            LabNull.TextColor = (Color)Application.Current.Resources["NavyBlue"];
            LabNull.FontSize = Device.GetNamedSize(NamedSize.Caption, typeof(Label));
            LabNull.HorizontalTextAlignment = TextAlignment.Center;
            LabNull.FontFamily = (string)Application.Current.Resources["FontPalanquinBold"];
            stackDie.Children.Add(LabNull);

            btnSendMail = new Button();
            btnSendMail.Margin = new Thickness(0, 0, 0, 0);
            btnSendMail.VerticalOptions = LayoutOptions.EndAndExpand;
            btnSendMail.Text = "Enviar por correo";
            btnSendMail.BackgroundColor = (Color)Application.Current.Resources["BackgroundGray"];
            btnSendMail.BorderColor = (Color)Application.Current.Resources["Green"];
            btnSendMail.TextColor = (Color)Application.Current.Resources["Green"];
            btnSendMail.BorderWidth = 1;
            btnSendMail.WidthRequest = 180;
            btnSendMail.HeightRequest = 44;
            btnSendMail.HorizontalOptions = LayoutOptions.Center;            
            btnSendMail.FontSize = 13;
            btnSendMail.IsVisible = true;
            btnSendMail.TextTransform = TextTransform.None;
            btnSendMail.FontAttributes = FontAttributes.Bold;
            btnSendMail.FontFamily = (string)Application.Current.Resources["FontPalanquinBold"];
            btnSendMail.Clicked += NewCodeMail_Tapped;
            btnSendMail.CornerRadius = new OnPlatform<int>
            {
                iOS = 20,
                Android = 40
            };
            stackDie.Children.Add(btnSendMail);

            stackMsjEmail = new StackLayout();
            stackMsjEmail.Margin = new Thickness(0, 10, 0, 0);
            stackMsjEmail.IsVisible = false;

            var LabCaptionMail = new Label();
            LabCaptionMail.Text = "Enviamos el código de verificación a ";
            LabCaptionMail.TextColor = (Color)Application.Current.Resources["NavyBlue"];
            LabCaptionMail.HorizontalOptions = LayoutOptions.CenterAndExpand;
            LabCaptionMail.FontFamily = (string)Application.Current.Resources["FontPalanquin"];
            stackMsjEmail.Children.Add(LabCaptionMail);

            var LabCaption2Mail = new Label();
            LabCaption2Mail.Text = "tu correo electrónico";
            LabCaption2Mail.TextColor = (Color)Application.Current.Resources["NavyBlue"];
            LabCaption2Mail.Margin = new Thickness(0, -12, 0, 0);
            LabCaption2Mail.HorizontalOptions = LayoutOptions.CenterAndExpand;
            LabCaption2Mail.FontFamily = (string)Application.Current.Resources["FontPalanquin"];
            stackMsjEmail.Children.Add(LabCaption2Mail);

            var LabCaption3Mail = new Label();
            LabCaption3Mail.Text = "Por favor revisa tu bandeja de entrada";
            LabCaption3Mail.TextColor = (Color)Application.Current.Resources["NavyBlue"];
            LabCaption3Mail.HorizontalOptions = LayoutOptions.CenterAndExpand;
            LabCaption3Mail.FontFamily = (string)Application.Current.Resources["FontPalanquin"];
            stackMsjEmail.Children.Add(LabCaption3Mail);
            stackDie.Children.Add(stackMsjEmail);

            //Label cancelar
            lblCancel = new Label();
            lblCancel.Text = "Cancelar";
            lblCancel.Padding = new Thickness(0, 8, 0, 10);
            lblCancel.TextColor = new Color(0.05490196123719215, 0.12156862765550613, 0.20000000298023224, 1);
            lblCancel.FontFamily = (string)Application.Current.Resources["FontPalanquin"];
            lblCancel.FontSize = 13;
            lblCancel.TextDecorations = TextDecorations.Underline;
            lblCancel.IsVisible = true;
            lblCancel.HorizontalTextAlignment = TextAlignment.Center;
            var clickView = new TapGestureRecognizer();
            clickView.Tapped += Cancel_Tapped;
            lblCancel.GestureRecognizers.Add(clickView);
            stackDie.Children.Add(lblCancel);
            //termino label cancelar

            Content = stackDie;

        }
    }
}
