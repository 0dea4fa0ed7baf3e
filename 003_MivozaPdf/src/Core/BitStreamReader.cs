using System.ComponentModel;
using System.IO;

namespace Mivoza.Pdf.Core
{
    /// <summary>
    /// Provides methods for reading bits(Ccitt or Jbig2 encoded data) from the stream.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class BitStreamReader
    {
        /// <summary>
        /// Stream.
        /// </summary>
        protected Stream stream;

        private int bitsLeft;

        private int currentByte;

        internal BitStreamReader() { }

        /// <summary>
        /// Initializes a new instance of the BitStreamReader class.
        /// </summary>
        /// <param name="stream">Stream.</param>
        public BitStreamReader(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Remaining bits: unread stream bytes times eight plus bits still held in the current
        /// byte.
        /// </summary>
        internal long DetachAspect { get { return (stream.Length - stream.Position) * 8 + bitsLeft; } }

        /// <summary>
        /// Gets whether any data still can be read from the stream. 
        /// </summary>
        /// <value><c>true</c> if [no more data]; otherwise, <c>false</c>.</value>
        public bool NoMoreData
        {
            get
            {
                //if bit count is equal to 0, then end of strem only when no unread bytes remain
                if (bitsLeft == 0)
                    return stream.Position >= stream.Length;

                else if (currentByte == -1)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Gets whether any more data still can be read from the stream. 
        /// </summary>
        /// <value><c>true</c> if [more data]; otherwise, <c>false</c>.</value>
        public bool MoreData
        {
            // Before the first read, bitsLeft is 0, so NoMoreData depends on the unread stream bytes.
            get { return !NoMoreData; }
        }

        internal virtual void CheckView(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// When overridden in derived class reads specified number of bits from the stream.
        /// </summary>
        /// <param name="bitCount">Number of bits to read.</param>
        /// <returns>The bits read.</returns>
        public virtual int ReadBits(int bitCount)
        {
            int result;

            // Enough buffered bits: take the next bitCount bits from the top of the current byte.
            if (bitCount <= bitsLeft)
            {
                bitsLeft -= bitCount;
                result = (currentByte >> bitsLeft) & ((1 << bitCount) - 1);
            }
            else
            {
                // Otherwise take the remaining low bits first, then whole bytes while more than 8
                // bits are needed, then a final partial byte whose leftover bits stay buffered.
                result = currentByte & ((1 << bitsLeft) - 1);
                bitCount -= bitsLeft;
                bitsLeft = 0;
                while (bitCount > 8)
                {
                    // Whole bytes in the middle are not kept as the current byte, so only the last
                    // byte read can supply later bits.
                    result = (result << 8) | (byte)this.stream.ReadByte();
                    bitCount -= 8;
                }

                if (bitCount > 0)
                {
                    currentByte = stream.ReadByte();
                    // For example reading 3 bits from a fresh byte leaves 5 bits for the next
                    // call.
                    bitsLeft = 8 - bitCount;
                    result = (result << bitCount) | (currentByte >> bitsLeft);
                }
            }

            return result;
        }
    }
}
