using Xamarin.Forms;

namespace ValleTo.Controls
{
    /// <summary>
    /// A DatePicker drawn without a border; its Android renderer opens the CustomDatePickerDialog.
    /// </summary>
    public class BorderlessTimePicker : DatePicker
    {
    }
}
