/*
 * Backs the profile page for the signed-in user. It exposes commands that the XAML binds to, loads
 * the support contacts for the user's branch, and lets the user replace a document or profile
 * photo. A document upload runs in this order: UploadDocumento, then a camera-options popup, then
 * the camera or gallery, then a CropDocument page. That page's generatePDF event hands the cropped
 * bytes to SavePDF, which wraps them in a one-page PDF, uploads it, registers the returned route
 * and marks the local entry as under review. Boolean *Action flags guard against a double tap
 * opening a second popup. SavePDF reads _ViewModel.Mail and listHelper, so both must be populated
 * before an upload completes.
 */
namespace ValleTo.Views.LoginAccount
{
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using ValleTo.Clases;
    using ValleTo.Clases.LocalDbModels;
    using ValleTo.Controllers;
    using ValleTo.Methods;
    using ValleTo.Models;
    using static ValleTo.Models.Documents;
    using ValleTo.Renders;
    using ValleTo.ViewModels;
    using ValleTo.Views.Documents;
    using ValleTo.Views.PopUps;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using System.Net.Http;
    using Plugin.Media.Abstractions;
    using Mivoza.Pdf;
    using System.Net.Http.Headers;
    using Newtonsoft.Json;
    using Plugin.Media;
    using FFImageLoading;

    // [XamlFilePath] is the one the XAML generator writes for Profile.xaml.
    public partial class Profile : ContentPage
    {
        #region Global Variables

        /// <summary>
        /// LogoutCommand is assigned once in the constructor. The other commands are created on
        /// first read through the ?? pattern.
        /// </summary>
        public ICommand LogoutCommand { get; set; }
        ICommand photo;
        /// <summary>
        /// The first read builds the Command and caches it in the backing field, so every later
        /// binding gets the same instance.
        /// </summary>
        public ICommand PhotoCommand => photo ?? (photo = new Command(PhotoOptions));

        ICommand back;
        public ICommand BackCommand => back ?? (back = new Command(Back));

        ICommand cancel;
        public ICommand CancelCommand => cancel ?? (cancel = new Command(Cancel));

        ICommand openComentarioCommand;
        public ICommand OpenComentarioCommand => openComentarioCommand ?? (openComentarioCommand = new Command(OpenComentario));

        ICommand uploadDocumentCommand;
        public ICommand UploadDocumentCommand => uploadDocumentCommand ?? (uploadDocumentCommand = new Command(UploadDocumento));

        ICommand callAdminTapped;
        public ICommand CallAdminTapped => callAdminTapped ?? (callAdminTapped = new Command(CallAdmin_Tapped));

        /// <summary>
        /// Supplies Mail for the uploaded PDF name and receives the rebuilt Documentos list after
        /// an upload. Its FotoPerfil decides whether PhotoOptions shows a popup or goes straight to
        /// the camera.
        /// </summary>
        ProfileViewModel _ViewModel;
        string[] arrayDays;

        bool VisibleInfo, VisibleHorario, VisibleDocumentos;
        bool isPageOpen;
        bool _showDelete;

        bool openComent;
        bool clickCell;
        /// <summary>
        /// Each flag is set while the popup or page it guards is open. Within this part,
        /// CameraOptionsAction, LogoutAction, UpdateDocAction and OpenCommentAction are the ones
        /// checked and set.
        /// </summary>
        bool CameraOptionsAction;
        bool OpenCameraAction;
        bool CloseAction;
        bool OpenCommentsAction;
        bool CallAdminAction;
        bool EditPhoneAction;
        bool ContinueAction;
        bool LogoutAction;
        bool UpdateDocAction;
        bool OpenCommentAction;
        /// <summary>
        /// Document entries shown on the page. SavePDF looks an entry up by id_tipoDocumento,
        /// changes its status, and rebuilds the view model's list from this collection.
        /// </summary>
        List<DocumentoRepartidorInfoHelper> listHelper;
        byte[] photoA;
        ImageSource photoB;
        int rating;

        bool deleteAccount;
        #endregion
        #region Constructor

