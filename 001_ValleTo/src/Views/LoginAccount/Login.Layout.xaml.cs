/*
 * Builds the login page's whole layout in code as a single vertical stack: a title, an image, an
 * e-mail field with a hidden suggestion box below it, a password field with an eye icon, a
 * forgotten-password link, the login button and a create-account link. The Resource and
 * PlatformValue helpers give every control its fonts, colours and per-platform sizes.
 * InitializeComponent stores the controls that later logic needs in the fields and wires taps,
 * clicks, text changes and focus changes to the page's handlers. The finished tree is held in a
 * Frame and handed to the page.
 */
using LeoJHarris.FormsPlugin.Abstractions;
using Xamarin.Forms;

namespace ValleTo.Views.LoginAccount
{
	public partial class Login : ContentPage
	{
		/// <summary>
		/// Declared with new, so it hides ContentPage.Content; writing to this field alone does not
		/// change what the page shows.
		/// </summary>
		private new Frame Content;
		private Frame frameUser;
		private EnhancedEntry entryUser;
		private Label iconEmail;
		private Frame frameAutoComplete;
		private Label correoAuto;
		private EnhancedEntry entryPass;
		private Button btn_login;
		private Label lblCreateAccount;
		private Label lblVersion;

		// The parameterless constructor is the fuller one in Login.xaml.cs; this piece's own copy
		// (only InitializeComponent) is left out.

		private static T Resource<T> (string key)
		{
			// Looks the key up in the application-wide resource dictionary and casts the value. A
			// stored value of another type makes the cast throw.
			return (T)Application.Current.Resources[key];
		}

		/// <summary>
		/// Picks one of two values by Device.RuntimePlatform; on any other platform it returns
		/// default(T). For example, PlatformValue(20, 40) gives 20 on iOS, 40 on Android and 0
		/// elsewhere.
		/// </summary>
		private static T PlatformValue<T> (T iOS, T android)
		{
			switch (Device.RuntimePlatform)
			{
				case Device.iOS:
					return iOS;
				case Device.Android:
					return android;
				default:
					return default (T);
			}
		}

