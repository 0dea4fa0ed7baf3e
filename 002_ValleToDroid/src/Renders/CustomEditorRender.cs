/*
 * Restyles every Xamarin.Forms Editor on Android: a transparent background replaces the native
 * one, suggestions are turned off and hint text is black.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using ValleTo.Droid.Renders;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Editor), typeof(CustomEditorRender))]

namespace ValleTo.Droid.Renders
{
    public class CustomEditorRender : EditorRenderer
    {
        public CustomEditorRender(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (Control != null)
            {
                var gradientBackground = new GradientDrawable();
                gradientBackground.SetColor(Android.Graphics.Color.Transparent);
                Control.SetBackgroundDrawable(gradientBackground);
                // Sets the raw content type to just the no-suggestions flag without modifying any
                // other state of the view, which SetInputType would also change.
                Control.SetRawInputType(InputTypes.TextFlagNoSuggestions);
                Control.SetHintTextColor(Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.Black));
            }
        }
    }
}
