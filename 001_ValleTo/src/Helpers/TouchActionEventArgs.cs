using System;

namespace ValleTo.Helpers
{
    /// <summary>
    /// Carries the touch phase to a TouchActionEventHandler.
    /// </summary>
    public class TouchActionEventArgs : EventArgs
    {
        public TouchActionEventArgs(TouchActionType type)
        {
            Type = type;
        }

        public TouchActionType Type { get; }
    }
}
