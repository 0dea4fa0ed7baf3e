/*
 * Computes a SHA-384 or SHA-512 digest, chosen by the bit length passed to the constructor.
 * TestSymbol packs input bytes into big-endian 64-bit words and calls ProcessBlock after every 16
 * words. ResolveFunction pads the message and appends a 128-bit length, and ChangeToolbox writes
 * 48 or 64 bytes of state, then calls RemoveFunction, which reloads the initial values so the
 * instance is ready for the next message. CleanEditor chains TestSymbol and ChangeToolbox, and all
 * state lives in instance fields shared by these steps.
 */
using System;

namespace Mivoza.Pdf.Pcl
{
    internal class Sha384Or512Digest : MenuItemTree
    {
        /// <summary>
        /// Equals 2^61 - 1, the largest byte count whose bit count (eight times as large) still
        /// fits in 64 bits; larger counts move their upper bits into byteCountHigh.
        /// </summary>
        private const long MaxByteCount = 2305843009213693951L;

        /// <summary>
        /// Digest size in bits, 384 or 512. It selects the initial values in RemoveFunction and the
        /// output length in CleanEditor and ChangeToolbox.
        /// </summary>
        protected int variableMap;
        /// <summary>
        /// Message schedule of 80 words: 16 filled from input and the rest computed in
        /// ProcessBlock.
        /// </summary>
        private ulong[] words = new ulong[80];
        /// <summary>
        /// Holds up to 8 bytes of an incomplete word; byteCount is how many bytes it holds.
        /// </summary>
        private byte[] byteBuffer;
        private int byteCount;
        /// <summary>
        /// Together these form the message length. byteCountLow keeps the low 61 bits of the byte
        /// count and byteCountHigh the bits above them, which equals the bit count divided by 2^64.
        /// </summary>
        private long byteCountLow;
        private long byteCountHigh;
        /// <summary>
        /// Eight 64-bit working state words, set by RemoveFunction and updated after each block;
        /// the first six form a 384-bit digest, and all eight form a 512-bit one.
        /// </summary>
        internal ulong nameID;
        internal ulong keywordsCount;
        internal ulong timerCount;
        internal ulong uriLength;
        internal ulong dataList;
        internal ulong cancelInstance;
        internal ulong childLock;
        internal ulong parentCategory;
        private int wordCount;

        /// <summary>
        /// byteBuffer is created before RemoveFunction runs, because RemoveFunction clears it.
        /// </summary>
        internal Sha384Or512Digest(int bitLength)
        {
            variableMap = bitLength;

            byteBuffer = new byte[8];

            RemoveFunction();
        }

        private static readonly ulong[] RoundConstants = new ulong[] {4794697086780616226, 8158064640168781261, 13096744586834688815, 16840607885511220156, 4131703408338449720, 6480981068601479193, 10538285296894168987, 12329834152419229976, 15566598209576043074, 1334009975649890238, 2608012711638119052, 6128411473006802146, 8268148722764581231, 9286055187155687089, 11230858885718282805, 13951009754708518548, 16472876342353939154, 17275323862435702243, 1135362057144423861, 2597628984639134821, 3308224258029322869, 5365058923640841347, 6679025012923562964, 8573033837759648693, 10970295158949994411, 12119686244451234320, 12683024718118986047, 13788192230050041572, 14330467153632333762, 15395433587784984357, 489312712824947311, 1452737877330783856, 2861767655752347644, 3322285676063803686, 5560940570517711597, 5996557281743188959, 7280758554555802590, 8532644243296465576, 9350256976987008742, 10552545826968843579, 11727347734174303076, 12113106623233404929, 14000437183269869457, 14369950271660146224, 15101387698204529176, 15463397548674623760, 17586052441742319658, 1182934255886127544, 1847814050463011016, 2177327727835720531, 2830643537854262169, 3796741975233480872, 4115178125766777443, 5681478168544905931, 6601373596472566643, 7507060721942968483, 8399075790359081724, 8693463985226723168, 9568029438360202098, 10144078919501101548, 10430055236837252648, 11840083180663258601, 13761210420658862357, 14299343276471374635, 14566680578165727644, 15097957966210449927, 16922976911328602910, 17689382322260857208, 500013540394364858, 748580250866718886, 1242879168328830382, 1977374033974150939, 2944078676154940804, 3659926193048069267, 4368137639120453308, 4836135668995329356, 5532061633213252278, 6448918945643986474, 6902733635092675308, 7801388544844847127 };

