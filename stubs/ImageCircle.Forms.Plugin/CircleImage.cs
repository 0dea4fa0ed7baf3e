// Replaces ImageCircle.Forms.Plugin (NuGet Xam.Plugins.Forms.ImageCircle, not served): CircleImage is a Forms Image
// with a border thickness; clipping it round is the renderer's part. ImageCircleRenderer.Init is the Android head's
// start-up call; there is no native renderer to set up here.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
        public static readonly BindableProperty BorderThicknessProperty =
            BindableProperty.Create(nameof(BorderThickness), typeof(float), typeof(CircleImage), 0f);

        public float BorderThickness
        {
            get => (float)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }
    }
}

namespace ImageCircle.Forms.Plugin.Droid
{
    public static class ImageCircleRenderer
    {
        public static void Init()
        {
        }
    }
}
