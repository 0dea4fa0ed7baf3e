using Xamarin.Forms;
using ImageCircle.Forms.Plugin.Abstractions;

using ValleTo.Services;
using ValleTo.ViewModels;
using ValleTo.Models.Log;

using ValleTo.Views.Help;
using ValleTo.Views.Data;
using ValleTo.Models.Cashs;
using ValleTo.Models.Logic;

using Xamarin.Essentials;
using ValleTo.Resources;
using ValleTo.Views.Debug;

namespace ValleTo.Views.Home
{
    public partial class Home : ContentPage
    {
    }
}
