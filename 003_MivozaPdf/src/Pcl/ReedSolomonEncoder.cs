namespace Mivoza.Pdf.Pcl
{
	/// <summary>
	/// Computes Reed-Solomon error correction codewords over a Galois field.
	/// </summary>
	internal class ReedSolomonEncoder
	{
		protected ReedSolomonEncoder()
		{
		}

		/// <summary>
		/// Multiplies two field elements using the log and antilog tables.
		/// </summary>
		private static int Multiply(int x, int y, int[] logTable, int[] expTable, int fieldSize)
		{
			if (x == 0 || y == 0)
			{
				return 0;
			}

			// Exponents add modulo fieldSize − 1, the order of the multiplicative group.
			return expTable[(logTable[x] + logTable[y]) % (fieldSize - 1)];
		}

		/// <summary>
		/// Builds the log and antilog tables of the field.
		/// </summary>
		private static void CreateTables(int fieldSize, int primitivePolynomial, out int[] logTable, out int[] expTable)
		{
			logTable = new int[fieldSize];
			expTable = new int[fieldSize];

			// log(0) is undefined; Multiply returns 0 before it ever reads this entry.
			logTable[0] = 1 - fieldSize;
			expTable[0] = 1;

			for (int i = 1; i < fieldSize; ++i)
			{
				// Multiplying by the generator element 2 and reducing with the primitive
				// polynomial when the value overflows the field.
				int value = expTable[i - 1] * 2;
				if (value >= fieldSize)
				{
					value ^= primitivePolynomial;
				}

				expTable[i] = value;
				// Requires a primitive polynomial; otherwise values repeat and earlier log entries
				// are overwritten.
				logTable[value] = i;
			}
		}

		/// <summary>
		/// Builds the coefficients of the generator polynomial.
		/// </summary>
		private static int[] CreateGenerator(int correctionLength, int[] logTable, int[] expTable, int fieldSize)
		{
			int[] generator = new int[correctionLength + 1];
			generator[0] = 1;

			for (int i = 1; i <= correctionLength; ++i)
			{
				// Multiplies the running product by (x + α^i), shifting coefficients up one
				// degree.
				generator[i] = generator[i - 1];
				for (int j = i - 1; j >= 1; --j)
				{
					generator[j] = generator[j - 1] ^ Multiply(generator[j], expTable[i], logTable, expTable, fieldSize);
				}
				generator[0] = Multiply(generator[0], expTable[i], logTable, expTable, fieldSize);
			}

			return generator;
		}

		/// <summary>
		/// Computes the error correction codewords for the whole data array.
		/// </summary>
		public static byte[] Encode(byte[] data, int correctionLength, int fieldSize, int primitivePolynomial)
		{
			return Encode(data, data.Length, correctionLength, fieldSize, primitivePolynomial);
		}

		/// <summary>
		/// Computes the error correction codewords for the first <paramref name="dataLength"/> data codewords.
		/// </summary>
		public static byte[] Encode(byte[] data, int dataLength, int correctionLength, int fieldSize, int primitivePolynomial)
		{
			int[] logTable;
			int[] expTable;
			CreateTables(fieldSize, primitivePolynomial, out logTable, out expTable);

			int[] generator = CreateGenerator(correctionLength, logTable, expTable, fieldSize);

			// One extra slot so correction[j + 1] stays in range; only the first correctionLength
			// entries hold codewords, and the last is always 0.
			byte[] correction = new byte[correctionLength + 1];
			for (int i = 0; i < dataLength; ++i)
			{
				// LFSR division: the leading remainder term combined with the next data codeword
				// drives this step.
				int feedback = correction[0] ^ data[i];
				for (int j = 0; j < correctionLength; ++j)
				{
					// The byte cast assumes fieldSize ≤ 256; the short overload below serves
					// larger fields.
					correction[j] = (byte)(correction[j + 1] ^ Multiply(feedback, generator[correctionLength - j - 1], logTable, expTable, fieldSize));
				}
			}

			return correction;
		}

		/// <summary>
		/// Computes the error correction codewords for the first <paramref name="dataLength"/> data codewords.
		/// </summary>
		public static short[] Encode(short[] data, int dataLength, int correctionLength, int fieldSize, int primitivePolynomial)
		{
			int[] logTable;
			int[] expTable;
			CreateTables(fieldSize, primitivePolynomial, out logTable, out expTable);

			int[] generator = CreateGenerator(correctionLength, logTable, expTable, fieldSize);

			short[] correction = new short[correctionLength + 1];
			for (int i = 0; i < dataLength; ++i)
			{
				int feedback = correction[0] ^ data[i];
				for (int j = 0; j < correctionLength; ++j)
				{
					correction[j] = (short)(correction[j + 1] ^ Multiply(feedback, generator[correctionLength - j - 1], logTable, expTable, fieldSize));
				}
			}

			return correction;
		}
	}
}
