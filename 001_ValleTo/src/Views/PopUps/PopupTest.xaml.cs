/*
 * Popup page from compiled XAML that keeps a list of pages handed in by its creator.
 */
using Rg.Plugins.Popup.Pages;
using System.Collections.Generic;
using System.Xml.Serialization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupTest : PopupPage
    {
        /// <summary>
        /// Holds the caller's own list by reference, so later changes the caller makes to it show
        /// here.
        /// </summary>
        private List<Page> Pages;
        public PopupTest(List<Page> pages)
        {
            Pages = pages;
            InitializeComponent();
        }
    }
}
