// Replaces XamEffects (NuGet, not served): the TouchEffect.Color and Commands.Tap attached properties. A view with
// Commands.Tap gets a tap gesture that runs the command; the touch ripple (TouchEffect.Color) is the renderer's part.
// Effects.Init is the Android head's start-up call; there is no native effect to set up here.
using System.Windows.Input;
using Xamarin.Forms;

namespace XamEffects
{
    public static class TouchEffect
    {
        public static readonly BindableProperty ColorProperty =
            BindableProperty.CreateAttached("Color", typeof(Color), typeof(TouchEffect), Color.Default);

        public static Color GetColor(BindableObject view) => (Color)view.GetValue(ColorProperty);

        public static void SetColor(BindableObject view, Color value) => view.SetValue(ColorProperty, value);
    }

    public static class Commands
    {
        public static readonly BindableProperty TapProperty =
            BindableProperty.CreateAttached("Tap", typeof(ICommand), typeof(Commands), null, propertyChanged: TapChanged);

        public static ICommand GetTap(BindableObject view) => (ICommand)view.GetValue(TapProperty);

        public static void SetTap(BindableObject view, ICommand value) => view.SetValue(TapProperty, value);

        // The tap gesture added for Commands.Tap, kept on the view.
        static readonly BindableProperty TapGestureProperty =
            BindableProperty.CreateAttached("TapGesture", typeof(TapGestureRecognizer), typeof(Commands), null);

        static void TapChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is View view))
                return;
            var tap = (TapGestureRecognizer)view.GetValue(TapGestureProperty);
            if (tap == null)
            {
                tap = new TapGestureRecognizer();
                view.SetValue(TapGestureProperty, tap);
                view.GestureRecognizers.Add(tap);
            }
            tap.Command = (ICommand)newValue;
        }
    }
}

namespace XamEffects.Droid
{
    public static class Effects
    {
        public static void Init()
        {
        }
    }
}
