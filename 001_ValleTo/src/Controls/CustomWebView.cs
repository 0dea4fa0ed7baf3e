using System;
using Xamarin.Forms;

namespace ValleTo.Controls
{
    /// <summary>
    /// A WebView whose page is loaded by its platform renderer: LoadPage raises UrlChanged, and
    /// the renderer reads Uri and IsPdf (PDFs go through a viewer).
    /// </summary>
    public class CustomWebView : WebView
    {
        public event Action<string, bool> UrlChanged;

        public bool IsPdf { get; set; }
        public string Uri { get; set; }

        public void LoadPage(string url, bool isPdf)
        {
            IsPdf = isPdf;
            Uri = url;
            UrlChanged?.Invoke(url, isPdf);
        }
    }
}
