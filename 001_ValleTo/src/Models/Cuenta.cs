/*
 * Plain property bags with no logic of their own. When ApiServices sends or reads one, JsonConvert
 * maps each property by its exact name, so lowercase and accented names such as contraseña are the
 * JSON field names, and renaming one changes what the server receives.
 */
using System;
using System.Collections.Generic;

namespace ValleTo.Models
{
    /// <summary>
    /// Request and response bodies of the driver's account routes (/api/Usuarios/...), with the
    /// fields their callers set and read.
    /// </summary>
    public class Login
    {
        public String correo { get; set; }
        public String contraseña { get; set; }
        public String socketID { get; set; }
        public String tokenDispositivo { get; set; }
        public String version { get; set; }
        /// <summary>
        /// Coordinates go as text here, so their format is whatever string the caller builds, not a
        /// JSON number.
        /// </summary>
        public String latitud { get; set; }
        public String longitud { get; set; }
        /// <summary>
        /// 1 Android, 2 any other platform.
        /// </summary>
        public int OS { get; set; }
    }

    public class LogOut
    {
        public String correo { get; set; }
        public String contraseña { get; set; }
        /// <summary>
        /// A Guid, which JsonConvert writes in its hyphenated string form.
        /// </summary>
        public Guid id_socio { get; set; }
    }

    public class Usuario
    {
        public String nombre { get; set; }
        public String apellidos { get; set; }
        public String correo { get; set; }
        public String celular { get; set; }
        public String contraseña { get; set; }
    }

    public class SignUpRepartidor
    {
        public String nombre { get; set; }
        public String correo { get; set; }
        public String celular { get; set; }
        public String contraseña { get; set; }
        /// <summary>
        /// The branch's link code the sign-up page validated.
        /// </summary>
        public String codigoVinculacion { get; set; }
    }

    public class UpdateCuentaRepartidor
    {
        public String celular { get; set; }
        public String contraseña { get; set; }
        public String codigoVinculacion { get; set; }
        /// <summary>
        /// Days joined by "-", e.g. "L-R-V".
        /// </summary>
        public String diasLaborales { get; set; }
        /// <summary>
        /// Newtonsoft writes a TimeSpan as a "hh:mm:ss" string; for example, 8.5 hours is sent as
        /// "08:30:00". Each of the four times is a separate field.
        /// </summary>
        public TimeSpan inicioJornada { get; set; }
        public TimeSpan finJornada { get; set; }
        public TimeSpan inicioComida { get; set; }
        public TimeSpan finComida { get; set; }
    }

    public class DocumentoRepartidorSignUp
    {
        public int id_tipoDocumento { get; set; }
        public String url { get; set; }
    }

    public class UpdatePhoto
    {
        public String foto { get; set; }
        public Guid id_sucursal { get; set; }
        public int id_usuario { get; set; }
    }

    public class ContactoSoporteAdministradores
    {
        /// <summary>
        /// 3 is the administrator's phone.
        /// </summary>
        public int id_SoporteTipoContacto { get; set; }
        /// <summary>
        /// The prefix and the number travel as separate fields, so a caller that needs the full
        /// number must join them itself.
        /// </summary>
        public String prefijo { get; set; }
        public String numero { get; set; }
    }

    public class SucursalRepartoInfo
    {
        public String sucursal { get; set; }
        public String empresa { get; set; }
        public String telefono { get; set; }
        public String codigoVinculacion { get; set; }
    }

    public class VehiculosRep
    {
        /// <summary>
        /// ID is a long, unlike the int ids in the other bodies.
        /// </summary>
        public long ID { get; set; }
        public bool activo { get; set; }
    }
}
