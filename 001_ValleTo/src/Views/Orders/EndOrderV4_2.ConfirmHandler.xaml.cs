/*
 * Handles the end-of-order confirm popup. On accept it shows a loader, asks for a customer rating,
 * and asks for a comment when the rating is 4 or less. It then sends the rating in the background.
 * If both the call and its inner result succeed, it sends the payment and finishes the order on
 * the main thread. Either failure shows an error alert with the returned log, or a connection
 * message, and removes the loader. A second method shows an abort-charge warning and returns false
 * at once.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Interface;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Mivoza.Pdf;
using Mivoza.Pdf.Graphics;
using Color = Xamarin.Forms.Color;

namespace ValleTo.Views.Orders
{
    public partial class EndOrderV4_2 : ContentPage
    {
        private async void PopUpConfirm_btn_Evento(Views.PopUps.PopUpConfirm.Evento ev)
        {
            // The confirm popup is removed first, so choices other than Aceptar simply close it.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(popUpConfirm, true);
            if (ev == Views.PopUps.PopUpConfirm.Evento.Aceptar)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader, true);
                var comentario = await new PopUps.PopUpCustomerRating().ShowDialog();
                int? calificacion = null;
                // A null rating from the dialog becomes 0, which then falls into the comment
                // branch below.
                calificacion = comentario;
                if (!calificacion.HasValue)
                    calificacion = 0;
                string coment = "";
                // Example: a rating of 5 skips the comment dialog and sends an empty comment,
                // while 0 through 4 ask for one.
                if (calificacion <= 4)
                {
                     coment = await new PopUps.PopUpCustomerComent().ShowDialog();
                }
                // Since coment starts as "", only the comment dialog can make it null; that
                // cancels the flow, removes the loader, and sends nothing.
                if (coment == null)
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader, true);
                    return;
                }
                var calificacionfinal = new Models.Calificaciones.Calificacion()
                {
                    clienteCalificacion = calificacion.Value,
                    comentario = coment,
                    id_pedido = afs.Pedido.ID,
                    id_sucursal = afs.Pedido.id_sucursal
                };
                // Not awaited, so the handler returns while the rating call runs on a thread-pool
                // thread; on success the loader is not removed here.
                Task.Run(async () =>
                {
                    var result = await ApiCalls.SendRateOrder(calificacionfinal);
                    // Failure is checked at two levels, the call itself and then its inner Result,
                    // each showing its own Log or the generic message.
                    if (!result.IsSuccess())
                    {
                        if (string.IsNullOrEmpty(result.Log))
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                        else
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert(result.Log, PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                    }
                    else
                    {
                        if (!result.Result.IsSuccess())
                        {
                            if (string.IsNullOrEmpty(result.Result.Log))
                                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                            else
                                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert(result.Result.Log, PopUps.PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(loader, true);
                        }
                        else
                        {
                            // Payment is sent only after the rating is accepted, and
                            // ContinueAction is cleared before finishing.
                            if (await afs.SendPaymenthOrder())
                            {
                                afs.ContinueAction = false;
                                // Marshals ServerFinishOrder onto the UI thread, because this code
                                // runs inside Task.Run.
                                Device.BeginInvokeOnMainThread(ServerFinishOrder);
                            }
                        }
                    }
                });
            }
        }
        private bool PopSubAlert_Evento()
        {
            var alert = new PopUps.PopUpAlert("¿Estas seguro que quieres abortar el cobro? Si confirmas esto puedes dañar tu reputación.", PopUps.PopUpAlert.TypeAlert.ERROR, "Aceptar", "Cancelar");
            alert.btn_Evento1 += () =>
            {
                // The alert is removed only if it is still on the popup stack.
                if (PopupNavigation.Instance.PopupStack.Contains(alert))
                {
                    PopupNavigation.Instance.RemovePageAsync(alert, true);
                }
                return false;
            };
            PopupNavigation.Instance.PushAsync(alert, true);
            // Returns false right away, before the alert is answered, since the push is not
            // awaited.
            return false;
        }
    }
}
