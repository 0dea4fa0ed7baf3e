/*
 * Represents a text form field and keeps its behaviour options as bits in one flag integer, read
 * and written through ResolveReference. Setters of mutually exclusive options clear the others
 * after writing their own bit, so the order of assignments decides the final state. Setting the
 * text stores it under /V and makes every widget rebuild its appearance. The two internal members
 * copy value and flag settings from option objects while ReadOnly is lifted.
 */
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core;
using System;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Graphics;

namespace Mivoza.Pdf.Forms
{
    /// <summary>
    /// Class that represents PdfTextBoxField object.
    /// </summary>	
    public class PdfTextBoxField : PdfField
    {             
        #region Fields

        /// <summary>
        /// Each constant is a single bit: for example, 4096 is 2 to the 12th and 8192 is 2 to the
        /// 13th. This lets the properties below test and change one option without touching the
        /// others.
        /// </summary>
        private const int MultilineFlag = 4096;
        private const int PasswordFlag = 8192;
        private const int FileSelectFlag = 1048576;
        private const int DoNotSpellCheckFlag = 4194304;
        private const int DoNotScrollFlag = 8388608;
        private const int CombFlag = 16777216;
        private const int RichTextFlag = 33554432;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates new instance of PdfTextBoxField object.
        /// </summary>
        /// <param name="name">Field full name.</param>
		public PdfTextBoxField(string name) : base(name)
		{
            ConnectRegistry(name);
            Type = PdfFieldType.TextBox;
			
			// The same dictionary carries field entries (Tx type, name as /T) and widget entries
			// (annotation type, 1 by 1 rectangle, Print flag), with a solid border of width 1.
			ToggleSelection[PdfNames.FT] = PdfNames.Tx;
			ToggleSelection[PdfNames.Type] = PdfNames.Annot;
			ToggleSelection[PdfNames.Subtype] = PdfNames.Widget;
			
			ToggleSelection[PdfNames.Rect] = new PdfCosArray(new double[] { 0, 0, 1, 1 });
			ToggleSelection[PdfNames.F] = new PdfCosNumber((double)PdfAnnotationFlags.Print);

			ToggleSelection[PdfNames.T] = new PdfCosString(name);

           
            PdfCosDictionary bs = new PdfCosDictionary();
            bs[PdfNames.S] = PdfNames.S;
            bs[PdfNames.W] = new PdfCosNumber(1);

            ToggleSelection[PdfNames.BS] = bs;

            // Clears the do-not-scroll bit and marks the field editable.
            Scroll = true;
            ReadOnly = false;

            BatchBuildView = Pcl.FunctionDictionary.AllocateDrive(ToggleSelection);
			CleanEditor();

            // Widget styling comes last, after CleanEditor: Helvetica 10 in black on the first
            // widget.
            Widgets[0].Font = new PdfStandardFont(PdfStandardFontFace.Helvetica, 10.0d);
            Widgets[0].TextColor = new PdfRgbColor(0, 0, 0);
		}

