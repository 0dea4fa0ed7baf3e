// Replaces Lottie.Forms (NuGet Com.Airbnb.Xamarin.Forms.Lottie, not served): AnimationView holds the animation file
// name and how to play it; playing it is the renderer's part (the missing animation files stay a blank view).
using Xamarin.Forms;

namespace Lottie.Forms
{
    public enum RepeatMode
    {
        Restart = 1,
        Reverse = 2,
        Infinite = 3
    }

    public class AnimationView : View
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(string), typeof(AnimationView));

        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(AnimationView), true);

        public static readonly BindableProperty RepeatModeProperty =
            BindableProperty.Create(nameof(RepeatMode), typeof(RepeatMode), typeof(AnimationView), RepeatMode.Restart);

        public static readonly BindableProperty SpeedProperty =
            BindableProperty.Create(nameof(Speed), typeof(float), typeof(AnimationView), 1.0f);

        public string Animation
        {
            get => (string)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        public RepeatMode RepeatMode
        {
            get => (RepeatMode)GetValue(RepeatModeProperty);
            set => SetValue(RepeatModeProperty, value);
        }

        public float Speed
        {
            get => (float)GetValue(SpeedProperty);
            set => SetValue(SpeedProperty, value);
        }
    }
}
