using System;
using System.IO;
using System.Text;
using System.Globalization;
using System.Collections.Generic;

using Mivoza.Pdf.Core;
using Mivoza.Pdf.Graphics;
using Mivoza.Pdf.Actions;
using Mivoza.Pdf.Content;
using Mivoza.Pdf.Pcl;
using Mivoza.Pdf.Core.Cos;
using Mivoza.Pdf.Core.Security;
using Mivoza.Pdf.Annotations;
using Mivoza.Pdf.Destinations;
using Mivoza.Pdf.Core.Exceptions;


namespace Mivoza.Pdf.Core
{
    /// <summary>
    /// Represents a Pdf File content. Supports both loading and saving content to a stream.
    /// </summary>
    /// <remarks>
    /// PdfFile class supports loading PDF content into memory using the PdfFile class constructor and saving that content to a stream.
    /// It does not support, however, the modification of the PDF content. It is not possible, for example, to insert/remove/add new pages to an existing file or add/remove document properties.
    /// This functionality is avaliable in PdfDocument class.
    /// In addition to loading/saving PDF content, PdfFile class provides a set of helper methods to load some specific PDF content like pages (page rendering information). These
    /// methods provide lightweight means for loading PDF content and don't change and/or allocate any resources on a PDF content type (like font, etc.).
    /// </remarks>
    /// <seealso cref="Mivoza.Pdf.PdfDocument"/>  
    public class PdfFile
    {
        // random generator used to seed trailer ID 
        private Random m_random;  

        // generation bump - used by Merger to determine where original data is cut. 
        internal long m_generationBump = 0;  

        // catalog dictionary
        private StubResolver m_catalog;
        private PdfCosDictionaryContainer m_info;
        private PdfCosDictionaryContainer m_encrypt;

        // security handler used to decrypt strings and/or streams in input PDF
        private PdfSecurityHandler m_securityHandler;

        // parser used to parse PDF input
        private StreamConverter m_parser;


        #region PdfFile public methods and properties.

        /// <summary>
        /// Constructs PdfFile class instance encapsulating a PDF content loaded from given stream.
        /// </summary>
        /// <param name="stream">Stream to load the PDF file content from.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="stream"/> parameter is a null reference.</exception> 
        public PdfFile(Stream stream)
            : this(stream, null)
        {
        }

        /// <summary>
        /// Costructs PdfFile class instance loading the specified input stream.
        /// </summary>
        /// <param name="stream">Stream to load the PDF file content from.</param>
        /// <param name="password">The User or Owner password. Might be null.</param>
        /// <remarks>
        /// If the input <paramref name="stream"/> is not seekable its content is copied before parsing. If the input <paramref name="stream"/> is encrypted   
        /// the <b>user</b> password must be specified to eather load the content or open it with write permissions.         
        /// Use Owner password to open the document without access restrictions.                                            
        /// </remarks>
        /// <exception cref="System.ArgumentNullException"><paramref name="stream"/> parameter is a null reference.</exception> 
        public PdfFile(Stream stream, string password)
        {
            // parse PDF file
            ParseInput(stream, password);

            m_catalog = m_parser.EditComponent;
            m_info = m_parser.AllocateNetwork;
            m_securityHandler = m_parser.OrderPackage;
            m_random = GenerateRandom();
        }


        #region PdfFile helper methods.

        /// <summary>
        /// Costructs a new empty PdfFile class instance.
        /// </summary>
        internal PdfFile()
        {
            PdfCosDictionaryContainer pages = new PdfCosDictionaryContainer();
            pages[PdfNames.Type] = PdfNames.Pages;
            pages[PdfNames.Count] = new PdfCosNumber(0);

            // The new empty document has a catalog with version 1.4 and a Pages node whose Count
            // is 0.
            m_catalog = new StubResolver();
            m_catalog[PdfNames.Type] = PdfNames.Catalog;
            m_catalog[PdfNames.Version] = new PdfCosName("/1.4");
            m_catalog[PdfNames.Pages] = pages;

            m_random = GenerateRandom();
        }

        /// <summary>
        /// Costructs PdfFile class instance loading the specified input stream.
        /// </summary>
        /// <param name="stream">Stream to load the PDF file content from.</param>
        /// <param name="password">The User or Owner password. Might be null.</param>
        /// <param name="features">Specifies document features to load. Can be null.</param>
        internal PdfFile(Stream stream, string password, PdfDocumentFeatures features)
        {
            // Password, encryption and invalid-data exceptions pass through unchanged. Every other
            // failure is wrapped in a PdfException.
            try
            {
                // parse PDF file
                if (features != null)
                {
                    // The value returned is the trailer generation, negated when free lists are in
                    // use. The merge and incremental writers later use it as Prev and to choose
                    // the xref format.
                    m_generationBump = LoadFeatures(stream, password, features);
                }
                else
                {
                    ParseFile(stream, password);
                }
            }
            // InvalidPasswordException and EncryptionException
            // are derived from PdfException so just rethrow them
            catch (PdfInvalidPasswordException)
            {
                throw;
            }
            catch (PdfEncryptionException)
            {
                throw;
            }
            catch (PdfInvalidDataException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new PdfException("Cannot load PDF file.", ex);
            }

            m_catalog = m_parser.EditComponent;
            m_info = m_parser.AllocateNetwork;
            m_securityHandler = m_parser.OrderPackage;
            m_random = GenerateRandom();
        }

        /// <summary>
        /// Gets the encryption algorithm used to encrypt the input Pdf file.
        /// </summary>
        /// <param name="stream">Input stream containing the Pdf file to check.</param>
        /// <param name="keySize">On return contains the size of the encryption key in bits or zero if key size is unavailable.</param>
        /// <returns>Returns the encryption algorithm used to encrypt the input Pdf file. Returns PdfEncryptionAlgorithm.None if Pdf file is not encrypted.</returns>
        /// <exception cref="System.ArgumentNullException;"><paramref name="stream"/> parameter is a null reference.</exception>
        /// <exception cref="Mivoza.Pdf.Core.Exceptions.PdfInvalidDataException"><paramref name="stream"/> parameter contains invalid PDF file.</exception>
        public static PdfEncryptionAlgorithm GetPdfFileEncryptionAlgorithm(Stream stream, out int keySize)
        {
            PdfEncryptionAlgorithm algorithm = PdfEncryptionAlgorithm.None;
            keySize = 0;

            long position = stream.Position;

            StreamConverter parser = new StreamConverter(stream);

            bool seekable = parser.DisposeBuilder();

            if (seekable == false)
            {
                // A non-seekable stream is made seekable from the starting position. If that
                // fails, no check is made and None is returned.
                seekable = parser.ExitRegistry(position);
            }

            // this will not load PDF objects, but will update encryption dictionary and encryption handler objects.
            if (seekable == true)
            {
                // An empty password and type 0 load only the encryption data, so the handler type
                // can be inspected without a valid password.
                parser.BuildDatabase("", 0);
            }

            // The caller's stream position is restored so the stream can be passed on to a loader
            // afterwards.
            stream.Position = position;

            if (parser.OrderPackage != null)
            {
                // PathInvoker is the pass-through handler, so its presence means no real
                // encryption.
                if (parser.OrderPackage is PathInvoker)
                {
                    algorithm = PdfEncryptionAlgorithm.None;
                }
                else if (parser.OrderPackage is PdfRc4SecurityHandler)
                {
                    algorithm = PdfEncryptionAlgorithm.RC4;
                    keySize = (parser.OrderPackage as PdfRc4SecurityHandler).KeySize;
                }
                else if (parser.OrderPackage is PdfAesSecurityHandler)
                {
                    algorithm = PdfEncryptionAlgorithm.AES;
                    keySize = (parser.OrderPackage as PdfAesSecurityHandler).KeySize;
                }
                else
                {
                    algorithm = PdfEncryptionAlgorithm.Unknown;
                }
            }

            return algorithm;
        }

