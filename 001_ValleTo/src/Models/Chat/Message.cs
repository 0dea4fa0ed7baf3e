namespace ValleTo.Models.Chat
{
    /// <summary>
    /// A chat message as the IncomingMessage/OutgoingMessage cells show it.
    /// </summary>
    public class Message
    {
        public int ID { get; set; }
        public int id_remitente { get; set; }
        public string Text { get; set; }
        public string Photo { get; set; }
        public bool IsText { get; set; }
        public bool IsPhoto { get; set; }
        public string Hour { get; set; }
    }
}