        internal PdfTextBoxField(string name, PdfCosDictionary elementDictionary, bool hasParent) : base(name)
        {
            Type = PdfFieldType.TextBox;
            ToggleSelection = elementDictionary;
            // Only a field with a parent stores the name and builds BatchBuildView, whose /Parent
            // is taken from the element dictionary's /AcroForm entry.
            if (hasParent)
            {
                this.name = name;
                BatchBuildView = Pcl.FunctionDictionary.AllocateDrive(ToggleSelection);
                BatchBuildView[PdfNames.Parent] = elementDictionary[PdfNames.AcroForm];
            }

            CleanEditor();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets text value.
        /// </summary>
		public string Text
		{
			get 
			{
				// Returns null when /V is absent.
				string token = ToggleSelection.EditComponent("/V", null);

				return token;
            }
			set 
			{
                SetFieldValue(value);
            }
		}

        /// <summary>
        /// Gets or sets value indicating whether text field can have multiline text.
        /// </summary>
        public bool Multiline
        {
            get
            {
                // True only when the Multiline bit is set: flags 4096 or 12288 give true, and 8192
                // gives false.
                int fieldFlag = ResolveReference;

                return ((fieldFlag & MultilineFlag) == MultilineFlag);
            }
            set
            {
                int fieldFlag = ResolveReference;
                
                if (value)
                {
                    fieldFlag |= MultilineFlag;
                }
                else
                {
                    fieldFlag &= ~MultilineFlag;
                }

                ResolveReference = fieldFlag;

                // Turning Multiline on clears Password and Comb; turning it off leaves them as
                // they are.
                if (Multiline)
                {
                    Password = false;
                    Comb = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets value indicating whether text is able to scroll inside the text field widget.
        /// </summary>
        public bool Scroll
        {
            get
            {
                int fieldFlag = ResolveReference;

                // The bit means do not scroll, so the value is stored inverted and an unset bit
                // reads as true; SpellCheck works the same way.
                return ((fieldFlag & DoNotScrollFlag) != DoNotScrollFlag);
            }
            set
            {
                int fieldFlag = ResolveReference;

                if (value)
                {
                    fieldFlag &= ~DoNotScrollFlag;
                }
                else
                {
                    fieldFlag |= DoNotScrollFlag;
                }

                ResolveReference = fieldFlag;
            }
        }

        /// <summary>
        /// Gets or sets value indicating whether text field if spell checked.
        /// </summary>
        public bool SpellCheck
        {
            get
            {
                int fieldFlag = ResolveReference;

                return ((fieldFlag & DoNotSpellCheckFlag) != DoNotSpellCheckFlag);
            }
            set
            {
                int fieldFlag = ResolveReference;

                if (value)
                {
                    fieldFlag &= ~DoNotSpellCheckFlag;
                }
                else
                {
                    fieldFlag |= DoNotSpellCheckFlag;
                }

                ResolveReference = fieldFlag;
            }
        }

        /// <summary>
        /// Gets or sets value indicating whether text field has password text and characters are masked.
        /// </summary>
        public bool Password
        {
            get
            {
                int fieldFlag = ResolveReference;

                return ((fieldFlag & PasswordFlag) == PasswordFlag);
            }
            set
            {
                int fieldFlag = ResolveReference;

                if (value)
                {
                    fieldFlag |= PasswordFlag;
                }
                else
                {
                    fieldFlag &= ~PasswordFlag;
                }

                ResolveReference = fieldFlag;

                // Turning Password on clears Multiline and Comb.
                if(Password)
                {
                    Multiline = false;
                    Comb = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets value indicating whether text field has value divided into equal sized characters.
        /// </summary>
        public bool Comb
        {
            get
            {
                int fieldFlag = ResolveReference;

                return ((fieldFlag & CombFlag) == CombFlag);
            }
            set
            {
                int fieldFlag = ResolveReference;

                if (value)
                {
                    fieldFlag |= CombFlag;
                }
                else
                {
                    fieldFlag &= ~CombFlag;
                }

                ResolveReference = fieldFlag;

                // Turning Comb on clears Multiline and Password.
                if (value)
                {
                    Multiline = false;
                    Password = false;
                }
            }
        }

        /// <summary>
        /// Gets or sets value indicating whether text field is file selection field.
        /// </summary>
        public bool FileSelect
        {
            get
            {
                int fieldFlag = ResolveReference;

                return ((fieldFlag & FileSelectFlag) == FileSelectFlag);
            }
            set
            {
                int fieldFlag = ResolveReference;

                if (value)
                {
                    fieldFlag |= FileSelectFlag;
                }
                else
                {
                    fieldFlag &= ~FileSelectFlag;
                }

                ResolveReference = fieldFlag;

                // A file select field also gets spell check off, scrolling on, and Password and
                // Multiline off.
                if (FileSelect)
                {
                    SpellCheck = false;
                    Scroll = true;
                    Password = false;
                    Multiline = false;
                }
            }
        }

        /// <summary>
        /// Internal switch for the rich text bit; no other option is changed.
        /// </summary>
        internal bool ChangeResource
        {
            get
            {
                int fieldFlag = ResolveReference;

                return ((fieldFlag & RichTextFlag) == RichTextFlag);
            }
            set
            {
                int fieldFlag = ResolveReference;

                if (value)
                {
                    fieldFlag |= RichTextFlag;
                }
                else
                {
                    fieldFlag &= ~RichTextFlag;
                }

                ResolveReference = fieldFlag;
            }
        }

        /// <summary>
        /// Gets or sets maximum text length.
        /// </summary>
        public int MaxLength
        {
            get
            {
                // A missing /MaxLen reads as 0.
                int maxLength = ToggleSelection.RegisterMemory("/MaxLen", 0);

                return maxLength;
            }
            set
            {
                // Writes only on a change, so setting 0 on a field without /MaxLen adds no entry.
                if (MaxLength != value)
                {
                    ToggleSelection[PdfNames.MaxLen] = new PdfCosNumber(value);
                }
            }
        }
        #endregion

        #region Protected Methods

        protected override void SetFieldValue(object value)
		{
            // /V is rewritten only when value != Value holds. A non-null value is stored as its
            // ToString text and null removes the entry, and then every widget regenerates its
            // appearance.
            if (value != Value)
            {
                if (value != null)
                {
                    ToggleSelection[PdfNames.V] = new PdfCosString(value.ToString());
                }
                else
                {
                    ToggleSelection[PdfNames.V] = null;
                }

                for (int i = 0; i < Widgets.Count; i++)
                {
                    Widgets[i].NavigateOptions();
                }
            }
        }
        #endregion

        #region Internal Members

        internal override void NavigateQueue(Pcl.ToolboxManager options)
        {
            // ReadOnly is lifted for the two assignments and restored to its earlier state
            // afterwards.
            bool isReadOnly = ReadOnly;
            ReadOnly = false;
            
            Value = options.FormatClient;
            Text = options.FormatClient;

            ReadOnly = isReadOnly;

            // The base class applies its own settings after the value is copied and before the
            // text box flags are applied.
            base.NavigateQueue(options);

            // Int64.MaxValue marks a flag set as not supplied. SplitMenu takes precedence by
            // returning early; otherwise IncreaseDeployment and ToggleSelection can both apply,
            // with ToggleSelection last.
            if (options.SplitMenu != Int64.MaxValue)
            {
                // Order matters because the setters exclude each other. With bits 4096 and 8192
                // both set, Multiline is turned on first and then cleared by Password, leaving
                // only Password on.
                Multiline = ((options.SplitMenu & MultilineFlag) == MultilineFlag);
                Password = ((options.SplitMenu & PasswordFlag) == PasswordFlag);
                SpellCheck = ((options.SplitMenu & DoNotSpellCheckFlag) != DoNotSpellCheckFlag);
                Scroll = ((options.SplitMenu & DoNotScrollFlag) != DoNotScrollFlag);
                Comb = ((options.SplitMenu & CombFlag) == CombFlag);

                return;
            }
            else if (options.IncreaseDeployment != Int64.MaxValue)
            {
                Multiline = ((options.IncreaseDeployment & MultilineFlag) == MultilineFlag);
                Password = ((options.IncreaseDeployment & PasswordFlag) == PasswordFlag);
                SpellCheck = ((options.IncreaseDeployment & DoNotSpellCheckFlag) != DoNotSpellCheckFlag);
                Scroll = ((options.IncreaseDeployment & DoNotScrollFlag) != DoNotScrollFlag);
                Comb = ((options.IncreaseDeployment & CombFlag) == CombFlag);
            }

            if (options.ToggleSelection != Int64.MaxValue)
            {
                // The bits are read inverted for Multiline, Password and Comb, and directly for
                // SpellCheck and Scroll. For example, ToggleSelection 0 turns on Multiline, then
                // Password (clearing Multiline), then Comb (clearing Password), ending with only
                // Comb on and spell check and scrolling off.
                Multiline = !((options.ToggleSelection & MultilineFlag) == MultilineFlag);
                Password = !((options.ToggleSelection & PasswordFlag) == PasswordFlag);
                SpellCheck = ((options.ToggleSelection & DoNotSpellCheckFlag) == DoNotSpellCheckFlag);
                Scroll = ((options.ToggleSelection & DoNotScrollFlag) == DoNotScrollFlag);
                Comb = !((options.ToggleSelection & CombFlag) == CombFlag);
            }
        }

        internal override void SplitMenu(Pcl.DeploymentInvoker options)
        {
            // Uses the same ReadOnly lift as above, copying GenerateBitmap into Value and Text
            // without changing any flags.
            bool isReadOnly = ReadOnly;
            ReadOnly = false;

           
            Value = options.GenerateBitmap;
            Text = options.GenerateBitmap;

            ReadOnly = isReadOnly;
        }

        #endregion
    }
}
