/*
 * Shows upcoming orders in a popup, loading them when the popup is built and again whenever a
 * "RefreshInProgressOrders" message with a string sender arrives. Selecting an order through the
 * command closes the popup, then raises acept with that order's id and service type so a
 * subscriber can continue with it.
 */
using System;
using System.Windows.Input;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using ValleTo.ViewModels;
using static ValleTo.Models.OrdersUI;
using Xamarin.Forms;

namespace ValleTo.Views.Orders
{
	public partial class InProgressOrders : PopupPage
	{

		public delegate void AceptOrderDelegate(OrderHelperHome orderHelperHome);
		public event AceptOrderDelegate acept;
		/// <summary>
		/// Blocks repeat close taps while removal runs; cleared afterwards or on failure so closing
		/// can be retried.
		/// </summary>
		bool CloseAction = false;
		/// <summary>
		/// Set on the first follow and not cleared, so only the first selected order is passed on.
		/// </summary>
		bool GoAction = false;
		InProgressOrdersViewModels _ViewModel;
		private Command aceptOrderCommand;
		public ICommand AceptOrderCommand
		{
			get
			{
				// Built on first read and reused after that.
				return aceptOrderCommand ?? (aceptOrderCommand = new Command(FollowOrder));
			}
		}

		public InProgressOrders()
		{
			InitializeComponent();
			BindingContext = _ViewModel = new InProgressOrdersViewModels();

			_ViewModel.DownloadAnSetNextOrders();

			SubscribeEvents();
		}

		void SubscribeEvents()
		{
			try
			{
				MessagingCenter.Subscribe<string>(this, "RefreshInProgressOrders", (sender) =>
				{
					_ViewModel.DownloadAnSetNextOrders();
				});
			}
			catch (Exception)
			{
			}
		}

		async void FollowOrder(object obj)
		{
			try
			{
				if (GoAction == false)
				{
					GoAction = true;
					var selected = obj as NextOrderUI;

					if (selected != null)
					{
						// The popup is removed before acept fires, so handlers run with it already
						// closed.
						await PopupNavigation.Instance.RemovePageAsync(this, true);
						acept?.Invoke(new OrderHelperHome
						{
							idTipoServicio = selected.IdType,
							idOrder = selected.IdOrder
						});
					}
				}
			}
			catch (Exception)
			{
			}
		}

		async void btnClose_Clicked(object sender, EventArgs e)
		{
			try
			{
				if (CloseAction == false)
				{
					CloseAction = true;
					await PopupNavigation.Instance.RemovePageAsync(this, true);
					CloseAction = false;
				}
			}
			catch (Exception)
			{
				CloseAction = false;
			}
		}
	}
}
