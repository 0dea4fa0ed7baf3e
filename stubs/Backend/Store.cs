// State of the ValleTo server stand-in: the contents of data.json (drivers and their accounts,
// branches and link codes, vehicles, orders, errand services, chats, documents, ratings), plus the
// sessions, verification codes, uploaded files, positions and logs of this run. All in memory.
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json.Linq;

namespace ValleTo.Backend
{
    public class Store
    {
        /// <summary>
        /// A driver's session: who, and the hub connection the app gave on login.
        /// </summary>
        public class Sesion
        {
            public int IdUsuario;
            public string Socket;
        }

        /// <summary>
        /// A verification code for an e-mail or phone.
        /// </summary>
        public class Codigo
        {
            public string Valor;
            public DateTime Expira;
        }

        public readonly JObject Data;
        public readonly Dictionary<string, Sesion> Sesiones = new Dictionary<string, Sesion>();
        public readonly Dictionary<string, Codigo> Codigos = new Dictionary<string, Codigo>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Where uploads are kept (made on the first one); removed when the server stops.
        /// </summary>
        public readonly string Uploads = Path.Combine(Path.GetTempPath(), "valleto-backend-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        readonly IHubContext<RepartidorHub> hub;
        readonly Random random = new Random();

        /// <summary>
        /// The clock codes expire by.
        /// </summary>
        public Func<DateTime> Now = () => DateTime.UtcNow;

        public Store(string dataFile, IHubContext<RepartidorHub> hub)
        {
            Data = JObject.Parse(File.ReadAllText(dataFile));
            foreach (string list in new[] { "posiciones", "logs", "llamadas" })
                Data[list] = Data[list] ?? new JArray();
            this.hub = hub;
        }

        public IEnumerable<JObject> List(string name) => ((JArray)Data[name]).Children<JObject>();

        public static int Id(JObject driver) => (int)driver["MiUsuario"]["id_usuario"];

        public static JObject Usuario(JObject driver) => (JObject)driver["MiUsuario"]["usuario"];

        public JObject DriverOf(string token)
        {
            return token != null && Sesiones.TryGetValue(token, out Sesion sesion) ? DriverById(sesion.IdUsuario) : null;
        }

        public JObject DriverById(int id) => List("repartidores").FirstOrDefault(r => Id(r) == id);

        public JObject DriverByCorreo(string correo) =>
            List("repartidores").FirstOrDefault(r => string.Equals((string)Usuario(r)["correo"], correo?.Trim(), StringComparison.OrdinalIgnoreCase));

        public JObject SucursalOf(JObject driver) =>
            List("sucursales").FirstOrDefault(s => (string)s["id_sucursal"] == (string)driver["MiUsuario"]["id_sucursal"]);

        public JObject Pedido(int id) => List("pedidos").FirstOrDefault(p => (int)p["ID"] == id);

        public JObject Servicio(long id) => List("servicios").FirstOrDefault(s => (long)s["id_servicio"] == id);

        public JObject Chat(int id) => List("chats").FirstOrDefault(c => (int)c["ID"] == id);

        /// <summary>
        /// The driver an order or service is assigned to (its Entrega), or null.
        /// </summary>
        public static int? AssignedTo(JObject item) => item["Entrega"] is JObject entrega ? (int?)entrega["id_repartidor"] : null;

        public static bool SameBranch(JObject item, JObject driver) => (string)item["id_sucursal_reparto"] == (string)driver["MiUsuario"]["id_sucursal"];

        /// <summary>
        /// A new 6-digit code for the key (an e-mail or a phone), valid for minutosCodigo minutes.
        /// </summary>
        public string NewCode(string key)
        {
            string code = random.Next(100000, 1000000).ToString();
            Keep(key, code);
            return code;
        }

        public void Keep(string key, string code)
        {
            Codigos[key] = new Codigo { Valor = code, Expira = Now().AddMinutes((int)Data["minutosCodigo"]) };
            Console.WriteLine($"Código de verificación para {key}: {code}");
        }

        /// <summary>
        /// The live code of the key, or null when there is none or it expired.
        /// </summary>
        public Codigo LiveCode(string key)
        {
            return key != null && Codigos.TryGetValue(key, out Codigo codigo) && codigo.Expira > Now() ? codigo : null;
        }

        /// <summary>
        /// Sends a hub event: to the driver's connection when one is given (to nobody when he has none), else to
        /// every app but the connection of the driver whose call raised it (by).
        /// </summary>
        public void Raise(string name, object sender, JObject driver = null, JObject by = null)
        {
            string socket = (driver ?? by) == null ? null : Sesiones.Values.FirstOrDefault(s => s.IdUsuario == Id(driver ?? by))?.Socket;
            if (driver != null && string.IsNullOrEmpty(socket))
                return;
            var clients = driver != null ? hub.Clients.Client(socket) : string.IsNullOrEmpty(socket) ? hub.Clients.All : hub.Clients.AllExcept(socket);
            _ = clients.SendAsync(name, sender?.ToString());
        }
    }
}
