/*
 * Computes a SHA-256 digest of a byte range in one call. CleanEditor resets the state, Update
 * packs bytes into big-endian 32-bit words, and every sixteenth word triggers ProcessBlock, which
 * runs the 64-round compression and adds its result into the eight running state words. DoFinal
 * then pads the message through Finish and ProcessLength and writes the state out as 32 big-endian
 * bytes. All buffers and counters are instance fields shared by these steps, so calls on one
 * instance must not overlap.
 */
namespace Mivoza.Pdf.Pcl
{
    using System;

    internal class Sha256Digest : MenuItemTree
    {
        private const int DigestLength = 32;
        private uint stateA;
        private uint stateB;
        private uint stateC;
        private uint stateD;
        private uint stateE;
        private uint stateF;
        private uint stateG;
        private uint stateH;
        /// <summary>
        /// Message schedule: the first 16 entries hold the current block's words as they arrive,
        /// and ProcessBlock fills entries 16 to 63.
        /// </summary>
        private uint[] words;
        /// <summary>
        /// Number of complete words stored for the current block; reaching 16 processes the block.
        /// </summary>
        private int wordCount;
        /// <summary>
        /// Collects up to 4 bytes of a word that is not yet complete; byteCount is how many bytes
        /// it holds.
        /// </summary>
        private byte[] byteBuffer;
        private int byteCount;
        /// <summary>
        /// Message length in bytes, read by Finish to build the length field.
        /// </summary>
        private long totalBytes;

        internal Sha256Digest()
        {
            Reset();
        }

        private static readonly uint[] RoundConstants = new uint[] { 1116352408u, 1899447441u, 3049323471u, 3921009573u, 961987163u, 1508970993u, 2453635748u, 2870763221u, 3624381080u, 310598401u, 607225278u, 1426881987u, 1925078388u, 2162078206u, 2614888103u, 3248222580u, 3835390401u, 4022224774u, 264347078u, 604807628u, 770255983u, 1249150122u, 1555081692u, 1996064986u, 2554220882u, 2821834349u, 2952996808u, 3210313671u, 3336571891u, 3584528711u, 113926993u, 338241895u, 666307205u, 773529912u, 1294757372u, 1396182291u, 1695183700u, 1986661051u, 2177026350u, 2456956037u, 2730485921u, 2820302411u, 3259730800u, 3345764771u, 3516065817u, 3600352804u, 4094571909u, 275423344u, 430227734u, 506948616u, 659060556u, 883997877u, 958139571u, 1322822218u, 1537002063u, 1747873779u, 1955562222u, 2024104815u, 2227730452u, 2361852424u, 2428436474u, 2756734187u, 3204031479u, 3329325298u };

        /// <summary>
        /// Allocates fresh buffers, so no bytes of an earlier message remain, and loads the initial
        /// hash values before clearing every counter.
        /// </summary>
        private void Reset()
        {
            byteBuffer = new byte[4];
            words = new uint[64];
            stateA = 1779033703;
            stateB = 3144134277;
            stateC = 1013904242;
            stateD = 2773480762;
            stateE = 1359893119;
            stateF = 2600822924;
            stateG = 528734635;
            stateH = 1541459225;
            wordCount = 0;
            byteCount = 0;
            totalBytes = 0;
        }

        /// <summary>
        /// Resets first, so each call hashes only the given range and earlier calls have no effect;
        /// the result is a new 32-byte array.
        /// </summary>
        internal override byte[] CleanEditor(byte[] input, int offset, int length)
        {
            byte[] digest = new byte[DigestLength];

            Reset();
            Update(input, offset, length);
            DoFinal(digest, 0);

            return digest;
        }

        /// <summary>
        /// Big-endian read: bytes 0x01 0x02 0x03 0x04 give 0x01020304.
        /// </summary>
        private uint ReadUInt32(byte[] buffer, int offset)
        {
            uint value = (uint)(buffer[offset]) << 24;
            value |= (uint)(buffer[offset + 1]) << 16;
            value |= (uint)(buffer[offset + 2]) << 8;
            value |= buffer[offset + 3];

            return value;
        }

