/*
 * A chat page for a single order that switches between two conversations, the client one and the
 * admin one, and lets the user post a photo or call the client from the active conversation. The
 * constructor picks the starting conversation from the notification type and loads its messages
 * through ChatViewModel. It then asks the server which conversation types have messages and
 * selects the matching segment tab. IdChatActive holds the conversation currently shown, and each
 * send builds its recipient list by comparing it with the business chat id. Handlers set a
 * per-action boolean on entry so that repeated taps are ignored while their awaits are pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ValleTo.Methods;
using ValleTo.Models.Chat;
using ValleTo.Views.PopUps;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using System.IO;
using Rg.Plugins.Popup.Services;
using System.Diagnostics;
using ValleTo.Interfaces;
using ValleTo.Controllers;
using static ValleTo.Clases.DataApplication;
using Rg.Plugins.Popup.Pages;
using ValleTo.Clases;
using ValleTo.Models;
using ValleTo.DAO;
using ValleTo.ViewModels;
using ValleTo.Views.Orders;

namespace ValleTo.Views.Chats
{
    public partial class ChatAndroid : ContentPage
    {
        /// <summary>
        /// Each command is created on first read and cached in its backing field, so later reads
        /// from the XAML bindings get the same Command instance.
        /// </summary>
        private ICommand sendCommand;
        public ICommand SendCommand { get { return sendCommand ?? (sendCommand = new Command(SendMensaje)); } }

        private ICommand locationCommand;
        public ICommand LocationCommand { get { return locationCommand ?? (locationCommand = new Command(SendLocation)); } }

        private ICommand cameraCommand;
        public ICommand CameraCommand { get { return cameraCommand ?? (cameraCommand = new Command(SendImage)); } }

        private ICommand backCommand;
        public ICommand BackCommand { get { return backCommand ?? (backCommand = new Command(Back)); } }

        private ICommand callClientCommand;
        public ICommand CallClientCommand { get { return callClientCommand ?? (callClientCommand = new Command(CallClient)); } }

        public ICommand GoToHomeCommand { get; set; }



        private bool busy;

        private ChatViewModel _ViewModel;

        /// <summary>
        /// Re-entry guards: a handler sets its flag before its first await and returns at once
        /// while the flag is set. Failure paths clear the flag so the user can retry.
        /// </summary>
        private bool SendMsjAction = false;
        /// <summary>
        /// Limits OpenGalleryAndSendMsj to scheduling one pending re-enable timer. This file never
        /// sets it back to false.
        /// </summary>
        private bool TimerRunning = false;
        private bool SendLocationAction = false;
        private bool CameraOptionsAction = false;
        private bool CallClientAction = false;
        private bool BackAction = false;

        private ChatListUI _Chat;

        /// <summary>
        /// The id of the conversation on screen, 0 until one of the see methods runs. CallClient
        /// looks up call attempts by this id, and both send paths use it as id_chat.
        /// </summary>
        int IdChatActive = 0;
        /// <summary>
        /// These are the segment labels, and they are also the values assigned to
        /// segment.ItemSelected. Index 0 stands for the client conversation and index 1 for the
        /// admin conversation.
        /// </summary>
        List<string> items = new List<string>{ "Cliente", "Admin" };

        public ChatAndroid(ChatListUI chatTapped)
        {
            InitializeComponent();

            _Chat = chatTapped;

            BindingContext = _ViewModel = new ChatViewModel();

            GoToHomeCommand = new Command(GoToHome);

            segment.Children = items;

            // A notification of the repartidor-and-admin type opens the admin conversation, and
            // any other type opens the client one. The call is not awaited, so SetMessageNumber
            // below can start while messages are still downloading.
            if (_Chat.TypeChatNotification == (int)Methods.Methods.TypeChatAction.TypeOfRepartidorAndAdmin)
            {
                seeChatAdminAsync(items[1]);
            }
            else
            {
                seeChatClientAsync(items[0]);
            }
        
            SubscribeMessaging();

            SetMessageNumber();
        }

        /// <summary>
        /// Shows the client conversation. It selects tab v, enables and reveals the call and
        /// predefined-message areas, makes IDChatNegocio the active chat, then reloads and scrolls
        /// the list while a loader popup is displayed.
        /// </summary>
        private async Task seeChatClientAsync(string v)
        {
            var loader = Methods.Methods.Loader();
            segment.ItemSelected = v;

            await PopupNavigation.Instance.PushAsync(loader);
            containerCall.IsEnabled = true;
            stackMsjsPred.IsVisible = true;
            stackCallCliente.IsVisible = true;

            IdChatActive = _Chat.IDChatNegocio;
            // Clearing before the download keeps messages from the previously shown conversation
            // out of the list.
            _ViewModel.Messages.Clear();
            await _ViewModel.DownloadMsjs(_Chat.IDChatNegocio, 0);
            ScrollToLast();

            await PopupNavigation.Instance.RemovePageAsync(loader);
        }

        /// <summary>
        /// Mirror of seeChatClientAsync for the admin conversation. It disables the call container
        /// and hides the client-only sections, then loads IDChatReparto as the active chat.
        /// </summary>
        async Task seeChatAdminAsync(string v)
        {
            var loader = Methods.Methods.Loader();
            segment.ItemSelected = v;
            await PopupNavigation.Instance.PushAsync(loader);
            containerCall.IsEnabled = false;

            stackMsjsPred.IsVisible = false;
            stackCallCliente.IsVisible = false;


            IdChatActive = _Chat.IDChatReparto;
            _ViewModel.Messages.Clear();
            await _ViewModel.DownloadMsjs(_Chat.IDChatReparto, 0);
            ScrollToLast();
            await PopupNavigation.Instance.RemovePageAsync(loader);
        }

        /// <summary>
        /// Selects a tab from the server's per-type message data for the order, treating tipoChat 1
        /// as the client conversation and 2 as the admin one. For example, if both types are
        /// present and App.TipoChat is not the repartidor-and-admin type, the client tab is chosen.
        /// If only type 2 is present, the admin tab is chosen. If either request level fails or
        /// neither type is found, the selection is left as it was.
        /// </summary>
        async void SetMessageNumber()
        {
            var tr_Messages = await ApiCalls.NumMessages(_Chat.IdOrder);
            if (tr_Messages.IsSuccess() && tr_Messages.Result.IsSuccess())
            {
                var cliente = tr_Messages.Result.Result.FirstOrDefault(x => x.tipoChat == 1);
                var admin = tr_Messages.Result.Result.FirstOrDefault(x => x.tipoChat == 2);

                busy = false;

                if (cliente != null && App.TipoChat != (int)Methods.Methods.TypeChatAction.TypeOfRepartidorAndAdmin)
                {
                    segment.ItemSelected = items[0];
                }
                else if (admin != null)
                {
                    segment.ItemSelected = items[1];
                }
            }
        }

        void SubscribeMessaging()
        {
        }

        /// <summary>
        /// Removes this page from the navigation stack. After a successful removal the flag stays
        /// set because the page is gone. Only an exception clears it so that Back can be tried
        /// again.
        /// </summary>
        void Back(object obj)
        {
            try
            {
                if (!BackAction)
                {
                    BackAction = true;
                    Navigation.RemovePage(this);
                }
            }
            catch (Exception)
            {
                BackAction = false;
            }
        }

        /// <summary>
        /// Places a call to the client for the order, limited by a locally stored attempt count. It
        /// reads the CallAttemptsDAO record keyed by the active chat id and stops when there is no
        /// record or no attempts left. It then asks the server to place the call and posts a chat
        /// message recording it to the active conversation's members. Only when both requests
        /// succeed is the count decremented and saved.
        /// </summary>
        async void CallClient(object obj)
        {
            var loader = Methods.Methods.Loader();
            try
            {
                if (!CallClientAction)
                {
                    CallClientAction = true;
                    // These local checks run before the loader is pushed, so their early returns
                    // have no loader to remove.
                    var attemps = CallAttemptsDAO.Instance.Collection.FindOne(c => c.ID == IdChatActive);

                    if (attemps == null)
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al realizar la llamada, reintenta más tarde",
                    PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        ApiCalls.SendLogError(Methods.Methods.GetInfoDevice("No se descargaron correctamente los datos del chat", "ChatAndroid", "CallClient"));
                        CallClientAction = false;
                        return;
                    }

                    // A stored count of 0 blocks the call entirely, and the server is never
                    // contacted.
                    if (attemps.intentos == 0)
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ya no hay intentos de llamada",
                        PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        CallClientAction = false;
                        return;
                    }

                    await PopupNavigation.Instance.PushAsync(loader);

                    var transCall = await ApiCalls.SendCallClient(_Chat.IdOrder);
                    // Results are checked at two levels. The outer IsSuccess covers the request
                    // itself, and the inner Result.Result is the server's own boolean verdict.
                    if (!transCall.IsSuccess())
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al realizar la llamada, reintenta más tarde",
                        PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(transCall.Log, "ChatAndroid", "CallClient"));
                        CallClientAction = false;

                        return;
                    }
                    if (!transCall.Result.Result)
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        // An empty server log falls back to a generic connectivity message;
                        // otherwise the server's text is shown to the user.
                        if (String.IsNullOrEmpty(transCall.Result.Log))
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.",
                            PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        else
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(transCall.Result.Log,
                            PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(transCall.Result.Log, "ChatAndroid", "CallClient"));
                        CallClientAction = false;

                        return;
                    }

                    // The call notice carries no attachments, so files is empty.
                    var files = new string[] { };

                    List<IntegranteInfo> intengrantes = new List<IntegranteInfo>();

                    // When the business chat is active its members are used; any other active id
                    // takes the delivery chat's members. Each member becomes an IntegranteInfo
                    // tagged with that chat's id.
                    if (IdChatActive == _Chat.IDChatNegocio)
                    {
                        _Chat.IntegrantesNegocio.ForEach(i => intengrantes.Add(new IntegranteInfo { id_chat = _Chat.IDChatNegocio, id_usuario = i.Id }));
                    }
                    else
                    {
                        _Chat.IntegrantesReparto.ForEach(i => intengrantes.Add(new IntegranteInfo { id_chat = _Chat.IDChatReparto, id_usuario = i.Id }));
                    }

                    var transSendMsj = await ApiCalls.SendMsj(new SendMensaje
                    {
                        files = files,
                        id_chat = IdChatActive,
                        id_pedido = _Chat.IdOrder,
                        id_remitente = DataUser.MiUsuario.id_usuario,
                        integrantes = intengrantes,
                        mensaje = "Llamada realizada por el repartidor"
                    });
                    if (!transSendMsj.IsSuccess())
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al enviar el mensaje, reintenta más tarde",
                        PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        CallClientAction = false;
                        return;
                    }
                    else if (!transSendMsj.Result.Result)
                    {
                        await PopupNavigation.Instance.RemovePageAsync(loader);
                        CallClientAction = false;
                        if (String.IsNullOrEmpty(transSendMsj.Result.Log))
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.",
                            PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        }
                        else
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert(transSendMsj.Result.Log,
                            PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                        }
                        return;
                    }
                    // The decrement sits after both requests have succeeded, so any failure above
                    // leaves the stored count unchanged. For example, 3 stored attempts become 2,
                    // and the alert reports 2.
                    var newAttempt = attemps.intentos - 1;
                    attemps.intentos = newAttempt;
                    CallAttemptsDAO.Instance.Collection.Update(attemps);

                    await PopupNavigation.Instance.RemovePageAsync(loader);

                    var alert = new PopUpAlert($"Llamada enviada con exito, te restan {newAttempt} intentos.", PopUpAlert.TypeAlert.SUCCESS, "Cerrar");

                    await PopupNavigation.Instance.PushAsync(alert);

                    // Dismisses the success alert after three seconds if it is still on the popup
                    // stack. Returning false makes the timer fire only once.
                    Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                    {
                        if (PopupNavigation.Instance.PopupStack.Contains(alert))
                        {
                            PopupNavigation.Instance.RemovePageAsync(alert);
                        }
                        return false;
                    });

                    CallClientAction = false;
                }
            }
            catch (Exception ex)
            {
                // The loader may not have been pushed yet when the exception occurred, so it is
                // removed only if it is on the stack.
                Debug.WriteLine(ex.Message);
                CallClientAction = false;
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }

        private void GoToHome(object obj)
        {
        }

        /// <summary>
        /// Asks for camera permission and, if it is granted, opens a bottom popup whose Confirm
        /// event closes the popup and branches to the camera or gallery flow. On the path that
        /// shows the popup, this method leaves CameraOptionsAction set when it returns.
        /// </summary>
        async void SendImage(object obj)
        {
            try
            {
                if (!CameraOptionsAction)
                {
                    CameraOptionsAction = true;

                    var status = await Methods.Methods.RequestPermission<Permissions.Camera>();
                    if (status != PermissionStatus.Granted)
                    {
                        // Whether or not the user chooses to open the settings, the flag is
                        // cleared and the method returns without showing the options.
                        if (await Application.Current.MainPage.DisplayAlert("Esta función requiere acceso a la cámara.", "En la configuración del dispositivo activa la cámara.", "Ir a configuración", "Ahora no"))
                        {
                            DependencyService.Get<IAppSettings>().OpenAppSettings();
                            CameraOptionsAction = false;
                        }
                        CameraOptionsAction = false;
                        return;
                    }


                    var optionsCamera = new PopUpCameraOptions();
                    optionsCamera.Animation = Methods.Methods.AnimationPageFromBottom();
                    await PopupNavigation.Instance.PushAsync(optionsCamera);
                    // Both handlers are attached after the popup has been pushed, on every call
                    // that gets past the guard.
                    optionsCamera.Disappearing += OptionsCamera_Disappearing;

                    optionsCamera.Confirm += async (ev) =>
                  {
                      await PopupNavigation.Instance.RemovePageAsync(optionsCamera);
                      // Any event value other than Camara takes the gallery branch.
                      if (ev == PopUpCameraOptions.Evento.Camara)
                      {
                          OpenCameraAndSendMsj();
                      }
                      else
                      {
                          OpenGalleryAndSendMsj();
                      }
                  };
                }
            }
            catch (Exception)
            {
                CameraOptionsAction = false;

            }
        }

        /// <summary>
        /// Lets the user pick a gallery image and posts it to the active conversation. It reads the
        /// file bytes from the picked path and uploads them under a timestamped name. It then sends
        /// a message with empty text whose only file entry is the string returned by the upload. A
        /// cancelled pick (null) returns before the loader is shown.
        /// </summary>
        private async void OpenGalleryAndSendMsj()
        {
            var loader = Methods.Methods.Loader();

            try
            {

                MediaFile file = await Methods.Methods.OpenGallery();
                if (file == null)
                    return;

                await PopupNavigation.Instance.PushAsync(loader);

                string ImageName = file.Path;


                byte[] pics = File.ReadAllBytes(file.Path);

                // The name is built from the current time in ddMyyyy_HHmmss format followed by the
                // user id. A single M gives the month without padding, so day 05 of month 3 yields
                // 053 followed by the four-digit year.
                var transUploadProblemImage = await ApiCalls.SendImageChat($"{ DateTime.Now:ddMyyyy_HHmmss}_{ DataUser.MiUsuario.id_usuario}.png", pics);

                if (!transUploadProblemImage.IsSuccess())
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al subir la imagen, reintenta más tarde",
                       PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    return;
                }
                // A null upload result means nothing is sent. The server log, or the generic
                // connectivity text when the log is empty, is shown instead.
                if (transUploadProblemImage.Result.Result == null)
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    if (String.IsNullOrEmpty(transUploadProblemImage.Result.Log))
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.",
                       PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(transUploadProblemImage.Result.Log,
                        PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    }
                    return;

                }

                var files = new string[] { transUploadProblemImage.Result.Result };

                List<IntegranteInfo> intengrantes = new List<IntegranteInfo>();

                // Recipient selection works the same way as in CallClient, based on which chat id
                // is active.
                if (IdChatActive == _Chat.IDChatNegocio)
                {
                    _Chat.IntegrantesNegocio.ForEach(i => intengrantes.Add(new IntegranteInfo { id_chat = _Chat.IDChatNegocio, id_usuario = i.Id }));
                }
                else
                {
                    _Chat.IntegrantesReparto.ForEach(i => intengrantes.Add(new IntegranteInfo { id_chat = _Chat.IDChatReparto, id_usuario = i.Id }));
                }

                var transSendMsj = await ApiCalls.SendMsj(new SendMensaje
                {
                    files = files,
                    id_chat = IdChatActive,
                    id_pedido = _Chat.IdOrder,
                    id_remitente = DataUser.MiUsuario.id_usuario,
                    integrantes = intengrantes,
                    mensaje = ""
                });
                if (!transSendMsj.IsSuccess())
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al enviar el mensaje, reintenta más tarde",
                    PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    return;
                }
                else if (!transSendMsj.Result.Result)
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    if (String.IsNullOrEmpty(transSendMsj.Result.Log))
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.",
                        PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    }
                    else
                    {
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(transSendMsj.Result.Log,
                        PopUpAlert.TypeAlert.ERROR, "Cerrar"));
                    }
                    return;
                }

                // The refresh is not awaited, so the loader can close before the new message
                // appears in the list.
                _ViewModel.DownloadMsjs(IdChatActive, 0);

                // The call container is disabled only while the admin conversation is shown. In
                // that case, and if no timer is pending, a one-shot two-minute timer re-enables it
                // and restores full opacity.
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
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
                // An exception may come before the loader was pushed, so it is removed only when
                // present on the popup stack.
                if (PopupNavigation.Instance.PopupStack.Contains(loader))
                    await PopupNavigation.Instance.RemovePageAsync(loader);
            }
        }
    }


}
