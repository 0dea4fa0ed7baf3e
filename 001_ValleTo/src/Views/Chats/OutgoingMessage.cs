using Xamarin.Forms;

namespace ValleTo.Views.Chats
{
    /// <summary>
    /// Chat cell of a message the driver sent (ChatTemplateSelector): on the right, green.
    /// </summary>
    public class OutgoingMessage : ViewCell
    {
        public OutgoingMessage()
        {
            var frame = new Frame
            {
                BackgroundColor = (Color)Application.Current.Resources["Green"],
                CornerRadius = 10,
                HasShadow = false,
                Padding = new Thickness(10, 5),
                Margin = new Thickness(60, 5, 10, 5),
                HorizontalOptions = LayoutOptions.End
            };
            frame.Content = IncomingMessage.MessageLayout(Color.White);
            View = frame;
        }
    }
}
