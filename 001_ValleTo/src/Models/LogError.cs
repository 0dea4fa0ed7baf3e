/*
 * Records one error: the message, the class and method it came from, the user id and a timestamp,
 * plus app version, operating system, package and device details.
 */
using System;

namespace ValleTo.Models
{
    public class LogError
    {       
        public string error { get; set; }
        public string nombreClase { get; set; }
        public string nombreMetodo { get; set; }
        public int id_usuario { get; set; }
        /// <summary>
        /// A DateTime with no offset, so its meaning depends on the Kind the caller sets.
        /// </summary>
        public DateTime fechaHoraLogin { get; set; }
        public string versionApp { get; set; }

        public string os_name { get; set; }
        public string os_version_number { get; set; }
        public string app_name { get; set; } 
        public string app_package { get; set; } 
        public string app_version_name { get; set; }
        public string app_version_code { get; set; }
        public string device_name { get; set; }
        public string device_model { get; set; }



    }
}
