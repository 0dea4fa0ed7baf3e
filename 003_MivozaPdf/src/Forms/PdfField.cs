using System;
using System.Collections.Generic;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Base class for the form fields.
    /// </summary>
    public class PdfField
    {
        #region Fields

        /// <summary>
        /// Bit masks in the field flags (Ff) entry.
        /// </summary>
        private const int ReadOnlyFlag = 1;

        protected string name;
        protected object value;
        private PdfCosDictionary fieldDictionary;
        private PdfCosDictionary rootDictionary;
        private PdfFieldWidgetCollection widgets;
        private PdfFieldType fieldType = PdfFieldType.Unknown;
        private PdfForm form;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a field with the given full name; the subclasses fill its dictionary.
        /// </summary>
        internal PdfField(string name)
        {
            this.name = name;
            this.widgets = new PdfFieldWidgetCollection(this);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the full name of the field.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets the type of the field.
        /// </summary>
        public PdfFieldType Type
        {
            get { return fieldType; }
            internal set { fieldType = value; }
        }

        /// <summary>
        /// Gets the form the field belongs to.
        /// </summary>
        public PdfForm Form
        {
            get { return form; }
            internal set { form = value; }
        }

        /// <summary>
        /// Gets the widgets (the visual appearances on the pages) of the field.
        /// </summary>
        public PdfFieldWidgetCollection Widgets
        {
            get { return widgets; }
        }

        /// <summary>
        /// Gets or sets the value of the field.
        /// </summary>
        public virtual object Value
        {
            get
            {
                if (value != null)
                {
                    return value;
                }

                // A loaded field, or one whose subclass writes /V itself, reads its stored value.
                PdfCosString storedValue = fieldDictionary != null ? fieldDictionary[PdfNames.V] as PdfCosString : null;
                return storedValue != null ? storedValue.Value : null;
            }
            set
            {
                SetFieldValue(value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user can change the field.
        /// </summary>
        public bool ReadOnly
        {
            get { return (ResolveReference & ReadOnlyFlag) == ReadOnlyFlag; }
            set { ResolveReference = value ? (ResolveReference | ReadOnlyFlag) : (ResolveReference & ~ReadOnlyFlag); }
        }

        /// <summary>
        /// Gets or sets an alternate name of the field (the /TU entry, shown as tool tip).
        /// </summary>
        public virtual string AlternateName
        {
            get { return fieldDictionary.EditComponent("/TU", ""); }
            set { fieldDictionary["/TU"] = string.IsNullOrEmpty(value) ? null : new PdfCosString(value); }
        }

        #endregion

        #region Internal Members

        /// <summary>
        /// The field dictionary. For a field with a single widget it is the widget annotation
        /// dictionary too.
        /// </summary>
        internal PdfCosDictionary ToggleSelection
        {
            get { return fieldDictionary; }
            set { fieldDictionary = value; }
        }

        /// <summary>
        /// The topmost dictionary of the field name chain ("a.b.c" makes a -> b -> c); it is the
        /// entry added to the AcroForm Fields array.
        /// </summary>
        internal PdfCosDictionary BatchBuildView
        {
            get { return rootDictionary; }
            set { rootDictionary = value; }
        }

        /// <summary>
        /// The field flags (/Ff).
        /// </summary>
        internal int ResolveReference
        {
            get { return fieldDictionary.RegisterMemory("/Ff", 0); }
            set { fieldDictionary[PdfNames.Ff] = new PdfCosNumber(value); }
        }

        /// <summary>
        /// The dictionaries of the field name chain, from the topmost part down to the field
        /// dictionary.
        /// </summary>
        internal List<PdfCosDictionary> BuildDatabase
        {
            get
            {
                List<PdfCosDictionary> path = new List<PdfCosDictionary>();
                PdfCosDictionary current = fieldDictionary;
                while (current != null)
                {
                    path.Insert(0, current);
                    if (current == rootDictionary)
                    {
                        break;
                    }

                    PdfCosDictionary parent = current[PdfNames.Parent] as PdfCosDictionary;
                    // The chain ends at the first ancestor without a name (the AcroForm dictionary).
                    if (parent == null || parent.EditComponent("/T", "") == "")
                    {
                        break;
                    }

                    current = parent;
                }

                return path;
            }
        }

        /// <summary>
        /// Starts the dictionary of a new field with the given name.
        /// </summary>
        internal void ConnectRegistry(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("The field name cannot be empty.", "name");
            }

            this.name = name;
            fieldDictionary = new PdfCosDictionaryContainer();
        }

        /// <summary>
        /// Builds the widgets from the field dictionary: one widget per kid, or the field
        /// dictionary itself when it has no Kids array.
        /// </summary>
        internal void CleanEditor()
        {
            widgets = new PdfFieldWidgetCollection(this);

            PdfCosArray kids = fieldDictionary[PdfNames.Kids] as PdfCosArray;
            if (kids != null)
            {
                for (int i = 0; i < kids.Length; i++)
                {
                    PdfCosDictionary kid = kids[i] as PdfCosDictionary;
                    if (kid != null)
                    {
                        widgets.Add(CreateWidget(kid));
                    }
                }
            }
            else
            {
                widgets.Add(CreateWidget(fieldDictionary));
            }
        }

        /// <summary>
        /// Makes sure the widgets stand as kids of the field: a field whose dictionary is also its
        /// widget gets the widget entries moved to a new kid, so more widgets can be added.
        /// </summary>
        internal void IncreaseClient()
        {
            if (fieldDictionary[PdfNames.Kids] is PdfCosArray)
            {
                return;
            }

            PdfCosDictionary widgetDictionary = FunctionDictionary.DeleteDrive(fieldDictionary);
            if (widgetDictionary != fieldDictionary)
            {
                for (int i = 0; i < widgets.Count; i++)
                {
                    if (widgets[i].OpenBookmark == fieldDictionary)
                    {
                        widgets[i].OpenBookmark = widgetDictionary;

                        // A widget already on a page is listed in the page /Annots by its old
                        // dictionary, which is now the field only.
                        PdfCosArray annots = widgets[i].Page != null ? widgets[i].Page.ContentStreamContainer[PdfNames.Annots] as PdfCosArray : null;
                        int index = annots != null ? annots.IndexOf(fieldDictionary) : -1;
                        if (index != -1)
                        {
                            annots[index] = widgetDictionary;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Imports the values of an FDF field: the value is handled by the subclasses, the widget
        /// annotation flags (F, SetF, ClrF) here.
        /// </summary>
        internal virtual void NavigateQueue(ToolboxManager data)
        {
            for (int i = 0; i < widgets.Count; i++)
            {
                PdfCosDictionary widgetDictionary = widgets[i].OpenBookmark;
                long flags = widgetDictionary.RegisterMemory("/F", 0);

                if (data.BatchBuildView != long.MaxValue)
                {
                    flags = data.BatchBuildView;
                }
                else
                {
                    if (data.BuildDatabase != long.MaxValue)
                    {
                        flags |= data.BuildDatabase;
                    }

                    if (data.ResolveReference != long.MaxValue)
                    {
                        flags &= ~data.ResolveReference;
                    }
                }

                widgetDictionary[PdfNames.F] = new PdfCosNumber((double)flags);
            }
        }

        /// <summary>
        /// Imports the value of an XFDF field.
        /// </summary>
        internal virtual void SplitMenu(DeploymentInvoker data)
        {
            bool readOnly = ReadOnly;
            ReadOnly = false;

            Value = data.GenerateBitmap;

            ReadOnly = readOnly;
        }

        /// <summary>
        /// Imports the values of an XML data field; only list fields take more than one.
        /// </summary>
        internal virtual void IncreaseDeployment(string[] values)
        {
            bool readOnly = ReadOnly;
            ReadOnly = false;

            Value = values != null && values.Length > 0 ? values[0] : null;

            ReadOnly = readOnly;
        }

        #endregion

        #region Protected Members

        /// <summary>
        /// Stores the value in /V and redraws the widgets.
        /// </summary>
        protected virtual void SetFieldValue(object value)
        {
            this.value = value;
            fieldDictionary[PdfNames.V] = value == null ? null : new PdfCosString(value.ToString());

            for (int i = 0; i < widgets.Count; i++)
            {
                widgets[i].NavigateOptions();
            }
        }

        /// <summary>
        /// Rebuilds the appearance of the widgets.
        /// </summary>
        protected internal virtual void CreateAppearance()
        {
            for (int i = 0; i < widgets.Count; i++)
            {
                widgets[i].NavigateOptions();
            }
        }

        #endregion

        #region Private Members

        private PdfFieldWidget CreateWidget(PdfCosDictionary widgetDictionary)
        {
            switch (fieldType)
            {
                case PdfFieldType.TextBox:
                    return new PdfTextBoxWidget(widgetDictionary);
                case PdfFieldType.CheckBox:
                    return new PdfCheckBoxWidget(widgetDictionary);
                case PdfFieldType.RadioButton:
                    return new PdfRadioButtonWidget(widgetDictionary);
                case PdfFieldType.ComboBox:
                    return new PdfComboBoxWidget(widgetDictionary);
                case PdfFieldType.ListBox:
                    return new PdfListBoxWidget(widgetDictionary);
                case PdfFieldType.PushButton:
                    return new PdfPushButtonWidget(widgetDictionary);
                case PdfFieldType.Signature:
                    return new PdfSignatureWidget(widgetDictionary);
                default:
                    return new PdfFieldWidget(widgetDictionary);
            }
        }

        #endregion
    }
}
