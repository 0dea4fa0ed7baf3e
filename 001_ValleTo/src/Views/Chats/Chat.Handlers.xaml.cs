/*
 * The Chat popup's handlers send three kinds of messages for one order: a camera photo, the device
 * location and typed text. They also switch between the order's two chat threads. Each send builds
 * a recipient list from the participant list that matches IdChatActive, posts a SendMensaje
 * through ApiCalls.SendMsj, and on success reloads the thread with _ViewModel.DownloadMsjs. A
 * loader popup covers the network work and is removed on every exit path it was pushed for, and
 * failures are shown in a PopUpAlert. The flags SendLocationAction, SendMsjAction and busy stop
 * re-entry, and TimerRunning limits the call-button timer to one start. OnAppearing subscribes to
 * "UpdateChat" to reload the active thread, and OnDisappearing removes that subscription.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Methods;
using ValleTo.Models;
using ValleTo.Models.Chat;
using ValleTo.Renders;
using ValleTo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Button = Xamarin.Forms.Button;

namespace ValleTo.Views.Chats {
    public partial class Chat : PopupPage {
        /// <summary>
        /// The photo is uploaded first and then sent as a message attachment. The loader is pushed
        /// only after a photo comes back, so a cancelled camera (null file) returns with nothing to
        /// remove. Unlike the other send handlers, this one has no in-progress flag.
        /// </summary>
        private async void OpenCameraAndSendMsj() {
            var loader = Methods.Methods.Loader();
            try {
                var file = await Methods.Methods.OpenCamera();

                if (file == null) return;

                await PopupNavigation.Instance.PushAsync(loader);

                // The whole image is read into memory, because SendImageChat takes a byte array.
                // The upload name joins the local timestamp and the sender's user id and ends in
                // .png.
                var imageAsBytes = File.ReadAllBytes(file.Path);
                var transRoute = await ApiCalls.SendImageChat(
                    $"{DateTime.Now:ddMyyyy_HHmmss}_{DataApplication.DataUser.MiUsuario.id_usuario}.png",
                    imageAsBytes);
                // The upload is checked in two steps. IsSuccess covers the call itself, and a null
                // Result.Result means the server returned no stored route for the image.
                if (!transRoute.IsSuccess()) {
                    Console.WriteLine("Ocurrió un error al subir la imagen, reintenta más tarde");
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert(
                        "Ocurrió un error al subir la imagen, reintenta más tarde",
                        PopUps.PopUpAlert.TypeAlert.ERROR));
                    return;
                }

                // Log carries the server's explanation when there is one. An empty Log falls back
                // to a generic connection hint, and the same pattern repeats after each SendMsj
                // below.
                if (transRoute.Result.Result == null) {
                    Console.WriteLine("transRoute.Result.Log");
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    if (string.IsNullOrEmpty(transRoute.Result.Log))
                        await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert(
                            "Verifique su conexión de internet y vuelva a intentarlo.",
                            PopUps.PopUpAlert.TypeAlert.ERROR));
                    else
                        await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert(transRoute.Result.Log,
                            PopUps.PopUpAlert.TypeAlert.ERROR));
                    return;
                }

                // The uploaded route is the message's only attachment, and the text body is left
                // empty.
                var files = new[] {transRoute.Result.Result};

                // Recipients depend on the active thread. If it equals IDChatNegocio, every member
                // of IntegrantesNegocio is tagged with that id. Any other value takes
                // IntegrantesReparto with IDChatReparto.
                var intengrantes = new List<IntegranteInfo>();
                if (IdChatActive == _Chat.IDChatNegocio)
                    _Chat.IntegrantesNegocio.ForEach(i => {
                        intengrantes.Add(new IntegranteInfo {
                            id_chat = _Chat.IDChatNegocio,
                            id_usuario = i.Id
                        });
                    });
                else
                    _Chat.IntegrantesReparto.ForEach(i => {
                        intengrantes.Add(new IntegranteInfo {
                            id_chat = _Chat.IDChatReparto,
                            id_usuario = i.Id
                        });
                    });

                // The message carries the order id and the sender id along with the recipient
                // list, so the server can route it within the order.
                var transSendMsj = await ApiCalls.SendMsj(new SendMensaje {
                    files = files,
                    id_chat = IdChatActive,
                    id_pedido = _Chat.IdOrder,
                    id_remitente = DataApplication.DataUser.MiUsuario.id_usuario,
                    integrantes = intengrantes,
                    mensaje = ""
                });

                if (!transSendMsj.IsSuccess()) {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert(
                        "Ocurrió un error al enviar el mensaje, reintenta más tarde",
                        PopUps.PopUpAlert.TypeAlert.ERROR));
                    Console.WriteLine("Ocurrió un error al enviar el mensaje, reintenta más tarde");
                    return;
                }

                // On this response Result.Result is a boolean acceptance flag, not a route. False
                // means the server rejected the message.
                if (!transSendMsj.Result.Result) {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    if (string.IsNullOrEmpty(transSendMsj.Result.Log))
                        await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert(
                            "Verifique su conexión de internet y vuelva a intentarlo.",
                            PopUps.PopUpAlert.TypeAlert.ERROR));
                    else
                        await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert(transSendMsj.Result.Log,
                            PopUps.PopUpAlert.TypeAlert.ERROR));
                    Console.WriteLine(transSendMsj.Result.Log);
                    return;
                }

                // This reload is not awaited, so the loader is removed without waiting for the new
                // messages, and the list is not scrolled here.
                _ViewModel.DownloadMsjs(IdChatActive);

                // The call button starts enabled only if something else enabled it; this timer
                // starts at most once per page instance because TimerRunning is never reset here.
                // After two minutes it enables the button and restores full opacity.
                if (!containerCall.IsEnabled && !TimerRunning) {
                    TimerRunning = true;
                    Device.StartTimer(TimeSpan.FromMinutes(2), () => {
                        containerCall.IsEnabled = true;
                        containerCall.Opacity = 1;
                        return false;
                    });
                }

                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
            catch (Exception exception) {
                Console.WriteLine(exception);
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }

        /// <summary>
        /// Clears CameraOptionsAction each time the camera options view disappears, whatever closed
        /// it.
        /// </summary>
        private void OptionsCamera_Disappearing(object sender, EventArgs e) {
            CameraOptionsAction = false;
        }

        /// <summary>
        /// SendLocationAction makes a second tap do nothing while a send is in progress. Every
        /// return path and the catch block reset it, so a failure cannot leave the feature locked.
        /// </summary>
        private async void SendLocation(object obj) {
            var loader = Methods.Methods.Loader();

            try {
                if (!SendLocationAction) {
                    SendLocationAction = true;

                    // The check asks for the "always" location permission, and the prompt is shown
                    // only when that permission is not already granted.
                    var status = await Plugin.Permissions.CrossPermissions.Current
                        .CheckPermissionStatusAsync<Plugin.Permissions.LocationAlwaysPermission>();
                    if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                        status = await Plugin.Permissions.CrossPermissions.Current
                            .RequestPermissionAsync<Plugin.Permissions.LocationAlwaysPermission>();

                    if (status != Plugin.Permissions.Abstractions.PermissionStatus.Granted) {
                        await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert(
                            "Debes conceder el permiso de ubicación para continuar", PopUps.PopUpAlert.TypeAlert.ERROR));
                        SendLocationAction = false;
                        return;
                    }

                    // Permission and device location services are separate. A granted permission
                    // still fails here if location is switched off.
                    if (!ValidateLocation()) {
                        await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert(
                            "Debes encender la ubicación de tu dispositivo para continuar",
                            PopUps.PopUpAlert.TypeAlert.ERROR));
                        SendLocationAction = false;
                        return;
                    }

                    // The loader is pushed only after every local check has passed, so the earlier
                    // returns have no loader to remove.
                    await PopupNavigation.Instance.PushAsync(loader, true);

                    // A null location gets the same alert as disabled location services.
                    var location = await Geolocation.GetLocationAsync(new GeolocationRequest(
                        GeolocationAccuracy.Medium));

                    if (location == null) {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert(
                            "Debes encender la ubicación de tu dispositivo para continuar",
                            PopUps.PopUpAlert.TypeAlert.ERROR));
                        SendLocationAction = false;
                        return;
                    }


                    var placemarks = await Geocoding.GetPlacemarksAsync(location.Latitude, location.Longitude);
                    // FirstOrDefault gives null when no address is found; the address parts are
                    // then left empty and the coordinates are still sent.
                    var placemark = placemarks?.FirstOrDefault();

                    var files = new string[0];

                    // The body labels the address as country, street, postal code and locality,
                    // separated by commas. With no placemark it becomes "Dirección enviada: , , ,
                    // ".
                    var bodyMessage = "Dirección enviada: " + placemark?.CountryName + ", " + placemark?.Thoroughfare +
                                      ", " + placemark?.PostalCode + ", " + placemark?.Locality;

                    var intengrantes = new List<IntegranteInfo>();
                    if (IdChatActive == _Chat.IDChatNegocio)
                        _Chat.IntegrantesNegocio.ForEach(i => {
                            intengrantes.Add(new IntegranteInfo {
                                id_chat = _Chat.IDChatNegocio,
                                id_usuario = i.Id
                            });
                        });
                    else
                        _Chat.IntegrantesReparto.ForEach(i => {
                            intengrantes.Add(new IntegranteInfo {
                                id_chat = _Chat.IDChatReparto,
                                id_usuario = i.Id
                            });
                        });

                    // No files are attached. The double coordinates are converted to decimal for
                    // latitud and longitud, so the receiving side gets exact positions as well as
                    // the address text.
                    var transSendMsj = await ApiCalls.SendMsj(new SendMensaje {
                        files = files,
                        id_chat = IdChatActive,
                        id_pedido = _Chat.IdOrder,
                        id_remitente = DataApplication.DataUser.MiUsuario.id_usuario,
                        integrantes = intengrantes,
                        mensaje = bodyMessage,
                        latitud = Convert.ToDecimal(location.Latitude),
                        longitud = Convert.ToDecimal(location.Longitude)
                    });

                    if (!transSendMsj.IsSuccess()) {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert(
                            "Ocurrió un error al enviar el mensaje, reintenta más tarde",
                            PopUps.PopUpAlert.TypeAlert.ERROR));
                        SendLocationAction = false;
                        return;
                    }

                    if (!transSendMsj.Result.Result) {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        if (string.IsNullOrEmpty(transSendMsj.Result.Log))
                            await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert(
                                "Verifique su conexión de internet y vuelva a intentarlo.",
                                PopUps.PopUpAlert.TypeAlert.ERROR));
                        else
                            await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert(transSendMsj.Result.Log,
                                PopUps.PopUpAlert.TypeAlert.ERROR));
                        SendLocationAction = false;
                        return;
                    }

                    // This reload is awaited so the list can scroll to the newest message. If the
                    // reloaded list is empty, Last throws and the catch block closes the loader.
                    var messages = await _ViewModel.DownloadMsjs(IdChatActive);

                    Msjs.ScrollTo(messages.Last(), ScrollToPosition.End, false);

                    // This is the same one-shot call-button timer as in the photo handler, and it
                    // shares the TimerRunning flag with the other send handlers.
                    if (!containerCall.IsEnabled && !TimerRunning) {
                        TimerRunning = true;
                        Device.StartTimer(TimeSpan.FromMinutes(2), () => {
                            containerCall.IsEnabled = true;
                            containerCall.Opacity = 1;
                            return false;
                        });
                    }

                    SendLocationAction = false;
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
            catch (Exception) {
                SendLocationAction = false;
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }

        /// <summary>
        /// Any exception from the geolocator plugin counts as location being off, so callers only
        /// ever get true or false.
        /// </summary>
        private bool ValidateLocation() {
            try {
                return Plugin.Geolocator.CrossGeolocator.Current.IsGeolocationEnabled;
            }
            catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// The typed message is taken from _ViewModel.MessageToSend and not read from the entry
        /// directly. SendMsjAction stops duplicate sends while one is pending.
        /// </summary>
        private async void SendMensaje(object obj) {
            var loader = Methods.Methods.Loader();

            try {
                // An empty or whitespace-only draft returns before the flag is set or the loader
                // is pushed, so nothing needs undoing.
                if (string.IsNullOrWhiteSpace(_ViewModel.MessageToSend)) return;

                if (!SendMsjAction) {
                    SendMsjAction = true;
                    await PopupNavigation.Instance.PushAsync(loader, true);

                    // A text message carries no attachments and no coordinates.
                    var files = new string[0];

                    var intengrantes = new List<IntegranteInfo>();
                    if (IdChatActive == _Chat.IDChatNegocio)
                        _Chat.IntegrantesNegocio.ForEach(i => {
                            intengrantes.Add(new IntegranteInfo {
                                id_chat = _Chat.IDChatNegocio,
                                id_usuario = i.Id
                            });
                        });
                    else
                        _Chat.IntegrantesReparto.ForEach(i => {
                            intengrantes.Add(new IntegranteInfo {
                                id_chat = _Chat.IDChatReparto,
                                id_usuario = i.Id
                            });
                        });

                    var transSendMsj = await ApiCalls.SendMsj(new SendMensaje {
                        files = files,
                        id_pedido = _Chat.IdOrder,
                        id_remitente = DataApplication.DataUser.MiUsuario.id_usuario,
                        integrantes = intengrantes,
                        mensaje = _ViewModel.MessageToSend,
                        id_chat = IdChatActive
                    });

                    if (!transSendMsj.IsSuccess()) {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert(
                            "Ocurrió un error al enviar el mensaje, reintenta más tarde",
                            PopUps.PopUpAlert.TypeAlert.ERROR));
                        SendMsjAction = false;
                        return;
                    }

                    if (!transSendMsj.Result.Result) {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        if (string.IsNullOrEmpty(transSendMsj.Result.Log))
                            await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert(
                                "Verifique su conexión de internet y vuelva a intentarlo.",
                                PopUps.PopUpAlert.TypeAlert.ERROR));
                        else
                            await PopupNavigation.Instance.PushAsync(new PopUps.PopUpAlert(transSendMsj.Result.Log,
                                PopUps.PopUpAlert.TypeAlert.ERROR));
                        SendMsjAction = false;
                        return;
                    }

                    var messages = await _ViewModel.DownloadMsjs(IdChatActive);

                    Msjs.ScrollTo(messages.Last(), ScrollToPosition.End, false);

                    if (!containerCall.IsEnabled && !TimerRunning) {
                        TimerRunning = true;
                        Device.StartTimer(TimeSpan.FromMinutes(2), () => {
                            containerCall.IsEnabled = true;
                            containerCall.Opacity = 1;
                            return false;
                        });
                    }

                    // The entry is cleared only after a successful send. Every failure path
                    // returns first, so the typed text stays for a retry.
                    entryMsj.Text = string.Empty;
                    SendMsjAction = false;
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
            catch (Exception exception) {
                SendMsjAction = false;
                // The error goes to the server through SendLogError without being awaited. The
                // report carries the message, the stack trace and the fixed labels "Chat" and
                // "DownloadChatInformation".
                ApiCalls.SendLogError(
                    Methods.Methods.GetInfoDevice(exception.Message + exception.StackTrace, "Chat",
                        "DownloadChatInformation"));
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }

        

        /// <summary>
        /// Copies a predefined message button's label into the entry. If the sender is not a
        /// Button, the cast gives null and the exception is swallowed after the entry has been set
        /// to null.
        /// </summary>
        private void MsjPred_Clicked(object sender, EventArgs e) {
            try {
                entryMsj.Text = "";
                var button = sender as Xamarin.Forms.Button;
                entryMsj.Text = null;
                entryMsj.Text = button.Text;
            }
            catch (Exception) {
            }
        }


        /// <summary>
        /// Switches the shown thread when the segment selection changes. busy drops changes that
        /// arrive while a switch is loading. "Admin" selects IDChatReparto, "Cliente" selects
        /// IDChatNegocio, and any other value changes nothing but still resets busy.
        /// </summary>
        public async void segment_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e) {
            if (busy) return;
            busy = true;
            var loader = Methods.Methods.Loader();

            try {
                // A null SelectedItem throws here. The catch block resets busy and closes the
                // loader if it was pushed.
                if (e.SelectedItem.Equals("Admin")) {
                    await PopupNavigation.Instance.PushAsync(loader, true);
                    // Both branches disable the call button and hide the predefined messages and
                    // the client-call area before loading, so the controls never show for the
                    // wrong thread.
                    containerCall.IsEnabled = false;
                    stackMsjsPred.IsVisible = false;
                    stackCallCliente.IsVisible = false;
                    IdChatActive = _Chat.IDChatReparto;
                    // Messages are cleared before the download so the previous thread's messages
                    // never show under the new selection.
                    _ViewModel.Messages.Clear();
                    var messages = await _ViewModel.DownloadMsjs(IdChatActive);
                    Msjs.ScrollTo(messages.Last(), ScrollToPosition.End, false);

                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
                else if (e.SelectedItem.Equals("Cliente")) {
                    await PopupNavigation.Instance.PushAsync(loader, true);
                    containerCall.IsEnabled = false;
                    stackMsjsPred.IsVisible = false;
                    stackCallCliente.IsVisible = false;
                    IdChatActive = _Chat.IDChatNegocio;
                    _ViewModel.Messages.Clear();
                    var messages = await _ViewModel.DownloadMsjs(IdChatActive);
                    Msjs.ScrollTo(messages.Last(), ScrollToPosition.End, false);

                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }

                // busy is reset on the normal path and again in the catch block, so a failed
                // switch does not block later ones.
                busy = false;
            }
            catch (Exception) {
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                busy = false;
            }
        }

        /// <summary>
        /// Shows the Reparto thread when called from outside the segment control. ItemSelected is
        /// set before the loader is pushed. The scroll runs on the main thread inside its own try,
        /// so an empty thread is ignored. Other errors have no catch here and reach the caller's
        /// await.
        /// </summary>
        public async Task seeChatAdminAsync(string typeChat) {
            var loader = Methods.Methods.Loader();

            segment.ItemSelected = typeChat;
            await PopupNavigation.Instance.PushAsync(loader, true);
            containerCall.IsEnabled = false;
            stackMsjsPred.IsVisible = false;
            stackCallCliente.IsVisible = false;
            IdChatActive = _Chat.IDChatReparto;
            _ViewModel.Messages.Clear();
            var messages = await _ViewModel.DownloadMsjs(IdChatActive);
            await MainThread.InvokeOnMainThreadAsync(() => {
                try {
                    Msjs.ScrollTo(messages.Last(), ScrollToPosition.End, false);
                }
                catch (Exception) {
                }
            });
            await PopupNavigation.Instance.RemovePageAsync(loader);
        }

        /// <summary>
        /// Shows the Negocio thread, pushing the loader before updating ItemSelected. The scroll
        /// here has no try, so an empty thread makes Last throw to the caller and the loader stays
        /// on screen.
        /// </summary>
        public async Task seeChatClientAsync(string typeChat) {
            var loader = Methods.Methods.Loader();

            await PopupNavigation.Instance.PushAsync(loader, true);
            segment.ItemSelected = typeChat;
            containerCall.IsEnabled = false;
            stackMsjsPred.IsVisible = false;
            stackCallCliente.IsVisible = false;
            IdChatActive = _Chat.IDChatNegocio;
            _ViewModel.Messages.Clear();
            var messages = await _ViewModel.DownloadMsjs(IdChatActive);
            Msjs.ScrollTo(messages.Last(), ScrollToPosition.End, false);
            await PopupNavigation.Instance.RemovePageAsync(loader);
        }


        /// <summary>
        /// The "UpdateChat" subscription is removed on each disappearance to pair with the
        /// Subscribe in OnAppearing, so each visible period keeps a single handler.
        /// </summary>
        protected override void OnDisappearing()  {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<string>(this, "UpdateChat");
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            // Stores "Chat" as the current page name in the static App.Page.
            App.Page = "Chat";

            // Any "UpdateChat" message with a string sender clears and reloads whichever thread
            // IdChatActive points to at that moment. The scroll is marshalled to the main thread
            // because it changes the list view.
            MessagingCenter.Subscribe<string>(this, "UpdateChat", async (sender) => {
                _ViewModel.Messages.Clear();
                var messages = await _ViewModel.DownloadMsjs(IdChatActive);
                await MainThread.InvokeOnMainThreadAsync(() => {
                    Msjs.ScrollTo(messages.Last(), ScrollToPosition.End, false);
                });
            });
        }

       

        /// <summary>
        /// Only a right swipe on iOS goes back, by calling Back with null. Other directions and
        /// platforms are ignored, and any exception is swallowed.
        /// </summary>
        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e) {
            try {
                if (e.Direction == SwipeDirection.Right) {
                    if (Device.RuntimePlatform == "iOS") Back(null);
                }
            }
            catch (Exception) {
            }
        }

    }
}
