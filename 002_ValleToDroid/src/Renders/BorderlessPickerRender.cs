/*
 * Restyles every Xamarin.Forms TimePicker on Android: the native control loses its background, and
 * both the control and the renderer get 10-pixel margins and padding on all sides.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using System.Reflection.Emit;
using ValleTo.Behaviors;
using ValleTo.Controls;
using ValleTo.Droid.Renders;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(TimePicker), typeof(BorderlessPickerRender))]
namespace ValleTo.Droid.Renders
{
    public class BorderlessPickerRender : TimePickerRenderer
    {
        public static void Init()
        {

        }
        protected override void OnElementChanged(ElementChangedEventArgs<TimePicker> e)
        {
            base.OnElementChanged(e);
            // Runs only when no earlier element was attached, so a renderer reused for another
            // element does not apply the styling again.
            if (e.OldElement == null)
            {
                Control.Background = null;
                var layoutParams = new ViewGroup.MarginLayoutParams(Control.LayoutParameters);
                layoutParams.SetMargins(10, 10, 10, 10);
                this.LayoutParameters = layoutParams;
                Control.LayoutParameters = layoutParams;
                Control.SetPadding(10, 10, 10, 10);
                this.SetPadding(10, 10, 10, 10);
            }
        }
    }
}
