/*
 * Fills a profile screen's bindable strings, flags and times from the signed-in user cached in
 * DataApplication.DataUser. It also builds an account status and styled document lists from
 * ApiCalls.GetDocuments. The constructor runs SetValuesUser at once, while GetEstatusCuenta and
 * SetListDocumentos each make their own fetch and are left for the page to call. The list overload
 * of GetEstatusCuenta and SetListDocumentosEdit work on a list the caller already holds. The
 * status methods share the estadoCuenta store and the document builders share documentos, and
 * fetch failures end in a PopUpAlert popup and a null result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Models;
using static ValleTo.Models.Documents;
using ValleTo.Services;
using ValleTo.Views.PopUps;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ValleTo.ViewModels
{
    /// <summary>
    /// Only the public setters of Workdays, Password, WorkingHours, FoodHours, FreeDays,
    /// FotoPerfil, Disponible, EstadoCuenta and Documentos raise PropertyChanged. The other public
    /// setters, and any write to a lower-case member, change the value without telling a bound
    /// view.
    /// </summary>
    public class ProfileViewModel : INotifyPropertyChanged
    {
        #region Variables

        /// <summary>
        /// Each lower-case member is a private auto-property used as the store behind the public
        /// property that follows it.
        /// </summary>
        string name { get; set; }
        public string Name { set => name = value; get => name; }

        string telephone { get; set; }
        public string Telephone { set => telephone = value; get => telephone; }

        string mail { get; set; }
        public string Mail { set => mail = value; get => mail; }

        string workdays { get; set; }
        public string Workdays { set { workdays = value; OnPropertyChange(nameof(Workdays)); } get => workdays; }

        string password { get; set; }
        public string Password { set { password = value; OnPropertyChange(nameof(Password)); } get => password; }

        string workingHours { get; set; }
        public string WorkingHours { set { workingHours = value; OnPropertyChange(nameof(WorkingHours)); } get => workingHours; }

        string foodHours { get; set; }
        public string FoodHours { set { foodHours = value; OnPropertyChange(nameof(FoodHours)); } get => foodHours; }

        string freeDays { get; set; }
        public string FreeDays { set { freeDays = value; OnPropertyChange(nameof(FreeDays)); } get => freeDays; }

        string alias { get; set; }
        public string Alias { set => alias = value; get => alias; }

        string initials { get; set; }
        public string Initials { set => initials = value; get => initials; }

        ImageSource photoPerfil { get; set; }
        public ImageSource PhotoPerfil { set => photoPerfil = value; get => photoPerfil; }

        string fotoPerfil { get; set; }
        public string FotoPerfil { set { fotoPerfil = value; OnPropertyChange(nameof(FotoPerfil)); } get => fotoPerfil; }

        bool visibleInitials { get; set; }
        public bool VisibleInitials { set => visibleInitials = value; get => visibleInitials; }

        bool visiblePhoto { get; set; }
        public bool VisiblePhoto { set => visiblePhoto = value; get => visiblePhoto; }

        bool enabledButtonSave { get; set; }
        public bool EnabledButtonSave { set => enabledButtonSave = value; get => enabledButtonSave; }


        bool visibleEntryAlias { get; set; }
        public bool VisibleEntryAlias { set => visibleEntryAlias = value; get => visibleEntryAlias; }

        bool visibleLabelAlias { get; set; }
        public bool VisibleLabelAlias { set => visibleLabelAlias = value; get => visibleLabelAlias; }

        string telephoneAdministrador { get; set; }
        public string TelephoneAdministrador { set => this.telephoneAdministrador = value; get => telephoneAdministrador; }

        bool disponible { get; set; }
        public bool Disponible { set { disponible = value; OnPropertyChange(nameof(Disponible)); } get => disponible; }

        /// <summary>
        /// Raw shift and meal bounds, filled by SetValuesUser alongside the formatted WorkingHours
        /// and FoodHours strings.
        /// </summary>
        public TimeSpan inicioJ { get; set; }
        public TimeSpan finJ { get; set; }
        public TimeSpan inicioC { get; set; }
        public TimeSpan finC { get; set; }

        bool autonomo { get; set; }
        public bool Autonomo { set => autonomo = value; get => autonomo; }

        string estadoCuenta { get; set; }
        public string EstadoCuenta { set { this.estadoCuenta = value; OnPropertyChange(nameof(EstadoCuenta)); } get => estadoCuenta; }

        /// <summary>
        /// Documentos is declared before its store, and the store starts as an empty list, so a
        /// read before any document load gives an empty list rather than null.
        /// </summary>
        public List<DocumentoRepartidorInfoHelper> Documentos { set { documentos = value; OnPropertyChange(nameof(Documentos)); } get => documentos; }

        List<DocumentoRepartidorInfoHelper> documentos { get; set; } = new List<DocumentoRepartidorInfoHelper>();

        string delivery { get; set; }
        public string Delivery { set => delivery = value; get => delivery; }

        string codeVin { get; set; }
        public string CodeVin { set => codeVin = value; get => codeVin; }

        #endregion

        #region Constructores

        /// <summary>
        /// When DataUser is present, SetValuesUser reaches no await, so every value is set before
        /// the constructor returns. Only the null-user path goes on after construction, once the
        /// alert popup has been pushed.
        /// </summary>
        public ProfileViewModel() => SetValuesUser();

        #endregion

        #region Metodos que cargan

        /// <summary>
        /// Being async void, this cannot be awaited and its exceptions never reach the caller. The
        /// catch below discards any exception, for example a NullReferenceException from a null
        /// MiUsuario, usuario or Sucursal, and every value after the failing line stays unset.
        /// </summary>
        public async void SetValuesUser()
        {
            try
            {
                var user = DataApplication.DataUser;

                if (user == null)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al descargar la información del perfil, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    // Sends the message "CloseProfile" with the string "Cerrar página" as sender,
                    // so only subscribers registered for sender type string receive it. It goes
                    // out after the popup push has completed.
                    MessagingCenter.Send("Cerrar página", "CloseProfile");
                    return;
                }

                // Example: nombre "A" and apellidos "B" give "A B"; a null part becomes an empty
                // string in the interpolation.
                Name = $"{user.MiUsuario.usuario.nombre} {user.MiUsuario.usuario.apellidos}";
                Telephone = user.MiUsuario.usuario.celular;
                Mail = user.MiUsuario.usuario.correo;
                Workdays = user.MiUsuario.diasLaborales;

                // The TimeSpan is turned into a time on today's date with Kind Unspecified and
                // shown as stored, whatever the device's time zone.
                var d = System.Convert.ToDateTime(user.MiUsuario.inicioJornada.ToString());
                // "HH" is the 24-hour clock, and the quoted colon keeps the separator fixed
                // whatever the culture.
                string inicioJ = d.ToString("HH':'mm");
                d = System.Convert.ToDateTime(user.MiUsuario.finJornada.ToString());
                string finJ = d.ToString("HH':'mm");
                // Example: a shift stored as 08:00:00 to 17:30:00 shows as "08:00 - 17:30".
                WorkingHours = inicioJ + " - " + finJ;

                d = Convert.ToDateTime(user.MiUsuario.inicioComida.ToString());
                string inicioC = d.ToString("HH':'mm");
                d = Convert.ToDateTime(user.MiUsuario.finComida.ToString());
                string finC = d.ToString("HH':'mm");
                // Written to the store, so FoodHours raises no PropertyChanged here, unlike
                // WorkingHours above.
                foodHours = $"{inicioC} - {finC}";
                // The raw TimeSpans are kept as stored, as the display strings show them.
                this.inicioJ = user.MiUsuario.inicioJornada;
                this.finJ = user.MiUsuario.finJornada;
                this.inicioC = user.MiUsuario.inicioComida;
                this.finC = user.MiUsuario.finComida;
                FreeDays = user.MiUsuario.diasDescanso;
                // A null or empty photo falls back to the image name "Perfil.png". Otherwise the
                // stored path is appended to ApiServices.URL, so "fotos/7.jpg" becomes
                // ApiServices.URL + "/fotos/7.jpg".
                fotoPerfil = string.IsNullOrEmpty(user.MiUsuario.foto) ? "Perfil.png" : ApiServices.URL + "/" + user.MiUsuario.foto;
                disponible = user.MiUsuario.disponible;
                this.password = user.MiUsuario.usuario.contraseña;
                autonomo = user.MiUsuario.autonomo;
                // Delivery, CodeVin and TelephoneAdministrador are read from user.Sucursal, not
                // from MiUsuario.
                Delivery = user.Sucursal.empresa;
                CodeVin = user.Sucursal.codigoVinculacion;
                TelephoneAdministrador = user.Sucursal.telefono;
            }

            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Fetches the documents, then takes the first matching status. User status 1 gives
        /// "Activo" and 2 gives "Inactivo" whatever the documents hold. Otherwise an empty list
        /// gives "Sin documentación", any document with id_estatus 3 "Rechazado", any with 1 "En
        /// revisión", and anything else "Activo". Example: user status 0 with documents at 1 and 3
        /// yields "Rechazado". It returns null after a failure popup and "" on an exception, such
        /// as one from a null DataUser.
        /// </summary>
        public async Task<string> GetEstatusCuenta()
        {
            try
            {
                var response = await ApiCalls.GetDocuments();

                // Two layers are checked: the call's response first, then its Result, whose Log,
                // when present, becomes the error text shown.
                if (!response.IsSuccess())
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al descargar la lista de documentos, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    return null;
                }

                if (!response.Result.IsSuccess())
                {
                    // An empty or null Log is reported to the user as a connection problem.
                    if (string.IsNullOrEmpty(response.Result.Log))
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        return null;
                    }

                    await PopupNavigation.Instance.PushAsync(new PopUpAlert(response.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    return null;
                }
                
                // The user's own status is read only after the fetch succeeds, so a failed fetch
                // returns null even for an active or inactive user.
                if (DataApplication.DataUser.MiUsuario.status == 1)
                {
                    return estadoCuenta = "Activo";
                }

                if (DataApplication.DataUser.MiUsuario.status == 2)
                {
                    return estadoCuenta = "Inactivo";
                }

                if (response.Result.Result.Count.Equals(0))
                {
                    return estadoCuenta = "Sin documentación";
                }

                if (response.Result.Result.Exists(x => x.id_estatus == 3))
                {
                    return estadoCuenta = "Rechazado";
                }
                
                if (response.Result.Result.Exists(x => x.id_estatus == 1))
                {
                    return estadoCuenta = "En revisión";
                }

                return estadoCuenta = "Activo";
            }
            catch (Exception ex)
            {
                return "";
            }

        }

        /// <summary>
        /// Applies the same document precedence as the fetching overload, but without the user
        /// status checks, and its all-clear result is "Validada" instead of "Activo". For a null or
        /// empty list it stores "Sin documentación" yet returns "", so that status is visible only
        /// by reading EstadoCuenta.
        /// </summary>
        public string GetEstatusCuenta(List<DocumentoRepartidorInfoHelper> list)
        {
            if (list == null || list.Count.Equals(0))
            {
                estadoCuenta = "Sin documentación";
                return "";
            }

            if (list.Exists(x => x.id_estatus == 3))
            {
                return estadoCuenta = "Rechazado";
            }

            if (list.Exists(x => x.id_estatus == 1))
            {
                return estadoCuenta = "En revisión";
            }

            return estadoCuenta = "Validada";
        }

        /// <summary>
        /// Fetches the documents and turns each one into a display item whose colours, icon and
        /// flags depend on id_estatus. Status 1 uses the "User" icon and status 2 the "Succes"
        /// icon. Status 3 uses the "Cancel" icon on a different frame colour, with white underlined
        /// text and the rejection comment. Documents with any other id_estatus are dropped, so
        /// statuses 1, 2, 3 and 5 give three items. Unlike GetEstatusCuenta there is no catch, so
        /// exceptions reach the caller.
        /// </summary>
        public async Task<List<DocumentoRepartidorInfoHelper>> SetListDocumentos()
        {
            var response = await ApiCalls.GetDocuments();

            if (!response.IsSuccess())
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al descargar la lista de documentos, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                return null;
            }

            if (!response.Result.IsSuccess())
            {
                if (string.IsNullOrEmpty(response.Result.Log))
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    return null;
                }

                await PopupNavigation.Instance.PushAsync(new PopUpAlert(response.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                return null;
            }

            var list = new List<DocumentoRepartidorInfoHelper>();

            foreach (var doc in response.Result.Result)
            {
                switch (doc.id_estatus)
                {
                    case 1:
                        // Icono and ColorIcon are read from Application.Current.Resources by key,
                        // and the indexer throws if a key is missing. The Xamarin.Forms colours
                        // are cast to System.Drawing.Color to suit the helper's properties.
                        list.Add(new DocumentoRepartidorInfoHelper()
                        {
                            ColorEstatus = (System.Drawing.Color)Color.FromHex("#EBC233"),
                            ColorFrame = (System.Drawing.Color)Color.FromHex("#F4F4F4"),
                            estatus = doc.estatus,
                            Icono = (string)Application.Current.Resources["User"],
                            ColorIcon = (System.Drawing.Color)(Color)Application.Current.Resources["Gray"],
                            id_estatus = doc.id_estatus,
                            id_tipoDocumento = doc.id_tipoDocumento,
                            tipoDocumento = doc.tipoDocumento,
                            ColorText = (System.Drawing.Color)Color.FromHex("#3A506B"),
                            TextEstatus = doc.estatus,
                            url = doc.url
                        });
                        break;

                    case 2:
                        list.Add(new DocumentoRepartidorInfoHelper()
                        {
                            ColorEstatus = (System.Drawing.Color)Color.FromHex("#219653"),
                            ColorFrame = (System.Drawing.Color)Color.FromHex("#F4F4F4"),
                            estatus = doc.estatus,
                            Icono = (string)Application.Current.Resources["Succes"],
                            ColorIcon = (System.Drawing.Color)(Color)Application.Current.Resources["Green"],
                            id_estatus = doc.id_estatus,
                            id_tipoDocumento = doc.id_tipoDocumento,
                            tipoDocumento = doc.tipoDocumento,
                            ColorText = (System.Drawing.Color)Color.FromHex("#3A506B"),
                            TextEstatus = doc.estatus,
                            url = doc.url
                        });
                        break;

                    case 3:
                        // Only rejected documents set EnabledFrame, EnabledText, the underline and
                        // comentarioRechazo.
                        list.Add(new DocumentoRepartidorInfoHelper()
                        {
                            ColorEstatus = (System.Drawing.Color)Color.FromHex("#D2392F"),
                            ColorFrame = (System.Drawing.Color)Color.FromHex("#A6B4C8"),
                            estatus = doc.estatus,
                            Icono = (string)Application.Current.Resources["Cancel"],
                            ColorIcon = (System.Drawing.Color)(Color)Application.Current.Resources["Red"],
                            id_estatus = doc.id_estatus,
                            id_tipoDocumento = doc.id_tipoDocumento,
                            tipoDocumento = doc.tipoDocumento,
                            ColorText = (System.Drawing.Color)Color.White,
                            EnabledFrame = true,
                            TextEstatus = doc.estatus,
                            comentarioRechazo = doc.comentarioRechazo,
                            UnderlineText = TextDecorations.Underline,
                            EnabledText = true,
                            url = doc.url
                        });
                        break;
                }
            }

            // Assigned to the store, so Documentos raises no PropertyChanged and the caller gets
            // the list through the return value. On the earlier failure returns, the store keeps
            // its previous list.
            return documentos = list;
        }

        /// <summary>
        /// Restyles a list already in hand, with no fetch, using the same status mapping with these
        /// differences: the icons are fixed embedded SVG resource paths, ColorIcon is not set,
        /// TextEstatus is copied from the input rather than from estatus, and url is not carried
        /// over. A null list returns null and leaves documentos unchanged, and statuses other than
        /// 1 to 3 are dropped.
        /// </summary>
        public List<DocumentoRepartidorInfoHelper> SetListDocumentosEdit(List<DocumentoRepartidorInfoHelper> list)
        {
            if(list == null)
            {
                return null;
            }

            var lista = new List<DocumentoRepartidorInfoHelper>();

            foreach (var doc in list)
            {
                switch (doc.id_estatus)
                {
                    case 1:
                        lista.Add(new DocumentoRepartidorInfoHelper()
                        {
                            ColorEstatus = (System.Drawing.Color)Color.FromHex("#EBC233"),
                            ColorFrame = (System.Drawing.Color)Color.FromHex("#F4F4F4"),
                            estatus = doc.estatus,
                            Icono = "resource://ElreviaRep.Svg.revision_gray.svg",
                            id_estatus = doc.id_estatus,
                            id_tipoDocumento = doc.id_tipoDocumento,
                            tipoDocumento = doc.tipoDocumento,
                            ColorText = (System.Drawing.Color)Color.FromHex("#3A506B"),
                            TextEstatus = doc.TextEstatus
                        });
                        break;

                    case 2:
                        lista.Add(new DocumentoRepartidorInfoHelper()
                        {
                            ColorEstatus = (System.Drawing.Color)Color.FromHex("#219653"),
                            ColorFrame = (System.Drawing.Color)Color.FromHex("#F4F4F4"),
                            estatus = doc.estatus,
                            Icono = "resource://ElreviaRep.Svg.succes_gray.svg",
                            id_estatus = doc.id_estatus,
                            id_tipoDocumento = doc.id_tipoDocumento,
                            tipoDocumento = doc.tipoDocumento,
                            ColorText = (System.Drawing.Color)Color.FromHex("#3A506B"),
                            TextEstatus = doc.TextEstatus
                        });
                        break;

                    case 3:
                        lista.Add(new DocumentoRepartidorInfoHelper()
                        {
                            ColorEstatus = (System.Drawing.Color)Color.FromHex("#D2392F"),
                            ColorFrame = (System.Drawing.Color)Color.FromHex("#A6B4C8"),
                            estatus = doc.estatus,
                            Icono = "resource://ElreviaRep.Svg.add_gray.svg",
                            id_estatus = doc.id_estatus,
                            id_tipoDocumento = doc.id_tipoDocumento,
                            tipoDocumento = doc.tipoDocumento,
                            ColorText = (System.Drawing.Color)Color.White,
                            EnabledFrame = true,
                            TextEstatus = doc.TextEstatus,
                            comentarioRechazo = doc.comentarioRechazo,
                            UnderlineText = TextDecorations.Underline,
                            EnabledText = true
                        });
                        break;
                }
            }

            return documentos = lista;
        }

        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName supplies the calling member's name when none is passed. The setters
        /// above pass nameof explicitly, which yields the same name.
        /// </summary>
        private void OnPropertyChange([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }
}