        /// <summary>
        /// Determines if input Pdf file is encrypted.
        /// </summary>
        /// <param name="stream">Input stream containing the Pdf file to check.</param>
        /// <returns>Returns true if the input Pdf file is encrypted or false otherwise.</returns>
        /// <exception cref="System.ArgumentNullException;"><paramref name="stream"/> parameter is a null reference.</exception>
        /// <exception cref="Mivoza.Pdf.Core.Exceptions.PdfInvalidDataException"><paramref name="stream"/> parameter contains invalid PDF file.</exception>    
        public static bool IsPdfFileEncrypted(Stream stream)
        {
            int keySize = 0;
            return !(GetPdfFileEncryptionAlgorithm(stream, out keySize) == PdfEncryptionAlgorithm.None);
        }

        /// <summary>
        /// Determines if supplied password is the User password of encrypted PDF file.
        /// </summary>
        /// <param name="stream">Input stream containing the Pdf file to check.</param>
        /// <param name="password">User or Owner password to check against the input PDF file.</param>
        /// <returns>Returns true if the given password is the User password of the encrypted input PDF file or false otherwise.</returns>
        /// <exception cref="System.ArgumentNullException;"><paramref name="stream"/> parameter is a null reference.</exception>
        /// <exception cref="Mivoza.Pdf.Core.Exceptions.PdfInvalidDataException"><paramref name="stream"/> parameter contains invalid PDF file.</exception>    
        public static bool IsPdfFileUserPassword(Stream stream, string password)
        {
            return CheckPassword(stream, password, 1);
        }

        /// <summary>
        /// Determines if supplied password is the Owner password of encrypted PDF file.
        /// </summary>
        /// <param name="stream">Input stream containing the Pdf file to check.</param>
        /// <param name="password">User or Owner password to check against the input PDF file.</param>
        /// <returns>Returns true if the given password is the Owner password of the encrypted input PDF file or false otherwise.</returns>
        /// <exception cref="System.ArgumentNullException;"><paramref name="stream"/> parameter is a null reference.</exception>
        /// <exception cref="Mivoza.Pdf.Core.Exceptions.PdfInvalidDataException"><paramref name="stream"/> parameter contains invalid PDF file.</exception>    
        public static bool IsPdfFileOwnerPassword(Stream stream, string password)
        {
            return CheckPassword(stream, password, 2);
        }

        /// <summary>
        /// passwordType is 1 for the user password and 2 for the owner password; the result comes
        /// straight from BuildDatabase. When the stream cannot be made seekable, the result is
        /// false.
        /// </summary>
        private static bool CheckPassword(Stream stream, string password, int passwordType)
        {
            bool rc = false;

            long position = stream.Position;

            StreamConverter parser = new StreamConverter(stream);

            bool seekable = parser.DisposeBuilder();

            if (seekable == false)
            {
                seekable = parser.ExitRegistry(position);
            }

            if (seekable == true)
            {
                rc = parser.BuildDatabase(password, passwordType);
            }

            stream.Position = position;

            return rc;
        }

        /// <summary>
        /// Returns total count of PDF objects in the PDF file.
        /// </summary>
        /// <returns>Returns total count of PDF objects in the PDF file.</returns>
        public int GetCosObjectCount()
        {
            return m_parser.ProcessActivator.Length;
        }

        public PdfCosObject GetCosObjectByNumber(uint objectNumber)
        {
            PdfCosObject cosObject = null;

            // Numbers outside the table, or slots with no location, give null. A parsed object is
            // cached on its location entry, so later calls return the same instance.
            if (objectNumber < m_parser.ProcessActivator.Length)
            {
                ActionToken loc = m_parser.ProcessActivator[objectNumber];

                if (loc != null)
                {
                    if (loc.Target != null)
                    {
                        cosObject = loc.Target;
                    }
                    else
                    {
                        // Objects are always looked up with generation 0.
                        ContextStack rfn = new ContextStack((int)objectNumber, 0);

                        cosObject = m_parser.NavigateOptions(rfn, m_securityHandler);

                        loc.Target = cosObject;
                    }
                }
            }

            return cosObject;
        }

        /// <summary>
        /// Extracts PDF file document information.
        /// </summary>
        /// <returns>Returns PDF file document information.</returns>    
        /// <remarks>
        /// Returns a null reference if the loaded PDF file has no document information dictionary.
        /// </remarks>
        /// <see cref="Mivoza.Pdf.Core.PdfDocumentInformation"/>
        public PdfDocumentInformation ExtractDocumentInformation()
        {
            PdfDocumentInformation info = null;

            if (m_info != null)
            {
                info = new PdfDocumentInformation(m_info);
            }

            return info;
        }

        /// <summary>
        /// Extracts a contents stream of a page identified by the specified page number.
        /// </summary>
        /// <param name="pageNumber">Page number (0 based) to extract the page content for.</param>
        /// <returns>Returns PdfPageContent instance enclosing the contents of the specified page.</returns>
        /// <remarks>
        /// All page dictionaries in PDF file are stored in a PageTree structure. Page number parameter 
        /// to this function is used to retrieve the page contents from that structure. Pages are 0 based.</remarks>
        public PdfPageContent ExtractPageContent(int pageNumber)
        {
            return ExtractPageContent(pageNumber, null);
        }

        public PdfPageContent ExtractPageContent(int pageNumber, PdfVisualRectangle clipRectangle)
        {
            PdfCosDictionary page = m_parser.DeleteNetwork(pageNumber);

            if (clipRectangle != null)
            {
                // get page box
                PdfCosArray box = page[PdfNames.CropBox] as PdfCosArray;

                if (box == null)
                {
                    box = page[PdfNames.MediaBox] as PdfCosArray;
                }

                double left = box.GetElementAsNumber(0);
                double bottom = box.GetElementAsNumber(1);
                double right = box.GetElementAsNumber(2);
                double top = box.GetElementAsNumber(3);
                int rotate = page.RegisterMemory(PdfNames.Rotate, 0);

                // The clip corners are mapped into page space using the box and Rotate, then the
                // result is stored as the page's new CropBox on the returned dictionary.
                PdfPoint p1 = FileCollection.AddToolbar(new PdfPoint(clipRectangle.Left, clipRectangle.Top), left, bottom, right, top, rotate);
                PdfPoint p2 = FileCollection.AddToolbar(new PdfPoint(clipRectangle.Left + clipRectangle.Width, clipRectangle.Top + clipRectangle.Height), left, bottom, right, top, rotate);

                PdfStandardRectangle cropBox = new PdfStandardRectangle(p1.X, p1.Y, p2.X, p2.Y);

                page[PdfNames.CropBox] = cropBox.COSObject;

            }

            PdfPageContent pageContent = new PdfPageContent(page);

            return pageContent;
        }

