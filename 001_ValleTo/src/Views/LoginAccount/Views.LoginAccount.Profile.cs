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
    using System.Net.Http.Headers;
    using Newtonsoft.Json;
    using Plugin.Media;
    using FFImageLoading;

    // [XamlFilePath] is the one the XAML generator writes for Profile.xaml.
    public partial class Profile : ContentPage
    {
        #region Global Variables

        public ICommand LogoutCommand { get; set; }
        ICommand photo;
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

        ProfileViewModel _ViewModel;
        string[] arrayDays;

        bool VisibleInfo, VisibleHorario, VisibleDocumentos;
        bool isPageOpen;
        bool _showDelete;

        bool openComent;
        bool clickCell;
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
            this.GetContactoAdmin();



            this.rating = ValleTo.Clases.DataApplication.DataUser.MiUsuario.calificacion;


            // Suscribir al updatePhone
            this.QueryNewData();
            // The phone-update message reaches this page while it is subscribed under this
            // instance.
            MessagingCenter.Subscribe<string>(this, "updatePhone", (obj) =>
            {
                this.updateData(obj);

            });

            // Change buttton reactivar
            if (ValleTo.Clases.DataApplication.DataUser.MiUsuario.status == 2)
            {
                delAccount.Text = "Reactivar cuenta";
            }


        }


        /// <summary>
        /// If the outer call fails, the admin contact stays visible, and it is hidden only when the
        /// server reports failure. An empty or null list leaves the stored contacts unchanged.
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
        /// Guarded by UpdateDocAction so repeated taps cannot open several option popups at once. A
        /// locked document (EnabledFrame false) is only shown, never replaced. The flag is cleared
        /// on every exit path and also when the options popup disappears.
        /// </summary>
        async void UploadDocumento(object obj)
        {
            Methods.Loader();
            try
            {

                if (!UpdateDocAction)
                {
                    UpdateDocAction = true;

                    DocumentoRepartidorInfoHelper typeDoc = obj as DocumentoRepartidorInfoHelper;
                    if (typeDoc == null)
                    {
                        UpdateDocAction = false;
                        return;
                    }

                    if (!typeDoc.EnabledFrame)
                    {
                        await ShowDocument(typeDoc.tipoDocumento, typeDoc.url);
                        UpdateDocAction = false;
                        return;
                    }

                    PopUpCameraOptions optionsPage = new PopUpCameraOptions();
                    optionsPage.Animation = Methods.AnimationPageFromBottom();
                    optionsPage.Disappearing += this.OptionsPage_Disappearing;
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(optionsPage, true);

                    // Confirm is attached only after PushAsync returns, so the handler is in place
                    // before the user can choose. The popup is removed first so the camera,
                    // gallery or crop page opens over this screen and not over the popup.
                    optionsPage.Confirm += async (PopUpCameraOptions.Evento ev) =>
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(optionsPage, true);

                        if (ev == PopUpCameraOptions.Evento.OpenCamera)
                        {
                            // A null file means the capture was cancelled. Returning leaves the
                            // flag as it is, and the Disappearing handler of the options popup has
                            // already cleared it.
                            Plugin.Media.Abstractions.MediaFile file = await Methods.OpenCamera();
                            if (file == null)
                            {
                                return;
                            }
                            var dir = file.Path;

                            // The camera branch reads AlbumPath, while the gallery branch reads
                            // Path.
                            byte[] imageFile = File.ReadAllBytes(file.AlbumPath);
                            CropDocument cropDocument = new CropDocument(imageFile);
                            await Navigation.PushAsync(cropDocument);

                            // generatePDF is subscribed after PushAsync, so CropDocument must
                            // raise it only on a later user action. The crop page is removed once
                            // the upload has started, and SavePDF is async void, so it is not
                            // awaited.
                            cropDocument.generatePDF += (arrayDoc) =>
                            {
                                SavePDF(typeDoc.id_tipoDocumento, typeDoc.tipoDocumento, arrayDoc);
                                Navigation.RemovePage(cropDocument);

                            };

                            UpdateDocAction = false;

                        }
                        else
                        {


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
                UpdateDocAction = false;
            }


        }

        /// <summary>
        /// The URL is relative to the API base, and the .pdf suffix tells the viewer how to render
        /// it.
        /// </summary>
        async Task ShowDocument(String title, String url)
        {

            await this.Navigation.PushAsync(new WebViewPage(title, $"{ValleTo.Services.ApiServices.URL}/{url}", url.EndsWith(".pdf")));
            await Task.Delay(100);
        }


        // SavePDF (Profile.SavePDF.cs) builds the document's PDF with Mivoza.Pdf; while that library
        // is out of the build (issue 10) the call does nothing.
        partial void SavePDF(int id_tipoDocumento, string tipoDocumento, byte[] imageFile);


        void OptionsPage_Disappearing(object sender, EventArgs e)
        {
            UpdateDocAction = false;
        }

        async void OpenComentario(object obj)
        {
            try
            {

                if (!OpenCommentAction)
                {

                    OpenCommentAction = true;
                    // A non-helper argument throws here, and the catch resets the flag so the
                    // comment popup can be opened again.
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
        /// Clears the guard once the comment popup closes by any path.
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
        /// With no profile photo there is nothing to show or delete, so the camera opens directly
        /// and the options popup is skipped.
        /// </summary>
        async void PhotoOptions(object obj)
        {
            _showDelete = _ViewModel.FotoPerfil != null;

            if (!_showDelete)
            {
                OpenCamera();
                return;
            }

            // CameraOptionsAction keeps more than one options popup from stacking. It is expected
            // to be reset by Options_Disappearing.
            if (!CameraOptionsAction)
            {

                CameraOptionsAction = true;
                var options = new PopUpPhotoOptions(_showDelete);
                options.Disappearing += Options_Disappearing;
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(options, true);
                // Each option closes the popup before it acts, so the next page does not open
                // underneath the popup.
                options.Option += async (evento) =>
                {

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
