/*
 * Parses PDF objects from the tokens produced by a ResourceTree built over the same PdfStream. The
 * results are PdfCos arrays, dictionaries, names, numbers, strings, booleans, nulls and
 * ContextStack pairs. OpenStream reads one numbered object definition and, when stream data
 * follows, copies those bytes through FormatClient; QuoteIcon reads one bare value. Both hand
 * nested arrays and dictionaries to AllocateDrive and CopyMenuItem/ListAspect, which recurse into
 * each other and read the current token's bytes from the start of the caller's line buffer. A
 * tokenizer failure, or an unexpected token while a value is being read, makes the whole call
 * return null.
 */
using Mivoza.Pdf.Core;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Security;
using System;
using System.Collections.Generic;

namespace Mivoza.Pdf.Pcl
{
    /// <summary>
    /// Every method pulls tokens from the one shared tokenizer, so each call continues from
    /// wherever the previous call stopped, and the line buffer passed in is overwritten by each
    /// token read.
    /// </summary>
    internal class MenuItemSettings
    {
        #region Fields

        /// <summary>
        /// Also handed to the tokenizer in the constructor; OpenStream and FormatClient read raw
        /// stream bytes from it directly.
        /// </summary>
        PdfStream _inputStream;
        ResourceTree _tokenizer;
        /// <summary>
        /// Decodes string tokens and stream data, keyed by object number and version. It starts as
        /// a PathInvoker and can be replaced through GenerateBitmap.
        /// </summary>
        PdfSecurityHandler _encryptor;

        #endregion

        #region Constructors

        internal MenuItemSettings(PdfStream inputStream)
        {
            _inputStream = inputStream;
            _tokenizer = new ResourceTree(inputStream);
            _encryptor = new PathInvoker();
        }

        #endregion

        #region Internal Properties

        internal PdfStream CheckView
        {
            get
            {
                return _inputStream;
            }
        }

        internal ResourceTree DetachAspect
        {
            get
            {
                return _tokenizer;
            }
        }

