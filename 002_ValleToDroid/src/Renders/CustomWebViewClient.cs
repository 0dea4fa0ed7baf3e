using Android.Webkit;

namespace ValleTo.Droid.Renders
{
    /// <summary>
    /// The client PdfWebViewRenderer gives each CustomWebView: with a client set, pages and the
    /// links in them load inside the web view instead of the device's browser.
    /// </summary>
    public class CustomWebViewClient : WebViewClient
    {
    }
}