        /// <summary>
        /// Writes value as 4 bytes, most significant first, the reverse of ReadUInt32.
        /// </summary>
        internal void ExitAssembly(uint value, byte[] output, int offset)
        {
            output[offset] = (byte)(value >> 24);
            output[offset + 1] = (byte)(value >> 16);
            output[offset + 2] = (byte)(value >> 8);
            output[offset + 3] = (byte)(value);
        }

        private void Update(byte input)
        {
            byteBuffer[byteCount++] = input;

            if (byteCount == byteBuffer.Length)
            {
                ProcessWord(byteBuffer, 0);

                byteCount = 0;
            }

            totalBytes++;
        }

        /// <summary>
        /// Takes bytes one at a time until a partly filled word is complete, then reads whole words
        /// straight from input while more than 4 bytes remain, and sends the last 1 to 4 bytes
        /// through the byte path. Example: 10 bytes with an empty buffer become two direct words
        /// and 2 buffered bytes.
        /// </summary>
        private void Update(byte[] input, int offset, int length)
        {
            while ((byteCount != 0) && (length > 0))
            {
                Update(input[offset]);

                offset++;
                length--;
            }

            while (length > byteBuffer.Length)
            {
                ProcessWord(input, offset);

                offset += byteBuffer.Length;

                length -= byteBuffer.Length;

                // ProcessWord does not count bytes, so the total is advanced here for each word
                // taken directly from input.
                totalBytes += byteBuffer.Length;
            }

            while (length > 0)
            {
                Update(input[offset]);

                offset++;

                length--;
            }
        }

        /// <summary>
        /// The length is captured before padding because the padding bytes pass through Update and
        /// raise totalBytes. Example: for 3 bytes, bitLength is 24; the 0x80 byte completes word 0,
        /// no zero bytes follow, and ProcessLength puts 24 into words[15] of the same block.
        /// </summary>
        private void Finish()
        {
            long bitLength = totalBytes << 3;

            Update(128);

            // Zero bytes fill the current word so that padding ends on a word boundary.
            while (byteCount != 0)
                Update(0);

            ProcessLength(bitLength);

            ProcessBlock();
        }

        private void ProcessWord(byte[] input, int offset)
        {
            words[wordCount] = ReadUInt32(input, offset);

            if ((wordCount = ++wordCount) == 16)
                ProcessBlock();
        }

        /// <summary>
        /// The last two words of a block hold the bit length. If word 14 is already used, as after
        /// a 56-byte message where padding fills word 14 and wordCount becomes 15, the block is
        /// processed first and the length goes into a fresh, cleared block.
        /// </summary>
        private void ProcessLength(long bitLength)
        {
            if (wordCount > 14)
                ProcessBlock();

            // Shifting by DigestLength, which is 32, gives the high half of the 64-bit bit count.
            words[14] = (uint)(bitLength >> DigestLength);
            words[15] = (uint)(bitLength);
        }

        private int DoFinal(byte[] output, int offset)
        {
            Finish();

            ExitAssembly(stateA, output, offset);
            ExitAssembly(stateB, output, offset + 4);
            ExitAssembly(stateC, output, offset + 8);
            ExitAssembly(stateD, output, offset + 12);
            ExitAssembly(stateE, output, offset + 16);
            ExitAssembly(stateF, output, offset + 20);
            ExitAssembly(stateG, output, offset + 24);
            ExitAssembly(stateH, output, offset + 28);

            return DigestLength;
        }

