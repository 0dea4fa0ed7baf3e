/*
 * Models PDF function objects as views over a COS dictionary: every property reads or writes a
 * dictionary entry, so changes land directly in that dictionary. CreateFromCosFunction picks the
 * subclass from the FunctionType entry. PdfExponentialFunction evaluates C0 + x^N * (C1 - C0),
 * clamped to Domain and Range. PdfFunctionCollection keeps a list of functions and a COS array of
 * their dictionaries in step. It reads existing dictionaries at construction and mirrors later
 * inserts, replacements, removals and clears.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;

namespace Mivoza.Pdf.PdfFunctions
{
    /// <summary>
    /// Represents a PDF function object.
    /// </summary>
    public abstract class PdfFunction
    {
        /// <summary>
        /// The backing dictionary. GenerateBitmap exposes it to the collection, which stores it in
        /// its COS array.
        /// </summary>
        private PdfCosDictionary currentUserData;

        internal PdfFunction(PdfCosDictionary currentUserData)
        {
            this.currentUserData = currentUserData;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfFunction"/> class.
        /// </summary>
        public PdfFunction()
        {
            currentUserData = new PdfCosDictionaryContainer();
        }

        internal PdfCosDictionary GenerateBitmap
        {
            get { return currentUserData; }

            set { currentUserData = value; }
        }

        /// <summary>
        /// Number of inputs, one per Domain pair: Domain [0 1 0 1] gives 2, and a missing Domain
        /// gives 0.
        /// </summary>
        internal int AllocateDrive
        {
            get
            {
                if (Domain == null)
                {
                    return 0;
                }

                return Domain.Length / 2;
            }
        }

        /// <summary>
        /// Number of outputs, one per Range pair, or 0 without Range. The exponential subclass
        /// falls back to the lengths of C0 or C1.
        /// </summary>
        internal virtual int DetachAspect
        {
            get
            {
                if (Range == null)
                {
                    return 0;
                }
                return Range.Length / 2;
            }
        }

        /// <summary>
        /// Gets or sets an array of 2 or more numbers spaces specifying the validouter boundaries for each input value.
        /// </summary>
        public double[] Domain
        {
            // Returns null when the entry is absent or is not an array. Otherwise the numbers are
            // read from the array on each access.
            get
            {
                double[] function = null;

                object obj = GenerateBitmap[PdfNames.Domain];
                if (obj is PdfCosArray array)
                {
                    function = array.LoadConfig();
                }

                return function;
            }
            set
            {
                // Unlike Range, Domain cannot be cleared: null throws instead of writing the
                // entry.
                if (value == null)
                {
                    throw new ArgumentNullException("Domain");
                }

                GenerateBitmap[PdfNames.Domain] = new PdfCosArray(value);
            }
        }

        /// <summary>
        /// Gets or sets an array of 2, 4, 6 or more numbers spaces specifying the validouter boundaries for each output value.
        /// Required for type 0 and type 4 functions, and optional for other functions.
        /// </summary>
        public double[] Range
        {
            get
            {
                double[] function = null;
                object obj = GenerateBitmap[PdfNames.Range];
                if (obj is PdfCosArray array)
                {
                    function = array.LoadConfig();
                }

                return function;
            }
            set
            {
                // Null is written through to the Range entry rather than rejected.
                if (value != null)
                {
                    GenerateBitmap[PdfNames.Range] = new PdfCosArray(value);
                }
                else
                {
                    GenerateBitmap[PdfNames.Range] = null;
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public static PdfFunction CreateFromCosFunction(PdfCosDictionary cosFunction)
        {
            PdfFunction function = null;

            // Reads FunctionType with -1 when it is absent and builds the matching subclass over
            // the same dictionary: 0 sampled, 2 exponential, 3 stitching, 4 PostScript. Any other
            // value, including a missing entry, returns null.
            int functionType = cosFunction.RegisterMemory("/FunctionType", -1);
            switch (functionType)
            {
                case 0:
                    function = new PdfSampleFunction(cosFunction);
                    break;
                case 2:
                    function = new PdfExponentialFunction(cosFunction);
                    break;
                case 3:
                    function = new PdfStitchingFunction(cosFunction);
                    break;
                case 4:
                    function = new PdfPostScriptFunction(cosFunction);
                    break;
            }

            return function;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual double[] Calculate(double[] input)
        {
            // The base class cannot evaluate; only subclasses that override Calculate can be
            // called.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Represents a PDF exponential function object.
    /// </summary>
    /// <example>
    /// List 1: The following example shows how to define a simple function that calculates golden spiral.
    /// <code language="C#" source="..\Examples\CS\Functions\PdfFunctionsEx.cs"/>
    /// <code language="VB.NET" source="..\Examples\VB\Functions\PdfFunctionsEx.vb"/>
    /// </example>
    public class PdfExponentialFunction : PdfFunction
    {
        internal PdfExponentialFunction(PdfCosDictionary currentUserData) : base(currentUserData)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfExponentialFunction"/> class.
        /// </summary>
        public PdfExponentialFunction()
        {
            // Only FunctionType is set here, so Domain, C0, C1 and N stay absent until assigned.
            GenerateBitmap[PdfNames.FunctionType] = new PdfCosNumber(2);
        }

        /// <summary>
        /// Sets up a four-output function that passes its input through: Domain 0 to 1, four 0-to-1
        /// ranges, N 1 and zero C0. C1 is left unset, so Calculate uses ones, and input 0.3 gives
        /// 0.3 on all four outputs.
        /// </summary>
        internal PdfExponentialFunction(bool currentUserData) : this()
        {
            Domain = new double[] {0, 1};
            Range = new double[] {0, 1, 0, 1, 0, 1, 0, 1};
            Exponent = 1;
            C0 = new double[] {0, 0, 0, 0};
            GenerateBitmap[PdfNames.FunctionType] = new PdfCosNumber(2);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PdfExponentialFunction"/> class.
        /// </summary>
        /// <param name="c0">Array of C0.</param>
        /// <param name="c1">Array of C1.</param>
        /// <param name="exponent">Exponent value.</param>
        public PdfExponentialFunction(double[] c0, double[] c1, int exponent)
        {
            // Null C0 or C1 leaves that entry null, so Calculate falls back to zeros or ones for
            // it.
            C0 = c0;
            C1 = c1;
            Exponent = exponent;
            GenerateBitmap[PdfNames.FunctionType] = new PdfCosNumber(2);
        }

        /// <summary>
        /// Output values at x = 0 when the exponent is positive; null when the entry is absent.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819")]
        public double[] C0
        {
            get
            {
                double[] function = null;
                if (GenerateBitmap[PdfNames.C0] is PdfCosArray array)
                {
                    function = array.LoadConfig();
                }

                return function;
            }

            set
            {
                if (value != null)
                {
                    GenerateBitmap[PdfNames.C0] = new PdfCosArray(value);
                }
                else
                {
                    GenerateBitmap[PdfNames.C0] = null;
                }
            }
        }

        /// <summary>
        /// Output values at x = 1; null when the entry is absent.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819")]
        public double[] C1
        {
            get
            {
                double[] function = null;
                if (GenerateBitmap[PdfNames.C1] is PdfCosArray array)
                {
                    function = array.LoadConfig();
                }

                return function;
            }

            set
            {
                if (value != null)
                {
                    GenerateBitmap[PdfNames.C1] = new PdfCosArray(value);
                }
                else
                {
                    GenerateBitmap[PdfNames.C1] = null;
                }
            }
        }

        public double Exponent
        {
            // N is read with 0 as the default, which makes x^N equal 1 and every output equal C1.
            get { return GenerateBitmap.GenerateMemory("/N", 0); }

            set { GenerateBitmap[PdfNames.N] = new PdfCosNumber(value); }
        }

        /// <summary>
        /// Output count: Range pairs first, then the length of C0, then the length of C1, then 1.
        /// With no Range and a C0 of length 3, the count is 3.
        /// </summary>
        internal override int DetachAspect
        {
            get
            {
                int function = base.DetachAspect;
                if (function == 0)
                {
                    double[] value = C0;
                    if (value != null)
                    {
                        function = value.Length;
                    }
                    else
                    {
                        double[] value2 = C1;
                        if (value2 != null)
                        {
                            function = value2.Length;
                        }
                        else
                        {
                            function = 1;
                        }
                    }
                }

                return function;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override double[] Calculate(double[] input)
        {
            // A missing C0 becomes a zero array and a missing C1 an array of ones, and
            // a missing Range clamps every output to 0..1. Domain must be set, or indexing it
            // throws.
            int n = DetachAspect;

            double[] c0 = C0;
            if (c0 == null)
            {
                c0 = new double[n];
            }

            double[] c1 = C1;
            if (c1 == null)
            {
                c1 = new double[n];
                for (int i = 0; i < n; i++)
                {
                    c1[i] = 1;
                }
            }
            
            double[] range = Range;
            if (range == null)
            {
                range = new double[2 * n];
                for (int i = 0; i < range.Length; i += 2)
                {
                    range[i] = 0;
                    range[i + 1] = 1;
                }
            }

            double[] domain = Domain;
            double exponent = Exponent;
            // Only the first input is used, clamped to the first Domain pair: Domain [0 1] turns
            // 1.5 into 1 and -0.2 into 0.
            double x = input[0] > domain[1] ? domain[1] : input[0] < domain[0] ? domain[0] : input[0];
            double xx = Math.Pow(x, exponent);
            double[] result = new double[n];
            for (int i = 0; i < n; i++)
            {
                // Interpolates each output and clamps it to its Range pair. C0 [0], C1 [10], N 2
                // and x 0.5 give 0.25 * 10 = 2.5, and Range [0 1] clamps that to 1.
                result[i] = c0[i] + xx * (c1[i] - c0[i]);
                result[i] = result[i] > range[2 * i + 1] ? range[2 * i + 1] : result[i] < range[2 * i] ? range[2 * i] : result[i];
            }

            return result;
        }
    }

    /// <summary>
    /// Represents a collection of <see cref="PdfFunction"/> objects.
    /// </summary>
    public class PdfFunctionCollection : Collection<PdfFunction>
    {
        /// <summary>
        /// The COS array mirrored by this collection; every change to the list is applied to it as
        /// well.
        /// </summary>
        private PdfCosArray currentUserData;

        /// <summary>
        /// Reads each array element as a dictionary, either directly or through SplitConnection and
        /// AllocateNetwork, skips elements that are neither, and builds a function for each.
        /// base.InsertItem bypasses the override below, so the array is not written to while it is
        /// being read.
        /// </summary>
        internal PdfFunctionCollection(PdfCosArray currentUserData)
        {
            this.currentUserData = currentUserData;
            for (int i = 0; i < currentUserData.Length; i++)
            {
                PdfCosDictionaryContainer function = currentUserData[i] as PdfCosDictionaryContainer;
                if (function == null)
                {
                    if (currentUserData.SplitConnection(i) is PdfCosDictionary aux)
                    {
                        function = aux.AllocateNetwork();
                    }
                }

                if (function != null)
                {
                    PdfFunction newFunction = PdfFunction.CreateFromCosFunction(function);
                    base.InsertItem(Count, newFunction);
                }
            }
        }

        /// <summary>
        /// Adds the dictionary to the array at the same index unless the array already holds it, so
        /// a function inserted twice does not duplicate its dictionary.
        /// </summary>
        protected override void InsertItem(int index, PdfFunction newItem)
        {
            base.InsertItem(index, newItem);
            if (currentUserData.IndexOf(newItem.GenerateBitmap) == -1)
            {
                currentUserData.Insert(index, newItem.GenerateBitmap);
            }
        }

        /// <summary>
        /// Replaces the array slot at the same index with the new function's dictionary.
        /// </summary>
        protected override void SetItem(int index, PdfFunction newItem)
        {
            base.SetItem(index, newItem);
            currentUserData[index] = newItem.GenerateBitmap;
        }

        /// <summary>
        /// Removes the entry from the array by its dictionary rather than by index.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            PdfFunction removedItem = base[index];
            base.RemoveItem(index);
            currentUserData.Remove(removedItem.GenerateBitmap);
        }

        /// <summary>
        /// Empties both the list and the array.
        /// </summary>
        protected override void ClearItems()
        {
            base.ClearItems();
            currentUserData.Clear();
        }
    }
}
