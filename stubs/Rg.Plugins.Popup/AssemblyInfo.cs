// Replaces Rg.Plugins.Popup (NuGet, not served): the XAML namespace http://rotorgames.com that the package declares.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Pages")]
[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Animations")]
