using System;

namespace ValleTo.Models.CodigosValidacion
{
    /// <summary>
    /// A verification code typed by the user for an e-mail and phone.
    /// </summary>
    public class CodigoVerificacion
    {
        public String correo { get; set; }
        public String celular { get; set; }
        public String codigoVerificacion { get; set; }
    }

    public class CodigoValidado
    {
        public bool valido { get; set; }
        public String correo { get; set; }
    }

    public class UsuarioRecuperacion
    {
        public String correo { get; set; }
        public String codigo { get; set; }
        public String nuevaContraseña { get; set; }
    }
}
