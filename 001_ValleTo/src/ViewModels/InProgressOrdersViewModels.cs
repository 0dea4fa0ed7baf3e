/*
 * Lists the driver's orders under way. It calls the shared NextOrdersViewModel.DownloadOrders with
 * filters for assigned orders and for favors above status 2, and swaps the result into Orders.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ValleTo.Clases;
using ValleTo.Controllers;
using static ValleTo.Models.OrdersUI;

namespace ValleTo.ViewModels
{
    /// <summary>
    /// The driver's orders under way: assigned orders and favors above status 2, as Home lists
    /// them.
    /// </summary>
    public class InProgressOrdersViewModels : INotifyPropertyChanged
    {
        private ObservableCollection<NextOrderUI> orders = new ObservableCollection<NextOrderUI>();
        public ObservableCollection<NextOrderUI> Orders
        {
            get => orders;
            set
            {
                orders = value;
                OnPropertyChanged(nameof(Orders));
            }
        }

        /// <summary>
        /// Fire-and-forget entry point for the view; Download is the form callers can await.
        /// </summary>
        public async void DownloadAnSetNextOrders()
        {
            await Download();
        }

        public async Task Download()
        {
            try
            {
                // A new collection replaces the old one, raising a single change notification. On
                // an exception the previous list stays and the error is logged under the wrapper's
                // name.
                Orders = await NextOrdersViewModel.DownloadOrders(p => p.PedidoAsignado, s => s.id_estatus > 2);
            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "InProgressOrdersViewModels", "DownloadAnSetNextOrders"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
