using Rg.Plugins.Popup.Pages;

namespace ValleTo.Controls
{
    /// <summary>
    /// Base page of the popups built from XAML under the controls namespace (PopUpNewPhone).
    /// </summary>
    public class PopUpRender : PopupPage
    {
    }
}