        public string[] ExtractPageOptionalContentGroupNames(int pageNumber)
        {
            PdfCosDictionary page = m_parser.UpdateCondition(pageNumber, true, false);

            List<string> ocgNames = new List<string>();

            // extract names from page dictionary
            PdfCosDictionary resouces = page[PdfNames.Resources] as PdfCosDictionary;

            if (resouces != null)
            {
                PdfCosDictionary properties = resouces[PdfNames.Properties] as PdfCosDictionary;

                if (properties != null)
                {
                    string[] keys = properties.Keys;

                    foreach (string key in keys)
                    {
                        PdfCosDictionary dictionary = properties[key] as PdfCosDictionary;

                        if (dictionary != null)
                        {
                            string type = dictionary.GetKeyValueAsString(PdfNames.Type, "");

                            // Only properties whose Type is the name /OCG are collected. A missing
                            // Name is added as an empty string. When no groups are found the
                            // method returns null, not an empty array.
                            if (type == "/OCG")
                            {
                                string name = dictionary.GetKeyValueAsString(PdfNames.Name, "");
                                ocgNames.Add(name);
                            }
                        }
                    }
                }
            }

            if (ocgNames.Count > 0)
            {
                return ocgNames.ToArray();
            }
            else
            {
                return null;
            }
        }

        public PdfPageOptionalContent ExtractPageOptionalContentGroup(int pageNumber, string ocgName)
        {
            PdfPageOptionalContent rc = null;

            PdfCosDictionary page = m_parser.DeleteNetwork(pageNumber);

            // handle page contents
            PdfCosArray contents = page[PdfNames.Contents] as PdfCosArray;

            // Contents may be a single stream or an array; it is normalised to an array so both
            // cases go through one loop.
            if (contents == null)
            {
                PdfCosStream stream = page[PdfNames.Contents] as PdfCosStream;

                if (stream != null)
                {
                    contents = new PdfCosArray();
                    contents.Add(stream);
                }
            }

            if (contents != null)
            {
                ActionCollection actions = new ActionCollection();

                actions.DeployGroup = ocgName;
                actions.Context = page;

                for (int i = 0; i < contents.Length; i++)
                {
                    PdfCosStream stream = contents[i] as PdfCosStream;

                    if (stream != null)
                    {
                        // The stream position is saved and restored around decoding, so later
                        // readers of the same stream see it unchanged.
                        long p = stream.InternalStream.Position;

                        actions.ParseContent(stream.DecodedStream, false, false);

                        stream.InternalStream.Position = p;
                    }
                }

                actions.HandleEndParsing();

                // A result page is created only when the filtered content is not empty; otherwise
                // null is returned.
                if (actions.ExitLine.Length > 0)
                {
                    actions.ExitLine.Position = 0;

                    PdfCosStream ocgStream = new PdfCosStream();
                    ocgStream.InternalStream = SymbolInvoker.CopyMenuItem(actions.ExitLine);
                    ocgStream[PdfNames.Filter] = PdfNames.FlateDecode;

                    PdfCosDictionary ocgPage = new PdfCosDictionary();
                    ocgPage[PdfNames.Contents] = ocgStream;
                    ocgPage[PdfNames.Resources] = actions.ResolveDevice;
                    ocgPage[PdfNames.MediaBox] = page[PdfNames.MediaBox];
                    ocgPage[PdfNames.CropBox] = page[PdfNames.CropBox];
                    ocgPage[PdfNames.Rotate] = page[PdfNames.Rotate];

                    rc = new PdfPageOptionalContent(ocgPage);
                }
            }

            return rc;
        }

        /// <summary>
        /// Extracts the contents of the pages identified by the specified page range.
        /// </summary>
        /// <param name="fromPage">Page number (0 based) to extract the first page content from.</param>
        /// <param name="toPage">Page number (0 based) to extract the last page content from.</param>
        /// <returns>Returns an array of PdfPageContent instances with the contents of the specified pages.</returns>
        /// <remarks>
        /// All page dictionaries in PDF file are stored in a PageTree structure. Page number parameter 
        /// to this function is used to retrieve the page contents from that structure. Pages are 0 based.</remarks>
        public PdfPageContent[] ExtractPageContent(int fromPage, int toPage)
        {
            List<PdfPageContent> contents = new List<PdfPageContent>();

            // Both bounds are inclusive; when fromPage is greater than toPage the result is an
            // empty array.
            for (int i = fromPage; i <= toPage; i++)
            {
                PdfPageContent pc = ExtractPageContent(i);
                contents.Add(pc);
            }

            return contents.ToArray();
        }

        /// <summary>
        /// Extracts a page identified by the specified page number.
        /// </summary>
        /// <param name="pageNumber">Page number (0 based) to extract the page for.</param>
        /// <returns>Returns PdfPage instance representing page identified by the specified page number.</returns>
        /// <remarks>
        /// All page dictionaries in PDF file are stored in a PageTree structure. Page number parameter 
        /// to this function is used to retrieve the page contents from that structure. Pages are 0 based.
        /// </remarks>
        public PdfPage ExtractPage(int pageNumber)
        {
            return ListAspect(pageNumber, false);
        }

        public PdfPageInfo ExtractPageInfo(int pageNumber)
        {
            PdfCosDictionary pageDict = m_parser.UpdateCondition(pageNumber, false, false);

            PdfPageInfo pageInfo = new PdfPageInfo(pageDict);

            return pageInfo;
        }

        #endregion

        #endregion


        #region Methods and properties not exposed to the public.

        internal PdfPage ListAspect(int pageNumber, bool loadMetadata)
        {
            PdfCosDictionary pageDictionary = m_parser.UpdateCondition(pageNumber, true, loadMetadata);

            PdfPage page = new PdfPage(pageDictionary as PdfCosDictionaryContainer, true, true, true);
            page.AllocateReference();

            FixLocalLinks(page);

            page.PrintReference(m_parser.ReduceDirectory);
            page.ShowDockingPane(m_parser.DisconnectEmulator);

            return page;
        }