        internal override byte[] CleanEditor(byte[] input, int offset, int length)
        {
            // Unlike Sha256Digest this does not reset first; it relies on ChangeToolbox
            // resetting the state after each digest.
            byte[] digest = new byte[variableMap / 8];

            TestSymbol(input, offset, length);
            ChangeToolbox(digest, 0);

            return digest;
        }

        /// <summary>
        /// Big-endian read of 8 bytes as two 32-bit halves: bytes 01 02 03 04 05 06 07 08 give
        /// 0x0102030405060708.
        /// </summary>
        internal ulong DisposeDatabase(byte[] buffer, int offset)
        {
            uint high = (uint)(buffer[offset]) << 24;
            
            high |= (uint)(buffer[offset + 1]) << 16;
            
            high |= (uint)(buffer[offset + 2]) << 8;
            
            high |= buffer[offset + 3];

            uint low = (uint)(buffer[offset + 4]) << 24;
            
            low |= (uint)(buffer[offset + 5]) << 16;
            
            low |= (uint)(buffer[offset + 6]) << 8;
            
            low |= buffer[offset + 7];

            return ((ulong)high << 32) | low;
        }

        /// <summary>
        /// Writes value as 8 bytes, most significant first, reversing DisposeDatabase.
        /// </summary>
        internal void PrintVector(ulong value, byte[] output, int offset)
        {
            output[offset] = (byte)(value >> 56);
            output[offset + 1] = (byte)(value >> 48);
            output[offset + 2] = (byte)(value >> 40);
            output[offset + 3] = (byte)(value >> 32);
            output[offset + 4] = (byte)(value >> 24);
            output[offset + 5] = (byte)(value >> 16);
            output[offset + 6] = (byte)(value >> 8);
            output[offset + 7] = (byte)(value);
        }

        /// <summary>
        /// Follows three stages: it finishes a partly filled word byte by byte, takes whole 8-byte
        /// words straight from input while more than 8 bytes remain, and buffers the last 1 to 8
        /// bytes. Example: 20 bytes with an empty buffer give two direct words and 4 buffered
        /// bytes. It can be called repeatedly before ChangeToolbox to hash data in pieces.
        /// </summary>
        internal void TestSymbol(byte[] input, int offset, int length)
        {
            while ((byteCount != 0) && (length > 0))
            {
                byteBuffer[byteCount++] = input[offset];

                if (byteCount == byteBuffer.Length)
                {
                    words[wordCount] = DisposeDatabase(byteBuffer, 0);

                    if ((wordCount = ++wordCount) == 16)
                        ProcessBlock();

                    byteCount = 0;
                }

                // Only the low counter is incremented here; ProcessBlock and ResolveFunction carry
                // any overflow into byteCountHigh.
                byteCountLow++;

                offset++;
                length--;
            }

            while (length > byteBuffer.Length)
            {
                words[wordCount] = DisposeDatabase(input, offset);

                if ((wordCount = ++wordCount) == 16)
                    ProcessBlock();

                offset += byteBuffer.Length;

                length -= byteBuffer.Length;

                byteCountLow += byteBuffer.Length;
            }

            for (; length > 0; length = --length)
            {
                byteBuffer[byteCount++] = input[offset];

                if (byteCount == byteBuffer.Length)
                {
                    words[wordCount] = DisposeDatabase(byteBuffer, 0);

                    if ((wordCount = ++wordCount) == 16)
                        ProcessBlock();

                    byteCount = 0;
                }

                byteCountLow++;

                offset++;
            }
        }

