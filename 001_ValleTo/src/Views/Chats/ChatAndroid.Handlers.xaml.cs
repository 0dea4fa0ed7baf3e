/*
 * Sends and receives messages on an order's chat page, which holds two chats: a business chat with
 * the client and a delivery (admin) chat. A camera photo, the device location or typed text can be
 * sent to whichever chat is active. Each send builds a recipient list from the active chat's
 * members, calls ApiCalls.SendMsj and then reloads messages through the view model's DownloadMsjs,
 * starting at 0. IdChatActive is the shared state that every send and reload reads, and
 * segment_SelectedItemChanged sets it. The flags SendLocationAction, SendMsjAction and busy make a
 * second tap do nothing while a run is in flight. OnAppearing and OnDisappearing pair a
 * MessagingCenter subscription, so pushed updates reload the active chat only while the page is
 * shown.
 */
using System;
using Xamarin.Forms.Xaml;
using System.Linq;
using System.Collections.Generic;
using ValleTo.Methods;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.Models;
using Button = Xamarin.Forms.Button;
using ValleTo.Views.PopUps;
using System.IO;
using Rg.Plugins.Popup.Services;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using Xamarin.Essentials;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Plugin.Geolocator;
using ValleTo.ViewModels;
using ValleTo.Models.Chat;

namespace ValleTo.Views.Chats
{
    public partial class ChatAndroid : ContentPage
    {
        /// <summary>
        /// Funcion para enviar imagen
        /// </summary>
        private async void OpenCameraAndSendMsj()
        {
            // The loader is created outside the try so the catch block can check for it and remove
            // it. Unlike the location and text sends, this method has no in-flight flag.
            var loader = Methods.Methods.Loader();
            try
            {
                var file = await Methods.Methods.OpenCamera();

                // With no file, the method returns before the loader is pushed, so there is
                // nothing to remove.
                if (file == null)
                {
                    return;
                }

                await PopupNavigation.Instance.PushAsync(loader);

                var Name = file.Path;

                var Path = file.AlbumPath;

                // The whole image is read into memory from AlbumPath and uploaded as one byte
                // array.
                var bytes = File.ReadAllBytes(Path);

                // The upload name is the current time in "ddMyyyy_HHmmss" format, then "_", the
                // user id and ".png". Day, year and time have fixed widths, but the month has no
                // leading zero. Month 3 gives one digit and month 11 gives two, so name lengths
                // vary.
                Transaction<Transaction<string>> transFile = await ApiCalls.SendImageChat(String.Format("{0:ddMyyyy_HHmmss}", DateTime.Now) + "_" + DataApplication.DataUser.MiUsuario.id_usuario + ".png", bytes);

                // Results are unwrapped in two stages. A failed outer Transaction means the call
                // itself failed and gets a fixed alert. A null inner Result means the server
                // answered without a file reference; its Log text is shown, or a connectivity hint
                // when Log is empty.
                if (!transFile.IsSuccess())
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al subir la imagen, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    return;
                }

                if (transFile.Result.Result == null)
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    if (string.IsNullOrEmpty(transFile.Result.Log))
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        return;
                    }
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert(transFile.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    return;
                }

                // The reference the server returned for the uploaded image is the message's only
                // attachment, and the message text is left empty.
                string[] files = { transFile.Result.Result };

                List<IntegranteInfo> intengrantes = new List<IntegranteInfo>();

                // Recipients are each member of the active chat, tagged with that chat's id. Any
                // IdChatActive other than IDChatNegocio selects the delivery (Reparto) members and
                // id.
                if (IdChatActive == _Chat.IDChatNegocio)
                {
                    _Chat.IntegrantesNegocio.ForEach((Integrante i) =>
                    {
                        intengrantes.Add(new IntegranteInfo()
                        {
                            id_chat = _Chat.IDChatNegocio,
                            id_usuario = i.Id,
                        });
                    });
                }
                else
                {
                    _Chat.IntegrantesReparto.ForEach((Integrante i) =>
                    {
                        intengrantes.Add(new IntegranteInfo()
                        {
                            id_chat = _Chat.IDChatReparto,
                            id_usuario = i.Id,
                        });
                    });
                }

                Transaction<Transaction<bool>> transSendMsj = await ApiCalls.SendMsj(new SendMensaje()
                {
                    files = files,
                    id_chat = IdChatActive,
                    id_pedido = _Chat.IdOrder,
                    id_remitente = DataApplication.DataUser.MiUsuario.id_usuario,
                    integrantes = intengrantes,
                    mensaje = ""
                });

