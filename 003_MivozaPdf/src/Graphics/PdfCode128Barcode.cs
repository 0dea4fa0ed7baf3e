/*
 * Encodes text as a mixed Code 128 barcode by choosing among sets A, B and C as it goes, and
 * computes the modulo-103 check symbol. GetDataToEncode clears the shared barcodeSymbolsMap and
 * picks a start set from the first characters. It then walks the data, emitting set changes,
 * single-character shifts and digit pairs, and copies each pattern from throwaway set A, B and C
 * instances under a key that DetachTemplate finds unused. It returns a string of those keys and
 * sets windowSet, the offset from the checksum value to the check pattern's key.
 * GetCheckSumSymbols calls it first, then recomputes the weighted sum from that rebuilt map.
 */
using System;
using Mivoza.Pdf.Pcl;

namespace Mivoza.Pdf.Graphics
{
    /// <summary>
    /// Represents the one dimensonal barcode with CODE128 barcode sybolology.
    /// </summary>
    public class PdfCode128Barcode : Pdf1DBarcode
    {
        /// <summary>
        /// Indicates whether mixed barcode
        /// </summary>
        protected bool isMixedBarcode;

        /// <summary>
        /// Offset between the registered check sum symbol and the check sum value.
        /// </summary>
        private int windowSet;

        /// <summary>
        /// Initializes instance of the PdfCode128Barcode class.
        /// </summary>
        public PdfCode128Barcode()
        {
            // The quiet zone is ten units on each side. The flag set true here makes
            // GetCheckSumSymbols map its checksum through windowSet; PdfCode128ABarcode clears it
            // again in its constructors.
            this.QuietZones.Left = this.QuietZones.Right = 10;
            this.isMixedBarcode = true;
        }

        /// <summary>
        /// Initializes instance of the PdfCode128Barcode class.
        /// </summary>
        /// <param name="data">Data to encode.</param>
        public PdfCode128Barcode(string data)
            : this()
        {
            // Data is assigned only after this() has set the quiet zones and the mixed flag.
            this.Data = data;
        }

        /// <summary>
        /// Initialize different barcode properties.
        /// </summary>
        protected override void Initialize()
        {
            // No startSymbol is set here. The mixed encoder chooses it per data in
            // GetDataToEncode, while PdfCode128ABarcode sets it after calling this method.
            this.stopSymbol = 'ÿ';
            // The mixed list covers the control characters, every character from space through
            // DEL, and five extended characters. It is wider than set A's list by the range from
            // '`' to DEL.
            this.allowedSymbols = "\0\u0001\u0002\u0003\u0004\u0005\u0006\u0007\u0008\t\n\u000B\u000C\r\u000E\u000F\u0010\u0011\u0012\u0013\u0014\u0015\u0016\u0017\u0018\u0019\u001A\u001B\u001C\u001D\u001E\u001F !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZ[\\]^_`abcdefghijklmnopqrstuvwxyz{|}~\u007Fðñòóô";
            // A zero gap places consecutive symbol patterns directly next to each other.
            this.intercharacterGapSize = 0;
            this.enableCheckSum = true;
            this.showCheckSum = false;
        }

        /// <summary>
        /// Get the check sum symbols.
        /// </summary>
        /// <returns>Returns the check sum symbols.</returns>
        protected internal override char[] GetCheckSumSymbols()
        {
            if (this.enableCheckSum == true)
            {
                // In mixed mode this call rebuilds barcodeSymbolsMap, startSymbol and windowSet
                // from this.data, so the lookups below read the tables it has just made.
                // PdfCode128ABarcode returns the data unchanged and leaves its map as Initialize
                // built it.
                string dataToEncode = this.GetDataToEncode(this.data);
                BarcodeSymbol symbolBitmap = this.barcodeSymbolsMap[this.startSymbol];
                // The start entry's check value enters the sum without a weight, as the literal
                // 103, 104 or 105 seed does in GetDataToEncode.
                int checksum = symbolBitmap.CheckValue;
                int index;

                // The n-th key gets weight n, and set changes and shifts count too, because they
                // are characters of the returned string.
                for (index = 0; index < dataToEncode.Length; index++)
                {
                    symbolBitmap = this.barcodeSymbolsMap[dataToEncode[index]];

                    // Keys that yield null add nothing to the sum.
                    if (symbolBitmap != null)
                    {
                        checksum += symbolBitmap.CheckValue * (index + 1);
                    }
                }

                // The remainder lies in 0 to 102.
                checksum = checksum % 103;
                char symbol = '\0';

                if (this.isMixedBarcode)
                {
                    // Adding windowSet turns the value back into the key GetDataToEncode used for
                    // the check pattern. For a single 'A': 103 + 33 = 136, 136 mod 103 = 33,
                    // windowSet is 65 - 33 = 32, and 33 + 32 = 65, which is 'A'. Empty data gives
                    // 103 mod 103 = 0 with windowSet 0, so the key is '\0'.
                    symbol = (char)(checksum + this.windowSet);
                }
                else
                {
                    // Without the mixed encoder there is no offset, so the symbol is found by
                    // check value in the subclass's own table.
                    symbol = this.GetSymbolByValue(checksum);
                }

                return new[] { symbol };
            }

            // When the checksum is disabled the method returns null rather than an empty array.
            return null;
        }

