/*
 * Renders BorderlessTimePicker through the Material date renderer, showing a date dialog with a
 * custom style and a Spanish title; the chosen date is written back to the element.
 */
using Android.Content;
using Xamarin.Forms.Material.Android;
using ValleTo.Controls;
using ValleTo.Droid.Renders;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.App;
using static Android.App.DatePickerDialog;

[assembly: ExportRenderer(typeof(BorderlessTimePicker), typeof(BorderlessTimePickerRender))]
namespace ValleTo.Droid.Renders
{
    public class BorderlessTimePickerRender : MaterialDatePickerRenderer
    {
        public BorderlessTimePickerRender(Android.Content.Context context) : base(context)
        {
        }
        public static void Init()
        {
        }
        protected override DatePickerDialog CreateDatePickerDialog(int year, int month, int day)
        {
            // The element is marked unfocused before the dialog opens, and the dialog's date-set
            // handler copies the picked date into view.Date.
            DatePicker view = Element;
            ((IElementController)view).SetValueFromRenderer(DatePicker.IsFocusedPropertyKey, (object)false);
            DatePickerDialog dialog = new DatePickerDialog(Context, Resource.Style.CustomDatePickerDialog, (s, e) =>
            {
                view.Date = e.Date;
            }, year, month, day);
            dialog.SetTitle("Elige una fecha");
            return dialog;
        }
    }
}