                if (!transSendMsj.IsSuccess())
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al enviar el mensaje, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    return;
                }

                // The inner Result is a bool, so false is a server-side refusal. It is handled
                // like the upload's null case, with Log shown when it is present.
                if (!transSendMsj.Result.Result)
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    if (string.IsNullOrEmpty(transSendMsj.Result.Log))
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        return;
                    }
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert(transSendMsj.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    return;
                }

                // The active chat is reloaded from 0 so the sent image appears in the list.
                _ViewModel.DownloadMsjs(IdChatActive,0);

                // If the call button is disabled and no timer is pending, this starts a one-shot
                // two-minute timer that re-enables the button at full opacity. Returning false
                // stops the timer from repeating. TimerRunning is never cleared in these methods,
                // so at most one such timer is started.
                if (!containerCall.IsEnabled && !TimerRunning)
                {
                    TimerRunning = true;
                    Device.StartTimer(TimeSpan.FromMinutes(2), () =>
                    {
                        containerCall.IsEnabled = true;
                        containerCall.Opacity = 1;
                        return false;
                    });
                }

                await PopupNavigation.Instance.RemovePageAsync(loader);
            }
            catch (Exception e)
            {
                var err = e;
                // The loader is removed only if it is still on the popup stack, because the
                // exception may come before it was pushed or after it was removed. The error is
                // otherwise swallowed and no alert is shown.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
        }

        private void OptionsCamera_Disappearing(object sender, EventArgs e)
        {
            CameraOptionsAction = false;
        }

        /// <summary>
        /// The SendLocationAction guard makes a tap during a send do nothing. Every exit path,
        /// including the catch, clears the flag again so the next tap works.
        /// </summary>
        private async void SendLocation(object obj)
        {
            var loader = Methods.Methods.Loader();
            try
            {
                if (!SendLocationAction)
                {
                    SendLocationAction = true;
                    // The status is checked first, and the always-on location permission is
                    // requested only when it is not already granted.
                    var status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationAlwaysPermission>();

                    if (status != PermissionStatus.Granted)
                    {
                        status = await CrossPermissions.Current.RequestPermissionAsync<LocationAlwaysPermission>();
                    }

                    if (status != PermissionStatus.Granted)
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Debes conceder el permiso de ubicación para continuar", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        SendLocationAction = false;
                        return;
                    }

                    // A granted permission is not enough; location services must also be on, or
                    // the user gets the alert.
                    if (!ValidateLocation())
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Debes encender la ubicación de tu dispositivo para continuar", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        SendLocationAction = false;
                        return;
                    }

                    await PopupNavigation.Instance.PushAsync(loader);

                    // Medium accuracy is requested. A null result is handled the same way as
                    // location services being off.
                    var locatorInfo = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium));

                    if (locatorInfo == null)
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Debes encender la ubicación de tu dispositivo para continuar", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        SendLocationAction = false;
                        return;
                    }

                    // The first placemark is used. If the lookup returns nothing, the address
                    // parts are left empty and the coordinates are still sent.
                    Placemark address = (await Geocoding.GetPlacemarksAsync(locatorInfo.Latitude, locatorInfo.Longitude))?.FirstOrDefault();

                    string[] files = { };
                    // Address parts appear in the order country, street, postal code and locality,
                    // each separated by ", ".
                    string message = $"Dirección enviada: {address?.CountryName}, {address?.Thoroughfare}, {address?.PostalCode}, {address?.Locality}";

                    List<IntegranteInfo> intengrantes = new List<IntegranteInfo>();

                    if (IdChatActive == _Chat.IDChatNegocio)
                    {
                        _Chat.IntegrantesNegocio.ForEach((Integrante i) =>
                        {
                            intengrantes.Add(new IntegranteInfo()
                            {
                                id_chat = _Chat.IDChatNegocio,
                                id_usuario = i.Id,
                            });
                        });
                    }
                    else
                    {
                        _Chat.IntegrantesReparto.ForEach((Integrante i) =>
                        {
                            intengrantes.Add(new IntegranteInfo()
                            {
                                id_chat = _Chat.IDChatReparto,
                                id_usuario = i.Id,
                            });
                        });
                    }

                    // Along with the address text, the message carries the raw coordinates
                    // converted from double to decimal, and it has no attachments.
                    Transaction<Transaction<bool>> transSendMsj = await ApiCalls.SendMsj(new SendMensaje()
                    {
                        files = files,
                        id_chat = IdChatActive,
                        id_pedido = _Chat.IdOrder,
                        id_remitente = DataApplication.DataUser.MiUsuario.id_usuario,
                        integrantes = intengrantes,
                        mensaje = message,
                        latitud = Convert.ToDecimal(locatorInfo.Latitude),
                        longitud = Convert.ToDecimal(locatorInfo.Longitude)
                    });

                    if (!transSendMsj.IsSuccess())
                    {
                        SendLocationAction = false;
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al enviar el mensaje, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        return;
                    }

                    if (!transSendMsj.Result.Result)
                    {
                        SendLocationAction = false;
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        if (string.IsNullOrEmpty(transSendMsj.Result.Log))
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            return;
                        }
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(transSendMsj.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        return;
                    }

                    _ViewModel.DownloadMsjs(IdChatActive,0);
                    
                    if (!containerCall.IsEnabled && !TimerRunning)
                    {
                        TimerRunning = true;
                        Device.StartTimer(TimeSpan.FromMinutes(2), () =>
                        {
                            containerCall.IsEnabled = true;
                            containerCall.Opacity = 1;
                            return false;
                        });
                    }

                    // The flag is cleared before the loader is removed, so a new send can start as
                    // soon as this one has succeeded.
                    SendLocationAction = false;
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
            catch (Exception e)
            {
                var err = e;
                SendLocationAction = false;
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
        }

        /// <summary>
        /// An exception while reading the geolocator state counts as location being disabled.
        /// </summary>
        private bool ValidateLocation()
        {
            try
            {
                // This reports whether device location is on; the permission checks in
                // SendLocation are separate.
                return CrossGeolocator.Current.IsGeolocationEnabled;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Sends the text held in the view model's MessageToSend to the active chat.
        /// </summary>
        private async void SendMensaje(object obj)
        {
            var loader = Methods.Methods.Loader();
            try
            {
                // The blank-text check comes before SendMsjAction is set, so an empty message
                // returns without locking the send.
                if (string.IsNullOrWhiteSpace(_ViewModel.MessageToSend))
                {
                    return;
                }
                if (!SendMsjAction)
                {
                    SendMsjAction = true;
                    await PopupNavigation.Instance.PushAsync(loader);

                    string[] files = { };

                    List<IntegranteInfo> intengrantes = new List<IntegranteInfo>();

                    if (IdChatActive == _Chat.IDChatNegocio)
                    {
                        _Chat.IntegrantesNegocio.ForEach((Integrante i) =>
                        {
                            intengrantes.Add(new IntegranteInfo()
                            {
                                id_chat = _Chat.IDChatNegocio,
                                id_usuario = i.Id,
                            });
                        });
                    }
                    else
                    {
                        _Chat.IntegrantesReparto.ForEach((Integrante i) =>
                        {
                            intengrantes.Add(new IntegranteInfo()
                            {
                                id_chat = _Chat.IDChatReparto,
                                id_usuario = i.Id,
                            });
                        });
                    }

                    Transaction<Transaction<bool>> transSendMsj = await ApiCalls.SendMsj(new SendMensaje()
                    {
                        files = files,
                        id_pedido = _Chat.IdOrder,
                        id_remitente = DataApplication.DataUser.MiUsuario.id_usuario,
                        integrantes = intengrantes,
                        mensaje = _ViewModel.MessageToSend,
                        id_chat = IdChatActive,
                    });

                    if (!transSendMsj.IsSuccess())
                    {
                        SendMsjAction = false;
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al enviar el mensaje, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        return;
                    }

                    if (!transSendMsj.Result.Result)
                    {
                        SendMsjAction = false;
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        if (string.IsNullOrEmpty(transSendMsj.Result.Log))
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            return;
                        }
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(transSendMsj.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        return;
                    }

                    // This reload is awaited, unlike the other sends, so the list can scroll to
                    // its last item. If no messages come back, Last throws and the catch below
                    // handles it.
                    var message = await _ViewModel.DownloadMsjs(IdChatActive, 0);
                    Msjs.ScrollTo(message.Last(), ScrollToPosition.End, false);


                    if (!containerCall.IsEnabled && !TimerRunning)
                    {
                        TimerRunning = true;
                        Device.StartTimer(TimeSpan.FromMinutes(2), () =>
                        {
                            containerCall.IsEnabled = true;
                            containerCall.Opacity = 1;
                            return false;
                        });
                    }
                    // The entry is cleared only after a successful send, so text from a failed
                    // send stays in the box for a retry.
                    entryMsj.Text = string.Empty;
                    SendMsjAction = false;
                    if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                    }
                }
            }
            catch (Exception e)
            {
                // The exception's message and stack trace are logged through ApiCalls with device
                // info. The flag is then cleared so sending is not blocked.
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(e.Message + e.StackTrace, "ChatAndroid",
                    "DownloadChatInformation"));
                SendMsjAction = false;
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
        }

        /// <summary>
        /// Copies the tapped button's text into the message entry. If the sender is not a Button,
        /// butt.Text throws, the exception is swallowed and the entry is left null.
        /// </summary>
        private void MsjPred_Clicked(object sender, EventArgs e)
        {
            try
            {
                entryMsj.Text = "";
                var butt = sender as Button;
                entryMsj.Text = null;
                entryMsj.Text = butt.Text;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Switches the visible conversation when a segment is picked. The busy flag drops
        /// selection events that arrive while a switch is still loading.
        /// </summary>
        private async void segment_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            if (busy)
            {
                return;
            }

            busy = true;
            var loader = Methods.Methods.Loader();

            try
            {
                // Labels are matched by prefix, so a label with extra text after "Admin" or
                // "Cliente" still matches. The matched slot in items is then set back to the bare
                // label.
                if (e.SelectedItem.ToString().StartsWith("Admin"))
                {
                    // The admin choice shows the delivery chat. It disables the call container and
                    // hides the predefined messages and the client call stack.
                    items[1] = "Admin";

                    await PopupNavigation.Instance.PushAsync(loader);
                    containerCall.IsEnabled = false;
                    stackMsjsPred.IsVisible = false;
                    stackCallCliente.IsVisible = false;

                    IdChatActive = _Chat.IDChatReparto;

                    // Messages are cleared before the download so the previous chat's messages do
                    // not stay mixed into the new list.
                    _ViewModel.Messages.Clear();

                    await _ViewModel.DownloadMsjs(_Chat.IDChatReparto, 0);

                    ScrollToLast();

                    await PopupNavigation.Instance.RemovePageAsync(loader);

                }
                else if (e.SelectedItem.ToString().StartsWith("Cliente"))
                {
                    // The client choice shows the business chat and re-enables calling, the
                    // predefined messages and the client call stack.
                    items[0] = "Cliente";
                    await PopupNavigation.Instance.PushAsync(loader);

                    containerCall.IsEnabled = true;
                    stackMsjsPred.IsVisible = true;
                    stackCallCliente.IsVisible = true;

                    IdChatActive = _Chat.IDChatNegocio;

                    _ViewModel.Messages.Clear();

                    await _ViewModel.DownloadMsjs(_Chat.IDChatNegocio, 0);

                    ScrollToLast();

                    await PopupNavigation.Instance.RemovePageAsync(loader);

                }
                // busy is also cleared when the selection matches neither prefix, because this
                // line runs after both branches are skipped.
                busy = false;
            }
            catch (Exception e1)
            {
                var error = e1;
                busy = false;
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // App.Page is a shared static that is set to "Chat" while this page is showing.
            App.Page = "Chat";

            // Each time the page appears, it subscribes to "UpdateChat" so a pushed update reloads
            // the currently active chat from 0. OnDisappearing unsubscribes, so repeated
            // appearances do not add duplicate handlers.
            MessagingCenter.Subscribe<string>(this, "UpdateChat", async sender =>
            {
                await _ViewModel.DownloadMsjs(IdChatActive, 0);
                // ScrollToLast skips an empty chat (Last would throw).
                ScrollToLast();
            });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<string>(this, "UpdateChat");
        }

        /// <summary>
        /// Runs on the main thread because it touches the list view. ItemsSource is cast to object
        /// so any enumerable source works. The check for an empty source, plus the swallowed
        /// exception, makes this a no-op when there is nothing to scroll to.
        /// </summary>
        public void ScrollToLast()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    if (Msjs.ItemsSource != null && Msjs.ItemsSource.Cast<object>().Count() > 0)
                    {
                        var last = Msjs.ItemsSource?.Cast<object>().LastOrDefault();
                        if (last != null) Msjs.ScrollTo(last, ScrollToPosition.End, false);
                    }
                }
                catch (Exception)
                {
                }
            });
        }
    }
}
