/*
 * Runs a profile page: changing the profile photo, viewing it, listing comments, calling a support
 * contact, switching between three sections and editing the phone number. A photo goes from the
 * camera or gallery into a local preview, is uploaded, and the returned path is then saved to the
 * account through a second call. Boolean guard fields stop a second tap from opening a popup or
 * action that is already running. They are cleared again by Disappearing handlers, error paths or
 * catch blocks. Before network work a loader popup is pushed, and each handler removes it before
 * showing an alert.
 */
#region Usings
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.IO;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValleTo.ViewModels;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using ValleTo.Methods;
using static ValleTo.Models.Documents;
using ValleTo.Clases;
using ValleTo.Views.PopUps;
using ValleTo.Controllers;
#endregion

namespace ValleTo.Views.LoginAccount
{
    public partial class Profile : ContentPage
    {
        #region Methods
        /// <summary>
        /// Opens the camera-options popup, sliding in from the bottom. OpenCameraAction blocks a
        /// second popup until OptionsCamera_Disappearing clears it. The Confirm handler chooses
        /// camera or gallery, shows a local preview, uploads the bytes, then stores the returned
        /// path on the account and in the view model.
        /// </summary>
        async void OpenCamera()
        {
            // The loader is created before the popup so that the catch inside the Confirm handler
            // can find it on the popup stack and remove it.
            var loader = Methods.Methods.Loader();
            try
            {
                if (!OpenCameraAction)
                {
                    OpenCameraAction = true;
                    PopUpCameraOptions optionsCamera = new PopUpCameraOptions
                    {
                        Animation = Methods.Methods.AnimationPageFromBottom()
                    };
                    await PopupNavigation.Instance.PushAsync(optionsCamera);
                    // The handler is attached after the push returns, and it fires whenever the
                    // options popup leaves the stack, including the removal in the Confirm
                    // handler.
                    optionsCamera.Disappearing += OptionsCamera_Disappearing;
                    optionsCamera.Confirm += async (ev) =>
                    {
                        try
                        {
                        // Removing the options popup first means the camera or gallery opens over
                        // the page, and Disappearing has already cleared OpenCameraAction before
                        // the upload starts.
                        await PopupNavigation.Instance.RemovePageAsync(optionsCamera);

                        if (ev == PopUpCameraOptions.Evento.Camera)
                        {
                            MediaFile file = await Methods.Methods.OpenCamera();

                            // A null file means nothing was captured; the loader has not been
                            // pushed yet, so returning leaves nothing to clean up.
                            if (file == null) return;

                            await PopupNavigation.Instance.PushAsync(loader);

                            byte[] im = File.ReadAllBytes(file.Path);

                            // The factory wraps the same byte array in a new MemoryStream on each
                            // call, so the source can be read again by each of its three
                            // consumers.
                            var image = ImageSource.FromStream(() =>
                            {
                                return new MemoryStream(im);
                            });

                            // The preview is set before the upload, so it stays on screen even if
                            // a later step fails and returns.
                            _ViewModel.PhotoPerfil = image;
                            photoB = image;
                            imgPerfil.Source = image;
                            photoA = im;

                            // The file name joins the current local time (two-digit day, unpadded
                            // month, four-digit year, then HHmmss) with the user id and a .png
                            // extension.
                            var transRoute = await ApiCalls.SendProfilePhoto($"{DateTime.Now:ddMyyyy_HHmmss}_{DataApplication.DataUser.MiUsuario.id_usuario}.png", photoA);

                            // Results have two layers: the outer IsSuccess covers the call itself,
                            // and the inner Result.IsSuccess covers the server's answer.
                            if (transRoute.IsSuccess() == false)
                            {

                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al enviar la foto de perfil, reintenta más tarde", PopUpAlert.TypeAlert.ERROR));
                                return;
                            }
                            if (transRoute.Result.IsSuccess() == false)
                            {

                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                // An empty server Log falls back to a generic connection message;
                                // otherwise the server's own text is shown.
                                if (string.IsNullOrEmpty(transRoute.Result.Log))
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR));
                                    return;
                                }
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert(transRoute.Result.Log, PopUpAlert.TypeAlert.ERROR));
                                return;
                            }

                            // The path returned by the upload, transRoute.Result.Result, is what
                            // gets written to the account.
                            var transUpdateAccount = await ApiCalls.UpdateProfilePhoto(transRoute.Result.Result);

                            if (transUpdateAccount.IsSuccess() == false)
                            {
                                
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al actualizar los datos de tu cuenta, reintenta más tarde", PopUpAlert.TypeAlert.ERROR));
                                return;
                            }
                            // Here the server answer is a boolean in Result.Result rather than an
                            // IsSuccess() call.
                            if (transUpdateAccount.Result.Result == false)
                            {
                                await PopupNavigation.Instance.RemovePageAsync(loader);

                                if (string.IsNullOrEmpty(transUpdateAccount.Result.Log))
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR));
                                    return;
                                }
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert(transUpdateAccount.Result.Log, PopUpAlert.TypeAlert.ERROR));
                                return;
                            }

                            PopUpAlert alert = new PopUpAlert("Foto actualizada correctamente", PopUpAlert.TypeAlert.SUCCESS);
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            await PopupNavigation.Instance.PushAsync(alert);
                            // The timer runs once, because returning false stops it, and after 3
                            // seconds it removes the success alert only if the user has not
                            // already closed it.
                            Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                            {
                                if ((PopupNavigation.Instance.PopupStack).Contains(alert))
                                {
                                    PopupNavigation.Instance.RemovePageAsync(alert);
                                }
                                return false;

                            });


                            _ViewModel.FotoPerfil = transRoute.Result.Result;

                            DataApplication.DataUser.MiUsuario.foto = transRoute.Result.Result;
                            // This overwrites the assignment two lines above with a full address:
                            // for a stored foto "p/a.png" it becomes ApiServices.URL + "/p/a.png",
                            // and an empty foto falls back to "Perfil.png".
                            _ViewModel.FotoPerfil = string.IsNullOrEmpty(DataApplication.DataUser.MiUsuario.foto) ? "Perfil.png" : Services.ApiServices.URL + "/" + DataApplication.DataUser.MiUsuario.foto;

                        }
                        else
                        {
                            // The gallery branch repeats the camera flow step by step; only the
                            // preview stream source differs.
                            MediaFile file = await Methods.Methods.OpenGallery();

                            if (file == null) return;

                            await PopupNavigation.Instance.PushAsync(loader);

                            // The upload uses these bytes, read before the preview factory below
                            // disposes the MediaFile.
                            byte[] im = File.ReadAllBytes(file.Path);

                            // Unlike the camera branch, the preview reads the MediaFile's own
                            // stream, and the file is disposed as soon as the factory runs.
                            var image = ImageSource.FromStream(() =>
                            {
                                Stream stream = file.GetStream();
                                file.Dispose();
                                return stream;
                            });

                            _ViewModel.PhotoPerfil = image;
                            photoB = image;
                            imgPerfil.Source = image;
                            photoA = im;

                            var transRoute = await ApiCalls.SendProfilePhoto($"{DateTime.Now:ddMyyyy_HHmmss}_{DataApplication.DataUser.MiUsuario.id_usuario}.png", photoA);

                            if (transRoute.IsSuccess() == false)
                            {
                                
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al enviar la foto de perfil, reintenta más tarde", PopUpAlert.TypeAlert.ERROR));
                                return;
                            }
                            if (transRoute.Result.IsSuccess() == false)
                            {
                                
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                if (string.IsNullOrEmpty(transRoute.Result.Log))
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR));
                                    return;
                                }
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert(transRoute.Result.Log, PopUpAlert.TypeAlert.ERROR));
                                return;
                            }

                            var transUpdateAccount = await ApiCalls.UpdateProfilePhoto(transRoute.Result.Result);

                            if (transUpdateAccount.IsSuccess() == false)
                            {
                                
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al actualizar los datos de tu cuenta, reintenta más tarde", PopUpAlert.TypeAlert.ERROR));
                                return;
                            }
                            if (transUpdateAccount.Result.Result == false)
                            {
                                
                                await PopupNavigation.Instance.RemovePageAsync(loader);

                                if (string.IsNullOrEmpty(transUpdateAccount.Result.Log))
                                {
                                    await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR));
                                    return;
                                }
                                await PopupNavigation.Instance.PushAsync(new PopUpAlert(transUpdateAccount.Result.Log, PopUpAlert.TypeAlert.ERROR));
                                return;
                            }

                            PopUpAlert alert = new PopUpAlert("Foto actualizada correctamente", PopUpAlert.TypeAlert.SUCCESS);
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                            await PopupNavigation.Instance.PushAsync(alert);
                            Device.StartTimer(TimeSpan.FromSeconds(3), () =>
                            {
                                if ((PopupNavigation.Instance.PopupStack).Contains(alert))
                                {
                                    PopupNavigation.Instance.RemovePageAsync(alert);
                                }
                                return false;

                            });


                            _ViewModel.FotoPerfil = transRoute.Result.Result;

                            DataApplication.DataUser.MiUsuario.foto = transRoute.Result.Result;
                            _ViewModel.FotoPerfil = string.IsNullOrEmpty(DataApplication.DataUser.MiUsuario.foto) ? "Perfil.png" : Services.ApiServices.URL + "/" + DataApplication.DataUser.MiUsuario.foto;

                        }
                        }
                        catch (Exception)
                        {
                            // Any exception in either branch only removes the loader if it is
                            // still on the stack; no alert is shown.
                            if ((PopupNavigation.Instance.PopupStack).Contains(loader))
                            {
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                            }
                        }
                    };
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Lets OpenCamera show the options popup again once the current one has left the stack.
        /// </summary>
        private void OptionsCamera_Disappearing(object sender, EventArgs e)
        {
            OpenCameraAction = false;
        }
        /// <summary>
        /// Shows the current FotoPerfil value, either the full photo address or "Perfil.png", in a
        /// popup; isPageOpen prevents stacking a second copy.
        /// </summary>
        async void ShowProfilePhoto()
        {
            if (!isPageOpen)
            {
                isPageOpen = true;
                var page = new PopUpShowProfilePhoto(_ViewModel.FotoPerfil, true);
                await PopupNavigation.Instance.PushAsync(page);
                page.Close += async (ev) =>
                {
                    switch (ev)
                    {
                        // Close and Delete both just remove the popup and clear the flag; in the
                        // Delete case the flag is cleared before the removal is awaited.
                        case PopUpShowProfilePhoto.Evento.Close:
                            await PopupNavigation.Instance.RemovePageAsync(page);
                            isPageOpen = false;
                            break;

                        case PopUpShowProfilePhoto.Evento.Delete:
                            isPageOpen = false;
                            await PopupNavigation.Instance.RemovePageAsync(page);
                            break;
                    }
                };
            }
        }
        /// <summary>
        /// Clears CameraOptionsAction when a popup this handler is attached to disappears.
        /// </summary>
        private void Options_Disappearing(object sender, EventArgs e)
        {
            CameraOptionsAction = false;
        }
        /// <summary>
        /// Removes this page from the navigation stack and drops its "updatePhone" subscription.
        /// CloseAction is set and cleared within the same synchronous call, and the catch clears it
        /// if removal throws.
        /// </summary>
        private void Back(object obj)
        {
            try
            {
                if (!CloseAction)
                {
                    CloseAction = true;
                    Navigation.RemovePage(this);
                    MessagingCenter.Unsubscribe<string>(this, "updatePhone");
                    CloseAction = false;
                }
            }
            catch (Exception)
            {
                CloseAction = false;
            }
        }
        /// <summary>
        /// Any "CloseProfile" message published with a string sender removes this page; exceptions
        /// from subscribing are swallowed.
        /// </summary>
        private void SubscribeEvents()
        {
            try
            {
                MessagingCenter.Subscribe<string>(this, "CloseProfile", sender =>
                {
                    Navigation.RemovePage(this);
                });
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Fetches comments behind a loader and opens them in a popup. OpenCommentsAction is
        /// cleared on every error return, in the catch, and when the comments popup disappears.
        /// </summary>
        async void OpenComments_Tapped(object sender, EventArgs e)
        {
            var loader = Methods.Methods.Loader();
            try
            {
                if (!OpenCommentsAction)
                {
                    OpenCommentsAction = true;
                    await PopupNavigation.Instance.PushAsync(loader);

                    var transRates = await ApiCalls.GetComentarios();

                    #region RESULT
                    // Same two-layer result check as the photo upload: a call failure gives a
                    // fixed message, and a server failure gives its Log or the connection message.
                    if (transRates.IsSuccess() == false)
                    {
                        
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                        OpenCommentsAction = false;
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert("Ocurrió un error al descargar los comentarios, reintenta más tarde", PopUpAlert.TypeAlert.ERROR));
                        return;
                    }
                    if (transRates.Result.IsSuccess() == false)
                    {
                        
                            await PopupNavigation.Instance.RemovePageAsync(loader);
                        OpenCommentsAction = false;
                        if (string.IsNullOrEmpty(transRates.Result.Log))
                        {
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR));
                            return;
                        }
                        await PopupNavigation.Instance.PushAsync(new PopUpAlert(transRates.Result.Log, PopUpAlert.TypeAlert.ERROR));
                        return;
                    }

                    #endregion

                    // The loader is removed before the comments popup is pushed, so the two never
                    // show together.
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                    var c = new PopUpComentsOrders(transRates.Result.Result);
                    // The handler is attached before the push so that closing the comments popup
                    // in any way re-enables this tap.
                    c.Disappearing += PageComents_Disappearing;
                    await PopupNavigation.Instance.PushAsync(c);
                }
            }
            catch (Exception e1)
            {
                OpenCommentsAction = false;
                if ((PopupNavigation.Instance.PopupStack).Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
        }
        private void PageComents_Disappearing(object sender, EventArgs e)
        {
            OpenCommentsAction = false;
        }
        /// <summary>
        /// Calls the support contact whose id_SoporteTipoContacto is 3. clickCell blocks repeat
        /// taps until the method ends or permission is refused.
        /// </summary>
        async void CallAdmin_Tapped()
        {
            if (clickCell) return;
            clickCell = true;

            // Phone permission is checked first and requested only when it is not already granted.
            PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<PhonePermission>();

            if (status != PermissionStatus.Granted)
            {
                status = await CrossPermissions.Current.RequestPermissionAsync<PhonePermission>();
            }

            // The second test adds nothing, because Denied is also not Granted; any status other
            // than Granted stops here.
            if (status != PermissionStatus.Granted ||  status == PermissionStatus.Denied)
            {
                clickCell = false;
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Debes conceder el acceso a las llamadas telefónicas para continuar", PopUpAlert.TypeAlert.ERROR));
                return;
            }
            try
            {
                // The contact list is cached on DataApplication.DataUser after the first fetch
                // that returns a non-empty list; later taps skip the network call.
                if (DataApplication.DataUser.contactoSoporte == null)
                {
                    var transRoute = await ApiCalls.GetContactoAdministradores(DataApplication.DataUser.MiUsuario.id_sucursal);

                    if (transRoute.IsSuccess() == true)
                    {
                        if (transRoute.Result.IsSuccess() == true)
                        {
                            if (transRoute.Result.Result != null && transRoute.Result.Result.Count() > 0)
                            {
                                DataApplication.DataUser.contactoSoporte = transRoute.Result.Result;

                                // Find returns the first type-3 contact or null. The dialed string
                                // is prefijo followed by numero, so "+1" and "2345" dial "+12345".
                                var callAdmin = transRoute.Result.Result.Find(x => x.id_SoporteTipoContacto == 3);

                                if (callAdmin != null)
                                {
                                    PhoneDialer.Open(callAdmin.prefijo + callAdmin.numero);
                                }
                                
                            }
                        }
                        else
                        {
                            // This alert appears only when the server answer fails. A failed call,
                            // an empty list or a missing type-3 contact end silently.
                            await PopupNavigation.Instance.PushAsync(new PopUpAlert("El administrador no ha configurado un número de contacto", PopUpAlert.TypeAlert.ERROR));
                        }
                    }
                }
                else
                {
                
                    // Cached path: it uses the list stored by an earlier fetch, with the same
                    // type-3 lookup.
                    var callAdmin = DataApplication.DataUser.contactoSoporte.Find(x => x.id_SoporteTipoContacto == 3);

                    if (callAdmin != null)
                    {
                        PhoneDialer.Open(callAdmin.prefijo + callAdmin.numero);
                    }
                }
                
                
            }
            catch (ArgumentNullException anEx)
            {
                // Raised during the dial, this is reported as a bad number and written to the
                // console.
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("¡Error al realizar la llamada!, El número es incorrecto, verifica con tu Administrador", PopUpAlert.TypeAlert.ERROR));
                Console.WriteLine("Error de formato en numero, " + anEx?.ToString());
            }
            catch (FeatureNotSupportedException ex)
            {
                // Phone Dialer is not supported on this device.
                var callAdmin = DataApplication.DataUser.contactoSoporte.Find(x => x.id_SoporteTipoContacto == 3);
                
                // The clipboard task is discarded rather than awaited, so the alert appears
                // without waiting for the copy to finish.
                _ = Clipboard.SetTextAsync(callAdmin.prefijo +callAdmin.numero);
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("Esta caracteristica no esta disponible en tu dispositivo, se ha copiado el nímero a tu portapapeles.", PopUpAlert.TypeAlert.ERROR));
                Console.WriteLine("Error, " + ex?.ToString());
            }
            catch (Exception ex)
            {
                await PopupNavigation.Instance.PushAsync(new PopUpAlert("¡Error al realizar la llamada, intenta más tarde", PopUpAlert.TypeAlert.ERROR));
                Console.WriteLine("Error, " + ex?.ToString());
            }
            // Reached after the try and every catch, so any failure while calling still re-enables
            // the tap.
            clickCell = false;
        }
        /// <summary>
        /// Switches between the Información, Horario and Documentación sections, showing exactly
        /// one of the three stack layouts. The Visible* flags make selecting the already-open
        /// section do nothing.
        /// </summary>
        async void segment_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
            var loader = Methods.Methods.Loader();
            try
            {
                var item = e.SelectedItem as string;

                if (item != null)
                {
                    switch (item)
                    {
                        case "Información":
                            if (!VisibleInfo)
                            {
                                // Información reloads the account status behind a loader each time
                                // it is entered.
                                await PopupNavigation.Instance.PushAsync(loader);
                                stackInformacion.IsVisible = true;
                                stackHorario.IsVisible = false;
                                stackDocumentos.IsVisible = false;
                                VisibleInfo = true;
                                VisibleHorario = false;
                                VisibleDocumentos = false;
                                // The property is cleared before the await, so bound views show no
                                // status until the new value arrives.
                                _ViewModel.EstadoCuenta = null;
                                _ViewModel.EstadoCuenta = await _ViewModel.GetEstatusCuenta();
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                            }
                            break;

                        case "Horario":
                            // Horario only toggles visibility and loads no data.
                            if (!VisibleHorario)
                            {
                                stackInformacion.IsVisible = false;
                                stackHorario.IsVisible = true;
                                stackDocumentos.IsVisible = false;
                                VisibleInfo = false;
                                VisibleHorario = true;
                                VisibleDocumentos = false;
                            }
                            break;

                        case "Documentación":
                            if (!VisibleDocumentos)
                            {
                                await PopupNavigation.Instance.PushAsync(loader);
                                stackInformacion.IsVisible = false;
                                stackHorario.IsVisible = false;
                                stackDocumentos.IsVisible = true;
                                VisibleInfo = false;
                                VisibleHorario = false;
                                VisibleDocumentos = true;
                                // Documentos is cleared and then reloaded from the view model, and
                                // listHelper keeps the same loaded list.
                                _ViewModel.Documentos = null;
                                _ViewModel.Documentos = await _ViewModel.SetListDocumentos();
                                listHelper = _ViewModel.Documentos;
                                await PopupNavigation.Instance.RemovePageAsync(loader);
                            }
                            break;
                    }
                }
            }
            catch (Exception e1)
            {
                // The visibility flags are already set when a load throws, so selecting the same
                // section again will not retry until another section is chosen.
                if ((PopupNavigation.Instance.PopupStack).Contains(loader))
                {
                    await PopupNavigation.Instance.RemovePageAsync(loader);
                }
            }
        }
        #endregion
        /// <summary>
        /// Opens the phone-edit popup once; EditPhoneAction is cleared when it disappears, or here
        /// if pushing it throws.
        /// </summary>
        async void EditPhone_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!EditPhoneAction)
                {
                    EditPhoneAction = true;
                    var popup = new PopUpNewPhone();
                    popup.Disappearing += EditPhone_Disappearing;
                    await PopupNavigation.Instance.PushAsync(popup);
                }
            }
            catch (Exception)
            {
                EditPhoneAction = false;
            }
        }
        /// <summary>
        /// Re-enables EditPhone_Tapped after the phone popup leaves the stack.
        /// </summary>
        private void EditPhone_Disappearing(object sender, EventArgs e)
        {
            EditPhoneAction = false;
        }
    }
}
