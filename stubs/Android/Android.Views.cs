// Stand-in of Android's view classes (Mono.Android) that 002_ValleToDroid's renderers and MainActivity use:
// Android.Views (View, ViewGroup, Window, KeyEvent), Android.Widget (EditText, Toast), Android.Graphics (Color, Bitmap,
// GradientDrawable), Android.Text (InputTypes), Android.Webkit (WebView), Android.Util (Log, DisplayMetrics),
// Android.Net (Uri) and Android.Provider (Settings). Views hold their state; the device draws the screen from the
// Xamarin.Forms elements.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        KeepScreenOn = 0x80,
        Fullscreen = 0x400
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerFlags Flags { get; private set; }

        public void AddFlags(WindowManagerFlags flags) => Flags |= flags;

        public void ClearFlags(WindowManagerFlags flags) => Flags &= ~flags;
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    public enum Keycode
    {
        Back = 4,
        Del = 67,
        Enter = 66
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;

        public Context Context { get; }

        /// <summary>
        /// A new view starts with match-parent width and wrap-content height here, whereas on
        /// Android a view has null layout parameters until a parent gives it some.
        /// </summary>
        public ViewGroup.LayoutParams LayoutParameters { get; set; } = new ViewGroup.LayoutParams(-1, -2);

        public Drawable Background { get; set; }

        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetBackgroundDrawable(Drawable background) => Background = background;

        /// <summary>A key event for the focused view; the base handles none.</summary>
        public virtual bool DispatchKeyEvent(KeyEvent e) => false;
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context)
            : base(context)
        {
        }

        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(LayoutParams source)
                : base(source.Width, source.Height)
            {
            }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }
}

namespace Android.Widget
{
    public class FrameLayout : Views.ViewGroup
    {
        public FrameLayout(Context context)
            : base(context)
        {
        }
    }

    public class TextView : Views.View
    {
        public TextView(Context context)
            : base(context)
        {
        }

        public string Text { get; set; }

        public Android.Content.Res.ColorStateList HintTextColors { get; private set; }

        public Text.InputTypes InputType { get; set; }

        public void SetHintTextColor(Android.Content.Res.ColorStateList colors) => HintTextColors = colors;

        public void SetRawInputType(Text.InputTypes type) => InputType = type;
    }

    public class EditText : TextView
    {
        public EditText(Context context)
            : base(context)
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        readonly string text;

        Toast(string text) => this.text = text;

        /// <summary>
        /// The context and duration are ignored; Show only records the text with ActivityThread and
        /// draws nothing.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => ActivityThread.AddToast(text);
    }
}

namespace Android.Text
{
    [Flags]
    public enum InputTypes
    {
        ClassText = 1,
        ClassNumber = 2,
        TextFlagNoSuggestions = 0x80000
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) => ToArgb = argb;

        public int ToArgb { get; }

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color Gray => new Color(unchecked((int)0xFF888888));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
    }

    public class Bitmap : Java.Lang.Object
    {
        public Bitmap(int resourceId) => ResourceId = resourceId;

        public int ResourceId { get; }
    }

    public static class BitmapFactory
    {
        /// <summary>
        /// The resources are ignored and nothing is decoded; any id gives a Bitmap that only keeps
        /// the id, whereas Android returns null for an id that is not an image.
        /// </summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => new Bitmap(id);
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class GradientDrawable : Drawable
    {
        public Color Color { get; private set; }

        public void SetColor(Color color) => Color = color;
    }
}

namespace Android.Webkit
{
    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool SupportZoom { get; private set; }

        public void SetSupportZoom(bool support) => SupportZoom = support;
    }

    public class WebViewClient : Java.Lang.Object
    {
    }

    /// <summary>A web view; it keeps the address it was asked to load (the device has no browser engine).</summary>
    public class WebView : Views.View
    {
        public WebView(Context context)
            : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public WebViewClient WebViewClient { get; private set; }

        public string Url { get; private set; }

        public void SetWebViewClient(WebViewClient client) => WebViewClient = client;

        public void LoadUrl(string url) => Url = url;
    }
}

namespace Android.Util
{
    public class AndroidException : Java.Lang.Exception
    {
        public AndroidException(string message)
            : base(message)
        {
        }
    }

    public static class Log
    {
        /// <summary>
        /// Debug, Info and Error all add the same entry with no level, and each returns 0, unlike
        /// Android, which returns the number of bytes written.
        /// </summary>
        public static int Debug(string tag, string msg)
        {
            ActivityThread.AddLog(tag, msg);
            return 0;
        }

        public static int Info(string tag, string msg) => Debug(tag, msg);

        public static int Error(string tag, string msg) => Debug(tag, msg);
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        /// <summary>
        /// A new DisplayMetrics here already holds density 3 and a 1080 by 2280 screen, whereas
        /// Android's constructor leaves these fields at zero.
        /// </summary>
        public float Density { get; set; } = 3;
        public float ScaledDensity { get; set; } = 3;
        public int WidthPixels { get; set; } = 1080;
        public int HeightPixels { get; set; } = 2280;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string text;

        Uri(string text) => this.text = text;

        public static Uri Parse(string uriString) => new Uri(uriString);

        public static Uri FromParts(string scheme, string ssp, string fragment)
            => new Uri(scheme + ":" + ssp + (fragment == null ? "" : "#" + fragment));

        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
    }
}
