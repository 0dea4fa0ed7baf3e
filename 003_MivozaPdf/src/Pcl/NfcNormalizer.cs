/*
 * Converts a string to Unicode Normalization Form C in three passes over one StringBuilder:
 * canonical decomposition, canonical reordering of combining marks, then canonical composition.
 * QuoteIcon runs these passes in that order. Hangul syllables are split and rebuilt arithmetically
 * by DecomposeHangul and ComposeHangul. Every other character goes through static lookup tables
 * held on other classes. GetCombiningClass feeds both the reordering and the blocking test during
 * composition, while Compose tries Hangul arithmetic before the GetCompositionClass tables. All
 * members are static and keep no state between calls.
 */
namespace Mivoza.Pdf.Pcl
{
    using System;
    using System.Text;

    /// <summary>
    /// Normalizes text to NFC form
    /// </summary>
    internal class NfcNormalizer
    {
        // Constants
        private const int HangulSyllableBase = 0xAC00;
        /// <summary>
        /// Hangul algorithm bases: the first leading consonant, the first vowel, and one below the
        /// first trailing consonant, so a trailing index of 0 means the syllable has no trailing
        /// consonant.
        /// </summary>
        private const int LeadingBase = 0x1100;
        private const int VowelBase = 0x1161;

        private const int TrailingBase = 0x11A7;

        /// <summary>
        /// Counts of leading consonants, vowels and trailing slots, where one of the 28 trailing
        /// slots is "none".
        /// </summary>
        private const int LeadingCount = 19;
        private const int VowelCount = 21;
        private const int TrailingCount = 28;

        /// <summary>
        /// 588 syllables share each leading consonant (21 vowels × 28 trailing slots).
        /// </summary>
        private static readonly int syllablesPerLeading = TrailingCount * VowelCount;
        /// <summary>
        /// 11172 precomposed syllables in total (19 × 588); an offset at or past this count is not
        /// a syllable.
        /// </summary>
        private static readonly int syllableCount = LeadingCount * syllablesPerLeading;

        public NfcNormalizer()
        {
        }

        /// <summary>
        /// Returns a normalized copy of input. An empty string gives an empty result, and a null
        /// input throws on input.Length.
        /// </summary>
        internal static string QuoteIcon(string input)
        {
            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < input.Length; i++)
            {
                char currentChar = input[i];
                // Characters from HangulSyllableBase up to this bound are split arithmetically;
                // DecomposeHangul hands back unchanged any character past the last syllable.
                if (currentChar >= HangulSyllableBase && currentChar <= 55215)
                {
                    builder.Append(DecomposeHangul(currentChar));
                }
                else
                {
                    // FindDecomposition gives -1 when the character has no entry; otherwise it
                    // gives an index into ToolboxStack.currentUserData, and that element is
                    // appended in place of the character.
                    int decomposition = FindDecomposition(currentChar);
                    if (decomposition == -1)
                    {
                        builder.Append(currentChar);
                    }
                    else
                    {
                        builder.Append(ToolboxStack.currentUserData[decomposition]);
                    }
                }
            }

            // Reordering has to run before composition so that marks sit in class order when the
            // blocking test below compares neighbouring classes.
            Sort(builder);

            // starterPos tracks the last class-0 character, which is the only position a later
            // character can merge into. prevCombiningClass holds the class of the character just
            // before i.
            int prevCombiningClass = 0;
            int starterPos = 0;
            for (int i = 0; i < builder.Length; i++)
            {
                int combiningClass = GetCombiningClass(builder[i]);
                if (i > 0)
                {
                    // Composition is tried when the previous character is a starter (class 0) or
                    // has a different class than this one. An equal class between them blocks it.
                    if (prevCombiningClass == 0 || prevCombiningClass != combiningClass)
                    {
                        char starter = builder[starterPos];
                        char nextChar = builder[i];
                        int composition = Compose(starter, nextChar);
                        if (composition != -1)
                        {
                            // On success the starter becomes the composite and the mark is
                            // removed. Decrementing i makes the loop's i++ revisit the same index,
                            // which now holds the next character. Example: with the starter at 0
                            // and a mark at 1, i drops to 0 == starterPos, so prevCombiningClass
                            // resets to 0.
                            builder[starterPos] = (char)composition;
                            builder.Remove(i, 1);
                            i--;
                            if (i == starterPos)
                            {
                                prevCombiningClass = 0;
                                continue;
                            }
                            else
                            {
                                prevCombiningClass = GetCombiningClass(builder[i - 1]);
                                continue;
                            }
                        }
                    }
                }
                // A class-0 character that did not compose becomes the new starter, so later marks
                // can no longer merge into earlier starters.
                if (combiningClass == 0)
                {
                    starterPos = i;
                }
                prevCombiningClass = combiningClass;
            }

