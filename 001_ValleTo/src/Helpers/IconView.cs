using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace ValleTo.Helpers
{
    /// <summary>
    /// Raised with the touch phase described by TouchActionType.
    /// </summary>
    public delegate void TouchActionEventHandler(object sender, TouchActionEventArgs args);

    public enum TouchActionType
    {
        Entered, // Sirve para determinar si el dedo entro en la vista
        Pressed, // Indica que se ha presionado la vista
        Moved, // Indica que se ha movido el dedo sobre la pantalla
        Released, // Indica que se ha liberado la presion de la vista
        Exited, // Indica que sali del area
        /// <summary>
        /// Cancelled means the system ended the touch, so no Released follows.
        /// </summary>
        Cancelled
    }
}
