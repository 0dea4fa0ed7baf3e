/*
 * Handles the end of a delivery on this page: chat notifications reload the chat for the current
 * order or favor, and a finished order or favor has the driver rate the client before the page
 * closes. GoToOrderFinish and GoToServiceFinish differ only in the rating request they hand to
 * RateClientAndClose, which runs the popups, sends the rating, reports any failure and then calls
 * CloseFinished.
 */
using System;
using Rg.Plugins.Popup.Services;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Models;
using ValleTo.Models.Calificaciones;
using static ValleTo.Models.Servicio;
using ValleTo.Views.PopUps;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.Orders
{
	public partial class EndOrderV4_2 : ContentPage
	{
		private void OnServiceChatNotification(string sender)
		{
			DownloadChatInformation((int)ServicioInfo.id_servicio, ServicioInfo.id_tipo_servicio);
		}

		private void OnOrderChatNotification(string sender)
		{
			// Order chats pass a fixed type of 1, where the favor handler passes the service's own
			// type.
			DownloadChatInformation(Pedido.ID, 1);
		}

		/// <summary>
		/// Runs once the order is paid: the driver rates the client, then the page closes.
		/// </summary>
		private void GoToOrderFinish(int idOrder)
		{
			RateClientAndClose(idOrder, "Pedido finalizado correctamente", "GoToOrderFinish", (calificacion, coment) => ApiCalls.SendRateOrder(new Calificacion()
			{
				clienteCalificacion = calificacion,
				comentario = coment,
				id_pedido = idOrder,
				id_sucursal = Pedido.id_sucursal
			}));
		}

		/// <summary>
		/// The favor's counterpart of GoToOrderFinish.
		/// </summary>
		private void GoToServiceFinish(int idService)
		{
			RateClientAndClose(idService, "Favor finalizado correctamente", "GoToServiceFinish", (calificacion, coment) => ApiCalls.SendRateService(new CalificacionRepartidorACliente()
			{
				Calificacion = calificacion,
				comentario = coment,
				idServicio = idService,
				tipoServicio = IdTipoServicio
			}));
		}

		/// <summary>
		/// The rating step of GoToOrderFinish and GoToServiceFinish: a comment is asked for ratings of 4 or below; a
		/// dismissed rating counts as 0, a dismissed comment sends no rating.
		/// </summary>
		private async void RateClientAndClose(int id, string message, string method, Func<int, string, System.Threading.Tasks.Task<Transaction<Transaction<bool>>>> sendRate)
		{
			try
			{
				int? calificacion = await new PopUpCustomerRating().ShowDialog();
				if (!calificacion.HasValue)
					calificacion = 0;
				string coment = "";
				// For example, a rating of 5 skips the comment popup and sends an empty comment,
				// while a dismissed rating becomes 0 and so asks for a comment.
				if (calificacion <= 4)
					coment = await new PopUpCustomerComent().ShowDialog();
				if (coment != null)
				{
					var result = await sendRate(calificacion.Value, coment);
					await ShowRateError(result);
				}
				// The page closes whether or not a rating was sent.
				CloseFinished(id, message);
			}
			catch (Exception ex)
			{
				// If the popups or the request throw, the error is logged and CloseFinished is
				// never reached, so the page stays open.
				ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "EndOrderV4_2", method));
			}
		}

		private async System.Threading.Tasks.Task ShowRateError(Transaction<Transaction<bool>> result)
		{
			// The outer result is checked before the inner one, and only the first failure is
			// shown: its log, or a connection message if the log is empty.
			if (!result.IsSuccess())
				await PopupNavigation.Instance.PushAsync(new PopUpAlert(string.IsNullOrEmpty(result.Log) ? "Verifique su conexión de internet y vuelva a intentarlo." : result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
			else if (!result.Result.IsSuccess())
				await PopupNavigation.Instance.PushAsync(new PopUpAlert(string.IsNullOrEmpty(result.Result.Log) ? "Verifique su conexión de internet y vuelva a intentarlo." : result.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
		}

		private async void CloseFinished(int id, string message)
		{
			ContinueAction = false;
			// The route is removed by its id as a string before the page leaves the stack, and the
			// success alert appears after that.
			MessagingCenter.Send(id.ToString(), "RemoveRouteByID");
			Navigation.RemovePage(this);
			await PopupNavigation.Instance.PushAsync(new PopUpAlert(message, PopUpAlert.TypeAlert.SUCCESS, "Cerrar"), true);
		}
	}
}