            return builder.ToString();
        }

        // Look up the canonical decomposition of a non-Hangul character
        private static int FindDecomposition(char c)
        {
            // Binary search over a flat table of (character, value) pairs sorted by character,
            // with keys in even slots and results in odd slots; end counts pairs.
            int start = 0;
            int end = ToolboxOptions.currentUserData.Length / 2;
            while (true)
            {
                int current = (start + end) / 2;
                int currentChar = ToolboxOptions.currentUserData[current * 2];
                if (c == currentChar)
                {
                    return ToolboxOptions.currentUserData[current * 2 + 1];
                }
                // When the midpoint equals start, the window is one entry wide and the key is
                // absent. Example with 4 pairs and a larger key: current 2, start becomes 2,
                // current 3, start becomes 3, current is still 3, so -1 is returned.
                if (current == start)
                {
                    return -1;
                }
                if (c > currentChar)
                {
                    start = current;
                }
                else
                {
                    end = current;
                }
            }
        }

        private static int GetCombiningClass(char c)
        {
            // Two-level lookup: the high byte picks a block through MenuItemContext.nameID, and
            // the low byte picks a column. A block index of -1 gives class 0 for the whole block.
            // Example: 0x0301 gives block 3, column 1.
            int index1 = c >> 8;
            int index2 = c & 0xFF;
            int blockIndex = MenuItemContext.nameID[index1];
            if (blockIndex > -1)
            {
                return MenuItemContext.currentUserData[blockIndex, index2];
            }
            return 0;
        }

        // bubble sort the combining characters according to their combining class
        private static void Sort(StringBuilder input)
        {
            // swapped is inverted: it is set true at the start of each pass and false on any move,
            // so passes repeat until one pass moves nothing.
            bool swapped = false;
            while (!swapped)
            {
                swapped = true;
                int combClass = 0;
                if (input.Length > 0)
                {
                    combClass = GetCombiningClass(input[0]);
                }
                for (int i = 0; i < input.Length - 1; i++)
                {
                    int nextCombClass = GetCombiningClass(input[i + 1]);
                    // Only a nonzero-class character whose class is lower than its predecessor's
                    // moves. It bubbles left until the character before it has an equal or lower
                    // class, so a starter always stops it and marks of equal class keep their
                    // order.
                    if (nextCombClass != 0 && combClass > nextCombClass)
                    {
                        for (int j = i + 1; j > 0; j--)
                        {
                            if (GetCombiningClass(input[j - 1]) <= nextCombClass)
                            {
                                break;
                            }
                            char t = input[j];
                            input[j] = input[j - 1];
                            input[j - 1] = t;
                            swapped = false;
                        }
                        // After at least one swap, position i+1 holds the former input[i], so its
                        // class combClass is carried forward instead of being read again.
                        nextCombClass = combClass;
                    }
                    combClass = nextCombClass;
                }
            }
        }

        // look up the composition class of a character
        private static int GetCompositionClass(char c)
        {
            // Returns -1 when the high byte is past the block index table or that block's index is
            // -1; otherwise the class comes from childLock at [block, low byte].
            if (c >> 8 >= QueueOptions.cancelInstance.Length)
            {
                return -1;
            }
            int index = QueueOptions.cancelInstance[c >> 8];
            if (index == -1)
            {
                return -1;
            }
            return QueueOptions.childLock[index, c & 0xFF];
        }

