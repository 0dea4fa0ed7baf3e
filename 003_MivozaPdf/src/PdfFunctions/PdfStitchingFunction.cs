using System;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.PdfFunctions
{
    /// <summary>
    /// Represents PDF stitching function.
    /// </summary>
    public class PdfStitchingFunction : PdfFunction
    {
        /// <summary>
        /// An array of functions to be stitched together. The array entries must be function objects.
        /// </summary>
        protected PdfFunctionCollection functions;

        internal PdfStitchingFunction(PdfCosDictionary dictionary)
            : base(dictionary)
        {
            PdfCosArray functionsArray = this.GenerateBitmap[PdfNames.Functions] as PdfCosArray;
            if (functionsArray == null)
            {
                functionsArray = new PdfCosArray();
                this.GenerateBitmap[PdfNames.Functions] = functionsArray;
            }

            // A Functions array is created when the dictionary has none, so Functions is never
            // null.
            this.functions = new PdfFunctionCollection(functionsArray);
        }

        /// <summary>
        /// Initializes a new instance of the PdfStitchingFunction class.
        /// </summary>
        public PdfStitchingFunction()
        {
            PdfCosArray functionsArray = new PdfCosArray();
            this.GenerateBitmap[PdfNames.Functions] = functionsArray;

            this.functions = new PdfFunctionCollection(functionsArray);

            // FunctionType 3 marks a stitching function in the dictionary.
            this.GenerateBitmap[PdfNames.FunctionType] = new PdfCosNumber(3);
        }

        /// <summary>
        /// Gets an array of functions to be stitched together.
        /// </summary>
        public PdfFunctionCollection Functions
        {
            get { return this.functions; }
        }

        /// <summary>
        /// Gets or sets an array of parameters that define the subdomain boundaries that correspond to each function.
        /// </summary>
        public double[] Bounds
        {
            get 
            {
                double[] val = null;
                PdfCosArray bounds = this.GenerateBitmap[PdfNames.Bounds] as PdfCosArray;
                if (bounds != null)
                {
                    val = bounds.LoadConfig();
                }

                return val;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Bounds");
                }

                this.GenerateBitmap[PdfNames.Bounds] = new PdfCosArray(value);
            }
        }

        /// <summary>
        /// Gets or sets the linear mapping of input values into the domains of the functions that are found in Function array (it shall have 2 × k elements).
        /// </summary>
        public double[] Encode
        {
            get 
            {
                double[] val = null;
                PdfCosArray encode = this.GenerateBitmap[PdfNames.Encode] as PdfCosArray;
                if (encode != null)
                {
                    val = encode.LoadConfig();
                }

                return val;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Encode");
                }

                this.GenerateBitmap[PdfNames.Encode] = new PdfCosArray(value);
            }
        }

        /// <summary>
        /// Calculates color and opacity value from the function based on the input provided. 
        /// </summary>
        /// <param name="input">Input parameters to calculate the values. Cannot be a null.</param>
        /// <returns>Returns calculated values.</returns>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public override double[] Calculate(double[] input)
        {
            int i;
            double low;
            double high;

            int functionCount = this.functions.Count;
            double[] bounds = this.Bounds;
            double[] domain = this.Domain;
            double[] encode = this.Encode;

            // Without Encode, each sub-function receives its subdomain mapped onto 0..1.
            if (encode == null)
            {
                encode = new double[2 * functionCount];

                for (i = 0; i < functionCount; i++)
                {
                    encode[2 * i] = 0;
                    encode[(2 * i) + 1] = 1;
                }
            }

            // Only the first input is used, and it is clamped and remapped in place, so the
            // caller's array is modified.
            input[0] = input[0] > domain[1] ? domain[1] : input[0] < domain[0] ? domain[0] : input[0];

            // Picks the first function whose upper bound exceeds the input; a value equal to a
            // bound goes to the next function. k functions need k-1 Bounds.
            for (i = 0; i < functionCount - 1; i++)
            {
                if (input[0] < bounds[i])
                {
                    break;
                }
            }

            // The subdomain is [low, high]: Domain ends outside the Bounds, neighbouring Bounds
            // inside; e.g. Domain [0,1], Bounds [0.5] and input 0.75 give function 1 over [0.5,
            // 1].
            if (i == 0 && functionCount == 1)
            {
                low = domain[0];
                high = domain[1];
            }
            else if (i == 0)
            {
                low = domain[0];
                high = bounds[0];
            }
            else if (i == functionCount - 1)
            {
                low = bounds[functionCount - 2];
                high = domain[1];
            }
            else
            {
                low = bounds[i - 1];
                high = bounds[i];
            }

            input[0] = SolutionAttribute.AddToolbar(input[0], low, high, encode[2 * i], encode[(2 * i) + 1]);

            return this.functions[i].Calculate(input);
        }
    }
}
