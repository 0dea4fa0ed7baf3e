/*
 * Keeps one chat's messages in a bound collection and fills it from the server. DownloadMsjs makes
 * sure a call-attempts record exists for the chat, fetches the messages after a given ID, and
 * appends them as Message rows in ascending ID order. It then reports the other members' messages
 * of that batch as viewed. It always returns the same Messages instance, so the caller and the
 * view share one list.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.DAO;
using ValleTo.Models;
using ValleTo.Models.Chat;
using ValleTo.Services;

namespace ValleTo.ViewModels
{
    /// <summary>
    /// Messages of the active chat of Chat/ChatAndroid and the text being written.
    /// </summary>
    public class ChatViewModel : INotifyPropertyChanged
    {
        public ObservableCollection<Message> Messages { get; set; } = new ObservableCollection<Message>();

        private string messageToSend;
        public string MessageToSend { get => messageToSend; set { messageToSend = value; OnPropertyChange(); } }

        /// <summary>
        /// Loads the messages of a chat after idLastMsj; 0 loads the whole chat and replaces the
        /// list. The other members' messages are marked as seen, and the chat gets its call
        /// attempts the first time it is loaded.
        /// </summary>
        public async Task<ObservableCollection<Message>> DownloadMsjs(int idChat, int idLastMsj = 0)
        {
            try
            {
                // This runs before the download, so even a failed request leaves the record
                // behind; the lookup by chat ID keeps it to one record per chat.
                if (CallAttemptsDAO.Instance.Collection.FindOne(c => c.ID == idChat) == null)
                    CallAttemptsDAO.Instance.Collection.Insert(new IntentosChat() { ID = idChat, intentos = CallAttemptsDAO.DefaultAttempts });

                var transMsjs = await ApiCalls.GetMsjsByChat(idChat, idLastMsj);
                // Any failure, whether in transport, from the server or as a null list, returns
                // the list untouched, so a failed full load keeps the old messages.
                if (!transMsjs.IsSuccess() || !transMsjs.Result.IsSuccess() || transMsjs.Result.Result == null)
                    return Messages;

                if (idLastMsj == 0)
                    Messages.Clear();

                var idUsuario = DataApplication.DataUser.MiUsuario.id_usuario;
                // Nothing is deduplicated: if the server sends an ID that is already in the list,
                // it is added again.
                foreach (var m in transMsjs.Result.Result.OrderBy(m => m.ID))
                {
                    // Only the first attached file is shown, and its relative path is joined to
                    // ApiServices.URL.
                    var file = m.files?.FirstOrDefault()?.fileUrl;
                    Messages.Add(new Message()
                    {
                        ID = m.ID,
                        id_remitente = m.id_remitente,
                        Text = m.mensaje,
                        IsText = !string.IsNullOrEmpty(m.mensaje),
                        Photo = file == null ? null : ApiServices.URL + "/" + file,
                        IsPhoto = file != null,
                        Hour = m.fechaCreacion.ToString("dd/MM/yyyy HH:mm")
                    });
                }

                // Every message from others in this batch is reported, whether or not it was
                // reported before.
                var unseen = transMsjs.Result.Result.Where(m => m.id_remitente != idUsuario).Select(m => m.ID).ToList();
                if (unseen.Count > 0)
                    await ApiCalls.PutViewMsjs(unseen);
            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "ChatViewModel", "DownloadMsjs"));
            }
            return Messages;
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
