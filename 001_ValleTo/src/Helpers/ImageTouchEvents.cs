/*
 * Bitmap stretch and alignment options; AspectFit and AspectFill reuse the Uniform and
 * UniformToFill values.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Helpers
{
    public enum BitmapStretch { None, Fill, Uniform, UniformToFill, AspectFit = Uniform, AspectFill = UniformToFill }
    public enum BitmapAlignment { Start, Center, End }

}
