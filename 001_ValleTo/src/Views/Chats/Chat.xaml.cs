/*
 * Runs a popup chat page for one order, holding a business chat and a delivery chat reached
 * through a two-item segment control labelled Cliente and Admin. The constructor stores the tapped
 * ChatListUI, binds a new ChatViewModel and opens the Admin segment when TypeChatNotification is
 * 2, otherwise the Cliente segment. Lazily built ICommand properties route taps to handlers, and
 * bool flags shared across those handlers stop a second tap from starting an action that is
 * already running. The server-call and gallery handlers follow one pattern: push a loader popup,
 * call ApiCalls, and on any failure remove the loader, show a PopUpAlert and return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ValleTo.Methods;
using ValleTo.ViewModels;
using Xamarin.Forms.Xaml;
using static ValleTo.Clases.TransactionExtension;
using Xamarin.Forms;
using ValleTo.Models;
using ValleTo.Models.Chat;
using ValleTo.Controllers;
using ValleTo.Clases;
using static ValleTo.Clases.DataApplication;
using ValleTo.Views.PopUps;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using System.IO;
using Plugin.Media.Abstractions;
using Plugin.Media;
using ValleTo.Interfaces;
using MonkeyCache.FileStore;
using ValleTo.DAO;

namespace ValleTo.Views.Chats
{
    public partial class Chat : PopupPage
    {
        /// <summary>
        /// Each command is created on first read and cached in its backing field, so every later
        /// read returns the same Command instance.
        /// </summary>
        public ICommand SendCommand => sendCommand ?? (sendCommand = new Command(SendMensaje));
        public ICommand LocationCommand => locationCommand ?? (locationCommand = new Command(SendLocation));
        public ICommand CameraCommand => cameraCommand ?? (cameraCommand = new Command(SendImage));
        public ICommand BackCommand => backCommand ?? (backCommand = new Command(Back));
        public ICommand CallClientCommand => callClientCommand ?? (callClientCommand = new Command(CallClient));

        /// <summary>
        /// Unlike the commands above, this one is assigned once in the constructor rather than
        /// through a lazily filled backing field.
        /// </summary>
        public ICommand GoToHomeCommand { get; set; }

        ICommand sendCommand;
        ICommand locationCommand;
        ICommand cameraCommand;
        ICommand backCommand;
        ICommand callClientCommand;

        bool busy;

        ChatViewModel _ViewModel;

        /// <summary>
        /// Action guards: a true value means that action is in progress, so handlers such as Back
        /// and SendImage do nothing while their flag is set, and failure paths clear the flag so
        /// the user can retry.
        /// </summary>
        bool SendMsjAction;
        /// <summary>
        /// Set when the two-minute timer that re-enables containerCall is scheduled, so sending
        /// several images in a row doesn't schedule extra timers.
        /// </summary>
        bool TimerRunning;
        bool SendLocationAction;
        bool CameraOptionsAction;
        bool CallClientAction;
        bool BackAction;

        /// <summary>
        /// The tapped chat entry, which supplies the order id, both chat ids and the member lists
        /// of each chat for outgoing messages.
        /// </summary>
        ChatListUI _Chat;
        /// <summary>
        /// Id of the chat now shown; comparing it with IDChatNegocio decides which chat id and
        /// member list go into messages, and it keys the stored call-attempt record.
        /// </summary>
        int IdChatActive;

        public Chat(ChatListUI chatTapped)
        {
            InitializeComponent();

            _Chat = chatTapped;
            BindingContext = _ViewModel = new ChatViewModel();

            GoToHomeCommand = new Command(GoToHome);

            // Index 0 is the client tab and index 1 the admin tab; the chosen label is passed to
            // the method that loads that chat.
            var elements = new List<string>() { "Cliente", "Admin" };

            segment.Children = elements;

            // Only the value 2 opens the admin chat; any other value, 0 included, falls back to
            // the client chat. The load is started without awaiting because a constructor cannot
            // await.
            if (_Chat.TypeChatNotification == 2)
            {
                seeChatAdminAsync(elements[1]);
            }
            else
            {
                seeChatClientAsync(elements[0]);
            }

        }

        /// <summary>
        /// BackAction stays true after a successful removal because the page is closed by then; it
        /// is cleared only when RemovePageAsync throws, so another tap can try again.
        /// </summary>
        private async void Back(object obj)
        {
            try
            {
                if (!BackAction)
                {
                    BackAction = true;
                    await PopupNavigation.Instance.RemovePageAsync(this);
                }
            }
            catch (System.Exception ex)
            {
                BackAction = false;
            }
        }

        /// <summary>
        /// Dials the client directly: it looks up the client for the order, makes sure the phone
        /// permission is granted, then opens the device dialer with the client's celular number.
        /// Failure returns and the normal end clear CallClientAction so the call button works
        /// again.
        /// </summary>
        async System.Threading.Tasks.Task CallClientLocal()
        {
            try
            {
                var requestClient = await ApiCalls.GetInfoClienteByIdPedido(_Chat.IdOrder);
                // IsSuccess reports whether the request itself went through; a successful request
                // can still return a null Result.Result, handled next, whose Log is sent with the
                // error report.
                if (!requestClient.IsSuccess())
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al realizar la llamada, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    ApiCalls.SendLogError(Methods.Methods.GetInfoDevice("Error al consultar la info del cliente", "Chat", "SendCallClient"));
                    CallClientAction = false;
                    return;
                }
                if (requestClient.Result.Result == null)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al realizar la llamada, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    ApiCalls.SendLogError(Methods.Methods.GetInfoDevice("Error al consultar la info del chat en el DAO " + requestClient.Result.Log, "Chat", "SendCallClient"));
                    CallClientAction = false;
                    return;
                }
                else
                {
                    // Checking first means the system permission prompt appears only when access
                    // is not already granted.
                    var phoneCallStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<PhonePermission>();
                    if (phoneCallStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
                    {
                        phoneCallStatus = await CrossPermissions.Current.RequestPermissionAsync<Plugin.Permissions.PhonePermission>();
                    }

                    // Any status other than Granted, after the possible request, stops the call
                    // with an alert and clears the guard.
                    if (phoneCallStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted || phoneCallStatus == Plugin.Permissions.Abstractions.PermissionStatus.Unknown)
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Debes conceder el acceso a las llamadas telefónicas para continuar", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        CallClientAction = false;
                        return;
                    }
                    // PhoneDialer.Open throws ArgumentNullException for a null or empty number and
                    // FeatureNotSupportedException on a device without a dialer; each case gets
                    // its own alert.
                    try
                    {
                        PhoneDialer.Open(requestClient.Result.Result.celular);
                    }
                    catch (ArgumentNullException anEx)
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("¡Error al realizar la llamada!, El número es incorrecto, verifica con tu Administrador", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        Console.WriteLine("Error de formato en numero, " + anEx?.ToString());
                    }
                    catch (FeatureNotSupportedException ex)
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("¡Error al realizar la llamada, intenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        Console.WriteLine("Error, " + ex?.ToString());
                        // Phone Dialer is not supported on this device.
                    }
                    catch (System.Exception ex)
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("¡Error al realizar la llamada, intenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        Console.WriteLine("Error, " + ex?.ToString());
                        // Other error has occurred.
                    }
                    // Reached after the dial attempt whether it opened the dialer or one of the
                    // catches showed an alert.
                    CallClientAction = false;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Asks the server to call the client, limited by a locally stored attempt counter for the
        /// active chat. Once the server accepts, it posts a chat message noting the call to every
        /// member of the active chat, then decrements and saves the counter. For example, with
        /// intentos at 3 a full success stores 2 and reports 2 remaining; at 0 the request is
        /// refused before any network call.
        /// </summary>
        async void CallClientFromServer()
        {
            var loader = Methods.Methods.Loader();

            try
            {
                // A missing attempt record for IdChatActive is treated as an error, not as
                // unlimited attempts.
                var attemps = CallAttemptsDAO.Instance.Collection.FindOne(c => c.ID == IdChatActive);
                if(attemps == null)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al realizar la llamada, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    CallClientAction = false;
                    return;
                }

                if (attemps.intentos == 0)
                {
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ya no hay intentos de llamada", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    CallClientAction = false;
                    return;
                }

                // The loader is pushed only after the local checks pass, so the earlier returns
                // have no loader to remove.
                await PopupNavigation.Instance.PushAsync(loader);
                var transCall = await ApiCalls.SendCallClient(_Chat.IdOrder);
                if (!transCall.IsSuccess())
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al realizar la llamada, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    CallClientAction = false;
                    return;
                }
                // The transport can succeed while the server still refuses the call; its Log text
                // is shown when present, otherwise a generic connection message.
                if (!transCall.Result.Result)
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    if (string.IsNullOrEmpty(transCall.Result.Log))
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(transCall.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    }
                    CallClientAction = false;
                    return;
                }

                // An empty files array makes this a text-only message.
                var files = new string[] { };

                var intengrantes = new List<IntegranteInfo>();
                // Members come from the business chat when it is active, otherwise from the
                // delivery chat; each entry pairs that chat's id with one member id.
                if (IdChatActive == _Chat.IDChatNegocio)
                {
                    _Chat.IntegrantesNegocio.ForEach(i => {
                        intengrantes.Add(new IntegranteInfo()
                        {
                            id_chat = _Chat.IDChatNegocio,
                            id_usuario = i.Id
                        });
                    });
                }
                else
                {
                    _Chat.IntegrantesReparto.ForEach(i => {
                        intengrantes.Add(new IntegranteInfo()
                        {
                            id_chat = _Chat.IDChatReparto,
                            id_usuario = i.Id
                        });
                    });
                }

                var transSendMsj = await ApiCalls.SendMsj(new SendMensaje()
                {
                    files = files,
                    id_chat = IdChatActive,
                    id_pedido = _Chat.IdOrder,
                    id_remitente = DataUser.MiUsuario.id_usuario,
                    integrantes = intengrantes,
                    mensaje = "Llamada realizada por el repartidor",
                });
                // The call has already been accepted at this point; if the message fails, the
                // method returns before the counter is decremented, so the attempt is not counted.
                if (!transSendMsj.IsSuccess())
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al enviar el mensaje, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    return;
                }
                else
                {
                    if (!transSendMsj.Result.Result)
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        if (string.IsNullOrEmpty(transSendMsj.Result.Log))
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            return;
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(transSendMsj.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            return;
                        }
                    }

                    // The counter drops only after both the call and the message succeed, and
                    // Update writes the new value back to the stored collection.
                    int newAttempt = attemps.intentos - 1;
                    attemps.intentos = newAttempt;
                    CallAttemptsDAO.Instance.Collection.Update(attemps);

                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    var alert = new PopUpAlert($"Llamada enviada con exito, te restan {newAttempt} intentos.", PopUpAlert.TypeAlert.SUCCESS, "Cerrar");
                    await PopupNavigation.Instance.PushAsync(alert);
                    // Closes the success alert after three seconds; the stack check skips removal
                    // if the user already closed it, and returning false makes the timer run just
                    // once.
                    Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                    {
                        if (PopupNavigation.Instance.PopupStack.Contains(alert))
                        {
                            PopupNavigation.Instance.RemovePageAsync(alert);
                        }
                        return false;
                    });
                }
            }
            catch (Exception ex)
            {
                // The loader may already have been removed, or never pushed if the failure came
                // before it, so it is removed only when it is still on the stack.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
        }

        private void GoToHome(object obj)
        {

        }

        /// <summary>
        /// Checks the camera permission and then either offers the device settings or shows the
        /// camera/gallery chooser popup.
        /// </summary>
        private async void SendImage(object obj)
        {
            try
            {
                if (!CameraOptionsAction)
                {
                    CameraOptionsAction = true;

                    var permisoMediaAcceptedToCamera = await Methods.Methods.RequestPermission<Xamarin.Essentials.Permissions.Camera>();
                    if (permisoMediaAcceptedToCamera != Xamarin.Essentials.PermissionStatus.Granted)
                    {
                        var aceptado = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(
                          "Esta función requiere acceso a la cámara.", "En la configuración del dispositivo activa la cámara.", "Ir a configuración", "Ahora no");
                        // The guard is cleared whether or not the user goes to settings, so the
                        // button works again on return.
                        if (aceptado)
                        {
                            DependencyService.Get<IAppSettings>().OpenAppSettings();
                            CameraOptionsAction = false;
                        }
                        CameraOptionsAction = false;
                    }
                    else
                    {
                        var optionsCamera = new PopUpCameraOptions();
                        optionsCamera.Animation = Methods.Methods.AnimationPageFromBottom();
                        await PopupNavigation.Instance.PushAsync(optionsCamera);
                        // The handlers are attached after the popup is pushed. Confirm removes the
                        // chooser first, then starts the camera or gallery handler; both are async
                        // void, so they run without being awaited.
                        optionsCamera.Disappearing += OptionsCamera_Disappearing;

                        optionsCamera.Confirm += async (ev) =>
                        {
                            await PopupNavigation.Instance.RemovePageAsync(optionsCamera);
                            if (ev == PopUpCameraOptions.Evento.OpenCamera)
                            {
                                // Se abre la cámara
                                OpenCameraAndSendMsj();
                            }
                            else
                            {
                                // Se abre la galería
                                OpenGalleryAndSendMsj();
                            }
                        };
                    }
                }
            }
            catch (System.Exception ex)
            {
                CameraOptionsAction = false;
            }
        }

        /// <summary>
        /// Lets the user pick an image, uploads its bytes, then sends a chat message with empty
        /// text whose files array holds the value the upload returned, and finally refreshes the
        /// message list.
        /// </summary>
        private async void OpenGalleryAndSendMsj()
        {
            var loader = Methods.Methods.Loader();
            try
            {
                var file = await Methods.Methods.OpenGallery();
                // A null file means no image was picked; the method returns before the loader is
                // pushed, so nothing needs removing.
                if (file == null) return;
                await PopupNavigation.Instance.PushAsync(loader);
                // The whole image is read into memory and sent as one byte array.
                var filestream = File.ReadAllBytes(file.Path);

                // The file name is built from the current time, using a two-digit day, an unpadded
                // month, a four-digit year and a 24-hour time, followed by the sender's user id
                // and a .png extension.
                var transImage = await ApiCalls.SendImageChat($"{DateTime.Now: ddMyyyy_HHmmss}_{DataUser.MiUsuario.id_usuario}.png", filestream);
                if (!transImage.IsSuccess())
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al subir la imagen, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    return;
                }
                else
                {
                    // A null Result.Result means the upload produced no file reference, so no
                    // message is sent; the server Log is shown when present.
                    if (transImage.Result.Result == null)
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        if (string.IsNullOrEmpty(transImage.Result.Log))
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            return;
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(transImage.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                            return;
                        }
                    }

                    // The single value returned by the upload becomes the message's only
                    // attachment.
                    var files = new string[] { transImage.Result.Result };

                    var intengrantes = new List<IntegranteInfo>();
                    if (IdChatActive == _Chat.IDChatNegocio)
                    {
                        _Chat.IntegrantesNegocio.ForEach(i => {
                            intengrantes.Add(new IntegranteInfo()
                            {
                                id_chat = _Chat.IDChatNegocio,
                                id_usuario = i.Id
                            });
                        });
                    }
                    else
                    {
                        _Chat.IntegrantesReparto.ForEach(i => {
                            intengrantes.Add(new IntegranteInfo()
                            {
                                id_chat = _Chat.IDChatReparto,
                                id_usuario = i.Id
                            });
                        });
                    }

                    var transSendMsj = await ApiCalls.SendMsj(new SendMensaje()
                    {
                        files = files,
                        id_chat = IdChatActive,
                        id_pedido = _Chat.IdOrder,
                        id_remitente = DataUser.MiUsuario.id_usuario,
                        integrantes = intengrantes,
                        mensaje = "",
                    });
                    if (!transSendMsj.IsSuccess())
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al enviar el mensaje, reintenta más tarde", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        return;
                    }
                    else
                    {
                        if (!transSendMsj.Result.Result)
                        {
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            if (string.IsNullOrEmpty(transSendMsj.Result.Log))
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                return;
                            }
                            else
                            {
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert(transSendMsj.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                                return;
                            }
                        }

                        // Reloads the active chat's messages so the image just sent appears.
                        _ViewModel.DownloadMsjs(IdChatActive);

                        // When the call area is disabled and no timer is pending, it is re-enabled
                        // and made fully opaque after two minutes; returning false runs the
                        // callback once.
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
                        // The loader is removed last, after the refresh and timer have been
                        // started.
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                    }
                }

            }
            catch (Exception ex)
            {
                // Removes the loader only if it is still on the stack, since the exception may
                // have come before it was pushed or after it was removed.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
        }
    }
}