        /// <summary>
        /// Normalizes the count and captures the bit length before padding adds bytes. It then
        /// appends 0x80 and zero bytes up to a word boundary, stores the 128-bit length in words 14
        /// and 15, and processes the final block. Example: a 5-byte message gives bitLengthLow 40;
        /// 0x80 and two zero bytes complete word 0, and words[15] becomes 40.
        /// </summary>
        internal void ResolveFunction()
        {
            // Example: a low count of 2^61 + 5 adds 1 to byteCountHigh and leaves 5.
            if (byteCountLow > MaxByteCount)
            {
                byteCountHigh += byteCountLow >> 61;
                byteCountLow &= MaxByteCount;
            }

            // With the count held to 61 bits, shifting left by 3 cannot lose bits.
            long bitLengthLow = byteCountLow << 3;
            long bitLengthHigh = byteCountHigh;

            byteBuffer[byteCount++] = 128;
            if (byteCount == byteBuffer.Length)
            {
                words[wordCount] = DisposeDatabase(byteBuffer, 0);

                if ((wordCount = ++wordCount) == 16)
                    ProcessBlock();

                byteCount = 0;
            }
            // Padding bytes are counted after the length was captured, so they never enter the
            // length field.
            byteCountLow++;

            while (byteCount != 0)
            {
                byteBuffer[byteCount++] = 0;

                if (byteCount == byteBuffer.Length)
                {
                    words[wordCount] = DisposeDatabase(byteBuffer, 0);

                    if ((wordCount = ++wordCount) == 16)
                        ProcessBlock();

                    byteCount = 0;
                }
                byteCountLow++;
            }

            // If padding has reached word 15, no room is left for the length. That block is
            // processed first, and the length goes into a fresh, cleared block; a 112-byte message
            // is one such case.
            if (wordCount > 14)
                ProcessBlock();

            words[14] = (ulong)(bitLengthHigh);
            words[15] = (ulong)(bitLengthLow);

            ProcessBlock();
        }

        /// <summary>
        /// Clears the counters, the byte buffer and the whole schedule, then loads the initial
        /// state for the configured size.
        /// </summary>
        internal void RemoveFunction()
        {
            wordCount = 0;

            Array.Clear(words, 0, words.Length);

            byteCountLow = 0;
            byteCountHigh = 0;

            byteCount = 0;

            Array.Clear(byteBuffer, 0, byteBuffer.Length);

            if (variableMap == 384)
            {
                nameID = 14680500436340154072;
                keywordsCount = 7105036623409894663;
                timerCount = 10473403895298186519;
                uriLength = 1526699215303891257;
                dataList = 7436329637833083697;
                cancelInstance = 10282925794625328401;
                childLock = 15784041429090275239;
                parentCategory = 5167115440072839076;
            }

            if (variableMap == 512)
            {
                nameID = 7640891576956012808;
                keywordsCount = 13503953896175478587;
                timerCount = 4354685564936845355;
                uriLength = 11912009170470909681;
                dataList = 5840696475078001361;
                cancelInstance = 11170449401992604703;
                childLock = 2270897969802886507;
                parentCategory = 6620516959819538809;
            }
        }