        public Profile()
        {
            InitializeComponent();
            LogoutCommand = new Command(Logout);

            this.SubscribeEvents();
            // GetContactoAdmin is async void and not awaited, so the constructor carries on while
            // the contacts request is still running.
            this.GetContactoAdmin();



            // The rating is captured when the page is constructed.
            this.rating = ValleTo.Clases.DataApplication.DataUser.MiUsuario.calificacion;


            // Suscribir al updatePhone
            this.QueryNewData();
            // The page itself is the subscriber and the sender type is string. Whatever string
            // accompanies an "updatePhone" message is passed on to updateData.
            MessagingCenter.Subscribe<string>(this, "updatePhone", (obj) =>
            {
                this.updateData(obj);

            });

            // Change buttton reactivar
            if (ValleTo.Clases.DataApplication.DataUser.MiUsuario.status == 2)
            {
                // Only status 2 changes the account button label. Any other status keeps the text
                // set in XAML.
                delAccount.Text = "Reactivar cuenta";
            }


        }


        /// <summary>
        /// The response has two Transaction layers. Both must succeed, and the inner Result must be
        /// non-null and non-empty, before the list replaces DataUser.contactoSoporte. An empty or
        /// null list leaves the stored value untouched. Only an inner failure hides AdminCall; an
        /// outer failure changes nothing on screen.
        /// </summary>
        async void GetContactoAdmin()
        {

            Transaction<Transaction<List<ContactoSoporteAdministradores>>> trans = await ApiCalls.GetContactoAdministradores(ValleTo.Clases.DataApplication.DataUser.MiUsuario.id_sucursal);
            if (trans.IsSuccess())
            {
                if (trans.Result.IsSuccess())
                {
                    if (trans.Result.Result != null)
                    {
                        List<ContactoSoporteAdministradores> resList = trans.Result.Result;
                        if (resList.Count() > 0)
                        {
                            ValleTo.Clases.DataApplication.DataUser.contactoSoporte = resList;
                        }

                    }
                }
                else
                {
                    AdminCall.IsVisible = false;

                }

            }
        }


        /// <summary>
        /// Runs as the upload command, with the tapped document entry as its parameter. A parameter
        /// that is not a DocumentoRepartidorInfoHelper releases the guard and returns.
        /// </summary>
        async void UploadDocumento(object obj)
        {
            Methods.Loader();
            try
            {

                // While UpdateDocAction is true, further taps are ignored until the options popup
                // closes or a step fails.
                if (!UpdateDocAction)
                {
                    UpdateDocAction = true;

                    DocumentoRepartidorInfoHelper typeDoc = obj as DocumentoRepartidorInfoHelper;
                    if (typeDoc == null)
                    {
                        UpdateDocAction = false;
                        return;
                    }

                    // Entries with EnabledFrame false are view-only: the stored document opens
                    // instead of the upload flow.
                    if (!typeDoc.EnabledFrame)
                    {
                        await ShowDocument(typeDoc.tipoDocumento, typeDoc.url);
                        UpdateDocAction = false;
                        return;
                    }

                    PopUpCameraOptions optionsPage = new PopUpCameraOptions();
                    optionsPage.Animation = Methods.AnimationPageFromBottom();
                    // Disappearing releases the guard whenever the options popup closes, including
                    // when it is dismissed without choosing a source.
                    optionsPage.Disappearing += this.OptionsPage_Disappearing;
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(optionsPage, true);

                    // Confirm is wired after PushAsync returns. The handler removes the popup
                    // first, then treats OpenCamera as the camera and any other event as the
                    // gallery.
                    optionsPage.Confirm += async (PopUpCameraOptions.Evento ev) =>
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(optionsPage, true);

                        if (ev == PopUpCameraOptions.Evento.OpenCamera)
                        {
                            Plugin.Media.Abstractions.MediaFile file = await Methods.OpenCamera();
                            if (file == null)
                            {
                                // A cancelled capture returns without clearing UpdateDocAction
                                // here; the popup's Disappearing handler has already cleared it.
                                return;
                            }
                            var dir = file.Path;

                            byte[] imageFile = File.ReadAllBytes(file.AlbumPath);
                            // CropDocument receives the raw image bytes. Its generatePDF event
                            // later returns the cropped bytes, which SavePDF treats as JPEG data.
                            CropDocument cropDocument = new CropDocument(imageFile);
                            await Navigation.PushAsync(cropDocument);

                            cropDocument.generatePDF += (arrayDoc) =>
                            {
                                SavePDF(typeDoc.id_tipoDocumento, typeDoc.tipoDocumento, arrayDoc);
                                // SavePDF is async void, so the crop page is removed as soon as
                                // the upload starts, not after it finishes.
                                Navigation.RemovePage(cropDocument);

                            };

                            // The guard is released once the crop page is on the stack, not when
                            // the upload completes.
                            UpdateDocAction = false;

                        }
                        else
                        {


                            // Mirrors the camera branch, except that the bytes are read from
                            // file.Path.
                            Plugin.Media.Abstractions.MediaFile file = await Methods.OpenGallery();
                            if (file == null)
                            {
                                return;
                            }
                            var dir = file.Path;

                            byte[] imageFile = File.ReadAllBytes(file.Path);
                            CropDocument cropDocument = new CropDocument(imageFile);
                            await Navigation.PushAsync(cropDocument);

                            cropDocument.generatePDF += (arrayDoc) =>
                            {

                                SavePDF(typeDoc.id_tipoDocumento, typeDoc.tipoDocumento, arrayDoc);
                                Navigation.RemovePage(cropDocument);

                            };
                            UpdateDocAction = false;



                        }

                    };

                }

            }
            catch (Exception)
            {
                // Covers failures up to pushing the options popup. The Confirm handler runs later,
                // outside this try.
                UpdateDocAction = false;
            }


        }

