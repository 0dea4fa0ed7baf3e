/*
 * Groups the data shapes for documents tied to an id_repartidor. TipoDocumentoInfo describes a
 * kind of document, with a default icon and colour and the vehicle types it applies to.
 * DocumentoHelper pairs raw bytes with a name and id. DocumentoRepartidorInfo records a document's
 * type, status, url and rejection comment. DocumentoRepartidorInfoHelper extends that record with
 * colours, icon, text and enabled flags, so one object carries both the stored fields and how to
 * draw them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Xamarin.Forms;

namespace ValleTo.Models
{
    public class Documents
    {
        private enum TipoDocumento
        {
            NONE = 0,
            INE_FRONTAL = 1,
            INE_TRASERA = 2,
            LICENCIA = 3,
            COMPROBANTE = 4,
        }

        public class TipoDocumentoInfo : INotifyPropertyChanged
        {
            public int id { get; set; }
            public string tipoDocumento { get; set; }

            /// <summary>
            /// Both this default and iconoColor's are read from Application.Current.Resources when
            /// the object is built. Creating one therefore needs a running Xamarin.Forms
            /// application whose resources hold a string under "Camera" and a Color under "Gray".
            /// Otherwise construction throws.
            /// </summary>
            public string icono { get; set; } = (string)Xamarin.Forms.Application.Current.Resources["Camera"];
            /// <summary>
            /// Colour of the icon; sign-up turns it green once the document is captured.
            /// </summary>
            public Xamarin.Forms.Color iconoColor { get; set; } = (Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Gray"];

            public string descripcion { get; set; }
            /// <summary>
            /// Each entry pairs an id_TipoVehiculo with an id_TipoDocumento.
            /// </summary>
            public List<TipoDocumentoVehiculo> TipoDocumentoVehiculos { get; set; }
            public event PropertyChangedEventHandler PropertyChanged;
        }

        public class TipoDocumentoVehiculo
        {
            public int id_TipoVehiculo { get; set; }
            public int id_TipoDocumento { get; set; }
        }

        public class DocumentoHelper
        {

            public int id { get; set; }
            public byte[] arrayByteDocumento { get; set; }
            public string nombreDocumento { get; set; }

        }

        public class DocumentoRepartidorInfo
        {
            public int ID { get; set; }
            public int id_repartidor { get; set; }

            public int id_tipoDocumento { get; set; }

            public string tipoDocumento { get; set; }

            public int id_estatus { get; set; }

            public string estatus { get; set; }

            public string url { get; set; }

            public string comentarioRechazo { get; set; }

        }


        /// <summary>
        /// Inherits every stored field, so one instance can be filled from the record and then
        /// given its display values.
        /// </summary>
        public class DocumentoRepartidorInfoHelper : DocumentoRepartidorInfo
        {

            /// <summary>
            /// These colours are System.Drawing.Color, a different type from the
            /// Xamarin.Forms.Color used by iconoColor above.
            /// </summary>
            public System.Drawing.Color ColorFrame { get; set; }
            public System.Drawing.Color ColorEstatus { get; set; }
            public System.Drawing.Color ColorText { get; set; }
            public System.Drawing.Color ColorIcon { get; set; }
            public string Icono { get; set; }
            public string TextEstatus { get; set; }
            public bool EnabledFrame { get; set; }
            public bool EnabledText { get; set; }

            public Xamarin.Forms.TextDecorations UnderlineText { get; set; }

        }
    }
}