        private void FixLocalLinks(PdfPage page)
        {
            // Direct page references in link destinations are replaced with page-number
            // destinations, so the page can be used apart from the source file's object graph.
            // References that SortOutline cannot resolve (negative result) are left as they are.
            for (int i = 0; i < page.Annotations.Count; i++)
            {
                if (page.Annotations[i].Type == PdfAnnotationType.Link)
                {
                    PdfLinkAnnotation link = page.Annotations[i] as PdfLinkAnnotation;

                    PdfPageDirectDestination ppdd = link.Destination as PdfPageDirectDestination;
                    if (ppdd != null)
                    {
                        ContextStack rfn = ppdd.GenerateBitmap[0] as ContextStack;

                        if (rfn != null)
                        {
                            int pageNumber = m_parser.SortOutline(rfn.DisposeDatabase);

                            if (pageNumber >= 0)
                            {
                                ppdd.GenerateBitmap[0] = new PdfCosNumber(pageNumber);
                                PdfPageNumberDestination ppd = new PdfPageNumberDestination(ppdd.GenerateBitmap);
                                link.Destination = ppd;
                                ppdd = null;
                            }
                        }
                    }
                    else
                    {
                        PdfGoToAction gtra = link.Action as PdfGoToAction;

                        if (gtra != null)
                        {
                            ppdd = gtra.Destination as PdfPageDirectDestination;

                            if (ppdd != null)
                            {
                                ContextStack rfn = ppdd.GenerateBitmap[0] as ContextStack;

                                if (rfn != null)
                                {
                                    int pageNumber = m_parser.SortOutline(rfn.DisposeDatabase);

                                    if (pageNumber >= 0)
                                    {
                                        ppdd.GenerateBitmap[0] = new PdfCosNumber(pageNumber);
                                        PdfPageNumberDestination ppd = new PdfPageNumberDestination(ppdd.GenerateBitmap);
                                        gtra.Destination = ppd;
                                        ppdd = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Extracts the JavaScript fragments.
        /// </summary>
        /// <returns>
        /// A reference to the collection with JavaScript fragments.
        /// </returns>
        public PdfJavaScriptBlockCollection ExtractJavaScriptFragments()
        {
            m_parser.ChangeToolbox();

            PdfJavaScriptBlockCollection jsBlocks = new PdfJavaScriptBlockCollection(m_catalog);

            return jsBlocks;
        }

        /// <summary>
        /// Extracts the named destinations.
        /// </summary>
        /// <returns>
        /// A reference to the collection with named destinations.
        /// </returns>
        public PdfNamedDestinationCollection ExtractNamedDestinations()
        {
            return ExtractNamedDestinations(false);
        }

        public PdfNamedDestinationCollection ExtractNamedDestinations(bool enableFastLookup)
        {
            m_parser.AllocateDeployment();

            PdfNamedDestinationCollection destinations = new PdfNamedDestinationCollection(m_catalog, enableFastLookup);

            for (int i = 0; i < destinations.Count; i++)
            {
                PdfPageDirectDestination ppdd = destinations[i].Destination as PdfPageDirectDestination;

                if (ppdd != null)
                {
                    ContextStack rfn = ppdd.GenerateBitmap[0] as ContextStack;

                    if (rfn != null)
                    {
                        int pageNumber = m_parser.SortOutline(rfn.DisposeDatabase);

                        if (pageNumber >= 0)
                        {
                            ppdd.GenerateBitmap[0] = new PdfCosNumber(pageNumber);
                            PdfPageNumberDestination ppd = new PdfPageNumberDestination(ppdd.GenerateBitmap);
                            destinations[i].Destination = ppd;
                            ppdd = null;
                        }
                    }
                }
            }

            return destinations;
        }


        /// <summary>
        /// Extracts the document file attachments.
        /// </summary>
        /// <returns>
        /// A reference to the collection with document file attachments.
        /// </returns>
        public PdfDocumentFileAttachmentCollection ExtractFileAttachments()
        {
            m_parser.RebuildContext();

            PdfDocumentFileAttachmentCollection attachments = new PdfDocumentFileAttachmentCollection(m_catalog);

            return attachments;
        }


        /// <summary>
        /// Extracts the document outlines.
        /// </summary>
        /// <returns>
        /// A reference to the collection with document outline items.
        /// </returns>
        public PdfOutlineItemCollection ExtractOutlines()
        {
            // make outlines reusing existing document class code
            PdfFixedDocument doc = new PdfFixedDocument();

            // Outlines are loaded into a temporary fixed document's collection, which is then cut
            // loose from that document through DetachAspect.
            PdfCosDictionary outlines = m_parser.ResolveAssembly();

            PdfCosDictionary child;

            if (outlines != null)
            {
                child = outlines[PdfNames.First] as PdfCosDictionary;

                LoadOutlineItems(child, doc.Outline);
            }

            PdfOutlineItemCollection outlineItemCollection = doc.Outline;

            outlineItemCollection.DetachAspect = null;

            doc = null;

            return outlineItemCollection;
        }


        /// <summary>
        /// Loads the outline items starting with the given outline dictionary and its siblings.
        /// </summary>
        /// <param name="outlines">The first outline dictionary.</param>
        /// <param name="currentCollection">The collection the items are added to.</param>
        private void LoadOutlineItems(PdfCosDictionary outlines, PdfOutlineItemCollection currentCollection)
        {
            PdfCosDictionary next;

            while (outlines != null)
            {
                // Next is read before recursing into children, and the tree is walked depth-first
                // through First and Next. A cycle in the outline links would never end.
                next = outlines[PdfNames.Next] as PdfCosDictionary;

                PdfOutlineItem oItem = new PdfOutlineItem(outlines);

                currentCollection.Add(oItem);

                PdfPageDirectDestination ppdd = oItem.Destination as PdfPageDirectDestination;

                if (ppdd != null)
                {
                    ContextStack rfn = ppdd.GenerateBitmap[0] as ContextStack;

                    if (rfn != null)
                    {
                        int pageNumber = m_parser.SortOutline(rfn.DisposeDatabase);

                        if (pageNumber >= 0)
                        {
                            ppdd.GenerateBitmap[0] = new PdfCosNumber(pageNumber);
                            PdfPageNumberDestination ppd = new PdfPageNumberDestination(ppdd.GenerateBitmap);
                            oItem.Destination = ppd;
                            ppdd = null;
                        }
                    }
                }
                else
                {
                    PdfGoToAction gtra = oItem.Action as PdfGoToAction;

                    if (gtra != null)
                    {
                        ppdd = gtra.Destination as PdfPageDirectDestination;

                        if (ppdd != null)
                        {
                            ContextStack rfn = ppdd.GenerateBitmap[0] as ContextStack;

                            if (rfn != null)
                            {
                                int pageNumber = m_parser.SortOutline(rfn.DisposeDatabase);

                                if (pageNumber >= 0)
                                {
                                    ppdd.GenerateBitmap[0] = new PdfCosNumber(pageNumber);
                                    PdfPageNumberDestination ppd = new PdfPageNumberDestination(ppdd.GenerateBitmap);
                                    gtra.Destination = ppd;
                                    ppdd = null;
                                }
                            }
                        }
                    }
                }

                LoadOutlineItems(outlines[PdfNames.First] as PdfCosDictionary, oItem.Items);
                outlines = next;
            }
        }

        internal StubResolver FormatClient
        {
            get { return m_catalog; }
        }

        internal PdfCosDictionaryContainer NavigateQueue
        {
            get { return m_info; }
            set { m_info = value; }
        }

        internal PdfCosDictionaryContainer SplitMenu
        {
            get { return m_encrypt; }
            set { m_encrypt = value; }
        }

        /// <summary>
        /// Gets encryption handler used when parsing encrypted input PDF.
        /// </summary>
        public PdfSecurityHandler SecurityHandler
        {
            get { return m_securityHandler; }
        }

        internal StreamConverter IncreaseDeployment
        {
            get { return m_parser; }
            set { m_parser = value; }
        }

        /// <summary>
        /// Returns the total number of pages in the PDF file.
        /// </summary>
        public int PageCount
        {
            get { return m_parser.ReduceNode; }
        }

        private Random GenerateRandom()
        {
            byte[] guidBytes = Guid.NewGuid().ToByteArray();
            // The current ticks are multiplied by each nonzero GUID byte (zero bytes would reset t
            // to 0). The two 32-bit halves are then added into the seed, and this random source
            // seeds the output writer.
            long t = DateTime.Now.Ticks;

            for (int i = 0; i < guidBytes.Length; i++)
            {
                if (guidBytes[i] != 0)
                {
                    t *= guidBytes[i];
                }
            }

            int seed1 = (int)t;
            int seed2 = (int)((t >> 32) & 0xFFFFFFFF);

            Random random = new Random(seed1 + seed2);

            return random;
        }

        /// <summary>
        /// Actual PDF parsing is done here.
        /// </summary>
        /// <param name="stream">Stream to load the PDF file content from.</param>
        /// <param name="password">The User or Owner password. Might be null.</param>
        private void ParseFile(Stream stream, string password)
        {
            // parse PDF file
            ParseInput(stream, password);

            m_parser.CleanEditor();
            m_parser.ResolveFunction();
            m_parser.LoadConfig();
        }

        /// <summary>
        /// Constructs a new instance of StreamConverter class initialized with 
        /// specified stream and parses the referenced PDF file.
        /// </summary>
        /// <param name="stream">Stream containing the input PDF file.</param>
        /// <param name="password">User or Owner password for encrypted input streams.</param>
        private void ParseInput(Stream stream, string password)
        {
            long position = stream.Position;

            m_parser = new StreamConverter(stream);

            bool seekable = m_parser.DisposeBuilder();

            if (seekable == false)
            {
                seekable = m_parser.ExitRegistry(position);
            }

            if (seekable == true)
            {
                // Decryption is set up with the password first, so that every object loaded
                // afterwards can be decrypted.
                m_parser.BatchBuildView(password);
                m_parser.ResolveReference();
                m_parser.ConnectRegistry();
                m_parser.IncreaseClient();
                m_parser.DeployFile();
                m_parser.RemoveFunction();
                m_parser.TestSymbol();
            }
        }

        private long LoadFeatures(Stream stream,
                                        string password, PdfDocumentFeatures features)
        {
            long position = stream.Position;

            m_parser = new StreamConverter(stream);

            long generation = 0;

            bool seekable = m_parser.DisposeBuilder();

            if (seekable == false)
            {
                seekable = m_parser.ExitRegistry(position);
            }

            if (seekable == true)
            {
                // get generation from trailer              
                generation = m_parser.GenerateMemory;

                if (m_parser.RegisterMemory == true)
                {
                    generation = -generation;
                }

                m_parser.BatchBuildView(password);
                m_parser.ResolveReference();
                m_parser.ConnectRegistry();

                if (features.EnablePages == true)
                {
                    m_parser.RemoveFunction();
                    m_parser.CleanEditor();
                }

                // load catalog features
                string[] keys = m_parser.EditComponent.Keys;

                for (int i = 0; i < keys.Length; i++)
                {
                    string name = keys[i];

                    switch (name)
                    {
                        case "/Pages":
                            if (features.EnablePages == false)
                            {
                                continue;
                            }
                            break;
                        case "/Outlines":
                            if (features.EnableDocumentOutline == false)
                            {
                                continue;
                            }
                            break;
                        case "/AcroForm":
                            if (features.EnableDocumentFormFields == false)
                            {
                                continue;
                            }
                            break;
                        case "/Names":
                            // load names dictionary
                            if (features.EnableDocumentJavaScriptFragments == true)
                            {
                                m_parser.ChangeResource("/JavaScripts");
                            }
                            if (features.EnableDocumentFileAttachments == true)
                            {
                                m_parser.ChangeResource("/EmbeddedFiles");
                            }
                            if (features.EnableDocumentNamedDestinations == true)
                            {
                                m_parser.ChangeResource("/Dests");
                            }
                            if (features.OpenStream == true)
                            {
                                m_parser.ChangeResource("/Threads");
                            }
                            // Names is not loaded as a whole. Only the subtrees for the enabled
                            // features are requested, so the generic load below is skipped.
                            continue;
                        case "/StructTreeRoot":
                            if (features.FormatClient == false)
                            {
                                continue;
                            }
                            break;
                        default:
                            break;
                    }

                    m_parser.ChangeResource(name);
                }

                // load page objects
                if (features.EnablePages == true)
                {
                    for (int i = 0; i < m_parser.ReduceNode; i++)
                    {
                        m_parser.ReplaceActivity(i, features.EnablePageAnnotations, features.EnablePageGraphics);
                    }
                }

                // Cleared once all features are loaded; its effect lies outside this class.
                m_parser.EditComponent.OrderDisk = false;
            }

            return generation;
        }

        internal void DeployFile(Stream msOutput, byte[] docId, PdfSecurityHandler encryptionHandler, bool incremental)
        {
            WriteHeader(msOutput);

            DockingPaneHelper processor = WriteObjects(msOutput, encryptionHandler, incremental);

            long prevValue = 0;

            if (incremental == false)
            {
                // An incremental write leaves prevValue at 0, and WriteTrailer then writes an xref
                // stream in place of a table.
                prevValue = WriteXrefTable(processor);
            }

            WriteTrailer(processor, prevValue, 0, docId, incremental);
        }

        private void WriteHeader(Stream msOutput)
        {
            string version = m_catalog.GetKeyValueAsString(PdfNames.Version, "/1.4");

            // The catalog Version is stored as a name such as "/1.4". The leading slash is removed
            // before the header is written.
            version = version.Substring(1);

            ControlSerializer.AllocateDrive(msOutput, version);
        }

        private DockingPaneHelper WriteObjects(Stream msOutput, PdfSecurityHandler securityHandler, bool useObjectStreams)
        {
            // Without a handler, output goes through the pass-through handler, so object bodies
            // are written as they are.
            PdfSecurityHandler encryptionHandler = securityHandler ?? new PathInvoker();
            DockingPaneHelper processor = new DockingPaneHelper(m_random.Next(), msOutput, encryptionHandler, false);

            long objNumber = 1;

            processor.InputCount = objNumber;

            // renumber info dict
            if (m_info != null)
            {
                objNumber = m_info.ReplaceActivity(processor, objNumber);
            }

            // renumber encrypt dict
            if (securityHandler != null)
            {
                // The encrypt dictionary is rebuilt from the output handler and numbered right
                // after the info dictionary, before catalog objects, so its number stays low and
                // stable.
                m_encrypt = securityHandler.RebuildContext();
                objNumber = m_encrypt.ReplaceActivity(processor, objNumber);
            }

            // assign object numbers
            Dictionary<MemoryDesigner, bool> output_objects = m_catalog.EnableNode();

            foreach (KeyValuePair<MemoryDesigner, bool> entry in output_objects)
            {
                objNumber = entry.Key.AssignObjectNumber(processor, objNumber);
            }

            // create main file locations array
            processor.FileOffsets = new long[objNumber - processor.InputCount + 1];

            //********************************
            // write out all objects         *
            // including info and encrypt    *
            //********************************
            if (m_info != null)
            {
                m_info.ChangeToolbox(processor, m_info.DisposeDatabase);
            }

            // do not encrypt  encrypt dictionary
            if (m_encrypt != null)
            {
                // The encrypt dictionary must be written unencrypted, so the handler is swapped
                // out while it is written and then restored.
                encryptionHandler = processor.SecurityHandler;
                processor.SecurityHandler = new PathInvoker();
                m_encrypt.ChangeToolbox(processor, m_encrypt.DisposeDatabase);
                processor.SecurityHandler = encryptionHandler;
            }

            if (useObjectStreams == true)
            {
                List<MemoryDesigner> nonstream_objects = new List<MemoryDesigner>();
                List<MemoryDesigner> stream_objects = new List<MemoryDesigner>();

                foreach (KeyValuePair<MemoryDesigner, bool> entry in output_objects)
                {
                    PdfCosStream osteamObj = entry.Key as PdfCosStream;

                    if (osteamObj != null)
                    {
                        stream_objects.Add(osteamObj);
                    }
                    else
                    {
                        nonstream_objects.Add(entry.Key);
                    }
                }

                // Only non-stream objects go into object streams, and their locations are encoded
                // as negative values. The object streams then get numbers after every regular
                // object, so the location array is extended to objNumber.
                List<PdfCosStream> objStreams = CreateObjectStreams(processor, nonstream_objects, ref objNumber);

                processor.AddFileOffsets(objNumber);
                processor.InputCount = objNumber;

                for (int i = 0; i < stream_objects.Count; i++)
                {
                    stream_objects[i].Write(processor, stream_objects[i].Number);
                }

                for (int i = 0; i < objStreams.Count; i++)
                {
                    objStreams[i].Write(processor, objStreams[i].Number);
                }
            }
            else
            {
                foreach (KeyValuePair<MemoryDesigner, bool> entry in output_objects)
                {
                    entry.Key.Write(processor, entry.Key.Number);
                }
            }

            return processor;
        }

        private long WriteXrefTable(DockingPaneHelper processor)
        {
            //****************************
            // write out xref table      *
            //****************************
            long xref_offset = processor.InputStream.Position;

            // The subsection always starts at 0 and covers every slot. Entry 0 is the fixed
            // free-list head, and every later slot is written as in use, including any that still
            // hold 0.
            string s = string.Format((IFormatProvider)CultureInfo.InvariantCulture,
                                        "xref\r\n0 {0}\r\n", processor.FileOffsets.Length);
            ControlSerializer.AddToolbar(processor.InputStream, s);
            ControlSerializer.AddToolbar(processor.InputStream, "0000000000 65535 f\r\n");

            for (int i = 1; i < processor.FileOffsets.Length; i++)
            {
                // Locations are padded to 10 digits with generation 00000 and a CRLF line end, so
                // each entry is 20 bytes.
                string str = string.Format((IFormatProvider)CultureInfo.InvariantCulture, "{0:0000000000} 00000 n\r\n", processor.FileOffsets[i]);
                ControlSerializer.AddToolbar(processor.InputStream, str);
            }

            return xref_offset;
        }

        private void WriteTrailer(DockingPaneHelper processor, long xrefOffset, long prevValue, byte[] docId, bool incremental)
        {
            //****************************
            // write out trailer         *
            //****************************
            string doc_id_str = string.Format((IFormatProvider)CultureInfo.InvariantCulture,
                                                "<{0:X02}{1:X02}{2:X02}{3:X02}{4:X02}{5:X02}{6:X02}{7:X02}{8:X02}{9:X02}{10:X02}{11:X02}{12:X02}{13:X02}{14:X02}{15:X02}>",
                                                docId[0], docId[1], docId[2], docId[3], docId[4], docId[5], docId[6], docId[7],
                                                docId[8], docId[9], docId[10], docId[11], docId[12], docId[13], docId[14], docId[15]
                                             );

            PdfCosArray id = new PdfCosArray();
            id.Add(new DeploymentProvider(doc_id_str));
            id.Add(new DeploymentProvider(doc_id_str));

            // A negative prevValue (the generation bump from LoadFeatures) or an incremental write
            // selects an xref stream instead of a classic trailer. Prev is always written as the
            // absolute value.
            if (prevValue >= 0 && incremental == false)
            {
                // not an xref object streams - old style xref and trailer
                ControlSerializer.AddToolbar(processor.InputStream, "trailer\r\n");

                PdfCosDictionary trailer = new PdfCosDictionary();
                trailer[PdfNames.Size] = new PdfCosNumber(processor.FileOffsets.Length);
                trailer[PdfNames.Root] = m_catalog;

                if (m_info != null)
                {
                    trailer[PdfNames.Info] = m_info;
                }

                if (m_encrypt != null)
                {
                    trailer[PdfNames.Encrypt] = m_encrypt;
                }

                // Zero means there is no earlier xref section, so no Prev key is written.
                if (prevValue != 0)
                {
                    trailer[PdfNames.Prev] = new PdfCosNumber(Math.Abs(prevValue));
                }

                // id of document, required for standard security handler
                trailer[PdfNames.ID] = id;

                trailer.ChangeToolbox(processor, 0);
            }
            else
            {
                PdfCosStream trailer = null;

                // The xref stream is its own trailer, so its offset is the current position, taken
                // before it is written.
                if (incremental == true)
                {
                    // in case of incremental update the xref stream starts at the current position
                    xrefOffset = processor.InputStream.Position;
                    trailer = CreateIncrementalXrefStream(processor, xrefOffset);

                    if (m_encrypt != null)
                    {
                        trailer[PdfNames.Encrypt] = m_encrypt;
                    }
                }
                else
                {
                    // create xref stream dictionary and write out xref stream
                    trailer = CreateXrefStream(processor);

                    if (m_encrypt != null)
                    {
                        trailer[PdfNames.Encrypt] = m_encrypt;
                    }
                }

                trailer[PdfNames.Root] = m_catalog;
                trailer[PdfNames.Size] = new PdfCosNumber(processor.FileOffsets.Length);

                if (prevValue != 0)
                {
                    trailer[PdfNames.Prev] = new PdfCosNumber(Math.Abs(prevValue));
                }

                // id of document, required for standard security handler
                trailer[PdfNames.ID] = id;

                //do not encrypt trailer dict
                processor.SecurityHandler = new PathInvoker();
                trailer.ChangeToolbox(processor, 0);
            }

            // startxref points at the classic "xref" keyword or at the xref stream object,
            // whichever was written.
            ControlSerializer.AddToolbar(processor.InputStream, "\r\nstartxref\r\n");
            ControlSerializer.GenerateBitmap(processor.InputStream, xrefOffset);
            ControlSerializer.AddToolbar(processor.InputStream, "\r\n%%EOF\r\n");
        }

        /// <summary>
        /// Prepares Pdf document for merging with new pages added.
        /// </summary>
        /// <param name="stream">Output Pdf stream.</param>
        /// <param name="encryptionHandler">Security handler used to encrypt the output. Might be null.</param>        
        /// <param name="runFlags">First object number to assign; when it is 1 the file header is written.</param>
        /// <returns>Returns DockingPaneHelper class instance required for further processing.</returns>
        internal DockingPaneHelper DisconnectGroup(Stream stream, PdfSecurityHandler encryptionHandler, long runFlags)
        {
            bool runWithHeaderAndStaticData = true;

            // Header and static data are written only when numbering starts at 1, which means a
            // fresh file rather than a continuation.
            if (runFlags == 1)
            {
                WriteHeader(stream);
                runWithHeaderAndStaticData = false;
            }

            if (encryptionHandler != null)
            {
                m_encrypt = encryptionHandler.RebuildContext();
            }

            Random random = new Random();

            encryptionHandler = encryptionHandler ?? new PathInvoker();

            DockingPaneHelper processor = new DockingPaneHelper(random.Next(), stream, encryptionHandler, runWithHeaderAndStaticData);

            PdfCosDictionaryContainer pages;

            pages = m_catalog[PdfNames.Pages] as PdfCosDictionaryContainer;

            // Numbers are assigned to the page tree first, and ExitAssembly carries on numbering
            // from the value stored here.
            runFlags = pages.ReplaceActivity(processor, runFlags);

            processor.InputCount = runFlags;

            return processor;
        }


        /// <summary>
        /// Completes merge operation.
        /// </summary>
        /// <param name="processor">DockingPaneHelper class instance returned by DisconnectGroup method during
        /// early stage of merging.</param>
        /// <param name="docId">Document identifier written to the trailer.</param>
        internal void ExitAssembly(DockingPaneHelper processor, byte[] docId)
        {
            long objNumber = processor.InputCount;

            if (m_info != null)
            {
                objNumber = m_info.ReplaceActivity(processor, objNumber);
            }
            if (m_encrypt != null)
            {
                objNumber = m_encrypt.ReplaceActivity(processor, objNumber);
            }

            Dictionary<MemoryDesigner, bool> output_objects = m_catalog.EnableNode();

            foreach (KeyValuePair<MemoryDesigner, bool> entry in output_objects)
            {
                objNumber = entry.Key.AssignObjectNumber(processor, objNumber);
            }

            // Called with objNumber - 1, the last number actually assigned, whereas WriteObjects
            // passes the next unused number.
            processor.AddFileOffsets(objNumber - 1);

            if (m_info != null)
            {
                m_info.ChangeToolbox(processor, m_info.DisposeDatabase);
            }

            if (m_encrypt != null)
            {
                PdfSecurityHandler h = processor.SecurityHandler;
                processor.SecurityHandler = new PathInvoker();
                m_encrypt.ChangeToolbox(processor, m_encrypt.DisposeDatabase);
                processor.SecurityHandler = h;
            }

            foreach (KeyValuePair<MemoryDesigner, bool> entry in output_objects)
            {
                entry.Key.Write(processor, entry.Key.Number);
            }

            long xrefOffset = 0;

            if (processor.ReverseBytes == true)
            {
                // With a negative generation bump the xref table is skipped, and WriteTrailer is
                // then given that negative value, which sends it to the xref stream branch.
                xrefOffset = WriteIncrementalXrefTable(processor, (m_generationBump < 0));
            }
            else
            {
                xrefOffset = WriteXrefTable(processor);
            }

            WriteTrailer(processor, xrefOffset, m_generationBump, docId, false);
        }



        /// <summary>
        /// Appends an incremental update to the output.
        /// </summary>
        /// <param name="msOutput">Stream to save output Pdf data.</param>
        /// <param name="docId">Document identifier written to the trailer.</param>
        /// <param name="encryptionHandler">Encryption handler to use.</param>
        /// <param name="runFlags">First object number to assign.</param>
        internal void TestSymbol(Stream msOutput, byte[] docId, PdfSecurityHandler encryptionHandler, long runFlags)
        {
            // The update is appended after the existing bytes. The leading newline separates it
            // from the previous "%%EOF".
            msOutput.Seek(0, SeekOrigin.End);
            msOutput.WriteByte(10);

            DockingPaneHelper processor = WriteIncrementalObjects(msOutput, encryptionHandler, runFlags);

            long xrefOffset = WriteIncrementalXrefTable(processor, (m_generationBump < 0));

            WriteTrailer(processor, xrefOffset, m_generationBump, docId, false);
        }

        private DockingPaneHelper WriteIncrementalObjects(Stream stream, PdfSecurityHandler encryptionHandler, long runFlags)
        {
            Random random = new Random();

            if (encryptionHandler == null)
            {
                encryptionHandler = new PathInvoker();
            }

            DockingPaneHelper processor = new DockingPaneHelper(random.Next(), stream, encryptionHandler, true);
            processor.InputCount = runFlags;

            if (m_info != null)
            {
                runFlags = m_info.ReplaceActivity(processor, runFlags);
            }

            Dictionary<MemoryDesigner, bool> output_objects = m_catalog.EnableNode();

            foreach (KeyValuePair<MemoryDesigner, bool> entry in output_objects)
            {
                runFlags = entry.Key.AssignObjectNumber(processor, runFlags);
            }

            processor.InputCount = runFlags;

            // When the earlier generation is negative, the old xref uses free lists, so one extra
            // slot is reserved in the location array.
            if (m_generationBump < 0)
            {
                // if old object reference is negative it means that old xref tables are using free lists.
                // by incrementing object number count by one we allocate space in xref tables for free list header
                runFlags++;
            }

            // The array is sized so that an object number can be used directly as an index. Slot 0
            // is never filled with an object offset.
            processor.FileOffsets = new long[runFlags];

            if (m_info != null)
            {
                m_info.ChangeToolbox(processor, m_info.DisposeDatabase);
            }

            foreach (KeyValuePair<MemoryDesigner, bool> entry in output_objects)
            {
                entry.Key.Write(processor, entry.Key.Number);
            }

            return processor;
        }

        private long WriteIncrementalXrefTable(DockingPaneHelper processor, bool skipTable)
        {
            //****************************
            // write out xref table      *
            //****************************
            long xref_offset = processor.InputStream.Position;

            if (skipTable == false)
            {
                ControlSerializer.AddToolbar(processor.InputStream, "xref\n");

                // Consecutive nonzero offsets are grouped into "start count" subsections. Objects
                // whose location is 0 were not written in this update and so get no entry.
                for (int i = 1; i < processor.FileOffsets.Length; i++)
                {
                    if (processor.FileOffsets[i] != 0)
                    {
                        int size = 0;

                        for (int j = i; j < processor.FileOffsets.Length; j++)
                        {
                            if (processor.FileOffsets[j] == 0)
                            {
                                break;
                            }

                            size++;
                        }

                        string s = string.Format((IFormatProvider)CultureInfo.InvariantCulture, "{0} {1}\n", i, size);
                        ControlSerializer.AddToolbar(processor.InputStream, s);

                        for (int j = i; j < (i + size); j++)
                        {
                            string str = string.Format((IFormatProvider)CultureInfo.InvariantCulture, "{0:0000000000} 00000 n\r\n", processor.FileOffsets[j]);
                            ControlSerializer.AddToolbar(processor.InputStream, str);
                        }

                        i += size;
                    }
                }

                // on empty file add dummy xref line
                if ((processor.InputStream.Position - xref_offset) <= 5)
                {
                    // dummy line emulates free list header
                    ControlSerializer.AddToolbar(processor.InputStream, "0 0\n");
                }
            }

            return xref_offset;
        }

        private void EncodeBigEndian(long num, byte[] data)
        {
            byte b = 0;

            // Writes the low-order bytes of num into the buffer, most significant byte first.
            // Bytes that do not fit in data.Length are dropped without error.
            for (int i = 0; i < data.Length; i++)
            {
                b = (byte)(num & 0x00FF);
                data[data.Length - i - 1] = b;
                num >>= 8;
            }
        }

        private PdfCosStream CreateIncrementalXrefStream(DockingPaneHelper processor, long referenceMem)
        {
            // The last slot of the location array is filled with the xref stream's own offset
            // before widths are computed. This is the largest offset in the file, so the width
            // derived from it covers every other entry.
            processor.FileOffsets[processor.FileOffsets.Length - 1] = referenceMem;

            // compute max object size in bytes
            long tmp = processor.FileOffsets[processor.FileOffsets.Length - 1];
            int w = 0;

            // w is the number of bytes needed for the largest offset. For example 70000 (0x11170)
            // needs 3 bytes; an offset of 0 gives w = 0.
            while (tmp > 0)
            {
                w++;
                tmp >>= 8;
            }

            byte[] buffer = new byte[w];

            // encode xref stream entires
            PdfBlockStream bs = new PdfBlockStream();

            // Entry 0 is the head of the free list: type 0, next free object 0xFFFF truncated to w
            // bytes, generation 0.
            bs.WriteByte(0);
            EncodeBigEndian(ushort.MaxValue, buffer);
            bs.Write(buffer, 0, w);
            bs.WriteByte(0);

            byte type = 0;
            byte generation = 0;

            for (int i = 1; i < processor.FileOffsets.Length; i++)
            {
                type = 1;   // not free, generation 0
                generation = 0;

                long dat = processor.FileOffsets[i];

                // A negative entry was written by CreateObjectStreams. Negating it and splitting
                // off the low byte gives the index inside the object stream, which goes in the
                // third field; the remaining bits give the containing stream's object number.
                if (dat < 0)
                {
                    // negative number means object stored in an object stream
                    dat = -dat;
                    generation = (byte)(dat & 0x000000FF);
                    dat >>= 8;
                    type = 2;
                }

                bs.WriteByte(type);
                EncodeBigEndian(dat, buffer);
                bs.Write(buffer, 0, w);
                bs.WriteByte(generation);
            }

            //********************************
            // write out cross reference     *
            // stream object                 *
            //********************************              
            PdfCosStream trailer = new PdfCosStream();
            processor.InputCount = trailer.ReplaceActivity(processor, processor.InputCount);
            trailer.InternalStream = SymbolInvoker.CopyMenuItem(bs);
            trailer[PdfNames.Filter] = PdfNames.FlateDecode;
            trailer[PdfNames.Type] = PdfNames.XRef;
            trailer[PdfNames.W] = new PdfCosArray(new double[] { 1.0, w, 1.0 });

            PdfCosArray index = new PdfCosArray();
            index.Add(new PdfCosNumber(0));
            index.Add(new PdfCosNumber(processor.FileOffsets.Length));

            trailer[PdfNames.Index] = index;

            if (m_info != null)
            {
                trailer[PdfNames.Info] = m_info;
            }

            return trailer;
        }

        private PdfCosStream CreateXrefStream(DockingPaneHelper processor)
        {
            //****************************
            // create prev index array   *
            //****************************
            long tmp = processor.FileOffsets[processor.FileOffsets.Length - 2];
            int w = 0;
            while (tmp > 0)
            {
                w++;
                tmp >>= 8;
            }

            byte[] buffer = new byte[w];
            PdfCosArray index = new PdfCosArray();
            PdfBlockStream bs = new PdfBlockStream();

            // Runs of nonzero locations become Index subsections of (start, count); a zero
            // location splits a run, and that object gets no entry at all.
            for (int i = 1; i < processor.FileOffsets.Length; i++)
            {
                if (processor.FileOffsets[i] != 0)
                {
                    int size = 0;

                    for (int j = i; j < processor.FileOffsets.Length; j++)
                    {
                        if (processor.FileOffsets[j] == 0)
                        {
                            break;
                        }

                        size++;
                    }

                    index.Add(new PdfCosNumber(i));
                    index.Add(new PdfCosNumber(size));

                    for (int j = i; j < (i + size); j++)
                    {
                        bs.WriteByte(1);    // type
                        long tmp2 = processor.FileOffsets[j];
                        EncodeBigEndian(tmp2, buffer);
                        bs.Write(buffer, 0, w);
                        bs.WriteByte(0);
                    }

                    // Skipping the whole run here, together with the loop's own increment, also
                    // passes over the zero entry that ended it.
                    i += size;
                }
            }

            //********************************
            // write out cross reference     *
            // stream object                 *
            //********************************              
            PdfCosStream trailer = new PdfCosStream();
            processor.InputCount = trailer.ReplaceActivity(processor, processor.InputCount);
            trailer.InternalStream = SymbolInvoker.CopyMenuItem(bs);
            trailer[PdfNames.Filter] = PdfNames.FlateDecode;
            trailer[PdfNames.Type] = PdfNames.XRef;
            trailer[PdfNames.W] = new PdfCosArray(new double[] { 1.0, w, 1.0 });
            trailer[PdfNames.Index] = index;

            if (m_info != null)
            {
                trailer[PdfNames.Info] = m_info;
            }

            return trailer;
        }

        private List<PdfCosStream> CreateObjectStreams(DockingPaneHelper processor, List<MemoryDesigner> nonstream_objects, ref long objNumber)
        {
            // object streams cannot contain streams nor encryption dictionary
            List<PdfCosStream> objstreams = new List<PdfCosStream>();

            int objn = 0;

            PdfBlockStream bsout = new PdfBlockStream();
            DockingPaneHelper wr = new DockingPaneHelper(m_random.Next(), bsout, new PathInvoker(), false);

            StringBuilder table = new StringBuilder();

            for (int i = 0; i < nonstream_objects.Count; i++)
            {
                // Offsets are taken from bsout before each object is written, so they are relative
                // to the start of the object data, which is what First is added to.
                table.AppendFormat("{0} {1} ", nonstream_objects[i].Number, bsout.Position);

                PdfCosDictionaryContainer container = nonstream_objects[i] as PdfCosDictionaryContainer;

                // Objects are serialized through a separate writer with a plain handler, so the
                // contents of object streams are not encrypted per object.
                container.DisposeBuilder(wr, 0);

                // Records the object's xref entry as a negative value so the xref writers can tell
                // it apart from a file offset. The stream's object number is shifted left 8 bits
                // and the index inside the stream goes in the low byte, e.g. stream 12, index 3
                // gives -((12 << 8) + 3) = -3075.
                processor.FileOffsets[nonstream_objects[i].Number] = -((objNumber << 8) + objn);

                objn++;

                // lets limit 255 objects per object stream
                if (objn > 255 || i == (nonstream_objects.Count - 1))
                {
                    PdfCosStream objStream = new PdfCosStream();

                    byte[] bytesTable = ReferenceService.BatchBuildView.QuoteIcon(table.ToString());

                    PdfBlockStream ms2 = new PdfBlockStream();
                    ToolboxQueue wr2 = new ToolboxQueue(ms2);
                    wr2.CheckView(new MemoryStream(bytesTable));
                    // bsout has to be rewound before it is copied, otherwise CheckView would copy
                    // nothing past the end of the data already written.
                    bsout.Position = 0;
                    wr2.CheckView(bsout);
                    wr2.DetachAspect();

                    objStream.InternalStream = ms2;

                    objStream[PdfNames.Filter] = PdfNames.FlateDecode;
                    objStream[PdfNames.Type] = PdfNames.ObjStm;
                    objStream[PdfNames.N] = new PdfCosNumber(objn);
                    // First is the byte length of the "number offset" header. It is only right
                    // while every character of the table is a single byte, which holds for the
                    // digits and spaces it contains.
                    objStream[PdfNames.First] = new PdfCosNumber(table.Length);
                    objStream.AssignObjectNumber(wr, objNumber);

                    objstreams.Add(objStream);

                    // The buffer, counter and table are reset for the next object stream, while
                    // objNumber moves on so each stream gets its own number.
                    bsout.SetLength(0);
                    objn = 0;
                    objNumber++;
                    table.Remove(0, table.Length);
                }
            }

            return objstreams;
        }
        #endregion

    }
}
