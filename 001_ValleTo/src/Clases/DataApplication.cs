using System;
using ValleTo.Models;
using static ValleTo.Models.OrdersUI;

namespace ValleTo.Clases
{
    /// <summary>
    /// App-wide static state shared by every page; values live only for the process, and Repartidor
    /// starts null until set.
    /// </summary>
    public class DataApplication
    {
        public static Models.Repartidor Repartidor { get; set; } = null;
        public static User DataUser{ get; set; }
        public static string SocketConnection{get;set;}
        public static string TokenDeviceFB { get; set; }
        public static bool ServiceRunning { get; set; }
        /*Validar si el repartidor se encuentra desconectado
         si es asi no podra observar ningun pedido.*/
        public static bool UserActive { get; set; }
        public static OrderHelperHome orderHelper { get; set; }
        /* PARA GUARDAR COMO LLENANDO FORMULARIO Y QUE QUEDE INFORMACION 
         EN CASO QUE LA PANTALLA SE CIERRE  */
        public static SignUpRepartidor SingUpAccount { get; set; }


        public static Guid IdSocio { get; set; }


        /// <summary>
        /// Handlers are held by a static event, so subscribers stay referenced until they
        /// unsubscribe.
        /// </summary>
        public static event EventHandler Launched;
        public static void FireLaunchedEvent(object sender)
        {
            // Raising with no subscribers is a no-op because of the null check.
            Launched?.Invoke(sender, new EventArgs());
        }
    }
}