        /// <summary>
        /// Joins the API base URL and the relative path with a slash. A path of "docs/a.pdf" opens
        /// "{URL}/docs/a.pdf" and passes true for the PDF flag. The EndsWith check is
        /// case-sensitive, so ".PDF" passes false.
        /// </summary>
        async Task ShowDocument(String title, String url)
        {

            await this.Navigation.PushAsync(new WebViewPage(title, $"{ValleTo.Services.ApiServices.URL}/{url}", url.EndsWith(".pdf")));
            await Task.Delay(100);
        }


        /// <summary>
        /// Turns one image into a single 800 by 1200 page PDF, uploads it, then registers the
        /// returned route for id_tipoDocumento. Each failure removes the loader before showing an
        /// alert. When an inner result has an empty Log, a generic connection message is shown
        /// instead of the Log text.
        /// </summary>
        async void SavePDF(int id_tipoDocumento, string tipoDocumento, byte[] imageFile)
        {
            Rg.Plugins.Popup.Pages.PopupPage loader = Methods.Loader();
            try
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader, true);
                PdfFixedDocument doc = new PdfFixedDocument();
                PdfPage page = doc.Pages.Add();
                page.Width = 800;
                page.Height = 1200;





                Mivoza.Pdf.Graphics.PdfJpegImage image = new Mivoza.Pdf.Graphics.PdfJpegImage(new MemoryStream(imageFile));
                // The image is drawn from the origin at the page's full width and height, so it is
                // stretched to fill the page whatever its aspect ratio.
                page.Graphics.DrawImage(image, 0, 0, page.Width, page.Height);




                MemoryStream fileDoc = new MemoryStream();

                doc.Save(fileDoc);
                byte[] fileDocSend = fileDoc.ToByteArray();

