using ValleTo.Clases;
using ValleTo.Models;

namespace ValleTo.DAO
{
    /// <summary>
    /// Call attempts left per chat (IntentosChat.ID is the chat id), kept in LiteDB.
    /// </summary>
    public class CallAttemptsDAO : LiteDBContext<IntentosChat>
    {
        /// <summary>
        /// Attempts a chat starts with when its messages are first downloaded.
        /// </summary>
        public const int DefaultAttempts = 3;

        private static CallAttemptsDAO instance;
        public static CallAttemptsDAO Instance => instance ?? (instance = new CallAttemptsDAO());
    }
}
