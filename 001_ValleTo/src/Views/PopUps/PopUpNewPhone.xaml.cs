/*
 * Collects a phone number in a popup, validates it against the selected prefix's digit limits,
 * asks for confirmation, and then either rejects the number as already registered or sends an SMS
 * code and opens the code-entry page. The continue handler reads the bound PhoneInfo, shows alert
 * popups for bad input, and attaches a handler to a confirm popup that drives the rest of the
 * flow. Two boolean flags block repeated taps while each button's async work is running.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Linq;
using System.Threading.Tasks;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Controls;
using ValleTo.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.PopUps
{
    public partial class PopUpNewPhone :PopUpRender
    {
        /// <summary>
        /// Set only by the two-argument constructor; the parameterless one leaves both null.
        /// </summary>
        String Celular;
        String Mail;
        /// <summary>
        /// Guards the continue flow against re-entry; it is cleared on each validation failure,
        /// when the confirm popup disappears, after the registered-number alert, after navigating
        /// on, and on a caught exception.
        /// </summary>
        private Boolean ContinueAction = false;
        private Boolean CloseAction = false;

        private PhoneInfo _phone;


        /// <summary>
        /// Raising OnPropertyChanged lets bindings see a replaced PhoneInfo; the validation in
        /// btn_Continue_Clicked reads _phone directly.
        /// </summary>
        public PhoneInfo Phone
        {
            get { return _phone; }
            set { 
                _phone = value;
                this.OnPropertyChanged();
            }
        }

       
        public PopUpNewPhone(String celular, String mail)
        {
            InitializeComponent();
            
            Celular = celular;
            Mail = mail;
        }


        public PopUpNewPhone()
        {
            InitializeComponent();
        }

        private async void btn_Continue_Clicked(object sender, EventArgs e)
        {
            // Created before the try so the catch block can check whether it reached the popup
            // stack.
            var loader = Methods.Methods.Loader();
            try
            {
                if (!ContinueAction)
                {
                    ContinueAction = true;
                    // A missing phone object, prefix or non-blank number fails first, before the
                    // length check dereferences Prefijo.
                    if (_phone == null || _phone.Prefijo == null || String.IsNullOrWhiteSpace(_phone.PhoneNumber))
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ingresa un número de teléfono", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                        ContinueAction = false;
                        return;
                    }
                    else if (_phone.PhoneNumber.Length < _phone.Prefijo.minimo)
                    {
                        // When minimo is below maximo the number has a range, e.g. minimo 7,
                        // maximo 10 and 5 digits gives "at least 7"; when they are equal, e.g.
                        // both 10, it needs exactly 10.
                        if(_phone.Prefijo.minimo < _phone.Prefijo.maximo)
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert($"El número de teléfono debe tener al menos {_phone.Prefijo.minimo} dígitos.", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert($"El número de teléfono debe tener {_phone.Prefijo.maximo} dígitos.", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                        }
                        ContinueAction = false;
                        return;
                    }
                    var pageConfirm = new PopUpConfirm("¿Estás seguro de continuar? Se enviará un código al número " + _phone.PrefijoStr + " " + _phone.PhoneNumber + " para su validación.");
                    // Resetting the flag here lets the user tap continue again after leaving the
                    // confirm popup without going on.
                    pageConfirm.Disappearing += PageConfirm_Disappearing; ;
                    await PopupNavigation.Instance.PushAsync(pageConfirm, true);
                    pageConfirm.Confirm += async (PopUpConfirm.Evento ev) => {
                        await PopupNavigation.Instance.RemovePageAsync(pageConfirm, true);
                        // Only CONTINUAR is handled; any other event just leaves the confirm popup
                        // removed.
                        switch (ev)
                        {
                            case PopUpConfirm.Evento.CONTINUAR:
                                await PopupNavigation.Instance.PushAsync(loader, true);
                                var v = await ApiCalls.VerifyEmail(_phone.PhoneNumber);
                                // A successful call returning true is treated as the number
                                // already being registered, so no SMS is sent.
                                if (v.IsSuccess() && v.Result.Result)
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("El número ingresado ya se encuentra registrado en Velnobex, intenta con otro", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                                    ContinueAction = false;
                                    return;
                                }
                                else
                                {
                                    // The SMS goes to the prefix joined with the number, while the
                                    // code page receives the number alone.
                                    await DependencyService.Get<IServiceSMSFirebase>().SendMsj(_phone.PrefijoStr + _phone.PhoneNumber);
                                    await Task.Delay(500);
                                    await Navigation.PushAsync(new Views.LoginAccount.SecurityCodePhoneProfile(_phone.PhoneNumber));
                                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                                    // This popup is removed only after the code page has been
                                    // pushed and the loader removed.
                                    await PopupNavigation.Instance.RemovePageAsync(this, true);
                                    ContinueAction = false;
                                }
                                break;
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                ContinueAction = false;
                // The loader is removed only if it is on the stack, since the exception may come
                // before it was pushed.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                }
            }
        }

        private void PageConfirm_Disappearing(Object sender, EventArgs e)
        {
            ContinueAction = false;
        }

        private async void buttonX_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Same re-entry guard as ContinueAction, so a double tap does not try to remove
                // this popup twice.
                if (!CloseAction)
                {
                    CloseAction = true;
                    await PopupNavigation.Instance.RemovePageAsync(this, true);
                    CloseAction = false;
                }
            }
            catch (Exception ex)
            {
                CloseAction = false;
            }
        }
    }
}
