/*
 * A Xamarin.Forms sign-up page that gathers name, mail, phone, password, a branch code, a profile
 * photo, a vehicle choice and one image per required document. The constructor selects vehicle 4,
 * binds a CreateAccountViewModel and loads the document list in the background behind a loader
 * popup. Tapping a vehicle swaps the document list and the highlighted frame. Photo actions open a
 * bottom options popup: profile images are kept as bytes in photoPerfil, while document images go
 * to a CropDocument page whose generatePDF event hands the result to OnEditDocument. Flags such as
 * OpenCameraAction, OpenCameraDocAction and ValidateCodeAction make a repeated tap do nothing
 * while the same flow is already open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using LeoJHarris.FormsPlugin.Abstractions;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Helpers;
using ValleTo.Methods;
using ValleTo.Services;
using static ValleTo.Models.Documents;
using ValleTo.ViewModels;
using ValleTo.Views.Documents;
using ValleTo.Views.Home;
using ValleTo.Views.PopUps;
using Xamarin.Forms.Internals;

namespace ValleTo.Views.LoginAccount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CreateAccount : ContentPage
    {
        #region Commands

        /// <summary>
        /// Each command is created on the first get and cached in its backing field, so every
        /// binding that reads the property receives the same instance.
        /// </summary>
        public ICommand OpenCameraCommand
        {
            get { return openCameraCommand ?? (openCameraCommand = new Command(OpenCamera)); }
        }
        /// <summary>
        /// The command parameter is expected to be a TipoDocumentoInfo, because
        /// OpenCameraComprobante casts it to that type to know which document the image belongs to.
        /// </summary>
        public ICommand OpenCameraScanComprobante
        {
            get { return openCameraScanComprobante ?? (openCameraScanComprobante = new Command(OpenCameraComprobante)); }
        }

        public ICommand BicicletaCommand
        {
            get { return bicicletaCommand ?? (bicicletaCommand = new Command(BicicletaTapped)); }
        }

        public ICommand MotocicletaCommand
        {
            get { return motocicletaCommand ?? (motocicletaCommand = new Command(MotoTapped)); }
        }

        public ICommand CarroCommand
        {
            get { return carroCommand ?? (carroCommand = new Command(CarroTapped)); }
        }

        #endregion

        #region Variables
        private ICommand openCameraCommand, openCameraScanComprobante, bicicletaCommand, motocicletaCommand, carroCommand;

        /// <summary>
        /// havePhoto and photoPerfil are set together once a profile image has been read from the
        /// camera or the gallery.
        /// </summary>
        bool havePhoto;
        byte[] photoPerfil;
        bool CancelAction;
        /// <summary>
        /// Busy flags: each one is set when its flow starts and cleared on every exit path,
        /// including the catch blocks and the popup Disappearing handlers, so the same flow cannot
        /// run twice at once.
        /// </summary>
        bool OpenCameraAction;
        bool OpenCameraDocAction;
        bool ContinueAction;
        bool ValidateCodeAction;
        /// <summary>
        /// Holds 3, 4 or 5, as set by BicicletaTapped, MotoTapped and CarroTapped, and is passed to
        /// GetDocumentsByVehicle; OpenCameraComprobante rejects -1 as no selection.
        /// </summary>
        int idVehiculoSelected;
        /// <summary>
        /// Replaced with an empty list every time the vehicle changes, so entries kept for one
        /// vehicle do not carry over to another.
        /// </summary>
        List<DocumentoHelper> documentoHelpers;
        
        List<TipoDocumentoInfo> listDocumentsEdit;

        CreateAccountViewModel ViewModel;
        /// <summary>
        /// Taken from App.TimerHelper in the constructor, so this page shares the application's
        /// instance.
        /// </summary>
        TimerHelper TimerHelper;
        #endregion

        #region Constructor
        public CreateAccount()
        {
            // The default vehicle is set before the view model is created so the first
            // GetDocumentsByVehicle call below already uses it; 4 is the same id that MotoTapped
            // sets.
            idVehiculoSelected = 4;
            InitializeComponent();
            BindingContext = ViewModel = new CreateAccountViewModel(); 
            // Fills Docs synchronously so the bound list has items before the background load
            // below finishes.
            ViewModel.Docs = ViewModel.GetDocumentsByVehicle(idVehiculoSelected);
            this.SetIPhoneSafeArea();
            this.TimerHelper = App.TimerHelper;
            documentoHelpers = new List<DocumentoHelper>(); 
            // Not awaited: the constructor returns at once, and the loader popup covers the page
            // until GetDocumentos completes or fails.
            Task.Run(async () => 
            {
                PopupPage loader = Methods.Methods.Loader();
                try
                {
                    await PopupNavigation.Instance.PushAsync(loader);
                    
                    var docs = await ViewModel.GetDocumentos();
                    // Docs is cleared before the fetched list is assigned, the same
                    // null-then-assign order used by each vehicle handler.
                    ViewModel.Docs = null;
                    ViewModel.Docs = docs;  
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
                catch (Exception e)
                {
                    // The exception may be raised before the loader is pushed or after it is
                    // removed, so the loader is removed only if it is still on the popup stack.
                    if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                    }
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al cargar los documentos, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                }
                
            });
            // The items of stackDocumentos are drawn with the template built by
            // CreateDocumentTypeTemplate, one item per entry of the bound document list.
            BindableLayout.SetItemTemplate(stackDocumentos, CreateDocumentTypeTemplate());
            KeyboardActions();
        }

        /// <summary>
        /// Chains the form so that the return key moves focus from name to mail, then phone, then
        /// password, then the branch code; the branch-code entry keeps its default return key
        /// because it is the last field.
        /// </summary>
        private void KeyboardActions()
        {
            entryName.NextEntry = entryMail;
            entryMail.NextEntry = phone.Entry;
            phone.Entry.NextEntry = entryPass;
            entryPass.NextEntry = entryCodeSucursal;
            
            entryName.ReturnKeyType = ReturnKeyTypes.Next;
            entryMail.ReturnKeyType = ReturnKeyTypes.Next;
            phone.Entry.ReturnKeyType = ReturnKeyTypes.Next;
            entryPass.ReturnKeyType = ReturnKeyTypes.Next;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Lets the user choose between the camera and the gallery, then shows the chosen picture
        /// as the profile photo and keeps its bytes in photoPerfil.
        /// </summary>
        private async void OpenCamera(object obj)
        {
            var loader = Methods.Methods.Loader();
            try
            {
                if (!OpenCameraAction)
                {
                    OpenCameraAction = true;

                    var optionsPage = new PopUpCameraOptions();
                    optionsPage.Animation = Methods.Methods.AnimationPageFromBottom();
                    // Closing the options popup without choosing anything clears the flag through
                    // this handler, so the command works again on the next tap.
                    optionsPage.Disappearing += OptionsPage_Disappearing;
                    await PopupNavigation.Instance.PushAsync(optionsPage);
                    // The handler removes the options popup first, which also fires Disappearing
                    // and clears OpenCameraAction before the camera or gallery opens.
                    optionsPage.Confirm += async (ev) =>
                    {
                        await PopupNavigation.Instance.RemovePageAsync(optionsPage);

                        if (ev == PopUpCameraOptions.Evento.Camara) //camara
                        {
                            MediaFile file = await Methods.Methods.OpenCamera();
                            if (file == null)
                            {
                                OpenCameraAction = false;
                                return;
                            }

                            var path = file.Path;    
                            // The bytes are read once, and the stream factory wraps the same array
                            // in a new MemoryStream on each call, so the image can be loaded again
                            // without reopening the file.
                            byte[] im = File.ReadAllBytes(file.Path);

                            var img = ImageSource.FromStream(() =>
                            {
                                return new MemoryStream(im);
                            });


                            havePhoto = true;
                            photoPerfil = im;
                            framePhoto.IsVisible = true;
                            imgPerfil.Source = img;
                            iconPhoto.IsVisible = false;
                            OpenCameraAction = false;
                        }
                        else //galeria
                        {
                            // When the gallery returns no file, nothing is changed; the flag was
                            // already cleared by the Disappearing handler when the options popup
                            // was removed.
                            MediaFile file = await Methods.Methods.OpenGallery();
                            if (file != null)
                            {
                                havePhoto = true;
                                // The bytes are copied into photoPerfil before the display stream
                                // is taken, so the stored photo does not depend on the MediaFile
                                // that the stream factory disposes.
                                photoPerfil = File.ReadAllBytes(file.Path);
                                framePhoto.IsVisible = true;
                                imgPerfil.Source = ImageSource.FromStream(() =>
                                {
                                    var stream = file.GetStream();
                                    file.Dispose();
                                    return stream;
                                });
                                iconPhoto.IsVisible = false;
                                OpenCameraAction = false;
                            }

                        }
                    };
                }
            }
            catch (Exception e)
            {
                OpenCameraAction = false;
            }
        }

        private void OptionsPage_Disappearing(object sender, EventArgs e)
        {
            OpenCameraAction = false;
        }

        /// <summary>
        /// Takes a picture or gallery image for one document type, sends it to CropDocument for
        /// cropping, and passes the generated bytes with that document's id to OnEditDocument.
        /// </summary>
        async void OpenCameraComprobante(object obj)
        {
            PopupPage loader = Methods.Methods.Loader();
            try
            {
                if (!OpenCameraDocAction)
                {
                    OpenCameraDocAction = true;
                    // A value of -1 means no vehicle is chosen; the user is told to pick one and
                    // the flag is cleared so the tap can be retried.
                    if (idVehiculoSelected.Equals(-1))
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Por favor selecciona un vehículo para tus repartos", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        OpenCameraDocAction = false;
                        return;
                    }
                    
                    // Only the mail field is checked here to decide whether the earlier fields
                    // have been filled in.
                    if (string.IsNullOrWhiteSpace(entryMail.Text))
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Debes llenar primero los campos anteriores", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        OpenCameraDocAction = false;
                        return;
                    }

                    // Captured by the generatePDF handlers below, so each cropped result is
                    // matched to the document that was tapped.
                    TipoDocumentoInfo tipoDocumentoSelected = (obj as TipoDocumentoInfo);
                    var optionsPage = new PopUpCameraOptions();

                    optionsPage.Animation = Methods.Methods.AnimationPageFromBottom();
                    optionsPage.Disappearing += OptionsPage_Disappearing1;
                    await PopupNavigation.Instance.PushAsync(optionsPage);
                    optionsPage.Confirm += async (ev) =>
                    {
                        await PopupNavigation.Instance.RemovePageAsync(optionsPage);
                        if (ev == PopUpCameraOptions.Evento.Camara) //camara
                        {
                            // On the camera path the loader stays up while the camera is open and
                            // is removed whether or not a file comes back.
                            await PopupNavigation.Instance.PushAsync(loader);
                            MediaFile file = await Methods.Methods.OpenCamera();
                            if (file == null)
                            {
                                OpenCameraDocAction = false;
                                PopupNavigation.Instance.RemovePageAsync(loader);
                                return;
                            }

                            var path = file.Path;
                            byte[] im = File.ReadAllBytes(file.Path);
                            // The crop page receives the raw image bytes; its generatePDF event
                            // delivers the finished document, which is then linked to
                            // tipoDocumentoSelected.id.
                            CropDocument cropDocument = new CropDocument(im);
                            PopupNavigation.Instance.RemovePageAsync(loader);
                            await Navigation.PushAsync(cropDocument);
                            cropDocument.generatePDF += (arrayDoc) =>
                            {
                                OnEditDocument(tipoDocumentoSelected.id, arrayDoc);
                            };
                           
                        }
                        else //galeria
                        {
                            MediaFile file = await Methods.Methods.OpenGallery();
                            if (file != null)
                            {
                                byte[] im = File.ReadAllBytes(file.Path);
                                CropDocument cropDocument = new CropDocument(im);
                                await Navigation.PushAsync(cropDocument);
                                cropDocument.generatePDF += (arrayDoc) =>
                                {
                                    OnEditDocument(tipoDocumentoSelected.id, arrayDoc);
                                };                                
                            }
                        }
                    };
                    // The flag is cleared as soon as the Confirm handler is attached, so the guard
                    // covers only the checks and the pushing of the options popup, not the later
                    // camera and crop steps.
                    OpenCameraDocAction = false;
                }
            }
            catch (Exception e)
            {
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    PopupNavigation.Instance.RemovePageAsync(loader);
                }
                OpenCameraDocAction = false;
            }
        }

        /// <summary>
        /// Clears the document-flow flag when the options popup closes, whether the user chose an
        /// option or dismissed it.
        /// </summary>
        private void OptionsPage_Disappearing1(object sender, EventArgs e)
        {
            OpenCameraDocAction = false;
        }
        
        /// <summary>
        /// Selects vehicle 3: resets the document helpers, reloads the documents for that vehicle,
        /// shows the bicycle frame in the Green resource with white text, and returns the
        /// motorcycle and car frames to BackgroundChat, Gray and NavyBlue. Any exception, such as a
        /// missing resource key, is swallowed.
        /// </summary>
        private void BicicletaTapped(object obj)
        {
            try
            {
                idVehiculoSelected = 3;
                documentoHelpers = new List<DocumentoHelper>();
                ViewModel.Docs = null; 
                ViewModel.Docs = ViewModel.GetDocumentsByVehicle(idVehiculoSelected);
                frameBici.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["Green"];
                iconBici.TextColor = Color.White;
                lblBici.TextColor = Color.White;
                frameBici.BorderColor = Color.Transparent;

                frameMoto.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["BackgroundChat"];
                frameMoto.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["Gray"];
                iconMoto.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["NavyBlue"];
                lblMoto.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["Gray"];

                frameCarro.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["BackgroundChat"];
                frameCarro.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["Gray"];
                iconCarro.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["NavyBlue"];
                lblCarro.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["Gray"];
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Same steps as BicicletaTapped for vehicle 4, with the motorcycle frame highlighted;
        /// there is no try block here, so an exception reaches the caller.
        /// </summary>
        private void MotoTapped(object obj)
        {
            idVehiculoSelected = 4;
            documentoHelpers = new List<DocumentoHelper>();
            ViewModel.Docs = null; 
            ViewModel.Docs = ViewModel.GetDocumentsByVehicle(idVehiculoSelected);
            frameMoto.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["Green"];
            iconMoto.TextColor = Color.White;
            lblMoto.TextColor = Color.White;
            frameMoto.BorderColor = Color.Transparent;
            
            frameBici.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["BackgroundChat"];
            frameBici.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["Gray"];
            iconBici.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["NavyBlue"];
            lblBici.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["Gray"];

            frameCarro.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["BackgroundChat"];
            frameCarro.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["Gray"];
            iconCarro.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["NavyBlue"];
            lblCarro.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["Gray"];

        }

        /// <summary>
        /// Same steps for vehicle 5 with the car frame highlighted; Docs is cleared before the
        /// helpers are reset, and the order of those two steps makes no difference here.
        /// </summary>
        private void CarroTapped(object obj)
        {
            idVehiculoSelected = 5;
            ViewModel.Docs = null; 
            documentoHelpers = new List<DocumentoHelper>();
            ViewModel.Docs = ViewModel.GetDocumentsByVehicle(idVehiculoSelected);
            frameCarro.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["Green"];
            iconCarro.TextColor = Color.White;
            lblCarro.TextColor = Color.White;
            frameCarro.BorderColor = Color.Transparent;

            frameBici.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["BackgroundChat"];
            frameBici.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["Gray"];
            iconBici.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["NavyBlue"];
            lblBici.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["Gray"];

            frameMoto.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["BackgroundChat"];
            frameMoto.BorderColor = (Color)Xamarin.Forms.Application.Current.Resources["Gray"];
            iconMoto.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["NavyBlue"];
            lblMoto.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["Gray"];
        }

        /// <summary>
        /// Toggles whether the password is hidden and updates the tapped label's icon: Eye when the
        /// text is hidden, Eye_Blocked when it is shown. sender must be a Label, or the catch
        /// swallows the failure.
        /// </summary>
        void Password_Tapped(object sender, EventArgs e)
        {
            try
            {
                var label = sender as Label;
                entryPass.IsPassword = !entryPass.IsPassword;
                if (entryPass.IsPassword)
                {
                    label.Text = Xamarin.Forms.Application.Current.Resources["Eye"].ToString();
                }
                else
                {
                    label.Text = Xamarin.Forms.Application.Current.Resources["Eye_Blocked"].ToString();

                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Checks the branch code on the client, sends it to ApiCalls.ValidateCodeSucursal, and
        /// reports the server's answer in an alert; the loader is removed before every alert.
        /// </summary>
        async void ValidateCode_Tapped(object sender, EventArgs e)
        {
            var loader = Methods.Methods.Loader();

            try
            {
                if (!ValidateCodeAction)
                {
                    ValidateCodeAction = true;
                    var label = sender as Label;
                    
                    if (string.IsNullOrWhiteSpace(entryCodeSucursal.Text))
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ingresa un código de sucursal", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        ValidateCodeAction = false;
                        return;
                    }
                    
                    // Codes shorter than 5 characters are rejected here; a code of 5 or more
                    // characters is sent to the server.
                    if (entryCodeSucursal.Text.Length < 5)
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("El código de sucursal debe ser de 5 caracteres", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        ValidateCodeAction = false;
                        return;
                    }
                    
                    await PopupNavigation.Instance.PushAsync(loader);
                    var transValidateCode = await ApiCalls.ValidateCodeSucursal(entryCodeSucursal.Text);
                    // IsSuccess covers the call itself: a failed call gives a generic retry
                    // message, while a completed call is then judged by Result.Result.
                    if (!transValidateCode.IsSuccess())
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al validar el código de la sucursal, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        ValidateCodeAction = false;
                        return;
                    }

                    if (!transValidateCode.Result.Result)
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        // When the server rejects the code without a Log message, a connection
                        // message is shown instead of an empty alert.
                        if (string.IsNullOrEmpty(transValidateCode.Result.Log))
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        }
                        else
                        {
                           await PopupNavigation.Instance.PushAsync(new PopUpAlert(transValidateCode.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        }

                        ValidateCodeAction = false;
                        return;
                    }

                    // On acceptance the server's Log text is shown as a success alert.
                    if (transValidateCode.Result.Result)
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(transValidateCode.Result.Log, PopUpAlert.TypeAlert.SUCCESS, "Cerrar"));
                        ValidateCodeAction = false;
                        return;
                    }

                    ValidateCodeAction = false;
                }
            }
            catch (Exception exception) 
            {
                // Removes the loader only if it is still showing, because the exception may come
                // from the push itself or after a removal.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }

                ValidateCodeAction = false;
            }
        }

        /// <summary>
        /// Opens the terms and conditions page in the device's external browser; a failure to open
        /// it is ignored.
        /// </summary>
        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                await Browser.OpenAsync("https://www.terms.example/MarcaBlanca/terminos-y-condiciones.html", BrowserLaunchMode.External);
            }
            catch (Exception exception)
            {

            }
        }
        
        /// <summary>
        /// Opens a second legal page, the one anchored to the delivery-person section, in the
        /// external browser; errors are ignored as in the handler above.
        /// </summary>
        private async void TapGestureRecognizer_Tapped_1(object sender, EventArgs e)
        {
            try
            {
                await Browser.OpenAsync("http://terms.example/legales.html#repartidor", BrowserLaunchMode.External);
            }
            catch (Exception exception)
            {

            }
        }
    }

    #endregion
}
