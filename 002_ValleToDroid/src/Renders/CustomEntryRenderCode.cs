/*
 * Renders CustomEntryCode as a borderless numeric field with gray hint text, and reports backspace
 * presses made while the field is empty.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using ValleTo.Droid.Renders;
using ValleTo.Renders;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(CustomEntryCode), typeof(CustomEntryRenderCode))]
namespace ValleTo.Droid.Renders
{
    public class CustomEntryRenderCode : EntryRenderer
    {
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                GradientDrawable gradientBackground = new GradientDrawable();
                gradientBackground.SetColor(Android.Graphics.Color.Transparent);
                Control.SetBackgroundDrawable(gradientBackground);
                // ClassNumber brings up a numeric keyboard for this field.
                Control.SetRawInputType(InputTypes.ClassNumber);
                Control.SetHintTextColor(Android.Content.Res.ColorStateList.ValueOf(Color.Gray));

            }
        }

        /// <summary>
        /// On a Delete key-down with blank text, the element's OnBackSpacePressed is called,
        /// because the text cannot change and so no text change is reported; the key is then passed
        /// on to the base handler in every case.
        /// </summary>
        public override bool DispatchKeyEvent(KeyEvent e)
        {
            if (e.Action == KeyEventActions.Down && e.KeyCode == Keycode.Del)
            {
                if (string.IsNullOrWhiteSpace(Control.Text))
                {
                    var betterEntry = (CustomEntryCode)Element;
                    betterEntry.OnBackSpacePressed();
                }
            }

            return base.DispatchKeyEvent(e);
        }

    }
}
