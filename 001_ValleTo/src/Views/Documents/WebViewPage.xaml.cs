/*
 * Shows a titled page whose web view loads a URL, optionally as a PDF, and removes the page from
 * navigation on a menu click.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ValleTo.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.Documents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WebViewPage : ContentPage
    {
        ICommand back;
        bool CloseAction;
        public WebViewPage(string title, string url, bool isPdf)
        {
            InitializeComponent();
            lblTitle.Text = title;
            // LoadUrl is async void, so the constructor returns before loading starts.
            LoadUrl(url, isPdf);
        }
        async void LoadUrl(string url, bool isPdf)
        {
            await Task.Delay(700);
            webView.IsPdf = isPdf;
            webView.Uri = url;
            webView.LoadPage(url, isPdf);
        }
        void btnMenu_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (CloseAction == false)
                {
                    // Set around RemovePage so a repeat click in the meantime is ignored; the
                    // catch resets it so that a failure doesn't block later clicks.
                    CloseAction = true;
                    Navigation.RemovePage(this);
                    CloseAction = false;
                }
            }
            catch (Exception)
            {
                CloseAction = false;
            }
        }
    }
}
