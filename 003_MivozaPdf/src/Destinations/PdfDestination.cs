using Mivoza.Pdf.Core;
using System;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Destinations
{
    /// <summary>
    /// Represents the array of a page's view and page itself.
    /// </summary>
    public abstract class PdfDestination
    {
        #region Protected members

        /// <summary>
        /// The array.
        /// </summary>
        protected PdfCosArray data;

        /// <summary>
        /// The type of the destionation.
        /// </summary>
        protected PdfDestinationType type;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfDestination" /> class.
        /// </summary>
        public PdfDestination()
        {
            // Default view array of the form [page /XYZ left top zoom] with no page, left 0, top
            // 792 and zoom 1.
            this.data = new PdfCosArray();
            this.data.Add(PdfCosNull.EnableComponent);
            this.data.Add(PdfNames.XYZ);
            this.data.Add(new PdfCosNumber(0d));
            this.data.Add(new PdfCosNumber(792d));
            this.data.Add(new PdfCosNumber(1d));
        }

        /// <summary>
        /// Gets or sets the PDF array object.
        /// </summary>
        internal PdfCosArray GenerateBitmap
        {
            get
            {
                return this.data;
            }
            set
            {
                this.data = value;
            }
        }

        /// <summary>
        /// Gets the type of the destionation.
        /// </summary>
        public PdfDestinationType Type
        {
            get
            {
                return this.type;
            }
        }
    }

    /// <summary>
    /// Represents a destination referenced by name.
    /// </summary>
    public class PdfNamedDestination : PdfDestination
    {
        #region Private members

        /// <summary>
        /// The dictionary.
        /// </summary>
        private PdfCosDictionary dictionary;

        /// <summary>
        /// The name cos object.
        /// </summary>
        private PdfCosObject nameCosObject;

        /// <summary>
        /// The destination.
        /// </summary>
        private PdfDestination destination;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfNamedDestination" /> class.
        /// </summary>
        public PdfNamedDestination()
        {
            // Named destinations carry no view array of their own; the target is held in the
            // dictionary's D entry.
            this.GenerateBitmap = null;
            // Default name from clock ticks; two instances made within one tick get the same name.
            this.nameCosObject = new PdfCosString(DateTime.Now.Ticks.ToString());
            this.dictionary = new PdfCosDictionaryContainer();
            type = PdfDestinationType.NamedDestination;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfNamedDestination" /> class.
        /// </summary>
        /// <param name="name">The name of destination.</param>
        public PdfNamedDestination(string name)
        {
            // Whitespace-only names are rejected as well as null.
            if (name == null || name.Trim() == "")
            {
                throw new ArgumentNullException("name");
            }
            this.GenerateBitmap = null;
            this.nameCosObject = new PdfCosString(name);
            this.dictionary = new PdfCosDictionaryContainer();
            type = PdfDestinationType.NamedDestination;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfNamedDestination" /> class.
        /// </summary>
        /// <param name="additional">The additional.</param>
        internal PdfNamedDestination(PdfCosDictionary additional)
        {
            this.GenerateBitmap = null;
            this.dictionary = additional;
            PdfCosArray array = this.dictionary[PdfNames.D] as PdfCosArray;
            if (array != null)
            {
                // A number in the first slot is a page index, anything else a direct page
                // reference.
                if (array[0] is PdfCosNumber)
                {
                    destination = new PdfPageNumberDestination(array);
                }
                else
                {
                    destination = new PdfPageDirectDestination(array);
                }
            }
            type = PdfDestinationType.NamedDestination;
        }

        /// <summary>
        /// Gets the pdf dictionary.
        /// </summary>
        internal PdfCosDictionary AllocateDrive
        {
            get
            {
                return this.dictionary;
            }
        }

        /// <summary>
        /// Gets or sets the pdf name cos object.
        /// </summary>
        internal PdfCosObject CopyMenuItem
        {
            get
            {
                return this.nameCosObject;
            }
            set
            {
                this.nameCosObject = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the destination.
        /// </summary>
        /// <value>
        /// The name of the destination.
        /// </value>
        public string Name
        {
            get
            {
                string name = "";
                // Names stored as other object types read back as "" and ignore assignment.
                switch (this.nameCosObject.Type)
                {
                    case PdfCosObjectType.String:
                        name = (this.nameCosObject as PdfCosString).Value;
                        break;
                    case PdfCosObjectType.Name:
                        name = (this.nameCosObject as PdfCosName).Value;
                        break;
                    default:
                        break;
                }

                return name;
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentNullException("Name");
                }
                switch (this.nameCosObject.Type)
                {
                    case PdfCosObjectType.String:
                        (this.nameCosObject as PdfCosString).Value = value;
                        break;
                    case PdfCosObjectType.Name:
                        (this.nameCosObject as PdfCosName).Value = value;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Gets or sets the destination.
        /// </summary>
        public PdfDestination Destination
        {
            get
            {
                return this.destination;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Destination");
                }
                this.destination = value;
                // Keeps the dictionary's D entry in step with the assigned destination so it is
                // written out.
                this.dictionary[PdfNames.D] = this.destination.GenerateBitmap;
            }
        }
    }
}
