using ValleTo.Clases;
using ValleTo.Models;

namespace ValleTo.DAO
{
    /// <summary>
    /// Local copy of the orders last downloaded from the server (GetPedidos).
    /// </summary>
    public class OrdersDAO : LiteDBContext<Pedido>
    {
        private static OrdersDAO instance;
        public static OrdersDAO Instance => instance ?? (instance = new OrdersDAO());
    }
}
