using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Models;
using ValleTo.Models.Calificaciones;
using ValleTo.Models.Servicio;
using ValleTo.Views.PopUps;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.Orders
{
	public partial class EndOrderV4_2 : ContentPage
	{
		/// <summary>
		/// The sender argument is ignored; any notification reloads the whole chat for the current
		/// service.
		/// </summary>
		private void OnServiceChatNotification(string sender)
		{
			DownloadChatInformation((int)ServicioInfo.id_servicio, ServicioInfo.id_tipo_servicio);
		}

		/// <summary>
		/// The order path always passes type 1, while the service path passes the service's own
		/// type.
		/// </summary>
		private void OnOrderChatNotification(string sender)
		{
			DownloadChatInformation(Pedido.ID, 1);
		}
	}
}