        /// <summary>
        /// Carries the byte count the same way ResolveFunction does, expands the schedule to 80
        /// words, then runs 10 passes of 8 rounds on local copies of the state and adds them back.
        /// Across one pass the roles of the eight variables rotate fully, so every pass ends with
        /// each variable in its starting role.
        /// </summary>
        private void ProcessBlock()
        {
            if (byteCountLow > MaxByteCount)
            {
                byteCountHigh += byteCountLow >> 61;
                byteCountLow &= MaxByteCount;
            }

            int wordIndex;

            // Each new word combines word i-2 (rotations right by 19 and 61, shift right by 6),
            // word i-7, word i-15 (rotations right by 1 and 8, shift right by 7) and word i-16. A
            // form such as x << 45 | x >> 19 is a right rotation by 19.
            for (wordIndex = 16; wordIndex <= 79; wordIndex = ++wordIndex)
                words[wordIndex] = (((words[wordIndex - 2] << 45) | (words[wordIndex - 2] >> 19)) ^
                                    ((words[wordIndex - 2] << 3) | (words[wordIndex - 2] >> 61)) ^
                                    (words[wordIndex - 2] >> 6)) +
                                    words[wordIndex - 7] +
                                    (((words[wordIndex - 15] << 63) | (words[wordIndex - 15] >> 1)) ^
                                    ((words[wordIndex - 15] << 56) | (words[wordIndex - 15] >> 8)) ^
                                    (words[wordIndex - 15] >> 7)) +
                                    words[wordIndex - 16];

            ulong nameID = this.nameID;
            ulong keywordsCount = this.keywordsCount;
            ulong timerCount = this.timerCount;
            ulong uriLength = this.uriLength;
            ulong dataList = this.dataList;
            ulong cancelInstance = this.cancelInstance;
            ulong childLock = this.childLock;
            ulong parentCategory = this.parentCategory;

            int index = 0;

            // 10 passes of 8 rounds give 80 rounds, one per schedule word; index advances once per
            // round.
            for (int i = 0; i < 10; i++)
            {
                // Each round adds to one variable the rotations right by 14, 18 and 41 of the
                // fifth role, the choose function, a round constant and the next schedule word.
                // That sum is added into the fourth role. Then the rotations right by 28, 34 and
                // 39 of the first role and the majority of the first three roles are added.
                parentCategory += (((dataList << 50) | (dataList >> 14)) ^
                                   ((dataList << 46) | (dataList >> 18)) ^
                                   ((dataList << 23) | (dataList >> 41))) +
                                  ((dataList & cancelInstance) ^ (~dataList & childLock)) +
                                  RoundConstants[index] + words[index++];
                uriLength += parentCategory;
                parentCategory += (((nameID << 36) | (nameID >> 28)) ^
                                   ((nameID << 30) | (nameID >> 34)) ^
                                   ((nameID << 25) | (nameID >> 39))) +
                                  ((nameID & keywordsCount) ^ (nameID & timerCount) ^ (keywordsCount & timerCount));

                childLock += (((uriLength << 50) | (uriLength >> 14)) ^
                              ((uriLength << 46) | (uriLength >> 18)) ^
                              ((uriLength << 23) | (uriLength >> 41))) +
                             ((uriLength & dataList) ^ (~uriLength & cancelInstance)) +
                             RoundConstants[index] + words[index++];
                timerCount += childLock;
                childLock += (((parentCategory << 36) | (parentCategory >> 28)) ^
                              ((parentCategory << 30) | (parentCategory >> 34)) ^
                              ((parentCategory << 25) | (parentCategory >> 39))) +
                             ((parentCategory & nameID) ^ (parentCategory & keywordsCount) ^ (nameID & keywordsCount));

                cancelInstance += (((timerCount << 50) | (timerCount >> 14)) ^
                                 ((timerCount << 46) | (timerCount >> 18)) ^
                                 ((timerCount << 23) | (timerCount >> 41))) +
                                ((timerCount & uriLength) ^ (~timerCount & dataList)) +
                                RoundConstants[index] + words[index++];
                keywordsCount += cancelInstance;
                cancelInstance += (((childLock << 36) | (childLock >> 28)) ^
                                  ((childLock << 30) | (childLock >> 34)) ^
                                  ((childLock << 25) | (childLock >> 39))) +
                                 ((childLock & parentCategory) ^ (childLock & nameID) ^ (parentCategory & nameID));

                dataList += (((keywordsCount << 50) | (keywordsCount >> 14)) ^
                             ((keywordsCount << 46) | (keywordsCount >> 18)) ^
                             ((keywordsCount << 23) | (keywordsCount >> 41))) +
                            ((keywordsCount & timerCount) ^ (~keywordsCount & uriLength)) +
                            RoundConstants[index] + words[index++];
                nameID += dataList;
                dataList += (((cancelInstance << 36) | (cancelInstance >> 28)) ^
                             ((cancelInstance << 30) | (cancelInstance >> 34)) ^
                             ((cancelInstance << 25) | (cancelInstance >> 39))) +
                            ((cancelInstance & childLock) ^ (cancelInstance & parentCategory) ^ (childLock & parentCategory));

                uriLength += (((nameID << 50) | (nameID >> 14)) ^
                              ((nameID << 46) | (nameID >> 18)) ^
                              ((nameID << 23) | (nameID >> 41))) +
                             ((nameID & keywordsCount) ^ (~nameID & timerCount)) +
                             RoundConstants[index] + words[index++];
                parentCategory += uriLength;
                uriLength += (((dataList << 36) | (dataList >> 28)) ^
                              ((dataList << 30) | (dataList >> 34)) ^
                              ((dataList << 25) | (dataList >> 39))) +
                             ((dataList & cancelInstance) ^ (dataList & childLock) ^ (cancelInstance & childLock));

                timerCount += (((parentCategory << 50) | (parentCategory >> 14)) ^
                               ((parentCategory << 46) | (parentCategory >> 18)) ^
                               ((parentCategory << 23) | (parentCategory >> 41))) +
                              ((parentCategory & nameID) ^ (~parentCategory & keywordsCount)) +
                              RoundConstants[index] + words[index++];
                childLock += timerCount;
                timerCount += (((uriLength << 36) | (uriLength >> 28)) ^
                               ((uriLength << 30) | (uriLength >> 34)) ^
                               ((uriLength << 25) | (uriLength >> 39))) +
                              ((uriLength & dataList) ^ (uriLength & cancelInstance) ^
                               (dataList & cancelInstance));

                keywordsCount += (((childLock << 50) | (childLock >> 14)) ^
                                  ((childLock << 46) | (childLock >> 18)) ^
                                  ((childLock << 23) | (childLock >> 41))) +
                                 ((childLock & parentCategory) ^ (~childLock & nameID)) +
                                 RoundConstants[index] + words[index++];
                cancelInstance += keywordsCount;
                keywordsCount += (((timerCount << 36) | (timerCount >> 28)) ^
                                  ((timerCount << 30) | (timerCount >> 34)) ^
                                  ((timerCount << 25) | (timerCount >> 39))) +
                                 ((timerCount & uriLength) ^ (timerCount & dataList) ^ (uriLength & dataList));

                nameID += (((cancelInstance << 50) | (cancelInstance >> 14)) ^
                           ((cancelInstance << 46) | (cancelInstance >> 18)) ^
                           ((cancelInstance << 23) | (cancelInstance >> 41))) +
                          ((cancelInstance & childLock) ^ (~cancelInstance & parentCategory)) +
                          RoundConstants[index] + words[index++];
                dataList += nameID;
                nameID += (((keywordsCount << 36) | (keywordsCount >> 28)) ^
                           ((keywordsCount << 30) | (keywordsCount >> 34)) ^
                           ((keywordsCount << 25) | (keywordsCount >> 39))) +
                          ((keywordsCount & timerCount) ^ (keywordsCount & uriLength) ^ (timerCount & uriLength));
            }

            this.nameID += nameID;
            this.keywordsCount += keywordsCount;
            this.timerCount += timerCount;
            this.uriLength += uriLength;
            this.dataList += dataList;
            this.cancelInstance += cancelInstance;
            this.childLock += childLock;
            this.parentCategory += parentCategory;

            wordCount = 0;

            // Clearing words 0 to 15 lets the padding rely on zero words; entries 16 to 79 are
            // recomputed for every block.
            Array.Clear(words, 0, 16);
        }

        /// <summary>
        /// Writes 6 state words (48 bytes) for 384 bits and 8 words (64 bytes) for 512, so output
        /// needs that much room from offset. The closing RemoveFunction call resets everything, so
        /// the next TestSymbol call starts a new message.
        /// </summary>
        internal void ChangeToolbox(byte[] output, int offset)
        {
            ResolveFunction();

            PrintVector(this.nameID, output, offset);
            PrintVector(keywordsCount, output, offset + 8);
            PrintVector(timerCount, output, offset + 16);
            PrintVector(uriLength, output, offset + 24);
            PrintVector(dataList, output, offset + 32);
            PrintVector(cancelInstance, output, offset + 40);

            if (variableMap == 512)
            {
                PrintVector(childLock, output, offset + 48);
                PrintVector(parentCategory, output, offset + 56);
            }

            RemoveFunction();
        }
    }
}
