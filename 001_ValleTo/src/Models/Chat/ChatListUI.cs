using System.Collections.Generic;

namespace ValleTo.Models.Chat
{
    /// <summary>
    /// One row of the chat list: the two chats of an order (client and administrator) with what
    /// ChatList.xaml shows of them.
    /// </summary>
    public class ChatListUI
    {
        public int IdOrder { get; set; }
        public int IDChatNegocio { get; set; }
        public int IDChatReparto { get; set; }
        public List<Integrante> IntegrantesNegocio { get; set; }
        public List<Integrante> IntegrantesReparto { get; set; }
        /// <summary>
        /// tipoChat of the chat to open first: 2 opens the administrator chat, any other the client chat.
        /// </summary>
        public int TypeChatNotification { get; set; }

        public string PhotoChat { get; set; }
        public string TitleChat { get; set; }
        public string DateChat { get; set; }
        public string MsjChat { get; set; }
        public bool IsText { get; set; }
        public bool IsFoto { get; set; }
        public bool VisibleIndicator { get; set; }
        public string NoMsjs { get; set; }
    }
}
