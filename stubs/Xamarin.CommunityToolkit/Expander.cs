// Replaces Xamarin.CommunityToolkit (NuGet, not served): Expander, a header that shows or hides its content
// (IsExpanded; a tap on the header toggles it).
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://xamarin.com/schemas/2020/toolkit", "Xamarin.CommunityToolkit.UI.Views")]

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(Content))]
    public class Expander : ContentView
    {
        public static readonly BindableProperty HeaderProperty =
            BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander), propertyChanged: (b, o, n) => ((Expander)b).Arrange());

        public static new readonly BindableProperty ContentProperty =
            BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander), propertyChanged: (b, o, n) => ((Expander)b).Arrange());

        public static readonly BindableProperty IsExpandedProperty =
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((Expander)b).Arrange());

        readonly StackLayout layout = new StackLayout { Spacing = 0 };
        readonly TapGestureRecognizer headerTap = new TapGestureRecognizer();

        public Expander()
        {
            headerTap.Tapped += (s, e) => IsExpanded = !IsExpanded;
            base.Content = layout;
        }

        public View Header
        {
            get => (View)GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public new View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        /// <summary>
        /// Content is only shown or hidden through IsVisible, at once; the toolkit's Expander
        /// animates the change.
        /// </summary>
        void Arrange()
        {
            layout.Children.Clear();
            if (Header != null)
            {
                if (!Header.GestureRecognizers.Contains(headerTap))
                    Header.GestureRecognizers.Add(headerTap);
                layout.Children.Add(Header);
            }
            if (Content != null)
            {
                Content.IsVisible = IsExpanded;
                layout.Children.Add(Content);
            }
        }
    }
}
