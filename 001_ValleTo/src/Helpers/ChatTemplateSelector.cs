/*
 * Chooses the view for a chat message: a message whose sender id differs from the signed-in user's
 * id uses the incoming view, and the user's own messages use the outgoing view.
 */
using ValleTo.Models;
using ValleTo.Models.Chat;
using Xamarin.Forms;

namespace ValleTo.Helpers
{
    public class ChatTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate incomingMessage;
        private readonly DataTemplate outgoingMessage;

        /// <summary>
        /// Both templates are built once, and the same instances serve every item.
        /// </summary>
        public ChatTemplateSelector()
        {
            this.incomingMessage = new DataTemplate(typeof(Views.Chats.IncomingMessage));
            this.outgoingMessage = new DataTemplate(typeof(Views.Chats.OutgoingMessage));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var messageVm = item as Message;
            // Items that are not Message objects get no template.
            if (messageVm == null)
                return null;

            return messageVm.id_remitente != Clases.DataApplication.DataUser.MiUsuario.id_usuario ? incomingMessage : outgoingMessage;
        }
    }
}
