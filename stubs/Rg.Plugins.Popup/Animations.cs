// Replaces Rg.Plugins.Popup (NuGet, not served): the popup animation settings. They are data only here; playing them
// is the renderer's part.
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Interfaces.Animations;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Interfaces.Animations
{
    /// <summary>
    /// Empty here, while the plugin's version declares Preparing, Disposing, Appearing and
    /// Disappearing, which run the animation.
    /// </summary>
    public interface IPopupAnimation
    {
    }
}

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Right,
        Top,
        Bottom
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation : IPopupAnimation
    {
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.SinOut;
        public Easing EasingOut { get; set; } = Easing.SinIn;
        public bool HasBackgroundAnimation { get; set; } = true;
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
        public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Center;
        public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Center;
    }
}
