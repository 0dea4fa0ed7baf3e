using ValleTo.Clases;
using static ValleTo.Models.Servicio;

namespace ValleTo.DAO
{
    /// <summary>
    /// Local copy of the favors last downloaded from the server (GetServices).
    /// </summary>
    public class ServicesDAO : LiteDBContext<ServicioInfo>
    {
        private static ServicesDAO instance;
        public static ServicesDAO Instance => instance ?? (instance = new ServicesDAO());
    }
}
