/*
 * Builds in code the chat cell for incoming messages: a white, left-aligned frame with a wider
 * right margin, whose content comes from MessageLayout. OutgoingMessage reuses MessageLayout with
 * its own text colour, so both cells bind the same Photo, IsPhoto, Text, IsText and Hour
 * properties.
 */
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace ValleTo.Views.Chats
{
    /// <summary>
    /// Chat cell of a message from another member (ChatTemplateSelector): on the left, white.
    /// Binds to Models.Chat.Message.
    /// </summary>
    public class IncomingMessage : ViewCell
    {
        public IncomingMessage()
        {
            var frame = new Frame
            {
                BackgroundColor = Color.White,
                CornerRadius = 10,
                HasShadow = false,
                Padding = new Thickness(10, 5),
                Margin = new Thickness(10, 5, 60, 5),
                HorizontalOptions = LayoutOptions.Start
            };
            // "NavyBlue" must be defined in the application resources; a missing key throws when
            // the cell is created.
            frame.Content = MessageLayout((Color)Application.Current.Resources["NavyBlue"]);
            View = frame;
        }

        /// <summary>
        /// Photo, text and hour of a message; shared with OutgoingMessage.
        /// </summary>
        internal static StackLayout MessageLayout(Color textColor)
        {
            var stack = new StackLayout { Spacing = 2 };

            var image = new Image { HeightRequest = 150, WidthRequest = 150, Aspect = Aspect.AspectFill };
            image.SetBinding(Image.SourceProperty, "Photo");
            // The image and text visibility follow IsPhoto and IsText, so one stack serves both
            // photo and text messages.
            image.SetBinding(VisualElement.IsVisibleProperty, "IsPhoto");
            // A tap shows the photo full size.
            var tapImage = new TapGestureRecognizer();
            tapImage.Tapped += async (s, e) =>
            {
                // The handler reads the image's binding context at tap time. It therefore opens
                // whichever message the cell is bound to then, and does nothing for text messages.
                if (image.BindingContext is Models.Chat.Message message && message.IsPhoto)
                    await PopupNavigation.Instance.PushAsync(new PopUps.ViewImgChat(message.Photo));
            };
            image.GestureRecognizers.Add(tapImage);
            stack.Children.Add(image);

            var text = new Label { TextColor = textColor };
            text.SetBinding(Label.TextProperty, "Text");
            text.SetBinding(VisualElement.IsVisibleProperty, "IsText");
            stack.Children.Add(text);

            // The hour is small, grey and right-aligned under the content.
            var hour = new Label { TextColor = Color.Gray, FontSize = 10, HorizontalTextAlignment = TextAlignment.End };
            hour.SetBinding(Label.TextProperty, "Hour");
            stack.Children.Add(hour);

            return stack;
        }
    }
}
