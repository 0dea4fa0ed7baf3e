/*
 * Turns a list of server-relative image paths into bindable Fachadas items, each holding a full
 * URL, for a page to display.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using ValleTo.Services;

namespace ValleTo.ViewModels
{
    public class ShowFachadasViewModel : INotifyPropertyChanged
    {
        List<Fachadas> fachadas { get; set; } = new List<Fachadas>();
        public List<Fachadas> FachadasUI { set { fachadas = value; OnPropertyChange(nameof(FachadasUI)); } get => fachadas; }

        public ShowFachadasViewModel(List<string> fachadas)
        {
            List<Fachadas> fach = new List<Fachadas>();

            // Each path is prefixed with ApiServices.URL and "/", so "img/a.jpg" becomes
            // ApiServices.URL + "/img/a.jpg". A null list throws.
            fachadas.ForEach(f => { fach.Add(new Fachadas() { Photo = ApiServices.URL + "/" + f }); });

            // Set through FachadasUI, which raises PropertyChanged, though nothing can have
            // subscribed yet during construction.
            FachadasUI = fach;
        }

        public class Fachadas
        {
            public string Photo { set; get; }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChange([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }
}
