namespace ValleTo.Views.LoginAccount
{
    using System;
    using System.IO;
    using System.Linq;
    using ValleTo.Clases;
    using ValleTo.Controllers;
    using ValleTo.Methods;
    using ValleTo.Models;
    using static ValleTo.Models.Documents;
    using FFImageLoading;
    using Mivoza.Pdf;

    public partial class Profile
    {
        /// <summary>
        /// Builds a one-page 800x1200 PDF with the cropped JPEG stretched to fill the page, uploads
        /// it, then links its returned route to the document type. The loader popup is removed on
        /// every result path.
        /// </summary>
        async partial void SavePDF(int id_tipoDocumento, string tipoDocumento, byte[] imageFile)
        {
            Rg.Plugins.Popup.Pages.PopupPage loader = Methods.Loader();
            try
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader, true);
                PdfFixedDocument doc = new PdfFixedDocument();
                PdfPage page = doc.Pages.Add();
                page.Width = 800;
                page.Height = 1200;





                // The bytes must be JPEG data, because PdfJpegImage does not convert other
                // formats. The image is drawn from (0,0) at the full page size, so the aspect
                // ratio is not kept.
                Mivoza.Pdf.Graphics.PdfJpegImage image = new Mivoza.Pdf.Graphics.PdfJpegImage(new MemoryStream(imageFile));
                page.Graphics.DrawImage(image, 0, 0, page.Width, page.Height);




                MemoryStream fileDoc = new MemoryStream();

                doc.Save(fileDoc);
                byte[] fileDocSend = fileDoc.ToByteArray();

                Transaction<Transaction<string>> transRoutePDF = await ApiCalls.SendDocPdf($"{_ViewModel.Mail}_{id_tipoDocumento.ToString()}.pdf", fileDocSend);
                // The outer transaction reports transport failure and the inner one reports the
                // server result. Each level shows its own alert.
                if (!transRoutePDF.IsSuccess())
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new ValleTo.Views.PopUps.PopUpAlert("Ocurrió un error al subir su documento, reintenta más tarde", ValleTo.Views.PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true); return;
                }

                if (!transRoutePDF.Result.IsSuccess())
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);

                    // When the server sends no log text, a generic connection message is shown in
                    // its place.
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

                // Runs only after the upload succeeds. The stored URL is the route the upload call
                // returned, not the local file name.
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

                // The local list is updated without reloading from the server. Documentos is set
                // to null first so the binding sees a new value and redraws. If listHelper has no
                // entry for this type, Find returns null and the exception is caught below.
                DocumentoRepartidorInfoHelper helperItem = this.listHelper.Find(d => d.id_tipoDocumento == id_tipoDocumento);
                helperItem.id_estatus = 1;
                helperItem.TextEstatus = "En revisión";
                this._ViewModel.Documentos = null;
                this._ViewModel.Documentos = this._ViewModel.SetListDocumentosEdit(this.listHelper);
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);


            }
            catch (Exception)
            {
                // The loader is removed only if it is still on the stack, because the failure may
                // happen before the push or after the removal.
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);


                }
            }


        }
    }
}