        // look for the canonical composition of two characters
        private static int Compose(char c1, char c2)
        {
            // Hangul pairs are checked first because they need no table.
            int composedChar = ComposeHangul(c1, c2);
            if (composedChar != -1)
            {
                return composedChar;
            }
            int class1 = GetCompositionClass(c1);
            // A first-character class in [uriLength, dataList) means c1 has a single possible
            // partner, which is stored with its result in a row of nameID.
            if (class1 >= QueueOptions.uriLength && class1 < QueueOptions.dataList)
            {
                // found c2 plus combining class of c1
                if (c2 == QueueOptions.nameID[class1 - QueueOptions.uriLength, 0])
                {
                    return QueueOptions.nameID[class1 - QueueOptions.uriLength, 1];
                }
                return -1;
            }
            int class2 = GetCompositionClass(c2);

            // A second-character class at or above dataList means c2 pairs with a single first
            // character, which is stored with its result in a row of keywordsCount.
            if (class2 >= QueueOptions.dataList)
            {
                // found c1 plus combining class of c2
                if (c1 == QueueOptions.keywordsCount[class2 - QueueOptions.dataList, 0])
                {
                    return QueueOptions.keywordsCount[class2 - QueueOptions.dataList, 1];
                }
                return -1;
            }
            // Otherwise, a first class in [0, timerCount) and a second class in [timerCount,
            // uriLength) index a jagged grid. A row shorter than the offset, or a zero cell, means
            // there is no composite.
            if (class1 >= 0 && class1 < QueueOptions.timerCount && class2 >= QueueOptions.timerCount && class2 < QueueOptions.uriLength)
            {
                char[] charIndex = QueueOptions.currentUserData[class1];
                if (class2 - QueueOptions.timerCount < charIndex.Length)
                {
                    char composedChar1 = charIndex[class2 - QueueOptions.timerCount];
                    if (composedChar1 == 0)
                    {
                        return -1;
                    }
                    return composedChar1;
                }
            }
            return -1;
        }

        // Convert an Hangul character to decomposed form
        private static string DecomposeHangul(char c)
        {
            int SIndex = c - HangulSyllableBase;
            // An SIndex outside [0, 11172) is not a precomposed syllable and is returned as is.
            if (SIndex < 0 || SIndex >= NfcNormalizer.syllableCount)
            {
                return c.ToString();
            }
            StringBuilder r = new StringBuilder();
            // Example: 0xAC01 gives SIndex 1, so L = 0x1100, V = 0x1161 + (1 % 588) / 28 = 0x1161,
            // and T = 0x11A7 + 1 = 0x11A8. A T equal to TrailingBase is not appended.
            int L = LeadingBase + SIndex / NfcNormalizer.syllablesPerLeading;
            int V = NfcNormalizer.VowelBase + (SIndex % NfcNormalizer.syllablesPerLeading) / TrailingCount;
            int T = NfcNormalizer.TrailingBase + (SIndex % TrailingCount);
            r.Append((char)L);
            r.Append((char)V);
            if (T != NfcNormalizer.TrailingBase)
            {
                r.Append((char)T);
            }
            return r.ToString();
        }

        // look for two hangul combine into one
        private static int ComposeHangul(char leftChar, char rightChar)
        {
            // Leading consonant plus vowel: 0x1100 with 0x1161 gives indices 0 and 0, so the
            // result is 0xAC00, a syllable with no trailing consonant.
            int leftIndex = leftChar - NfcNormalizer.LeadingBase;
            if (leftIndex >= 0 && leftIndex < LeadingCount)
            {
                // left is L
                int rightIndex = rightChar - NfcNormalizer.VowelBase;
                if (rightIndex >= 0 && rightIndex < NfcNormalizer.VowelCount)
                {
                    // right is V
                    return (NfcNormalizer.HangulSyllableBase + ((leftIndex * NfcNormalizer.VowelCount + rightIndex) * NfcNormalizer.TrailingCount));
                }
            }
            int SIndex = leftChar - NfcNormalizer.HangulSyllableBase;
            // Only a syllable whose SIndex is a multiple of 28 (one with no trailing consonant)
            // takes a trailing consonant, whose offset is added directly: 0xAC00 with 0x11A8 gives
            // 0xAC01.
            if (SIndex >= 0 && SIndex < NfcNormalizer.syllableCount && (SIndex % NfcNormalizer.TrailingCount) == 0)
            {
                // left is a LV
                int trailingIndex = rightChar - NfcNormalizer.TrailingBase;
                if (trailingIndex >= 0 && trailingIndex <= TrailingCount)
                {
                    // right is a T
                    return leftChar + trailingIndex;
                }
            }
            return -1;
        }
    }
}
