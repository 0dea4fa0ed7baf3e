/*
 * Turns the server's flat chat list into one row per order or favor. Chats are grouped by their
 * order or service id. For each group, the newest last message and the sum of unread counts are
 * picked. The rows then replace Chats in one assignment, so the bound list refreshes once.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Models.Chat;

namespace ValleTo.ViewModels
{
    /// <summary>
    /// The chats of the driver's current orders, one row per order, for ChatList.
    /// </summary>
    public class ChatListViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<ChatListUI> chats = new ObservableCollection<ChatListUI>();
        /// <summary>
        /// The setter raises PropertyChanged, so assigning a new collection is how the list
        /// refreshes.
        /// </summary>
        public ObservableCollection<ChatListUI> Chats { get => chats; set { chats = value; OnPropertyChange(); } }

        /// <summary>
        /// Downloads the chats and groups them per order (per service for favors), as
        /// EndOrderV4_2 does: tipoChat 1 is the client chat, 2 the administrator chat.
        /// </summary>
        public async void GetInfoChats()
        {
            try
            {
                var transChats = await ApiCalls.GetChatList();
                // Both levels must succeed: the outer Transaction is the HTTP answer, and the
                // inner one is the server's own result.
                if (!transChats.IsSuccess() || !transChats.Result.IsSuccess() || transChats.Result.Result == null)
                    return;

                // Orders (id_tipo_servicio 1) group by id_pedido, and favors group by id_servicio.
                // For example, the client and administrator chats of order 57 fall into one group
                // with key 57. The key is nullable, so a null id makes group.Key.Value throw,
                // which ends in the catch and leaves Chats unchanged.
                var rows = transChats.Result.Result
                    .GroupBy(c => c.id_tipo_servicio.Equals(1) ? c.id_pedido : c.id_servicio)
                    .Select(group =>
                    {
                        // If a chat of either type is missing, its ID becomes 0 and its members
                        // null.
                        var negocio = group.FirstOrDefault(c => c.tipoChat == 1);
                        var reparto = group.FirstOrDefault(c => c.tipoChat == 2);
                        var last = group.Where(c => c.ultimoMensaje != null).Select(c => c.ultimoMensaje)
                            .OrderByDescending(m => m.fechaCreacion).FirstOrDefault();
                        var nuevos = group.Sum(c => c.mensajesNuevos);
                        // A photo message has empty text and at least one file. When files is null
                        // the comparison is false, so the message counts as text.
                        var isFoto = last != null && string.IsNullOrEmpty(last.mensaje) && last.files?.Count > 0;
                        return new ChatListUI()
                        {
                            IdOrder = (int)group.Key.Value,
                            IDChatNegocio = negocio?.ID ?? 0,
                            IDChatReparto = reparto?.ID ?? 0,
                            IntegrantesNegocio = negocio?.Integrantes,
                            IntegrantesReparto = reparto?.Integrantes,
                            TypeChatNotification = 1,
                            PhotoChat = "Perfil.png",
                            TitleChat = group.First().id_tipo_servicio.Equals(1) ? $"Pedido {group.Key}" : $"Favor {group.Key}",
                            DateChat = last?.fechaCreacion.ToString("HH:mm"),
                            MsjChat = last?.mensaje,
                            IsText = !isFoto,
                            IsFoto = isFoto,
                            VisibleIndicator = nuevos > 0,
                            NoMsjs = nuevos > 0 ? nuevos.ToString() : ""
                        };
                    });

                Chats = new ObservableCollection<ChatListUI>(rows);
            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "ChatListViewModel", "GetInfoChats"));
            }
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChange([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
        #endregion
    }
}
