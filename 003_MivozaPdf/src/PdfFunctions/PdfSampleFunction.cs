/*
 * Implements a PDF sampled function (FunctionType 0) over the dictionary and stream held by
 * GenerateBitmap. The properties read and write the Size, BitsPerSample, Order, Encode and Decode
 * entries, and Samples reads and writes the raw stream bytes. On the first Calculate call,
 * DecodeSamples unpacks the decoded stream into sampleValues, one double from 0 to 1 per sample,
 * and later calls reuse that cache. Calculate then clamps each input to Domain, passes it with the
 * Encode pair into sample index space, interpolates linearly between neighbouring samples, applies
 * Decode and clamps to Range.
 */
using System;
using System.IO;
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.PdfFunctions
{
    /// <summary>
    /// Represents PDF sample function.
    /// </summary>
    public class PdfSampleFunction : PdfFunction
    {
        /// <summary>
        /// Normalized samples, with the output index varying fastest, then input 0, then input 1
        /// and so on; null until DecodeSamples runs.
        /// </summary>
        private double[] sampleValues;

        /// <summary>
        /// Wraps an existing dictionary without setting any entries.
        /// </summary>
        internal PdfSampleFunction(PdfCosDictionary dictionary)
            : base(dictionary)
        {
        }

        /// <summary>
        /// Initializes a new instance of the PdfSampleFunction class.
        /// </summary>
        public PdfSampleFunction()
        {
            // Marks the new object as a sampled function; the other entries are left for the
            // caller to set.
            this.GenerateBitmap[PdfNames.FunctionType] = new PdfCosNumber(0);
        }

        /// <summary>
        /// Initializes a new instance of the PdfSampleFunction class with specified parameters.
        /// </summary>
        /// <param name="size">The number of distinct input values in each input dimension.</param>
        /// <param name="bitsPerSample">The number of bits used to represent each value in samples array.</param>
        /// <param name="interpolationMode">Specifies order of interpolation.</param>
        /// <param name="encode">An array of 2 × m numbers specifying the linear mapping of sample values into the domain of the function's output values.</param>
        /// <param name="decode">An array of 2 × n numbers specifying the linear mapping of sample values into the range appropriate for the function's output values.</param>
        /// <param name="samples">A byte[] array of sample values.</param>
        public PdfSampleFunction(int[] size, int bitsPerSample, PdfFunctionInterpolationMode interpolationMode, double[] encode, double[] decode, byte[] samples)
            : this()
        {
            // The assignments run in order through the setters: a null size throws at once, while
            // a null samples throws only after the other entries are written.
            this.Size = size;
            this.BitsPerSample = bitsPerSample;
            this.InterpolationMode = interpolationMode;
            this.Encode = encode;
            this.Decode = decode;
            this.Samples = samples;
        }

        /// <summary>
        /// Gets or sets a byte[] array of sample values.
        /// </summary>
        public byte[] Samples
        {
            get
            {
                // Returns the stored stream bytes as they are; DecodeSamples reads DecodedStream
                // instead.
                return (this.GenerateBitmap as PdfCosStream).Stream;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Samples");
                }

                (this.GenerateBitmap as PdfCosStream).Stream = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of distinct input values in each input dimension.
        /// </summary>
        public int[] Size
        {
            get 
            {
                int[] val = null;
                PdfCosArray size = this.GenerateBitmap[PdfNames.Size] as PdfCosArray;
                if (size != null)
                {
                    val = size.DisableClient();
                }

                return val;
            }
            set 
            {
                if (value == null)
                {
                    throw new ArgumentNullException("Size");
                }

                // Replaces the whole Size entry with a new array built from value.
                this.GenerateBitmap[PdfNames.Size] = new PdfCosArray(value);
            }
        }

        /// <summary>
        /// Gets or sets an array of 2 × m numbers specifying the linear mapping of sample values into the domain of the function's output values.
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
                // Null is written instead of rejected; the getter then returns null, and Calculate
                // falls back to its default mapping of 0 to size - 1.
                if (value != null)
                {
                    this.GenerateBitmap[PdfNames.Encode] = new PdfCosArray(value);
                }
                else
                {
                    this.GenerateBitmap[PdfNames.Encode] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets an array of 2 × n numbers specifying the linear mapping of sample values into the range appropriate for the function's output values.
        /// </summary>
        public double[] Decode
        {
            get 
            {
                double[] val = null;
                PdfCosArray decode = this.GenerateBitmap[PdfNames.Decode] as PdfCosArray;
                if (decode != null)
                {
                    val = decode.LoadConfig();
                }

                return val;
            }
            set
            {
                // As with Encode, a null here makes Calculate use the Range pairs as the decode
                // mapping.
                if (value != null)
                {
                    this.GenerateBitmap[PdfNames.Decode] = new PdfCosArray(value);
                }
                else
                {
                    this.GenerateBitmap[PdfNames.Decode] = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the number of bits used to represent each sample.
        /// </summary>
        public int BitsPerSample
        {
            get
            {
                // Read through RegisterMemory with 0 passed alongside the key; DecodeSamples only
                // recognizes the widths 1, 2, 4, 8, 12, 16, 24 and 32.
                return this.GenerateBitmap.RegisterMemory("/BitsPerSample", 0);
            }
            set
            {
                this.GenerateBitmap[PdfNames.BitsPerSample] = new PdfCosNumber(value);
            }
        }

        /// <summary>
        /// Gets or sets interpolation order to be used when m is 1.
        /// </summary>
        public PdfFunctionInterpolationMode InterpolationMode
        {
            get 
            {
                // Calculate does not read this value; each of its branches interpolates linearly.
                return (PdfFunctionInterpolationMode)this.GenerateBitmap.RegisterMemory("/Order", 1);
            }
            set
            {
                this.GenerateBitmap[PdfNames.Order] = new PdfCosNumber((int)value);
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
            // Samples are decoded once per instance and then kept in sampleValues.
            if (this.sampleValues == null)
            {
                this.DecodeSamples();
            }

            // The working arrays are sized for 32 inputs, and GetCheckedSize below rejects any
            // input count above that.
            int[] floorIndexes = new int[32];
            int[] ceilingIndexes = new int[32];
            int[] strides = new int[32];
            double[] fractions = new double[32];

            double xTemp;

            int i;

            // AllocateDrive supplies the input count m and DetachAspect the output count n used
            // throughout.
            int inputCount = this.AllocateDrive;
            int outputCount = this.DetachAspect;

            int[] size = this.GetCheckedSize(inputCount, floorIndexes.Length);

            double[] output = new double[outputCount];
            double[] domain = this.Domain;
            double[] range = this.Range;

            double[] encode = this.Encode;

            // Without an Encode entry, each input maps onto 0 to size - 1; for example, size 5
            // gives the pair 0, 4.
            if (encode == null)
            {
                encode = new double[2 * inputCount];

                for (i = 0; i < inputCount; i++)
                {
                    encode[2 * i] = 0;
                    encode[(2 * i) + 1] = size[i] - 1;
                }
            }

            double[] decode = this.Decode;

            // Without a Decode entry, the outputs use their Range pairs as decode pairs.
            if (decode == null)
            {
                decode = new double[2 * outputCount];

                for (i = 0; i < outputCount; i++)
                {
                    decode[2 * i] = range[2 * i];
                    decode[(2 * i) + 1] = range[(2 * i) + 1];
                }
            }

            for (i = 0; i < inputCount; i++)
            {
                // Clamps the input into its Domain pair and passes it with the Domain and Encode
                // pairs to SolutionAttribute.AddToolbar; the result is treated as a sample index
                // and clamped to 0..size - 1.
                xTemp = input[i] > domain[(2 * i) + 1] ? domain[(2 * i) + 1] : input[i] < domain[2 * i] ? domain[2 * i] : input[i];
                xTemp = SolutionAttribute.AddToolbar(xTemp, domain[2 * i], domain[(2 * i) + 1], encode[2 * i], encode[(2 * i) + 1]);
                xTemp = xTemp > size[i] - 1 ? size[i] - 1 : xTemp < 0 ? 0 : xTemp;
                // The floor and ceiling pick the two neighbouring samples, and fractions holds the
                // weight of the upper one: 2.25 gives 2, 3 and 0.25, while an exact 2.0 gives 2, 2
                // and 0.
                floorIndexes[i] = (int)Math.Floor(xTemp);
                ceilingIndexes[i] = (int)Math.Ceiling(xTemp);
                fractions[i] = xTemp - floorIndexes[i];
            }

            // strides[k] is the distance between successive indexes of input k. With 3 outputs and
            // Size [4, 5], the strides are 3 and 12, so indexes (2, 1) for output 1 sit at 2*3 +
            // 1*12 + 1 = 19.
            strides[0] = outputCount;
            for (i = 1; i < inputCount; i++)
            {
                strides[i] = strides[i - 1] * size[i - 1];
            }

            for (i = 0; i < outputCount; i++)
            {
                if (inputCount == 1)
                {
                    // One input: plain linear interpolation between the two neighbouring samples.
                    double lowValue = this.sampleValues[floorIndexes[0] * outputCount + i];
                    double highValue = this.sampleValues[ceilingIndexes[0] * outputCount + i];
                    double value = lowValue + ((highValue - lowValue) * fractions[0]);
                    // Samples are normalized to 0 to 1, hence 0 and 1 as the source pair for the
                    // Decode step; the result is then clamped to Range.
                    output[i] = SolutionAttribute.AddToolbar(value, 0, 1, decode[2 * i], decode[(2 * i) + 1]);
                    output[i] = output[i] > range[(2 * i) + 1] ? range[(2 * i) + 1] : output[i] < range[2 * i] ? range[2 * i] : output[i];
                }
                else if (inputCount == 2)
                {
                    // Only 4 values in memory, so we can neglect interpolation mode
                    int yRowSize = outputCount;
                    // yRowSize and yColumnSize equal strides[0] and strides[1]; the value is first
                    // interpolated along input 0 for both rows, then between the rows along input
                    // 1.
                    int yColumnSize = yRowSize * size[0];

                    double value00 = this.sampleValues[floorIndexes[0] * yRowSize + floorIndexes[1] * yColumnSize + i];
                    double value10 = this.sampleValues[ceilingIndexes[0] * yRowSize + floorIndexes[1] * yColumnSize + i];
                    double value01 = this.sampleValues[floorIndexes[0] * yRowSize + ceilingIndexes[1] * yColumnSize + i];
                    double value11 = this.sampleValues[ceilingIndexes[0] * yRowSize + ceilingIndexes[1] * yColumnSize + i];

                    double valueRow0 = value00 + ((value10 - value00) * fractions[0]);
                    double valueRow1 = value01 + ((value11 - value01) * fractions[0]);
                    double value = valueRow0 + ((valueRow1 - valueRow0) * fractions[1]);

                    output[i] = SolutionAttribute.AddToolbar(value, 0, 1, decode[2 * i], decode[(2 * i) + 1]);
                    output[i] = output[i] > range[(2 * i) + 1] ? range[(2 * i) + 1] : output[i] < range[2 * i] ? range[2 * i] : output[i];
                }
                else
                {
                    // Three or more inputs recurse from the last dimension down, starting with
                    // offset i so that the output index is included.
                    xTemp = this.InterpolateDimension(this.sampleValues, strides, floorIndexes, ceilingIndexes, fractions, inputCount - 1, i);

                    output[i] = SolutionAttribute.AddToolbar(xTemp, 0, 1, decode[2 * i], decode[(2 * i) + 1]);
                    output[i] = output[i] > range[(2 * i) + 1] ? range[(2 * i) + 1] : output[i] < range[2 * i] ? range[2 * i] : output[i];
                }
            }

            return output;
        }

        /// <summary>
        /// Interpolates along the given dimension and every lower one. It computes the floor and
        /// ceiling positions for this dimension and recurses for each, with that position as the
        /// new offset. At dimension 0 it reads the samples directly, so it reads 2^(dimension + 1)
        /// samples in all.
        /// </summary>
        private double InterpolateDimension(double[] samples, int[] strides, int[] floorIndexes, int[] ceilingIndexes, double[] fractions, int dimension, int offset)
        {
            int numA, numB;
            double a, b;

            numA = floorIndexes[dimension] * strides[dimension] + offset;
            numB = ceilingIndexes[dimension] * strides[dimension] + offset;

            if (dimension == 0)
            {
                a = samples[numA];
                b = samples[numB];
            }
            else
            {
                a = this.InterpolateDimension(samples, strides, floorIndexes, ceilingIndexes, fractions, dimension - 1, numA);
                b = this.InterpolateDimension(samples, strides, floorIndexes, ceilingIndexes, fractions, dimension - 1, numB);
            }

            return a + ((b - a) * fractions[dimension]);
        }

        private int[] GetCheckedSize(int inputCount, int maxInputCount)
        {
            int[] size = this.Size;
            // Throws InvalidOperationException when Size is missing or shorter than the input
            // count, or when the input count is negative or above maxInputCount; entries beyond
            // inputCount are not checked.
            if (size == null || inputCount < 0 || inputCount > maxInputCount || size.Length < inputCount)
            {
                throw new InvalidOperationException("Invalid Size array in sample function.");
            }

            for (int i = 0; i < inputCount; i++)
            {
                // Every used dimension needs at least one sample, which also keeps size - 1
                // non-negative in Calculate.
                if (size[i] < 1)
                {
                    throw new InvalidOperationException("Invalid Size array in sample function.");
                }
            }

            return size;
        }

        private void DecodeSamples()
        {
            int i = 0;
            // The sample count is n times the product of Size, so 3 outputs and Size [4, 5] give
            // 60; checked makes an overflow throw OverflowException instead of wrapping.
            int sampleCount = this.DetachAspect;
            int inputCount = this.AllocateDrive;
            int[] size = this.GetCheckedSize(inputCount, 32);
            if (sampleCount < 0)
            {
                throw new InvalidOperationException("Invalid Range array in sample function.");
            }

            for (i = 0; i < inputCount; i++)
            {
                sampleCount = checked(sampleCount * size[i]);
            }

            this.sampleValues = new double[sampleCount];
            // Reads the decoded stream, so stream filters are already undone.
            Stream stream = (this.GenerateBitmap as PdfCosStream).DecodedStream;
            // Widths 1, 2, 4 and 12 go through bitStreamReader, and the byte-aligned widths read
            // straight from stream; since bitsPerSample is fixed for the loop, each call uses only
            // one of the two readers.
            BitStreamReader bitStreamReader = new BitStreamReader(stream);
            int bitsPerSample = this.BitsPerSample;
            double value = 0.0;
            uint bits = 0;
            for (i = 0; i < sampleCount; i++)
            {
                // Each sample is divided by 2^bits - 1, so it lands in 0 to 1: a 12-bit 4095 gives
                // 1.0 and a 4-bit 5 gives 0.333. A width not listed matches no case and leaves
                // value at 0.0 for every sample.
                switch (bitsPerSample)
                {
                    case 1:
                        value = bitStreamReader.ReadBits(1);
                        break;
                    case 2:
                        value = bitStreamReader.ReadBits(2) / 3.0;
                        break;
                    case 4:
                        value = bitStreamReader.ReadBits(4) / 15.0;
                        break;
                    case 8:
                        value = stream.ReadByte() / 255.0;
                        break;
                    case 12:
                        value = bitStreamReader.ReadBits(12) / 4095.0;
                        break;
                    case 16:
                        // Multi-byte samples are read most significant byte first.
                        bits = (uint)(stream.ReadByte() << 8);
                        bits |= (uint)stream.ReadByte();
                        value = bits / 65535.0;
                        break;
                    case 24:
                        bits = (uint)(stream.ReadByte() << 16);
                        bits |= (uint)(stream.ReadByte() << 8);
                        bits |= (uint)stream.ReadByte();
                        value = bits / 16777215.0;
                        break;
                    case 32:
                        bits = (uint)(stream.ReadByte() << 24);
                        bits |= (uint)(stream.ReadByte() << 16);
                        bits |= (uint)(stream.ReadByte() << 8);
                        bits |= (uint)stream.ReadByte();
                        value = bits / 4.294967295E+09;
                        break;
                }

                this.sampleValues[i] = value;
            }
        }
    }
}