		/// <summary>
		/// Runs in place of generated XAML code, so every field assigned here stays null until it
		/// has run. The order of the main.Children.Add calls is the top-to-bottom order on screen.
		/// </summary>
		private void InitializeComponent ()
		{
			// Only takes effect when the page is pushed inside a NavigationPage, where it hides
			// the bar.
			NavigationPage.SetHasNavigationBar (this, false);

			var main = new StackLayout
			{
				IsClippedToBounds = true,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			main.Children.Add (new Label
			{
				Text = "Inicia sesión",
				TextColor = Color.Black,
				FontSize = 35,
				FontFamily = Resource<string> ("FontPalanquin"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			});

			main.Children.Add (new Image
			{
				Source = "Rep.png",
				HeightRequest = 144,
				WidthRequest = 163,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			});

			main.Children.Add (new Label
			{
				Text = "Correo*",
				FontFamily = Resource<string> ("FontPalanquin"),
				TextColor = Color.Black,
				Margin = new Thickness (40, 22, 40, 0)
			});

			// E-mail field
			entryUser = new EnhancedEntry ();
			entryUser.SetValue (EnhancedEntry.BackgroundColorProperty, Color.Transparent);
			entryUser.RightPadding = 20;
			entryUser.HorizontalOptions = LayoutOptions.FillAndExpand;
			entryUser.Placeholder = "Escribe tu correo";
			entryUser.BorderWidth = 3;
			entryUser.CornerRadius = 25;
			entryUser.Keyboard = Keyboard.Email;
			entryUser.FontFamily = Resource<string> ("FontPalanquin");
			entryUser.FontSize = 12;
			entryUser.TextColor = Color.Black;
			// Text changes and focus changes on the e-mail field go to the page's handlers;
			// without these hookups, typing would not reach that logic.
			entryUser.TextChanged += entryUser_TextChanged;
			entryUser.PlaceholderColor = Resource<Color> ("Gray");
			entryUser.Focused += entryUser_Focused;
			entryUser.Unfocused += entryUser_Unfocused;

			// No text is set here; the label sits to the right of the entry in userRow, and its
			// right margin of 10 keeps it off the frame edge.
			iconEmail = new Label
			{
				FontFamily = "FontsMain",
				Margin = new Thickness (0, 0, 10, 0),
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 15,
				TextColor = Resource<Color> ("Green")
			};

			var userRow = new StackLayout { Orientation = StackOrientation.Horizontal };
			userRow.Children.Add (entryUser);
			userRow.Children.Add (iconEmail);

			var userContainer = new StackLayout ();
			userContainer.Children.Add (userRow);

			frameUser = new Frame
			{
				Margin = new Thickness (40, 0, 40, 0),
				BorderColor = Resource<Color> ("Gray"),
				CornerRadius = 12,
				BackgroundColor = Color.Transparent,
				HasShadow = false,
				HeightRequest = PlatformValue<double> (40, 40),
				Padding = PlatformValue (new Thickness (0, 15, 0, 0), default (Thickness)),
				Content = userContainer
			};
			main.Children.Add (frameUser);

			// E-mail suggestion
			correoAuto = new Label { TextColor = Color.White };

			// The negative spacing pulls the two labels 5 units into each other, so the suggested
			// address and the masked line sit close together.
			var suggestion = new StackLayout
			{
				Padding = new Thickness (5, 2, 5, 2),
				Spacing = -5
			};
			suggestion.Children.Add (correoAuto);
			suggestion.Children.Add (new Label
			{
				Text = "*******",
				TextColor = Color.White
			});

			// Starts hidden; its -6 top margin pulls it up under the e-mail frame so that it reads
			// as a dropdown. It is 250 wide on iOS and 290 on Android.
			frameAutoComplete = new Frame
			{
				HasShadow = false,
				BackgroundColor = Resource<Color> ("Green"),
				Padding = new Thickness (0),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				IsVisible = false,
				Margin = PlatformValue (new Thickness (0, -6, 0, 0), new Thickness (0, -6, 0, 0)),
				WidthRequest = PlatformValue<double> (250, 290),
				Content = suggestion
			};
			// The tap is attached to the whole frame, so a tap anywhere on the suggestion runs
			// FillData_Tapped.
			var fillDataTap = new TapGestureRecognizer ();
			fillDataTap.Tapped += FillData_Tapped;
			frameAutoComplete.GestureRecognizers.Add (fillDataTap);
			main.Children.Add (frameAutoComplete);

			main.Children.Add (new Label
			{
				Text = "Contraseña*",
				FontFamily = Resource<string> ("FontPalanquin"),
				TextColor = Color.Black,
				Margin = new Thickness (40, 10, 40, 0)
			});

			// Password field
			entryPass = new EnhancedEntry ();
			entryPass.SetValue (EnhancedEntry.BackgroundColorProperty, Color.Transparent);
			entryPass.RightPadding = 20;
			entryPass.VerticalOptions = LayoutOptions.CenterAndExpand;
			entryPass.VerticalTextAlignment = TextAlignment.Center;
			entryPass.HorizontalOptions = LayoutOptions.FillAndExpand;
			entryPass.Placeholder = "*********";
			entryPass.Focused += entryPass_Focused;
			entryPass.Unfocused += entryPass_Unfocused;
			entryPass.BorderWidth = 3;
			entryPass.CornerRadius = 25;
			// Masks the typed characters.
			entryPass.IsPassword = true;
			entryPass.FontFamily = Resource<string> ("FontPalanquin");
			entryPass.FontSize = 12;
			entryPass.TextColor = Color.Black;
			entryPass.PlaceholderColor = Resource<Color> ("Gray");
			// Entry.Text binds two-way by default, so the typed password is written to the
			// EntryPass property of whatever BindingContext the page has; with no context set, the
			// binding does nothing.
			entryPass.SetBinding (Entry.TextProperty, "EntryPass");
			// iOS lifts the field 5 units, while Android lowers it 2, so it lines up inside the
			// frame on each platform.
			entryPass.Margin = PlatformValue (new Thickness (0, -5, 0, 0), new Thickness (0, 2, 0, 0));

			// Shows a glyph from the Fontello font named by the Eye resource; tapping it calls
			// Password_Tapped.
			var eye = new Label
			{
				FontFamily = Resource<string> ("Fontello"),
				Text = Resource<string> ("Eye"),
				FontSize = 20,
				Margin = PlatformValue (new Thickness (0, -3, 10, 0), new Thickness (0, 0, 10, 0)),
				VerticalOptions = PlatformValue (default (LayoutOptions), LayoutOptions.CenterAndExpand)
			};
			var passwordTap = new TapGestureRecognizer ();
			passwordTap.Tapped += Password_Tapped;
			eye.GestureRecognizers.Add (passwordTap);

			var passRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			passRow.Children.Add (entryPass);
			passRow.Children.Add (eye);

			// This frame is 50 high on iOS and 40 on Android; unlike frameUser, it is not kept in
			// a field.
			main.Children.Add (new Frame
			{
				Margin = new Thickness (40, 0, 40, 0),
				BorderColor = Resource<Color> ("Gray"),
				CornerRadius = 12,
				BackgroundColor = Color.Transparent,
				HasShadow = false,
				HeightRequest = PlatformValue<double> (50, 40),
				Padding = PlatformValue (new Thickness (0, 7, 0, 0), default (Thickness)),
				Content = passRow
			});

			// Forgotten password
			var forgotRow = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Padding = new Thickness (40, 0, 40, 0)
			};
			// The invisible CheckBox takes no room; EndAndExpand on the label below pushes the
			// link to the row's right edge.
			forgotRow.Children.Add (new CheckBox { IsVisible = false });

			var forgot = new Label
			{
				Text = "Olvide mi contraseña",
				FontSize = 12,
				TextDecorations = TextDecorations.Underline,
				TextColor = Resource<Color> ("Green"),
				FontFamily = Resource<string> ("FontPalanquinBold"),
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			var reestablishTap = new TapGestureRecognizer ();
			reestablishTap.Tapped += ReestablishPass_Tapped;
			forgot.GestureRecognizers.Add (reestablishTap);
			forgotRow.Children.Add (forgot);
			main.Children.Add (forgotRow);

			btn_login = new Button
			{
				Margin = new Thickness (0, 40, 0, 0),
				Text = "Iniciar sesión",
				BackgroundColor = Resource<Color> ("Green"),
				TextColor = Color.White,
				WidthRequest = 180,
				HeightRequest = 44,
				HorizontalOptions = LayoutOptions.Center,
				FontSize = 13,
				FontAttributes = FontAttributes.Bold,
				TextTransform = TextTransform.None,
				FontFamily = Resource<string> ("FontPalanquinBold"),
				CornerRadius = PlatformValue (20, 40)
			};
			btn_login.Clicked += btn_login_Clicked;
			main.Children.Add (btn_login);

			main.Children.Add (new Label
			{
				Text = "¿No tienes una cuenta?",
				FontSize = 13,
				TextColor = Resource<Color> ("Gray"),
				FontFamily = Resource<string> ("FontPalanquin"),
				Margin = new Thickness (10, 0, 0, 5),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.EndAndExpand
			});

			// Create account
			var createAccount = new StackLayout
			{
				Margin = new Thickness (10, -20, 0, -10),
				HeightRequest = 30,
				WidthRequest = 130,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			// The tap is on the 130 by 30 StackLayout rather than on the label, so the whole area
			// responds, not just the text.
			var createAccountTap = new TapGestureRecognizer ();
			createAccountTap.Tapped += CreateAccount_Tapped;
			createAccount.GestureRecognizers.Add (createAccountTap);

			lblCreateAccount = new Label
			{
				Text = "Crea tu cuenta aquí",
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = 13,
				TextColor = Resource<Color> ("Green"),
				FontFamily = Resource<string> ("FontPalanquinBold"),
				TextDecorations = TextDecorations.Underline
			};
			createAccount.Children.Add (lblCreateAccount);
			main.Children.Add (createAccount);

			lblVersion = new Label
			{
				Text = "sdsdsdsd",
				FontSize = 13,
				TextColor = Resource<Color> ("Gray"),
				FontFamily = Resource<string> ("FontPalanquin"),
				Margin = new Thickness (7, 0, 0, 5),
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.EndAndExpand
			};
			main.Children.Add (lblVersion);

			Content = new Frame
			{
				BackgroundColor = Color.Transparent,
				HasShadow = false,
				Content = main
			};
			// Without this assignment, the page would keep an empty Content and show nothing.
			base.Content = Content;
		}
	}
}
