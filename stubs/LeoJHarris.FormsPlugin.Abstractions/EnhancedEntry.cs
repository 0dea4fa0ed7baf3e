// Replaces LeoJHarris.FormsPlugin (NuGet, not served): EnhancedEntry is a Forms Entry with border settings (drawn by
// the renderer), a return key type, and a NextEntry that gets the focus when this entry is completed.
using Xamarin.Forms;

namespace LeoJHarris.FormsPlugin.Abstractions
{
    public enum ReturnKeyTypes
    {
        Default,
        Go,
        Next,
        Search,
        Send,
        Done
    }

    public class EnhancedEntry : Entry
    {
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(EnhancedEntry), Color.Default);

        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(EnhancedEntry), 0d);

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(int), typeof(EnhancedEntry), 0);

        public static readonly BindableProperty RightPaddingProperty =
            BindableProperty.Create(nameof(RightPadding), typeof(int), typeof(EnhancedEntry), 0);

        public static readonly BindableProperty NextEntryProperty =
            BindableProperty.Create(nameof(NextEntry), typeof(EnhancedEntry), typeof(EnhancedEntry));

        public static readonly BindableProperty ReturnKeyTypeProperty =
            BindableProperty.Create(nameof(ReturnKeyType), typeof(ReturnKeyTypes), typeof(EnhancedEntry), ReturnKeyTypes.Default,
                propertyChanged: (b, o, n) => ((EnhancedEntry)b).ReturnType = ToReturnType((ReturnKeyTypes)n));

        public EnhancedEntry()
        {
            Completed += (sender, e) => NextEntry?.Focus();
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public double BorderWidth
        {
            get => (double)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        public int CornerRadius
        {
            get => (int)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        public int RightPadding
        {
            get => (int)GetValue(RightPaddingProperty);
            set => SetValue(RightPaddingProperty, value);
        }

        /// <summary>The XAML's spelling of Placeholder.</summary>
        public string PlaceHolder
        {
            get => Placeholder;
            set => Placeholder = value;
        }

        public EnhancedEntry NextEntry
        {
            get => (EnhancedEntry)GetValue(NextEntryProperty);
            set => SetValue(NextEntryProperty, value);
        }

        public ReturnKeyTypes ReturnKeyType
        {
            get => (ReturnKeyTypes)GetValue(ReturnKeyTypeProperty);
            set => SetValue(ReturnKeyTypeProperty, value);
        }

        static ReturnType ToReturnType(ReturnKeyTypes type)
        {
            switch (type)
            {
                case ReturnKeyTypes.Go: return ReturnType.Go;
                case ReturnKeyTypes.Next: return ReturnType.Next;
                case ReturnKeyTypes.Search: return ReturnType.Search;
                case ReturnKeyTypes.Send: return ReturnType.Send;
                case ReturnKeyTypes.Done: return ReturnType.Done;
                default: return ReturnType.Default;
            }
        }
    }
}
