/*
 * Shows the details of one order or one service in a popup. The constructor binds a new
 * InfoOrderViewModel, then fetches either the whole order list or the whole service list and
 * passes the entry whose id matches idOrder to the view model. An id of zero skips loading
 * entirely.
 */
using Rg.Plugins.Popup.Pages;
using System;
using ValleTo.Clases;
using ValleTo.Clases.Navigation;
using ValleTo.Controllers;
using ValleTo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.Orders
{
    public partial class InfoOrder : PopupPage
    {
        public InfoOrder(int idOrder, string action)
        {
            InitializeComponent();
            // The view model is bound before any fetch, so the loaders below fill in the same
            // instance that the page already displays.
            BindingContext = _ViewModel = new InfoOrderViewModel(idOrder, IdType);

            if (idOrder != 0)
            {
                // This is an exact, case-sensitive match. Any other value, null included, takes
                // the service branch.
                if (action == "delivery")
                {
                    Action<string> loadOrder = async (sender) =>
                    {
                        var services = await ApiCalls.GetPedidos();

                        if (services.IsSuccess() && services.Result.IsSuccess())
                        {
                            var list = services.Result.Result;
                            // Find returns the first match or null. If the id is absent or either
                            // success check fails, the view model is left unchanged.
                            var infoOrder = list.Find(p => p.ID == idOrder);

                            if (infoOrder != null)
                            {
                                _ViewModel.SetInfoOrder(infoOrder);
                            }
                        }
                    };
                    // The async lambda is started without being awaited, so the constructor
                    // returns at once and the data arrives later.
                    loadOrder(action);
                }
                else
                {
                    Action<string> loadService = async (sender) =>
                    {
                        var services = await ApiCalls.GetServices();

                        if (services.IsSuccess() && services.Result.IsSuccess())
                        {
                            var serviceList = services.Result.Result;
                            // Services are matched on id_servicio rather than ID. The same null
                            // and failure handling applies.
                            var infoService = serviceList.Find(s => s.id_servicio == idOrder);

                            if (infoService != null)
                            {
                                _ViewModel.SetInfoService(infoService);
                            }
                        }
                    };
                    loadService(action);
                }
            }
        }

    }
}