        /// <summary>
        /// Gets the data to encode.
        /// </summary>
        /// <param name="originalData">Original data to encode.</param>
        /// <returns>Returns the data to encode.</returns>
        protected override string GetDataToEncode(string originalData)
        {
            int checkSum = 0;
            // These fresh instances are only read here, as sources of start, stop and character
            // patterns.
            PdfCode128ABarcode codeA = new PdfCode128ABarcode();
            PdfCode128BBarcode codeB = new PdfCode128BBarcode();
            PdfCode128CBarcode codeC = new PdfCode128CBarcode();
            // The symbol table is rebuilt on every call, so this method must run before
            // GetCheckSumSymbols reads barcodeSymbolsMap and windowSet.
            this.barcodeSymbolsMap.Clear();

            // Empty input registers start and stop from set A, plus set A's value-0 pattern under
            // key '\0'. That is where the check symbol for an empty body resolves, because 103 mod
            // 103 = 0.
            if (string.IsNullOrEmpty(originalData))
            {
                this.startSymbol = codeA.StartSymbol;
                this.barcodeSymbolsMap[codeA.StartSymbol] = codeA.BarcodeSymbolsMap[codeA.StartSymbol];
                this.stopSymbol = codeA.StopSymbol;
                this.barcodeSymbolsMap[codeA.StopSymbol] = codeA.BarcodeSymbolsMap[codeA.StopSymbol];
                this.barcodeSymbolsMap['\0'] = codeA.BarcodeSymbolsMap[codeA.GetSymbolByValue(0)];
                this.windowSet = 0;
                return "";
            }

            // A single character is tested against set A before set B, the reverse of the
            // two-character rules below. It is registered under its own key without
            // DetachTemplate, and windowSet points the checksum at that set's own symbol for the
            // value. For 'A', the value 33 resolves back to 'A' itself.
            if (originalData.Length == 1)
            {
                if (codeA.AllowedSymbols.IndexOf(originalData[0]) != -1)
                {
                    checkSum = 103;
                    this.startSymbol = codeA.StartSymbol;
                    this.barcodeSymbolsMap[codeA.StartSymbol] = codeA.BarcodeSymbolsMap[codeA.StartSymbol];
                    this.stopSymbol = codeA.StopSymbol;
                    this.barcodeSymbolsMap[codeA.StopSymbol] = codeA.BarcodeSymbolsMap[codeA.StopSymbol];
                    this.barcodeSymbolsMap[originalData[0]] = codeA.BarcodeSymbolsMap[originalData[0]];
                    BarcodeSymbol symbolA = codeA.BarcodeSymbolsMap[originalData[0]];
                    checkSum = (checkSum + symbolA.CheckValue) % 103;
                    char tempRecordA = codeA.GetSymbolByValue(checkSum);
                    this.barcodeSymbolsMap[tempRecordA] = codeA.BarcodeSymbolsMap[tempRecordA];
                    this.windowSet = tempRecordA - checkSum;
                }
                else
                {
                    // Set B seeds 104 and otherwise follows the same steps, copying from codeB's
                    // table.
                    checkSum = 104;
                    this.startSymbol = codeB.StartSymbol;
                    this.barcodeSymbolsMap[codeB.StartSymbol] = codeB.BarcodeSymbolsMap[codeB.StartSymbol];
                    this.stopSymbol = codeB.StopSymbol;
                    this.barcodeSymbolsMap[codeB.StopSymbol] = codeB.BarcodeSymbolsMap[codeB.StopSymbol];
                    this.barcodeSymbolsMap[originalData[0]] = codeB.BarcodeSymbolsMap[originalData[0]];
                    BarcodeSymbol symbolB = codeB.BarcodeSymbolsMap[originalData[0]];
                    checkSum = (checkSum + symbolB.CheckValue) % 103;
                    char tempRecordB = codeB.GetSymbolByValue(checkSum);
                    this.barcodeSymbolsMap[tempRecordB] = codeB.BarcodeSymbolsMap[tempRecordB];
                    this.windowSet = tempRecordB - checkSum;
                }

                return originalData;
            }

            // currentCode tracks the active set as "A", "B" or "C", and chIndex is the next unread
            // input position. multiple is the weight of the next appended symbol; it starts at 1
            // because the start symbol is unweighted.
            string currentCode = "";
            int chIndex = 0;
            System.Text.StringBuilder encodedString = new System.Text.StringBuilder();
            int multiple = 1;
            BarcodeSymbol symbol;

            // The start set follows the first two characters. A digit pair selects C; otherwise
            // both in B selects B, then both in A selects A, then the first alone in B selects B,
            // and anything else falls to A.
            if (Char.IsDigit(originalData[0]) && Char.IsDigit(originalData[1]))
            {
                currentCode = "C";
                checkSum = 105;
                this.startSymbol = codeC.StartSymbol;
                this.barcodeSymbolsMap[codeC.StartSymbol] = codeC.BarcodeSymbolsMap[codeC.StartSymbol];
                // Two ASCII digits become one set C value. For "47", (52 - 48) × 10 + (55 - 48) =
                // 47, which serves both as the lookup key in codeC's table and as the requested
                // key here.
                char codeChar = (char)((originalData[0] - 48) * 10 + (originalData[1] - 48));
                // DetachTemplate returns a key not yet in the map. A repeated character, or one
                // taken from another set, therefore keeps its own entry instead of overwriting an
                // earlier pattern.
                char registerValue = this.DetachTemplate(codeChar);
                this.barcodeSymbolsMap[registerValue] = codeC.BarcodeSymbolsMap[codeChar];
                encodedString.Append(registerValue);
                chIndex += 2;
                symbol = codeC.BarcodeSymbolsMap[codeChar];
                checkSum = checkSum + (symbol.CheckValue * multiple);
                multiple++;
            }
            else if (codeB.AllowedSymbols.IndexOf(originalData[0]) != -1 && codeB.AllowedSymbols.IndexOf(originalData[1]) != -1)
            {
                currentCode = "B";
                checkSum = 104;
                this.startSymbol = codeB.StartSymbol;
                this.barcodeSymbolsMap[codeB.StartSymbol] = codeB.BarcodeSymbolsMap[codeB.StartSymbol];
                char registerValue = this.DetachTemplate(originalData[0]);
                this.barcodeSymbolsMap[registerValue] = codeB.BarcodeSymbolsMap[originalData[0]];
                encodedString.Append(registerValue);
                registerValue = this.DetachTemplate(originalData[1]);
                this.barcodeSymbolsMap[registerValue] = codeB.BarcodeSymbolsMap[originalData[1]];
                encodedString.Append(registerValue);
                chIndex += 2;
                symbol = codeB.BarcodeSymbolsMap[originalData[0]];
                checkSum = checkSum + (symbol.CheckValue * multiple);
                multiple++;
                symbol = codeB.BarcodeSymbolsMap[originalData[1]];
                checkSum = checkSum + (symbol.CheckValue * multiple);
                multiple++;
            }
            else if (codeA.AllowedSymbols.IndexOf(originalData[0]) != -1 && codeA.AllowedSymbols.IndexOf(originalData[1]) != -1)
            {
                currentCode = "A";
                checkSum = 103;
                this.startSymbol = codeA.StartSymbol;
                this.barcodeSymbolsMap[codeA.StartSymbol] = codeA.BarcodeSymbolsMap[codeA.StartSymbol];
                char registerValue = this.DetachTemplate(originalData[0]);
                this.barcodeSymbolsMap[registerValue] = codeA.BarcodeSymbolsMap[originalData[0]];
                encodedString.Append(registerValue);
                registerValue = this.DetachTemplate(originalData[1]);
                this.barcodeSymbolsMap[registerValue] = codeA.BarcodeSymbolsMap[originalData[1]];
                encodedString.Append(registerValue);
                chIndex += 2;
                symbol = codeA.BarcodeSymbolsMap[originalData[0]];
                checkSum = checkSum + (symbol.CheckValue * multiple);
                multiple++;
                symbol = codeA.BarcodeSymbolsMap[originalData[1]];
                checkSum = checkSum + (symbol.CheckValue * multiple);
                multiple++;
            }
            else if (codeB.AllowedSymbols.IndexOf(originalData[0]) != -1)
            {
                currentCode = "B";
                checkSum = 104;
                this.startSymbol = codeB.StartSymbol;
                this.barcodeSymbolsMap[codeB.StartSymbol] = codeB.BarcodeSymbolsMap[codeB.StartSymbol];
                char registerValue = this.DetachTemplate(originalData[0]);
                this.barcodeSymbolsMap[registerValue] = codeB.BarcodeSymbolsMap[originalData[0]];
                encodedString.Append(registerValue);
                chIndex += 1;
                symbol = codeB.BarcodeSymbolsMap[originalData[0]];
                checkSum = checkSum + (symbol.CheckValue * multiple);
                multiple++;
            }
            else
            {
                currentCode = "A";
                checkSum = 103;
                this.startSymbol = codeA.StartSymbol;
                this.barcodeSymbolsMap[codeA.StartSymbol] = codeA.BarcodeSymbolsMap[codeA.StartSymbol];
                char registerValue = this.DetachTemplate(originalData[0]);
                this.barcodeSymbolsMap[registerValue] = codeA.BarcodeSymbolsMap[originalData[0]];
                encodedString.Append(registerValue);
                chIndex += 1;
                symbol = codeA.BarcodeSymbolsMap[originalData[0]];
                checkSum = checkSum + (symbol.CheckValue * multiple);
                multiple++;
            }

            // Each pass runs at most one of the three blocks, because a block changes currentCode
            // only right before continue, or as the last block. After a block consumes a
            // character, the later blocks' tests fail. Set changes consume no input; the next pass
            // encodes the character in the new set.
            while (chIndex < originalData.Length)
            {
                if (currentCode == "A")
                {
                    int countDigits;

                    // This loop counts the run of digits starting at chIndex, stopping at the
                    // first non-digit or the end of the data.
                    for (countDigits = 0; chIndex + countDigits < originalData.Length; countDigits++)
                    {
                        if (Char.IsDigit(originalData[chIndex + countDigits]) == false)
                        {
                            break;
                        }
                    }

                    // A run of four or more digits switches to set C, which packs digits two per
                    // symbol. The 'ü' pattern is copied from the current set's table and counts in
                    // the checksum like data.
                    if (countDigits >= 4)
                    {
                        currentCode = "C";
                        encodedString.Append('ü');
                        this.barcodeSymbolsMap['ü'] = codeA.BarcodeSymbolsMap['ü'];
                        symbol = codeA.BarcodeSymbolsMap['ü'];
                        checkSum = checkSum + (symbol.CheckValue * multiple);
                        multiple++;
                        continue;
                    }

                    if (codeA.AllowedSymbols.IndexOf(originalData[chIndex]) != -1)
                    {
                        char registerValue = this.DetachTemplate(originalData[chIndex]);
                        encodedString.Append(registerValue);
                        this.barcodeSymbolsMap[registerValue] = codeA.BarcodeSymbolsMap[originalData[chIndex]];
                        symbol = codeA.BarcodeSymbolsMap[originalData[chIndex]];
                        checkSum = checkSum + (symbol.CheckValue * multiple);
                        multiple++;
                        chIndex += 1;
                    }
                    else if (codeB.AllowedSymbols.IndexOf(originalData[chIndex]) != -1)
                    {
                        // If the next character also fits set B, the encoder switches with 'û'.
                        // Otherwise it emits 'ô' and encodes just this character with set B's
                        // pattern while staying in A; both symbols are weighted.
                        if (chIndex + 1 < originalData.Length && codeB.AllowedSymbols.IndexOf(originalData[chIndex + 1]) != -1)
                        {
                            currentCode = "B";
                            encodedString.Append('û');
                            this.barcodeSymbolsMap['û'] = codeA.BarcodeSymbolsMap['û'];
                            symbol = codeA.BarcodeSymbolsMap['û'];
                            checkSum = checkSum + (symbol.CheckValue * multiple);
                            multiple++;
                            continue;
                        }
                        else
                        {
                            encodedString.Append('ô');
                            this.barcodeSymbolsMap['ô'] = codeA.BarcodeSymbolsMap['ô'];
                            char registerValue = this.DetachTemplate(originalData[chIndex]);
                            encodedString.Append(registerValue);
                            this.barcodeSymbolsMap[registerValue] = codeB.BarcodeSymbolsMap[originalData[chIndex]];
                            symbol = codeA.BarcodeSymbolsMap['ô'];
                            checkSum = checkSum + (symbol.CheckValue * multiple);
                            multiple++;
                            symbol = codeB.BarcodeSymbolsMap[originalData[chIndex]];
                            checkSum = checkSum + (symbol.CheckValue * multiple);
                            multiple++;
                            chIndex += 1;
                        }
                    }
                }

                // This block mirrors the set A block with A and B swapped; 'ú' is the switch to
                // set A, copied from set B's table.
                if (currentCode == "B")
                {
                    int countDigits;

                    for (countDigits = 0; chIndex + countDigits < originalData.Length; countDigits++)
                    {
                        if (Char.IsDigit(originalData[chIndex + countDigits]) == false)
                        {
                            break;
                        }
                    }

                    if (countDigits >= 4)
                    {
                        currentCode = "C";
                        encodedString.Append('ü');
                        this.barcodeSymbolsMap['ü'] = codeB.BarcodeSymbolsMap['ü'];
                        symbol = codeB.BarcodeSymbolsMap['ü'];
                        checkSum = checkSum + (symbol.CheckValue * multiple);
                        multiple++;
                        continue;
                    }

                    if (codeB.AllowedSymbols.IndexOf(originalData[chIndex]) != -1)
                    {
                        char registerValue = this.DetachTemplate(originalData[chIndex]);
                        encodedString.Append(registerValue);
                        this.barcodeSymbolsMap[registerValue] = codeB.BarcodeSymbolsMap[originalData[chIndex]];
                        symbol = codeB.BarcodeSymbolsMap[originalData[chIndex]];
                        checkSum = checkSum + (symbol.CheckValue * multiple);
                        multiple++;
                        chIndex += 1;
                    }
                    else if (codeA.AllowedSymbols.IndexOf(originalData[chIndex]) != -1)
                    {
                        if (chIndex + 1 < originalData.Length && codeA.AllowedSymbols.IndexOf(originalData[chIndex + 1]) != -1)
                        {
                            currentCode = "A";
                            encodedString.Append('ú');
                            this.barcodeSymbolsMap['ú'] = codeB.BarcodeSymbolsMap['ú'];
                            symbol = codeB.BarcodeSymbolsMap['ú'];
                            checkSum = checkSum + (symbol.CheckValue * multiple);
                            multiple++;
                            continue;
                        }
                        else
                        {
                            // Here the shift pattern comes from set B's table and the character's
                            // pattern from set A's.
                            encodedString.Append('ô');
                            this.barcodeSymbolsMap['ô'] = codeB.BarcodeSymbolsMap['ô'];
                            char registerValue = this.DetachTemplate(originalData[chIndex]);
                            encodedString.Append(registerValue);
                            this.barcodeSymbolsMap[registerValue] = codeA.BarcodeSymbolsMap[originalData[chIndex]];
                            symbol = codeB.BarcodeSymbolsMap['ô'];
                            checkSum = checkSum + (symbol.CheckValue * multiple);
                            multiple++;
                            symbol = codeA.BarcodeSymbolsMap[originalData[chIndex]];
                            checkSum = checkSum + (symbol.CheckValue * multiple);
                            multiple++;
                            chIndex += 1;
                        }
                    }
                }

                // In set C only a full digit pair is consumed. Otherwise the encoder leaves C
                // without consuming anything, preferring B when the next two characters fit B,
                // then A, then deciding by the current character alone. A lone trailing digit
                // therefore forces a switch out of C.
                if (currentCode == "C")
                {
                    if (chIndex + 1 < originalData.Length && Char.IsDigit(originalData[chIndex]) && Char.IsDigit(originalData[chIndex + 1]))
                    {
                        char encodeValue = (char)((originalData[chIndex] - 48) * 10 + (originalData[chIndex + 1] - 48));
                        char registerValue = this.DetachTemplate(encodeValue);
                        this.barcodeSymbolsMap[registerValue] = codeC.BarcodeSymbolsMap[encodeValue];
                        encodedString.Append(registerValue);
                        chIndex += 2;
                        symbol = codeC.BarcodeSymbolsMap[encodeValue];
                        checkSum = checkSum + (symbol.CheckValue * multiple);
                        multiple++;
                    }
                    else if (chIndex + 1 < originalData.Length && codeB.AllowedSymbols.IndexOf(originalData[chIndex]) != -1 && codeB.AllowedSymbols.IndexOf(originalData[chIndex + 1]) != -1)
                    {
                        currentCode = "B";
                        encodedString.Append('û');
                        this.barcodeSymbolsMap['û'] = codeC.BarcodeSymbolsMap['û'];
                        symbol = codeC.BarcodeSymbolsMap['û'];
                        checkSum = checkSum + (symbol.CheckValue * multiple);
                        multiple++;
                    }
                    else if (chIndex + 1 < originalData.Length && codeA.AllowedSymbols.IndexOf(originalData[chIndex]) != -1 && codeA.AllowedSymbols.IndexOf(originalData[chIndex]) != -1)
                    {
                        currentCode = "A";
                        encodedString.Append('ú');
                        this.barcodeSymbolsMap['ú'] = codeC.BarcodeSymbolsMap['ú'];
                        symbol = codeC.BarcodeSymbolsMap['ú'];
                        checkSum = checkSum + (symbol.CheckValue * multiple);
                        multiple++;
                    }
                    else if (codeB.AllowedSymbols.IndexOf(originalData[chIndex]) != -1)
                    {
                        currentCode = "B";
                        encodedString.Append('û');
                        this.barcodeSymbolsMap['û'] = codeC.BarcodeSymbolsMap['û'];
                        symbol = codeC.BarcodeSymbolsMap['û'];
                        checkSum = checkSum + (symbol.CheckValue * multiple);
                        multiple++;
                    }
                    else
                    {
                        currentCode = "A";
                        encodedString.Append('ú');
                        this.barcodeSymbolsMap['ú'] = codeC.BarcodeSymbolsMap['ú'];
                        symbol = codeC.BarcodeSymbolsMap['ú'];
                        checkSum = checkSum + (symbol.CheckValue * multiple);
                        multiple++;
                    }
                }
            }

            // The sum is reduced to 0 to 102 as in GetCheckSumSymbols.
            checkSum = checkSum % 103;
            // The check pattern is taken from set A's table, whichever set the data ended in.
            char checkSumChar = codeA.GetSymbolByValue(checkSum);

            // The numeric value, not a data character, picks the key. Value 44 is registered under
            // ',' if that key is free, otherwise at 300 or higher. windowSet records the offset
            // (0, 256, and so on), so GetCheckSumSymbols can recover the key by adding it.
            char registryChecksum = this.DetachTemplate((char)checkSum);
            this.windowSet = registryChecksum - checkSum;
            this.barcodeSymbolsMap[registryChecksum] = codeA.BarcodeSymbolsMap[checkSumChar];
            // The stop symbol and its pattern are taken from set A.
            this.stopSymbol = codeA.StopSymbol;
            this.barcodeSymbolsMap[codeA.StopSymbol] = codeA.BarcodeSymbolsMap[codeA.StopSymbol];
            // The result holds map keys, not the input characters, and it only makes sense
            // together with the map rebuilt in this call.
            return encodedString.ToString();
        }

        /// <summary>
        /// Returns a key that is still free in barcodeSymbolsMap. It steps up by 256 until no entry is
        /// found, so the same character can be registered again with another set's pattern.
        /// Example: if 'A' (65) is taken, the key becomes 321.
        /// </summary>
        private char DetachTemplate(char currentUserData)
        {           
            // Keys stay congruent to the input modulo 256, so repeated copies of 'A' go to 65,
            // 321, 577 and so on.
            while (this.barcodeSymbolsMap.ContainsKey(currentUserData))
            {
                currentUserData = (char)(currentUserData + 256);
            }

            return currentUserData;
        }
    }
}
