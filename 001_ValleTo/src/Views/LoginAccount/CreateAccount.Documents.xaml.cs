using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FFImageLoading;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ValleTo.Methods;
using ValleTo.Models;
using static ValleTo.Models.Documents;
using ValleTo.Views.PopUps;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Mivoza.Pdf;
using Mivoza.Pdf.Graphics;

namespace ValleTo.Views.LoginAccount {
    public partial class CreateAccount : ContentPage {
        async partial void OnEditDocument(int IDtipoDocumento, byte[] imageFile) {
            var loader = Methods.Methods.Loader();
            try {
                await PopupNavigation.Instance.PushAsync(loader);
                var doc = new PdfFixedDocument();
                var page = doc.Pages.Add();
                page.Width = 800;
                page.Height = 1000;
                // imageFile must hold JPEG data for PdfJpegImage.
                var pdfImage = new PdfJpegImage(new MemoryStream(imageFile));
                // The image is stretched to fill the whole 800x1000 page, so its aspect ratio is
                // not kept.
                page.Graphics.DrawImage(pdfImage, 0, 0, page.Width, page.Height);
                var streamDoc = new MemoryStream();
                doc.Save(streamDoc);
                var imgBytes = streamDoc.ToByteArray();
                var documentName = $"{entryMail.Text.Trim()}_{IDtipoDocumento}.pdf";
                // This replaces any earlier entry for this document type, so each type keeps at
                // most one entry. When there is none, Find returns null and nothing is removed.
                documentoHelpers.Remove(documentoHelpers.Find(x => x.id == IDtipoDocumento));
                listDocumentsEdit = ViewModel.Docs;
                documentoHelpers.Add(new DocumentoHelper { id = IDtipoDocumento, nombreDocumento = documentName, arrayByteDocumento = imgBytes });
                var index = listDocumentsEdit.Find(x => x.id == IDtipoDocumento);
                index.icono = (string)Application.Current.Resources["Succes"];
                index.iconoColor = (Color)Application.Current.Resources["Green"];
                // Assigning null first, then the same list again, makes the binding see a change
                // even though the list reference is unchanged. This refreshes the icons.
                ViewModel.Docs = null;
                ViewModel.Docs = listDocumentsEdit;
                await PopupNavigation.Instance.RemovePageAsync(loader);
            } catch (Exception) {
                // The exception may come before the loader is pushed, so remove it only if it is
                // on the stack.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }
        // OnCheckAndContinuar was written for another layout of this page (first and last name,
        // cell and password entries, a validate object and MultiDataUpload, none of which this
        // page has) and nothing calls it; btnCreateAccount_Clicked is the sign-up this page runs.
#if CREATE_ACCOUNT_OTHER_LAYOUT
        async void OnCheckAndContinuar(object sender, EventArgs args) {
            var loader = Methods.Methods.Loader();
            ValleTo.Views.PopUps.PopUpConfirm pageConfirm = null;
            async void DissmissConfirm(ValleTo.Views.PopUps.PopUpConfirm.Evento ev) {
                await PopupNavigation.Instance.RemovePageAsync(pageConfirm);
                if (ev == ValleTo.Views.PopUps.PopUpConfirm.Evento.SI) {
                    await PopupNavigation.Instance.PushAsync(loader);
                    await Task.Run(() => MultiDataUpload());
                }
            }
            SignUpRepartidor signUpRepartidor = new SignUpRepartidor() {
                nombre = $"{entryFirstName.Text} {entryLastName.Text}".Trim(),
                correo = entryMail.Text.Trim(),
                celular = $"{Constants.CountryCell}{entryCell.Text}".Trim(),
                contraseña = entryPsw.Text // Should not use trim
            };
            // Navigation continues only when validation reported no message.
            if (string.IsNullOrEmpty(validate.valInfo)) {
                // Page navigation runs on the main thread.
                Device.BeginInvokeOnMainThread(async () => {
                    try {
                        await Navigation.PushAsync(new SecurityCode(signUpRepartidor.correo, signUpRepartidor.celular, false, signUpRepartidor.contraseña, signUpRepartidor.nombre));
                    } finally {
                        #region Stop loader if is alive
                        // The loader is pushed only after a "SI" confirmation, so check the stack
                        // before removing it.
                        if (PopupNavigation.Instance.PopupStack.Contains(loader))
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                        #endregion
                    }
                });
            }
        }
#endif
    }
}