        /// <summary>
        /// Expands the 16 words into 64, runs 8 passes of 8 rounds on local copies of the state,
        /// and adds the copies back into the fields. Each round's code shifts which variable plays
        /// which role, so no values need moving between rounds.
        /// </summary>
        private void ProcessBlock()
        {
            int wordIndex;

            for (wordIndex = 16; wordIndex <= 63; wordIndex += 1)
                words[wordIndex] = Sigma1(words[wordIndex - 2]) + words[wordIndex - 7] + Sigma0(words[wordIndex - 15]) + words[wordIndex - 16];

            uint stateA = this.stateA;
            uint stateB = this.stateB;
            uint stateC = this.stateC;
            uint stateD = this.stateD;
            uint stateE = this.stateE;
            uint stateF = this.stateF;
            uint stateG = this.stateG;
            uint stateH = this.stateH;

            int index = 0;

            int i;

            for (i = 0; i < 8; i++)
            {
                stateH += Sum1Choose(stateE, stateF, stateG) + RoundConstants[index] + words[index];
                stateD += stateH;
                stateH += Sum0Majority(stateA, stateB, stateC);
                index += 1;

                stateG += Sum1Choose(stateD, stateE, stateF) + RoundConstants[index] + words[index];
                stateC += stateG;
                stateG += Sum0Majority(stateH, stateA, stateB);
                index += 1;

                stateF += Sum1Choose(stateC, stateD, stateE) + RoundConstants[index] + words[index];
                stateB += stateF;
                stateF += Sum0Majority(stateG, stateH, stateA);
                index += 1;

                stateE += Sum1Choose(stateB, stateC, stateD) + RoundConstants[index] + words[index];
                stateA += stateE;
                stateE += Sum0Majority(stateF, stateG, stateH);
                index += 1;

                stateD += Sum1Choose(stateA, stateB, stateC) + RoundConstants[index] + words[index];
                stateH += stateD;
                stateD += Sum0Majority(stateE, stateF, stateG);
                index += 1;

                stateC += Sum1Choose(stateH, stateA, stateB) + RoundConstants[index] + words[index];
                stateG += stateC;
                stateC += Sum0Majority(stateD, stateE, stateF);
                index += 1;

                stateB += Sum1Choose(stateG, stateH, stateA) + RoundConstants[index] + words[index];
                stateF += stateB;
                stateB += Sum0Majority(stateC, stateD, stateE);
                index += 1;

                stateA += Sum1Choose(stateF, stateG, stateH) + RoundConstants[index] + words[index];
                stateE += stateA;
                stateA += Sum0Majority(stateB, stateC, stateD);
                index += 1;
            }

            this.stateA += stateA;
            this.stateB += stateB;
            this.stateC += stateC;
            this.stateD += stateD;
            this.stateE += stateE;
            this.stateF += stateF;
            this.stateG += stateG;
            this.stateH += stateH;

            // Clearing the first 16 words keeps the zero words that the padding and length
            // placement rely on.
            wordCount = 0;

            Array.Clear(words, 0, 16);
        }

        /// <summary>
        /// Rotations right by 6, 11 and 25 of x, plus the choose function, which takes each bit
        /// from y where x has a 1 and from z where x has a 0.
        /// </summary>
        private static uint Sum1Choose(uint x, uint y, uint z)
        {
            return ((x >> 6 | x << 26) ^
                    (x >> 11 | x << 21) ^
                    (x >> 25 | x << 7)) +
                   ((x & y) ^ (~x & z));
        }

        /// <summary>
        /// Rotations right by 2, 13 and 22 of x, plus the bitwise majority of the three inputs.
        /// </summary>
        private static uint Sum0Majority(uint x, uint y, uint z)
        {
            return ((x >> 2 | x << 30) ^
                    (x >> 13 | x << 19) ^
                    (x >> 22 | x << 10)) +
                   ((x & y) ^ (x & z) ^ (y & z));
        }

        /// <summary>
        /// Schedule mixing for word i-15: rotations right by 7 and 18 and a shift right by 3.
        /// </summary>
        private static uint Sigma0(uint x)
        {
            return ((x >> 7 | x << 25) ^
                    (x >> 18 | x << 14) ^
                    (x >> 3));
        }

        /// <summary>
        /// Schedule mixing for word i-2: rotations right by 17 and 19 and a shift right by 10.
        /// </summary>
        private static uint Sigma1(uint x)
        {
            return ((x >> 17 | x << 15) ^
                    (x >> 19 | x << 13) ^
                    (x >> 10));
        }
    }
}
