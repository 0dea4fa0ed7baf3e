using FFImageLoading;
using LeoJHarris.FormsPlugin.Abstractions;
using MonkeyCache;
using Plugin.Geolocator;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using ValleTo.Clases;
using static ValleTo.Clases.DataApplication;
using ValleTo.Clases.MessageUpdateOrder;
using ValleTo.Controllers;
using ValleTo.DataAccess.LocalDB;
using ValleTo.Models;
using ValleTo.Models.LoginModels;
using ValleTo.Models.MessageInformation;
using ValleTo.Models.Navegacion;
using static ValleTo.Models.Servicio;
using ValleTo.Tools;
using ValleTo.Views.LoginAccount;
using ValleTo.Views.PopUps;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.Home
{
    public partial class Home : ContentPage
    {
        public static readonly BindableProperty CalculateCommandProperty = BindableProperty.Create(propertyName: "CalculateCommand", returnType: typeof(System.Windows.Input.ICommand), declaringType: typeof(MainPage), defaultValue: null, defaultBindingMode: BindingMode.TwoWay);
        public static readonly BindableProperty UpdateCommandProperty = BindableProperty.Create(propertyName: "UpdateCommand", returnType: typeof(System.Windows.Input.ICommand), declaringType: typeof(MainPage), defaultValue: null, defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// After a logout from the menu the app goes back to the login page.
        /// </summary>
        private void Menu_ExitAppEvent()
        {
            NavigateToLogin();
        }

        private async void NavigateToLogin()
        {

            // Verificar que no exista la página antes de agregar un nuevo
            if (Navigation.NavigationStack.ToList().Find(x => x.GetType() == typeof(LoginAccount.Login)) == null)
            {
                await Navigation.PushAsync(new LoginAccount.Login());
            }

            Navigation.RemovePage(this);
        }

        async void SendEndedHelperHome()
        {
            try
            {
                var loader = new Loader();
                var popUpConfirm = new PopUpConfirm($"¿Estás seguro?{Environment.NewLine}¿quieres finalizar este servicio?");
                await PopupNavigation.Instance.PushAsync(popUpConfirm);

                popUpConfirm.Confirm += async (ev) =>
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(popUpConfirm);
                    if (ev == PopUpConfirm.Evento.PositiveClicked)
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(loader);

                        var cliente = Servicios.Find(x => x.id_servicio == OrderHelperHome.idOrder);
                        var confirmacion = await ApiCalls.AceptService
                            ((int)OrderHelperHome.idOrder, DataUser.MiUsuario.id_usuario, cliente.id_cliente, OrderHelperHome.idTipoServicio);

                        if (confirmacion.IsSuccess())
                        {
                            if (confirmacion.Result.IsSuccess())
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Operación en proceso", PopUpAlert.TypeAlert.SUCCESS, "Cerrar"));
                                Device.StartTimer(TimeSpan.FromSeconds(2), () =>
                                {
                                    DownloadOrders();
                                    return false;
                                });
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(confirmacion.Result.Log))
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert(confirmacion.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                else
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            }
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error inesperado, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        }
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                    }
                };
            }
            catch (Exception ex)
            {
#if DEBUG
                PopupNavigation.Instance.PushAsync(new PopUpAlert(ex.Message, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
#endif
            }
        }
    }
}
