/*
 * Xamarin.Forms page whose constructor builds its layout from the paired XAML.
 */
using Xamarin.Forms;

namespace ValleTo
{
	public partial class MainPage : ContentPage
	{
		public MainPage()
		{
			InitializeComponent();
		}
	}
}
