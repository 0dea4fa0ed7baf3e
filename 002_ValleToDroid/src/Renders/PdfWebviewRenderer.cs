/*
 * Configures the native web view for CustomWebView and reloads it whenever the element raises
 * UrlChanged. Plain pages load their Uri directly. PDFs load through an embedded viewer, and that
 * same address is loaded a second time five seconds later.
 */
using Android.Content;
using Android.Webkit;
using System;
using ValleTo.Controls;
using ValleTo.Droid.Renders;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomWebView), typeof(PdfWebViewRenderer))]
namespace ValleTo.Droid.Renders
{
    public class PdfWebViewRenderer : WebViewRenderer
    {
        public PdfWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);
            if (Element is CustomWebView customWebView)
            {
                // The handler is added on each element change where the element is a
                // CustomWebView; JavaScript and zoom are enabled, with pinch zoom but no on-screen
                // zoom buttons.
                customWebView.UrlChanged += CustomWebView_UrlChanged;
                Control.SetWebViewClient(new CustomWebViewClient());
                Control.Settings.JavaScriptEnabled = true;
                Control.Settings.SetSupportZoom(true);
                Control.Settings.BuiltInZoomControls = true;
                Control.Settings.DisplayZoomControls = false;
                Control.Settings.AllowUniversalAccessFromFileURLs = true;
            }
        }


        private void CustomWebView_UrlChanged(string arg1, bool arg2)
        {
            UpdateControl();
        }

        public void UpdateControl()
        {
            var customWebView = Element as CustomWebView;
            if (!customWebView.IsPdf)
            {
                TryLoadUrl(customWebView.Uri);
            }
            else
            {
                // PDFs go through the Google Drive viewer, with the document URL appended percent-encoded.
                TryLoadUrl("https://drive.google.com/viewerng/viewer?embedded=true&url=" + System.Uri.EscapeDataString(customWebView.Uri));
                // Returning false makes the timer fire only once, so the viewer address is loaded
                // at most twice per URL change.
                Device.StartTimer(TimeSpan.FromSeconds(5), () =>
                {
                    TryLoadUrl("https://drive.google.com/viewerng/viewer?embedded=true&url=" + System.Uri.EscapeDataString(customWebView.Uri));
                    return false;
                });
            }
        }
        public void TryLoadUrl(string url)
        {
            // Any exception from LoadUrl is caught here, so callers such as the timer callback
            // keep running.
            try
            {
                Control.LoadUrl(url);
            }
            catch (Exception ex)
            {

            }

        }
    }
}
