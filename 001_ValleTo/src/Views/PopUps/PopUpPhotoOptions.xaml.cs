/*
 * A popup page that offers photo actions. Each button click passes the chosen action to every
 * handler subscribed through the Option event, and the page carries out none of the actions
 * itself.
 */
using System;
using System.Collections.Generic;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PopUpPhotoOptions : PopupPage
	{
        public enum Evento {
            OpenCamera,
            OpenGallery,
            DeletePhoto,
            ShowProfilePhoto
        };

        /// <summary>
        /// Backing list for the Option event. Handlers run in subscription order, and a handler
        /// added twice runs twice per click.
        /// </summary>
        List<Action<Evento>> actions = new List<Action<Evento>>();

		public PopUpPhotoOptions ( bool showDelete )
		{
			InitializeComponent ();
            // The showDelete flag sets only the visibility of btnShowPhoto.
            btnShowPhoto.IsVisible = showDelete;
        }

        private void btnShowPhoto_Clicked ( object sender, EventArgs e ) {
            actions.ForEach ( ( x ) => {
                x?.Invoke ( Evento.ShowProfilePhoto );
            } );
        }

        private void btnOpenCamera_Clicked ( object sender, EventArgs e) {
            actions.ForEach( ( x ) => {
                x?.Invoke ( Evento.OpenCamera );
            } );
        }

        private void btnOpenGallery_Clicked ( object sender, EventArgs e ) {
            actions.ForEach( ( x ) => {
                x?.Invoke ( Evento.OpenGallery );
            } );
        }

        private void btnDelete_Clicked ( object sender, EventArgs e ) {
            actions.ForEach( ( x ) => {
                x?.Invoke ( Evento.DeletePhoto );
            } );
        }

        public event Action<Evento> Option {
            add { actions.Add ( value ); }
            // List.Remove drops only the first matching entry, so a handler added twice still runs
            // once after one removal.
            remove { actions.Remove ( value ); }
        }

    }
}
