/*
 * Wraps a PDF optional content group dictionary and exposes its name and usage settings as
 * properties. The dictionary is either built fresh with /Type /OCG or read from an existing
 * document. Name, VisibilityState, PrintState and ExportState read and write the wrapped
 * dictionary directly, and each state lives in its own subdictionary under /Usage. DefaultState
 * and Locked are kept only in fields of this object. The dictionary and a generated identifier are
 * exposed internally through DetachAspect and GenerateBitmap, which PdfOptionalContentGroupList
 * uses to keep its OCGs array matched with the groups it holds.
 */
using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.Graphics.OptionalContent
{
    /// <summary>
    /// Represents an optional content group.
    /// </summary>
    public class PdfOptionalContentGroup
    {
        #region Constructors and Destructor

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        public PdfOptionalContentGroup()
        {
            // The identifier is "/OCG_" followed by the 32 hex digits of a fresh GUID formatted
            // with "N", which has no hyphens, so each new group gets a distinct name-like string.
            this.id = "/OCG_" + Guid.NewGuid().ToString("N");
            // A new group owns a fresh container dictionary, and its /Type is set to /OCG, the
            // type that marks an optional content group dictionary.
            this.cosDictionary = new PdfCosDictionaryContainer();
            this.cosDictionary[PdfNames.Type] = PdfNames.OCG;
            // New groups start with the On default state and unlocked.
            defaultState = PdfOptionalContentGroupDefaultState.On;
            this.locked = false;
        }

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="cosDictionary"></param>
        internal PdfOptionalContentGroup(PdfCosDictionary cosDictionary)
        {
            // Wraps a dictionary already present in a document, so every dictionary-backed
            // property reads what that dictionary holds; defaultState starts at None instead of
            // On, and no identifier is generated here.
            this.cosDictionary = cosDictionary;
            this.defaultState = PdfOptionalContentGroupDefaultState.None;
        }

        #endregion // end of #region Constructors and Destructor

        #region Properties

        /// <summary>
        /// Gets or sets the name of the optional content group.
        /// </summary>
        public string Name
        {
            get
            {
                // Reads /Name through EditComponent with null as the second argument; the setter
                // writes it back as a PDF string.
                return cosDictionary.EditComponent("/Name", null);
            }

            set
            {
                // Null and empty names are both rejected with ArgumentNullException, so this
                // setter never writes an empty /Name.
                if (String.IsNullOrEmpty(value)) throw new ArgumentNullException("Name");
                cosDictionary[PdfNames.Name] = new PdfCosString(value);
            }
        }

        /// <summary>
        /// Gets or sets the default visibility state of the optional content group. 
        /// </summary>
        public PdfOptionalContentGroupDefaultState DefaultState
        {
            get
            {
                // Kept only in this field; nothing shown here writes it into the dictionary.
                return defaultState;
            }

            set
            {
                defaultState = value;
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether the visibility of content in
        /// this optional content group can be modified by the user interface.
        /// </summary>
        public bool Locked
        {
            get
            {
                return locked;
            }

            set
            {
                locked = value;
            }
        }

        /// <summary>
        /// Gets or sets the visibility state of the content in this optional content group.
        /// </summary>
        public PdfOptionalContentGroupVisibilityState VisibilityState
        {
            get
            {
                // Starts from VisibleWhenOn, which is the result whenever /Usage, its /View
                // subdictionary or a recognised /ViewState is missing.
                var value = PdfOptionalContentGroupVisibilityState.VisibleWhenOn;

                var cosUsageDictionary = cosDictionary[PdfNames.Usage] as PdfCosDictionary;

                if (cosUsageDictionary != null)
                {
                    var cosViewDictionary = cosUsageDictionary[PdfNames.View] as PdfCosDictionary;
                    if (cosViewDictionary != null)
                    {
                        var cosViewState = cosViewDictionary.EditComponent("/ViewState", "");

                        // Only the exact strings /ON and /OFF change the result. For example,
                        // /Usage << /View << /ViewState /OFF >> >> yields NeverVisible, and any
                        // other value falls back to VisibleWhenOn.
                        if (cosViewState == "/ON") value = PdfOptionalContentGroupVisibilityState.AlwaysVisible;
                        else if (cosViewState == "/OFF") value = PdfOptionalContentGroupVisibilityState.NeverVisible;
                    }
                }

                return value;
            }


            set
            {
                // Comparing with the current state first makes a repeated assignment a no-op. It
                // also ensures a /Usage dictionary exists whenever VisibleWhenOn is requested,
                // because without one the getter already reports VisibleWhenOn.
                if (value != VisibilityState)
                {
                    var cosUsageDictionary = cosDictionary[PdfNames.Usage] as PdfCosDictionary;

                    if (cosUsageDictionary == null)
                    {
                        // /Usage is created only for the two explicit states, so resetting to the
                        // default never adds an empty dictionary.
                        if (value == PdfOptionalContentGroupVisibilityState.AlwaysVisible || value == PdfOptionalContentGroupVisibilityState.NeverVisible)
                        {
                            cosUsageDictionary = new PdfCosDictionary();
                            cosDictionary[PdfNames.Usage] = cosUsageDictionary;
                        }
                    }

                    if (value == PdfOptionalContentGroupVisibilityState.VisibleWhenOn)
                    {
                        // VisibleWhenOn is expressed by storing null under /View, which leaves
                        // /Usage and its other entries such as /Print and /Export in place.
                        cosUsageDictionary[PdfNames.View] = null;
                        return;
                    }

                    var cosViewDictionary = cosUsageDictionary[PdfNames.View] as PdfCosDictionary;

                    if (cosViewDictionary == null)
                    {
                        // Trace: with no /Usage, setting NeverVisible creates /Usage, then /View,
                        // then writes /ViewState /OFF; a later VisibleWhenOn stores null under
                        // /View.
                        cosViewDictionary = new PdfCosDictionary();
                        cosUsageDictionary[PdfNames.View] = cosViewDictionary;
                    }

                    // AlwaysVisible maps to /ON; the only other state that reaches here is
                    // NeverVisible, which maps to /OFF.
                    cosViewDictionary[PdfNames.ViewState] = value == PdfOptionalContentGroupVisibilityState.AlwaysVisible ? PdfNames.ON : PdfNames.OFF;
                }
            }
        }


        /// <summary>
        /// Gets or sets the printing state of the content in this optional content group.
        /// </summary>
        public PdfOptionalContentGroupPrintState PrintState
        {
            get
            {
                // Same layout as VisibilityState but under /Usage /Print /PrintState: /ON gives
                // AlwaysPrint, /OFF gives NeverPrint, and anything else gives PrintWhenVisible.
                var value = PdfOptionalContentGroupPrintState.PrintWhenVisible;

                var cosUsageDictionary = cosDictionary[PdfNames.Usage] as PdfCosDictionary;

                if (cosUsageDictionary != null)
                {
                    var cosPrintDictionary = cosUsageDictionary[PdfNames.Print] as PdfCosDictionary;
                    if (cosPrintDictionary != null)
                    {
                        var cosViewState = cosPrintDictionary.EditComponent("/PrintState", "");

                        if (cosViewState == "/ON") value = PdfOptionalContentGroupPrintState.AlwaysPrint;
                        else if (cosViewState == "/OFF") value = PdfOptionalContentGroupPrintState.NeverPrint;
                    }
                }

                return value;
            }


            set
            {
                // Mirrors the VisibilityState setter: it is a no-op when unchanged, creates /Usage
                // only for AlwaysPrint or NeverPrint, and stores null under /Print for
                // PrintWhenVisible.
                if (value != PrintState)
                {
                    var cosUsageDictionary = cosDictionary[PdfNames.Usage] as PdfCosDictionary;

                    if (cosUsageDictionary == null)
                    {
                        if (value == PdfOptionalContentGroupPrintState.AlwaysPrint || value == PdfOptionalContentGroupPrintState.NeverPrint)
                        {
                            cosUsageDictionary = new PdfCosDictionary();
                            cosDictionary[PdfNames.Usage] = cosUsageDictionary;
                        }
                    }

                    if (value == PdfOptionalContentGroupPrintState.PrintWhenVisible)
                    {
                        cosUsageDictionary[PdfNames.Print] = null;
                        return;
                    }

                    var cosViewDictionary = cosUsageDictionary[PdfNames.Print] as PdfCosDictionary;

                    if (cosViewDictionary == null)
                    {
                        cosViewDictionary = new PdfCosDictionary();
                        cosUsageDictionary[PdfNames.Print] = cosViewDictionary;
                    }

                    // AlwaysPrint writes /ON and NeverPrint writes /OFF.
                    cosViewDictionary[PdfNames.PrintState] = value == PdfOptionalContentGroupPrintState.AlwaysPrint ? PdfNames.ON : PdfNames.OFF;
                }
            }
        }


        /// <summary>
        /// Gets or sets the exporting state of the content in this optional content group.
        /// </summary>
        public PdfOptionalContentGroupExportState ExportState
        {
            get
            {
                // Reads /Usage /Export /ExportState with the same /ON and /OFF mapping, falling
                // back to ExportWhenVisible.
                var value = PdfOptionalContentGroupExportState.ExportWhenVisible;

                var cosUsageDictionary = cosDictionary[PdfNames.Usage] as PdfCosDictionary;

                if (cosUsageDictionary != null)
                {
                    var cosExportDictionary = cosUsageDictionary[PdfNames.Export] as PdfCosDictionary;
                    if (cosExportDictionary != null)
                    {
                        var cosExportState = cosExportDictionary.EditComponent("/ExportState", "");

                        if (cosExportState == "/ON") value = PdfOptionalContentGroupExportState.AlwaysExport;
                        else if (cosExportState == "/OFF") value = PdfOptionalContentGroupExportState.NeverExport;
                    }
                }

                return value;
            }


            set
            {
                // Follows the same steps as the other two state setters, with /Export as the
                // subdictionary and ExportWhenVisible as the state that stores null.
                if (value != ExportState)
                {
                    var cosUsageDictionary = cosDictionary[PdfNames.Usage] as PdfCosDictionary;

                    if (cosUsageDictionary == null)
                    {
                        if (value == PdfOptionalContentGroupExportState.AlwaysExport || value == PdfOptionalContentGroupExportState.NeverExport)
                        {
                            cosUsageDictionary = new PdfCosDictionary();
                            cosDictionary[PdfNames.Usage] = cosUsageDictionary;
                        }
                    }

                    if (value == PdfOptionalContentGroupExportState.ExportWhenVisible)
                    {
                        cosUsageDictionary[PdfNames.Export] = null;
                        return;
                    }

                    var cosViewDictionary = cosUsageDictionary[PdfNames.Export] as PdfCosDictionary;

                    if (cosViewDictionary == null)
                    {
                        cosViewDictionary = new PdfCosDictionary();
                        cosUsageDictionary[PdfNames.Export] = cosViewDictionary;
                    }

                    cosViewDictionary[PdfNames.ExportState] = value == PdfOptionalContentGroupExportState.AlwaysExport ? PdfNames.ON : PdfNames.OFF;
                }
            }
        }


        #endregion // end of #region Properties

        #region Fields

        /// <summary>
        /// Backing dictionary for Name and the three usage states; replacing it through
        /// DetachAspect changes what all of them read.
        /// </summary>
        private PdfCosDictionary cosDictionary;
        /// <summary>
        /// Identifier generated by the public constructor and exposed internally through
        /// GenerateBitmap.
        /// </summary>
        private string id;
        private PdfOptionalContentGroupDefaultState defaultState;
        private bool locked;

        #endregion

        #region Internal Members

        /// <summary>
        /// PdfOptionalContentGroupList uses this object to find, insert, replace and remove the
        /// group's entry in its OCGs array.
        /// </summary>
        internal PdfCosDictionary DetachAspect
        {
            get
            {
                return this.cosDictionary;
            }

            set
            {
                this.cosDictionary = value;
            }
        }

        /// <summary>
        /// Gets or replaces the identifier field set by the public constructor.
        /// </summary>
        internal string GenerateBitmap
        {
            get
            {
                return this.id;
            }

            set
            {
                this.id = value;
            }
        }

        #endregion
    }
}
