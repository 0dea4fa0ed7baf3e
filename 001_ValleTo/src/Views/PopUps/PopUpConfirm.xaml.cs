using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.PopUps
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopUpConfirm : PopupPage
    {
        bool YesAction;
        bool NoAction;

        /// <summary>
        /// The callers read the "yes" answer under several names; all of them stand for Si.
        /// </summary>
        public enum Evento
        {
            Si,
            No,
            SI = Si,
            Aceptar = Si,
            ACEPTAR = Si,
            Acepto = Si,
            AFIRMATIVO = Si,
            Confirm = Si,
            Confirmar = Si,
            CONFIRM_YES = Si,
            CONTINUAR = Si,
            PositiveClicked = Si
        }

        /// <summary>
        /// Emite evento con la respuesta del usuario
        /// </summary>
        List<Action<Evento>> actions = new List<Action<Evento>>();
        /// <summary>
        /// Subscribers are kept in a list, so adding the same handler twice calls it twice per tap
        /// and remove drops one copy; null entries are skipped when raising.
        /// </summary>
        public event Action<Evento> Confirm
        {
            add { actions.Add(value); }
            remove { actions.Remove(value); }
        }

        /// <summary>
        /// PopUp de confirmación del usuario
        /// </summary>
        /// <param name="msj">Pregunta</param>
        public PopUpConfirm(string msj)
        {
            InitializeComponent();
            // Replaces the default question text set in the XAML.
            this.lblTitle.Text = msj;            
        }

        /// <summary>
        /// Si el usuario confirma
        /// </summary>
        private async void btnSi_Clicked(object sender, EventArgs e)
        {
            // The flag blocks further "Si" dispatches until 100 ms after the subscribers return,
            // so quick repeated taps on this button notify only once; the "No" button has its own
            // flag.
            if (!YesAction)
            {
                YesAction = true;
                actions.ForEach(x => { if (x != null) x(Evento.Si); });

                await Task.Delay(100);
                YesAction = false;
            }
        }

        /// <summary>
        /// Si el usuario No
        /// </summary>
        private async void btnNo_Clicked(object sender, EventArgs e)
        {
            if (!NoAction)
            {
                NoAction = true;
                actions.ForEach(x => { if (x != null) x(Evento.No); });

                await Task.Delay(100);
                NoAction = false;
            }
        }
    }
}
