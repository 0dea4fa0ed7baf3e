/*
 * Reads bit fields most-significant-bit first from a byte stream, holding the last partly used
 * byte in nameID and its count of unread low bits in currentUserData. CheckView sets the source
 * stream, or, once one is set, a second stream that ReadBits switches to when the first runs out
 * of bytes.
 */
using Mivoza.Pdf.Core;

namespace Mivoza.Pdf.Pcl
{
	internal class CommandLayout : BitStreamReader
	{
		private int currentUserData;
		private System.IO.Stream keywordsCount;
		private int nameID;

		internal CommandLayout()
		{
		}

		/// <summary>
		///   Initializes a new instance of the <see cref="CommandLayout"/> class.
		/// </summary>
		/// <param name="currentUserData">Source bit stream.</param>
		public CommandLayout(System.IO.Stream currentUserData) : base(currentUserData)
		{
		}

		/// <summary>
		/// The first call sets the source and clears any queued stream; later calls only replace
		/// the queued stream.
		/// </summary>
		internal override void CheckView(System.IO.Stream currentUserData)
		{
			if (stream == null)
			{
				this.stream = currentUserData;
				this.keywordsCount = null;
			}
			else
			{
				this.keywordsCount = currentUserData;
			}
		}

		public override int ReadBits(int bitCount)
		{
			int result;
			if (bitCount <= currentUserData)
			{
				currentUserData -= bitCount;
				// Example: buffered byte 180 (10110100) with 5 unread bits, reading 3 leaves 2
				// unread and returns (180 >> 2) & 7 = 5.
				result = (nameID >> currentUserData) & ((1 << bitCount) - 1);
			}
			else
			{
				// Bits still available from the current stream plus the buffer, e.g. 3 bytes left
				// and 2 buffered bits give 26.
				long num = ((stream.Length - stream.Position) * 8) + (long)(currentUserData);
				if (bitCount > num && keywordsCount == null)
				{
					result = -1;
				}
				else
				{
					result = nameID & ((1 << currentUserData) - 1);
					bitCount -= currentUserData;
					currentUserData = 0;
					// Whole bytes are appended while more than 8 bits are needed; the last 1 to 8
					// bits come from a freshly buffered byte below.
					while (bitCount > 8)
					{
						int b = stream.ReadByte();
						if (b == -1)
						{
							stream = keywordsCount;
							keywordsCount = null;
							b = stream.ReadByte();
						}
						result = (result << 8) + (byte)(b);
						bitCount -= 8;
					}
					if (bitCount > 0)
					{
						nameID = stream.ReadByte();
						if (nameID == -1)
						{
							stream = keywordsCount;
							keywordsCount = null;
							nameID = stream.ReadByte();
						}
						// The bits of the new byte not taken now stay buffered for the next call.
						currentUserData = 8 - bitCount;
						result = (result << bitCount) | (nameID >> currentUserData);
					}
				}
			}
			return result;
		}
	}
}
