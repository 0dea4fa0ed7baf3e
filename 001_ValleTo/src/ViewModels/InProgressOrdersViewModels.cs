using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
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

        public async void DownloadAnSetNextOrders()
        {
            await Download();
        }

        public async Task Download()
        {
            try
            {
                var ordersUI = new ObservableCollection<NextOrderUI>();
                var transOrders = await ApiCalls.GetPedidos();
                if (transOrders.IsSuccess() && transOrders.Result?.Result != null)
                    foreach (var o in transOrders.Result.Result.Where(p => p.PedidoAsignado))
                        ordersUI.Add(NextOrdersViewModel.ToOrderUI(o));

                var transServices = await ApiCalls.GetServices();
                if (transServices.IsSuccess() && transServices.Result?.Result != null)
                    foreach (var s in transServices.Result.Result.Where(s => s.id_estatus > 2))
                        ordersUI.Add(NextOrdersViewModel.ToServiceUI(s));

                Orders = ordersUI;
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
