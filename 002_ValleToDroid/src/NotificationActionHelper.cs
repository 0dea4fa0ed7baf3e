using System;
using System.Collections.Generic;
using System.Linq;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Models.Chat;
using ValleTo.Views.Chats;
using ValleTo.Views.Home;
using Xamarin.Forms;

namespace ValleTo.Droid
{
    /// <summary>
    /// Opens the page a tapped push notification is about, from what MainActivity copied out of
    /// its extras into App. App.CodePage (the payload's tipoNotificacion): "1" the order App.IdPedido
    /// on HomeV4_2, "2" the next-orders list (NextOrdersv4_2), "3" the chat App.IdChat (without one, the
    /// chats of the order App.IdPedido; App.TipoChat). Built after the saved session signs in (App.NotificationEvent)
    /// or, with the app open, when the tap arrives (OnNewIntent).
    /// </summary>
    public class NotificationActionHelper
    {
        public const string ORDER = "1";
        public const string NEXT_ORDERS = "2";
        public const string CHAT = "3";

        public NotificationActionHelper()
        {
            // After the caller is done (SplashScreen removes itself once the event has run).
            Device.BeginInvokeOnMainThread(OpenPage);
        }

        async void OpenPage()
        {
            try
            {
                var codePage = App.CodePage;
                if (codePage == null && !App.NotificationAction)
                    return;
                var idSucursal = App.IdSucursal;
                var idChat = App.IdChat;
                // Handled once: a later tap or start without notification changes nothing.
                App.CodePage = null;
                App.NotificationAction = false;
                App.IdSucursal = Guid.Empty;
                App.IdChat = 0;

                // A notification for another branch than the signed-in driver's is not opened.
                if (DataApplication.DataUser?.MiUsuario == null ||
                    (idSucursal != Guid.Empty && idSucursal != DataApplication.DataUser.MiUsuario.id_sucursal))
                    return;

                // Back to the home page: the notification's page opens on top of it.
                App.CloseAllPopUp();
                App.CloseAllPages(new List<Type>() { typeof(HomeV4_2) });

                switch (codePage)
                {
                    case ORDER:
                        DataApplication.orderHelper = new Models.OrdersUI.OrderHelperHome() { idOrder = App.IdPedido, idTipoServicio = App.TipoServicio };
                        App.Page = "Home";
                        MessagingCenter.Send("NotificationActionHelper", "RefreshOrders");
                        break;
                    case NEXT_ORDERS:
                        MessagingCenter.Send("NotificationActionHelper", "OpenNextList");
                        break;
                    case CHAT:
                        int idOrder = App.IdPedido, tipoServicio = App.TipoServicio;
                        // The chat the push names gives its order (App.IdPedido may be an earlier push's).
                        if (idChat != 0)
                        {
                            var transList = await ApiCalls.GetChatList();
                            var named = transList.IsSuccess() && transList.Result.IsSuccess() ? transList.Result.Result?.FirstOrDefault(c => c.ID == idChat) : null;
                            if (named != null)
                            {
                                tipoServicio = named.id_tipo_servicio ?? tipoServicio;
                                idOrder = (int)(tipoServicio == 1 ? named.id_pedido : named.id_servicio);
                            }
                        }
                        var transChats = await ApiCalls.GetChatsByIdOrder(idOrder, tipoServicio);
                        if (!transChats.IsSuccess() || !transChats.Result.IsSuccess() || transChats.Result.Result == null)
                            return;
                        var chats = transChats.Result.Result;
                        var negocio = chats.FirstOrDefault(c => c.tipoChat == 1);
                        var reparto = chats.FirstOrDefault(c => c.tipoChat == 2);
                        var chatUI = new ChatListUI()
                        {
                            IdOrder = idOrder,
                            IDChatNegocio = negocio?.ID ?? 0,
                            IDChatReparto = reparto?.ID ?? 0,
                            IntegrantesNegocio = negocio?.Integrantes,
                            IntegrantesReparto = reparto?.Integrantes,
                            TypeChatNotification = chats.FirstOrDefault(c => c.ID == idChat)?.tipoChat ?? App.TipoChat
                        };
                        await Application.Current.MainPage.Navigation.PushAsync(new ChatAndroid(chatUI));
                        break;
                }
            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "NotificationActionHelper", "OpenPage"));
            }
        }
    }
}
