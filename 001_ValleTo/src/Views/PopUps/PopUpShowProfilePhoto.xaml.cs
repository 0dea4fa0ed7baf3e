/*
 * Shows a profile photo in a popup and passes close-button taps to the handlers of the Close
 * event, which are kept in a private list.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Pages;
using ValleTo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpShowProfilePhoto : PopupPage
    {
        /// <summary>
        /// Stores the Close handlers; a handler added twice is stored twice and so runs twice per
        /// tap.
        /// </summary>
        private readonly List<Action<Evento>> actions = new List<Action<Evento>>();

        public enum Evento
        {
            Close,
            Delete
        }

        public PopUpShowProfilePhoto(string photo, bool delete)
        {
            InitializeComponent();

            // A value containing "http" is used as is; any other value gets ApiServices.URL and
            // "/" in front, so "a.png" becomes ApiServices.URL + "/a.png". photo must not be null.
            imgPhoto.Source = photo.Contains("http") ? photo : ApiServices.URL + "/" + photo;
        }

        private void btnClose_Clicked(object sender, EventArgs e)
        {
            // Each stored handler gets Evento.Close; null entries are skipped.
            actions.ForEach(x => x?.Invoke(Evento.Close));
        }

        public event Action<Evento> Close
        {
            add => actions.Add(value);
            remove => actions.Remove(value);
        }
    }
}
