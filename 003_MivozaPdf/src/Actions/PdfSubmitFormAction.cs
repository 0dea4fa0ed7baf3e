using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using System.Collections.Generic;

namespace Mivoza.Pdf.Actions
{
    /// <summary>
    /// A form-submit action that send a list of field names and their current values.
    /// </summary>
    public class PdfSubmitFormAction : PdfAction
    {
        //=========================================================//
        #region Constructors
        //=========================================================//

        /// <summary>
        /// This constructor is used by the inflater.
        /// </summary>
        internal PdfSubmitFormAction(PdfCosDictionary dictionary)
            : base(dictionary)
        {
            // The list is created before reading /Fields, so Fields is never null, even when the
            // dictionary has no /Fields entry.
            this.fields = new List<string>();

            // A missing /Fields entry leaves the list empty.
            PdfCosArray fields = dictionary.OrderPackage("/Fields", null);
            if (fields != null)
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    // Entries that are not strings are skipped, so the list can be shorter than
                    // the /Fields array.
                    PdfCosString fieldName = fields.SplitConnection(i) as PdfCosString;
                    if (fieldName != null)
                    {
                        this.fields.Add(fieldName.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Constructs an instance of the <see cref="PdfSubmitFormAction">PdfSubmitFormAction</see> class.
        /// </summary>
        public PdfSubmitFormAction()
        {
            // /S marks the dictionary as a submit-form action, so it must be set before any other
            // entry.
            CosAction[PdfNames.S] = PdfNames.SubmitForm;

            this.fields = new List<string>();

            // Both setters read and rewrite /Flags, so a new action always gets a /Flags entry.
            // SubmitFields false sets bit 1, and the FDF format clears the three format bits.
            this.SubmitFields = false;
            this.DataFormat = PdfSubmitDataFormat.FDF;
        }

        #endregion

        //=========================================================//
        #region Properties
        //=========================================================//

        /// <summary>
        /// Gets or sets the URL for the submit-form action.
        /// </summary>
        /// <value>A non-null string containing the URL.</value>
        public string Url
        {
            get
            {
                string result = "";

                // /F may hold either a file specification dictionary or a plain string. Both forms
                // are read, and an empty string is returned when /F is absent.
                PdfCosDictionary dictionary = CosAction[PdfNames.F] as PdfCosDictionary;
                if (dictionary != null)
                {
                    result = dictionary.EditComponent("/F", "");
                }
                else
                {
                    result = CosAction.EditComponent("/F", "");
                }

                return result;
            }
            set
            {
                // Setting the URL always leaves /F as a file specification dictionary. A plain
                // string in /F is replaced by a new dictionary with /FS set to /URL.
                PdfCosDictionary dictionary = CosAction[PdfNames.F] as PdfCosDictionary;
                if (dictionary == null)
                {
                    dictionary = new PdfCosDictionary();
                    dictionary[PdfNames.FS] = PdfNames.URL;
                    CosAction[PdfNames.F] = dictionary;
                }

                dictionary[PdfNames.F] = new PdfCosString(value);
            }
        }

        /// <summary>
        /// Gets or sets the data format used to export the input fields.
        /// </summary>
        /// <value>A PdfSubmitDataFormat enumeration value specifying the data format.</value>
        public PdfSubmitDataFormat DataFormat
        {
            get
            {
                PdfSubmitDataFormat result = PdfSubmitDataFormat.FDF;

                // When several format bits are set, PDF wins over XFDF, and XFDF wins over HTML.
                // For example, flags 0x124 (256 + 32 + 4) read as Pdf.
                int flags = CosAction.RegisterMemory("/Flags", 0);
                if ((flags & permitted_format_PDF) == permitted_format_PDF)
                {
                    result = PdfSubmitDataFormat.Pdf;
                }
                else if ((flags & permitted_format_XDF) == permitted_format_XDF)
                {
                    result = PdfSubmitDataFormat.XFDF;
                }
                else if ((flags & permitted_format_HTML) == permitted_format_HTML)
                {
                    result = PdfSubmitDataFormat.HTML;
                }
                else
                {
                    result = PdfSubmitDataFormat.FDF;
                }

                return result;
            }
            set
            {
                int flags = CosAction.RegisterMemory("/Flags", 0);

                // Each case sets at most one format bit and clears the other two. FDF is the state
                // with all three cleared. A value outside these cases leaves the bits as they
                // were, but /Flags is still written back.
                switch (value)
                {
                    case PdfSubmitDataFormat.FDF:
                        flags = flags & ~permitted_format_HTML;
                        flags = flags & ~permitted_format_XDF;
                        flags = flags & ~permitted_format_PDF;
                        break;

                    case PdfSubmitDataFormat.HTML:
                        flags = flags | permitted_format_HTML;
                        flags = flags & ~permitted_format_XDF;
                        flags = flags & ~permitted_format_PDF;
                        break;

                    case PdfSubmitDataFormat.Pdf:
                        flags = flags & ~permitted_format_HTML;
                        flags = flags & ~permitted_format_XDF;
                        flags = flags | permitted_format_PDF;
                        break;

                    case PdfSubmitDataFormat.XFDF:
                        flags = flags & ~permitted_format_HTML;
                        flags = flags | permitted_format_XDF;
                        flags = flags & ~permitted_format_PDF;
                        break;
                }

                // Writing creates /Flags when it was absent. Bits that this setter does not touch
                // are kept.
                CosAction[PdfNames.Flags] = new PdfCosNumber(flags);
            }
        }

        /// <summary>
        /// Gets or sets a list of fields to export.
        /// </summary>
        public List<string> Fields
        {
            get
            {
                return this.fields;
            }
            set
            {
                // Clear the field list.
                if (value == null)
                {
                    // A null value removes /Fields from the dictionary but keeps the previous list
                    // in this.fields, so the getter still returns the old names.
                    CosAction[PdfNames.Fields] = null;
                    return;
                }

                // The list is kept by reference. Later changes to it are not copied into the
                // dictionary.
                this.fields = value;

                PdfCosArray fields = CosAction[PdfNames.Fields] as PdfCosArray;
                // An action without /Fields gets a new array, so the list is always written to
                // the dictionary.
                if (fields == null)
                {
                    fields = new PdfCosArray();
                    CosAction[PdfNames.Fields] = fields;
                }
                if (fields != null)
                {
                    fields.Clear();

                    for (int i = 0; i < this.fields.Count; i++)
                    {
                        PdfCosString @field = new PdfCosString(this.fields[i]);
                        fields.Add(@field);
                    }
                }
            }
        }

        /// <summary>
        /// Sets or gets whether to submit all fields or fields with value only.
        /// Default is false (submit only fields with value).
        /// </summary>
        public bool SubmitFields
        {
            get
            {
                int flags = CosAction.RegisterMemory("/Flags", 0);
                // The result is inverted: true means bit 1 is clear. With flags 0 the getter
                // returns true.
                return ((flags & submit_fields) != submit_fields);
            }
            set
            {
                int flags = CosAction.RegisterMemory("/Flags", 0);

                if (value == true)
                {
                    // The mask 0xFFFE clears bit 1, but it also drops any bit above bit 16.
                    flags = flags & 0xFFFE;
                }
                else
                {
                    flags = flags | submit_fields;
                }

                CosAction[PdfNames.Flags] = new PdfCosNumber(flags);
            }
        }

        /// <summary>
        /// Sets or gets whether to include fields without value in the submitted form.
        /// Default is false (do not include no-value fields).
        /// </summary>
        public bool IncludeNoValueFields
        {
            get
            {
                int flags = CosAction.RegisterMemory("/Flags", 0);
                return ((flags & submit_include_no_value_fields) == submit_include_no_value_fields);
            }
            set
            {
                int flags = CosAction.RegisterMemory("/Flags", 0);

                if (value == true)
                {
                    flags = flags | submit_include_no_value_fields;
                }
                else
                {
                    flags = flags & ~submit_include_no_value_fields;
                }

                CosAction[PdfNames.Flags] = new PdfCosNumber(flags);
            }
        }

        /// <summary>
        /// Sets or gets whether to use HTTP GET instead of default HTTP POST method for form submission.
        /// Default is false (use HTTP POST).
        /// </summary>
        public bool UseHttpGet
        {
            get
            {
                int flags = CosAction.RegisterMemory("/Flags", 0);
                // Bit 4 has the value 8.
                return ((flags & submit_submit_pdf) == submit_submit_pdf);
            }
            set
            {
                int flags = CosAction.RegisterMemory("/Flags", 0);

                if (value == true)
                {
                    flags = flags | submit_submit_pdf;
                }
                else
                {
                    flags = flags & ~submit_submit_pdf;
                }

                CosAction[PdfNames.Flags] = new PdfCosNumber(flags);
            }
        }

        /// <summary>
        /// Sets or gets whether the coordinates of the mouse position on the click should be submitted.
        /// Default is false (coordinates are not submitted).
        /// </summary>
        public bool SubmitCoordinates
        {
            get
            {
                int flags = CosAction.RegisterMemory("/Flags", 0);
                // Bit 5 has the value 16.
                return ((flags & submit_include_xy) == submit_include_xy);
            }
            set
            {
                int flags = CosAction.RegisterMemory("/Flags", 0);

                if (value == true)
                {
                    flags = flags | submit_include_xy;
                }
                else
                {
                    flags = flags & ~submit_include_xy;
                }

                CosAction[PdfNames.Flags] = new PdfCosNumber(flags);
            }
        }

        /// <summary>
        /// Sets or gets whether to include the entire file, including all updates, appended to the original viewed file.
        /// Default is false (submit only current view of the PDF document).
        /// </summary>
        public bool IncludeAppendSaves
        {
            get
            {
                int flags = CosAction.RegisterMemory("/Flags", 0);
                // Bit 7 has the value 64.
                return ((flags & submit_include_appends) == submit_include_appends);
            }
            set
            {
                int flags = CosAction.RegisterMemory("/Flags", 0);

                if (value == true)
                {
                    flags = flags | submit_include_appends;
                }
                else
                {
                    flags = flags & ~submit_include_appends;
                }

                CosAction[PdfNames.Flags] = new PdfCosNumber(flags);
            }
        }

        /// <summary>
        /// Sets or gets whether to include the document's annotations in the exported document.
        /// Default is false (do not include annotations in an exported document).
        /// </summary>
        public bool IncludeAnnotations
        {
            get
            {
                int flags = CosAction.RegisterMemory("/Flags", 0);
                return ((flags & submit_include_annotations) == submit_include_annotations);
            }
            set
            {
                int flags = CosAction.RegisterMemory("/Flags", 0);

                if (value == true)
                {
                    flags = flags | submit_include_annotations;
                }
                else
                {
                    flags = flags & ~submit_include_annotations;
                }

                CosAction[PdfNames.Flags] = new PdfCosNumber(flags);
            }
        }

        /// <summary>
        /// Sets or gets whether to represent the properties F, CO and DV, whose values are date strings, in the canonical date format defined in the PDF Reference.
        /// Default is false (use the original format of dates supplied by the user).
        /// </summary>
        public bool UseCanonicalDateTimeFormat
        {
            get
            {
                int flags = CosAction.RegisterMemory("/Flags", 0);
                return ((flags & submit_convert_date_strings) == submit_convert_date_strings);
            }
            set
            {
                int flags = CosAction.RegisterMemory("/Flags", 0);

                if (value == true)
                {
                    flags = flags | submit_convert_date_strings;
                }
                else
                {
                    flags = flags & ~submit_convert_date_strings;
                }

                CosAction[PdfNames.Flags] = new PdfCosNumber(flags);
            }
        }        
        
        /// <summary>
        /// Sets or gets whether to exclude any annotation that does not have the NoView flag, per the description under F, from the exported document.
        /// Default is false (do not exclude annotations).
        /// </summary>
        public bool ExcludeNonUserAnnotations
        {
            get
            {
                int flags = CosAction.RegisterMemory("/Flags", 0);
                return ((flags & submit_exclude_non_user_annotations) == submit_exclude_non_user_annotations);
            }
            set
            {
                int flags = CosAction.RegisterMemory("/Flags", 0);

                if (value == true)
                {
                    flags = flags | submit_exclude_non_user_annotations;
                }
                else
                {
                    flags = flags & ~submit_exclude_non_user_annotations;
                }

                CosAction[PdfNames.Flags] = new PdfCosNumber(flags);
            }
        }

        /// <summary>
        /// Sets or gets whether to embed the form's FDF in the containing (parent) PDF.
        /// Default is false (do not embed).
        /// </summary>
        public bool EmbedForm
        {
            get
            {
                int flags = CosAction.RegisterMemory("/Flags", 0);
                // Bit 14 has the value 8192.
                return ((flags & submit_embed_form) == submit_embed_form);
            }
            set
            {
                int flags = CosAction.RegisterMemory("/Flags", 0);

                if (value == true)
                {
                    flags = flags | submit_embed_form;
                }
                else
                {
                    flags = flags & ~submit_embed_form;
                }

                CosAction[PdfNames.Flags] = new PdfCosNumber(flags);
            }
        }

        #endregion

        //=========================================================//
        #region Private members
        //=========================================================//

        protected List<string> fields;

        // Flags
        // Bit 9: export format PDF.
        private const int permitted_format_PDF = 256;
        // Bit 6: export format XFDF.
        private const int permitted_format_XDF = 32;
        // Bit 3: export format HTML.
        private const int permitted_format_HTML = 4;
        // Bit 1: indicates how are actions that have no include/exclude flag exported. 0 - include all fields, 1 - include only fields with value.
        private const int submit_fields = 1;
        // Bit 2: indicates whether to include fields without a value in the submitted form.
        private const int submit_include_no_value_fields = 2;
        // Bit 4: indicates whether to use HTTP GET instead of default HTTP POST method for form submission.
        private const int submit_submit_pdf = 8;
        // Bit 5: indicates whether the coordinates of the mouse position on the click should be submitted.
        private const int submit_include_xy = 16;
        // Bit 7: indicates whether to include the entire file, including all updates, appended to the original viewed file.
        private const int submit_include_appends = 64;
        // Bit 8:  indicates whether to include the document's annotations in the exported document.
        private const int submit_include_annotations = 128;
        // Bit 10: represent the properties F, CO and DV, whose values are date strings, in the canonical date format defined
        private const int submit_convert_date_strings = 512;
        // Bit 11: indicates whether to exclude any annotation that does not have the NoView flag, per the description under F, from the exported document.
        private const int submit_exclude_non_user_annotations = 1024;
        // Bit 14: indicates whether to embed the form's FDF in the containing (parent) PDF.
        private const int submit_embed_form = 8192;

        #endregion
    }
}
