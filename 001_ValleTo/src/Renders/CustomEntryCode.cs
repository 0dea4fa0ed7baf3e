using System;
using Xamarin.Forms;

namespace ValleTo.Renders
{
    /// <summary>
    /// One digit box of a security code; the platform renderer calls OnBackSpacePressed when Delete
    /// is pressed on an empty box, so the page can move back to the previous one.
    /// </summary>
    public class CustomEntryCode : Entry
    {
        public event EventHandler OnBackSpace;

        public void OnBackSpacePressed()
        {
            OnBackSpace?.Invoke(this, EventArgs.Empty);
        }
    }
}
