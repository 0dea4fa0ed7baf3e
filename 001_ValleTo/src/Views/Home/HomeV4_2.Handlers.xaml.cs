/*
 * Handles the home page's buttons and taps for the current delivery taken from
 * _VM.orderHelperHome, using its idOrder and idTipoServicio. Each handler looks up the local
 * record, a Pedido from OrdersDAO for type 1 or a ServicioInfo from ServicesDAO for the FAVOR
 * types, then opens a popup, launches the maps app, or moves the status forward through ApiCalls.
 * Page-level boolean flags such as ChatListAction, ShowReferencesAction and ChangeEstatusAction
 * block repeated taps. They are set on entry and cleared by the matching Disappearing handler, on
 * early returns or in catch blocks. App.Page is set to "ChatList" or "Finish" while those pages
 * are open and back to "Home" when they close.
 */
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ValleTo.Clases;
using ValleTo.Controllers;
using ValleTo.DAO;
using ValleTo.Enums;
using ValleTo.Methods;
using ValleTo.Models;
using static ValleTo.Models.Estatus;
using static ValleTo.Models.OrdersUI;
using static ValleTo.Models.Servicio;
using ValleTo.ViewModels;
using ValleTo.Views;
using ValleTo.Views.Chats;
using ValleTo.Views.Orders;
using ValleTo.Views.PopUps;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ValleTo.Views.Home
{
	public partial class HomeV4_2 : ContentPage
	{
		//Abrir chat
		private async void btnChat_Clicked(object sender, EventArgs e)
		{
			try
			{
				// The flag stays set while the chat list is open, and only ChatList_Disappearing
				// clears it, so taps during that time do nothing.
				if (!ChatListAction)
				{
					ChatListAction = true;

					ChatList pageChats = new ChatList();
					// The unread indicator is hidden as soon as the list is opened.
					indicatorChat.IsVisible = false;
					pageChats.Animation = ValleTo.Methods.Methods.AnimationPageFromLeft();
					await PopupNavigation.Instance.PushAsync(pageChats, true);
					App.Page = "ChatList";
					// The handler is attached after the awaited push, so it runs when this popup
					// closes.
					pageChats.Disappearing += ChatList_Disappearing;
				}
			}
			catch (Exception exc)
			{
				ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(exc.Message + exc.StackTrace, "HomeV4_2", "btnChat_Clicked"));
			}
		}

		private void ChatList_Disappearing(object sender, EventArgs e)
		{
			ChatListAction = false;
			// After the chat list closes, GetNumMsjs is called and App.Page goes back to "Home".
			GetNumMsjs();
			App.Page = "Home";
		}
		private async void btnShowProducts_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (!ShowProductsAction)
				{
					ShowProductsAction = true;

					// The popup gets idOrder cast to int and the service type. The flag is cleared
					// when the popup disappears or if creating or pushing it throws.
					PopUpProductsOrders productsPage = new PopUpProductsOrders((int)_VM.orderHelperHome.idOrder, _VM.orderHelperHome.idTipoServicio);
					await PopupNavigation.Instance.PushAsync(productsPage, true);
					productsPage.Disappearing += ProductsPage_Disappearing;

				}
			}
			catch (Exception exc)
			{
				ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(exc.Message + exc.StackTrace, "HomeV4_2", "btnShowProducts_Clicked"));
				ShowProductsAction = false;
			}
		}
		private void ProductsPage_Disappearing(object sender, EventArgs e)
		{
			ShowProductsAction = false;
		}
		private void btnObjects_Clicked(object sender, EventArgs e)
		{
			try
			{
				// For errands, the id_servicio of a ServicioInfo is matched against the same
				// idOrder that holds the Pedido ID for type 1.
				ServicioInfo servicio = ServicesDAO.Instance.Collection.FindOne(s => s.id_servicio == _VM.orderHelperHome.idOrder);

				PopUpProductsFavors productsPage = new PopUpProductsFavors(servicio.Articulos);

				PopupNavigation.Instance.PushAsync(productsPage, true);
			}
			catch (Exception exc)
			{
				ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(exc.Message + exc.StackTrace, "HomeV4_2", "btnObjects_Clicked"));
			}
		}

		//Mostrar referencias
		private void btnReferences_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (!ShowReferencesAction)
				{
					ShowReferencesAction = true;

					// These stay empty if the type is neither 1 nor a FAVOR type, and the popup is
					// then shown with empty text.
					string ReferenciaOrigen = "";
					string ReferenciaDestino = "";
					string FachadaReferenciaOrigen = "";
					string FachadaReferenciaDestino = "";
					// Only type 1 fills the facade list from the branch. Errands pass an empty
					// list.
					List<string> fachadas = new List<string>();

					if (_VM.orderHelperHome.idTipoServicio.Equals(1))
					{
						Pedido order = OrdersDAO.Instance.Collection.FindOne(o => o.ID == _VM.orderHelperHome.idOrder);
						if (order == null)
						{
							ShowReferencesAction = false;
							return;
						}

						ReferenciaOrigen = order.Sucursal.referencia;
						ReferenciaDestino = order.referencia;
						fachadas = order.Sucursal.fachadas;
						// For orders, the branch's direccion is the pickup address label. For
						// errands, the label is built from calle, numeroExterior and colonia
						// joined by single spaces, for example "Juárez 15 Centro".
						FachadaReferenciaOrigen = order.Sucursal.direccion;
						FachadaReferenciaDestino = order.direccion;
					}
					else if (_VM.orderHelperHome.idTipoServicio.Equals((int)TipoServicioEnum.FAVOR) || _VM.orderHelperHome.idTipoServicio.Equals((int)TipoServicioEnum.FAVOR_MOTO))
					{
						var servicio = ServicesDAO.Instance.Collection.FindOne(s => s.id_servicio == _VM.orderHelperHome.idOrder);
						if (servicio == null)
						{
							ShowReferencesAction = false;
							return;
						}

						ReferenciaOrigen = servicio.DireccionOrigen.referencia;
						ReferenciaDestino = servicio.DireccionDestino.referencia;
						FachadaReferenciaOrigen = servicio.DireccionOrigen.calle + " " + servicio.DireccionOrigen.numeroExterior + " " + servicio.DireccionOrigen.colonia;
						FachadaReferenciaDestino = servicio.DireccionDestino.calle + " " + servicio.DireccionDestino.numeroExterior + " " + servicio.DireccionDestino.colonia;
					}

					// ShowDataNegocio (an order's) or ShowDataRecoleccion (an errand's) chooses the
					// pickup (business or origin) side; otherwise the drop-off side is shown.
					if (_VM.ShowDataNegocio || _VM.ShowDataRecoleccion)
					{
						// The boolean argument is true on the pickup side and false on the
						// drop-off side.
						PopUpReferences references = new PopUpReferences("Dirección del negocio", ReferenciaOrigen, fachadas, true, FachadaReferenciaOrigen);
						references.Animation = ValleTo.Methods.Methods.AnimationPageFromBottom();
						references.Disappearing += PopReferences_Disappearing;
						PopupNavigation.Instance.PushAsync(references, true);
					}
					else
					{
						PopUpReferences references = new PopUpReferences("Dirección del cliente", ReferenciaDestino, fachadas, false, FachadaReferenciaDestino);
						references.Animation = ValleTo.Methods.Methods.AnimationPageFromBottom();
						references.Disappearing += PopReferences_Disappearing;
						PopupNavigation.Instance.PushAsync(references, true);
					}

					// PushAsync is not awaited, so the flag is released as soon as the push
					// starts. PopReferences_Disappearing clears it again when the popup closes.
					ShowReferencesAction = false;
				}
			}
			catch (Exception exc)
			{
				ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(exc.Message + exc.StackTrace, "HomeV4_2", "btnReferences_Clicked"));
				ShowReferencesAction = false;
			}
		}
		private void PopReferences_Disappearing(object sender, EventArgs e)
		{
			ShowReferencesAction = false;
		}

		//Mostrar ubicaciones
		private async void btnShowMap_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (!OpenMapAction)
				{
					OpenMapAction = true;

					// The coordinates stay 0 unless one of the two type branches below fills them.
					decimal latL = 0;
					decimal longL = 0;

					decimal latLDestino = 0;
					decimal longLDestino = 0;

					if (_VM.orderHelperHome.idTipoServicio.Equals(1))
					{
						Pedido order = OrdersDAO.Instance.Collection.FindOne(o => o.ID == _VM.orderHelperHome.idOrder);
						if (order == null)
						{
							OpenMapAction = false;
							return;
						}

						// For orders, the pickup point is the branch location and the destination
						// is the client's stored coordinates.
						latL = order.Sucursal.latitud;
						longL = order.Sucursal.longitud;

						latLDestino = order.clienteLatitud;
						longLDestino = order.clienteLongitud;
					}
					else if (_VM.orderHelperHome.idTipoServicio.Equals((int)TipoServicioEnum.FAVOR) || _VM.orderHelperHome.idTipoServicio.Equals((int)TipoServicioEnum.FAVOR_MOTO))
					{
						ServicioInfo servicio = ServicesDAO.Instance.Collection.FindOne(s => s.id_servicio == _VM.orderHelperHome.idOrder);
						if (servicio == null)
						{
							OpenMapAction = false;
							return;
						}

						latL = servicio.DireccionOrigen.latitud;
						longL = servicio.DireccionOrigen.longitud;

						latLDestino = servicio.DireccionDestino.latitud;
						longLDestino = servicio.DireccionDestino.longitud;
					}

					if (_VM.ShowDataNegocio || _VM.ShowDataRecoleccion)
					{
						// Location takes doubles, so the stored decimal coordinates are converted
						// here.
						var location = new Location((double)latL, (double)longL);
						var options = new MapLaunchOptions { Name = "Maps", NavigationMode = NavigationMode.Driving };
						// Map.OpenAsync hands the point to the device's map app in driving mode.
						// The flag is cleared only after that call returns.
						await Map.OpenAsync(location, options);
						OpenMapAction = false;
					}
					else
					{
						var location = new Location((double)latLDestino, (double)longLDestino);
						var options = new MapLaunchOptions { Name = "Maps", NavigationMode = NavigationMode.Driving };
						await Map.OpenAsync(location, options);
						OpenMapAction = false;
					}

					OpenMapAction = false;
				}


			}
			catch (Exception exc)
			{
				ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(exc.Message + exc.StackTrace, "HomeV4_2", "btnShowMap_Clicked"));
				OpenMapAction = false;
			}
		}

		/// <summary>
		/// Shows the branch facade photos. It only searches OrdersDAO, so when no Pedido has that
		/// ID it clears the flag and returns without a popup.
		/// </summary>
		private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
		{
			try
			{
				if (!ShowFachadasAction)
				{
					ShowFachadasAction = true;

					Pedido order = OrdersDAO.Instance.Collection.FindOne(o => o.ID == _VM.orderHelperHome.idOrder);
					if (order == null)
					{
						ShowFachadasAction = false;
						return;
					}

					PopUpShowPhoto popupPhotos = new PopUpShowPhoto(order.Sucursal.fachadas);
					popupPhotos.Disappearing += Fachadas_Disappearing;
					// The push is not awaited, and Fachadas_Disappearing releases the flag when
					// the photo popup closes.
					PopupNavigation.Instance.PushAsync(popupPhotos, true);
				}
			}
			catch (Exception exc)
			{
				ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(exc.Message + exc.StackTrace, "HomeV4_2", "TapGestureRecognizer_Tapped"));
				ShowFachadasAction = false;
			}
		}
		private void Fachadas_Disappearing(object sender, EventArgs e)
		{
			ShowFachadasAction = false;
		}

		//Cambiar estatus
		private async void btnChangeEstatus_Clicked(object sender, EventArgs e)
		{
			// The loader is created before the try block so the Confirm handlers and the catch
			// block can all remove the same instance.
			var loader = ValleTo.Methods.Methods.Loader();

			try
			{
				if (!ChangeEstatusAction)
				{
					ChangeEstatusAction = true;

					if (_VM.orderHelperHome.idTipoServicio.Equals(1))
					{
						Pedido orderSelected = OrdersDAO.Instance.Collection.FindOne(o => o.ID == _VM.orderHelperHome.idOrder);
						if (orderSelected == null)
						{
							ChangeEstatusAction = false;
							return;
						}

						// Status 10 opens the finish page at once, with no confirmation.
						// ChangeEstatusAction stays set until PageFinish_Disappearing clears it.
						if (orderSelected.id_estatus.Equals(10))
						{
							FinishOrder(orderSelected);
							return;
						}
						// Any status below 6 only shows a warning and ends the flow without
						// calling the server.
						if (orderSelected.id_estatus < 6)
						{
							await PopupNavigation.Instance.PushAsync(new PopUpAlert("El negocio aún no tiene tu pedido listo, espera a que realice el cambio de estatus.", PopUpAlert.TypeAlert.WARNING, "Cerrar"), true);
							ChangeEstatusAction = false;
							return;
						}
						// This local is captured by the Confirm handler so the handler runs its
						// body only once per dialog, even if Confirm is raised again.
						bool changeStatusAction = false;
						PopUpConfirm pageConfirm = new PopUpConfirm("¿Estás seguro de cambiar el estatus al pedido?");
						await PopupNavigation.Instance.PushAsync(pageConfirm, true);
						// The dialog is removed inside the Confirm handler before the request is
						// sent, so this handler clears ChangeEstatusAction while the request may
						// still be running.
						pageConfirm.Disappearing += PageConfirm_Disappearing;
						pageConfirm.Confirm += async (ev) =>
						{
							if (changeStatusAction)
							{
								return;
							}

							changeStatusAction = true;
							await PopupNavigation.Instance.RemovePageAsync(pageConfirm, true);
							// Any answer other than SI ends the flow once the dialog has been
							// removed.
							if (ev == PopUpConfirm.Evento.SI)
							{

								int idToChange = 0;

								// The next status is chosen here: 6 and 7 both go to 8, 8 goes to
								// 9 and 9 goes to 10. For example, an order at 9 sends id_estatus
								// 10. Case 10 and the default leave idToChange at 0, so the check
								// below returns before the loader or any request.
								switch (orderSelected.id_estatus)
								{
									case 7:
										idToChange = 8;
										break;
									case 6:
										idToChange = 8;
										break;
									case 8:
										idToChange = 9;
										break;
									case 9:
										idToChange = 10;
										break;
									case 10:
										FinishOrder(orderSelected);
										break;
									default:
										await PopupNavigation.Instance.PushAsync(new PopUpAlert("El negocio aún no tiene tu pedido listo, espera a que realice el cambio de estatus.", PopUpAlert.TypeAlert.WARNING, "Cerrar"), true);
										break;
								}

								if (idToChange == 0)
								{
									return;
								}
								await PopupNavigation.Instance.PushAsync(loader, true);
								// The request copies the order's client, partner, delivery partner
								// and branch ids and sends lat and lng as 0.
								var transChangeEstatus = await ApiCalls.ChangeEstatusOrder(new CambioEstatus()
								{
									id_cliente = orderSelected.id_cliente,
									id_estatus = idToChange,
									id_pedido = orderSelected.ID,
									id_socio = orderSelected.id_socio,
									id_socio_reparto = orderSelected.id_socio_reparto,
									id_sucursal = orderSelected.id_sucursal,
									lat = 0,
									lng = 0,
								});

								// Success needs three checks: the transport call, the inner result
								// and its boolean value. On each failure the loader is removed,
								// the flag is cleared, and an alert shows the Log text if there is
								// one or a generic connection message if not.
								if (transChangeEstatus.IsSuccess())
								{
									if (transChangeEstatus.Result.IsSuccess())
									{
										if (transChangeEstatus.Result.Result)
										{
											LoadOrders();
											// LoadOrders closes every popup, the loader too.
											if (PopupNavigation.Instance.PopupStack.Contains(loader))
												await PopupNavigation.Instance.RemovePageAsync(loader, true);
											ChangeEstatusAction = false;
										}
										else
										{
											await PopupNavigation.Instance.RemovePageAsync(loader, true);
											ChangeEstatusAction = false;
											if (string.IsNullOrEmpty(transChangeEstatus.Result.Log))
											{
												await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
											}
											else
											{
												await PopupNavigation.Instance.PushAsync(new PopUpAlert(transChangeEstatus.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
											}
										}
									}
									else
									{
										await PopupNavigation.Instance.RemovePageAsync(loader, true);
										ChangeEstatusAction = false;
										if (string.IsNullOrEmpty(transChangeEstatus.Result.Log))
										{
											await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
										}
										else
										{
											await PopupNavigation.Instance.PushAsync(new PopUpAlert(transChangeEstatus.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
										}
									}
								}
								else
								{
									await PopupNavigation.Instance.RemovePageAsync(loader, true);
									ChangeEstatusAction = false;
									if (string.IsNullOrEmpty(transChangeEstatus.Log))
									{
										await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
									}
									else
									{
										await PopupNavigation.Instance.PushAsync(new PopUpAlert(transChangeEstatus.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
									}
								}
							}
						};
					}
					else if (_VM.orderHelperHome.idTipoServicio.Equals((int)TipoServicioEnum.FAVOR_MOTO) || _VM.orderHelperHome.idTipoServicio.Equals((int)TipoServicioEnum.FAVOR))
					{
						// The errand flow follows the same pattern, using ServicioInfo records and
						// EstatusServicioEnum values.
						ServicioInfo servicioSelected = ServicesDAO.Instance.Collection.FindOne(s => s.id_servicio == _VM.orderHelperHome.idOrder);
						if (servicioSelected == null)
						{
							ChangeEstatusAction = false;
							return;
						}

						// A service that is already COMPLETADO opens the finish page with no
						// confirmation and no request.
						if (servicioSelected.id_estatus.Equals((int)EstatusServicioEnum.COMPLETADO))
						{
							FinishService(servicioSelected);
							return;
						}

						PopUpConfirm pageConfirm = new PopUpConfirm("¿Estás seguro de cambiar el estatus al favor");

						await PopupNavigation.Instance.PushAsync(pageConfirm, true);

						// This local guards the Confirm handler against running twice. It is reset
						// once the request has been handled.
						bool confirmationAction = false;
						pageConfirm.Disappearing += PageConfirm_Disappearing;
						pageConfirm.Confirm += async (ev) =>
						{
							if (confirmationAction)
							{
								return;
							}

							confirmationAction = true;
							await PopupNavigation.Instance.RemovePageAsync(pageConfirm, true);
							if (ev == PopUpConfirm.Evento.SI)
							{
								int idToChange = 0;

								// Each confirmation advances one step: EN_ESPERA_DEL_REPARTIDOR to
								// REPARTIDOR_DE_CAMINO, then REPARTIDOR_EN_LUGAR_ORIGEN,
								// RECIBIDO_POR_REPARTIDOR, REPARTIDOR_EN_LUGAR_DESTINO and finally
								// COMPLETADO.
								switch (servicioSelected.id_estatus)
								{
									case (int)EstatusServicioEnum.EN_ESPERA_DEL_REPARTIDOR:
										idToChange = (int)EstatusServicioEnum.REPARTIDOR_DE_CAMINO;
										break;
									case (int)EstatusServicioEnum.REPARTIDOR_DE_CAMINO:
										idToChange = (int)EstatusServicioEnum.REPARTIDOR_EN_LUGAR_ORIGEN;
										break;
									case (int)EstatusServicioEnum.REPARTIDOR_EN_LUGAR_ORIGEN:
										idToChange = (int)EstatusServicioEnum.RECIBIDO_POR_REPARTIDOR;
										break;
									case (int)EstatusServicioEnum.RECIBIDO_POR_REPARTIDOR:
										idToChange = (int)EstatusServicioEnum.REPARTIDOR_EN_LUGAR_DESTINO;
										break;
									case (int)EstatusServicioEnum.REPARTIDOR_EN_LUGAR_DESTINO:
										idToChange = (int)EstatusServicioEnum.COMPLETADO;
										break;
									case (int)EstatusServicioEnum.COMPLETADO:
										FinishService(servicioSelected);
										return;
									default:
										return;

								}

								// A status not listed above returns without a request. The
								// loader and flags are reset after every outcome.
								await PopupNavigation.Instance.PushAsync(loader, true);
								// The service id sent is idOrder cast to int, together with the
								// new status, the service's client and the service type taken from
								// the view model.
								var transChangeEstatus = await ApiCalls.ChangeEstatusService((int)_VM.orderHelperHome.idOrder, idToChange, servicioSelected.id_cliente, _VM.orderHelperHome.idTipoServicio);
								if (transChangeEstatus.IsSuccess())
								{
									if (transChangeEstatus.Result.IsSuccess())
									{
										// Only a true inner result reloads the orders. A false
										// result or an inner failure shows the server Log or the
										// generic connection message.
										if (transChangeEstatus.Result.Result)
										{
											LoadOrders();
										}
										else
										{
											if (string.IsNullOrEmpty(transChangeEstatus.Result.Log))
											{
												await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
											}
											else
											{
												await PopupNavigation.Instance.PushAsync(new PopUpAlert(transChangeEstatus.Result.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
											}
										}
									}
									else
									{
										if (string.IsNullOrEmpty(transChangeEstatus.Result.Log))
										{
											await PopupNavigation.Instance.PushAsync(new PopUpAlert("Verifique su conexión de internet y vuelva a intentarlo.", PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
										}
										else
										{
											await PopupNavigation.Instance.PushAsync(new PopUpAlert(transChangeEstatus.Log, PopUpAlert.TypeAlert.ERROR, "Cerrar"), true);
										}
									}

								}

								// LoadOrders closes every popup, the loader too.
								if (PopupNavigation.Instance.PopupStack.Contains(loader))
									await PopupNavigation.Instance.RemovePageAsync(loader, true);
								confirmationAction = false;
								ChangeEstatusAction = false;
							}
						};
					}

				}
			}
			catch (Exception exc)
			{
				// Exceptions raised inside the async Confirm handlers happen after this method has
				// returned, so only failures before the dialog is shown reach this block.
				ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(exc.Message + exc.StackTrace, "HomeV4_2", "btnChangeEstatus_Clicked"));
				ChangeEstatusAction = false;
				if (PopupNavigation.Instance.PopupStack.Contains(loader))
				{
					await PopupNavigation.Instance.RemovePageAsync(loader, true);
				}
			}
		}

		/// <summary>
		/// Pushes the finish page onto the regular navigation stack, not the popup stack, and marks
		/// App.Page as "Finish" until PageFinish_Disappearing runs.
		/// </summary>
		private async void FinishService(ServicioInfo servicioSelected)
		{
			try
			{
				EndOrderV4_2 pageFinish = new EndOrderV4_2(servicioSelected);
				await Navigation.PushAsync(pageFinish);
				App.Page = "Finish";
				pageFinish.Disappearing += PageFinish_Disappearing;
			}
			catch (Exception exc)
			{
				ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(exc.Message + exc.StackTrace, "HomeV4_2", "FinishService"));
			}
		}

		/// <summary>
		/// Runs when a confirmation dialog closes, whatever the answer, and releases the
		/// status-change guard.
		/// </summary>
		private void PageConfirm_Disappearing(object sender, EventArgs e)
		{
			ChangeEstatusAction = false;
		}

		/// <summary>
		/// Same as FinishService but builds the finish page from a Pedido. Both share
		/// PageFinish_Disappearing.
		/// </summary>
		private async void FinishOrder(Pedido orderSelected)
		{
			try
			{
				EndOrderV4_2 pageFinish = new EndOrderV4_2(orderSelected);
				await Navigation.PushAsync(pageFinish);
				App.Page = "Finish";
				pageFinish.Disappearing += PageFinish_Disappearing;
			}
			catch (Exception exc)
			{
				ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(exc.Message + exc.StackTrace, "HomeV4_2", "FinishOrder"));
			}
		}

		/// <summary>
		/// Closing the finish page releases the status guard, calls GetNumMsjs and sets App.Page
		/// back to "Home".
		/// </summary>
		private async void PageFinish_Disappearing(object sender, EventArgs e)
		{
			ChangeEstatusAction = false;
			GetNumMsjs();
			App.Page = "Home";
		}
		/// <summary>
		/// Sends the requested availability together with the ID of the first vehicle whose activo
		/// is true, as List.Find returns the first match. If no vehicle is active, Find returns
		/// null, the ID access throws, and the catch logs it and returns false.
		/// </summary>
		private async Task<bool> UpdateDisponibilidad(bool disponibility)
		{
			try
			{
				var transUpdateDisponibility = await ApiCalls.UpdateDisponibility(disponibility, DataApplication.DataUser.Vehiculos.Find(x => x.activo).ID);
				if (transUpdateDisponibility.IsSuccess())
				{
					// Whenever the transport call succeeds, UserActive is set to false whatever
					// value was requested. The method then returns the server's boolean, and
					// returns false when the transport call fails.
					DataApplication.UserActive = false;
					return transUpdateDisponibility.Result.Result;
				}
				return false;
			}
			catch (Exception exc)
			{
				ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(exc.Message + exc.StackTrace, "HomeV4_2", "UpdateDisponibilidad"));
				return false;
			}
		}
	}
}