        internal PdfSecurityHandler GenerateBitmap
        {
            get
            {
                return _encryptor;
            }

            // A replacement handler affects only strings and streams parsed after it is set.
            set
            {
                _encryptor = value;
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Reads array elements up to the closing cancelLength token and returns the filled array,
        /// or null on any failure. Integers are held back, up to two at a time, because a following
        /// keywordsCount token turns the last two into one ContextStack instead of two numbers.
        /// Example: for 1 2 3 and keywordsCount, 1 is added as a number and then ContextStack(2, 3)
        /// is added.
        /// </summary>
        internal PdfCosArray AllocateDrive(byte[] line, long objectNumber, int objectVersion)
        {
            // lastnumber and number hold the first and second pending integers; numberCount says
            // how many of them are valid (0 to 2).
            int lastnumber = 0;
            int number = 0;
            int numberCount = 0;
            DialogManager token;
            int length;
            PdfCosArray result = new PdfCosArray();
            // Ends only by returning: the closing token, a failed read or an unexpected token.
            while (true)
            {
                length = _tokenizer.OpenStream(line, out token);
                if (length < 0)
                {
                    return null;
                }

                // Any token other than an integer or keywordsCount flushes the pending integers as
                // plain numbers. This keeps their order ahead of the element about to be added,
                // including just before the closing token.
                switch (token)
                {
                    case DialogManager.currentUserData:
                    case DialogManager.keywordsCount:
                        break;

                    default:
                        if (numberCount > 0)
                        {
                            result.Add(new PdfCosNumber(lastnumber));
                        }

                        if (numberCount > 1)
                        {
                            result.Add(new PdfCosNumber(number));
                        }

                        numberCount = 0;
                        break;
                }

                // A third integer in a row means the oldest pending one cannot be part of a pair.
                // It is emitted, and the second shifts into the first slot so the new integer can
                // take the second slot below.
                if (token == DialogManager.currentUserData && numberCount == 2)
                {
                    result.Add(new PdfCosNumber(lastnumber));
                    lastnumber = number;
                    numberCount--;
                }

                // Each case appends one element. Nested arrays and dictionaries recurse with the
                // same object number and version, so strings inside them are decoded with the
                // enclosing object's keys.
                switch (token)
                {
                    case DialogManager.dataAvailable:
                        {
                            PdfCosArray act = AllocateDrive(line, objectNumber, objectVersion);
                            if (act == null)
                            {
                                return null;
                            }

                            result.Add(act);
                            break;
                        }

                    case DialogManager.cancelCount:
                        {
                            PdfCosDictionary dict = CopyMenuItem(line, objectNumber, objectVersion);
                            if (dict == null)
                            {
                                return null;
                            }

                            result.Add(dict);
                            break;
                        }

                    case DialogManager.rootCategory:
                        // The token text is stored without its slash, so one is prefixed before
                        // looking up the shared PdfCosName.
                        result.Add(PdfNames.GetMatchingName("/" + ReferenceService.BatchBuildView.OpenStream(line, 0, length)));
                        break;

                    case DialogManager.nameID:
                        result.Add(new PdfCosNumber(Component.CheckView(line, 0, length)));
                        break;

                    case DialogManager.lastKeywords:
                        {
                            byte[] str = new byte[length];
                            Array.Copy(line, str, length);
                            // Only the first length bytes of line belong to the token, so they are
                            // copied out before decoding; a null result from the handler yields an
                            // empty string rather than failing the array.
                            str = _encryptor.TestSymbol(str, (int)objectNumber, objectVersion);
                            if (str == null)
                            {
                                str = new byte[0];
                            }

                            // BinaryValue keeps the decoded bytes next to the converted text.
                            PdfCosString resultStr = new PdfCosString(Component.AddToolbar(str, 0, str.Length));
                            resultStr.BinaryValue = str;
                            result.Add(resultStr);
                        }

                        break;

                    case DialogManager.timerCount:
                        result.Add(new PdfCosBoolean(true));
                        break;

                    case DialogManager.uriLength:
                        result.Add(new PdfCosBoolean(false));
                        break;

                    case DialogManager.parentCategory:
                        result.Add(PdfCosNull.EnableComponent);
                        break;

                    // Pending integers were already flushed by the first switch, so the array is
                    // complete here.
                    case DialogManager.cancelLength:
                        result.OrderDisk = false;
                        return result;

                    // Stores the integer into the next free pending slot. After the shift above,
                    // numberCount is never 2 here, so a value is never dropped.
                    case DialogManager.currentUserData:
                        {
                            if (numberCount == 0)
                            {
                                lastnumber = (int)Component.CheckView(line, 0, length);
                            }

                            if (numberCount == 1)
                            {
                                number = (int)Component.CheckView(line, 0, length);
                            }

                            numberCount++;
                            break;
                        }

                    // keywordsCount is only valid right after exactly two integers; otherwise the
                    // array fails with null.
                    case DialogManager.keywordsCount:
                        {
                            if (numberCount != 2)
                            {
                                return null;
                            }

                            result.Add(new ContextStack(lastnumber, number));
                            numberCount = 0;
                            break;
                        }

                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// Wraps the entries read by ListAspect. If ListAspect fails, the map passed on is null.
        /// </summary>
        internal PdfCosDictionary CopyMenuItem(byte[] line, long objectNumber, int objectVersion)
        {
            Dictionary<PdfCosName, PdfCosObject> map = ListAspect(line, objectNumber, objectVersion);
            return new PdfCosDictionary(map);
        }

        /// <summary>
        /// Reads name/value pairs until rootWrapper or a two-byte ID activeUri token, returning the
        /// map or null. Later duplicates overwrite earlier values, and entries whose key text is
        /// empty are skipped.
        /// </summary>
        internal Dictionary<PdfCosName, PdfCosObject> ListAspect(byte[] line, long objectNumber, int objectVersion)
        {
            DialogManager token;
            string name = null;
            PdfCosObject value;
            int length;
            long objectNumberRun;
            long objectVersionRun;
            // runCont lets the inner loop reprocess a token that has already been read, skipping
            // the read at the top of the outer loop.
            bool runCont = true;
            Dictionary<PdfCosName, PdfCosObject> result = new Dictionary<PdfCosName, PdfCosObject>();

            while (true)
            {
                length = _tokenizer.OpenStream(line, out token);
                if (length < 0)
                {
                    return null;
                }

                runCont = true;
                while (runCont)
                {
                    runCont = false;

                    if (token == DialogManager.rootWrapper)
                    {
                        return result;
                    }

                    // An ID keyword also ends the dictionary, leaving that token consumed.
                    if (token == DialogManager.activeUri && length == 2 && line[0] == 'I' && line[1] == 'D')
                    {
                        return result;
                    }

                    // Keys must be rootCategory tokens; any other token where a key is expected
                    // fails the whole dictionary.
                    if (token != DialogManager.rootCategory)
                    {
                        return null;
                    }

                    name = ReferenceService.BatchBuildView.OpenStream(line, 0, length);

                    // The key is saved before this read because the read overwrites line with the
                    // value token's bytes.
                    length = _tokenizer.OpenStream(line, out token);
                    if (length < 0)
                    {
                        return null;
                    }

                    switch (token)
                    {
                        case DialogManager.dataAvailable:
                            {
                                value = AllocateDrive(line, objectNumber, objectVersion);
                                if (value == null)
                                {
                                    return null;
                                }

                                break;
                            }

                        case DialogManager.cancelCount:
                            {
                                value = CopyMenuItem(line, objectNumber, objectVersion);
                                if (value == null)
                                {
                                    return null;
                                }

                                break;
                            }

                        case DialogManager.rootCategory:
                            {
                                value = PdfNames.GetMatchingName("/" + ReferenceService.BatchBuildView.OpenStream(line, 0, length));
                                break;
                            }

                        case DialogManager.nameID:
                            {
                                value = new PdfCosNumber(Component.CheckView(line, 0, length));
                                break;
                            }

                        case DialogManager.lastKeywords:
                            {
                                byte[] str = new byte[length];
                                Array.Copy(line, str, length);
                                str = _encryptor.TestSymbol(str, (int)objectNumber, objectVersion);
                                if (str != null)
                                {
                                    value = new PdfCosString(Component.AddToolbar(str, 0, str.Length));
                                    (value as PdfCosString).BinaryValue = str;
                                }
                                else
                                {
                                    value = new PdfCosString();
                                }

                                break;
                            }

                        case DialogManager.timerCount:
                            {
                                value = new PdfCosBoolean(true);
                                break;
                            }

                        case DialogManager.uriLength:
                            {
                                value = new PdfCosBoolean(false);
                                break;
                            }

                        case DialogManager.parentCategory:
                            {
                                value = PdfCosNull.EnableComponent;
                                break;
                            }

                        // An integer value needs one token of lookahead to tell a plain number
                        // from a ContextStack pair.
                        case DialogManager.currentUserData:
                            {
                                objectNumberRun = (long)Component.CheckView(line, 0, length);

                                length = _tokenizer.OpenStream(line, out token);
                                if (length < 0)
                                {
                                    return null;
                                }

                                // If the lookahead is a key or an end of the dictionary, the
                                // integer is stored as a number and the already-read token is fed
                                // back through the inner loop as the next key. It is not read
                                // again.
                                if (token == DialogManager.rootWrapper || token == DialogManager.rootCategory ||
                                    (token == DialogManager.activeUri && length == 2 && line[0] == 'I' && line[1] == 'D'))
                                {
                                    result[PdfNames.GetMatchingName("/" + name)] = new PdfCosNumber(objectNumberRun);
                                    runCont = true;
                                    continue;
                                }

                                // A second integer must be followed by keywordsCount. For example,
                                // 5 0 and keywordsCount gives ContextStack(5, 0); a second integer
                                // followed by anything else fails with null.
                                if (token == DialogManager.currentUserData)
                                {
                                    objectVersionRun = (long)Component.CheckView(line, 0, length);

                                    length = _tokenizer.OpenStream(line, out token);
                                    if (length < 0)
                                    {
                                        return null;
                                    }

                                    if (token == DialogManager.keywordsCount)
                                    {
                                        value = new ContextStack((int)objectNumberRun, (int)objectVersionRun);
                                        break;
                                    }
                                }

                                // Reached when an integer is followed by a token that is neither
                                // another integer nor a key or end, or when a second integer lacks
                                // keywordsCount.
                                return null;
                            }

                        default:
                            return null;
                    }

                    // value is non-null here because every case that leaves the switch either
                    // assigns it or returns.
                    if (name != null && name.Length > 0)
                    {
                        PdfCosName n = PdfNames.GetMatchingName("/" + name);
                        result[n] = value;
                    }

                    name = null;
                    value = null;
                }
            }
        }

        /// <summary>
        /// Reads one value with no surrounding object header. An integer is never combined into a
        /// ContextStack, and a top-level string is not passed through the security handler. Nested
        /// containers are parsed with object number and version 0.
        /// </summary>
        internal PdfCosObject QuoteIcon(byte[] line, int kwOffset)
        {
            DialogManager token;
            PdfCosObject cosObject = null;
            int length = _tokenizer.OpenStream(line, out token);
            if (length < 0)
            {
                return null;
            }

            switch (token)
            {
                case DialogManager.dataAvailable:
                    cosObject = AllocateDrive(line, 0, 0);
                    if (cosObject == null)
                    {
                        return null;
                    }

                    break;

                // Builds the container from ListAspect directly so that kwOffset can be stored as
                // both its UpdateSymbol and its OriginalObjectNumber.
                case DialogManager.cancelCount:
                    {
                        Dictionary<PdfCosName, PdfCosObject> dict = ListAspect(line, 0, 0);
                        if (dict == null)
                        {
                            return null;
                        }

                        cosObject = new PdfCosDictionaryContainer(dict);
                        (cosObject as PdfCosDictionaryContainer).UpdateSymbol = kwOffset;
                        (cosObject as PdfCosDictionaryContainer).OriginalObjectNumber = kwOffset;
                        break;
                    }

                case DialogManager.rootCategory:
                    cosObject = PdfNames.GetMatchingName("/" + ReferenceService.BatchBuildView.OpenStream(line, 0, length));
                    break;

                // Both integer-like token kinds become plain numbers here because no lookahead is
                // done.
                case DialogManager.currentUserData:
                case DialogManager.nameID:
                    cosObject = new PdfCosNumber(Component.CheckView(line, 0, length));
                    break;

                case DialogManager.lastKeywords:
                    cosObject = new PdfCosString(Component.AddToolbar(line, 0, length));
                    break;

                case DialogManager.timerCount:
                    cosObject = new PdfCosBoolean(true);
                    break;

                case DialogManager.uriLength:
                    cosObject = new PdfCosBoolean(false);
                    break;

                // Unlike the other methods, a fresh PdfCosNull is created rather than the shared
                // EnableComponent instance.
                case DialogManager.parentCategory:
                    cosObject = new PdfCosNull();
                    break;

                default:
                    return null;
            }

            return cosObject;
        }

        /// <summary>
        /// Parses an object definition: two integers, a cancelInstance token, one value, then an
        /// optional outputHeader token that starts inline stream bytes. A dictionary result is
        /// replaced by a container stamped with the object number and version; other results are
        /// returned as they are.
        /// </summary>
        internal PdfCosObject OpenStream(byte[] line)
        {
            PdfCosObject result = null;
            long contObjectNumber = 0;
            int contObjectVersion = 0;
            long offset = 0;
            DialogManager token;
            int number;
            PdfBlockStream stream = null;

            int contLength = _tokenizer.OpenStream(line, out token);
            if (contLength < 0)
            {
                return null;
            }

            if (token != DialogManager.currentUserData)
            {
                return null;
            }

            // The first integer is the object number, used to key string and stream decoding and
            // stamped on a dictionary result.
            contObjectNumber = (int)Component.CheckView(line, 0, contLength);

            contLength = _tokenizer.OpenStream(line, out token);
            if (contLength < 0)
            {
                return null;
            }

            if (token != DialogManager.currentUserData)
            {
                return null;
            }

            contObjectVersion = (int)Component.CheckView(line, 0, contLength);

            contLength = _tokenizer.OpenStream(line, out token);
            if (contLength < 0)
            {
                return null;
            }

            // Without the cancelInstance token after the two integers the input is not an object
            // definition, so nothing is returned.
            if (token != DialogManager.cancelInstance)
            {
                return null;
            }

            contLength = _tokenizer.OpenStream(line, out token);
            if (contLength < 0)
            {
                return null;
            }

            // Set when the value's lookahead has already read the token that follows it, so that
            // token must not be read again below.
            bool runCont = false;

            switch (token)
            {
                case DialogManager.dataAvailable:
                    result = AllocateDrive(line, contObjectNumber, contObjectVersion);
                    if (result == null)
                    {
                        return null;
                    }

                    break;

                case DialogManager.cancelCount:
                    result = CopyMenuItem(line, contObjectNumber, contObjectVersion);
                    if (result == null)
                    {
                        return null;
                    }

                    break;

                case DialogManager.rootCategory:
                    result = PdfNames.GetMatchingName("/" + ReferenceService.BatchBuildView.OpenStream(line, 0, contLength));
                    break;

                case DialogManager.nameID:
                    result = new PdfCosNumber(Component.CheckView(line, 0, contLength));
                    break;

                case DialogManager.lastKeywords:
                    byte[] str = new byte[contLength];
                    Array.Copy(line, str, contLength);
                    str = _encryptor.TestSymbol(str, (int)contObjectNumber, contObjectVersion);
                    if (str != null)
                    {
                        result = new PdfCosString(Component.AddToolbar(str, 0, str.Length));
                        (result as PdfCosString).BinaryValue = str;
                    }
                    else
                    {
                        result = PdfCosNull.EnableComponent;
                    }

                    break;

                case DialogManager.timerCount:
                    result = new PdfCosBoolean(true);
                    break;

                case DialogManager.uriLength:
                    result = new PdfCosBoolean(false);
                    break;

                case DialogManager.parentCategory:
                    result = PdfCosNull.EnableComponent;
                    break;

                // An integer value is checked one token ahead. outputHeader or childLock make it a
                // plain number, and a second integer followed by keywordsCount makes it a
                // ContextStack. Anything else fails.
                case DialogManager.currentUserData:
                    {
                        number = (int)Component.CheckView(line, 0, contLength);

                        contLength = _tokenizer.OpenStream(line, out token);
                        if (contLength < 0)
                        {
                            return null;
                        }

                        // Here the lookahead token is kept, and the check below acts on it
                        // directly.
                        if (token == DialogManager.outputHeader || token == DialogManager.childLock)
                        {
                            result = new PdfCosNumber(number);
                            runCont = true;
                        }
                        else if (token == DialogManager.currentUserData)
                        {
                            int generation = (int)Component.CheckView(line, 0, contLength);

                            contLength = _tokenizer.OpenStream(line, out token);
                            if (contLength < 0)
                            {
                                return null;
                            }

                            if (token == DialogManager.keywordsCount)
                            {
                                result = new ContextStack(number, generation);
                                break;
                            }

                            return null;
                        }
                        else
                        {
                            return null;
                        }

                        break;
                    }

                // The value itself is missing; the object becomes null, and the token is kept for
                // the check below.
                case DialogManager.childLock:
                    result = PdfCosNull.EnableComponent;
                    runCont = true;
                    break;

                default:
                    return null;
            }

            // Reads the token after the value unless the lookahead above already did.
            if (!runCont)
            {
                contLength = _tokenizer.OpenStream(line, out token);
                if (contLength < 0)
                {
                    return null;
                }
            }

            // Stream bytes begin after the outputHeader keyword: spaces are skipped, and one
            // further line-end byte is consumed. After a carriage return, a following line feed is
            // also consumed, so the data offset lands on the first data byte.
            if (token == DialogManager.outputHeader)
            {
                int b = _inputStream.ReadByte();

                // skip spaces after the 'stream'
                while (b == ' ')
                {
                    b = _inputStream.ReadByte();
                }

                if (b == '\r')
                {
                    b = _inputStream.Peek();
                    if (b == '\n')
                    {
                        b = _inputStream.ReadByte();
                    }
                }

                // The offset records where the data starts, even when /Length cannot be resolved
                // and no PdfBlockStream is built.
                offset = _inputStream.Position;
                // Assumes the value is a dictionary. A negative result, including the default of
                // -1, means no usable length, and the stream stays null.
                int lengthRef = (result as PdfCosDictionary).RegisterMemory("/Length", -1);
                if (lengthRef >= 0)
                {
                    stream = FormatClient(lengthRef, (int)contObjectNumber, contObjectVersion, _encryptor, line);
                }
            }
            else if (token == DialogManager.childLock)
            {
                offset = 0;
            }
            else
            {
                offset = 0;
            }

            // A positive offset only arises from the stream branch, so it picks a stream container
            // holding the decoded bytes and their offset. Otherwise a plain dictionary container
            // is made.
            if (result.Type == PdfCosObjectType.Dictionary)
            {
                PdfCosDictionaryContainer dictionary = null;
                if (offset > 0)
                {
                    dictionary = (result as PdfCosDictionary).ProcessActivator();
                    (dictionary as PdfCosStream).InternalStream = stream;
                    (dictionary as PdfCosStream).ClonePciture = offset;
                }
                else
                {
                    dictionary = (result as PdfCosDictionary).AllocateNetwork();
                }

                // The number is written both as the current and the original object number; the
                // version comes from the second header integer.
                dictionary.UpdateSymbol = contObjectNumber;
                dictionary.OriginalObjectNumber = contObjectNumber;
                dictionary.PrintVector = contObjectVersion;
                result = dictionary;
            }

            return result;
        }

        /// <summary>
        /// Copies length raw bytes from the input stream into a new PdfBlockStream, using buffer as
        /// scratch space, and then decodes it with encryptor for the given object. If the handler
        /// does not return a PdfBlockStream, the result is null.
        /// </summary>
        internal PdfBlockStream FormatClient(int length, int objectNumber, int objectVersion, PdfSecurityHandler encryptor, byte[] buffer)
        {
            int w = 0;
            int r = 0;
            PdfBlockStream result = new PdfBlockStream();
            // Reads in chunks no larger than the buffer, stopping when the length is used up or a
            // read returns fewer bytes than asked. Example: length 10000 with a 4096-byte buffer
            // reads 4096, 4096 and 1808. A zero length makes one empty read.
            do
            {
                w = buffer.Length < length ? buffer.Length : length;
                r = _inputStream.Read(buffer, 0, w);
                result.Write(buffer, 0, r);
                length -= r;
            }
            while (length > 0 && w == r);

            // The handler receives the stream rewound to its start, so it sees all the copied
            // bytes.
            result.Position = 0;
            result = encryptor.TestSymbol(result, objectNumber, objectVersion) as PdfBlockStream;
            return result;
        }

        #endregion
    }
}