                // The upload name is Mail, an underscore and the type id. For example, Mail "m"
                // and type 3 give "m_3.pdf", so a new upload for the same type reuses that name.
                Transaction<Transaction<string>> transRoutePDF = await ApiCalls.SendDocPdf($"{_ViewModel.Mail}_{id_tipoDocumento.ToString()}.pdf", fileDocSend);
                if (!transRoutePDF.IsSuccess())
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ValleTo.Views.PopUps.PopUpAlert("Ocurrió un error al subir su documento, reintenta más tarde", ValleTo.Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true); return;
                }

                if (!transRoutePDF.Result.IsSuccess())
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);

                    if (String.IsNullOrEmpty(transRoutePDF.Result.Log))
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ValleTo.Views.PopUps.PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", ValleTo.Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                    }
                    else
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ValleTo.Views.PopUps.PopUpAlert(transRoutePDF.Result.Log, ValleTo.Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                    }

                    return;
                }

                // The route returned by the upload becomes the url registered for this document
                // type.
                Transaction<Transaction<Boolean>> transUpdateDoc = await ApiCalls.UpdateDocument(new DocumentoRepartidorSignUp
                {
                    id_tipoDocumento = id_tipoDocumento,
                    url = transRoutePDF.Result.Result
                });
                if (!transUpdateDoc.IsSuccess())
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ValleTo.Views.PopUps.PopUpAlert("Ocurrió un error al subir su documento, reintenta más tarde", ValleTo.Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true); return;
                }
                // This step is judged by the inner boolean Result rather than IsSuccess, so a
                // false value shows its Log or the generic message.
                if (!transUpdateDoc.Result.Result)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                    if (String.IsNullOrEmpty(transUpdateDoc.Result.Log))
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ValleTo.Views.PopUps.PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", ValleTo.Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                    }
                    else
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ValleTo.Views.PopUps.PopUpAlert(transUpdateDoc.Result.Log, ValleTo.Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                    }

                    return;


                }

                // The local entry is updated in place to status 1 and the "En revisión" label,
                // without fetching the list again.
                DocumentoRepartidorInfoHelper helperItem = this.listHelper.Find(d => d.id_tipoDocumento == id_tipoDocumento);
                helperItem.id_estatus = 1;
                helperItem.TextEstatus = "En revisión";
                // Documentos is cleared and then assigned a list rebuilt from listHelper, so the
                // bound list is replaced rather than edited.
                this._ViewModel.Documentos = null;
                this._ViewModel.Documentos = this._ViewModel.SetListDocumentosEdit(this.listHelper);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);


            }
            catch (Exception)
            {
                // The loader is removed only if it is still on the popup stack, because earlier
                // failure paths may already have removed it.
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);


                }
            }


        }


        void OptionsPage_Disappearing(object sender, EventArgs e)
        {
            UpdateDocAction = false;
        }

        /// <summary>
        /// Shows the rejection comment of the tapped entry. If the parameter is not a
        /// DocumentoRepartidorInfoHelper, the member access throws and the catch releases the
        /// guard.
        /// </summary>
        async void OpenComentario(object obj)
        {
            try
            {

                if (!OpenCommentAction)
                {

                    OpenCommentAction = true;
                    PopUpComentarioRechazo infoComment = new PopUpComentarioRechazo((obj as DocumentoRepartidorInfoHelper).comentarioRechazo);
                    infoComment.Disappearing += this.PageComment_Disappearing;
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(infoComment, true);


                }
            }
            catch (Exception)
            {
                OpenCommentAction = false;
            }
        }

        /// <summary>
        /// Releases the comment guard when the popup closes, so the next tap can open it again.
        /// </summary>
        void PageComment_Disappearing(object sender, EventArgs e)
        {
            OpenCommentAction = false;
        }

        void Logout(object obj)
        {
            try
            {


                if (!LogoutAction)
                {
                    LogoutAction = true;

                    
                }

            }
            catch (Exception)
            {




            }
        }

        /// <summary>
        /// Delegates to Back(null) and swallows any exception it throws.
        /// </summary>
        void Cancel(object obj)
        {
            try
            {
                this.Back(null);
            }
            catch (Exception)
            {




            }
        }

        /// <summary>
        /// _showDelete is true when a profile photo exists. Without one, the popup is skipped and
        /// the camera opens directly.
        /// </summary>
        async void PhotoOptions(object obj)
        {
            _showDelete = _ViewModel.FotoPerfil != null;

            if (!_showDelete)
            {
                OpenCamera();
                return;
            }

            // CameraOptionsAction blocks a second popup while one is open; Options_Disappearing is
            // attached to handle its closing.
            if (!CameraOptionsAction)
            {

                CameraOptionsAction = true;
                var options = new PopUpPhotoOptions(_showDelete);
                options.Disappearing += Options_Disappearing;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(options, true);
                // Option is wired after the popup has been pushed.
                options.Option += async (evento) =>
                {

                    // Each case removes the popup before acting, so OpenCamera and
                    // ShowProfilePhoto start with the popup gone. The OpenCamera, DeletePhoto and
                    // ShowProfilePhoto cases reset isPageOpen.
                    switch (evento)
                    {
                        case PopUpPhotoOptions.Evento.OpenCamera:

                            isPageOpen = false;
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(options, true);
                            OpenCamera();


                            break;

                        case PopUpPhotoOptions.Evento.OpenGallery:

                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(options, true);
                            break;
                        case PopUpPhotoOptions.Evento.DeletePhoto:
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(options, true);
                            isPageOpen = false;


                            break;
                        case PopUpPhotoOptions.Evento.ShowProfilePhoto:

                            isPageOpen = false;

                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(options, true);
                            ShowProfilePhoto();

                            break;

                    }

                };


            }

        }
        #endregion
    }
}
