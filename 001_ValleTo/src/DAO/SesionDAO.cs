using ValleTo.Clases;

namespace ValleTo.DAO
{
    /// <summary>
    /// The stored session record; HasSesion true means a driver is signed in on this device.
    /// </summary>
    public class SesionActive
    {
        public int id { get; set; }
        public bool HasSesion { get; set; }
    }

    public class SesionDAO : LiteDBContext<SesionActive>
    {
        private static SesionDAO instance;
        public static SesionDAO Instance => instance ?? (instance = new SesionDAO());
    }
}
