/*
 * Shows a popup offering camera or gallery, where each bound command reports its choice, Camara or
 * Galeria, to every handler subscribed through Confirm. Handlers are kept in a plain list and
 * called in subscription order.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpCameraOptions : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Camera and OpenCamera share Camara's value, so handlers cannot tell them apart.
        /// </summary>
        public enum Evento { Camara, Galeria, Camera = Camara, OpenCamera = Camara };
        private ICommand gallery;
        private ICommand camera;
        /// <summary>
        /// Created on first access and cached, so bindings reuse one instance.
        /// </summary>
        public ICommand GalleryCommand => gallery ?? (gallery = new Command(OpenGallery));
        public ICommand CameraCommand => camera ?? (camera = new Command(OpenCamera));

        List<Action<Evento>> actions = new List<Action<Evento>>();
        /// <summary>
        /// A handler added twice is called twice, and each remove drops one occurrence.
        /// </summary>
        public event Action<Evento> Confirm
        {
            add
            {
                actions.Add(value);
            }
            remove
            {
                actions.Remove(value);
            }
        }

        public PopUpCameraOptions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The conditional invoke skips null handlers stored in the list.
        /// </summary>
        private void OpenGallery(object obj) => actions.ForEach(x => { x?.Invoke(Evento.Galeria); });

        private void OpenCamera(object obj) => actions.ForEach(x => { x?.Invoke(Evento.Camara); });
    }
}
