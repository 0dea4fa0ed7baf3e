namespace ValleTo.Services
{
    /// <summary>
    /// Held by App.TimerHelper and handed to CreateAccount; no member of it is used.
    /// </summary>
    public class TimerHelper
    {
    }
}
